/*
 * Base class for interactive command modes that the global command-mode controller keeps on a
 * stack, with the current mode receiving keyboard and mouse input through the virtual handlers.
 * Most default handlers only log to the console, and subclasses override the ones they need.
 * Shared commands, bound to keys by UICommand attributes, pop this mode (Escape), push or pop
 * viewing and gizmo modes (Space, G), delete through named UI callback commands, set preset views,
 * and frame the active camera. Key presses build up keyboardString. Enter hands that text to
 * EnterString, which subclasses override to interpret it, and every change to the buffer repaints
 * all views.
 */
using System;
using System.Text;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using WPF = System.Windows.Controls;
using TeltaZo.IwGeometry;
using TeltaZo.Power;
using SD = System.Drawing;

namespace TeltaZo.Platform
{
	public abstract class AbstractTopLevelCommandMode : GraphicObject
	{
		public abstract void BeginMode();
		public abstract void EndMode();

		/// <summary>
		/// Pause and restart are optional hooks with empty defaults, unlike BeginMode and EndMode,
		/// which every concrete mode must supply.
		/// </summary>
		public virtual void PauseMode()
		{
		}
		public virtual void RestartMode()
		{
		}
		/// <summary>
		/// Defaults to false; a subclass overrides it to report itself as a terminal command.
		/// </summary>
		public virtual bool IsTerminalCommand()
		{
			return false;
		}
		/// <summary>
		/// Subclasses set this while the cursor is over an object the mode handles.
		/// GizmoCommandMode sets it from its hover test on each move and reads it to decide whether
		/// to draw its help text.
		/// </summary>
		public bool ModeObjectUnderCursor
		{
			get
			{
				return modeObjectUnderCursor;
			}
			set
			{
				modeObjectUnderCursor = value;
			}
		}
		[UICommand(
			 UICommandType.Command,
			 "Mode Operations",
			 "Exit Mode (Escape/RightClick)",
			 Key.Escape,
			 "Exits current mode and returns to previous mode")]
		public void ExitCurrentMode()
		{
			// Pending typed text is dropped before the mode is popped. RemoveCurrentMode clears
			// the buffer as well.
			keyboardString.Clear();
			RemoveCurrentMode();
		}
		[UICommand(
			UICommandType.Command,
			"Delete Operation",
			"Delete Objects or Sub-Objects",
			Key.Delete,
			"Delete Objects or Sub-Objects")]
		public void DeleteObjectsOrSubObjects()
		{
			// The sub-object geometry delete is tried first, with deleting whole selected objects
			// as the fallback. If neither command can run, the key does nothing.
			if (SubdivisionLibrary.GlobalFramework.UICallback.CanExecuteCommand("GeomDeleteCommand"))
			{
				SubdivisionLibrary.GlobalFramework.UICallback.ExecuteCommand("GeomDeleteCommand");
			}
			else if (SubdivisionLibrary.GlobalFramework.UICallback.CanExecuteCommand("DeleteSelectedObjectsCommand"))
			{
				SubdivisionLibrary.GlobalFramework.UICallback.ExecuteCommand("DeleteSelectedObjectsCommand");
			}
		}

		[UICommand(
				 UICommandType.Command,
				 "Mode Operations",
				 "Toggle Viewing Mode (Space)",
				 Key.Space,
				 "Toggles Viewing Mode")]
		public void ToggleViewingMode()
		{
			AbstractTopLevelCommandMode curCommand = Global.CommandModeController.CurrentCommandMode;
			if (curCommand is ViewingCommandMode)
			{
				// A pop happens only when more than one mode is stacked, so Space never removes
				// the last remaining mode.
				if (Global.CommandModeController.CommandStackCount > 1)
				{
					Global.CommandModeController.PopCommandMode(false);
				}
			}
			else{
				// A fresh ViewingCommandMode is created on each push, so no per-instance state
				// carries over between toggles.
				Global.CommandModeController.PushCommandMode(new ViewingCommandMode());
			}
		}

