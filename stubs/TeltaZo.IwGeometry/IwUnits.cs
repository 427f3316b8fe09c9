// Stand-in for TeltaZo.IwGeometry (outside geometry kernel): IwUnits, length units. Callers use
// several spellings for the same unit; each is an alias of one value.
using System.ComponentModel;

namespace TeltaZo.IwGeometry
{
    public enum IwUnits
    {
        [Description("unspecified")] iwUnspecified = 0,
        [Description("a")] eAngstrom = 1,
        [Description("nm")] eNanoMeter = 2,
        [Description("um")] eMicroMeter = 3,
        [Description("mm")] eMillimeter = 4,
        [Description("cm")] eCentimeter = 5,
        [Description("m")] eMeter = 6,
        [Description("km")] eKilometer = 7,
        [Description("uin")] eMicroInch = 8,
        [Description("mil")] eMil = 9,
        [Description("in")] eInch = 10,
        [Description("ft")] eFoot = 11,
        [Description("mi")] eMile = 12,

        [Description("a")] iw_ANGSTROM = eAngstrom,
        [Description("nm")] iw_NANOMETER = eNanoMeter,
        [Description("um")] iw_MICRON = eMicroMeter,
        [Description("mm")] iw_MILLIMETER = eMillimeter,
        [Description("cm")] iw_CENTIMETER = eCentimeter,
        [Description("m")] iw_METER = eMeter,
        [Description("uin")] iw_MICROINCH = eMicroInch,
        [Description("mil")] iw_MIL = eMil,
        [Description("in")] iw_INCH = eInch,
        [Description("ft")] iw_FOOT = eFoot,

        [Description("um")] iwMicrons = eMicroMeter,
        [Description("mm")] iwMillimeters = eMillimeter,
        [Description("cm")] iwCentimeters = eCentimeter,
        [Description("m")] iwMeters = eMeter,
        [Description("km")] iwKilometers = eKilometer,
        [Description("uin")] iwMicroinches = eMicroInch,
        [Description("mil")] iwMils = eMil,
        [Description("in")] iwInches = eInch,
        [Description("ft")] iwFeet = eFoot,
        [Description("mi")] iwMiles = eMile,

        [Description("mm")] mm = eMillimeter,
        [Description("mm")] Units_MM = eMillimeter,
        [Description("in")] Inches = eInch,
        [Description("in")] Units_IN = eInch,
        [Description("in")] Units_inch = eInch,
    }
}
