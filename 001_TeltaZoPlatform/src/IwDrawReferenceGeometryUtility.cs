/*
 * Builds reference curves on a reference geometry between two selected points, along one of two
 * paths. The spline path samples the straight line between the points, ray-fires each sample onto
 * the geometry, splits the hits into groups wherever consecutive hits jump along the view ray, and
 * interpolates a cubic-style spline only when the kept groups form a single run. The plane-cut
 * path intersects a mesh with a plane built from the line and the view ray, chains the resulting
 * segments into polylines and loops, bridges open chains across gaps, and keeps chains whose
 * screen projection touches the selection's box. It then fits an approximating curve to each kept
 * chain, closing it when its ends meet. Both paths read Global.ActiveViewport for screen and world
 * conversions, and the segment array is flipped in place while chaining, so later steps see the
 * reoriented segments.
 */
using System;
using System.Collections.Generic;

using TeltaZo.SubdivisionLibrary;
using TeltaZo.IwGeometry;

namespace TeltaZo.Platform
{
    /// <summary>
    /// Stateless holder of static helpers; every method works only on its arguments and the active
    /// viewport.
    /// </summary>
    public class IwDrawReferenceGeometryUtility
    {
        /// <summary>
        /// Splits an ordered list of selected points into consecutive groups and records one flag
        /// per group. A new group starts only when a step is at least dDistanceTolerance long and
        /// its component along the unit view ray, built from the first point's screen position, is
        /// also at least that tolerance. sIsFrontGroups is appended to but never reset, so callers
        /// pass an empty array to keep flags aligned with groups.
        /// </summary>
        static IwStatus DivideSortedSelectedPointsIntoFrontBackPointGroups(
            double dDistanceTolerance,
            IwTArray<IwSelectedPoint> selectPnts,
            IwTGroups<IwSelectedPoint> rFrontBackPntGroups,
            IwTArray<bool> sIsFrontGroups)
        {
            // Only the group container is cleared here; the flag array keeps whatever the caller
            // left in it.
            rFrontBackPntGroups.ReSet();

            int lSelectNum = selectPnts.Size;
            // At least two points are needed because grouping is driven by the step between
            // neighbours.
            if (lSelectNum <= 1) return IwStatus.FAILURE;

            IwVector3d rayOrigin;
            IwVector3d rayDirection;
            // The view ray through the first point's screen position is the single depth axis used
            // to measure every step.
            Global.ActiveViewport.CreateWorldSpaceRay64(selectPnts[0].screenX, selectPnts[0].screenY, out rayOrigin, out rayDirection);

            if (rayDirection.Length() <= IwMath.EffectiveZero)
                return IwStatus.FAILURE;

            rayDirection.Unitize();

            // The first group starts flagged true; a later jump against the ray direction may
            // clear this flag.
            rFrontBackPntGroups.NewGroup();
            sIsFrontGroups.Add(true);

            // Each pass adds the earlier point of the pair, so the last point is still pending
            // when the loop ends.
            for (int i = 1; i < lSelectNum; i++)
            {
                IwSelectedPoint prevSelPnt = selectPnts[i - 1];
                IwSelectedPoint nextSelPnt = selectPnts[i];
                // Short steps below dDistanceTolerance never split, so clusters of nearby hits
                // stay in one group.
                rFrontBackPntGroups.AddObjectToCurrentGroup(prevSelPnt);

                double dist = prevSelPnt.point.DistanceBetween(nextSelPnt.point);

                // Only steps long enough in 3D are examined further; their depth component is then
                // measured separately.
                if (dist >= dDistanceTolerance)
                {
                    IwVector3d vec1 = nextSelPnt.point - prevSelPnt.point;
                    double dDot = vec1.Dot(rayDirection);

                    bool isBehind = false;

                    // A negative dot means the next point lies against the ray direction; the sign
                    // is stored and the magnitude is kept for the threshold test.
                    if (dDot < 0.0)
                    {
                        isBehind = true;
                        dDot *= -1;
                    }

                    // Worked example with tolerance 1: a step of length 5 whose dot is -4 splits,
                    // because |-4| >= 1; a step of length 3 whose dot is 0.5 does not split, since
                    // most of it runs across the ray.
                    if (dDot >= dDistanceTolerance)
                    {
                        rFrontBackPntGroups.NewGroup();
                        if(isBehind == true)
                        {
                            // A jump against the ray direction clears the flag of the group just
                            // left, marking it as lying on the far side.
                            sIsFrontGroups[sIsFrontGroups.Size - 1] = false;
                        }
                        // The new group's flag equals isBehind: true after a jump against the ray,
                        // false after a jump along it. Example flags for steps (-4, then +2) are
                        // [false, true, false].
                        sIsFrontGroups.Add(isBehind);
                    }
                }

            }

            // There always end up one point, so add it to current group.
            rFrontBackPntGroups.AddObjectToCurrentGroup(selectPnts.GetLast());

            return IwStatus.SUCCESS;

        }

