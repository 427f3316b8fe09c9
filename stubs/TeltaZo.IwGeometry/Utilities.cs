// Stand-in for TeltaZo.IwGeometry (outside geometry kernel): closed-form geometry helpers (IwGU),
// oriented boxes, debug drawing hooks (Gfx), the immediate-mode graphics interface and small
// parameter holders for deformers, smoothing and vertex movement.
using System;
using System.Drawing;

namespace TeltaZo.IwGeometry
{
    /// <summary>Geometry utilities: lines, planes, segments and barycentric weights.</summary>
    public class IwGU
    {
        /// <summary>Closest point to 'point' on the line p0 + t * dir.</summary>
        public static IwVector3d LineClosestPoint(IwVector3d p0, IwVector3d dir, IwVector3d point, out double t)
        {
            double dd = dir.Dot(dir);
            t = dd > 0.0 ? (point - p0).Dot(dir) / dd : 0.0;
            return p0 + t * dir;
        }

        public static IwVector3d LineClosestPoint(IwVector3d p0, IwVector3d dir, IwVector3d point) =>
            LineClosestPoint(p0, dir, point, out double _);

        /// <summary>Distance from 'point' to the line p0 + t * dir.</summary>
        public static void LinePointDistance(IwVector3d p0, IwVector3d dir, IwVector3d point, out double distance)
        {
            distance = LineClosestPoint(p0, dir, point).DistanceBetween(point);
        }

        /// <summary>Intersection p0 + t * dir with the plane; false (and parallel = true) when parallel.</summary>
        public static bool LinePlaneIntersect(IwVector3d p0, IwVector3d dir, IwVector3d planePoint, IwVector3d planeNormal,
            out double t, out bool parallel)
        {
            double denominator = dir.Dot(planeNormal);
            parallel = Math.Abs(denominator) <= IwMath.EffectiveZero * Math.Max(1.0, dir.Length() * planeNormal.Length());
            t = parallel ? 0.0 : (planePoint - p0).Dot(planeNormal) / denominator;
            return !parallel;
        }

        /// <summary>Parameters of the closest points of the lines p0 + t0 * d0 and p1 + t1 * d1.</summary>
        public static void LineLineClosestPoint(IwVector3d p0, IwVector3d d0, IwVector3d p1, IwVector3d d1, out double t0, out double t1)
        {
            IwVector3d w = p0 - p1;
            double a = d0.Dot(d0), b = d0.Dot(d1), c = d1.Dot(d1), d = d0.Dot(w), e = d1.Dot(w);
            double den = a * c - b * b;
            if (Math.Abs(den) <= IwMath.EffectiveZero * Math.Max(1.0, a * c))
            {
                t0 = 0.0;
                t1 = c > 0.0 ? e / c : 0.0;
                return;
            }
            t0 = (b * e - c * d) / den;
            t1 = (a * e - b * d) / den;
        }

        /// <summary>Distance from 'point' to the segment [start, end] and the segment parameter (0..1).</summary>
        public static void SegmentPointDistance(IwVector3d start, IwVector3d end, IwVector3d point, out double distance, out double t)
        {
            SegmentPointDistanceSquared(start, end, point, out double d2, out t);
            distance = Math.Sqrt(d2);
        }

        public static void SegmentPointDistanceSquared(IwVector3d start, IwVector3d end, IwVector3d point, out double distanceSquared, out double t)
        {
            LineClosestPoint(start, end - start, point, out t);
            t = Math.Max(0.0, Math.Min(1.0, t));
            distanceSquared = (start + t * (end - start)).DistanceBetweenSquared(point);
        }

        /// <summary>Closest points of two segments: count is 1 and the arrays hold the parameters (0..1)
        /// and the squared distance, or 0 when they are farther apart than the tolerance.</summary>
        public static void SegmentSegmentClosestPoint(IwVector3d s0, IwVector3d e0, IwVector3d s1, IwVector3d e1, double tolerance,
            out int count, double[] t0s, double[] t1s, double[] distancesSquared)
        {
            LineLineClosestPoint(s0, e0 - s0, s1, e1 - s1, out double t0, out double t1);
            t0 = Math.Max(0.0, Math.Min(1.0, t0));
            SegmentPointDistanceSquared(s1, e1, s0 + t0 * (e0 - s0), out double _, out t1);
            SegmentPointDistanceSquared(s0, e0, s1 + t1 * (e1 - s1), out double d2, out t0);
            count = d2 <= tolerance * tolerance ? 1 : 0;
            if (count == 1)
            {
                t0s[0] = t0;
                t1s[0] = t1;
                distancesSquared[0] = d2;
            }
        }

