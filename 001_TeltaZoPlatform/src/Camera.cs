/*
 * Holds a camera's placement, target distance and projection settings, and turns mouse input into
 * orbiting, panning, spinning, zooming and re-centering. The placement origin is the look-at
 * target, and the eye sits TargetDistance along the placement's Z axis, so the view matrices look
 * down negative Z. OnBegin snapshots the placement, and OnMove rebuilds the view from that
 * snapshot on each move, so a drag never accumulates rounding. OnEnd re-targets on a plain left
 * click. A lazily created ArcBall supplies rotations, pan vectors and the screen radius that
 * decides between rotating and panning. The view and projection matrices come in SlimDX
 * single-precision and IwMatrix double-precision forms, and SetupDXViewMatrices pushes them to the
 * device.
 */
using System;
using System.Xml.Serialization;
using SlimDX;
using SlimDX.Direct3D9;
using System.Runtime.Serialization;
using TeltaZo.IwGeometry;
using System.Drawing;

namespace TeltaZo.Platform
{
	[Serializable]
	public class Camera : Power.Node
	{
		#region Fields

		/// <summary>
		/// Owns the placement, target distance, view angle, aspect ratio and clip planes that every
		/// matrix below is derived from.
		/// </summary>
		private IwCamera cameraDefinition = new IwCamera();
		private ArcBall m_arcBall;
		private int windowWidth = 100;
		private int windowHeight = 100;
		/// <summary>
		/// Both scale factors multiply every rotation angle; acceleration also scales the pan
		/// vector and is reset to 1.0 in OnBegin.
		/// </summary>
		private double dAngleScale = 1.0;
		private double acceleration = 1.0;

		/// <summary>
		/// Snapshot taken in OnBegin, so OnBegin must run before OnMove and OnEnd, which both read
		/// it.
		/// </summary>
		IwAxis2Placement oldCameraPlacement;
	    public DynamicMode dynamicMode;
	    #endregion

	    #region Constructors

		/// <summary>
		/// The container must be a Viewport, or the cast at the end throws InvalidCastException.
		/// The field is assigned directly, bypassing the ViewPort setter, so the arcball window is
		/// not sized here.
		/// </summary>
		public Camera(Power.Node container) : base(container)
		{
			IwVector3d v_center = Global.OpenContext.ObjectCenter;
			double Radius = Global.OpenContext.ObjectRadius;
			// Start 2.5 object radii from the target, e.g. radius 4 gives distance 10.
			cameraDefinition.TargetDistance = Radius * 2.5;

			IwAxis2Placement cameraPlacement = new IwAxis2Placement(false);
			// Target at the object's center, with the placement's X along world X and its Y along
			// world Z, so world Z is up before the three rotations tilt the view.
			cameraPlacement.SetCanonical(v_center, new IwVector3d(1.0, 0.0, 0.0), new IwVector3d(0.0, 0.0, 1.0));

			cameraPlacement.RotateAboutAxisDegrees(180.0, new IwVector3d(0.0, 0.0, 1.0));
			cameraPlacement.RotateAboutAxisDegrees(25.0, new IwVector3d(1.0, 0.0, 0.0));
			cameraPlacement.RotateAboutAxisDegrees(-25.0, new IwVector3d(0.0, 0.0, 1.0));
			cameraDefinition.CameraPlacement = cameraPlacement;
			cameraDefinition.ClipPlanes = new IwExtent1d(0.00001, 10000.0);
			viewPort = (Viewport)container;
		}
		#endregion  

		/// <summary>
		/// The arcball is dropped before serializing; the Arcball getter rebuilds an empty one on
		/// next use.
		/// </summary>
		[OnSerializing]
		private void OnSerialization(StreamingContext sc)
		{
			Arcball = null;
		}

		private Viewport viewPort;

		public Viewport ViewPort
		{
			get
			{
				return viewPort;
			}
			// Resizes the arcball to the new viewport; a null value skips the resize.
			set
			{
				viewPort = value;
				if (viewPort != null)
					this.Arcball.SetWindow((int)viewPort.Width, (int)viewPort.Height);
			}
		}

