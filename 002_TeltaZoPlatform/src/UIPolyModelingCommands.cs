/*
 * Registers the polygon and subdivision modeling ribbon commands with the application's command
 * bindings and supplies their execute and can-execute handlers. Each command is a static
 * RibbonCommand created on first access and exposed through a property. InitializeComponent pairs
 * each command with an execute handler in this class and a can-execute predicate that is either
 * here or in UISubDModelingCommands. Most execute handlers fetch the current edit object through
 * Global.GetEditObject, adjust its display, picking and snapping state, and then either push an
 * interactive command mode onto its CommandModeManager or send a one-shot command and invalidate
 * and repaint. State shared across handlers is the set of static command fields, the
 * SetTransparencyChecked callback, and the global edit object and selection that the handlers
 * read.
 */
using System;
using System.Windows.Input;
using ActiproSoftware.Windows.Controls.Ribbon.Input;
using TeltaZo.IwGeometry;
using TeltaZo.Poly;
using TeltaZo.Power;
using TeltaZo.Power.Platform.Resources.Strings;
using TeltaZo.SubdivisionLibrary;
using System.Linq;


namespace TeltaZo.Platform
{
    /// <summary>
    /// Class which hosts modeling commands and command bindings.
    /// </summary>
    public class UIPolyModelingCommands
    {
        /// <summary>
        /// Evaluated once when an instance is constructed, so it holds whatever the edit object was
        /// at that moment; the static BrepObject property below queries the edit object again on
        /// every read.
        /// </summary>
        private VPGABrepObject brep = Global.GetEditObject() as VPGABrepObject;

        /// <summary>
        /// Method get the editable VPGABrepObject.
        /// </summary>
        public static VPGABrepObject BrepObject
        {
            // The as-cast yields null when nothing is being edited or the edit object is not a
            // brep. CanConvertBrepToSubd and ConvertCADToPoly use that null to choose between brep
            // edit mode and object-selection mode.
            get { return (Global.GetEditObject() as VPGABrepObject); }
        }

        /// <summary>
        /// Method to initialize all ribbon commands.
        /// </summary>
        /// <param name="commandBindings">
        /// The list of applcation-wide command bindings to which we add our
        /// list.
        /// </param>
        public static void InitializeComponent(CommandBindingCollection commandBindings)
        {
            commandBindings.Add(new CommandBinding(SketchToSubDCommand,
                 ConvertSketchToSubD, CanConvertSketchToSubD));
            commandBindings.Add(new CommandBinding(CADToPolyCommand,
                 ConvertCADToPoly, CanConvertBrepToSubd));
            commandBindings.Add(new CommandBinding(ToggleRefGeomCommand,
                  ToggleRefGeom, UISubDModelingCommands.CanExecuteRetopoCommand));
            commandBindings.Add(new CommandBinding(CreateEdgesCommand,
                 CreateEdges, UISubDModelingCommands.CanExecuteRetopoCommand));
            commandBindings.Add(new CommandBinding(DrawEdgesCommand,
                 DrawEdges, UISubDModelingCommands.CanExecuteRetopoCommand));
            commandBindings.Add(new CommandBinding(PaintFacesCommand,
                 PaintFaces, UISubDModelingCommands.CanExecuteRetopoCommand));
            commandBindings.Add(new CommandBinding(CreateVerticesCommand,
                 CreateVertices, UISubDModelingCommands.CanExecuteSubDCommand));
            commandBindings.Add(new CommandBinding(InsertEdgesCommand,
                 InsertEdges, UISubDModelingCommands.CanExecuteSubDCommand));
            commandBindings.Add(new CommandBinding(FaceCutCommand,
                 CutFaces, UISubDModelingCommands.CanExecuteSubDFaceCommand));
            commandBindings.Add(new CommandBinding(QuickSliceCommand,
                 QuickSlice, UISubDModelingCommands.CanExecuteSubDCommand));
            commandBindings.Add(new CommandBinding(FaceHingeCommand,
                 FaceHinge, UISubDModelingCommands.CanExecuteSelectedSubDFaceCommand));
            commandBindings.Add(new CommandBinding(FlipFacesCommand,
                 FlipFaces, UISubDModelingCommands.CanExecuteSubDCommand));
            commandBindings.Add(new CommandBinding(FaceGridCommand,
                 FaceGrid, UISubDModelingCommands.CanExecuteRetopoCommand));
            commandBindings.Add(new CommandBinding(WrapAroundCommand,
                 FillGrid, UISubDModelingCommands.CanExecuteRetopoCommand));
            commandBindings.Add(new CommandBinding(AddToReferenceMesh,
                 AddToRefMesh, UISubDModelingCommands.CanExecuteRetopoCommandWithFaceSelection));
            commandBindings.Add(new CommandBinding(CreateBoundingBoxCommand,
                 CreateBoundingBox, UISubDModelingCommands.CanExecuteRetopoCommand));
            commandBindings.Add(new CommandBinding(SnapToReferenceGeometryCommand,
                 SnapToReferenceGeometry, UISubDModelingCommands.CanExecuteRetopoCommand));
            commandBindings.Add(new CommandBinding(CreateBrepConstraintCommand,
                 CreateNurbsContraintToPolyObjects, CanCreateNurbsConstraintToPolyObjects));
        }

        #region CADToPolyCommand

        /// <summary>
        /// Backing field for CADToPolyCommand. It stays null until the property getter first runs,
        /// and every later read returns that same instance. Each region below uses a field of this
        /// kind for its own command.
        /// </summary>
        private static RibbonCommand cadToSubDCommand;

        /// <summary>
        /// Gets the cad to subD command.
        /// </summary>
        /// <value>The cad to subD command.</value>
        public static RibbonCommand CADToPolyCommand
        {
            get
            {
                // Creating the command on first access means the binding made in
                // InitializeComponent and any later reads share one command instance.
                if (cadToSubDCommand == null)
                {
                    cadToSubDCommand = new RibbonCommand("CADToPolyCommand", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), CommandLabels.CADToPoly,
                    "/Platform;component/Resources/Brep_To_Subd_32.png",
                    "/Platform;component/Resources/Brep_To_Subd_24.png", "Convert CAD Brep to a tessellated polygonal mesh");
                }

                return cadToSubDCommand;
            }
        }

