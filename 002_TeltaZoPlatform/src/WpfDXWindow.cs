/*
 * A separate WPF window that renders a DebugViewport through its own Direct3D device, created with
 * the adapter settings and a copy of the present settings of the main Global.Device. The
 * constructor makes the device against a temporary 500x500 HwndSource, hosts the viewport's Forms
 * panel, routes window and host input to Global.CommandModeController, and resets the device once.
 * Each resize updates the present parameters and resets through ResetDevice, which calls
 * OnLostDevice and OnResetDevice around Device.Reset. Closing the window releases the viewport's
 * resources, then the Direct3D object, then the device.
 */
namespace TeltaZo.Platform
{
  using System;
  using System.Drawing;
  using System.Windows.Forms;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Markup;
  using System.Windows.Input;
  using TeltaZo.Power;
  using SlimDX;
  using SlimDX.Direct3D9;
  using Microsoft.VisualBasic.Devices;
  using Microsoft.VisualBasic;

  public partial class WPFDXWindow : Window
  {
    /// <summary>
    /// Created in the constructor and disposed in Window_Closed.
    /// </summary>
    private Device device;
    /// <summary>
    /// Direct3DEx or Direct3D, chosen by Global.UseEx; disposed in OnDestroyDevice.
    /// </summary>
    private Direct3D direct3D;
    /// <summary>
    /// True only while a ResetDevice call is in progress.
    /// </summary>
    private bool resetting;

    public DebugViewport Viewport { get; private set; }

    public Device Device
    {
      get { return device; }
    }

    private Grid EventCatcher { get; set; }

    public WPFDXWindow()
    {
      this.InitializeComponent();

      // Adapter ordinal, device type and behavior flags come from the main device, so this device
      // uses the same adapter.
      CreationParameters cp = Global.Device.CreationParameters;

      cp.Window = IntPtr.Zero;

      // Cloned, so the back buffer size and window handle changed below leave Global.PresentParams
      // untouched.
      PresentParameters pp = Global.PresentParams.Clone();
      pp.DeviceWindowHandle = IntPtr.Zero;
      pp.BackBufferWidth = 500; 
      pp.BackBufferHeight = 500;
      // A parentless 500x500 HwndSource gives the device a window to be created against before the
      // viewport and its panel exist.
      var hWindow = new System.Windows.Interop.HwndSource(0, 0, 0, 0, 0, 500, 500, "tmp", IntPtr.Zero);

      pp.DeviceWindowHandle = hWindow.Handle;

      // The cast in the next line relies on both lines reading the same Global.UseEx value.
      direct3D = Global.UseEx ? new Direct3DEx() : new Direct3D();

      device = Global.UseEx ? new DeviceEx((Direct3DEx)direct3D, cp.AdapterOrdinal, cp.DeviceType, hWindow.Handle, cp.BehaviorFlags, pp) : new Device(direct3D, cp.AdapterOrdinal, cp.DeviceType, hWindow.Handle, cp.BehaviorFlags, pp);
      
      
      //used to prevent the Porition Property of the Viewport in Global from getting called
      Device origDevice = Global.Device;
      Global.Device = device;

      System.Windows.Point loc = new System.Windows.Point(0, 0);
      System.Windows.Size size = new System.Windows.Size(1000, 1000);

      // Built while Global.Device is this window's device; the 1000x1000 size is replaced by the
      // panel's size on each SizeChanged.
      Viewport = new DebugViewport(null, loc, size);
      Viewport.PresentParameters = pp;
      Viewport.Name = "View One (DEBUG WIN)";
      Viewport.DXPanel.Dock = System.Windows.Forms.DockStyle.Fill;
      Viewport.DXPanel.Margin = new System.Windows.Forms.Padding(0);
      Viewport.DXPanel.BorderStyle = System.Windows.Forms.BorderStyle.None;
      // Reads from the same fixed path that the save handlers write, so a view saved earlier is
      // restored in each new window.
      Viewport.LoadCamera(@"c:/Temp/DebugCamera2.soap");
      Viewport.ForceDirectX = true;
      
     
      winFormsHost.Child = Viewport.DXPanel;
      this.KeyDown += new System.Windows.Input.KeyEventHandler(winFormsHost_KeyDown);
      this.KeyUp += new System.Windows.Input.KeyEventHandler(winFormsHost_KeyUp);
      // SizeChanged is wired only on the host, because the host's size drives the back buffer
      // size.
      winFormsHost.SizeChanged += new SizeChangedEventHandler(winFormsHost_SizeChanged);
      winFormsHost.MouseMove += new System.Windows.Input.MouseEventHandler(winFormsHost_MouseMove);
      winFormsHost.MouseEnter += new System.Windows.Input.MouseEventHandler(winFormsHost_MouseEnter);
      winFormsHost.MouseLeave += new System.Windows.Input.MouseEventHandler(winFormsHost_MouseLeave);

      Viewport.DXPanel.Paint += new PaintEventHandler(DXPanel_Paint);

      // ResetDevice below passes these parameters to Device.Reset, moving presentation from the
      // temporary window to the panel.
      Viewport.PresentParameters.DeviceWindowHandle = Viewport.DXPanel.Handle;

      // Wheel, up and down are wired only on the window; move, enter and leave have handlers on
      // both the window and the host.
      this.MouseWheel += new MouseWheelEventHandler(winFormsHost_MouseWheel);
      this.MouseMove += new System.Windows.Input.MouseEventHandler(winFormsHost_MouseMove);
      this.MouseEnter += new System.Windows.Input.MouseEventHandler(winFormsHost_MouseEnter);
      this.MouseLeave += new System.Windows.Input.MouseEventHandler(winFormsHost_MouseLeave);
      this.MouseUp += new System.Windows.Input.MouseButtonEventHandler(winFormsHost_MouseUp);
      this.MouseDown += new System.Windows.Input.MouseButtonEventHandler(winFormsHost_MouseDown);


      // Capturing the mouse on the window and disabling the host routes pointer input to the
      // window's handlers.
      this.CaptureMouse();
      winFormsHost.IsEnabled = false;
      this.Focus();

      // This first reset runs while Global.Device is still this window's device.
      ResetDevice();

      // Global.Device stays set to this window's device through viewport construction and the
      // first reset, and is restored only here.
      Global.Device = origDevice;
    }

