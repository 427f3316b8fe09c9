using System;

using SlimDX.Direct3D9;

using TeltaZo.Power;

namespace TeltaZo.Platform
{
	[Serializable]
	public class ViewportContainer : NodeContainer
	{
		#region Properties

		#region ActiveViewport

		public Viewport ActiveViewport
		{
			get
			{
				if ( ActiveChild == null )
					return ( null );

				// Assumes the active child is a ViewportLayout whose active child is a Viewport;
				// any other type throws InvalidCastException. Returns null when there is no active
				// layout, or when that layout has no active child.
				return ( ( Viewport ) ( ( ViewportLayout ) ActiveChild ).ActiveChild );
			}
		}

		#endregion

		#endregion

		#region Methods

		#region InitializeComponent

		/// <summary>
		/// Sets values and initializes internal members.
		/// </summary>
		public override void InitializeComponent ( )
		{
			base.InitializeComponent ( );

			ViewportLayout l = ( ViewportLayout ) ActiveChild;
		}

		#endregion

		#region Dispose

		/// <summary>
		/// Dispose of any unmanaged objects contained within an instance
		/// of this class before the garbage collector reclaims it.
		/// </summary>
		protected override void Dispose ( bool disposing )
		{
			// The flag makes base disposal run once, even when the finalizer follows an explicit
			// Dispose.
			if ( !disposed )
			{
				base.Dispose ( disposing );
				disposed = true;
			}
		}

		/// <summary>
		/// Every viewport of every layout is reset, not only the active ones. All children must be
		/// layouts holding viewports, or the foreach cast throws.
		/// </summary>
		public void OnResetDevice ( Device device )
		{
			ViewportLayout l;
			foreach ( ViewportLayout l2 in this.Children )
			{
				l = l2;
				foreach ( Viewport v in l.Children )
				{
					v.OnResetDevice ( device );
				}
			}
		}
		public void OnLostDevice ( )
		{
			ViewportLayout l;
			foreach ( ViewportLayout l2 in this.Children )
			{
				l = l2;
				foreach ( Viewport v in l.Children )
				{
					v.OnLostDevice ( );
				}
			}
		}

		/// <summary>
		/// Destructor for the ViewportContainer class, ensures that disposable objects
		/// are properly disposed, regardless of whether Dispose is properly called.
		/// </summary>
		~ViewportContainer ( )
		{
			Dispose ( false );
		}

		#endregion

		#endregion

		#region Constructors

		/// <summary>
		/// Default constructor for the ViewportContainer class.
		/// </summary>
		public ViewportContainer ( Context context )
			: base ( context )
		{
			// A container always starts with one single-viewport layout, and that layout is
			// active.
			ViewportLayout l = new ViewportLayout ( this , "Layout1" , ViewportLayoutType.SingleViewport );

			l.InitializeComponent ( );

			ActiveChild = l;
		}

		#endregion
	}
}
