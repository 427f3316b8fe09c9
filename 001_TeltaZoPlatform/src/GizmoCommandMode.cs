/*
 * Command mode for editing through on-screen gizmos. Mouse presses, moves, releases, wheel steps
 * and double-clicks go to the open context's gizmo container with viewport pixel coordinates, and
 * the handlers return early while no context is open. Each move refreshes ModeObjectUnderCursor
 * from the container's hover test, and Render uses that flag to draw a help text in the active
 * viewport only. When Enter is pressed, the first number in the typed text goes to the gizmo under
 * the cursor. The checkbox settings are static and are shared by every instance.
 */
using System;

using System.Windows.Controls;
using System.Windows.Input;


using WPF = System.Windows.Controls;
using TeltaZo.IwGeometry;
using TeltaZo.Power;
using SD = System.Drawing;

namespace TeltaZo.Platform
{
	public class GizmoCommandMode : AbstractTopLevelCommandMode
	{
		public GizmoCommandMode()
		{
		}

		/// <summary>
		/// Because these settings are static, they survive ToggleGizmoMode creating a new instance
		/// on each push.
		/// </summary>
		[UICommand(
						UICommandType.CheckBox,
						"Settings",
						"Editing Gizmos",
						Key.None,
						"Display Editing Gizmos if this is checked")]
		public static bool DisplayEditingGizmos
		{
			get
			{
				return displayEditingGizmos;
			}
			set
			{
				displayEditingGizmos = value;
			}
		}

		[UICommand(
						UICommandType.CheckBox,
						"Settings",
						"Minimal Gizmos",
						Key.None,
						"Display Minimal Editing Gizmos if this is checked")]
		public static bool MinimalEditingGizmos
		{
			get
			{
				return (minimalEditingGizmos);
			}
			set
			{
				minimalEditingGizmos = value;
			}
		}

		[UICommand(
						UICommandType.CheckBox,
						"Settings",
						"Transform Gizmos",
						Key.None,
						"Display Transform Gizmos if this is checked")]
		public static bool DisplayTransformGizmos
		{
			get
			{
				return displayTransformGizmos;
			}
			set
			{
				displayTransformGizmos = value;
			}
		}

		[UICommand(
						UICommandType.Command,
						"Gizmo Tools",
						"Inferencing Toggle (O)",
						Key.O,
						"Toggles 3D Inferencing")]
		public void InferencingToggle()
		{
			Global.InferencingEngine.InferencingOn = !Global.InferencingEngine.InferencingOn;
		}

		[UICommand(
						UICommandType.Command,
						"Gizmo Tools",
						"Inference Unselected",
						Key.O,
						"Use Unselected Object for Inferencing")]
		public void InferenceUnselected()
		{
			// The inference set is rebuilt on each call from children of the graphic container
			// that are not selected and are VPGABrepObject. Inferencing is then switched on
			// whatever its earlier state.
			Global.InferencingEngine.Clear();

			foreach (GraphicObject n in Global.OpenContext.GraphicObjContainer.Children)
			{
				if (!Global.OpenContext.ObjectExec.IsSelected(n.UniqueId))
				{
					VPGABrepObject g = n as VPGABrepObject;
					if (g != null)
					{
						Global.InferencingEngine.AddInferenceObject(g);
					}
				}
			}
			Global.InferencingEngine.InferencingOn = true;
		}


		public override void Render(Viewport viewport, DrawingMode drawingMode)
		{
			if (Global.OpenContext == null)
			{
				return;
			}

			// The help text is drawn only in the active viewport, only while a gizmo is under the
			// cursor, and only if the platform setting allows it.
			if ((viewport == Global.ActiveViewport) &&
				ModeObjectUnderCursor)
			{
				if (Global.PlatformSettings.DisplayCommandModeText)
				{
					string text = "Gizmo Edit Mode:\n" +
						"    Left Click and Hold To Edit\n" +
						"    Right Click To Exit Mode";
					Global.DxFont.DrawString(null, text, 5, 5, (SlimDX.Color4)Global.PlatformSettings.TextColor.ToSystemDrawing());
				}
			}
		}

		/// <summary>
		/// Splits on spaces and commas and parses only the first token. "2.5, 3" sends 2.5; "abc"
		/// or an empty first token sends nothing.
		/// </summary>
		public override void EnterString(string enteredString)
		{
			char[] delimiterChars = { ' ', ',' };
			string[] tokens = enteredString.Split(delimiterChars);
			double dval = 0;
			int numVals = 0;
			if (tokens.Length == 0)
			{
				return;
			}

			if (double.TryParse(tokens[0], out dval))
			{
				numVals++;
			}

			// The value goes only to the hovered gizmo, and only while the container reports a
			// gizmo under the cursor.
			if ((numVals > 0) &&
				  (Global.OpenContext != null) &&
				  Global.OpenContext.GizmoObjContainer.GizmoUnderCursor &&
				  Global.OpenContext.GizmoObjContainer.HoverGizmo != null)
			{
				Global.OpenContext.GizmoObjContainer.HoverGizmo.SetKeyboardDouble(dval);
			}
		}