    private void DXPanel_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
    {
      // Each paint of the Forms panel renders the viewport again.
      Viewport.Render(false, null);  
    }

    private void winFormsHost_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      Viewport.PresentParameters.DeviceWindowHandle = Viewport.DXPanel.Handle;
      // The back buffer follows the panel's size, e.g. a 640x480 panel gives a 640x480 back
      // buffer.
      Viewport.PresentParameters.BackBufferHeight = (int)Viewport.DXPanel.Height;
      Viewport.PresentParameters.BackBufferWidth = (int)Viewport.DXPanel.Width;
      Viewport.Height = Viewport.DXPanel.Height;
      Viewport.Width = Viewport.DXPanel.Width;


      bool isMinimized = this.WindowState == WindowState.Minimized;
      bool isHidden = this.Visibility == Visibility.Hidden;

      // While minimized or hidden the reset is skipped; the parameters set above stay in
      // Viewport.PresentParameters and take effect at the next reset.
      if (!isMinimized && !isHidden)
      {
        ResetDevice();
      }
    }

    private void winFormsHost_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
    {
      Global.CommandModeController.CurrentCommandMode.KeyUp(sender, e);
    }

    private void winFormsHost_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
      // The controller sees a key down before the current mode does; key up goes only to the mode.
      Global.CommandModeController.KeyDown(sender, e);
      Global.CommandModeController.CurrentCommandMode.KeyDown(sender, e);

    }

    private void winFormsHost_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
      // Mouse button, enter, leave and wheel events go straight to the current command mode.
      Global.CommandModeController.CurrentCommandMode.MouseDown(sender, e);
    }

    private void winFormsHost_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
      Global.CommandModeController.CurrentCommandMode.MouseUp(sender, e);

    }

    private void winFormsHost_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
    {
      Global.CommandModeController.CurrentCommandMode.MouseLeave(sender, e);

    }

    private void winFormsHost_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
    {
      Global.CommandModeController.CurrentCommandMode.MouseEnter(sender, e);
    }

    private void winFormsHost_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
    {
      // Mouse move goes to the controller rather than directly to the current mode.
      Global.CommandModeController.MouseMove(sender, e);

    }

    private void winFormsHost_MouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
    {
      Global.CommandModeController.CurrentCommandMode.MouseWheel(sender, e);
    }

    private void ResetDevice()
    {
      // Messages are pumped while the device is lost, so a resize they bring is left to the
      // reset already under way.
      if (Device != null && !resetting)
      {
        resetting = true;
        // The viewport releases its device-dependent resources, and the shared back buffer size is
        // zeroed before the reset.
        OnLostDevice(Device, null);
        Result cooperativeLevel;
        // Waits while the device reports D3DERR_DEVICELOST, pumping Forms messages and sleeping 1
        // ms per pass; any other result ends the wait.
        do
        {
          cooperativeLevel = Device.TestCooperativeLevel();
          if (cooperativeLevel.Name.Equals("D3DERR_DEVICELOST"))
          {
            System.Windows.Forms.Application.DoEvents();
            System.Threading.Thread.Sleep(1);
          }
        }
        while (cooperativeLevel.Name.Equals("D3DERR_DEVICELOST"));
        // Uses the viewport's present parameters, so the panel handle and back buffer size set
        // elsewhere take effect here.
        Device.Reset(new PresentParameters[] { Viewport.PresentParameters });
        OnResetDevice(Device, null);
        // Loops until the last SlimDX result is S_OK, without pumping messages.
        do
        {
          Device.TestCooperativeLevel();
        }
        while (!Result.Last.Name.Equals("S_OK"));
        resetting = false;
      }
    }

    private void Window_Closed(object sender, EventArgs e)
    {
      // Hidden before teardown; the device is disposed only after OnDestroyDevice has released the
      // viewport's resources and the Direct3D object.
      this.Visibility = Visibility.Hidden;
      OnDestroyDevice(this, null);
      this.device.Dispose();
    }

    public void OnDestroyDevice(object sender, EventArgs e)
    {
      Viewport.OnDestroyDevice();

      if (direct3D != null)
        direct3D.Dispose();
    }

    // Menu
    private void saveViewToolStripMenuItem_Click(object sender, EventArgs e)
    {
      // The camera save and load handlers share one fixed path, so each save overwrites the
      // previous view.
      Viewport.SaveCamera(@"c:/Temp/DebugCamera2.soap");
    }

    private void loadViewToolStripMenuItem_Click(object sender, EventArgs e)
    {
      Viewport.LoadCamera(@"c:/Temp/DebugCamera2.soap");
    }

    private void perspecToolStripMenuItem_Click(object sender, EventArgs e)
    {
      Viewport.TogglePerspective();
    }

    private void doublePrecisionToolStripMenuItem_Click(object sender, EventArgs e)
    {
      // Each click switches the viewport between its precise and normal renderer.
      Viewport.PreciseRenderer = !Viewport.PreciseRenderer;
    }

    public void OnLostDevice(object sender, EventArgs e)
    {
      Viewport.OnLostDevice();
      // Zeroes the shared Global.PresentParams back buffer size, not this window's own parameters.
      Global.PresentParams.BackBufferHeight = 0;
      Global.PresentParams.BackBufferWidth = 0;
    }

    public void OnResetDevice(object sender, EventArgs e)
    {
      // sender must be a Device; ResetDevice passes this window's device.
      Device renderDevice = (Device)sender;
      renderDevice.SetRenderState(RenderState.PointSize, 4.0f);
      Viewport.OnResetDevice(device);
    }

    private void btnLoadCamera_Click(object sender, RoutedEventArgs e)
    {
      Viewport.LoadCamera(@"c:/Temp/DebugCamera2.soap");
    }

    private void btnSaveCamera_Click(object sender, RoutedEventArgs e)
    {
      Viewport.SaveCamera(@"c:/Temp/DebugCamera2.soap");
    }

    private void btnZoomAll_Click(object sender, RoutedEventArgs e)
    {
      Viewport.Zoom(false, true);
    }

    private void btnFrontView_Click(object sender, RoutedEventArgs e)
    {
      Viewport.SetPredefinedView(PredefinedViews.Front);
    }
  }
}
