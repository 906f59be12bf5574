/*
 * Describes one named font setting: a font asset, a size (10 unless set) and a style, looked up by
 * Id. Because it is a class, lookups hand out the shared instance.
 */
using System;
using UnityEngine;

[System.Serializable]
public class FontStyleEntry
{
    public string m_Id;
    public Font m_Font;
    public int m_FontSize = 10;
    public FontStyle m_FontStyle;

    public string Id { get { return m_Id; } set { m_Id = value; } }
    public Font Font { get { return m_Font; } set { m_Font = value; } }
    public int FontSize { get { return m_FontSize; } set { m_FontSize = value; } }
    public FontStyle FontStyle { get { return m_FontStyle; } set { m_FontStyle = value; } }
}
