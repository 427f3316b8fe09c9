/*
 * Connects the modeling core to the WPF desktop shell by implementing the UICallbackClass
 * overrides against the Actipro ribbon, the dock site and the SlimDX rendering control, all
 * reached through the Global and GlobalUI statics. Command lookups scan the main ribbon window's
 * CommandBindings, matching a RibbonCommand by Name or by Label, then call CanExecute or Execute
 * with that window as target. A change of editing object hides the per-type ribbon tabs, stores
 * the object, then shows and selects the tab for its type. Setting a property-grid object lazily
 * creates and docks the edit panel and selection viewer, filling the panel with a shared group
 * chosen by the nested UIGroups map. Many overrides are empty or return fixed values such as
 * false, null, an empty string or inch units, and most others expect the ribbon window and dock
 * site to already exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TeltaZo.SubdivisionLibrary;
using TeltaZo.Poly;
using TeltaZo.IwGeometry;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using TeltaZo.Power;
using ActiproSoftware.Windows.Controls.Ribbon.Controls;
using ActiproSoftware.Windows.Controls.Ribbon.Input;
using ActiproSoftware.Windows.Controls;
using ActiproSoftware.Windows.Controls.Docking;
using ActiproSoftware.Windows.Controls.Editors;
using SlimDX.Direct3D9;
using System.IO;
using System.Reflection;
using Button = ActiproSoftware.Windows.Controls.Ribbon.Controls.Button;

namespace TeltaZo.Platform
{
    /// <summary>
    /// WPF implementation of the core's UI callbacks; it keeps no instance state of its own beyond
    /// the base class's WindowRepaintEnabled flag, everything else is read from or written to
    /// Global and GlobalUI.
    /// </summary>
    public class WPFUICallbackClass : UICallbackClass
    {
        /// <summary>
        /// Starts with repainting enabled, so RepaintMainWindow does its full work until something
        /// clears WindowRepaintEnabled on the base class.
        /// </summary>
        public WPFUICallbackClass()
            : base()
        {
            WindowRepaintEnabled = true;
        }

        /// <summary>
        /// Gives mouse capture to the graphics surface so drags keep reporting even when the
        /// pointer leaves the viewport.
        /// </summary>
        public override void CaptureMouse()
        {
            // GetGraphicsWindow returns the workspace content, which must be a UIElement here; the
            // as-cast yields null for anything else and the next call then throws.
            UIElement element = GetGraphicsWindow() as UIElement;
            element.CaptureMouse();
        }

        /// <summary>
        /// Empty override: the call returns at once without touching the UI.
        /// </summary>
        public override void DisableSWSelection()
        {
        }

        public override void EnableSWSelection()
        {
        }

        public override void ConnectDuplicateUI(string commandName)
        { 
        }

        public override void UpdateCurvatureOrDistanceWindow()
        {
        }

        public override void UpdateRetopoWindow()
        {            
        }

        public override void SetCurrentSubD(object subd)
        {
        }

        /// <summary>
        /// Always answers false, so no retopology warning is ever reported as shown.
        /// </summary>
        public override bool ShowRetopoWarning()
        {
            return false;
        }

        public override void UpdateRetopoVisibility(bool show)
        {
        }

        public override void AddBoundaryUpdateList()
        {
        }

        public override void DeleteBoundaryUpdateList(bool deleteAll)
        {
        }

        /// <summary>
        /// Empty override; both tab-switch flags are accepted and ignored.
        /// </summary>
        public override void UpdateSelectionSetList(bool switchTabToSubd = false, bool switchTabToRefMesh = false)
        {
        }

        public override void RefreshSoftSelection()
        {
        }

        /// <summary>
        /// Reports failure with null arrays; callers must test success before touching surfaces or
        /// persistentIds.
        /// </summary>
        public override void GetSurfacesForConstraint(out bool success, out IwTArray<IwSurface> surfaces, out IwTArray<string> persistentIds)
        {
            success = false;
            persistentIds = null;
            surfaces = null;
        }

        /// <summary>
        /// Same failure result as GetSurfacesForConstraint: success false and both arrays null.
        /// </summary>
        public override void GetPlanesForConstraint(out bool success, out IwTArray<IwSurface> constraintSurfaces, out IwTArray<string> persistentIds)
        {
            success = false;
            constraintSurfaces = null;
            persistentIds = null;
        }

        /// <summary>
        /// Curves come back null, but the plane out-parameter gets a freshly constructed placement
        /// rather than null, so callers reading it still get an object.
        /// </summary>
        public override void GetCurvesForConstraint(out bool success, out IwTArray<IwCurve> curves, out IwAxis2Placement plane)
        {
            success = false;
            curves = null;
            plane = new IwAxis2Placement();
        }

        /// <summary>
        /// Same failure result as the other constraint queries.
        /// </summary>
        public override void GetUpdatedSurfacesForConstraint(out bool success, out IwTArray<IwSurface> surfaces, out IwTArray<string> persistentIds)
        {
            success = false;
            persistentIds = null;
            surfaces = null;
        }

        /// <summary>
        /// Releases capture taken by CaptureMouse, with the same precondition that the workspace
        /// content is a UIElement.
        /// </summary>
        public override void ReleaseMouse()
        {
            UIElement element = GetGraphicsWindow() as UIElement;
            // Global.MouseMoveDisabled is set only for the length of ReleaseMouseCapture, so
            // anything reading the flag while WPF processes the capture release sees it raised; it
            // is cleared again straight after.
            Global.MouseMoveDisabled = true;
            element.ReleaseMouseCapture();
            Global.MouseMoveDisabled = false;
        }

        /// <summary>
        /// Builds the list of user-facing command labels from the main ribbon window's bindings,
        /// which are the same strings GetUICommand matches.
        /// </summary>
        public override IwTArray<string> GetAllCommandUINames()
        {
            IwTArray<string> commandNames = new IwTArray<string>();
            CommandBindingCollection bindings = GlobalUI.RibbonWindowArtToPart.CommandBindings;
            // Bindings whose command is not a RibbonCommand, and commands with a null Label, are
            // skipped; duplicates are kept in binding order, and with no matches the result is an
            // empty array rather than null.
            foreach (CommandBinding c in bindings)
            {
                RibbonCommand cmd = c.Command as RibbonCommand;
                if (cmd != null)
                {
                    string commandName = cmd.Label;
                    if (commandName != null)
                        commandNames.Add(commandName);
                }
            }

            return commandNames;
        }
        public override void CanAcceptCommand(bool canAccept)
        {
        }


        /// <summary>
        /// Finds a command by its internal Name; the first binding whose Name equals commandName
        /// wins, and null comes back when none matches, including when commandName is null and no
        /// command has a null Name.
        /// </summary>
        public RibbonCommand GetCommand(string commandName)
        {            
            RibbonCommand foundCommand = null;
            
            CommandBindingCollection bindings = GlobalUI.RibbonWindowArtToPart.CommandBindings;
            foreach (CommandBinding c in bindings)
            {
                RibbonCommand cmd = c.Command as RibbonCommand;
                if (cmd != null)
                {
                    string cmdName = cmd.Name;
                    if (cmdName == commandName)
                    {
                        foundCommand = cmd;
                        break;
                    }
                }
            }
            return foundCommand;
        }

        /// <summary>
        /// Label-based twin of GetCommand: matches on the display Label, skipping commands whose
        /// Label is null, so a null commandName never matches.
        /// </summary>
        public RibbonCommand GetUICommand(string commandName)
        {
            RibbonCommand foundCommand = null;

            CommandBindingCollection bindings = GlobalUI.RibbonWindowArtToPart.CommandBindings;
            foreach (CommandBinding c in bindings)
            {
                RibbonCommand cmd = c.Command as RibbonCommand;
                if (cmd != null)
                {
                    string label = cmd.Label;
                    if ((label != null) && (label == commandName))
                    {
                        foundCommand = cmd;
                        break;
                    }
                }
            }
            return foundCommand;
        }

        /// <summary>
        /// Looks the command up by Label; an unknown label trips IwAssert.Fails and then answers
        /// false so release code still gets a result.
        /// </summary>
        public override bool CanExecuteUICommand(string commandName)
        {
            RibbonCommand foundCommand = GetUICommand(commandName);
            if (foundCommand == null)
            {
                IwAssert.Fails();
                return false;
            }
            // CanExecute gets a null parameter and the ribbon window as target, so the command
            // bindings on that window decide.
            return foundCommand.CanExecute(null, GlobalUI.RibbonWindowArtToPart);
        }

        /// <summary>
        /// Label-based execute; an unknown label asserts and returns without running anything.
        /// </summary>
        public override void ExecuteUICommand(string commandName)
        {
            RibbonCommand foundCommand = GetUICommand(commandName);
            if (foundCommand == null)
            {
                IwAssert.Fails();
                return;
            }
            foundCommand.Execute(null, GlobalUI.RibbonWindowArtToPart);
        }

        /// <summary>
        /// Name-based counterpart of CanExecuteUICommand, with the same assert-then-false handling
        /// of an unknown name.
        /// </summary>
        public override bool CanExecuteCommand(string commandName)
        {
            RibbonCommand foundCommand = GetCommand(commandName);
            if (foundCommand == null)
            {
                IwAssert.Fails();
                return false;
            }
            return foundCommand.CanExecute(null, GlobalUI.RibbonWindowArtToPart);

        }

        /// <summary>
        /// Name-based counterpart of ExecuteUICommand; an unknown name asserts and nothing runs.
        /// </summary>
        public override void ExecuteCommand(string commandName)
        {
            RibbonCommand foundCommand = GetCommand(commandName);
            if (foundCommand == null)
            {
                IwAssert.Fails();
                return;
            }
            foundCommand.Execute(null, GlobalUI.RibbonWindowArtToPart);
            
        }

        /// <summary>
        /// Reads an embedded resource from the assembly that defines the runtime type of this
        /// object, so a subclass declared in another assembly would read from that assembly
        /// instead.
        /// </summary>
        public override Stream GetResourceStream(string resourcePath)
        {
            Assembly assem = this.GetType().Assembly;
            // GetManifestResourceStream needs the full, case-sensitive manifest name and returns
            // null when no such resource exists; the caller owns and must dispose the stream.
            Stream stream = assem.GetManifestResourceStream(resourcePath);
            return stream;
        }

        public override void ClearKey()
        {
        }

        /// <summary>
        /// Empty override; value, position and reposition flag are ignored.
        /// </summary>
        public override void LoadIntegerWindow(int value, int x, int y, bool reposition=false)
        {
        }

        /// <summary>
        /// Empty override; the unit type is ignored along with the value and position.
        /// </summary>
        public override void LoadDoubleWindow(double value, int x, int y, UnitType unitType, bool reposition=false)
        {
        }

        public override void CloseNumberWindow()
        {
        }

        /// <summary>
        /// Every command gets an empty tooltip string, never null.
        /// </summary>
        public override string GetCommandTooltip(string cmd)
        {
            return "";
        }

        /// <summary>
        /// The cursor overrides below are empty; SetActiveViewportCursor is the one that really
        /// changes the cursor.
        /// </summary>
        public override void SetUpDownArrowCursor()
        {
        }

        public override void ResetOverrideCursor()
        {
        }

        public override void SetBusyCursor()
        {
        }

        public override void SetDefaultCursor()
        {
        }

        /// <summary>
        /// Always reports success and ignores optCallingCommand; the active construction plane must
        /// be an IwObjectInWorld, otherwise the as-cast gives null and reading NodePlacement
        /// throws.
        /// </summary>
        public override void GetConstructionPlane(out bool success, out IwAxis2Placement place, string optCallingCommand)
        {
            success = true;
            place = (Global.OpenContext.ConstructionPlaneContainer.ActiveConstructionPlane as IwObjectInWorld).NodePlacement;
        }

        public override void AddMesh()
        {
        }

        /// <summary>
        /// Leaves editing by popping the current command mode (argument true), then repaints every
        /// view so the display stops showing the editing state.
        /// </summary>
        public override void DisableEditing()
        {
            Global.CommandModeController.PopCommandMode(true);
            Global.RepaintAllViews();
        }

        public override void ShowKey(List<object> keys)
        {
        }

        /// <summary>
        /// Does nothing until the object viewer window exists; then auto-hides it into a side tab,
        /// makes its dock site scroll tabs that do not fit, and resets its container.
        /// </summary>
        public override void ResetObjectViewer()
        {
            if (GlobalUI.ObjectViewerWindow != null)
            {
                GlobalUI.ObjectViewerWindow.AutoHide();
                GlobalUI.ObjectViewerWindow.DockSite.ToolWindowsTabOverflowBehavior = TabOverflowBehavior.Scroll;
                GlobalUI.ObjectViewerWindow.ResetContainer();
            }
        }

        public override void ClosePropertyGrid()
        {
        }

        /// <summary>
        /// title and forceShow are ignored; the edit panel is filled first and the selection viewer
        /// is created afterwards if it does not exist yet.
        /// </summary>
        public override void SetPropertyGridObject(object obj, string title=null, bool forceShow=false)
        {
            SetEditPanelObject(obj);
            InitializeSelectionViewer();
        }

        /// <summary>
        /// Shows the panel for a command or selection object, creating and left-docking the edit
        /// panel on first use so every later step can assume it exists.
        /// </summary>
        private void SetEditPanelObject(object obj)
        {
            if (GlobalUI.EditPanel == null)
            {
                GlobalUI.EditPanel = new EditPanel(GlobalUI.Docksite, null, null);
                GlobalUI.EditPanel.Dock(GlobalUI.Docksite,
                                                Direction.Left);
            }
            // The advanced, advanced-mesh and triad groups are rebound only when both the group
            // and a selection command mode exist; otherwise each keeps whatever DataContext it had
            // before.
            if (GlobalUI.EditPanel.AdvancedGroup != null &&
                Global.GetSelectionCmdMode() != null)
                GlobalUI.EditPanel.AdvancedGroup.DataContext = Global.GetSelectionCmdMode();
            if (GlobalUI.EditPanel.AdvancedMeshGroup != null &&
                Global.GetSelectionCmdMode() != null)
                GlobalUI.EditPanel.AdvancedMeshGroup.DataContext = Global.GetSelectionCmdMode();

            if (GlobalUI.EditPanel.TriadGroup != null &&
                Global.GetSelectionCmdMode() != null)
                GlobalUI.EditPanel.TriadGroup.DataContext = Global.GetSelectionCmdMode();

            // Must follow the creation block, because UpdateSelectionUI reads GlobalUI.EditPanel
            // without checking it for null.
            UpdateSelectionUI();

           
            // UIGroups returns null for unmapped objects, which leaves the expander with no
            // content but still expanded.
            GlobalUI.EditPanel.Expander.Content = UIGroups.GetUIGroup(obj);
            GlobalUI.EditPanel.Expander.IsExpanded = true;

            // Opening is skipped when the panel is already open, so repeated calls only swap the
            // content.
            if (!GlobalUI.EditPanel.IsOpen)
                GlobalUI.EditPanel.Open();
        }

        /// <summary>
        /// Refreshes the viewing expanders from fresh selection objects built on each call; the
        /// general viewing group is always shown, while each type-specific expander is shown only
        /// when its selection is non-empty.
        /// </summary>
        public override void UpdateSelectionUI()
        {          
            // A new GraphicObjectSelection replaces the previous DataContext each time, so bound
            // controls rebind to the current state instead of a stale snapshot.
            GlobalUI.EditPanel.ViewingGroup.DataContext = new GraphicObjectSelection();
            GlobalUI.EditPanel.ViewingExpander.Visibility = Visibility.Visible;
            GlobalUI.EditPanel.ViewingExpander.Visibility = Visibility.Visible;

            //subd
            SubDObjectSelection subDSelection = SubDObjectSelection.Create();
            GlobalUI.EditPanel.SubDViewingGroup.DataContext = subDSelection;
            // Size decides visibility: a subd selection of Size 3 shows both the subd viewing and
            // advanced subd expanders, Size 0 collapses both, removing them from layout.
            GlobalUI.EditPanel.SubDViewingExpander.Visibility = subDSelection.Size > 0 ?
                Visibility.Visible : Visibility.Collapsed;
            GlobalUI.EditPanel.AdvancedSubDExpander.Visibility = subDSelection.Size > 0 ?
                Visibility.Visible : Visibility.Collapsed;
            
            //brep
            BrepObjectSelection brepSelection = BrepObjectSelection.Create();
            GlobalUI.EditPanel.BrepViewingGroup.DataContext = brepSelection;
            // Brep has only a viewing expander; there is no advanced brep expander to toggle.
            GlobalUI.EditPanel.BrepViewingExpander.Visibility = brepSelection.Size > 0 ?
                Visibility.Visible : Visibility.Collapsed;

            //mesh
            MeshObjectSelection meshSelection = MeshObjectSelection.Create();
            GlobalUI.EditPanel.MeshViewingGroup.DataContext = meshSelection;
            GlobalUI.EditPanel.MeshViewingExpander.Visibility = meshSelection.Size > 0 ?
                Visibility.Visible : Visibility.Collapsed;
            // Mesh mirrors subd, toggling both its viewing and its advanced expander from the same
            // Size test.
            GlobalUI.EditPanel.AdvancedMeshExpander.Visibility = meshSelection.Size > 0 ?
                Visibility.Visible : Visibility.Collapsed;


            //sketch
            SketchObjectSelection sketchSelection = SketchObjectSelection.Create();
            GlobalUI.EditPanel.SketchViewingGroup.DataContext = sketchSelection;
            // Sketch, like brep, toggles only its viewing expander.
            GlobalUI.EditPanel.SketchViewingExpander.Visibility = sketchSelection.Size > 0 ?
                Visibility.Visible : Visibility.Collapsed;
        
        }

        /// <summary>
        /// Creates the selection properties viewer once, docks it left and immediately auto-hides
        /// it so it starts as a collapsed side tab; later calls change nothing.
        /// </summary>
        private void InitializeSelectionViewer()
        {
            if (GlobalUI.SelectionPropertiesWindow == null)
            {
                GlobalUI.SelectionPropertiesWindow = new SelectionViewer(GlobalUI.Docksite,
                                                                            "Selection Properties");
                GlobalUI.SelectionPropertiesWindow.Visibility = Visibility.Visible;
                GlobalUI.SelectionPropertiesWindow.Dock(GlobalUI.Docksite,
                                                Direction.Left);
                GlobalUI.SelectionPropertiesWindow.AutoHide();
            }
        }

        /// <summary>
        /// Refreshes the property grid only if its window has been created; otherwise the call has
        /// no effect.
        /// </summary>
        public override void RefreshPropertyGrid()
        {
            if (GlobalUI.PropGridWindow != null)
                GlobalUI.PropGridWindow.propertyGrid.Refresh();
        }

        /// <summary>
        /// Writes straight into the ribbon window's status label, so the ribbon window must exist
        /// before this is called.
        /// </summary>
        public override void SetRibbonWindowStatus(string status)
        {
            GlobalUI.RibbonWindowArtToPart.myStatusLabel.Content = status;
        }

        public override void UpdateAdvancedAndTriad()
        {
         
        }

        /// <summary>
        /// Replaces the viewer's entire content with a bare expander whose header is the status
        /// text, discarding whatever selection details were shown; nothing happens if the viewer
        /// does not exist.
        /// </summary>
        public override void SetSelectionViewerStatus(string status)
        {
            if (GlobalUI.SelectionPropertiesWindow != null)
            {
                AnimatedExpander expander = new AnimatedExpander();
                expander.Header = status;
                GlobalUI.SelectionPropertiesWindow.Content = expander;
            }
        }

        /// <summary>
        /// Sends the edit object's current sub-object selection to the selection viewer: for subd
        /// and brep executives exactly one of faces, edges or vertices is filled according to
        /// SelectionType and the other two stay null.
        /// </summary>
        public override void LoadSelectionInformation()
        {
            AbstractGeomObject absGeomObject = Global.GetEditObject() as AbstractGeomObject;
            if (absGeomObject != null)
            {
                // Assumes every AbstractGeomObject has a non-null executive; CurrentSelection is
                // the first value tested for null.
                AbstractExecutive exec = absGeomObject.AbsExecutive;
                if (exec.CurrentSelection != null)
                {
                    // Subd and brep branches reach SelectionPropertiesWindow without a null check,
                    // so the viewer must already exist whenever such a selection is present.
                    if (exec is SubDExecutive)
                    {
                        IwTArray<IwPolyFace> faces = null;
                        IwTArray<IwPolyEdge> edges = null;
                        IwTArray<IwPolyVertex> vertices = null;
                        // The as-casts assume the selection class matches its SelectionType, for
                        // example Face means PolyFaceSelection; a mismatch yields null and the
                        // following call throws.
                        if (exec.CurrentSelection.SelectionType == SubdivisionLibrary.TopologyType.Face)
                        {
                            PolyFaceSelection polySelection =
                                exec.CurrentSelection as PolyFaceSelection;
                            faces = polySelection.GetSelectedFaces();
                        }
                        else if (exec.CurrentSelection.SelectionType == SubdivisionLibrary.TopologyType.Edge)
                        {
                            PolyEdgeSelection polySelection =
                                exec.CurrentSelection as PolyEdgeSelection;
                            edges = polySelection.GetSelectedEdges(true);
                        }
                        else if (exec.CurrentSelection.SelectionType == SubdivisionLibrary.TopologyType.Vertex)
                        {
                            PolyVertexSelection polySelection =
                                exec.CurrentSelection as PolyVertexSelection;
                            vertices = polySelection.GetSelectedVertices();
                        }

                        // A selection type other than face, edge or vertex reaches this call with
                        // all three arrays null, which clears the viewer the same way as the
                        // fallback below.
                        GlobalUI.SelectionPropertiesWindow.LoadSubObjectSelection(faces, edges, vertices, false);
                        // Returning here skips the clearing fallback at the end of the method.
                        return;
                    }
                    else if (exec is BrepExecutive)
                    {
                        IwTArray<IwFace> faces = null;
                        IwTArray<IwEdge> edges = null;
                        IwTArray<IwVertex> vertices = null;
                        if (exec.CurrentSelection.SelectionType == SubdivisionLibrary.TopologyType.Face)
                        {
                            FaceSelection polySelection =
                                exec.CurrentSelection as FaceSelection;
                            faces = polySelection.GetSelectedFaces();
                        }
                        else if (exec.CurrentSelection.SelectionType == SubdivisionLibrary.TopologyType.Edge)
                        {
                            EdgeSelection polySelection =
                                exec.CurrentSelection as EdgeSelection;
                            edges = polySelection.GetSelectedEdges();
                        }
                        else if (exec.CurrentSelection.SelectionType == SubdivisionLibrary.TopologyType.Vertex)
                        {
                            VertexSelection polySelection =
                                exec.CurrentSelection as VertexSelection;
                            vertices = polySelection.GetSelectedVertices();
                        }

                        GlobalUI.SelectionPropertiesWindow.LoadSubObjectSelection(faces, edges, vertices, false);
                        return;
                    }
                }
            }

            // Reached when there is no geometric edit object, no current selection, or an
            // executive that is neither subd nor brep; the viewer is cleared by passing three
            // nulls.
            if (GlobalUI.SelectionPropertiesWindow != null)
                GlobalUI.SelectionPropertiesWindow.LoadSubObjectSelection(null, null, null, false);
        }

        /// <summary>
        /// Asks an existing viewer to redraw its current selection without reloading it.
        /// </summary>
        public override void RefreshSelectionInformation()
        {
            if (GlobalUI.SelectionPropertiesWindow != null)
                GlobalUI.SelectionPropertiesWindow.RefreshSelection();
        }

        /// <summary>
        /// Passes object-level selection details to the viewer only when it exists; both arguments
        /// are forwarded untouched.
        /// </summary>
        public override void LoadObjectLevelSelection(object graphicObject, object action)
        {
            if (GlobalUI.SelectionPropertiesWindow != null)
            {
                GlobalUI.SelectionPropertiesWindow.LoadObjectSelection(graphicObject, action);
            }
        }

        /// <summary>
        /// Reads the window's requested Height and Width properties, not ActualHeight and
        /// ActualWidth, so a dimension that was never set comes back as NaN.
        /// </summary>
        public override void GetWindowSize(out double height, out double width)
        {
            height = GlobalUI.RibbonWindowArtToPart.Height;
            width = GlobalUI.RibbonWindowArtToPart.Width;
        }
        
        /// <summary>
        /// Repaints all views whenever a binding on the sender pushes a new value back to its
        /// source.
        /// </summary>
        private void subdLevelSpinner_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            Global.RepaintAllViews();
        }
        
        /// <summary>
        /// Attached to the context-menu level spinner; after its binding writes a new
        /// SubdivisionLevel into the subd object, all views redraw at the new level.
        /// </summary>
        private void contextMenu_subdLevelSpinner_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            Global.RepaintAllViews();
        }

        /// <summary>
        /// Returns the raw edit object, which may be null or any object type the container holds.
        /// </summary>
        public override object GetEditingObject()
        {
            return Global.OpenContext.GraphicObjContainer.EditObject;
        }

        /// <summary>
        /// Returns the edit object's executive, or null when nothing is being edited or the edit
        /// object is not an AbstractGeomObject.
        /// </summary>
        public override AbstractExecutive GetEditingObjectExecutive()
        {
            AbstractGeomObject editObject = Global.OpenContext.GraphicObjContainer.EditObject as AbstractGeomObject;
            if (editObject != null)
                return editObject.AbsExecutive;
            return null;
        }

        /// <summary>
        /// Switches the editing object: hides all five type tabs, stores the new object, then shows
        /// and selects the tab matching its type unless skipModeChange is set.
        /// </summary>
        public override void SetEditingObject(object editObject, bool skipModeChange=false)
        {
            if (GlobalUI.RibbonWindowArtToPart != null)
            {
                GlobalUI.RibbonWindowArtToPart.NMTab.Visibility = System.Windows.Visibility.Collapsed;
                GlobalUI.RibbonWindowArtToPart.MeshTab.Visibility = System.Windows.Visibility.Collapsed;
                GlobalUI.RibbonWindowArtToPart.SDMTab.Visibility = System.Windows.Visibility.Collapsed;
                GlobalUI.RibbonWindowArtToPart.SKTab.Visibility = System.Windows.Visibility.Collapsed;
                GlobalUI.RibbonWindowArtToPart.RETab.Visibility = System.Windows.Visibility.Collapsed;
            }

            // Only a GraphicObject hides the object gizmo; passing null leaves the gizmo as it
            // was.
            GraphicObject graphicObject = editObject as GraphicObject;
            if (graphicObject != null)
            {
                Gizmo gizmo = Global.OpenContext.ObjectExec.GetGizmo("ObjectGizmo");
                if (gizmo != null)
                    gizmo.IsVisible = false;
            }

            // Anything that is not a GraphicObject is stored as null, so GetEditingObject will
            // then report no edit object.
            if (graphicObject != null)
                Global.OpenContext.GraphicObjContainer.EditObject = graphicObject;
            else
                Global.OpenContext.GraphicObjContainer.EditObject = null;

            // With no graphic object the ribbon is also moved to the OLATPTab tab, so one of the
            // collapsed tabs is not left selected.
            if (graphicObject == null &&
                GlobalUI.RibbonWindowArtToPart != null)
            {
                if (GlobalUI.RibbonWindowArtToPart.NMTab.Visibility != System.Windows.Visibility.Collapsed)
                    GlobalUI.RibbonWindowArtToPart.NMTab.Visibility = System.Windows.Visibility.Collapsed;

                if (GlobalUI.RibbonWindowArtToPart.MeshTab.Visibility != System.Windows.Visibility.Collapsed)
                    GlobalUI.RibbonWindowArtToPart.MeshTab.Visibility = System.Windows.Visibility.Collapsed;

                if (GlobalUI.RibbonWindowArtToPart.SDMTab.Visibility != System.Windows.Visibility.Collapsed)
                    GlobalUI.RibbonWindowArtToPart.SDMTab.Visibility = System.Windows.Visibility.Collapsed;

                if (GlobalUI.RibbonWindowArtToPart.RETab.Visibility != System.Windows.Visibility.Collapsed)
                    GlobalUI.RibbonWindowArtToPart.RETab.Visibility = System.Windows.Visibility.Collapsed;

                GlobalUI.ribbon.SelectedTab = GlobalUI.RibbonWindowArtToPart.OLATPTab;
            }

            // Clearing editing empties the command stack viewer's tree when that window exists.
            if (editObject == null)
            {
                if (GlobalUI.CommandStackViewerWindow != null)
                    GlobalUI.CommandStackViewerWindow.myTree.Items.Clear();
            }
            else
            {
                // Returning here keeps the new edit object but leaves every type tab collapsed and
                // the selected tab unchanged.
                if (skipModeChange)
                    return;

                // A subd object shows the SDM tab; when it has reference geometry the RE tab is
                // shown too and selected, otherwise SDM is selected. Example: subd with
                // ReferenceGeometry set gives SDM and RE visible with RE active.
                if (editObject is VPGASubDObject)
                {
                    VPGASubDObject subDObj = editObject as VPGASubDObject;
                    GlobalUI.SDMTab.Visibility = System.Windows.Visibility.Visible;
                    if (subDObj.ReferenceGeometry != null)
                    {
                        GlobalUI.RETab.Visibility = System.Windows.Visibility.Visible;
                        GlobalUI.ribbon.SelectedTab = GlobalUI.RETab;
                    }
                    else
                    {
                        GlobalUI.ribbon.SelectedTab = GlobalUI.SDMTab;
                    }
                }
                else if (editObject is VPGABrepObject)
                {
                    GlobalUI.NMTab.Visibility = System.Windows.Visibility.Visible;
                    GlobalUI.ribbon.SelectedTab = GlobalUI.NMTab;
                }
                else if (editObject is VPGAMeshObject)
                {
                    GlobalUI.MeshTab.Visibility = System.Windows.Visibility.Visible;
                    GlobalUI.ribbon.SelectedTab = GlobalUI.MeshTab;
                }
                else if (editObject is VPGASketchObject)
                {
                    GlobalUI.SKTab.Visibility = System.Windows.Visibility.Visible;
                    GlobalUI.ribbon.SelectedTab = GlobalUI.SKTab;
                }
            }
        }

        /// <summary>
        /// Viewport cursor changes go through the application-wide cursor setter.
        /// </summary>
        public override void SetActiveViewportCursor(System.Windows.Input.Cursor cursor)
        {
            GlobalUI.SetAppCursor(cursor);
        }

        /// <summary>
        /// Removes the dock site's context menu unless the pointer is over it; forceNull removes it
        /// regardless. Example: menu present and hovered gives kept with forceNull false, cleared
        /// with true.
        /// </summary>
        public override void ClearContextMenu(bool forceNull = false)
        {
            if ((GlobalUI.Docksite.ContextMenu != null &&
                !GlobalUI.Docksite.ContextMenu.IsMouseOver) || forceNull)
                GlobalUI.Docksite.ContextMenu = null;
        }


        /// <summary>
        /// Builds the right-click menu for an object node; editObject, x and y are not used, and
        /// the menu goes on the placement control or, when that is not a Control, on the dock site.
        /// </summary>
        public override void LoadNodeContextMenu(object editObject, double x, double y, object placement)
        {
            Control control = placement as Control;
            if (control == null)
                control = GlobalUI.Docksite;


            ActiproSoftware.Windows.Controls.Ribbon.Controls.ContextMenu Menu =
                        new ActiproSoftware.Windows.Controls.Ribbon.Controls.ContextMenu();

            ButtonGroup hideGroup = new ButtonGroup();

            // editButton becomes the Large entry; hideButton, softDeleteButton and unhideAllButton
            // are grouped at Medium size, each built from the command named in its constructor.
            ActiproSoftware.Windows.Controls.Ribbon.Controls.Button editButton = new ActiproSoftware.Windows.Controls.Ribbon.Controls.Button(UIObjectLevelCommands.EditSelectedObjectRibbonCmd);

            ActiproSoftware.Windows.Controls.Ribbon.Controls.Button hideButton = new ActiproSoftware.Windows.Controls.Ribbon.Controls.Button(UIObjectLevelCommands.DeleteSelectedObjectsRibbonCmd);

            ActiproSoftware.Windows.Controls.Ribbon.Controls.Button softDeleteButton = new ActiproSoftware.Windows.Controls.Ribbon.Controls.Button(UIObjectLevelCommands.HideSelectedObjectsRibbonCmd);

            ActiproSoftware.Windows.Controls.Ribbon.Controls.Button unhideAllButton = new ActiproSoftware.Windows.Controls.Ribbon.Controls.Button(UIObjectLevelCommands.UnhideAllObjectsRibbonCmd);

            editButton.VariantSize = VariantSize.Large;
            hideButton.VariantSize = VariantSize.Medium;
            softDeleteButton.VariantSize = VariantSize.Medium;
            unhideAllButton.VariantSize = VariantSize.Medium;

            editButton.IsEnabled = true;
            hideButton.IsEnabled = true;
            softDeleteButton.IsEnabled = true;
            unhideAllButton.IsEnabled = true;
            hideGroup.IsEnabled = true;

            hideGroup.VariantSize = VariantSize.Medium;

            // CommandTarget sends each button's routed command to the chosen control when clicked.
            editButton.CommandTarget = control;
            unhideAllButton.CommandTarget = control;
            hideButton.CommandTarget = control;
            softDeleteButton.CommandTarget = control;


            // Only commands that can execute right now get a button, so the menu reflects the
            // current selection state.
            if (hideButton.Command.CanExecute(null))
                hideGroup.Items.Add(hideButton);

            if (softDeleteButton.Command.CanExecute(null))
                hideGroup.Items.Add(softDeleteButton);

            if (unhideAllButton.Command.CanExecute(null))
                hideGroup.Items.Add(unhideAllButton);


            // The group is added only if it kept at least one button, and it goes above the edit
            // button.
            if (hideGroup.Items.Count > 0)
                Menu.Items.Add(hideGroup);

            if (editButton.Command.CanExecute(null))
                Menu.Items.Add(editButton);

            Menu.IsEnabled = true;

            // A menu with no items is never attached, so nothing pops up when no command applies.
            if (Menu.Items.Count > 0)
            {
                control.ContextMenu = Menu;
                control.ContextMenu.IsOpen = true;
            }
        }

        /// <summary>
        /// Applies the shared context-menu button setup: enabled, sized, routed to the dock site,
        /// with screen tip text copied from the command passed in, which should be the command the
        /// button was built with.
        /// </summary>
        public void InitButton(Button button, RibbonCommand command, VariantSize varSize)
        {
            button.IsEnabled = true;
            button.VariantSize = varSize;
            button.CommandTarget = GlobalUI.Docksite;
            button.ToolTip = command.ScreenTipDescription;
            button.ScreenTipHeader = command.ScreenTipHeader;
            button.ScreenTipFooter = command.ScreenTipFooter;
            // Medium buttons lose their label and get a 24×24 small image, making them icon-only;
            // Large buttons keep the label.
            if (varSize == VariantSize.Medium)
            {
                button.Label = "";
                button.ImageSourceSmallSize = new System.Windows.Size(24, 24);
            }
        }

        /// <summary>
        /// Builds the right-click UI for sub-object editing in three variants chosen by the edit
        /// object's type; any other type gets nothing.
        /// </summary>
        public override void LoadSubObjectContextMenu(object editObject, double x, double y)
        {
            // Subd variant: a context menu of executable modeling commands, chunked into groups,
            // plus a three-row mini toolbar, opened at once on the dock site; x and y are not used
            // here.
            if (editObject is VPGASubDObject)
            {
                ActiproSoftware.Windows.Controls.Ribbon.Controls.MiniToolBar toolbar =
                    new ActiproSoftware.Windows.Controls.Ribbon.Controls.MiniToolBar();
                ActiproSoftware.Windows.Controls.Ribbon.Controls.ContextMenu contextMenu =
                    new ActiproSoftware.Windows.Controls.Ribbon.Controls.ContextMenu();

                // The platform setting is cast to VariantSize; vsize sizes the toolbar groups and
                // buttonSize the buttons, so a Medium setting gives icon-only buttons via
                // InitButton.
                VariantSize vsize = (VariantSize)Global.PlatformSettings.ContextMenuSize;
                VariantSize buttonSize = (VariantSize)Global.PlatformSettings.ContextMenuSize;
                List<ActiproSoftware.Windows.Controls.Ribbon.Controls.Button> contextButtons =
                    new List<ActiproSoftware.Windows.Controls.Ribbon.Controls.Button>();
                ActiproSoftware.Windows.Controls.Ribbon.Controls.Button stopButton =
                    new ActiproSoftware.Windows.Controls.Ribbon.Controls.Button(
                        UISubDModelingCommands.EndEditingCommand);
                // The stop-editing button is always Large whatever the setting says.
                InitButton(stopButton, UISubDModelingCommands.EndEditingCommand,
                    VariantSize.Large);

                ActiproSoftware.Windows.Controls.Ribbon.Controls.Button faceExtrudeButton =
                    new ActiproSoftware.Windows.Controls.Ribbon.Controls.Button(
                        UISubDModelingCommands.SubDExtrudeCommand);
                ActiproSoftware.Windows.Controls.Ribbon.Controls.Button faceBevelButton =
                    new ActiproSoftware.Windows.Controls.Ribbon.Controls.Button(
                        UISubDModelingCommands.SubDBevelCommand);
                ActiproSoftware.Windows.Controls.Ribbon.Controls.Button faceInsetButton =
                    new ActiproSoftware.Windows.Controls.Ribbon.Controls.Button(
                        UISubDModelingCommands.SubDInsetCommand);
                // Only executable commands are added, and the order of Add calls is the display
                // order: extrude, bevel, inset, merge, insert edges, hinge, loops, slice, bridge,
                // fill, extend, subdivide, planar, with at most 17 buttons.
                if (faceExtrudeButton.Command.CanExecute(null))
                {
                    InitButton(faceExtrudeButton, UISubDModelingCommands.SubDExtrudeCommand,
                        buttonSize);
                    contextButtons.Add(faceExtrudeButton);
                }
                if (faceBevelButton.Command.CanExecute(null))
                {
                    InitButton(faceBevelButton, UISubDModelingCommands.SubDBevelCommand,
                        buttonSize);
                    contextButtons.Add(faceBevelButton);
                }
                if (faceInsetButton.Command.CanExecute(null))
                {
                    InitButton(faceInsetButton, UISubDModelingCommands.SubDInsetCommand,
                        buttonSize);
                    contextButtons.Add(faceInsetButton);
                }

                // Merge verts
                ActiproSoftware.Windows.Controls.Ribbon.Controls.Button mergeVertsButton =
                    new ActiproSoftware.Windows.Controls.Ribbon.Controls.Button(
                        UISubDModelingCommands.SubDMergeVerticesCommand);

                ActiproSoftware.Windows.Controls.Ribbon.Controls.Button insertEdgesButton = 
                    new ActiproSoftware.Windows.Controls.Ribbon.Controls.Button(
                        UIPolyModelingCommands.InsertEdgesCommand);
                if (mergeVertsButton.Command.CanExecute(null))
                {
                    InitButton(mergeVertsButton, UISubDModelingCommands.SubDMergeVerticesCommand,
                        buttonSize);
                    contextButtons.Add(mergeVertsButton);
                }
                if (insertEdgesButton.Command.CanExecute(null))
                {
                    InitButton(insertEdgesButton, UIPolyModelingCommands.InsertEdgesCommand,
                        buttonSize);
                    contextButtons.Add(insertEdgesButton);
                }

                ActiproSoftware.Windows.Controls.Ribbon.Controls.Button hingeButton =
                    new ActiproSoftware.Windows.Controls.Ribbon.Controls.Button(
                        UIPolyModelingCommands.FaceHingeCommand);
                ActiproSoftware.Windows.Controls.Ribbon.Controls.Button insertLoopsButton =
                    new ActiproSoftware.Windows.Controls.Ribbon.Controls.Button(
                        UISubDModelingCommands.SubDInsertLoopsCommand);
                ActiproSoftware.Windows.Controls.Ribbon.Controls.Button quickSliceButton = 
                    new ActiproSoftware.Windows.Controls.Ribbon.Controls.Button(
                    UIPolyModelingCommands.QuickSliceCommand);
                if (hingeButton.Command.CanExecute(null))
                {
                    InitButton(hingeButton, UIPolyModelingCommands.FaceHingeCommand, buttonSize);
                    contextButtons.Add(hingeButton);
                }
                if (insertLoopsButton.Command.CanExecute(null))
                {
                    InitButton(insertLoopsButton, UISubDModelingCommands.SubDInsertLoopsCommand,
                        buttonSize);
                    contextButtons.Add(insertLoopsButton);
                }
                if (quickSliceButton.Command.CanExecute(null))
                {
                    InitButton(quickSliceButton, UIPolyModelingCommands.QuickSliceCommand, buttonSize);
                    contextButtons.Add(quickSliceButton);
                }

                ActiproSoftware.Windows.Controls.Ribbon.Controls.Button  bridgeButton =
                    new ActiproSoftware.Windows.Controls.Ribbon.Controls.Button(
                    UISubDModelingCommands.SubDBridgeCommand);
                ActiproSoftware.Windows.Controls.Ribbon.Controls.Button fillHoleButton =
                   new ActiproSoftware.Windows.Controls.Ribbon.Controls.Button(
                    UISubDModelingCommands.SubDFillLaminaLoopsCommand);
                ActiproSoftware.Windows.Controls.Ribbon.Controls.Button extendButton = 
                    new ActiproSoftware.Windows.Controls.Ribbon.Controls.Button(
                    UISubDModelingCommands.SubDExtendCommand);
                if (bridgeButton.Command.CanExecute(null))
                {
                    InitButton(bridgeButton, UISubDModelingCommands.SubDBridgeCommand, buttonSize);
                    contextButtons.Add(bridgeButton);
                }
                if (fillHoleButton.Command.CanExecute(null))
                {
                    InitButton(fillHoleButton, UISubDModelingCommands.SubDFillLaminaLoopsCommand, 
                        buttonSize);
                    contextButtons.Add(fillHoleButton);
                }
                if (extendButton.Command.CanExecute(null))
                {
                    InitButton(extendButton, UISubDModelingCommands.SubDExtendCommand, buttonSize);
                    contextButtons.Add(extendButton);
                }

                ActiproSoftware.Windows.Controls.Ribbon.Controls.Button subdivideSelectedButton =
                    new ActiproSoftware.Windows.Controls.Ribbon.Controls.Button(
                        UISubDModelingCommands.SubDSubdivideSelectedCommand);

                ActiproSoftware.Windows.Controls.Ribbon.Controls.Button subdivideButton =
                    new ActiproSoftware.Windows.Controls.Ribbon.Controls.Button(
                        UISubDModelingCommands.SubDSubdivideAllCommand);
                if (subdivideSelectedButton.Command.CanExecute(null))
                {
                    InitButton(subdivideSelectedButton, UISubDModelingCommands.SubDSubdivideSelectedCommand,
                        buttonSize);
                    contextButtons.Add(subdivideSelectedButton);
                }
                if (subdivideButton.Command.CanExecute(null))
                {
                    InitButton(subdivideButton, UISubDModelingCommands.SubDSubdivideAllCommand,
                        buttonSize);
                    contextButtons.Add(subdivideButton);
                }

                ActiproSoftware.Windows.Controls.Ribbon.Controls.Button planarButton =
                    new ActiproSoftware.Windows.Controls.Ribbon.Controls.Button(
                    UISubDModelingCommands.SubDMakePlanarCommand);
                ActiproSoftware.Windows.Controls.Ribbon.Controls.Button xPlanarButton =
                    new ActiproSoftware.Windows.Controls.Ribbon.Controls.Button(
                    UISubDModelingCommands.SubDMakeXPlanarCommand);
                ActiproSoftware.Windows.Controls.Ribbon.Controls.Button yPlanarButton =
                    new ActiproSoftware.Windows.Controls.Ribbon.Controls.Button(
                    UISubDModelingCommands.SubDMakeYPlanarCommand);
                ActiproSoftware.Windows.Controls.Ribbon.Controls.Button zPlanarButton =
                    new ActiproSoftware.Windows.Controls.Ribbon.Controls.Button(
                    UISubDModelingCommands.SubDMakeZPlanarCommand);
                if (planarButton.Command.CanExecute(null))
                {
                    InitButton(planarButton, UISubDModelingCommands.SubDMakePlanarCommand,
                        buttonSize);
                    contextButtons.Add(planarButton);
                }
                if (xPlanarButton.Command.CanExecute(null))
                {
                    InitButton(xPlanarButton, UISubDModelingCommands.SubDMakeXPlanarCommand,
                        buttonSize);
                    contextButtons.Add(xPlanarButton);
                }
                if (yPlanarButton.Command.CanExecute(null))
                {
                    InitButton(yPlanarButton, UISubDModelingCommands.SubDMakeYPlanarCommand,
                        buttonSize);
                    contextButtons.Add(yPlanarButton);
                }
                if (zPlanarButton.Command.CanExecute(null))
                {
                    InitButton(zPlanarButton, UISubDModelingCommands.SubDMakeZPlanarCommand,
                        buttonSize);
                    contextButtons.Add(zPlanarButton);
                }


                // The toolbar's selection, edit and display buttons are added without any
                // CanExecute filter, unlike the context-menu buttons.
                ButtonGroup buttonGroup1 = new ButtonGroup();

                Button faceSelectionButton =
                    new Button(UISubdApplicationCommands.FaceSelectionRibbonCmd);

                Button edgeSelectionButton =
                    new Button(UISubdApplicationCommands.EdgeSelectionRibbonCmd);

                Button vertexSelectionButton =
                    new Button(UISubdApplicationCommands.VertexSelectionRibbonCmd);

                InitButton(faceSelectionButton, UISubdApplicationCommands.FaceSelectionRibbonCmd, buttonSize);
                InitButton(edgeSelectionButton, UISubdApplicationCommands.EdgeSelectionRibbonCmd, buttonSize);
                InitButton(vertexSelectionButton, UISubdApplicationCommands.VertexSelectionRibbonCmd,
                    buttonSize);
                buttonGroup1.Items.Add(faceSelectionButton);
                buttonGroup1.Items.Add(edgeSelectionButton);
                buttonGroup1.Items.Add(vertexSelectionButton);
                // The group's size comes from vsize, which holds the same setting value as
                // buttonSize.
                buttonGroup1.VariantSize = vsize;

                Button edgeLoopSelectionButton =
                    new Button(UISubdApplicationCommands.EdgeLoopSelectionRibbonCmd);
                Button edgeRingSelectionButton =
                    new Button(UISubdApplicationCommands.EdgeRingSelectionRibbonCmd);
                Button faceRingSelectionButton =
                    new Button(UISubdApplicationCommands.FaceRingSelectionRibbonCmd);

                InitButton(edgeLoopSelectionButton, UISubdApplicationCommands.EdgeLoopSelectionRibbonCmd, buttonSize);
                InitButton(edgeRingSelectionButton, UISubdApplicationCommands.EdgeRingSelectionRibbonCmd, buttonSize);
                InitButton(faceRingSelectionButton, UISubdApplicationCommands.FaceRingSelectionRibbonCmd, buttonSize);
                buttonGroup1.Items.Add(edgeLoopSelectionButton);
                buttonGroup1.Items.Add(edgeRingSelectionButton);
                buttonGroup1.Items.Add(faceRingSelectionButton);

                Button SelectAllButton =
                    new Button(UISubdApplicationCommands.SubDSelectAllCommand);

                Button SelectInvertButton =
                    new Button(UISubdApplicationCommands.SubDSelectInvertCommand);
                InitButton(SelectAllButton, UISubdApplicationCommands.SubDSelectAllCommand, buttonSize);
                buttonGroup1.Items.Add(SelectAllButton);
                InitButton(SelectInvertButton, UISubdApplicationCommands.SubDSelectInvertCommand, buttonSize);
                buttonGroup1.Items.Add(SelectInvertButton);

                // Second toolbar row: undo, redo, delete, remove and backup, added
                // unconditionally.
                ButtonGroup buttonGroup2 = new ButtonGroup();

                Button undoButton =
                    new Button(UISubDModelingCommands.GeomUndoCommand);

                Button redoButton =
                    new Button(UISubDModelingCommands.GeomRedoCommand);

                Button deleteButton =
                    new Button(UISubDModelingCommands.GeomDeleteCommand);

                Button removeButton =
                    new Button(UISubDModelingCommands.GeomRemoveCommand);

                Button backupButton =
                    new Button(UISubdApplicationCommands.BackupFileRibbonCmd);

                InitButton(undoButton, UISubDModelingCommands.GeomUndoCommand, buttonSize);
                buttonGroup2.Items.Add(undoButton);
                InitButton(redoButton, UISubDModelingCommands.GeomRedoCommand, buttonSize);
                buttonGroup2.Items.Add(redoButton);
                InitButton(deleteButton, UISubDModelingCommands.GeomDeleteCommand, buttonSize);
                buttonGroup2.Items.Add(deleteButton);
                InitButton(removeButton, UISubDModelingCommands.GeomRemoveCommand, buttonSize);
                buttonGroup2.Items.Add(removeButton);
                InitButton(backupButton, UISubdApplicationCommands.BackupFileRibbonCmd, buttonSize);
                buttonGroup2.Items.Add(backupButton);


                // Third toolbar row: display toggles for the control cage and the subdivision
                // surface, plus a level spinner.
                ButtonGroup buttonGroup3 = new ButtonGroup();

                Button controlCageButton =
                    new Button(UISubdApplicationCommands.DisplayControlRibbonCmd);

                Button subdivisionSurfaceButton =
                    new Button(UISubdApplicationCommands.DisplaySubdRibbonCmd);

                // Level spinner starts from the object's SubdivisionLevel and is then bound to
                // that property, so edits write back to the subd object and raise SourceUpdated
                // for the repaint handler.
                Int32EditBox subdLevelSpinner = new Int32EditBox();
                subdLevelSpinner.SpinnerVisibility = System.Windows.Visibility.Visible;
                subdLevelSpinner.Width = 30;
                subdLevelSpinner.Visibility = System.Windows.Visibility.Visible;
                subdLevelSpinner.InitialValue = (editObject as VPGASubDObject).SubdivisionLevel;
                subdLevelSpinner.Value = (editObject as VPGASubDObject).SubdivisionLevel;
                Binding indexBind = new Binding("SubdivisionLevel");
                indexBind.Source = editObject as VPGASubDObject;
                indexBind.NotifyOnSourceUpdated = true;
                // The handler is attached before the binding is set, so the first write back from
                // the binding already triggers a repaint.
                subdLevelSpinner.SourceUpdated += contextMenu_subdLevelSpinner_SourceUpdated;
                subdLevelSpinner.SetBinding(Int32EditBox.ValueProperty, indexBind);
                subdLevelSpinner.IsEnabled = true;

                InitButton(controlCageButton, UISubdApplicationCommands.DisplayControlRibbonCmd, buttonSize);
                InitButton(subdivisionSurfaceButton, UISubdApplicationCommands.DisplaySubdRibbonCmd, buttonSize);
                buttonGroup3.Items.Add(controlCageButton);
                buttonGroup3.Items.Add(subdivisionSurfaceButton);
                buttonGroup3.Items.Add(subdLevelSpinner);
                buttonGroup3.VariantSize = vsize;

                #region Create Context Menu
                // Splits the context buttons into groups of max items with a separator between
                // groups. Example: 10 buttons give group 0–7, a separator, then group 8–9 with no
                // trailing separator; exactly 8 give one group; 0 give none.
                int max = 8;
                int index = 0;
                while (index < contextButtons.Count)
                {
                    ButtonGroup group = new ButtonGroup();
                    int maxLoc = index;
                    for (; maxLoc < index + max && maxLoc < contextButtons.Count; maxLoc++)
                    {
                        group.Items.Add(contextButtons[maxLoc]);
                    }
                    contextMenu.Items.Add(group);
                    // maxLoc is where the inner loop stopped; a separator is added only when
                    // buttons remain after this group.
                    if (maxLoc < contextButtons.Count)
                    {
                        ActiproSoftware.Windows.Controls.Ribbon.Controls.Separator separator =
                                        new ActiproSoftware.Windows.Controls.Ribbon.Controls.Separator();
                        contextMenu.Items.Add(separator);
                    }
                    index += max;
                }

                // The stop button is placed last behind its own separator, and only when it can
                // execute.
                if (stopButton.Command.CanExecute(null))
                {
                    ActiproSoftware.Windows.Controls.Ribbon.Controls.Separator separator =
                        new ActiproSoftware.Windows.Controls.Ribbon.Controls.Separator();
                    contextMenu.Items.Add(separator);
                    contextMenu.Items.Add(stopButton);
                }


                // The toolbar holds a grid of three rows: selection modes in row 0, edit actions
                // in row 1 and display controls in row 2; rowDef3 is added before row 2 is
                // assigned, so every row exists at layout.
                Grid grid = new Grid();
                toolbar.Items.Add(grid);
                RowDefinition rowDef1 = new RowDefinition();
                RowDefinition rowDef2 = new RowDefinition();
                RowDefinition rowDef3 = new RowDefinition();
                grid.RowDefinitions.Add(rowDef1);
                grid.RowDefinitions.Add(rowDef2);
                Grid.SetRow(buttonGroup1, 0);
                grid.Children.Add(buttonGroup1);
                Grid.SetRow(buttonGroup2, 1);
                grid.Children.Add(buttonGroup2);
                grid.RowDefinitions.Add(rowDef3);
                Grid.SetRow(buttonGroup3, 2);
                grid.Children.Add(buttonGroup3);

                // StaysOpen true stops WPF from closing the menu automatically, and setting IsOpen
                // shows it immediately.
                contextMenu.MiniToolBar = toolbar;
                contextMenu.StaysOpen = true;
                GlobalUI.Docksite.ContextMenu = contextMenu;
                GlobalUI.Docksite.ContextMenu.IsOpen = true;
                #endregion
            }
            else if (editObject is VPGABrepObject)
            {
                // Brep variant: a mini toolbar with face and edge selection only, plus a context
                // menu holding the stop button.
                ActiproSoftware.Windows.Controls.Ribbon.Controls.MiniToolBar toolbar =
                   new ActiproSoftware.Windows.Controls.Ribbon.Controls.MiniToolBar();
                ActiproSoftware.Windows.Controls.Ribbon.Controls.ContextMenu contextMenu =
                    new ActiproSoftware.Windows.Controls.Ribbon.Controls.ContextMenu();


                #region Create MiniToolBar
                ButtonGroup buttonGroup1 = new ButtonGroup();

                Button faceSelectionButton =
                    new Button(UISubdApplicationCommands.FaceSelectionRibbonCmd);

                Button edgeSelectionButton =
                    new Button(UISubdApplicationCommands.EdgeSelectionRibbonCmd);

                ActiproSoftware.Windows.Controls.Ribbon.Controls.Button stopButton =
                    new ActiproSoftware.Windows.Controls.Ribbon.Controls.Button(
                        UISubDModelingCommands.EndEditingCommand);
                InitButton(stopButton, UISubDModelingCommands.EndEditingCommand,
                    VariantSize.Large);

                // These two buttons skip InitButton, so they get no command target, screen tips or
                // size change; only IsEnabled is set.
                faceSelectionButton.IsEnabled = true;
                edgeSelectionButton.IsEnabled = true;

                buttonGroup1.Items.Add(faceSelectionButton);
                buttonGroup1.Items.Add(edgeSelectionButton);

                // The stop button is added without a CanExecute check, unlike the subd variant.
                contextMenu.Items.Add(stopButton);
                toolbar.Items.Add(buttonGroup1);
                toolbar.VariantSize = VariantSize.Medium;
                

                contextMenu.MiniToolBar = toolbar;
                // The toolbar is shown at once at (x, y) relative to the dock site; the context
                // menu is only attached, not opened, and with StaysOpen false it closes
                // automatically once open.
                ActiproSoftware.Windows.Controls.Ribbon.UI.MiniToolBarService.Show(toolbar, GlobalUI.Docksite, new System.Windows.Point(x, y));
                contextMenu.StaysOpen = false;
                GlobalUI.Docksite.ContextMenu = contextMenu;    
                #endregion
            }
            else if (editObject is VPGASketchObject)
            {
                #region Sketch MiniToolBar
                // Sketch variant: same pattern as brep but the toolbar's button group stays empty,
                // so the menu only offers stop editing.
                ActiproSoftware.Windows.Controls.Ribbon.Controls.MiniToolBar toolbar =
                    new ActiproSoftware.Windows.Controls.Ribbon.Controls.MiniToolBar();
                ButtonGroup buttonGroup1 = new ButtonGroup();
                toolbar.Items.Add(buttonGroup1);


                ActiproSoftware.Windows.Controls.Ribbon.Controls.ContextMenu contextMenu =
                    new ActiproSoftware.Windows.Controls.Ribbon.Controls.ContextMenu();

                ActiproSoftware.Windows.Controls.Ribbon.Controls.Button stopButton =
                    new ActiproSoftware.Windows.Controls.Ribbon.Controls.Button(
                        UISubDModelingCommands.EndEditingCommand);
                InitButton(stopButton, UISubDModelingCommands.EndEditingCommand,
                    VariantSize.Large);

                contextMenu.Items.Add(stopButton);

                toolbar.VariantSize = VariantSize.Medium;
                contextMenu.MiniToolBar = toolbar;
                ActiproSoftware.Windows.Controls.Ribbon.UI.MiniToolBarService.Show(toolbar,
                    GlobalUI.Docksite, new System.Windows.Point(x, y));
                contextMenu.StaysOpen = false;
                GlobalUI.Docksite.ContextMenu = contextMenu;
                #endregion
            }
        }

        public override void FocusKeyboardOnRibbonWindow()
        {
        }

        /// <summary>
        /// Creates the SlimDX rendering control sharing the global Direct3D device and present
        /// parameters, so Global.Device and Global.PresentParams must be set first; the control is
        /// not placed anywhere until SetGraphicsWindow is called.
        /// </summary>
        public override object MakeGraphicsWindow()
        {
            SlimDX.Wpf.SlimDXControl win = new SlimDX.Wpf.SlimDXControl();
            win.Device = Global.Device;
            win.PresentParameters = Global.PresentParams;
            win.RenderEngine = new MyRenderEngine();
            // Viewport input handling is attached before the control is returned, and keyboard
            // focus goes to it so key commands reach the viewport.
            ViewportInput.Attach(win);
            Keyboard.Focus(win);
            return win;
        }

        /// <summary>
        /// Puts the control into the dock site's workspace; non-SlimDX objects, or a missing dock
        /// site or workspace, are ignored without any error.
        /// </summary>
        public override void SetGraphicsWindow(object window)
        {
            SlimDX.Wpf.SlimDXControl win = window as SlimDX.Wpf.SlimDXControl;
            if (win != null && GlobalUI.Docksite!=null &&
                    GlobalUI.Docksite.Workspace!=null)
                GlobalUI.Docksite.Workspace.Content = win;                
        }

        /// <summary>
        /// Empties the workspace when given any SlimDX control, without checking that it is the
        /// control currently shown.
        /// </summary>
        public override void DeleteGraphicsWindow(object window)
        {
            SlimDX.Wpf.SlimDXControl win = window as SlimDX.Wpf.SlimDXControl;
            if (win != null)
                GlobalUI.Docksite.Workspace.Content = null;
        }

        /// <summary>
        /// Returns whatever the workspace holds; CaptureMouse and ReleaseMouse depend on it being
        /// the rendering control placed by SetGraphicsWindow.
        /// </summary>
        public override object GetGraphicsWindow()
        {
            return GlobalUI.Docksite.Workspace.Content;
        }

        /// <summary>
        /// Asks a SlimDX control to reset its device; null and other types are ignored.
        /// </summary>
        public override void ResetDevice(object control)
        {
            if (control != null)
            {
                SlimDX.Wpf.SlimDXControl win = control as SlimDX.Wpf.SlimDXControl;
                if (win != null)
                {
                    win.ResetDevice();
                }
            }
        }


        /// <summary>
        /// Returns the control's d3dImage field, or null when given null or anything other than a
        /// SlimDX control.
        /// </summary>
        public override object GetD3DImage(object control)
        {
            if (control != null)
            {
                SlimDX.Wpf.SlimDXControl win = control as SlimDX.Wpf.SlimDXControl;
                if (win != null)
                {
                    return win.d3dImage;
                }
            }
            return null;
        }

        /// <summary>
        /// Full repaint only while WindowRepaintEnabled is true: views are redrawn first, then the
        /// ribbon window is activated, invalidated, laid out synchronously by UpdateLayout and
        /// refreshed.
        /// </summary>
        public override void RepaintMainWindow()
        {
            if (base.WindowRepaintEnabled)
            {
                Global.RepaintAllViews();
                GlobalUI.RibbonWindowArtToPart.Activate();
                GlobalUI.RibbonWindowArtToPart.InvalidateVisual();
                GlobalUI.RibbonWindowArtToPart.UpdateLayout();
                GlobalUI.RibbonWindowArtToPart.Refresh();
            }
        }

        /// <summary>
        /// Error display is delegated to GlobalUI.DisplayError.
        /// </summary>
        public override void DisplayError(string aStartText)
        {
            GlobalUI.DisplayError(aStartText);
        }

        /// <summary>
        /// Outputs are set before any test, so they are defined on every return path; false is
        /// returned when the object is not a subd or is not showing its control mesh.
        /// </summary>
        public override bool GetSubDSelectionCenter(object graphicObject, out IwVector3d center,
                                                            out int dimension, out IwVector3d dimensionVector)
        {
            VPGASubDObject subd = graphicObject as VPGASubDObject;
            center = new IwVector3d();
            dimension = 0;
            dimensionVector = new IwVector3d(0, 0, 0);
            if (subd == null || subd.DisplayMode != DisplayMode.ControlMesh)
                return false;
            // Direct cast: a CurrentSelection that is not an AbstractTopologySelection throws
            // InvalidCastException; the selected vertices are mapped to positions by UniqueId.
            IwTArray<IwPolyVertex> vertexSelection = ((AbstractTopologySelection)(subd.SubDExec.CurrentSelection)).GetPolyVertices();
            IwTArray<IwVector3d> vertices = new IwTArray<IwVector3d>();
            foreach (IwPolyVertex vertex in vertexSelection)
            {
                vertices.Add(subd.GetSubDVertexPoint(vertex.UniqueId));
            }

            // Only a single selected vertex sets the center; example: one vertex at (1,2,3) gives
            // center (1,2,3), dimension 0. With zero or several vertices true is still returned,
            // with center left default and dimension 0.
            if (vertices.GetSize() == 1)
            {
                dimension = 0;
                dimensionVector = new IwVector3d(0, 0, 0);
                center = vertices[0];
            }
            return true;
        }

        /// <summary>
        /// Context units equal internal units here, so both conversions return their input
        /// unchanged; 2.5 stays 2.5.
        /// </summary>
        public override double ConvertToContextUnits(double value)
        {
            return value;
        }

        public override double ConvertFromContextUnits(double value)
        {
            return value;
        }

        /// <summary>
        /// Reports inches with 15 significant figures, matching the identity conversions above.
        /// </summary>
        public override void GetContextUnits(out IwUnits units, out int sigFigs)
        {
            units = IwUnits.Units_inch;
            sigFigs = 15;
        }

        /// <summary>
        /// Maps a command or selection mode to its edit-panel group; every group is a single static
        /// instance created when UIGroups is first used and shared across calls.
        /// </summary>
        static class UIGroups
        {

            /// <summary>
            /// Shared instances: assigning DataContext to one rebinds every place it is shown, so a
            /// group always reflects the most recent object passed in.
            /// </summary>
            static WpfGroup subDselectionGroup =
                   new WpfSubDSelectionGroup();
            static WpfGroup meshSelectionGroup =
                   new WpfMeshSelectionGroup();
            static WpfGroup extrudeGroup =
                   new WpfExtrudeGroup();
            static WpfGroup edgeExtrudeGroup =
                   new WpfEdgeExtrudeGroup();
            static WpfGroup bevelGroup =
                   new WpfBevelGroup();
            static WpfGroup insetGroup =
                   new WpfInsetGroup();
            static WpfGroup bridgeGroup =
                   new WpfBridgeGroup();
            static WpfGroup clusterFacesGroup =
                   new WpfClusterFacesGroup();
            static WpfGroup extendGroup =
                   new WpfExtendGroup();
            static WpfGroup insertEdgesGroup =
                   new WpfInsertEdgesGroup();
            static WpfGroup faceHingeGroup =
                   new WpfFaceHingeGroup();
            static WpfGroup thickenGroup =
                   new WpfThickenGroup();
            static WpfGroup insertLoopsGroup =
                   new WpfInsertLoopsGroup();
            static WpfGroup bendGroup =
                   new WpfBendGroup();
            static WpfGroup symmetryGroup =
                    new WpfSymmetryGroup();
            static WpfGroup sketchExtrudeGroup =
                   new WpfSketchExtrudeGroup();
            static WpfGroup wrapAroundGroup =
                   new WpfWrapAroundGroup();
            static WpfGroup smoothGroup =
                   new WpfSmoothGroup();
            static WpfGroup sketchGroup =
                   new WpfSketchingGroup();
            static WpfGroup createBoxGroup =
                   new WpfCreateBoxGroup();
            static WpfGroup editCircleConstraintGroup =
                   new WpfEditCircleConstraintGroup();
            static WpfGroup editConeConstraintGroup =
                   new WpfEditConeConstraintGroup();
            static WpfGroup interpolateMeshGroup =
                   new WpfInterpolateMeshGroup();
            static WpfGroup tangencyOverrideGroup =
                   new WpfTangencyOverrideGroup();

            /// <summary>
            /// Matching uses exact runtime type equality, so a subclass of a listed command does
            /// not match and falls through to the default handling.
            /// </summary>
            public static WpfGroup GetUIGroup(object obj)
            {
                WpfGroup ret = null;

                if (obj != null)
                {
                    Type objType = obj.GetType();                    
                    // Face and vertex extrude share one group; edge extrude has its own.
                    if (objType == typeof(FaceExtrudeCmd) ||
                        objType == typeof(VertexExtrudeCmd))
                    {
                        ret = extrudeGroup;
                    }
                    else if (objType == typeof(EdgeExtrudeCmd))
                    {
                        ret = edgeExtrudeGroup;
                    }
                    else if (objType == typeof(FaceBevelCmd))
                    {
                        ret = bevelGroup;
                    }
                    else if (objType == typeof(FaceInsetCmd))
                    {
                        ret = insetGroup;
                    }
                    else if (objType == typeof(TopoBridgeCmd))
                    {
                        ret = bridgeGroup;
                    }
                    else if (objType == typeof(TopoExtendCmd))
                    {
                        ret = extendGroup;
                    }
                    else if (objType == typeof(CreatePolyEdgeCmd))
                    {
                        ret = insertEdgesGroup;
                    }
                    else if (objType == typeof(FaceHingeCmd))
                    {
                        ret = faceHingeGroup;
                    }
                    else if (objType == typeof(WrapAroundCmd))
                    {
                        ret = wrapAroundGroup;
                    }
                    else if (objType == typeof(FaceThickenCmd))
                    {
                        ret = thickenGroup;
                    }
                    else if (objType == typeof(InsertLoopsCmd))
                    {
                        ret = insertLoopsGroup;
                    }
                    else if (objType == typeof(BendSelectedCmd))
                    {
                        ret = bendGroup;
                    }
                    else if (objType == typeof(TwistSelectedCmd))
                    {
                    }
                    else if (objType == typeof(TopoSymmetryCmd))
                    {
                        ret = symmetryGroup;
                    }
                    else if (objType == typeof(CreateBoxCmd))
                    {
                        ret = createBoxGroup;
                    }
                    else if (objType == typeof(ExtrudeSketchCmd))
                    {
                        ret = sketchExtrudeGroup;
                    }
                    else if (objType == typeof(FaceSmoothCmd))
                    {
                        ret = smoothGroup;
                    }
                    else if (objType == typeof(CreateSketchEdgeCmd))
                    {
                        ret = sketchGroup;
                    }
                    else if (objType == typeof(EditCircleConstraintCommand))
                    {
                        ret = editCircleConstraintGroup;
                    }
                    else if (objType == typeof(EditConeConstraintCmd))
                    {
                        ret = editConeConstraintGroup;
                    }
                    else if (objType == typeof(ClusterFacesCmd))
                    {
                        ret = clusterFacesGroup;
                    }
                    else if (objType == typeof(TopoAcceptInterpolationMeshMode))
                    {
                        ret = interpolateMeshGroup;
                    }
                    else if (objType == typeof(OverrideTangencyCmd))
                    {
                        ret = tangencyOverrideGroup;
                    }
                }

                // default cases
                if (ret == null)
                {
                    // Default for unmapped or null objects: a selection mode picks the mesh group
                    // when it has a mesh object and the subd group otherwise; anything else,
                    // including null, returns null.
                    SelectionCommandMode selectionMode = obj as SelectionCommandMode;
                    if (selectionMode != null)
                    {
                        if (selectionMode.MeshObject != null)
                            ret = meshSelectionGroup;
                        else
                            ret = subDselectionGroup;
                        // The selection groups bind to Global.GetSelectionCmdMode() rather than to
                        // obj, so they follow the global selection mode even if a different
                        // instance was passed.
                        ret.DataContext = Global.GetSelectionCmdMode();
                    }
                }
                else
                    ret.DataContext = obj;

                // Mapped groups come back with DataContext set to obj; callers must handle a null
                // result.
                return ret;
            }
        }
    }
}
