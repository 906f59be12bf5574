/*
 * Shows the HUD sprite for the entity's current weapon and, if the entity holds an augmentation
 * for that weapon type, the augmentation's sprite; each image is enabled only when it has a
 * sprite.
 */
using UnityEngine;
using UnityEngine.UI;

public class CurrentWeaponIndicatorUi : MonoBehaviour
{
    [Tooltip("Displays the entities currently selected weapon")]
    public Image m_CurrentWeaponImage;

    public Image m_CurrentWeaponAugmentationImage;

    public AIEntity Entity { get; set; }

    public void UpdateActiveWeaponImage()
    {
        Weapon weapon = Entity == null ? null : Entity.GetCurrentWeapon(true);
        if (weapon != null)
        {
            m_CurrentWeaponImage.sprite = Manager.GetWeaponManager().GetHudSprite(weapon.GetWeaponType());

            ItemManager.ItemData weaponUpgrade = Entity.GetItems().GetWeaponAugmentation(weapon.GetWeaponType());
            m_CurrentWeaponAugmentationImage.sprite = weaponUpgrade == null ? null : weaponUpgrade.GetUISprite();
        }
        else
        {
            m_CurrentWeaponImage.sprite = null;
            m_CurrentWeaponAugmentationImage.sprite = null;
        }

        // Disabling the image instead of drawing it empty also covers a weapon type that has no
        // HUD sprite.
        m_CurrentWeaponImage.enabled = m_CurrentWeaponImage.sprite != null;
        m_CurrentWeaponAugmentationImage.enabled = m_CurrentWeaponAugmentationImage.sprite != null;
    }
}
