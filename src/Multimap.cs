/*
 * Maps each key to a set of distinct values, with keys kept sorted by a SortedDictionary. Add and
 * Remove keep the rule that no key maps to an empty set, because Remove drops a key along with its
 * last value. Reads return an empty set for an absent key, and enumeration yields a snapshot of
 * every pair.
 */
using System.Collections.Generic;

public class Multimap<K, V>
{
    private SortedDictionary<K, HashSet<V>> _dictionary =
        new SortedDictionary<K, HashSet<V>>();

    public Multimap()
    {
    }

    /// <summary>
    /// Returns false when the pair is already present. A new key gets a fresh set.
    /// </summary>
    public bool Add(K key, V value)
    {
        HashSet<V> values;
        if (_dictionary.TryGetValue(key, out values))
        {
            if (!values.Contains(value))
            {
                values.Add(value);
                return true;
            }
            return false;
        }

        values = new HashSet<V>();
        values.Add(value);
        _dictionary[key] = values;
        return true;
    }

    public bool Remove(K key, V value)
    {
        HashSet<V> values;
        if (_dictionary.TryGetValue(key, out values) && 
            values.Contains(value))
        {
            values.Remove(value);
            if (values.Count == 0)
            {
                _dictionary.Remove(key);
            }
            return true;
        }
        return false;
    }

    public IEnumerable<K> Keys
    {
        get
        {
            return _dictionary.Keys;
        }
    }

    /// <summary>
    /// Returns the stored set itself for a present key. An absent key yields a new empty set that
    /// is not attached to the map.
    /// </summary>
    public IEnumerable<V> this[K key]
    {
        get
        {
            HashSet<V> list;
            if (_dictionary.TryGetValue(key, out list))
            {
                if (list.Count > 0)
                {
                    return (IEnumerable<V>)list;
                }
                else
                {
                    _dictionary.Remove(key);
                }
            }
            return (IEnumerable<V>)(new HashSet<V>());
        }
    }

    /// <summary>
    /// Copies all pairs into a list first, in key order and set order within each key, so the map
    /// can change while the caller iterates.
    /// </summary>
    public List<KeyValuePair<K, V>>.Enumerator GetEnumerator()
    {
        List<KeyValuePair<K, V>> l = new List<KeyValuePair<K, V>>();
        foreach (K key in Keys)
        {
            foreach (V val in this[key])
            {
                l.Add(new KeyValuePair<K, V>(key, val));
            }
        }
        return l.GetEnumerator();
    }
}
