// Stand-in for SlimDX / SlimDX.Direct3D9 (outside Direct3D wrapper): Direct3D, the device and its settings.
// There is no Direct3D here: creating a Direct3D object or a device throws Direct3D9Exception, which the
// platform catches and then runs with no device (Global.Device null). Draw and state calls do nothing.
using System;
using System.Collections.Generic;

namespace SlimDX
{
    /// <summary>Library-wide switches.</summary>
    public static class Configuration
    {
        public static bool EnableObjectTracking { get; set; }
    }

    /// <summary>A call's outcome; Last is the outcome of the most recent call.</summary>
    public struct Result
    {
        private readonly string m_name;

        public Result(string name) { m_name = name; }

        public string Name { get { return m_name ?? "S_OK"; } }

        public static Result Last { get; internal set; }
    }
}

namespace SlimDX.Direct3D9
{
    public class Direct3D9Exception : Exception
    {
        public Direct3D9Exception(string message) : base(message) { }
    }

    public class Direct3D : IDisposable
    {
        internal const string NoDirect3D = "Direct3D 9 is not available on this machine.";

        public Direct3D() { throw new Direct3D9Exception(NoDirect3D); }

        public AdapterCollection Adapters { get { return new AdapterCollection(); } }

        public bool CheckDeviceFormat(int adapter, DeviceType deviceType, Format adapterFormat, Usage usage, ResourceType resourceType, Format checkFormat)
        {
            return false;
        }

        public bool CheckDeviceMultisampleType(int adapter, DeviceType deviceType, Format surfaceFormat, bool windowed, MultisampleType multisampleType, out int qualityLevels, out Result result)
        {
            qualityLevels = 0;
            result = new Result("D3DERR_NOTAVAILABLE");
            return false;
        }

        public Capabilities GetDeviceCaps(int adapter, DeviceType deviceType)
        {
            throw new Direct3D9Exception(NoDirect3D);
        }

        public void Dispose() { }
    }

    public class Direct3DEx : Direct3D
    {
    }

    /// <summary>The display adapters: none here.</summary>
    public class AdapterCollection : List<AdapterInformation>
    {
        public AdapterInformation DefaultAdapter { get { return Count > 0 ? this[0] : null; } }
    }

    public class AdapterInformation
    {
        public int Adapter { get; set; }
        public DisplayMode CurrentDisplayMode { get; set; }
    }

