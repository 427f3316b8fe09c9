/*
 * Turns face graphics caches into one or more shaded triangle meshes, plus, when GenerateWireMesh
 * is set, matching screen-space edge meshes. GenerateOpenGLMeshFromFGC takes the caches as a list,
 * while CompletedPolygonOutput walks the original brep's faces and looks each cache up by face ID.
 * Both entry points make two passes. The first pass sizes the shared buffers and finds the last
 * visible cache. The second appends indices, wire segments and vertices, and flushes a mesh into
 * meshes and wireMeshes when the index buffer passes 2,000,000 entries or the last visible cache
 * is reached. If no cache is visible, no mesh is produced.
 */
using System;
using System.Collections.Generic;
using TeltaZo.IwGeometry;
using TeltaZo.OpenGLInterface;
using TeltaZo.SubdivisionLibrary;

namespace TeltaZo.Platform
{
	internal class IwMultiMeshOpenGLPolygonOutput : IwShadedOpenGLPolygonOutput
	{
		#region Data Members

		/// <summary>
		/// Chord height and angle tolerance are used only when CompletedPolygonOutput tessellates
		/// the brep's wire edges.
		/// </summary>
		private double wireChordHeight;
		private double wireAngleTol;

		/// <summary>
		/// When false, buffers are never split by size, and a single mesh is flushed at the last
		/// visible cache.
		/// </summary>
		public bool useMultipleMeshes = true;
		/// <summary>
		/// Output lists, appended on every flush; a shaded mesh and its edge mesh are added in the
		/// same flush.
		/// </summary>
		public IwTArray<OglShadedGraphicsCacheMesh> meshes = new IwTArray<OglShadedGraphicsCacheMesh>();
		public IwTArray<OglScreenSpaceEdgeGCM> wireMeshes = new IwTArray<OglScreenSpaceEdgeGCM>();
		#endregion

		public IwMultiMeshOpenGLPolygonOutput( IwFaceGraphicsCacheContainer cacheOwner, IwBrep origBrep, double chordHeight, double angleTolDeg)
			: base(cacheOwner, origBrep)
		{
			wireChordHeight = chordHeight;
			wireAngleTol    = angleTolDeg;
		}

