/*
 * Scrollable form of the same element-and-divider list, built on a Unity ScrollRect whose content
 * transform receives every instance. It handles mouse-wheel input itself, moves the view to reveal
 * a selected element that lies outside the visible rectangle, and can jump to the bottom after
 * adds. An add only arms the m_ScrollToBottom counter, and the jump happens later in Update.
 * Update also hides the scrollbar handle when the content nearly fits. The ScrollRect and both
 * RectTransforms are looked up on first use and cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// With ExecuteInEditMode, Update and its handle hiding also run in the editor outside play mode.
/// </summary>
[ExecuteInEditMode]
public class ScrollListUi : MonoBehaviour, IScrollHandler, IListUi
{
    [Tooltip("List Element Prefab")]
    public RectTransform m_ListElement;
    [Tooltip("List divider")]
    public RectTransform m_ListElementDivider;
    [Tooltip("Automatically scroll to bottom of list after add")]
    public bool m_AutoScrollToBottom;

    
    /// <summary>
    /// Amount of the 0-to-1 normalized range moved per scroll event; at 0.1, ten events cross the
    /// whole list.
    /// </summary>
    public float m_MouseWheelScrollSpeed = 0.1f;

    [Tooltip("Automatically hide the scroll handle if not required")]
    public bool m_AutoHideHandle = true;

    readonly List<RectTransform> m_ListElements = new List<RectTransform>();
    readonly List<RectTransform> m_ListElementDividers = new List<RectTransform>();

    private ScrollRect m_ScrollRect;
    public ScrollRect ScrollRect
    {
        get { return m_ScrollRect != null ? m_ScrollRect : m_ScrollRect = GetComponent<ScrollRect>(); }
    }

    private RectTransform m_ScrollRectContentTransform;
    protected RectTransform ScrollRectContentTransform
    {
        get { return m_ScrollRectContentTransform != null ? m_ScrollRectContentTransform : m_ScrollRectContentTransform = ScrollRect.content.GetComponent<RectTransform>(); }
    }

    private RectTransform m_ScrollRectTransfrom;
    protected RectTransform ScrollRectTransform
    {
        get { return m_ScrollRectTransfrom != null ? m_ScrollRectTransfrom : m_ScrollRectTransfrom = ScrollRect.GetComponent<RectTransform>(); }
    }

    #region IListUi Members

    /// <summary>
    /// Resets the view to the top once the list is emptied.
    /// </summary>
    public void ClearList()
    {
        DestroyListElementsAndClear(m_ListElements);
        DestroyListElementsAndClear(m_ListElementDividers);

        ScrollToTop();
    }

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
    /// Example with three elements and two dividers: element 0 takes divider 0, and element 2 takes
    /// divider 1. With no divider prefab the divider list is empty, and only the element is
    /// removed.
    /// </summary>
    public void RemoveElement(int elementIndex)
    {
        Manager.Destroy(m_ListElements[elementIndex].gameObject);
        m_ListElements.RemoveAt(elementIndex);

        // Divider i goes with element i; the last element takes the divider before it.
        int dividerIndex = elementIndex < m_ListElementDividers.Count ? elementIndex : elementIndex - 1;
        if (dividerIndex >= 0 && dividerIndex < m_ListElementDividers.Count)
        {
            Manager.Destroy(m_ListElementDividers[dividerIndex].gameObject);
            m_ListElementDividers.RemoveAt(dividerIndex);
        }
    }

    /// <summary>
    /// Moves the view only when the element's top edge is above the scroll rect or its bottom edge
    /// is below it. An element already in view leaves the position unchanged, and the top check is
    /// tried first.
    /// </summary>
    public void OnItemSelected(RectTransform rectTransform)
    {
        if (IsAboveTop(rectTransform))
            ScrollToTop(rectTransform);
        else if (IsBelowBottom(rectTransform))
            ScrollToBottom(rectTransform);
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
    
    private void AddListItem(RectTransform listItem)
    {
        if (m_ListElements.Count > 0)
            InsertListElementDivider();
        
        listItem.SetParent(ScrollRect.content, false);
    // Setting the counter to 2 makes Update jump on its second call after the add, and each
    // further add restarts the count.
    if (m_AutoScrollToBottom) m_ScrollToBottom = 2;
        m_ListElements.Add(listItem);
    }

    private void InsertListElementDivider()
    {
        if (m_ListElementDivider != null)
        {
            RectTransform newListElementDivider = Instantiate(m_ListElementDivider);
            newListElementDivider.localScale = m_ListElementDivider.localScale;
            newListElementDivider.transform.SetParent(ScrollRect.content, false);
            m_ListElementDividers.Add(newListElementDivider);
        }
    }

    /// <summary>
    /// StopMovement cancels any ongoing inertial motion before the step is applied. Positive y
    /// scrolls up toward 1, negative y scrolls down toward 0, and zero does nothing.
    /// </summary>
    public void OnScroll(PointerEventData eventData)
    {
        ScrollRect.StopMovement();

        if (eventData.scrollDelta.y > 0)
            Up();
        else if (eventData.scrollDelta.y < 0)
            Down();
    }

    /// <summary>
    /// Example with speed 0.1: from 0.05 the result is max(-0.05, 0) = 0, so the position stops at
    /// the bottom edge.
    /// </summary>
    private void Down()
    {
        if (ScrollRect.normalizedPosition.y > 0)
            ScrollRect.verticalNormalizedPosition = Math.Max((ScrollRect.verticalNormalizedPosition - m_MouseWheelScrollSpeed), 0.0f);
    }

    private void Up()
    {
        if (ScrollRect.normalizedPosition.y < 1)
            ScrollRect.verticalNormalizedPosition = Math.Min((ScrollRect.verticalNormalizedPosition + m_MouseWheelScrollSpeed), 1.0f);
    }
    /// <summary>
    /// Updates left before a pending jump to the bottom; 0 means none is pending.
    /// </summary>
    protected int m_ScrollToBottom;

    private void Update()
    {
        ScrollListUiUpdate();
    }

    private void ScrollListUiUpdate()
    {
        if (m_ScrollToBottom > 0)
        {
            --m_ScrollToBottom;
            if (m_ScrollToBottom == 0)
            {
                _ScrollToBottom();
            }
        }

        UpdateScrollBar();
    }

    /// <summary>
    /// Scrollbar.size is the visible share of the content, so the handle is hidden once 99 percent
    /// or more fits, for example size 1 when the list is shorter than the view.
    /// </summary>
    private void UpdateScrollBar()
    {
        if (m_AutoHideHandle && ScrollRect.verticalScrollbar != null && ScrollRect.verticalScrollbar.handleRect != null)
        {
            ScrollRect.verticalScrollbar.handleRect.gameObject.SetActive(ScrollRect.verticalScrollbar.size < 0.99);
        }
    }

    protected void _ScrollToBottom()
    {
        ScrollRect.verticalNormalizedPosition = 0;
    }

    public void ScrollToTop()
    {
        ScrollRect.verticalNormalizedPosition = 1;
    }

    /// <summary>
    /// Maps the element's top-left corner from its own local space through world space into the
    /// scroll rect's local space, then compares that y with the scroll rect's top edge.
    /// </summary>
    public bool IsAboveTop(RectTransform rectTransform)
    {
        Matrix4x4 rectTransformToWorldMatrix = rectTransform.localToWorldMatrix;
        var v = new Vector2(rectTransform.rect.xMin, rectTransform.rect.yMax);
        Vector3 vinWorld = rectTransformToWorldMatrix.MultiplyPoint(v);
        Vector3 someVS = ScrollRectTransform.worldToLocalMatrix.MultiplyPoint(vinWorld);
        return someVS.y > ScrollRectTransform.rect.yMax;
    }

    /// <summary>
    /// Uses the same mapping as IsAboveTop, but checks the bottom-left corner against the scroll
    /// rect's bottom edge.
    /// </summary>
    public bool IsBelowBottom(RectTransform rectTransform)
    {
        Matrix4x4 rectTransformToWorldMatrix = rectTransform.localToWorldMatrix;
        var v = new Vector2(rectTransform.rect.xMin, rectTransform.rect.yMin);
        Vector3 vinWorld = rectTransformToWorldMatrix.MultiplyPoint(v);
        Vector3 someVS = ScrollRectTransform.worldToLocalMatrix.MultiplyPoint(vinWorld);
        return someVS.y < ScrollRectTransform.rect.yMin;
    }

    /// <summary>
    /// maxDistance is the scrollable height: content height minus scroll rect height. The target's
    /// vertical offset from the content's first child goes through Utils.Normalize over that range.
    /// The result is subtracted from 1, because 1 is the top, and clamped to 0..1.
    /// </summary>
    public void ScrollToTop(RectTransform rectTransform)
    {
        float maxDistance = ScrollRectContentTransform.rect.height - ScrollRectTransform.rect.height;
        var firstElement = ScrollRectContentTransform.GetChild(0);
        ScrollRect.verticalNormalizedPosition = Mathf.Clamp01(1 - Utils.Normalize(0f, maxDistance, firstElement.localPosition.y - rectTransform.transform.localPosition.y));
    }

    /// <summary>
    /// Without a target this is a plain jump to 0. With a target, the offset is measured from the
    /// last list element and is not inverted, because 0 is the bottom.
    /// </summary>
    public void ScrollToBottom(RectTransform rectTransform = null)
    {
        float maxDistance = ScrollRectContentTransform.rect.height - ScrollRectTransform.rect.height;
        RectTransform lastElement = GetLastListElement();
        if (rectTransform == null)
            ScrollRect.verticalNormalizedPosition = 0;
        else
            ScrollRect.verticalNormalizedPosition = Mathf.Clamp01(Utils.Normalize(0f, maxDistance, rectTransform.transform.localPosition.y - lastElement.localPosition.y));
    }

    /// <summary>
    /// Iterates from the end so removals do not shift indices not yet visited.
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

    public bool Contains(Predicate<RectTransform> match)
    {
        return m_ListElements.Any((RectTransform rectTransform) => match(rectTransform));
    }
}
