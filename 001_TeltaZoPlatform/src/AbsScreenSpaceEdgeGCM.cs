using TeltaZo.IwGeometry;
using SlimDX;
using System.Collections.Generic;
using System.Linq;
using TeltaZo.Poly;

namespace TeltaZo.Platform
{
    /// <summary>
    ///  Abstract Class to create an edge-default GCM that is screen space
    /// </summary>
    public abstract class AbsScreenSpaceEdgeGCM : AbsScreenSpaceMesh
    {
        #region Constructors & Destructor

        /// <summary>
        /// Constructor: create a ScreenSpaceEdgeGCM
        /// </summary>
        /// <param name="baseColor">IwColor</param>
        /// <param name="cacheType">GraphicsCacheObjType</param>
        /// <param name="shadingEnabled">bool</param>
        public AbsScreenSpaceEdgeGCM(IwColor baseColor, GraphicsCacheObjType cacheType = GraphicsCacheObjType.Unknown, bool shadingEnabled = true)
            : base(baseColor, cacheType)
        {
            // Gizmos use the gizmo radius as their pixel size; every other cache type uses the
            // edge thickness.
            if (cacheType == GraphicsCacheObjType.Gizmo)
            {
                SizeInPixelUnits = Global.PlatformSettings.GizmoRadius;
            }
            else
            {
                SizeInPixelUnits = Global.PlatformSettings.EdgeThickness;
            }

            Scales = new IwTArray<float>();
            ShadingEnabled = shadingEnabled;
            // Materials must hold at least one slot for the unlit material.
            Materials.SetSize(1); // At minimum, the unlit material is required
        }

        #endregion
        #region Public Implementation

        /// <summary>
        /// Inderict constructor for ScreenSpaceEdgeGCM
        /// </summary>
        /// <param name="baseColor">IwColor</param>
        /// <param name="cacheType">GraphicsCacheObjType</param>
        /// <param name="shadingEnabled">bool</param>
        public static AbsScreenSpaceEdgeGCM CreateInFactory(IwColor baseColor, GraphicsCacheObjType cacheType = GraphicsCacheObjType.Unknown, bool shadingEnabled = true)
        {
            // The factory always returns the OpenGL implementation.
            return new OglScreenSpaceEdgeGCM(baseColor, cacheType, shadingEnabled);
        }

        /// <summary>
        /// Set up the attributes for GCM
        /// </summary>
        /// <param name="mesh"><see cref="IwMesh"/></param>
        /// <param name="highlightedEdgesControlIDs">HashSet(int)</param>
        /// <param name="hoveredEdges">HashSet(int)</param>
        /// <param name="objectSelected">bool</param>
        /// <param name="objectIsBeingEdited">bool</param>
        /// <param name="hasBrepConstraint">bool</param>
        public abstract void SetAttributes(IwMesh mesh, HashSet<int> highlightedEdgesControlIDs,
            HashSet<int> hoveredEdges, bool objectSelected, bool objectIsBeingEdited, bool hasBrepConstraint);
        /// <summary>
        /// Set up the attributes for GCM
        /// </summary>
        /// <param name="polyBrep"><see cref="IwPolyBrep"/></param>
        /// <param name="highlightedEdgesControlIDs">HashSet(int)</param>
        /// <param name="hoveredEdges">HashSet(int)</param>
        /// <param name="objectSelected">bool</param>
        /// <param name="objectIsBeingEdited">bool</param>
        /// <param name="hasBrepConstraint">bool</param>
        public abstract void SetAttributes(IwPolyBrep polyBrep, HashSet<int> highlightedEdgesControlIDs,
            HashSet<int> hoveredEdges, bool objectSelected, bool objectIsBeingEdited, bool hasBrepConstraint);
        /// <summary>
        /// Set up the attributes for GCM
        /// </summary>
        /// <param name="brep"><see cref="IwBrep"/></param>
        /// <param name="highlightedEdgesControlIDs">HashSet(int)</param>
        /// <param name="hoveredEdges">HashSet(int)</param>
        /// <param name="objectSelected">bool</param>
        /// <param name="objectIsBeingEdited">bool</param>
        public abstract void SetAttributes(IwBrep brep, HashSet<int> highlightedEdgesControlIDs,
            HashSet<int> hoveredEdges, bool objectSelected, bool objectIsBeingEdited);
        /// <summary>
        /// Set up the attributes for GCM
        /// </summary>
        /// <param name="sketch"><see cref="IwSketch"/></param>
        /// <param name="highlightedEdgesControlIDs">HashSet(int)</param>
        /// <param name="hoveredEdges">HashSet(int)</param>
        /// <param name="objectSelected">bool</param>
        /// <param name="objectHovered">bool</param>
        /// <param name="objectIsBeingEdited">bool</param>
        public abstract void SetAttributes(IwSketch sketch, HashSet<int> highlightedEdgesControlIDs,
            HashSet<int> hoveredEdges, bool objectSelected, bool objectHovered, bool objectIsBeingEdited);

