/*
 * Runs an interactive twist deform on the current sub-division selection, driven by three
 * on-screen gizmos. BeginMode places two end points on the longest side of the selection's
 * bounding box, picks one as the pivot and sends a TwistSelectedCmd. The pivot, end-point and
 * angle gizmos then call back into this class, which rewrites the shared pivot and end-point
 * fields, moves the gizmos back onto the new axis and sends the command again. Each resend after
 * the first undoes the previous send, so one twist stays on the command stack while the mode
 * lasts. EndMode clears that first-send flag, zeroes the angle and disposes the gizmos.
 */
using TeltaZo.IwGeometry;
using TeltaZo.Power;
using TeltaZo.SubdivisionLibrary;
using TeltaZo.SubdivisionLibrary.CommandStack;
using TeltaZo.SubdivisionLibrary.GlobalFramework;
using SlimDX.Direct3D9;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Media;

namespace TeltaZo.Platform
{
    public class VPGATwistTranformCmdMode : VPGAPointCollectionCmdMode
    {
        /// <summary>
        /// Created fresh in each BeginMode. Its property changes are routed to OnCommandPropChange.
        /// </summary>
        public TwistSelectedCmd SentTwistCommand;
        /// <summary>
        /// False until the first send of the mode. Every later send first undoes the previous
        /// twist. EndMode sets it back to false.
        /// </summary>
        private bool firstDeformFlag;
        /// <summary>
        /// pivotPoint is the twist origin and reversePivotPoint is the far end. pivotVector runs
        /// from the pivot to the far end, and its length sets the twist range in SendCommand.
        /// </summary>
        private IwVector3d pivotPoint;
        private IwVector3d pivotVector;
        private IwVector3d reversePivotPoint;
        private IwExtent1d twistExtent;
        /// <summary>
        /// The segment's ends in the selection's local space. SwitchTwistPivot decides which one is
        /// the pivot.
        /// </summary>
        private IwVector3d endPoint1;
        private IwVector3d endPoint2;
        /// <summary>
        /// True only between a successful InitGizmos and DeleteGizmos. OnCommandPropChange checks
        /// it before it moves any gizmo.
        /// </summary>
        private bool gizmosInit;

        private TransformGizmo pivotPointGizmo { get; set; }
        private ExtrudeGizmo endPointGizmo { get; set; }
        private MouseWheelGizmo twistAngleGizmo { get; set; }

        public VPGATwistTranformCmdMode()
        {
            this.firstDeformFlag = false;
        }

        public override void BeginMode(AbstractCommand workingCommand)
        {
            // Starts the twist axis on the bounding box's longest side, through its center. If the
            // box spans x from -2 to 4 and that side is longest, the ends are (-2, cy, cz) and (4,
            // cy, cz).
            SubDObject.CanBePicked = true;

            SentTwistCommand = new TwistSelectedCmd(SubDExec);
            SentTwistCommand.PropertyChanged += new PropertyChangedEventHandler(OnCommandPropChange);

            IwExtent3d boundingBox = SubDExec.CurrentSelection.GetSelectionBoundingBox();
            IwVector3d boundingCenter = boundingBox.Center();
            IwAxisType currentDir = FindLargestDirection(boundingBox);

            if (currentDir == IwAxisType.IwX)
            {
                endPoint1 = new IwVector3d(boundingBox.Min.x, boundingCenter.y, boundingCenter.z);
                endPoint2 = new IwVector3d(boundingBox.Max.x, boundingCenter.y, boundingCenter.z);
            }
            else if (currentDir == IwAxisType.IwY)
            {
                endPoint1 = new IwVector3d(boundingCenter.x, boundingBox.Min.y, boundingCenter.z);
                endPoint2 = new IwVector3d(boundingCenter.x, boundingBox.Max.y, boundingCenter.z);
            }
            else if (currentDir == IwAxisType.IwZ)
            {
                endPoint1 = new IwVector3d(boundingCenter.x, boundingCenter.y, boundingBox.Min.z);
                endPoint2 = new IwVector3d(boundingCenter.x, boundingCenter.y, boundingBox.Max.z);
            }
            // With SwitchTwistPivot off, the min end is the pivot; with it on, the max end is.
            if (!(SentTwistCommand.SwitchTwistPivot))
            {
                pivotPoint = endPoint1;
                reversePivotPoint = endPoint2;
            }
            else
            {
                pivotPoint = endPoint2;
                reversePivotPoint = endPoint1;
            }
            pivotVector = reversePivotPoint - pivotPoint;
            // TwistAxis must be set before InitGizmos, because the snap methods choose their
            // frames from it.
            SentTwistCommand.TwistAxis = currentDir;

            // The command is sent before the gizmos are made, so their first placement uses the
            // end points fixed above.
            this.SendCommand();
            this.InitGizmos();
            this.ShowGizmos();

            GlobalFramework.UICallback.SetPropertyGridObject(SentTwistCommand, null, false);
            Global.RepaintAllViews();
        }