		[UICommand(
				 UICommandType.Command,
				 "Mode Operations",
				 "Toggle Gizmo Mode (G)",
				 Key.G,
				 "Toggles Gizmo Mode")]
		public void ToggleGizmoMode()
		{
			// Works the same way as ToggleViewingMode: G pops an active gizmo mode only if another
			// mode lies beneath it, and otherwise pushes a new one.
			AbstractTopLevelCommandMode curCommand = Global.CommandModeController.CurrentCommandMode;
			if (curCommand is GizmoCommandMode)
			{
				if (Global.CommandModeController.CommandStackCount > 1)
				{
					Global.CommandModeController.PopCommandMode(false);
				}
			}
			else{
				Global.CommandModeController.PushCommandMode(new GizmoCommandMode());
			}
		}


         /// <summary>
         /// These four methods each set the active viewport to one preset view; unlike the commands
         /// above, they carry no UICommand attribute.
         /// </summary>
         public void TopViewCommand()
        {
            Global.ActiveViewport.SetPredefinedView(PredefinedViews.Top);
        }
        public void FrontViewCommand()
        {
            Global.ActiveViewport.SetPredefinedView(PredefinedViews.Front);
        }
        public void RightViewCommand()
        {
            Global.ActiveViewport.SetPredefinedView(PredefinedViews.Right);
        }
        public void IsoViewCommand()
        {
            Global.ActiveViewport.SetPredefinedView(PredefinedViews.Iso);
        }


		#region Zoom

		public void ZoomAll()
			{
				Zoom(false);
			}

			public void ZoomSelected()
			{
				Zoom(true);
			}

			/// <summary>
			/// Collects world-space bounding boxes of visible nodes into one extent: the selected
			/// graphic nodes when selectedOnly is true, otherwise every child of the open context's
			/// graphic object container. Hidden nodes never widen the framed region.
			/// </summary>
			public void Zoom(bool selectedOnly)
			{
				IwExtent3d box;
				box = new IwExtent3d();
				box.Init();

				if (selectedOnly)
				{
					IwTArray<GraphicNode> selectedNodes = (Global.OpenContext.ObjectExec.CurrentSelection as ObjectSelection).GetSelectedGraphicNodes();
					foreach (GraphicNode node in selectedNodes)
					{
						if (node.IsVisible)
						{
							// Union passes its result back through the ref argument into box
							// itself, so the extent grows with each node.
							box.Union(node.WorldSpaceBoundingBox, ref box);
						}
					}
				}
				else
				{
					foreach (GraphicObject node in Global.OpenContext.GraphicObjContainer.Children)
					{
						if (node.IsVisible)
						{
							box.Union(node.WorldSpaceBoundingBox, ref box);
						}
					}
				}

				{
					IwVector3d center;
					double radius;
					// The camera is framed from a bounding sphere of the combined box rather than
					// from the box, using the sphere's centre and radius, and then all views
					// repaint.
					box.ComputeSphereBound(out center, out radius);
					Global.ActiveViewport.Camera.CenterAndFillView(center, radius);
					Global.RepaintAllViews();
				}
			}
		#endregion Zoom

		/// <summary>
		/// Defaults to logging the submitted text; GizmoCommandMode overrides it to parse a number
		/// for the hovered gizmo.
		/// </summary>
		public virtual void EnterString(string enteredString)
		{
			Console.WriteLine("Number Entered = {0}", enteredString);
		}

		#region Keyboard Handlers

