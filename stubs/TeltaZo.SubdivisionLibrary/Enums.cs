// Stand-in for TeltaZo.SubdivisionLibrary (outside subdivision modelling library): its enums and
// integer constant sets, with the values the platform uses.
using System;

namespace TeltaZo.SubdivisionLibrary
{
    /// <summary>What a geometric operation changed; commands return it from Send().</summary>
    [Flags]
    public enum GeomOperationTypes
    {
        None = 0,
        Unknown = 0,
        Failure = 1 << 30,
        kPolyVerticesModified = 1,
        kPolyEdgesModified = 2,
        kPolyFacesModified = 4,
        kPolyModifyVicinity = 8,
        kPushPopAncestorDependencies = 16,
        CreateFace = 32,
        TransformExtended = 64,
        SUBD_GEOM = 128,
        Geometry = kPolyVerticesModified | TransformExtended,
        Topology = kPolyEdgesModified | kPolyFacesModified | CreateFace,
        MODIFIED_VERTICES_AND_FACES_AND_TOPOLOGY = kPolyVerticesModified | kPolyFacesModified | Topology,
        ALL = 0xFF,
        All = ALL,
    }

    /// <summary>Pick filter (combined with |).</summary>
    [Flags]
    public enum IwSubObjectFilterType
    {
        None = 0, NONE = 0,
        Vertex = 1, VERTICES = 1, IW_SO_VERTEX = 1, vertex_filter = 1,
        Edge = 2, EDGES = 2, IW_SO_EDGE = 2, edge_filter = 2, PolyEdge = 2,
        Face = 4, FACES = 4, Faces = 4, IW_SO_FACE = 4, SUBOBJECT_FILTER_FACE = 4, surface_filter = 4, PolyFace = 4, kPolyFaces = 4, FaceFlag = 4,
        Object = 8,
        ControlGeometry = 16, SUBOBJECT_FILTER_CONTROL_MESH = 16,
        EdgeGeometry = 32,
        EdgeFlag_Wire = 64,
        NoBackfacingVertices = 128,
        NonZero = 256,
        kGridFilter = 512,
        All = Vertex | Edge | Face | Object, kPickAll = All,
    }

    public enum IwSelectionType
    {
        NORMAL, Replace, Complete, All, AllSubD, SelectAll, Window, Viewport, Surface, POINT, IW_ST_POINT,
        ENT_SEL_TYPE_POINT_ON_REF, ENT_SEL_TYPE_VERTEX, IW_SELECT_EDGE_RING, IW_SELECT_FACE,
        PickObjectOnly, PickObjectOrMesh, PickReferenceOrObject, SELECT_POLYGONS, SELECT_POLYGONS_REFERENCE,
        kLeftButtonDown, kMostCentered, kNoSelect, kPickSubObject, kRightSelect,
    }

    public enum FaceSubMaterialType { Standard, Selected, Hovered, SelectedAndHovered, Planar }

    /// <summary>Vertex attribute values of the DirectX meshes; used as ints.</summary>
    public static class VertexPickingType
    {
        public const int Basic = 0, Selected = 1, Hover = 2, CombinedSelectedHover = 3, SelectedAndUnhidden = 4;
        public const int Mask_Basic = 0, Mask_Selected = 1, Mask_Hover = 2, Mask_CombinedSelectedHover = 3, Mask_SelectedAndUnhidden = 4;
    }

    public enum SubMaterialVisibilityMappingDX { NumMasks = 5 }

    public enum MeshTypes
    {
        SubD, Control, PolyControl, DynamicSubD, DynamicControl, RestoreSubD, RestoreControl, Brep, BrepPolyMesh,
        ConstraintPolys, CrossHatch, CurveCurvature, CurveKnots, Knot, RawGeometry, SketchPolygon, TriMesh, Triangular,
        Mesh_DynamicThreeSpace, Mesh_ThreeLineSegment, Mesh_ThreeSpace, Mesh_Threeline, Mesh_ThreelinePolyline, Mesh_TwoPolygon,
        eControlPolygonMesh, eCrossHatchMesh, eNormalsMesh, ePolyMesh, eShadedMesh,
    }

    public enum SubObjectType
    {
        Object, Vertex, Edge, Face, AllTypes, ElementType,
        eObject = Object, OBJECT_LEVEL = Object,
        VERTEX = Vertex, VertexType = Vertex,
        EDGE = Edge, EdgeType = Edge, POLYEDGE = Edge, PiEdge = Edge,
        FACE = Face, FaceType = Face, PiFace = Face,
    }

    public enum TopologyType
    {
        eObject, Vertex, Edge, Face,
        VERTEX = Vertex, EDGE = Edge, FACE = Face,
    }

    public enum SubObjectOptions { None, Face, FaceCluster, Loop, Ring }

    public enum FaceSubDStyle { Quad, Triangle, Planar }

    public enum EdgeSubDStyle { eSmooth, eCrease }

    public enum SelectionHitType { MeshHit, BrepHit }

    public enum GizmoDragElements { RotationZ_A, RotationZ_A_Super, RotationZ_B, RotationZ_B_Super }

    public enum InternalDisplayMode { eControlMesh, eSmoothMesh, eUnlimitedSurface }

    public enum ShaderDisplayStyle { None, Standard, Zebra, ZebraRendering, Curvature, Distance, DistanceRendering }

    public enum PolyAttributes { CONSTRAINED_TO_SEAM_1 = 330, CONSTRAINED_TO_SEAM_2 = 331 }

    public enum ConstraintType { Normal, CURVE }

    public enum OneOffConstraintType { NONE, Complete }

    /// <summary>Attribute ids for FindAttribute.</summary>
    public static class AttributeType
    {
        public const int BrepConstraint = 325;
    }

    /// <summary>Material shading flags (an int argument).</summary>
    public static class ShadeFlags
    {
        public const int kPlastic = 1;
    }

    public enum SubDCageProblem { FaceIsConcave, MoreThanSixPerVertex, OverlappingFaces }

    public enum SubDSelType { Faces }
}
