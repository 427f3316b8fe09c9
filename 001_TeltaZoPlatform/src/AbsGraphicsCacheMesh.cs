#define USE_MODIFIED_NURBSCACHE
#define USE_STATIC_DXMESH_BOUNDINGBOX
using System;
using System.Linq;
using System.Windows.Media;
using TeltaZo.IwGeometry;
using SlimDX;
using SlimDX.Direct3D9;
using CacheType = TeltaZo.Platform.GraphicsCacheObjType;
using ColorType = TeltaZo.Platform.IwColor;
using IndexType = System.Int32;
using ValueType = System.Double;
using VectorType = TeltaZo.IwGeometry.IwVector3d;

//This is the AbsGraphicsCacheMesh class file. This class is the abstract base class for all graphical
//cache mesh types, such as shaded an wireframe. Mathematical functions such as ray fire, pick and point containment,
//along with drawing and setting vertices that all cache mesh types must implement are prototyped in this class.
namespace TeltaZo.Platform
{
    /// <summary>
    /// This abstract class is used to represent graphical meshes in the scene.
    /// </summary>
    public abstract class AbsGraphicsCacheMesh : IDisposable
    {

        #region Constructors

        protected AbsGraphicsCacheMesh(ColorType baseColor, CacheType cacheType, bool visible = true)
        {
            this.Mapper = new MeshMapper();
            CacheType = cacheType;
            this.Visible = visible;
            this.BaseColor = baseColor;
            SwapReverseFacing = false;
        }

        /// <summary>
        /// Constructor form Color, template, and cache type.
        /// </summary>
        /// <param name="baseColor">Color of mesh.</param>
        /// <param name="material">Material template</param>
        /// <param name="cacheType">Desired cache type</param>

        /// <param name="visible">Show of not</param>
        public AbsGraphicsCacheMesh(ColorType baseColor, MaterialTemplate material, CacheType cacheType, bool visible = true)
            : this(baseColor, cacheType, visible)
        {
            // This relies on the base constructor having built an empty material list, which this
            // line appends to as entry 0.
            this.Materials.Add(new MaterialInstance(material.Instantiate(), Faces.FRONT));
            SwapReverseFacing = false;
        }

        #endregion

        #region Fields

        [NonSerialized]
        protected IwTArray<MaterialInstance> m_materials = new IwTArray<MaterialInstance>();
        public int FirstMirrorId = IwMath.BigULong; //temporary
        public SolverCacheBase CacheTree;
        protected bool rayFired;

        /// <summary>
        /// If set to true, in the next call to UpdateTree, the tree will be rebuilt whether it exists or not.
        /// </summary>
        protected bool m_forceTreeRebuild = false;

        #endregion

        #region Methods

        /// <summary>
        /// Clears the mapper.
        /// </summary>
        public virtual void Clear()
        {
            if (Mapper != null) Mapper.Clear();
        }

        /// <summary>
        /// Turn on or off switchable materials.
        /// </summary>
        /// <param name="visibility"></param>
        public virtual void SetMaterialVisibility(bool visibility)
        {
            if (this.Materials != null)
            {
                // Only sub-material 0 of material 0 is changed, and it is set to the argument.
                // The null check does not cover an empty material list.
                this.Materials[0].SubMaterialVisibility[0] = visibility;
            }
            else
                IwAssert.Fails();
        }

        public IwTArray<MaterialInstance> Materials
        {
            get { return m_materials; }
            set
            {
                // The old list and its contents are disposed before the new one replaces it, so
                // the previous instances must not still be in use.
                if (m_materials != null)
                {
                    m_materials.DisposeContents();
                    m_materials.Dispose();
                }
                m_materials = value;
            }
        }

        /// <summary>
        /// Sets the model view matrix.
        /// </summary>
        /// <param name="modelView">Model view matrix values.</param>
        public virtual void SetModelViewMatrix(float[] modelView)
        {
        }

        /// <summary>
        /// Method to hide faces in this graphics cache mesh.
        /// </summary>
        /// <param name="facesToHide">Indices of the faces to hide.</param>
        public abstract void HideFaces(IwTArray<IndexType> facesToHide);

        /// <summary>
        /// Method to dynamically compute a pick tolerance.  Used in shaded, wireframe, screen space and mirror mesh types.
        /// </summary>
        /// <param name="pointOnObject">A point on the object</param>
        /// <returns>tolerance in physical model units for an arbitrary object in this graphics cache mesh.  The resulting value will
        /// be a physical unit distance value that can be used for distance-source-to-intersect-point, intersect-point-or-edge,
        /// in addition to ScreenSpace and mirror geometries.  Ray fire uses this value. </returns>
        public abstract ValueType ComputePickTolerance(VectorType pointOnObject);

