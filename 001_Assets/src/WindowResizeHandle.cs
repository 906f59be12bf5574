/*
 * Resizes a window's RectTransform while a corner handle is dragged, keeping the opposite corner
 * in place. OnBeginDrag caches the canvas camera. Each OnDrag maps the pointer into the parent's
 * space, measures the new size from the fixed opposite edges, clamps it, then sets the position
 * and size. OnEndDrag drops the cached camera.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class WindowResizeHandle : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public enum Corner
    {
        None,
        TopLeft,
        TopRight,
        BottomRight,
        BottomLeft
    }

    public RectTransform m_RectTransform;
    public Corner m_Corner;
    public Vector2 m_MinSize = Vector2.zero;
    /// <summary>
    /// Infinite by default, so size is unbounded unless set.
    /// </summary>
    public Vector2 m_MaxSize = new Vector2(float.PositiveInfinity, float.PositiveInfinity);
    protected Camera m_DragCamera;

    protected Canvas GetCanvas()
    {
        // The nearest Canvas above the window decides which camera converts screen points.
        return m_RectTransform.GetComponentInParent<Canvas>();
    }

    protected Camera GetCamera()
    {
        Canvas canvas = GetCanvas();

        if (canvas)
        {
            return canvas.worldCamera;
        }

        return null;
    }

    private void Awake()
    {
        if (m_RectTransform == null)
        {
            // Without an assigned target, the handle resizes its parent, so it must sit directly
            // under the window.
            m_RectTransform = transform.parent.GetComponent<RectTransform>();
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        m_DragCamera = GetCamera();
    }

    public void OnDrag(PointerEventData eventData)
    {
        RectTransform parentRT = m_RectTransform.parent as RectTransform;
        Vector2 localPointerPosition;
        // A null camera, from a canvas without a world camera, is treated by Unity as screen-space
        // overlay.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(parentRT, eventData.position, m_DragCamera, out localPointerPosition);

        Vector2 oppositeEdge = Vector2.zero;
        oppositeEdge = GetOppositeEdge(oppositeEdge);

        Vector2 newSize = Vector2.zero;
        // The distance from the fixed edge is taken as an absolute value, so dragging past that
        // edge still gives a positive size; it is then clamped to m_MinSize and m_MaxSize.
        newSize.x = Mathf.Clamp(Mathf.Abs(localPointerPosition.x - oppositeEdge.x), m_MinSize.x, m_MaxSize.x);
        newSize.y = Mathf.Clamp(Mathf.Abs(localPointerPosition.y - oppositeEdge.y), m_MinSize.y, m_MaxSize.y);

        Vector2 newPosition = GetNewPosition(oppositeEdge, newSize);

        // Assigning a Vector2 sets local z to 0. The position is set first;
        // SetSizeWithCurrentAnchors then changes sizeDelta, which keeps the pivot where it was
        // just placed.
        m_RectTransform.localPosition = newPosition;
        m_RectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, newSize.x);
        m_RectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, newSize.y);

    }

    /// <summary>
    /// Places the pivot so the fixed edges stay put. For a right corner with pivot x 0.5, a left
    /// edge at -100 and a new width of 300, x = -100 + 150 = 50, spanning -100 to 200. Corner.None
    /// matches no branch, so the result is zero.
    /// </summary>
    private Vector2 GetNewPosition(Vector2 oppositeEdge, Vector2 newSize)
    {
        Vector2 newPosition = Vector2.zero;

        if (m_Corner == Corner.BottomRight || m_Corner == Corner.TopRight)
        {
            newPosition.x = oppositeEdge.x + (m_RectTransform.pivot.x) * newSize.x;
        }

        if (m_Corner == Corner.TopRight || m_Corner == Corner.TopLeft)
        {
            newPosition.y = oppositeEdge.y + (m_RectTransform.pivot.y) * newSize.y;
        }

        if (m_Corner == Corner.BottomLeft || m_Corner == Corner.BottomRight)
        {
            newPosition.y = oppositeEdge.y - (1.0f - m_RectTransform.pivot.y) * newSize.y;
        }

        if (m_Corner == Corner.BottomLeft || m_Corner == Corner.TopLeft)
        {
            newPosition.x = oppositeEdge.x - (1.0f - m_RectTransform.pivot.x) * newSize.x;
        }

        return newPosition;
    }

    /// <summary>
    /// The rect is measured from the pivot, so rect.xMin plus localPosition.x gives the left edge
    /// in parent space. A right corner fixes the left edge, a top corner the bottom edge, and so
    /// on. With Corner.None every coordinate stays zero, so the size is measured from the parent's
    /// origin.
    /// </summary>
    private Vector2 GetOppositeEdge(Vector2 oppositeEdge)
    {
        if (m_Corner == Corner.BottomRight || m_Corner == Corner.TopRight)
        {
            oppositeEdge.x = m_RectTransform.rect.xMin + m_RectTransform.localPosition.x;
        }

        if (m_Corner == Corner.TopRight || m_Corner == Corner.TopLeft)
        {
            oppositeEdge.y = m_RectTransform.rect.yMin + m_RectTransform.localPosition.y;
        }

        if (m_Corner == Corner.BottomLeft || m_Corner == Corner.BottomRight)
        {
            oppositeEdge.y = m_RectTransform.rect.yMax + m_RectTransform.localPosition.y;
        }

        if (m_Corner == Corner.BottomLeft || m_Corner == Corner.TopLeft)
        {
            oppositeEdge.x = m_RectTransform.rect.xMax + m_RectTransform.localPosition.x;
        }
        return oppositeEdge;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        m_DragCamera = null;
    }
}
