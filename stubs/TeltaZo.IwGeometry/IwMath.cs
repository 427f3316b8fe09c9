// Stand-in for TeltaZo.IwGeometry (outside geometry kernel): IwMath, the kernel's numeric
// tolerances and small math helpers.
using System;

namespace TeltaZo.IwGeometry
{
    public static class IwMath
    {
        /// <summary>Lengths below this are treated as zero.</summary>
        public const double EffectiveZero = 1.0e-10;
        public const double EffectiveZeroSquared = EffectiveZero * EffectiveZero;
        public static readonly double EffectiveZeroSquareRoot = Math.Sqrt(EffectiveZero);
        public static readonly double MACHINE_EPS_SQRTD = Math.Sqrt(2.220446049250313e-16);

        public const double BigDouble = 1.0e100;
        public const double IW_INFINITE_PARAMETER = 1.0e100;
        /// <summary>"No index" marker, larger than any valid index.</summary>
        public const int BigULong = int.MaxValue;

        public static double DegreesToRadians(double degrees) => degrees * (Math.PI / 180.0);
        public static double RadiansToDegrees(double radians) => radians * (180.0 / Math.PI);

        public static bool IsZero(double value) => Math.Abs(value) < EffectiveZero;

        /// <summary>True when a and b differ by less than EffectiveZero relative to their size.</summary>
        public static bool AreSame(double a, double b) =>
            Math.Abs(a - b) <= EffectiveZero * (1.0 + Math.Max(Math.Abs(a), Math.Abs(b)));

        /// <summary>Square root; negative round-off below zero gives 0.</summary>
        public static double Sqrt(double value) => Math.Sqrt(Math.Max(0.0, value));

        /// <summary>Arc cosine with the argument clamped to [-1, 1].</summary>
        public static double ArcCosine(double value) => Math.Acos(Math.Max(-1.0, Math.Min(1.0, value)));

        /// <summary>Arc sine with the argument clamped to [-1, 1].</summary>
        public static double ArcSine(double value) => Math.Asin(Math.Max(-1.0, Math.Min(1.0, value)));

        /// <summary>Removes floating-point noise: near-zero becomes 0, others keep 12 significant digits.</summary>
        public static double CleanUpNoise(double value)
        {
            if (IsZero(value) || double.IsNaN(value) || double.IsInfinity(value))
                return IsZero(value) ? 0.0 : value;
            double scale = Math.Pow(10.0, 11 - (int)Math.Floor(Math.Log10(Math.Abs(value))));
            return Math.Round(value * scale) / scale;
        }

        /// <summary>
        /// Cubic Hermite blend of t in [0, 1] (clamped) from 0 to 1 with the given start and end
        /// slopes; blendType selects the curve kind, and this stand-in has only the cubic one.
        /// </summary>
        public static double ComputeBlend(double t, int blendType, double startSlope, double endSlope)
        {
            t = Math.Max(0.0, Math.Min(1.0, t));
            double t2 = t * t;
            double t3 = t2 * t;
            return (startSlope + endSlope - 2.0) * t3 + (3.0 - 2.0 * startSlope - endSlope) * t2 + startSlope * t;
        }
    }
}
