using TeltaZo.IwGeometry;

namespace TeltaZo.Platform
{
    /// <summary>
    /// The OpenGL mesh, attributes and drawing that the Ogl graphics cache meshes share; each of
    /// them holds one and hands itself in where the mesh kind matters.
    /// </summary>
    public class OglCommon : GraphicsCacheMeshXX
    {
        /// <summary>With no mesh given, a new one is made, drawn as a gizmo if isGizmo.</summary>
        public OglCommon(IndexedOpenGLMesh mesh, bool isGizmo)
            : base(mesh, System.Windows.Media.Colors.White,
                isGizmo ? GraphicsCacheObjType.Gizmo : GraphicsCacheObjType.Unknown)
        {
        }

        /// <summary>World size of one pixel at the point, in the active viewport.</summary>
        public static double ComputeOnePixelSize(IwVector3d point)
        {
            return Global.ActiveViewport.GetOnePixelSizeInWorldSpace(point);
        }

        /// <summary>The mesh primitive that holds the cache mesh's elements.</summary>
        private static int PrimitiveOf(AbsGraphicsCacheMesh cacheMesh)
        {
            if (cacheMesh is AbsScreenSpaceEdgeGCM)
            {
                return (int)MeshPrimitiveType.MeshEdge;
            }
            if (cacheMesh is AbsScreenSpacePointGCM)
            {
                return (int)MeshPrimitiveType.MeshVertex;
            }
            return (int)MeshPrimitiveType.MeshTriangle;
        }

        /// <summary>Draws the mesh with the world transform, after the cache mesh's own preparation.</summary>
        public void DrawOgl(AbsGraphicsCacheMesh cacheMesh, IwMatrix worldTransform, GraphicObject graphicNode)
        {
            Visible = cacheMesh.Visible;
            if (!Visible || Mesh == null)
            {
                return;
            }
            cacheMesh.OnDrawingInternal(graphicNode);
            Draw(worldTransform.GetSlimDXMatrix(), graphicNode);
        }

        /// <summary>Sets every attribute of the cache mesh back to 0.</summary>
        public void ResetAttributeBufferOgl(AbsGraphicsCacheMesh cacheMesh)
        {
            int[] attributes = cacheMesh.GetAttributes();
            if (Attribs != null && attributes != null)
            {
                Attribs.Reset(attributes.Length);
            }
        }

        /// <summary>The index list of the cache mesh's primitive.</summary>
        public int[] GetIndicesOgl(AbsGraphicsCacheMesh cacheMesh)
        {
            int primitive = PrimitiveOf(cacheMesh);
            int[] indices = new int[Mesh.GetIndicesCount(primitive)];
            if (indices.Length > 0)
            {
                unsafe
                {
                    fixed (int* buffer = &indices[0])
                    {
                        Mesh.GetIndices(primitive, buffer);
                    }
                }
            }
            return indices;
        }
    }
}