        /// <summary>
        /// Set up the attributes for GCM from lamina edges. Does nothing by default.
        /// </summary>
        public virtual void SetAttributes(IwTArray<int> laminaEdges)
        { }

        /// <summary>
        /// Get the mesh indices of the particular PolyBrep edge.
        /// </summary>
        /// <param name="iControlEdgeID">ControlEdge ID.</param>
        /// <returns>IwTArray of mesh indices</returns>
        public IwTArray<int> GetMeshIndicesOfPolyEdge(int iControlEdgeID)
        {
            var meshIndices = new IwTArray<int>();
            // Mesh ids are copied into a new array, so changes to the result do not touch the
            // mapper.
            var platformIDs = Mapper.GetCorrespondingMeshIDs(iControlEdgeID);
            foreach (var platformID in platformIDs)
            {
                meshIndices.Add(platformID);
            }
            return meshIndices;
        }

        /// <summary>
        /// Get the mesh faces corresponding to a given poly brep edge.
        /// </summary>
        /// <param name="iControlEdgeID">int iControlEdgeID</param>
        public IEnumerable<int> GetMeshFacesOfPolyEdge(int iControlEdgeID)
        {
            var meshIndices = new IwTArray<int>();
            var platformIDs = Mapper.GetCorrespondingMeshIDs(iControlEdgeID);
            foreach (var platformID in platformIDs)
            {
                meshIndices.Add(platformID);
            }
            return meshIndices;
        }

        /// <summary>
        /// Get the mesh faces corresponding to a given poly brep face.
        /// </summary>
        /// <param name="iControlFaceID">int iControlFaceID</param>
        public IEnumerable<int> GetMeshFacesOfPolyFace(int iControlFaceID)
        {
            // Faces are looked up under the negated id, which keeps them apart from edge ids in
            // the same mapper.
            var platformIDs = Mapper.GetCorrespondingMeshIDs(-iControlFaceID);
            // Range(0, 1) yields only zero, so each mapped id is returned unchanged.
            return platformIDs.SelectMany(platformID => Enumerable.Range(0, 1), (platformID, i) => platformID + i);
        }

        /// <summary>
        /// Get the edge id of the poly brep from a mesh face
        /// </summary>
        /// <param name="iMeshFace">int iMeshFace</param>
        public int GetEdgeIDofMeshFace(int iMeshFace)
        {
            return Mapper.GetCorrespondingUniqueID(iMeshFace);
        }

        /// <summary>
        /// Draw the PolyBrep edges as Arrows
        /// </summary>
        /// <param name="pointOnBothEnds">if true, both ends of the edge will be arrows, otherwise there will be a taper at one end.</param>
        public virtual void DrawAsArrows(bool pointOnBothEnds = false)
        {
            // Arrows are drawn by regenerating the mesh with a null argument; pointOnBothEnds has
            // no effect here.
            GenerateMesh(null);
        }

        /// <summary>
        /// Override of Clear function. Clears out the containers.
        /// </summary>
        public override void Clear()
        {
            // Scales is cleared before the base containers so both are emptied together.
            Scales.Clear();
            base.Clear();
        }

