/*
 * Stores lines, polylines and points as colored vertices in an OpenGL mesh, and keeps their
 * positions in Points so they can be hit-tested by screen picks. Each add call records a group
 * size in m_primitiveIndices. It also adds one flag per edge or lone vertex in m_primitiveIsEdge.
 * Pick casts a ray through the screen position and walks the edges to keep the closest one within
 * tolerance. It then maps that edge back to its group and registers a SelectionHit. Clear resets
 * the mesh and all three lists together, which keeps the lists aligned with each other.
 */
namespace TeltaZo.Platform
{
    using Device = SlimDX.Direct3D9.Device;
    using TeltaZo.IwGeometry;
    using TeltaZo.Poly;

    public class OglGraphicsCachePrimitiveList : AbsGraphicsCachePrimitiveList
    {
        #region Data Members

        public OpenGLMesh Mesh;

        /// <summary>
        /// Number of primitives in each group, in the order the groups were added. A group's
        /// position here is the index Pick reports as subCacheIndex and looks up in
        /// PickablePrimitives.
        /// </summary>
        IwTArray<int> m_primitiveIndices;

        /// <summary>
        /// One flag per primitive. True means an edge with two entries in Points; false means a
        /// lone vertex with one entry. Pick depends on this to step through Points.
        /// </summary>
        IwTArray<bool> m_primitiveIsEdge;

        public IwTArray<IwVector3f> Points { get; set; }

        #endregion // Data Members

        #region Constructors

        public OglGraphicsCachePrimitiveList()
        {
            Mesh = new OpenGLMesh();
            Points = new IwTArray<IwVector3f>();
            m_primitiveIndices = new IwTArray<int>();
            m_primitiveIsEdge = new IwTArray<bool>();
        }

        #endregion Constructors

        #region Dispose

        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    OpenGLMesh.RemovePrimitiveList(Mesh.Handle);

