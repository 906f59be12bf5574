/*
 * Drives the multiplayer panel for one agent class. It shows the agent's name, who controls it,
 * the other players asking to control it, a 3D preview of its wardrobe, a request/drop button and
 * a kick button. Network player-manager events only raise a dirty flag, and LateUpdate rebuilds
 * everything at most once per frame, so a burst of events costs one refresh. Listeners are added
 * in OnEnable and removed in OnDisable. Reassigning AgentClass refreshes at once, and
 * GetToolTipText picks a tooltip by comparing the hovered GameObject to the panel's own widgets.
 */
using UnityEngine;
using System.Linq;
using UnityEngine.UI;

public class AgentAssignmentPanelUi : MonoBehaviour, Assets.Scripts.ui.IToolTipQuery 
{
    [Tooltip("Agent class to display panel for")]
    public AgentAI.AgentClass m_AgentClass = AgentAI.AgentClass.NONE;

    [Tooltip("Button used to request or drop control of an agent.")]
    public PrefabButton m_RequestDropButton;

    [Tooltip("Displays any active requests to control the agent.")]
    public ScrollListUi m_ScrollListUi;

    [Tooltip("Displays the agent title")]
    public Text m_AgentLabel;

    [Tooltip("Displays name of current owner")]
    public Text m_OwnerLabel;

    [Tooltip("Displays agent model")]
    public ModelPreviewImage m_ModelPreviewImage;

    [Tooltip("Handles the previewed agent model")]
    public ModelPreviewManager m_ModelPreviewManager;

    [Tooltip("Button to kick player currently occupying this slot")]
    public PrefabButton m_KickButton;

    /// <summary>
    /// Set by the network event handlers and cleared in LateUpdate after one UpdateUi, so several
    /// events within a frame collapse into a single rebuild.
    /// </summary>
    private bool m_UiDirty = false;

    public AgentAI.AgentClass AgentClass
    {
        get { return m_AgentClass; }
        set
        {
            // Reassigning the same class is ignored, so no redundant rebuild happens.
            if (m_AgentClass != value)
            {
                m_AgentClass = value;
                OnAgentClassChanged();
            }
        }
    }

    protected Button KickButton { get { return m_KickButton.Button; } }
    protected Text KickButtonText { get { return m_KickButton.ButtonText; } }

    private Button RequestDropButton { get { return m_RequestDropButton.Button; } }
    private Text RequestDropButtonText { get { return m_RequestDropButton.ButtonText; } }

    private void OnAgentClassChanged()
    {
        UpdateUi();
    }

    public IGamePlayer LocalPlayer { get { return PlayerManager.GetLocalPlayer(); } }

    public INetworkPlayerManager PlayerManager { get { return Manager.ptr.NetworkManager.PlayerManager; } }

    /// <summary>
    /// The m_ModelPreviewManager field is only the template; Awake stores an instantiated copy on
    /// the preview image, and this property always reads and writes that copy.
    /// </summary>
    private ModelPreviewManager ModelPreviewManager
    {
        get { return m_ModelPreviewImage.ModelPreviewManager; }
        set { m_ModelPreviewImage.ModelPreviewManager = value; }
    }

    private AgentAI AgentAI
    {
        // Looked up on every access, so it follows agents being created or destroyed; the Unity
        // null test on it gates the wardrobe and owner checks.
        get { return AgentAI.GetAgent(AgentClass); }
    }

    private Wardrobe AgentWardrobeInstance
    {
        get { return AgentAI ? AgentAI.m_Wardrobe : null; }
    }

    private void Awake ()
    {
        // The preview image and its manager copy start hidden, and ConfigureAgentPreview turns
        // them on only once a wardrobe exists.
        m_ModelPreviewImage.gameObject.SetActive(false);
        ModelPreviewManager = Instantiate(m_ModelPreviewManager);
        ModelPreviewManager.gameObject.SetActive(false);
        RequestDropButton.onClick.AddListener(OnRequestDrop);
        KickButton.onClick.AddListener(OnKick);
    }

    private void OnKick()
    {
        // The kick button is only visible when CanKickPlayer holds, so a click normally targets a
        // non-null controller other than the local player.
        Manager.Get().DoKickPlayer(PlayerManager.GetController(AgentClass));
    }

    private void OnEnable()
    {
        KickButtonText.text = TextManager.GetLoc("MP_KICK");
        // Listeners are registered before the refresh so changes from here on mark the UI dirty,
        // and the immediate UpdateUi catches anything that changed while the panel was disabled.
        RegisterListeners();
        ConfigureAgentPreview();
        UpdateUi();
    }

    private void RegisterListeners()
    {
        INetworkPlayerManager playerManager = Manager.GetNetworkManager().PlayerManager;
        // These two events carry no arguments and bind to DirtyUi directly; the player-typed
        // events go through small wrappers that discard the player.
        playerManager.AiControllerChanged += DirtyUi;
        playerManager.PlayerNameChanged += DirtyUi;
        playerManager.ReadyPlayerAdded += OnReadyPlayerAdded;
        playerManager.PlayerRemoved += OnPlayerRemoved;
    }

