/// <summary>
/// Open list of the graph searches (cover, traffic and patrol graphs): a binary min-heap on the
/// items' GetScore, so Remove hands back the lowest scoring item. Grows past its first capacity
/// when needed. An item added twice is held twice.
/// </summary>
public class BinaryHeapM<T> where T : class, IScore
{
    private T[] m_Items;
    private int m_Count;

    public BinaryHeapM(int _capacity)
    {
        m_Items = new T[_capacity];
    }

    /// <summary>
    /// How many items the heap holds.
    /// </summary>
    public int numberOfItems
    {
        get { return m_Count; }
    }

    public void Clear()
    {
        System.Array.Clear(m_Items, 0, m_Count);
        m_Count = 0;
    }

    public void Add(T _item)
    {
        if (m_Count == m_Items.Length)
        {
            System.Array.Resize(ref m_Items, m_Items.Length * 2);
        }
        float score = _item.GetScore();
        int index = m_Count++;
        while (index > 0)
        {
            int parent = (index - 1) / 2;
            if (m_Items[parent].GetScore() <= score)
            {
                break;
            }
            m_Items[index] = m_Items[parent];
            index = parent;
        }
        m_Items[index] = _item;
    }

    /// <summary>
    /// Takes out and returns the lowest scoring item; the callers check numberOfItems first.
    /// </summary>
    public T Remove()
    {
        T top = m_Items[0];
        T last = m_Items[--m_Count];
        m_Items[m_Count] = null;
        if (m_Count > 0)
        {
            float score = last.GetScore();
            int index = 0;
            while (true)
            {
                int child = index * 2 + 1;
                if (child >= m_Count)
                {
                    break;
                }
                if (child + 1 < m_Count && m_Items[child + 1].GetScore() < m_Items[child].GetScore())
                {
                    child++;
                }
                if (m_Items[child].GetScore() >= score)
                {
                    break;
                }
                m_Items[index] = m_Items[child];
                index = child;
            }
            m_Items[index] = last;
        }
        return top;
    }
}
