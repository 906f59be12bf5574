/*
 * Keeps m_Indicator active while the assigned AIEntity's weapon component reports a weapon out. It
 * refreshes on that component's OnWeaponOut and OnWeaponAway events and whenever it is enabled.
 */
using UnityEngine;

/// <summary>
/// Shows its indicator while the entity has a weapon drawn.
/// </summary>
public class WeaponOutIndicator : MonoBehaviour
{
    [Tooltip("Active while the entity has a weapon out")]
    public GameObject m_Indicator;

    private AIEntity m_AIEntity;

    public AIEntity AIEntity
    {
        get { return m_AIEntity; }
        set
        {
            // Returning on an unchanged entity keeps the handlers from being added twice.
            // Deregister must run before the field changes so the old entity stops calling this
            // handler.
            if (m_AIEntity == value)
            {
                return;
            }
            Deregister();
            m_AIEntity = value;
            Register();
            UpdateIndicator();
        }
    }

    private void Register()
    {
        if (m_AIEntity && m_AIEntity.m_Weapons)
        {
            m_AIEntity.m_Weapons.OnWeaponOut += UpdateIndicator;
            m_AIEntity.m_Weapons.OnWeaponAway += UpdateIndicator;
        }
    }

    private void Deregister()
    {
        if (m_AIEntity && m_AIEntity.m_Weapons)
        {
            m_AIEntity.m_Weapons.OnWeaponOut -= UpdateIndicator;
            m_AIEntity.m_Weapons.OnWeaponAway -= UpdateIndicator;
        }
    }

    void OnEnable()
    {
        UpdateIndicator();
    }

    void OnDestroy()
    {
        Deregister();
    }

    private void UpdateIndicator()
    {
        if (m_Indicator != null)
        {
            // The indicator is inactive when there is no entity or no weapon component.
            m_Indicator.SetActive(m_AIEntity && m_AIEntity.m_Weapons && m_AIEntity.m_Weapons.HasWeaponOut());
        }
    }
}
