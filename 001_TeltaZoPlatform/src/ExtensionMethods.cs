/*
 * Conversion helpers that move colors, vectors and 4x4 matrices between WPF and System.Drawing
 * colors, SlimDX types and the IwGeometry types, plus routines that map points between screen
 * pixels and model space. Most conversions copy element by element, narrowing double to float
 * where SlimDX is the target. Project and the two Unproject overloads build on
 * IwMatrix.MultiplyVector, passing a four-element homogeneous vector through a chain of matrices.
 */
using System.Windows.Media;

using TeltaZo.IwGeometry;

namespace TeltaZo.Platform
{
	/// <summary>
	///		Static class which implements extension methods to simplify
	///		the upgrade proocess and allow the new methods to conform to
	///		the existing naming/paramter conventions.
	/// </summary>
	public static class ExtensionMethods
	{

		/// <summary>
		///		Converts a System.Windows.Media.Color into a SlimDX.Vector4.
		/// </summary>
		/// <param name="c">The Color to be converted.</param>
		/// <returns>A SlimDX.Vector4 holding the normalized color components.</returns>
		public static SlimDX.Vector4 WmToVector4 ( this System.Windows.Media.Color c )
		{
			// Each 0..255 channel is divided by 255 to give 0..1; for example R 255 gives 1.0 and
			// R 51 gives 0.2.
			return ( new SlimDX.Vector4 ( c.R / 255.0f , c.G / 255.0f , c.B / 255.0f , c.A / 255.0f ) );
		}

		public static System.Windows.Media.Color ToWPFColor ( this System.Drawing.Color c )
		{
			// FromArgb takes alpha first, so the channels are passed in A, R, G, B order.
			return ( System.Windows.Media.Color.FromArgb ( c.A , c.R , c.G , c.B ) );
		}

		public static SlimDX.Vector4 ToVector4 ( this IwColor c )
		{
			// Same 0..1 scaling as WmToVector4, applied to the IwColor channels.
			return ( new SlimDX.Vector4 ( c.R / 255.0f , c.G / 255.0f , c.B / 255.0f , c.A / 255.0f ) );
		}

		/// <summary>
		/// This overload is not declared with this, so it is called as
		/// ExtensionMethods.ToWPFColor(c) rather than as an extension.
		/// </summary>
		public static System.Windows.Media.Color ToWPFColor ( IwColor c )
		{
			return ( System.Windows.Media.Color.FromArgb ( c.A , c.R , c.G , c.B ) );
		}

		/// <summary>
		/// The first three rows are the placement's X, Y and Z axes and the fourth is its origin,
		/// the row-vector layout where translation sits in M41..M43; the point (1,0,0) thus maps to
		/// origin plus the X axis.
		/// </summary>
		public static SlimDX.Matrix GetSlimDXMatrix ( this IwAxis2Placement placement )
		{
			SlimDX.Matrix m = new SlimDX.Matrix ( );

			IwVector3d x = placement.GetXAxis ( );
			IwVector3d y = placement.GetYAxis ( );
			IwVector3d z = placement.GetZAxis ( );
			IwVector3d orgin = placement.GetOrigin ( );

			m.M11 = ( float ) x.x;
			m.M12 = ( float ) x.y;
			m.M13 = ( float ) x.z;
			m.M14 = 0.0f;

			m.M21 = ( float ) y.x;
			m.M22 = ( float ) y.y;
			m.M23 = ( float ) y.z;
			m.M24 = 0.0f;

			m.M31 = ( float ) z.x;
			m.M32 = ( float ) z.y;
			m.M33 = ( float ) z.z;
			m.M34 = 0.0f;

			// The origin fills the translation row, and M44 of 1 keeps w at 1 for transformed
			// points.
			m.M41 = ( float ) orgin.x;
			m.M42 = ( float ) orgin.y;
			m.M43 = ( float ) orgin.z;
			m.M44 = 1.0f;

			return ( m );
		}

