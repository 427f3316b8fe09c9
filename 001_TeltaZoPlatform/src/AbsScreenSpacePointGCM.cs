using System.Collections.Generic;

using TeltaZo.IwGeometry;
using TeltaZo.Poly;

namespace TeltaZo.Platform
{
	/// <summary>
	/// Abstract class of screen space graphics cache
	/// </summary>
	public abstract class AbsScreenSpacePointGCM : AbsScreenSpaceMesh
	{
		/// <summary>
		/// Set by concrete subclasses while assigning attributes.
		/// </summary>
		protected bool m_anySelected;
		protected bool m_anyHovered;
		protected bool m_anyStandAlone;
		protected Dictionary<IwPolyVertex, int> m_vertexValences;

		#region Virtual methods
		/// <summary>
		/// initializes the during creation of the poly brep
		/// </summary>
		public abstract void SetAttributes(IwPolyBrep polyBrep, HashSet<int> highlightedVerticesIDs, HashSet<int> hoveredVertices, bool hasBrepConstraint);

		/// <summary>
		/// initializes the during creation of the brep
		/// </summary>
		public abstract void SetAttributes(IwBrep brep, HashSet<int> highlightedVerticesIDs, HashSet<int> hoveredVertices);

		/// <summary>
		/// Initializes the during creation of the sketch
		/// </summary>
		public abstract void SetAttributes(IwSketch sketch, HashSet<int> highlightedVerticesIDs, HashSet<int> hoveredVertices);
		#endregion

		public AbsScreenSpacePointGCM(IwColor baseColor)
			: base(baseColor)
		{
		}

		/// <summary>
		/// Creates the concrete screen-space point graphics cache instance
		/// </summary>
		public static AbsScreenSpacePointGCM CreateInFactory(IwColor baseColor, GraphicsCacheObjType cacheType)
		{
			return new OglScreenSpacePointGCM(baseColor, cacheType);
		}

		/// <summary>
		/// given a mesh face index, return unique vertex ID
		/// </summary>
		/// <param name="iMeshFace"></param>
		/// <returns></returns>
		public int GetVertexIDofMeshFace(int iMeshFace)
		{
			return Mapper.GetCorrespondingUniqueID(iMeshFace);
		}

		/// <summary>
		/// compute valences of all vertices in poly brep
		/// </summary>
		/// <param name="polyBrep"></param>
		protected void ComputeValences(IwPolyBrep polyBrep)
		{
			// Valences are computed once and kept; the dictionary is never cleared here, so a
			// later poly brep reuses the first result.
			if (m_vertexValences != null)
				return;

			IwTArray<IwPolyVertex> vertices = new IwTArray<IwPolyVertex>();
			polyBrep.GetPolyVertices(vertices);
			m_vertexValences = new Dictionary<IwPolyVertex, int>(vertices.Size);

			foreach (IwPolyVertex iPV in vertices)
			{
				m_vertexValences[iPV] = iPV.ComputeValence();
			}
		}

		/// <summary>
		/// get all mesh faces within a given poly vertex
		/// </summary>
		/// <param name="iControlVertexID"></param>
		/// <param name="meshFaces"></param>
		public void GetMeshFacesOfPolyVertex(int iControlVertexID, IwTArray<int> meshFaces)
		{
			// The output array is emptied first, so callers may reuse it.
			meshFaces.ReSet();
			IEnumerable<int> iEnum = Mapper.GetCorrespondingMeshIDs(iControlVertexID);

			foreach (int iID in iEnum)
			{
				meshFaces.Add(iID);
			}
		}

		/// <summary>
		/// build the screen-space tree
		/// </summary>
		/// <param name="graphObj"></param>
		public override void BuildTree(GraphicObject graphObj = null)
		{
			// Any previous tree is disposed before replacing it, so rebuilding never leaks the old
			// native tree.
			if (CacheTree != null)
			{
				CacheTree.Dispose();
				CacheTree = null;
			}

			CacheTree = new SolverCacheBase();

			// An empty point list leaves an empty cache with no spatial tree.
			if (Points.Size == 0)
				return;

			IwExtent3d bounds;
			bounds = default(IwExtent3d);
			int[] attributes = GetAttributes();
			IwTArray<CacheVertexPrimitive> primitives = new IwTArray<CacheVertexPrimitive>();
			int i;

			//create the Cache-Points for this graphics cache			
			for (i = 0; i < Points.Size; i++)
			{
				// Points from FirstMirrorId on are mirrored copies and are not pickable; only the
				// original points go into the tree.
				if (i < FirstMirrorId)
				{
					CacheVertexPrimitive vertexPrimitive;
					{
						vertexPrimitive = new CacheVertexPrimitive(CacheTree, Points[i].GetVector3d(), i);
						bounds.AddPoint3d(vertexPrimitive.Point);
						primitives.Add(vertexPrimitive);
					}
				}
			}

			CacheTree.attributes = attributes;

			double pickTolerance = ComputePickTolerance(bounds.Center());

			// Root bounds are padded by ten pick tolerances plus 5% of the diagonal, so every
			// per-point box expanded by one tolerance fits inside.
			bounds.ExpandAbsolute(pickTolerance * 10 + bounds.GetSize().Length() * 0.05);
			CacheTree.tree = new IwTree<IwAObject>(bounds);
			for (i = 0; i < primitives.GetSize(); i++)
			{
				IwExtent3d bbox;
				bbox = default(IwExtent3d);
				primitives[i].CalculateBoundingBox(out bbox);
				bbox.ExpandAbsolute(pickTolerance);
				CacheTree.tree.AddToSpatialTree(bbox, primitives[i]);
			}

			// Clears the pending rebuild request now that the tree matches Points.
			m_forceTreeRebuild = false;
		}
	}
}
