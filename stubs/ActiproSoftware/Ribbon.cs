// Stand-in for the ActiproSoftware WPF ribbon (outside UI library): the ribbon window, the ribbon
// bar and its ribbon commands. Plain WPF underneath; no ribbon layout or styling.
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ActiproSoftware.Windows.Controls.Ribbon.Controls;

namespace ActiproSoftware.Windows.Controls.Ribbon
{
    /// <summary>Main window that hosts a ribbon: a plain WPF window.</summary>
    public class RibbonWindow : Window
    {
    }

    /// <summary>The ribbon bar: an application menu, the tabs and extra items beside the tabs.</summary>
    public class Ribbon : Control
    {
        public static readonly DependencyProperty ApplicationMenuProperty =
            DependencyProperty.Register(nameof(ApplicationMenu), typeof(ApplicationMenu), typeof(Ribbon));

        public static readonly DependencyProperty SelectedTabProperty =
            DependencyProperty.Register(nameof(SelectedTab), typeof(Tab), typeof(Ribbon));

        public ApplicationMenu ApplicationMenu
        {
            get { return (ApplicationMenu)GetValue(ApplicationMenuProperty); }
            set { SetValue(ApplicationMenuProperty, value); }
        }

        /// <summary>The tab shown; set by the program when the edit mode changes.</summary>
        public Tab SelectedTab
        {
            get { return (Tab)GetValue(SelectedTabProperty); }
            set { SetValue(SelectedTabProperty, value); }
        }

        public Collection<Tab> Tabs { get; } = new Collection<Tab>();

        /// <summary>Items shown beside the tab headers (e.g. a theme popup button).</summary>
        public Collection<UIElement> TabPanelItems { get; } = new Collection<UIElement>();
    }
}

namespace ActiproSoftware.Windows.Controls.Ribbon.Input
{
    /// <summary>
    /// A routed command that also carries what a ribbon button shows: its label, a large and a
    /// small image URI and a screen tip.
    /// </summary>
    public class RibbonCommand : RoutedUICommand
    {
        public RibbonCommand(string name, Type ownerType, string label, string imageSourceLargeUri,
            string imageSourceSmallUri)
            : this(name, ownerType, label, imageSourceLargeUri, imageSourceSmallUri, null)
        {
        }

        /// <param name="screenTipDescription">the tip text (the callers pass a CommandStrings *_Tip_* string)</param>
        public RibbonCommand(string name, Type ownerType, string label, string imageSourceLargeUri,
            string imageSourceSmallUri, string screenTipDescription)
            : base(label, name, ownerType)
        {
            Label = label;
            ImageSourceLargeUri = ToUri(imageSourceLargeUri);
            ImageSourceSmallUri = ToUri(imageSourceSmallUri);
            ScreenTipHeader = label;
            ScreenTipDescription = screenTipDescription;
        }

        public string Label { get; set; }
        public Uri ImageSourceLargeUri { get; set; }
        public Uri ImageSourceSmallUri { get; set; }
        public string ScreenTipHeader { get; set; }
        public string ScreenTipDescription { get; set; }
        public string ScreenTipFooter { get; set; }

        private static Uri ToUri(string s)
        {
            return s == null ? null : new Uri(s, UriKind.RelativeOrAbsolute);
        }
    }

    /// <summary>
    /// Parameter that a checkable ribbon control passes to CanExecute, so the handler can report
    /// whether the control shows checked.
    /// </summary>
    public interface ICheckableCommandParameter
    {
        bool Handled { get; set; }
        bool? IsChecked { get; set; }
    }
}