		/// <summary>
		/// Copies 16 elements row by row, narrowing each to float: indices 0-3 become M11-M14 and
		/// 12-15 become M41-M44. An array shorter than 16 throws IndexOutOfRangeException, and
		/// extra elements are ignored.
		/// </summary>
		public static SlimDX.Matrix GetSlimDXMatrixFromArray ( this double [ ] matrix )
		{
			SlimDX.Matrix m = new SlimDX.Matrix ( )
							{
								M11 = ( float ) matrix [ 0 ] ,
								M12 = ( float ) matrix [ 1 ] ,
								M13 = ( float ) matrix [ 2 ] ,
								M14 = ( float ) matrix [ 3 ] ,

								M21 = ( float ) matrix [ 4 ] ,
								M22 = ( float ) matrix [ 5 ] ,
								M23 = ( float ) matrix [ 6 ] ,
								M24 = ( float ) matrix [ 7 ] ,

								M31 = ( float ) matrix [ 8 ] ,
								M32 = ( float ) matrix [ 9 ] ,
								M33 = ( float ) matrix [ 10 ] ,
								M34 = ( float ) matrix [ 11 ] ,

								M41 = ( float ) matrix [ 12 ] ,
								M42 = ( float ) matrix [ 13 ] ,
								M43 = ( float ) matrix [ 14 ] ,
								M44 = ( float ) matrix [ 15 ]
							};
			return ( m );
		}

		/// <summary>
		/// Same row-by-row layout as the double overload, with no narrowing.
		/// </summary>
		public static SlimDX.Matrix GetSlimDXMatrixFromArray ( this float [ ] matrix )
		{
			SlimDX.Matrix m = new SlimDX.Matrix ( )
							{
								M11 = matrix [ 0 ] ,
								M12 = matrix [ 1 ] ,
								M13 = matrix [ 2 ] ,
								M14 = matrix [ 3 ] ,

								M21 = matrix [ 4 ] ,
								M22 = matrix [ 5 ] ,
								M23 = matrix [ 6 ] ,
								M24 = matrix [ 7 ] ,

								M31 = matrix [ 8 ] ,
								M32 = matrix [ 9 ] ,
								M33 = matrix [ 10 ] ,
								M34 = matrix [ 11 ] ,

								M41 = matrix [ 12 ] ,
								M42 = matrix [ 13 ] ,
								M43 = matrix [ 14 ] ,
								M44 = matrix [ 15 ]
							};
			return ( m );
		}

		/// <summary>
		/// Entry [r, c] goes to M(r+1)(c+1), keeping row and column order; only the top-left 4x4
		/// entries are read.
		/// </summary>
		public static SlimDX.Matrix GetSlimDXMatrix ( this IwMatrix matrix )
		{
			SlimDX.Matrix m = new SlimDX.Matrix ( )
							{
								M11 = ( float ) matrix [ 0 , 0 ] ,
								M12 = ( float ) matrix [ 0 , 1 ] ,
								M13 = ( float ) matrix [ 0 , 2 ] ,
								M14 = ( float ) matrix [ 0 , 3 ] ,

								M21 = ( float ) matrix [ 1 , 0 ] ,
								M22 = ( float ) matrix [ 1 , 1 ] ,
								M23 = ( float ) matrix [ 1 , 2 ] ,
								M24 = ( float ) matrix [ 1 , 3 ] ,

								M31 = ( float ) matrix [ 2 , 0 ] ,
								M32 = ( float ) matrix [ 2 , 1 ] ,
								M33 = ( float ) matrix [ 2 , 2 ] ,
								M34 = ( float ) matrix [ 2 , 3 ] ,

								M41 = ( float ) matrix [ 3 , 0 ] ,
								M42 = ( float ) matrix [ 3 , 1 ] ,
								M43 = ( float ) matrix [ 3 , 2 ] ,
								M44 = ( float ) matrix [ 3 , 3 ]
							};
			return ( m );
		}

