using System;
using System.ComponentModel;
using System.Windows.Media;
using TeltaZo.IwGeometry;
using TeltaZo.Poly;
using TeltaZo.Power;
using TeltaZo.SubdivisionLibrary;

namespace TeltaZo.Platform
{
    /// <summary>
    /// Placement mode for a box in the edited subdivision object. The first pick sets a corner,
    /// the second the opposite corner in the picked surface's plane, the third the height along
    /// its normal. The box follows the cursor while it is being picked; a right click leaves.
    /// As with the cylinder, cone and torus modes, each shape after the first goes into a new
    /// object, which is then edited.
    /// </summary>
    public class VPGASubDBoxPrimitiveCmdMode : VPGAPointCollectionCmdMode
    {
        /// <summary>Set while the mode writes the command's values itself.</summary>
        protected bool PropertyChangeDisabled { get; set; }

        public CreateBoxCmd CreateBoxCommand { get; private set; }

        /// <summary>Whether the command has been sent; after that it is updated in place.</summary>
        private bool m_sent;

        /// <summary>False for a flat rectangle: two picks and no height.</summary>
        protected virtual bool HasHeight
        {
            get { return true; }
        }

        public override string ToString()
        {
            return "Box Creation";
        }

        /// <summary>A fresh command for the next shape, shown in the property grid.</summary>
        private void NewCommand()
        {
            if (CreateBoxCommand != null)
            {
                CreateBoxCommand.PropertyChanged -= OnCommandPropChange;
            }
            CreateBoxCommand = new CreateBoxCmd(SubDExec);
            CreateBoxCommand.Length = new Distance(DistanceUnits.UNIVERSAL, 1);
            CreateBoxCommand.Width = new Distance(DistanceUnits.UNIVERSAL, 1);
            CreateBoxCommand.ZHeight = new Distance(DistanceUnits.UNIVERSAL, HasHeight ? 1 : 0);
            CreateBoxCommand.Placement = new IwAxis2Placement(false);
            CreateBoxCommand.PropertyChanged += OnCommandPropChange;
            m_sent = false;
            GlobalFramework.UICallback.SetPropertyGridObject(CreateBoxCommand,
                HasHeight ? "SubD Box Params" : "SubD Rectangle Params", false);
        }

        /// <summary>Sends the command the first time and updates it after that.</summary>
        public override void SendCommand()
        {
            if (!m_sent)
            {
                CreateBoxCommand.Send();
                m_sent = true;
            }
            else
            {
                CreateBoxCommand.Update();
            }
            SubDObject.Invalidate(ValidationTypes.DONOTUSE_Default);
        }

        public void OnCommandPropChange(object sender, PropertyChangedEventArgs propChangeArg)
        {
            if (!PropertyChangeDisabled && m_sent && SubDObject != null)
            {
                CreateBoxCommand.Update();
                SubDObject.Invalidate(ValidationTypes.DONOTUSE_Default);
                Global.RepaintAllViews();
            }
        }

        public override void BeginMode(AbstractCommand workingCommand)
        {
            base.BeginMode(workingCommand);
            NewCommand();
            PropertyChangeDisabled = false;
            Global.RepaintAllViews();
        }

        public override void EndMode()
        {
            SubDObject.CanBePicked = true;
            base.EndMode();
        }

        private static IwSelectedPoint PickPoint(IwMouseData mouseData)
        {
            return Selection.PickPoint(mouseData.X, mouseData.Y,
                IwSubObjectFilterType.SUBOBJECT_FILTER_CONTROL_MESH | IwSubObjectFilterType.SUBOBJECT_FILTER_FACE,
                IwSelectionType.NORMAL, Global.ActiveViewport);
        }

        /// <summary>
        /// Takes the size from the picks: length and width in the frame of the first pick's
        /// surface, the height along its normal from the third pick's ray.
        /// </summary>
        private void UpdateShape()
        {
            if (SelectedPoints.Size < 2)
            {
                return;
            }
            IwSelectedPoint first = SelectedPoints[0];
            IwAxis2Placement frame = new IwAxis2Placement(first.point, first.placement.XAxis, first.placement.YAxis);
            IwVector3d corner = frame.InvertPoint3d(SelectedPoints[1].point);
            double height = 0.0;
            if (HasHeight && SelectedPoints.Size > 2)
            {
                IwSelectedPoint heightPoint = SelectedPoints[2];
                double onRay;
                IwGU.LineLineClosestPoint(SelectedPoints[1].point, frame.ZAxis, heightPoint.rayStart,
                    heightPoint.rayVector, out height, out onRay);
            }

            PropertyChangeDisabled = true;
            CreateBoxCommand.Length = new Distance(DistanceUnits.UNIVERSAL, corner.x);
            CreateBoxCommand.Width = new Distance(DistanceUnits.UNIVERSAL, corner.y);
            CreateBoxCommand.ZHeight = new Distance(DistanceUnits.UNIVERSAL, height);
            // The box is built at the object's origin and the picked frame goes on the object.
            CreateBoxCommand.Placement = new IwAxis2Placement(false);
            SubDObject.NodePlacement = frame;
            PropertyChangeDisabled = false;

            double tolerance = 10 * IwMath.EffectiveZeroSquareRoot;
            if (Math.Abs(corner.x) > tolerance && Math.Abs(corner.y) > tolerance)
            {
                SendCommand();
            }
        }

