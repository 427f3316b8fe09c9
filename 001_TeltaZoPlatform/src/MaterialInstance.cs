/*
 * Pairs a base material with one visibility flag per sub-material; the flags can be cleared
 * together or tested for any set flag.
 */
using TeltaZo.Power;

namespace TeltaZo.Platform
{
	[System.Serializable]
	public class MaterialInstance : Node
	{
		public Material BaseMaterial { get; set; }
		public bool[] SubMaterialVisibility { get; set; }

		public MaterialInstance(MaterialInstance source)
			: base(null)
		{
			BaseMaterial = source.BaseMaterial;
			// Only the length is copied, so every flag of the new instance starts false.
			SubMaterialVisibility = new bool[source.SubMaterialVisibility.Length];
		}

		public MaterialInstance(Material baseMaterial, int numColors)
			: base(null)
		{
			BaseMaterial = baseMaterial;
			SubMaterialVisibility = new bool[numColors];
		}

		public void ClearSubMaterialVisibility()
		{
			for (int i = 0; i < SubMaterialVisibility.Length; i++)
			{
				SubMaterialVisibility[i] = false;
			}
		}

		public bool HasAnySubMaterialsVisible()
		{
			// Returns at the first set flag; an empty array gives false.
			for (int i = 0; i < SubMaterialVisibility.Length; i++)
			{
				if (SubMaterialVisibility[i])
				{
					return true;
				}
			}

			return false;
		}
	}
}
