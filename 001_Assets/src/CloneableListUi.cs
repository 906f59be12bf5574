/*
 * Supplies the clone manager's cloneables to the generic scroll list; CloneableListUi adds nothing
 * to ItemScrollListUi. CloneablesDataSource keeps its own list, which RefreshData clears and
 * refills. Because DisplayInList accepts every entry, the list mirrors the manager's. Count,
 * indexing and Contains read only the copy from the last refresh.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CloneableListUi : ItemScrollListUi<CloneableData>
{
    
}

public class CloneablesDataSource : MonoBehaviour, IListDataSource<CloneableData>
{
    private readonly List<CloneableData> m_CloneableDataList = new List<CloneableData>();

    protected internal List<CloneableData> CloneableDataList => m_CloneableDataList;

    private void UpdateCloneableList()
    {
        CloneableDataList.Clear();

        // Without a clone manager the list stays empty after the clear instead of holding stale
        // entries.
        if (Manager.GetCloneManager() == null) return;

        foreach (CloneableData cloneableData in Manager.GetCloneManager().GetCloneableDataList().Where(DisplayInList))
        {
            CloneableDataList.Add(cloneableData);
        }
    }

    // ReSharper disable once InconsistentNaming
    private bool DisplayInList(CloneableData cloneableData)
    {
        return true;
    }

    // IListDataSource impl
    public int Count => CloneableDataList.Count;

    public CloneableData this[int _index] => CloneableDataList[_index];

    public void RefreshData()
    {
        UpdateCloneableList();
    }

    public bool Contains(CloneableData _t)
    {
        return CloneableDataList.Contains(_t);
    }
}
