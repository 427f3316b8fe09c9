/*
 * Holds WPF value converters for bindings between domain values and control values: Distance and
 * Angle to double, nullable int to nullable double, GDI+ bitmaps to WPF images, and enum values to
 * radio-style booleans. They share an abstract base that is both an IValueConverter and a
 * MarkupExtension. ProvideValue returns the instance itself, so each inline use in XAML gets its
 * own converter object and needs no resource declaration.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using TeltaZo.Power;

namespace TeltaZo.Platform
{
    /*===========================================================================*/
    /*                                   CLASSES
     *===========================================================================*/
    /// <summary>
    /// An expadable markup extension for all converters
    /// </summary>
    public abstract class VPGAValueConverter
                          : System.Windows.Markup.MarkupExtension,
                            IValueConverter
        {
        /// <summary>
        /// Converts the data from C# code to the App XAML code
        /// </summary>
        public abstract object Convert(object    value,
                                              Type      targetType,
                                              object    parameter,
                                              CultureInfo culture
                                              );
    
        /// <summary>
        /// Converts the data to the required type - value is the data from
        /// XAML side 
        /// </summary>
        public abstract object ConvertBack(object    value,
                                                  Type      targetType,
                                                  object    parameter,
                                                  CultureInfo culture
                                                  );
        
        /// <summary>
        /// Provides the value for XAML - just returns the current instance of
        /// the converter on which the method is called
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
            {
            return this;
            }

        } /* END CLASS DEFINITION ValueConverter */


    //Distance is used as a conversion value instead of PNS
    //because this can have units and a value set for C#, while PNS and others
    //do not.
    [System.Windows.Data.ValueConversion(typeof(object), typeof(double))]
    public class DoubleConverter : VPGAValueConverter
    {
        /// <summary>
        /// A Distance yields DistanceInUnits and an Angle yields degrees; any other value,
        /// including null, yields 0.
        /// </summary>
        public override object Convert(
                                       object value, 
                                       Type targetType,
                                       object parameter, 
                                       System.Globalization.CultureInfo culture
            ) 
            {
                double valueInUnits = 0;
                if(value is Distance)
                    valueInUnits=((Distance)value).DistanceInUnits;
                if(value is Angle)
                    valueInUnits = ((Angle)value).InDegrees();
                return valueInUnits; 
            }

        public override object ConvertBack(
                                          object value, 
                                          Type targetType, 
                                          object parameter, 
                                          System.Globalization.CultureInfo culture
            ) 
            {
            // The unboxing cast requires the value to be a boxed double.
            double valueInUnits = (double)value;
            object retObject=null;
            // The target type decides the result: 90.0 bound to an Angle becomes an Angle of 90
            // degrees, and to a Distance becomes new Distance(90.0). Any other target type returns
            // null.
            if(targetType==typeof(Distance))
                {
                retObject=new Distance(valueInUnits);
                }
            else if(targetType==typeof(Angle))
                {
                    retObject=new Angle(AngleUnits.Degrees,valueInUnits);
                    }
            return retObject; 
            }
    }
    [System.Windows.Data.ValueConversion(typeof(object), typeof(double?))]
    public class NullableDoubleConverter : VPGAValueConverter
    {
        public override object Convert(
                                       object value, 
                                       Type targetType, 
                                       object parameter, 
                                       System.Globalization.CultureInfo culture) 
            {
                double? ret = null;
                // A boxed int? is either a boxed int or null, so 5 converts to 5.0, and null or a
                // non-int value converts to null.
                if (value is int?)
                    {
                    int? intVal = (int?)value;
                    if (intVal.HasValue)
                        ret = (double?)(double)intVal.Value;
                    }
                  return ret; 
            }

        public override object ConvertBack(
                                         object value, 
                                         Type targetType, 
                                         object parameter, 
                                         System.Globalization.CultureInfo culture
            ) 
            {
               double? doubl = (double?)value;
                    if (targetType == typeof(int?))
                    {
                        int? intVal = null;
                        if (doubl.HasValue)
                            {
                            // The int cast truncates toward zero: 2.7 becomes 2 and -2.7 becomes
                            // -2.
                            intVal = (int?)((int)doubl.Value);
                            }
                        return intVal;
                        }
                        // Target types other than int? always give null.
                        return null;
            }
    }

    public class BitmapConverter : VPGAValueConverter
    {
        public override object Convert(object value, Type targetType, 
                                  object parameter, System.Globalization.CultureInfo culture) 
            {
            // GetHbitmap creates a GDI bitmap handle that the garbage collector does not release.
            // CreateBitmapSourceFromHBitmap copies the pixels out of it, so DeleteObject can free
            // the handle right after the copy. Int32Rect.Empty converts the whole bitmap.
            System.Drawing.Bitmap src = (System.Drawing.Bitmap)value;
            IntPtr hbitmap = src.GetHbitmap();
            BitmapSource returnImg 
            = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                                                          hbitmap,
                                                          IntPtr.Zero,
                                                          System.Windows.Int32Rect.Empty,
                                                          BitmapSizeOptions.FromEmptyOptions());
            // Freezing makes the image read-only, so it can be used from threads other than the
            // one that created it.
            returnImg.Freeze();
            DeleteObject(hbitmap);
            return returnImg; 
            }

        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Typed overload for code-behind use: it returns null for a null bitmap and passes an
        /// explicit full-size rectangle instead of Int32Rect.Empty.
        /// </summary>
        public BitmapSource Convert(System.Drawing.Bitmap bitmap)
            {
                if (bitmap == null)
                    return null;
                IntPtr hbitmap = bitmap.GetHbitmap();
                System.Windows.Int32Rect rect = new System.Windows.Int32Rect(0, 0, bitmap.Width, bitmap.Height);
                BitmapSource returnImg = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hbitmap, IntPtr.Zero, rect,
                    BitmapSizeOptions.FromEmptyOptions()); 
                returnImg.Freeze();
                DeleteObject(hbitmap);
                return returnImg;
            }
        
        public override object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) 
            {//This is a one way Convert, but the method must exist
             // to satisfy the Interface
            throw new NotSupportedException();
            }
    }

    public class EnumBoolConverter : VPGAValueConverter
    {
        /// <summary>
        /// Both sides are compared as strings. For example, value Mode.Edit with parameter "Edit"
        /// gives true, so the control bound to that parameter is checked.
        /// </summary>
        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) 
            {
            return value.ToString() == parameter.ToString();
            }

        public override object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) 
            {
            // An unchecked control returns Binding.DoNothing, so clearing one option never writes
            // to the source. Only the newly checked option sets the value, by parsing its
            // parameter as a name of the target enum. Enum.Parse is case-sensitive and throws for
            // a name that is not in the enum.
            if ((bool) value == false)
                return System.Windows.Data.Binding.DoNothing;
            return Enum.Parse(targetType, parameter.ToString());
            }
    }
}
