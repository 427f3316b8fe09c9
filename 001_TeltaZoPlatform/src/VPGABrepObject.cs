using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using TeltaZo.IwGeometry;
using TeltaZo.Poly;
using TeltaZo.Power;
using TeltaZo.SubdivisionLibrary;

using GlobalFramework = TeltaZo.SubdivisionLibrary.GlobalFramework;

namespace TeltaZo.Platform
{
    /// <summary>
    /// This represents the Brep functionality of the VPGA.
    /// </summary>
    [Serializable]
    public class VPGABrepObject : AbstractGeomObject
    {
        /// <summary>
        /// Overridden to ensure we are getting the VPGA Brep's ModelViewManager, not
        /// the default.
        /// </summary>
        [Browsable(false)]
        public new BrepModelViewManager ModelViewManager
        {
            // The "as" cast yields null when the base manager is not a BrepModelViewManager, so
            // callers such as SetAllMeshesAttributes must check for null.
            get { return base.ModelViewManager as BrepModelViewManager; }
            set { base.ModelViewManager = value; }
        }

        /// <summary>Convenient getter for the executive.</summary>
        [Browsable(false)]
        public BrepExecutive BrepExec { get { return AbsExecutive as BrepExecutive; } }

        /// <summary>
        /// Overridden to set the LocalBoundingBox from the executive.
        /// </summary>
        [Browsable(false)]
        public override IwExtent3d LocalBoundingBox
        {
            // This is a hard cast, so it throws if the executive is not an IwObjectInWorld. The
            // box is stored on the executive, not on this object.
            get { return ((IwObjectInWorld)AbsExecutive).LocalBoundingBox; }
            set { ((IwObjectInWorld)AbsExecutive).LocalBoundingBox = value; }
        }

        /// <summary>
        /// Return the "FaceGraphicsCacheContainer" which corresponds to the "generated Face Graphics"
        /// </summary>
        /// <returns> The IwFaceGraphicsCacheContainer that contains the generated Face Graphics</returns>
        [Browsable(false)]
        public IwFaceGraphicsCacheContainer FaceGraphicsCacheContainer { get { return m_faceGraphicsCacheContainer; } }

        /// <summary>
        /// Indicates if the mesh needs a partial update.
        /// </summary>
        public bool m_bNeedsPartialUpdate;

        /// <summary>
        /// Indicates if the current mesh is up to date with the current polygon setting.
        /// </summary>
        public bool m_bMeshIsCurrent;

        /// <summary>
        /// Indicates if the underlying mesh is a subd style.
        /// </summary>
        public bool m_bSubDMesh;

        /// <summary>
        /// The previous tessellation performance indicator used to produce the mesh.
        /// </summary>
        public IwTessPerformanceType m_PreviousTessellationPerformance;

        /// <summary>
        /// The previous polygon output type indicator used to produce the mesh.
        /// </summary>
        public IwPolygonCreationType m_PreviousPolygonCreationType;

        /// <summary>
        /// The previous angle tolerance in degrees used to produce the mesh.
        /// </summary>
        public double m_PreviousAngleTolDeg;

        /// <summary>
        /// The previous chord height tolerance in absolute value used to produce the mesh.
        /// </summary>
        public double m_PreviousFaceChordAbsolute;

        /// <summary>
        /// The previous max edge length in absolute value used to produce the mesh.
        /// </summary>
        public double m_PreviousEdgeLengthAbsolute;

        /// <summary>
        /// Number of subd smoother passes.
        /// </summary>
        public int m_smoothingPasses;

        /// <summary>
        ///  Indicates if the quads from a Brep mesh should be polyfilled (power edged).
        /// </summary>
        public bool m_bPowerEdgeMesh;

        /// <summary>
        /// The container of the generated face graphics.
        /// </summary>
        IwFaceGraphicsCacheContainer m_faceGraphicsCacheContainer = new IwFaceGraphicsCacheContainer();

        /// <summary>
        /// Backing field for PolygonPreviewOn. It is read by UpdateMeshes to pick between building
        /// the polygon edge mesh and clearing the graphic cache.
        /// </summary>
        bool m_polygonPreviewOn;
        /// <summary>
        /// Overridden to set hide triangles when polygon preview is true.
        /// </summary>
        [Description("Polygon Preview On or Off")]
        [Category("Tessellation")]
        [ParamAttribute(Title = "Polygon Preview On")]
        public bool PolygonPreviewOn
        {
            get { return m_polygonPreviewOn; }

            // This setter neither notifies nor invalidates. UpdateMeshes acts on the new value
            // only when the curve info mesh is invalid or the main mesh was rebuilt in the same
            // pass.
            set
            {
                m_polygonPreviewOn = value;
                // Turning the preview on forces HideTriangles to true. Turning it off leaves
                // HideTriangles as it was, so the triangles stay hidden until HideTriangles is set
                // again.
                if(m_polygonPreviewOn)
                {
                    HideTriangles = true;
                }
            }
        }

        double m_angleToleranceDeg;
        /// <summary>
        /// Description of the angle tolerance.
        /// </summary>
        [Description("Angle Tolerance - Range 0.0 to 360.0")]
        [Category("Tessellation")]
        [ParamAttribute(Title = "Angle Tolerance", Min = 0, Max = 360)]
        public double AngleToleranceDeg
        {
            get { return m_angleToleranceDeg; }
            set
            {
                // Assigning the same value is ignored, which avoids a needless notification and a
                // full mesh rebuild. The same guard is used by the other tessellation setters
                // below.
                if(m_angleToleranceDeg != value)
                {
                    m_angleToleranceDeg = value;

                    NotifyPropertyChanged("AngleToleranceDeg");

                    // Any change to a tessellation tolerance makes the main shaded mesh stale, and
                    // UpdateMeshes rebuilds it on the next pass.
                    Invalidate(ValidationTypes.kMeshIsValid);
                }
            }
        }


