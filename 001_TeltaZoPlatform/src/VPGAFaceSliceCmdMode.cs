using System.Windows.Input;

using TeltaZo.IwGeometry;
using TeltaZo.Power;
using TeltaZo.Poly;
using TeltaZo.SubdivisionLibrary;

namespace TeltaZo.Platform
{
	/// <summary>
	/// A simplified version of the FaceSliceCmdMode designed to take advantage of the VPGAPointCollectionCmdMode base class.
	/// </summary>
	public class VPGAFaceSliceCmdMode : VPGAPointCollectionCmdMode
	{
		/// <summary>
		/// This is a pointer to the command to perform at the end of the interactive curve creation process.
		/// </summary>
		protected FacesSliceCmd FacesSliceCommand;

		/// <summary>
		/// The variable that flags if the selected point is outside of the object during the interactive curve creation process.
		/// </summary>
		private bool bOutObject;

		/// <summary>
		/// The variable that flags if the previous selected point is not on the object in the interactive curve creation process.
		/// </summary>
		private bool bPreStatusOnObject = true;

		/// <summary>
		/// A temporary array to clear the selected points.
		/// </summary>
		private IwTArray<IwSelectedPoint> tmpSelPnts = new IwTArray<IwSelectedPoint>();

		/// <summary>
		/// A temporary buffer point to use to store the last selected point while the point has no interaction with the object.
		/// </summary>
		private IwSelectedPoint selTempPoint;

		/// <summary>
		/// A flag that indicates that the first selected point was on a face.
		/// </summary>
		private bool bFirstFaceClick;

		/// <summary>
		/// A temporary edge array to store the edges of the selected face.
		/// </summary>
		private IwTArray<IwPolyEdge> faceEdges = new IwTArray<IwPolyEdge>();

		/// <summary>
		/// Initializes a new instance of the <see cref="TeltaZo.Platform.VPGAFaceSliceCmdMode"/> class.
		/// </summary>
		public VPGAFaceSliceCmdMode()
		{
		}