        /// <summary>Intersection of the line start + t * dir with the segment [s, e] within the tolerance:
        /// count is 1 and distances[0] the line parameter, or 0.</summary>
        public static void LineSegmentIntersect(IwVector3d start, IwVector3d dir, IwVector3d s, IwVector3d e, double tolerance,
            out int count, double[] distances)
        {
            LineLineClosestPoint(start, dir, s, e - s, out double t, out double u);
            u = Math.Max(0.0, Math.Min(1.0, u));
            IwVector3d onSegment = s + u * (e - s);
            LineClosestPoint(start, dir, onSegment, out t);
            count = (start + t * dir).DistanceBetween(onSegment) <= tolerance ? 1 : 0;
            if (count == 1)
                distances[0] = t;
        }

        /// <summary>Line parameter of the point of p0 + t * dir closest to the box's z axis (the box is
        /// unbounded along z; its x and y half-sizes do not move that point).</summary>
        public static void LineInfiniteBoxClosestPoint(IwVector3d p0, IwVector3d dir, IwAxis2Placement box, double xHalfSize,
            double yHalfSize, out double t)
        {
            LineLineClosestPoint(p0, dir, box.Origin, box.ZAxis, out t, out double _);
        }

        public static void VectorProjectToPlane(IwVector3d vector, IwVector3d planeNormal, out IwVector3d projected)
        {
            double nn = planeNormal.Dot(planeNormal);
            projected = nn > 0.0 ? vector - (vector.Dot(planeNormal) / nn) * planeNormal : vector;
        }

        public static void PointProjectToPlane(IwVector3d point, IwVector3d planePoint, IwVector3d planeNormal, out IwVector3d projected)
        {
            VectorProjectToPlane(point - planePoint, planeNormal, out IwVector3d v);
            projected = planePoint + v;
        }

        /// <summary>Side of the plane (through planePoint, normal planeNormal) the point lies on.</summary>
        public static IwPointClassification PlaneClassifyPoint(IwVector3d planePoint, IwVector3d planeNormal, IwVector3d point, double tolerance)
        {
            double n = planeNormal.Length();
            double d = n > 0.0 ? (point - planePoint).Dot(planeNormal) / n : 0.0;
            return d > tolerance ? IwPointClassification.ABOVE : d < -tolerance ? IwPointClassification.BELOW : IwPointClassification.ON;
        }

        /// <summary>Coordinates of the point along the placement's x and y axes.</summary>
        public static IwVector2d PlaneDropPoint(IwAxis2Placement plane, IwVector3d point)
        {
            IwVector3d d = point - plane.Origin;
            return new IwVector2d(d.Dot(plane.XAxis), d.Dot(plane.YAxis));
        }

        public static void BubbleSortDoubleArray(IwTArray<double> values)
        {
            for (int i = 0; i < values.Size; i++)
                for (int j = 0; j < values.Size - 1 - i; j++)
                    if (values[j] > values[j + 1])
                    {
                        double t = values[j];
                        values[j] = values[j + 1];
                        values[j + 1] = t;
                    }
        }

        /// <summary>Barycentric weights of the point in the triangle of the first three points
        /// (its projection onto their plane).</summary>
        public static void ComputeBaryCentricWeights(IwVector3d point, IwTArray<IwVector3d> corners, IwTArray<double> weights)
        {
            weights.ReSet();
            if (corners.Size < 3)
                return;
            IwVector3d a = corners[0], b = corners[1], c = corners[2];
            IwVector3d v0 = b - a, v1 = c - a, v2 = point - a;
            double d00 = v0.Dot(v0), d01 = v0.Dot(v1), d11 = v1.Dot(v1), d20 = v2.Dot(v0), d21 = v2.Dot(v1);
            double den = d00 * d11 - d01 * d01;
            double v = den != 0.0 ? (d11 * d20 - d01 * d21) / den : 0.0;
            double w = den != 0.0 ? (d00 * d21 - d01 * d20) / den : 0.0;
            weights.Add(1.0 - v - w);
            weights.Add(v);
            weights.Add(w);
        }

        public static IwVector3d ComputeBaryCentricCoordinate(IwTArray<IwVector3d> corners, IwTArray<double> weights)
        {
            IwVector3d p = IwVector3d.Zero;
            for (int i = 0; i < Math.Min(corners.Size, weights.Size); i++)
                p += weights[i] * corners[i];
            return p;
        }
    }

    /// <summary>Another name of the geometry utilities.</summary>
    public class IwGeomUtilities : IwGU
    {
    }

    /// <summary>Box with its own orthonormal basis: an interval along each basis axis (in basis coordinates).</summary>
    public class IwPseudoBox
    {
        private IwVector3d m_x = IwVector3d.UnitX, m_y = IwVector3d.UnitY, m_z = IwVector3d.UnitZ;
        private IwExtent1d m_u, m_v, m_w;

        public IwPseudoBox()
        {
            Init();
        }

