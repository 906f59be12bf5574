/*
 * Shows one button for each weapon slot of the assigned AIEntity and turns a click into an
 * OnWeaponSelected call with that slot's index. The clicks are wired once in Awake. Assigning
 * AiEntity refreshes the buttons through UpdateUi, and GetToolTipText maps a hovered button back
 * to its weapon.
 */
using Assets.Scripts.ui;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Pop-out of the weapon HUD: one button a weapon of the entity, in weapon order. A click reports
/// the weapon's index.
/// </summary>
public class WeaponFoldoutUi : MonoBehaviour, IToolTipQuery
{
    [Tooltip("One button a weapon index, in order")]
    public Button[] m_WeaponButtons;

    [Tooltip("The weapon's HUD image on each button")]
    public Image[] m_WeaponImages;

    public delegate void WeaponSelectedDelegate(int weaponIndex);

    public event WeaponSelectedDelegate OnWeaponSelected;

    private AIEntity m_AiEntity;

    public AIEntity AiEntity
    {
        get { return m_AiEntity; }
        set
        {
            m_AiEntity = value;
            UpdateUi();
        }
    }

    void Awake()
    {
        for (int i = 0; i < m_WeaponButtons.Length; i++)
        {
            // A copy is taken on each pass because a lambda over i itself would see the loop's
            // final value, so every button would report m_WeaponButtons.Length.
            int weaponIndex = i;
            m_WeaponButtons[i].onClick.AddListener(() => SelectWeapon(weaponIndex));
        }
    }

    private void SelectWeapon(int weaponIndex)
    {
        if (OnWeaponSelected != null)
        {
            OnWeaponSelected(weaponIndex);
        }
    }

    private Weapon GetWeapon(int weaponIndex)
    {
        // Null when no entity or no weapon component is assigned, which hides every button.
        return m_AiEntity && m_AiEntity.m_Weapons ? m_AiEntity.m_Weapons.GetWeapon(weaponIndex) : null;
    }

    /// <summary>
    /// A button shows only for a weapon the entity has; the weapon in hand is not offered.
    /// </summary>
    public void UpdateUi()
    {
        for (int i = 0; i < m_WeaponButtons.Length; i++)
        {
            Weapon weapon = GetWeapon(i);
            m_WeaponButtons[i].gameObject.SetActive(weapon != null);
            if (weapon == null)
            {
                continue;
            }
            // This line runs only when there is a weapon, so m_AiEntity and m_Weapons exist here.
            // The drawn weapon's button stays visible but can't be clicked: with weapon 1 in hand,
            // buttons 0 and 2 stay clickable.
            m_WeaponButtons[i].interactable = m_AiEntity.m_Weapons.GetCurrentWeaponIndex() != i;
            if (i < m_WeaponImages.Length)
            {
                m_WeaponImages[i].sprite = Manager.GetWeaponManager().GetHudSprite(weapon.GetWeaponType());
            }
        }
    }

    public string GetToolTipText(GameObject go)
    {
        for (int i = 0; i < m_WeaponButtons.Length; i++)
        {
            Weapon weapon = GetWeapon(i);
            if (go == m_WeaponButtons[i].gameObject && weapon != null)
            {
                return AgentHudWeaponUi.GetToolTip(m_AiEntity, weapon, true);
            }
        }
        return null;
    }
}
