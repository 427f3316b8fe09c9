/*
 * Maps mesh ids, which are positions in a table, to unique ids and back, with 0 meaning "no unique
 * id". Writes go only into MeshIdToUniqueId and mark the reverse lookup stale. Queries by unique
 * id call CompleteMapping first, which rebuilds UniqueIdToMeshIdRangeIndex and RangeTable as
 * chains of runs of consecutive mesh ids. Queries by mesh id read the forward table directly and
 * need no rebuild.
 */
using System.Collections.Generic;
using TeltaZo.IwGeometry;

namespace TeltaZo.Platform
{
	public class MeshMapper
	{
		/// <summary>
		/// One run of consecutive mesh ids, inclusive at both ends, that share a unique id;
		/// NextMapRange is the RangeTable index of the next run for the same unique id, or -1 to
		/// end the chain.
		/// </summary>
		internal struct MapRange
		{
			internal int StartMeshId;
			internal int EndMeshId;
			internal int NextMapRange;

			internal MapRange(int start, int end, int next)
			{
				StartMeshId = start;
				EndMeshId = end;
				NextMapRange = next;
			}
		};

		/// <summary>
		/// False after any mapping change; queries by unique id rebuild before reading while it is
		/// false.
		/// </summary>
		private bool IsLookupValid { get; set; }

		public void Invalidate()
		{
			IsLookupValid = false;
		}

		public IwTArray<int> MeshIdToUniqueId { get; set; }

		/// <summary>
		/// Indexed by unique id and holding the RangeTable index of its first run; 0 means
		/// unmapped, which is why RangeTable slot 0 holds a placeholder instead of real data.
		/// </summary>
		private IwTArray<int> UniqueIdToMeshIdRangeIndex { get; set; }
		private IwTArray<MapRange> RangeTable { get; set; }

		public MeshMapper()
		{
			MeshIdToUniqueId = new IwTArray<int>();
			UniqueIdToMeshIdRangeIndex = new IwTArray<int>();

			RangeTable = new IwTArray<MapRange>();
			// Placeholder at index 0, so every real range index is at least 1.
			RangeTable.Add(new MapRange(-1, -1, -1));
			IsLookupValid = true;
		}

		public void Clear()
		{
			MeshIdToUniqueId.ReSet();

			UniqueIdToMeshIdRangeIndex.ReSet();

			//
			//they'll get these back...
			//
			RangeTable.ReSet();
			RangeTable.Add(new MapRange(-1,-1,-1));

			IsLookupValid = true;
		}

		public IwTArray<int> GetAllUniqueIds()
		{
			// Rebuild if stale, then return every unique id that has at least one run, in
			// ascending order.
			if (!IsLookupValid)
			{
				CompleteMapping();
			}

			var vArray = new IwTArray<int>();

			for (int i = 0; i < UniqueIdToMeshIdRangeIndex.Size; ++i)
			{
				if (UniqueIdToMeshIdRangeIndex[i] != 0)
				{
					vArray.Add(i);
				}
			}

			return vArray;
		}

		public IwTArray<int> GetAllMeshIds()
		{
			//
			//Even though there will likely be holes in this lookup table,
			//we can't assume that everything between the holes, and up to the last
			//one is valid. There will likely be a zero at the end of this table, and
			//then some unused space at the very end of the table.
			//

			var vArray = new IwTArray<int>();

			int size = MeshIdToUniqueId.Size;
			int[] fromArray = MeshIdToUniqueId.GetDataArray();

			// Presize the output to the worst case and trim it to numFound afterwards; for
			// example, the forward table [0,9,0,9] yields [1,3].
			vArray.SetSize(size);
			int[] outArray = vArray.GetDataArray();

			int numFound = 0;

			for (int i = 0; i < size; ++i)
			{
				if (fromArray[i] != 0)
				{
					outArray[numFound++] = i;
				}
			}

			vArray.SetSize(numFound);

			return vArray;
		}

		public void SetMaxMeshId(int maxMeshID)
		{
			// Makes mesh ids 0..maxMeshID addressable; this does not mark the lookup stale.
			MeshIdToUniqueId.SetSize(maxMeshID + 1);
		}

