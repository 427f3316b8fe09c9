/*
 * Drives the wireframe effect: each highlight method writes one of four public RGBA colours to the
 * VertexColor parameter, whose handle is looked up on first use. SetMatrices also selects the
 * wireframe technique.
 */
using SlimDX.Direct3D9;
using SlimDX;
using TeltaZo.UtilityToolkit;

namespace TeltaZo.Platform
{
    // the wireframeFX is a specialized effect for drawing wireframes; loading the fx and setting initial values.
    public class WireframeFX : NVidiaShader
    {
        /// <summary>
        /// RGBA components in the 0–1 range: yellow for hovered, black for regular, mid grey for
        /// hidden and red for selected.
        /// </summary>
        public Vector4 HoveredColor = new Vector4(1.0f, 1.0f, 0.0f, 1.0f);
        public Vector4 RegularColor = new Vector4(0.0f, 0.0f, 0.0f, 1.0f);
        public Vector4 HiddenColor = new Vector4(0.5f, 0.5f, 0.5f, 1.0f);
        public Vector4 SelectedColor = new Vector4(1.0f, 0, 0, 1);
        public static readonly string s_MyName = BuiltinEffect.Wireframe.ToString();
        private static readonly string s_MyFxFileName = "HLSL\\wireframe.fx";
        private EffectHandle m_vertexColorHandle;
        public override void Init(Device deviceIn)
        {
            base.Init(deviceIn);
        }
        public WireframeFX(Device deviceIn, EffectContainer parent) : base(parent, s_MyFxFileName, s_MyName)
        {
            Init(deviceIn);
        }

        public void InitializeHandles()
        {
            // The single handle is fetched once and then reused.
            if (m_vertexColorHandle == null)
            {
                m_vertexColorHandle = this.m_dxEffect.GetParameter(null, "VertexColor");
            }
        }
        public override void SetMatrices(Matrix world, Matrix view, Matrix projection)
        {
            InitializeHandles(); //lazy initialization
            base.SetMatrices(world, view, projection);
            // The technique is assigned by name on every SetMatrices call, so it is active for
            // each draw that sets matrices.
            m_dxEffect.Technique = "wireframe";
        }

        public void SetHoveredHighlight()
        {
            InitializeHandles();
            m_dxEffect.SetValue<Vector4>(m_vertexColorHandle, this.HoveredColor);
        }

        public void SetSelectedHighlight()
        {
            InitializeHandles();
            m_dxEffect.SetValue<Vector4>(m_vertexColorHandle, this.SelectedColor);
        }

        public void SetHiddenHighlight()
        {
            InitializeHandles();
            m_dxEffect.SetValue<Vector4>(m_vertexColorHandle, this.HiddenColor);
        }

        public void DisableHighlight()
        {
            InitializeHandles();
            // Returns the vertex colour to RegularColor, undoing any hovered, selected or hidden
            // highlight.
            m_dxEffect.SetValue<Vector4>(m_vertexColorHandle, this.RegularColor);
        }
    }
}