        /// <summary>
        /// Function to build a spatial tree for glowy edges.
        /// </summary>
        /// <param name="graphObj">If calculations can happen in the GraphicObject,
        /// do them and pass in the result.</param>
        public override void BuildTree(GraphicObject graphObj = null)
        {
            // The old tree is released first, so a later early return leaves CacheTree null
            // instead of a stale tree.
            if (null != CacheTree)
            {
                CacheTree.Dispose();
                CacheTree = null;
            }

            var Attributes = GetAttributes();
            // Without attributes no tree is built and picking on this object finds nothing.
            if (null == Attributes)
                return;
            // Since for glowy edges, we use infinitely thin lines, the slack factor times the size in Pixel units
            // is a minimum for the size of the spatial tree
            CacheTree = new SolverCacheBase();
            CacheTree.attributes = Attributes;
            var indexExtents = new IwExtent3d();
            var cylinders = new IwTArray<CacheEdgePrimitive>();
            int size = Points.Size;
            int attributesLength = Attributes.Length;
            for (int point = 0; point < size; point++)
            {
                // Points holds each edge as a start/end pair, so point 2k and 2k+1 belong to
                // control id k; the loop advances two points per kept edge.
                int iControlId = point / 2;
                //Duplicate indices are used to tessellate the poly edges
                // Note that an edge can also be split up into multiple cylinders if it is mirrored, which can add
                // these duplicate indices.
                if (iControlId < attributesLength && Attributes[iControlId] == int.MaxValue)
                    continue;
                // Ids at or past FirstMirrorId are skipped, so only edges below that id can be
                // picked through the tree.
                if (iControlId >= FirstMirrorId)
                    continue;
                CacheEdgePrimitive cylinder = null;
                cylinder = new CacheEdgePrimitive(CacheTree, Points[point].GetVector3d(), Points[point + 1].GetVector3d(), iControlId);
                // Consumes the end point of this pair so the next iteration starts at the
                // following edge.
                ++point;
                indexExtents.AddPoint3d(cylinder.Start);
                indexExtents.AddPoint3d(cylinder.End);
                cylinders.Add(cylinder);
            }
            // The tolerance is taken at the centre of all edge points, so one value is used for
            // every cylinder.
            var pickTolerance = ComputePickTolerance(indexExtents.Center());
            // The tree bounds are widened by ten pick tolerances plus 5% of the diagonal; for a
            // 100-unit diagonal with tolerance 0.2 that is 2 + 5 = 7 units on each side.
            indexExtents.ExpandAbsolute(pickTolerance * 10.0 + 0.05 * indexExtents.GetSize().Length());
            CacheTree.tree = new IwTree<IwAObject>(indexExtents);

            for (var i = 0; i < cylinders.GetSize(); ++i)
            {
                var cylinderExtent = new IwExtent3d();
                cylinders[i].CalculateBoundingBox(out cylinderExtent);
                // Each cylinder box is grown by the pick tolerance so a click near a thin line
                // still lands inside it.
                cylinderExtent.ExpandAbsolute(pickTolerance);
                CacheTree.tree.AddToSpatialTree(cylinderExtent, cylinders[i]);
            }

            // Clears the pending rebuild request once a full tree has been built; the early return
            // above leaves it set.
            m_forceTreeRebuild = false;
        }

        /// <summary>
        /// Adds a 3D Vector to the Rendering Mesh
        /// </summary>
        /// <param name="startPnt">IwVector3d</param>
        /// <param name="direction">IwVector3d</param>
        /// <param name="bodyLength">double</param>
        /// <param name="bodyRadius">double</param>
        /// <param name="tipLength">double</param>
        /// <param name="tipRadius">double</param>
        public abstract void Add3DVector(IwVector3d startPnt, IwVector3d direction, double bodyLength, double bodyRadius, double tipLength, double tipRadius);

        /// <summary>
        /// Adds a 3D Cylinder to the Rendering Mesh
        /// </summary>
        /// <param name="startPnt">IwVector3d</param>
        /// <param name="direction">IwVector3d</param>
        /// <param name="bodyLength">double</param>
        /// <param name="bodyRadius">double</param>
        public abstract void AddCylinder(IwVector3d startPnt, IwVector3d direction, double bodyLength, double bodyRadius);

        #endregion

        #region Properties

        /// <summary>
        /// Property for Scales
        /// </summary>
        public IwTArray<float> Scales { get; protected set; }
        /// <summary>
        /// Property for Shading
        /// </summary>
        public bool ShadingEnabled { get; protected set; }
        /// <summary>
        /// Property for NumCylinders
        /// </summary>
        public int NumCylinders { get; protected set; }
        #endregion
    }
}
