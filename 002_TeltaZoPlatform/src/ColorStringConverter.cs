using System;
using System.Globalization;
using System.Windows.Media;

namespace TeltaZo.Platform
{
    /// <summary>
    /// One-way conversion from a colour setting to a brush through the colour's string form, so
    /// the main window's dock site is painted with Global.PlatformSettings.BackgroundColor. Any
    /// value whose ToString is a WPF colour string converts, for example an IwColor ("#FF696969").
    /// </summary>
    public class ColorStringConverter : VPGAValueConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return new BrushConverter().ConvertFromString(value.ToString());
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The dock site's background is only ever read from the setting.
            throw new NotSupportedException();
        }
    }
}
