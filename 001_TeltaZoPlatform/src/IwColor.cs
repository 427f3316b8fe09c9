using System;
using SystemMedia = System.Windows.Media;
using SystemDrawing = System.Drawing;
using TeltaZo.IwGeometry;
using TeltaZo.Power;

namespace TeltaZo.Platform
{
	/// <summary>
	/// IwColor - Standard color structure in Platform.  Based on 
	/// the IwColor byte values, but can convert to and from other 
	/// System.Windows.Media.Color and System.Drawing.Color to make conversions 
	/// easy.  Can also output the ScRGB color values with the ScR, ScG, and ScB
	/// color values.
	/// </summary>
    public struct IwColor : IComparable
    {
        #region Properties
		/// <summary>
		/// The Red BitValue - ranges from 0-255
		/// </summary>
        public byte R 
        {
            get 
            { 
                return this.m_r; 
            }
            set
            {
                this.m_r = value;
            }
        }

		/// <summary>
		/// The Red ScRGB value ranges from 0.0 - 1.0
		/// </summary>
        public Double ScR
        {
            get
            {
                // This maps the byte range 0-255 onto 0.0-1.0. For example, 255 gives 1.0 and 51
                // gives 0.2.
                return (double)m_r / 255.0;
            }
            set
            {
                // The scaled value is truncated toward zero, so a value read from ScR and written
                // back may land one step lower.
                m_r = (byte)(value * 255);
            }
        }
        #region Private Variables
        private byte m_r;
        #endregion

		/// <summary>
		/// The Green BitValue ranges from 0-255
		/// </summary>
        public byte G
        {
            get
            {
                return this.m_g;
            }
            set
            {
                this.m_g = value;
            }
        }
        public double ScG
        {
            get
            {
                // This uses the same 0-255 to 0.0-1.0 mapping as ScR.
                return ((double)m_g / (double)255);
            }
            set
            {
                // This truncates in the same way as the ScR setter.
                m_g = (byte)(value * 255);
            }
        }
        #region Private Variables
        private byte m_g;
        #endregion

		/// <summary>
		/// The Blue Bit value ranges from 0-255
		/// </summary>
        public byte B
        {
            get
            {
                return this.m_b;
            }
            set
            {
                this.m_b = value;
            }
        }
        public double ScB
        {
            get
            {
                // This uses the same 0-255 to 0.0-1.0 mapping as ScR.
                return ((double)m_b / (double)255);
            }
            set
            {
                // This truncates in the same way as the ScR setter.
                m_b = (byte)(value * 255);
            }
        }
        #region Private Variables
        private byte m_b;
        #endregion

		/// <summary>
		/// The Alpha bit value ranges from 0-255.
		/// </summary>
        public byte A
        {
            get
            {
                return this.m_a;
            }
            set
            {
                this.m_a = value;
            }
        }
        public double ScA
        {
            get
            {
                // Alpha uses the same 0-255 to 0.0-1.0 mapping, where 255 is fully opaque.
                return ((double)m_a / (double)255);
            }
            set
            {
                // This truncates in the same way as the ScR setter.
                m_a = (byte)(value * 255);
            }
        }
        #region Private Variables
        private byte m_a;
        #endregion

        #endregion
		#region Methods

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="a">Alpha Value</param>
		/// <param name="r">Red Bit Value</param>
		/// <param name="g">Green Bit Value</param>
		/// <param name="b">Blue Bit Value</param>
        public IwColor(byte a, byte r, byte g, byte b)
        {
            // Every field of a struct must be assigned before the property setters can be called
            // on this.
            m_r = 0;
            m_g = 0;
            m_b = 0;
            m_a = 0;
            this.R = r;
            this.G = g;
            this.B = b;
            this.A = a;
        }

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="color">System.Windows.Media Color</param>
        public IwColor(SystemMedia.Color color)
        {
            // Every field of a struct must be assigned before the property setters can be called
            // on this.
            m_r = 0;
            m_g = 0;
            m_b = 0;
            m_a = 0;
            this.R = color.R;
            this.G = color.G;
            this.A = color.A;
            this.B = color.B;
        }
		/// <summary>
		/// Implicit cast converter for System.Media.Windows.Color to 
		/// the IwColor structure
		/// </summary>
		/// <param name="c"></param>
		/// <returns></returns>
        public static implicit operator IwColor(SystemMedia.Color c)
        {
            // This lets a WPF Color be passed wherever an IwColor is expected, as the setting
            // defaults do with Colors values.
            return new IwColor(c);
        }
		/// <summary>
		/// FromArgb that takes the Alpha, Red, Green, and Blue system.drawing byte values
		/// </summary>
		/// <param name="a"></param>
		/// <param name="r"></param>
		/// <param name="g"></param>
		/// <param name="b"></param>
		/// <returns></returns>
        static public IwColor FromArgb(byte a, byte r, byte g, byte b)
        {
            return new IwColor(a, r, g, b);
        }

		/// <summary>
		/// Create a color based on ScR (Standard color space of RGB)
		/// values Alpha, Red, Green, and Blue
		/// </summary>
		/// <param name="a"></param>
		/// <param name="r"></param>
		/// <param name="g"></param>
		/// <param name="b"></param>
		/// <returns></returns>
        static public IwColor FromScRgb(float a, float r, float g, float b)
        {
            // Each channel is scaled by 255 and truncated toward zero, not rounded. For example,
            // 0.5 gives 127.5, which is stored as 127.
            byte msa = (byte)(a * 255);
            byte msr = (byte)(r * 255);
            byte msb = (byte)(b * 255);
            byte msg = (byte)(g * 255);
            // The bytes are computed in a, r, b, g order, but they are passed to the constructor
            // in its own a, r, g, b order.
            return new IwColor(msa, msr, msg, msb);
        }
		/// <summary>
		/// ToVector3d - translates the ScR, ScG, and ShB values to a 
		/// vector3d object.
		/// </summary>
		/// <returns></returns>
        public IwVector3d ToVector3d()
        {
            // The vector carries the 0.0-1.0 channel values, and alpha is dropped.
            return new IwVector3d(ScR, ScG, ScB);
        }

		/// <summary>
		/// ToSystemDrawing - Converts the IwColor internal R,G,B,A
		/// values to a System.Drawing.Color object.
		/// </summary>
		/// <returns></returns>
        public SystemDrawing.Color ToSystemDrawing()
        {
            // System.Drawing takes the channels in alpha-first order.
            return System.Drawing.Color.FromArgb(A, R, G, B);
        }

		/// <summary>
		/// ToSystemMedia - Converts the internal R,G,B,A bit values to a 
		/// System.Windows.Media.Color object.
		/// </summary>
		/// <returns></returns>
        public SystemMedia.Color ToSystemMedia()
        {
            // The bytes are copied directly, so no scaling or rounding happens on this path.
            return new System.Windows.Media.Color()
            {
                R = this.m_r,
                G = this.m_g,
                B = this.m_b,
                A = this.m_a
            };
        }
		/// <summary>
		/// ToString - for ease of typing
		/// </summary>
		/// <returns></returns>
        public override string ToString()
        {
            // The text is formatted by the WPF Color, so it comes out the same way a WPF colour
            // would print.
            SystemMedia.Color c = new SystemMedia.Color();
            c.A = this.A;
            c.R = this.R;
            c.G = this.G;
            c.B = this.B;
            return c.ToString();
        }
		public int CompareTo(object otherColor)
		{
			// Every pair of colours compares as equal, so sorting by this order leaves the
			// sequence unchanged.
			return 0;
		}
		#endregion
    }
}
