/*
 * Turns mouse drags over the active viewport into a view rotation or a pan. Screen pixels are
 * mapped through the viewport's view plane onto a virtual unit hemisphere in ScreenToVector. The
 * rotation that carries the press point to the current point becomes the current quaternion, which
 * RotationMatrix reads back. Callers use SetWindow first so the window size is known, then OnBegin
 * on press, OnMove on each move and OnEnd on release. OnMove with panning set instead stores two
 * view-plane world points whose difference is PanVector, and Spin keeps turning after release
 * using the rotation held before the latest move.
 */
using System;
using System.Drawing;
using TeltaZo.IwGeometry;
using Power = TeltaZo.Power;

namespace TeltaZo.Platform
{
  /// <summary>
  /// downPt and currentPt hold hemisphere points while rotating but world points while panning, so
  /// PanVector only gives a view-plane offset after a panning OnMove.
  /// </summary>
  [Serializable]
  public class ArcBall
  {
    private SlimDX.Vector2 center = new SlimDX.Vector2();
    private SlimDX.Quaternion downQuat = new SlimDX.Quaternion();
    /// <summary>
    /// Rotation from the press point to the latest point of the current drag; OnBegin sets it back
    /// to identity, so it never accumulates across drags.
    /// </summary>
    private SlimDX.Quaternion nowQuat = new SlimDX.Quaternion();
    /// <summary>
    /// Value nowQuat had before the latest rotating OnMove; Spin reads its angle and axis.
    /// </summary>
    private SlimDX.Quaternion lastQuat = new SlimDX.Quaternion();

    private SlimDX.Matrix rotation;
    private SlimDX.Matrix translation;
    private SlimDX.Matrix translationDelta;

    private IwVector3d downPt = new IwVector3d();
    private IwVector3d currentPt = new IwVector3d();

    private int width;
    private int height;
    private float m_radius;
    private bool isDragging;
    private bool isDynamic = true;

    /// <summary>
    /// Hemisphere radius as a fraction of ViewPlaneRadius; both Radius and ScreenToVector scale by
    /// it.
    /// </summary>
    private double dArcBallSize = 0.75;

    private Point m_lastMousePosition;
    private Point previousPoint;
    private bool m_spinning;

    public Point LastMousePosition
    {
      get { return m_lastMousePosition; }
    }

    public SlimDX.Matrix RotationMatrix
    {
      // Rebuilt from nowQuat on every read and also cached in the rotation field.
      get { return rotation = SlimDX.Matrix.RotationQuaternion(nowQuat); }
    }

    public SlimDX.Matrix TranslationMatrix
    {
      get { return translation; }
    }

    public SlimDX.Matrix TranslationDeltaMatrix
    {
      get { return translationDelta; }
    }

    public bool IsBeingDragged
    {
      get { return isDragging; }
    }

    public SlimDX.Quaternion CurrentQuaternion
    {
      get { return nowQuat; }
      set { nowQuat = value; }
    }

    public bool Spinning
    {
      get { return m_spinning; }
      set { m_spinning = value; }
    }

    public bool IsDynamic
    {
      get { return isDynamic; }
    }

    public IwVector3d PanVector
    {
      get
      {
        IwVector3d temp;
        IwVector3d.Subtract(ref downPt, ref currentPt, out temp);
        return temp;
      }
    }

    public static string QuaternionToString(SlimDX.Quaternion quaternion)
    {
      IwVector3d tmpAxis = quaternion.Axis.GetIwVector3d();
      // An identity quaternion has a zero axis, so the axis is unitized only when its length is
      // not effectively zero.
      if (tmpAxis.LengthSquared() > IwMath.EffectiveZeroSquared)
      {
        tmpAxis.Unitize();
      }
      double tmpAngle = quaternion.Angle;

      return string.Format("Quat Axis = {0},{1},{2}  Angle = {3}", tmpAxis.x, tmpAxis.y, tmpAxis.z, tmpAngle);
    }

    public ArcBall()
    {
      Reset();
      downPt = IwVector3d.Zero;
      currentPt = IwVector3d.Zero;
    }

