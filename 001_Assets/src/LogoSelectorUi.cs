/*
 * Serves the logo sprites loaded by the UI manager as list data for a scroll list of logos.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

public class LogoSelectorUi : ItemScrollListUi<LogoData>, IListDataSource<LogoData>
{
    private Color m_LogoColors = Color.clear;
    private readonly List<LogoData> m_LogoList = new List<LogoData>();

    public Color LogoColors { set { m_LogoColors = value; } get { return m_LogoColors;  } }

    public int Count { get { return m_LogoList.Count; } }

    public LogoData this[int _index]
    {
        get
        {
            return m_LogoList[ _index];
        }
    }

    /// <summary>
    /// Rebuilds the list from scratch on each call, so its order follows LoadLogoSprites and no old
    /// entries remain.
    /// </summary>
    public void RefreshData()
    {
        m_LogoList.Clear();
        Sprite[] spriteList = Manager.GetUIManager().LoadLogoSprites();
        foreach(Sprite sprite in spriteList)
        {
            m_LogoList.Add(new LogoData( sprite ));
        }
    }
}