		/// <summary>
		/// Lazy getter: any read after a null assignment creates a fresh ArcBall, so callers never
		/// see null.
		/// </summary>
		private ArcBall Arcball
		{
			get
			{
				if (m_arcBall == null)
					m_arcBall = new ArcBall();
				return m_arcBall;
			}
			set
			{
				m_arcBall = value;
			}
		}

		public void SetCameraDefinition(IwCamera newCamera)
		{
			cameraDefinition = new IwCamera(newCamera);
		}

		public void SetTargetDistance(double distance)
		{
			cameraDefinition.TargetDistance = distance;
		}

		public double GetTargetDistance()
		{
			return cameraDefinition.TargetDistance;
		}

		public IwCamera MakeCopyOfCameraDefinition()
		{
			IwCamera duplicate = new IwCamera(cameraDefinition);
			return duplicate;
		}

		/// <summary>
		/// Moves the target to the new center and sets the distance to 1.5 times the radius, e.g.
		/// radius 4 gives 6, while the X and Y axes are reused so the viewing direction is kept.
		/// </summary>
		public void ReCenter(IwVector3d sNewCenter, double dRadius)
		{
			// calculate the current center
			IwAxis2Placement CPlace = cameraDefinition.CameraPlacement;
			IwVector3d eye = CPlace.GetOrigin();
			CPlace = cameraDefinition.CameraPlacement;

			IwVector3d direction = CPlace.GetZAxis();
			IwVector3d oldCenter = eye + cameraDefinition.TargetDistance * direction;

			IwVector3d dir = new IwVector3d(direction);
			dir.Negate();

			cameraDefinition.TargetDistance = dRadius * 1.5; // dividing by two seemed too close

			IwAxis2Placement newPlace = new IwAxis2Placement();
			newPlace.SetCanonical(sNewCenter, cameraDefinition.CameraPlacement.GetXAxis(), cameraDefinition.CameraPlacement.GetYAxis());
			cameraDefinition.CameraPlacement = newPlace;
		}

		public void CenterAndFillView(IwVector3d newCenter, double radius)
		{
			ReCenter(newCenter, radius);
		}

		public IwAxis2Placement CameraPlacement
		{
			get { return cameraDefinition.CameraPlacement; }
			set { cameraDefinition.CameraPlacement = value; }
		}

		public bool IsPerspectiveProjection
		{
			get { return cameraDefinition.IsPerspectiveProjection; }
			set { cameraDefinition.IsPerspectiveProjection = value; }
		}

		/// <summary>
		/// Applies the arcball's spin step to the current placement rather than the drag snapshot,
		/// so repeated calls keep adding rotation.
		/// </summary>
		public void Spin(double elapsedTime)
		{
			Arcball.Spin(elapsedTime);
			Quaternion q = Arcball.CurrentQuaternion;
			// Inverting turns the camera opposite to the arcball rotation, so the scene appears to
			// follow the drag.
			q.Invert();
			IwVector3d axis = q.Axis.GetIwVector3d();
			Double angle = q.Angle;

			// If axis is zero vector, don't rotate, as nothing changed.
			if (!axis.IsZeroVector())
			{
				axis.Unitize();
				IwAxis2Placement m_mat = new IwAxis2Placement(false);
				m_mat.RotateAboutAxisDegrees(IwMath.RadiansToDegrees(angle * dAngleScale * acceleration), axis);
				cameraDefinition.CameraPlacement = m_mat.TransformAxis2Placement(cameraDefinition.CameraPlacement);
			}
		}

		/// <summary>
		/// Static caches of tessellated circle points, built once and shared by every Camera.
		/// </summary>
		private static IwTArray<IwVector3d> m_sBigCirclePoints = new IwTArray<IwVector3d>();
		private static IwTArray<IwVector3d> m_sSmallCirclePoints = new IwTArray<IwVector3d>();
		/// <summary>
		/// Ring boundary in arcball radii: inside 1.0 rotates, between 1.0 and 1.2 pans, beyond 1.2
		/// rotates about the screen.
		/// </summary>
		private static double m_panRatio = 1.2;

