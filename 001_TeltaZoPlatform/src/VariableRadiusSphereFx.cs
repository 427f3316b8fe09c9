/*
 * Drives the variable-radius sphere effect: construction loads the fx file, sets a black surface
 * colour and selects a fixed technique. Radius, colour and view-projection handles are resolved
 * lazily on first use. SetMatrices writes the base matrices plus the view-projection product.
 */
using SlimDX.Direct3D9;
using SlimDX;
using TeltaZo.UtilityToolkit;

namespace TeltaZo.Platform
{
    public class VariableRadiusSphereFx : NVidiaShader
    {
        public static readonly string s_name = BuiltinEffect.VariableRadiusSphere.ToString();
        private static readonly string s_FxFileName = "HLSL\\variableRadiusSphere.fx";

        public EffectHandle Radius;
        public EffectHandle ViewProj;
        public EffectHandle SurfColor;

        public override void Init(Device deviceIn)
        {
            base.Init(deviceIn);
            // Runs after base.Init, so DefaultSettings has already captured the file's values
            // before the colour is set.
            SurfaceColor = (IwColor)System.Windows.Media.Colors.Black;
        }
        public VariableRadiusSphereFx(Device deviceIn, EffectContainer parent) : base(parent, s_FxFileName, s_name)
        {
            Init(deviceIn);
            // The technique is chosen once here and not changed elsewhere in this class.
            m_dxEffect.Technique = m_dxEffect.GetTechnique("screensphere");
        }

        public void InitializeHandles()
        {
            // ViewProj stands for all three handles, which are fetched together.
            if (ViewProj == null)
            {
                ViewProj = m_dxEffect.GetParameter(null, "ViewProj");
                SurfColor = m_dxEffect.GetParameter(null, "SurfColor");
                Radius = m_dxEffect.GetParameter(null, "Radius");
            }
        }

        public override void SetMatrices(Matrix world, Matrix view, Matrix projection)
        {
            InitializeHandles();
            base.SetMatrices(world, view, projection);
            // View is applied first, then projection, under SlimDX's row-vector convention.
            Matrix ViewProjInverse = Matrix.Multiply(view, projection);
            m_dxEffect.SetValue<Matrix>(ViewProj, ViewProjInverse);
        }

        public void EnableHighlight(System.Windows.Media.Color highlightColor)
        {
            // Highlighting only replaces the surface colour; the earlier colour is not restored
            // here.
            SetColor(highlightColor);
        }

        public void SetRadius(double radius)
        {
            InitializeHandles();
            m_dxEffect.SetValue<float>(Radius, (float)radius);
        }

        public void SetColor(System.Windows.Media.Color color)
        {
            InitializeHandles();
            Color4 c = new Color4(color.A / 256.0f, color.R / 256.0f, color.G / 256.0f, color.B / 256.0f);
            m_dxEffect.SetValue<Color4>(SurfColor, c);
        }

        public void SetColor(Color4 color)
        {
            InitializeHandles();
            // The colour is passed as it is, with no scaling.
            m_dxEffect.SetValue<Color4>(SurfColor, color);
        }
    }
}