		/// <summary>
		/// Reverse of the IwMatrix-to-SlimDX conversion: M(r+1)(c+1) is written to [r, c] of a new
		/// 4x4 IwMatrix.
		/// </summary>
		public static IwMatrix GetIwMatrix ( this SlimDX.Matrix matrix )
		{
			IwMatrix m = new IwMatrix ( 4 , 4 );

			m [ 0 , 0 ] = matrix.M11;
			m [ 0 , 1 ] = matrix.M12;
			m [ 0 , 2 ] = matrix.M13;
			m [ 0 , 3 ] = matrix.M14;

			m [ 1 , 0 ] = matrix.M21;
			m [ 1 , 1 ] = matrix.M22;
			m [ 1 , 2 ] = matrix.M23;
			m [ 1 , 3 ] = matrix.M24;

			m [ 2 , 0 ] = matrix.M31;
			m [ 2 , 1 ] = matrix.M32;
			m [ 2 , 2 ] = matrix.M33;
			m [ 2 , 3 ] = matrix.M34;

			m [ 3 , 0 ] = matrix.M41;
			m [ 3 , 1 ] = matrix.M42;
			m [ 3 , 2 ] = matrix.M43;
			m [ 3 , 3 ] = matrix.M44;

			return ( m );
		}

		/// <summary>
		/// Unlike the float overload, this fills the IwMatrix column by column: elements 0-3 become
		/// column 0, so matrix[1] lands at [1,0] and matrix[4] at [0,1]. The same 16 numbers given
		/// to both overloads therefore produce transposed results.
		/// </summary>
		public static IwMatrix GetIwMatrixFromArray ( this double [ ] matrix )
		{
			IwMatrix m = new IwMatrix ( 4 , 4 );

			m [ 0 , 0 ] = matrix [ 0 ];
			m [ 1 , 0 ] = matrix [ 1 ];
			m [ 2 , 0 ] = matrix [ 2 ];
			m [ 3 , 0 ] = matrix [ 3 ];
			m [ 0 , 1 ] = matrix [ 4 ];
			m [ 1 , 1 ] = matrix [ 5 ];
			m [ 2 , 1 ] = matrix [ 6 ];
			m [ 3 , 1 ] = matrix [ 7 ];
			m [ 0 , 2 ] = matrix [ 8 ];
			m [ 1 , 2 ] = matrix [ 9 ];
			m [ 2 , 2 ] = matrix [ 10 ];
			m [ 3 , 2 ] = matrix [ 11 ];
			m [ 0 , 3 ] = matrix [ 12 ];
			m [ 1 , 3 ] = matrix [ 13 ];
			m [ 2 , 3 ] = matrix [ 14 ];
			m [ 3 , 3 ] = matrix [ 15 ];

			return ( m );
		}

		/// <summary>
		/// Fills row by row, the same layout used by GetSlimDXMatrixFromArray and ToArray.
		/// </summary>
		public static IwMatrix GetIwMatrixFromArray ( this float [ ] matrix )
		{
			IwMatrix m = new IwMatrix ( 4 , 4 );

			m [ 0 , 0 ] = matrix [ 0 ];
			m [ 0 , 1 ] = matrix [ 1 ];
			m [ 0 , 2 ] = matrix [ 2 ];
			m [ 0 , 3 ] = matrix [ 3 ];

			m [ 1 , 0 ] = matrix [ 4 ];
			m [ 1 , 1 ] = matrix [ 5 ];
			m [ 1 , 2 ] = matrix [ 6 ];
			m [ 1 , 3 ] = matrix [ 7 ];

			m [ 2 , 0 ] = matrix [ 8 ];
			m [ 2 , 1 ] = matrix [ 9 ];
			m [ 2 , 2 ] = matrix [ 10 ];
			m [ 2 , 3 ] = matrix [ 11 ];

			m [ 3 , 0 ] = matrix [ 12 ];
			m [ 3 , 1 ] = matrix [ 13 ];
			m [ 3 , 2 ] = matrix [ 14 ];
			m [ 3 , 3 ] = matrix [ 15 ];

			return ( m );
		}

