/*
 * Runs an interactive mode that builds a subdivision cylinder from mouse picks. MouseMove keeps
 * the last entry of SelectedPoints on the cursor, and MouseDown and MouseUp fix or append entries
 * in stages: origin, then radius, then height. While at least two points exist, Render draws
 * prompts and red markers and sends the cylinder command again each frame as a live preview. On
 * the third click the parameters are committed, and five gizmos are placed around the cylinder's
 * top. The gizmos and the property grid then write back into the same CreateCylinderCmd, and
 * OnCommandPropChange rebuilds the object.
 */
using System;
using System.Text;
using System.Windows.Input;
using System.ComponentModel;
using System.Windows.Media;
using System.Xml.Serialization;
using TeltaZo.Power;
using TeltaZo.IwGeometry;
using TeltaZo.Poly;
using TeltaZo.SubdivisionLibrary;
using SlimDX.Direct3D9;
using System.Drawing;
using Color = System.Drawing.Color;
namespace TeltaZo.Platform
{
    /// <summary>
    /// Command mode whose state is the SelectedPoints list from the base class plus the parameters
    /// held in CreateCylinderCommand.
    /// </summary>
    public class VPGASubDCylinderPrimitiveCmdMode : VPGAPointCollectionCmdMode
    {
        /// <summary>
        /// Starts with a full 360-degree cylinder of radius 1 and height 1, with 24 sides, one
        /// segment in each direction and no inner radius, all in universal units.
        /// </summary>
        public VPGASubDCylinderPrimitiveCmdMode()
        {
            CreateCylinderCommand = new CreateCylinderCmd(SubDExec);
            CreateCylinderCommand.Radius = new Distance(DistanceUnits.UNIVERSAL,1);
            CreateCylinderCommand.InnerRadius = new Distance(DistanceUnits.UNIVERSAL, 0);
            CreateCylinderCommand.ZHeight = new Distance(DistanceUnits.UNIVERSAL,1);
            CreateCylinderCommand.ConcentricSegments = 1;
            CreateCylinderCommand.ZSegments = 1;
            CreateCylinderCommand.NumSides = 24;
            CreateCylinderCommand.StartAngle = 0;
            CreateCylinderCommand.EndAngle = 360;
            CreateCylinderCommand.Placement = new IwAxis2Placement(false);
            // Edits made to these parameters in the property grid or by code raise
            // PropertyChanged, so OnCommandPropChange can invalidate and rebuild the object.
            CreateCylinderCommand.PropertyChanged += OnCommandPropChange;
        }

       

        public override string ToString()
        {
            return "Cylinder Creation";
        }

        /// <summary>
        /// Set by InitGizmos from the origin pick's placement, so SnapGizmoPlacementToSelection can
        /// still read its X and Y axes after FinishCommand has cleared SelectedPoints.
        /// </summary>
        private IwAxis2Placement LastTransform { get; set; }

        public CreateCylinderCmd CreateCylinderCommand { get; set; }
        
        /// <summary>
        /// Pushes the current parameter set through CreateCylinderCmd.Send. Render calls it every
        /// frame for the preview, and FinishCommand calls it once more to commit.
        /// </summary>
        public override void SendCommand()
        {
            double effectiveZero = IwMath.EffectiveZeroSquareRoot;
            Distance radius = CreateCylinderCommand.Radius;
            double radDistUniv = Math.Abs(radius.InUniversal());
            double HeightUniv = Math.Abs(CreateCylinderCommand.ZHeight.InUniversal());
            CreateCylinderCommand.Send();
        }



