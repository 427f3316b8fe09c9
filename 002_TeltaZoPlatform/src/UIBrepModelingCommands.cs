using System.Windows.Input;
using ActiproSoftware.Windows.Controls.Ribbon.Input;
using TeltaZo.IwGeometry;
using TeltaZo.Power.Platform.Resources.Strings;
using TeltaZo.SubdivisionLibrary;

namespace TeltaZo.Platform
{
    /// <summary>
    /// Commands of the NURBS modeling tab, for the B-rep object being edited. Every query reads the
    /// current edit object again.
    /// </summary>
    public class UIBrepModelingCommands
    {
        private static RibbonCommand brepSaveCommand;

        private static VPGABrepObject BrepObject { get { return Global.GetEditObject() as VPGABrepObject; } }
        private static BrepExecutive BrepExecutive { get { return BrepObject == null ? null : BrepObject.BrepExec; } }

        public static void InitializeComponent(CommandBindingCollection commandBindings)
        {
            commandBindings.Add(new CommandBinding(BrepSaveCommand, BrepSave, CanExecuteBrepCommand));
        }

        public static void CanExecuteBrepCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            // Every early return leaves the command disabled and lets other handlers answer.
            e.Handled = false;
            e.CanExecute = false;

            if (BrepObject == null || BrepObject.Brep == null)
                return;

            e.Handled = true;
            e.CanExecute = true;
        }

        public static void CanExecuteBrepFaceCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = false;
            e.CanExecute = false;

            if (BrepExecutive == null || !BrepExecutive.HasAnySelection)
                return;

            // A selection of another kind casts to null and leaves the command disabled.
            FaceSelection faceSelection = BrepExecutive.CurrentSelection as FaceSelection;
            if (faceSelection != null && faceSelection.GetSelectionCount() > 0)
            {
                e.Handled = true;
                e.CanExecute = true;
            }
        }

        public static void CanExecuteBrepEdgeCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = false;
            e.CanExecute = false;

            if (BrepExecutive == null || !BrepExecutive.HasAnySelection)
                return;

            EdgeSelection edgeSelection = BrepExecutive.CurrentSelection as EdgeSelection;
            if (edgeSelection != null && edgeSelection.GetSelectionCount() > 0)
            {
                e.Handled = true;
                e.CanExecute = true;
            }
        }

        public static void CanExecuteBrepVertexCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = false;
            e.CanExecute = false;

            if (BrepExecutive == null || !BrepExecutive.HasAnySelection)
                return;

            VertexSelection vertexSelection = BrepExecutive.CurrentSelection as VertexSelection;
            if (vertexSelection != null && vertexSelection.GetSelectionCount() > 0)
            {
                e.Handled = true;
                e.CanExecute = true;
            }
        }

        /// <summary>
        /// Gets a command that writes the edited B-rep to an IwBrep part file.
        /// </summary>
        public static RibbonCommand BrepSaveCommand
        {
            get
            {
                // Created once, so the binding and the ribbon button share the same instance.
                if (brepSaveCommand == null)
                    brepSaveCommand = new RibbonCommand("BrepSaveCommand", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon),
                                                        CommandLabels.SaveFile,
                                                        "/Platform;component/Resources/Save32.png",
                                                        "/Platform;component/Resources/Save16.png", "Save the edited Brep to a part file");
                return brepSaveCommand;
            }
        }

        /// <summary>
        /// Asks for a file name and writes the edited B-rep there as an ASCII part file, the format
        /// the export command uses for all B-reps.
        /// </summary>
        public static void BrepSave(object sender, ExecutedRoutedEventArgs e)
        {
            if (BrepObject == null || BrepObject.Brep == null)
                return;

            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            saveFileDialog.AddExtension = true;
            saveFileDialog.ValidateNames = true;
            saveFileDialog.OverwritePrompt = true;
            saveFileDialog.DefaultExt = "*.IwProdASCII";
            saveFileDialog.Filter = "IwBrep PART files (*.IwProdASCII)|*.IwProdASCII|All Files|*.*";
            if (!saveFileDialog.ShowDialog().GetValueOrDefault())
                return;

            IwTArray<IwBrep> breps = new IwTArray<IwBrep>();
            breps.Add(BrepObject.Brep);
            IwBrepData.WritePartToFile(saveFileDialog.FileName, new IwTArray<IwCurve>(), new IwTArray<IwSurface>(),
                new IwTArray<int>(), new IwTArray<IwAssemblyInstance>(), breps, IwUnits.Units_IN, IwFileType.ASCII, 0, 42);
        }
    }
}
