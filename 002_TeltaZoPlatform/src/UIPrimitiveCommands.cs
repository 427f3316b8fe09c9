using System.Windows.Input;
using ActiproSoftware.Windows.Controls.Ribbon.Input;
using TeltaZo.IwGeometry;
using TeltaZo.Poly;
using TeltaZo.Power;
using TeltaZo.Power.Platform.Resources.Strings;
using Ribbon = ActiproSoftware.Windows.Controls.Ribbon.Ribbon;

namespace TeltaZo.Platform
{
    /// <summary>
    /// Commands of the object tab that make new objects: SubD primitives, new poly, sketch and
    /// image-plane objects, sketch extrusion and revolution, and the construction planes. Each
    /// RibbonCommand is created on first access and shared by the binding and the ribbon button.
    /// </summary>
    public class UIPrimitiveCommands
    {
        private static RibbonCommand subDBoxCommand;
        private static RibbonCommand subDRectangleCommand;
        private static RibbonCommand subDCylinderCommand;
        private static RibbonCommand subDTorusCommand;
        private static RibbonCommand subDConeCommand;
        private static RibbonCommand subDCenterObjectCommand;
        private static RibbonCommand newPolyCommand;
        private static RibbonCommand newPolyWithConstraintCommand;
        private static RibbonCommand newSubDUsingReferenceCommand;
        private static RibbonCommand newSketchCommand;
        private static RibbonCommand extrudeSketchCommand;
        private static RibbonCommand revolveSketchCommand;
        private static RibbonCommand createImagePlanesCommand;
        private static RibbonCommand createConstructionPlaneCommand;
        private static RibbonCommand xyPlaneCommand;
        private static RibbonCommand yzPlaneCommand;
        private static RibbonCommand xzPlaneCommand;
        private static RibbonCommand interpolativeSubdivisionCommand;
        private static RibbonCommand runScriptCommand;
        private static RibbonCommand runSuperScriptCommand;
        private static RibbonCommand runOneScriptCommand;
        private static RibbonCommand writeScriptCommand;
        private static RibbonCommand writeMultiObjectScriptCommand;
        private static RibbonCommand regressionTestCommand;
        private static RibbonCommand regressionTestScannedCommand;
        private static RibbonCommand renderCommand;

        /// <summary>
        /// Binds the commands whose work the platform does. Interpolative subdivision, the script
        /// and regression-test commands stay unbound, so their buttons stay disabled.
        /// </summary>
        public static void InitializeComponent(CommandBindingCollection commandBindings)
        {
            commandBindings.Add(new CommandBinding(SubDBoxCommand, SubDBox, CanExecuteObjectLevelCommand));
            commandBindings.Add(new CommandBinding(SubDRectangleCommand, SubDRectangle, CanExecuteObjectLevelCommand));
            commandBindings.Add(new CommandBinding(SubDCylinderCommand, SubDCylinder, CanExecuteObjectLevelCommand));
            commandBindings.Add(new CommandBinding(SubDTorusCommand, SubDTorus, CanExecuteObjectLevelCommand));
            commandBindings.Add(new CommandBinding(SubDConeCommand, SubDCone, CanExecuteObjectLevelCommand));
            commandBindings.Add(new CommandBinding(SubDCenterObjectCommand, SubDCenterObject, CanExecuteSubDObjectCommand));
            commandBindings.Add(new CommandBinding(NewPolyCommand, NewPoly, CanExecuteObjectLevelCommand));
            commandBindings.Add(new CommandBinding(NewPolyWithConstraintCommand, NewPolyWithConstraint, CanExecuteSelectedBrepCommand));
            commandBindings.Add(new CommandBinding(NewSubDUsingReferenceCommand, NewSubDUsingReference, CanExecuteSelectedReferenceCommand));
            commandBindings.Add(new CommandBinding(NewSketchCommand, NewSketch, CanExecuteObjectLevelCommand));
            commandBindings.Add(new CommandBinding(ExtrudeSketchCommand, ExtrudeSketch, CanExecuteSelectedSketchCommand));
            commandBindings.Add(new CommandBinding(RevolveSketchCommand, RevolveSketch, CanExecuteSelectedSketchCommand));
            commandBindings.Add(new CommandBinding(CreateImagePlanesCommand, CreateImagePlanes, CanExecuteObjectLevelCommand));
            commandBindings.Add(new CommandBinding(CreateConstructionPlaneCommand, CreateConstructionPlane, CanExecuteSelectionCommand));
            commandBindings.Add(new CommandBinding(XYPlaneCommand, XYPlane, CanExecuteContextCommand));
            commandBindings.Add(new CommandBinding(YZPlaneCommand, YZPlane, CanExecuteContextCommand));
            commandBindings.Add(new CommandBinding(XZPlaneCommand, XZPlane, CanExecuteContextCommand));
            commandBindings.Add(new CommandBinding(RenderCommand, Render, CanExecuteContextCommand));
        }

