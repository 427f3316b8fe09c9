/*
 * Collects lines, polylines, points and triangle fans as Direct3D 9 draw records over one shared
 * vertex list. When drawn, it uploads that list into a vertex buffer, and it hit-tests the list
 * against a screen position. Each Add method first appends a DXPrimitive whose startVertex is the
 * current vertex count, then appends its vertices, so every record indexes a contiguous run of the
 * shared list. Adding any vertex discards the cached vertex buffer, and the next draw rebuilds it
 * from the whole list. Pick projects all vertices to the viewport and reports each point or
 * line-strip segment within the pick tolerance to Global as a SelectionHit.
 */
using System.Windows.Media;
using SlimDX.Direct3D9;
using TeltaZo.IwGeometry;

namespace TeltaZo.Platform
{
    public class DxGraphicCachePrimitiveList : AbsGraphicsCachePrimitiveList
    {
        /// <summary>
        /// GPU copy of the vertex list, built on demand by Draw and DrawIndexed; null means it must
        /// be rebuilt before the next draw.
        /// </summary>
        VertexBuffer vertexBuffer;
        readonly VertexFormat vertexFormat = CustomVertex.PositionColored.Format;

        /// <summary>
        /// Shared vertex list for all primitives; a DXPrimitive refers to it by a start index and a
        /// count and holds no vertices of its own.
        /// </summary>
        public IwTArray<CustomVertex.PositionColored> vertices = new IwTArray<CustomVertex.PositionColored>(128);
        /// <summary>
        /// Draw records in the order they were added; a record's position here is the primitive
        /// index used by PickablePrimitives and by SelectionHit.
        /// </summary>
        public IwTArray<DXPrimitive> primitives = new IwTArray<DXPrimitive>();
        public DxGraphicCachePrimitiveList()
        {
        }

        /// <summary>
        /// Releases the vertex buffer and both lists, then lets the base class release the
        /// per-primitive flag arrays; the disposed flag makes a second call do nothing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    if (vertexBuffer != null)
                        vertexBuffer.Dispose();
                    vertexBuffer = null;

                    if (vertices != null)
                        vertices.Dispose();
                    vertices = null;

                    if (primitives != null)
                        primitives.Dispose();
                    primitives = null;

