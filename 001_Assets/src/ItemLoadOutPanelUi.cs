/*
 * Base class for loadout pages that pick an item from a filtered list and equip, buy or remove it
 * for the selected agent. On awake it connects the available-items data source to the list. It
 * then builds two info panels from one prefab inside the tabbed compare panel, one for the
 * selected list item and one for the equipped item, and wires the shared action button. UpdateUi
 * is the central refresh: it validates slot and item selection, reloads list data, updates both
 * info panels and the action button, then redraws the list elements. Subclasses supply the slot
 * type, slot index and item filter.
 */
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.ui.MainMenu;
using Assets.Scripts.ui.LoadOut;

public abstract class ItemLoadOutPanelUi : LoadOutPanelUi,
    IListEvents<ItemManager.ItemData>
{
    [Tooltip("Displays info selected item")] public EquipableItemInfoUi m_ItemInfoUiPrefab;
    [Tooltip("Datasource for item list")] public AvailableItemsDataSource m_AvailableItemsDataSource;
    [Tooltip("Where to locate tabbed panel container")] public UiPrefabContainer m_TabbedPanelContainer;
    [Tooltip("Where to locate item list")] public UiPrefabContainer m_ItemListContainer;
    [Tooltip("Slot panel container.")] public UiPrefabContainer m_SlotsContainer;

    protected TabbedComparePanelUi m_TabbedComparePanelUi;

    public TabbedComparePanelUi TabbedComparePanel
    {
        get
        {
            // Found in the tabbed container's instance on first access and cached; ActionButton
            // and the info panel setup both go through it.
            return m_TabbedComparePanelUi != null
                ? m_TabbedComparePanelUi
                : m_TabbedComparePanelUi =
                    m_TabbedPanelContainer.UiPrefabInstance.GetComponentInChildren<TabbedComparePanelUi>();
        }
    }

    public Button ActionButton
    {
        get { return TabbedComparePanel.ActionButton; }
    }

    protected Text m_ActionButtonText;

    public Text ActionButtonText
    {
        get
        {
            return m_ActionButtonText ??
                   (m_ActionButtonText = ActionButton.GetComponentInChildren<Text>());
        }
    }

    public ItemDataListUi ItemListUi
    {
        get
        {
            return m_ItemListUi ??
                   (m_ItemListUi = m_ItemListContainer.UiPrefabInstance.GetComponent<ItemDataListUi>());
        }
    }

    public delegate void SlotSelectedDelegate(ItemSlotTypes itemSlotType, int slotIndex);

    protected EquipableItemInfoUi m_AvailableItemInfoUi;
    protected EquipableItemInfoUi m_CurrentItemInfoUi;

    protected ItemDataListUi m_ItemListUi;
    protected ItemManager.ItemData m_SelectedItem;

    protected override void MenuPanelAwake()
    {
        // ItemFilter is virtual, so a subclass override decides which items the data source keeps.
        m_AvailableItemsDataSource.SetFilter(ItemFilter);

        ActionButton.onClick.AddListener(OnButtonClicked);
        // The list and both info panels must exist before UpdateItemInfoPanel, which writes item
        // details into both panels.
        ConstructList();
        ConstructItemInfoPanels();
        UpdateItemInfoPanel();

        base.MenuPanelAwake();
    }

    private void ConstructItemInfoPanels()
    {
        var availableItemInfoUi = Instantiate(m_ItemInfoUiPrefab);
        var currentItemInfoUi = Instantiate(m_ItemInfoUiPrefab);

        // If either instance is missing, an error is logged and neither field is set; the
        // page-enabled handlers below are attached either way.
        if (availableItemInfoUi == null ||
            currentItemInfoUi == null)
        {
            Debug.LogError("Failed to construct item info panel");
        }
        else
        {
            availableItemInfoUi.transform.SetParent(TabbedComparePanel.Panel1.transform, false);
            currentItemInfoUi.transform.SetParent(TabbedComparePanel.Panel2.transform, false);

            // Both copies take the prefab's own local scale, applied after parenting with
            // worldPositionStays false.
            var availableLocalScale = m_ItemInfoUiPrefab.transform.localScale;
            availableItemInfoUi.transform.localScale = availableLocalScale;
            currentItemInfoUi.transform.localScale = availableLocalScale;

            m_AvailableItemInfoUi = availableItemInfoUi;
            m_CurrentItemInfoUi = currentItemInfoUi;
            m_CurrentItemInfoUi.NoItemTitle = TextManager.GetLoc("NO_ITEM_EQUIPPED");
        }

        // Switching compare pages enables a panel, and each switch re-evaluates the action button,
        // because its label depends on which page is showing.
        TabbedComparePanel.Panel1.MenuPanelEnabledAction += OnInfoPanelEnabled;
        TabbedComparePanel.Panel2.MenuPanelEnabledAction += OnInfoPanelEnabled;
    }

    private void OnInfoPanelEnabled(MenuPanelUi obj)
    {
        UpdateActionButton();
    }

    private void ConstructList()
    {
        ItemListUi.DataSource = m_AvailableItemsDataSource;
        // The list reports selections and asks about highlighting back to this object, which
        // implements IListEvents for item data.
        ItemListUi.m_ListEventsGameObject = gameObject;
    }

    protected virtual bool ItemFilter(ItemManager.ItemData itemData)
    {
        return true;
    }

    protected void UpdateUi()
    {
        // Order matters: slot selection is checked first, list data is refreshed next, and only
        // then is the selected item validated against the refreshed list, before the panels and
        // button that read it are updated.
        ValidateCurrentSlotSelection();
        UpdateItemListData();
        ValidateSelectedItem();
        UpdateItemInfoPanel();
        UpdateActionButton();

        ItemListUi.UpdateListElements();
    }

    protected virtual void ValidateCurrentSlotSelection()
    {
    }

    private void ValidateSelectedItem()
    {
        // An item that is missing or rejected by the current filter is replaced by the first list
        // entry, or by null when the list is empty.
        if (SelectedItem == null ||
            !ItemFilter(SelectedItem))
        {
            SelectedItem = (ItemListUi.DataSource.Count == 0) ? null : ItemListUi.DataSource[0];
        }
    }

    public bool ShowingSelected()
    {
        // Visibility in the hierarchy shows which compare page is open; the action button and the
        // click handler use these two checks to choose between acquiring and removing.
        return m_AvailableItemInfoUi != null && m_AvailableItemInfoUi.gameObject.activeInHierarchy;
    }

    public bool ShowingEquipped()
    {
        return m_CurrentItemInfoUi != null && m_CurrentItemInfoUi.gameObject.activeInHierarchy;
    }

    private void UpdateItemInfoPanel()
    {
        var equippedItem = GetLoadoutMenuManager().GetEquippedItem();
        m_CurrentItemInfoUi.SetItemDetails(equippedItem);
        m_AvailableItemInfoUi.SetItemDetails(SelectedItem);
    }

    protected void UpdateActionButton()
    {
        // Branches are tried in order. If the player does not control the agent, the button is
        // disabled. Equip takes priority over purchase, and both need the selected-item page open.
        // Remove applies only while the equipped page is open. Anything else leaves a blank,
        // disabled button.
        if (!Manager.LocalPlayer.IsController(SelectedAgentClass))
        {
            SetButtonLabel(string.Empty);
            EnableButton(false);
        }
        else if (GetLoadoutMenuManager().CanEquip(m_SelectedItem, GetEquippedItem(), GetSelectedSlotIndex()) && ShowingSelected())
        {
            SetButtonLabel(TextManager.GetLoc("ITEM_EQUIP"));
            EnableButton(true);
        }
        else if (GetLoadoutMenuManager().CanPurchase(m_SelectedItem, GetEquippedItem(), GetSelectedSlotIndex()) && ShowingSelected())
        {
            SetButtonLabel(TextManager.GetLoc("ITEM_PURCHASE"));
            EnableButton(true);
        }
        else if (GetLoadoutMenuManager().CanRemove(GetEquippedItem()) && ShowingEquipped())
        {
            SetButtonLabel(TextManager.GetLoc("ITEM_REMOVE"));
            EnableButton(true);
        }
        else
        {
            SetButtonLabel(string.Empty);
            EnableButton(false);
        }
    }

    public ItemManager.ItemData GetEquippedItem()
    {
        return GetLoadoutMenuManager().GetEquippedItem();
    }

    public abstract int GetSelectedSlotIndex();

    public void OnAquire()
    {
        // AquireItem may equip or buy; the sound and the prototype warning follow only on success,
        // while UpdateUi runs either way to show the result.
        if (GetLoadoutMenuManager().AquireItem(m_SelectedItem, GetSelectedSlotIndex()))
        {
            Manager.GetAudioManager().Play(Manager.GetAudioManager().m_EquipItem);
            if (m_SelectedItem.IsPrototype())
            {
                Manager.GetUIManager()
                    .ShowWarningPopup(TextManager.GetLoc("WARNING_PREFIX") + TextManager.GetLoc("WARNING_EQUIP_PROTOTYPE_POPUP"), 3f);
            }
        }

        UpdateUi();
    }

    public void OnRemove()
    {
        GetLoadoutMenuManager().RemoveItem(GetSelectedItemSlotType(), GetSelectedSlotIndex());
        UpdateUi();
        // After a removal, the equipped page is left only when the slot is now empty, in which
        // case the selected-item page is shown.
        HideEquippedItemIfNotPresent();
    }

    public abstract ItemSlotTypes GetSelectedItemSlotType();

    public virtual void OnItemSelected(ItemManager.ItemData listItem, ListUi<ItemManager.ItemData> sourceList)
    {
        SelectedItem = listItem;
        // Picking a list item always switches to the selected-item page, so the action button can
        // offer equip or purchase.
        TabbedComparePanel.ShowPage(TabbedComparePanel.Panel1);
        UpdateUi();
    }

    public bool IsListItemSelected(ItemManager.ItemData listItem, ListUi<ItemManager.ItemData> sourceList)
    {
        // Reference equality: the list highlights only the entry that is the same ItemData object
        // as the selection.
        return SelectedItem == listItem;
    }

    public void OnListModified()
    {
    }

    public ItemManager.ItemData SelectedItem
    {
        get { return m_SelectedItem; }
        set { m_SelectedItem = value; }
    }

    public override bool IsAgentSelectorEnabled(AgentAI.AgentClass agent)
    {
        // Any agent class with an existing agent is accepted; subclasses can override this to be
        // stricter.
        return AgentAI.GetAgent(agent) != null;
    }

    protected override void OnMenuPanelEnable()
    {
        base.OnMenuPanelEnable();
        // Runs after the base class has picked the agent and updated the preview, so the list and
        // panels reflect that agent.
        UpdateItemListData();
        UpdateUi();
    }

    public void OnButtonClicked()
    {
        var agent = SelectedAgentAi;
        // Nothing is acquired or removed unless the agent is in range of a relay; otherwise a
        // warning popup is shown instead.
        if (agent.IsInRangeOfRelay())
        {
            // The visible compare page decides the action: the selected-item page acquires, and
            // the equipped page removes.
            if (ShowingSelected())
            {
                OnAquire();
            }
            else if (ShowingEquipped())
            {
                OnRemove();
            }
        }
        else
        {
            Manager.GetUIManager()
                .ShowWarningPopup(TextManager.GetLoc("WARNING_PREFIX") + TextManager.GetLoc("WARNING_NEAR_RELAY_BEACON"), 3f);
        }
    }

    private AgentAI.AgentClass SelectedAgentClass
    {
        // Falls back to NONE when no agent is selected.
        get { return SelectedAgentAi != null ? SelectedAgentAi.GetClass() : AgentAI.AgentClass.NONE; }
    }

    private AgentAI SelectedAgentAi
    {
        get { return GetLoadoutMenuManager().GetSelectedAgentAI(); }
    }

    public void UpdateItemListData()
    {
        ItemListUi.DataSource.RefreshData();
    }

    public override void OnAgentSelected(AgentAI.AgentClass agent)
    {
        // Overrides the empty base handler, so choosing an agent refreshes the list, the panels
        // and the wardrobe preview.
        UpdateUi();
        UpdatePreviewModel();
    }

    /// <summary>
    /// For subclasses to call after changing the slot selection; the equipped page is brought
    /// forward when the slot holds an item.
    /// </summary>
    protected virtual void OnSlotSelected()
    {
        UpdateUi();
        ShowEquippedItemIfPresent();
    }

    private void ShowEquippedItemIfPresent()
    {
        if (GetLoadoutMenuManager().GetEquippedItem() != null)
        {
            TabbedComparePanel.ShowPage(TabbedComparePanel.Panel2);
            UpdateActionButton();
        }
    }

    private void HideEquippedItemIfNotPresent()
    {
        if (GetLoadoutMenuManager().GetEquippedItem() == null)
        {
            TabbedComparePanel.ShowPage(TabbedComparePanel.Panel1);
            UpdateActionButton();
        }
    }

    public void SetButtonLabel(string buttonLabel)
    {
        ActionButtonText.text = buttonLabel;
    }

    public void EnableButton(bool buttonEnabled)
    {
        ActionButton.interactable = buttonEnabled;
    }

    protected override void UpdateMenuPanel()
    {
        base.UpdateMenuPanel();
        // The button is re-evaluated on every panel update, so changes reported by the loadout
        // menu manager appear without an explicit refresh.
        UpdateActionButton();
    }
}
