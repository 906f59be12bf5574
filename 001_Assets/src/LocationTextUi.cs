/*
 * Shows a location string for a camera position. The progression manager recomputes the string
 * whenever the position is set or the pointer enters or leaves, and the hover state is passed
 * along with the position.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class LocationTextUi : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    protected Text m_Text;
    protected bool m_MouseOver;
    private Vector3 m_CameraWorldPos;
    protected Camera m_Camera;

    public Text LocationText
    {
        get
        {
            // If no Text was assigned, the first Text among the children is found on first use,
            // including inactive ones.
            if (m_Text == null)
            {
                m_Text = gameObject.GetComponentInChildren<Text>(true);
            }

            return m_Text;
        }

        set
        {
            m_Text = value;
        }
    }

    /// <summary>
    /// This property is write-only; setting it refreshes the displayed text immediately.
    /// </summary>
    public Vector3 CameraWorldPos
    {
        set
        {
            m_CameraWorldPos = value;
            UpdateLocationText();
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        m_MouseOver = true;
        UpdateLocationText();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        m_MouseOver = false;
        UpdateLocationText();
    }

    private void UpdateLocationText()
    {
        LocationText.text = Manager.GetProgressionManager().UpdateLocationText(m_CameraWorldPos, m_MouseOver);
    }
}
