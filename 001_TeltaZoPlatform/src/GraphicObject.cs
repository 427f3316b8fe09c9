/*
 * Holds the display state of a drawable scene node and drives its cached tessellation for drawing,
 * picking and rubber-band selection. That state covers transparency, colour, materials, hide
 * flags, section settings, symmetry and pivot offset. Most setters call Invalidate with
 * ValidationTypes flags rather than rebuilding anything. UpdateGraphicCache later checks those
 * flags, calls the virtual UpdateMeshes and marks the flags valid again. Render, RayFire and the
 * Pick overloads first bring the GraphicsCache up to date and then hand the work to it. The Pick
 * paths set a global world transform and reset it in a finally block. Subclasses supply mesh
 * building, snapping and the mirrored pick through virtual members, which here do nothing, return
 * false or assert.
 */
using System;
using TeltaZo.IwGeometry;
using TeltaZo.Power;
using SlimDX.Direct3D9;
using TeltaZo.SubdivisionLibrary;
using TeltaZo.Poly;
using System.Runtime.Serialization;
using System.ComponentModel;

namespace TeltaZo.Platform {

    /// <summary>
    /// Implements a graphic object.
    /// </summary>
    [Serializable]
    public abstract class GraphicObject : GraphicNode {
        /// <summary>
        /// Opaque by default. XRaySections switches this between .99 and 1.0 while sections are
        /// shown.
        /// </summary>
        private double m_transparency = 1.0;
        /// <summary>
        /// Read and written only through NumberOfSections. Nothing in this class uses the count
        /// itself.
        /// </summary>
        private int m_numSections = 1;
        private bool m_sectionZAxis = true;
        private bool m_disableVertexDisplayOnMesh = true;
        /// <summary>
        /// Streams written without this field can still be read. OnDeserializingInit sets it to
        /// true first, so an older stream leaves it true.
        /// </summary>
        [OptionalField(VersionAdded = 2)]
        private bool m_disablePolygonalEdgeOnMesh = true;
        /// <summary>
        /// Starting text of Status. It changes only through the Status setter, which also raises a
        /// change notification.
        /// </summary>
        private string status = "First Time";
        /// <summary>
        /// Assigned directly here, so NodePivotPlacement is not computed from it until the
        /// ObjectOffset setter runs.
        /// </summary>
        private ObjectOffsetType objectOffset = ObjectOffsetType.ObjectCenter;
        /// <summary>
        /// Stores colour channels as x = red, y = green, z = blue and w = alpha, in scRGB floats
        /// widened to double. ObjectColor converts to and from IwColor.
        /// </summary>
        private IwVector4d m_objectColor = new IwVector4d(1.0, 1.0, 1.0, 1.0);
        /// <summary>
        /// Not serialized, so after deserialization it is null. UpdateGraphicCache or
        /// UpdateNodeGraphicsCache creates it again on first use.
        /// </summary>
        [NonSerialized]
        protected GraphicsCache m_GraphicCache;

        #region Properties
        [Browsable(false)]
        public string ObjectName {
            // Alias for Name. The setter also tells the parent container about the change, so
            // containers that list names can refresh.
            get { return Name; }
            set {
                Name = value;
                if (Parent != null) {
                    Parent.NotifyContainerChange();
                }
            }
        }

        [Browsable(false)]
        public bool CanBePicked { get; set; }
        [Browsable(false)]
        public virtual bool DisplayMeshProperties { get; set; }
        [Browsable(false)]
        public bool DisplayVertices { get; set; }
        [Browsable(false)]
        public bool ZBufferEnabled { get; set; }
        /// <summary>
        /// Optional in the serialized form. Older streams leave the enum at its default value. The
        /// constructors set NoDepthOffset.
        /// </summary>
        [OptionalField(VersionAdded = 2)]
        protected DepthMode m_depthMode;
        public DepthMode DepthMode {
            get { return m_depthMode; }
            set { m_depthMode = value; }
        }
        [Browsable(false)]
        public Cull CullMode { get; set; }
        [Browsable(false)]
        public virtual IwMatrix WorldTransformMatrix {
            get {
                IwAxis2Placement objectPlacement = NodePlacement;
                IwMatrix transformMatrix = objectPlacement.GetIwMatrix();
                IwMatrix wrldTransformMatrix = new IwMatrix(4,4);
                IwMatrix scaleMatrix = IwMatrix.GetScaleMatrix(NodeScale);
                scaleMatrix.Multiply(transformMatrix,wrldTransformMatrix);
                return wrldTransformMatrix;
            }
        }
        [Browsable(false)]
        public bool HideConstraintGeometry { get; set; }
        private VPGABrepObject constraintGeometry;
        [Browsable(false)]
        public VPGABrepObject ConstraintGeometry {
            get { return constraintGeometry; }
            set {
                if (constraintGeometry != null && constraintGeometry != value) {
                    constraintGeometry.Dispose();
                    constraintGeometry = null;
                    // For objects that are not AbstractGeomObject, the executive steps are skipped
                    // and only the old object is disposed.
                    AbstractGeomObject absGeomObj = this as AbstractGeomObject;
                    if (absGeomObj != null && absGeomObj.AbsExecutive.ConstraintBrep != null) {
                        absGeomObj.AbsExecutive.SetConstraintBrep((IwBrep)null);
                    }
                }
                constraintGeometry = value;
                AbstractGeomObject obj = this as AbstractGeomObject;
                if (constraintGeometry != null) {
                    // A new constraint whose Brep is null leaves the executive untouched. After a
                    // replacement the executive was already cleared above.
                    IwBrep brep = constraintGeometry.BrepExec.Brep;
                    if (obj != null && brep != null && brep != obj.AbsExecutive.ConstraintBrep) {
                        obj.AbsExecutive.SetConstraintBrep(brep);
                    }
                }
                else if (obj != null && obj.AbsExecutive.ConstraintBrep != null) {
                    obj.AbsExecutive.SetConstraintBrep((IwBrep)null);
                }
            }
        }
        [Browsable(false)]
        public bool HideReferenceGeometry { get; set; }
        private GraphicObject referenceGeometry;
        [Browsable(false)]
        public GraphicObject ReferenceGeometry {
            get { return referenceGeometry; }
            set {
                // The previous reference object is disposed when replaced by a different object.
                if (referenceGeometry != null && referenceGeometry != value) {
                    referenceGeometry.Dispose();
                    referenceGeometry = null;
                }
                referenceGeometry = value;
                if (referenceGeometry != null) {
                    // The two type checks run independently. A reference of any other type is
                    // stored but has no effect on the executive.
                    VPGASubDObject subd = referenceGeometry as VPGASubDObject;
                    if (subd != null) {
                        IwPolyBrep polyBrep = subd.SubDExec.ControlMesh;
                        VPGASubDObject vpgaSubD = this as VPGASubDObject;
                        if (vpgaSubD != null) {
                            vpgaSubD.SubDExec.ReferenceGeometry = new IwMeshReferenceGeometryContainer(polyBrep);
                        }
                    }
                    VPGAMeshObject mesh = referenceGeometry as VPGAMeshObject;
                    if (mesh != null) {
                        IwMesh iwMesh = mesh.meshExecutive.Mesh;
                        VPGASubDObject vpgaSubD = this as VPGASubDObject;
                        if (vpgaSubD != null) {
                            vpgaSubD.SubDExec.ReferenceGeometry = new IwMeshClassReferenceGeometryContainer(iwMesh);
                        }
                    }
                }
            }
        }
        public virtual bool UsingSymmetry { get; set; }
        public virtual bool BothSidesOfSymmetryAreVisible { get; set; }
        [Browsable(false)]
        public virtual IwAxis2Placement SymmetryPlane { get; set; }

