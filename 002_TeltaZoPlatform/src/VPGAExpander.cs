using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace TeltaZo.Platform
{
    /// <summary>
    /// Interaction logic for VPGAExpander.xaml
    /// </summary>
    public partial class VPGAExpander : ContentControl
    {
        //A dependency property is like a c++ static property
        //which forms part of the "Windows"'s property environment
        // - a designer, visual attribute,
        // - a markup attribute,
        // - a style property,
        // - a databinding property,
        // - an animation property,
        // - a property that will notify us of new values

        /// <summary>
        /// Dependency Property
        /// </summary>
        public static readonly DependencyProperty HeaderProperty =
        DependencyProperty.Register("Header", typeof(string), typeof(VPGAExpander));

        /// <summary>
        /// Gets or sets the Content Visibility property. This dependency property
        /// indicates whether the content is shown.
        /// </summary>
        public static readonly DependencyProperty ContentVisibilityProperty =
        DependencyProperty.Register("ContentVisibility", typeof(Visibility), typeof(VPGAExpander));

        /// <summary>
        /// Header is a string property. Notify us of any change when new values
        /// </summary>
        public string Header
        {
            get { return (string)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        /// <summary>
        /// Indicates the visibility of the content
        /// </summary>
        public Visibility ContentVisibility
        {
            get { return (Visibility)GetValue(ContentVisibilityProperty); }
            set { SetValue(ContentVisibilityProperty, value); }
        }

        /// <summary>
        /// Has no storage of its own and is derived from ContentVisibility. Hidden reads as
        /// collapsed. An unset ContentVisibility defaults to Visible, so the control starts
        /// expanded.
        /// </summary>
        public bool IsExpanded
        {
            get { return (bool)(ContentVisibility == Visibility.Visible); }
            // Collapsed, not Hidden, so folded content takes no layout space.
            set { ContentVisibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        public VPGAExpander()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Marking the click handled stops it bubbling to enclosing elements.
        /// </summary>
        public void HeaderClick(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            this.IsExpanded = !this.IsExpanded;
        }
    }
}
