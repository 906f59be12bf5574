/*
 * Drives a scrolling UI list of T from an IListDataSource. Each frame, OnListUpdate compares the
 * displayed elements with the data by count and by Equals, and rebuilds them if they differ or
 * SetDirty was called. Rebuilding clears m_IListUi, creates one element per data item, gives it
 * its data, and makes this list the element's event sink. It can also link keyboard/gamepad
 * navigation up and down. Clicks are reported to ListEvents, and every frame each element's
 * highlight is set from ListEvents' answer. Awake must find the IListUi in children before any
 * other member runs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class ItemScrollListUi<T> : ListUi<T>, IListElementEvents<T>
{
    public UnityEngine.UI.Scrollbar VerticalScrollBar
    {
        get
        {
            // The ScrollRect is looked up among the children on every access; without one, the
            // getter returns null and the setter does nothing.
            return ScrollRect ? ScrollRect.verticalScrollbar : null;
        }
        set
        {
            if (ScrollRect) 
            {
                ScrollRect.verticalScrollbar = value;
            }
        }
    }

    UnityEngine.UI.ScrollRect ScrollRect
    {
        get
        {
            return GetComponentInChildren<UnityEngine.UI.ScrollRect>();
        }
    }

    public bool m_BoolEnableNavigation;

    [Tooltip("Filter next")]
    public PrefabButton m_FilterNext;
    [Tooltip("Filter previous")]
    public PrefabButton m_FilterPrev;
    [Tooltip("Filter title")]
    public Text m_FilterTitle;

    public Text FilterTitle
    {
        get { return m_FilterTitle; }
    }

    public Button FilterNextButton
    {
        get
        {
            return m_FilterNext.Button;
        }
    }

    public Button FilterPrevButton
    {
        get
        {
            return m_FilterPrev.Button;
        }
    }

    public int ItemCount
    {
        get
        {
            // Counts the UI elements, not the data items; the two differ until a rebuild.
            return m_IListUi.Count();
        }
    }

    public Text EmptyListText
    {
        get { return m_EmptyListText; }
        set { m_EmptyListText = value; }
    }

    [Tooltip("Displayed if list has no elements")]
    public Text m_EmptyListText;

    protected IListUi m_IListUi;

    /// <summary>
    /// When false, OnListUpdate still clears the dirty flag, updates the empty text and raises
    /// OnListModified, but the caller must build the elements.
    /// </summary>
    bool m_AutoPopulate = true;

    /// <summary>
    /// True only while PopulateListRoutine runs. OnDisable also clears it, because a routine that
    /// stops early never reaches its own reset.
    /// </summary>
    bool m_BuildingList = false;

    /// <summary>
    /// Forces the next OnListUpdate to rebuild even when the data matches; that update clears it.
    /// </summary>
    protected bool m_Dirty = false;

    public bool AutoPopulate
    {
        get { return m_AutoPopulate; }
        set { m_AutoPopulate = value; }
    }

    protected bool BuildingList
    {
        get { return m_BuildingList; }
        set { m_BuildingList = value; }
    }

    public void SetDirty()
    {
        m_Dirty = true;
    }

    void Awake()
    {
        // Resolved before the ListAwake hook so subclasses can use m_IListUi there.
        m_IListUi = gameObject.GetInterfaceInChildren<IListUi>();
        ListAwake();
    }

    /// <summary>
    /// Rebuilds the whole list in one frame, refreshing the data first. A null DataSource leaves
    /// the current elements untouched.
    /// </summary>
    public void PopulateListUiElements()
    {
        if (DataSource == null)
        {
            return;
        }

        DataSource.RefreshData();

        m_IListUi.ClearList();
        int count = DataSource.Count;
        for (int i = 0; i < count; ++i)
        {
            RectTransform newListElement = m_IListUi.NewListElement();
            ListElementUi<T> listElementUI = newListElement.GetComponent<ListElementUi<T>>();
            listElementUI.SetListElementData(DataSource[i]);
            // Sends the element's clicks and selections back to OnItemClicked and OnItemSelected
            // here.
            listElementUI.ListElementEvents = this;

            listElementUI.gameObject.SetActive(true);

            if (m_BoolEnableNavigation)
            {
                if(listElementUI.Selectable)
                {
                    // Clears any earlier links before this element is chained to its neighbours.
                    listElementUI.Selectable.navigation = new Navigation();
                }

                // Builds a vertical chain. With three items, item 1 links up to 0 and 0 down to 1,
                // then item 2 links up to 1 and 1 down to 2. A single item is both first and last,
                // so it gets no up or down link.
                bool isFirst = i == 0;
            
                if (isFirst && listElementUI.Selectable != null)
                { 
                    listElementUI.Selectable.SetSelectOnUp(null);
                }

                bool isLast = i == (count - 1);
            
                if (isLast && listElementUI.Selectable != null)
                { 
                    listElementUI.Selectable.SetSelectOnDown(null);
                }

                if(!isFirst)
                {
                    // Element i-1 was created earlier in this loop, because the list was cleared
                    // before it started.
                    ListElementUi<T> topListElemenUi = (m_IListUi.GetElement(i - 1)).GetComponent<ListElementUi<T>>();

                    if (listElementUI.Selectable != null && topListElemenUi.Selectable != null)
                    { 
                        listElementUI.Selectable.SetSelectOnUp(topListElemenUi.Selectable);
                    }

                    if (topListElemenUi.Selectable != null && listElementUI.Selectable != null)
                    { 
                        topListElemenUi.Selectable.SetSelectOnDown(listElementUI.Selectable);
                    }
                }
            }

            OnListElementAdded(listElementUI);
        }
    }

    protected void DoPopulateListAsync(bool resume)
    {
        StartCoroutine(PopulateListRoutine(resume));
    }

    /// <summary>
    /// Adds one element per frame. With resume, the existing elements are kept and it appends from
    /// the UI count: 4 shown with 10 items of data adds items 4 to 9 over six frames. If the data
    /// has shrunk below the UI count, nothing is added. Unlike the synchronous path, it sets no
    /// navigation links.
    /// </summary>
    IEnumerator PopulateListRoutine(bool resume)
    {
        if (DataSource == null)
        {
            yield break;
        }
        m_BuildingList = true;

        DataSource.RefreshData();

        int count = DataSource.Count;
        // Read before the optional clear, because clearing would reset the count to zero.
        int startIndex = resume ? m_IListUi.Count() : 0;

        if(!resume)
        {
            m_IListUi.ClearList();
        }

        for (int i = startIndex; i < count; ++i)
        {
            RectTransform newListElement = m_IListUi.NewListElement();
            ListElementUi<T> listElementUI = newListElement.GetComponent<ListElementUi<T>>();
            listElementUI.SetListElementData(DataSource[i]);
            listElementUI.ListElementEvents = this;

            listElementUI.gameObject.SetActive(true);

            OnListElementAdded(listElementUI);
            yield return null;
        }
        m_BuildingList = false;
    }

    public void ClearList()
    {
        m_IListUi.ClearList();
    }

    public void UpdateEmptyText()
    {
        // A null data source counts as empty, so the empty text is shown.
        int size = DataSource == null ? 0 : DataSource.Count;
        if (EmptyListText != null)
        {
            EmptyListText.gameObject.SetActive(size == 0);
        }
    }

    protected virtual void OnListElementAdded(ListElementUi<T> listElementUi)
    {
    }

    /// <summary>
    /// Reports a change when the counts differ or any element's data fails Equals with the item at
    /// the same index. UI [a,b] against data [a,c] fails at index 1. A null source returns false,
    /// so no rebuild is triggered. For reference types without an Equals override, this compares
    /// identity.
    /// </summary>
    bool ModifiedData()
    {
        if (DataSource == null)
        {
            return false;
        }

        if (m_IListUi.Count() != DataSource.Count)
        {
            return true;
        }

        int count = m_IListUi.Count();
        for (int i = 0; i < count; ++i)
        {
            T templatePortraitData = m_IListUi.GetElement(i).GetComponent<ListElementUi<T>>().GetItemData();
            T modelData = DataSource[i];
            if (templatePortraitData.Equals(modelData))
            {
                continue;
            }
            return true;
        }
        return false;
    }

    protected override void OnListUpdate()
    {
        // The dirty flag is cleared before rebuilding. Elements are rebuilt before the empty text
        // and OnListModified, so listeners see the new elements.
        if (ModifiedData() || m_Dirty)
        {
            m_Dirty = false;
            if (AutoPopulate)
            {
                PopulateListUiElements();
            }
            UpdateEmptyText();
            if (ListEvents != null)
            {
                ListEvents.OnListModified();
            }
        }
        // Runs every frame, even without a rebuild, so highlights follow selection changes made
        // elsewhere.
        UpdateSelected();
    }

    protected override void OnListEnable()
    {
        // Data is refreshed before the comparison because ModifiedData does not refresh it;
        // PopulateListUiElements refreshes it again.
        RefreshDataSource();
        if (AutoPopulate && ModifiedData())
        {
            PopulateListUiElements();
        }

        UpdateEmptyText();
    }

    /// <summary>
    /// Calls each element's ListItemUpdate, then the base hook.
    /// </summary>
    public override void UpdateListElements()
    {
        int count = m_IListUi.Count();

        for(int i = 0; i < count; ++i)
        {
            ListElementUi<T> element = m_IListUi.GetElement(i).GetComponent<ListElementUi<T>>();
            element.ListItemUpdate();
        }

        base.UpdateListElements();
    }

    protected void UpdateSelected()
    {
        int count = m_IListUi.Count();

        for (int i = 0; i < count; ++i)
        {
            ListElementUi<T> element = m_IListUi.GetElement(i).GetComponent<ListElementUi<T>>();
            element.SetSelected(IsItemSelected(element.GetItemData()));
        }
    }

    protected bool IsItemSelected(T listItem)
    {
        return ListEvents != null && ListEvents.IsListItemSelected(listItem, this);
    }

    /// <summary>
    /// A click reports the element's data to ListEvents. A navigation select, in OnItemSelected,
    /// instead passes the element's RectTransform to m_IListUi.
    /// </summary>
    public void OnItemClicked(ListElementUi<T> selectedListElement)
    {
        if (ListEvents != null)
        {
            ListEvents.OnItemSelected(selectedListElement.GetItemData(), this);
        }
    }

    public void OnItemSelected(ListElementUi<T> selectedListElement)
    {
        RectTransform selectedRectTransform = selectedListElement.RectTransform;

        m_IListUi.OnItemSelected(selectedRectTransform);
    }

    protected virtual void ListAwake()
    {
    }

    /// <summary>
    /// Checks against the data, not the UI elements; only the upper bound of the index is checked.
    /// </summary>
    public bool IsListItemSelected(int elementIndex)
    {
        if(ListEvents != null && DataSource != null && DataSource.Count > elementIndex)
        {
            T data = DataSource[elementIndex];
            return ListEvents.IsListItemSelected(data, this);
        }
        return false;
    }

    public bool IsFirstElementSelected()
    {
        return IsListItemSelected(0);
    }

    public bool IsLastElementSelected()
    {
        // The Count > 0 guard keeps the index from being -1; IsFirstElementSelected relies on the
        // Count check inside IsListItemSelected.
        return DataSource != null && DataSource.Count > 0 && IsListItemSelected(DataSource.Count - 1);
    }

    protected virtual void OnDisable()
    {
        m_BuildingList = false;
    }

    public RectTransform GetListElement(int i)
    {
        return m_IListUi.GetElement(i);
    }

    public RectTransform GetLastListElement()
    {
        // Passes Count() - 1, so on an empty list it asks m_IListUi for index -1.
        return m_IListUi.GetElement(m_IListUi.Count() - 1);
    }
}