		//Finds closest snap point to the cursor position and snaps to it.
		public bool TryPickAndSnap(int x, int y, out IwVector3d pickedPoint)
		{
			const double pixelTolerance = 30.0;//Must be within 30 pixels of selection
			bool hit = false;
			pickedPoint = new IwVector3d();
			double minDepth = IwMath.BigDouble;
			IwVector3d rayStart, rayVector;
			viewPort.CreateWorldSpaceRay64(x, y, out rayStart, out rayVector);
			// Converts the pixel tolerance into a world distance measured at the ray start.
			double pixelSizeInWorld = viewPort.GetOnePixelSizeInWorldSpace(rayStart) * pixelTolerance;

			foreach (IwVector3d candidatePt in Viewport.SnapPoints)
			{
				Double distance;
				IwGU.LinePointDistance(rayStart, rayVector, candidatePt, out distance);
				if (distance < pixelSizeInWorld)
				{
					// SlimDX uses row vectors, so view times projection applies the view first; Z
					// of the untransformed-by-W result is used only to compare depths.
					Matrix viewTransform = GetViewTransform() * GetProjectionTransform();
					Vector4 tes = Vector3.Transform(candidatePt.GetSlimDXVector3(), viewTransform);
					if (tes.Z < minDepth)
					{
						minDepth = tes.Z;
						pickedPoint = candidatePt;
						hit = true;
					}
				}
			}
			return hit;
		}

		//Called back from viewport, informing the camera that the mouse button has been released.
		public void OnEnd(int x, int y, bool bIsLeftClick)
		{
			if (!oldCameraPlacement.Equals(cameraDefinition.CameraPlacement))
			{
				Arcball.OnEnd();
				return;
			}
			if (!bIsLeftClick)
			{
				Arcball.OnEnd();
				return;
			}
			IwVector3d hitPoint = new IwVector3d(cameraDefinition.CameraPlacement.Origin); //Ultimately, this will be the new CameraPlacement.Origin
			bool hitFound = false;

			if (!Global.ActiveViewport.IsDebugViewPort)
			{
				// See if we can hit some geometry near the cursor..
				if (!hitFound)
				{
					Global.ClearSelectionHits();

					// Get a picked point from near the 2d cursor.
					bool didHitGraphicObject = false;
					// Every child is picked so that each records its selection hits; the closest
					// is chosen afterward.
					foreach (GraphicObject currGraphicObject in ((Power.Node)Global.OpenContext.GraphicObjContainer).Children)
					{
						if (currGraphicObject.Pick(x, y, null))
						{
							didHitGraphicObject = true;
						}
					}

					if (didHitGraphicObject)
					{
						SelectionHit hit = Global.GetClosestSelectionHit();
						// Hit point is the ray start plus the ray direction scaled by the hit
						// parameter.
						hitPoint = hit.rayStart + hit.rayVector * hit.rayParameterAtHit;
						hitFound = true;
					}
				}

				// Or, if that didn't work, see if we can hit the construction plane..
				if (!hitFound)
				{
					IwVector3d rayStart, rayVector;
					Global.ActiveViewport.CreateWorldSpaceRay64(x, y, out rayStart, out rayVector);

					ConstructionPlane activeConstructionPlane = Global.OpenContext.ConstructionPlaneContainer.ActiveConstructionPlane;
					if (activeConstructionPlane != null)
					{
						bool willIntersect;
						IwVector2d paramOfIntersect;
						activeConstructionPlane.IntersectRay(rayStart, rayVector, out willIntersect, out paramOfIntersect);

						if (willIntersect)
						{
							IwVector3d hitPointFromEval;
							activeConstructionPlane.Evaluate(paramOfIntersect, out hitPointFromEval);
							hitPoint = hitPointFromEval;
							hitFound = true;
						}
					}
				}
			}

			if (!hitFound)
			{
				Arcball.OnEnd();
				return;//Did not hit anything, so don't change the camera.
			}

			// Moving the placement origin moves the look-at target to the hit point.
			cameraDefinition.Origin = hitPoint;

			//Request an update, as gimbals may have changed visibility / placement
			Global.ActiveViewport.Render();
			Arcball.OnEnd();
		}