    public struct DisplayMode
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public int RefreshRate { get; set; }
        public Format Format { get; set; }
    }

    public class Capabilities
    {
        public int AdapterOrdinal { get; set; }
        public DeviceType DeviceType { get; set; }
        public DeviceCaps DeviceCaps { get; set; }
        public Version PixelShaderVersion { get; set; }
        public Version VertexShaderVersion { get; set; }
    }

    public struct CreationParameters
    {
        public int AdapterOrdinal { get; set; }
        public DeviceType DeviceType { get; set; }
        public IntPtr Window { get; set; }
        public CreateFlags BehaviorFlags { get; set; }
    }

    public class PresentParameters
    {
        public int BackBufferWidth { get; set; }
        public int BackBufferHeight { get; set; }
        public Format BackBufferFormat { get; set; }
        public int BackBufferCount { get; set; }
        public MultisampleType Multisample { get; set; }
        public int MultisampleQuality { get; set; }
        public SwapEffect SwapEffect { get; set; }
        public IntPtr DeviceWindowHandle { get; set; }
        public bool Windowed { get; set; }
        public bool EnableAutoDepthStencil { get; set; }
        public Format AutoDepthStencilFormat { get; set; }
        public PresentFlags PresentFlags { get; set; }
        public PresentInterval PresentationInterval { get; set; }
        public int FullScreenRefreshRateInHertz { get; set; }

        public PresentParameters Clone() { return (PresentParameters)MemberwiseClone(); }
    }

    /// <summary>A Direct3D 9 device. None can be created here: the constructor throws Direct3D9Exception.</summary>
    public class Device : IDisposable
    {
        private readonly Dictionary<TransformState, Matrix> m_transforms = new Dictionary<TransformState, Matrix>();

        public Device(Direct3D direct3D, int adapter, DeviceType deviceType, IntPtr controlHandle, CreateFlags createFlags, params PresentParameters[] presentParameters)
        {
            throw new Direct3D9Exception("No Direct3D 9 device can be created on this machine.");
        }

        public CreationParameters CreationParameters { get; private set; }
        public Material Material { get; set; }
        public IndexBuffer Indices { get; set; }
        public VertexFormat VertexFormat { get; set; }
        public VertexDeclaration VertexDeclaration { get; set; }
        public Viewport Viewport { get; set; }
        public void SetRenderState(RenderState state, bool value) { }
        public void SetRenderState(RenderState state, float value) { }
        public void SetRenderState<T>(RenderState state, T value) where T : struct { }

        public void SetTransform(TransformState state, Matrix value) { m_transforms[state] = value; }

        public Matrix GetTransform(TransformState state)
        {
            Matrix m;
            return m_transforms.TryGetValue(state, out m) ? m : Matrix.Identity;
        }

        public void SetStreamSource(int stream, VertexBuffer streamData, int offsetInBytes, int stride) { }
        public void SetStreamSourceFrequency(int stream, int frequency, StreamSource source) { }
        public void ResetStreamSourceFrequency(int stream) { }
        public void SetTexture(int sampler, BaseTexture texture) { }
        public void SetRenderTarget(int targetIndex, Surface target) { }
        public void Clear(ClearFlags clearFlags, Color4 color, float zdepth, int stencil) { }
        public void BeginScene() { }
        public void EndScene() { }
        public void DrawPrimitives(PrimitiveType primitiveType, int startIndex, int primitiveCount) { }
        public void DrawIndexedPrimitives(PrimitiveType primitiveType, int baseVertexIndex, int minimumVertexIndex, int numVertices, int startIndex, int primCount) { }

        public Surface GetBackBuffer(int swapChain, int backBuffer) { return new Surface(); }
        public SwapChain GetSwapChain(int swapChainIndex) { return new SwapChain(this, new PresentParameters()); }

        public Result TestCooperativeLevel()
        {
            Result.Last = new Result("S_OK");
            return Result.Last;
        }

        public void Reset(params PresentParameters[] presentParameters) { }

        public void Dispose() { }
    }

    public class DeviceEx : Device
    {
        public DeviceEx(Direct3DEx direct3D, int adapter, DeviceType deviceType, IntPtr controlHandle, CreateFlags createFlags, params PresentParameters[] presentParameters)
            : base(direct3D, adapter, deviceType, controlHandle, createFlags, presentParameters)
        {
        }
    }

    public struct Viewport
    {
        public int Width { get; set; }
        public int Height { get; set; }

        public Viewport(int x, int y, int width, int height, float minZ, float maxZ) : this()
        {
            Width = width;
            Height = height;
        }
    }

    public struct Material
    {
        public Color4 Diffuse { get; set; }
        public Color4 Ambient { get; set; }
        public Color4 Specular { get; set; }
        public Color4 Emissive { get; set; }
        public float Power { get; set; }
    }

    public class SwapChain : IDisposable
    {
        public SwapChain(Device device, PresentParameters presentParameters)
        {
            PresentParameters = presentParameters;
        }

        public PresentParameters PresentParameters { get; private set; }

        public DisplayMode DisplayMode
        {
            get { return new DisplayMode { Width = PresentParameters.BackBufferWidth, Height = PresentParameters.BackBufferHeight, Format = PresentParameters.BackBufferFormat }; }
        }

        public bool Disposed { get; private set; }

        public Surface GetBackBuffer(int backBuffer) { return new Surface(); }
        public void Present(Present flags) { }
        public void Dispose() { Disposed = true; }
    }

    public class StateBlock : IDisposable
    {
        public StateBlock(Device device, StateBlockType type) { }
        public void Apply() { }
        public void Capture() { }
        public void Dispose() { }
    }

    public class RenderToSurface : IDisposable
    {
        public RenderToSurface(Device device, int width, int height, Format format) { }
        public void BeginScene(Surface renderSurface, Viewport viewport) { }
        public void EndScene(Filter mipFilter) { }
        public void Dispose() { }
    }
}
