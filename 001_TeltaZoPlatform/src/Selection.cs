using TeltaZo.IwGeometry;
using TeltaZo.Poly;
using TeltaZo.SubdivisionLibrary;

namespace TeltaZo.Platform
{
    /// <summary>
    /// Class that is used to perform a pick operation and snap to the underlying stuff.
    /// </summary>
    public class Selection
    {
        public int ScreenX { get; set; }
        public int ScreenY { get; set; }
        public IwProjectionPlaneType ProjectionPlaneType { get; set; }
        public IwSelectionType SelectionType { get; set; }
        public IwSubObjectFilterType SubObjPickingFilter { get; set; } 
        public Viewport InViewport { get; set; }
        public IwVector3d ReferenceOrigin { get; set; }

        public Selection(int screenX, int screenY, IwProjectionPlaneType projPlaneType, IwSelectionType selectionType, Viewport viewport)
        {
            ScreenX = screenX;
            ScreenY = screenY;
            ProjectionPlaneType = projPlaneType;
            SelectionType = selectionType;
            InViewport = viewport;
            // With the origin as the default reference, an eye-facing pick with no earlier points
            // gives the ray point nearest the world origin.
            ReferenceOrigin = new IwVector3d(0.0, 0.0, 0.0);
            SubObjPickingFilter = IwSubObjectFilterType.All;
        }

        /// <summary>
        /// This always projects onto the active construction plane, with the given sub-object
        /// filter.
        /// </summary>
        public static IwSelectedPoint PickPoint(int screenX, int screenY, IwSubObjectFilterType subObjectFilter, IwSelectionType selType, Viewport viewport)
        {
            // Next, do either a pick or compute the WorkPlane intersection
            Selection pd = new Selection(screenX, screenY, IwProjectionPlaneType.ConstructionPlane, selType, viewport);
            pd.SubObjPickingFilter = subObjectFilter;
            IwSelectedPoint thePoint = pd.PickPoint();
            return thePoint;
        }

        /// <summary>
        /// Determine what the user picked, either using the construction plane or geometry in the scene.
        /// and then snap it to underlying geometry if necessary.
        /// </summary>
        /// <param name="snappingParameters">The snap-to state</param>
        /// <param name="optPreviouslySelectedPoints">If there were previously selected points, pass them in
        /// so they can be used as the reference point(s) if snapping is enabled.</param>
        public IwSelectedPoint PickAndSnap(IwSnappingParameters snappingParameters, IwTArray<IwSelectedPoint> optPreviouslySelectedPoints)
        {
            IwSelectedPoint referencePoint = null;

            // If we have points in the buffer already, then we can use those to set the
            // new reference point and to set the projection type (using additional info
            // to furter refine it from PreviousSelectionInfo). We do not want to modify the
            // projection plane type in PickInfo in that case!
            if (optPreviouslySelectedPoints != null && optPreviouslySelectedPoints.Size > 0)
            {
                // If we have an existing point in a construction plane, only set the
                // reference to the new point only. Supply that depth for the new
                // selection within the construction plane instead of the projection
                // plane default.
                ReferenceOrigin = optPreviouslySelectedPoints.GetLast().point;

                // With one earlier point that point is the reference. With more, the next-to-last
                // one is used, since the last one already serves as ReferenceOrigin.
                if (optPreviouslySelectedPoints.Size == 1)
                {
                    referencePoint = optPreviouslySelectedPoints[0];
                }
                else if (optPreviouslySelectedPoints.Size > 1)
                {
                    referencePoint = optPreviouslySelectedPoints.GetNextToLast();
                }
            }

            IwSelectedPoint thePoint = PickPoint();
            VPGASubDObject objHit = thePoint.objectHit as VPGASubDObject;
            if (objHit != null)
            {   // This is what we hit when doing the picking, now see if we have some of its sub-objects            
                IwPolyVertex vertex = thePoint.subObjectHit as IwPolyVertex;
                if (vertex != null)
                {   // Go from the original subd vertex hit to the position where its located
                    // In SubD mesh display the vertex is moved to its subdivided position, looked
                    // up by UniqueId. Otherwise the cage position of the vertex is used.
                    if ((objHit.DisplayMode == DisplayMode.SubDMesh) && (objHit == thePoint.objectHit))
                    {
                        IwVector3d temp = objHit.GetSubDVertexPoint(vertex.UniqueId);
                        thePoint.point = temp;
                    }
                    else
                    {
                        thePoint.point = vertex.Point;
                    }

                    // Go from the original point (where subd vertex is located) to the new position in
                    // world space
                    IwVector3d tempVect = objHit.PointInWorldSpace(thePoint.point);
                    thePoint.point = tempVect;
                }
                else
                {   
                    double rayParam, edgeParam;
                    IwPolyEdge edge = thePoint.subObjectHit as IwPolyEdge;
                    if (edge != null)
                    {
                        // The world-space hit is moved into node space first, because edge
                        // projection and the SubD edge lookup work in that space.
                        IwVector3d tpPt = objHit.PointInNodeSpace(thePoint.point); ;
                        if ((objHit.DisplayMode == DisplayMode.SubDMesh) && (objHit == thePoint.objectHit))
                        {
                            // Going from subd parent space into mesh space
                            thePoint.point = objHit.ClosestPointToSubDEdge(edge, tpPt, out rayParam, out edgeParam);
                        }
                        else
                        {
                            // Of the drop results only the ray parameter is used, and it is
                            // evaluated back into the point on the edge nearest the hit.
                            edge.DropPoint(tpPt, out rayParam, out edgeParam);
                            thePoint.point = edge.Evaluate(rayParam);
                        }

                        // Go from the original point (where subd pe is located) to the new position in
                        // world space
                        IwVector3d tempVect2 = objHit.PointInWorldSpace(thePoint.point);
                        thePoint.point = tempVect2;
                    }
                }
            }

            GraphicObject theEditObject = Global.OpenContext.GraphicObjContainer.EditObject;

            return thePoint;
        }