        public IwAxisType FindLargestDirection(IwExtent3d boundingBox)
        {
            // Ties go to X first, then to Z: size (3,3,1) gives X, and size (2,3,3) gives Z
            // because the Y test is strict.
            IwVector3d size = boundingBox.GetSize();
            IwAxisType direction;

            if (size.x >= size.y && size.x >= size.z)
                direction = IwAxisType.IwX;
            else if (size.y > size.z)
                direction = IwAxisType.IwY;
            else
                direction = IwAxisType.IwZ;

            return direction;
        }

        /// <summary>
        /// Writes the current pivot fields into the deform, then sends the command or replaces the
        /// last send. The twist runs along the unit pivot direction from the pivot point, limited
        /// to 0 up to the pivot length. For a pivot at x=-2 and a far end at x=4, that is axis
        /// (1,0,0) and limits [0, 6].
        /// </summary>
        public override void SendCommand()
        {
            IwVector3d normalizedPivotVector = pivotVector;
            normalizedPivotVector.Unitize();

            twistExtent = new IwExtent1d();
            twistExtent.Min = 0.0;
            twistExtent.Max = pivotVector.Length();

            SentTwistCommand.m_twistDeform.m_vTwistZAxis = normalizedPivotVector;
            SentTwistCommand.m_twistDeform.m_vOrigin = pivotPoint;
            SentTwistCommand.m_twistDeform.m_vTwistZLimits = twistExtent;
            // The boundary is always the fixed range 0 to 1, whatever the segment length.
            SentTwistCommand.m_twistDeform.m_vTwistBoundary = new IwExtent1d(0.0, 1.0);

            SubDObject.Invalidate(ValidationTypes.RenderPrimitive | ValidationTypes.Topology |
                                           ValidationTypes.Selection);

            GlobalFramework.UICallback.RefreshPropertyGrid();

            if (SentTwistCommand != null)
            {
                if (!firstDeformFlag)
                {
                    SentTwistCommand.Send();
                    firstDeformFlag = true;
                }
                else
                {
                    // Undoing into the redo stack before sending replaces the earlier twist
                    // instead of stacking a second one on top of it.
                    SubDExec.Undo(StackChangeType.TransferToRedoStack);
                    SentTwistCommand.Send();
                }
            }
        }

        /// <summary>
        /// ResetValues must run before DeleteGizmos, since it writes to twistAngleGizmo and
        /// DeleteGizmos sets that to null.
        /// </summary>
        public override void EndMode()
        {
            SubDObject.CanBePicked = true;
            firstDeformFlag = false;
            ResetValues();
            DeleteGizmos();
            RemoveCurrentMode();
        }

        /// <summary>
        /// Draws the twist axis as a red 1.5-wide screen-space line between the two end points. The
        /// points are converted to world space first because they are stored in the object's local
        /// space.
        /// </summary>
        public override void Render(object platformData)
        {
            Viewport viewport = platformData as Viewport;
            IwTArray<IwVector3d> points = new IwTArray<IwVector3d>();
            IwVector3d startPoint = SubDObject.PointInWorldSpace(endPoint1);
            IwVector3d endPoint = SubDObject.PointInWorldSpace(endPoint2);

            points.Add(startPoint);
            points.Add(endPoint);

            viewport.DrawScreenSpacePolyline(points, 1.5, (IwColor)System.Windows.Media.Colors.Red, true);

            // Each frame also reports the mesh as modified and invalidates its render data,
            // topology and selection.
            SubDExec.OnMeshModified(GeomOperationTypes.TransformExtended);
            SubDObject.Invalidate(ValidationTypes.RenderPrimitive | ValidationTypes.Topology |
                                           ValidationTypes.Selection);
        }

