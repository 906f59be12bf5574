/*
 * Lists save slots for loading or for saving, depending on m_LoadGamePanel, and serves as both the
 * data source and the event sink of its list UI. On each enable it clears the selection, rebuilds
 * the rows from the save slots, sets the button labels and decides which buttons are visible.
 * Selecting a row makes the buttons clickable, and confirming loads or saves that slot. After a
 * save finishes the rows are rebuilt. The panel is offered only outside a multiplayer client
 * session, for a persistent user, while a game is in progress.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.ui.MainMenu;
using UnityEngine;
using UnityEngine.UI;

public class LoadSavePanelUi : MenuPanelUi, IListEvents<SaveGameListElementData>, IListDataSource<SaveGameListElementData>
{
    public UiPrefabContainer m_LoadSaveListContainer;
    [Tooltip("True if used to load game otherwise false")]
    public bool m_LoadGamePanel = true;
    [Tooltip("Maximum supported slots by panel")]
    public int m_MaxSaveSlots = 10;

    /// <summary>
    /// Null means nothing is selected, which keeps both action buttons non-interactable and makes
    /// OnSaveLoadOk do nothing.
    /// </summary>
    protected SaveGameListElementData m_SelectedSaveGame;
    /// <summary>
    /// Cleared and refilled in place by RefreshData; Count, the indexer and Contains read it for
    /// the list UI.
    /// </summary>
    protected List<SaveGameListElementData> m_SaveGameDataList = new List<SaveGameListElementData>();

    public SaveGameListUi SaveGameListUi
    {
        get { return m_LoadSaveListContainer.GetComponentInInstance<SaveGameListUi>(false); }
    }

    public Button LoadSaveButton
    {
        get { return SaveGameListUi.LoadSaveButton; }
    }

    public Button LoadMpButton
    {
        get { return SaveGameListUi.LoadMpButton; }
    }

    public Text LoadSaveButtonText
    {
        get { return SaveGameListUi.LoadSaveButtonText; }
    }

    public Text LoadMpButtonText
    {
        get { return SaveGameListUi.LoadMpButtonText; }
    }

    protected override void MenuPanelAwake()
    {
        LoadSaveButton.onClick.AddListener(OnSaveLoadOk);
        LoadMpButton.onClick.AddListener(OnLoadMp);
        // The panel registers itself as both data source and event target before asking the list
        // to pull its rows.
        SaveGameListUi.DataSource = this;
        SaveGameListUi.ListEvents = this;
        SaveGameListUi.RefreshDataSource();
        base.MenuPanelAwake();
    }

    private void OnLoadMp()
    {
        Manager.ptr.DoLoadMpGame(m_SelectedSaveGame);
    }

    protected override void OnMenuPanelEnable()
    {
        // Clears the selection from an earlier opening before the rows are rebuilt.
        m_SelectedSaveGame = null;
        RefreshData();
        base.OnMenuPanelEnable();
        LoadSaveButtonText.text = m_LoadGamePanel ? TextManager.GetLoc("LOAD_GAME", true, false) : TextManager.GetLoc("SAVE_GAME", true, false);
        LoadMpButtonText.text = TextManager.GetLoc("MENU_MULTIPLAYER_MPHost", true, false);
        UpdateLoadSaveButtons();
    }

    public void OnSaveLoadOk()
    {
        if (m_SelectedSaveGame != null)
        {
            if (m_LoadGamePanel)
            {
                LoadGameSlot(m_SelectedSaveGame.SlotId);
            }
            else
            {
                SaveGameSlot(m_SelectedSaveGame.SlotId);
            }
        }
    }

    public void SaveGameSlot(int slotIndex)
    {
        // A save is refused with a five-second warning while the tutorial is unfinished or
        // AgentsGoodToSave is false.
        if (!ProgressionManager.Get().HasFinishedTutorial())
        {
            Manager.GetUIManager().ShowWarningPopup(TextManager.GetLoc("WARNING_TUTORIAL_SAVE", true, false), 5.0f);
            return;
        }

        if (!AgentAI.AgentsGoodToSave())
        {
            Manager.GetUIManager().ShowWarningPopup(TextManager.GetLoc("WARNING_INDANGER_SAVE", true, false), 5.0f);
            return;
        }

        // Saving starts only while m_ProcessLoading is zero; otherwise the request is dropped
        // without a message.
        if (Manager.GetInputControl().m_ProcessLoading == 0)
        {
            StartCoroutine(WaitForSaveComplete(Manager.ptr.DoSaveGame(slotIndex)));
        }
    }

    private IEnumerator WaitForSaveComplete(Coroutine saveGameRoutine)
    {
        // The list is rebuilt only after the save coroutine ends, so the saved slot shows its new
        // contents.
        yield return saveGameRoutine;

        RefreshData();
    }

    public void LoadGameSlot(int slotIndex)
    {
        Manager.Get().DoLoadSpGame(slotIndex);
    }

    public void OnItemSelected(SaveGameListElementData listItem, ListUi<SaveGameListElementData> sourceList)
    {
        m_SelectedSaveGame = listItem;
        UpdateLoadSaveButtons();
    }

    private void UpdateLoadSaveButtons()
    {
        // The multiplayer load button shows only on the load panel with a multiplayer login; the
        // main button shows on the load panel only for single-player, and always on the save
        // panel.
        SaveGameListUi.LoadMpPrefabButton.gameObject.SetActive(m_LoadGamePanel && LoginPanelUi.MultiPlayer);

		if(m_LoadGamePanel)
		{
			SaveGameListUi.LoadSaveButtonPrefab.gameObject.SetActive(LoginPanelUi.SinglePlayer);
		}
		else
		{
			SaveGameListUi.LoadSaveButtonPrefab.gameObject.SetActive(true);
		}

        bool itemSelected = m_SelectedSaveGame != null;
        // Both buttons share one rule, so they are clickable exactly when a row is selected.
        LoadSaveButton.interactable = itemSelected;
        LoadMpButton.interactable = itemSelected;
    }

    public bool IsListItemSelected(SaveGameListElementData listItem, ListUi<SaveGameListElementData> sourceList)
    {
        return listItem == m_SelectedSaveGame;
    }

    public void OnListModified()
    {
    }

    public int Count
    {
        get { return m_SaveGameDataList.Count; }
    }

    public SaveGameListElementData this[int _index]
    {
        get { return m_SaveGameDataList[_index]; }
    }

    protected bool ShowSlotInList(SaveSlotInfo slot)
    {
        // Non-autosave slots are always listed. An autosave is listed only on the load panel and
        // only when it holds data, so an empty autosave never appears and a filled one is hidden
        // on the save panel.
        if (!slot.IsAutoSave)
        {
            return true;
        }
        return m_LoadGamePanel && !slot.Empty;
    }

    public void RefreshData()
    {
        m_SaveGameDataList.Clear();
        List<SaveSlotInfo> saveSlots = SaveGame.GetSaveSlots();
        foreach (SaveSlotInfo saveSlotInfo in saveSlots)
        {
            if (ShowSlotInList(saveSlotInfo))
            {
                // Each row carries the slot, the panel mode, whether the slot holds data and
                // whether it is the active slot.
                m_SaveGameDataList.Add(new SaveGameListElementData(saveSlotInfo, m_LoadGamePanel, !saveSlotInfo.Empty, SaveGame.IsActive(saveSlotInfo.SlotId)));
            }
        }
    }

    public bool Contains(SaveGameListElementData _t)
    {
        return m_SaveGameDataList.Contains(_t);
    }

    public override bool IsAvailable()
    {
        // Checks run in order: a multiplayer client, then a non-persistent user, each make the
        // panel unavailable; otherwise it depends on whether a game is in progress.
        if (Manager.GetNetworkManager().IsMultiplayerActive() && !Manager.GetNetworkManager().IsMultiplayerServer())
        {
            return false;
        }

        if (SaveGame.CurrentUser != null && SaveGame.CurrentUser.Persistent == false)
        {
            return false;
        }

        return Manager.GetUIManager().GetMainMenuManager().GameInProgress;
    }
}
