using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Yet another scroller. Works mostly with UI elements (not sprites...works with sprites depending on scroll rect usage... which also hides overflow)
///   An element at a time is visibly scrolled and when not overlapping with the scroll rect is disabled (rather than scrolled).
/// <list type="bullet">
/// <item><description>Content transform pivot value (x any, y &lt; 0.5) will enable elements from bottom up .</description></item>
/// <item><description>Comnteus transform pivot value (x any, y &gt;= 0.5) will enable elements from top down.</description></item>
/// </list>
/// Elements have all childDimentions the same at runtime and are hidden rather than destroyedy to save memory. do this. Elements are disabled when outside of the viewport. pecifically: This scroller 
/// enables/disables game objects rather than scrolling them. It is expected that all objects have the same heights and they could be children of the scroll rect.
/// </summary>
public class MultiElementScroller : MonoBehaviour
{
  public ScrollRect m_ScrollRect;

  /// <summary>
  /// Debug.
  /// </summary>
  public float m_VerticalPosition;

  /// <summary>
  /// Convenience.
  /// </summary>
  public RectTransform ScrollRectTransform { get { return m_ScrollRect.GetComponent<RectTransform>(); } }

  /// <summary>
  /// Convenience.
  /// </summary>
  protected RectTransform Content { get { return m_ScrollRect.content; } }

  /// <summary>
  /// Sets the Content pivot y value.
  /// </summary>
  /// <param name="val"></param>
  protected void SetPivotY(float val)
  {
    // Pivot changes only when different, so the content keeps its position when nothing changes.
    if (Content.pivot.y != val)
    {
      // When pivot changes we need to snap the content window to those elements...since otherwise it stays put which hides elements.
      // Not sure the best way to do this but now I'm moving it proportionally to the pivot change, by the height of the content area.
      float diff = val - Content.pivot.y;

      Content.pivot = new Vector2(Content.pivot.x, val);
      // The content is moved by its height times the pivot change so it stays where it was; pivot
      // 0 to 1 on 300 high content moves it up 300.
      ContentAnchoredY = ContentAnchoredY + Content.rect.height * diff;
    } // if
  } // SetPivotY

  /// <summary>
  /// Scroll the given amount of units up or down.
  /// Changes which element is enabled/disabled.
  /// </summary>
  /// <param name="units">&lt; 0 to scroll down &gt; 0 to scroll up.</param>
  public void Scroll(float units)
  {
    if (units != 0)
    {
      ContentAnchoredY = ContentAnchoredY + units;
      UpdateElements();
    } // if
  } // Scroll

  public bool AtTop()
  {
    // Exact float comparisons; these only hold after the clamps set the position directly.
    return ContentAnchoredY == ScrollRectTransform.rect.height;
  } // AtTop

  public bool AtBottom()
  {
    return ContentAnchoredY == 0;
  } // AtBottom

  public float ContentAnchoredY
  {
    get
    {
      return Content.anchoredPosition.y;
    } // get

    set
    {
      Content.anchoredPosition = new Vector2 (Content.anchoredPosition.x, value);
    } // set
  } // ContentAnchoredY

  /// <summary>
  /// Generic hide/show all overlapping elements.
  /// </summary>
  private void UpdateElements()
  {
    // Chain of events is important:
    HideAllNonOverlapping(); // First to include stuff that is *getting* off screen.
    // Hiding first frees space so showing only adds elements that really overlap now.
    ShowAllOverlapping();    // Second to include stuff that is *getting* on screen.
    ClampScrollPos();
  } // UpdateElements

  /// <summary>
  /// Call this after showing the next(s) element so we may reposition the scroll content window.
  /// Technically this violates no-circular dependency because we may show/hide objects and need to scroll.
  /// But I combind showing/hiding with scrolling because we cannot know in advance beause element sizes may vary.
  /// Another way of looking at it: this is not a cyclic dependency because we do not scroll unless shown or hidden elements
  /// require it.
  /// </summary>
  private void ClampScrollPos()
  {
    // Both rects are in world space so content and viewport compare in the same units.
    Rect contentRect = Content.GetWorldRect();
    Rect scrollRect = ScrollRectTransform.GetWorldRect();
    if (contentRect.yMin > scrollRect.yMax)
    {
      // Content wholly above the viewport is pinned with pivot 0 at the viewport height.
      SetPivotY(0);
      ContentAnchoredY = ScrollRectTransform.rect.height;
    } // if
    else if (contentRect.yMax < scrollRect.yMin)
    // The shown content doesn't cover the viewport.
    {
      ClampToBottom();
    } // else if
  } // ClampScrollPos

