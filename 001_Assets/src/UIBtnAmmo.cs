/*
 * Shows ammo as a row of icons. SetAmmoMax activates the first n icons, and SetAmmo gives every
 * icon at index n or higher the inactive sprite name. For example, with a max of 3 and ammo of 1,
 * the first icon is filled and the next two are not.
 */
using UnityEngine;

public class UIBtnAmmo : MonoBehaviour
{
    public UISprite[] m_Sprites;
    private string m_ActiveSpriteName;
    public string m_InactiveSpriteName = "SmallIconCircleThin";

    void Awake()
    {
        // The active name is read from the first sprite before any changes, so m_Sprites needs at
        // least one element.
        m_ActiveSpriteName = m_Sprites[0].spriteName;
        SetAmmoMax(0);
    }

    public void SetAmmoMax(int n)
    {
        for (int i = 0; i < m_Sprites.Length; ++i)
            m_Sprites[i].gameObject.SetActive(n > i);
    }

    public void SetAmmo(int n)
    {
        for (int i = 0; i < m_Sprites.Length; ++i)
            m_Sprites[i].spriteName = n <= i ? m_InactiveSpriteName : m_ActiveSpriteName;
    }
}