        /// <summary>
        /// Setter only. With symmetry on and both sides visible, it adds the mirror images of the
        /// eight corners to the passed extent before storing it. The stored box therefore covers
        /// the mirrored half as well. The argument object itself is grown.
        /// </summary>
        override public IwExtent3d LocalBoundingBox {
            set {
                if (UsingSymmetry && BothSidesOfSymmetryAreVisible) {
                    IwVector3d[] coords = new IwVector3d[8];

                    //coords containst the coordinates of the 8 corners
                    value.ComputeEightCorners(coords);
                    // Each corner goes through MirrorTransform, which includes
                    // WorldTransformMatrix. AddPoint3d widens the extent to hold each result.
                    for (int i = 0; i < 8; i++) {
                        value.AddPoint3d(MirrorTransform.MultiplyVector3By4x4(coords[i]));
                    }
                }
                base.LocalBoundingBox = value;
            }
        }
        [Browsable(false)]
        public IwMatrix MirrorTransform {
            get {
                IwVector3d pt;
                IwAxis2Placement plane = SymmetryPlane;
                pt = plane.Origin;
                IwVector3d normal = SymmetryPlane.ZAxis;
                double nx = normal.x;
                double ny = normal.y;
                double nz = normal.z;
                // Signed offset of the plane along n. It feeds the translation column, which moves
                // the reflection from the origin onto the plane.
                double d = normal.Dot(pt);
                IwMatrix mtemp = new IwMatrix(4, 4);
                mtemp[0, 0] = 1 - 2 * nx * nx;
                mtemp[0, 1] = -2 * nx * ny;
                mtemp[0, 2] = -2 * nx * nz;
                mtemp[0, 3] = 2 * nx * d;
                mtemp[1, 0] = -2 * ny * nx;
                mtemp[1, 1] = 1 - 2 * ny * ny;
                mtemp[1, 2] = -2 * ny * nz;
                mtemp[1, 3] = 2 * ny * d;
                mtemp[2, 0] = -2 * nz * nx;
                mtemp[2, 1] = -2 * nz * ny;
                mtemp[2, 2] = 1 - 2 * nz * nz;
                mtemp[2, 3] = 2 * nz * d;
                mtemp[3, 0] = 0.0;
                mtemp[3, 1] = 0.0;
                mtemp[3, 2] = 0.0;
                mtemp[3, 3] = 1.0;
                IwMatrix mxform = new IwMatrix(4, 4);
                mtemp.Multiply(WorldTransformMatrix, mxform);
                return mxform;
            }
        }
        [Browsable(false)]
        public double Transparency {
            get { return m_transparency; }
            set {
                m_transparency = value;
                Invalidate(ValidationTypes.ObjectTransparency);
            }
        }
        /// <summary>
        /// Unlike the section settings, the Hide* properties have no Browsable(false), so they show
        /// in a property grid under Display Settings.
        /// </summary>
        [Category("Display Settings")]
        [DisplayName("Hide Faces")]
        [Description("If TRUE we disable the shaded face display on the object")]
        public bool HideFaces {
            get { return m_disableFaceOnMesh; }
            set {
                m_disableFaceOnMesh = value;
                if (value == false) {
                    Invalidate(ValidationTypes.ObjectTransparency);
                }
            }
        }
        [DisplayName("Hide Edges")]
        [Description("If TRUE we disable the edge wireframe display on the object")]
        [Category("Display Settings")]
        public bool HideEdges {
            get { return m_disableWireframeOnMesh; }
            set {
                m_disableWireframeOnMesh = value;
                if (value == false) {
                    Invalidate(ValidationTypes.ObjectTransparency);
                }
            }
        }
        [Category("Display Settings")]
        [DisplayName("Hide Vertices")]
        [Description("If TRUE we disable the vertex display on the object")]
        public bool HideVertices {
            get { return m_disableVertexDisplayOnMesh; }
            set {
                m_disableVertexDisplayOnMesh = value;
                if (value == false) {
                    Invalidate(ValidationTypes.ObjectTransparency);
                }
            }
        }
        [Description("If TRUE we disable the polygon edge display on the object")]
        [DisplayName("Hide Polygons")]
        [Category("Display Settings")]
        public bool HideTriangles {
            get { return m_disablePolygonalEdgeOnMesh; }
            set {
                m_disablePolygonalEdgeOnMesh = value;
                Invalidate(ValidationTypes.TessellatedCache);
            }
        }
        /// <summary>
        /// Public and shared by all section settings. An extent whose size vector has length 0 is
        /// taken to mean never placed, and that triggers ResetSectionPlacement.
        /// </summary>
        public IwExtent3d SectionBoundingBox = new IwExtent3d();
        public IwAxis2Placement SectionTransformation = new IwAxis2Placement(false);

