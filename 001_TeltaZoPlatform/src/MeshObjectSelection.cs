using System.Windows;
using TeltaZo.IwGeometry;


namespace TeltaZo.Platform
{
	/// <summary>
	/// Represents a set of selected <see cref="VPGAMeshObject">Mesh objects</see>. If a
	/// property accessed via this class is different between any of the selected objects,
	/// this class will return <b>null</b>.
	/// </summary>
	public class MeshObjectSelection : AbstractObjectSelection
	{
		#region Private Class Members
				
		private static Getter<bool, VPGAMeshObject> get_UnoptimizedUsePaintSelection = new Getter<bool, VPGAMeshObject>(
			delegate(VPGAMeshObject meshObject) { return meshObject.UsePaintSelection; });
		private static Setter<bool, VPGAMeshObject> set_UnoptimizedUsePaintSelection = new Setter<bool, VPGAMeshObject>(
			delegate(VPGAMeshObject meshObject, bool val) { meshObject.UsePaintSelection = val; });
		
		#endregion


		#region Private Functions
		
		/// <remarks>
		/// The constructor should only be called by the <b>Create</b> factory method.
		/// </remarks>
		/// <param name="meshes">A dynamic array containing all of the selected or primary edited
		/// Mesh objects</param>
		private MeshObjectSelection(IwTArray<VPGAMeshObject> meshes)
		{
			MeshObjects = meshes;
		}
		
		#endregion

		
		#region Private Properties
		
		private IwTArray<VPGAMeshObject> MeshObjects { get; set; }
		
		#endregion
		
		
		#region Public Properties

		/// <value>
		/// Indicates if paint selection is used.
		/// </value>
		public bool? UsePaintSelection
		{
			// Null when the collected meshes disagree on paint selection.
			get { return (GetCommonValue(MeshObjects, get_UnoptimizedUsePaintSelection)); }
			// Unlike the Brep settings, this setter does not repaint the views.
			set { SetValues(MeshObjects, value, set_UnoptimizedUsePaintSelection); }
		}
				
		/// <value>
		/// The number of <see cref="VPGAMeshObject">Mesh Objects</see> in the collection.
		/// </value>
		public int Size
		{
			get { return(MeshObjects.Size); }
		}
		
		/// <summary>
		/// Creates a MeshSelection object that encapsulates the currently selected
		/// or primary edited Mesh objects.
		/// </summary>
		/// <returns>The object representing the set of Mesh objects currently selected
		/// or primary edited in the application.</returns>
		public static MeshObjectSelection Create()
        {

            // The selection is fetched with false, and the edit object is appended afterwards with
            // AddUnique, so it is not counted twice when it is also selected.
            IwTArray<VPGAMeshObject> meshes = Global.OpenContext.ObjectExec.GetSingleTypeSelection<VPGAMeshObject>( false );
            VPGAMeshObject edit = Global.OpenContext.GraphicObjContainer.EditObject as VPGAMeshObject;

            if ( edit != null )
            {
                meshes.AddUnique(edit);
            }

			return ( new MeshObjectSelection( meshes ) );
		}
		
		#endregion
	}
}
