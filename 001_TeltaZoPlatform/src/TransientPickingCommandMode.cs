using System.ComponentModel.Design;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using TeltaZo.IwGeometry;
using TeltaZo.Power;
using TeltaZo.Power.WindowsInterface;
using TeltaZo.SubdivisionLibrary;
using System;
using System.Collections;
using System.Collections.Generic;

namespace TeltaZo.Platform
{
    /// <summary>
    /// Defines a PickingCommandMode class 
    /// </summary>
    public class TransientPickingCommandMode : PickingCommandMode
    {
        #region Private Fields

        /// <summary>
        /// Kept by MouseMove so Render can draw the hint next to the cursor. Before the first move
        /// nothing is drawn there.
        /// </summary>
        object m_Sender;
        MouseEventArgs m_e;
        public bool donePicking = false;

        // non parameterized ctor
        public TransientPickingCommandMode() : base()
        {
        }

        #endregion

        /// <summary>
        /// Static, so the last constructor given a callback sets it for every instance. The
        /// parameterless constructor leaves it as it was. MouseDown calls it directly, so it must
        /// be set before a left click.
        /// </summary>
        static public UpdateInsertedObjectsCallback UpdateInsertedObjectsEvent;
        // parameterized callback methods
        public TransientPickingCommandMode(UpdateInsertedObjectsCallback InsertCallBack) : base()
        {
            UpdateInsertedObjectsEvent = InsertCallBack;
        }

        #region Public Methods
        /// <summary>
        /// Render method for object
        /// </summary>
        /// <param name="viewport">Viewport to render in</param>
        /// <param name="drawingMode">Drawing mode</param>
        public override void Render(Viewport viewport, DrawingMode drawingMode)
        {
            if (viewport == Global.ActiveViewport && Global.PlatformSettings.DisplayCommandModeText == true)
            {
                string text = "Insertion Command Mode:\n Click Right Button To Exit Mode\n Click Left Button To Pick Object To Insert";
                Global.DxFont.DrawString(null, text, 5, 5, Global.PlatformSettings.TextColor.ToSystemDrawing());

                IInputElement IInputElement = m_Sender as IInputElement;
                Point pt;
                string text_L;
                if (m_e != null)
                {
                    pt = m_e.GetPosition(IInputElement);
                    text_L = "Click Left Button:\n  To Pick Object To Insert";
                    // Drawn 15 pixels right of and 5 below the cursor.
                    Global.DxFont.DrawString(null, text_L, 15 + (int)pt.X, 5 + (int)pt.Y, Global.PlatformSettings.TextColor.ToSystemDrawing());
                }
            }
        }
        #endregion

        #region Mouse Event Handlers
        /// <summary>
        /// Highlights the object under the cursor, without box selection or the
        /// LastObjectUnderMouse check. Views are repainted on every move.
        /// </summary>
        public override void MouseMove(object sender, MouseEventArgs e)
        {
            m_Sender = sender;
            m_e = e;
            IInputElement IInputElement = sender as IInputElement;
            Point pt = e.GetPosition(IInputElement);
            // Hits are cleared so the closest hit comes from this move only.
            Global.ClearSelectionHits();
            // Create a copy of the graphic object container to perform the internal hit testing.
            ArrayList objectsToPick = Global.OpenContext.GraphicObjContainer.Children.Clone() as ArrayList;
            bool didHit = false;

            foreach (GraphicObject obj in objectsToPick)
            {
                if (obj.IsVisible && obj.Pick((int)pt.X, (int)pt.Y))
                {
                    didHit = true;

                    GlobalFramework.UICallback.SetActiveViewportCursor(Cursors.Cross);
                }
            }

            if (!didHit)
            {
                // Stop any object from displaying the highlight color.
                if (Global.ObjectUnderMouse != null)
                {
                    GraphicObject graphObj = Global.ObjectUnderMouse;

                    Global.ObjectUnderMouse = null;

                    // Redraw the object
                    graphObj.SetAllMeshesAttributes(true);

                    Global.RepaintAllViews();
                }

                GlobalFramework.UICallback.SetActiveViewportCursor(Cursors.Arrow);
            }
            else
            {
                // Retrieve a list of all objects that were hit.
                SelectionHit closestHit = Global.GetClosestSelectionHit();

                // Compare the closest hit object with the object currently under the mouse, if they are not equal
                // remove the handling of the older one (and revert the color).
                if (Global.ObjectUnderMouse != null && Global.ObjectUnderMouse != closestHit.hitNode)
                {
                    GraphicObject graphObj = Global.ObjectUnderMouse;

                    Global.ObjectUnderMouse = null;

                    // Redraw the object

                    graphObj.SetAllMeshesAttributes(true);
                }

                // Assign the closest hit object to be the new selection
                Global.ObjectUnderMouse = closestHit.hitNode;

                if (Global.ObjectUnderMouse != null)
                {
                    Global.ObjectUnderMouse.SetAllMeshesAttributes(true);
                }
                Global.RepaintAllViews();
            }

            Global.RepaintAllViews();
        }

