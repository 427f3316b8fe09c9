// J70: colour and geometry helpers (HSLColor, MeshMapper, SubDEdgePolyLine, triangle clipping,
// poly-brep flattening, construction-plane snapping). J28 and J65 build on them.
using System.Linq;
using TeltaZo.IwGeometry;
using TeltaZo.Poly;
using TeltaZo.Power;
using Xunit;

namespace TeltaZo.Platform.Tests
{
    public class GeometryHelperTests
    {
        /// <summary>
        /// Points built with this helper lie in the z = 0 plane unless a third coordinate is given,
        /// so two-number calls stand for planar points.
        /// </summary>
        private static IwVector3d V(double x, double y, double z = 0) { return new IwVector3d(x, y, z); }

        [Fact]
        public void HslColourScaleRunsFromRedThroughGreenToBlue()
        {
            // The scale puts the minimum at red, the midpoint at green and the maximum at blue;
            // for example, 5 is halfway through 0..10, so it gives pure green.
            Scene.Near(V(1, 0, 0), HSLColor.ConvertValueToColorByMinMaxRange(-5, 0, 10));   // clamped to the minimum
            Scene.Near(V(0, 1, 0), HSLColor.ConvertValueToColorByMinMaxRange(5, 0, 10));
            Scene.Near(V(0, 0, 1), HSLColor.ConvertValueToColorByMinMaxRange(10, 0, 10));
            // With the last argument false, the value 10, which is the maximum, comes out red
            // instead of blue.
            Scene.Near(V(1, 0, 0), HSLColor.ConvertValueToColorByMinMaxRange(10, 0, 10, false)); // reversed scale
            Scene.Near(V(0, 1, 0), HSLColor.ConvertValueToColorByRangeAndSign(0, -4, 4));        // zero sits mid-scale
        }

        [Fact]
        public void MeshMappersMapEntitiesToMeshIndices()
        {
            var mapper = new MeshMapper();
            // The pair (0, 6) maps mesh 6 to entity 0, and the asserts show that neither the 0 nor
            // the 6 appears in the unique-id or mesh-id lists.
            foreach (var (id, mesh) in new[] { (5, 0), (5, 1), (5, 2), (7, 3), (5, 4), (0, 6) })
            {
                mapper.AddMapping(id, mesh);
            }

            Assert.Equal(new[] { 0, 1, 2, 4 }, mapper.GetCorrespondingMeshIDs(5).ToArray());
            Assert.Equal(new[] { 3 }, mapper.GetCorrespondingMeshIDs(7).ToArray());
            Assert.Equal(new[] { 5, 7 }, mapper.GetAllUniqueIds().ToArray());
            Assert.Equal(new[] { 0, 1, 2, 3, 4 }, mapper.GetAllMeshIds().ToArray());
            Assert.Equal(7, mapper.GetCorrespondingUniqueID(3));
            // A mesh index with no mapping gives 0, the same value as the entity 0 that the
            // lookups leave out.
            Assert.Equal(0, mapper.GetCorrespondingUniqueID(9));
            Assert.Empty(mapper.GetCorrespondingMeshIDs(9));
            mapper.AddMapping(7, 5);   // a later mapping rebuilds the lookup, with no repeats
            // Mesh 5 follows mesh 3 for entity 7, and mesh 5 is not added twice.
            Assert.Equal(new[] { 3, 5 }, mapper.GetCorrespondingMeshIDs(7).ToArray());

            var triangles = new TriangleMeshMapper(4);   // one entity per face
            // Face 2 maps to an entity, and that entity maps back only to face 2.
            int entity = triangles.GetCorrespondingUniqueID(2);
            Assert.Equal(new[] { 2 }, triangles.GetCorrespondingMeshIDs(entity).ToArray());
        }

        [Fact]
        public void EdgePolyLineJoinsSegmentsAlongTheEdgeAndMeasuresByArcLength()
        {
            // Picks a box edge whose CCW vector points along +x, so the joined line runs from low
            // x to high x.
            IwPolyEdge edge = Scene.Box().GetPolyEdges().First(e => e.GetCCWVector().x > 0.5);
            var starts = new IwTArray<IwVector3d>();
            var ends = new IwTArray<IwVector3d>();
            foreach (var (a, b) in new[] { (0.0, 1.0), (2.0, 3.0), (2.0, 1.0) })   // unordered, one reversed
            {
                starts.Add(V(a, 0));
                ends.Add(V(b, 0));
            }

            var line = new SubDEdgePolyLine(edge, starts, ends);

            // The three segments cover 0..1, 1..2 and 2..3, so once joined they share four points:
            // 0, 1, 2 and 3.
            Assert.Equal(4, line.Points.Size);
            Scene.Near(V(0, 0), line.StartPoint);
            Scene.Near(V(3, 0), line.EndPoint);
            // The parameter is a fraction of the arc length. The line is 3 long, so 0.5 lands at x
            // = 1.5.
            Scene.Near(V(1.5, 0), line.EvaluatePoint(0.5));
            // (2.4, 1) drops straight onto (2.4, 0). That gives a parameter of 2.4 / 3 = 0.8 and a
            // distance of 1.
            line.DropPoint(V(2.4, 1), out double parameter, out double distance);
            Scene.Near(0.8, parameter);
            Scene.Near(1.0, distance);

            // Along an edge running the other way the line starts at the other end.
            IwPolyEdge backEdge = Scene.Box().GetPolyEdges().First(e => e.GetCCWVector().x < -0.5);
            var backLine = new SubDEdgePolyLine(backEdge, new IwTArray<IwVector3d> { V(0, 0) }, new IwTArray<IwVector3d> { V(1, 0) });
            Scene.Near(V(1, 0), backLine.StartPoint);
        }