        /// <summary>
        /// Removes all highlights from this graphics cache mesh.
        /// </summary>
        /// <param name="removeHiddenAlso"> Whether or not to remove hidden face status from the mesh, as well as highlight status.</param>
        public abstract void RemoveHighlights(bool removeHiddenAlso);

        /// <summary>
        /// Get the points that are in this cache.
        /// </summary>
        /// <returns></returns>
        public abstract IwTArray<VectorType> GetPoints();

        /// <summary>
        /// Whether or not this class is currently disposed.
        /// </summary>
        protected bool disposed;

        /// <summary>
        /// Function to get the mesh type.  A mesh type can be shaded, wireframe, point, screen space, or mirror.
        /// </summary>
        /// <returns>the CachType for this mesh.</returns>
        public CacheType CacheType { get; set; }



        /// <summary>
        /// Method that is used to rebuild an already existing tree.  Used when geometry is updated
        /// </summary>
        public void UpdateTree()
        {
            if (m_forceTreeRebuild || CacheTree == null)
            {
                BuildTree();
            }
        }

        /// <summary>
        /// Function to build the cache.
        /// </summary>
        /// <param name="graphObj"></param>
        public virtual void BuildTree(GraphicObject graphObj = null)
        {

        }

        ColorType m_baseColor;
        public ColorType BaseColor
        {
            get { return m_baseColor; }
            // SetBaseColor runs before the field is stored, so an override that reads BaseColor
            // still sees the old color.
            set
            {
                this.SetBaseColor(value);
                m_baseColor = value;
            }
        }

        protected virtual void SetBaseColor(ColorType color)
        {
        }

        public MeshMapper Mapper { get; set; }

        /// <summary>
        /// Method to set the internal device vertices to be used when this object is drawn.
        /// </summary>
        /// <param name="points">Array of points.</param>
        /// <param name="normals">Array of normals.</param>
        /// <param name="uvs">UV channel</param>
        /// <param name="mirror">Transformation for mirror space.</param>
        public virtual void SetVertices(
            IwTArray<IwVector3f> points,
            IwTArray<IwVector3f> normals,
            IwTArray<IwVector2f> uvs,
            IwMatrix mirror = null
            )
        {
            IwAssert.Fails();
        }

        /// <summary>
        /// 0 representing opeque to 100 representing completely transparent.
        /// </summary>
        public double Transparency { get; set; }

        /// <summary>
        /// The visibility of this object.
        /// </summary>
        public bool Visible { get; set; }

        /// <summary>
        /// Whether or not to reverse the side that a front face is drawn on.
        /// </summary>
        public bool SwapReverseFacing { get; set; }

        /// <summary>
        /// Whether or not to draw this cache mesh over reference geometry - this will bypass the z buffer.
        /// </summary>
        public bool DrawOverReferenceGeom { get; set; }

        /// <summary>
        /// Mesh that can be rendered.
        /// NOTE: The vertex declarations in the underlying vertex buffer must match the custom vertex type.
        /// </summary>
        public Mesh DxMesh { get; set; }

        /// <summary>
        /// Whether or not to disable z buffer on draw.
        /// </summary>
        public bool DisableZBuffer { get; set; }

