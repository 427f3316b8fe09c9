#region Using Directives

using System;
using System.Windows;
using System.Windows.Media;
using System.Threading;
using System.Windows.Input;
using System.Windows.Forms;
using System.Drawing;

using TeltaZo.Power;
using TeltaZo.Power.DXControl;
using TeltaZo.IwGeometry;
using TeltaZo.SubdivisionLibrary;

using SlimDX;
using SlimDX.Direct3D9;

#endregion

namespace TeltaZo.Platform
{
    /// <summary>
    /// This is the master Viewport class.  It knows how to render itself, as well as draw all of
    /// its children.
    /// </summary>
    [Serializable]
    public class DebugViewport : Viewport
    {
        #region Restricted Member Data

        /// <summary>
        /// Do NOT serialize
        /// </summary>
        [NonSerialized]
        private PresentParameters m_presentParameters;

        /// <summary>
        /// Do NOT serialize
        /// </summary>
        [NonSerialized]
        private DXPanel m_dXPanel;

        #endregion

        #region Accessors

        /// <summary>
        /// 
        /// </summary>
        public PresentParameters PresentParameters
        {
            get { return m_presentParameters; }
            set { m_presentParameters = value; }
        }

        /// <summary>
        /// 
        /// </summary>
        public DXPanel DXPanel
        {
            get { return m_dXPanel; }
            set { m_dXPanel = value; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// 
        /// </summary>
        /// <param name="container"></param>
        /// <param name="location"></param>
        /// <param name="size"></param>
        public DebugViewport(ViewportLayout container, System.Windows.Point location, System.Windows.Size size)
            : base(container, location, size)
        {

        }

        #endregion

        #region Restricted Member Functions

        /// <summary>
        /// 
        /// </summary>
        public override void InitializeComponent()
        {
            Camera = new Camera(this);

            // create the windows directX panel
            DXPanel = new DXPanel();
            DXPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            DXPanel.Name = "dxPanel";
            DXPanel.Location = new System.Drawing.Point((int)PanelLocation.X, (int)PanelLocation.Y);
            DXPanel.Size = new System.Drawing.Size((int)PanelSize.Width, (int)PanelSize.Height);
            DXPanel.TabIndex = 1;

            TextureEnabled = false;
        }
        /// <summary>
        /// Carries over only whether a button was down. With no button it returns null, so callers
        /// must handle null. Otherwise it returns a WPF event on the primary mouse device with
        /// timestamp 0. The button and position of the Forms event are not copied.
        /// </summary>
        private System.Windows.Input.MouseEventArgs ToWinInputMouseArgs(System.Windows.Forms.MouseEventArgs formsInput)
        {
            MouseButtons button = formsInput.Button;

            if (button == MouseButtons.None)
            {
                return null;
            }

            System.Windows.Input.MouseEventArgs results = new System.Windows.Input.MouseEventArgs(
                System.Windows.Input.Mouse.PrimaryDevice, 0);

            return results;
        }


        /// <summary>
        /// 
        /// </summary>
        public override void ReleaseResources()
        {
            // The base resources are released first, then the back-buffer reference and the swap
            // chain this viewport owns.
            base.ReleaseResources();

            if (SwapChain != null && !SwapChain.Disposed)
            {
                // GetBackBuffer hands out a surface reference of its own. It is released here,
                // before the swap chain it belongs to.
                Surface surface = SwapChain.GetBackBuffer(0);
                
                surface.Dispose();


                SwapChain.Dispose();
                // Render treats null or disposed as a signal to rebuild the swap chain, so the
                // next frame recreates it.
                SwapChain = null;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="bSaveBackBufferToFile"></param>
        /// <param name="fileName"></param>
        public override void Render(bool bSaveBackBufferToFile, string fileName = null)
        {
            // first check versions of member variable DirectX struct
            if (Device == null)
            {
                // get new device value
                Device = Global.Device;
            }

            // There is nothing to draw into without a device or a native window for the panel.
            // DXPanel must already exist, which InitializeComponent ensures.
            if (Device == null || DXPanel.Handle == IntPtr.Zero)
            {
                return;
            }

            // Every return inside this block still passes through finally, so the lock on Device
            // is always released.
            bool sceneOpen = false;
            try
            {
                // lock the device so that we are not disposed when also rendering
                Monitor.Enter(Device);

                // get our current device handle and start rendering
                if (Global.OpenContext == null)
                    return;

                // grab the viewport layout from the graphic object container
                {
                    // the parent of this viewport should be a viewportLayout

                    if (Global.ActiveViewport.Parent is ViewportLayout == false &&
                        Parent is ViewportLayout)
                    {
                        // Skips drawing when this viewport sits in a layout but the active
                        // viewport does not.
                        return;
                    }

                    // if the swap chain is mysteriously null, we must remake it...
                    if (SwapChain == null || SwapChain.Disposed)
                    {
                        // PresentParameters is not serialized. A deserialized viewport must have
                        // it assigned again before this line can rebuild the swap chain.
                        SwapChain = new SwapChain(Device, PresentParameters);
                    }

                    // A new back-buffer reference is taken every frame. It is released after
                    // Present.
                    Surface result = SwapChain.GetBackBuffer(0);


                    // Draws into this viewport's own swap chain rather than the device's default
                    // back buffer. This lets several viewports share one device.
                    Device.SetRenderTarget(0, result);

                    // set up the device with some default render states
                    Device.Clear( ClearFlags.Target | ClearFlags.ZBuffer,
                                  new Color4(System.Drawing.Color.SkyBlue), 1.0f, 0 );
                    // Paired with EndScene below. All draw calls of the frame must sit between the
                    // two.
                    Device.BeginScene(); 
                    sceneOpen = true;

                    {
                        // still render frame at output of sketch rendering
                        Device.SetRenderState<SlimDX.Direct3D9.FillMode>(RenderState.FillMode, SlimDX.Direct3D9.FillMode.Solid);

                            // Culling is off so faces draw whichever way they face the camera.
                            Device.SetRenderState<Cull>(RenderState.CullMode, SlimDX.Direct3D9.Cull.None);
                            Device.SetRenderState<ShadeMode>(RenderState.ShadeMode, SlimDX.Direct3D9.ShadeMode.Gouraud);
                            // Point size 4 is the frame default. The gizmo pass raises it to 6 and
                            // sets it back to 4 afterwards.
                            Device.SetRenderState(RenderState.PointSize, 4.0f);
                        Device.SetRenderState(RenderState.AlphaBlendEnable, true);
                        {
                            // setup the view and projection matrix
                            SetupMatrices();

                            // The default effect is created only once per viewport. Later frames
                            // reuse it.
                            if (ScreenSpaceEffect == null && Device != null)
                            {
                                // create a default screen space effect
                                ViewDependentFx newFx = new ViewDependentFx(Device, null);
                                ScreenSpaceEffect = newFx;
                                // The colour is set on the same object already stored in
                                // ScreenSpaceEffect, so the assignment order does not matter.
                                newFx.m_surfaceColor = (IwColor)System.Windows.Media.Colors.Red;
                            }

                            // Unbinds stage 0 so a texture left from an earlier draw does not
                            // apply to the geometry below.
                            Device.SetTexture(0, null);

                            // draw all things in the graphic object container
                            if (Global.OpenContext.ConstructionPlaneContainer == null)
                            {
                                // Created lazily the first time any viewport renders with an open
                                // context.
                                Global.OpenContext.ConstructionPlaneContainer =
                                    new ConstructionPlaneContainer(Global.OpenContext);
                            }

                            // transform the world space matrix to world identity
                            Device.SetTransform(SlimDX.Direct3D9.TransformState.World, SlimDX.Matrix.Identity);

                            // 1) draw overview sketch for renderDistributor overview sketch
                            DrawOverlay();

                            // 2) Clear previously drawn lines and points
                            ClearTemporaryGeometry();

                            // 3) Draw border
                            DrawBorder();

                            {
                                // The material is set after the overlay and border, so those draw
                                // with whatever material the device already held. It applies to
                                // the mesh pass and everything after it.
                                var customMat = new SlimDX.Direct3D9.Material();
                                customMat.Diffuse = System.Drawing.Color.Red;
                                customMat.Specular = System.Drawing.Color.White;
                                customMat.Power = 30.0F;
                                customMat.Ambient = System.Drawing.Color.Gray;
                                Device.Material = customMat;
                            }

                            // 4) draw the mesh (if there is only one it get drawn here
                            if (this.Parent is ViewportLayout 
                                && Global.OpenContext.GraphicObjContainer.Children != null)
                            {
                                // First pass: only depth-tested children are drawn. The rest wait
                                // for the pass below.
                                foreach (GraphicObject child in Global.OpenContext.GraphicObjContainer.Children)
                                {
                                    if (child.ZBufferEnabled)
                                    {
                                        if (IsWireframe == false)
                                            child.Render(this, DrawingMode.Shaded);
                                        else
                                            child.Render(this, DrawingMode.Wireframe);
                                    }
                                }
                            }

                            // turn off the zbuffer for entire app right here
                            if (this.Parent is ViewportLayout)
                            {
                                // Second pass over the same children: those with the z-buffer off
                                // are drawn after the depth-tested geometry, so they land on top
                                // of it.
                                if (Global.OpenContext.GraphicObjContainer.Children != null)
                                {
                                    foreach (GraphicObject child in Global.OpenContext.GraphicObjContainer.Children)
                                    {
                                        if (child.ZBufferEnabled == false)
                                        {
                                            if (IsWireframe == false)
                                                child.Render(this, DrawingMode.Shaded);
                                            else
                                                child.Render(this, DrawingMode.Wireframe);
                                        }

                                    }
                                }

                                // draw the gizmos with larger points
                                Device.SetRenderState(RenderState.PointSize, 6f);

                                // draw gizmo objects
                                Global.OpenContext.GizmoObjContainer.Render(this, DrawingMode.Shaded);

                                // Restores the frame default so later point draws are not
                                // enlarged.
                                Device.SetRenderState(RenderState.PointSize, 4f);

                            }
                        }

                        // ==Draw the command mode gizmo when initialzied==
                        if (this.Parent != null)
                        {
                            // in case of VPGA we support temporary commands as well
                            // as gizmos for deleting parts of a saved command chain

                            // render the go back and delete last command button
                            Global.CommandModeController.Render(this, DrawingMode.Shaded);
                        }
                    }

                    // Must come before Present, and after every draw call of this frame.
                    Device.EndScene();
                    sceneOpen = false;

                   

                    // Presents only this viewport's swap chain. Other viewports sharing the device
                    // are unaffected.
                    SwapChain.Present(Present.None);                

                    // Dispose surface
                    result.Dispose();
                }
            }
            catch (IwException iwex)
            {
                // Only IwException is caught here. Any other exception propagates after finally
                // has released the lock.
                IwDebug.WriteLine(iwex.ToString());

                // Close a scene left open by the failed draw so the next frame can begin one.
                if (sceneOpen)
                    Device.EndScene();
            }
            finally
            {
                // unlock the device
                Monitor.Exit(Device);
            }

        }
        #endregion
    }
}
