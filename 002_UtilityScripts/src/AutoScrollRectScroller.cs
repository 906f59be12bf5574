using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Lock a ScrollRect content window to the bottom then slowly move it to the top.
/// </summary>
[RequireComponent(typeof(ScrollRect))]
public class AutoScrollRectScroller : MonoBehaviour
{
    [Tooltip("Pixels per second")]
    public float m_Speed;

    /// <summary>
    /// True from the start of the coroutine, including the wait for content, until the top is
    /// reached.
    /// </summary>
    protected bool m_Scrolling;

    /// <summary>
    /// Unscaled time is true by default so scrolling continues while the game is paused.
    /// </summary>
    public bool m_UnscaledTime = true;

    public bool Scrolling { get { return m_Scrolling; } }

    private ScrollRect ScrollRect
    {
        get
        {
            return GetComponent<ScrollRect>();
        }
    }

    private void OnEnable()
    {
        // A new scroll starts each time the component is enabled, always from the bottom again.
        StartCoroutine(DoScroll());
    }

    private float CurrentTime()
    {
        // Unscaled time keeps scrolling while the time scale is zero.
        return m_UnscaledTime ? Time.unscaledTime : Time.time;
    }

    private IEnumerator DoScroll()
    {
        m_Scrolling = true;
        // Wait for it to be populated with a frame or so...
        yield return this.WaitForActive(ScrollRect.content.gameObject, true);

        // Time is measured from after the wait so the layout of the content is final.
        float startTime = CurrentTime();

        // Content window is moved in local units.
        float scrollRectHeight = GetComponent<RectTransform>().rect.height;

        // Calculate the area beyond the clipping area (in local units).
        float delta = ScrollRect.content.rect.height - scrollRectHeight;

        // Time to move one normalized unit (the area beyond the clipping area) at speed.
        float timeToEnd = delta / m_Speed;

        // Displacement is in share of the area beyond the content area.
        // (Instead of pixels).
        float normalizedDelta = scrollRectHeight / delta;

        // Wherever the end is, farther away than the end we just hide stuff.
        float end = -normalizedDelta;

        // Lock start to the bottom...
        float start = 1 + normalizedDelta;
        // A start above 1 places the content fully below the viewport, so it scrolls in from
        // empty.
        ScrollRect.verticalNormalizedPosition = start;

        // While still in display area...
        while (ScrollRect.verticalNormalizedPosition > end)
        {
            float deltaTime = CurrentTime() - startTime;
            // Position is derived from elapsed time, not accumulated per frame, so frame rate does
            // not change the speed.
            ScrollRect.verticalNormalizedPosition = start - deltaTime / timeToEnd;
            yield return null;
        }
        m_Scrolling = false;
    }
}
