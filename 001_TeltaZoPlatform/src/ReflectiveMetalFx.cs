using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TeltaZo.UtilityToolkit;
using TeltaZo.UtilityToolkit.Input.BuildingBlocks;
using SlimDX;
using SlimDX.Direct3D9;
using Color=System.Windows.Media.Color;

namespace TeltaZo.Platform
{
    /// <summary>
    /// ReflectiveMetalFx class file
    /// </summary>
    public class ReflectiveMetalFx : NVidiaShader
    {
        #region [ Public Variables/Properties ]
        /// <summary>
        /// The diffuse texture file.
        /// </summary>
        private string colorTextureFile = @"HLSL_textures\default_color.dds";
        /// <summary>
        /// The cube texture file.
        /// </summary>
        private string cubeTextureFile = @"HLSL_textures\default_reflection.dds";
        /// <summary>
        /// The specularity power.
        /// </summary>
        private float specularPower = 128.0f;
        /// <summary>
        /// The diffuse texture.
        /// </summary>
        [NonSerialized()]
        private Texture colorTexture;
        /// <summary>
        /// The cube texture.
        /// </summary>
        [NonSerialized()]
        private CubeTexture cubeTexture;
        /// <summary>
        /// The m_diffuse dirt.
        /// </summary>
        public float m_diffuseFromDirt = 0.1f;
        /// <summary>
        /// The m_reflection value.
        /// </summary>
        public float m_reflection = 0.0f;
        /// <summary>
        /// The name.
        /// </summary>
        public static readonly string Name = BuiltinEffect.ReflectiveMetal.ToString();
        /// <summary>
        /// The effect file name.
        /// </summary>
        private static readonly string s_FxFileName = @"HLSL\metalRefl.fx";
        /// <summary>
        /// Gets/sets the specular power variable.
        /// </summary>
        /// <value>The specular power.</value>
        public float SpecularPower
        {
            get
            {
                return specularPower;
            }

            set
            {
                specularPower = value;
                // Each setter raises the update event so that the view is redrawn with the new
                // value.
                GraphicEffect.UpdateGraphicsEvent.Invoke();
            }
        }

        /// <summary>
        /// Gets/sets the amount of reflection.
        /// </summary>
        /// <value>The amount of reflection.</value>
        public float Reflection
        {
            get
            {
                return m_reflection;
            }

            set
            {
                m_reflection = value;
                GraphicEffect.UpdateGraphicsEvent.Invoke();
            }
        }

        /// <summary>
        /// Gets/sets the diffuse from dirt factor.
        /// </summary>
        /// <value>The diffuse from dirt factor.</value>
        public float DiffuseFromDirt
        {
            get
            {
                return m_diffuseFromDirt;
            }

            set
            {
                m_diffuseFromDirt = value;
                GraphicEffect.UpdateGraphicsEvent.Invoke();
            }
        }

        /// <summary>
        /// Gets/sets the color texture file.
        /// </summary>
        /// <value>The color texture file.</value>
        public string ColorTextureFile
        {
            get
            {
                return colorTextureFile;
            }

            set
            {
                // Changing the file name does not reload the texture, because textures are only
                // loaded in Init.
                colorTextureFile = value;
            }
        }
        #endregion

        #region [ Private Variables ]
        /// <summary>
        /// The HLSL "color texture" variable.
        /// </summary>
        private EffectHandle ColorTexture;
        /// <summary>
        /// The HLSL "cube environment map" variable.
        /// </summary>
        private EffectHandle CubeEnvMap;
        /// <summary>
        /// The HLSL "surface color" variable.
        /// </summary>
        private EffectHandle SurfColor;
        /// <summary>
        /// The HLSL "specular exponent" variable.
        /// </summary>
        private EffectHandle SpecExpon;
        /// <summary>
        /// The HLSL "Kd" variable.
        /// </summary>
        private EffectHandle Kd;
        /// <summary>
        /// The HLSL "Kr" variable.
        /// </summary>
        private EffectHandle Kr;
        #endregion

