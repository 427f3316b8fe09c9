// Stand-in for SlimDX (outside Direct3D wrapper): vectors, quaternion, colour and ray, with real math.
// Conventions are Direct3D's: row vectors, v * M, translation in M41..M43.
using System;

namespace SlimDX
{
    [Serializable]
    public struct Vector2
    {
        public float X;
        public float Y;

        public Vector2(float x, float y)
        {
            X = x;
            Y = y;
        }

        public static Vector2 Zero { get { return new Vector2(); } }

    }

    [Serializable]
    public struct Vector3
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static Vector3 UnitX { get { return new Vector3(1, 0, 0); } }

        public float LengthSquared() { return X * X + Y * Y + Z * Z; }

        public void Normalize()
        {
            float len = (float)Math.Sqrt(LengthSquared());
            if (len == 0) return;
            X /= len;
            Y /= len;
            Z /= len;
        }

        public static float Dot(Vector3 a, Vector3 b) { return a.X * b.X + a.Y * b.Y + a.Z * b.Z; }

        public static Vector3 Cross(Vector3 a, Vector3 b)
        {
            return new Vector3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        }

        /// <summary>(x, y, z, 1) * m.</summary>
        public static Vector4 Transform(Vector3 v, Matrix m)
        {
            return new Vector4(
                v.X * m.M11 + v.Y * m.M21 + v.Z * m.M31 + m.M41,
                v.X * m.M12 + v.Y * m.M22 + v.Z * m.M32 + m.M42,
                v.X * m.M13 + v.Y * m.M23 + v.Z * m.M33 + m.M43,
                v.X * m.M14 + v.Y * m.M24 + v.Z * m.M34 + m.M44);
        }

        /// <summary>Maps a screen point (pixels, depth in minZ..maxZ) back through the inverse of worldViewProjection.</summary>
        public static Vector3 Unproject(Vector3 v, float x, float y, float width, float height, float minZ, float maxZ, Matrix worldViewProjection)
        {
            Vector3 ndc = new Vector3(
                (v.X - x) / width * 2 - 1,
                1 - (v.Y - y) / height * 2,
                (v.Z - minZ) / (maxZ - minZ));
            Vector4 r = Transform(ndc, Matrix.Invert(worldViewProjection));
            // A zero W is taken as 1 here, so the point comes back undivided; SlimDX's Unproject
            // divides through W with no such check, so there a zero W gives infinite or NaN
            // components.
            float w = r.W == 0 ? 1 : r.W;
            return new Vector3(r.X / w, r.Y / w, r.Z / w);
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public static Vector3 operator -(Vector3 a) { return new Vector3(-a.X, -a.Y, -a.Z); }
        public static Vector3 operator *(float s, Vector3 a) { return new Vector3(a.X * s, a.Y * s, a.Z * s); }

        public override string ToString() { return string.Format("X:{0} Y:{1} Z:{2}", X, Y, Z); }
    }

    [Serializable]
    public struct Vector4
    {
        public float X;
        public float Y;
        public float Z;
        public float W;

        public Vector4(float x, float y, float z, float w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }
    }

    [Serializable]
    public struct Quaternion
    {
        public float X;
        public float Y;
        public float Z;
        public float W;

        public Quaternion(float x, float y, float z, float w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }

        public static Quaternion Identity { get { return new Quaternion(0, 0, 0, 1); } }

        /// <summary>The unit rotation axis; the zero vector when the quaternion has no vector part.</summary>
        public Vector3 Axis
        {
            get
            {
                Vector3 a = new Vector3(X, Y, Z);
                a.Normalize();
                return a;
            }
        }

        /// <summary>The rotation angle in radians, 2 acos(W).</summary>
        public float Angle
        {
            get
            {
                float len = (float)Math.Sqrt(X * X + Y * Y + Z * Z + W * W);
                if (len == 0) return 0;
                double w = Math.Max(-1.0, Math.Min(1.0, W / len));
                return (float)(2 * Math.Acos(w));
            }
        }

        /// <summary>Replaces this quaternion by its inverse (conjugate over squared length).</summary>
        public void Invert()
        {
            float lsq = X * X + Y * Y + Z * Z + W * W;
            if (lsq == 0) return;
            X = -X / lsq;
            Y = -Y / lsq;
            Z = -Z / lsq;
            W = W / lsq;
        }

        public static Quaternion RotationAxis(Vector3 axis, float angle)
        {
            axis.Normalize();
            float s = (float)Math.Sin(angle / 2);
            return new Quaternion(axis.X * s, axis.Y * s, axis.Z * s, (float)Math.Cos(angle / 2));
        }
    }

    [Serializable]
    public struct Color4
    {
        public float Alpha;
        public float Red;
        public float Green;
        public float Blue;

        public Color4(float alpha, float red, float green, float blue)
        {
            Alpha = alpha;
            Red = red;
            Green = green;
            Blue = blue;
        }

        public Color4(float red, float green, float blue) : this(1, red, green, blue) { }

        public Color4(System.Drawing.Color color)
            : this(color.A / 255f, color.R / 255f, color.G / 255f, color.B / 255f) { }

        public static implicit operator Color4(System.Drawing.Color color) { return new Color4(color); }
    }

    [Serializable]
    public struct Ray
    {
        public Vector3 Position;
        public Vector3 Direction;

        public Ray(Vector3 position, Vector3 direction)
        {
            Position = position;
            Direction = direction;
        }
    }
}