        /// <summary>
        /// Generates a DirectX.Mesh.  This mesh may be used for hit testing and drawing.
        /// </summary>
        /// <typeparam name="T">Indicates the structure of the vertex portion of the mesh.  This is specified
        /// by the calling method.</typeparam>
        /// <param name="declaration">A set of VertexElements specifying how the fields of the mesh are
        /// matched up to the members of the vertex struct type.</param>
        /// <param name="vertices">The vertex mesh.</param>
        /// <param name="indices">The index mesh.</param>
        /// <param name="verbose">Whether or not to generate information about this mesh.</param>
        /// <returns></returns>
        public static Mesh GenerateMesh<T>(VertexElement[] declaration,
            T[] vertices,
            IwTArray<IndexType> indices,
            bool verbose = false) where T : struct
        {
            if (indices == null) throw new ArgumentNullException("indices");
            if (verbose) Console.WriteLine();
            if (verbose) Console.WriteLine();
            if (verbose) Console.WriteLine("------------------------------------------------------------");
            if (verbose) Console.WriteLine("Creating DirectX mesh");
            if (verbose) Console.WriteLine("------------------------------------------------------------");
            HiPerfTimer totalTimer = new HiPerfTimer();
            totalTimer.Start();

            HiPerfTimer timer = new HiPerfTimer();

            int verticesCount = vertices.Length;
            int indicesCount = indices.Size;

            var indArray = indices.GetDataArray();

            // An empty vertex or index set returns null instead of a mesh, so callers must handle
            // a null DxMesh.
            if (indicesCount == 0 || verticesCount == 0)
            {
                return null;
            }

            // 32-bit indices match IndexType. The face count is indicesCount / 3, so indices must
            // form whole triangles; any leftover 1 or 2 indices are dropped from the count.
            MeshFlags dxMeshFlags = MeshFlags.Use32Bit;
            // With UseEx, the mesh is created dynamic because managed resources are not allowed on
            // an Ex device.
            if (Global.UseEx)
                dxMeshFlags |= MeshFlags.Dynamic;
            else
                dxMeshFlags |= MeshFlags.Managed;

            // This will throw an InvalidCallException if the vertex types do not match the vertex elements.
            // If you have that issue, fix the vertex elements argument to this method.
            Mesh dxMesh = new Mesh(Global.Device, indicesCount / 3, verticesCount, dxMeshFlags, declaration);

            // Fill the Mesh vertex buffer
            if (verbose) Console.Write("Copying to mesh vertex buffer...........");
            timer.Start();
            DataStream vertexStream = dxMesh.LockVertexBuffer(LockFlags.None);
            vertexStream.WriteRange(vertices);
            dxMesh.UnlockVertexBuffer();
            timer.Stop();
            if (verbose) Console.WriteLine("{1:f5} sec ({0} vertices copied)", vertices.Length, timer.Duration);

            if (verbose) Console.Write("Filling mesh index buffer...............");
            timer.Start();
            DataStream indexStream = dxMesh.LockIndexBuffer(LockFlags.None);
            // Only the first indicesCount entries are written, since the backing array may be
            // larger than the logical size.
            indexStream.WriteRange(indArray, 0, indicesCount);
            dxMesh.UnlockIndexBuffer();
            timer.Stop();
            if (verbose) Console.WriteLine("{1:f5} sec ({0} indices copied)", indicesCount, timer.Duration);

            // The attribute buffer is left as the new mesh starts it. ResetAttributeBuffer sets
            // every face to subset 0.
            if (verbose) Console.Write("Filling attribute buffer................");

            totalTimer.Stop();
            if (verbose) Console.WriteLine("------------------------------------------------------------");
            if (verbose)
            {
                Console.WriteLine("Total time spent in GenerateDirectXMesh........................{0:f5} sec", totalTimer.Duration);
                Console.WriteLine();
                Console.WriteLine();
            }

            return dxMesh;
        }

        /// <summary>
        /// Method to clean up this and inherited classes.  Disposes of the underlying DXMesh.
        /// </summary>
        /// <param name="disposing">WHether or not we are currently disposing.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Dispose runs only once. The state blocks are released only when a DxMesh exists, so
            // a mesh without one keeps its state blocks.
            if (disposing && !this.disposed)
            {
                if (this.DxMesh != null)
                {
                    ReleaseStateBlocks();
                    this.DxMesh.Dispose();
                    this.DxMesh = null;
                }

                // Note disposing has been done.
                this.disposed = true;
            }
        }

        /// <summary>
        /// Function to clean up this class.  Inherited classes should override Dispose(bool disposing)
        /// to clean up resources defined on those things.
        /// </summary>
        public void Dispose()
        {
            // Perform the work.
            this.Dispose(true);

            // Prevent Finalize (Destructor) from freeing the memory..
            GC.SuppressFinalize(this);
        }

        private StateBlock m_preDrawVertexStateBlock;

        private StateBlock m_preDrawPixelStateBlock;

        /// <summary>
        /// Renders this graphics cache mesh to the device.
        /// </summary>
        public virtual void Draw(IwMatrix worldTransform, GraphicObject graphicNode = null)
        {
            // The order matters. OnDrawing creates the state blocks that OnDrawn applies
            // afterward, and OnDrawn would dereference null if OnDrawing were skipped.
            OnDrawing(graphicNode);
            DrawInternal(worldTransform, graphicNode);
            OnDrawn(graphicNode);
        }

        private void OnDrawing(GraphicObject graphicNode)
        {
            Device device = Global.Device;
            // Both state blocks are created lazily on the first draw and kept until
            // ReleaseStateBlocks or Dispose. Later draws reuse them and re-capture the current state.
            if (m_preDrawVertexStateBlock == null)
            {
                m_preDrawVertexStateBlock = new StateBlock(device, StateBlockType.VertexState);
            }
            else
            {
                m_preDrawVertexStateBlock.Capture();
            }
            if (m_preDrawPixelStateBlock == null)
            {
                m_preDrawPixelStateBlock = new StateBlock(device, StateBlockType.PixelState);
            }
            else
            {
                m_preDrawPixelStateBlock.Capture();
            }
            // With no graphic node, z-buffer and cull state are left as the device already has
            // them.
            if (graphicNode != null)
            {
                // Depth testing is on only when the node allows it and this mesh has not turned it
                // off.
                if (graphicNode.ZBufferEnabled && !DisableZBuffer)
                {
                    device.SetRenderState(RenderState.ZEnable, ZBufferType.UseZBuffer);
                }
                else
                {
                    device.SetRenderState(RenderState.ZEnable, ZBufferType.DontUseZBuffer);
                }
                device.SetRenderState(RenderState.CullMode, graphicNode.CullMode);
            }
            OnDrawingInternal(graphicNode);
        }

