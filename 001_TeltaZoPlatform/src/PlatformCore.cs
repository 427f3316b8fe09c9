/*
 * Defines Direct3D 9 vertex layouts for SlimDX: each struct pairs its fields with a byte stride
 * and either a fixed-function VertexFormat or a VertexElement declaration. Declarations on streams
 * 0, 1 and 2 let per-vertex, per-instance and per-attribute data come from separate buffers. Read
 * picks a struct type from a format and reads one value from a stream, and PositionColoredDouble
 * packs itself into bytes by hand. A quad-mesh command mode is registered only on the first call,
 * guarded by a static flag.
 */
using System;
using System.Text;
using TeltaZo.IwGeometry;
using System.Windows;
using SlimDX;
using SlimDX.Direct3D9;

namespace TeltaZo.Platform
{
	/// <summary>
	/// Helper class for describing various vertex types.
	/// </summary>
	public static class CustomVertex
	{
		/// <summary>
		/// Copies the first len bytes of from into to, starting at to[offset]; for example offset 4
		/// and len 4 fill to[4] through to[7]. Nothing is checked beforehand, so an
		/// IndexOutOfRangeException is thrown if offset+len exceeds to.Length or len exceeds
		/// from.Length, and bytes before that index are already written.
		/// </summary>
		public static void my_cpy_byte_array(int offset,byte[] to, byte[] from, int len)
		{
			for(int a=0; a<len; a++)
			{
				to[offset + a]=from[a];
			}
		}
		/// <summary>
		/// Reads one struct from the stream's current position, which advances by that struct's
		/// size. Formats are tested in this order and the first match wins. PositionColoredDouble
		/// has the same format as PositionColored, so it comes back as PositionColored.
		/// CylinderInstance has the same Texture3 format as SphereInstance, so Texture3 always
		/// yields SphereInstance. A format that matches none of these, including PositionVertex's
		/// Position-only format, returns null without reading.
		/// </summary>
		public static IDirectXVertex Read(DataStream stream, SlimDX.Direct3D9.VertexFormat vertexFormat)
		{
			if (vertexFormat == PositionColored.Format)
				return (IDirectXVertex)stream.Read<PositionColored>();
			else if (vertexFormat == PositionNormal.Format)
				return (IDirectXVertex)stream.Read<PositionNormal>();
			else if (vertexFormat == PositionNormalTextured.Format)
				return (IDirectXVertex)stream.Read<PositionNormalTextured>();
			else if (vertexFormat == SlimDX.Direct3D9.VertexFormat.Texture3)
				return (IDirectXVertex)stream.Read<SphereInstance>();
			else
				return null;
		}
		
		public static IwTArray<object> vertexTypes = new IwTArray<object>();
		
	/// <summary>
	/// Sixteen bytes per vertex: a float3 position followed by one 32-bit color.
	/// </summary>
	public struct PositionColored : IDirectXVertex
	{
	
		/// <summary>
		/// The position of this point.
		/// </summary>
		public Vector3 Position { get; set; }
		
		/// <summary>
		/// Packed ARGB value, the form that ToString hands to Color.FromArgb.
		/// </summary>
		public int Color { get; set; }
		
		public static VertexFormat Format
		{
			get
			{
				// The flag order matches the field order: position at bytes 0 to 11, diffuse color
				// at bytes 12 to 15.
				return VertexFormat.Position | VertexFormat.Diffuse;
			}
		}
		
		public static int StrideSize { get { return 16; } }
		
		public override int GetHashCode()
		{
			// Adds the member hashes, so equal vertices get equal hashes. Equals is not
			// overridden, so equality is the default field-by-field ValueType comparison.
			return Position.GetHashCode() + Color.GetHashCode();
		}
		
		public override string ToString()
		{
			// Uses the current culture, so decimal separators in the position text differ between
			// locales.
			return string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0} ({1})", Position.ToString(),System.Drawing.Color.FromArgb(Color).ToString());
		}
		
