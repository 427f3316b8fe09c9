// Stand-in for SlimDX.Direct3D9 (outside Direct3D wrapper): the enums and flags the platform names.
// Every value is distinct within its enum; VertexFormat's bits also give the vertex size (see Direct3D9Resources.cs).
using System;

namespace SlimDX.Direct3D9
{
    [Flags]
    public enum VertexFormat
    {
        Position = 0x002,
        Normal = 0x010,
        Diffuse = 0x040,
        // Bits 8..11 hold the number of texture-coordinate sets (two floats each).
        Texture1 = 0x100,
        Texture3 = 0x300,
    }

    [Flags]
    public enum LockFlags { None = 0, ReadOnly = 0x10 }

    /// <summary>
    /// SlimDX gives Dynamic the value 0x880 and Managed 0x220, each combining a vertex-buffer bit
    /// with an index-buffer bit; here they are the single bits 0x2 and 0x4, which SlimDX uses for
    /// other mesh flags, so raw values differ from the library's, and only Use32Bit matches it.
    /// </summary>
    [Flags]
    public enum MeshFlags { Use32Bit = 0x1, Dynamic = 0x2, Managed = 0x4 }

    [Flags]
    public enum Usage { None = 0, WriteOnly = 0x8, Dynamic = 0x200, DepthStencil = 0x2, QueryPostPixelShaderBlending = 0x80000 }

    [Flags]
    public enum ClearFlags { Target = 0x1, ZBuffer = 0x2 }

    [Flags]
    public enum CreateFlags
    {
        FpuPreserve = 0x2,
        Multithreaded = 0x4,
        PureDevice = 0x10,
        SoftwareVertexProcessing = 0x20,
        HardwareVertexProcessing = 0x40,
        MixedVertexProcessing = 0x80,
    }

    [Flags]
    public enum DeviceCaps { PureDevice = 0x100000, HardwareTransformAndLight = 0x10000 }

    [Flags]
    public enum PresentFlags { LockableBackBuffer = 0x1, DiscardDepthStencil = 0x2 }

    [Flags]
    public enum FX { None = 0 }

    [Flags]
    public enum ShaderFlags { None = 0 }

    public enum RenderState
    {
        ZEnable = 7,
        FillMode = 8,
        ShadeMode = 9,
        AlphaBlendEnable = 27,
        CullMode = 22,
        PointSize = 154,
        ColorVertex = 141,
        EmissiveMaterialSource = 148,
        DepthBias = 195,
    }

    public enum TransformState { View = 2, Projection = 3, World = 256 }

    public enum PrimitiveType { PointList = 1, LineStrip = 3, TriangleList = 4, TriangleFan = 6 }

    public enum Pool { Default = 0, Managed = 1, SystemMemory = 2 }
    public enum Cull { None = 1, Clockwise = 2, Counterclockwise = 3 }
    public enum FillMode { Wireframe = 2, Solid = 3 }
    public enum ShadeMode { Flat = 1, Gouraud = 2 }
    public enum ZBufferType { DontUseZBuffer = 0, UseZBuffer = 1, DontUse = 2 }

    public enum DeclarationType { Float1 = 0, Float2 = 1, Float3 = 2, Unused = 17 }
    public enum DeclarationMethod { Default = 0 }
    public enum DeclarationUsage { Position = 0, TextureCoordinate = 5 }
    public enum StreamSource { IndexedData = 0x40000000, InstanceData = unchecked((int)0x80000000) }

    public enum Filter { None = 1, Default = -1 }
    public enum ParameterClass { Scalar = 0, Vector = 1, MatrixRows = 2, Object = 4 }
    public enum ParameterType { Void = 0, Bool = 1, Int = 2, Float = 3, Texture = 5 }
    public enum StateBlockType { All = 1, PixelState = 2, VertexState = 3 }
    public enum ImageFileFormat { Jpg = 1, Png = 3 }
    public enum Present { None = 0 }

    public enum Format
    {
        Unknown = 0,
        R8G8B8 = 20,
        X8R8G8B8 = 22,
        D16 = 80,
        D15S1 = 73,
        D24X8 = 77,
        D24S8 = 75,
        D24X4S4 = 79,
        D32 = 71,
    }

    public enum MultisampleType
    {
        None = 0, NonMaskable = 1, TwoSamples = 2, ThreeSamples = 3, FourSamples = 4, FiveSamples = 5,
        SixSamples = 6, SevenSamples = 7, EightSamples = 8, NineSamples = 9, TenSamples = 10, ElevenSamples = 11,
        TwelveSamples = 12, ThirteenSamples = 13, FourteenSamples = 14, FifteenSamples = 15, SixteenSamples = 16,
    }

    public enum DeviceType { Hardware = 1, Reference = 2 }
    public enum ResourceType { Surface = 1, Texture = 3 }
    public enum SwapEffect { Discard = 1, Flip = 2, Copy = 3 }
    public enum PresentInterval { Default = 0, Immediate = unchecked((int)0x80000000) }

    public enum FontWeight { Bold = 700 }
    public enum CharacterSet { Default = 1 }
    public enum Precision { Default = 0 }
    public enum FontQuality { Default = 0 }
    public enum PitchAndFamily { DontCare = 0 }

    /// <summary>Face-material slots: the platform sizes a face material instance's colour flags with FRONT.</summary>
    public static class Faces
    {
        public const int FRONT = 8;
    }
}