        /// <summary>
        /// Returns the points of the flagged groups, merging flagged groups whose facing ends lie
        /// within dDistanceTolerance into one output group. Unflagged groups are dropped. When the
        /// split yields at most one group, every input point is copied out as is. Example: flags
        /// [true, false, true, true], with a 3-unit gap between groups 0 and 2 and a 0.2-unit gap
        /// between groups 2 and 3, at tolerance 1, give output groups {0} and {2, 3}.
        /// </summary>
        public static IwStatus GetFrontConnectedSelectedPoints(
            double dDistanceTolerance,
            IwTArray<IwSelectedPoint> selectPnts,
            IwTGroups<IwSelectedPoint> rFrontConnectedPntGroups
            )
        {
            rFrontConnectedPntGroups.ReSet();
            IwTGroups<IwSelectedPoint> frontBackPntGroups = new IwTGroups<IwSelectedPoint>();
            IwTArray<bool> sIsFrontGroups = new IwTArray<bool>();
            // Failure here (fewer than two points or a degenerate view ray) is passed straight to
            // the caller with an emptied output.
            IwStatus status = DivideSortedSelectedPointsIntoFrontBackPointGroups(dDistanceTolerance, selectPnts, frontBackPntGroups, sIsFrontGroups);

            if (status != IwStatus.SUCCESS) return IwStatus.FAILURE;

            int lGrpNum = sIsFrontGroups.Size;

            // Only one group means no depth jump was found, so the whole input is the result.
            if (lGrpNum <= 1)
            {
                rFrontConnectedPntGroups.Copy(frontBackPntGroups);
                return IwStatus.SUCCESS;
            }

            // lPrevFrontIndex tracks the last flagged group seen; removeIndices collects group
            // indices, with one inner group per merged run.
            int lPrevFrontIndex = -1;
            HashSet<int> used = new HashSet<int>();
            IwTGroups<int> removeIndices = new IwTGroups<int>();
            removeIndices.NewGroup();

            // isEnd stays true while at most one flagged group has been seen, which selects the
            // single-group path after the loop.
            bool isEnd = true;

            for (int i = 0; i < lGrpNum; i++)
            {
                int j = i;

                // Unflagged groups are skipped entirely, so a flagged group is compared with the
                // previous flagged one even when unflagged groups lie between them.
                if (sIsFrontGroups[i] == true)
                {
                    if (lPrevFrontIndex == -1)
                    {
                        lPrevFrontIndex = j;
                    }
                    else
                    {
                        // There are two or more front groups.
                        isEnd = false;

                        // EndIndex is exclusive, so subtracting one gives the last point of the
                        // previous flagged group; its distance to the first point of the current
                        // one decides merging.
                        int prevEndIndex = frontBackPntGroups.EndIndex(lPrevFrontIndex) - 1;

                        int currentStartIndex = frontBackPntGroups.StartIndex(j);

                        IwVector3d a = frontBackPntGroups[prevEndIndex].point;
                        IwVector3d b = frontBackPntGroups[currentStartIndex].point;

                        double dist = a.DistanceBetween(b);

                        // The previous index was usually already added as the current index in the
                        // prior pass; the hash keeps it from being added twice.
                        if (used.Contains(lPrevFrontIndex) == false)
                        {
                            used.Add(lPrevFrontIndex);
                            removeIndices.AddObjectToCurrentGroup(lPrevFrontIndex);
                        }

                        // A gap wider than the tolerance closes the current run, so the current
                        // group starts a new output group.
                        if (dist > dDistanceTolerance)
                        {
                            removeIndices.NewGroup();
                        }


                        if (used.Contains(j) == false)
                        {
                            used.Add(j);
                            removeIndices.AddObjectToCurrentGroup(j);
                        }

                        lPrevFrontIndex = j;

                    }

                }

            }

            // If the Condition is true, only one front group was found,
            // so add it to the set.
            if (isEnd == true && lPrevFrontIndex != -1)
                removeIndices.AddObjectToCurrentGroup(lPrevFrontIndex);


            // Each index group becomes one output group, filled with the points of its member
            // groups in input order.
            IwTArray<int> outGroup = new IwTArray<int>();
            int count = removeIndices.Size;
            for (int i = 0; i < count; i++)
            {
                removeIndices.GetObjectsInGroup(i, outGroup);

                rFrontConnectedPntGroups.NewGroup();

                for (int j = 0; j < outGroup.Size; j++)
                {
                    int currentGroupIndex = outGroup[j];
                    int currentStartIndex = frontBackPntGroups.StartIndex(currentGroupIndex);
                    int currentEndIndex = frontBackPntGroups.EndIndex(currentGroupIndex);

                    for (int ii = currentStartIndex; ii < currentEndIndex; ii++)
                    {
                        rFrontConnectedPntGroups.AddObjectToCurrentGroup(frontBackPntGroups[ii]);
                    }
                }

            }

            return IwStatus.SUCCESS;

        }

