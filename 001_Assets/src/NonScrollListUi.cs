/*
 * Keeps a list of prefab-instanced UI elements under one content transform, with an optional
 * divider instance placed before every element but the first. NewListElement instantiates the
 * element prefab and hands it to AddListItem, which adds a divider first when the list is not
 * empty. With a divider prefab set there is one divider fewer than elements; without one there are
 * none. RemoveElement destroys an element together with its paired divider, and RemoveAll builds
 * on it. Selecting an item does nothing here, since there is no view to move.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class NonScrollListUi : MonoBehaviour, IListUi
{
    [Tooltip("List Element Prefab")]
    public RectTransform m_ListElement;
    [Tooltip("List divider")]
    public RectTransform m_ListElementDivider;

    [Tooltip("List content (if not specified use RectTransform of game object this component is attached to)")]
    public RectTransform m_ContentTransform;
    readonly List<RectTransform> m_ListElements = new List<RectTransform>();
    readonly List<RectTransform> m_ListElementDividers = new List<RectTransform>();

    #region IListUi Members

    /// <summary>
    /// Falls back to this object's RectTransform when no content transform is assigned, and stores
    /// it in the field so later calls skip the lookup.
    /// </summary>
    protected RectTransform ContentTransform
    {
        get { return m_ContentTransform != null ? m_ContentTransform : m_ContentTransform = GetComponent<RectTransform>(); }
    }

    public List<RectTransform> ListElements { get { return m_ListElements; } }

    public void ClearList()
    {
        DestroyListElementsAndClear(m_ListElements);
        DestroyListElementsAndClear(m_ListElementDividers);
    }

    /// <summary>
    /// Passes every entry's game object to Manager.Destroy, then empties the list; an empty list is
    /// only cleared.
    /// </summary>
    public void DestroyListElementsAndClear(List<RectTransform> list)
    {
        foreach (RectTransform rectTransform in list)
            Manager.Destroy(rectTransform.gameObject);
        list.Clear();
    }

    public RectTransform NewListElement()
    {
        RectTransform newListItem = Instantiate(m_ListElement);
        newListItem.localScale = m_ListElement.localScale;
        AddListItem(newListItem);
        return newListItem;
    }

    public int Count()
    {
        return m_ListElements.Count;
    }

    /// <summary>
    /// Example with three elements and two dividers: removing element 0 takes divider 0, while
    /// removing element 2 finds no divider 2 and takes divider 1. An index outside the element list
    /// throws from the list indexer before anything is destroyed.
    /// </summary>
    public void RemoveElement(int elementIndex)
    {
        Manager.Destroy(m_ListElements[elementIndex].gameObject);
        m_ListElements.RemoveAt(elementIndex);

        // Divider i goes with element i. When no divider has that index, the divider before the
        // element is removed instead.
        int dividerIndex = elementIndex < m_ListElementDividers.Count ? elementIndex : elementIndex - 1;
        if (dividerIndex >= 0 && dividerIndex < m_ListElementDividers.Count)
        {
            Manager.Destroy(m_ListElementDividers[dividerIndex].gameObject);
            m_ListElementDividers.RemoveAt(dividerIndex);
        }
    }

    public bool Contains(Predicate<RectTransform> match)
    {
        return m_ListElements.Any((RectTransform rectTransform) => match(rectTransform));
    }

    public void OnItemSelected(RectTransform selectedListElement)
    {
    }

    public void Show(bool visible)
    {
        gameObject.SetActive(visible);
    }

    public bool Visible()
    {
        return gameObject.activeSelf;
    }

    #endregion

    /// <summary>
    /// Returns null for an index at or past Count instead of throwing.
    /// </summary>
    public RectTransform GetElement(int index)
    {
        if (index < Count())
            return m_ListElements[index];
        return null;
    }

    protected RectTransform GetLastListElement()
    {
        if (Count() > 0)
            return GetElement(Count() - 1);
        return null;
    }

    /// <summary>
    /// The divider is parented before the element, so in sibling order it lands between the
    /// previous element and the new one. Passing false to SetParent keeps the local position,
    /// rotation and scale rather than the world values.
    /// </summary>
    private void AddListItem(RectTransform listItem)
    {
        if (m_ListElements.Count > 0)
            InsertListElementDivider();
        
        listItem.SetParent(ContentTransform, false);
        m_ListElements.Add(listItem);
    }

    private void InsertListElementDivider()
    {
        if (m_ListElementDivider != null)
        {
            RectTransform newListElementDivider = Instantiate(m_ListElementDivider);
            newListElementDivider.localScale = m_ListElementDivider.localScale;
            newListElementDivider.transform.SetParent(ContentTransform, false);
            m_ListElementDividers.Add(newListElementDivider);
        }
    }

    /// <summary>
    /// Walks from the last index down, so a removal never shifts the indices still to be visited.
    /// </summary>
    public void RemoveAll(Predicate<RectTransform> match)
    {
        for (int i = Count() - 1; i >= 0; --i)
        {
            var element = GetElement(i);
            if (match(element))
            {
                RemoveElement(i);
            }
        }
    }
}