        double m_chordHeightPercent;
        /// <summary>
        /// Description for the Chord Height Percent.
        /// </summary>
        [Category("Tessellation")]
        [Description("Chord Height Tolerance - Range 0.0 to 100.0")]
        [ParamAttribute(Title = "Chord Height", Min = 0, Max = 100)]
        public double ChordHeightPercent
        {
            get { return m_chordHeightPercent; }
            set
            {
                if(value != m_chordHeightPercent)
                {
                    m_chordHeightPercent = value;

                    NotifyPropertyChanged("ChordHeightPercent");

                    Invalidate(ValidationTypes.kMeshIsValid);
                }
            }
        }


        double m_maxEdgeLengthPercent;
        /// <summary>
        /// Descrption for the max edge length.
        /// </summary>
        [Description("Maximum Edge Length Percentage - Range 0.0 to 100.0")]
        [Category("Tessellation")]
        [ParamAttribute(Title = "Max Edge Length", Min = 0, Max = 100)]
        public double MaxEdgeLengthPercent
        {
            get { return m_maxEdgeLengthPercent; }
            set
            {
                if(value != m_maxEdgeLengthPercent)
                {
                    m_maxEdgeLengthPercent = value;

                    NotifyPropertyChanged("MaxEdgeLengthPercent");

                    Invalidate(ValidationTypes.kMeshIsValid);
                }
            }
        }


        /// <summary>
        /// Backing field for PolygonCreationType. A change invalidates the main mesh just like the
        /// tolerances do.
        /// </summary>
        IwPolygonCreationType m_polygonCreationType;
        /// <summary>
        /// Determines the polygonal output of the tessellation process (Quads, triangles etc).
        /// </summary>
        [Description("Polygon Output Option")]
        [Category("Tessellation")]
        [ParamAttribute(Title = "Polygon Output Type")]
        public IwPolygonCreationType PolygonCreationType
        {
            get { return m_polygonCreationType; }
            set
            {
                if(value != m_polygonCreationType)
                {
                    m_polygonCreationType = value;

                    NotifyPropertyChanged("PolygonCreationType");

                    Invalidate(ValidationTypes.kMeshIsValid);
                }
            }
        }


        IwTessPerformanceType m_tessellationPerformance;
        /// <summary>
        /// Determines the underlying tessellation engine behaviour (Performance, standard, quality).
        /// </summary>
        [Description("Tessellation Performance Option")]
        [Category("Tessellation")]
        [ParamAttribute(Title = "Tessellation Performance")]
        public IwTessPerformanceType TessellationPerformance
        {
            get { return m_tessellationPerformance; }
            set
            {
                if(value != m_tessellationPerformance)
                {
                    m_tessellationPerformance = value;

                    NotifyPropertyChanged("TessellationPerformance");

                    Invalidate(ValidationTypes.kMeshIsValid);
                }
            }
        }


        /// <summary>
        /// Indicates if normals are displayed.
        /// </summary>
        bool m_displayNormals;

        /// <summary>
        /// One field backs both SurfaceInfoDisplay and BrepDisplayType, so setting either property
        /// changes what the other returns.
        /// </summary>
        CurveDisplayType m_surfaceInfoDisplayType;
        /// <summary>
        /// Description for the curve display type.
        /// </summary>
        [Description("Type of Curve Display")]
        [Category("Curve Display")]
        [ParamAttribute(Title = "Display Type")]
        public SurfaceInfoDisplayType SurfaceInfoDisplay
        {
            get { return m_surfaceInfoDisplayType; }
            set
            {
                // The main mesh is rebuilt only when the display moves into or out of kNone.
                // Switching between two non-none types keeps the existing main mesh.
                if(m_surfaceInfoDisplayType != CurveDisplayType.kNone && value == CurveDisplayType.kNone)
                {
                    Invalidate(ValidationTypes.kMeshIsValid);
                }


                if(m_surfaceInfoDisplayType == CurveDisplayType.kNone && value != CurveDisplayType.kNone)
                {
                    Invalidate(ValidationTypes.kMeshIsValid);
                }

                // The old value must be read by the checks above before this assignment overwrites
                // it.
                m_surfaceInfoDisplayType = value;

                // The event name is "SurfaceInfoDisplayType", which is not the property name.
                // Listeners that bind by property name will not match it.
                NotifyPropertyChanged("SurfaceInfoDisplayType");

                // Both the hatch mesh and the normals mesh depend on the display type, so both are
                // rebuilt on every assignment, even when the value has not changed.
                Invalidate(ValidationTypes.kCrosshatchMeshIsValid);
                Invalidate(ValidationTypes.kNormalsMeshIsValid);

                // Normals that are already on stay on for kEval and kCrossHatch. Normals that are
                // off switch on only for kEval. For example, going from kEval to kCrossHatch keeps
                // the normals, while going from kEdgesOnly to kCrossHatch does not show them.
                if(m_displayNormals)
                {
                    m_displayNormals = m_surfaceInfoDisplayType == CurveDisplayType.kEval 
                                    || m_surfaceInfoDisplayType == CurveDisplayType.kCrossHatch;
                }
                else
                {
                    m_displayNormals = m_surfaceInfoDisplayType == CurveDisplayType.kEval;
                }
            }
        }


