/*
 * Keeps named font styles in a list and finds them by linear search, returning the first entry
 * whose id matches or else the default entry.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FontStyleLibrary : MonoBehaviour, IFontStyleLibrary {
    public List<FontStyleEntry> m_FontStyleList;
    public FontStyleEntry m_DefaultFontStyle;
    public List<FontStyleEntry> FontStyleList { get { return m_FontStyleList; } }

    public FontStyleEntry GetFontStyle(string styleId) {
        foreach (FontStyleEntry entry in m_FontStyleList) {
            if (entry.m_Id == styleId) {
                return entry;
            }
        }
        return m_DefaultFontStyle;
    }

    public string GetFontStyleId(int fontStyleIdIndex) {
        // There is no range check: the index must lie in 0..Count-1, or the list indexer throws.
        return m_FontStyleList[fontStyleIdIndex].Id;
    }

    public string[] GetFontStyleIds() {
        string[] fontIds = new string[m_FontStyleList.Count];
        for (int i = 0; i < m_FontStyleList.Count; i++) {
            fontIds[i] = m_FontStyleList[i].m_Id;
        }
        return fontIds;
    }

    public int GetFontStyleIdIndex(string fontId) {
        // Returns -1 for an id that no entry has.
        return Array.FindIndex(GetFontStyleIds(), s => s == fontId);
    }
}
