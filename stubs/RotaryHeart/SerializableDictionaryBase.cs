// Stand-in for the RotaryHeart Serializable Dictionary plugin (RotaryHeart.Lib.SerializableDictionary):
// SerializableDictionaryBase<TKey, TValue>, a dictionary whose entries Unity serializes as parallel
// key and value lists. Backed by a Dictionary<TKey, TValue>; the lists are rebuilt around serialization.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace RotaryHeart.Lib.SerializableDictionary
{
    [Serializable]
    public abstract class SerializableDictionaryBase<TKey, TValue> : IDictionary<TKey, TValue>, ISerializationCallbackReceiver
    {
        [SerializeField]
        private List<TKey> _keys = new List<TKey>();

        [SerializeField]
        private List<TValue> _values = new List<TValue>();

        [NonSerialized]
        private Dictionary<TKey, TValue> _dict = new Dictionary<TKey, TValue>();

        private Dictionary<TKey, TValue> Dict => _dict ?? (_dict = new Dictionary<TKey, TValue>());

        public TValue this[TKey key]
        {
            get { return Dict[key]; }
            set { Dict[key] = value; }
        }

        public ICollection<TKey> Keys => Dict.Keys;

        public ICollection<TValue> Values => Dict.Values;

        public int Count => Dict.Count;

        public bool IsReadOnly => false;

        public void Add(TKey key, TValue value)
        {
            Dict.Add(key, value);
        }

        public void Add(KeyValuePair<TKey, TValue> item)
        {
            Dict.Add(item.Key, item.Value);
        }

        public bool ContainsKey(TKey key)
        {
            return Dict.ContainsKey(key);
        }

        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            return ((ICollection<KeyValuePair<TKey, TValue>>)Dict).Contains(item);
        }

        public bool Remove(TKey key)
        {
            return Dict.Remove(key);
        }

        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            return ((ICollection<KeyValuePair<TKey, TValue>>)Dict).Remove(item);
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            return Dict.TryGetValue(key, out value);
        }

        public void Clear()
        {
            Dict.Clear();
        }

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            ((ICollection<KeyValuePair<TKey, TValue>>)Dict).CopyTo(array, arrayIndex);
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return Dict.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return Dict.GetEnumerator();
        }

        public void OnBeforeSerialize()
        {
            _keys = new List<TKey>(Dict.Keys);
            _values = new List<TValue>(Dict.Values);
        }

        /// <summary>
        /// Rebuilds the dictionary from the serialized lists; a repeated key keeps its last value.
        /// </summary>
        public void OnAfterDeserialize()
        {
            _dict = new Dictionary<TKey, TValue>();
            if (_keys == null || _values == null)
            {
                return;
            }
            int count = Math.Min(_keys.Count, _values.Count);
            for (int i = 0; i < count; i++)
            {
                if (_keys[i] != null)
                {
                    _dict[_keys[i]] = _values[i];
                }
            }
        }
    }
}