        public bool IsBeingDragged
        {
            get { return Arcball.IsBeingDragged; }
        }

        public bool Spinning
        {
            set { Arcball.Spinning = value; }
            get { return Arcball.Spinning; }
        }

        /// <summary>
        /// Both branches rebuild from oldCameraPlacement, so each move sets the total change since
        /// the drag began instead of adding to the previous move.
        /// </summary>
        public void OnMove(int x, int y, double t)
		{
			if (dynamicMode == DynamicMode.Panning)
			{
				Arcball.OnMove(x, y, t, true);
				cameraDefinition.CameraPlacement = new IwAxis2Placement(oldCameraPlacement);

				IwVector3d panVector = Arcball.PanVector * acceleration;
				IwAxis2Placement currPlace = cameraDefinition.CameraPlacement;
				currPlace.Translate(panVector);
				cameraDefinition.CameraPlacement = currPlace;
			}
			else//Rotating
			{

				Arcball.OnMove(x, y, t, false);
				Quaternion q = Arcball.CurrentQuaternion;
				q.Invert();
				IwVector3d axis = new IwVector3d((double)q.X, (double)q.Y, (double)q.Z);
				// For a unit quaternion, the arccosine of W is half the rotation angle; the result
				// is further scaled by t.
				double angle = IwMath.ArcCosine(q.W);

				// If axis is zero vector, don't rotate, as nothing changed.
				if (!axis.IsZeroVector())
				{
					axis.Unitize();
					IwAxis2Placement m_mat = new IwAxis2Placement(false);
					m_mat.RotateAboutAxisDegrees(IwMath.RadiansToDegrees(t * angle * dAngleScale * acceleration), axis);
					cameraDefinition.CameraPlacement = m_mat.TransformAxis2Placement(oldCameraPlacement);
				}
			}
		}

		private static Nullable<double> m_dScreenArcBallRadius = null;

		/// <summary>
		/// Takes coordinates in the space GetProjectionTransform64 maps into and returns a world
		/// point by applying the inverted projection and then the inverse view.
		/// </summary>
		public IwVector3d GetWorldPointFromScreenPoint(double screenX, double screenY, double screenZ)
		{
			IwMatrix invView = GetViewInverseTransform64();
			IwMatrix invProj = GetProjectionTransform64();
			invProj.Invert();

			IwTArray<double> worldCoords = new IwTArray<double>();
			worldCoords.Add(screenX);
			worldCoords.Add(screenY);
			worldCoords.Add(screenZ);
			worldCoords.Add(1.0);

			IwTArray<double> intermediateCoords = new IwTArray<double>();
			invProj.MultiplyVector(worldCoords, intermediateCoords); //finish projection then start view
			worldCoords.Copy(intermediateCoords);
			invView.MultiplyVector(worldCoords, intermediateCoords);

			// The view inverse keeps the weight that the inverse projection left (not 1 in
			// perspective), so the point is divided by it.
			double w = intermediateCoords[3];
			return new IwVector3d(intermediateCoords[0] / w, intermediateCoords[1] / w, intermediateCoords[2] / w);
		}

