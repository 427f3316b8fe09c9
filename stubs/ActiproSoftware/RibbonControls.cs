// Stand-in for the ActiproSoftware WPF ribbon controls (outside UI library): tabs, groups, the
// ribbon buttons and menus, the application menu, context menu and mini toolbar. Each is the
// nearest plain WPF control plus the members 002 sets.
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using WpfControls = System.Windows.Controls;

namespace ActiproSoftware.Windows.Controls.Ribbon.Controls
{
    /// <summary>Size a ribbon control is shown at (same order as 001's PlatformSettings.MyVariant).</summary>
    public enum VariantSize
    {
        Collapsed,
        Small,
        Medium,
        Large,
    }

    /// <summary>Arguments of a ribbon button's Click.</summary>
    public class ExecuteRoutedEventArgs : RoutedEventArgs
    {
    }

    /// <summary>A ribbon tab: a list of groups.</summary>
    public class Tab : WpfControls.ItemsControl
    {
        public string Label { get; set; }
    }

    /// <summary>A group of controls on a tab.</summary>
    public class Group : WpfControls.ItemsControl
    {
        public string Label { get; set; }
    }

    /// <summary>A ribbon button, usually bound to a RibbonCommand.</summary>
    public class Button : WpfControls.Button
    {
        public Button()
        {
            base.Click += (sender, e) => Click?.Invoke(this, new ExecuteRoutedEventArgs());
        }

        public Button(ICommand command) : this()
        {
            Command = command;
        }

        /// <summary>Raised when the button is clicked (it also runs its Command).</summary>
        public new event EventHandler<ExecuteRoutedEventArgs> Click;

        public string Label { get; set; }

        public VariantSize VariantSize { get; set; } = VariantSize.Large;

        public Size ImageSourceSmallSize { get; set; }
        public string ScreenTipHeader { get; set; }
        public string ScreenTipFooter { get; set; }
    }

    /// <summary>A button that opens a menu; the menu is its content.</summary>
    public class PopupButton : WpfControls.Button
    {
        public string Label { get; set; }
    }

    /// <summary>The menu inside a PopupButton.</summary>
    public class Menu : WpfControls.Menu
    {
    }

    public class RadioButton : WpfControls.RadioButton
    {
        public string Label { get; set; }
    }

    public class CheckBox : WpfControls.CheckBox
    {
        public string Label { get; set; }
    }

    /// <summary>A row of buttons (and other small controls) shown together.</summary>
    public class ButtonGroup : WpfControls.ItemsControl
    {
        public VariantSize VariantSize { get; set; } = VariantSize.Large;
    }

    public class Separator : WpfControls.Separator
    {
    }

    /// <summary>A small toolbar shown near the pointer.</summary>
    public class MiniToolBar : WpfControls.ToolBar
    {
        public VariantSize VariantSize { get; set; } = VariantSize.Large;
    }

    /// <summary>A context menu that may carry a mini toolbar.</summary>
    public class ContextMenu : WpfControls.ContextMenu
    {
        public MiniToolBar MiniToolBar { get; set; }
    }

    /// <summary>The application (file) menu: its items are buttons.</summary>
    public class ApplicationMenu : WpfControls.Menu
    {
        public object AdditionalContent { get; set; }
        public Collection<UIElement> FooterButtons { get; } = new Collection<UIElement>();
    }

    /// <summary>The recent-documents part of the application menu; holds the document manager.</summary>
    [System.Windows.Markup.ContentProperty(nameof(RecentDocumentManager))]
    public class RecentDocumentMenu : WpfControls.Control
    {
        public DocumentManagement.RecentDocumentManager RecentDocumentManager { get; set; }
    }
}

namespace ActiproSoftware.Windows.Controls.Ribbon.UI
{
    using ActiproSoftware.Windows.Controls.Ribbon.Controls;

    public static class MiniToolBarService
    {
        /// <summary>Opens the toolbar in a popup at <paramref name="location"/> relative to <paramref name="target"/>.</summary>
        public static void Show(MiniToolBar toolBar, UIElement target, Point location)
        {
            Popup popup = new Popup
            {
                Child = toolBar,
                PlacementTarget = target,
                Placement = PlacementMode.Relative,
                HorizontalOffset = location.X,
                VerticalOffset = location.Y,
                StaysOpen = false,
            };
            popup.IsOpen = true;
        }
    }
}
