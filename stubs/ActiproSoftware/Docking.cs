// Stand-in for the ActiproSoftware WPF docking library (outside UI library): the dock site, its
// workspace, tool windows and the layout serializer. Tool windows are plain content controls that
// remember their dock site and state; there is no docking layout engine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ActiproSoftware.Windows.Controls.Docking
{
    public enum Direction
    {
        Left,
    }

    public enum TabOverflowBehavior
    {
        Scroll,
    }

    /// <summary>Arguments of DockSite.WindowActivated / WindowDeactivated.</summary>
    public class DockingWindowEventArgs : RoutedEventArgs
    {
    }

    /// <summary>Hosts the tool windows; its content is normally a Workspace.</summary>
    public class DockSite : ContentControl
    {
        internal readonly List<ToolWindow> ToolWindows = new List<ToolWindow>();

        public Workspace Workspace
        {
            get { return Content as Workspace; }
        }

        public TabOverflowBehavior ToolWindowsTabOverflowBehavior { get; set; }

        public event EventHandler<DockingWindowEventArgs> WindowActivated;
        public event EventHandler<DockingWindowEventArgs> WindowDeactivated;
    }

    /// <summary>The central document area of a dock site.</summary>
    public class Workspace : ContentControl
    {
    }

    /// <summary>A dockable window that belongs to a dock site; Dock, Float and AutoHide only open it.</summary>
    public class ToolWindow : ContentControl
    {
        /// <summary>For the XAML compiler, which needs a default constructor on a XAML root.</summary>
        public ToolWindow()
        {
        }

        public ToolWindow(DockSite dockSite)
        {
            DockSite = dockSite;
            dockSite?.ToolWindows.Add(this);
        }

        public ToolWindow(DockSite dockSite, string name, string title, ImageSource image, object content)
            : this(dockSite)
        {
            if (name != null)
                Name = name;
            Title = title;
            Content = content;
        }

        public string Title { get; set; }

        public DockSite DockSite { get; private set; }
        public bool IsOpen { get; private set; }

        public void Open()
        {
            IsOpen = true;
            Visibility = Visibility.Visible;
        }

        public void Close()
        {
            IsOpen = false;
            Visibility = Visibility.Collapsed;
        }

        /// <summary>Collapses the window to the side of its dock site; it stays open.</summary>
        public void AutoHide()
        {
            Open();
        }

        public void Dock(DockSite dockSite, Direction direction)
        {
            if (dockSite != DockSite)
            {
                DockSite?.ToolWindows.Remove(this);
                DockSite = dockSite;
                dockSite?.ToolWindows.Add(this);
            }
            Open();
        }

        public void Float(Point location, Size size)
        {
            Open();
        }
    }
}

namespace ActiproSoftware.Windows.Controls.Docking.Serialization
{
    public enum DockSiteSerializationBehavior
    {
        All,
    }

    /// <summary>
    /// Saves and restores which tool windows of a dock site are open: one line per tool window,
    /// "name&lt;TAB&gt;open".
    /// </summary>
    public class DockSiteLayoutSerializer
    {
        public DockSiteSerializationBehavior SerializationBehavior { get; set; }

        public string SaveToString(DockSite dockSite)
        {
            StringBuilder sb = new StringBuilder();
            foreach (ToolWindow w in dockSite.ToolWindows)
                sb.Append(w.Name).Append('\t').Append(w.IsOpen).Append('\n');
            return sb.ToString();
        }

        public void SaveToFile(string path, DockSite dockSite)
        {
            File.WriteAllText(path, SaveToString(dockSite));
        }

        public void LoadFromFile(string path, DockSite dockSite)
        {
            foreach (string line in File.ReadAllLines(path))
            {
                string[] parts = line.Split('\t');
                if (parts.Length != 2)
                    continue;
                ToolWindow w = dockSite.ToolWindows.Find(t => t.Name == parts[0]);
                if (w == null)
                    continue;
                if (parts[1] == bool.TrueString)
                    w.Open();
                else
                    w.Close();
            }
        }
    }
}
