/*
 * Routes keyboard, mouse and render events to a stack of top-level command modes, where the top of
 * the stack is the active mode and the pop methods keep the bottom mode in place. Auxiliary modes
 * get mouse and render events first unless the top mode reports itself terminal, and some of them
 * can stop an event from reaching the top mode. Pushing and popping pause, begin, end and restart
 * modes in a fixed order, then rebuild the menu sub-commands by reflection, so key presses and
 * menu clicks can run methods of the current mode. Holding Alt, pressing Space or clicking the
 * middle button switches into or out of a ViewingCommandMode pushed on top.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Reflection;
using TeltaZo.IwGeometry;
using TeltaZo.Power;
using TeltaZo.Power.WindowsInterface;

namespace TeltaZo.Platform
{
   public class CommandModeController
   {
      #region Private Fields

      /// <summary>
      /// Callers must push at least one mode before any event arrives, because every handler peeks
      /// this stack and Stack.Peek throws InvalidOperationException when it is empty.
      /// </summary>
      private Stack<AbstractTopLevelCommandMode> commandModeStack =
         new Stack<AbstractTopLevelCommandMode>();

      // Command modes that need to be processed, but not always be on the
      // mode stack.
      private IwTArray<AbstractTopLevelCommandMode> auxillaryCommandModes =
         new IwTArray<AbstractTopLevelCommandMode>();
      /// <summary>
      /// Rebuilt by SetupMenus from the attributed methods of a command mode, then looked up by
      /// command name in MenuStripClick and by key in KeyDown.
      /// </summary>
      private IwTArray<SubCommand> menuSubCommands = new IwTArray<SubCommand>();
      private IwTArray<SubCommand> propertySubCommands = new IwTArray<SubCommand>();
      private Stopwatch m_spaceBarWatch = new Stopwatch();
      /// <summary>
      /// These fields are static, so the mouse-moved flag and the last pointer position are shared
      /// by every controller instance.
      /// </summary>
      private static Boolean s_mouseMoved;
      private static Double s_mouseX;
      private static Double s_mouseY;
      /// <summary>
      /// True only while viewing mode was entered by holding Alt, so that releasing Alt leaves it
      /// again. Entering by Space clears it, so a viewing mode entered with Space survives an Alt
      /// release.
      /// </summary>
      private static Boolean s_InTempViewMode;

      #endregion Private Fields

      #region Public Constructors

      public CommandModeController()
      {
      }

      #endregion Public Constructors

      #region Private Methods

      /// <summary>
      /// Runs every menu sub-command whose command name equals the sender's ToString text against
      /// the current mode, not just the first match.
      /// </summary>
      private void MenuStripClick(object sender, EventArgs e)
      {
         string commandName = sender.ToString();
         foreach (SubCommand subCommand in this.menuSubCommands)
         {
            if (commandName == subCommand.Command.CommandName)
            {
               subCommand.Execute(CurrentCommandMode);
            }
         }
      }

      private void CheckboxChanged(object sender, EventArgs e)
      {
         string commandName = "";
         foreach (SubCommand subCommand in this.propertySubCommands)
         {
            if (commandName == subCommand.Command.CommandName)
            {
               subCommand.Execute(CurrentCommandMode, false);
            }
         }
      }

      #endregion Private Methods

      #region Public Methods

      /// <summary>
      /// Acts on the shared Global.CommandModeController rather than on this instance. It pushes a
      /// new viewing mode only when one is not already on top, so repeated calls do not stack
      /// viewing modes.
      /// </summary>
      public void ToggleIntoViewingMode()
      {
         var curCommand = Global.CommandModeController.CurrentCommandMode;
         if (!(curCommand is ViewingCommandMode))
         {
            Global.CommandModeController.PushCommandMode(new ViewingCommandMode());
         }
      }

      /// <summary>
      /// Pops only when viewing mode is on top and at least one other mode sits beneath it, so a
      /// viewing mode at the bottom of the stack stays.
      /// </summary>
      public void ToggleOutOfViewingMode()
      {
         var curCommand = Global.CommandModeController.CurrentCommandMode;
         if (curCommand is ViewingCommandMode)
         {
            if (Global.CommandModeController.CommandStackCount > 1)
            {
               Global.CommandModeController.PopCommandMode();
            }
         }
      }

      /// <summary>
      /// Marks the event handled up front and shows a key hint for newly pressed modifier, Tab,
      /// digit and tilde keys. It then handles the Alt and Space viewing toggles, viewport
      /// navigation keys and menu shortcuts before handing the key to the current mode. Navigation
      /// keys and the viewing toggles return early, so the current mode never sees them.
      /// </summary>
      public virtual void KeyDown(object sender, KeyEventArgs e)
      {
         var specialKeyHit = false;
         e.Handled = true;

         var keysHit = new List<object>();
         var ctrlKey = false;
         var shiftKey = false;
         // Key state is read from the native keyboard rather than from e, so keys held before this
         // event are also seen. Auto-repeat events are left out of the hint list but still set the
         // flags.
         if (NativeMethods.IsKeyDown(WindowsKey.ShiftKey))
         {
            if (!e.IsRepeat)
            {
               keysHit.Add(WindowsKey.ShiftKey);
            }
            specialKeyHit = true;
            shiftKey = true;
         }
         if (NativeMethods.IsKeyDown(WindowsKey.ControlKey))
         {
            if (!e.IsRepeat)
            {
               keysHit.Add(WindowsKey.ControlKey);
            }
            ctrlKey = true;
            specialKeyHit = true;
         }
         // Alt does not set specialKeyHit, so it does not block the Space toggle below.
         var altKey = false;
         if (NativeMethods.IsKeyDown(WindowsKey.AltKey))
         {
            altKey = true;
            if (!e.IsRepeat)
            {
               keysHit.Add(WindowsKey.AltKey);
            }
         }
         if (NativeMethods.IsKeyDown(WindowsKey.TabKey))
         {
            if (!e.IsRepeat)
            {
               keysHit.Add(WindowsKey.TabKey);
            }
         }
         if (NativeMethods.IsKeyDown(WindowsKey.Num0))
         {
            if (!e.IsRepeat)
            {
               keysHit.Add(WindowsKey.Num0);
            }
         }
         if (NativeMethods.IsKeyDown(WindowsKey.Num1))
         {
            if (!e.IsRepeat)
            {
               keysHit.Add(WindowsKey.Num1);
            }
         }
         if (NativeMethods.IsKeyDown(WindowsKey.Num2))
         {
            if (!e.IsRepeat)
            {
               keysHit.Add(WindowsKey.Num2);
            }
         }
         if (NativeMethods.IsKeyDown(WindowsKey.Num3))
         {
            if (!e.IsRepeat)
            {
               keysHit.Add(WindowsKey.Num3);
            }
         }
         if (NativeMethods.IsKeyDown(WindowsKey.Num4))
         {
            if (!e.IsRepeat)
            {
               keysHit.Add(WindowsKey.Num4);
            }
         }
         if (NativeMethods.IsKeyDown(WindowsKey.Num5))
         {
            if (!e.IsRepeat)
            {
               keysHit.Add(WindowsKey.Num5);
            }
         }
         if (NativeMethods.IsKeyDown(WindowsKey.Num6))
         {
            if (!e.IsRepeat)
            {
               keysHit.Add(WindowsKey.Num6);
            }
         }
         if (NativeMethods.IsKeyDown(WindowsKey.Num7))
         {
            if (!e.IsRepeat)
            {
               keysHit.Add(WindowsKey.Num7);
            }
         }
         if (NativeMethods.IsKeyDown(WindowsKey.Num8))
         {
            if (!e.IsRepeat)
            {
               keysHit.Add(WindowsKey.Num8);
            }
         }
         if (NativeMethods.IsKeyDown(WindowsKey.Num9))
         {
            if (!e.IsRepeat)
            {
               keysHit.Add(WindowsKey.Num9);
            }
         }
         if (NativeMethods.IsKeyDown(WindowsKey.tilda))
         {
            if (!e.IsRepeat)
            {
               keysHit.Add(WindowsKey.tilda);
            }
         }

         // Only non-repeat presses are listed, so holding a key shows its hint once instead of on
         // every repeat.
         if (keysHit.Count > 0)
         {
            //If any of the numeric keys are hit on the 
            //the key board update the key hint box with
            //the associated label.
            TeltaZo.SubdivisionLibrary.GlobalFramework.UICallback.ShowKey(keysHit);
         }

         // If the alt key is down and we are not in viewing mode already
         // set a flag so that when the alt key is released we will also 
         // be released from this mode.
         AbstractTopLevelCommandMode curCommand;
         if (altKey)
         {
            // If viewing mode is already on top and was entered by Alt, the key is swallowed here.
            // If it was entered by Space or the middle button, the flag is false and processing
            // falls through to the keys below.
            curCommand = Global.CommandModeController.CurrentCommandMode;
            if (!(curCommand is ViewingCommandMode))
            {
               s_InTempViewMode = true;
               ToggleIntoViewingMode();
               return;
            }
            else if (s_InTempViewMode)
               return;
         }

         // Space with neither Shift nor Ctrl toggles viewing mode. Entering this way clears the
         // temporary flag, so releasing Alt later will not pop the mode.
         if (e.Key == Key.Space && !specialKeyHit)
         {
            curCommand = Global.CommandModeController.CurrentCommandMode;
            if (!(curCommand is ViewingCommandMode))
            {
               s_InTempViewMode = false;
               ToggleIntoViewingMode();
               return;
            }
            
            ToggleOutOfViewingMode();
            return;
         }

         // Each arrow press turns the active viewport by 10.0 in the signed direction. Shift
         // rotates about Z instead, passing true for Up/Down and false for Left/Right, and Ctrl is
         // passed through to the horizontal and vertical rotations.
         var delta = 10.0;
         if (e.Key == Key.Right)
         {
            if (shiftKey)
               Global.ActiveViewport.RotateAboutZ(delta, false);
            else
               Global.ActiveViewport.RotateHorizontal(delta, ctrlKey);
            
               return;
         }
         else if (e.Key == Key.Left)
         {
            if (shiftKey)
               Global.ActiveViewport.RotateAboutZ(-delta, false);
            else
               Global.ActiveViewport.RotateHorizontal(-delta, ctrlKey);
            
               return;
         }
         else if (e.Key == Key.Up)
         {
            if (shiftKey)
               Global.ActiveViewport.RotateAboutZ(delta, true);
            else
               Global.ActiveViewport.RotateVertical(delta, ctrlKey);
            
               return;
         }
         else if (e.Key == Key.Down)
         {
            if (shiftKey)
               Global.ActiveViewport.RotateAboutZ(-delta, true);
            else
               Global.ActiveViewport.RotateVertical(-delta, ctrlKey);
            
               return;
         }
         else if (e.Key == Key.Home)
         {
            Global.ActiveViewport.SetPredefinedView(PredefinedViews.Iso);
            return;
         }
         else if (e.Key == Key.PageUp)
         {
            // PageUp halves the camera's target distance and PageDown doubles it, so a distance of
            // 40 becomes 20 or 80.
            var dist = Global.ActiveViewport.Camera.GetTargetDistance();
            Global.ActiveViewport.Camera.SetTargetDistance(dist / 2);
            return;
         }
         else if (e.Key == Key.PageDown)
         {
            var dist = Global.ActiveViewport.Camera.GetTargetDistance();
            Global.ActiveViewport.Camera.SetTargetDistance(dist * 2);
            return;
         }
         else if (e.Key == Key.H)
         {
            // H flips the hover context menu setting and repaints. Unlike the keys above it does
            // not return, so the current mode also receives H.
            Global.PlatformSettings.DisplayHoverContextMenu = !Global.PlatformSettings.DisplayHoverContextMenu;
            Global.RepaintAllViews();
         }
         else
         {
            // Only the first menu sub-command bound to this key runs, and the key then still goes
            // on to the current mode.
            foreach (SubCommand subCommand in this.menuSubCommands)
            {
               if (e.Key == subCommand.Command.Key)
               {
                  subCommand.Execute(CurrentCommandMode);
                  break;
               }
            }
         }


         // Reached only for H, menu shortcuts and unmatched keys, since the returns above keep
         // navigation and toggle keys away from the current mode.
         CurrentCommandMode.KeyDown(sender, e);
      }

      /// <summary>
      /// Handles only the Alt temporary-viewing switch and otherwise forwards the key to the
      /// current mode, with no Space, navigation or menu-shortcut handling.
      /// </summary>
      public virtual void KeyDown(WindowsKey key)
      {
         var keysHit = new List<object>();
         if (NativeMethods.IsKeyDown(WindowsKey.ShiftKey))
         {
            keysHit.Add(WindowsKey.ShiftKey);
         }
         if (NativeMethods.IsKeyDown(WindowsKey.ControlKey))
         {
            keysHit.Add(WindowsKey.ControlKey);
         }
         var altKey = false;
         if (NativeMethods.IsKeyDown(WindowsKey.AltKey))
         {
            altKey = true;
            keysHit.Add(WindowsKey.AltKey);
         }
         if (NativeMethods.IsKeyDown(WindowsKey.TabKey))
         {
         }
         if (NativeMethods.IsKeyDown(WindowsKey.Num0))
         {
         }
         if (NativeMethods.IsKeyDown(WindowsKey.Num1))
         {
         }
         if (NativeMethods.IsKeyDown(WindowsKey.Num2))
         {
         }
         if (NativeMethods.IsKeyDown(WindowsKey.Num3))
         {
         }
         if (NativeMethods.IsKeyDown(WindowsKey.Num4))
         {
         }
         if (NativeMethods.IsKeyDown(WindowsKey.Num5))
         {
         }
         if (NativeMethods.IsKeyDown(WindowsKey.Num6))
         {
         }
         if (NativeMethods.IsKeyDown(WindowsKey.Num7))
         {
         }
         if (NativeMethods.IsKeyDown(WindowsKey.Num8))
         {
         }
         if (NativeMethods.IsKeyDown(WindowsKey.Num9))
         {
         }
         if (NativeMethods.IsKeyDown(WindowsKey.tilda))
         {
         }

         // If the alt key is down and we are not in viewing mode already
         // set a flag so that when the alt key is released we will also 
         // be released from this mode.
         if (altKey)
         {
            var curCommand = Global.CommandModeController.CurrentCommandMode;
            if (!(curCommand is ViewingCommandMode))
            {
               s_InTempViewMode = true;
               ToggleIntoViewingMode();
               return;
            }
            else if (s_InTempViewMode)
               return;
         }

         CurrentCommandMode.KeyDown(key);
      }

      /// <summary>
      /// WPF reports Alt with Key.System, so this catches the Alt release. The native check
      /// confirms Alt is really up before the temporary viewing mode is popped and the flag
      /// cleared, and that release is not passed on to the mode.
      /// </summary>
      public virtual void KeyUp(object sender, KeyEventArgs e)
      {
         if (e.Key == Key.System)
         {
            if (CurrentCommandMode is ViewingCommandMode && s_InTempViewMode)
            {
               if (!NativeMethods.IsKeyDown(WindowsKey.AltKey))
               {
                  ToggleOutOfViewingMode();
                  s_InTempViewMode = false;
                  return;
               }
            }
         }

         CurrentCommandMode.KeyUp(sender, e);
      }

      /// <summary>
      /// Makes the same Alt-release check for any released key, without testing which key it was.
      /// </summary>
      public virtual void KeyUp(WindowsKey key)
      {
         if (CurrentCommandMode is ViewingCommandMode && s_InTempViewMode)
         {
            if (!NativeMethods.IsKeyDown(WindowsKey.AltKey))
            {
               ToggleOutOfViewingMode();
               s_InTempViewMode = false;
               return;
            }
         }
         CurrentCommandMode.KeyUp(key);
      }

      /// <summary>
      /// Unless the top mode is terminal, auxiliary modes draw first. The first one that reports an
      /// object under the cursor stops both the later auxiliaries and the top mode from drawing.
      /// </summary>
      public void Render(Viewport viewport, DrawingMode drawingMode)
      {
         if (!commandModeStack.Peek().IsTerminalCommand())
         {
            // Pre process the Auxillary CommandModes.
            foreach (AbstractTopLevelCommandMode commandMode in this.auxillaryCommandModes)
            {
               commandMode.Render(viewport, drawingMode);
               if (commandMode.ModeObjectUnderCursor)
               {
                  return;
               }
            }
         }

         commandModeStack.Peek().Render(viewport, drawingMode);
      }

      public void MouseMove(object sender, MouseEventArgs e)
      {
         // Position is only tracked until the first move of more than 2 units on either axis. For
         // example, a move from X 100 to 103 differs by 3 and sets the flag, while a move from 100
         // to 102 only updates the stored position.
         if (!s_mouseMoved)
         {
            var mousePos = e.GetPosition(null);
            if (Math.Abs(mousePos.X - s_mouseX) > 2)
            {
               s_mouseMoved = true;
            }
            else if (Math.Abs(mousePos.Y - s_mouseY) > 2)
            {
               s_mouseMoved = true;
            }
            s_mouseX = mousePos.X;
            s_mouseY = mousePos.Y;
         }

         // Same early exit as Render: an auxiliary mode with an object under the cursor keeps the
         // move from the later auxiliaries and from the top mode.
         if (!commandModeStack.Peek().IsTerminalCommand())
         {
            // Pre process the Auxillary CommandModes.
            foreach (AbstractTopLevelCommandMode commandMode in this.auxillaryCommandModes)
            {
               commandMode.MouseMove(sender, e);
               if (commandMode.ModeObjectUnderCursor)
               {
                  return;
               }
            }
         }

         commandModeStack.Peek().MouseMove(sender, e);
      }

      public void MouseDown(object sender, MouseEventArgs e)
      {
         // The middle button only toggles viewing mode and is never passed to the auxiliary or
         // current modes.
         if (e.MiddleButton == MouseButtonState.Pressed)
         {
            var curCommand = Global.CommandModeController.CurrentCommandMode;
            if (curCommand is ViewingCommandMode)
            {
               ToggleOutOfViewingMode();
            }
            else
            {
               ToggleIntoViewingMode();
            }
            return;
         }

         if (!commandModeStack.Peek().IsTerminalCommand())
         {
            // Pre process the Auxillary CommandModes.
            foreach (AbstractTopLevelCommandMode commandMode in this.auxillaryCommandModes)
            {
               commandMode.MouseDown(sender, e);
               // The global selection hits are checked after each auxiliary mode. If the closest
               // hit is a Gizmo, the press stops here and the current mode never sees it.
               if (Global.SelectionHitCount() > 0)
               {
                  var selectHit = Global.GetClosestSelectionHit();
                  var gizmo = selectHit.hitNode as Gizmo;
                  if (gizmo != null)
                  {
                     // At this point don't forward the mouse down computation to
                     // the base command.. we need to make sure the gizmo and the
                     // base command agree about what we're working with.
                     return;
                  }
               }
            }
         }

         CurrentCommandMode.MouseDown(sender, e);
      }

      public void MouseUp(object sender, MouseEventArgs e)
      {
         // Every auxiliary mode gets the release, with no early exit, before the current mode
         // does.
         if (!commandModeStack.Peek().IsTerminalCommand())
         {
            // Pre process the Auxillary CommandModes.
            foreach (AbstractTopLevelCommandMode commandMode in this.auxillaryCommandModes)
            {
               commandMode.MouseUp(sender, e);
            }
         }

         CurrentCommandMode.MouseUp(sender, e);
      }

      /// <summary>
      /// Sets up the panels used on screen for communication with the user.
      /// </summary>
      /// <param name="commandMode">commandMode.</param>
      /// <param name="clearOldPanels">clearOldPanels.</param>
      public void SetupPanels(AbstractTopLevelCommandMode commandMode,
                              bool clearOldPanels)
      {
      }

      /// <summary>
      /// Sets up the menus for the current command mode and any lower command
      /// modes on the stack.
      /// </summary>
      public void SetupCommands()
      {
         // Sub-commands come from the top mode first and then from each auxiliary mode in turn.
         SetupMenus(commandModeStack.Peek(), true);

         // Populate the new UI from any alternate command modes.
         foreach (AbstractTopLevelCommandMode altCommandMode in this.auxillaryCommandModes)
         {
            SetupMenus(altCommandMode, false);
         }
      }

      /// <summary>
      /// Sets up the menus used for communication with the user.
      /// </summary>
      /// <param name="commandMode">commandMode.</param>
      /// <param name="clearOldMenus">clearOldMenus.</param>
      public void SetupMenus(AbstractTopLevelCommandMode commandMode,
                             bool clearOldMenus)
      {
         // Collects every public method of the mode's runtime type, inherited ones included, that
         // carries UICommandAttribute on the method itself; inherit is false, so attributes on
         // overridden base declarations are not found. Only the first such attribute on a method
         // is used.
         menuSubCommands.ReSet();
         Type commandType = commandMode.GetType();
         MethodInfo[] methodInfo = commandType.GetMethods();

         foreach (MethodInfo mi in methodInfo)
         {
            object[] subCommandAttributes =
               mi.GetCustomAttributes(typeof(UICommandAttribute), false);
            if (subCommandAttributes.Length != 0)
            {
               UICommandAttribute subCommandAttribute =
                  (UICommandAttribute)subCommandAttributes[0];
               if (subCommandAttribute != null)
               {
                  menuSubCommands.Add(new SubCommand(mi, subCommandAttribute));
               }
            }
         }
      }

      /// <summary>
      /// Removes all command modes from the auxillary command mode stack.
      /// </summary>
      public void ClearAuxillaryCommandModes()
      {
         // Each auxiliary mode is disposed before the array is emptied, so the removed modes
         // should not be reused afterwards.
         foreach (AbstractTopLevelCommandMode auxillaryCommandMode in auxillaryCommandModes)
         {
            auxillaryCommandMode.Dispose();
         }

         auxillaryCommandModes.ReSet();
      }

      /// <summary>
      /// Adds a Command to the auxillary command mode stack. Note no checking is
      /// done to ensure the command mode has not been added already..
      /// potentially leading to problems if the command modes are not handling
      /// processing properly.
      /// </summary>
      /// <param name="commandMode">commandMode.</param>
      public void AddAuxillaryCommandMode(AbstractTopLevelCommandMode commandMode)
      {
         auxillaryCommandModes.Add(commandMode);
      }

      /// <summary>
      /// Adds a new CommandMode to the top of the stack and begins the mode.
      /// </summary>
      /// <param name="commandMode">commandMode.</param>
      public void PushCommandMode(AbstractTopLevelCommandMode commandMode)
      {
         // Run through the existing modes and ask them to pause until they
         // are repeated on the mode stack..
         if (commandModeStack.Count > 0)
         {
            // Only the current top is paused, because modes deeper in the stack were already
            // paused when a mode was pushed over them.
            AbstractTopLevelCommandMode mode = commandModeStack.Peek();
            mode.PauseMode();
         }

         // Add the command mode to the stack and run it.
         commandModeStack.Push(commandMode);
         // BeginMode runs after the push, so CurrentCommandMode already returns the new mode
         // inside it. Menus are rebuilt last so that they come from the new mode.
         commandMode.BeginMode();

         SetupCommands();
      }

      /// <summary>
      /// Removes the top CommandMode from the stack and ends it.
      /// </summary>
      /// <param name="fullExcape"></param>
      public void PopCommandMode(Boolean fullExcape = false)
      {
         // The bottom mode is never popped. With one mode left, the call only restarts that mode,
         // rebuilds the menus and repaints.
         if (commandModeStack.Count > 1)
         {
            AbstractTopLevelCommandMode commandMode = commandModeStack.Peek();
            // A distributor holding more than one inner mode pops an inner mode and restarts
            // itself, returning without rebuilding menus or repainting. With one inner mode or no
            // manager, a normal pop changes nothing, and only fullExcape removes the distributor
            // itself.
            if (commandMode is VPGACommandModeDistributor)
            {
               VPGACommandModeDistributor distCmdMode = commandMode as VPGACommandModeDistributor;
               if ((distCmdMode.CommandModeMgr != null) && (distCmdMode.CommandModeMgr.StackCount > 1))
               {
                  //Try to pop the command mode off of VPGACommandModeDistributor's local command mode
                  //and if it is empty pop it off of the global command mode.
                  distCmdMode.CommandModeMgr.PopCommandMode();
                  if (commandModeStack.Count > 0)
                  {
                     AbstractTopLevelCommandMode mode = commandModeStack.Peek();
                     mode.RestartMode();
                  }
                  return;
               }
               else if (!fullExcape)
               //If we did not just hit the escape key completely..
               //but popped off of the command mode normally return.
                  return;
            }
            //ignore the fullExcape flag
            commandMode = commandModeStack.Pop();
            // EndMode runs after the removal, so the ending mode is no longer current while it
            // ends.
            commandMode.EndMode();
         }



         if (commandModeStack.Count > 0)
         {
            AbstractTopLevelCommandMode mode = commandModeStack.Peek();
            // The newly exposed mode resumes, which pairs with the PauseMode it received when it
            // was covered.
            mode.RestartMode();
         }

         SetupCommands();
         Global.RepaintAllViews();
      }

      /// <summary>
      /// Completely remove all commands from the command stack.
      /// </summary>
      public void ClearCommandStack()
      {
         // Ends every mode above the bottom one, top first, then restarts the bottom mode and
         // rebuilds the menus. Unlike PopCommandMode, it does not repaint the views.
         while (commandModeStack.Count > 1)
         {
            AbstractTopLevelCommandMode commandMode = commandModeStack.Pop();
            commandMode.EndMode();
         }

         if (CurrentCommandMode != null)
         {
            CurrentCommandMode.RestartMode();
         }

         SetupCommands();
      }

      #endregion Public Methods

      #region Public Properties

      /// <summary>
      /// Returns commandModeStack.Peek directly, so on an empty stack it throws
      /// InvalidOperationException instead of returning null.
      /// </summary>
      public AbstractTopLevelCommandMode CurrentCommandMode
      {
         get { return commandModeStack.Peek(); }
      }

      /// <summary>
      /// Briefly pops the top to look at the mode beneath, then pushes it back, so the stack ends
      /// unchanged. Returns null when only one mode is on the stack.
      /// </summary>
      public AbstractTopLevelCommandMode PreviousCommand
      {
         get
         {
            AbstractTopLevelCommandMode curCommand = commandModeStack.Pop();
            AbstractTopLevelCommandMode prevCommand = null;
            if (commandModeStack.Count > 0)
            {
               prevCommand = commandModeStack.Peek();
            }
            commandModeStack.Push(curCommand);

            return prevCommand;
         }
      }

      /// <summary>
      /// ToggleOutOfViewingMode reads this to avoid popping the last mode.
      /// </summary>
      public int CommandStackCount
      {
         get { return commandModeStack.Count; }
      }

      #endregion Public Properties
   }

}
