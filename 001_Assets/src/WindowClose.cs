/*
 * Passes a button's bool result to m_CloseDelegate, if one is set, then deactivates this game
 * object.
 */
using UnityEngine;

public class WindowClose : MonoBehaviour 
{
    public delegate void OnCloseDelegate(bool _res);

    public OnCloseDelegate m_CloseDelegate = null;

    public void ButtonClicked(bool _status)
    {
        if (m_CloseDelegate != null)
            m_CloseDelegate(_status);
        transform.gameObject.SetActive(false);
    }

}