		public void GenerateOpenGLMeshFromFGC(IwTArray<IwFaceGraphicsCacheAttribute> fgcArray)
		{
			int meshCount    = 0;

			int nFaces       = 0;
			int nVertices    = 0;
			int nWireSegs    = 0;
			int wireSegCount = 0;

            ThreadShadedMeshData data = new ThreadShadedMeshData();
			int vertIdxOffset = 0;

            MeshMapper mapper = null;
            int wireVertexCount = 0;
            int maxMeshId = 0;
			IwFaceGraphicsCacheAttribute lastFgc = null;

			// The first pass sizes buffers and records the last visible cache: index, vertex and
			// normal counts over all visible caches, plus two wire points per visible edge entry.
			// These are capacities, and the dedup and length filter usually accept fewer segments.
			foreach( IwFaceGraphicsCacheAttribute fgc in fgcArray)
			{
				if (fgc == null || fgc.m_bHidden) continue;
				// Because hidden and null caches are skipped, lastFgc ends as the last visible
				// cache, which is the trigger for the final flush.
				lastFgc = fgc;
				wireVertexCount += fgc.m_vertexIndices.Size;
                maxMeshId       += fgc.m_3DPoints.Size;
				nWireSegs   += fgc.m_vertexCounts.Size;
				// Generate wire segments
				if (GenerateWireMesh)
				{
					int edgeCount = fgc.m_edgeVisibility.Size;
					for (int e = 0; e < edgeCount; e++)
					{
						if (fgc.m_edgeVisibility[e])
						{
							wireSegCount += 2;
						}
					}
				}
			}
			data.indexBuffer.SetDataSize(wireVertexCount);
			data.vertexBuffer.SetDataSize(maxMeshId);
			data.normalBuffer.SetDataSize(maxMeshId);

			if (GenerateWireMesh)
			{
				data.wireframePoints.SetDataSize(wireSegCount);
				data.edgeIds.SetDataSize(wireSegCount/2);
			}

			// Holds edge IDs that already produced wire segments in earlier caches, so a shared
			// edge is drawn only from the first cache that reaches it.
			HashSet<int> segmentStartArray = new HashSet<int>();
			HashSet<int> segmentStart;
            foreach (var fgc in fgcArray)
            {
				// IDs found in this cache are collected separately and merged only after the cache
				// is finished. Several triangles of the same cache can therefore all add segments
				// for one edge, while later caches skip it.
				segmentStart = new HashSet<int>();
				if (fgc == null || fgc.m_bHidden)
                {
                    continue;
                }

                int currFaceCount = fgc.m_vertexCounts.Size;
                nVertices += fgc.m_3DPoints.Size;
                nFaces    += currFaceCount;

                if (mapper == null)
                {
                    mapper = new MeshMapper();
                    // The mapper is sized from the total face count over all visible caches, not
                    // just those going into this mesh.
                    mapper.SetMaxMeshId(nWireSegs);
                }
                for (int i = 0; i < currFaceCount; i++)
                {
                    // Every face entry of this cache maps its slot, offset by the entries already
                    // placed in the current mesh, back to the cache's face ID.
                    mapper.SetMapping(fgc.m_faceId, vertIdxOffset + i);
                }
                vertIdxOffset += currFaceCount; // update mapping offset

				// Add Faces
				data.OffsetIndices();
                int vertexCount = fgc.m_vertexIndices.Size;
                int[]           edgeIds = fgc.m_edgeIds.GetDataArray();
                bool[]          edgeVisibilities = fgc.m_edgeVisibility.GetDataArray();
                int[]           vertexIndices = fgc.m_vertexIndices.GetDataArray();
                IwVector3d[]    points = fgc.m_3DPoints.GetDataArray();
                int             pointCount = fgc.m_3DPoints.Size;
                IwVector3d[]    normals = fgc.m_surfaceNormals.GetDataArray();

				// Vertex indices are read as consecutive triangles of three, and position i is the
				// start of the edge to the next corner.
				for (int i = 0; i < vertexCount; i++)
				{
					data.AddIndex( vertexIndices[i] );
					// Wire
					if (GenerateWireMesh &&
                        edgeVisibilities[i] &&
						edgeIds[i] != 0)
					{
						int edgeId = edgeIds[i];
						if ( edgeId == 0 || !segmentStartArray.Contains(edgeId))
						{
							segmentStart.Add(edgeId);
							int start = vertexIndices[i];
							// The third corner wraps to the first: for i = 2, (2+1)%3 is 0, so the
							// end is vertexIndices[0]; for i = 0 it is vertexIndices[1].
							int end   = ((i+1)%3) == 0 ? vertexIndices[i-2] : vertexIndices[i + 1];
							IwVector3f v0 = (IwVector3f)points[start];
                            IwVector3f v1 = (IwVector3f)points[end];
							// The minimum length grows with the coordinate size: for a start point
							// whose largest coordinate is 100, segments must exceed 101 times
							// EffectiveZeroSquareRoot, which drops near-degenerate edges.
							double length = IwMath.EffectiveZeroSquareRoot * (1+v0.GetMaxDimension());
							if (v0.DistanceBetween(v1) > length)
							{
								data.wireframePoints.Add(v0);
								data.wireframePoints.Add(v1);
								data.edgeIds.Add( edgeId );
							}
						}
					}

                }
				foreach (int item in segmentStart)
				{
					segmentStartArray.Add(item);	
				}
                // Add Vertices
                for (int i = 0; i < pointCount; i++)
                {
					IwVector3f normal = (IwVector3f)normals[i];
					data.AddVertex((IwVector3f)points[i], normal);
                }

                // A flush happens at the end of a cache, so a single cache is never split across
                // meshes, and one mesh can exceed 2,000,000 indices by up to one cache.
                if ( (useMultipleMeshes && data.indexBuffer.Size > 2000000) ||
					fgc == lastFgc)
                {
					IndexedOpenGLMesh  iMesh = new IndexedOpenGLMesh(false);
					iMesh.AddTriangles(data.vertexBuffer, data.normalBuffer);
					iMesh.SetIndexSize((int)PrimitiveType.Triangles, (int)FaceSubMaterialType.Standard);
					iMesh.AddIndices((int)PrimitiveType.Triangles, (int)FaceSubMaterialType.Standard, data.indexBuffer);

					OglShadedGraphicsCacheMesh mesh = new OglShadedGraphicsCacheMesh(iMesh, (IwColor)System.Windows.Media.Colors.Beige, GraphicsCacheObjType.Faces, true);
                    mesh.Mapper = mapper;

                    // Resetting the offset and mapper makes the next cache start a new mapping
                    // from slot 0.
                    vertIdxOffset = 0;
                    mapper = null;

					meshes.Add(mesh);
					if (GenerateWireMesh)
					{
						OglScreenSpaceEdgeGCM gcmEdge = new OglScreenSpaceEdgeGCM((IwColor)System.Windows.Media.Colors.Black, GraphicsCacheObjType.Edges, false);
						gcmEdge.Points.Append(data.wireframePoints);
                        int acceptedWires = data.wireframePoints.Size;
                        gcmEdge.Mapper.SetMaxMeshId(acceptedWires);
                        int[] eIdArr = data.edgeIds.GetDataArray();
                        // Every accepted segment adds two points and one edge ID, so point pair i
                        // maps edge ID i/2 to segment slot i/2.
                        for (int i = 0; i < acceptedWires; i+=2)
                        {
                            gcmEdge.Mapper.SetMapping(eIdArr[i / 2], (i/2));
                        }
                        gcmEdge.GenerateMesh(null);
						wireMeshes.Add(gcmEdge);
					}
					// The buffers are emptied, and mapper and offset were reset above, so the next
					// mesh starts from empty.
					data.indexBuffer.ReSet();
					data.vertexBuffer.ReSet();
					data.normalBuffer.ReSet();
					data.wireframePoints.ReSet();
					data.edgeIds.ReSet();
                    meshCount++;
                }
            }

			data.wireframePoints.SetDataSize( data.wireframePoints.Size);
			data.edgeIds.SetDataSize( data.edgeIds.Size );
			data.Dispose();

			System.Console.WriteLine("Mesh #Vertices = {0},  #Faces = {1}", nVertices, nFaces);

		}