        public override void EndMode()
        {
            if (GlobalFramework.UICallback != null)
            {
                GlobalFramework.UICallback.ClearContextMenu(false);
            }

            // Pop all auxillary command modes here.
            if (Global.CommandModeController != null)
            {
                Global.CommandModeController.ClearAuxillaryCommandModes();
            }
        }

        public override void BeginMode()
        {
            base.BeginMode();
        }


        public override void RestartMode()
        {
            // Clear all auxillary command modes and pop on the gizmo command mode.
            // These commands will be popped when the default command mode is restored.
            if (Global.CommandModeController != null)
            {
                Global.CommandModeController.ClearAuxillaryCommandModes();
                Global.CommandModeController.AddAuxillaryCommandMode(new GizmoCommandMode());
            }

            // Reset the object viewer
            if (GlobalFramework.UICallback != null)
            {
                GlobalFramework.UICallback.ResetObjectViewer();
            }
        }

        public override void MouseDown(object sender, MouseEventArgs e)
        {
            // exit if desired

            if (e.RightButton == MouseButtonState.Pressed)
            {
                Global.CommandModeController.PopCommandMode(false);
                Global.RepaintAllViews();
                return;
            }

            // Hits are cleared so the closest hit comes from this click only.
            Global.ClearSelectionHits();
            // Create a copy of the graphic object container to perform the internal hit testing.
            ArrayList objectsToPick = Global.OpenContext.GraphicObjContainer.Children.Clone() as ArrayList;

            Dictionary<GraphicObject, GraphicObject> RefToSubdMap = new Dictionary<GraphicObject, GraphicObject>();
            foreach (GraphicObject obj in objectsToPick)
            {
                if (obj.IsVisible)
                {
                    IInputElement IInputElement1 = sender as IInputElement;
                    Point pt = e.GetPosition(IInputElement1);
                    if (obj.Pick((int)pt.X, (int)pt.Y, obj))
                    {
                        if (obj.ReferenceGeometry != null && !RefToSubdMap.ContainsKey(obj.ReferenceGeometry))
                            RefToSubdMap.Add(obj.ReferenceGeometry, obj);
                    }
                }
            }

            SelectionHit closestHit = Global.GetClosestSelectionHit();

            if (closestHit.hitNode == null)
            {
                GlobalFramework.UICallback.DisplayError("Unable to pick object to insert");
                return;
            }
            Global.RepaintAllViews();
            bool DidObjectinsert;
            // The callback reports through its out parameter whether insertion finished. If not,
            // the mode stays active for another pick.
            UpdateInsertedObjectsEvent(closestHit.hitNode, out DidObjectinsert);

            if (DidObjectinsert)
            {
                Global.CommandModeController.PopCommandMode(false);
            }
        }

        private static void SwapArrayElements(ArrayList array, int index1, int index2)
        {
            object obj = array[index1];

            array[index1] = array[index2];
            array[index2] = obj;
        }
        #endregion

        /// <summary>
        /// The out parameter set to true tells the mode to pop itself.
        /// </summary>
        public delegate void UpdateInsertedObjectsCallback(Node Object, out bool donePicking);
    }
}