		/// <summary>
		/// Assumes that both ids are valid
		/// </summary>
		public void SetMapping(int uniqueID, int meshID)
		{
			// Unlike AddMapping, this neither grows the table nor skips 0, so writing 0 here
			// clears a mesh id's mapping once the lookup is rebuilt.
			MeshIdToUniqueId[meshID] = uniqueID;

			IsLookupValid = false;
		}

		/// <summary>
		/// Cannot add null objects. Will only add mesh id's. 
		/// No holes left due to null objects
		/// </summary>
		public void AddMapping(int uniqueID, int meshID)
		{
			// Zero is the "unmapped" marker, so it is never stored.
			if (uniqueID == 0)
			{
				return;
			}

			if (MeshIdToUniqueId.Size <= meshID)
			{
				MeshIdToUniqueId.SetSize(meshID + 1);
			}

			MeshIdToUniqueId[meshID] = uniqueID;

			IsLookupValid = false;
		}

		/// <summary>
		/// Groups runs of equal ids into ranges, e.g. [5,5,5,7,5] gives 5:[0..2], 7:[3..3],
		/// 5:[4..4] chained after the first. The range tables are rebuilt from scratch.
		/// </summary>
		public void CompleteMapping()
		{
			int size = MeshIdToUniqueId.Size;

			UniqueIdToMeshIdRangeIndex.ReSet();
			RangeTable.ReSet();
			RangeTable.Add(new MapRange(-1, -1, -1));

			// numDuplicates counts how many following entries equal the current one; filled jumps
			// past them, and the loop's ++filled then lands on the first differing entry. Runs of
			// 0 create no range, so [0,0,4] gives the single range 4:[2..2].
			for (int filled = 0; filled < size; ++filled)
			{
				int uniqueId = MeshIdToUniqueId[filled];
				int numDuplicates = 0;

				for (; (numDuplicates + filled + 1) < size; ++numDuplicates)
				{
					int nextUniqueId = MeshIdToUniqueId[numDuplicates + filled + 1];
					if (nextUniqueId != uniqueId)
					{
						break;
					}
				}

				if (uniqueId != 0)
				{
					AddRange(uniqueId, filled, numDuplicates);
				}

				filled += numDuplicates;
			}

			IsLookupValid = true;
		}

		public void AddRange(int uniqueId, int startIndex, int numDuplicates)
		{
			if (uniqueId >= UniqueIdToMeshIdRangeIndex.Size)
			{
				UniqueIdToMeshIdRangeIndex.SetSize(uniqueId + 1);
			}

			if (UniqueIdToMeshIdRangeIndex[uniqueId] == 0)
			{
				// First run for this id: it will sit at the current table size, which is at least
				// 1 because of the placeholder.
				UniqueIdToMeshIdRangeIndex[uniqueId] = RangeTable.Size;
				RangeTable.Add(new MapRange(startIndex, startIndex + numDuplicates, -1));
				return; 
			}

			// Later runs are appended by walking to the tail of the chain and linking it to the
			// new range, so runs from CompleteMapping stay in ascending mesh-id order.
			int currentIndex = UniqueIdToMeshIdRangeIndex[uniqueId];

			int next = RangeTable[currentIndex].NextMapRange;
			while (next != -1)
			{
				currentIndex = next;
				next = RangeTable[currentIndex].NextMapRange;
			}

			// MapRange is a struct, so the tail is changed on a copy and then written back.
			MapRange range = RangeTable[currentIndex];
			range.NextMapRange = RangeTable.Size;
			RangeTable[currentIndex] = range;

			RangeTable.Add(new MapRange(startIndex, (startIndex + numDuplicates), -1));
		}

		public MeshMapper Copy(IEnumerable<int> meshIds)
		{
			// The copy holds only the listed mesh ids, at the same positions; unmapped ones are
			// dropped by AddMapping, and the copy builds its reverse lookup on its first query.
			var copy = new MeshMapper();

			foreach (int meshID in meshIds)
			{
				copy.AddMapping(MeshIdToUniqueId[meshID], meshID);
			}

			return copy;
		}

