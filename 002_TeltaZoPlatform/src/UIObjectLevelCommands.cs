using System.Windows.Input;
using ActiproSoftware.Windows.Controls.Ribbon.Input;
using TeltaZo.IwGeometry;
using TeltaZo.Poly;
using TeltaZo.Power.Platform.Resources.Strings;
using Ribbon = ActiproSoftware.Windows.Controls.Ribbon.Ribbon;

namespace TeltaZo.Platform
{
    /// <summary>
    /// Commands on whole objects (the object tab and the object context menu): edit, delete, hide,
    /// unhide, transparency, clone and animation. Each RibbonCommand is created on first access
    /// and shared by the binding and the buttons.
    /// </summary>
    public class UIObjectLevelCommands
    {
        private static RibbonCommand deleteSelectedObjectsRibbonCmd;
        private static RibbonCommand editSelectedObjectRibbonCmd;
        private static RibbonCommand hideSelectedObjectsRibbonCmd;
        private static RibbonCommand hideUnselectedObjectsRibbonCmd;
        private static RibbonCommand unhideAllObjectsRibbonCmd;
        private static RibbonCommand transparencyToggleRibbonCmd;
        private static RibbonCommand cloneObjectsRibbonCmd;
        private static RibbonCommand animateObjectsRibbonCmd;
        private static RibbonCommand voiceInputToggleRibbonCmd;

        /// <summary>
        /// Binds the commands. Voice input stays unbound, so its button stays disabled.
        /// </summary>
        public static void InitializeCommands(CommandBindingCollection commandBindings)
        {
            commandBindings.Add(new CommandBinding(DeleteSelectedObjectsRibbonCmd, DeleteSelectedObjects, CanExecuteSelectedObjectsCmd));
            commandBindings.Add(new CommandBinding(EditSelectedObjectRibbonCmd, EditSelectedObject, CanExecuteEditSelectedObjectCmd));
            commandBindings.Add(new CommandBinding(HideSelectedObjectsRibbonCmd, HideSelectedObjects, CanExecuteSelectedObjectsCmd));
            commandBindings.Add(new CommandBinding(HideUnselectedObjectsRibbonCmd, HideUnselectedObjects, CanExecuteHideUnselectedObjectsCmd));
            commandBindings.Add(new CommandBinding(UnhideAllObjectsRibbonCmd, UnhideAllObjects, CanExecuteUnhideAllObjectsCmd));
            commandBindings.Add(new CommandBinding(TransparencyToggleRibbonCmd, TransparencyToggle, CanExecuteTransparencyToggleCmd));
            commandBindings.Add(new CommandBinding(CloneObjectsRibbonCmd, CloneObjects, CanExecuteCloneObjectsCmd));
            commandBindings.Add(new CommandBinding(AnimateObjectsRibbonCmd, AnimateObjects, CanExecuteAnimateObjectsCmd));
        }

        #region Properties

