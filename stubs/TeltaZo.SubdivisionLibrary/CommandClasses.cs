// Stand-in for TeltaZo.SubdivisionLibrary (outside subdivision modelling library): the modelling
// commands the platform builds. Each keeps the parameters it is given and reports each change (PropertyChanged); the shared base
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
        private IwMagnitudeType m_magnitudeType;
        public IwMagnitudeType MagnitudeType { get => m_magnitudeType; set => Set(ref m_magnitudeType, value); }
        private int m_numberSections = 1;
        public int NumberSections { get => m_numberSections; set => Set(ref m_numberSections, value); }
        private Distance m_extrudeDistance = new Distance(0.0);
        public Distance ExtrudeDistance { get => m_extrudeDistance; set => Set(ref m_extrudeDistance, value); }
        private double m_scaleFactor = 1.0;
        public double ScaleFactor { get => m_scaleFactor; set => Set(ref m_scaleFactor, value); }
    }

    [Serializable]
    public class FaceExtrudeCmd : FaceExtrudeBevelInsetCommon
    {
        public FaceExtrudeCmd(AbstractExecutive executive) : base(executive) { }
        private Angle m_rotationAngle = new Angle(AngleUnits.Degrees, 0.0);
        public Angle RotationAngle { get => m_rotationAngle; set => Set(ref m_rotationAngle, value); }
    }

    [Serializable]
    public class FaceBevelCmd : FaceExtrudeBevelInsetCommon
    {
        public FaceBevelCmd(AbstractExecutive executive) : base(executive) { }
        private Distance m_bevelDistance = new Distance(0.0);
        public Distance BevelDistance { get => m_bevelDistance; set => Set(ref m_bevelDistance, value); }
    }

    [Serializable]
    public class FaceInsetCmd : FaceExtrudeBevelInsetCommon
    {
        public FaceInsetCmd(AbstractExecutive executive) : base(executive) { }
        private Distance m_insetDistance = new Distance(0.0);
        public Distance InsetDistance { get => m_insetDistance; set => Set(ref m_insetDistance, value); }
    }

    [Serializable] public class FaceThickenCmd : InteractiveCommand { public FaceThickenCmd(AbstractExecutive executive) : base(executive) { } }

    [Serializable]
    public class VertexExtrudeCmd : InteractiveCommand
    {
        public VertexExtrudeCmd(AbstractExecutive executive) : base(executive) { }
        private Distance m_extrudeDistance = new Distance(0.0);
        public Distance ExtrudeDistance { get => m_extrudeDistance; set => Set(ref m_extrudeDistance, value); }
        private int m_numberSections = 1;
        public int NumberSections { get => m_numberSections; set => Set(ref m_numberSections, value); }
        private Angle m_rotationAngle = new Angle(AngleUnits.Degrees, 0.0);
        public Angle RotationAngle { get => m_rotationAngle; set => Set(ref m_rotationAngle, value); }
        private double m_scaleFactor = 1.0;
        public double ScaleFactor { get => m_scaleFactor; set => Set(ref m_scaleFactor, value); }
    }

    [Serializable]
    public class EdgeExtrudeCmd : InteractiveCommand
    {
        public EdgeExtrudeCmd(AbstractExecutive executive) : base(executive) { }
        private Distance m_extrudeHeightDistance = new Distance(0.0);
        public Distance ExtrudeHeightDistance { get => m_extrudeHeightDistance; set => Set(ref m_extrudeHeightDistance, value); }
        private double m_extrudeParameter = 50;
        public double ExtrudeParameter { get => m_extrudeParameter; set => Set(ref m_extrudeParameter, value); }
        private IwNormalComputationType m_normalComputationType;
        public IwNormalComputationType NormalComputationType { get => m_normalComputationType; set => Set(ref m_normalComputationType, value); }
        private IwMagnitudeType m_extrudeEdgeType;
        public IwMagnitudeType ExtrudeEdgeType { get => m_extrudeEdgeType; set => Set(ref m_extrudeEdgeType, value); }
    }

    [Serializable]
    public class TopoExtendCmd : InteractiveCommand
    {
        public TopoExtendCmd(AbstractExecutive executive) : base(executive) { }
        private Distance m_extensionDistance = new Distance(0.0);
        public Distance ExtensionDistance { get => m_extensionDistance; set => Set(ref m_extensionDistance, value); }
        private IwMagnitudeType m_magnitudeType;
        public IwMagnitudeType MagnitudeType { get => m_magnitudeType; set => Set(ref m_magnitudeType, value); }
    }

    [Serializable]
    public class TopoBridgeCmd : InteractiveCommand
    {
        public TopoBridgeCmd(AbstractExecutive executive) : base(executive) { }
        private int m_numberSegments = 1;
        public int NumberSegments { get => m_numberSegments; set => Set(ref m_numberSegments, value); }
        private double m_startWeight = 1.0;
        public double StartWeight { get => m_startWeight; set => Set(ref m_startWeight, value); }
        private double m_endWeight = 1.0;
        public double EndWeight { get => m_endWeight; set => Set(ref m_endWeight, value); }
        private IwVector3d m_faceCenter1 = new IwVector3d();
        public IwVector3d FaceCenter1 { get => m_faceCenter1; set => Set(ref m_faceCenter1, value); }
        private IwVector3d m_faceCenter2 = new IwVector3d();
        public IwVector3d FaceCenter2 { get => m_faceCenter2; set => Set(ref m_faceCenter2, value); }
        private IwVector3d m_normal1 = new IwVector3d();
        public IwVector3d Normal1 { get => m_normal1; set => Set(ref m_normal1, value); }
        private IwVector3d m_normal2 = new IwVector3d();
        public IwVector3d Normal2 { get => m_normal2; set => Set(ref m_normal2, value); }
        private bool m_extendedBridge;
        public bool extendedBridge { get => m_extendedBridge; set => Set(ref m_extendedBridge, value); }
    }

    [Serializable]
    public class InsertLoopsCmd : InteractiveCommand
    {
        public InsertLoopsCmd(AbstractExecutive executive) : base(executive) { }
        private int m_numberSegments = 1;
        public int NumberSegments { get => m_numberSegments; set => Set(ref m_numberSegments, value); }
        private int m_slideParameter = 50;
        public int SlideParameter { get => m_slideParameter; set => Set(ref m_slideParameter, value); }
        private int m_pinchParameter;
        public int PinchParameter { get => m_pinchParameter; set => Set(ref m_pinchParameter, value); }
        private IwVector3d m_edgesNormal = new IwVector3d();
        public IwVector3d EdgesNormal { get => m_edgesNormal; set => Set(ref m_edgesNormal, value); }
        private IwVector3d m_edgesCenterPt = new IwVector3d();
        public IwVector3d EdgesCenterPt { get => m_edgesCenterPt; set => Set(ref m_edgesCenterPt, value); }
    }

    [Serializable]
    public class OverrideTangencyCmd : InteractiveCommand
    {
        public OverrideTangencyCmd(AbstractExecutive executive) : base(executive) { }
        private Angle m_rotationAngle = new Angle(AngleUnits.Degrees, 0.0);
        public Angle RotationAngle { get => m_rotationAngle; set => Set(ref m_rotationAngle, value); }
        private double m_tangencyStrength = 1.0;
        public double TangencyStrength { get => m_tangencyStrength; set => Set(ref m_tangencyStrength, value); }
    }

    [Serializable]
    public class EditCircleConstraintCommand : InteractiveCommand
    {
        public EditCircleConstraintCommand(AbstractExecutive executive) : base(executive) { }
        private Distance m_circleRadius = new Distance(0.0);
        public Distance CircleRadius { get => m_circleRadius; set => Set(ref m_circleRadius, value); }
        private Angle m_tangencyAngle = new Angle(AngleUnits.Degrees, 0.0);
        public Angle TangencyAngle { get => m_tangencyAngle; set => Set(ref m_tangencyAngle, value); }
        private OneOffConstraintType m_tangencyConstraint;
        public OneOffConstraintType TangencyConstraint { get => m_tangencyConstraint; set => Set(ref m_tangencyConstraint, value); }
        public Dictionary<IwPolyVertex, IwVector3d> vertexMovements { get; } = new Dictionary<IwPolyVertex, IwVector3d>();
        public Dictionary<IwPolyVertex, double> vertexParameters { get; } = new Dictionary<IwPolyVertex, double>();
    }

    [Serializable]
    public class EditConeConstraintCmd : InteractiveCommand
    {
        public EditConeConstraintCmd(AbstractExecutive executive) : base(executive) { }
        private Distance m_coneTopRadius = new Distance(0.0);
        public Distance ConeTopRadius { get => m_coneTopRadius; set => Set(ref m_coneTopRadius, value); }
        private Distance m_coneBottomRadius = new Distance(0.0);
        public Distance ConeBottomRadius { get => m_coneBottomRadius; set => Set(ref m_coneBottomRadius, value); }
        private Distance m_coneHeight = new Distance(0.0);
        public Distance ConeHeight { get => m_coneHeight; set => Set(ref m_coneHeight, value); }
        private Distance m_topHeight = new Distance(0.0);
        public Distance TopHeight { get => m_topHeight; set => Set(ref m_topHeight, value); }
        public Dictionary<IwPolyVertex, IwVector3d> vertexMovements { get; } = new Dictionary<IwPolyVertex, IwVector3d>();
        public Dictionary<IwPolyVertex, IwVector2d> vertexParameters { get; } = new Dictionary<IwPolyVertex, IwVector2d>();
    }

    [Serializable]
    public class ClusterFacesCmd : InteractiveCommand
    {
        public ClusterFacesCmd(AbstractExecutive executive) : base(executive) { }
        private int m_numberClusters = 1;
        public int NumberClusters { get => m_numberClusters; set => Set(ref m_numberClusters, value); }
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
        private IwAxis2Placement m_transform = new IwAxis2Placement();
        public IwAxis2Placement Transform { get => m_transform; set => Set(ref m_transform, value); }
        private IwVector3d m_scale = new IwVector3d(1, 1, 1);
        public IwVector3d Scale { get => m_scale; set => Set(ref m_scale, value); }
        private bool m_softSelectionEnabled;
        public bool SoftSelectionEnabled { get => m_softSelectionEnabled; set => Set(ref m_softSelectionEnabled, value); }
        private float m_softSelectionRings;
        public float SoftSelectionRings { get => m_softSelectionRings; set => Set(ref m_softSelectionRings, value); }
        private bool m_constrainedMove;
        public bool ConstrainedMove { get => m_constrainedMove; set => Set(ref m_constrainedMove, value); }
    }

    [Serializable] public class ExtrudeSelectedCmd : TransformSelectedCmd { public ExtrudeSelectedCmd(AbstractExecutive executive) : base(executive) { } }
    [Serializable] public class CloneSelectedCmd : TransformSelectedCmd { public CloneSelectedCmd(AbstractExecutive executive) : base(executive) { } }
    [Serializable] public class ResizeAllCmd : TransformSelectedCmd { public ResizeAllCmd(AbstractExecutive executive) : base(executive) { } }

    [Serializable]
    public class TransformSelectedIndividuallyCmd : TransformSelectedCmd
    {
        public TransformSelectedIndividuallyCmd(AbstractExecutive executive, int vertexId) : base(executive) { }
    }

    [Serializable]
    public class TransformImagePlaneCmd : InteractiveCommand
    {
        public TransformImagePlaneCmd(AbstractExecutive executive) : base(executive) { }
        private IwAxis2Placement m_transform = new IwAxis2Placement();
        public IwAxis2Placement Transform { get => m_transform; set => Set(ref m_transform, value); }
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
        private int m_snapAngleDeg = 15;
        public int SnapAngleDeg { get => m_snapAngleDeg; set => Set(ref m_snapAngleDeg, value); }
        public BendDeformParameters BendDeform { get; } = new BendDeformParameters();
        public void SetBend(IwTArray<IwVector3d> points) { }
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
        private IwAxisType m_twistAxis;
        public IwAxisType TwistAxis { get => m_twistAxis; set => Set(ref m_twistAxis, value); }
        private bool m_switchTwistPivot;
        public bool SwitchTwistPivot { get => m_switchTwistPivot; set => Set(ref m_switchTwistPivot, value); }
        public TwistDeformParameters m_twistDeform = new TwistDeformParameters();
        private Angle m_twistAngle = new Angle(AngleUnits.Degrees, 0.0);
        public Angle TwistAngle { get => m_twistAngle; set => Set(ref m_twistAngle, value); }
    }

    [Serializable]
    public class TaperSelectedCmd : InteractiveCommand
    {
        public TaperSelectedCmd(AbstractExecutive executive) : base(executive) { }
        private IwTaperDeformer m_taperDeformer;
        public IwTaperDeformer taperDeformer { get => m_taperDeformer; set => Set(ref m_taperDeformer, value); }
    }

    [Serializable]
    public class FaceHingeCmd : InteractiveCommand
    {
        public FaceHingeCmd(AbstractExecutive executive) : base(executive) { }
        private int m_numberSections = 1;
        public int NumberSections { get => m_numberSections; set => Set(ref m_numberSections, value); }
        private Angle m_rotationAngle = new Angle(AngleUnits.Degrees, 0.0);
        public Angle RotationAngle { get => m_rotationAngle; set => Set(ref m_rotationAngle, value); }
        private int m_majorPolyEdge;
        public int MajorPolyEdge { get => m_majorPolyEdge; set => Set(ref m_majorPolyEdge, value); }
    }

    [Serializable]
    public class FaceSmoothCmd : InteractiveCommand
    {
        public FaceSmoothCmd(AbstractExecutive executive) : base(executive) { }
        private double m_strength = 1.0;
        public double Strength { get => m_strength; set => Set(ref m_strength, value); }
        private double m_radius = 1.0;
        public double Radius { get => m_radius; set => Set(ref m_radius, value); }
        public void SetFaceSelection() { }
    }

    [Serializable]
    public class TopoSymmetryCmd : InteractiveCommand
    {
        public TopoSymmetryCmd(AbstractExecutive executive) : base(executive) { }
        private bool m_keepLargerPortion;
        public bool KeepLargerPortion { get => m_keepLargerPortion; set => Set(ref m_keepLargerPortion, value); }
        private bool m_forceAxisAlignment;
        public bool ForceAxisAlignment { get => m_forceAxisAlignment; set => Set(ref m_forceAxisAlignment, value); }
    }

    [Serializable]
    public class LevelOfDetailEditCmd : AbstractCommand
    {
        private IwSubdivisionTweaker m_old;
        public LevelOfDetailEditCmd(AbstractExecutive executive) : base(executive) { }
        private IwSubdivisionTweaker m_newLODTweakTable;
        public IwSubdivisionTweaker NewLODTweakTable { get => m_newLODTweakTable; set => Set(ref m_newLODTweakTable, value); }
        private SubDExecutive SubD { get { return Executive as SubDExecutive; } }
        protected internal override GeomOperationTypes Apply() { if (SubD == null) return GeomOperationTypes.None; m_old = SubD.LevelOfDetailTweaker; SubD.LevelOfDetailTweaker = NewLODTweakTable; return GeomOperationTypes.Geometry; }
        protected internal override void Revert() { if (SubD != null) SubD.LevelOfDetailTweaker = m_old; }
    }

    [Serializable]
    public class BrepTweakTableEditCmd : AbstractCommand
    {
        private IwSubdivisionTweaker m_old;
        public BrepTweakTableEditCmd(AbstractExecutive executive) : base(executive) { }
        private IwSubdivisionTweaker m_newBrepTweakTable;
        public IwSubdivisionTweaker NewBrepTweakTable { get => m_newBrepTweakTable; set => Set(ref m_newBrepTweakTable, value); }
        private SubDExecutive SubD { get { return Executive as SubDExecutive; } }
        protected internal override GeomOperationTypes Apply() { if (SubD == null) return GeomOperationTypes.None; m_old = SubD.BrepConstraintTweaker; SubD.BrepConstraintTweaker = NewBrepTweakTable; return GeomOperationTypes.Geometry; }
        protected internal override void Revert() { if (SubD != null) SubD.BrepConstraintTweaker = m_old; }
    }

    [Serializable]
    public class ConstraintBrepEditCmd : AbstractCommand
    {
        private IwBrep m_old;
        public ConstraintBrepEditCmd(AbstractExecutive executive) : base(executive) { }
        private IwBrep m_newConstraintBrep;
        public IwBrep NewConstraintBrep { get => m_newConstraintBrep; set => Set(ref m_newConstraintBrep, value); }
        protected internal override GeomOperationTypes Apply() { m_old = Executive.ConstraintBrep; Executive.SetConstraintBrep(NewConstraintBrep); return GeomOperationTypes.Geometry; }
        protected internal override void Revert() { Executive.SetConstraintBrep(m_old); }
    }

    // ---- primitives, sketch and polygon creation ----
    [Serializable]
    public class CreateCylinderCmd : InteractiveCommand
    {
        public CreateCylinderCmd(AbstractExecutive executive) : base(executive) { }
        private Distance m_radius = new Distance(1.0);
        public Distance Radius { get => m_radius; set => Set(ref m_radius, value); }
        private Distance m_innerRadius = new Distance(0.0);
        public Distance InnerRadius { get => m_innerRadius; set => Set(ref m_innerRadius, value); }
        private Distance m_zHeight = new Distance(1.0);
        public Distance ZHeight { get => m_zHeight; set => Set(ref m_zHeight, value); }
        private double m_startAngle;
        public double StartAngle { get => m_startAngle; set => Set(ref m_startAngle, value); }
        private double m_endAngle = 360;
        public double EndAngle { get => m_endAngle; set => Set(ref m_endAngle, value); }
        private int m_numSides = 24;
        public int NumSides { get => m_numSides; set => Set(ref m_numSides, value); }
        private int m_concentricSegments = 1;
        public int ConcentricSegments { get => m_concentricSegments; set => Set(ref m_concentricSegments, value); }
        private int m_zSegments = 1;
        public int ZSegments { get => m_zSegments; set => Set(ref m_zSegments, value); }
        private IwAxis2Placement m_placement = new IwAxis2Placement();
        public IwAxis2Placement Placement { get => m_placement; set => Set(ref m_placement, value); }
    }

    [Serializable]
    public class CreateConeCmd : InteractiveCommand
    {
        public CreateConeCmd(AbstractExecutive executive) : base(executive) { }
        private Distance m_topRadius = new Distance(0.0);
        public Distance TopRadius { get => m_topRadius; set => Set(ref m_topRadius, value); }
        private Distance m_bottomRadius = new Distance(1.0);
        public Distance BottomRadius { get => m_bottomRadius; set => Set(ref m_bottomRadius, value); }
        private Distance m_zHeight = new Distance(1.0);
        public Distance ZHeight { get => m_zHeight; set => Set(ref m_zHeight, value); }
        private IwAxis2Placement m_placement = new IwAxis2Placement();
        public IwAxis2Placement Placement { get => m_placement; set => Set(ref m_placement, value); }
    }

    [Serializable]
    public class CreateTorusCmd : InteractiveCommand
    {
        public CreateTorusCmd(AbstractExecutive executive) : base(executive) { }
        private Distance m_radius1 = new Distance(1.0);
        public Distance Radius1 { get => m_radius1; set => Set(ref m_radius1, value); }
        private Distance m_radius2 = new Distance(0.25);
        public Distance Radius2 { get => m_radius2; set => Set(ref m_radius2, value); }
        private double m_majorStartAngle;
        public double MajorStartAngle { get => m_majorStartAngle; set => Set(ref m_majorStartAngle, value); }
        private double m_majorEndAngle = 360;
        public double MajorEndAngle { get => m_majorEndAngle; set => Set(ref m_majorEndAngle, value); }
        private double m_minorStartAngle;
        public double MinorStartAngle { get => m_minorStartAngle; set => Set(ref m_minorStartAngle, value); }
        private double m_minorEndAngle = 360;
        public double MinorEndAngle { get => m_minorEndAngle; set => Set(ref m_minorEndAngle, value); }
        private IwAxis2Placement m_placement = new IwAxis2Placement();
        public IwAxis2Placement Placement { get => m_placement; set => Set(ref m_placement, value); }
    }

    [Serializable]
    public class CreateBoxCmd : InteractiveCommand
    {
        public CreateBoxCmd(AbstractExecutive executive) : base(executive) { }
        private Distance m_length = new Distance(1.0);
        public Distance Length { get => m_length; set => Set(ref m_length, value); }
        private Distance m_width = new Distance(1.0);
        public Distance Width { get => m_width; set => Set(ref m_width, value); }
        private Distance m_zHeight = new Distance(1.0);
        public Distance ZHeight { get => m_zHeight; set => Set(ref m_zHeight, value); }
        private IwAxis2Placement m_placement = new IwAxis2Placement();
        public IwAxis2Placement Placement { get => m_placement; set => Set(ref m_placement, value); }
    }

    [Serializable]
    public class CreatePolyFaceCmd : InteractiveCommand
    {
        public CreatePolyFaceCmd(AbstractExecutive executive) : base(executive) { }
        public IwTArray<IwFaceBuildDescriptor> faceBuilders { get; } = new IwTArray<IwFaceBuildDescriptor>();
        private bool m_vertexSnapping = true;
        public bool VertexSnapping { get => m_vertexSnapping; set => Set(ref m_vertexSnapping, value); }
        private bool m_edgeSnapping = true;
        public bool EdgeSnapping { get => m_edgeSnapping; set => Set(ref m_edgeSnapping, value); }
        private bool m_faceSnapping = true;
        public bool FaceSnapping { get => m_faceSnapping; set => Set(ref m_faceSnapping, value); }
        private bool m_sketchInViewPlane;
        public bool SketchInViewPlane { get => m_sketchInViewPlane; set => Set(ref m_sketchInViewPlane, value); }
        private double m_snappingAngleDeg = 15;
        public double SnappingAngleDeg { get => m_snappingAngleDeg; set => Set(ref m_snappingAngleDeg, value); }
        private double m_adjacentEdgeEndSnapPercentage = 10;
        public double AdjacentEdgeEndSnapPercentage { get => m_adjacentEdgeEndSnapPercentage; set => Set(ref m_adjacentEdgeEndSnapPercentage, value); }
        private double m_lengthWidthRatio = 1.0;
        public double LengthWidthRatio { get => m_lengthWidthRatio; set => Set(ref m_lengthWidthRatio, value); }
        private bool m_implyLengthWidthRatio;
        public bool ImplyLengthWidthRatio { get => m_implyLengthWidthRatio; set => Set(ref m_implyLengthWidthRatio, value); }
        public void SmoothFaceBuilders() { }
    }

    [Serializable]
    public class CreatePolyEdgeCmd : InteractiveCommand
    {
        public CreatePolyEdgeCmd(AbstractExecutive executive) : base(executive) { }
        private IwVector3d m_startPoint;
        public IwVector3d StartPoint { get => m_startPoint; set => Set(ref m_startPoint, value); }
        private IwPolyVertex m_startVertex;
        public IwPolyVertex StartVertex { get => m_startVertex; set => Set(ref m_startVertex, value); }
        private IwVector3d m_endPoint;
        public IwVector3d EndPoint { get => m_endPoint; set => Set(ref m_endPoint, value); }
        private IwPolyVertex m_endVertex;
        public IwPolyVertex EndVertex { get => m_endVertex; set => Set(ref m_endVertex, value); }
    }

    [Serializable]
    public class CreateSketchEdgeCmd : InteractiveCommand
    {
        public CreateSketchEdgeCmd(AbstractExecutive executive) : base(executive) { }
        private IwSketchEdgeType m_edgeType;
        public IwSketchEdgeType EdgeType { get => m_edgeType; set => Set(ref m_edgeType, value); }
        private IwSKCClassType m_edgeClassType;
        public IwSKCClassType EdgeClassType { get => m_edgeClassType; set => Set(ref m_edgeClassType, value); }
        private IwSketchVertex m_vertexToSew;
        public IwSketchVertex VertexToSew { get => m_vertexToSew; set => Set(ref m_vertexToSew, value); }
        private double m_snappingAngleDeg = 15;
        public double SnappingAngleDeg { get => m_snappingAngleDeg; set => Set(ref m_snappingAngleDeg, value); }
        private bool m_sketchInViewPlane;
        public bool SketchInViewPlane { get => m_sketchInViewPlane; set => Set(ref m_sketchInViewPlane, value); }
        private bool m_vertexSnapping = true;
        public bool VertexSnapping { get => m_vertexSnapping; set => Set(ref m_vertexSnapping, value); }
        private bool m_edgeSnapping = true;
        public bool EdgeSnapping { get => m_edgeSnapping; set => Set(ref m_edgeSnapping, value); }
        private bool m_faceSnapping = true;
        public bool FaceSnapping { get => m_faceSnapping; set => Set(ref m_faceSnapping, value); }
        private bool m_angleSnapping = true;
        public bool AngleSnapping { get => m_angleSnapping; set => Set(ref m_angleSnapping, value); }
        private bool m_viewportVertexAlignmentSnapping = true;
        public bool ViewportVertexAlignmentSnapping { get => m_viewportVertexAlignmentSnapping; set => Set(ref m_viewportVertexAlignmentSnapping, value); }
        private bool m_axisSnapping = true;
        public bool AxisSnapping { get => m_axisSnapping; set => Set(ref m_axisSnapping, value); }
    }

    [Serializable]
    public class ExtrudeSketchCmd : InteractiveCommand
    {
        public ExtrudeSketchCmd(AbstractExecutive executive) : base(executive) { }
        private IwSketch m_sketch;
        public IwSketch Sketch { get => m_sketch; set => Set(ref m_sketch, value); }
        private double m_extrudeDistance = 1.0;
        public double ExtrudeDistance { get => m_extrudeDistance; set => Set(ref m_extrudeDistance, value); }
        private IwVector3d m_extrudeDirection = new IwVector3d(0, 0, 1);
        public IwVector3d ExtrudeDirection { get => m_extrudeDirection; set => Set(ref m_extrudeDirection, value); }
        private bool m_capEnds;
        public bool CapEnds { get => m_capEnds; set => Set(ref m_capEnds, value); }
    }

    [Serializable]
    public class RevolveSketchCmd : InteractiveCommand
    {
        public RevolveSketchCmd(AbstractExecutive executive) : base(executive) { }
        private object m_sketchCurves;
        public object SketchCurves { get => m_sketchCurves; set => Set(ref m_sketchCurves, value); }
        private int m_revolveAngleDegrees = 360;
        public int RevolveAngleDegrees { get => m_revolveAngleDegrees; set => Set(ref m_revolveAngleDegrees, value); }
        private bool m_capEnds;
        public bool CapEnds { get => m_capEnds; set => Set(ref m_capEnds, value); }
        private IwExtent3d m_sketchExtent;
        public IwExtent3d SketchExtent { get => m_sketchExtent; set => Set(ref m_sketchExtent, value); }
    }

    [Serializable]
    public class FaceGridCmd : InteractiveCommand
    {
        public FaceGridCmd(AbstractExecutive executive) : base(executive) { }
        private IwVector3d m_rayVector;
        public IwVector3d rayVector { get => m_rayVector; set => Set(ref m_rayVector, value); }
        private bool m_m_onDelete;
        public bool m_onDelete { get => m_m_onDelete; set => Set(ref m_m_onDelete, value); }
        private IwTArray<IwBSplineCurve> m_oldCurves = new IwTArray<IwBSplineCurve>();
        public IwTArray<IwBSplineCurve> oldCurves { get => m_oldCurves; set => Set(ref m_oldCurves, value); }
        private IwTArray<IwBSplineCurve> m_newCurves = new IwTArray<IwBSplineCurve>();
        public IwTArray<IwBSplineCurve> newCurves { get => m_newCurves; set => Set(ref m_newCurves, value); }
    }

    [Serializable]
    public class WrapAroundCmd : InteractiveCommand
    {
        public WrapAroundCmd(AbstractExecutive executive) : base(executive) { }
        private bool m_surfaceCreated;
        public bool surfaceCreated { get => m_surfaceCreated; set => Set(ref m_surfaceCreated, value); }
        private double m_pixelSize;
        public double pixelSize { get => m_pixelSize; set => Set(ref m_pixelSize, value); }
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
            public SelectionGroup(IwVector3d normal, IwPolyFace face, bool add) { }
            public SelectionGroup(IwVector3d normal, IwTArray<IwPolyFace> faces, bool add) { }
        }

        public FaceGroupWithAngleCmd(AbstractExecutive executive) : base(executive) { }
        public IwTArray<SelectionGroup> selGroups { get; } = new IwTArray<SelectionGroup>();
        private SelectionMode m_selMode;
        public SelectionMode selMode { get => m_selMode; set => Set(ref m_selMode, value); }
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
        private FaceSubDStyle m_faceStyle;
        public FaceSubDStyle FaceStyle { get => m_faceStyle; set => Set(ref m_faceStyle, value); }
    }

    [Serializable]
    public class SetMaterialIdsCmd : AbstractCommand
    {
        public SetMaterialIdsCmd(AbstractExecutive executive) : base(executive) { }
        private int m_materialId;
        public int MaterialId { get => m_materialId; set => Set(ref m_materialId, value); }
    }

    [Serializable]
    public class SubdivideAllCmd : AbstractCommand
    {
        public SubdivideAllCmd(AbstractExecutive executive) : base(executive) { }
        private int m_subdivisionLevel = 1;
        public int SubdivisionLevel { get => m_subdivisionLevel; set => Set(ref m_subdivisionLevel, value); }
    }

    [Serializable]
    public class SubdivideToCurrentLevelCmd : AbstractCommand
    {
        public SubdivideToCurrentLevelCmd(AbstractExecutive executive) : base(executive) { }
        private int m_currentLODLevel;
        public int CurrentLODLevel { get => m_currentLODLevel; set => Set(ref m_currentLODLevel, value); }
    }

    [Serializable]
    public class SurfaceBoundaryCmd : AbstractCommand
    {
        public SurfaceBoundaryCmd(AbstractExecutive executive) : base(executive) { }
        private int m_maxReferenceMeshID;
        public int MaxReferenceMeshID { get => m_maxReferenceMeshID; set => Set(ref m_maxReferenceMeshID, value); }
        private bool m_clearBoundaries;
        public bool ClearBoundaries { get => m_clearBoundaries; set => Set(ref m_clearBoundaries, value); }
        private bool m_clearSelectedBoundaries;
        public bool ClearSelectedBoundaries { get => m_clearSelectedBoundaries; set => Set(ref m_clearSelectedBoundaries, value); }
    }

    [Serializable]
    public class TopoExtractCmd : AbstractCommand
    {
        public TopoExtractCmd(AbstractExecutive executive) : base(executive) { }
        private bool m_deleteFaces;
        public bool DeleteFaces { get => m_deleteFaces; set => Set(ref m_deleteFaces, value); }
        public IwTArray<object> NewGraphicalObjects { get; } = new IwTArray<object>();
    }

    [Serializable]
    public class TopoInsertCmd : AbstractCommand
    {
        public TopoInsertCmd(AbstractExecutive executive, IwPolyBrep meshToInsert) : base(executive) { }
    }

    [Serializable]
    public class TopoMoveVerticesCmd : AbstractCommand
    {
        public TopoMoveVerticesCmd(AbstractExecutive executive, Dictionary<int, IwVector3d> deltas) : base(executive) { }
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