        /// <summary>
        /// Draws the prompt for the current pick stage in the active viewport, marks every picked
        /// point, and, once radius and height pass a size test, regenerates the preview geometry.
        /// </summary>
        public override void Render(object platformData)
        {
            var vp = platformData as Viewport;
            // Prompt text appears only in the active viewport; the point markers and the preview
            // below run for any viewport passed in.
            if (vp == Global.ActiveViewport)
            {
                if (Global.PlatformSettings.DisplayCommandModeText)
                {
                    string rightClick = "Right Click To Exit Mode";
                    Global.DxFont.DrawString(null, rightClick, 5, 20, Global.PlatformSettings.TextColor.ToSystemDrawing());
                    
                }
                if (Global.PlatformSettings.DisplayCommandModePrompts)
                {
                    // One entry means only the cursor-tracking point exists, so the user has not
                    // yet clicked an origin.
                    if (SelectedPoints.GetSize() == 1)
                    {                       
                        // The origin prompt is suppressed while a gizmo is being dragged or while
                        // textOn is set.
                        if (Global.OpenContext.GizmoObjContainer.ActiveGizmo == null && !textOn)
                        {
                            string clickRightBottom = "Click Left Button:\n   Define Cylinder Origin";
                            Global.DxFont.DrawString(null, clickRightBottom, 20 + SelectedPoints.GetLast().screenX, 5 + SelectedPoints.GetLast().screenY,
                                Global.PlatformSettings.TextColor.ToSystemDrawing());

                        }

                    }
                    else if (SelectedPoints.GetSize() == 2)
                    {
                        var sb = new StringBuilder();

                        // Builds a frame at the origin using the axes of the surface picked there.
                        // InvertPoint3d maps the second point into that frame, so the length of
                        // the result is the radius. For example, with the origin at (0,0,0),
                        // standard axes and a second point at (3,4,0), the radius is 5.
                        IwAxis2Placement temp = new IwAxis2Placement(SelectedPoints[0].point, SelectedPoints[0].placement.XAxis,SelectedPoints[0].placement.YAxis);
                        var distVec = temp.InvertPoint3d(SelectedPoints[1].point);
                        var sbKeyboard = new StringBuilder();
                        
                        if(keyboardString.Length > 0)
                        {
                            sbKeyboard.AppendFormat("\nKeyboard = {0}", keyboardString); 
                        }
                        sb.AppendFormat("Radius = {0}\n    Click Left Button\n   To Define Cylinder Radius{1}", distVec.Length(), sbKeyboard.ToString());

                        Global.DxFont.DrawString(null, sb.ToString(), 20 + SelectedPoints.GetLast().screenX, 5 + SelectedPoints.GetLast().screenY,
                                    Color.Yellow);

                        // During the radius drag, Render itself writes the radius back into the
                        // command, so the property grid and the preview follow the cursor.
                        CreateCylinderCommand.Radius = new Distance(DistanceUnits.UNIVERSAL, distVec.Length());
                        // Gives the preview a thin provisional height so it can pass the size test
                        // at the end of Render. In the example above, the height is max(3,4)/100 =
                        // 0.04.
                        CreateCylinderCommand.ZHeight = new Distance(DistanceUnits.UNIVERSAL, Math.Max(distVec.x,distVec.y)/100);
                    }
                    else if (SelectedPoints.GetSize() == 3)
                    {
                        var sb = new StringBuilder();

                        double scalarHeight = SelectedPoints[2].point.y - SelectedPoints[1].point.y;

                        // The height is measured along the Z axis of the surface picked at the
                        // origin, starting from the radius point.
                        IwVector3d normal = SelectedPoints[0].placement.ZAxis;
                        IwVector3d p0 = SelectedPoints[1].point;
                        IwVector3d dir = SelectedPoints[2].rayVector;
                        double s1;
                        // Finds the parameter s1 where the third pick's mouse ray comes closest to
                        // a box that is infinite along the origin placement and sized by the
                        // current radius on both remaining axes. p is that point in world space.
                        IwGU.LineInfiniteBoxClosestPoint(SelectedPoints[2].rayStart, dir, SelectedPoints[0].placement, CreateCylinderCommand.Radius.InUniversal(),CreateCylinderCommand.Radius.InUniversal(), out s1);
                        IwVector3d p = SelectedPoints[2].rayStart + (s1 * dir);
                        // Projects p onto the line through the radius point along the origin
                        // normal. The parameter along that line becomes the height.
                        IwGU.LineClosestPoint(p0, normal, p, out scalarHeight);
                       
                        // A zero height would make the preview fail the size test, so it falls
                        // back to one hundredth of the radius. For example, a radius of 5 gives a
                        // height of 0.05.
                        if (!IwMath.IsZero(scalarHeight))
                        {
                            CreateCylinderCommand.ZHeight = new Distance(DistanceUnits.UNIVERSAL, scalarHeight);
                        }
                        else
                        {
                            CreateCylinderCommand.ZHeight = new Distance(DistanceUnits.UNIVERSAL, Math.Max(CreateCylinderCommand.Radius.InUniversal(), CreateCylinderCommand.Radius.InUniversal()) / 100);
                        }
                        var sbKeyboard = new StringBuilder();

                        if (keyboardString.Length > 0)
                        {
                            sbKeyboard.AppendFormat("\nKeyboard = {0}", keyboardString);
                        }

                        // ZHeight is formatted through the Distance object's own string
                        // conversion, not as a raw number.
                        sb.AppendFormat("Height={0}\n   Click/Release Left To Define Height{1}", CreateCylinderCommand.ZHeight, sbKeyboard);
                        Global.DxFont.DrawString(null, sb.ToString(), 20 + SelectedPoints.GetLast().screenX, 5 + SelectedPoints.GetLast().screenY,
                                    Color.Yellow);
                    }
                }
            }

            foreach (IwSelectedPoint point in SelectedPoints)
            {
                vp.DrawScreenSpacePoint(point.point, 3.0, Colors.Red, false);
            }
            
            // The tolerance grows with the shape's size. It is the square-root epsilon times (1 +
            // |radius| + |height|), then multiplied by 10, so larger cylinders need proportionally
            // larger dimensions to count as non-degenerate.
            double maxZero = IwMath.EffectiveZeroSquareRoot * (1.0 + Math.Abs(CreateCylinderCommand.Radius.InUniversal()) + Math.Abs(CreateCylinderCommand.ZHeight.InUniversal()));
            
            maxZero *= 10;

      
            if (Math.Abs(CreateCylinderCommand.Radius.InUniversal()) > maxZero)
            {
                if (Math.Abs(CreateCylinderCommand.ZHeight.InUniversal()) > maxZero)
                {
                    // The preview needs both the origin and the radius point.
                    if (SelectedPoints.Size > 1)
                    {
                        IwAxis2Placement temp = new IwAxis2Placement(SelectedPoints[0].point, SelectedPoints[0].placement.XAxis, SelectedPoints[0].placement.YAxis);

                        // The command's own placement is reset to the default, and the origin
                        // frame is put on the object's NodePlacement instead, so the object's node
                        // carries the cylinder's position and orientation.
                        CreateCylinderCommand.Placement = new IwAxis2Placement(false);

                        SubDObject.NodePlacement = temp;
                        SendCommand();
                        // Invalidating after the send makes the viewports redraw the rebuilt mesh.
                        SubDObject.Invalidate(ValidationTypes.DONOTUSE_Default);
                    }
                }
            }
        }