        /// <summary>
        /// Copies the local bounding box and enlarges it with ExpandRelative(0.01). It then puts
        /// the section frame at the box centre with the world X and Y axes, and invalidates
        /// transparency so the display is redrawn.
        /// </summary>
        public void ResetSectionPlacement() {
            SectionBoundingBox = LocalBoundingBox;
            SectionBoundingBox.ExpandRelative(0.01);
            SectionTransformation.Origin = SectionBoundingBox.Center();
            SectionTransformation.SetCanonical(SectionBoundingBox.Center(), IwVector3d.UnitX, IwVector3d.UnitY);
            Invalidate(ValidationTypes.ObjectTransparency);
        }
        private bool m_showSectionDisplay = false;
        private bool m_showSectionCutaway = false;
        private bool m_flipSectionCutaway = false;

        [Browsable(false)]
        [Description("If TRUE we enable planar cross section display")]
        [Category("Display Settings")]
        [DisplayName("Show Sections")]
        public bool ShowSections {
            get { return m_showSectionDisplay; }
            set {
                m_showSectionDisplay = value;
                IwgfxInterface.EnableTransparency(m_xraySections && m_showSectionDisplay, true);
                if (m_showSectionDisplay) {
                    if (SectionBoundingBox.GetSize().Length() == 0.0) {
                        ResetSectionPlacement();
                    }
                }
                Invalidate(ValidationTypes.ObjectTransparency);
            }
        }
        [Browsable(false)]
        [Category("Display Settings")]
        [DisplayName("Show Section Cutaway")]
        [Description("If TRUE we enable cutaway section Display")]
        public bool SectionShowCutaway {
            get { return m_showSectionCutaway; }
            set {
                m_showSectionCutaway = value;
                if (m_showSectionCutaway) {
                    if (SectionBoundingBox.GetSize().Length() == 0.0) {
                        ResetSectionPlacement();
                    }
                }
                Invalidate(ValidationTypes.ObjectTransparency);
            }
        }
        [Browsable(false)]
        [Category("Display Settings")]
        [DisplayName("Flip Section Cutaway")]
        [Description("If TRUE we reverse side of cutaway section")]
        public bool SectionFlipCutaway {
            get { return m_flipSectionCutaway; }
            set {
                m_flipSectionCutaway = value;
                if (m_showSectionCutaway) {
                    if (SectionBoundingBox.GetSize().Length() == 0.0) {
                        ResetSectionPlacement();
                    }
                }
                Invalidate(ValidationTypes.ObjectTransparency);
            }
        }
        private bool m_xraySections = false;
        [Browsable(false)]
        [Category("Display Settings")]
        [Description("If TRUE we enable X-Ray mode on section display")]
        [DisplayName("X-Ray Sections")]
        public bool XRaySections {
            get { return m_xraySections; }
            set {
                m_xraySections = value;
                IwgfxInterface.EnableTransparency(m_xraySections && m_showSectionDisplay, true);
                if (m_showSectionDisplay) {
                    if (m_xraySections) {
                        Transparency = .99;
                    }
                    else {
                        Transparency = 1.0;
                    }
                }
                if (m_showSectionDisplay) {
                    if (SectionBoundingBox.GetSize().Length() == 0.0) {
                        ResetSectionPlacement();
                    }
                    Invalidate(ValidationTypes.ObjectTransparency);
                }
            }
        }
        [DisplayName("Number of Sections")]
        [Description("Controls the number of sections shown when showing section display")]
        [Category("Display Settings")]
        [Browsable(false)]
        public int NumberOfSections {
            get { return m_numSections; }
            set {
                m_numSections = value;
                if (m_showSectionDisplay) {
                    Invalidate(ValidationTypes.ObjectTransparency);
                }
            }
        }
        [Browsable(false)]
        [DisplayName("Section Z-Axis")]
        [Description("If TRUE we turn on sectioning of the Z axis")]
        [Category("Display Settings")]
        public bool SectionZAxis {
            get { return m_sectionZAxis; }
            set {
                m_sectionZAxis = value;
                if (m_showSectionDisplay) {
                    if (SectionBoundingBox.GetSize().Length() == 0.0) {
                        ResetSectionPlacement();
                    }
                    Invalidate(ValidationTypes.ObjectTransparency);
                }
            }
        }
        private bool m_sectionXAxis;
        [Category("Display Settings")]
        [DisplayName("Section X-Axis")]
        [Description("If TRUE we turn on sectioning of the X axis")]
        [Browsable(false)]
        public bool SectionXAxis {
            get { return m_sectionXAxis; }
            set {
                m_sectionXAxis = value;
                if (m_showSectionDisplay) {
                    if (SectionBoundingBox.GetSize().Length() == 0.0) {
                        ResetSectionPlacement();
                    }
                    Invalidate(ValidationTypes.ObjectTransparency);
                }
            }
        }
        private bool m_sectionYAxis;
        [Browsable(false)]
        [Category("Display Settings")]
        [DisplayName("Section Y-Axis")]
        [Description("If TRUE we turn on sectioning of the Y axis")]
        public bool SectionYAxis {
            get { return m_sectionYAxis; }
            set {
                m_sectionYAxis = value;
                if (m_showSectionDisplay) {
                    if (SectionBoundingBox.GetSize().Length() == 0.0) {
                        ResetSectionPlacement();
                    }
                    Invalidate(ValidationTypes.ObjectTransparency);
                }
            }
        }
        [Browsable(false)]
        public string Status {
            get { return status; }
            set {
                status = value;
                NotifyPropertyChanged(status);
            }
        }
        /// <summary>
        /// Faces and edges start visible, while vertices start hidden (m_disableVertexDisplayOnMesh
        /// is true).
        /// </summary>
        private bool m_disableFaceOnMesh = false;
        private bool m_disableWireframeOnMesh = false;
        [Browsable(false)]
        public GraphicsCache GraphicCache {
            get { return m_GraphicCache; }
            set { m_GraphicCache = value; }
        }
        [Browsable(false)]
        public virtual ObjectOffsetType ObjectOffset {
            get { return objectOffset; }
            set {
                IwVector3d currentOrgin = NodePlacement.Origin;
                objectOffset = value;
                IwExtent3d objectBoundingBox = LocalBoundingBox;
                switch (objectOffset) {
                    case ObjectOffsetType.ObjectCenter:
                        currentOrgin = objectBoundingBox.Evaluate(0.5, 0.5, 0.5);
                        break;
                    case ObjectOffsetType.MinimumXYZ:
                        currentOrgin = objectBoundingBox.Evaluate(0.0, 0.0, 0.0);
                        break;
                    case ObjectOffsetType.MinimumYZMaxumumX:
                        currentOrgin = objectBoundingBox.Evaluate(1.0, 0.0, 0.0);
                        break;
                    case ObjectOffsetType.MinimumXZMaximumY:
                        currentOrgin = objectBoundingBox.Evaluate(0.0, 1.0, 0.0);
                        break;
                    case ObjectOffsetType.MinimumZMaximumXY:
                        currentOrgin = objectBoundingBox.Evaluate(1.0, 1.0, 0.0);
                        break;
                    case ObjectOffsetType.MinimumXYMaximumZ:
                        currentOrgin = objectBoundingBox.Evaluate(0.0, 0.0, 1.0);
                        break;
                    case ObjectOffsetType.MinimumYMaximumXZ:
                        currentOrgin = objectBoundingBox.Evaluate(1.0, 0.0, 1.0);
                        break;
                    case ObjectOffsetType.MaximumXYZ:
                        currentOrgin = objectBoundingBox.Evaluate(1.0, 1.0, 1.0);
                        break;
                    case ObjectOffsetType.MinimumXMaximumYZ:
                        currentOrgin = objectBoundingBox.Evaluate(0.0, 1.0, 1.0);
                        break;
                    case ObjectOffsetType.MinimumYCenterXZ:
                        currentOrgin = objectBoundingBox.Evaluate(0.5, 0.0, 0.5);
                        break;
                    case ObjectOffsetType.MinimumXCenterYZ:
                        currentOrgin = objectBoundingBox.Evaluate(0.0, 0.5, 0.5);
                        break;
                    case ObjectOffsetType.MinimumZCenterXY:
                        currentOrgin = objectBoundingBox.Evaluate(0.5, 0.5, 0.0);
                        break;
                    // This case takes the maximum of the second parameter and centres the first
                    // and third, as (0.5, 1, 0.5) shows.
                    case ObjectOffsetType.MaximumYCenterYZ:
                        currentOrgin = objectBoundingBox.Evaluate(0.5, 1.0, 0.5);
                        break;
                    case ObjectOffsetType.MaximumZCenterXY:
                        currentOrgin = objectBoundingBox.Evaluate(0.5, 0.5, 1.0);
                        break;
                }
                if (objectOffset == ObjectOffsetType.NoOffset) {
                    NodePivotPlacement = new IwAxis2Placement(false);
                }
                else {
                    NodePivotPlacement = new IwAxis2Placement(currentOrgin);
                }
                // The gizmo is looked up twice by name. The refresh happens only when the open
                // context has one called "ObjectGizmo".
                if (Global.OpenContext.ObjectExec.GetGizmo("ObjectGizmo") != null) {
                    ObjectExecutive.UpdateGizmoFromNode(this, Global.OpenContext.ObjectExec.GetGizmo("ObjectGizmo") as TransformGizmo);
                }
            }
        }
        [Browsable(false)]
        public IwColor ObjectColor {
            get { return IwColor.FromScRgb((float)m_objectColor.w, (float)m_objectColor.x, (float)m_objectColor.y, (float)m_objectColor.z); }
            set {
                m_objectColor.x = value.ScR;
                m_objectColor.y = value.ScG;
                m_objectColor.z = value.ScB;
                m_objectColor.w = value.ScA;
            }
        }
        [Browsable(false)]
        public IwTArray<MaterialInstance> Materials = new IwTArray<MaterialInstance>();