        public virtual void OnDrawingInternal(GraphicObject graphicNode)
        {

        }

        protected virtual void DrawInternal(IwMatrix worldMatrix, GraphicObject graphicNode)
        {
            // Local variable setup/cleanup
            if (DxMesh == null) return;
            int materialsCount = Materials.Size;
            Viewport vp = Global.ActiveViewport;
            Device device = vp.Device;
            SlimDX.Matrix viewMatrix = vp.GetViewTransform();
            SlimDX.Matrix projMatrix = vp.Camera.GetProjectionTransform();
            int pass = 1;
            if (graphicNode != null && graphicNode.HideTriangles == false)
            {
                pass = 2;
            }
            bool isShaded = false;
            if (this is AbsShadedGraphicsCacheMesh)
            {
                isShaded = true;
            }
            // Pass 0 draws the filled mesh; pass 1 runs only when the graphic node shows triangles
            // and redraws the same subsets as a wireframe overlay.
            for (int p = 0; p < pass; p++)
            {
                if (p == 1)
                {

                    // The overlay pulls its lines toward the camera with a negative depth bias so
                    // they win the depth test against the filled surface drawn in pass 0.
                    device.SetRenderState(RenderState.FillMode, FillMode.Wireframe);
                    device.SetRenderState(RenderState.CullMode, Cull.Clockwise);
                    device.SetRenderState(RenderState.DepthBias, -0.00003f);
                }
                // For shaded meshes this runs on every pass, so in pass 1 it overwrites the
                // negative bias just set and the overlay also ends up with +0.00003.
                if (isShaded)
                    device.SetRenderState(RenderState.DepthBias, 0.00003f);
                // Subset ids are counted across all materials in order, so the attribute ids in
                // the mesh must follow the same material and sub-material order. With two
                // materials of three sub-materials each, the ids run 0 to 5.
                int drawnIndex = -1;
                // For each material
                for (int mtlIndex = 0; mtlIndex < materialsCount; mtlIndex++)
                {
                    // Access the material directly to avoid array copy
                    MaterialInstance material = Materials[mtlIndex];
                    material.BaseMaterial.Load(worldMatrix.GetSlimDXMatrix(), viewMatrix, projMatrix);
                    HighlightedTexturedFx hilight = null;
                    if (material.BaseMaterial.Effect is HighlightedTexturedFx)
                    {
                        hilight = (HighlightedTexturedFx)material.BaseMaterial.Effect;
                        if ((bool)material.BaseMaterial.Settings["TextureEnabled"])
                            hilight.EnableTexture(true, material.BaseMaterial.Settings["ColorTexture"] as SlimDX.Direct3D9.Texture);
                        if (SwapReverseFacing) hilight.SetSwitchReverseFacing(true);
                        if (graphicNode != null)
                            hilight.SetTransparency((float)(graphicNode.Transparency / 100));
                        else
                            hilight.SetTransparency((float)(Transparency / 100));
                    }
                    for (int subMtlIndex = 0; subMtlIndex < material.SubMaterialVisibility.Length; subMtlIndex++)
                    {
                        // The counter advances even for hidden sub-materials so that later subsets
                        // keep their ids.
                        drawnIndex++;
                        if (material.SubMaterialVisibility[subMtlIndex])
                        {
                            // This sets the current color picker for the shader.
                            if (hilight != null) hilight.SetColorPicker(subMtlIndex + p);
                            material.BaseMaterial.Effect.CommitChanges();
                            GraphicEffect gfxEffect = material.BaseMaterial.Effect;

                            int numPasses = gfxEffect.DXEffect.Begin(SlimDX.Direct3D9.FX.None);
                            // Draw the mesh with the shader
                            for (int i = 0; i < numPasses; ++i)
                            {
                                gfxEffect.DXEffect.BeginPass(i);
                                DxMesh.DrawSubset(drawnIndex);
                                gfxEffect.DXEffect.EndPass();
                            }
                            gfxEffect.DXEffect.End();
                        }
                    }
                }
            }
            // Render state is reset here so a later mesh does not inherit the wireframe fill mode
            // or a depth bias.
            if (isShaded)
                device.SetRenderState(RenderState.DepthBias, 0f);
            device.SetRenderState(RenderState.FillMode, FillMode.Solid);

            device.SetRenderState(RenderState.DepthBias, 0f);
        }

