using System;
using System.Linq;

using TeltaZo;
using TeltaZo.IwGeometry;
using TeltaZo.SubdivisionLibrary;
using TeltaZo.Power;
using TeltaZo.Platform;

#region IwMeshClassReferenceGeometryContainer
/// <summary>
///  This container requires a VPGASubDObject as the the owner of the citizens in this container class.  It is unclear
///  what owner would provide for a mesh, and that it is what this container requires, so us it at your own peril.
/// </summary>
[Serializable]
public class IwMeshClassReferenceGeometryContainer : IwReferenceGeometryContainer
{
    #region Data

    /// <summary>
    /// The mesh.
    /// </summary>
    protected IwMesh m_mesh;

    #endregion

    #region Construction

    /// <summary>
    /// Construct this manager with the mesh class. 
    /// </summary>
    /// <param name="mesh"> The mesh.</param>
    public IwMeshClassReferenceGeometryContainer(IwMesh mesh)
        : base()
    {
        // Stored here, but the searches below read the mesh from the current edit object's
        // reference geometry.
        m_mesh = mesh;
    }
    #endregion

    //
    // Functions
    //
    #region Functions
    public override void PrepareCacheTree()
    {
        // The casts throw unless the edit object is a SubD object whose reference geometry is a
        // mesh object.
        VPGASubDObject subdObject = (VPGASubDObject)Global.GetEditObject();
        AbsShadedGraphicsCacheMesh shadedMeshGCM;
        VPGAMeshObject meshObject = (VPGAMeshObject)subdObject.ReferenceGeometry;
        MeshCollection meshCollection = meshObject.GetMeshCollection(subdObject.SubDModelViewManager.m_triangularMesh);

        shadedMeshGCM = meshCollection.ShadedMeshGCM;
        if (shadedMeshGCM.CacheTree == null)
        {
            shadedMeshGCM.BuildTree(meshObject);
            // If the first build leaves no tree, the collection is fetched again and the build is
            // retried once; the tree may still be null afterwards.
            if (shadedMeshGCM.CacheTree == null)
            {
                meshCollection = meshObject.GetMeshCollection(subdObject.SubDModelViewManager.m_triangularMesh);
                shadedMeshGCM = meshCollection.ShadedMeshGCM;
                shadedMeshGCM.BuildTree(meshObject);
            }
        }
    }

    public void PrepareCacheTree(AbsGraphicsCacheMesh inputGCM)
    {
        VPGASubDObject subdObject = (VPGASubDObject)Global.GetEditObject();
        AbsShadedGraphicsCacheMesh shadedMeshGCM;
        VPGAMeshObject meshObject = (VPGAMeshObject)subdObject.ReferenceGeometry;
        MeshCollection meshCollection = meshObject.GetMeshCollection(subdObject.SubDModelViewManager.m_triangularMesh);

        shadedMeshGCM = meshCollection.ShadedMeshGCM;
        // Only a given cache that has no tree is built; the retry builds the shaded cache, not the
        // given one.
        if (inputGCM.CacheTree == null)
        {
            inputGCM.BuildTree(meshObject);
            if (inputGCM.CacheTree == null)
            {
                meshCollection = meshObject.GetMeshCollection(subdObject.SubDModelViewManager.m_triangularMesh);
                shadedMeshGCM = meshCollection.ShadedMeshGCM;
                shadedMeshGCM.BuildTree(meshObject);
            }
        }
    }


    /// <summary>
    /// Checks to see if the defined plane intersects with the mesh and stores the intersection in a 
    /// FaceIntersectionSegmentArray.  If the plane does intersect, the function returns true; otherwise false.
    /// </summary>
    /// <param name="planePt"></param>
    /// <param name="normal"></param>
    /// <param name="faceIntersectionSegments"></param>
    /// <returns></returns>
    public Boolean PlaneIntersect(IwVector3d planePt, IwVector3d normal, IwTArray<FaceIntersectionSegment> faceIntersectionSegments)
    {
        // The output is cleared first, so on false it is always empty.
        faceIntersectionSegments.ReSet();

        VPGASubDObject subdObject = (VPGASubDObject)Global.GetEditObject();
        VPGAMeshObject meshObject = (VPGAMeshObject)subdObject.ReferenceGeometry;

        Double tol = meshObject.meshExecutive.Mesh.Tolerance;

        PrepareCacheTree();

        MeshCollection meshCollection = meshObject.GetMeshCollection(subdObject.SubDModelViewManager.m_triangularMesh);
        AbsShadedGraphicsCacheMesh shadedMeshGCM = meshCollection.ShadedMeshGCM;

        CacheVertexPrimitive initialPointVertex = new CacheVertexPrimitive(null, planePt);

        IwVector3d[] geomLoc = { normal };
        // Search radius is unbounded, so every face crossed by the plane is collected, not only
        // faces near planePt.
        double dMaxSearchRad = IwMath.BigDouble;
        IwSolutionArray solnArray = new IwSolutionArray(4);

        IwGraphicsCacheSolver solver = new IwGraphicsCacheSolver(IwSolverOperationType.ePlaneIntersectTree,
                                IwSolutionRequestedType.eAllSolutions, tol, dMaxSearchRad, geomLoc, solnArray);
        // checkBothSides lets faces count whichever way they face the plane normal.
        solver.checkBothSides = true;
        IwGCLSPointFace tempSolver = new IwGCLSPointFace(solver, false);
        tempSolver.SetPoint(planePt);

        IwTree<IwAObject> searchTree = new IwTree<IwAObject>(planePt, tol, initialPointVertex);
        solver.SolveTrees(searchTree, shadedMeshGCM.CacheTree.tree, tempSolver);

        if (solver.FaceIntersections == null || solver.FaceIntersections.Size == 0)
        {
            return false;
        }

        faceIntersectionSegments.Append(solver.FaceIntersections);

        return true;
    }

