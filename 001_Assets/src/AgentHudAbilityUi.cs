/*
 * Shows one ability's slot on an agent HUD: the icon, a radial overlay for active time or
 * cooldown, state colors, ammo slots and the shortcut key label. Assigning Ability moves the event
 * subscriptions to the new ability and runs a full refresh. Ability, controller-change and options
 * events only mark the UI dirty, and LateUpdate then redraws at most once per frame. While the
 * ability is active, a coroutine updates the timers every frame. A click asks the input control to
 * activate the ability, but only when the cached enabled flag is set.
 */
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.ui;

#region
#endregion

public class AgentHudAbilityUi : MonoBehaviour, IToolTipQuery {
  [Tooltip("Image to display cool/count down")] public Image m_CoolDownOverlay;
  [Tooltip("Displays the actual ability image")] public Image m_AbilityImage;
  public Image m_AbilityBgImage;
  public Sprite m_AbilityAmmoSlotFullSprite;
  public Sprite m_AbilityAmmoSlotEmptySprite;
  public Image m_Border;
  public RectTransform m_ShortCutKeyRect;

  protected Button m_AbilityButton;
  protected Color m_BorderColor = Color.clear;
  protected Ability m_Ability;
  protected Ability.AbilityData m_AbilityData;
  protected AIEntity m_AiEntity;
  protected AgentHudAbilityAmmoSlot[] m_AbilityAmmoSlots;
  protected bool m_AbilityEnabled;
  /// <summary>
  /// Set by event handlers and cleared by UpdateDirtyUi after UpdateUi runs, so several events in
  /// one frame cause a single redraw.
  /// </summary>
  bool m_UiDirty;

  Text m_ShortCutKey;

  public AIEntity AIEntity {
    get { return m_AiEntity; }
    set {
      // Assigning the same entity again does nothing; a new entity rebuilds the ammo slots and the
      // icon sprite.
      if (m_AiEntity != value) {
        m_AiEntity = value;
        SetupAbilitySlotUi();
      }
    }
  }

  public Ability Ability {
    get { return m_Ability; }
    set {
      if (m_Ability != value) {
        // Handlers must be removed while m_Ability still holds the old ability; RegisterForEvents
        // then subscribes to the new one, and does nothing when the new value is null.
        DeregisterForEvents();

        m_Ability = value;
        // Per-ability display data is looked up by the ability's id, and is cleared together with
        // the ability.
        m_AbilityData = m_Ability != null ? Manager.GetAbilityManager().GetData(m_Ability.GetID()) : null;

        RegisterForEvents();
        OnAbilityChanged();
      }
    }
  }

  Ability.AbilityData AbilityData {
    get { return m_AbilityData; }
  }

  public Button AbilityButton {
    // The first child Button is found on first access and cached after that.
    get { return m_AbilityButton ?? (m_AbilityButton = GetComponentInChildren<Button>()); }
  }

  public bool AbilityActive {
    get { return Ability != null && Ability.IsActive(); }
  }

  public bool AbilityCoolingDown {
    get { return Ability != null && Ability.IsCoolingDown(); }
  }

  public bool AbilityEnabledIgnoringCoolDown {
    get { return Ability != null && Ability.GetEnabledIgnoringCooldDown(); }
  }

  public Text ShortCutKey {
    get {
      if (m_ShortCutKey == null) {
        // Inactive children are included because UpdateShortcut may have hidden the key rect.
        m_ShortCutKey = m_ShortCutKeyRect.gameObject.GetComponentInChildren<Text>(true);
      }
      return m_ShortCutKey;
    }
  }


  // Use this for initialization
  void Awake() {
    // Collected once, including inactive slots, so UpdateAbilityAmmoSlots can turn hidden slots
    // back on later.
    m_AbilityAmmoSlots = GetComponentsInChildren<AgentHudAbilityAmmoSlot>(true);
  }


  void OnEnable() {
    // RegisterForEvents only subscribes while the object is active in the hierarchy, so an ability
    // assigned while disabled gets its subscriptions here.
    RegisterForEvents();
    FullUiUpdate();
  }


  void OnDisable() {
    DeregisterForEvents();
  }

  void SetupAbilitySlotUi() {
    SetupAbilityAmmoSlots();
    // With no ability the sprite is null, and SetSprite then hides both the icon and its
    // background.
    SetSprite(Ability == null ? null : AbilityData.IdleImageSprite);
  }