		public virtual IwTArray<int> GetCorrespondingMeshIDs(IwTArray<int> uniqueIds)
		{
			if (!IsLookupValid)
			{
				CompleteMapping();
			}

			var drawIDs = new IwTArray<int>();

			int uniqueIDsSize = uniqueIds.Size;
			int[] uniqueIDsArray = uniqueIds.GetDataArray();

			int uniqueIdToMeshIDRangeIndexSizeMinusOne = UniqueIdToMeshIdRangeIndex.Size - 1;

			for (int i = 0; i < uniqueIDsSize; ++i)
			{
				int entityUniqueID = uniqueIDsArray[i];

				// Ids below 1 or past the table end are skipped, and a slot below 1 means the id
				// has no runs. Each run expands inclusively, so for [5,5,5,7,5] id 5 gives
				// 0,1,2,4; a repeated input id repeats its mesh ids.
				if (entityUniqueID >= 1 && entityUniqueID <= uniqueIdToMeshIDRangeIndexSizeMinusOne)
				{
					int currentIndex = UniqueIdToMeshIdRangeIndex[entityUniqueID];
					if (currentIndex >= 1)
					{
						do
						{
							for (int jj = RangeTable[currentIndex].StartMeshId; jj <= RangeTable[currentIndex].EndMeshId; ++jj)
							{
								drawIDs.Add(jj);
							}

							currentIndex = RangeTable[currentIndex].NextMapRange;
						} while (currentIndex != -1);
					}
				}
			}

			return drawIDs;
		}

		public HashSet<int> GetCorrespondingMeshIDsHashSet(IwTArray<int> uniqueIds)
		{
			if (!IsLookupValid)
			{
				CompleteMapping();
			}

			// Same walk as the array overload, but the set merges mesh ids that several input ids
			// share.
			var drawIDs = new HashSet<int>();

			int uniqueIDsSize = uniqueIds.Size;
			int[] uniqueIDsArray = uniqueIds.GetDataArray();

			int uniqueIdToMeshIDRangeIndexSizeMinusOne = UniqueIdToMeshIdRangeIndex.Size - 1;

			for (int i = 0; i < uniqueIDsSize; ++i)
			{
				int entityUniqueID = uniqueIDsArray[i];

				if (entityUniqueID >= 1 && entityUniqueID <= uniqueIdToMeshIDRangeIndexSizeMinusOne)
				{
					int currentIndex = UniqueIdToMeshIdRangeIndex[entityUniqueID];
					if (currentIndex >= 1)
					{
						do
						{
							for (int jj = RangeTable[currentIndex].StartMeshId; jj <= RangeTable[currentIndex].EndMeshId; ++jj)
							{
								drawIDs.Add(jj);
							}

							currentIndex = RangeTable[currentIndex].NextMapRange;
						} while (currentIndex != -1);
					}
				}
			}

			return drawIDs;
		}

		public IwTArray<int> GetCorrespondingMeshIDs(int uniqueID)
		{
			var result = new IwTArray<int>();
			GetCorrespondingMeshIDs(uniqueID, result);

			return result;
		}

		/// <summary>
		/// uniqueID has to be valid! No checking is performed. Result is added to
		/// the result array. If no result was found result will not be changed
		/// </summary>
		public virtual void GetCorrespondingMeshIDs(int uniqueID, IwTArray<int> result)
		{
			if (!IsLookupValid)
			{
				CompleteMapping();
			}

			// Only the upper bound is checked; past it, or when the slot is 0, result is left
			// unchanged.
			if (uniqueID >= UniqueIdToMeshIdRangeIndex.Size)
			{
				return;
			}

			int currentIndex = UniqueIdToMeshIdRangeIndex[uniqueID];
			if (currentIndex < 1)
			{
				return;
			}

			do
			{
				for (int jj = RangeTable[currentIndex].StartMeshId; jj <= RangeTable[currentIndex].EndMeshId; ++jj)
				{
					result.Add(jj);
				}

				currentIndex = RangeTable[currentIndex].NextMapRange;
			} while (currentIndex != -1);

			return;
		}

		public int GetCorrespondingUniqueID(int platformID)
		{
			// Reads the forward table directly, so no rebuild is needed; out-of-range ids and
			// non-positive entries give 0.
			int size = MeshIdToUniqueId.Size;
			if (platformID >= size)
			{
				return 0;
			}

			int uniqueID = MeshIdToUniqueId[platformID];
			if (uniqueID > 0)
			{
				return uniqueID;
			}

			return 0;
		}
	}
}