        public void ReleaseStateBlocks()
        {
            if (m_preDrawVertexStateBlock != null)
            {
                m_preDrawVertexStateBlock.Dispose();
                m_preDrawVertexStateBlock = null;
            }
            if (m_preDrawPixelStateBlock != null)
            {
                m_preDrawPixelStateBlock.Dispose();
                m_preDrawPixelStateBlock = null;
            }
        }

        /// <summary>
        /// Applying the stored vertex and pixel state blocks is meant to undo the render-state
        /// changes made during the draw.
        /// </summary>
        private void OnDrawn(GraphicObject graphicNode)
        {
            // These are non-null only if OnDrawing ran first. Draw guarantees that order.
            m_preDrawVertexStateBlock.Apply();
            m_preDrawPixelStateBlock.Apply();
            OnDrawnInternal(graphicNode);
        }

        protected virtual void OnDrawnInternal(GraphicObject graphicNode) { }

        public virtual void ResetAttributeBuffer()
        {
            if (DxMesh == null) return;
            var attributeStream = DxMesh.LockAttributeBuffer(LockFlags.None);
            for (int i = 0; i < DxMesh.FaceCount; i++)
            {
                // Write all of them as 0
                attributeStream.Write<IndexType>(0);
            }
            DxMesh.UnlockAttributeBuffer();
        }

        /// <summary>
        /// Retrieve the indices from the actual DXMesh.
        /// </summary>
        /// <returns></returns>
        public virtual int[] GetIndices()
        {
            // The returned array is the same size as the indicies attribute.
            if (DxMesh != null)
            {
                DataStream indexStream = DxMesh.LockIndexBuffer(LockFlags.ReadOnly);
                // Three indices are read per triangle face, for example 10 faces give 30 ints. The
                // attribute buffer holds one int per face.
                int[] indices = indexStream.ReadRange<IndexType>(DxMesh.FaceCount * 3);
                DxMesh.UnlockIndexBuffer();
                return indices;
            }
            else
                return null;
        }

        /// <summary>
        /// Retrieve the index attributes from the DXMesh.
        /// </summary>
        /// <returns></returns>
        public virtual int[] GetAttributes()
        {
            // The returned array is the same size as the indicies attribute.
            if (DxMesh != null)
            {
                DataStream attributeStream = DxMesh.LockAttributeBuffer(LockFlags.ReadOnly);
                int[] attriutes = attributeStream.ReadRange<IndexType>(DxMesh.FaceCount);
                DxMesh.UnlockAttributeBuffer();
                return attriutes;
            }
            else
                return null;
        }

        /// <summary>
        /// Get the points that are in this cache.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        protected IwTArray<IwVector3d> GetPoints<T>()
            where T : struct, IDirectXVertex
        {
            var points = new IwTArray<IwVector3d>();
            if (DxMesh != null)
            {
                var vertices = DxMesh.LockVertexBuffer(LockFlags.ReadOnly);
                var arr = vertices.ReadRange<T>(DxMesh.VertexCount);
                DxMesh.UnlockVertexBuffer();
                foreach (var vert in arr)
                {
                    points.Add(new IwVector3d((double)vert.Position.X, (double)vert.Position.Y, (double)vert.Position.Z));
                }
            }
            return points;
        }