        /// <summary>
        /// Reads a right click either from the WPF mouse event or, when there is no event, from the
        /// raw RightButton flag. A right click pops this command mode. Any other press starts a
        /// gizmo interaction at the cursor.
        /// </summary>
        public override void MouseDown(object platformData)
        {
            IwMouseData mouseData = platformData as IwMouseData;
            bool inputRightClick = false;

            if (mouseData.Event != null)
            {
                if (mouseData.Event.RightButton == MouseButtonState.Pressed)
                {
                    inputRightClick = true;
                }
            }

            if (mouseData.Event == null)
            {
                if (mouseData.RightButton)
                {
                    inputRightClick = true;
                }
            }

            if (inputRightClick)
            {
                Global.CommandModeController.PopCommandMode(true);
                Global.RepaintAllViews();
            }
            else
            {
                Global.OpenContext.GizmoObjContainer.OnBegin(mouseData.X, mouseData.Y);
            }
        }

        /// <summary>
        /// When command gizmos are enabled, snaps the gizmos back onto the pivot axis before the
        /// gizmo container ends the drag.
        /// </summary>
        public override void MouseUp(object platformData)
        {
            if (Global.PlatformSettings.CommandGizmoEnabled)
            {
                SnapGizmoPlacements();
            }

            Global.OpenContext.GizmoObjContainer.OnEnd();
        }

        public override void MouseMove(object platformData)
        {
            IwMouseData mouseData = platformData as IwMouseData;

            int mouseX = mouseData.X;
            int mouseY = mouseData.Y;

            // The blend comes only from constant inputs, so every move passes the container the
            // same value.
            double blend = 1.0;
            blend = 1.0 - IwMath.ComputeBlend(blend, 2, 1.0, 1.0);
            Global.OpenContext.GizmoObjContainer.OnMove(mouseX, mouseY, blend);
        }

        /// <summary>
        /// Sets the command's twist angle and the wheel gizmo back to 0 degrees. It needs
        /// SentTwistCommand and twistAngleGizmo to exist.
        /// </summary>
        public void ResetValues()
        {
            SentTwistCommand.TwistAngle.Set(AngleUnits.Degrees, 0.0);
            twistAngleGizmo.EditValue = 0.0;
        }

        /// <summary>
        /// Any property change on the command rebuilds the pivot from the stored end points and
        /// resends. This is how toggling SwitchTwistPivot in the property grid swaps the ends.
        /// </summary>
        public void OnCommandPropChange(object sender, PropertyChangedEventArgs propChangeArg)
        {
            if (!(SentTwistCommand.SwitchTwistPivot))
            {
                pivotPoint = endPoint1;
                reversePivotPoint = endPoint2;
            }
            else
            {
                pivotPoint = endPoint2;
                reversePivotPoint = endPoint1;
            }

            pivotVector = reversePivotPoint - pivotPoint;
            this.SendCommand();

            // The event can fire before InitGizmos or after DeleteGizmos, for example while
            // BeginMode sets TwistAxis. In those cases snapping would touch gizmos that are null.
            if (gizmosInit)
            {
                this.SnapGizmoPlacements();
            }

            SubDObject.Invalidate(ValidationTypes.RenderPrimitive | ValidationTypes.Topology |
                                           ValidationTypes.Selection);
        }

        public override bool IsAnyGizmoSelected()
        {
            // All three gizmos are read without null checks, so this only works while they exist.
            if (endPointGizmo.zTransformSelected || pivotPointGizmo.AnythingSelected() || twistAngleGizmo.wheelSelected)
            {
                return true;
            }
            return false;
        }

        public override void HideGizmos()
        {
            if (endPointGizmo != null)
            {
                endPointGizmo.IsVisible = false;
            }

            if (pivotPointGizmo != null)
            {
                pivotPointGizmo.IsVisible = false;
            }

            if (twistAngleGizmo != null)
            {
                twistAngleGizmo.IsVisible = false;
            }
        }

