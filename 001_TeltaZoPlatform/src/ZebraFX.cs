using SlimDX;
using SlimDX.Direct3D9;
using Color=System.Windows.Media.Color;

namespace TeltaZo.Platform
{
    /// <summary>
    /// ZebraFx class file
    /// </summary>
    public class ZebraFX : NVidiaShader
    {
        #region [ Private Variables ]
        /// <summary>
        /// The line count EffectHandle.
        /// </summary>
        private EffectHandle LineCount;

        /// <summary>
        /// The Zebra color 1 EffectHandle.
        /// </summary>
        private EffectHandle ZebraColor1;

        /// <summary>
        /// The Zebra color 2 EffectHandle.
        /// </summary>
        private EffectHandle ZebraColor2;

        /// <summary>
        /// The Stripes are vertical EffectHandle.
        /// </summary>
        private EffectHandle StripesAreVertical;
        #endregion [ Private Variables ]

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
        #endregion [ Constructor/Destructor/Lifecycle Methods ]

        #region [ Public Variables/Properties ]
        /// <summary>
        /// The name.
        /// </summary>
        public static readonly string Name = BuiltinEffect.Zebra.ToString();
        /// <summary>
        /// The effect file name.
        /// </summary>
        private static readonly string s_FxFileName = @"HLSL\zebra.fx";
        #endregion

        #region [ Public Methods ]
        /// <summary>
        /// Constructor. Initializes the NVidiaShader variables, and initializes the
        /// HLSL technique.
        /// </summary>
        /// <param name="deviceIn">The device.</param>
        /// <param name="parent">The parent.</param>
        public ZebraFX(Device deviceIn, EffectContainer parent)
            : base(parent, s_FxFileName, Name)
        {
            Init(deviceIn);
        }

        /// <summary>
        /// Initializes the variables used to set HLSL handle values.
        /// </summary>
        public void InitializeHandles()
        {
            // LineCount is the first-use guard for all four handles.
            if (LineCount == null)
            {
                LineCount = m_dxEffect.GetParameter(null, "LineCount");
                ZebraColor1 = m_dxEffect.GetParameter(null, "ZebraColor1");
                ZebraColor2 = m_dxEffect.GetParameter(null, "ZebraColor2");
                // The shader parameter name differs from the field name: StripesAreVertical is
                // bound to "VerticalStripes".
                StripesAreVertical = m_dxEffect.GetParameter(null, "VerticalStripes");
            }
        }

        /// <summary>
        /// Initializes the HLSL handles and sets the matrices for the current technique.
        /// </summary>
        /// <param name="world">The world.</param>
        /// <param name="view">The view.</param>
        /// <param name="projection">The projection.</param>
        public override void SetMatrices(Matrix world, Matrix view, Matrix projection)
        {
            // The handles are set up here too, so that the setters can be used after the first
            // draw without a lookup.
            InitializeHandles();
            base.SetMatrices(world, view, projection);
        }

        /// <summary>
        /// Sets the stripe count for the current technique
        /// </summary>
        /// <param name="count">The stripe count.</param>
        public void SetStripeCount(int count)
        {
            InitializeHandles();
            // The count is passed through as given, including zero or negative values.
            m_dxEffect.SetValue<int>(LineCount, count);
        }

        /// <summary>
        /// Sets the color1 for the current technique
        /// </summary>
        /// <param name="color">The color.</param>
        public void SetColor1(Color4 color)
        {
            InitializeHandles();
            m_dxEffect.SetValue<Color4>(ZebraColor1, color);
        }

        /// <summary>
        /// Sets the color2 for the current technique
        /// </summary>
        /// <param name="color">The new color.</param>
        public void SetColor2(Color4 color)
        {
            InitializeHandles();
            m_dxEffect.SetValue<Color4>(ZebraColor2, color);
        }

        /// <summary>
        /// Sets the vertical stripes for the current technique
        /// </summary>
        /// <param name="stripesAreVertical">If set to <c>true</c> [stripes are vertical].</param>
        public void SetVerticalStripes(bool stripesAreVertical)
        {
            InitializeHandles();
            m_dxEffect.SetValue<bool>(StripesAreVertical, stripesAreVertical);
        }
        #endregion
    }
}