		/// <summary>
		/// Calling this() zeroes the struct first, which lets the auto-property setters run in the
		/// constructor.
		/// </summary>
		public PositionColored(Vector3 position, int color)
			: this()
		{
			Position = position;
			Color = color;
		}
	}
	
	/// <summary>
	/// Keeps the position in double precision and converts it to float only on output. It
	/// implements IRawDirectXVertex and writes its own bytes, because the double fields do not
	/// match the 16-byte layout the format describes.
	/// </summary>
	public struct PositionColoredDouble : IRawDirectXVertex
	{
		public IwVector3d PositionDouble { get; set; }
		/// <summary>
		/// Each read and write goes through float conversion, so setting Position drops any
		/// precision that PositionDouble had beyond float.
		/// </summary>
		public Vector3 Position { get { return PositionDouble.GetSlimDXVector3();} set{PositionDouble = value.GetIwVector3d();} }
		
		public int Color { get; set; }
		
		public static VertexFormat Format
		{
			get
			{
				return VertexFormat.Position | VertexFormat.Diffuse;
			}
		}
		
		public static int StrideSize { get { return 16; } }
		
		public VertexFormat GetFormat()
		{
			return Format;
		}
		
		public int GetStrideSize()
		{
			return StrideSize;
		}
		
		/// <summary>
		/// Builds the same 16 bytes that PositionColored occupies: X, Y and Z as floats at offsets
		/// 0, 4 and 8, then Color at offset 12. For example, Color 0x7F00FF00 ends up in bytes 12
		/// to 15. BitConverter uses the machine's byte order, so the result is little-endian only
		/// on little-endian hardware.
		/// </summary>
		public byte[] GetRawData()
		{
			// The offsets below are fixed numbers, so this check ties them to StrideSize. If the
			// stride changes, the offsets must change with it.
			IwAssert.IsTrue(StrideSize==16);
			byte[] result=new byte[StrideSize];
			SlimDX.Vector3 pos=PositionDouble.GetSlimDXVector3();
				byte[] posx=BitConverter.GetBytes(pos.X);
				CustomVertex.my_cpy_byte_array(0,result,posx,4);
				byte[] posy=BitConverter.GetBytes(pos.Y);
				CustomVertex.my_cpy_byte_array(4,result,posy,4);
				byte[] posz=BitConverter.GetBytes(pos.Z);
				CustomVertex.my_cpy_byte_array(8,result,posz,4);
			byte[] color=BitConverter.GetBytes(Color);
				CustomVertex.my_cpy_byte_array(12,result,color,4);
			return result;
		}
		
		public override int GetHashCode()
		{
			// Hashes the float form of the position, so two positions that differ only beyond
			// float precision hash alike.
			return Position.GetHashCode() + Color.GetHashCode();
		}
		
		public override string ToString()
		{
			return string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0} ({1})", Position.ToString(),System.Drawing.Color.FromArgb(Color).ToString());
		}
		