        /// <summary>
        /// Determine what the user picked, either using the construction plane or geometry in the scene and return it.
        /// </summary>
        public IwSelectedPoint PickPoint()
        {
            IwVector3d rayStart, rayVector;
            InViewport.CreateWorldSpaceRay64(ScreenX, ScreenY, out rayStart, out rayVector);

            // We'll default to using the active construction plane as the fallback.
            IwVector3d snapPoint = new IwVector3d(0.0, 0.0, 0.0);
            IwVector3d planeXAxis = new IwVector3d(1.0, 0.0, 0.0);
            IwVector3d planeYAxis = new IwVector3d(0.0, 1.0, 0.0);

            object selectedNode = null;
            object selectedEntity = null;

            // Only the eye-facing plane and the construction plane are handled. Any other type
            // trips the assert and keeps the default origin and the world X and Y axes.
            if (ProjectionPlaneType == IwProjectionPlaneType.ObjectSpaceTowardsEyepoint)
            {
                snapPoint = InViewport.GetViewPlaneWorldPoint(ScreenX, ScreenY);
                // This projection plane type is for the U,V case where the limit is 2.
                IwAxis2Placement viewMatrix = InViewport.Camera.CameraPlacement;
                // The returned point is the point on the view ray nearest ReferenceOrigin, so the
                // result keeps the depth of the last selected point. The axes are the camera's, so
                // the result plane faces the viewer.
                snapPoint = IwGU.LineClosestPoint(rayStart, rayVector, ReferenceOrigin);
                planeXAxis = viewMatrix.XAxis;
                planeYAxis = viewMatrix.YAxis;
            }
            else if (ProjectionPlaneType == IwProjectionPlaneType.ConstructionPlane)
            {
                double raySegmentParam = 0.0; bool planeIsBehind = false;
                ConstructionPlane currentPlane = Global.OpenContext.ConstructionPlaneContainer.ActiveConstructionPlane;
                IwAxis2Placement mySetupMatrix = currentPlane.NodePlacement;

                // Exclude any cases where the plane is nearly parallel with the viewing ray.
                // In other words, if there are a bunch of parallel planes behind the sketch plane
                // whose offsets are equally spaced, this function can return some strange results
                // as it sorts through all the intersections. We eliminate this case, and instead
                // do the approach that is used when NO intersection is found, finding the "nearest"
                // point.
                planeIsBehind = true;
                // When the view ray is perpendicular to the plane normal, it runs parallel to the
                // plane. Intersection is then skipped and planeIsBehind stays true, so the
                // drop branch below is used, as when no intersection is found.
                if (false == rayVector.IsPerpendicularTo(mySetupMatrix.ZAxis))
                {
                    planeIsBehind = false;
                    if (!IwGU.LinePlaneIntersect(
                        rayStart, rayVector,       // These index 0 & 1 respectively.
                        mySetupMatrix.Origin, mySetupMatrix.ZAxis,
                        out raySegmentParam,         // This index 2.
                        out planeIsBehind))          // This index 3.
                    {
                        // This is not parallel, but is behind us.
                        planeIsBehind = true;
                    }
                }

                // Use the plane point to drop a smart point to the drawing surface,
                // and compute distance by setting an estimate.
                if (planeIsBehind)
                {
                    // If the entire thing is behind (normal case):
                    // The preferred result in this case is "drop" to the extents:
                    // First, get the XY vector
                    IwVector2d planeCoordinates
                        = IwGU.PlaneDropPoint(mySetupMatrix, rayStart);

                    snapPoint = mySetupMatrix.Origin + planeCoordinates.x * mySetupMatrix.XAxis +
                        planeCoordinates.y * mySetupMatrix.YAxis;
                }
                else
                {
                    // raySegmentParam is the parameter along rayVector where the ray meets the
                    // plane.
                    snapPoint = rayStart + raySegmentParam * rayVector;
                }
                planeXAxis = mySetupMatrix.XAxis;
                planeYAxis = mySetupMatrix.YAxis;
            }
            else
            {   // Can't have anything but these two
                IwAssert.Fails();
            }

            IwVector3d temp = new IwVector3d();
            if (SelectionType == IwSelectionType.PickObjectOnly || SelectionType == IwSelectionType.PickObjectOrMesh)
            {
                GraphicObject editObj = Global.OpenContext.GraphicObjContainer.EditObject;
                if (editObj != null && editObj.Pick(ScreenX, ScreenY, SubObjPickingFilter))
                {
                    // Pick leaves its result in a shared global hit. It has to be read right away,
                    // before the reference-geometry Pick below replaces it.
                    SelectionHit hit = Global.GetClosestSelectionHit();

                    bool isOK = false;
                    bool haveClosestReference = false;

                    if (editObj.ReferenceGeometry != null)
                    {
                        if (SelectionType == IwSelectionType.PickObjectOrMesh)
                        {
                            // If we have a reference geometry, and we are doing a grip point type selection, we need
                            // to determine if we need to override it with hitting the reference. That depends upon 
                            // the size of the MeshContainer object... and displacement depth of hit if we do hit 
                            // reference geo prior to checking if we've hit our surface or primitive.
                            //
                            if (editObj.ReferenceGeometry.Pick(ScreenX, ScreenY, SubObjPickingFilter))
                            {
                                // This read returns the reference hit. The edit-object hit is held
                                // in hit from before.
                                SelectionHit refHit = Global.GetClosestSelectionHit();

                                // Heuristically compute the size of the MeshContainer object. The depth tolerance is a
                                // percentage of the overall size.
                                //
                                double meshSize = editObj.LocalBoundingBox.GetSize().Length();
                                double refSize = editObj.ReferenceGeometry.LocalBoundingBox.GetSize().Length();
                                const double percentageOfLarger = 0.04;
                                // The tolerance scales with the edited object's bounding-box
                                // diagonal (4 percent of it), so the same rule holds for small and
                                // large models.
                                double depthTolerance = meshSize * percentageOfLarger;

                                // Test reference geometry hit first. "Depth" of hit is used. That is the 'ray start' part of 
                                // the SelectionHit in this case.
                                if (refHit.rayParameterAtHit < hit.rayParameterAtHit)
                                {
                                    double projDepthInFrontOfSurface =
                                        (hit.rayParameterAtHit - refHit.rayParameterAtHit);

                                    if (projDepthInFrontOfSurface > depthTolerance)
                                    {
                                        haveClosestReference = true;
                                    }
                                }
                            }
                        }
                    }

                    if (hit.hitEntity != null)
                    {
                        if (!haveClosestReference)
                        {
                            IwVector3d normal = new IwVector3d();

                            if (hit.hitEntity.GetType() == typeof(IwPolyFace))
                            {
                                IwPolyFace face = hit.hitEntity as IwPolyFace;
                                normal = face.GetNormal(true);
                                // A negative dot product means the face normal points back toward
                                // the eye, so only front-facing faces are accepted. A face seen
                                // from behind leaves isOK false and the plane point is kept.
                                if (hit.rayVector.Dot(normal) < 0.0) // backwards faces are a little iffy in some cases
                                {
                                    isOK = true;
                                }
                            }
                            else if (hit.hitEntity.GetType() == typeof(IwPolyEdge))
                            {
                                IwPolyEdge edge = hit.hitEntity as IwPolyEdge;
                                // A wire edge has no face to give a normal, so it is never
                                // accepted here and the pick falls back to the plane point.
                                if (edge.IsWire() == false)
                                {
                                    IwPolyFace face = edge.GetPolyFace();
                                    normal = face.GetNormal();
                                    if (hit.rayVector.Dot(normal) < 0.0)
                                    {
                                        isOK = true;
                                    }
                                    else if (edge.Radial != null && edge.Radial.GetPolyFace() != null)
                                    {
                                        IwPolyFace face2 = edge.Radial.GetPolyFace();
                                        IwVector3d normal2 = face2.GetNormal(true);
                                        if (hit.rayVector.Dot(normal2) < 0.0)
                                        {
                                            isOK = true;
                                        }
                                    }
                                }
                            }
                            else if (hit.hitEntity.GetType() == typeof(IwPolyVertex))
                            {
                                IwPolyVertex vertex = hit.hitEntity as IwPolyVertex;
                                IwTArray<IwPolyFace> faces = new IwTArray<IwPolyFace>();
                                vertex.GetPolyFaces(faces);

                                // One front-facing face around the vertex is enough, and the loop
                                // stops at the first one. A vertex with no faces is never
                                // accepted.
                                for (int i = 0; i < faces.GetSize(); i++)
                                {
                                    normal = faces[i].GetNormal(true);
                                    if (hit.rayVector.Dot(normal) < 0.0)
                                    {
                                        isOK = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    if (isOK)
                    {
                        snapPoint = hit.rayStart + hit.rayParameterAtHit * hit.rayVector;
                        temp = hit.rayVector;
                        planeXAxis = hit.placement.XAxis;
                        planeYAxis = hit.placement.YAxis;
                        selectedEntity = hit.hitEntity;
                        selectedNode = hit.hitNode;
                    }
                }
            }

            // Only a PickObjectOrMesh pick with a reference geometry gets this second facing test.
            // Here temp holds the ray direction of the accepted hit, so a positive dot product
            // means the element faces away and the hit is dropped. The later reference pick can
            // then take its place.
            if (SelectionType == IwSelectionType.PickObjectOrMesh && selectedEntity != null)
            {
                GraphicObject editObj = Global.OpenContext.GraphicObjContainer.EditObject;
                if (editObj != null && editObj.ReferenceGeometry != null)
                {
                    IwPolyFace pickedFace = selectedEntity as IwPolyFace;
                    IwPolyEdge pickedEdge = selectedEntity as IwPolyEdge;
                    IwPolyVertex pickedVertex = selectedEntity as IwPolyVertex;

                    if (pickedFace != null || pickedEdge != null || pickedVertex != null)
                    {
                        if (pickedFace != null)
                        {
                            IwVector3d pickedFaceNormal = pickedFace.GetNormal(true);
                            double fDot = pickedFaceNormal.Dot(temp);

                            // Clearing selectedEntity is what lets the reference-geometry pick
                            // below run. snapPoint and the axes still hold the surface hit, unless
                            // that pick replaces them.
                            if (fDot > 0.0)
                            {  // Throw away what we hit if it wasn't right 
                                selectedEntity = null;
                            }
                        }
                        else if (pickedEdge != null)
                        {   // There's no selected plane on the mesh, but the edge could be a wire edge (no polyfaces)
                            IwPolyEdge radialEdge = pickedEdge.GetRadial();
                            IwPolyFace pf1 = pickedEdge.GetPolyFace();
                            if (pf1 != null)
                            {
                                IwVector3d pickedFaceNormal1 = pf1.GetNormal(true);
                                IwPolyFace pf2;

                                if (radialEdge != null)
                                {
                                    pf2 = radialEdge.GetPolyFace();
                                    if (pf2 != null)
                                    {
                                        IwVector3d pickedFaceNormal2 = pf2.GetNormal(true);
                                        // An edge between two faces is judged by the average of
                                        // both normals. For example, normals (0,0,1) and (1,0,0)
                                        // average to (0.5,0,0.5). Only the sign of the dot product
                                        // is used, so the length does not need to be normalised.
                                        pickedFaceNormal1 = (pickedFaceNormal1 + pickedFaceNormal2) / 2.0;
                                    }
                                }

                                double fDot = pickedFaceNormal1.Dot(temp);
                                if (fDot > 0.0)
                                {  // Throw away what we hit if it wasn't right 
                                    selectedEntity = null;
                                }
                            }
                        }
                        else if (pickedVertex != null)
                        {
                            IwTArray<IwPolyEdge> pEdges = new IwTArray<IwPolyEdge>();
                            pickedVertex.GetPolyEdges(pEdges);
                            IwVector3d pickedVertexNormal = new IwVector3d();
                            if (pEdges.GetSize() > 0)
                            {
                                for (int i = 0; i < pEdges.GetSize(); i++)
                                {
                                    IwPolyFace pf = pEdges[i].GetPolyFace();
                                    if (pf != null)
                                    {
                                        pickedVertexNormal += pf.GetNormal(true);
                                    }
                                }
                                pickedVertexNormal /= pEdges.GetSize();

                                double fDot = pickedVertexNormal.Dot(temp);
                                if (fDot > 0.0)
                                {  // Throw away what we hit if it wasn't right 
                                    selectedEntity = null;
                                }
                            }
                        }
                    }
                }
            }

            // This runs when nothing on the edited object was accepted, or when a hit was dropped
            // above. It is also reached when haveClosestReference was set, because that leaves
            // isOK false.
            if (SelectionType == IwSelectionType.PickObjectOrMesh && selectedEntity == null)
            {
                GraphicObject editObj = Global.OpenContext.GraphicObjContainer.EditObject;
                if (editObj != null && editObj.ReferenceGeometry != null && editObj.ReferenceGeometry.Pick(ScreenX, ScreenY, SubObjPickingFilter))
                {
                    bool isValid = true;
                    SelectionHit hit = Global.GetClosestSelectionHit();

                    // If we have symmetry on, the cut plane is assumed to be ZAxis as per our transform commands.
                    if (editObj.UsingSymmetry == true)
                    {
                        IwVector3d pointOnPlane;
                        IwGU.PointProjectToPlane(hit.GetHitPoint(), editObj.SymmetryPlane.Origin, editObj.SymmetryPlane.ZAxis, out pointOnPlane);
                        IwVector3d diff = hit.GetHitPoint() - pointOnPlane;
                        double dotP = diff.Dot(editObj.SymmetryPlane.ZAxis);
                        if (dotP < 0.0)
                        {
                            isValid = false;
                        }
                    }

                    if (isValid)
                    {
                        snapPoint = hit.rayStart + hit.rayParameterAtHit * hit.rayVector;
                        planeXAxis = hit.placement.XAxis;
                        planeYAxis = hit.placement.YAxis;
                        selectedEntity = hit.hitEntity;
                        selectedNode = hit.hitNode;
                    }
                }
            }

            // This branch uses the container pick across all graphic objects instead of the edit
            // object, and the closest hit it gives overrides whatever the plane gave.
            if (SelectionType == IwSelectionType.PickReferenceOrObject && Global.OpenContext.GraphicObjContainer.Pick(ScreenX, ScreenY))
            {
                SelectionHit hit = Global.GetClosestSelectionHit();

                snapPoint = hit.rayStart + hit.rayParameterAtHit * hit.rayVector;
                planeXAxis = hit.placement.XAxis;
                planeYAxis = hit.placement.YAxis;
                selectedEntity = hit.hitEntity;
                selectedNode = hit.hitNode;
            }

            // The placement combines the final point with the axes of whichever source produced
            // it: the plane, the camera or the hit surface.
            IwAxis2Placement resultPlacement = new IwAxis2Placement(snapPoint, planeXAxis, planeYAxis);
            IwSelectedPoint pickPoint = new IwSelectedPoint(ScreenX, ScreenY, rayStart, rayVector, snapPoint, resultPlacement);
            // The hit fields are set only when some entity was accepted. A pure plane pick leaves
            // them as the IwSelectedPoint constructor sets them.
            if (selectedEntity != null)
            {
                pickPoint.subObjectHit = selectedEntity;
                pickPoint.objectHit = selectedNode;
            }
            return pickPoint;
        }
    }
}
