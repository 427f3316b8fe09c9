// Stand-in for SlimDX (outside Direct3D wrapper): the 4x4 matrix, with real math.
// Direct3D conventions: row vectors (v * M), translation in M41..M43, right-handed view/projection helpers.
using System;

namespace SlimDX
{
    [Serializable]
    public struct Matrix
    {
        public float M11, M12, M13, M14;
        public float M21, M22, M23, M24;
        public float M31, M32, M33, M34;
        public float M41, M42, M43, M44;

        public static Matrix Identity
        {
            get { return new Matrix { M11 = 1, M22 = 1, M33 = 1, M44 = 1 }; }
        }

        /// <summary>Element [row, column], both 0-based.</summary>
        private float this[int row, int column]
        {
            // In this stub the row/column indexer is private and serves only Multiply, Transpose
            // and Invert; SlimDX's Matrix exposes such an indexer publicly, so code outside this
            // struct must read and write the M fields directly.
            get
            {
                switch (row * 4 + column)
                {
                    case 0: return M11; case 1: return M12; case 2: return M13; case 3: return M14;
                    case 4: return M21; case 5: return M22; case 6: return M23; case 7: return M24;
                    case 8: return M31; case 9: return M32; case 10: return M33; case 11: return M34;
                    case 12: return M41; case 13: return M42; case 14: return M43; case 15: return M44;
                    default: throw new ArgumentOutOfRangeException();
                }
            }
            set
            {
                switch (row * 4 + column)
                {
                    case 0: M11 = value; break; case 1: M12 = value; break; case 2: M13 = value; break; case 3: M14 = value; break;
                    case 4: M21 = value; break; case 5: M22 = value; break; case 6: M23 = value; break; case 7: M24 = value; break;
                    case 8: M31 = value; break; case 9: M32 = value; break; case 10: M33 = value; break; case 11: M34 = value; break;
                    case 12: M41 = value; break; case 13: M42 = value; break; case 14: M43 = value; break; case 15: M44 = value; break;
                    default: throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>The 16 elements in row-major order.</summary>
        public float[] ToArray()
        {
            return new[] { M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44 };
        }

        public static Matrix Multiply(Matrix a, Matrix b)
        {
            Matrix r = new Matrix();
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    r[i, j] = a[i, 0] * b[0, j] + a[i, 1] * b[1, j] + a[i, 2] * b[2, j] + a[i, 3] * b[3, j];
            return r;
        }

        public static Matrix operator *(Matrix a, Matrix b) { return Multiply(a, b); }

        public static Matrix Transpose(Matrix m)
        {
            Matrix r = new Matrix();
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    r[i, j] = m[j, i];
            return r;
        }

        /// <summary>The inverse by cofactors; a singular matrix gives Infinity/NaN entries.</summary>
        public static Matrix Invert(Matrix m)
        {
            float[] a = m.ToArray();
            float[] inv = new float[16];
            inv[0] = a[5] * a[10] * a[15] - a[5] * a[11] * a[14] - a[9] * a[6] * a[15] + a[9] * a[7] * a[14] + a[13] * a[6] * a[11] - a[13] * a[7] * a[10];
            inv[4] = -a[4] * a[10] * a[15] + a[4] * a[11] * a[14] + a[8] * a[6] * a[15] - a[8] * a[7] * a[14] - a[12] * a[6] * a[11] + a[12] * a[7] * a[10];
            inv[8] = a[4] * a[9] * a[15] - a[4] * a[11] * a[13] - a[8] * a[5] * a[15] + a[8] * a[7] * a[13] + a[12] * a[5] * a[11] - a[12] * a[7] * a[9];
            inv[12] = -a[4] * a[9] * a[14] + a[4] * a[10] * a[13] + a[8] * a[5] * a[14] - a[8] * a[6] * a[13] - a[12] * a[5] * a[10] + a[12] * a[6] * a[9];
            inv[1] = -a[1] * a[10] * a[15] + a[1] * a[11] * a[14] + a[9] * a[2] * a[15] - a[9] * a[3] * a[14] - a[13] * a[2] * a[11] + a[13] * a[3] * a[10];
            inv[5] = a[0] * a[10] * a[15] - a[0] * a[11] * a[14] - a[8] * a[2] * a[15] + a[8] * a[3] * a[14] + a[12] * a[2] * a[11] - a[12] * a[3] * a[10];
            inv[9] = -a[0] * a[9] * a[15] + a[0] * a[11] * a[13] + a[8] * a[1] * a[15] - a[8] * a[3] * a[13] - a[12] * a[1] * a[11] + a[12] * a[3] * a[9];
            inv[13] = a[0] * a[9] * a[14] - a[0] * a[10] * a[13] - a[8] * a[1] * a[14] + a[8] * a[2] * a[13] + a[12] * a[1] * a[10] - a[12] * a[2] * a[9];
            inv[2] = a[1] * a[6] * a[15] - a[1] * a[7] * a[14] - a[5] * a[2] * a[15] + a[5] * a[3] * a[14] + a[13] * a[2] * a[7] - a[13] * a[3] * a[6];
            inv[6] = -a[0] * a[6] * a[15] + a[0] * a[7] * a[14] + a[4] * a[2] * a[15] - a[4] * a[3] * a[14] - a[12] * a[2] * a[7] + a[12] * a[3] * a[6];
            inv[10] = a[0] * a[5] * a[15] - a[0] * a[7] * a[13] - a[4] * a[1] * a[15] + a[4] * a[3] * a[13] + a[12] * a[1] * a[7] - a[12] * a[3] * a[5];
            inv[14] = -a[0] * a[5] * a[14] + a[0] * a[6] * a[13] + a[4] * a[1] * a[14] - a[4] * a[2] * a[13] - a[12] * a[1] * a[6] + a[12] * a[2] * a[5];
            inv[3] = -a[1] * a[6] * a[11] + a[1] * a[7] * a[10] + a[5] * a[2] * a[11] - a[5] * a[3] * a[10] - a[9] * a[2] * a[7] + a[9] * a[3] * a[6];
            inv[7] = a[0] * a[6] * a[11] - a[0] * a[7] * a[10] - a[4] * a[2] * a[11] + a[4] * a[3] * a[10] + a[8] * a[2] * a[7] - a[8] * a[3] * a[6];
            inv[11] = -a[0] * a[5] * a[11] + a[0] * a[7] * a[9] + a[4] * a[1] * a[11] - a[4] * a[3] * a[9] - a[8] * a[1] * a[7] + a[8] * a[3] * a[5];
            inv[15] = a[0] * a[5] * a[10] - a[0] * a[6] * a[9] - a[4] * a[1] * a[10] + a[4] * a[2] * a[9] + a[8] * a[1] * a[6] - a[8] * a[2] * a[5];
            float det = a[0] * inv[0] + a[1] * inv[4] + a[2] * inv[8] + a[3] * inv[12];
            Matrix r = new Matrix();
            for (int i = 0; i < 16; i++)
                r[i / 4, i % 4] = inv[i] / det;
            return r;
        }

        public static Matrix Translation(float x, float y, float z)
        {
            Matrix r = Identity;
            r.M41 = x;
            r.M42 = y;
            r.M43 = z;
            return r;
        }

        /// <summary>The rotation of a unit quaternion, for row vectors.</summary>
        public static Matrix RotationQuaternion(Quaternion q)
        {
            float xx = q.X * q.X, yy = q.Y * q.Y, zz = q.Z * q.Z;
            float xy = q.X * q.Y, xz = q.X * q.Z, yz = q.Y * q.Z;
            float xw = q.X * q.W, yw = q.Y * q.W, zw = q.Z * q.W;
            Matrix r = Identity;
            r.M11 = 1 - 2 * (yy + zz); r.M12 = 2 * (xy + zw); r.M13 = 2 * (xz - yw);
            r.M21 = 2 * (xy - zw); r.M22 = 1 - 2 * (xx + zz); r.M23 = 2 * (yz + xw);
            r.M31 = 2 * (xz + yw); r.M32 = 2 * (yz - xw); r.M33 = 1 - 2 * (xx + yy);
            return r;
        }

        /// <summary>Right-handed view matrix: the camera looks down its -Z axis.</summary>
        public static Matrix LookAtRH(Vector3 eye, Vector3 target, Vector3 up)
        {
            Vector3 z = eye - target;
            z.Normalize();
            Vector3 x = Vector3.Cross(up, z);
            x.Normalize();
            Vector3 y = Vector3.Cross(z, x);
            Matrix r = Identity;
            r.M11 = x.X; r.M12 = y.X; r.M13 = z.X;
            r.M21 = x.Y; r.M22 = y.Y; r.M23 = z.Y;
            r.M31 = x.Z; r.M32 = y.Z; r.M33 = z.Z;
            r.M41 = -Vector3.Dot(x, eye);
            r.M42 = -Vector3.Dot(y, eye);
            r.M43 = -Vector3.Dot(z, eye);
            return r;
        }

        /// <summary>Right-handed perspective projection, depth mapped to 0..1.</summary>
        public static Matrix PerspectiveFovRH(float fovY, float aspect, float znear, float zfar)
        {
            float yScale = (float)(1 / Math.Tan(fovY / 2));
            Matrix r = new Matrix();
            r.M11 = yScale / aspect;
            r.M22 = yScale;
            r.M33 = zfar / (znear - zfar);
            r.M34 = -1;
            r.M43 = znear * zfar / (znear - zfar);
            return r;
        }

        /// <summary>Right-handed orthographic projection, depth mapped to 0..1.</summary>
        public static Matrix OrthoRH(float width, float height, float znear, float zfar)
        {
            Matrix r = Identity;
            r.M11 = 2 / width;
            r.M22 = 2 / height;
            r.M33 = 1 / (znear - zfar);
            r.M43 = znear / (znear - zfar);
            return r;
        }
    }
}