        /// <summary>
        /// Samples lSampleNum + 1 evenly spaced points on segment A to B, ray-fires each onto the
        /// reference geometry, and interpolates the hits with chord-length parameterization.
        /// Returns null when the points coincide, when the grouping fails, or when the kept hits do
        /// not form exactly one run. Example: A and B 10 apart with lSampleNum 5 give a step of 2
        /// and samples at 0, 2, 4, 6, 8 and 10.
        /// </summary>
        public static IwBSplineCurve CreateSplineCurveOnReferenceMeshFromTwoPoints(
            IwSelectedPoint selectPnt1,
            IwSelectedPoint selectPnt2,
            IwReferenceGeometryContainer refGeometryContainer,
            double dDistanceTolerance,
            int lSampleNum)
        {
            IwVector3d pointA = selectPnt1.point;
            IwVector3d pointB = selectPnt2.point;

            IwVector3d AtoBVector = pointB - pointA;
            if (AtoBVector.Length() <= IwMath.EffectiveZero)
                return null;

            AtoBVector.Unitize();

            double dDistance = pointB.DistanceBetween(pointA);

            // lSampleNum must be positive; the step is the segment length divided by it.
            double dStep = dDistance / lSampleNum;

            IwAxis2Placement placement = new IwAxis2Placement();

            IwTArray<IwSelectedPoint> outSelectPnts = new IwTArray<IwSelectedPoint>();

            // The loop runs lSampleNum + 1 times so both endpoints are sampled; misses are
            // skipped, so fewer hits than samples may reach the fit.
            for (int i = 0; i < lSampleNum + 1; i++)
            {
                IwVector3d originPoint = pointA + i * dStep * AtoBVector;
                double dSelectDist;
                IwVector3d selectPnt;

                // Only hits returned by RayFire with the huge length limit IwMath.BigDouble are
                // kept; the hit distance itself is not used.
                if (refGeometryContainer.RayFire(originPoint, IwMath.BigDouble, out dSelectDist, out selectPnt) == false)
                    continue;

                IwVector3d ray = selectPnt - originPoint;
                // The synthetic selected point carries screen position (0, 0), the sample as
                // origin, the offset to the hit as ray and the hit as its point; the grouping step
                // later builds its view ray from that (0, 0) screen position.
                IwSelectedPoint sPnt = new IwSelectedPoint(0, 0, originPoint, ray, selectPnt, placement);
                outSelectPnts.Add(sPnt);

            }




            IwTGroups<IwSelectedPoint> sortSelectedPnts = new IwTGroups<IwSelectedPoint>();
            // Grouping splits the hits at depth jumps, so samples that landed on separate surfaces
            // along the view end up in separate groups.
            IwStatus sortStatus = IwDrawReferenceGeometryUtility.GetFrontConnectedSelectedPoints(dDistanceTolerance, outSelectPnts, sortSelectedPnts);

            if (sortStatus != IwStatus.SUCCESS)
                return null;

            // More than one run means the hits are disconnected in depth, and no single curve is
            // built.
            if (sortSelectedPnts.Size != 1)
                return null;

            IwTArray<IwVector3d> ctrlPnts = new IwTArray<IwVector3d>();

            // outSelectPnts is reused here to receive the points of the only group, which become
            // the interpolation points in order.
            sortSelectedPnts.GetObjectsInGroup(0, outSelectPnts);
            int count = outSelectPnts.Size;
            ctrlPnts.SetSize(count);
            for (int i = 0; i < count; i++)
            {
                IwSelectedPoint iiPnt = outSelectPnts[i];
                ctrlPnts[i] = iiPnt.point;
            }


            IwBSplineCurve iwCurve = null;
            // The curve interpolates every kept hit using chord-length parameterization; on
            // failure iwCurve stays null and null is returned.
            IwBSplineCurve.CreateInterpolatingCurve(IwCurveParameterizationType.CHORD_LENGTH,
                            3,
                            3, ctrlPnts,
                            null,
                            null,
                            true,
                            out iwCurve);

            return iwCurve;
        }

        /// <summary>
        /// Returns true and fills intersectionSegments with the mesh cut by a plane through
        /// startPt, but only after at least one sample on the line between the two points snaps to
        /// an object on screen. Returns false for coincident points, when nothing snaps, or when
        /// the container is not a mesh container. The output array is reset first, so on false it
        /// is empty.
        /// </summary>
        static bool FindTwoPointsPlaneMeshIntersection(
                    IwSelectedPoint selectStartPt,
                    IwSelectedPoint selectEndPt,
                    IwReferenceGeometryContainer referenceGeoContainer,
                    int lSampleNumber,
                    IwSnappingParameters snapParameters,
                    IwTArray<FaceIntersectionSegment> intersectionSegments
                    )
        {
            intersectionSegments.ReSet();

            bool bFound = false;

            IwVector3d startPt = selectStartPt.point;
            IwVector3d endPt = selectEndPt.point;

            IwVector3d vec = endPt - startPt;
            double dVecLength = vec.Length();

            // Coincident points give no direction for the plane, so the search stops before any
            // picking.
            if (dVecLength <= IwMath.EffectiveZero) return bFound;

            vec.Unitize();

            double dStep = dVecLength / lSampleNumber;

            IwSelectionType selectionType = IwSelectionType.POINT;

            IwProjectionPlaneType projPlaneType = IwProjectionPlaneType.OFF;

            // Searching for a snappable position on the line
            bool bSnapped = false;
            // Each of the lSampleNumber + 1 samples is projected to the screen and picked with
            // snapping; the first hit ends the search.
            for (int i = 0; i < lSampleNumber + 1; i++)
            {
                IwVector3d iiPt = startPt + i * dStep * vec;

                int lSX;
                int lSY;
                double screenDepth;
                Global.ActiveViewport.WorldToScreen(iiPt, out lSX, out lSY, out screenDepth);

                Selection pSel = new Selection(lSX, lSY, projPlaneType, selectionType, Global.ActiveViewport);
                // Only whether something was hit matters here; the snapped position is not carried
                // forward.
                IwSelectedPoint snapPoint = pSel.PickAndSnap(snapParameters, null);
                if (snapPoint.objectHit != null)
                {
                    bSnapped = true;
                    break;
                }

            }

            // Without any snap hit along the line, no plane cut is attempted.
            if (bSnapped == false)
                return bFound;


            int sx = selectStartPt.screenX;
            int sy = selectStartPt.screenY;

            IwVector3d rayOrigin;
            IwVector3d rayDirection;
            // The plane orientation comes from the view ray through the start point's screen
            // position, so the cut depends on the current view.
            Global.ActiveViewport.CreateWorldSpaceRay64(sx, sy, out rayOrigin, out rayDirection);
            
            // The plane normal is formed from the line direction and the view ray direction with
            // the vector * operator, so the plane contains the line as seen from the viewport.
            IwVector3d planeNormal = vec * rayDirection;


            // Plane intersection is available only on the mesh container type; other reference
            // containers make the method return false.
            IwMeshClassReferenceGeometryContainer meshContainer = referenceGeoContainer as IwMeshClassReferenceGeometryContainer;

            if (meshContainer == null)
                return false;

            // Segments come back unordered and unoriented; the chaining helpers below orient and
            // order them.
            meshContainer.PlaneIntersect(startPt, planeNormal, intersectionSegments);

            bFound = true;

            return bFound;
        }