        public void Init()
        {
            m_u = new IwExtent1d(double.MaxValue, -double.MaxValue);
            m_v = new IwExtent1d(double.MaxValue, -double.MaxValue);
            m_w = new IwExtent1d(double.MaxValue, -double.MaxValue);
        }

        public void SetBasis(IwVector3d x, IwVector3d y, IwVector3d z)
        {
            m_x = x;
            m_y = y;
            m_z = z;
            m_x.Unitize();
            m_y.Unitize();
            m_z.Unitize();
        }

        public void SetIntervals(IwExtent1d u, IwExtent1d v, IwExtent1d w)
        {
            m_u = new IwExtent1d(u.Min, u.Max);
            m_v = new IwExtent1d(v.Min, v.Max);
            m_w = new IwExtent1d(w.Min, w.Max);
        }

        public void AddPoint3d(IwVector3d p)
        {
            Grow(m_u, p.Dot(m_x));
            Grow(m_v, p.Dot(m_y));
            Grow(m_w, p.Dot(m_z));
        }

        private static void Grow(IwExtent1d e, double value)
        {
            e.Min = Math.Min(e.Min, value);
            e.Max = Math.Max(e.Max, value);
        }

        public bool ContainsPoint3d(IwVector3d p, double tolerance)
        {
            return In(m_u, p.Dot(m_x), tolerance) && In(m_v, p.Dot(m_y), tolerance) && In(m_w, p.Dot(m_z), tolerance);
        }

        private static bool In(IwExtent1d e, double value, double tolerance) => value >= e.Min - tolerance && value <= e.Max + tolerance;

        /// <summary>Distance from the point to the box (0 inside) and the closest box point.</summary>
        public double DistanceToPoint(IwVector3d p, out IwVector3d closest)
        {
            double u = Clamp(m_u, p.Dot(m_x)), v = Clamp(m_v, p.Dot(m_y)), w = Clamp(m_w, p.Dot(m_z));
            closest = u * m_x + v * m_y + w * m_z;
            return closest.DistanceBetween(p);
        }

        private static double Clamp(IwExtent1d e, double value) => e.Min > e.Max ? value : Math.Max(e.Min, Math.Min(e.Max, value));
    }

    public static class IwNurbsMath
    {
        /// <summary>Transpose of a 4x4 matrix.</summary>
        public static IwMatrix Transpose(IwMatrix m)
        {
            var t = new IwMatrix(4, 4);
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    t[i, j] = m[j, i];
            return t;
        }
    }

    /// <summary>Debug drawing: forwards points and lines, in the current colour, to the callbacks a viewer sets.</summary>
    public static class Gfx
    {
        public delegate void DrawLineCallback(IwVector3d start, IwVector3d end, Color color);
        public delegate void DrawPolyLineCallback(IwTArray<IwVector3d> points, Color color);
        public delegate void DrawTriangleFanCallback(IwTArray<IwVector3d> points, Color color);
        public delegate void DrawPointsCallback(IwTArray<IwVector3d> points, Color color);
        public delegate void DrawPointCallback(IwVector3d point, Color color);
        public delegate void EraseDebugWindowCallback();
        public delegate void CenterViewCallback(bool doCentering, IwVector3d center, double radius);
        public delegate void ZoomAllDebugWindowCallback();
        public delegate void HighPrecisionViewCenteringCallback(bool doCentering, IwVector3d center, double radius);
        public delegate void ShowDebugWindowCallback(bool center);
        public delegate void DrawDebugWindowCallback(bool printScreen, bool center);

        public static DrawLineCallback DrawLineEvent;
        public static DrawPolyLineCallback DrawPolyLineEvent;
        public static DrawTriangleFanCallback DrawTriangleFanEvent;
        public static DrawPointsCallback DrawPointsEvent;
        public static DrawPointCallback DrawPointEvent;
        public static EraseDebugWindowCallback EraseDebugWindowEvent;
        public static CenterViewCallback CenterViewEvent;
        public static ZoomAllDebugWindowCallback ZoomAllDebugWindowEvent;
        public static HighPrecisionViewCenteringCallback HighPrecisionViewCenteringEvent;
        public static ShowDebugWindowCallback ShowDebugWindowEvent;
        public static DrawDebugWindowCallback DrawDebugWindowEvent;

        private static readonly Color[] s_palette =
            { Color.Red, Color.Green, Color.Blue, Color.Yellow, Color.Cyan, Color.Magenta, Color.Orange, Color.Purple };
        private static int s_paletteIndex = -1;

        public static Color CurrentColor { get; private set; } = Color.White;

        public static void SetColor(Color color) => CurrentColor = color;
        public static void Red() => CurrentColor = Color.Red;
        public static void Blue() => CurrentColor = Color.Blue;
        public static void Yellow() => CurrentColor = Color.Yellow;