		/// <summary>
		/// Flattens the 4x4 entries row by row into 16 floats, so GetIwMatrixFromArray(float[]) on
		/// the result rebuilds the same layout.
		/// </summary>
		public static float [ ] ToArray ( this IwMatrix matrix )
		{
			float [ ] m = new float [ ]
						  {
							  ( float ) matrix [ 0 , 0 ] ,
							  ( float ) matrix [ 0 , 1 ] ,
							  ( float ) matrix [ 0 , 2 ] ,
							  ( float ) matrix [ 0 , 3 ] ,

							  ( float ) matrix [ 1 , 0 ] ,
							  ( float ) matrix [ 1 , 1 ] ,
							  ( float ) matrix [ 1 , 2 ] ,
							  ( float ) matrix [ 1 , 3 ] ,

							  ( float ) matrix [ 2 , 0 ] ,
							  ( float ) matrix [ 2 , 1 ] ,
							  ( float ) matrix [ 2 , 2 ] ,
							  ( float ) matrix [ 2 , 3 ] ,

							  ( float ) matrix [ 3 , 0 ] ,
							  ( float ) matrix [ 3 , 1 ] ,
							  ( float ) matrix [ 3 , 2 ] ,
							  ( float ) matrix [ 3 , 3 ]
						  };

			return ( m );
		}

		public static SlimDX.Vector4 GetSlimDXVector4 ( this IwVector4d dxVec )
		{
			// Each component is narrowed from double to float; values beyond float range become
			// infinity.
			return ( new SlimDX.Vector4 ( ( float ) dxVec.x , ( float ) dxVec.y , ( float ) dxVec.z , ( float ) dxVec.w ) );
		}

		public static SlimDX.Vector3 GetSlimDXVector3 ( this IwVector3d dxVec )
		{
			return ( new SlimDX.Vector3 ( ( float ) dxVec.x , ( float ) dxVec.y , ( float ) dxVec.z ) );
		}

		public static SlimDX.Vector2 GetSlimDXVector2 ( this IwVector2d dxVec )
		{
			return ( new SlimDX.Vector2 ( ( float ) dxVec.x , ( float ) dxVec.y ) );
		}

		public static SlimDX.Vector3 GetSlimDXVector3 ( this IwVector3f dxVec )
		{
			// Float-to-float copy, so unlike the double overloads no precision is lost.
			return ( new SlimDX.Vector3 ( dxVec.x , dxVec.y , dxVec.z ) );
		}

		public static SlimDX.Vector2 GetSlimDXVector2 ( this IwVector2f dxVec )
		{
			return ( new SlimDX.Vector2 ( dxVec.x , dxVec.y ) );
		}

		public static IwVector3d GetIwVector3d ( this SlimDX.Vector3 dxVec )
		{
			return ( new IwVector3d ( dxVec.X , dxVec.Y , dxVec.Z ) );
		}

		public static IwVector2d GetIwVector2d ( this SlimDX.Vector2 dxVec )
		{
			return ( new IwVector2d ( dxVec.X , dxVec.Y ) );
		}

		public static IwTArray<IwVector3d> GetIwVector3dArray ( this IwTArray<SlimDX.Vector3> array )
		{
			// The result is created with the source's data size and Size, then each of the Size
			// entries is converted by index.
			IwTArray<IwVector3d> tarr = new IwTArray<IwVector3d> ( array.GetDataSize ( ) , array.Size );

			for ( int ix = 0 ; ix < array.Size ; ++ix )
				tarr [ ix ] = array [ ix ].GetIwVector3d ( );

			return ( tarr );
		}

		public static IwTArray<SlimDX.Vector3> GetSlimDXVector3Array ( this IwTArray<IwVector3d> array )
		{
			IwTArray<SlimDX.Vector3> sarr = new IwTArray<SlimDX.Vector3> ( array.GetDataSize ( ) , array.Size );

			for ( int ix = 0 ; ix < array.Size ; ++ix )
				sarr [ ix ] = array [ ix ].GetSlimDXVector3 ( );

			return ( sarr );
		}

		public static IwTArray<IwVector3f> GetIwVector3fArray ( this IwTArray<IwVector3d> array )
		{
			IwTArray<IwVector3f> tarr = new IwTArray<IwVector3f> ( array.GetDataSize ( ) , array.Size );

			// Each element goes through an explicit IwVector3d-to-IwVector3f conversion.
			for ( int ix = 0 ; ix < array.Size ; ++ix )
				tarr [ ix ] = ( IwVector3f ) array [ ix ];

			return ( tarr );
		}