        public override void ShowGizmos()
        {
            if (endPointGizmo != null)
            {
                endPointGizmo.IsVisible = true;
            }

            if (pivotPointGizmo != null)
            {
                pivotPointGizmo.IsVisible = true;
            }

            if (twistAngleGizmo != null)
            {
                twistAngleGizmo.IsVisible = true;
            }
        }

        public override void DeleteGizmos()
        {
            if (endPointGizmo != null)
            {
                endPointGizmo.Dispose();
                endPointGizmo = null;
            }

            if (pivotPointGizmo != null)
            {
                pivotPointGizmo.Dispose();
                pivotPointGizmo = null;
            }

            if (twistAngleGizmo != null)
            {
                twistAngleGizmo.Dispose();
                twistAngleGizmo = null;
            }
            // Clearing the flag stops later property changes from snapping gizmos that have been
            // disposed.
            gizmosInit = false;
        }

        public override bool HasGizmos()
        {
            return true;
        }

        /// <summary>
        /// With no selection it returns before setting gizmosInit and creates no gizmos. Otherwise
        /// it registers the three gizmos with the shared gizmo container, each with a callback in
        /// this class, and snaps them onto the current axis.
        /// </summary>
        public override void InitGizmos()
        {
            if (SubDExec.CurrentSelection == null)
                return;

            gizmosInit = true;

            pivotPointGizmo = new TransformGizmo("PivotPointGizmo", Global.OpenContext.GizmoObjContainer,
                                                            SubDObject, UpdateTransformGizmo, null);
            pivotPointGizmo.displayScale = false;

            endPointGizmo = new ExtrudeGizmo("EndPointGizmo", Global.OpenContext.GizmoObjContainer,
                                                            SubDObject, UpdateEndPointGizmo);

            twistAngleGizmo = new MouseWheelGizmo("TwistAngleGizmo", Global.OpenContext.GizmoObjContainer,
                                                            SubDObject, 2,
                                                            UpdateTwistAngleGizmo, false);

            SnapGizmoPlacements();
        }

        /// <summary>
        /// Reads the wheel gizmo's edit value as degrees, makes it the command's twist angle and
        /// resends, so the previous twist is replaced.
        /// </summary>
        public void UpdateTwistAngleGizmo(IwObjectInWorld node, MouseWheelGizmo gizmo)
        {
            if (SubDExec.CurrentSelection == null)
                return;

            SentTwistCommand.TwistAngle = new Angle(AngleUnits.Degrees, twistAngleGizmo.EditValue);

            this.SendCommand();
            GlobalFramework.UICallback.RefreshPropertyGrid();
        }

        /// <summary>
        /// Dragging the end gizmo moves the far end. The pivot is read back from the pivot gizmo's
        /// origin. Only the end point that is not the pivot is overwritten: endPoint2 normally,
        /// endPoint1 when the pivot is switched. It returns IwMath.BigDouble on both paths.
        /// </summary>
        public double UpdateEndPointGizmo(IwObjectInWorld node, ExtrudeGizmo gizmo)
        {
            if (SubDExec.CurrentSelection == null)
                return IwMath.BigDouble;

            reversePivotPoint = gizmo.LocalPlacement.Origin;
            pivotPoint = pivotPointGizmo.LocalPlacement.Origin;
            pivotVector = reversePivotPoint - pivotPoint;

            if (!(SentTwistCommand.SwitchTwistPivot))
            {
                endPoint2 = gizmo.LocalPlacement.Origin;
            }
            else
            {
                endPoint1 = gizmo.LocalPlacement.Origin;
            }

            this.SendCommand();
            this.SnapGizmoPlacements();
            GlobalFramework.UICallback.RefreshPropertyGrid();
            return IwMath.BigDouble;
        }

