/*
 * Adds lookups and removal over an IListUi's elements, matched by a component of type T on each
 * element's RectTransform. All three scan indices from last to first.
 */
using UnityEngine;
using System;

public static class IListUiExtensions
{
    public static void RemoveAllWithMatchingComponent<T>(this IListUi listUi, Predicate<T> match) where T : Component
    {
        // Runs backwards so that removing element i doesn't shift the indices still to be visited.
        for (int i = listUi.Count() - 1; i >= 0; --i)
        {
            RectTransform rt = listUi.GetElement(i);
            // This result goes to the predicate even when the element has no T, so the predicate
            // must handle that case.
            T itemRT = rt.GetComponent<T>();
            if (match(itemRT))
            {
                listUi.RemoveElement(i);
            }
        }
    }

    public static T GetElementComponent<T>(this IListUi listUi, Predicate<T> match) where T : Component
    {
        int index = GetElementComponentIndex(listUi, match);
        if(index == -1)		
        {
            return null;
        }

        return listUi.GetElement(index).GetComponent<T>();
    }

    /// <summary>
    /// Returns the highest matching index, or -1 if none matches; elements without a T are skipped
    /// before the predicate runs.
    /// </summary>
    public static int GetElementComponentIndex<T>(this IListUi listUi, Predicate<T> match) where T : Component
    {
        for(int i = listUi.Count() - 1; i >= 0; --i)
        {
            RectTransform rt = listUi.GetElement(i);
            T itemRT = rt.GetComponent<T>();
            if(itemRT && match(itemRT)) 
            {
                return i;
            }
        }

        return -1;
    }
}