        #endregion

        #region Constructors
        /// <summary>
        /// Turns on depth buffering and turns off culling. It calls Gfx.ChangeCurrentColor before
        /// reading Gfx.CurrentColor, so the object takes the colour set by that call.
        /// </summary>
        public GraphicObject(Node parent)
            : base(parent) {
                ZBufferEnabled = true;
                CullMode = Cull.None;
                Gfx.ChangeCurrentColor();
                ObjectColor = new IwColor(Gfx.CurrentColor.A, Gfx.CurrentColor.R, Gfx.CurrentColor.G, Gfx.CurrentColor.B);
                DepthMode = DepthMode.NoDepthOffset;
        }
        /// <summary>
        /// Chains to the parent constructor with no parent. It sets DepthMode again, which that
        /// constructor already did.
        /// </summary>
        public GraphicObject()
            : this((Node)null) {
            DepthMode = DepthMode.NoDepthOffset;
        }
        /// <summary>
        /// Takes only ZBufferEnabled and CullMode from the source, and resets DepthMode. The other
        /// fields of this class start at their initial values in this constructor.
        /// </summary>
        public GraphicObject(GraphicObject source, CopyConstructorFlags flags)
            : base(source, flags) {
            ZBufferEnabled = source.ZBufferEnabled;
            CullMode = source.CullMode;
            DepthMode = DepthMode.NoDepthOffset;
        }
        #endregion


        /// <summary>
        /// Disposes the graphics cache only on an explicit dispose and only once. The base class is
        /// disposed in the finally block even if the cache dispose throws.
        /// </summary>
        protected override void Dispose(bool disposing) {
            try {
                if (!disposed) {
                    if (disposing) {
                        if (m_GraphicCache != null) {
                            m_GraphicCache.Dispose();
                            m_GraphicCache = null;
                        }
                    }
                }
            }
            finally {
                base.Dispose(disposing);
            }
            disposed = true;
        }

        #region Serialization methods
        /// <summary>
        /// Runs before the stream's field values are applied. Field initializers do not run during
        /// deserialization, so this gives older streams that lack the optional field a value of
        /// true.
        /// </summary>
        [OnDeserializing]
        void OnDeserializingInit(StreamingContext sc) {
            m_disablePolygonalEdgeOnMesh = true;
        }
        #endregion

        #region GDS methods
        /// <summary>
        /// Passes the request on to the cache. It does nothing while no cache exists.
        /// </summary>
        public virtual void ReleaseDeviceMemory() {
            if (GraphicCache != null) {
                GraphicCache.ReleaseDeviceMemory();
            }
        }
        /// <summary>
        /// Resizes Materials to the definition count. For each definition it creates a material
        /// from the HighlightedTextured template and assigns the definition. The material is added
        /// to the context's MaterialContainer before its non-serialized parts are initialized. The
        /// result is stored at the same index.
        /// </summary>
        public void SetupMaterials(IwTArray<IwMaterialDefinition> materials) {
            Materials.SetSize(materials.Size);
            for (int i = 0; i < materials.Size; i++) {
                IwMaterialDefinition matdef = materials[i];
                MaterialTemplate temp = Global.OpenContext.MaterialTemlateContainer[BuiltinMaterialType.HighlightedTextured];
                Material mat = temp.Instantiate();
                mat.MaterialInformation = matdef;
                Global.OpenContext.MaterialContainer.AddChild(mat);
                mat.InitializeNonSerializedComponents(Global.OpenContext);
                Materials[i] = new MaterialInstance(mat, 5);
            }
        }

