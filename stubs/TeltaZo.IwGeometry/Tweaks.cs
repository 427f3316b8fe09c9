// Stand-in for TeltaZo.IwGeometry (outside geometry kernel): subdivision tweak tables. A table keeps
// an entry for each tweak it is given: the control element and the subdivision history below it
// (nothing here applies the offsets, so they are not kept).
using System;
using System.Collections.Generic;

namespace TeltaZo.IwGeometry
{
    [Serializable]
    public class IwSubdivisionTweaker : IDisposable
    {
        [Serializable]
        private sealed class Tweak
        {
            public IIdentifiable Parent;
            public int[] History;
        }

        private readonly List<Tweak> m_tweaks = new List<Tweak>();

        public IwSubdivisionTweaker() { }

        /// <summary>Copy of another table (an empty table when it is null).</summary>
        public IwSubdivisionTweaker(IwSubdivisionTweaker other)
        {
            if (other != null)
                m_tweaks.AddRange(other.m_tweaks);
        }

        public int Count => m_tweaks.Count;

        /// <summary>Adds an offset for the element reached from 'parent' through the subdivision history.</summary>
        public void AddTweakInLocalCoordinates(IIdentifiable parent, IwTArray<int> history, IwVector3d offset)
        {
            m_tweaks.Add(new Tweak { Parent = parent, History = history != null ? history.CreateArrayCopy() : new int[0] });
        }

        public void ClearTweaks() => m_tweaks.Clear();

        /// <summary>Removes the tweaks whose history has 'level' steps.</summary>
        public void ClearTweaksOnGivenLevel(int level) => m_tweaks.RemoveAll(t => t.History.Length == level);

        public void ClearTweaksOfObjects(IwTArray<IIdentifiable> objects)
        {
            var set = new HashSet<IIdentifiable>(objects);
            m_tweaks.RemoveAll(t => set.Contains(t.Parent));
        }

        /// <summary>A new table holding the tweaks of all the given tables.</summary>
        public static IwSubdivisionTweaker CombineTweakTables(IwTArray<IwSubdivisionTweaker> tables)
        {
            var combined = new IwSubdivisionTweaker();
            foreach (IwSubdivisionTweaker table in tables)
                if (table != null)
                    combined.m_tweaks.AddRange(table.m_tweaks);
            return combined;
        }

        /// <summary>Holds no unmanaged resources; the tweaks stay readable.</summary>
        public void Dispose() { }
    }
}
