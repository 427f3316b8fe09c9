// Stand-in for TeltaZo.SubdivisionLibrary (outside subdivision modelling library): the modelling
// commands the platform builds. Each keeps the parameters it is given; the shared base
// (Commands.cs) sends it onto the executive's command stack. The operation leaves the mesh as it is.
using System;
using System.Collections.Generic;
using TeltaZo.IwGeometry;
using TeltaZo.Poly;
using TeltaZo.Power;

namespace TeltaZo.SubdivisionLibrary
{
    // ---- face extrude / bevel / inset family ----
    [Serializable]
    public abstract class FaceExtrudeBevelInsetCommon : InteractiveCommand
    {
        protected FaceExtrudeBevelInsetCommon(AbstractExecutive executive) : base(executive) { }
        public IwMagnitudeType MagnitudeType { get; set; }
        public int NumberSections { get; set; } = 1;
        public Distance ExtrudeDistance { get; set; } = new Distance(0.0);
        public double ScaleFactor { get; set; } = 1.0;
    }

    [Serializable]
    public class FaceExtrudeCmd : FaceExtrudeBevelInsetCommon
    {
        public FaceExtrudeCmd(AbstractExecutive executive) : base(executive) { }
        public Angle RotationAngle { get; set; } = new Angle(AngleUnits.Degrees, 0.0);
    }

    [Serializable]
    public class FaceBevelCmd : FaceExtrudeBevelInsetCommon
    {
        public FaceBevelCmd(AbstractExecutive executive) : base(executive) { }
        public Distance BevelDistance { get; set; } = new Distance(0.0);
    }

    [Serializable]
    public class FaceInsetCmd : FaceExtrudeBevelInsetCommon
    {
        public FaceInsetCmd(AbstractExecutive executive) : base(executive) { }
        public Distance InsetDistance { get; set; } = new Distance(0.0);
    }

    [Serializable] public class FaceThickenCmd : InteractiveCommand { public FaceThickenCmd(AbstractExecutive executive) : base(executive) { } }
    [Serializable] public class VertexExtrudeCmd : InteractiveCommand { public VertexExtrudeCmd(AbstractExecutive executive) : base(executive) { } }

    [Serializable]
    public class EdgeExtrudeCmd : InteractiveCommand
    {
        public EdgeExtrudeCmd(AbstractExecutive executive) : base(executive) { }
        public Distance ExtrudeHeightDistance { get; set; } = new Distance(0.0);
        public double ExtrudeParameter { get; set; } = 50;
        public IwNormalComputationType NormalComputationType { get; set; }
        public IwMagnitudeType ExtrudeEdgeType { get; set; }
    }

    [Serializable]
    public class TopoExtendCmd : InteractiveCommand
    {
        public TopoExtendCmd(AbstractExecutive executive) : base(executive) { }
        public Distance ExtensionDistance { get; set; } = new Distance(0.0);
        public IwMagnitudeType MagnitudeType { get; set; }
    }

    [Serializable]
    public class TopoBridgeCmd : InteractiveCommand
    {
        public TopoBridgeCmd(AbstractExecutive executive) : base(executive) { }
        public int NumberSegments { get; set; } = 1;
        public double StartWeight { get; set; } = 1.0;
        public double EndWeight { get; set; } = 1.0;
        public IwVector3d FaceCenter1 { get; set; } = new IwVector3d();
        public IwVector3d FaceCenter2 { get; set; } = new IwVector3d();
        public IwVector3d Normal1 { get; set; } = new IwVector3d();
        public IwVector3d Normal2 { get; set; } = new IwVector3d();
        public bool extendedBridge { get; set; }
    }

    [Serializable]
    public class InsertLoopsCmd : InteractiveCommand
    {
        public InsertLoopsCmd(AbstractExecutive executive) : base(executive) { }
        public int NumberSegments { get; set; } = 1;
        public int SlideParameter { get; set; } = 50;
        public int PinchParameter { get; set; }
        public IwVector3d EdgesNormal { get; set; } = new IwVector3d();
        public IwVector3d EdgesCenterPt { get; set; } = new IwVector3d();
    }