		public override void BeginMode()
		{
			Console.WriteLine("GizmoCommandMode.BeginMode");
		}
		public override void EndMode()
		{
			Console.WriteLine("GizmoCommandMode.EndMode");
		}

		public override void KeyDown(Object sender, KeyEventArgs e)
		{
			base.KeyDown(sender, e);
		}

		public override void MouseDown(Object sender, MouseEventArgs e)
		{
			System.Windows.IInputElement clickedUIElement = sender as System.Windows.IInputElement;
			System.Windows.Point viewportPoint = e.GetPosition(clickedUIElement);

			if (Global.OpenContext == null)
			{
				return;
			}

			// A right press only repaints and does not begin a gizmo drag.
			if (e.RightButton == MouseButtonState.Pressed)
			{
				Global.RepaintAllViews();
				return;
			}

			// Viewport coordinates are truncated to whole pixels before being passed on.
			Global.OpenContext.GizmoObjContainer.OnBegin((int)viewportPoint.X, (int)viewportPoint.Y);
		}

		public override void MouseUp(Object sender, MouseEventArgs e)
		{
			if (Global.OpenContext == null)
			{
				return;
			}
			// Any release ends the interaction, including after a right press that never began
			// one.
			Global.OpenContext.GizmoObjContainer.OnEnd();
		}

		public override void MouseHover(Object sender, EventArgs e)
		{
			Console.WriteLine("MouseHover - sender={0}, event={1}", sender, e);
		}

		public override void MouseWheel(Object sender, MouseWheelEventArgs e)
		{
			System.Windows.IInputElement clickedUIElement = sender as System.Windows.IInputElement;
			System.Windows.Point viewportPoint = e.GetPosition(clickedUIElement);

			if (Global.OpenContext == null)
			{
				return;
			}

			// The raw wheel delta is passed on with the cursor position, and all views repaint
			// afterwards.
			int newDelta = e.Delta;
			Global.OpenContext.GizmoObjContainer.MouseWheel(newDelta, (int)viewportPoint.X, (int)viewportPoint.Y);
			Global.RepaintAllViews();
		}

		public override void MouseClick(Object sender, MouseEventArgs e)
		{
			Console.WriteLine("MouseClick - sender={0}, event={1}", sender, e);
		}

		public override void MouseMove(Object sender, MouseEventArgs e)
		{
			if (Global.OpenContext == null)
			{
				return;
			}
			System.Windows.IInputElement clickedUIElement = sender as System.Windows.IInputElement;
			System.Windows.Point viewportPoint = e.GetPosition(clickedUIElement);

			double ratio = 1.0;
			{
				// All inputs are constants, so this yields the same ratio on every move.
				ratio = 1.0 - IwMath.ComputeBlend(ratio, 2, 1.0, 1.0);
			}

			Global.OpenContext.GizmoObjContainer.OnMove((int)viewportPoint.X, (int)viewportPoint.Y, ratio);

			// Check to see if the gizmo is moused-over
			if (Global.OpenContext.GizmoObjContainer.GizmoUnderCursor)
			{
				ModeObjectUnderCursor = true;
			}
			else
			{
				ModeObjectUnderCursor = false;
			}
		}

		public override void MouseDoubleClick(Object sender, MouseEventArgs e)
		{
			if (Global.OpenContext == null)
			{
				return;
			}

			// A double-click opens editing on the active gizmo, if there is one.
			if (Global.OpenContext.GizmoObjContainer.ActiveGizmo != null)
			{
				Global.OpenContext.GizmoObjContainer.ActiveGizmo.Edit();
			}
		}

		public override void MouseEnter(Object sender, EventArgs e)
		{
			Console.WriteLine("MouseEnter - sender={0}, event={1}", sender, e);
		}
		public override void MouseLeave(Object sender, EventArgs e)
		{
			Console.WriteLine("MouseLeave - sender={0}, event={1}", sender, e);
		}

		#region Save/Restore

		/// <summary>
		/// All three display settings start enabled.
		/// </summary>
		private static bool displayEditingGizmos = true;
		private static bool minimalEditingGizmos = true;
		private static bool displayTransformGizmos = true;
		#endregion Save/Restore
	}
}
