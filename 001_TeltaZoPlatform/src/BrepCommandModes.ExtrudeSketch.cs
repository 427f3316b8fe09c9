/*
 * Drives an interactive extrusion of a sketch. BeginMode builds or reuses an ExtrudeSketchCmd,
 * gives it the sketch held as the Brep's reference geometry, centers a placement on the sketch's
 * bounding box, applies defaults and sends the command. A single distance gizmo then edits
 * ExtrudeDistance: UpdateExtrudeGizmo turns each drag step into a change of distance. Whenever the
 * command reports a property change, the gizmo is moved to the new extrusion end and the command
 * is rerun. MouseButtonHeld and LastTransform carry drag state between gizmo callbacks until
 * MouseUp clears the flag, and SnapGizmoPlacements needs sketchPlacement and the command already
 * set.
 */
using System;
using System.Linq;
using System.ComponentModel;
using TeltaZo;
using TeltaZo.IwGeometry;
using TeltaZo.SubdivisionLibrary;
using TeltaZo.Power;

namespace TeltaZo.Platform
{
    public partial class BrepCommandModes
    {
        #region Command Modes
        public class VPGAExtrudeSketchCmdMode : TeltaZo.Platform.AbstractCommandMode
        {
            public TeltaZo.SubdivisionLibrary.ExtrudeSketchCmd extrudeSketchCommand;
            /// <summary>
            /// Base frame for the gizmo, set in BeginMode: identity orientation with its origin at
            /// the sketch bounding-box center.
            /// </summary>
            private IwAxis2Placement sketchPlacement;
            public bool MouseButtonHeld { get; set; }
            /// <summary>
            /// Gizmo placement seen at the previous drag callback; each step measures motion from
            /// here.
            /// </summary>
            private IwAxis2Placement LastTransform { get; set; }

            #region Overrides
            public override AbstractCommand CurrentCommand
            {
                get { return extrudeSketchCommand; }
                set
                {
                    // Besides storing the command, the setter hooks its PropertyChanged so every
                    // later property edit reruns it through OnCommandPropChange.
                    extrudeSketchCommand = value as TeltaZo.SubdivisionLibrary.ExtrudeSketchCmd;

                    //register property changed listners
                    extrudeSketchCommand.PropertyChanged += OnCommandPropChange;
                }
            }
            #endregion

            #region Properties
            // wrapper for ReferenceGeometryObject
            AbstractGeomObject GeomObject { get { return GlobalFramework.UICallback.GetEditingObject() as AbstractGeomObject; } }
            ExtrudeGizmo ExtrudeDistanceGizmo { get; set; }
            #endregion

            #region Event Handlers
            public void OnCommandPropChange(object sender, PropertyChangedEventArgs propChangeArg)
            {
                // The gizmo is null before InitGizmos and after DeleteGizmos, so re-placing it is
                // skipped then while the command is still updated.
                if (ExtrudeDistanceGizmo != null)
                {
                    SnapGizmoPlacements();
                }
                UpdateCommand();
            }
            #endregion

            #region Methods

            #region Construction and Destruction

            public VPGAExtrudeSketchCmdMode() { }
            #endregion

            #region Inherited Methods

            public override void InitGizmos()
            {
                ExtrudeDistanceGizmo = new ExtrudeGizmo("Extrude", Global.OpenContext.GizmoObjContainer, GeomObject, UpdateExtrudeGizmo);
                SnapGizmoPlacements();
            }

            public override bool HasGizmos()
            {
                return true;
            }

            public void UpdateCommand()
            {
                extrudeSketchCommand.Update();
                // Marks every validation type in All except Command as invalid on the edited
                // object.
                GeomObject.Invalidate(TeltaZo.Power.ValidationTypes.All & ~TeltaZo.Power.ValidationTypes.Command);
                Global.RepaintAllViews();
            }

            public double UpdateExtrudeGizmo(IwObjectInWorld node, ExtrudeGizmo gizmo)
            {
                TurnOffGizmoSnapInPropChange = true; //it is calling property changed on comp which is off

                // The first callback of a drag only records the gizmo's placement and leaves the
                // distance unchanged; later callbacks measure motion against that record.
                if (MouseButtonHeld == false)
                {
                    LastTransform = gizmo.LocalPlacement;
                    MouseButtonHeld = true;
                }
                else
                {
                    IwVector3d lineStart = LastTransform.Origin;
                    IwVector3d lineVect = LastTransform.ZAxis;
                    IwVector3d pointPos = gizmo.LocalPlacement.Origin;
                    double outsideT = 0;

                    // Projects the gizmo's new origin onto the line through the previous origin
                    // along the previous Z axis; the returned parameter is added straight to the
                    // distance, e.g. a parameter of 0.5 turns a distance of 1.0 into 1.5.
                    IwGU.LineClosestPoint(lineStart, lineVect, pointPos, out outsideT);

                    // Re-basing on every step makes each increment relative to the last callback,
                    // not to where the drag began.
                    LastTransform = gizmo.LocalPlacement;

                    extrudeSketchCommand.ExtrudeDistance += outsideT;
                }

                return extrudeSketchCommand.ExtrudeDistance;
            }