    [Serializable]
    public class OverrideTangencyCmd : InteractiveCommand
    {
        public OverrideTangencyCmd(AbstractExecutive executive) : base(executive) { }
        public Angle RotationAngle { get; set; } = new Angle(AngleUnits.Degrees, 0.0);
        public double TangencyStrength { get; set; } = 1.0;
    }

    [Serializable]
    public class EditCircleConstraintCommand : InteractiveCommand
    {
        public EditCircleConstraintCommand(AbstractExecutive executive) : base(executive) { }
        public Distance CircleRadius { get; set; } = new Distance(0.0);
        public Angle TangencyAngle { get; set; } = new Angle(AngleUnits.Degrees, 0.0);
        public OneOffConstraintType TangencyConstraint { get; set; }
        public Dictionary<IwPolyVertex, IwVector3d> vertexMovements { get; } = new Dictionary<IwPolyVertex, IwVector3d>();
        public Dictionary<IwPolyVertex, double> vertexParameters { get; } = new Dictionary<IwPolyVertex, double>();
    }

    [Serializable]
    public class EditConeConstraintCmd : InteractiveCommand
    {
        public EditConeConstraintCmd(AbstractExecutive executive) : base(executive) { }
        public Distance ConeTopRadius { get; set; } = new Distance(0.0);
        public Distance ConeBottomRadius { get; set; } = new Distance(0.0);
        public Distance ConeHeight { get; set; } = new Distance(0.0);
        public Distance TopHeight { get; set; } = new Distance(0.0);
        public Dictionary<IwPolyVertex, IwVector3d> vertexMovements { get; } = new Dictionary<IwPolyVertex, IwVector3d>();
        public Dictionary<IwPolyVertex, IwVector2d> vertexParameters { get; } = new Dictionary<IwPolyVertex, IwVector2d>();
    }

    [Serializable]
    public class ClusterFacesCmd : InteractiveCommand
    {
        public ClusterFacesCmd(AbstractExecutive executive) : base(executive) { }
        public int NumberClusters { get; set; } = 1;
    }

    [Serializable] public class TopoSetAngleAlignCmd : InteractiveCommand { public TopoSetAngleAlignCmd(AbstractExecutive executive) : base(executive) { } }
    [Serializable] public class TopoSetLengthDistCmd : InteractiveCommand { public TopoSetLengthDistCmd(AbstractExecutive executive) : base(executive) { } }
    [Serializable] public class TopoAcceptInterpolationMeshMode : InteractiveCommand { public TopoAcceptInterpolationMeshMode(AbstractExecutive executive) : base(executive) { } }
    [Serializable] public class TopoAcceptSelectedInterpolationMeshMode : InteractiveCommand { public TopoAcceptSelectedInterpolationMeshMode(AbstractExecutive executive) : base(executive) { } }
    [Serializable] public class TopoEdgeBlendCmd : InteractiveCommand { public TopoEdgeBlendCmd(AbstractExecutive executive) : base(executive) { } }
    [Serializable] public class SketchFilletCmd : InteractiveCommand { public SketchFilletCmd(AbstractExecutive executive) : base(executive) { } }

    // ---- transforms and deformers ----
    [Serializable]
    public class TransformSelectedCmd : InteractiveCommand
    {
        public TransformSelectedCmd(AbstractExecutive executive) : base(executive) { }
        public IwAxis2Placement Transform { get; set; } = new IwAxis2Placement();
        public IwVector3d Scale { get; set; } = new IwVector3d(1, 1, 1);
        public bool SoftSelectionEnabled { get; set; }
        public float SoftSelectionRings { get; set; }
        public bool ConstrainedMove { get; set; }
    }

    [Serializable] public class ExtrudeSelectedCmd : TransformSelectedCmd { public ExtrudeSelectedCmd(AbstractExecutive executive) : base(executive) { } }
    [Serializable] public class CloneSelectedCmd : TransformSelectedCmd { public CloneSelectedCmd(AbstractExecutive executive) : base(executive) { } }
    [Serializable] public class ResizeAllCmd : TransformSelectedCmd { public ResizeAllCmd(AbstractExecutive executive) : base(executive) { } }

