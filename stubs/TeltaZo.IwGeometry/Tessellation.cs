// Stand-in for TeltaZo.IwGeometry (outside geometry kernel): tessellation. No polygons are made, so
// the tessellator and its drivers keep no settings: faces are reported as done with nothing
// output. Per-face graphics caches and the display parameters keep what they are given. The OBJ
// file output (IwWavefrontOBJOutput) is in the Poly stand-in, as it writes poly meshes.
using System;
using System.Threading.Tasks;

namespace TeltaZo.IwGeometry
{
    public enum IwPolygonOutputType
    {
        TRIDATA, OPENGLTRIDATA, OPENGLQUADDATA, OPENGLWIREDATA,
    }

    /// <summary>Receives the polygons of tessellated faces.</summary>
    public class IwPolygonOutputCallback
    {
        public void SetOutputType(IwPolygonOutputType type) { }

        public void SetGraphicsFlags(bool flag0, bool flag1, bool flag2) { }

        /// <summary>The wire edges of the brep being output (a brep has no edges here).</summary>
        public void originalBrepWireEdges(IwTArray<IwEdge> wireEdges) => wireEdges.ReSet();

        public virtual void OutputPolygon(int lPolygonType, int lNumPoints, IwVector3d[] aPolygonPoints, IwVector3d[] aPolygonNormals,
            IwVector2d[] aPolygonUVPoints, IwSurface pSurface) { }

        public virtual void OutputMesh(IwTArray<int> rPolygonVertexCounts, IwTArray<int> rPolygonVertexIndices, IwTArray<int> normalIndices,
            IwTArray<int> textureIndices, IwTArray<IwVector3d> rPolygon3DPoints, IwTArray<IwVector3d> rSurfaceNormals,
            IwTArray<IwVector2d> texturePoints, IwFace pFace, IwTArray<bool> rEdgeVisibility, IwTArray<IwEdgeuse> optEdgeuses = null,
            IwTArray<IwFace> optPolyFaces = null) { }

        public virtual void OutputFaceWireframe(IwFace pFace, IwTArray<int> vertexIndices, IwTArray<IwVector3d> cr3DPoints) { }

        public virtual void CompletedPolygonOutput() { }
    }

    /// <summary>Curve approximation settings.</summary>
    public class IwCurveTessDriver
    {
        public IwCurveTessDriver(int flags, double chordHeight, double angleToleranceDeg, double maxEdgeLength, double parameterTolerance,
            bool advancingFront) { }
    }

    /// <summary>Surface approximation settings.</summary>
    public class IwSurfaceTessDriver
    {
        public IwSurfaceTessDriver(double chordHeight, double angleToleranceDeg, double maxEdgeLength, double minEdgeLength,
            double maxAspectRatio, double parameterTolerance) { }
    }

    /// <summary>Brep face tessellator. No polygons are made here: every phase succeeds with no output.</summary>
    public class IwTess : IDisposable
    {
        public IwTess(IwCurveTessDriver curveDriver, IwSurfaceTessDriver surfaceDriver) { }

        public IwTessAlgorithmType TessellationAlgorithm { get; set; }
        public IwTessPerformanceType TessellationPerformance { get; set; }
        public int NumberThreads => Environment.ProcessorCount;

        public void Phase1SetupBrepMT(IwBrep brep, ParallelOptions options, out bool failedFaces, IwTArray<IwFace> faces)
        {
            failedFaces = false;
        }

        public IwStatus Phase2CreateFacePolygons(IwFace face) => IwStatus.IW_SUCCESS;

        public IwStatus OutputFacePolygons(IwFace face, IwPolygonOutputCallback output) => IwStatus.IW_SUCCESS;

        public void Phase3DeleteFacePolygons(IwFace face) { }

        public void Dispose() { }
    }

    /// <summary>Tessellation and display settings.</summary>
    [Serializable]
    public class DisplayParameters
    {
        public double m_dAngleTolDeg;
        public double m_dChordHeightPercent;
        public double m_dMaxEdgeLengthPercent;
        public double m_dCurveAngleTolDeg;
        public double m_dCurveChordHeight;
        public CurveDisplayType m_eCurveDisplay;
        public double m_dHatchDistance;
        public int m_lUHatchLines;
        public int m_lVHatchLines;
    }

    /// <summary>Polygons (and hatch lines) of one face, kept for drawing.</summary>
    [Serializable]
    public class IwFaceGraphicsCacheAttribute : IwAttribute
    {
        public IwFaceGraphicsCacheAttribute(IwFaceGraphicsCacheContainer owner, int faceId)
        {
            m_faceId = faceId;
            owner?.m_caches.Add(this);
        }

        public int m_faceId;
        public bool m_bHidden;
        public bool m_bNeedsUpdating = true;
        public IwTArray<int> m_vertexCounts = new IwTArray<int>();
        public IwTArray<int> m_vertexIndices = new IwTArray<int>();
        public IwTArray<IwVector3d> m_3DPoints = new IwTArray<IwVector3d>();
        public IwTArray<IwVector3d> m_surfaceNormals = new IwTArray<IwVector3d>();
        public IwTArray<IwVector2d> m_UVPoints = new IwTArray<IwVector2d>();
        public IwTArray<bool> m_edgeVisibility = new IwTArray<bool>();
        /// <summary>Edge id per edge-visibility entry (0: none known).</summary>
        public IwTArray<int> m_edgeIds = new IwTArray<int>();
        public IwTArray<int> m_hatchCurvePointCounts = new IwTArray<int>();
        public IwTArray<IwVector3d> m_hatchPoints = new IwTArray<IwVector3d>();

        public void UpdateMesh(IwTArray<int> vertexCounts, IwTArray<int> vertexIndices, IwTArray<IwVector3d> points,
            IwTArray<IwVector3d> normals, IwTArray<IwVector2d> uvPoints, IwTArray<bool> edgeVisibility, IwTArray<IwEdgeuse> edgeuses)
        {
            m_vertexCounts = Copy(vertexCounts);
            m_vertexIndices = Copy(vertexIndices);
            m_3DPoints = Copy(points);
            m_surfaceNormals = Copy(normals);
            m_UVPoints = Copy(uvPoints);
            m_edgeVisibility = Copy(edgeVisibility);
            m_edgeIds = new IwTArray<int>(m_edgeVisibility.Size, m_edgeVisibility.Size);
            m_bNeedsUpdating = false;
        }

        public void UpdateHatch(IwTArray<int> curvePointCounts, IwTArray<IwVector3d> points)
        {
            m_hatchCurvePointCounts = Copy(curvePointCounts);
            m_hatchPoints = Copy(points);
        }

        private static IwTArray<T> Copy<T>(IwTArray<T> source) => source != null ? new IwTArray<T>(source) : new IwTArray<T>();
    }

    /// <summary>The per-face graphics caches of a brep.</summary>
    [Serializable]
    public class IwFaceGraphicsCacheContainer
    {
        public IwTArray<IwFaceGraphicsCacheAttribute> m_caches = new IwTArray<IwFaceGraphicsCacheAttribute>();

        public IwFaceGraphicsCacheAttribute GetCacheFromFaceID(int faceId)
        {
            foreach (IwFaceGraphicsCacheAttribute cache in m_caches)
                if (cache.m_faceId == faceId)
                    return cache;
            return null;
        }

        public void Clear() => m_caches.ReSet();
    }
}
