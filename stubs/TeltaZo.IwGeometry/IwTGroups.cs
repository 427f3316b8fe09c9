// Stand-in for TeltaZo.IwGeometry (outside geometry kernel): IwTGroups<T>, objects stored in
// one flat array and split into consecutive groups.
using System;

namespace TeltaZo.IwGeometry
{
    /// <summary>
    /// Group g holds the flat elements StartIndex(g) .. EndIndex(g) - 1 (EndIndex is exclusive);
    /// the indexer reads the flat array. Size is the number of groups.
    /// </summary>
    [Serializable]
    public class IwTGroups<T>
    {
        private readonly IwTArray<T> m_objects = new IwTArray<T>();
        private readonly IwTArray<int> m_starts = new IwTArray<int>();

        public int Size => m_starts.Size;

        public T this[int index] => m_objects[index];

        /// <summary>Starts a new (empty) group; later additions go into it.</summary>
        public void NewGroup()
        {
            m_starts.Add(m_objects.Size);
        }

        public void AddObjectToCurrentGroup(T item)
        {
            if (m_starts.Size == 0)
                NewGroup();
            m_objects.Add(item);
        }

        public int StartIndex(int group) => m_starts[group];

        public int EndIndex(int group) => group + 1 < m_starts.Size ? m_starts[group + 1] : m_objects.Size;

        /// <summary>Replaces the contents of result with the objects of the group.</summary>
        public void GetObjectsInGroup(int group, IwTArray<T> result)
        {
            result.ReSet();
            for (int i = StartIndex(group), end = EndIndex(group); i < end; i++)
                result.Add(m_objects[i]);
        }

        public void ReSet()
        {
            m_objects.ReSet();
            m_starts.ReSet();
        }

        public void Copy(IwTGroups<T> other)
        {
            m_objects.Copy(other.m_objects);
            m_starts.Copy(other.m_starts);
        }
    }
}
