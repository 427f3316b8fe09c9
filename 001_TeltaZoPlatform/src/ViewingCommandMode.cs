/*
 * Turns mouse and keyboard input into camera operations on the global active viewport while a
 * global viewing flag is set. A mouse press picks panning or rotating and starts a camera drag,
 * each move feeds the pointer position to the camera, and the release ends the drag. A right click
 * that does not move the mouse pops this mode off the command mode stack. Number keys save and
 * load camera slots. The modifier-key state stored by the key handlers is later read by the wheel
 * handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TeltaZo.IwGeometry;
using TeltaZo.Power;
using TeltaZo.Power.WindowsInterface;
using TeltaZo.SubdivisionLibrary;
using SlimDX;

namespace TeltaZo.Platform
{
    /// <summary>
    /// A command mode for modifying the view of the scene.
    /// </summary>
    public class ViewingCommandMode : AbstractTopLevelCommandMode
    {
        /// <summary>
        /// Render the viewing command mode.
        /// </summary>
        /// <param name="viewport">The viewport.</param>
        /// <param name="drawingMode">The drawing mode.</param>
        public override void Render(Viewport viewport, DrawingMode drawingMode)
        {
            // Only the active viewport gets the text overlay, but the arcball below is drawn for
            // every call, always from the active viewport's camera rather than from the viewport
            // argument.
            if (viewport == Global.ActiveViewport)
            {
                if (Global.PlatformSettings.DisplayCommandModeText)
                {
                    string commandModeText = "Viewing Command Mode:";
                    // Text is placed in pixels from the top left: the title at (5,5) and the
                    // prompt block indented below it at (15,25).
                    Global.DxFont.DrawString(null, commandModeText, 5, 5, 
                        Global.PlatformSettings.TextColor.ToSystemDrawing());
                }
            
                if (Global.PlatformSettings.DisplayCommandModePrompts)
                {
                    string commandModePrompts = "Rotate: Left Click and Hold\n" + "Move: Right Click and Hold\n"
                                                + "Zoom In/Out: Mouse Wheel\n" + "Center: Left Click On Object\n" 
                                                + "Exit Viewing: Space or MMB\n" + "Save View: Ctrl + (1-9)\n"
                                                + "Load View (0-9)\n" + "Screen Rotate: Arrow Keys\n"
                                                + "Model Rotate: Ctrl+Arrow Keys\n" + "Z Rotate: Shift+Array Keys\n"
                                                + "Iso View: Home Key\n" + "Zoom Up/Down - Page Up/Down";
                    
                    
                    Global.DxFont.DrawString(null, commandModePrompts, 15, 25, 
                        Global.PlatformSettings.TextColor.ToSystemDrawing());
                }
            }

            Global.ActiveViewport.Camera.DrawArcballGeometry();
        }

        public override bool IsTerminalCommand()
        {
            return true;
        }

        /// <summary>
        /// Back view command.
        /// </summary>
        public void BackViewCommand()
        {
            Global.ActiveViewport.SetPredefinedView(PredefinedViews.Back);
        }

        /// <summary>
        /// Left view command.
        /// </summary>
        public void LeftViewCommand()
        {
            Global.ActiveViewport.SetPredefinedView(PredefinedViews.Left);
        }

        /// <summary>
        /// Bottom view command.
        /// </summary>
        public void BottomViewCommand()
        {
            Global.ActiveViewport.SetPredefinedView(PredefinedViews.Bottom);
        }

        /// <summary>
        /// Update command mode when command mode is started.
        /// </summary>
        public override void BeginMode()
        {
            Global.ViewingModeActive = true;
            // The three cursors are static, so they are loaded once, on the first BeginMode of any
            // instance, and then shared; cursor1 alone is the guard. If a conversion does not
            // yield a Cursor, the field stays null.
            if (cursor1 == null)
            {
                CursorConverter cv = new CursorConverter();
                cursor1 = cv.ConvertFromString(@"C:\Windows\Cursors\aero_link_l.cur") as Cursor;
                cursor2 = cv.ConvertFromString(@"C:\Windows\Cursors\aero_move_l.cur") as Cursor;
                cursor3 = cv.ConvertFromString(@"C:\Windows\Cursors\aero_ns_l.cur") as Cursor;
            }

            // Every view is repainted so the overlay text and arcball appear at once.
            Global.RepaintAllViews();
        }

        /// <summary>
        /// Update command mode when command mode is stopped.
        /// </summary>
        public override void EndMode()
        {
            Global.ViewingModeActive = false;

            // The UI callback is checked here but not in the other handlers that use it, so
            // EndMode can run before the UI is attached.
            if (GlobalFramework.UICallback != null)
            {
                GlobalFramework.UICallback.SetActiveViewportCursor(Cursors.Arrow);
            }

            // Stopping the spin thread keeps the camera from spinning on after the mode ends;
            // PauseMode below does the same but leaves the cursor alone.
            Global.ActiveViewport.StopSpinThread();
        }

        /// <summary>
        /// Event handler when command mode is paused.
        /// </summary>
        public override void PauseMode()
        {
            Global.ViewingModeActive = false;
            Global.ActiveViewport.StopSpinThread();
        }

        /// <summary>
        /// Update when a key is pressed.
        /// </summary>
        public override void KeyDown(object sender, KeyEventArgs e)
        {
            // The modifier flags are rebuilt from the live keyboard state on every key event
            // instead of from the event itself, so they stay correct even if an earlier key event
            // was missed.
            ShiftIsDown = false;
            CtrlIsDown = false;
            AltIsDown = false;

            if (NativeMethods.IsKeyDown(WindowsKey.ShiftKey))
            {
                ShiftIsDown = true;
            }

            if (NativeMethods.IsKeyDown(WindowsKey.ControlKey))
            {
                CtrlIsDown = true;
            }

            if (NativeMethods.IsKeyDown(WindowsKey.AltKey))
            {
                AltIsDown = true;
            }
            
            // If ctrl key is down, save off the current camera
            if (CtrlIsDown)
            {
                // Ctrl plus a digit from 1 to 9 stores the current camera in that slot. Ctrl+0
                // does nothing, so slot 0 is never written here.
                if (e.Key == Key.D1)
                {
                    Global.ActiveViewport.SaveUserCamera(1);
                }

                if (e.Key == Key.D2)
                {
                    Global.ActiveViewport.SaveUserCamera(2);
                }

                if (e.Key == Key.D3)
                {
                    Global.ActiveViewport.SaveUserCamera(3);
                }

                if (e.Key == Key.D4)
                {
                    Global.ActiveViewport.SaveUserCamera(4);
                }

                if (e.Key == Key.D5)
                {
                    Global.ActiveViewport.SaveUserCamera(5);
                }

                if (e.Key == Key.D6)
                {
                    Global.ActiveViewport.SaveUserCamera(6);
                }

                if (e.Key == Key.D7)
                {
                    Global.ActiveViewport.SaveUserCamera(7);
                }

                if (e.Key == Key.D8)
                {
                    Global.ActiveViewport.SaveUserCamera(8);
                }

                if (e.Key == Key.D9)
                {
                    Global.ActiveViewport.SaveUserCamera(9);
                }
            }

            // if ctrl key is not pressed, load the chosen saved camera
            if (!CtrlIsDown)
            {
                // Digit 0 restores slot 0 without saving first. Digits 1 to 9 first save the
                // current camera into slot 0 and then load their slot, so after pressing 3,
                // pressing 0 brings back the view from just before 3 was pressed.
                if (e.Key == Key.D0)
                {
                    Global.ActiveViewport.LoadUserCamera(0);
                }

                if (e.Key == Key.D1)
                {
                    Global.ActiveViewport.SaveUserCamera(0);
                    Global.ActiveViewport.LoadUserCamera(1);
                }

                if (e.Key == Key.D2)
                {
                    Global.ActiveViewport.SaveUserCamera(0);
                    Global.ActiveViewport.LoadUserCamera(2);
                }

                if (e.Key == Key.D3)
                {
                    Global.ActiveViewport.SaveUserCamera(0);
                    Global.ActiveViewport.LoadUserCamera(3);
                }

                if (e.Key == Key.D4)
                {
                    Global.ActiveViewport.SaveUserCamera(0);
                    Global.ActiveViewport.LoadUserCamera(4);
                }

                if (e.Key == Key.D5)
                {
                    Global.ActiveViewport.SaveUserCamera(0);
                    Global.ActiveViewport.LoadUserCamera(5);
                }

                if (e.Key == Key.D6)
                {
                    Global.ActiveViewport.SaveUserCamera(0);
                    Global.ActiveViewport.LoadUserCamera(6);
                }

                if (e.Key == Key.D7)
                {
                    Global.ActiveViewport.SaveUserCamera(0);
                    Global.ActiveViewport.LoadUserCamera(7);
                }

                if (e.Key == Key.D8)
                {
                    Global.ActiveViewport.SaveUserCamera(0);
                    Global.ActiveViewport.LoadUserCamera(8);
                }

                if (e.Key == Key.D9)
                {
                    Global.ActiveViewport.SaveUserCamera(0);
                    Global.ActiveViewport.LoadUserCamera(9);
                }
            }
        }

        /// <summary>
        /// Update when a key is no longer pressed.
        /// </summary>
        public override void KeyUp(object sender, KeyEventArgs e)
        {
            // Re-reading the keys on release clears a flag once its key goes up, which matters to
            // MouseWheel, where ShiftIsDown picks the wheel behaviour.
            ShiftIsDown = false;
            CtrlIsDown = false;
            AltIsDown = false;

            if (NativeMethods.IsKeyDown(WindowsKey.ShiftKey))
            {
                ShiftIsDown = true;
            }

            if (NativeMethods.IsKeyDown(WindowsKey.ControlKey))
            {
                CtrlIsDown = true;
            }

            if (NativeMethods.IsKeyDown(WindowsKey.AltKey))
            {
                AltIsDown = true;
            }
        }


        /// <summary>
        /// Returns the pointer position in the sender's own coordinates, which the camera calls
        /// need as integer pixels.
        /// </summary>
        private Point GetPointFromEvent(object sender, MouseEventArgs e)
        {
            Point pt = new Point();

            if (sender is IInputElement)
            {
                IInputElement inputElement = sender as IInputElement;
                // WPF elements take the position recorded in the event, relative to the element.
                pt = e.GetPosition(inputElement);
            }
            else if (sender is System.Windows.Forms.Control)
            {
                System.Windows.Forms.Control control = sender as System.Windows.Forms.Control;
                // WinForms controls read the current global mouse position at handling time and
                // convert it to client coordinates, because they take no WPF event position.
                System.Drawing.Point pts = control.PointToClient(System.Windows.Forms.Control.MousePosition);
                pt = new Point(pts.X, pts.Y);
            }

            // Any other sender gives (0,0).
            return pt;
        }

        /// <summary>
        /// Update when the mouse is pressed.
        /// </summary>
        public override void MouseDown(object sender, MouseEventArgs e)
        {
            // The pressed buttons are remembered so that MouseUp can tell a release of a button
            // pressed in this mode from a release of one pressed elsewhere.
            RightMouseWentDown = e.RightButton == MouseButtonState.Pressed;
            LeftMouseWentDown = e.LeftButton == MouseButtonState.Pressed;
            MiddleMouseWentDown = e.MiddleButton == MouseButtonState.Pressed;

            Global.ActiveViewport.StopSpinThread();
            // MouseMove sets this again, so MouseUp can detect a click that did not move.
            MouseHasMoved = false;

            // Right takes precedence over left. A middle-only press keeps the default of Rotating.
            DynamicMode mode = DynamicMode.Rotating;
            if (e.RightButton == MouseButtonState.Pressed)
            {
                mode = DynamicMode.Panning;
            }
            else if (e.LeftButton == MouseButtonState.Pressed)
            {
                mode = DynamicMode.Rotating;
            }

            // construct a point in the right coordinate system
            Point pt = GetPointFromEvent(sender, e);

            Global.ActiveViewport.Camera.OnBegin((int)pt.X, (int)pt.Y, mode);
        }

        /// <summary>
        /// Update when the mouse button is released.
        /// </summary>
        public override void MouseUp(object sender, MouseEventArgs e)
        {
            // A button counts as released here only if it is released now and was pressed in this
            // mode's MouseDown. The middle result is not used below.
            bool isLeftButtonDown = ((e.LeftButton == MouseButtonState.Released) && LeftMouseWentDown);
            bool isRightButtonDown = ((e.RightButton == MouseButtonState.Released) && RightMouseWentDown);
            bool isMiddleButtonDown = e.MiddleButton == MouseButtonState.Released;

            LeftMouseWentDown = RightMouseWentDown = MiddleMouseWentDown = false;
            // The camera's dynamic mode is read before OnEnd is called. A left release is passed
            // on as true only when no drag operation is active.
            if (Global.ActiveViewport.Camera.dynamicMode != DynamicMode.None)
            {
                isLeftButtonDown = false;
            }

            // A right release counts only while the camera is still panning, which is the mode
            // MouseDown picks for the right button.
            if (Global.ActiveViewport.Camera.dynamicMode != DynamicMode.Panning)
            {
                isRightButtonDown = false;
            }

            // construct a point in the right coordinate system
            Point pt = GetPointFromEvent(sender, e);

            // The left-release flag is the third argument, so the camera can treat a left click
            // that did not drag differently from the end of a drag.
            Global.ActiveViewport.Camera.OnEnd((int)pt.X, (int)pt.Y, isLeftButtonDown);

            // a right click without moving the mouse leaves the viewing mode
            if (isRightButtonDown && !MouseHasMoved)
            {
                // Example: right button down, then up with no MouseMove in between, gives
                // isRightButtonDown true and MouseHasMoved false, so this mode is popped and every
                // view is repainted without it.
                Global.CommandModeController.PopCommandMode(false);
                Global.RepaintAllViews();
            }
        }

        /// <summary>
        /// Event handler for when the mouse is hovered.
        /// </summary>
        public override void MouseHover(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Update when the mouse wheel is rolled.
        /// </summary>
        public override void MouseWheel(object sender, MouseWheelEventArgs e)
        {
            int change = e.Delta;

            // construct a point in the right coordinate system
            Point pt = GetPointFromEvent(sender, e);

            // Shift is passed to the camera to change how the wheel acts, and the arcball is
            // redrawn only in that case. A full repaint follows either way.
            Global.ActiveViewport.Camera.MouseWheel(change, (int)pt.X, (int)pt.Y, ShiftIsDown);

            if (ShiftIsDown)
            {
                Global.ActiveViewport.Camera.DrawArcballGeometry();
            }

            Global.RepaintAllViews();
        }

        /// <summary>
        /// Update when the mouse is clicked.
        /// </summary>
        public override void MouseClick(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Change the mouse cursor based on the current viewport.
        /// </summary>
        public void SetCursor(object sender, MouseEventArgs e)
        {
            // construct a point in the right coordinate system
            Point pt = GetPointFromEvent(sender, e);

            // The camera decides from the pointer position which operation a drag would start
            // there, and the cursor shows that operation in advance.
            ViewingOperationType operation = Global.ActiveViewport.Camera.GetViewingOperationType((int)pt.X, (int)pt.Y);

            if (operation == ViewingOperationType.Rotating)
            {
                    // Cursor1 marks rotating, cursor2 panning and cursor3 screen rotation. Any
                    // other operation type leaves the current cursor unchanged.
                    GlobalFramework.UICallback.SetActiveViewportCursor(cursor1);
            }

            if (operation == ViewingOperationType.Panning)
            {
                GlobalFramework.UICallback.SetActiveViewportCursor(cursor2);
            }

            if (operation == ViewingOperationType.ScreenRotation)
            {
                GlobalFramework.UICallback.SetActiveViewportCursor(cursor3);
            }
        }
        static ViewingCommandMode()
        {
            
        }
        /// <summary>
        /// Update the mouse when it is moved.
        /// </summary>
        public override void MouseMove(object sender, MouseEventArgs e)
        {
            // This flag is set on any move, even with no active viewport, so a move between press
            // and release always stops a right click from leaving the mode.
            MouseHasMoved = true;
            if (Global.ActiveViewport == null)
            {
                return;
            }

            // Moving the mouse cancels any spin the camera has going.
            Global.ActiveViewport.Camera.Spinning = false;
            // While the camera is dragged each move drives the camera; otherwise the move only
            // updates the hover cursor.
            if (Global.ActiveViewport.Camera.IsBeingDragged)
            {
                // do a dynamic viewing operation
                double count = 0.2;
                double t = 1.0;

                // The loop body runs once, with i = 1, so count is 1.0 and t is 1 minus
                // ComputeBlend(1.0, 2, 1.0, 1.0); the starting values of count and t are replaced
                // before use.
                for (int i = 1; i <= 1; i++)
                {
                    count = (double)i * 1.0D / 1.0D;
                    t = 1 - TeltaZo.IwGeometry.IwMath.ComputeBlend(count, 2, 1.0, 1.0);

                    // construct a point in the right coordinate system
                    Point pt = GetPointFromEvent(sender, e);
                    // OnMove receives the current pointer position and the weight t, and every
                    // view is repainted after each step so the dynamic view follows the mouse.
                    Global.ActiveViewport.Camera.OnMove((int)pt.X, (int)pt.Y, t);
                    Global.RepaintAllViews();
                }
            }
            else
            {
                SetCursor(sender, e);
            }
        }

        /// <summary>
        /// Event handler for a mouse double click.
        /// </summary>
        public override void MouseDoubleClick(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Change the mouse cursor when the mouse enters the viewport.
        /// </summary>
        public override void MouseEnter(object sender, EventArgs e)
        {
            // The event is cast to MouseEventArgs so that SetCursor can get a pointer position.
            MouseEventArgs mvgArgs = e as MouseEventArgs;
            SetCursor(sender, mvgArgs);
        }

        /// <summary>
        /// Change the mouse courser when the mouse leaves the viewport.
        /// </summary>
        public override void MouseLeave(object sender, EventArgs e)
        {
            // Leaving the viewport restores the arrow, so the viewing cursors only appear over it.
            GlobalFramework.UICallback.SetActiveViewportCursor(System.Windows.Input.Cursors.Arrow);
        }

        /// <summary>
        /// The modifier flags are public and are rewritten on every KeyDown and KeyUp from the live
        /// key state.
        /// </summary>
        public bool CtrlIsDown;
        public bool AltIsDown;
        public bool ShiftIsDown;
        /// <summary>
        /// These are per-instance state shared by MouseDown, MouseMove and MouseUp to recognise a
        /// click in this mode; MouseUp clears the button flags after reading them.
        /// </summary>
        private bool MouseHasMoved;
        private bool LeftMouseWentDown;
        private bool RightMouseWentDown;
        private bool MiddleMouseWentDown;

        /// <summary>
        /// The cursors are static, so every instance shares them; they stay null until BeginMode
        /// loads them.
        /// </summary>
        static Cursor cursor1;
        static Cursor cursor2;
        static Cursor cursor3;
    }
}
