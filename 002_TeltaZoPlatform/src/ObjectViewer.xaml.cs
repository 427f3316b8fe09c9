/*
 * Shows the open context's graphic object container as a WPF tree and connects tree items to
 * hover, selection and context-menu behaviour in the views. Construction or ResetContainer
 * subscribes to the container's change event, and each change rebuilds the tree through
 * LoadTreeFromContainer, AddContainer and CreateFromNode. Each tree item stores its node in its
 * own Resources dictionary, keyed by the node's runtime type. Every mouse handler reads the node
 * back through GetNodeFromTVItem. Hover state is shared with the rest of the program through
 * Global.ObjectUnderMouse, and every visible change ends with Global.RepaintAllViews.
 */
using System;
using System.Collections;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ActiproSoftware.Windows.Controls.Docking;
using TeltaZo.Power.WindowsInterface;

namespace TeltaZo.Platform
{
    /// <summary>
    /// Interaction logic for ObjectViewer.xaml
    /// </summary>
    public partial class ObjectViewer : ToolWindow
    {
        public PlatformContext Context => Global.OpenContext;
        /// <summary>
        /// Holds the suppression flag for rebuilds: while it is true, container change
        /// notifications are ignored and the tree keeps its old contents until
        /// LoadTreeFromContainer is called directly.
        /// </summary>
        private int Current { get; set; }
        public bool UpdatingDisabled { get; set; }
        public ObjectViewer(DockSite dockSite, string name = null, string title = null) 
            : base(dockSite)
        {
            this.InitializeComponent();
            if (null != name)
                this.Name = name;
            if (null != title)
                this.Title = title;
            // With no open context at construction, nothing is subscribed and the tree stays empty
            // until ResetContainer is called.
            if (null != Context)
            {
                this.Context.GraphicObjContainer.ContainerChanged += new Action<bool>(this.ContainerChanged);
                this.LoadTreeFromContainer();
            }
        }


        /// <summary>
        /// The bool argument is ignored; any change rebuilds the whole tree unless updating is
        /// disabled.
        /// </summary>
        public void ContainerChanged(bool nothing)
            {
            if(!UpdatingDisabled)this.LoadTreeFromContainer();
            }
        /// <summary>
        /// Unlike the constructor, this checks the container for null before subscribing. Each call
        /// adds one more subscription to ContainerChanged.
        /// </summary>
        public void ResetContainer()
            {
                if(this.Context != null && this.Context.GraphicObjContainer != null) 
                    {
                        this.Context.GraphicObjContainer.ContainerChanged += new Action<bool>(this.ContainerChanged);
                        this.LoadTreeFromContainer();
                    }
            }
        public void LoadTreeFromContainer()
            {
                // Clearing first makes each load replace the tree instead of appending a second
                // copy.
                myObjTree.Items.Clear();
                GraphicObjContainer container = Context.GraphicObjContainer;
                AddContainer(container);
            }

        /// <summary>
        /// Builds one root item for the container and one child item for each of its direct
        /// children; grandchildren are not added. A null container leaves the tree empty.
        /// </summary>
        private void AddContainer(Power.Node container)
            {
                if (null == container)
                    return;
                    
                TreeViewItem tvItem = new System.Windows.Controls.TreeViewItem();
                tvItem = CreateFromNode(container);
                // The node is stored under its type key so GetNodeFromTVItem can recover it. This
                // has to happen here, after CreateFromNode, because the handlers attached there
                // read it only when events fire later.
                tvItem.Resources.Add(container.GetType(), container);
                myObjTree.Items.Add(tvItem);
                if (container.Children != null)
                    {
                    for (int i = 0; i < container.Children.Count; i++)
                        {
                        Power.Node child = (Power.Node)container.Children[i];
                        TreeViewItem childItem = CreateFromNode(child);
                        childItem.Resources.Add(child.GetType(), child);
                        tvItem.Items.Add(childItem);
                        }
                    }
            }


      /// <summary>
      /// Builds the item's header as a horizontal icon-plus-text panel and wires the hover and
      /// left-click handlers; it does not store the node on the item.
      /// </summary>
      private TreeViewItem CreateFromNode(Power.Node node)
        {   
            System.Windows.Controls.Image image = new System.Windows.Controls.Image();
            BitmapImage src=new BitmapImage();
            src.BeginInit();
            src.UriSource = GetMyUri(node);
            src.EndInit();
            image.Source=src;
            TextBlock tb = new TextBlock ();
            // The leading space separates the label from the icon.
            tb.Text = " " + node.ToString(); 

            System.Windows.Controls.StackPanel slItem = new System.Windows.Controls.StackPanel (); 
            slItem.Children.Add(image); 
            slItem.Children.Add( tb ); 
            slItem.Orientation = System.Windows.Controls.Orientation.Horizontal; 
            slItem.Margin = new Thickness (3); 

            System.Windows.Controls.TreeViewItem tvItem = 
                    new System.Windows.Controls.TreeViewItem (); 

            // Only graphic objects get a right-click handler, so the container's root item never
            // opens a context menu.
            if ( node as TeltaZo.Platform.GraphicObject != null ) {
                    tvItem.MouseRightButtonUp
                        += new System.Windows.Input.MouseButtonEventHandler (Geom_MouseRightButtonUp); 
            }

            tvItem.Header = slItem; 
            tvItem.IsExpanded = true; 
             tvItem.MouseMove += new System.Windows.Input.MouseEventHandler (tvItem_MouseMove); 
            tvItem.MouseLeave += new System.Windows.Input.MouseEventHandler (tvItem_MouseLeave); 
            tvItem.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(tvItem_MouseLeftButtonUp); 
            tvItem.BorderThickness = new Thickness(1); 
            tvItem.HorizontalContentAlignment = HorizontalAlignment.Left; 
            tvItem.VerticalContentAlignment = VerticalAlignment.Center; 
    
            return tvItem;
        }


