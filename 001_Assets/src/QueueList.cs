/*
 * Wraps a linked list as a first-in, first-out queue: Enqueue appends at the tail, while Peek and
 * Dequeue read the head.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class QueueList<T> : LinkedList<T>
{
    public QueueList() { }

    public void Enqueue(T item)
    {
        AddLast(item);
    }

    public T Peek()
    {
        if (Count > 0)
            return First.Value;

        throw new Exception();
    }

    public T Dequeue()
    {
        if (Count > 0) {
            T r = First.Value;
            this.RemoveFirst();
            return r;
        }

        // An empty list throws a plain Exception.
        throw new Exception();
    }
}
