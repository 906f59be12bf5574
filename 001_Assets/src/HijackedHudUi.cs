/*
 * HUD panel for one AI entity, with a portrait, four status bars, a player name, a wanted display,
 * abilities and a weapon sub-HUD. Assigning Entity moves the dirty-update listener from the old
 * entity's UIEntityInterface to the new one and passes the entity to each child. Each frame with
 * an entity set, the status bars redraw only after a dirty signal. The hijacked selector row shows
 * if any hijacked entity is controllable, and the weapon sub-HUD is shown and polled only for
 * locally controlled entities. While enabled, the name label follows controller and name changes
 * from the network player manager.
 */
using System.Linq;
using Assets.Scripts.ui.Hud;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class HijackedHudUi : MonoBehaviour {

    public AiEntityPortraitUi m_AiEntityPortraitUi;

    public UiPrefabContainer m_StatusBarContainer;
    public HijackedEntitySelectorsUi m_HijackedEntitySelectorsUi;
    public WeaponOutIndicator m_WeaponOutIndicator;
    public UiPrefabContainer m_WeaponHud;
    public ButtonLR m_SelectorButton;
    public Text m_PlayerNameText;

    protected WantedUi m_WantedUi;

    protected AgentHudAbilitiesUi m_AiAbilitiesUi;
    protected AgentHudWeaponUi m_AgentHudWeaponUi;

    private StatusBarUi m_EnergyStatusBar;
    private StatusBarUi m_HealthStatusBar;
    private StatusBarUi m_ShieldStatusBar;
    private StatusBarUi m_ArmorStatusBar;
 
    private bool m_SlidersDirty;
    private AIEntity m_Entity;

    protected AgentHudWeaponUi WeaponHudUi
    {
        get
        {
            // Cached after the first lookup, which includes inactive objects because
            // UpdateWeaponHud deactivates this HUD.
            return m_AgentHudWeaponUi == null ? (m_AgentHudWeaponUi = m_WeaponHud.GetComponentInInstance<AgentHudWeaponUi>(includeInactive:true)) : m_AgentHudWeaponUi;
        }
    }

    protected StatusBarUi FindStatusBar(StatusBarUi.StatusBarType statusBarType)
    {
        // Only active status bars are searched, so a bar whose type is missing or inactive at
        // lookup time yields null.
        return m_StatusBarContainer
            .GetComponentsInInstance<StatusBarUi>(false)
            .FirstOrDefault(x => x.m_StatusBarType == statusBarType);
    }

    public StatusBarUi EnergyStatusBar
    {
        get
        {
            // The bool test also repeats the lookup after a cached bar has been destroyed.
            if (!m_EnergyStatusBar)
            {
                m_EnergyStatusBar = FindStatusBar(StatusBarUi.StatusBarType.Energy);
            }
            return m_EnergyStatusBar;
        }
    }

    public StatusBarUi HealthStatusBar
    {
        get
        {
            if (!m_HealthStatusBar)
            {
                m_HealthStatusBar = FindStatusBar(StatusBarUi.StatusBarType.Health);
            }
            return m_HealthStatusBar;
        }
    }
    
    public StatusBarUi ShieldStatusBar
    {
        get
        {
            if (!m_ShieldStatusBar)
            {
                m_ShieldStatusBar = FindStatusBar(StatusBarUi.StatusBarType.Shield);
            }
            return m_ShieldStatusBar;
        }
    }
    
    public StatusBarUi ArmorStatusBar
    {
        get
        {
            if (!m_ArmorStatusBar)
            {
                m_ArmorStatusBar = FindStatusBar(StatusBarUi.StatusBarType.Armor);
            }
            return m_ArmorStatusBar;
        }
    }

    protected UIEntityInterface UiEntityInterface
    {
        get { return Entity ? Entity.GetComponent<UIEntityInterface>() : null; }
    }

    public AIEntity Entity
    {
        get { return m_Entity; }

        set
        {
            // UiEntityInterface reads Entity, so the old listener must be removed before m_Entity
            // changes.
            if (m_Entity != value)
            {
                DeregisterListeners();
                m_Entity = value;
                OnEntityChanged();
                RegisterListeners();
            }
        }
    }

    private void DeregisterListeners()
    {
        if (UiEntityInterface)
        {
            UiEntityInterface.DirtyUpdate -= OnUiDirty;
        }
    }

    private void RegisterListeners()
    {
        if (UiEntityInterface)
        {
            UiEntityInterface.DirtyUpdate += OnUiDirty;
        }
    }

    private void OnUiDirty()
    {
        // Only sets a flag; the redraw happens at most once per frame, in UpdateSliders.
        m_SlidersDirty = true;
    }

    public WantedUi WantedUi
    {
        get
        {
            // Searched among the children, inactive ones included, and cached once found;
            // OnEntityChanged tolerates a null result.
            return m_WantedUi != null ? m_WantedUi : (m_WantedUi = gameObject.GetComponentInChildren<WantedUi>(true));
        }
    }

    protected AgentHudAbilitiesUi GetAgentHudAbilitiesUi()
    {
        return m_AiAbilitiesUi;
    }

    private void Awake()
    {
        m_AiAbilitiesUi = GetComponentInChildren<AgentHudAbilitiesUi>();
        m_SelectorButton.OnMouseEnter += OnMouseOverPortrait;
        m_SelectorButton.OnMouseExit += OnMouseExitPortrait;
    }

    private void OnMouseExitPortrait(PointerEventData eventdata)
    {
        Manager.GetInputControl().PointerExit();
    }

    private void OnMouseOverPortrait(PointerEventData eventdata)
    {
        // Entity is used without a check. Input control gets a pointer-enter only when abilities
        // are prepped for this entity's transform.
        if (Manager.GetInputControl().HasPreppedAbilitiesForTarget(Entity.transform))
        {
            Manager.GetInputControl().PointerEnter();
        }
    }

    private void Update()
    {
        // Without an entity no per-frame work runs; UpdateWeaponHud calls Entity methods without a
        // null check.
        if (GetAI() == null)
            return;

        UpdateSliders();
        UpdateHijackedEntitySelectors();
        UpdateWeaponHud();
    }

    private bool IsLocallyControlled()
    {
        return Entity && Entity.IsLocallyControlled();
    }

    private void UpdatePlayerName()
    {
        // The label is hidden for local control and shown for an entity controlled by another
        // player; with no entity its visibility is left as is. While shown, the text is refreshed
        // on each call.
        if (m_PlayerNameText.gameObject.activeSelf && IsLocallyControlled())
        {
            m_PlayerNameText.gameObject.SetActive(false);
        }
        else if (m_PlayerNameText.gameObject.activeSelf == false && Entity && !IsLocallyControlled())
        {
            m_PlayerNameText.gameObject.SetActive(true);
        }

        if (m_PlayerNameText.gameObject.activeSelf && Entity)
        {
            m_PlayerNameText.text = Entity.GetPlayerName();
        }
    }

    private void UpdateWeaponHud()
    {
        // Activation changes only when the state differs; while active, the UpdateUi poll keeps
        // ammo visuals current.
        if (WeaponHudUi.gameObject.activeSelf && Entity.IsLocallyControlled() == false)
        {
            WeaponHudUi.gameObject.SetActive(false);
        }
        else if (WeaponHudUi.gameObject.activeSelf == false && Entity.IsLocallyControlled())
        {
            WeaponHudUi.gameObject.SetActive(true);
        }

        if (WeaponHudUi.gameObject.activeSelf)
        {
            WeaponHudUi.UpdateUi();
        }
    }

    private void UpdateHijackedEntitySelectors()
    {
		 // Scans the whole hijacked list every frame.
		 m_HijackedEntitySelectorsUi.gameObject.SetActive (Manager.GetAIWorld().GetHijackedEntities().Any(ai => ai.m_IsControllable));
    }
    
    private void UpdateMonitoredEntity()
    {
        // With no entity, every status bar gets a null target.
        Transform target = GetAI() == null ? null : GetAI().transform;

        HealthStatusBar.Target = target;
        EnergyStatusBar.Target = target;
        ShieldStatusBar.Target = target;
        ArmorStatusBar.Target = target;

        if (GetAgentHudAbilitiesUi() != null)
        {
            GetAgentHudAbilitiesUi().AIEntity = GetAI();
        }
        else
        {
            Debug.LogError(" null agent in UpdateMonitoredEntity()");
        }
    }

    private void UpdateSliders()
    {
        if (m_SlidersDirty)
        {
            // All four bars redraw together, then the flag resets so later frames skip the redraw
            // until the next dirty signal.
            EnergyStatusBar.UpdateStatusBar(false);
            HealthStatusBar.UpdateStatusBar(false);
            ShieldStatusBar.UpdateStatusBar(false);
            ArmorStatusBar.UpdateStatusBar(false);
            m_SlidersDirty = false;
        }
    }

    protected AIEntity GetAI()
    {
        return m_Entity;
    }
    
    public void OnLeftSelect()
    {
        SelectEntity();
    }

    private void SelectEntity()
    {
        // GetAI is not null-checked; these click handlers need an assigned entity.
        Manager.GetInputControl().ClickEntity(PointerEventData.InputButton.Left, GetAI().Selectable);
    }
    
    public void OnDoubleLeftClick()
    {
        Manager.GetInputControl().OnDoubleClickEntity(PointerEventData.InputButton.Left, GetAI().Selectable);
    }
    
    public void OnMiddleSelect()
    {
        Manager.GetInputControl().ClickEntity(PointerEventData.InputButton.Middle, GetAI().Selectable);
    }
    
    public void OnRightSelect()
    {
        Manager.GetInputControl().ClickEntity(PointerEventData.InputButton.Right, GetAI().Selectable);
    }
    
    private void OnEntityChanged()
    {
        // Status bars and abilities are retargeted first; setting WeaponHudUi.Entity then makes
        // the weapon HUD re-register its own events.
        UpdateMonitoredEntity();
        UpdatePlayerName();

        m_AiEntityPortraitUi.AIEntity = Entity;
        m_WeaponOutIndicator.AIEntity = Entity;
        WeaponHudUi.Entity = Entity;
        
        if (this.WantedUi != null)
        {
            this.WantedUi.AIEntity = Entity;
        }
    }

    private void OnEnable()
    {
        // Refreshes at once and subscribes; OnDisable removes the same two subscriptions, keeping
        // them balanced across enable cycles.
        UpdateMonitoredEntity();
        UpdatePlayerName();
        Manager.GetNetworkManager().PlayerManager.AiControllerChanged += UpdatePlayerName;
        Manager.GetNetworkManager().PlayerManager.PlayerNameChanged += UpdatePlayerName;
    }

    private void OnDisable()
    {
        Manager.GetNetworkManager().PlayerManager.AiControllerChanged -= UpdatePlayerName;
        Manager.GetNetworkManager().PlayerManager.PlayerNameChanged -= UpdatePlayerName;
    }
}