    [Serializable]
    public class TransformSelectedIndividuallyCmd : TransformSelectedCmd
    {
        private readonly int m_vertexId;
        public TransformSelectedIndividuallyCmd(AbstractExecutive executive, int vertexId) : base(executive) { m_vertexId = vertexId; }
    }

    [Serializable]
    public class TransformImagePlaneCmd : InteractiveCommand
    {
        public TransformImagePlaneCmd(AbstractExecutive executive) : base(executive) { }
        public IwAxis2Placement Transform { get; set; } = new IwAxis2Placement();
    }

    /// <summary>The bend deformer's line, drawn by the bend mode.</summary>
    [Serializable]
    public class BendDeformParameters
    {
        public IwVector3d m_extendedLinePt = new IwVector3d();
        public IwVector3d m_extendedLineVector = new IwVector3d();
    }

    [Serializable]
    public class BendSelectedCmd : InteractiveCommand
    {
        public BendSelectedCmd(AbstractExecutive executive) : base(executive) { }
        public int SnapAngleDeg { get; set; } = 15;
        public BendDeformParameters BendDeform { get; } = new BendDeformParameters();
        private IwTArray<IwVector3d> m_bendPoints;
        public void SetBend(IwTArray<IwVector3d> points) { m_bendPoints = points; }
        public void TessellateArc(IwTArray<IwVector3d> points) { }
    }

    /// <summary>The twist deformer's axis and limits, set by the twist mode.</summary>
    [Serializable]
    public class TwistDeformParameters
    {
        public IwVector3d m_vTwistZAxis = new IwVector3d();
        public IwVector3d m_vOrigin = new IwVector3d();
        public IwExtent1d m_vTwistZLimits = new IwExtent1d();
        public IwExtent1d m_vTwistBoundary = new IwExtent1d();
    }

    [Serializable]
    public class TwistSelectedCmd : InteractiveCommand
    {
        public TwistSelectedCmd(AbstractExecutive executive) : base(executive) { }
        public IwAxisType TwistAxis { get; set; }
        public bool SwitchTwistPivot { get; set; }
        public TwistDeformParameters m_twistDeform = new TwistDeformParameters();
        public Angle TwistAngle { get; set; } = new Angle(AngleUnits.Degrees, 0.0);
    }

    [Serializable]
    public class TaperSelectedCmd : InteractiveCommand
    {
        public TaperSelectedCmd(AbstractExecutive executive) : base(executive) { }
        public IwTaperDeformer taperDeformer { get; set; }
    }

    [Serializable]
    public class FaceHingeCmd : InteractiveCommand
    {
        public FaceHingeCmd(AbstractExecutive executive) : base(executive) { }
        public int NumberSections { get; set; } = 1;
        public Angle RotationAngle { get; set; } = new Angle(AngleUnits.Degrees, 0.0);
        public int MajorPolyEdge { get; set; }
    }

    [Serializable]
    public class FaceSmoothCmd : InteractiveCommand
    {
        public FaceSmoothCmd(AbstractExecutive executive) : base(executive) { }
        public double Strength { get; set; } = 1.0;
        public double Radius { get; set; } = 1.0;
        public void SetFaceSelection() { }
    }

    [Serializable]
    public class TopoSymmetryCmd : InteractiveCommand
    {
        public TopoSymmetryCmd(AbstractExecutive executive) : base(executive) { }
        public bool KeepLargerPortion { get; set; }
        public bool ForceAxisAlignment { get; set; }
    }

    [Serializable]
    public class LevelOfDetailEditCmd : AbstractCommand
    {
        private IwSubdivisionTweaker m_old;
        public LevelOfDetailEditCmd(AbstractExecutive executive) : base(executive) { }
        public IwSubdivisionTweaker NewLODTweakTable { get; set; }
        private SubDExecutive SubD { get { return Executive as SubDExecutive; } }
        protected internal override GeomOperationTypes Apply() { if (SubD == null) return GeomOperationTypes.None; m_old = SubD.LevelOfDetailTweaker; SubD.LevelOfDetailTweaker = NewLODTweakTable; return GeomOperationTypes.Geometry; }
        protected internal override void Revert() { if (SubD != null) SubD.LevelOfDetailTweaker = m_old; }
    }

