using SlimDX;
using SlimDX.Direct3D9;
using Color=System.Windows.Media.Color;

namespace TeltaZo.Platform
{
    /// <summary>
    /// VariableRadiusCylinderFx class file
    /// </summary>
    public class VariableRadiusCylinderFx : NVidiaShader
    {
        /// <summary>
        /// The techniques available in the cylinder effect.
        /// </summary>
        public enum Technique
        {
            /// <summary>
            /// Unshaded setting.
            /// </summary>
            Flat = 0,
            /// <summary>
            /// Shaded setting.
            /// </summary>
            Shaded = 1,
        }

        #region [ Private Variables ]
        /// <summary>
        /// The radius of the cylinder.
        /// </summary>
        private EffectHandle Radius;

        /// <summary>
        /// The "shaded" technique.
        /// </summary>
        private EffectHandle ShadedTechnique;

        /// <summary>
        /// The "flat" technique.
        /// </summary>
        private EffectHandle FlatTechnique;

        /// <summary>
        /// The ViewProj matrix.
        /// </summary>
        private EffectHandle ViewProj;

        /// <summary>
        /// The surface color.
        /// </summary>
        private EffectHandle SurfColor;
        #endregion

        #region [ Constructor/Destructor/Lifecycle Methods ]
        /// <summary>
        /// Overides the original NVidiaShader init method, calling it then setting up
        /// variables that are expected to be set as class variables.
        /// </summary>
        /// <param name="deviceIn">The device to initialize.</param>
        public override void Init(Device deviceIn)
        {
            base.Init(deviceIn);
        }
        #endregion

        #region [ Public Variables/Properties ]
        /// <summary>
        /// The name.
        /// </summary>
        public static readonly string Name = BuiltinEffect.VariableRadiusCylinder.ToString();

        /// <summary>
        /// The effect file name.
        /// </summary>
        private static readonly string s_FxFileName = @"HLSL\variableRadiusCylinder.fx";
        #endregion

        #region [ Public Methods ]
        /// <summary>
        /// Constructor. Initializes the NVidiaShader variables, and initializes the
        /// HLSL technique.
        /// </summary>
        /// <param name="deviceIn">The device to use.</param>
        /// <param name="parent">The parent Effect Container.</param>
        public VariableRadiusCylinderFx(Device deviceIn, EffectContainer parent)
            : base(parent, s_FxFileName, Name)
        {
            Init(deviceIn);
            // The technique handles are looked up once, after Init, so that SetTechnique only has
            // to assign them.
            FlatTechnique = m_dxEffect.GetTechnique("screencyl_notshaded");
            ShadedTechnique = m_dxEffect.GetTechnique("screencyl_shaded");

            // Radius is looked up here, not in InitializeHandles, so SetRadius depends on the
            // constructor having run.
            Radius = m_dxEffect.GetParameter(null, "Radius");
        }

        /// <summary>
        /// Sets the technique to be used.
        /// </summary>
        /// <param name="technique">The technique to use.</param>
        public void SetTechnique(Technique technique)
        {
            // A value outside the enum matches no case and leaves the current technique unchanged.
            switch (technique)
            {
                case Technique.Flat:
                    m_dxEffect.Technique = FlatTechnique;
                    break;
                case Technique.Shaded:
                    m_dxEffect.Technique = ShadedTechnique;
                    break;
            }
        }

        /// <summary>
        /// Initializes the variables used to set HLSL handle values.
        /// </summary>
        public void InitializeHandles()
        {
            // ViewProj is the first-use guard, so ViewProj and SurfColor are looked up together
            // once.
            if (ViewProj == null)
            {
                ViewProj = m_dxEffect.GetParameter(null, "ViewProj");
                SurfColor = m_dxEffect.GetParameter(null, "SurfColor");
            }
        }

        /// <summary>
        /// Sets ViewProj for the current technique.
        /// </summary>
        /// <param name="world">The world matrix.</param>
        /// <param name="view">The view matrix.</param>
        /// <param name="projection">The projection matrix.</param>
        public override void SetMatrices(Matrix world, Matrix view, Matrix projection)
        {
            InitializeHandles();
            base.SetMatrices(world, view, projection);

            // The shader wants the View Proj not just the Proj
            Matrix mv = Matrix.Multiply(view, projection);
            // The product is view times projection, in that order.
            m_dxEffect.SetValue<Matrix>(ViewProj, mv);
        }

        /// <summary>
        /// Sets the radius for the current technique.
        /// </summary>
        /// <param name="radius">The new radius.</param>
        public void SetRadius(double radius)
        {
            InitializeHandles();
            // The radius is narrowed to float because the shader parameter is single precision.
            m_dxEffect.SetValue<float>(Radius, (float)radius);
        }

        /// <summary>
        /// Sets the color for the current technique.
        /// </summary>
        /// <param name="color">The new color.</param>
        public void SetColor(Color color)
        {
            InitializeHandles();
            // Each byte channel is divided by 256, so 255 becomes about 0.996; for example G = 64
            // gives 0.25.
            Color4 color2 = new Color4((color.A) / 256.0f, color.R / 256.0f, color.G / 256.0f, color.B / 256.0f);
            m_dxEffect.SetValue<Color4>(SurfColor, color2);
        }

        /// <summary>
        /// Sets the color for the current technique.
        /// </summary>
        /// <param name="color">The new color.</param>
        public void SetColor(Color4 color)
        {
            InitializeHandles();
            // A Color4 is passed to the shader as given, with no conversion or scaling.
            m_dxEffect.SetValue<Color4>(SurfColor, color);
        }
        #endregion
    }
}
