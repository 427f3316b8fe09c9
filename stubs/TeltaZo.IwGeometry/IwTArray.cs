// Stand-in for TeltaZo.IwGeometry (outside geometry kernel): growable array IwTArray<T>.
using System;
using System.Collections;
using System.Collections.Generic;

namespace TeltaZo.IwGeometry
{
    /// <summary>
    /// Growable array. Size is the number of elements in use; the data size is the capacity.
    /// GetDataArray returns the live backing array, trimmed to exactly Size elements.
    /// </summary>
    [Serializable]
    public class IwTArray<T> : IEnumerable<T>, IDisposable
    {
        private T[] m_data;
        private int m_size;

        public IwTArray()
        {
            m_data = new T[0];
        }

        /// <summary>Empty array with room for 'capacity' elements.</summary>
        public IwTArray(int capacity)
        {
            m_data = new T[Math.Max(0, capacity)];
        }

        /// <summary>Array of 'size' default elements with room for at least 'capacity'.</summary>
        public IwTArray(int size, int capacity)
        {
            m_data = new T[Math.Max(size, capacity)];
            m_size = size;
        }

        public IwTArray(IwTArray<T> other)
        {
            m_data = new T[other.m_size];
            Array.Copy(other.m_data, m_data, other.m_size);
            m_size = other.m_size;
        }

        public int Size => m_size;

        public int GetSize() => m_size;

        public int GetDataSize() => m_data.Length;

        public T this[int index]
        {
            get
            {
                if ((uint)index >= (uint)m_size)
                    throw new ArgumentOutOfRangeException(nameof(index));
                return m_data[index];
            }
            set
            {
                if ((uint)index >= (uint)m_size)
                    throw new ArgumentOutOfRangeException(nameof(index));
                m_data[index] = value;
            }
        }

        private void EnsureCapacity(int n)
        {
            if (n > m_data.Length)
            {
                int cap = Math.Max(n, Math.Max(4, m_data.Length * 2));
                Array.Resize(ref m_data, cap);
            }
        }

        public void Add(T item)
        {
            EnsureCapacity(m_size + 1);
            m_data[m_size++] = item;
        }

        public void AddUnique(T item)
        {
            if (!DoesContainElement(item))
                Add(item);
        }

        public void AddToStart(T item) => InsertAt(0, item);

        public void Append(IwTArray<T> other)
        {
            int n = other.m_size;
            EnsureCapacity(m_size + n);
            Array.Copy(other.m_data, 0, m_data, m_size, n);
            m_size += n;
        }

        public void InsertAt(int index, T item)
        {
            if (index < 0 || index > m_size)
                throw new ArgumentOutOfRangeException(nameof(index));
            EnsureCapacity(m_size + 1);
            Array.Copy(m_data, index, m_data, index + 1, m_size - index);
            m_data[index] = item;
            m_size++;
        }

        public void RemoveAt(int index) => RemoveAt(index, 1);

        public void RemoveAt(int index, int count)
        {
            if (index < 0 || count < 0 || index + count > m_size)
                throw new ArgumentOutOfRangeException(nameof(index));
            Array.Copy(m_data, index + count, m_data, index, m_size - index - count);
            m_size -= count;
            Array.Clear(m_data, m_size, count);
        }

        /// <summary>Removes the first occurrence of item, if any.</summary>
        public void RemoveElement(T item)
        {
            int i = IndexOf(item);
            if (i >= 0)
                RemoveAt(i);
        }

        public void RemoveLast()
        {
            if (m_size > 0)
                m_data[--m_size] = default(T);
        }

        /// <summary>Removes the last element and returns it.</summary>
        public void Pop(out T item)
        {
            item = GetLast();
            RemoveLast();
        }

        private int IndexOf(T item) => m_size == 0 ? -1 : Array.IndexOf(m_data, item, 0, m_size);

        public bool DoesContainElement(T item) => IndexOf(item) >= 0;

        public T GetFirst() => this[0];
        public T GetLast() => this[m_size - 1];
        public T GetNextToLast() => this[m_size - 2];

