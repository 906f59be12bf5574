/*
 * Drags the parent window by its title bar, moving it by the pointer's movement on each drag event
 * and logging the events.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class WindowTitleDrag : MonoBehaviour, IBeginDragHandler, IDragHandler, IPointerDownHandler
{

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void OnPointerDown(PointerEventData eventData)
    {
        Debug.Log(" click ");
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        Debug.Log(" begin drag ");
    }
    public void OnDrag(PointerEventData eventData)
    {
        Debug.Log(" on drag " + eventData.delta);
        var rt = transform.parent as RectTransform;

        // Adds the pointer's screen-space movement since the last event straight to the parent's
        // anchored position, with no scaling.
        rt.anchoredPosition += new Vector2(eventData.delta.x,eventData.delta.y);
        
        Debug.Log(" rect " + rt.rect + " anchor "  + rt.anchoredPosition);
    }
}