		public virtual void KeyDown(Object sender, KeyEventArgs e)
		{
			Console.WriteLine("KeyPress -sender={0}, event={1}", sender, e);
			// Enter submits and clears the buffer.
			if (e.Key == Key.Enter)
			{
				// For example, NumPad1, OemPeriod, NumPad5 then Enter passes "1.5" here, and the
				// buffer is then emptied for the next entry.
				EnterString(keyboardString.ToString());
				keyboardString.Clear();
				Global.RepaintAllViews();
			}
			else if (e.Key == Key.Back)
			{
				// Backspace on an empty buffer leaves it empty but still repaints.
				if (keyboardString.Length > 0)
				{
					keyboardString.Remove(keyboardString.Length - 1, 1);
				}
				Global.RepaintAllViews();
			}
			else
			{
				KeyConverter k = new KeyConverter();
				// Keypad digits are appended as digits, and the period, comma and minus keys as
				// their characters. Any other key is appended by its converter name.
				string keyText = k.ConvertToString(e.Key);
				if (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
				{
					// NumPad0 to NumPad9 are consecutive Key values, so subtracting NumPad0 gives
					// the digit: NumPad7 yields "7".
					keyText = (e.Key - Key.NumPad0).ToString();
				}
				else if (e.Key == Key.OemPeriod || e.Key == Key.Decimal)
				{
					keyText = ".";
				}
				else if (e.Key == Key.OemComma)
				{
					keyText = ",";
				}
				else if (e.Key == Key.OemMinus || e.Key == Key.Subtract)
				{
					keyText = "-";
				}
				keyboardString.Append(keyText);
				Global.RepaintAllViews();
			}
		}

		/// <summary>
		/// The WindowsKey overloads of KeyDown and KeyUp are empty hooks for subclasses.
		/// </summary>
		public virtual void KeyDown(Power.WindowsInterface.WindowsKey e)
		{
		}

		/// <summary>
		/// The buffer is edited on KeyDown only, so a release leaves it as it is.
		/// </summary>
		public virtual void KeyUp(Object sender, KeyEventArgs e)
		{
			Console.WriteLine("KeyUp - sender={0}, event={1}", sender, e);
		}

		public virtual void KeyUp(Power.WindowsInterface.WindowsKey e)
		{
		}

		/// <summary>
		/// Typed-input buffer. Within this class KeyDown appends to it and trims it, while Enter,
		/// ExitCurrentMode and RemoveCurrentMode clear it.
		/// </summary>
		public StringBuilder keyboardString = new StringBuilder();

		#endregion Keyboard Handlers

		#region Mouse Functions

		//////////////////////////////////////////
		// WindowMouse Events and Methods
		//////////////////////////////////////////

		public virtual void MouseDown(Object sender, MouseEventArgs e)
		{
			Console.WriteLine("MouseDown - sender={0}, event={1}", sender, e);
		}

		/// <summary>
		/// The coordinate overloads default to a left click when no button flags are passed.
		/// </summary>
		public virtual void MouseDown(int x, int y, bool leftClick = true, bool rightClick = false, bool middleClick = false)
		{
			Console.WriteLine("MouseDown - x={0}, y={1}", x, y);
		}

		public virtual void MouseUp(Object sender, MouseEventArgs e)
		{
			Console.WriteLine("MouseUp - sender={0}, event={1}", sender, e);
		}

		public virtual void MouseUp(int x, int y, bool leftClick = true, bool rightClick = false, bool middleClick = false)
		{
			Console.WriteLine("MouseUp - x={0}, y={1}", x, y);
		}

		public virtual void MouseHover(Object sender, EventArgs e)
		{
			Console.WriteLine("MouseHover - sender={0}, event={1}", sender, e);
		}

		public virtual void MouseWheel(Object sender, MouseWheelEventArgs e)
		{
			Console.WriteLine("MouseWheel - sender={0}, event={1}", sender, e);
		}

		public virtual void MouseClick(Object sender, MouseEventArgs e)
		{
			Console.WriteLine("MouseClick - sender={0}, event={1}", sender, e);
		}

		public virtual void MouseMove(Object sender, MouseEventArgs e)
		{
		}

		public virtual void MouseMove(int x, int y)
		{
		}

		public virtual void MouseDoubleClick(Object sender, MouseEventArgs e)
		{
			Console.WriteLine("MouseDoubleClick - sender={0}, event={1}", sender, e);
		}

		public virtual void MouseDoubleClick(int x, int y, bool leftClick = true, bool rightClick = false, bool middleClick = false)
		{
			Console.WriteLine("MouseDoubleClick - x={0}, y={1}", x, y);
		}

		public virtual void MouseEnter(Object sender, EventArgs e)
		{
		}
		public virtual void MouseLeave(Object sender, EventArgs e)
		{
		}
		#endregion Mouse Functions

		/// <summary>
		/// Pops unconditionally, unlike the toggles, which check the stack depth first. It clears
		/// the buffer and repaints after the pop.
		/// </summary>
		public void RemoveCurrentMode()
		{
			keyboardString.Clear();
			Global.CommandModeController.PopCommandMode(true);
			Global.RepaintAllViews();
		}
		/// <summary>
		/// Starts false and stays so until a subclass sets it.
		/// </summary>
		private bool modeObjectUnderCursor = false;
	}
}