		/// <summary>
		/// Queues yellow overlay geometry: an inner rotation circle, an outer pan circle at 1.2
		/// times its radius, and a small plus sign.
		/// </summary>
		public void DrawArcballGeometry()
		{
			IwVector3d xAxis = cameraDefinition.CameraPlacement.XAxis;
			xAxis.Unitize();
			IwVector3d yAxis = cameraDefinition.CameraPlacement.YAxis;
			yAxis.Unitize();
			// Computed once and kept in a static field, so later changes to the arcball radius are
			// not picked up.
			if (!m_dScreenArcBallRadius.HasValue)
				m_dScreenArcBallRadius = Arcball.Radius() / Arcball.ViewPlaneRadius();

			double aspectRatio = (double)ViewPort.Width / ViewPort.Height;

			// Scales X by 1 over the aspect ratio so circles stay round on a wide viewport, e.g.
			// aspect 2 halves X.
			var matrix = new IwAxis2Placement(IwVector3d.Zero, IwVector3d.UnitX, IwVector3d.UnitY, new IwVector3d(1.0 / aspectRatio, 1.0, 1.0));

			// Both circles are tessellated with the same settings, and the loop below indexes both
			// arrays by the big circle's count.
			if (m_sBigCirclePoints.Size == 0)
			{//Calculate circle points and cache them
				IwTArray<IwVector3d> controlPoints = new IwTArray<IwVector3d>(); //Points on (x,y) circle of radius m_dScreenArcBallRadius
				IwTArray<double> circleParameters = new IwTArray<double>();
				IwBSplineCurve circle;
				IwBSplineCurve.CreateCircleSegment(3, IwAxis2Placement.Identity, m_dScreenArcBallRadius.Value, 0, 360, IwNurbCircleParam.kIwNurbCircleParam_CircleParameter, out circle);
				circle.Tessellate(circle.NaturalInterval, 0, 5, 0, circleParameters, m_sSmallCirclePoints);
				circle.Dispose();

				IwBSplineCurve.CreateCircleSegment(3, IwAxis2Placement.Identity, m_dScreenArcBallRadius.Value * m_panRatio, 0, 360, IwNurbCircleParam.kIwNurbCircleParam_CircleParameter, out circle);
				circle.Tessellate(circle.NaturalInterval, 0, 5, 0, circleParameters, m_sBigCirclePoints);
				circle.Dispose();
			}

			IwTArray<IwVector3d> transformedPoints1 = new IwTArray<IwVector3d>();
			IwTArray<IwVector3d> transformedPoints2 = new IwTArray<IwVector3d>();

			for (int i = 0; i < m_sBigCirclePoints.Size; i++)
			{
				transformedPoints1.Add(matrix.TransformPoint(m_sBigCirclePoints[i]));
				transformedPoints2.Add(matrix.TransformPoint(m_sSmallCirclePoints[i]));
			}

			Global.ActiveViewport.AddTemporaryGeometry(transformedPoints1, System.Drawing.Color.Yellow, true);
			Global.ActiveViewport.AddTemporaryGeometry(transformedPoints2, System.Drawing.Color.Yellow, true);

			double frustrumHeight = EyePoint.DistanceBetween(LookAtPoint) / 30.0;

			IwVector3d topPoint = LookAtPoint + CameraPlacement.YAxis * frustrumHeight;
			IwVector3d botPoint = LookAtPoint - CameraPlacement.YAxis * frustrumHeight;
			IwVector3d leftPoint = LookAtPoint -  CameraPlacement.XAxis * (frustrumHeight / aspectRatio);
			IwVector3d rightPoint = LookAtPoint + CameraPlacement.XAxis * (frustrumHeight / aspectRatio);

			//Just make a plus sign on top of the panning circle
			IwCurve.CreateLineSegment(3, false, new IwVector3d(0, -.03, .55), new IwVector3d(0, .03, .55), out IwCurve xCurve);
			Global.ActiveViewport.AddTemporaryGeometry(xCurve, Color.Yellow, true);
			xCurve.Dispose();
			IwCurve.CreateLineSegment(3, false, new IwVector3d(-.03, 0, .55), new IwVector3d(.03, 0, .55), out IwCurve yCurve);
			// Only the horizontal stroke needs the aspect scaling; the vertical stroke has zero X.
			yCurve.Transform(IwAxis2Placement.Identity, new IwVector3d(1.0 / aspectRatio, 1.0, 1.0));
			Global.ActiveViewport.AddTemporaryGeometry(yCurve, Color.Yellow, true);
			yCurve.Dispose();
		}
		/// <summary>
		/// Classifies a screen point by its arcball radius, e.g. 0.5 gives rotation, 1.1 panning
		/// and 1.3 screen rotation. A radius of exactly 1.0 counts as panning here.
		/// </summary>
		public ViewingOperationType GetViewingOperationType(int x, int y)
		{
			double radius;
			Arcball.ScreenToVector(x, y, out radius);

			if (radius < 1.0) { return ViewingOperationType.ArcBallRotation; }
			else if (radius > m_panRatio) { return ViewingOperationType.ScreenRotation; }
			else { return ViewingOperationType.Panning; }
		}