        /// <summary>
        /// Its Name is the one the Delete key asks the UI for (AbstractTopLevelCommandMode), when
        /// no sub-object delete can run.
        /// </summary>
        public static RibbonCommand DeleteSelectedObjectsRibbonCmd { get { return UIPrimitiveCommands.Create(ref deleteSelectedObjectsRibbonCmd, "DeleteSelectedObjectsCommand", CommandLabels.Delete, "delete_24.png"); } }
        public static RibbonCommand EditSelectedObjectRibbonCmd { get { return UIPrimitiveCommands.Create(ref editSelectedObjectRibbonCmd, "EditSelectedObjectCommand", "Edit", "Edit_Selection_24.png"); } }
        public static RibbonCommand HideSelectedObjectsRibbonCmd { get { return UIPrimitiveCommands.Create(ref hideSelectedObjectsRibbonCmd, "HideSelectedObjectsCommand", CommandLabels.Hide, "hide_selected_24.png"); } }
        public static RibbonCommand HideUnselectedObjectsRibbonCmd { get { return UIPrimitiveCommands.Create(ref hideUnselectedObjectsRibbonCmd, "HideUnselectedObjectsCommand", "Hide Unselected", "hide_selected_24.png"); } }
        public static RibbonCommand UnhideAllObjectsRibbonCmd { get { return UIPrimitiveCommands.Create(ref unhideAllObjectsRibbonCmd, "UnhideAllObjectsCommand", CommandLabels.Unhide, "unhide_all_24.png"); } }
        public static RibbonCommand TransparencyToggleRibbonCmd { get { return UIPrimitiveCommands.Create(ref transparencyToggleRibbonCmd, "TransparencyToggleCommand", "Transparency", "face_visibility_24.png"); } }
        public static RibbonCommand CloneObjectsRibbonCmd { get { return UIPrimitiveCommands.Create(ref cloneObjectsRibbonCmd, "CloneObjectsCommand", "Clone", null); } }
        public static RibbonCommand AnimateObjectsRibbonCmd { get { return UIPrimitiveCommands.Create(ref animateObjectsRibbonCmd, "AnimateObjectsCommand", "Animate", null); } }
        public static RibbonCommand VoiceInputToggleRibbonCmd { get { return UIPrimitiveCommands.Create(ref voiceInputToggleRibbonCmd, "VoiceInputToggleCommand", "Voice Input", null); } }

        #endregion

        #region CanExecute

        /// <summary>
        /// The selected objects; null or empty when there are none.
        /// </summary>
        private static IwTArray<GraphicNode> SelectedNodes
        {
            get { return Global.OpenContext == null ? null : Global.OpenContext.ObjectExec.GetSelectedGraphicNodes(); }
        }

        private static void CanExecuteSelectedObjectsCmd(object sender, CanExecuteRoutedEventArgs e)
        {
            IwTArray<GraphicNode> nodes = SelectedNodes;
            e.CanExecute = nodes != null && nodes.Size > 0;
            e.Handled = e.CanExecute;
        }

        /// <summary>
        /// Exactly one object is selected and none is being edited.
        /// </summary>
        private static void CanExecuteEditSelectedObjectCmd(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Global.OpenContext != null && Global.GetEditObject() == null &&
                Global.OpenContext.ObjectExec.GetSingleSelectedObject<GraphicObject>() != null;
            e.Handled = e.CanExecute;
        }

        private static void CanExecuteHideUnselectedObjectsCmd(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = false;
            if (Global.OpenContext != null)
            {
                foreach (GraphicObject graphicObject in Global.OpenContext.GraphicObjContainer.GetAllObjects())
                {
                    if (graphicObject.IsVisible && !Global.OpenContext.ObjectExec.IsSelected(graphicObject))
                    {
                        e.CanExecute = true;
                        break;
                    }
                }
            }
            e.Handled = e.CanExecute;
        }

        private static void CanExecuteUnhideAllObjectsCmd(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = false;
            if (Global.OpenContext != null)
            {
                foreach (GraphicObject graphicObject in Global.OpenContext.GraphicObjContainer.GetAllObjects())
                {
                    if (!graphicObject.IsVisible)
                    {
                        e.CanExecute = true;
                        break;
                    }
                }
            }
            e.Handled = e.CanExecute;
        }

        /// <summary>
        /// The selected objects, or the object being edited (GraphicObjectSelection).
        /// </summary>
        private static void CanExecuteTransparencyToggleCmd(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Global.OpenContext != null && new GraphicObjectSelection().Size > 0;
            e.Handled = e.CanExecute;
        }

        /// <summary>
        /// At least one SubD object is selected and none is being edited.
        /// </summary>
        private static void CanExecuteCloneObjectsCmd(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Global.OpenContext != null && Global.GetEditObject() == null &&
                Global.OpenContext.ObjectExec.GetSingleTypeSelection<VPGASubDObject>(true).Size > 0;
            e.Handled = e.CanExecute;
        }

