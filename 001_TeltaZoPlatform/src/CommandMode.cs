/*
 * Manages interactive command modes for an edited geometry object. CommandModeManager keeps its
 * own stack of active modes but takes mode instances from one static dictionary keyed by mode
 * type, so every manager shares a single instance of each registered mode. A command is routed by
 * finding the registered mode that handles the command's exact type, pausing the top mode, pushing
 * the found one and calling BeginMode. EndMode and RestartMode run as modes leave or resurface.
 * AbstractCommandMode supplies these lifecycle hooks, gizmo hooks, typed numeric entry for a
 * selected gizmo and accessors for the currently edited object.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Input;
using System.ComponentModel;
using TeltaZo.Power;
using TeltaZo.IwGeometry;
using TeltaZo.SubdivisionLibrary;


namespace TeltaZo.Platform
{
  /// <summary>
  /// Through its own methods the stack holds at most two modes after a push, and PopCommandMode
  /// never removes the bottom one; only ClearCommandStack empties it.
  /// </summary>
  public class CommandModeManager : Node
  {
    [field: NonSerialized]
    public event Action<AbstractCommandMode> CommandModeActivated;

    /// <summary>
    /// Static, so registrations made through any manager are visible to all of them and outlive
    /// each manager.
    /// </summary>
    private static Dictionary<Type, AbstractCommandMode> CommandModeDict
    { get; set; }

    public Stack<AbstractCommandMode> CommandModeStack { get; private set; }

    public AbstractGeomObject AbsGeomObject { get; private set; }

    public AbstractExecutive Executive
    {
      get { return AbsGeomObject.AbsExecutive; }
    }

    public CommandModeManager(AbstractGeomObject geomObject)
      : base(null)
    {
      AbsGeomObject = geomObject;

      // creat the command mode stack
      CommandModeStack = new Stack<AbstractCommandMode>();

      // create the command mode dictionary
      if (CommandModeDict == null)
      {
        CommandModeDict = new Dictionary<Type, AbstractCommandMode>();
      }
    }

    protected override void Dispose(bool disposing)
    {
      if (!this.disposed)
      {
        if (disposing)
        {
          // Only modes still on this stack that are no longer registered are disposed. Registered
          // modes stay alive in the shared dictionary.
          foreach (AbstractCommandMode cmdMode in this.CommandModeStack)
          {
            if (!CommandModeDict.ContainsValue(cmdMode))
            {
              cmdMode.Dispose();
            }
          }
        }
        base.Dispose(disposing);
      }
    }


    public IwTArray<AbstractCommandMode> GetRegisteredCommandModes()
    {
      IwTArray<AbstractCommandMode> list = new IwTArray<AbstractCommandMode>();

      foreach (KeyValuePair<Type, AbstractCommandMode> kvp in CommandModeDict)
      {
        list.Add(kvp.Value);
      }

      return list;
    }

    /// <summary>
    /// The first instance registered for a type wins; a later instance of the same type is ignored
    /// and is not disposed here.
    /// </summary>
    public void RegisterPlatformCommandMode(AbstractCommandMode commandMode)
    {
      // store it in the dictionary
      if (!CommandModeDict.ContainsKey(commandMode.GetType()))
      {
        CommandModeDict[commandMode.GetType()] = commandMode;
      }
    }

    /// <summary>
    /// The mode is disposed even if it is still on some manager's stack, where it stays.
    /// </summary>
    public void UnRegisterAndDeletePlatformCommandMode(Type commandModeType)
    {
      if (CommandModeDict.ContainsKey(commandModeType))
      {
        // get it
        AbstractCommandMode cmdMode = CommandModeDict[commandModeType];
        // remove it
        CommandModeDict.Remove(commandModeType);
        // delete it
        cmdMode.Dispose();
      }
    }

    /// <summary>
    /// Matches on the exact command type, so a subclass of a handled command type is not found. If
    /// several modes handle the type, the first one met in dictionary enumeration is returned.
    /// </summary>
    public bool TryFindCommandMode(Type commandType, out Type cmdModeType)
    {
      cmdModeType = null;

      // find the appropriate command mode
      foreach (AbstractCommandMode mode in CommandModeDict.Values)
      {
        if (mode.CommandTypesHandled.Contains(commandType))
        {
          cmdModeType = mode.GetType();
          return true;
        }
      }
      return false;
    }

    private void NotifyCommandModeActivated(AbstractCommandMode commandMode)
    {
      if (CommandModeActivated != null)
      {
        CommandModeActivated.Invoke(commandMode);
      }
    }

    public bool PushCommandMode(AbstractCommand workingCommand)
    {
      Type cmdModeType;

      // Returns false and pushes nothing when no registered mode handles this command type.
      if (TryFindCommandMode(workingCommand.GetType(), out cmdModeType))
      {
        PushCommandMode(cmdModeType, workingCommand);
        return true;
      }
      else
      {
        return false;
      }
    }

    /// <summary>
    /// Throws ArgumentException for an unregistered mode type, before any stack change.
    /// </summary>
    private void PushCommandMode(Type commandModeType, AbstractCommand workingCommand = null)
    {
      if (!CommandModeDict.ContainsKey(commandModeType))
      {
        throw new ArgumentException("Unregistered type supplied. First call RegisterPlatformCommandMode with an instance of this type.", "commandModeType");
      }

      // pause the current command mode
      if (CommandModeStack != null && CommandModeStack.Count > 0)
      {
        AbstractCommandMode tmpMode = CommandModeStack.Peek();
        tmpMode.PauseMode();
      }

      // If we get a second command mode onto the stack take off the current one
      // The reason for this is that selecting a command before the current one has finished
      // causes the first command to be "remember" and reexecutive inexplicably
      if (CommandModeStack.Count > 1)
      {
        // With [A, B] on the stack, pushing C first pauses B, then pops B (which calls its
        // EndMode), leaving [A] before C is pushed.
        IwAssert.IsTrue(CommandModeStack.Count == 2);
        this.PopCommandMode();
      }

      // push the new desired command mode onto the stack
      AbstractCommandMode newMode = CommandModeDict[commandModeType];
      CommandModeStack.Push(newMode);

      // start it up
      newMode.BeginMode(workingCommand);
      // A mode that fails to start is removed from the stack again. The command it was given, if
      // any, is also undone and dropped from the executive's command stack, and the mode
      // underneath is restarted.
      if (newMode.ErrorStartingMode)
      {
        // kill it and restore the current mode
        newMode.ErrorStartingMode = false;
        // The flag is cleared because the same instance is reused on its next push. After the pop,
        // the mode now on top gets RestartMode even when it was not the one paused.
        CommandModeStack.Pop();
        if (workingCommand != null)
        {
          // The command is first undone with a state check and only then dropped from the
          // executive's stack.
          this.Executive.CommandStack.MoveOneBack(CommandStack.StackChangeType.UseStateCheck);
          this.Executive.CommandStack.RemoveLast();
        }

        if (CurrentCommandMode != null)
        {
          CurrentCommandMode.RestartMode();
        }

        return;
      }

      // notify anyone listening of this change
      NotifyCommandModeActivated(newMode);

      // Pop only acts when more than one mode is stacked, so a one-and-done mode pushed onto an
      // empty stack stays current.
      if (newMode.IsOneAndDoneCommand())
      {
        PopCommandMode();

        return;
      }
    }

    /// <summary>
    /// Pushes with no working command, so BeginMode and the property grid receive null.
    /// </summary>
    public void PushCommandMode<TCommandMode>() where TCommandMode : AbstractCommandMode
    {
      Type commandModeType = typeof(TCommandMode);
      PushCommandMode(commandModeType);
    }

    /// <summary>
    /// The bottom mode is never popped. Each popped mode gets EndMode, and icons are flagged for
    /// refresh.
    /// </summary>
    public void PopCommandMode()
    {
      // if we have anymore items in the stack pop the top item off
      if (CommandModeStack.Count > 1)
      {
        AbstractCommandMode tmpMode = CommandModeStack.Pop();
        tmpMode.EndMode();

        AbstractExecutive.IconsNeedUpdate = true;
      }
    }

    /// <summary>
    /// Unlike PopCommandMode this also ends the bottom mode and does not flag icons for refresh.
    /// </summary>
    public void ClearCommandStack()
    {
      while (CommandModeStack.Count > 0)
      {
        AbstractCommandMode tmpMode = CommandModeStack.Pop();
        tmpMode.EndMode();
      }
    }

    public AbstractCommandMode CurrentCommandMode
    {
      get
      {
        if (CommandModeStack.Count > 0)
        {
          return CommandModeStack.Peek();
        }
        return null;
      }
    }

    public AbstractCommandMode PreviousCommandMode
    {
      get
      {
        // Peeks one below the top by popping and re-pushing it. Stack.Pop throws
        // InvalidOperationException when the stack is empty.
        AbstractCommandMode rtn1 = CommandModeStack.Pop();
        AbstractCommandMode rtn2 = null;
        if (CommandModeStack.Count > 0)
        {
          rtn2 = CommandModeStack.Peek();
        }
        CommandModeStack.Push(rtn1);
        return rtn2;
      }
    }

    public int StackCount
    {
      get { return CommandModeStack.Count; }
    }
  }

  public class SketchCommandModes
  {
    /// <summary>
    /// Static, so the two modes are registered once per process whichever distributor is passed;
    /// the static dictionary makes that registration global anyway.
    /// </summary>
    static bool registeredSketchAlready = false;
    public static void RegisterSketchCommandModes(VPGACommandModeDistributor cmd)
    {
      // prevent double registration of these modes
      if (!registeredSketchAlready)
      {
        registeredSketchAlready = true;

        cmd.CommandModeMgr.RegisterPlatformCommandMode
          (
          new VPGACreateSketchEdgesCmdMode()
          );
        cmd.CommandModeMgr.RegisterPlatformCommandMode
          (
          new VPGASketchFilletCmdMode()
          );
      }
    }

    public class VPGASketchFilletCmdMode : AbstractCommandMode
    {
      public SketchFilletCmd sketchFilletCommand;
      public override AbstractCommand CurrentCommand
      {
        get
        {
          return sketchFilletCommand;
        }
        // The value must be a SketchFilletCmd, or the cast yields null and the subscription
        // throws. Each set adds another handler.
        set
        {
          sketchFilletCommand = value as SketchFilletCmd;
          sketchFilletCommand.PropertyChanged += OnCommandPropChange;
        }
      }

      public VPGASketchFilletCmdMode()
        : base()
      {
      }

      /// <summary>
      /// Any property change reruns the fillet, invalidates the edited sketch and repaints every
      /// view.
      /// </summary>
      public void OnCommandPropChange(object sender, PropertyChangedEventArgs propChangeArg)
      {
        sketchFilletCommand.Update();

        SketchObject.Invalidate(ValidationTypes.InvalidateAll);
        Global.RepaintAllViews();
      }

      public override void Excape()
      {
        // Pops through the edit object's manager, which also calls EndMode on this mode.
        this.CmdModeManager.PopCommandMode();
        Global.RepaintAllViews();
      }

      /// <summary>
      /// Does not call the base, but this class keeps the base HasGizmos returning false, so the
      /// base would only clear the grid as well.
      /// </summary>
      public override void EndMode()
      {
        GlobalFramework.UICallback.SetPropertyGridObject(null, (string)null, false);
      }
    }

  }


  /// <summary>
  /// HasGizmos gates every gizmo hook; a subclass that returns true must override InitGizmos,
  /// HideGizmos, ShowGizmos and DeleteGizmos, whose base versions throw.
  /// </summary>
  public abstract class AbstractCommandMode : Node
  {
    #region Members

    /// <summary>
    /// Subclasses fill this with the command types they handle; TryFindCommandMode matches against
    /// it.
    /// </summary>
    protected List<Type> m_commandTypesHandled;
    /// <summary>
    /// Typed-value buffer for a selected gizmo; it starts null, which string concatenation treats
    /// as empty.
    /// </summary>
    private string kbdInput;

    public delegate void PropertyChangedCallback();
    public PropertyChangedCallback PropertyChangedEvent;

    public abstract void Excape();
    protected bool TurnOffGizmoSnapInPropChange { get; set; }

    public void NotifyPropertyChanged()
    {
      if (PropertyChangedEvent != null)
      {
        PropertyChangedEvent();
      }
    }

    public StringBuilder keyboardString = new StringBuilder();

    #endregion

    #region Methods

    public AbstractCommandMode()
      : base(null)
    {
      m_commandTypesHandled = new List<Type>();
    }

    #region Casted object accessors/helpers
    /// <summary>
    /// These accessors query the UI callback's current editing object on each access and return
    /// null when it is of another kind.
    /// </summary>
    [Browsable(false)]
    public VPGASketchObject SketchObject
    {
      get { return GlobalFramework.UICallback.GetEditingObject() as VPGASketchObject; }
    }

    [Browsable(false)]
    public VPGASubDObject SubDObject
    {
      get { return GlobalFramework.UICallback.GetEditingObject() as VPGASubDObject; }
    }

    [Browsable(false)]
    public VPGABrepObject BrepObject
    {
      get { return GlobalFramework.UICallback.GetEditingObject() as VPGABrepObject; }
    }

    [Browsable(false)]
    public VPGAMeshObject MeshObject
    {
      get { return GlobalFramework.UICallback.GetEditingObject() as VPGAMeshObject; }
    }

    /// <summary>
    /// Same pattern for the executive of the edited object.
    /// </summary>
    [Browsable(false)]
    public MeshExecutive MeshExec
    {
      get
      {
        AbstractExecutive absExec = GlobalFramework.UICallback.GetEditingObjectExecutive();
        return absExec as MeshExecutive;
      }
    }

    [Browsable(false)]
    public BrepExecutive BrepExec
    {
      get
      {
        AbstractExecutive absExec = GlobalFramework.UICallback.GetEditingObjectExecutive();
        return absExec as BrepExecutive;
      }
    }

    [Browsable(false)]
    public SketchExecutive SketchExec
    {
      get
      {
        AbstractExecutive absExec = GlobalFramework.UICallback.GetEditingObjectExecutive();
        return absExec as SketchExecutive;
      }
    }

    [Browsable(false)]
    public SubDExecutive SubDExec
    {
      get
      {
        AbstractExecutive absExec = GlobalFramework.UICallback.GetEditingObjectExecutive();
        return absExec as SubDExecutive;
      }
    }

    [Browsable(false)]
    public AbstractExecutive AbstractExec
    {
      get
      {
        AbstractExecutive absExec = GlobalFramework.UICallback.GetEditingObjectExecutive();
        return absExec;
      }
    }

    /// <summary>
    /// The manager of whatever object is being edited now, or null when none is; RemoveCurrentMode
    /// uses it directly, so an edit object must exist there.
    /// </summary>
    [Browsable(false)]
    public CommandModeManager CmdModeManager
    {
      get
      {
        AbstractGeomObject obj = Global.GetEditObject();
        if (obj == null)
        {
          return null;
        }
        return obj.CommandModeManager;
      }
    }
    #endregion

    #region General Accessors

    internal System.Collections.ObjectModel.ReadOnlyCollection<Type> CommandTypesHandled
    {
      // A read-only view over the live list, so later additions by the subclass show through.
      get { return m_commandTypesHandled.AsReadOnly(); }
    }

    [Browsable(false)]
    public bool ModeObjectUnderCursor { get; set; }

    #endregion

    #region Manage Mode Life Cycle

    public virtual void PauseMode()
    {
      // Gizmos are hidden, not deleted, so RestartMode can show them again.
      if (true == this.HasGizmos())
      {
        this.HideGizmos();
      }
    }

    public virtual void BeginMode(TeltaZo.SubdivisionLibrary.AbstractCommand workingCommand)
    {
      // InitGizmos may set ErrorStartingMode. The early return then skips ShowGizmos and the
      // property grid, and the manager unwinds the push.
      ErrorStartingMode = false;
      if (true == this.HasGizmos())
      {
        this.InitGizmos();
        if (ErrorStartingMode)
        {
          return; // no point in showing them if we created none
        }
        this.ShowGizmos();
      }
      GlobalFramework.UICallback.SetPropertyGridObject(workingCommand, "Command Parameters", false);
    }

    /// <summary>
    /// Reset by BeginMode and by the manager after it reacts to a failed start.
    /// </summary>
    [Browsable(false)]
    public bool ErrorStartingMode { get; set; }

    public virtual void EndMode()
    {
      if (true == this.HasGizmos())
      {
        // Gizmos are deleted here, unlike PauseMode which only hides them.
        this.DeleteGizmos();
      }

      GlobalFramework.UICallback.SetPropertyGridObject(null, (string)null, false);
    }

    public virtual void RestartMode()
    {
      if (true == this.HasGizmos())
      {
        this.ShowGizmos();
      }
      // Shows CurrentCommand, not the working command BeginMode received.
      GlobalFramework.UICallback.SetPropertyGridObject(this.CurrentCommand, "Command Parameters", false);
    }

    /**
     * Computes average edge length of the edges surrounding the selection.
     * If there aren't any, uses the edges of the selected faces.
     *
     *   <returns>double</returns>
    */
    public double ComputeAvgLengthOfEdgesSurroundingSelection()
    {
      // Needs a SubD executive. When no edges surround the selection, that selection must be a
      // PolyFaceSelection or the fallback dereferences null.
      if(null != SubDExec)
      {
        IwTArray<TeltaZo.Poly.IwPolyEdge> edges = new IwTArray<TeltaZo.Poly.IwPolyEdge>();

        edges = SubDExec.CurrentSelection.GetEdgesSurroundingSelection();

        // if there's no edges then use the edges from the faces.
        if(edges.Size==0)
        {
          PolyFaceSelection faceSel = SubDExec.CurrentSelection as PolyFaceSelection;
          edges = faceSel.GetPolyEdges();
        }

        // average the edge lengths
        if(edges.Size>0)
        {
          double sumEdgeLens = 0.0;// sum the edge length
          for (int i = 0; i < edges.GetSize(); i++)
          {
            sumEdgeLens += edges[i].Length();
          }

          // Lengths 2, 3 and 4 give 9 / 3 = 3.
          return sumEdgeLens/edges.GetSize();
        }
      }
      // Reached with no SubD executive or no edges; the assertion fires and 0.0 is returned.
      IwAssert.Fails();
      return 0.0; // shouldn't really get here.
    }

    /// <summary>
    /// Default mode policies; subclasses override the ones they need.
    /// </summary>
    public virtual int GetCommandExecuteCount()
    {
      return 1;
    }

    public virtual bool RightClickExitsCommandMode()
    {
      return true;
    }

    public virtual bool HasCommandFocusLocked()
    {
      return true;
    }

    public virtual bool IsStickyCommand()
    {
      return true;
    }

    /// <summary>
    /// Override this and return true if you only want ExectionCount to be 1
    /// </summary>
    public virtual bool IsOneAndDoneCommand()
    {
      return false;
    }

    public void ExitCurrentMode()
    {
      this.RemoveCurrentMode();
    }

    [Browsable(false)]
    public virtual AbstractCommand CurrentCommand { get; set; }

    public virtual void RemoveCurrentMode()
    {
      CmdModeManager.PopCommandMode();
    }

    private bool IsNumeric(string num)
    {
      // A lone minus sign counts as numeric; anything else must convert with Convert.ToInt32.
      if (num == "-")
      {
        return true;
      }
      try
      {
        Convert.ToInt32(num);
        return true;
      }
      catch
      {
        return false;
      }
    }

    public virtual bool HasGizmos()
    {
      return false;
    }

    public virtual bool IsAnyGizmoSelected()
    {
      return false;
    }

    /// <summary>
    /// The base gizmo hooks throw, because they are only called when HasGizmos returns true.
    /// </summary>
    public virtual void InitGizmos()
    {
      IwAssert.Throw(IwThrowExceptions.IwInvalidMethodCall);
    }

    public virtual void HideGizmos()
    {
      IwAssert.Throw(IwThrowExceptions.IwInvalidMethodCall);
    }

    public virtual void ShowGizmos()
    {
      IwAssert.Throw(IwThrowExceptions.IwInvalidMethodCall);
    }

    public virtual void DeleteGizmos()
    {
      IwAssert.Throw(IwThrowExceptions.IwInvalidMethodCall);
    }

    public virtual void SnapGizmoPlacements()
    {
      // Unlike the other hooks this only reports a message and returns.
      IwAssert.Message("IwAssert.Throw(IwThrowExceptions.IwInvalidMethodCall)");
    }

    public virtual void SetSelectedGizmoValue(double value)
    {
      IwAssert.Throw(IwThrowExceptions.IwInvalidMethodCall);
    }

    #endregion

    // Keyboard Input for editing value through widgets
    public string GetCurrentKeyboardString()
    {
      // Null until a key is buffered; empty after Return.
      return kbdInput;
    }

    public virtual void KeyDown(object platformData)
    {
      KeyEventArgs e = platformData as KeyEventArgs;

      // Keys are ignored unless a gizmo is selected and the data is a WPF KeyEventArgs. Typing 1,
      // period, 5 and Return sends 1.5 to SetSelectedGizmoValue.
      if (IsAnyGizmoSelected() && e != null)
      {
        var tmpConvert = new KeyConverter();
        string tmpStr = tmpConvert.ConvertToString(e.Key);
        // Numeric keypad keys are turned into their bare digit before the IsNumeric check.
        if (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) tmpStr = (e.Key - Key.NumPad0).ToString();

        if (e.Key == System.Windows.Input.Key.Return)
        {  // This will send the edit string to the control shaft!
          try
          {
            // A null or unparsable buffer, or an exception from SetSelectedGizmoValue, lands in
            // the catch, which only clears the buffer.
            double tmpVal = double.Parse(kbdInput);
            SetSelectedGizmoValue(tmpVal);
            kbdInput = "";
          }
          catch
          {
            kbdInput = "";
          }
        }

        else if (e.Key == System.Windows.Input.Key.Back)
        {
          // Backspace on an empty or null buffer does nothing.
          if (!string.IsNullOrEmpty(kbdInput))
          {
            int tmpLength = kbdInput.Length - 1;
            kbdInput = kbdInput.Remove(tmpLength, 1);
          }

        }

        else if (e.Key == System.Windows.Input.Key.OemPeriod)
        {
          kbdInput = kbdInput + ".";
        }

        else
        {
          if (IsNumeric(tmpStr))
          {
            kbdInput = kbdInput + tmpStr;
          }

        }

      }
    }

    public IwTArray<double> ParseKeyboardDoubleString(string doubleString)
    {
      // Splits on spaces and commas and keeps only tokens that parse; "1, 2 x 3" yields tokens 1,
      // empty, 2, x and 3, giving [1, 2, 3].
      IwTArray<double> result = new IwTArray<double>();

      char[] seps = { ' ', ',' };
      foreach (var s in doubleString.Split(seps))
      {
        double test;
        if (Double.TryParse(s, out test))
        {
          result.Add(test);
        }
      }

      return result;
    }
    /// <summary>
    /// Empty input and render hooks that subclasses override as needed.
    /// </summary>
    public virtual void KeyUp(object platformData)
    {
    }

    public virtual void MouseDown(object platformData)
    {
    }

    public virtual void MouseUp(object platformData)
    {
    }

    public virtual void MouseWheel(object platformData)
    {
    }

    public virtual void MouseClick(object platformData)
    {
    }

    public virtual void MouseHover(object platformData)
    {
    }

    public virtual void MouseMove(object platformData)
    {
    }

    public virtual void MouseDoubleClick(object platformData)
    {
    }

    public virtual void Render(object platformData)
    {
    }

    #endregion
  }
}
