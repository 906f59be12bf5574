/*
 * Wires scrollbars found inside two prefab containers into the ScrollRect on the same object
 * during Awake. When auto-hide is on, it shows or hides each container, or a shared target, every
 * frame based on the scrollbar's size. The getters look up a scrollbar once and cache it. Update
 * reads the cached fields directly, so only scrollbars resolved in Awake are affected.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(ScrollRect))]
public class ScrollRectScrollBarUi : MonoBehaviour
{
    public UiPrefabContainer m_VerticalScrollbarContainer;
    public UiPrefabContainer m_HorizontalScrollbarContainer;
    public bool m_AutoHide;
    [Tooltip("If Auto Hide is on then, hide the following otherwise hide the scroll container.")]
    public GameObject m_AutoHideTarget;

    protected ScrollRect m_ScrollRect;
    protected Scrollbar m_VScrollbar;
    protected Scrollbar m_HScrollbar;
    /// <summary>
    /// A size below this means scrolling is needed; for example, 0.5 shows the target and 1 hides
    /// it.
    /// </summary>
    private const float DisableRange = 0.99f;

    ScrollRect ScrollRect
    {
        get { return m_ScrollRect == null ? m_ScrollRect = GetComponent<ScrollRect>() : m_ScrollRect; }
    }

    Scrollbar VScrollBar
    {
        get { return m_VScrollbar == null && m_VerticalScrollbarContainer != null ? m_VScrollbar = m_VerticalScrollbarContainer.GetComponentInInstance<Scrollbar>(true) : m_VScrollbar; }
    }

    Scrollbar HScrollBar
    {
        get { return m_HScrollbar == null && m_HorizontalScrollbarContainer != null ? m_HScrollbar = m_HorizontalScrollbarContainer.GetComponentInInstance<Scrollbar>(true) : m_HScrollbar; }
    }

    private void Awake()
    {
        if (VScrollBar != null)
        {
            ScrollRect.verticalScrollbar = VScrollBar;
        }
        if (HScrollBar != null)
        {
            ScrollRect.horizontalScrollbar = HScrollBar;
        }
    }

    private void Update()
    {
        if (m_AutoHide)
        {
            if (m_VScrollbar != null)
            {
                UpdateScrollBarContainer(m_VerticalScrollbarContainer, m_VScrollbar);
            }
            if (m_HScrollbar != null)
            {
                UpdateScrollBarContainer(m_HorizontalScrollbarContainer, m_HScrollbar);
            }
        }
    }

    private void UpdateScrollBarContainer(UiPrefabContainer scrollBarContainer, Scrollbar scrollbar)
    {
        bool active = scrollbar.size < DisableRange;
        // When m_AutoHideTarget is set, both scrollbars drive the same object, and the horizontal
        // result, applied last in Update, decides its state.
        var target = m_AutoHideTarget == null ? scrollBarContainer.gameObject : m_AutoHideTarget;
        target.SetActive(active);
    }
}
