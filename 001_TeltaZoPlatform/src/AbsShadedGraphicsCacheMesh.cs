using TeltaZo.IwGeometry;
using TeltaZo.Poly;
using TeltaZo.Power;
using TeltaZo.SubdivisionLibrary;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace TeltaZo.Platform
{
    /// <summary>
    /// The abstract class defining shaded cache mesh for use by all derived implementations.
    /// </summary>
    public abstract class AbsShadedGraphicsCacheMesh : AbsGraphicsCacheMesh
    {
        /// <summary>_treeBuildCounter Used to track how many times this object's BuildTree method has been called recursively (up to 4 times).</summary>
        private static int m_treeBuildCounter = 0;

        /// <summary> Does an expensive fetch of all the internal triangles.</summary>
        public abstract bool GetTriangles(out int[] indices, out int[] attributes, out IwVector3f[] vertices);

        public abstract bool GetTriangles(out int[] indices, out int[] attributes, out IwVector3f[] vertices, out IwVector3f[] normals);

        public abstract void SetAttributeArray(int[] attributes);

        public abstract void SetAttributes(IwPolyBrep polyBrep, AbstractTopologySelection selection, bool allSelected, IwTArray<int> hoveredIDs, bool allHovered, bool hasBrepConstraint, HashSet<int> idsToUpdate = null, IwTArray<int> secondarySelectionIDs = null);

        public abstract AbsShadedGraphicsCacheMesh JoinWith(AbsShadedGraphicsCacheMesh otherMesh);

        protected AbsShadedGraphicsCacheMesh(IwColor baseColor, GraphicsCacheObjType cacheType, bool visible = true)
            : base(baseColor, cacheType, visible)
        {
        }

        /// <summary>
        /// Returns a list of triangle ids of this mesh that are mapped to the input list of region ids of the satellite brep.
        /// </summary>
        /// <param name="subObjects">the list of regions to find triangles for</param>
        public HashSet<int> GetMeshFaces(IwTArray<IIdentifiable> subObjects)
        {
            // A set is used so that triangles mapped to more than one region are returned only
            // once.
            var ret = new HashSet<int>();

            foreach (IIdentifiable subObject in subObjects)
            {
                IEnumerable<int> triangleIds = Mapper.GetCorrespondingMeshIDs(subObject.UniqueId);
                foreach (int id in triangleIds)
                {
                    ret.Add(id);
                }
            }
            return ret;
        }

        /// <summary> Create a new type of SFS. returns the OglShadedGraphicsCacheMesh </summary>
        /// <param name="indices">Indicies for the mesh</param>
        /// <param name="points">Points for the mesh</param>
        /// <param name="optNormals">[optional] Normals for the mesh</param>
        /// <param name="optUVs">[optional] UVs for the mesh</param>
        /// <param name="color">baseColor of the mesh</param>
        /// <param name="cacheType">Type of CahceType this mesh contains</param>
        /// <param name="visible">visible the visibility of the mesh at first creation</param>
        public static AbsShadedGraphicsCacheMesh CreateInFactory(IwTArray<int> indices, IwTArray<IwVector3f> points, IwTArray<IwVector3f> optNormals, IwTArray<IwVector2f> optUVs, IwColor color, GraphicsCacheObjType cacheType, bool visible = true)
        {
            IndexedOpenGLMesh primitive = IwShadedOpenGLPolygonOutput.GenerateOpenGLMesh(indices, points, optNormals, false, false);
            // The new mesh is created with the requested visibility.
            return new OglShadedGraphicsCacheMesh(primitive, color, cacheType, visible);
        }

        /// <summary>
        /// Returns a list of triangle ids of this mesh that are mapped to the input control mesh of the satellite brep.
        /// </summary>
        /// <param name="iControlID">the control mesh id identifying the group of triangles that should be returned</param>
        public IEnumerable<int> GetMeshFaces(int iControlID)
        {
            return Mapper.GetCorrespondingMeshIDs(iControlID);
        }

        /// <summary>
        /// Generates a mesh and adds it to the list of generated meshes.
        /// </summary>
        /// <param name="points">The vertex points for the mesh.</param>
        /// <param name="normals">The vertex normals for the mesh.</param>
        /// <param name="indices">The vertex indices that make up the mesh's triangles.</param>
        /// <param name="mirror">An optional mirroring transform to apply to the mesh.</param>
        public virtual void GenerateMesh(IwTArray<IwVector3f> points, IwTArray<IwVector3f> normals, IwTArray<int> indices,
                                           IwMatrix mirror = null)
        {
            IwAssert.Fails();
        }

        /// <summary>
        /// Necessary to change the side to be drawn for the first polygon groups.
        /// OglShadedGraphicsCacheMesh has no body so that Ogl functions are kept in an optional dll
        /// </summary>
        public virtual void SetStandardAttributeVisible(bool isVisible)
        {
            return;
        }

        /// <summary> Build the tree used in snapping functions </summary>
        /// <param name="graphObj">Can be NULL - the graph node obj to which the mesh belongs.</param>
        public override void BuildTree(GraphicObject graphObj = null)
        {
            // Any previous tree is disposed before a new one replaces it, so each build starts
            // empty.
            if (CacheTree != null)
            {
                CacheTree.Dispose();
                CacheTree = null;
            }

            CacheTree = new SolverCacheBase();

            var extent3D = new IwExtent3d();
            // The extent is initialised empty and then grows with each triangle bound added below.
            extent3D.Init();

            int[] indices = null;
            int[] attributes = null;
            IwVector3f[] vertices = null;

            if (graphObj is VPGAMeshObject)
            {
                VPGAMeshObject meshObj = graphObj as VPGAMeshObject;
                IwMesh mesh = meshObj.Mesh;
                attributes = GetAttributes();
                IwTArray<int> faceVertices = mesh.FaceVertexIndicies;
                // The mesh faces are used directly only when there are exactly three face-vertex
                // indices per attribute, that is one attribute per triangle; otherwise the
                // triangles come from GetTriangles.
                if (faceVertices.Size == attributes.Length * 3)
                {
                    indices = new int[faceVertices.Size];
                    for (int i = faceVertices.Size, j = 0; j < i; j++)
                        indices[j] = faceVertices[j];

                    IwTArray<IwVector3d> points = mesh.VertexPoints;
                    vertices = new IwVector3f[points.Size];
                    int size = points.Size;
                    IwVector3d[] pointArray = points.GetDataArray();
                    for (int i = 0; i < size; i++)
                        vertices[i] = new IwVector3f(pointArray[i]);
                }
                else
                {
                    IwAssert.Message("******Non Triangular Mesh*********");
                }

            }

            // use shaded version if error above
            if (indices == null && !GetTriangles(out indices, out attributes, out vertices))
            {
                if (graphObj != null)
                {
                    graphObj.Invalidate(
                        ValidationTypes.AbsergObjGeometry | ValidationTypes.GeometricPropertiesValid |
                        ValidationTypes.AGeoPrimitive | ValidationTypes.OctreeValid | ValidationTypes.DisplayMeshValid |
                        ValidationTypes.XbsergObject | ValidationTypes.XbsergReferencesValid | ValidationTypes.XbsergTargetValid |
                        ValidationTypes.IgeomStateObjData);
                    graphObj.UpdateMeshes();

                    if (graphObj.ReferenceGeometry != null)
                    {
                        graphObj.ReferenceGeometry.Invalidate(
                            ValidationTypes.AbsergObjGeometry | ValidationTypes.GeometricPropertiesValid |
                            ValidationTypes.AGeoPrimitive | ValidationTypes.OctreeValid | ValidationTypes.DisplayMeshValid |
                            ValidationTypes.XbsergObject | ValidationTypes.XbsergReferencesValid | ValidationTypes.XbsergTargetValid |
                            ValidationTypes.IgeomStateObjData);
                        graphObj.ReferenceGeometry.UpdateMeshes();
                    }
                }

                return;
            }

            // GetTriangles may report success yet leave indices null; in that case no tree is kept
            // at all.
            if (indices == null)
            {
                CacheTree = null;
                return;
            }

            CacheTree.attributes = attributes;
            CacheTree.points = vertices;
            
            // if I prercookime all my aligned bounding boxes this shoujld be quicker
            IwExtent3d[] bounds = new IwExtent3d[attributes.Length];
            IwTArray<CacheFacePrimitive> prims = new IwTArray<CacheFacePrimitive>();
            for (int x = 0; x < attributes.Length; x++)
            {
                // Triangles whose attribute is int.MaxValue and all triangles at or past
                // FirstMirrorId are left out of the tree, so picking and snapping only ever hit
                // the non-mirrored, attributed faces.
                if (vertices == null || attributes[x] == int.MaxValue || x >= FirstMirrorId)
                    continue;

                // Triangle x uses indices 3x to 3x+2; for x = 4 that is indices[12], indices[13]
                // and indices[14].
                int ind = x * 3;
                int[] triangleInd = new int[3];
                for (int j = 0; j < 3; j++)
                {
                    int id = indices[ind + j];
                    triangleInd[j] = id;
                }

                IwVector3d min = vertices[triangleInd[0]].GetVector3d();
                IwVector3d max = min;
                IwVector3d p1 = vertices[triangleInd[1]].GetVector3d();
                IwVector3d p2 = vertices[triangleInd[2]].GetVector3d();

                // find max exntents squared
                double maxDistSqr = Math.Max(min.DistanceBetweenSquared(p1), min.DistanceBetweenSquared(p2));

                // initilaize each of the vectors
                if (p1.x < min.x) min.x = p1.x;
                if (p1.y < min.y) min.y = p1.y;
                if (p1.z < min.z) min.z = p1.z;

                if (p2.x < min.x) min.x = p2.x;
                if (p2.y < min.y) min.y = p2.y;
                if (p2.z < min.z) min.z = p2.z;

                if (p1.x > max.x) max.x = p1.x;
                if (p1.y > max.y) max.y = p1.y;
                if (p1.z > max.z) max.z = p1.z;

                if (p2.x > max.x) max.x = p2.x;
                if (p2.y > max.y) max.y = p2.y;
                if (p2.z > max.z) max.z = p2.z;

                CacheFacePrimitive prim = new CacheFacePrimitive(
                    CacheTree, triangleInd, x, maxDistSqr);
                prims.Add(prim);

                IwExtent3d primBound = new IwExtent3d(min, max);
                // Bounds are stored by primitive count, not by triangle index, because skipped
                // triangles leave gaps; bounds[i] must line up with primArray[i] when the tree is
                // filled below.
                bounds[prims.Size - 1] = primBound;
                extent3D.AddExtent3d(primBound);
            }

            // we're building a large tree from a set of bad normals, don't do that again
            if (extent3D.GetSize().Length() > IwMath.BigULong && m_treeBuildCounter < 3)
            {
                CacheTree.Dispose();
                CacheTree = null;

                if (graphObj != null)
                {
                    m_treeBuildCounter++;
                    try
                    {
                        graphObj.Invalidate(
                            ValidationTypes.AbsergObjGeometry | ValidationTypes.GeometricPropertiesValid |
                            ValidationTypes.AGeoPrimitive | ValidationTypes.OctreeValid | ValidationTypes.DisplayMeshValid |
                            ValidationTypes.XbsergObject | ValidationTypes.XbsergReferencesValid | ValidationTypes.XbsergTargetValid |
                            ValidationTypes.IgeomStateObjData);
                        graphObj.UpdateMeshes();

                        if (graphObj.ReferenceGeometry != null)
                        {
                            graphObj.ReferenceGeometry.Invalidate(
                                ValidationTypes.AbsergObjGeometry | ValidationTypes.GeometricPropertiesValid |
                                ValidationTypes.AGeoPrimitive | ValidationTypes.OctreeValid | ValidationTypes.DisplayMeshValid |
                                ValidationTypes.XbsergObject | ValidationTypes.XbsergReferencesValid | ValidationTypes.XbsergTargetValid |
                                ValidationTypes.IgeomStateObjData);
                            graphObj.ReferenceGeometry.UpdateMeshes();
                        }
                    }
                    finally
                    {
                        // Decrementing in finally keeps the shared counter balanced even if an
                        // invalidate or UpdateMeshes call throws, so later builds are not locked
                        // out of the rebuild path.
                        m_treeBuildCounter--;
                    }
                }

                return;
            }

            // The tree extent is grown by a tenth of its diagonal so faces lying on the outer
            // bounds stay inside the root node; a diagonal of 50 grows it by 5.
            double mult = 0.1;

            extent3D.ExpandAbsolute(mult * extent3D.GetSize().Length());
            CacheTree.tree = new IwTree<IwAObject>(extent3D);
            // A node holds up to 30 elements before the tree splits it.
            CacheTree.tree.MaxElementsPerNode  = 30;

            // The same node reference is passed to every insertion, so each call can start from
            // where the previous one left it.
            IwTreeNode<IwAObject> node = null;
            int count = prims.GetSize();
            CacheFacePrimitive [] primArray = prims.GetDataArray();
            for (int i = 0; i < count; i++)
            {
                CacheTree.tree.AddToSpatialTree(bounds[i], primArray[i], IwNodeGeometryType.IW_NGT_EXTENT_3D, ref node);
            }
            // The rebuild flag is cleared only after a full build; the early returns leave it as
            // it was.
            m_forceTreeRebuild = false;
        }
    }
}