		/// <summary>
		/// This method go through the SelectedPoints array to find missing points(planar cut). This can happen when 
		/// adjacent faces are cut. If a vertex or edge is detected it goes through the vertex or edges adjacent faces
		/// ,searches for the adjacent face then finds the common edge and then the point of intersection. The point then 
		/// it is inserted within the SelectedPoints array.
		/// </summary>
		/// <param name="viewVector">The unit vector representing the look at the viewport.</param>
		public bool FindPlanarCutAndExtensionsToUpdateSelectionPoints(IwVector3d viewVector)
		{
			// The view vector is unitized so the plane normal built from it scales only with the
			// segment length; a zero-length segment gives a zero normal.
			IwVector3d perpVec = viewVector;
			perpVec.Unitize();
			IwTArray<IwPolyFace> faces1 = new IwTArray<IwPolyFace>();
			IwTArray<IwPolyFace> faces2 = new IwTArray<IwPolyFace>();
			IwTArray<IwPolyFace> facesCommon = new IwTArray<IwPolyFace>();
			IwTArray<IwPolyEdge> edges = new IwTArray<IwPolyEdge>();
			bool bFoundSolution = false;

			//go through the array of SelectedPoints two at a time
			for (int i = 0; i < this.SelectedPoints.GetSize() - 1; i++)
			{
				bFoundSolution = false;
				IwSelectedPoint sP1 = this.SelectedPoints[i];
				IwSelectedPoint sP2 = this.SelectedPoints[i + 1];

				// This guards against the insertion loop running away. If no pass ever finds a
				// shared face, points keep being added and the size would grow without limit.
				if (this.SelectedPoints.GetSize() >= 10000)
				{
					IwAssert.Fails();
				}
				faces1.ReSet();
				faces2.ReSet();
				facesCommon.ReSet();

				IwPolyFace fac1 = sP1.subObjectHit as IwPolyFace;
				if (fac1 != null)
				{
					faces1.Add(fac1);
				}

				IwPolyVertex vert1 = sP1.subObjectHit as IwPolyVertex;
				if (vert1 != null)
				{
					vert1.GetPolyFaces(faces1);
				}

				IwPolyEdge edge1 = sP1.subObjectHit as IwPolyEdge;
				if (edge1 != null)
				{
					faces1.Add(edge1.GetPolyFace());
					if (edge1.Radial != null)
					{
						faces1.Add(edge1.Radial.GetPolyFace());
					}
				}
				// A vertex or edge start with an off-object end leaves nothing to extend toward,
				// so filling stops here and keeps the points found so far.
				if (((vert1 != null) || (edge1 != null)) && sP2.objectHit == null)
				{
					break;
				}

				if (sP2.objectHit != null)
				{
					IwPolyFace fac2 = sP2.subObjectHit as IwPolyFace;
					if (fac2 != null)
					{
						faces2.Add(fac2);
					}

					IwPolyVertex vert2 = sP2.subObjectHit as IwPolyVertex;
					if (vert2 != null)
					{
						vert2.GetPolyFaces(faces2);
					}

					IwPolyEdge edge2 = sP2.subObjectHit as IwPolyEdge;
					if (edge2 != null)
					{
						faces2.Add(edge2.GetPolyFace());
						if (edge2.Radial != null)
						{
							faces2.Add(edge2.Radial.GetPolyFace());
						}
					}

					faces1.FindCommonElements(faces2, facesCommon);

					if (facesCommon.GetSize() > 0)
					{
						// Exactly one shared face means the pair already lies on a single face and
						// needs no extra crossing.
						if (facesCommon.GetSize() == 1)
						{
							continue;
						}
						else if ((edge1 != null || vert1 != null) && (edge2 != null || vert2 != null))
						{
							if (i != this.SelectedPoints.GetSize() - 2)
							{
								continue;
							}
							else
							{
								this.SelectedPoints.RemoveLast();
								continue;
							}
						}
					}
				}
				IwVector3d dirVec = new IwVector3d();
				// For an off-object end point only the ray start is known, so the direction and
				// the plane are taken from the eye rays rather than from surface points.
				if (sP2.objectHit == null)
				{
					dirVec = sP2.rayStart - sP1.rayStart;
				}
				else
				{
					dirVec = sP2.point - sP1.point;
				}
				// This cross product of the stroke direction and the view vector is the normal of
				// the cutting plane. The plane holds the stroke and the view direction, so the cut
				// follows what the user sees as a straight line on screen.
				IwVector3d normalVec = dirVec * perpVec;

				IwVector3d planePoint = new IwVector3d();
				if (sP2.objectHit == null)
				{
					planePoint = sP1.rayStart;
				}
				else
				{
					planePoint = sP1.point;
				}

				IwVector3d bestIntPnt = new IwVector3d();
				IwPolyFace bestFace = null;
				IwPolyEdge bestEdge = null;
				IwPolyVertex bestVertex = null;

				//go through the faces of the first point and search for an edge crossed by the cutting plane
				for (int k = 0; k < faces1.GetSize(); k++)
				{
					IwPolyFace fac = faces1[k];
					fac.GetPolyEdges(edges);
					for (int j = 0; j < edges.GetSize(); j++)
					{
						IwPolyEdge edge = edges[j];
						// Par1 is measured along the unitized edge direction, so it is a distance.
						// A crossing lies on the edge only when it falls between 0 and the edge
						// length. For example, a length-2 edge hit at par1 = 1.5 gives a point
						// three quarters of the way to the end vertex.
						double edgeParLimit = edge.StartPoint.DistanceBetween(edge.EndPoint);
						IwVector3d pnt1 = edge.StartPoint;
						IwVector3d dir1 = edge.EndPoint - edge.StartPoint;
						dir1.Unitize();
						double par1 = 0;
						bool bParallel = false;
						if (IwGU.LinePlaneIntersect(pnt1, dir1, planePoint, normalVec, out par1, out bParallel) &&
							par1 <= edgeParLimit && par1 >= 0)
						{
							IwVector3d intPnt = pnt1 + par1 * dir1;
							// A crossing at the first point itself would insert a duplicate and
							// the walk would never advance, so it is skipped.
							if (intPnt.DistanceBetween(sP1.point) <= IwMath.EffectiveZero)
							{
								continue;
							}

							IwVector3d newVec = intPnt - sP1.point;

							// Only crossings ahead of the first point along the stroke are taken.
							// The crossing behind it belongs to the face already cut.
							if (newVec.Dot(dirVec) >= 0)
							{
								bFoundSolution = true;

								// A crossing within 1e-8 of either end snaps to that vertex. This
								// way the next pass gathers all faces around the vertex instead of
								// two faces of an edge.
								if (par1 <= 1e-8 && par1 >= 0)
								{
									bestVertex = edge.StartVertex;
									bestIntPnt = intPnt;
									bestFace = fac;
									break;
								}
								else if (par1 >= edgeParLimit - 1e-8 && par1 <= edgeParLimit + 1e-8)
								{
									bestVertex = edge.EndVertex;
									bestIntPnt = intPnt;
									bestFace = fac;
									break;
								}
								else
								{
									bestIntPnt = intPnt;
									bestEdge = edge;
									bestFace = fac;
									break;
								}
							}
						}
					}
					if (bFoundSolution)
					{
						break;
					}
				}

				// No forward crossing on any face of the first point means the two clicks are not
				// on adjacent faces, and the cut cannot be filled in.
				if (bFoundSolution == false)
				{
					IwAssert.Message("Need to Select on adjacent faces");
					return false;
				}

				IwVector3d dirIn = new IwVector3d();
				IwVector3d dirOut = new IwVector3d();
				IwAxis2Placement axisPlacement = new IwAxis2Placement();
				// The inserted point has no ray data. This is fine because the next pass only
				// reads its point and subobject when it is the first point of a pair.
				IwSelectedPoint newPointToInsert = new IwSelectedPoint(0, 0, dirIn, dirOut, bestIntPnt, axisPlacement);
				newPointToInsert.objectHit = bestFace.GetPolyBrep();
				if (bestEdge != null)
				{
					newPointToInsert.subObjectHit = bestEdge;
				}
				else if (bestVertex != null)
				{
					newPointToInsert.subObjectHit = bestVertex;
				}

				this.SelectedPoints.InsertAt(i + 1, newPointToInsert);
			}
			return true;
		}