        public bool IsDynamic => Arcball.IsDynamic;

        //Called back from viewport, informing the camera that the mouse button has been pressed down.
        public void OnBegin(int x, int y, DynamicMode dynamicMode)
		{
			acceleration = 1.0;
			this.dynamicMode = dynamicMode;

			double radius;
			Arcball.OnBegin(x, y, out radius);
			// Switches to panning only for radii strictly between 1.0 and 1.2 when no mode was
			// requested, so an exactly 1.0 press is not treated as panning.
			if (radius > 1.0 && radius < m_panRatio && dynamicMode == DynamicMode.None)
				this.dynamicMode = DynamicMode.Panning;

			// Copies the placement so later edits to the live placement do not change the
			// snapshot.
			oldCameraPlacement = new IwAxis2Placement(cameraDefinition.CameraPlacement);
		}

		//Zoom for orthographic. Only ever called for ortho!!
		public void MouseWheel(int clicks, int x, int y, bool originOffset)
		{
            if (IsPerspectiveProjection) return;//Ignore here
			// Offset mode slides the camera along its Z axis by 0.1 percent of the larger view
			// half-extent per click.
			if (originOffset)
			{
				float diameter = (float)ViewPlaneRadius;
				float vertDiameter = diameter / (float)cameraDefinition.AspectRatio;
				float nudge = Math.Max(diameter, vertDiameter) * 0.001F;
				cameraDefinition.CameraPlacement.Translate(cameraDefinition.CameraPlacement.ZAxis * clicks * nudge);
			}
			else //Actually zoom in ortho
			{
				IwVector3d point1 = Global.ActiveViewport.GetViewPlaneWorldPoint(x, y);
				// Each click changes the distance by 0.2 percent, e.g. 10 clicks at distance 100
				// give 102; negative clicks shrink it. The ortho extent follows through
				// ViewPlaneRadius.
				double zoomScale = 0.002f * clicks;

				//scale the target distance by the mouse wheel.
				cameraDefinition.TargetDistance += zoomScale * cameraDefinition.TargetDistance;

				//clam target distance such that the camera origin is not the same as the eye point.
				if (cameraDefinition.TargetDistance < 10.0 * IwMath.EffectiveZero)
					cameraDefinition.TargetDistance = 10.0 * IwMath.EffectiveZero;

				// Sampling the cursor's world point before and after the change and panning by the
				// in-plane difference keeps the point under the cursor fixed.
				IwVector3d point2 = Global.ActiveViewport.GetViewPlaneWorldPoint(x, y);
				IwAssert.IsTrue(!double.IsNaN(point2.x));
				IwVector3d deltaVector = point1 - point2;
				IwVector3d panVector = deltaVector.ProjectToPlane(-cameraDefinition.CameraPlacement.ZAxis);
				IwAxis2Placement camPlacement = cameraDefinition.CameraPlacement;
				camPlacement.Translate(panVector);
				cameraDefinition.CameraPlacement = camPlacement;
			}
		}

		/// <summary>
		/// The eye lies on the placement's positive Z side of the target, which is why the view
		/// matrices use negative Z as the view direction.
		/// </summary>
		public IwVector3d EyePoint
		{
			get
			{
				IwAxis2Placement cameraPlacement = cameraDefinition.CameraPlacement;
				IwVector3d eye = cameraPlacement.Origin + cameraDefinition.TargetDistance * cameraDefinition.CameraPlacement.ZAxis;
				return eye;
			}
		}

		public IwVector3d LookAtPoint
		{
			get { return cameraDefinition.CameraPlacement.Origin; }
		}

		public IwVector3d UpVector
		{
			get { return cameraDefinition.CameraPlacement.YAxis; }
		}

		/// <summary>
		/// Half the view-plane width at the target distance, e.g. a 90 degree angle at distance 10
		/// gives 10. It also sets the orthographic extent.
		/// </summary>
		public double ViewPlaneRadius
		{
			get { return Math.Tan(IwMath.DegreesToRadians(cameraDefinition.ViewAngleDeg) / 2.0) * cameraDefinition.TargetDistance; }
		}

