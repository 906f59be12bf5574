using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Proxies drag input events to a target object's drag handler.
/// </summary>
public class InputProxy : MonoBehaviour, IDragHandler
{
    [Tooltip("Target of input events.")]
    public GameObject m_Target;

    /// <summary>
    /// Object that receives input messages.
    /// </summary>
    protected IDragHandler m_DragHandler;

    /// <summary>
    /// Begin handling.
    /// </summary>
    private void Awake()
    {
        // The handler is resolved once in Awake; changing the target later has no effect.
        m_DragHandler = m_Target.GetInterface<IDragHandler>();
    }

    /// <summary>
    /// Pass the data to the real handler.
    /// </summary>
    /// <param name="eventData"></param>
    public void OnDrag(PointerEventData eventData)
    {
        // If the target has no drag handler, drags are ignored.
        if (m_DragHandler != null)
        {
            m_DragHandler.OnDrag(eventData);
        }
        // if
    }
    // OnDrag
}
