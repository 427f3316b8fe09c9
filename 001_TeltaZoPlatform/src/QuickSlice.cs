/*
 * Implements a two-click slicing tool. Mouse moves track a point on a camera-facing plane through
 * the object's origin, snapping the second point to the first point's screen column or row within
 * 10 pixels. The second click turns the drawn line and the view ray into a cutting plane. Each
 * selected face, or every control-mesh face when none is selected, is intersected with that plane,
 * and faces crossed at exactly two points go as segments to a FacesSliceCmd. Two small helper
 * classes hold transient points and the curve segments joining them.
 */
using TeltaZo.IwGeometry;
using TeltaZo.Poly;
using TeltaZo.Power;
using TeltaZo.SubdivisionLibrary;
using System.Windows.Media;
using System.Windows.Input;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;

namespace TeltaZo.Platform
{
	public class VPGAQuickSliceCmdMode : VPGAPointCollectionCmdMode
	{
		/// <summary>
		/// Node-space view direction of the second pick, set by MouseDown just before SendCommand;
		/// SendCommand asserts it is not near zero length and unitizes a copy.
		/// </summary>
		public IwVector3d ProjectVec { get; set; }

		protected FacesSliceCmd FacesSliceCommand;
		/// <summary>
		/// Faces examined by the last SendCommand: the current face selection if it has any,
		/// otherwise all control-mesh faces.
		/// </summary>
		private IwTArray<IwPolyFace> m_selectedFaces;
		/// <summary>
		/// Local bounding box of the object, used only to find the point where the one-pixel world
		/// size is measured.
		/// </summary>
		IwExtent3d bBox;
		/// <summary>
		/// Last mouse position in screen pixels, with z unused; Render casts a ray from it to place
		/// the cursor marker.
		/// </summary>
		IwVector3d m_mouseCoord;
		public VPGAQuickSliceCmdMode()
		{
			if (SubDObject != null)
			{
				bBox = SubDObject.LocalBoundingBox;
			}
			// Parameters (.5, .5, .5) evaluate the box centre, so pixel size is measured at the
			// middle of the object; the 20-pixel thresholds in Render and MouseMove scale with
			// this value.
			dOnePixelDistance = Global.ActiveViewport.GetOnePixelSizeInWorldSpace(bBox.Evaluate(.5, .5, .5));
		}

		/// <summary>
		/// Both branches pop the mode and repaint; only when points were collected are they
		/// cleared, FirstPoint reset to true and the node invalidated, so the next use starts with
		/// no picks.
		/// </summary>
		public override void Excape()
		{
			if (SelectedPoints.Size > 0)
			{
				SelectedPoints.ReSet();
				FirstPoint = true;

				((Node)SubDObject).Invalidate((ValidationTypes)16351);

				SubDObject.CommandModeManager.PopCommandMode();
				Global.RepaintAllViews();
			}
			else
			{
				SubDObject.CommandModeManager.PopCommandMode();
				Global.RepaintAllViews();
			}
		}

		public override int GetCommandExecuteCount()
		{
			return 0;
		}

		public override bool HasCommandFocusLocked()
		{
			return true;
		}

		public override bool IsStickyCommand()
		{
			return true;
		}

