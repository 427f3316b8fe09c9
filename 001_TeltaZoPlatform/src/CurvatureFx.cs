using SlimDX;
using SlimDX.Direct3D9;
using Color=System.Windows.Media.Color;
using DefaultValueAttribute=System.ComponentModel.DefaultValueAttribute;
using DesignOnlyAttribute=System.ComponentModel.DesignOnlyAttribute;
using DefaultPropertyAttribute = System.ComponentModel.DefaultPropertyAttribute;

namespace TeltaZo.Platform
{
    /// <summary>
    /// CurvatureFx class file
    /// </summary>
    public class CurvatureFX : NVidiaShader
    {
        /// <summary>
        /// The curvature techniques available in the effect.
        /// </summary>
        public enum Technique
        {
            /// <summary>
            /// Mean curvature setting.
            /// </summary>
            Mean = 0,
            /// <summary>
            /// Gaussian curvature setting.
            /// </summary>
            Gaussian = 1,
        }

        #region [ Private Variables ]
        /// <summary>
        /// The HLSL "MeanTechnique" variable.
        /// </summary>
        private EffectHandle MeanTech;
        /// <summary>
        /// The "GaussianTechnique" variable.
        /// </summary>
        private EffectHandle GaussianTech;
        /// <summary>
        /// The Min EffectHandle.
        /// </summary>
        private EffectHandle Min;

        /// <summary>
        /// The Max EffectHandle.
        /// </summary>
        private EffectHandle Max;
        #endregion

        #region [ Constructor/Destructor/Lifecycle Methods ]
        /// <summary>
        /// Overides the original NVidiaShader init method, calling it then setting up
        /// variables that are expected to be set as class variables.
        /// </summary>
        /// <param name="deviceIn">The device.</param>
        public override void Init(Device deviceIn)
        {
            base.Init(deviceIn);
        }
        #endregion

        #region [ Public Variables/Properties ]
        /// <summary>
        /// The name.
        /// </summary>
        public static readonly string Name = BuiltinEffect.Curvature.ToString();

        /// <summary>
        /// The effect file name.
        /// </summary>
        private static readonly string s_FxFileName = @"HLSL\curvature.fx";
        #endregion

        #region [ Public Methods ]
        /// <summary>
        /// Constructor. Initializes the NVidiaShader variables, and initializes the
        /// HLSL technique.
        /// </summary>
        /// <param name="deviceIn">The device.</param>
        /// <param name="parent">The parent Effect Container.</param>
        public CurvatureFX(Device deviceIn, EffectContainer parent)
            : base(parent, s_FxFileName, Name)
        {
            Init(deviceIn);
            // The techniques are looked up after Init, since they come from m_dxEffect.
            MeanTech = m_dxEffect.GetTechnique("MeanCurvature");
            GaussianTech = m_dxEffect.GetTechnique("GaussianCurvature");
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
                case Technique.Mean:
                    m_dxEffect.Technique = MeanTech;
                    break;
                case Technique.Gaussian:
                    m_dxEffect.Technique = GaussianTech;
                    break;
            }

        }

        #region [ Public Methods ]
        /// <summary>
        /// Initializes the Min and Max handles and sets the matrices for the current technique.
        /// </summary>
        /// <param name="world">The world.</param>
        /// <param name="view">The view.</param>
        /// <param name="projection">The projection.</param>
        public override void SetMatrices(Matrix world, Matrix view, Matrix projection)
        {
            // Min and Max are looked up here but never given values in this class.
            if (Min == null)
            {
                Min = m_dxEffect.GetParameter(null, "Min");
                Max = m_dxEffect.GetParameter(null, "Max");
            }
            base.SetMatrices(world, view, projection);
        }
        #endregion
        #endregion
    }
}
