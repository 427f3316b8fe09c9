using System;
using SlimDX.Wpf;

namespace TeltaZo.Platform
{
    /// <summary>
    /// Render engine of a viewport's SlimDX control (WPFUICallbackClass.MakeGraphicsWindow makes
    /// one per viewport). When the control asks for a frame, the viewport that owns the control
    /// renders itself. The control's device is the main window's shared Global.Device, so device
    /// creation, loss, reset and destruction go to the main window's device calls, which handle
    /// every viewport and the shared resources.
    /// </summary>
    public class MyRenderEngine : IRenderEngine
    {
        /// <summary>
        /// The resources of a new device are made as after a reset.
        /// </summary>
        public void OnDeviceCreated(object sender, EventArgs e)
        {
            GlobalUI.RibbonWindowArtToPart.OnResetDevice(sender, e);
        }

        public void OnDeviceDestroyed(object sender, EventArgs e)
        {
            GlobalUI.RibbonWindowArtToPart.OnDestroyDevice(sender, e);
        }

        public void OnDeviceLost(object sender, EventArgs e)
        {
            GlobalUI.RibbonWindowArtToPart.OnLostDevice(sender, e);
        }

        public void OnDeviceReset(object sender, EventArgs e)
        {
            GlobalUI.RibbonWindowArtToPart.OnResetDevice(sender, e);
        }

        /// <summary>
        /// sender is the control that wants a frame.
        /// </summary>
        public void OnMainLoop(object sender, EventArgs e)
        {
            if (Global.OpenContext == null)
                return;
            foreach (ViewportLayout layout in Global.OpenContext.ViewportContainer.Children)
            {
                foreach (Viewport viewport in layout.Children)
                {
                    if (viewport.m_SlimDXControl == sender)
                        viewport.Render();
                }
            }
        }
    }
}