        /// <summary>
        /// Fills slots in the fixed order white, texture, green, blue, cyan, yellow, returning as
        /// soon as the requested count is reached. For example, 3 gives white, texture and green.
        /// Counts above six leave the later slots unassigned by this method.
        /// </summary>
        public void SetupMaterials(int numberMaterials) {
            Materials.SetSize(numberMaterials);
            Materials[0] = new MaterialInstance(Global.OpenContext.MaterialContainer.BasicWhite, 5);
            if (numberMaterials == 1) {
                return;
            }
            Materials[1] = new MaterialInstance(Global.OpenContext.MaterialContainer.BasicTexture, 5);
            if (numberMaterials == 2) {
                return;
            }
            Materials[2] = new MaterialInstance(Global.OpenContext.MaterialContainer.BasicGreen, 5);
            if (numberMaterials == 3) {
                return;

            }
            Materials[3] = new MaterialInstance(Global.OpenContext.MaterialContainer.BasicBlue, 5);
            if (numberMaterials == 4) {
                return;
            }
            Materials[4] = new MaterialInstance(Global.OpenContext.MaterialContainer.BasicCyan, 5);
            if (numberMaterials == 5) {
                return;
            }
            Materials[5] = new MaterialInstance(Global.OpenContext.MaterialContainer.BasicYellow, 5);
        }

        /// <summary>
        /// Hook called by UpdateGraphicCache whenever a checked cache flag is invalid. It does
        /// nothing here, so derived classes build their meshes in it.
        /// </summary>
        public virtual void UpdateMeshes() {
        }
        #endregion

        #region Graphics methods
        /// <summary>
        /// Adds up the point counts of screen-space edge caches whose type is Edges. Other mesh
        /// caches are skipped. The cache must already exist, because MeshCaches is read without a
        /// null check.
        /// </summary>
        public int GetTotalWireframePoints() {
            int wirecount = 0;
            foreach (AbsGraphicsCacheMesh m in m_GraphicCache.MeshCaches) {
                AbsScreenSpaceEdgeGCM ec = m as AbsScreenSpaceEdgeGCM;
                if (ec != null && ec.CacheType == GraphicsCacheObjType.Edges) {
                    wirecount = wirecount + ec.Points.Size;
                }
            }
            return wirecount;
        }
        /// <summary>
        /// Returns TRUE if object can be drawn.  Derived classes will identify
        /// if they are valid by overriding this function.
        /// </summary>
        public virtual bool IsValidGraphicObject() {
            return true;
        }
        /// <summary>
        /// Set all the graphics cache and pre-defined GT mesh attributes.
        /// </summary>
        /// <param name="staticMeshModified">
        /// Set to TRUE if edits are made to a IfgtMesh, set to FALSE if
        /// the IfgtMesh is static.
        /// </param>
        public virtual void SetAllMeshesAttributes(bool staticMeshModified = true) {
        }
        /// <summary>
        /// Tessellates to set point array, normal array, status and edge arrays.  Used for
        /// graphics caching.
        /// </summary>
        public virtual void UpdateGraphicCache() {
            //Attempt to update the object, if we cannot tessellate the object, quit
            try {
                // On first use, creates the cache and marks the tessellation, picking, rendering,
                // edge and transform flags invalid, so the check below triggers a full build.
                if (m_GraphicCache == null) {
                    m_GraphicCache = new GraphicsCache();
                    Invalidate(ValidationTypes.TessellatedCache | ValidationTypes.PickableCache |
                        ValidationTypes.GraphicsCacheNormalTransform | ValidationTypes.RenderableCache |
                        ValidationTypes.ScreenSpaceEdgeCache | ValidationTypes.BIMIsValid |
                        ValidationTypes.GraphicsCacheTransform | ValidationTypes.DownLoadedCache);
                }
                // DownLoadedCache and ScreenSpaceEdgeCache are checked but not validated below.
                // While they stay invalid, UpdateMeshes runs on every call unless an override
                // validates them.
                if (!IsValid(ValidationTypes.PickableCache) ||
                    !IsValid(ValidationTypes.RenderableCache) ||
                    !IsValid(ValidationTypes.SelectCache) ||
                    !IsValid(ValidationTypes.HighlightCache) ||
                    !IsValid(ValidationTypes.GraphicsCacheTransform) ||
                    !IsValid(ValidationTypes.ObjectTransparency) ||
                    !IsValid(ValidationTypes.DownLoadedCache) ||
                    !IsValid(ValidationTypes.ScreenSpaceEdgeCache)) {

                    UpdateMeshes();
                    Validate(ValidationTypes.GraphicsCacheTransform);
                    Validate(ValidationTypes.PickableCache);
                    Validate(ValidationTypes.RenderableCache);
                    Validate(ValidationTypes.SelectCache);
                    Validate(ValidationTypes.HighlightCache);
                    Validate(ValidationTypes.ObjectTransparency);
                }
            }
            catch {
                // Any exception is swallowed after the assert message. The flags stay invalid, so
                // the next call retries the update.
                IwAssert.Message("Tessellation failed");
            }
        }
        /// <summary>
        /// Notifies that the attributes of the object have changed.
        /// Invalidates the cached data of the object and updates the node.
        /// </summary>
        public override void Edited() {
            // Marks every cache flag invalid and then updates the node. The next draw or pick
            // rebuilds the meshes through UpdateGraphicCache.
            Invalidate(ValidationTypes.BIMIsValid | ValidationTypes.BoundingBoxCache | ValidationTypes.TransformCache |
                ValidationTypes.RenderableCache | ValidationTypes.TessellatedCache | ValidationTypes.GraphicsCacheTransform |
                ValidationTypes.GraphicsCacheNormalTransform | ValidationTypes.PickableCache | ValidationTypes.SelectCache |
                ValidationTypes.HighlightCache | ValidationTypes.ObjectTransparency | ValidationTypes.DownLoadedCache |
                ValidationTypes.ScreenSpaceEdgeCache);
            UpdateNode();
        }