            /// <summary>
            /// Matches the exact runtime type, so subclasses fall through to the default. Every
            /// branch, including the fallback, returns the same resource path.
            /// </summary>
            private Uri GetMyUri(Power.Node child)
                {
                     if (child.GetType() == typeof(VPGABrepObject))
                        return new Uri("pack://application:,,,/Resources/box_16.png");
                    if (child.GetType() == typeof(VPGASubDObject))
                        return new Uri("pack://application:,,,/Resources/box_16.png");
                    if (child.GetType() == typeof(GraphicObjContainer))
                        return new Uri("pack://application:,,,/Resources/box_16.png");

                    return new Uri("pack://application:,,,/Resources/box_16.png");
                }

        /// <summary>
        /// The click position is taken relative to the clicked item and passed on. Only Brep and
        /// SubD objects build a context menu; other graphic objects get none.
        /// </summary>
        private void Geom_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
            {
            TreeViewItem itm = (TreeViewItem)sender;
            var variable = (sender as IInputElement);
            var ptn = e.GetPosition(variable);
            Power.Node tvElem = GetNodeFromTVItem(itm);
            if (tvElem as VPGABrepObject == null)
            {
                if (tvElem as VPGASubDObject != null)
                    ((Platform.VPGASubDObject)(tvElem as VPGASubDObject)).LoadNodeContextMenu(ptn.X, ptn.Y, itm);
            }
            else 
                ((Platform.VPGABrepObject)(tvElem as VPGABrepObject)).LoadNodeContextMenu(ptn.X, ptn.Y, itm);
            }

        private void SetSelection_Click(object sender, RoutedEventArgs e)
            {
            var sendr = (MenuItem)sender;
            if (sendr == null)
                return;
            // Walks from the menu item to its ContextMenu, then to the PlacementTarget, which is
            // expected to be the tree item the menu was opened on.
            ContextMenu contextMenu = (ContextMenu)sendr.Parent;
            if (contextMenu == null)
                return;
            TreeViewItem itm = (TreeViewItem)contextMenu.PlacementTarget;
            if (itm == null)
                return;
            Power.Node tvElem = GetNodeFromTVItem(itm);
            if (tvElem as GraphicObject != null)
                tvElem.Edit();
        }

        /// <summary>
        /// With Ctrl held, the object is added to the current selection; otherwise it replaces the
        /// selection.
        /// </summary>
        private void tvItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
            {
            TreeViewItem itm = (TreeViewItem)sender;
            if (itm == null)
                return;
            Power.Node tvElem = GetNodeFromTVItem(itm);
            if (tvElem as GraphicObject != null)
            {  
            SelectAction type = SelectAction.Replace;               
            
            var keyIsDown = NativeMethods.IsKeyDown(WindowsKey.Control);
               if (keyIsDown)
                   type = SelectAction.Add;
            var gobj = tvElem as GraphicObject;
            if (gobj != null)
            {
                Global.OpenContext.ObjectExec.Select(gobj, type);
                // The hover highlight is cleared so the selected object's attributes are refreshed
                // without the hover state, and then all views repaint.
                Global.ObjectUnderMouse = null;
                gobj.SetAllMeshesAttributes(true);
                 Global.RepaintAllViews();
            }
            }
            }

        /// <summary>
        /// Any node whose type is not exactly GraphicObjContainer is cast to GraphicObject. The
        /// highlight and repaint run only when the hovered object changes, so repeated move events
        /// over the same item do not repaint again.
        /// </summary>
        void tvItem_MouseMove(object sender, MouseEventArgs e)
            {
            TreeViewItem tvItm = (TreeViewItem)sender;
            if (tvItm == null)
                return;
            Power.Node tvElem = GetNodeFromTVItem(tvItm);
            if (tvElem != null)
                {
                 if(tvElem.GetType() != typeof(GraphicObjContainer))
                    {
                    GraphicObject grobj = (GraphicObject)tvElem;
                    if (Global.ObjectUnderMouse != grobj)
                        {
                        tvItm.Background = System.Windows.Media.Brushes.Yellow;
                            Global.ObjectUnderMouse = grobj;
                            Global.ObjectUnderMouse.SetAllMeshesAttributes(true);
                            Global.RepaintAllViews();
                            }
                        }
                }
            }
        /// <summary>
        /// Clears the shared hover only if this item's object is the one recorded. This way leaving
        /// a stale item cannot erase a hover that another item has since set. The background is
        /// reset either way.
        /// </summary>
        void tvItem_MouseLeave(object sender, MouseEventArgs e)
            {
            TreeViewItem tvItm = (TreeViewItem)sender;
            if (tvItm == null)
                return;
            Power.Node tvElem = GetNodeFromTVItem(tvItm);
            if (tvElem != null)
                {
                  if(tvElem.GetType() != typeof(GraphicObjContainer))
                    {
                        GraphicObject grobj = (GraphicObject)tvElem;
                        if (Global.ObjectUnderMouse == grobj)
                        {
                            Global.ObjectUnderMouse = null;
                            grobj.SetAllMeshesAttributes(true);
                            Global.RepaintAllViews();
                        }
                        tvItm.Background = System.Windows.Media.Brushes.White;
                    }   
                   }
            }

            /// <summary>
            /// Returns the value of the first entry in the item's Resources. This relies on
            /// AddContainer storing exactly one entry, the node, there.
            /// </summary>
            private Power.Node GetNodeFromTVItem(TreeViewItem itm)
                {
                
                IDictionaryEnumerator en = itm.Resources.GetEnumerator();
                en.MoveNext();
                return (Power.Node)en.Value;
                }
    }
}
