// Stand-in for the Malee Reorderable List plugin (Malee): the [Reorderable] inspector attribute and
// ReorderableArray<T>, a serializable list wrapper. Backed by a List<T> kept in a [SerializeField]
// field, so JsonUtility sees the elements as Unity does.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Malee
{
    /// <summary>
    /// Inspector drawing hint only; it changes nothing at run time.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ReorderableAttribute : Attribute
    {
        public ReorderableAttribute(string elementNameProperty = null, string elementNameOverride = null, string elementIconPath = null)
        {
            this.elementNameProperty = elementNameProperty;
            this.elementNameOverride = elementNameOverride;
            this.elementIconPath = elementIconPath;
        }

        public string elementNameProperty;
        public string elementNameOverride;
        public string elementIconPath;
    }

    [Serializable]
    public class ReorderableArray<T> : ICloneable, IList<T>, ICollection<T>, IEnumerable<T>
    {
        [SerializeField]
        private List<T> array = new List<T>();

        public ReorderableArray() : this(0)
        {
        }

        public ReorderableArray(int length)
        {
            array = new List<T>(length);
        }

        public T this[int index]
        {
            get { return array[index]; }
            set { array[index] = value; }
        }

        public int Length => array.Count;

        public int Count => array.Count;

        public bool IsReadOnly => false;

        public void Add(T item)
        {
            array.Add(item);
        }

        public void AddRange(IEnumerable<T> items)
        {
            array.AddRange(items);
        }

        public bool Remove(T item)
        {
            return array.Remove(item);
        }

        public void RemoveAt(int index)
        {
            array.RemoveAt(index);
        }

        public void Insert(int index, T item)
        {
            array.Insert(index, item);
        }

        public void Clear()
        {
            array.Clear();
        }

        public bool Contains(T value)
        {
            return array.Contains(value);
        }

        public int IndexOf(T value)
        {
            return array.IndexOf(value);
        }

        public void CopyTo(T[] destination, int arrayIndex)
        {
            array.CopyTo(destination, arrayIndex);
        }

        public T[] ToArray()
        {
            return array.ToArray();
        }

        public object Clone()
        {
            var copy = (ReorderableArray<T>)MemberwiseClone();
            copy.array = new List<T>(array);
            return copy;
        }

        public IEnumerator<T> GetEnumerator()
        {
            return array.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return array.GetEnumerator();
        }
    }
}