        /// <summary>
        /// Description of the curve display type for a brep.
        /// </summary>
        [ParamAttribute(Title = "Display Type")]
        [Category("Curve Display")]
        [Description("Type of Curve Display")]
        public CurveDisplayType BrepDisplayType
        {
            get { return m_surfaceInfoDisplayType; }
            set
            {
                // Since hatches only are on brep surfaces, we must update when the type
                // changes from or to kNone.
                if(m_surfaceInfoDisplayType != CurveDisplayType.kNone && value == CurveDisplayType.kNone)
                {
                    Invalidate(ValidationTypes.kMeshIsValid);
                }

                // This pairs with the check above, so every transition into or out of kNone
                // rebuilds the main mesh.
                if(m_surfaceInfoDisplayType == CurveDisplayType.kNone && value != CurveDisplayType.kNone)
                {
                    Invalidate(ValidationTypes.kMeshIsValid);
                }

                // The polygon control mesh must be recreated when the display goes to kPolygon.
                if(m_surfaceInfoDisplayType != CurveDisplayType.kPolygon && value == CurveDisplayType.kPolygon)
                {
                    // Only entering kPolygon invalidates the control mesh. Leaving kPolygon relies
                    // on other code to clear the kSurfaceInfoMeshIsValid flag before UpdateMeshes
                    // deletes that mesh.
                    Invalidate(ValidationTypes.kSurfaceInfoMeshIsValid);
                }

                m_surfaceInfoDisplayType = value;

                NotifyPropertyChanged("SurfaceInfoDisplayType");

                Invalidate(ValidationTypes.kCrosshatchMeshIsValid);
                Invalidate(ValidationTypes.kNormalsMeshIsValid);

                // This is the same normals rule as in SurfaceInfoDisplay. Keep the two setters in
                // step.
                if(m_displayNormals)
                {
                    m_displayNormals = m_surfaceInfoDisplayType == CurveDisplayType.kEval
                                    || m_surfaceInfoDisplayType == CurveDisplayType.kCrossHatch;
                }
                else
                {
                    m_displayNormals = m_surfaceInfoDisplayType == CurveDisplayType.kEval;
                }
            }
        }

        int m_UHatchLines;
        /// <summary>
        /// Description for the Brep's U Hatch line.
        /// </summary>
        [Description("Number of Surface Cross Hatch Lines in U Direction - Range 0.0 to 100.0")]
        [Category("Curve Display")]
        public int UHatchLines
        {
            get { return m_UHatchLines; }
            set
            {
                // There is no equality check or range check here. Every assignment, including zero
                // or negative counts, rebuilds the hatch mesh. The description's 0 to 100 range is
                // not enforced.
                m_UHatchLines = value;

                NotifyPropertyChanged("UHatchLines");

                Invalidate(ValidationTypes.kCrosshatchMeshIsValid);
            }
        }

        int m_VHatchLines;
        /// <summary>
        /// Description for the Beep's V Hatch lines.
        /// </summary>
        [Category("Curve Display")]
        [Description("Number of Surface Cross Hatch Lines in V Direction - Range 0.0 to 100.0")]
        public int VHatchLines
        {
            get { return m_VHatchLines; }
            set
            {
                m_VHatchLines = value;

                NotifyPropertyChanged("VHatchLines");

                Invalidate(ValidationTypes.kCrosshatchMeshIsValid);
            }
        }

        /// <summary>
        /// This is a percentage of the bounding box diagonal. Draw converts it to an absolute
        /// distance.
        /// </summary>
        double m_hatchDistance;
        /// <summary>
        /// Description for the hatch distances.
        /// </summary>
        [Category("Curve Display")]
        [Description("Distance Between Hatch Lines for Distance Hatching - Range 0.0% to 100.0% of Brep Size")]
        public double HatchDistance
        {
            get { return m_hatchDistance; }
            set
            {
                // The value is not clamped to the 0 to 100 range given in the description.
                m_hatchDistance = value;

                NotifyPropertyChanged("HatchDistance");

                Invalidate(ValidationTypes.kCrosshatchMeshIsValid);
            }
        }

        double m_curveAngleToleranceDeg;
        /// <summary>
        /// Description for the curve angle tolerances.
        /// </summary>
        [Category("Curve Display")]
        [Description("Angle Tolerance For Curve Display - Range 0.0 to 360.0 Degrees")]
        public double CurveAngleToleranceDeg
        {
            get { return m_curveAngleToleranceDeg; }
            set
            {
                m_curveAngleToleranceDeg = value;

                NotifyPropertyChanged("CurveAngleToleranceDeg");

                Invalidate(ValidationTypes.kCrosshatchMeshIsValid);
            }
        }


        /// <summary>
        /// This is a percentage of the bounding box diagonal, not an absolute length. Draw converts
        /// it.
        /// </summary>
        double m_curveChordHeightPercent;
        /// <summary>
        /// Description for the curve chord height percent.
        /// </summary>
        [Category("Curve Display")]
        [Description("Curve Chord Height Percent Tolerance For Curve Display - Range 0.0% to 100.0% Percent")]
        public double CurveChordHeightPercent
        {
            get { return m_curveChordHeightPercent; }
            set
            {
                m_curveChordHeightPercent = value;

                NotifyPropertyChanged("CurveChordHeightPercent");

                Invalidate(ValidationTypes.kCrosshatchMeshIsValid);
            }
        }