        /// <summary>
        /// Reports whether segment 2 touches segment 1 within dTolerance, testing endpoint pairs in
        /// a fixed order where the first match wins. rSameOrient tells whether segment 2 already
        /// runs in segment 1's direction, and rConnectToEnd tells whether it attaches at segment
        /// 1's end rather than its start. Both outputs stay true when no pair matches.
        /// </summary>
        static bool IsSegConnected(double dTolerance,
                            IwVector3d startPt1,
                            IwVector3d endPt1,
                            IwVector3d startPt2,
                            IwVector3d endPt2,
                            out bool rSameOrient,
                            out bool rConnectToEnd)
        {
            bool bFoundConnect = true;

            rSameOrient = true;
            rConnectToEnd = true;

            // Squared distances are compared against the squared tolerance to avoid square roots.
            double dTolSquared = dTolerance * dTolerance;

            // Case table: end1 to start2 gives (same, end); end1 to end2 gives (reversed, end);
            // start1 to start2 gives (reversed, start); start1 to end2 gives (same, start).
            if (endPt1.DistanceBetweenSquared(startPt2) <= dTolSquared)
            {

            }
            else if (endPt1.DistanceBetweenSquared(endPt2) <= dTolSquared)
            {
                rSameOrient = false;
            }
            else if (startPt1.DistanceBetweenSquared(startPt2) <= dTolSquared)
            {
                rSameOrient = false;
                rConnectToEnd = false;
            }
            else if (startPt1.DistanceBetweenSquared(endPt2) <= dTolSquared)
            {
                rConnectToEnd = false;
            }
            else
                bFoundConnect = false;


            return bFoundConnect;



        }

        /// <summary>
        /// Grows one chain from AllSegs[initIndex] by repeatedly scanning every unused segment for
        /// one touching the chain's current start or end. A matching segment is marked used,
        /// flipped in AllSegs when reversed, and appended or prepended, with its flip flag placed
        /// at the same position. The caller must already have added initIndex to usedIndexHash, or
        /// the seed could be matched against itself. Each addition costs a full scan, so chaining n
        /// segments takes on the order of n squared checks.
        /// </summary>
        static void FindConnectedIsctSegsFlow(
            double dTolerance,
            int initIndex,
            IwTArray<FaceIntersectionSegment> AllSegs,
            HashSet<int> usedIndexHash,
            IwTArray<int> rSortSegs,
            IwTArray<bool> rSegFlipNorms,
            out bool rbIsClosed)
        {
            rbIsClosed = false;
            rSortSegs.ReSet();
            rSegFlipNorms.ReSet();

            // The seed segment is never flipped, so its orientation defines the chain's direction.
            rSortSegs.Add(initIndex);
            rSegFlipNorms.Add(false);//same as initial seg

            int allSegCount = AllSegs.Size;

            FaceIntersectionSegment seg = AllSegs[initIndex];
            IwVector3d initialStartPt = seg.startPoint;
            IwVector3d initialEndPt = seg.endPoint;

            bool cont = false;
            // Ends through the returns below: either no touching segment remains or the chain's
            // ends meet.
            while (cont == false)
            {
                bool found = false;

                for (int i = 0; i < allSegCount; i++)
                {
                    int iiIndex = i;

                    // Segments used by earlier chains or earlier in this chain are skipped through
                    // the shared hash, so each segment joins at most one chain.
                    if (usedIndexHash.Contains(iiIndex) == false)
                    {
                        FaceIntersectionSegment iiSeg = AllSegs[iiIndex];

                        IwVector3d iiStartPt = iiSeg.startPoint;
                        IwVector3d iiEndPt = iiSeg.endPoint;

                        bool iiSameOrient;
                        bool iiConnectToEnd;
                        bool connected = IsSegConnected(
                            dTolerance,
                            initialStartPt,
                            initialEndPt,
                            iiStartPt,
                            iiEndPt,
                            out iiSameOrient,
                            out iiConnectToEnd);
                        if (connected == true)
                        {
                            found = true;

                            usedIndexHash.Add(iiIndex);

                            //Yes. Now determine if seg should be flipped and added at head or tail of array.

                            bool flipped = false;

                            // The flipped segment is written back into AllSegs, so the caller and
                            // later chains see the reoriented points.
                            if (iiSameOrient == false)
                            {
                                iiSeg.SwapPoints();
                                flipped = true;
                                AllSegs[iiIndex] = iiSeg;
                            }


                            // The chain end or start is advanced to the new segment's outer point,
                            // and the scan restarts from index 0 after each addition.
                            if (iiConnectToEnd == true)
                            {
                                rSortSegs.Add(iiIndex);
                                initialEndPt = iiSeg.endPoint;
                                rSegFlipNorms.Add(flipped);
                                break;
                            }
                            else
                            {
                                rSortSegs.InsertAt(0, iiIndex);
                                initialStartPt = iiSeg.startPoint;
                                rSegFlipNorms.InsertAt(0, flipped);
                                break;
                            }




                        }
                    }

                }

                // A full scan without a match means the chain is finished and stays open.
                if (found == false)
                    return;

                // Closure is tested after every addition; when the chain's start and end fall
                // within the tolerance, the chain is a loop and growth stops.
                if (initialStartPt.DistanceBetweenSquared(initialEndPt)
                            <= dTolerance * dTolerance)
                {
                    rbIsClosed = true;
                    return;
                }

            }// while (cont == false)





        }

