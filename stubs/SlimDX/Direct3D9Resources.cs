// Stand-in for SlimDX.Direct3D9 (outside Direct3D wrapper): buffers, meshes, textures, fonts and the resource cache.
// Buffers keep the bytes written to them (Lock gives a DataStream over them) and Mesh.Intersects picks on them;
// textures, surfaces and fonts hold nothing, since nothing is drawn here.
using System;
using System.Collections.Generic;

namespace SlimDX.Direct3D9
{
    public struct VertexElement
    {
        public short Stream;
        public short Offset;
        public DeclarationType Type;
        public DeclarationUsage Usage;

        public VertexElement(short stream, short offset, DeclarationType declarationType, DeclarationMethod declarationMethod, DeclarationUsage declarationUsage, byte usageIndex)
        {
            Stream = stream;
            Offset = offset;
            Type = declarationType;
            Usage = declarationUsage;
        }

        /// <summary>Closes a declaration.</summary>
        public static VertexElement VertexDeclarationEnd
        {
            get { return new VertexElement(0xFF, 0, DeclarationType.Unused, DeclarationMethod.Default, DeclarationUsage.Position, 0); }
        }

        internal int Size
        {
            get { return Type == DeclarationType.Float1 ? 4 : Type == DeclarationType.Float2 ? 8 : Type == DeclarationType.Float3 ? 12 : 0; }
        }
    }

    public class VertexDeclaration : IDisposable
    {
        public VertexDeclaration(Device device, VertexElement[] elements) { }
        public void Dispose() { }
    }

    /// <summary>Vertex sizes and position offsets from a flexible vertex format or a declaration.</summary>
    internal static class VertexLayout
    {
        public static int Stride(VertexFormat format)
        {
            int size = 0;
            if ((format & VertexFormat.Position) != 0) size += 12;
            if ((format & VertexFormat.Normal) != 0) size += 12;
            if ((format & VertexFormat.Diffuse) != 0) size += 4;
            return size + (((int)format >> 8) & 0xF) * 8;
        }

        public static int Stride(VertexElement[] elements)
        {
            int size = 0;
            foreach (VertexElement e in elements)
                if (e.Stream == 0) size = Math.Max(size, e.Offset + e.Size);
            return size;
        }

        public static int PositionOffset(VertexElement[] elements)
        {
            foreach (VertexElement e in elements)
                if (e.Stream == 0 && e.Usage == DeclarationUsage.Position && e.Type == DeclarationType.Float3) return e.Offset;
            return 0;
        }
    }

    /// <summary>A buffer of bytes that Lock exposes as a DataStream.</summary>
    public abstract class Resource : IDisposable
    {
        internal byte[] Data;

        internal Resource(Device device, int sizeInBytes)
        {
            Device = device;
            Data = new byte[Math.Max(0, sizeInBytes)];
        }

        public Device Device { get; private set; }

        /// <summary>A size of 0 locks from offset to the end.</summary>
        public DataStream Lock(int offset, int size, LockFlags flags)
        {
            if (size == 0) size = Data.Length - offset;
            return new DataStream(Data, offset, size, (flags & LockFlags.ReadOnly) == 0);
        }

        public void Unlock() { }

        public void Dispose() { }
    }

    public class VertexBuffer : Resource
    {
        public VertexBuffer(Device device, int sizeInBytes, Usage usage, VertexFormat format, Pool pool)
            : base(device, sizeInBytes)
        {
        }
    }

    public class IndexBuffer : Resource
    {
        public IndexBuffer(Device device, int sizeInBytes, Usage usage, Pool pool, bool sixteenBit)
            : base(device, sizeInBytes)
        {
        }
    }

    public struct IntersectInformation
    {
        public int FaceIndex;
        public float Distance;
    }

    /// <summary>A triangle mesh: vertex, index (16- or 32-bit) and per-face attribute buffers.</summary>
    public class Mesh : IDisposable
    {
        private readonly byte[] m_vertices;
        private readonly byte[] m_indices;
        private readonly byte[] m_attributes;
        private readonly int m_stride;
        private readonly int m_positionOffset;
        private readonly bool m_use32Bit;

