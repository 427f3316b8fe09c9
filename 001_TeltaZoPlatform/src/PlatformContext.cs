/*
 * Holds the state of one open modelling session: the containers for viewports, materials, graphic
 * objects, animations, construction planes and gizmos, plus flags, hidden bodies and an in-memory
 * cache of file bytes. It also provides static helpers that turn geometry into graphics cache
 * meshes for display: breps, poly breps, subdivision breps, sketches and planes become shaded,
 * edge, point, hatch, normal and cross-section meshes. The constructor makes the instance the
 * global open context, so the Add methods, which reach containers through Global.OpenContext, act
 * on it. CreateMeshesOfBrep fills each brep object's face graphics caches, and the hatching and
 * polygon-edge helpers read those same caches. Fields marked NonSerialized are rebuilt by
 * InitializeNonSerializedComponents, which both the constructor and the deserialization callback
 * run before anything else.
 */
namespace TeltaZo.Platform
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;

    using TeltaZo.Power;
    using TeltaZo.IwGeometry;
    using TeltaZo.Poly;
    using TeltaZo.SubdivisionLibrary; 

    /// <summary>
    /// Concrete Context.
    /// </summary>
    [Serializable]
    public class PlatformContext : Context
    {
        // containers
        private ViewportContainer viewportContainer;
        /// <summary>
        /// Not serialized; rebuilt from Global.Device by InitializeNonSerializedComponents, or by
        /// InitializeComponent, so it stays null while no device exists.
        /// </summary>
        [NonSerialized]
        EffectContainer m_effectContainer;
        /// <summary>
        /// Not serialized; recreated when a device exists, and otherwise created on first read of
        /// MaterialTemlateContainer.
        /// </summary>
        [NonSerialized]
        MaterialTemplateContainer m_materialTemplateContainer;
        /// <summary>
        /// Serialized with the context; after deserialization its own non-serialized parts are
        /// restored through InitializeNonSerializedComponents(this), but only when a device is
        /// present.
        /// </summary>
        MaterialContainer m_materialContainer;
        /// <summary>
        /// Created by the constructor and never replaced except when Dispose sets it to null before
        /// disposing it.
        /// </summary>
        GraphicObjContainer m_graphicObjContainer;
        AnimationContainer m_animationContainer;
        /// <summary>
        /// Exposed through the ConstructionPlaneContainer property, whose setter lets callers
        /// replace it; Dispose disposes whatever instance is current.
        /// </summary>
        ConstructionPlaneContainer gridContainer;
        /// <summary>
        /// Not serialized; a new one is created on every InitializeNonSerializedComponents call,
        /// including after deserialization.
        /// </summary>
        [NonSerialized]
        GizmoContainer m_gizmoContainer;

        /// <summary>
        /// Creates the template container with this context on first read when none exists, so
        /// callers never get null even if no device was present at initialization.
        /// </summary>
        public MaterialTemplateContainer MaterialTemlateContainer
        {
            get
            {
                if (m_materialTemplateContainer == null)
                {
                    m_materialTemplateContainer = new MaterialTemplateContainer(this);
                }
                return m_materialTemplateContainer;
            }
        }

        /// <summary>
        /// Created lazily with this context on first read; Dispose only disposes it if something
        /// has read this property or deserialization restored it.
        /// </summary>
        public MaterialContainer MaterialContainer
        {
            get
            {
                if (m_materialContainer == null)
                {
                    m_materialContainer = new MaterialContainer(this);
                }
                return m_materialContainer;
            }
        }
        /// <summary>
        /// Plain flag kept for callers; nothing in this class reads it.
        /// </summary>
        public bool IsTempContext
        {
            get;
            set;
        }

        /// <summary>
        /// Backed by objectCenter, which starts at (0, 0, 40).
        /// </summary>
        public IwVector3d ObjectCenter
        {
            get { return objectCenter; }
            set { objectCenter = value; }
        }

        /// <summary>
        /// Backed by objectRadius, which starts at 50.
        /// </summary>
        public double ObjectRadius
        {
            get { return objectRadius; }
            set { objectRadius = value; }
        }

        /// <summary>
        /// Reset to false by InitializeNonSerializedComponents and again by the constructor, so
        /// every new or deserialized context starts unset.
        /// </summary>
        public bool IsContextSetToModelDoc
        {
            get;
            set;
        }

        /// <summary>
        /// Starts false in the constructor; after deserialization it keeps its serialized value.
        /// </summary>
        public bool IsEditingMode
        {
            get;
            set;
        }

        /// <summary>
        /// Starts false in the constructor.
        /// </summary>
        public bool IsPaused
        {
            get;
            set;
        }

        /// <summary>
        /// Starts at -1 in the constructor.
        /// </summary>
        public int CurrentEditObjectID
        {
            get;
            set;
        }

        /// <summary>
        /// Not serialized and reset to -1 on every initialization, so a deserialized context never
        /// carries over a render id from the session that saved it.
        /// </summary>
        [NonSerialized]
        public int RenderContextID;

        /// <summary>
        /// Public field also exposed through HiddenBodies; the constructor gives it an empty array
        /// and Dispose disposes it, so assigning null through the property would make Dispose
        /// throw.
        /// </summary>
        public IwTArray<byte[]> m_hiddenBodies;

        public IwTArray<byte[]> HiddenBodies
        {
            get { return m_hiddenBodies; }
            set { m_hiddenBodies = value; }
        }

        /// <summary>
        /// Rerolled on every InitializeNonSerializedComponents call, so a context loaded from a
        /// stream gets a new value rather than the saved one.
        /// </summary>
        public int PartID;

        /// <summary>
        /// Not serialized, so after deserialization the first read of CMController builds a fresh
        /// controller.
        /// </summary>
        [NonSerialized]
        private CommandModeController m_cmController = null;

        /// <summary>
        /// Builds the controller on first read and immediately pushes a PickingCommandMode as the
        /// bottom mode, so a newly obtained controller always has a mode on its stack.
        /// </summary>
        public CommandModeController CMController
        {
            get
            {
                if (m_cmController == null)
                {
                    m_cmController = new CommandModeController();
                    m_cmController.PushCommandMode(new PickingCommandMode(false, null));
                }
                return m_cmController;
            }
        }

        /// <summary>
        /// Not serialized; an arbitrary object reference the context only stores and hands back.
        /// </summary>
        [NonSerialized]
        private object m_userPage = null;

        public object UserPage
        {
            get { return m_userPage; }
            set { m_userPage = value; }
        }
        
        /// <summary>
        /// The constructor sets an empty list and Dispose sets null; a deserialized context keeps
        /// whatever list was saved.
        /// </summary>
        private System.Collections.Generic.List<byte[]> m_existing_PIDs = null;

        public System.Collections.Generic.List<byte[]> ExistingPIDs
        {
            get { return m_existing_PIDs; }
            set { m_existing_PIDs = value; }
        }

        /// <summary>
        /// Created by the constructor with this context and disposed by Dispose;
        /// CleanupBeforeNewCommand reaches it through Global.OpenContext rather than through this
        /// field.
        /// </summary>
        private ObjectExecutive objectExecutive = null;

        public ObjectExecutive ObjectExec
        {
            get { return objectExecutive; }
            set { objectExecutive = value; }
        }

        /// <summary>
        /// Parallel to m_memoryStreams: the name at index i belongs to the stream at index i, and
        /// SaveFileAsMemoryStream always grows both arrays together to keep that pairing.
        /// </summary>
        private IwTArray<string> m_fileNames = new IwTArray<string>();

        /// <summary>
        /// Each slot owns its MemoryStream; SaveFileAsMemoryStream disposes the old stream before
        /// replacing it.
        /// </summary>
        private IwTArray<System.IO.MemoryStream> m_memoryStreams = new IwTArray<System.IO.MemoryStream>();

        private IwVector3d objectCenter = new IwVector3d(0.0, 0.0, 40.0);

        private double objectRadius = 50.0;

        /// <summary>
        /// Reads the whole file into a new MemoryStream and stores it under the exact file name.
        /// The name is matched with string equality, so a repeated save of "a.bin" reuses and
        /// refreshes the same slot, while "a.bin" and "A.bin" get separate slots. Exceptions from
        /// File.ReadAllBytes propagate to the caller.
        /// </summary>
        public void SaveFileAsMemoryStream(string filename)
        {
            int nameIndex = -1;

            for (int ii = 0; ii < m_fileNames.Size; ++ii)
            {
                if (filename == m_fileNames[ii])
                {
                    // The old stream is disposed as soon as the name matches, before the new bytes
                    // are read.
                    m_memoryStreams[ii].Dispose();
                    nameIndex = ii;
                    break;
                }
            }

            // No slot matched, so a null placeholder and the name are appended together to keep
            // both arrays the same length; the new index is the old size, for example 2 when two
            // files were already stored.
            if (nameIndex == -1)
            {
                nameIndex = m_memoryStreams.Size;
                m_memoryStreams.Add(null);
                m_fileNames.Add(filename);
            }

            byte[] fileBytes = System.IO.File.ReadAllBytes(filename);

            // The stream wraps the byte array directly and starts at position zero.
            System.IO.MemoryStream ms = new System.IO.MemoryStream(fileBytes);
            m_memoryStreams[nameIndex] = ms;
        }

        /// <summary>
        /// Returns the first stored stream whose saved name contains the argument as a substring,
        /// in insertion order. For example, "model.bin" matches a stored "dir/model.bin". The
        /// stream instance itself is returned, so its position is shared between callers, and the
        /// method returns null when nothing matches.
        /// </summary>
        public System.IO.MemoryStream GetSavedMemoryStream(string filename)
        {
            for (int ii = 0; ii < m_fileNames.Size; ++ii)
            {
                if (m_fileNames[ii].Contains(filename))
                {
                    return m_memoryStreams[ii];
                }
            }
            return null;
        }

        /// <summary>
        /// Rebuilds every field that serialization skips; the constructor and OnDeserialized call
        /// it first. Effect and material-template containers, and the material container's runtime
        /// parts, are only rebuilt when Global.Device exists; the gizmo container, render id,
        /// model-document flag and PartID are reset unconditionally.
        /// </summary>
        public void InitializeNonSerializedComponents()
        {
            m_gizmoContainer = new GizmoContainer();

            if (Global.Device != null)
            {
                m_effectContainer = new EffectContainer(Global.Device);
                m_materialTemplateContainer = new MaterialTemplateContainer(this);

                if (m_materialContainer != null)
                {
                    // Only a container that already exists is reinitialized; a context that never
                    // created one gets it lazily from the MaterialContainer property.
                    m_materialContainer.InitializeNonSerializedComponents(this);
                }
            }

            RenderContextID = -1;
            IsContextSetToModelDoc = false;
            Random rnd = new Random();
            // Random.Next excludes its upper bound, so PartID falls in 1 to 99999; a new Random is
            // seeded on each call.
            PartID = rnd.Next(1, 100000);
        }

        /// <summary>
        /// Ends any active edit through the UI command before clearing the selection, so the edit
        /// finishes while its selection still exists. The selection cleared is that of
        /// Global.OpenContext, which is not necessarily this instance.
        /// </summary>
        public void CleanupBeforeNewCommand()
        {
            if (GlobalFramework.UICallback.CanExecuteCommand("EndEditingCommand"))
            {
                GlobalFramework.UICallback.ExecuteCommand("EndEditingCommand");
            }
            Global.OpenContext.ObjectExec.ClearSelection();
        }

        public void ResetWindows()
        {
            // Does nothing when no UI callback is registered, for example in a context built
            // before the UI exists.
            if (GlobalFramework.UICallback != null)
                GlobalFramework.UICallback.ResetObjectViewer();
        }

        /// <summary>
        /// Event raised after context is deserialized.
        /// </summary>
        /// <param name="context">Deserialization Context</param>
        [System.Runtime.Serialization.OnDeserialized]
        void OnDeserialized(System.Runtime.Serialization.StreamingContext context)
        {
            // Non-serialized containers must exist again before the object viewer is reset,
            // because the reset may read them.
            InitializeNonSerializedComponents(); 
            ResetWindows();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">Name of context.</param>
        /// <param name="parent">Parent node</param>
        public PlatformContext(string name, Node parent)
            : base(name, parent)
        {
            // Runs before Global.OpenContext is set and before the other containers exist, so the
            // gizmo, effect and template containers are ready first.
            InitializeNonSerializedComponents();

            // From here on, code that goes through Global.OpenContext, including the Add methods
            // below, reaches this new instance.
            Global.OpenContext = this;

            viewportContainer = new ViewportContainer(this);
            // The viewport container is the only container given an explicit name here.
            viewportContainer.Name = "ViewPort Container";

            this.IsContextSetToModelDoc = false;
            this.IsEditingMode = false;
            IsPaused = false;
            CurrentEditObjectID = -1;
            UserPage = null;
            ExistingPIDs = new System.Collections.Generic.List<byte[]>();
            // Both collections start empty rather than null, which Dispose relies on when it
            // disposes m_hiddenBodies.
            m_hiddenBodies = new IwTArray<byte[]>();

            m_animationContainer = new AnimationContainer(this);
            m_graphicObjContainer = new GraphicObjContainer(this);
            // Created after the graphic object container it works alongside, and before the
            // construction plane container.
            objectExecutive = new ObjectExecutive(this);          

            gridContainer = new ConstructionPlaneContainer(this);

            // Refreshes the object viewer once the context and all its containers are fully built.
            ResetWindows();
        }
        ///<summary>
        ///Add an Image Plane to the VPGAContainer.
        ///</summary>
        public VPGAImagePlaneObject AddImagePlane(IwBrep pBrep, DisplayParameters pTessParams)
        {
            // A null brep yields null and adds nothing; pTessParams is read directly, so it must
            // be non-null whenever pBrep is not.
            if (pBrep == null)
                return null;

            // The object is attached to the open context's graphic object container, which is this
            // instance only when it is the current Global.OpenContext.
            VPGAImagePlaneObject imagePlaneObj = new VPGAImagePlaneObject(Global.OpenContext.GraphicObjContainer, pBrep);
            imagePlaneObj.AngleToleranceDeg = pTessParams.m_dAngleTolDeg;
            imagePlaneObj.ChordHeightPercent = pTessParams.m_dChordHeightPercent;
            imagePlaneObj.MaxEdgeLengthPercent = pTessParams.m_dMaxEdgeLengthPercent;

            // Image planes show edges only in their surface-info display and start with edges
            // hidden.
            imagePlaneObj.SurfaceInfoDisplay = SurfaceInfoDisplayType.EdgesOnly;
            imagePlaneObj.HideEdges = true;

            // The pivot is set to the centre of the object's local box, since Evaluate(0.5, 0.5,
            // 0.5) picks the midpoint; a box from (0,0,0) to (10,4,2) gives a pivot at (5,2,1).
            IwExtent3d extent = imagePlaneObj.LocalBoundingBox;
            IwVector3d localCenter = extent.Evaluate(0.5, 0.5, 0.5);
            // The placement passed false is then translated to that centre before becoming the
            // pivot.
            IwAxis2Placement cornerPlacement = new IwAxis2Placement(false);
            cornerPlacement.Translate(localCenter);
            imagePlaneObj.NodePivotPlacement = cornerPlacement;

            // Making the new object the container's EditObject is the last step, so it is fully
            // configured before anything that reacts to the edit object sees it.
            Global.OpenContext.GraphicObjContainer.EditObject = imagePlaneObj;

            return imagePlaneObj;
        }
        ///<summary>
        ///Add a BREP to the VPGAContainer. 
        ///</summary>
        public VPGABrepObject AddBrep(IwBrep pBrep, DisplayParameters pTessParams)
        {
            // Same flow as AddImagePlane but builds a brep object: a null brep returns null, and
            // tessellation tolerances come from pTessParams, which must then be non-null.
            if (pBrep == null)
                return null;

            VPGABrepObject brepObj = new VPGABrepObject(Global.OpenContext.GraphicObjContainer, pBrep);
            brepObj.AngleToleranceDeg = pTessParams.m_dAngleTolDeg;
            brepObj.ChordHeightPercent = pTessParams.m_dChordHeightPercent;
            brepObj.MaxEdgeLengthPercent = pTessParams.m_dMaxEdgeLengthPercent;

            brepObj.SurfaceInfoDisplay = SurfaceInfoDisplayType.EdgesOnly;
            brepObj.HideEdges = true;

            // Pivot at the centre of the local bounding box, computed after the tessellation
            // settings are applied.
            IwExtent3d extent = brepObj.LocalBoundingBox;
            IwVector3d localCenter = extent.Evaluate(0.5, 0.5, 0.5);
            IwAxis2Placement cornerPlacement = new IwAxis2Placement(false);
            cornerPlacement.Translate(localCenter);
            brepObj.NodePivotPlacement = cornerPlacement;

            // The new brep becomes the open context's edit object.
            Global.OpenContext.GraphicObjContainer.EditObject = brepObj;

            return brepObj;
        }
        ///<summary>
        ///Add a BREP to the VPGAContainer along with its parent transform. 
        ///</summary>
        public VPGABrepObject AddBrep(IwBrep pBrep, DisplayParameters pTessParams, IwMatrix parentTransform, string name)
        {
            // Like the two-argument AddBrep, but the object is named and its node placement is
            // taken from parentTransform, including scale, before the pivot is set.
            if (pBrep == null)
                return null;

            VPGABrepObject brepObj = new VPGABrepObject(Global.OpenContext.GraphicObjContainer, pBrep,name);
            brepObj.AngleToleranceDeg = pTessParams.m_dAngleTolDeg;
            brepObj.ChordHeightPercent = pTessParams.m_dChordHeightPercent;
            brepObj.MaxEdgeLengthPercent = pTessParams.m_dMaxEdgeLengthPercent;

            brepObj.SurfaceInfoDisplay = SurfaceInfoDisplayType.EdgesOnly;
            brepObj.HideEdges = true;

            IwAxis2Placement cornerPlacement;
            // GetPlacementWithScale splits the parent matrix into a placement that keeps its
            // scale, which becomes the object's node placement.
            parentTransform.GetPlacementWithScale(out cornerPlacement);
            brepObj.NodePlacement = cornerPlacement;
            // The pivot still comes from the local bounding box, so it is the box centre in the
            // object's own frame, independent of the parent placement.
            IwExtent3d extent = brepObj.LocalBoundingBox;
            IwVector3d localCenter = extent.Evaluate(0.5, 0.5, 0.5);
            var pivotPlacementForObj = new IwAxis2Placement(false);
            pivotPlacementForObj.Translate(localCenter);
            brepObj.NodePivotPlacement = pivotPlacementForObj;

            Global.OpenContext.GraphicObjContainer.EditObject = brepObj;

            return brepObj;
        }

        /// <summary>
        /// Wraps a non-null mesh in a light-grey mesh object, attaches it to the open context's
        /// container and makes it the edit object; a null mesh returns null and changes nothing.
        /// </summary>
        public VPGAMeshObject AddMeshObjectToGraphicObjContainer(IwMesh mesh)
        {
            VPGAMeshObject polymeshObj = null;

            if (mesh != null)
            {
                polymeshObj = new VPGAMeshObject(Global.OpenContext.GraphicObjContainer, mesh, true);
                polymeshObj.ObjectColor = System.Windows.Media.Colors.LightGray;
                polymeshObj.DisplayMeshProperties = true;

                Global.OpenContext.GraphicObjContainer.EditObject = polymeshObj;

                return polymeshObj;
            }

            return null;
        }
        /// <summary>
        /// Builds the same light-grey mesh object but with a null container and without setting an
        /// edit object, so the result is not attached to any context.
        /// </summary>
        public VPGAMeshObject AddMeshObject(IwMesh mesh)
        {
            VPGAMeshObject polymeshObj = null;

            if (mesh != null)
            {
                polymeshObj = new VPGAMeshObject(null, mesh, true);
                polymeshObj.ObjectColor = System.Windows.Media.Colors.LightGray;
                polymeshObj.DisplayMeshProperties = true;

                return polymeshObj;
            }

            return null;
        }

        /// <summary>
        /// Wraps a poly brep in a subdivision object attached to the open context's container. With
        /// copyFrom, display, symmetry, subdivision, cull and fillet settings and the name are
        /// copied from it; otherwise defaults are white control-mesh display with edges hidden
        /// unless showWireframe is set. It does not make the object the edit object, and a null
        /// poly brep returns null without touching the viewport.
        /// </summary>
        public VPGASubDObject AddSubDObjectFromPolyBrep(IwPolyBrep pPolyBrep, bool showWireframe, bool hasGoodNormals, VPGASubDObject copyFrom = null)
        {
            VPGASubDObject subdObj = null;

            if (pPolyBrep != null)
            {
                subdObj = new VPGASubDObject(Global.OpenContext.GraphicObjContainer, pPolyBrep, null, true);
                if (copyFrom != null)
                {
                    subdObj.ObjectColor = copyFrom.ObjectColor;
                    subdObj.DisplayMode = copyFrom.DisplayMode;
                    subdObj.HighlightSubDMesh = copyFrom.HighlightSubDMesh;
                    subdObj.HideEdges = copyFrom.HideEdges;
                    subdObj.HideVertices = copyFrom.HideVertices;
                    subdObj.Name = copyFrom.Name;
                    subdObj.SubdivisionLevel = copyFrom.SubdivisionLevel;
                    subdObj.SymmetryPlane = copyFrom.SymmetryPlane;
                    subdObj.UsingSymmetry = copyFrom.UsingSymmetry;
                    subdObj.CullMode = copyFrom.CullMode;
                    subdObj.BothSidesOfSymmetryAreVisible = copyFrom.BothSidesOfSymmetryAreVisible;
                    subdObj.FilletPostProcessEnabled = copyFrom.FilletPostProcessEnabled;
                    // Snapping parameters are always created fresh rather than shared with
                    // copyFrom.
                    subdObj.SnappingParameters = new IwSnappingParameters(IwSnappingConstraintType.AdjacentToPreviousPoint);
                }
                else
                {
                    subdObj.ObjectColor = System.Windows.Media.Colors.White;
                    subdObj.DisplayMode = DisplayMode.ControlMesh;
                    subdObj.HighlightSubDMesh = false;
                    // Without copyFrom, edges are hidden exactly when the wireframe is not shown.
                    subdObj.HideEdges = !showWireframe;
                    subdObj.SnappingParameters = new IwSnappingParameters(IwSnappingConstraintType.AdjacentToPreviousPoint);
                }
                if (hasGoodNormals)
                {
                    // Only ever set to true here; false leaves the object's default untouched.
                    subdObj.AlreadyHasSmoothMesh = true;
                }

                // Changes the active viewport's wireframe display for every object in it, not just
                // the new one, whenever a poly brep is given.
                Global.ActiveViewport.DisplayWireframe = showWireframe;

                // The pivot is placed at the centre of the object's local bounding box, as in the
                // brep Add methods.
                IwExtent3d extent = subdObj.LocalBoundingBox;
                IwVector3d localCenter = extent.Evaluate(0.5, 0.5, 0.5);
                IwAxis2Placement cornerPlacement = new IwAxis2Placement(false);
                cornerPlacement.Translate(localCenter);
                subdObj.NodePivotPlacement = cornerPlacement;
            }
            return subdObj;
        }

        /// <summary>
        /// Builds a white control-mesh subdivision object with visible edges from an existing
        /// executive, attaches it to the open context's container and makes it the edit object; a
        /// null executive returns null.
        /// </summary>
        public VPGASubDObject AddSubDObject(SubDExecutive executive)
        {
            if (executive == null)
                return null;

            //Create a new VPGA SubD object and put in the context.
            VPGASubDObject subdObj = new VPGASubDObject(Global.OpenContext.GraphicObjContainer, executive);
            subdObj.ObjectColor = System.Windows.Media.Colors.White;
            subdObj.DisplayMode = DisplayMode.ControlMesh;
            subdObj.HighlightSubDMesh = false;
            subdObj.HideEdges = false;
            subdObj.SnappingParameters = new IwSnappingParameters(IwSnappingConstraintType.AdjacentToPreviousPoint);

            Global.OpenContext.GraphicObjContainer.EditObject = subdObj;

            return subdObj;
        }


        /// <summary>
        /// Flattens a poly brep into a point list and a triangle index list. Each vertex's
        /// UserIndex1 is overwritten with its position in points, and faces with more than four
        /// edges are triangulated inside the poly brep itself, so the caller's topology changes.
        /// Both output arrays are reset first.
        /// </summary>
        public static void ConvertPolyBrepToPointIndexList(IwPolyBrep polyBrep, IwTArray<IwVector3d> points, IwTArray<int> indices)
        {
            points.ReSet();
            indices.ReSet();

            IwTArray<IwPolyFace> scratchFaces = new IwTArray<IwPolyFace>();
            IwTArray<IwPolyFace> faces = new IwTArray<IwPolyFace>();
            IwTArray<IwPolyEdge> edges = new IwTArray<IwPolyEdge>();
            IwTArray<IwPolyVertex> verts = new IwTArray<IwPolyVertex>();

            polyBrep.GetPolyVertices(verts);

            for (int i = 0; i < verts.GetSize(); i++)
            {
                IwPolyVertex curVert = verts[i];
                // UserIndex1 records where the vertex's point lands in points, so the index pass
                // below can turn edges into point indices without a lookup.
                curVert.UserIndex1 = points.GetSize();
                points.Add(curVert.GetPoint());
            }

            polyBrep.GetPolyFaces(faces);

            for (int fNum = 0; fNum < faces.GetSize(); fNum++)
            {
                IwPolyFace curFace = faces[fNum];
                // The edges array is refilled for each face, so it only ever holds the current
                // face's edges.
                curFace.GetPolyEdges(edges);
                if (edges.Size > 4)
                {
                    // Faces with five or more edges are split inside the brep; scratchFaces only
                    // receives the new faces and is not read afterwards.
                    curFace.TriangulateNonPlanar(scratchFaces);
                }
            }
            
            // Faces are fetched again because triangulation replaced the large faces, and by now
            // every face should have three or four edges.
            polyBrep.GetPolyFaces(faces);
            for (int fNum = 0; fNum < faces.GetSize(); fNum++)
            {
                IwPolyFace curFace = faces[fNum];
                curFace.GetPolyEdges(edges);

                // The first triangle uses the start vertices of edges 0, 1 and 2, so face
                // orientation follows the edge loop.
                indices.Add(edges[0].StartVertex.UserIndex1);
                indices.Add(edges[1].StartVertex.UserIndex1);
                indices.Add(edges[2].StartVertex.UserIndex1);

                // A quad is split along its 0–2 diagonal: with start-vertex indices 5, 6, 7, 8 the
                // output is 5, 6, 7 followed by 5, 7, 8.
                if (edges.Size == 4)
                {                    
                    indices.Add(edges[0].StartVertex.UserIndex1);
                    indices.Add(edges[2].StartVertex.UserIndex1);
                    indices.Add(edges[3].StartVertex.UserIndex1);
                }
                else
                {
                    // Any face still not a triangle or quad triggers an assertion, and its first
                    // three vertices have already been written as a triangle.
                    if (edges.Size != 3)
                    {
                        IwAssert.Fails();
                    }
                }

            }
        }

        /// <summary>
        /// Flattens a subdivision brep into points and triangles. Each vertex's LongValue is
        /// overwritten with its index in points, and every face is fan-triangulated from its first
        /// edge's vertex. Both outputs are reset first.
        /// </summary>
        public static void ConvertSSBrepToPointIndexList(IwSSBrep pSSBrep, IwTArray<IwVector3d> points, IwTArray<int> indices)
        {
            points.ReSet();
            indices.ReSet();

            int numVerts = pSSBrep.m_vertices.Size;

            IwSSVertex[] data = pSSBrep.m_vertices.GetDataArray();
            // The points array is sized up front and filled by index rather than appended.
            points.SetSize(numVerts);
            for (int i = 0; i < numVerts; i++)
            {
                IwSSVertex vertex = data[i];
                points[i] = vertex.m_point;
                // LongValue temporarily stores the point index so face edges can be mapped to
                // indices below.
                vertex.LongValue = i;
            }

            IwTArray<IwSSFace> facesArray = new IwTArray<IwSSFace>();
            pSSBrep.GetSSFaces(facesArray, false);

            IwTArray<IwSSEdge> edges = new IwTArray<IwSSEdge>();

            int numFaces = facesArray.Size;
            IwSSFace[] faceData = facesArray.GetDataArray();

            for (int i = 0; i < numFaces; i++)
            {
                // The edges array is reused for each face, and each face needs at least two edges
                // because edges 0 and 1 are read before the loop.
                faceData[i].GetSSEdges(edges);

                int edgeCount = edges.Size;
                IwSSEdge[] edgeData = edges.GetDataArray();

                int i1 = edgeData[0].m_vertex.LongValue;
                int i2 = edgeData[1].m_vertex.LongValue;

                // Fan triangulation: a face with edge vertices a, b, c, d, e gives (a,b,c),
                // (a,c,d), (a,d,e), which is n minus 2 triangles; a face with only two edges adds
                // none.
                for (int cNum = 2; cNum < edgeCount; ++cNum)
                {
                    int i3 = edgeData[cNum].m_vertex.LongValue;

                    indices.Add(i1);
                    indices.Add(i2);
                    indices.Add(i3);

                    i2 = i3;
                }
            }
        }

        /// <summary>
        /// Two passes. First, each face's hatch strokes are computed in parallel and stored in that
        /// face's graphics cache, creating the cache when the face has none. Then one sequential
        /// pass gathers every cached stroke into a single yellow edge mesh. With no faces the out
        /// mesh stays null.
        /// </summary>
        public static void CreateCrossHatchMeshOfBrep(VPGABrepObject brepObject, IwBrep pBrep, SurfaceInfoDisplayType curveDisplayType, double dChordHeight, double dAngleToleranceDeg, double hatchDistance,
            out AbsScreenSpaceEdgeGCM graphicsCacheMesh)
        {
            graphicsCacheMesh = null;

            IwTArray<IwFace> faces = new IwTArray<IwFace>();
            pBrep.GetFaces(faces);

            int processorCount = Environment.ProcessorCount;
            // Parallelism is capped at the processor count.
            ParallelOptions options = new ParallelOptions { MaxDegreeOfParallelism = processorCount };

            // One DisplayParameters instance is shared, read-only, by all the parallel face tasks.
            DisplayParameters displayParam = new DisplayParameters();
            displayParam.m_dCurveAngleTolDeg = dAngleToleranceDeg;
            displayParam.m_dCurveChordHeight = dChordHeight;
            displayParam.m_eCurveDisplay = curveDisplayType;
            displayParam.m_dHatchDistance = hatchDistance;

            int numFaces = faces.GetSize();
            Parallel.For(0, numFaces, options, (kk) =>
            {
                IwFace face = faces[kk];

                IwTArray<int> newIndices = new IwTArray<int>();
                IwTArray<IwVector3d> pts = new IwTArray<IwVector3d>();
                face.CreateXHatch(displayParam, newIndices, pts);

                // Caches are keyed by face UniqueId, so a face that was hatched before has its
                // existing cache updated instead of getting a new one.
                IwFaceGraphicsCacheAttribute cache = brepObject.FaceGraphicsCacheContainer.GetCacheFromFaceID(face.UniqueId);
                if (cache == null)
                    cache = new IwFaceGraphicsCacheAttribute(brepObject.FaceGraphicsCacheContainer, face.UniqueId);
                cache.UpdateHatch(newIndices, pts);
            });

            AbsScreenSpaceEdgeGCM mesh = null;

            for (int faceNum = 0; faceNum < numFaces; ++faceNum)
            {

                // The mesh is created lazily inside the loop, so it exists only when there is at
                // least one face.
                if (mesh == null)
                {
                    mesh = AbsScreenSpaceEdgeGCM.CreateInFactory(System.Windows.Media.Colors.Yellow, GraphicsCacheObjType.CrossHatch, false);
                    mesh.SizeInPixelUnitsScaleFactor = 0.5;
                }

                // Faces without a cache add no points.
                IwFaceGraphicsCacheAttribute cache = brepObject.FaceGraphicsCacheContainer.GetCacheFromFaceID(faces[faceNum].UniqueId);

                if (cache != null)
                {
                    int pointIndex = 0;

                    // m_hatchCurvePointCounts holds the point count of each stroke in order, and
                    // pointIndex walks m_hatchPoints so each stroke starts where the previous one
                    // ended.
                    foreach (int numPointsForStroke in cache.m_hatchCurvePointCounts)
                    {
                        // A stroke of n points adds 2n points: its first point, each of its first
                        // n minus 1 points twice, then its last point, and the edge mesh reads
                        // consecutive pairs as segments.
                        mesh.Points.Add(cache.m_hatchPoints[pointIndex]);

                        for (int i = 0; i < numPointsForStroke - 1; ++i)
                        {
                            IwVector3d p = cache.m_hatchPoints[i + pointIndex];
                            mesh.Points.Add(p);
                            mesh.Points.Add(p);
                        }
                        mesh.Points.Add(cache.m_hatchPoints[pointIndex + numPointsForStroke - 1]);


                        // Moves past this stroke's points, for example from 0 to 3 after a
                        // three-point stroke.
                        pointIndex += numPointsForStroke;
                    }
                }            

            }

            if (mesh != null)
            {
                // The mesh is generated only once all faces have been gathered, and only handed
                // out when it was created.
                mesh.GenerateMesh(null);
                graphicsCacheMesh = mesh;
            }
        }


        /// <summary>
        /// Draws a grid over the plane's natural UV domain: uCount lines at evenly spaced u values
        /// that each span the full v range, then vCount lines at evenly spaced v values that each
        /// span the full u range. Every line endpoint is also added to a point mesh, so the grid
        /// has marked vertices.
        /// </summary>
        public static void CreatePlaneCrossHatchMesh(IwBSPlane plane, int uCount, int vCount, out AbsScreenSpaceEdgeGCM edges, out AbsScreenSpacePointGCM vertices)
        {
            var hatchLineColor = System.Windows.Media.Color.FromScRgb(1.0f, 0.8f, 0.5097585f, 0.31164333f); 

            var edgeGCM = AbsScreenSpaceEdgeGCM.CreateInFactory(hatchLineColor, GraphicsCacheObjType.CrossHatch, false);
            edgeGCM.SizeInPixelUnitsScaleFactor = 0.5;

            var hatchVertColor = System.Windows.Media.Color.FromScRgb(1.0f, 0.8f, 0.7097585f, 0.8116433f); 

            var vertGCM = AbsScreenSpacePointGCM.CreateInFactory(hatchVertColor, GraphicsCacheObjType.CrossHatch);
            vertGCM.SizeInPixelUnits *= 0.8;

            IwExtent2d uvdomain = plane.GetNaturalUVDomain();

            for (var ii = 0; ii < uCount; ++ii)
            {
                // Starting from Min and Max makes the line run from minimum v to maximum v; only
                // the u coordinate is then replaced.
                IwVector2d uv = uvdomain.Min;
                IwVector2d otheruv = uvdomain.Max;
                // f runs from 0 to 1 inclusive, so both domain edges get a line; uCount = 3 gives
                // f = 0, 0.5 and 1.
                var f = (ii * 1.0) / (uCount - 1.0);
                // Evaluate(f, f).x is the u value at fraction f of the domain, applied to both
                // endpoints.
                uv.x = otheruv.x = uvdomain.Evaluate(f, f).x;

                IwVector3d pt1;
                IwVector3d pt2;

                plane.EvaluatePoint(uv, out pt1);
                plane.EvaluatePoint(otheruv, out pt2);

                edgeGCM.Points.Add(pt1);
                edgeGCM.Points.Add(pt2);

                vertGCM.Points.Add(pt1);
                vertGCM.Points.Add(pt2);
            }

            for (var ii = 0; ii < vCount; ++ii)
            {
                IwVector2d uv = uvdomain.Min;
                IwVector2d otheruv = uvdomain.Max;
                var f = (ii * 1.0) / (vCount - 1.0);
                // Same as the u pass with the roles swapped: y is set to the v value at fraction
                // f, and x runs from minimum u to maximum u.
                uv.y = otheruv.y = uvdomain.Evaluate(f, f).y;

                IwVector3d pt1;
                IwVector3d pt2;

                plane.EvaluatePoint(uv, out pt1);
                plane.EvaluatePoint(otheruv, out pt2);

                edgeGCM.Points.Add(pt1);
                edgeGCM.Points.Add(pt2);

                vertGCM.Points.Add(pt1);
                vertGCM.Points.Add(pt2);
            }

            edgeGCM.GenerateMesh(null);
            vertGCM.GenerateMesh(null);

            edges = edgeGCM;
            vertices = vertGCM;
        }

        /// <summary>
        /// Draws two segments across the plane's UV domain: one along u at v = 0, from minimum u to
        /// maximum u, then one along v at u = 0, from minimum v to maximum v.
        /// </summary>
        public static void CreateAxisMesh(IwBSPlane plane, out AbsScreenSpaceEdgeGCM edges)
        {
            var color = System.Windows.Media.Color.FromScRgb(1.0f, 0.88f, 0.56073433f, 0.34280765f);

            edges = AbsScreenSpaceEdgeGCM.CreateInFactory(color, GraphicsCacheObjType.CrossHatch, false);
            edges.SizeInPixelUnitsScaleFactor = 1;

            IwExtent2d uvdomain = plane.GetNaturalUVDomain();

            IwVector3d pt1; 
            IwVector3d pt2;

            // default(IwVector2d) leaves y at zero, so the first segment lies at v = 0.
            IwVector2d uv1 = default(IwVector2d);
            uv1.x = uvdomain.Min.x;
            IwVector2d uv2 = default(IwVector2d);
            uv2.x = uvdomain.Max.x;

            plane.EvaluatePoint(uv1, out pt1);
            plane.EvaluatePoint(uv2, out pt2);

            edges.Points.Add(pt1);
            edges.Points.Add(pt2);

            // Both u values are set to zero for the second segment, while y is switched to the
            // domain's v limits.
            uv1.x = uv2.x = 0;
            uv1.y = uvdomain.Min.y;
            uv2.y = uvdomain.Max.y;

            plane.EvaluatePoint(uv1, out pt1);
            plane.EvaluatePoint(uv2, out pt2);

            edges.Points.Add(pt1);
            edges.Points.Add(pt2);

            edges.GenerateMesh(null);
        }

#pragma warning disable 162
        /// <summary>
        /// Builds a grey edge mesh from the polygons already stored in the brep object's face
        /// graphics caches, so CreateMeshesOfBrep must have filled them. Every polygon contributes
        /// all of its edges, including the closing one, and hidden caches are skipped. An edge
        /// shared by two polygons is added once for each.
        /// </summary>
        public static void CreatePolygonEdgeMeshOfBrep(VPGABrepObject brepObject, IwBrep pBrep, out AbsScreenSpaceEdgeGCM edges)
        {
            IwTArray<IwSurface> surfs = new IwTArray<IwSurface>();

            var color = System.Windows.Media.Color.FromScRgb(1.0f, 0.3f, 0.3f, 0.3f);

            edges = AbsScreenSpaceEdgeGCM.CreateInFactory(color, GraphicsCacheObjType.CrossHatch, false);
            edges.SizeInPixelUnitsScaleFactor = 0.25;

            // Caches are read straight from the container's array, and null slots are skipped.
            IwTArray<IwFaceGraphicsCacheAttribute> caches = brepObject.FaceGraphicsCacheContainer.m_caches;
            foreach (IwFaceGraphicsCacheAttribute cache in caches)
            {
                if (cache != null)
                {
                    if (!cache.m_bHidden)
                    {
                        // m_vertexCounts gives each polygon's size in order, and index walks
                        // m_vertexIndices so each polygon starts where the previous one ended.
                        int vcs = cache.m_vertexCounts.Size;
                        int index = 0;

                        for (int ii = 0; ii < vcs; ii++)
                        {
                            int pc = cache.m_vertexCounts[ii];
                            // prev starts at the polygon's last vertex so that the first segment
                            // emitted is the closing edge.
                            int prev = index + pc - 1;

                            for (int jj = index; jj < index + pc; jj++)
                            {
                                // For a triangle at index 0, prev begins at 2, and the segments
                                // come out as (v2,v0), (v0,v1) and (v1,v2).
                                IwVector3d startPoint = cache.m_3DPoints[cache.m_vertexIndices[jj]];
                                IwVector3d endPoint = cache.m_3DPoints[cache.m_vertexIndices[prev]];
                                prev = jj;

                                edges.Points.Add(endPoint);
                                edges.Points.Add(startPoint);
                            }
                            index += pc;
                        }                           
                    }
                }
            }

            edges.GenerateMesh(null);
        }

        /// <summary>
        /// Same walk over the face caches as the edge-mesh overload, but each polygon becomes one
        /// closed polyline in a non-pickable primitive list. A polygon of n vertices gives n plus 1
        /// points, because its last vertex is repeated at the start.
        /// </summary>
        public static void CreatePolygonEdgeMeshOfBrep(VPGABrepObject brepObject, IwBrep pBrep, out AbsGraphicsCachePrimitiveList edges)
        {
            IwTArray<IwSurface> surfs = new IwTArray<IwSurface>();

            var color = System.Windows.Media.Color.FromScRgb(1.0f, 0.3f, 0.3f, 0.3f);

            edges = AbsGraphicsCachePrimitiveList.CreateInFactory(color, GraphicsCacheObjType.Unknown);

            edges.NotPickable = true;

            IwTArray<IwFaceGraphicsCacheAttribute> caches = brepObject.FaceGraphicsCacheContainer.m_caches;

            IwTArray<IwVector3d> pts = new IwTArray<IwVector3d>();

            foreach (IwFaceGraphicsCacheAttribute cache in caches)
            {
                if (cache != null)
                {
                    if (!cache.m_bHidden)
                    {
                        int vcs = cache.m_vertexCounts.Size;
                        int index = 0;


                        for (int ii = 0; ii < vcs; ii++)
                        {
                            int pc = cache.m_vertexCounts[ii];
                            int prev = index + pc - 1;

                            // The point array is reused, cleared for each polygon before the
                            // polyline is built.
                            pts.ReSet();

                            IwVector3d startPoint = cache.m_3DPoints[cache.m_vertexIndices[prev]];
                            pts.Add(startPoint);

                            for (int jj = index; jj < index + pc; jj++)
                            {
                                IwVector3d endPoint = cache.m_3DPoints[cache.m_vertexIndices[jj]];
                                pts.Add(endPoint);
                            }

                            edges.AddPolyLine(pts);    

                            index += pc;
                        }
                    }
                }
            }     
        }
#pragma warning restore 162

        /// <summary>
        /// Gathers the control-polygon edge vertices of every B-spline surface in the brep into one
        /// list; other surface types are skipped. The list feeds an edge mesh in order, and a point
        /// mesh where each distinct point appears once.
        /// </summary>
        public static void CreateControlPolygonMeshOfBrep(VPGABrepObject brepObject, IwBrep pBrep, out AbsScreenSpaceEdgeGCM edges, out AbsScreenSpacePointGCM vertices)
        {
            IwTArray<IwSurface> surfs = new IwTArray<IwSurface>();
            pBrep.GetSurfaces(surfs);

            int numSurfs = surfs.GetSize();

            IwTArray<IwVector3d> controlPolyList = new IwTArray<IwVector3d>();

            for (int i = 0; i < numSurfs; ++i)
            {
                IwBSplineSurface surface = surfs[i] as IwBSplineSurface;
                if (surface != null)
                {
                    // Each call appends to controlPolyList, so points from all surfaces accumulate
                    // in surface order.
                    surface.GetEdgeVerticesFromControlPolySurface(controlPolyList);
                }
            }

            var color = System.Windows.Media.Color.FromScRgb(1.0f, 0.8f, 0.5097585f, 0.31164333f);

            var mesh = AbsScreenSpaceEdgeGCM.CreateInFactory(color, GraphicsCacheObjType.CrossHatch, false);
            mesh.SizeInPixelUnitsScaleFactor = 0.5;

            var vertColor = System.Windows.Media.Color.FromScRgb(1.0f, 0.8f, 0.7097585f, 0.8116433f);

            var vertexMesh = AbsScreenSpacePointGCM.CreateInFactory(vertColor, GraphicsCacheObjType.CrossHatch);
            vertexMesh.SizeInPixelUnits *= 0.8;

            int numPts = controlPolyList.Size;

            // Deduplication relies on the HashSet equality of IwVector3d, so a control point
            // shared between edges or surfaces is marked once while the edge mesh still gets every
            // copy.
            System.Collections.Generic.HashSet<IwVector3d> alreadyAdded = new System.Collections.Generic.HashSet<IwVector3d>();

            for (int i = 0; i < numPts; ++i)
            {
                IwVector3d v = controlPolyList[i];
                mesh.Points.Add(v);

                if (!alreadyAdded.Contains(v))
                {
                    vertexMesh.Points.Add(v);
                    alreadyAdded.Add(v);
                }
            }

            mesh.GenerateMesh(null);
            vertexMesh.GenerateMesh(null);

            edges = mesh;
            vertices = vertexMesh;
        }

        /// <summary>
        /// Draws surface normals as short segments along the four parameter-boundary lines of each
        /// B-spline surface. Samples are spaced by knot span, and the segment length comes from the
        /// average knot spacing, so it follows the surface's parameterisation rather than its size.
        /// Non-B-spline surfaces are skipped.
        /// </summary>
        public static void CreateNormalsOfBrepMesh(VPGABrepObject brepObject, IwBrep pBrep, out AbsScreenSpaceEdgeGCM edges)
        {
            IwTArray<IwSurface> surfs = new IwTArray<IwSurface>();
            pBrep.GetSurfaces(surfs);

            var color = System.Windows.Media.Color.FromScRgb(1.0f, 0.3f, 0.5097585f, 0.8116433f);

            AbsScreenSpaceEdgeGCM mesh = AbsScreenSpaceEdgeGCM.CreateInFactory(color, GraphicsCacheObjType.CrossHatch, false);
            mesh.SizeInPixelUnitsScaleFactor = 0.5;

            // Each knot span gets NormalsPerSpan + 1 samples; for example NormalsPerSpan = 2 gives
            // samples at 0, 1/3 and 2/3 of the span, and the span's end is covered by the next
            // span's start.
            int normalsPerKnotSpan = brepObject.NormalsPerSpan + 1;
            IwTArray<double> uKnots = new IwTArray<double>();
            IwTArray<double> vKnots = new IwTArray<double>();

            int surfCount = surfs.GetSize();
            for (int surfNum = 0; surfNum < surfCount; ++surfNum)
            {
                IwBSplineSurface surface = surfs[surfNum] as IwBSplineSurface;
                if (surface != null)
                {
                    // Knot arrays are reused per surface, so they are cleared before GetKnots
                    // fills them.
                    uKnots.ReSet();
                    vKnots.ReSet();

                    surface.GetKnots(IwSrfParamType.IW_SP_U, uKnots);
                    surface.GetKnots(IwSrfParamType.IW_SP_V, vKnots);

                    // The extents run from the first knot to the last one, and only their maxima
                    // are used, to place the far-boundary samples.
                    IwExtent1d uEx = new IwExtent1d(uKnots[0], uKnots.GetLast());
                    IwExtent1d vEx = new IwExtent1d(vKnots[0], vKnots.GetLast());

                    double normalLength = 0;
                    int uKnotsSize = uKnots.Size;
                    int vKnotsSize = vKnots.Size;

                    // The sum of knot gaps is divided below by the total knot count, not the gap
                    // count. With u knots 0, 0, 1, 1 and v knots 0, 1, the sum is 2 and the
                    // divisor 6, so 0.33 times 10 gives a length of about 3.3.
                    for (int i = 0; i < uKnotsSize - 1; ++i)
                    {
                        normalLength += Math.Abs(uKnots[i + 1] - uKnots[i]);
                    }

                    for (int i = 0; i < vKnotsSize - 1; ++i)
                    {
                        normalLength += Math.Abs(vKnots[i + 1] - vKnots[i]);
                    }

                    normalLength /= (uKnotsSize + vKnotsSize);
                    normalLength *= 10;

                    // A zero result, as when every knot is repeated, falls back to length 1, so
                    // the segments never collapse to points.
                    if (IwMath.IsZero(normalLength))
                        normalLength = 1;

                    for (int i = 0; i < uKnotsSize - 1; ++i)
                    {
                        for (int j = 0; j < normalsPerKnotSpan; ++j)
                        {
                            // Sample u at fraction j over normalsPerKnotSpan of the span; repeated
                            // knots give a zero-length span, and so repeated samples at the same
                            // u.
                            double newU = uKnots[i] + j * (uKnots[i + 1] - uKnots[i]) / (normalsPerKnotSpan);
                            // The first sample of each pair is taken at v = 0, the second at the
                            // maximum v knot.
                            IwVector2d uvEv = new IwVector2d(newU, 0);

                            IwVector3d normal = new IwVector3d(0.0, 0.0, 0.0);
                            surface.EvaluateNormal(uvEv, true, true, out normal);

                            IwVector3d point = new IwVector3d(0.0, 0.0, 0.0);
                            surface.EvaluatePoint(uvEv, out point);
                            mesh.Points.Add(point);
                            // Each normal is a segment from the surface point to the point plus
                            // the scaled normal.
                            mesh.Points.Add(point + normal * normalLength);

                            uvEv = new IwVector2d(newU, vEx.GetMax());
                            surface.EvaluateNormal(uvEv, true, true, out normal);
                            surface.EvaluatePoint(uvEv, out point);

                            mesh.Points.Add(point);
                            mesh.Points.Add(point + normal * normalLength);
                        }
                    }

                    for (int i = 0; i < vKnotsSize - 1; ++i)
                    {
                        for (int j = 0; j < normalsPerKnotSpan; ++j)
                        {
                            double newV = vKnots[i] + j * (vKnots[i + 1] - vKnots[i]) / (normalsPerKnotSpan);
                            // The v pass mirrors the u pass: samples at u = 0 and at the maximum u
                            // knot.
                            IwVector2d uvEv = new IwVector2d(0, newV);

                            IwVector3d normal = new IwVector3d(0.0, 0.0, 0.0);
                            surface.EvaluateNormal(uvEv, true, true, out normal);

                            IwVector3d point = new IwVector3d(0.0, 0.0, 0.0);
                            surface.EvaluatePoint(uvEv, out point);

                            mesh.Points.Add(point);
                            mesh.Points.Add(point + normal * normalLength);

                            uvEv = new IwVector2d(uEx.GetMax(), newV);
                            surface.EvaluateNormal(uvEv, true, true, out normal);
                            surface.EvaluatePoint(uvEv, out point);

                            mesh.Points.Add(point);
                            mesh.Points.Add(point + normal * normalLength);
                        }
                    }
                }
            }

            mesh.GenerateMesh(null);
            edges = mesh;
        }

        /// <summary>
        /// Tessellates a brep into shaded, edge, wireframe and vertex meshes. Face caches are
        /// reused where the settings have not changed enough to matter. A change is forced by
        /// invalid graphics cache validation, a new angle tolerance, tessellation performance or
        /// polygon creation type, or by chord height or edge length moving more than 10 percent
        /// from the stored values. If the brep object's brep is still compressed, meshes are
        /// rebuilt from the existing caches and the method returns early.
        /// </summary>
        public static void CreateMeshesOfBrep(VPGABrepObject brepObject, IwBrep pBrep, double dChordHeight, double dAngleTolerance,
            double dMaxEdgeLength, bool bOutputEdges, bool bOutputWireframe, bool createOnlySingleMesh,
            IwTArray<AbsShadedGraphicsCacheMesh> shadedMeshes,
            IwTArray<AbsScreenSpaceEdgeGCM> edgeMeshes,
            IwTArray<AbsScreenSpacePointGCM> vertexMeshes,
            IwTArray<AbsWireframeGraphicsCacheMesh> wireframeMeshes)
        {
            bool changed = false;

            if (!brepObject.IsValid(Power.ValidationTypes.GraphicsCache))
            {
                changed = true;
            }

            if (brepObject.m_PreviousAngleTolDeg != dAngleTolerance)
            {
                changed = true;
            }

            if (brepObject.m_PreviousTessellationPerformance != brepObject.TessellationPerformance)
            {
                changed = true;
            }

            if (brepObject.m_PreviousPolygonCreationType != brepObject.PolygonCreationType)
            {
                changed = true;
            }

            if (!changed)
            {
                // The 10 percent band avoids retessellating on small zoom changes: with a previous
                // chord of 1.0, 1.05 keeps the caches while 1.2 or 0.85 forces a rebuild.
                if (dChordHeight > brepObject.m_PreviousFaceChordAbsolute * 1.1 ||
                    dChordHeight < brepObject.m_PreviousFaceChordAbsolute * 0.9)
                {
                    changed = true;
                }

                if (dMaxEdgeLength > brepObject.m_PreviousEdgeLengthAbsolute * 1.1 ||
                     dMaxEdgeLength < brepObject.m_PreviousEdgeLengthAbsolute * 0.9)
                {
                    changed = true;
                }
            }

            if (changed)
            {
                // Stores the settings that triggered this rebuild so that the next call compares
                // against them.
                brepObject.m_PreviousFaceChordAbsolute = dChordHeight;
                brepObject.m_PreviousEdgeLengthAbsolute = dMaxEdgeLength;
                brepObject.m_PreviousAngleTolDeg = dAngleTolerance;
                brepObject.m_PreviousTessellationPerformance = brepObject.TessellationPerformance;
                brepObject.m_PreviousPolygonCreationType = brepObject.PolygonCreationType;

                // A rebuild needs the uncompressed brep, so an object that changed never takes the
                // compressed fast path below.
                if (brepObject.Brep.IsCompressed())
                    brepObject.Brep.Decompress();
            }

            // Reached only when nothing changed and the brep is compressed. The meshes come
            // straight from the face caches without tessellation. Output arrays are appended to
            // without a reset, and no wireframe or vertex meshes are produced.
            if (brepObject.Brep.IsCompressed())
            {
                IwMultiMeshOpenGLPolygonOutput polyOutput = new IwMultiMeshOpenGLPolygonOutput(brepObject.FaceGraphicsCacheContainer, pBrep, 0, 10);
                polyOutput.useMultipleMeshes = !createOnlySingleMesh;

                polyOutput.GenerateWireMesh = bOutputEdges;
                // Quad data by default; boundary polygon creation switches the output to triangle
                // data.
                polyOutput.SetOutputType(IwPolygonOutputType.OPENGLQUADDATA);
                if (brepObject.PolygonCreationType == IwPolygonCreationType.BOUNDARY)
                {
                    polyOutput.SetOutputType(IwPolygonOutputType.OPENGLTRIDATA);
                }

                polyOutput.GenerateOpenGLMeshFromFGC(brepObject.FaceGraphicsCacheContainer.m_caches);

                for (int i = 0; i < polyOutput.meshes.Size; ++i)
                {
                    // Each mesh is moved to the caller: its slot is cleared before the output's
                    // array is disposed and dropped, leaving the caller's array as its only
                    // holder.
                    shadedMeshes.Add(polyOutput.meshes[i]);
                    polyOutput.meshes[i] = null;
                }

                polyOutput.meshes.Dispose();
                polyOutput.meshes = null;

                if (bOutputEdges)
                {
                    for (int i = 0; i < polyOutput.wireMeshes.Size; ++i)
                    {
                        edgeMeshes.Add(polyOutput.wireMeshes[i]);
                        polyOutput.wireMeshes[i] = null;
                    }

                    polyOutput.wireMeshes.Dispose();
                    polyOutput.wireMeshes = null;
                }

                return;
            }


            // On the full path the caller's arrays are cleared first; vertexMeshes is not, so it
            // keeps earlier entries and gains one more.
            shadedMeshes.ReSet();
            edgeMeshes.ReSet();
            wireframeMeshes.ReSet();

            double chordHeight = dChordHeight;
            double angleTolDeg = dAngleTolerance;
            double normalApproxDeg = 0.0;
            double maxEdgeLen = 0.0;

            IwTess pTess;
            bool bFailedFaces;


            HiPerfTimer timer = new HiPerfTimer();

            timer.Start();

            double length = dMaxEdgeLength;
            bool pAdvancingFrontEdgeMesh = false;
            // A negative edge length is a test mode for advancing-front meshing. Its magnitude is
            // a percentage of the bounding-box diagonal: -2 with a 500 diagonal gives 2 × 500 /
            // 100 = 10. Chord height and angle tolerance are zeroed in this mode.
            if (length < 0.0)
            {
                IwAssert.Warning("Testing Advancing Front");
                pAdvancingFrontEdgeMesh = true;

                IwExtent3d bbox = new IwExtent3d();
                pBrep.CalculateBoundingBox(ref bbox, true);
                length = -length * bbox.GetSize().Length() / 100.0;

                chordHeight = 0.0;
                angleTolDeg = 0.0;
            }

            double defaultParamTol = 1.0e-5;
            double minFacetSize = 0.001;
            // The curve and surface drivers carry the tolerances in use; normalApproxDeg and
            // maxEdgeLen stay zero here.
            IwCurveTessDriver pNewCurveApproxStrategy = new IwCurveTessDriver(0, chordHeight, angleTolDeg, length, defaultParamTol, pAdvancingFrontEdgeMesh);
            IwSurfaceTessDriver pNewSurfApproxStrategy = new IwSurfaceTessDriver(chordHeight, angleTolDeg, length,
                normalApproxDeg, minFacetSize, maxEdgeLen);

            pTess = new IwTess(pNewCurveApproxStrategy, pNewSurfApproxStrategy);

            // At least one degree of parallelism, even if the tessellator reports zero threads.
            ParallelOptions options = new ParallelOptions { MaxDegreeOfParallelism = Math.Max(1, pTess.NumberThreads) };

            pTess.TessellationPerformance = brepObject.TessellationPerformance;
            pTess.TessellationAlgorithm = IwTessAlgorithmType.RADIAL;
            // The radial algorithm is the default; the test mode or advancing-front polygon
            // creation switches to the planar algorithm.
            if (pAdvancingFrontEdgeMesh || brepObject.PolygonCreationType == IwPolygonCreationType.ADVANCING_FRONT)
            {
                pTess.TessellationAlgorithm = IwTessAlgorithmType.PLANAR;
            }

            IwSmoothingData pSmoothingData = new IwSmoothingData();
            int numPasses = 10;
            pSmoothingData.m_dMinSmoothingRatio = 3.0;
            pSmoothingData.m_dSmoothingStepSize = 1.0 / numPasses;
            pSmoothingData.m_lSmoothingPasses = numPasses;
            pSmoothingData.m_lSmoothingTechnique = 1;

            // The brep to tessellate is the input brep itself.
            IwBrep pSmoothedBrep = pBrep;

            IwColoredOpenGLPolygonOutput pWireframeOutput = null;
            // The wireframe output exists only when requested, and every later use is guarded by
            // bOutputWireframe.
            if (bOutputWireframe)
            {
                pWireframeOutput = new IwColoredOpenGLPolygonOutput();
                pWireframeOutput.SetOutputType(IwPolygonOutputType.OPENGLWIREDATA);
                pWireframeOutput.SetGraphicsFlags(false, false, false);
            }

            IwMultiMeshOpenGLPolygonOutput pPolyOutput = new IwMultiMeshOpenGLPolygonOutput(brepObject.FaceGraphicsCacheContainer, pBrep, chordHeight, angleTolDeg);
            pPolyOutput.useMultipleMeshes = !createOnlySingleMesh;

            pPolyOutput.GenerateWireMesh = bOutputEdges;

            // Output type precedence: quad data, then plain triangle data for the planar
            // algorithm, and finally OpenGL triangle data for boundary creation, which overrides
            // both.
            pPolyOutput.SetOutputType(IwPolygonOutputType.OPENGLQUADDATA);
            if (pTess.TessellationAlgorithm == IwTessAlgorithmType.PLANAR)
                pPolyOutput.SetOutputType(IwPolygonOutputType.TRIDATA);

            if (brepObject.PolygonCreationType == IwPolygonCreationType.BOUNDARY)
            {
                pPolyOutput.SetOutputType(IwPolygonOutputType.OPENGLTRIDATA);
            }

            IwTArray<IwFace> faces = new IwTArray<IwFace>(256);
            pSmoothedBrep.GetFaces(faces);

            // Clearing the caches after a change means no face finds a cache below, so every face
            // is retessellated.
            if (changed)
            {
                brepObject.FaceGraphicsCacheContainer.Clear();
            }

            IwTArray<IwFace> modifiedFaces = new IwTArray<IwFace>(256);
                        
            // A face is retessellated when it has no cache, or when its cache is visible and
            // flagged for update or the settings changed. Faces with hidden caches keep their old
            // data.
            foreach (IwFace face in faces)
            {
                IwFaceGraphicsCacheAttribute cache = brepObject.FaceGraphicsCacheContainer.GetCacheFromFaceID(face.UniqueId);
                if (cache == null)
                {
                    modifiedFaces.Add(face);
                    continue;
                }

                if (!cache.m_bHidden)
                {
                    if (cache.m_bNeedsUpdating || changed)
                    {
                        modifiedFaces.Add(face);
                    }
                }
            }
            
            // Phase 1 prepares only the modified faces, in parallel, before per-face tessellation
            // starts.
            pTess.Phase1SetupBrepMT(pSmoothedBrep, options, out bFailedFaces, modifiedFaces);

            int numModifiedFaces = modifiedFaces.Size;

            int iNumFailures = 0;
           
            // Small jobs, with fewer than 20 faces or fewer than two tessellator threads, run
            // sequentially in the loop below to avoid parallel overhead.
            if (pTess.NumberThreads < 2 || modifiedFaces.Size < 20)
            {
                for (int fNum = 0; fNum < modifiedFaces.GetSize(); fNum++)
                {
                    bool bFaceFailed = false;

                    // Any exception from tessellating or writing a face counts as a failure for
                    // that face, and the loop moves on to the next face.
                    try
                    {
                        if (pTess.Phase2CreateFacePolygons(modifiedFaces[fNum]) == IwStatus.IW_SUCCESS)
                        {
                            //face approx passed ... output the resulting set of polygons
                            if (pTess.OutputFacePolygons(modifiedFaces[fNum], pPolyOutput) != IwStatus.IW_SUCCESS)
                            {
                                bFaceFailed = true;
                            }

                            if (bOutputWireframe)
                                pTess.OutputFacePolygons(modifiedFaces[fNum], pWireframeOutput);
                        }
                    }
                    catch
                    {
                        bFaceFailed = true;
                    }

                    if (bFaceFailed)
                    {
                        iNumFailures++;
                        IwAssert.Warning("Face Failed to Tessellate");
                    }

                    // Phase 3 frees the face's temporary polygons even after a failure, and any
                    // error it raises is ignored.
                    try 
                    {
                        pTess.Phase3DeleteFacePolygons(modifiedFaces[fNum]);
                    }
                    catch
                    {
                    }
                }
            }
            else
            {
                int iRange = modifiedFaces.GetSize();

                int range = 0;

                // The parallel branch runs the same three phases per face, but a failed output
                // skips the wireframe output for that face.
                Parallel.For(range, numModifiedFaces, options, (kk) =>
                { 
                    if (pTess.Phase2CreateFacePolygons(modifiedFaces[kk]) == IwStatus.IW_SUCCESS)
                    {
                        //face approx passed ... output the resulting set of polygons
                        if (pTess.OutputFacePolygons(modifiedFaces[kk], pPolyOutput) != IwStatus.IW_SUCCESS)
                        {
                            iNumFailures++;
                            bFailedFaces = true;
                        }
                        else
                        {
                            if (bOutputWireframe)
                                pTess.OutputFacePolygons(modifiedFaces[kk], pWireframeOutput);
                        }
                    }
                    else
                    {
                        iNumFailures++;
                        IwAssert.Warning("Face Failed to Tessellate");
                    }

                    try
                    {
                        pTess.Phase3DeleteFacePolygons(modifiedFaces[kk]);
                    }
                    catch
                    {
                    }

                });
            }

            // Output must be completed before its meshes are collected below.
            pPolyOutput.CompletedPolygonOutput();

            if (bOutputWireframe)
                pWireframeOutput.CompletedPolygonOutput();

            for (int i = 0; i < pPolyOutput.meshes.Size; ++i)
            {
                // Shaded and edge meshes are moved to the caller the same way as on the compressed
                // path.
                shadedMeshes.Add(pPolyOutput.meshes[i]);
                pPolyOutput.meshes[i] = null;
            }

            pPolyOutput.meshes.Dispose();
            pPolyOutput.meshes = null;

            if (bOutputEdges)
            {
                for (int i = 0; i < pPolyOutput.wireMeshes.Size; ++i)
                {
                    edgeMeshes.Add(pPolyOutput.wireMeshes[i]);
                    pPolyOutput.wireMeshes[i] = null;
                }

                pPolyOutput.wireMeshes.Dispose();
                pPolyOutput.wireMeshes = null;
            }


            // The wireframe result is wrapped in a red edge mesh; clearing CurrentMesh afterwards
            // leaves the new wrapper as its only holder.
            if (bOutputWireframe && pWireframeOutput.CurrentMesh != null)
            {
                
                wireframeMeshes.Add(new OglWireframeGraphicsCacheMesh(pWireframeOutput.CurrentMesh, System.Windows.Media.Colors.Red, GraphicsCacheObjType.Edges, true));
                pWireframeOutput.CurrentMesh = null;

            }
            // The tessellator is disposed once every output has been collected.
            pTess.Dispose();

            IwTArray<IwVertex> points = new IwTArray<IwVertex>();
            pBrep.GetVertices(points);

            var vertColor = System.Windows.Media.Colors.Black;

            var vertexMesh = AbsScreenSpacePointGCM.CreateInFactory(vertColor, GraphicsCacheObjType.Points);

            int i1 = 0;
            // One point per brep vertex, with the mapper linking each vertex UniqueId to its point
            // index in the order GetVertices returned them.
            foreach (var point in points)
            {
                vertexMesh.Points.Add(point.Point);
                vertexMesh.Mapper.AddMapping(point.UniqueId, i1++);
            }
            vertexMesh.CacheType = GraphicsCacheObjType.Points;
            vertexMesh.GenerateMesh(null);
            vertexMeshes.Add(vertexMesh);
            // Called once at the end of every full-path run, after all meshes are built.
            IwPolyEdge.RecycleClear();
        }

        /// <summary>
        /// Builds edge and point meshes for a sketch. Each sketch vertex becomes a mapped point,
        /// and each edge curve is tessellated into mapped segments. Edges that carry a derivative
        /// surface also add 21 iso-parametric curves of that surface, all mapped to the edge. The
        /// change check mirrors the brep version, but its result is not used afterwards.
        /// </summary>
        public static void CreateMeshesOfSketch(VPGASketchObject sketchObject, 
            IwSketch sketch, 
            double dChordHeight,
            double dAngleTolerance,
            double dMaxEdgeLength, 
            bool bOutputEdges,
            bool bOutputWireframe, 
            bool createOnlySingleMesh,
            out AbsScreenSpaceEdgeGCM edgesGCM,
            out AbsScreenSpacePointGCM verticesGCM)
        {
            bool changed = false;

            if (!sketchObject.IsValid(Power.ValidationTypes.Tessellation))
            {
                changed = true;
            }

            if (sketchObject.m_PreviousAngleTolDeg != dAngleTolerance)
            {
                changed = true;
            }

            if (!changed)
            {
                if (dChordHeight > sketchObject.m_PreviousFaceChordAbsolute * 1.1 ||
                    dChordHeight < sketchObject.m_PreviousFaceChordAbsolute * 0.9)
                {
                    changed = true;
                }

                if (dMaxEdgeLength > sketchObject.m_PreviousEdgeLengthAbsolute * 1.1 ||
                     dMaxEdgeLength < sketchObject.m_PreviousEdgeLengthAbsolute * 0.9)
                {
                    changed = true;
                }
            }

            double length = dMaxEdgeLength;
            // A negative edge length zeroes the chord height and angle tolerance used by the curve
            // tessellation below.
            if (length < 0.0)
            {
                IwAssert.Warning("Testing Advancing Front");
                
                IwExtent3d bbox = new IwExtent3d();
                sketch.CalculateBoundingBox(ref bbox, false);
                length = -length * bbox.GetSize().Length() / 100.0;

                dChordHeight = 0.0;
                dAngleTolerance = 0.0;
            }

            double chordHeight = dChordHeight;
            double angleTolDeg = dAngleTolerance;

            // Curves are updated before edges and vertices are read, so the tessellation sees the
            // current curve shapes.
            sketch.UpdateCurves(false);

            IwTArray<IwSketchEdge> edges = new IwTArray<IwSketchEdge>();
            sketch.GetEdges(edges, false);

            IwTArray<IwSketchVertex> verts = new IwTArray<IwSketchVertex>();
            sketch.GetVertices(verts, false);

            var color = System.Windows.Media.Color.FromScRgb(1.0f, 0.8f, 0.5097585f, 0.31164333f);

            var mesh = AbsScreenSpaceEdgeGCM.CreateInFactory(color, GraphicsCacheObjType.CrossHatch, false);
            mesh.SizeInPixelUnitsScaleFactor = 0.5;

            var vertexColor = System.Windows.Media.Color.FromScRgb(1.0f, 0.8f, 0.7097585f, 0.8116433f);

            var vertexMesh = AbsScreenSpacePointGCM.CreateInFactory(vertexColor, GraphicsCacheObjType.CrossHatch);
            vertexMesh.SizeInPixelUnits *= 0.8;

            int vertSize;

            int vAR;

            for (vertSize = verts.Size, vAR = 0; vAR < vertSize; vAR++)
            {
                IwVector3d v = verts[vAR].GetPoint();
                vertexMesh.Points.Add(v);
                // The mapper links each sketch vertex UniqueId to its point index.
                vertexMesh.Mapper.AddMapping(verts[vAR].UniqueId, vAR);
            }

            // curEdgeId is a running segment counter shared by every curve of the sketch, so
            // mapping indices never restart between edges.
            int curEdgeId = 0;

            foreach (var edge in edges)
            {
                IwCurve tmpCurve = edge.GetCurve();
                if (tmpCurve != null)
                {
                    TessellateCurveIntoMesh(mesh, tmpCurve, chordHeight, angleTolDeg, edge.UniqueId, ref curEdgeId);

                    IwSurface surf = edge.DerivativeSurface;

                    if (surf != null)
                    {
                        // With numIsos = 20 the loop runs 21 times, at f = 0, 0.05 and so on up to
                        // 1.
                        int numIsos = 20;
                        IwExtent2d domainExt = surf.GetNaturalUVDomain();
                        // The parameters come from the surface's second UV coordinate range, which
                        // is passed to CreateIsoParametricCurve with IW_SP_U.
                        IwExtent1d extent1 = new IwExtent1d(domainExt.Min.y, domainExt.Max.y);

                        for (int i = 0; i <= numIsos; ++i)
                        {
                            double f = (i * 1.0) / (numIsos * 1.0);
                            IwCurve isoCurve;
                            surf.CreateIsoParametricCurve(IwSrfParamType.IW_SP_U, extent1.Evaluate(f),
                                IwMath.EffectiveZeroSquareRoot, out isoCurve);

                            // Iso curves are mapped to the owning edge's UniqueId, so selecting
                            // one resolves to the edge.
                            TessellateCurveIntoMesh(mesh, isoCurve, chordHeight, angleTolDeg, edge.UniqueId, ref curEdgeId);
                        }
                    }
                }
            }

            // Created as CrossHatch, then retyped as Edges and Points before generation.
            mesh.CacheType = GraphicsCacheObjType.Edges;
            mesh.GenerateMesh(null);

            vertexMesh.CacheType = GraphicsCacheObjType.Points;
            vertexMesh.GenerateMesh(null);

            edgesGCM = mesh;
            verticesGCM = vertexMesh;
        }

        /// <summary>
        /// Collects the control-polygon points of every sketch edge curve into one point mesh.
        /// Edges without a curve are skipped, and shared endpoints are not deduplicated.
        /// </summary>
        public static AbsScreenSpacePointGCM CreateControlPolygonMeshOfSketch(VPGASketchObject sketchObject)
        {
            var colorCP = System.Windows.Media.Color.FromScRgb(1.0f, 0.8f, 0f, 0.8116433f); 
            var mesh = AbsScreenSpacePointGCM.CreateInFactory(colorCP, GraphicsCacheObjType.CrossHatch);
            mesh.SizeInPixelUnits *= 0.8;

            IwTArray<IwSketchEdge> edges = new IwTArray<IwSketchEdge>();
            sketchObject.Sketch.GetEdges(edges, false);

            foreach (IwSketchEdge edge in edges)
            {
                IwCurve curve = edge.GetCurve();
                if (curve != null)
                {
                    IwTArray<IwVector3d> pts = new IwTArray<IwVector3d>();
                    curve.GetPolygon(curve.NaturalInterval, pts);
                    foreach(IwVector3d v in pts)
                    {
                        mesh.Points.Add(v);
                    }
                }
            }

            mesh.GenerateMesh(null);
            return mesh;
        }

        /// <summary>
        /// Marks each knot of every sketch edge curve by evaluating the curve there. Repeated knots
        /// give coincident points, and edges without a curve are skipped.
        /// </summary>
        public static AbsScreenSpacePointGCM CreateKnotMeshOfSketch(VPGASketchObject sketchObject)
        {
            var colorKnots = System.Windows.Media.Color.FromScRgb(1.0f, 0f, 0.7097585f, 0.8116433f);
            var mesh = AbsScreenSpacePointGCM.CreateInFactory(colorKnots, GraphicsCacheObjType.CrossHatch);
            mesh.SizeInPixelUnits *= 0.8;

            IwTArray<IwSketchEdge> edges = new IwTArray<IwSketchEdge>();
            sketchObject.Sketch.GetEdges(edges, false);

            foreach (IwSketchEdge edge in edges)
            {
                IwCurve curve = edge.GetCurve();
                if (curve != null)
                {
                    IwTArray<double> pts = new IwTArray<double>();
                    curve.GetKnots(pts);

                    foreach (double knot in pts)
                    {
                        IwVector3d point;
                        curve.EvaluatePoint(knot, out point);

                        mesh.Points.Add(point);
                    }
                }
            }

            mesh.GenerateMesh(null);
            return mesh;
        }

        /// <summary>
        /// Builds the section lines of an object. For each enabled section axis (Z, then X, then
        /// Y), the shaded mesh is cut by NumberOfSections evenly spaced planes. With cutaway
        /// enabled, everything above one section plane is hidden, edges crossing it are clipped,
        /// and faces on it are cut into a separate shaded mesh returned through shadedSectionGCM,
        /// which otherwise stays null.
        /// </summary>
        public static AbsScreenSpaceEdgeGCM CreateCrossSectionMesh(AbsShadedGraphicsCacheMesh shadedGCM, 
            AbsScreenSpaceEdgeGCM edgeGCM, 
            AbsScreenSpacePointGCM pointGCM,
            bool showFaces,
            out AbsShadedGraphicsCacheMesh shadedSectionGCM,
            AbstractGeomObject geomObject)
        {
            IwTArray<int> newAttributes = new IwTArray<int>();
            shadedSectionGCM = null;
            AbsScreenSpaceEdgeGCM section = AbsScreenSpaceEdgeGCM.CreateInFactory(System.Windows.Media.Colors.Black, GraphicsCacheObjType.CrossHatch, false);

            IwMatrix matrix = null;
            // The mirror transform is used only when symmetry is on and both halves are shown;
            // otherwise matrix stays null.
            if (geomObject.UsingSymmetry && geomObject.BothSidesOfSymmetryAreVisible)
            {
                matrix = geomObject.MirrorTransform;
            }

            // The search tolerance scales with the size of the section bounding box.
            double facetSplitLength = geomObject.SectionBoundingBox.GetSize().Length() * IwMath.EffectiveZero;

            // All three spatial trees are built first, because the section and cutaway queries
            // below run against them.
            shadedGCM.BuildTree(geomObject);
            edgeGCM.BuildTree(null);
            pointGCM.BuildTree(null);

            IwVector3d center;
            double radius;
            geomObject.SectionBoundingBox.ComputeSphereBound(out center, out radius);

            IwVector3d origin = geomObject.SectionTransformation.Origin;

            int numLines = 0;

            for (int dir = 0; dir < 3; ++dir)
            {

                // The Z axis is used first, then X, then Y; an axis whose section flag is off is
                // skipped.
                IwVector3d axis = geomObject.SectionTransformation.ZAxis;
                if (dir == 0)
                {
                    axis = geomObject.SectionTransformation.ZAxis;
                    if (!geomObject.SectionZAxis)
                        continue;
                }
                else if (dir == 1)
                {
                    axis = geomObject.SectionTransformation.XAxis;
                    if (!geomObject.SectionXAxis)
                        continue;
                }
                else if (dir == 2)
                {
                    axis = geomObject.SectionTransformation.YAxis;
                    if (!geomObject.SectionYAxis)
                        continue;
                }

                double enter;
                double exit;
                int intersected = 0;


                // The line through the section origin along the axis gives the entry and exit
                // parameters on the section box.
                geomObject.SectionBoundingBox.IntersectLine(origin, axis, out intersected, out enter, out exit);

                // The planes span the box extent along the axis, centred on the section origin.
                radius = (exit - enter) / 2.0;
                IwVector3d start = origin - radius*axis;
                IwVector3d dir2 = axis*radius*2.0;

                IwVector3d[] dirsTest = new IwVector3d[] {axis};
                IwSolutionArray solutions = new IwSolutionArray(8);

                IwGraphicsCacheSolver solve = new IwGraphicsCacheSolver(IwSolverOperationType.Plane, IwSolutionRequestedType.Points,
                    facetSplitLength, 0.0, dirsTest, solutions);
                IwGCLSPointFace finder = new IwGCLSPointFace(solve, false);

                solve.FaceIntersections = new IwTArray<FaceIntersectionSegment>();

                // Planes sit strictly inside the span at (i + 1) / (N + 1): with N = 3 they are at
                // one quarter, one half and three quarters of dir2 from start.
                for (int i = 0; i < geomObject.NumberOfSections; ++i)
                {
                    double fraction = (i + 1.0)/(geomObject.NumberOfSections + 1.0);

                    IwVector3d query = start + fraction*dir2;

                    CacheVertexPrimitive prim = new CacheVertexPrimitive(null, query, 0);
                    // The query is a one-vertex tree at the plane point, solved against the shaded
                    // mesh tree for plane intersection segments.
                    IwTree<IwAObject> tree = new IwTree<IwAObject>(query, facetSplitLength, prim);

                    solve.FaceIntersections.ReSet();

                    finder.SetPoint(query);
                    solve.SolveTrees(tree, shadedGCM.CacheTree.tree, finder);

                    for (int j = 0; j < solve.FaceIntersections.Size; j++)
                    {
                        FaceIntersectionSegment segment = solve.FaceIntersections[j];
                        // newAttributes records the point indices of both ends of every section
                        // segment, and is applied once the mesh is generated.
                        newAttributes.Add(section.Points.Size);
                        newAttributes.Add(section.Points.Size + 1);
                        section.Points.Add(segment.startPoint);
                        section.Points.Add(segment.endPoint);
                         
                        section.Scales.Add(0.5f);
                        section.Scales.Add(0.5f);
                        // Plane section segments are drawn at half scale and all mapped to id 0.
                        section.Mapper.AddMapping(0, numLines++);
                    }

                    prim.Dispose();
                    tree.Dispose();
                }
            }


            // Cutaway uses a single plane: the first enabled axis among Z and X, or Y when neither
            // is enabled, negated when the cutaway is flipped.
            if (geomObject.SectionShowCutaway)
            {
                IwVector3d vectorToUse = geomObject.SectionTransformation.ZAxis;

                if (!geomObject.SectionZAxis)
                {
                    vectorToUse = geomObject.SectionTransformation.XAxis;
                    if (!geomObject.SectionXAxis)
                    {
                        vectorToUse = geomObject.SectionTransformation.YAxis;
                    }
                }

                if (geomObject.SectionFlipCutaway)
                {
                    vectorToUse = -vectorToUse;
                }

                IwVector3d[] dirs = new IwVector3d[]{vectorToUse};
                IwSolutionArray solutions = new IwSolutionArray(8);

                IwGraphicsCacheSolver solve = new IwGraphicsCacheSolver(IwSolverOperationType.HalfSpaceBelowExcludingPlane, IwSolutionRequestedType.Points,
                    facetSplitLength, 0.0, dirs, solutions);
                IwGCLSPointFace finder = new IwGCLSPointFace(solve, false);

                solve.FacesAbovePlane = new IwTArray<CacheFacePrimitive>();
                solve.FacesOnPlane = new IwTArray<CacheFacePrimitive>();

                IwVector3d query = geomObject.SectionTransformation.Origin;

                CacheVertexPrimitive prim = new CacheVertexPrimitive(null, query, 0);
                IwTree<IwAObject> tree = new IwTree<IwAObject>(query, facetSplitLength, prim);

                finder.SetPoint(query);

                if (shadedGCM.CacheTree != null)
                {
                    solve.SolveTrees(tree, shadedGCM.CacheTree.tree, finder);

                    // Triangles above or on the plane get attribute int.MaxValue in the shaded
                    // mesh's attribute array, which is then written back.
                    int[] attributes = (shadedGCM as AbsShadedGraphicsCacheMesh).GetAttributes();

                    foreach (var abovePrim in solve.FacesAbovePlane)
                    {
                        attributes[abovePrim.MeshID] = int.MaxValue;
                    }

                    foreach (var onPrim in solve.FacesOnPlane)
                    {
                        attributes[onPrim.MeshID] = int.MaxValue;
                    }

                    shadedGCM.SetAttributeArray(attributes);
                }

                // Edges above or on the plane are hidden in the edge mesh.
                if (edgeGCM.CacheTree != null)
                {
                    solve.EdgesAbovePlane = new IwTArray<CacheEdgePrimitive>();
                    solve.EdgesOnPlane = new IwTArray<CacheEdgePrimitive>();

                    IwGCLSPointEdge finderEdge = new IwGCLSPointEdge(solve);
                    finderEdge.SetPoint(query);
                    solve.SolveTrees(tree, edgeGCM.CacheTree.tree, finderEdge);

                    IwTArray<int> meshIds = new IwTArray<int>();

                    foreach (var abovePrim in solve.EdgesAbovePlane)
                    {
                        meshIds.Add(abovePrim.MeshID);
                    }

                    foreach (var onPrim in solve.EdgesOnPlane)
                    {
                        meshIds.Add(onPrim.MeshID);
                    }

                    edgeGCM.HideFaces(meshIds);
                }

                // Vertices above the plane are hidden; the point tree itself is also checked for
                // null.
                if (pointGCM.CacheTree != null && pointGCM.CacheTree.tree != null)
                {
                    solve.VerticesAbovePlane = new IwTArray<CacheVertexPrimitive>();

                    IwGCLSPointVertex finderPoints = new IwGCLSPointVertex(solve);
                    finderPoints.SetPoint(query);
                    solve.SolveTrees(tree, pointGCM.CacheTree.tree, finderPoints);

                    IwTArray<int> meshIds = new IwTArray<int>();

                    foreach (var abovePrim in solve.VerticesAbovePlane)
                    {
                        meshIds.Add(abovePrim.MeshID);
                    }
                    pointGCM.HideFaces(meshIds);
                }

                if (solve.EdgesOnPlane != null && solve.EdgesOnPlane.Size > 0)
                {
                    // Each edge lying across the plane is clipped at the intersection when it
                    // falls within the edge (param from 0 to 1): if the end lies above, the end
                    // moves to the intersection, otherwise the start does. Parallel edges are kept
                    // whole.
                    foreach (var edge in solve.EdgesOnPlane)
                    {
                        IwVector3d start = edge.Start;
                        IwVector3d end = edge.End;
                        IwVector3d dir = end - start;
                        double param;
                        bool parallel;
                        IwGU.LinePlaneIntersect(start, dir, origin, vectorToUse, out param, out parallel);
                        if (!parallel)
                        {
                            if (param >= 0 && param <= 1)
                            {
                                IwVector3d intPt = start + param*dir;
                                var side = IwGU.PlaneClassifyPoint(origin, vectorToUse, end, IwMath.EffectiveZero);

                                if (side == IwPointClassification.ABOVE)
                                {
                                    end = intPt;
                                }
                                else
                                {
                                    start = intPt;
                                }
                            }
                        }

                        section.Points.Add(start);
                        section.Points.Add(end);

                        section.Scales.Add(1f);
                        section.Scales.Add(1f);

                        // Cut edges are drawn at full scale and mapped back to the unique id of
                        // their original edge.
                        int meshID = edgeGCM.Mapper.GetCorrespondingUniqueID(edge.MeshID);

                        section.Mapper.AddMapping(meshID, numLines++);
                    }
                }

                if (solve.FacesOnPlane.Size > 0)
                {
                    // Faces on the plane are cut into a new shaded mesh that uses the object's
                    // colour and materials.
                    IndexedOpenGLMesh faceMesh = new IndexedOpenGLMesh(false);

                    shadedSectionGCM = new OglShadedGraphicsCacheMesh(faceMesh, geomObject.ObjectColor, GraphicsCacheObjType.Faces, true);
                    shadedSectionGCM.Materials = geomObject.Materials;

                    IwTArray<int> indices = new IwTArray<int>();
                    IwTArray<IwVector3f> verts = new IwTArray<IwVector3f>();
                    IwTArray<IwVector3f> normals = new IwTArray<IwVector3f>();

                    IwTArray<IwVector3f> ptOut = new IwTArray<IwVector3f>();
                    IwTArray<IwVector3f> normOut = new IwTArray<IwVector3f>();

                    int onPlaneSize = solve.FacesOnPlane.Size;
                    CacheFacePrimitive[] myData = solve.FacesOnPlane.GetDataArray();

                    int[] srcIndices;
                    int[] attributes;
                    IwVector3f[] srcVerts;
                    IwVector3f[] srcNormals;

                    shadedGCM.GetTriangles(out srcIndices, out attributes, out srcVerts, out srcNormals);

                    for (int fNum = 0; fNum < onPlaneSize; fNum++)
                    {
                        CacheFacePrimitive prim1 = myData[fNum];
                        int faceID = prim1.MeshID;
                        // Triangles are stored as three consecutive indices, so the triangle with
                        // MeshID 5 starts at index 15.
                        int indexOfFace = faceID * 3;

                        CutTriangleWithPlane(origin, vectorToUse, indexOfFace, srcIndices, srcVerts, srcNormals, ptOut, normOut);

                        // New vertices are appended and indexed consecutively; a 3-point cut gives
                        // one triangle and a 6-point cut gives two.
                        int indCount = verts.Size;

                        for (int j = 0; j < ptOut.Size; j++)
                        {
                            verts.Add(ptOut[j]);
                            normals.Add(normOut[j]);
                        }

                        if (ptOut.Size >= 3)
                        {
                            indices.Add(indCount++);
                            indices.Add(indCount++);
                            indices.Add(indCount++);
                        }

                        if (ptOut.Size >= 4)
                        {
                            indices.Add(indCount++);
                            indices.Add(indCount++);
                            indices.Add(indCount++);
                        }
                    }

                    shadedSectionGCM.GenerateMesh(verts, normals, indices, matrix);
                    // The section face mesh is visible only when showFaces is set.
                    shadedSectionGCM.SetStandardAttributeVisible(showFaces);
                }
            }

            if (section != null)
            {
                // X-ray sections are drawn without depth testing.
                section.DisableZBuffer = geomObject.XRaySections;
                section.GenerateMesh(matrix);
                section.SetAttributes(newAttributes);
            }

            return section;
        }

        /// <summary>
        /// Keeps the part of one triangle that is not above the plane. Walking the three edges, a
        /// vertex below or on the plane is kept and every crossing adds an interpolated point and
        /// normal. One vertex above gives four points, two above gives three, none above gives the
        /// original triangle, and all above gives nothing.
        /// </summary>
        public static void CutTriangleWithPlane(IwVector3d planePoint, IwVector3d planeNormal, int indexOfFace, int[] indices, IwVector3f[] verts, IwVector3f[] normals, IwTArray<IwVector3f> newPoints, IwTArray<IwVector3f> newNormals)
        {
            newPoints.ReSet();
            newNormals.ReSet();

            // The tolerance grows with planePoint's GetMaxDimension, so classification scales with
            // the coordinate size.
            double tolerance = IwMath.EffectiveZero * (1 + planePoint.GetMaxDimension());

            for (int i = 0; i < 3; i++)
            {
                IwVector3d pt1 = verts[indices[i + indexOfFace]].GetVector3d();
                IwVector3d n1 = normals[indices[i + indexOfFace]].GetVector3d();

                int index2 = i + 1 + indexOfFace;
                // The third edge wraps from vertex 2 back to vertex 0.
                if (i == 2)
                {
                    index2 = indexOfFace;
                }
                IwVector3d pt2 = verts[indices[index2]].GetVector3d();
                IwVector3d n2 = normals[indices[index2]].GetVector3d();

                bool class1 = (IwGU.PlaneClassifyPoint(planePoint, planeNormal, pt1, tolerance) == IwPointClassification.ABOVE);
                bool class2 = (IwGU.PlaneClassifyPoint(planePoint, planeNormal, pt2, tolerance) == IwPointClassification.ABOVE);

                if (class1 != class2)
                {
                    // When only pt2 is above, pt1 is kept before the crossing point. Tracing A
                    // below, B above, C below gives A, AB, BC, C.
                    if (class2)
                    {
                        newPoints.Add(pt1);
                        newNormals.Add(n1);
                    }

                    double param;
                    bool parallel;
                    if (IwGU.LinePlaneIntersect(pt1, pt2 - pt1, planePoint, planeNormal, out param, out parallel) && !parallel)
                    {
                        newPoints.Add(pt1 + param * (pt2 - pt1));
                        // The normal is interpolated linearly with the same parameter and is not
                        // renormalised.
                        newNormals.Add(n1 + param * (n2 - n1));
                    }
                }
                else if (!class1 && !class2)
                {
                    newPoints.Add(pt1);
                    newNormals.Add(n1);
                }
            }

            if (newPoints.Size > 0)
            {
                // Any size other than 0, 3 or 4, as when an intersection was skipped, triggers an
                // assertion.
                if (newPoints.Size != 3 && newPoints.Size != 4)
                {
                    IwAssert.Fails();
                }
            }

            // A quad a, b, c, d becomes a, b, c, c, d, a, so the output is always a triangle list:
            // (a,b,c) and (c,d,a).
            if (newPoints.Size == 4)
            {
                newPoints.InsertAt(2, newPoints[2]);
                newPoints.Add(newPoints[0]);

                newNormals.InsertAt(2, newNormals[2]);
                newNormals.Add(newNormals[0]);
            }
        }


        /// <summary>
        /// Tessellates a curve over its natural interval and appends it as line segments. A
        /// polyline p0..p3 becomes p0, p1, p1, p2, p2, p3, giving three segments, each mapped from
        /// edgeID to the next curEdgeId. The tessellation must return at least one point.
        /// </summary>
        public static void TessellateCurveIntoMesh(AbsScreenSpaceEdgeGCM wireframeMesh, IwCurve cur, double dChordHeightTolerance, double dAngleToleranceDeg, int edgeID, ref int curEdgeId)
        {
            IwTArray<IwVector3d> pts = new IwTArray<IwVector3d>();

            cur.Tessellate(cur.NaturalInterval, dChordHeightTolerance, dAngleToleranceDeg, 2, null, pts);

            wireframeMesh.Points.Add(pts[0]);

            for (int i = 1; i < pts.Size - 1; ++i)
            {
                wireframeMesh.Points.Add(pts[i]);
                // The mapping for a segment is added once its end point is written, so mapping
                // order matches segment order.
                wireframeMesh.Mapper.AddMapping(edgeID, curEdgeId++);
                wireframeMesh.Points.Add(pts[i]);
            }

            wireframeMesh.Points.Add(pts.GetLast());
            // A single-point tessellation still adds one degenerate segment and one mapping.
            wireframeMesh.Mapper.AddMapping(edgeID, curEdgeId++);
        }

        public ViewportContainer ViewportContainer
        {
            get { return viewportContainer; }
        }

        public EffectContainer EffectContainer
        {
            // Null while no device was available to InitializeNonSerializedComponents or
            // InitializeComponent.
            get { return m_effectContainer; }
        }

        public AnimationContainer AnimationContainer
        {
            get { return m_animationContainer; }
        }

        public GraphicObjContainer GraphicObjContainer
        {
            get { return m_graphicObjContainer; }
        }

        public ConstructionPlaneContainer ConstructionPlaneContainer
        {
            // The setter replaces the construction plane container without disposing the old one.
            get { return gridContainer; }
            set { gridContainer = value; }
        }

        public GizmoContainer GizmoObjContainer
        {
            get { return m_gizmoContainer; }
        }

        /// <summary>
        /// Runs base initialization, creates the effect container from Global.Device if it is still
        /// missing, then initializes the graphic object and construction plane containers when they
        /// exist.
        /// </summary>
        public override void InitializeComponent()
        {
            base.InitializeComponent();

            if (m_effectContainer == null)
            {
                m_effectContainer = new EffectContainer(Global.Device);
            }

            if (m_graphicObjContainer != null)
            {
                m_graphicObjContainer.InitializeComponent();
            }

            if (gridContainer != null)
            {
                gridContainer.InitializeComponent();
            }
        }

        /// <summary>
        /// Releases resources used by this node instance
        /// and calls Dispose on children.
        /// Override to supply additional disposal tasks.
        /// </summary>
        /// <param name="disposing">true if called from Dispose()</param>
        protected override void Dispose(bool disposing)
        {
            // The disposed flag makes repeated calls do nothing. Managed containers are released
            // only when disposing is true, while base disposal runs in both cases.
            if (!disposed)
            {
                if (disposing)
                {
                    // Clears the global command stack, which is not this context's own
                    // CMController.
                    Global.CommandModeController.ClearCommandStack();
                    viewportContainer.Dispose();
                    if (m_materialContainer != null)
                    {
                        m_materialContainer.Dispose();
                    }
                    if (m_effectContainer != null)
                    {
                        m_effectContainer.Dispose();
                    }

                    // The grid, animation and executive are disposed unconditionally, so they must
                    // exist, as the constructor guarantees.
                    gridContainer.Dispose();

                    AnimationContainer.Dispose();
                    objectExecutive.Dispose();

                    ExistingPIDs = null;

                    m_hiddenBodies.Dispose();

                    GizmoObjContainer.Dispose();
                    // The field is cleared before the container is disposed, so
                    // GraphicObjContainer already returns null while the old container tears down.
                    var temp = GraphicObjContainer;
                    m_graphicObjContainer = null;
                    temp.Dispose();

                    // The template container is disposed only if it was ever created.
                    if (m_materialTemplateContainer != null)
                    {
                        m_materialTemplateContainer.Dispose();
                    }
                }

                base.Dispose(disposing);

                disposed = true;
            }
        }

        /// <summary>
        /// The finalizer passes false, so only base disposal runs and the managed containers are
        /// left alone.
        /// </summary>
        ~PlatformContext()
        {
            Dispose(false);
        }

        /// <summary>
        /// Chooses the reader for a stored attribute by its numeric id and passes the behaviour
        /// value on as IwAttributeBehaviorType. AttributeType.BrepConstraint is one of the ids, and
        /// any unlisted id returns null, which the caller must handle.
        /// </summary>
        public static IwAttribute DirectAttributeReader(IwDatabaseIO rDB, int attributeID, int attributeBehavior)
        {
            switch (attributeID)
            {
                case 324:
                    return EdgeSubDAttr.DirectRead(rDB, attributeID, (IwAttributeBehaviorType)attributeBehavior);
                case 323:
                    return FaceSubDAttr.DirectRead(rDB, attributeID, (IwAttributeBehaviorType)attributeBehavior);
                case 327:
                    return VertexSubDAttr.DirectRead(rDB, attributeID, (IwAttributeBehaviorType)attributeBehavior);
                case AttributeType.BrepConstraint:
                    return BrepConstraintAttribute.DirectRead(rDB, attributeID, (IwAttributeBehaviorType)attributeBehavior);
                case 329:
                    return BrepTangencyOverrideAttribute.DirectRead(rDB, attributeID, (IwAttributeBehaviorType)attributeBehavior);
                case 328:
                    return MultiSurfacesConstraintAttribute.DirectRead(rDB, attributeID, (IwAttributeBehaviorType)attributeBehavior);
                default:
                    return null;
            }
        }

    }
}
