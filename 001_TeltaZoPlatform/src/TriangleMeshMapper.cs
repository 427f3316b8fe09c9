using TeltaZo.IwGeometry;

namespace TeltaZo.Platform
{
	/// <summary>
	/// Faces and entities correspond one to one, with entity id = mesh index + 1.
	/// </summary>
	public class TriangleMeshMapper : MeshMapper
	{
		public TriangleMeshMapper(int nFaces)
		{
			MeshIdToUniqueId = new IwTArray<int>(nFaces);
			for (int i = 0; i < nFaces; i++)
			{
				MeshIdToUniqueId.Add(i + 1);
			}
		}

		public override IwTArray<int> GetCorrespondingMeshIDs(IwTArray<int> uniqueIds)
		{
			var result = new IwTArray<int>();

			foreach (int uID in uniqueIds)
				result.Add(uID - 1);

			return result;
		}

		/// <summary>
		/// uniqueID has to be valid! No checking is performed. Result is added to 
		/// the result array. If no result was found result will not be changed
		/// </summary>
		public override void GetCorrespondingMeshIDs(int uniqueID, IwTArray<int> result)
		{
			result.Add(uniqueID - 1);
		}
	}
}