        /// <summary>
        /// Partitions all segments into chains, one output group per seed, with a parallel closed
        /// flag per group. Seeds are taken in index order, and segments may be flipped in place by
        /// the chaining helper. rIsGroupClosed is appended to but not reset, so callers pass an
        /// empty array.
        /// </summary>
        static void FindConnectedSegsFromIntersectionArrayWithoutFillingGap(
            IwTArray<FaceIntersectionSegment> AllIsctSegs,
            double dToleranceForSegmentConnection,
            IwTGroups<int> rConnectedSegs,
            IwTArray<bool> rIsGroupClosed)
        {


            rConnectedSegs.ReSet();

            HashSet<int> used = new HashSet<int>();
            int lSegCount = AllIsctSegs.Size;
            IwTArray<int> outList = new IwTArray<int>();
            IwTArray<bool> outFlipStates = new IwTArray<bool>();

            for (int i = 0; i < lSegCount; i++)
            {
                int iiIndex = i;

                // The seed is marked used before chaining, as the helper requires.
                if (used.Contains(iiIndex) == false)
                {
                    used.Add(iiIndex);

                    bool bIsClosed;

                    FindConnectedIsctSegsFlow(
                        dToleranceForSegmentConnection,
                        iiIndex,
                        AllIsctSegs,
                        used,
                        outList,
                        outFlipStates,
                        out bIsClosed
                        );




                    rConnectedSegs.NewGroup();
                    int iiCount = outList.Size;
                    for (int j = 0; j < iiCount; j++)
                    {
                        rConnectedSegs.AddObjectToCurrentGroup(outList[j]);
                    }

                    // The closed flag is appended in step with NewGroup, keeping group i and flag
                    // i aligned.
                    rIsGroupClosed.Add(bIsClosed);

                }

            }

        }

        /// <summary>
        /// Chains the segments, then joins open chains end to end across gaps up to
        /// dToleranceForCrossingHoles, treating each open chain as a single chord from its first
        /// start point to its last end point. Output groups hold joined open chains first, followed
        /// by each closed loop unchanged. With one chain, or with at most one open chain, the raw
        /// chains are copied out. Segments in AllIsctSegs can be flipped in place.
        /// </summary>
        static void FindConnectedSegsFromIntersectionArray(
            IwTArray<FaceIntersectionSegment> AllIsctSegs,
            double dToleranceForSegmentConnection,
            double dToleranceForCrossingHoles,
            IwTGroups<int> rConnectedSegs
            )
        {
            //find separate loops that are closed cross segments that create holes
            IwTGroups<int> connectedGrps = new IwTGroups<int>();
            IwTArray<bool> isGroupClosed = new IwTArray<bool>();
            FindConnectedSegsFromIntersectionArrayWithoutFillingGap(AllIsctSegs, dToleranceForSegmentConnection, connectedGrps, isGroupClosed);

            int count = connectedGrps.Size;
            // A single chain needs no joining.
            if (count == 1)
            {
                rConnectedSegs.Copy(connectedGrps);
                return;
            }



            IwTArray<int> nonClosedGrpIndices = new IwTArray<int>();
            IwTArray<FaceIntersectionSegment> nonClosedChords = new IwTArray<FaceIntersectionSegment>();

            // Because chains are oriented during chaining, the first segment's start and the last
            // segment's end are the open chain's two free ends.
            for (int i = 0; i < isGroupClosed.Size; i++)
            {
                if (isGroupClosed[i] == false)
                {
                    nonClosedGrpIndices.Add(i);
                    int startIndex = connectedGrps.StartIndex(i);
                    int endIndex = connectedGrps.EndIndex(i) - 1;
                    FaceIntersectionSegment starting = AllIsctSegs[connectedGrps[startIndex]];
                    FaceIntersectionSegment ending = AllIsctSegs[connectedGrps[endIndex]];
                    IwVector3d startPt = starting.startPoint;
                    IwVector3d endPt = ending.endPoint;
                    FaceIntersectionSegment ff = new FaceIntersectionSegment();
                    ff.startPoint = startPt;
                    ff.endPoint = endPt;
                    nonClosedChords.Add(ff);

                }

            }

            int count1 = nonClosedGrpIndices.Size;
            // Joining needs at least two open chains.
            if (count1 <= 1)
            {
                rConnectedSegs.Copy(connectedGrps);
                return;
            }

            // Finds the shortest chord, measured from an open chain's first point to its last.
            double minDistance = IwMath.BigDouble;
            int nCPCount = nonClosedChords.Size;
            for (int i = 0; i < nCPCount; i++)
            {
                IwVector3d currentStart = nonClosedChords[i].startPoint;
                IwVector3d cuurentEnd = nonClosedChords[i].endPoint;
                double cureentDistance = currentStart.DistanceBetween(cuurentEnd);

                if (cureentDistance < minDistance)
                {
                    minDistance = cureentDistance;
                }

            }

            // Caps the joining tolerance at half the shortest chord, so by the triangle inequality
            // no point can be within tolerance of both ends of a chord longer than twice the
            // tolerance. Example: a caller tolerance of 5 with a shortest chord of 6 becomes 3.
            if (minDistance * 0.5 < dToleranceForCrossingHoles)
            {
                dToleranceForCrossingHoles = minDistance * 0.5;
            }



            HashSet<int> used1 = new HashSet<int>();
            IwTArray<int> nonClosedOutList = new IwTArray<int>();
            IwTArray<bool> nonClosedflips = new IwTArray<bool>();

            IwTArray<int> outIndex = new IwTArray<int>();
            IwTArray<int> connectedGroups = new IwTArray<int>();


            // Chords are chained like segments; each resulting chord chain is expanded back into
            // the segment indices of its open chains.
            for (int i = 0; i < nCPCount; i++)
            {
                int iiIndex = i;

                if (used1.Contains(iiIndex) == false)
                {
                    used1.Add(iiIndex);

                    bool bIsClosed;

                    FindConnectedIsctSegsFlow(
                        dToleranceForCrossingHoles,
                        iiIndex,
                        nonClosedChords,
                        used1,
                        nonClosedOutList,
                        nonClosedflips,
                        out bIsClosed
                        );


                    int nonCount = nonClosedOutList.Size;

                    for (int j = 0; j < nonCount; j++)
                    {
                        int jGroup = nonClosedOutList[j];
                        int realIndex = nonClosedGrpIndices[jGroup];
                        bool flip = nonClosedflips[j];

                        connectedGrps.GetObjectsInGroup(realIndex, outIndex);

                        // A flipped chord means its whole open chain runs backwards, so every
                        // segment in it is swapped and the index order is reversed to keep the
                        // joined chain continuous.
                        if (flip == true)
                        {
                            int outCount = outIndex.Size;
                            for (int k = 0; k < outCount; k++)
                            {
                                int kGroup = outIndex[k];
                                FaceIntersectionSegment oiSeg = AllIsctSegs[kGroup];
                                oiSeg.SwapPoints();
                                AllIsctSegs[kGroup] = oiSeg;
                            }

                            outIndex.ReverseArray();
                        }

                        connectedGroups.Append(outIndex);
                    }

                    // Each chord chain becomes one output group; the scratch arrays are cleared
                    // afterwards for the next chain.
                    rConnectedSegs.NewGroup();
                    for (int j = 0; j < connectedGroups.Size; j++)
                    {
                        rConnectedSegs.AddObjectToCurrentGroup(connectedGroups[j]);
                    }
                    outIndex.ReSet();
                    connectedGroups.ReSet();

                }
            }

            // Closed loops are passed through after the joined open chains, in their original
            // order.
            for (int i = 0; i < isGroupClosed.Size; i++)
            {
                if (isGroupClosed[i] == true)
                {
                    connectedGrps.GetObjectsInGroup(i, outIndex);
                    rConnectedSegs.NewGroup();
                    for (int j = 0; j < outIndex.Size; j++)
                    {
                        rConnectedSegs.AddObjectToCurrentGroup(outIndex[j]);
                    }
                }
            }


        }








