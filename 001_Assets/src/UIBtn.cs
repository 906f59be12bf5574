using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base UI button functionality.
/// </summary>
public class UIBtn : UIEventListener
{
    private UIOwner m_Owner;
    public List<UISprite> m_Sprites = new List<UISprite>();

    /// <summary>
    /// Set the Owner of the btn.
    /// </summary>
    /// <param name="owner">owner of the button</param>
    public void SetOwner(UIOwner owner)
    {
        m_Owner = owner;
    }

    /// <summary>
    /// OnPress event function.
    /// </summary>
    /// <param name="pressed">the btn is pressed</param>
    public void OnPress(bool pressed)
    {
        // Presses are ignored while the collider is disabled or missing, which is how hidden and
        // greyed-out buttons stop responding.
        if (pressed && IsEnabled())
        {
            // An owner takes the press; without one it goes to the UI manager.
            if (m_Owner != null)
                m_Owner.OnPressHandler(this);
            else
            {
                UIManager uiMan = Manager.GetUIManager();
                uiMan.OnPressHandler(this);
            }
        }
    }

    /// <summary>
    /// OnHover event function.
    /// </summary>
    /// <param name="isOver">the cursor is over the button</param>
    public void OnHover(bool isOver)
    { }

    /// <summary>
    /// Show the UI btn.
    /// </summary>
    public void Show()
    {
        foreach (UISprite sprite in m_Sprites)
            sprite.enabled = true;

        SetEnabled(true);
    }

    /// <summary>
    /// Hide the UI btn.
    /// </summary>
    public void Hide()
    {
        foreach (UISprite sprite in m_Sprites)
            sprite.enabled = false;

        SetEnabled(false);
    }

    /// <summary>
    /// Set state as grayed out.
    /// </summary>
    /// <param name="val">enable/disable state</param>
    public void SetGreyedOut(bool val)
    {
        // Greying out also disables the collider, so a greyed button cannot be pressed.
        SetEnabled(!val);

        foreach (UISprite sprite in m_Sprites)
        {
            sprite.color = !val ? new Color(1f, 1f, 1f, 1f) : new Color(0.25f, 0.25f, 0.25f, 1);
        }
    }

    /// <summary>
    /// Set the enabled state.
    /// </summary>
    /// <param name="val">false/true</param>
    public virtual void SetEnabled(bool val)
    {
        Collider collider = GetComponent<Collider>();

        // Without a collider the button can never be enabled, and IsEnabled stays false.
        if (!collider)
            return;

        if (collider.enabled != val)
            collider.enabled = val;
    }

    /// <summary>
    /// Return if the btn is enabled.
    /// </summary>
    /// <returns>false/true</returns>
    public bool IsEnabled()
    {
        Collider collider = GetComponent<Collider>();
        return collider && collider.enabled;
    }
}