        /// <summary>
        /// Methdod to decide if currently selected items are convertable to subD.
        /// </summary>
        /// <param name="sender">
        /// Initiator of event.
        /// </param>
        /// <param name="e">Parameters.</param>
        public static void CanConvertBrepToSubd(object sender, CanExecuteRoutedEventArgs e)
        {
            // Defaults leave the query unhandled and disabled. If no brep is being edited and no
            // single brep is selected, WPF keeps routing the query to other handlers.
            e.Handled = false;
            e.CanExecute = false;

            // determine if we are in an editable VPGABrepObject.
            if (BrepObject != null)
            {
                // While a brep is being edited the command is enabled whatever topology is
                // selected. ConvertCADToPoly then filters that selection down to faces.
                e.Handled = true;
                e.CanExecute = true;
            }
            else
            {
                // Outside brep edit mode, the command is enabled when GetSingleSelectedObject
                // returns a brep object.
                var brep = Global.OpenContext.ObjectExec.GetSingleSelectedObject<VPGABrepObject>()
                               as VPGABrepObject;

                if (brep != null)
                {
                    e.Handled = true;
                    e.CanExecute = true;
                }
            }
        }

        /// <summary>
        /// Method finds the brep faces to convert and calls the converter.
        /// </summary>
        /// <param name="sender">
        /// Initiator of event.
        /// </param>
        /// <param name="e">Parameters.</param>
        public static void ConvertCADToPoly(object sender, ExecutedRoutedEventArgs e)
        {
            // Faces come from one of two sources. In brep edit mode only the selected faces are
            // converted. Otherwise every face of the selected brep object is converted.
            var brep = BrepObject;
            var faces = new IwTArray<IwFace>();
            if (brep != null)
            {
                // The current selection can hold other topology besides faces, so only IwFace
                // entries are kept. Edges or vertices in it are skipped.
                var selection = brep.BrepExec.CurrentSelection.GetSelectedObjects();
                foreach (var obj in selection)
                {
                    if (obj is IwFace)
                        faces.Add(obj as IwFace);
                }
            }
            else
            {
                // This branch runs when no brep is being edited. Here CanConvertBrepToSubd enabled
                // the command because a brep object was selected, and that object is fetched
                // again.
                brep = Global.OpenContext.ObjectExec.GetSingleSelectedObject<VPGABrepObject>()
                               as VPGABrepObject;
                // if Brep is compressed, decompress it
                if (brep.Brep.IsCompressed())
                    brep.Brep.Decompress();

                // Clears the object selection before conversion; the new SubD object becomes the
                // selection at the end.
                Global.OpenContext.ObjectExec.ClearSelection();
                // GetFaces fills the array with the brep's faces, so the whole body is converted
                // rather than a face subset.
                brep.Brep.GetFaces(faces);
            }
            // The brep creates and adds the SubD object itself. The source brep is then hidden
            // rather than removed, so it stays in the scene.
            var SubDObject = brep.ConvertAndAddSubdObject(faces);
            brep.IsVisible = false;
            // Replace makes the new SubD object the only selected object, which is what the
            // can-execute handlers see on their next query.
            Global.OpenContext.ObjectExec.Select(SubDObject, SelectAction.Replace);
        }

        #endregion

        #region CreateBrepConstraintCommand

        /// <summary>
        /// Backing field for CreateBrepConstraintCommand, filled on first access by its property
        /// getter.
        /// </summary>
        private static RibbonCommand createBrepConstraintCommand;