                    base.Dispose(disposing);
                }
                // Note that this is not thread safe.
                // Another thread could start disposing the object
                // after the managed resources are disposed,
                // but before the disposed flag is set to true.
                // If thread safety is necessary, it must be
                // implemented by the client.
            }
            disposed = true;
        }

        /// <summary>
        /// Drops the cached buffer before appending, because a buffer built from the old list would
        /// be one vertex short.
        /// </summary>
        public void AddVertex(CustomVertex.PositionColored vertex)
        {
            ClearVertexBuffer();

            vertices.Add(vertex);
        }


		/// <summary>
		/// Records the primitive before adding vertices, so startVertex equals the index the first
		/// new vertex will take; with 10 vertices already present, the line uses vertices 10 and
		/// 11. The colour is always black here.
		/// </summary>
		public override void AddLine(IwVector3d start, IwVector3d end)
		{
			System.Drawing.Color color = System.Drawing.Color.Black;

			// DXPrimitive is declared without new, so every field is assigned before the value is
			// copied into AddPrimitive.
			DXPrimitive primitive;
			primitive.color = color.ToWPFColor();
			primitive.startVertex = VertexCount;
			primitive.primitiveCount = 1;
			primitive.primitiveType = PrimitiveType.LineStrip;
			primitive.isTemporary = false;
			primitive.isScreenSpace = false;

			AddPrimitive(primitive);

			CustomVertex.PositionColored vertex = new CustomVertex.PositionColored();


			vertex.Position = start.GetSlimDXVector3();
			vertex.Color = color.ToArgb();
			AddVertex(vertex);

			vertex.Position = end.GetSlimDXVector3();
			vertex.Color = color.ToArgb();
			AddVertex(vertex);
		}


		/// <summary>
		/// A line strip of n points has n-1 segments, so 4 points give primitiveCount 3 over
		/// vertices startVertex to startVertex+3.
		/// </summary>
		public override void AddPolyLine(IwTArray<IwVector3d> polyLine)
		{
			System.Drawing.Color color = System.Drawing.Color.Black;

			DXPrimitive primitive;
			primitive.color = color.ToWPFColor();
			primitive.startVertex = VertexCount;
			primitive.primitiveCount = polyLine.GetSize() - 1;
			primitive.primitiveType = PrimitiveType.LineStrip;
			primitive.isTemporary = false;
			primitive.isScreenSpace = false;

			AddPrimitive(primitive);

			CustomVertex.PositionColored vertex = new CustomVertex.PositionColored();

			foreach(IwVector3d pt in polyLine)
			{
				vertex.Position = pt.GetSlimDXVector3();
				vertex.Color = color.ToArgb();
				AddVertex(vertex);
			}
		}


		/// <summary>
		/// A single point list entry: one primitive backed by one vertex.
		/// </summary>
		public override void AddPoint(IwVector3d point)
		{
			System.Drawing.Color color = System.Drawing.Color.Black;

			DXPrimitive primitive;
			primitive.color = color.ToWPFColor();
			primitive.startVertex = VertexCount;
			primitive.primitiveCount = 1;
			primitive.primitiveType = PrimitiveType.PointList;
			primitive.isTemporary = false;
			primitive.isScreenSpace = false;

			AddPrimitive(primitive);

			CustomVertex.PositionColored vertex = new CustomVertex.PositionColored(point.GetSlimDXVector3(), color.ToArgb());
			AddVertex(vertex);
		}


		/// <summary>
		/// For a point list the primitive count equals the number of points, so 5 points give
		/// primitiveCount 5.
		/// </summary>
		public override void AddPoints(IwTArray<IwVector3d> points)
		{
			System.Drawing.Color color = System.Drawing.Color.Black;

			DXPrimitive primitive;
			primitive.color = color.ToWPFColor();
			primitive.startVertex = VertexCount;
			primitive.primitiveCount = points.GetSize();
			primitive.primitiveType = PrimitiveType.PointList;
			primitive.isTemporary = false;
			primitive.isScreenSpace = false;

			AddPrimitive(primitive);

			CustomVertex.PositionColored vertex = new CustomVertex.PositionColored();

			foreach (IwVector3d pt in points)
			{
				vertex.Position = pt.GetSlimDXVector3();
				vertex.Color = color.ToArgb();
				AddVertex(vertex);
			}
		}


		/// <summary>
		/// A fan of n points makes n-2 triangles that share the first point, so 5 points give 3
		/// triangles. Pick has no case for fans, so fans are drawn but never hit.
		/// </summary>
		public void AddTriangleFan(IwTArray<IwVector3d> polyFan)
		{
			System.Drawing.Color color = System.Drawing.Color.Black;

			DXPrimitive primitive;
			primitive.color = color.ToWPFColor();
			primitive.startVertex = VertexCount;
			primitive.primitiveCount = polyFan.GetSize() - 2;
			primitive.primitiveType = PrimitiveType.TriangleFan;
			primitive.isTemporary = false;
			primitive.isScreenSpace = false;

			AddPrimitive(primitive);

			CustomVertex.PositionColored vertex = new CustomVertex.PositionColored();

			foreach (IwVector3d pt in polyFan)
			{
				vertex.Position = pt.GetSlimDXVector3();
				vertex.Color = color.ToArgb();
				AddVertex(vertex);
			}
		}


        /// <summary>
        /// Appends only the record; the caller must then add the matching vertices starting at the
        /// startVertex it names.
        /// </summary>
        public void AddPrimitive(DXPrimitive dxPrimitive)
        {
            primitives.Add(dxPrimitive);
        }

        public int VertexCount
        {
            get { return vertices.Size; }
        }

        /// <summary>
        /// Empties both lists and drops the buffer, so the next draw finds no geometry and issues
        /// no draw calls.
        /// </summary>
        public void Clear()
		{
			vertices.ReSet();
			primitives.ReSet();
			ClearVertexBuffer();
		}


        public void ClearVertexBuffer()
        {
            if (vertexBuffer != null)
            {
                vertexBuffer.Dispose();
                vertexBuffer = null;
            }
        }


		/// <summary>
		/// Both of these overloads draw into Global.ActiveViewport through Draw(Viewport,
		/// GraphicObject).
		/// </summary>
		public override void Draw(GraphicObject graphObj)
		{
			Draw(Global.ActiveViewport, graphObj);
		}


        public override void Draw(IwMatrix transform, GraphicObject graphObject)
        {
            Draw(Global.ActiveViewport, graphObject);
        }


		/// <summary>
		/// Runs the same buffer and highlight steps as Draw(Viewport, GraphicObject). It first
		/// installs the node's world transform globally, and the outer finally restores it even if
		/// a draw call throws.
		/// </summary>
		public void DrawIndexed(Viewport viewport, GraphicObject graphicNode)
		{
			Device device = viewport.Device;

			if (Hidden)
				return;

			Global.SetCurrentWorldTransform(graphicNode.WorldTransformMatrix);

			try
			{
				// specify our vertex format
				device.VertexFormat = vertexFormat;

				int numVertices = vertices.Size;

				// make sure there is geometry to actually draw
				if ((numVertices > 0) && (primitives.GetSize() > 0))
				{
					if (vertexBuffer == null || vertexBuffer.Device != device)
					{
						VertexFormat vFormat = VertexFormat.Position | VertexFormat.Diffuse;
						if (CustomVertex.PositionColored.Format != vFormat)
							IwAssert.Fails();
						// create a vertex buffer
						Pool pool = Pool.Managed;
						if (Global.UseEx)
						{
							pool = Pool.Default;
						}
						VertexBuffer tmpVB = new VertexBuffer(device, numVertices * Platform.CustomVertex.PositionColored.StrideSize, Usage.WriteOnly, Platform.CustomVertex.PositionColored.Format, pool);

						// fill buffer with vertex data
						Platform.CustomVertex.PositionColored[] vertArray = vertices.GetDataArray();
						SlimDX.DataStream stream = tmpVB.Lock(0, 0, LockFlags.None);
						stream.WriteRange(vertArray, 0, numVertices);

						tmpVB.Unlock();

						vertexBuffer = tmpVB;
					}

					// select our vertex list
					device.SetStreamSource(0, vertexBuffer, 0, CustomVertex.PositionColored.StrideSize);

					// draw the list of vertices we added to our vertex buffer
					device.SetRenderState(RenderState.EmissiveMaterialSource, true);

					// Draw the object in highlight color if it is selected or under the mouse cursor
					if (Global.OpenContext.ObjectExec.IsSelected(graphicNode) || Global.ObjectUnderMouse == graphicNode)
					{
						device.SetRenderState(RenderState.ColorVertex, false);
						SlimDX.Direct3D9.Material material = new SlimDX.Direct3D9.Material();

						IwColor highlightColor = Global.PlatformSettings.SubObjHighlightColor;
						if (!Global.OpenContext.ObjectExec.IsSelected(graphicNode))
							highlightColor = Global.PlatformSettings.HoverColor;

						material.Ambient = (SlimDX.Color4)highlightColor.ToSystemDrawing();
						material.Diffuse = (SlimDX.Color4)highlightColor.ToSystemDrawing();
						material.Emissive = (SlimDX.Color4)highlightColor.ToSystemDrawing();
						material.Specular = (SlimDX.Color4)highlightColor.ToSystemDrawing();
						device.Material = material;
					}

					try
					{
						// Iterate through the primitives and draw them
						foreach (DXPrimitive prim in primitives)
						{
							device.DrawPrimitives(prim.primitiveType, prim.startVertex, prim.primitiveCount);
						}
					}
					finally
					{
						if (Global.OpenContext.ObjectExec.IsSelected(graphicNode) || Global.ObjectUnderMouse == graphicNode)
						{
							device.SetRenderState(RenderState.ColorVertex, true);
						}
					}
				}
			}
			finally
			{
				Global.ReSetCurrentWorldTransform();
			}
		}


		/// <summary>
		/// Does nothing when Hidden is set or when there are no vertices or no primitives.
		/// Otherwise it rebuilds the buffer if needed and issues one DrawPrimitives call per
		/// record, in list order.
		/// </summary>
		public override void Draw(Viewport viewport, GraphicObject graphicNode)
		{
			Device device = viewport.Device;

			if (Hidden)
				return;

			// specify our vertex format
			device.VertexFormat = vertexFormat;

			int numVertices = vertices.Size;

			// make sure there is geometry to actually draw
			if ((numVertices > 0) && (primitives.GetSize() > 0))
			{
				// Rebuilds when a vertex change dropped the buffer or when the buffer was created
				// on a different device than this viewport's.
				if (vertexBuffer == null || vertexBuffer.Device != device)
				{
					// Asserts that the vertex struct's format is position plus diffuse colour,
					// which is the format the buffer below is created with.
					VertexFormat vFormat = VertexFormat.Position | VertexFormat.Diffuse;
					if (CustomVertex.PositionColored.Format != vFormat)
						IwAssert.Fails();
					// create a vertex buffer
					Pool pool = Pool.Managed;
					if (Global.UseEx)
					{
						pool = Pool.Default;
					}
					// The size in bytes is the vertex count times the stride; for example, 12
					// vertices at a 16-byte stride take 192 bytes.
					VertexBuffer tmpVB = new VertexBuffer(device, numVertices * Platform.CustomVertex.PositionColored.StrideSize, Usage.WriteOnly, Platform.CustomVertex.PositionColored.Format, pool);

					// fill buffer with vertex data
					Platform.CustomVertex.PositionColored[] vertArray = vertices.GetDataArray();
					// Locking offset 0 with size 0 maps the whole buffer. Only the first
					// numVertices entries of the array are written, and Unlock comes before the
					// buffer is bound as a stream source.
					SlimDX.DataStream stream = tmpVB.Lock(0, 0, LockFlags.None);
					stream.WriteRange(vertArray, 0, numVertices);

					tmpVB.Unlock();

					vertexBuffer = tmpVB;
				}

				// select our vertex list
				device.SetStreamSource(0, vertexBuffer, 0, CustomVertex.PositionColored.StrideSize);

				// draw the list of vertices we added to our vertex buffer
				device.SetRenderState(RenderState.EmissiveMaterialSource, true);

				// Draw the object in highlight color if it is selected or under the mouse cursor
				if (Global.OpenContext.ObjectExec.IsSelected(graphicNode) || Global.ObjectUnderMouse == graphicNode)
				{
					// Turning off per-vertex colour makes the device take colours from the
					// material set below instead of from the black vertex colours.
					device.SetRenderState(RenderState.ColorVertex, false);
					SlimDX.Direct3D9.Material material = new SlimDX.Direct3D9.Material();

					// Selection takes precedence over hover: a selected node gets
					// SubObjHighlightColor, and a node that is only under the mouse gets
					// HoverColor.
					IwColor highlightColor = Global.PlatformSettings.SubObjHighlightColor;
					if (!Global.OpenContext.ObjectExec.IsSelected(graphicNode))
						highlightColor = Global.PlatformSettings.HoverColor;

					material.Ambient = (SlimDX.Color4)highlightColor.ToSystemDrawing();
					material.Diffuse = (SlimDX.Color4)highlightColor.ToSystemDrawing();
					material.Emissive = (SlimDX.Color4)highlightColor.ToSystemDrawing();
					material.Specular = (SlimDX.Color4)highlightColor.ToSystemDrawing();
					device.Material = material;
				}

				try
				{
					// Iterate through the primitives and draw them
					int numPrimitives = primitives.Size;
					DXPrimitive[] prims = primitives.GetDataArray();
					for (int ii = 0; ii < numPrimitives; ii++)
					{
						DXPrimitive prim = prims[ii];
						device.DrawPrimitives(prim.primitiveType, prim.startVertex, prim.primitiveCount);
					}
				}
				finally
				{
					// Restores per-vertex colour using the same test that turned it off, so the
					// device state is reset even if a draw call throws.
					if (Global.OpenContext.ObjectExec.IsSelected(graphicNode) || Global.ObjectUnderMouse == graphicNode)
					{
						device.SetRenderState(RenderState.ColorVertex, true);
					}
				}
			}
		}


		/// <summary>
		/// Returns true if any primitive came within the pixel tolerance. Every such vertex or
		/// segment also adds its own SelectionHit to Global, so one call can add several hits.
		/// </summary>
		public override bool Pick(int screenX, int screenY, int primitiveCacheIndex, GraphicObject hitObject)
		{
			if (NotPickable)
				return false;

			SlimDX.Vector3 point = new SlimDX.Vector3(screenX, screenY, 0);

			double tolerance = hitObject.GetWireframePickDistanceInPixels();
			// Distances are compared squared so no square root is needed: a 5-pixel tolerance
			// becomes 25.
			float toleranceSquared = (float)(tolerance * tolerance);

			// get the view and projection matrices
			IwMatrix projTransform = Global.ActiveViewport.Camera.GetProjectionTransform64();
			IwMatrix viewTransform = Global.ActiveViewport.Camera.GetViewTransform64();
			// The model matrix comes from the global current world transform, so that transform
			// must already hold this object's transform when Pick is called.
			IwMatrix modelMatrix = Global.GetCurrentWorldTransform64();

			modelMatrix = IwNurbsMath.Transpose(modelMatrix);

            // transform all of our points into viewport coordinates so we can easily calculate if we are within the tolerance
            SlimDX.Vector3[] viewportTransformedVertices = new SlimDX.Vector3[vertices.Size];

			SlimDX.Direct3D9.Viewport vp;

			// Projects every vertex once before the tests, so each test below reads pixel
			// coordinates by vertex index.
			for (int ii = 0; ii < vertices.Size; ii++)
			{
				vp = Global.Device.Viewport;
                viewportTransformedVertices[ii] = vertices[ii].Position.GetIwVector3d().Project(vp.Height, vp.Width, modelMatrix, viewTransform, projTransform).GetSlimDXVector3();
			}

			bool hit = false;

			int primitiveIndex = 0;

			// Check if any of the transformed vertices are within our tolerance. If so, we had a hit.
			foreach (DXPrimitive prim in primitives)
			{
				// A missing flag array, or an index past its end, counts as pickable. A false
				// entry skips the primitive but still advances primitiveIndex, because continue
				// bypasses the increment at the bottom and later hits would otherwise carry the
				// wrong index.
				if (PickablePrimitives != null && primitiveIndex < PickablePrimitives.Size && !PickablePrimitives[primitiveIndex])
				{
					++primitiveIndex;
					continue;
				}

				switch (prim.primitiveType)
				{
					case PrimitiveType.PointList:
					{
						// Tests each point of the list on its own. For example, a cursor 3 pixels
						// right of and 4 below a point gives distSquared 25, which is a miss for a
						// 5-pixel tolerance because the test is strict.
						for (int ii = prim.startVertex; ii < (prim.startVertex + prim.primitiveCount); ii++)
						{
							float xDiff = point.X - viewportTransformedVertices[ii].X;
							float yDiff = point.Y - viewportTransformedVertices[ii].Y;

							float distSquared = (xDiff * xDiff) + (yDiff * yDiff);

							if (distSquared < toleranceSquared)
							{
								hit = true;

								IwVector3d pickedPt = vertices[ii].Position.GetIwVector3d();

								IwVector3d rayOrigin;
								IwVector3d rayVec;

								// Create a ray into the world space that passes through the screen point 
								Global.ActiveViewport.CreateWorldSpaceRay64(screenX, screenY, out rayOrigin, out rayVec);

								// The hit is stored as a parameter along the world-space pick ray
								// through the cursor, taken with a unit-length direction, rather
								// than as the picked world point.
								rayVec.Unitize();

								// Calculate preliminary ray parameter at which the shortest distance 
								// from the ray would be incident with the end point
								double rayParam;
								IwGU.LineClosestPoint(rayOrigin, rayVec, pickedPt, out rayParam);

								SelectionHit selectedPoint = new SelectionHit(rayOrigin, rayVec, rayParam, PrimitiveType.PointList, primitiveCacheIndex, primitiveIndex, hitObject);

								Global.AddSelectionHit(selectedPoint);
							}
						}
						break;
					}
					case PrimitiveType.LineStrip:
					{
						// Segments are tested in 2D: depth is zeroed so only the on-screen x and y
						// distance counts.
						IwVector3d prevPt = viewportTransformedVertices[prim.startVertex].GetIwVector3d();
						prevPt.z = 0.0;

						// primitiveCount segments span primitiveCount+1 vertices, hence the
						// inclusive bound; each pass tests the segment from vertex ii-1 to vertex
						// ii.
						for (int ii = prim.startVertex + 1; ii <= (prim.startVertex + prim.primitiveCount); ii++)
						{
							IwVector3d curPt = viewportTransformedVertices[ii].GetIwVector3d();
							curPt.z = 0.0;

							// Segments that project to almost a single point are skipped, but
							// prevPt still advances below.
							if (prevPt.DistanceBetweenSquared(curPt) > IwMath.EffectiveZeroSquared)
							{
								// Calculate the shortest distance between the given selection point and the 
								// 2D line that connects the projected current vertex position and the 
								// projected next vertex position.

								IwGU.SegmentPointDistanceSquared(prevPt, curPt, point.GetIwVector3d(), out double distSquared, out double segParam);

								if (distSquared < toleranceSquared)
								{
									hit = true;

									// The 2D segment parameter is applied to the untransformed
									// vertices; for example, segParam 0.25 gives the point a
									// quarter of the way from vertex ii-1 to vertex ii in model
									// space.
									IwVector3d linePt = (vertices[ii - 1].Position + (float)segParam * (vertices[ii].Position - vertices[ii - 1].Position)).GetIwVector3d();

									IwVector3d rayOrigin;
									IwVector3d rayVec;

									// Create a ray into the world space that passes through the screen point 
									Global.ActiveViewport.CreateWorldSpaceRay64(screenX, screenY, out rayOrigin, out rayVec);

									rayVec.Unitize();

									// Calculate preliminary ray parameter at which the shortest distance 
									// from the ray would be incident with the line point
									IwGU.LineClosestPoint(rayOrigin, rayVec, linePt, out double rayParam);

									SelectionHit selectedLineStrip = new SelectionHit(rayOrigin, rayVec, rayParam, PrimitiveType.LineStrip, primitiveCacheIndex, primitiveIndex, hitObject);
									Global.AddSelectionHit(selectedLineStrip);
								}
							}

							prevPt = curPt;
						}
						break;
					}
				}
				// Primitive types without a case, such as triangle fans, are not tested but still
				// advance the index.
				primitiveIndex++;
			}
			return hit;
		}
	}
}
