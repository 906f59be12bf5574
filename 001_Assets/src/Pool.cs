using System.Collections.Generic;

/// <summary>
/// A pool of reusable objects: Alloc hands out a free one (making a new one only when none is free)
/// and Free returns it for the next Alloc.
/// </summary>
public class Pool<T> where T : class, new()
{
    public readonly Stack<T> m_PoolFree;
    public readonly HashSet<T> m_Used = new HashSet<T>();
    public int m_InUse;

    /// <summary>
    /// Makes count objects up front.
    /// </summary>
    public Pool(int count)
    {
        m_PoolFree = new Stack<T>(count);
        for (int i = 0; i < count; i++)
        {
            m_PoolFree.Push(new T());
        }
    }

    public T Alloc()
    {
        T item = m_PoolFree.Count > 0 ? m_PoolFree.Pop() : new T();
        m_Used.Add(item);
        m_InUse = m_Used.Count;
        return item;
    }

    public void Free(T item)
    {
        m_Used.Remove(item);
        m_PoolFree.Push(item);
        m_InUse = m_Used.Count;
    }
}
