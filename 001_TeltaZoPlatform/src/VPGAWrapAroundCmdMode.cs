/*
 * Lets the user draw curves on the edit object or its reference geometry and rebuilds wrap-around
 * faces from them. MouseDown decides from the first pick whether background geometry is in use.
 * MouseMove collects snapped points and rebuilds a preview currentCurve. MouseUp either handles a
 * two-click pick or commits the dragged curve into bSplineCurves. Each commit, and each Backspace,
 * undoes the previous command run and sends it again, but only with three or more curves.
 * BeginMode must run first because it creates autoFillCmd, and once surfaceCreated is set every
 * mouse handler returns at once.
 */
using System;
using System.ComponentModel;

using TeltaZo.SubdivisionLibrary;
using TeltaZo.IwGeometry;
using TeltaZo.Poly;
using TeltaZo.Power;

namespace TeltaZo.Platform
{
    /// <summary>
    /// The curve list, picked points, preview curve and surfaceCreated latch are inherited members;
    /// this class adds the wrap-around command and the click and drag rules that feed it.
    /// </summary>
    public class VPGAWrapAroundCmdMode : VPGAFaceGridCmdMode
    {
        /// <summary>
        /// Replaced with a new instance on every BeginMode, shown in the property grid, and rerun
        /// through PublicUndoInternal followed by Send whenever the curve list changes.
        /// </summary>
        public WrapAroundCmd autoFillCmd = null;

        /// <summary>
        /// Used only by the plane-cut curve builder on the two-click background path.
        /// </summary>
        double drawnCurveTolerance = 0.00001;

        /// <summary>
        /// The setter stores any value without a range check and then refreshes the grid; the Param
        /// default of 6 matches the field initializer.
        /// </summary>
        [Browsable(true)]
        [Category("Auto Fill Grid Parameters")]
        [DisplayName("numberRows")]
        [Description("")]
        [Power.Param(Title = "number Rows", Default = (int)6)]
        public int NumRows
        {
            get
            {
                return numRows;
            }
            set
            {
                numRows = value;
                GlobalFramework.UICallback.RefreshPropertyGrid();
            }
        }

		private int numRows = 6;

        /// <summary>
        /// Like NumRows, stored as given, with a Param default of 8 matching the field.
        /// </summary>
        [Browsable(true)]
        [Description("")]
        [Category("Auto Fill Grid Parameters")]
        [DisplayName("numberCols")]
        [Power.Param(Title = "number Cols", Default = (int)8)]
        public int NumCols
        {
            get
            {
                return numCols;
            }
            set
            {
                numCols = value;
                GlobalFramework.UICallback.RefreshPropertyGrid();
            }
        }

        private int numCols = 8;

        IwTArray<IwPolyFace> oldFaces = new IwTArray<IwPolyFace>();

        /// <summary>
        /// Overwritten on each MouseUp with the world-space ray through the cursor, so SetParams
        /// always receives the direction of the latest release.
        /// </summary>
        IwVector3d viewVector = new IwVector3d();
        IwVector3d viewPoint = new IwVector3d();

        /// <summary>
        /// Clears curves and points, binds a fresh command to SubDExec and creates brepToCreate
        /// only if it does not exist yet, so a brep kept from an earlier session is reused.
        /// </summary>
        public override void BeginMode(AbstractCommand workingCommand)
		{
            surfaceCreated = false;
            bSplineCurves.ReSet();
            SelectedPoints.ReSet();
            autoFillCmd = new WrapAroundCmd(SubDExec);
            GlobalFramework.UICallback.SetPropertyGridObject(autoFillCmd, null, false);
            if (brepToCreate == null)
            {
                brepToCreate = new IwPolyBrep(IwMath.EffectiveZero);
            }

            // The handler is attached to the new instance each time, because the earlier command
            // object is dropped.
            autoFillCmd.PropertyChanged += OnCommandPropChange;

            Global.RepaintAllViews();
		}

        /// <summary>
        /// A grid edit updates the command and invalidates every validation flag except the one
        /// removed by the XOR, then repaints without resending.
        /// </summary>
        public override void OnCommandPropChange(Object sender, PropertyChangedEventArgs propChangeArg)
        {

            autoFillCmd.Update();
            SubDObject.Invalidate(ValidationTypes.ALL ^ (ValidationTypes)32);

            Global.RepaintAllViews();
        }

