using System.Collections.Generic;
using System.Windows;
using TeltaZo.IwGeometry;
using TeltaZo.Poly;
using TeltaZo.SubdivisionLibrary;
using TeltaZo.Power;

namespace TeltaZo.Platform
{
  /// <summary>
  /// Interaction logic for the selection options Window
  /// </summary>
  public partial class WpfSelectionOptionsWindow : Window
  {
    /// <summary>
    /// Get the SubObjectSelectionCommandMode. That is the object who handles the Selection
    /// </summary>
    private VPGASubObjectSelectionCmdMode SelectionMode
    {
      // May be null, so every filter handler checks it before setting EdgeFilter.
      get { return Global.GetSelectionCmdMode(); }
    }

    public WpfSelectionOptionsWindow()
    {
      //Loads the Xaml Code
      InitializeComponent();
    }


    /// <summary>
    /// Click Event, Keep the Faces that are Coplanar
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void KeepCoplanar(object sender, RoutedEventArgs e)
    {
      //if we successfully got the selection command mode
      if (SelectionMode != null)
        SelectionMode.EdgeFilter = EdgeSelectionFilter.KeepCoplanarEdges;
    }

    /// <summary>
    /// Click Event, Remove the Faces that are Coplanar
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void RemoveCoplanar(object sender, RoutedEventArgs e)
    {
      //if we successfully got the selection command mode
      if (SelectionMode != null)
        SelectionMode.EdgeFilter = EdgeSelectionFilter.RemoveCoplanarEdges;
    }

    /// <summary>
    /// Click Event, take into account all the Faces
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void KeepAll(object sender, RoutedEventArgs e)
    {
      //if we successfully got the selection command mode
      if (SelectionMode != null)
        SelectionMode.EdgeFilter = EdgeSelectionFilter.KeepAllCreaseEdges;
    }
    private void KeepFull(object sender, RoutedEventArgs e)
    {
      //if we successfully got the selection command mode
      if (SelectionMode != null)
        SelectionMode.EdgeFilter = EdgeSelectionFilter.KeepFullCreaseEdges;
    }

    private void KeepPartial(object sender, RoutedEventArgs e)
    {
      //if we successfully got the selection command mode
      if (SelectionMode != null)
        SelectionMode.EdgeFilter = EdgeSelectionFilter.KeepPartialCreaseEdges;
    }

    /// <summary>
    /// Grows the face selection to every control mesh face whose UserLong1 matches that of a
    /// selected face; does nothing unless the current selection is a face selection.
    /// </summary>
    private void SelectWithinBoundary(object sender, RoutedEventArgs e)
    {
      VPGASubDObject subD = Global.GetEditObject() as VPGASubDObject;
      if (subD == null)
        return;

      PolyFaceSelection polyFaceSelection = subD.SubDExec.CurrentSelection as PolyFaceSelection;
      if (polyFaceSelection == null)
        return;
      IwTArray<IwPolyFace> selectedFaces = polyFaceSelection.GetSelectedFaces();

      // The component numbers must be gathered before the selection is cleared below.
      HashSet<int> componentNumbers = new HashSet<int>();
      int compNum;
      foreach (IwPolyFace f in selectedFaces)
      {
        compNum = f.UserLong1;
        if (!componentNumbers.Contains(compNum))
          componentNumbers.Add(compNum);
      }

      // Originally selected faces are re-added by the loop below, since their numbers are in the
      // set; an empty selection leaves nothing selected.
      subD.SubDExec.ClearSelection();

      IwTArray<IwPolyFace> allFaces = subD.SubDExec.ControlMesh.GetPolyFaces();
      foreach (IwPolyFace f in allFaces)
      {
        compNum = f.UserLong1;
        if (componentNumbers.Contains(compNum))
          subD.SubDExec.CurrentSelection.Add(f.UniqueId);
      }

      // Display is invalidated so the new selection is drawn.
      subD.Invalidate(ValidationTypes.Display);
      Global.RepaintAllViews();
    }

  }
}
