/*
 * Drives an interactive three-click bend of a subdivision object. The first click fixes a base
 * point on a camera-facing plane through the object's placement origin. The second click fixes the
 * bend axis and builds the bendSpace frame, and mouse moves in between keep replacing the last
 * entry of SelectedPoints with a live cursor point. Once three points exist, each move snaps the
 * arc point, feeds all three to bendObject and replaces the previous bend on the undo stack, so
 * only one bend operation stays applied. The third click creates two gizmos whose callbacks repeat
 * that snap, rebuild and resend cycle, while Render draws guides and the arc from the same shared
 * points.
 */
using System;
using Primitives = TeltaZo.IwGeometry.Primitives;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using TeltaZo.IwGeometry;
using TeltaZo.SubdivisionLibrary;
using TeltaZo.SubdivisionLibrary.CommandStack;
using TeltaZo.Power;
using TeltaZo.Poly;

namespace TeltaZo.Platform
{
    public class VPGABendTransformCmdMode : VPGAPointCollectionCmdMode
    {
        /// <summary>
        /// Count of committed left clicks, 0 to 3. It selects which plane MouseMove projects onto,
        /// what Render draws and what MouseDown does next; a right click resets it to 0.
        /// </summary>
        [Browsable(false)] 
        private int numPointsPicked;
        /// <summary>
        /// 0 until the first bend has been sent, then 1. Later sends undo the previous operation
        /// first, and GetCommandExecuteCount reports this value.
        /// </summary>
        private int hasExecuted;
        /// <summary>
        /// Screen position of the last processed mouse move; it is not updated when a move is
        /// consumed by a gizmo.
        /// </summary>
        private IwVector2d lastMouseMove;
        /// <summary>
        /// Refreshed on every Render and used there to choose where the one-pixel size is measured.
        /// </summary>
        private IwExtent3d bBox;
        /// <summary>
        /// Point and unit normal of the picking plane fixed by the first click: the plane passes
        /// through the base point and faces back along that click's camera ray.
        /// </summary>
        private IwVector3d planePoint;
        private IwVector3d planeNormal;
        /// <summary>
        /// Frame with its origin at the base point and X toward the second point. Snap directions
        /// are expressed in it, so points are inverted into it before snapping and transformed back
        /// afterwards.
        /// </summary>
        private IwAxis2Placement bendSpace;
        /// <summary>
        /// Set by ImplementSnapping when the arc point was moved onto a snap line; Render then
        /// draws a dotted guide to it.
        /// </summary>
        bool angleSnapCheck;
        /// <summary>
        /// Snap angle in whole degrees, copied from bendObject. It must be nonzero, because
        /// UpdateSnapDirectionVectors divides 180 by it.
        /// </summary>
        int snapAngle;
        /// <summary>
        /// Unit directions in the bend-space XY plane at multiples of half the snap angle on both
        /// sides of X, rebuilt whenever snapAngle changes.
        /// </summary>
        IwTArray<IwVector3d> snapDirectionVectors = new IwTArray<IwVector3d>();
        /// <summary>
        /// True only between a successful InitGizmos and DeleteGizmos; IsAnyGizmoSelected relies on
        /// it so that it never touches null gizmos.
        /// </summary>
        bool gizmosInit;
        /// <summary>
        /// Drags the arc point; its callback resnaps and rebends, then the gizmo is moved back onto
        /// the snapped point.
        /// </summary>
        private TransformGizmo arcPointGizmo { get; set; }
        /// <summary>
        /// Drags the base point, carrying the other two points along by their offsets.
        /// </summary>
        private TransformGizmo basePointGizmo { get; set; }
        
        IwTArray<IwPolyVertex> verticesInPolyBrep = new IwTArray<IwPolyVertex>();


        /// <summary>
        /// Bend operation that receives the three points. It is created anew in each BeginMode, and
        /// its property changes reach OnCommandPropChange.
        /// </summary>
        [Browsable(false)]
        public BendSelectedCmd bendObject { get; set; }

        public VPGABendTransformCmdMode() : base()
        {

        }

        /// <summary>
        /// Sends the bend directly, without the undo-first step used during interactive edits.
        /// </summary>
        public override void SendCommand()
        {
            bendObject.Send();
        }

        public override int GetCommandExecuteCount()
        {
            return hasExecuted;
        }