        /// <summary>
        /// Reports one pending execution unless the subdivision object is empty.
        /// </summary>
        public override Int32 GetCommandExecuteCount()
        {
            if (EmptySubd())
            {
                return 0;
            }
            return 1;
        }

        /// <summary>
        /// The mesh notification and invalidation run even when SendWithEnoughCurves declined to
        /// send, for example with only two curves.
        /// </summary>
        public override void SendCommand()
        {
            SendWithEnoughCurves();

            SubDExec.OnMeshModified(GeomOperationTypes.ALL ^ GeomOperationTypes.SUBD_GEOM);
            SubDObject.Invalidate(ValidationTypes.ALL ^ (ValidationTypes)32);

            // surfaceCreated is only raised here; it is lowered again only by Backspace in
            // KeyDown.
            if (autoFillCmd.surfaceCreated)
            {
                surfaceCreated = true;
            }
            Global.RepaintAllViews();
        }

        /// <summary>
        /// Sends the wrap-around command when there are three or more curves; returns whether it
        /// was sent.
        /// </summary>
        private bool SendWithEnoughCurves()
        {
            // wrap around command require at least 3 curves
            if (bSplineCurves.GetSize() <= 2)
                return false;

            // pixelSize holds the value MouseMove last computed, or 0 if it never ran with two
            // clicked points.
            autoFillCmd.pixelSize = pixelSize;
            autoFillCmd.SetParams(bSplineCurves, viewPoint, viewVector);
            autoFillCmd.Send();
            return true;
        }

        /// <summary>
        /// Moves every face collected from brepToCreate into the control mesh of the current edit
        /// object, then detaches the command from the property grid.
        /// </summary>
        public override void EndMode()
        {
            currentCurve = null;
            alreadyClicked = false;
            oldFaces.ReSet();
            VPGASubDObject subd = (VPGASubDObject)Global.GetEditObject();
            IwTArray<IwPolyFace> removedFaces = new IwTArray<IwPolyFace>();
            brepToCreate.GetPolyFaces(removedFaces);
            brepToCreate.MoveFaces(removedFaces, subd.SubDExec.ControlMesh);

            GlobalFramework.UICallback.SetPropertyGridObject(null, null, false);
            GlobalFramework.UICallback.RefreshPropertyGrid();

            // since we are ending the action, we want to remove the wrap around brep.
            // This way we can later execute the command again and it will restart at the same state.
            Global.RepaintAllViews();
        }

        /// <summary>
        /// Sample count passed to both reference-geometry curve builders in MouseUp.
        /// </summary>
        int lSampleNum = 50;
        /// <summary>
        /// Records one snapped point and sets alreadyClicked, so later moves replace the trailing
        /// point instead of appending. MouseUp calls it when a release lands within 2 pixels of the
        /// press and two points are not yet selected.
        /// </summary>
        public override void MouseClick(Object platformData)
        {
            if (surfaceCreated)
            {
                return;
            }

			alreadyClicked = true;

            IwMouseData mouseData = platformData as IwMouseData;

            mouseDownX = mouseData.X;
            mouseDownY = mouseData.Y;
            MouseIsDown = true;
            IwProjectionPlaneType projectOntoWorkingPlane = IwProjectionPlaneType.NONE;
            FirstPoint = false;
            IwSelectionType selToUse = IwSelectionType.SELECT_POLYGONS;
            // the first point needs to be snapped to reference geometry if it is available
            Global.ClearSelectionHits();
            if (SubDObject.ReferenceGeometry != null)
            {
                selToUse = IwSelectionType.SELECT_POLYGONS_REFERENCE;
            }
            Selection selection = new Selection(mouseData.X, mouseData.Y, projectOntoWorkingPlane, selToUse, Global.ActiveViewport);
            IwSelectedPoint point = selection.PickAndSnap(SubDObject.SnappingParameters, SelectedPoints);
            SelectedPoints.Add(point);
            // A pick with no object hit switches the session to background-geometry handling.
            if (point.objectHit == null)
            {
                wrapAroundGeomFlag = true;
            }
        }

        /// <summary>
        /// Scales a point-to-point distance into a curve tolerance; for example, points 20 units
        /// apart give 20 × 0.1 = 2.
        /// </summary>
        public Double dToleranceScale = 0.1;
        bool wrapAroundGeomFlag = false;

