/*
 * Passes input focus to this window when the event system selects it, and removes focus when it is
 * deselected, logging both through the error log.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class WindowSelect : MonoBehaviour, ISelectHandler, IDeselectHandler
{
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void OnDeselect(BaseEventData eventData)
    {
        Debug.LogError("de selected");
        // Focus is tied to this GameObject, so the input control is given the same object on
        // select and on deselect.
        Manager.GetInputControl().LoseFocus(this.gameObject);
    }

    public void OnSelect(BaseEventData eventData)
    {
        Debug.LogError("selected");
        Manager.GetInputControl().SetFocus(this.gameObject);
    }
}