        /// <summary>
        /// Rebuilds the directions from snapAngle. With 30, halfAngle is 15 degrees and the loop
        /// runs i = 1..6, adding ±15, ±30 up to ±90 degrees, twelve vectors in all. Integer
        /// division makes an angle that does not divide 180 stop short (40 gives ±20 to ±80), and
        /// angles over 180 give no directions.
        /// </summary>
        public void UpdateSnapDirectionVectors()
        {
            // Cleared first so that repeated calls, such as after a property change, do not
            // accumulate directions.
            if (snapDirectionVectors.Size > 0)
            {
                snapDirectionVectors.Clear();
            }

            double halfAngle = snapAngle / 2.0;

            double halfAngleRadians = IwMath.DegreesToRadians(halfAngle);
            int turnarounds = 180 / snapAngle;
            turnarounds *= 2;

            //alternate the direction of turnarounds
            for (int i = 1; i <= turnarounds/2; i++)
            {
                // Each i adds one direction above and one below the X axis, so the list alternates
                // sides while moving outward from X.
                snapDirectionVectors.Add(new IwVector3d( (Math.Cos(i*halfAngleRadians)), (Math.Sin(i*halfAngleRadians)), 0 ));
                snapDirectionVectors.Add(new IwVector3d((Math.Cos(-i * halfAngleRadians)), (Math.Sin(-i * halfAngleRadians)), 0));
            }
        }

