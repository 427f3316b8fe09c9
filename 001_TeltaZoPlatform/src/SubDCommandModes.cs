/*
 * Registers the interactive modes for editing a subdivision control mesh, doing the work only on
 * the first call, and defines many of those modes as nested classes that pair a working command
 * with on-screen gizmos. In the gizmo modes, InitGizmos builds the gizmos with update callbacks,
 * and SnapGizmoPlacements moves them onto the current selection. Mouse events go to the shared
 * gizmo container through OnBegin, OnMove and OnEnd. Each callback turns gizmo motion into a
 * command property, then invalidates the object, calls Update and refreshes the property grid.
 * Most callbacks treat the first call of a drag as setup by setting MouseButtonHeld, which MouseUp
 * clears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TeltaZo.Power;
using TeltaZo.IwGeometry;
using TeltaZo.Poly;
using TeltaZo.SubdivisionLibrary;
using System.Windows.Controls;

namespace TeltaZo.Platform
{
	/// <summary>
	/// Serves as a container: the static registration method and each mode class below are its
	/// members, so the modes are referred to as nested types of SubDCommandModes.
	/// </summary>
	public class SubDCommandModes
	{
		/// <summary>
		/// Static guard, so it is shared by every caller in the process rather than kept per
		/// distributor: once set, later calls with any distributor register nothing.
		/// </summary>
		private static bool registeredSubDAlready;

		/// <summary>
		/// Creates one new instance of each listed mode and hands it to the distributor's
		/// CommandModeMgr; only the first call does any work.
		/// </summary>
		public static void RegisterSubDCommandModes(VPGACommandModeDistributor cmd)
		{
            if (!registeredSubDAlready)
            {
                // The flag is set before any registration runs, so if a constructor or
                // RegisterPlatformCommandMode throws partway through, later calls will not retry
                // the remaining modes.
                registeredSubDAlready = true;

                cmd.CommandModeMgr.RegisterPlatformCommandMode(new VPGAFaceThickenCmdMode());
                cmd.CommandModeMgr.RegisterPlatformCommandMode(new VPGAFaceBevelCmdMode());
                cmd.CommandModeMgr.RegisterPlatformCommandMode(new VPGAFaceSliceCmdMode());
                cmd.CommandModeMgr.RegisterPlatformCommandMode(new VPGAFaceExtrudeCmdMode());
                cmd.CommandModeMgr.RegisterPlatformCommandMode(new VPGAFaceInsetCmdMode());
                cmd.CommandModeMgr.RegisterPlatformCommandMode(new VPGASetAttributesCmdMode());
                cmd.CommandModeMgr.RegisterPlatformCommandMode(new VPGASetAngleAlignCmdMode());
                cmd.CommandModeMgr.RegisterPlatformCommandMode(new VPGASubDRectanglePrimitiveCmdMode());
                cmd.CommandModeMgr.RegisterPlatformCommandMode(new VPGASubDBoxPrimitiveCmdMode());
                cmd.CommandModeMgr.RegisterPlatformCommandMode(new VPGASubDCylinderPrimitiveCmdMode());
                cmd.CommandModeMgr.RegisterPlatformCommandMode(new VPGASetLengthDistCmdMode());
                cmd.CommandModeMgr.RegisterPlatformCommandMode(new VPGASubDTorusPrimitiveCmdMode());
                cmd.CommandModeMgr.RegisterPlatformCommandMode(new VPGASubDConePrimitiveCmdMode());
                cmd.CommandModeMgr.RegisterPlatformCommandMode(new VPGAInsertLoopsCmdMode());
                cmd.CommandModeMgr.RegisterPlatformCommandMode(new VPGAEdgeQuickConnectCmdMode());
                cmd.CommandModeMgr.RegisterPlatformCommandMode(new VPGAEdgeExtrudeCmdMode());
                cmd.CommandModeMgr.RegisterPlatformCommandMode(new VPGACreatePolyEdgesCmdMode());
                cmd.CommandModeMgr.RegisterPlatformCommandMode(new VPGADrawPolyEdgesCmdMode());
                cmd.CommandModeMgr.RegisterPlatformCommandMode(new VPGAPaintPolyFacesCmdMode());
                cmd.CommandModeMgr.RegisterPlatformCommandMode(new VPGACreatePolyVerticesCmdMode());
                cmd.CommandModeMgr.RegisterPlatformCommandMode(new VPGAVertexExtrudeCmdMode());
                cmd.CommandModeMgr.RegisterPlatformCommandMode(new VPGAQuickSliceCmdMode());
                cmd.CommandModeMgr.RegisterPlatformCommandMode(new VPGAFaceHingeCmdMode());
                cmd.CommandModeMgr.RegisterPlatformCommandMode(new VPGAExtendCmdMode());
                cmd.CommandModeMgr.RegisterPlatformCommandMode(new VPGABridgeCmdMode());
                cmd.CommandModeMgr.RegisterPlatformCommandMode(new PolyMeshCheckCommandMode());
                cmd.CommandModeMgr.RegisterPlatformCommandMode(new VPGABendTransformCmdMode());
                cmd.CommandModeMgr.RegisterPlatformCommandMode(new VPGATwistTranformCmdMode());
                cmd.CommandModeMgr.RegisterPlatformCommandMode(new VPGATaperCmdMode());
                cmd.CommandModeMgr.RegisterPlatformCommandMode(new VPGAWrapAroundCmdMode());
                cmd.CommandModeMgr.RegisterPlatformCommandMode(new VPGAFaceGridCmdMode());
                cmd.CommandModeMgr.RegisterPlatformCommandMode(new VPGAFaceGroupWithAngleCmdMode());
                cmd.CommandModeMgr.RegisterPlatformCommandMode(new VPGASubDSmoothCmdMode());
                cmd.CommandModeMgr.RegisterPlatformCommandMode(new VPGASymmetryCmdMode());
                cmd.CommandModeMgr.RegisterPlatformCommandMode(new VPGACircleConstraintCmdMode());
                cmd.CommandModeMgr.RegisterPlatformCommandMode(new VPGAConeConstraintCmdMode());
                cmd.CommandModeMgr.RegisterPlatformCommandMode(new VPGAFaceGridCmdMode());
                cmd.CommandModeMgr.RegisterPlatformCommandMode(new VPGAAcceptInterpolationMeshCmdMode());
                cmd.CommandModeMgr.RegisterPlatformCommandMode(new VPGAAcceptSelectedInterpolationMeshCmdMode());
                cmd.CommandModeMgr.RegisterPlatformCommandMode(new VPGALevelOfDetailCmdMode());
                cmd.CommandModeMgr.RegisterPlatformCommandMode(new VPGAImportReferenceSurfaceCmdMode());
                cmd.CommandModeMgr.RegisterPlatformCommandMode(new VPGAOverrideTangencyCmdMode());
            }
		}

        /// <summary>
        /// Binds the generic editable-command mode to FaceThickenCmd with no overrides, so gizmos,
        /// mouse handling and sending all come from VPGAEditableCommandCmdMode.
        /// </summary>
        public class VPGAFaceThickenCmdMode : 
            VPGACommandModeDistributor.VPGAEditableCommandCmdMode<FaceThickenCmd>
        {
        }

        /// <summary>
        /// Same pattern for TopoSetAngleAlignCmd: a named mode that can be registered, with all of
        /// its behaviour taken from the base class.
        /// </summary>
        public class VPGASetAngleAlignCmdMode :
            VPGACommandModeDistributor.VPGAEditableCommandCmdMode<TopoSetAngleAlignCmd>
        {
        }

        /// <summary>
        /// Same pattern for TopoSetLengthDistCmd, with no members of its own.
        /// </summary>
        public class VPGASetLengthDistCmdMode :
            VPGACommandModeDistributor.VPGAEditableCommandCmdMode<TopoSetLengthDistCmd>
        {
        }

        /// <summary>
        /// Drives a FaceBevelCmd with three gizmos: the extrude gizmo sets ExtrudeDistance, the
        /// scale gizmo sets BevelDistance and the wheel sets NumberSections. All three are created
        /// together in InitGizmos and torn down together in DeleteGizmos, and gizmosInit records
        /// which of those two states the mode is in.
        /// </summary>
        public class VPGAFaceBevelCmdMode :
            VPGACommandModeDistributor.VPGAEditableCommandCmdMode<FaceBevelCmd>
        {
            private IwVector2d lastMouseMove;

            private ExtrudeGizmo BevelExtrudeGizmo
            {
                get; set;
            }

            private ScaleGizmo ScaleGizmo
            {
                get; set;
            }

            private MouseWheelGizmo SectionNumberGizmo
            {
                get; set;
            }

            public IwVector2d MouseDownPt { get; private set; }

			/// <summary>
			/// Placement of the dragged gizmo, captured on the first callback of a drag.
			/// UpdateExtrudeGizmo measures movement along its Z axis and then replaces it with the
			/// current placement, so each call sees only the step since the previous one.
			/// </summary>
			private IwAxis2Placement LastTransform
			{
				get; set;
			}

			/// <summary>
			/// True from the first gizmo callback of a drag until MouseUp. While it is false, a
			/// callback only stores LastTransform and sets it, so no command value changes on that
			/// first call.
			/// </summary>
			public bool MouseButtonHeld
			{
				get; set;
			}
			private double lastX;

			/// <summary>
			/// Set at the start of InitGizmos and cleared by DeleteGizmos. HideGizmos, ShowGizmos
			/// and DeleteGizmos do nothing while it is false. IsAnyGizmoSelected and
			/// SetSelectedGizmoValue do not check it and need InitGizmos to have run.
			/// </summary>
			private bool gizmosInit = false;

			/// <summary>
			/// Average length of the edges around the selection, taken once in BeginMode. The bevel
			/// and extrude drag callbacks divide by values derived from it, so the same drag is
			/// rescaled according to the size of the surrounding polygons.
			/// </summary>
			private double m_avgEdgeLength = 0;

			public override bool HasGizmos()
			{
				return true;
			}

			/// <summary>
			/// Reports whether the user has grabbed a handle on any of the three gizmos, by reading
			/// each gizmo's own selection flag.
			/// </summary>
			public override bool IsAnyGizmoSelected()
			{
				if (BevelExtrudeGizmo.zTransformSelected ||
					ScaleGizmo.zScaleSelected ||
					SectionNumberGizmo.wheelSelected)
				{
					return true;
				}

				return false;
			}

            /// <summary>
            /// Applies a value typed for the grabbed gizmo. Extrude and scale are exclusive through
            /// else-if, but the wheel is tested on its own. The section count is truncated and
            /// floored at one, then pushed back into the wheel: 3.7 gives 3, and 0 or -2 give 1.
            /// </summary>
            public override void SetSelectedGizmoValue(double val)
            {
				if (BevelExtrudeGizmo.zTransformSelected)
				{
					FaceBevelCmd bevel = (FaceBevelCmd)WorkingCommand;
					bevel.ExtrudeDistance = new Distance(val);
				}
				else if (ScaleGizmo.zScaleSelected)
				{
					FaceBevelCmd bevel = (FaceBevelCmd)WorkingCommand;
					bevel.BevelDistance = new Distance(val);
				}

				if (SectionNumberGizmo.wheelSelected)
				{
					FaceBevelCmd bevel = (FaceBevelCmd)WorkingCommand;
					bevel.NumberSections = Math.Max(1, (int)val);
					SectionNumberGizmo.SetValue(bevel.NumberSections);
				}

				// The cache and selection are invalidated before Update so the preview is rebuilt
				// from the new values; the property grid is refreshed last so it shows them.
				GeomObject.Invalidate(ValidationTypes.Cache | ValidationTypes.SelectionOnly |
					ValidationTypes.ClearSelection | ValidationTypes.Selection);
				Update();

				GlobalFramework.UICallback.RefreshPropertyGrid();
            }

			/// <summary>
			/// The base handler runs first. The wheel's EditValue is then set from NumberSections
			/// so a section count typed in the grid shows on the wheel. Re-snapping is skipped
			/// while a gizmo callback holds TurnOffGizmoSnapInPropChange, so a change raised from
			/// inside a drag does not reposition the gizmos mid-drag.
			/// </summary>
			public override void OnCommandPropChange(object sender,
				System.ComponentModel.PropertyChangedEventArgs propChangeArg)
			{
				base.OnCommandPropChange(sender, propChangeArg);

				FaceBevelCmd bevel = (FaceBevelCmd)WorkingCommand;
				SectionNumberGizmo.EditValue = bevel.NumberSections;

				if (!TurnOffGizmoSnapInPropChange)
				{
					SnapGizmoPlacements();
				}
			}

            public override void Render(object platformData)
            {
                base.Render(platformData);
            }

            /// <summary>
            /// Does nothing before InitGizmos or after DeleteGizmos, when the gizmo properties are
            /// null.
            /// </summary>
            public override void HideGizmos()
            {
                if (gizmosInit)
                {
                    BevelExtrudeGizmo.IsVisible = false;
                    ScaleGizmo.IsVisible = false;
                    SectionNumberGizmo.IsVisible = false;
                }
            }

            /// <summary>
            /// Each gizmo is switched on only if it is hidden, so the repeated calls from MouseMove
            /// leave gizmos that are already showing untouched.
            /// </summary>
            public override void ShowGizmos()
            {
                if (gizmosInit)
                {
                    if (!BevelExtrudeGizmo.IsVisible)
                    {
                        BevelExtrudeGizmo.IsVisible = true;
                    }

					if (!ScaleGizmo.IsVisible)
					{
						ScaleGizmo.IsVisible = true;
					}

                    if (!SectionNumberGizmo.IsVisible)
                    {
                        SectionNumberGizmo.IsVisible = true;
                    }
                }
            }

            /// <summary>
            /// The flag is cleared first, then each gizmo is disposed and nulled, so a second call,
            /// or a Hide or Show after it, does nothing.
            /// </summary>
            public override void DeleteGizmos()
            {
				if (gizmosInit == true)
				{
					gizmosInit = false;

					BevelExtrudeGizmo.Dispose();
					BevelExtrudeGizmo = null;

					ScaleGizmo.Dispose();
					ScaleGizmo = null;

					SectionNumberGizmo.Dispose();
					SectionNumberGizmo = null;
				}
            }

			/// <summary>
			/// The average edge length is read from the selection before base.BeginMode runs, so it
			/// reflects the selection at the moment the mode starts.
			/// </summary>
			public override void BeginMode(AbstractCommand workingCommand)
			{
				m_avgEdgeLength = ComputeAvgLengthOfEdgesSurroundingSelection();

				base.BeginMode(workingCommand);
			}

			/// <summary>
			/// Requires a current selection, because its bounding box is read without a null test.
			/// The extrude and scale gizmos start at half the box diagonal: a 4 by 4 by 2 box has
			/// diagonal sqrt(16+16+4) = 6, giving 3. SnapGizmoPlacements then resets the scale
			/// gizmo's radius from the viewport, so only the extrude gizmo keeps the half-diagonal.
			/// </summary>
			public override void InitGizmos()
			{
				gizmosInit = true;

				IwExtent3d ext = SubDExec.CurrentSelection.GetSelectionBoundingBox();
				double diag = ext.GetSize().Length() / 2;

                BevelExtrudeGizmo = new ExtrudeGizmo("BevelXform",
                    Global.OpenContext.GizmoObjContainer,
                    GeomObject,
                    new ExtrudeGizmo.UpdateExtrudeGizmoCallback(UpdateExtrudeGizmo));

                BevelExtrudeGizmo.Radius = diag;

				ScaleGizmo = new ScaleGizmo("BevelScale",
					Global.OpenContext.GizmoObjContainer,
					GeomObject,
					new ScaleGizmo.UpdateScaleGizmoCallback(UpdateBevelGizmo));

				ScaleGizmo.Radius = diag;

                SectionNumberGizmo = new MouseWheelGizmo("ExtrudeSections", Global.OpenContext.GizmoObjContainer,
                    GeomObject, 20, new MouseWheelGizmo.UpdatedCallback(UpdateWheelGizmo), false);

				SnapGizmoPlacements();
			}

            /// <summary>
            /// Hands the press to the shared gizmo container, which works out which gizmo, if any,
            /// is grabbed. The press position is kept in MouseDownPt, lastX and lastMouseMove.
            /// </summary>
            public override void MouseDown(object platformData)
            {
				IwMouseData mouseData = platformData as IwMouseData;

				Global.OpenContext.GizmoObjContainer.OnBegin(mouseData.X, mouseData.Y);

				MouseDownPt = new IwVector2d((double)mouseData.X, (double)mouseData.Y);

                lastX = (double)mouseData.X;
				lastMouseMove = new IwVector2d((double)mouseData.X, (double)mouseData.Y);

            }

            // we should now release anything dragged
            public override void MouseUp(object platformData)
            {

                // On release, the gizmos are snapped back onto the selection when command gizmos
                // are enabled. The container then ends the drag, and MouseButtonHeld is cleared so
                // the next drag's first callback captures a fresh LastTransform.
                if (Global.PlatformSettings.CommandGizmoEnabled)
                {
                    SnapGizmoPlacements();
                }


				Global.OpenContext.GizmoObjContainer.OnEnd();
				MouseButtonHeld = false;

            }

            /// <summary>
            /// Passes every pointer move to the gizmo container, then shows or hides the gizmos to
            /// match the CommandGizmoEnabled setting, so turning that setting off takes effect on
            /// the next move.
            /// </summary>
            public override void MouseMove(object platformData)
            {
				IwMouseData mouseData = platformData as IwMouseData;

				int x = mouseData.X;
				int y = mouseData.Y;

				double blendA = 1.0;

				// ComputeBlend is called with fixed arguments, so blendA is the same on every
				// move; it goes to the container along with the coordinates.
				blendA = 1.0 - IwMath.ComputeBlend(blendA, 2, 1, 1);

				Global.OpenContext.GizmoObjContainer.OnMove(x, y, blendA);

				lastMouseMove.Set((double) x, (double) y);

				if (!Global.PlatformSettings.CommandGizmoEnabled)
				{
					HideGizmos();
				}
				else
				{
					ShowGizmos();
				}
            }

			/// <summary>
			/// The extrude gizmo must be placed before the section wheel, because
			/// SnapSectionNumGizmoToSelection copies the extrude gizmo's placement; in the other
			/// order the wheel would take the previous position.
			/// </summary>
			public override void SnapGizmoPlacements()
			{
				SnapGizmoPlacementToSelection();
				SnapScaleGizmoPlacementToSelection();
				SnapSectionNumGizmoToSelection();
			}

			/// <summary>
			/// Places the extrude gizmo on the selection transform carried into the object's node
			/// placement, and resets its radius to half the selection box diagonal. The face count
			/// and pick normal returned with the transform are not used here.
			/// </summary>
			public void SnapGizmoPlacementToSelection()
			{
				if (SubDExec.CurrentSelection != null)
				{
                    IwVector3d pickNormal;
                    int faceCount = 0;

                    IwAxis2Placement plc = SubDExec.CurrentSelection.GetSelectionTransform(out faceCount, out pickNormal);

					BevelExtrudeGizmo.LocalPlacement = 
						plc.TransformAxis2Placement(GeomObject.NodePlacement);


					IwExtent3d ext = SubDExec.CurrentSelection.GetSelectionBoundingBox();
					double diag = ext.GetSize().Length() / 2;

					BevelExtrudeGizmo.Radius = diag;
				}
			}

			/// <summary>
			/// Puts the wheel at the extrude gizmo's local placement rather than computing one of
			/// its own, and sets its Z offset factor relative to gizmo size to 1.
			/// </summary>
			public void SnapSectionNumGizmoToSelection()
			{
				if (SubDExec.CurrentSelection != null)
				{
					IwAxis2Placement extrudeGizmoPlc = BevelExtrudeGizmo.LocalPlacement;
					SectionNumberGizmo.LocalPlacement = extrudeGizmoPlc;
					SectionNumberGizmo.OffsetAlongZAxisRelativeToGizmoSize = 1;
				}
			}

			/// <summary>
			/// Places the scale gizmo with the same selection transform as the extrude gizmo, but
			/// sizes it from the viewport through RecomputeGizmoRadius instead of from the
			/// selection box.
			/// </summary>
			public void SnapScaleGizmoPlacementToSelection()
			{
				if (SubDExec.CurrentSelection != null)
				{
                    IwVector3d pickNormal;
                    int faceCount = 0;

					IwAxis2Placement plc = SubDExec.CurrentSelection.GetSelectionTransform(out faceCount, out pickNormal);

					ScaleGizmo.LocalPlacement = plc.TransformAxis2Placement(GeomObject.NodePlacement);

					SubDExec.CurrentSelection.GetSelectionBoundingBox();
					
					double r = RecomputeGizmoRadius();

					ScaleGizmo.Radius = r;
				}
			}

			/// <summary>
			/// Gives the gizmo a fixed on-screen size: the world size of one pixel at the centre of
			/// the selection box, times twice the GizmoSize setting. With GizmoSize 40 and a pixel
			/// worth 0.01 units the radius is 0.8; zooming in halves the pixel size and so the
			/// radius. Requires a current selection.
			/// </summary>
			public double RecomputeGizmoRadius()
			{
				IwExtent3d ext = SubDExec.CurrentSelection.GetSelectionBoundingBox();
				double onePixelSize = Global.ActiveViewport.GetOnePixelSizeInWorldSpace(
					ext.Evaluate(.5, .5, .5));

				double gizmoSize = 2 * Global.PlatformSettings.GizmoSize * onePixelSize;

				return gizmoSize;
			}

            /// <summary>
            /// Turns growth of the scale gizmo into BevelDistance. Returns 0 with no selection, and
            /// otherwise the current bevel distance in its own units, after the first-call setup
            /// described for MouseButtonHeld.
            /// </summary>
            public double UpdateBevelGizmo(IwObjectInWorld node, ScaleGizmo gizmo)
            {
				try
				{
					// The flag stays true for the whole callback and is cleared in finally, even
					// on the early return, so OnCommandPropChange skips re-snapping while the
					// bevel distance is being written.
					TurnOffGizmoSnapInPropChange = true;

					if (SubDExec.CurrentSelection == null)
					{
						return 0;
					}

					if (!MouseButtonHeld)
					{
						LastTransform = gizmo.LocalPlacement;
						MouseButtonHeld = true;
					}
					else
					{
						// RadiusDiff is taken as the change in the gizmo's radius; the tangency
						// and extrude scale callbacks use Radius minus RadiusDiff as the previous
						// radius.
						double del = gizmo.RadiusDiff;

						// adjust del so it is the same over all
						// objects.  This routine gets the avg length
						// of the edges surrounding the selection.
						// Then del is adjusted to whatever makes
						// it the same regardless of how large the polys
						// are.
						{
							// Example: with an average edge length of 2, a is 0.04, so a radius
							// change of 0.1 becomes a bevel change of 2.5; with edges averaging
							// 0.2, a is 0.004 and the same drag gives 25.
							double a = m_avgEdgeLength / 50.0;
							del /= a;
						}

						FaceBevelCmd bevel = (FaceBevelCmd)WorkingCommand;

						Distance d = bevel.BevelDistance;

						double newDist = d.DistanceInUnits + del;

						// Keeps BevelDistance between -1000 and 49.999 units: 49.9 plus 0.5 is
						// stored as 49.999, -1200 is stored as -1000, and anything in between is
						// stored as computed.
						if (newDist >= -1000 && newDist <= (50.0 - .001))
						{
							bevel.BevelDistance = new Distance(newDist);
						}
						else if (newDist < -1000)
						{
							bevel.BevelDistance = new Distance(-1000);
						}
						else if (newDist > (50.0 - .001))
						{
							bevel.BevelDistance = new Distance(49.999);
						}

						// Two invalidations, first the cache and selection flags and then Layout,
						// come before Update so the preview is rebuilt before the grid refresh
						// reads the command.
						GeomObject.Invalidate(ValidationTypes.Cache | ValidationTypes.SelectionOnly |
							ValidationTypes.ClearSelection | ValidationTypes.Selection);
						GeomObject.Invalidate(ValidationTypes.Layout);
						Update();

						GlobalFramework.UICallback.RefreshPropertyGrid();
					}

					// The value returned to the gizmo is in the distance's own units, whereas
					// UpdateExtrudeGizmo returns universal units.
					return ((FaceBevelCmd)WorkingCommand).BevelDistance.DistanceInUnits;
				}
				finally
				{
					TurnOffGizmoSnapInPropChange = false;
				}
            }

            /// <summary>
            /// Sets NumberSections from the wheel's EditValue. Values below one are first written
            /// back into the wheel as 1, then truncated, so 4.6 gives 4. There is no
            /// TurnOffGizmoSnapInPropChange guard here, so a change event raised by this update can
            /// re-snap the gizmos.
            /// </summary>
            public void UpdateWheelGizmo(IwObjectInWorld node, MouseWheelGizmo gizmo)
            {
                if (SubDExec.CurrentSelection == null)
                {
                    return;
                }

                if (!MouseButtonHeld)
                {
                    LastTransform = gizmo.LocalPlacement;
                    MouseButtonHeld = true;
                }
                else
                {
					if (gizmo.EditValue < 1)
					{
						gizmo.EditValue = 1;
					}

					// number of sections
                    int sections = Math.Max(1, (int)(gizmo.EditValue));

					FaceBevelCmd bevel = (FaceBevelCmd)WorkingCommand;

					bevel.NumberSections = sections;

					GeomObject.Invalidate(ValidationTypes.Cache | ValidationTypes.SelectionOnly |
						ValidationTypes.ClearSelection | ValidationTypes.Selection);
					GeomObject.Invalidate(ValidationTypes.Layout);
					Update();

                    GlobalFramework.UICallback.RefreshPropertyGrid();
                }
            }

			/// <summary>
			/// Turns movement of the extrude handle into ExtrudeDistance. LineClosestPoint projects
			/// the handle's current origin onto the line through the previous origin along the
			/// previous Z axis, so p is the step along the extrude direction since the last call.
			/// Returns BigDouble with no selection, and otherwise the distance in universal units.
			/// </summary>
			public double UpdateExtrudeGizmo(IwObjectInWorld node, ExtrudeGizmo gizmo)
			{
				try
				{
					TurnOffGizmoSnapInPropChange = true;

					if (SubDExec.CurrentSelection == null)
					{
						return IwMath.BigDouble;
					}

                    if (!MouseButtonHeld)
                    {
                        LastTransform = gizmo.LocalPlacement;
                        MouseButtonHeld = true;
                    }
                    else
                    {
                        IwVector3d v1 = LastTransform.Origin;
                        IwVector3d v2 = LastTransform.ZAxis;
                        IwVector3d v3 = gizmo.LocalPlacement.Origin;

                        // how much has it moved along that line??

                        double p = 0.0;

                        IwGU.LineClosestPoint(v1, v2, v3,
                            out p);

						// When MagnitudeType is Other, the step is rescaled by the average edge
						// length: with edges averaging 2, pixConversion is 0.02 and a step of 0.05
						// becomes 2.5.
						if (((FaceBevelCmd)WorkingCommand).MagnitudeType == IwMagnitudeType.Other)
						{
							double pixConversion = m_avgEdgeLength / 100.0;
							p /= pixConversion;
						}

                        // Advancing LastTransform makes the next call measure only new movement.
                        // Only the extrude gizmo is re-snapped during the drag; the scale and
                        // wheel gizmos follow at MouseUp when gizmos are enabled.
                        LastTransform = gizmo.LocalPlacement;

						FaceBevelCmd bevel = (FaceBevelCmd)WorkingCommand;

						// now change the val
						bevel.ExtrudeDistance =
							new Distance(bevel.ExtrudeDistance, p);



						// so gizmo doesnt move to origin

						SnapGizmoPlacementToSelection();


						GeomObject.Invalidate(ValidationTypes.Cache | ValidationTypes.SelectionOnly |
							ValidationTypes.ClearSelection | ValidationTypes.Selection);
						GeomObject.Invalidate(ValidationTypes.Layout);
						Update();

						GlobalFramework.UICallback.RefreshPropertyGrid();
                    }
				}
				finally
				{
					TurnOffGizmoSnapInPropChange = false;
				}
                return ((FaceBevelCmd)WorkingCommand).ExtrudeDistance.InUniversal();
            }    
        }

		/// <summary>
		/// Raises the object's subdivision level to at least 3 before the base mode starts: level 1
		/// becomes 3 and level 5 is kept. EndMode only defers to the base, so the raised level
		/// stays after the mode ends.
		/// </summary>
		public class VPGAAcceptInterpolationMeshCmdMode :
			VPGACommandModeDistributor.VPGAEditableCommandCmdMode<TopoAcceptInterpolationMeshMode>
		{
			public override void BeginMode(AbstractCommand workingCommand)
			{
				SubDObject.SubdivisionLevel =
					Math.Max((int)3, SubDObject.SubdivisionLevel);

				base.BeginMode(workingCommand);
			}

			public override void EndMode()
			{
				base.EndMode();
			}
		}

		/// <summary>
		/// Same as the previous mode but for TopoAcceptSelectedInterpolationMeshMode, with the same
		/// minimum subdivision level of 3 applied before base.BeginMode.
		/// </summary>
		public class VPGAAcceptSelectedInterpolationMeshCmdMode :
			VPGACommandModeDistributor.VPGAEditableCommandCmdMode<TopoAcceptSelectedInterpolationMeshMode>
		{
			public override void BeginMode(AbstractCommand workingCommand)
			{
				SubDObject.SubdivisionLevel =
					Math.Max((int)3, SubDObject.SubdivisionLevel);

				base.BeginMode(workingCommand);
			}

			public override void EndMode()
			{
				base.EndMode();
			}
		}

		/// <summary>
		/// Drives a TopoExtendCmd through one extrude gizmo. BeginMode picks a lamina edge near the
		/// screen centre to hold the gizmo, and the gizmo's axis follows that edge's reversed
		/// binormal. Dragging changes ExtensionDistance, which OnCommandPropChange keeps from
		/// falling below a small positive floor.
		/// </summary>
		public class VPGAExtendCmdMode :
			VPGACommandModeDistributor.VPGAEditableCommandCmdMode<TopoExtendCmd>
		{
			private IwVector2d m_lastMouseMove;

			private double m_lastX;

			private IwPolyEdge m_gizmoEdge = null;
			private IwVector3d m_gizmoNormal;

			private double m_avgEdgeLength = 0;

			/// <summary>
			/// Set around the mode's own writes to ExtensionDistance inside OnCommandPropChange, so
			/// that if the setter raises the change event again, the nested call skips the main
			/// block.
			/// </summary>
			[NonSerialized]
			private bool m_suppressPropChange = false;

			private ExtrudeGizmo ExtendDistanceGizmo
			{
				get; set;
			}

			public bool MouseButtonHeld
			{
				get; set;
			}

			private IwAxis2Placement LastTransform
			{
				get; set;
			}

			public IwVector2d MouseDownPt
			{
				get; private set;
			}

			/// <summary>
			/// Collects candidate edges from the selection: all edges of a face selection, or the
			/// selected edges of an edge selection; any other selection leaves the list empty. Only
			/// lamina edges are kept, and the one nearest the screen centre becomes m_gizmoEdge.
			/// </summary>
			public override void BeginMode(AbstractCommand workingCommand)
			{
				m_avgEdgeLength = ComputeAvgLengthOfEdgesSurroundingSelection();

				IwTArray<IwPolyEdge> edges = new IwTArray<IwPolyEdge>();

				PolyFaceSelection faceSelect = SubDExec.CurrentSelection as PolyFaceSelection;

				if (faceSelect != null)
				{
					edges = faceSelect.GetPolyEdges();
				}

				PolyEdgeSelection edgeSelect = SubDExec.CurrentSelection as PolyEdgeSelection;

				if (edgeSelect != null)
				{
					// since extend affects lamina edges, shouldnt matter whether we collect
					// from forward or from both sides
					edges = edgeSelect.GetSelectedEdges(false);
				}

				// be sure it's a lamina edge
				IwTArray<IwPolyEdge> lamEdges = new IwTArray<IwPolyEdge>();

				// Keeps only the edges whose IsLamina is true; if two of four selected edges are
				// lamina, only those two can hold the gizmo.
				for (int i = 0; i < edges.Size; i++)
				{
					if (edges[i].IsLamina())
					{
						lamEdges.Add(edges[i]);
					}
				}

				// With no lamina edges, m_gizmoEdge may stay null. InitGizmos then reports that the
				// mode could not start.
				Viewport.FindPolyEdgeClosestToScreenCenter(lamEdges, out m_gizmoEdge);

				base.BeginMode(workingCommand);
			}

            /// <summary>
            /// Valid only after InitGizmos has created ExtendDistanceGizmo, because the gizmo is
            /// read without a null test.
            /// </summary>
            public override bool IsAnyGizmoSelected()
            {
                if (ExtendDistanceGizmo.zTransformSelected)
                {
                    return true;
                }

                return false;
            }

            /// <summary>
            /// A typed value replaces ExtensionDistance while the handle is grabbed; the gizmo is
            /// re-snapped after the update and the grid refresh.
            /// </summary>
            public override void SetSelectedGizmoValue(double val)
            {
				if (ExtendDistanceGizmo.zTransformSelected)
				{
					WorkingCommand.ExtensionDistance =
						new Distance(val);
                }

                GeomObject.Invalidate(ValidationTypes.Cache | ValidationTypes.SelectionOnly |
                    ValidationTypes.ClearSelection | ValidationTypes.Selection);
                Update();

                GlobalFramework.UICallback.RefreshPropertyGrid();

				SnapGizmoPlacements();
            }

			/// <summary>
			/// Works in two stages. When not suppressed and the distance in universal units is
			/// above EffectiveZeroSquareRoot, the base handler runs and the gizmo may be
			/// re-snapped; at or below that threshold the base handler is not called. Then, in
			/// every case, a value in units below the threshold, for example -0.0000001, is
			/// replaced by the threshold itself.
			/// </summary>
			public override void OnCommandPropChange(object sender,
				System.ComponentModel.PropertyChangedEventArgs propChangeArg)
			{

				if (!m_suppressPropChange)
				{
					Distance dist = WorkingCommand.ExtensionDistance;

					if (dist.InUniversal() > IwMath.EffectiveZeroSquareRoot)
					{
						base.OnCommandPropChange(sender, propChangeArg);

						Distance d = WorkingCommand.ExtensionDistance;

						// check for really small negative numbers that can
						// happen when converting between feet and inches
						if (d.DistanceInUnits < IwMath.EffectiveZeroSquareRoot)
						{
							// Writing ExtensionDistance here may raise the change event again;
							// m_suppressPropChange makes that nested call skip the first block and
							// go straight to the final floor check.
							m_suppressPropChange = true;
							WorkingCommand.ExtensionDistance = (Distance)IwMath.EffectiveZeroSquareRoot;
							m_suppressPropChange = false;
						}

						if (!TurnOffGizmoSnapInPropChange)
						{
							SnapGizmoPlacements();
						}
					}
				}

                // check for really small negative numbers that can
                // happen when converting between feet and inches
                if (WorkingCommand.ExtensionDistance.DistanceInUnits < IwMath.EffectiveZeroSquareRoot)
                {
                    // The same floor applied outside the suppression test, so it also covers
                    // values that were at or below the threshold when the base handler was
                    // skipped.
                    m_suppressPropChange = true;
                    WorkingCommand.ExtensionDistance = (Distance)IwMath.EffectiveZeroSquareRoot;
                    m_suppressPropChange = false;
                }
			}

			/// <summary>
			/// Pointer handling matches the bevel mode: the move goes to the gizmo container with a
			/// fixed blend, and visibility follows CommandGizmoEnabled.
			/// </summary>
			public override void MouseMove(object platformData)
			{
				IwMouseData mouseData = platformData as IwMouseData;

				int x = mouseData.X;
				int y = mouseData.Y;

				double blendA = 1.0;

				blendA = 1.0 - IwMath.ComputeBlend(blendA, 2, 1, 1);


				Global.OpenContext.GizmoObjContainer.OnMove(x, y, blendA);

				m_lastMouseMove.Set((double)x, (double)y);

				if (!Global.PlatformSettings.CommandGizmoEnabled)
				{
					HideGizmos();
				}
				else
				{
					ShowGizmos();
				}
			}

			/// <summary>
			/// Starts a gizmo interaction at the press point and records it; the drag itself
			/// arrives through UpdateExtrudeGizmo.
			/// </summary>
			public override void MouseDown(object platformData)
			{

			    IwMouseData mouseData = platformData as IwMouseData;

				Global.OpenContext.GizmoObjContainer.OnBegin(mouseData.X, mouseData.Y);

				MouseDownPt = new IwVector2d((double)mouseData.X, (double)mouseData.Y);

				m_lastX = (double)mouseData.X;
				m_lastMouseMove = new IwVector2d((double)mouseData.X, (double)mouseData.Y);


			}

			// we should now release anything dragged
			public override void MouseUp(object platformData)
			{
                // Snaps back before OnEnd and clears MouseButtonHeld afterwards, so the next drag
                // starts with a fresh LastTransform.
                if (Global.PlatformSettings.CommandGizmoEnabled)
                {
                    SnapGizmoPlacements();
                }

				Global.OpenContext.GizmoObjContainer.OnEnd();
				MouseButtonHeld = false;

			}

			public override void EndMode()
			{
				base.EndMode();
			}

			/// <summary>
			/// The null checks let these run before InitGizmos, after DeleteGizmos, or when
			/// InitGizmos stopped early without creating the gizmo.
			/// </summary>
			public override void HideGizmos()
			{
				if (ExtendDistanceGizmo != null)
				{
					ExtendDistanceGizmo.IsVisible = false;
				}
			}

			public override void ShowGizmos()
			{
				if (ExtendDistanceGizmo != null &&
					!ExtendDistanceGizmo.IsVisible)
				{
					ExtendDistanceGizmo.IsVisible = true;
				}
			}

			public override void DeleteGizmos()
			{
				if (ExtendDistanceGizmo != null)
				{
					ExtendDistanceGizmo.Dispose();
					ExtendDistanceGizmo = null;
				}
			}

			public override bool HasGizmos()
			{
				return true;
			}

			/// <summary>
			/// Returns quietly with no selection, but marks a start error when BeginMode found no
			/// lamina edge. The gizmo normal starts as the negated binormal of the chosen edge and
			/// may be replaced by SnapExtrudeGizmoToSelection.
			/// </summary>
			public override void InitGizmos()
			{
				if (SubDExec.CurrentSelection == null)
				{
					return;
				}

				if (m_gizmoEdge == null)
				{
					ErrorStartingMode = true;
					return;
				}

				m_gizmoNormal = -m_gizmoEdge.ComputeBinormal();

				ExtendDistanceGizmo = new ExtrudeGizmo("ExtrudeMove",
					Global.OpenContext.GizmoObjContainer,
					GeomObject,
					new ExtrudeGizmo.UpdateExtrudeGizmoCallback(UpdateExtrudeGizmo));

				SnapGizmoPlacements();
			}

			public override void SnapGizmoPlacements()
			{
				SnapExtrudeGizmoToSelection();
			}

			/// <summary>
			/// Moves the gizmo to the midpoint of the edge two CCWPolyEdge steps on from the gizmo
			/// edge's radial. If that edge is wire, it falls back to the gizmo edge itself. With no
			/// radial, or when both candidates are wire, the placement is left unchanged. Requires
			/// m_gizmoEdge to be set.
			/// </summary>
			public void SnapExtrudeGizmoToSelection()
			{
				if (SubDExec.CurrentSelection != null && m_gizmoEdge.Radial != null)
				{
					// first we need to determine if the selection is a tri face. if it is
					// we should move the gizmo to the quad edge
					IwPolyEdge p = m_gizmoEdge.Radial.CCWPolyEdge.CCWPolyEdge;

					// if p is wire it ain't no good
					if (p.IsWire())
					{
						p = m_gizmoEdge;
					}

					if (!p.IsWire())
					{
						// The gizmo's Z axis, along which drags are measured, is the negated
						// binormal of the chosen edge, placed at the edge's midpoint Evaluate(.5).
						m_gizmoNormal = -p.ComputeBinormal();

						ExtendDistanceGizmo.LocalPlacement =
							new IwAxis2Placement(p.Evaluate(.5), m_gizmoNormal);
					}
				}
			}

			/// <summary>
			/// Like the bevel extrude callback, this turns the step along the previous Z axis into
			/// ExtensionDistance, rescaled by m_avgEdgeLength / 100 when MagnitudeType is Other.
			/// Update runs only while the resulting distance exceeds EffectiveZeroSquareRoot in
			/// universal units, so dragging to zero or below changes the command and the grid
			/// without rebuilding the preview.
			/// </summary>
			public double UpdateExtrudeGizmo(IwObjectInWorld node, ExtrudeGizmo gizmo)
			{
				try
				{
					TurnOffGizmoSnapInPropChange = true;

					if (SubDExec.CurrentSelection == null)
					{
						return IwMath.BigDouble;
					}

					if (!MouseButtonHeld)
					{
						LastTransform = gizmo.LocalPlacement;
						MouseButtonHeld = true;
					}
					else
					{
						IwVector3d v1 = LastTransform.Origin;
						IwVector3d v2 = LastTransform.ZAxis;
						IwVector3d v3 = gizmo.LocalPlacement.Origin;

						// how much has it moved along that line??

						double p = 0.0;

						IwGU.LineClosestPoint(v1, v2, v3,
							out p);

						if (WorkingCommand.MagnitudeType == IwMagnitudeType.Other)
						{
							double pixConversion = m_avgEdgeLength / 100.0;
							p /= pixConversion;
						}

						LastTransform = gizmo.LocalPlacement;

						WorkingCommand.ExtensionDistance =
							new Distance(WorkingCommand.ExtensionDistance, p);

						SnapExtrudeGizmoToSelection();

						GeomObject.Invalidate(ValidationTypes.Cache | ValidationTypes.SelectionOnly |
							ValidationTypes.ClearSelection | ValidationTypes.Selection);
						GeomObject.Invalidate(ValidationTypes.Layout);

						Distance dist = WorkingCommand.ExtensionDistance;

						if (dist.InUniversal() > IwMath.EffectiveZeroSquareRoot)
						{
							Update();
						}

						GlobalFramework.UICallback.RefreshPropertyGrid();
					}
				}
				finally
				{
					TurnOffGizmoSnapInPropChange = false;
				}

				return (double)(WorkingCommand.ExtensionDistance.InUniversal());
			}
		}

		/// <summary>
		/// Binds the base editable mode to TopoEdgeBlendCmd with nothing of its own.
		/// </summary>
		public class VPGAEdgeBlendCmdMode :
			VPGACommandModeDistributor.VPGAEditableCommandCmdMode<TopoEdgeBlendCmd>
		{
		}

		/// <summary>
		/// Bridges two selected items with TopoBridgeCmd. A wheel sets NumberSegments, and two
		/// extrude gizmos, one at each end face, set StartWeight and EndWeight. The weight gizmos
		/// are shown only while there is more than one segment. The class can also resend the
		/// command with the reference-geometry and extended-bridge overrides applied.
		/// </summary>
		public class VPGABridgeCmdMode :
			VPGACommandModeDistributor.VPGAEditableCommandCmdMode<TopoBridgeCmd>
		{
			/// <summary>
			/// Copied into the command's extendedBridge field whenever the command is sent from
			/// this mode, and reset to false in EndMode so it does not carry into the next use of
			/// the mode.
			/// </summary>
			public bool ExtendedBridgeMode = false;

			private bool gizmosInit = false;

			private IwVector2d lastMouseMove;

			/// <summary>
			/// The line parameter the weight drag reached on its previous call. The weight
			/// callbacks never advance LastTransform, so their parameter is measured from the
			/// drag's start, and the difference from this value gives the step. MouseUp resets it
			/// to 0 when a weight gizmo was grabbed.
			/// </summary>
			public double lastLineParam = 0.0;

			private double lastX;

			private MouseWheelGizmo NumSegmentsGizmo
			{
				get; set;
			}

			private ExtrudeGizmo StartWeightGizmo
			{
				get; set;
			}

			private ExtrudeGizmo EndWeightGizmo
			{
				get; set;
			}

			public bool MouseButtonHeld
			{
				get; set;
			}

			private IwAxis2Placement LastTransform
			{
				get; set;
			}

			public IwVector2d MouseDownPt
			{
				get; private set;
			}

			public override bool HasGizmos()
			{
				return true;
			}

			public override void EndMode()
			{
				ExtendedBridgeMode = false;

				base.EndMode();
			}

			public override bool IsAnyGizmoSelected()
			{
				// Guarded by gizmosInit, which InitGizmos sets only after creating all three
				// gizmos, so a failed start with too small a selection reports nothing selected.
				if (gizmosInit)
				{
					if (NumSegmentsGizmo.wheelSelected ||
						StartWeightGizmo.zTransformSelected ||
						EndWeightGizmo.zTransformSelected)
					{
						return true;
					}
				}

				return false;
			}

			/// <summary>
			/// Needs at least two selected items; otherwise it marks a start error and creates
			/// nothing. The weight gizmos are unitless and start hidden when there is a single
			/// segment, and gizmosInit is set last.
			/// </summary>
			public override void InitGizmos()
			{
				if (SubDExec.CurrentSelection == null ||
					SubDExec.CurrentSelection.GetSelectionCount() < 2)
				{
					ErrorStartingMode = true;
					return;
				}

				NumSegmentsGizmo = new MouseWheelGizmo("ExtrudeSections", Global.OpenContext.GizmoObjContainer,
					GeomObject, 20, new MouseWheelGizmo.UpdatedCallback(UpdateWheelGizmo), false);

				StartWeightGizmo = new ExtrudeGizmo("StartWeight",
					Global.OpenContext.GizmoObjContainer,
					GeomObject,
					new ExtrudeGizmo.UpdateExtrudeGizmoCallback(UpdateStartWeightGizmo));

				EndWeightGizmo = new ExtrudeGizmo("EndWeight",
					Global.OpenContext.GizmoObjContainer,
					GeomObject,
					new ExtrudeGizmo.UpdateExtrudeGizmoCallback(UpdateEndWeightGizmo));

				StartWeightGizmo.GizmoUnits =
					UICallbackClass.UnitType.InNone;

				EndWeightGizmo.GizmoUnits =
					UICallbackClass.UnitType.InNone;

				if (WorkingCommand.NumberSegments == 1)
				{
					StartWeightGizmo.IsVisible = false;
					EndWeightGizmo.IsVisible = false;
				}

				SnapGizmoPlacements();

				gizmosInit = true;
			}

            /// <summary>
            /// Each gizmo is tested independently, so more than one value could be applied in one
            /// call. Segment counts are truncated and floored at one, and weights take the value as
            /// typed.
            /// </summary>
            public override void SetSelectedGizmoValue(double val)
            {
				if (NumSegmentsGizmo.wheelSelected)
				{
					WorkingCommand.NumberSegments = Math.Max(1, (int)val);
					NumSegmentsGizmo.SetValue(WorkingCommand.NumberSegments);
				}

				if (StartWeightGizmo.zTransformSelected)
				{
					WorkingCommand.StartWeight = val;
				}

				if (EndWeightGizmo.zTransformSelected)
				{
					WorkingCommand.EndWeight = val;
				}

				GeomObject.Invalidate(ValidationTypes.Cache | ValidationTypes.SelectionOnly |
					ValidationTypes.ClearSelection | ValidationTypes.Selection);
				Update();

				GlobalFramework.UICallback.RefreshPropertyGrid();
				SnapGizmoPlacements();
            }

			public override void MouseDown(object platformData)
			{

				IwMouseData mouseData = platformData as IwMouseData;

				Global.OpenContext.GizmoObjContainer.OnBegin(mouseData.X, mouseData.Y);

				MouseDownPt = new IwVector2d((double)mouseData.X, (double)mouseData.Y);

				lastX = (double)mouseData.X;
				lastMouseMove = new IwVector2d((double)mouseData.X, (double)mouseData.Y);

			}

			// we should now release anything dragged
			public override void MouseUp(object platformData)
			{
				// The weight gizmos' selection is read before OnEnd, and lastLineParam is reset
				// only when a weight gizmo was grabbed; releasing the wheel leaves it as it is.
				if (Global.PlatformSettings.CommandGizmoEnabled)
				{
					SnapGizmoPlacements();
				}

				// reset move param
				if (StartWeightGizmo != null &&
					EndWeightGizmo != null)
				{
					if (StartWeightGizmo.zTransformSelected ||
						EndWeightGizmo.zTransformSelected)
					{
						lastLineParam = 0.0;
					}
				}

				Global.OpenContext.GizmoObjContainer.OnEnd();
				MouseButtonHeld = false;

			}

			/// <summary>
			/// Expects IwPropertyChangedEventArgs. The base handler runs only when its
			/// UpdateCommand is true, while the wheel's EditValue is synced from NumberSegments in
			/// either case, provided the wheel exists.
			/// </summary>
			public override void OnCommandPropChange(object sender,
				System.ComponentModel.PropertyChangedEventArgs propChangeArg)
			{
				IwPropertyChangedEventArgs args = propChangeArg as IwPropertyChangedEventArgs;

				if (args.UpdateCommand == true)
				{
					base.OnCommandPropChange(sender, propChangeArg);
				}

				if (NumSegmentsGizmo != null)
				{
					NumSegmentsGizmo.EditValue = WorkingCommand.NumberSegments;
				}
			}

			public override void MouseMove(object platformData)
			{
				IwMouseData mouseData = platformData as IwMouseData;

				int x = mouseData.X;
				int y = mouseData.Y;

				double blendA = 1.0;

				blendA = 1.0 - IwMath.ComputeBlend(blendA, 2, 1, 1);

				Global.OpenContext.GizmoObjContainer.OnMove(x, y, blendA);

				lastMouseMove.Set((double)x, (double)y);

				if (!Global.PlatformSettings.CommandGizmoEnabled)
				{
					HideGizmos();
				}
				else
				{
					ShowGizmos();
				}
			}

			public override void Render(object platformData)
			{
				base.Render(platformData);
			}

			public override void HideGizmos()
			{
				if (NumSegmentsGizmo != null)
				{
					NumSegmentsGizmo.IsVisible = false;
				}

				if (StartWeightGizmo != null)
				{
					StartWeightGizmo.IsVisible = false;
				}

				if (EndWeightGizmo != null)
				{
					EndWeightGizmo.IsVisible = false;
				}
			}

			/// <summary>
			/// The weight gizmos come back only when NumberSegments is above 1, the same rule that
			/// InitGizmos and UpdateWheelGizmo apply.
			/// </summary>
			public override void ShowGizmos()
			{
				if (NumSegmentsGizmo != null &&
					!NumSegmentsGizmo.IsVisible)
				{
					NumSegmentsGizmo.IsVisible = true;
				}

				if (StartWeightGizmo != null &&
					!StartWeightGizmo.IsVisible &&
					WorkingCommand.NumberSegments > 1)
				{
					StartWeightGizmo.IsVisible = true;
				}

				if (EndWeightGizmo != null &&
					!EndWeightGizmo.IsVisible &&
					WorkingCommand.NumberSegments > 1)
				{
					EndWeightGizmo.IsVisible = true;
				}
			}

			/// <summary>
			/// Clears gizmosInit before disposing anything, so IsAnyGizmoSelected stops reading the
			/// gizmos at once; each gizmo is disposed and nulled only if it is present.
			/// </summary>
			public override void DeleteGizmos()
			{
				gizmosInit = false;

				if (NumSegmentsGizmo != null)
				{
					NumSegmentsGizmo.Dispose();
					NumSegmentsGizmo = null;
				}

				if (StartWeightGizmo != null)
				{
					StartWeightGizmo.Dispose();
					StartWeightGizmo = null;
				}

				if (EndWeightGizmo != null)
				{
					EndWeightGizmo.Dispose();
					EndWeightGizmo = null;
				}
			}

			/// <summary>
			/// The three snaps are independent, each computing its placement from the command's
			/// face centres and normals.
			/// </summary>
			public override void SnapGizmoPlacements()
			{
				SnapSectionNumGizmoToSelection();
				SnapStartWeightGizmoToSelection();
				SnapEndWeightGizmoToSelection();
			}

			/// <summary>
			/// Places the wheel midway between the two face centres, and returns early when both
			/// centres are zero. Its frame is built perpendicular to the line between the centres:
			/// that direction is crossed with UnitX, or with UnitY when the product is near zero.
			/// That happens when the centres differ only in X, such as (0,0,0) and (4,0,0), whose
			/// midpoint is (2,0,0).
			/// </summary>
			public void SnapSectionNumGizmoToSelection()
			{
                if (WorkingCommand.FaceCenter1 == IwVector3d.Zero &&
                    WorkingCommand.FaceCenter2 == IwVector3d.Zero)
                {
                    return;
                }

                if (SubDExec.CurrentSelection != null)
				{
                    IwVector3d faceCenterPt = (WorkingCommand.FaceCenter1 +
                        WorkingCommand.FaceCenter2);
                    faceCenterPt /= 2.0;

					IwVector3d xAxis = WorkingCommand.FaceCenter2 -
						WorkingCommand.FaceCenter1;

					xAxis.Unitize();

					IwVector3d x, y, z;

					xAxis.CrossProduct(IwVector3d.UnitX, out z);

					// n is the length of the direction crossed with UnitX. Below
					// EffectiveZeroSquareRoot the direction is parallel to X, so UnitY is used
					// instead and y is not built from a parallel pair.
					double n = z.Length();

					if (n > IwMath.EffectiveZeroSquareRoot)
					{
						xAxis.CrossProduct(IwVector3d.UnitX, out y);
					}
					else
					{
						xAxis.CrossProduct(IwVector3d.UnitY, out y);
					}

					y.Unitize();

					// x is y crossed with the bridge direction. Because y is already perpendicular
					// to that direction, the three form a perpendicular frame, which is then
					// carried into the node placement.
					y.CrossProduct(xAxis, out x);

					IwAxis2Placement Place =
						new IwAxis2Placement(faceCenterPt, x, y);

					NumSegmentsGizmo.LocalPlacement = 
						Place.TransformAxis2Placement(GeomObject.NodePlacement);

					NumSegmentsGizmo.OffsetAlongZAxisRelativeToGizmoSize = 0;
				}
			}

			/// <summary>
			/// Places the start-weight gizmo at the first face centre with Z along Normal1, falling
			/// back to UnitZ when the normal's squared length is below EffectiveZeroSquared. The
			/// perpendicular frame is built as for the wheel, crossing with UnitX, or with UnitY
			/// when Z is parallel to X.
			/// </summary>
			public void SnapStartWeightGizmoToSelection()
			{
                if (WorkingCommand.FaceCenter1 == IwVector3d.Zero &&
                    WorkingCommand.FaceCenter2 == IwVector3d.Zero)
                {
                    return;
                }

                if (SubDExec.CurrentSelection != null)
				{
					IwVector3d faceCenterPt = WorkingCommand.FaceCenter1;

					IwVector3d x, y, z;

					// get normal of first face
					z = WorkingCommand.Normal1;

					if (z.LengthSquared() < IwMath.EffectiveZeroSquared)
					{
						z = IwVector3d.UnitZ;
					}

					z.Unitize();

					IwVector3d xTemp;
					z.CrossProduct(IwVector3d.UnitX, out xTemp);

					double n = xTemp.Length();
					
					if (n > IwMath.EffectiveZeroSquareRoot)
					{
						z.CrossProduct(IwVector3d.UnitX, out y);
					}
					else
					{
						z.CrossProduct(IwVector3d.UnitY, out y);
					}

					y.Unitize();

					y.CrossProduct(z, out x);

					IwAxis2Placement plc =
						new IwAxis2Placement(faceCenterPt, x, y);

					StartWeightGizmo.LocalPlacement =
						plc.TransformAxis2Placement(GeomObject.NodePlacement);
				}
			}

			/// <summary>
			/// Mirrors the start gizmo at the second face centre, using the reversed second normal
			/// as its Z axis, with the same UnitZ fallback and frame construction.
			/// </summary>
			public void SnapEndWeightGizmoToSelection()
			{
                if (WorkingCommand.FaceCenter1 == IwVector3d.Zero &&
                    WorkingCommand.FaceCenter2 == IwVector3d.Zero)
                {
                    return;
                }

                if (SubDExec.CurrentSelection != null)
				{
					IwVector3d faceCenterPt = WorkingCommand.FaceCenter2;

					IwVector3d x, y, z;

					// get reversed normal of second face
					z = -WorkingCommand.Normal2;

					if (z.LengthSquared() < IwMath.EffectiveZeroSquared)
					{
						z = IwVector3d.UnitZ;
					}

					z.Unitize();

                    IwVector3d xTemp;
					z.CrossProduct(IwVector3d.UnitX, out xTemp);

					double n = xTemp.Length();

					if (n > IwMath.EffectiveZeroSquareRoot)
					{
						z.CrossProduct(IwVector3d.UnitX, out y);
					}
					else
					{
						z.CrossProduct(IwVector3d.UnitY, out y);
					}
					
					y.Unitize();

					y.CrossProduct(z, out x);

					IwAxis2Placement plc =
						new IwAxis2Placement(faceCenterPt, x, y);

					EndWeightGizmo.LocalPlacement =
						plc.TransformAxis2Placement(GeomObject.NodePlacement);
				}
			}

			/// <summary>
			/// Adds 25 × (p - lastLineParam) / r to StartWeight, where p is measured from the
			/// drag's starting placement and r is the gizmo radius. Example: with r = 2 and p
			/// moving from 0.2 to 0.4, the weight rises by 25 × 0.2 / 2 = 2.5. No limit is applied
			/// to the result.
			/// </summary>
			public double UpdateStartWeightGizmo(IwObjectInWorld node, ExtrudeGizmo gizmo)
			{
				if (SubDExec.CurrentSelection == null)
				{
					return IwMath.BigDouble;
				}

				if (!MouseButtonHeld)
				{
					LastTransform = gizmo.LocalPlacement;
					MouseButtonHeld = true;
				}
				else
				{

					IwVector3d v1 = LastTransform.Origin;
					IwVector3d v2 = LastTransform.ZAxis;
					IwVector3d v3 = gizmo.LocalPlacement.Origin;

					// how much has it moved along that line??

					double p = 0.0;

					IwGU.LineClosestPoint(v1, v2, v3,
						out p);

                    double r = gizmo.Radius;

					WorkingCommand.StartWeight += (25.0 * (p - lastLineParam) / r);

					lastLineParam = p;

					GeomObject.Invalidate(ValidationTypes.Cache | ValidationTypes.SelectionOnly |
						ValidationTypes.ClearSelection | ValidationTypes.Selection);
					GeomObject.Invalidate(ValidationTypes.Layout);
					Update();

					GlobalFramework.UICallback.RefreshPropertyGrid();
				}
				return WorkingCommand.StartWeight;
			}

			/// <summary>
			/// Same rule as for the start weight, applied to EndWeight; both callbacks share
			/// lastLineParam, which MouseUp resets after either weight gizmo is released.
			/// </summary>
			public double UpdateEndWeightGizmo(IwObjectInWorld node, ExtrudeGizmo gizmo)
			{
				if (SubDExec.CurrentSelection == null)
				{
					return IwMath.BigDouble;
				}

				if (!MouseButtonHeld)
				{
					LastTransform = gizmo.LocalPlacement;
					MouseButtonHeld = true;
				}
				else
				{
					IwVector3d v1 = LastTransform.Origin;
					IwVector3d v2 = LastTransform.ZAxis;
					IwVector3d v3 = gizmo.LocalPlacement.Origin;

					// how much has it moved along that line??

					double p = 0.0;

					IwGU.LineClosestPoint(v1, v2, v3,
						out p);

                    double r = gizmo.Radius;

					WorkingCommand.EndWeight += (25.0 * (p - lastLineParam) / r);

					lastLineParam = p;

					GeomObject.Invalidate(ValidationTypes.Cache | ValidationTypes.SelectionOnly |
						ValidationTypes.ClearSelection | ValidationTypes.Selection);
					GeomObject.Invalidate(ValidationTypes.Layout);
					Update();

					GlobalFramework.UICallback.RefreshPropertyGrid();
				}
				return WorkingCommand.EndWeight;
			}

			/// <summary>
			/// Returns after the first-call setup. Later calls clamp through NumSegmentsGizmo but
			/// read the count from gizmo; both refer to the same wheel, because only
			/// NumSegmentsGizmo is built with this callback. The weight gizmos' visibility is
			/// switched here directly: one segment hides them, and more than one shows them.
			/// </summary>
			public void UpdateWheelGizmo(IwObjectInWorld node, MouseWheelGizmo gizmo)
			{
				if (SubDExec.CurrentSelection == null)
				{
					return;
				}

				if (!MouseButtonHeld)
				{
					LastTransform = gizmo.LocalPlacement;
					MouseButtonHeld = true;
					return;
				}

				if (NumSegmentsGizmo.EditValue < 1)
				{
					NumSegmentsGizmo.EditValue = 1;
				}

				// number of sections
				int segs = Math.Max(1, (int)(gizmo.EditValue));

				WorkingCommand.NumberSegments = segs;

				if (WorkingCommand.NumberSegments == 1)
				{
					StartWeightGizmo.IsVisible = false;
					EndWeightGizmo.IsVisible = false;
				}
				else
				{
					StartWeightGizmo.IsVisible = true;
					EndWeightGizmo.IsVisible = true;
				}

				GeomObject.Invalidate(ValidationTypes.Cache | ValidationTypes.SelectionOnly |
					ValidationTypes.ClearSelection | ValidationTypes.Selection);
				GeomObject.Invalidate(ValidationTypes.Layout);
				Update();

				GlobalFramework.UICallback.RefreshPropertyGrid();
			}

			/// <summary>
			/// Undoes the last modal stack change and sends the current command again, forcing two
			/// segments when the object has reference geometry and copying ExtendedBridgeMode, then
			/// repaints the main window.
			/// </summary>
			public void SendCurrentCommand()
			{
				// undo last
				SubDExec.Undo(CommandStack.StackChangeType.Modal);

				// don't allow any seg for this in ref mode
				if (GeomObject.ReferenceGeometry != null)
				{
					WorkingCommand.NumberSegments = 2;
				}

				// EXTENDED MODE
				WorkingCommand.extendedBridge = ExtendedBridgeMode;

				WorkingCommand.Send();
				GlobalFramework.UICallback.RepaintMainWindow();
			}

			/// <summary>
			/// Undoes the working command's own effect through PublicUndoInternal, then builds and
			/// sends a fresh command.
			/// </summary>
			public void SendCommand()
			{
				WorkingCommand.PublicUndoInternal();

				SendNewCommand();
			}

			/// <summary>
			/// Replaces WorkingCommand with a new command from CreateCommand, applies the same two
			/// overrides as SendCurrentCommand, and returns whatever Send reports. Unlike
			/// SendCurrentCommand, it sets extendedBridge only when the flag is on and otherwise
			/// leaves the new command's default.
			/// </summary>
			protected override GeomOperationTypes SendNewCommand()
			{
				WorkingCommand = CreateCommand();

				// don't allow any seg for this in ref mode
				if (GeomObject.ReferenceGeometry != null)
				{
					WorkingCommand.NumberSegments = 2;
				}

				// EXTENDED MODE
				if (ExtendedBridgeMode)
				{
					TopoBridgeCmd bridge = WorkingCommand as TopoBridgeCmd;
					bridge.extendedBridge = true;
				}

				GeomOperationTypes ret = WorkingCommand.Send();
				GlobalFramework.UICallback.RepaintMainWindow();
				return ret;
			}

			public override void BeginMode(AbstractCommand workingCommand)
			{
				base.BeginMode(workingCommand);
			}
		}

		/// <summary>
		/// Drives a FaceInsetCmd with a scale gizmo for InsetDistance and a wheel for
		/// NumberSections. There is no gizmosInit flag: ShowGizmos and DeleteGizmos test each gizmo
		/// for null, while HideGizmos and OnCommandPropChange use the gizmos directly and need
		/// InitGizmos to have created them.
		/// </summary>
		public class VPGAFaceInsetCmdMode :
			VPGACommandModeDistributor.VPGAEditableCommandCmdMode<FaceInsetCmd>
		{
			private ScaleGizmo ScaleGizmo
			{
				get; set;
			}

			private MouseWheelGizmo SectionNumberGizmo
			{
				get; set;
			}

			public bool MouseButtonHeld
			{
				get; set;
			}

			private IwAxis2Placement LastTransform
			{
				get; set;
			}

			public override void DeleteGizmos()
			{
				if (ScaleGizmo != null)
				{
					this.ScaleGizmo.Dispose();
					this.ScaleGizmo = null;
				}

				if (SectionNumberGizmo != null)
				{
					SectionNumberGizmo.Dispose();
					SectionNumberGizmo = null;
				}
			}

			public override bool HasGizmos()
			{
				return true;
			}

			public override void HideGizmos()
			{
				this.ScaleGizmo.IsVisible = false;
				SectionNumberGizmo.IsVisible = false;
			}

			public override void ShowGizmos()
			{
				if (ScaleGizmo != null &&
					!ScaleGizmo.IsVisible)
				{
					ScaleGizmo.IsVisible = true;
				}

				if (SectionNumberGizmo != null &&
					!SectionNumberGizmo.IsVisible)
				{
					SectionNumberGizmo.IsVisible = true;
				}
			}


			/// <summary>
			/// Marks a start error with no selection. The scale gizmo starts at half the selection
			/// box diagonal, and SnapScaleGizmoPlacementToSelection sets it to the same measure
			/// again on every snap.
			/// </summary>
			public override void InitGizmos()
			{
				if (SubDExec.CurrentSelection == null)
				{
					ErrorStartingMode = true;
					return;
				}

				IwExtent3d ext = SubDExec.CurrentSelection.GetSelectionBoundingBox();
				double diag = ext.GetSize().Length() / 2;


				ScaleGizmo = new ScaleGizmo("InsetScale",
					Global.OpenContext.GizmoObjContainer,
					GeomObject,
					new ScaleGizmo.UpdateScaleGizmoCallback(UpdateInsetGizmo));

				ScaleGizmo.Radius = diag;

                SectionNumberGizmo = new MouseWheelGizmo("ExtrudeSections", Global.OpenContext.GizmoObjContainer,
                    GeomObject, 20, new MouseWheelGizmo.UpdatedCallback(UpdateWheelGizmo), false);

				SnapGizmoPlacements();
			}

			/// <summary>
			/// Both snaps read the selection transform themselves, so unlike the bevel and extrude
			/// modes, their order does not matter.
			/// </summary>
			public override void SnapGizmoPlacements()
			{
				SnapSectionNumGizmoToSelection();
				SnapScaleGizmoPlacementToSelection();
			}

            /// <summary>
            /// Only starts the container's interaction; this mode does not record the press
            /// position.
            /// </summary>
            public override void MouseDown(object platformData)
            {
				IwMouseData mouseData = platformData as IwMouseData;

				Global.OpenContext.GizmoObjContainer.OnBegin(mouseData.X, mouseData.Y);
            }

			/// <summary>
			/// Syncs the wheel from NumberSections after the base handler; this handler does not
			/// re-snap the gizmos.
			/// </summary>
			public override void OnCommandPropChange(object sender,
				System.ComponentModel.PropertyChangedEventArgs propChangeArg)
			{
				base.OnCommandPropChange(sender, propChangeArg);

				FaceInsetCmd inset = (FaceInsetCmd)this.WorkingCommand;
				SectionNumberGizmo.EditValue =inset.NumberSections;
			}

            // we should now release anything dragged
            public override void MouseUp(object platformData)
            {
                // Clearing MouseButtonHeld here is what lets the next drag's first callback act as
                // setup.
                if (Global.PlatformSettings.CommandGizmoEnabled)
                {
                    SnapGizmoPlacements();
                }
                Global.OpenContext.GizmoObjContainer.OnEnd();
                MouseButtonHeld = false;

            }

            public override void MouseMove(object platformData)
            {
				IwMouseData mouseData = platformData as IwMouseData;

				int x = mouseData.X;
				int y = mouseData.Y;

				double blendA = 1.0;

				blendA = 1.0 - IwMath.ComputeBlend(blendA, 2, 1, 1);

				Global.OpenContext.GizmoObjContainer.OnMove(x, y, blendA);

				if (!Global.PlatformSettings.CommandGizmoEnabled)
				{
					HideGizmos();
				}
				else
				{
					ShowGizmos();
				}
            }

			public void SnapSectionNumGizmoToSelection()
			{
				if (SubDExec.CurrentSelection != null)
				{
                    int faceCount = 0;
                    IwVector3d v;

                    IwAxis2Placement plc = SubDExec.CurrentSelection.GetSelectionTransform(out faceCount, out v);

					SectionNumberGizmo.LocalPlacement =
						plc.TransformAxis2Placement(GeomObject.NodePlacement);
					SectionNumberGizmo.OffsetAlongZAxisRelativeToGizmoSize = 1;
				}
			}

			public void SnapScaleGizmoPlacementToSelection()
			{
				if (SubDExec.CurrentSelection != null)
				{
                    int faceCount;
                    IwVector3d pickNormal;

                    IwAxis2Placement plc = SubDExec.CurrentSelection.GetSelectionTransform(out faceCount, out pickNormal);

					ScaleGizmo.LocalPlacement =
                        plc.TransformAxis2Placement(GeomObject.NodePlacement);

					IwExtent3d ext = SubDExec.CurrentSelection.GetSelectionBoundingBox();
					double diag = ext.GetSize().Length() / 2;

					ScaleGizmo.Radius = diag;
				}
			}

			/// <summary>
			/// Same wheel rule as in the other modes: the first call of a drag returns after setup,
			/// and later calls floor EditValue at one and store its truncation in NumberSections.
			/// </summary>
			public void UpdateWheelGizmo(IwObjectInWorld node, MouseWheelGizmo gizmo)
			{
				if (SubDExec.CurrentSelection == null)
				{
					return;
				}

				if (!MouseButtonHeld)
				{
					LastTransform = gizmo.LocalPlacement;
					MouseButtonHeld = true;
					return;
				}
				
				if (gizmo.EditValue < 1)
				{
					gizmo.EditValue = 1;
				}

                // number of sections
                int sections = Math.Max(1, (int)(gizmo.EditValue));

				FaceInsetCmd inset = (FaceInsetCmd)this.WorkingCommand;
				inset.NumberSections = sections;

				GeomObject.Invalidate(ValidationTypes.Cache | ValidationTypes.SelectionOnly |
					ValidationTypes.ClearSelection | ValidationTypes.Selection);
				GeomObject.Invalidate(ValidationTypes.Layout);
				Update();

				GlobalFramework.UICallback.RefreshPropertyGrid();

			}

			/// <summary>
			/// Adds the scale gizmo's radius change to InsetDistance, keeping the distance's unit.
			/// The first call of a drag only sets MouseButtonHeld and does not store LastTransform.
			/// No limit is applied to the result, and the returned value is in the distance's own
			/// units.
			/// </summary>
			public double UpdateInsetGizmo(IwObjectInWorld node, ScaleGizmo gizmo)
			{
				if (SubDExec.CurrentSelection == null)
				{
					return 0;
				}

				if (!MouseButtonHeld)
				{
					MouseButtonHeld = true;
				}
				else
				{
					double del = gizmo.RadiusDiff;

					// With MagnitudeType Other, the change is rescaled by the average length of
					// the edges around the selection, recomputed on each call. Example: edges
					// averaging 1.0 with ScaleFactor 2 give pixConversion 1.0 / 25 / 2 = 0.02, so
					// a radius change of 0.01 adds 0.5.
					if (WorkingCommand.MagnitudeType == IwMagnitudeType.Other)
					{
						// convert delta here
						// first get avg length of edges around selection

						IwTArray<IwPolyEdge> edges = SubDExec.CurrentSelection.GetEdgesSurroundingSelection();
						double avgEdgeLength = 0.0;

						for (int i = 0; i < edges.GetSize(); i++)
						{
							avgEdgeLength += edges[i].Length();
						}

						double avg = avgEdgeLength / edges.GetSize();

						double pixConversion = avg / 25 / this.WorkingCommand.ScaleFactor;

						del /= pixConversion;
					}



					Distance d = WorkingCommand.InsetDistance;

					WorkingCommand.InsetDistance = new Distance(d.Unit, d.DistanceInUnits + del);

					GeomObject.Invalidate(ValidationTypes.Cache | ValidationTypes.SelectionOnly |
						ValidationTypes.ClearSelection | ValidationTypes.Selection);
					GeomObject.Invalidate(ValidationTypes.Layout);
					Update();

					GlobalFramework.UICallback.RefreshPropertyGrid();
				}

				return WorkingCommand.InsetDistance.DistanceInUnits;
			}
		}

		/// <summary>
		/// Edits an OverrideTangencyCmd with a scale gizmo for TangencyStrength and a rotation
		/// gizmo for RotationAngle. Both are placed on the selection transform and sized to a fixed
		/// on-screen size.
		/// </summary>
		public class VPGAOverrideTangencyCmdMode :
			VPGACommandModeDistributor.VPGAEditableCommandCmdMode<OverrideTangencyCmd>
		{
            private IwVector2d lastMouseMove;

            private ScaleGizmo ScaleGizmo
            {
                get; set;
            }

            private RotationGizmo RotationGizmo
            {
                get; set;
            }

            public IwVector2d MouseDownPt { get; private set; }

			private IwAxis2Placement LastTransform
			{
				get; set;
			}

			public bool MouseButtonHeld
			{
				get; set;
			}
			private double lastX;
            private IwVector3d lastRotPoint;

			private double m_avgEdgeLength = 0;

			/// <summary>
			/// Requires both gizmos to exist, because they are read without null tests.
			/// </summary>
			public override bool IsAnyGizmoSelected()
			{
				if (ScaleGizmo.zScaleSelected || RotationGizmo.zRotateSelected)
				{
					return true;
				}

				return false;
			}

			public override void BeginMode(AbstractCommand workingCommand)
			{
				m_avgEdgeLength = ComputeAvgLengthOfEdgesSurroundingSelection();

				base.BeginMode(workingCommand);
			}

            /// <summary>
            /// Rotation takes precedence over scale when both report a selection. The angle is
            /// read, changed and assigned back, so the command's RotationAngle setter receives the
            /// new value.
            /// </summary>
            public override void SetSelectedGizmoValue(double val)
            {
				if (RotationGizmo.zRotateSelected)
				{
					Angle a = WorkingCommand.RotationAngle;
					a.AngleInUnits = val;
					WorkingCommand.RotationAngle = a;
				}
				else if (this.ScaleGizmo.zScaleSelected)
				{
					WorkingCommand.TangencyStrength = val;
				}

				GeomObject.Invalidate(ValidationTypes.Cache | ValidationTypes.SelectionOnly |
					ValidationTypes.ClearSelection | ValidationTypes.Selection);
				Update();

				GlobalFramework.UICallback.RefreshPropertyGrid();
            }

            public override void Render(object platformData)
            {
                base.Render(platformData);
            }

            public override void HideGizmos()
            {
				if (ScaleGizmo != null)
				{
					this.ScaleGizmo.IsVisible = false;
				}

				if (RotationGizmo != null)
				{
					this.RotationGizmo.IsVisible = false;
				}
            }

            public override void ShowGizmos()
            {
				if (ScaleGizmo != null &&
					!this.ScaleGizmo.IsVisible)
				{
					this.ScaleGizmo.IsVisible = true;
				}


				if (RotationGizmo != null &&
					!this.RotationGizmo.IsVisible)
				{
					this.RotationGizmo.IsVisible = true;
				}
            }

            public override void DeleteGizmos()
            {
				if (ScaleGizmo != null)
				{
					this.ScaleGizmo.Dispose();
					this.ScaleGizmo = null;
				}

				if (RotationGizmo != null)
				{
					this.RotationGizmo.Dispose();
					this.RotationGizmo = null;
				}
            }

			/// <summary>
			/// Re-snaps after the base handler unless a scale drag is running; rotation drags do
			/// not set TurnOffGizmoSnapInPropChange, so a change they raise may re-snap the gizmos.
			/// </summary>
			public override void OnCommandPropChange(object sender,
				System.ComponentModel.PropertyChangedEventArgs propChangeArg)
			{
				base.OnCommandPropChange(sender, propChangeArg);

				if (!TurnOffGizmoSnapInPropChange)
				{
					SnapGizmoPlacements();
				}
			}

			public double RecomputeGizmoRadius()
			{
				IwExtent3d ext = SubDExec.CurrentSelection.GetSelectionBoundingBox();
				double onePixelSize = Global.ActiveViewport.GetOnePixelSizeInWorldSpace(
					ext.Evaluate(.5, .5, .5));

				double gizmoSize = 2 * Global.PlatformSettings.GizmoSize * onePixelSize;

				return gizmoSize;
			}

            public override bool HasGizmos()
            {
                return true;
            }

            /// <summary>
            /// Marks a start error with no selection. Only the scale gizmo gets its radius here;
            /// the rotation gizmo is sized by SnapRotationGizmoPlacementToSelection, which
            /// SnapGizmoPlacements calls next.
            /// </summary>
            public override void InitGizmos()
            {
				if (SubDExec.CurrentSelection == null)
				{
					ErrorStartingMode = true;
					return;
				}

				double gizmoSize = RecomputeGizmoRadius();

                this.ScaleGizmo = new ScaleGizmo("ExtrudeScale",
                    Global.OpenContext.GizmoObjContainer,
                    GeomObject,
                    new ScaleGizmo.UpdateScaleGizmoCallback(UpdateScaleGizmo));

                this.ScaleGizmo.Radius = gizmoSize;

                this.RotationGizmo = new RotationGizmo("ExtrudeRotate",
                    Global.OpenContext.GizmoObjContainer,
                    GeomObject,
                    new RotationGizmo.UpdateRotationGizmoCallback(UpdateRotationGizmo));

				SnapGizmoPlacements();
            }

			public override void SnapGizmoPlacements()
			{
				SnapScaleGizmoPlacementToSelection();
				SnapRotationGizmoPlacementToSelection();
			}

            public override void MouseDown(object platformData)
            {
				IwMouseData mouseData = platformData as IwMouseData;

				Global.OpenContext.GizmoObjContainer.OnBegin(mouseData.X, mouseData.Y);

				MouseDownPt = new IwVector2d((double)mouseData.X, (double)mouseData.Y);

                lastX = (double)mouseData.X;
				lastMouseMove = new IwVector2d((double)mouseData.X, (double)mouseData.Y);

            }

            // we should now release anything dragged
            public override void MouseUp(object platformData)
            {

                if (Global.PlatformSettings.CommandGizmoEnabled)
                {
                    SnapGizmoPlacements();
                }


				Global.OpenContext.GizmoObjContainer.OnEnd();
				MouseButtonHeld = false;

            }

            public override void MouseMove(object platformData)
            {
				IwMouseData mouseData = platformData as IwMouseData;

				int x = mouseData.X;
				int y = mouseData.Y;

				double blendA = 1.0;

				blendA = 1.0 - IwMath.ComputeBlend(blendA, 2, 1, 1);

				Global.OpenContext.GizmoObjContainer.OnMove(x, y, blendA);

				lastMouseMove.Set((double) x, (double) y);

				if (!Global.PlatformSettings.CommandGizmoEnabled)
				{
					HideGizmos();
				}
				else
				{
					ShowGizmos();
				}
            }

			public void SnapScaleGizmoPlacementToSelection()
			{
				if (SubDExec.CurrentSelection != null)
				{
					IwVector3d pickNormal;
					int faceCount = 0;

					IwAxis2Placement plc = SubDExec.CurrentSelection.GetSelectionTransform(out faceCount, out pickNormal);

					ScaleGizmo.LocalPlacement = 
						plc.TransformAxis2Placement(GeomObject.NodePlacement);

					double gizmoSize = RecomputeGizmoRadius();

					ScaleGizmo.Radius = gizmoSize;
				}
			}

			public void SnapRotationGizmoPlacementToSelection()
			{
				if (SubDExec.CurrentSelection != null)
				{
					IwVector3d pickNormal;
					int faceCount = 0;

					IwAxis2Placement plc = SubDExec.CurrentSelection.GetSelectionTransform(out faceCount, out pickNormal);

					this.RotationGizmo.LocalPlacement = 
						plc.TransformAxis2Placement(GeomObject.NodePlacement);

					this.RotationGizmo.Radius = RecomputeGizmoRadius();
				}
			}

			/// <summary>
			/// Turns pointer motion around the gizmo's axis into RotationAngle. On the first call,
			/// the pointer ray is intersected with the plane through the gizmo origin normal to its
			/// Z axis, and that point is kept as lastRotPoint. Each later call finds the new point,
			/// measures the counter-clockwise angle about Z from the old spoke to the new one,
			/// rotates the gizmo by it and adds it to the angle.
			/// </summary>
			public double UpdateRotationGizmo(IwObjectInWorld node, RotationGizmo gizmo)
			{
				if (SubDExec.CurrentSelection == null)
				{
					return 0;
				}

				if (!MouseButtonHeld)
				{
					LastTransform = gizmo.LocalPlacement;
					MouseButtonHeld = true;

					// project this pt to plane
					IwAxis2Placement plc = gizmo.LocalPlacement;
					IwVector3d v1 = plc.GetOrigin();

					IwVector3d v2, v3;
					Global.ActiveViewport.CreateWorldSpaceRay64(gizmo.CurrentX,
						gizmo.CurrentY, out  v2, out v3);

					double p = 0.0;
					bool presult;

					if (!IwGU.LinePlaneIntersect(v2, v3, v1,
						plc.GetZAxis(), out p, out presult))
					{
						IwAssert.Fails();
					}

					// CreateWorldSpaceRay64 gives a ray origin and direction, so v2 + p·v3 is the
					// point where the ray meets the gizmo plane.
					IwVector3d pt = v2 + (p * v3);
					lastRotPoint = pt;
				}
				else
				{
					IwAxis2Placement plc = gizmo.LocalPlacement;
					IwVector3d v1 = gizmo.LocalPlacement.GetOrigin();

					IwVector3d v2, v3;
					Global.ActiveViewport.CreateWorldSpaceRay64(gizmo.CurrentX,
						gizmo.CurrentY, out  v2, out v3);

					double p = 0.0;
					bool presult;

					if (!IwGU.LinePlaneIntersect(v2, v3, v1,
						plc.GetZAxis(), out p, out presult))
					{
						IwAssert.Fails();
					}

					IwVector3d pt = v2 + (p * v3);
					IwVector3d v4 = v1 - pt;
					IwVector3d v5 = v1 - lastRotPoint;

					// Example: with Z up, a previous point one unit along +X from the origin and a
					// new point one unit along +Y give spokes (-1,0,0) and (0,-1,0), and a
					// counter-clockwise angle of 90 degrees.
					double del = plc.ZAxis.CCWAngleBetweenInDegrees(v5, v4);

					// rotate about the normal
					plc.RotateAboutAxisAtPointDegrees(del, v1, plc.ZAxis);

					// Writing the rotated placement back keeps the gizmo turning with the pointer
					// between calls.
					gizmo.LocalPlacement = plc;

					Angle a = WorkingCommand.RotationAngle;
					a.AngleInUnits += del;
					WorkingCommand.RotationAngle = a;

					// Each step is measured from the previous point, so the total angle of a drag
					// is the sum of its steps.
					lastRotPoint = pt;

					GeomObject.Invalidate(ValidationTypes.Cache | ValidationTypes.SelectionOnly |
						ValidationTypes.ClearSelection | ValidationTypes.Selection);
					GeomObject.Invalidate(ValidationTypes.Layout);
					Update();

					GlobalFramework.UICallback.RefreshPropertyGrid();
				}
				return WorkingCommand.RotationAngle.InDegrees();
			}

			/// <summary>
			/// Scales TangencyStrength by the ratio of the previous radius to the new one, so
			/// enlarging the gizmo lowers the strength: a strength of 1.0 with the radius going
			/// from 2 to 2.5 becomes 1.0 × 2 / 2.5 = 0.8. Because the update is multiplicative, a
			/// strength of 0 stays 0.
			/// </summary>
			public double UpdateScaleGizmo(IwObjectInWorld node, ScaleGizmo gizmo)
			{
				try
				{
					TurnOffGizmoSnapInPropChange = true;

					if (SubDExec.CurrentSelection == null)
					{
						return 0;
					}

					if (!MouseButtonHeld)
					{
						LastTransform = gizmo.LocalPlacement;
						MouseButtonHeld = true;
					}
					else
					{
						double del = gizmo.RadiusDiff;

						{
							double previousRadius = gizmo.Radius - del;

							WorkingCommand.TangencyStrength = 
								(WorkingCommand.TangencyStrength * previousRadius) / gizmo.Radius;
						}

						GeomObject.Invalidate(ValidationTypes.Cache | ValidationTypes.SelectionOnly |
							ValidationTypes.ClearSelection | ValidationTypes.Selection);
						GeomObject.Invalidate(ValidationTypes.Layout);
						Update();

						GlobalFramework.UICallback.RefreshPropertyGrid();
					}
				}
				finally
				{
					TurnOffGizmoSnapInPropChange = false;
				}
				return WorkingCommand.TangencyStrength;
			}

            private double GetDistanceBetween(IwVector3d ptOne, IwVector3d ptTwo)
            {
                double deltaX = ptOne.x - ptTwo.x;
                double deltaY = ptOne.y - ptTwo.y;
                double deltaZ = ptOne.z - ptTwo.z;
                IwVector3d directionVector = new IwVector3d(deltaX, deltaY, deltaZ);
                return directionVector.Length();
            }



		}

		/// <summary>
		/// Drives a FaceExtrudeCmd with four gizmos: extrude for ExtrudeDistance, scale for
		/// ScaleFactor, rotation for RotationAngle and a wheel for NumberSections. The drag
		/// callbacks follow the same patterns as the bevel and tangency modes, with the average
		/// edge length used to rescale extrude steps.
		/// </summary>
		public class VPGAFaceExtrudeCmdMode :
			VPGACommandModeDistributor.VPGAEditableCommandCmdMode<FaceExtrudeCmd>
		{
            private IwVector2d lastMouseMove;

			private double lastX;

            private IwVector3d lastRotPoint;

			private double m_avgEdgeLength = 0;

			private MouseWheelGizmo SectionNumberGizmo
			{
				get; set;
			}

			private ExtrudeGizmo ExtrudeDistanceGizmo
			{
				get; set;
			}

			private ScaleGizmo ScaleGizmo
			{
				get; set;
			}

			private RotationGizmo RotationGizmo
			{
				get; set;
			}

            public IwVector2d MouseDownPt { get; private set; }

			private IwAxis2Placement LastTransform
			{
				get; set;
			}

			public bool MouseButtonHeld
			{
				get; set;
			}

			/// <summary>
			/// Reads all four gizmos without null tests, so it is valid only once InitGizmos has
			/// built them.
			/// </summary>
			public override bool IsAnyGizmoSelected()
			{
                if (this.ScaleGizmo.zScaleSelected || this.RotationGizmo.zRotateSelected ||
                    ExtrudeDistanceGizmo.zTransformSelected ||
                    SectionNumberGizmo.wheelSelected)
                {
                    return true;
                }

				return false;
			}

			public override void BeginMode(AbstractCommand workingCommand)
			{
				m_avgEdgeLength = ComputeAvgLengthOfEdgesSurroundingSelection();

				base.BeginMode(workingCommand);
			}

            /// <summary>
            /// Only the first grabbed gizmo, in the order extrude, rotation, scale, wheel, receives
            /// the value.
            /// </summary>
            public override void SetSelectedGizmoValue(double val)
            {
				if (ExtrudeDistanceGizmo.zTransformSelected)
				{
					FaceExtrudeCmd extrude = (FaceExtrudeCmd)WorkingCommand;
					extrude.ExtrudeDistance = new Distance(val);
				}
				else if (RotationGizmo.zRotateSelected)
				{
					FaceExtrudeCmd extrude = (FaceExtrudeCmd)WorkingCommand;
					Angle a = extrude.RotationAngle;
					a.AngleInUnits = val;
					extrude.RotationAngle = a;
				}
				else if (this.ScaleGizmo.zScaleSelected)
				{
					FaceExtrudeCmd extrude = (FaceExtrudeCmd)WorkingCommand;
					extrude.ScaleFactor = val;
				}
				else if (SectionNumberGizmo.wheelSelected)
				{
					FaceExtrudeCmd extrude = (FaceExtrudeCmd)WorkingCommand;
					extrude.NumberSections = Math.Max(1, (int)val);
					SectionNumberGizmo.SetValue(extrude.NumberSections);
				}

				GeomObject.Invalidate(ValidationTypes.Cache | ValidationTypes.SelectionOnly |
					ValidationTypes.ClearSelection | ValidationTypes.Selection);
				Update();

				GlobalFramework.UICallback.RefreshPropertyGrid();
            }

            public override void Render(object platformData)
            {
                base.Render(platformData);
            }

            public override void HideGizmos()
            {
                if (ExtrudeDistanceGizmo != null)
                {
                    ExtrudeDistanceGizmo.IsVisible = false;
                }

				if (this.ScaleGizmo != null)
				{
					this.ScaleGizmo.IsVisible = false;
				}

				if (this.RotationGizmo != null)
				{
					this.RotationGizmo.IsVisible = false;
				}

				if (SectionNumberGizmo != null)
				{
					SectionNumberGizmo.IsVisible = false;
				}
            }

            public override void ShowGizmos()
            {
                if (ExtrudeDistanceGizmo != null &&
                    !ExtrudeDistanceGizmo.IsVisible)
                {
                    ExtrudeDistanceGizmo.IsVisible = true;
                }

				if (this.ScaleGizmo != null &&
					!this.ScaleGizmo.IsVisible)
				{
					this.ScaleGizmo.IsVisible = true;
				}


				if (this.RotationGizmo != null &&
					!this.RotationGizmo.IsVisible)
				{
					this.RotationGizmo.IsVisible = true;
				}

				if (SectionNumberGizmo != null &&
					!SectionNumberGizmo.IsVisible)
				{
					SectionNumberGizmo.IsVisible = true;
				}
            }

            public override void DeleteGizmos()
            {
                if (ExtrudeDistanceGizmo != null)
                {
                    ExtrudeDistanceGizmo.Dispose();
                    ExtrudeDistanceGizmo = null;
                }

				if (this.ScaleGizmo != null)
				{
					this.ScaleGizmo.Dispose();
					this.ScaleGizmo = null;
				}

				if (this.RotationGizmo != null)
				{
					this.RotationGizmo.Dispose();
					this.RotationGizmo = null;
				}

				if (SectionNumberGizmo != null)
				{
					SectionNumberGizmo.Dispose();
					SectionNumberGizmo = null;
				}
            }

			/// <summary>
			/// Keeps the wheel in step with NumberSections and re-snaps all four gizmos, unless a
			/// scale or extrude drag has set TurnOffGizmoSnapInPropChange.
			/// </summary>
			public override void OnCommandPropChange(object sender,
				System.ComponentModel.PropertyChangedEventArgs propChangeArg)
			{
				base.OnCommandPropChange(sender, propChangeArg);

				FaceExtrudeCmd extrude = (FaceExtrudeCmd)WorkingCommand;
				SectionNumberGizmo.EditValue = extrude.NumberSections;

				if (!TurnOffGizmoSnapInPropChange)
				{
					SnapGizmoPlacements();
				}
			}

			public double RecomputeGizmoRadius()
			{
				IwExtent3d ext = SubDExec.CurrentSelection.GetSelectionBoundingBox();
				double onePixelSize = Global.ActiveViewport.GetOnePixelSizeInWorldSpace(
					ext.Evaluate(.5, .5, .5));

				double gizmoSize = 2 * Global.PlatformSettings.GizmoSize * onePixelSize;

				return gizmoSize;
			}

            public override bool HasGizmos()
            {
                return true;
            }

            /// <summary>
            /// Marks a start error with no selection. The screen-based radius is applied to the
            /// scale gizmo here, and to the rotation gizmo when SnapGizmoPlacements runs at the
            /// end.
            /// </summary>
            public override void InitGizmos()
            {
				if (SubDExec.CurrentSelection == null)
				{
					ErrorStartingMode = true;
					return;
				}

				double gizmoSize = RecomputeGizmoRadius();

                ExtrudeDistanceGizmo = new ExtrudeGizmo("ExtrudeMove",
                    Global.OpenContext.GizmoObjContainer,
                    GeomObject,
                    new ExtrudeGizmo.UpdateExtrudeGizmoCallback(UpdateExtrudeGizmo));

                this.ScaleGizmo = new ScaleGizmo("ExtrudeScale",
                    Global.OpenContext.GizmoObjContainer,
                    GeomObject,
                    new ScaleGizmo.UpdateScaleGizmoCallback(UpdateScaleGizmo));
				this.ScaleGizmo.Radius = gizmoSize;

                this.RotationGizmo = new RotationGizmo("ExtrudeRotate",
                    Global.OpenContext.GizmoObjContainer,
                    GeomObject,
                    new RotationGizmo.UpdateRotationGizmoCallback(UpdateRotationGizmo));

                SectionNumberGizmo = new MouseWheelGizmo("ExtrudeSections", Global.OpenContext.GizmoObjContainer,
                    GeomObject, 20, new MouseWheelGizmo.UpdatedCallback(UpdateWheelGizmo), false);
                
                SnapGizmoPlacements();
            }

			/// <summary>
			/// The extrude snap goes first because the section wheel copies the extrude gizmo's
			/// placement; the scale and rotation snaps read the selection themselves.
			/// </summary>
			public override void SnapGizmoPlacements()
			{
				SnapGizmoPlacementToSelection();
				SnapSectionNumGizmoToSelection();
				SnapScaleGizmoPlacementToSelection();
				SnapRotationGizmoPlacementToSelection();
			}

            public override void MouseDown(object platformData)
            {
				IwMouseData mouseData = platformData as IwMouseData;

				Global.OpenContext.GizmoObjContainer.OnBegin(mouseData.X, mouseData.Y);

				MouseDownPt = new IwVector2d((double)mouseData.X, (double)mouseData.Y);

                lastX = (double)mouseData.X;
				lastMouseMove = new IwVector2d((double)mouseData.X, (double)mouseData.Y);

            }

            // we should now release anything dragged
            public override void MouseUp(object platformData)
            {

                if (Global.PlatformSettings.CommandGizmoEnabled)
                {
                    SnapGizmoPlacements();
                }


				Global.OpenContext.GizmoObjContainer.OnEnd();
				MouseButtonHeld = false;

            }

            public override void MouseMove(object platformData)
            {
				IwMouseData mouseData = platformData as IwMouseData;

				int x = mouseData.X;
				int y = mouseData.Y;

				double blendA = 1.0;

				blendA = 1.0 - IwMath.ComputeBlend(blendA, 2, 1, 1);

				Global.OpenContext.GizmoObjContainer.OnMove(x, y, blendA);

				lastMouseMove.Set((double) x, (double) y);

				if (!Global.PlatformSettings.CommandGizmoEnabled)
				{
					HideGizmos();
				}
				else
				{
					ShowGizmos();
				}
            }

			/// <summary>
			/// Unlike the bevel version, this leaves the extrude gizmo's radius unchanged.
			/// </summary>
			public void SnapGizmoPlacementToSelection()
			{
				if (SubDExec.CurrentSelection != null)
				{
                    IwVector3d pickNormal;
                    int faceCount = 0;

					IwAxis2Placement plc = SubDExec.CurrentSelection.GetSelectionTransform(out faceCount, out pickNormal);

					ExtrudeDistanceGizmo.LocalPlacement = 
						plc.TransformAxis2Placement(GeomObject.NodePlacement);
				}
			}

			public void SnapSectionNumGizmoToSelection()
			{
				if (SubDExec.CurrentSelection != null)
				{
					IwAxis2Placement extrudeGizmoPlc = ExtrudeDistanceGizmo.LocalPlacement;
					SectionNumberGizmo.LocalPlacement = extrudeGizmoPlc;
					SectionNumberGizmo.OffsetAlongZAxisRelativeToGizmoSize = 1;
				}
			}

			public void SnapScaleGizmoPlacementToSelection()
			{
				if (SubDExec.CurrentSelection != null)
				{
					IwVector3d pickNormal;
					int faceCount = 0;

					IwAxis2Placement plc = SubDExec.CurrentSelection.GetSelectionTransform(out faceCount, out pickNormal);

					this.ScaleGizmo.LocalPlacement = 
						plc.TransformAxis2Placement(GeomObject.NodePlacement);

					double gizmoSize = RecomputeGizmoRadius();

					this.ScaleGizmo.Radius = gizmoSize;
				}
			}

			public void SnapRotationGizmoPlacementToSelection()
			{
				if (SubDExec.CurrentSelection != null)
				{
					IwVector3d pickNormal;
					int faceCount = 0;

					IwAxis2Placement plc = SubDExec.CurrentSelection.GetSelectionTransform(out faceCount, out pickNormal);

					this.RotationGizmo.LocalPlacement =
						plc.TransformAxis2Placement(GeomObject.NodePlacement);

					this.RotationGizmo.Radius = RecomputeGizmoRadius();
				}
			}

			/// <summary>
			/// Same plane-intersection rotation as in the tangency mode, with the accumulated angle
			/// added to the extrude's RotationAngle and returned in degrees.
			/// </summary>
			public double UpdateRotationGizmo(IwObjectInWorld node, RotationGizmo gizmo)
			{
				if (SubDExec.CurrentSelection == null)
				{
					return 0;
				}

				if (!MouseButtonHeld)
				{
					LastTransform = gizmo.LocalPlacement;
					MouseButtonHeld = true;

					// project this pt to plane
					IwAxis2Placement plc = gizmo.LocalPlacement;
					IwVector3d v1 = plc.GetOrigin();

					IwVector3d v2, v3;
					Global.ActiveViewport.CreateWorldSpaceRay64(gizmo.CurrentX,
						gizmo.CurrentY, out  v2, out v3);

					double p = 0.0;
					bool presult;

					if (!IwGU.LinePlaneIntersect(v2, v3, v1,
						plc.GetZAxis(), out p, out presult))
					{
						IwAssert.Fails();
					}

					IwVector3d pt = v2 + (p * v3);
					lastRotPoint = pt;
				}
				else
				{
					IwAxis2Placement plc = gizmo.LocalPlacement;
					IwVector3d v1 = gizmo.LocalPlacement.GetOrigin();

					IwVector3d v2, v3;
					Global.ActiveViewport.CreateWorldSpaceRay64(gizmo.CurrentX,
						gizmo.CurrentY, out  v2, out v3);

					double p = 0.0;
					bool presult;

					if (!IwGU.LinePlaneIntersect(v2, v3, v1,
						plc.GetZAxis(), out p, out presult))
					{
						IwAssert.Fails();
					}

					IwVector3d pt = v2 + (p * v3);
					IwVector3d v4 = v1 - pt;
					IwVector3d v5 = v1 - lastRotPoint;

					double del = plc.ZAxis.CCWAngleBetweenInDegrees(v5, v4);

					// rotate about the normal
					plc.RotateAboutAxisAtPointDegrees(del, v1, plc.ZAxis);

					gizmo.LocalPlacement = plc;

					FaceExtrudeCmd extrude = (FaceExtrudeCmd)WorkingCommand;
					Angle a = extrude.RotationAngle;
					a.AngleInUnits += del;
					extrude.RotationAngle = a;

					lastRotPoint = pt;

					GeomObject.Invalidate(ValidationTypes.Cache | ValidationTypes.SelectionOnly |
						ValidationTypes.ClearSelection | ValidationTypes.Selection);
					GeomObject.Invalidate(ValidationTypes.Layout);
					Update();

					GlobalFramework.UICallback.RefreshPropertyGrid();
				}
				return ((FaceExtrudeCmd)WorkingCommand).RotationAngle.InDegrees();
			}

			/// <summary>
			/// Same inverse radius ratio as in the tangency mode, applied to ScaleFactor: a factor
			/// of 1.2 with the radius shrinking from 3 to 2 becomes 1.2 × 3 / 2 = 1.8.
			/// </summary>
			public double UpdateScaleGizmo(IwObjectInWorld node, ScaleGizmo gizmo)
			{
				try
				{
					TurnOffGizmoSnapInPropChange = true;

					if (SubDExec.CurrentSelection == null)
					{
						return 0;
					}

					if (!MouseButtonHeld)
					{
						LastTransform = gizmo.LocalPlacement;
						MouseButtonHeld = true;
					}
					else
					{
						double del = gizmo.RadiusDiff;

						{
							double previousRadius = gizmo.Radius - del;

							FaceExtrudeCmd extrude = (FaceExtrudeCmd)WorkingCommand;
							extrude.ScaleFactor =
								(extrude.ScaleFactor * previousRadius) / gizmo.Radius;
						}

						GeomObject.Invalidate(ValidationTypes.Cache | ValidationTypes.SelectionOnly |
							ValidationTypes.ClearSelection | ValidationTypes.Selection);
						GeomObject.Invalidate(ValidationTypes.Layout);
						Update();

						GlobalFramework.UICallback.RefreshPropertyGrid();
					}
				}
				finally
				{
					TurnOffGizmoSnapInPropChange = false;
				}

				return ((FaceExtrudeCmd)WorkingCommand).ScaleFactor;
			}

            private double GetDistanceBetween(IwVector3d ptOne, IwVector3d ptTwo)
            {
                double deltaX = ptOne.x - ptTwo.x;
                double deltaY = ptOne.y - ptTwo.y;
                double deltaZ = ptOne.z - ptTwo.z;
                IwVector3d directionVector = new IwVector3d(deltaX, deltaY, deltaZ);
                return directionVector.Length();
            }

			/// <summary>
			/// Same stepwise projection as in the bevel mode: p is the move along the previous Z
			/// axis, rescaled by m_avgEdgeLength / 100 when MagnitudeType is Other, and only the
			/// extrude gizmo is re-snapped during the drag. Returns BigDouble with no selection,
			/// and otherwise the distance in universal units.
			/// </summary>
			public double UpdateExtrudeGizmo(IwObjectInWorld node, ExtrudeGizmo gizmo)
			{
				try
				{
					TurnOffGizmoSnapInPropChange = true;

					if (SubDExec.CurrentSelection == null)
					{
						return IwMath.BigDouble;
					}

                    if (!MouseButtonHeld)
                    {
                        LastTransform = gizmo.LocalPlacement;
                        MouseButtonHeld = true;
                    }
                    else
                    {
                        IwVector3d v1 = LastTransform.Origin;
                        IwVector3d v2 = LastTransform.ZAxis;
                        IwVector3d v3 = gizmo.LocalPlacement.Origin;

                        // how much has it moved along that line??

                        double p = 0.0;

                        IwGU.LineClosestPoint(v1, v2, v3,
                            out p);

						if (((FaceExtrudeBevelInsetCommon)WorkingCommand).MagnitudeType == IwMagnitudeType.Other)
						{
							double pixConversion = m_avgEdgeLength / 100.0;
							p /= pixConversion;
						}

                        LastTransform = gizmo.LocalPlacement;

						((FaceExtrudeCmd)WorkingCommand).ExtrudeDistance =
							new Distance(((FaceExtrudeCmd)WorkingCommand).ExtrudeDistance, p);

						// so gizmo doesnt move to origin

						SnapGizmoPlacementToSelection();

						GeomObject.Invalidate(ValidationTypes.Cache | ValidationTypes.SelectionOnly |
							ValidationTypes.ClearSelection | ValidationTypes.Selection);
						GeomObject.Invalidate(ValidationTypes.Layout);
						Update();

						GlobalFramework.UICallback.RefreshPropertyGrid();
                    }
				}
				finally
				{
					TurnOffGizmoSnapInPropChange = false;
				}

                return (double)(((FaceExtrudeCmd)WorkingCommand).ExtrudeDistance.InUniversal());
            }

			/// <summary>
			/// Returns after the first-call setup; later calls floor EditValue at one and store its
			/// truncation as NumberSections, so 0.4 becomes 1 and 5.8 becomes 5.
			/// </summary>
			public void UpdateWheelGizmo(IwObjectInWorld node, MouseWheelGizmo gizmo)
			{
				if (SubDExec.CurrentSelection == null)
				{
					return;
				}

				if (!MouseButtonHeld)
				{
					LastTransform = gizmo.LocalPlacement;
					MouseButtonHeld = true;
					return;
				}
				
				if (gizmo.EditValue < 1)
				{
					gizmo.EditValue = 1;
				}

                // number of sections
                int sections = Math.Max(1, (int)(gizmo.EditValue));

				FaceExtrudeCmd extrude = (FaceExtrudeCmd)WorkingCommand;
				extrude.NumberSections = sections;

				GeomObject.Invalidate(ValidationTypes.Cache | ValidationTypes.SelectionOnly |
					ValidationTypes.ClearSelection | ValidationTypes.Selection);
				GeomObject.Invalidate(ValidationTypes.Layout);
				Update();

				GlobalFramework.UICallback.RefreshPropertyGrid();

			}
		}

		/// <summary>
		/// Shared base for the constraint-editing modes. Subclasses supply the Gizmos list and the
		/// two snap methods. This class supplies the mouse forwarding and answers selection and
		/// visibility queries by walking whatever Gizmos returns.
		/// </summary>
		public abstract class VPGAConstraintCmdMode<TCommand> : VPGACommandModeDistributor.VPGAEditableCommandCmdMode<TCommand>
			where TCommand : InteractiveCommand
		{
			/// <summary>
			/// The constraint attribute being edited; the circle mode sets it in BeginMode and
			/// writes tangency settings back to it.
			/// </summary>
			protected BrepConstraintAttribute m_constraintToEdit;
			private IwVector2d lastMouseMove;
			/// <summary>
			/// Subclasses raise this while they write command properties themselves, so their
			/// OnCommandPropChange skips work that would push those partial values back into the
			/// geometry.
			/// </summary>
			protected bool PropChangeNotificationDisabled;

			private double lastX;

			/// <summary>
			/// Subclasses build a new array on each access from their current gizmo properties, so
			/// the entries are null before InitGizmos and after DeleteGizmos.
			/// </summary>
			protected abstract IwTArray<Gizmo> Gizmos { get; }
			public abstract void SnapGizmoPlacementToSelection();
			public abstract void SnapScaleGizmoPlacementToSelection();

			public IwVector2d MouseDownPt { get; private set; }

			protected IwAxis2Placement LastTransform
			{
				get; set;
			}

			public bool MouseButtonHeld
			{
				get; set;
			}

			/// <summary>
			/// The placement snap runs first, then the radius snap, which copies the placement
			/// gizmo's node and local placements.
			/// </summary>
			public override void SnapGizmoPlacements()
			{
				SnapGizmoPlacementToSelection();
				SnapScaleGizmoPlacementToSelection();
			}

			public override void MouseDown(object platformData)
			{
				IwMouseData mouseData = platformData as IwMouseData;

				Global.OpenContext.GizmoObjContainer.OnBegin(mouseData.X, mouseData.Y);

				MouseDownPt = new IwVector2d((double)mouseData.X, (double)mouseData.Y);

				lastX = (double)mouseData.X;
				lastMouseMove = new IwVector2d((double)mouseData.X, (double)mouseData.Y);
			}

			// we should now release anything dragged
			public override void MouseUp(object platformData)
			{
				if (Global.PlatformSettings.CommandGizmoEnabled)
				{
					SnapGizmoPlacements();
				}

				Global.OpenContext.GizmoObjContainer.OnEnd();
				MouseButtonHeld = false;
			}

			public override void MouseMove(object platformData)
			{
				IwMouseData mouseData = platformData as IwMouseData;

				int x = mouseData.X;
				int y = mouseData.Y;

				double blendA = 1.0;

				blendA = 1.0 - IwMath.ComputeBlend(blendA, 2, 1, 1);

				Global.OpenContext.GizmoObjContainer.OnMove(x, y, blendA);

				lastMouseMove.Set((double)x, (double)y);

				if (!Global.PlatformSettings.CommandGizmoEnabled)
				{
					HideGizmos();
				}
				else
				{
					ShowGizmos();
				}
			}

			/// <summary>
			/// Calls AnythingSelected on each entry without a null test, so the gizmos must exist;
			/// HideGizmos and ShowGizmos skip null entries.
			/// </summary>
			public override bool IsAnyGizmoSelected()
			{
				foreach (Gizmo gizmo in Gizmos)
				{
					if (gizmo.AnythingSelected())
						return true;
				}

				return false;
			}

			public override void HideGizmos()
			{
				foreach (Gizmo gizmo in Gizmos)
				{
					if (gizmo != null)
						gizmo.IsVisible = false;
				}
			}

			/// <summary>
			/// Sets each existing gizmo visible every time, without checking its current state.
			/// </summary>
			public override void ShowGizmos()
			{
				foreach (Gizmo gizmo in Gizmos)
				{
					if (gizmo != null)
						gizmo.IsVisible = true;
				}
			}
		}

		/// <summary>
		/// Edits a cone surface constraint. A transform gizmo moves the cone, and two radius gizmos
		/// at its base and top change the radii. After each change, offsets are computed that put
		/// the constrained vertices on the cone at the parameters recorded in BeginMode.
		/// </summary>
		public class VPGAConeConstraintCmdMode :
			VPGAConstraintCmdMode<EditConeConstraintCmd>
		{
			/// <summary>
			/// The cone taken from the first constraint of the selection; every gizmo edit changes
			/// it in place.
			/// </summary>
			private IwCone m_cone;

			private TransformGizmo ConePlacementGizmo { get; set; }
			private RadiusGizmo TopRadiusGizmo { get; set; }
			private RadiusGizmo BottomRadiusGizmo { get; set; }

			protected override IwTArray<Gizmo> Gizmos
			{
				get
				{
					return new IwTArray<Gizmo>()
						{ ConePlacementGizmo, TopRadiusGizmo, BottomRadiusGizmo };
				}
			}

			public override bool HasGizmos()
			{
				return true;
			}

			/// <summary>
			/// Starts from the first constraint found on the selection; its surface must be an
			/// IwCone, because it is cast directly. Each control-mesh vertex whose BrepConstraint
			/// attribute equals that constraint gets a zero movement and the (u, v) of its drop
			/// onto the cone. Notifications are disabled throughout, so the command values written
			/// here are not pushed back into the cone.
			/// </summary>
			public override void BeginMode(AbstractCommand workingCommand)
			{
				PropChangeNotificationDisabled = true;
				IwTArray<global::TeltaZo.SubdivisionLibrary.BrepConstraintAttribute> constraints =
				   SubDExec.GetBrepConstraintsOfSelection();
				if (constraints == null || constraints.Size < 1)
				{
					// EndMode does not return from this method, so the method returns here and
					// reports that the mode could not start; the manager then takes it off the stack.
					EndMode();
					ErrorStartingMode = true;
					PropChangeNotificationDisabled = false;
					return;
				}

				BrepConstraintAttribute constraint = constraints[0];
				m_cone = (IwCone)constraint.SurfaceConstraint;

				base.BeginMode(workingCommand);
				IwTArray<IwPolyVertex> vertices = SubDExec.ControlMesh.GetPolyVertices();

				this.WorkingCommand.vertexMovements.Clear();
				foreach (IwPolyVertex vertex in vertices)
				{
					// BrepConstraint is the attribute id used to look up a vertex's constraint; the same id
					// is used in the circle mode.
					BrepConstraintAttribute attr = vertex.FindAttribute(AttributeType.BrepConstraint) as
						BrepConstraintAttribute;


					if (attr != null && attr == constraint)
					{
						this.WorkingCommand.vertexMovements.Add(vertex, new IwVector3d(0, 0, 0));

						IwVector2d uv;
						m_cone.DropPoint(vertex.Point, out uv);
						this.WorkingCommand.vertexParameters.Add(vertex, uv);

						// The radii and height are set from the cone for each matching vertex. The
						// values are the same every time, so this equals setting them once, and
						// with no matching vertex they keep their previous values.
						this.WorkingCommand.ConeTopRadius = new Distance(m_cone.GetTopRadius());
                        this.WorkingCommand.ConeBottomRadius = new Distance(m_cone.BottomRadius);
                        this.WorkingCommand.ConeHeight = new Distance(m_cone.Height);
					}
				}

				PropChangeNotificationDisabled = false;
			}

            /// <summary>
            /// Pushes the command's radii into the cone and rebuilds its UV domain: u runs from 0
            /// to 360, and v runs from TopHeight to TopHeight plus ConeHeight, so TopHeight 2 and
            /// height 5 give v from 2 to 7. The gizmos re-snap unless a transform drag is running,
            /// and the base handler runs last. All of this is skipped while notifications are
            /// disabled.
            /// </summary>
            public override void OnCommandPropChange(object sender, System.ComponentModel.PropertyChangedEventArgs propChangeArg)
            {
                if (!PropChangeNotificationDisabled)
                {
                    m_cone.BottomRadius = WorkingCommand.ConeBottomRadius.InUniversal();
                    m_cone.TopRadius = WorkingCommand.ConeTopRadius.InUniversal();

                    IwUVDomain domain = new IwUVDomain(new IwVector2d(0.0, WorkingCommand.TopHeight.InUniversal()),
						new IwVector2d(360.0, WorkingCommand.TopHeight.InUniversal() + WorkingCommand.ConeHeight.InUniversal()));
                    m_cone.AdjustSTEPUVDomain(domain);

					if (!TurnOffGizmoSnapInPropChange)
					{
						SnapGizmoPlacements();
					}
                    base.OnCommandPropChange(sender, propChangeArg);
                }
            }

			/// <summary>
			/// Marks a start error with no selection. Relies on BeginMode having found a cone,
			/// because the radius gizmos read m_cone directly.
			/// </summary>
			public override void InitGizmos()
			{

				if (SubDExec.CurrentSelection == null)
				{
					ErrorStartingMode = true;
					return;
				}

                ConePlacementGizmo = new TransformGizmo("ConePlacement",
                    Global.OpenContext.GizmoObjContainer,
                    GeomObject,
                    new TransformGizmo.UpdateTransformGizmoCallback(UpdateTransformGizmo),
                    null);
				ConePlacementGizmo.displayScale = false;

				BottomRadiusGizmo = new RadiusGizmo("ConeBottomRadius",
					Global.OpenContext.GizmoObjContainer,
					GeomObject,
					new RadiusGizmo.UpdateRadiusGizmoCallback(UpdateChangeRadiusGizmo));
				BottomRadiusGizmo.Radius = m_cone.BottomRadius;

				TopRadiusGizmo = new RadiusGizmo("ConeTopRadius",
					Global.OpenContext.GizmoObjContainer,
					GeomObject,
					new RadiusGizmo.UpdateRadiusGizmoCallback(UpdateChangeRadiusGizmo));
				TopRadiusGizmo.Radius = m_cone.GetTopRadius();

				SnapGizmoPlacements();
			}

			public override void DeleteGizmos()
			{
				if (ConePlacementGizmo != null)
				{
					ConePlacementGizmo.Dispose();
					ConePlacementGizmo = null;
				}

				if (TopRadiusGizmo != null)
				{
					TopRadiusGizmo.Dispose();
					TopRadiusGizmo = null;
				}

				if (BottomRadiusGizmo != null)
				{
					BottomRadiusGizmo.Dispose();
					BottomRadiusGizmo = null;
				}
			}

			public override void SnapGizmoPlacementToSelection()
			{
				if (m_cone != null)
				{
					// placement of node is transform plane
					IwAxis2Placement nodePlacement = GeomObject.NodePlacement;

					// geometry are local data coordinates
					IwAxis2Placement circlePlacement = new IwAxis2Placement(false);
					double height, radius;

					// gather local data gets us the local center, normal, x and r of circle
					m_cone.GetCanonical(ref circlePlacement, out height, out radius);

					// which side should we place the gizmo on.
					// Well, when in 2D we should be looking down the z-axis so ...
					int viewImageCoordinateX = 0;
					int viewImageCoordinateY = 0;

					IwVector3d rayOrigin, outPoint;

					Global.ActiveViewport.CreateWorldSpaceRay64(viewImageCoordinateX,
						viewImageCoordinateY, out rayOrigin, out outPoint);

					if (ConePlacementGizmo != null)
					{
						// The three flags are the signs of the view ray's direction against the
						// cone frame's Z, X and Y axes; for example, a ray along -Z with the
						// cone's Z pointing up gives frontFacing false.
						bool frontFacing = (outPoint.Dot(circlePlacement.ZAxis) > 0.0);
						bool sideOn = (outPoint.Dot(circlePlacement.XAxis) > 0.0);
						bool topOn = (outPoint.Dot(circlePlacement.YAxis) > 0.0);

						ConePlacementGizmo.SetOptimalViewingOrientation(sideOn, topOn, frontFacing);

						// set node to that of current selection
						ConePlacementGizmo.NodePlacement = nodePlacement;

						// transform data circle by inverse of selection
						ConePlacementGizmo.LocalPlacement =
							circlePlacement.TransformAxis2Placement(nodePlacement.Invert());
					}
				}
			}

			/// <summary>
			/// Puts the bottom radius gizmo on the placement gizmo's frame, and the top one on the
			/// same frame moved along its Z axis by the cone height, so with height 5 the top gizmo
			/// sits 5 units up. Reads ConePlacementGizmo without a null test, so the placement
			/// gizmo must exist.
			/// </summary>
			public override void SnapScaleGizmoPlacementToSelection()
			{
				if (SubDExec.CurrentSelection != null &&
					TopRadiusGizmo != null &&
					BottomRadiusGizmo != null)
				{
					BottomRadiusGizmo.NodePlacement = 
						ConePlacementGizmo.NodePlacement;

					BottomRadiusGizmo.LocalPlacement = 
						ConePlacementGizmo.LocalPlacement;

					BottomRadiusGizmo.Radius = m_cone.BottomRadius;


					TopRadiusGizmo.NodePlacement = 
						ConePlacementGizmo.NodePlacement;

					// height adjusted plc
					IwAxis2Placement axisPlacement =
						ConePlacementGizmo.LocalPlacement;

					axisPlacement.Translate(ConePlacementGizmo.LocalPlacement.ZAxis * m_cone.Height);

					TopRadiusGizmo.LocalPlacement = axisPlacement;
					TopRadiusGizmo.Radius = m_cone.TopRadius;
				}
			}

			/// <summary>
			/// Replaces each entry's value, whatever it was, with the offset from the vertex's
			/// current point to the cone evaluated at the vertex's recorded (u, v). Example: if the
			/// recorded parameters evaluate to (1,0,3) and the vertex is at (1,0,2), the entry
			/// becomes (0,0,1). A vertex with no recorded parameters triggers an assert and is left
			/// out of the rebuilt dictionary.
			/// </summary>
			public void SnapVerticesToCurve(Dictionary<IwPolyVertex, IwVector3d> transformPoints)
			{
				IwTArray<IwPolyVertex> vertices = new IwTArray<IwPolyVertex>();
				IwTArray<IwVector3d> dropPoints = new IwTArray<IwVector3d>();
				foreach (KeyValuePair<IwPolyVertex, IwVector3d> kvp in transformPoints)
				{
					if (this.WorkingCommand.vertexParameters.ContainsKey(kvp.Key))
					{
						IwVector3d pt;
						m_cone.EvaluatePoint(this.WorkingCommand.vertexParameters[kvp.Key], out pt);
						vertices.Add(kvp.Key);
						dropPoints.Add(pt - kvp.Key.Point);
					}
					else
					{
						IwAssert.Fails();
					}
				}

				// The dictionary is cleared and refilled from the two arrays only after the
				// enumeration above has finished.
				transformPoints.Clear();
				for (int i = 0; i < vertices.Size; i++)
				{
					transformPoints.Add(vertices[i], dropPoints[i]);
				}
            }

			/// <summary>
			/// Applies the dragged radius to whichever end the gizmo belongs to, on both the
			/// command and the cone, with notifications disabled so OnCommandPropChange does not
			/// rewrite the cone. Copies of the recorded movements are then recomputed against the
			/// resized cone and passed to SnapVerticesToReferenceOrSymmetryPlane. This callback has
			/// no MouseButtonHeld setup step, so every call applies the radius.
			/// </summary>
			public void UpdateChangeRadiusGizmo(IwObjectInWorld node, RadiusGizmo gizmo)
			{
				if (m_cone != null)
				{
					double TopRadius = gizmo.Radius;
					PropChangeNotificationDisabled = true;

					if (gizmo == TopRadiusGizmo)
					{
                        WorkingCommand.ConeTopRadius = new Distance(TopRadius);
						m_cone.TopRadius = TopRadius;
					}
					else if (gizmo == BottomRadiusGizmo)
					{
						WorkingCommand.ConeBottomRadius = new Distance(TopRadius);
						m_cone.BottomRadius = TopRadius;
					}

					PropChangeNotificationDisabled = false;

                    Dictionary<IwPolyVertex, IwVector3d> tempVertexMovements = new Dictionary<IwPolyVertex, IwVector3d>();
                    foreach (KeyValuePair<IwPolyVertex, IwVector3d> kvp in WorkingCommand.vertexMovements)
                    {
                        tempVertexMovements.Add(kvp.Key, kvp.Value);
                    }
                    SnapVerticesToCurve(tempVertexMovements);

					SubDExec.SnapVerticesToReferenceOrSymmetryPlane(tempVertexMovements);

					// A reference Brep object, when present, is invalidated with every flag except
					// ClearSelection, so its selection is kept.
					VPGABrepObject b = SubDObject.ReferenceGeometry as VPGABrepObject;

					if (b != null)
					{
						b.Invalidate(ValidationTypes.All & ~ValidationTypes.ClearSelection);
					}
					GeomObject.Invalidate(ValidationTypes.Cache | ValidationTypes.SelectionOnly |
							ValidationTypes.ClearSelection | ValidationTypes.Selection);
					GeomObject.Invalidate(ValidationTypes.Layout);
					Update();

					GlobalFramework.UICallback.RefreshPropertyGrid();
				}
			}


			/// <summary>
			/// On each step after the first, the cone is moved by the gizmo's delta placement and
			/// the placement gizmo is re-snapped to it. Offsets are first computed by dropping each
			/// vertex onto the moved cone, but SnapVerticesToCurve then replaces them with offsets
			/// to the cone at the vertices' recorded parameters, so each vertex keeps its recorded
			/// (u, v) on the moved cone.
			/// </summary>
			public void UpdateTransformGizmo(IwObjectInWorld node, TransformGizmo gizmo,
				bool executeTransform)
			{
				try
				{
					TurnOffGizmoSnapInPropChange = true;

					if (!MouseButtonHeld)
					{
						LastTransform = gizmo.LocalPlacement;
						MouseButtonHeld = true;
					}
					else
					{
						LastTransform = gizmo.LocalPlacement;

						IwAxis2Placement delPlc = gizmo.DeltaLocalPlacement;

						m_cone.Transform(delPlc);

						SnapGizmoPlacementToSelection();

						// drop the points on moved curve and move them to move
						// geometry on curve
                        Dictionary<IwPolyVertex, IwVector3d> tempVertexMovements = new Dictionary<IwPolyVertex, IwVector3d>();
                        foreach (KeyValuePair<IwPolyVertex, IwVector3d> kvp in WorkingCommand.vertexMovements)
                        {
                            // drop it on moved curve
                            IwVector2d param;
                            m_cone.DropPoint(kvp.Key.Point, out param);

                            // evaluate the point
                            IwVector3d pt;
                            m_cone.EvaluatePoint(param, out pt);

                            // movement is difference
                            IwVector3d del = pt - kvp.Key.Point;

                            tempVertexMovements.Add(kvp.Key, del);
                        }

                        SnapVerticesToCurve(tempVertexMovements);

						SubDExec.SnapVerticesToReferenceOrSymmetryPlane(tempVertexMovements);

						VPGABrepObject b = SubDObject.ReferenceGeometry as VPGABrepObject;

						if (b != null)
						{
							b.Invalidate(ValidationTypes.All & ~ValidationTypes.ClearSelection);
						}

						GeomObject.Invalidate(ValidationTypes.Cache | ValidationTypes.SelectionOnly |
							ValidationTypes.ClearSelection | ValidationTypes.Selection);
						GeomObject.Invalidate(ValidationTypes.Layout);
						Update();

						GlobalFramework.UICallback.RefreshPropertyGrid();
					}
				}
				finally
				{
					TurnOffGizmoSnapInPropChange = false;
				}
			}
		}

		/// <summary>
		/// Edits a circle curve constraint together with its tangency settings. A transform gizmo
		/// repositions the circle and a radius gizmo resizes it; after either change, the
		/// constrained vertices get offsets that put them back at their recorded circle parameters.
		/// </summary>
		public class VPGACircleConstraintCmdMode : 
			VPGAConstraintCmdMode<EditCircleConstraintCommand>
		{
			private IwCircle m_circleToEdit;

			private TransformGizmo CirclePlacementGizmo { get; set; }
			private RadiusGizmo RadiusGizmo { get; set; }

			protected override IwTArray<Gizmo> Gizmos
			{
				get
				{
					return new IwTArray<Gizmo>() { CirclePlacementGizmo, RadiusGizmo };
				}
			}

			/// <summary>
			/// With no constraints, or when the first constraint is not a circle, the mode is
			/// ended and reports that it could not start; the manager then takes it off the stack.
			/// </summary>
			public override void BeginMode(AbstractCommand workingCommand)
			{
				IwTArray<global::TeltaZo.SubdivisionLibrary.BrepConstraintAttribute> constraints =
					SubDExec.GetBrepConstraintsOfSelection();
				if (constraints == null || constraints.Size < 1)
				{
					EndMode();
					ErrorStartingMode = true;
					return;
				}

				BrepConstraintAttribute constraint = constraints[0];
				
				if (!(constraint.CurveConstraint is IwCircle))
				{
					EndMode();
					ErrorStartingMode = true;
					return;
				}

				if (constraint.CurveConstraint is IwCircle)
				{
					m_constraintToEdit = constraint;
					m_circleToEdit = constraint.CurveConstraint as IwCircle; 
				}
				
				// Notifications are disabled only after both checks have passed, so the early
				// returns above leave the flag as it was.
				PropChangeNotificationDisabled = true;

				base.BeginMode(workingCommand);
				IwTArray<IwPolyVertex> vertices = SubDExec.ControlMesh.GetPolyVertices();

				this.WorkingCommand.vertexMovements.Clear();
				foreach (IwPolyVertex vertex in vertices)
				{
					BrepConstraintAttribute attr = vertex.FindAttribute(AttributeType.BrepConstraint) as
						BrepConstraintAttribute;


					if (attr != null && attr == constraint)
					{
						this.WorkingCommand.vertexMovements.Add(vertex, new IwVector3d(0, 0, 0));

						double t;
						double tol;
						bool pickResult;

						// A vertex gets a parameter only if DropPoint finds it within 100 times
						// its own tolerance. The evaluated point is then expected to lie on the
						// vertex, and an assert fires if it is further away than
						// EffectiveZeroSquareRoot.
						m_circleToEdit.DropPoint(vertex.Point,
							vertex.GetTolerance() * 100.0, out pickResult, out t, out tol);

						if (pickResult)
						{
							IwVector3d pt;

							m_circleToEdit.EvaluatePoint(t, out pt);

							if (pt.DistanceBetween(vertex.Point) > IwMath.EffectiveZeroSquareRoot)
							{
								IwAssert.Fails();
							}


							// A vertex whose drop fails keeps its zero movement entry but has no
							// parameter, so SnapVerticesToCurve later asserts on it and leaves it
							// out.
							this.WorkingCommand.vertexParameters.Add(vertex, t);
						}
					}
				}

                // The command values are filled from the circle and its constraint after the loop,
                // still with notifications disabled, so the grid starts from the constraint's
                // current state.
                WorkingCommand.CircleRadius = new Distance(m_circleToEdit.Radius);
                WorkingCommand.TangencyConstraint = m_constraintToEdit.TypeOfOneOffConstraint;
                WorkingCommand.TangencyAngle = new Angle(AngleUnits.Degrees, m_constraintToEdit.TangentAngle);

				PropChangeNotificationDisabled = false;
			}

            public override void SetSelectedGizmoValue(double val)
            {
                if (CirclePlacementGizmo.AnythingSelected() ||
                    this.RadiusGizmo.AnythingSelected())
                {
                }

                GeomObject.Invalidate(ValidationTypes.Cache | ValidationTypes.SelectionOnly |
                    ValidationTypes.ClearSelection | ValidationTypes.Selection);
                Update();

                GlobalFramework.UICallback.RefreshPropertyGrid();
            }

            /// <summary>
            /// Re-snaps the gizmos on every render once a circle is being edited, so they follow
            /// the circle as it changes.
            /// </summary>
            public override void Render(object platformData)
            {
                base.Render(platformData);
                if (m_circleToEdit != null)
                {
                    SnapGizmoPlacements();
                }

            }

			public override void DeleteGizmos()
			{
				if (CirclePlacementGizmo != null)
				{
					CirclePlacementGizmo.Dispose();
					CirclePlacementGizmo = null;
				}

				if (this.RadiusGizmo != null)
				{
					this.RadiusGizmo.Dispose();
					this.RadiusGizmo = null;
				}
			}

			/// <summary>
			/// Always writes the command's radius and tangency settings into the circle and its
			/// constraint, even while notifications are disabled; only the base handler is skipped
			/// then. Requires a successful BeginMode, because m_circleToEdit and m_constraintToEdit
			/// are used without null tests.
			/// </summary>
			public override void OnCommandPropChange(object sender,
				System.ComponentModel.PropertyChangedEventArgs propChangeArg)
			{
				m_circleToEdit.Radius = WorkingCommand.CircleRadius.InUniversal();
				m_constraintToEdit.TypeOfOneOffConstraint = WorkingCommand.TangencyConstraint;
				m_constraintToEdit.TangentAngle = WorkingCommand.TangencyAngle.InDegrees();

				if (!TurnOffGizmoSnapInPropChange)
				{
					SnapGizmoPlacements();
				}

				if (!PropChangeNotificationDisabled)
				{
					base.OnCommandPropChange(sender, propChangeArg);
				}
			}

			public override bool HasGizmos()
			{
				return true;
			}

            /// <summary>
            /// Marks a start error with no selection; the radius gizmo starts at the circle's
            /// radius.
            /// </summary>
            public override void InitGizmos()
            {
				if (SubDExec.CurrentSelection == null)
				{
					ErrorStartingMode = true;
					return;
				}

                CirclePlacementGizmo = new TransformGizmo("CirclePlacement",
                    Global.OpenContext.GizmoObjContainer,
                    GeomObject,
                    new TransformGizmo.UpdateTransformGizmoCallback(UpdateTransformGizmo),
                    null);
				CirclePlacementGizmo.displayScale = false;

                this.RadiusGizmo = new RadiusGizmo("ExtrudeScale",
                    Global.OpenContext.GizmoObjContainer,
                    GeomObject,
                    new RadiusGizmo.UpdateRadiusGizmoCallback(UpdateChangeRadiusGizmo));
                this.RadiusGizmo.Radius = m_circleToEdit.Radius;

				SnapGizmoPlacements();
            }

			/// <summary>
			/// Works like the cone version, using the circle's canonical frame and the same
			/// view-ray orientation test.
			/// </summary>
			public override void SnapGizmoPlacementToSelection()
			{
				if (m_circleToEdit != null)
				{
					// placement of node is transform plane
					IwAxis2Placement nodePlacement = GeomObject.NodePlacement;

					// geometry are local data coordinates
					IwAxis2Placement circlePlacement = new IwAxis2Placement(false);
					double radius;

					// gather local data gets us the local center, normal, x and r of circle
					m_circleToEdit.GetCanonical(ref circlePlacement, out radius);

					// which side should we place the gizmo on.
					// Well, when in 2D we should be looking down the z-axis so ...
					int viewImageCoordinateX = 0;
					int viewImageCoordinateY = 0;

					IwVector3d rayOrigin, outPoint;

					Global.ActiveViewport.CreateWorldSpaceRay64(viewImageCoordinateX,
						viewImageCoordinateY, out rayOrigin, out outPoint);

					if (CirclePlacementGizmo != null)
					{
						bool frontFacing = (outPoint.Dot(circlePlacement.ZAxis) > 0.0);
						bool sideOn = (outPoint.Dot(circlePlacement.XAxis) > 0.0);
						bool topOn = (outPoint.Dot(circlePlacement.YAxis) > 0.0);

						CirclePlacementGizmo.SetOptimalViewingOrientation(sideOn, topOn, frontFacing);

						// set node to that of current selection
						CirclePlacementGizmo.NodePlacement = nodePlacement;

						// transform data circle by inverse of selection
						CirclePlacementGizmo.LocalPlacement =
							circlePlacement.TransformAxis2Placement(nodePlacement.Invert());
					}
				}
			}

			/// <summary>
			/// Copies the placement gizmo's node and local placements, so the radius gizmo shares
			/// the circle's frame, and resets its radius from the circle.
			/// </summary>
			public override void SnapScaleGizmoPlacementToSelection()
			{
				if (SubDExec.CurrentSelection != null && this.RadiusGizmo != null)
				{
					this.RadiusGizmo.NodePlacement = 
						CirclePlacementGizmo.NodePlacement;

					this.RadiusGizmo.LocalPlacement = 
						CirclePlacementGizmo.LocalPlacement;

					this.RadiusGizmo.Radius = m_circleToEdit.Radius;
				}
			}

			/// <summary>
			/// Same rule as the cone version, with a single curve parameter per vertex: each entry
			/// becomes the offset to the circle at that parameter, and entries without one trigger
			/// an assert and are dropped.
			/// </summary>
			public void SnapVerticesToCurve(Dictionary<IwPolyVertex, IwVector3d> transformPoints)
			{
				IwTArray<IwPolyVertex> vertices = new IwTArray<IwPolyVertex>();
				IwTArray<IwVector3d> dropPoints = new IwTArray<IwVector3d>();
				foreach (KeyValuePair<IwPolyVertex, IwVector3d> kvp in transformPoints)
				{
					if (this.WorkingCommand.vertexParameters.ContainsKey(kvp.Key))
					{
						IwVector3d pt;
						m_circleToEdit.EvaluatePoint(this.WorkingCommand.vertexParameters[kvp.Key], out pt);
						vertices.Add(kvp.Key);
						dropPoints.Add(pt - kvp.Key.Point);
					}
					else
					{
						IwAssert.Fails();
					}
				}

				transformPoints.Clear();
				for (int i = 0; i < vertices.Size; i++)
				{
					transformPoints.Add(vertices[i], dropPoints[i]);
				}
			}

			/// <summary>
			/// Reads the radius from the mode's own gizmo, which is the gizmo passed in. With
			/// notifications disabled, writing CircleRadius still updates the circle if the change
			/// event fires but skips the base handler; the circle's radius is then set directly
			/// either way.
			/// </summary>
			public void UpdateChangeRadiusGizmo(IwObjectInWorld node, RadiusGizmo gizmo)
			{
				if (this.RadiusGizmo != null && m_circleToEdit != null)
				{
					double radius = this.RadiusGizmo.Radius;

					PropChangeNotificationDisabled = true;
                    WorkingCommand.CircleRadius = new Distance(radius);
					PropChangeNotificationDisabled = false;

					m_circleToEdit.Radius = radius;

                    Dictionary<IwPolyVertex, IwVector3d> tempVertexMovements = new Dictionary<IwPolyVertex, IwVector3d>();
                    foreach (KeyValuePair<IwPolyVertex, IwVector3d> kvp in WorkingCommand.vertexMovements)
                    {
                        tempVertexMovements.Add(kvp.Key, kvp.Value);
                    }
                    SnapVerticesToCurve(tempVertexMovements);
					SubDExec.SnapVerticesToReferenceOrSymmetryPlane(tempVertexMovements);

					VPGABrepObject b = SubDObject.ReferenceGeometry as VPGABrepObject;

					if (b != null)
					{
						b.Invalidate(ValidationTypes.All & ~ValidationTypes.ClearSelection);
					}
					GeomObject.Invalidate(ValidationTypes.Cache | ValidationTypes.SelectionOnly |
								ValidationTypes.ClearSelection | ValidationTypes.Selection);
					GeomObject.Invalidate(ValidationTypes.Layout);
					Update();

					GlobalFramework.UICallback.RefreshPropertyGrid();
				}
			}

			/// <summary>
			/// After the first call, the circle is moved to the gizmo's frame, and each constrained
			/// vertex is first moved by the gizmo's delta placement. SnapVerticesToCurve then
			/// replaces those offsets with offsets to the moved circle at each vertex's recorded
			/// parameter.
			/// </summary>
			public void UpdateTransformGizmo(IwObjectInWorld node, TransformGizmo gizmo,
				bool executeTransform)
			{
				try
				{
					TurnOffGizmoSnapInPropChange = true;

					if (!MouseButtonHeld)
					{
						LastTransform = gizmo.LocalPlacement;
						MouseButtonHeld = true;
					}
					else
					{
						LastTransform = gizmo.LocalPlacement;

                        m_circleToEdit.SetPosition(gizmo.LocalPlacement.Origin,
							gizmo.LocalPlacement.XAxis, gizmo.LocalPlacement.YAxis);

						IwAxis2Placement delPlc = gizmo.DeltaLocalPlacement;

						SnapGizmoPlacementToSelection();

						// move the points by the delta transform to keep
						// geometry on curve
                        Dictionary<IwPolyVertex, IwVector3d> tempVertexMovements = new Dictionary<IwPolyVertex, IwVector3d>();
                        foreach (KeyValuePair<IwPolyVertex, IwVector3d> kvp in WorkingCommand.vertexMovements)
                        {
                            IwVector3d pt = delPlc.TransformPoint(kvp.Key.Point);

                            // movement is difference
                            IwVector3d del = pt - kvp.Key.Point;

                            tempVertexMovements.Add(kvp.Key, del);
                        }

                        SnapVerticesToCurve(tempVertexMovements);
						SubDExec.SnapVerticesToReferenceOrSymmetryPlane(tempVertexMovements);

						VPGABrepObject b = SubDObject.ReferenceGeometry as VPGABrepObject;

						if (b != null)
						{
							b.Invalidate(ValidationTypes.All & ~ValidationTypes.ClearSelection);
						}

						GeomObject.Invalidate(ValidationTypes.Cache | ValidationTypes.SelectionOnly |
							ValidationTypes.ClearSelection | ValidationTypes.Selection);
						GeomObject.Invalidate(ValidationTypes.Layout);
						Update();

						GlobalFramework.UICallback.RefreshPropertyGrid();
					}
				}
				finally
				{
					TurnOffGizmoSnapInPropChange = false;
				}
			}

		}

		// vertex extrude Function

		public class VPGAVertexExtrudeCmdMode :
			VPGACommandModeDistributor.VPGAEditableCommandCmdMode<VertexExtrudeCmd>
		{
			/// <summary>
			/// Both overrides only defer to the base class, so VertexExtrudeCmd runs with the base
			/// editable-mode behaviour.
			/// </summary>
			public override void EndMode()
			{
				base.EndMode();
			}

			public override void BeginMode(AbstractCommand workingCommand)
			{
				base.BeginMode(workingCommand);

			}
		}

		/// <summary>
		/// Extrudes selected edges with EdgeExtrudeCmd, using two gizmos that share one frame at
		/// the midpoint of the edge nearest the screen centre: an extrude gizmo for
		/// ExtrudeHeightDistance and a scale gizmo for ExtrudeParameter. The frame's axis is the
		/// average movement normal that the extrude would give the edge's end vertices.
		/// </summary>
		public class VPGAEdgeExtrudeCmdMode :
			VPGACommandModeDistributor.VPGAEditableCommandCmdMode<EdgeExtrudeCmd>
		{
			private IwVector2d m_lastMouseMove;

			private double m_lastX;

			private IwPolyEdge m_gizmoEdge;
			private IwVector3d m_gizmoNormal;

			private double m_avgEdgeLength = 0;

			private ExtrudeGizmo ExtrudeDistanceGizmo
			{
				get; set;
			}

			private ScaleGizmo ExtrudeWidthGizmo
			{
				get; set;
			}


			public bool MouseButtonHeld
			{
				get; set;
			}

			public IwVector2d MouseDownPt
			{
				get; private set;
			}

			private IwAxis2Placement LastTransform { get; set; }

			#region Overrides

			/// <summary>
			/// ComputeAvgMovementNormalOfEdgeVerts reads NormalComputationType and ExtrudeEdgeType
			/// from the command, so the normal is rebuilt on each change, before any re-snap uses
			/// it.
			/// </summary>
			public override void OnCommandPropChange(object sender,
				System.ComponentModel.PropertyChangedEventArgs propChangeArg)
			{
				base.OnCommandPropChange(sender, propChangeArg);

                // recompute gizmo normal
                m_gizmoNormal = ComputeAvgMovementNormalOfEdgeVerts(m_gizmoEdge);

				if (!TurnOffGizmoSnapInPropChange)
				{
					SnapGizmoPlacements();
				}
			}

			public override void MouseMove(object platformData)
			{
				IwMouseData mouseData = platformData as IwMouseData;

				int x = mouseData.X;
				int y = mouseData.Y;

				double blendA = 1.0;

				blendA = 1.0 - IwMath.ComputeBlend(blendA, 2, 1, 1);

				Global.OpenContext.GizmoObjContainer.OnMove(x, y, blendA);

				m_lastMouseMove.Set((double)x, (double)y);

				if (!Global.PlatformSettings.CommandGizmoEnabled)
				{
					HideGizmos();
				}
				else
				{
					ShowGizmos();
				}
			}

			public override void MouseDown(object platformData)
			{

			    IwMouseData mouseData = platformData as IwMouseData;

				Global.OpenContext.GizmoObjContainer.OnBegin(mouseData.X, mouseData.Y);

				MouseDownPt = new IwVector2d((double)mouseData.X, (double)mouseData.Y);

				m_lastX = (double)mouseData.X;
				m_lastMouseMove = new IwVector2d((double)mouseData.X, (double)mouseData.Y);


			}

			// we should now release anything dragged
			public override void MouseUp(object platformData)
			{
                if (Global.PlatformSettings.CommandGizmoEnabled)
                {
                    SnapGizmoPlacements();
                }

				Global.OpenContext.GizmoObjContainer.OnEnd();
				MouseButtonHeld = false;
			}

			public override void EndMode()
			{
				base.EndMode();
			}

			/// <summary>
			/// Only an edge selection supplies candidate edges; for any other selection the list is
			/// empty, and m_gizmoEdge is whatever FindPolyEdgeClosestToScreenCenter returns for no
			/// edges. The average edge length is taken first, for use in the width drag's scaling.
			/// </summary>
			public override void BeginMode(AbstractCommand workingCommand)
			{
				m_avgEdgeLength = ComputeAvgLengthOfEdgesSurroundingSelection();

				PolyEdgeSelection edgeSelection = SubDExec.CurrentSelection as
					PolyEdgeSelection;

				IwTArray<IwPolyEdge> edges = new IwTArray<IwPolyEdge>();

				if (edgeSelection != null)
				{
					edges = edgeSelection.GetSelectedEdges(false);
				}

				Viewport.FindPolyEdgeClosestToScreenCenter(edges, out m_gizmoEdge);

				base.BeginMode(workingCommand);
			}

			public override void Render(object platformData)
			{
				base.Render(platformData);
			}

            /// <summary>
            /// The height gizmo counts only its Z handle, while the width gizmo counts any of its
            /// handles through AnythingSelected.
            /// </summary>
            public override bool IsAnyGizmoSelected()
            {
                if (ExtrudeDistanceGizmo.zTransformSelected ||
                    ExtrudeWidthGizmo.AnythingSelected())
                {
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Both gizmos are checked independently. A typed width is stored as given, without the
            /// 5 to 95 limits that the width drag applies.
            /// </summary>
            public override void SetSelectedGizmoValue(double val)
            {
				if (ExtrudeDistanceGizmo.zTransformSelected)
				{
					WorkingCommand.ExtrudeHeightDistance = new Distance(val);
				}

				if (ExtrudeWidthGizmo.AnythingSelected())
				{
					WorkingCommand.ExtrudeParameter =
						(double)(val);
				}

                GeomObject.Invalidate(ValidationTypes.Cache | ValidationTypes.SelectionOnly |
                    ValidationTypes.ClearSelection | ValidationTypes.Selection);
                Update();

                GlobalFramework.UICallback.RefreshPropertyGrid();

				SnapGizmoPlacements();
            }

            public override void HideGizmos()
            {
                if (ExtrudeDistanceGizmo != null)
                {
                    ExtrudeDistanceGizmo.IsVisible = false;
                }

				if (ExtrudeWidthGizmo != null)
				{
					ExtrudeWidthGizmo.IsVisible = false;
				}
            }

            public override void ShowGizmos()
            {
                if (ExtrudeDistanceGizmo != null &&
                    !ExtrudeDistanceGizmo.IsVisible)
                {
                    ExtrudeDistanceGizmo.IsVisible = true;
                }

				if (ExtrudeWidthGizmo != null &&
					!ExtrudeWidthGizmo.IsVisible)
				{
					ExtrudeWidthGizmo.IsVisible = true;
				}
            }

            public override void DeleteGizmos()
            {
                if (ExtrudeDistanceGizmo != null)
                {
                    ExtrudeDistanceGizmo.Dispose();
                    ExtrudeDistanceGizmo = null;
                }

				if (ExtrudeWidthGizmo != null)
				{
					ExtrudeWidthGizmo.Dispose();
					ExtrudeWidthGizmo = null;
				}
            }

            public override bool HasGizmos()
            {
                return true;
            }

            /// <summary>
            /// Returns quietly with no selection. The normal is computed before the gizmos are
            /// built, because the snap at the end uses it for both frames.
            /// </summary>
            public override void InitGizmos()
            {
				if (SubDExec.CurrentSelection == null)
				{
					return;
				}

                double gizmoSize = RecomputeGizmoRadius();

                m_gizmoNormal = ComputeAvgMovementNormalOfEdgeVerts(m_gizmoEdge);

                ExtrudeDistanceGizmo = new ExtrudeGizmo("ExtrudeMove",
                    Global.OpenContext.GizmoObjContainer,
                    GeomObject,
                    new ExtrudeGizmo.UpdateExtrudeGizmoCallback(UpdateExtrudeGizmo));

				ExtrudeWidthGizmo = new ScaleGizmo("ExtrudeWidth",
					Global.OpenContext.GizmoObjContainer,
					GeomObject,
					new ScaleGizmo.UpdateScaleGizmoCallback(UpdateExtrudeWidthGizmo));
				ExtrudeWidthGizmo.Radius = gizmoSize;

				SnapGizmoPlacements();
            }

            public double RecomputeGizmoRadius()
            {
                IwExtent3d ext = SubDExec.CurrentSelection.GetSelectionBoundingBox();
                double onePixelSize = Global.ActiveViewport.GetOnePixelSizeInWorldSpace(
                    ext.Evaluate(.5, .5, .5));

                double gizmoSize = 2 * Global.PlatformSettings.GizmoSize * onePixelSize;

                return gizmoSize;
            }

			/// <summary>
			/// Both gizmos get the same frame, with its origin at the midpoint of m_gizmoEdge and
			/// its axis along m_gizmoNormal, so the normal must be computed before snapping.
			/// </summary>
			public void SnapExtrudeGizmoToSelection()
			{
				if (SubDExec.CurrentSelection != null)
				{
						ExtrudeDistanceGizmo.LocalPlacement = 
							new IwAxis2Placement(m_gizmoEdge.Evaluate(.5), m_gizmoNormal);
				}
			}

			public void SnapExtrudeWidthGizmoToSelection()
			{
				if (SubDExec.CurrentSelection != null)
				{

					ExtrudeWidthGizmo.LocalPlacement = 
						new IwAxis2Placement(m_gizmoEdge.Evaluate(.5), m_gizmoNormal);


					double gizmoSize = RecomputeGizmoRadius();

					ExtrudeWidthGizmo.Radius = gizmoSize;
				}
			}

			public override void SnapGizmoPlacements()
			{
				SnapExtrudeGizmoToSelection();
				SnapExtrudeWidthGizmoToSelection();
			}

			/// <summary>
			/// Same stepwise projection as the face extrude, but without edge-length rescaling and
			/// without TurnOffGizmoSnapInPropChange, so a change event raised by the new height may
			/// re-snap both gizmos mid-drag.
			/// </summary>
			public double UpdateExtrudeGizmo(IwObjectInWorld node, ExtrudeGizmo gizmo)
			{
				if (SubDExec.CurrentSelection == null)
				{
					return IwMath.BigDouble;
				}

				if (!MouseButtonHeld)
				{
					LastTransform = gizmo.LocalPlacement;
					MouseButtonHeld = true;
				}
				else
				{
					IwVector3d v1 = LastTransform.Origin;
					IwVector3d v2 = LastTransform.ZAxis;
					IwVector3d v3 = gizmo.LocalPlacement.Origin;

					// how much has it moved along that line??

					double p = 0.0;

					IwGU.LineClosestPoint(v1, v2, v3,
						out p);

					LastTransform = gizmo.LocalPlacement;

					WorkingCommand.ExtrudeHeightDistance =
						new Distance(WorkingCommand.ExtrudeHeightDistance, p);

					GeomObject.Invalidate(ValidationTypes.Cache | ValidationTypes.SelectionOnly |
						ValidationTypes.ClearSelection | ValidationTypes.Selection);
					GeomObject.Invalidate(ValidationTypes.Layout);
					Update();

					GlobalFramework.UICallback.RefreshPropertyGrid();
				}

				return (double)(WorkingCommand.ExtrudeHeightDistance.InUniversal());
			}

			/// <summary>
			/// Turns the scale gizmo's radius change into ExtrudeParameter, with the sign reversed.
			/// The step is divided by m_avgEdgeLength / ExtrudeParameter, so it grows with the
			/// current parameter. Example: edges averaging 2, a parameter of 50 and a RadiusDiff of
			/// 0.1 give a = 0.04 and del = -2.5, so the parameter becomes 47.5.
			/// </summary>
			public double UpdateExtrudeWidthGizmo(IwObjectInWorld node, ScaleGizmo gizmo)
			{
				try
				{
					TurnOffGizmoSnapInPropChange = true;

					if (SubDExec.CurrentSelection == null)
					{
						return 0;
					}

					if (!MouseButtonHeld)
					{
						LastTransform = gizmo.LocalPlacement;
						MouseButtonHeld = true;
					}
					else
					{
						// negative cause it changes direction of movement
						double del = -gizmo.RadiusDiff;

						// adjust del so it is the same over all
						// objects.  This routine gets the avg length
						// of the edges surrounding the selection.
						// Then del is adjusted to whatever makes
						// it the same regardless of how large the polys
						// are.
						{
							double a = m_avgEdgeLength / 1.0;

							a /= WorkingCommand.ExtrudeParameter;

							del /= a;
						}

						double newParam = (double)(WorkingCommand.ExtrudeParameter + del);

						// Keeps the parameter between 5 and 95: a result of 97 is stored as 95 and
						// a result of 3 as 5.
						if (newParam < 95 && newParam >= 5)
						{
							WorkingCommand.ExtrudeParameter =
								(double)(WorkingCommand.ExtrudeParameter + del);
						}
						else if (newParam < 5)
						{
							WorkingCommand.ExtrudeParameter = 5;
						}
						else if (newParam > 95)
						{
							WorkingCommand.ExtrudeParameter = 95;
						}

						GeomObject.Invalidate(ValidationTypes.Cache | ValidationTypes.SelectionOnly |
							ValidationTypes.ClearSelection | ValidationTypes.Selection);
						GeomObject.Invalidate(ValidationTypes.Layout);
						Update();

						GlobalFramework.UICallback.RefreshPropertyGrid();
					}
				}
				finally
				{
					TurnOffGizmoSnapInPropChange = false;
				}

				return (double)(WorkingCommand.ExtrudeParameter);
			}

			#endregion

			/// <summary>
			/// Estimates the extrude direction at one edge by running the same vertex-move
			/// computation an edge extrude uses. The edge's face and, if present, its radial face
			/// form one group, and moves are computed with a first distance of 1 and the command's
			/// normal and magnitude types. For each end vertex, the first returned edge starting at
			/// that vertex adds its vector; the sum is unitised, so (0,0,1) and (0,1,1) give (0,
			/// 0.447, 0.894).
			/// </summary>
			public IwVector3d ComputeAvgMovementNormalOfEdgeVerts(IwPolyEdge edge)
			{
                // mimic what will happen with extrude
                // to get movement normals of verts around this edge
                IwTGroups<IwPolyFace> polyFaces = new IwTGroups<IwPolyFace>();
                polyFaces.NewGroup();

                polyFaces.AddObjectToCurrentGroup(edge.GetPolyFace());
                if (edge.Radial != null)
                {
                    polyFaces.AddObjectToCurrentGroup(edge.Radial.GetPolyFace());
                }

                // use a movement description object to set it up
                IwVertexMovementDescription vmd = new IwVertexMovementDescription(
                IwMovementType.EdgeExtrude);
                vmd.NormalType = WorkingCommand.NormalComputationType;
                vmd.FirstMovementDistance = 1.0;
                vmd.MagnitudeType = WorkingCommand.ExtrudeEdgeType;

                // now get the vertex Data.. Goal here is to create the movement normals
                // edges store the normals for convenience
                Dictionary<IwPolyEdge, IwVector3d> edgeMoveValues =
                    new Dictionary<IwPolyEdge, IwVector3d>();

                IwPolyModelerFunctions.ComputeFaceGroupsVertexMoves(polyFaces,
                    vmd, edgeMoveValues, null);

                IwTArray<IwPolyVertex> edgeVertices = new IwTArray<IwPolyVertex>();
                edgeVertices.Add(edge.StartVertex);
                edgeVertices.Add(edge.EndVertex);

                // we want the avg of these normals
                IwVector3d normal = new IwVector3d();

                // now go through edgeVertices and save off edge move values
                Dictionary<IwPolyEdge, IwVector3d> edgeMoveValuesSel =
                    new Dictionary<IwPolyEdge, IwVector3d>();

                for (int i = 0; i < edgeVertices.Size; i++)
                {
                    IwPolyVertex vertex = edgeVertices[i];

                    // Dictionary enumeration order decides which edge is taken when several start
                    // at the same vertex; an end vertex with no such edge adds nothing to the sum.
                    foreach (IwPolyEdge pe in edgeMoveValues.Keys)
                    {
                        if (pe.StartVertex == vertex)
                        {
                            edgeMoveValuesSel.Add(pe, edgeMoveValues[pe]);
                            normal += edgeMoveValuesSel[pe];

                            break;
                        }
                    }
                }

                if (normal.LengthSquared() < IwMath.EffectiveZeroSquared)
                {
                    IwAssert.Fails();
                }

                normal.Unitize();

                return normal;
            }

		}

		/// <summary>
		/// Inserts edge loops with InsertLoopsCmd. A wheel sets NumberSegments, an extrude-style
		/// gizmo slides the loops through SlideParameter, and a second wheel sets PinchParameter;
		/// the pinch wheel is shown only when there is more than one segment. BeginMode rejects
		/// selections with more than two selected edges on any face.
		/// </summary>
		public class VPGAInsertLoopsCmdMode :
			VPGACommandModeDistributor.VPGAEditableCommandCmdMode<InsertLoopsCmd>
		{
			private bool gizmosInit = false;

			private IwVector2d lastMouseMove;

			public double lastLineParam = 0.0;

			private double lastX;

			/// <summary>
			/// Frame computed by SnapSectionNumGizmoToSelection and reused by the slide and pinch
			/// snaps, which is why the section snap runs first. It keeps its previous value when
			/// EdgesNormal is zero.
			/// </summary>
			private IwAxis2Placement Place;

			private MouseWheelGizmo NumSegmentsGizmo
			{
				get; set;
			}

			private ExtrudeGizmo SlideGizmo
			{
				get; set;
			}

			private MouseWheelGizmo PinchGizmo
			{
				get; set;
			}

			public bool MouseButtonHeld
			{
				get; set;
			}

			private IwAxis2Placement LastTransform
			{
				get; set;
			}

			public IwVector2d MouseDownPt
			{
				get; private set;
			}

			public override bool HasGizmos()
			{
				return true;
			}

			public override bool IsAnyGizmoSelected()
			{
				if (gizmosInit)
				{
					if (NumSegmentsGizmo.wheelSelected ||
						SlideGizmo.zTransformSelected ||
						PinchGizmo.wheelSelected)
					{
						return true;
					}
				}

				return false;
			}

			/// <summary>
			/// Needs at least two selected items. The slide gizmo's screen size is validated before
			/// the first snap, because the slide placement is offset by its radius.
			/// </summary>
			public override void InitGizmos()
			{
				if (SubDExec.CurrentSelection == null ||
					SubDExec.CurrentSelection.GetSelectionCount() < 2)
				{
					ErrorStartingMode = true;
					return;
				}

				NumSegmentsGizmo = new MouseWheelGizmo("ExtrudeSections", Global.OpenContext.GizmoObjContainer,
					GeomObject, 80, new MouseWheelGizmo.UpdatedCallback(UpdateWheelGizmo), false);

				SlideGizmo = new ExtrudeGizmo("SlideParameter",
					Global.OpenContext.GizmoObjContainer,
					GeomObject,
					new ExtrudeGizmo.UpdateExtrudeGizmoCallback(UpdateSlideGizmo));

				PinchGizmo = new MouseWheelGizmo("PinchParameter", Global.OpenContext.GizmoObjContainer,
					GeomObject, 20, new MouseWheelGizmo.UpdatedCallback(UpdatePinchGizmo), true);

				SlideGizmo.GizmoUnits =
					UICallbackClass.UnitType.InPercent;

				PinchGizmo.GizmoUnits =
					UICallbackClass.UnitType.InPercent;

				if (WorkingCommand.NumberSegments <= 1)
				{
					PinchGizmo.IsVisible = false;
				}

				SlideGizmo.ValidateScreenSize(Global.ActiveViewport);

				SnapGizmoPlacements();

				gizmosInit = true;
			}

			/// <summary>
			/// Each gizmo is checked independently. Typed values are truncated, so a slide of 12.9
			/// becomes 12. Segment and pinch counts are also floored at one here, though the pinch
			/// drag itself does not apply that floor.
			/// </summary>
			public override void SetSelectedGizmoValue(double val)
			{
				if (NumSegmentsGizmo.wheelSelected)
				{
					WorkingCommand.NumberSegments = Math.Max(1, (int)val);
					NumSegmentsGizmo.SetValue(WorkingCommand.NumberSegments);
				}

				if (SlideGizmo.zTransformSelected)
				{
					WorkingCommand.SlideParameter = (int)val;
				}

				if (PinchGizmo.wheelSelected)
				{
					WorkingCommand.PinchParameter = Math.Max(1, (int)val);
					PinchGizmo.SetValue(WorkingCommand.PinchParameter);
				}

				GeomObject.Invalidate(ValidationTypes.Cache | ValidationTypes.SelectionOnly |
					ValidationTypes.ClearSelection | ValidationTypes.Selection);
				Update();

				GlobalFramework.UICallback.RefreshPropertyGrid();
				SnapGizmoPlacements();
			}

			public override void MouseDown(object platformData)
			{
				IwMouseData mouseData = platformData as IwMouseData;

				Global.OpenContext.GizmoObjContainer.OnBegin(mouseData.X, mouseData.Y);

				MouseDownPt = new IwVector2d((double)mouseData.X, (double)mouseData.Y);

				lastX = (double)mouseData.X;
				lastMouseMove = new IwVector2d((double)mouseData.X, (double)mouseData.Y);
			}

			// we should now release anything dragged
			public override void MouseUp(object platformData)
			{
				// lastLineParam is reset on every release here, whichever gizmo was grabbed, so
				// each slide drag measures from its own start.
				if (Global.PlatformSettings.CommandGizmoEnabled)
				{
					SnapGizmoPlacements();
				}

				Global.OpenContext.GizmoObjContainer.OnEnd();
				MouseButtonHeld = false;

				// reset move param
				lastLineParam = 0.0;
			}

			/// <summary>
			/// Syncs the segment wheel after the base handler; it needs InitGizmos to have created
			/// the wheel, because the wheel is used without a null test.
			/// </summary>
			public override void OnCommandPropChange(object sender,
				System.ComponentModel.PropertyChangedEventArgs propChangeArg)
			{
				base.OnCommandPropChange(sender, propChangeArg);

				NumSegmentsGizmo.EditValue = WorkingCommand.NumberSegments;
			}

			public override void MouseMove(object platformData)
			{
				IwMouseData mouseData = platformData as IwMouseData;

				int x = mouseData.X;
				int y = mouseData.Y;

				double blendA = 1.0;

				blendA = 1.0 - IwMath.ComputeBlend(blendA, 2, 1, 1);

				Global.OpenContext.GizmoObjContainer.OnMove(x, y, blendA);

				lastMouseMove.Set((double)x, (double)y);

				if (!Global.PlatformSettings.CommandGizmoEnabled)
				{
					HideGizmos();
				}
				else
				{
					ShowGizmos();
				}
			}

			public override void Render(object platformData)
			{
				base.Render(platformData);
			}

			public override void HideGizmos()
			{
				if (NumSegmentsGizmo != null)
				{
					NumSegmentsGizmo.IsVisible = false;
				}

				if (SlideGizmo != null)
				{
					SlideGizmo.IsVisible = false;
				}

				if (PinchGizmo != null)
				{
					PinchGizmo.IsVisible = false;
				}
			}

			/// <summary>
			/// The pinch wheel is shown only when NumberSegments is above 1; the segment and slide
			/// gizmos are shown whenever they exist.
			/// </summary>
			public override void ShowGizmos()
			{
				if (NumSegmentsGizmo != null &&
					!NumSegmentsGizmo.IsVisible)
				{
					NumSegmentsGizmo.IsVisible = true;
				}

				if (SlideGizmo != null &&
					!SlideGizmo.IsVisible)
				{
					SlideGizmo.IsVisible = true;
				}

				if (PinchGizmo != null &&
					!PinchGizmo.IsVisible &&
					WorkingCommand.NumberSegments > 1)
				{
					PinchGizmo.IsVisible = true;
				}
			}

			public override void DeleteGizmos()
			{
				gizmosInit = false;

				if (NumSegmentsGizmo != null)
				{
					NumSegmentsGizmo.Dispose();
					NumSegmentsGizmo = null;
				}

				if (SlideGizmo != null)
				{
					SlideGizmo.Dispose();
					SlideGizmo = null;
				}

				if (PinchGizmo != null)
				{
					PinchGizmo.Dispose();
					PinchGizmo = null;
				}
			}

			public override void SnapGizmoPlacements()
			{
				SnapSectionNumGizmoToSelection();
				SnapSlideGizmoToSelection();
				SnapPinchGizmoToSelection();
			}

			/// <summary>
			/// Builds a frame at the loops' centre point whose Z follows EdgesNormal, by crossing
			/// that normal with UnitX, or with UnitY when the two are parallel, and then crossing
			/// back. An EdgesNormal along X makes the UnitX product zero, so UnitY is used. The
			/// frame is stored in Place and, carried into the node placement, given to the segment
			/// wheel.
			/// </summary>
			public void SnapSectionNumGizmoToSelection()
			{
				if (WorkingCommand.EdgesNormal == IwVector3d.Zero)
				{
					return;
				}

				if (SubDExec.CurrentSelection != null)
				{
					IwVector3d x, y, z;

					IwVector3d edgesNormal = WorkingCommand.EdgesNormal;
					edgesNormal.CrossProduct(IwVector3d.UnitX, out z);

					double n = z.Length();

					if (n > IwMath.EffectiveZeroSquareRoot)
					{
						edgesNormal.CrossProduct(IwVector3d.UnitX, out y);
					}
					else
					{
						edgesNormal.CrossProduct(IwVector3d.UnitY, out y);
					}

					y.Unitize();

					y.CrossProduct(WorkingCommand.EdgesNormal, out x);

					x.Unitize();

					Place = new IwAxis2Placement(WorkingCommand.EdgesCenterPt, x, y);

					NumSegmentsGizmo.LocalPlacement = Place;

					NumSegmentsGizmo.LocalPlacement =
						Place.TransformAxis2Placement(GeomObject.NodePlacement);

					NumSegmentsGizmo.OffsetAlongZAxisRelativeToGizmoSize = 1;
				}
			}

			/// <summary>
			/// Places the slide gizmo above the frame origin by 0.15 of its radius along the
			/// frame's Z axis, so a radius of 2 gives an offset of 0.3.
			/// </summary>
			public void SnapSlideGizmoToSelection()
			{
				if (SlideGizmo != null && SubDExec.CurrentSelection != null)
				{
					SlideGizmo.LocalPlacement = new IwAxis2Placement(
						Place.Origin + 0.15 * SlideGizmo.Radius * Place.ZAxis, Place.XAxis, Place.YAxis);

					// the radius may change with the screen size, so place it again
					SlideGizmo.ValidateScreenSize(Global.ActiveViewport);

					SlideGizmo.LocalPlacement = new IwAxis2Placement(
						Place.Origin + 0.15 * SlideGizmo.Radius * Place.ZAxis, Place.XAxis, Place.YAxis);
				}
			}

			/// <summary>
			/// The pinch wheel takes Place as it stands.
			/// </summary>
			public void SnapPinchGizmoToSelection()
			{
				if (SubDExec.CurrentSelection != null)
				{
					PinchGizmo.LocalPlacement = Place;
				}
			}

			/// <summary>
			/// The first call returns after setup; later calls floor the wheel at one and store the
			/// truncated count. One segment hides the pinch wheel here, and it reappears through
			/// ShowGizmos on a later move once there are more segments.
			/// </summary>
			public void UpdateWheelGizmo(IwObjectInWorld node, MouseWheelGizmo gizmo)
			{
				if (SubDExec.CurrentSelection == null)
				{
					return;
				}

				if (!MouseButtonHeld)
				{
					LastTransform = gizmo.LocalPlacement;
					MouseButtonHeld = true;
					return;
				}

				if (gizmo.EditValue < 1)
				{
					gizmo.EditValue = 1;
				}

				// number of segments
				int segs = Math.Max(1, (int)(gizmo.EditValue));

				WorkingCommand.NumberSegments = segs;

				if (WorkingCommand.NumberSegments == 1)
				{
					PinchGizmo.IsVisible = false;
				}

				GeomObject.Invalidate(ValidationTypes.Cache | ValidationTypes.SelectionOnly |
					ValidationTypes.ClearSelection | ValidationTypes.Selection);
				Update();

				GlobalFramework.UICallback.RefreshPropertyGrid();
			}

			/// <summary>
			/// Stores the truncated wheel value as PinchParameter without any floor, so a wheel
			/// value of -3.7 gives -3.
			/// </summary>
			public void UpdatePinchGizmo(IwObjectInWorld node, MouseWheelGizmo gizmo)
			{
				if (SubDExec.CurrentSelection == null)
				{
					return;
				}

				if (!MouseButtonHeld)
				{
					LastTransform = gizmo.LocalPlacement;
					MouseButtonHeld = true;
					return;
				}

				int pinch = (int)(gizmo.EditValue);

				WorkingCommand.PinchParameter = pinch;

				GeomObject.Invalidate(ValidationTypes.Cache | ValidationTypes.SelectionOnly |
					ValidationTypes.ClearSelection | ValidationTypes.Selection);
				Update();

				GlobalFramework.UICallback.RefreshPropertyGrid();
			}

			/// <summary>
			/// Measures the slide gizmo's offset along the drag's starting axis, because
			/// LastTransform is not advanced. It adds (int)(10 × step / radius) to SlideParameter,
			/// where the step is the change since lastLineParam. Example: a radius of 2 and a step
			/// of 0.5 add 2. A step of 0.15 gives 0.75, which truncates to 0, and because
			/// lastLineParam still moves on, that movement adds nothing later.
			/// </summary>
			public double UpdateSlideGizmo(IwObjectInWorld node, ExtrudeGizmo gizmo)
			{
				if (SubDExec.CurrentSelection == null)
				{
					return IwMath.BigDouble;
				}

				if (!MouseButtonHeld)
				{
					LastTransform = gizmo.LocalPlacement;
					MouseButtonHeld = true;
				}
				else
				{
					IwVector3d v1 = LastTransform.Origin;
					IwVector3d v2 = LastTransform.ZAxis;
					IwVector3d v3 = gizmo.LocalPlacement.Origin;

					double r = gizmo.Radius;

					// how much has it moved along that line??

					double p = 0.0;

					IwGU.LineClosestPoint(v1, v2, v3,
						out p);

					double del = p - lastLineParam;

					WorkingCommand.SlideParameter += (int)(10.0 * del / r);

					lastLineParam = p;

					GeomObject.Invalidate(ValidationTypes.Cache | ValidationTypes.SelectionOnly |
						ValidationTypes.ClearSelection | ValidationTypes.Selection);
					Update();

					GlobalFramework.UICallback.RefreshPropertyGrid();
				}

				return WorkingCommand.SlideParameter;
			}

			/// <summary>
			/// Accepts only an edge selection, then counts the selected edges on each face, on both
			/// sides of each edge. Example: three selected edges on one quad give that face a count
			/// of 3, which exceeds the limit of 2, so an error is shown and the mode stops. Any
			/// failure returns before base.BeginMode.
			/// </summary>
			public override void BeginMode(AbstractCommand workingCommand)
			{
				if (SubDExec.CurrentSelection == null)
				{
					ErrorStartingMode = true;
				}
				else
				{
					PolyEdgeSelection edgeSelection = SubDExec.CurrentSelection as
						PolyEdgeSelection;

					if (edgeSelection != null)
					{
						int maxEdgesPerFace = 2;

						IwTArray<IwPolyEdge> edges = edgeSelection.GetUniqueEdges();

						// count the selected edges on each face
						Dictionary<IwPolyFace, int> faceEdgeCounts = new Dictionary<IwPolyFace, int>();

						foreach (IwPolyEdge edge in edges)
						{
							IwPolyFace face = edge.GetPolyFace();

							if (face != null)
							{
								if (!faceEdgeCounts.ContainsKey(face))
								{
									faceEdgeCounts.Add(face, 1);
								}
								else
								{
									faceEdgeCounts[face] = faceEdgeCounts[face] + 1;
								}
							}

							IwPolyFace radialFace = null;

							if (edge.Radial != null && edge.Radial.PolyFace != null)
							{
								radialFace = edge.Radial.PolyFace;

								if (!faceEdgeCounts.ContainsKey(radialFace))
								{
									faceEdgeCounts.Add(radialFace, 1);
								}
								else
								{
									faceEdgeCounts[radialFace] = faceEdgeCounts[radialFace] + 1;
								}
							}

							if ((face != null && faceEdgeCounts[face] > maxEdgesPerFace) ||
								(radialFace != null && faceEdgeCounts[radialFace] > maxEdgesPerFace))
							{
								GlobalLibrary.GlobalCallback.DisplayError("Invalid selection, please select no more than " +
									maxEdgesPerFace + " edges per face. Canceling Insert Loops.");
								ErrorStartingMode = true;
								break;
							}
						}
					}
					else
					{
						ErrorStartingMode = true;
					}
				}

				if (ErrorStartingMode)
				{
					return;
				}

				base.BeginMode(workingCommand);
			}

			public override void EndMode()
			{
				base.EndMode();
			}

			public override void PauseMode()
			{
				base.PauseMode();
			}
		}

		/// <summary>
		/// Reuses all of the insert-loops mode and only reports itself as a one-and-done command.
		/// </summary>
		public class VPGAEdgeQuickConnectCmdMode : VPGAInsertLoopsCmdMode
		{
			public override bool IsOneAndDoneCommand()
			{
				return true;
			}
		}

		/// <summary>
		/// Shows a SetAttributesAutoCmd in the property grid and turns on the object's
		/// mesh-property display while the mode is active. It derives from AbstractCommandMode
		/// directly, so none of the gizmo handling above applies.
		/// </summary>
		public class VPGASetAttributesCmdMode : AbstractCommandMode
		{
			private SetAttributesAutoCmd WorkingCommand
			{
				get; set;
			}

			/// <summary>
			/// True when mesh-property display was off at entry, so EndMode switches it off again
			/// only in that case; if it was already on, it stays on.
			/// </summary>
			private bool TemporaryPropertiesDisplay
			{
				get; set;
			}

			private Button ButtonSetAuto
			{
				get; set;
			}

			public override void BeginMode(AbstractCommand workingCommand)
			{
				base.BeginMode(workingCommand);

				// show the mesh properties while this mode is active
				TemporaryPropertiesDisplay = !SubDObject.DisplayMeshProperties;
				SubDObject.DisplayMeshProperties = true;

				WorkingCommand = new SetAttributesAutoCmd(SubDExec);

				GlobalFramework.UICallback.SetPropertyGridObject(WorkingCommand, "Set Attributes", false);
			}

			/// <summary>
			/// Sends the current command and starts a new one in its place, so the next send begins
			/// from fresh state, then invalidates the object's geometry and repaints all views.
			/// </summary>
			private void btnSetAuto_Click(object sender, System.Windows.RoutedEventArgs e)
			{
				WorkingCommand.Send();

				WorkingCommand = new SetAttributesAutoCmd(SubDExec);

				SubDObject.Invalidate(ValidationTypes.Geometry);
				Global.RepaintAllViews();
			}

			public override void EndMode()
			{
				if (TemporaryPropertiesDisplay)
				{
					SubDObject.DisplayMeshProperties = false;
				}

				base.EndMode();
			}

			/// <summary>
			/// Empty override, so this event does nothing in this mode.
			/// </summary>
			public override void Excape()
			{
			}

			/// <summary>
			/// Clears previous selection hits and picks any sub-object type under the click; when
			/// something is hit, it asks for the closest hit.
			/// </summary>
			public override void MouseClick(object platformData)
			{
				IwMouseData mouseData = platformData as IwMouseData;

				Global.ClearSelectionHits();

				bool picked = SubDObject.Pick(IwSubObjectFilterType.All, mouseData.X, mouseData.Y);

				if (picked)
				{
					Global.GetClosestSelectionHit();
				}
			}

			/// <summary>
			/// Empty override, so pointer movement does nothing in this mode.
			/// </summary>
			public override void MouseMove(object platformData)
			{
			}
		}

		/// <summary>
		/// Only switches the property grid into and out of an import-reference state, passing a
		/// null object with the name ImportReferenceOn or ImportReferenceOff. It reports an execute
		/// count of 0 and ignores the escape event.
		/// </summary>
		public class VPGAImportReferenceSurfaceCmdMode : AbstractCommandMode
		{
			public override void BeginMode(AbstractCommand workingCommand)
			{
				base.BeginMode(workingCommand);

				GlobalFramework.UICallback.SetPropertyGridObject(null, "ImportReferenceOn", false);
			}

			public override void EndMode()
			{
				GlobalFramework.UICallback.SetPropertyGridObject(null, "ImportReferenceOff", false);

				base.EndMode();
			}

			public override int GetCommandExecuteCount()
			{
				return 0;
			}

			public override void Excape()
			{
			}
		}
	}
}
