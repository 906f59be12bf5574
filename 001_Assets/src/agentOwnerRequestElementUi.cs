/*
 * A row that handles one player's request to control an agent class. Its buttons grant control,
 * deny the request, or kick the requestor. Grant and deny are visible only while the local player
 * owns AgentClass, and kick is visible only while the local player has kick authority. Visibility
 * and the title are worked out again every frame in Update and whenever Requestor is set, so they
 * follow changes in ownership and authority. Tooltips are chosen by which button's GameObject is
 * being queried.
 */
using Assets.Scripts.ui;
using UnityEngine;
using UnityEngine.UI;

public class AgentOwnerRequestElementUi : MonoBehaviour, IToolTipQuery
{
    public Text m_RequestorName;
    public PrefabButton m_GrantControlButton;
    public PrefabButton m_DenyButton;
    public PrefabButton m_KickButton;

    IGamePlayer m_Requestor;

    /// <summary>
    /// The local player is looked up on each access rather than cached, so it always follows the
    /// player manager's current local player.
    /// </summary>
    static IGamePlayer LocalPlayer { get { return Manager.ptr.NetworkManager.PlayerManager.GetLocalPlayer(); } }

    public INetworkPlayerManager PlayerManager { get { return Manager.ptr.NetworkManager.PlayerManager; } }

    /// <summary>
    /// Grant, deny, the button visibility and the tooltips all act on this class, so it must be set
    /// to the requested class.
    /// </summary>
    public AgentAI.AgentClass AgentClass { get; set; }

    public IGamePlayer Requestor
    {
        get { return m_Requestor; }
        set
        {
            m_Requestor = value;
            UpdateUi();
        }
    }

    public void Update()
    {
        UpdateUi();
    }

    void UpdateUi()
    {
        UpdateRequestorTitle();
        UpdateKickButton();
        UpdateGrantControlButton();
        UpdateDenyButton();
    }

    void UpdateGrantControlButton()
    {
        m_GrantControlButton.gameObject.SetActive(LocalPlayer.IsOwner(AgentClass));
    }

    void UpdateDenyButton()
    {
        m_DenyButton.gameObject.SetActive(LocalPlayer.IsOwner(AgentClass));
    }

    void UpdateKickButton()
    {
        m_KickButton.gameObject.SetActive(PlayerManager.HasKickAuthority(LocalPlayer));
    }

    void UpdateRequestorTitle()
    {
        // A null requestor leaves the previous title text in place rather than clearing it.
        if (Requestor == null)
        {
            return;
        }
        m_RequestorName.text = string.Format(TextManager.GetLoc("MP_WANTS_CONTROL"), Requestor.PlayerName);
    }

    void Awake()
    {
        m_GrantControlButton.Button.onClick.AddListener(OnGive);
        m_DenyButton.Button.onClick.AddListener(OnDeny);
        m_KickButton.Button.onClick.AddListener(OnKick);
    }

    void OnEnable()
    {
        m_GrantControlButton.ButtonText.text = TextManager.GetLoc("MP_GIVE_CONTROL");
        m_DenyButton.ButtonText.text = TextManager.GetLoc("MP_DENY_CONTROL");
        m_KickButton.ButtonText.text = TextManager.GetLoc("MP_KICK");
    }

    void OnKick()
    {
        Manager.Get().DoKickPlayer(m_Requestor);
    }

    void OnGive()
    {
        LocalPlayer.ClientGrantControl(AgentClass, Requestor);
    }

    void OnDeny()
    {
        LocalPlayer.ClientDenyControl(AgentClass, Requestor);
    }

    public string GetToolTipText(GameObject go)
    {
        if (go == m_DenyButton.gameObject)
        {
            return GetDenyToolTip();
        }
        if (go == m_KickButton.gameObject)
        {
            return GetKickToolTip();
        }
        if (go == m_GrantControlButton.gameObject)
        {
            return GrantControlToolTip();
        }
        // Any other object, such as the name text, gets no tooltip.
        return null;
    }

    string GrantControlToolTip()
    {
        return TextManager.GetLocAndFilter("GRANT_CONTROL_OF", AgentClass, AgentAI.AgentClassName(AgentClass), Requestor.PlayerName);
    }

    string GetKickToolTip()
    {
        return string.Format(TextManager.GetLoc("KICK_PLAYER"), Requestor.PlayerName);
    }

    string GetDenyToolTip()
    {
        // The arguments come in a different order from GrantControlToolTip: the requestor's name
        // comes before the class name.
        return TextManager.GetLocAndFilter("DENY_CONTROL_OF", AgentClass, Requestor.PlayerName, AgentAI.AgentClassName(AgentClass));
    }
}
