/*
 * Draws one pip of an ability's ammo display. Each slot stands for a single ammo unit at
 * AbilityAmmoIndex. UpdateAmmoSlot hides the Image when the ability's maximum ammo doesn't reach
 * that index. Otherwise it shows the full or empty sprite, depending on the current count.
 */
using UnityEngine;
using UnityEngine.UI;

public class AgentHudAbilityAmmoSlot : MonoBehaviour
{
    protected Sprite                m_FullSprite;
    protected Sprite                m_EmptySprite;
    /// <summary>
    /// Zero-based position of this pip among the ability's ammo units.
    /// </summary>
    protected int                   m_AbilityAmmoIndex;

    protected Image                 m_Image;

    public Sprite FullSprite
    {
        get 
        { 
            return m_FullSprite; 
        }
        set 
        { 
            m_FullSprite = value; 
        }
    }

    public Sprite EmptySprite
    {
        get 
        { 
            return m_EmptySprite; 
        }
        set 
        { 
            m_EmptySprite = value; 
        }
    }

    public int AbilityAmmoIndex
    {
        get
        {
            return m_AbilityAmmoIndex;
        }
        set
        {
            m_AbilityAmmoIndex = value;
        }
    }

    void Awake()
    {
        m_Image = GetComponent<Image>();
    }

    Image GetImage()
    {
        return m_Image;
    }

    /// <summary>
    /// Example: a max ammo of 3 shows pips 0, 1 and 2 and hides pip 3. A null ability hides the
    /// pip.
    /// </summary>
    bool NeedsAmmoSlot(Ability ability)
    {
        return ability != null && ability.GetMaxAmmo() > AbilityAmmoIndex;
    }

    bool SlotFull(Ability ability)
    {
        // Example: an ammo count of 1 fills only pip 0 (1 >= 0 + 1), so pips 1 and 2 show the
        // empty sprite.
        return ability != null && ability.GetAmmoCount() >= AbilityAmmoIndex + 1;
    }

    /// <summary>
    /// Relies on the Image that Awake cached. The sprite changes only when the pip is visible.
    /// </summary>
    public void UpdateAmmoSlot(Ability ability)
    {
        GetImage().enabled = NeedsAmmoSlot(ability);
        if(GetImage().enabled)
        {
            GetImage().sprite = SlotFull(ability) ?
                m_FullSprite :
                m_EmptySprite;
        }
    }
}
