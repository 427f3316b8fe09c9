/*
 * Sets up a node container that, when constructed, builds three construction planes through the
 * origin (XY, XZ and YZ), passing this container to each. The XY plane becomes the active child,
 * and ActiveConstructionPlane reads it back. Dispose disposes the active child before the base
 * container.
 */
using System;
using TeltaZo.IwGeometry;
using TeltaZo.Power;


namespace TeltaZo.Platform
{
	/// <summary>
	/// This class inherits from <see cref="TeltaZo.Power.NodeContainer"/> and is indirectly owned by the
	/// <see cref="TeltaZo.Power.Context"/>
	/// </summary>
	[Serializable]
	public class ConstructionPlaneContainer : NodeContainer
	{
		#region Attribute Properties
		public ConstructionPlaneDisplayType displayType;
		public ConstructionPlaneSnapType snapType;
		#endregion

		#region Attribute Methods
		new public void InitializeComponent()
		{
			base.InitializeComponent();
			Init();

		}

		public void Init()
		{
		}

		#endregion
		#region Constructor / Desctructor
		public ConstructionPlaneContainer( Context context ) : base( context )
		{
			Name = "Construction Plane Container";

			IwAxis2Placement XY_Plane = new IwAxis2Placement( );
			// The origin comes first, then two unit axis vectors; here X and Y give the XY plane.
			XY_Plane.SetCanonical( new IwVector3d(0,0,0), new IwVector3d(1,0,0), new IwVector3d(0,1,0) );

			ConstructionPlane AssignConstructionPlane_XY_Plane = new ConstructionPlane( "X Y Plane Grid", XY_Plane, this );
			// ActiveConstructionPlane returns the XY plane until ActiveChild is reassigned.
			ActiveChild = AssignConstructionPlane_XY_Plane;

			IwAxis2Placement XZ_Plane = new IwAxis2Placement( );
			XZ_Plane.SetCanonical( new IwVector3d(0,0,0), new IwVector3d(1,0,0), new IwVector3d(0,0,1) );

			ConstructionPlane AssignConstructionPlane_XZ_Plane = new ConstructionPlane( "X Z Plane Grid", XZ_Plane, this );

			IwAxis2Placement YZ_Plane = new IwAxis2Placement( );
			YZ_Plane.SetCanonical( new IwVector3d(0,0,0), new IwVector3d(0,1,0), new IwVector3d(0,0,1) );

			ConstructionPlane AssignConstructionPlane_YZ_Plane = new ConstructionPlane( "Y Z Plane Grid", YZ_Plane, this );

			Init();
		}

		new public void Dispose()
		{
			// Only the active child is disposed here, and ActiveChild must be non-null on entry.
			ActiveChild.Dispose();
			ActiveChild = null;
			base.Dispose();
		}
		#endregion

		#region Property Members


		/// <value>
		/// Represents the current displayed construction plane.
		/// </value>
		public ConstructionPlane ActiveConstructionPlane
		{
			get
			{
				// A null ActiveChild comes back as null; a child of another type throws
				// InvalidCastException.
				return (ConstructionPlane)ActiveChild;
			}
		}

		#endregion
	}
}