        int m_normalsBetweenKnots;
        /// <summary>
        /// Determines how many normals per curve span (*U or *V depending on brep type)
        /// will be calculated.
        /// </summary>
        [Description("Number of normals to evaluate between each knot.")]
        [Category("Curve Display")]
        public int NormalsPerSpan
        {
            get
            {
                return m_normalsBetweenKnots;
            }

            set
            {
                // Zero and negative values are ignored, so the count stays at least 1 once it has
                // been set. The notification and the normals rebuild still happen even when the
                // value is rejected.
                if(value > 0)
                {
                    m_normalsBetweenKnots = value;
                }

                NotifyPropertyChanged("NormalsPerSpan");

                Invalidate(ValidationTypes.kNormalsMeshIsValid);
            }
        }

        /// <summary>
        /// This constructor passes a null owner to the owner constructor. It creates no executive
        /// or view manager, so Brep, BrepExec and ModelViewManager stay unset until something else
        /// assigns them.
        /// </summary>
        public VPGABrepObject()
            : this(null)
        { }

        /// <summary>
        /// Constructor which takes a Node.
        /// </summary>
        public VPGABrepObject(Node owner)
            : base(owner)
        {
            // These are the default tessellation and display settings. Tolerances and distances
            // given as percentages are later scaled by the bounding box, so 0.1 means 0.1% of the
            // box size. A max edge length of 0.0 is passed through unchanged to the tessellator.
            m_angleToleranceDeg = 6;
            m_chordHeightPercent = 0.1;
            m_maxEdgeLengthPercent = 0.0;
            m_surfaceInfoDisplayType = CurveDisplayType.kEdgesOnly;
            m_UHatchLines = 5;
            m_VHatchLines = 5;
            m_hatchDistance = 5.0;
            m_curveAngleToleranceDeg = 5.0;
            m_curveChordHeightPercent = 0.01;
        }

        /// <summary>
        /// Copy Constructor 
        /// </summary>
        public VPGABrepObject(VPGABrepObject source, CopyConstructorFlags flags)
            : base(source, flags)
        {
            // The brep is deep copied through the IwBrep copy constructor, so later edits to the
            // copy do not touch the source geometry. The assignment goes through BrepExec, so the
            // base copy must already have set up an executive.
            if(source.Brep != null)
            {
                Brep = new IwBrep(source.Brep);
            }

            // Only these display settings are copied. Polygon output type, performance, preview,
            // normals and normals-per-span keep the values the field initialisers give them.
            m_angleToleranceDeg = source.m_angleToleranceDeg;
            m_chordHeightPercent = source.m_chordHeightPercent;
            m_maxEdgeLengthPercent = source.m_maxEdgeLengthPercent;
            m_surfaceInfoDisplayType = source.m_surfaceInfoDisplayType;
            m_UHatchLines = source.m_UHatchLines;
            m_VHatchLines = source.m_VHatchLines;
            m_hatchDistance = source.m_hatchDistance;
            m_curveAngleToleranceDeg = source.m_curveAngleToleranceDeg;
            m_curveChordHeightPercent = source.m_curveChordHeightPercent;
        }

        /// <summary>
        /// Constructor which takes a Node and Brep.
        /// </summary>
        public VPGABrepObject(Node owner, IwBrep brep)
            : this(owner)
        {
            // Makes sure each Vertex, edge, face etc. has an assigned guid. This is needed to 
            // produce a consistent picking result between different displayed versions of brep objects.
            brep.IDMappersAssignIDsToNewTopology();

            // The exact type test lets subclasses build their own executive and view manager
            // instead of these ones. A subclass that does not do so is left without them.
            if(GetType() == typeof(VPGABrepObject))
            {
                AbsExecutive = new BrepExecutive(this, brep);
                ModelViewManager = new BrepModelViewManager(this);
                // The updater must be set after the manager is created, because UpdateMeshes calls
                // it through ModelViewManager.
                ModelViewManager.PlatformUpdater = new VPGABrepMeshUpdater(this);
            }
        }

        /// <summary>
        /// Constructor which takes a Node and Brep.
        /// </summary>
        public VPGABrepObject(Node owner, IwBrep brep, string name)
            : this(owner, brep)
        {
            // The name is applied after the executive and view manager exist.
            Name = name;
        }

        /// <summary>
        /// This function sets up the 'materials' for the display/rendering of Brep data
        /// It checks for an existing color attribute attached to the IwBrep.
        /// </summary>
        public void SetupMaterialsFromBrep()
        {
            // This requires Brep to be non-null. The cast throws if the attribute found is not an
            // IwVector3dAttribute.
            IwVector3dAttribute basicColorAttribute = (IwVector3dAttribute)Brep.FindAttribute(100);

            // Any existing materials are discarded, so this object always ends up with exactly one
            // material.
            Materials.ReSet();
            MaterialInstance defaultMaterialInstance = new MaterialInstance (Global.OpenContext.MaterialContainer.BasicWhite, ShadeFlags.kPlastic);

            if (basicColorAttribute != null)
            {
                defaultMaterialInstance.BaseMaterial = Global.OpenContext.MaterialContainer.GetOrCreateMaterial (basicColorAttribute.GetValue ());
            }

            Materials.Add (defaultMaterialInstance);
        }

