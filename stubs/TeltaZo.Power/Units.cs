// Stand-in for TeltaZo.Power (outside scene-graph framework): lengths and angles with their units.
using System;
using TeltaZo.IwGeometry;

namespace TeltaZo.Power
{
    /// <summary>Length units; the universal unit is the millimetre.</summary>
    public enum DistanceUnits
    {
        Universal = 0,
        UNIVERSAL = Universal,
        Millimeter = 1,
    }

    /// <summary>A length kept in the unit it was given in.</summary>
    [Serializable]
    public class Distance
    {
        private DistanceUnits m_unit;
        private double m_value;

        public Distance(double universalValue) : this(DistanceUnits.Universal, universalValue)
        {
        }

        public Distance(DistanceUnits unit, double value)
        {
            Set(unit, value);
        }

        /// <summary>The given distance moved by delta, in that distance's unit.</summary>
        public Distance(Distance distance, double delta) : this(distance.Unit, distance.DistanceInUnits + delta)
        {
        }

        public DistanceUnits Unit
        {
            get { return m_unit; }
        }

        public double DistanceInUnits
        {
            get { return m_value; }
        }

        public void Set(DistanceUnits unit, double value)
        {
            m_unit = unit;
            m_value = value;
        }

        /// <summary>The length in millimetres: both units are the millimetre.</summary>
        public double InUniversal()
        {
            return m_value;
        }

        public static explicit operator Distance(double universalValue)
        {
            return new Distance(universalValue);
        }
    }

    public enum AngleUnits
    {
        Degrees,
        Radians,
    }

    /// <summary>An angle kept in the unit it was given in.</summary>
    [Serializable]
    public class Angle
    {
        private AngleUnits m_unit;
        private double m_value;

        public Angle(AngleUnits unit, double value)
        {
            Set(unit, value);
        }

        /// <summary>The angle in its own unit.</summary>
        public double AngleInUnits
        {
            get { return m_value; }
            set { m_value = value; }
        }

        public void Set(AngleUnits unit, double value)
        {
            m_unit = unit;
            m_value = value;
        }

        public double InDegrees()
        {
            return m_unit == AngleUnits.Degrees ? m_value : IwMath.RadiansToDegrees(m_value);
        }
    }
}
