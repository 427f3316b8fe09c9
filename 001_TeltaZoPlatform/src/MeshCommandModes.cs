#region Using Directives

using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Windows;
using System.Xml.Serialization;

using TeltaZo.IwGeometry;
using TeltaZo.Power;
using TeltaZo.Power.DXControl;
using TeltaZo.SubdivisionLibrary;

#endregion

namespace TeltaZo.Platform
{
    /// <summary>
    /// static class that contains stateless the command mode implementations for different
    /// command modes that act on mesh objects
    /// </summary>
    public class MeshCommandModes
    {
        #region Record command classes

        /// <summary>
        /// The command mode for recording sections
        /// </summary>
        public class VPGAMeshSectionCmdMode : AbstractCommandMode
        {
            /// <summary>
            /// gets a value indicating this command has a gizmo
            /// </summary>
            /// <returns>yes this command has a gizmo</returns>
            public override bool HasGizmos()
            {
                // Returning true makes the framework call InitGizmos, ShowGizmos and the other
                // gizmo members.
                return true;
            }

            /// <summary>
            /// The cutting plane. Its origin is a point on the plane and its ZAxis is the normal
            /// passed to the intersection solver. It is reset in BeginMode and moved by gizmo
            /// deltas.
            /// </summary>
            private IwAxis2Placement sectionPlane;
            private TransformGizmo sectionGizmo;
            /// <summary>
            /// Holds the sketch currently in the graphic container, so a rebuild can remove it
            /// before adding the new one.
            /// </summary>
            private VPGASketchObject sketchObject;

            /// <summary>
            /// intializes the command mode's gizmos
            /// </summary>
            public override void InitGizmos()
            {
                // Create a translational gizmo
                sectionGizmo = new TransformGizmo("Section",
                    Global.OpenContext.GizmoObjContainer,
                    MeshObject,
                    new TransformGizmo.UpdateTransformGizmoCallback(UpdateGizmo),
                    null);

                // we don't ever stretch this thing
                sectionGizmo.displayScale = false;

                // setup the plane location of the section
                SnapGizmoPlacements();
            }

            /// <summary>
            /// shows the gizmos associated with working on this command 
            /// </summary>
            public override void ShowGizmos()
            {
                // Requires InitGizmos to have created the gizmo.
                sectionGizmo.IsVisible = true;
            }

            /// <summary>
            /// hides the gizmos associated with working on this command 
            /// </summary>
            public override void HideGizmos()
            {
                if(sectionGizmo != null)
                    sectionGizmo.IsVisible = false;
            }
            /// <summary>
            /// deletes the gizmos associated with working on this command 
            /// </summary>
            public override void DeleteGizmos()
            {
                if (sectionGizmo != null)
                {
                    sectionGizmo.Dispose();
                    sectionGizmo = null;
                }
            }

            /// <summary>
            /// snaps the gizmos to their positions
            /// </summary>
            public override void SnapGizmoPlacements()
            {
                // The gizmo lives in the mesh's node frame, with the section plane as its local
                // placement. sectionPlane must be set before this runs.
                sectionGizmo.NodePlacement = MeshObject.NodePlacement;
                sectionGizmo.LocalPlacement = sectionPlane;
            }

            /// <summary>
            /// updates transform gizmos
            /// </summary>
            /// <param name="node">the node being updated</param>
            /// <param name="gizmo">the object geometry</param>
            /// <param name="executeTransformOneTime">the transform that can only be applied once</param>
            private void UpdateGizmo(IwObjectInWorld node, TransformGizmo gizmo, bool executeTransformOneTime)
            {
                // Deltas accumulate into the plane on every drag update. The sketch is not rebuilt
                // here, only on MouseUp, so dragging does not recompute the section.
                sectionPlane = sectionPlane.TransformAxis2Placement(gizmo.DeltaLocalPlacement);
            }

            /// <summary>
            /// the command mode entrance method
            /// </summary>
            /// <param name="workingCommand">The begin signaling method for this command mode</param>
            public override void BeginMode(AbstractCommand workingCommand)
            {
                // A new session starts without a sketch, so the first rebuild adds a sketch rather
                // than removing one.
                sketchObject = null;
                // The plane starts at the centre of the mesh's world-space bounding box, with the
                // default axes of IwAxis2Placement.
                sectionPlane = new IwAxis2Placement(MeshObject.WorldSpaceBoundingBox.Center());
                base.BeginMode(workingCommand);
                // Runs after sectionPlane is assigned, so the gizmo picks up the fresh plane.
                SnapGizmoPlacements();
                CreateCrossSectionSketch();
            }

