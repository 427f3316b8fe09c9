// Stand-in for TeltaZo.IwGeometry (outside geometry kernel): enums of curves, surfaces, sketches,
// solvers, tessellation, files and display. Values are the ones the platform names.
using System;

namespace TeltaZo.IwGeometry
{
    public enum VertexSubMaterialType
    {
        Standard, HighLighted, Hovered, Standalone, MeshBrep, ConstrainedToReference, IsConstrained, Singularity,
    }

    public enum IwTaperAxisToggle
    {
        Z_zero, Z_min, Z_max, minusX_zero, minusX_min, minusX_max, zero_minusY, min_minusY, max_minusY,
    }

    public enum CurveDisplayType
    {
        kNone, kEval, kPolygon, kCrossHatch, kEdgesOnly, NoCurve, SimpleCurve, Curvature, NormalsOnly,
    }

    public enum IwProjectionPlaneType
    {
        NONE, None = NONE, OFF = NONE, View, kView = View, SCREEN = View, Camera, Model, ConstructionPlane,
        ObjectSpaceTowardsEyepoint, IW_PPT_XY, kAdaptive,
    }

    public enum IwAxisType
    {
        IwX, IwY, IwZ, X = IwX, Y = IwY, Z = IwZ, IwAxis_Y = IwY,
    }

    public enum IwSketchEdgeType
    {
        IW_SKETCH_EDGE_type_LINEAR, IW_SKETCH_EDGE_type_POLYLINE, IW_SKETCH_EDGE_type_CIRCULAR_ARC,
        IW_SKETCH_EDGE_type_CONIC_ARC, IW_SKETCH_EDGE_type_PARABOLIC_ARC, IW_SKETCH_EDGE_type_GENERAL_CONIC,
        IW_SKETCH_EDGE_type_BEZIER, IW_SKETCH_EDGE_type_RATIONAL_B, IW_SKETCH_EDGE_type_NURBS,
        IW_SKETCH_EDGE_type_RULED, IW_SKETCH_EDGE_type_MESH, IW_SKETCH_EDGE_type_LOOP, Composite,
    }

    public enum IwSketchVertexType
    {
        None, SKETCH_VERTEX_TYPE_interior,
    }

    public enum IwSKCClassType
    {
        None,
    }

    public enum IwPolygonCreationType
    {
        BOUNDARY, ADVANCING_FRONT,
    }

    public enum IwSolverOperationType
    {
        SnapPoint, CURVE_GLOBAL_POINT_MINIMUM, eGeneralizedClosestPoint, eGCL, kRayGunSolve, kObjectTraversal,
        Plane, ePlaneIntersectTree, HalfSpaceBelowExcludingPlane, GraphicsCacheSolve_FaceIntersections,
    }

    public enum IwSolutionRequestedType
    {
        IW_SOLUTION_REQ_NONE, eOneSolution, eAllSolutions, AllSolutions = eAllSolutions, kAll = eAllSolutions,
        kAscendingDistance, Points, GCLocalSolSearch_Cons,
    }

    public enum IwCurveParameterizationType
    {
        UniformParameterization, CHORD_LENGTH, Chord = CHORD_LENGTH, CENTRIPETAL, Knot,
    }

    public enum ViewingOperationType
    {
        Rotating, Panning, ArcBallRotation, ScreenRotation,
    }

    [Flags]
    public enum IwAttributeBehaviorType
    {
        NoFlags = 0, IW_AB_INHERITABLE = 1,
    }

    public enum IwThrowExceptions
    {
        IwInvalidMethodCall, NullPointerException,
    }

    public enum IwConstraintObjectType
    {
        eIwConstraintObjectTypePoint, eIwConstraintObjectTypeEdge,
    }

    public enum DisplayType
    {
        Surfaces,
    }

    public enum IwMagnitudeType
    {
        Other,
    }

    public enum IwNormalComputationType
    {
        Default,
    }

    public enum IwMovementType
    {
        EdgeExtrude,
    }

    public enum IwPointClassification
    {
        ON, ABOVE, BELOW,
    }

    public enum IwCurveType
    {
        Arc,
    }

    public enum IwSrfParamType
    {
        IW_SP_U, IW_SP_V,
    }

    public enum IwTessAlgorithmType
    {
        PLANAR, RADIAL,
    }

    public enum IwTessPerformanceType
    {
        Default,
    }

    public enum IwSubdivisionSurfaceType
    {
        Default,
    }

    public enum IwNurbCircleParam
    {
        kIwNurbCircleParam_CircleParameter,
    }

    public enum IwIOType
    {
        Read, INPUT = Read, Write,
    }

    public enum IwFileType
    {
        ASCII, Binary, EBA,
    }

    /// <summary>State flags of mesh list entries (faces, edges, vertices).</summary>
    public enum ListNodeBitFlags
    {
        None = 0, Removed = 1, StateFlag1 = 2,
    }
}
