/*
 * Drives the instanced cylinder effect: the constructor loads the fx file and fetches two
 * techniques that SetTechnique switches between. Radius, colour, material id and colour-picker
 * handles are resolved lazily on first use. SetMatrices writes the base matrices and a separate
 * view-projection matrix.
 */
using SlimDX.Direct3D9;
using SlimDX;
using TeltaZo.UtilityToolkit;

namespace TeltaZo.Platform
{
    public class InstancedVariableRadiusCylinderFx : NVidiaShader
    {
        public enum Technique
        {
            Flat,
            Shaded
        }
        public static readonly string Name = BuiltinEffect.InstancedVariableRadiusCylinder.ToString();
        private static readonly string s_FxFileName = "HLSL\\instancedVariableRadiusCylinder.fx";
        private EffectHandle Radius;
        private EffectHandle ShadedTechnique;
        private EffectHandle FlatTechnique;
        private EffectHandle ViewProj;
        private EffectHandle SurfColor;
        private EffectHandle MaterialID;
        private EffectHandle ColorPickerHandle;

        public override void Init(Device deviceIn)
        {
            base.Init(deviceIn);
        }
        public InstancedVariableRadiusCylinderFx(Device deviceIn, EffectContainer parent)
            : base(parent, s_FxFileName, Name)
        {
            Init(deviceIn);

            // Technique handles are fetched by name once, after Init has loaded the effect.
            FlatTechnique = m_dxEffect.GetTechnique("screencyl_notshaded");
            ShadedTechnique = m_dxEffect.GetTechnique("screencyl_shaded");
        }
        public void SetTechnique(Technique technique)
        {
            // An enum value other than Flat or Shaded leaves the current technique unchanged.
            switch (technique)
            {
                case Technique.Flat: m_dxEffect.Technique = FlatTechnique; break;
                case Technique.Shaded: m_dxEffect.Technique = ShadedTechnique; break;
            }
        }

        public void InitializeHandles()
        {
            // ViewProj stands for all five handles, which are fetched together on first use.
            if (ViewProj == null)
            {
                ViewProj = m_dxEffect.GetParameter(null, "ViewProj");
                Radius = m_dxEffect.GetParameter(null, "Radius");
                SurfColor = m_dxEffect.GetParameter(null, "SurfColor");
                MaterialID = m_dxEffect.GetParameter(null, "MaterialID");
                ColorPickerHandle = m_dxEffect.GetParameter(null, "ColorPicker");
            }
        }

        public override void SetMatrices(Matrix world, Matrix view, Matrix projection)
        {
            InitializeHandles();
            base.SetMatrices(world, view, projection);
            // The product applies view first and then projection, following SlimDX's row-vector
            // convention.
            Matrix ViewProjInverse = Matrix.Multiply(view, projection);
            m_dxEffect.SetValue<Matrix>(ViewProj, ViewProjInverse);
        }

        public void SetRadius(double radius)
        {
            InitializeHandles();
            // Narrowed to float, so precision beyond about seven significant digits is lost.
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

        public void SetMaterialID(int ID)
        {
            InitializeHandles();
            m_dxEffect.SetValue<int>(MaterialID, ID);
        }

        public void SetColorPicker(int colorIndex)
        {
            InitializeHandles();
            m_dxEffect.SetValue<int>(ColorPickerHandle, colorIndex);
        }
    }
}