		public override void CompletedPolygonOutput()
		{
            int meshCount = 0;

            int nFaces = 0;
            int nVertices = 0;
            int nWireSegs = 0;
            int wireSegCount = 0;

			ThreadShadedMeshData data = new ThreadShadedMeshData();
            int vertIdxOffset = 0;
            MeshMapper mapper = null;

            IwTArray<IwFace> faces = new IwTArray<IwFace>();
			OriginalBrep.GetFaces(faces);

            int wireVertexCount = 0;
            int maxMeshId = 0;

			IwFace lastFace = null;
			foreach(IwFace face in faces)
            {
                // Caches are found by face ID, so a face with no cache, or a hidden cache, adds
                // nothing to the counts or to the meshes.
                IwFaceGraphicsCacheAttribute fgc = this.CacheContainer.GetCacheFromFaceID(face.UniqueId);
                if (fgc == null || fgc.m_bHidden) continue;
                lastFace = face;
                wireVertexCount += fgc.m_vertexIndices.Size;
                maxMeshId       += fgc.m_3DPoints.Size;
                nWireSegs += fgc.m_vertexCounts.Size;
                // Generate wire segments
                if (GenerateWireMesh)
                {
                    int edgeCount = fgc.m_edgeVisibility.Size;
                    bool[] edgeVisA = fgc.m_edgeVisibility.GetDataArray();
                    for (int e = 0; e < edgeCount; e++)
                    {
                        if (edgeVisA[e])
                        {
                            wireSegCount += 2;
                        }
                    }
                }
            }
			data.indexBuffer.SetDataSize(wireVertexCount);
			data.vertexBuffer.SetDataSize(maxMeshId);
			data.normalBuffer.SetDataSize(maxMeshId);
			if (GenerateWireMesh)
			{
				data.wireframePoints.SetDataSize(wireSegCount);
				data.edgeIds.SetDataSize(wireSegCount/2);
			}
			// Brep wire edges are tessellated before any face is processed, so their segments come
			// first in the edge buffer and go into the first edge mesh flushed.
			IwTArray<IwEdge> edges = new IwTArray<IwEdge>();
            {
                IwTArray<IwVector3d> eTess = new IwTArray<IwVector3d>();
                originalBrepWireEdges(edges);


				// Generate edge points
				foreach (var edge in edges)
                {
                    // Each consecutive pair of tessellated points becomes one segment, with the
                    // same size-relative minimum length as the face edges.
                    edge.GetCurve().Tessellate(edge.GetInterval(), wireChordHeight, wireAngleTol, 2, null, eTess);
                    for (int i = 1; i < eTess.Size; i++)
                    {
                        IwVector3d v0 = eTess[i - 1];
                        IwVector3d v1 = eTess[i];
                        double length = IwMath.EffectiveZeroSquareRoot * ( 1+ v0.GetMaxDimension() );
                        if (v0.DistanceBetween(v1) > length)
                        {
                            data.wireframePoints.Add(new IwVector3f(v0));
                            data.wireframePoints.Add(new IwVector3f(v1));
							data.edgeIds.Add( edge.UniqueId );
                        }
                    }
                }
            }
			HashSet<int> segmentStartArray = new HashSet<int>();

            foreach (var face in faces)
            {
				HashSet<int> faceSegmentArray = new HashSet<int>();
                IwFaceGraphicsCacheAttribute fgc = this.CacheContainer.GetCacheFromFaceID(face.UniqueId);
                if (fgc == null || fgc.m_bHidden)
                    continue;

                int currFaceCount = fgc.m_vertexCounts.Size;
                nVertices += fgc.m_3DPoints.Size;
                nFaces    += currFaceCount;

                if (mapper == null)
                {
                    mapper = new MeshMapper();
                    // Unlike the list-based method, the maximum mesh ID here is one less than the
                    // total face count.
                    mapper.SetMaxMeshId(nWireSegs - 1);
                }
                for (int i = 0; i < currFaceCount; i++)
                {
                    // Slots map to the brep face's UniqueId rather than an ID stored in the cache.
                    mapper.SetMapping(face.UniqueId, vertIdxOffset + i);
                }
                vertIdxOffset += currFaceCount; // update mapping offset

                // Add Faces
                data.OffsetIndices();
                int vertexCount = fgc.m_vertexIndices.Size;
                int[]           edgeIds = fgc.m_edgeIds.GetDataArray();
                bool[]          edgeVisibilities = fgc.m_edgeVisibility.GetDataArray();
                int[]           vertexIndices = fgc.m_vertexIndices.GetDataArray();
                IwVector3d[]    points = fgc.m_3DPoints.GetDataArray();
                int             pointCount = fgc.m_3DPoints.Size;
                IwVector3d[]    normals = fgc.m_surfaceNormals.GetDataArray();
                IwVector2d[]    uvPoints = fgc.m_UVPoints.GetDataArray();

				for (int i = 0; i < vertexCount; i++)
				{
					data.AddIndex( fgc.m_vertexIndices[i] );
					// Wire
					if (GenerateWireMesh && 
						 edgeVisibilities[i] && 
						edgeIds[i] != 0 )
					{
						int edgeId = edgeIds[i];
						// Unlike the list-based method, there is no separate zero check here,
						// because the enclosing condition already requires a non-zero edge ID.
						if (!segmentStartArray.Contains(edgeId))
						{
							faceSegmentArray.Add(edgeId);

							// Create a line segment straight from edge
							int start = fgc.m_vertexIndices[i];
                            int end = ((i + 1) % 3) == 0 ? fgc.m_vertexIndices[i - 2] : fgc.m_vertexIndices[i + 1];
                            IwVector3f v0 = (IwVector3f)points[start];
                            IwVector3f v1 = (IwVector3f)points[end];
                            double length = IwMath.EffectiveZeroSquareRoot * (1 + v0.GetMaxDimension());
                            if (v0.DistanceBetween(v1) > length)
							{

								data.wireframePoints.Add(v0);
								data.wireframePoints.Add(v1);
								data.edgeIds.Add( edgeId );
							}
						}

					}
				}
				foreach (int item in faceSegmentArray)
				{
					segmentStartArray.Add(item);	
				}

                // Add Vertices
                for (int i = 0; i < pointCount; i++)
                {
					IwVector3f normal = (IwVector3f)normals[i];
					data.AddVertex((IwVector3f)points[i], normal);
                }

                if ((useMultipleMeshes && data.indexBuffer.Size > 2000000) ||
                    face == lastFace)
                {
					IndexedOpenGLMesh iMesh = new IndexedOpenGLMesh(false);
					iMesh.AddTriangles(data.vertexBuffer, data.normalBuffer);
					iMesh.SetIndexSize((int)PrimitiveType.Triangles, (int)FaceSubMaterialType.Standard);
					iMesh.AddIndices((int)PrimitiveType.Triangles, (int)FaceSubMaterialType.Standard, data.indexBuffer);

					OglShadedGraphicsCacheMesh mesh = new OglShadedGraphicsCacheMesh(iMesh, (IwColor)System.Windows.Media.Colors.Beige, GraphicsCacheObjType.Faces, true);
                    mesh.Mapper = mapper;

                    vertIdxOffset = 0;
                    mapper = null;

                    meshes.Add(mesh);

					if (GenerateWireMesh)
					{
						OglScreenSpaceEdgeGCM gcmEdge = new OglScreenSpaceEdgeGCM((IwColor)System.Windows.Media.Colors.Black, GraphicsCacheObjType.Edges, false);
						gcmEdge.Points.Append(data.wireframePoints);
                        int acceptedWires   = data.wireframePoints.Size;    
                        int[] eIdArr = data.edgeIds.GetDataArray();
                        // Sized as the last segment index: 6 accepted points make three segments,
                        // giving (6-1)/2 = 2.
                        gcmEdge.Mapper.SetMaxMeshId( (acceptedWires-1)/2);
                        for (int i = 0; i < acceptedWires; i+=2)
                        {
                            gcmEdge.Mapper.SetMapping(eIdArr[i / 2], i/2);
                        }
                        gcmEdge.GenerateMesh(null );	
						wireMeshes.Add(gcmEdge);
					}
					data.indexBuffer.ReSet();
					data.vertexBuffer.ReSet();
					data.normalBuffer.ReSet();
					data.wireframePoints.ReSet();
					data.edgeIds.ReSet();
                    meshCount++;
                }

            }
			data.wireframePoints.SetDataSize( data.wireframePoints.Size);
			data.edgeIds.SetDataSize( data.edgeIds.Size );
			data.Dispose();
        }

    }




}
