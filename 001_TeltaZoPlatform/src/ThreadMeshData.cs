/*
 * Per-thread scratch buffers that collect triangle-list meshes one polygon at a time. Before each
 * polygon, OffsetIndices records the current vertex count, and AddIndex adds that offset to a
 * polygon-local index, so callers can number each polygon's vertices from zero. The colored
 * variant stores a color per vertex; the shaded variant stores a normal per vertex, plus wireframe
 * points and edge ids.
 */
using TeltaZo.IwGeometry;

namespace TeltaZo.Platform
{
    public abstract class ThreadMeshData : IwAObject
    {
        protected int offset = 0;

        public IwTArray<int> indexBuffer = new IwTArray<int>();

        public abstract void OffsetIndices();

        /// <summary>
        /// Example: with 6 vertices already stored, AddIndex(2) after OffsetIndices writes 8.
        /// </summary>
        public void AddIndex(int index)
        {
            indexBuffer.Add(index + offset);
        }
    }

    public class ThreadColoredMeshData : ThreadMeshData
    {
        public IwTArray<IwVector3f> vertexBuffer = new IwTArray<IwVector3f>();
        public IwTArray<IwVector3f> colorBuffer = new IwTArray<IwVector3f>();

        public void AddVertex(IwVector3f pnt, System.Drawing.Color color)
        {
            vertexBuffer.Add(pnt);
            // Color channels are stored as floats in the 0–255 range, not scaled to 0–1.
            colorBuffer.Add(new IwVector3f(color.R, color.G, color.B));
        }

        public override void OffsetIndices()
        {
            offset = vertexBuffer.Size;
        }
    }

    public class ThreadShadedMeshData : ThreadMeshData
    {
        public IwTArray<IwVector3f> vertexBuffer = new IwTArray<IwVector3f>();
        public IwTArray<IwVector3f> normalBuffer = new IwTArray<IwVector3f>();
        public IwTArray<IwVector3f> wireframePoints = new IwTArray<IwVector3f>();
        public IwTArray<int> edgeIds = new IwTArray<int>();

        public override void OffsetIndices()
        {
            offset = vertexBuffer.Size;
        }
        
        /// <summary>
        /// Releases the buffers only once, and only on an explicit dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    indexBuffer.Dispose();
                    vertexBuffer.Dispose();
                    normalBuffer.Dispose();
                    wireframePoints.Dispose();
                }
                base.Dispose(disposing);
            }
        }

        public void AddVertex(IwVector3f point, IwVector3f? normal)
        {
            vertexBuffer.Add(point);

            if (normal != null)
            {
                normalBuffer.Add(normal.Value);
            }
            else
            {
                // A missing normal gets (1, 0, 0), so normalBuffer stays the same length as
                // vertexBuffer.
                normalBuffer.Add(new IwVector3f(1, 0, 0));
            }
        }
    }
}