        /// <summary>
        /// Fires a ray at this cache to get ray hit info on this cache.
        /// </summary>
        /// <param name="rayPoint">Point on the ray, relative to the location of the world origin.</param>
        /// <param name="rayVector">Ray vector.</param>
        /// <param name="meshIndex">Index into the current collection of type of graphics cache mesh
        /// This index is necessary when calling TreeSolver using local solvers with tolerance to finish
        /// initializing the cache solver with a GraphicsCacheTreeNode (See AddRggCacheTrees)</param>
        /// <param name="hit">Output parameter containing the hit info structure for this raygun.</param>
        /// <param name="bestAnswer"></param>
        /// <returns>True if we found an intersection; false otherwise.</returns>
        public virtual bool RayFire(VectorType rayPoint, VectorType rayVector,
            ValueType pickTol, IndexType meshIndex, GraphicObject hitObject, out SelectionHit hit, ValueType bestAnswer = 1e+20)
        {
            #region Ensure Unit Vector

            // The ray vector is unitized in place, so the caller's vector is modified.
            if (!rayVector.IsUnitizedVector())
            {
                rayVector.Unitize();
            }

            #endregion

            var tolerance = 0.0; //dummy to start the algorithm.

            #region Check Projection Type

            // Only orthographic projection is handled. Under perspective the tolerance stays 0
            // after the assertion.
            if (Global.ActiveViewport.Camera.IsPerspectiveProjection)
            {
                IwAssert.Fails();
            }
            else
            {
                tolerance = pickTol;
            }
            #endregion

            // Here is where we take the best answer and square it, then add in the tolerance.
            //* The solvers use squared distances for efficiency
            ValueType dBestAnswer = bestAnswer;
            // The bound is widened by the tolerance and then squared because the solvers compare
            // squared distances. For example, a best answer of 4 with tolerance 0.5 becomes (4.5)²
            // = 20.25. IwMath.BigDouble is passed through unchanged to avoid overflow.
            if (bestAnswer != IwMath.BigDouble)
            {
                dBestAnswer += tolerance;
                dBestAnswer *= dBestAnswer;
            }

            #region Build ray curve

            VectorType[] knotVector = new VectorType[] { rayVector };
            IwSolutionArray solutionArray = new IwSolutionArray(8);
            var solver = new IwGraphicsCacheSolver(IwSolverOperationType.kRayGunSolve,
                IwSolutionRequestedType.kAscendingDistance, tolerance, dBestAnswer, knotVector, solutionArray);

            #endregion

            #region Build ray tree

            var vFirst = new CacheVertexPrimitive(null, rayPoint);
            var raygun = new IwTree<IwAObject>(rayPoint, tolerance, vFirst);

            #endregion

            #region Cache management

            // The tree is built on the first ray fire, when a rebuild is forced, or when no tree
            // exists. After a build, a null tree means there is nothing to hit.
            if (m_forceTreeRebuild || CacheTree == null || !rayFired)
            {
                // the first time around, build the tree
                BuildTree(hitObject);
                rayFired = true;
                // m_forceTreeRebuild is never cleared here, so a forced rebuild repeats on every
                // ray fire until the flag is reset elsewhere.
                if (CacheTree == null || CacheTree.tree == null) { hit = default(SelectionHit); return false; }
            }

            if (this.CacheTree.tree == null)
            {
                hit = default(SelectionHit); return false;
            }
            else
            {
                // Face attributes are re-read from the GPU mesh on every ray fire so the tree sees
                // the current highlight and hidden states.
                this.CacheTree.attributes = this.GetAttributes();
            }

            #endregion

            #region Check mesh type

            // Each mesh type uses its own local solver: edges, points or faces. Any other type
            // runs no solve, and the solution array stays empty.
            if (this is AbsScreenSpaceEdgeGCM)
            {
                var local = new IwGCLSPointEdge(solver, false);
                local.SetPoint(rayPoint);
                solver.SolveTrees(raygun, this.CacheTree.tree, local);
            }
            else if (this is AbsScreenSpacePointGCM)
            {
                var local = new IwGCLSPointVertex(solver, false);
                local.SetPoint(rayPoint);
                solver.SolveTrees(raygun, this.CacheTree.tree, local);
            }
            else if (this is AbsShadedGraphicsCacheMesh)
            {
                var local = new IwGCLSPointFace(solver, false);
                local.SetPoint(rayPoint);
                solver.SolveTrees(raygun, this.CacheTree.tree, local);
            }
            #endregion

            #region Get the best answer

            if (solutionArray.Size > 0)
            {
                // Index 0, the nearest solution, is the default for every type other than
                // screen-space edges.
                var i = 0;
                double base_value, epsilon_distance;
                int j;
                double d, d_value;
                //this loop checks the nth+1 to see if nth+1 is within a tolerance of 1 half a pixel.  If it is we then
                //look to see if the nth+1 is actually shorter.
                if (this is AbsScreenSpaceEdgeGCM)
                {
                    // Solutions arrive in ascending distance order. Among those within ten times
                    // the tolerance of the nearest one, the edge case picks the one with the
                    // smallest value in component 6 of its start vertex.
                    base_value = solutionArray[0].m_vStart.m_dSolutionValue;

                    var tmp = solutionArray[0].m_vStart; 
                    var distance = tmp[6];
                    for (j = 1; j < solutionArray.Size; j++)
                    {
                        d = solutionArray[j].m_vStart.m_dSolutionValue;   // If we've gotten past the first answer
                        if (d > base_value + tolerance * 10)               // plus the small tolerance, then stop
                            break;
                        var compareTo = solutionArray[j].m_vStart;
                        d_value = compareTo[6];

                        if (d_value < distance)
                        {                             // some extra inside, distance lower.
                            distance = d_value;
                            i = j;
                        }
                    }
                }

                // At this point, i tells me which solution is the good one.
                epsilon_distance = solutionArray[i].m_vStart.m_dSolutionValue;
                var objcts = solutionArray[i].m_apObjects;
                var first_obj = objcts[0];

                hit = new SelectionHit(rayPoint, rayVector, epsilon_distance, meshIndex, 0, hitObject);

                // Fill in the ID based on the uniqueID lookup table
                var objcts_epsilon = solutionArray[i].m_apObjects;
                // Only the first object of the chosen solution is used for the hit entity.
                var cachePrim = objcts_epsilon[0] as CachePrimitive;
                if (cachePrim == null) IwAssert.Fails();
                // The mesh-local id is turned into the unique id through the mapper, so the mapper
                // must hold an entry for every mesh id the tree can return.
                cachePrim.UniqueID = Mapper.GetCorrespondingUniqueID(cachePrim.MeshID);
                hit.hitEntity = cachePrim;
                hit.subCacheIndex = cachePrim.UniqueID;

                hit.ConvertCacheToIIdentifiable();

                return true;
            }

            hit = default(SelectionHit);
            return false;
            #endregion



        }

