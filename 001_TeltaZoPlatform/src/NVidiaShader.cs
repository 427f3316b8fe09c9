/*
 * Base class for effects loaded from fx files: the constructor only finds the file path, and Init
 * compiles the effect through the global resource cache and captures its starting values in
 * DefaultSettings. SetMatrices derives the world inverse-transpose, world-view-projection and
 * view-inverse matrices and writes them, with the world matrix, to fixed parameter names.
 */
using SlimDX.Direct3D9;
using SlimDX;
using TeltaZo.UtilityToolkit;

namespace TeltaZo.Platform
{
    public class NVidiaShader : GraphicEffect
    {
        private EffectHandle World;
        private EffectHandle WorldIT;
        private EffectHandle WorldViewProj;
        private EffectHandle ViewI;

        public string FxFileName { get; private set; }
        public string FxFilePath { get; private set; }

        public GraphicEffectSettings DefaultSettings { get; private set; }
        /// <summary>
        /// Nothing is loaded here; each derived constructor calls Init afterwards.
        /// </summary>
        public NVidiaShader(EffectContainer parent, string relativePath, string name)
            : base(parent)
        {
            FxFileName = relativePath;
            FxFilePath = Utility.FindMediaFile(FxFileName);
            Name = name;
        }

        public override void Init(Device deviceIn)
        {
            device = deviceIn;

            ShaderFlags flags = ShaderFlags.None;

            // Loaded with no macros, include handler or pool; the resource cache supplies the
            // effect.
            m_dxEffect = ResourceCache.GetGlobalInstance().CreateEffectFromFile(device, FxFilePath, null, null, flags, null);
            // Taken straight after loading, so DefaultSettings holds the values defined in the fx
            // file.
            DefaultSettings = new GraphicEffectSettings(m_dxEffect);
        }
        public override void SetMatrices(Matrix world, Matrix view, Matrix projection)
        {
            // World is applied first, then view, then projection.
            var worldViewProj = Matrix.Multiply(world, Matrix.Multiply(view,projection));
            var worldITNoTranspose = Matrix.Invert(world);
            // The inverse-transpose of world, the usual matrix for carrying normals through a
            // non-uniform scale.
            var worldIT = Matrix.Transpose(worldITNoTranspose);
            var viewI = Matrix.Invert(view);
            // World stands for all four handles, which are fetched together on the first call.
            if (World == null)
            {
                World = m_dxEffect.GetParameter(null, "World");
                WorldIT = m_dxEffect.GetParameter(null, "WorldIT");
                WorldViewProj = m_dxEffect.GetParameter(null, "WorldViewProj");
                ViewI = m_dxEffect.GetParameter(null, "ViewI");
            }
            m_dxEffect.SetValue<Matrix>(World, world);
            m_dxEffect.SetValue<Matrix>(WorldIT, worldIT);
            m_dxEffect.SetValue<Matrix>(WorldViewProj, worldViewProj);
            m_dxEffect.SetValue<Matrix>(ViewI, viewI);
        }
        public void SetTechnique(string techniqueName)
        {
            m_dxEffect.Technique = m_dxEffect.GetTechnique(techniqueName);
        }
    }
}