		/// <summary>
		/// Fills the two output arrays in step, so the k-th point lies on the k-th edge. Each edge
		/// is taken as start + t*(end-start) and met with the plane; for example, a plane through
		/// two opposite corners of a square face hits four edges at those corners but keeps just
		/// two points after the duplicate check.
		/// </summary>
		public void PolyFaceInfinitePlaneIntersec(IwPolyFace pFace, IwVector3d planePnt, IwVector3d planeNormal, IwTArray<IwVector3d> intersectionPoints, IwTArray<IwPolyEdge> intersectionPolyedges)
		{
			intersectionPoints.ReSet();
			intersectionPolyedges.ReSet();

			IwTArray<IwPolyEdge> polyEdges = new IwTArray<IwPolyEdge>();
			pFace.GetPolyEdges(polyEdges);
			for (int i = 0; i < polyEdges.GetSize(); i++)
			{
				IwPolyEdge polyedge = polyEdges[i];
				if (polyedge != null)
				{
					double length = polyedge.Length();
					IwVector3d startPoint = polyedge.StartPoint;
					IwVector3d dir = polyedge.EndPoint - polyedge.StartPoint;
					double edgeParam = 0;
					bool valid = false;
					if (IwGU.LinePlaneIntersect(startPoint, dir, planePnt, planeNormal, out edgeParam, out valid))
					{
						// Keeps only crossings with edge parameter in [0,1], within the edge
						// itself; both ends are kept, and a plane through a shared vertex is
						// recorded once, on the first edge that meets there.
						if (!(edgeParam > 1) && !(edgeParam < 0))
						{
							IwVector3d intersectionPnt = startPoint + edgeParam * dir;
							bool alreadyFound = false;
							for (int j = 0; j < intersectionPoints.GetSize(); j++)
							{
								// Points closer than EffectiveZeroSquareRoot count as one
								// crossing, so a vertex reached from both of its edges is stored
								// once.
								if (intersectionPoints[j].DistanceBetween(intersectionPnt) <= IwMath.EffectiveZeroSquareRoot)
								{
									alreadyFound = true;
								}
							}
							if (!alreadyFound)
							{
								intersectionPoints.Add(intersectionPnt);
								intersectionPolyedges.Add(polyedge);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Draws the cursor marker one ray length along the mouse ray, then red dotted guides when
		/// two points exist and share a screen column or row.
		/// </summary>
		public override void Render(object platformData)
		{
			base.Render(platformData);
			Viewport vp = platformData as Viewport;
			IwVector3d pt;
			IwVector3d vec;
			vp.CreateWorldSpaceRay((int)m_mouseCoord.x, (int)m_mouseCoord.y, out pt, out vec);
			IwgfxInterface.DrawStaticPoint(pt + vec, new IwVector3d(0, 1, 0));
			if (SelectedPoints.Size >= 2)
			{
				// Exact pixel equality is what MouseMove produces when it snaps the second point,
				// so guides appear only while snapping applies.
				if (SelectedPoints[0].screenX == SelectedPoints[1].screenX || SelectedPoints[0].screenY == SelectedPoints[1].screenY)
				{
					double length = SelectedPoints[0].point.DistanceBetween(SelectedPoints[1].point);
					// Guides are skipped until the points are about 20 pixels apart in world
					// units, the same threshold MouseMove uses before snapping.
					if (length >= IwMath.EffectiveZeroSquareRoot + 20 * dOnePixelDistance)
					{
						int dashSpace = 3;
						int lineThickness = 2;
						IwVector3d dir = SelectedPoints[1].point - SelectedPoints[0].point;
						dir.Unitize();
						double otherWidth = Global.PlatformSettings.EdgeThickness + 1;
						// Equal screenX means a vertical line, so the guide is passed the viewport
						// height; equal screenY passes the width. If both hold, both calls run.
						if (SelectedPoints[0].screenX == SelectedPoints[1].screenX)
						{
							int height = IwgfxInterface.GetViewportHeight();
							vp.DrawSnapDottedLines(SelectedPoints[0], SelectedPoints[1], dashSpace, lineThickness, height, otherWidth, (IwColor)Colors.Red, dOnePixelDistance);
						}
						if (SelectedPoints[0].screenY == SelectedPoints[1].screenY)
						{
							int width = IwgfxInterface.GetViewportWidth();
							vp.DrawSnapDottedLines(SelectedPoints[0], SelectedPoints[1], dashSpace, lineThickness, width, otherWidth, (IwColor)Colors.Red, dOnePixelDistance);
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns true only when the face is crossed at exactly two points, giving one start/end
		/// pair; zero or one crossing returns false, and more than two asserts and returns false.
		/// </summary>
		public bool SegmentProjectionIntersectionPair(IwPolyFace face, IwVector3d lineStartPoint,
													  IwVector3d lineEndPoint, IwVector3d projVec, IwTArray<IwVector3d> startPoints,
													  IwTArray<IwVector3d> endPoints)
		{
			startPoints.ReSet();
			endPoints.ReSet();
			IwVector3d planePoint = lineStartPoint;
			IwVector3d lineDir = lineEndPoint - lineStartPoint;
			if (lineDir.LengthSquared() > IwMath.EffectiveZero)
			{
				lineDir.Unitize();
			}
			if (projVec.LengthSquared() > IwMath.EffectiveZero)
			{
				projVec.Unitize();
			}
			// The plane passes through lineStartPoint and uses lineDir * projVec as its normal;
			// that normal is left unnormalized when the product is near zero, as when the line
			// runs along the projection direction.
			IwVector3d planeNormal = lineDir * projVec;
			if (planeNormal.LengthSquared() > IwMath.EffectiveZero)
			{
				planeNormal.Unitize();
			}
			IwTArray<IwPolyEdge> intersectingEdges = new IwTArray<IwPolyEdge>();
			IwTArray<IwVector3d> intersectionPoints = new IwTArray<IwVector3d>();
			PolyFaceInfinitePlaneIntersec(face, planePoint, planeNormal, intersectionPoints, intersectingEdges);
			if (intersectionPoints.GetSize() <= 1)
			{
				return false;
			}
			if (intersectionPoints.GetSize() == 2)
			{
				startPoints.Add(intersectionPoints[0]);
				endPoints.Add(intersectionPoints[1]);
				return true;
			}
			IwAssert.Message("Don't know what this is but it doesn't look good");
			return false;
		}

		public override void SendCommand()
		{
			if (ProjectVec.LengthSquared() < IwMath.EffectiveZeroSquared)
			{
				IwAssert.Fails();
			}
			IwVector3d uvwDir = ProjectVec;
			uvwDir.Unitize();
			IwTArray<IwPolyFace> thisFaces = new IwTArray<IwPolyFace>();
			IwTArray<IwVector3d> startPoints = new IwTArray<IwVector3d>();
			IwTArray<IwVector3d> endPoints = new IwTArray<IwVector3d>();
			IwTArray<int> numberOfSegmentsPerFace = new IwTArray<int>();
			IwTArray<IwVector3d> segmentPointsStart = new IwTArray<IwVector3d>();
			IwTArray<IwVector3d> segmentPointsEnd = new IwTArray<IwVector3d>();
			PolyFaceSelection thisManySelectedFaces = SubDExec.CurrentSelection as PolyFaceSelection;
			if (thisManySelectedFaces != null && thisManySelectedFaces.GetSelectionCount() > 0)
			{
				m_selectedFaces = thisManySelectedFaces.GetSelectedFaces();
			}
			else
			{
				m_selectedFaces = SubDExec.ControlMesh.GetPolyFaces();
			}

			// The rayStart of each pick, converted to node space, supplies the two ends of the
			// slicing line.
			IwVector3d point = SubDObject.PointInNodeSpace(SelectedPoints[0].rayStart);
			IwVector3d point2 = SubDObject.PointInNodeSpace(SelectedPoints[1].rayStart);
			for (int i = 0; i < m_selectedFaces.GetSize(); i++)
			{
				IwPolyFace pf = m_selectedFaces[i];
				if (this.SegmentProjectionIntersectionPair(pf, point, point2, uvwDir, segmentPointsStart, segmentPointsEnd))
				{
					thisFaces.Add(pf);
					startPoints.Append(segmentPointsStart);
					endPoints.Append(segmentPointsEnd);
					// SegmentProjectionIntersectionPair yields at most one pair per face, so each
					// count added here is 1 and the count array stays parallel to thisFaces.
					numberOfSegmentsPerFace.Add(segmentPointsStart.GetSize());
				}
			}

			// Nothing is sent when no face is crossed at exactly two points, so a line that misses
			// the mesh leaves it unchanged.
			if (thisFaces.GetSize() > 0)
			{
				IwTArray<int> faceIds = SubDExec.ControlMesh.CreateIDArray(thisFaces);
				FacesSliceCommand = new FacesSliceCmd(SubDExec);
				FacesSliceCommand.LoadData(faceIds, startPoints, endPoints, numberOfSegmentsPerFace, true);
				FacesSliceCommand.Send();
				Global.RepaintAllViews();
			}
		}

		public void FinishCommand()
		{
		}

		/// <summary>
		/// A right button in the raw event or in the mouse data cancels. A click with one point
		/// fixes the second; a click with two points sends the slice and leaves the mode.
		/// </summary>
		public override void MouseDown(object platformData)
		{
			IwMouseData mouseData = platformData as IwMouseData;
			if (mouseData != null)
			{
				if (mouseData.Event != null)
				{
					if (mouseData.Event.RightButton == MouseButtonState.Pressed)
					{
						Excape();
						return;
					}
				}
			}
			if (mouseData.RightButton)
			{
				Excape();
				return;
			}

			MouseIsDown = true;
			if (SelectedPoints.GetSize() == 1)
			{
				IwSelectionType type = IwSelectionType.kNoSelect; //IMPORTANT---DO NOT REMOVE
				SelectedPoints.Add(Selection.PickPoint(mouseData.X, mouseData.Y, IwSubObjectFilterType.kGridFilter, type, Global.ActiveViewport));
				Global.RepaintAllViews();
			}
			else if (SelectedPoints.GetSize() == 2)
			{
				// The second pick's ray direction, in node space, becomes the projection
				// direction, so the cut follows the view at the moment of clicking.
				ProjectVec = SubDObject.VectorInNodeSpace(SelectedPoints[1].rayVector);
				SendCommand();
				Excape();
			}
		}

		public override void MouseUp(object platformData)
		{
		}

		/// <summary>
		/// Keeps the last entry of SelectedPoints following the cursor, adding the first entry when
		/// the list is empty.
		/// </summary>
		public override void MouseMove(object platformData)
		{
			IwMouseData mouseData = platformData as IwMouseData;

			IwSelectionType type = IwSelectionType.kNoSelect; //IMPORTANT---DO NOT REMOVE
			m_mouseCoord = new IwVector3d(mouseData.X, mouseData.Y, 0);
			IwVector3d rayStart;
			IwVector3d rayDir;
			//using this to get the click pt
			IwSelectedPoint sp = Selection.PickPoint(mouseData.X, mouseData.Y, IwSubObjectFilterType.kGridFilter, type, Global.ActiveViewport);
			Global.ActiveViewport.CreateNodeSpaceRay(mouseData.X, mouseData.Y, SubDObject, out rayStart, out rayDir);
			double param;
			bool valid;
			// A plane through the node origin with normal -rayDir faces the camera, so the point
			// is the cursor projected to the depth of the object's origin.
			IwGU.LinePlaneIntersect(rayStart, rayDir, SubDObject.NodePlacement.Origin, -rayDir, out param, out valid);
			IwVector3d newPointPos = rayStart + param * rayDir;

			sp.point = newPointPos;
			Global.ClearSelectionHits();
			if (SubDObject.ReferenceGeometry != null)
			{
				type = IwSelectionType.kMostCentered; //IMPORTANT---DO NOT CHANGE
			}

			if (SelectedPoints.GetSize() == 0)
			{
				SelectedPoints.Add(sp);
			}
			if (SelectedPoints.Size == 2)
			{
				double dis = sp.point.DistanceBetween(SelectedPoints[0].point);
				// Beyond that distance, a cursor within 10 pixels of the first point's column is
				// snapped to that column, otherwise within 10 of its row to that row, and the
				// point is recomputed from the snapped pixel; the column test wins when both
				// apply.
				if (dis > IwMath.EffectiveZeroSquareRoot + 20 * dOnePixelDistance)
				{
					if (sp.screenX <= SelectedPoints[0].screenX + 10 && sp.screenX >= SelectedPoints[0].screenX - 10)
					{
						sp.screenX = SelectedPoints[0].screenX;
						Global.ActiveViewport.CreateNodeSpaceRay(sp.screenX, mouseData.Y, SubDObject, out rayStart, out rayDir);
						IwGU.LinePlaneIntersect(rayStart, rayDir, SubDObject.NodePlacement.Origin, -rayDir, out param, out valid);
						sp.point = rayStart + param * rayDir; //This is suppose to be over kill and it is no coincedentally this way
					}
					else if (sp.screenY <= SelectedPoints[0].screenY + 10 && sp.screenY >= SelectedPoints[0].screenY - 10)
					{
						sp.screenY = SelectedPoints[0].screenY;
						Global.ActiveViewport.CreateNodeSpaceRay(mouseData.X, sp.screenY, SubDObject, out rayStart, out rayDir);
						IwGU.LinePlaneIntersect(rayStart, rayDir, SubDObject.NodePlacement.Origin, -rayDir, out param, out valid);
						sp.point = rayStart + param * rayDir;
					}
					else
					{
						sp.point = newPointPos;
					}
				}
			}
			else if (SelectedPoints.Size == 1 && !FirstPoint)
			{
				SelectedPoints.Add(sp);
			}
			//This is different for lines
			SelectedPoints[SelectedPoints.GetSize() - 1] = sp;
			Global.RepaintAllViews();
		}

		public override void BeginMode(AbstractCommand workingCommand)
		{
			SubDObject.CanBePicked = true;
			// The property grid receives a new instance of this mode, not this one.
			GlobalFramework.UICallback.SetPropertyGridObject(new VPGAQuickSliceCmdMode(), null, false);
			Global.RepaintAllViews();
		}

		/// <summary>
		/// Excape runs first so collected points are dropped and the mode popped before the grid is
		/// cleared.
		/// </summary>
		public override void EndMode()
		{
			Excape();
			GlobalFramework.UICallback.SetPropertyGridObject(null, null, false);
			SubDObject.CanBePicked = true;
		}

		public override void PauseMode()
		{ }
	}

	/// <summary>
	/// Point holder with a done flag, an optional mesh vertex and the curve segments that meet at
	/// it.
	/// </summary>
	public class IwTransientPoint
	{
		public bool isDone;
		public IwVector3d point;
		public IwPolyVertex vert;
		public IwTArray<IwCurveSegment> adjCurveSegments = new IwTArray<IwCurveSegment>();

		public IwTransientPoint(IwVector3d thisPoint)
		{
			point = thisPoint;
		}

		public void Draw()
		{
			point.Draw();
		}
	}

	public class IwCurveSegment
	{
		public bool isDone;
		public IwBSplineCurve bSCurve;
		public IwTransientPoint stPoint;
		public IwTransientPoint edPoint;
		int m_timesVisited = 0;
		/// <summary>
		/// Setting the count to exactly 2 marks the segment done; other values leave isDone as it
		/// was, and nothing here sets it back to false.
		/// </summary>
		public int timesVisited
		{
			get
			{
				return m_timesVisited;
			}
			set
			{
				m_timesVisited = value;
				if (m_timesVisited == 2)
				{
					isDone = true;
				}
			}
		}

		public IwCurveSegment(IwTransientPoint p1, IwTransientPoint p2)
		{
			stPoint = p1;
			edPoint = p2;
		}

		public IwTransientPoint GetStartPoint()
		{
			return stPoint;
		}

		public IwTransientPoint GetEndPoint()
		{
			return edPoint;
		}

		/// <summary>
		/// Draws the segment line and marks only its start point.
		/// </summary>
		public void Draw()
		{
			Gfx.DrawLine(GetStartPoint().point, GetEndPoint().point);
			Gfx.DrawPoint(GetStartPoint().point);
		}
	}
}
