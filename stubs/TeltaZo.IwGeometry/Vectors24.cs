// Stand-in for TeltaZo.IwGeometry (outside geometry kernel): 2D and 4D vectors.
using System;

namespace TeltaZo.IwGeometry
{
    [Serializable]
    public struct IwVector2d : IEquatable<IwVector2d>
    {
        public double x;
        public double y;

        public IwVector2d(double x, double y)
        {
            this.x = x;
            this.y = y;
        }

        public void Set(double x, double y)
        {
            this.x = x;
            this.y = y;
        }

        public double Length() => Math.Sqrt(x * x + y * y);

        public static IwVector2d operator +(IwVector2d a, IwVector2d b) => new IwVector2d(a.x + b.x, a.y + b.y);
        public static IwVector2d operator -(IwVector2d a, IwVector2d b) => new IwVector2d(a.x - b.x, a.y - b.y);
        public static IwVector2d operator *(double s, IwVector2d a) => new IwVector2d(s * a.x, s * a.y);

        public static bool operator ==(IwVector2d a, IwVector2d b) => a.x == b.x && a.y == b.y;
        public static bool operator !=(IwVector2d a, IwVector2d b) => !(a == b);
        public bool Equals(IwVector2d other) => this == other;
        public override bool Equals(object obj) => obj is IwVector2d v && this == v;
        public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() * 397);
        public override string ToString() => "(" + x + ", " + y + ")";

        /// <summary>Cross product of (a.x, a.y, 0) with b, as for two 3D vectors.</summary>
        public static IwVector3d operator *(IwVector2d a, IwVector3d b) => (IwVector3d)a * b;

        /// <summary>Lifts the point into 3D with z = 0.</summary>
        public static explicit operator IwVector3d(IwVector2d v) => new IwVector3d(v.x, v.y, 0.0);
    }

    [Serializable]
    public struct IwVector2f
    {
        public float x;
        public float y;
    }

    [Serializable]
    public struct IwVector4d
    {
        public double x;
        public double y;
        public double z;
        public double w;

        public IwVector4d(double x, double y, double z, double w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }
    }
}