		public PositionColoredDouble(IwVector3d position, int color)
			: this()
		{
			PositionDouble = position;
			Color = color;
		}
	}
	
	/// <summary>
	/// Per-vertex sphere mesh data on stream 0: a float3 position and a float2 UV, 20 bytes. It is
	/// described by a declaration instead of a fixed-function format.
	/// </summary>
	public struct SphereVertex : IDirectXVertex
	{
	
		/// <summary>
		/// The position of this point.
		/// </summary>
		public Vector3 Position { get; set; }
		
		public Vector2 UV { get; set; }
		
		public static VertexElement[] VertexDeclaration
		{
			get
			{
				// Each element's offset equals the size of everything before it, 0 and then 12. A
				// new array is built on every get.
				return new VertexElement[]
				{
					new VertexElement(0,0,DeclarationType.Float3, DeclarationMethod.Default, DeclarationUsage.Position, 0),
					new VertexElement(0,12,DeclarationType.Float2, DeclarationMethod.Default, DeclarationUsage.TextureCoordinate, 0),
					VertexElement.VertexDeclarationEnd
				};
			}
		}
		
		public static int StrideSize { get { return 20; } }
		
		public override int GetHashCode()
		{
			return Position.GetHashCode() + UV.GetHashCode();
		}
		
		public override string ToString()
		{
			return string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0} (uv={1})", Position,UV);
		}
		
		public SphereVertex(Vector3 position, Vector2 uv)
			: this()
		{
			Position = position;
			UV = uv;
		}
	}
	
	/// <summary>
	/// Per-instance sphere center on stream 1. It reaches the shader as TEXCOORD0, not as a
	/// position, so it can be combined with stream-0 mesh vertices.
	/// </summary>
	public struct SphereInstance : IDirectXVertex
	{
	
		/// <summary>
		/// The position of this point.
		/// </summary>
		public Vector3 Position { get; set; }
		
		public static VertexElement[] VertexDeclaration
		{
			get
			{
				return new VertexElement[]
				{
					new VertexElement(1,0,DeclarationType.Float3, DeclarationMethod.Default, DeclarationUsage.TextureCoordinate, 0),
					VertexElement.VertexDeclarationEnd
				};
			}
		}
		
		public static int StrideSize { get { return 12; } }
		
		/// <summary>
		/// Read uses Texture3 only as a tag to select this type, because this layout has no
		/// fixed-function meaning.
		/// </summary>
		public static VertexFormat Format { get { return VertexFormat.Texture3; } }
		
		public override int GetHashCode()
		{
			return Position.GetHashCode();
		}
		
		public override string ToString()
		{
			return string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0}", Position);
		}
		
		public SphereInstance(Vector3 position)
			: this()
		{
			Position = position;
		}
	}
	/// <summary>
	/// Per-vertex cylinder data on stream 0 at offsets 0, 12, 24 and 28: float3 position, float3
	/// extension in TEXCOORD0, angle in TEXCOORD1 and radius scale in TEXCOORD2. That makes
	/// 12+12+4+4 = 32 bytes.
	/// </summary>
	public struct CylinderVertex : IDirectXVertex
	{
	
		/// <summary>
		/// The position of this point.
		/// </summary>
		public Vector3 Position { get; set; }
		public Vector3 ExtensionVector { get; set; }
		public float AngleRadians { get; set; }
		public float RadiusScale { get; set; }
		
		public static VertexElement[] VertexDeclaration
		{
			get
			{
				return new VertexElement[]
				{
					new VertexElement(0,0,DeclarationType.Float3, DeclarationMethod.Default, DeclarationUsage.Position, 0),
					new VertexElement(0,12,DeclarationType.Float3, DeclarationMethod.Default, DeclarationUsage.TextureCoordinate, 0),
					new VertexElement(0,24,DeclarationType.Float1, DeclarationMethod.Default, DeclarationUsage.TextureCoordinate, 1),
					new VertexElement(0,28,DeclarationType.Float1, DeclarationMethod.Default, DeclarationUsage.TextureCoordinate, 2),
					VertexElement.VertexDeclarationEnd
				};
			}
		}
		
		public static int StrideSize { get { return 32; } }
		
		public override int GetHashCode()
		{
			// RadiusScale is left out of the hash, so vertices that differ only in scale hash
			// alike.
			return Position.GetHashCode() + AngleRadians.GetHashCode() + ExtensionVector.GetHashCode();
		}
		
		public override string ToString()
		{
			return string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0} (angle={1}, extension={2})", Position.ToString(),AngleRadians.ToString(),ExtensionVector.ToString());
		}
		
		/// <summary>
		/// A scale left at its default of 1 keeps the radius unscaled.
		/// </summary>
		public CylinderVertex(Vector3 position, Vector3 extension, float angleRadians, float scale=1)
			: this()
		{
			Position = position;
			AngleRadians = angleRadians;
			ExtensionVector = extension;
			RadiusScale = scale;
		}

		public int GetStrideSize()
		{
			return StrideSize;
		}
	}
	/// <summary>
	/// A float3 position and a float3 normal, 12+12 = 24 bytes, matching the Position|Normal flags.
	/// </summary>
	public struct PositionNormal : IDirectXVertex
	{
	
		public Vector3 Position { get; set; }
		public Vector3 Normal { get; set; }
		
		public static VertexFormat Format { get { return VertexFormat.Position | VertexFormat.Normal; } }
		public static int StrideSize { get { return 24; } }
		
		public override int GetHashCode()
		{
			return Position.GetHashCode() + Normal.GetHashCode();
		}
		
		public override string ToString()
		{
			return string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0} ({1})", Position.ToString(),Normal.ToString());
		}
		
		public PositionNormal(Vector3 position, Vector3 normal)
			: this()
		{
			Position = position;
			Normal = normal;
		}

		public VertexFormat GetFormat()
		{
			return Format;
		}

		public int GetStrideSize()
		{
			return StrideSize;
		}
	}
	/// <summary>
	/// A float3 position, a float3 normal and a float2 texture coordinate, 12+12+8 = 32 bytes.
	/// </summary>
	public struct PositionNormalTextured : IDirectXVertex
	{
		public Vector3 Position { get; set; }
		public Vector3 Normal { get; set; }
		public Vector2 TextureCoordinates { get; set; }
		
		public static VertexFormat Format { get { return VertexFormat.Position | VertexFormat.Normal | VertexFormat.Texture1; } }
		public static int StrideSize { get { return 32; } }
		
		public override int GetHashCode()
		{
			return Position.GetHashCode() + Normal.GetHashCode() + TextureCoordinates.GetHashCode();
		}
		
		public override string ToString()
		{
			return string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0} ({1}, {2})", Position.ToString(),Normal.ToString(),TextureCoordinates.ToString());
		}
		
		public PositionNormalTextured(Vector3 position, Vector3 normal, Vector2 uv)
			: this()
		{
			Position = position;
			Normal = normal;
			TextureCoordinates = uv;
		}
	}
	/// <summary>
	/// Per-instance cylinder data on stream 1: two float3 end positions and a float radius scale
	/// for each end, passed as TEXCOORD0 to TEXCOORD3 at offsets 0, 12, 24 and 28, 32 bytes in
	/// total.
	/// </summary>
	public struct CylinderInstance : IDirectXVertex
	{
		public Vector3 Position { get; set; }
		public Vector3 Position2 { get; set; }
		public float RadiusScale1 { get; set; }
		public float RadiusScale2 { get; set; }
		
		public static VertexElement[] VertexDeclaration
		{
			get
			{
				return new VertexElement[]
				{
					new VertexElement(1,0,DeclarationType.Float3, DeclarationMethod.Default, DeclarationUsage.TextureCoordinate, 0),
					new VertexElement(1,12,DeclarationType.Float3, DeclarationMethod.Default, DeclarationUsage.TextureCoordinate, 1),
					new VertexElement(1,24,DeclarationType.Float1, DeclarationMethod.Default, DeclarationUsage.TextureCoordinate, 2),
					new VertexElement(1,28,DeclarationType.Float1, DeclarationMethod.Default, DeclarationUsage.TextureCoordinate, 3),
					VertexElement.VertexDeclarationEnd
				};
			}
		}
		
		/// <summary>
		/// Shares the Texture3 tag with SphereInstance, and Read checks SphereInstance, so Read
		/// never returns this type.
		/// </summary>
		public static VertexFormat Format { get { return VertexFormat.Texture3; } }
		public static int StrideSize { get { return 32; } }
		
		public override int GetHashCode()
		{
			return Position.GetHashCode() + Position2.GetHashCode() + RadiusScale1.GetHashCode() + RadiusScale2.GetHashCode();
		}
		
		public override string ToString()
		{
			return string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0} (scale={1}), {2} (scale={3})", Position.ToString(),RadiusScale1.ToString(), Position2.ToString(), RadiusScale2.ToString());
		}
		
		public CylinderInstance(Vector3 position1, Vector3 position2, float scale1=1, float scale2=1)
			: this()
		{
			Position = position1;
			Position2 = position2;
			RadiusScale1 = scale1;
			RadiusScale2 = scale2;
		}

		public int GetStrideSize()
		{
			return StrideSize;
		}
	}
	
	/// <summary>
	/// A float3 position only, 12 bytes.
	/// </summary>
	public struct PositionVertex : IDirectXVertex
	{
	
		/// <summary>
		/// The position of this point.
		/// </summary>
		public Vector3 Position { get; set; }
		
		public static VertexFormat Format { get { return VertexFormat.Position; } }
		public static int StrideSize { get { return 12; } }
		
		public override int GetHashCode()
		{
			return Position.GetHashCode();
		}
		
		public override string ToString()
		{
			return string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0}", Position.ToString());
		}
		
		public PositionVertex(Vector3 position)
			: this()
		{
			Position = position;
		}
	}
	
	/// <summary>
	/// One float per element on stream 2, read as TEXCOORD4, so it can sit beside streams 0 and 1.
	/// It does not implement IDirectXVertex.
	/// </summary>
	public struct AttributeVertex
	{
	
		public float Attribute { get; set; }
		
		public static VertexElement[] VertexDeclaration
		{
			get
			{
				return new VertexElement[]
				{
					new VertexElement(2,0,DeclarationType.Float1, DeclarationMethod.Default, DeclarationUsage.TextureCoordinate, 4),
					VertexElement.VertexDeclarationEnd
				};
			}
		}
		
		public static VertexFormat Format { get { return VertexFormat.Texture1; } }
		public static int StrideSize { get { return 4; } }
		/// <summary>
		/// Attribute of a hidden cylinder: no EdgeSubMaterialType has it, and it stays equal to itself
		/// when read back as an int.
		/// </summary>
		public static float FlagValue { get { return -1; } }
		
		public override int GetHashCode()
		{
			return Attribute.GetHashCode();
		}
		
		public override string ToString()
		{
			return string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0}", Attribute.ToString());
		}
		
		public AttributeVertex(float attribute)
			: this()
		{
			Attribute = attribute;
		}
	}
		
	}
	/// <summary>
	/// Empty abstract base that adds nothing to AbstractCommandMode and only groups the command
	/// modes derived from it.
	/// </summary>
	public abstract class AbstractBrepCommandMode : AbstractCommandMode
	{
		public AbstractBrepCommandMode()			
		{
		}
	}
	
	public class QuadMeshCommandModes
	{
		/// <summary>
		/// Shared by all callers in the process. Once it is set, later registrations are skipped.
		/// </summary>
		static bool registeredQuadMeshAlready = false;
		/// <summary>
		/// The flag is set before the registration call. If registration throws, later calls still
		/// skip it, and a call with a different distributor also does nothing.
		/// </summary>
		public static void RegisterQuadMeshCommandModes(VPGACommandModeDistributor cmd)
		{
			if (!registeredQuadMeshAlready)
			{
				registeredQuadMeshAlready = true;
				cmd.CommandModeMgr.RegisterPlatformCommandMode(new VPGAQuadMeshCmdMode());
			}
		}
		
		public class VPGAQuadMeshCmdMode : AbstractBrepCommandMode
		{
			public VPGAQuadMeshCmdMode() { }
			
			/// <summary>
			/// Escaping this mode pops the current mode off CmdModeManager's stack.
			/// </summary>
			public override void Excape()
			{
				CmdModeManager.PopCommandMode();
			}
		}
	}
}
