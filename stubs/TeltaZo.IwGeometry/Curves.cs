// Stand-in for TeltaZo.IwGeometry (outside geometry kernel): curves. A B-spline keeps its control
// points and knots and evaluates them exactly; lines, circles and Hermite curves evaluate in
// closed form. Tessellation, curve solving and curve joining are not done: they give empty results.
using System;

namespace TeltaZo.IwGeometry
{
    [Serializable]
    public class IwCurve : IwAObject
    {
        /// <summary>The parameter range of the curve.</summary>
        public virtual IwExtent1d NaturalInterval => new IwExtent1d(0.0, 0.0);

        public virtual void EvaluatePoint(double t, out IwVector3d point)
        {
            point = IwVector3d.Zero;
        }

        /// <summary>Point and first derivative (the derivative by central differences).</summary>
        public void Evaluate1st(double t, bool fromAbove, out IwVector3d point, out IwVector3d derivative)
        {
            EvaluatePoint(t, out point);
            IwExtent1d ivl = NaturalInterval;
            double h = Math.Max(ivl.GetLength(), 1.0) * 1.0e-6;
            double t0 = Math.Max(ivl.Min, t - h), t1 = Math.Min(ivl.Max, t + h);
            if (t1 - t0 <= 0.0)
            {
                derivative = IwVector3d.Zero;
                return;
            }
            EvaluatePoint(t0, out IwVector3d p0);
            EvaluatePoint(t1, out IwVector3d p1);
            derivative = (1.0 / (t1 - t0)) * (p1 - p0);
        }

        /// <summary>Length of the polyline through n + 1 equally spaced parameter values.</summary>
        public double ApproximateLength(IwExtent1d interval, int n)
        {
            n = Math.Max(1, n);
            double length = 0.0;
            EvaluatePoint(interval.Min, out IwVector3d prev);
            for (int i = 1; i <= n; i++)
            {
                EvaluatePoint(interval.Evaluate((double)i / n), out IwVector3d p);
                length += p.DistanceBetween(prev);
                prev = p;
            }
            return length;
        }

        public double ApproximateLength(int n) => ApproximateLength(NaturalInterval, n);

        public void Length(IwExtent1d interval, double tolerance, out double length)
        {
            length = ApproximateLength(interval, 1000);
        }

        /// <summary>Points at equal arc length over [t0, t1] (n + 1 points) and their parameters.</summary>
        public void EquallySpacedPoints(double t0, double t1, int n, double tolerance, IwTArray<IwVector3d> points, IwTArray<double> parameters)
        {
            points?.ReSet();
            parameters?.ReSet();
            if (n < 1)
                return;
            const int samples = 1000;
            var ts = new double[samples + 1];
            var lengths = new double[samples + 1];
            EvaluatePoint(t0, out IwVector3d prev);
            for (int i = 0; i <= samples; i++)
            {
                ts[i] = t0 + (t1 - t0) * i / samples;
                EvaluatePoint(ts[i], out IwVector3d p);
                lengths[i] = i == 0 ? 0.0 : lengths[i - 1] + p.DistanceBetween(prev);
                prev = p;
            }
            int k = 0;
            for (int j = 0; j <= n; j++)
            {
                double target = lengths[samples] * j / n;
                while (k < samples - 1 && lengths[k + 1] < target)
                    k++;
                double span = lengths[k + 1] - lengths[k];
                double f = span > 0.0 ? Math.Min(1.0, Math.Max(0.0, (target - lengths[k]) / span)) : 0.0;
                double t = ts[k] + f * (ts[k + 1] - ts[k]);
                EvaluatePoint(t, out IwVector3d point);
                points?.Add(point);
                parameters?.Add(t);
            }
        }

        public virtual void Transform(IwAxis2Placement placement, IwVector3d scale) { }

        /// <summary>The control polygon where the curve has one.</summary>
        public virtual void GetPolygon(IwExtent1d interval, IwTArray<IwVector3d> points) => points.ReSet();

        public virtual void GetKnots(IwTArray<double> knots) => knots.ReSet();

