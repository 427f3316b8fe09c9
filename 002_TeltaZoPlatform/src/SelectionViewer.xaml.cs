/*
 * Shows the current selection in a docking tool window, in one of two forms: a stack of expanders
 * with one per selected graphic object, or a single expander listing the selected faces, edges or
 * vertices of the object being edited. Sub-object lists are built lazily in batches. Expanding the
 * top-level expander runs a Populate handler that loads a first batch sized from the viewport, and
 * later ScrollChanged events call the same Load methods to append more. m_startLoad, m_numLoaded
 * and the loading and loaded flags are shared between these steps. Faces expand into their edges,
 * and edges into their start and end vertices, on demand. Editing a vertex coordinate box
 * translates that vertex through a transform command, and hovering or focusing highlights the
 * matching element in the views.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TeltaZo.IwGeometry;
using TeltaZo.Power;
using TeltaZo.Poly;
using SlimDX;
using TeltaZo.SubdivisionLibrary;

namespace TeltaZo.Platform
{
    /// <summary>
    /// Interaction logic for SelectionViewer.xaml
    /// </summary>
    public partial class SelectionViewer : ActiproSoftware.Windows.Controls.Docking.ToolWindow
    {
        /// <summary>
        /// When true, the top-level sub-object expander opens whatever the selection size, and
        /// every face and edge expander opens as soon as it is created.
        /// </summary>
        public bool AlwaysExpand { get; set; }
        /// <summary>
        /// Mirrors the "Automatically Show Vertices of Edges" checkbox. Edge expanders created
        /// while it is true open at once, which loads their start and end vertices.
        /// </summary>
        public bool AlwaysExpandVertices { get; set; }

        /// <summary>
        /// Holds one auto-height row per selected object, each with one AnimatedExpander.
        /// LoadObjectSelection compares its child count with m_selectedObjects.Size to tell whether
        /// the grid still matches the object list.
        /// </summary>
        Grid m_objectLevelGrid = new Grid();
        /// <summary>
        /// The switch handlers pass these arrays to LoadSubObjectSelection when the current object
        /// is not a VPGASubDObject.
        /// </summary>
        IwTArray<IwPolyEdge> m_objLevelEdges = new IwTArray<IwPolyEdge>();
        IwTArray<IwPolyVertex> m_objLevelVerts = new IwTArray<IwPolyVertex>();
        IwTArray<IwEdge> m_objLevelEdgesBrep = new IwTArray<IwEdge>();
        IwTArray<IwVertex> m_objLevelVertsBrep = new IwTArray<IwVertex>();

        /// <summary>
        /// Index into m_selectedObjects of the object whose InfoGrid and ScrollViewer the loaders
        /// and hover handlers use. It is -1 right after an object-level reset, so any handler that
        /// indexes with it needs an object to have been added first.
        /// </summary>
        int m_currentlySelectedIndex;
        IwTArray<SelectedObject> m_selectedObjects;

        /// <summary>
        /// The poly selections below drive the batched loaders and the vertex editing. The Brep
        /// arrays in the lines after them are only counted for the header.
        /// </summary>
        IwTArray<IwPolyFace> m_selPolyFaces;
        IwTArray<IwPolyEdge> m_selPolyEdges;
        IwTArray<IwPolyVertex> m_selPolyVertices;
        /// <summary>
        /// The vertices that a focused coordinate box's grid row indexes into. Set by
        /// DetermineActiveVertices to either the whole selected vertex list or the two end vertices
        /// of one edge.
        /// </summary>
        IwTArray<IwPolyVertex> m_activelyEditingVerts;
        IwTArray<IwFace> m_selFaces;
        IwTArray<IwEdge> m_selEdges;
        IwTArray<IwVertex> m_selVerts;

        /// <summary>
        /// Tells LoadScrollViewer which list to extend when the view scrolls. Only one list is
        /// extended at a time.
        /// </summary>
        SubObjectType m_loadingType = SubObjectType.OBJECT_LEVEL;

        /// <summary>
        /// Pixel height of each vertex row.
        /// </summary>
        int m_rowHeight = 25;
        /// <summary>
        /// Estimated pixel width of one digit, used to size coordinate columns and the label
        /// column.
        /// </summary>
        int m_digitSpacing = 10;
        /// <summary>
        /// The top-level list opens by itself only when fewer than this many sub-objects are
        /// selected. For example, 4 faces open it and 5 do not.
        /// </summary>
        int m_expandTopLevel = 5;
        /// <summary>
        /// A single face or edge expander opens by itself only when fewer than this many are
        /// selected, which with 2 means exactly one.
        /// </summary>
        int m_expandMidLevel = 2;

        /// <summary>
        /// Becomes true after a Populate handler has built the first batch. Until then
        /// LoadScrollViewer ignores scroll events.
        /// </summary>
        bool m_initializedLoad = false;
        /// <summary>
        /// Each loading flag is true while its batch is being built and blocks the Populate handler
        /// from running again in the middle of it. Each loaded flag marks a list whose last item
        /// has been added, so re-expanding or scrolling adds nothing.
        /// </summary>
        bool m_loadingFaces = false;
        bool m_loadedFaces = false;
        bool m_loadingEdges = false;
        bool m_loadedEdges = false;
        bool m_loadingVerts = false;
        bool m_loadedVerts = false;
        /// <summary>
        /// While true, the next call to DetermineLoadPerScroll sizes the batch from the viewport
        /// height instead of using the fixed later batch size.
        /// </summary>
        bool m_firstLoad=true;
        /// <summary>
        /// Checked only by PopulateEdgeList, which does nothing while ChangeVertexExpansion is
        /// toggling edge expanders.
        /// </summary>
        bool m_pauseLoad = false;
        /// <summary>
        /// Set by HoverVertex so that the next RefreshSelection call is skipped. That call then
        /// clears the flag.
        /// </summary>
        bool m_pauseRefresh = false;
        /// <summary>
        /// Set while the code itself rewrites a coordinate box, so that SelectedVertexEdit does not
        /// treat the reformatted text as a user edit.
        /// </summary>
        bool m_pauseTextBoxEventHandlers = false;

        /// <summary>
        /// The last coordinate box to get focus. LoadSubObjectSelection gives it focus again after
        /// rebuilding the panel.
        /// </summary>
        TextBox m_focused = null;
        /// <summary>
        /// Index of the first item the next batch loads. Reset to 0 by LoadSubObjectSelection and
        /// advanced by the Load methods.
        /// </summary>
        int m_startLoad;
        /// <summary>
        /// The end index, exclusive, of the items loaded so far. LoadScrollViewer compares it with
        /// the viewport height using 20 pixels per item.
        /// </summary>
        int m_numLoaded;
        /// <summary>
        /// Batch size, recomputed by DetermineLoadPerScroll before every load.
        /// </summary>
        int m_loadPerScroll = 1;

        /// <summary>
        /// A null title keeps the title defined in the XAML. The object list starts empty, and
        /// m_currentlySelectedIndex keeps its default until an object is loaded.
        /// </summary>
        public SelectionViewer(ActiproSoftware.Windows.Controls.Docking.DockSite dockSite, string title=null)
            : base(dockSite)
        {
            InitializeComponent();
            if (title != null) Title = title;
           
            AlwaysExpand = false;
            AlwaysExpandVertices = false;

            m_selectedObjects = new IwTArray<SelectedObject>();
        }


        /// <summary>
        /// The action argument is cast directly to SelectAction, so any other type throws here.
        /// Loading always restarts the first-batch sizing and disables scroll loading until a new
        /// Populate runs.
        /// </summary>
        public void LoadObjectSelection(Object graphicObject, Object action) 
        {
            m_firstLoad = true;
            m_initializedLoad = false;
            SelectAction mode = (SelectAction)action;
            // INITIALIZE, or a list left by a sub-object load, starts a new list; any other
            // action appends the object to the current one.
            if (mode == SelectAction.INITIALIZE || m_objectLevelGrid.Children.Count != m_selectedObjects.Size)
            {
                m_selectedObjects.Clear();
                m_currentlySelectedIndex = -1;
                m_objectLevelGrid.RowDefinitions.Clear();
                m_objectLevelGrid.ColumnDefinitions.Clear();
                m_objectLevelGrid.Children.Clear();
            }

            // A non-GraphicObject argument leaves the panel as it is, apart from the reset above
            // when that ran.
            GraphicObject obj = graphicObject as GraphicObject;
            if (obj != null)
            {
                SelectedObject newObj = new SelectedObject(obj);
                newObj.Scrolling = new ScrollViewer();
                newObj.Scrolling.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                newObj.Scrolling.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
                newObj.InfoGrid = new Grid();
                ActiproSoftware.Windows.Controls.AnimatedExpander objectLevelDisplay = new ActiproSoftware.Windows.Controls.AnimatedExpander();
                objectLevelDisplay.Content = newObj.Scrolling;
                newObj.Scrolling.Content = newObj.InfoGrid;

                // The new object's index equals the list size before the add, which is also the
                // grid row its expander goes into. For example, the third object gets index 2 and
                // row 2.
                m_currentlySelectedIndex = m_selectedObjects.Size;
                m_selectedObjects.Add(newObj);
                m_loadingType = SubObjectType.OBJECT_LEVEL;

                m_objectLevelGrid.RowDefinitions.Add(new RowDefinition());
                m_objectLevelGrid.RowDefinitions.Last().Height = GridLength.Auto;
                Grid.SetRow(objectLevelDisplay, m_currentlySelectedIndex);
                m_objectLevelGrid.Children.Add(objectLevelDisplay);

                // A single object is shown expanded. Once there are two or more, every expander is
                // collapsed and bordered. This cast relies on the grid holding exactly one
                // expander per object, which the reset condition above keeps true.
                if (m_selectedObjects.Size < 2) objectLevelDisplay.IsExpanded = true;
                else
                {
                    for (int i = 0; i < m_selectedObjects.Size; i++)
                    {
                        ActiproSoftware.Windows.Controls.AnimatedExpander disp=(ActiproSoftware.Windows.Controls.AnimatedExpander)m_objectLevelGrid.Children[i];
                        disp.IsExpanded = false;
                        disp.BorderThickness = new Thickness(2);
                        disp.BorderBrush = new SolidColorBrush(Colors.Azure);
                    }
                }

                // Setting Content here replaces a sub-object view left by LoadSubObjectSelection
                // with the object-level grid.
                this.Content = m_objectLevelGrid;

                VPGASubDObject subdObj = obj as VPGASubDObject;
                if (subdObj != null)
                {
                    // ScrollChanged is hooked only for SubD and Brep objects. The header stays
                    // unset when the object has no view manager.
                    newObj.Scrolling.ScrollChanged += LoadScrollViewer;
                    if (subdObj.SubDModelViewManager != null)
                    {
                        SubDExecutive exec = subdObj.SubDExec;
                        objectLevelDisplay.Header = "Selected: \"" + subdObj.ToString() + "\"";
                    }
                }
                else
                {
                    VPGABrepObject brepObj = obj as VPGABrepObject;
                    if (brepObj != null)
                    {
                        newObj.Scrolling.ScrollChanged += LoadScrollViewer;
                        if (brepObj.ModelViewManager != null)
                        {
                            BrepExecutive exec = brepObj.BrepExec;
                            objectLevelDisplay.Header = "Selected: \"" + brepObj.ToString() + "\"";
                        }
                    }
                }

                for (int i = 0; i < newObj.InfoGrid.RowDefinitions.Count; i++)
                    newObj.InfoGrid.RowDefinitions[i].Height = GridLength.Auto;
            }
        }

        /// <summary>
        /// Writes the sixteen matrix elements into the given grid with one decimal each. A comma
        /// follows the first three values of each row. Only the labels are removed before
        /// rewriting, so the row and column definitions from earlier calls are reused. For example,
        /// M11 = 2 shows as "2.0,".
        /// </summary>
        private void LoadMatrixIntoGrid(Grid matrixDisplay, SlimDX.Matrix mat)
        {
            if (matrixDisplay != null)
            {
                matrixDisplay.Children.Clear();
                // Rows and columns are created on demand by LoadTextIntoGrid, so the grid grows to
                // the highest row and column index used.
                LoadTextIntoGrid(matrixDisplay, String.Format("{0:0.0},", mat.M11), 0, 0, HorizontalAlignment.Right);
                LoadTextIntoGrid(matrixDisplay, String.Format("{0:0.0},", mat.M12), 0, 1, HorizontalAlignment.Right);
                LoadTextIntoGrid(matrixDisplay, String.Format("{0:0.0},", mat.M13), 0, 2, HorizontalAlignment.Right);
                LoadTextIntoGrid(matrixDisplay, String.Format("{0:0.0}", mat.M14), 0, 3, HorizontalAlignment.Right);

                LoadTextIntoGrid(matrixDisplay, String.Format("{0:0.0},", mat.M21), 1, 0, HorizontalAlignment.Right);
                LoadTextIntoGrid(matrixDisplay, String.Format("{0:0.0},", mat.M22), 1, 1, HorizontalAlignment.Right);
                LoadTextIntoGrid(matrixDisplay, String.Format("{0:0.0},", mat.M23), 1, 2, HorizontalAlignment.Right);
                LoadTextIntoGrid(matrixDisplay, String.Format("{0:0.0}", mat.M24), 1, 3, HorizontalAlignment.Right);

                LoadTextIntoGrid(matrixDisplay, String.Format("{0:0.0},", mat.M31), 3, 0, HorizontalAlignment.Right);
                LoadTextIntoGrid(matrixDisplay, String.Format("{0:0.0},", mat.M32), 3, 1, HorizontalAlignment.Right);
                LoadTextIntoGrid(matrixDisplay, String.Format("{0:0.0},", mat.M33), 3, 2, HorizontalAlignment.Right);
                LoadTextIntoGrid(matrixDisplay, String.Format("{0:0.0}", mat.M34), 3, 3, HorizontalAlignment.Right);

                LoadTextIntoGrid(matrixDisplay, String.Format("{0:0.0},", mat.M41), 4, 0, HorizontalAlignment.Right);
                LoadTextIntoGrid(matrixDisplay, String.Format("{0:0.0},", mat.M42), 4, 1, HorizontalAlignment.Right);
                LoadTextIntoGrid(matrixDisplay, String.Format("{0:0.0},", mat.M43), 4, 2, HorizontalAlignment.Right);
                LoadTextIntoGrid(matrixDisplay, String.Format("{0:0.0}", mat.M44), 4, 3, HorizontalAlignment.Right);
            }
        }

        /// <summary>
        /// Shows the box as two rows, "Min =" and "Max =". Each coordinate sits in its own
        /// right-aligned column, with parentheses and commas built into the strings, so a minimum x
        /// of 2 shows as "(2.0,".
        /// </summary>
        private void LoadBoundingBoxIntoGrid(Grid bBoxDisplay, IwExtent3d bbox)
        {
            if (bBoxDisplay != null)
            {
                bBoxDisplay.Children.Clear();
                LoadTextIntoGrid(bBoxDisplay, "Min =", 0, 0, HorizontalAlignment.Left);
                LoadTextIntoGrid(bBoxDisplay, String.Format("({0:0.0},", bbox.Min.x), 0, 1, HorizontalAlignment.Right);
                LoadTextIntoGrid(bBoxDisplay, String.Format("{0:0.0},", bbox.Min.y), 0, 2, HorizontalAlignment.Right);
                LoadTextIntoGrid(bBoxDisplay, String.Format("{0:0.0})", bbox.Min.z), 0, 3, HorizontalAlignment.Right);

                LoadTextIntoGrid(bBoxDisplay, "Max =", 1, 0, HorizontalAlignment.Left);
                LoadTextIntoGrid(bBoxDisplay, String.Format("({0:0.0},", bbox.Max.x), 1, 1, HorizontalAlignment.Right);
                LoadTextIntoGrid(bBoxDisplay, String.Format("{0:0.0},", bbox.Max.y), 1, 2, HorizontalAlignment.Right);
                LoadTextIntoGrid(bBoxDisplay, String.Format("{0:0.0})", bbox.Max.z), 1, 3, HorizontalAlignment.Right);
            }
        }

        /// <summary>
        /// Precondition: m_currentlySelectedIndex must point at a loaded object. The object is put
        /// into edit mode and its faces are made visible. A placeholder expander with a zero count
        /// replaces the panel until the selection arrives.
        /// </summary>
        private void SwitchToSubObjectFromFaces(Object sender, RoutedEventArgs e)
        {
            GraphicObject obj = m_selectedObjects[m_currentlySelectedIndex].GraphOBj;
            obj.Edit();
            obj.HideFaces = false;
            ActiproSoftware.Windows.Controls.AnimatedExpander disp = new ActiproSoftware.Windows.Controls.AnimatedExpander();
            disp.Header = "Selected 0 Faces";
            this.Content = disp;
            VPGASubDObject subdObj = obj as VPGASubDObject;
            if (subdObj != null)
            {
                if (subdObj.SubDModelViewManager != null)
                {
                    // The switch happens only when the object's current command mode is a
                    // VPGASubObjectSelectionCmdMode. Setting its type to FACE and calling
                    // SelectAll hands the selection to that mode. Otherwise the panel is left
                    // showing the placeholder.
                    VPGASubObjectSelectionCmdMode vpgaSubObjectSelectionMode = subdObj.CommandModeManager.CurrentCommandMode as VPGASubObjectSelectionCmdMode;
                    if (vpgaSubObjectSelectionMode != null)
                    {
                        vpgaSubObjectSelectionMode.CurrentSubObjectType = SubObjectType.FACE;
                        vpgaSubObjectSelectionMode.SelectAll();
                    }
                }
            }
            else LoadSubObjectSelection(null, m_objLevelEdges,null,true);
        }

        /// <summary>
        /// Same flow as SwitchToSubObjectFromFaces for edges: edit mode, unhide edges, placeholder
        /// header, then an EDGE SelectAll through the sub-object selection mode, or a direct load
        /// for other object types.
        /// </summary>
        private void SwitchToSubObjectFromEdges(Object sender, RoutedEventArgs e)
        {
            GraphicObject obj = m_selectedObjects[m_currentlySelectedIndex].GraphOBj;
            obj.Edit();
            if (obj.HideEdges) obj.HideEdges = false;
            ActiproSoftware.Windows.Controls.AnimatedExpander disp = new ActiproSoftware.Windows.Controls.AnimatedExpander();
            disp.Header = "Selected 0 Edges";
            this.Content = disp;
            VPGASubDObject subdObj = obj as VPGASubDObject;
            if (subdObj != null)
            {
                if (subdObj.SubDModelViewManager != null)
                {
                    VPGASubObjectSelectionCmdMode vpgaSubObjectSelectionMode = subdObj.CommandModeManager.CurrentCommandMode as VPGASubObjectSelectionCmdMode;
                    if (vpgaSubObjectSelectionMode != null)
                    {
                        vpgaSubObjectSelectionMode.CurrentSubObjectType = SubObjectType.EDGE;
                        vpgaSubObjectSelectionMode.SelectAll();
                    }
                }
            }
            else LoadSubObjectSelection(null, m_objLevelEdges, null, true);
        }

        /// <summary>
        /// Same flow for vertices: the vertex type goes to the selection mode, or the vertex array
        /// goes to LoadSubObjectSelection with top-level expansion forced.
        /// </summary>
        private void SwitchToSubObjectFromVertices(Object sender, RoutedEventArgs e)
        {
            GraphicObject obj = m_selectedObjects[m_currentlySelectedIndex].GraphOBj;
            obj.Edit();
            if (obj.HideVertices) obj.HideVertices = false;
            ActiproSoftware.Windows.Controls.AnimatedExpander disp = new ActiproSoftware.Windows.Controls.AnimatedExpander();
            disp.Header = "Selected 0 Vertices";
            this.Content = disp;
            VPGASubDObject subdObj = obj as VPGASubDObject;
            if (subdObj != null)
            {
                if (subdObj.SubDModelViewManager != null)
                {
                    VPGASubObjectSelectionCmdMode vpgaSubObjectSelectionMode = subdObj.CommandModeManager.CurrentCommandMode as VPGASubObjectSelectionCmdMode;
                    if (vpgaSubObjectSelectionMode != null)
                    {
                        vpgaSubObjectSelectionMode.CurrentSubObjectType = SubObjectType.VERTEX;
                        vpgaSubObjectSelectionMode.SelectAll();
                    }
                }
            }
            else LoadSubObjectSelection(null, null, m_objLevelVerts, true);
        }

        /// <summary>
        /// Places one label at a cell, adding row and column definitions until the cell exists. For
        /// example, row 3 in an empty grid adds four rows. A padding other than -1 replaces only
        /// the padding on the side the label is aligned to. Center or Stretch alignment ignores it.
        /// </summary>
        private void LoadTextIntoGrid(Grid display, string content, int row, int column, HorizontalAlignment alignment = HorizontalAlignment.Left, int alignedPadding = -1)
        {
            while (display.RowDefinitions.Count <= row)
                display.RowDefinitions.Add(new RowDefinition());

            while (display.ColumnDefinitions.Count <= column)
                display.ColumnDefinitions.Add(new ColumnDefinition());

            Label newlbl = new Label();
            newlbl.Content = content;
            newlbl.HorizontalAlignment = alignment;
            if (alignedPadding!= -1)
            {
                if (alignment == HorizontalAlignment.Left) 
                    newlbl.Padding = new Thickness(alignedPadding, newlbl.Padding.Top, newlbl.Padding.Right, newlbl.Padding.Bottom);
                else if (alignment == HorizontalAlignment.Right) 
                    newlbl.Padding = new Thickness(newlbl.Padding.Left, newlbl.Padding.Top, alignedPadding, newlbl.Padding.Bottom);
            }
            Grid.SetRow(newlbl, row);
            Grid.SetColumn(newlbl, column);
            display.Children.Add(newlbl);
        }

        /// <summary>
        /// Checked handler of the options checkbox. It turns on automatic vertex display and
        /// applies it to the edge expanders that already exist.
        /// </summary>
        void FullyExpand(Object sender, RoutedEventArgs e)
        {
            AlwaysExpandVertices = true;
            ChangeVertexExpansion();
        }

        /// <summary>
        /// Unchecked handler of the options checkbox. It collapses the existing edge expanders the
        /// same way.
        /// </summary>
        void DontFullyExpand(Object sender, RoutedEventArgs e)
        {
            AlwaysExpandVertices = false;
            ChangeVertexExpansion();
        }

        /// <summary>
        /// Sets each existing edge expander to AlwaysExpandVertices. This covers edges listed at
        /// the top level, and edges inside faces that are currently expanded. Collapsed faces are
        /// skipped. Their edges either do not exist yet or keep their state, and new edges read the
        /// flag in LoadEdge. m_pauseLoad is held for the whole walk so PopulateEdgeList ignores the
        /// expansions.
        /// </summary>
        void ChangeVertexExpansion()
        {
            m_pauseLoad = true;
            SelectedObject obj = m_selectedObjects[m_currentlySelectedIndex];
            int TotalChildren = obj.InfoGrid.Children.Count;
            for (int i = 0; i < TotalChildren; i++)
            {
               PolyFaceInfoExpander faceExp=obj.InfoGrid.Children[i] as PolyFaceInfoExpander;
               if (faceExp != null)
               {
                   if (faceExp.IsExpanded)
                   {
                       Grid content = faceExp.Content as Grid;
                       if (content != null)
                       {
                           int TotalKids = content.Children.Count;
                           for (int j = 0; j < TotalKids; j++)
                           {
                               PolyEdgeInfoExpander edgeExp = content.Children[j] as PolyEdgeInfoExpander;
                               if (edgeExp != null)
                                   edgeExp.IsExpanded = AlwaysExpandVertices;
                           }
                       }
                   }
               }
               else
               {
                   PolyEdgeInfoExpander edgeExp = obj.InfoGrid.Children[i] as PolyEdgeInfoExpander;
                   if (edgeExp != null)
                       edgeExp.IsExpanded = AlwaysExpandVertices;
               }
            }
            m_pauseLoad = false;
        }

        /// <summary>
        /// Rebuilds the panel around a single expander for the current edit object. The first
        /// non-null argument picks the list, checked in the order faces, edges, vertices. Poly
        /// arrays are loaded lazily when the expander opens. Brep arrays of IwFace, IwEdge or
        /// IwVertex are only counted in the header. forceExpand opens the list whatever its size.
        /// </summary>
        public void LoadSubObjectSelection(Object selectedFaces, Object selectedEdges,
            Object selectedVertices, bool forceExpand = false)
        {
            SelectedObject obj = null;
            // With an edit object, the object list is reduced to that single object at index 0, so
            // later object-level loads see a mismatch and start a new list.
            if (Global.GetEditObject() != null)
            {
                m_selectedObjects.Clear();
                m_objectLevelGrid.RowDefinitions.Clear();
                m_objectLevelGrid.ColumnDefinitions.Clear();
                m_objectLevelGrid.Children.Clear();
                obj = new SelectedObject(Global.GetEditObject());
                m_currentlySelectedIndex = 0;
                m_selectedObjects.Add(obj);
            }
            // With no edit object the panel and the previous object list keep their current
            // content.
            if (obj == null) { return; }
            m_firstLoad = true;
            m_initializedLoad = false;
            ActiproSoftware.Windows.Controls.AnimatedExpander display = new ActiproSoftware.Windows.Controls.AnimatedExpander();

            obj.InfoGrid = new Grid();
            obj.Scrolling = new ScrollViewer();
            obj.Scrolling.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            obj.Scrolling.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            // Each rebuild creates a fresh ScrollViewer and InfoGrid, so rows from an earlier
            // selection are dropped instead of cleared.
            obj.Scrolling.ScrollChanged += LoadScrollViewer;
            obj.Scrolling.Content = obj.InfoGrid;

            // Face and edge lists of SubD objects get a two-row layout. The scrolling list takes
            // the star-sized top row, and a collapsed "Options and Commands" expander holding the
            // vertex checkbox sits in the auto-sized bottom row.
            if (obj.GraphOBj is VPGASubDObject && (selectedEdges != null || selectedFaces!=null))
            {
                Grid fdisplay = new Grid();
                fdisplay.RowDefinitions.Add(new RowDefinition());
                fdisplay.RowDefinitions.Add(new RowDefinition());
                fdisplay.RowDefinitions[1].Height = GridLength.Auto;

                CheckBox checkbox = new CheckBox();
                checkbox.IsChecked = AlwaysExpandVertices;
                checkbox.Margin = new Thickness(10,checkbox.Margin.Top,checkbox.Margin.Right,checkbox.Margin.Bottom);
                checkbox.Content = "Automatically Show Vertices of Edges";
                checkbox.Checked += FullyExpand;
                checkbox.Unchecked += DontFullyExpand;
                checkbox.LayoutTransform = new ScaleTransform(1.3, 1.3);

                ActiproSoftware.Windows.Controls.AnimatedExpander line = new ActiproSoftware.Windows.Controls.AnimatedExpander();
                line.ExpandDirection = ExpandDirection.Up;
                line.Header = "Options and Commands";
                line.Content = checkbox;
                line.BorderBrush = new SolidColorBrush(Colors.Azure);
                line.BorderThickness = new Thickness(3);
                line.LayoutTransform = new ScaleTransform(0.75, 0.75);
                Grid.SetRow(line, 1);
                fdisplay.Children.Add(line);

                Grid.SetRow(obj.Scrolling, 0);
                fdisplay.Children.Add(obj.Scrolling);
                display.Content = fdisplay;
            }
            else
            {
                display.Content = obj.Scrolling;
            }

            // Content must hold the new expander before any IsExpanded below. Opening it raises
            // Expanded, and the Populate handlers read the expander back from Content. Clearing
            // Resources drops the vertex-to-row entries that LoadVertex added for the previous
            // list.
            this.Content = display;
            this.Resources.Clear();
            m_startLoad = 0;
           
            // Only the loaded flag of the chosen type is reset. The Expanded handler is attached
            // before IsExpanded is set, so an automatic expansion populates the list at once. A
            // larger list waits until the user opens it.
            if (selectedFaces != null)
            {
                int TotalSelected = 0;
                m_loadedFaces = false;
                display.Header = "Selected 0 Faces";
                m_loadingType = SubObjectType.FACE;

                m_selPolyFaces = selectedFaces as IwTArray<IwPolyFace>;
                if (m_selPolyFaces != null)
                {
                    TotalSelected = m_selPolyFaces.Size;
                    display.Expanded += PopulateFaceList;
                    if (m_selPolyFaces.Size < m_expandTopLevel||AlwaysExpand||forceExpand)
                        display.IsExpanded = true;
                }
                else
                {
                    m_selFaces = selectedFaces as IwTArray<IwFace>;
                    if (m_selFaces != null)
                    {
                        TotalSelected = m_selFaces.Size;
                        if (m_selFaces.Size < m_expandTopLevel||AlwaysExpand||forceExpand)
                            display.IsExpanded = true;
                    }
                }
                // The header counts whichever array matched. For example, 1 gives "Selected 1
                // Face", and 0 or an unrecognised array type gives "Selected 0 Faces".
                display.Header = "Selected " + TotalSelected;
                if (TotalSelected == 1) display.Header += " Face";
                else display.Header += " Faces";
            }
            else if (selectedEdges != null)
            {
                // Same steps for edges: reset the edge loaded flag, hook PopulateEdgeList for poly
                // edges, and open the list automatically below m_expandTopLevel or when forced.
                int TotalSelected = 0;
                m_loadedEdges = false;
                display.Header = "Selected 0 Edges";
                m_loadingType = SubObjectType.EDGE;

                m_selPolyEdges = selectedEdges as IwTArray<IwPolyEdge>;
                if (m_selPolyEdges != null)
                {
                    TotalSelected = m_selPolyEdges.Size;
                    display.Expanded += PopulateEdgeList;
                    if (m_selPolyEdges.Size < m_expandTopLevel||AlwaysExpand || forceExpand)
                        display.IsExpanded = true;
                }
                else
                {
                    m_selEdges = selectedEdges as IwTArray<IwEdge>;
                    if (m_selEdges != null)
                    {
                        TotalSelected = m_selEdges.Size;
                        if (m_selEdges.Size < m_expandTopLevel||AlwaysExpand || forceExpand)
                            display.IsExpanded = true;
                    }
                }
                display.Header = "Selected " + TotalSelected;
                if (TotalSelected == 1) display.Header += " Edge";
                else display.Header += " Edges";
            }
            else if (selectedVertices != null)
            {
                // Same steps for vertices. Rows of the top-level vertex list follow
                // m_selPolyVertices order, which DetermineActiveVertices and SelectedVertexEdit
                // rely on.
                int TotalSelected = 0;
                m_loadedVerts = false;
                display.Header = "Selected 0 Vertices";
                m_loadingType = SubObjectType.VERTEX;

                m_selPolyVertices = selectedVertices as IwTArray<IwPolyVertex>;
                if (m_selPolyVertices != null)
                {
                    TotalSelected = m_selPolyVertices.Size;
                    display.Expanded += PopulateVertexList;
                    if (m_selPolyVertices.Size < m_expandTopLevel||AlwaysExpand || forceExpand)
                        display.IsExpanded = true;
                }
                else
                {
                    m_selVerts = selectedVertices as IwTArray<IwVertex>;
                    if (m_selVerts != null)
                    {
                        TotalSelected = m_selVerts.Size;
                        if (m_selVerts.Size < m_expandTopLevel||AlwaysExpand || forceExpand)
                            display.IsExpanded = true;
                    }
                }
                display.Header = "Selected " + TotalSelected;
                if (TotalSelected == 1) display.Header += " Vertex";
                else display.Header += " Vertices";
            }
            // Gives focus back to the coordinate box that had it before the rebuild.
            if (m_focused != null) m_focused.Focus();
        }

        /// <summary>
        /// A call made while m_pauseRefresh is set only clears the flag. This lets a vertex hover,
        /// which repaints the views, skip one refresh.
        /// </summary>
        public void RefreshSelection()
        { 
            if(!m_pauseRefresh)
            {
                if (m_loadingType == SubObjectType.OBJECT_LEVEL)
                {
                    for (int i = 0; i < m_selectedObjects.Size; i++)
                    {
                    }
 
                }
            }
            else m_pauseRefresh = false;
        }

        /// <summary>
        /// Expanded handler of the top-level face list. It runs only when the list is neither fully
        /// loaded nor being loaded. It expects m_selPolyFaces to be non-null, which holds because
        /// it is attached only in that case. The header shows "Loading..." while the first batch is
        /// built and is then restored. m_initializedLoad lets later scrolling append more batches.
        /// </summary>
        private void PopulateFaceList(Object sender, RoutedEventArgs e)
        {
            if (!m_loadedFaces && !m_loadingFaces)
            {
                if (m_selPolyFaces.Size > 0)
                {
                    m_loadingType = SubObjectType.FACE;
                    m_loadingFaces = true;
                    // Forcing m_firstLoad makes the first batch as tall as the viewport, not the
                    // fixed size of later batches.
                    m_firstLoad = true;
                    ActiproSoftware.Windows.Controls.AnimatedExpander disp = (ActiproSoftware.Windows.Controls.AnimatedExpander)Content;
                    String header = disp.Header.ToString();
                    disp.Header = "Loading...";
                    disp.Refresh();
                    DetermineLoadPerScroll();
                    LoadFaces(m_selectedObjects[m_currentlySelectedIndex].InfoGrid, m_selPolyFaces);
                    disp.Header = header;
                    m_loadingFaces = false;
                    m_initializedLoad = true;
                }
            }
        }

        /// <summary>
        /// Same as PopulateFaceList for edges. It also stays idle while m_pauseLoad is set, so
        /// expansions toggled by ChangeVertexExpansion do not start a load.
        /// </summary>
        private void PopulateEdgeList(Object sender, RoutedEventArgs e)
        {
            if (!m_loadedEdges && !m_loadingEdges && !m_pauseLoad)
            {
                if (m_selPolyEdges.Size > 0)
                {
                    m_loadingType = SubObjectType.EDGE;
                    m_firstLoad = true;
                    ActiproSoftware.Windows.Controls.AnimatedExpander disp = (ActiproSoftware.Windows.Controls.AnimatedExpander)Content;
                    String header = disp.Header.ToString();
                    disp.Header = "Loading...";
                    disp.Refresh();
                    m_loadingEdges = true;
                    DetermineLoadPerScroll();
                    LoadEdges(m_selectedObjects[m_currentlySelectedIndex].InfoGrid, m_selPolyEdges);
                    disp.Header = header;
                    m_loadingEdges = false;
                    m_initializedLoad = true;
                }
            }
        }

        /// <summary>
        /// Same as PopulateFaceList for the top-level vertex list.
        /// </summary>
        private void PopulateVertexList(Object sender, RoutedEventArgs e)
        {
            if (!m_loadedVerts && !m_loadingVerts)
            {
                if (m_selPolyVertices.Size > 0)
                {
                    m_loadingType = SubObjectType.VERTEX;
                    ActiproSoftware.Windows.Controls.AnimatedExpander disp = (ActiproSoftware.Windows.Controls.AnimatedExpander)Content;
                    String header = disp.Header.ToString();
                    disp.Header = "Loading...";
                    disp.Refresh();
                    m_loadingVerts = true;
                    m_firstLoad = true;
                    DetermineLoadPerScroll();
                    LoadVertices(m_selectedObjects[m_currentlySelectedIndex].InfoGrid, m_selPolyVertices);
                    disp.Header = header;
                    m_loadingVerts = false;
                    m_initializedLoad = true;
                }
            }
        }

        /// <summary>
        /// Picks the vertices whose index equals the grid row of the given coordinate box. A box in
        /// the top-level list, whose grid sits directly in the ScrollViewer, uses the whole
        /// selected vertex list. A box inside an edge expander uses that edge's start and end
        /// vertex, which LoadVerticesFromEdge places in rows 0 and 1. Any other parent leaves the
        /// previous array in place.
        /// </summary>
        private void DetermineActiveVertices(TextBox txt)
        {
            Grid parent = txt.Parent as Grid;
            if (parent != null)
            {
                if (parent.Parent is ScrollViewer)
                {
                    m_activelyEditingVerts = m_selPolyVertices;
                }
                else if (parent.Parent is PolyEdgeInfoExpander)
                {
                    IwTArray<IwPolyVertex> tmpVerts = new IwTArray<IwPolyVertex>();
                    PolyEdgeInfoExpander expander = parent.Parent as PolyEdgeInfoExpander;
                    tmpVerts.Add(expander.ActiveEdge.StartVertex);
                    tmpVerts.Add(expander.ActiveEdge.EndVertex);
                    m_activelyEditingVerts = tmpVerts;
                }
            }
        }

        /// <summary>
        /// TextChanged handler of a coordinate box. Coordinate boxes sit in columns 2, 4 and 6, so
        /// column / 2 - 1 gives axis 0, 1 or 2. Text that does not parse as a double, such as a
        /// lone "-" while typing, is ignored.
        /// </summary>
        private void SelectedVertexEdit(Object sender, RoutedEventArgs e)
        {
            if (!m_pauseTextBoxEventHandlers)
            {
                TextBox changed = sender as TextBox;
                if (changed != null)
                {
                    int column = Grid.GetColumn(changed);
                    int row = Grid.GetRow(changed);
                    IwPolyVertex vertexToEdit = m_activelyEditingVerts[row];
                    double newValue = 0;
                    if (double.TryParse(changed.Text, out newValue) == true)
                    {
                        // The edit becomes a translation along the one axis of this box. For
                        // example, editing y in column 4 from 1.5 to 2.0 gives the translation (0,
                        // 0.5, 0).
                        double oldValue = vertexToEdit.Point[column / 2 - 1];
                        // If the old value is "equal" to the new value, don't process the change.
                        if (!IwMath.AreSame(newValue, oldValue))
                        {
                            // Create a translation to change only the value at the coordinate.
                            IwVector3d translation = new IwVector3d(0, 0, 0);
                            translation[column / 2 - 1] = newValue - oldValue;

                            // Transforms the selected vertex.
                            VPGASubDObject obj = Global.GetEditObject() as VPGASubDObject;
                            SubDExecutive exec = obj.SubDExec;
                            TransformSelectedIndividuallyCmd tsCmd = new TransformSelectedIndividuallyCmd(exec, vertexToEdit.UniqueId);
                            IwAxis2Placement placement = new IwAxis2Placement(IwAxis2Placement.Identity);
                            placement.Translate(translation);
                            tsCmd.Transform = placement;
                            tsCmd.Send();

                            // Invalidate the cage to contours
                            obj.Invalidate(ValidationTypes.CONTOURS_DIRTY);

                            // Only the mesh kind on display is updated: subdivision meshes when
                            // the SubD mesh is shown, otherwise the control meshes.
                            SubDModelViewManager.MeshUpdateOptions subdo = new SubDModelViewManager.MeshUpdateOptions();
                            subdo.UpdateSubdivisionMeshes = obj.IsSubDMeshDisplayed();
                            subdo.UpdateControlMeshes = !obj.IsSubDMeshDisplayed();
                            obj.SubDModelViewManager.UpdateMeshes(subdo);
                            Global.RepaintAllViews();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// MouseEnter handler of a face expander. It replaces the object's under-cursor set with
        /// that face and repaints. A sender without a face leaves the set empty, which clears the
        /// highlight. Non-SubD objects are ignored.
        /// </summary>
        private void HoverFace(Object sender, System.Windows.Input.MouseEventArgs e)
        {
            GraphicObject GraphOBj = m_selectedObjects[m_currentlySelectedIndex].GraphOBj;
            VPGASubDObject subDObj = GraphOBj as VPGASubDObject;
            if (subDObj != null)
            {
                subDObj.ClearSubObjectsUnderCursor();
                IwTArray<IIdentifiable> localSelection = new IwTArray<IIdentifiable>();
                PolyFaceInfoExpander newFace = sender as PolyFaceInfoExpander;
                if (newFace != null && newFace.ActiveFace != null) 
                    localSelection.Add((sender as PolyFaceInfoExpander).ActiveFace);
                subDObj.SetSubObjecstUnderCursor(localSelection);
                subDObj.SetAllMeshesAttributes(true);
                Global.RepaintAllViews();
            }
            
        }

        /// <summary>
        /// MouseEnter handler of an edge expander. It unhides edges for any object type, and for
        /// SubD objects it highlights the hovered edge the same way HoverFace highlights a face.
        /// </summary>
        private void HoverEdge(Object sender, System.Windows.Input.MouseEventArgs e)
        {
            GraphicObject GraphOBj = m_selectedObjects[m_currentlySelectedIndex].GraphOBj;

            if (GraphOBj.HideEdges == true)
                GraphOBj.HideEdges = false;

            VPGASubDObject subDObj = GraphOBj as VPGASubDObject;
            if (subDObj != null)
            {
                subDObj.ClearSubObjectsUnderCursor();
                IwTArray<IIdentifiable> localSelection = new IwTArray<IIdentifiable>();
                PolyEdgeInfoExpander newEdge = sender as PolyEdgeInfoExpander;
                if (newEdge != null && newEdge.ActiveEdge != null) 
                    localSelection.Add(newEdge.ActiveEdge);
                subDObj.SetSubObjecstUnderCursor(localSelection);
                subDObj.SetAllMeshesAttributes(true);
                Global.RepaintAllViews();
            }
        }

        /// <summary>
        /// Highlights the vertex that the box's row selects in m_activelyEditingVerts and unhides
        /// vertices. m_pauseRefresh is set first so the refresh that may follow this repaint is
        /// skipped once.
        /// </summary>
        private void HoverVertex(TextBox txt)
        {
            m_pauseRefresh = true;
            GraphicObject GraphOBj = m_selectedObjects[m_currentlySelectedIndex].GraphOBj;
            if (GraphOBj is VPGASubDObject)
            {
                VPGASubDObject subDObj = GraphOBj as VPGASubDObject;
                if (subDObj.HideVertices == true)
                    subDObj.HideVertices = false;
                subDObj.ClearSubObjectsUnderCursor();
                IwTArray<IIdentifiable> localSelection = new IwTArray<IIdentifiable>();
                localSelection.Add(m_activelyEditingVerts[Grid.GetRow(txt)]);
                subDObj.SetSubObjecstUnderCursor(localSelection);
                subDObj.SetAllMeshesAttributes(true);
                Global.RepaintAllViews();
            }
        }

        /// <summary>
        /// Remembers the box for LoadSubObjectSelection, resolves which vertex group it edits, and
        /// then shows the coordinate at full precision with the caret at the start. The rewrite
        /// goes through ShowFullPrecision, so it does not count as an edit.
        /// </summary>
        private void SelectedVertexTextGotFocus(Object sender, RoutedEventArgs e)
        {
            m_focused = null;

            TextBox lgotfocus = sender as TextBox;
            if (lgotfocus != null)
            {
                m_focused = lgotfocus;
                DetermineActiveVertices(lgotfocus);
                if (m_activelyEditingVerts.Size > 0)
                {
                    int column = Grid.GetColumn(lgotfocus);
                    int row = Grid.GetRow(lgotfocus);
                    if (m_activelyEditingVerts[row] != null)
                        ShowFullPrecision(lgotfocus, m_activelyEditingVerts[row].Point[column / 2 - 1]);
                    lgotfocus.CaretIndex = 0;
                    lgotfocus.SelectionLength = 0;
                    lgotfocus.SelectionStart = 0;
                    HoverVertex(lgotfocus);
                }
            }
        }

        /// <summary>
        /// Puts the two-decimal display back. It uses m_activelyEditingVerts as left by the last
        /// GotFocus, so the array must still describe the group of the box losing focus.
        /// </summary>
        private void SelectedVertexTextLostFocus(Object sender, RoutedEventArgs e)
        {
            TextBox txt = sender as TextBox;
            if (txt != null)
            {
                if (m_activelyEditingVerts.Size > 0)
                {
                    int column = Grid.GetColumn(txt);
                    int row = Grid.GetRow(txt);
                    ShowPartialPrecision(txt, m_activelyEditingVerts[row].Point[column / 2 - 1]);
                }
            }
        }

        /// <summary>
        /// Writes the value's default string form. The pause flag keeps this rewrite from reaching
        /// SelectedVertexEdit.
        /// </summary>
        private void ShowFullPrecision(TextBox txt, double value)
        {
            m_pauseTextBoxEventHandlers = true;
            txt.Text = value.ToString();
            m_pauseTextBoxEventHandlers = false;
        }

        /// <summary>
        /// Writes the value rounded to two decimals for display, so 1.23456 shows as "1.23". The
        /// vertex keeps its full value because the handler is paused.
        /// </summary>
        private void ShowPartialPrecision(TextBox txt, double value)
        {
            m_pauseTextBoxEventHandlers = true;
            txt.Text = string.Format("{0:0.00}", value);
            m_pauseTextBoxEventHandlers = false;
        }

        /// <summary>
        /// The first batch is the viewport height divided by an estimated 20 pixels per item. For
        /// example, 500 pixels gives 25 items. If the viewer has not been laid out yet its height
        /// is 0 and the first batch is empty. Every later batch loads 4 items.
        /// </summary>
        private void DetermineLoadPerScroll()
        {
            if (m_firstLoad)
            {
                m_loadPerScroll = (int)(m_selectedObjects[m_currentlySelectedIndex].Scrolling.ActualHeight / 20);
                m_firstLoad = false;
            }
            else m_loadPerScroll = 4;
        }

        /// <summary>
        /// Appends a batch to the current list when the user scrolls down, or when the viewport is
        /// taller than the loaded items at 20 pixels each. For example, 10 items and a 300-pixel
        /// viewport gives 300 &gt; 200. Each batch changes the extent, which raises ScrollChanged
        /// again, so loading continues until the view is covered or the list ends.
        /// </summary>
        private void LoadScrollViewer(Object Sender, ScrollChangedEventArgs e)
        {
            if (m_initializedLoad == true)
            {
                if (e.VerticalChange > 0 || (e.ViewportHeight > m_numLoaded * 20))
                {
                    DetermineLoadPerScroll();
                    if (m_loadingType == SubObjectType.FACE && !m_loadedFaces)
                    {
                        m_loadingFaces = true;
                        LoadFaces(m_selectedObjects[m_currentlySelectedIndex].InfoGrid, m_selPolyFaces);
                        m_loadingFaces = false;
                    }
                    else if (m_loadingType == SubObjectType.EDGE && !m_loadedEdges)
                    {
                        m_loadingEdges = true;
                        LoadEdges(m_selectedObjects[m_currentlySelectedIndex].InfoGrid, m_selPolyEdges);
                        m_loadingEdges = false;
                    }
                    else if (m_loadingType == SubObjectType.VERTEX && !m_loadedVerts)
                    {
                        m_loadingVerts = true;
                        LoadVertices(m_selectedObjects[m_currentlySelectedIndex].InfoGrid, m_selPolyVertices);
                        m_loadingVerts = false;
                    }
                }
            }
        }

        /// <summary>
        /// Adds one fixed-height row laid out as a label, "(", x, ", ", y, ", ", z and ")". The
        /// eight columns are created by the first row of a grid. The widths each part needs are
        /// returned through the out parameters, so the caller can size columns for the widest row.
        /// </summary>
        private void LoadVertex(Grid display, String label, IwPolyVertex vertex, bool extraSpaceForNegative, out int widthLabel, out int widthX, out int widthY, out int widthZ)
        {
            widthLabel = 0; widthX = 0; widthY = 0; widthZ = 0;
            RowDefinition newRow = new RowDefinition();
            display.RowDefinitions.Add(newRow);
            newRow.Height = new GridLength(m_rowHeight);
            // The window's resources map each vertex to its row, recorded only the first time a
            // vertex is seen.
            if(!this.Resources.Contains(vertex))
                this.Resources.Add(vertex, newRow);
            int currentRow = display.RowDefinitions.Count - 1;
            if (currentRow == 0)
            {
                display.ColumnDefinitions.Add(new ColumnDefinition());
                display.ColumnDefinitions.Add(new ColumnDefinition());
                display.ColumnDefinitions.Add(new ColumnDefinition());
                display.ColumnDefinitions.Add(new ColumnDefinition());
                display.ColumnDefinitions.Add(new ColumnDefinition());
                display.ColumnDefinitions.Add(new ColumnDefinition());
                display.ColumnDefinitions.Add(new ColumnDefinition());
                display.ColumnDefinitions.Add(new ColumnDefinition());
            }
            // For example, "Vertex 12:" has 10 characters, so the label width is 10 * 10 / 2 + 20
            // = 70 pixels.
            widthLabel = label.Length * m_digitSpacing / 2 + 2 * m_digitSpacing;
            Label vertLabel = new Label();
            vertLabel.Content = label;
            vertLabel.Height = m_rowHeight;
            vertLabel.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            vertLabel.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left;
            vertLabel.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            Grid.SetRow(vertLabel, currentRow);
            Grid.SetColumn(vertLabel, 0);
            display.Children.Add(vertLabel);

            IwVector3d point = vertex.GetPoint();
            int j = 0;
            for (int i = 0; i < 3; i++)
            {
                // Width grows with the digits before the decimal point. For example, 123.4 gives
                // floor(2.09 + 3) * 10 = 50. A magnitude below 1, such as 0.5, gives 20, which the
                // minimum raises to 30. A negative value adds one digit width when
                // extraSpaceForNegative is set.
                int width = (int)(Math.Floor(Math.Log10(Math.Abs(point[i])) + 3) * m_digitSpacing);
                if (width < 3 * m_digitSpacing) width = 3 * m_digitSpacing;
                if (extraSpaceForNegative == true && point[i] < 0) width = width + m_digitSpacing;
                if (i == 0) widthX = width;
                else if (i == 1) widthY = width;
                else if (i == 2) widthZ = width;
                {
                    Label newlbl = new Label();
                    newlbl.Padding = new Thickness(0, newlbl.Padding.Top, 0, newlbl.Padding.Bottom);
                    if (i == 0) 
                    {
                        newlbl.Content = "("; 
                        newlbl.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                        newlbl.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
                    }
                    else 
                    { 
                        newlbl.Content = ", "; 
                        newlbl.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                        newlbl.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
                    }
                    newlbl.Height = m_rowHeight;
                    newlbl.VerticalContentAlignment = VerticalAlignment.Center;
                    Grid.SetColumnSpan(newlbl, 1);
                    Grid.SetRow(newlbl, currentRow);
                    // j walks the columns from 1 to 7, so the separators land in odd columns and
                    // the coordinate boxes in columns 2, 4 and 6. SelectedVertexEdit and the focus
                    // handlers turn that column back into the axis.
                    Grid.SetColumn(newlbl, ++j);
                    display.Children.Add(newlbl);
                    TextBox newtxt = new TextBox();
                    newtxt.Text = String.Format("{0:0.00}", (double)point[i]);
                    newtxt.Height = m_rowHeight;
                    newtxt.BorderBrush = new SolidColorBrush(Colors.Transparent);
                    newtxt.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                    newtxt.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                    newtxt.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
                    newtxt.Padding = new Thickness(0, newtxt.Padding.Top, 0, newtxt.Padding.Bottom);
                    newtxt.GotFocus += SelectedVertexTextGotFocus;
                    newtxt.LostFocus += SelectedVertexTextLostFocus;
                    newtxt.TextChanged += SelectedVertexEdit;
                    newtxt.MaxWidth = width * 1.25;
                    Grid.SetRow(newtxt, currentRow);
                    Grid.SetColumn(newtxt, ++j);
                    display.Children.Add(newtxt);
                    // The row's own resources map the axis index 0, 1 or 2 to its coordinate box.
                    newRow.Resources.Add(i, newtxt);
                    if (i == 2)
                    {
                        newlbl = new Label();
                        newlbl.Padding = new Thickness(0, newlbl.Padding.Top, 0, newlbl.Padding.Bottom);
                        newlbl.Content = ")";
                        newlbl.Height = m_rowHeight;
                        newlbl.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                        newlbl.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
                        newlbl.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
                        Grid.SetRow(newlbl, currentRow);
                        Grid.SetColumn(newlbl, ++j);
                        display.Children.Add(newlbl);
                    }
                }
            }
        }

        /// <summary>
        /// Loads the next batch of top-level vertex rows, from m_startLoad up to the batch end
        /// capped at the list size. For example, 30 vertices and a first batch of 20 load items 0
        /// to 19, and the next scroll adds 20 to 23. Column widths come from this batch's maxima
        /// only and are applied to the whole grid.
        /// </summary>
        private void LoadVertices(Grid display, IwTArray<IwPolyVertex> verts)
        {
            if (verts != null)
            {
                int TotalUpper = verts.Size;
                if (TotalUpper > 0)
                {
                    m_numLoaded = Math.Min(TotalUpper, m_startLoad + m_loadPerScroll);
                    int columnWidthLabel = 0;
                    int columnWidthX = 0;
                    int columnWidthY = 0;
                    int columnWidthZ = 0;
                    for (int i = m_startLoad; i < m_numLoaded; i++)
                    {
                        int widthLabel, widthX, widthY, widthZ;
                        LoadVertex(display, "Vertex " + verts[i].UniqueId + ":", verts[i], true, out widthLabel, out widthX, out widthY, out widthZ);
                        UpdateMaxWidth(widthLabel, widthX, widthY, widthZ, ref columnWidthLabel, ref columnWidthX, ref columnWidthY, ref columnWidthZ);
                    }
                    FormatColumnSpacing(display, columnWidthLabel, columnWidthX, columnWidthY, columnWidthZ);
                    // Reaching the end marks the list as done. Otherwise the next batch starts
                    // where this one stopped.
                    if (m_numLoaded == TotalUpper) m_loadedVerts = true;
                    else m_startLoad = m_numLoaded;
                }
            }
        }

        /// <summary>
        /// Appends the next batch of top-level edge expanders without indentation. With an empty
        /// array the range is empty and the list is marked loaded at once.
        /// </summary>
        private void LoadEdges(Grid display, IwTArray<IwPolyEdge> edges)
        {
            if (edges != null)
            {
                int TotalEdges = edges.Size;
                int offset = 0;
                m_numLoaded = Math.Min(TotalEdges, m_startLoad + m_loadPerScroll);
                for (int i = m_startLoad; i < m_numLoaded; i++)
                {
                    LoadEdge(display, offset, edges[i]);
                }
                if (m_numLoaded == TotalEdges) m_loadedEdges = true;
                else m_startLoad = m_numLoaded;
            }
        }

        /// <summary>
        /// Appends the next batch of face expanders, advancing m_startLoad the same way as
        /// LoadEdges.
        /// </summary>
        private void LoadFaces(Grid display, IwTArray<IwPolyFace> faces)
        {
            if (faces != null)
            {
                int TotalFaces = faces.Size;
                m_numLoaded = Math.Min(TotalFaces, m_startLoad + m_loadPerScroll);
                for (int i = m_startLoad; i < m_numLoaded; i++)
                {
                    LoadFace(display, faces[i]);
                }
                if (m_numLoaded == TotalFaces) m_loadedFaces = true;
                else m_startLoad = m_numLoaded;
            }
        }

        /// <summary>
        /// Creates a collapsed face expander whose edges load the first time it opens. It spans the
        /// eight vertex columns of the shared grid. It opens at once when exactly one face is
        /// selected or AlwaysExpand is set. Because the Expanded handler is already attached, that
        /// loads its edges immediately.
        /// </summary>
        private void LoadFace(Grid display, IwPolyFace face)
        {
            PolyFaceInfoExpander newFace = new PolyFaceInfoExpander();
            newFace.FontSize = 10;
            newFace.LayoutTransform = new ScaleTransform(0.9, 0.9);
            newFace.HeaderPadding = new Thickness(1.0);
            newFace.Header = "Face " + face.UniqueId;
            newFace.ActiveFace = face;
            newFace.LoadedFace = false;
            newFace.BorderBrush = new System.Windows.Media.SolidColorBrush(Color.FromScRgb(1f, 0f, 0f, .039f));
            newFace.Expanded += LoadEdgesFromFace;
            newFace.MouseEnter += HoverFace;
            Grid.SetColumnSpan(newFace, 8);
            Grid newDisplay = new Grid();
            newFace.Content = newDisplay;
            display.RowDefinitions.Add(new RowDefinition());
            display.RowDefinitions.Last().Height = GridLength.Auto;
            int newRowInd = display.RowDefinitions.Count - 1;
            Grid.SetRow(newFace, newRowInd);
            Grid.SetColumn(newFace, 0);
            display.Children.Add(newFace);
            if ((m_selPolyFaces != null && m_selPolyFaces.Size < m_expandMidLevel) || AlwaysExpand) newFace.IsExpanded = true;
        }

        /// <summary>
        /// Runs once per face expander, guarded by LoadedFace. It lists all of the face's edges in
        /// one go, with no batching, each indented by 20 pixels inside the face's own grid.
        /// </summary>
        private void LoadEdgesFromFace(Object sender, RoutedEventArgs e)
        {
            PolyFaceInfoExpander expander = sender as PolyFaceInfoExpander;
            if (expander != null)
            {
                if (!expander.LoadedFace)
                {
                    expander.LoadedFace = true;
                    IwTArray<IwPolyEdge> edges = new IwTArray<IwPolyEdge>();
                    expander.ActiveFace.GetPolyEdges(edges);
                    for (int i = 0; i < edges.Size; i++)
                    {
                        LoadEdge(expander.Content as Grid, 20, edges[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Runs once per edge expander, guarded by LoadedEdge. It adds the start vertex as row 0
        /// and the end vertex as row 1, the order DetermineActiveVertices assumes. No extra width
        /// is given for negative values, and the columns are sized from the wider of the two rows.
        /// </summary>
        private void LoadVerticesFromEdge(Object sender, RoutedEventArgs e)
        {
            PolyEdgeInfoExpander expander = sender as PolyEdgeInfoExpander;
            if (expander != null)
            {
                if (!expander.LoadedEdge)
                {
                    expander.LoadedEdge = true;
                    Grid display = expander.Content as Grid;
                    if (display != null)
                    {
                        int widthLabel1, widthX1, widthY1, widthZ1; int widthLabel2, widthX2, widthY2, widthZ2;
                        int columnWidthLabel = 0;
                        int columnWidthX = 0;
                        int columnWidthY = 0;
                        int columnWidthZ = 0;
                        LoadVertex(display, "Start Point", expander.ActiveEdge.StartVertex, false, out widthLabel1, out widthX1, out widthY1, out widthZ1);
                        UpdateMaxWidth(widthLabel1, widthX1, widthY1, widthZ1, ref columnWidthLabel, ref columnWidthX, ref columnWidthY, ref columnWidthZ);
                        LoadVertex(display, "End Point", expander.ActiveEdge.EndVertex, false, out widthLabel2, out widthX2, out widthY2, out widthZ2);
                        UpdateMaxWidth(widthLabel2, widthX2, widthY2, widthZ2, ref columnWidthLabel, ref columnWidthX, ref columnWidthY, ref columnWidthZ);
                        FormatColumnSpacing(display, columnWidthLabel, columnWidthX, columnWidthY, columnWidthZ);
                    }
                }
            }
        }

        /// <summary>
        /// Creates an edge expander indented by the given number of pixels. Its inner grid is
        /// scaled by 1.3 inside the expander's 0.85 scale, so the vertex rows draw at about 1.1
        /// times normal size.
        /// </summary>
        private void LoadEdge(Grid display, int indentationInPixels, IwPolyEdge edge)
        {
            PolyEdgeInfoExpander newEdge = new PolyEdgeInfoExpander();
            newEdge.FontSize = 10;
            newEdge.LayoutTransform = new ScaleTransform(0.85, 0.85);
            newEdge.HeaderPadding = new Thickness(1.0);
            newEdge.Header = "Edge " + edge.UniqueId;
            newEdge.BorderBrush = new System.Windows.Media.SolidColorBrush(Color.FromScRgb(1f, 0f, 0f, .39f));
            newEdge.Margin = new Thickness(indentationInPixels, 0, 0, 0);
            newEdge.Expanded += LoadVerticesFromEdge;
            newEdge.MouseEnter += HoverEdge;
            Grid.SetColumnSpan(newEdge, 8);
            Grid newDisplay = new Grid();
            newDisplay.LayoutTransform=new ScaleTransform(1.3,1.3);
            newEdge.Content = newDisplay;
            newEdge.LoadedEdge = false;
            newEdge.ActiveEdge = edge;
            display.RowDefinitions.Add(new RowDefinition());
            display.RowDefinitions.Last().Height = GridLength.Auto;
            int newRowInd = display.RowDefinitions.Count - 1;
            Grid.SetRow(newEdge, newRowInd);
            Grid.SetColumn(newEdge, 0);
            display.Children.Add(newEdge);
            // It opens at once, loading its vertices, when either expand flag is set or when the
            // top-level edge selection holds exactly one edge.
            if (AlwaysExpand || AlwaysExpandVertices || (m_selPolyEdges != null && m_selPolyEdges.Size < m_expandMidLevel && m_selPolyEdges.Size > 0)) newEdge.IsExpanded = true;
        }

        /// <summary>
        /// Raises each running column maximum to the given width when that width is larger.
        /// </summary>
        private void UpdateMaxWidth(int widthLabel, int widthX, int widthY, int widthZ, ref int columnWidthLabel, ref int columnWidthX, ref int columnWidthY, ref int columnWidthZ)
        {
            if (widthLabel > columnWidthLabel) columnWidthLabel = widthLabel;
            if (widthX > columnWidthX) columnWidthX = widthX;
            if (widthY > columnWidthY) columnWidthY = widthY;
            if (widthZ > columnWidthZ) columnWidthZ = widthZ;
        }

        /// <summary>
        /// Applies widths only to a grid with the eight columns created by LoadVertex. With a digit
        /// spacing of 10, the separators are 5, 7.5, 7.5 and 5 pixels wide, since 10 / 2 uses
        /// integer division.
        /// </summary>
        private void FormatColumnSpacing(Grid display, int columnWidthLabel, int columnWidthX, int columnWidthY, int columnWidthZ)
        {
            if (display.ColumnDefinitions.Count == 8)
            {
                display.ColumnDefinitions[0].Width = new GridLength(columnWidthLabel);
                display.ColumnDefinitions[1].Width = new GridLength(m_digitSpacing / 2);
                display.ColumnDefinitions[2].Width = new GridLength(columnWidthX);
                display.ColumnDefinitions[3].Width = new GridLength(m_digitSpacing * 0.75);
                display.ColumnDefinitions[4].Width = new GridLength(columnWidthY);
                display.ColumnDefinitions[5].Width = new GridLength(m_digitSpacing * 0.75);
                display.ColumnDefinitions[6].Width = new GridLength(columnWidthZ);
                display.ColumnDefinitions[7].Width = new GridLength(m_digitSpacing / 2);
            }
        }
        
        /// <summary>
        /// Pairs a selected graphic object with the ScrollViewer and InfoGrid that show its
        /// details. Callers create and attach both after construction.
        /// </summary>
        private class SelectedObject
        {
            public GraphicObject GraphOBj;
            public ScrollViewer Scrolling;
            public Grid InfoGrid;

            public SelectedObject(GraphicObject obj)
            {
                this.GraphOBj = obj;
            }
        }

        /// <summary>
        /// Face expander that carries its face and whether its edge rows have already been added.
        /// </summary>
        private class PolyFaceInfoExpander : ActiproSoftware.Windows.Controls.AnimatedExpander
        {
           public IwPolyFace ActiveFace;
           public bool LoadedFace;
        }

        /// <summary>
        /// Edge expander that carries its edge, read by hover and vertex editing, and whether its
        /// vertex rows have already been added.
        /// </summary>
        private class PolyEdgeInfoExpander : ActiproSoftware.Windows.Controls.AnimatedExpander
        {
            public IwPolyEdge ActiveEdge;
            public bool LoadedEdge;
        }
    }
}