		/// <summary>
		/// Method to send the command to execute. It passes the list of points and can run the command to create planar and linear cuts at the same time.
		/// </summary>
		public override void SendCommand()
		{
			IwTArray<IwPolyFace> facesList = new IwTArray<IwPolyFace>();
			IwTArray<IwVector3d> startPoints = new IwTArray<IwVector3d>();
			IwTArray<IwVector3d> endPoints = new IwTArray<IwVector3d>();
			IwTArray<int> cutArray = new IwTArray<int>();
			IwTArray<IwPolyFace> faces1 = new IwTArray<IwPolyFace>();
			IwTArray<IwPolyFace> faces2 = new IwTArray<IwPolyFace>();
			IwTArray<IwPolyFace> facesCommon = new IwTArray<IwPolyFace>();


			for (int i = 0; i < this.SelectedPoints.GetSize() - 1; i++)
			{
				IwSelectedPoint sP1 = this.SelectedPoints[i];
				IwSelectedPoint sP2 = this.SelectedPoints[i + 1];

				// Segments ending off the object produce no cut.
				if (sP2.objectHit != null)
				{
					faces1.ReSet();
					faces2.ReSet();
					facesCommon.ReSet();

					IwPolyFace fac1 = sP1.subObjectHit as IwPolyFace;
					if (fac1 != null)
					{
						faces1.Add(fac1);
					}

					IwPolyFace fac2 = sP2.subObjectHit as IwPolyFace;
					if (fac2 != null)
					{
						faces2.Add(fac2);
					}

					IwPolyVertex vert1 = sP1.subObjectHit as IwPolyVertex;
					if (vert1 != null)
					{
						vert1.GetPolyFaces(faces1);
					}

					IwPolyVertex vert2 = sP2.subObjectHit as IwPolyVertex;
					if (vert2 != null)
					{
						vert2.GetPolyFaces(faces2);
					}

					IwPolyEdge edge1 = sP1.subObjectHit as IwPolyEdge;
					if (edge1 != null)
					{
						faces1.Add(edge1.GetPolyFace());
						if (edge1.Radial != null)
						{
							faces1.Add(edge1.Radial.GetPolyFace());
						}
					}

					IwPolyEdge edge2 = sP2.subObjectHit as IwPolyEdge;
					if (edge2 != null)
					{
						faces2.Add(edge2.GetPolyFace());
						if (edge2.Radial != null)
						{
							faces2.Add(edge2.Radial.GetPolyFace());
						}
					}

					faces1.FindCommonElements(faces2, facesCommon);

					if (facesCommon.GetSize() > 0)
					{
						// After filling, each pair should share exactly one face. When several are
						// shared, the first is used anyway.
						if (facesCommon.GetSize() != 1)
						{
							IwAssert.Message("Issues");
						}

						IwPolyFace comonFac = facesCommon[0];
						facesList.Add(comonFac);
						startPoints.Add(sP1.point);
						endPoints.Add(sP2.point);
						// Each entry marks its segment as a cut; the lists stay index-aligned with
						// facesList.
						cutArray.Add(1);
					}
					else
					{
						IwAssert.Fails();
					}
				}
			}
			IwTArray<int> containerIDs = this.SubDExec.ControlMesh.CreateIDArray(facesList);
			this.FacesSliceCommand = new FacesSliceCmd(this.SubDExec);
			this.FacesSliceCommand.LoadData(containerIDs, startPoints, endPoints, cutArray, false);
			this.FacesSliceCommand.Send();
		}