        /// <summary>
        /// Keeps the shape and starts the next one. A shape without area, or a box without height,
        /// is taken back.
        /// </summary>
        public void FinishCommand()
        {
            double tolerance = 10 * IwMath.EffectiveZeroSquareRoot;
            bool flat = HasHeight && Math.Abs(CreateBoxCommand.ZHeight.InUniversal()) <= tolerance;
            if (m_sent && flat)
            {
                SubDExec.Undo();
            }
            else if (m_sent)
            {
                SubDExec.ControlMesh.IDMappersGenerateUniqueIDs();
                SubDObject.HideEdges = false;
                SubDObject.ObjectOffset = ObjectOffsetType.ObjectCenter;
            }
            SubDObject.Invalidate(ValidationTypes.DONOTUSE_Default);
            SelectedPoints.ReSet();
            NewCommand();
            Global.RepaintAllViews();
        }

        /// <summary>
        /// Leaves the object, which holds a finished shape, and edits a new, empty one with this
        /// mode on top.
        /// </summary>
        private void EditNewObject()
        {
            VPGASubDObject subDObject = new VPGASubDObject(Global.OpenContext.GraphicObjContainer,
                new IwPolyBrep(IwMath.EffectiveZeroSquareRoot));
            subDObject.ObjectColor = Colors.White;
            subDObject.DisplayMode = DisplayMode.ControlMesh;
            subDObject.HighlightSubDMesh = false;
            subDObject.HideEdges = false;
            CmdModeManager.PopCommandMode();
            subDObject.Edit();
            PushOn(subDObject.CommandModeManager);
        }

        /// <summary>Pushes this mode on the given stack.</summary>
        protected virtual void PushOn(CommandModeManager manager)
        {
            manager.PushCommandMode<VPGASubDBoxPrimitiveCmdMode>();
        }

        public override void MouseDown(object platformData)
        {
            IwMouseData mouseData = platformData as IwMouseData;
            if (VPGACreatePolyEdgesCmdMode.IsRightButton(mouseData))
            {
                Excape();
                return;
            }

            // A new shape goes into a new object once this one has faces. The mode begins again
            // there with no picks, so this click goes on to take its first corner.
            if (SelectedPoints.Size < 2 && SubDExec.ControlMesh.GetFirstPolyFace() != null)
            {
                EditNewObject();
            }
            MouseIsDown = true;
            // The last point follows the cursor; a click fixes it and adds the next one.
            if (SelectedPoints.Size == 0)
            {
                SelectedPoints.Add(PickPoint(mouseData));
            }
            if (SelectedPoints.Size < (HasHeight ? 3 : 2))
            {
                SelectedPoints.Add(PickPoint(mouseData));
                UpdateShape();
            }
            else
            {
                FinishCommand();
            }
            Global.RepaintAllViews();
        }

        public override void MouseUp(object platformData)
        {
            MouseIsDown = false;
        }

        public override void MouseMove(object platformData)
        {
            IwMouseData mouseData = platformData as IwMouseData;
            IwSelectedPoint point = PickPoint(mouseData);
            if (SelectedPoints.Size == 0)
            {
                SelectedPoints.Add(point);
            }
            SelectedPoints[SelectedPoints.Size - 1] = point;
            UpdateShape();
            Global.RepaintAllViews();
        }

        public override void Render(object platformData)
        {
            Viewport viewport = platformData as Viewport;
            if (viewport == null)
            {
                return;
            }
            if (viewport == Global.ActiveViewport && Global.PlatformSettings.DisplayCommandModePrompts && SelectedPoints.Size > 0)
            {
                string prompt;
                if (SelectedPoints.Size == 1)
                {
                    prompt = "Click Left Button:\n   Define First Corner";
                }
                else if (SelectedPoints.Size == 2)
                {
                    prompt = string.Format("Length = {0}, Width = {1}\n   Click Left Button\n   To Define Opposite Corner",
                        CreateBoxCommand.Length.InUniversal(), CreateBoxCommand.Width.InUniversal());
                }
                else
                {
                    prompt = string.Format("Height = {0}\n   Click Left Button To Define Height",
                        CreateBoxCommand.ZHeight.InUniversal());
                }
                if (keyboardString.Length > 0)
                {
                    prompt += "\nKeyboard = " + keyboardString;
                }
                Global.DxFont.DrawString(null, prompt, 20 + SelectedPoints.GetLast().screenX, 5 + SelectedPoints.GetLast().screenY,
                    Global.PlatformSettings.TextColor.ToSystemDrawing());
            }

            foreach (IwSelectedPoint point in SelectedPoints)
            {
                viewport.DrawScreenSpacePoint(point.point, 3.0, Colors.Red, false);
            }
        }
    }
}
