/*
 * Scroll list of strings that is also its own data source, exposing Count and an indexer over
 * m_Strings; RefreshData does nothing.
 */
using System.Collections.Generic;
using UnityEngine;

public class StringListUi : ItemScrollListUi<string>, IListDataSource<string>
{
    protected List<string> m_Strings = new List<string>();

    public List<string> Strings
    {
        get { return m_Strings; }
        set { m_Strings = value; }
    }

    public int Count { get { return m_Strings.Count; } }
    public string this[int _index] { get { return m_Strings[_index]; } }

    public void RefreshData()
    {
    }
}