    /// <summary>
    /// The rate is eight times lastQuat's angle per unit of elapsedTime; an angle of 0.1 and
    /// elapsedTime 0.5 give 0.1*8*0.5 = 0.4 radians. nowQuat is replaced rather than multiplied, so
    /// each call sets the rotation for that elapsed time.
    /// </summary>
    public void Spin(double elapsedTime)
    {
      double scaler = lastQuat.Angle*8;
      double rotationAngle = scaler*elapsedTime;
      SlimDX.Vector3 rotationAxis = lastQuat.Axis;
      rotationAxis.Normalize();
      nowQuat = SlimDX.Quaternion.RotationAxis(rotationAxis, (float) rotationAngle);
    }

    /// <summary>
    /// Leaves lastQuat, downPt, currentPt and the window size untouched.
    /// </summary>
    public void Reset()
    {
      downQuat = SlimDX.Quaternion.Identity;
      nowQuat = SlimDX.Quaternion.Identity;
      rotation = SlimDX.Matrix.Identity;
      translation = SlimDX.Matrix.Identity;
      translationDelta = SlimDX.Matrix.Identity;
      isDragging = false;
      m_radius = 1.0f;
    }

    // change a view plane distance to a screen point offset
    public Point ViewPlaneToScreen(Point viewPlanePoint)
    {
      // mimic from ScreenToViewPlane
      IwAxis2Placement cameraPlacement = Global.ActiveViewport.CameraPlacement;
      // Reverses ScreenToViewPlane: view-plane coordinates become a world point in the camera's
      // plane.
      IwVector3d worldPosition = cameraPlacement.Origin +
        cameraPlacement.GetXAxis()*viewPlanePoint.X +
        cameraPlacement.GetYAxis()*viewPlanePoint.Y;
      IwMatrix modelTransform = new IwMatrix();
      modelTransform.MakeIdentity();
      Viewport viewport = Global.ActiveViewport;
      // An identity model transform means only the camera's view and projection apply; the
      // projected x and y are then truncated to whole pixels.
      worldPosition = worldPosition.Project(viewport.Height, viewport.Width, modelTransform,
                                            viewport.Camera.GetViewTransform64(),
                                            viewport.Camera.GetProjectionTransform64());
      Point screenPoint = new Point((int) worldPosition.x, (int) worldPosition.y);

      return screenPoint;
    }

    public IwVector3d ScreenToViewPlane(int screenPointX, int screenPointY)
    {
      // find world point on current view plane
      IwVector3d wp = Global.ActiveViewport.GetViewPlaneWorldPoint(screenPointX, screenPointY);
      IwAxis2Placement cameraPlacement = Global.ActiveViewport.CameraPlacement;

      IwVector3d viewPlanePoint = new IwVector3d();
      viewPlanePoint.z = (double) 0;
      IwVector3d tmp = wp;
      // Coordinates are measured from the camera origin along the camera's X and Y axes, so the
      // result lies in view-plane space with z always 0.
      IwVector3d tmp2 = tmp - cameraPlacement.GetOrigin();
      viewPlanePoint.x = (double) tmp2.Dot(cameraPlacement.GetXAxis());
      viewPlanePoint.y = (double) tmp2.Dot(cameraPlacement.GetYAxis());

      return viewPlanePoint;
    }

    public double ViewPlaneRadius()
    {
      // Uses the smaller view-plane distance from the window centre to the top-middle and
      // right-middle pixels. Before SetWindow, width and height are 0, all three pixels coincide
      // and the assertion on a zero length fails.
      IwVector3d center = ScreenToViewPlane(width/2, height/2);
      IwVector3d top = ScreenToViewPlane(width/2, height);
      IwVector3d side = ScreenToViewPlane(width, height/2);

      IwVector3d temp;
      IwVector3d.Subtract(ref top, ref center, out temp);
      double topLen = temp.Length();
      IwVector3d.Subtract(ref side, ref center, out temp);
      double sideLen = temp.Length();

      double viewPlaneDeltaX = Math.Min(topLen, sideLen);
      IwAssert.IsTrue(viewPlaneDeltaX != 0.0);
      return viewPlaneDeltaX;
    }


    public double Radius()
    {
      return ViewPlaneRadius() * dArcBallSize;
    }

