/*
 * Wireframe cache mesh that keeps color, cache type and visibility in its base class and hands
 * drawing, index reading and disposal to an OglCommon it owns, passing itself in so OglCommon can
 * pick the mesh primitive by this object's type.
 */
using System.Windows.Media;
using TeltaZo.IwGeometry;

namespace TeltaZo.Platform
{
    /// <summary>
    /// Wireframe mesh drawn through OpenGL, the counterpart of DxWireframeGraphicsCacheMesh.
    /// </summary>
    public class OglWireframeGraphicsCacheMesh : AbsWireframeGraphicsCacheMesh
    {
        private readonly OglCommon m_gl;

        public OglWireframeGraphicsCacheMesh(IndexedOpenGLMesh mesh, Color baseColor, GraphicsCacheObjType cacheType, bool visible = true)
            : base(baseColor, cacheType, visible)
        {
            m_gl = new OglCommon(mesh, cacheType == GraphicsCacheObjType.Gizmo);
            // The OglCommon constructor only tells Gizmo from Unknown, so the given type is set
            // again here.
            m_gl.CacheType = cacheType;
        }

        /// <summary>Like the DirectX wireframe, it reports no points.</summary>
        public override IwTArray<IwVector3d> GetPoints()
        {
            return new IwTArray<IwVector3d>(0);
        }

        public override double ComputePickTolerance(IwVector3d pointOnObject)
        {
            // One and a half pixels in world units at the point: a pixel size of 0.02 gives 0.03.
            return OglCommon.ComputeOnePixelSize(pointOnObject) * 1.5;
        }

        public override void Draw(IwMatrix worldTransform, GraphicObject graphicNode = null)
        {
            // DrawOgl copies this mesh's Visible first and draws nothing when hidden or without a
            // mesh.
            m_gl.DrawOgl(this, worldTransform, graphicNode);
        }

        public override int[] GetIndices()
        {
            return m_gl.GetIndicesOgl(this);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_gl.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
