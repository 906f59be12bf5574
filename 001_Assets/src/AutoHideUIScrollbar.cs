/*
 * Shows or hides a ScrollRect's scrollbars each frame, depending on whether there is anything to
 * scroll. OnEnable wraps each assigned scrollbar in a ScrollbarClass that records whether the bar
 * is currently shown. Update then checks each bar's handle size against a fixed threshold and
 * flips visibility only when it crosses that threshold. When m_AlsoDisableScrolling is set, the
 * ScrollRect's scrolling on that axis is switched on or off along with the bar.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(ScrollRect))]
public class AutoHideUIScrollbar : MonoBehaviour
{
    /// <summary>
    /// Pairs a scrollbar with the visibility this script last gave it, so SetActive is called only
    /// on a change and not every frame.
    /// </summary>
    class ScrollbarClass
    {
        public Scrollbar m_Bar;
        public bool m_Active;
    }

    /// <summary>
    /// Scrollbar.size is the handle's share of the track (0 to 1). A 300-unit viewport over 1000
    /// units of content gives 0.3, so the bar is shown; content that fits gives about 1, so the bar
    /// is hidden.
    /// </summary>
    const float DisableRange = 0.99f;
    public bool m_AlsoDisableScrolling;
    ScrollRect m_ScrollRect;
    ScrollbarClass m_ScrollbarVertical;
    ScrollbarClass m_ScrollbarHorizontal;

    void OnEnable()
    {
        // The component is fetched again on each enable; RequireComponent keeps a ScrollRect on
        // this object.
        m_ScrollRect = gameObject.GetComponent<ScrollRect>();

        if (m_ScrollRect.verticalScrollbar != null)
        {
            // Each bar starts marked with its current visibility, so the first update hides any bar
            // that has nothing to scroll and shows any hidden bar that does.
            m_ScrollbarVertical = new ScrollbarClass { m_Bar = m_ScrollRect.verticalScrollbar, m_Active = m_ScrollRect.verticalScrollbar.gameObject.activeSelf };
        }

        if (m_ScrollRect.horizontalScrollbar != null)
        {
            m_ScrollbarHorizontal = new ScrollbarClass { m_Bar = m_ScrollRect.horizontalScrollbar, m_Active = m_ScrollRect.horizontalScrollbar.gameObject.activeSelf };
        }

        // With neither bar assigned, the script only warns, and every later update does nothing.
        if(m_ScrollbarVertical == null && m_ScrollbarHorizontal == null)
        {
            Debug.LogWarning("Must have a horizontal or vertical scrollbar attached to the Scroll Rect for AutoHideUIScrollbar to work");
        }

        UpdateScrollbarVis();
    }

    void Update()
    {
        UpdateScrollbarVis();
    }

    void UpdateScrollbarVis()
    {
        if (m_ScrollbarVertical != null)
        {
            SetScrollBar(m_ScrollbarVertical, true);
        }

        if (m_ScrollbarHorizontal != null)
        {
            SetScrollBar(m_ScrollbarHorizontal, false);
        }
    }

    /// <summary>
    /// The two strict comparisons leave a size of exactly 0.99 unchanged in either state. The
    /// m_Active check means only a crossing of the threshold reaches SetBar.
    /// </summary>
    void SetScrollBar(ScrollbarClass scrollbar, bool vertical)
    {
        if (scrollbar.m_Active && scrollbar.m_Bar.size > DisableRange)
        {
            SetBar(scrollbar, false, vertical);
        }
        else if (!scrollbar.m_Active && scrollbar.m_Bar.size < DisableRange)
        {
            SetBar(scrollbar, true, vertical);
        }
    }

    void SetBar(ScrollbarClass scrollbar, bool barActive, bool vertical)
    {
        scrollbar.m_Bar.gameObject.SetActive(barActive);
        scrollbar.m_Active = barActive;
        // Scrolling on an axis is changed only when its bar toggles, so this flag has no effect
        // until the next visibility change.
        if (m_AlsoDisableScrolling)
        {
            if (vertical)
            {
                m_ScrollRect.vertical = barActive;
            }
            else
            {
                m_ScrollRect.horizontal = barActive;
            }
        }
    }

}