        /// <summary>
        /// Commits the cylinder. It sends the parameters a final time, gives the control mesh
        /// unique IDs, restores the normal edge and highlight display, and re-enables
        /// property-change handling.
        /// </summary>
        public void FinishCommand()
        {
           
            SendCommand();
            SelectedPoints.ReSet();
            // IDs are generated only after the final Send, so they cover the mesh as it was last
            // built.
            SubDExec.ControlMesh.IDMappersGenerateUniqueIDs();
            SubDObject.HideEdges = false;
            SubDObject.HighlightSubDMesh = false;
            SubDObject.ObjectOffset = ObjectOffsetType.ObjectCenter;
            SubDObject.Invalidate(ValidationTypes.DONOTUSE_Default);
            SelectedPoints.ReSet();
            // Undoes the suppression that MouseDown sets when it moves the mode onto a new object.
            PropertyChangeDisabled = false;
            Global.RepaintAllViews();
        }

        /// <summary>
        /// Public flag read only by Render; while it is true, the origin prompt is not drawn.
        /// </summary>
        public bool textOn;

        /// <summary>
        /// While true, OnCommandPropChange ignores parameter edits. MouseDown sets it to true;
        /// BeginMode and FinishCommand clear it.
        /// </summary>
        protected bool PropertyChangeDisabled { get; set; }
        /// <summary>
        /// Reacts to any parameter change: it invalidates the object, calls Update on the command
        /// to rebuild it, and, once gizmos exist, moves them so they match the new radius, height,
        /// sides and angles.
        /// </summary>
        public void OnCommandPropChange(object sender, PropertyChangedEventArgs propChangeArg)
        {
            if (!PropertyChangeDisabled)
            {
                if (SubDObject != null)
                {
                    SubDObject.Invalidate(ValidationTypes.DONOTUSE_Default);
                    CreateCylinderCommand.Update();

                    if (gizmosInit)
                    {
                        SnapGizmoPlacementToSelection();
                    }
                }
            }
        }

