/*
 * Panel for a relay beacon with three ways to teleport: every agent plus hijacked entities, only
 * the locally controlled hijacked entities, or one agent chosen in an embedded agent selector. The
 * panel registers itself as that selector's event handler. Update refreshes button visibility,
 * interactability and colour every frame from the beacon's state. Every teleport path refuses
 * entities that are in danger, being arrested, showing a warning, on a zipline or locked in an
 * interaction. Each refusal is shown as a warning popup instead.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Assets.Scripts.ui.MainMenu;
using System.Collections;
using System.Linq;

public class RelayBeaconUi : MonoBehaviour, IAgentSelectorEvents
{
    public Button m_SetRespawnButton;
	public Button m_TeleportAllButton;

    public GameObject m_TeleportButtonsGroup;

    public GameObject m_TeleportHijackedEntitiesGroup;

    public UiPrefabContainer m_AgentSelectorContainer;

    [ColorId]
    public string m_EnabledColorId;

    [ColorId]
    public string m_DisabledColorId;

    /// <summary>
    /// Found in Awake under m_TeleportHijackedEntitiesGroup and reused by the colour and
    /// interactability updates.
    /// </summary>
    protected Button m_TeleportHijacked;

    protected RelayBeacon m_RelayBeacon;
    public RelayBeacon RelayBeacon
    {
        get
        {
            return m_RelayBeacon;
        }
        set
        {
            m_RelayBeacon = value;
        }
    }

    public void OnSetRespawn()
    {
        m_RelayBeacon.SetRespawnBeacon();
    }

    /// <summary>
    /// Does nothing unless the beacon is active.
    /// </summary>
    public void OnTeleportAll()
    {
        if(!RelayBeacon.IsActive())
        {
            return;
        }

        // Agents and hijacked entities go into one list. When the player is in the beacon's
        // district, only locally controlled entities are kept; otherwise the whole list goes
        // through.
        List<AIEntity> aiEntities = AgentAI.GetAgents().Cast<AIEntity>().ToList();
        aiEntities.AddRange(Manager.GetAIWorld().GetHijackedEntities());

        if(ProgressionManager.Get().CurrentDistrict == RelayBeacon.GetDistrict())
        {
            aiEntities.RemoveAll(entity => !entity.IsLocallyControlled());
        }

        TeleportEntities(aiEntities);
    }

    //
    // Teleport the provided entities to the beacon
    //
    void TeleportEntities(IList<AIEntity> aiEntities)
    {
        // All-or-nothing: any warning for any entity cancels the whole teleport. bAllAtDestination
        // stays true only if every entity is already at the spawn point. An empty list therefore
        // ends in the "already at destination" popup.
        bool bAllAtDestination = true;
        string text = string.Empty;
        foreach(AIEntity aiEntity in aiEntities)
        {
            // No teleporting when in danger
            if(AiAlertOrInDanger(aiEntity))
            {
                // AddUniqueLine lets several entities share one reason line. Each entity's alert
                // reason is appended as well.
                Utils.AddUniqueLine(ref text, TextManager.GetLoc("FASTTRAVEL_NOT_WHEN_IN_DANGER"));
                aiEntity.GetAlertReason(ref text, false);
            }

            // No teleporting when using zipline
            if(aiEntity.UsingZipLine())
            {
                Utils.AddUniqueLine(ref text, TextManager.GetLoc("FASTTRAVEL_WHILE_ON_ZIPLINE"));
            }

            // No teleporting when interacting
            if(aiEntity.LockedInInteraction())
            {
                Utils.AddUniqueLine(ref text, TextManager.GetLoc("FASTTRAVEL_WHILE_INTERACTING"));
            }

            bool bAtSpawnPoint = RelayBeacon.AtSpawnPoint(aiEntity);
            bAllAtDestination = bAllAtDestination ? bAtSpawnPoint : false;
        }

        // Process warnings before already at destination
        if(text.Length > 0)
        {
            Manager.GetUIManager().ShowWarningPopup(text, 3f);
            return;
        }

        if(bAllAtDestination)
        {
            Manager.GetUIManager().ShowWarningPopup(TextManager.GetLoc("FASTTRAVEL_ALREADY_AT_DESTINATION"), 3f);
            return;
        }

        // The teleport sounds play only when m_ProcessLoading is zero. The teleport itself runs
        // either way.
        if (Manager.GetInputControl().m_ProcessLoading == 0)
        {
            Manager.GetAudioManager().Play(Manager.GetAudioManager().m_Teleport);
            Manager.GetAudioManager().Play(Manager.GetAudioManager().m_RelayBeaconFastTravel);
        }

        foreach(AIEntity aiEntity in aiEntities)
        {
            RelayBeacon.TeleportEntityHere(aiEntity);
        }
    }

    protected static bool AiAlertOrInDanger(AIEntity aiEntity)
    {
        // True if any one of the three alert conditions holds.
        return aiEntity.IsInDanger || aiEntity.IsBeingArrested() || aiEntity.IsWarningActive;
    }

    /// <summary>
    /// The checks run in order, and the first one that fails shows only its own warning. Unlike the
    /// group path, a single agent must also be in the beacon's district. Agents that are not
    /// locally controlled are ignored without a popup.
    /// </summary>
    public void OnTeleportAgentSelected(AgentAI.AgentClass agent)
    {
        AgentAI aiAgent = AgentAI.GetAgent(agent);

        if (!aiAgent.IsLocallyControlled())
        {
            return;
        }

        // No teleporting when in danger
        if(AiAlertOrInDanger(aiAgent))
        {
            string text = TextManager.GetLoc("FASTTRAVEL_NOT_WHEN_IN_DANGER");
            aiAgent.GetAlertReason(ref text, false);
            Manager.GetUIManager().ShowWarningPopup(text, 3f);
        }
        // No teleporting when using zipline
        else if(aiAgent.UsingZipLine())
        {
            Manager.GetUIManager().ShowWarningPopup(TextManager.GetLoc("FASTTRAVEL_WHILE_ON_ZIPLINE"), 3f);
        }
        // No teleporting when interacting
        else if(aiAgent.LockedInInteraction())
        {
            Manager.GetUIManager().ShowWarningPopup(TextManager.GetLoc("FASTTRAVEL_WHILE_INTERACTING"), 3f);
        }
        else if (RelayBeacon.AtSpawnPoint(aiAgent))
        {
            Manager.GetUIManager().ShowWarningPopup(TextManager.GetLoc("FASTTRAVEL_ALREADY_AT_DESTINATION"), 3f);
        }
        else if (!RelayBeacon.IsInSameDistrict(aiAgent))
        {
            Manager.GetUIManager().ShowWarningPopup(TextManager.GetLoc("FASTTRAVEL_NEW_DISTRICT"), 3f);
        }
        else
        {
            RelayBeacon.TeleportEntityHere(aiAgent);

            if (Manager.GetInputControl().m_ProcessLoading == 0)
            {
                Manager.GetAudioManager().Play(Manager.GetAudioManager().m_Teleport);
                Manager.GetAudioManager().Play(Manager.GetAudioManager().m_RelayBeaconFastTravel);
            }
        }
    }

    private void UpdateSetRespawnButton()
    {
        // Keeps the respawn button hidden on every refresh.
        m_SetRespawnButton.gameObject.SetActive(false);
    }

    private void OnEnable()
    {
        UpdateUiState();
        // Colour is set here as well, because UpdateTeleportButtons recolours only when
        // interactability changes.
        SetTeleportHijackedButtonColor();
    }

    private void Update()
    {
        UpdateUiState();
    }

    private void UpdateUiState()
    {
        m_TeleportButtonsGroup.gameObject.SetActive(RelayBeacon != null && RelayBeacon.IsActive());

        UpdateSetRespawnButton();
        UpdateTeleportButtons();
    }

    private void UpdateTeleportButtons()
    {
        m_TeleportAllButton.gameObject.SetActive(RelayBeacon != null && RelayBeacon.IsActive());

        // The hijacked group is visible only while the beacon is active and at least one locally
        // controlled hijacked entity exists.
        m_TeleportHijackedEntitiesGroup.gameObject.SetActive(RelayBeacon != null && RelayBeacon.IsActive() && Manager.GetAIWorld().GetLocalControlledHijackedEntities().Any());
        // The button is not interactable when every such entity is already at the spawn point,
        // including when there are none.
        bool bInteractable = (bool)RelayBeacon && !AllAtDestination();
        if (m_TeleportHijacked.interactable != bInteractable)
        {
            m_TeleportHijacked.interactable = bInteractable;
            SetTeleportHijackedButtonColor();
        }
    }

    private void SetTeleportHijackedButtonColor()
    {
        SetTeleportHijackedButtonColorId(!m_TeleportHijacked.interactable
            ? m_DisabledColorId
            : m_EnabledColorId);
    }

    /// <summary>
    /// Returns true for an empty collection.
    /// </summary>
    private bool AllAtDestination()
    {
        foreach(var aiEntitiy in Manager.GetAIWorld().GetLocalControlledHijackedEntities())
        {
            if(!RelayBeacon.AtSpawnPoint(aiEntitiy)) return false;
        }

        return true;
    }

    private void Awake()
    {
        // The search includes inactive children, because the group may be hidden when Awake runs.
        m_TeleportHijacked = m_TeleportHijackedEntitiesGroup.GetComponentInChildren<Button>(true);
        m_TeleportHijacked.onClick.AddListener(OnTeleportHijacked);
        m_TeleportAllButton.onClick.AddListener(OnTeleportAll);

        // Keyboard selection is turned off, so agents are chosen only through this panel's
        // selection rules.
        AgentSelectorPanelUi.AgentSelectorEvents = this;
        AgentSelectorPanelUi.EnableKeyboardSelect = false;
    }

    private AgentSelectorPanelUi AgentSelectorPanelUi
    {
        get
        {
            // Looked up in the container's instance on every access, not cached.
            return m_AgentSelectorContainer.GetComponentInInstance<AgentSelectorPanelUi>(false);
        }
    }

    private void OnTeleportHijacked()
    {
        TeleportEntities(Manager.GetAIWorld().GetLocalControlledHijackedEntities().ToList());
    }

    public void OnAgentSelected(AgentAI.AgentClass agent)
    {
        OnTeleportAgentSelected(agent);
    }

    public bool IsAgentSelectorEnabled(AgentAI.AgentClass agent)
    {
        var aiAgent = AgentAI.GetAgent(agent);

        if(aiAgent != null && aiAgent.IsLocallyControlled())
        {
            // Enabled only for a locally controlled agent that is away from the spawn point and in
            // the beacon's district.
            bool bAtSpawnPoint = RelayBeacon.AtSpawnPoint(aiAgent);
            bool bInSameDistrict = RelayBeacon.IsInSameDistrict(aiAgent);

            return bAtSpawnPoint ? false : bInSameDistrict;
        }

        return false;
    }

    public bool IsAgentSelected(AgentAI.AgentClass agent)
    {
        // An agent counts as selected exactly when it is enabled.
        return IsAgentSelectorEnabled(agent);
    }

    protected void SetTeleportHijackedButtonColorId(string colorId)
    {
        // Every ColorStyler under the group, including inactive ones, gets the same colour style.
        ColorStyler[] colorStylers = m_TeleportHijackedEntitiesGroup.GetComponentsInChildren<ColorStyler>(true);
        foreach(ColorStyler colorStyler in colorStylers)
        {
            colorStyler.ChangeColorStyle(colorId);
        }
    }
}