		/// <summary>
		/// Method to handle the data when it a existing command is aborted in the middle of an interaction.
		/// </summary>
		public override void Excape()
		{
			// While on the object, escape finishes the cut: the trailing preview point is trimmed,
			// the slice is sent, and the mode stays active for a new cut. Off the object or with
			// nothing picked, escape leaves the mode.
			if (this.SelectedPoints.Size > 0 && !this.bOutObject)
			{
				if (this.SelectedPoints.Size > 1)
				{
					// The entry before last is the live hover point. A face hover is dropped
					// itself, while an edge or vertex hover keeps its position and drops the
					// preview vertex after it.
					if (this.SelectedPoints[this.SelectedPoints.GetSize() - 2].subObjectHit is IwPolyFace)
					{
						this.SelectedPoints.RemoveAt(this.SelectedPoints.GetSize() - 2);
					}
					else if (this.SelectedPoints[this.SelectedPoints.GetSize() - 2].subObjectHit is IwPolyEdge)
					{
						this.SelectedPoints.RemoveLast();
					}
					else if (this.SelectedPoints[this.SelectedPoints.GetSize() - 2].subObjectHit is IwPolyVertex)
					{
						this.SelectedPoints.RemoveLast();
					}

					// The view vector comes from the second point's ray. Point 0 may be a vertex
					// created in MouseMove, which only copies the ray onto the points it builds.
					if (this.SelectedPoints.Size > 1 && this.FindPlanarCutAndExtensionsToUpdateSelectionPoints(this.SelectedPoints[1].rayVector))
					{
						this.SendCommand();
					}
				}
				this.SelectedPoints.ReSet();
				this.FirstPoint = true;
				// The slice changes topology, so every derived cache and GL buffer is invalidated
				// before repainting.
				this.SubDObject.Invalidate((ValidationTypes.VT_FACE_NORMALS | ValidationTypes.VT_FACE_CORNER_NORMALS | ValidationTypes.VT_FACE_CORNERS | ValidationTypes.VT_FACE_CENTERS | ValidationTypes.VT_VERTEX_EDGES | ValidationTypes.VT_EDGE_FLAGS | ValidationTypes.VT_EDGE_CONTROL_POINTS | ValidationTypes.VT_MESH | ValidationTypes.VT_MESH_TRIANGULATION | ValidationTypes.VT_GL_POSITION_ARRAY | ValidationTypes.VT_GL_LINE_INDEX_ARRAY | ValidationTypes.VT_GL_TRIANGLE_INDEX_ARRAY));
				Global.RepaintAllViews();
			}
			else
			{
				this.SubDObject.CommandModeManager.PopCommandMode();
				Global.RepaintAllViews();
			}
		}

		/// <summary>
		/// Method to handle the final step when the command finishes
		/// </summary>
		public void FinishCommand()
		{

		}