    /// <summary>
    /// Finds the closest point along the normal of a defined vector.  Returns true if found; otherwise false.
    /// </summary>
    /// <param name="initialPoint"></param>
    /// <param name="tol"></param>
    /// <param name="normal"></param>
    /// <param name="distance"></param>
    /// <param name="pointOnRefGeometry"></param>
    /// <returns></returns>
    public override Boolean NormalFire(IwVector3d initialPoint, Double tol, IwVector3d normal, out double distance, out IwVector3d pointOnRefGeometry)
    {
        distance = IwMath.BigDouble;
        pointOnRefGeometry = new IwVector3d();

        VPGASubDObject subdObject = Global.GetEditObject() as VPGASubDObject;
        VPGAMeshObject meshObject = subdObject.ReferenceGeometry as VPGAMeshObject;

        CacheVertexPrimitive initialPointVertex = new CacheVertexPrimitive(null, initialPoint);

        PrepareCacheTree();

        MeshCollection meshCollection = meshObject.GetMeshCollection(subdObject.SubDModelViewManager.m_triangularMesh);
        AbsShadedGraphicsCacheMesh shadedMeshGCM = meshCollection.ShadedMeshGCM; //always get the ShadedMeshGCM, we don't need to take into account something else here

        IwSolutionArray solnArray = new IwSolutionArray(4);
        double dMaxSearchRad = IwMath.BigDouble;
        // The direction is negated for the solver, so the search runs along the given normal from
        // initialPoint.
        IwVector3d[] geomLoc = { -normal };
        IwGraphicsCacheSolver solver = new IwGraphicsCacheSolver(IwSolverOperationType.eGCL,
                                IwSolutionRequestedType.eOneSolution, tol, dMaxSearchRad, geomLoc, solnArray);
        solver.checkBothSides = true;
        IwGCLSPointFace tempSolver = new IwGCLSPointFace(solver, false);

        IwTree<IwAObject> searchTree = new IwTree<IwAObject>(initialPoint, tol, initialPointVertex);
        tempSolver.SetPoint(initialPoint);

        solver.SolveTrees(searchTree, shadedMeshGCM.CacheTree.tree, tempSolver);

        // When nothing is found, the out values stay at BigDouble and the origin.
        if (solnArray.Size == 0)
        {
            IwAssert.Fails();
            return false;
        }

        // Entries 3 to 5 of the solution start vector hold the point on the mesh.
        pointOnRefGeometry.x = solnArray[0].m_vStart[3];
        pointOnRefGeometry.y = solnArray[0].m_vStart[4];
        pointOnRefGeometry.z = solnArray[0].m_vStart[5];

        distance = solnArray[0].m_vStart.m_dSolutionValue;
        
        return true;
    }

