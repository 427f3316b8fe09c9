using System.Windows;
using System.Windows.Input;

namespace TeltaZo.Platform
{
    /// <summary>
    /// Hands a viewport control's mouse and keyboard input to Global.CommandModeController, as the
    /// debug window does for its panel (WPFDXWindow). Where the controller has a handler of its
    /// own (keys, button presses, moves) the input goes through it, so the auxiliary command
    /// modes, the gizmos and the middle-button viewing toggle see it before the current mode; the
    /// wheel, double clicks, enter and leave go to the current mode. The control is the sender, so
    /// the modes measure the mouse position in the viewport.
    /// </summary>
    public static class ViewportInput
    {
        public static void Attach(UIElement control)
        {
            control.KeyDown += (sender, e) =>
            {
                // A key bound on the main window (display toggle, select all, invert) is left to
                // the window's input bindings: the controller would mark it handled.
                foreach (InputBinding binding in GlobalUI.InputBindings)
                    if (binding.Gesture.Matches(sender, e))
                        return;
                Global.CommandModeController.KeyDown(sender, e);
            };
            control.KeyUp += (sender, e) => Global.CommandModeController.KeyUp(sender, e);
            control.MouseDown += (sender, e) =>
            {
                // Keys reach the control only while it has the keyboard focus, which the dock
                // site gives to the main window whenever the mouse enters it; a click gives it
                // back to the viewport.
                control.Focus();
                // The second press of a double click is first a double click for the current
                // mode, as WPF raises a control's MouseDoubleClick before its MouseDown handlers.
                if (e.ClickCount == 2)
                    Global.CommandModeController.CurrentCommandMode.MouseDoubleClick(sender, e);
                Global.CommandModeController.MouseDown(sender, e);
            };
            control.MouseUp += (sender, e) => Global.CommandModeController.MouseUp(sender, e);
            control.MouseMove += (sender, e) => Global.CommandModeController.MouseMove(sender, e);
            control.MouseWheel += (sender, e) => Global.CommandModeController.CurrentCommandMode.MouseWheel(sender, e);
            control.MouseEnter += (sender, e) => Global.CommandModeController.CurrentCommandMode.MouseEnter(sender, e);
            control.MouseLeave += (sender, e) => Global.CommandModeController.CurrentCommandMode.MouseLeave(sender, e);
        }
    }
}
