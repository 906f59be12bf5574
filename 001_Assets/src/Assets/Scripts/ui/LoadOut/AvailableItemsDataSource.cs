using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.ui.LoadOut
{
    // Data source of all available items for a given slot
    public class AvailableItemsDataSource : MonoBehaviour, IListDataSource<ItemManager.ItemData>
    {
        // Delegate that specifies display criteria
        private FilterDelegate m_FilterDelegate;

        protected List<ItemManager.ItemData> m_AvailableItems = new List<ItemManager.ItemData>();

        private List<ItemManager.ItemData> GetAvailableItemsList()
        {
            return m_AvailableItems;
        }

        private void UpdateAvailableItemsList()
        {
            // Cleared first, so a missing item manager leaves an empty list instead of stale
            // items.
            m_AvailableItems.Clear();

            // Get the item database
            ItemManager itemManager = Manager.GetItemManager();
            if (itemManager == null)
                return;

            // The filter is applied when the list is rebuilt, so a new filter has no effect until
            // RefreshData is called.
            foreach (var item in itemManager.m_ItemDefinitions.Where(i => DisplayInList(i)))
                m_AvailableItems.Add(item);
        }

        // Given an item, calls the Display delegate to determine if the item should be displayed in the list
        private bool DisplayInList(ItemManager.ItemData itemData)
        {
            // No filter means every item definition is listed.
            return m_FilterDelegate == null || m_FilterDelegate(itemData);
        }

        // Sets a filter for Item Display. Pass in null to remove item filtering
        public void SetFilter(FilterDelegate filterDelegate)
        {
            m_FilterDelegate = filterDelegate;
        }

        // Gets the list size.
        public int Count
        {
            get
            {
                return GetAvailableItemsList().Count;
            }
        }

        // Gets the list element.
        public ItemManager.ItemData this[int _index]
        {
            get
            {
                // Index must be below Count from the last refresh, or the list throws.
                return GetAvailableItemsList()[_index];
            }
        }

        // Updates the list source in the inner list.
        public void RefreshData()
        {
            UpdateAvailableItemsList();
        }

        // Does the list contains the item.
        public bool Contains(ItemManager.ItemData _t)
        {
            // Checks only the list built at the last refresh, not the full item database.
            return GetAvailableItemsList().Contains(_t);
        }

        protected LoadoutMenuManager GetLoadoutMenuManager()
        {
            return Manager.GetUIManager().GetMainMenuManager().GetLoadoutMenuManager();
        }
    }
}