        /// <summary>
        /// Stores the release ray, then separates a click (press and release within 2 pixels on
        /// each axis) from the end of a drag and handles each.
        /// </summary>
        public override void MouseUp(Object platformData)
        {
            if (surfaceCreated)
            {
                return;
            }
            IwMouseData mouseData = platformData as IwMouseData;
            IwVector3d pickPoint = new IwVector3d();
            IwVector3d pickVector = new IwVector3d();

            Global.ActiveViewport.CreateWorldSpaceRay64(mouseData.X, mouseData.Y, out pickPoint, out pickVector);

            viewVector = pickVector;
            viewPoint = pickPoint;

            int screenX = mouseData.X;
            int screenY = mouseData.Y;
            int lastScreenX = this.lastScreenX;
            int lastScreenY = this.lastScreenY;
            int screenXDiff = Math.Abs(screenX - lastScreenX);
            int screenYDiff = Math.Abs(screenY - lastScreenY);

            //if close to the last click, just return
            if (screenXDiff + screenYDiff < 5)
            {
                return;
            }

            int clickXDif = Math.Abs(screenX - mouseDownX);
            int clickYDif = Math.Abs(screenY - mouseDownY);
            // Click path. The first click adds a point through MouseClick; MouseMove then keeps a
            // second, cursor-following point, and the next click finds exactly two points.
            if (clickXDif < 2 && clickYDif < 2)
            {
                // check to see if two points are selected

                if (SelectedPoints.Size == 2)
                {
                    // With a hit on real geometry, a curve is traced across the reference mesh
                    // between the two points, and it is added only if one was produced.
                    if (!wrapAroundGeomFlag)
                    {
                        // calculate the distance between the two selected points
                        double dist = SelectedPoints[0].point.DistanceBetween(SelectedPoints[1].point);
                        // calculate the tolerance for curve on mesh 
                        Double dTolerance = dist * dToleranceScale;

                        IwBSplineCurve crv = IwDrawReferenceGeometryUtility.CreateSplineCurveOnReferenceMeshFromTwoPoints(SelectedPoints[0], SelectedPoints[1],
                            SubDObject.SubDExec.ReferenceGeometry, dTolerance, lSampleNum);
                        if (crv != null)
                        {
                            bSplineCurves.Add(crv);
                        }
                    }
                    else
                    {
                        IwTArray<IwBSplineCurve> crosscurves = new IwTArray<IwBSplineCurve>();
                        IwTArray<bool> curveType = new IwTArray<bool>();
                        // Background path: plane-cut curves are built between the points, and a
                        // result is used only on success with matching curve and flag counts.
                        IwStatus status = IwDrawReferenceGeometryUtility.CreatePlaneCutWrapAroundCurvesFromTwoSelectedPoints(SelectedPoints[0],
                            SelectedPoints[1], SubDObject.SubDExec.ReferenceGeometry,
                            lSampleNum, drawnCurveTolerance,
                            SubDObject.SnappingParameters, crosscurves, curveType, 0.1);
                        if (status == IwStatus.IW_SUCCESS && crosscurves.Size > 0 && crosscurves.Size == curveType.Size)
                        {
                            Int32 cclosecurves = 0;
                            // With several candidates, the longest one over its full natural
                            // interval is chosen; cclosecurves stays 0 when there is only one.
                            if (crosscurves.Size > 1)
                            {
                                Double maxLength = 0;
                                for (Int32 i = 0; i < crosscurves.Size; i ++)
                                {
                                    Double crossLength;
                                    crosscurves[i].Length(new IwExtent1d(crosscurves[i].NaturalInterval.Min, crosscurves[i].NaturalInterval.Max),
                                        IwMath.EffectiveZero, out crossLength);
                                    if (maxLength < crossLength)
                                    {
                                        maxLength = crossLength;
                                        cclosecurves = i;
                                    }
                                }
                            }

                            if (crosscurves.Size > 0)
                            {
                                // The flag paired with the chosen curve decides whether it is
                                // accepted or the gap message is shown.
                                if (curveType[cclosecurves])
                                {
                                    bSplineCurves.Add(crosscurves[cclosecurves]);
                                }
                                else
                                {
                                    System.Windows.MessageBox.Show("The gap is too big to create cross curve");
                                }

                            }
                        }
                    }
                    // Clears the pick state and reruns the command. currentCurve is then null, so
                    // the check below returns after repainting.
                    alreadyClicked = false;
                    SelectedPoints.ReSet();
                    wrapAroundGeomFlag = false;
                    autoFillCmd.PublicUndoInternal();
                    SendCommand();
                    currentCurve = null;
                    Global.RepaintAllViews();
                }
                else
                {
                    MouseClick(platformData);
                }
            }


            // There is nothing to commit when no preview was built, for example after hovering
            // without a pressed button or after a handled click.
            if (currentCurve == null)
            {
                GlobalFramework.UICallback.RepaintMainWindow();
                return;
            }

            // A drag in background mode discards its points without adding a curve, but the
            // command is still rerun below.
            if (wrapAroundGeomFlag)
            {
                SelectedPoints.ReSet();
            }
            else
            {
                // Drags of more than six points are tested for breaks. The tolerance is 0.1 of the
                // distance between the first and last points, so endpoints 50 units apart give 5.
                Int32 cPt = SelectedPoints.Size;
                // check to see if the distance between the front and end points is less than tolerance
                if (cPt > 6)
                {
                    // collect selectedpoints for testing connecteness
                    IwTArray<IwVector3d> testPoints = new IwTArray<IwVector3d>();
                    testPoints.SetSize(cPt);
                    for (Int32 i = 0; i < SelectedPoints.Size; i++)
                    {
                        testPoints[i] = SelectedPoints[i].point;
                    }
                    double dist = testPoints.GetFirst().DistanceBetween(testPoints.GetLast());
                    // calculate the tolerance for curve on mesh 
                    Double dTolerance = dist * dToleranceScale;
                    // get the front group points and calculate the curve from them
                    IwTGroups<IwSelectedPoint> testGroup = new IwTGroups<IwSelectedPoint>();
                    IwDrawReferenceGeometryUtility.GetFrontConnectedSelectedPoints(dTolerance, SelectedPoints, testGroup);
                    // if there is more than one group that means that the gap is too big
                    if (testGroup.Size != 1)
                    {
                        System.Windows.MessageBox.Show("The gap is too big to create a curve");
                    }
                    else
                    {
                        // EndIndex is treated as one past the group's last point, so countPt
                        // equals EndIndex minus StartIndex.
                        Int32 startIdx = testGroup.StartIndex(0);
                        Int32 endIdx = testGroup.EndIndex(0) - 1;
                        Int32 countPt = endIdx - startIdx + 1;
                        // if the two counts match that means that everything is connected
                        if (testPoints.Size == countPt)
                        {
                            bSplineCurves.Add(currentCurve);
                        }
                        else
                        {
                            // calculate the curve from the connected points
                            IwTArray<IwVector3d> controlPoints = new IwTArray<IwVector3d>();
                            controlPoints.SetSize(countPt);
                            for (Int32 i = 0; i < countPt; i++)
                            {
                                controlPoints[i] = testGroup[i].point;
                            }
                            if (currentCurve != null)
                            {
                                currentCurve.Dispose();
                                currentCurve = null;
                            }
                            IwBSplineCurve.CreateApproximatingCurve(4 + controlPoints.Size / 3, IwCurveParameterizationType.CENTRIPETAL, 3, 3, controlPoints, null, null, null, out currentCurve, false);
                            bSplineCurves.Add(currentCurve);
                        }
                    }
                }
                else
                {
                    // Drags of up to six points are added without a connectivity test.
                    bSplineCurves.Add(currentCurve);
                }
                SelectedPoints.ReSet();
            }
            // Undoing first removes the faces of the previous run, so the resend rebuilds from the
            // whole current list instead of adding to old faces.
            autoFillCmd.PublicUndoInternal();
            SendCommand();
            // Only the reference is dropped, not disposed, because bSplineCurves now holds the
            // curve.
            currentCurve = null;
            Global.RepaintAllViews();
        }