            public override void SetSelectedGizmoValue(double value)
            {
                // A typed value is applied only when the gizmo's Z handle is selected; the command
                // is rerun and the property grid refreshed either way.
                if (ExtrudeDistanceGizmo.zTransformSelected)
                    extrudeSketchCommand.ExtrudeDistance = value;

                UpdateCommand();
                GlobalFramework.UICallback.RefreshPropertyGrid();
            }

            public override void ShowGizmos()
            {
                ExtrudeDistanceGizmo.IsVisible = true;
            }
            public override void HideGizmos()
            {
                if (ExtrudeDistanceGizmo != null)
                    ExtrudeDistanceGizmo.IsVisible = false;
            }
            public override void DeleteGizmos()
            {
                if (ExtrudeDistanceGizmo != null)
                {
                    ExtrudeDistanceGizmo.Dispose();
                    ExtrudeDistanceGizmo = null;
                }
            }

            public override void Render(Object platformData)
            {	// event from our platform

            }

            public override void BeginMode(AbstractCommand workingCommand)
            {
                if (CurrentCommand == null)
                {
                    // create ExtrudeSketchCmd
                    CurrentCommand = new ExtrudeSketchCmd(BrepExec);
                }

                VPGASketchObject sketchObject = BrepObject.ReferenceGeometry as VPGASketchObject;

                if (sketchObject == null)
                {
                    IwAssert.Fails();
                }

                IwExtent3d bbox = new IwExtent3d();
                extrudeSketchCommand.Sketch = sketchObject.Sketch;
                sketchObject.Sketch.CalculateBoundingBox(ref bbox, false);

                //set up the defaults
                sketchPlacement = IwAxis2Placement.Identity;
                // Evaluating the box halfway along each axis gives its center.
                sketchPlacement.Origin = bbox.Evaluate(0.5, 0.5, 0.5);

                //set up the extrusion
                extrudeSketchCommand.ExtrudeDirection = new IwVector3d(0, 0, 1);
                extrudeSketchCommand.ExtrudeDistance = 1.0;
                extrudeSketchCommand.CapEnds = true;

                // send command to the executive
                extrudeSketchCommand.Send();

                // make sure our modifications propagate
                GeomObject.Invalidate(TeltaZo.Power.ValidationTypes.All & ~TeltaZo.Power.ValidationTypes.Command);
                Global.RepaintAllViews();

                // start the command - can tell it to "stop" before a node in the command tree that is up the tree
                base.BeginMode(CurrentCommand);
            }

            public override void EndMode()
            {
                base.EndMode();
                GeomObject.Invalidate(TeltaZo.Power.ValidationTypes.All & ~TeltaZo.Power.ValidationTypes.Command);
            }


            public override void MouseMove(Object platformData)
            {	// event from our platform
                IwMouseData mouseData = platformData as IwMouseData;
                int mouseX = mouseData.X;
                int mouseY = mouseData.Y;

                // Tell the gizmos to update
                Global.OpenContext.GizmoObjContainer.OnMove(mouseX, mouseY, 1.0);

                // Visibility follows the platform setting on every mouse move, so toggling the
                // setting takes effect on the next move.
                if (!Global.PlatformSettings.CommandGizmoEnabled)
                    HideGizmos();
                else
                    ShowGizmos();

                Global.RepaintAllViews();
            }

            public override void MouseDown(Object platformData)
            {
                IwMouseData mouseData = platformData as IwMouseData;
                int mouseX = mouseData.X;
                int mouseY = mouseData.Y;

                Global.OpenContext.GizmoObjContainer.OnBegin(mouseX, mouseY);

            }
            public override void MouseUp(Object platformData)
            {
                // Snapping after the drag puts the gizmo on the end point computed from the
                // command rather than where the mouse was released.
                if (Global.PlatformSettings.CommandGizmoEnabled)
                    SnapGizmoPlacements();

                Global.OpenContext.GizmoObjContainer.OnEnd();
                // Clearing the flag makes the next drag's first callback record a fresh baseline.
                MouseButtonHeld = false;
                GeomObject.Invalidate(TeltaZo.Power.ValidationTypes.All & ~TeltaZo.Power.ValidationTypes.Command);
            }

            public override void SnapGizmoPlacements()
            {
                // Works on a new placement built from sketchPlacement; e.g. a center of (2,3,0)
                // with direction (0,0,1) and distance 1 gives an origin of (2,3,1) before the
                // transform by the object's node placement.
                IwAxis2Placement dtemp = new IwAxis2Placement(sketchPlacement);

                dtemp.Origin += extrudeSketchCommand.ExtrudeDirection*extrudeSketchCommand.ExtrudeDistance;
                ExtrudeDistanceGizmo.LocalPlacement = dtemp.TransformAxis2Placement(GeomObject.NodePlacement);
            }


            public override void Excape() //double click or right click
            {
                CmdModeManager.PopCommandMode();
                Global.RepaintAllViews();
            }
            #endregion
            #endregion

        }
        #endregion
    }
}