        #region  [ Constructor/Destructor/Lifecycle Methods ]
        /// <summary>
        /// Overides the original NVidiaShader init method, calling it then setting up
        /// variables that are expected to be set as class variables.
        /// </summary>
        /// <param name="deviceIn">The device.</param>
        public override void Init(Device deviceIn)
        {
            base.Init(deviceIn);
            // Allocate textures
            string colorTextureFullPath = Utility.FindMediaFile(colorTextureFile);
            // The texture is created on the device field that base.Init sets up, so base.Init has
            // to run first.
            colorTexture = ResourceCache.GetGlobalInstance().CreateTextureFromFile(device, colorTextureFullPath);
            string cubeTextureFullPath = Utility.FindMediaFile(cubeTextureFile);
            // The cube map comes from the same shared resource cache as the colour texture.
            cubeTexture = ResourceCache.GetGlobalInstance().CreateCubeTextureFromFile(device, cubeTextureFullPath);
            // The default surface colour is white, so the textures show untinted.
            SurfaceColor = System.Windows.Media.Colors.White;
        }

        /// <summary>
        /// Constructor. Initializes the NVidiaShader variables, and initializes the
        /// HLSL technique.
        /// </summary>
        /// <param name="deviceIn">The device.</param>
        /// <param name="parent">The parent Effect Container.</param>
        public ReflectiveMetalFx(Device deviceIn, EffectContainer parent)
            : base(parent, s_FxFileName, "Reflective Metal")
        {
            // Textures are loaded from the default file names, because the property setters cannot
            // have run before the constructor.
            Init(deviceIn);
        }
        #endregion

        #region [ Public Methods ]
        /// <summary>
        /// Initializes the variables used to set HLSL handle values.
        /// </summary>
        public void InitializeHandles()
        {
            // ColorTexture is the first-use guard for all six handles.
            if (ColorTexture == null)
            {
                ColorTexture = m_dxEffect.GetParameter(null, "ColorTexture");
                CubeEnvMap = m_dxEffect.GetParameter(null, "CubeEnvMap");
                SurfColor = m_dxEffect.GetParameter(null, "SurfColor");
                SpecExpon = m_dxEffect.GetParameter(null, "SpecExpon");
                Kd = m_dxEffect.GetParameter(null, "Kd");
                Kr = m_dxEffect.GetParameter(null, "Kr");
            }
        }

        /// <summary>
        /// Sets SurfColor and sets the Untextured technique for the current technique.
        /// </summary>
        /// <param name="world">The world.</param>
        /// <param name="view">The view.</param>
        /// <param name="projection">The projection.</param>
        public override void SetMatrices(Matrix world, Matrix view, Matrix projection)
        {
            InitializeHandles();
            base.SetMatrices(world, view, projection);

            // The textures and values are set again on every SetMatrices call, so property changes
            // take effect on the next draw.
            m_dxEffect.SetTexture(ColorTexture, colorTexture);
            m_dxEffect.SetTexture(CubeEnvMap, cubeTexture);
            // The Color4 is built from the byte channels of the surface colour, scaled to the
            // 0 to 1 range.
            Color4 surfColor = new Color4(m_surfaceColor.R / 255f, m_surfaceColor.G / 255f, m_surfaceColor.B / 255f);
            m_dxEffect.SetValue<Color4>(SurfColor, surfColor);
            m_dxEffect.SetValue<float>(SpecExpon, specularPower);
            m_dxEffect.SetValue<float>(Kd, m_diffuseFromDirt);
            m_dxEffect.SetValue<float>(Kr, m_reflection);
            // The Untextured technique is forced on every call, replacing any technique chosen
            // elsewhere.
            m_dxEffect.Technique = "Untextured";
        }
        #endregion
    }
}
