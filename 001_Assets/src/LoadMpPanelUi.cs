/*
 * Multiplayer host panel whose load button starts hosting. It starts a new game when no save is
 * selected, and otherwise loads the selected save's slot. The selection comes from outside through
 * SetSelectedSave, and passing null switches back to a new game.
 */
using Assets.Scripts.ui.MainMenu;
using UnityEngine;

public class LoadMpPanelUi : MenuPanelUi
{
    public PrefabButton m_LoadButton;

    private SaveGameListElementData m_SelectedSaveGame;

    protected override void MenuPanelAwake()
    {
        base.MenuPanelAwake();
        m_LoadButton.Button.onClick.AddListener(OnHost);
    }

    protected override void OnMenuPanelEnable()
    {
        base.OnMenuPanelEnable();
        m_LoadButton.ButtonText.text = TextManager.GetLoc("MENU_MULTIPLAYER_MPHost");
    }

    void OnHost()
    {
        if (m_SelectedSaveGame == null)
        {
            Manager.ptr.DoNewGame();
        }
        else
        {
            Manager.ptr.DoLoadGame(m_SelectedSaveGame.SlotId);
        }
    }

    public void SetSelectedSave(SaveGameListElementData _selectedSaveGame)
    {
        m_SelectedSaveGame = _selectedSaveGame;
    }
}
