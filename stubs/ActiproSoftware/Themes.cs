// Stand-in for ActiproSoftware's theme support (outside UI library): the theme names, the theme
// manager that keeps the theme set on an element, and the theme catalog registration.
using System.Windows;

namespace ActiproSoftware.Windows.Themes
{
    public enum ThemeName
    {
        Office2010Black,
        Office2010Blue,
        Office2010Silver,
    }

    /// <summary>Keeps the theme name set on an element (inherited by its children); draws nothing.</summary>
    public static class ThemeManager
    {
        public static readonly DependencyProperty ThemeProperty =
            DependencyProperty.RegisterAttached("Theme", typeof(string), typeof(ThemeManager),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

        public static void SetTheme(DependencyObject obj, string value)
        {
            obj.SetValue(ThemeProperty, value);
        }
    }

    /// <summary>The Office theme catalog.</summary>
    public class ThemesOfficeThemeCatalog
    {
    }

    /// <summary>Registers a theme catalog.</summary>
    public abstract class ThemeCatalogRegistrarBase<T>
    {
        /// <summary>Does nothing: the stand-in has no theme resources to register.</summary>
        public static void Register()
        {
        }
    }
}
