/*
 * Wraps an IwSketch of edges and vertices as a platform geometry object that can be drawn, picked,
 * edited and turned into a subdivision object. Tessellation and curve-display settings live in
 * this class. The sketch and its local bounding box live in a SketchExecutive, and mesh building
 * is handed to a VPGASketchMeshUpdater held by the SketchModelViewManager. Property setters only
 * mark validation flags invalid. UpdateMeshes later rebuilds just the invalid meshes and then
 * pushes selection and highlight state into each mesh's graphics cache. The constructors that take
 * a sketch must create the executive before anything reads Sketch or LocalBoundingBox, because
 * both go through Executive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TeltaZo.IwGeometry;
using TeltaZo.SubdivisionLibrary;
using TeltaZo.Power;
using System.Windows.Forms;
using TeltaZo.Poly;
using System.ComponentModel;
using TeltaZo.Platform;

namespace TeltaZo.Platform
{
    /// <summary>
    /// Marked [Serializable], so the instance fields below take part in runtime serialization of
    /// the object.
    /// </summary>
    [Serializable]
    public class VPGASketchObject : AbstractGeomObject
    {
        #region Members

        /// <summary>
        /// Backing flags for ShowKnots and ShowControlPoints; their setters invalidate the matching
        /// mesh so the next UpdateMeshes call rebuilds it.
        /// </summary>
        private bool m_showKnots = false;
        private bool m_showControlPoints = false;
        public bool m_bNeedsPartialUpdate = false;
        public bool m_bMeshIsCurrent = false;
        public bool m_bSubDMesh = false;
        public double m_PreviousAngleTolDeg;
        public double m_PreviousFaceChordAbsolute;
        public double m_PreviousEdgeLengthAbsolute;
        public int m_smoothingPasses;
        public bool m_bPowerEdgeMesh;
   
        /// <summary>
        /// Tessellation settings exposed by AngleToleranceDeg, ChordHeightPercent and
        /// MaxEdgeLengthPercent; a change to any of them invalidates the shaded mesh.
        /// </summary>
        private double m_angleToleranceDeg;
        private double m_chordHeightPercent;
        private double m_maxEdgeLengthPercent;
        /// <summary>
        /// Derived in the SurfaceInfoDisplay setter; when true, UpdateMeshes builds the curvature
        /// mesh even if the display type is not Curvature.
        /// </summary>
        private bool m_displayNormals = false;

        /// <summary>
        /// Curve display mode chosen in the property grid; UpdateMeshes uses it to decide whether
        /// the hatch and curvature meshes are created or deleted.
        /// </summary>
        private CurveDisplayType m_surfaceInfoDisplayType;
        private int m_UHatchLines;
        private int m_VHatchLines;
        /// <summary>
        /// A percentage of the bounding-box diagonal, not a length; Draw turns it into model units,
        /// so 5.0 on a box with a 200-unit diagonal gives 10 units.
        /// </summary>
        private double m_hatchDistance;
        private double m_curveAngleToleranceDeg;
        /// <summary>
        /// Also a percentage of the diagonal: 0.01 on a 200-unit diagonal becomes a chord height of
        /// 0.02 units in Draw.
        /// </summary>
        private double m_curveChordHeightPercent;
        /// <summary>
        /// No constructor here assigns this, so it starts at 0; the NormalsPerSpan setter keeps it
        /// at its old value when given a value that is not positive.
        /// </summary>
        private int m_normalsBetweenKnots;
        #endregion
       
        /// <summary>
        /// Gets the model view manager with the VPGA object type.
        /// </summary>
        [Browsable(false)]
        public new SketchModelViewManager ModelViewManager
        {
            // The "as" cast yields null when the base holds a different manager type, which is why
            // SetAllMeshesAttributes checks for null before using it.
            get { return base.ModelViewManager as SketchModelViewManager; }
            set { base.ModelViewManager = value; }
        }

        [Browsable(false)]
        public SketchExecutive Executive
        {
            get
            {
                // Null when AbsExecutive is unset or is not a SketchExecutive; Sketch,
                // LocalBoundingBox and most methods below dereference it without a check.
                return this.AbsExecutive as SketchExecutive;
            }
        }

        [Browsable(false)]
        public override IwExtent3d LocalBoundingBox
        {
            get { return this.Executive.LocalBoundingBox; }
            set 
            { 
                // The box is stored on the executive, not on this object.
                this.Executive.LocalBoundingBox = value;
                // Reassigning the current ObjectOffset to itself runs its setter again, so
                // whatever that setter computes from the box is redone against the new one.
                ObjectOffsetType offsetType = this.ObjectOffset;
                this.ObjectOffset = offsetType;
            }
        }

        /// <summary>
        /// When set, this plane's placement replaces the node's own placement in NodePlacement.
        /// </summary>
        public ConstructionPlane SketchPlane { get; set; }

        public override IwAxis2Placement NodePlacement
        { 
            get
            {
                // Reads prefer the sketch plane, but the setter below always writes to the base,
                // so a value assigned while a plane is set is not what the getter returns.
                if (SketchPlane != null)
                {
                    return SketchPlane.NodePlacement;
                }
                else
                {
                    return base.NodePlacement;
                }
            }

            set
            {
                base.NodePlacement = value;
            }
        }

        /// <summary>
        /// Created once per instance and never replaced; the property hands out this same
        /// container.
        /// </summary>
        private IwFaceGraphicsCacheContainer m_faceGraphicsCacheContainer = new IwFaceGraphicsCacheContainer();
        [Browsable(false)]
        public IwFaceGraphicsCacheContainer FaceGraphicsCacheContainer
        {
            get { return m_faceGraphicsCacheContainer; }
        }

        public bool ShowKnots
        {
            get { return m_showKnots; }
            set
            {
                // Comparing first skips the invalidation and the repaint of every view when the
                // value does not change.
                if (value != m_showKnots)
                {
                    m_showKnots = value;
                    // Marking the knot mesh invalid makes the next UpdateMeshes call rebuild it;
                    // the repaint then shows the result.
                    this.Invalidate(ValidationTypes.KnotMesh);
                    Global.RepaintAllViews();
                }
            }
        }

        public bool ShowControlPoints
        {
            get { return m_showControlPoints; }
            set 
            {
                if (value != m_showControlPoints)
                {
                    m_showControlPoints = value;
                    // Same pattern as ShowKnots, for the control-point mesh.
                    this.Invalidate(ValidationTypes.ControlPoints);
                    Global.RepaintAllViews();
                }
            }
        }
      
        /// <summary>
        /// Chains to the owner constructor with a null owner, so only the defaults are set and no
        /// executive or view manager is created here.
        /// </summary>
        public VPGASketchObject() : this(null)
        {
        }

        /// <summary>
        /// Constructor. An owner node is a required argument.
        /// </summary>
        /// <param name="owner"></param>
        public VPGASketchObject(Node owner)
            : base(owner)
        {
            // Defaults: 25 degrees, chord height as 0.0001 percent of the box diagonal, and a 0
            // percent edge-length limit.
            m_angleToleranceDeg = 25.0;
            m_chordHeightPercent = 0.0001;
            m_maxEdgeLengthPercent = 0.0;

            // Curve-display defaults: a simple curve, 5 by 5 hatch lines, hatch spacing of 5
            // percent and curve tolerances of 5 degrees and 0.01 percent.
            m_surfaceInfoDisplayType = CurveDisplayType.SimpleCurve;
            m_UHatchLines = 5;
            m_VHatchLines = 5;
            m_hatchDistance = 5.0;
            m_curveAngleToleranceDeg = 5.0;
            m_curveChordHeightPercent = 0.01;

        }

        /// <summary>
        /// Copy Constructor.
        /// </summary>
        /// <param name="source"></param>
        public VPGASketchObject(VPGASketchObject source, CopyConstructorFlags flags)
            : base(source, flags)
        {
            // Assigning Sketch writes through Executive, so this line needs the base copy
            // constructor to have set AbsExecutive to a SketchExecutive; a source without a sketch
            // leaves the executive's sketch as it is.
            if (source.Sketch != null)
            {
                this.Sketch = new IwSketch(source.Sketch);
            }

            // Only these nine settings are copied; the show flags, the normals flag and the
            // normals-per-span count keep the values set by field initializers.
            this.m_angleToleranceDeg = source.m_angleToleranceDeg;
            this.m_chordHeightPercent = source.m_chordHeightPercent;
            this.m_maxEdgeLengthPercent = source.m_maxEdgeLengthPercent;
            this.m_surfaceInfoDisplayType = source.m_surfaceInfoDisplayType;
            this.m_UHatchLines = source.m_UHatchLines;
            this.m_VHatchLines = source.m_VHatchLines;
            this.m_hatchDistance = source.m_hatchDistance;
            this.m_curveAngleToleranceDeg = source.m_curveAngleToleranceDeg;
            this.m_curveChordHeightPercent = source.m_curveChordHeightPercent;
            
            // The box is copied last, straight onto the executive, so the ObjectOffset
            // reassignment in the LocalBoundingBox setter does not run.
            this.Executive.LocalBoundingBox = source.Executive.LocalBoundingBox;
        }

        /// <summary>
        /// Constructor. An owner node is a required argument.
        /// </summary>
        /// <param name="owner"></param>
        public VPGASketchObject(Node owner, IwSketch sketch)
            : this(owner)
        {
            // The same defaults the owner-only constructor has already set through this(owner).
            m_angleToleranceDeg = 25.0;
            m_chordHeightPercent = 0.0001;
            m_maxEdgeLengthPercent = 0.0;

            m_surfaceInfoDisplayType = CurveDisplayType.SimpleCurve;
            m_UHatchLines = 5;
            m_VHatchLines = 5;
            m_hatchDistance = 5.0;
            m_curveAngleToleranceDeg = 5.0;
            m_curveChordHeightPercent = 0.01;

            // Ids are generated before the executive wraps the sketch; selection, highlighting and
            // ConvertToPolyBrep all key on the edges' and vertices' UniqueId.
            sketch.IDMappersGenerateUniqueIDs();

            // The executive must exist before the Sketch read at the end of this constructor,
            // since Sketch is read from Executive.Sketch.
            this.AbsExecutive = new SketchExecutive(this, sketch);

            this.ModelViewManager = new SketchModelViewManager(this);

            // The updater can only be attached after the manager exists; UpdateMeshes calls
            // CreateMesh and DeleteMesh through it.
            this.ModelViewManager.PlatformUpdater = new VPGASketchMeshUpdater(this);

            // The initial box comes from the sketch's own geometry and is written to the executive
            // directly, bypassing the offset step in LocalBoundingBox.
            IwExtent3d brepBBox = new IwExtent3d();
            Sketch.CalculateBoundingBox(ref brepBBox, true);
            this.Executive.LocalBoundingBox = brepBBox;
        }

        /// <summary>
        /// Same steps as the previous constructor, and it also sets Name before the executive is
        /// built.
        /// </summary>
        public VPGASketchObject(Node owner, IwSketch sketch, string name): this(owner)
        {
            m_angleToleranceDeg = 25.0;
            m_chordHeightPercent = 0.0001;
            m_maxEdgeLengthPercent = 0.0;

            m_surfaceInfoDisplayType = CurveDisplayType.SimpleCurve;
            m_UHatchLines = 5;
            m_VHatchLines = 5;
            m_hatchDistance = 5.0;
            m_curveAngleToleranceDeg = 5.0;
            m_curveChordHeightPercent = 0.01;

            this.Name = name;

            sketch.IDMappersGenerateUniqueIDs();

            this.AbsExecutive = new SketchExecutive(this, sketch);

            this.ModelViewManager = new SketchModelViewManager(this);

            this.ModelViewManager.PlatformUpdater = new VPGASketchMeshUpdater(this);

            IwExtent3d brepBBox = new IwExtent3d();
            Sketch.CalculateBoundingBox(ref brepBBox, true);
            this.Executive.LocalBoundingBox = brepBBox;
        }

        /// <summary>
        /// Converts the percent tolerances to absolute lengths using the bounding-box diagonal,
        /// builds a polygon brep, adds wire edges on its laminas and registers the result as a
        /// subdivision object in the open context. For example, a 200-unit diagonal with
        /// chordHeightPercent 0.0001 gives a chord height of 0.0002, and maxEdgeLeng 2 gives 4
        /// units; angleTolDeg is passed through unchanged.
        /// </summary>
        public VPGASubDObject ConvertAndAddSubdObject(double chordHeightPercent, double angleTolDeg, double maxEdgeLeng)
        {
            double sketchSizeTimesHeightPercent;
            double size = this.LocalBoundingBox.GetSize().Length();
            sketchSizeTimesHeightPercent = size * chordHeightPercent / 100.0;
            IwPolyBrep polyElement;
            this.ConvertToPolyBrep(sketchSizeTimesHeightPercent, angleTolDeg, maxEdgeLeng * size / 100.0, out polyElement);

            // Laminas are surfaces with free edges; wire edges are added on them before the brep
            // is handed to the context.
            polyElement.CreateWireEdgesOnLaminas();

            // This object will manage it's own memory once it is added below.
            VPGASubDObject subDObject = Global.OpenContext.AddSubDObjectFromPolyBrep(polyElement, true, false);
            return subDObject;
        }
        /// <summary>
        /// For each sketch edge that has a derivative surface, it samples the edge's curve and
        /// builds one quad per pair of neighbouring samples. Each quad spans the surface's full v
        /// range at the two sample parameters. All quads go into one shell, which is sewn at the
        /// end. Edges without such a surface add nothing.
        /// </summary>
        public void ConvertToPolyBrep(double chordHeight, double angleTol, double maxEdgeLeng, out IwPolyBrep result)
        {
            IwTArray<IwSketchEdge> edgeArray = new IwTArray<IwSketchEdge>();
            // Collects the sketch's edges into edgeArray; the flag passed here is also used by
            // Pick.
            Executive.Sketch.GetEdges(edgeArray, false);

            // Get the problem space minimum effective zero.
            IwExtent3d modelBoundingBox = new IwExtent3d();
            Executive.Sketch.CalculateBoundingBox(ref modelBoundingBox, false);
            // Sets a merge tolerance that grows with model size: the library's square-root
            // effective zero times one tenth of the box diagonal.
            double minimumEffectiveZero = IwMath.EffectiveZeroSquareRoot * modelBoundingBox.GetSize().Length() / 10.0;

            // Create the new PolyBrep object to represent this SketchBrep.
            result = new IwPolyBrep(minimumEffectiveZero);

            // Null until the first quad is built; passing null lets that first call create the
            // shell, and later quads are added to the shell stored below.
            IwPolyShell polyShell = null;

            // Add every laminar surface of each face to the result.
            foreach (IwSketchEdge edge in edgeArray)
            {
                IwCurve curve = edge.GetCurve();
                BrepConstraintAttribute brepConstraint = new BrepConstraintAttribute(ConstraintType.CURVE, OneOffConstraintType.NONE);
                brepConstraint.CurveEdgeID = edge.UniqueId;

                IwTArray<double> tessellation = new IwTArray<double>();
                // Fills the array with parameter values on the curve's natural interval, spaced
                // according to the chord-height and angle tolerances.
                curve.Tessellate(curve.NaturalInterval, chordHeight, angleTol, 2, tessellation);

                IwSurface surface = edge.DerivativeSurface;

                // Edges whose DerivativeSurface is null are skipped entirely.
                if (surface != null)
                {
                    IwExtent2d surfaceUVExtent = surface.GetNaturalUVDomain();

                    // n samples give n-1 quads; fewer than two samples give none.
                    for (int index = 1; index < tessellation.Size; index++)
                    {
                        double u1 = tessellation[index - 1];
                        double u2 = tessellation[index];

                        // Starts from the domain corners, keeps their v values and overwrites u
                        // with curve parameters. The curve parameter is used as the surface's u
                        // coordinate. With samples 0 and 0.5 and a v range of 0 to 2, the corners
                        // are (0,0), (0.5,0), (0.5,2) and (0,2).
                        IwVector2d iterSPoint = surfaceUVExtent.Min;

                        IwVector2d iterEPoint = surfaceUVExtent.Max;

                        iterSPoint.x = u1;

                        IwVector3d sPoint;
                        surface.EvaluatePoint(iterSPoint, out sPoint);

                        iterSPoint.x = u2;
                        IwVector3d ePoint;
                        surface.EvaluatePoint(iterSPoint, out ePoint);

                        iterEPoint.x = u2;
                        IwVector3d ePoint2;
                        surface.EvaluatePoint(iterEPoint, out ePoint2);

                        iterEPoint.x = u1;
                        IwVector3d sPoint2;
                        surface.EvaluatePoint(iterEPoint, out sPoint2);

                        // Make the vertex at this location, required for making the polyface.
                        IwPolyVertex v1, v2, v3, v4;
                        // Corners are evaluated in order: start at min v, end at min v, end at max
                        // v, start at max v. That order gives the quad a consistent winding around
                        // its boundary.
                        result.MakeStandalonePolyVertex(sPoint, minimumEffectiveZero, out v1);
                        result.MakeStandalonePolyVertex(ePoint, minimumEffectiveZero, out v2);
                        result.MakeStandalonePolyVertex(ePoint2, minimumEffectiveZero, out v3);
                        result.MakeStandalonePolyVertex(sPoint2, minimumEffectiveZero, out v4);

                        // Make the polyface from the four vertices.
                        IwPolyEdge edge1, edge2, edge3, edge4;
                        result.CreateQuadPolyFromVertices(polyShell, v1, v2, v3, v4, out edge1, out edge2, out edge3, out edge4);

                        // After making the first face, reference this PolyShell.
                        if (polyShell == null)
                        {
                            // Taken from the first quad's face so that every later quad joins the
                            // same shell.
                            polyShell = edge1.PolyFace.GetPolyShell();
                        }
                    }
                }
            }

            // Sew the new PolyBrep object.
            {
                int face0Cnt;
                int face1Cnt;
                // Sewing with the same tolerance joins the separately made quads along coincident
                // edges; the two face counts it returns are not used.
                result.Sew(minimumEffectiveZero, true, false, false, out face0Cnt, out face1Cnt);
            }
        }

        public void Draw(int lMode)
        {
            IwSketch drawLines = Executive.Sketch;
            if (drawLines == null)
            {
                return;
            }
        }
        public override string ToString()
        {
            // Produces text like "Sketch: 42 Profile" from the unique id and the name.
            return "Sketch: " + UniqueId + " " + Name;
        }

        public void PrintWindowStatus()
        {
        }
        
        /// <summary>
        /// Recomputes the box only when it is marked invalid and dynamic mode is off. During
        /// dynamic mode the flag stays invalid, so the box is recomputed on the first evaluation
        /// after that mode ends. The base evaluation runs every time.
        /// </summary>
        public override void Evaluate()
        {
            if (!IsValid(ValidationTypes.BoundingBox))
            {
                if (!Global.DynamicModeActive)
                {
                    IwExtent3d boundingBox = new IwExtent3d(true);
                    this.Executive.Sketch.CalculateBoundingBox(ref boundingBox, false);
                    // Goes through the LocalBoundingBox setter, so the object offset is reapplied,
                    // unlike the direct executive writes in the constructors and UpdateMeshes.
                    this.LocalBoundingBox = boundingBox;

                    Validate(ValidationTypes.BoundingBox);
                }
            }

            base.Evaluate();
        }

        public override void LoadSubObjectContextMenu(double x, double y)
        {
            // The hover menu appears only when the platform setting enables it; otherwise the call
            // does nothing.
            if (Global.PlatformSettings.DisplayHoverContextMenu)
            {
                GlobalFramework.UICallback.LoadSubObjectContextMenu(this, x, y);
            }
        }

        #region Mesh Update Code

        /// <summary>
        /// Rebuilds only meshes whose validation flag is cleared, each through the mesh updater,
        /// and then refreshes selection and highlight attributes. Setters clear the flags, and this
        /// method sets them again once a mesh is built or deleted.
        /// </summary>
        public override void UpdateMeshes()
        {
            // Shaded Mesh
            if (!IsValid(ValidationTypes.ShadedMesh))
            {
                // The curves-and-points mesh is rebuilt and the box is refreshed from the sketch,
                // both triggered by the ShadedMesh flag.
                this.ModelViewManager.PlatformUpdater.CreateMesh(this.ModelViewManager.m_hSketchCurvesAndPointsMesh, this.Sketch);
                IwExtent3d boundingBox = new IwExtent3d();
                this.Sketch.CalculateBoundingBox(ref boundingBox, false);
                this.Executive.LocalBoundingBox = boundingBox;
                Validate(ValidationTypes.ShadedMesh);

            }

            // Hatch Mesh
            if (!IsValid(ValidationTypes.HatchMesh))
            {
                // Cross-hatch, distance-hatch and knot modes create the hatch mesh, while NoCurve
                // and EdgesOnly delete it. Any other mode matches neither branch, so HatchMesh
                // stays invalid and this block runs again on the next call.
                if (this.SurfaceInfoDisplay == SurfaceInfoDisplayType.SurfaceCrossHatch
                 || this.SurfaceInfoDisplay == SurfaceInfoDisplayType.SurfaceDistanceHatch
                 || this.SurfaceInfoDisplay == SurfaceInfoDisplayType.SurfaceKnots)
                {
                    this.ModelViewManager.PlatformUpdater.CreateMesh(this.ModelViewManager.m_hCrosshatchMesh, this.Sketch);

                    Validate(ValidationTypes.HatchMesh);
                }

                if (this.SurfaceInfoDisplay == SurfaceInfoDisplayType.NoCurve
                    || this.SurfaceInfoDisplay == SurfaceInfoDisplayType.EdgesOnly)
                {
                    this.ModelViewManager.PlatformUpdater.DeleteMesh(this.ModelViewManager.m_hCrosshatchMesh);

                    Validate(ValidationTypes.HatchMesh);
                }
            }

            // Curvature Mesh
            if (!IsValid(ValidationTypes.CurvatureMesh))
            {
                // The curvature mesh is built for Curvature mode or while normals are shown.
                // SimpleCurve or NoCurve deletes it and marks it valid.
                if (m_surfaceInfoDisplayType == CurveDisplayType.Curvature
                     || m_displayNormals == true)
                {
                    this.ModelViewManager.PlatformUpdater.CreateMesh(this.ModelViewManager.m_hCurvatureMesh, this.Sketch);
                }
                else if (m_surfaceInfoDisplayType == CurveDisplayType.SimpleCurve
                     || m_surfaceInfoDisplayType == CurveDisplayType.NoCurve)
                {
                    this.ModelViewManager.PlatformUpdater.DeleteMesh(this.ModelViewManager.m_hCurvatureMesh);
                    Validate(ValidationTypes.CurvatureMesh);
                }
            }

            // Control Point Mesh
            if (!IsValid(ValidationTypes.ControlPoints))
            {
                // Rebuilt whenever invalid, for example after ShowControlPoints changes; the
                // flag's value itself is not checked here.
                this.ModelViewManager.PlatformUpdater.CreateMesh(this.ModelViewManager.m_hPolygonControlMesh, this.Sketch);

                Validate(ValidationTypes.ControlPoints);
            }

            // Knot Mesh
            if (!IsValid(ValidationTypes.KnotMesh))
            {
                this.ModelViewManager.PlatformUpdater.CreateMesh(this.ModelViewManager.m_hKnotMesh, this.Sketch);

                Validate(ValidationTypes.KnotMesh);
            }
            // Runs on every call, even when no mesh was rebuilt, so selection and hover changes
            // still reach the graphics caches.
            SetAllMeshesAttributes();
        }
        #endregion

        #region Drawing Code
        /// <summary>
        /// Converts the percent settings into lengths for DisplayParameters using the box diagonal.
        /// A 200-unit diagonal with HatchDistance 5 gives 10, and CurveChordHeightPercent 0.01
        /// gives 0.02; the angle and hatch-line counts are copied as they are.
        /// </summary>
        public override void Draw()
        {
            if (Executive.Sketch == null)
            {
                return;
            }
            DisplayParameters displayParameters = new DisplayParameters();
            displayParameters.m_eCurveDisplay = SurfaceInfoDisplay;
            double brepSize = this.LocalBoundingBox.GetSize().Length();
            displayParameters.m_dHatchDistance = HatchDistance * brepSize / 100.0;
            displayParameters.m_lUHatchLines = UHatchLines;
            displayParameters.m_lVHatchLines = VHatchLines;
            displayParameters.m_dCurveChordHeight = CurveChordHeightPercent * brepSize / 100;
            displayParameters.m_dCurveAngleTolDeg = CurveAngleToleranceDeg;
        }
        #endregion

        /// <summary>
        /// SelectionOff clears the property grid and the editing object, so it must run first. The
        /// command mode is pushed next, and then this object is set as both the grid object and the
        /// editing object.
        /// </summary>
        public override void Edit()
        {
            SelectionOff();
            VPGACommandModeDistributor commandMode = new VPGACommandModeDistributor(this);
            Global.CommandModeController.PushCommandMode(commandMode);
            GlobalFramework.UICallback.SetPropertyGridObject(this, null, false);
            GlobalFramework.UICallback.SetEditingObject(this, false);
        }

        [Browsable(false)]
        public IwSketch Sketch
        {
            // The sketch is stored on the executive; with no executive, both get and set throw.
            get { return Executive.Sketch; }
            set { Executive.Sketch = value; }
        }

        #region Properties

      
        /// <summary>
        /// A toggle value for display this sketch's graphics.
        /// </summary>
        bool meshDisplayOn = true;
        /// <summary>
        /// Unlike the other settings, changing this neither raises a notification nor invalidates a
        /// mesh.
        /// </summary>
        [Category("Tessellation"),
        Param(Title = "Mesh Display On"),
        Description("Mesh Display On or Off")]
        public bool MeshDisplayOn
        {
            get 
            {
                return meshDisplayOn;
            }
            set
            {
                meshDisplayOn = value;
            }
        }

        /// <summary>
        /// The Min and Max values in Param are metadata for the editor; the setter stores any
        /// value, notifies, and marks the shaded mesh for rebuilding.
        /// </summary>
        [Category("Tessellation"),
        Param(Title = "Angle Tolerance", Min = 0.0, Max = 360.0),
        Description("Angle Tolerance - Range 0.0 to 360.0")]
        public double AngleToleranceDeg
        {
            get { return m_angleToleranceDeg; }
            set
            {
                m_angleToleranceDeg = value;
                NotifyPropertyChanged("AngleToleranceDeg");
                Invalidate(ValidationTypes.ShadedMesh);
            }
        }

        [Category("Tessellation"),
        Param(Title = "Chord Height", Min = 0.0, Max = 100.0),
        Description("Chord Height Tolerance - Range 0.0 to 100.0")]
        public double ChordHeightPercent
        {
            get { return m_chordHeightPercent; }
            set
            {
                m_chordHeightPercent = value;
                NotifyPropertyChanged("ChordHeightPercent");
                Invalidate(ValidationTypes.ShadedMesh);
            }
        }

        [Category("Tessellation"),
        Param(Title = "Max Edge Length", Min = 0.0, Max = 100.0),
        Description("Maximum Edge Length Percentage - Range 0.0 to 100.0")]
        public double MaxEdgeLengthPercent
        {
            get { return m_maxEdgeLengthPercent; }
            set
            {
                m_maxEdgeLengthPercent = value;
                NotifyPropertyChanged("MaxEdgeLengthPercent");
                Invalidate(ValidationTypes.ShadedMesh);
            }
        }

        [Category("Curve Display"),
        Param(Title = "Display Type"),
        Description("Type of Curve Display")]
        public SurfaceInfoDisplayType SurfaceInfoDisplay
        {
            get { return m_surfaceInfoDisplayType; }
            set
            {
                // Switching into or out of NoCurve also invalidates the shaded mesh; any other
                // change invalidates only the hatch and curvature meshes below.
                if (m_surfaceInfoDisplayType != CurveDisplayType.NoCurve && value == CurveDisplayType.NoCurve)
                {
                    Invalidate(ValidationTypes.ShadedMesh);
                }
                if (m_surfaceInfoDisplayType == CurveDisplayType.NoCurve && value != CurveDisplayType.NoCurve)
                {
                    Invalidate(ValidationTypes.ShadedMesh);
                }
                m_surfaceInfoDisplayType = value;
                NotifyPropertyChanged("SurfaceInfoDisplayType");
                Invalidate(ValidationTypes.HatchMesh);
                Invalidate(ValidationTypes.CurvatureMesh);

                // Once on, normals stay on for Curvature or NormalsOnly; when off, only Curvature
                // turns them on. Going to Curvature gives true, then NormalsOnly keeps true, then
                // SimpleCurve gives false, and after that NormalsOnly stays false.
                if (m_displayNormals == true)
                {
                    m_displayNormals = (m_surfaceInfoDisplayType == CurveDisplayType.Curvature || m_surfaceInfoDisplayType == CurveDisplayType.NormalsOnly);
                }
                else
                {
                    m_displayNormals = (m_surfaceInfoDisplayType == CurveDisplayType.Curvature);
                }
            }
        }

        [Category("Curve Display"),
        Description("Number of Surface Cross Hatch Lines in U Direction - Range 0.0 to 100.0")]
        public int UHatchLines
        {
            get { return m_UHatchLines; }
            set
            {
                // No range check: the stored count goes to DisplayParameters as it is.
                m_UHatchLines = value;
                NotifyPropertyChanged("UHatchLines");
                Invalidate(ValidationTypes.HatchMesh);
            }
        }

        [Category("Curve Display"),
        Description("Number of Surface Cross Hatch Lines in V Direction - Range 0.0 to 100.0")]
        public int VHatchLines
        {
            get { return m_VHatchLines; }
            set
            {
                m_VHatchLines = value;
                NotifyPropertyChanged("VHatchLines");
                Invalidate(ValidationTypes.HatchMesh);
            }
        }

        [Category("Curve Display"),
        Description("Distance Between Hatch Lines for Distance Hatching - Range 0.0% to 100.0% of Brep Size")]
        public double HatchDistance
        {
            get { return m_hatchDistance; }
            set
            {
                // Interpreted as a percentage of the box diagonal when Draw builds its parameters.
                m_hatchDistance = value;
                NotifyPropertyChanged("HatchDistance");
                Invalidate(ValidationTypes.HatchMesh);
            }
        }

        [Category("Curve Display"),
        Description("Angle Tolerance For Curve Display - Range 0.0 to 360.0 Degrees")]
        public double CurveAngleToleranceDeg
        {
            get { return m_curveAngleToleranceDeg; }
            set
            {
                // Both curve tolerances invalidate the hatch mesh, not the curvature mesh.
                m_curveAngleToleranceDeg = value;
                NotifyPropertyChanged("CurveAngleToleranceDeg");
                Invalidate(ValidationTypes.HatchMesh);
            }
        }

        [Category("Curve Display"),
        Description("Curve Chord Height Percent Tolerance For Curve Display - Range 0.0% to 100.0% Percent")]
        public double CurveChordHeightPercent
        {
            get { return m_curveChordHeightPercent; }
            set
            {
                m_curveChordHeightPercent = value;
                NotifyPropertyChanged("CurveChordHeightPercent");
                Invalidate(ValidationTypes.HatchMesh);
            }
        }

        [Category("Curve Display"),
        Description("Number of normals to evaluate between each knot.")]
        public int NormalsPerSpan 
        {
            get { return m_normalsBetweenKnots; }
            set
            {
                // Zero or negative values are ignored, but the notification and the curvature
                // invalidation still happen.
                if (value > 0)
                {
                    m_normalsBetweenKnots = value;
                }
                NotifyPropertyChanged("NormalsPerSpan");
                Invalidate(ValidationTypes.CurvatureMesh);
            }
        }
        #endregion Properties

        #region Menu Methods
        public override void SelectionOff()
        {
            // The property grid is cleared first, then the base deselects. The attributes are
            // refreshed so the selection tint drops before the repaint, and the editing object is
            // cleared last.
            GlobalFramework.UICallback.SetPropertyGridObject(null, null, false);
            base.SelectionOff();
            this.SetAllMeshesAttributes();
            Global.RepaintAllViews();

            GlobalFramework.UICallback.SetEditingObject(null, false);
        }
        #endregion


        public override void InitializeComponent()
        {
            base.InitializeComponent();
            this.ModelViewManager.PlatformUpdater = new VPGASketchMeshUpdater(this);
        }

        /// <summary>
        /// This method gather the edge screen mesh and attributes from the
        /// host and sets up the data into the graphics data cache.
        /// </summary>
        /// <param name="meshID"></param>
        public override void SetScreenSpaceEdgeMeshAttributes(PlatformMeshId meshID)
        {
            // Could have references and indices for each mesh screen and shaded. to easily have
            // seperate pointers as well as single pointers for rendering code to use the meta gcm's.
            MeshCollection meshCollectionHost = new MeshCollection();
            // A mesh id with no registered collection leaves the attributes untouched.
            if (!this.MeshContainers.TryGetValue(meshID, out meshCollectionHost))
            {
                return;
            }

            // Collections without a screen-space edge cache are skipped.
            AbsScreenSpaceEdgeGCM gcmEdge = meshCollectionHost.ScreenMeshEdgeGCM;
            if (gcmEdge == null)
            {
                return;
            }

            // Edge ids are gathered only when the current selection is an edge selection;
            // otherwise null is passed as the selected set.
            SketchEdgeSelection edgeSelections = this.AbsExecutive.CurrentSelection as SketchEdgeSelection;
           
            HashSet<int> selEdges = null;
            if (edgeSelections != null)
            {
                selEdges = new HashSet<int>(edgeSelections.GetSelectedIds());
            }

            // Highlight ids come from sketch edges under the cursor, separate from the selected
            // ids.
            HashSet<int> hilightedEdgeSubObjects = this.GetSubObjectIdsUnderCursor(typeof(IwSketchEdge));

            bool isSelected = false;
            // The flags are independent. Selected means selected and not the object being edited,
            // picked means under the mouse while not selected, and edit means it is the edit
            // object. So a selected object being edited is neither selected nor picked.
            if (Global.OpenContext.ObjectExec.IsSelected(UniqueId) && this != Global.OpenContext.GraphicObjContainer.EditObject)
            {
                isSelected = true;
            }

            bool isPicked = false;
            if (Global.ObjectUnderMouse == this && !Global.OpenContext.ObjectExec.IsSelected(Global.ObjectUnderMouse.UniqueId))
            {
                isPicked = true;
            }

            bool isEdit = false;
            if (Global.OpenContext.GraphicObjContainer.EditObject == this)
            {
                isEdit = true;
            }

            gcmEdge.SetAttributes(this.Sketch, selEdges, hilightedEdgeSubObjects, isSelected, isPicked, isEdit);
        }

        public override void SetScreenSpaceVertexMeshAttributes(PlatformMeshId meshID)
        {
            // Could have references and indices for each mesh screen and shaded. to easily have
            // seperate pointers as well as single pointers for rendering code to use the meta gcm's.
            MeshCollection meshCollectionHost = new MeshCollection();
            if (!this.MeshContainers.TryGetValue(meshID, out meshCollectionHost))
            {
                return;
            }

            AbsScreenSpacePointGCM gcmVertex = meshCollectionHost.ScreenMeshPointGCM;
            if (gcmVertex == null)
            {
                return;
            }

            // Vertex highlights are gathered for sketch vertices under the cursor.
            HashSet<int> hilightedVertexSubObjects = this.GetSubObjectIdsUnderCursor(typeof(IwSketchVertex));
            
            AbstractSketchSelection vertSelections = this.AbsExecutive.CurrentSelection as AbstractSketchSelection;

            HashSet<int> selVerts = null;
            // Only a vertex selection provides selected vertex ids, so an edge selection leaves
            // selVerts null.
            if (vertSelections is SketchVertexSelection)
            {
                selVerts = new HashSet<int>(vertSelections.GetSelectedIds());
            }
          
            gcmVertex.SetAttributes(this.Sketch, selVerts, hilightedVertexSubObjects);
        }

        /// <summary>
        /// Pushes the face selection, the selected and picked flags and the hovered face ids into a
        /// mesh's shaded cache. The edit flag is passed as false.
        /// </summary>
        public virtual void SetShadedMeshAttributes(PlatformMeshId meshID)
        {
            MeshCollection meshCollectionHost;
            if (!this.MeshContainers.TryGetValue(meshID, out meshCollectionHost))
            {
                return;
            }
            if (meshCollectionHost.ShadedMeshGCM == null)
            {
                return;
            }
            bool isSelected = false;
            bool isPicked = false;

            AbstractTopologySelection sel = this.AbsExecutive.CurrentSelection;
            // Null unless the current selection is a face selection; the cache receives it as it
            // is.
            FaceSelection faceSelection = sel as FaceSelection;

            if (Global.OpenContext.ObjectExec.IsSelected(UniqueId) && this != Global.OpenContext.GraphicObjContainer.EditObject)
            {
                isSelected = true;
            }

            IwTArray<IIdentifiable> hilightedFaceSubObjects = GetSubObjectsUnderCursor(typeof(IwFace));
            IwTArray<int> hilightedFaceIds = null;
            // With nothing under the cursor, the list may be null, and null is then passed instead
            // of an empty id list.
            if (hilightedFaceSubObjects != null)
            {
                hilightedFaceIds = new IwTArray<int>();
                int hilightedListSize = hilightedFaceSubObjects.Size;
                IIdentifiable[] localIIdentifiables = hilightedFaceSubObjects.GetDataArray();
                for (int i = 0; i < hilightedListSize; i++)
                {
                    hilightedFaceIds.Add(localIIdentifiables[i].UniqueId);
                }
            }

            // Picked means hovered and not already selected, as in the edge attributes.
            if (Global.ObjectUnderMouse == this)
            {
                if (!Global.OpenContext.ObjectExec.IsSelected(Global.ObjectUnderMouse.UniqueId))
                {
                    isPicked = true;
                }
            }

            bool isEdit = false;
            meshCollectionHost.ShadedMeshGCM.SetAttributes(null, faceSelection, isSelected, hilightedFaceIds, isPicked, isEdit, null, null);
        }

        /// <summary>
        /// Refreshes edge, vertex and shaded attributes for two meshes: curves-and-points and
        /// crosshatch. The curvature, control-point and knot meshes are not touched here.
        /// </summary>
        public override void SetAllMeshesAttributes(bool staticMeshModified = true)
        {
            SketchModelViewManager modelViewManager = this.ModelViewManager;
            // Returns when the manager is not a SketchModelViewManager.
            if (modelViewManager == null)
            {
                return;
            }

            SetScreenSpaceEdgeMeshAttributes(modelViewManager.m_hSketchCurvesAndPointsMesh);
            SetScreenSpaceVertexMeshAttributes(modelViewManager.m_hSketchCurvesAndPointsMesh);
            SetShadedMeshAttributes(modelViewManager.m_hSketchCurvesAndPointsMesh);
         

            SetScreenSpaceEdgeMeshAttributes(modelViewManager.m_hCrosshatchMesh);
            SetScreenSpaceVertexMeshAttributes(modelViewManager.m_hCrosshatchMesh);
            SetShadedMeshAttributes(modelViewManager.m_hCrosshatchMesh);
        }

        
        #region User interfaces for picking
        /// <summary>
        /// Performs a pick on an object at the given mouse position, picking all
        /// sub-object types on the non-mirrored object.
        /// </summary>
        /// <param name="screenX"></param>
        /// <param name="screenY"></param>
        /// <returns></returns>
        public override bool Pick(int screenX, int screenY, GraphicObject objectToHilight = null)
        {
            try
            {
                // The graphic cache is brought up to date before the ray test. The filtered
                // overload is then called without mirroring, and it sets and resets the world
                // transform itself.
                this.UpdateGraphicCache();
                Global.SetCurrentWorldTransform(this.WorldTransformMatrix);
                if (objectToHilight == null)
                {
                    objectToHilight = this;
                }

                return this.Pick(IwSubObjectFilterType.All, screenX, screenY, false);
            }
            finally
            {
                // The finally block resets the transform even when the pick throws.
                Global.ReSetCurrentWorldTransform();
            }
        }

        /// <summary>
        /// Generalized pick method that provides a pick to allow picking of desired screen planes 
        /// with an additional query on whether to pick mirrored or non-mirrored 
        /// objects.
        /// </summary>
        /// <param name="subObjFilter">Picks sub-entity based on the filter</param>
        /// <param name="x">Screen x coordinate</param>
        /// <param name="y">Screen y coordinate</param>
        /// <param name="pickMirror">Flag whether to pick mirrored or non-mirrored screen plane</param>
        /// <returns>Returns true for success in picking a screen plane</returns>
        public override bool Pick(IwSubObjectFilterType subObjFilter, int x, int y, bool pickMirror)
        {

            try
            {
                // The mirrored pick uses the mirror transform, so rays are built in that space.
                if (pickMirror)
                {
                    Global.SetCurrentWorldTransform(this.MirrorTransform);
                }
                else
                {
                    Global.SetCurrentWorldTransform(this.WorldTransformMatrix);
                }

                IwVector3d p1, p2;
                // Two rays are built, through the pixel and its diagonal neighbour, to measure one
                // pixel in world units.
                Global.ActiveViewport.CreateWorldSpaceRay64(x, y, out p1, out p2);

                IwVector3d p5, p6;
                Global.ActiveViewport.CreateWorldSpaceRay64(x + 1, y + 1, out p5, out p6);
                double tolerance = 0.0;

                // In perspective the assertion path runs and tolerance stays 0.0.
                if (Global.ActiveViewport.Camera.IsPerspectiveProjection)
                {
                    IwAssert.Fails();
                }
                else
                {
                    // The distance between the two ray origins is about one pixel times √2, so
                    // dividing by 1.414 gives one pixel's width. With origins 0.0283 apart and a
                    // snap size of 5 pixels, the tolerance is about 0.1.
                    tolerance = Global.SnapSizePixels * p1.DistanceBetween(p5) / 1.414;
                }

                if (!p2.IsUnitizedVector())
                {
                    p2.Unitize();
                }
                IwExtent3d worldExtent = this.Executive.WorldSpaceBoundingBox;
                // The box grows by the tolerance so geometry within snap distance of its boundary
                // can still be hit; a ray that misses the grown box returns false before any
                // vertex or edge is tested.
                worldExtent.ExpandAbsolute(tolerance);

                double dFirst, dSecond;
                int iSolutions;
                worldExtent.IntersectLine(p1, p2, out iSolutions, out dFirst, out dSecond);

                if (iSolutions == 0)
                {
                    return false;
                }

                bool result = false;

                IwSketch sketch = this.Executive.Sketch;
                // 32 is only the initial capacity; the arrays grow as GetEdges and GetVertices
                // fill them.
                IwTArray<IwSketchEdge> hEdges = new IwTArray<IwSketchEdge>(32);
                IwTArray<IwSketchVertex> hVertices = new IwTArray<IwSketchVertex>(32);
                sketch.GetEdges(hEdges, false);
                sketch.GetVertices(hVertices, false);


                // Sketch vertices
                for (int i = 0; i < hVertices.GetSize(); i++)
                {
                    IwSketchVertex vert = hVertices[i];
                    double distance;
                    IwGU.LinePointDistance(p1, p2, vert.GetPoint(), out distance);
                    if (distance < tolerance)
                    {
                        double distancetOnLine;

                        IwGU.LineClosestPoint(p1, p2, vert.GetPoint(), out distancetOnLine);
                        Global.AddSelectionHit(new SelectionHit(p1, p2, distancetOnLine, this, vert));
                        result = true;
                    }

                }

                // If we have not picked a vertex then pick sketch edge.
                // Sketch edges
                if (result == false)
                {
                    for (int i = 0; i < hEdges.GetSize(); i++)
                    {
                        // Find intersection on edge.
                        IwSketchEdge edge = hEdges[i];
                        IwCurve edgeCurve = edge.GetCurve();
                        if (edgeCurve != null)
                        {
                            IwSolutionArray solutions = new IwSolutionArray(4);
                            // Finds the points of minimum distance from the ray on the whole
                            // curve, within tolerance. Each solution adds a hit at the first value
                            // of its start parameter, and any solution makes the pick succeed.
                            edgeCurve.GlobalPointSolve(edgeCurve.NaturalInterval, IwSolverOperationType.CURVE_GLOBAL_POINT_MINIMUM
                                             , p1, tolerance, null, p2, IwSolutionRequestedType.IW_SOLUTION_REQ_NONE, solutions);

                            foreach (IwSolution solution in solutions)
                            {
                                result = true;
                                Global.AddSelectionHit(new SelectionHit(p1, p2, solution.m_vStart[0], this, edge));
                            }
                        }
                    }
                }
                return result;
            }
            finally
            {
                Global.ReSetCurrentWorldTransform();
            }

        }

        /// <summary>
        /// For each solution, a hit is recorded when its first object is an IwFace; other objects
        /// only write a console message. Any solution makes the result true, and the world
        /// transform is reset in finally.
        /// </summary>
        public bool PickBrep(int x, int y)
        {
            bool result = false;
            try
            {
                Global.SetCurrentWorldTransform(this.WorldTransformMatrix);
                IwVector3d rayOrigin, rayDir;
                Global.ActiveViewport.CreateWorldSpaceRay64(x, y, out rayOrigin, out rayDir);



                if (!rayDir.IsUnitizedVector())
                {
                    rayDir.Unitize();
                }
                IwSolutionArray solutions = new IwSolutionArray(5);
                IwVector3d[] rayDirs = new IwVector3d[1];
                rayDirs[0] = rayDir;
                foreach (IwSolution solution in solutions)
                {
                    double distance = solution.m_vStart.m_dSolutionValue;
                    IwFace face = solution.m_apObjects[0] as IwFace;

                    SelectionHit hit = new SelectionHit(rayOrigin, rayDir, distance, this, solution.m_apObjects[0]);


                    if (face != null)
                    {
                        Global.AddSelectionHit(hit);
                    }
                    else
                    {
                        Console.WriteLine("Picked something else than a face");
                    }
                    result = true;
                }
            }
            finally
            {
                Global.ReSetCurrentWorldTransform();
            }
            return result;
        }

        
        #endregion

    }
}
