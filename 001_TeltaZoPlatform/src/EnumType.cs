/*
 * Enumerations shared by the viewport, gizmo, graphics cache, material, snapping and selection
 * code. Several carry Description attributes with the display text for each member. A few give an
 * alias the value of an earlier member, so the alias and that member are the same value.
 */
using System;
using ICL = TeltaZo.IwGeometry;
using IP = TeltaZo.Power;
using IW = TeltaZo.Platform;
using SDX = SlimDX;
using SW = System.Windows;

namespace TeltaZo.Platform
{
  /// <summary>
  /// Types of orientations which we can have for the Gizmo 
  /// on the screen.
  /// </summary>
  [System.ComponentModel.TypeConverter(typeof(ICL.EnumTypeConverter))]
  public enum GizmoOrientation
  {
    [System.ComponentModel.Description("To Geometry")]
    ToGeometry,
    [System.ComponentModel.Description("World")]
    World,
    [System.ComponentModel.Description("Screen")]
    Screen
  }

  public enum GraphicsCacheDisplayType
  {
    CurveOnly,
    MeshOnly,
    BothCurveAndMesh
  }

  public enum GraphicsCacheObjType
  {
    Unknown,
    Points,
    Faces,
    Edges,
    CrossHatch,
    Gizmo,
    ReferenceFaces,
    OpenMeshEdges
  }

  public enum GraphicsCachePickingType
  {
    CurveOnly,
    MeshOnly,
    BothCurveAndMesh,
    /// <summary>
    /// The first three names and values match GraphicsCacheDisplayType; None adds a fourth value,
    /// 3, for no picking.
    /// </summary>
    None
  }

  [Serializable]
  public enum DisplayMode
  {
    ControlMesh,
    SubDMesh,
    SubDCage,
    /// <summary>
    /// ControlMeshAndSubD equals ControlMesh (0), so comparisons can't tell them apart, and
    /// ToString of 0 may return either name.
    /// </summary>
    ControlMeshAndSubD = ControlMesh
  }

  [System.ComponentModel.TypeConverter(typeof(ICL.EnumTypeConverter))]
  public enum AngleLock
  {
    /// <summary>
    /// Every90Deg is listed first, so it is 0 and default(AngleLock) means a 90 degree lock, not
    /// None.
    /// </summary>
    [System.ComponentModel.Description("90 Degree")]
    Every90Deg,
    [System.ComponentModel.Description("None")]
    None,
    [System.ComponentModel.Description("45 Degree")]
    Every45Deg,
    [System.ComponentModel.Description("30 Degree")]
    Every30Deg,
    [System.ComponentModel.Description("15 Degree")]
    Every15Deg,
    [System.ComponentModel.Description("10 Degree")]
    Every10Deg,
    [System.ComponentModel.Description("5 Degree")]
    Every5Deg,
    [System.ComponentModel.Description("1 Degree")]
    Every1Deg
  }

  public enum DrawingMode
  {
    Shaded,
    Wireframe,
    Solid,
    Polygons,
    HiddenLine,
    Hidden
  }

  public enum PredefinedViews
  {
    Top,
    Bottom,
    Right,
    Left,
    Front,
    Back,
    Iso
  }

  [Serializable]
  public enum GizmoDisplayType
  {
    Wireframe,
    Polygons
  }

  public enum EdgeSelectionFilter
  {
    [System.ComponentModel.Description("None")]
    None,
    [System.ComponentModel.Description("Keep Co-planar Edges")]
    KeepCoplanarEdges,
    [System.ComponentModel.Description("Remove Co-planar Edges")]
    RemoveCoplanarEdges,
    [System.ComponentModel.Description("Keep All Crease Edges")]
    KeepAllCreaseEdges,
    [System.ComponentModel.Description("Keep Full Crease Edges")]
    KeepFullCreaseEdges,
    [System.ComponentModel.Description("Keep Partial Crease Edges")]
    KeepPartialCreaseEdges
  }

