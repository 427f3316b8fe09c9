using System.ComponentModel;
using System.Linq;
using System.Windows;

using TeltaZo.IwGeometry;
using TeltaZo.Power;
using TeltaZo.Poly;
using TeltaZo.SubdivisionLibrary;

namespace TeltaZo.Platform
{
    /// <summary>
    /// This is the selection command mode class. It is an abstract base class that all other selection command modes derive from.
    /// It defines the common functionality between all selection commands and also defines the interface that all of the selection
    /// command modes use to implement ops.
    /// </summary>
    [System.Serializable]
  public abstract class SelectionCommandMode : AbstractCommandMode
  {
    /// <summary>
    /// This returns the executive for the current command mode.
    /// </summary>
    [System.ComponentModel.Browsable(false)]
    public AbstractExecutive Executive
    {
      get
      {
          if (this.CmdModeManager == null)
              return null;
          return this.CmdModeManager.Executive;
      }
    }

    /// <summary>
    /// This is the type of Sub Object this mode selects.
    /// </summary>
    [System.ComponentModel.Browsable(false)]
    public SubObjectType CurrentSubObjectType
    {
      get
      {
        return m_currentSubObjectType;
      }
      set
      {
        // Only a real change of type clears the pick list, so re-assigning the same type keeps the
        // current picks.
        if (m_currentSubObjectType != value)
        {
          m_currentSubObjectType = value;
          // The old picks belong to another sub-object type, so they are dropped before the
          // falloff is rebuilt on the now empty selection.
          Executive.ClearSelection();
          if (SoftSelectionEnabled)
            Executive.SetSoftSelectionOnCurrentSelection(true, SoftSelectionRings);
        }
      }
    }

    [System.ComponentModel.Browsable(false)]
    public SubObjectType SubObjectSelectionModeType
    {
        get
        {
            return m_subObjectSelectionModeType;
        }
        set
        {
            if (m_subObjectSelectionModeType != value)
            {
                m_subObjectSelectionModeType = value;
				// Keeps the working type in step with the mode type; setting the field directly
				// skips the clear in CurrentSubObjectType so the selection is cleared only once
				// below.
				m_currentSubObjectType = value;
                Executive.ClearSelection();
                if (SoftSelectionEnabled)
                    Executive.SetSoftSelectionOnCurrentSelection(true, SoftSelectionRings);
            } 
        }
    }
   
    #region Properties

    /// <summary>
    /// This returns the operation mode for how selections are intersected (PiVertex only mode).
    /// </summary>
    [System.ComponentModel.Browsable(false)]
    public SubObjectOptions CurrentSubObjectOptions { get; set; }

    /// <summary>
    /// This tells us if the alt key is currently being held down.
    /// </summary>
    protected bool AltHeld { get; set; }

    /// <summary>
    /// The Ctrl key selection state.
    /// </summary>
    protected bool CtrlHeld
    {
      get { return m_ctrlHeld; }
      set { m_ctrlHeld = value; }
    }

    /// <summary>
    /// The Shift key selection state.
    /// </summary>
    protected bool ShiftHeld { get; set; }

    /// <summary>
    /// This tells us if we want to add the selection to the existing selection.
    /// </summary>
    [System.ComponentModel.Browsable(false)]
    protected bool AddToSelectionOption { get; set; }

    /// <summary>
    /// This tells us if we want to toggle the new selection.
    /// </summary>
    [System.ComponentModel.Browsable(false)]
    protected bool ToggleSelectionOption { get; set; }

    /// <summary>
    /// This tells us if we want the selection to add geometry.
    /// </summary>
    [System.ComponentModel.Browsable(false)]
    protected bool AddGeometryOption { get; set; }

    /// <summary>
    /// This tells us if we want to copy the selection.
    /// </summary>
    [System.ComponentModel.Browsable(false)]
    protected bool CopyGeometryOption { get; set; }

    /// <summary>
    /// This tells us if we want to select the connected geometry matching the last selection.
    /// </summary>
    [System.ComponentModel.Browsable(false)]
    protected bool ConnectedSelectionOption { get; set; }