        /// <summary>Moves the current colour to the next one of a fixed palette.</summary>
        public static void ChangeCurrentColor()
        {
            s_paletteIndex = (s_paletteIndex + 1) % s_palette.Length;
            CurrentColor = s_palette[s_paletteIndex];
        }

        public static void DrawLine(IwVector3d start, IwVector3d end) => DrawLineEvent?.Invoke(start, end, CurrentColor);
        public static void DrawPoint(IwVector3d point) => DrawPointEvent?.Invoke(point, CurrentColor);
        public static void DrawPoints(IwTArray<IwVector3d> points) => DrawPointsEvent?.Invoke(points, CurrentColor);
        public static void DrawPolyLine(IwTArray<IwVector3d> points) => DrawPolyLineEvent?.Invoke(points, CurrentColor);
    }

    /// <summary>Short names for debug drawing: e erases and s shows the debug window, red and black set the colour.</summary>
    public static class g
    {
        public static void e() => Gfx.EraseDebugWindowEvent?.Invoke();
        public static void s() => Gfx.ShowDebugWindowEvent?.Invoke(false);
        public static void red() => Gfx.Red();
        public static void black() => Gfx.SetColor(Color.Black);
    }

    /// <summary>Immediate-mode graphics interface. There is no graphics context here: drawing and state
    /// calls do nothing, queries answer for the default state, and projection is computed.</summary>
    public static class IwgfxInterface
    {
        public static void DrawStaticPoint(IwVector3d point, IwVector3d color) { }
        public static void DrawStaticLine(IwVector3d start, IwVector3d end, IwVector3d color) { }
        public static bool IsUsingShaders(bool forGizmo) => false;
        public static void EnableTransparency(bool enable, bool depthWrite) { }
        public static void EnableCulling() { }
        public static void DisableCulling() { }
        public static void CullCW() { }
        public static void CullCCW() { }
        public static void EnableZBuffer() { }
        public static void DisableZBuffer() { }
        public static void ClearZBuffer() { }
        public static bool OpenGLErrorOccurred() => false;
        public static int GetViewportWidth() => 0;
        public static int GetViewportHeight() => 0;

        /// <summary>The default (identity) model-view matrix, column-major.</summary>
        public static void GetModelViewMatrix(double[] matrix) => Identity(matrix);

        /// <summary>The default (identity) projection matrix, column-major.</summary>
        public static void GetProjectionMatrix(double[] matrix) => Identity(matrix);

        private static void Identity(double[] m)
        {
            for (int i = 0; i < 16; i++)
                m[i] = i % 5 == 0 ? 1.0 : 0.0;
        }

        /// <summary>Window coordinates of a point for column-major model-view and projection matrices
        /// and a viewport (x, y, width, height); depth in 0..1.</summary>
        public static IwVector3d ProjectWorldToScreen(IwVector3d p, double[] modelView, double[] projection, int[] viewport)
        {
            double[] eye = Multiply(modelView, new[] { p.x, p.y, p.z, 1.0 });
            double[] clip = Multiply(projection, eye);
            if (clip[3] == 0.0)
                return IwVector3d.Zero;
            double x = clip[0] / clip[3], y = clip[1] / clip[3], z = clip[2] / clip[3];
            return new IwVector3d(viewport[0] + viewport[2] * (x + 1.0) / 2.0, viewport[1] + viewport[3] * (y + 1.0) / 2.0, (z + 1.0) / 2.0);
        }

        private static double[] Multiply(double[] m, double[] v)
        {
            var r = new double[4];
            for (int i = 0; i < 4; i++)
                r[i] = m[i] * v[0] + m[4 + i] * v[1] + m[8 + i] * v[2] + m[12 + i] * v[3];
            return r;
        }
    }

    /// <summary>Taper deformation settings (nothing here reads them).</summary>
    public class IwTaperDeformer
    {
        public IwTaperDeformer() { }

        public IwTaperDeformer(IwAxis2Placement placement, IwVector3d axis, IwAxis2Placement gizmoPlacement, IwVector3d center,
            double amount, double curveAmount, IwTaperAxisToggle axisToggle, IwCurveType curveType) { }
    }

    /// <summary>How vertices are to be moved by an extrusion.</summary>
    public class IwVertexMovementDescription
    {
        public IwVertexMovementDescription(IwMovementType movementType) { }

        public IwNormalComputationType NormalType { get; set; }
        public double FirstMovementDistance { get; set; }
        public IwMagnitudeType MagnitudeType { get; set; }
    }

    /// <summary>Mesh smoothing settings, kept as given.</summary>
    public class IwSmoothingData
    {
        public double m_dMinSmoothingRatio;
        public double m_dSmoothingStepSize;
        public int m_lSmoothingPasses;
        public int m_lSmoothingTechnique;
    }
}