        /// <summary>
        /// Render the Power Object
        /// </summary>
        /// <param name="viewport">
        /// the current view where the object will be displayed, not really used
        /// we use global.ActiveViewport instead
        /// </param>
        /// <param name="drawingMode">allows us to differentiate how we draw objects.</param>
        public override void Render(Viewport viewport, DrawingMode drawingMode) {
            // The viewport argument is not used. After UpdateNodeGraphicsCache the cache exists,
            // because UpdateGraphicCache creates it when it is missing.
            UpdateNodeGraphicsCache();
            m_GraphicCache.Draw(this);
        }
        /// <summary>
        /// Updates the node first so the transforms are current. For VPGABrepObject it also creates
        /// the cache if needed and sets both display and picking to curves and mesh on every call
        /// before updating the cache.
        /// </summary>
        public void UpdateNodeGraphicsCache() {
            UpdateNode();
            VPGABrepObject brepobj = this as VPGABrepObject;

            if (brepobj != null) {
                if (m_GraphicCache == null) {
                    m_GraphicCache = new GraphicsCache();
                    Invalidate(ValidationTypes.TessellatedCache | ValidationTypes.PickableCache |
                        ValidationTypes.GraphicsCacheNormalTransform | ValidationTypes.RenderableCache |
                        ValidationTypes.ScreenSpaceEdgeCache | ValidationTypes.BIMIsValid |
                        ValidationTypes.GraphicsCacheTransform | ValidationTypes.DownLoadedCache);
                }
                m_GraphicCache.DisplayType = GraphicsCacheDisplayType.BothCurveAndMesh;
                m_GraphicCache.PickingType = GraphicsCachePickingType.BothCurveAndMesh;
            }
            UpdateGraphicCache();//my graphic cache
        }
        /// <summary>
        /// Remove the Power Object from Selection
        /// </summary>
        public override void SelectionOff() {
            // Selection state is kept by the open context's ObjectExec, not by the object.
            Global.OpenContext.ObjectExec.SelectCallbackRemoveObject(this);
        }
        /// <summary>
        /// Select the Power Object
        /// </summary>
        /// <param name="action">Select constants found in Selection.cs ( action to take when selecting, e.g. set selection, toggle, etc )
        /// NOTE: can OR these together to effect more than one action.
        /// </param>
        public override void SelectionOn(SelectAction action) {
            // The action, which may combine several flags, is passed unchanged to ObjectExec.
            Global.OpenContext.ObjectExec.SelectCallbackAddObject(this, action);
        }
        /// <summary>
        /// Snaps to an object, but must override to function otherwise it gives no results
        /// </summary>
        /// <param name="selectedPoint"></param>
        /// <param name="previousPoint"></param>
        /// <param name="optSnappingParameters"></param>
        /// <param name="pickingFilter"></param>
        /// <param name="snappedPoint"></param>
        /// <returns></returns>
        public virtual Boolean Snap(IwSelectedPoint selectedPoint, IwSelectedPoint previousPoint,
                                            IwSnappingParameters optSnappingParameters, IwSubObjectFilterType pickingFilter, out IwSelectedPoint snappedPoint) {
            // Default for objects without snapping: no point is produced and false is returned.
            snappedPoint = null;
            return false;
        }
        /// <summary>
        /// Fires a ray at the object
        /// </summary>
        /// <param name="rayPoint">Location in 3D space</param>
        /// <param name="rayVector">Direction ray is pointing</param>
        /// <param name="rayHit">Information about the hit</param>
        /// <returns></returns>
        public virtual Boolean RayFire(IwVector3d rayPoint, IwVector3d rayVector, out SelectionHit rayHit) {
            // Only VPGASubDObject ray-fires into the cache, after updating it. Every other type
            // returns false with an empty SelectionHit.
            UpdateGraphicCache();
            VPGASubDObject subDObj = this as VPGASubDObject;
            if (subDObj != null) {
                SubDExecutive subDExec = subDObj.SubDExec;
                return m_GraphicCache.RayFire(rayPoint, rayVector, this, out rayHit);
            }
            rayHit = new SelectionHit();
            return false;
        }
        /// <summary>
        /// Picks the object
        /// </summary>
        /// <param name="subObjType">the sub-object type (Object,Face,Edge or Vertex)</param>
        /// <param name="x">X pixel value to pick on</param>
        /// <param name="y">Y pixel value to pick on</param>
        /// <returns></returns>
        public virtual bool Pick(SubObjectType subObjType, Int32 x, Int32 y) {
            // Maps the sub-object type to a filter, with unknown types treated as Object. It then
            // clears the bits for hidden edges, vertices or faces. If nothing remains it returns
            // false without picking. Any exception also yields false.
            IwSubObjectFilterType pickingFilter;
            switch (subObjType) {
                case (SubObjectType.Object):
                    pickingFilter = IwSubObjectFilterType.Object;
                    break;
                case (SubObjectType.Vertex):
                    pickingFilter = IwSubObjectFilterType.Vertex;
                    break;
                case (SubObjectType.Edge):
                    pickingFilter = IwSubObjectFilterType.Edge;
                    break;
                case (SubObjectType.Face):
                    pickingFilter = IwSubObjectFilterType.Face;
                    break;
                default:
                    pickingFilter = IwSubObjectFilterType.Object;
                    break;
            }
            try {
                if (this.HideEdges) {
                    pickingFilter &= ~IwSubObjectFilterType.Edge;
                }
                if (this.HideVertices) {
                    pickingFilter &= ~IwSubObjectFilterType.Vertex;
                }
                if (this.HideFaces) {
                    pickingFilter &= ~IwSubObjectFilterType.Face;
                }

                if (pickingFilter != IwSubObjectFilterType.None) {
                    // This reaches the four-argument Pick with pickMirror false. In this class
                    // that overload asserts, so subclasses must override one of them.
                    return Pick(pickingFilter, x, y);

                }
                return false;
            }
            catch {
                return false;
            }
        }
        /// <summary>
        /// Picks the object.
        /// This version is used when the function was not called from ObjectExec and
        /// needs to add the mirrored function to the selection.
        /// </summary>
        /// <param name="subObjFilter">the picking filter for the sub-object type (Object,
        /// Face,Edge or Vertex)</param>
        /// <param name="x">X pixel value to pick on</param>
        /// <param name="y">Y pixel value to pick on</param>
        /// <param name="pickMirror"></param>
        /// <returns></returns>
        public virtual bool Pick(IwSubObjectFilterType subObjFilter, Int32 x, Int32 y, bool pickMirror) {
            // Base version signals failure through IwAssert.Fails and returns false. Derived
            // classes provide the real pick.
            IwAssert.Fails();
            return false;
        }
        /// <summary>
        /// Picks the object
        /// </summary>
        /// <param name="subObjFilter">the picking filter for the sub-object type (Object,
        /// Face,Edge or Vertex)</param>
        /// <param name="x">X pixel value to pick on</param>
        /// <param name="y">Y pixel value to pick on</param>
        /// <returns></returns>
        public virtual bool Pick(IwSubObjectFilterType subObjFilter, Int32 x, Int32 y) {
            // Non-mirror pick: forwards with pickMirror set to false.
            bool returnVal = this.Pick(subObjFilter, x, y, false);
            return returnVal;
        }
        /// <summary>
        /// pick with the box geometry, not retained mode
        /// </summary>
        /// <param name="screenX"></param>
        /// <param name="screenY"></param>
        /// <param name="pickingFilter"></param>
        /// <returns></returns>
        public virtual bool PickWithGeometry(Int32 screenX, Int32 screenY,
                IwSubObjectFilterType pickingFilter) {
            // Base version signals failure through IwAssert.Fails and returns false. Derived
            // classes provide the real pick.
            IwAssert.Fails();
            return false;
        }
        /// <summary>
        /// Performs a pick operation on the GraphicObject
        /// </summary>
        /// <param name="screenX">X pixel value to pick on</param>
        /// <param name="screenY">Y pixel value to pick on</param>
        /// <param name="pickingFilter">the picking filter for the subobject type (IwSubObjectFilterType.Object,IwSubObjectFilterType.Face,IwSubObjectFilterType.Edge or IwSubObjectFilterType.Vertex)</param>
        /// <returns></returns>
        public virtual bool Pick(Int32 screenX, Int32 screenY, IwSubObjectFilterType pickingFilter) {
            // Reads the world matrix, brings the cache up to date, and makes the matrix the global
            // world transform for the pick. The object itself is the highlight target. The finally
            // block resets the global transform even when picking throws.
            try {
                IwMatrix myXform = this.WorldTransformMatrix;
                this.UpdateGraphicCache();
                Global.SetCurrentWorldTransform(myXform);

                bool subObjOut = false;
                return this.m_GraphicCache.Pick(screenX, screenY, this, myXform, subObjOut);
            }
            finally {
                Global.ReSetCurrentWorldTransform();
            }
        }
        /// <summary>
        /// Performs a pick operation on the GraphicObject
        /// </summary>
        /// <param name="screenX">X pixel value to pick on</param>
        /// <param name="screenY">Y pixel value to pick on</param>
        /// <param name="objectToHilight">(optional) object used to do the hilight.  Used when 
        /// there are multiple objects being picked.</param>
        /// <returns></returns>
        public virtual bool Pick(Int32 screenX, Int32 screenY, GraphicObject objectToHilight = null) {
            // Sets the viewport transform directly from the SlimDX form of the matrix, but resets
            // through ReSetCurrentWorldTransform like the overload above. When no highlight object
            // is given, this object is used.
            try {
                IwMatrix myXform = this.WorldTransformMatrix;
                this.UpdateGraphicCache();
                Global.ActiveViewport.Transform = myXform.GetSlimDXMatrix();
                if (objectToHilight == null) {
                    objectToHilight = this;
                }

                Boolean subObjOut = false;
                return this.m_GraphicCache.Pick(screenX, screenY, objectToHilight, myXform, subObjOut);
            }
            finally {
                Global.ReSetCurrentWorldTransform();
            }
        }