        /// <summary>
        /// Finds the snap direction whose line through the bend-space origin lies nearest to
        /// bendSpacePnt. It returns in minPoint the closest point on that line, transformed back to
        /// world space, and fills minPoint even when the result is false. It returns true only when
        /// that distance is under 20 pixels; with a pixel size of 0.01 the range is 0.2. With no
        /// directions, minPoint stays zero and the result is false.
        /// </summary>
        public bool FindSnapPoint(IwVector3d bendSpacePnt, double pixelDist, out IwVector3d minPoint)
        {
            double minDistSnap = IwMath.BigDouble;
            IwVector3d minProjPoint = IwVector3d.Zero;
            minPoint = IwVector3d.Zero;

            double snapRange = pixelDist * 20;
            double distance;
            foreach (IwVector3d vect in snapDirectionVectors)
            {
                IwGU.LinePointDistance(IwVector3d.Zero, vect, bendSpacePnt, out distance);

                if (distance < minDistSnap)
                {
                    minDistSnap = distance;
                    double projDist;
                    IwGU.LineClosestPoint(IwVector3d.Zero, vect, bendSpacePnt, out projDist);

                    // The closest point is taken as projDist times the unit direction, which is
                    // then mapped out of bend space.
                    minProjPoint = projDist * vect;

                    minPoint = bendSpace.TransformPoint(minProjPoint);
                }
            }
            if (minDistSnap < snapRange)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Measures the angle between the arm to the second point and the arm to the current arc
        /// point. At 90 degrees or more, it projects the cursor onto the bend-space Y axis through
        /// the base and returns true, holding the arc point on that line. Below 90 it returns false
        /// and snapPoint stays zero.
        /// </summary>
        public bool SnapTo180Line(IwVector3d bendSpacePnt, out IwVector3d snapPoint)
        {
            // Reads SelectedPoints[2] as already written by the first step of ImplementSnapping,
            // so the angle reflects any direction snap.
            IwVector3d baseArmVect = (SelectedPoints[1].point - SelectedPoints[0].point);
            IwVector3d secondArmVect = (SelectedPoints[2].point - SelectedPoints[0].point);
            double angle = baseArmVect.AngleBetweenInDegrees(secondArmVect);

            snapPoint = IwVector3d.Zero;

            if (angle >= 90)
            {
                double distance;
                IwGU.LineClosestPoint(IwVector3d.Zero, IwVector3d.UnitY, bendSpacePnt, out distance);

                IwVector3d projPnt = distance*(IwVector3d.UnitY);
                snapPoint = bendSpace.TransformPoint(projPnt);

                return true;
            }
            return false;
        }

        /// <summary>
        /// Sets SelectedPoints[2] from a world-space cursor point in three ordered steps, each able
        /// to override the last. First comes the direction snap or the raw cursor, then the
        /// 90-degree rule, then a collapse onto the second point when the result lies within 60
        /// pixels of the base. A collapsed arc point equals SelectedPoints[1], which Render treats
        /// as no arc. Needs three selected points and a built bendSpace.
        /// </summary>
        public void ImplementSnapping(IwVector3d point)
        {
            IwVector3d bendSpacePnt = bendSpace.InvertPoint3d(point);
            IwVector3d snapPoint;
            // The pixel size is measured at the cursor, so the 20- and 60-pixel thresholds follow
            // the zoom.
            double pixelDist = Global.ActiveViewport.GetOnePixelSizeInWorldSpace(point);

            //first test to see it cursor is within turnaround snaps
            if (FindSnapPoint(bendSpacePnt, pixelDist, out snapPoint))
            {
                SelectedPoints[2].point = snapPoint;
                angleSnapCheck = true;
            }
            else
            {
                // Without a snap, the raw cursor is used, so an earlier snap does not stick.
                angleSnapCheck = false;
                SelectedPoints[2].point = point;
            }

            //then test 180 line snap
            if (SnapTo180Line(bendSpacePnt, out snapPoint))
            {
                SelectedPoints[2].point = snapPoint;
                angleSnapCheck = true;
            }

            if (SelectedPoints[0].point.DistanceBetween(SelectedPoints[2].point) <= (60 * pixelDist))
            {
                SelectedPoints[2].point = SelectedPoints[1].point;
            }
        }

        /// <summary>
        /// Draws markers for every selected point and the arm from the base to the second point.
        /// While the second point is being placed, it adds screen-alignment guides. Once three
        /// points exist, it adds the optional snap guide and the arc tessellated by bendObject.
        /// </summary>
        public override void Render(object platformData)
        {
            Viewport vp = platformData as Viewport;
            bBox = SubDObject.LocalBoundingBox;

            // The one-pixel size at the bounding box's parameter centre scales the 20-pixel guard
            // and the dotted-guide spacing below.
            dOnePixelDistance = Global.ActiveViewport.GetOnePixelSizeInWorldSpace(bBox.Evaluate(0.5, 0.5, 0.5));

            //Drawing aids
            IwTArray<IwVector3d> vertices = new IwTArray<IwVector3d>();

            // Only the base and the second point go into the arm polyline; the arc point is drawn
            // separately.
            if (SelectedPoints.Size >= 1)//base
            {
                IwVector3d a = SubDObject.PointInWorldSpace(SelectedPoints[0].point);
                vertices.Add(a);
            }
            if (SelectedPoints.Size >= 2)//second point, picked
            {
                IwVector3d b = SubDObject.PointInWorldSpace(SelectedPoints[1].point);
                vertices.Add(b);
            }


            //draw all selected points
            foreach (IwSelectedPoint p in SelectedPoints)
            {
                GlobalFramework.UICallback.SetActiveViewportCursor(System.Windows.Input.Cursors.Arrow);
                IwVector3d n = SubDObject.PointInWorldSpace(p.point);

                // For a picked vertex on this object shown as a subdivided mesh or cage, the
                // marker moves to that vertex's subdivided position instead of the stored point.
                IwPolyVertex k = p.subObjectHit as IwPolyVertex;
                if (k != null)
                {
                    if (SubDObject.DisplayMode == DisplayMode.SubDMesh || SubDObject.DisplayMode == DisplayMode.SubDCage)
                    {
                        if (SubDObject == p.objectHit)
                        {
                            IwVector3d v = SubDObject.GetSubDVertexPoint(k.UniqueId);
                            n = SubDObject.PointInWorldSpace(v);
                        }
                    }
                }

                //draw a little square slightly larger than the point
                IwgfxInterface.DrawStaticPoint(n, new IwVector3d(0.4, 0.4, 0.4));

                //draw in the point itself
                IwgfxInterface.DrawStaticPoint(n, new IwVector3d(1.0, 1.0, 1.0));
            }
        

            // Phase 1: the second point is still following the cursor.
            if (numPointsPicked == 1)
            {
                vp.DrawScreenSpacePolyline(vertices, 1.5, (IwColor)Colors.Red, true);

                // Equal screen coordinates mean MouseMove aligned the second point with the base
                // along a column or row. Guides are drawn only when the arm is longer than about
                // 20 pixels.
                if (SelectedPoints[0].screenX == SelectedPoints[1].screenX || SelectedPoints[0].screenY == SelectedPoints[1].screenY)
                {
                    double distance = SelectedPoints[0].point.DistanceBetween(SelectedPoints[1].point);
                    if (distance >= IwMath.EffectiveZeroSquareRoot + (20 * dOnePixelDistance))
                    {
                        int halfTurnarounds = 3;
                        int turnarounds = 2;
                        IwVector3d checkLine = SelectedPoints[1].point - SelectedPoints[0].point;
                        checkLine.Unitize();
                        double lineWeight = Global.PlatformSettings.EdgeThickness + 1;

                        //X direction
                        if (SelectedPoints[0].screenX == SelectedPoints[1].screenX)
                        {
                            int viewWidth = IwgfxInterface.GetViewportHeight();

                            vp.DrawSnapDottedLines(SelectedPoints[0], SelectedPoints[1], halfTurnarounds, turnarounds,
                                viewWidth, lineWeight, (IwColor)Colors.Red, dOnePixelDistance);
                        }
                            //Y direction
                        else if (SelectedPoints[0].screenY == SelectedPoints[1].screenY)
                        {
                            int viewHeight = IwgfxInterface.GetViewportWidth();

                            vp.DrawSnapDottedLines(SelectedPoints[0], SelectedPoints[1], halfTurnarounds, turnarounds,
                                viewHeight, lineWeight, (IwColor)Colors.Red, dOnePixelDistance);
                        }
                    }
                }
            }


            // From phase 2 on, SelectedPoints holds three entries, so index 2 is valid below.
            if (numPointsPicked >= 2)
            {

                if (angleSnapCheck)
                {
                    double length = 2 * dOnePixelDistance;
                    double arrowLength = 3 * dOnePixelDistance;
                    double lineWeight = Global.PlatformSettings.EdgeThickness + 1;

                    
                    vp.DrawDottedLine(SelectedPoints[0].point, SelectedPoints[2].point, length, arrowLength, lineWeight, (IwColor)Colors.Red);
                }

                if (numPointsPicked == 2)
                {
                    vp.DrawScreenSpacePolyline(vertices, 1.5, (IwColor)Colors.Red, true);
                }

                if (numPointsPicked == 3)
                {
                    vp.DrawScreenSpacePolyline(vertices, 1.5, (IwColor)Colors.Red, true);
                }

                // Don't attempt to tessellate the arc if the angle is too small.
                if (SelectedPoints[2].point.DistanceBetween(SelectedPoints[1].point) > IwMath.EffectiveZero)
                {
                    IwTArray<IwVector3d> arcPnts = new IwTArray<IwVector3d>();
                    bendObject.TessellateArc(arcPnts);

                    // The arc comes from bendObject's current bend, so it reflects the last
                    // SetBend made by MouseMove or a gizmo callback.
                    vp.DrawScreenSpacePolyline(arcPnts, 1.5, (IwColor)Colors.Red, true);
                    
                    //Extended line
                    vp.DrawScreenSpaceLine(bendObject.BendDeform.m_extendedLinePt, bendObject.BendDeform.m_extendedLineVector, 1.5, (IwColor)Colors.Red, true);
                }
            }
        }

        /// <summary>
        /// Tracks the cursor. It projects the cursor onto the active picking plane and may align
        /// the second point with the base. It then replaces the live last entry of SelectedPoints,
        /// and once three points exist it snaps the arc point and reapplies the bend.
        /// </summary>
        public override void MouseMove(object platformData)
        {
            IwSelectionType mySelType = IwSelectionType.Viewport;
            IwSubObjectFilterType mySubobjectFilter;

            mySubobjectFilter = IwSubObjectFilterType.Vertex;

            IwMouseData pData = platformData as IwMouseData;
            // The pick supplies hit data and screen coordinates; its position is overwritten below
            // with the plane intersection.
            IwSelectedPoint p = Selection.PickPoint(pData.X, pData.Y, mySubobjectFilter, mySelType, Global.ActiveViewport);

            IwVector3d origin, dir;
            Global.ActiveViewport.CreateWorldSpaceRay64(pData.X, pData.Y, out origin, out dir);

            double dist;
            bool infinit;

            //find first bendPoint
            if (numPointsPicked == 0)
            {
                // Before the first click, the plane passes through the object's placement origin
                // and faces the camera ray, so the point sits at that depth under the cursor.
                IwGU.LinePlaneIntersect(origin, dir, SubDObject.NodePlacement.Origin, -dir, out dist, out infinit);
            }
            else//if past the first bendpoint find a new pt based off of the plane defined by the torso and world view
            {
                // The plane stored by the first click keeps the second and arc points in one plane
                // with the base.
                IwGU.LinePlaneIntersect(origin, dir, planePoint, planeNormal, out dist, out infinit);
            }

            IwVector3d newPoint = origin + dist * dir;

            p.point = newPoint;

            if (numPointsPicked == 1)
            {
                double onePixelDistance = Global.ActiveViewport.GetOnePixelSizeInWorldSpace(newPoint);
                double distance = p.point.DistanceBetween(SelectedPoints[0].point);

                if (distance > IwMath.EffectiveZeroSquareRoot + (20 * onePixelDistance))//don't correct on an overlap
                {
                    //snap on the XZ axis
                    if (p.screenX <= SelectedPoints[0].screenX + 10 && p.screenX >= SelectedPoints[0].screenX - 10)
                    {
                        // Within 10 pixels horizontally, screen X is locked to the base's column
                        // and the point is recomputed from a ray through that column. The ray is
                        // intersected with the camera-facing plane through the placement origin.
                        // Example: with the base at x 400, a cursor at 407 becomes 400.
                        p.screenX = SelectedPoints[0].screenX;

                        Global.ActiveViewport.CreateWorldSpaceRay64(p.screenX, pData.Y, out origin, out dir);
                        double intersectDist;
                        bool infinite;
                        IwGU.LinePlaneIntersect(origin, dir, SubDObject.NodePlacement.Origin, -dir, out intersectDist, out infinite);

                        p.point = origin + intersectDist * dir;

                    }
                    else if (p.screenY <= SelectedPoints[0].screenY + 10 && p.screenY >= SelectedPoints[0].screenY - 10)
                    {
                        // The same lock applies to rows when the column test failed; when both
                        // hold, the column test wins.
                        p.screenY = SelectedPoints[0].screenY;

                        Global.ActiveViewport.CreateWorldSpaceRay64(pData.X, p.screenY, out origin, out dir);
                        double intersectDist;
                        bool infinite;
                        IwGU.LinePlaneIntersect(origin, dir, SubDObject.NodePlacement.Origin, -dir, out intersectDist, out infinite);

                        p.point = origin + intersectDist * dir;
                    }
                    else
                    {
                        p.point = newPoint;
                    }

                }
            }

            // Below three clicks, the last entry is a live cursor point: each move removes it and
            // appends the new one. After the first click, the list holds the hover point plus the
            // clicked point; the next move replaces the clicked one, leaving the hover point as
            // the base.
            if (numPointsPicked < 3)
            {
                if (SelectedPoints.Size > 0)
                {
                    SelectedPoints.RemoveLast();
                }
                SelectedPoints.Add(p);

                // Three entries exist only after the second click, so this bend update runs during
                // phase 2.
                if (SelectedPoints.GetSize() == 3)
                {

                    if (numPointsPicked == 2)
                    {
                        ImplementSnapping(newPoint);
                    }
                    

                    // All three points go to SetBend in order: base, second point, arc point.
                    IwTArray<IwVector3d> changePoints = new IwTArray<IwVector3d>();
                    foreach (IwSelectedPoint point in SelectedPoints)
                    {
                        changePoints.Add(point.point);
                    }

                    bendObject.SetBend(changePoints);

                    // The first send puts the bend on the stack. Later sends first undo that
                    // operation, so repeated moves replace the bend instead of stacking new ones.
                    if (hasExecuted == 0)
                    {
                        bendObject.Send();
                        hasExecuted = 1;
                    }
                    else
                    {
                        SubDExec.Undo(StackChangeType.Oper);

                        bendObject.Send();
                    }
                    SubDExec.OnMeshModified(GeomOperationTypes.MODIFIED_VERTICES_AND_FACES_AND_TOPOLOGY);
                    SubDObject.Invalidate(ValidationTypes.AllValidTypes);
                }
            }


            // If a gizmo is active, do not process this event.
            if (numPointsPicked == 3 && HitGizmoOnMove(pData.X, pData.Y))
            {
                return;
            }

            // Recorded only for moves not consumed by a gizmo.
            lastMouseMove.Set(pData.X, pData.Y);
            Global.RepaintAllViews(); 
        }

        /// <summary>
        /// Left clicks advance the phase. Click 1 stores the base and the picking plane, click 2
        /// builds bendSpace and adds the arc point entry, and click 3 creates the gizmos. A right
        /// click resets the phase and calls Excape.
        /// </summary>
        public override void MouseDown(object platformData)
        {
            IwSelectionType mySelType = IwSelectionType.Viewport;
            IwSubObjectFilterType mySubobjectFilter = IwSubObjectFilterType.NoBackfacingVertices | IwSubObjectFilterType.Edge | IwSubObjectFilterType.Face;

            IwMouseData pData = platformData as IwMouseData;

            
            bool rightButton = false;

            if (arcPointGizmo != null)
            {
                // A gizmo drag starts on the container whenever the arc gizmo exists, before the
                // button is examined.
                Global.OpenContext.GizmoObjContainer.OnBegin(pData.X, pData.Y);
            }

            // The button state comes from the platform event when there is one, else from the flag
            // on the mouse data.
            if (pData.Event != null)
            {
                if (pData.Event.RightButton == System.Windows.Input.MouseButtonState.Pressed)
                {
                    rightButton = true;
                }
            }
            else
            {
                if (pData.RightButton)
                {
                    rightButton = true;
                }
            }

            if (rightButton)
            {
                this.numPointsPicked = 0;
                Excape();//to reset the picker if the user right clicks
            }
            else
            {
                if (numPointsPicked == 0)
                {
                    numPointsPicked++;

                    IwSelectedPoint p = Selection.PickPoint(pData.X, pData.Y, mySubobjectFilter, mySelType, Global.ActiveViewport);

                    IwVector3d origin, dir;
                    Global.ActiveViewport.CreateWorldSpaceRay64(pData.X, pData.Y, out origin, out dir);

                    double dist;
                    bool infinit;
                    IwGU.LinePlaneIntersect(origin, dir, SubDObject.NodePlacement.Origin, -dir, out dist, out infinit);

                    IwVector3d point = origin + dist * dir;

                    p.point = point;

                    SelectedPoints.Add(p);



                    // The base fixes the picking plane for all later points: through this point,
                    // normal to the click ray.
                    planePoint = point;

                    planeNormal = -dir;
                    planeNormal.Unitize();

                }
                else if (numPointsPicked == 1)
                {
                    // X runs from the base to the live second point, which the last MouseMove may
                    // have aligned. The click's own pick below becomes the arc point entry at
                    // index 2.
                    IwVector3d xAxis = (SelectedPoints[1].point - SelectedPoints[0].point);
                    xAxis.Unitize();

                    IwVector3d yAxis = planeNormal * xAxis;
                    yAxis.Unitize();

                    // Every later snap and gizmo placement is expressed in this frame, with its
                    // origin at the base.
                    bendSpace = new IwAxis2Placement(planePoint, xAxis, yAxis);

                    numPointsPicked++;

                    IwSelectedPoint p = Selection.PickPoint(pData.X, pData.Y, mySubobjectFilter, mySelType, Global.ActiveViewport);

                    IwVector3d origin, dir;
                    Global.ActiveViewport.CreateWorldSpaceRay64(pData.X, pData.Y, out origin, out dir);

                    double dist;
                    bool infinit;
                    IwGU.LinePlaneIntersect(origin, dir, planePoint, planeNormal, out dist, out infinit);

                    IwVector3d point = origin + dist * dir;

                    p.point = point;

                    SelectedPoints.Add(p);
                    
                    
                }
                else if (numPointsPicked == 2)
                {
                    // Gizmos need bendSpace and all three points, both present only from this
                    // phase on. The phase still advances to 3 even if InitGizmos bails out.
                    InitGizmos();
                    
                    numPointsPicked++;

                    AbstractTopLevelCommandMode transModeInst = Global.CommandModeController.CurrentCommandMode;
                }
                Global.RepaintAllViews();
            }
        }

        /// <summary>
        /// Ends a gizmo drag begun in MouseDown.
        /// </summary>
        public override void MouseUp(object platformData)
        {
            if (Global.OpenContext.GizmoObjContainer.ActiveGizmo != null)
            {
                Global.OpenContext.GizmoObjContainer.OnEnd();
            }
        }

        /// <summary>
        /// Property grid edits land here. A changed snap angle rebuilds the snap directions before
        /// the command updates.
        /// </summary>
        public void OnCommandPropChange(object sender, PropertyChangedEventArgs propChangeArg)
        {
            BendSelectedCmd cmd = bendObject;

            if (snapAngle != bendObject.SnapAngleDeg)
            {
                snapAngle = (int)bendObject.SnapAngleDeg;
                UpdateSnapDirectionVectors();
            }

            cmd.Update();
            SubDObject.Invalidate(ValidationTypes.AllValidTypes);
        }

        #region Mode Begin / End

        /// <summary>
        /// Resets the phase and execution state, creates a fresh bend command on SubDExec,
        /// subscribes to its changes and shows it in the property grid. snapAngle must be read
        /// before UpdateSnapDirectionVectors builds directions from it.
        /// </summary>
        public override void BeginMode(AbstractCommand workingCommand)
        {
            numPointsPicked = 0;
            hasExecuted = 0;

            bendObject = new BendSelectedCmd(SubDExec);
            bendObject.PropertyChanged += new PropertyChangedEventHandler(OnCommandPropChange);
            snapAngle = (int)bendObject.SnapAngleDeg;
            SelectedPoints.ReSet();
            Global.RepaintAllViews();

            UpdateSnapDirectionVectors();
            GlobalFramework.UICallback.SetPropertyGridObject(bendObject, null, false);

            hasExecuted = 0;
            Global.RepaintAllViews();
        }

        /// <summary>
        /// Removes the gizmos, makes the object pickable again and clears the points and the
        /// property grid, so the next BeginMode starts from phase 0.
        /// </summary>
        public override void EndMode()
        {
            DeleteGizmos();
            
            SubDObject.CanBePicked = true;

            SelectedPoints.Clear();
            numPointsPicked = 0;
            hasExecuted = 0;

            GlobalFramework.UICallback.SetPropertyGridObject(null, null, false);
        }
        #endregion

        #region Gizmo Methods, IsAnySelected, Show, Hide, Delete

        public override string ToString()
        {
            return "Bend Command Mode";
        }

        /// <summary>
        /// The gizmos are queried only after InitGizmos succeeded.
        /// </summary>
        public override bool IsAnyGizmoSelected()
        {
            if (gizmosInit)
            {
                if (arcPointGizmo.AnythingSelected() || basePointGizmo.AnythingSelected())
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            return false;
        }

        public override void HideGizmos()
        {
            if (arcPointGizmo != null)
            {
                arcPointGizmo.IsVisible = false;
            }

            if (basePointGizmo != null)
            {
                basePointGizmo.IsVisible = false;
            }
        }

        public override void ShowGizmos()
        {
            if (arcPointGizmo != null)
            {
                arcPointGizmo.IsVisible = true;
            }

            if (basePointGizmo != null)
            {
                basePointGizmo.IsVisible = true;
            }
        }

        /// <summary>
        /// Disposes and nulls both gizmos. The null checks let it run before any gizmo exists, or
        /// twice.
        /// </summary>
        public override void DeleteGizmos()
        {
            if (arcPointGizmo != null)
            {
                arcPointGizmo.Dispose();
                arcPointGizmo = null;
            }

            if (basePointGizmo != null)
            {
                basePointGizmo.Dispose();
                basePointGizmo = null;
            }

            gizmosInit = false;
        }

        public override bool HasGizmos()
        {
            return true;
        }

        /// <summary>
        /// Without a current selection, it flags ErrorStartingMode and creates nothing, leaving
        /// gizmosInit false. Otherwise the base gizmo sits at the bendSpace origin and the arc
        /// gizmo at the arc point. Both use the bendSpace axes and the Move2dOnlyXY suppression
        /// flag.
        /// </summary>
        public override void InitGizmos()
        {
            if (SubDExec.CurrentSelection == null)
            {
                ErrorStartingMode = true;
                return;
            }

            gizmosInit = true;


            basePointGizmo = new TransformGizmo("BasePointGizmo", Global.OpenContext.GizmoObjContainer
                , SubDObject, new TransformGizmo.UpdateTransformGizmoCallback(UpdateBasePointGizmo), null);
            basePointGizmo.ComponentSuppressionFlags = TransformGizmo.SuppressSubGizmoFlags.Move2dOnlyXY;
            basePointGizmo.LocalPlacement = new IwAxis2Placement(bendSpace.Origin, bendSpace.XAxis, bendSpace.YAxis);

            IwAxis2Placement arcPntPlacement = new IwAxis2Placement(SelectedPoints[2].point, bendSpace.XAxis, bendSpace.YAxis);


            arcPointGizmo = new TransformGizmo("ArcPointGizmo", Global.OpenContext.GizmoObjContainer
                , SubDObject, new TransformGizmo.UpdateTransformGizmoCallback(UpdateArcPointGizmo), null);
            arcPointGizmo.ComponentSuppressionFlags = TransformGizmo.SuppressSubGizmoFlags.Move2dOnlyXY; 
            arcPointGizmo.LocalPlacement = arcPntPlacement;
        }

        /// <summary>
        /// Runs when the arc gizmo moves. The gizmo origin goes through the same snapping as a
        /// cursor, and the bend is replaced by undo and resend. The gizmo is then placed back on
        /// the snapped arc point so it cannot drift from it.
        /// </summary>
        public void UpdateArcPointGizmo(IwObjectInWorld node, TransformGizmo gizmo, bool executeTrans)
        {
            // Required to avoid hosing the command processor.
            if (SubDExec.CurrentSelection == null)
            {
                return;
            }
            // Snapping writes SelectedPoints[2], which the bend update below reads.
            ImplementSnapping(gizmo.LocalPlacement.Origin);

            IwTArray<IwVector3d> changePoints = new IwTArray<IwVector3d>();
            foreach (IwSelectedPoint point in SelectedPoints)
            {
                changePoints.Add(point.point);
            }

            bendObject.SetBend(changePoints);

            if (hasExecuted == 0)
            {
                bendObject.Send();
                hasExecuted = 1;
            }
            else
            {
                SubDExec.Undo(StackChangeType.Oper);

                bendObject.Send();
            }

            SnapGizmoPlacements();

            GlobalFramework.UICallback.RefreshPropertyGrid();

            SubDExec.OnMeshModified(GeomOperationTypes.MODIFIED_VERTICES_AND_FACES_AND_TOPOLOGY);

            SubDObject.Invalidate(ValidationTypes.AllValidTypes);
        }

        /// <summary>
        /// Moves the base to the gizmo origin and carries the other two points by their previous
        /// offsets, so the arm and arc keep their shape. Example: with the base at (0,0,0) and the
        /// second point at (5,0,0), moving the gizmo to (1,2,0) puts the second point at (6,2,0).
        /// </summary>
        public void UpdateBasePointGizmo(IwObjectInWorld node, TransformGizmo gizmo, bool executeTrans)
        {
            // Required to avoid hosing the command processor.
            if (SubDExec.CurrentSelection == null)
            {
                return;
            }
            // Offsets are taken before the base moves.
            IwVector3d distFromTwo = SelectedPoints[1].point - SelectedPoints[0].point;
            IwVector3d distFromThree = SelectedPoints[2].point - SelectedPoints[0].point;
            
            //move bend space origin
            bendSpace.Origin = gizmo.LocalPlacement.Origin;

            //set the new base point
            SelectedPoints[0].point = gizmo.LocalPlacement.Origin;

            SelectedPoints[1].point = SelectedPoints[0].point + distFromTwo;

            SelectedPoints[2].point = SelectedPoints[0].point + distFromThree;

            IwTArray<IwVector3d> changePoints = new IwTArray<IwVector3d>();
            foreach (IwSelectedPoint point in SelectedPoints)
            {
                changePoints.Add(point.point);
            }

            bendObject.SetBend(changePoints);

            if (hasExecuted == 0)
            {
                bendObject.Send();
                hasExecuted = 1;
            }
            else
            {
                SubDExec.Undo(StackChangeType.Oper);

                bendObject.Send();
            }

            // Only the arc gizmo is repositioned; the base gizmo already sits at the new base.
            SnapGizmoPlacements();

            GlobalFramework.UICallback.RefreshPropertyGrid();
                       
            SubDExec.OnMeshModified(GeomOperationTypes.MODIFIED_VERTICES_AND_FACES_AND_TOPOLOGY);

            SubDObject.Invalidate(ValidationTypes.AllValidTypes);
        }

        public override void SnapGizmoPlacements()
        {
            //snap the Gizmo placements back to the selections
            SnapArcPntGizmoPlacementToSelection();
        }

        /// <summary>
        /// Keeps the arc gizmo on SelectedPoints[2] with the bendSpace axes; the arc gizmo must
        /// already exist.
        /// </summary>
        public void SnapArcPntGizmoPlacementToSelection()
        {
            arcPointGizmo.LocalPlacement = new IwAxis2Placement(SelectedPoints[2].point, bendSpace.XAxis, bendSpace.YAxis);
        }
        #endregion
    }
}