    [Serializable]
    public class BrepTweakTableEditCmd : AbstractCommand
    {
        private IwSubdivisionTweaker m_old;
        public BrepTweakTableEditCmd(AbstractExecutive executive) : base(executive) { }
        public IwSubdivisionTweaker NewBrepTweakTable { get; set; }
        private SubDExecutive SubD { get { return Executive as SubDExecutive; } }
        protected internal override GeomOperationTypes Apply() { if (SubD == null) return GeomOperationTypes.None; m_old = SubD.BrepConstraintTweaker; SubD.BrepConstraintTweaker = NewBrepTweakTable; return GeomOperationTypes.Geometry; }
        protected internal override void Revert() { if (SubD != null) SubD.BrepConstraintTweaker = m_old; }
    }

    [Serializable]
    public class ConstraintBrepEditCmd : AbstractCommand
    {
        private IwBrep m_old;
        public ConstraintBrepEditCmd(AbstractExecutive executive) : base(executive) { }
        public IwBrep NewConstraintBrep { get; set; }
        protected internal override GeomOperationTypes Apply() { m_old = Executive.ConstraintBrep; Executive.SetConstraintBrep(NewConstraintBrep); return GeomOperationTypes.Geometry; }
        protected internal override void Revert() { Executive.SetConstraintBrep(m_old); }
    }

    // ---- primitives, sketch and polygon creation ----
    [Serializable]
    public class CreateCylinderCmd : InteractiveCommand
    {
        public CreateCylinderCmd(AbstractExecutive executive) : base(executive) { }
        public Distance Radius { get; set; } = new Distance(1.0);
        public Distance InnerRadius { get; set; } = new Distance(0.0);
        public Distance ZHeight { get; set; } = new Distance(1.0);
        public double StartAngle { get; set; }
        public double EndAngle { get; set; } = 360;
        public int NumSides { get; set; } = 24;
        public int ConcentricSegments { get; set; } = 1;
        public int ZSegments { get; set; } = 1;
        public IwAxis2Placement Placement { get; set; } = new IwAxis2Placement();
    }

    [Serializable]
    public class CreateConeCmd : InteractiveCommand
    {
        public CreateConeCmd(AbstractExecutive executive) : base(executive) { }
        public Distance TopRadius { get; set; } = new Distance(0.0);
        public Distance BottomRadius { get; set; } = new Distance(1.0);
        public Distance ZHeight { get; set; } = new Distance(1.0);
        public IwAxis2Placement Placement { get; set; } = new IwAxis2Placement();
    }

    [Serializable]
    public class CreateTorusCmd : InteractiveCommand
    {
        public CreateTorusCmd(AbstractExecutive executive) : base(executive) { }
        public Distance Radius1 { get; set; } = new Distance(1.0);
        public Distance Radius2 { get; set; } = new Distance(0.25);
        public double MajorStartAngle { get; set; }
        public double MajorEndAngle { get; set; } = 360;
        public double MinorStartAngle { get; set; }
        public double MinorEndAngle { get; set; } = 360;
        public IwAxis2Placement Placement { get; set; } = new IwAxis2Placement();
    }

    [Serializable]
    public class CreateBoxCmd : InteractiveCommand
    {
        public CreateBoxCmd(AbstractExecutive executive) : base(executive) { }
        public Distance Length { get; set; } = new Distance(1.0);
        public Distance Width { get; set; } = new Distance(1.0);
        public Distance ZHeight { get; set; } = new Distance(1.0);
        public IwAxis2Placement Placement { get; set; } = new IwAxis2Placement();
    }

    [Serializable]
    public class CreatePolyFaceCmd : InteractiveCommand
    {
        public CreatePolyFaceCmd(AbstractExecutive executive) : base(executive) { }
        public IwTArray<IwFaceBuildDescriptor> faceBuilders { get; } = new IwTArray<IwFaceBuildDescriptor>();
        public bool VertexSnapping { get; set; } = true;
        public bool EdgeSnapping { get; set; } = true;
        public bool FaceSnapping { get; set; } = true;
        public bool SketchInViewPlane { get; set; }
        public double SnappingAngleDeg { get; set; } = 15;
        public double AdjacentEdgeEndSnapPercentage { get; set; } = 10;
        public double LengthWidthRatio { get; set; } = 1.0;
        public bool ImplyLengthWidthRatio { get; set; }
        public void SmoothFaceBuilders() { }
    }

