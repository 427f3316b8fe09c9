using System;
using SlimDX;
using SlimDX.Direct3D9;
using Color=System.Windows.Media.Color;
using EventArgs=System.EventArgs;
using DefaultValueAttribute=System.ComponentModel.DefaultValueAttribute;
using DesignOnlyAttribute=System.ComponentModel.DesignOnlyAttribute;
using DefaultPropertyAttribute = System.ComponentModel.DefaultPropertyAttribute;
using DescriptionAttribute = System.ComponentModel.DescriptionAttribute;
using TeltaZo.Power;
using TeltaZo.UtilityToolkit.Input.BuildingBlocks;

namespace TeltaZo.Platform
{
    /// <summary>
    /// ViewDependentFx class file
    /// </summary>
    [UIClass(), DefaultProperty("Specular Power")]
    public class ViewDependentFx : NVidiaShader, IUIEventReceiver
    {
        #region [ Private Variables ]
        /// <summary>
        /// The wood color for 1st select.
        /// </summary>
        private EffectHandle WoodColor1;
        /// <summary>
        /// The specular index EffectHandle.
        /// </summary>
        private EffectHandle Ks;
        /// <summary>
        /// The specular exponent EffectHandle.
        /// </summary>
        private EffectHandle SpecExpon;
        #endregion [ Private Variables ]

        #region [ Public Variables/Properties ]
        /// <summary>
        /// The specular index.
        /// </summary>
        /// <remarks>
        /// The ideal (as defined by the specification writer) range for <see cref="specular"/> is [0.0, 2.0].
        /// </remarks>
        [Description("Specular Value: Range - [0.0-2.0]")]
        public float specular = 0.56f;
        /// <summary>
        /// Accesses/shows the Specular Power value.
        /// </summary>
        [Description("Specular Power: Range - [1.0-128.0]")]
        public float specularPower = 16.0f;
        /// <summary>
        /// Stores the P offset.
        /// </summary>
        /// <remarks>No range for P offset; any value will work.</remarks>
        public Vector3 pOffset = new Vector3(-10.0f, -11.0f, 7.0f);
        /// <summary>
        /// The name.
        /// </summary>
        public static readonly string Name = BuiltinEffect.ViewDependent.ToString();
        /// <summary>
        /// The effect file name.
        /// </summary>
        private static readonly string s_FxFileName = @"HLSL\view_shader_translucent.fx";
        #endregion [ Public Variables/Properties ]

        #region  [ Constructor/Destructor/Lifecycle Methods ]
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

        #region [ Public Methods ]
        /// <summary>
        /// V dependent event handler
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        public void UIEventHandler(object sender, EventArgs e)
        {
            // A UI edit only raises a redraw; the values are uploaded in SetMatrices.
            GraphicEffect.UpdateGraphicsEvent.Invoke();
        }

        /// <summary>
        /// Constructor. Initializes the NVidiaShader variables, and initializes the
        /// HLSL technique.
        /// </summary>
        /// <param name="deviceIn">The device.</param>
        /// <param name="parent">The parent Effect Container.</param>
        public ViewDependentFx(Device deviceIn, EffectContainer parent)
            : base(parent, s_FxFileName, "ViewShader")
        {
            // The colour is set before Init, so whatever base.Init does runs with the orange
            // surface colour in place.
            m_surfaceColor = Color.FromArgb(255, 210, 150, 0); // ORANGE
            Init(deviceIn);
        }

        /// <summary>
        /// Initializes the HLSL handles and sets the color and specular values for the current technique.
        /// </summary>
        /// <param name="world">The world.</param>
        /// <param name="view">The view.</param>
        /// <param name="projection">The projection.</param>
        public override void SetMatrices(Matrix world, Matrix view, Matrix projection)
        {
            // WoodColor1 is the first-use guard for the three handles.
            if (WoodColor1 == null)
            {
                WoodColor1 = m_dxEffect.GetParameter(null, "WoodColor1");
                Ks = m_dxEffect.GetParameter(null, "Ks");
                SpecExpon = m_dxEffect.GetParameter(null, "SpecExpon");
            }
            base.SetMatrices(world, view, projection);

            // The Color4 is built from the byte channels scaled to the 0-1 range.
            Color4 diffuseColor = new Color4(m_surfaceColor.R / 255f, m_surfaceColor.G / 255f, m_surfaceColor.B / 255f);
            m_dxEffect.SetValue<Color4>(WoodColor1, diffuseColor);
            m_dxEffect.SetValue<float>(Ks, specular);
            m_dxEffect.SetValue<float>(SpecExpon, specularPower);
        }
        #endregion
    }
}