    /// <summary>
    /// Pixel coordinates are truncated to int. Inside the unit disc the point is lifted onto the
    /// hemisphere: x 0.6, y 0 gives z = sqrt(1 - 0.36) = 0.8. Outside it is pulled onto the rim: x
    /// 1.2, y 1.6 gives magnitude 4, scaled by 0.5 to (0.6, 0.8, 0). The out magnitude is the
    /// unclamped distance from the centre in hemisphere radii, here 2.
    /// </summary>
    public IwVector3d ScreenToVector(double screenPointX, double screenPointY, out double magnitude)
    {
      IwVector3d pointOnViewPlane = ScreenToViewPlane((int)screenPointX, (int)screenPointY);
      double viewPlaneDeltaX = ViewPlaneRadius();
      double x = pointOnViewPlane.x / (viewPlaneDeltaX * dArcBallSize);
      double y = pointOnViewPlane.y / (viewPlaneDeltaX * dArcBallSize);
      IwAssert.IsTrue(!double.IsInfinity(x));
      double z = (double)(0.0);
      magnitude = (x * x) + (y * y);
      if (magnitude > 1.0)
      {
        double norm = 1.0 / IwMath.Sqrt(magnitude);
        x *= norm;
        y *= norm;
      }
      else
      {
        z = (float)IwMath.Sqrt(1.0 - magnitude);
      }
      magnitude = (float)Math.Sqrt(magnitude);
      return new IwVector3d(x, y, z);
    }

    public void SetWindow(int width, int height, float radius)
    {
      this.width = width;
      this.height = height;
      m_radius = radius;
      // The radius is only stored and returned by GetWindow; the rotation math uses
      // ViewPlaneRadius instead.
      center = new SlimDX.Vector2(width/2.0f, height/2.0f);
    }

    public void SetWindow(int width, int height)
    {
      SetWindow(width, height, 2.0f);
    }

    public void GetWindow(out float viewportWidth, out float viewportHeight, out float viewportRadius)
    {
      viewportWidth = width;
      viewportHeight = height;
      viewportRadius = m_radius;
    }

    public static SlimDX.Quaternion QuaternionFromPointsOnArcBall(SlimDX.Vector3 from, SlimDX.Vector3 toVector)
    {
      // the cross product gives a direction perpendicular to both given vectors:
      // we will use it as the rotation axis
      float dotProduct = SlimDX.Vector3.Dot(from, toVector);
      // For unit inputs the quaternion (sin θ · axis, cos θ) rotates by 2θ, so the view turns
      // through twice the angle between the two hemisphere points.
      SlimDX.Vector3 crossProduct = SlimDX.Vector3.Cross(from, toVector);
      return new SlimDX.Quaternion(crossProduct.X, crossProduct.Y, crossProduct.Z, dotProduct);
    }

    public void OnBegin(int x, int y, out double magnitude)
    {
      // All rotation state, lastQuat included, returns to identity, so each drag starts fresh.
      downQuat = SlimDX.Quaternion.Identity;
      nowQuat = SlimDX.Quaternion.Identity;
      lastQuat = SlimDX.Quaternion.Identity;
      rotation = SlimDX.Matrix.Identity;
      translation = SlimDX.Matrix.Identity;
      translationDelta = SlimDX.Matrix.Identity;

      isDragging = true;
      downQuat = nowQuat;
      downPt = ScreenToVector(x, y, out magnitude);
      m_lastMousePosition.X = x;
      m_lastMousePosition.Y = y;
      previousPoint.X = x;
      previousPoint.Y = y;
    }

    public void OnMove(int x, int y, double t, bool panning)
    {
      if (panning && isDragging)
      {
        // panning continues the drag with new coordinates
        currentPt = Global.ActiveViewport.GetViewPlaneWorldPoint(x, y);
        // m_lastMousePosition is not updated in this branch, so the down point stays at the press
        // or the last rotating move.
        downPt = Global.ActiveViewport.GetViewPlaneWorldPoint(m_lastMousePosition.X, m_lastMousePosition.Y);
        return;
      }
      // otherwise just rotate the view
      if (isDragging)
      {
        double magnitude;
        currentPt = ScreenToVector(x, y, out magnitude);
        SlimDX.Quaternion tmpQuat = QuaternionFromPointsOnArcBall(downPt.GetSlimDXVector3(), currentPt.GetSlimDXVector3());
        // A NaN here means a hemisphere point was not finite.
        IwAssert.IsTrue(!float.IsNaN(tmpQuat.X));
        lastQuat = nowQuat;
        nowQuat = tmpQuat;
        m_lastMousePosition.X = x;
        m_lastMousePosition.Y = y;
      }
    }

    /// <summary>
    /// nowQuat and lastQuat are kept, so RotationMatrix and Spin still work after release.
    /// </summary>
    public void OnEnd()
    {
      isDragging = false;
    }

  }
}
