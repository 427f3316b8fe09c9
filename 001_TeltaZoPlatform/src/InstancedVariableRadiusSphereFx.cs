using System;
using SlimDX;
using SlimDX.Direct3D9;
using Color=System.Windows.Media.Color;


namespace TeltaZo.Platform
{
    /// <summary>
    /// InstancedVariableRadiusSphereFx class file
    /// </summary>
    public class InstancedVariableRadiusSphereFx : NVidiaShader
    {
        #region [ Public Variables ]
        /// <summary>
        /// The radius of the sphere.
        /// </summary>
        public EffectHandle Radius;

        /// <summary>
        /// The ViewProj matrix.
        /// </summary>
        public EffectHandle ViewProj;

        /// <summary>
        /// The surface color.
        /// </summary>
        public EffectHandle SurfColor;

        /// <summary>
        /// The MaterialID.
        /// </summary>
        public EffectHandle MaterialID;

        /// <summary>
        /// The color picker handle.
        /// </summary>
        public EffectHandle ColorPickerHandle;
        #endregion

        #region [ Constructor/Destructor/Lifecycle Methods ]
        /// <summary>
        /// Overides the original NVidiaShader init method, calling it then setting up
        /// variables that are expected to be set as class variables.
        /// </summary>
        /// <param name="deviceIn">The device.</param>
        public override void Init(Device deviceIn)
        {
            // The base Init runs first so that the effect and device are ready before the surface
            // colour is set.
            base.Init(deviceIn);
            SurfaceColor = System.Windows.Media.Colors.Black; // full black
        }
        #endregion

        #region [ Public Variables/Properties ]
        /// <summary>
        /// The name.
        /// </summary>
        public static readonly string s_name = BuiltinEffect.InstancedVariableRadiusSphere.ToString();

        /// <summary>
        /// The effect file name.
        /// </summary>
        private static readonly string s_FxFileName = @"HLSL\instancedVariableRadiusSphere.fx";
        #endregion



        /// <summary>
        /// Constructor. Initializes the NVidiaShader variables, and initializes the
        /// HLSL technique.
        /// </summary>
        public InstancedVariableRadiusSphereFx(Device deviceIn, EffectContainer parent)
            : base(parent, s_FxFileName, s_name)
        {
            // Init runs before the technique is chosen because the technique is looked up on
            // m_dxEffect.
            Init(deviceIn);
            // Set the initial technique to be used.
            m_dxEffect.Technique = m_dxEffect.GetTechnique("screensphere");
        }

        /// <summary>
        /// Initializes the variables used to set HLSL handle values.
        /// </summary>
        public void InitializeHandles()
        {
            // ViewProj stands for the whole handle set, so every handle is looked up once, on
            // first use, and reused afterwards.
            if (ViewProj == null)
            {
                ViewProj = m_dxEffect.GetParameter(null, "ViewProj");
                SurfColor = m_dxEffect.GetParameter(null, "SurfColor");
                Radius = m_dxEffect.GetParameter(null, "Radius");
                MaterialID = m_dxEffect.GetParameter(null, "MaterialID");
                ColorPickerHandle = m_dxEffect.GetParameter(null, "ColorPicker");
            }
        }

        #region [ Public Methods ]
        /// <summary>
        /// Sets ViewProj for the current technique.
        /// </summary>
        /// <param name="world">The world.</param>
        /// <param name="view">The view.</param>
        /// <param name="projection">The projection.</param>
        public override void SetMatrices(Matrix world, Matrix view, Matrix projection)
        {
            InitializeHandles();
            base.SetMatrices(world, view, projection);
            // The shader takes view times projection as one matrix, in that order; reversing the
            // operands gives a different transform.
            Matrix mv = Matrix.Multiply(view, projection);
            m_dxEffect.SetValue<Matrix>(ViewProj, mv);
        }

        /// <summary>
        /// Sets the color picker value.
        /// </summary>
        /// <param name="colorIndex">Index of the color.</param>
        public void SetColorPicker(int colorIndex)
        {
            InitializeHandles();
            // The value is passed through as given, with no range check on the index.
            m_dxEffect.SetValue<int>(ColorPickerHandle, colorIndex);
        }

        /// <summary>
        /// Enables the highlight, as specified by the input color.
        /// </summary>
        /// <param name="highlightColor">Color of the highlight.</param>
        public void EnableHighlight(Color highlightColor)
        {
            // A highlight is just a surface colour change, so a later SetColor call replaces it.
            SetColor(highlightColor);
        }

        /// <summary>
        /// Sets the radius for the current technique.
        /// </summary>
        /// <param name="radius">The radius value.</param>
        public void SetRadius(double radius)
        {
            InitializeHandles();
            // The radius is narrowed to float because the shader parameter is single precision.
            m_dxEffect.SetValue<float>(Radius, (float)radius);
        }

        /// <summary>
        /// Sets the color for the current technique.
        /// </summary>
        /// <param name="color">The color.</param>
        public void SetColor(Color color)
        {
            InitializeHandles();
            // Each byte channel is divided by 256, so full intensity 255 maps to about 0.996
            // rather than 1.0; for example R = 128 gives 0.5.
            Color4 color2 = new Color4((color.A) / 256.0f, color.R / 256.0f, color.G / 256.0f, color.B / 256.0f);
            m_dxEffect.SetValue<Color4>(SurfColor, color2);
        }

        /// <summary>
        /// Sets the color for the current technique.
        /// </summary>
        /// <param name="color">Color</param>
        public void SetColor(SlimDX.Color4 color)
        {
            InitializeHandles();
            // A Color4 is passed to the shader as given, with no conversion or scaling.
            m_dxEffect.SetValue<Color4>(SurfColor, color);
        }

        /// <summary>
        /// Sets the item's MaterialID.
        /// </summary>
        /// <param name="ID">The ID to set.</param>
        public void SetMaterialID(int ID)
        {
            InitializeHandles();
            // InitializeHandles runs first so that the MaterialID handle is looked up before it is
            // used.
            m_dxEffect.SetValue<int>(MaterialID, ID);
        }
        #endregion
    }
}