		/// <summary>
		/// Sends a pixel position back through the inverse projection, view and world matrices in
		/// that order, the reverse of Project. Height comes before width here, the opposite of the
		/// second overload.
		/// </summary>
		public static IwVector3d Unproject ( this IwVector3d p , double height , double width , IwMatrix worldInverse , IwMatrix viewInverse , IwMatrix projInverse )
		{
			// Maps pixel x from 0..width to -1..1 and flips y so the top row is +1: with width
			// 800, x 400 gives 0; with height 600, y 0 gives 1 and y 600 gives -1.
			p.x = 2.0 * p.x / width - 1.0;
			p.y = 1.0 - 2.0 * p.y / height;

			// p.z passes through unchanged and w is set to 1, forming a homogeneous point.
			IwTArray<double> vin = new IwTArray<double> ( 4 );
			vin.Add ( p.x );
			vin.Add ( p.y );
			vin.Add ( p.z );
			vin.Add ( 1.0 );

			IwTArray<double> vout = new IwTArray<double> ( 4 );

			projInverse.MultiplyVector ( vin , vout );
			// vout is copied back into vin so the next multiply takes the previous result as its
			// input.
			vin.Copy ( vout );

			viewInverse.MultiplyVector ( vin , vout );
			vin.Copy ( vout );

			// Only the first three components of this final vector are returned.
			worldInverse.MultiplyVector ( vin , vout );

			return ( new IwVector3d ( vout [ 0 ] , vout [ 1 ] , vout [ 2 ] ) );
		}

		/// <summary>
		/// Builds projection times model-view once, inverts it, and pushes one normalized screen
		/// point through the inverse.
		/// </summary>
		public static IwVector3d Unproject ( this IwVector3d p , IwMatrix modelViewMatrix , IwMatrix projectionMatrix , double width , double height )
		{
			// Calculation for inverting a matrix, compute projection x modelview and store in A
			IwMatrix A = new IwMatrix ( 4 , 4 );
			projectionMatrix.Multiply ( modelViewMatrix , A );

			// Now compute the inverse of matrix A
			A.Invert ( );

			IwTArray<double> inMatrix = new IwTArray<double> ( 4 , 4 );
			IwTArray<double> outMatrix = new IwTArray<double> ( 4 , 4 );

			inMatrix [ 0 ] = 2 * p.x / width - 1.0;
			inMatrix [ 1 ] = 1.0 - 2 * p.y / height;
			// Depth is mapped from 0..1 to -1..1: z 0 gives -1, z 0.5 gives 0 and z 1 gives 1.
			inMatrix [ 2 ] = 2 * p.z - 1.0;
			inMatrix [ 3 ] = 1.0;

			A.MultiplyVector ( inMatrix , outMatrix );
			// w is replaced by its reciprocal so the return divides x, y and z by w; for w 2 and x
			// 4 the result x is 2. A w of 0 gives infinity here.
			outMatrix [ 3 ] = 1.0 / outMatrix [ 3 ];

			// End calculation for inverting a matrix

			return ( new IwVector3d ( outMatrix [ 0 ] * outMatrix [ 3 ] , outMatrix [ 1 ] * outMatrix [ 3 ] , outMatrix [ 2 ] * outMatrix [ 3 ] ) );
		}

		/// <summary>
		/// Forward counterpart of the first Unproject: the point passes through world, view, then
		/// projection before x and y are mapped to pixels.
		/// </summary>
		public static IwVector3d Project ( this IwVector3d p , double height , double width , IwMatrix world , IwMatrix view , IwMatrix proj )
		{
			IwTArray<double> vin = new IwTArray<double> ( 4 );
			vin.Add ( p.x );
			vin.Add ( p.y );
			vin.Add ( p.z );
			vin.Add ( 1.0 );

			IwTArray<double> vout = new IwTArray<double> ( 4 );

			world.MultiplyVector ( vin , vout );
			vin.Copy ( vout );

			view.MultiplyVector ( vin , vout );
			vin.Copy ( vout );

			proj.MultiplyVector ( vin , vout );

			// x goes from -1..1 to 0..width and y is flipped onto 0..height; with width 800, x 0
			// gives 400, and with height 600, y 1 gives 0. z is returned unmapped.
			return ( new IwVector3d ( ( ( vout [ 0 ] + 1.0 ) * width / 2.0 ) , ( ( 1.0 - vout [ 1 ] ) * height / 2.0 ) , vout [ 2 ] ) );
		}
	}

}
