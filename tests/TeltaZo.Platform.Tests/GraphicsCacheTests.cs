// The graphics cache's per-face attribute buffers (the picking and highlight states of its meshes).
using SlimDX.Direct3D9;
using TeltaZo.IwGeometry;
using Xunit;

namespace TeltaZo.Platform.Tests
{
    public class GraphicsCacheTests
    {
        /// <summary>
        /// Minimal mesh subclass whose abstract overrides do nothing or return empty values, so the
        /// test exercises only the base class's attribute handling.
        /// </summary>
        private class FaceMesh : AbsGraphicsCacheMesh
        {
            public FaceMesh(int faces) : base(new IwColor(), GraphicsCacheObjType.Faces)
            {
                // Each face gets three vertices of its own, so a mesh of 2 faces has 6 vertices,
                // with 32-bit indices and position-only vertex format.
                DxMesh = new Mesh(null, faces, 3 * faces, MeshFlags.Managed | MeshFlags.Use32Bit, VertexFormat.Position);
            }
            public override void HideFaces(IwTArray<int> facesToHide) { }
            public override double ComputePickTolerance(IwVector3d pointOnObject) { return 0; }
            public override void RemoveHighlights(bool removeHiddenAlso) { }
            public override IwTArray<IwVector3d> GetPoints() { return new IwTArray<IwVector3d>(); }
        }

        [Fact]
        public void SetAttributeBuffersToMarksEveryFaceOfEveryMesh()
        {
            var cache = new GraphicsCache();
            var first = new FaceMesh(2);
            var second = new FaceMesh(3);
            cache.MeshCaches.Add(first);
            cache.MeshCaches.Add(second);

            // The call should write the value 4 into every face's attribute entry of each mesh in
            // MeshCaches.
            cache.SetAttributeBuffersTo(4);

            // The expected array lengths match the face counts given above: 2 for the first mesh
            // and 3 for the second.
            Assert.Equal(new[] { 4, 4 }, first.GetAttributes());
            Assert.Equal(new[] { 4, 4, 4 }, second.GetAttributes());
        }
    }
}
