using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One bar of the entity HUD (energy, health, shield or armor). It follows the values that the
/// target's UID broadcasts and fills its slider with the latest one.
/// </summary>
public class StatusBarUi : MonoBehaviour, ValueListener
{
    public enum StatusBarType
    {
        Energy,
        Health,
        Shield,
        Armor
    }

    [Tooltip("Which value of the target this bar shows")]
    public StatusBarType m_StatusBarType;

    [Tooltip("Filled with the value, 0 to 1")]
    public Slider m_Slider;

    protected Transform m_Target;
    protected int m_BroadcastID = -1;
    protected float m_Value;

    public Transform Target
    {
        get { return m_Target; }
        set
        {
            if (m_Target == value)
            {
                return;
            }
            RemoveListener();
            m_Target = value;
            AddListener();
            UpdateStatusBar(true);
        }
    }

    private void AddListener()
    {
        UID uid = m_Target == null ? null : m_Target.GetComponent<UID>();
        if (uid != null)
        {
            // Same channel names as UIEntityInterface, e.g. "12_SetHealth".
            m_BroadcastID = ValueBroadcaster._AddListener(uid.GetID() + "_Set" + m_StatusBarType, this);
        }
    }

    private void RemoveListener()
    {
        if (m_BroadcastID != -1)
        {
            ValueBroadcaster._RemoveListener(m_BroadcastID, this);
            m_BroadcastID = -1;
        }
        m_Value = 0f;
    }

    void OnDestroy()
    {
        RemoveListener();
    }

    /// <summary>
    /// Shows the last value received, 0 without a target; force writes it even when unchanged.
    /// </summary>
    public void UpdateStatusBar(bool force)
    {
        if (m_Slider == null)
        {
            return;
        }
        if (force || m_Slider.value != m_Value)
        {
            m_Slider.value = m_Value;
        }
    }

    public void ReceiveValueBroadcast(float v, int id)
    {
        if (id == m_BroadcastID)
        {
            m_Value = v;
        }
    }

    public void ReceiveValueBroadcast(int v, int id)
    {
    }

    public void ReceiveValueBroadcast(string v, int id)
    {
    }

    public void ReceiveValueBroadcast(bool v, int id)
    {
    }
}