		/// <summary>
		/// Algorithm to pick a points on the object. The first mouse click will pick two points in the
		/// SelectedPoints array which will be selected points. Every mouse move will insert a new point while the
		/// points after the inserted point will be used for visualization only. The insertion of points used for
		/// visualization is done in MouseMove.
		/// </summary>
		/// <param name="platformData">The mouse event data.</param>
		public override void MouseDown(object platformData)
		{
			IwMouseData mouseEventInfo = platformData as IwMouseData;
			if (mouseEventInfo.Event.RightButton == MouseButtonState.Pressed)
			{
				Excape();
			}
			else
			{
				if (this.bOutObject)
				{
					// Clicking while off the object ends the stroke: the collected points are
					// sliced, then escape resets or leaves the mode.
					if (this.SelectedPoints.Size > 1 && this.FindPlanarCutAndExtensionsToUpdateSelectionPoints(this.SelectedPoints[1].rayVector))
					{
						this.SendCommand();
					}
					Excape();
				}
				else
				{
					// Pick objects or parts of objects from the view window.
					IwSelectionType selType = IwSelectionType.IW_ST_POINT;
					IwSelectedPoint selectedPoint = Selection.PickPoint(mouseEventInfo.X, mouseEventInfo.Y, IwSubObjectFilterType.IW_SO_FACE | IwSubObjectFilterType.IW_SO_EDGE | IwSubObjectFilterType.IW_SO_VERTEX, selType, Global.ActiveViewport);
					// A single entry is the hover point added by MouseMove. This first click
					// appends the second point, and later clicks insert before the trailing
					// preview point.
					if (this.SelectedPoints.GetSize() == 1)
					{
						IwPolyFace curFace = selectedPoint.subObjectHit as IwPolyFace;
						bFirstFaceClick = false;
						if (curFace != null)
						{
							bFirstFaceClick = true;
						}
						// A click off the object does not start the stroke.
						if (selectedPoint.objectHit != null)
						{
							this.SelectedPoints.Add(selectedPoint);
							this.MouseIsDown = true;
							this.FirstPoint = false;
						}
					}
					else
					{
						this.SelectedPoints.InsertAt(this.SelectedPoints.GetSize() - 1, selectedPoint);
					}
					Global.RepaintAllViews();
				}
			}
		}

		/// <summary>
		/// Processing done on the up of the mouse button.
		/// </summary>
		/// <param name="platformData">The mouse event data.</param>
		public override void MouseUp(object platformData)
		{
		}

