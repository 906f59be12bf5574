using System;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// A user's company look (colour and logo) and the game play options they start games with; saved
/// with the user.
/// </summary>
public class UserConfiguration
{
    /// <summary>
    /// Raised when any user's logo or colour changes.
    /// </summary>
    public static event Action LogoChangedEvent;

    public Color m_UserColor = Color.clear;
    public string m_Logo = string.Empty;

    public bool IronmanMode;
    public bool UberDamage;
    public bool RealtimeWithPause;
    public bool SupportTeam;

    [XmlIgnore]
    public Color UserColor
    {
        get { return m_UserColor; }
        set
        {
            m_UserColor = value;
            RaiseLogoChanged();
        }
    }

    /// <summary>
    /// Name of the logo sprite, as the UI manager loads it.
    /// </summary>
    [XmlIgnore]
    public string Logo
    {
        get { return m_Logo; }
        set
        {
            m_Logo = value ?? string.Empty;
            RaiseLogoChanged();
        }
    }

    public Sprite LogoSprite
    {
        get { return string.IsNullOrEmpty(m_Logo) ? null : Manager.GetUIManager().LoadLogoSprite(m_Logo); }
    }

    /// <summary>
    /// Both a colour and a logo have been chosen.
    /// </summary>
    public bool IsComplete()
    {
        return m_UserColor != Color.clear && !string.IsNullOrEmpty(m_Logo);
    }

    private static void RaiseLogoChanged()
    {
        if (LogoChangedEvent != null)
        {
            LogoChangedEvent();
        }
    }
}
