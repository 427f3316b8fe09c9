/*
 * Dialog that shows the coordinate range of the selected subdivision vertices on each axis and
 * lets the user place all of them at one coordinate per axis. The constructor subscribes
 * UpdateSelection to the executive's SelectionChanged event and runs it once, so the labels and
 * boxes follow the selection. Each Apply button passes its box value to MoveVertices, which builds
 * a per-vertex offset map, sends it as a move command, snaps the gizmo and repaints. SubD and
 * m_selection re-read the current edit object on every access.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using TeltaZo.IwGeometry;
using TeltaZo.Poly;
using TeltaZo.SubdivisionLibrary;

namespace TeltaZo.Platform
{
  /// <summary>
  /// Interaction logic for WpfVertexEditorWindow.xaml
  /// </summary>
  public partial class WpfVertexEditorWindow : Window
  {
    private VPGASubDObject SubD
    {
      get{ return Global.GetEditObject() as VPGASubDObject; }
    }
    public WpfVertexEditorWindow()
    {
      InitializeComponent();
      // The current edit object must be a VPGASubDObject when the window is built, otherwise SubD
      // is null here.
      SubD.SubDExec.SelectionChanged += UpdateSelection;
      UpdateSelection();
    }

    /// <summary>
    /// A null current selection yields an empty array, which UpdateSelection shows as zeros.
    /// </summary>
    private IwTArray<IwPolyVertex> m_selection
    {
      get
      {
        var selection = SubD.SubDExec.CurrentSelection;
        if (selection != null)
          return selection.GetPolyVertices();
        return new IwTArray<IwPolyVertex>();
      }
    }

    /// <summary>
    /// For example, min 1.234 and max 5.678 give "[ 1.23 to 5.68 ]"; values within EffectiveZero of
    /// each other give a single value such as "[ 1.23 ]".
    /// </summary>
    private string CreateRangeString(double min, double max)
    {
      if (Math.Abs(min - max) > IwMath.EffectiveZero) // give a range
        return "[ " + Math.Round(min, 2) + " to " + Math.Round(max, 2) + " ]";
      else
        return "[ " + Math.Round(min, 2) + " ]";
    }

    public void UpdateSelection()
    {
      if (m_selection.Size == 0) // Clear the values
      {
        XRangeLabel.Content = "[ 0 ]";
        YRangeLabel.Content = "[ 0 ]";
        ZRangeLabel.Content = "[ 0 ]";
        return;
      }

      IwExtent3d selExtent;
      selExtent = new IwExtent3d();
      selExtent.Init();//min to the max, max to the min
      foreach (var vertex in m_selection)
        selExtent.AddPoint3d(vertex.Point);
      XRangeLabel.Content = CreateRangeString(selExtent.GetMin().x, selExtent.GetMax().x);
      YRangeLabel.Content = CreateRangeString(selExtent.GetMin().y, selExtent.GetMax().y);
      ZRangeLabel.Content = CreateRangeString(selExtent.GetMin().z, selExtent.GetMax().z);

      // The boxes start at the minimum, so applying an unchanged value moves every selected vertex
      // onto the lowest coordinate on that axis.
      XBox.Value = selExtent.GetMin().x;
      YBox.Value = selExtent.GetMin().y;
      ZBox.Value = selExtent.GetMin().z;
    }

    private void OnApplyXClick(object sender, RoutedEventArgs e)
    {
      if (XBox.Value.HasValue) MoveVertices(XBox.Value.Value, IwAxisType.X);
    }

    private void OnApplyYClick(object sender, RoutedEventArgs e)
    {
      if (YBox.Value.HasValue) MoveVertices(YBox.Value.Value, IwAxisType.Y);
    }

    private void OnApplyZClick(object sender, RoutedEventArgs e)
    {
      if (ZBox.Value.HasValue) MoveVertices(ZBox.Value.Value, IwAxisType.Z);
    }

    private void MoveVertices(double location, IwAxisType axis)
    {
      VPGASubDObject subD = Global.GetEditObject() as VPGASubDObject;
      if (subD != null)
      {
        SubDExecutive exec = subD.SubDExec;
        if (exec != null)
        {
          // Each offset moves a vertex exactly onto location along the chosen axis: a target X of
          // 5 and a vertex at x 2 give (3, 0, 0), with Y and Z left unchanged.
          Dictionary<int, IwVector3d> deltaMap = new Dictionary<int, IwVector3d>();
          for (int i = 0; i < m_selection.Size; i++)
          {
            IwPolyVertex vertex = m_selection[i];
            IwVector3d delta;
            if (axis == IwAxisType.X)
              delta = new IwVector3d(location - vertex.Point.x, 0, 0);
            else if (axis == IwAxisType.Y)
              delta = new IwVector3d(0, location - vertex.Point.y, 0);
            else
              delta = new IwVector3d(0, 0, location - vertex.Point.z);
            deltaMap.Add(vertex.UniqueId, delta);
          }

          TopoMoveVerticesCmd cmd = new TopoMoveVerticesCmd(exec, deltaMap);
          cmd.Send();

          // The gizmo is re-snapped only when the active command mode is the sub-object selection
          // mode.
          VPGASubObjectSelectionCmdMode cmdMode = subD.CommandModeManager.CurrentCommandMode as VPGASubObjectSelectionCmdMode;
          if (cmdMode != null)
            cmdMode.SnapGizmoPlacementToSelection(false, false);

          Global.RepaintAllViews();
        }
      }
    }
  }
}