        /// <summary>
        /// Collects the indices of chain groups with at least one segment endpoint whose screen
        /// projection falls inside the screen bounding box of the selected points' screen
        /// positions, enlarged by dDrawCurveTolerance. One endpoint inside is enough to keep a
        /// group. Results are in group order.
        /// </summary>
        static void GetLoopsInsideRange(IwTArray<IwSelectedPoint> selectedPnts, IwTArray<FaceIntersectionSegment> allIsctSegs, IwTGroups<int> connectedLoopGroup, double dDrawCurveTolerance, IwTArray<int> inRangeGroupIndices)
        {
            inRangeGroupIndices.ReSet();

            int count = selectedPnts.Size;

            // The box is built from stored screen coordinates, so it reflects where the points
            // were clicked, while segments are projected with the current viewport.
            IwExtent2d bbox = new IwExtent2d();
            bbox.Init();

            for (int i = 0; i < count; i++)
            {
                int sx = selectedPnts[i].screenX;
                int sy = selectedPnts[i].screenY;

                bbox.AddPoint2d(new IwVector2d(sx, sy));

            }

            // The box is enlarged with ExpandRelative using dDrawCurveTolerance, so segments just
            // outside the clicked span can still qualify.
            bbox.ExpandRelative(dDrawCurveTolerance);

            IwTArray<int> connectedIndices = new IwTArray<int>();

            for (int i = 0; i < connectedLoopGroup.Size; i++)
            {
                connectedLoopGroup.GetObjectsInGroup(i, connectedIndices);
                int count1 = connectedIndices.Size;
                bool isContains = false;

                for (int j = 0; j < count1; j++)
                {
                    int jIndex = connectedIndices[j];
                    FaceIntersectionSegment iSegment = allIsctSegs[jIndex];
                    IwVector3d startPnt = iSegment.startPoint;
                    IwVector3d endPnt = iSegment.endPoint;



                    double sDepth;
                    int sx0;
                    int sz0;
                    Global.ActiveViewport.WorldToScreen(startPnt, out sx0, out sz0, out sDepth);

                    int sx2;
                    int sy2;

                    Global.ActiveViewport.WorldToScreen(endPnt, out sx2, out sy2, out sDepth);


                    // Either endpoint inside the box selects the whole group; scanning stops at
                    // the first hit.
                    if (bbox.ContainsPoint2d(new IwVector2d(sx0, sz0))
                        || bbox.ContainsPoint2d(new IwVector2d(sx2, sy2)))
                    {
                        isContains = true;
                        break;
                    }
                }

                if (isContains)
                {
                    inRangeGroupIndices.Add(i);
                }

            }
        }