        [Theory]
        [InlineData(1.0, 1.0, 6)]    // one corner cut off: a quad, as two triangles
        [InlineData(1.0, -1.0, 3)]   // two corners cut off: a triangle
        [InlineData(5.0, -1.0, 0)]   // all above the plane
        public void TriangleIsClippedToTheHalfSpaceBelowThePlane(double planeX, double normalX, int expectedPoints)
        {
            var verts = new[] { new IwVector3f(0, 0, 0), new IwVector3f(2, 0, 0), new IwVector3f(0, 2, 0) };
            var normals = Enumerable.Repeat(new IwVector3f(0, 0, 1), 3).ToArray();
            var points = new IwTArray<IwVector3f>();
            var newNormals = new IwTArray<IwVector3f>();

            // The plane passes through (planeX, 0, 0) with normal (normalX, 0, 0). With plane x =
            // 1 and normal +x, the vertex (2, 0) is cut off, which leaves a quad of 6 points. With
            // normal −x, only the corner near (2, 0) stays, which is 3 points.
            PlatformContext.CutTriangleWithPlane(V(planeX, 0), V(normalX, 0), 0, new[] { 0, 1, 2 }, verts, normals, points, newNormals);

            Assert.Equal(expectedPoints, points.Size);
            Assert.Equal(expectedPoints, newNormals.Size);
            // Each output point is on the kept side, where normalX·(x − planeX) ≤ 0, within a
            // small tolerance.
            Assert.All(points, p => Assert.True(normalX * (p.x - planeX) <= 1e-9));
        }

        [Fact]
        public void PolyBrepFlattensToPointsAndTriangles()
        {
            var points = new IwTArray<IwVector3d>();
            var indices = new IwTArray<int>();
            PlatformContext.ConvertPolyBrepToPointIndexList(Scene.Box(), points, indices);

            // The eight cube corners are shared by all faces instead of being repeated per face.
            Assert.Equal(8, points.Size);
            // Each of the 6 quads is split into 2 triangles of 3 indices, which makes 36.
            Assert.Equal(6 * 2 * 3, indices.Size);
            Assert.All(indices, i => Assert.InRange(i, 0, 7));
        }

        [Theory]
        [InlineData(ConstructionPlaneSnapType.SnapToPointsOnly, 2.0, 5.0)]
        [InlineData(ConstructionPlaneSnapType.SnapToLinesOnly, 2.15, 5.0)]
        [InlineData(ConstructionPlaneSnapType.SnapToPointsAndLines, 2.0, 5.0)]
        public void ConstructionPlaneSnapsToItsGrid(ConstructionPlaneSnapType snapType, double x, double y)
        {
            var planes = new ConstructionPlaneContainer(new Context("Open Context", null)) { snapType = snapType };
            // In lines-only mode, y moves 0.1 to the line y = 5, a shorter move than the 0.15 that
            // x would need to reach 2, so x stays at 2.15.
            IwVector2d snapped = planes.ActiveConstructionPlane.Snap(new IwVector2d(2.15, 4.9));
            Scene.Near(x, snapped.x);
            Scene.Near(y, snapped.y);
        }

        [Fact]
        public void ScreenProjectionAndPickUnprojectionAreInverse()
        {
            var identity = new IwMatrix(4, 4);
            identity.MakeIdentity();
            var projection = new IwMatrix(4, 4);
            projection.MakeIdentity();
            projection[0, 0] = 0.1;
            projection[1, 1] = 0.1;

            // The projection gives (0.1, 0.2) in clip space. Screen x is (0.1 + 1) / 2 · 800 =
            // 440, and y is 600 − (0.2 + 1) / 2 · 600 = 240, so y counts down from the top.
            IwVector3d screen = V(1, 2, 0).Project(600, 800, identity, identity, projection);
            Scene.Near(V(440, 240, 0), screen);

            // Picking rays unproject with a 0..1 depth.
            IwVector3d world = V(screen.x, screen.y, 0.5).Unproject(identity, projection, 800, 600);
            Scene.Near(V(1, 2, 0), world);
        }
    }
}