        /// <summary>
        /// Converts a brep to a polybrep and then takes that polybrep and converts it to a SubD object
        /// whose representation is a polygonal mesh. 
        /// </summary>
        /// <param name="facesToConvert">The brep faces to convert to SubD.</param>
        public VPGASubDObject ConvertAndAddSubdObject(IwTArray<IwFace> facesToConvert)
        {
            // Setting this property changes this object's own setting and invalidates its mesh
            // when the value differs. The new value also feeds the conversion call below.
            MaxEdgeLengthPercent = 1.0;

            IwProgressPrinter progressPrinter = new IwProgressPrinter();
            //convert the brep to a polybrep first
            IwPolyBrep polyBrep =
                IwBrepToPolyBrepConversion.ConvertBrep(BrepExec.Brep,
                                                       facesToConvert,
                                                       ChordHeightPercent,
                                                       AngleToleranceDeg,
                                                       MaxEdgeLengthPercent,
                                                       0.0,
                                                       progressPrinter);

            // The new object is added to the open context. The caller receives it already
            // registered.
            VPGASubDObject newSubd = Global.OpenContext.AddSubDObjectFromPolyBrep(polyBrep, true, true, null);

            // Placement and scale are copied so the new object appears where the source appears.
            newSubd.NodePlacement = NodePlacement;
            newSubd.NodeScale = NodeScale;

            // Clearing first keeps the new object from ending up with its default material plus
            // the copied ones.
            newSubd.Materials.ReSet();
            newSubd.ObjectColor = ObjectColor;
            foreach (MaterialInstance material in Materials)
            {
                // Each material instance is copied, so changes on the new object do not affect
                // this object's materials.
                newSubd.Materials.Add (new MaterialInstance (material));
            }

            return newSubd;
        }

        /// <summary>This is here for legacy purposes only. Please don't use.</summary>
        [Browsable(false)]
        public IwBrep Brep { get { return BrepExec.Brep; } set { BrepExec.Brep = value; } }

        public void Draw(int lMode)
        {
            if(BrepExec.Brep != null)
            {
                BrepExec.Brep.Draw(lMode);
            }
        }

        public override string ToString()
        {
            return "Brep: " + UniqueId + " " + Name;
        }

        public void PrintWindowStatus()
        {
            IwTArray<IwVertex> vVertices = new IwTArray<IwVertex>();
            IwTArray<IwSurface> vSurfaces = new IwTArray<IwSurface>();
            IwTArray<IwEdge> vSupportedEdges = new IwTArray<IwEdge>();
            IwTArray<IwEdge> vWireEdges = new IwTArray<IwEdge>();
            IwTArray<IwCurve> vCurves = new IwTArray<IwCurve>();

            // vSupportedEdges is reused for three different lists. It is reset after the lamina
            // edge count is taken, so the later edge count covers only GetEdges.
            Brep.GetLaminaEdges(vSupportedEdges);
            int lNumOpen = vSupportedEdges.GetSize();
            vSupportedEdges.ReSet();

            Brep.GetSurfaces(vSurfaces);

            Brep.GetWireEdges(vWireEdges);
            int lNumWires = vWireEdges.GetSize();
            vWireEdges.ReSet();

            Brep.GetEdges(vSupportedEdges);
            Brep.GetCurves(vCurves);
            Brep.GetVertices(vVertices);

            // This requires Brep to be non-null. The result is written to Status and is not
            // printed.
            Status = ToString() + " Surfaces: " + vSurfaces.GetSize() + "  Curves: " + vCurves.GetSize() +
                   "   Edges: " + vSupportedEdges.GetSize() + "   Wire Edges: " + lNumWires +
                   "   Laminas: " + lNumOpen + "   Vertices: " + vVertices.GetSize();
        }

        /// <summary>
        /// Override to invoke the VPGA's context menu.
        /// </summary>
        public override void LoadSubObjectContextMenu(double x, double y)
        {
            // When the hover context menu setting is off, this method does nothing.
            if (Global.PlatformSettings.DisplayHoverContextMenu)
            {
                GlobalFramework.UICallback.LoadSubObjectContextMenu(this, x, y);
            }
        }

        /// <summary>
        /// Override to invoke the VPGA's context menu.
        /// </summary>
        public override void LoadNodeContextMenu(double x, double y, object placement)
        {
            if (Global.PlatformSettings.DisplayHoverContextMenu)
            {
                GlobalFramework.UICallback.LoadNodeContextMenu(this, x, y, placement);
            }
        }