  /// <summary>
  /// Gee nothin fancy folks just clamp to the bottom.
  /// </summary>
  private void ClampToBottom()
  {
    // Pivot 1 with position 0 anchors the top edge of content to its anchor.
    SetPivotY(1);
    ContentAnchoredY = 0;
  } // ClampToBottom

  /// <summary>
  /// Show all overlapping elements (respecting display order).
  /// </summary>
  private void ShowAllOverlapping()
  {
    if (Content.childCount == 0)
      return;

    // Don't use a for because we are modifying the childs during iteration and those items may have become visible...
    // The extremely unlikely event that the visible items do not cover the viewport area is handled by a Canvas.ForceUpdateCanvases(). 
    while (true)
    {
      Rect contentRect = Content.GetWorldRect();
      Rect scrollRect = ScrollRectTransform.GetWorldRect();

      if (contentRect.yMax < scrollRect.yMax)
      // The shown content doesn't cover the viewport.
      {
        // -1 means nothing is active; the loop then stops, so after HideAll nothing gets shown
        // here.
        int firstVisibleIndex = IndexOfFirstVisible(); // It may initially be -1 but it is filled with at least one hidden item.
        if (firstVisibleIndex == 0 || firstVisibleIndex == -1)
        {
          break;
        } // if

        // Pivot 0 holds the bottom edge so the added element grows the content upward.
        SetPivotY(0);
        Content.GetChild(firstVisibleIndex - 1).gameObject.SetActive(true);
        // Forces layout now so the next pass reads the new content size.
        Canvas.ForceUpdateCanvases();
        continue;
      }

      break;
    } // while

    while(true)
    {
      Rect contentRect = Content.GetWorldRect();
      Rect scrollRect = ScrollRectTransform.GetWorldRect();

      // Adds elements below while the content bottom edge sits inside the viewport.
      if (contentRect.yMin > scrollRect.yMin && contentRect.yMin < scrollRect.yMax)
      // The last pixel of content area is in the viewport.
      {
        int lastVisibleIndex = IndexOfLastVisible();
        if (lastVisibleIndex == Content.childCount - 1)
        {
          break;
        } // if

        // Pivot 1 holds the top edge so the added element grows the content downward.
        SetPivotY(1);
        Content.GetChild(lastVisibleIndex + 1).gameObject.SetActive(true);
        Canvas.ForceUpdateCanvases();
        continue;
      }
      break;
    } // while
  } // ShowAllOverlapping

  /// <summary>
  /// Get index of last visible element or -1.
  /// </summary>
  private int IndexOfLastVisible()
  {
    for (int i = Content.childCount - 1; i >= 0; --i)
    {
      if (Content.GetChild(i).gameObject.activeSelf)
      {
        return i;
      } // if
    } // for
    return -1;
  } // IndexOfLastVisible

  /// <summary>
  /// Get index of first visible element or -1.
  /// </summary>
  private int IndexOfFirstVisible()
  {
    for (int i = 0; i < Content.childCount; ++i)
    {
      if (Content.GetChild(i).gameObject.activeSelf)
      {
        return i;
      } // if
    } // for

    return -1;
  } // IndexOfFirstVisible

  /// <summary>
  /// Hide all elements above and below the viewport.
  /// </summary>
  private void HideAllNonOverlapping()
  {
    Rect scrollRect = ScrollRectTransform.GetWorldRect();
    foreach (RectTransform element in Content)
    {
      Rect elementRect = element.GetWorldRect();
      if (element.gameObject.activeSelf)
      {
        // Element above the viewport.
        if (elementRect.yMin > scrollRect.yMax)
        {
          SetPivotY(0);
          element.gameObject.SetActive(false);
          Canvas.ForceUpdateCanvases();
        } // if
        // Element below the viewport.
        else if (elementRect.yMax < scrollRect.yMin)
        {
          SetPivotY(1);
          element.gameObject.SetActive(false);
          Canvas.ForceUpdateCanvases();
        } // else if
      } // if
    } // foreach
  } // HideAllNonOverlapping

  /// <summary>
  /// Hide all elements and clamp view to the bottom.
  /// </summary>
  public void Reset()
  {
    // Everything is hidden first, so the view restarts empty at the bottom.
    HideAll();
    ClampToBottom();
  } // Reset

  /// <summary>
  /// Hide all elements.
  /// </summary>
  private void HideAll()
  {
    foreach (RectTransform element in Content)
    {
      element.gameObject.SetActive(false);
    }
  } // HideAll
} // MultiElementScroller
