using System;
using System.ComponentModel;
using System.Windows.Input;
using TeltaZo.IwGeometry;
using TeltaZo.Power;
using TeltaZo.SubdivisionLibrary;

namespace TeltaZo.Platform
{
    /// <summary>
    /// The top-level mode pushed while one geometry object is edited. It registers the object's
    /// command modes, starts the sub-object selection mode at the bottom of the object's own
    /// command mode stack, and hands every viewport event on to the current mode of that stack.
    /// </summary>
    public class VPGACommandModeDistributor : AbstractTopLevelCommandMode
    {
        /// <summary>
        /// The command mode stack of the edited object; its registry is shared by all objects.
        /// </summary>
        public CommandModeManager CommandModeMgr { get; private set; }

        /// <summary>
        /// The registered selection mode, the bottom mode of CommandModeMgr while editing.
        /// </summary>
        public VPGASubObjectSelectionCmdMode SubObjSelectionCmdMode { get; private set; }

        /// <summary>Where the last mouse press was, to tell a click from a drag.</summary>
        private int m_mouseDownX;
        private int m_mouseDownY;

        public VPGACommandModeDistributor(AbstractGeomObject geomObject)
        {
            CommandModeMgr = geomObject.CommandModeManager;

            // Only the first instance of a type is kept by the registry, so the selection mode is
            // taken back from it.
            CommandModeMgr.RegisterPlatformCommandMode(new VPGASubObjectSelectionCmdMode());
            foreach (AbstractCommandMode mode in CommandModeMgr.GetRegisteredCommandModes())
            {
                if (mode.GetType() == typeof(VPGASubObjectSelectionCmdMode))
                {
                    SubObjSelectionCmdMode = (VPGASubObjectSelectionCmdMode)mode;
                }
            }

            if (geomObject is VPGASubDObject)
            {
                SubDCommandModes.RegisterSubDCommandModes(this);
            }
            else if (geomObject is VPGAMeshObject)
            {
                MeshCommandModes.RegisterMeshCommandModes(this);
            }
            else if (geomObject is VPGASketchObject)
            {
                SketchCommandModes.RegisterSketchCommandModes(this);
            }
            else if (geomObject is VPGABrepObject)
            {
                BrepCommandModes.RegisterBrepCommandModes(this);
                QuadMeshCommandModes.RegisterQuadMeshCommandModes(this);
            }
        }

        /// <summary>The current mode of the object's stack.</summary>
        private AbstractCommandMode CurrentMode
        {
            get { return CommandModeMgr.CurrentCommandMode; }
        }

        /// <summary>
        /// Starts the selection mode at the bottom of the object's stack, so that a mode pushed
        /// right after Edit goes on top of it and can be left. Edit pushes this mode before it
        /// tells the UI which object it edits, so the selection mode begins before the object's
        /// executive can be reached.
        /// </summary>
        public override void BeginMode()
        {
            if (CommandModeMgr.StackCount == 0)
            {
                CommandModeMgr.PushCommandMode<VPGASubObjectSelectionCmdMode>();
            }
        }

        /// <summary>
        /// Ends every mode of the object's stack and leaves editing of the object.
        /// </summary>
        public override void EndMode()
        {
            CommandModeMgr.ClearCommandStack();
            GlobalFramework.UICallback.SetEditingObject(null, false);
            Global.RepaintAllViews();
        }

        public override void PauseMode()
        {
            if (CurrentMode != null)
            {
                CurrentMode.PauseMode();
            }
        }

        public override void RestartMode()
        {
            if (CurrentMode != null)
            {
                CurrentMode.RestartMode();
            }
        }

        public override void Render(Viewport viewport, DrawingMode drawingMode)
        {
            if (CurrentMode != null)
            {
                CurrentMode.Render(viewport);
            }
        }

        public override void KeyDown(object sender, KeyEventArgs e)
        {
            base.KeyDown(sender, e);
            if (CurrentMode != null)
            {
                CurrentMode.KeyDown(e);
            }
        }

        public override void KeyUp(object sender, KeyEventArgs e)
        {
            if (CurrentMode != null)
            {
                CurrentMode.KeyUp(e);
            }
        }

        public override void MouseDown(object sender, MouseEventArgs e)
        {
            IwMouseData data = new IwMouseData(sender, e);
            m_mouseDownX = data.X;
            m_mouseDownY = data.Y;
            if (CurrentMode != null)
            {
                CurrentMode.MouseDown(data);
            }
        }

