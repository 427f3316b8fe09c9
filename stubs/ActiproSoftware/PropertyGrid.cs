// Stand-in for the ActiproSoftware WPF property grid (outside UI library): a plain items control
// that holds the selected object and reports property changes. It does not build property rows.
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using ActiproSoftware.Windows.Controls.PropertyGrid.Primitives;

namespace ActiproSoftware.Windows.Controls.PropertyGrid
{
    public class PropertyGrid : ItemsControl
    {
        public object SelectedObject { get; set; }

        /// <summary>The sort order of the property rows.</summary>
        public SortDescriptionCollection SortDescriptions
        {
            get { return Items.SortDescriptions; }
        }

        /// <summary>Raised after a property of the selected object was changed through the grid.</summary>
        public event EventHandler<PropertyDataAccessorChangedRoutedEventArgs> PropertyChanged;
    }

    public class PropertyDataAccessorChangedRoutedEventArgs : RoutedEventArgs
    {
        public IPropertyDataAccessor PropertyDataAccessor { get; }
    }
}

namespace ActiproSoftware.Windows.Controls.PropertyGrid.Primitives
{
    /// <summary>Access to one property shown in the grid.</summary>
    public interface IPropertyDataAccessor
    {
        /// <summary>Name of the property.</summary>
        string ValueName { get; }
    }
}