        public Mesh(Device device, int numberOfFaces, int numberOfVertices, MeshFlags options, VertexFormat fvf)
            : this(numberOfFaces, numberOfVertices, options, VertexLayout.Stride(fvf), 0)
        {
        }

        public Mesh(Device device, int numberOfFaces, int numberOfVertices, MeshFlags options, VertexElement[] vertexDeclaration)
            : this(numberOfFaces, numberOfVertices, options, VertexLayout.Stride(vertexDeclaration), VertexLayout.PositionOffset(vertexDeclaration))
        {
        }

        private Mesh(int faces, int vertices, MeshFlags options, int stride, int positionOffset)
        {
            FaceCount = faces;
            VertexCount = vertices;
            m_stride = stride;
            m_positionOffset = positionOffset;
            m_use32Bit = (options & MeshFlags.Use32Bit) != 0;
            m_vertices = new byte[vertices * stride];
            m_indices = new byte[faces * 3 * (m_use32Bit ? 4 : 2)];
            m_attributes = new byte[faces * 4];
        }

        public int FaceCount { get; private set; }
        public int VertexCount { get; private set; }
        public bool Disposed { get; private set; }

        /// <summary>No shape is built here: the result is an empty mesh that draws nothing.</summary>
        public static Mesh CreateCylinder(Device device, float radius1, float radius2, float length, int slices, int stacks)
        {
            return new Mesh(device, 0, 0, MeshFlags.Managed, VertexFormat.Position | VertexFormat.Normal);
        }

        /// <summary>No shape is built here: the result is an empty mesh that draws nothing.</summary>
        public static Mesh CreateSphere(Device device, float radius, int slices, int stacks)
        {
            return new Mesh(device, 0, 0, MeshFlags.Managed, VertexFormat.Position | VertexFormat.Normal);
        }

        public DataStream LockVertexBuffer(LockFlags flags) { return Open(m_vertices, flags); }
        public DataStream LockIndexBuffer(LockFlags flags) { return Open(m_indices, flags); }
        public DataStream LockAttributeBuffer(LockFlags flags) { return Open(m_attributes, flags); }
        public void UnlockVertexBuffer() { }
        public void UnlockIndexBuffer() { }
        public void UnlockAttributeBuffer() { }

        private static DataStream Open(byte[] data, LockFlags flags)
        {
            return new DataStream(data, 0, data.Length, (flags & LockFlags.ReadOnly) == 0);
        }

        public void DrawSubset(int attributeId) { }

        public void Dispose() { Disposed = true; }

        /// <summary>
        /// Tests the ray against every triangle (both sides). Distances are in units of the ray's direction.
        /// On a hit, distance and faceIndex give the nearest one and allHits lists them all.
        /// </summary>
        public bool Intersects(Ray ray, out float distance, out int faceIndex, out IntersectInformation[] allHits)
        {
            List<IntersectInformation> hits = new List<IntersectInformation>();
            for (int f = 0; f < FaceCount; f++)
            {
                Vector3 p0 = VertexPosition(Index(f * 3));
                Vector3 p1 = VertexPosition(Index(f * 3 + 1));
                Vector3 p2 = VertexPosition(Index(f * 3 + 2));
                Vector3 e1 = p1 - p0, e2 = p2 - p0;
                Vector3 p = Vector3.Cross(ray.Direction, e2);
                float det = Vector3.Dot(e1, p);
                if (Math.Abs(det) < 1e-12f) continue;
                Vector3 s = ray.Position - p0;
                float u = Vector3.Dot(s, p) / det;
                if (u < 0 || u > 1) continue;
                Vector3 q = Vector3.Cross(s, e1);
                float v = Vector3.Dot(ray.Direction, q) / det;
                if (v < 0 || u + v > 1) continue;
                float t = Vector3.Dot(e2, q) / det;
                if (t < 0) continue;
                hits.Add(new IntersectInformation { FaceIndex = f, Distance = t });
            }
            distance = 0;
            faceIndex = 0;
            allHits = hits.ToArray();
            if (hits.Count == 0) return false;
            IntersectInformation nearest = hits[0];
            foreach (IntersectInformation h in hits)
                if (h.Distance < nearest.Distance) nearest = h;
            distance = nearest.Distance;
            faceIndex = nearest.FaceIndex;
            return true;
        }

