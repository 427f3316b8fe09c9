using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace TeltaZo.Platform
{
  public static class ExtensionMethods
  {
    private static Action EmptyDelegate = delegate() { };
    /// <summary>
    /// Lets the dispatcher process pending tasks at render priority, so that
    /// updates may happen on screen.
    /// </summary>
    public static void Refresh(this UIElement uiElement)
    {
      // Invoking an empty delegate synchronously at Render priority blocks until queued work at
      // Render priority or higher, including layout and rendering, has run.
      uiElement.Dispatcher.Invoke(DispatcherPriority.Render, EmptyDelegate);
    }
  }
}
