/*
 * A research menu panel that lists item definitions grouped into slot-type categories, shows the
 * selected item in detail and graph views, and toggles research on it. RefreshData drives
 * everything in order: it rebuilds the active categories (those with at least one item the player
 * has a prototype for or has started or finished researching), pulls the category index back into
 * range, then refreshes the list, whose data source calls DisplayFilter for each item. The list
 * reports selection through IListEvents, and m_CurrentItem is the shared state read by the detail
 * view, the graph, the research button and OnResearch.
 */
using System;
using System.Linq;
using Assets.Scripts.ui.MainMenu;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.ui.Research
{
    public class ItemResearchUi : MenuPanelUi,
        IListEvents<ItemManager.ItemData>
    {
        #region UiFields
        public UiPrefabContainer m_ItemResearchDetail;
        public UiPrefabContainer m_ItemResearchGraphContainer;
        public Text m_DbgMessage;
        public UiPrefabContainer m_ItemResearchListContainer; //ItemDataListUi
        #endregion

        #region State
        /// <summary>
        /// The selected item, or null when the filtered list is empty; only OnItemSelected and
        /// UpdateSelectedItem change it.
        /// </summary>
        private ItemManager.ItemData m_CurrentItem;
        /// <summary>
        /// Rebuilt on every RefreshData and may be empty when no item qualifies for any category.
        /// </summary>
        private ItemTypeFilter[] m_ActiveFilters;
        /// <summary>
        /// Index into m_ActiveFilters, or -1 for no category; ValidateFilter puts it back in range
        /// after the filters are rebuilt.
        /// </summary>
        protected int m_CurrentFilterIndex = -1;
        #endregion

        #region Ui Component Helpers

        public ItemResearchGraphUi ItemResearchGraphUi
        {
            get { return m_ItemResearchGraphContainer.GetComponentInInstance<ItemResearchGraphUi>(true); }
        }

        public ItemResearchDetailUi ItemResearchDetailUi
        {
            get { return m_ItemResearchDetail.GetComponentInInstance<ItemResearchDetailUi>(true); }
        }
        
        public ItemDataListUi ItemResearchListUi
        {
            get { return m_ItemResearchListContainer.GetComponentInInstance<ItemDataListUi>(true); }
        }
        
        public ItemResearchListDataSource ItemDataSource
        {
            // The as-cast yields null if the list uses any other kind of data source.
            get { return ItemResearchListUi.DataSource as ItemResearchListDataSource; }
        }

        public Button FilterPrevious
        {
            get { return ItemResearchListUi.FilterPrevButton; }
        }

        public Button FilterNext
        {
            get { return ItemResearchListUi.FilterNextButton; }
        }

        public Text FilterTitle
        {
            get { return ItemResearchListUi.FilterTitle; }
        }
        #endregion

        public ItemTypeFilter[] ActiveFilters
        {
            get { return m_ActiveFilters; }
        }

        /// <summary>
        /// True when at least one slot in the category has an item with a prototype, started
        /// research or finished research.
        /// </summary>
        private static bool HasFilteredItems(ItemTypeFilter filter)
        {
            return filter.SlotTypes.Any(HasResearchItemsForSlot);
        }

        public Button ResearchButton
        {
            get { return ItemResearchDetailUi.ResearchButton; }
        }

        public Text ResearchButtonText
        {
            get { return ItemResearchDetailUi.ResearchButtonText; }
        }

        protected override void MenuPanelAwake()
        {
            // The list must report selections here before the panel is shown, or m_CurrentItem
            // would never follow clicks.
            ItemResearchListUi.ListEvents = this;
            ResearchButton.onClick.AddListener(OnResearch);
            FilterPrevious.onClick.AddListener(OnFilterPrevious);
            FilterNext.onClick.AddListener(OnFilterNext);
            // Installs DisplayFilter as the data source's predicate, so each list refresh shows
            // only items in the current category.
            ItemDataSource.SetFilter(DisplayFilter);
            base.MenuPanelAwake();
        }

        private void OnFilterPrevious()
        {
            // Stops at 0: pressing previous at index 0 leaves it at 0.
            m_CurrentFilterIndex = Math.Max(0, m_CurrentFilterIndex - 1);
            RefreshData();
            UpdateFilterControls();
        }

        private static bool HasResearchItemsForSlot(ItemSlotTypes slotType)
        {
            // Scans every definition each call, so RefreshData costs one scan per slot in each
            // category.
            return Manager.GetItemManager().m_ItemDefinitions.Any(
                x => (x.PlayerHasPrototype || x.ResearchStarted || x.ResearchComplete) && x.m_Slot == slotType);
        }

        private void OnFilterNext()
        {
            // With 3 active filters, index 2 stays 2 (Min(2, 3)); with none, Count-1 is -1 and Max
            // gives 0, which ValidateFilter in RefreshData resets to -1.
            m_CurrentFilterIndex = Math.Max(0, Math.Min(ActiveFilters.Count() -1, m_CurrentFilterIndex + 1));
            RefreshData();
            UpdateFilterControls();
        }

        private bool DisplayFilter(ItemManager.ItemData itemdata)
        {
            var curFilter = GetCurrentFilter();
            // With no current category every item is rejected, so the list shows its empty text.
            return curFilter != null && curFilter.SlotTypes.Contains(itemdata.m_Slot);
        }

        private ItemTypeFilter GetCurrentFilter()
        {
            // Null for -1 or for an index left over after the active filters shrank.
            return m_CurrentFilterIndex < 0 || m_CurrentFilterIndex >= ActiveFilters.Count()
                ? null
                : ActiveFilters[m_CurrentFilterIndex];
        }

        protected void UpdateDebugMessage()
        {
            if (m_DbgMessage != null)
            {
                // The warning appears only when the debug multiplier is not exactly 1.
                if (DebugOptions.Get().m_DEBUG_ResearchMul != 1.0f)
                {
                    m_DbgMessage.text = String.Format("Warning: debug research multiplier {0:0.00}x enabled", DebugOptions.Get().m_DEBUG_ResearchMul);
                }
                else
                {
                    m_DbgMessage.text = String.Empty;
                }
            }
        }

        protected override void UpdateMenuPanel()
        {
            // The detail view and graph get m_CurrentItem here on every update, even null, rather
            // than at selection time.
            ItemResearchDetailUi.SetItemData(m_CurrentItem);
            ItemResearchGraphUi.ItemData = m_CurrentItem;
            UpdateResearchButton();
            UpdateDebugMessage();
            base.UpdateMenuPanel();
        }

        public void OnItemSelected(ItemManager.ItemData listItem, ListUi<ItemManager.ItemData> sourceList)
        {
            // Only the button is refreshed now; the detail and graph follow on the next
            // UpdateMenuPanel.
            m_CurrentItem = listItem;
            UpdateResearchButton();
        }

        public bool IsListItemSelected(ItemManager.ItemData listItem, ListUi<ItemManager.ItemData> sourceList)
        {
            return m_CurrentItem == listItem;
        }

        public void OnListModified()
        {
            
        }

        protected bool IsResearchingSelected()
        {
            if (m_CurrentItem == null)
                return false;
            // An ID of -1 counts as not being researched, with no item manager query.
            if (m_CurrentItem.m_ID == -1)
                return false;
            return Manager.GetItemManager().IsResearchingItem(m_CurrentItem.m_ID);
        }

        public void OnResearch()
        {
            if (m_CurrentItem.m_ID == -1)
                return;

            // Acts as a toggle: the second argument is 0 when the item is already being researched
            // and 1 otherwise, and the sound plays only when IsMultiplayerServer is true.
            if (IsResearchingSelected())
            {
                if (Manager.GetNetworkManager().IsMultiplayerServer())
                {
                    Manager.GetAudioManager().Play(Manager.GetAudioManager().m_ResearchStop);
                }

                Manager.LocalPlayer.ClientResearchItem(m_CurrentItem.m_ID, 0);
            }
            else
            {
                if (Manager.GetNetworkManager().IsMultiplayerServer())
                {
                    Manager.GetAudioManager().Play(Manager.GetAudioManager().m_ResearchStart);
                }

                Manager.LocalPlayer.ClientResearchItem(m_CurrentItem.m_ID, 1);
            }

            UpdateResearchButton();
        }

        protected void UpdateResearchButton()
        {
            if (m_CurrentItem == null)
            {
                ResearchButtonText.text = String.Empty;
                ResearchButton.interactable = false;
            }
            else
            {
                ResearchButtonText.text = IsResearchingSelected() ? TextManager.GetLoc("PAUSE_RESEARCH") : TextManager.GetLoc("RESEARCH");
                // The button stays usable while research runs so it can pause, even if
                // CanResearchSelected is false then.
                ResearchButton.interactable = CanResearchSelected() || IsResearchingSelected();
            }
        }

        private bool CanResearchSelected()
        {
            if (m_CurrentItem == null) return false;
            return m_CurrentItem.m_ID != -1 && m_CurrentItem.CanBeResearch();
        }

        protected void UpdateSelectedItem()
        {
            RefreshData();
            // If the old selection is gone from the refreshed list, the first item is chosen, or
            // null for an empty list.
            if (m_CurrentItem == null || !ItemResearchListUi.Contains(m_CurrentItem))
            {
                m_CurrentItem = ItemResearchListUi.DataSource.Count == 0
                    ? null
                    : ItemResearchListUi.DataSource[0];
            }
        }

        private void RefreshData()
        {
            // The order matters: the index can only be checked against the rebuilt filters, and
            // the list refresh reads that index through DisplayFilter.
            UdpateActiveFilters();
            ValidateFilter();
            ItemResearchListUi.RefreshDataSource();
        }

        protected override void OnMenuPanelEnable()
        {
            // UpdateSelectedItem refreshes again, so the data is rebuilt twice on enable.
            RefreshData();
            UpdateSelectedItem();
            UpdateResearchButton();
            UpdateFilterControls();
            ItemResearchListUi.EmptyListText.text = TextManager.GetLoc("RESEARCH_NO_PROTOTYPES_LIST");
            base.OnMenuPanelEnable();
        }

        private string GetSelectedFilterText()
        {
            var filter = GetCurrentFilter();
            return filter == null ? String.Empty : TextManager.GetLoc(filter.NameKey);
        }

        private void UpdateFilterControls()
        {
            FilterTitle.text = GetSelectedFilterText();
            // The arrows hide at the ends; with no filters the index is -1, so both HasNext and
            // HasPrevious are false.
            FilterNext.gameObject.SetActive(HasNext());
            FilterPrevious.gameObject.SetActive(HasPrevious());
        }

        private bool HasPrevious()
        {
            return m_CurrentFilterIndex > 0;
        }

        private bool HasNext()
        {
            return m_CurrentFilterIndex < ActiveFilters.Count()-1;
        }

        private void ValidateFilter()
        {
            var activeFilters = ActiveFilters;
            if (m_CurrentFilterIndex >= 0 && m_CurrentFilterIndex < activeFilters.Count())
                return;
            // An index that fell out of range goes back to the first category, not the last: index
            // 2 with only 2 filters becomes 0.
            m_CurrentFilterIndex = !activeFilters.Any() ? -1 : 0;
        }

        protected void UdpateActiveFilters()
        {
            // Keeps the order of AllFilters, so the arrows cycle the categories in that order.
            m_ActiveFilters = ItemTypeFilter.AllFilters.Where(HasFilteredItems).ToArray();
        }

        public override bool IsAvailable()
        {
            // The panel is offered only while a game is in progress.
            return Manager.GetUIManager().GetMainMenuManager().GameInProgress;
        }

        public static Color GetProgressColor(ItemManager.ItemData itemData)
        {
            // Completion comes first, so a finished item never shows the in-progress or paused
            // colour.
            if (itemData.ResearchComplete)
                return SrColors.ResearchComplete;
            return itemData.IsResearching() ? SrColors.ResearchInProgress : SrColors.ResearchPaused;
        }
    }
}