    /// <summary>
    /// Finds the closest point before hitting the reference geometry.  Returns true if found; otherwise false.
    /// </summary>
    /// <param name="initialPoint"></param>
    /// <param name="searchRadius"></param>
    /// <param name="distance"></param>
    /// <param name="pointOnReferenceGeometry"></param>
    /// <returns></returns>
    public override Boolean RayFire(IwVector3d initialPoint, Double searchRadius, out double distance, out IwVector3d pointOnReferenceGeometry)
    {
        IwVector3d startPoint, dirVect;
        // Rays through two pixels one pixel apart diagonally, used to find how large one pixel is
        // in the world at the depth of initialPoint.
        Global.ActiveViewport.CreateWorldSpaceRay64(0, 0, out startPoint, out dirVect);

        IwVector3d startPoint2, dirVect2;

        Global.ActiveViewport.CreateWorldSpaceRay64(1, 1, out startPoint2, out dirVect2);

        IwVector3d p1 = IwGU.LineClosestPoint(startPoint, dirVect, initialPoint);
        IwVector3d p2 = IwGU.LineClosestPoint(startPoint2, dirVect2, initialPoint);

        // The diagonal divided by 1.414 gives about one pixel's width, scaled by the snap size and
        // 1.5; for example, a 0.01 unit pixel with a 10 pixel snap gives 0.15.
        double ptDist = Global.SnapSizePixels * (p1.DistanceBetween(p2) / 1.414) * 1.5;

        double tol = ptDist;

        PrepareCacheTree();

        distance = IwMath.BigDouble;
        pointOnReferenceGeometry = new IwVector3d(0.0, 0.0, 0.0);
        VPGASubDObject subdObject = (VPGASubDObject)Global.GetEditObject();
        AbsShadedGraphicsCacheMesh shadedMeshGCM;
        VPGAMeshObject meshObject = (VPGAMeshObject)subdObject.ReferenceGeometry;
        CacheVertexPrimitive initialPointVertex = new CacheVertexPrimitive(null, initialPoint);


        MeshCollection meshCollection = meshObject.GetMeshCollection(subdObject.SubDModelViewManager.m_triangularMesh);
        shadedMeshGCM = meshCollection.ShadedMeshGCM; //always get the ShadedMeshGCM, we don't need to take into account something else here

        IwSolutionArray solnArray = new IwSolutionArray(4);
        double dMaxSearchRad = IwMath.BigDouble;
        // Searches along the view direction from the point, ignoring searchRadius and using the
        // snap size for the tolerance.
        IwVector3d[] geomLoc = { -dirVect };
        IwGraphicsCacheSolver solver = new IwGraphicsCacheSolver(IwSolverOperationType.eGCL,
                                IwSolutionRequestedType.eOneSolution, tol, dMaxSearchRad, geomLoc, solnArray);
        solver.checkBothSides = true;
        IwGCLSPointFace tempSolver = new IwGCLSPointFace(solver, false);

        IwTree<IwAObject> searchTree = new IwTree<IwAObject>(initialPoint, tol, initialPointVertex);
        tempSolver.SetPoint(initialPoint);
        solver.SolveTrees(searchTree, shadedMeshGCM.CacheTree.tree, tempSolver);
        if (solnArray.Size == 0)
        {
            IwAssert.Fails();
            return false;
        }

        pointOnReferenceGeometry.x = solnArray[0].m_vStart[3];
        pointOnReferenceGeometry.y = solnArray[0].m_vStart[4];
        pointOnReferenceGeometry.z = solnArray[0].m_vStart[5];

        distance = solnArray[0].m_vStart.m_dSolutionValue;

        return true;
    }

