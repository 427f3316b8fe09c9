// Shared test support. Under Mono, Global cannot initialise here (see README.md, "Jobs followed through the code, not run here"),
// so the tests drive the platform classes that work without it.
using TeltaZo.IwGeometry;
using TeltaZo.Poly;
using Xunit;

namespace TeltaZo.Platform.Tests
{
    public static class Scene
    {
        /// <summary>A closed cube of six quads from the origin to (2, 2, 2).</summary>
        public static IwPolyBrep Box()
        {
            IwPolyBrep.CreateBox(1e-6, 2, 2, 2, null, out IwPolyBrep brep);
            return brep;
        }

        public static void Near(double expected, double actual, double tol = 1e-9) { Assert.InRange(actual, expected - tol, expected + tol); }

        public static void Near(IwVector3d expected, IwVector3d actual, double tol = 1e-9)
        {
            Near(expected.x, actual.x, tol); Near(expected.y, actual.y, tol); Near(expected.z, actual.z, tol);
        }
    }
}