    [Serializable]
    public class CreatePolyEdgeCmd : InteractiveCommand
    {
        public CreatePolyEdgeCmd(AbstractExecutive executive) : base(executive) { }
        public IwVector3d StartPoint { get; set; }
        public IwPolyVertex StartVertex { get; set; }
        public IwVector3d EndPoint { get; set; }
        public IwPolyVertex EndVertex { get; set; }
    }

    [Serializable]
    public class CreateSketchEdgeCmd : InteractiveCommand
    {
        public CreateSketchEdgeCmd(AbstractExecutive executive) : base(executive) { }
        public IwSketchEdgeType EdgeType { get; set; }
        public IwSKCClassType EdgeClassType { get; set; }
        public IwSketchVertex VertexToSew { get; set; }
        public double SnappingAngleDeg { get; set; } = 15;
        public bool SketchInViewPlane { get; set; }
        public bool VertexSnapping { get; set; } = true;
        public bool EdgeSnapping { get; set; } = true;
        public bool FaceSnapping { get; set; } = true;
        public bool AngleSnapping { get; set; } = true;
        public bool ViewportVertexAlignmentSnapping { get; set; } = true;
        public bool AxisSnapping { get; set; } = true;
    }

    [Serializable]
    public class ExtrudeSketchCmd : InteractiveCommand
    {
        public ExtrudeSketchCmd(AbstractExecutive executive) : base(executive) { }
        public IwSketch Sketch { get; set; }
        public double ExtrudeDistance { get; set; } = 1.0;
        public IwVector3d ExtrudeDirection { get; set; } = new IwVector3d(0, 0, 1);
        public bool CapEnds { get; set; }
    }

    [Serializable]
    public class RevolveSketchCmd : InteractiveCommand
    {
        public RevolveSketchCmd(AbstractExecutive executive) : base(executive) { }
        public object SketchCurves { get; set; }
        public int RevolveAngleDegrees { get; set; } = 360;
        public bool CapEnds { get; set; }
        public IwExtent3d SketchExtent { get; set; }
    }

    [Serializable]
    public class FaceGridCmd : InteractiveCommand
    {
        public FaceGridCmd(AbstractExecutive executive) : base(executive) { }
        public IwVector3d rayVector { get; set; }
        public bool m_onDelete { get; set; }
        public IwTArray<IwBSplineCurve> oldCurves { get; set; } = new IwTArray<IwBSplineCurve>();
        public IwTArray<IwBSplineCurve> newCurves { get; set; } = new IwTArray<IwBSplineCurve>();
    }

    [Serializable]
    public class WrapAroundCmd : InteractiveCommand
    {
        public WrapAroundCmd(AbstractExecutive executive) : base(executive) { }
        public bool surfaceCreated { get; set; }
        public double pixelSize { get; set; }
        public void SetParams(IwTArray<IwBSplineCurve> curves, IwVector3d point, IwVector3d direction) { }
    }

    [Serializable]
    public class FaceGroupWithAngleCmd : InteractiveCommand
    {
        public enum SelectionMode { Normal, Add, Remove }

        /// <summary>A seed group of faces with its normal.</summary>
        [Serializable]
        public class SelectionGroup
        {
            private readonly IwVector3d m_normal;
            private readonly IwTArray<IwPolyFace> m_faces = new IwTArray<IwPolyFace>();
            private readonly bool m_add;
            public SelectionGroup(IwVector3d normal, IwPolyFace face, bool add) { m_normal = normal; m_faces.Add(face); m_add = add; }
            public SelectionGroup(IwVector3d normal, IwTArray<IwPolyFace> faces, bool add) { m_normal = normal; m_faces = faces; m_add = add; }
        }

        public FaceGroupWithAngleCmd(AbstractExecutive executive) : base(executive) { }
        public IwTArray<SelectionGroup> selGroups { get; } = new IwTArray<SelectionGroup>();
        public SelectionMode selMode { get; set; }
    }