		/// <summary>
		/// A height of zero makes the float division give an infinite or NaN aspect ratio.
		/// </summary>
		public void SetWindow(int width, int height)
		{
			windowWidth = width;
			windowHeight = height;
			cameraDefinition.AspectRatio = (double)((float)width / (float)height);
		}

		public SlimDX.Matrix GetViewTransform()
		{
			SlimDX.Vector3 target = LookAtPoint.GetSlimDXVector3();
			SlimDX.Vector3 eye = EyePoint.GetSlimDXVector3();
			SlimDX.Vector3 up = cameraDefinition.CameraPlacement.YAxis.GetSlimDXVector3();
			return SlimDX.Matrix.LookAtRH(eye, target, up);
		}

		/// <summary>
		/// Rows are the camera axes, and each translation is minus that axis dotted with the eye,
		/// so the eye maps to the origin.
		/// </summary>
		public IwMatrix GetViewTransform64()
		{
			IwMatrix view = new IwMatrix(4, 4);
			IwAxis2Placement cameraAxisPlace = CameraPlacement;

			view.MakeIdentity();
			IwVector3d x = cameraAxisPlace.XAxis;
			view[0, 0] = x.x;
			view[0, 1] = x.y;
			view[0, 2] = x.z;
			view[0, 3] = -x.Dot(EyePoint);
			IwVector3d y = cameraAxisPlace.YAxis;
			view[1, 0] = y.x;
			view[1, 1] = y.y;
			view[1, 2] = y.z;
			view[1, 3] = -y.Dot(EyePoint);
			IwVector3d z = -cameraAxisPlace.ZAxis;
			view[2, 0] = z.x;
			view[2, 1] = z.y;
			view[2, 2] = z.z;
			view[2, 3] = -z.Dot(EyePoint);
			return view;
		}

		/// <summary>
		/// Transposes the axes into columns and puts the eye in the last column; this inverts
		/// GetViewTransform64 while the axes are orthonormal.
		/// </summary>
		public IwMatrix GetViewInverseTransform64()
		{
			IwMatrix view = new IwMatrix(4, 4);
			IwAxis2Placement cameraAxisPlace = CameraPlacement;

			view.MakeIdentity();
			IwVector3d x = cameraAxisPlace.XAxis;
			view[0, 0] = x.x;
			view[1, 0] = x.y;
			view[2, 0] = x.z;
			IwVector3d y = cameraAxisPlace.YAxis;
			view[0, 1] = y.x;
			view[1, 1] = y.y;
			view[2, 1] = y.z;
			IwVector3d z = -cameraAxisPlace.ZAxis;
			view[0, 2] = z.x;
			view[1, 2] = z.y;
			view[2, 2] = z.z;
			view[0, 3] = EyePoint.x;
			view[1, 3] = EyePoint.y;
			view[2, 3] = EyePoint.z;
			return view;
		}

		public SlimDX.Matrix GetProjectionTransform()
		{
			if (IsPerspectiveProjection)
			{
				return SlimDX.Matrix.PerspectiveFovRH(
						(float)IwMath.DegreesToRadians(cameraDefinition.ViewAngleDeg),
						(float)cameraDefinition.AspectRatio,
						GetNearClip(),
						GetFarClip());
			}
			else
			{
				// Despite the names, these are half-extents: the ortho box is twice
				// ViewPlaneRadius wide and that divided by the aspect ratio high.
				var horizDiameter = (float)ViewPlaneRadius;
				var vertDiameter = horizDiameter / (float)cameraDefinition.AspectRatio;

				return SlimDX.Matrix.OrthoRH(horizDiameter * 2f, vertDiameter * 2f, GetNearClip(), GetFarClip());
			}
		}

