/*
 * Flashes a UiFlasher whenever the watched entity's health percentage falls from one frame to the
 * next. Assigning Entity finds its Health component and records a baseline reading. Update then
 * compares each new reading with the previous one and keeps the latest as the new baseline.
 */
using UnityEngine;

public class HealthFlasherUi : MonoBehaviour
{
    [Tooltip("UiFlasher to use for flashing")]
    public UiFlasher m_UiFlasher;

    private float m_OldHealth;
    private Health m_Health;

    private AIEntity m_Entity;
    public AIEntity Entity
    {
        get { return m_Entity; }
        set
        {
            m_Entity = value;
            OnEntityChanged();
        }
    }

    void OnEntityChanged()
    {
        if (Entity != null)
        {
            m_Health = Entity.GetComponent<Health>();
            if (m_Health != null)
            {
                // The baseline is read with argument true, while Update reads with false.
                m_OldHealth = m_Health.GetHealthPercentage(true);
            }
        }
        else
        {
            m_Health = null;
            m_OldHealth = 0;
        }
    }

    void Update()
    {
        // An entity without a Health component leaves m_Health null, so nothing flashes.
        if (m_Health != null)
        {
            float newHealth = m_Health.GetHealthPercentage(false);

            // Example: 0.80 then 0.75 flashes once. A rise or an unchanged value does not flash.
            if (m_OldHealth > newHealth)
            {
                m_UiFlasher.Flash();
            }

            m_OldHealth = newHealth;
        }
    }
}
