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
    /// Callers check Count first: an empty stack has no top.
    /// </summary>
    public T Pop()
    {
        T item = Peek();
        RemoveFirst();
        return item;
    }

    public T Peek()
    {
        return First.Value;
    }
}