        #region Properties

        public static RibbonCommand SubDBoxCommand { get { return Create(ref subDBoxCommand, "SubDBoxCommand", "Box", "box_16.png"); } }
        public static RibbonCommand SubDRectangleCommand { get { return Create(ref subDRectangleCommand, "SubDRectangleCommand", "Rectangle", null); } }
        public static RibbonCommand SubDCylinderCommand { get { return Create(ref subDCylinderCommand, "SubDCylinderCommand", "Cylinder", null); } }
        public static RibbonCommand SubDTorusCommand { get { return Create(ref subDTorusCommand, "SubDTorusCommand", "Torus", null); } }
        public static RibbonCommand SubDConeCommand { get { return Create(ref subDConeCommand, "SubDConeCommand", "Cone", null); } }
        public static RibbonCommand SubDCenterObjectCommand { get { return Create(ref subDCenterObjectCommand, "SubDCenterObjectCommand", "Center Object", "center_sel_24.png"); } }
        public static RibbonCommand NewPolyCommand { get { return Create(ref newPolyCommand, "NewPolyCommand", "New Poly", "create_vertex_24.png"); } }
        public static RibbonCommand NewPolyWithConstraintCommand { get { return Create(ref newPolyWithConstraintCommand, "NewPolyWithConstraintCommand", CommandLabels.NewPolyWithReference, "add_constraint_24.png"); } }
        public static RibbonCommand NewSubDUsingReferenceCommand { get { return Create(ref newSubDUsingReferenceCommand, "NewSubDUsingReferenceCommand", CommandLabels.NewPolyFromReference, "draw_edges_24.png"); } }
        public static RibbonCommand NewSketchCommand { get { return Create(ref newSketchCommand, "NewSketchCommand", "New Sketch", "create_edge_24.png"); } }
        public static RibbonCommand ExtrudeSketchCommand { get { return Create(ref extrudeSketchCommand, "ExtrudeSketchCommand", "Extrude Sketch", "extrude_24.png"); } }
        public static RibbonCommand RevolveSketchCommand { get { return Create(ref revolveSketchCommand, "RevolveSketchCommand", "Revolve Sketch", "rotate_24.png"); } }
        public static RibbonCommand CreateImagePlanesCommand { get { return Create(ref createImagePlanesCommand, "CreateImagePlanesCommand", "Image Plane", null); } }
        public static RibbonCommand CreateConstructionPlaneCommand { get { return Create(ref createConstructionPlaneCommand, "CreateConstructionPlaneCommand", "New Construction Plane", "snapToPlane_24.png"); } }
        public static RibbonCommand XYPlaneCommand { get { return Create(ref xyPlaneCommand, "XYPlaneCommand", "XY Plane", "make_planar_z_24.png"); } }
        public static RibbonCommand YZPlaneCommand { get { return Create(ref yzPlaneCommand, "YZPlaneCommand", "YZ Plane", "make_planar_x_24.png"); } }
        public static RibbonCommand XZPlaneCommand { get { return Create(ref xzPlaneCommand, "XZPlaneCommand", "XZ Plane", "make_planar_y_24.png"); } }
        public static RibbonCommand InterpolativeSubdivisionCommand { get { return Create(ref interpolativeSubdivisionCommand, "InterpolativeSubdivisionCommand", "Interpolative Subdivision", "Interpalative_subD_24.png"); } }
        public static RibbonCommand RunScriptCommand { get { return Create(ref runScriptCommand, "RunScriptCommand", "Run Script", null); } }
        public static RibbonCommand RunSuperScriptCommand { get { return Create(ref runSuperScriptCommand, "RunSuperScriptCommand", "Run Super Script", null); } }
        public static RibbonCommand RunOneScriptCommand { get { return Create(ref runOneScriptCommand, "RunOneScriptCommand", "Run One Script Command", null); } }
        public static RibbonCommand WriteScriptCommand { get { return Create(ref writeScriptCommand, "WriteScriptCommand", "Write Script", null); } }
        public static RibbonCommand WriteMultiObjectScriptCommand { get { return Create(ref writeMultiObjectScriptCommand, "WriteMultiObjectScriptCommand", "Write Multi-Object Script", null); } }
        public static RibbonCommand RegressionTestCommand { get { return Create(ref regressionTestCommand, "RegressionTestCommand", "Regression Test", null); } }
        public static RibbonCommand RegressionTestScannedCommand { get { return Create(ref regressionTestScannedCommand, "RegressionTestScannedCommand", "Regression Test Scanned", null); } }
        public static RibbonCommand RenderCommand { get { return Create(ref renderCommand, "RenderCommand", "Render", null); } }