        /// <summary>
        /// Handles a right click, which exits the mode; a press on a hovered gizmo, which starts
        /// that gizmo's drag; and otherwise a click for the next pick stage.
        /// </summary>
        public override void MouseDown(object platformData)
        {
            var mouseData = platformData as IwMouseData;
            if (mouseData.Event.RightButton == MouseButtonState.Pressed)
            {
                HideGizmos();
                // Gizmos are hidden before the mode is popped so they do not stay on screen after
                // the mode ends.
                Global.CommandModeController.PopCommandMode(false);
                Global.RepaintAllViews();
                return;
            }

            if (Global.OpenContext.GizmoObjContainer.HoverGizmo != null)
            {
                Global.OpenContext.GizmoObjContainer.OnBegin(mouseData.X, mouseData.Y);
                return;
            }

            MouseIsDown = true;
            // Below three entries the click appends a new pick. Because MouseMove already keeps
            // one cursor entry, the first click grows the list to 2: entry 0 becomes the fixed
            // origin and entry 1 starts following the mouse.
            if (SelectedPoints.GetSize() != 3)
            {
                var searchMoveType = IwSelectionType.NORMAL;
                SelectedPoints.Add(Selection.PickPoint(mouseData.X, mouseData.Y, IwSubObjectFilterType.SUBOBJECT_FILTER_CONTROL_MESH | IwSubObjectFilterType.SUBOBJECT_FILTER_FACE, searchMoveType, Global.ActiveViewport));
                if (SelectedPoints.Size == 2)
                {
                    // If this mode's control mesh already has faces, the cylinder is built into a
                    // new, empty object instead. A fresh object is created and made the editing
                    // object, this mode is popped from the old object, and a new instance of the
                    // mode is pushed on the new one.
                    if ((SubDExec.ControlMesh.GetFirstPolyFace() != null))
                    {

                        // Parameter edits are ignored until the new mode's BeginMode clears this
                        // flag.
                        PropertyChangeDisabled = true;
                        var brep = new IwPolyBrep(IwMath.EffectiveZeroSquareRoot);
                        var sod = new VPGASubDObject(Global.OpenContext.GraphicObjContainer, brep);                        
                     

                        GlobalFramework.UICallback.SetEditingObject(sod, true);
                        sod.ObjectColor = Colors.White;
                        sod.DisplayMode = DisplayMode.ControlMesh;
                        sod.HighlightSubDMesh = false;
                        sod.HideEdges = false;
                        SubDObject.CommandModeManager.PopCommandMode();
                        sod.CommandModeManager.PushCommandMode<VPGASubDCylinderPrimitiveCmdMode>();
                        
                    }
                }
                Global.RepaintAllViews();
            }
            else
            {

                if (SelectedPoints.GetSize() == 3)
                {
                    var radius = CreateCylinderCommand.Radius;
                    // A radius or height that is zero in its own units cannot make a cylinder, so
                    // the picks are discarded and picking starts over.
                    if (IwMath.IsZero(radius.DistanceInUnits) || IwMath.IsZero(CreateCylinderCommand.ZHeight.DistanceInUnits))
                    {
                        SelectedPoints.ReSet();
                        Global.RepaintAllViews();
                        return;
                    }


                    // InitGizmos reads SelectedPoints[0], so it must run before FinishCommand
                    // clears the list.
                    InitGizmos();
                    if (!Global.PlatformSettings.CommandGizmoEnabled)
                    {
                        HideGizmos();
                    }
                    else
                    {
                        ShowGizmos();
                    }

                    FinishCommand();
                }
            }
            // After FinishCommand the list is empty, so gizmos are deleted only while a cylinder
            // is still being picked. The gizmos made on the third click survive.
            if (SelectedPoints.Size >= 2)
            {
                DeleteGizmos();

            }

        }
    

        /// <summary>
        /// Ends a gizmo drag if one is active; otherwise, on release of the radius-stage press,
        /// decides whether the press was a drag.
        /// </summary>
        public override void MouseUp(object platformData)
        {
            if (Global.OpenContext.GizmoObjContainer.ActiveGizmo != null)
            {
                Global.OpenContext.GizmoObjContainer.OnEnd();
                // Clearing the picks after a gizmo drag keeps a stray height-stage entry from
                // reappearing.
                SelectedPoints.ReSet();
                return;
            }

            IwMouseData mouseData = platformData as IwMouseData;
            MouseIsDown = false;
            if (SelectedPoints.GetSize() == 2)
            {
                var searchMoveType = IwSelectionType.NORMAL;
                // The radius point is re-picked exactly where the button was released.
                SelectedPoints[1] = Selection.PickPoint(mouseData.X, mouseData.Y, IwSubObjectFilterType.SUBOBJECT_FILTER_CONTROL_MESH | IwSubObjectFilterType.SUBOBJECT_FILTER_FACE, searchMoveType, Global.ActiveViewport);
                // A release within 3 pixels of the origin on both axes counts as a plain click.
                // For example, a press at (100,100) and a release at (101,102) leave the list at
                // two entries, so the next click sets the radius instead.
                if (Math.Abs(SelectedPoints[0].screenX - SelectedPoints[1].screenX) < 3 && Math.Abs(SelectedPoints[0].screenY - SelectedPoints[1].screenY) < 3)
                {
                    return;
                }
                // A real drag fixes the radius and appends a third entry that the height stage
                // moves with the cursor.
                SelectedPoints.Add(Selection.PickPoint(mouseData.X, mouseData.Y, IwSubObjectFilterType.SUBOBJECT_FILTER_CONTROL_MESH | IwSubObjectFilterType.SUBOBJECT_FILTER_FACE, searchMoveType, Global.ActiveViewport));

            }

            Global.RepaintAllViews();
        }