        /// <summary>
        /// Creates a PseudoBox (bounding-box) from the pixel positions given.
        /// View volume is placed in nodespace of the object.
        /// Generally used in RubberBand Selection.
        /// </summary>
        /// <param name="x">Pixel x coordinate where the diagonal starts.  This must be less than max pixel width</param>
        /// <param name="y">Pixel y coordinate where the diagonal starts.  This must be less than max pixel height</param>
        /// <param name="x2">Pixel x coordinate where the diagonal ends.  This must be less than max pixel width</param>
        /// <param name="y2">Pixel y coordinate where the diagonal ends.  This must be less than max pixel height</param>
        /// <returns>Bounding-box ( PseudoBox ) of these coordinates in the shape of a segment of the ViewVolume</returns>
        public virtual IwPseudoBox CreateNodeSpacePseudoBox(Int32 x, Int32 y, Int32 x2, Int32 y2) {
            // Orders the two corners and widens a zero-width drag to one pixel. For example, x =
            // x2 = 50 gives minX 50 and maxX 51. It casts node-space rays through the four corners
            // and pulls each ray origin to the point nearest the centre of the object's bounding
            // sphere. The box takes axes from the screen edges and the view direction, and extends
            // 10 radii along that direction on each side.
            int minX = Math.Min(x, x2);
            int minY = Math.Min(y, y2);
            int maxX = Math.Max(x, x2);
            int maxY = Math.Max(y, y2);
            if (maxX == minX) {
                maxX = minX + 1;
            }
            if (maxY == minY) {
                maxY = minY + 1;
            }

            Global.SetCurrentWorldTransform(this.WorldTransformMatrix);
            //////
            IwVector3d rayOrigin, rayDir;
            // Rays are built in this object's node space, so the box can be tested against
            // untransformed node geometry.
            Global.ActiveViewport.CreateNodeSpaceRay(minX, minY, this, out rayOrigin, out rayDir);
            //////
            IwVector3d rayOrigin2, rayDir2;
            Global.ActiveViewport.CreateNodeSpaceRay(maxX, minY, this, out rayOrigin2, out rayDir2);
            //////
            IwVector3d rayOrigin3, rayDir3;
            Global.ActiveViewport.CreateNodeSpaceRay(minX, maxY, this, out rayOrigin3, out rayDir3);
            //////
            IwVector3d rayOrigin4, rayDir4;
            Global.ActiveViewport.CreateNodeSpaceRay(maxX, maxY, this, out rayOrigin4, out rayDir4);

            IwExtent3d objEx = LocalBoundingBox;
            IwVector3d sphereCenter;
            double radius;
            objEx.ComputeSphereBound(out sphereCenter, out radius);
            // Moves each corner onto the depth of the object. Rays that start far away would
            // otherwise spread the corners unevenly for perspective views.
            rayOrigin = IwGU.LineClosestPoint(rayOrigin, rayDir, sphereCenter);
            rayOrigin2 = IwGU.LineClosestPoint(rayOrigin2, rayDir2, sphereCenter);
            rayOrigin3 = IwGU.LineClosestPoint(rayOrigin3, rayDir3, sphereCenter);
            rayOrigin4 = IwGU.LineClosestPoint(rayOrigin4, rayDir4, sphereCenter);

            // Horizontal and vertical edges of the box at object depth. Both are measured from the
            // min/min corner.
            IwVector3d xVectorPreBasis = rayOrigin2 - rayOrigin;
            IwVector3d yVectorPreBasis = rayOrigin3 - rayOrigin;
            rayDir.Unitize();

            IwVector3d basisX;
            // Projecting onto the plane perpendicular to the first ray's direction makes the two
            // side axes orthogonal to the depth axis.
            IwGU.VectorProjectToPlane(xVectorPreBasis, rayDir, out basisX);
            IwVector3d basisY;
            IwGU.VectorProjectToPlane(yVectorPreBasis, rayDir, out basisY);
            double lenX = basisX.Length();
            double lenY = basisY.Length();
            // Fallback when a projected edge has nearly zero length, for example when the corners
            // collapse to one point. The side axes then become world X and Y.
            if (lenX < IwMath.EffectiveZero || lenY < IwMath.EffectiveZero) {
                //screwed up
                basisX.Set(1.0, 0.0, 0.0);
                basisY.Set(0.0, 1.0, 0.0);
            }
            basisX.Unitize();
            basisY.Unitize();

            IwPseudoBox pb = new IwPseudoBox();

            pb.Init();
            pb.SetBasis(basisX, basisY, rayDir);
            pb.AddPoint3d(rayOrigin);
            pb.AddPoint3d(rayOrigin2);
            pb.AddPoint3d(rayOrigin3);
            pb.AddPoint3d(rayOrigin4);
            // The two extra points stretch the box ten bounding-sphere radii in front of and
            // behind the corner, so it spans the whole object in depth.
            pb.AddPoint3d(rayOrigin - (10 * radius * rayDir));
            pb.AddPoint3d(rayOrigin + (10 * radius * rayDir));
            return pb;
        }
        /// <summary>
        /// Creates a PseudoBox (bounding-box) from the pixel positions given.
        /// View volume is placed in worldspace.
        /// Generally used in RubberBand Selection.
        /// </summary>
        /// <param name="x">Pixel x coordinate where the diagonal starts.  This must be less than max pixel width</param>
        /// <param name="y">Pixel y coordinate where the diagonal starts.  This must be less than max pixel height</param>
        /// <param name="x2">Pixel x coordinate where the diagonal ends.  This must be less than max pixel width</param>
        /// <param name="y2">Pixel y coordinate where the diagonal ends.  This must be less than max pixel height</param>
        /// <returns>Bounding-box ( PseudoBox ) of these coordinates in the shape of a segment of the ViewVolume</returns>
        public virtual IwPseudoBox CreateWorldSpacePseudoBox(Int32 x, Int32 y, Int32 x2, Int32 y2) {
            // Same steps as the node-space version, but with world-space rays and only three
            // corners. The min/min, max/min and min/max corners already fix both side axes. Ray
            // origins are used as returned, without moving them toward the object.
            int minX = Math.Min(x, x2);
            int minY = Math.Min(y, y2);
            int maxX = Math.Max(x, x2);
            int maxY = Math.Max(y, y2);
            if (maxX == minX) {
                maxX = minX + 1;
            }
            if (maxY == minY) {
                maxY = minY + 1;
            }

            Global.SetCurrentWorldTransform(this.WorldTransformMatrix);
            //////
            IwVector3d rayOrigin, rayDir;
            Global.ActiveViewport.CreateWorldSpaceRay64(minX, minY, out rayOrigin, out rayDir);
            //////
            IwVector3d rayOrigin2, rayDir2;
            Global.ActiveViewport.CreateWorldSpaceRay64(maxX, minY, out rayOrigin2, out rayDir2);
            //////
            IwVector3d rayOrigin3, rayDir3;
            Global.ActiveViewport.CreateWorldSpaceRay64(minX, maxY, out rayOrigin3, out rayDir3);

            IwVector3d xVectorPreBasis = rayOrigin2 - rayOrigin;
            IwVector3d yVectorPreBasis = rayOrigin3 - rayOrigin;
            rayDir.Unitize();

            IwVector3d basisX;
            IwGU.VectorProjectToPlane(xVectorPreBasis, rayDir, out basisX);
            IwVector3d basisY;
            IwGU.VectorProjectToPlane(yVectorPreBasis, rayDir, out basisY);
            double lenX = basisX.Length();
            double lenY = basisY.Length();
            if (lenX < IwMath.EffectiveZero || lenY < IwMath.EffectiveZero) {
                //screwed up
                basisX.Set(1.0, 0.0, 0.0);
                basisY.Set(0.0, 1.0, 0.0);
            }
            basisX.Unitize();
            basisY.Unitize();

            IwPseudoBox pb = new IwPseudoBox();

            pb.Init();
            pb.SetBasis(basisX, basisY, rayDir);
            pb.AddPoint3d(rayOrigin);
            pb.AddPoint3d(rayOrigin2);
            pb.AddPoint3d(rayOrigin3);
            // Depth is fixed at a million units each way along the unit view direction,
            // independent of the object's size.
            pb.AddPoint3d(rayOrigin - (1e6 * rayDir));
            pb.AddPoint3d(rayOrigin + (1e6 * rayDir));
            return pb;
        }
        /// <summary>
        /// Used to determine if an object is within a world space bounding-box
        /// </summary>
        /// <param name="box">Box to check</param>
        /// <param name="fullyInside">If TRUE checks only if all points are inside, FALSE checks only if a point is inside</param>
        /// <returns></returns>
        public virtual bool IsInsideOf(IwPseudoBox box, bool fullyInside) {
            // Delegates to the cache using the node placement and scale. The cache must already
            // exist, and this call does not update it first.
            return this.GraphicCache.IsInsideOf(box, fullyInside, NodePlacement, NodeScale);
        }
        #endregion

        #region IwUndoable members
        /// <summary>
        /// Signature for callbacks that receive a GraphicsCache.
        /// </summary>
        public delegate void SetGraphicsCacheCallback(GraphicsCache cache);
        #endregion
    }
}
