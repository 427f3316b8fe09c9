/*
 * Drives the highlighted textured effect: after the base class loads the fx file, setters write
 * the texture switch and texture, surface colour, reverse facing flag, transparency and
 * colour-picker index through handles looked up by parameter name. Each setter, and SetMatrices,
 * first calls InitializeHandles, so they can be called in any order after construction.
 */
using SlimDX.Direct3D9;
using SlimDX;
using TeltaZo.UtilityToolkit;

namespace TeltaZo.Platform
{
    public class HighlightedTexturedFx : NVidiaShader
    {
        public static readonly string s_Myname = BuiltinEffect.HighlightedTextured.ToString();
        private static readonly string s_MyFxFileName = "HLSL\\new_material.fx";
        public string optTextureFileName;
        public EffectHandle ObjectHighlightColorHandle;
        public EffectHandle SubObjHighlightColorHandle;
        public EffectHandle TextureEnabledHandle;
        public EffectHandle ColorTextureHandle;
        public EffectHandle SurfColorHandle;
        public EffectHandle ReverseFacingHandle;
        public EffectHandle ColorPickerHandle;
        public EffectHandle TransparencyHandle;
        /// <summary>
        /// Only delegates; the base class loads the effect and builds DefaultSettings.
        /// </summary>
        public override void Init(Device deviceIn)
        {
            base.Init(deviceIn);
        }
        public HighlightedTexturedFx(Device deviceIn, EffectContainer parent) : base(parent, s_MyFxFileName, s_Myname)
        {
            Init(deviceIn);
        }

        public void InitializeHandles()
        {
            // TextureEnabledHandle stands for all eight: they are fetched together on the first
            // call and not looked up again.
            if (TextureEnabledHandle == null)
            {
                TextureEnabledHandle = m_dxEffect.GetParameter(null, "TextureEnabled");
                ColorTextureHandle = m_dxEffect.GetParameter(null, "ColorTexture");
                SubObjHighlightColorHandle = m_dxEffect.GetParameter(null, "SubObjHighlightColor");
                ObjectHighlightColorHandle = m_dxEffect.GetParameter(null, "ObjectHighlightColor");
                SurfColorHandle = m_dxEffect.GetParameter(null, "SurfColor");
                ReverseFacingHandle = m_dxEffect.GetParameter(null, "SwitchReverseFacing");
                ColorPickerHandle = m_dxEffect.GetParameter(null, "ColorPicker");
                TransparencyHandle = m_dxEffect.GetParameter(null, "Transparency");
            }
        }
        public override void SetMatrices(Matrix world, Matrix view, Matrix projection)
        {
            InitializeHandles(); //lazy initialization
            base.SetMatrices(world, view, projection);
        }

        public void EnableTexture(bool bEnable, Texture colorTexture)
        {
            InitializeHandles();

            m_dxEffect.SetValue<bool>(TextureEnabledHandle, bEnable);
            m_dxEffect.SetTexture(ColorTextureHandle, colorTexture);

            // With the texture enabled, the surface colour is forced to white; otherwise the
            // inherited SurfaceColor is used.
            IwColor surfaceColor = bEnable ? (IwColor)System.Windows.Media.Colors.White : SurfaceColor;
            // Color4 takes alpha first, and dividing each byte by 255 maps 0–255 onto 0–1, e.g.
            // 128 becomes about 0.502.
            var surfaceColor4 = new Color4(surfaceColor.A / 255.0f, surfaceColor.R / 255.0f, surfaceColor.G / 255.0f, surfaceColor.B / 255.0f);
            m_dxEffect.SetValue<Color4>(SurfColorHandle, surfaceColor4);
        }

        public void SetSwitchReverseFacing(bool reverseReverseFacing)
        {
            InitializeHandles();
            m_dxEffect.SetValue<bool>(ReverseFacingHandle, reverseReverseFacing);
        }

        public void SetTransparency(float transparency)
        {
            // Handles are resolved lazily, so this may be the first call on a fresh effect.
            InitializeHandles();
            m_dxEffect.SetValue<float>(TransparencyHandle, transparency);
        }

        public void SetColorPicker(int colorIndex)
        {
            InitializeHandles();
            m_dxEffect.SetValue<int>(ColorPickerHandle, colorIndex);
        }
    }
}