        /// <summary>
        /// No object is being edited and the animation mode is not already running.
        /// </summary>
        private static void CanExecuteAnimateObjectsCmd(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Global.OpenContext != null && Global.GetEditObject() == null &&
                !(Global.CommandModeController.CurrentCommandMode is AnimateObjectsCommandMode);
            e.Handled = e.CanExecute;
        }

        #endregion

        #region Handlers

        /// <summary>
        /// Clears the selection, then disposes each selected object, which takes it out of the
        /// scene.
        /// </summary>
        private static void DeleteSelectedObjects(object sender, ExecutedRoutedEventArgs e)
        {
            IwTArray<GraphicNode> nodes = SelectedNodes;
            if (nodes == null)
                return;

            Global.OpenContext.ObjectExec.ClearSelection();
            foreach (GraphicNode node in nodes)
            {
                node.Dispose();
            }
            GlobalFramework.UICallback.ResetObjectViewer();
            Global.RepaintAllViews();
        }

        private static void EditSelectedObject(object sender, ExecutedRoutedEventArgs e)
        {
            GraphicObject graphicObject = Global.OpenContext.ObjectExec.GetSingleSelectedObject<GraphicObject>();
            if (graphicObject != null)
                graphicObject.Edit();
        }

        private static void HideSelectedObjects(object sender, ExecutedRoutedEventArgs e)
        {
            Global.OpenContext.ObjectExec.HideSelection();
            Global.RepaintAllViews();
        }

        /// <summary>
        /// Hides every object that is not selected, as HideSelection hides the selected ones.
        /// </summary>
        private static void HideUnselectedObjects(object sender, ExecutedRoutedEventArgs e)
        {
            foreach (GraphicObject graphicObject in Global.OpenContext.GraphicObjContainer.GetAllObjects())
            {
                if (!Global.OpenContext.ObjectExec.IsSelected(graphicObject))
                    graphicObject.IsVisible = false;
            }
            Global.RepaintAllViews();
        }

        private static void UnhideAllObjects(object sender, ExecutedRoutedEventArgs e)
        {
            Global.OpenContext.ObjectExec.UnhideAll();
            Global.RepaintAllViews();
        }

        /// <summary>
        /// Makes the objects half transparent when all are opaque (transparency 1.0, the default),
        /// and opaque again otherwise. The selection repaints the views itself.
        /// </summary>
        private static void TransparencyToggle(object sender, ExecutedRoutedEventArgs e)
        {
            GraphicObjectSelection selObjects = new GraphicObjectSelection();
            selObjects.Transparency = selObjects.Transparency == 1.0 ? 0.5 : 1.0;
        }

        /// <summary>
        /// Adds a copy of each selected SubD object (control mesh, display settings and placement),
        /// as ClearHistory copies one, and selects the copies.
        /// </summary>
        private static void CloneObjects(object sender, ExecutedRoutedEventArgs e)
        {
            IwTArray<VPGASubDObject> sources = Global.OpenContext.ObjectExec.GetSingleTypeSelection<VPGASubDObject>(true);
            Global.OpenContext.ObjectExec.ClearSelection();
            foreach (VPGASubDObject source in sources)
            {
                IwPolyBrep controlMesh = new IwPolyBrep(source.SubDExec.ControlMesh, true, false);
                VPGASubDObject copy = Global.OpenContext.AddSubDObjectFromPolyBrep(controlMesh, false, false, source);
                if (copy == null)
                    continue;

                copy.NodePlacement = source.NodePlacement;
                copy.UpdateGraphicCache();
                Global.OpenContext.ObjectExec.Select(copy, SelectAction.AddToSelectionList);
            }
            Global.RepaintAllViews();
        }

        private static void AnimateObjects(object sender, ExecutedRoutedEventArgs e)
        {
            Global.CommandModeController.PushCommandMode(new AnimateObjectsCommandMode());
        }

        #endregion
    }
}