        private int Index(int i)
        {
            return m_use32Bit ? BitConverter.ToInt32(m_indices, i * 4) : BitConverter.ToUInt16(m_indices, i * 2);
        }

        private Vector3 VertexPosition(int vertex)
        {
            int o = vertex * m_stride + m_positionOffset;
            return new Vector3(BitConverter.ToSingle(m_vertices, o), BitConverter.ToSingle(m_vertices, o + 4), BitConverter.ToSingle(m_vertices, o + 8));
        }
    }

    public class BaseTexture : IDisposable
    {
        public void Dispose() { }
    }

    public class Texture : BaseTexture
    {
        public static Texture FromFile(Device device, string fileName, int width, int height, int levelCount, Usage usage, Format format, Pool pool, Filter filter, Filter mipFilter, int colorKey)
        {
            return new Texture();
        }

        public static Texture FromMemory(Device device, byte[] memory, int width, int height, int levelCount, Usage usage, Format format, Pool pool, Filter filter, Filter mipFilter, int colorKey)
        {
            return new Texture();
        }
    }

    public class CubeTexture : BaseTexture
    {
    }

    public class Surface : IDisposable
    {
        public IntPtr ComPointer { get { return IntPtr.Zero; } }

        public static Surface CreateOffscreenPlain(Device device, int width, int height, Format format, Pool pool) { return new Surface(); }

        public static Surface CreateRenderTarget(Device device, int width, int height, Format format, MultisampleType multisampleType, int multisampleQuality, bool lockable)
        {
            return new Surface();
        }

        /// <summary>Nothing is ever rendered here, so there is no image to save.</summary>
        public static void ToFile(Surface surface, string fileName, ImageFileFormat format)
        {
            throw new Direct3D9Exception("No rendered image can be saved: Direct3D 9 is not available on this machine.");
        }

        public void Dispose() { }
    }

    public class Sprite : IDisposable
    {
        public Sprite(Device device) { }
        public void OnLostDevice() { }
        public void OnResetDevice() { }
        public void Dispose() { }
    }

    public class Font : IDisposable
    {
        public Font(Device device, System.Drawing.Font font) { }
        public bool Disposed { get; private set; }
        public int DrawString(Sprite sprite, string text, int x, int y, Color4 color) { return 0; }
        public void Dispose() { Disposed = true; }
    }

    /// <summary>The library's shared cache of fonts, effects and textures; it creates fresh objects.</summary>
    public class ResourceCache
    {
        private static readonly ResourceCache s_instance = new ResourceCache();

        public static ResourceCache GetGlobalInstance() { return s_instance; }
        public static void ClearResourceCache() { }

        public Font CreateFont(Device device, int height, int width, FontWeight weight, int mipLevels, bool italic, CharacterSet charSet, Precision outputPrecision, FontQuality quality, PitchAndFamily pitchFamily, string faceName)
        {
            return new Font(device, null);
        }

        public Effect CreateEffectFromFile(Device device, string fileName, object defines, object includeFile, ShaderFlags flags, object effectPool)
        {
            return new Effect();
        }

        public Texture CreateTextureFromFile(Device device, string fileName) { return new Texture(); }
        public CubeTexture CreateCubeTextureFromFile(Device device, string fileName) { return new CubeTexture(); }
        public void OnLostDevice() { }
        public void OnResetDevice(Device device) { }
        public void OnDestroyDevice() { }
    }
}