        /// <summary>
        /// Fits one approximating curve to a chain of segments, first turning the chain into a
        /// point list. When the first point and the last segment's end lie within
        /// dToleranceForCrossingHoles, the chain is treated as closed: a seam vertex is chosen, a
        /// trial fit supplies one vector that is passed twice as a constraint, and rIsPeriodic is
        /// set true. Outputs are null and false on failure.
        /// </summary>
        static IwStatus CreateCurveFromConnectedSegs(double dToleranceForSegmentConnection, double dToleranceForCrossingHoles, double dAverageSegmentLength,
            IwTArray<FaceIntersectionSegment> allIsctSegs,
            IwTArray<int> connectedIndices,
            out IwBSplineCurve rCurve,
            out bool rIsPeriodic)
        {
            rCurve = null;
            rIsPeriodic = false;

            IwTArray<IwVector3d> pntArray = new IwTArray<IwVector3d>();
            int countInGroup = connectedIndices.Size;

            for (int j = 0; j < countInGroup; j++)
            {
                int jIndex = connectedIndices[j];
                FaceIntersectionSegment iSegment = allIsctSegs[jIndex];

                // A segment's start is added only for the first segment or when it is farther than
                // the connection tolerance from the previous end, so joined segments share one
                // point while real gaps keep both points.
                if (j == 0 || iSegment.startPoint.DistanceBetween(pntArray.GetLast()) > dToleranceForSegmentConnection)
                {
                    pntArray.Add(iSegment.startPoint);
                }
                pntArray.Add(iSegment.endPoint);
            }

            // Control point count is a third of the segment count, but never fewer than 10.
            // Example: 60 segments give 20, while 12 segments give 10.
            int nCPCount = Math.Max(10, countInGroup / 3);


            IwVector3d fPoint = pntArray.GetFirst();

            int lastSegIndex = connectedIndices.GetLast();
            IwVector3d lPoint = allIsctSegs[lastSegIndex].endPoint;

            IwTArray<IwVector3d> connectAtoB = null;


            // A closed chain is detected by its first and last points lying within the
            // crossing-hole tolerance, compared in squared form.
            if (fPoint.DistanceBetweenSquared(lPoint) <= dToleranceForCrossingHoles * dToleranceForCrossingHoles)
            {
                double limitPortion = 0.8;
                double tolerance = dAverageSegmentLength * limitPortion;

                int removeIndex = IwMath.BigULong;
                double minPortion = IwMath.BigDouble;

                int pntCount = pntArray.Size;

                // Scans every vertex with cyclic neighbours and picks the one whose two adjacent
                // edges are most nearly equal, measured as |next / prev - 1|. Example: edges 2 and
                // 2.2 score 0.1.
                for (int i = 0; i < pntCount; i++)
                {
                    IwVector3d prevPoint;
                    if (i == 0)
                    {
                        prevPoint = pntArray.GetLast();
                    }
                    else
                    {
                        prevPoint = pntArray[i - 1];
                    }

                    IwVector3d nextPoint;
                    if (i == pntCount - 1)
                    {
                        nextPoint = pntArray[0];
                    }
                    else
                    {
                        nextPoint = pntArray[i + 1];
                    }

                    IwVector3d iiPoint = pntArray[i];

                    double assumingLength = iiPoint.DistanceBetween(prevPoint);
                    double nextLength = iiPoint.DistanceBetween(nextPoint);

                    // Vertices whose adjacent edges are both shorter than 0.8 times the average
                    // segment length are not eligible as seam points.
                    if (assumingLength < tolerance && nextLength < tolerance)
                        continue;


                    // A zero previous edge makes the ratio non-finite; such a vertex is still only
                    // chosen if its score compares below the current minimum.
                    double portion = (nextLength / assumingLength);
                    double bValue = Math.Abs(portion - 1);

                    if (bValue < minPortion)
                    {
                        minPortion = bValue;
                        removeIndex = i;
                    }

                }


                // If no vertex was eligible, the sentinel remains and the closed fit is abandoned.
                if (removeIndex == IwMath.BigULong)
                    return IwStatus.FAILURE;

                // The point list is rotated by the chosen index and closed by repeating its first
                // point at the end, so the fit starts and ends on the same point.
                pntArray.RotateArray(removeIndex);

                pntArray.Add(pntArray.GetFirst());


                IwBSplineCurve closedCurve;
                IwBSplineCurve.CreateApproximatingCurve(
                    nCPCount,
                    IwCurveParameterizationType.CHORD_LENGTH,
                    3,
                    3,
                    pntArray,
                    null,
                    null,
                    null,
                    out closedCurve,
                    false);

                if (closedCurve == null)
                    return IwStatus.FAILURE;

                IwVector3d outVec1;
                IwVector3d outVec;
                // The trial curve is evaluated at both ends of its natural interval; only the
                // second output of each evaluation is used.
                closedCurve.Evaluate1st(closedCurve.NaturalInterval.Min, true, out outVec1, out outVec);


                IwVector3d outVec3;
                IwVector3d outVec2;
                closedCurve.Evaluate1st(closedCurve.NaturalInterval.Max, true, out outVec3, out outVec2);

                // The two end vectors are averaged, and the average is passed twice in the
                // constraint slot of the final fit, which stays null for open chains.
                IwVector3d normalizeNormal = (outVec + outVec2) / 2;

                connectAtoB = new IwTArray<IwVector3d>();
                connectAtoB.Add(normalizeNormal);
                connectAtoB.Add(normalizeNormal);

                rIsPeriodic = true;
            }

            IwBSplineCurve iwCurve = null;
            // The final fit uses the same point list and control point count; for closed chains
            // the point list has already been rotated and closed.
            IwBSplineCurve.CreateApproximatingCurve(
                nCPCount,
                IwCurveParameterizationType.CHORD_LENGTH,
                3,
                3,
                pntArray,
                null,
                connectAtoB,
                null,
                out iwCurve,
                false);

            if (iwCurve == null)
                return IwStatus.FAILURE;


            rCurve = iwCurve;



            return IwStatus.SUCCESS;

        }

        /// <summary>
        /// Builds a curve from each in-range group of connected segments.
        /// </summary>
        /// <param name="dToleranceForSegmentConnection">All the cross sections will generate multiple wires. Use this tolerance to connect them</param>
        public static IwStatus CreateCurvesFromInRangeConnectedSegs(
                    double dToleranceForSegmentConnection,
                    double dToleranceForCrossingHoles,
                    double dAverageSegmentLength,
                    IwTArray<FaceIntersectionSegment> allIsctSegs,
                    IwTGroups<int> ConnectedSegsIndices,
                    IwTArray<int> inRangeGroupIndices,
                    IwTArray<IwBSplineCurve> curves,
                    IwTArray<bool> periodics)
        {
            // Both outputs are reset, and a curve and its periodic flag are added together,
            // keeping the two arrays aligned.
            curves.ReSet();
            periodics.ReSet();

            int count = inRangeGroupIndices.Size;

            IwTArray<int> conSegIndices = new IwTArray<int>();

            for (int i = 0; i < count; i++)
            {
                int iiRandDex = inRangeGroupIndices[i];

                ConnectedSegsIndices.GetObjectsInGroup(iiRandDex, conSegIndices);

                IwBSplineCurve iwCrv = null;
                bool bIsPeriodic;
                IwStatus status = CreateCurveFromConnectedSegs(dToleranceForSegmentConnection, dToleranceForCrossingHoles, dAverageSegmentLength, allIsctSegs, conSegIndices, out iwCrv, out bIsPeriodic);
                // Groups whose fit fails are skipped silently, so curve i need not correspond to
                // in-range group i.
                if (status == IwStatus.SUCCESS && iwCrv != null)
                {
                    curves.Add(iwCrv);
                    periodics.Add(bIsPeriodic);
                }

            }



            // The call counts as successful when at least one curve was built.
            if (curves.Size <= 0)
                return IwStatus.FAILURE;

            return IwStatus.SUCCESS;



        }