        /// <summary>
        /// A right button calls Excape. Otherwise the press position is recorded and snap hints are
        /// reset, and while fewer than two points exist a pick sets wrapAroundGeomFlag. The picked
        /// point itself is not stored; MouseMove or MouseClick adds points.
        /// </summary>
        public override void MouseDown(Object platformData)
        {
            if (surfaceCreated)
            {
                return;
            }
            IwMouseData mouseData = platformData as IwMouseData;

            if (mouseData.Event != null && mouseData.Event.RightButton == System.Windows.Input.MouseButtonState.Pressed || mouseData.RightButton == true)
            {
                Excape();
                return;
            }
            ParallelSnapEdge = null;
            AngleSnapEdge = null;
            ParallelAndPurpendicular = false;
            AxisSnapped = false;

            IwProjectionPlaneType ProjectOntoWorkingPlane = IwProjectionPlaneType.NONE;
			mouseDownX = mouseData.X;
			mouseDownY = mouseData.Y;
			MouseIsDown = true;
            if (SelectedPoints.Size < 2)
            {
                FirstPoint = false;
                IwSelectionType selToUse = IwSelectionType.SELECT_POLYGONS;
                // the first point needs to be snapped to reference geometry if it is available
                Global.ClearSelectionHits();
                if (SubDObject.ReferenceGeometry != null)
                {
                    selToUse = IwSelectionType.SELECT_POLYGONS_REFERENCE;
                }
                Selection selection = new Selection(mouseData.X, mouseData.Y, ProjectOntoWorkingPlane, selToUse, Global.ActiveViewport);
                IwSelectedPoint point = selection.PickAndSnap(SubDObject.SnappingParameters, SelectedPoints);
                if (point.objectHit == null)
                {
                    // it is possible that som background geometry was selected, thus if the projection is NONE
                    // then we are using background geometry
                    wrapAroundGeomFlag = true;
                }
                else if (point.objectHit != null)
                {
                    wrapAroundGeomFlag = false;
                }

                Global.RepaintAllViews();
            }
		}