    private void LateUpdate()
    {
        if (m_UiDirty)
        {
            UpdateUi();
            m_UiDirty = false;
        }
    }

    private void OnPlayerRemoved(IGamePlayer player)
    {
        DirtyUi();
    }

    private void OnReadyPlayerAdded(IGamePlayer player)
    {
        DirtyUi();
    }

    private void DirtyUi()
    {
        m_UiDirty = true;
    }

    private void ConfigureAgentPreview()
    {
        // UpdateUi can run from the AgentClass setter while the panel is inactive, and this guard
        // skips toggling the preview objects in that state. The wardrobe reference converts to
        // bool through Unity's object test, so both objects are shown only when a live wardrobe
        // exists.
        if (gameObject.activeInHierarchy)
        {
            ModelPreviewManager.gameObject.SetActive(AgentWardrobeInstance);
            m_ModelPreviewImage.gameObject.SetActive(AgentWardrobeInstance);

            if (AgentWardrobeInstance)
            {
                ModelPreviewManager.PreviewWardrobeInstance(AgentWardrobeInstance);
            }
        }
    }

    private void OnDisable()
    {
        // Unity's null test skips hiding when the preview copy is missing or already destroyed.
        if (ModelPreviewManager)
        {
            ModelPreviewManager.gameObject.SetActive(false);
        }
        DeregisterListeners();
    }

    private void DeregisterListeners()
    {
        // While the application is quitting, the network manager is not looked up and the handlers
        // stay subscribed.
        if (!Manager.ApplicationQuitting)
        {
            INetworkPlayerManager playerManager = Manager.GetNetworkManager().PlayerManager;
            playerManager.AiControllerChanged -= DirtyUi;
            playerManager.PlayerNameChanged -= DirtyUi;
            playerManager.ReadyPlayerAdded -= OnReadyPlayerAdded;
            playerManager.PlayerRemoved -= OnPlayerRemoved;
        }
    }

    private void UpdateUi()
    {
        // UpdateRequestDropButton must run before UpdateOwnerTitle, because the owner title reads
        // RequestDropButton.interactable as its signal that the agent exists.
        UpdateAgentLabel();
        UpdateRequestDropButton();
        UpdateOwnerTitle();
        UpdateAgentRequestsList();
        UpdateKickButton();
        ConfigureAgentPreview();
    }

    private void UpdateAgentLabel()
    {
        m_AgentLabel.text = AgentAI.AgentClassName(AgentClass);
    }

    private void UpdateKickButton()
    {
        m_KickButton.gameObject.SetActive(CanKickPlayer());
    }

    /// <summary>
    /// Shows kick only when three conditions all hold: someone controls the agent, the local player
    /// has kick authority, and the controller is not the local player. For example, a host viewing
    /// a slot held by another player sees it, but the same host viewing its own slot does not.
    /// </summary>
    private bool CanKickPlayer()
    {
        IGamePlayer agentOwner = PlayerManager.GetController(AgentClass);

        if (agentOwner == null) return false;
        if (!PlayerManager.HasKickAuthority(LocalPlayer)) return false;
        if (agentOwner == LocalPlayer) return false;

        return true;
    }

    /// <summary>
    /// True only when the agent exists, has a controller and that controller reports owning this
    /// class. A controller without ownership counts as false, which colours the owner label
    /// tertiary and switches the owner tooltip to the default-controller text.
    /// </summary>
    protected bool IsOwner()
    {
        if (AgentAI)
        {
            IGamePlayer agentController = PlayerManager.GetController(AgentClass);
            return agentController != null && agentController.IsOwner(AgentClass);
        }
        return false;
    }

    private void UpdateOwnerTitle()
    {
        // interactable is true only when the agent exists, as set by UpdateRequestDropButton
        // earlier in the same UpdateUi pass.
        if (RequestDropButton.interactable)
        {
            IGamePlayer playerController = PlayerManager.GetController(AgentClass);

            if (playerController == null)
            {
                Debug.LogWarning("The controller for an agent should never by null.");
                m_OwnerLabel.text = "UNASSIGNED";
                m_OwnerLabel.color = SrColors.Tertiary;
            }
            else
            {
                m_OwnerLabel.text = playerController.PlayerName;
                m_OwnerLabel.color = (IsOwner())
                    ? SrColors.Primary
                    : SrColors.Tertiary;
            }
        }
        else
        {
            m_OwnerLabel.text = TextManager.GetLoc("MP_UNAVAILABLE");
            m_OwnerLabel.color = SrColors.Tertiary;
        }
    }