    private SubObjectType m_currentSubObjectType = SubObjectType.AllTypes;
    private SubObjectType m_subObjectSelectionModeType = SubObjectType.AllTypes;

    /// <summary>
    /// Enable or disable soft selection.
    /// </summary>
    [DisplayName("Soft Selection"), Description("Enable Soft Selection"), Category("Soft Selection")]
    public bool SoftSelectionEnabled
    {
      get { return softSelectionEnabled; }
      set
      {
        softSelectionEnabled = value;
        // A ring count of zero or less counts as off: the falloff is cleared even while the flag
        // is true.
        if (softSelectionEnabled && SoftSelectionRings > 0)
        {
          Executive.SetSoftSelectionOnCurrentSelection(softSelectionEnabled, SoftSelectionRings);

          VPGASubDObject subD = Global.GetEditObject() as VPGASubDObject;
          // Vertices are shown again while soft selection is on so the falloff can be seen on a
          // subdivision object.
          if (subD != null && subD.HideVertices == true)
          {
            subD.HideVertices = false;
          }
        }
        else
        {
          Executive.ClearSoftSelection();
          // The pick overlay is redrawn only for mesh selections; other selection kinds just lose
          // the falloff.
          if (Executive.CurrentSelection != null && Executive.CurrentSelection is AbstractMeshSelection)
          {
              (Global.GetEditObject()).Invalidate(ValidationTypes.Pick);
              Global.RepaintAllViews();
          }
        }
      }
    }

    /// <summary>
    /// Used to set the soft selection expansion factor.
    /// </summary>
    [DisplayName("Ring Expansion"), Description("Set the Expansion Factor for Soft Selection"), Category("Soft Selection")]
    public float SoftSelectionRings
    {
      get { return softSelectionRings; }
      set
      {
        softSelectionRings = value;
        // The falloff is rebuilt only when both the flag is on and the ring count is positive; any
        // other value clears it, so setting rings to 0 acts like switching soft selection off.
        if (softSelectionRings > 0.0f && SoftSelectionEnabled)
        {
          Executive.SetSoftSelectionOnCurrentSelection(SoftSelectionEnabled, softSelectionRings);
          (Global.GetEditObject()).Invalidate(ValidationTypes.Pick);
          Global.RepaintAllViews();
        }
        else
        {
          Executive.ClearSoftSelection();
        }
      }
    }

    #endregion

    #region Field Variables

    protected bool m_constrainedMove;
    protected bool m_connectedConstrainedSelection;

    private TransformSelectedCmd SentTransformCommand { get; set; }
    private TransformImagePlaneCmd SendTransformImagePlaneCommand { get; set; }

    protected bool m_ctrlHeld;
    /// <summary>
    /// Default falloff of 10 rings, used once soft selection is switched on.
    /// </summary>
    private float softSelectionRings = 10.0f;
    private bool softSelectionEnabled = false;

    #endregion

    #region Constructors