        /// <summary>
        /// Shift is tested first, so Shift with Backspace only toggles CreateFacesButton.
        /// </summary>
        public override void KeyDown(Object platformData)
		{
			if (Power.WindowsInterface.NativeMethods.IsKeyDown(Power.WindowsInterface.WindowsKey.ShiftKey))
			{
                CreateFacesButton = !CreateFacesButton;
			}
			else if(Power.WindowsInterface.NativeMethods.IsKeyDown(Power.WindowsInterface.WindowsKey.Back))
			{
				currentCurve = null;
                if (bSplineCurves.Size > 0)
                {
                    // The last curve is removed, then the command is undone and re-sent only when
                    // three or more curves remain; otherwise surfaceCreated is cleared, which
                    // re-enables drawing.
                    bSplineCurves.RemoveLast();
                    // remove the command and execute it again in order to take away the unwanted 
                    // faces.
                    autoFillCmd.PublicUndoInternal();
                    surfaceCreated = SendWithEnoughCurves() && autoFillCmd.surfaceCreated;
                }
				// These notifications and refreshes run even when no curve was left to remove.
				SubDExec.OnMeshModified(GeomOperationTypes.ALL ^ GeomOperationTypes.SUBD_GEOM);
                SubDObject.Invalidate(ValidationTypes.ALL ^ (ValidationTypes)32);
				GlobalFramework.UICallback.RefreshPropertyGrid();
				GlobalFramework.UICallback.RepaintMainWindow();
			}

        }
        public override void KeyUp(Object platformData)
        {
        }
        IwMouseData lastMouseData;

        int lastScreenX;
        int lastScreenY;
        /// <summary>
        /// World size of one pixel at the first selected point, computed in MouseMove while two
        /// clicked points exist, and kept until the next such computation.
        /// </summary>
        public Double pixelSize = 0;
        /// <summary>
        /// Set on press and in MouseClick, and compared with the release position to detect a
        /// click.
        /// </summary>
        int mouseDownX;
        int mouseDownY;

