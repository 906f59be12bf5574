/*
 * Holds one map legend row's label text, icon texture and tint.
 */
using UnityEngine;
using UnityEngine.UI;

public class MapLegendListData
{
    public string m_EntryText;
    public Texture2D m_Icon;
    public Color m_Color;
}
