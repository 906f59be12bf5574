/*
 * Builds the map legend from every DMMapIcon in the scene each time the list is enabled, and
 * serves the rows to the scroll list through Count and the indexer. Icons without a texture or a
 * UID, or whose legend text from the info manager is empty, are skipped. The list is never
 * cleared, so entries persist across enables and only new icon, text and tint combinations are
 * added.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class MapLegendListUi : ItemScrollListUi<MapLegendListData>, IListDataSource<MapLegendListData>, IListEvents<MapLegendListData> 
{
    private readonly List<MapLegendListData> m_MapIconList = new List<MapLegendListData>();

    protected override void OnListEnable()
    {
        base.OnListEnable();
        GenerateMapIconList();
    }

    private void GenerateMapIconList()
    {
        var mapIcons = FindObjectsOfType<DMMapIcon>();
        foreach (var mapIcon in mapIcons)
        {
            var uid = UID.FindUID(mapIcon.transform);
            if (mapIcon.icon == null || uid == null)
            {
                continue;
            }

            // Get the legend description, none, means we do not want it in the legend
            var legendText = Manager.GetInfoManager().GetMapLegendText(uid);
            if (string.IsNullOrEmpty(legendText))
            {
                continue;
            }

            var mapLegendData = new MapLegendListData();
            mapLegendData.m_Icon = mapIcon.icon;
            mapLegendData.m_Color = mapIcon.tint;
            mapLegendData.m_EntryText = legendText;

            // Do not add duplicate entries with the same icon, text and colour

            if (!LegendIconExists(mapLegendData))
            {
                m_MapIconList.Add(mapLegendData);
            }
        }
    }

    private bool LegendIconExists(MapLegendListData mapLegendData)
    {
        // Icons match by texture reference, with equal text and tint; two icons that share a
        // texture but differ in tint give two rows.
        return m_MapIconList.Any(mapLegendListData => mapLegendListData.m_Icon == mapLegendData.m_Icon 
            && mapLegendListData.m_EntryText == mapLegendData.m_EntryText 
            && mapLegendListData.m_Color == mapLegendData.m_Color);
    }

    public int Count
    {
        get { return m_MapIconList.Count; }
    }

    public MapLegendListData this[int _index]
    {
        get { return m_MapIconList[_index]; }
    }

    public void RefreshData()
    {
    }

    public override bool Contains(MapLegendListData _t)
    {
        // List.Contains compares by reference here, since MapLegendListData defines no equality of
        // its own.
        return m_MapIconList.Contains(_t);
    }

    public void OnItemSelected(MapLegendListData listItem, ListUi<MapLegendListData> sourceList)
    {
    }

    public bool IsListItemSelected(MapLegendListData listItem, ListUi<MapLegendListData> sourceList)
    {
        return false;
    }

    public void OnListModified()
    {
    }
}
