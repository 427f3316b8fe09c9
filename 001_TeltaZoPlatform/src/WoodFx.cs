using System;
using SlimDX;
using SlimDX.Direct3D9;
using Color=System.Windows.Media.Color;
using EventArgs=System.EventArgs;
using DefaultValueAttribute=System.ComponentModel.DefaultValueAttribute;
using DesignOnlyAttribute=System.ComponentModel.DesignOnlyAttribute;
using DefaultPropertyAttribute = System.ComponentModel.DefaultPropertyAttribute;
using TeltaZo.Power;
using TeltaZo.UtilityToolkit.Input.BuildingBlocks;
using ReadOnlyAttribute = System.ComponentModel.ReadOnlyAttribute;
using DescriptionAttribute = System.ComponentModel.DescriptionAttribute;
using BrowsableAttribute = System.ComponentModel.BrowsableAttribute;

namespace TeltaZo.Platform
{
    /// <summary>
    /// WoodFx class file
    /// </summary>
    [DefaultProperty("Specular Power"), UIClass()]
    public class WoodFx : NVidiaShader, IUIEventReceiver
    {
        #region [ Public Variables/Properties ]
        /// <summary>
        /// The specular index.
        /// </summary>
        /// <remarks>
        /// The ideal (as defined by the specification writer) range for <see cref="specular"/> is [0.0, 2.0].
        /// </remarks>
        [Description("Specular Value: Range - [0.0-2.0]")]
        public float specular = 2.0f;
        /// <summary>
        /// Accesses/shows the Specular Power value.
        /// </summary>
        [Description("Specular Power: Range - [1.0-128.0]")]
        public float specularPower = 128.0f;
        /// <summary>
        /// The 2nd surface color.
        /// </summary>
        [Description("Second Surface Color"), Param(Title = "Second Surface Color")]
        public Color surfaceColor2;
        /// <summary>
        /// The ring scale.
        /// </summary>
        /// <remarks>
        /// The ideal (as defined by the specification writer) range for <see cref="ringScale"/> is [0.0, 10.0].
        /// </remarks>
        [Description("Ring Scale: Range - [0.0-10.0]")]
        public float ringScale = 0.46f;
        /// <summary>
        /// The amplitude scale.
        /// </summary>
        /// <remarks>
        /// The ideal (as defined by the specification writer) range for <see cref="ampScale"/> is [0.01, 2.0].
        /// </remarks>
        [DefaultValue(2.0f), Description("Amplitude Scale: Range - [0.01-2.0]"), DesignOnly(false), ReadOnly(true)]
        public float ampScale = 0.7f;
        /// <summary>
        /// The P scale.
        /// </summary>
        /// <remarks>
        /// The ideal (as defined by the specification writer) range for <see cref="pScale"/> is [0.01, 10.0].
        /// </remarks>
        [Description("P Scale: Range - [0.01-10.0]"), Browsable(false)]
        public float pScale = 8.0f;
        /// <summary>
        /// Stores the P offset.
        /// </summary>
        /// <remarks>No range for P offset; any value will work.</remarks>
        public Vector3 pOffset = new Vector3(-10.0f, -11.0f, 7.0f);
        /// <summary>
        /// The name.
        /// </summary>
        public static readonly string Name = BuiltinEffect.Wood.ToString();
        /// <summary>
        /// The effect file name.
        /// </summary>
        private static readonly string s_FxFileName = @"HLSL\wood_2Lights.fx";
        #endregion [ Public Variables/Properties ]

        #region [ Private Variables ]
        /// <summary>
        /// The first wood color EffectHandle.
        /// </summary>
        private EffectHandle WoodColor1;

        /// <summary>
        /// The second wood color EffectHandle.
        /// </summary>
        private EffectHandle WoodColor2;

        /// <summary>
        /// The specular index EffectHandle.
        /// </summary>
        private EffectHandle Ks;

        /// <summary>
        /// The ring scale EffectHandle.
        /// </summary>
        private EffectHandle RingScale;

