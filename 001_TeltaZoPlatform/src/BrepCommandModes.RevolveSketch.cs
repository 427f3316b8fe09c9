/*
 * Runs a sketch revolve as a command mode. BeginMode creates a RevolveSketchCmd when none is
 * current, gives it the curves and bounding box of the sketch held as the Brep's reference
 * geometry, applies defaults, sends the command and starts the base mode. After that, each
 * property change on the command reruns it and redraws the views. Unlike the extrude mode there is
 * no gizmo here, and Excape leaves by popping the mode.
 */
#region Using Directives
using System;
using System.Linq;
using TeltaZo;
using TeltaZo.IwGeometry;
using TeltaZo.SubdivisionLibrary;
using TeltaZo.Power;
using System.ComponentModel;

#endregion

namespace TeltaZo.Platform
{
    public partial class BrepCommandModes
    {
        #region Command Modes
        public class VPGARevolveSketchCmdMode : TeltaZo.Platform.AbstractCommandMode
        {
            public TeltaZo.SubdivisionLibrary.RevolveSketchCmd revolveSketchCommand;
            #region Overrides
            public override AbstractCommand CurrentCommand
            {
                get { return revolveSketchCommand; }
                set
                {
                    revolveSketchCommand = value as TeltaZo.SubdivisionLibrary.RevolveSketchCmd;

                    //register property changed listners
                    revolveSketchCommand.PropertyChanged += OnCommandPropChange;
                }
            }
            #endregion

            #region Properties
            // wrapper for ReferenceGeometryObject
            AbstractGeomObject GeomObject { get { return GlobalFramework.UICallback.GetEditingObject() as AbstractGeomObject; } }
            #endregion

            #region Event Handlers
            /// <summary>
            /// Every property change reruns the command, marks all validation types except Command
            /// invalid on the edited object and repaints.
            /// </summary>
            public void OnCommandPropChange(object sender, PropertyChangedEventArgs propChangeArg)
            {
                revolveSketchCommand.Update();
                GeomObject.Invalidate(TeltaZo.Power.ValidationTypes.All & ~TeltaZo.Power.ValidationTypes.Command);
                Global.RepaintAllViews();
            }
            #endregion

            #region Methods

            #region Construction and Destruction

            public VPGARevolveSketchCmdMode() { }
            #endregion

            #region Inherited Methods

            public override void BeginMode(AbstractCommand workingCommand)
            {
                if (CurrentCommand == null)
                {
                    // create RevolveSketchCmd
                    CurrentCommand = new RevolveSketchCmd(BrepExec);
                }

                VPGASketchObject sketchObject = BrepObject.ReferenceGeometry as VPGASketchObject;

                if (sketchObject == null)
                {
                    IwAssert.Fails();
                }

                //set up the defaults
                revolveSketchCommand.RevolveAngleDegrees = 360;

                //set up the sketch curves
                revolveSketchCommand.SketchCurves = sketchObject.Sketch.GetCurves();
                revolveSketchCommand.CapEnds = true;
                //find the sketch extent
                IwExtent3d bbox = new IwExtent3d();

                sketchObject.Sketch.CalculateBoundingBox(ref bbox, false);

                revolveSketchCommand.SketchExtent = bbox;
                // make sure our modifications propagate
                revolveSketchCommand.Send();
                GeomObject.Invalidate(TeltaZo.Power.ValidationTypes.All & ~TeltaZo.Power.ValidationTypes.Command);

                // The command is sent and the object invalidated before the base mode starts;
                // views repaint last.
                base.BeginMode(revolveSketchCommand);
                Global.RepaintAllViews();
            }

            public override void MouseMove(Object platformData)
            {	// event from our platform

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