  void SetupAbilityAmmoSlots() {
    //Set sprites for ui, and index
    int abilityAmmoIndex = 0;
    // Slots are numbered 0, 1, 2… in hierarchy order, so each slot knows which ammo charge it
    // represents.
    foreach (AgentHudAbilityAmmoSlot slot in GetComponentsInChildren<AgentHudAbilityAmmoSlot>(true)) {
      slot.FullSprite = m_AbilityAmmoSlotFullSprite;
      slot.EmptySprite = m_AbilityAmmoSlotEmptySprite;

      slot.AbilityAmmoIndex = abilityAmmoIndex++;
    }
  }

  void UpdateTimers() {
    if (Ability == null) {
      return;
    }

    if (Ability.IsActive()) {
      // While active, the overlay shows the remaining active time, e.g. 0.25 left gives overlay
      // 0.25 and icon 0.75; a non-positive value shows a full overlay.
      UpdateFillAmount(Ability.GetTimeRemainingPct() > 0f ? Ability.GetTimeRemainingPct() : 1f);
    }
    else {
      // While idle, the overlay shows cooldown progress, or 0 so the icon is fully visible when
      // there is no cooldown.
      UpdateFillAmount(Ability.IsCoolingDown() ? Ability.GetCooldownPercentage() : 0f);
    }
  }


  /// <summary>
  /// Update radial fill amounts
  /// </summary>
  /// <param name="fillAmount">0 is empty, 1 is full</param>
  void UpdateFillAmount(float fillAmount) {
    m_CoolDownOverlay.fillAmount = fillAmount;
    // The two fills always add up to 1, so the overlay covers exactly the part of the icon that is
    // not shown.
    m_AbilityImage.fillAmount = 1 - fillAmount;
  }


  void SetSprite(Sprite sprite) {
    m_AbilityImage.sprite = m_CoolDownOverlay.sprite = sprite;
    // Icon and background are both hidden whenever no sprite is set.
    m_AbilityImage.enabled = m_AbilityBgImage.enabled = m_AbilityImage.sprite != null;
  }


  Color GetIdleColor() {
    return AbilityData != null ? AbilityData.IdleColor : Color.clear;
  }

  protected bool AbilityEnabled() {
    // AIEntity is tested with Unity's bool conversion, so a destroyed entity counts as absent.
    return AIEntity && Ability != null && Ability.IsEnabledForLocal;
  }

  public void UpdateEnabledState() {
    // OnClick and UpdateImageColor read this cached flag, so it only changes when UpdateUi runs or
    // this method is called.
    m_AbilityEnabled = AbilityEnabled();
  }

  public void OnAbilityChanged() {
    FullUiUpdate();
  }


  void DeregisterForEvents() {
    if (Manager.ApplicationQuitting) // App quiting causing crash when path lookup occurs
    {
      return;
    }

    if (Ability != null) {
      Ability.AbilityChanged -= OnAbilityModified;
    }

    INetworkPlayerManager playerManager = Manager.GetNetworkManager().PlayerManager;
    playerManager.AiControllerChanged -= AiControllerChanged;
    DebugOptions.OnOptionsSaved -= OnOptionSaved;
  }


  void FullUiUpdate() {
    SetupAbilitySlotUi();

    UpdateUi();
    UpdateShortcut();
  }

  void RegisterForEvents() {
    // Subscriptions are made only while active; OnDisable removes them, and OnEnable adds them
    // again.
    if ((m_Ability != null) && gameObject.activeInHierarchy) {
      m_Ability.AbilityChanged += OnAbilityModified;

      DebugOptions.OnOptionsSaved += OnOptionSaved;

      INetworkPlayerManager playerManager = Manager.GetNetworkManager().PlayerManager;
      playerManager.AiControllerChanged += AiControllerChanged;
    }
  }


  void OnOptionSaved() {
    UpdateShortcut();
  }


  void OnAbilityModified(Ability ability) {
    DirtyUi();
  }


  void AiControllerChanged() {
    if (gameObject.activeInHierarchy) {
      DirtyUi();
    }
  }


  #region Ability Updates

