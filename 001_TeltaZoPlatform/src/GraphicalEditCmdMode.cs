/*
 * A top-level command mode whose handlers do nothing, with two exceptions. Key presses are passed
 * to the base class, and a mouse press writes a line to the console. BeginMode and EndMode do no
 * work, so the mode keeps no state.
 */
using System;
using ICL = TeltaZo.IwGeometry;
using SDX = SlimDX;
using SW = System.Windows;
using IW = TeltaZo.Platform;
using IP = TeltaZo.Power;
using SWI = System.Windows.Input;


namespace TeltaZo.Platform
{
  public class GraphicalEditCmdMode : AbstractTopLevelCommandMode
  {
    public GraphicalEditCmdMode()
    {

    }

    public override void BeginMode()
    {

    }

    public override void EndMode()
    {
    }

    public override void KeyDown(object sender, SWI.KeyEventArgs e)
    {
      // Key handling is left wholly to AbstractTopLevelCommandMode.
      base.KeyDown(sender, e);
    }

    public override void MouseDown(object sender, SWI.MouseEventArgs e)
    {
      // The base MouseDown isn't called, so any base handling of a press doesn't run in this mode.
      Console.WriteLine("GraphicalEdit Command Mode");
    }

    public override void MouseUp(object sender, SWI.MouseEventArgs e)
    {
    }

    public override void MouseHover(object sender, EventArgs e)
    {
    }

    public override void MouseWheel(object sender, SWI.MouseWheelEventArgs e)
    {
    }

    public override void MouseClick(object sender, SWI.MouseEventArgs e)
    {
    }

    public override void MouseMove(object sender, SWI.MouseEventArgs e)
    {
    }

    public override void MouseDoubleClick(object sender, SWI.MouseEventArgs e)
    {
    }

    public override void MouseEnter(object sender, EventArgs e)
    {
    }

    public override void MouseLeave(object sender, EventArgs e)
    {
    }
  }
}
