/*
 * Provides the ribbon command that starts filleting sketch vertices, together with handlers that
 * decide when sketch commands are enabled. SketchObject and SketchExecutive are looked up afresh
 * from the global edit object on every access, so they always reflect the current editing state.
 * InitializeComponent must be given a command binding collection before the fillet button can
 * enable. When run, the command pushes a fillet mode onto the sketch's command mode stack.
 */
using TeltaZo.SubdivisionLibrary;
using System.Windows;
using System.Windows.Input;
using ActiproSoftware.Windows.Controls.Ribbon.Input;
using ActiproSoftware.Windows.Controls.Ribbon;

namespace TeltaZo.Platform
{
    class UISketchingCommands
    {
        /// <summary>
        /// Created on the first read of SketchFilletCommand and shared by every later caller.
        /// </summary>
        private static RibbonCommand sketchFilletCommand = null;

        /// <summary>
        /// Null whenever the current edit object is not a sketch.
        /// </summary>
        public static VPGASketchObject    SketchObject    { get { return Global.GetEditObject() as VPGASketchObject;  } }
        /// <summary>
        /// Null when there is no sketch or its executive is of another type.
        /// </summary>
        private static SketchExecutive    SketchExecutive { get { return SketchObject == null ? null : SketchObject.AbsExecutive as SketchExecutive; } }
        /// <summary>
        /// Fillet is bound to the vertex check, so it enables only while sketch vertices are
        /// selected.
        /// </summary>
        public static void InitializeComponent(CommandBindingCollection commandBindings)
        {
            commandBindings.Add(new CommandBinding(UISketchingCommands.SketchFilletCommand,  UISketchingCommands.SketchFillet,  UISketchingCommands.CanExecuteSketchVertexCommand));
        }

        /// <summary>
        /// Enables the command whenever a sketch is being edited, whatever is selected.
        /// </summary>
        public static void CanExecuteSketchCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            // Disabled and unhandled are set first so every early return leaves the query free to
            // route onward.
            e.Handled    = false;
            e.CanExecute = false;

            if (SketchObject == null)
                return;

            e.Handled    = true;
            e.CanExecute = true;
        }

  
        public static void CanExecuteSketchEdgeCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled    = false;
            e.CanExecute = false;

            // A vertex selection, or an empty edge selection, leaves the command disabled.
            if (SketchObject == null || SketchExecutive == null || !SketchExecutive.HasAnySelection)
                return;

            SketchEdgeSelection edgeSelection = SketchExecutive.CurrentSelection as SketchEdgeSelection;
            if (edgeSelection != null && edgeSelection.GetSelectionCount() > 0)
            {
                e.Handled    = true;
                e.CanExecute = true;
            }
        }

        /// <summary>
        /// The check used by fillet: it needs a current selection of type SketchVertexSelection
        /// with at least one vertex.
        /// </summary>
        public static void CanExecuteSketchVertexCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled    = false;
            e.CanExecute = false;

            if (SketchObject == null || SketchExecutive == null || !SketchExecutive.HasAnySelection)
                return;

            SketchVertexSelection vertSelection = SketchExecutive.CurrentSelection as SketchVertexSelection;
            if (vertSelection != null && vertSelection.GetSelectionCount() > 0)
            {
                e.Handled    = true;
                e.CanExecute = true;
            }
        }

        /// <summary>
        /// Gets a command that starts filleting the selected sketch vertices.
        /// </summary>
        public static RibbonCommand SketchFilletCommand
        {
            get
            {
                if (sketchFilletCommand == null)
                    sketchFilletCommand = new RibbonCommand("SketchFilletCommand", typeof(Ribbon), "Sketch Fillet", 
                                                            "/Platform;component/Resources/bevel_24.png",
                                                            "/Platform;component/Resources/bevel_24.png", "");
                return sketchFilletCommand;
            }
        }

        public static void SketchFillet(object sender, ExecutedRoutedEventArgs e)
        {
            if (SketchObject == null)
                return;

            // Control passes to the fillet mode, which then handles input for the sketch.
            SketchObject.CommandModeManager.PushCommandMode<SketchCommandModes.VPGASketchFilletCmdMode>();
        }
    }
}
