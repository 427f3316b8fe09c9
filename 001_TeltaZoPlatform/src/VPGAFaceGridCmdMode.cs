/*
 * Lets the user draw curves over the subdivision object's reference geometry and turns them into a
 * face grid through a FaceGridCmd. Mouse moves with the left button held collect snapped points
 * into SelectedPoints and refit currentCurve. A click, a move and a second click build a curve
 * along the reference mesh between two points. A release that ends with a curve commits it to
 * bSplineCurves, undoes the command's previous result and resends the command with the whole list;
 * Backspace drops the last curve the same way. Protected helpers split curves into IwCurveSegment
 * pieces joined at shared IwTransientPoint objects and follow least-angle turns between curves to
 * close loops that become faces in brepToCreate. BeginMode must run before the mouse, key and send
 * methods, since it creates faceGridCmd and brepToCreate.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using TeltaZo.IwGeometry;
using TeltaZo.Power;
using TeltaZo.SubdivisionLibrary;
using TeltaZo.Power.WindowsInterface;
using PLib = TeltaZo.Poly;

namespace TeltaZo.Platform
{
    public class VPGAFaceGridCmdMode : VPGAPointCollectionCmdMode
    {
        /// <summary>
        /// Minimum Manhattan distance in pixels, measured from the next-to-last collected point,
        /// that a dragged pick must exceed before MouseMove adds it.
        /// </summary>
        protected double minPixDist = 5;
        /// <summary>
        /// Cursor position from the last move seen at the previous completed release. SendCommand
        /// casts its view ray from here, and MouseUp drops a release within 5 pixels of it.
        /// </summary>
        int lastScreenX;
        int lastScreenY;
        /// <summary>
        /// Most recent move event; MouseUp copies its position into lastScreenX/Y.
        /// </summary>
        IwMouseData lastMouseData;
        /// <summary>
        /// Committed curves in drawing order. SendCommand hands this list to the command, and
        /// Backspace removes from its end.
        /// </summary>
        protected IwTArray<IwBSplineCurve> bSplineCurves = new IwTArray<IwBSplineCurve>();
        /// <summary>
        /// Segments made by CreateTransientPointObjectsAndCurveSegments, each a piece of one curve
        /// between two consecutive split points.
        /// </summary>
        protected IwTArray<IwCurveSegment> allCurves = new IwTArray<IwCurveSegment>();
        /// <summary>
        /// Rebuilds of bSplineCurves projected onto the reference geometry, one per curve in the
        /// same order, filled by CreateNewBSplineCurvesOnSurface(double).
        /// </summary>
        IwTArray<IwBSplineCurve> newBSplineCurves = new IwTArray<IwBSplineCurve>();
        /// <summary>
        /// Split points shared by all segments. CreatePolyVertAndTransientPt reuses an entry within
        /// distForCurves, so segments of different curves meeting there share one point and one
        /// vertex.
        /// </summary>
        protected IwTArray<IwTransientPoint> allTransientPoints = new IwTArray<IwTransientPoint>();
        protected bool surfaceCreated = false;
        /// <summary>
        /// Unit view direction set in SendCommand; FindSegmentWithLeastAngle measures turning
        /// angles about it.
        /// </summary>
        IwVector3d rayVector;
        IwVector3d rayPoint;
        /// <summary>
        /// Fraction of the straight distance between two clicked points that becomes the tolerance
        /// for the curve along the reference mesh; two points 20 apart give a tolerance of 2.
        /// </summary>
        double dToleranceScale = .1;
        /// <summary>
        /// Sample count passed with that tolerance to the two-point curve builder.
        /// </summary>
        int lSampleNum = 50;
        protected bool createFaces = false;
        /// <summary>
        /// True between the first click of a two-point line and the release that builds it. While
        /// it is set, MouseMove treats the second selected point as a rubber band.
        /// </summary>
        bool makingStraightLines = false;
        /// <summary>
        /// Poly brep that receives the vertices and faces made by the segment helpers; BeginMode
        /// replaces it with an empty one.
        /// </summary>
        protected PLib.IwPolyBrep brepToCreate = null;
        /// <summary>
        /// Curve being drawn. MouseMove refits it, Render previews it, and MouseUp commits a copy
        /// and disposes it.
        /// </summary>
        protected IwBSplineCurve currentCurve = null;
        /// <summary>
        /// Merge radius for split points: a new point nearer than this to an existing one reuses
        /// the existing one.
        /// </summary>
        double distForCurves = IwMath.EffectiveZeroSquareRoot;
        protected bool alreadyClicked;
        /// <summary>
        /// Gates the diagnostic drawing blocks.
        /// </summary>
        bool debugMe;
        /// <summary>
        /// Position of the last press or click. MouseUp compares it with the release to tell a
        /// click (under 2 pixels on both axes) from a drag.
        /// </summary>
        int mouseDownX;
        int mouseDownY;

        /// <summary>
        /// Command that builds the grid from the curves. BeginMode creates a new one with this
        /// mode's subdivision executor, and it is hidden from the property grid.
        /// </summary>
        [Browsable(false)]
        FaceGridCmd faceGridCmd { get; set; }

        /// <summary>
        /// Setting the flag refreshes the property grid and resends the command, which does nothing
        /// while no curve has been committed.
        /// </summary>
        [Param(Title = "Create Faces", Default = false)]
        [Browsable(true), Category("Face Grid Parameters"), DisplayName("CreateFaceGrid"), Description("")]
        public bool CreateFacesButton
        {
            get { return createFaces; }
            set
            {
                createFaces = value;
                GlobalFramework.UICallback.RefreshPropertyGrid();
                SendCommand();
            }
        }

        public VPGAFaceGridCmdMode()
        { }

        /// <summary>
        /// Any property change on the command invalidates all cached data of the subdivision object
        /// except multilists and instances.
        /// </summary>
        public virtual void OnCommandPropChange(object sender, System.ComponentModel.PropertyChangedEventArgs propChangeArg)
        {
            SubDObject.Invalidate(ValidationTypes.All & ~(ValidationTypes.Multilists | ValidationTypes.Instances));
        }

        /// <summary>
        /// Reports one pending execution, or none while the control mesh has no faces.
        /// </summary>
        public override int GetCommandExecuteCount()
        {
            if (EmptySubd())
                return 0;

            return 1;
        }

        /// <summary>
        /// True when the control mesh returns no face array or an empty one.
        /// </summary>
        public bool EmptySubd()
        {
            IwTArray<PLib.IwPolyFace> faceArray = null;
            faceArray = SubDObject.SubDExec.ControlMesh.GetPolyFaces();
            if (faceArray == null || faceArray.GetSize() == 0)
                return true;

            return false;
        }

        /// <summary>
        /// Splits the points into runs wherever a step is much longer than the first steps, fits a
        /// cubic interpolating curve through each run and joins the pieces. Distances are squared,
        /// so the factor 10 on squared gaps means a step about 3.16 times the shorter of the first
        /// two steps breaks the run. segmentLimits holds start and end indexes in pairs, and an odd
        /// count returns BAD.
        /// </summary>
        IwStatus CreateCurveFromPoints(IwTArray<IwVector3d> Pnts, out IwBSplineCurve resultCrv)
        {
            resultCrv = null;
            double thresholdMult = 10;
            IwTArray<int> segmentLimits = new IwTArray<int>();
            int num = Pnts.Size;
            if (num >= 3)
            {
                //get minimum distance
                double Dim1 = 0;
                IwVector3d P0 = Pnts[0];
                double d = P0.DistanceBetweenSquared(Pnts[1]);
                double dd = Pnts[1].DistanceBetweenSquared(Pnts[2]);
                Dim1 = Math.Min(d, dd);
                int startIdx = 0;
                segmentLimits.Add(startIdx);
                for (int i = 0; i < num - 1; i++)
                {
                    IwVector3d P3 = Pnts[i];
                    IwVector3d P4 = Pnts[i + 1];
                    double dist = P3.DistanceBetweenSquared(P4);
                    // For six points where only the step from 2 to 3 is long, the limits become
                    // 0,2,2,3,3,5. That gives the runs 0-2, 2-3 and 3-5, so the long step gets its
                    // own two-point piece.
                    if (dist >= Dim1 * thresholdMult)
                    {
                        segmentLimits.Add(i);
                        // When the long step starts the current run, as with a long first step at
                        // i 0, the pair closes empty as 0,0 and is skipped below, which drops that
                        // lone point.
                        if (i != startIdx)
                        {
                            segmentLimits.Add(i);
                            segmentLimits.Add(i + 1);
                            // Breaking here leaves the pair i, i+1 as the last run; going on would
                            // open another run at the final point.
                            if (i + 1 == num - 1)
                                break;
                        }
                        startIdx = i + 1;
                        segmentLimits.Add(startIdx);
                    }
                    // Reaching the last step closes the open run at the final index.
                    if (i + 1 == num - 1)
                    {
                        segmentLimits.Add(i + 1);
                    }

                }
            }

            if (segmentLimits.Size % 2 != 0)
                return IwStatus.BAD;


            //create segment curves
            IwTArray<IwBSplineCurve> segmentCurves = new IwTArray<IwBSplineCurve>();
            int sumDiff = segmentLimits.Size / 2;
            IwTArray<IwVector3d> cPnts = new IwTArray<IwVector3d>();
            for (int i = 0; i < sumDiff; i++)
            {
                int pointSt = segmentLimits[2 * i];
                int pointEnd = segmentLimits[2 * i + 1];
                // Equal limits mark an empty run and make no curve.
                if (pointSt != pointEnd)
                {
                    for (int sc = pointSt; sc <= pointEnd; sc++)
                        cPnts.Add(Pnts[sc]);
                    IwBSplineCurve aa = null;
                    IwBSplineCurve.CreateInterpolatingCurve(IwCurveParameterizationType.Chord, 3, 3, cPnts, null, null, true, out aa);
                    segmentCurves.Add(aa);
                    // cPnts is emptied so the next run can reuse it.
                    cPnts.ReSet();
                }
            }
            // A single run needs no joining.
            if (segmentCurves.Size == 1)
            {
                resultCrv = segmentCurves[0];
                return IwStatus.IW_SUCCESS;
            }
            IwBSplineCurve.CreateByJoining(segmentCurves, null, out resultCrv);
            if (resultCrv == null)
                return IwStatus.BAD;
            return IwStatus.IW_SUCCESS;
        }

        /// <summary>
        /// Starts a fresh session. It creates a new FaceGridCmd whose property changes invalidate
        /// the subdivision object, shows this mode in the property grid, and gives brepToCreate a
        /// new empty brep with EffectiveZero tolerance.
        /// </summary>
        public override void BeginMode(AbstractCommand workingCommand)
        {
            surfaceCreated = false;
            makingStraightLines = false;
            brepToCreate = null;

            faceGridCmd = new FaceGridCmd(SubDExec);
            faceGridCmd.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(OnCommandPropChange);

            GlobalFramework.UICallback.SetPropertyGridObject(this, null, false);

            if (brepToCreate == null)
                brepToCreate = new PLib.IwPolyBrep(IwMath.EffectiveZero);

            Global.RepaintAllViews();

        }

        /// <summary>
        /// Drops all curves, segments, split points and the in-progress curve, and clears the
        /// property grid. lastScreenX/Y go back to 0, which becomes the reference point for the
        /// next MouseUp.
        /// </summary>
        public override void EndMode()
        {
            SelectedPoints.Clear();
            bSplineCurves.ReSet();
            allCurves.ReSet();
            newBSplineCurves.ReSet();
            allTransientPoints.ReSet();
            currentCurve = null;
            lastMouseData = null;
            lastScreenX = 0;
            lastScreenY = 0;

            GlobalFramework.UICallback.SetPropertyGridObject(null, null, false);
        }

        public override void Render(object platformData)
        {
            // platformData is expected to be a Viewport.
            Viewport platform = platformData as Viewport;

            // Exactly two points are the straight-line preview. With three points and
            // DraggingMouse false, the last step is drawn in blue and the next-to-last point is
            // drawn red, 2 larger than the vertex size.
            if (SelectedPoints.Size > 1)
            {
                if (SelectedPoints.Size == 2)
                    platform.DrawScreenSpaceLine(SelectedPoints[0].point, SelectedPoints[1].point, Global.PlatformSettings.EdgeThickness,
                         System.Windows.Media.Colors.Red, true);

                if (SelectedPoints.Size == 3 && DraggingMouse == false)
                {
                    platform.DrawScreenSpaceLine(SelectedPoints.GetLast().point, SelectedPoints.GetNextToLast().point,
                        Global.PlatformSettings.EdgeThickness, System.Windows.Media.Colors.Blue, true);

                    platform.DrawScreenSpacePoint(SelectedPoints.GetNextToLast().point, Global.PlatformSettings.VertexSize + 2,
                        System.Windows.Media.Colors.Red, true);
                }
            }
            // Committed curves and the current one are tessellated over their natural interval and
            // drawn as 1-pixel red polylines.
            foreach (IwBSplineCurve bSpline in bSplineCurves)
            {
                IwTArray<IwVector3d> tessPoints = new IwTArray<IwVector3d>();
                bSpline.Tessellate(bSpline.NaturalInterval, 0.0, 5, 3, null, tessPoints);
                platform.DrawScreenSpacePolyline(tessPoints, 1, System.Windows.Media.Colors.Red, true);
            }
            if (currentCurve != null)
            {
                IwTArray<IwVector3d> tessPoints = new IwTArray<IwVector3d>();
                currentCurve.Tessellate(currentCurve.NaturalInterval, 0.0, 5, 3, null, tessPoints);
                platform.DrawScreenSpacePolyline(tessPoints, 1, System.Windows.Media.Colors.Red, true);
            }
            SkipDrawingSelectedPoints = true;
            base.Render(platformData);
        }

        /// <summary>
        /// Inserts a point and its parameter into the parallel lists so the parameters stay
        /// ascending; the new entry goes after any equal parameter. For parameters 0, 0.5, 1 and an
        /// insert of 0.25, the index is 1, giving 0, 0.25, 0.5, 1, with the point placed at the
        /// same index.
        /// </summary>
        protected void ModifiedInsertionSort(IwVector3d vectToInsert, double paramToInsert, ref IwTArray<IwVector3d> ptsToInterpolate, ref IwTArray<double> parameters)
        {
            int indexToInsert = 0;
            for (indexToInsert = 0; indexToInsert < parameters.GetSize(); ++indexToInsert)
            {
                double param = parameters[indexToInsert];
                if (paramToInsert < param)
                    break;
            }
            parameters.InsertAt(indexToInsert, paramToInsert);
            ptsToInterpolate.InsertAt(indexToInsert, vectToInsert);
        }

        /// <summary>
        /// Rebuilds one curve on the reference geometry. The span [0,1] is bisected, each midpoint
        /// is replaced by its closest point on the reference, and a cubic approximating curve with
        /// one control point per sample is fitted through the ordered samples. The points at
        /// parameters 0 and 1 are kept as evaluated, not projected, and the curve is assumed to run
        /// over [0,1].
        /// </summary>
        protected IwBSplineCurve CreateNewBSplineCurvesOnSurface(IwBSplineCurve bspline, double tol)
        {
            IwExtent1d initialSpan = new IwExtent1d(0.0, 1.0);
            IwTArray<IwExtent1d> spansToProcess = new IwTArray<IwExtent1d>();
            IwTArray<IwVector3d> pointsToInterpolate = new IwTArray<IwVector3d>();
            IwTArray<double> parameters = new IwTArray<double>();

            IwVector3d startPoint;
            bspline.EvaluatePoint(0.0, out startPoint);
            IwVector3d endPoint;
            bspline.EvaluatePoint(1.0, out endPoint);

            pointsToInterpolate.Add(startPoint);
            pointsToInterpolate.Add(endPoint);
            parameters.Add(0.0);
            parameters.Add(1.0);

            spansToProcess.Add(initialSpan);
            int count = 0;
            double length;
            bspline.Length(new IwExtent1d(0.0, 1.0), IwMath.EffectiveZero, out length);
            // Spans stop being split after length/tol pops; a curve 10 long with tol 0.5 stops
            // adding child spans after 20. Spans already queued are still sampled, so more than 20
            // midpoints can result. A zero tol with a positive length gives infinity and leaves
            // only the 1% rule.
            double maxIterations = length / tol;

            // Children go to the front and spans are taken from the back, so spans are handled
            // breadth first, coarser halves before finer ones.
            while (spansToProcess.GetSize() > 0)
            {
                ++count;
                IwExtent1d indexedSpan = spansToProcess.GetLast();
                spansToProcess.RemoveLast();
                double midParameter = (indexedSpan.GetMin() + indexedSpan.GetMax()) / 2.0;
                IwVector3d midPoint;
                bspline.EvaluatePoint(midParameter, out midPoint);
                double dist;
                IwVector3d closestPoint;
                SubDObject.SubDExec.ReferenceGeometry.ClosestPoint(midPoint, IwMath.BigDouble, out dist, out closestPoint);
                // Samples are kept in parameter order, which the chord-parameterized fit below
                // relies on.
                ModifiedInsertionSort(closestPoint, midParameter, ref pointsToInterpolate, ref parameters);

                if (debugMe)
                {
                    g.red();
                    midPoint.Draw();
                    g.black();
                    closestPoint.Draw();
                }
                IwExtent1d child1 = new IwExtent1d(indexedSpan.GetMin(), midParameter);
                IwExtent1d child2 = new IwExtent1d(midParameter, indexedSpan.GetMax());

                if (count < maxIterations)
                {
                    double lengthIndexedSpan = indexedSpan.GetLength();
                    double length1;
                    bspline.Length(indexedSpan, IwMath.EffectiveZero, out length1);
                    // A span is split only if its own arc length is at least 1% of the whole
                    // curve, so a curve of length 10 stops splitting at spans shorter than 0.1.
                    if (length1 >= length / 100)
                    {
                        spansToProcess.InsertAt(0, child1);
                        spansToProcess.InsertAt(0, child2);
                    }
                }
            }
            IwBSplineCurve nurbs = new IwBSplineCurve(3);
            // The control point count equals the sample count.
            IwBSplineCurve.CreateApproximatingCurve(pointsToInterpolate.Size, IwCurveParameterizationType.Chord, 3, 3, pointsToInterpolate,
                null, null, null, out nurbs, false);

            return nurbs;
        }

        /// <summary>
        /// Replaces newBSplineCurves with one reference-projected rebuild per committed curve, in
        /// the same order.
        /// </summary>
        protected void CreateNewBSplineCurvesOnSurface(double tol)
        {
            newBSplineCurves.ReSet();
            foreach (IwBSplineCurve oldBSplineCurve in bSplineCurves)
            {
                IwBSplineCurve newBSplineCurve = new IwBSplineCurve(3);
                newBSplineCurve = CreateNewBSplineCurvesOnSurface(oldBSplineCurve, tol);
                newBSplineCurves.Add(newBSplineCurve);
            }
            if (debugMe)
            {
                g.e();
                foreach (IwBSplineCurve curve in newBSplineCurves)
                {
                    g.red();
                    curve.Draw();
                }
                g.s();
            }
        }

        /// <summary>
        /// Does nothing until a curve is committed. Otherwise it casts a ray through lastScreenX/Y,
        /// gives the command the unit direction and the committed curve list, and sends it. It then
        /// reports a face-creating mesh change and invalidates the subdivision object the same way
        /// OnCommandPropChange does.
        /// </summary>
        public override void SendCommand()
        {

            if (bSplineCurves.GetSize() == 0)
                return;

            Global.ActiveViewport.CreateWorldSpaceRay64(lastScreenX, lastScreenY, out rayPoint, out rayVector);
            rayVector.Unitize();
            faceGridCmd.rayVector = rayVector;
            faceGridCmd.oldCurves = bSplineCurves;
            faceGridCmd.Send();
            PLib.IwPolyBrep brepMesh = ((VPGASubDObject)Global.GetEditObject()).SubDExec.ControlMesh;
            IwTArray<PLib.IwPolyFace> faces = new IwTArray<PLib.IwPolyFace>();
            brepMesh.GetPolyFaces(faces);
            SubDExec.OnMeshModified(GeomOperationTypes.CreateFace);
            SubDObject.Invalidate(ValidationTypes.All & ~(ValidationTypes.Multilists | ValidationTypes.Instances));
        }

        /// <summary>
        /// Marks points with exactly one segment as done (loose ends), then marks each segment
        /// touching a done point as done. A segment also gains one timesVisited when a segment of
        /// another curve at its start point, or failing that at its end point, has a done end
        /// point. CreateFaceFromSegment later skips done segments.
        /// </summary>
        protected void ClassifyPointsAndSegments()
        {
            int numTransientPoints = allTransientPoints.GetSize();
            for (int i = 0; i < numTransientPoints; ++i)
            {
                IwTransientPoint tPoint = allTransientPoints[i];
                if (tPoint.adjCurveSegments.GetSize() == 1)
                    tPoint.isDone = true;
            }
            int numSegments = allCurves.GetSize();
            for (int i = 0; i < numSegments; ++i)
            {
                bool foundPointVisited = false;
                IwCurveSegment curveSegment = allCurves[i];
                IwTransientPoint pt1 = curveSegment.GetStartPoint();
                IwTransientPoint pt2 = curveSegment.GetEndPoint();

                if (pt1.isDone || pt2.isDone)
                {
                    curveSegment.isDone = true;
                }

                IwTArray<IwCurveSegment> adjCurves = pt1.adjCurveSegments;
                foreach (IwCurveSegment adjCurve in adjCurves)
                {
                    if (curveSegment.bSCurve != adjCurve.bSCurve)
                    {
                        if (adjCurve.GetStartPoint().isDone)
                        {
                            ++curveSegment.timesVisited;
                            foundPointVisited = true;
                            break;
                        }
                        else if (adjCurve.GetEndPoint().isDone)
                        {
                            ++curveSegment.timesVisited;
                            foundPointVisited = true;
                            break;
                        }
                    }
                }

                if (foundPointVisited == false)
                {
                    adjCurves = pt2.adjCurveSegments;
                    foreach (IwCurveSegment adjCurve in adjCurves)
                    {
                        if (curveSegment.bSCurve != adjCurve.bSCurve)
                        {
                            if (adjCurve.GetStartPoint().isDone)
                            {
                                ++curveSegment.timesVisited;
                                foundPointVisited = true;
                                break;
                            }
                            else if (adjCurve.GetEndPoint().isDone)
                            {
                                ++curveSegment.timesVisited;
                                foundPointVisited = true;
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Tries a face from every segment in allCurves order. CreateFaceFromSegment skips done
        /// segments and its result flag is not checked, so a loop that fails to close just moves on
        /// to the next segment.
        /// </summary>
        protected void PropagateEdgesAndCreateFaces(ref HashSet<PLib.IwPolyVertex> usedVerts)
        {
            int numSegments = allCurves.GetSize();
            for (int i = 0; i < numSegments; ++i)
            {
                IwCurveSegment curveSegment = allCurves[i];
                CreateFaceFromSegment(curveSegment, ref usedVerts);
            }
        }

        /// <summary>
        /// Walks a loop starting at the segment's end point, then from its start point if that
        /// fails, and returns whether a face was made. Done segments return false at once.
        /// </summary>
        protected bool CreateFaceFromSegment(IwCurveSegment curve, ref HashSet<PLib.IwPolyVertex> usedVerts)
        {
            if (curve.isDone == true)
                return false;
            IwTransientPoint ptToExplore = curve.GetEndPoint();

            PLib.IwPolyFace face = CreateFaceFromSegmentAndPoint(curve, ptToExplore, ref usedVerts);
            if (face == null)
            {
                face = CreateFaceFromSegmentAndPoint(curve, curve.GetStartPoint(), ref usedVerts);
            }
            if (face == null)
                return false;

            return true;
        }

        /// <summary>
        /// Chooses the next segment to follow from ptToExplore. Among segments there from a
        /// different curve, it takes the one whose chord from ptToExplore makes the smallest angle,
        /// counter-clockwise about rayVector as CCWPositiveAngleBetweenInDegrees returns it, with
        /// the chord back along the current segment. Chords join segment end points, not tangents.
        /// newPtToExplore gets the far end of the pick. Returns null when the current chord is
        /// degenerate, no segment from another curve is there, or the pick is done.
        /// </summary>
        protected IwCurveSegment FindSegmentWithLeastAngle(IwCurveSegment curve, IwTransientPoint ptToExplore, out IwTransientPoint newPtToExplore)
        {
            newPtToExplore = null;
            IwCurveSegment leastAngleSegment = null;
            IwTArray<IwCurveSegment> segmentsToExplore = ptToExplore.adjCurveSegments;
            IwBSplineCurve oldCurve = curve.bSCurve;
            double dAngle = IwMath.BigDouble;
            IwVector3d currentVect = new IwVector3d();
            IwVector3d vectToExplore = new IwVector3d();
            // currentVect points from ptToExplore back to the other end of the current segment,
            // whichever end ptToExplore is.
            if (curve.GetEndPoint() == ptToExplore)
                currentVect = curve.GetStartPoint().point - curve.GetEndPoint().point;
            else
                currentVect = curve.GetEndPoint().point - curve.GetStartPoint().point;
            if (currentVect.Length() < IwMath.EffectiveZero)
                return null;
            for (int i = 0; i < segmentsToExplore.GetSize(); ++i)
            {
                IwCurveSegment curveSegment = segmentsToExplore[i];
                // Segments of the same curve are skipped, so every step turns onto another curve,
                // and a point that lies on only one curve ends the walk.
                if (curveSegment.bSCurve != curve.bSCurve)
                {
                    if (curveSegment.GetEndPoint() == ptToExplore)
                        vectToExplore = curveSegment.GetStartPoint().point - curveSegment.GetEndPoint().point;
                    else
                        vectToExplore = curveSegment.GetEndPoint().point - curveSegment.GetStartPoint().point;
                    if (vectToExplore.Length() < IwMath.EffectiveZero)
                        continue;
                    double angle = rayVector.CCWPositiveAngleBetweenInDegrees(vectToExplore, currentVect);
                    if (angle < dAngle)
                    {
                        dAngle = angle;
                        leastAngleSegment = curveSegment;
                    }
                }
            }
            if (leastAngleSegment != null)
            {
                if (leastAngleSegment.GetStartPoint() == ptToExplore)
                {
                    newPtToExplore = leastAngleSegment.GetEndPoint();
                }
                else
                {
                    newPtToExplore = leastAngleSegment.GetStartPoint();
                }
            }
            if (leastAngleSegment == null)
            {
                return null;
            }
            // newPtToExplore has already been set even when the pick is rejected here.
            if (leastAngleSegment.isDone == true)
                return null;
            return leastAngleSegment;
        }

        /// <summary>
        /// Turns a closed chain of segments into one face in brepToCreate. Each segment adds one
        /// corner, every vertex used is recorded in usedVerts, and each segment's timesVisited goes
        /// up by one.
        /// </summary>
        protected PLib.IwPolyFace CreateFaceFromSegmentArray(IwTArray<IwCurveSegment> segmentArray, ref HashSet<PLib.IwPolyVertex> usedVerts)
        {
            PLib.IwPolyFace face = null;
            IwTArray<PLib.IwPolyVertex> newVerts = new IwTArray<PLib.IwPolyVertex>();
            IwTArray<IwVector3d> newPoints = new IwTArray<IwVector3d>();
            int numSegs = segmentArray.GetSize();
            for (int i = 0; i < numSegs; ++i)
            {
                IwCurveSegment cSeg = segmentArray[i];
                cSeg.timesVisited += 1;
                // A segment that holds the previous corner adds its other end; one that does not
                // adds the end the previous segment shares with it. newVerts[i - 1] is the corner
                // of the previous segment, which holds while each segment adds exactly one.
                // Segments A-B, B-C, C-A give corners B, C, A; segments A-B, A-D, D-E give B, A,
                // D.
                if (newVerts.Size > 0)
                {
                    if (cSeg.GetEndPoint().vert != newVerts[i - 1] && cSeg.GetStartPoint().vert != newVerts[i - 1])
                    {
                        IwTransientPoint ptSt1 = segmentArray[i - 1].GetStartPoint();
                        IwTransientPoint ptEnd1 = segmentArray[i - 1].GetEndPoint();
                        IwTransientPoint ptSt2 = cSeg.GetStartPoint();
                        IwTransientPoint ptEnd2 = cSeg.GetEndPoint();
                        if (ptSt1 == ptSt2 || ptSt1 == ptEnd2)
                        {
                            if (!usedVerts.Contains(segmentArray[i - 1].GetStartPoint().vert))
                                usedVerts.Add(segmentArray[i - 1].GetStartPoint().vert);
                            newVerts.Add(ptSt1.vert);
                            newPoints.Add(ptSt1.point);
                        }
                        else if (ptEnd1 == ptSt2 || ptEnd1 == ptEnd2)
                        {
                            newVerts.Add(segmentArray[i - 1].GetEndPoint().vert);
                            newPoints.Add(segmentArray[i - 1].GetEndPoint().point);
                            if (!usedVerts.Contains(ptEnd1.vert))
                                usedVerts.Add(ptEnd1.vert);
                        }
                    }
                    else
                    {
                        if (cSeg.GetEndPoint().vert == newVerts[i - 1])
                        {
                            newVerts.Add(cSeg.GetStartPoint().vert);
                            if (!usedVerts.Contains(segmentArray[i].GetStartPoint().vert))
                                usedVerts.Add(segmentArray[i].GetStartPoint().vert);
                            newPoints.Add(cSeg.GetStartPoint().point);
                        }
                        else
                        {
                            newVerts.Add(cSeg.GetEndPoint().vert);
                            if (!usedVerts.Contains(segmentArray[i].GetEndPoint().vert))
                                usedVerts.Add(segmentArray[i].GetEndPoint().vert);
                            newPoints.Add(cSeg.GetEndPoint().point);
                        }
                    }
                }
                // The first segment opens the loop with its end vertex.
                if (newVerts.Size == 0)
                {
                    if (!usedVerts.Contains(segmentArray[i].GetEndPoint().vert))
                        usedVerts.Add(segmentArray[i].GetEndPoint().vert);
                    newVerts.Add(cSeg.GetEndPoint().vert);
                    newPoints.Add(cSeg.GetEndPoint().point);
                }
            }
            IwTArray<PLib.IwPolyEdge> edgeArray;
            // Corner points and vertices are passed in matching order.
            face = brepToCreate.CreateFaceAndGlueEdges(newPoints, newVerts, out edgeArray);
            if (debugMe)
            {
                g.e();
                face.Draw();
                g.s();
            }
            return face;
        }

        /// <summary>
        /// Follows least-angle turns from ptToExplore, collecting segments, until more than two are
        /// collected and the latest touches either end of the starting segment. It then builds the
        /// face from the chain. Any dead end returns null and makes no face. For A-B explored from
        /// B, the steps B-C and C-A close a triangle because C-A touches A.
        /// </summary>
        protected PLib.IwPolyFace CreateFaceFromSegmentAndPoint(IwCurveSegment curve, IwTransientPoint ptToExplore, 
            ref HashSet<PLib.IwPolyVertex> usedVerts)
        {
            IwTransientPoint otherEndPoint = null;
            if (curve.GetEndPoint() == ptToExplore)
            {
                otherEndPoint = curve.GetStartPoint();
            }
            else
            {
                otherEndPoint = curve.GetEndPoint();
            }
            IwTArray<IwCurveSegment> segmentArray = new IwTArray<IwCurveSegment>();
            segmentArray.Add(curve);
            PLib.IwPolyFace face = null;
            IwCurveSegment curveSegment = curve;
            IwTransientPoint currentPoint = ptToExplore;
            IwTransientPoint newPtToExplore = null;
            IwCurveSegment leastAngleSegment = null;
            do
            {
                leastAngleSegment = FindSegmentWithLeastAngle(curveSegment, currentPoint, out newPtToExplore);
                if (leastAngleSegment == null)
                    return null;
                currentPoint = newPtToExplore;
                curveSegment = leastAngleSegment;
                segmentArray.Add(leastAngleSegment);
            } while (!(segmentArray.GetSize() > 2 && (leastAngleSegment.GetStartPoint() == ptToExplore || 
                leastAngleSegment.GetEndPoint() == ptToExplore || 
                leastAngleSegment.GetStartPoint() == otherEndPoint || leastAngleSegment.GetEndPoint() == otherEndPoint)));
            face = CreateFaceFromSegmentArray(segmentArray, ref usedVerts);
            return face;
        }

        /// <summary>
        /// Returns the first stored split point within distForCurves of point, together with its
        /// vertex. If none is found, it makes a standalone vertex in brepToCreate, constrained to
        /// the reference, and a new split point that holds it. The search is linear over
        /// allTransientPoints.
        /// </summary>
        protected void CreatePolyVertAndTransientPt(IwVector3d point, out IwTransientPoint tp, out PLib.IwPolyVertex pV)
        {
            tp = null;
            pV = null;
            for (int i = 0; i < allTransientPoints.GetSize(); ++i)
            {
                double dist = (point - allTransientPoints[i].point).Length();
                if (dist < distForCurves)
                {
                    tp = allTransientPoints[i];
                    pV = tp.vert;
                    return;
                }
            }
            brepToCreate.MakeStandalonePolyVertex(point, IwMath.EffectiveZero, out pV);
            pV.IsConstrainedToReference = true;
            tp = new IwTransientPoint(point);
            tp.vert = pV;
            allTransientPoints.Add(tp);
        }

        /// <summary>
        /// Cuts the curve at the given parameters, plus 0 and 1, into consecutive segments. Each
        /// segment is added to allCurves and to the adjacency lists of both its end points. The
        /// caller's parameter list is sorted and extended in place. Parameters 0.6, 0.3 become 0,
        /// 0.3, 0.6, 1 and give three segments.
        /// </summary>
        public void CreateTransientPointObjectsAndCurveSegments(IwBSplineCurve curve, IwTArray<double> parameters)
        {
            IwTArray<IwTransientPoint> segmentTransientPointsToProcess = new IwTArray<IwTransientPoint>();
            IwGU.BubbleSortDoubleArray(parameters);
            parameters.AddToStart(0.0);
            parameters.Add(1.0);
            for (int i = 0, sz = parameters.GetSize(); i < sz; ++i)
            {
                double eval = parameters[i];
                IwVector3d point = new IwVector3d();
                curve.EvaluatePoint(eval, out point);
                IwTransientPoint tp;
                PLib.IwPolyVertex pV;
                CreatePolyVertAndTransientPt(point, out tp, out pV);
                segmentTransientPointsToProcess.Add(tp);
                // Once two points are pending they form a segment, and the second then becomes the
                // first of the next segment.
                if (segmentTransientPointsToProcess.GetSize() == 2)
                {
                    IwCurveSegment curveSegment = new IwCurveSegment(segmentTransientPointsToProcess[0], segmentTransientPointsToProcess[1]);
                    curveSegment.bSCurve = curve;
                    allCurves.Add(curveSegment);
                    // A repeated parameter evaluates to the same split point, giving a segment
                    // whose two ends are one point; the contains checks keep it listed there only
                    // once.
                    if (!segmentTransientPointsToProcess[0].adjCurveSegments.DoesContainElement(curveSegment))
                        segmentTransientPointsToProcess[0].adjCurveSegments.Add(curveSegment);

                    if (!segmentTransientPointsToProcess[1].adjCurveSegments.DoesContainElement(curveSegment))
                        segmentTransientPointsToProcess[1].adjCurveSegments.Add(curveSegment);
                    segmentTransientPointsToProcess[0] = segmentTransientPointsToProcess[1];
                    segmentTransientPointsToProcess.RemoveLast();
                }
            }
        }

        /// <summary>
        /// Starts a two-point straight line: later moves rubber-band the second point, and the next
        /// click builds the curve. Picks snap to the reference geometry when there is one, and to
        /// vertices otherwise. Ignored once surfaceCreated is set.
        /// </summary>
        public override void MouseClick(object platformData)
        {
            if (surfaceCreated)
                return;

            makingStraightLines = true;
            IwMouseData mouse = platformData as IwMouseData;
            mouseDownX = mouse.X;
            mouseDownY = mouse.Y;
            MouseIsDown = true;
            IwProjectionPlaneType projectionPlane = IwProjectionPlaneType.None;
            FirstPoint = false;
            IwSelectionType selType = IwSelectionType.ENT_SEL_TYPE_VERTEX;
            Global.ClearSelectionHits();
            if (SubDObject.ReferenceGeometry != null)
                selType = IwSelectionType.ENT_SEL_TYPE_POINT_ON_REF;

            Selection selection = new Selection(mouse.X, mouse.Y, projectionPlane, selType, Global.ActiveViewport);
            IwSelectedPoint selPt = selection.PickAndSnap(SubDObject.SnappingParameters, SelectedPoints);
            SelectedPoints.Add(selPt);
        }

        /// <summary>
        /// Ends a drag or a click. A release under 2 pixels from the press on both axes is a click:
        /// the first starts a straight line through MouseClick, and the second builds it along the
        /// reference mesh. After a drag or the second click, a current curve is committed and the
        /// command is undone and resent with all curves.
        /// </summary>
        public override void MouseUp(object platformData)
        {
            if (surfaceCreated)
                return;

            IwMouseData mouse = platformData as IwMouseData;
            int newCurrentX = mouse.X;
            int newCurrentY = mouse.Y;
            int diffCurrent1 = System.Math.Abs(newCurrentX - lastScreenX);
            int diffCurrent2 = System.Math.Abs(newCurrentY - lastScreenY);
            // With lastScreenX/Y at 100,100, a release at 102,102 sums to 4 and discards the
            // collected points.
            if ((diffCurrent1 + diffCurrent2) < 5)
            {
                FirstPoint = true;
                SelectedPoints.ReSet();
                return;
            }

            if (SelectedPoints.GetSize() > 0)
            {
                double oneUnitInPixels = Global.ActiveViewport.GetOnePixelSizeInWorldSpace(SelectedPoints[0].point);
            }
            int x = System.Math.Abs(newCurrentX - mouseDownX);
            int y = System.Math.Abs(newCurrentY - mouseDownY);
            if (x < 2 && y < 2)
            {
                if (makingStraightLines == false)
                {
                    MouseClick(platformData);
                    return;
                }
                else if (makingStraightLines == true)
                {

                    // Needs the two points that MouseClick and MouseMove leave in straight-line
                    // mode; the tolerance is 10% of their distance.
                    double distBw = SelectedPoints[0].point.DistanceBetween(SelectedPoints[1].point);
                    double tolerance = distBw * dToleranceScale;
                    currentCurve = IwDrawReferenceGeometryUtility.CreateSplineCurveOnReferenceMeshFromTwoPoints
                        (SelectedPoints[0], SelectedPoints[1], SubDExec.ReferenceGeometry, tolerance, lSampleNum);
                    makingStraightLines = false;
                }
            }
            // The last move position becomes the ray origin for SendCommand and the reference for
            // the next release.
            lastScreenX = lastMouseData.X;
            lastScreenY = lastMouseData.Y;
            if (currentCurve == null)
            {
                FirstPoint = true;
                SelectedPoints.ReSet();
                return;
            }
            // The curve is copied, and the original is disposed, so a later release cannot add it
            // again.
            IwBSplineCurve newCurve = new IwBSplineCurve(currentCurve);
            bSplineCurves.Add(newCurve);
            currentCurve.Dispose();
            currentCurve = null;
            SelectedPoints.ReSet();
            // The previous command result is undone first, so the resend rebuilds the grid from
            // the whole list rather than adding to it.
            faceGridCmd.PublicUndoInternal();
            // SendCommand replaces this with the view ray, since bSplineCurves is not empty here.
            faceGridCmd.rayVector = new IwVector3d(1, 1, 1);
            SendCommand();
        }

        /// <summary>
        /// Resets the snapping state, cancels on a right press, and records the press position for
        /// the click test in MouseUp. While fewer than two points are selected, it picks a
        /// face-filtered point under the cursor and repaints, but adds nothing to SelectedPoints;
        /// MouseMove and MouseClick do that.
        /// </summary>
        public override void MouseDown(object platformData)
        {
            if (surfaceCreated)
                return;

            ParallelSnapEdge = null;
            AngleSnapEdge = null;
            ParallelAndPurpendicular = false;
            AxisSnapped = false;
            IwMouseData mouse = platformData as IwMouseData;
            // cancel selection if the right button is pressed
            if ((mouse.Event != null && mouse.Event.RightButton == MouseButtonState.Pressed) || mouse.RightButton)
            {
                Excape();
                return;
            }

            mouseDownX = mouse.X;
            mouseDownY = mouse.Y;
            IwSubObjectFilterType filter = IwSubObjectFilterType.NonZero | IwSubObjectFilterType.Face;
            MouseIsDown = true;
            if (SelectedPoints.Size < 2)
            {
                FirstPoint = false;
                IwSelectionType selType = IwSelectionType.ENT_SEL_TYPE_VERTEX;
                Global.ClearSelectionHits();
                if (SubDObject.ReferenceGeometry != null)
                    selType = IwSelectionType.ENT_SEL_TYPE_POINT_ON_REF;

                IwSelectedPoint selPt = Selection.PickPoint(mouse.X, mouse.Y, filter, selType, Global.ActiveViewport);
                PLib.IwPolyFace face = selPt.subObjectHit as PLib.IwPolyFace;
                if (face != null)
                {
                    IwSelection selection = SubDObject.SubDExec.CurrentSelection;
                }
                Global.RepaintAllViews();
                return;
            }
        }

        /// <summary>
        /// Backspace removes the last committed curve. The command's result is undone, the curve is
        /// removed from this mode's list and from the command's newCurves, and the grid is rebuilt
        /// from the curves that remain. m_onDelete is set on the command only for the span of this
        /// rebuild.
        /// </summary>
        public override void KeyDown(object platformData)
        {
            if (NativeMethods.IsKeyDown(WindowsKey.Back) && bSplineCurves.Size > 0)
            {
                faceGridCmd.PublicUndoInternal();
                faceGridCmd.m_onDelete = true;
                bSplineCurves.RemoveLast();
                currentCurve = null;
                faceGridCmd.newCurves.RemoveLast();
                // As in SendCommand, the grid is rebuilt only while curves remain.
                if (bSplineCurves.Size > 0)
                    faceGridCmd.Send();
                SubDExec.OnMeshModified(GeomOperationTypes.CreateFace);
                SubDObject.Invalidate(ValidationTypes.All & ~(ValidationTypes.Multilists | ValidationTypes.Instances));
                GlobalFramework.UICallback.RepaintMainWindow();
                faceGridCmd.m_onDelete = false;
            }
        }

        public override void KeyUp(object platformData)
        {
        }

        /// <summary>
        /// Tracks the cursor in three ways. In move mode it hands off to
        /// ProcessMouseMoveInMoveMode; in straight-line mode the second selected point follows the
        /// pick; while the left button is held it collects drag points. With two or more points and
        /// the button held, currentCurve is refitted from all of them on each move.
        /// </summary>
        public override void MouseMove(object platformData)
        {
            IwMouseData mouse = platformData as IwMouseData;
            GlobalFramework.UICallback.DisableSWSelection();
            IwSelectionType selType = IwSelectionType.ENT_SEL_TYPE_VERTEX;
            if (SubDObject.ReferenceGeometry != null)
                selType = IwSelectionType.ENT_SEL_TYPE_POINT_ON_REF;
            IwProjectionPlaneType projectionPlane = IwProjectionPlaneType.None;
            if (s_InMoveMode)
            {
                ProcessMouseMoveInMoveMode(mouse);
                return;
            }

            Global.ClearSelectionHits();
            Selection selection = new Selection(mouse.X, mouse.Y, projectionPlane, selType, Global.ActiveViewport);
            IwSelectedPoint selPt = selection.PickAndSnap(SubDObject.SnappingParameters, SelectedPoints);

            // A move over nothing, outside straight-line mode, only records the position.
            if (selPt.objectHit == null && makingStraightLines == false)
            {
                lastMouseData = mouse;
                ClearAlternateSelections(SubDObject);
                return;
            }
            if (makingStraightLines == true)
            {
                // Keeps at most two points: the clicked start and the latest pick.
                if (SelectedPoints.Size > 1)
                    SelectedPoints.RemoveLast();
                SelectedPoints.Add(selPt);
            }
            else if (mouse.Event != null && mouse.Event.LeftButton == MouseButtonState.Pressed || mouse.LeftButton)
            {
                // FirstPoint is false after a press in MouseDown or MouseClick, and true after
                // MouseUp resets the points.
                if (SelectedPoints.GetSize() == 0)
                {
                    SelectedPoints.Add(selPt);
                }
                else if (SelectedPoints.Size == 1 && FirstPoint == false)
                {
                    SelectedPoints.Add(selPt);
                }
                else if (SelectedPoints.Size > 1)
                {
                    // Later points are spaced by Manhattan pixel distance from the next-to-last
                    // point, not the last. With that point at 100,100, a pick at 103,101 sums to 4
                    // and is not added while minPixDist is 5. Adding the third point marks the
                    // drag as started.
                    int diff = System.Math.Abs(selPt.screenX - SelectedPoints.GetNextToLast().screenX)
                        + System.Math.Abs(selPt.screenY - SelectedPoints.GetNextToLast().screenY);
                    if (SelectedPoints.Size > 2)
                    {
                        if (diff > minPixDist)
                        {
                            SelectedPoints.Add(selPt);
                        }
                    }
                    else if (SelectedPoints.Size <= 2)
                    {
                        if (diff > minPixDist)
                        {
                            SelectedPoints.Add(selPt);
                            DraggingMouse = true;
                        }
                    }
                }
            }
            if (SelectedPoints.Size > 1)
            {
                if (mouse.Event != null && mouse.Event.LeftButton == MouseButtonState.Pressed || mouse.LeftButton)
                {
                    IwTArray<IwVector3d> pts = new IwTArray<IwVector3d>();
                    foreach (IwSelectedPoint pt in SelectedPoints)
                    {
                        // Consecutive points closer than EffectiveZeroSquareRoot are dropped, so
                        // the fit gets no repeated points.
                        if (pts.Size > 0)
                        {
                            double dd = pts.GetLast().DistanceBetween(pt.point);
                            if (dd < IwMath.EffectiveZeroSquareRoot)
                                continue;
                        }
                        pts.Add(pt.point);
                    }
                    // The previous fit is disposed before a new one replaces it on every move.
                    if (currentCurve != null)
                    {
                        currentCurve.Dispose();
                        currentCurve = null;
                    }
                    {
                        // More than six points get an approximating cubic with 4 + n/3 control
                        // points, so 12 points give 8. Three to six points are interpolated, and
                        // fewer leave no curve.
                        if (pts.Size > 2)
                        {
                            IwBSplineCurve tempCurve;
                            if (pts.Size > 6)
                            {
                                IwBSplineCurve.CreateApproximatingCurve(4 + pts.Size / 3, IwCurveParameterizationType.Chord, 3,
                                    3, pts, null, null, null, out tempCurve, false);
                            }
                            else if (pts.Size > 2)
                            {
                                IwBSplineCurve.CreateInterpolatingCurve(IwCurveParameterizationType.Chord, 3, 3, pts, null,
                                    null, true, out tempCurve);
                            }
                            else
                            {
                                IwBSplineCurve.CreateLineSegment(3, pts[0], pts[1], out tempCurve);
                            }
                            currentCurve = new IwBSplineCurve(3);
                            currentCurve = tempCurve;
                        }
                    }
                }
            }
            // Stored on every move that gets this far, so MouseUp reads the latest position.
            lastMouseData = mouse;
            ClearAlternateSelections(SubDObject);
            Global.RepaintAllViews();
        }
    }
}
