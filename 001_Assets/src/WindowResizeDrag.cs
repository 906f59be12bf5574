/*
 * Resizes the parent RectTransform as the pointer drags this element. The pointer delta is scaled
 * by m_ScaleResize, width is kept between 140 and 900 and height between 90 and 600, and then
 * m_TextWindowResize is asked to resize. GetScreenRect gives this element's screen-space bounding
 * box.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class WindowResizeDrag : MonoBehaviour,IBeginDragHandler,IDragHandler,IPointerDownHandler {

    public TextInputEvent m_TextWindowResize;
    public Vector2 m_ScaleResize;

	void Start () {

	}

	void Update () {

	}

    public void OnPointerDown( PointerEventData eventData)
    {
        Debug.Log(" click ");
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
    }

    /// <summary>
    /// The caller passes a four-element array, which is overwritten with the corners' screen
    /// points. A null camera treats world positions as screen positions.
    /// </summary>
    public Rect GetScreenRect(Vector3[] corners)
    {
        RectTransform windowRect = (RectTransform)transform;

        windowRect.GetWorldCorners(corners);

        // Calculate bounding box
        float xmin = Mathf.Infinity;
        float xmax = -Mathf.Infinity;
        float ymin = Mathf.Infinity;
        float ymax = -Mathf.Infinity;

        for (int i = 0; i < 4; ++i)
        {
            Vector3 screenCoord = RectTransformUtility.WorldToScreenPoint(null, corners[i]);
            if (screenCoord.x < xmin)
            {
                xmin = screenCoord.x;
            }
            if (screenCoord.x > xmax)
            {
                xmax = screenCoord.x;
            }
            if (screenCoord.y < ymin)
            {
                ymin = screenCoord.y;
            }
            if (screenCoord.y > ymax)
            {
                ymax = screenCoord.y;
            }

            corners[i] = screenCoord;
        }

        Rect result = new Rect(xmin, ymin, xmax - xmin, ymax - ymin);
        return result;
    }

	
	public void OnDrag(PointerEventData eventData) {
		RectTransform dragRectTransform = transform.parent as RectTransform;
		Vector2 delta;

		// The y delta is negated so that dragging down grows the height. Example: a drag 10 px
		// down with scale (1,1) gives a delta.y of +10.
		delta= new Vector2(eventData.delta.x * m_ScaleResize.x, -eventData.delta.y * m_ScaleResize.y);
		var rect = dragRectTransform.rect;
		var size = rect.size;
		// Stops any further shrink or growth once a limit is passed. One large step can still
		// overshoot, and the clamps below correct that.
		if (size.x < 140.0f && delta.x < 0) delta.x = 0;
		if (size.x > 900.0f && delta.x > 0) delta.x = 0;
		
		if (size.y < 90.0f && delta.y < 0) delta.y = 0;
		if (size.y > 600.0f && delta.y > 0) delta.y = 0;
		
		dragRectTransform.sizeDelta += delta;

		rect = dragRectTransform.rect;
		size = rect.size;
		// Example: width 145 and delta -20 give 125, which is set back to 140.
		if (size.x < 140.0f) dragRectTransform.SetWidth(140);
		if (size.y < 90.0f) dragRectTransform.SetHeight(90);

		rect = dragRectTransform.rect;
		size = rect.size;
		if (size.x > 900.0f) dragRectTransform.SetWidth(900);
		if (dragRectTransform.rect.size.y > 600.0f) dragRectTransform.SetHeight(600);

		if(m_TextWindowResize != null)
			m_TextWindowResize.Resize( );
	}
}
