/*
 * Shows the low-ammo marker while the assigned entity reports low ammo and hides it otherwise,
 * including when no entity is set. SetActive is called only when the state actually flips.
 */
using UnityEngine;

public class LowAmmoIndicatorUi : MonoBehaviour
{
    [Tooltip("Enabled when tracked entity has low ammo")]
    public Transform m_LowAmmo;

    public AIEntity Entity { get; set; }

    public void UpdateAmmoIndicator()
    {
        var tracking = Entity;
        if (tracking != null && tracking.HasLowAmmo())
        {
            if (!m_LowAmmo.gameObject.activeSelf)
            {
                m_LowAmmo.gameObject.SetActive(true);
            }
        }
        else if (m_LowAmmo.gameObject.activeSelf)
        {
            m_LowAmmo.gameObject.SetActive(false);
        }
    }
}
