/*
 * Drives one agent's HUD panel, chosen by m_AgentClass: status bars, portrait, abilities, wanted
 * and weapon displays, the skill point count and the player name. Each LateUpdate looks up the
 * agent for the class. When its transform changes, every sub-HUD is given the new target, and the
 * dirty-update subscription moves to the new target's UIEntityInterface. Status bars redraw only
 * after that interface reports a change. Button handlers send clicks to the input control or to a
 * paid respawn, and static helpers search the UI canvas for HUDs and ability buttons.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;
using Assets.Scripts.ui;

#region
using UnityEngine.EventSystems;

#endregion

public class AgentHudUi : MonoBehaviour, IToolTipQuery {
  public AgentAI.AgentClass m_AgentClass;

  // Ui Elements
  public AgentHudPortraitUi m_AgentPortrait;
  public UiPrefabContainer m_StatusBarContainer;
  public Text m_CurrentLevelText;
  public Transform m_AgentHudSelectionButton;
  public Transform m_WeaponButton;
  public SkillPointsIndicatorUi m_SkillPointsIndicator;
  public WeaponOutIndicator m_WeaponOutIndicator;
  public UiPrefabContainer m_WeaponHud;
  public ButtonLR m_SelectorButton;
  public Text m_PlayerNameText;

  protected AgentHudAbilitiesUi m_AgentHudAbilities;
  protected WantedUi m_WantedUi;
  protected AgentHudWeaponUi m_AgentHudWeaponUi;
  protected Transform m_Target;
  /// <summary>
  /// Invoked after a left-click selection, but not after a respawn click.
  /// </summary>
  protected Action m_AgentSelectedEvent;

  StatusBarUi m_EnergyStatusBar;
  StatusBarUi m_HealthStatusBar;
  StatusBarUi m_ShieldStatusBar;
  StatusBarUi m_ArmorStatusBar;
  /// <summary>
  /// Set by the target's DirtyUpdate event and cleared in UpdateSliders after the bars redraw.
  /// </summary>
  bool m_SlidersDirty;
  /// <summary>
  /// Starts at -1 so the first UpdateCurrentLevel sees a change and writes the text.
  /// </summary>
  int m_CurrentSkillPoints = -1;

  public Action AgentSelectedEvent {
    get { return m_AgentSelectedEvent; }
    set { m_AgentSelectedEvent = value; }
  }

  public Transform AgentHudSelectButton {
    get { return m_AgentHudSelectionButton; }
  }

  public Transform WeaponButton {
    get { return m_WeaponButton; }
  }

  public WeaponFoldoutUi WeaponFoldout {
    get { return WeaponHudUi.WeaponFoldout; }
  }

  public Transform WeaponExpandButton {
    get { return WeaponHudUi.ToggleFoldOutButton.transform; }
  }

  public WantedUi WantedUI {
    get {
      if (m_WantedUi != null) {
        return m_WantedUi;
      }
      return m_WantedUi = gameObject.GetComponentInChildren<WantedUi>(true);
    }
  }

  protected AgentHudWeaponUi WeaponHudUi {
    get {
      if (m_AgentHudWeaponUi == null) {
        // Found on first access and cached after that.
        return m_AgentHudWeaponUi = m_WeaponHud.GetComponentInInstance<AgentHudWeaponUi>(true);
      }
      return m_AgentHudWeaponUi;
    }
  }

  public AgentAI.AgentClass AgentClass {
    get { return m_AgentClass; }
    set {
      if (m_AgentClass != value) {
        m_AgentClass = value;

        AgentClassChanged();
      }
    }
  }

  public AIEntity Entity {
    get { return GetAgentAI(); }
  }

  protected StatusBarUi FindStatusBar(StatusBarUi.StatusBarType statusBarType) {
    // Returns the first bar of the given type, or null when the container has none; the armor bar
    // is used with null checks for this reason.
    return m_StatusBarContainer.GetComponentsInInstance<StatusBarUi>(false).FirstOrDefault(x => x.m_StatusBarType == statusBarType);
  } 

  public StatusBarUi EnergyStatusBar {
    get {
      // Tested with Unity's bool conversion, so a missing or destroyed bar is searched for again
      // on the next access.
      if (!m_EnergyStatusBar) {
        m_EnergyStatusBar = FindStatusBar(StatusBarUi.StatusBarType.Energy);
      }
      return m_EnergyStatusBar;
    }
  }

  public StatusBarUi HealthStatusBar {
    get {
      if (!m_HealthStatusBar) {
        m_HealthStatusBar = FindStatusBar(StatusBarUi.StatusBarType.Health);
      }

      return m_HealthStatusBar;
    }
  }

  public StatusBarUi ShieldStatusBar {
    get {
      if (!m_ShieldStatusBar) {
        m_ShieldStatusBar = FindStatusBar(StatusBarUi.StatusBarType.Shield);
      }

      return m_ShieldStatusBar;
    }
  }

  public StatusBarUi ArmorStatusBar {
    get {
      if (!m_ArmorStatusBar) {
        m_ArmorStatusBar = FindStatusBar(StatusBarUi.StatusBarType.Armor);
      }

      return m_ArmorStatusBar;
    }
  }

  public Transform Target {
    get { return m_Target; }

    set {
      if (m_Target != value) {
        // The old target's interface must be unsubscribed before m_Target changes, because
        // UiEntityInterface is read from Target; the new one is subscribed afterwards.
        DeregisterListeners();

        m_Target = value;
        OnTargetChanged();

        RegisterListeners();
      }
    }
  }

  protected UIEntityInterface UiEntityInterface {
      // Null when there is no target or it has no UIEntityInterface.
      get { return !Target ? null : Target.GetComponent<UIEntityInterface>(); }
  }

  void DeregisterListeners() {
    if (UiEntityInterface) {
      UiEntityInterface.DirtyUpdate -= OnUiDirty;
    }
  }


  void RegisterListeners() {
    if (UiEntityInterface) {
      UiEntityInterface.DirtyUpdate += OnUiDirty;
    }
  }


  void OnUiDirty() {
    m_SlidersDirty = true;
  }


  #region Foldout

  public bool IsWeaponFoldoutOpen() {
    return WeaponFoldout.gameObject.activeSelf;
  }

  #endregion // Foldout

  void Awake() {
    // The AgentClass setter only reacts to changes, so a class set in the inspector is applied
    // here once.
    AgentClassChanged();

    m_SelectorButton.OnMouseEnter += OnMouseOverPortrait;
    m_SelectorButton.OnMouseExit += OnMouseExitPortrait;
  }

  void OnMouseExitPortrait(PointerEventData eventdata) {
    Manager.GetInputControl().PointerExit();
  }


  void OnMouseOverPortrait(PointerEventData eventdata) {
    // Pointer enter is passed on only when abilities are prepped that can target this agent.
    if (Manager.GetInputControl().HasPreppedAbilitiesForTarget(GetAgentAI().transform)) {
      Manager.GetInputControl().PointerEnter();
    }
  }

  //Reset ui elements on change of class
  void AgentClassChanged() {
    // Fetched again on each class change, and used by OnTargetChanged.
    m_AgentHudAbilities = GetComponentInChildren<AgentHudAbilitiesUi>();

    m_SkillPointsIndicator.AgentClass = AgentClass;

    // Goes through the Target setter, which re-targets the sub-HUDs if the agent's transform
    // differs.
    UpdateTrackedTargets();
    UpdatePlayerName();
  }

  void LateUpdate() {
    // Polled every frame; the Target setter ignores an unchanged transform, so usually only the
    // lookup runs.
    UpdateTrackedTargets();
    UpdateCurrentLevel();
    UpdateSliders();
    UpdateWeaponHud();
  }

  bool IsLocallyControlled() {
    return Entity && Entity.IsLocallyControlled();
  }

  //Player name only displayed for agents that are not locally controlled
  void UpdatePlayerName() {
    // Hides the name while the agent is locally controlled and shows it when an entity exists that
    // is not locally controlled; with no entity the current visibility is kept.
    bool nameShouldBeEnabled = m_PlayerNameText.gameObject.activeSelf && IsLocallyControlled();
    if (nameShouldBeEnabled) {
      m_PlayerNameText.gameObject.SetActive(false);
    }
    else {
      bool nameShouldBeDisabled = !m_PlayerNameText.gameObject.activeSelf && Entity && IsLocallyControlled() == false;

      if (nameShouldBeDisabled) {
        m_PlayerNameText.gameObject.SetActive(true);
      }
    }

    if (m_PlayerNameText.gameObject.activeSelf && Entity) {
      // Copy the associated human name from the AgentAI
      m_PlayerNameText.text = Entity.GetPlayerName();
    }
  }

  void UpdateWeaponHud() {
    // The weapon HUD is shown only for a locally controlled agent and is refreshed every frame
    // while shown.
    bool hideHud = WeaponHudUi.gameObject.activeSelf && GetAgentAI().IsLocallyControlled() == false;
    if (hideHud) {
      WeaponHudUi.gameObject.SetActive(false);
    }
    else {
      bool showHud = WeaponHudUi.gameObject.activeSelf == false && GetAgentAI().IsLocallyControlled();

      if (showHud) {
        WeaponHudUi.gameObject.SetActive(true);
      }
    }

    if (WeaponHudUi.gameObject.activeSelf) {
      WeaponHudUi.UpdateUi();
    }
  }

  #region UI REFRESH ON CHANGE

  void OnTargetChanged() {
    //Set changing traget for all sub huds
    HealthStatusBar.Target = Target;
    EnergyStatusBar.Target = Target;
    ShieldStatusBar.Target = Target;
    // Only the armor bar is checked for null; the other three are used directly.
    if (ArmorStatusBar != null) {
      ArmorStatusBar.Target = Target;
    }

    m_AgentPortrait.AgentAi = GetAgentAI();
    m_AgentHudAbilities.AIEntity = GetAgentAI();

    if (WantedUI != null) {
      // The WantedUI getter has just stored the found component in m_WantedUi, so m_WantedUi is
      // set here.
      m_WantedUi.AIEntity = GetAgentAI();
    }
    m_WeaponOutIndicator.AIEntity = GetAgentAI();

    WeaponHudUi.Entity = GetAgentAI();
  }

  void UpdateTrackedTargets() {
    AgentAI agentControl = GetAgentAI();
    Target = agentControl != null ? agentControl.transform : null;
  }

  void UpdateCurrentLevel() {
    int skillPointsAvailable = GetSkillPoints();
    if (m_CurrentSkillPoints != skillPointsAvailable) {
      m_CurrentSkillPoints = skillPointsAvailable;

      // Pads to two digits: 5 shows as "05" and 12 as "12".
      m_CurrentLevelText.text = string.Format("{0:D2}", skillPointsAvailable);
    }
  }

  int GetSkillPoints() {
    // Reports 0 when there is no SkillManager.
    return SkillManager.Get() ? SkillManager.Get().GetAgentSkillData(AgentClass).m_AvailableSkillPoints : 0;
  }

  void UpdateSliders() {
    if (m_SlidersDirty) {
      EnergyStatusBar.UpdateStatusBar(false);
      HealthStatusBar.UpdateStatusBar(false);
      ShieldStatusBar.UpdateStatusBar(false);

      if (ArmorStatusBar != null) {
        ArmorStatusBar.UpdateStatusBar(false);
      }

      m_SlidersDirty = false;
    }
  }

  #endregion

  protected AgentAI GetAgentAI() {
    return AgentAI.GetAgent(AgentClass);
  }


  bool Respawn() {
    // Short-circuit order means RespawnWithCost is called only when the agent is locally
    // controlled and its respawn button is showing.
    return GetAgentAI().IsLocallyControlled() && GetAgentAI().ShouldShowRespawnButton() && GetAgentAI().RespawnWithCost();
  }

  #region ButtonHandling

  //Select or prep
  public void OnLeftSelect() {
    // While the respawn button is showing, a left click is a respawn request instead of a
    // selection. It goes through only for a locally controlled agent that can pay; otherwise the
    // unavailable sound plays.
    if (GetAgentAI().ShouldShowRespawnButton()) {
      if (GetAgentAI().IsLocallyControlled() && GetAgentAI().CanRespawnWithCost()) {
        Manager.LocalPlayer.ClientRespawnAtCost(AgentClass);
      }
      else {
        Manager.GetAudioManager().Play(Manager.GetAudioManager().m_SelectUnavailable);
      }
    }
    else {
      Manager.GetInputControl().ClickEntity(PointerEventData.InputButton.Left, GetAgentAI().Selectable);
      Manager.GetAudioManager().Play(Manager.GetAudioManager().m_AgentHudSelect);

      if (AgentSelectedEvent != null) {
        AgentSelectedEvent();
      }
    }

    // Clears the EventSystem selection so the HUD button is not left selected.
    UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
  }

  //Select all
  public void OnDoubleLeftClick() {
    Manager.GetAudioManager().Play(Manager.GetAudioManager().m_AgentHudDoubleSelect);
    Manager.GetInputControl().OnDoubleClickEntity(PointerEventData.InputButton.Left, GetAgentAI().Selectable);
    UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
  }

  public void OnMiddleSelect() {
    Manager.GetInputControl().ClickEntity(PointerEventData.InputButton.Middle, GetAgentAI().Selectable);
    UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
  }

  public void OnRightSelect() {
    Manager.GetInputControl().ClickEntity(PointerEventData.InputButton.Right, GetAgentAI().Selectable);
    UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
  }

  public void ShowFoldout(bool show) {
    WeaponFoldout.gameObject.SetActive(show);
  }

  #endregion ButtonHandling

  public static AgentHudAbilityUi FindFirstAbilityButton(int abilityId) {
    // Regular HUDs are searched before hijacked HUDs, and the first button whose ability id
    // matches is returned; null when none match.
    foreach (AgentHudUi hud in Manager.GetUIManager().UiCanvas.GetComponentsInChildren<AgentHudUi>()) {
      foreach (AgentHudAbilityUi button in hud.gameObject.GetComponentsInChildren<AgentHudAbilityUi>()) {
        if (button.Ability != null && button.Ability.GetID() == abilityId) {
          return button;
        }
      }
    }

    foreach (HijackedHudUi hijackedHud in Manager.GetUIManager().UiCanvas.GetComponentsInChildren<HijackedHudUi>()) {
      foreach (AgentHudAbilityUi button in hijackedHud.gameObject.GetComponentsInChildren<AgentHudAbilityUi>()) {
        if (button.Ability != null && button.Ability.GetID() == abilityId) {
          return button;
        }
      }
    }

    return null;
  }

  public static AgentHudUi GetAgentHudUi(AgentAI.AgentClass agentClass) {
    // Includes inactive HUDs, unlike FindFirstAbilityButton, and returns null when no HUD has the
    // class.
    AgentHudUi[] all = Manager.GetUIManager().UiCanvas.GetComponentsInChildren<AgentHudUi>(true);
   return all.FirstOrDefault(componentsInChild => componentsInChild.AgentClass == agentClass);
  }

  #region IToolTipQuery Implementation

  public string GetToolTipText(GameObject go) {
    // The tooltip is the agent class name, whatever object is hovered.
    return AgentAI.AgentClassName(m_AgentClass);
  }

  #endregion

  #region Monobehaviour overrides

  void OnEnable() {
    //Update playername when control changes (in case a person leaves) and playername changes
    UpdatePlayerName();

    INetworkPlayerManager playerManager = Manager.GetNetworkManager().PlayerManager;
    // Both events refresh the name; they are subscribed on enable and removed on disable unless
    // the application is quitting.
    playerManager.AiControllerChanged += UpdatePlayerName;
    playerManager.PlayerNameChanged += UpdatePlayerName;
  }

  void OnDisable() {
    if (Manager.ApplicationQuitting == false) {
      INetworkPlayerManager playerManager = Manager.GetNetworkManager().PlayerManager;
      playerManager.AiControllerChanged -= UpdatePlayerName;
      playerManager.PlayerNameChanged -= UpdatePlayerName;
    }
  }
  #endregion
}