        /// <summary>
        /// While drawing, each move snaps the cursor, updates SelectedPoints according to the click
        /// or drag state, and rebuilds the preview curve when the left button is held.
        /// </summary>
        public override void MouseMove(Object platformData)
        {
            if (surfaceCreated)
            {
                return;
            }
            IwMouseData mouseData = platformData as IwMouseData;
            GlobalFramework.UICallback.DisableSWSelection();
            IwSelectionType selToUse = IwSelectionType.SELECT_POLYGONS;
            if (SubDObject.ReferenceGeometry != null)
            {
                selToUse = IwSelectionType.SELECT_POLYGONS_REFERENCE;
            }
            IwProjectionPlaneType ProjectOntoWorkingPlane = IwProjectionPlaneType.NONE;

            // Move mode is handed off before any point is picked or stored.
            if (s_InMoveMode)
            {
                ProcessMouseMoveInMoveMode(mouseData);
                return;
            }

            Global.ClearSelectionHits();

            IwSelectedPoint point;

            Selection selection = new Selection(mouseData.X, mouseData.Y, ProjectOntoWorkingPlane, selToUse, Global.ActiveViewport);
            point = selection.PickAndSnap(SubDObject.SnappingParameters, SelectedPoints);

            // Off-geometry positions are ignored, unless the session began on background geometry.
            if (point.objectHit == null && !wrapAroundGeomFlag)
            {
                // we need to clear the highlight of the reference geometry
                ClearAlternateSelections(SubDObject);
                return;
            }

            // Click mode: after the first click the list keeps at most two points, with the second
            // following the cursor.
            if (alreadyClicked)
            {
                if (SelectedPoints.Size > 1)
                {
                    pixelSize = Global.ActiveViewport.GetOnePixelSizeInWorldSpace(SelectedPoints[0].point);
                    SelectedPoints.RemoveLast();
                }
                SelectedPoints.Add(point);
            }
            else if (
                (mouseData.Event != null && mouseData.Event.LeftButton == System.Windows.Input.MouseButtonState.Pressed) ||(mouseData.LeftButton)
                )
            {
                // Drag mode: the first two points are added freely, the second only while
                // FirstPoint is false. Later points need more than minPixDist in summed x and y
                // pixels from the next-to-last point, and adding the third sets DraggingMouse.
                if (SelectedPoints.GetSize() == 0)
                {
                    SelectedPoints.Add(point);
                }
                else if ((SelectedPoints.Size == 1) && !FirstPoint)
                {
                    SelectedPoints.Add(point);
                }
                else if (SelectedPoints.Size > 1)
                {
                    Int32 testPixelDist = (Int32)(Math.Abs(point.screenX - SelectedPoints.GetNextToLast().screenX) + Math.Abs(point.screenY - SelectedPoints.GetNextToLast().screenY));
                    if ((SelectedPoints.Size > 2) && (testPixelDist > minPixDist))
                    {
                        SelectedPoints.Add(point);
                    }
                    else if ((SelectedPoints.Size <= 2) && (testPixelDist > minPixDist))
                    {
                        SelectedPoints.Add(point);
                        DraggingMouse = true;
                    }
                }
            }

            if (SelectedPoints.Size > 1)
            {
                if ((mouseData.Event != null && mouseData.Event.LeftButton == System.Windows.Input.MouseButtonState.Pressed) ||(mouseData.LeftButton))
                {
                    // collect selectedpoints for testing connecteness
                    IwTArray<IwVector3d> testPoints = new IwTArray<IwVector3d>();
                    // Consecutive points closer than EffectiveZeroSquareRoot are dropped, so
                    // repeated snaps to one spot do not feed duplicate points to the curve
                    // fitters.
                    foreach (IwSelectedPoint pt in SelectedPoints)
                    {
                        if (testPoints.Size > 0)
                        {
                            double dist = testPoints.GetLast().DistanceBetween(pt.point);
                            if (dist < IwMath.EffectiveZeroSquareRoot)
                            {
                                continue;
                            }
                        }
                        testPoints.Add(pt.point);
                    }

                    // The preview is rebuilt from scratch on every move, so the earlier one is
                    // disposed first.
                    if (currentCurve != null)
                    {
                        currentCurve.Dispose();
                        currentCurve = null;
                    }

                    // The curve type depends on the point count: 2 gives a degree-3 line segment,
                    // 3 to 6 an interpolating curve, and 7 or more an approximating curve with 4 +
                    // n/3 control points, so 12 points give 8.
                    if (testPoints.Size >= 2)
                    {
                        if (testPoints.Size > 6)
                        {
                            IwBSplineCurve tmpCurve;
                            IwBSplineCurve.CreateApproximatingCurve(4 + testPoints.Size / 3, IwCurveParameterizationType.CENTRIPETAL, 3, 3, testPoints, null, null, null, out tmpCurve, false);
                            currentCurve = tmpCurve;
                        }
                        else if (testPoints.Size > 2)
                        {
                            
                            IwBSplineCurve tmpCurve;
                            IwBSplineCurve.CreateInterpolatingCurve(IwCurveParameterizationType.CENTRIPETAL, 3, 3, testPoints, null, null, true, out tmpCurve);
                            currentCurve = tmpCurve;
                        }
                        else
                        {
                            IwBSplineCurve tmpCurve;
                            IwBSplineCurve.CreateLineSegment(3, testPoints[0],testPoints[1], out tmpCurve);
                            currentCurve = tmpCurve;
                        }
                    }
                }
            }

            lastMouseData = mouseData;
            ClearAlternateSelections(SubDObject);
            Global.RepaintAllViews();
        }
    }
}
