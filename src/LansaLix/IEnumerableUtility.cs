using System.Collections.Generic;
using System.Text;

/// <summary>
/// Helpers for collections.
/// </summary>
public static class IEnumerableUtility
{
    public static bool IsNullOrEmpty<T>(this IEnumerable<T> collection)
    {
        if (collection == null)
        {
            return true;
        }
        if (collection is ICollection<T> sized)
        {
            return sized.Count == 0;
        }
        using (var enumerator = collection.GetEnumerator())
        {
            return !enumerator.MoveNext();
        }
    }

    /// <summary>
    /// The element at the index (the first when no index is given), or default when the list is
    /// null or the index is out of range.
    /// </summary>
    public static T GetValueOrDefault<T>(this IList<T> list, int index = 0)
    {
        if (!list.HasIndex(index))
        {
            return default(T);
        }
        return list[index];
    }

    /// <summary>
    /// The element at the index clamped into the list, so an index past either end gives the
    /// first or last element; default when the list is null or empty.
    /// </summary>
    public static T GetValueInRange<T>(this IList<T> list, int index)
    {
        if (list == null || list.Count == 0)
        {
            return default(T);
        }
        if (index < 0)
        {
            index = 0;
        }
        else if (index >= list.Count)
        {
            index = list.Count - 1;
        }
        return list[index];
    }

    /// <summary>
    /// True when the list is not null and the index is inside it.
    /// </summary>
    public static bool HasIndex<T>(this IList<T> list, int index)
    {
        return list != null && index >= 0 && index < list.Count;
    }

    /// <summary>
    /// Adds the item unless it is null (a destroyed Unity object counts as null).
    /// </summary>
    public static void AddIfNotNull<T>(this ICollection<T> collection, T item)
    {
        if (item == null || (item is UnityEngine.Object unityObject && unityObject == null))
        {
            return;
        }
        collection.Add(item);
    }

    /// <summary>
    /// The elements as text, joined by the separator; null elements print as "null".
    /// </summary>
    public static string Print<T>(this IEnumerable<T> collection, string separator = ", ")
    {
        if (collection == null)
        {
            return "null";
        }
        var text = new StringBuilder();
        bool first = true;
        foreach (var item in collection)
        {
            if (!first)
            {
                text.Append(separator);
            }
            text.Append(item == null ? "null" : item.ToString());
            first = false;
        }
        return text.ToString();
    }

    /// <summary>
    /// Adds the value to the list kept under the key, creating the list if needed.
    /// </summary>
    public static void Add<TKey, TValue>(this IDictionary<TKey, List<TValue>> dictionary, TKey key, TValue value)
    {
        if (!dictionary.TryGetValue(key, out List<TValue> values))
        {
            values = new List<TValue>();
            dictionary.Add(key, values);
        }
        values.Add(value);
    }

    /// <summary>
    /// Removes the value from every list of the dictionary; a list left empty is removed with
    /// its key. Returns whether the value was found.
    /// </summary>
    public static bool Remove<TKey, TValue>(this IDictionary<TKey, List<TValue>> dictionary, TValue value)
    {
        bool found = false;
        var emptied = new List<TKey>();
        foreach (var pair in dictionary)
        {
            if (pair.Value.Remove(value))
            {
                found = true;
                // A value may have been added twice; all of its copies go.
                while (pair.Value.Remove(value))
                {
                }
            }
            if (pair.Value.Count == 0)
            {
                emptied.Add(pair.Key);
            }
        }
        foreach (var key in emptied)
        {
            dictionary.Remove(key);
        }
        return found;
    }
}