        /// <summary>Tessellation is not done here: the outputs stay empty.</summary>
        public void Tessellate(IwExtent1d interval, double chordHeight, double angleToleranceDeg, int flags,
            IwTArray<double> parameters, IwTArray<IwVector3d> points)
        {
            parameters?.ReSet();
            points?.ReSet();
        }

        public void Tessellate(IwExtent1d interval, double chordHeight, double angleToleranceDeg, int flags, IwTArray<double> parameters)
        {
            parameters?.ReSet();
        }

        public void GetTessellatedPointsForDrawing(double angleToleranceDeg, double chordHeight, IwTArray<IwVector3d> points) => points.ReSet();

        public void GetTessellatedPointsForDrawing(IwTArray<IwVector3d> points) => points.ReSet();

        /// <summary>Curve point solving is not done here: no solutions are returned.</summary>
        public void GlobalPointSolve(IwExtent1d interval, IwSolverOperationType operation, IwVector3d point, double tolerance,
            IwVector3d? hint, IwVector3d direction, IwSolutionRequestedType requested, IwSolutionArray solutions)
        {
            solutions.ReSet();
        }

        public void Draw() { }

        public void DrawWithTolerances(int flags, double tolerance) { }

        public static void CreateLineSegment(int dimension, bool rational, IwVector3d start, IwVector3d end, out IwCurve curve)
        {
            IwBSplineCurve.CreateLineSegment(dimension, start, end, out IwBSplineCurve line);
            curve = line;
        }
    }

    /// <summary>Non-rational B-spline curve kept as degree, control points and knots.</summary>
    [Serializable]
    public class IwBSplineCurve : IwCurve
    {
        protected int m_degree;
        protected IwVector3d[] m_controlPoints = new IwVector3d[0];
        protected double[] m_knots = new double[0];

        public IwBSplineCurve(int dimension = 3) { }

        public IwBSplineCurve(IwBSplineCurve other)
        {
            m_degree = other.m_degree;
            m_controlPoints = (IwVector3d[])other.m_controlPoints.Clone();
            m_knots = (double[])other.m_knots.Clone();
        }

        /// <summary>Clamped curve with uniform knots on [0, 1]; the degree is capped at count - 1.</summary>
        private IwBSplineCurve(int degree, IwTArray<IwVector3d> points)
        {
            int n = points.Size;
            m_controlPoints = points.CreateArrayCopy();
            m_degree = n == 0 ? 0 : Math.Max(0, Math.Min(degree, n - 1));
            m_knots = new double[n == 0 ? 0 : n + m_degree + 1];
            int spans = n - m_degree;
            for (int i = 0; i < m_knots.Length; i++)
                m_knots[i] = Math.Min(1.0, Math.Max(0.0, (double)(i - m_degree) / spans));
        }

        public override IwExtent1d NaturalInterval =>
            m_controlPoints.Length == 0 ? new IwExtent1d(0.0, 0.0) : new IwExtent1d(m_knots[m_degree], m_knots[m_controlPoints.Length]);

        /// <summary>de Boor evaluation.</summary>
        public override void EvaluatePoint(double t, out IwVector3d point)
        {
            int n = m_controlPoints.Length;
            if (n == 0)
            {
                point = IwVector3d.Zero;
                return;
            }
            int p = m_degree;
            t = Math.Max(m_knots[p], Math.Min(m_knots[n], t));
            int k = p;
            while (k < n - 1 && t >= m_knots[k + 1])
                k++;
            var d = new IwVector3d[p + 1];
            for (int j = 0; j <= p; j++)
                d[j] = m_controlPoints[j + k - p];
            for (int r = 1; r <= p; r++)
            {
                for (int j = p; j >= r; j--)
                {
                    int i = j + k - p;
                    double den = m_knots[i + p - r + 1] - m_knots[i];
                    double a = den > 0.0 ? (t - m_knots[i]) / den : 0.0;
                    d[j] = (1.0 - a) * d[j - 1] + a * d[j];
                }
            }
            point = d[p];
        }

        public override void Transform(IwAxis2Placement placement, IwVector3d scale)
        {
            for (int i = 0; i < m_controlPoints.Length; i++)
            {
                IwVector3d p = m_controlPoints[i];
                m_controlPoints[i] = placement.TransformPoint(new IwVector3d(p.x * scale.x, p.y * scale.y, p.z * scale.z));
            }
        }

