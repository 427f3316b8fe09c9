/*
 * Shows a property grid inside a glass window for editing whatever object is passed to SetObject.
 * The constructor loads the markup, optionally overrides the window's name and title, clears the
 * grid's sort descriptions, and moves focus back to the grid when Return is released. Any property
 * edit repaints every view.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using ActiproSoftware.Windows.Controls.PropertyGrid;
using ActiproSoftware.Windows.Controls;

namespace TeltaZo.Platform
{
    public partial class SWPropGridWindow : GlassWindow
    {
        private const int GWL_STYLE      = -16;
        private const int WS_SYSMENU     = 0x00080000; //The window has a window menu on its title bar. The WS_CAPTION style must also be specified.

        [DllImport("user32.dll")]
        static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        [DllImport("user32.dll", SetLastError = true)]
        static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        /// <summary>
        /// A null argument leaves the Name or Title set by the markup unchanged.
        /// </summary>
        public SWPropGridWindow(string name = null, string title = null)
        {
            InitializeComponent();

            if (name != null)
                this.Name = name;

            if (title != null)
                this.Title = title;

            propertyGrid.SortDescriptions.Clear();

            // Returning focus to the grid on KeyUp, not KeyDown, acts after the key press has been
            // handled.
            propertyGrid.KeyUp += delegate (object source, KeyEventArgs args)
                {
                    if (args.Key == Key.Return)
                        propertyGrid.Focus();
                };
        }

        /// <summary>
        /// A null object is ignored, so the grid keeps showing its previous selection.
        /// </summary>
        public void         SetObject(object obj) { if (obj != null) { propertyGrid.SelectedObject = obj;  } }
        /// <summary>
        /// Every edited property value triggers a repaint of all views so the change shows at once.
        /// </summary>
        private void        propertyGrid_PropertyChanged(object sender, PropertyDataAccessorChangedRoutedEventArgs e) { Global.RepaintAllViews(); }
    }
}
