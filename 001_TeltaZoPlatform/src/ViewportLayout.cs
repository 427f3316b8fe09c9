/*
 * Builds the viewports of a layout tab, which is a node container whose children are viewports.
 * InitializeComponent and SetUpPredefinedLayout both go through MakeViewport. That method creates
 * a viewport only when the layout has no active child; otherwise it reuses and renames the active
 * one. Disposal is guarded by a flag, so the base cleanup runs once whether it comes from Dispose
 * or from the finalizer.
 */
#region Using Directives

using System;
using System.Windows;
using System.Windows.Forms;

using TeltaZo.Power;
using TeltaZo.Power.DXControl;
using TeltaZo.IwGeometry;

#endregion

namespace TeltaZo.Platform
{
    /// <summary>
    /// This class defines viewport layouts built upon nested TableLayoutPanels
    /// </summary>
    [Serializable]
    public class ViewportLayout : NodeContainer, IDisposable
    {
        #region Restricted Member Data
        ViewportLayoutType layoutType;

        #endregion

        #region Constructors
        /// <summary>
        /// 
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The flag makes a second Dispose call, such as an explicit call followed by the
            // finalizer, do nothing instead of releasing base resources again.
            if (disposed == false)
            {

                base.Dispose(disposing);

                disposed = true;
            }
        }
        /// <summary>
        /// 
        /// </summary>
        ~ViewportLayout()
        {
            // Passing false tells the dispose path it was reached from finalization rather than
            // from an explicit Dispose call.
            Dispose(false);
        }

        public ViewportLayout(NodeContainer container, string tabName, 
                                ViewportLayoutType layoutType) : base(container)
        {
            this.layoutType = layoutType;
            // The tab name becomes the node Name, which identifies this layout among its
            // container's children.
            Name = tabName;
        }

        #endregion

        #region Required Overrides

        /// <summary>
        /// 
        /// </summary>
        public override void InitializeComponent()
        {
            MakeViewport(0, 0, 0, 0);
        }

        #endregion

        #region Restricted Member Functions

        /// <summary>
        /// Create a table layout that might contain other viewport layouts for the columns
        /// and rows specified.
        /// </summary>
        /// <param name="numberColumns"></param>
        /// <param name="numberRows"></param>
        public void MakeTableLayoutPanel(int numberColumns, int numberRows)
        {
            
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="column"></param>
        /// <param name="row"></param>
        /// <param name="columnSpan"></param>
        /// <param name="rowSpan"></param>
        public void MakeViewport(int column, int row, int columnSpan, int rowSpan)
        {
            Viewport viewport;

            // With no active child, a 500 by 300 viewport at the origin is created and added.
            // Otherwise the active child is reused, and it is initialized only if its Camera is
            // still null, so an already set up viewport is not initialized again.
            if (ActiveChild == null)
            {
                viewport = new Viewport(this, new Point(0, 0), new Size(500, 300));

                AddChild( viewport);
            }
            else
            {
                viewport = ActiveChild as Viewport;

                if (viewport.Camera == null)
                {
                    viewport.InitializeComponent();
                }
            }

            viewport.Name = "View One";
            
            // Making the viewport active sends every later call into the reuse branch. For
            // example, the four MakeViewport calls for FourQuadViewports create at most one
            // viewport.
            ActiveChild = viewport;

        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="layoutType"></param>
        public void SetUpPredefinedLayout(ViewportLayoutType layoutType)
        {
            // A user defined layout is left exactly as it is.
            if (layoutType == ViewportLayoutType.UserDefinedLayout)
                return;

            if (layoutType == ViewportLayoutType.SingleViewport)
            {
                MakeTableLayoutPanel(1, 1);

                MakeViewport( 0, 0, 0, 0);
            }

            // Each layout type is tested separately, but since one value is passed, at most one of
            // these blocks runs per call.
            if (layoutType == ViewportLayoutType.FourQuadViewports)
            {
                MakeTableLayoutPanel(2, 2);
                MakeViewport(0, 0, 0, 0);
                MakeViewport(1, 0, 0, 0);
                MakeViewport(0, 1, 0, 0);
                MakeViewport(1, 1, 0, 0);
            }

            if (layoutType == ViewportLayoutType.BigOnLeft3SmallOnRight)
            {
                MakeTableLayoutPanel(4, 3);
                MakeViewport(2, 0, 0, 0);
                MakeViewport(2, 1, 0, 0);
                MakeViewport(2, 2, 0, 0);
                MakeViewport(0, 0, 3, 3);
            }

            if (layoutType == ViewportLayoutType.BigOnTop7SmallOnBottom)
            {
                MakeTableLayoutPanel(7, 7);
                MakeViewport(0, 1, 0, 0);
                MakeViewport(1, 1, 0, 0);
                MakeViewport(2, 1, 0, 0);
                MakeViewport(3, 1, 0, 0);
                MakeViewport(4, 1, 0, 0);
                MakeViewport(5, 1, 0, 0);
                MakeViewport(6, 1, 0, 0);
                MakeViewport(0, 0, 7, 6);
            }
        }
        #endregion
    }
}