  void UpdateImageColor(bool abilityActive) {
    // Three states: active, usable, or unusable. In the unusable state the icon keeps its idle
    // color when it is only recharging but otherwise enabled, while the border always shows the
    // disabled color.
    if (abilityActive) {
      m_CoolDownOverlay.color = SrColors.AbilityActive;
      m_AbilityImage.color = SrColors.AbilityDisabled;
      SetBorderColor(m_AbilityImage.color);
    }
    else if (m_AbilityEnabled) {
      m_CoolDownOverlay.color = Color.clear;
      m_AbilityImage.color = GetIdleColor();
      SetBorderColor(m_AbilityImage.color);
    }
    else {
      m_CoolDownOverlay.color = SrColors.AbilityCoolingDown;
      if (m_Ability != null && 
          m_Ability.IsCoolingDown()) {
        if (m_Ability.GetEnabledIgnoringCooldDown()) {
          m_AbilityImage.color = GetIdleColor();
        }
        else {
          m_AbilityImage.color = SrColors.AbilityDisabled;
        }
      }
      else {
        m_AbilityImage.color = SrColors.AbilityDisabled;
      }

      SetBorderColor(SrColors.AbilityDisabled);
    }
  }

  void SetBorderColor(Color c) {
    m_Border.color = c;
  }

  //Update everything!
  void UpdateUi() {
    // Must run first, because UpdateImageColor reads the m_AbilityEnabled value it sets.
    UpdateEnabledState();

    UpdateImageColor(AbilityActive);
    UpdateTimers();

    UpdateAbilityAmmoSlots();
    
    if (Ability != null && Ability.IsActive()) {
      // Stopping earlier routines keeps repeated refreshes during one activation from running
      // several timer loops at once.
      StopAllCoroutines();
      StartCoroutine(UpdateWhileActiveRoutine());
    }
  }


  void DirtyUi() {
    m_UiDirty = true;
  }


  void UpdateDirtyUi() {
    if (m_UiDirty) {
      UpdateUi();
      m_UiDirty = false;
    }
  }


  void LateUpdate() {
    UpdateDirtyUi();
  }


  // Keep updating while the ability is active
  System.Collections.IEnumerator UpdateWhileActiveRoutine() {
    // Runs once per frame and ends once the ability is null or no longer active.
    while (AbilityActive) {
      UpdateTimers();

      yield return null;
    }
  }


  void UpdateShortcut() {
    //Updates key shortcut 
    string keyLetter = null;

    if (Ability != null && DebugOptions.GetUser().m_ShowAbilityShortcuts) {
      KeyRemap mapping = KeyRemapper.GetMappingForAbility(Ability.GetID());

      if (mapping != null) {
        // A mapping with no key gives an empty string, which hides the key rect just as null does.
        keyLetter = mapping.m_Key != KeyCode.None ? KeyRemapper.GetKeyNameShort(mapping.m_Key) : string.Empty;
      }
    }

    ShortCutKey.text = keyLetter;
    m_ShortCutKeyRect.gameObject.SetActive(!string.IsNullOrEmpty(keyLetter));
  }

  #endregion

  #region Ammo

  void UpdateAbilityAmmoSlots() {
    foreach (AgentHudAbilityAmmoSlot ammo in m_AbilityAmmoSlots) {
      // All slots are hidden when there is no ability; only slots that are shown get updated.
      ammo.gameObject.SetActive(Ability != null);
      if (ammo.gameObject.activeSelf) {
        ammo.UpdateAmmoSlot(Ability);
      }
    }
  }

  #endregion


  public void OnClick() {
    if (m_AbilityEnabled) {
      Manager.GetAudioManager().Play(Manager.GetAudioManager().m_AgentHudSelectAbility);
      // The request uses the entity's UID and the ability id; the sound plays before the request
      // is sent.
      Manager.GetInputControl().ActivateAbility(AIEntity.m_UID.GetID(), Ability.GetID());
    }
    else {
      Manager.GetAudioManager().Play(Manager.GetAudioManager().m_SelectUnavailable);
    }

    // Clears the EventSystem selection so the button is not left selected after the click.
    UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
  }


  #region IToolTipQuery Implementation

  public string GetToolTipText(GameObject go) {
    // No ability gives an empty tooltip.
    return Ability != null ? Ability.GetToolTip() : string.Empty;
  }

  #endregion
}
