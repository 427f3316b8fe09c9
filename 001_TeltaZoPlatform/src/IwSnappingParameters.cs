using System;
using TeltaZo.IwGeometry;

namespace TeltaZo.Platform
{
	/// <summary>
	/// This class represents the parameters required for snappable (snapping).
	/// Each <see cref="VPGABaseObject"/> has an array containing <see cref="IwSnappingParameters"/>
	/// that is used to control how much snapping from other objects is allowed when it is being edited.
	/// </summary>
	[Serializable]
	public class IwSnappingParameters
	{
		#region Properties

		/// <value>
		/// An <see cref="IwSnappingConstraintType"/> that indicates the strength of constraint that
		/// is applied to the object that is being edited.
		/// </value>
		public IwSnappingConstraintType SnappingConstraint { get; set; }

		#endregion

		#region Constructors

		/// <summary>
		/// Creates the parameters with the given snapping constraint.
		/// </summary>
		public IwSnappingParameters( IwSnappingConstraintType snappingConstraint )
		{
			// There is no parameterless constructor, so every instance carries an explicit
			// constraint. [Serializable] lets the value travel with an object's snapping array
			// when it is serialized.
			SnappingConstraint = snappingConstraint;
		}

		#endregion
	}
}
