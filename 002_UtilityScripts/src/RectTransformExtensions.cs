using UnityEngine;

/// <summary>
/// Sizes and screen placement of UI rectangles.
/// </summary>
public static class RectTransformExtensions
{
    private static readonly Vector3[] ms_Corners = new Vector3[4];

    /// <summary>
    /// The rectangle in world space, from its bottom-left to its top-right corner.
    /// </summary>
    public static Rect GetWorldRect(this RectTransform rectTransform)
    {
        rectTransform.GetWorldCorners(ms_Corners);
        Vector3 min = Vector3.Min(ms_Corners[0], ms_Corners[2]);
        Vector3 max = Vector3.Max(ms_Corners[0], ms_Corners[2]);
        return new Rect(min.x, min.y, max.x - min.x, max.y - min.y);
    }

    /// <summary>
    /// True when all four corners are on the screen; without a camera the canvas is in screen space.
    /// </summary>
    public static bool RectOnScreen(this RectTransform rectTransform, Camera camera)
    {
        rectTransform.GetWorldCorners(ms_Corners);
        foreach (Vector3 corner in ms_Corners)
        {
            Vector3 screen = camera != null ? camera.WorldToScreenPoint(corner) : corner;
            if (screen.x < 0f || screen.y < 0f || screen.x > Screen.width || screen.y > Screen.height)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// The part of this rectangle's area that the other covers, 0 to 1.
    /// </summary>
    public static float IntersectionAreaPct(this RectTransform rectTransform, RectTransform other)
    {
        Rect a = rectTransform.GetWorldRect();
        Rect b = other.GetWorldRect();
        float width = Mathf.Min(a.xMax, b.xMax) - Mathf.Max(a.xMin, b.xMin);
        float height = Mathf.Min(a.yMax, b.yMax) - Mathf.Max(a.yMin, b.yMin);
        float area = a.width * a.height;
        return width <= 0f || height <= 0f || area <= 0f ? 0f : width * height / area;
    }

    public static float GetWidth(this RectTransform rectTransform)
    {
        return rectTransform.rect.width;
    }

    public static float GetHeight(this RectTransform rectTransform)
    {
        return rectTransform.rect.height;
    }

    /// <summary>
    /// Width over height, 0 for no height.
    /// </summary>
    public static float GetAspect(this RectTransform rectTransform)
    {
        float height = rectTransform.GetHeight();
        return height == 0f ? 0f : rectTransform.GetWidth() / height;
    }

    public static void SetWidth(this RectTransform rectTransform, float width)
    {
        rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
    }

    public static void SetHeight(this RectTransform rectTransform, float height)
    {
        rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
    }
}