        /// <summary>
        /// Whether or not this cache mesh rayfired this object.
        /// </summary>
        /// <param name="rayPoint">World space start of the ray.</param>
        /// <param name="rayVector">World space vector of the ray.</param>
        /// <param name="pickTolerance">Pick point tolerance of the raygun.</param>
        /// <param name="meshIndex">Indexer into the graph object containing this raygun</param>
        /// <param name="hitObject">This is the current graph object</param>
        /// <param name="pickMirror">Whether or not this ray fire is a mirror or non mirror ray fire.</param>
        /// <returns>Whether or not the raygun had a hit.</returns>
        public bool Pick(IwVector3d rayPoint, IwVector3d rayVector,
            double pickTolerance, int meshIndex, GraphicObject hitObject, bool pickMirror)
        {
            SelectionHit hitPoint;
            if (RayFire(rayPoint, rayVector, pickTolerance, meshIndex, hitObject, out hitPoint))
            {
                if (hitObject != null)
                {
                    // The hit's ray is converted to world space only when there is an owning
                    // graphic object. Otherwise it stays in the space it was fired in.
                    hitPoint.rayStart = hitObject.PointInWorldSpace(hitPoint.rayStart);
                    hitPoint.rayVector = hitObject.VectorInWorldSpace(hitPoint.rayVector);
                }

                Global.AddSelectionHit(hitPoint);

                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Overloaded Pick prototype for selection.
        /// </summary>
        /// <param name="screenX">screen space x</param>
        /// <param name="screenY">screen space y</param>
        /// <param name="meshIndex">cache mesh index</param>
        /// <param name="hitObject">current graph object</param>
        /// <param name="rayPoint">ray start</param>
        /// <param name="rayVector">ray vector</param>
        /// <param name="pickTol">pick tolerance</param>
        /// <param name="param">final crossover parameter </param>
        /// <returns></returns>
        public bool Pick(int screenX, int screenY, int meshIndex, GraphicObject hitObject, IwVector3d rayPoint,
            IwVector3d rayVector, double pickTol, double param)
        {
            return this.Pick(rayPoint, rayVector, pickTol, meshIndex, hitObject, false);
        }

        /// <summary>
        /// Overloaded Pick prototype for selection.
        /// </summary>
        /// <param name="screenX">screen space x</param>
        /// <param name="screenY">screen space y</param>
        /// <param name="meshIndex">cache mesh index</param>
        /// <param name="hitObject">current graph object</param>
        /// <param name="pickMirror">whether or not this is a mirrored ray</param>
        /// <returns></returns>
        public virtual bool Pick(int screenX, int screenY, int meshIndex, GraphicObject hitObject, bool pickMirror,
            out double pickTolerance)
        {
            pickTolerance = 0.0;
            IwVector3d rayPoint;
            IwVector3d rayVector;

            // Both the ray and the tolerance depend on hitObject, so this overload needs a
            // non-null graphic object.
            Global.ActiveViewport.CreateWorldSpaceRayOpenGL(screenX, screenY, out rayPoint, out rayVector, hitObject.WorldTransformMatrix);
            pickTolerance = ComputePickTolerance(hitObject.WorldSpaceBoundingBox.Center());
            return Pick(rayPoint, rayVector, pickTolerance, meshIndex, hitObject, pickMirror);
        }

        public bool IsInsideOf(IwPseudoBox box, bool fullyInside,
            IwAxis2Placement placement, IwVector3d scale)
        {
            // The result starts as the answer for the requested test, and the first point that
            // disagrees flips it and stops the loop. If fullyInside is true, every point must be
            // inside. If it is false, any one point inside makes the result true. With no points,
            // the result equals fullyInside.
            bool result = fullyInside;

            IwTArray<VectorType> cacheVert = this.GetPoints();

            for (int i = 0; i < cacheVert.Size; i++)
            {
                VectorType point = cacheVert[i];
                // The scale is applied per axis in model space before the placement transform. For
                // example, scale (2,1,1) takes (1,1,1) to (2,1,1) before it is placed into the
                // box's view space.
                point.x = point.x * scale.x;
                point.y = point.y * scale.y;
                point.z = point.z * scale.z;
                VectorType viewSpace = placement.TransformPoint(point);
                bool isInside = box.ContainsPoint3d(viewSpace, 0.0);
                if (isInside != fullyInside) 
                {
                    result = !result;
                    break;
                }
            }
            return result;
        }

        #endregion
    }

    public abstract class AbsWireframeGraphicsCacheMesh : AbsGraphicsCacheMesh
    {
        public AbsWireframeGraphicsCacheMesh(Color baseColor, CacheType cacheType, bool visible = true)
            : base((ColorType)baseColor, cacheType, visible)
        {
        }

        /// <summary>
        /// Hide faces in this cache.  Do not implement for wireframe.
        /// </summary>
        /// <param name="facesToHide"></param>
        public override void HideFaces(IwTArray<int> facesToHide)
        {
        }

        /// <summary>
        /// Do not implement for wireframe.
        /// </summary>
        /// <param name="removeHiddenAlso"></param>
        public override void RemoveHighlights(bool removeHiddenAlso)
        {
        }
    }

    /// <summary>
    /// Wireframe mesh.
    /// </summary>
    public class DxWireframeGraphicsCacheMesh : AbsWireframeGraphicsCacheMesh
    {
        /// <summary>
        /// Geometry attributes.
        /// NOTE:  These must match the settings in shader Wireframe_v_vsh.hlsl
        /// and shader Wireframe_p_psh.hlsl
        /// </summary>
        enum Attributes : int
        {
            /// <summary>
            /// These values are the per-face attribute codes that the wireframe shaders interpret,
            /// so their numbers must not change independently of the shaders.
            /// </summary>
            None = 0,
            Highlight = 1,
            Hidden = 2,
            Hover = 3,
            Planar = 4,
            FullyHidden = 5
        }

        /// <summary>
        /// The wireframe mesh reports no points, so IsInsideOf falls through its loop and returns
        /// fullyInside unchanged.
        /// </summary>
        public override IwTArray<VectorType> GetPoints()
        {
            return new IwTArray<VectorType>(0);
        }

        public DxWireframeGraphicsCacheMesh(Mesh mesh, Color baseColor, CacheType cacheType, bool visible = true)
            : base(baseColor, cacheType, visible)
        {
            DxMesh = mesh;
            this.Materials.Add(new MaterialInstance(
                new Material(BuiltinEffect.Wireframe.ToString(), Global.OpenContext, Global.OpenContext.EffectContainer[BuiltinEffect.Wireframe])
                , Faces.FRONT));
        }

        /// <summary>
        /// Computes the suggested pick tolerance for raygun selection and pick point marker.
        /// </summary>
        /// <returns>Tolerance for selection picking.</returns>
        public override double ComputePickTolerance(IwVector3d pointOnObject)
        {
            var p = Global.ActiveViewport;
            VectorType ldLowLeftZScreen; VectorType ldLowLeftDirScreen;

            // Rays through the screen corners (0,0) and (1,1) are used to measure how wide the
            // view is at the object's depth.
            p.CreateWorldSpaceRay64(0, 0, out ldLowLeftZScreen, out ldLowLeftDirScreen);

            /* Pick a point near the upper right corner. */
            VectorType ldUpRightZScreen; VectorType ldUpRightDirScreen;
            p.CreateWorldSpaceRay64(1, 1, out ldUpRightZScreen, out ldUpRightDirScreen);

            /* Project the point onto the bottom left ray. */
            VectorType ldLowLeftProj = IwGU.LineClosestPoint(ldLowLeftZScreen, ldLowLeftDirScreen, pointOnObject);

            /* Project the point onto the top right ray. */
            VectorType ldUpRightProj = IwGU.LineClosestPoint(ldUpRightZScreen, ldUpRightDirScreen, pointOnObject);

            /* Compute the local distance between the pixels. */
            double dLocalWidth = Global.SnapSizePixels * (ldLowLeftProj.DistanceBetween(ldUpRightProj) / 1.414) * 1.5;

            return dLocalWidth;
        }
    }
}