            /// <summary>
            /// interprets a mouse move operation and calls the base class to perform gizmo/command interactions.
            /// </summary>
            /// <param name="platformData">can be cast to appropriate platform data (i.e. IwMouseData)</param>
            public override void MouseMove(object platformData)
            {
                // platformData must be IwMouseData. With any other type the as-cast yields null
                // and data.X throws.
                IwMouseData data = platformData as IwMouseData;
                int pickX = data.X;
                int pickY = data.Y;
                Global.OpenContext.GizmoObjContainer.OnMove(pickX, pickY, 1.0);

                // The setting is re-read on every move, so toggling it takes effect without
                // restarting the mode.
                if (!Global.PlatformSettings.CommandGizmoEnabled)
                {
                    HideGizmos();
                }
                else
                {
                    ShowGizmos();
                }
                Global.RepaintAllViews();
            }

            /// <summary>
            /// sets that user now wants to begin interaction with a gizmo
            /// </summary>
            /// <param name="platformData">can be cast to appropriate platform data (i.e. IwMouseData)</param>
            public override void MouseDown(object platformData)
            {
                IwMouseData data = platformData as IwMouseData;
                Global.OpenContext.GizmoObjContainer.OnBegin(data.X, data.Y);
            }

            /// <summary>
            /// interprets a mouse up operation and calls the base class to perform gizmo/command interactions.
            /// </summary>
            /// <param name="platformData">can be cast to appropriate platform data (i.e. IwMouseData)</param>
            public override void MouseUp(object platformData)
            {
                Global.OpenContext.GizmoObjContainer.OnEnd();
                // Rebuilt on every mouse-up, after the gizmo has finished applying its last delta.
                CreateCrossSectionSketch();
                Global.RepaintAllViews();
            }

            /// <summary>
            /// aborts and dismiss this command mode 
            /// </summary>
            public override void Excape()
            {
                this.CmdModeManager.PopCommandMode();
                Global.RepaintAllViews();
            }

            /// <summary>
            /// retrieves the section map of the current mesh object
            /// </summary>
            /// <returns>The section map of the current mesh object</returns>
            private IwTArray<FaceIntersectionSegment> GetCrossSectionSegments()
            {
                // The solver uses the full mesh tolerance. Merging endpoints later uses a
                // tolerance one hundred times finer.
                double mergeTol = MeshObject.Mesh.Tolerance;
                // Only the plane normal is passed. The solver intersects faces with the plane
                // through startPoint along this vector.
                IwVector3d[] m_FacePlaneVectors = new IwVector3d[] { sectionPlane.ZAxis };

                IwSolutionArray solutions = new IwSolutionArray(8);
                IwGraphicsCacheSolver solver = new IwGraphicsCacheSolver(
                    IwSolverOperationType.GraphicsCacheSolve_FaceIntersections,
                    IwSolutionRequestedType.GCLocalSolSearch_Cons, mergeTol, 0.0, m_FacePlaneVectors, solutions);

                // local solver FF to search the trees  - actual storage is the graphics cache solver - m_cacheSolver
                IwGCLSPointFace localSolver = new IwGCLSPointFace(solver, false);
                solver.FaceIntersections = new IwTArray<FaceIntersectionSegment>();

                // first get two bounding trees, one with the point, and a bunch from the mesh
                IwVector3d startPoint = sectionPlane.Origin;
                // build the point tree
                CacheVertexPrimitive primitive = new CacheVertexPrimitive(null, startPoint, 0);
                // A one-point tree at the plane origin. It is solved against the mesh tree to find
                // faces crossing the plane.
                IwTree<IwAObject> pointTree = new IwTree<IwAObject>(startPoint, mergeTol, primitive);

                // The list is emptied before solving, so only this call's segments are returned.
                solver.FaceIntersections.ReSet();

                localSolver.SetPoint(startPoint);

                // use the mesh trees stored in the cache
                AbsGraphicsCacheMesh pShadedGCM = MeshObject.GetMeshCollection(
                    MeshObject.meshModelViewManager.m_hTriMesh).ShadedMeshGCM;

                // build the tree
                if (pShadedGCM.CacheTree == null)
                {
                    // The tree is built on first use and kept on the cache mesh. Later sections
                    // reuse it.
                    pShadedGCM.BuildTree(MeshObject);
                }

                solver.SolveTrees(pointTree, pShadedGCM.CacheTree.tree, localSolver);

                // May be empty when the plane misses the mesh. The sketch then gets no curves.
                return solver.FaceIntersections;

            }

