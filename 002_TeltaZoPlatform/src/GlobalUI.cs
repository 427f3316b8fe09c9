namespace TeltaZo.Platform
{
  using System;
  using System.Diagnostics;
  using System.IO;
  using System.Windows;
  using System.Windows.Input;
  using Microsoft.Win32;

  using ActiproSoftware.Windows.Controls.Docking;
  using ActiproSoftware.Windows.DocumentManagement;
  using ActiproSoftware.Windows.Controls.Ribbon;
  using ActiproSoftware.Windows.Controls.Ribbon.Controls;
  using SlimDX.Direct3D9;
  using SlimDX;
  using TeltaZo.Power;
  using Path = System.IO.Path;

  /// <summary>
  /// Static access point for the main window's UI parts. Most members read straight through
  /// RibbonWindowArtToPart and throw NullReferenceException until it is assigned.
  /// </summary>
  [System.CLSCompliant(false)]
  public static class GlobalUI
  {
    /// <summary>
    /// Name of last saved file
    /// </summary>
    private static string m_saveFileName;

    public static PlatformSettings PlatformSettings { get; set; }

    /// <summary>
    /// Name of last saved file
    /// </summary>
    public static string SaveFileName
    {
      get { return m_saveFileName; }
      set { m_saveFileName = value; }
    }

    #region GUI's

    /// <summary>
    /// Main GUI's form
    /// </summary>
    public static ActiproSoftware.Windows.Controls.Docking.DockSite Docksite { get; set; }

    /// <summary>
    /// Form holding the ribbon
    /// </summary>
    public static WpfUIRibbonWindowArtToPart RibbonWindowArtToPart { get; set; }

    /// <summary>
    /// Gets a writable user settings file directory.
    /// This is useful for config files.
    /// </summary>
    public static string GetUserApplicationDirectory()
    {
      // Without a ribbon window this returns the roaming application data folder itself, with no
      // subfolder.
      string fullPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

      // The executable name is used to further divide the User settings.
      if (RibbonWindowArtToPart != null)
        fullPath = Path.Combine(fullPath, "quadaTro\\PowerArtToPart");

      // If the directory does not currently exist, it should be created.
      if (!Directory.Exists(fullPath))
        Directory.CreateDirectory(fullPath);

      return fullPath;
    }

    /// <summary>
    /// Save the recent documents list
    /// </summary>
    public static void SaveRecentDocuments()
    {
      // Tolerates a missing ribbon window, unlike the forwarding properties below.
      if (RibbonWindowArtToPart != null)
        RibbonWindowArtToPart.SaveRecentDocuments();
    }

    /// <summary>
    /// Load a saved recent documents list
    /// </summary>
    public static void LoadRecentDocuments()
    {
      if (RibbonWindowArtToPart != null)
        RibbonWindowArtToPart.LoadRecentDocuments();
    }

    /// <summary>
    /// Add specified document to the list of recent documents
    /// </summary>
    /// <param name="doc">The document to add</param>
    public static void AddRecentDocument(string doc)
    {
      // new Uri needs an absolute path or URI; a relative path throws UriFormatException.
      // RecentDocManager is read before the null-checked save, so this also throws when no ribbon
      // window is set.
      RecentDocManager.NotifyDocumentOpened(new Uri(doc));
      // The list is written after every addition, so no separate save step is needed.
      SaveRecentDocuments();
    }

    /// <summary>
    /// Opens the platform setting window
    /// </summary>
    public static void OpenPlatformSettingsWindow()
    {
      // Not null-checked; requires the ribbon window to exist.
      RibbonWindowArtToPart.OpenPlatformSettingsWindow();
    }

    /// <summary>
    /// Class for handling recent files
    /// </summary>
    public static ActiproSoftware.Windows.DocumentManagement.RecentDocumentManager RecentDocManager
    {
      get { return RibbonWindowArtToPart.recentDocManager; }
    }

    /// <summary>
    /// Main ribbon
    /// </summary>
    public static Ribbon ribbon
    {
      get { return RibbonWindowArtToPart.ribbon; }
    }

    /// <summary>
    /// NURBS modeling tab group
    /// </summary>
    public static WPFTabNurbsModeling NMTab
    {
      get { return RibbonWindowArtToPart.NMTab; }
    }

    /// <summary>
    /// Mesh modeling tab group
    /// </summary>
    public static WPFTabMeshModeling MeshTab
    {
      get { return RibbonWindowArtToPart.MeshTab; }
    }

    /// <summary>
    /// Sketching tab group
    /// </summary>
    public static WPFTabSketching SKTab
    {
      get { return RibbonWindowArtToPart.SKTab; }
    }
    /// <summary>
    /// Rendering tab group
    /// </summary>
    public static Tab RETab
    {
      get { return RibbonWindowArtToPart.RETab; }
    }

    /// <summary>
    /// Scenegraph tab group
    /// </summary>
    public static Tab SDMTab
    {
      get { return RibbonWindowArtToPart.SDMTab; }
    }

    /// <summary>
    /// Properties tab group
    /// </summary>
    public static WPFTabProperties PROPTab
    {
      get { return null; }
    }

    /// <summary>
    /// Viewing tab group
    /// </summary>
    public static WPFTabViewing VTab
    {
      get { return RibbonWindowArtToPart.VTab; }
    }

    /// <summary>
    /// Object Level tab group
    /// </summary>
    public static WPFTabObjectLevelArtToPart OLTab
    {
      get { return RibbonWindowArtToPart.OLATPTab; }
    }

    /// <summary>
    /// Accelerator keys
    /// </summary>
    public static InputBindingCollection InputBindings
    {
      get { return RibbonWindowArtToPart.InputBindings; }
    }

    /// <summary>
    /// File>Save button for saving current .3dm file
    /// </summary>
    public static Button FileSave_Button
    {
      get { return RibbonWindowArtToPart.FileSave_Button; }
    }

    /// <summary>
    /// File>Save As button for saving current .3dm file with new name
    /// </summary>
    public static Button FileSaveAs_Button
    {
      get { return RibbonWindowArtToPart.FileSaveAs_Button; }
    }

    /// <summary>
    /// File>Reset button for resetting data within the platform
    /// </summary>
    public static Button ResetButton
    {
      get { return RibbonWindowArtToPart.ResetButton; }
    }

    /// <summary>
    /// File>Open button for opening a .3dm file
    /// </summary>
    public static Button FileOpen_Button
    {
      get { return RibbonWindowArtToPart.FileOpen_Button; }
    }

    /// <summary>
    /// File>Import button for importing a .igs, .iges or .obj file
    /// </summary>
    public static Button FileImport_Button
    {
      get { return RibbonWindowArtToPart.FileImport_Button; }
    }

    /// <summary>
    /// File>Export button for exporting to either IGES (IGES), Parasolid (X_T), OBJ (OBJ) or Wavefront (OBJ) formats
    /// </summary>
    public static Button FileExport_Button
    {
      get { return RibbonWindowArtToPart.FileExport_Button; }
    }

    /// <summary>
    /// File>Export button for exporting currently seleceted object(s)
    /// </summary>
    public static Button FileExportSelected_Button
    {
      get { return RibbonWindowArtToPart.FileExportSelected_Button; }
    }

    /// <summary>
    /// Saves wip to the open '3dm' file, and increment the '3dm' filename
    /// For instance, if the '3dm' file is named 'Obj7.3dm', increment
    /// and save it as 'Obj8.3dm'
    /// </summary>
    public static Button StatusBarSaveAndIncrementButton
    {
      get { return RibbonWindowArtToPart.StatusBarSaveAndIncrementButton; }
    }

    /// <summary>
    /// Zoom extents button - statusbar
    /// </summary>
    public static Button StatusBarZoomAllButton
    {
      get { return RibbonWindowArtToPart.StatusBarZoomAllButton; }
    }

    /// <summary>
    /// Toggles between perspective and parallel projection - statusbar
    /// </summary>
    public static Button StatusBarToggleViewButton
    {
      get { return RibbonWindowArtToPart.StatusBarToggleViewButton; }
    }

    /// <summary>
    /// Button to open up settings window
    /// </summary>
    public static Button Options_Button
    {
      get { return RibbonWindowArtToPart.Options_Button; }
    }

    /// <summary>
    /// Theme of Ribbon
    /// </summary>
    public static string RibbonTheme { get; set; }

    #endregion GUI's

    #region Windows
    /// <summary>
    /// PropGridWindow for our Selection
    /// </summary>
    public static PropGridWindow PropGridWindow { get; set; }

    public static EditPanel EditPanel { get; set; }

    public static CommandStackViewer CommandStackViewerWindow { get; set; }

    public static ObjectViewer ObjectViewerWindow { get; set; }

    public static SelectionViewer SelectionPropertiesWindow { get; set; }

    public static ImportCadTracker TrackerWindow { get; set; }

    public static ExportTracker ExportTrackerWindow { get; set; }

    public static SWPropGridWindow GetPropertyGridWindow(object obj)
    {
      // Each call builds a new window. Showing and closing it is left to the caller.
      SWPropGridWindow win = new SWPropGridWindow(null, null);

      win.propertyGrid.SelectedObject = obj;
      win.Topmost = true;
      win.IsMaximizeButtonVisible = false;
      // Always on top and sized to fit the grid, with no maximize button.
      win.SizeToContent = SizeToContent.WidthAndHeight;

      return win;
    }

    public static void RefreshPropertyGridWindow(SWPropGridWindow win)
    {
      // The selection command mode is notified even when win is null, so it is told of the change
      // whether or not a grid window exists.
      VPGASubObjectSelectionCmdMode selectionMode = Global.GetSelectionCmdMode();
      selectionMode.PropertyChangedEvent();

      if (win != null)
      {
        win.propertyGrid.Refresh();
      }
    }
    #endregion Windows

    public static void DisplayError(string aStartText)
    {
      // Windows Forms message box with no owner window, captioned "ERROR".
      System.Windows.Forms.MessageBox.Show(aStartText, "ERROR");
    }

    public static void DisplayError(string aStartText, string windowCaption)
    {
      System.Windows.Forms.MessageBox.Show(aStartText, windowCaption);
    }

    public static void SetAppCursor(System.Windows.Input.Cursor cursor)
    {
      if (Global.ActiveViewport == null)
        return;
      if (Global.ActiveViewport.m_SlimDXControl == null)
        return;
      // The cursor is set on the active viewport's render control. The method returns silently
      // when that control is null.
      SlimDX.Wpf.SlimDXControl ctrl = Global.ActiveViewport.m_SlimDXControl as SlimDX.Wpf.SlimDXControl;
      ctrl.Cursor = cursor;
    }

    public static void ResetAppArrowCursor()
    {
      // Checks both the viewport and its control before setting the cursor.
      if (Global.ActiveViewport == null)
        return;
      if (Global.ActiveViewport.m_SlimDXControl == null)
        return;
      SlimDX.Wpf.SlimDXControl ctrl = Global.ActiveViewport.m_SlimDXControl as SlimDX.Wpf.SlimDXControl;
      ctrl.Cursor = System.Windows.Input.Cursors.Arrow;
    }

    [NonSerialized]
    private static WPFDXWindow m_DebuggerWindow = null;
    public static WPFDXWindow DebuggerWindow
    {
      get { return m_DebuggerWindow; }
      // Only the debug-window methods below replace this instance.
      private set { m_DebuggerWindow = value; }
    }

    /// <summary>
    /// Reuses the current debug window, creating it if needed. It renders one frame non-modally,
    /// optionally prints the screen, and traces and swallows any exception.
    /// </summary>
    public static void DrawDebugWindow(bool bPrintScreen, bool center)
    {
      Device origDevice = Global.Device;
      try
      {
        if (DebuggerWindow == null)
        {
          WPFDXWindow win = new TeltaZo.Platform.WPFDXWindow();
          win.Closed += (s, a) => { if (object.ReferenceEquals(DebuggerWindow, win)) DebuggerWindow = null; };
          DebuggerWindow = win;
        }

        if (center)
          DebuggerWindow.Viewport.Camera.ReCenter(Global.OpenContext.ObjectCenter, Global.OpenContext.ObjectRadius);

        Viewport origViewport = Global.ActiveViewport;

        try
        {
          // Global.Device and the active viewport point at the debug window while it renders. The
          // originals are put back after printing.
          Global.Device = DebuggerWindow.Device;
          Global.OpenContext.ViewportContainer.ActiveChild.ActiveChild = DebuggerWindow.Viewport;

          Global.CommandModeController.PushCommandMode(new ViewingCommandMode());

          // Show returns at once. The window stays open after this method ends.
          DebuggerWindow.Show();

          DebuggerWindow.Viewport.Render(false, null);

          if (bPrintScreen)
            DebuggerWindow.Viewport.PrintScreen();
        }
        finally
        {
          Global.Device = origDevice;
          Global.OpenContext.ViewportContainer.ActiveChild.ActiveChild = origViewport;
        }
      }
      catch (Exception e)
      {
        System.Diagnostics.Trace.WriteLine(e.ToString());
      }
    }

    /// <summary>
    /// Always closes any existing debug window and opens a new one modally. Closing disposes that
    /// window's device.
    /// </summary>
    public static void ShowDebugWindow(bool center)
    {
      Device origDevice = Global.Device;
      SlimDX.Direct3D9.Font origFont = Global.DxFont;
      try
      {
        if (DebuggerWindow != null)
        {
          DebuggerWindow.Close();
        }

        DebuggerWindow = new TeltaZo.Platform.WPFDXWindow();

        if (center)
          DebuggerWindow.Viewport.Camera.ReCenter(Global.OpenContext.ObjectCenter, Global.OpenContext.ObjectRadius);

        Viewport origViewport = Global.ActiveViewport;

        try
        {
          Global.Device = DebuggerWindow.Device;
          // DxFont is cleared while the debug device is current. The finally block puts back the
          // original font.
          Global.DxFont = null;
          Global.OpenContext.ViewportContainer.ActiveChild.ActiveChild = DebuggerWindow.Viewport;

          Global.CommandModeController.PushCommandMode(new ViewingCommandMode());

          // Blocks until the user closes the window.
          DebuggerWindow.ShowDialog();

          // Cleared so a later call creates a new window. WPF cannot show a window again once it
          // has been closed.
          DebuggerWindow = null;
        }
        finally
        {

          // Runs even if ShowDialog throws, so the main viewport, device and font are always put
          // back.
          Global.OpenContext.ViewportContainer.ActiveChild.ActiveChild = origViewport;
          Global.Device = origDevice;
          Global.DxFont = origFont;
        }
      }
      catch (Exception e)
      {
        // Failures are only traced; nothing is shown to the user.
        System.Diagnostics.Trace.WriteLine(e.ToString());
      }
    }

  }
}