        /// <summary>
        /// Keeps the last entry of SelectedPoints under the cursor and, once two points exist,
        /// updates the radius from them.
        /// </summary>
        public override void MouseMove(object platformData)
        {
            IwMouseData mouseData = platformData as IwMouseData;

            if (SelectedPoints.Size == 1)
            {
                // Gizmo hover testing runs only while a single cursor entry exists.
                HitGizmoOnMove(mouseData.X, mouseData.Y);
            }

            IwSelectedPoint selection;

            if (SelectedPoints.GetSize() == 3) 
            {
                selection = Selection.PickPoint(mouseData.X, mouseData.Y, IwSubObjectFilterType.SUBOBJECT_FILTER_CONTROL_MESH | IwSubObjectFilterType.SUBOBJECT_FILTER_FACE, IwSelectionType.NORMAL, Global.ActiveViewport);
            }else
            {
                var searchMoveType = IwSelectionType.NORMAL;
                selection = Selection.PickPoint(mouseData.X, mouseData.Y, IwSubObjectFilterType.SUBOBJECT_FILTER_CONTROL_MESH | IwSubObjectFilterType.SUBOBJECT_FILTER_FACE, searchMoveType, Global.ActiveViewport);
            }

            // Seeds the list on the first move so the last entry can always be overwritten below.
            if (SelectedPoints.GetSize() == 0)
            {
                SelectedPoints.Add(selection);
            }
            
            SelectedPoints[SelectedPoints.GetSize() - 1] = selection;

            

            // Radius is the world-space distance between the origin and the radius point. During
            // the height stage the second entry is already fixed, so this value no longer changes.
            if (SelectedPoints.Size > 1)
            {
                double tempRad = SelectedPoints[0].point.DistanceBetween(SelectedPoints[1].point);
                CreateCylinderCommand.Radius.Set(DistanceUnits.UNIVERSAL, tempRad);
            }

            Global.RepaintAllViews();
        }

        /// <summary>
        /// Shows the cylinder parameters in the property grid under the title "SubD Cylinder
        /// Params" and allows property changes to take effect.
        /// </summary>
        public override void BeginMode(TeltaZo.SubdivisionLibrary.AbstractCommand workingCommand)
        {
            base.BeginMode(workingCommand);
            GlobalFramework.UICallback.SetPropertyGridObject(CreateCylinderCommand, "SubD Cylinder Params", false);
            PropertyChangeDisabled = false;
            Global.RepaintAllViews();
        }

        /// <summary>
        /// Makes the finished object pickable again, puts it into edit, and clears the world
        /// selection before the base mode ends.
        /// </summary>
        public override void EndMode()
        {
            SubDObject.CanBePicked = true;
            SubDObject.Edit();
            Global.OpenContext.ObjectExec.ClearSelection();
            SubDObject.Edit();
            base.EndMode();
        }
        /// <summary>
        /// Returns a world-space size equal to twice the configured gizmo size in pixels, measured
        /// at the center of the object's local bounding box. For example, with a gizmo size of 10
        /// and one pixel equal to 0.01 units, it returns 0.2.
        /// </summary>
        public double RecomputeRadius()
        {
            IwExtent3d ext = SubDObject.LocalBoundingBox;
            double pixelMult = Global.ActiveViewport.GetOnePixelSizeInWorldSpace(ext.Evaluate(0.5, 0.5, 0.5));
            double newRad = 2 * Global.PlatformSettings.GizmoSize * pixelMult;
            return newRad;
        }
     



        #region gizmos

        private ExtrudeGizmo ChangeZHeightGizmo { get; set; }

        private RadiusGizmo ChangeRadiusGizmo { get; set; }

        private MouseWheelGizmo ZSegmentsGizmo { get; set; }

        private MouseWheelGizmo NumSidesGizmo { get; set; }

        private MouseWheelGizmo ConSegGizmo { get; set; }