		/// <summary>
		/// In ortho, the near plane lies far behind the eye, e.g. half-extent 5 and aspect 1 give a
		/// box of 50, near at -500 and far at 50, so geometry behind the eye still draws.
		/// </summary>
		public float GetNearClip()
		{
			if (IsPerspectiveProjection) { return (float)(cameraDefinition.ClipPlanes.Min); }

			var horizDiameter = (float)ViewPlaneRadius;
			var vertDiameter = horizDiameter / (float)cameraDefinition.AspectRatio;
			var boxDiameter = Math.Max(horizDiameter, vertDiameter) * 10f;//Viewport diameter is diagonal distance of box containing the geom (roughly)					
			return -boxDiameter * 10f;
		}

		public float GetFarClip()
		{
			if (IsPerspectiveProjection) { return (float)(cameraDefinition.ClipPlanes.Max); }

			var horizDiameter = (float)ViewPlaneRadius;
			var vertDiameter = horizDiameter / (float)cameraDefinition.AspectRatio;
			var boxDiameter = Math.Max(horizDiameter, vertDiameter) * 10f;//Viewport diameter is diagonal distance of box containing the geom (roughly)					
			return boxDiameter;
		}

		public IwMatrix GetProjectionTransform64()
		{
			IwMatrix projection = new IwMatrix(4, 4);

			projection.MakeIdentity();
			double angleRad = IwMath.DegreesToRadians(cameraDefinition.ViewAngleDeg);

			float horizDiameter = 2.0f * (float)ViewPlaneRadius;
			float vertDiameter = horizDiameter / (float)cameraDefinition.AspectRatio;

			if (IsPerspectiveProjection)
			{
				// Column-vector perspective matrix: the 1.0 at row 3, column 2 copies view depth
				// into W for the divide.
				projection[0, 0] = 2.0 * cameraDefinition.ClipPlanes.Min / horizDiameter;
				projection[1, 1] = 2.0 * cameraDefinition.ClipPlanes.Min / vertDiameter;
				projection[2, 2] = cameraDefinition.ClipPlanes.Max / (cameraDefinition.ClipPlanes.Max - cameraDefinition.ClipPlanes.Min);
				projection[3, 2] = 1.0;
				projection[2, 3] = -projection[2, 2] * cameraDefinition.ClipPlanes.Min;
				projection[3, 3] = 0.0;
			}
			else//Orthographic
			{
				float boxDiameter = Math.Max(horizDiameter, vertDiameter) * 10f;
				projection[0, 0] = 2.0f / horizDiameter;
				projection[1, 1] = 2.0f / vertDiameter;
				projection[2, 2] = 1.0f / (-boxDiameter * 2.0f);
				projection[2, 3] = 0.5f;
			}

			return projection;
		}

		/// <summary>
		/// Only the orthographic inverse is built; perspective throws NotSupportedException.
		/// </summary>
		public IwMatrix GetProjectionInverseTransform64()
		{
			IwMatrix mat = new IwMatrix(4, 4);

			mat.MakeIdentity();
			double angleRad = IwMath.DegreesToRadians(cameraDefinition.ViewAngleDeg);

			float horizDiameter = 2.0f * (float)ViewPlaneRadius;
			float vertDiameter = horizDiameter / (float)cameraDefinition.AspectRatio;

			if (IsPerspectiveProjection)
				throw new NotSupportedException();

			float boxDiameter = Math.Max(horizDiameter, vertDiameter) * 10f;
			mat[0, 0] = horizDiameter / 2.0f;
			mat[1, 1] = vertDiameter / 2.0f;
			mat[2, 2] = -boxDiameter * 2.0f;
			mat[2, 3] = boxDiameter;

			return mat;
		}

		/// <summary>
		/// SetWindow runs first so the aspect ratio and ViewPlaneRadius are current before the
		/// arcball and projection use them.
		/// </summary>
		public void SetupDXViewMatrices(int viewportWidth, int viewportHeight)
		{
			SetWindow(viewportWidth, viewportHeight);
			Arcball.SetWindow(viewportWidth, viewportHeight, (float)ViewPlaneRadius);

			Global.Device.SetTransform(TransformState.View, GetViewTransform());
			Global.Device.SetTransform(TransformState.Projection, GetProjectionTransform());
			Global.Device.SetTransform(TransformState.World, SlimDX.Matrix.Identity);
		}
	}
}