        /// <summary>
        /// Moving or rotating the pivot gizmo carries the far end with it at the same distance. The
        /// length is measured from the old pivot before the pivot is replaced. The new direction is
        /// the gizmo axis that matches TwistAxis. For example, with pivot (0,0,0), far end (0,0,5)
        /// and a Z twist, moving the gizmo to (1,0,0) with its Z axis turned to (0,1,0) puts the
        /// far end at (1,5,0).
        /// </summary>
        public void UpdateTransformGizmo(IwObjectInWorld node, TransformGizmo gizmo, bool executeTrans)
        {
            if (SubDExec.CurrentSelection == null)
                return;

            pivotVector = reversePivotPoint - pivotPoint;

            double distanceApart = pivotVector.Length();
            pivotPoint = gizmo.LocalPlacement.Origin;

            if (SentTwistCommand.TwistAxis == IwAxisType.IwZ)
            {
                pivotVector = gizmo.LocalPlacement.ZAxis * distanceApart;
            }
            if (SentTwistCommand.TwistAxis == IwAxisType.IwY)
            {
                pivotVector = gizmo.LocalPlacement.YAxis * distanceApart;
            }
            if (SentTwistCommand.TwistAxis == IwAxisType.IwX)
            {
                pivotVector = gizmo.LocalPlacement.XAxis * distanceApart;
            }

            IwVector3d normalizedPivotVector = pivotVector;
            normalizedPivotVector.Unitize();

            // The end stored as the pivot takes the gizmo origin, and the other end is placed
            // along the new direction. The two ends swap roles when SwitchTwistPivot is on.
            if (!SentTwistCommand.SwitchTwistPivot)
            {
                endPoint1 = gizmo.LocalPlacement.Origin;
                endPoint2 = endPoint1 + (distanceApart * normalizedPivotVector);
                reversePivotPoint = endPoint2;
            }
            else
            {
                endPoint2 = gizmo.LocalPlacement.Origin;
                endPoint1 = endPoint2 + (distanceApart * normalizedPivotVector);
                reversePivotPoint = endPoint1;

            }

            // Here the gizmos are snapped before sending; both steps read only the fields set
            // above.
            this.SnapGizmoPlacements();
            this.SendCommand();
            GlobalFramework.UICallback.RefreshPropertyGrid();
        }

        /// <summary>
        /// The order matters: the end gizmo copies the pivot gizmo's axes, and the angle gizmo is
        /// placed from the end gizmo's placement.
        /// </summary>
        public override void SnapGizmoPlacements()
        {
            SnapPivotPntGizmoPlacementToSelection();
            SnapEndPointGizmoPlacementToSelection();
            SnapTwistAngleGizmoPlacementToSelection();
        }

        /// <summary>
        /// Places the wheel gizmo at the middle of the segment, with the end gizmo's X and Y axes.
        /// If the end gizmo sits at the far end (0,0,6) and the pivot is at the origin, it lands at
        /// (0,0,3). It depends on the end gizmo having been snapped first.
        /// </summary>
        public void SnapTwistAngleGizmoPlacementToSelection()
        {
            IwVector3d diffVector = reversePivotPoint - pivotPoint;
            double distanceApart = diffVector.Length();
            diffVector.Unitize();

            IwVector3d placementOrigin = endPointGizmo.LocalPlacement.Origin - (distanceApart / 2) * diffVector;
            twistAngleGizmo.LocalPlacement = new IwAxis2Placement(placementOrigin, endPointGizmo.LocalPlacement.XAxis,
                                                                endPointGizmo.LocalPlacement.YAxis);
        }