        /// <summary>
        /// Offset from the base to the top of the cylinder in the origin frame. It is rebuilt by
        /// each call to SnapGizmoPlacementToSelection.
        /// </summary>
        private IwVector3d zHeight;
        /// <summary>
        /// Origin frame centered at zero with the axes stored in LastTransform. Each snap method
        /// positions its gizmo starting from this frame.
        /// </summary>
        private IwAxis2Placement place;


    
        /// <summary>
        /// True from InitGizmos until DeleteGizmos. The selection and value methods check it so
        /// they never touch gizmos that do not exist.
        /// </summary>
        private bool gizmosInit = false;

        /// <summary>
        /// Creates the five gizmos bound to this mode's update callbacks and places them for the
        /// current parameters.
        /// </summary>
        public override void InitGizmos()
        {
            gizmosInit = true;
            LastTransform = SelectedPoints[0].placement;
            ZSegmentsGizmo = new MouseWheelGizmo("ZHeightSegments", Global.OpenContext.GizmoObjContainer, SubDObject, 20, UpdateZSegmentGizmo);
            NumSidesGizmo = new MouseWheelGizmo("NumberSides", Global.OpenContext.GizmoObjContainer, SubDObject, 20, UpdateNumSidesGizmo);
            ConSegGizmo = new MouseWheelGizmo("ConcentricSegments", Global.OpenContext.GizmoObjContainer, SubDObject, 20, UpdateConSegGizmo);
            ChangeZHeightGizmo = new ExtrudeGizmo("ChangeHeight", Global.OpenContext.GizmoObjContainer, SubDObject, UpdateChangeZHeightGizmo);
            ChangeRadiusGizmo = new RadiusGizmo("ChangeRadius", Global.OpenContext.GizmoObjContainer, SubDObject, UpdateChangeRadiusGizmo);
            SnapGizmoPlacementToSelection();
        }

        /// <summary>
        /// Clamps a wheel gizmo's value from below and writes the clamped value back to the gizmo.
        /// For example, with a minimum of 3, a value of 2 becomes 3 on both the gizmo and the
        /// result, and a value of 8 is returned unchanged.
        /// </summary>
        public int UpdateMouseWheelGizmo(MouseWheelGizmo gizmo, int minimum)
        {
            if (gizmo.EditValue >= minimum)
            {
                return (int)gizmo.EditValue;
            }
            gizmo.EditValue = minimum;

            return minimum;

        }

        public void UpdateConSegGizmo(IwObjectInWorld node, MouseWheelGizmo gizmo)
        {
            // Zero concentric segments is allowed; sides may not go below 3 and Z segments not
            // below 1.
            CreateCylinderCommand.ConcentricSegments = UpdateMouseWheelGizmo(ConSegGizmo, 0);
            GlobalFramework.UICallback.RefreshPropertyGrid();
        }
        public void UpdateNumSidesGizmo(IwObjectInWorld node, MouseWheelGizmo gizmo)
        {
            CreateCylinderCommand.NumSides = UpdateMouseWheelGizmo(NumSidesGizmo, 3);
            GlobalFramework.UICallback.RefreshPropertyGrid();
        }

        public void UpdateZSegmentGizmo(IwObjectInWorld node, MouseWheelGizmo gizmo)
        {
            CreateCylinderCommand.ZSegments = UpdateMouseWheelGizmo(ZSegmentsGizmo, 1);
            GlobalFramework.UICallback.RefreshPropertyGrid();
        }

        /// <summary>
        /// The height gizmo's local origin z becomes the new height, and that height is returned to
        /// the gizmo.
        /// </summary>
        public double UpdateChangeZHeightGizmo(IwObjectInWorld node, ExtrudeGizmo gizmo)
        {
            IwVector3d tempOrigin = ChangeZHeightGizmo.LocalPlacement.GetOrigin();
            CreateCylinderCommand.ZHeight = new Distance(DistanceUnits.UNIVERSAL, tempOrigin.z);
            GlobalFramework.UICallback.RefreshPropertyGrid();
            return CreateCylinderCommand.ZHeight.InUniversal();
        }

        /// <summary>
        /// Copies the radius dragged on the gizmo into the command and refreshes the grid so the
        /// typed value matches.
        /// </summary>
        public void UpdateChangeRadiusGizmo(IwObjectInWorld node, RadiusGizmo gizmo)
        {
            double radius = ChangeRadiusGizmo.Radius;
           
            CreateCylinderCommand.Radius = new Distance(DistanceUnits.UNIVERSAL, radius);
            GlobalFramework.UICallback.RefreshPropertyGrid();
        }

