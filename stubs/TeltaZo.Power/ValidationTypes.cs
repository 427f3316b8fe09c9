// Stand-in for TeltaZo.Power (outside scene-graph framework): the kinds of derived data a node keeps valid.
using System;

namespace TeltaZo.Power
{
    /// <summary>
    /// Flags naming kinds of derived data. The callers use many names for the same kind; those
    /// names share the flag of their kind, and the "all" names hold every flag.
    /// </summary>
    [Flags]
    public enum ValidationTypes
    {
        DONOTUSE_Default = 0,

        // Geometry: the definition of the object itself.
        Geometry = 0x1,
        GeometryValid = Geometry,
        GeometricDefinition = Geometry,
        GeometricPropertiesValid = Geometry,
        AbsergObjGeometry = Geometry,
        AGeoPrimitive = Geometry,
        IgeomStateObjData = Geometry,
        XbsergObject = Geometry,
        XbsergReferencesValid = Geometry,
        XbsergTargetValid = Geometry,
        BIMIsValid = Geometry,
        DataValid = Geometry,
        ControlPoints = Geometry,
        Domain = Geometry,
        Prop = Geometry,
        Recalc = Geometry,
        Rebuild = Geometry,
        Regeneration = Geometry,
        Command = Geometry,
        IsValid = Geometry,
        Invalidate = Geometry,

        // Topology: vertices, edges, faces and how they connect.
        Topology = 0x2,
        Structure = Topology,
        SubD = Topology,
        SURFACE_VERTICES = Topology,
        EDGES = Topology,
        Boundaries = Topology,
        EdgeValidation = Topology,
        VT_VERTEX_EDGES = Topology,
        VT_EDGE_FLAGS = Topology,
        VT_EDGE_CONTROL_POINTS = Topology,

        // Mesh: the tessellation drawn for the object.
        Mesh = 0x4,
        Tessellation = Mesh,
        TessellatedCache = Mesh,
        SubDMesh = Mesh,
        ShadedMesh = Mesh,
        DisplayMeshValid = Mesh,
        NeedsMeshUpdate = Mesh,
        Representation = Mesh,
        kMeshIsValid = Mesh,
        VT_MESH = Mesh,
        VT_MESH_TRIANGULATION = Mesh,

        // Normals and per-face data of the mesh.
        kNormalsMeshIsValid = 0x8,
        VT_FACE_NORMALS = kNormalsMeshIsValid,
        VT_FACE_CORNER_NORMALS = kNormalsMeshIsValid,
        VT_FACE_CORNERS = kNormalsMeshIsValid,
        VT_FACE_CENTERS = kNormalsMeshIsValid,
        GraphicsCacheNormalTransform = kNormalsMeshIsValid,

        // Bounding boxes and the spatial search structures built on them.
        BoundingBox = 0x10,
        Bounding = BoundingBox,
        BOUNDBOX = BoundingBox,
        BoundingBoxCache = BoundingBox,
        NeedsBoundingBoxUpdate = BoundingBox,
        kBBoxIsValid = BoundingBox,
        Size = BoundingBox,
        OctreeValid = BoundingBox,

        // Placement and transforms.
        Transform = 0x20,
        TransformCache = Transform,
        GraphicsCacheTransform = Transform,
        LocalPlacementValidation = Transform,
        Local = Transform,
        Motion = Transform,
        Node = Transform,
        NodeSpaceData = Transform,

        // Graphics caches and the device buffers filled from them.
        GraphicCache = 0x40,
        Cache = GraphicCache,
        CacheGen = GraphicCache,
        GraphicsCache = GraphicCache,
        GraphicCacheObject = GraphicCache,
        GraphicCacheDisplayNode = GraphicCache,
        GraphicCachePrimList = GraphicCache,
        GraphicCacheLines = GraphicCache,
        DownLoadedCache = GraphicCache,
        RenderableCache = GraphicCache,
        WorldSpaceCacheGen = GraphicCache,
        Multilists = GraphicCache,
        DisplayLists = GraphicCache,
        GPUPoints = GraphicCache,
        kBrepGraphicsGenerated = GraphicCache,
        kGraphCacheIndicesAreInvalid = GraphicCache,
        VT_GL_POSITION_ARRAY = GraphicCache,
        VT_GL_LINE_INDEX_ARRAY = GraphicCache,
        VT_GL_TRIANGLE_INDEX_ARRAY = GraphicCache,

        // Rendering state.
        Render = 0x80,
        RenderBuffers = Render,
        Buffers = Render,
        RenderPrimitive = Render,
        RenderDataValid = Render,
        Renderer = Render,
        Display = Render,

        // Screen-space caches that depend on the view.
        ScreenSize = 0x100,
        ScreenCacheCreate = ScreenSize,
        ScreenCacheGen = ScreenSize,
        ScreenSpaceEdgeCache = ScreenSize,
        kEdgeMeshIsValid = ScreenSize,

        // Picking.
        Pick = 0x200,
        PickableCache = Pick,
        PickingCache = Pick,

        // Selection and highlighting.
        Selection = 0x400,
        SelectionOnly = Selection,
        SelectCache = Selection,
        HighlightCache = Selection,
        ClearSelection = 0x800,

        // Display attributes.
        ObjectTransparency = 0x1000,
        kMeshColorIsValid = ObjectTransparency,
        HatchMesh = 0x2000,
        kCrosshatchMeshIsValid = HatchMesh,
        CurvatureMesh = 0x4000,
        kCurveInfoMeshIsValid = CurvatureMesh,
        kSurfaceInfoMeshIsValid = CurvatureMesh,
        KnotMesh = 0x8000,
        VanishingCurves = 0x10000,
        CONTOURS_DIRTY = VanishingCurves,

        GizmoMeshValidation = 0x20000,
        GizmoContainer = GizmoMeshValidation,
        Layout = 0x40000,
        Instances = 0x80000,

        // Links between a node, its owners and its children.
        FamilyHierarchy = 0x100000,
        ChildParticipators = FamilyHierarchy,
        ChildrenValid = FamilyHierarchy,
        OwnerListChanged = FamilyHierarchy,
        ParentDependencies = FamilyHierarchy,
        SubDependencies = FamilyHierarchy,
        NeedsConsolidation = FamilyHierarchy,

        // Groups.
        AllPreMeshAndMesh = Geometry | Topology | Mesh,
        GraphicCacheDependentValidations = GraphicCache | Render | ScreenSize | Pick,
        TessellationAndDependents = Mesh | kNormalsMeshIsValid | BoundingBox | GraphicCacheDependentValidations,
        AllDisplayModes = Mesh | GraphicCacheDependentValidations,
        AllSubDCosmeticSubobject = ObjectTransparency | HatchMesh | CurvatureMesh | KnotMesh | VanishingCurves,
        GraphicsAll = GraphicCacheDependentValidations | AllSubDCosmeticSubobject,

        All = 0x1FFFFF,
        ALL = All,
        ALLTYPES = All,
        AllValidTypes = All,
        AllValidation = All,
        AllChanged = All,
        AllNewMask = All,
        DirtyMasks = All,
        Everything = All,
        InvalidateAll = All,
        RedrawAll = All,
        VT_ALL_Functions = All,
        AllButXforms = All & ~Transform,
    }
}
