using UnityEngine;

/// <summary>
/// Wraps a logo sprite as list item data for the logo list.
/// </summary>
public class LogoData
{
    public Sprite m_Sprite;
    public LogoData(Sprite sprite)
    {
        m_Sprite = sprite;
    }

    public Sprite Sprite { get { return m_Sprite; } }
}