        /// <summary>
        /// This uses the origin point's axes stored by InitGizmos.
        /// </summary>
        public void SnapGizmoPlacementToSelection()  //does the work
        {
            zHeight = new IwVector3d(0, 0, CreateCylinderCommand.ZHeight.InUniversal());
            place = new IwAxis2Placement(IwVector3d.Zero, LastTransform.XAxis, LastTransform.YAxis);
            SnapZHeightGizmoToSelection();
            SnapConSegGizmoToSelection();

            SnapZSegmentsGizmoToSelection();
            SnapNumSidesGizmoToSelection();
            SnapRadiusGizmoToSelection();
        }

        /// <summary>
        /// Puts the radius gizmo at the top of the cylinder, in world space through the node
        /// placement, with the current radius and sweep angles.
        /// </summary>
        public void SnapRadiusGizmoToSelection()
        {
            IwAxis2Placement temp = place;
            temp.Translate(zHeight); // to the top
            // Maps the local frame through the object's NodePlacement so the gizmo sits where the
            // cylinder is drawn.
            ChangeRadiusGizmo.LocalPlacement = temp.TransformAxis2Placement(SubDObject.NodePlacement);
            ChangeRadiusGizmo.Radius = CreateCylinderCommand.Radius.InUniversal();
            ChangeRadiusGizmo.StartAngleDeg = CreateCylinderCommand.StartAngle;
            ChangeRadiusGizmo.EndAngleDeg = CreateCylinderCommand.EndAngle;
        }

        public void SnapZHeightGizmoToSelection()
        {
            IwAxis2Placement temp = place;
            temp.Translate(zHeight); // to the top
            ChangeZHeightGizmo.LocalPlacement = temp.TransformAxis2Placement(SubDObject.NodePlacement);
        }

        public void SnapConSegGizmoToSelection()
        {
            // The variable degrees holds the start angle converted to radians for Cos and Sin.
            double degrees = IwMath.DegreesToRadians(CreateCylinderCommand.StartAngle);
            double rad = CreateCylinderCommand.Radius.InUniversal();

            IwAxis2Placement temp = place;
            // Tilts the frame by 90 degrees about Y and turns it to the start angle, then moves it
            // to the top rim at that angle. For example, with a start angle of 0 and a radius of
            // 1, the offset is (1, 0, height).
            temp.RotateAboutAxisAtPointDegrees(90, IwVector3d.Zero, IwVector3d.UnitY);
            temp.RotateAboutAxisAtPointDegrees(CreateCylinderCommand.StartAngle, IwVector3d.Zero, IwVector3d.UnitZ);
            temp.Translate(zHeight); // to the top
            temp.Translate(IwVector3d.UnitX * Math.Cos(degrees) * rad);       
            temp.Translate(IwVector3d.UnitY * Math.Sin(degrees) * rad);

            ConSegGizmo.LocalPlacement = temp.TransformAxis2Placement(SubDObject.NodePlacement);
            ConSegGizmo.OffsetAlongZAxisRelativeToGizmoSize = 1;
        }

        /// <summary>
        /// The Z-segments gizmo sits at the center of the top face, offset along its own Z axis by
        /// one gizmo size.
        /// </summary>
        public void SnapZSegmentsGizmoToSelection()
        {
            IwAxis2Placement temp = place;
            temp.Translate(zHeight); // to the top
            ZSegmentsGizmo.LocalPlacement = temp.TransformAxis2Placement(SubDObject.NodePlacement);
            ZSegmentsGizmo.OffsetAlongZAxisRelativeToGizmoSize = 1;
        }

        public void SnapNumSidesGizmoToSelection()
        {
            // Syncs the wheel's value to the current side count before the gizmo is moved.
            NumSidesGizmo.EditValue = CreateCylinderCommand.NumSides;
            IwAxis2Placement temp = place;
            double cRAngle = CreateCylinderCommand.StartAngle;
            // cRAngle is the middle of the sweep. For example, a start of 0 and an end of 360 give
            // 180 degrees, so the gizmo sits at (-radius, 0) on the top rim.
            cRAngle +=(CreateCylinderCommand.EndAngle - CreateCylinderCommand.StartAngle)/2;
            cRAngle = IwMath.DegreesToRadians(cRAngle);
            double rad = CreateCylinderCommand.Radius.InUniversal();
            temp.RotateAboutAxisAtPointDegrees(90, IwVector3d.Zero, IwVector3d.UnitY);
            // Turns the tilted frame by the mid angle minus 90 degrees. In the full-sweep example
            // this is 90 degrees.
            temp.RotateAboutAxisAtPointDegrees(-90 + (CreateCylinderCommand.EndAngle + CreateCylinderCommand.StartAngle) / 2, IwVector3d.Zero, IwVector3d.UnitZ);
            temp.Translate(zHeight); // to the top
            temp.Translate(IwVector3d.UnitX * Math.Cos(cRAngle) * rad);
            temp.Translate(IwVector3d.UnitY * Math.Sin(cRAngle) * rad);

            NumSidesGizmo.LocalPlacement = temp.TransformAxis2Placement(SubDObject.NodePlacement);
            NumSidesGizmo.OffsetAlongZAxisRelativeToGizmoSize = 0;
        }

