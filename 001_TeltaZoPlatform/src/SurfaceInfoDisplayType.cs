using System;
using TeltaZo.IwGeometry;

namespace TeltaZo.Platform
{
    /// <summary>
    /// What a brep or sketch draws of its surfaces. The objects keep the value in a
    /// CurveDisplayType field and hand it to DisplayParameters, so this type converts to and from
    /// CurveDisplayType without a cast and holds every CurveDisplayType value unchanged. The
    /// values with a CurveDisplayType counterpart are that value; the hatch and isoline kinds
    /// that have none get values of their own, outside the CurveDisplayType names.
    /// </summary>
    [Serializable]
    public struct SurfaceInfoDisplayType
    {
        private readonly CurveDisplayType m_value;

        private SurfaceInfoDisplayType(CurveDisplayType value)
        {
            m_value = value;
        }

        public static readonly SurfaceInfoDisplayType kNone = new SurfaceInfoDisplayType(CurveDisplayType.kNone);
        public static readonly SurfaceInfoDisplayType NoCurve = new SurfaceInfoDisplayType(CurveDisplayType.NoCurve);
        public static readonly SurfaceInfoDisplayType EdgesOnly = new SurfaceInfoDisplayType(CurveDisplayType.kEdgesOnly);
        public static readonly SurfaceInfoDisplayType Curvature = new SurfaceInfoDisplayType(CurveDisplayType.Curvature);
        public static readonly SurfaceInfoDisplayType SurfaceCrossHatch = new SurfaceInfoDisplayType(CurveDisplayType.kCrossHatch);
        public static readonly SurfaceInfoDisplayType SurfaceDistanceHatch = new SurfaceInfoDisplayType((CurveDisplayType)100);
        public static readonly SurfaceInfoDisplayType SurfaceKnots = new SurfaceInfoDisplayType((CurveDisplayType)101);
        public static readonly SurfaceInfoDisplayType ParamIsolines = new SurfaceInfoDisplayType((CurveDisplayType)102);

        public static implicit operator CurveDisplayType(SurfaceInfoDisplayType value)
        {
            return value.m_value;
        }

        public static implicit operator SurfaceInfoDisplayType(CurveDisplayType value)
        {
            return new SurfaceInfoDisplayType(value);
        }

        public static bool operator ==(SurfaceInfoDisplayType a, SurfaceInfoDisplayType b)
        {
            return a.m_value == b.m_value;
        }

        public static bool operator !=(SurfaceInfoDisplayType a, SurfaceInfoDisplayType b)
        {
            return a.m_value != b.m_value;
        }

        public override bool Equals(object obj)
        {
            return obj is SurfaceInfoDisplayType && ((SurfaceInfoDisplayType)obj).m_value == m_value;
        }

        public override int GetHashCode()
        {
            return m_value.GetHashCode();
        }

        public override string ToString()
        {
            return m_value.ToString();
        }
    }
}