        /// <summary>Empties the array (keeps the capacity).</summary>
        public void ReSet()
        {
            Array.Clear(m_data, 0, m_size);
            m_size = 0;
        }

        public void Clear() => ReSet();

        /// <summary>Sets the number of elements; new ones are default values.</summary>
        public void SetSize(int size)
        {
            if (size < 0)
                throw new ArgumentOutOfRangeException(nameof(size));
            EnsureCapacity(size);
            if (size < m_size)
                Array.Clear(m_data, size, m_size - size);
            m_size = size;
        }

        /// <summary>Sets the number of elements and makes the capacity exactly that.</summary>
        public void SetSizeExact(int size)
        {
            SetSize(size);
            if (m_data.Length != size)
                Array.Resize(ref m_data, size);
        }

        /// <summary>Sets the capacity (never below the current size).</summary>
        public void SetDataSize(int capacity)
        {
            capacity = Math.Max(capacity, m_size);
            if (m_data.Length != capacity)
                Array.Resize(ref m_data, capacity);
        }

        /// <summary>The live backing array, trimmed to exactly Size elements.</summary>
        public T[] GetDataArray()
        {
            if (m_data.Length != m_size)
                Array.Resize(ref m_data, m_size);
            return m_data;
        }

        public T[] CreateArrayCopy()
        {
            T[] copy = new T[m_size];
            Array.Copy(m_data, copy, m_size);
            return copy;
        }

        public T[] ToArray() => CreateArrayCopy();

        /// <summary>Replaces the contents with a copy of other.</summary>
        public void Copy(IwTArray<T> other) => Copy(other, 0, other.m_size);

        /// <summary>Replaces the contents with 'count' elements of other starting at 'start'.</summary>
        public void Copy(IwTArray<T> other, int start, int count)
        {
            if (start < 0 || count < 0 || start + count > other.m_size)
                throw new ArgumentOutOfRangeException(nameof(start));
            T[] data = new T[Math.Max(count, m_data.Length)];
            Array.Copy(other.m_data, start, data, 0, count);
            m_data = data;
            m_size = count;
        }

        public void ReverseArray() => Array.Reverse(m_data, 0, m_size);

        /// <summary>Rotates the elements so that the element at 'index' becomes the first.</summary>
        public void RotateArray(int index)
        {
            if (m_size == 0)
                return;
            index = ((index % m_size) + m_size) % m_size;
            Array.Reverse(m_data, 0, index);
            Array.Reverse(m_data, index, m_size - index);
            Array.Reverse(m_data, 0, m_size);
        }

        /// <summary>Fills common with the elements of this array that are also in other (each once).</summary>
        public void FindCommonElements(IwTArray<T> other, IwTArray<T> common)
        {
            common.ReSet();
            for (int i = 0; i < m_size; i++)
            {
                T item = m_data[i];
                if (other.DoesContainElement(item) && !common.DoesContainElement(item))
                    common.Add(item);
            }
        }

        /// <summary>Disposes every element that is IDisposable, then empties the array.</summary>
        public void DisposeContents()
        {
            for (int i = 0; i < m_size; i++)
                (m_data[i] as IDisposable)?.Dispose();
            ReSet();
        }

        public void DisposeContents<M>()
        {
            for (int i = 0; i < m_size; i++)
            {
                if (m_data[i] is M m && m is IDisposable d)
                    d.Dispose();
            }
            ReSet();
        }

        public void Dispose()
        {
            ReSet();
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < m_size; i++)
                yield return m_data[i];
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>A List holding a copy of the elements.</summary>
        public static implicit operator List<T>(IwTArray<T> array) => array == null ? null : new List<T>(array);
    }

    public static class IwTArrayExtensions
    {
        public static IwTArray<T> ToIwTArray<T>(this T[] items)
        {
            IwTArray<T> array = new IwTArray<T>(items.Length, items.Length);
            Array.Copy(items, array.GetDataArray(), items.Length);
            return array;
        }

        /// <summary>Appends double-precision points, converting each one.</summary>
        public static void Append(this IwTArray<IwVector3f> array, IwTArray<IwVector3d> other)
        {
            foreach (IwVector3d v in other)
                array.Add(v);
        }
    }
}