        /// <summary>
        /// Builds a frame at the pivot point whose passed axes follow the unit pivot-to-far-end
        /// direction. For an X twist, that direction is the first axis. For a Y twist, it is the
        /// second. For a Z twist, both passed axes are perpendicular to it.
        /// </summary>
        public void SnapPivotPntGizmoPlacementToSelection()
        {
            if (SubDExec.CurrentSelection != null)
            {
                IwVector3d orgin = pivotPoint;
                IwVector3d diffVector = reversePivotPoint - pivotPoint;
                diffVector.Unitize();

                IwVector3d crossVector, normalVector, planeNormalVector;
                double crossVectorLength;
                IwAxis2Placement placement;
                if (SentTwistCommand.TwistAxis == IwAxisType.IwX)
                {
                    diffVector.CrossProduct(IwVector3d.UnitY, out planeNormalVector);
                    crossVectorLength = planeNormalVector.Length();
                    // The cross product of two unit vectors is nearly zero only when they are
                    // nearly parallel. In that case the frame is built from UnitZ instead of
                    // UnitY.
                    if (crossVectorLength > IwMath.EffectiveZeroSquareRoot)
                    {
                        planeNormalVector.CrossProduct(diffVector, out normalVector);
                    }
                    else
                    {
                        diffVector.CrossProduct(IwVector3d.UnitZ, out planeNormalVector);
                        planeNormalVector.CrossProduct(diffVector, out normalVector);
                    }
                    placement = new IwAxis2Placement(orgin, diffVector, normalVector);
                    pivotPointGizmo.LocalPlacement = placement;

                }
                else if (SentTwistCommand.TwistAxis == IwAxisType.IwY)
                {
                    diffVector.CrossProduct(IwVector3d.UnitZ, out crossVector);
                    crossVectorLength = crossVector.Length();
                    // When the direction is nearly parallel to UnitZ, the frame is built from
                    // UnitX instead.
                    if (crossVectorLength > IwMath.EffectiveZeroSquareRoot)
                    {
                        crossVector.CrossProduct(diffVector, out planeNormalVector);
                    }
                    else
                    {
                        diffVector.CrossProduct(IwVector3d.UnitX, out crossVector);
                        crossVector.CrossProduct(diffVector, out planeNormalVector);
                    }
                    placement = new IwAxis2Placement(orgin, crossVector, diffVector);
                    pivotPointGizmo.LocalPlacement = placement;
                }
                else if (SentTwistCommand.TwistAxis == IwAxisType.IwZ)
                {
                    diffVector.CrossProduct(IwVector3d.UnitX, out planeNormalVector);
                    crossVectorLength = planeNormalVector.Length();
                    // When the direction is nearly parallel to UnitX, the normal is built from
                    // UnitY instead. crossVector is then the normal crossed with the direction, so
                    // it is also perpendicular to the direction.
                    if (crossVectorLength > IwMath.EffectiveZeroSquareRoot)
                    {
                        diffVector.CrossProduct(IwVector3d.UnitX, out normalVector);
                    }
                    else
                    {
                        diffVector.CrossProduct(IwVector3d.UnitY, out normalVector);
                    }
                    normalVector.CrossProduct(diffVector, out crossVector);
                    placement = new IwAxis2Placement(orgin, crossVector, normalVector);
                    pivotPointGizmo.LocalPlacement = placement;
                }
            }
        }

        /// <summary>
        /// Places the end gizmo at the far end, using axes copied from the pivot gizmo in a cyclic
        /// shift. For an X twist it passes the pivot gizmo's Y and Z; for a Y twist, its Z and X.
        /// In those two cases the pivot axis that lies along the twist is the one left out. For a Z
        /// twist both axes are passed unchanged. The pivot gizmo must already be snapped.
        /// </summary>
        public void SnapEndPointGizmoPlacementToSelection()
        {
            if (SubDExec.CurrentSelection != null)
            {
                IwVector3d orgin = reversePivotPoint;
                IwAxis2Placement placement;

                if (SentTwistCommand.TwistAxis == IwAxisType.IwX)
                {
                    placement = new IwAxis2Placement(orgin, pivotPointGizmo.LocalPlacement.YAxis,
                        pivotPointGizmo.LocalPlacement.ZAxis);
                    endPointGizmo.LocalPlacement = placement;
                }
                else if (SentTwistCommand.TwistAxis == IwAxisType.IwY)
                {
                    placement = new IwAxis2Placement(orgin, pivotPointGizmo.LocalPlacement.ZAxis,
                        pivotPointGizmo.LocalPlacement.XAxis);
                    endPointGizmo.LocalPlacement = placement;
                }
                else if (SentTwistCommand.TwistAxis == IwAxisType.IwZ)
                {
                    placement = new IwAxis2Placement(orgin, pivotPointGizmo.LocalPlacement.XAxis,
                        pivotPointGizmo.LocalPlacement.YAxis);
                    endPointGizmo.LocalPlacement = placement;
                }
                endPointGizmo.Invalidate(ValidationTypes.RenderPrimitive);
            }
        }

    }

}
