using System;


namespace TeltaZo.Platform
{
	/// <summary>
	/// The MeshCollection is a convenience class used to set/get the various mesh representations
	/// of a VPGAMeshObject and VPGASketchObject. It is owned by the individual objects and is
	/// created and stored in the OpenGLCache.
	/// </summary>
	public class MeshCollection : IDisposable
	{
		#region Attributes
		
		/// <value>
		/// Represents the shaded mesh.
		/// </value>
		public AbsShadedGraphicsCacheMesh				ShadedMeshGCM { get; set; }

		/// <value>
		/// Represents the Vertex points shown in 3D.
		/// </value>
		public AbsScreenSpacePointGCM					ScreenMeshPointGCM	{ get; set; }

		/// <value>
		/// Represents the edges shown in 3D.
		/// </value>
		public AbsScreenSpaceEdgeGCM					ScreenMeshEdgeGCM { get; set; }

		/// <value>
		/// Represents an auxiliary GCM which contains the edges shown in 3D.  This GCM
		/// usually contains data that supplements the data contained in the ScreenMeshEdgeGCM.
		/// </value>
		public AbsScreenSpaceEdgeGCM					AuxScreenMeshEdgeGCM { get; set; }

		/// <value>
		/// Represents an auxiliary GCM which contains the shaded mesh. 
		/// This GCM may contain supplemental data that is shown in 3D
		/// on top of the mesh shown in ShadedMeshGCM.
		/// </value>
		public AbsShadedGraphicsCacheMesh				AuxShadedMeshGCM { get; set; }
		#endregion

		#region Functions
		/// <summary>
		/// Releases the underlying data.
		/// </summary> 
		public void Dispose()
		{
			// SuppressFinalize tells the runtime that no finalizer pass is needed once the meshes
			// have been released here.
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Gets rid of underlying data
		/// </summary> 
		protected virtual void Dispose(bool disposing)
		{
			// Member meshes are released only on the explicit Dispose path. With disposing false
			// nothing is touched, since other managed objects may already have been finalized.
			if (disposing)
			{
                if (ShadedMeshGCM != null)
				{
					ShadedMeshGCM.Dispose( );
					// Each member is cleared after disposal, so a repeated Dispose skips it
					// instead of disposing it twice.
					ShadedMeshGCM = null;
				}

                if (ScreenMeshPointGCM != null)
				{
					ScreenMeshPointGCM.Dispose( );
					ScreenMeshPointGCM = null;
				}

				if (ScreenMeshEdgeGCM != null)
				{
					ScreenMeshEdgeGCM.Dispose( );
					ScreenMeshEdgeGCM = null; 
				}

				if (AuxScreenMeshEdgeGCM != null)
				{
					AuxScreenMeshEdgeGCM.Dispose( );
					AuxScreenMeshEdgeGCM = null; 
				}

				if (AuxShadedMeshGCM != null)
				{
					AuxShadedMeshGCM.Dispose( );
					AuxShadedMeshGCM = null;
				}
			}
		}
		#endregion
	}
}
