/*
 * Menu panel for a multiplayer session with three buttons: OK toggles the main menu, one opens
 * player-name configuration, and one opens the players list. Listeners are attached once in Awake.
 * Each time the panel is enabled, the labels are localised again and the players button's parent
 * is shown only if the local player has kick authority. The panel reports itself available only
 * while multiplayer is active.
 */
using Assets.Scripts.ui.MainMenu;
using UnityEngine;

public class AgentsAssignmentPanelUi : MenuPanelUi
{
    [Tooltip("Ok button")]    
    public PrefabButton m_OkButton;
    [Tooltip("Player name button")]
    public PrefabButton m_PlayerNameButton;
    [Tooltip("Show players ui button")]
    public PrefabButton m_ShowPlayersButton;
    [Tooltip("Parent of show players ui button, hidden when no kick authority")]
    public RectTransform m_ShowPlayersButtonParent;

    public void Awake()
    {
        m_OkButton.Button.onClick.AddListener(OnOk);
        m_PlayerNameButton.Button.onClick.AddListener(OnPlayerName);
        m_ShowPlayersButton.Button.onClick.AddListener(OnPlayers);
    }

    void OnPlayers()
    {
        Manager.GetUIManager().ShowPlayersUi();
    }

    void OnPlayerName()
    {
        Manager.Get().DoConfigurePlayerName();
    }

    protected override void OnMenuPanelEnable()
    {
        base.OnMenuPanelEnable();
        m_OkButton.ButtonText.text = TextManager.GetLoc("BUTTON_OK");
        m_PlayerNameButton.ButtonText.text = TextManager.GetLoc("MULTIPLAYER_PLAYER_NAME");
        // This check runs again on each enable, so a change in kick authority shows up the next
        // time the panel opens.
        m_ShowPlayersButtonParent.gameObject.SetActive(Manager.GetNetworkManager().PlayerManager.HasKickAuthority(Manager.LocalPlayer));
        m_ShowPlayersButton.ButtonText.text = TextManager.GetLoc("SERVER_LIST_PLAYERS");
    }

    public void OnOk()
    {
        Manager.GetUIManager().DoToggleMainMenu();
    }

    public override bool IsAvailable()
    {
        return Manager.GetNetworkManager().IsMultiplayerActive();
    }
}