    /// <summary>
    /// Finds the closest point based on distance.  If optional parameter iwConstraintObjectType is provided, then
    /// restrict to the geometry of that type.   In other words, if provided, find the closest point along an edge 
    /// rather than a shaded face.  Returns true if found; otherwise false.
    /// </summary>
    /// <param name="initialPoint"></param>
    /// <param name="searchRadius"></param>
    /// <param name="distance"></param>
    /// <param name="pointOnReferenceGeometry"></param>
    /// <param name="rayVect"></param>
    /// <param name="optConstraintType"></param>
    /// <returns></returns>
    public override Boolean ClosestPoint(IwVector3d initialPoint, Double searchRadius, out double distance, 
		out IwVector3d pointOnReferenceGeometry, Nullable<IwVector3d> rayVect = null, Nullable<IwConstraintObjectType> optConstraintType = null)
    {            
        IwVector3d startPoint, dirVect;
        Global.ActiveViewport.CreateWorldSpaceRay64(0, 0, out startPoint, out dirVect);
        
        IwVector3d startPoint2, dirVect2;

        Global.ActiveViewport.CreateWorldSpaceRay64(1, 1, out startPoint2, out dirVect2);

        IwVector3d p1 = IwGU.LineClosestPoint(startPoint, dirVect, initialPoint);
        IwVector3d p2 = IwGU.LineClosestPoint(startPoint2, dirVect2, initialPoint);

        // Same pixel-sized snap tolerance as RayFire; searchRadius is not used.
        double ptDist = Global.SnapSizePixels * (p1.DistanceBetween(p2) / 1.414) * 1.5;

        double tol = ptDist;

        distance = IwMath.BigDouble;
        pointOnReferenceGeometry = new IwVector3d(0.0, 0.0, 0.0);

        VPGASubDObject subdObject = (VPGASubDObject)Global.GetEditObject();
        VPGAMeshObject meshObject = (VPGAMeshObject)subdObject.ReferenceGeometry;

        MeshCollection meshCollection = meshObject.GetMeshCollection(subdObject.SubDModelViewManager.m_triangularMesh);
        AbsGraphicsCacheMesh shadedMeshGCM = meshCollection.ShadedMeshGCM; //always get the ShadedMeshGCM, we don't need to take into account something else here
        //use these optConstraintTypes to determine what child object to use the CacheTree of
        if (optConstraintType != null)
        {
            // Edge and point constraints search the screen edge or vertex cache; any other type
            // keeps the shaded face cache.
            if (optConstraintType == IwConstraintObjectType.eIwConstraintObjectTypeEdge)
                shadedMeshGCM = meshCollection.ScreenMeshEdgeGCM;
            else if (optConstraintType == IwConstraintObjectType.eIwConstraintObjectTypePoint)
                shadedMeshGCM = meshCollection.ScreenMeshPointGCM;
        }

        // Locked so two threads do not build the same cache tree at once.
        lock(shadedMeshGCM)
        {
            if (shadedMeshGCM.CacheTree == null)
                PrepareCacheTree(shadedMeshGCM);    
        }

        // After this check, a cache that still has no tree throws when the search reads its tree.
        if(shadedMeshGCM.CacheTree == null || shadedMeshGCM.CacheTree.tree == null)
        {
            IwAssert.Fails();
        }

        const Double maxRange0CountControl = 1;

        CacheVertexPrimitive initialPointVertex = new CacheVertexPrimitive(null, initialPoint);
        // With the count control at 1 this multiplies by 6; for example, 0.15 becomes 0.9.
        ptDist /= (maxRange0CountControl / 6.0); 

        IwSolutionArray solnArray = new IwSolutionArray(4);
        double dMaxSearchRad = IwMath.BigDouble;
        //if nothing is found, widen the search on each pass, giving up after a fixed number of passes.
        int moveToLevel = 0;
        double maxSearchTol = ptDist;
        // Together with the line above, the start tolerance is 0.006 times the snap tolerance; for
        // example, 0.15 becomes 0.0009.
        maxSearchTol /= 1000.0; //kludge to find a good point...?

        IwTree<IwAObject> searchTree = new IwTree<IwAObject>(initialPoint, maxSearchTol , initialPointVertex);

        //more efficient way to find the points along a ray
        if (rayVect != null)
        {
            // With a ray, only one search is made, with no widening passes.
            IwVector3d[] geomLoc = { -rayVect.Value };
            IwGraphicsCacheSolver solver = new IwGraphicsCacheSolver(IwSolverOperationType.eGCL,
                                        IwSolutionRequestedType.eOneSolution, maxSearchTol, dMaxSearchRad, geomLoc, solnArray);
            solver.checkBothSides = true;
            IwGCLSPointFace tempSolver = new IwGCLSPointFace(solver, false);
            tempSolver.SetPoint(initialPoint);
            solver.SolveTrees(searchTree, shadedMeshGCM.CacheTree.tree, tempSolver);
        }
        else
        {
            // Each pass without a result grows the tolerance by 1.5 times and the radius by 3
            // times; the loop stops after 11 passes, so the last tolerance is about 58 times the
            // start.
            do
            {
                IwGraphicsCacheSolver solver = new IwGraphicsCacheSolver(IwSolverOperationType.eGeneralizedClosestPoint,
                                          IwSolutionRequestedType.eOneSolution, maxSearchTol, dMaxSearchRad, null, solnArray);
                IwGCLSPoint tempSolver;
                // Edge and point constraints use edge and vertex solvers; any other constraint
                // type searches faces.
                if (optConstraintType != null)
                {
                    if (optConstraintType == IwConstraintObjectType.eIwConstraintObjectTypeEdge)
                        tempSolver = new IwGCLSPointEdge(solver, false);
                    else if (optConstraintType == IwConstraintObjectType.eIwConstraintObjectTypePoint)
                        tempSolver = new IwGCLSPointVertex(solver, false);
                    else
                        tempSolver = new IwGCLSPointFace(solver, false);
                }
                else
                    tempSolver = new IwGCLSPointFace(solver, false);

                tempSolver.SetPoint(initialPoint);
                solver.SolveTrees(searchTree, shadedMeshGCM.CacheTree.tree, tempSolver);

                maxSearchTol *= 1.5; //for the next pass, if it/they are needed.
                dMaxSearchRad *= 3;
                moveToLevel++;
                if (moveToLevel > 10)
                    break;
            } while (solnArray.GetSize() == 0);
        }


        // When every pass fails, the out values stay at BigDouble and the origin.
        if (solnArray.Size == 0)
        {
            IwAssert.Fails();
            return false;
        }

        pointOnReferenceGeometry.x = solnArray[0].m_vStart[3];
        pointOnReferenceGeometry.y = solnArray[0].m_vStart[4];
        pointOnReferenceGeometry.z = solnArray[0].m_vStart[5];


        distance = solnArray[0].m_vStart.m_dSolutionValue;
        return true;
    }
    #endregion
}
#endregion