  [Serializable]
  public enum BuiltinEffect
  {
    Wireframe,
    ViewDependent,
    ReflectiveMetal,
    Wood,
    HighlightedTextured,
    VariableRadiusCylinder,
    InstancedVariableRadiusCylinder,
    VariableRadiusSphere,
    InstancedVariableRadiusSphere,
    Zebra,
    Curvature,
    /// <summary>
    /// Count equals the number of effects before it (11), so it can size an array indexed by this
    /// enum.
    /// </summary>
    Count
  }

  public enum BuiltinMaterialType
  {
    /// <summary>
    /// This order differs from BuiltinEffect: for example HighlightedTextured is 0 here but 4
    /// there, so values can't be cast between the two enums. Count is 5.
    /// </summary>
    HighlightedTextured,
    ViewDependent,
    Zebra,
    ReflectiveMetal,
    Wood,
    Count
  }

  public enum EdgeSubMaterialType
  {
    Standard,
    HighLighted,
    Hovered,
    HighLightHovered,
    Lamina,
    PartialCrease,
    Crease,
    Boundary,
    Mirror,
    Count,
    /// <summary>
    /// Count is 9, the number of indexable sub-materials. Hidden is int.MaxValue and lies outside 0
    /// to Count - 1.
    /// </summary>
    Hidden = int.MaxValue
  }

  [Serializable]
  public enum IwSnappingConstraintType
  {
    NoConstraints,
    AdjacentToPreviousPoint,
    ToApproxPlane,
    ToEdges,
    /// <summary>
    /// SNAP_TYPE_VERTEX is 4, the next value after ToEdges.
    /// </summary>
    SNAP_TYPE_VERTEX
  }

  [Serializable]
  public enum ConstructionPlaneDisplayType
  {
    HeavyAndThinLines,
    ThinLinesAndPoints
  }

  [Serializable]
  public enum ConstructionPlaneSnapType
  {
    SnapToPointsOnly,
    SnapToPointsAndLines,
    SnapToLinesOnly
  }

  public enum MeshPrimitiveType
  {
    MeshVertex,
    MeshEdge,
    MeshTriangle,
    MeshTriangleFan,
    MeshAll
  }

  public enum ObjectOffsetType
  {
    /// <summary>
    /// ResetToDefault is 0 and so is the default value of a new ObjectOffsetType.
    /// </summary>
    ResetToDefault,
    UserDefined,
    ObjectCenter,
    MinimumXYZ,
    MinimumYZMaxumumX,
    MinimumXZMaximumY,
    MinimumZMaximumXY,
    MinimumXYMaximumZ,
    MinimumYMaximumXZ,
    MaximumXYZ,
    MinimumXMaximumYZ,
    MinimumYCenterXZ,
    MinimumXCenterYZ,
    MinimumZCenterXY,
    MaximumYCenterYZ,
    MaximumXCenterYZ,
    MaximumZCenterXY,
    NoOffset
  }

  /// <summary>
  /// What a selection call does with the current selection. The names that the callers use for
  /// the same action share its value: the receivers test only PrimaryAction (Select,
  /// SelectCallbackAddObject), Replace (AnimationContainer) or INITIALIZE (the selection window),
  /// while the callers pass ClearSelectionListFirst, SelectReplace, AddToSelectionList, SelectAdd
  /// or Add.
  /// </summary>
  [Serializable]
  public enum SelectAction
  {
    /// <summary>Clears the selection first, then selects.</summary>
    PrimaryAction,
    /// <summary>
    /// All five clearing names are 0. A switch can't list two of them as separate cases, because
    /// duplicate case labels don't compile.
    /// </summary>
    ClearSelectionListFirst = PrimaryAction,
    Replace = PrimaryAction,
    SelectReplace = PrimaryAction,
    INITIALIZE = PrimaryAction,
    /// <summary>Adds to the current selection.</summary>
    AddToSelectionList,
    /// <summary>
    /// Add and SelectAdd both equal AddToSelectionList, value 1.
    /// </summary>
    Add = AddToSelectionList,
    SelectAdd = AddToSelectionList
  }
}