        public void GetControlPolygon(IwTArray<IwVector3d> points)
        {
            points.ReSet();
            foreach (IwVector3d p in m_controlPoints)
                points.Add(p);
        }

        public override void GetPolygon(IwExtent1d interval, IwTArray<IwVector3d> points) => GetControlPolygon(points);

        public override void GetKnots(IwTArray<double> knots)
        {
            knots.ReSet();
            foreach (double k in m_knots)
                knots.Add(k);
        }

        public static void CreateLineSegment(int dimension, IwVector3d start, IwVector3d end, out IwBSplineCurve curve)
        {
            var points = new IwTArray<IwVector3d>();
            points.Add(start);
            points.Add(end);
            curve = new IwBSplineCurve(1, points);
        }

        /// <summary>The curve through the points: the degree-1 B-spline with the points as control points.</summary>
        public static void CreateInterpolatingCurve(IwCurveParameterizationType parameterization, int degree, int dimension,
            IwTArray<IwVector3d> points, IwTArray<IwVector3d> tangents, IwTArray<double> parameters, bool flag, out IwBSplineCurve curve)
        {
            curve = new IwBSplineCurve(1, points ?? new IwTArray<IwVector3d>());
        }

        /// <summary>The B-spline of the given degree whose control polygon is the given points.</summary>
        public static void CreateApproximatingCurve(int numberControlPoints, IwCurveParameterizationType parameterization, int degree,
            int dimension, IwTArray<IwVector3d> points, IwTArray<double> weights, IwTArray<IwVector3d> tangents,
            IwTArray<double> parameters, out IwBSplineCurve curve, bool flag)
        {
            curve = new IwBSplineCurve(degree, points ?? new IwTArray<IwVector3d>());
        }

        /// <summary>Circle arc between two angles in degrees.</summary>
        public static void CreateCircleSegment(int dimension, IwAxis2Placement placement, double radius, double startDeg, double endDeg,
            IwNurbCircleParam parameterization, out IwBSplineCurve curve)
        {
            curve = new IwBSCircle(placement.Origin, placement.XAxis, placement.YAxis, new IwExtent1d(startDeg, endDeg), radius);
        }

        /// <summary>Joining curves is not done here: the result is an empty curve.</summary>
        public static void CreateByJoining(IwTArray<IwBSplineCurve> curves, IwTArray<double> tolerances, out IwBSplineCurve curve)
        {
            curve = new IwBSplineCurve(3);
        }
    }

    /// <summary>Circle arc; its parameter is the angle in degrees from the x axis towards the y axis.</summary>
    [Serializable]
    public class IwBSCircle : IwBSplineCurve
    {
        private IwVector3d m_center, m_xAxis, m_yAxis;
        private double m_radius;
        private IwExtent1d m_interval;

        public IwBSCircle(IwVector3d center, IwVector3d xAxis, IwVector3d yAxis, IwExtent1d intervalDeg, double radius,
            int dimension = 3, object context = null)
        {
            m_center = center;
            m_xAxis = xAxis;
            m_yAxis = yAxis;
            m_xAxis.Unitize();
            m_yAxis.Unitize();
            m_interval = new IwExtent1d(intervalDeg.Min, intervalDeg.Max);
            m_radius = radius;
        }

        public static void CreateCanonical(IwAxis2Placement placement, double radius, out IwBSCircle circle)
        {
            circle = new IwBSCircle(placement.Origin, placement.XAxis, placement.YAxis, new IwExtent1d(0.0, 360.0), radius);
        }

        public override IwExtent1d NaturalInterval => new IwExtent1d(m_interval.Min, m_interval.Max);

        public void AdjustSTEPInterval(IwExtent1d intervalDeg)
        {
            m_interval = new IwExtent1d(intervalDeg.Min, intervalDeg.Max);
        }

        public override void EvaluatePoint(double t, out IwVector3d point)
        {
            double a = IwMath.DegreesToRadians(t);
            point = m_center + m_radius * Math.Cos(a) * m_xAxis + m_radius * Math.Sin(a) * m_yAxis;
        }