        /// <summary>
        /// The amp scale EffectHandle.
        /// </summary>
        private EffectHandle AmpScale;

        /// <summary>
        /// The p scale EffectHandle.
        /// </summary>
        private EffectHandle PScale;

        /// <summary>
        /// The specular exponent EffectHandle.
        /// </summary>
        private EffectHandle SpecExpon;
        #endregion [ Private Variables ]

        #region [ Constructor/Destructor/Lifecycle Methods ]
        /// <summary>
        /// Overides the original NVidiaShader init method, calling it then setting up
        /// variables that are expected to be set as class variables.
        /// </summary>
        /// <param name="deviceIn">The Device object.</param>
        public override void Init(Device deviceIn)
        {
            base.Init(deviceIn);
        }
        #endregion [ Constructor/Destructor/Lifecycle Methods ]

        #region [ Public Methods ]
        /// <summary>
        /// Wood event handler
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        public void UIEventHandler(object sender, EventArgs e)
        {
            // A UI edit only raises a redraw; the new values are read in the next SetMatrices
            // call.
            GraphicEffect.UpdateGraphicsEvent.Invoke();
        }

        /// <summary>
        /// Constructor. Initializes the NVidiaShader variables, and initializes the HLSL technique.
        /// </summary>
        /// <param name="deviceIn"><see cref="Device">The device.</see></param>
        /// <param name="parent">The parent <see cref="EffectContainer">container of parameters</see>.</param>
        public WoodFx(Device deviceIn, EffectContainer parent)
            : base(parent, s_FxFileName, "Wood")
        {
            // The colours are set before Init, so whatever base.Init does runs with the wood
            // colours already in place.
            m_surfaceColor = Color.FromArgb(255, 220, 180, 0); // YELLOWISH-BROWN
            surfaceColor2 = Color.FromArgb(255, 150, 110, 0); // DARK YELLOWISH-BROWN
            Init(deviceIn);
        }

        /// <summary>
        /// Initializes the HLSL handles and sets the wood parameters for the current technique
        /// </summary>
        /// <param name="world">The world.</param>
        /// <param name="view">The view.</param>
        /// <param name="projection">The projection.</param>
        public override void SetMatrices(Matrix world, Matrix view, Matrix projection)
        {
            // WoodColor1 is the first-use guard, so all the wood handles are looked up once, on
            // the first draw.
            if (WoodColor1 == null)
            {
                WoodColor1 = m_dxEffect.GetParameter(null, "WoodColor1");
                WoodColor2 = m_dxEffect.GetParameter(null, "WoodColor2");
                Ks = m_dxEffect.GetParameter(null, "Ks");
                RingScale = m_dxEffect.GetParameter(null, "RingScale");
                AmpScale = m_dxEffect.GetParameter(null, "AmpScale");
                PScale = m_dxEffect.GetParameter(null, "PScale");
                SpecExpon = m_dxEffect.GetParameter(null, "SpecExpon");
            }
            // The handles must exist before base.SetMatrices and the value uploads that follow.
            base.SetMatrices(world, view, projection);

            // The Color4 is built from the byte channels scaled to the 0-1 range.
            Color4 diffuseColor = new Color4(m_surfaceColor.R / 255.0f, m_surfaceColor.G / 255.0f, m_surfaceColor.B / 255.0f);
            m_dxEffect.SetValue<Color4>(WoodColor1, diffuseColor);

            Color4 secondColor = new Color4(surfaceColor2.R / 255.0f, surfaceColor2.G / 255.0f, surfaceColor2.B / 255.0f);
            m_dxEffect.SetValue<Color4>(WoodColor2, secondColor);

            // The field values are uploaded every frame; pOffset is never sent to the shader.
            m_dxEffect.SetValue<float>(Ks, specular);
            m_dxEffect.SetValue<float>(RingScale, ringScale);
            m_dxEffect.SetValue<float>(AmpScale, ampScale);
            m_dxEffect.SetValue<float>(PScale, pScale);
            m_dxEffect.SetValue<float>(SpecExpon, specularPower);
        }
        #endregion [ Public Methods ]
    }
}