            /// <summary>
            /// Gets a dirty list of points making loops and a list of adjacencies
            /// </summary>
            /// <param name="adjacencies">A list giving the adjacency structure of the points (index mode)</param>
            /// <returns>A list of points that may contain duplicates</returns>
            private IwTArray<IwVector3d> GetCrossSectionPoints(out IwTArray<IwTArray<int>> adjacencies)
            {
                // according to docs it needs to be higher accuracy than this
                double mergeTol = MeshObject.Mesh.Tolerance/100;
                // Example: with a mesh tolerance of 0.01, endpoints closer than 0.0001 are treated
                // as one point.
                IwTArray<IwVector3d> sectionPoints = new IwTArray<IwVector3d>();
                adjacencies = new IwTArray<IwTArray<int>>();

                IwTArray<FaceIntersectionSegment> sectionSegments = GetCrossSectionSegments();
                foreach (FaceIntersectionSegment ffSeg in sectionSegments)
                {
                    IwTArray<int> endpointIndices = new IwTArray<int>();

                    // for each point in the segment try to insert it into the list of already
                    // recorded points
                    IwVector3d[] endPoints = new IwVector3d[] { ffSeg.startPoint, ffSeg.endPoint };
                    foreach (IwVector3d ep in endPoints)
                    {
                        // Defaults to the next free index, which means append.
                        int insertIndex = sectionPoints.Size; // if point not found store it at the end
                        for (int i = 0; i < sectionPoints.Size; i++)
                        {
	                        // The first stored point within tolerance wins. The comparison is
	                        // strict, so a point exactly mergeTol away is kept separate. Each
	                        // endpoint is checked against every stored point, so the cost grows
	                        // with the square of the point count.
	                        if (ep.DistanceBetween(sectionPoints[i]) < mergeTol)
                            {
                                // if this point is already found  
                                // then use that index
	                            insertIndex = i;
                                break;
                            }
                        }
                        

                        endpointIndices.Add(insertIndex);
                        // if appended and not a duplicate store the new adjacency table as well
                        if (insertIndex == sectionPoints.Size)
                        {
                            // sectionPoints and adjacencies always grow together, so index i names
                            // the same point in both.
                            sectionPoints.Add(ep);
                            adjacencies.Add(new IwTArray<int>());
                        }
                       
                    }

                    // link the two endpoints of this segment to each other
                    adjacencies[endpointIndices[0]].Add(endpointIndices[1]);
                    adjacencies[endpointIndices[1]].Add(endpointIndices[0]);
                }

                return sectionPoints;
            }

            /// <summary>
            /// Collects a set of indices of unique points that are one of the end points of
            /// a polyline.
            /// </summary>
            /// <param name="adjacencies">The adjacency list of all points</param>
            /// <returns>A list of points that are the end points of a polyline (i.e. The member has an
            /// adjacency list of size one)</returns>
            private IwTArray<int> GetEndpointIndices(IwTArray<IwTArray<int>> adjacencies)
            {
                IwTArray<int> endpointIndices = new IwTArray<int>();
                for (int i = 0; i < adjacencies.Size; i++ )
                {
                    // One neighbour marks a polyline end. Points with zero neighbours, or with two
                    // or more, are not ends.
                    if(adjacencies[i].Size == 1)
                    {
                        endpointIndices.Add(i);
                    }
                }

                return endpointIndices;
            }

            /// <summary>
            /// Create a VPGASketchObject using the collection of loops
            /// </summary>
            /// <param name="loops">A list of loops containing lists of corresponding points</param>
            private void CreateSketchFromLoops(IwTArray<IwTArray<IwVector3d>> loops)
            {
                IwSketch sectionSketch = new IwSketch();
                if (sketchObject != null)
                {
                    // Removing the old sketch keeps one section sketch per session in the
                    // container.
                    Global.OpenContext.GraphicObjContainer.RemoveChild(sketchObject);
                }
                sketchObject = new VPGASketchObject(Global.OpenContext.GraphicObjContainer, sectionSketch);
                // The sketch shares the mesh's node placement, so section points sit in the same
                // frame as the mesh.
                sketchObject.NodePlacement = MeshObject.NodePlacement;

                IwTArray<int> edgeData = new IwTArray<int> { 4, 0 }; 
                IwTArray<double> vertexData = new IwTArray<double> { 10 };
                foreach (IwTArray<IwVector3d> loop in loops)
                {
                    // One composite curve per loop. Its points are added and committed one at a
                    // time, then the curve is committed.
                    sectionSketch.CreateOrAddCurve(IwSketchEdgeType.Composite, IwSKCClassType.None, edgeData, vertexData);

                    // add points to the sketch
                    foreach (IwVector3d point in loop)
                    {
                        sectionSketch.AddOrUpdateConstPoint(point, IwSketchVertexType.None);
                        sectionSketch.CommitConstructPoint(null);
                    }

                    // final command to add points
                    sectionSketch.CommitConstructCurve(false, true);
                }

                // Every validation flag except ChildParticipators is raised.
                sketchObject.Invalidate(ValidationTypes.AllChanged & ~ValidationTypes.ChildParticipators);
            }

