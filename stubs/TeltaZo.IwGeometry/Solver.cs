// Stand-in for TeltaZo.IwGeometry (outside geometry kernel): solver results, the primitives kept in
// graphics-cache search trees, the graphics-cache solver and reference geometry. The primitives keep
// their points and ids; tree solving (ray, plane, closest point) is not done and finds nothing.
using System;

namespace TeltaZo.IwGeometry
{
    /// <summary>One end of a solution: the solution value and the parameters at that end. No solver
    /// here finds solutions, so none is made.</summary>
    [Serializable]
    public class IwSolutionEnd
    {
        private readonly double[] m_parameters = new double[0];

        public double m_dSolutionValue;

        public double this[int index] => m_parameters[index];
    }

    [Serializable]
    public class IwSolution
    {
        public IwSolutionEnd m_vStart;
        public IwTArray<IwAObject> m_apObjects;
    }

    [Serializable]
    public class IwSolutionArray : IwTArray<IwSolution>
    {
        public IwSolutionArray(int capacity) : base(capacity) { }
    }

    /// <summary>Element of a graphics-cache search tree, with the mesh-local id it stands for.</summary>
    public class CachePrimitive : IwAObject
    {
        protected CachePrimitive(SolverCacheBase owner, int meshId)
        {
            MeshID = meshId;
        }

        public int MeshID { get; }
        public int UniqueID { get; set; }
    }

    public class CacheVertexPrimitive : CachePrimitive
    {
        public CacheVertexPrimitive(SolverCacheBase owner, IwVector3d point, int meshId = 0) : base(owner, meshId)
        {
            Point = point;
        }

        public IwVector3d Point { get; }

        public void CalculateBoundingBox(out IwExtent3d box) => box = new IwExtent3d(Point, Point);
    }

    public class CacheEdgePrimitive : CachePrimitive
    {
        public CacheEdgePrimitive(SolverCacheBase owner, IwVector3d start, IwVector3d end, int meshId) : base(owner, meshId)
        {
            Start = start;
            End = end;
        }

        public IwVector3d Start { get; }
        public IwVector3d End { get; }

        public void CalculateBoundingBox(out IwExtent3d box)
        {
            box = new IwExtent3d(Start, Start);
            box.AddPoint3d(End);
        }
    }

    /// <summary>Triangle of a shaded cache (nothing here solves on it, so only its id is kept).</summary>
    public class CacheFacePrimitive : CachePrimitive
    {
        public CacheFacePrimitive(SolverCacheBase owner, int[] triangleIndices, int meshId, double maxDistanceSquared) : base(owner, meshId) { }
    }

    /// <summary>Search tree of a graphics cache with the points and attributes its primitives refer to.</summary>
    public class SolverCacheBase : IDisposable
    {
        public IwTree<IwAObject> tree;
        public int[] attributes;
        public IwVector3f[] points;

        public void Dispose()
        {
            tree?.Dispose();
            tree = null;
        }
    }

    /// <summary>Segment where a plane cuts a face.</summary>
    public class FaceIntersectionSegment
    {
        public IwVector3d startPoint;
        public IwVector3d endPoint;

        public void SwapPoints()
        {
            IwVector3d t = startPoint;
            startPoint = endPoint;
            endPoint = t;
        }
    }

    /// <summary>Solver over graphics-cache trees. Tree solving is not done here: the solution array and
    /// the result lists are left as the caller set them (empty).</summary>
    public class IwGraphicsCacheSolver
    {
        public IwGraphicsCacheSolver(IwSolverOperationType operation, IwSolutionRequestedType requested, double minimum,
            double maximum, IwVector3d[] geometry, IwSolutionArray solutions) { }

        public bool checkBothSides { get; set; }
        public IwTArray<FaceIntersectionSegment> FaceIntersections { get; set; }
        public IwTArray<CacheFacePrimitive> FacesOnPlane { get; set; }
        public IwTArray<CacheFacePrimitive> FacesAbovePlane { get; set; }
        public IwTArray<CacheEdgePrimitive> EdgesOnPlane { get; set; }
        public IwTArray<CacheEdgePrimitive> EdgesAbovePlane { get; set; }
        public IwTArray<CacheVertexPrimitive> VerticesAbovePlane { get; set; }

        public void SolveTrees(IwTree<IwAObject> tree1, IwTree<IwAObject> tree2, IwGCLSPoint localSolver) { }
    }

    /// <summary>Local solver for one kind of primitive, started from a point.</summary>
    public class IwGCLSPoint
    {
        public IwGCLSPoint(IwGraphicsCacheSolver solver, bool flag = false) { }

        public void SetPoint(IwVector3d point) { }
    }

    public class IwGCLSPointFace : IwGCLSPoint
    {
        public IwGCLSPointFace(IwGraphicsCacheSolver solver, bool flag = false) : base(solver, flag) { }
    }

    public class IwGCLSPointEdge : IwGCLSPoint
    {
        public IwGCLSPointEdge(IwGraphicsCacheSolver solver, bool flag = false) : base(solver, flag) { }
    }

    public class IwGCLSPointVertex : IwGCLSPoint
    {
        public IwGCLSPointVertex(IwGraphicsCacheSolver solver, bool flag = false) : base(solver, flag) { }
    }

    /// <summary>Geometry that points are constrained to. The base holds no geometry, so its queries find nothing.</summary>
    [Serializable]
    public class IwReferenceGeometryContainer
    {
        public virtual void PrepareCacheTree() { }

        public virtual bool NormalFire(IwVector3d initialPoint, double tolerance, IwVector3d normal, out double distance, out IwVector3d pointOnRefGeometry)
        {
            distance = 0.0;
            pointOnRefGeometry = initialPoint;
            return false;
        }

        public virtual bool RayFire(IwVector3d initialPoint, double searchRadius, out double distance, out IwVector3d pointOnReferenceGeometry)
        {
            distance = 0.0;
            pointOnReferenceGeometry = initialPoint;
            return false;
        }

        public virtual bool ClosestPoint(IwVector3d initialPoint, double searchRadius, out double distance, out IwVector3d pointOnReferenceGeometry,
            IwVector3d? rayVect = null, IwConstraintObjectType? optConstraintType = null)
        {
            distance = 0.0;
            pointOnReferenceGeometry = initialPoint;
            return false;
        }
    }

    /// <summary>Reference geometry given by surfaces.</summary>
    [Serializable]
    public class IwSurfaceReferenceGeometryContainer : IwReferenceGeometryContainer
    {
    }

    /// <summary>Checks before converting a subdivision cage to NURBS. No checks are made here: no problems are reported.</summary>
    public static class IwQuadMeshToNurbs
    {
        public static bool IsValidSubDForConversion<TProblem>(IwAObject cage, out IwTArray<TProblem> problems,
            out IwTArray<IwTArray<IIdentifiable>> problemFaces)
        {
            problems = new IwTArray<TProblem>();
            problemFaces = new IwTArray<IwTArray<IIdentifiable>>();
            return true;
        }
    }
}