        /// <summary>
        /// Updates the meshes of a brep through delegated creational functions.
        /// </summary>
        public override void UpdateMeshes()
        {
            // this takes care of the polygon preview...
            // it must come first because it also controls mesh invalidation
            if(!IsValid(ValidationTypes.kBrepGraphicsGenerated))
            {
                Invalidate(ValidationTypes.kGraphCacheIndicesAreInvalid | ValidationTypes.kMeshIsValid
                        | ValidationTypes.kNormalsMeshIsValid | ValidationTypes.kCrosshatchMeshIsValid
                        | ValidationTypes.kSurfaceInfoMeshIsValid | ValidationTypes.kMeshColorIsValid
                        | ValidationTypes.kEdgeMeshIsValid | ValidationTypes.kCurveInfoMeshIsValid);
            }
            // When the main mesh is rebuilt, this flag forces the polygon preview to rebuild and
            // the attributes to be reapplied further down.
            bool meshRecreated = false;

            if(!IsValid(ValidationTypes.kMeshIsValid))
            {
                ModelViewManager.PlatformUpdater.CreateMesh(ModelViewManager.m_hStaticBrepMesh, Brep);
                meshRecreated = true;
                Validate(ValidationTypes.kMeshIsValid);
            }

            // crosshatch mesh
            if(!IsValid(ValidationTypes.kCrosshatchMeshIsValid))
            {
                // The crosshatch flag is set only for the hatch, knot, none and edges-only types.
                // For any other type it stays cleared, and this block runs again on the next
                // update.
                if(SurfaceInfoDisplay == SurfaceInfoDisplayType.SurfaceCrossHatch
                   || SurfaceInfoDisplay == SurfaceInfoDisplayType.SurfaceDistanceHatch
                   || SurfaceInfoDisplay == SurfaceInfoDisplayType.SurfaceKnots)
                {
                    ModelViewManager.PlatformUpdater.CreateMesh(ModelViewManager.m_hCrosshatchMesh, Brep);
                    Validate(ValidationTypes.kCrosshatchMeshIsValid);
                }

                if(SurfaceInfoDisplay == SurfaceInfoDisplayType.kNone || SurfaceInfoDisplay == SurfaceInfoDisplayType.EdgesOnly)
                {
                    ModelViewManager.PlatformUpdater.DeleteMesh(ModelViewManager.m_hCrosshatchMesh);
                    Validate(ValidationTypes.kCrosshatchMeshIsValid);
                }
            }

            // polygon preview
            if(!IsValid(ValidationTypes.kCurveInfoMeshIsValid) || meshRecreated)
            {
                if(PolygonPreviewOn)
                {
                    ModelViewManager.PlatformUpdater.CreateMesh(ModelViewManager.m_hBrepPolygonEdges, Brep);
                    Validate(ValidationTypes.kCurveInfoMeshIsValid);
                }
                else
                {
                    // When the preview is off, the cached preview primitives are cleared.
                    GraphicCache.ClearPrimitives(true);
                    Validate(ValidationTypes.kCurveInfoMeshIsValid);
                }
            }

            // polygon control mesh
            if(!IsValid(ValidationTypes.kSurfaceInfoMeshIsValid))
            {
                // In the kPolygon branch, the control mesh flag is not set here. Only the delete
                // branch marks it valid.
                if(BrepDisplayType == CurveDisplayType.kPolygon)
                {
                    ModelViewManager.PlatformUpdater.CreateMesh(ModelViewManager.m_hPolygonControlMesh, Brep);
                }
                else
                {
                    ModelViewManager.PlatformUpdater.DeleteMesh(ModelViewManager.m_hPolygonControlMesh);
                    Validate(ValidationTypes.kSurfaceInfoMeshIsValid);
                }
            }

            // normals mesh
            if(!IsValid(ValidationTypes.kNormalsMeshIsValid))
            {
                // The normals mesh is built for kEval or whenever normals are on. It is deleted
                // only for kNone and kEdgesOnly. For other types with normals off, nothing is done
                // and the flag stays cleared.
                if(m_surfaceInfoDisplayType == CurveDisplayType.kEval
                    || m_displayNormals)
                {
                    ModelViewManager.PlatformUpdater.CreateMesh(ModelViewManager.m_hNormalsAtKnotsMesh, Brep);
                }
                else if(m_surfaceInfoDisplayType == CurveDisplayType.kNone
                     || m_surfaceInfoDisplayType == CurveDisplayType.kEdgesOnly)
                {
                    ModelViewManager.PlatformUpdater.DeleteMesh(ModelViewManager.m_hNormalsAtKnotsMesh);
                    Validate(ValidationTypes.kNormalsMeshIsValid);
                }
            }

            // Re attach attributes if the mesh was recreated.
            if(meshRecreated)
            {
                SetAllMeshesAttributes(true);
            }
        }

        /// <summary>
        /// Override of the Draw function.
        /// </summary>
        public override void Draw()
        {
            if(BrepExec.Brep != null)
            {
                DisplayParameters displayParams = new DisplayParameters();
                displayParams.m_eCurveDisplay = SurfaceInfoDisplay;

                // The diagonal length of the local bounding box is the base for the percentage
                // settings. For example, with a diagonal of 200, a HatchDistance of 5 gives 10,
                // and a CurveChordHeightPercent of 0.01 gives 0.02.
                double bboxSize = LocalBoundingBox.GetSize().Length();

                // displayParams is filled in but not passed anywhere within this method.
                displayParams.m_dHatchDistance = HatchDistance * bboxSize / 100.0;
                displayParams.m_lUHatchLines = UHatchLines;
                displayParams.m_lVHatchLines = VHatchLines;
                displayParams.m_dCurveChordHeight = CurveChordHeightPercent * bboxSize / 100.0;
                displayParams.m_dCurveAngleTolDeg = CurveAngleToleranceDeg;
            }
        }

        public override void Edit()
        {
            // Selection must be turned off first, because SelectionOff clears the editing object.
            // Calling it after SetEditingObject would undo the edit.
            SelectionOff();

            // The command mode is pushed before the UI is told which object is being edited.
            VPGACommandModeDistributor vpgaCmdMode = new VPGACommandModeDistributor(this);
            Global.CommandModeController.PushCommandMode(vpgaCmdMode);
            GlobalFramework.UICallback.SetEditingObject(this);
        }

        /// <summary>
        /// Override.
        /// </summary>
        public override void SelectionOn(SelectAction action)
        {
            // The property grid is pointed at this object before base selection runs. Mesh
            // attributes are refreshed after it, so they see the new selection state.
            GlobalFramework.UICallback.SetPropertyGridObject(this);
            base.SelectionOn(action);
            SetAllMeshesAttributes();
        }

        /// <summary>
        /// Overide
        /// </summary>
        public override void SelectionOff()
        {
            // After selection is turned off, the editing object is also cleared, so an object that
            // is no longer selected is never left in edit mode.
            GlobalFramework.UICallback.SetPropertyGridObject(null);
            base.SelectionOff();
            SetAllMeshesAttributes();

            GlobalFramework.UICallback.SetEditingObject(null);
        }