    [Serializable]
    public class FacesSliceCmd : InteractiveCommand
    {
        public FacesSliceCmd(AbstractExecutive executive) : base(executive) { }
        public void LoadData(IwTArray<int> faceIds, IwTArray<IwVector3d> startPoints, IwTArray<IwVector3d> endPoints, IwTArray<int> edgeIds, bool closed) { }
    }

    [Serializable]
    public class SnapEdgesCmd : InteractiveCommand
    {
        public SnapEdgesCmd(AbstractExecutive executive, IwPolyEdge edgeToModify, IwPolyEdge snapEdge, bool endSame) : base(executive) { }
    }

    // ---- attributes and styles ----
    [Serializable]
    public class SetEdgeAttributeCmd : AbstractCommand
    {
        public SetEdgeAttributeCmd(AbstractExecutive executive) : base(executive) { }
        public EdgeSubDAttr EdgeAttribute { get; } = new EdgeSubDAttr();
    }

    [Serializable]
    public class SetFacesStyleCmd : AbstractCommand
    {
        public SetFacesStyleCmd(AbstractExecutive executive) : base(executive) { }
        public FaceSubDStyle FaceStyle { get; set; }
    }

    [Serializable]
    public class SetMaterialIdsCmd : AbstractCommand
    {
        public SetMaterialIdsCmd(AbstractExecutive executive) : base(executive) { }
        public int MaterialId { get; set; }
    }

    [Serializable]
    public class SubdivideAllCmd : AbstractCommand
    {
        public SubdivideAllCmd(AbstractExecutive executive) : base(executive) { }
        public int SubdivisionLevel { get; set; } = 1;
    }

    [Serializable]
    public class SubdivideToCurrentLevelCmd : AbstractCommand
    {
        public SubdivideToCurrentLevelCmd(AbstractExecutive executive) : base(executive) { }
        public int CurrentLODLevel { get; set; }
    }

    [Serializable]
    public class SurfaceBoundaryCmd : AbstractCommand
    {
        public SurfaceBoundaryCmd(AbstractExecutive executive) : base(executive) { }
        public int MaxReferenceMeshID { get; set; }
        public bool ClearBoundaries { get; set; }
        public bool ClearSelectedBoundaries { get; set; }
    }

    [Serializable]
    public class TopoExtractCmd : AbstractCommand
    {
        public TopoExtractCmd(AbstractExecutive executive) : base(executive) { }
        public bool DeleteFaces { get; set; }
        public IwTArray<object> NewGraphicalObjects { get; } = new IwTArray<object>();
    }

    [Serializable]
    public class TopoInsertCmd : AbstractCommand
    {
        private readonly IwPolyBrep m_meshToInsert;
        public TopoInsertCmd(AbstractExecutive executive, IwPolyBrep meshToInsert) : base(executive) { m_meshToInsert = meshToInsert; }
    }

    [Serializable]
    public class TopoMoveVerticesCmd : AbstractCommand
    {
        private readonly Dictionary<int, IwVector3d> m_deltas;
        public TopoMoveVerticesCmd(AbstractExecutive executive, Dictionary<int, IwVector3d> deltas) : base(executive) { m_deltas = deltas; }
    }