        public override bool HasGizmos()
        {
            return gizmosInit;
        }

        /// <summary>
        /// Reports whether any of the five gizmos is currently selected.
        /// </summary>
        public override bool IsAnyGizmoSelected()
        {
            if (gizmosInit) //this is to prevent any issues with gizmos that might not exist when trying to change the state mid change or anything
            {
              
                if (ChangeRadiusGizmo.radiusSelected || ChangeZHeightGizmo.zTransformSelected || NumSidesGizmo.wheelSelected || ConSegGizmo.wheelSelected || ZSegmentsGizmo.wheelSelected)
                {

                    return true;
                }

                return false;
            }
            return false;
        }

        /// <summary>
        /// Applies a typed value to each selected gizmo's parameter. The count parameters convert
        /// it with an int cast, which truncates toward zero, so 7.9 becomes 7.
        /// </summary>
        public override void SetSelectedGizmoValue(double value)
        {
            if (gizmosInit) //same reason
            {
                if (ChangeRadiusGizmo.radiusSelected)
                {
                    CreateCylinderCommand.Radius = new Distance(DistanceUnits.UNIVERSAL, value);
                }

                if (ChangeZHeightGizmo.zTransformSelected)
                {
                    CreateCylinderCommand.ZHeight = new Distance(DistanceUnits.UNIVERSAL, value);
                }

                if (NumSidesGizmo.wheelSelected)
                {
                    CreateCylinderCommand.NumSides = (int)value;
                }

                if (ConSegGizmo.wheelSelected)
                {
                    CreateCylinderCommand.ConcentricSegments = (int)value;
                }

                if (ZSegmentsGizmo.wheelSelected)
                {
                    CreateCylinderCommand.ZSegments = (int)value;
                }
            }
        }

        public override void HideGizmos()
        {
            // Hides all five gizmos.
            if (ChangeZHeightGizmo != null || ChangeRadiusGizmo != null || ZSegmentsGizmo != null || NumSidesGizmo != null || ConSegGizmo != null)
            {
                ChangeZHeightGizmo.IsVisible = false;
                ChangeRadiusGizmo.IsVisible = false;
                ZSegmentsGizmo.IsVisible = false;
                NumSidesGizmo.IsVisible = false;
                ConSegGizmo.IsVisible = false;
            }
        }

        /// <summary>
        /// Shows whichever gizmos exist, checking each one separately.
        /// </summary>
        public override void ShowGizmos()
        {
            if (ChangeZHeightGizmo != null)  
            {
                ChangeZHeightGizmo.IsVisible = true;
            }

            if (ChangeRadiusGizmo != null)
            {
                ChangeRadiusGizmo.IsVisible = true;
            }

            if (ZSegmentsGizmo != null)
            {
                ZSegmentsGizmo.IsVisible = true;
            }

            if (NumSidesGizmo != null)
            {
                NumSidesGizmo.IsVisible = true;
            }

            if (ConSegGizmo != null)
            {
                ConSegGizmo.IsVisible = true;
            }
        }

        /// <summary>
        /// Clears gizmosInit first so the selection and value methods stop using the gizmos, then
        /// disposes each existing gizmo and sets it to null.
        /// </summary>
        public override void DeleteGizmos()
        {
            gizmosInit = false;

            if (ChangeZHeightGizmo != null)
            {
                ChangeZHeightGizmo.Dispose();
                ChangeZHeightGizmo = null;
            }

            if (ChangeRadiusGizmo != null)
            {
                ChangeRadiusGizmo.Dispose();
                ChangeRadiusGizmo = null;
            }

            if (ZSegmentsGizmo != null)
            {
                ZSegmentsGizmo.Dispose();
                ZSegmentsGizmo = null;
            }

            if (NumSidesGizmo != null)
            {
                NumSidesGizmo.Dispose();
                NumSidesGizmo = null;
            }

            if (ConSegGizmo != null)
            {
                ConSegGizmo.Dispose();
                ConSegGizmo = null;
            }
        }

        #endregion gizmos

    }
}
