// Stand-in for SlimDX.Wpf (outside Direct3D wrapper): the WPF control that shows a device's back buffer
// through a D3DImage. With no device here it shows nothing and calls no render engine.
using System;
using System.Windows.Controls;
using System.Windows.Interop;
using SlimDX.Direct3D9;

namespace SlimDX.Wpf
{
    /// <summary>What the control calls as its device comes, goes, is lost or reset, and on every frame.</summary>
    public interface IRenderEngine
    {
        void OnDeviceCreated(object sender, EventArgs e);
        void OnDeviceDestroyed(object sender, EventArgs e);
        void OnDeviceLost(object sender, EventArgs e);
        void OnDeviceReset(object sender, EventArgs e);
        void OnMainLoop(object sender, EventArgs e);
    }

    public class SlimDXControl : ContentControl
    {
        public SlimDXControl()
        {
            d3dImage = new D3DImage();
            Content = new Image { Source = d3dImage };
        }

        public D3DImage d3dImage { get; private set; }
        public Device Device { get; set; }
        public PresentParameters PresentParameters { get; set; }
        public IRenderEngine RenderEngine { get; set; }

        /// <summary>Resets the device with the control's present parameters, telling the render engine.</summary>
        public void ResetDevice()
        {
            if (Device == null) return;
            if (RenderEngine != null) RenderEngine.OnDeviceLost(this, EventArgs.Empty);
            Device.Reset(PresentParameters);
            if (RenderEngine != null) RenderEngine.OnDeviceReset(this, EventArgs.Empty);
        }
    }
}

namespace SlimDX.Direct3D9.Initializers
{
    // 002 imports this namespace but uses no type from it; this holder only makes the namespace exist.
    internal static class NamespaceHolder
    {
    }
}
