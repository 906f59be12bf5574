using System.Collections.Generic;

/// <summary>
/// A stack that can also be walked and edited in the middle: the top is First, the bottom Last.
/// </summary>
public class StackList<T> : LinkedList<T>
{
    public void Push(T _item)
    {
        AddFirst(_item);
    }

    /// <summary>
    /// Throws on an empty stack, as Stack does; callers check Count first.
    /// </summary>
    public T Pop()
    {
        T item = Peek();
        RemoveFirst();
        return item;
    }

    public T Peek()
    {
        if (Count == 0)
        {
            throw new System.InvalidOperationException("StackList is empty");
        }
        return First.Value;
    }
}
