using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Small helpers the game calls as members of lists, arrays, strings, components and transforms.
/// </summary>
public static class CommonExtensions
{
    /// <summary>
    /// Makes a new empty object with the given name under _parent, at the parent's origin.
    /// </summary>
    public static Transform AddChild(this Transform _parent, string _name)
    {
        Transform child = new GameObject(_name).transform;
        child.SetParent(_parent, false);
        return child;
    }

    /// <summary>
    /// Adds _item only when the list doesn't already hold it.
    /// </summary>
    public static void AddUnique<T>(this IList<T> _list, T _item)
    {
        if (!_list.Contains(_item))
        {
            _list.Add(_item);
        }
    }

    /// <summary>
    /// Any one element, picked with the engine's random numbers; the list must not be empty.
    /// </summary>
    public static T RandomElement<T>(this IList<T> _list)
    {
        return _list[UnityEngine.Random.Range(0, _list.Count)];
    }

    /// <summary>
    /// The index of the first element that matches, or -1.
    /// </summary>
    public static int FindIndex<T>(this IList<T> _list, Predicate<T> _match)
    {
        for (int i = 0; i < _list.Count; ++i)
        {
            if (_match(_list[i]))
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Removes every element that matches, one RemoveAt each (so a synced list sends each removal),
    /// and returns how many went.
    /// </summary>
    public static int RemoveAll<T>(this IList<T> _list, Predicate<T> _match)
    {
        int removed = 0;
        for (int i = _list.Count - 1; i >= 0; --i)
        {
            if (_match(_list[i]))
            {
                _list.RemoveAt(i);
                removed++;
            }
        }
        return removed;
    }

    /// <summary>
    /// Sets the named instance field of the component (public or not); does nothing when the type
    /// has no such field.
    /// </summary>
    public static void SetFieldValue(this Component _component, string _fieldName, object _value)
    {
        FieldInfo field = _component.GetType().GetField(_fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        if (field != null)
        {
            field.SetValue(_component, _value);
        }
    }

    /// <summary>
    /// The index of _item in the array, or -1.
    /// </summary>
    public static int IndexOf<T>(this T[] _array, T _item)
    {
        return Array.IndexOf(_array, _item);
    }

    public static bool ContainsIgnoreCase(this string _text, string _value)
    {
        return _text.IndexOf(_value, StringComparison.OrdinalIgnoreCase) >= 0;
    }

    /// <summary>
    /// The text with its spaces made non-breaking, so UI text doesn't wrap inside it.
    /// </summary>
    public static string ToNbs(this string _text)
    {
        return _text.Replace(' ', '\u00A0');
    }

    /// <summary>
    /// Adds each item the list doesn't hold yet.
    /// </summary>
    public static void AddRangeUnique<T>(this List<T> _list, IEnumerable<T> _items)
    {
        foreach (T item in _items)
        {
            _list.AddUnique(item);
        }
    }

    /// <summary>
    /// Puts _newItem where _oldItem is; false when the list doesn't hold _oldItem.
    /// </summary>
    public static bool Replace<T>(this List<T> _list, T _oldItem, T _newItem)
    {
        int index = _list.IndexOf(_oldItem);
        if (index < 0)
        {
            return false;
        }
        _list[index] = _newItem;
        return true;
    }

    /// <summary>
    /// Destroys the objects of the listed components and empties the list.
    /// </summary>
    public static void ClearAndDestroy<T>(this List<T> _list) where T : Component
    {
        foreach (T component in _list)
        {
            if (component != null)
            {
                UnityEngine.Object.Destroy(component.gameObject);
            }
        }
        _list.Clear();
    }
}