    /// <summary>
    /// Default constructor
    /// </summary>
    protected SelectionCommandMode()
    {
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// This method is used to send selection events through the parent executive.
    /// </summary>
    /// <param name="selection"> This is the object that holds our selection state.</param>
    protected void SendSelection(AbstractTopologySelection selection)
    {
      // The selection is sent first so the falloff below is built from the new current selection,
      // not the old one.
      SelectionCmd command = new SelectionCmd(Executive, selection);
      command.Send();

      // The falloff is skipped for a selection with no vertices, so clearing the selection leaves
      // the previous falloff in place.
      if (SoftSelectionEnabled && SoftSelectionRings > 0 && selection.GetNumberOfVertices() > 0)
      {
        // The old falloff is cleared before a new one is set so rings from the previous picks do
        // not remain.
        Executive.ClearSoftSelection();
        Executive.SetSoftSelectionOnCurrentSelection(SoftSelectionEnabled, SoftSelectionRings);
        if (selection is AbstractMeshSelection)
        {
            (Global.GetEditObject()).Invalidate(ValidationTypes.Pick);
            Global.RepaintAllViews();
        }
      }
    }

    /// <summary>
    /// This private method is used to get either a new selection or a copy of the current selection if that selection currently matches the type of selection that this mode wants to work on.
    /// </summary>
    private AbstractTopologySelection GetWorkingSelection()
    {
      AbstractTopologySelection selection;

      // if the current selection is NULL or not the right type of selection we already have a selection then create a new selection.
      if (Executive.CurrentSelection == null || Executive.CurrentSelection.SelectionType != this.CurrentSubObjectType)
      {
          selection = AbstractTopologySelection.CreateSelection(Executive, CurrentSubObjectType);
      }
      else
      {
          selection = Executive.CurrentSelection.Copy();
      }

      return selection;
    }

    #endregion

    #region Public Methods

    #region Transform Methods

    /// <summary>
    /// Notifies the selection command mode that the targets should be ready to update
    /// </summary>
    public void BeginTransform()
    {
      // Dropping the held command makes the next UpdateTransform send a new command instead of
      // updating the one from the last drag.
      if (SentTransformCommand != null)
      {
        this.SentTransformCommand = null;
      }
    }

    public bool AreFacesSelected()
    {
      // Only subdivision executives are checked; any other executive reports no faces.
      if (Executive is SubDExecutive)
      {
        PolyFaceSelection faceSelection = SubDExec.CurrentSelection as PolyFaceSelection;
        if (faceSelection != null && faceSelection.GetSelectionCount() > 0)
        {
          return true;
        }
      }
      return false;
    }

    public bool OnlyLaminaEdgesSelected()
    {
      // Only checked when adding geometry in edge mode; in every other case this returns false.
      if (Executive is SubDExecutive && this.AddGeometryOption && this.CurrentSubObjectType == SubObjectType.PiEdge)
      {
        PolyEdgeSelection edgeSelection = SubDExec.CurrentSelection as PolyEdgeSelection;
        if (edgeSelection != null)
        {
          IwTArray<IwPolyEdge> selectedEdges = edgeSelection.GetSelectedEdges(true);
          // An empty edge list returns false, so nothing is treated as all-lamina.
          if (selectedEdges.Size > 0)
          {
            bool boundaryEdgesSelected = true;
            bool lastEdgeLamina;
            foreach (IwPolyEdge edge in selectedEdges)
            {
              lastEdgeLamina = false;
              // An edge counts as lamina if it or its radial partner is lamina; one edge that is
              // neither makes the whole result false.
              if (edge.IsLamina())
                lastEdgeLamina = true;
              if (edge.Radial != null && edge.Radial.IsLamina())
                lastEdgeLamina = true;
              if (!lastEdgeLamina)
              {
                boundaryEdgesSelected = false;
              }
            }
            if (boundaryEdgesSelected)
            {
              return true;
            }
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Update the targets as a result of a drag transform
    /// </summary>
    /// <param name="deltaTransform"></param>
    public void UpdateTransform(IwAxis2Placement deltaTransform, IwAxis2Placement totalOfDeltaTransforms)
    {
        // Image plane drags are handled here and then fall through to the executive check below,
        // which returns for this executive type.
        if (this.Executive is ImagePlaneExecutive)
        {
            // The first delta of a drag sends the command; later deltas are composed onto its
            // transform and sent as updates.
            if (SendTransformImagePlaneCommand == null)
            {
                var command = new TransformImagePlaneCmd(this.Executive);
                IwAxis2Placement transform = new IwAxis2Placement(deltaTransform);
                SendTransformImagePlaneCommand = command;
                SendTransformImagePlaneCommand.Transform = transform;
                command.Send();
            }
            else
            {
                var transform = new IwAxis2Placement(false);
                SendTransformImagePlaneCommand.Transform.TransformAxis2Placement(deltaTransform, ref transform);

                SendTransformImagePlaneCommand.Transform = transform;
                SendTransformImagePlaneCommand.Update();
            }
        }
        // Only subdivision, sketch and mesh executives take part in selection drags.
        if (!(((Executive is SubDExecutive) || (Executive is SketchExecutive)) || (Executive is MeshExecutive)))
            return;

      if (this.SentTransformCommand == null)
      {
        // Dragging only lamina edges with add-geometry on becomes a copy of those edges; the flag
        // stays set after the drag.
        if (OnlyLaminaEdgesSelected())
        {
          if (AddGeometryOption)
          {
            this.CopyGeometryOption = true;
          }
        }
        
        // Face extrusion is checked before copying, so with add-geometry set in face mode an
        // extrude is sent even when copying is also set.
        if (this.AddGeometryOption && this.CurrentSubObjectType == SubObjectType.PiFace)
        {
          // Extrude and clone commands are built with a subdivision executive cast; for sketch or
          // mesh executives that cast gives null.
          var command = new ExtrudeSelectedCmd(Executive as SubDExecutive);
          IwAxis2Placement transform = new IwAxis2Placement(deltaTransform);
          
          this.SentTransformCommand = command;
          this.SentTransformCommand.Transform = transform;
          command.Send();
        }
        else if (this.CopyGeometryOption)
        {
          var command = new CloneSelectedCmd(Executive as SubDExecutive);
          IwAxis2Placement transform = new IwAxis2Placement(deltaTransform);

          // An identity first delta sends no clone, so SentTransformCommand stays null and the
          // next delta tries again; this keeps a click without movement from copying.
          if (!transform.IsIdentity)
          {
            this.SentTransformCommand = command;
            this.SentTransformCommand.Transform = transform;
            command.Send();
          }
        }
        else
        {
          var command = new TransformSelectedCmd(Executive);
          command.SoftSelectionEnabled = this.SoftSelectionEnabled;
          command.SoftSelectionRings = this.SoftSelectionRings;
          IwAxis2Placement transform = new IwAxis2Placement(deltaTransform);

          // For scaling the running total replaces the single delta, while the per-step scale goes
          // in Scale.
          if (deltaTransform.IsScaling)
              transform = totalOfDeltaTransforms;

          this.SentTransformCommand = command;
          this.SentTransformCommand.Transform = transform;

          if (deltaTransform.IsScaling)
          {
            this.SentTransformCommand.Scale = deltaTransform.Scale;
          }

          this.SentTransformCommand.ConstrainedMove = m_constrainedMove;

          command.Send();
        }
      }
      else
      {
        var transform = new IwAxis2Placement(false);
        // Composes the new delta onto the transform already held, so Transform is always the total
        // since the drag began.
        this.SentTransformCommand.Transform.TransformAxis2Placement(deltaTransform, ref transform);

        // Scaling drags overwrite that composed result with the running total given by the caller.
        if (deltaTransform.IsScaling)
        {
            transform = totalOfDeltaTransforms;
            this.SentTransformCommand.Scale = deltaTransform.Scale;
        }

        this.SentTransformCommand.Transform = transform;
        this.SentTransformCommand.ConstrainedMove = m_constrainedMove;
        // Soft selection settings are passed on each update so changes made during a drag take
        // effect.
        this.SentTransformCommand.SoftSelectionEnabled = this.SoftSelectionEnabled;
        this.SentTransformCommand.SoftSelectionRings = this.SoftSelectionRings;

        this.SentTransformCommand.Update();
      }
    }
    
    /// <summary>
    /// Notifies the selection command mode that the targets should no longer be ready to update
    /// </summary>
    public void EndTransform()
    {
      // Both held commands are dropped so the next drag starts new commands and does not extend
      // this one.
      if (this.SentTransformCommand != null)
      {
        this.SentTransformCommand = null;
      }

      if (SendTransformImagePlaneCommand != null)
      {
          this.SendTransformImagePlaneCommand = null;
      }
    }

    #endregion

    #region TopLevel Select Commands

    /// <summary>
    /// This toggles the selection on or off for the given index.
    /// </summary>
    /// <param name="ordinal"> This is the ordinal that we want to toggle.</param>
    public void ToggleSelection(int ordinal)
    {
      AbstractTopologySelection selection;

      // if the current selection is NULL or not the right type of selection we already have a selection then create a new selection.
      if (Executive.CurrentSelection == null || Executive.CurrentSelection.SelectionType != this.CurrentSubObjectType)
      {
          selection = AbstractTopologySelection.CreateSelection(Executive, CurrentSubObjectType);
      }
      else
      {
          selection = Executive.CurrentSelection.Copy();
      }

      // Toggles on a copy so that the executive only sees the change once the command is sent.
      selection.ToggleIndex(ordinal);

      SendSelection(selection);
    }
    
      public void ToggleSelection(IwTArray<int> ordinals, bool toggleOffOnly = false)
      {
      AbstractTopologySelection selection;

      // if the current selection is NULL or not the right type of selection we already have a selection then create a new selection.
      if (Executive.CurrentSelection == null || Executive.CurrentSelection.SelectionType != this.CurrentSubObjectType)
      {
          selection = AbstractTopologySelection.CreateSelection(Executive, CurrentSubObjectType);
      }
      else
      {
        selection = Executive.CurrentSelection.Copy();
      }

      foreach (int ordinal in ordinals)
      {
         if (toggleOffOnly)
         {
            // With toggleOffOnly, unselected ordinals are skipped, so this can only shrink the
            // selection.
            if (selection.IsSelected(ordinal))
            {
               selection.ToggleIndex(ordinal);
            }
         }
         else
         {
            selection.ToggleIndex(ordinal);
         }
      }

      SendSelection(selection);
    }

    /// <summary>
    /// This issues a command to the  executive that will cause everything to be selected.
    /// </summary>
    public void SelectAll()
    {
      // A fresh selection is used, so items of other types are dropped.
      AbstractTopologySelection selection = AbstractTopologySelection.CreateSelection(Executive, CurrentSubObjectType);
      selection.SelectAll();
      
      SendSelection(selection);
    }

    /// <summary>
    /// This inverts the selection in this mode. In other words everything selected becomes not selected and everything not selected becomes selected.
    /// </summary>
    protected void SelectInvert()
    {
      // Inverts a copy of the current selection when it matches this mode's type, otherwise a new
      // empty selection.
      AbstractTopologySelection selection = GetWorkingSelection();
      selection.Invert();

      SendSelection(selection);
    }

    /// <summary>
    /// This sends the command for selecting only the ordinal specified.
    /// </summary>
    /// <param name="ordinal"> This is the ordinal that we want to select only.</param>
    protected void SelectOnly(int ordinal)
    {
      AbstractTopologySelection selection = AbstractTopologySelection.CreateSelection(Executive, CurrentSubObjectType);
      selection.Add(ordinal);

      SendSelection(selection);
    }

    /// <summary>
    /// This issues the commands for clearing selection.
    /// </summary>
    public void ClearSelection()
    {
        // Sending an empty selection of the current type is how the selection is cleared.
        AbstractTopologySelection selection = AbstractTopologySelection.CreateSelection(Executive, CurrentSubObjectType);
        SendSelection(selection);
    }

    /// <summary>
    /// Return a boolean saying whether an item is selected in this command mode or not.
    /// </summary>
    public bool IsAnythingSelected()
    {
      // A null executive counts as nothing selected.
      if (Executive != null && Executive.GetSelectionCount() > 0)
      {
        return true;
      }

      return false;
    }

    public void AddToSelection(int ordinal)
    {
      AbstractTopologySelection selection;
      
      // if the current selection is NULL or not the right type of selection we already have a selection then create a new selection.
      if (Executive.CurrentSelection == null || Executive.CurrentSelection.SelectionType != this.CurrentSubObjectType)
      {
          selection = AbstractTopologySelection.CreateSelection(Executive, CurrentSubObjectType);
      }
      else
      {
          selection = Executive.CurrentSelection.Copy();
      }

      selection.Add(ordinal);

      SendSelection(selection);
    }

    public void AddToSelection(IwTArray<int> ordinals)
    {
      AbstractTopologySelection selection;

      // if the current selection is NULL or not the right type of selection we already have a selection then create a new selection.
      if (Executive.CurrentSelection == null || Executive.CurrentSelection.SelectionType != this.CurrentSubObjectType)
      {
          selection = AbstractTopologySelection.CreateSelection(Executive, CurrentSubObjectType);
      }
      else
      {
          selection = Executive.CurrentSelection.Copy();
      }

      foreach (int ordinal in ordinals)
      {
        selection.Add(ordinal);
      }

      SendSelection(selection);
    }

    public void RemoveFromSelection(int ordinal)
    {
      AbstractTopologySelection selection;

      // if the current selection is NULL or not the right type of selection we already have a selection then create a new selection.
      if (Executive.CurrentSelection == null || Executive.CurrentSelection.SelectionType != this.CurrentSubObjectType)
      {
          selection = AbstractTopologySelection.CreateSelection(Executive, CurrentSubObjectType);
      }
      else
      {
          selection = Executive.CurrentSelection.Copy();
      }

      selection.Remove(ordinal);

      SendSelection(selection);
    }

    public void RemoveFromSelection(IwTArray<int> ordinals)
    {
      AbstractTopologySelection selection;

      // if the current selection is NULL or not the right type of selection we already have a selection then create a new selection.
      if (Executive.CurrentSelection == null || Executive.CurrentSelection.SelectionType != this.CurrentSubObjectType)
      {
          selection = AbstractTopologySelection.CreateSelection(Executive, CurrentSubObjectType);
      }
      else
      {
          selection = Executive.CurrentSelection.Copy();
      }

      foreach (int ordinal in ordinals)
      {
        selection.Remove(ordinal);
      }

      SendSelection(selection);
    }

    /// <summary>
    /// This takes a list of integer indices and creates a selection of entities based on the current type
    /// and sends the selection through the system.
    /// </summary>
    /// <param name="indices">The list of indices we want to select.</param>
    public void SelectList(IwTArray<int> indices, bool bClearOldSelection=false)
    {
      AbstractTopologySelection selection;

      // if the current selection is NULL or not the right type of selection we already have a selection then create a new selection.
      if ((Executive.CurrentSelection == null ||
         Executive.CurrentSelection.SelectionType != this.CurrentSubObjectType)  ||
         bClearOldSelection)
      {
        selection = AbstractTopologySelection.CreateSelection(Executive, CurrentSubObjectType);
      }
      else
      {
        selection = Executive.CurrentSelection.Copy();
      }

      foreach (int value in indices)
      {
        selection.Add(value);
      }

      this.SendSelection(selection);
    }

    /// <summary>
    /// This takes a list of integer indices and deselects the corresponding entities based on the current type.
    /// </summary>
    /// <param name="indices">The list of indices we want to deselect.</param>
    public void DeselectList(IwTArray<int> indices)
    {
      AbstractTopologySelection selection;

      // if the current selection is NULL or not the right type of selection we already have a selection then create a new selection.
      if (Executive.CurrentSelection == null || Executive.CurrentSelection.SelectionType != this.CurrentSubObjectType)
      {
        selection = AbstractTopologySelection.CreateSelection(Executive, CurrentSubObjectType);
      }
      else
      {
        selection = Executive.CurrentSelection.Copy();
      }

      foreach (int value in indices)
      {
        selection.Remove(value);
      }

      this.SendSelection(selection);
    }

    /// <summary>
    /// This takes a list of integer indices and toggles the state of the corresponding entities based on the current type.
    /// </summary>
    /// <param name="indices">The list of indices we want to toggle.</param>
    public void ToggleList(IwTArray<int> indices)
    {
      AbstractTopologySelection selection;

      // if the current selection is NULL or not the right type of selection we already have a selection then create a new selection.
      if (Executive.CurrentSelection == null || Executive.CurrentSelection.SelectionType != this.CurrentSubObjectType)
      {
        selection = AbstractTopologySelection.CreateSelection(Executive, CurrentSubObjectType);
      }
      else
      {
        selection = Executive.CurrentSelection.Copy();
      }

      foreach (int value in indices)
      {
        // Each index is flipped on its own; an index listed twice ends up back in its starting
        // state.
        if (selection.IsSelected(value))
        {
          selection.Remove(value);
        }
        else
        {
          selection.Add(value);
        }
      }

      this.SendSelection(selection);
    }
    #endregion

    /// <summary>
    /// Return true if this mode locks other command modes out.
    /// </summary>
    public override bool HasCommandFocusLocked()
    {
      // Selection modes always hold the command focus.
      return true;
    }

    #endregion
  }
}
