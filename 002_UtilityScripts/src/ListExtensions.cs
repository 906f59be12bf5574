using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// List helpers.
/// </summary>
public static class ListExtensions
{
    /// <summary>
    /// Adds each item the list doesn't hold yet.
    /// </summary>
    public static void AddRangeUnique<T>(this List<T> list, IEnumerable<T> items)
    {
        foreach (T item in items)
        {
            if (!list.Contains(item))
            {
                list.Add(item);
            }
        }
    }

    /// <summary>
    /// Puts newItem where oldItem is; false when the list doesn't hold oldItem.
    /// </summary>
    public static bool Replace<T>(this List<T> list, T oldItem, T newItem)
    {
        int index = list.IndexOf(oldItem);
        if (index < 0)
        {
            return false;
        }
        list[index] = newItem;
        return true;
    }

    /// <summary>
    /// Destroys the objects of the listed components and empties the list.
    /// </summary>
    public static void ClearAndDestroy<T>(this List<T> list) where T : Component
    {
        foreach (T component in list)
        {
            if (component != null)
            {
                Object.Destroy(component.gameObject);
            }
        }
        list.Clear();
    }
}
