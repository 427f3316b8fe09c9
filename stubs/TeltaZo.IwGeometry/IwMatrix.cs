// Stand-in for TeltaZo.IwGeometry (outside geometry kernel): IwMatrix, a dense rows x cols matrix
// (4x4 transforms act on column vectors: translation in column 3).
using System;

namespace TeltaZo.IwGeometry
{
    [Serializable]
    public class IwMatrix
    {
        private readonly int m_rows;
        private readonly int m_cols;
        private readonly double[,] m_data;

        /// <summary>A 4x4 identity matrix.</summary>
        public IwMatrix() : this(4, 4)
        {
            MakeIdentity();
        }

        /// <summary>A zero rows x cols matrix.</summary>
        public IwMatrix(int rows, int cols)
        {
            m_rows = rows;
            m_cols = cols;
            m_data = new double[rows, cols];
        }

        public double this[int row, int col]
        {
            get => m_data[row, col];
            set => m_data[row, col] = value;
        }

        public void MakeIdentity()
        {
            for (int i = 0; i < m_rows; i++)
                for (int j = 0; j < m_cols; j++)
                    m_data[i, j] = i == j ? 1.0 : 0.0;
        }

        public static IwMatrix GetScaleMatrix(double sx, double sy, double sz)
        {
            IwMatrix m = new IwMatrix();
            m[0, 0] = sx;
            m[1, 1] = sy;
            m[2, 2] = sz;
            return m;
        }

        public static IwMatrix GetScaleMatrix(IwVector3d scale) => GetScaleMatrix(scale.x, scale.y, scale.z);

        /// <summary>result = this × other.</summary>
        public void Multiply(IwMatrix other, IwMatrix result)
        {
            if (m_cols != other.m_rows || result.m_rows != m_rows || result.m_cols != other.m_cols)
                throw new ArgumentException("IwMatrix.Multiply: sizes do not match");
            double[,] r = new double[m_rows, other.m_cols];
            for (int i = 0; i < m_rows; i++)
                for (int j = 0; j < other.m_cols; j++)
                {
                    double s = 0.0;
                    for (int k = 0; k < m_cols; k++)
                        s += m_data[i, k] * other.m_data[k, j];
                    r[i, j] = s;
                }
            Array.Copy(r, result.m_data, r.Length);
        }

        /// <summary>output = this × input (input has cols entries; output is resized to rows entries).</summary>
        public void MultiplyVector(IwTArray<double> input, IwTArray<double> output)
        {
            double[] r = new double[m_rows];
            for (int i = 0; i < m_rows; i++)
            {
                double s = 0.0;
                for (int k = 0; k < m_cols; k++)
                    s += m_data[i, k] * input[k];
                r[i] = s;
            }
            output.ReSet();
            for (int i = 0; i < m_rows; i++)
                output.Add(r[i]);
        }

        /// <summary>Transforms the point (v, 1) by this 4x4 matrix, dividing by w.</summary>
        public IwVector3d MultiplyVector3By4x4(IwVector3d v)
        {
            double[] r = new double[4];
            for (int i = 0; i < 4; i++)
                r[i] = m_data[i, 0] * v.x + m_data[i, 1] * v.y + m_data[i, 2] * v.z + m_data[i, 3];
            double w = r[3];
            if (w != 0.0 && w != 1.0)
                return new IwVector3d(r[0] / w, r[1] / w, r[2] / w);
            return new IwVector3d(r[0], r[1], r[2]);
        }

        public IwVector3d MultiplyVector3By4x4(IwVector3f v) => MultiplyVector3By4x4(v.GetVector3d());

        /// <summary>Inverts this square matrix in place (Gauss-Jordan with partial pivoting).</summary>
        public void Invert()
        {
            int n = m_rows;
            if (n != m_cols)
                throw new InvalidOperationException("IwMatrix.Invert: matrix is not square");
            double[,] a = (double[,])m_data.Clone();
            double[,] inv = new double[n, n];
            for (int i = 0; i < n; i++)
                inv[i, i] = 1.0;
            for (int c = 0; c < n; c++)
            {
                int p = c;
                for (int r = c + 1; r < n; r++)
                    if (Math.Abs(a[r, c]) > Math.Abs(a[p, c]))
                        p = r;
                if (Math.Abs(a[p, c]) < 1e-300)
                    throw new InvalidOperationException("IwMatrix.Invert: matrix is singular");
                if (p != c)
                {
                    for (int j = 0; j < n; j++)
                    {
                        double t = a[c, j]; a[c, j] = a[p, j]; a[p, j] = t;
                        t = inv[c, j]; inv[c, j] = inv[p, j]; inv[p, j] = t;
                    }
                }
                double d = a[c, c];
                for (int j = 0; j < n; j++)
                {
                    a[c, j] /= d;
                    inv[c, j] /= d;
                }
                for (int r = 0; r < n; r++)
                {
                    if (r == c || a[r, c] == 0.0)
                        continue;
                    double f = a[r, c];
                    for (int j = 0; j < n; j++)
                    {
                        a[r, j] -= f * a[c, j];
                        inv[r, j] -= f * inv[c, j];
                    }
                }
            }
            Array.Copy(inv, m_data, inv.Length);
        }

        /// <summary>
        /// Splits this 4x4 affine matrix into a placement: origin from column 3, axes from the
        /// normalised columns 0..2, and their lengths as the per-axis scale.
        /// </summary>
        public void GetPlacementWithScale(out IwAxis2Placement placement)
        {
            IwVector3d origin = new IwVector3d(m_data[0, 3], m_data[1, 3], m_data[2, 3]);
            IwVector3d x = new IwVector3d(m_data[0, 0], m_data[1, 0], m_data[2, 0]);
            IwVector3d y = new IwVector3d(m_data[0, 1], m_data[1, 1], m_data[2, 1]);
            IwVector3d z = new IwVector3d(m_data[0, 2], m_data[1, 2], m_data[2, 2]);
            IwVector3d scale = new IwVector3d(x.Length(), y.Length(), z.Length());
            x.Unitize();
            y.Unitize();
            z.Unitize();
            placement = new IwAxis2Placement();
            placement.SetFrame(origin, x, y, z, scale);
        }
    }
}