            /// <summary>
            /// Gets a list of open polyline loops
            /// </summary>
            /// <param name="points">The list of unique points</param>
            /// <param name="adjacencies">The adjacency list of each point</param>
            /// <param name="usedIndices">Bit array to indicate if a point has been used or not</param>
            /// <returns>A list of loops of open loops</returns>
            private IwTArray<IwTArray<IwVector3d>> MakeOpenLoops(
                                                    IwTArray<IwVector3d> points, 
                                                    IwTArray<IwTArray<int>> adjacencies, 
                                                    BitArray usedIndices)
            {
                // Walks from each unused end through two-neighbour points until it reaches a point
                // that does not have exactly two neighbours. The far point is marked used, so the
                // same polyline is not walked again from its other end. Example: with chain
                // 0-1-2-3, the walk from 0 yields points 0,1,2,3 and the later visit to end 3 is
                // skipped.
                IwTArray<int> endpointIndices = GetEndpointIndices(adjacencies);
                IwTArray<IwTArray<IwVector3d>> loops = new IwTArray<IwTArray<IwVector3d>>();
                foreach(int i in endpointIndices)
                {
                    if(!usedIndices[i])
                    {
                        int current = i;
                        IwTArray<IwVector3d> loop = new IwTArray<IwVector3d>();
                        loop.Add(points[current]);
                        usedIndices[current] = true;
                        int last = current;
                        // An end has exactly one neighbour, so [0] is the only way forward.
                        current = adjacencies[current][0];
                        while(adjacencies[current].Size == 2)
                        {
                            loop.Add(points[current]);
                            usedIndices[current] = true;
                            // At a two-neighbour point, take whichever neighbour is not the one
                            // just left.
                            if (adjacencies[current][0] != last)
                            {
                                last = current;
                                current = adjacencies[current][0];
                            }
                            else
                            {
                                last = current;
                                current = adjacencies[current][1];
                            }
                        }
                        // if loop is fully enclosed we will eventually hit another endpoint, which we will
                        // count as the last point of the loop in this case
                        loop.Add(points[current]);
                        // Marking the far point here is what stops the reverse walk.
                        usedIndices[current] = true;
                        loops.Add(loop);
                    }
                }

                return loops;
            }

            /// <summary>
            /// Gets a list of closed polyline loops
            /// </summary>
            /// <param name="points">The list of unique points</param>
            /// <param name="adjacencies">The adjacency list of each point</param>
            /// <param name="usedIndices">Bit array to indicate if a point has been used or not</param>
            /// <returns>A list of loops of closed loops</returns>
            private IwTArray<IwTArray<IwVector3d>> MakeClosedLoops(
                                                    IwTArray<IwVector3d> points,
                                                    IwTArray<IwTArray<int>> adjacencies,
                                                    BitArray usedIndices)
            {
                // Must run after MakeOpenLoops with the same usedIndices. Every point still unused
                // is then expected to have two neighbours. A point with none would make [0] below
                // go out of range.
                IwTArray<IwTArray<IwVector3d>> loops = new IwTArray<IwTArray<IwVector3d>>();
                for (int i = 0; i < points.Size; i++)
                {
                    if(!usedIndices[i])
                    {
                        IwTArray<IwVector3d> loop = new IwTArray<IwVector3d>();
                        int start = i;
                        loop.Add(points[start]);
                        usedIndices[start] = true;

                        // once again we just pick one of the two points but since this is a maniford
                        // polygon we just need to walk the length of the polygon collecting points
                        // since we should find all of them.
                        int last = start;
                        // Either neighbour works. Walking a cycle in either direction visits all
                        // of its points.
                        int current = adjacencies[start][0];
                        // Stops only on returning to the start. If the neighbours do not close a
                        // cycle, this loop does not end.
                        while(current != start)
                        {
                            // Each cycle point should be met once. Meeting a used one means two
                            // cycles share a point.
                            IwAssert.IsTrue(!usedIndices[current]);
                            loop.Add(points[current]);
                            usedIndices[current] = true;
                            if (adjacencies[current][0] != last)
                            {
                                last = current;
                                current = adjacencies[current][0];
                            }
                            else
                            {
                                last = current;
                                current = adjacencies[current][1];
                            }
                        }
                        // the last point of course is the first point
                        loop.Add(points[current]);
                        // The start point is added twice. Example: triangle 0,1,2 yields
                        // p0,p1,p2,p0.
                        loops.Add(loop);
                    }

                }

                return loops;
            }