    private void UpdateAgentRequestsList()
    {
        // Both queries are lazy, so they are re-evaluated against current player state each time
        // they are enumerated. The list is reconciled rather than rebuilt: rows whose requestor no
        // longer requests are removed, then rows are added for requestors without one. For
        // example, with requests from A and B and rows for B and C, C is removed, A is added and B
        // is kept.
        var otherPlayersRequestingAgent = PlayerManager.AllPlayers
            .Where(x => x != LocalPlayer && x.HasRequestedAgent(AgentClass));

        m_ScrollListUi.RemoveAll(listElement => !otherPlayersRequestingAgent.Contains(
            listElement.GetComponent<AgentOwnerRequestElementUi>().Requestor));

        var newAgentRequestors = from otherPlayer in otherPlayersRequestingAgent
                                 where !m_ScrollListUi.Contains(listElement =>
                                         listElement.GetComponent<AgentOwnerRequestElementUi>().Requestor == otherPlayer)
                                 select otherPlayer;

        // Enumerating here runs the Contains filter per player, and each new row gets its
        // Requestor assigned before the next player is checked.
        foreach (var newAgentRequestor in newAgentRequestors)
        {
            var agentRequestorListElement = m_ScrollListUi.NewListElement().GetComponent<AgentOwnerRequestElementUi>();
            agentRequestorListElement.Requestor = newAgentRequestor;
            agentRequestorListElement.AgentClass = AgentClass;
        }
    }

    private void OnRequestDrop()
    {
        // A local owner drops control; anyone else toggles a request, so a second click on a
        // pending request cancels it, which matches the cancel label chosen in
        // UpdateRequestDropButton.
        if (LocalPlayer.IsOwner(AgentClass))
        {
            LocalPlayer.ClientDropControl(AgentClass);
        }
        else
        {
            LocalPlayer.ClientToggleRequestedAgent(AgentClass);
        }
    }

    private void UpdateRequestDropButton()
    {
        // Uses GetOwner rather than GetController. The branches are tested in order (no owner,
        // local owner, pending local request, otherwise), and GetRequestDropToolTip follows the
        // same order so the label and tooltip stay matched.
        if (AgentAI.GetAgent(AgentClass))
        {
            RequestDropButton.interactable = true;
            IGamePlayer agentOwner = PlayerManager.GetOwner(AgentClass);

            if (agentOwner == null)
            {
                RequestDropButtonText.text = TextManager.GetLoc("MP_TAKE_CONTROL");
            }
            else if (agentOwner == LocalPlayer)
            {
                RequestDropButtonText.text = TextManager.GetLoc("MP_DROP_CONTROL");
            }
            else if (LocalPlayer.HasRequestedAgent(AgentClass))
            {
                RequestDropButtonText.text = TextManager.GetLoc("MP_CANCEL_CONTROL_REQUEST");
            }
            else
            {
                RequestDropButtonText.text = TextManager.GetLoc("MP_REQUEST CONTROL");
            }
        }
        else
        {
            // With no agent the button is disabled and blank, and the tooltip for it returns null.
            RequestDropButton.interactable = false;
            RequestDropButtonText.text = string.Empty;
        }
    }

    /// <summary>
    /// Matches exact GameObjects; hovering anything else on the panel returns null.
    /// </summary>
    public string GetToolTipText(GameObject go)
    {
        if (go == m_OwnerLabel.gameObject)
        {
            return GetOwnerToolTip();
        }
        else if (go == m_RequestDropButton.gameObject)
        {
            return GetRequestDropToolTip();
        }
        else if (go == m_KickButton.gameObject)
        {
            return GetKickPlayerToolTip();
        }

        return null;
    }

    private string GetKickPlayerToolTip()
    {
        // Reuses the owner label text, so the name shown is whatever the last UpdateUi wrote
        // there.
        return string.Format(TextManager.GetLoc("KICK_PLAYER"), m_OwnerLabel.text);
    }

    private string GetOwnerToolTip()
    {
        if (IsOwner())
        {
            return TextManager.GetLocAndFilter("AGENT_CONTROLLED_BY", AgentClass,
                                                  AgentAI.AgentClassName(AgentClass), m_OwnerLabel.text);
        }
        else
        {
            // When the slot is not owned, the tooltip names the default controller instead of the
            // label text.
            return string.Format(TextManager.GetLoc("AGENT_CONTROL_DEFAULT"), AgentAI.AgentClassName(AgentClass),
                                 PlayerManager.GetDefaultController().PlayerName);
        }
    }

    private string GetRequestDropToolTip()
    {
        if (AgentAI.GetAgent(AgentClass))
        {
            IGamePlayer agentOwner = PlayerManager.GetOwner(AgentClass);

            if (agentOwner == null)
            {
                return TextManager.GetLocAndFilter("TAKE_CONTROL_OF", AgentClass,
                                                      AgentAI.AgentClassName(AgentClass));
            }
            else if (agentOwner == LocalPlayer)
            {
                return TextManager.GetLocAndFilter("DROP_CONTROL_OF", AgentClass,
                                                      AgentAI.AgentClassName(AgentClass));
            }
            else if (LocalPlayer.HasRequestedAgent(AgentClass))
            {
                return TextManager.GetLocAndFilter("CANCEL_REQUEST_OF", AgentClass,
                                                      AgentAI.AgentClassName(AgentClass));
            }
            else
            {
                // Only this branch passes a fourth argument: the current owner's name.
                return TextManager.GetLocAndFilter("REQUEST_CONTROL_FROM",
                                                      AgentClass,
                                                      AgentAI.AgentClassName(AgentClass),
                                                      agentOwner.PlayerName);
            }
        }
        else
        {
            return null;
        }
    }
}
