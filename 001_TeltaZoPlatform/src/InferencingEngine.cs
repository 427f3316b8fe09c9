/*
 * Snaps a ray parameter onto nearby planes taken from brep objects. AddInferenceObject collects
 * each planar face, placed and scaled to its node, into a shared surface list; InferenceRay, while
 * InferencingOn is true, picks the plane hit closest to the ray's current point within
 * InferencingTolerance; Clear disposes and empties that list.
 */
using System;

using TeltaZo.IwGeometry;

namespace TeltaZo.Platform
{
	public class InferencingEngine
	{
		#region Members

		/// <summary>
		/// Largest distance between the current ray point and a plane hit for the hit to be
		/// accepted.
		/// </summary>
		private Double inferencingTolerance = 8.0;
		private IwTArray<IwSurface> inferenceSurfaces = new IwTArray<IwSurface> ( );
		private Boolean inferencingOn = false;

		#endregion

		#region Properties

		#region InferencingTolerance

		public Double InferencingTolerance
		{
			get
			{
				return inferencingTolerance;
			}

			set
			{
				inferencingTolerance = value;
			}
		}

		#endregion

		#region InferencingOn

		public Boolean InferencingOn
		{
			get
			{
				return ( inferencingOn );
			}

			set
			{
				inferencingOn = value;
			}
		}

		#endregion

		#endregion

		#region Methods

		public Boolean InferenceRay ( IwVector3d rayPoint , IwVector3d rayDirection , Double currentParameter , out Double inferencedParameter )
		{
			// Set before the early return so callers get currentParameter back whenever no snap
			// happens.
			inferencedParameter = currentParameter;

			if ( !inferencingOn )
				return ( false );

			inferencedParameter = currentParameter;
			Double minDistance = IwMath.BigDouble;
			Double minParameter = 0.0;

			IwVector3d currentPoint = rayPoint + currentParameter * rayDirection;

			foreach ( IwSurface surf in inferenceSurfaces )
			{
				IwBSPlane plane = surf as IwBSPlane;

				if ( plane != null )
				{
					IwAxis2Placement pos = plane.Position;

					Double points;
					Boolean parallel;

					if ( IwGU.LinePlaneIntersect ( rayPoint , rayDirection , pos.GetOrigin ( ) , pos.ZAxis , out points , out parallel ) )
					{
						if ( !parallel )
						{
							IwVector3d pt = rayPoint + points * rayDirection;

							Double dist = pt.DistanceBetween ( currentPoint );

							// A hit must be inside the tolerance and nearer than every earlier
							// one, so the closest plane wins.
							if ( ( dist < inferencingTolerance ) && ( dist < minDistance ) )
							{
								minDistance = dist;
								minParameter = points;
							}
						}
					}
				}
			}

			// Example: tolerance 8, unit direction, current parameter 10 and a plane hit at 12
			// give distance 2, so inferencedParameter becomes 12 and true is returned.
			if ( minDistance < inferencingTolerance )
			{
				inferencedParameter = minParameter;
				return ( true );
			}

			return ( false );
		}

		public void Clear ( )
		{
			inferenceSurfaces.DisposeContents<IwSurface> ( );
			inferenceSurfaces.ReSet ( );
		}

		public void AddInferenceObject ( VPGABrepObject brepObject )
		{
			IwBrep brep = brepObject.Brep;

			if ( brep == null )
				return;

			IwTArray<IwFace> faces = new IwTArray<IwFace> ( );
			brep.GetFaces ( faces );

			IwAxis2Placement position = brepObject.NodePlacement;
			IwVector3d scale = brepObject.NodeScale;

			foreach ( IwFace face in faces )
			{
				IwSurface iwsurf = face.GetSurface ( );
				IwBSPlane plane = iwsurf as IwBSPlane;

				if ( plane == null )
					continue;

				// The transform is applied to a newly constructed plane rather than to the face's
				// own surface.
				IwBSPlane trsPlane = new IwBSPlane ( plane );
				trsPlane.Transform ( position , scale );

				inferenceSurfaces.Add ( trsPlane );
			}
		}

		#endregion
	}
}