		/// <summary>
		/// The algorithm that really does the interactive work by inserting and updating the points in the
		/// SelectedPoints array,  method first pick the point in object, then depending on the data of SelectedPoints, it 
		/// inserts a new point at visualization.
		/// </summary>
		/// <param name="platformData">The mouse event data.</param>
		public override void MouseMove(object platformData)
		{
			IwMouseData mouseData = platformData as IwMouseData;

			// Clear any previously selected items.
			Global.ClearSelectionHits();

			IwSelectedPoint sPnt;

			//projection plane
			IwSelectionType selType = IwSelectionType.IW_ST_POINT;
			IwProjectionPlaneType projPlane = IwProjectionPlaneType.IW_PPT_XY;
			// Do the proper point picking on the surface body.
			Selection selection = new Selection(mouseData.X, mouseData.Y, projPlane, selType,
				Global.ActiveViewport);
			// Snapping is given the current points so the hover point can snap relative to them.
			sPnt = selection.PickAndSnap(this.SubDObject.SnappingParameters, this.SelectedPoints);

			if (this.SelectedPoints.GetSize() == 0)
				this.SelectedPoints.Add(sPnt);
			else if (!this.FirstPoint)
			{
				if (sPnt.objectHit != null)
				{
					bOutObject = false;
					// After the pointer returns onto the object, the point stashed when it left is
					// restored before any preview is updated.
					if (bPreStatusOnObject)
					{
						IwPolyFace pickedPolyface = sPnt.subObjectHit as IwPolyFace;
						IwPolyEdge edge = sPnt.subObjectHit as IwPolyEdge;
						IwPolyVertex vertex = sPnt.subObjectHit as IwPolyVertex;

						if (pickedPolyface != null)
						{
							//select another point
							IwPolyVertex firstVert = null;
							IwPolyVertex secVert = null;
							IwVector3d firstVertPnt = new IwVector3d();
							IwVector3d secVertPnt = new IwVector3d();
							IwPolyVertex newVert = null;
							bool bModify = false;

							// On the first move after a click, the preview is seeded with the face
							// vertex nearest the hover point and the end vertex of its
							// counterclockwise neighbour edge.
							if (this.SelectedPoints.GetSize() == 2)
							{
								IwPolyEdge foundEdge = null;
								double bestDist = IwMath.IW_INFINITE_PARAMETER;
								pickedPolyface.GetPolyEdges(this.faceEdges);
								for (int i = 0; i < this.faceEdges.GetSize(); i++)
								{
									double dist = this.faceEdges[i].StartPoint.DistanceBetweenSquared(sPnt.point);
									if (dist < bestDist)
									{
										bestDist = dist;
										firstVert = this.faceEdges[i].StartVertex;
										foundEdge = this.faceEdges[i];
									}
								}
								if (firstVert == null || foundEdge == null)
								{
									IwAssert.Fails();
								}
								IwPolyEdge newEdge = foundEdge.CCWPolyEdge;
								secVert = newEdge.EndVertex;

								firstVertPnt = firstVert.Point;
								secVertPnt = secVert.Point;
							}
							else
							{
								double bestAngle = IwMath.IW_INFINITE_PARAMETER;

								// With four points and a face as the first click, point 0 is
								// re-aimed at the first face's vertex whose direction best lines
								// up with the stroke. The stroke then appears to enter the face
								// from an opposite vertex.
								if (this.SelectedPoints.GetSize() == 4 && this.bFirstFaceClick)
								{
									IwPolyFace firstFace = this.SelectedPoints[1].subObjectHit as IwPolyFace;
									IwPolyVertex tmpVert = null;

									if (firstFace != null)
									{
										firstFace.GetPolyEdges(this.faceEdges);
										IwVector3d dirVec1 = this.SelectedPoints[1].point - sPnt.point;
										for (int i = 0; i < this.faceEdges.GetSize(); i++)
										{
											IwPolyVertex tmpFirstVert = this.faceEdges[i].StartVertex;
											IwVector3d dirVec2 = tmpFirstVert.Point - this.SelectedPoints[1].point;
											double ang = dirVec1.AngleBetweenInDegrees(dirVec2);
											if (ang < bestAngle)
											{
												bestAngle = ang;
												firstVertPnt = tmpFirstVert.Point;
												tmpVert = tmpFirstVert;
											}
										}
										this.SelectedPoints[0].point = firstVertPnt;
										this.SelectedPoints[0].subObjectHit = tmpVert;
									}
								}

								bModify = true;

								bestAngle = IwMath.IW_INFINITE_PARAMETER;
								pickedPolyface.GetPolyEdges(this.faceEdges);
								// The preview end is the picked face's vertex lying most nearly
								// straight ahead of the stroke from the point three back. It is
								// skipped when the stroke has no length, since the angle would be
								// undefined.
								IwVector3d dirVec = sPnt.point - this.SelectedPoints[this.SelectedPoints.GetSize() - 3].point;
								if (dirVec.LengthSquared() > IwMath.EffectiveZeroSquared)
								{
									for (int i = 0; i < this.faceEdges.GetSize(); i++)
									{
										IwPolyVertex tmpFirstVert = this.faceEdges[i].StartVertex;
										IwVector3d dirVec2 = tmpFirstVert.Point - sPnt.point;
										double ang = dirVec.AngleBetweenInDegrees(dirVec2);
										if (ang < bestAngle)
										{
											bestAngle = ang;
											secVertPnt = tmpFirstVert.Point;
											newVert = tmpFirstVert;
										}
									}
								}
							}

							IwVector3d dirIn = new IwVector3d();
							IwVector3d dirOut = new IwVector3d();
							IwAxis2Placement axisPlacement = new IwAxis2Placement();
							int ctrlIndex = 0, index = 0;

							if (this.SelectedPoints.GetSize() == 2)
							{

								IwSelectedPoint newPoint = new IwSelectedPoint(ctrlIndex, index, dirIn, dirOut, secVertPnt, axisPlacement);
								newPoint.objectHit = sPnt.objectHit;
								newPoint.subObjectHit = secVert;
								newPoint.rayVector = sPnt.rayVector;

								IwSelectedPoint newPoint2 = new IwSelectedPoint(ctrlIndex, index, dirIn, dirOut, firstVertPnt, axisPlacement);
								newPoint2.objectHit = sPnt.objectHit;
								newPoint2.subObjectHit = firstVert;
								newPoint2.rayVector = sPnt.rayVector;

								IwSelectedPoint sPntFirst = this.SelectedPoints[0];
								IwPolyEdge edge2 = this.SelectedPoints[1].subObjectHit as IwPolyEdge;
								IwPolyVertex vertex2 = this.SelectedPoints[1].subObjectHit as IwPolyVertex;
								// When the first click was on a face, a leading vertex is added
								// before it so the cut starts on the face boundary. An edge or
								// vertex click already lies on the boundary, so its duplicate
								// hover entry is removed instead.
								if (edge2 == null && vertex2 == null)
								{
									this.SelectedPoints.ReSet();
									this.SelectedPoints.Add(newPoint2);
									this.SelectedPoints.Add(sPntFirst);
								}
								else
								{
									this.SelectedPoints.RemoveAt(1);
								}
								this.SelectedPoints.Add(sPnt);
								this.SelectedPoints.Add(newPoint);
							}
							else if (bModify)
							{
								this.SelectedPoints[this.SelectedPoints.GetSize() - 1].point = secVertPnt;
								this.SelectedPoints[this.SelectedPoints.GetSize() - 1].subObjectHit = newVert;
							}
						}
						else if (edge != null)
						{
							// Edge and vertex hovers nudge the preview point by a tiny offset, so
							// it does not sit exactly on the hover point and give a zero-length
							// segment.
							this.SelectedPoints[this.SelectedPoints.GetSize() - 1].point = sPnt.point + ((edge.StartPoint - edge.EndPoint) * 1e-10);
						}
						else if (vertex != null)
						{
							this.SelectedPoints[this.SelectedPoints.GetSize() - 1].point = sPnt.point + sPnt.rayVector * 1e-10;
						}
					}
					else
					{
                        if (this.selTempPoint == null)
                        {
                            IwAssert.Fails();
                        }
						this.SelectedPoints.Add(this.selTempPoint);
						this.bPreStatusOnObject = true;
					}
				}
				else
				{
					this.bOutObject = true;
					if (this.bPreStatusOnObject)
					{
						// On leaving the object, the last point is stashed and dropped from the
						// array. It is put back only if the pointer returns.
						this.selTempPoint = this.SelectedPoints[this.SelectedPoints.GetSize() - 1];
						this.tmpSelPnts.ReSet();
						this.tmpSelPnts.Copy(this.SelectedPoints, 0, this.SelectedPoints.GetSize() - 1);
						this.SelectedPoints.ReSet();
						this.SelectedPoints.Copy(tmpSelPnts);
						this.bPreStatusOnObject = false;
					}
				}
			}

			// Off the object there is no trailing preview vertex, so the hover point is the last
			// entry. Otherwise it is the entry before last.
			if (this.SelectedPoints.GetSize() == 1 || this.bOutObject)
			{
				this.SelectedPoints[this.SelectedPoints.GetSize() - 1] = sPnt;
			}
			else
			{
				this.SelectedPoints[this.SelectedPoints.GetSize() - 2] = sPnt;
			}


			Global.RepaintAllViews();
		}

		#region VPGA implementation

		/// <summary>
		/// Temporary method to get supprot for VPGA.
		/// </summary>
		public override void BeginMode(AbstractCommand workingCommand)
		{
			this.SubDObject.CanBePicked = true;
			Global.RepaintAllViews();
		}

		/// <summary>
		/// Temporary method to get supprot for VPGA.
		/// </summary>
		public override void EndMode()
		{
			this.SubDObject.CanBePicked = true;
		}

		/// <summary>
		/// Temporary method to get supprot for VPGA.
		/// </summary>
		public override void PauseMode()
		{
		}

		#endregion
	}
}