        public override void Transform(IwAxis2Placement placement, IwVector3d scale)
        {
            m_center = placement.TransformPoint(m_center);
            m_xAxis = placement.TransformVector(m_xAxis);
            m_yAxis = placement.TransformVector(m_yAxis);
            m_radius *= scale.x;
        }
    }

    /// <summary>Line through a point along a vector over a parameter interval.</summary>
    [Serializable]
    public class IwLine : IwCurve
    {
        private IwVector3d m_start, m_vector;
        private readonly IwExtent1d m_interval;

        public IwLine(IwVector3d start, IwVector3d vector, IwExtent1d interval, double tolerance = 0.0, int dimension = 3)
        {
            m_start = start;
            m_vector = vector;
            m_interval = new IwExtent1d(interval.Min, interval.Max);
        }

        public override IwExtent1d NaturalInterval => new IwExtent1d(m_interval.Min, m_interval.Max);

        public override void EvaluatePoint(double t, out IwVector3d point)
        {
            point = m_start + t * m_vector;
        }

        public void GetEnds(out IwVector3d start, out IwVector3d end)
        {
            EvaluatePoint(m_interval.Min, out start);
            EvaluatePoint(m_interval.Max, out end);
        }

        public void Transform(IwAxis2Placement placement)
        {
            m_start = placement.TransformPoint(m_start);
            m_vector = placement.TransformVector(m_vector);
        }

        public override void Transform(IwAxis2Placement placement, IwVector3d scale) => Transform(placement);
    }

    /// <summary>Full circle in a placement; its parameter is the angle in degrees.</summary>
    [Serializable]
    public class IwCircle : IwCurve
    {
        private IwAxis2Placement m_placement = new IwAxis2Placement();

        public double Radius { get; set; }

        public override IwExtent1d NaturalInterval => new IwExtent1d(0.0, 360.0);

        public override void EvaluatePoint(double t, out IwVector3d point)
        {
            double a = IwMath.DegreesToRadians(t);
            point = m_placement.TransformPoint(new IwVector3d(Radius * Math.Cos(a), Radius * Math.Sin(a), 0.0));
        }

        /// <summary>Closest point: its angle and its distance from the point.</summary>
        public void DropPoint(IwVector3d point, double tolerance, out bool found, out double t, out double distance)
        {
            IwVector3d local = m_placement.InvertPoint3d(point);
            double a = IwMath.RadiansToDegrees(Math.Atan2(local.y, local.x));
            t = a < 0.0 ? a + 360.0 : a;
            EvaluatePoint(t, out IwVector3d closest);
            distance = closest.DistanceBetween(point);
            found = true;
        }

        public void GetCanonical(ref IwAxis2Placement placement, out double radius)
        {
            placement = new IwAxis2Placement(m_placement);
            radius = Radius;
        }

        public void SetPosition(IwVector3d origin, IwVector3d xAxis, IwVector3d yAxis)
        {
            m_placement = new IwAxis2Placement(origin, xAxis, yAxis);
        }

        public override void Transform(IwAxis2Placement placement, IwVector3d scale)
        {
            m_placement = m_placement.TransformAxis2Placement(placement);
            Radius *= scale.x;
        }
    }

    /// <summary>Planar cubic Hermite curve on [0, 1].</summary>
    public class IwHermiteCurve
    {
        private readonly IwVector2d m_p0, m_t0, m_p1, m_t1;

        public IwHermiteCurve(IwVector2d p0, IwVector2d t0, IwVector2d p1, IwVector2d t1, int dimension = 2)
        {
            m_p0 = p0;
            m_t0 = t0;
            m_p1 = p1;
            m_t1 = t1;
        }

        public void EvaluatePoint(double t, out IwVector2d point)
        {
            double t2 = t * t, t3 = t2 * t;
            point = (2 * t3 - 3 * t2 + 1) * m_p0 + (t3 - 2 * t2 + t) * m_t0 + (-2 * t3 + 3 * t2) * m_p1 + (t3 - t2) * m_t1;
        }
    }
}
