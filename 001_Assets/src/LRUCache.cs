using System.Collections.Generic;

/// <summary>
/// A cache of at most Capacity entries; adding past it evicts the least recently used entry. Reading
/// an entry makes it the most recently used.
/// </summary>
public class LRUCache<K, V>
{
    private const int Capacity = 32;

    private readonly Dictionary<K, LinkedListNode<KeyValuePair<K, V>>> m_Entries = new Dictionary<K, LinkedListNode<KeyValuePair<K, V>>>();
    // Most recently used first.
    private readonly LinkedList<KeyValuePair<K, V>> m_Order = new LinkedList<KeyValuePair<K, V>>();

    public V this[K key]
    {
        get
        {
            LinkedListNode<KeyValuePair<K, V>> node = m_Entries[key];
            m_Order.Remove(node);
            m_Order.AddFirst(node);
            return node.Value.Value;
        }
    }

    public bool ContainsKey(K key)
    {
        return m_Entries.ContainsKey(key);
    }

    /// <summary>
    /// Adds or replaces the entry for the key.
    /// </summary>
    public void Add(K key, V value)
    {
        LinkedListNode<KeyValuePair<K, V>> node;
        if (m_Entries.TryGetValue(key, out node))
        {
            m_Order.Remove(node);
        }
        else if (m_Entries.Count >= Capacity)
        {
            m_Entries.Remove(m_Order.Last.Value.Key);
            m_Order.RemoveLast();
        }
        m_Entries[key] = m_Order.AddFirst(new KeyValuePair<K, V>(key, value));
    }

    public void Clear()
    {
        m_Entries.Clear();
        m_Order.Clear();
    }
}
