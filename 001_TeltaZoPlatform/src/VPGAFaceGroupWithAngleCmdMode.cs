/*
 * Runs an interactive mode in which mouse clicks on poly faces feed a FaceGroupWithAngleCmd with
 * selection groups, each holding a reference normal and one or more seed faces. BeginMode builds
 * the command from the current face selection using their averaged normal, subscribes to its
 * PropertyChanged so grid edits re-send it, and shows it in the property grid. Clicks add groups:
 * shift or ctrl keeps earlier groups, and ctrl sets the new group's flag to true. Backspace drops
 * the last group. Every change goes through SendCommand, which picks the selection mode from the
 * modifier flags last sampled by SetSelectionOptions, sends the command and refreshes mesh state
 * and display.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using TeltaZo.IwGeometry;
using TeltaZo.Poly;
using TeltaZo.Power;
using TeltaZo.Power.WindowsInterface;
using TeltaZo.SubdivisionLibrary;

namespace TeltaZo.Platform
{
    public class VPGAFaceGroupWithAngleCmdMode : VPGAPointCollectionCmdMode
    {
        /// <summary>
        /// The command being driven; it is created in BeginMode, and KeyDown and MouseDown
        /// dereference it, so BeginMode must run first.
        /// </summary>
        public FaceGroupWithAngleCmd faceGAObject;

        /// <summary>
        /// Modifier state as last read by SetSelectionOptions; SendCommand reads these rather than
        /// the live keyboard.
        /// </summary>
        private bool shiftDown = false, ctrlDown = false;

        private IwTArray<IwPolyFace> alreadySelectedFaces;

        /// <summary>
        /// Shift wins when both modifiers are held, because Add is chosen before Remove is checked.
        /// The mesh notification and redraw run even when no command exists yet.
        /// </summary>
        public override void SendCommand()
        {
            if (faceGAObject != null)
            {
                if (shiftDown)
                {
                    faceGAObject.selMode = FaceGroupWithAngleCmd.SelectionMode.Add;
                }
                else if (ctrlDown)
                {
                    faceGAObject.selMode = FaceGroupWithAngleCmd.SelectionMode.Remove;
                }
                else
                {
                    faceGAObject.selMode = FaceGroupWithAngleCmd.SelectionMode.Normal;
                }

                faceGAObject.Send();
            }
            SubDExec.OnMeshModified(GeomOperationTypes.kPolyModifyVicinity);

            SubDObject.Invalidate(ValidationTypes.DisplayLists);
            GlobalFramework.UICallback.RepaintMainWindow();
        }

        public override void KeyDown(Object platformData)
        {
            // Modifiers are re-read first so that a SendCommand triggered by this key uses the
            // current shift and ctrl state.
            SetSelectionOptions();

            // test for backspace
            if (NativeMethods.IsKeyDown(WindowsKey.Back))
            {
                // Guards RemoveLast on an empty group list; the command is re-sent either way so
                // the result matches the shortened list.
                if (faceGAObject.selGroups.Size > 0)
                {
                    faceGAObject.selGroups.RemoveLast();
                }
                SendCommand();
            }
        }

        public void SetSelectionOptions()
        {
            // check to see if any of the keyModifiers are done, if so, handle them correctly.
            ctrlDown = NativeMethods.IsKeyDown(WindowsKey.ControlKey);

            shiftDown = NativeMethods.IsKeyDown(WindowsKey.ShiftKey);
        }

        public void OnCommandPropChange(Object sender, PropertyChangedEventArgs propChangeArg)
        {
            // redo command/interaction
            SendCommand();
        }

        /// <summary>
        /// Hover only replaces the first stored point with the face under the cursor, for display;
        /// the command is not touched.
        /// </summary>
        public override void MouseMove(Object platformData)
        {
            var mouseData = platformData as IwMouseData;
            IwSelectedPoint point;
            IwSelectionType type = IwSelectionType.kLeftButtonDown;
            Global.ClearSelectionHits();
            point = Selection.PickPoint(mouseData.X, mouseData.Y, IwSubObjectFilterType.kPolyFaces, type, Global.ActiveViewport);

            if (SelectedPoints.GetSize() == 0)
                SelectedPoints.Add(point);
            else
                SelectedPoints[0] = point;
            Global.RepaintAllViews();
        }

        public override void MouseDown(Object platformData)
        {
            var mouseData = platformData as IwMouseData;
            var filter = IwSubObjectFilterType.kPolyFaces;
            SetSelectionOptions();

            // A right button, reported either through the event or through the flag, leaves the
            // mode via Excape.
            if ((mouseData.Event != null && mouseData.Event.RightButton == MouseButtonState.Pressed) || mouseData.RightButton)
            {
                Excape();
                return;
            }
            // A plain click starts a fresh group list, while shift or ctrl keeps earlier groups so
            // the new one combines with them.
            if (!shiftDown && !ctrlDown)
                faceGAObject.selGroups.ReSet();

            MouseIsDown = true;

            if (SelectedPoints.Size < 2)
            {
                FirstPoint = false;
                IwSelectionType type = IwSelectionType.kLeftButtonDown;

                // With reference geometry present, the pick uses kRightSelect instead of a plain
                // left-button pick.
                if (SubDObject.ReferenceGeometry != null)
                    type = IwSelectionType.kRightSelect;

                IwSelectedPoint point = Selection.PickPoint(mouseData.X, mouseData.Y, filter, type, Global.ActiveViewport);

                var faceHit = point.subObjectHit as IwPolyFace;
                if (faceHit != null)
                {
                    var normal = faceHit.GetNormal();

                    // Only ctrl passes true as the group's third argument; shift and plain clicks
                    // pass false.
                    if (ctrlDown)
                    {
                        faceGAObject.selGroups.Add(new FaceGroupWithAngleCmd.SelectionGroup(normal, faceHit, true));
                    }
                    else
                    {
                        faceGAObject.selGroups.Add(new FaceGroupWithAngleCmd.SelectionGroup(normal, faceHit, false));
                    }
                    // The face is also added to the mesh's current selection before the command is
                    // re-sent.
                    SubDObject.SubDExec.CurrentSelection.Add(faceHit.UniqueId);
                    var selected = SubDObject.SubDExec.CurrentSelection as PolyFaceSelection;
                    var poly = selected.GetSelectedFaces();
                    SendCommand();
                }

                SubDExec.Invalidate(ValidationTypes.DisplayLists);
                Global.RepaintAllViews();
            }
        }

        /// <summary>
        /// Works on a copy of the current selection, so the live one is not changed in place, and
        /// submits it as a SelectionCmd.
        /// </summary>
        public void AddToSelection(IwPolyFace face)
        {
            var selectionid = face.UniqueId;

            var exec = SubDObject.SubDExec;
            var selection = exec.CurrentSelection.Copy();
            selection.Add(selectionid);
            // force a selection change command by appending to the current selection
            SendSelection(selection);
        }

        protected void SendSelection(AbstractTopologySelection selection)
        {
            var seledit = new SelectionCmd(SubDObject.SubDExec, selection);
            seledit.Send();
        }

        /// <summary>
        /// Example of the average: normals (0,0,1) and (0,1,0) sum to (0,1,1), then divide by 2 to
        /// give (0,0.5,0.5), which is used as is without renormalising.
        /// </summary>
        public override void BeginMode(AbstractCommand workingCommand)
        {
            // get the current selection
            alreadySelectedFaces = new IwTArray<IwPolyFace>();
            var selection = SubDObject.SubDExec.CurrentSelection as PolyFaceSelection;
            var faces = selection.GetSelectedFaces();

            faceGAObject = new FaceGroupWithAngleCmd(SubDExec);

            // hook up propertychange function
            faceGAObject.PropertyChanged += OnCommandPropChange;

            // compute average normal for this selection
            var avgNorm = new IwVector3d(0, 0, 0);
            foreach (var face in faces)
            {
                avgNorm += face.GetNormal();
            }
            avgNorm /= faces.GetSize();

            faceGAObject.selGroups.Add(new FaceGroupWithAngleCmd.SelectionGroup(avgNorm, faces, false));
            SendCommand();

            GlobalFramework.UICallback.SetPropertyGridObject(faceGAObject, null, false);
            
            // After the first send, the mesh is notified with broad change flags for faces,
            // vertices, edges and ancestor dependencies, then the display lists are rebuilt.
            SubDExec.OnMeshModified(GeomOperationTypes.kPushPopAncestorDependencies |
                GeomOperationTypes.kPolyFacesModified |
                GeomOperationTypes.kPolyVerticesModified |
                GeomOperationTypes.kPolyEdgesModified);

            SubDObject.Invalidate(ValidationTypes.DisplayLists);
            GlobalFramework.UICallback.RepaintMainWindow();
        }
    }
}