                    if (null != PickablePrimitives)
                        PickablePrimitives.Dispose();
                    PickablePrimitives = null;
                }
                disposed = true;
            }
        }

        #endregion Dispose

        public override void SetModelViewMatrix(IwMatrix modelView)
        {
            if (null != Mesh)
                Mesh.SetModelViewMatrix(modelView.ToArray());
        }

        /// <summary>
        /// Converts the packed ARGB color to RGB floats in 0..1 and drops alpha; for example, a red
        /// byte of 255 becomes 1.0. No group is created here, so callers must add one.
        /// </summary>
        private void AddVertex(CustomVertex.PositionColored vertex, bool isTemporary)
        {
            var pos = new IwVector3f(vertex.Position.X, vertex.Position.Y, vertex.Position.Z);
            var color = System.Drawing.Color.FromArgb(vertex.Color);
            var c = new IwVector3f(color.R / 255.0f, color.G / 255.0f, color.B / 255.0f);
            
            Mesh.AddVertex(pos, c, isTemporary);
            Points.Add(pos);
            m_primitiveIsEdge.Add(false);
        }

        public void CreatePrimitiveGroup(int primitiveCount)
        {
            m_primitiveIndices.Add(primitiveCount);
        }

        /// <summary>
        /// Walks the running total of group sizes until the primitive number falls below it. For
        /// groups [1,3,1] and primitive 2: at i=0, 2&lt;1 fails and sum becomes 1; at i=1, 2&lt;4
        /// holds, so it returns 1. A number beyond every group gives -1.
        /// </summary>
        private int FindPrimitiveGroup(int primitiveID)
        {
            int sum = 0;
            for (int i = 0; i < m_primitiveIndices.Size; ++i)
            {
                if (primitiveID < (m_primitiveIndices[i] + sum))
                    return i;

                sum += m_primitiveIndices[i];
            }

            return -1;
        }

        /// <summary>
        /// Adds two entries to Points but only one flag, which matches the two-entry step Pick
        /// takes for edges.
        /// </summary>
        public void AddEdge(CustomVertex.PositionColored start, CustomVertex.PositionColored end, bool isTemporary)
        {
            var startPos = new IwVector3f(start.Position.X, start.Position.Y, start.Position.Z);
            var color = System.Drawing.Color.FromArgb(start.Color);
            var startColor = new IwVector3f(color.R / 255.0f, color.G / 255.0f, color.B / 255.0f);

            var endPos = new IwVector3f(end.Position.X, end.Position.Y, end.Position.Z);
            color = System.Drawing.Color.FromArgb(end.Color);
            var endColor = new IwVector3f(color.R / 255.0f, color.G / 255.0f, color.B / 255.0f);
            
            Mesh.AddEdge(startPos, endPos, startColor, endColor, isTemporary);

            Points.Add(startPos);
            Points.Add(endPos);
            m_primitiveIsEdge.Add(true);
        }

        public override void AddLine(IwVector3d start, IwVector3d end)
        {
            var color = System.Drawing.Color.Black;
            CustomVertex.PositionColored start2 = default(CustomVertex.PositionColored);
            start2.Position = start.GetSlimDXVector3();
            start2.Color = color.ToArgb();

            CustomVertex.PositionColored end2 = default(CustomVertex.PositionColored);
            end2.Position = end.GetSlimDXVector3();
            end2.Color = color.ToArgb();

            CreatePrimitiveGroup(1);
            AddEdge(start2, end2, false);  
        }

        public override void AddPolyLine(IwTArray<IwVector3d> polyLine)
        {
            var color = System.Drawing.Color.Black;

            // A polyline of n points gives n-1 edges, all in one group, so picking any segment
            // reports the same index. A single point gives a group of size zero and no edges.
            CreatePrimitiveGroup(polyLine.Size - 1);
            
            // Both vertices are reused for every segment. Only their positions change inside the
            // loop, so the color set here applies to all edges.
            CustomVertex.PositionColored start = default(CustomVertex.PositionColored);
            CustomVertex.PositionColored end = default(CustomVertex.PositionColored);
            start.Color = color.ToArgb();
            end.Color = color.ToArgb();

            for(int i = 0; i < polyLine.Size - 1; ++i)
            {
                start.Position = polyLine[i].GetSlimDXVector3();
                end.Position = polyLine[i + 1].GetSlimDXVector3();
                AddEdge(start, end, false);                
            }
        }

        public override void AddPoints(IwTArray<IwVector3d> points)
        {
            foreach (IwVector3d point in points)
            {
                AddPoint(point);
            }
        }

        public override void AddPoint(IwVector3d point)
        {
            CustomVertex.PositionColored vertex = default(CustomVertex.PositionColored);
            vertex.Position = point.GetSlimDXVector3();
            vertex.Color = System.Drawing.Color.Black.ToArgb(); 

            AddVertex(vertex, false);
            // Adding the vertex before its group makes no difference, because groups hold only
            // sizes and not positions.
            CreatePrimitiveGroup(1);
        }

        public int VertexCount
        {
            get
            {
                return (Points.Size);
            }
        }

        public void Clear()
        {
            Mesh.Reset(4);
            Points.Clear();
            m_primitiveIndices.Clear();
            m_primitiveIsEdge.Clear();
        }
        
        /// <summary>
        /// Hidden lists are skipped entirely. A null worldTransform leaves whatever matrix the mesh
        /// already has.
        /// </summary>
        public void Draw(float[] worldTransform, GraphicObject graphObject)
        {
            if (Hidden)
                return;

            if(null!=worldTransform)
                Mesh.SetModelViewMatrix(worldTransform);
            Mesh.Draw();
        }

        public override bool Pick(int screenX, int screenY, int primitiveCacheIndex, GraphicObject hitObject)
        {
            // Scales the pick tolerance by the configured gizmo thickness relative to the default
            // template value.
            PickTolMultiplier = Global.PlatformSettings.GizmoThickness / (int)PlatformSettings.GizmoThicknessTemplate.Default;

            IwVector3d start, dir;
            IwVector3d nextStart, nextDir;

            double[] arr = new double[16];
            Mesh.GetModelViewMatrix(arr);
            var modelView = arr.GetIwMatrixFromArray();

            // Two rays one pixel apart diagonally. The distance between their origins, divided by
            // 1.414 for the diagonal, approximates the world size of one pixel. For example,
            // origins 0.1414 apart with SnapSizePixels 5 give a tolerance of 0.5 before the
            // multiplier.
            Global.ActiveViewport.CreateWorldSpaceRayOpenGL(screenX, screenY, out start, out dir, modelView);
            Global.ActiveViewport.CreateWorldSpaceRayOpenGL(screenX + 1, screenY + 1, out nextStart, out nextDir, modelView);
            double snapToleranceMm = Global.SnapSizePixels * start.DistanceBetween(nextStart) / 1.414;
            snapToleranceMm *= PickTolMultiplier;

            if (dir.IsZeroVector())
                return false;
            if (!dir.IsUnitizedVector())
                dir.Unitize();
            double pickTol = 0.0;

            // Only orthographic projection sets pickTol; perspective projection asserts and leaves
            // it at zero.
            if (true == Global.ActiveViewport.Camera.IsPerspectiveProjection)
                IwAssert.Fails();
            else
                pickTol = snapToleranceMm;

            if (!dir.IsUnitizedVector())
                dir.Unitize();
            
            int hitPrimitiveListIndex = -1;
            IwVector3d hitPnt = new IwVector3d();

            object hitEntity = null;

            double dEltol = 1.0e-6;
            double dMinDist = IwMath.BigDouble;
            IwPolyEdge anEdge = new IwPolyEdge(dEltol);
            double dCurveParam = 0.0;
            // Points holds edge endpoints in pairs and lone points as one entry each; p is the
            // primitive number and i its first entry in Points. Lone points are not tested.
            for (int p = 0, i = 0; p < m_primitiveIsEdge.Size; i += m_primitiveIsEdge[p] ? 2 : 1, ++p)
            {
                if (!m_primitiveIsEdge[p])
                    continue;
                var start2 = new IwVector3d(Points[i]);
                var end2 = new IwVector3d(Points[i + 1]);

                int iNumInter;
                double[] adDist = new double[2];
                IwGU.LineSegmentIntersect(start, dir, start2, end2, pickTol,
                                                              out iNumInter, adDist);

                // Only a single intersection is accepted. A negative distance along the ray is
                // clamped so the test point is the ray's start.
                if (iNumInter == 1)
                {
                    // Go with it.
                    if (adDist[0] < 0.0)
                        adDist[0] = 0.0;
                    
                    IwVector3d rayPnt = start + dir * adDist[0];
                    double dDist;
                    // Measures again from the point on the ray to the segment. Parameters outside
                    // 0..1 (beyond EffectiveZero) or distances over the tolerance are rejected.
                    IwGU.SegmentPointDistance(start2, end2, rayPnt, out dDist, out dCurveParam);
                    if ((dCurveParam < -IwMath.EffectiveZero) ||
                        (dCurveParam > (1.0 + IwMath.EffectiveZero)) ||
                        (dDist > pickTol))
                        continue;

                    double dDSqr = 0;
                    dDSqr = dDist * dDist;
                    // dMinDist starts at BigDouble and from then on holds squared distances, so
                    // squared values are compared.
                    if (dDSqr < dMinDist)
                    {
                        int groupIndex = FindPrimitiveGroup(p);
                        // When PickablePrimitives is set, it filters by group index. A disabled
                        // group is skipped without replacing the current best hit.
                        if (null != PickablePrimitives)
                        {
                            if(!PickablePrimitives[groupIndex])
                                continue;
                        }

                        hitPrimitiveListIndex = groupIndex;
                        hitPnt = start2 + dCurveParam * (end2 - start2);
                        dMinDist = dDSqr;
                        hitEntity = anEdge;
                    }
                }
            }

            // The edge point is projected back onto the ray to get the ray parameter for the hit.
            // The group index becomes subCacheIndex.
            if (hitPrimitiveListIndex >= 0)
            {
                IwVector3d hitPoint = hitPnt;
                double curveParam;
                IwGU.LineClosestPoint(start, dir, hitPoint, out curveParam);
                SelectionHit aHit = new SelectionHit(start, dir, curveParam,
                                                    0, 0, hitObject);

                aHit.hitEntity = hitEntity;
                aHit.subCacheIndex = hitPrimitiveListIndex;

                Global.AddSelectionHit(aHit);

                return true;
            }
            return false;            
        }
    }
}
