/*
 * Drives the weapon part of an agent HUD for one AI entity: an ammo slider, low-ammo and
 * current-weapon indicators, a weapon counter, and a foldout of weapons to pick from. Assigning
 * Entity unhooks events from the previous entity, passes the new one to each child indicator,
 * refreshes, then hooks the new entity's selection and weapon events plus the network
 * controller-changed event. Those events and OnEnable refresh only selection visuals, the
 * current-weapon image, the foldout and button interactivity. The ammo slider and low-ammo
 * indicator change only when an owner calls UpdateUi. Toggle and set-weapon requests go through
 * the local player, and only while the entity is locally controlled.
 */
using System.Collections;
using Assets.Scripts.ui;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class AgentHudWeaponUi : MonoBehaviour, IToolTipQuery
{
    public Slider m_AmmoSlider;
    public WeaponCounterUi m_WeaponCounter;

    public LowAmmoIndicatorUi m_LowAmmoIndicator;
    public CurrentWeaponIndicatorUi m_CurrentWeaponIndicator;

    public UiPrefabContainer m_WeaponFoldout;

    public Button m_ToggleFoldOutButton;
    public Button m_ToggleButtonWeapon;

    [Tooltip("Enabled when ai entity selected")]
    public GameObject m_SelectedObject;

    [Tooltip("Enabled when ai entity deselected")]
    public GameObject m_DeselectedObject;

    public GameObject m_NonLocallyControlledSelectedObject;
    public GameObject m_NonLocallyControlledDeselectedObject;

    public WeaponOutIndicator m_WeaponOutIndicator;

    private AIEntity m_Entity;

    protected Client Client
    {
        get { return Manager.GetInputControl().m_Client; }
    }

    public WeaponFoldoutUi WeaponFoldout
    {
        get { return m_WeaponFoldout.GetComponentInInstance<WeaponFoldoutUi>(true); }
    }

    public Button ToggleButtonWeapon
    {
        get { return m_ToggleButtonWeapon; }
    }

    public AIEntity Entity
    {
        get { return m_Entity; }

        // DeregisterForEvents reads Entity, so it must run while m_Entity still holds the old
        // entity; registration runs after the swap. Assigning the same entity again does nothing,
        // so a repeat assignment never adds handlers twice.
        set
        {
            if (m_Entity != value)
            {
                DeregisterForEvents();
                m_Entity = value;
                OnEntityChanged();
                RegisterForEvents();
            }
        }
    }

    public Weapons EntityWeapons
    {
        // Uses Unity's bool conversion, so a destroyed entity also yields null.
        get { return  !Entity ? null : Entity.m_Weapons; }
    }

    public Button ToggleFoldOutButton
    {
        get { return m_ToggleFoldOutButton; }
    }

    private uint NID
    {
        // Zero when no entity is set; this id identifies the entity in requests sent through the
        // local player.
        get { return Entity == null ? 0 : Entity.GetNID(); }
    }


    private void OnEnable()
    {
        // The foldout always starts closed when this object is enabled, and the other visuals are
        // resynced to the current entity.
        ShowFoldout(false);
        UpdateSelectedState();
        UpdateWeaponIndicator();
        UpdateFoldout();
        UpdateWeaponsButtons();
    }

    private void Awake()
    {
        // These three listeners are added once for the component's lifetime and are not removed in
        // this class.
        WeaponFoldout.OnWeaponSelected += OnSelectWeapon;
        ToggleFoldOutButton.onClick.AddListener(OnToggleFoldout);
        ToggleButtonWeapon.onClick.AddListener(OnWeaponClick);
        UpdateWeaponsButtons();
    }

    private void OnDestroy()
    {
        if (!Manager.ApplicationQuitting)
            DeregisterForEvents();
    }


    private void UpdateWeaponsButtons()
    {
        Button weaponButton = ToggleButtonWeapon;
        bool locallyControlled = IsLocallyControlled();
        // Both buttons become non-interactable for an entity controlled by another player, or when
        // no entity is set.
        ToggleFoldOutButton.interactable = locallyControlled;
        weaponButton.interactable = locallyControlled;
    }

    private void OnToggleFoldout()
    {
        ShowFoldout(!WeaponFoldout.gameObject.activeSelf);
        // Clears the EventSystem selection so the clicked button is not left as the selected
        // object.
        EventSystem.current.SetSelectedGameObject(null);
    }

    private void OnEntityChanged()
    {
        m_LowAmmoIndicator.Entity = Entity;
        m_CurrentWeaponIndicator.Entity = Entity;
        m_WeaponCounter.AiEntity = Entity;
        WeaponFoldout.AiEntity = Entity;
        m_WeaponOutIndicator.AIEntity = Entity;
        UpdateSelectedState();
        UpdateFoldout();
        UpdateWeaponIndicator();
        UpdateWeaponsButtons();
    }

    private void RegisterForEvents()
    {
        // Entity hooks are made only when an entity exists, but the controller-changed hook is
        // always added; DeregisterForEvents mirrors the same structure.
        if (Entity)
        {
            Entity.m_Selectable.OnSelectedChanged += OnEntitySelected;

            if (Entity.m_Weapons)
            {
                // All three weapon events share one handler, which refreshes the foldout and the
                // current-weapon image.
                Entity.m_Weapons.OnWeaponOut += OnWeaponChanged;
                Entity.m_Weapons.WeaponChanged += OnWeaponChanged;
                Entity.m_Weapons.OnWeaponAway += OnWeaponChanged;
            }
        }

        Manager.GetNetworkManager().PlayerManager.AiControllerChanged += OnAiControllerChanged;
    }

    private void OnAiControllerChanged()
    {
        UpdateSelectedState();
        UpdateWeaponIndicator();
        UpdateFoldout();
        UpdateWeaponsButtons();
    }

    private void DeregisterForEvents()
    {
        if (Entity)
        {
            Entity.m_Selectable.OnSelectedChanged -= OnEntitySelected;

            if (Entity.m_Weapons)
            {
                Entity.m_Weapons.OnWeaponOut -= OnWeaponChanged;
                Entity.m_Weapons.WeaponChanged -= OnWeaponChanged;
                Entity.m_Weapons.OnWeaponAway -= OnWeaponChanged;
            }
        }

        Manager.GetNetworkManager().PlayerManager.AiControllerChanged -= OnAiControllerChanged;
    }

    private void OnEntitySelected(bool selected)
    {
        UpdateFoldout();
        UpdateWeaponIndicator();
        UpdateSelectedState();
    }

    private void OnWeaponChanged()
    {
        UpdateFoldout();
        UpdateWeaponIndicator();
    }

    private void UpdateWeaponIndicator()
    {
        m_CurrentWeaponIndicator.UpdateActiveWeaponImage();
    }

    private void UpdateFoldout()
    {
        // A hidden foldout is not rebuilt on weapon or selection events.
        if (WeaponFoldout && WeaponFoldout.gameObject.activeInHierarchy)
        {
            WeaponFoldout.UpdateUi();
        }
    }

    /// <summary>
    /// Ammo visuals are polled: HijackedHudUi calls this every frame while the weapon HUD is
    /// active.
    /// </summary>
    public void UpdateUi()
    {
        UpdateAmmoSlider();
        m_LowAmmoIndicator.UpdateAmmoIndicator();
    }

    private void UpdateSelectedState()
    {
        SetSelectedUiState(IsSelected());
    }

    private bool IsSelected()
    {
        return Entity != null && Entity.IsSelected();
    }

    /// <summary>
    /// With all four objects assigned, exactly one is active: selected or deselected, crossed with
    /// local or other control. Example: a selected entity controlled by another player enables only
    /// m_NonLocallyControlledSelectedObject. With no entity, both flags are false, so the non-local
    /// deselected object shows.
    /// </summary>
    private void SetSelectedUiState(bool selected)
    {
        bool locallyControlled = Entity && Entity.IsLocallyControlled();
        if (m_DeselectedObject != null)
        {
            m_DeselectedObject.gameObject.SetActive(selected == false && locallyControlled);
        }

        if (m_SelectedObject != null)
        {
            m_SelectedObject.gameObject.SetActive(selected && locallyControlled);
        }

        if (m_NonLocallyControlledDeselectedObject != null)
        {
            m_NonLocallyControlledDeselectedObject.gameObject.SetActive(selected == false && locallyControlled == false);
        }

        if (m_NonLocallyControlledSelectedObject != null)
        {
            m_NonLocallyControlledSelectedObject.gameObject.SetActive(selected && locallyControlled == false);
        }
    }

    private void UpdateAmmoSlider()
    {
        // Without an entity the slider shows zero.
        float ammoPct = Entity == null ? 0 : Entity.GetAmmoPct();
        m_AmmoSlider.value = ammoPct;
    }

    public void OnWeaponClick()
    {
        if (IsLocallyControlled())
        {
            Manager.GetAudioManager().Play(Manager.GetAudioManager().m_TogglePrimaryWeapon);
            // The foldout closes only when a request was actually sent.
            Manager.LocalPlayer.ClientToggleWeapon(NID);

            ShowFoldout(false);
        }

        // Focus is cleared even when the click was ignored.
        EventSystem.current.SetSelectedGameObject(null);
    }

    private bool IsLocallyControlled()
    {
        return Entity && Entity.IsLocallyControlled();
    }

    public void ShowFoldout(bool show)
    {
        WeaponFoldout.gameObject.SetActive(show);

        if (show)
        {
            // Stopping coroutines first keeps a single close watcher when the foldout is reopened;
            // it also stops any other coroutine running on this component.
            StopAllCoroutines();
            StartCoroutine(CloseFoldoutOnNextClickRoutine());
        }
    }

    private IEnumerator CloseFoldoutOnNextClickRoutine()
    {
        // The next mouse click closes the foldout, wherever that click lands.
        yield return this.WaitForNextMouseClick();
        ShowFoldout(false);
    }

    public void OnSelectWeapon(int _weaponIndex)
    {
        if (IsLocallyControlled())
        {
            Manager.GetAudioManager().Play(Manager.GetAudioManager().m_SelectWeapon);
            ShowFoldout(false);
            // The foldout index is turned into a weapon type through the entity before the request
            // is sent.
            Manager.LocalPlayer.ClientSetWeapon(NID, Entity.GetWeaponType(_weaponIndex));
        }
    }

    public string GetToolTipText(GameObject go)
    {
        // Only the ammo slider and the weapon toggle button have tooltips; any other object gets
        // null.
        if (go == m_AmmoSlider.gameObject)
        {
            return GetAmmoToolTip();
        }

        if (go == m_ToggleButtonWeapon.gameObject)
        {
            return GetToggleWeaponToolTip();
        }

        return null;
    }

    /// <summary>
    /// Builds newline-separated text: the weapon name, then "+" and the augmentation's localized
    /// name if the entity has one for this weapon type, then the ammo count when requested.
    /// Example: a weapon with no augmentation and includeAmmo true gives its name, a newline, then
    /// "30/100".
    /// </summary>
    public static string GetToolTip(AIEntity aiEntity, Weapon weapon, bool includeAmmo)
    {
        string text = weapon.Name();

        ItemManager.ItemData weaponUpgrade = aiEntity.GetItems().GetWeaponAugmentation(weapon.GetWeaponType());
        if (weaponUpgrade != null)
        {
            text += "\n+" + weaponUpgrade.m_LocName;
        }

        if (includeAmmo)
        {
            text += "\n" + GetAmmoCountText(weapon);
        }

        return text;
    }

    private string GetToggleWeaponToolTip()
    {
        string toolTipText = null;
        Weapon weapon = CurrentWeapon();
        if (weapon != null)
        {
            // The toggle button tooltip leaves out ammo; the ammo slider's tooltip shows it.
            toolTipText = GetToolTip(Entity, weapon, false);
        }
        return toolTipText;
    }

    public static string GetAmmoCountText(Weapon weapon)
    {
        if (weapon.Has_infinite_ammo())
        {
            return TextManager.GetLoc("WEAPON_UNLIMITED");
        }

        // Example: 12 rounds of a 30 maximum renders as "12/30". Infinite-ammo weapons return the
        // localized label instead.
        return weapon.Get_ammo() + "/" + weapon.GetMaxAmmo();
    }

    private string GetAmmoToolTip()
    {
        Weapon weapon = CurrentWeapon();
        if (weapon != null)
        {
            return GetAmmoCountText(weapon);
        }
        return null;
    }

    private Weapon CurrentWeapon()
    {
        // Passes the same true argument that CurrentWeaponIndicatorUi uses, so the tooltip and the
        // indicator image describe the same weapon.
        return Entity == null ? null : Entity.GetCurrentWeapon(true);
    }
}