        /// <summary>
        /// Runs the plane-cut path end to end: cut the mesh, chain and join the segments, keep
        /// chains near the two selected points on screen, and fit curves. All tolerances scale with
        /// the total cut length. Both outputs are reset first and filled only on success, so any
        /// failure leaves them empty.
        /// </summary>
        public static IwStatus CreatePlaneCutWrapAroundCurvesFromTwoSelectedPoints(
               IwSelectedPoint selectPnt1,
               IwSelectedPoint selectPnt2,
               IwReferenceGeometryContainer referenceGeoContainer,
               int lSampleNumber,
               double dDrawCurveTolerance,
               IwSnappingParameters snapParameters,
               IwTArray<IwBSplineCurve> rWrapAroundCurves,
               IwTArray<bool> rWrapAroundCurvePeriodics,
            double dCrossingHoleToleranceScale = 0.1

            )
        {
            rWrapAroundCurves.ReSet();

            rWrapAroundCurvePeriodics.ReSet();

            IwTArray<FaceIntersectionSegment> intersectionSegments = new IwTArray<FaceIntersectionSegment>();

            bool found = FindTwoPointsPlaneMeshIntersection(selectPnt1, selectPnt2, referenceGeoContainer, lSampleNumber, snapParameters, intersectionSegments);
            if (found == false)
                return IwStatus.FAILURE;


            // The total cut length sets the scale for every tolerance below, and the average
            // segment length is used for seam selection on closed chains.
            double dTotalLength = GetTotalLengthFromSegments(intersectionSegments);

            double dAverageLength = dTotalLength / intersectionSegments.Size;

            // The connection tolerance is tiny relative to the cut, so only numerically coincident
            // endpoints join. Example: a total length of 200 gives 2e-6.
            double dToleranceForSegmentConnection = dTotalLength * 1.0e-08;


            // The hole-crossing tolerance is a fraction of the total length; with the default
            // scale 0.1 and a total of 200 it is 20, before being capped at half the shortest
            // chord.
            double dToleranceForCrossingHoles = dTotalLength * dCrossingHoleToleranceScale;

            IwTGroups<int> connectedSegs = new IwTGroups<int>();
            FindConnectedSegsFromIntersectionArray(intersectionSegments, dToleranceForSegmentConnection, dToleranceForCrossingHoles, connectedSegs);


            IwTArray<int> inRangeGroupIndices = new IwTArray<int>();

            // Only the two picked points define the screen box used to select chains.
            GetLoopsInsideRange(new IwTArray<IwSelectedPoint>() { selectPnt1, selectPnt2 },
                intersectionSegments,
                connectedSegs,
                dDrawCurveTolerance,
                inRangeGroupIndices);


            IwTArray<IwBSplineCurve> inRangeCurves = new IwTArray<IwBSplineCurve>();
            IwTArray<bool> inRangePeriodics = new IwTArray<bool>();
            IwStatus status = CreateCurvesFromInRangeConnectedSegs(
                dToleranceForSegmentConnection,
                dToleranceForCrossingHoles,
                dAverageLength,
                intersectionSegments,
                connectedSegs,
                inRangeGroupIndices,
                inRangeCurves,
                inRangePeriodics);
            if (status != IwStatus.SUCCESS)
                return IwStatus.FAILURE;

            // Curves and periodic flags are appended together, so index i in both outputs
            // describes the same curve.
            rWrapAroundCurves.Append(inRangeCurves);
            rWrapAroundCurvePeriodics.Append(inRangePeriodics);

            return IwStatus.SUCCESS;


        }


        /// <summary>
        /// Sums the straight start-to-end length of every segment; an empty array gives 0.
        /// </summary>
        public static double GetTotalLengthFromSegments(IwTArray<FaceIntersectionSegment> segments)
        {
            double sum = 0.0;

            int count = segments.Size;

            for (int i = 0; i < count; i++)
            {
                FaceIntersectionSegment iiSeg = segments[i];

                double iiLength = iiSeg.startPoint.DistanceBetween(iiSeg.endPoint);

                sum += iiLength;

            }

            return sum;
        }

        /// <summary>
        /// Divides the total segment length by the segment count.
        /// </summary>
        public static double GetAverageLengthFromSegments(IwTArray<FaceIntersectionSegment> segments)
        {
            int totalSeg = segments.Size;

            // An empty array returns 0 instead of dividing by zero.
            if (totalSeg == 0)
                return 0.0;

            double totalLength = GetTotalLengthFromSegments(segments);

            double averageLength = totalLength / totalSeg;

            return averageLength;
        }

        /// <summary>
        /// Returns the length of the open polyline through the points in order, without a closing
        /// edge.
        /// </summary>
        public static double GetTotalLengthOfPointArray(IwTArray<IwVector3d> pointArray)
        {
            double sum = 0.0;

            int count = pointArray.Size;
            if (count <= 1)
                return sum;

            // Consecutive pairs are summed, so n points contribute n - 1 edges, and fewer than two
            // points give 0.
            for (int i = 0; i < count - 1; i++)
            {
                double iiLength = pointArray[i].DistanceBetween(pointArray[i + 1]);

                sum += iiLength;

            }

            return sum;
        }




    }
}