        /// <summary>
        /// Initilizes VPGABrepObject.
        /// </summary>
        public override void InitializeComponent()
        {
            base.InitializeComponent();
            ModelViewManager.PlatformUpdater = new VPGABrepMeshUpdater(this);
        }

        /// <summary>
        /// Sets the attributes on the ScreenSpaceEdgeMesh.
        /// </summary>
        public override void SetScreenSpaceEdgeMeshAttributes(PlatformMeshId meshID)
        {
            // TryGetValue overwrites this instance. The method returns early when there is no
            // collection for the mesh ID or no edge cache.
            MeshCollection MeshContainers = new MeshCollection();
            if(!(this.MeshContainers.TryGetValue(meshID, out MeshContainers))) { return; }

            AbsScreenSpaceEdgeGCM gcm = MeshContainers.ScreenMeshEdgeGCM;

            if(gcm == null) { return; }
            // When the current selection is not an edge selection, idsToPick stays null and no
            // edges are drawn as picked.
            EdgeSelection edgeSelection = BrepExec.CurrentSelection as EdgeSelection;
            HashSet<int> idsToPick = null;

            if(edgeSelection != null)
            {
                idsToPick = new HashSet<int>(edgeSelection.GetSelectedIds());
            }

            HashSet<int> highlightThis = GetSubObjectIdsUnderCursor(typeof(IwEdge));

            // Edit mode is passed through so the cache can draw edges differently while this
            // object is being edited.
            bool isInEditMode = Global.OpenContext.GraphicObjContainer.EditObject == this;

            gcm.SetAttributes(Brep, idsToPick, highlightThis, false, isInEditMode);
        }

        /// <summary>
        /// Sets the attributes on the ScreenSpacePointMesh.
        /// </summary>
        public override void SetScreenSpaceVertexMeshAttributes(PlatformMeshId meshID)
        {
            MeshCollection MeshContainers = new MeshCollection();
            if(!(this.MeshContainers.TryGetValue(meshID, out MeshContainers))) { return; }

            AbsScreenSpacePointGCM gcm = MeshContainers.ScreenMeshPointGCM;

            if(gcm == null) { return; }
            HashSet<int> hightlightThis = GetSubObjectIdsUnderCursor(typeof(IwVertex));

            // The selection is cast to AbstractPolySelection. The vertex IDs are used only when
            // that result is a VertexSelection, and otherwise pickThis stays null.
            AbstractTopologySelection selection = BrepExec.CurrentSelection as AbstractPolySelection;
            HashSet<int> pickThis = null;
            if(selection is VertexSelection)
            {
                pickThis = new HashSet<int>(selection.GetSelectedIds());
            }

            gcm.SetAttributes(Brep, pickThis, hightlightThis);
        }

        /// <summary>
        /// Sets the attributes on the shaded mesh.
        /// </summary>
        public virtual void SetShadedMeshAttributes(PlatformMeshId meshID)
        {
            // The method returns early when there is no collection for the mesh ID or when it has
            // no shaded cache.
            MeshCollection MeshContainers;
            if(!(this.MeshContainers.TryGetValue(meshID, out MeshContainers))) { return; }
            if(MeshContainers.ShadedMeshGCM == null) { return; }

            bool isSelected = false;
            bool highlightThisObject = false;

            AbstractTopologySelection topSelection = BrepExec.CurrentSelection;
            FaceSelection selection = topSelection as FaceSelection;

            // An object that is selected but currently being edited is not drawn as selected, so
            // the highlight for face editing is not hidden.
            if(Global.OpenContext.ObjectExec.IsSelected(UniqueId)
            && (this != Global.OpenContext.GraphicObjContainer.EditObject))
            {
                isSelected = true;
            }

            IwTArray<IIdentifiable> vObjectUnderCursor;
            vObjectUnderCursor = GetSubObjectsUnderCursor(typeof(IwFace));

            IwTArray<int> facesToHighlight = null;

            // Face IDs under the cursor are copied into an int array. When nothing is under the
            // cursor, the list stays null.
            if(vObjectUnderCursor != null)
            {
                facesToHighlight = new IwTArray<int>();
                int lSize = vObjectUnderCursor.Size;
                IIdentifiable[] ppObjects = vObjectUnderCursor.GetDataArray();
                for(int i = 0; i < lSize; i++)
                {
                    facesToHighlight.Add(ppObjects[i].UniqueId);
                }
            }

            // The whole-object hover highlight applies only while the object is not selected, so
            // the selection highlight wins.
            if((Global.ObjectUnderMouse == this)
            && (!Global.OpenContext.ObjectExec.IsSelected(Global.ObjectUnderMouse.UniqueId)))
            {
                highlightThisObject = true;
            }

            MeshContainers.ShadedMeshGCM.SetAttributes(null,            //idsToPick           
                                                                selection,      //selection
                                                                isSelected,     //how should we highlight?
                                                                facesToHighlight, //faces under the cursor
                                                                highlightThisObject, //highlight object
                                                                false,
                                                                null, //render material can come in if we're being rendered
                                                                null//selection material can come in if the object is being selected
                                                                );
        }

