/*
 * Drives a portrait widget for one agent class. Each frame it looks up the agent for that class
 * and points the tracker icon and live portrait at it. It also rechecks whether the agent is
 * selected, and only a change in selection rewrites the indicator objects. Selection comes from
 * injected selector events if present, else from the loadout menu or in-game selection. While
 * enabled, the widget listens for controller changes so the indicators also refresh when control
 * of the agent moves between local and remote. Assigning AgentClass reconfigures everything at
 * once, including the health flasher.
 */
using Assets.Scripts.ui;
using Assets.Scripts.ui.LoadOut;
using Assets.Scripts.ui.Map;
using Assets.Scripts.ui.MainMenu;
using UnityEngine;

public class AgentPortraitUi : MonoBehaviour, IToolTipQuery, IAgentClass
{

    public AgentAI.AgentClass m_AgentClass;

    [Tooltip("Determine if agent is selected in loadout otherwise use game selection")]
    public bool m_LoadOutSelection;

    
    [Tooltip("When agent takes damage flash portrait using UiFlasher (optional)")]
    public HealthFlasherUi m_HealthFlasher;

    [Tooltip("Enabled when target is deselected")]
    public Transform m_DeselectedObject;

    [Tooltip("Displays a live render texture as portrait, requires a material with masking shader")]
    public LivePortraitUi m_LivePortraitUi;

    [Tooltip("Ignore any game or loadout selection, will use selector events if configured, otherwise will always return true")]
    public bool m_IgnoreSelection;

    [Tooltip("Shows the tracker icon")]
    public TrackerIconUi m_TrackerIcon;

    [Tooltip("Enabled when target is selected")]
    public Transform m_SelectedObject;

    public Transform m_NonLocalControlDeselectedObject;
    public Transform m_NonLocalControlSelectedObject;

    /// <summary>
    /// Last selection result seen by UpdateSelectedState. It starts false, and SetSelectedUiState
    /// reads it to choose which indicator is shown.
    /// </summary>
    private bool m_Selected;
    private IAgentSelectorEvents m_AgentSelectorEvents;
    private bool m_IsEnabled = true;

    public AgentAI.AgentClass AgentClass
    {
        get { return m_AgentClass; }
        set
        {
            m_AgentClass = value;
            OnAgentChanged();
        }
    }

    bool LocallyControlled
    {
        // Uses Unity's object truthiness, so a missing or destroyed agent makes both this and
        // RemoteControlled false. The UI then treats the portrait as locally controlled.
        get { return AgentAI && AgentAI.IsLocallyControlled(); }
    }

    bool RemoteControlled
    {
        get { return AgentAI && !AgentAI.IsLocallyControlled(); }
    }

    public IAgentSelectorEvents AgentSelectorEvents
    {
        set { m_AgentSelectorEvents = value; }
        get { return m_AgentSelectorEvents; }
    }

    /// <summary>
    /// Re-queried on every access rather than cached, so it follows the agent as it spawns or is
    /// destroyed.
    /// </summary>
    public AgentAI AgentAI { get { return AgentAI.GetAgent(AgentClass); } }


    void OnAgentChanged()
    {
        AgentAI agentAi = AgentAI.GetAgent(AgentClass);

        UpdateTrackerIcon(agentAi);
        UpdateLivePortrait(agentAi);
        // The flasher is set only here, via Start or the AgentClass setter, not per frame in
        // Update.
        ConfigureHealthFlasher();
        SetSelectedUiState();
    }

    void UpdateTrackerIcon(AgentAI agentAi)
    {
        if (m_TrackerIcon != null)
        {
            if (agentAi == null)
            {
                m_TrackerIcon.gameObject.SetActive(false);
            }
            else
            {
                // Calls SetActive only when the icon is actually hidden, avoiding a redundant call
                // every frame.
                if (!m_TrackerIcon.gameObject.activeSelf)
                    m_TrackerIcon.gameObject.SetActive(true);

                m_TrackerIcon.Target = agentAi.transform;
            }
        }
    }

    void UpdateLivePortrait(AgentAI agentAi)
    {
        if (m_LivePortraitUi != null)
        {
            m_LivePortraitUi.AIEntity = agentAi;
        }
    }

    void ConfigureHealthFlasher()
    {
        if (m_HealthFlasher != null)
        {
            m_HealthFlasher.Entity = AgentAI.GetAgent(AgentClass);
        }
    }

    void Start()
    {
        OnAgentChanged();
    }

    void OnEnable()
    {
        var networkPlayerManager = Manager.GetNetworkManager().PlayerManager;
        // Subscribed for the enabled lifetime; OnDisable removes it.
        networkPlayerManager.AiControllerChanged += OnAiControllerChanged;

        // Refreshes the indicators from the cached m_Selected, since control may have changed
        // while disabled.
        SetSelectedUiState();

    }

    void OnDisable()
    {
        // During application shutdown the network manager is not touched, so the handler is left
        // attached.
        if (!Manager.ApplicationQuitting)
        {
            var networkPlayerManager = Manager.GetNetworkManager().PlayerManager;
            networkPlayerManager.AiControllerChanged -= OnAiControllerChanged;
        }
    }


    void OnAiControllerChanged()
    {
        SetSelectedUiState();
    }


    public void SetEnabled(bool _enabled)
    {
        if (m_IsEnabled != _enabled)
        {
            m_IsEnabled = _enabled;
        }
    }

    protected bool IsAgentSelected()
    {
        // Injected selector events take precedence over m_LoadOutSelection.
        if (AgentSelectorEvents != null)
        {
            return AgentSelectorEvents.IsAgentSelected(AgentClass);
        }

        return m_LoadOutSelection
            ? GetLoadoutMenuManager().GetSelectedAgentClass() == AgentClass
            : AgentAI && AgentAI.IsSelected();
    }

    protected Assets.Scripts.ui.LoadOut.LoadoutMenuManager GetLoadoutMenuManager()
    {
        return Manager.GetUIManager().GetMainMenuManager().GetLoadoutMenuManager();
    }

    void Update()
    {
        AgentAI agentAi = AgentAI.GetAgent(AgentClass);

        UpdateTrackerIcon(agentAi);
        UpdateLivePortrait(agentAi);
        UpdateSelectedState();
    }


    void UpdateSelectedState()
    {
        bool agentSelected = IsAgentSelected();

        if (agentSelected != m_Selected)
        {
            m_Selected = agentSelected;

            SetSelectedUiState();

        }
    }

    void SetSelectedUiState()
    {
        bool remote = RemoteControlled;
        // Exactly one indicator is active, given assigned objects. For example, selected and
        // remote activates only m_NonLocalControlSelectedObject, while deselected and local
        // activates only m_DeselectedObject.
        Utils.CheckedSetActive(m_DeselectedObject, !m_Selected && !remote);
        Utils.CheckedSetActive(m_SelectedObject, m_Selected && !remote);
        Utils.CheckedSetActive(m_NonLocalControlDeselectedObject,
            m_Selected ? false : remote);
        Utils.CheckedSetActive(m_NonLocalControlSelectedObject,
            !m_Selected ? false : remote);
    }

    public AgentAI.AgentClass GetAgentClass()
    {
        return AgentClass;
    }

    public string GetToolTipText(GameObject go)
    {
        // Reads the field directly, so the name matches the configured class even if no agent
        // exists.
        return AgentAI.AgentClassName(m_AgentClass);
    }
}