        /// <summary>
        /// Creates the command in its field on first use; image is a file in Resources, or null.
        /// </summary>
        internal static RibbonCommand Create(ref RibbonCommand command, string name, string label, string image)
        {
            if (command == null)
            {
                string uri = image == null ? null : "/Platform;component/Resources/" + image;
                command = new RibbonCommand(name, typeof(Ribbon), label, uri, uri, "");
            }
            return command;
        }

        #endregion

        #region CanExecute

        /// <summary>
        /// Object level: a context is open and no object is being edited.
        /// </summary>
        public static void CanExecuteObjectLevelCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = false;
            e.CanExecute = false;

            if (Global.OpenContext == null || Global.GetEditObject() != null)
                return;

            e.Handled = true;
            e.CanExecute = true;
        }

        public static void CanExecuteContextCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = Global.OpenContext != null;
            e.CanExecute = e.Handled;
        }

        /// <summary>
        /// A SubD object is being edited, or exactly one is selected.
        /// </summary>
        public static void CanExecuteSubDObjectCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = false;
            e.CanExecute = false;

            if (Global.OpenContext == null || TargetSubDObject == null)
                return;

            e.Handled = true;
            e.CanExecute = true;
        }

        /// <summary>
        /// At object level with exactly one B-rep object selected.
        /// </summary>
        public static void CanExecuteSelectedBrepCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            CanExecuteSingleSelected<VPGABrepObject>(e);
        }

        /// <summary>
        /// At object level with exactly one sketch object selected.
        /// </summary>
        public static void CanExecuteSelectedSketchCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            CanExecuteSingleSelected<VPGASketchObject>(e);
        }

        /// <summary>
        /// At object level with exactly one mesh or SubD object selected, the two kinds a SubD
        /// object takes as reference geometry.
        /// </summary>
        public static void CanExecuteSelectedReferenceCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            CanExecuteSingleSelected<VPGAMeshObject>(e);
            if (!e.CanExecute)
                CanExecuteSingleSelected<VPGASubDObject>(e);
        }

        private static void CanExecuteSingleSelected<T>(CanExecuteRoutedEventArgs e) where T : GraphicNode
        {
            e.Handled = false;
            e.CanExecute = false;

            if (Global.OpenContext == null || Global.GetEditObject() != null)
                return;

            if (Global.OpenContext.ObjectExec.GetSingleSelectedObject<T>() != null)
            {
                e.Handled = true;
                e.CanExecute = true;
            }
        }

        /// <summary>
        /// An object is being edited and has a non-empty sub-object selection.
        /// </summary>
        public static void CanExecuteSelectionCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = false;
            e.CanExecute = false;

            AbstractGeomObject geomObject = Global.GetEditObject();
            if (geomObject == null || geomObject.AbsExecutive == null || !geomObject.AbsExecutive.HasAnySelection)
                return;

            if (geomObject.AbsExecutive.GetSelectionCount() > 0)
            {
                e.Handled = true;
                e.CanExecute = true;
            }
        }

        #endregion

        #region SubD primitives

        public static void SubDBox(object sender, ExecutedRoutedEventArgs e)
        {
            StartSubDPrimitive<VPGASubDBoxPrimitiveCmdMode>();
        }

        public static void SubDRectangle(object sender, ExecutedRoutedEventArgs e)
        {
            StartSubDPrimitive<VPGASubDRectanglePrimitiveCmdMode>();
        }

        public static void SubDCylinder(object sender, ExecutedRoutedEventArgs e)
        {
            StartSubDPrimitive<VPGASubDCylinderPrimitiveCmdMode>();
        }

        public static void SubDTorus(object sender, ExecutedRoutedEventArgs e)
        {
            StartSubDPrimitive<VPGASubDTorusPrimitiveCmdMode>();
        }

        public static void SubDCone(object sender, ExecutedRoutedEventArgs e)
        {
            StartSubDPrimitive<VPGASubDConePrimitiveCmdMode>();
        }

        /// <summary>
        /// Edits a new, empty SubD object and starts the primitive's mode on it; the mode's clicks
        /// build the primitive into that object.
        /// </summary>
        private static void StartSubDPrimitive<TMode>() where TMode : AbstractCommandMode
        {
            VPGASubDObject subDObject = EditNewSubDObject(null);
            subDObject.CommandModeManager.PushCommandMode<TMode>();
            Global.RepaintAllViews();
        }

        /// <summary>
        /// Makes a new SubD object with an empty control mesh, set up as the primitive modes set up
        /// theirs, and starts editing it. referenceGeometry may be null.
        /// </summary>
        private static VPGASubDObject EditNewSubDObject(GraphicObject referenceGeometry)
        {
            Global.OpenContext.ObjectExec.ClearSelection();

            IwPolyBrep controlMesh = new IwPolyBrep(IwMath.EffectiveZeroSquareRoot);
            VPGASubDObject subDObject = new VPGASubDObject(Global.OpenContext.GraphicObjContainer, controlMesh, referenceGeometry);
            subDObject.ObjectColor = System.Windows.Media.Colors.White;
            subDObject.DisplayMode = DisplayMode.ControlMesh;
            subDObject.HighlightSubDMesh = false;
            subDObject.HideEdges = false;
            subDObject.SnappingParameters = new IwSnappingParameters(IwSnappingConstraintType.AdjacentToPreviousPoint);

            subDObject.Edit();
            return subDObject;
        }

        /// <summary>
        /// The SubD object being edited, or else the single selected one.
        /// </summary>
        private static VPGASubDObject TargetSubDObject
        {
            get
            {
                VPGASubDObject subDObject = Global.GetEditObject() as VPGASubDObject;
                if (subDObject == null)
                    subDObject = Global.OpenContext.ObjectExec.GetSingleSelectedObject<VPGASubDObject>();
                return subDObject;
            }
        }

        /// <summary>
        /// Moves the object's pivot to the centre of its bounding box, as the primitive modes do
        /// when they finish.
        /// </summary>
        public static void SubDCenterObject(object sender, ExecutedRoutedEventArgs e)
        {
            VPGASubDObject subDObject = TargetSubDObject;
            if (subDObject == null)
                return;

            subDObject.ObjectOffset = ObjectOffsetType.ObjectCenter;
            subDObject.Invalidate(ValidationTypes.DONOTUSE_Default);
            Global.RepaintAllViews();
        }

        #endregion

        #region New objects

        /// <summary>
        /// Edits a new, empty SubD object, to be built with the vertex and edge tools.
        /// </summary>
        public static void NewPoly(object sender, ExecutedRoutedEventArgs e)
        {
            EditNewSubDObject(null);
            Global.RepaintAllViews();
        }

        /// <summary>
        /// Edits a new, empty SubD object that takes the selected mesh or SubD object as its
        /// reference geometry, for the retopology tools.
        /// </summary>
        public static void NewSubDUsingReference(object sender, ExecutedRoutedEventArgs e)
        {
            GraphicObject reference = Global.OpenContext.ObjectExec.GetSingleSelectedObject<VPGAMeshObject>();
            if (reference == null)
                reference = Global.OpenContext.ObjectExec.GetSingleSelectedObject<VPGASubDObject>();
            if (reference == null)
                return;

            VPGASubDObject subDObject = EditNewSubDObject(reference);
            subDObject.HideReferenceGeometry = false;
            Global.RepaintAllViews();
        }

        /// <summary>
        /// Edits a new, empty SubD object constrained to the selected B-rep, set up as
        /// UIPolyModelingCommands.CreateNurbsContraintToPolyObjects sets up an existing one: the
        /// B-rep becomes the constraint and leaves the scene.
        /// </summary>
        public static void NewPolyWithConstraint(object sender, ExecutedRoutedEventArgs e)
        {
            VPGABrepObject brepObj = Global.OpenContext.ObjectExec.GetSingleSelectedObject<VPGABrepObject>();
            if (brepObj == null)
                return;

            brepObj.HideFaces = false;
            brepObj.HideEdges = false;
            brepObj.HideVertices = false;
            brepObj.SurfaceInfoDisplay = SurfaceInfoDisplayType.ParamIsolines;
            brepObj.HideFaces = true;

            VPGASubDObject subDObject = EditNewSubDObject(brepObj);
            subDObject.HideReferenceGeometry = false;
            subDObject.SubDExec.IsConstrainedToReferenceGeometry = true;
            subDObject.SubDExec.SetConstraintBrep(brepObj.BrepExec.Brep);
            subDObject.SubDExec.ConstraintBrep.IDMappersAssignIDsToNewTopology();

            Global.OpenContext.GraphicObjContainer.RemoveChild(brepObj);
            Global.RepaintAllViews();
        }

        /// <summary>
        /// Edits a new, empty sketch object and starts drawing its edges.
        /// </summary>
        public static void NewSketch(object sender, ExecutedRoutedEventArgs e)
        {
            Global.OpenContext.ObjectExec.ClearSelection();

            VPGASketchObject sketchObject = new VPGASketchObject(Global.OpenContext.GraphicObjContainer, new IwSketch());
            sketchObject.Edit();
            sketchObject.CommandModeManager.PushCommandMode<VPGACreateSketchEdgesCmdMode>();
            Global.RepaintAllViews();
        }

        public static void ExtrudeSketch(object sender, ExecutedRoutedEventArgs e)
        {
            StartSketchSolid<BrepCommandModes.VPGAExtrudeSketchCmdMode>();
        }

        public static void RevolveSketch(object sender, ExecutedRoutedEventArgs e)
        {
            StartSketchSolid<BrepCommandModes.VPGARevolveSketchCmdMode>();
        }

        /// <summary>
        /// Edits a new, empty B-rep object whose reference geometry is the selected sketch, and
        /// starts the mode that builds the solid from that sketch.
        /// </summary>
        private static void StartSketchSolid<TMode>() where TMode : AbstractCommandMode
        {
            VPGASketchObject sketchObject = Global.OpenContext.ObjectExec.GetSingleSelectedObject<VPGASketchObject>();
            if (sketchObject == null)
                return;

            Global.OpenContext.ObjectExec.ClearSelection();

            VPGABrepObject brepObject = new VPGABrepObject(Global.OpenContext.GraphicObjContainer, new IwBrep());
            brepObject.ReferenceGeometry = sketchObject;
            brepObject.Edit();
            brepObject.CommandModeManager.PushCommandMode<TMode>();
            Global.RepaintAllViews();
        }

        /// <summary>
        /// Reads a B-rep file, adds it as an image plane and edits it, so it can be placed.
        /// </summary>
        public static void CreateImagePlanes(object sender, ExecutedRoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Multiselect = false;
            openFileDialog.DefaultExt = "*.IwBrep";
            openFileDialog.Filter = "IwBrep | *.IwBrep|All Files|*.*";
            if (openFileDialog.ShowDialog() != true)
                return;

            // Read and tessellated as the import command reads an .IwBrep file.
            IwBrep brep = new IwBrep();
            brep.ReadFromFile(openFileDialog.FileName, IwFileType.ASCII, true);
            brep.IDMappersGenerateUniqueIDs();
            DisplayParameters tessParams = new DisplayParameters();
            tessParams.m_dAngleTolDeg = 25;
            tessParams.m_dChordHeightPercent = .01;
            tessParams.m_dCurveChordHeight = 0.0;

            VPGAImagePlaneObject imagePlane = Global.OpenContext.AddImagePlane(brep, tessParams);
            if (imagePlane == null)
                return;

            imagePlane.UpdateGraphicCache();
            imagePlane.Edit();
            Global.ActiveViewport.Zoom(false, false);
            Global.RepaintAllViews();
        }

        /// <summary>
        /// Saves a frame of the active viewport to a PNG.
        /// </summary>
        public static void Render(object sender, ExecutedRoutedEventArgs e)
        {
            Global.ActiveViewport.RenderToSurface();
        }

        #endregion

        #region Construction planes

        public static void XYPlane(object sender, ExecutedRoutedEventArgs e)
        {
            ActivateConstructionPlane("X Y Plane Grid");
        }

        public static void YZPlane(object sender, ExecutedRoutedEventArgs e)
        {
            ActivateConstructionPlane("Y Z Plane Grid");
        }

        public static void XZPlane(object sender, ExecutedRoutedEventArgs e)
        {
            ActivateConstructionPlane("X Z Plane Grid");
        }

        /// <summary>
        /// Makes the named grid of the context's construction planes (ConstructionPlaneContainer
        /// names its three grids) the active one.
        /// </summary>
        private static void ActivateConstructionPlane(string name)
        {
            ConstructionPlaneContainer planes = Global.OpenContext.ConstructionPlaneContainer;
            foreach (Node plane in planes.Children)
            {
                if (plane is ConstructionPlane && plane.Name == name)
                {
                    planes.ActiveChild = plane;
                    break;
                }
            }
            Global.RepaintAllViews();
        }

        /// <summary>
        /// Adds a construction plane placed on the edited object's sub-object selection, in world
        /// space, and makes it the active one.
        /// </summary>
        public static void CreateConstructionPlane(object sender, ExecutedRoutedEventArgs e)
        {
            AbstractGeomObject geomObject = Global.GetEditObject();
            if (geomObject == null || geomObject.AbsExecutive.CurrentSelection == null)
                return;

            int elementType;
            IwVector3d normal;
            IwAxis2Placement local = geomObject.AbsExecutive.CurrentSelection.GetSelectionTransform(out elementType, out normal);
            IwAxis2Placement world = local.TransformAxis2Placement(geomObject.NodePlacement);

            ConstructionPlaneContainer planes = Global.OpenContext.ConstructionPlaneContainer;
            ConstructionPlane plane = new ConstructionPlane("Construction Plane " + planes.Children.Count, world, planes);
            planes.ActiveChild = plane;
            Global.RepaintAllViews();
        }

        #endregion
    }
}