            /// <summary>
            /// creates a section sketch object from an mesh object
            /// units
            /// </summary>
            private void CreateCrossSectionSketch()
            {
                IwTArray<IwTArray<int>> adjacencies;
                IwTArray<IwVector3d> points = GetCrossSectionPoints(out adjacencies);
                // All bits start false. The array is shared by both passes, so closed loops skip
                // points the open pass took.
                BitArray usedIndices = new BitArray(points.Size);
                // Open loops must be built first. Otherwise the closed pass would walk polyline
                // points.
                IwTArray<IwTArray<IwVector3d>> loops = MakeOpenLoops(points, adjacencies, usedIndices);
                loops.Append(MakeClosedLoops(points, adjacencies, usedIndices));
                CreateSketchFromLoops(loops);
            }
        }
        #endregion

        /// <summary>
        /// A static flag: only the first distributor passed in gets the modes. Later calls, even
        /// with a different distributor, do nothing.
        /// </summary>
        private static bool isRegistered = false;

        public static void RegisterMeshCommandModes(VPGACommandModeDistributor distributor)
        {
            if (!isRegistered)
            {
                distributor.CommandModeMgr.RegisterPlatformCommandMode(new VPGAMeshSectionCmdMode());
                distributor.CommandModeMgr.RegisterPlatformCommandMode(new VPGAClusterCmdMode());
                isRegistered = true;
            }

        }

        public class VPGAClusterCmdMode : 
            VPGACommandModeDistributor.
            VPGAEditableCommandCmdMode<ClusterFacesCmd>
        {
            public bool MouseButtonHeld { get; set; }
            IwVector2d lastMouseMove;
            public double lastLineParam = (0);
            double lastX;
            IwAxis2Placement LastTransform { get; set; }
            public IwVector2d MouseDownPt { get; private set; }

            public override bool HasGizmos()
            {
                // the cluster command has no gizmo
                return false;
            }

            public override void EndMode()
            {
                base.EndMode();
            }

            /// <summary>
            /// a mouse down operation
            /// </summary>
            public override void MouseDown(object platformData)
            {
                IwMouseData data = platformData as IwMouseData;
                // Drag state is captured on press. platformData must be IwMouseData.
                MouseDownPt = new IwVector2d(data.X, data.Y);
                lastX = data.X;
                lastMouseMove = new IwVector2d(data.X, data.Y);
            }

            /// <summary>
            /// a mouse up operation
            /// </summary>
            public override void MouseUp(object platformData)
            {
                MouseButtonHeld = false;
            }

            public override void OnCommandPropChange(object sender, PropertyChangedEventArgs propChangeArg)
            {
                base.OnCommandPropChange(sender, propChangeArg);
            }

            /// <summary>
            /// called when the mouse moves
            /// </summary>
            /// <param name="platformData">platform event data</param>
            public override void MouseMove(object platformData)
            {
                
            }

            public override void Render(object platformData)
            {
                base.Render(platformData);
            }

            protected override GeomOperationTypes SendNewCommand()
            {
                // A new command is built on every send rather than reusing the previous one.
                WorkingCommand = CreateCommand();
                
                // 20 clusters are requested only when reference geometry exists. Otherwise the
                // command keeps its own value.
                if(GeomObject.ReferenceGeometry != null)
                    WorkingCommand.NumberClusters = 20;

                GeomOperationTypes newGeomOperationTypes = WorkingCommand.Send();
                // Repaints after Send returns, so the window shows the result of this command.
                GlobalFramework.UICallback.RepaintMainWindow();

                return newGeomOperationTypes;
            }

            public override void BeginMode(AbstractCommand workingCommand)
            {
                base.BeginMode(workingCommand);
            }
        }
    }
}
