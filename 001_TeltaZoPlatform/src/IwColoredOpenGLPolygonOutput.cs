/*
 * Gathers wireframe output from polygon tessellation into one buffer set per calling thread, then
 * merges them into one colored OpenGL mesh when output completes. Each line segment is stored as a
 * degenerate triangle so lines can share a triangle index buffer. The merged result is left in
 * CurrentMesh.
 */
using System.Collections.Generic;
using System.Threading;
using TeltaZo.IwGeometry;
using TeltaZo.OpenGLInterface;
using TeltaZo.SubdivisionLibrary;

namespace TeltaZo.Platform
{
	internal class IwColoredOpenGLPolygonOutput : IwPolygonOutputCallback
	{
		public IndexedOpenGLMesh CurrentMesh;
		/// <summary>
		/// Each thread gets its own buffers, so threads append without touching each other's data;
		/// only the lookup and insertion in this map are locked.
		/// </summary>
		Dictionary<Thread, ThreadColoredMeshData> meshDataThreadMap = new Dictionary<Thread, ThreadColoredMeshData>(32);
		public ThreadColoredMeshData GetOrCreateMyThreadMeshData()
		{
			ThreadColoredMeshData meshData = null;
			lock (((System.Collections.ICollection)meshDataThreadMap).SyncRoot)
			{
				if (!meshDataThreadMap.ContainsKey(Thread.CurrentThread))
				{
					meshData = new ThreadColoredMeshData();
					meshDataThreadMap.Add(Thread.CurrentThread, meshData);
				}
				else
				{
					meshData = meshDataThreadMap[Thread.CurrentThread];
				}
			}
			return meshData;
		}
        public static IndexedOpenGLMesh GenerateOpenGLMesh(IwTArray<int> indices, IwTArray<IwVector3f> points)
        {
            // No points gives null rather than an empty mesh.
            if (points.Size == 0) return null;

			IndexedOpenGLMesh iMesh = new IndexedOpenGLMesh(false);
            iMesh.AddTriangles(points);
			iMesh.SetIndexSize((int)PrimitiveType.Triangles, (int)FaceSubMaterialType.Standard);
            iMesh.AddIndices((int)PrimitiveType.Triangles, (int)FaceSubMaterialType.Standard, indices);

            return iMesh;
        }


		public override void OutputFaceWireframe(IwFace pFace, IwTArray<int> vertexIndices, IwTArray<IwVector3d> cr3DPoints)
		{
			int IndexCount = vertexIndices.GetSize();
			// An odd trailing index is dropped by the integer division.
			int LineCount = IndexCount / 2;

			ThreadColoredMeshData meshData = GetOrCreateMyThreadMeshData();
			meshData.OffsetIndices();

			for (int i = 0; i < LineCount; i++)
			{
				int startIndex = vertexIndices[i * 2];
				int endIndex = vertexIndices[i * 2 + 1];
				// Each pair becomes the triangle (start, end, start), so indices [0,1,1,2] give
				// 0,1,0 then 1,2,1.
				meshData.AddIndex(startIndex);
				meshData.AddIndex(endIndex);
				meshData.AddIndex(startIndex);
			}

			for (int i = 0; i < cr3DPoints.Size; i++)
			{
				meshData.AddVertex((IwVector3f)cr3DPoints[i], System.Drawing.Color.Red);
			}
		}
		public override void CompletedPolygonOutput()
		{
			IwTArray<IwVector3f> points = new IwTArray<IwVector3f>();
			IwTArray<IwVector3f>  colors = new IwTArray<IwVector3f>();

			IwTArray<int> indexArray = new IwTArray<int>();
			int IndexOffset = 0;
			// Each thread's indices are shifted by the vertex count of the threads merged before
			// it: if the first thread holds 10 vertices, the second thread's index 3 becomes 13.
			foreach (var myThreadMeshData in meshDataThreadMap.Values)
			{
				IwTArray<int> idxArr = myThreadMeshData.indexBuffer;
				foreach (var idx in idxArr)
				{
					indexArray.Add(idx + IndexOffset);
				}

				points.Append(myThreadMeshData.vertexBuffer);
				colors.Append(myThreadMeshData.colorBuffer);
				IndexOffset += myThreadMeshData.vertexBuffer.GetSize();
			}

			var iMesh = new IndexedOpenGLMesh(false);
            iMesh.AddColoredTriangles(points, colors);
			iMesh.SetIndexSize((int)PrimitiveType.Triangles, (int)FaceSubMaterialType.Standard);
			iMesh.AddIndices((int)PrimitiveType.Triangles, (int)FaceSubMaterialType.Standard, indexArray);
			CurrentMesh = iMesh;
		}
	}
}
