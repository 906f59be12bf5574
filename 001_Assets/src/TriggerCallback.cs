using UnityEngine;

/// <summary>
/// Forwards the trigger enter and exit of its collider, as OnTriggerEnterCallback and
/// OnTriggerExitCallback, to another object (its parent when none is set).
/// </summary>
public class TriggerCallback : MonoBehaviour
{
    public Transform m_CallbackObject;

    private GameObject Target
    {
        get { return m_CallbackObject != null ? m_CallbackObject.gameObject : (transform.parent != null ? transform.parent.gameObject : null); }
    }

    void OnTriggerEnter(Collider other)
    {
        Forward("OnTriggerEnterCallback", other);
    }

    void OnTriggerExit(Collider other)
    {
        Forward("OnTriggerExitCallback", other);
    }

    private void Forward(string message, Collider other)
    {
        GameObject target = Target;
        if (target != null)
        {
            target.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
        }
    }
}