        /// <summary>
        /// A release where the press was also counts as a click for the current mode.
        /// </summary>
        public override void MouseUp(object sender, MouseEventArgs e)
        {
            IwMouseData data = new IwMouseData(sender, e);
            if (CurrentMode != null)
            {
                CurrentMode.MouseUp(data);
            }
            if (CurrentMode != null && data.X == m_mouseDownX && data.Y == m_mouseDownY)
            {
                CurrentMode.MouseClick(data);
            }
        }

        public override void MouseMove(object sender, MouseEventArgs e)
        {
            if (CurrentMode != null)
            {
                CurrentMode.MouseMove(new IwMouseData(sender, e));
            }
        }

        public override void MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (CurrentMode != null)
            {
                CurrentMode.MouseWheel(new IwMouseData(sender, e));
            }
        }

        public override void MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (CurrentMode != null)
            {
                CurrentMode.MouseDoubleClick(new IwMouseData(sender, e));
            }
        }

        /// <summary>
        /// Base of the modes that edit one command of type TCommand. The mode creates the command
        /// for the edited object's executive and sends it when it begins, so the object shows the
        /// result at once. Its gizmos and the property panel then change the command's values,
        /// and every change updates the sent command in place. Leaving the mode keeps it.
        /// </summary>
        public class VPGAEditableCommandCmdMode<TCommand> : AbstractCommandMode
            where TCommand : AbstractCommand
        {
            private TCommand m_workingCommand;

            public VPGAEditableCommandCmdMode()
            {
                m_commandTypesHandled.Add(typeof(TCommand));
            }

            /// <summary>
            /// The command being edited. Setting it moves the property change handler to the new
            /// command.
            /// </summary>
            [Browsable(false)]
            public TCommand WorkingCommand
            {
                get { return m_workingCommand; }
                set
                {
                    if (m_workingCommand != null)
                    {
                        m_workingCommand.PropertyChanged -= OnCommandPropChange;
                    }
                    m_workingCommand = value;
                    if (m_workingCommand != null)
                    {
                        m_workingCommand.PropertyChanged += OnCommandPropChange;
                    }
                }
            }

            [Browsable(false)]
            public override AbstractCommand CurrentCommand
            {
                get { return WorkingCommand; }
                set { WorkingCommand = value as TCommand; }
            }

            /// <summary>The edited object.</summary>
            [Browsable(false)]
            public AbstractGeomObject GeomObject
            {
                get { return Global.GetEditObject(); }
            }

            /// <summary>A new command for the edited object's executive.</summary>
            protected TCommand CreateCommand()
            {
                return (TCommand)Activator.CreateInstance(typeof(TCommand), AbstractExec);
            }

            /// <summary>Makes a new working command and sends it.</summary>
            protected virtual GeomOperationTypes SendNewCommand()
            {
                WorkingCommand = CreateCommand();
                GeomOperationTypes result = WorkingCommand.Send();
                GlobalFramework.UICallback.RepaintMainWindow();
                return result;
            }

            /// <summary>
            /// Edits the given command when the mode was pushed for one, otherwise starts and
            /// sends a new command. The gizmos and the property panel follow.
            /// </summary>
            public override void BeginMode(AbstractCommand workingCommand)
            {
                TurnOffGizmoSnapInPropChange = false;
                TCommand command = workingCommand as TCommand;
                if (command != null)
                {
                    WorkingCommand = command;
                }
                else if (SendNewCommand() == GeomOperationTypes.Failure)
                {
                    // The manager takes the mode off its stack again and drops the command.
                    ErrorStartingMode = true;
                    return;
                }

                GeomObject.Invalidate(ValidationTypes.Cache | ValidationTypes.SelectionOnly |
                    ValidationTypes.ClearSelection | ValidationTypes.Selection);
                base.BeginMode(WorkingCommand);
                Global.RepaintAllViews();
            }

            public override void EndMode()
            {
                base.EndMode();
                WorkingCommand = null;
                Global.RepaintAllViews();
            }

            public override void Excape()
            {
                CmdModeManager.PopCommandMode();
                Global.RepaintAllViews();
            }

            /// <summary>
            /// Re-evaluates the sent command with its current values and redraws the object.
            /// </summary>
            public void Update()
            {
                if (WorkingCommand == null)
                {
                    return;
                }
                WorkingCommand.Update();
                GeomObject.Invalidate(ValidationTypes.Geometry);
                Global.RepaintAllViews();
            }

            /// <summary>
            /// Called when a value of the working command changes, from the property panel or a
            /// gizmo.
            /// </summary>
            public virtual void OnCommandPropChange(object sender, PropertyChangedEventArgs propChangeArg)
            {
                Update();
            }
        }
    }
}
