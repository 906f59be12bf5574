/*
 * Stores a list of id and color pairs with linear lookups by id or index; a missing id falls back
 * to a default color, -1 or an empty string.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public struct ColorEntry {
    public string m_Id;
    public Color m_Color;
    public string Id { get { return m_Id; } set { m_Id = value; } }
    public Color Color { get { return m_Color; } set { m_Color = value; } }
}

public class ColorLibrary : MonoBehaviour, IColorLibrary {
    public List<ColorEntry> m_ColorList;
    public Color m_DefaultColor = Color.white;
    public List<ColorEntry> ColorList { get { return m_ColorList; } }

    public Color GetColor(string styleId) {
        // The first entry with a matching id wins, so later duplicates are never returned.
        foreach (ColorEntry entry in m_ColorList) {
            if (entry.m_Id == styleId) {
                return entry.m_Color;
            }
        }
        return m_DefaultColor;
    }

    public string GetColorId(int colorIdIndex) {
        return colorIdIndex < 0 || colorIdIndex >= m_ColorList.Count ? string.Empty : m_ColorList[colorIdIndex].Id;
    }

    public string[] GetColorIds() {
        string[] colorIds = new string[m_ColorList.Count];
        for (int i = 0; i < m_ColorList.Count; i++) {
            colorIds[i] = m_ColorList[i].m_Id;
        }
        return colorIds;
    }

    public int GetColorIdIndex(string colorId) {
        // Null or empty ids give -1 without scanning; otherwise the id array is rebuilt and
        // searched, so the third entry's id gives 2.
        return string.IsNullOrEmpty(colorId) ? -1 : Array.FindIndex(GetColorIds(), s => s == colorId);
    }
}