    // ---- one-shot commands: new X(executive).Send() ----
    [Serializable] public class IwSnapAllVerticesToReferenceGeometry : AbstractCommand { public IwSnapAllVerticesToReferenceGeometry(AbstractExecutive executive) : base(executive) { } }
    [Serializable] public class SetAttributesAutoCmd : AbstractCommand { public SetAttributesAutoCmd(AbstractExecutive executive) : base(executive) { } }
    [Serializable] public class SetEdgesStyleCircularCmd : AbstractCommand { public SetEdgesStyleCircularCmd(AbstractExecutive executive) : base(executive) { } }
    [Serializable] public class SetEdgesStyleLinearCmd : AbstractCommand { public SetEdgesStyleLinearCmd(AbstractExecutive executive) : base(executive) { } }
    [Serializable] public class SetFacesStyleConicalCmd : AbstractCommand { public SetFacesStyleConicalCmd(AbstractExecutive executive) : base(executive) { } }
    [Serializable] public class CreateSymmetryPlaneCmd : AbstractCommand { public CreateSymmetryPlaneCmd(AbstractExecutive executive) : base(executive) { } }
    [Serializable] public class RemoveSymmetryCmd : AbstractCommand { public RemoveSymmetryCmd(AbstractExecutive executive) : base(executive) { } }
    [Serializable] public class UnifySymmetryCmd : AbstractCommand { public UnifySymmetryCmd(AbstractExecutive executive) : base(executive) { } }
    [Serializable] public class CurveFacesCmd : AbstractCommand { public CurveFacesCmd(AbstractExecutive executive) : base(executive) { } }
    [Serializable] public class FlipFacesCmd : AbstractCommand { public FlipFacesCmd(AbstractExecutive executive) : base(executive) { } }
    [Serializable] public class SubdivideFacesCmd : AbstractCommand { public SubdivideFacesCmd(AbstractExecutive executive) : base(executive) { } }
    [Serializable] public class TopoCleanupCmd : AbstractCommand { public TopoCleanupCmd(AbstractExecutive executive) : base(executive) { } }
    [Serializable] public class TopoDeleteCmd : AbstractCommand { public TopoDeleteCmd(AbstractExecutive executive) : base(executive) { } }
    [Serializable] public class TopoRemoveCmd : AbstractCommand { public TopoRemoveCmd(AbstractExecutive executive) : base(executive) { } }
    [Serializable] public class TopoFillLaminaLoopsCmd : AbstractCommand { public TopoFillLaminaLoopsCmd(AbstractExecutive executive) : base(executive) { } }
    [Serializable] public class TopoQuadFillCmd : AbstractCommand { public TopoQuadFillCmd(AbstractExecutive executive) : base(executive) { } }
    [Serializable] public class TopoGlueEdgeGroupsCmd : AbstractCommand { public TopoGlueEdgeGroupsCmd(AbstractExecutive executive) : base(executive) { } }
    [Serializable] public class TopoMergeVerticesCmd : AbstractCommand { public TopoMergeVerticesCmd(AbstractExecutive executive) : base(executive) { } }
    [Serializable] public class TopoSewCmd : AbstractCommand { public TopoSewCmd(AbstractExecutive executive) : base(executive) { } }
    [Serializable] public class TopoSewSelectedCmd : AbstractCommand { public TopoSewSelectedCmd(AbstractExecutive executive) : base(executive) { } }
    [Serializable] public class TopoUnSewSelectedCmd : AbstractCommand { public TopoUnSewSelectedCmd(AbstractExecutive executive) : base(executive) { } }
    [Serializable] public class TopoHideFacesCmd : AbstractCommand { public TopoHideFacesCmd(AbstractExecutive executive) : base(executive) { } }
    [Serializable] public class TopoUnHideFacesCmd : AbstractCommand { public TopoUnHideFacesCmd(AbstractExecutive executive) : base(executive) { } }
    [Serializable] public class TopoUnHideAllFacesCmd : AbstractCommand { public TopoUnHideAllFacesCmd(AbstractExecutive executive) : base(executive) { } }
    [Serializable] public class TopoHideFacesMeshCmd : AbstractCommand { public TopoHideFacesMeshCmd(AbstractExecutive executive) : base(executive) { } }
    [Serializable] public class TopoFlipNormalsMeshCmd : AbstractCommand { public TopoFlipNormalsMeshCmd(AbstractExecutive executive) : base(executive) { } }
    [Serializable] public class TopoFlipSpecifiedNormalsMeshCmd : AbstractCommand { public TopoFlipSpecifiedNormalsMeshCmd(AbstractExecutive executive) : base(executive) { } }
    [Serializable] public class TopoRebuildAllNormalsMeshCmd : AbstractCommand { public TopoRebuildAllNormalsMeshCmd(AbstractExecutive executive) : base(executive) { } }
    [Serializable] public class TopoSnapGeometryToPlaneCmd : AbstractCommand { public TopoSnapGeometryToPlaneCmd(AbstractExecutive executive) : base(executive) { } }
    [Serializable] public class TopoMakePlanarCmd : AbstractCommand { public TopoMakePlanarCmd(AbstractExecutive executive) : base(executive) { } }
    [Serializable] public class TopoMakeXPlanarCmd : AbstractCommand { public TopoMakeXPlanarCmd(AbstractExecutive executive) : base(executive) { } }
    [Serializable] public class TopoMakeYPlanarCmd : AbstractCommand { public TopoMakeYPlanarCmd(AbstractExecutive executive) : base(executive) { } }
    [Serializable] public class TopoMakeZPlanarCmd : AbstractCommand { public TopoMakeZPlanarCmd(AbstractExecutive executive) : base(executive) { } }
    [Serializable] public class TopoMakeCoPlanarAlignCmd : AbstractCommand { public TopoMakeCoPlanarAlignCmd(AbstractExecutive executive) : base(executive) { } }
    [Serializable] public class TopoMakeEqualLengthAlignCmd : AbstractCommand { public TopoMakeEqualLengthAlignCmd(AbstractExecutive executive) : base(executive) { } }
    [Serializable] public class TopoMakeLinearAlignCmd : AbstractCommand { public TopoMakeLinearAlignCmd(AbstractExecutive executive) : base(executive) { } }
    [Serializable] public class TopoMakeParallelAlignCmd : AbstractCommand { public TopoMakeParallelAlignCmd(AbstractExecutive executive) : base(executive) { } }
    [Serializable] public class TopoMakePerpendicularAlignCmd : AbstractCommand { public TopoMakePerpendicularAlignCmd(AbstractExecutive executive) : base(executive) { } }
    [Serializable] public class TopoMakeXAxisAlignCmd : AbstractCommand { public TopoMakeXAxisAlignCmd(AbstractExecutive executive) : base(executive) { } }
    [Serializable] public class TopoMakeYAxisAlignCmd : AbstractCommand { public TopoMakeYAxisAlignCmd(AbstractExecutive executive) : base(executive) { } }
    [Serializable] public class TopoMakeZAxisAlignCmd : AbstractCommand { public TopoMakeZAxisAlignCmd(AbstractExecutive executive) : base(executive) { } }
    [Serializable] public class TopoConstrainToEdge : AbstractCommand { public TopoConstrainToEdge(AbstractExecutive executive) : base(executive) { } }
    [Serializable] public class TopoConstrainToFace : AbstractCommand { public TopoConstrainToFace(AbstractExecutive executive) : base(executive) { } }
    [Serializable] public class TopoConstrainToOneFace : AbstractCommand { public TopoConstrainToOneFace(AbstractExecutive executive) : base(executive) { } }
    [Serializable] public class TopoConstrainToParallelPlanes : AbstractCommand { public TopoConstrainToParallelPlanes(AbstractExecutive executive) : base(executive) { } }
    [Serializable] public class TopoConstrainToTwoFaces : AbstractCommand { public TopoConstrainToTwoFaces(AbstractExecutive executive) : base(executive) { } }
    [Serializable] public class TopoConstrainToVertex : AbstractCommand { public TopoConstrainToVertex(AbstractExecutive executive) : base(executive) { } }
    [Serializable] public class TopoRemoveBrepConstraints : AbstractCommand { public TopoRemoveBrepConstraints(AbstractExecutive executive) : base(executive) { } }
    [Serializable] public class TopoSetReferenceMeshConstraint : AbstractCommand { public TopoSetReferenceMeshConstraint(AbstractExecutive executive) : base(executive) { } }
    [Serializable] public class TopoSetReferenceMeshEdgeConstraint : AbstractCommand { public TopoSetReferenceMeshEdgeConstraint(AbstractExecutive executive) : base(executive) { } }
    [Serializable] public class TopoRemoveReferenceMeshConstraint : AbstractCommand { public TopoRemoveReferenceMeshConstraint(AbstractExecutive executive) : base(executive) { } }
    [Serializable] public class TopoRemoveAllReferenceMeshConstraint : AbstractCommand { public TopoRemoveAllReferenceMeshConstraint(AbstractExecutive executive) : base(executive) { } }
}
