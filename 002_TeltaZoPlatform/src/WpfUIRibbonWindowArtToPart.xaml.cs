/*
 * Builds and runs the main ribbon window: the constructor loads the XAML, creates the Direct3D 9
 * device through SlimDX, publishes the window, its dock site and the device through GlobalUI and
 * Global, registers command bindings, ties ribbon buttons to commands, restores recent documents
 * and may load a serialized SubDExecutive named on the command line. Device setup enumerates
 * adapters, ranks each enumerated device combo against an ideal settings target and builds
 * validated settings from the winner. The IDeviceCreation callbacks release and rebuild device
 * resources on destroy, loss and reset. On closing it saves state, hands the edited executive
 * back, tears down DirectX and exits.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Markup;

using ActiproSoftware.Windows;
using ActiproSoftware.Windows.Controls.Ribbon;
using ActiproSoftware.Windows.Controls.Docking;
using ActiproSoftware.Windows.Controls.Ribbon.Controls;
using ActiproSoftware.Windows.Controls.PropertyGrid;
using ActiproSoftware.Windows.Controls.PropertyGrid.Primitives;
using ActiproSoftware.Windows.Converters;
using ActiproSoftware.Windows.IO;
using ActiproSoftware.Windows.Input;
using ActiproSoftware.Windows.DocumentManagement;
using ActiproSoftware.Windows.Media;
using ActiproSoftware.Windows.Media.Imaging;
using ActiproSoftware.Windows.Serialization;
using ActiproSoftware.Windows.Skinning;
using ActiproSoftware.Windows.Media.Animation;
using ActiproSoftware.Windows.Serialization.Schema;
using ActiproSoftware.Windows.Controls.Docking.Serialization;
using ActiproSoftware.Windows.Themes;

using SlimDX;
using SlimDX.Direct3D9;
using SlimDX.Direct3D9.Initializers;

using TeltaZo.IwGeometry;
using TeltaZo.Power;
using TeltaZo.Poly;
using TeltaZo.Platform;
using TeltaZo.SubdivisionLibrary;
using TeltaZo.UtilityToolkit;
using System.Xml.Serialization;

namespace TeltaZo.Platform
{
  [CLSCompliant(false)]
  public partial class WpfUIRibbonWindowArtToPart : RibbonWindow, IDeviceCreation, IDisposable
  {
    /// <summary>
    /// Direct3D factory object; InitializeGraphics makes it a Direct3DEx instance when useDeviceEx
    /// is true, and the Manager property exposes it to the enumeration, format checks and
    /// capability queries.
    /// </summary>
    public SlimDX.Direct3D9.Direct3D direct3d = null;
    /// <summary>
    /// Rendering device shared with the rest of the program through Global.Device; it stays null
    /// when both creation attempts in InitializeGraphics throw.
    /// </summary>
    public SlimDX.Direct3D9.Device m_device = null;
    /// <summary>
    /// Set by InitializeGraphics from the OS version; it decides which device class is constructed
    /// and whether multisampling survives, and is copied to Global.UseEx.
    /// </summary>
    bool useDeviceEx = false;
    /// <summary>
    /// Text font; OnDestroyDevice disposes it only while it is not already disposed.
    /// </summary>
    public SlimDX.Direct3D9.Font statsFont;

    /// <summary>
    /// Sprite used for text drawing; OnDestroyDevice disposes and nulls it, and OnResetDevice then
    /// creates a new one, or only resets it when it still exists.
    /// </summary>
    public Sprite m_textSprite;

    /// <summary>
    /// Capabilities last passed to ModifyDeviceSettings, kept on the window for later queries.
    /// </summary>
    public Capabilities m_pCaps;

    public PropGridWindow objCont = null;

    public ToolWindow tw;
    /// <summary>
    /// Layout string produced by the most recent SaveUILayout; it is static, so every instance of
    /// the window shares it.
    /// </summary>
    static string dockSiteLayout = null;
    /// <summary>
    /// Guard read by SaveUILayout so that no save runs while LoadUILayout is applying a stored
    /// layout.
    /// </summary>
    private bool isLoadingLayout = false;

    /// <summary>
    /// Serializer for the dock site layout, created once in the constructor and used by both
    /// SaveUILayout and LoadUILayout.
    /// </summary>
    private DockSiteLayoutSerializer layoutSerializer;

    /// <summary>
    /// Dependency property for the render engine, with a default of null; the exit and closing
    /// paths call into the engine only after testing it for null.
    /// </summary>
    public static readonly DependencyProperty RenderEngineProperty = DependencyProperty.Register("RenderEngine", typeof(MyRenderEngine), typeof(WpfUIRibbonWindowArtToPart), new PropertyMetadata(null));

    /// <summary>
    /// Wrapper over RenderEngineProperty, so bindings and styles in the XAML can set the same
    /// value.
    /// </summary>
    public MyRenderEngine RenderEngine
    {
      get { return (MyRenderEngine)GetValue(RenderEngineProperty); }
      set { SetValue(RenderEngineProperty, value); }
    }

    /// <summary>
    /// Presentation parameters that InitializeGraphics fills and hands to the device constructor.
    /// </summary>
    public SlimDX.Direct3D9.PresentParameters PresentParams
    {
      get
      {
        return m_presentParams;
      }
    }

    /// <summary>
    /// Starts as a fresh parameter set; InitializeGraphics fills in the depth, multisample, swap
    /// and window fields before creating the device.
    /// </summary>
    private SlimDX.Direct3D9.PresentParameters m_presentParams = new SlimDX.Direct3D9.PresentParameters();
    /// <summary>
    /// Seeded in InitializeGraphics with adapter 0, a hardware device and hardware vertex
    /// processing, then replaced by the result of FindValidDeviceSettings.
    /// </summary>
    private TeltaZo.UtilityToolkit.DeviceSettings deviceSettings = new TeltaZo.UtilityToolkit.DeviceSettings();

    /// <summary>
    /// Created on the first call to OpenPlatformSettingsWindow and reused afterwards, which keeps
    /// its change handler from being attached more than once.
    /// </summary>
    private PlatformSettingsGridWindow PlatformSettingsWindow { get; set; }

    /// <summary>
    /// Candidate depth-stencil formats, refilled by ResetPossibleDepthStencilFormats before each
    /// probing pass; static, so shared across instances.
    /// </summary>
    private static List<SlimDX.Direct3D9.Format> depthStencilPossibleList = new List<SlimDX.Direct3D9.Format>();
    /// <summary>
    /// Candidate multisample types, refilled by ResetPossibleMultisampleTypeList before the
    /// multisample probing pass.
    /// </summary>
    private static List<SlimDX.Direct3D9.MultisampleType> multiSampleTypeList = new List<SlimDX.Direct3D9.MultisampleType>();
    /// <summary>
    /// Behavior applied to layoutSerializer; it is All at construction and is set to All again
    /// before every save.
    /// </summary>
    static DockSiteSerializationBehavior serializationBehavior = DockSiteSerializationBehavior.All;


    /// <summary>
    /// Startup order matters: the theme catalog is registered before InitializeComponent builds the
    /// themed XAML, the device is created before the viewport control is placed in the workspace,
    /// and command bindings are registered before buttons receive their commands. A XAML parse
    /// failure ends construction early after showing a message.
    /// </summary>
    public WpfUIRibbonWindowArtToPart()
    {
      // Registers the theme catalog before any themed control exists, so the ribbon XAML can
      // resolve its theme resources.
      ThemeCatalogRegistrarBase<ThemesOfficeThemeCatalog>.Register();

      // Turns on SlimDX object tracking for every SlimDX object created afterwards, including the
      // device made below.
      SlimDX.Configuration.EnableObjectTracking = true;

      try
      {
        InitializeComponent();
      }
      catch (XamlParseException inner)
      {
        // The inner exception is shown because it carries the underlying cause of the parse
        // failure.
        string s = "Error loading main ribbon xaml:\n" + inner.InnerException;
        MessageBox.Show(s);
        // Returning here skips every set-up step below: no serializer, device, global
        // registrations or command bindings are created for this window.
        return;
      }

      // Built once per window and shared by the save and load methods of the dock layout.
      layoutSerializer = new DockSiteLayoutSerializer();
      layoutSerializer.SerializationBehavior = serializationBehavior;


      //Initialize Managed Direct3D Graphics
      InitializeGraphics();

      // Publishes the dock site and this window; every Connect method below reaches the ribbon
      // tabs through GlobalUI.RibbonWindowArtToPart, so these assignments must precede
      // ConnectCommandsToTools.
      GlobalUI.Docksite = this.myDockSite;
      GlobalUI.RibbonWindowArtToPart = this;
      // The edit panel is created on the dock site just published, which is why it follows the two
      // assignments above.
      GlobalUI.EditPanel = new EditPanel(GlobalUI.Docksite, null, null);

      // Installs the callback objects the libraries use to reach the UI;
      // BuildOptimalDeviceSettings, for one, reads the window size through
      // GlobalFramework.UICallback.
      GlobalFramework.UICallback = new WPFUICallbackClass();
      TeltaZo.SubdivisionLibrary.GlobalLibrary.GlobalCallback = new GlobalCallbackClassImplementation();
      // Each debug-window handler is added only while its event has no subscribers, so
      // constructing the window a second time does not attach the handler twice.
      if (TeltaZo.IwGeometry.Gfx.ShowDebugWindowEvent == null)
        TeltaZo.IwGeometry.Gfx.ShowDebugWindowEvent += new Gfx.ShowDebugWindowCallback(GlobalUI.ShowDebugWindow);
      if (TeltaZo.IwGeometry.Gfx.DrawDebugWindowEvent == null)
        TeltaZo.IwGeometry.Gfx.DrawDebugWindowEvent += new Gfx.DrawDebugWindowCallback(GlobalUI.DrawDebugWindow);
      IwCacheMgrBrep cacheMgrBrep = new IwCacheMgrBrep(100, 100, 100, 100);

      // The open-context container is created before the workspace content and the command set-up
      // below.
      Global.OpenContextContainer = new PlatformContextContainer("Open Context");

      // hook up the attribute reader for external attributes
      IwBrepData.DirectAttributeReaderEvent = new IwBrepData.DirectAttributeReaderCallback(PlatformContext.DirectAttributeReader);

      // The dock site gets a new workspace whose content is the active viewport's SlimDX control,
      // so the 3D view fills the central document area.
      myDockSite.Content = new Workspace();
      myDockSite.Workspace.Content = Global.ActiveViewport.m_SlimDXControl;

      // Binds the dock site background to the BackgroundColor setting through
      // ColorStringConverter, so a change made in the settings grid repaints the background
      // without further code.
      Binding myBinding = new Binding("BackgroundColor");
      myBinding.Source = Global.PlatformSettings;
      myBinding.Converter = new ColorStringConverter();
      myDockSite.SetBinding(Control.BackgroundProperty, myBinding);


      // Object viewer tool window registered on the dock site under the name "objectViewer".
      GlobalUI.ObjectViewerWindow = new ObjectViewer(GlobalUI.Docksite, "objectViewer", "Object Viewer");

      // Each command group adds its CommandBindings to this window, so commands invoked from
      // controls inside the window find their handlers here.
      UISubDModelingCommands.InitializeComponent(this.CommandBindings);
      UIPrimitiveCommands.InitializeComponent(this.CommandBindings);
      UIBrepModelingCommands.InitializeComponent(this.CommandBindings);
      UIPolyModelingCommands.InitializeComponent(this.CommandBindings);
      UISubdApplicationCommands.InitializeCommands(this.CommandBindings);
      UIObjectLevelCommands.InitializeCommands(this.CommandBindings);
      UIBrepModelingCommands.InitializeComponent(this.CommandBindings);
      UISketchingCommands.InitializeComponent(this.CommandBindings);
      UIMeshCommands.InitializeCommands(this.CommandBindings);
      // Assigns the commands registered just above to the ribbon buttons.
      ConnectCommandsToTools();

      // Restores the recent-document list before the command line is examined.
      LoadRecentDocuments();

      // Runs last, after the viewport and open context exist, because it may add a deserialized
      // object to Global.OpenContext and select it.
      LoadExecutiveFromMax();
    }

    #region IDisposable Members

    /// <summary>
    /// Dispose pattern entry: releases the DirectX objects through Dispose(true) and tells the
    /// garbage collector to skip finalization of this window.
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
    #endregion

    /// <summary>
    /// Only the disposing path does work; a call with false releases nothing. Each object is tested
    /// for null because device creation or an earlier OnDestroyDevice may have left it unset.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (direct3d != null)
          direct3d.Dispose();
        if (m_device != null)
          m_device.Dispose();
        if (m_textSprite != null)
          m_textSprite.Dispose();
        // The shared font in Global.DxFont is released here together with this window's own
        // objects.
        if (Global.DxFont != null)
          Global.DxFont.Dispose();
      }
    }

    /// <summary>
    /// Each helper wires one ribbon tab, reaching it through GlobalUI.RibbonWindowArtToPart, which
    /// the constructor has already pointed at this window.
    /// </summary>
    private void ConnectCommandsToTools()
    {
      this.ConnectSubDModelingCommandsToTools();
      this.ConnectReverseEngineeringCommandsToTools();
      this.ConnectSubdApplicationCommandsToTools();
      this.ConnectPrimitiveCommandsToTools();
      this.ConnectObjectLevelCommandsToTools();
      this.ConnectSketchCommandsToTools();
      this.ConnectMeshModelingCommandsToTools();
      this.ConnectNURBSModelingCommandsToTools();

    }

    /// <summary>
    /// Wires the OLATPTab buttons first, then collapses a set of them when bit value 8 of
    /// Global.PlatformSettings.Products is clear; collapsed buttons keep their commands.
    /// </summary>
    private void ConnectObjectLevelCommandsToTools()
    {
      GlobalUI.RibbonWindowArtToPart.OLATPTab.CADToPolyButton.Command = UIPolyModelingCommands.CADToPolyCommand;
      GlobalUI.RibbonWindowArtToPart.OLATPTab.SketchToSubDButton.Command = UIPolyModelingCommands.SketchToSubDCommand;

      GlobalUI.RibbonWindowArtToPart.OLATPTab.NewSubDUsingReferenceButton.Command = UIPrimitiveCommands.NewSubDUsingReferenceCommand;
      GlobalUI.RibbonWindowArtToPart.OLATPTab.NewPolyButton.Command = UIPrimitiveCommands.NewPolyCommand;
      GlobalUI.RibbonWindowArtToPart.OLATPTab.NewPolyWithConstraintButton.Command = UIPrimitiveCommands.NewPolyWithConstraintCommand;
      GlobalUI.RibbonWindowArtToPart.OLATPTab.TestScannedButton.Command = UIPrimitiveCommands.RegressionTestScannedCommand;
      GlobalUI.RibbonWindowArtToPart.OLATPTab.TestButton.Command = UIPrimitiveCommands.RegressionTestCommand;

      GlobalUI.RibbonWindowArtToPart.OLATPTab.RenderButton.Command = UIPrimitiveCommands.RenderCommand;
      GlobalUI.RibbonWindowArtToPart.OLATPTab.BooleanCmdButton.Command = UISubDModelingCommands.BooleanCmdMode;
      GlobalUI.RibbonWindowArtToPart.OLATPTab.unhideAllObjectsButton.Command = UIObjectLevelCommands.UnhideAllObjectsRibbonCmd;

      GlobalUI.RibbonWindowArtToPart.OLATPTab.transparencyToggleButton.Command = UIObjectLevelCommands.TransparencyToggleRibbonCmd;
      GlobalUI.RibbonWindowArtToPart.OLATPTab.hideSelectedObjectsButton.Command = UIObjectLevelCommands.HideSelectedObjectsRibbonCmd;
      GlobalUI.RibbonWindowArtToPart.OLATPTab.hideUnselectedObjectsButton.Command = UIObjectLevelCommands.HideUnselectedObjectsRibbonCmd;

      GlobalUI.RibbonWindowArtToPart.OLATPTab.cloneObjectsButton.Command = UIObjectLevelCommands.CloneObjectsRibbonCmd;

      GlobalUI.RibbonWindowArtToPart.OLATPTab.animateObjectsButton.Command = UIObjectLevelCommands.AnimateObjectsRibbonCmd;
      GlobalUI.RibbonWindowArtToPart.OLATPTab.VoiceInputToggleButton.Command = UIObjectLevelCommands.VoiceInputToggleRibbonCmd;
      GlobalUI.RibbonWindowArtToPart.OLATPTab.SaveAndIncrementButton.Command = UISubdApplicationCommands.SaveAndIncrementFileRibbonCmd;
      GlobalUI.RibbonWindowArtToPart.OLATPTab.zoomAllButton.Command = UISubdApplicationCommands.ZoomAllRibbonCmd;
      GlobalUI.RibbonWindowArtToPart.OLATPTab.zoomSelectedButton.Command = UISubdApplicationCommands.ZoomSelectedRibbonCmd;

      GlobalUI.RibbonWindowArtToPart.OLATPTab.PlatformSettings_Button.Command = UISubdApplicationCommands.PlatformSettingsRibbonCmd;

      // If it is not Mechanical Platform, disable certain commands
      if (((int)Global.PlatformSettings.Products & 8) == 0)
      {
        // For example a Products value of 12 keeps these items visible because 12 & 8 is 8, while
        // a value of 4 gives 0 and collapses them.
        GlobalUI.RibbonWindowArtToPart.OLATPTab.Scripting.Visibility = System.Windows.Visibility.Collapsed;
        GlobalUI.RibbonWindowArtToPart.OLATPTab.Testing.Visibility = System.Windows.Visibility.Collapsed;
        GlobalUI.RibbonWindowArtToPart.OLATPTab.ConstructionPlane.Visibility = System.Windows.Visibility.Collapsed;
        GlobalUI.RibbonWindowArtToPart.OLATPTab.SaveAndIncrementButton.Visibility = System.Windows.Visibility.Collapsed;
        GlobalUI.RibbonWindowArtToPart.OLATPTab.CADToPolyButton.Visibility = System.Windows.Visibility.Collapsed;
        GlobalUI.RibbonWindowArtToPart.OLATPTab.SketchToSubDButton.Visibility = System.Windows.Visibility.Collapsed;
        GlobalUI.RibbonWindowArtToPart.OLATPTab.NewSubDUsingReferenceButton.Visibility = System.Windows.Visibility.Collapsed;
        GlobalUI.RibbonWindowArtToPart.OLATPTab.NewPolyButton.Visibility = System.Windows.Visibility.Collapsed;
        GlobalUI.RibbonWindowArtToPart.OLATPTab.NewPolyWithConstraintButton.Visibility = System.Windows.Visibility.Collapsed;
        GlobalUI.RibbonWindowArtToPart.OLATPTab.TestScannedButton.Visibility = System.Windows.Visibility.Collapsed;
        GlobalUI.RibbonWindowArtToPart.OLATPTab.TestButton.Visibility = System.Windows.Visibility.Collapsed;
        GlobalUI.RibbonWindowArtToPart.OLATPTab.RenderButton.Visibility = System.Windows.Visibility.Collapsed;
        GlobalUI.RibbonWindowArtToPart.OLATPTab.BooleanCmdButton.Visibility = System.Windows.Visibility.Collapsed;
        GlobalUI.RibbonWindowArtToPart.OLATPTab.cloneObjectsButton.Visibility = System.Windows.Visibility.Collapsed;
        GlobalUI.RibbonWindowArtToPart.OLATPTab.animateObjectsButton.Visibility = System.Windows.Visibility.Collapsed;
        GlobalUI.RibbonWindowArtToPart.OLATPTab.VoiceInputToggleButton.Visibility = System.Windows.Visibility.Collapsed;
      }
    }

    /// <summary>
    /// Wires the OLATPTab creation, primitive, script, plane and sketch buttons; NewPolyButton also
    /// receives the same command in ConnectObjectLevelCommandsToTools.
    /// </summary>
    private void ConnectPrimitiveCommandsToTools()
    {
      GlobalUI.RibbonWindowArtToPart.OLATPTab.SubDToNURBSButton.Command = UISubDModelingCommands.CreateBrepCommand;
      GlobalUI.RibbonWindowArtToPart.OLATPTab.ClearHistoryButton.Command = UISubDModelingCommands.ClearHistoryCommand;
      GlobalUI.RibbonWindowArtToPart.OLATPTab.AddConstraintBrepButton.Command = UIPolyModelingCommands.CreateBrepConstraintCommand;
      GlobalUI.RibbonWindowArtToPart.OLATPTab.deleteObjectsButton.Command = UIObjectLevelCommands.DeleteSelectedObjectsRibbonCmd;
      GlobalUI.RibbonWindowArtToPart.OLATPTab.editSelectedButton.Command = UIObjectLevelCommands.EditSelectedObjectRibbonCmd;

      GlobalUI.RibbonWindowArtToPart.OLATPTab.BoxButton.Command = UIPrimitiveCommands.SubDBoxCommand;
      GlobalUI.RibbonWindowArtToPart.OLATPTab.RectangleButton.Command = UIPrimitiveCommands.SubDRectangleCommand;
      GlobalUI.RibbonWindowArtToPart.OLATPTab.CylinderButton.Command = UIPrimitiveCommands.SubDCylinderCommand;
      GlobalUI.RibbonWindowArtToPart.OLATPTab.TorusButton.Command = UIPrimitiveCommands.SubDTorusCommand;
      GlobalUI.RibbonWindowArtToPart.OLATPTab.ConeButton.Command = UIPrimitiveCommands.SubDConeCommand;

      GlobalUI.RibbonWindowArtToPart.OLATPTab.CenterObjectButton.Command = UIPrimitiveCommands.SubDCenterObjectCommand;
      GlobalUI.RibbonWindowArtToPart.OLATPTab.RunScriptButton.Command = UIPrimitiveCommands.RunScriptCommand;
      GlobalUI.RibbonWindowArtToPart.OLATPTab.RunSuperScriptButton.Command = UIPrimitiveCommands.RunSuperScriptCommand;
      GlobalUI.RibbonWindowArtToPart.OLATPTab.RunOneScriptCmdButton.Command = UIPrimitiveCommands.RunOneScriptCommand;
      GlobalUI.RibbonWindowArtToPart.OLATPTab.WriteMultiObjectScriptButton.Command = UIPrimitiveCommands.WriteMultiObjectScriptCommand;

      GlobalUI.RibbonWindowArtToPart.OLATPTab.NewPolyButton.Command = UIPrimitiveCommands.NewPolyCommand;
      GlobalUI.RibbonWindowArtToPart.OLATPTab.NewSketchButton.Command = UIPrimitiveCommands.NewSketchCommand;
      GlobalUI.RibbonWindowArtToPart.OLATPTab.NewImagePlaneButton.Command = UIPrimitiveCommands.CreateImagePlanesCommand;
      GlobalUI.RibbonWindowArtToPart.OLATPTab.XYPlaneButton.Command = UIPrimitiveCommands.XYPlaneCommand;
      GlobalUI.RibbonWindowArtToPart.OLATPTab.YZPlaneButton.Command = UIPrimitiveCommands.YZPlaneCommand;
      GlobalUI.RibbonWindowArtToPart.OLATPTab.XZPlaneButton.Command = UIPrimitiveCommands.XZPlaneCommand;
      GlobalUI.RibbonWindowArtToPart.OLATPTab.ExtrudeButton.Command = UIPrimitiveCommands.ExtrudeSketchCommand;
      GlobalUI.RibbonWindowArtToPart.OLATPTab.RevolveButton.Command = UIPrimitiveCommands.RevolveSketchCommand;

      GlobalUI.RibbonWindowArtToPart.OLATPTab.InterpolativeSubdivisionButton.Command = UIPrimitiveCommands.InterpolativeSubdivisionCommand;

      GlobalUI.RibbonWindowArtToPart.OLATPTab.NewConstructionPlaneButton.Command = UIPrimitiveCommands.CreateConstructionPlaneCommand;


      // If it is not Mechanical Platform, disable certain commands
      if (((int)Global.PlatformSettings.Products & 8) == 0)
      {
        // Uses the same Products bit test as ConnectObjectLevelCommandsToTools, so both methods
        // hide items under the same condition.
        GlobalUI.RibbonWindowArtToPart.OLATPTab.SaveAndIncrementButton.Visibility = System.Windows.Visibility.Collapsed;
        GlobalUI.RibbonWindowArtToPart.OLATPTab.ClearHistoryButton.Visibility = System.Windows.Visibility.Collapsed;
        GlobalUI.RibbonWindowArtToPart.OLATPTab.AddConstraintBrepButton.Visibility = System.Windows.Visibility.Collapsed;
        GlobalUI.RibbonWindowArtToPart.OLATPTab.deleteObjectsButton.Command = UIObjectLevelCommands.DeleteSelectedObjectsRibbonCmd;
        GlobalUI.RibbonWindowArtToPart.OLATPTab.editSelectedButton.Command = UIObjectLevelCommands.EditSelectedObjectRibbonCmd;

        GlobalUI.RibbonWindowArtToPart.OLATPTab.BoxButton.Command = UIPrimitiveCommands.SubDBoxCommand;
        GlobalUI.RibbonWindowArtToPart.OLATPTab.RectangleButton.Command = UIPrimitiveCommands.SubDRectangleCommand;
        GlobalUI.RibbonWindowArtToPart.OLATPTab.CylinderButton.Command = UIPrimitiveCommands.SubDCylinderCommand;
        GlobalUI.RibbonWindowArtToPart.OLATPTab.TorusButton.Command = UIPrimitiveCommands.SubDTorusCommand;
        GlobalUI.RibbonWindowArtToPart.OLATPTab.ConeButton.Command = UIPrimitiveCommands.SubDConeCommand;

        GlobalUI.RibbonWindowArtToPart.OLATPTab.CenterObjectButton.Visibility = System.Windows.Visibility.Collapsed;
        GlobalUI.RibbonWindowArtToPart.OLATPTab.RunScriptButton.Visibility = System.Windows.Visibility.Collapsed;
        GlobalUI.RibbonWindowArtToPart.OLATPTab.RunSuperScriptButton.Visibility = System.Windows.Visibility.Collapsed;
        GlobalUI.RibbonWindowArtToPart.OLATPTab.RunOneScriptCmdButton.Visibility = System.Windows.Visibility.Collapsed;
        GlobalUI.RibbonWindowArtToPart.OLATPTab.WriteMultiObjectScriptButton.Visibility = System.Windows.Visibility.Collapsed;

        GlobalUI.RibbonWindowArtToPart.OLATPTab.NewPolyButton.Visibility = System.Windows.Visibility.Collapsed;
        GlobalUI.RibbonWindowArtToPart.OLATPTab.NewSketchButton.Visibility = System.Windows.Visibility.Collapsed;
        GlobalUI.RibbonWindowArtToPart.OLATPTab.NewImagePlaneButton.Visibility = System.Windows.Visibility.Collapsed;
        GlobalUI.RibbonWindowArtToPart.OLATPTab.XYPlaneButton.Visibility = System.Windows.Visibility.Collapsed;
        GlobalUI.RibbonWindowArtToPart.OLATPTab.YZPlaneButton.Visibility = System.Windows.Visibility.Collapsed;
        GlobalUI.RibbonWindowArtToPart.OLATPTab.XZPlaneButton.Visibility = System.Windows.Visibility.Collapsed;
        GlobalUI.RibbonWindowArtToPart.OLATPTab.ExtrudeButton.Visibility = System.Windows.Visibility.Collapsed;
        GlobalUI.RibbonWindowArtToPart.OLATPTab.RevolveButton.Visibility = System.Windows.Visibility.Collapsed;
        GlobalUI.RibbonWindowArtToPart.OLATPTab.InterpolativeSubdivisionButton.Visibility = System.Windows.Visibility.Collapsed;

        GlobalUI.RibbonWindowArtToPart.OLATPTab.NewConstructionPlaneButton.Visibility = System.Windows.Visibility.Collapsed;
      }
    }

    /// <summary>
    /// SKTab starts collapsed; its selection, remove, delete and fillet buttons are wired now so
    /// they work once the tab is shown.
    /// </summary>
    private void ConnectSketchCommandsToTools()
    {
      GlobalUI.RibbonWindowArtToPart.SKTab.Visibility = System.Windows.Visibility.Collapsed;

      GlobalUI.RibbonWindowArtToPart.SKTab.edgeButton.Command = UISubdApplicationCommands.EdgeSelectionRibbonCmd;
      GlobalUI.RibbonWindowArtToPart.SKTab.vertexButton.Command = UISubdApplicationCommands.VertexSelectionRibbonCmd;
      GlobalUI.RibbonWindowArtToPart.SKTab.SelectAllButton.Command = UISubdApplicationCommands.SubDSelectAllCommand;
      GlobalUI.RibbonWindowArtToPart.SKTab.SelectInvertButton.Command = UISubdApplicationCommands.SubDSelectInvertCommand;
      GlobalUI.RibbonWindowArtToPart.SKTab.RemoveButton.Command = UISubDModelingCommands.GeomRemoveCommand;
      GlobalUI.RibbonWindowArtToPart.SKTab.DeleteButton.Command = UISubDModelingCommands.GeomDeleteCommand;
      GlobalUI.RibbonWindowArtToPart.SKTab.FilletButton.Command = UISketchingCommands.SketchFilletCommand;
    }

    /// <summary>
    /// MeshTab starts collapsed and uses the same undo, redo, remove, delete and end-editing
    /// command objects as the other editing tabs, so one set of handlers serves every tab.
    /// </summary>
    private void ConnectMeshModelingCommandsToTools()
    {
      GlobalUI.RibbonWindowArtToPart.MeshTab.Visibility = System.Windows.Visibility.Collapsed;
      GlobalUI.RibbonWindowArtToPart.MeshTab.RemoveButton.Command = UISubDModelingCommands.GeomRemoveCommand;
      GlobalUI.RibbonWindowArtToPart.MeshTab.DeleteButton.Command = UISubDModelingCommands.GeomDeleteCommand;
      GlobalUI.RibbonWindowArtToPart.MeshTab.EndEditingButton.Command = UISubDModelingCommands.EndEditingCommand;
      GlobalUI.RibbonWindowArtToPart.MeshTab.UndoButton.Command = UISubDModelingCommands.GeomUndoCommand;
      GlobalUI.RibbonWindowArtToPart.MeshTab.RedoButton.Command = UISubDModelingCommands.GeomRedoCommand;

      GlobalUI.RibbonWindowArtToPart.MeshTab.ClusterFacesButton.Command = UIMeshCommands.ClusterFacesRibbonCmd;
      // The section, orientation, snapping, alignment and centering buttons come from
      // UIMeshCommands, while un-sew reuses the subdivision command.
      GlobalUI.RibbonWindowArtToPart.MeshTab.CreateSectionButton.Command = UIMeshCommands.SectionRibbonCmd;
      GlobalUI.RibbonWindowArtToPart.MeshTab.UnSewSelectedButton.Command = UISubDModelingCommands.SubDUnSewSelectedCommand;
      GlobalUI.RibbonWindowArtToPart.MeshTab.OrientToPlaneButton.Command = UIMeshCommands.OrientToPlaneRibbonCmd;
      GlobalUI.RibbonWindowArtToPart.MeshTab.SnapToPlaneButton.Command = UIMeshCommands.SnapToPlaneRibbonCmd;
      GlobalUI.RibbonWindowArtToPart.MeshTab.AlighToXAxisButton.Command = UIMeshCommands.AlignToXAxisRibbonCmd;
      GlobalUI.RibbonWindowArtToPart.MeshTab.AlignToYAxisButton.Command = UIMeshCommands.AlignToYAxisRibbonCmd;
      GlobalUI.RibbonWindowArtToPart.MeshTab.CenterSelectionButton.Command = UIMeshCommands.CenterSelectionRibbonCmd;

    }

    /// <summary>
    /// NMTab starts collapsed; of its buttons only the brep save button depends on the Products
    /// bit.
    /// </summary>
    private void ConnectNURBSModelingCommandsToTools()
    {
      GlobalUI.RibbonWindowArtToPart.NMTab.Visibility = System.Windows.Visibility.Collapsed;
      GlobalUI.RibbonWindowArtToPart.NMTab.RemoveButton.Command = UISubDModelingCommands.GeomRemoveCommand;
      GlobalUI.RibbonWindowArtToPart.NMTab.DeleteButton.Command = UISubDModelingCommands.GeomDeleteCommand;
      GlobalUI.RibbonWindowArtToPart.NMTab.EndEditingButton.Command = UISubDModelingCommands.EndEditingCommand;
      GlobalUI.RibbonWindowArtToPart.NMTab.SaveBrepButton.Command = UIBrepModelingCommands.BrepSaveCommand;
      GlobalUI.RibbonWindowArtToPart.NMTab.UndoButton.Command = UISubDModelingCommands.GeomUndoCommand;
      GlobalUI.RibbonWindowArtToPart.NMTab.RedoButton.Command = UISubDModelingCommands.GeomRedoCommand;


      if (((int)Global.PlatformSettings.Products & 8) == 0)
      {
        GlobalUI.RibbonWindowArtToPart.NMTab.SaveBrepButton.Visibility = System.Windows.Visibility.Collapsed;
      }
    }

    /// <summary>
    /// Wires the file buttons, the VTab view buttons and the status bar buttons, then adds keyboard
    /// shortcuts. FileOpen uses the built-in ApplicationCommands.Open, so it runs whichever
    /// CommandBinding for Open is registered.
    /// </summary>
    private void ConnectSubdApplicationCommandsToTools()
    {
      GlobalUI.FileSave_Button.Command = UISubdApplicationCommands.SaveFileRibbonCmd;
      GlobalUI.FileSaveAs_Button.Command = UISubdApplicationCommands.SaveAsFileRibbonCmd;
      GlobalUI.FileOpen_Button.Command = System.Windows.Input.ApplicationCommands.Open;
      GlobalUI.ResetButton.Command = UISubdApplicationCommands.ResetRibbonCmd;
      GlobalUI.FileImport_Button.Command = UISubdApplicationCommands.FileImportRibbonCmd;
      GlobalUI.FileExport_Button.Command = UISubdApplicationCommands.ExportCadRibbonCmd;
      GlobalUI.FileExportSelected_Button.Command = UISubdApplicationCommands.ExportSelectedCadRibbonCmd;

      GlobalUI.RibbonWindowArtToPart.VTab.zoomAllButton.Command = UISubdApplicationCommands.ZoomAllRibbonCmd;
      GlobalUI.RibbonWindowArtToPart.VTab.zoomSelectedButton.Command = UISubdApplicationCommands.ZoomSelectedRibbonCmd;
      GlobalUI.RibbonWindowArtToPart.VTab.frontViewButton.Command = UISubdApplicationCommands.FrontViewRibbonCmd;
      GlobalUI.RibbonWindowArtToPart.VTab.topViewButton.Command = UISubdApplicationCommands.TopViewRibbonCmd;
      GlobalUI.RibbonWindowArtToPart.VTab.leftViewButton.Command = UISubdApplicationCommands.LeftViewRibbonCmd;
      GlobalUI.RibbonWindowArtToPart.VTab.rightViewButton.Command = UISubdApplicationCommands.RightViewRibbonCmd;
      GlobalUI.RibbonWindowArtToPart.VTab.backViewButton.Command = UISubdApplicationCommands.BackViewRibbonCmd;
      GlobalUI.RibbonWindowArtToPart.VTab.bottomViewButton.Command = UISubdApplicationCommands.BottomViewRibbonCmd;
      GlobalUI.RibbonWindowArtToPart.VTab.isoViewButton.Command = UISubdApplicationCommands.IsoViewRibbonCmd;

      // The status bar buttons reuse the ribbon's zoom-all and save-and-increment commands.
      GlobalUI.StatusBarZoomAllButton.Command = UISubdApplicationCommands.ZoomAllRibbonCmd;
      GlobalUI.StatusBarSaveAndIncrementButton.Command = UISubdApplicationCommands.SaveAndIncrementFileRibbonCmd;

      GlobalUI.RibbonWindowArtToPart.VTab.ToggleViewModeButton.Command = UISubdApplicationCommands.ToggleViewModeRibbonCmd;
      // The status bar toggle shares its command with ToggleViewModeButton on VTab.
      GlobalUI.StatusBarToggleViewButton.Command = UISubdApplicationCommands.ToggleViewModeRibbonCmd;
      GlobalUI.RibbonWindowArtToPart.VTab.zoomSelectedButton.Command = UISubdApplicationCommands.ZoomSelectedRibbonCmd;
      // The options button runs the same settings command as PlatformSettings_Button on OLATPTab.
      GlobalUI.Options_Button.Command = UISubdApplicationCommands.PlatformSettingsRibbonCmd;

      GlobalUI.RibbonWindowArtToPart.VTab.zebraToggle.Command = UISubdApplicationCommands.ZebraToggleRibbonCmd;

      KeyGesture kgDisplaySubd = new KeyGesture(Key.Oem3, ModifierKeys.None); // Oem3 is the key above the Tab key
      InputBinding inputDisplaySubd = new InputBinding(UISubdApplicationCommands.DisplaySubdToggleRibbonCmd, kgDisplaySubd);
      GlobalUI.InputBindings.Add(inputDisplaySubd);

      KeyGesture kgSelectAll = new KeyGesture(Key.A, ModifierKeys.Control);
      InputBinding inputSelectAll = new InputBinding(UISubdApplicationCommands.SubDSelectAllCommand, kgSelectAll);
      GlobalUI.InputBindings.Add(inputSelectAll);

      KeyGesture kgInvertSelection = new KeyGesture(Key.I, ModifierKeys.Control);
      InputBinding inputInvertSelection = new InputBinding(UISubdApplicationCommands.SubDSelectInvertCommand, kgInvertSelection);
      GlobalUI.InputBindings.Add(inputInvertSelection);
    }

    /// <summary>
    /// SDMTab starts collapsed; it gathers subdivision editing, alignment, symmetry, deformation,
    /// constraint and level-of-detail buttons, and hides a subset when bit value 8 of Products is
    /// clear.
    /// </summary>
    private void ConnectSubDModelingCommandsToTools()
    {
      GlobalUI.RibbonWindowArtToPart.SDMTab.Visibility = System.Windows.Visibility.Collapsed;

      GlobalUI.RibbonWindowArtToPart.SDMTab.WriteScriptButton.Command = UIPrimitiveCommands.WriteScriptCommand;
      GlobalUI.RibbonWindowArtToPart.SDMTab.ThickenButton.Command = UISubDModelingCommands.SubDThickenCommand;
      GlobalUI.RibbonWindowArtToPart.SDMTab.ExtrudeButton.Command = UISubDModelingCommands.SubDExtrudeCommand;
      GlobalUI.RibbonWindowArtToPart.SDMTab.BevelButton.Command = UISubDModelingCommands.SubDBevelCommand;
      GlobalUI.RibbonWindowArtToPart.SDMTab.ConnectButton.Command = UISubDModelingCommands.SubDInsertLoopsCommand;
      GlobalUI.RibbonWindowArtToPart.SDMTab.MakeSmoothEdgeButton.Command = UISubDModelingCommands.SubDMakeSmoothEdgeCommand;
      GlobalUI.RibbonWindowArtToPart.SDMTab.MakeCreaseEdgeButton.Command = UISubDModelingCommands.SubDMakeCreaseEdgeCommand;
      GlobalUI.RibbonWindowArtToPart.SDMTab.MakeFacesPlanarButton.Command = UISubDModelingCommands.SubDMakeFacePlanarCommand;
      GlobalUI.RibbonWindowArtToPart.SDMTab.SetMaterialIdsButton.Command = UISubDModelingCommands.SetMaterialIdsCommand;
      GlobalUI.RibbonWindowArtToPart.SDMTab.MakeConicalButton.Command = UISubDModelingCommands.SubDMakeConicalCommand;
      GlobalUI.RibbonWindowArtToPart.SDMTab.MakeCircularButton.Command = UISubDModelingCommands.SubDMakeCircularCommand;
      GlobalUI.RibbonWindowArtToPart.SDMTab.MakeQuadButton.Command = UISubDModelingCommands.SubDMakeQuadCommand;
      GlobalUI.RibbonWindowArtToPart.SDMTab.MakeTriangularButton.Command = UISubDModelingCommands.SubDMakeTriangularCommand;
      GlobalUI.RibbonWindowArtToPart.SDMTab.UndoButton.Command = UISubDModelingCommands.GeomUndoCommand;
      GlobalUI.RibbonWindowArtToPart.SDMTab.RedoButton.Command = UISubDModelingCommands.GeomRedoCommand;
      GlobalUI.RibbonWindowArtToPart.SDMTab.RemoveButton.Command = UISubDModelingCommands.GeomRemoveCommand;
      GlobalUI.RibbonWindowArtToPart.SDMTab.DeleteButton.Command = UISubDModelingCommands.GeomDeleteCommand;
      GlobalUI.RibbonWindowArtToPart.SDMTab.EndEditingButton.Command = UISubDModelingCommands.EndEditingCommand;
      GlobalUI.RibbonWindowArtToPart.SDMTab.AutoFilletButton.Command = UISubDModelingCommands.SubDAutoFilletFaceCommand;
      GlobalUI.RibbonWindowArtToPart.SDMTab.SurfaceBoundaryButton.Command = UISubDModelingCommands.SurfaceBoundaryCommand;
      GlobalUI.RibbonWindowArtToPart.SDMTab.ClearSurfaceBoundariesButton.Command = UISubDModelingCommands.ClearSurfaceBoundariesCommand;

      GlobalUI.RibbonWindowArtToPart.SDMTab.SmoothButton.Command = UISubDModelingCommands.SubDSmoothCommand;
      GlobalUI.RibbonWindowArtToPart.SDMTab.SewButton.Command = UISubDModelingCommands.SubDSewCommand;
      GlobalUI.RibbonWindowArtToPart.SDMTab.SewSelectedButton.Command = UISubDModelingCommands.SubDSewSelectedCommand;
      GlobalUI.RibbonWindowArtToPart.SDMTab.UnSewSelectedButton.Command = UISubDModelingCommands.SubDUnSewSelectedCommand;
      GlobalUI.RibbonWindowArtToPart.SDMTab.FillLaminaLoopsButton.Command = UISubDModelingCommands.SubDFillLaminaLoopsCommand;
      GlobalUI.RibbonWindowArtToPart.SDMTab.MergeVerticesButton.Command = UISubDModelingCommands.SubDMergeVerticesCommand;
      GlobalUI.RibbonWindowArtToPart.SDMTab.AlignmentGroup.Command = UISubDModelingCommands.SubDAlignGroupCommand;
      GlobalUI.RibbonWindowArtToPart.SDMTab.MirrorGroup.Command = UISubDModelingCommands.SubDCreateSymmetryGroupCommand;

      //*****Align/Constrain Buttons*****//
      GlobalUI.RibbonWindowArtToPart.SDMTab.MakePlanarButton.Command = UISubDModelingCommands.SubDMakePlanarCommand;
      GlobalUI.RibbonWindowArtToPart.SDMTab.MakeXPlanarButton.Command = UISubDModelingCommands.SubDMakeXPlanarCommand;
      GlobalUI.RibbonWindowArtToPart.SDMTab.MakeYPlanarButton.Command = UISubDModelingCommands.SubDMakeYPlanarCommand;
      GlobalUI.RibbonWindowArtToPart.SDMTab.MakeZPlanarButton.Command = UISubDModelingCommands.SubDMakeZPlanarCommand;
      GlobalUI.RibbonWindowArtToPart.SDMTab.MakeXAxisAlignButton.Command = UISubDModelingCommands.SubDMakeXAxisAlignCommand;
      GlobalUI.RibbonWindowArtToPart.SDMTab.MakeYAxisAlignButton.Command = UISubDModelingCommands.SubDMakeYAxisAlignCommand;
      GlobalUI.RibbonWindowArtToPart.SDMTab.MakeZAxisAlignButton.Command = UISubDModelingCommands.SubDMakeZAxisAlignCommand;

      //*****Align Buttons*****//
      GlobalUI.RibbonWindowArtToPart.SDMTab.MakeLinearAlignButton.Command = UISubDModelingCommands.SubDMakeLinearAlignCommand;
      GlobalUI.RibbonWindowArtToPart.SDMTab.MakeParallelAlignButton.Command = UISubDModelingCommands.SubDMakeParallelAlignCommand;
      GlobalUI.RibbonWindowArtToPart.SDMTab.MakePerpendicularAlignButton.Command = UISubDModelingCommands.SubDMakePerpendicularAlignCommand;
      GlobalUI.RibbonWindowArtToPart.SDMTab.MakeCoPlanarAlignButton.Command = UISubDModelingCommands.SubDMakeCoPlanarAlignCommand;
      GlobalUI.RibbonWindowArtToPart.SDMTab.MakeEqualLengthAlignButton.Command = UISubDModelingCommands.SubDMakeEqualLengthAlignCommand;
      GlobalUI.RibbonWindowArtToPart.SDMTab.SetAngleAlignButton.Command = UISubDModelingCommands.SubDSetAngleAlignCommand;

      //*****End Align/Constrain Buttons*****//
      GlobalUI.RibbonWindowArtToPart.SDMTab.SubdivideSelectedButton.Command = UISubDModelingCommands.SubDSubdivideSelectedCommand;
      GlobalUI.RibbonWindowArtToPart.SDMTab.CurveSelectedButton.Command = UISubDModelingCommands.CurveSelectedCommand;
      GlobalUI.RibbonWindowArtToPart.SDMTab.SubdivideAllButton.Command = UISubDModelingCommands.SubDSubdivideAllCommand;
      GlobalUI.RibbonWindowArtToPart.SDMTab.HideSelectedButton.Command = UISubDModelingCommands.SubDHideFacesCommand;
      GlobalUI.RibbonWindowArtToPart.SDMTab.UnhideAllButton.Command = UISubDModelingCommands.SubDUnHideAllFacesCommand;
      GlobalUI.RibbonWindowArtToPart.SDMTab.ExtendButton.Command = UISubDModelingCommands.SubDExtendCommand;
      GlobalUI.RibbonWindowArtToPart.SDMTab.BridgeButton.Command = UISubDModelingCommands.SubDBridgeCommand;
      GlobalUI.RibbonWindowArtToPart.SDMTab.SymmetryButton.Command = UISubDModelingCommands.SubDCreateSymmetryCommand;
      GlobalUI.RibbonWindowArtToPart.SDMTab.ToggleSymmetryDisplayButton.Command = UISubDModelingCommands.ToggleSymmetryDisplayCommand;
      GlobalUI.RibbonWindowArtToPart.SDMTab.UnifySymmetryButton.Command = UISubDModelingCommands.UnifySymmetryCommand;
      GlobalUI.RibbonWindowArtToPart.SDMTab.RemoveSymmetryButton.Command = UISubDModelingCommands.RemoveSymmetryCommand;
      GlobalUI.RibbonWindowArtToPart.SDMTab.AddToSymmetryButton.Command = UISubDModelingCommands.SubDAddToSymmetryCommand;

      GlobalUI.RibbonWindowArtToPart.SDMTab.CoplanarEdgeRemovalButton.Command = UISubDModelingCommands.CoPlanarEdgeRemovalCommand;
      GlobalUI.RibbonWindowArtToPart.SDMTab.InsertButton.Command = UISubDModelingCommands.GeomInsertCommand;
      GlobalUI.RibbonWindowArtToPart.SDMTab.Extract_and_Delete.Command = UISubDModelingCommands.GeomExtractAndDeleteCommand;
      GlobalUI.RibbonWindowArtToPart.SDMTab.ExtractButton.Command = UISubDModelingCommands.GeomExtractCommand;

      GlobalUI.RibbonWindowArtToPart.SDMTab.BendButton.Command = UISubDModelingCommands.GeomBendCommand;
      GlobalUI.RibbonWindowArtToPart.SDMTab.TwistButton.Command = UISubDModelingCommands.GeomTwistCommand;
      GlobalUI.RibbonWindowArtToPart.SDMTab.TaperButton.Command = UISubDModelingCommands.GeomTaperCommand;
      GlobalUI.RibbonWindowArtToPart.SDMTab.MeshCheckButton.Command = UISubDModelingCommands.PolyCheckCommandMode;
      GlobalUI.RibbonWindowArtToPart.SDMTab.ResizeObjectButton.Command = UISubDModelingCommands.ResizeObjectCommand;
      GlobalUI.RibbonWindowArtToPart.SDMTab.ConstrainToFaceButton.Command = UISubDModelingCommands.ConstrainToFaceCommand;
      GlobalUI.RibbonWindowArtToPart.SDMTab.ConstrainToEdgeButton.Command = UISubDModelingCommands.ConstrainToEdgeCommand;
      GlobalUI.RibbonWindowArtToPart.SDMTab.ConstrainToVertexButton.Command = UISubDModelingCommands.ConstrainToVertexCommand;
      GlobalUI.RibbonWindowArtToPart.SDMTab.RemoveBrepConstraints.Command = UISubDModelingCommands.RemoveBrepConstraintCommand;
      GlobalUI.RibbonWindowArtToPart.SDMTab.OverrideTangencyButton.Command = UISubDModelingCommands.SubDOverrideTangencyCommand;

      // Level-of-detail buttons for levels off through four, plus operations on the current level,
      // the selection and all levels.
      GlobalUI.RibbonWindowArtToPart.SDMTab.LevelOfDetailSubdivideToCurrentLevelButton.Command = UISubDModelingCommands.LevelOfDetailSubdivideToCurrentLevelCommand;
      GlobalUI.RibbonWindowArtToPart.SDMTab.LevelOfDetailRemoveFromSelectedButton.Command = UISubDModelingCommands.LevelOfDetailRemoveFromSelectedCommand;
      GlobalUI.RibbonWindowArtToPart.SDMTab.LevelOfDetailClearCurrentLevelButton.Command = UISubDModelingCommands.LevelOfDetailClearCurrentLevelCommand;
      GlobalUI.RibbonWindowArtToPart.SDMTab.LevelOfDetailRemoveAllButton.Command = UISubDModelingCommands.LevelOfDetailRemoveAllCommand;
      GlobalUI.RibbonWindowArtToPart.SDMTab.LevelOfDetailOffButton.Command = UISubDModelingCommands.LevelOfDetailOffCommand;
      GlobalUI.RibbonWindowArtToPart.SDMTab.LevelOfDetailOneButton.Command = UISubDModelingCommands.LevelOfDetailOneCommand;
      GlobalUI.RibbonWindowArtToPart.SDMTab.LevelOfDetailTwoButton.Command = UISubDModelingCommands.LevelOfDetailTwoCommand;
      GlobalUI.RibbonWindowArtToPart.SDMTab.LevelOfDetailThreeButton.Command = UISubDModelingCommands.LevelOfDetailThreeCommand;
      GlobalUI.RibbonWindowArtToPart.SDMTab.LevelOfDetailFourButton.Command = UISubDModelingCommands.LevelOfDetailFourCommand;
      GlobalUI.RibbonWindowArtToPart.SDMTab.LevelOfDetailGroup.Command = UISubDModelingCommands.LevelOfDetailGroupCommand;

      // These five buttons use UIPolyModelingCommands rather than the subdivision command set.
      GlobalUI.RibbonWindowArtToPart.SDMTab.InsertEdgesButton.Command = UIPolyModelingCommands.InsertEdgesCommand;
      GlobalUI.RibbonWindowArtToPart.SDMTab.FaceCutButton.Command = UIPolyModelingCommands.FaceCutCommand;
      GlobalUI.RibbonWindowArtToPart.SDMTab.QuickSliceButton.Command = UIPolyModelingCommands.QuickSliceCommand;
      GlobalUI.RibbonWindowArtToPart.SDMTab.FaceHingeButton.Command = UIPolyModelingCommands.FaceHingeCommand;
      GlobalUI.RibbonWindowArtToPart.SDMTab.FlipFacesButton.Command = UIPolyModelingCommands.FlipFacesCommand;

      // If it is not Mechanical Platform, disable certain commands
      if (((int)Global.PlatformSettings.Products & 8) == 0)
      {
        // Only visibility changes here; the hidden buttons keep the commands assigned above.
        GlobalUI.RibbonWindowArtToPart.SDMTab.FaceCutButton.Visibility = System.Windows.Visibility.Collapsed;
        GlobalUI.RibbonWindowArtToPart.SDMTab.WriteScriptButton.Visibility = System.Windows.Visibility.Collapsed;
        GlobalUI.RibbonWindowArtToPart.SDMTab.SmoothButton.Visibility = System.Windows.Visibility.Collapsed;
        GlobalUI.RibbonWindowArtToPart.SDMTab.AutoFilletButton.Visibility = System.Windows.Visibility.Collapsed;
        GlobalUI.RibbonWindowArtToPart.SDMTab.CoplanarEdgeRemovalButton.Visibility = System.Windows.Visibility.Collapsed;
        GlobalUI.RibbonWindowArtToPart.SDMTab.MeshCheckButton.Visibility = System.Windows.Visibility.Collapsed;
        GlobalUI.RibbonWindowArtToPart.SDMTab.Extract_and_Delete.Visibility = System.Windows.Visibility.Collapsed;
        GlobalUI.RibbonWindowArtToPart.SDMTab.ExtractButton.Visibility = System.Windows.Visibility.Collapsed;
        GlobalUI.RibbonWindowArtToPart.SDMTab.InsertButton.Visibility = System.Windows.Visibility.Collapsed;
        GlobalUI.RibbonWindowArtToPart.SDMTab.MakeQuadButton.Visibility = System.Windows.Visibility.Collapsed;
        GlobalUI.RibbonWindowArtToPart.SDMTab.MakeFacesPlanarButton.Visibility = System.Windows.Visibility.Collapsed;
        GlobalUI.RibbonWindowArtToPart.SDMTab.MakeTriangularButton.Visibility = System.Windows.Visibility.Collapsed;
        GlobalUI.RibbonWindowArtToPart.SDMTab.SetMaterialIdsButton.Visibility = System.Windows.Visibility.Collapsed;
        GlobalUI.RibbonWindowArtToPart.SDMTab.ConstrainToFaceButton.Visibility = System.Windows.Visibility.Collapsed;
        GlobalUI.RibbonWindowArtToPart.SDMTab.ConstrainToEdgeButton.Visibility = System.Windows.Visibility.Collapsed;
        GlobalUI.RibbonWindowArtToPart.SDMTab.ConstrainToVertexButton.Visibility = System.Windows.Visibility.Collapsed;
        GlobalUI.RibbonWindowArtToPart.SDMTab.OverrideTangencyButton.Visibility = System.Windows.Visibility.Collapsed;
        GlobalUI.RibbonWindowArtToPart.SDMTab.RemoveBrepConstraints.Visibility = System.Windows.Visibility.Collapsed;
        GlobalUI.RibbonWindowArtToPart.SDMTab.MakeConicalButton.Visibility = System.Windows.Visibility.Collapsed;
        GlobalUI.RibbonWindowArtToPart.SDMTab.MakeCircularButton.Visibility = System.Windows.Visibility.Collapsed;
      }
    }

    /// <summary>
    /// RETab starts collapsed; it reuses the editing and alignment commands also wired on SDMTab
    /// and adds interpolation-mesh and reference-constraint buttons. No Products test applies to
    /// this tab.
    /// </summary>
    private void ConnectReverseEngineeringCommandsToTools()
    {
      GlobalUI.RibbonWindowArtToPart.RETab.Visibility = System.Windows.Visibility.Collapsed;
      GlobalUI.RibbonWindowArtToPart.RETab.DrawEdgesButton.Command = UIPolyModelingCommands.DrawEdgesCommand;
      GlobalUI.RibbonWindowArtToPart.RETab.PaintFacesButton.Command = UIPolyModelingCommands.PaintFacesCommand;
      GlobalUI.RibbonWindowArtToPart.RETab.FaceGridButton.Command = UIPolyModelingCommands.FaceGridCommand;
      GlobalUI.RibbonWindowArtToPart.RETab.autoFillGridButton.Command = UIPolyModelingCommands.WrapAroundCommand;
      GlobalUI.RibbonWindowArtToPart.RETab.UndoButton.Command = UISubDModelingCommands.GeomUndoCommand;
      GlobalUI.RibbonWindowArtToPart.RETab.RedoButton.Command = UISubDModelingCommands.GeomRedoCommand;
      GlobalUI.RibbonWindowArtToPart.RETab.RemoveButton.Command = UISubDModelingCommands.GeomRemoveCommand;
      GlobalUI.RibbonWindowArtToPart.RETab.DeleteButton.Command = UISubDModelingCommands.GeomDeleteCommand;
      GlobalUI.RibbonWindowArtToPart.RETab.EndEditingButton.Command = UISubDModelingCommands.EndEditingCommand;

      GlobalUI.RibbonWindowArtToPart.RETab.TopoCleanupButton.Command = UISubDModelingCommands.SubDTopoCleanupCommand;
      GlobalUI.RibbonWindowArtToPart.RETab.QuadFillButton.Command = UISubDModelingCommands.SubDQuadFillCommand;
      GlobalUI.RibbonWindowArtToPart.RETab.SmoothButton.Command = UISubDModelingCommands.SubDSmoothCommand;
      GlobalUI.RibbonWindowArtToPart.RETab.AlignmentGroup.Command = UISubDModelingCommands.SubDAlignGroupCommand;

      //*****Align/Constrain Buttons*****//
      GlobalUI.RibbonWindowArtToPart.RETab.MakeXPlanarButton.Command = UISubDModelingCommands.SubDMakeXPlanarCommand;
      GlobalUI.RibbonWindowArtToPart.RETab.MakeYPlanarButton.Command = UISubDModelingCommands.SubDMakeYPlanarCommand;
      GlobalUI.RibbonWindowArtToPart.RETab.MakeZPlanarButton.Command = UISubDModelingCommands.SubDMakeZPlanarCommand;
      GlobalUI.RibbonWindowArtToPart.RETab.MakeXAxisAlignButton.Command = UISubDModelingCommands.SubDMakeXAxisAlignCommand;
      GlobalUI.RibbonWindowArtToPart.RETab.MakeYAxisAlignButton.Command = UISubDModelingCommands.SubDMakeYAxisAlignCommand;
      GlobalUI.RibbonWindowArtToPart.RETab.MakeZAxisAlignButton.Command = UISubDModelingCommands.SubDMakeZAxisAlignCommand;

      //*****Align Buttons*****//
      GlobalUI.RibbonWindowArtToPart.RETab.MakeLinearAlignButton.Command = UISubDModelingCommands.SubDMakeLinearAlignCommand;
      GlobalUI.RibbonWindowArtToPart.RETab.MakeParallelAlignButton.Command = UISubDModelingCommands.SubDMakeParallelAlignCommand;
      GlobalUI.RibbonWindowArtToPart.RETab.MakePerpendicularAlignButton.Command = UISubDModelingCommands.SubDMakePerpendicularAlignCommand;
      GlobalUI.RibbonWindowArtToPart.RETab.MakeCoPlanarAlignButton.Command = UISubDModelingCommands.SubDMakeCoPlanarAlignCommand;
      GlobalUI.RibbonWindowArtToPart.RETab.MakeEqualLengthAlignButton.Command = UISubDModelingCommands.SubDMakeEqualLengthAlignCommand;
      GlobalUI.RibbonWindowArtToPart.RETab.SetAngleAlignButton.Command = UISubDModelingCommands.SubDSetAngleAlignCommand;

      //*****End Align/Constrain Buttons*****//

      GlobalUI.RibbonWindowArtToPart.RETab.CurveSelectedButton.Command = UISubDModelingCommands.CurveSelectedCommand;

      GlobalUI.RibbonWindowArtToPart.RETab.AddInterpolationButton.Command = UISubDModelingCommands.AddInterpolationMeshCmd;
      GlobalUI.RibbonWindowArtToPart.RETab.AddSelectedInterpolationButton.Command = UISubDModelingCommands.PreviewSelectedInterpolationMeshCmd;
      GlobalUI.RibbonWindowArtToPart.RETab.RemoveInterpolationButton.Command = UISubDModelingCommands.RemoveInterpolationMeshCmd;
      GlobalUI.RibbonWindowArtToPart.RETab.AddMeshConstraintButton.Command = UISubDModelingCommands.AddReferenceConstraintCommand;
      GlobalUI.RibbonWindowArtToPart.RETab.RemoveMeshConstraintButton.Command = UISubDModelingCommands.RemoveReferenceConstraintCommand;
      GlobalUI.RibbonWindowArtToPart.RETab.showRefGeom.Command = UISubDModelingCommands.HideOrShowReferenceGeometryCmd;
      GlobalUI.RibbonWindowArtToPart.RETab.AddMeshOpenEdgeConstraintButton.Command = UISubDModelingCommands.AddMeshOpenEdgeConstraintCommand;
    }

    /// <summary>
    /// Creates a tool window on myDockSite; the format argument is the constant 0, so every window
    /// made here gets the name ToolWindow0.
    /// </summary>
    private ToolWindow CreateToolWindow(string title)
    {
      string controlName;

      controlName = string.Format("ToolWindow{0}", 0);
      ToolWindow toolWindow = new ToolWindow(this.myDockSite, controlName, title, null, null);

      return toolWindow;
    }

    /// <summary>
    /// Teardown order: viewport device resources, then the render engine, the open context, this
    /// window's DirectX objects, and process exit with code 1. Unlike myRibbonWindow_Closing, this
    /// path does not save recent documents, the layout or the executive.
    /// </summary>
    private void ExitApplication_Button_Click(object sender, ExecuteRoutedEventArgs e)
    {
      Global.ActiveViewport.OnDestroyDevice();
      if (RenderEngine != null)
        RenderEngine.OnDeviceDestroyed(sender, e);
      if (Global.OpenContext != null)
        Global.OpenContext.Dispose();
      Dispose();
      System.Environment.Exit(1);
    }

    /// <summary>
    /// The three theme radios act as a group by clearing each other; the chosen theme name is also
    /// stored in GlobalUI.RibbonTheme, which OpenPlatformSettingsWindow applies to the settings
    /// grid.
    /// </summary>
    private void Black2010Radio_Checked(object sender, RoutedEventArgs e)
    {
      this.Blue2010Radio.IsChecked = false;
      this.Silver2010Radio.IsChecked = false;
      ThemeManager.SetTheme(this, ThemeName.Office2010Black.ToString());
      GlobalUI.RibbonTheme = ThemeName.Office2010Black.ToString();
    }

    /// <summary>
    /// Same pattern as Black2010Radio_Checked, for the blue theme.
    /// </summary>
    private void Blue2010Radio_Checked(object sender, RoutedEventArgs e)
    {
      this.Black2010Radio.IsChecked = false;
      this.Silver2010Radio.IsChecked = false;
      ThemeManager.SetTheme(this, ThemeName.Office2010Blue.ToString());
      GlobalUI.RibbonTheme = ThemeName.Office2010Blue.ToString();
    }

    /// <summary>
    /// Same pattern as Black2010Radio_Checked, for the silver theme.
    /// </summary>
    private void Silver2010Radio_Checked(object sender, RoutedEventArgs e)
    {
      this.Blue2010Radio.IsChecked = false;
      this.Black2010Radio.IsChecked = false;
      ThemeManager.SetTheme(this, ThemeName.Office2010Silver.ToString());
      GlobalUI.RibbonTheme = ThemeName.Office2010Silver.ToString();
    }

    #region IDeviceCreation Members

    /// <summary>
    /// Releases everything tied to the device: viewport resources of every layout, cached brep
    /// graphics, gizmos, the active construction plane, the shared resource cache, the text sprite,
    /// the Direct3D object and the stats font. Brep meshes are invalidated so they are regenerated
    /// once a device exists again.
    /// </summary>
    public void OnDestroyDevice(object sender, EventArgs e)
    {
      if (Global.OpenContext != null)
      {
        // Walks every viewport of every layout, not only the active one.
        foreach (ViewportLayout vpLayout in Global.OpenContext.ViewportContainer.Children)
        {
          foreach (Viewport vp in vpLayout.Children)
          {
            vp.OnDestroyDevice();
          }
        }

        foreach (GraphicObject graphicObject in Global.OpenContext.GraphicObjContainer.Children)
        {
          VPGABrepObject brepObject = graphicObject as VPGABrepObject;
          if (brepObject != null)
          {
            brepObject.GraphicCache.ClearAll(true);
            brepObject.Invalidate(ValidationTypes.Mesh);
          }
        }

        if (Global.OpenContext.GizmoObjContainer != null)
        {
          Global.OpenContext.GizmoObjContainer.Clear();
        }

        // Only the active construction plane is disposed; other planes in the container are left
        // as they are.
        ConstructionPlane cPlane = Global.OpenContext.ConstructionPlaneContainer.ActiveConstructionPlane;
        if (cPlane != null)
        {
          cPlane.Dispose();
          cPlane = null;
        }
      }

      // The shared resource cache is released after the per-object resources above.
      ResourceCache.GetGlobalInstance().OnDestroyDevice();

      if (m_textSprite != null)
      {
        m_textSprite.Dispose();
        m_textSprite = null;
      }

      if (Manager != null)
        Manager.Dispose();

      // The Disposed test lets this method run more than once without disposing the font twice.
      if (statsFont != null && !statsFont.Disposed)
        statsFont.Dispose();
    }

    /// <summary>
    /// Called on device loss; it does not test Global.OpenContext for null, so an open context with
    /// its viewport, graphic and gizmo containers must exist when it runs. Resources are released
    /// rather than destroyed, so OnResetDevice can restore them.
    /// </summary>
    public void OnLostDevice(object sender, EventArgs e)
    {
      Global.OpenContext.ViewportContainer.OnLostDevice();
      Global.OpenContext.GraphicObjContainer.ReleaseDeviceMemory();
      Global.OpenContext.GizmoObjContainer.ReleaseDeviceMemory();
      ResourceCache.GetGlobalInstance().OnLostDevice();
      if (m_textSprite != null)
        m_textSprite.OnLostDevice();
    }

    /// <summary>
    /// Restores state after a reset: the shared cache first, then the viewports, then the sprite,
    /// which is created new when OnDestroyDevice has nulled it.
    /// </summary>
    public void OnResetDevice(object sender, EventArgs e)
    {
      ResourceCache.GetGlobalInstance().OnResetDevice(Device);
      Global.OpenContext.ViewportContainer.OnResetDevice(Device);
      if (m_textSprite == null)
        m_textSprite = new Sprite(Device);
      else
        m_textSprite.OnResetDevice();
    }

    /// <summary>
    /// True on Windows major version 5 or lower, which covers 2000 and XP; InitializeGraphics uses
    /// plain Direct3D there and Direct3DEx on later systems, where the Ex interfaces exist.
    /// </summary>
    public bool WinXP { get { return System.Environment.OSVersion.Version.Major <= 5; } }


    /// <summary>
    /// The device created by InitializeGraphics; null before that call or after a failed creation.
    /// </summary>
    public SlimDX.Direct3D9.Device Device
    {
      get
      {
        return m_device;
      }
    }
    /// <summary>
    /// The Direct3D object; the format checks, capability queries and device searches in this class
    /// go through it.
    /// </summary>
    public SlimDX.Direct3D9.Direct3D Manager
    {
      get
      {
        return direct3d;
      }
    }
    /// <summary>
    /// Creates the Direct3D object and the device: pick Direct3D or Direct3DEx by OS, seed
    /// deviceSettings, probe depth-stencil and multisample support on the default adapter, fill
    /// m_presentParams for a windowed discard swap chain, enumerate and rank device combos, then
    /// create the device on a native window with hardware or reference rasterization. Returns true
    /// on every path, including after a caught Direct3D9Exception.
    /// </summary>
    private bool InitializeGraphics()
    {
      try
      {
        System.OperatingSystem OSInfo = System.Environment.OSVersion;
        // Asserts an NT-family OS, which the major-version test in WinXP assumes.
        IwAssert.IsTrue(OSInfo.Platform == PlatformID.Win32NT);
        if (WinXP)
        {
          direct3d = new SlimDX.Direct3D9.Direct3D();
          useDeviceEx = false;
        }
        else
        {
          direct3d = new SlimDX.Direct3D9.Direct3DEx();
          useDeviceEx = true;
        }

        deviceSettings.presentParams = m_presentParams;
        deviceSettings.AdapterOrdinal = 0;
        deviceSettings.DeviceType = SlimDX.Direct3D9.DeviceType.Hardware;
        // Initial flags only; ModifyDeviceSettings later replaces them from the adapter caps.
        deviceSettings.BehaviorFlags = CreateFlags.HardwareVertexProcessing | CreateFlags.PureDevice;

        Global.PresentParams = m_presentParams;
        // D16 and no multisampling are defaults that the probing loops below may replace.
        m_presentParams.AutoDepthStencilFormat = SlimDX.Direct3D9.Format.D16;
        m_presentParams.Multisample = SlimDX.Direct3D9.MultisampleType.None;

        // Probes each candidate in list order and keeps the last one the default adapter accepts
        // as a depth-stencil surface in the current display format; with D16, D24S8 and D32 all
        // supported, D32 is kept.
        ResetPossibleDepthStencilFormats(depthStencilPossibleList);
        foreach (SlimDX.Direct3D9.Format fmt in depthStencilPossibleList)
        {

          if (Manager.CheckDeviceFormat((int)Manager.Adapters.DefaultAdapter.Adapter, SlimDX.Direct3D9.DeviceType.Hardware, Manager.Adapters.DefaultAdapter.CurrentDisplayMode.Format,
                                         SlimDX.Direct3D9.Usage.DepthStencil, SlimDX.Direct3D9.ResourceType.Surface, fmt))
          {
            m_presentParams.AutoDepthStencilFormat = fmt;
          }
        }

        // Same last-wins probing for multisample types on a windowed back buffer; the quality
        // level returned through qLevel is not used.
        ResetPossibleMultisampleTypeList(multiSampleTypeList);
        foreach (SlimDX.Direct3D9.MultisampleType msType in multiSampleTypeList)
        {
          int qLevel;
          Result msQuality;
          if (Manager.CheckDeviceMultisampleType((int)Manager.Adapters.DefaultAdapter.Adapter, SlimDX.Direct3D9.DeviceType.Hardware, Manager.Adapters.DefaultAdapter.CurrentDisplayMode.Format,
                                          true, msType, out qLevel, out msQuality))
          {
            m_presentParams.Multisample = msType;
          }
        }

        // Without the Ex device multisampling is switched off again and a lockable back buffer is
        // requested; Direct3D 9 does not allow a lockable back buffer together with multisampling.
        if (useDeviceEx == false)
        {
          m_presentParams.Multisample = SlimDX.Direct3D9.MultisampleType.None;
          m_presentParams.PresentFlags = SlimDX.Direct3D9.PresentFlags.LockableBackBuffer;
        }

        // Windowed presentation with the Discard swap effect, which is also the only swap effect
        // under which BuildValidDeviceSettings allows multisampling.
        m_presentParams.Windowed = true;
        m_presentParams.SwapEffect = SlimDX.Direct3D9.SwapEffect.Discard;
        // It is pretty standard to use DepthStencil for 3D interactive applications
        m_presentParams.AutoDepthStencilFormat = SlimDX.Direct3D9.Format.D16;
        m_presentParams.EnableAutoDepthStencil = true;
        m_presentParams.BackBufferHeight = 0; // Use Window Client Area
        m_presentParams.BackBufferWidth = 0;  // Use Window Client Area
        // Fills the enumeration lists of adapters, devices and setting combos that
        // FindValidDeviceSettings walks; this window is passed as the IDeviceCreation
        // implementation.
        Enumeration.Enumerate(this);
        {
          // MatchOptions is a struct filled field by field: adapter ordinal and windowed mode must
          // match the input, resolution is taken as close as possible, and every other setting is
          // left to the search.
          MatchOptions match;
          match.AdapterOrdinal = MatchType.PreserveInput;
          match.DeviceType = MatchType.IgnoreInput;
          match.Windowed = MatchType.PreserveInput;
          match.AdapterFormat = MatchType.IgnoreInput;
          match.VertexProcessing = MatchType.IgnoreInput;
          match.Resolution = MatchType.ClosestToInput;
          match.BackBufferFormat = MatchType.IgnoreInput;
          match.BackBufferCount = MatchType.IgnoreInput;
          match.MultiSample = MatchType.IgnoreInput;
          match.SwapEffect = MatchType.IgnoreInput;
          match.DepthFormat = MatchType.IgnoreInput;
          match.StencilFormat = MatchType.IgnoreInput;
          match.PresentFlags = MatchType.IgnoreInput;
          match.RefreshRate = MatchType.IgnoreInput;
          match.PresentInterval = MatchType.IgnoreInput;

          // Returns validated settings for the best-ranked combo; ModifyDeviceSettings then sets
          // vertex processing flags from that adapter's caps and stores the caps in m_pCaps.
          deviceSettings = FindValidDeviceSettings(Manager, deviceSettings, match);

          SlimDX.Direct3D9.Capabilities caps = Manager.GetDeviceCaps((int)deviceSettings.AdapterOrdinal, deviceSettings.DeviceType);
          ModifyDeviceSettings(deviceSettings, caps);

          // The device creation below decides from the caps of adapter 0 as a hardware device,
          // independent of the adapter chosen above.
          SlimDX.Direct3D9.Capabilities hardwareCaps = Manager.GetDeviceCaps(0, SlimDX.Direct3D9.DeviceType.Hardware); // use first display adapter

          // Native window of 100 by 10 pixels at 0,0 with zero styles and no parent; its handle is
          // both the device window in the presentation parameters and the window passed to the
          // device constructor.
          System.Windows.Interop.HwndSource mSource = new System.Windows.Interop.HwndSource(0, 0, 0, 0, 0, 100, 10, @"SlimDXControl", IntPtr.Zero);

          m_presentParams.DeviceWindowHandle = mSource.Handle;

          SlimDX.Direct3D9.CreateFlags hardwareBehaviorFlags;
          // Vertex shader 1.1 or better selects a hardware device; hardware transform and lighting
          // then chooses hardware vertex processing, else software. FpuPreserve keeps Direct3D
          // from lowering floating-point precision for the managed code, and Multithreaded makes
          // the device usable from several threads.
          if (hardwareCaps.VertexShaderVersion >= new System.Version(1, 1))
          {
            hardwareBehaviorFlags = CreateFlags.FpuPreserve | CreateFlags.Multithreaded;
            if ((hardwareCaps.DeviceCaps & DeviceCaps.HardwareTransformAndLight) != 0)
              hardwareBehaviorFlags |= CreateFlags.HardwareVertexProcessing;
            else
              hardwareBehaviorFlags |= CreateFlags.SoftwareVertexProcessing;
            // A throwing constructor leaves m_device at its previous value, null on the first run,
            // and the method carries on.
            try
            {
              if (useDeviceEx)
                m_device = new SlimDX.Direct3D9.DeviceEx((SlimDX.Direct3D9.Direct3DEx)Manager, 0
                  , DeviceType.Hardware, mSource.Handle, hardwareBehaviorFlags, m_presentParams);
              else
                m_device = new SlimDX.Direct3D9.Device(Manager, 0
                , DeviceType.Hardware, mSource.Handle, hardwareBehaviorFlags, m_presentParams);
            }
            catch (Direct3D9Exception)
            {
            }
          }
          else
          {
            // Older hardware falls back to the reference rasterizer with software vertex
            // processing, again as an Ex or plain device depending on useDeviceEx.
            try
            {
              if (useDeviceEx)
                m_device = new SlimDX.Direct3D9.DeviceEx((SlimDX.Direct3D9.Direct3DEx)direct3d, 0, DeviceType.Reference, mSource.Handle,
                           CreateFlags.Multithreaded | CreateFlags.FpuPreserve | CreateFlags.SoftwareVertexProcessing, m_presentParams);
              else
                m_device = new SlimDX.Direct3D9.Device(direct3d, 0, DeviceType.Reference, mSource.Handle,
                          CreateFlags.Multithreaded | CreateFlags.FpuPreserve | CreateFlags.SoftwareVertexProcessing, m_presentParams);
            }
            catch (Direct3D9Exception)
            {
            }
          }

          // Publishes the device choice for the rest of the program; Global.Device is null when
          // both creation paths above failed.
          Global.UseEx = useDeviceEx;
          Global.Device = Device;
        }
      }
      catch (Direct3D9Exception e)
      {
        // Failures in creating the Direct3D object, the capability checks or the enumeration land
        // here and are only written to the console.
        System.Console.WriteLine(e.ToString());
      }

      return true;
    }

    /// <summary>
    /// Clears the list and refills it in a fixed order from fewest to most depth bits; the order
    /// matters because the probing loop in InitializeGraphics keeps the last supported entry.
    /// </summary>
    public static void ResetPossibleDepthStencilFormats(List<SlimDX.Direct3D9.Format> depthStencilList)
    {
      depthStencilList.Clear();
      depthStencilList.AddRange(
                             new SlimDX.Direct3D9.Format[] {    SlimDX.Direct3D9.Format.D16,
                                                                SlimDX.Direct3D9.Format.D15S1,
                                                                SlimDX.Direct3D9.Format.D24X8,
                                                                SlimDX.Direct3D9.Format.D24S8,
                                                                SlimDX.Direct3D9.Format.D24X4S4,
                                                                SlimDX.Direct3D9.Format.D32 });

    }

    /// <summary>
    /// Same pattern for multisample types, None and NonMaskable first and then two to sixteen
    /// samples, so the last supported entry is the highest sample count the adapter accepts.
    /// </summary>
    public static void ResetPossibleMultisampleTypeList(List<SlimDX.Direct3D9.MultisampleType> multiSampleList)
    {
      multiSampleList.Clear();
      multiSampleList.AddRange(
              new SlimDX.Direct3D9.MultisampleType[]   {  SlimDX.Direct3D9.MultisampleType.None,
                                                            SlimDX.Direct3D9.MultisampleType.NonMaskable,
                                                            SlimDX.Direct3D9.MultisampleType.TwoSamples,
                                                            SlimDX.Direct3D9.MultisampleType.ThreeSamples,
                                                            SlimDX.Direct3D9.MultisampleType.FourSamples,
                                                            SlimDX.Direct3D9.MultisampleType.FiveSamples,
                                                            SlimDX.Direct3D9.MultisampleType.SixSamples,
                                                            SlimDX.Direct3D9.MultisampleType.SevenSamples,
                                                            SlimDX.Direct3D9.MultisampleType.EightSamples,
                                                            SlimDX.Direct3D9.MultisampleType.NineSamples,
                                                            SlimDX.Direct3D9.MultisampleType.TenSamples,
                                                            SlimDX.Direct3D9.MultisampleType.ElevenSamples,
                                                            SlimDX.Direct3D9.MultisampleType.TwelveSamples,
                                                            SlimDX.Direct3D9.MultisampleType.ThirteenSamples,
                                                            SlimDX.Direct3D9.MultisampleType.FourteenSamples,
                                                            SlimDX.Direct3D9.MultisampleType.FifteenSamples,
                                                            SlimDX.Direct3D9.MultisampleType.SixteenSamples });
    }

    /// <summary>
    /// Modifies Device Settings of the device.
    /// </summary>
    /// <param name="settings">TeltaZo.UtilityToolkit.DeviceSetttings configuration.</param>
    /// <param name="caps">Caps of device.</param>
    public void ModifyDeviceSettings(TeltaZo.UtilityToolkit.DeviceSettings settings, SlimDX.Direct3D9.Capabilities caps)
    {
      // Software vertex processing is chosen when the adapter lacks hardware transform and
      // lighting or has vertex shaders below 1.1; otherwise hardware processing, with PureDevice
      // added when the caps allow it. A card with hardware T&L, shader 2.0 and pure-device support
      // ends with HardwareVertexProcessing | PureDevice.
      m_pCaps = caps;
      if (((int)caps.DeviceCaps & (int)SlimDX.Direct3D9.DeviceCaps.HardwareTransformAndLight) == 0
      || caps.VertexShaderVersion < new Version(1, 1))
      {
        settings.BehaviorFlags = SlimDX.Direct3D9.CreateFlags.SoftwareVertexProcessing;
      }
      else
      {
        settings.BehaviorFlags = SlimDX.Direct3D9.CreateFlags.HardwareVertexProcessing;
      }

      if (((int)caps.DeviceCaps & (int)SlimDX.Direct3D9.DeviceCaps.PureDevice) != 0 &&
      ((int)settings.BehaviorFlags & (int)SlimDX.Direct3D9.CreateFlags.HardwareVertexProcessing) != 0)
      {
        settings.BehaviorFlags |= SlimDX.Direct3D9.CreateFlags.PureDevice;
      }
    }

    /// <summary>
    /// Evaluates whether or not a device is acceptable.
    /// </summary>
    /// <param name="caps">The device's capability information.</param>
    /// <param name="adapterFormat">The application's adapter format.</param>
    /// <param name="backBufferFormat">The application's backbuffer format.</param>
    /// <param name="windowed">The application's windowed setting.</param>
    /// <returns>True if the device is acceptable.</returns>
    public bool IsDeviceAcceptable(Capabilities caps, SlimDX.Direct3D9.Format adapterFormat, SlimDX.Direct3D9.Format backBufferFormat, bool windowed)
    {

      // Pixel shader model 3 is the minimum, so a device reporting 2.0 is rejected before the
      // blending test runs.
      if (caps.PixelShaderVersion.Major < 3)
        return false;

      // We need post-pixel processing capability to do alpha blending properly.
      if (!Manager.CheckDeviceFormat(caps.AdapterOrdinal, caps.DeviceType, adapterFormat, SlimDX.Direct3D9.Usage.QueryPostPixelShaderBlending, ResourceType.Texture, backBufferFormat))
        return false;


      // Reached only when both tests pass.
      return true;
    }
    /// <summary>
    /// Builds the ideal settings the combos are ranked against: every option marked IgnoreInput
    /// gets a fixed default (adapter 0, hardware device, windowed, desktop format, two back
    /// buffers, Discard, immediate presentation when windowed), every other option copies the
    /// input. The result is a target only and is not validated here.
    /// </summary>
    private static TeltaZo.UtilityToolkit.DeviceSettings BuildOptimalDeviceSettings(SlimDX.Direct3D9.Direct3D manager, TeltaZo.UtilityToolkit.DeviceSettings settings, MatchOptions match)
    {
      TeltaZo.UtilityToolkit.DeviceSettings optimalDeviceSettings = new TeltaZo.UtilityToolkit.DeviceSettings();
      optimalDeviceSettings.presentParams = new PresentParameters();

      // Adapter ordinal
      if (match.AdapterOrdinal == MatchType.IgnoreInput)
        optimalDeviceSettings.AdapterOrdinal = 0;
      else
        optimalDeviceSettings.AdapterOrdinal = settings.AdapterOrdinal;

      if (match.DeviceType == MatchType.IgnoreInput)
        optimalDeviceSettings.DeviceType = SlimDX.Direct3D9.DeviceType.Hardware;
      else
        optimalDeviceSettings.DeviceType = settings.DeviceType;

      // Set windowed-mode flag
      if (match.Windowed == MatchType.IgnoreInput)
        optimalDeviceSettings.presentParams.Windowed = true;
      else
        optimalDeviceSettings.presentParams.Windowed = settings.presentParams.Windowed;

      // With the adapter format left open, the desktop format is used when windowed or when it has
      // at least 8 bits per channel; a full-screen target on a shallower desktop gets X8R8G8B8
      // instead.
      if (match.AdapterFormat == MatchType.IgnoreInput)
      {
        // Retrieve the display mode of the chosen adapter
        SlimDX.Direct3D9.DisplayMode adapterDesktopDisplayMode = manager.Adapters[(int)optimalDeviceSettings.AdapterOrdinal].CurrentDisplayMode;
        if (optimalDeviceSettings.presentParams.Windowed ||
        ManagedUtility.GetColorChannelBits(adapterDesktopDisplayMode.Format) >= 8)
        {
          optimalDeviceSettings.AdapterFormat = adapterDesktopDisplayMode.Format;
        }
        else
        {
          optimalDeviceSettings.AdapterFormat = SlimDX.Direct3D9.Format.X8R8G8B8;
        }
      }
      else
      {
        optimalDeviceSettings.AdapterFormat = settings.AdapterFormat;
      }

      //Behavior flags
      if (match.VertexProcessing == MatchType.IgnoreInput)
      {
        optimalDeviceSettings.BehaviorFlags = CreateFlags.HardwareVertexProcessing;
      }
      else
      {
        optimalDeviceSettings.BehaviorFlags = settings.BehaviorFlags;
      }

      //Back buffer resolution
      if ((match.Resolution == MatchType.IgnoreInput))
      {
        // A windowed target takes its size from the UI window through GlobalFramework.UICallback,
        // whose first out argument here receives the height; a full-screen target takes the
        // desktop mode size.
        if (optimalDeviceSettings.presentParams.Windowed == true)
        {
          double width, height;
          TeltaZo.SubdivisionLibrary.GlobalFramework.UICallback.GetWindowSize(out height, out width);
          // The cast truncates, so a width of 1023.6 becomes 1023.
          optimalDeviceSettings.presentParams.BackBufferWidth = (int)width;
          optimalDeviceSettings.presentParams.BackBufferHeight = (int)height;
        }
        else
        {
          SlimDX.Direct3D9.DisplayMode adapterDesktopDisplayMode = manager.Adapters[(int)optimalDeviceSettings.AdapterOrdinal].CurrentDisplayMode;
          optimalDeviceSettings.presentParams.BackBufferWidth = adapterDesktopDisplayMode.Width;
          optimalDeviceSettings.presentParams.BackBufferHeight = adapterDesktopDisplayMode.Height;
        }
      }
      else
      {
        optimalDeviceSettings.presentParams.BackBufferWidth = settings.presentParams.BackBufferWidth;
        optimalDeviceSettings.presentParams.BackBufferHeight = settings.presentParams.BackBufferHeight;
      }

      //Back buffer Format
      if (match.BackBufferFormat == MatchType.IgnoreInput)
      {
        // The back buffer format follows the adapter format chosen above, which is why that block
        // runs first.
        optimalDeviceSettings.presentParams.BackBufferFormat = optimalDeviceSettings.AdapterFormat;
      }
      else
      {
        optimalDeviceSettings.presentParams.BackBufferFormat = settings.presentParams.BackBufferFormat;
      }

      //Back buffer count
      if (match.BackBufferCount == MatchType.IgnoreInput)
      {
        optimalDeviceSettings.presentParams.BackBufferCount = 2;
      }
      else
      {
        optimalDeviceSettings.presentParams.BackBufferCount = settings.presentParams.BackBufferCount;
      }

      // Multisample type
      if (match.MultiSample == MatchType.IgnoreInput)
      {
        optimalDeviceSettings.presentParams.MultisampleQuality = 0;
      }
      else
      {
        optimalDeviceSettings.presentParams.MultisampleQuality = settings.presentParams.MultisampleQuality;
      }
      // Swap effect type
      if (match.SwapEffect == MatchType.IgnoreInput)
      {
        optimalDeviceSettings.presentParams.SwapEffect = SlimDX.Direct3D9.SwapEffect.Discard;
      }
      else
      {
        optimalDeviceSettings.presentParams.SwapEffect = settings.presentParams.SwapEffect;
      }

      //Depth Stencil Format
      if (match.DepthFormat == MatchType.IgnoreInput && match.StencilFormat == MatchType.IgnoreInput)
      {
        // When neither depth nor stencil is constrained, a back buffer with at least 8 bits per
        // channel targets D32 and a shallower one targets D16.
        uint backBufferBitDepth;

        backBufferBitDepth = ManagedUtility.GetColorChannelBits(optimalDeviceSettings.presentParams.BackBufferFormat);
        if (backBufferBitDepth >= 8)
        {
          optimalDeviceSettings.presentParams.AutoDepthStencilFormat = SlimDX.Direct3D9.Format.D32;
        }
        else
        {
          optimalDeviceSettings.presentParams.AutoDepthStencilFormat = SlimDX.Direct3D9.Format.D16;
        }
      }
      else
      {
        optimalDeviceSettings.presentParams.AutoDepthStencilFormat = settings.presentParams.AutoDepthStencilFormat;
      }

      //Present Interval flags
      if (match.PresentFlags == MatchType.IgnoreInput)
      {
        // DiscardDepthStencil lets the driver drop the depth-stencil contents after each present.
        optimalDeviceSettings.presentParams.PresentFlags = SlimDX.Direct3D9.PresentFlags.DiscardDepthStencil;
      }
      else
      {
        optimalDeviceSettings.presentParams.PresentFlags = settings.presentParams.PresentFlags;
      }

      //Refresh Rate in Hz
      if (match.RefreshRate == MatchType.IgnoreInput)
      {
        // A refresh rate of zero is the value used for windowed presentation.
        optimalDeviceSettings.presentParams.FullScreenRefreshRateInHertz = 0;
      }
      else
      {
        optimalDeviceSettings.presentParams.FullScreenRefreshRateInHertz = settings.presentParams.FullScreenRefreshRateInHertz;
      }

      //vsync options
      if (match.PresentInterval == MatchType.IgnoreInput)
      {
        // Windowed targets present immediately, without waiting for vertical retrace; full screen
        // uses the default interval.
        if (optimalDeviceSettings.presentParams.Windowed == true)
        {
          optimalDeviceSettings.presentParams.PresentationInterval = PresentInterval.Immediate;
        }
        else
        {
          optimalDeviceSettings.presentParams.PresentationInterval = PresentInterval.Default;
        }
      }
      else
      {
        optimalDeviceSettings.presentParams.PresentationInterval = settings.presentParams.PresentationInterval;
      }

      return optimalDeviceSettings;
    }

    /// <summary>
    /// Builds sanitizes and validates a controlled DeviceSettings struct.
    /// </summary>
    /// <param name="manager">The manager.</param>
    /// <param name="deviceCombo">An enumerated unit of device settings regarding a specific direct3d device.</param>
    /// <param name="settings">A device settings struct that should be build from the information contained in <paramref name="deviceCombo"/></param>
    /// <param name="match">A set of options for validation and device setting selection.</param>
    private static TeltaZo.UtilityToolkit.DeviceSettings BuildValidDeviceSettings(SlimDX.Direct3D9.Direct3D manager,
    TeltaZo.UtilityToolkit.EnumDeviceSettingsCombo deviceCombo, TeltaZo.UtilityToolkit.DeviceSettings settings, MatchOptions match)
    {
      // Turns the winning combo into concrete settings: each option is resolved from its match
      // type, with PreserveInput copying the request, IgnoreInput picking a default and
      // ClosestToInput searching the combo's supported values, and all results are stored in a new
      // settings object with fresh presentation parameters.
      TeltaZo.UtilityToolkit.DeviceSettings validDeviceSettings = new TeltaZo.UtilityToolkit.DeviceSettings();
      SlimDX.Direct3D9.DisplayMode adapterDesktopDisplayMode = manager.Adapters[(int)deviceCombo.AdapterOrdinal].CurrentDisplayMode;
      // Starts empty so the IgnoreInput branch builds the flags from the caps alone.
      SlimDX.Direct3D9.CreateFlags behaviorFlags = 0;


      // Behavior flags

      if (match.VertexProcessing == MatchType.PreserveInput)
      {
        behaviorFlags = settings.BehaviorFlags;
      }
      else if (match.VertexProcessing == MatchType.IgnoreInput)
      {
        // IgnoreInput picks hardware vertex processing when the combo's device has hardware
        // transform and lighting, and software otherwise.
        if (((int)deviceCombo.deviceInformation.Caps.DeviceCaps & (int)SlimDX.Direct3D9.DeviceCaps.HardwareTransformAndLight) != 0)
          behaviorFlags |= SlimDX.Direct3D9.CreateFlags.HardwareVertexProcessing;
        else
          behaviorFlags |= SlimDX.Direct3D9.CreateFlags.SoftwareVertexProcessing;
      }
      else
      {
        // Default to testing all behavior types
        behaviorFlags = settings.BehaviorFlags;

        // Any other match type starts from the requested flags and, on a device without hardware
        // T&L, strips hardware and mixed processing and substitutes software; a request for mixed
        // processing on such a device ends as software.
        if (((int)deviceCombo.deviceInformation.Caps.DeviceCaps & (int)SlimDX.Direct3D9.DeviceCaps.HardwareTransformAndLight) == 0)
        {
          if (((int)behaviorFlags & (int)SlimDX.Direct3D9.CreateFlags.HardwareVertexProcessing) != 0 ||
            ((int)behaviorFlags & (int)SlimDX.Direct3D9.CreateFlags.MixedVertexProcessing) != 0)
          {
            // Remove hardware
            behaviorFlags &= (~SlimDX.Direct3D9.CreateFlags.HardwareVertexProcessing);
            // Remove mixed
            behaviorFlags &= (~SlimDX.Direct3D9.CreateFlags.MixedVertexProcessing);
            // Prepare for software representation later in system
            behaviorFlags |= SlimDX.Direct3D9.CreateFlags.SoftwareVertexProcessing;
          }
        }
        // Do a final check for missing or otherwise corrupt behavior flags
        if (((int)behaviorFlags & (int)SlimDX.Direct3D9.CreateFlags.HardwareVertexProcessing) == 0 &&
          ((int)behaviorFlags & (int)SlimDX.Direct3D9.CreateFlags.MixedVertexProcessing) == 0 &&
          ((int)behaviorFlags & (int)SlimDX.Direct3D9.CreateFlags.SoftwareVertexProcessing) == 0)
        {
          // If no vertex processing flag is left, one is supplied from the caps, so this branch
          // always ends with a processing mode set.
          if (((int)deviceCombo.deviceInformation.Caps.DeviceCaps & (int)SlimDX.Direct3D9.DeviceCaps.HardwareTransformAndLight) != 0)
            behaviorFlags |= SlimDX.Direct3D9.CreateFlags.HardwareVertexProcessing;
          else
            behaviorFlags |= SlimDX.Direct3D9.CreateFlags.SoftwareVertexProcessing;
        }
      }

      // Resolution
      SlimDX.Direct3D9.DisplayMode displayMode;
      displayMode = new SlimDX.Direct3D9.DisplayMode();
      // PreserveInput keeps the requested back buffer size unchanged.
      if (match.Resolution == MatchType.PreserveInput)
      {
        displayMode.Width = settings.presentParams.BackBufferWidth;
        displayMode.Height = settings.presentParams.BackBufferHeight;
      }
      else
      {
        SlimDX.Direct3D9.DisplayMode adapterDisplayMode = new SlimDX.Direct3D9.DisplayMode();
        // ClosestToInput with a nonzero request seeds the search with the requested size;
        // otherwise full-screen combos start from the desktop size and windowed ones from a zero
        // size.
        if ((match.Resolution == MatchType.ClosestToInput) && (settings.presentParams.BackBufferWidth != 0) && (settings.presentParams.BackBufferHeight != 0))
        {
          adapterDisplayMode.Width = settings.presentParams.BackBufferWidth;
          adapterDisplayMode.Height = settings.presentParams.BackBufferHeight;
        }
        else
        {
          if (!deviceCombo.IsWindowed)
          {
            adapterDisplayMode.Width = adapterDesktopDisplayMode.Width;
            adapterDisplayMode.Height = adapterDesktopDisplayMode.Height;
          }
        }
        displayMode = FindValidResolution(deviceCombo, adapterDisplayMode);
      }

      // Back buffer count
      uint backBufferCount;
      // Back buffer count: PreserveInput copies the request, IgnoreInput uses 2, and any other
      // case clamps the request to 1 through 3, so 5 becomes 3 and 0 becomes 1.
      if (match.BackBufferCount == MatchType.PreserveInput)
      {
        backBufferCount = (uint)settings.presentParams.BackBufferCount;
      }
      else if (match.BackBufferCount == MatchType.IgnoreInput)
      {
        backBufferCount = 2;
      }
      else
      {
        backBufferCount = (uint)settings.presentParams.BackBufferCount;
        if (backBufferCount > 3)
          backBufferCount = 3;
        if (backBufferCount < 1)
          backBufferCount = 1;
      }

      // multisample type / quality
      SlimDX.Direct3D9.MultisampleType multiSampleType;
      uint multiSampleQuality;
      // A swap effect other than Discard forces no multisampling before any match option is looked
      // at.
      if (settings.presentParams.SwapEffect != SlimDX.Direct3D9.SwapEffect.Discard)
      {
        // no AA for non-discard swap effect
        multiSampleType = SlimDX.Direct3D9.MultisampleType.None;
        multiSampleQuality = 0;
      }
      else if (match.BackBufferCount == MatchType.PreserveInput)
      {
        multiSampleType = settings.presentParams.Multisample;
        multiSampleQuality = (uint)settings.presentParams.MultisampleQuality;
      }
      else if (match.BackBufferCount == MatchType.IgnoreInput)
      {
        multiSampleType = SlimDX.Direct3D9.MultisampleType.None;
        multiSampleQuality = 0;
      }
      else if (match.BackBufferCount == MatchType.ClosestToInput)
      {
        multiSampleType = SlimDX.Direct3D9.MultisampleType.None;
        multiSampleQuality = 0;
        // Searches the combo's supported types for the one nearest the requested type by enum
        // distance, starting from None; a request for FourSamples against None, TwoSamples and
        // EightSamples gives distances 4, 2 and 4, and TwoSamples wins because later equal
        // distances do not replace it.
        for (int i = 0; i < deviceCombo.multiSampleTypeList.Count; i++)
        {
          SlimDX.Direct3D9.MultisampleType msType = (SlimDX.Direct3D9.MultisampleType)deviceCombo.multiSampleTypeList[i];
          // The quality comes from the parallel quality list at the same index; the chosen quality
          // is the lower of the requested level and that value minus one.
          uint msQuality = ((uint)(int)deviceCombo.multiSampleQualityList[i]);
          int msTypeDistance = System.Math.Abs((int)(msType - settings.presentParams.Multisample));
          int multiSampleTypeDistance = System.Math.Abs((int)(multiSampleType - settings.presentParams.Multisample));
          if (msTypeDistance < multiSampleTypeDistance)
          {
            multiSampleType = msType;
            multiSampleQuality = (uint)Math.Min(msQuality - 1, (uint)settings.presentParams.MultisampleQuality);
          }
        }
      }
      else
      {
        multiSampleType = SlimDX.Direct3D9.MultisampleType.None;
        multiSampleQuality = 0;
      }

      // swap effect
      SlimDX.Direct3D9.SwapEffect swapEffect;
      // Swap effect: IgnoreInput picks Discard, and the closest case keeps the request if it is
      // Discard, Flip or Copy and falls back to Discard otherwise.
      if (match.SwapEffect == MatchType.PreserveInput)
      {
        swapEffect = settings.presentParams.SwapEffect;
      }
      else if (match.SwapEffect == MatchType.IgnoreInput)
      {
        swapEffect = SlimDX.Direct3D9.SwapEffect.Discard;
      }
      else
      {
        swapEffect = settings.presentParams.SwapEffect;
        if (swapEffect != SlimDX.Direct3D9.SwapEffect.Discard &&
          swapEffect != SlimDX.Direct3D9.SwapEffect.Flip &&
          swapEffect != SlimDX.Direct3D9.SwapEffect.Copy)
        {
          swapEffect = SlimDX.Direct3D9.SwapEffect.Discard;
        }
      }

      // depth stencil
      SlimDX.Direct3D9.Format depthStencilFormat;
      bool enableAutoDepthStencil;

      // Depth-stencil choice is a two-pass ranking over the combo's formats where lower is better:
      // the first pass scores depth bits, the second adds a stencil score, and the smallest total
      // wins. A mismatch under PreserveInput costs 10000.
      int[] depthStencilRanking = new int[deviceCombo.depthStencilFormatList.Count];
      // Channel bits of the combo's back buffer set the depth target when the depth format is left
      // open.
      uint backBufferBitDepth = ManagedUtility.GetColorChannelBits(deviceCombo.BackBufferFormat);
      uint depthBits = ManagedUtility.GetDepthBits(settings.presentParams.AutoDepthStencilFormat);
      int iDepthStencilRank;
      for (int index = 0; index < deviceCombo.depthStencilFormatList.Count; index++)
      {
        SlimDX.Direct3D9.Format curDepthStencilFmt = (SlimDX.Direct3D9.Format)deviceCombo.depthStencilFormatList[index];
        uint curDepthBits = ManagedUtility.GetDepthBits(curDepthStencilFmt);

        if (match.DepthFormat == MatchType.PreserveInput)
        {
          if (curDepthBits == depthBits)
            iDepthStencilRank = 0;
          else
            iDepthStencilRank = 10000;
        }
        else if (match.DepthFormat == MatchType.IgnoreInput)
        {
          // IgnoreInput aims at four times the back buffer's channel bits; with 8 bits per channel
          // the target is 32, so a format with 24 depth bits scores 8 and one with 32 scores 0.
          iDepthStencilRank = System.Math.Abs((int)curDepthBits - (int)backBufferBitDepth * 4);
        }
        else
        {
          // The uint difference is cast back to int before Abs, which in the default unchecked
          // context yields the signed gap, so 16 depth bits against a request of 24 scores 8.
          iDepthStencilRank = System.Math.Abs((int)(curDepthBits - depthBits));
        }
        depthStencilRanking[index] = iDepthStencilRank;
      }

      // The second pass adds to the depth ranks stored above, so both passes must cover the same
      // indexes.
      uint stencilBits = ManagedUtility.GetStencilBits(settings.presentParams.AutoDepthStencilFormat);
      for (int index = 0; index < deviceCombo.depthStencilFormatList.Count; index++)
      {
        SlimDX.Direct3D9.Format curDepthStencilFmt = (SlimDX.Direct3D9.Format)deviceCombo.depthStencilFormatList[index];
        int curDepthStencilRank = depthStencilRanking[index];
        uint curStencilBits = ManagedUtility.GetStencilBits(curDepthStencilFmt);
        if (match.StencilFormat == MatchType.PreserveInput)
        {
          if (curStencilBits == stencilBits)
            curDepthStencilRank += 0;
          else
            curDepthStencilRank += 10000;
        }
        else if (match.StencilFormat == MatchType.IgnoreInput)
        {
          // Left open, each stencil bit adds one, favouring formats without stencil; continuing
          // the example above, 24 depth bits with 8 stencil bits totals 16 while a 32-bit depth
          // format stays at 0.
          curDepthStencilRank += (int)curStencilBits;
        }
        else
        {
          curDepthStencilRank += System.Math.Abs((int)(curStencilBits - stencilBits));
        }
        depthStencilRanking[index] = curDepthStencilRank;
      }

      // The start value exceeds two 10000 penalties plus any small gap, so any listed format can
      // win; equal ranks keep the earlier entry.
      int bestDepthStencilRank = 100000;
      int bestDepthStencilFormat = -1;
      for (int iRank = 0; iRank < depthStencilRanking.Length; iRank++)
      {
        if (depthStencilRanking[iRank] < bestDepthStencilRank)
        {
          bestDepthStencilRank = depthStencilRanking[iRank];
          bestDepthStencilFormat = iRank;
        }
      }

      // An empty format list leaves the index at -1, giving Unknown with automatic depth-stencil
      // disabled.
      if (bestDepthStencilFormat >= 0)
      {
        depthStencilFormat = (SlimDX.Direct3D9.Format)deviceCombo.depthStencilFormatList[bestDepthStencilFormat];
        enableAutoDepthStencil = true;
      }
      else
      {
        depthStencilFormat = SlimDX.Direct3D9.Format.Unknown;
        enableAutoDepthStencil = false;
      }

      // present flags
      SlimDX.Direct3D9.PresentFlags presentFlags;
      // Present flags: in the non-preserving cases DiscardDepthStencil is added only when a
      // depth-stencil buffer is enabled.
      if (match.PresentFlags == MatchType.PreserveInput)
      {
        presentFlags = settings.presentParams.PresentFlags;
      }
      else if (match.PresentFlags == MatchType.IgnoreInput)
      {
        presentFlags = 0;
        if (enableAutoDepthStencil)
          presentFlags = SlimDX.Direct3D9.PresentFlags.DiscardDepthStencil;
      }
      else
      {
        presentFlags = settings.presentParams.PresentFlags;
        if (enableAutoDepthStencil)
          presentFlags |= SlimDX.Direct3D9.PresentFlags.DiscardDepthStencil;
      }

      // refresh rate
      if (deviceCombo.IsWindowed)
      {
        // Windowed combos always get a refresh rate of 0.
        displayMode.RefreshRate = 0;
      }
      else if (match.RefreshRate == MatchType.PreserveInput)
      {
        displayMode.RefreshRate = settings.presentParams.FullScreenRefreshRateInHertz;
      }
      else
      {
        uint refreshRate;
        // The target is the requested rate for ClosestToInput and the desktop rate otherwise; a
        // target of 0 leaves the rate at 0.
        if (match.RefreshRate == MatchType.ClosestToInput)
        {
          refreshRate = (uint)settings.presentParams.FullScreenRefreshRateInHertz;
        }
        else
        {
          refreshRate = (uint)adapterDesktopDisplayMode.RefreshRate;
        }

        displayMode.RefreshRate = 0;

        if (refreshRate != 0)
        {
          int bestRefreshRanking = 100000;
          // Picks the listed mode of matching format and size whose rate is nearest the target,
          // stopping at an exact match; for a target of 75 with modes at 60, 72 and 85 the gaps
          // are 15, 3 and 10, so 72 is chosen.
          for (int i = 0; i < deviceCombo.adapterInformation.displayModeList.Count; i++)
          {
            SlimDX.Direct3D9.DisplayMode adapterDisplayMode = (SlimDX.Direct3D9.DisplayMode)deviceCombo.adapterInformation.displayModeList[i];
            if (adapterDisplayMode.Format != deviceCombo.AdapterFormat || adapterDisplayMode.Height != displayMode.Height || adapterDisplayMode.Width != displayMode.Width)
              continue;

            int adapterDisplayModeRank = System.Math.Abs(adapterDisplayMode.RefreshRate - (int)refreshRate);
            if (adapterDisplayModeRank < bestRefreshRanking)
            {
              displayMode.RefreshRate = adapterDisplayMode.RefreshRate;
              bestRefreshRanking = adapterDisplayModeRank;

              if (bestRefreshRanking == 0)
                break;
            }
          }
        }
      }

      // present interval
      SlimDX.Direct3D9.PresentInterval presentInterval;
      // Present interval: IgnoreInput uses Immediate when windowed and Default in full screen; the
      // closest case keeps the request when the combo lists it and otherwise falls back the same
      // way.
      if (match.PresentInterval == MatchType.PreserveInput)
      {
        presentInterval = settings.presentParams.PresentationInterval;
      }
      else if (match.PresentInterval == MatchType.IgnoreInput)
      {
        if (deviceCombo.IsWindowed)
          presentInterval = SlimDX.Direct3D9.PresentInterval.Immediate;
        else
          presentInterval = SlimDX.Direct3D9.PresentInterval.Default;
      }
      else if (deviceCombo.presentIntervalList.Contains(settings.presentParams.PresentationInterval))
      {
        presentInterval = settings.presentParams.PresentationInterval;
      }
      else if (deviceCombo.IsWindowed)
        presentInterval = SlimDX.Direct3D9.PresentInterval.Immediate;
      else
        presentInterval = SlimDX.Direct3D9.PresentInterval.Default;

      // Store the validated settings
      validDeviceSettings.AdapterOrdinal = deviceCombo.AdapterOrdinal;
      // Adapter, device type and the two formats come from the combo itself; the remaining fields
      // come from the choices made above.
      validDeviceSettings.DeviceType = deviceCombo.DeviceType;
      validDeviceSettings.AdapterFormat = deviceCombo.AdapterFormat;
      validDeviceSettings.BehaviorFlags = behaviorFlags;
      validDeviceSettings.presentParams = new SlimDX.Direct3D9.PresentParameters();
      validDeviceSettings.presentParams.BackBufferWidth = displayMode.Width;
      validDeviceSettings.presentParams.BackBufferHeight = displayMode.Height;
      validDeviceSettings.presentParams.BackBufferFormat = deviceCombo.BackBufferFormat;
      validDeviceSettings.presentParams.BackBufferCount = (int)backBufferCount;
      validDeviceSettings.presentParams.Multisample = multiSampleType;
      validDeviceSettings.presentParams.MultisampleQuality = (int)multiSampleQuality;
      validDeviceSettings.presentParams.SwapEffect = swapEffect;
      validDeviceSettings.presentParams.Windowed = deviceCombo.IsWindowed;
      validDeviceSettings.presentParams.EnableAutoDepthStencil = enableAutoDepthStencil;
      validDeviceSettings.presentParams.AutoDepthStencilFormat = depthStencilFormat;
      validDeviceSettings.presentParams.PresentFlags = presentFlags;
      validDeviceSettings.presentParams.FullScreenRefreshRateInHertz = displayMode.RefreshRate;
      validDeviceSettings.presentParams.PresentationInterval = presentInterval;

      return validDeviceSettings;
    }

    /// <summary>
    /// Determines if a device combo matches the preserve options as detailed in the provided match options.
    /// </summary>
    /// <param name="deviceCombo">An enumerated unit of device settings regarding a specific direct3d device.</param>
    /// <param name="settings">A set of device settings that have been validated during the enumeration process.</param>
    /// <param name="match">A set of options to perform validation against.</param>
    private static bool DoesDeviceComboMatchPreserveOptions(TeltaZo.UtilityToolkit.EnumDeviceSettingsCombo deviceCombo, TeltaZo.UtilityToolkit.DeviceSettings settings, MatchOptions match)
    {
      // Check adapter ordinal
      if (match.AdapterOrdinal == MatchType.PreserveInput && deviceCombo.AdapterOrdinal != settings.AdapterOrdinal)
      {
        // Each option marked PreserveInput is a hard filter and the first mismatch rejects the
        // combo; options with other match types are not checked here.
        return false;
      }

      // Check device type
      if (match.DeviceType == MatchType.PreserveInput && deviceCombo.DeviceType != settings.DeviceType)
      {
        return false;
      }

      // Check windowed flag
      if (match.Windowed == MatchType.PreserveInput && deviceCombo.IsWindowed != settings.presentParams.Windowed)
      {
        return false;
      }
      // Check adapter format
      if (match.AdapterFormat == MatchType.PreserveInput && deviceCombo.AdapterFormat != settings.AdapterFormat)
      {
        return false;
      }

      // Check vertex processing
      if (match.VertexProcessing == MatchType.PreserveInput)
      {
        if (((int)settings.BehaviorFlags & (int)SlimDX.Direct3D9.CreateFlags.HardwareVertexProcessing) != 0 &&
          (((int)deviceCombo.deviceInformation.Caps.DeviceCaps & (int)SlimDX.Direct3D9.DeviceCaps.HardwareTransformAndLight) != 0))
          return false;
      }
      // Check resolution
      if (match.Resolution == MatchType.PreserveInput)
      {
        // A preserved resolution must appear among the adapter's display modes in the combo's
        // adapter format; modes in other formats are skipped.
        bool resFound = false;
        for (int iResolution = 0; iResolution < deviceCombo.adapterInformation.displayModeList.Count; iResolution++)
        {
          SlimDX.Direct3D9.DisplayMode displayMode = (SlimDX.Direct3D9.DisplayMode)deviceCombo.adapterInformation.displayModeList[iResolution];
          if (displayMode.Format != deviceCombo.AdapterFormat)
            continue;
          if (displayMode.Width == settings.presentParams.BackBufferWidth &&
            displayMode.Height == settings.presentParams.BackBufferHeight)
          {
            resFound = true;
            break;
          }
        }

        if (!resFound)
          return false;
      }

      // Check backbuffer format
      if (match.BackBufferFormat == MatchType.PreserveInput && deviceCombo.BackBufferFormat != settings.presentParams.BackBufferFormat)
      {
        return false;
      }

      // Check multisample
      if (match.MultiSample == MatchType.PreserveInput)
      {
        // A preserved multisample type must be listed with a quality value at least as high as the
        // requested quality.
        bool msFound = false;
        for (int iMultiSampleCount = 0; iMultiSampleCount < deviceCombo.multiSampleTypeList.Count; iMultiSampleCount++)
        {
          SlimDX.Direct3D9.MultisampleType msType = (SlimDX.Direct3D9.MultisampleType)deviceCombo.multiSampleTypeList[iMultiSampleCount];
          uint msQuality = ((uint)(int)deviceCombo.multiSampleQualityList[iMultiSampleCount]);

          if (msType == settings.presentParams.Multisample && msQuality >= settings.presentParams.MultisampleQuality)
          {
            msFound = true;
            break;
          }
        }
        if (!msFound)
          return false;
      }

      // Check depth stencil format
      if (match.DepthFormat == MatchType.PreserveInput && match.StencilFormat == MatchType.PreserveInput)
      {
        // When depth and stencil are both preserved the exact format must be listed; Unknown means
        // no depth-stencil was requested and passes.
        if (settings.presentParams.AutoDepthStencilFormat != SlimDX.Direct3D9.Format.Unknown &&
          !deviceCombo.depthStencilFormatList.Contains(settings.presentParams.AutoDepthStencilFormat))
        {
          return false;
        }
      }

      if (match.DepthFormat == MatchType.PreserveInput)
      {
        if (settings.presentParams.AutoDepthStencilFormat != SlimDX.Direct3D9.Format.Unknown)
        {
          // Depth and stencil bits are then tested separately: some listed format must have the
          // same depth bits, and some listed format the same stencil bits, and these may be two
          // different formats.
          bool found = false;
          uint depthBits = ManagedUtility.GetDepthBits(settings.presentParams.AutoDepthStencilFormat);
          for (int iDepthStencilFormat = 0; iDepthStencilFormat < deviceCombo.depthStencilFormatList.Count; iDepthStencilFormat++)
          {
            SlimDX.Direct3D9.Format depthStencilFormat = (SlimDX.Direct3D9.Format)deviceCombo.depthStencilFormatList[iDepthStencilFormat];
            uint depthStencilBits = ManagedUtility.GetDepthBits(depthStencilFormat);
            if ((depthStencilBits - depthBits) == 0)
            {
              found = true;
            }
          }
          if (!found)
            return false;
        }
      }

      if (match.StencilFormat == MatchType.PreserveInput)
      {
        if (settings.presentParams.AutoDepthStencilFormat != SlimDX.Direct3D9.Format.Unknown)
        {
          bool found = false;
          uint stencilBits = ManagedUtility.GetStencilBits(settings.presentParams.AutoDepthStencilFormat);
          for (int iDepthStencilFormat = 0; iDepthStencilFormat < deviceCombo.depthStencilFormatList.Count; iDepthStencilFormat++)
          {
            SlimDX.Direct3D9.Format depthStencilFormat = (SlimDX.Direct3D9.Format)deviceCombo.depthStencilFormatList[iDepthStencilFormat];
            uint depthStencilBits = ManagedUtility.GetStencilBits(depthStencilFormat);
            if ((depthStencilBits - stencilBits) == 0)
            {
              found = true;
            }
          }
          if (!found)
            return false;
        }
      }

      // Check refresh rate
      if (match.RefreshRate == MatchType.PreserveInput)
      {
        // A preserved refresh rate must be offered by some display mode in the adapter format,
        // whatever that mode's size.
        bool found = false;
        for (int iDisplayMode = 0; iDisplayMode < deviceCombo.adapterInformation.displayModeList.Count; iDisplayMode++)
        {
          SlimDX.Direct3D9.DisplayMode displayMode = (SlimDX.Direct3D9.DisplayMode)deviceCombo.adapterInformation.displayModeList[iDisplayMode];
          if (displayMode.Format != deviceCombo.AdapterFormat)
            continue;

          if (displayMode.RefreshRate == settings.presentParams.FullScreenRefreshRateInHertz)
          {
            found = true;
            break;
          }
        }
        if (!found)
        {
          return false;
        }
      }

      // Check present interval
      if (match.PresentInterval == MatchType.PreserveInput)
      {
        if (!deviceCombo.presentIntervalList.Contains(settings.presentParams.PresentationInterval))
          return false;
      }

      // Reached only when every preserved option is satisfied.
      return true;
    }

    /// <summary>
    /// Performs resultative checks against a device and its corresponing capabilities to determine whether the device is acceptable be used.
    /// </summary>
    /// <param name="deviceCombo">An enumerated unit of device settings regarding a specific direct3d device.</param>
    /// <param name="settings">A device settings struct that should be build from the information contained in <paramref name="deviceCombo"/></param>
    /// <param name="adapterDisplayMode">A current direct3d adapter display mode.</param>
    /// <returns>The resulting rank of the device.</returns>
    private static float RankDeviceCombo(TeltaZo.UtilityToolkit.EnumDeviceSettingsCombo deviceCombo, TeltaZo.UtilityToolkit.DeviceSettings settings, SlimDX.Direct3D9.DisplayMode adapterDisplayMode)
    {
      // Scores a combo against the ideal settings by weighted matches: adapter 1000, device type
      // 100, windowed mode 10, then about 1 each for adapter format, vertex processing,
      // resolution, back buffer format, multisample, depth-stencil, refresh rate and present
      // interval, plus 0.1 tie-breakers. A matching adapter outweighs all later criteria combined,
      // and the same holds for device type and windowed mode.
      float ranking = 0.0f;

      //adapter ordinal
      if (deviceCombo.AdapterOrdinal == settings.AdapterOrdinal)
        ranking += 1000;

      if (deviceCombo.DeviceType == settings.DeviceType)
        ranking += 100;

      // Hardware devices gain 0.1 as a tie-breaker.
      if (deviceCombo.DeviceType == SlimDX.Direct3D9.DeviceType.Hardware)
        ranking += 0.1F;

      if (deviceCombo.IsWindowed == settings.presentParams.Windowed)
        ranking += 10.0F;

      if (deviceCombo.AdapterFormat == settings.AdapterFormat)
      {
        ranking += 1;
      }
      else
      {
        // A format mismatch earns partial credit of 0.9 minus 0.2 per bit of channel-depth
        // difference, floored at 0; channels of 8 and 5 bits differ by 3, giving 0.3, and a
        // difference of 5 or more gives 0.
        int bitDepthDelta = System.Math.Abs((int)(ManagedUtility.GetColorChannelBits(deviceCombo.AdapterFormat) -
          ManagedUtility.GetColorChannelBits(settings.AdapterFormat)));

        float ratio = System.Math.Max(0.9f - ((float)bitDepthDelta * 0.2f), 0);
        ranking += ratio * 1;
      }

      // Full screen: prefer the desktop adapter format
      if (!deviceCombo.IsWindowed)
      {
        // In full screen a further 0.1 goes to combos whose adapter format equals the desktop
        // format, or is X8R8G8B8 when the desktop has fewer than 8 bits per channel.
        if (
          (ManagedUtility.GetColorChannelBits(adapterDisplayMode.Format) >= 8) && (deviceCombo.AdapterFormat == adapterDisplayMode.Format) ||
          (ManagedUtility.GetColorChannelBits(adapterDisplayMode.Format) < 8) && (deviceCombo.AdapterFormat == SlimDX.Direct3D9.Format.X8R8G8B8)
          )
          ranking += 0.1F; // tiny increment for matching adapter format
      }
      // Check vertex processing
      if ((((int)settings.BehaviorFlags & (int)SlimDX.Direct3D9.CreateFlags.HardwareVertexProcessing) != 0) ||
      (((int)settings.BehaviorFlags & (int)SlimDX.Direct3D9.CreateFlags.MixedVertexProcessing) != 0))
      {
        // A request for hardware or mixed processing scores 1 on a device with hardware T&L, and
        // any such device gets another 0.1.
        if (((int)deviceCombo.deviceInformation.Caps.DeviceCaps & (int)SlimDX.Direct3D9.DeviceCaps.HardwareTransformAndLight) != 0)
          ranking += 1.0F;
      }

      // Vertex processing
      if (((int)deviceCombo.deviceInformation.Caps.DeviceCaps & (int)SlimDX.Direct3D9.DeviceCaps.HardwareTransformAndLight) != 0)
        ranking += 0.1f;

      // Resolution

      bool resFound = false;
      // Resolution scores 1 when the adapter lists a mode in the combo's format at the requested
      // back buffer size.
      for (int iResolution = 0; iResolution < deviceCombo.adapterInformation.displayModeList.Count; iResolution++)
      {
        SlimDX.Direct3D9.DisplayMode displayMode = (SlimDX.Direct3D9.DisplayMode)deviceCombo.adapterInformation.displayModeList[iResolution];
        if (displayMode.Format != deviceCombo.AdapterFormat)
          continue;
        if (displayMode.Width == settings.presentParams.BackBufferWidth && displayMode.Height == settings.presentParams.BackBufferHeight)
        {
          resFound = true;
          break;
        }
      }
      if (resFound)
        ranking += 1;


      // Backbuffer format
      if (deviceCombo.BackBufferFormat == settings.presentParams.BackBufferFormat)
      {
        ranking += 1;
      }
      else
      {
        // Same partial-credit formula as the adapter format above.
        int bitDepthDelta = System.Math.Abs((int)(ManagedUtility.GetColorChannelBits(deviceCombo.BackBufferFormat) - ManagedUtility.GetColorChannelBits(settings.presentParams.BackBufferFormat)));
        float ratio = System.Math.Max(0.9f - ((float)bitDepthDelta * 0.2f), 0.0f);
        ranking += ratio * 1;
      }

      // Equal back buffer and adapter formats add 0.1.
      bool backBufferPixelFormatsMatch = (deviceCombo.BackBufferFormat == deviceCombo.AdapterFormat);
      if (backBufferPixelFormatsMatch)
        ranking += 0.1F;

      // Multisample

      bool msFound = false;
      // Multisample, depth-stencil, refresh rate and present interval each add 1 when the combo
      // supports the requested value.
      for (int iMultiSampleCount = 0; iMultiSampleCount < deviceCombo.multiSampleTypeList.Count; iMultiSampleCount++)
      {
        SlimDX.Direct3D9.MultisampleType msType = (SlimDX.Direct3D9.MultisampleType)deviceCombo.multiSampleTypeList[iMultiSampleCount];
        uint msQuality = ((uint)(int)deviceCombo.multiSampleQualityList[iMultiSampleCount]);

        if (msType == settings.presentParams.Multisample && msQuality >= settings.presentParams.MultisampleQuality)
        {
          msFound = true;
          break;
        }
      }
      if (msFound)
        ranking += 1;


      // Depth stencil

      if (deviceCombo.depthStencilFormatList.Contains(settings.presentParams.AutoDepthStencilFormat))
        ranking += 1;


      // Refresh rate

      bool resRefreshFound = false;
      for (int iDisplayMode = 0; iDisplayMode < deviceCombo.adapterInformation.displayModeList.Count; iDisplayMode++)
      {
        SlimDX.Direct3D9.DisplayMode displayMode = (SlimDX.Direct3D9.DisplayMode)deviceCombo.adapterInformation.displayModeList[iDisplayMode];
        if (displayMode.Format != deviceCombo.AdapterFormat)
          continue;
        if (displayMode.RefreshRate == settings.presentParams.FullScreenRefreshRateInHertz)
        {
          resRefreshFound = true;
          break;
        }
      }

      if (resRefreshFound)
        ranking += 1;

      // Present interval
      if (deviceCombo.presentIntervalList.Contains(settings.presentParams.PresentationInterval))
        ranking += 1;

      // A windowed hardware combo matching every criterion scores 1000 + 100 + 0.1 + 10 + 1 + 1 +
      // 0.1 + 1 + 1 + 0.1 + 1 + 1 + 1 + 1 = 1118.3.
      return ranking;
    }
    /// <summary>
    /// For windowed combos the requested mode is returned as given; full-screen combos scan the
    /// display modes in the combo's adapter format and rank each by its width and height gaps.
    /// </summary>
    private static SlimDX.Direct3D9.DisplayMode FindValidResolution(TeltaZo.UtilityToolkit.EnumDeviceSettingsCombo deviceCombo, SlimDX.Direct3D9.DisplayMode displayMode)
    {
      // For windowed mode, default windows resolution is fine.
      SlimDX.Direct3D9.DisplayMode bestAdapterDisplayMode = displayMode;

      if (deviceCombo.IsWindowed)
      {
        TeltaZo.UtilityToolkit.Enumeration.GetAdapterInformation(deviceCombo.AdapterOrdinal);
      }

      else
      {
        int bestRanking = 100000;

        int currentRanking;
        for (int i = 0; i < deviceCombo.adapterInformation.displayModeList.Count; i++)
        {
          SlimDX.Direct3D9.DisplayMode adapterDisplayMode = (SlimDX.Direct3D9.DisplayMode)deviceCombo.adapterInformation.displayModeList[i];
          if (adapterDisplayMode.Format != deviceCombo.AdapterFormat)
            continue;

          // The rank is the sum of absolute pixel gaps, so 1280 by 960 against a request of 1280
          // by 1024 scores 64.
          currentRanking = System.Math.Abs(((int)adapterDisplayMode.Width - (int)displayMode.Width)) +
            System.Math.Abs(((int)adapterDisplayMode.Height - (int)displayMode.Height));

          if (currentRanking < bestRanking)
          {
            bestAdapterDisplayMode = displayMode;
            bestRanking = currentRanking;

            if (bestRanking == 0)
              break;
          }
        }

        // A width of zero after the full-screen search raises an assertion failure.
        if (bestAdapterDisplayMode.Width == 0)
        {
          IwAssert.Fails();
        }
      }

      return bestAdapterDisplayMode;
    }

    /// <summary>
    /// Builds the ideal target, walks every combo of every device of every enumerated adapter,
    /// drops those failing the preserve filter, ranks the rest against the target and keeps the
    /// highest, then builds validated settings from it. The strict comparison means equal scores
    /// keep the first combo found.
    /// </summary>
    public static TeltaZo.UtilityToolkit.DeviceSettings FindValidDeviceSettings(SlimDX.Direct3D9.Direct3D manager, TeltaZo.UtilityToolkit.DeviceSettings settings, MatchOptions match)
    {
      TeltaZo.UtilityToolkit.DeviceSettings optimalDeviceSettings = BuildOptimalDeviceSettings(manager, settings, match);
      float bestRanking = -1.0f;
      TeltaZo.UtilityToolkit.EnumDeviceSettingsCombo bestDeviceCombo = new TeltaZo.UtilityToolkit.EnumDeviceSettingsCombo();

      for (int adapterIndex = 0; adapterIndex < TeltaZo.UtilityToolkit.Enumeration.AdapterInformationList.Count; adapterIndex++)
      {
        TeltaZo.UtilityToolkit.EnumAdapterInformation adapterInfo = TeltaZo.UtilityToolkit.Enumeration.AdapterInformationList[adapterIndex] as TeltaZo.UtilityToolkit.EnumAdapterInformation;

        SlimDX.Direct3D9.DisplayMode adapterDesktopDisplayMode = manager.Adapters[(int)adapterInfo.AdapterOrdinal].CurrentDisplayMode;

        for (int deviceIndex = 0; deviceIndex < adapterInfo.deviceInfoList.Count; deviceIndex++)
        {
          TeltaZo.UtilityToolkit.EnumDeviceInformation deviceInfo = adapterInfo.deviceInfoList[deviceIndex] as TeltaZo.UtilityToolkit.EnumDeviceInformation;
          for (int comboIndex = 0; comboIndex < deviceInfo.deviceSettingsList.Count; comboIndex++)
          {
            TeltaZo.UtilityToolkit.EnumDeviceSettingsCombo deviceCombo = deviceInfo.deviceSettingsList[comboIndex] as TeltaZo.UtilityToolkit.EnumDeviceSettingsCombo;
            // Filter display modes which don't match request.
            if (deviceCombo.IsWindowed == true)
            {
              // A windowed combo must use the adapter's current desktop format, since a windowed
              // swap chain presents onto the desktop.
              if (deviceCombo.AdapterFormat != adapterDesktopDisplayMode.Format)
                continue;
            }

            if (DoesDeviceComboMatchPreserveOptions(deviceCombo, settings, match))
            {
              // Ranked against the ideal settings rather than the raw input, so options left open
              // are judged by the defaults BuildOptimalDeviceSettings chose.
              float ranking = RankDeviceCombo(deviceCombo, optimalDeviceSettings, adapterDesktopDisplayMode);
              if (ranking > bestRanking)
              {
                bestDeviceCombo = deviceCombo;
                bestRanking = ranking;
              }
            }
          }
        }
      }

      // A value of -1 means no combo passed the filters; after the assertion,
      // BuildValidDeviceSettings still receives the default-constructed combo.
      if (bestRanking == -1.0f)
      {
        IwAssert.Fails();
      }

      // Build valid device settings
      return BuildValidDeviceSettings(manager, bestDeviceCombo, settings, match);
    }

    /// <summary>
    /// Convenience overload with a default MatchOptions, whose fields all hold their enum's default
    /// value.
    /// </summary>
    private TeltaZo.UtilityToolkit.DeviceSettings FindValidDeviceSettings(TeltaZo.UtilityToolkit.DeviceSettings settings)
    {
      return FindValidDeviceSettings(Manager, settings, new MatchOptions());
    }




    #endregion

    private void myRibbonWindow_KeyDown(object sender, KeyEventArgs e)
    {
    }

    /// <summary>
    /// Test handler: reads a binary polybrep from a fixed local path, removes invisible edges and
    /// degenerate faces, adds it to the open context as a subdivision object, renders, and enters
    /// picking mode.
    /// </summary>
    private void GarysTest1_Click(object sender, ExecuteRoutedEventArgs e)
    {
      IwPolyBrep origBrep = new IwPolyBrep(IwMath.EffectiveZero);

      string modelpath = "c:/Sync/ReverseEng_TestModels/BaldyHeadCage.pbp";


      origBrep.ReadFromFile(modelpath, IwFileType.Binary, true);

      // Create SubD SubDExecutive
          try
          {
            // Cleanup runs before the conversion, so the subdivision object is built from the
            // reduced brep.
            origBrep.RemoveInvisibleEdges();
            origBrep.RemoveDegenerateFaces(45);

            VPGASubDObject obj = Global.OpenContext.AddSubDObjectFromPolyBrep(origBrep, true, false, null);
            obj.UpdateGraphicCache();
            Global.ActiveViewport.Render();
          }
          catch
          {
            ((Node)Global.OpenContext.GraphicObjContainer).RemoveChild(Global.OpenContext.GraphicObjContainer.EditObject);
            // On any exception the current edit object is detached from the container and the
            // reference cleared, then the exception is rethrown unchanged.
            Global.OpenContext.GraphicObjContainer.EditObject = null;
            throw;
          }

            // Reached only on success; it leaves the user in picking mode with the new object.
            Global.CommandModeController.PushCommandMode(new PickingCommandMode(false, null));
    }
    /// <summary>
    /// Saves the dock layout both to the static string and to mylayout.apl in the user application
    /// directory, and returns at once while LoadUILayout is running, so no save happens in the
    /// middle of a load.
    /// </summary>
    private void SaveUILayout()
    {
      if (this.isLoadingLayout)
        return;

      serializationBehavior = DockSiteSerializationBehavior.All;
      layoutSerializer.SerializationBehavior = serializationBehavior;
      dockSiteLayout = layoutSerializer.SaveToString(this.myDockSite);

      string dirPath = GlobalUI.GetUserApplicationDirectory();
      // The same path that LoadUILayout reads.
      string userLayoutPath = dirPath + @"\mylayout.apl";
      layoutSerializer.SaveToFile(userLayoutPath, this.myDockSite);
    }

    /// <summary>
    /// isLoadingLayout stays raised for the whole load and is lowered in finally, so saving is
    /// enabled again even when loading throws. A missing file leaves the current layout as it is.
    /// </summary>
    public void LoadUILayout()
    {
      isLoadingLayout = true;
      try
      {
        string dirPath = GlobalUI.GetUserApplicationDirectory();
        string userLayoutPath = dirPath + @"\mylayout.apl";

        if (System.IO.File.Exists(userLayoutPath))
        {
          layoutSerializer.LoadFromFile(userLayoutPath, this.myDockSite);
        }
      }
      finally
      {
        isLoadingLayout = false;
      }
    }

    /// <summary>
    /// Reads RecentDocuments.txt from the user application directory into recentDocManager; a
    /// missing or empty file leaves the list unchanged.
    /// </summary>
    public void LoadRecentDocuments()
    {
      try
      {
        string buf = "";
        string dirPath = GlobalUI.GetUserApplicationDirectory();
        string recentDocPath = dirPath + @"\RecentDocuments.txt";

        if (System.IO.File.Exists(recentDocPath))
        {
          System.IO.StreamReader objStreamReader = new System.IO.StreamReader(recentDocPath);
          buf = objStreamReader.ReadToEnd();

          if (buf.Length > 0)
          {
            this.recentDocManager.Deserialize(buf);
          }

          objStreamReader.Close();
        }
      }
      catch (System.IO.FileNotFoundException)
      {
        // The file can vanish between the Exists test and opening it; that case is swallowed, and
        // other exceptions propagate to the constructor.
        return;
      }
    }

    /// <summary>
    /// Overwrites RecentDocuments.txt with the serialized list, creating it if needed; the file
    /// holds whatever Serialize produces and LoadRecentDocuments passes back to Deserialize.
    /// </summary>
    public void SaveRecentDocuments()
    {
      try
      {
        string buf = this.recentDocManager.Serialize();

        string dirPath = GlobalUI.GetUserApplicationDirectory();
        string recentDocPath = dirPath + @"\RecentDocuments.txt";

        System.IO.StreamWriter objStreamWriter = new System.IO.StreamWriter(recentDocPath);
        objStreamWriter.Write(buf);
        objStreamWriter.Close();
      }
      catch (System.IO.FileNotFoundException)
      {
        return;
      }
    }

    /// <summary>
    /// Loads an object named on the command line. Three entries mean two arguments and the second
    /// names a file; two entries mean one argument naming an existing memory-mapped file. Either
    /// stream is deserialized with SubDExecutiveBinder, added as a subdivision object and selected;
    /// a failure removes the edit object and rethrows, which makes the constructor throw.
    /// </summary>
    private void LoadExecutiveFromMax()
    {
      string[] args = Environment.GetCommandLineArgs();
      int nArg = args.GetLength(0);
      // Element 0 of GetCommandLineArgs is the program itself, so for a program started with
      // arguments a and b the array has three entries and args[2] is b.
      if (nArg == 3)
      {
        string nfileName = args[2];
        string filename = nfileName;
        if (File.Exists(filename))
        {
          nArg = nArg + 1;
          IwPolyBrep brep = new IwPolyBrep(IwMath.EffectiveZero);
          try
          {
            // FileShare.Read lets other readers open the file while it is read here.
            using (FileStream fs = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
              BinaryFormatter bf = new BinaryFormatter();
              // The binder limits which types the formatter may create; see SubDExecutiveBinder.
              bf.Binder = new SubDExecutiveBinder();
              object obj = bf.Deserialize(fs);
              // A graph of any other root type gives null here, and that null is passed to
              // AddSubDObject.
              SubDExecutive sub = obj as SubDExecutive;
              VPGASubDObject pObj = Global.OpenContext.AddSubDObject(sub);
              pObj.UpdateGraphicCache();
              // The new object replaces the current selection.
              Global.OpenContext.ObjectExec.Select(pObj, SelectAction.Replace);
            }
          }
          catch
          {
            // The assertion and message run before cleanup, then the exception is rethrown out of
            // the constructor.
            IwAssert.Message("Error opening file.");
            IwAssert.Fails();
            ((Node)Global.OpenContext.GraphicObjContainer).RemoveChild(Global.OpenContext.GraphicObjContainer.EditObject);
            Global.OpenContext.GraphicObjContainer.EditObject = null;
            throw;
          }
        }
      }
      else if (nArg == 2)
      {
        string fileName = args[1];
        // A message box naming the map is shown before the map is opened.
        string caption = "Mem-Mapped file! Filename: " + fileName;
        System.Windows.Forms.MessageBox.Show(caption, "Command line arguments", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
        try
        {
          // OpenExisting needs a mapping already created under this name by another process;
          // SendExecutiveToMax later answers through a new map with ".response" appended to the
          // same name.
          MemoryMappedFile memMappedFile = MemoryMappedFile.OpenExisting(fileName);
          MemoryMappedViewStream memMappedViewStream = memMappedFile.CreateViewStream();
          BinaryFormatter binFormatter = new BinaryFormatter();
          binFormatter.Binder = new SubDExecutiveBinder();
          object obj = binFormatter.Deserialize(memMappedViewStream);
          memMappedViewStream.Close();
          SubDExecutive sub = obj as SubDExecutive;
          VPGASubDObject pObj = Global.OpenContext.AddSubDObject(sub);
          pObj.UpdateGraphicCache();
          Global.OpenContext.ObjectExec.Select(pObj, SelectAction.Replace);
        }
        catch
        {
          // Same cleanup and rethrow as the file path above.
          IwAssert.Message("Error opening file.");
          IwAssert.Fails();
          ((Node)Global.OpenContext.GraphicObjContainer).RemoveChild(Global.OpenContext.GraphicObjContainer.EditObject);
          Global.OpenContext.GraphicObjContainer.EditObject = null;
          throw;
        }
      }
      nArg = nArg + 1;
    }

    /// <summary>
    /// Restricts binary deserialization to known types: the named type is resolved without
    /// throwing, and any type that is unresolved or fails IsAllowed raises SerializationException
    /// naming it.
    /// </summary>
    private sealed class SubDExecutiveBinder : System.Runtime.Serialization.SerializationBinder
    {
      public override Type BindToType(string assemblyName, string typeName)
      {
        // Type and assembly names are joined as "TypeName, AssemblyName"; the false argument makes
        // GetType return null instead of throwing when the type is not found.
        Type type = Type.GetType(typeName + ", " + assemblyName, false);
        if (type != null && IsAllowed(type))
          return type;
        throw new System.Runtime.Serialization.SerializationException("Unexpected type: " + typeName);
      }

      /// <summary>
      /// Accepts arrays by their innermost element type, primitives, enums, string, decimal,
      /// DateTime, TimeSpan and Guid, any type from the assembly holding SubDExecutive, any
      /// namespace starting with TeltaZo, and the framework's collection types.
      /// </summary>
      private static bool IsAllowed(Type type)
      {
        // A jagged int[][] is unwrapped twice, to int, before the checks.
        while (type.IsArray)
          type = type.GetElementType();
        if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) ||
          type == typeof(DateTime) || type == typeof(TimeSpan) || type == typeof(Guid))
          return true;
        if (type.Assembly == typeof(SubDExecutive).Assembly)
          return true;
        string ns = type.Namespace ?? "";
        // The prefix test admits every namespace under TeltaZo, such as TeltaZo.Poly.
        if (ns.StartsWith("TeltaZo"))
          return true;
        // The framework's collections lie in mscorlib, System and System.Core (HashSet<T>).
        string assembly = type.Assembly.GetName().Name;
        // Collection types pass only when both the namespace and the defining assembly match, so a
        // type placed in those namespaces by another assembly is refused.
        return (ns == "System.Collections" || ns == "System.Collections.Generic") &&
          (assembly == "mscorlib" || assembly == "System" || assembly == "System.Core");
      }
    }

    /// <summary>
    /// Hands the edited object back on closing: with two arguments its SubDExecutive is written to
    /// the file named by the second, overwriting it; with one argument it is serialized into a new
    /// memory-mapped file named after the first plus ".response". Failures, including an edit
    /// object that is null or not a subdivision object, are written to the console and otherwise
    /// ignored.
    /// </summary>
    private void SendExecutiveToMax()
    {
      string[] args = Environment.GetCommandLineArgs();
      int nArg = args.GetLength(0);

      if (nArg == 3)
      {
        try
        {
          string nfileName = args[2];
          string filename = nfileName;
          VPGASubDObject vpgaSubDObj = (VPGASubDObject)(Global.OpenContext.GraphicObjContainer.EditObject);
          SubDExecutive exec = vpgaSubDObj.SubDExec;
          // File.Create truncates an existing file; 1024 is the buffer size and SequentialScan
          // hints forward-only access.
          System.IO.Stream outputFile = System.IO.File.Create(filename, 1024, System.IO.FileOptions.SequentialScan);
          BinaryFormatter physFormatter = new BinaryFormatter();
          physFormatter.Serialize(outputFile, exec);
          outputFile.Close();
        }
        catch (Exception e)
        {
          // Only logged, so closing continues whatever went wrong here.
          Console.WriteLine(e.ToString());
        }
      }
      else if (nArg == 2)
      {
        try
        {
          string fileName = args[1];
          VPGASubDObject vpgaSubDObj = (VPGASubDObject)(Global.OpenContext.GraphicObjContainer.EditObject);
          SubDExecutive exec = vpgaSubDObj.SubDExec;
          // The first serialization into memory only measures the length needed for the mapping;
          // the executive is then serialized again straight into the view. An argument of X thus
          // yields a map named X.response of exactly that length.
          MemoryStream memStream = new MemoryStream();
          BinaryFormatter binFormatter = new BinaryFormatter();
          binFormatter.Serialize(memStream, exec);

          fileName = fileName + ".response";

          // CreateNew fails when a map of that name already exists, and the catch below logs it.
          MemoryMappedFile memMappedFile = MemoryMappedFile.CreateNew(fileName, memStream.Length);
          MemoryMappedViewStream memMappedViewStream = memMappedFile.CreateViewStream();
          binFormatter.Serialize(memMappedViewStream, exec);
          memMappedViewStream.Close();
        }
        catch (Exception e)
        {
          Console.WriteLine(e.ToString());
        }
      }
    }

    /// <summary>
    /// Closing order: save recent documents and the dock layout, hand the executive back, clear the
    /// command stack and auxiliary modes, tear down DirectX as ExitApplication_Button_Click does,
    /// and end the process with code 1, so this handler never returns to WPF.
    /// </summary>
    private void myRibbonWindow_Closing(object sender, CancelEventArgs e)
    {

      SaveRecentDocuments();
      SaveUILayout();

      SendExecutiveToMax();

      // Command modes are cleared before the device and open context are disposed.
      Global.CommandModeController.ClearCommandStack();
      Global.CommandModeController.ClearAuxillaryCommandModes();

      //Cleanup Directx
      Global.ActiveViewport.OnDestroyDevice();
      if (RenderEngine != null)
        RenderEngine.OnDeviceDestroyed(sender, e);
      if (Global.OpenContext != null)
        Global.OpenContext.Dispose();
      Dispose();
      System.Environment.Exit(1);
    }

    /// <summary>
    /// Creates the settings window once, floats it 15 pixels to the right of the main window at 250
    /// by 845, and attaches the change handler; later calls only reapply the current theme and
    /// reopen it. A main window at Left 100 with Width 1200 places the panel at x 1315.
    /// </summary>
    public void OpenPlatformSettingsWindow()
    {
      if (PlatformSettingsWindow == null)
      {
        PlatformSettingsWindow = new PlatformSettingsGridWindow(GlobalUI.Docksite, null, null);
        PlatformSettingsWindow.pGrid.SelectedObject = Global.PlatformSettings;
        PlatformSettingsWindow.Float(new Point(GlobalUI.RibbonWindowArtToPart.Left+GlobalUI.RibbonWindowArtToPart.Width + 15, GlobalUI.RibbonWindowArtToPart.Top), new Size(250, 845));
        PlatformSettingsWindow.pGrid.PropertyChanged += new EventHandler<PropertyDataAccessorChangedRoutedEventArgs>(
        delegate(object source, PropertyDataAccessorChangedRoutedEventArgs args)
        {
          // Changes are dispatched on the template of the changed parameter: text size resets the
          // shared font, edge thickness and vertex size rebuild the edited subdivision object's
          // meshes, and every change repaints all views.
          String name = args.PropertyDataAccessor.ValueName;
          Parameter parameter = Global.PlatformSettings.GetParameter(name);

          if (parameter.Template == PlatformSettings.TextSizeTemplate)
          {
            Global.ResetFont();
          }
          else if (parameter.Template == PlatformSettings.EdgeThicknessTemplate ||
            parameter.Template == PlatformSettings.VertexSizeTemplate)
          {
            VPGASubDObject subd = Global.GetEditObject() as VPGASubDObject;
            if (subd != null && subd.SubDModelViewManager != null)
            {
              SubDExecutive sub = subd.SubDExec;
              SubDModelViewManager.MeshUpdateOptions options = new SubDModelViewManager.MeshUpdateOptions();
              // Only the displayed meshes are rebuilt: the subdivision mesh when it is shown,
              // otherwise the control mesh.
              options.UpdateControlMeshes = !subd.IsSubDMeshDisplayed();
              options.UpdateSubdivisionMeshes = subd.IsSubDMeshDisplayed();
              subd.SubDModelViewManager.UpdateMeshes(options);
              IwExtent3d extent;
              extent = new IwExtent3d();
              // The local bounding box is recomputed from the control mesh after the rebuild.
              sub.ControlMesh.CalculateBoundingBox(ref extent);
              subd.LocalBoundingBox = extent;
            }
          }

          Global.RepaintAllViews();
        });
      }
      // The grid takes the theme stored by the radio handlers, so a theme change made after
      // creation shows on the next open.
      ThemeManager.SetTheme(this.PlatformSettingsWindow.pGrid, GlobalUI.RibbonTheme);
      this.PlatformSettingsWindow.Open();
    }
    /// <summary>
    /// Requires an earlier call to OpenPlatformSettingsWindow, since that is where the window is
    /// created.
    /// </summary>
    public void ClosePlatformSettingsWindow()
    {
      this.PlatformSettingsWindow.Close();
    }
    private void myDockSite_WindowActivated(object sender, DockingWindowEventArgs e)
    {

    }

    private void myDockSite_WindowDeactivated(object sender, DockingWindowEventArgs e)
    {

    }

    /// <summary>
    /// Moving the pointer into the dock site gives keyboard focus to this window, so key input
    /// reaches it without a click first.
    /// </summary>
    private void myDockSite_MouseEnter(object sender, MouseEventArgs e)
    {

      Keyboard.Focus(this);
    }

    private void myRibbonWindow_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
    }

    private void myRibbonWindow_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
    }
  }
}