        /// <summary>
        /// Gets the create brep constraint command.
        /// </summary>
        /// <value>The create brep constraint command.</value>
        public static RibbonCommand CreateBrepConstraintCommand
        {
            get
            {
                if (createBrepConstraintCommand == null)
                {
                    createBrepConstraintCommand = new RibbonCommand("CreateBrepConstraintCommand", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), CommandLabels.CreateBrepConstraint,
                    "/Platform;component/Resources/Brep_To_Subd_32.png",
                    "/Platform;component/Resources/Brep_To_Subd_24.png", "Create Brep Constraints to Selected Polygon Objects");
                }

                return createBrepConstraintCommand;
            }
        }

        /// <summary>
        /// Gets the brep sub D objects from selected graphic nodes.
        /// </summary>
        private static void GetBrepSubDObjectsFromSelectedGraphicNodes(IwTArray<VPGABrepObject> brepObjs, IwTArray<VPGASubDObject> subDObjs)
        {
            // Both output arrays are reset first, so callers receive only the nodes in the current
            // selection even if they pass arrays that already hold items.
            brepObjs.ReSet();
            subDObjs.ReSet();

            var graphicNodes = Global.OpenContext.ObjectExec.GetSelectedGraphicNodes();
            // A null node list returns with both arrays empty.
            // CanCreateNurbsConstraintToPolyObjects then leaves the command disabled.
            if (graphicNodes == null)
                return;

            for (var i = 0; i < graphicNodes.Size; ++i)
            {
                var node = graphicNodes[i];
                // Each node is tested as a brep first and then as a SubD object; any other node
                // type is ignored. Example: a selection of one brep, two SubD objects and a curve
                // yields brepObjs size 1 and subDObjs size 2.
                var brepObj = node as VPGABrepObject;
                if (brepObj != null)
                {
                    brepObjs.Add(brepObj);
                }
                else
                {
                    var subD = node as VPGASubDObject;
                    if (subD != null)
                        subDObjs.Add(subD);
                }
            }
        }

        /// <summary>
        /// Determine if we can create a nurbs constraint to a poly object.
        /// </summary>
        /// <param name="sender">Sender which generated this request.</param>
        /// <param name="e">Information about the current selection.</param>
        public static void CanCreateNurbsConstraintToPolyObjects(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = false;
            e.CanExecute = false;

            var brepObjs = new IwTArray<VPGABrepObject>();
            var subDObjs = new IwTArray<VPGASubDObject>();
            GetBrepSubDObjectsFromSelectedGraphicNodes(brepObjs, subDObjs);

            // Enabled only for exactly one brep together with at least one SubD object. For
            // example, 1 brep and 3 SubD objects is allowed, but 2 breps and 1 SubD object is not.
            if ((brepObjs.Size == 1) && (subDObjs.Size >= 1))
            {
                e.Handled = true;
                e.CanExecute = true;
            }
        }

        /// <summary>
        /// Create a nurbs constraint to a poly object command.
        /// </summary>
        /// <param name="sender">Sender which generated this request.</param>
        /// <param name="e">Information about the current selection.</param>
        public static void CreateNurbsContraintToPolyObjects(object sender, ExecutedRoutedEventArgs e)
        {
            Global.OpenContext.ObjectExec.GetSelectedGraphicNodes();

            var brepObjs = new IwTArray<VPGABrepObject>();
            var subDObjs = new IwTArray<VPGASubDObject>();
            GetBrepSubDObjectsFromSelectedGraphicNodes(brepObjs, subDObjs);
            if ((brepObjs.Size != 1) && (subDObjs.Size != 1))
            {
                IwAssert.Fails();
                return;
            }

            // Only the first SubD object in the array receives the constraint, even though the
            // can-execute check allows several to be selected.
            var subDObj = subDObjs.GetFirst();
            var brepObj = brepObjs.GetFirst();
            var brep = brepObj.BrepExec.Brep;

            // The flags are set in sequence: faces, edges and vertices are unhidden, parameter
            // isolines are chosen, and then faces are hidden again. The end state shows edges,
            // vertices and isolines without shaded faces.
            brepObj.HideFaces = false;
            brepObj.HideEdges = false;
            brepObj.HideVertices = false;
            brepObj.SurfaceInfoDisplay = SurfaceInfoDisplayType.ParamIsolines;
            brepObj.HideFaces = true;

            // The brep becomes the SubD object's reference geometry and is shown.
            subDObj.ReferenceGeometry = brepObj;
            subDObj.HideReferenceGeometry = false;

            // IDMappersAssignIDsToNewTopology is called on SubDExec.ConstraintBrep, so it has to
            // run after SetConstraintBrep has stored the brep.
            subDObj.SubDExec.IsConstrainedToReferenceGeometry = true;
            subDObj.SubDExec.SetConstraintBrep(brepObj.BrepExec.Brep);
            subDObj.SubDExec.ConstraintBrep.IDMappersAssignIDsToNewTopology();

            // The brep is removed from the scene's graphic container. The SubD object still holds
            // it through ReferenceGeometry and its constraint brep.
            Global.OpenContext.GraphicObjContainer.RemoveChild(brepObj);
        }

        #endregion

        #region SketchToSubdCommand

        /// <summary>
        /// Backing field for SketchToSubDCommand, filled on first access by its property getter.
        /// </summary>
        private static RibbonCommand sketchToSubDCommand;

        /// <summary>
        /// Gets the sketch to subD command.
        /// </summary>
        /// <value>The sketch to subD command.</value>
        public static RibbonCommand SketchToSubDCommand
        {
            get
            {
                if (sketchToSubDCommand == null)
                {
                    sketchToSubDCommand = new RibbonCommand("SketchToSubDCommand", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), CommandLabels.SketchToSubD,
                    "/Platform;component/Resources/Brep_To_Subd_32.png",
                    "/Platform;component/Resources/Brep_To_Subd_24.png","Convert CAD Brep to a tessellated polygonal mesh");
                }

                return sketchToSubDCommand;
            }
        }

        /// <summary>
        /// Methdod to decide if currently selected items are convertable to subD.
        /// </summary>
        /// <param name="sender">
        /// Initiator of event.
        /// </param>
        /// <param name="e">Parameters.</param>
        public static void CanConvertSketchToSubD(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = false;
            e.CanExecute = false;

            // Enabled when GetSingleSelectedObject returns a sketch object; otherwise the defaults
            // leave the query disabled and unhandled.
            var sketchObject = Global.OpenContext.ObjectExec.GetSingleSelectedObject<VPGASketchObject>()
                            as VPGASketchObject;

            // determine if a single sketch object is selected.
            if (sketchObject != null)
            {
                e.Handled = true;
                e.CanExecute = true;
            }
        }

        /// <summary>
        /// Method finds the selected sketch object and calls the converter.
        /// </summary>
        /// <param name="sender">
        /// Initiator of event.
        /// </param>
        /// <param name="e">Parameters.</param>
        public static void ConvertSketchToSubD(object sender, ExecutedRoutedEventArgs e)
        {
            // The sketch object fetched here is the one whose presence CanConvertSketchToSubD
            // checked before enabling the command.
            var sketchObject = Global.OpenContext.ObjectExec.GetSingleSelectedObject<VPGASketchObject>()
                            as VPGASketchObject;

            // The selection is cleared and the sketch is hidden. The new SubD object is then put
            // straight into editing through Edit, whereas ConvertCADToPoly only selects its
            // result.
            Global.OpenContext.ObjectExec.ClearSelection();
            var subdObject = sketchObject.ConvertAndAddSubdObject(20, 45, 10);
            sketchObject.IsVisible = false;
            subdObject.Edit();
        }

        #endregion

        #region DrawEdgesCommand

        /// <summary>
        /// Backing field for DrawEdgesCommand, filled on first access by its property getter.
        /// </summary>
        private static RibbonCommand drawEdgesCommand;

        /// <summary>
        /// Gets the draw edges command.
        /// </summary>
        /// <value>The draw edges command.</value>
        public static RibbonCommand DrawEdgesCommand
        {
            get
            {
                if (drawEdgesCommand == null)
                {
                    drawEdgesCommand = new RibbonCommand("DrawEdgesCommand", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), CommandLabels.DrawEdges,
                    "/Platform;component/Resources/draw_edges_24.png",
                    "/Platform;component/Resources/draw_edges_24.png", "Draw edges");
                }

                return drawEdgesCommand;
            }
        }

        /// <summary>
        /// Method to cause the DrawEdges command mode.
        /// </summary>
        /// <param name="sender">
        /// Initiator of event.
        /// </param>
        /// <param name="e">Parameters.</param>
        public static void DrawEdges(object sender, ExecutedRoutedEventArgs e)
        {
            // The as-cast gives null for an edit object that is not a SubD object. The can-execute
            // predicate bound in InitializeComponent decides when this handler runs.
            var subDObj = Global.GetEditObject() as VPGASubDObject;

            // The setup below switches to the control mesh, makes edges, vertices and faces visible and
            // pickable, and snaps to an approximate plane before the edge-drawing mode is pushed.
            subDObj.DisplayMode = DisplayMode.ControlMesh;
            // Called right after the display mode change and keyed by the DisplayControlMesh
            // label. The TopoVisibility call below follows the visibility flag changes in the same
            // way.
            GlobalFramework.UICallback.ConnectDuplicateUI(Power.Platform.Resources.Strings.CommandLabels.DisplayControlMesh);
            subDObj.HighlightSubDMesh = false;

            subDObj.HideEdges = false;
            subDObj.HideVertices = false;
            subDObj.HideFaces = false;
            GlobalFramework.UICallback.ConnectDuplicateUI("TopoVisibility");
            subDObj.CanBePicked = true;
            // ToApproxPlane snapping is used by DrawEdges, CreateEdges, PaintFaces and
            // CreateVertices. InsertEdges, CutFaces, QuickSlice and FaceHinge snap ToEdges
            // instead.
            subDObj.SnappingParameters = new IwSnappingParameters(IwSnappingConstraintType.ToApproxPlane);
            // Wireframe display is switched on for the whole active viewport, not only for this
            // object.
            Global.ActiveViewport.DisplayWireframe = true;

            if (subDObj != null)
                subDObj.CommandModeManager.PushCommandMode<VPGADrawPolyEdgesCmdMode>();

            // Of the mode commands in this class, only DrawEdges refreshes selection information
            // after pushing its mode.
            GlobalFramework.UICallback.RefreshSelectionInformation();
        }

        #endregion

        #region CreateEdgesCommand

        /// <summary>
        /// Backing field for CreateEdgesCommand, filled on first access by its property getter.
        /// </summary>
        private static RibbonCommand createEdgesCommand;

        /// <summary>
        /// Gets the create edges command.
        /// </summary>
        /// <value>The create edges command.</value>
        public static RibbonCommand CreateEdgesCommand
        {
            get
            {
                if (createEdgesCommand == null)
                {
                    createEdgesCommand = new RibbonCommand("CreateEdgesCommand", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), CommandLabels.CreateEdges,
                    "/Platform;component/Resources/create_edge_32.png",
                    "/Platform;component/Resources/create_edge_24.png",   "Create edges");
                }

                return createEdgesCommand;
            }
        }

        /// <summary>
        /// Method to cause the CreateEdges command mode.
        /// </summary>
        /// <param name="sender">
        /// Initiator of event.
        /// </param>
        /// <param name="e">Parameters.</param>
        public static void CreateEdges(object sender, ExecutedRoutedEventArgs e)
        {
            // Uses the same preparation as DrawEdges, but pushes VPGACreatePolyEdgesCmdMode and
            // does not refresh selection information afterwards.
            var subDObj = Global.GetEditObject() as VPGASubDObject;

            subDObj.DisplayMode = DisplayMode.ControlMesh;
            GlobalFramework.UICallback.ConnectDuplicateUI(Power.Platform.Resources.Strings.CommandLabels.DisplayControlMesh);
            subDObj.HighlightSubDMesh = false;

            subDObj.HideEdges = false;
            subDObj.HideFaces = false;
            subDObj.HideVertices = false;
            GlobalFramework.UICallback.ConnectDuplicateUI("TopoVisibility");
            subDObj.CanBePicked = true;
            subDObj.SnappingParameters = new IwSnappingParameters(IwSnappingConstraintType.ToApproxPlane);
            Global.ActiveViewport.DisplayWireframe = true;

            if (subDObj != null)
                subDObj.CommandModeManager.PushCommandMode<VPGACreatePolyEdgesCmdMode>();
        }
        #endregion

        #region FaceGridCommand

        /// <summary>
        /// Backing field for FaceGridCommand, filled on first access by its property getter.
        /// </summary>
        private static RibbonCommand faceGridCommand;

        /// <summary>
        /// Gets the FaceGridCommand command.
        /// </summary>
        /// <value>The FaceGridCommand command.</value>
        public static RibbonCommand FaceGridCommand
        {
            get
            {
                if (faceGridCommand == null)
                {
                    faceGridCommand = new RibbonCommand("FaceGridCommand", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), CommandLabels.FaceGrid,
                    "/Platform;component/Resources/face_grid_24.png",
                    "/Platform;component/Resources/face_grid_24.png", "Create face grid");
                }

                return faceGridCommand;
            }
        }

        /// <summary>
        /// Method to cause the FaceGrid command mode.
        /// </summary>
        /// <param name="sender">
        /// Initiator of event.
        /// </param>
        /// <param name="e">Parameters.</param>
        public static void FaceGrid(object sender, ExecutedRoutedEventArgs e)
        {
            // Pushes VPGAFaceGridCmdMode without changing display, visibility or snapping
            // settings. If the edit object is not a SubD object, the handler does nothing.
            var subDObj = Global.GetEditObject() as VPGASubDObject;

            if (subDObj != null)
                subDObj.CommandModeManager.PushCommandMode<VPGAFaceGridCmdMode>();
        }
        #endregion

        #region CreateBoundingBoxCommand

        /// <summary>
        /// Backing field for CreateBoundingBoxCommand, filled on first access by its property
        /// getter.
        /// </summary>
        private static RibbonCommand createBoundingBoxCommand;

        /// <summary>
        /// Gets the CreateBoundingBoxCommand command.
        /// </summary>
        /// <value>The CreateBoundingBoxCommand command.</value>
        public static RibbonCommand CreateBoundingBoxCommand
        {
            get
            {
                if (createBoundingBoxCommand == null)
                {
                    createBoundingBoxCommand = new RibbonCommand("CreateBoundingBoxCommand", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), CommandLabels.CreateBoundingBox,
                    "/Platform;component/Resources/face_grid_24.png",
                    "/Platform;component/Resources/face_grid_24.png", "Create Bounding Box");
                }

                return createBoundingBoxCommand;
            }
        }

        /// <summary>
        /// The signature matches an ordinary event handler, so CreateBoundingBox can forward its
        /// own sender and event arguments unchanged.
        /// </summary>
        public delegate void SetTransparencyCheckedDelegate(object sender, EventArgs e);

        /// <summary>
        /// Static callback that CreateBoundingBox invokes only when it is non-null.
        /// </summary>
        public static SetTransparencyCheckedDelegate SetTransparencyChecked;

        /// <summary>
        /// Method to create a bounding box around the selected retopo mesh.
        /// </summary>
        /// <param name="sender">
        /// Initiator of event.
        /// </param>
        /// <param name="e">Parameters.</param>
        public static void CreateBoundingBox(object sender, ExecutedRoutedEventArgs e)
        {
            var subDObj = Global.GetEditObject() as VPGASubDObject;
            // The SubD object's reference geometry must be a mesh object, because its local
            // bounding box sets the size and position of the new box.
            var refObj = subDObj.ReferenceGeometry as VPGAMeshObject;
            var bbox = refObj.LocalBoundingBox;
            var max = bbox.GetMax();
            var min = bbox.GetMin();
            // The tolerance is a fixed fraction of the bounding-box diagonal. For min (0,0,0) and
            // max (3,4,0), the diagonal is 5 and tol is 5e-8.
            double tol = 0.00000001 * (max - min).Length();
            // The new box faces go into the SubD object's existing control mesh, not into a new
            // mesh.
            var box = subDObj.SubDExec.ControlMesh;
            double dx = (max.x - min.x);
            double dy = (max.y - min.y);
            double dz = (max.z - min.z);
            IwPolyBrep Brep = null;
            // The placement origin is the bounding-box minimum, and the extents are the box sizes
            // along x, y and z. Example: min (1,2,3) and max (4,6,8) give dx 3, dy 4 and dz 5.
            var axis2p = new IwAxis2Placement(min);
            var faces = new IwTArray<IwPolyFace>();
            box.GetPolyFaces(faces);
            // When the control mesh already has faces, its own tolerance is used. When it is
            // empty, the size-relative tol from above is used instead.
            var poptol = box.GetTolerance();
            if (faces.GetSize() == 0)
                poptol = tol;

            // CreateBox builds a separate poly brep through the out parameter. MoveFaces then
            // moves all of its faces into the control mesh.
            IwPolyBrep.CreateBox(poptol, dx, dy, dz, axis2p, out Brep);
            var fcs = Brep.GetPolyFaces();
            Brep.MoveFaces(fcs, box);

            // IDs are regenerated after the faces are moved in, so the added faces receive unique
            // IDs within the control mesh.
            box.IDMappersGenerateUniqueIDs();
            // Receives the same sender and event arguments that the command received.
            if (SetTransparencyChecked != null)
                SetTransparencyChecked(sender, e);

            // Both the object and its executive are invalidated before the main window is
            // repainted, so the new faces are drawn.
            subDObj.Invalidate();
            subDObj.SubDExec.Invalidate();
            GlobalFramework.UICallback.RepaintMainWindow();
        }
        #endregion

        #region SnapToReferenceGeometryCommand

        /// <summary>
        /// Backing field for SnapToReferenceGeometryCommand, filled on first access by its property
        /// getter.
        /// </summary>
        private static RibbonCommand snapToReferenceGeometryCommand;

        /// <summary>
        /// Gets the SnapToReferenceGeometryCommand command.
        /// </summary>
        /// <value>The SnapToReferenceGeometryCommand command.</value>
        public static RibbonCommand SnapToReferenceGeometryCommand
        {
            get
            {
                if (snapToReferenceGeometryCommand == null)
                {
                    snapToReferenceGeometryCommand = new RibbonCommand("SnapToReferenceGeometry", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), CommandLabels.SnapToReferenceGeometry,
                    "/Platform;component/Resources/wraparound_24.png",
                    "/Platform;component/Resources/wraparound_24.png", "snap to reference geometry");
                }

                return snapToReferenceGeometryCommand;
            }
        }

        /// <summary>
        /// Method to snap to reference geometry.
        /// </summary>
        /// <param name="sender">
        /// Initiator of event.
        /// </param>
        /// <param name="e">Parameters.</param>
        public static void SnapToReferenceGeometry(object sender, ExecutedRoutedEventArgs e)
        {
            var subDObj = Global.GetEditObject() as VPGASubDObject;

            if (subDObj != null)
    {
    var subDExec = subDObj.SubDExec;
    // The snap command is built over the SubD executive and acts when Send is called. Invalidation
    // and repaint follow so the moved vertices are drawn.
    var cbx = new IwSnapAllVerticesToReferenceGeometry(subDExec);
    cbx.Send();
    subDObj.Invalidate();
    GlobalFramework.UICallback.RepaintMainWindow();
    }
        }
        #endregion

        #region WrapAroundCommand

        /// <summary>
        /// Backing field for WrapAroundCommand, filled on first access by its property getter.
        /// </summary>
        private static RibbonCommand wrapAroundCommand;

        /// <summary>
        /// Gets the WrapAroundCommand command.
        /// </summary>
        /// <value>The WrapAroundCommand command.</value>
        public static RibbonCommand WrapAroundCommand
        {
            get
            {
                if (wrapAroundCommand == null)
                {
                    wrapAroundCommand = new RibbonCommand("WrapAround", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), CommandLabels.WrapAround,
                    "/Platform;component/Resources/wraparound_24.png",
                    "/Platform;component/Resources/wraparound_24.png", "wrap around");
                }

                return wrapAroundCommand;
            }
        }

        /// <summary>
        /// Method to cause the WrapAround command mode.
        /// </summary>
        /// <param name="sender">
        /// Initiator of event.
        /// </param>
        /// <param name="e">Parameters.</param>
        public static void FillGrid(object sender, ExecutedRoutedEventArgs e)
        {
            // The WrapAround command is bound to this handler. It pushes VPGAWrapAroundCmdMode
            // without changing any display settings first.
            var subDObj = Global.GetEditObject() as VPGASubDObject;

            if (subDObj != null)
                subDObj.CommandModeManager.PushCommandMode<VPGAWrapAroundCmdMode>();
        }
        #endregion

        #region AddToReferenceMesh

        /// <summary>
        /// Backing field for the AddToReferenceMesh command, filled on first access by its property
        /// getter.
        /// </summary>
        private static RibbonCommand addToReferenceMesh;

        /// <summary>
        /// Gets the AddToReferenceMeshCOmmand command.
        /// </summary>
        /// <value>The AddToReferenceMeshCOmmand command.</value>
        public static RibbonCommand AddToReferenceMesh
        {
            get
            {
                if (addToReferenceMesh == null)
                {
                    addToReferenceMesh = new RibbonCommand("AddToReferenceMeshCOmmand", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), CommandLabels.AddToMesh,
                     "/Platform;component/Resources/add_to_mesh_24.png",
                    "/Platform;component/Resources/add_to_mesh_24.png", "Add to reference mesh");
                }

                return addToReferenceMesh;
            }
        }

        /// <summary>
        /// Method to add selected subD geometry into the target mesh as quads.
        /// </summary>
        /// <param name="sender">
        /// Initiator of event.
        /// </param>
        /// <param name="e">Parameters.</param>
        public static void AddToRefMesh(object sender, ExecutedRoutedEventArgs e)
        {
            // Each guard below returns without changes: no SubD edit object, a selection that is
            // not a face selection, null or zero selected faces, or reference geometry that is not
            // a mesh object.
            var subDObj = Global.GetEditObject() as VPGASubDObject;
            if (subDObj == null)
                return;

            var sel = subDObj.SubDExec.CurrentSelection as PolyFaceSelection;
            // The shader style is captured before the faces are deleted, so the check at the end
            // knows which display window to close.
            var originalStyle = subDObj.ShaderDisplayStyle;
            var faces = sel != null ? sel.GetSelectedFaces() : null;
            if (faces == null)
                return;

            if (faces.Size == 0)
                return;

            var refObj = subDObj.ReferenceGeometry as VPGAMeshObject;
            if (refObj == null)
                return;

            // The face count is read before AddToMesh changes it, because the new IDs are computed
            // from it.
            var numFaces = refObj.Mesh.NumberOfFaces;

            // Example: with a reference mesh of 10 faces and 3 selected faces, the loop records
            // IDs 11, 12 and 13.
            int numFacesToAdd = faces.GetSize();
            var faceIDs = new IwTArray<int>();
            // the ids are always one more than the current ids on the mesh
            for (var i = 0; i < numFacesToAdd; i++)
                faceIDs.Add(numFaces + i + 1);

            // The selection set is named after the count, for example add_to_mesh_3, so two
            // additions of the same size produce sets with the same name. It is registered with
            // the mesh executive before the faces are added to the mesh.
            if (faceIDs.GetSize() > 0)
            {
                var selSet = (MeshFaceSelection)AbstractTopologySelection.CreateSelection(refObj.meshExecutive, TopologyType.Face);
                selSet.Name = "add_to_mesh_" + numFacesToAdd.ToString();
                selSet.AddIDArray(faceIDs.ToArray<int>());
                refObj.meshExecutive.SelectionSets.Add(selSet);
                GlobalFramework.UICallback.UpdateSelectionSetList(false, true);
            }
            // The selected SubD faces are added to the reference mesh, and the mesh is then fully
            // invalidated.
            refObj.Mesh.AddToMesh(faces);

            refObj.Invalidate(ValidationTypes.All);
            // TopoDeleteCmd is sent to the SubD executive only after the faces are in the
            // reference mesh; that executive's current selection is the face selection read above.
            var cmd = new TopoDeleteCmd(subDObj.SubDExec);
            cmd.Send();
            subDObj.Invalidate();

            // When the control mesh is left with no faces, a curvature or distance display has
            // nothing to show. Its window is closed and the style is reset to None; other styles
            // are left as they were.
            if (subDObj.SubDExec.ControlMesh.GetPolyFaces().Size == 0)
                {
                if (originalStyle == ShaderDisplayStyle.Curvature)
                    {
                    GlobalFramework.UICallback.CloseCurvatureDisplayWindow();
                    subDObj.ShaderDisplayStyle = ShaderDisplayStyle.None;
                    }
                else if (originalStyle == ShaderDisplayStyle.Distance)
                    {
                    GlobalFramework.UICallback.CloseDistanceDisplayWindow();
                    subDObj.ShaderDisplayStyle = ShaderDisplayStyle.None;
                    }
                }

            GlobalFramework.UICallback.RepaintMainWindow();
        }
        #endregion

        #region PaintFacesCommand

        /// <summary>
        /// Backing field for PaintFacesCommand, filled on first access by its property getter.
        /// </summary>
        private static RibbonCommand paintFacesCommand;

        /// <summary>
        /// Gets the paint faces command.
        /// </summary>
        /// <value>The paint faces command.</value>
        public static RibbonCommand PaintFacesCommand
        {
            get
            {
                if (paintFacesCommand == null)
                {
                    paintFacesCommand = new RibbonCommand("PaintFacesCommand", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), CommandLabels.PaintFaces,
                    "/Platform;component/Resources/paint_faces_24.png",
                    "/Platform;component/Resources/paint_faces_24.png", "Paint faces on a subD");
                }

                return paintFacesCommand;
            }
        }

        /// <summary>
        /// Method to cause the PaintFaces command mode.
        /// </summary>
        /// <param name="sender">
        /// Initiator of event.
        /// </param>
        /// <param name="e">Parameters.</param>
        public static void PaintFaces(object sender, ExecutedRoutedEventArgs e)
        {
            // Uses the same preparation as CreateEdges before pushing VPGAPaintPolyFacesCmdMode.
            var subDObj = Global.GetEditObject() as VPGASubDObject;

            subDObj.DisplayMode = DisplayMode.ControlMesh;
            GlobalFramework.UICallback.ConnectDuplicateUI(Power.Platform.Resources.Strings.CommandLabels.DisplayControlMesh);
            subDObj.HighlightSubDMesh = false;

            subDObj.HideEdges = false;
            subDObj.HideFaces = false;
            subDObj.HideVertices = false;
            GlobalFramework.UICallback.ConnectDuplicateUI("TopoVisibility");
            subDObj.CanBePicked = true;
            subDObj.SnappingParameters = new IwSnappingParameters(IwSnappingConstraintType.ToApproxPlane);
            Global.ActiveViewport.DisplayWireframe = true;

            if (subDObj != null)
                subDObj.CommandModeManager.PushCommandMode<VPGAPaintPolyFacesCmdMode>();
        }
        #endregion

        #region CreateVerticesCommand

        /// <summary>
        /// Backing field for CreateVerticesCommand, filled on first access by its property getter.
        /// </summary>
        private static RibbonCommand createVerticesCommand;

        /// <summary>
        /// Gets the create vertices command.
        /// </summary>
        /// <value>The create vertices command.</value>
        public static RibbonCommand CreateVerticesCommand
        {
            get
            {
                if (createVerticesCommand == null)
                {
                    createVerticesCommand = new RibbonCommand("CreateVerticesCommand",  typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), CommandLabels.CreateVertices,
                    "/Platform;component/Resources/create_vertex_32.png",
                    "/Platform;component/Resources/create_vertex_24.png", "Create a vertices");
                }

                return createVerticesCommand;
            }
        }

        /// <summary>
        /// Create vertices command.
        /// </summary>
        /// <param name="sender">
        /// Initiator of event.
        /// </param>
        /// <param name="e">Parameters.</param>
        public static void CreateVertices(object sender, ExecutedRoutedEventArgs e)
        {
            // Lighter preparation than the edge commands: only edges are unhidden, and neither
            // ConnectDuplicateUI call is made before VPGACreatePolyVerticesCmdMode is pushed.
            var subDObj = Global.GetEditObject() as VPGASubDObject;

            subDObj.DisplayMode = DisplayMode.ControlMesh;
            subDObj.HighlightSubDMesh = false;
            subDObj.HideEdges = false;
            subDObj.CanBePicked = true;
            subDObj.SnappingParameters = new IwSnappingParameters(IwSnappingConstraintType.ToApproxPlane);
            Global.ActiveViewport.DisplayWireframe = true;

            if (subDObj != null)
                subDObj.CommandModeManager.PushCommandMode<VPGACreatePolyVerticesCmdMode>();
        }
        #endregion

        #region ToggleRefGeomCommand

        /// <summary>
        /// Backing field for ToggleRefGeomCommand, filled on first access by its property getter.
        /// </summary>
        private static RibbonCommand toggleRefGeomCommand;

        /// <summary>
        /// Gets the toggle ref geom command.
        /// </summary>
        /// <value>The toggle ref geom command.</value>
        public static RibbonCommand ToggleRefGeomCommand
        {
            get
            {
                if (toggleRefGeomCommand == null)
                {
                    // This command is given only a null large image and a small image path, with
                    // no tooltip argument, unlike the other commands in this class.
                    toggleRefGeomCommand = new RibbonCommand("ToggleRefGeomCommand", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), CommandLabels.ToggleReferenceGeom,
                     null, "/Resources/CloseTab16.png");
                }

                return toggleRefGeomCommand;
            }
        }

        /// <summary>
        /// Flips the reference-geometry visibility of the SubD edit object and repaints every view.
        /// Running it twice restores the original state.
        /// </summary>
        public static void ToggleRefGeom(object sender, ExecutedRoutedEventArgs e)
        {
            var subDObj = Global.GetEditObject() as VPGASubDObject;
            subDObj.HideReferenceGeometry = !subDObj.HideReferenceGeometry;

            Global.RepaintAllViews();
        }
        #endregion

        #region InsertEdgesCommand

        /// <summary>
        /// Backing field for InsertEdgesCommand, filled on first access by its property getter.
        /// </summary>
        private static RibbonCommand insertEdgesCommand;

        /// <summary>
        /// Gets the insert edges command.
        /// </summary>
        /// <value>The insert edges command.</value>
        public static RibbonCommand InsertEdgesCommand
        {
            get
            {
                if (insertEdgesCommand == null)
                {
                    insertEdgesCommand = new RibbonCommand("InsertEdgesCommand", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), CommandLabels.InsertEdges,
                    "/Platform;component/Resources/create_edge_24.png",
                   "/Platform;component/Resources/create_edge_24.png", "Insert edges in current object");
                }

                return insertEdgesCommand;
            }
        }

        /// <summary>
        /// Method to cause the InsertEdges command mode.
        /// </summary>
        /// <param name="sender">
        /// Initiator of event.
        /// </param>
        /// <param name="e">Parameters.</param>
        public static void InsertEdges(object sender, ExecutedRoutedEventArgs e)
        {
            // Shares VPGACreatePolyEdgesCmdMode with CreateEdges. It differs by snapping ToEdges
            // and by leaving HighlightSubDMesh unchanged.
            var subDObj = Global.GetEditObject() as VPGASubDObject;

            subDObj.DisplayMode = DisplayMode.ControlMesh;
            GlobalFramework.UICallback.ConnectDuplicateUI(Power.Platform.Resources.Strings.CommandLabels.DisplayControlMesh);

            subDObj.HideEdges = false;
            subDObj.HideFaces = false;
            subDObj.HideVertices = false;
            GlobalFramework.UICallback.ConnectDuplicateUI("TopoVisibility");
            subDObj.CanBePicked = true;
            subDObj.SnappingParameters = new IwSnappingParameters(IwSnappingConstraintType.ToEdges);
            Global.ActiveViewport.DisplayWireframe = true;

            if (subDObj != null)
                subDObj.CommandModeManager.PushCommandMode<VPGACreatePolyEdgesCmdMode>();
        }
        #endregion

        #region FaceCutCommand

        /// <summary>
        /// Backing field for FaceCutCommand, filled on first access by its property getter.
        /// </summary>
        private static RibbonCommand faceCutCommand;

        /// <summary>
        /// Gets the face cut command.
        /// </summary>
        /// <value>The face cut command.</value>
        public static RibbonCommand FaceCutCommand
        {
            get
            {
                if (faceCutCommand == null)
                {
                    faceCutCommand = new RibbonCommand("FaceCutCommand", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), CommandLabels.FaceCut,
                        "/Platform;component/Resources/cut_faces_32.png",
                        "/Platform;component/Resources/cut_faces_24.png", "Slice the current selection");
                }

                return faceCutCommand;
            }
        }

        /// <summary>
        /// Method to cause the CutFaces command mode.
        /// </summary>
        /// <param name="sender">
        /// Initiator of event.
        /// </param>
        /// <param name="e">Parameters.</param>
        public static void CutFaces(object sender, ExecutedRoutedEventArgs e)
        {
            // Leaves DisplayMode as it is, unlike InsertEdges, and snaps to edges before pushing
            // VPGAFaceSliceCmdMode.
            var subDObj = Global.GetEditObject() as VPGASubDObject;

            subDObj.HighlightSubDMesh = false;
            subDObj.HideEdges = false;
            subDObj.HideFaces = false;
            subDObj.HideVertices = false;
            GlobalFramework.UICallback.ConnectDuplicateUI("TopoVisibility");
            subDObj.CanBePicked = true;
            subDObj.SnappingParameters = new IwSnappingParameters(IwSnappingConstraintType.ToEdges);
            Global.ActiveViewport.DisplayWireframe = true;

            if (subDObj != null)
                subDObj.CommandModeManager.PushCommandMode<VPGAFaceSliceCmdMode>();
        }
        #endregion

        #region FlipFacesCommand

        /// <summary>
        /// Backing field for FlipFacesCommand, filled on first access by its property getter.
        /// </summary>
        private static RibbonCommand flipFacesCommand;

        /// <summary>
        /// Gets the flip faces command.
        /// </summary>
        /// <value>The flip faces command.</value>
        public static RibbonCommand FlipFacesCommand
        {
            get
            {
                if (flipFacesCommand == null)
                {
                    flipFacesCommand = new RibbonCommand("FlipFacesCommand", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), CommandLabels.FlipFaces,
                        "/Platform;component/Resources/flip_faces_32.png",
                        "/Platform;component/Resources/flip_faces_24.png", "Flip the Orientation of Selected Faces");
                }

                return flipFacesCommand;
            }
        }

        /// <summary>
        /// Method to flip the orientation of selected faces.
        /// </summary>
        /// <param name="sender">
        /// Initiator of event.
        /// </param>
        /// <param name="e">Parameters.</param>
        public static void FlipFaces(object sender, ExecutedRoutedEventArgs e)
        {
            var subDObj = Global.GetEditObject() as VPGASubDObject;

      if (subDObj != null)
      {
            // A one-shot command rather than a mode: FlipFacesCmd acts on the SubD executive when
            // sent, and then the object is invalidated and all views are repainted.
            var cmd = new FlipFacesCmd(subDObj.SubDExec);
            cmd.Send();
            subDObj.Invalidate();
            Global.RepaintAllViews();
      }
        }
        #endregion

        #region QuickSliceCommand

        /// <summary>
        /// Backing field for QuickSliceCommand, filled on first access by its property getter.
        /// </summary>
        private static RibbonCommand quickSliceCommand;

        /// <summary>
        /// Gets the quick slice command.
        /// </summary>
        /// <value>The quick slice command.</value>
        public static RibbonCommand QuickSliceCommand
        {
            get
            {
                if (quickSliceCommand == null)
                {
                    quickSliceCommand = new RibbonCommand("QuickSliceCommand", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), CommandLabels.QuickSlice,
                        "/Platform;component/Resources/Slice_32.png",
                        "/Platform;component/Resources/Slice_24.png",   "Slice the current selection");
                }

                return quickSliceCommand;
            }
        }

        /// <summary>
        /// Method to cause the QuickSlice command mode.
        /// </summary>
        /// <param name="sender">
        /// Initiator of event.
        /// </param>
        /// <param name="e">Parameters.</param>
        public static void QuickSlice(object sender, ExecutedRoutedEventArgs e)
        {
            // Uses the same preparation as CutFaces but pushes VPGAQuickSliceCmdMode.
            var subDObj = Global.GetEditObject() as VPGASubDObject;

            subDObj.HighlightSubDMesh = false;
            subDObj.HideEdges = false;
            subDObj.HideFaces = false;
            subDObj.HideVertices = false;
            GlobalFramework.UICallback.ConnectDuplicateUI("TopoVisibility");
            subDObj.CanBePicked = true;
            subDObj.SnappingParameters = new IwSnappingParameters(IwSnappingConstraintType.ToEdges);
            Global.ActiveViewport.DisplayWireframe = true;

            if (subDObj != null)
                subDObj.CommandModeManager.PushCommandMode<VPGAQuickSliceCmdMode>();
        }
        #endregion

        #region FaceHingeCommand

        /// <summary>
        /// Backing field for FaceHingeCommand, filled on first access by its property getter.
        /// </summary>
        private static RibbonCommand faceHingeCommand;

        /// <summary>
        /// Gets the face hinge command.
        /// </summary>
        /// <value>The face hinge command.</value>
        public static RibbonCommand FaceHingeCommand
        {
            get
            {
                if (faceHingeCommand == null)
                {
                    faceHingeCommand = new RibbonCommand("FaceHingeCommand", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), CommandLabels.FaceHinge,
                        "/Platform;component/Resources/face_hinge_32.png",
                        "/Platform;component/Resources/face_hinge_24.png",  "Apply face hinge to current selection");
                }

                return faceHingeCommand;
            }
        }

        /// <summary>
        /// Method to cause the VPGAFaceHingeCmdMode command mode.
        /// </summary>
        /// <param name="sender">
        /// Initiator of event.
        /// </param>
        /// <param name="e">Parameters.</param>
        public static void FaceHinge(object sender, ExecutedRoutedEventArgs e)
        {
            var subDObj = Global.GetEditObject() as VPGASubDObject;

            subDObj.HighlightSubDMesh = false;
            subDObj.HideEdges = false;
            subDObj.HideFaces = false;
            subDObj.HideVertices = false;
            GlobalFramework.UICallback.ConnectDuplicateUI("TopoVisibility");
            subDObj.CanBePicked = true;
            subDObj.SnappingParameters = new IwSnappingParameters(IwSnappingConstraintType.ToEdges);
            // Unlike the other mode commands in this class, FaceHinge turns wireframe display off
            // for the active viewport before its mode starts.
            Global.ActiveViewport.DisplayWireframe = false;

            if (subDObj != null)
                subDObj.CommandModeManager.PushCommandMode<VPGAFaceHingeCmdMode>();
        }
        #endregion
    }
}