        /// <summary>
        /// Sets the attributes of the top and bottom cheap cache.
        /// </summary>
        /// <param name="staticMeshModified">
        /// Determines if the screen space point and edge caches need to be updated. They do
        /// not need to be updated when we are hiding edges or points as this does not 
        /// affect the edge/point color.
        /// </param>
        public override void SetAllMeshesAttributes(bool staticMeshModified = true)
        {
            // In viewing mode no attributes are changed at all. The staticMeshModified argument is
            // not read in this method.
            if(Global.ViewingModeActive)
            {
                return;
            }

            // Only the static brep mesh and the crosshatch mesh receive attributes. The other
            // meshes keep whatever attributes they already have.
            BrepModelViewManager viewMgr = ModelViewManager;

            if(viewMgr == null) { return; }

            SetScreenSpaceEdgeMeshAttributes(viewMgr.m_hStaticBrepMesh);
            SetScreenSpaceVertexMeshAttributes(viewMgr.m_hStaticBrepMesh);
            SetShadedMeshAttributes(viewMgr.m_hStaticBrepMesh);

            SetScreenSpaceEdgeMeshAttributes(viewMgr.m_hCrosshatchMesh);
            SetScreenSpaceVertexMeshAttributes(viewMgr.m_hCrosshatchMesh);
            SetShadedMeshAttributes(viewMgr.m_hCrosshatchMesh);
        }

        /// <summary>
        /// Overridden to set what caches should be picked.
        /// </summary>
        public override bool GetCachesToPick(out AbsScreenSpaceEdgeGCM staticEdgeGCM, out AbsScreenSpacePointGCM staticPointGCM, out AbsShadedGraphicsCacheMesh staticGcmToPick, out AbsScreenSpaceEdgeGCM dynamicEdgeGCM, out AbsScreenSpacePointGCM dynamicPointGCM, out AbsShadedGraphicsCacheMesh dynamicGcmToPick)
        {
            // Only static caches are offered for picking. The dynamic outputs are always null.
            MeshCollection MeshContainers = GetMeshCollection(ModelViewManager.m_hStaticBrepMesh);
            staticEdgeGCM = MeshContainers.ScreenMeshEdgeGCM;
            staticPointGCM = MeshContainers.ScreenMeshPointGCM;
            staticGcmToPick = MeshContainers.ShadedMeshGCM;
            dynamicEdgeGCM = null;
            dynamicPointGCM = null;
            dynamicGcmToPick = null;

            // This always returns false.
            return false;
        }

        /// <summary>
        /// Get intersection between Brep and ray picked from the specified point
        /// </summary>
        /// <param name="x">x coord of point to generate ray from</param>
        /// <param name="y">y coord of point to generate ray from</param>
        /// <returns>true if hit, false otherwise</returns>
        public bool PickBrep(int x, int y)
        {
            bool returnVal = false;

            // turn off brep editing system
            BrepExec.Brep.m_bEditingEnabled = false;

            try
            {
                // The world transform is applied for the solve. The finally block restores it
                // whether or not the solve throws.
                Global.SetCurrentWorldTransform(WorldTransformMatrix);

                IwVector3d ray_direction, ray_origin;

                // generate world space ray
                Global.ActiveViewport.CreateWorldSpaceRay64(x, y, out ray_origin, out ray_direction);

                // The direction is unitised so that each solution value is a distance along the
                // ray.
                if(!ray_direction.IsUnitizedVector())
                {
                    ray_direction.Unitize();
                }

                // The value 5 only sizes the array at the start. The solver asks for all
                // solutions.
                IwSolutionArray solutions = new IwSolutionArray(5);

                IwVector3d[] ray = new IwVector3d[1];
                ray[0] = ray_direction;

                // The search range runs from 0 to IwMath.BigDouble, so only hits in front of the
                // ray origin count.
                IwTopologySolver.BrepPointSolve(BrepExec.Brep,
                                                ray_origin,
                                                IwSolverOperationType.kObjectTraversal,
                                                IwSolutionRequestedType.kAll,
                                                0.0,
                                                IwMath.BigDouble,
                                                ray,
                                                solutions);


                // Every solution sets the result to true, including hits that are not faces. Only
                // face hits are added as selection hits.
                foreach(IwSolution pSolution in solutions)
                {
                    IwSolution solution = pSolution as IwSolution;

                    double dAnswerDistance = solution.m_vStart.m_dSolutionValue;

                    IwFace tessFace = solution.m_apObjects[0] as IwFace;

                    SelectionHit selHit = new SelectionHit(ray_origin,
                                                            ray_direction,
                                                            dAnswerDistance,
                                                            this,
                                                            solution.m_apObjects[0]);

                    if(tessFace != null)
                    {
                        Global.AddSelectionHit(selHit);
                    }
                    else
                    {
                        System.Console.WriteLine("Picked something else than a face");
                    }

                    returnVal = true;
                }
            }

            finally
            {
                Global.ReSetCurrentWorldTransform();
            }

            return returnVal;
        }

        /// <summary>
        /// Revalidates the node.
        /// </summary>
        public override void UpdateNode()
        {
            // A stale bounding box means the cached face graphics are stale as well, so they are
            // cleared before the base update runs.
            if(!IsValid(ValidationTypes.kBBoxIsValid)
            && FaceGraphicsCacheContainer != null)
            {
                FaceGraphicsCacheContainer.Clear();
            }

            base.UpdateNode();
        }


        /// <summary>
        /// Evaluates the VPGABrepObject.
        /// </summary>
        override public void Evaluate()
        {
            // The box is recomputed from the brep before base evaluation, so later steps read a
            // current box. Brep must be non-null here.
            if(!IsValid(ValidationTypes.kBBoxIsValid))
            {
                IwExtent3d bbox = new IwExtent3d(true);
                BrepExec.Brep.CalculateBoundingBox(ref bbox, true);
                LocalBoundingBox = bbox;
                Validate(ValidationTypes.kBBoxIsValid);
            }

            base.Evaluate();
        }
    }
}
