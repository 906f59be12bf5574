/*
 * Runs one ability of a game entity as a state machine that moves from ready to prepped to
 * activating to active and back to ready, and cancelling returns it to ready from any other state.
 * AdvanceAbility is the single step function: it checks the gates for the current state, may
 * forward the step to the network client, then calls SetState. SetState's entry hooks
 * (PreppedStart, ActivatingStart, ActiveStart) can advance again at once, so one call can cascade
 * through several states. Cooldown, energy cost, ammo use and adding or removing modifiers are
 * each bound to a When moment read from the AbilityData that built the ability. Logic is meant to
 * be called each frame to run per-state logic, tick cooldown and ammo regeneration, and recompute
 * the enabled flag, which goes out through ValueBroadcaster IDs and the AbilityChanged callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Subclasses change behaviour by overriding the protected virtual hooks; the constructor uses
/// reflection to detect which activating and mouse hooks a subclass overrides and changes the flow
/// to match.
/// </summary>
public class Ability : IAmmoReciever, IEffectCanHazSome
{
    /// <summary>
    /// Public, so a direct write skips the State setter's NotifyChanged and the entry hooks that
    /// SetState runs.
    /// </summary>
    public Ability.AbilityState m_State;
    /// <summary>
    /// True only while AdvanceAbilityNet or CancelNet is running; it stops AdvanceAbility and
    /// Cancel from sending the same step back to the client.
    /// </summary>
    public bool m_UpdateFromNetwork;
    private Ability.When m_RemoveModifiersWhen;
    private float m_CooldownTime;
    private ModifierType m_CooldownSpeedModifier;
    /// <summary>
    /// Seconds of cooldown left, counted down in DoCooldownLogic and scaled by
    /// GetCooldownMultiplier; any value above zero makes IsCoolingDown true.
    /// </summary>
    protected float m_CooldownTimer;
    protected float m_EnergyCost;
    protected float m_EnergyCostPerSecond;
    protected ModifierType m_ActiveTimeModifier;
    /// <summary>
    /// Set to -1 for passive abilities. A value of 0 makes ActiveLogic finish on its first call, a
    /// positive value starts a timer, and a negative value never ends the active phase by time.
    /// </summary>
    protected float m_ActiveTime;
    /// <summary>
    /// Seconds of active time left; StartTimer sets it and DoTimerLogic counts it down, while
    /// RevertCommon resets it to zero.
    /// </summary>
    protected float m_Timer;
    /// <summary>
    /// Passed as the source key to Modifiers.AddModifiers and RemoveModifiers, so the modifiers
    /// this instance adds can be removed by the same key.
    /// </summary>
    protected ulong m_UID;
    protected int m_ID;
    public string m_Name;
    /// <summary>
    /// Set when a ready ability is advanced with ignoreSelectionCheck; while set,
    /// PassesSelectedCheck can pass without the agent being selected. RevertCommon clears it.
    /// </summary>
    private bool m_UIInitiated;
    private bool m_RequiresWeaponCheck;
    /// <summary>
    /// One bit per WeaponType value: mask 5 accepts weapon types 0 and 2. A mask of 0 passes only
    /// when the entity has no weapon.
    /// </summary>
    private int m_WeaponCheckMask;
    protected UID m_Owner;
    protected AIEntity m_AIEntity;
    protected float m_Range;
    protected float m_TargetRange;
    private ModifierType m_RangeModifier;
    protected Material m_RangeMaterial;
    private KeyCode m_KeyboardShortcut;
    protected AbilityDelayType m_Delay;
    /// <summary>
    /// Applied to the owner; m_ModifiersTarget below goes to the target, with its amounts scaled by
    /// the owner's modifiers.
    /// </summary>
    protected ModifierData5L[] m_Modifiers;
    protected ModifierData5L[] m_ModifiersTarget;
    protected Texture2D m_CursorTex;
    protected float m_MaxAmmo;
    /// <summary>
    /// Kept as a float so regeneration can add fractions; GetAmmoCount reports the whole count.
    /// </summary>
    protected float m_Ammo;
    private ModifierType m_AmmoOffsetModifier;
    protected float m_AmmoPerPack;
    protected Modifiers m_Mods;
    protected Energy m_Energy;
    public Transform m_Target;
    private bool m_RequiresPrep;
    private bool m_RequiresActivating;
    private bool m_HandlesMouseOverOut;
    public AIAbilities m_ProvidesAIAbility;
    /// <summary>
    /// Set by DoEnergyDrain and cleared by RevertCommon; while set, Cancel gives back GetEnergyCost
    /// to the Energy component.
    /// </summary>
    private bool m_RefundEnergyIfCanceled;
    public bool m_AvailableWhenDowned;
    public bool m_AvailableWhenDead;
    /// <summary>
    /// One bit per AIEventNotification value; the constructor checks bits 0 through 20 and
    /// registers AIEntityEventCancel for each bit that is set.
    /// </summary>
    public int m_CancelEventMask;
    /// <summary>
    /// Indexed by the AbilityState value, so entry 1 decides what a move does while the ability is
    /// prepped.
    /// </summary>
    public AbilityInstruction[] m_OnMove;
    private UIGroundCircle m_GroundCircle;
    private UIGroundCircle m_TargetCircle;
    protected Action<Ability> m_AbilityChanged;
    protected Transform m_RollOverTarget;
    protected SECTR_AudioCue m_CueClicked;
    protected SECTR_AudioCue m_CuePrepped;
    protected SECTR_AudioCue m_CueActivate;
    protected SECTR_AudioCue m_CueCancel;
    protected SECTR_AudioCue m_CueFinish;
    /// <summary>
    /// This and the When fields below hold defaults that the constructor overwrites from the data;
    /// passive abilities get When.Wait for cost, cooldown and ammo.
    /// </summary>
    private Ability.When m_AddModifiersWhen = Ability.When.ActiveStart;
    private Ability.When m_CooldownWhen = Ability.When.ActiveEnd;
    private Ability.When m_EnergyCostWhen = Ability.When.ActiveStart;
    protected bool m_DoesntRequireAgentSelectedWhenUIInitiated = true;
    private bool m_RequiresAgentSelected = true;
    protected bool m_CancelOnWrongMouseClick = true;
    private MouseButton m_TriggerMouseButton = MouseButton.NONE;
    protected List<EffectManager.EffectID> m_MyEffects = new List<EffectManager.EffectID>();
    protected List<EffectManager.EffectID> m_TargetEffects = new List<EffectManager.EffectID>();
    protected List<float> m_TargetEffectTimeOuts = new List<float>();
    /// <summary>
    /// The broadcast IDs stay -1 until the constructor looks them up by name.
    /// </summary>
    private int m_BroadcastTimerID = -1;
    private int m_BroadcastEnabled = -1;
    private int m_BroadcastAvailable = -1;
    protected int m_BroadcastAmmoID = -1;
    private int m_BroadcastAmmoMaxID = -1;
    private int m_BroadcastActiveID = -1;
    /// <summary>
    /// The base class only reads this in CheckToUnPrepFromMouseOut; a subclass can clear it to keep
    /// its state on mouse out.
    /// </summary>
    protected bool m_MouseOutRevertsState = true;
    protected bool m_IsEnabled = true;
    private Ability.When m_UseAmmoWhen = Ability.When.ActiveStart;
    /// <summary>
    /// Last aimed point; FindValidTarget and AdvanceAbility write it, and the AdvanceAbility
    /// overload without a point reuses it.
    /// </summary>
    protected Vector3 m_TargetPos = Vector3.zero;
    public bool m_AvailableWhenAlive = true;
    /// <summary>
    /// The base class only ever sets this to true, on a state or enabled change; clearing it is
    /// left to whoever reads UIDirty.
    /// </summary>
    private bool m_UIDirty = true;
    private bool m_IsAvailable = true;
    /// <summary>
    /// WeaponType.Max stands for no weapon in Logic, so the first Logic call that sees a weapon
    /// triggers an UpdateEnabled.
    /// </summary>
    private WeaponType m_PrevWeaponType = WeaponType.Max;

    /// <summary>
    /// Copies the data into fields, but a passive delay forces no keyboard shortcut, no cooldown,
    /// no energy cost, no trigger button and an active time of -1. It then wires event callbacks,
    /// looks up broadcast IDs, sets up ammo and finally computes availability and the enabled flag.
    /// </summary>
    public Ability(Ability.AbilityData _data, UID _owner)
    {
        m_Name = _data.m_Name;
        m_UID = UID.CreateUniqueID();
        m_ID = _data.m_ID;
        m_Owner = _owner;
        m_AIEntity = m_Owner.GetComponent<AIEntity>();
        m_Delay = _data.m_delay;
        // Negative ranges clamp to 0; with both ranges at 0 the range material and range modifier
        // keep their defaults, and CreateGroundCircle needs a range above 0 to draw anything.
        m_Range = Mathf.Max(0f, _data.m_Range);
        m_TargetRange = Mathf.Max(0f, _data.m_TargetRange);
        if (m_Range > 0f || m_TargetRange > 0f)
        {
            m_RangeMaterial = _data.m_RangeMaterial;
            m_RangeModifier = _data.m_RangeModifier;
        }
        m_CueClicked = _data.m_CueClicked;
        m_CuePrepped = _data.m_CuePrepped;
        m_CueActivate = _data.m_CueActivate;
        m_CueCancel = _data.m_CueCancel;
        m_CueFinish = _data.m_CueFinish;
        m_KeyboardShortcut = m_Delay != AbilityDelayType.passive ? _data.m_KeyboardShortcut : KeyCode.None;
        m_Modifiers = _data.m_Modifiers;
        m_ModifiersTarget = _data.m_ModifiersTarget;
        m_MyEffects = _data.m_MyEffects;
        m_TargetEffects = _data.m_TargetEffects;
        m_TargetEffectTimeOuts = _data.m_TargetEffectTimeOuts;
        m_CooldownTime = m_Delay != AbilityDelayType.passive ? Mathf.Max(0f, _data.m_CooldownTime) : 0f;
        if (m_CooldownTime > 0f)
        {
            m_CooldownSpeedModifier = _data.m_CooldownSpeedModifier;
        }
        m_CursorTex = _data.m_CursorTex;
        m_EnergyCost = m_Delay != AbilityDelayType.passive ? _data.m_EnergyCost : 0f;
        m_EnergyCostPerSecond = m_Delay != AbilityDelayType.passive ? _data.m_EnergyCostPerSecond : 0f;
        m_RequiresAgentSelected = _data.m_RequiresAgentSelected && m_Delay != AbilityDelayType.passive;
        m_RequiresWeaponCheck = _data.m_RequiresWeaponCheck;
        m_WeaponCheckMask = _data.m_WeaponCheckMask;
        m_TriggerMouseButton = m_Delay != AbilityDelayType.passive ? _data.m_TriggerMouseButton : MouseButton.NONE;
        // Cancelling on a wrong click needs a real trigger button, so an ability with
        // MouseButton.NONE never cancels this way.
        m_CancelOnWrongMouseClick = m_TriggerMouseButton != MouseButton.NONE && _data.m_CancelOnWrongMouseClick && m_Delay != AbilityDelayType.passive;
        m_ActiveTime = m_Delay != AbilityDelayType.passive ? _data.m_ActiveTime : -1f;
        if (m_ActiveTime > 0f)
        {
            m_ActiveTimeModifier = _data.m_ActiveTimeModifier;
        }
        m_CancelEventMask = _data.m_CancelEventMask;
        // Example: a mask of 5 registers cancel callbacks for events 0 and 2 only. Remove runs the
        // same loop to unregister them.
        for (int eventIndex = 0; eventIndex < 21; eventIndex++)
        {
            if (((1 << eventIndex) & m_CancelEventMask) > 0 && m_AIEntity != null)
            {
                m_AIEntity.RegisterEventCallback((AIEventNotification)eventIndex, new AIEntityEvent(AIEntityEventCancel));
            }
        }
        m_AvailableWhenAlive = _data.m_AvailableWhenAlive;
        m_AvailableWhenDead = _data.m_AvailableWhenDead;
        m_AvailableWhenDowned = _data.m_AvailableWhenDowned;
        m_OnMove = _data.m_OnMove;
        // The move callback is registered once, and only when at least one state has an
        // instruction other than None.
        if (m_OnMove != null && m_AIEntity != null)
        {
            bool reactsToMove = false;
            for (int i = 0; i < m_OnMove.Length; i++)
            {
                if (m_OnMove[i] != AbilityInstruction.None)
                {
                    reactsToMove = true;
                    break;
                }
            }
            if (reactsToMove)
            {
                m_AIEntity.RegisterEventCallback(AIEventNotification.Moved, new AIEntityEvent(AIEntityEventCallback));
            }
        }
        // Broadcast names join the owner ID and the ability ID, so owner 12 with ability 7 uses
        // names such as "12_7_TIMER".
        uint ownerID = m_Owner.GetID();
        string prefix = ownerID + "_" + m_ID;
        m_BroadcastTimerID = ValueBroadcaster.GetIDIndex(prefix + "_TIMER");
        m_BroadcastEnabled = ValueBroadcaster.GetIDIndex(prefix + "_ENABLED");
        m_BroadcastAvailable = ValueBroadcaster.GetIDIndex(prefix + "_ABILITY_AVAILABLE");
        m_BroadcastAmmoID = ValueBroadcaster.GetIDIndex(prefix + "_AMMO");
        m_BroadcastAmmoMaxID = ValueBroadcaster.GetIDIndex(prefix + "_AMMO_MAX");
        m_BroadcastActiveID = ValueBroadcaster.GetIDIndex(prefix + "_ACTIVE");
        // SetAmmoLevel runs before m_Mods and m_Energy are fetched, so any enabled value it
        // computes is provisional; the UpdateAvailable and UpdateEnabled calls at the end
        // recompute it.
        SetAmmoLevel(_data.m_Ammo);
        m_AmmoOffsetModifier = _data.m_AmmoOffsetModifier;
        m_AmmoPerPack = _data.m_AmmoPerPack;
        // The starting ammo count becomes the maximum: data ammo 3 gives a max of 3, and
        // GetMaxAmmo adds any offset modifier on top.
        m_MaxAmmo = GetAmmoCount();
        ValueBroadcaster._Broadcast(m_BroadcastAmmoMaxID, Mathf.FloorToInt(GetMaxAmmo()));
        m_Mods = m_Owner.GetComponent<Modifiers>();
        m_Energy = m_Owner.GetComponent<Energy>();
        m_AddModifiersWhen = _data.m_AddModifiersWhen;
        m_RemoveModifiersWhen = _data.m_RemoveModifiersWhen;
        // No branch anywhere tests for When.Wait, so cooldown, energy cost and ammo use set to
        // Wait never happen.
        m_CooldownWhen = (m_Delay != AbilityDelayType.passive && m_CooldownTime > 0f) ? _data.m_CooldownWhen : Ability.When.Wait;
        m_EnergyCostWhen = (m_Delay != AbilityDelayType.passive && m_EnergyCost > 0f) ? _data.m_EnergyCostWhen : Ability.When.Wait;
        m_UseAmmoWhen = (m_Delay != AbilityDelayType.passive && GetMaxAmmo() > 0f) ? _data.m_UseAmmoWhen : Ability.When.Wait;
        // Only abilities that wait for a position or target stay in prepped; PreppedStart advances
        // every other kind at once.
        m_RequiresPrep = m_Delay == AbilityDelayType.waitForPosition || m_Delay == AbilityDelayType.waitForTarget;

        // The hooks are protected, so the lookup has to include non-public instance methods.
        BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
        string[] activatingMethods = new string[] { "ActivatingStart", "ActivatingLogic" };
        m_RequiresActivating = false;
        for (int i = 0; !m_RequiresActivating && i < activatingMethods.Length; i++)
        {
            MethodInfo method = GetType().GetMethod(activatingMethods[i], flags);
            // GetBaseDefinition returns the method as first declared on the base class. If the
            // method found is declared elsewhere, a subclass overrides ActivatingStart or
            // ActivatingLogic, and only then does the ability stop in the activating state.
            // Otherwise ActivatingStart passes straight through to active. (The two are reflected
            // from different types, so they are compared by where they are declared.)
            m_RequiresActivating = method.DeclaringType != method.GetBaseDefinition().DeclaringType;
        }
        // If no mouse hook is overridden, HandleMouseOver and HandleMouseOverPreTest skip all
        // target finding.
        string[] mouseMethods = new string[] { "HandleMouseOverReady", "HandleMouseOverPrepped", "HandleMouseOverActive", "HandleMouseOutReady", "HandleMouseOutPrepped", "HandleMouseOutActive" };
        m_HandlesMouseOverOut = false;
        for (int i = 0; !m_HandlesMouseOverOut && i < mouseMethods.Length; i++)
        {
            MethodInfo method = GetType().GetMethod(mouseMethods[i], flags);
            m_HandlesMouseOverOut = method.DeclaringType != method.GetBaseDefinition().DeclaringType;
        }
        // m_IsAvailable starts true, so an owner that is not allowed to use the ability turns it
        // unavailable here, and the Cancel that follows does nothing because the state is still
        // ready.
        UpdateAvailable();
        UpdateEnabled();
    }

    /// <summary>
    /// Only the ID and the raw float ammo are saved; state, timers and cooldown are not.
    /// </summary>
    public virtual Ability.SaveAbility ToSave()
    {
        return new Ability.SaveAbility(this);
    }

    /// <summary>
    /// A save with a different ID is logged and ignored. Ammo is written straight to the field, so
    /// unlike SetAmmoLevel nothing is broadcast and the enabled flag is not refreshed.
    /// </summary>
    public virtual void FromSave(Ability.SaveAbility a)
    {
        if (a.m_ID != GetID())
        {
            Debug.LogError("Trying to load ability data into wrong ability: " + a.m_ID + " into " + GetID());
            return;
        }
        m_Ammo = a.m_Ammo;
    }

    public bool isPassive
    {
        get { return m_Delay == AbilityDelayType.passive; }
    }

    public bool isInstant
    {
        get { return m_Delay == AbilityDelayType.instant; }
    }

    public Action<Ability> AbilityChanged
    {
        get { return m_AbilityChanged; }
        set { m_AbilityChanged = value; }
    }

    public bool IsEnabled
    {
        get { return m_IsEnabled; }
    }

    public bool IsEnabledForLocal
    {
        // Adds OwnerCheck, so abilities limited to the local player read as disabled on entities
        // controlled elsewhere.
        get { return IsEnabled && OwnerCheck(); }
    }

    protected Client Client
    {
        get { return Manager.GetInputControl().m_Client; }
    }

    public Ability.AbilityState State
    {
        get { return m_State; }
        // NotifyChanged fires only on a real change; setting the same state is silent.
        set
        {
            if (m_State != value)
            {
                m_State = value;
                NotifyChanged();
            }
        }
    }

    /// <summary>
    /// Only a side that is not a remote client pushes ammo and the active flag to the entity;
    /// remote clients read the ammo back in GetAmmoCount.
    /// </summary>
    public void UpdateSyncedState()
    {
        if (m_AIEntity != null && !SrNetworkManager.RemoteClient)
        {
            m_AIEntity.SetAbilityState(m_ID, GetAmmoCount(), IsActive());
        }
    }

    /// <summary>
    /// An override of 0 means no override. Otherwise the override becomes both the current ammo and
    /// the new base maximum; GetMaxAmmo still adds the offset modifier.
    /// </summary>
    public void ApplyOverrides(ItemManager.ItemData _iData)
    {
        if (_iData != null && _iData.m_OverrideAmmo != 0 && _iData.m_OverrideAmmo != GetAmmoCount())
        {
            SetAmmoLevel(_iData.m_OverrideAmmo);
            m_MaxAmmo = GetAmmoCount();
            ValueBroadcaster._Broadcast(m_BroadcastAmmoMaxID, Mathf.FloorToInt(GetMaxAmmo()));
        }
    }

    public void NotifyChanged()
    {
        Utils.SafeInvoke(AbilityChanged, this);
    }

    /// <summary>
    /// Rechecks the mask, because the callback receives every event it was registered for.
    /// </summary>
    public void AIEntityEventCancel(AIEntity _target, AIEventNotification _event)
    {
        if (((1 << (int)_event) & m_CancelEventMask) > 0)
        {
            Cancel();
        }
    }

    public void LogDebug(string _str)
    {
        DEBUG_text.SetText(DebugPage.Persistent, m_Owner.transform, string.Concat(this, _str), false, 0);
    }

    protected void Log(string _str, int _lvl = 0)
    {
        if (m_AIEntity != null)
        {
            m_AIEntity.Log(_str, _lvl);
        }
    }

    /// <summary>
    /// A passive ability is advanced once from ready. With no prep and no activating override it
    /// runs ready to prepped to activating to active in that one call, and its active time of -1
    /// keeps it active.
    /// </summary>
    public virtual void Init()
    {
        if (m_Delay == AbilityDelayType.passive)
        {
            AdvanceAbility(null, false, false);
        }
    }

    public bool UIDirty
    {
        get { return m_UIDirty; }
        set { m_UIDirty = value; }
    }

    /// <summary>
    /// Private setter only; it notifies listeners on change, and UpdateAvailable does the broadcast
    /// and the follow-up.
    /// </summary>
    private bool IsAvailable
    {
        set
        {
            if (m_IsAvailable != value)
            {
                m_IsAvailable = value;
                NotifyChanged();
            }
        }
    }

    /// <summary>
    /// Listeners hear only about changes in the whole count: going from 2.3 to 2.9 stays at 2 and
    /// is silent, while going from 2.9 to 3.05 broadcasts 3 and refreshes the enabled flag.
    /// </summary>
    public void SetAmmoLevel(float _value)
    {
        if (m_Ammo != _value)
        {
            int previousCount = GetAmmoCount();
            m_Ammo = _value;
            if (previousCount != GetAmmoCount())
            {
                ValueBroadcaster._Broadcast(m_BroadcastAmmoID, GetAmmoCount());
                UpdateAndNotify();
            }
        }
    }

    /// <summary>
    /// Remote clients report the synced count. Elsewhere, the 0.01 added before flooring makes
    /// 2.995 count as 3 despite float error.
    /// </summary>
    public int GetAmmoCount()
    {
        if (m_AIEntity != null && SrNetworkManager.RemoteClient)
        {
            return m_AIEntity.GetSyncedAbilityAmmoCount(m_ID);
        }
        return Mathf.FloorToInt(m_Ammo + 0.01f);
    }

    public bool isServer
    {
        get { return NetworkServer.active; }
    }

    /// <summary>
    /// Marks the UI dirty, broadcasts and notifies only when the value actually changes.
    /// </summary>
    protected virtual void SetEnabled(bool val)
    {
        if (m_IsEnabled != val)
        {
            UIDirty = true;
            m_IsEnabled = val;
            ValueBroadcaster._Broadcast(m_BroadcastEnabled, m_IsEnabled);
            NotifyChanged();
        }
    }

    /// <summary>
    /// Returns whether the flag changed; UpdateAndNotify relies on this to avoid a second
    /// notification.
    /// </summary>
    public bool UpdateEnabled()
    {
        bool desired = GetDesiredEnabledValue();
        if (m_IsEnabled != desired)
        {
            SetEnabled(desired);
            return true;
        }
        return false;
    }

    protected virtual bool GetDesiredEnabledValue()
    {
        return !IsCoolingDown() && GetEnabledIgnoringCooldDown();
    }

    /// <summary>
    /// An active toggle ability still counts as enabled, so it can be pressed again to switch off;
    /// every other non-ready state is disabled.
    /// </summary>
    public bool GetEnabledIgnoringCooldDown()
    {
        return m_IsAvailable
            && (m_State == Ability.AbilityState.ready || (m_State == Ability.AbilityState.active && m_Delay == AbilityDelayType.toggle))
            && HasEnoughEnergy(GetEnergyCost())
            && HasEnoughAmmo()
            && PassesAbilitiyAllowedCheck()
            && PassesWeaponCheck();
    }

    /// <summary>
    /// The allow list applies only while the entity has any abilities to allow; entities without an
    /// AIEntity always pass.
    /// </summary>
    private bool PassesAbilitiyAllowedCheck()
    {
        return m_AIEntity == null || !m_AIEntity.m_Abilities.HasAbilitiesToAllow() || m_AIEntity.m_Abilities.IsAbilityAllowed(GetID());
    }

    public void UpdateAvailable()
    {
        bool desired = GetDesiredAvailableValue();
        if (m_IsAvailable != desired)
        {
            IsAvailable = desired;
            ValueBroadcaster._Broadcast(m_BroadcastAvailable, m_IsAvailable);
            if (!m_IsAvailable)
            {
                Cancel();
            }
            else if (isPassive)
            {
                AdvanceAbility(null, false, false);
            }
        }
        UpdateEnabled();
    }

    /// <summary>
    /// Alive and conscious uses m_AvailableWhenAlive, dead uses m_AvailableWhenDead, and alive but
    /// unconscious uses m_AvailableWhenDowned. Example: a dead owner with m_AvailableWhenDead false
    /// gives false.
    /// </summary>
    private bool GetDesiredAvailableValue()
    {
        if ((!m_Owner.m_Dead && m_Owner.m_Concious && m_AvailableWhenAlive) || (m_Owner.m_Dead && m_AvailableWhenDead))
        {
            return true;
        }
        return !m_Owner.m_Dead && !m_Owner.m_Concious && m_AvailableWhenDowned;
    }

    protected bool PassesWeaponCheck()
    {
        if (m_RequiresWeaponCheck && m_AIEntity != null)
        {
            Weapon weapon = m_AIEntity.GetWeapon();
            if (weapon == null)
            {
                return m_WeaponCheckMask == 0;
            }
            // Example: weapon type 2 with mask 4 sets bit 2, so the check passes; with mask 3 it
            // fails.
            return ((1 << (int)weapon.GetWeaponType()) & m_WeaponCheckMask) != 0;
        }
        return true;
    }

    protected bool PassesSelectedCheck()
    {
        if ((m_UIInitiated && m_DoesntRequireAgentSelectedWhenUIInitiated) || !m_RequiresAgentSelected)
        {
            return true;
        }
        return m_AIEntity != null && (m_AIEntity.IsSelected() || !m_AIEntity.IsLocallyControlled());
    }

    protected bool HasEnoughAmmo()
    {
        // A max of 0 or less means the ability does not use ammo and always passes.
        return GetMaxAmmo() <= 0f || (GetMaxAmmo() > 0f && Mathf.FloorToInt(GetAmmoCount()) > 0);
    }

    /// <summary>
    /// Works on the whole count, so any fraction is lost: 2.7 counts as 2 and becomes 1. The debug
    /// infinite ammo option skips the spending but still refreshes the enabled flag.
    /// </summary>
    public void UseAmmo()
    {
        if (!DebugOptions.Get().m_DEBUG_InfiniteAmmo)
        {
            if (GetAmmoCount() < 1f)
            {
                Debug.LogError("Trying to use ability ammo when no ammo is available: " + m_Name);
            }
            SetAmmoLevel(GetAmmoCount() - 1);
        }
        UpdateEnabled();
    }

    public void AddAmmo(float ammoPacks = 1f)
    {
        AddAmmoPack(ammoPacks);
    }

    /// <summary>
    /// Each pack adds m_AmmoPerPack, clamped to between 0 and GetMaxAmmo: ammo 1.8 plus one pack of
    /// 0.5 with max 3 gives 2.3. With a max of 0 the result is always 0.
    /// </summary>
    protected virtual void AddAmmoPack(float ammoPackCount = 1f)
    {
        SetAmmoLevel(Mathf.Clamp(m_Ammo + ammoPackCount * m_AmmoPerPack, 0f, GetMaxAmmo()));
        UpdateEnabled();
    }

    public virtual void GetAOEData(out float range, out float radius)
    {
        range = GetRange();
        radius = 0f;
    }

    public virtual bool ShouldAIPerformAbility()
    {
        return true;
    }

    public virtual void AutoActivateAt(Vector3 _pos)
    {
    }

    public virtual void AutoActivateOn(Transform _victim)
    {
    }

    /// <summary>
    /// Restarts the cooldown from the full time even if one is already running.
    /// </summary>
    public void StartCooldown()
    {
        m_CooldownTimer = GetCooldownTime();
        UpdateEnabled();
    }

    public bool IsCoolingDown()
    {
        return GetCooldownTimer() > 0f;
    }

    protected virtual float GetCooldownTimer()
    {
        return m_CooldownTimer;
    }

    protected virtual float GetCooldownTime()
    {
        return m_CooldownTime;
    }

    /// <summary>
    /// Fraction of cooldown still left, from 1 when just started to 0: time 10 with 2.5 seconds
    /// left gives 0.25. The guard reads the field, while the divisor uses the overridable getter.
    /// </summary>
    public float GetCooldownPercentage()
    {
        if (m_CooldownTime > 0f)
        {
            return Mathf.Clamp01(GetCooldownTimer() / GetCooldownTime());
        }
        return 0f;
    }

    /// <summary>
    /// Sets prepped directly, skipping CanAdvance and the network message that AdvanceAbility would
    /// send.
    /// </summary>
    public virtual void PrepAbility()
    {
        SetState(Ability.AbilityState.prepped);
        UpdateEnabled();
    }

    /// <summary>
    /// The flag stays set for the nested AdvanceAbility calls too, so no step taken because of a
    /// network message is sent again.
    /// </summary>
    public bool AdvanceAbilityNet(Vector3 point, Transform target = null, bool ignoreSelectionCheck = false)
    {
        if (DebugOptions.ms_DebugNetEnabled && m_AIEntity != null)
        {
            m_AIEntity.NetLog(m_Owner + "  AdvanceAbilityNet  NID:" + m_Owner.m_NetID.Value + " _ID:" + GetID() + " target " + target);
        }
        m_UpdateFromNetwork = true;
        bool advanced = AdvanceAbility(point, target, ignoreSelectionCheck, false);
        m_UpdateFromNetwork = false;
        return advanced;
    }

    public bool AdvanceAbility(Transform target = null, bool ignoreSelectionCheck = false, bool forbidNet = false)
    {
        return AdvanceAbility(m_TargetPos, target, ignoreSelectionCheck, forbidNet);
    }

    public virtual ExtraAbilityData GetNetworkSpecificInfo()
    {
        return default(ExtraAbilityData);
    }

    public virtual void ApplyExtraNetworkSpecificInfo(ExtraAbilityData _extra)
    {
    }

    /// <summary>
    /// Audio cues play before the gate check, so a rejected advance still plays them. Target and
    /// point are stored before SetState so the entry hooks see them; the earlier target is kept for
    /// ActiveFinished. Returns false when the current state's checks fail.
    /// </summary>
    public bool AdvanceAbility(Vector3 point, Transform target = null, bool ignoreSelectionCheck = false, bool forbidNet = false)
    {
        if (m_State == Ability.AbilityState.ready && m_CueClicked != null)
        {
            SECTR_AudioSystem.Play(m_CueClicked, m_AIEntity.transform.position, false);
        }
        if (m_State == Ability.AbilityState.prepped && m_CuePrepped != null)
        {
            SECTR_AudioSystem.Play(m_CuePrepped, m_AIEntity.transform.position, false);
        }
        Log("*** AdvanceAbility : " + m_State, 0);
        // Only a step from ready marks the use as UI-initiated; RevertCommon clears the mark at
        // the end of the use.
        if (m_State == Ability.AbilityState.ready && ignoreSelectionCheck)
        {
            m_UIInitiated = true;
        }
        if (CanAdvance())
        {
            // Nested calls made by the entry hooks pass forbidNet as true, so each user step sends
            // at most one message. The same random value is stored on the entity and sent with the
            // request.
            if (NetworkClient.active && IsNetworked() && !m_UpdateFromNetwork && !forbidNet)
            {
                if (DebugOptions.ms_DebugNetEnabled && m_AIEntity != null)
                {
                    m_AIEntity.NetLog(m_Owner + " SEND AdvanceAbility  NID:" + m_Owner.m_NetID.Value + " _ID:" + GetID() + " target " + target);
                }
                float randomFailValue = UnityEngine.Random.value;
                if (m_AIEntity != null)
                {
                    m_AIEntity.m_RandomFailValue = randomFailValue;
                }
                Client.AdvanceAbility(m_Owner.m_NetID.Value, GetID(), point, target, ignoreSelectionCheck, m_State, randomFailValue, GetNetworkSpecificInfo());
            }
            Transform previousTarget = m_Target;
            m_Target = target;
            m_TargetPos = point;
            if (m_State == Ability.AbilityState.ready)
            {
                SetState(Ability.AbilityState.prepped);
            }
            else if (m_State == Ability.AbilityState.prepped)
            {
                SetState(Ability.AbilityState.activating);
            }
            else if (m_State == Ability.AbilityState.activating)
            {
                SetState(Ability.AbilityState.active);
            }
            else if (m_State == Ability.AbilityState.active)
            {
                // ActiveFinished gets the target that was current before this call, because
                // m_Target has already been replaced.
                ActiveFinished(previousTarget);
                SetState(Ability.AbilityState.ready);
            }
            UpdateEnabled();
            return true;
        }
        if (m_UpdateFromNetwork)
        {
            Debug.LogError("Could not advance ability from net");
        }
        return false;
    }

    /// <summary>
    /// Remote abilities skip the local cooldown, energy and ammo checks, so a step that arrives
    /// over the network is not blocked by values this side may not have.
    /// </summary>
    private bool PassCoolDownCheck()
    {
        return IsRemoteAbility() || !IsCoolingDown();
    }

    /// <summary>
    /// From ready, ammo is always required; later states need it only at the step that spends it.
    /// With m_UseAmmoWhen at ActiveStart, prepped passes with no ammo and activating does not.
    /// </summary>
    protected bool PassesAmmoCheck()
    {
        if (IsRemoteAbility())
        {
            return true;
        }
        if (m_State == Ability.AbilityState.ready)
        {
            return HasEnoughAmmo();
        }
        if (m_State == Ability.AbilityState.prepped)
        {
            return m_UseAmmoWhen != Ability.When.ActivatingStart || HasEnoughAmmo();
        }
        if (m_State == Ability.AbilityState.activating)
        {
            return m_UseAmmoWhen != Ability.When.ActiveStart || HasEnoughAmmo();
        }
        return false;
    }

    /// <summary>
    /// Same pattern as the ammo check, keyed on m_EnergyCostWhen; a state not listed here passes.
    /// </summary>
    private bool PassEnergyCheck()
    {
        if (IsRemoteAbility())
        {
            return true;
        }
        if (m_State == Ability.AbilityState.ready)
        {
            return HasEnoughEnergy(GetEnergyCost());
        }
        if (m_State == Ability.AbilityState.prepped)
        {
            return m_EnergyCostWhen != Ability.When.ActivatingStart || HasEnoughEnergy(GetEnergyCost());
        }
        if (m_State == Ability.AbilityState.activating)
        {
            return m_EnergyCostWhen != Ability.When.ActiveStart || HasEnoughEnergy(GetEnergyCost());
        }
        return true;
    }

    /// <summary>
    /// An active ability can always advance, which is how it finishes. Prepped and activating also
    /// require the ability to still be available.
    /// </summary>
    private bool CanAdvance()
    {
        if (m_State == Ability.AbilityState.ready)
        {
            return PassesSelectedCheck() && PassCoolDownCheck() && PassEnergyCheck() && PassesAmmoCheck() && PassesWeaponCheck();
        }
        if (m_State == Ability.AbilityState.prepped || m_State == Ability.AbilityState.activating)
        {
            return m_IsAvailable && PassCoolDownCheck() && PassEnergyCheck() && PassesSelectedCheck() && PassesAmmoCheck() && PassesWeaponCheck();
        }
        return m_State == Ability.AbilityState.active;
    }

    /// <summary>
    /// A cost of zero or less always passes; a positive cost needs an Energy component that can pay
    /// it.
    /// </summary>
    protected bool HasEnoughEnergy(float e)
    {
        return e <= 0f || (e > 0f && m_Energy != null && m_Energy.HasEnoughEnergy(e));
    }

    protected void StartTimer()
    {
        m_Timer = GetTimerAmount();
    }

    /// <summary>
    /// Example: active time 4 with an active time modifier of 1.5 gives 6 seconds.
    /// </summary>
    public virtual float GetTimerAmount()
    {
        float multiplier = 1f;
        if (m_Mods != null && m_ActiveTimeModifier != ModifierType.None)
        {
            multiplier = m_Mods.GetModifier(m_ActiveTimeModifier);
        }
        return m_ActiveTime * multiplier;
    }

    public virtual float GetTimeRemainingPct()
    {
        return m_Timer / GetTimerAmount();
    }

    /// <summary>
    /// Each circle is created once, until RemoveGroundCircle destroys it. Example: range 8 gives an
    /// owner circle of radius 7.4. The target circle follows the mouse through the registered hit
    /// callback.
    /// </summary>
    protected void CreateGroundCircle(float range, UIGroundCircle uiGroundCircle = null, bool _MustBeControllable = false)
    {
        if (_MustBeControllable && m_AIEntity != null)
        {
            if (!m_AIEntity.m_IsControllable || !m_AIEntity.IsLocallyControlled())
            {
                return;
            }
        }
        if (m_GroundCircle == null && range > 0f && (m_RangeMaterial != null || uiGroundCircle != null))
        {
            float radius = range - 0.6f;
            if (uiGroundCircle == null)
            {
                m_GroundCircle = UIGroundCircle.Create();
                m_GroundCircle.Init(50, radius, 0.6f, m_RangeMaterial, 0.1f, m_Owner.transform, 10f);
            }
            else
            {
                m_GroundCircle = uiGroundCircle.Create(50, radius, uiGroundCircle.m_Height, m_Owner.transform);
            }
        }
        if (m_TargetCircle == null && GetTargetRange() > 0f && m_RangeMaterial != null)
        {
            Manager.GetInputControl().RegisterMouseHitCallback(new InputControl.HandleMouseRaycast(HandleMouseHitCallback));
            m_TargetCircle = UIGroundCircle.Create();
            m_TargetCircle.Init(50, GetTargetRange(), 0.5f, m_RangeMaterial, 0.1f, null, 10f);
        }
    }

    public virtual float GetTargetRange()
    {
        return m_TargetRange;
    }

    /// <summary>
    /// Unregistering with a new delegate works because C# delegates compare equal when target and
    /// method match.
    /// </summary>
    protected virtual void RemoveGroundCircle()
    {
        if (m_GroundCircle != null)
        {
            Manager.Destroy(m_GroundCircle.gameObject);
            m_GroundCircle = null;
        }
        if (m_TargetCircle != null)
        {
            Manager.GetInputControl().UnRegisterMouseHitCallback(new InputControl.HandleMouseRaycast(HandleMouseHitCallback));
            Manager.Destroy(m_TargetCircle.gameObject);
            m_TargetCircle = null;
        }
    }

    /// <summary>
    /// Abilities that do not wait for a position or target pass straight through prepped; forbidNet
    /// is true so this inner step is not sent again.
    /// </summary>
    protected virtual void PreppedStart()
    {
        if (!m_RequiresPrep)
        {
            AdvanceAbility(m_TargetPos, m_Target, false, true);
        }
        else
        {
            CreateGroundCircle(GetRange(), null, true);
        }
    }

    /// <summary>
    /// Without an override the ability passes through, and the costs and modifiers bound to
    /// When.ActivatingStart are then never applied.
    /// </summary>
    protected virtual void ActivatingStart()
    {
        if (!m_RequiresActivating)
        {
            AdvanceAbility(m_TargetPos, m_Target, false, true);
            return;
        }
        RemoveGroundCircle();
        if (m_CooldownWhen == Ability.When.ActivatingStart)
        {
            StartCooldown();
        }
        if (m_AddModifiersWhen == Ability.When.ActivatingStart)
        {
            AddModifiers(m_Target);
        }
        if (m_RemoveModifiersWhen == Ability.When.ActivatingStart)
        {
            RemoveModifiers();
        }
        if (GetEnergyCost() > 0f && m_EnergyCostWhen == Ability.When.ActivatingStart)
        {
            DoEnergyDrain();
        }
        if (m_UseAmmoWhen == Ability.When.ActivatingStart)
        {
            UseAmmo();
        }
    }

    /// <summary>
    /// The cooldown starts at activation when so configured, the timer runs only for a positive
    /// active time, and ammo is spent last.
    /// </summary>
    protected virtual void ActiveStart()
    {
        if (m_CueActivate != null)
        {
            SECTR_AudioSystem.Play(m_CueActivate, m_AIEntity.transform.position, false);
        }
        RemoveGroundCircle();
        if (m_CooldownWhen == Ability.When.ActiveStart)
        {
            StartCooldown();
        }
        if (m_AddModifiersWhen == Ability.When.ActiveStart)
        {
            AddModifiers(m_Target);
        }
        if (m_RemoveModifiersWhen == Ability.When.ActiveStart)
        {
            RemoveModifiers(m_Target);
        }
        if (GetEnergyCost() > 0f && m_EnergyCostWhen == Ability.When.ActiveStart)
        {
            DoEnergyDrain();
        }
        if (m_ActiveTime > 0f)
        {
            StartTimer();
        }
        if (m_UseAmmoWhen == Ability.When.ActiveStart)
        {
            UseAmmo();
        }
    }

    /// <summary>
    /// Returns true when the active phase should end: active time 0 ends on the first call,
    /// positive time ends when the timer runs out, and a failed per-second drain ends it at any
    /// time.
    /// </summary>
    protected virtual bool ActiveLogic()
    {
        bool finished = m_ActiveTime == 0f;
        finished = DoTimerLogic(finished);
        if (!finished && m_EnergyCostPerSecond > 0f && m_Energy != null)
        {
            finished = !DoEnergyDrainPerSec();
        }
        return finished;
    }

    /// <summary>
    /// Once the timer is at or below zero it is no longer counted down, and the incoming value is
    /// returned unchanged.
    /// </summary>
    protected virtual bool DoTimerLogic(bool finished)
    {
        if (m_Timer > 0f)
        {
            m_Timer -= Time.deltaTime;
            finished = m_Timer <= 0f;
        }
        return finished;
    }

    protected virtual void PreppedLogic()
    {
    }

    protected virtual void ActivatingLogic()
    {
    }

    /// <summary>
    /// Returns false when the drain fails, and ActiveLogic treats that as the end of the active
    /// phase.
    /// </summary>
    protected virtual bool DoEnergyDrainPerSec()
    {
        return m_Energy.DrainEnergy(m_EnergyCostPerSecond);
    }

    protected virtual float GetEnergyCost()
    {
        return m_EnergyCost;
    }

    /// <summary>
    /// Drains even without enough energy (only a warning is logged), then marks the cost for refund
    /// if the use is cancelled.
    /// </summary>
    protected void DoEnergyDrain()
    {
        if (m_Energy != null)
        {
            if (!m_Energy.HasEnoughEnergy(GetEnergyCost()))
            {
                Debug.LogWarning("Managed to try and drain energy without enough energy.");
            }
            m_Energy.DrainEnergyAmount(GetEnergyCost());
            m_RefundEnergyIfCanceled = true;
            Log("*** Energy drain refund set true", 0);
        }
    }

    /// <summary>
    /// Sends the finish to the client together with the current state; ActiveFinishedTriggerNet
    /// below runs the local finish.
    /// </summary>
    public void ActiveFinishedSendNet(Transform _targetWas)
    {
        Client.AbilityActiveFinished(m_AIEntity.m_UID.m_NetID.Value, GetID(), _targetWas, m_State);
    }

    public void ActiveFinishedTriggerNet(Transform _targetWas)
    {
        ActiveFinished(_targetWas);
    }

    /// <summary>
    /// Applies everything bound to ActiveEnd or ActiveEndORCanceled to the target that was in
    /// effect, then RevertCommon returns the ability to ready.
    /// </summary>
    protected virtual void ActiveFinished(Transform _targetWas)
    {
        if (m_CueFinish != null)
        {
            SECTR_AudioSystem.Play(m_CueFinish, m_AIEntity.transform.position, false);
        }
        if (m_CooldownWhen == Ability.When.ActiveEnd || m_CooldownWhen == Ability.When.ActiveEndORCanceled)
        {
            StartCooldown();
        }
        if (m_AddModifiersWhen == Ability.When.ActiveEnd || m_AddModifiersWhen == Ability.When.ActiveEndORCanceled)
        {
            AddModifiers(_targetWas);
        }
        if (m_RemoveModifiersWhen == Ability.When.ActiveEnd || m_RemoveModifiersWhen == Ability.When.ActiveEndORCanceled)
        {
            RemoveModifiers(_targetWas);
        }
        if (GetEnergyCost() > 0f && (m_EnergyCostWhen == Ability.When.ActiveEnd || m_EnergyCostWhen == Ability.When.ActiveEndORCanceled))
        {
            DoEnergyDrain();
        }
        if (m_UseAmmoWhen == Ability.When.ActiveEnd || m_UseAmmoWhen == Ability.When.ActiveEndORCanceled)
        {
            UseAmmo();
        }
        RevertCommon();
    }

    /// <summary>
    /// An outside signal that ends the activating phase; in any other state it only logs a warning.
    /// </summary>
    public virtual void AbilityPerformed()
    {
        if (m_State == Ability.AbilityState.activating)
        {
            AdvanceAbility(m_TargetPos, m_Target, false, false);
        }
        else
        {
            AbilityManager abilityManager = Manager.GetAbilityManager();
            Debug.LogWarning("Shouldnt be recieving abilityperformed messages when the ability is not activating: " + abilityManager.GetAbilityName(m_ID));
        }
    }

    /// <summary>
    /// Cancels without telling the client, because the cancel came from the network.
    /// </summary>
    public void CancelNet()
    {
        m_UpdateFromNetwork = true;
        Cancel();
        m_UpdateFromNetwork = false;
    }

    /// <summary>
    /// A ready ability has nothing to cancel. The refund flag is set only inside DoEnergyDrain's
    /// null check on m_Energy, so m_Energy exists when it is read here. Example: cost 20 drained at
    /// ActiveStart, then cancelled while active, gives the 20 back before any cancel-bound cost is
    /// charged.
    /// </summary>
    public virtual void Cancel()
    {
        if (DebugOptions.ms_DebugNetEnabled && m_AIEntity != null)
        {
            m_AIEntity.NetLog(this + " ability Cancelled target: " + m_Target + " " + Utils.GetStackTrace(5));
        }
        if (m_State == Ability.AbilityState.ready)
        {
            return;
        }
        if (NetworkClient.active && !m_UpdateFromNetwork && Client != null)
        {
            Client.CancelAbility(m_Owner.m_NetID.Value, GetID(), "Cancel Virtual");
        }
        if (m_CueCancel != null)
        {
            SECTR_AudioSystem.Play(m_CueCancel, m_AIEntity.transform.position, false);
        }
        Log("*** Cancel refund energy: " + m_RefundEnergyIfCanceled, 0);
        if (m_RefundEnergyIfCanceled)
        {
            m_Energy.DrainEnergyAmount(-GetEnergyCost());
        }
        if (m_CooldownWhen == Ability.When.Canceled || m_CooldownWhen == Ability.When.ActiveEndORCanceled)
        {
            StartCooldown();
        }
        if (m_AddModifiersWhen == Ability.When.Canceled || m_AddModifiersWhen == Ability.When.ActiveEndORCanceled)
        {
            AddModifiers(m_Target);
        }
        if (m_RemoveModifiersWhen == Ability.When.Canceled || m_RemoveModifiersWhen == Ability.When.ActiveEndORCanceled)
        {
            RemoveModifiers(m_Target);
        }
        if (GetEnergyCost() > 0f && (m_EnergyCostWhen == Ability.When.Canceled || m_EnergyCostWhen == Ability.When.ActiveEndORCanceled))
        {
            DoEnergyDrain();
        }
        if (m_UseAmmoWhen == Ability.When.Canceled || m_UseAmmoWhen == Ability.When.ActiveEndORCanceled)
        {
            UseAmmo();
        }
        // Only prepped and active have state-specific cleanup; an activating ability relies on
        // RevertCommon alone.
        if (m_State == Ability.AbilityState.prepped)
        {
            PreppedCanceled();
        }
        else if (m_State == Ability.AbilityState.active)
        {
            ActiveCanceled();
        }
        RevertCommon();
    }

    protected virtual void ActiveCanceled()
    {
        RevertCommon();
    }

    protected virtual void PreppedCanceled()
    {
        RemoveGroundCircle();
        RevertCommon();
    }

    /// <summary>
    /// Clears everything tied to one use of the ability, resets the timer broadcast to 0, returns
    /// to ready and recomputes the enabled flag.
    /// </summary>
    private void RevertCommon()
    {
        m_UIInitiated = false;
        RemoveGroundCircle();
        Log("*** Revert common refund energy false", 0);
        m_RefundEnergyIfCanceled = false;
        m_Target = null;
        m_RollOverTarget = null;
        m_Timer = 0f;
        ValueBroadcaster._Broadcast(m_BroadcastTimerID, 0);
        SetState(Ability.AbilityState.ready);
        UpdateEnabled();
    }

    /// <summary>
    /// Timeouts pair with effects by index, and a missing one means 0: with three effects and two
    /// timeouts, the third effect gets 0.
    /// </summary>
    protected void AddTargetEffects(Transform target)
    {
        Effects effects = target.GetComponent<Effects>();
        if (effects != null && m_TargetEffects.Count > 0)
        {
            for (int i = 0; i < m_TargetEffects.Count; i++)
            {
                float timeOut = 0f;
                if (m_TargetEffectTimeOuts.Count > i)
                {
                    timeOut = m_TargetEffectTimeOuts[i];
                }
                effects.AddExternalEffects(m_TargetEffects[i], m_Owner.transform, timeOut);
            }
        }
    }

    /// <summary>
    /// Removes every external effect the owner placed on the target, not just the effects in this
    /// ability's list.
    /// </summary>
    protected void RemoveTargetEffects(Transform target)
    {
        Effects effects = target.GetComponent<Effects>();
        if (effects != null && m_TargetEffects.Count > 0)
        {
            effects.RemoveAllExternalEffectsFrom(m_Owner.transform);
        }
    }

    /// <summary>
    /// Owner modifiers go on first. Target modifiers are built as new copies with their amounts
    /// scaled by the owner's modifier, so the data array itself is left unchanged: amount 10 with a
    /// scale of 1.5 gives 15.
    /// </summary>
    protected void AddModifiers(Transform target = null)
    {
        AddModifiers(m_Modifiers);
        if (target != null)
        {
            List<ModifierData5L> targetMods = new List<ModifierData5L>();
            foreach (ModifierData5L source in m_ModifiersTarget)
            {
                ModifierData5L mod = new ModifierData5L();
                mod.m_Type = source.m_Type;
                mod.m_TimeOut = source.m_TimeOut;
                mod.m_Ammount = source.m_Ammount;
                if (source.m_AmountModifier != ModifierType.None)
                {
                    mod.m_Ammount *= m_Mods.GetModifier(source.m_AmountModifier);
                }
                targetMods.Add(mod);
            }
            AddModifiers(targetMods.ToArray(), target);
        }
    }

    /// <summary>
    /// Falls back to the owner's Modifiers when the target has none. Target effects are still added
    /// whenever a target is given.
    /// </summary>
    protected void AddModifiers(ModifierData5L[] mods, Transform target = null)
    {
        Modifiers modifiers = m_Mods;
        if (target != null)
        {
            modifiers = target.GetComponent<Modifiers>();
        }
        if (modifiers == null)
        {
            modifiers = m_Mods;
        }
        if (modifiers != null)
        {
            modifiers.AddModifiers(mods, m_UID);
        }
        if (target != null)
        {
            AddTargetEffects(target);
        }
    }

    /// <summary>
    /// Mirrors AddModifiers with the same m_UID key; target effects are removed through the
    /// overload below.
    /// </summary>
    protected void RemoveModifiers(Transform target = null)
    {
        RemoveModifiers(m_Modifiers);
        if (target != null)
        {
            RemoveModifiers(m_ModifiersTarget, target);
        }
    }

    protected void RemoveModifiers(ModifierData5L[] mods, Transform target = null)
    {
        Modifiers modifiers = m_Mods;
        if (target != null)
        {
            modifiers = target.GetComponent<Modifiers>();
        }
        if (modifiers == null)
        {
            modifiers = m_Mods;
        }
        if (modifiers != null)
        {
            modifiers.RemoveModifiers(mods, m_UID);
        }
        if (target != null)
        {
            RemoveTargetEffects(target);
        }
    }

    /// <summary>
    /// True means this ability's own button was pressed, and false means some other button. By
    /// default another button while prepped cancels. Returns true while the ability is left
    /// prepped.
    /// </summary>
    public bool HandleUIButtonPress(bool myButton)
    {
        if (myButton)
        {
            if (m_State == Ability.AbilityState.ready)
            {
                HandleButtonPressSuccessReady(true);
            }
            else if (m_State == Ability.AbilityState.prepped)
            {
                HandleButtonPressSuccessPrep();
            }
            else if (m_State == Ability.AbilityState.active)
            {
                HandleButtonPressSuccessActive();
            }
        }
        else if (m_State == Ability.AbilityState.ready)
        {
            HandleButtonPressFailReady();
        }
        else if (m_State == Ability.AbilityState.prepped)
        {
            HandleButtonPressFailPrep();
        }
        else if (m_State == Ability.AbilityState.active)
        {
            HandleButtonPressFailActive();
        }
        return m_State == Ability.AbilityState.prepped;
    }

    /// <summary>
    /// Passes ignoreSelectionCheck as true whatever uiButton says, so key presses also mark the use
    /// as UI-initiated.
    /// </summary>
    protected virtual void HandleButtonPressSuccessReady(bool uiButton)
    {
        AdvanceAbility(null, true, false);
    }

    protected virtual void HandleButtonPressSuccessPrep()
    {
    }

    /// <summary>
    /// Pressing a toggle ability again while active advances it, which finishes it.
    /// </summary>
    protected virtual void HandleButtonPressSuccessActive()
    {
        if (m_Delay == AbilityDelayType.toggle)
        {
            AdvanceAbility(null, true, false);
        }
    }

    protected virtual void HandleButtonPressFailReady()
    {
    }

    protected virtual void HandleButtonPressFailPrep()
    {
        Log("Ability: HandleButtonPressFailPrep -> Cancel", 0);
        Cancel();
    }

    protected virtual void HandleButtonPressFailActive()
    {
    }

    /// <summary>
    /// Acts only on a frame where a non-mouse key went down, while not cooling down and locally
    /// controlled. From ready it also needs IsEnabled; any other key while prepped cancels.
    /// </summary>
    public bool HandleKeyPress()
    {
        if (!IsCoolingDown() && Input.anyKeyDown && !InputControl.AnyMouseDown() && PassesSelectedCheck() && m_AIEntity.IsLocallyControlled())
        {
            if (Manager.GetInputControl().GetKeyDown(m_ID.ToString(), "Ability: " + m_Name, null))
            {
                if (m_State == Ability.AbilityState.ready && IsEnabled)
                {
                    HandleButtonPressSuccessReady(false);
                }
                else if (m_State == Ability.AbilityState.prepped)
                {
                    HandleButtonPressSuccessPrep();
                }
                else if (m_State == Ability.AbilityState.active)
                {
                    HandleButtonPressSuccessActive();
                }
            }
            else if (m_State == Ability.AbilityState.ready)
            {
                HandleButtonPressFailReady();
            }
            else if (m_State == Ability.AbilityState.prepped)
            {
                HandleButtonPressFailPrep();
            }
            else if (m_State == Ability.AbilityState.active)
            {
                HandleButtonPressFailActive();
            }
        }
        return m_State == Ability.AbilityState.prepped;
    }

    /// <summary>
    /// Works only when a subclass overrides a mouse hook. Moving from target A to target B first
    /// calls the out hook for A and clears the rollover target, then the over hook for B. _retIndex
    /// is set only in ready, and _forceClear only clears.
    /// </summary>
    public bool HandleMouseOver(RaycastHit[] hits, ref int _retIndex, bool _forceClear)
    {
        if (m_HandlesMouseOverOut && !IsCoolingDown() && HasEnoughEnergy(GetEnergyCost()) && PassesWeaponCheck() && PassesSelectedCheck())
        {
            int index = -1;
            if (!_forceClear)
            {
                index = FindValidTarget(hits);
            }
            if (_forceClear || (index == -1 && m_RollOverTarget != null) || (index >= 0 && m_RollOverTarget != GetTransform(hits[index])))
            {
                if (m_State == Ability.AbilityState.ready)
                {
                    HandleMouseOutReady(m_RollOverTarget);
                }
                else if (m_State == Ability.AbilityState.prepped)
                {
                    HandleMouseOutPrepped(m_RollOverTarget);
                }
                else if (m_State == Ability.AbilityState.active)
                {
                    HandleMouseOutActive(m_RollOverTarget);
                }
                m_RollOverTarget = null;
            }
            if (index >= 0 && m_RollOverTarget == null)
            {
                m_RollOverTarget = GetTransform(hits[index]);
                if (m_State == Ability.AbilityState.ready)
                {
                    _retIndex = index;
                    HandleMouseOverReady(hits[index]);
                }
                else if (m_State == Ability.AbilityState.prepped)
                {
                    HandleMouseOverPrepped(hits[index]);
                }
                else if (m_State == Ability.AbilityState.active)
                {
                    HandleMouseOverActive(hits[index]);
                }
            }
        }
        return m_State == Ability.AbilityState.prepped;
    }

    /// <summary>
    /// Uses the same gate as HandleMouseOver and fires no hooks, though FindValidTarget still
    /// updates m_TargetPos.
    /// </summary>
    public int HandleMouseOverPreTest(RaycastHit[] hits)
    {
        if (m_HandlesMouseOverOut && !IsCoolingDown() && HasEnoughEnergy(GetEnergyCost()) && PassesWeaponCheck() && PassesSelectedCheck())
        {
            return FindValidTarget(hits);
        }
        return -1;
    }

    protected virtual void HandleMouseOverReady(RaycastHit hit)
    {
    }

    protected virtual void HandleMouseOverPrepped(RaycastHit hit)
    {
    }

    protected virtual void HandleMouseOverActive(RaycastHit hit)
    {
    }

    protected virtual void HandleMouseOutReady(Transform target)
    {
    }

    protected virtual void HandleMouseOutPrepped(Transform target)
    {
    }

    protected virtual void HandleMouseOutActive(Transform target)
    {
    }

    /// <summary>
    /// Dispatches to the subclass finder for the current state; the base finders return -1. An
    /// empty array or a running cooldown also gives -1. The chosen hit's point becomes m_TargetPos.
    /// </summary>
    public int FindValidTarget(RaycastHit[] hits)
    {
        int index = -1;
        if (!IsCoolingDown() && hits.Length > 0)
        {
            if (m_State == Ability.AbilityState.ready)
            {
                index = FindValidTargetReady(hits);
            }
            else if (m_State == Ability.AbilityState.prepped || m_State == Ability.AbilityState.activating)
            {
                index = FindValidTargetPrepped(hits);
            }
            else if (m_State == Ability.AbilityState.active)
            {
                index = FindValidTargetActive(hits);
            }
        }
        if (index >= 0)
        {
            m_TargetPos = hits[index].point;
        }
        return index;
    }

    protected virtual int FindValidTargetReady(RaycastHit[] hits)
    {
        return -1;
    }

    protected virtual int FindValidTargetPrepped(RaycastHit[] hits)
    {
        return -1;
    }

    protected virtual int FindValidTargetActive(RaycastHit[] hits)
    {
        return -1;
    }

    /// <summary>
    /// With no valid target, a wrong button cancels when configured, and abilities waiting for a
    /// target or position cancel on any click while prepped.
    /// </summary>
    public bool HandleMouse(RaycastHit[] hits, MouseButton mBtn, int clickCount)
    {
        int index = FindValidTarget(hits);
        if (index >= 0)
        {
            HandleMouse(hits[index], mBtn, clickCount);
        }
        else
        {
            if (m_State != Ability.AbilityState.ready && mBtn != m_TriggerMouseButton && CancelOnWrongMouseClick())
            {
                Cancel();
            }
            if ((m_Delay == AbilityDelayType.waitForTarget || m_Delay == AbilityDelayType.waitForPosition) && m_State == Ability.AbilityState.prepped)
            {
                Cancel();
            }
        }
        return m_State == Ability.AbilityState.prepped;
    }

    public void HandleMouseHitCallback(RaycastHit[] hits)
    {
        if (m_TargetCircle != null && hits.Length > 0)
        {
            m_TargetCircle.transform.position = hits[0].point;
        }
    }

    /// <summary>
    /// The wrong-button cancel is checked after the click is dispatched, whatever the dispatch did.
    /// </summary>
    public bool HandleMouse(RaycastHit hit, MouseButton mBtn, int clickCount)
    {
        if (m_TargetCircle != null)
        {
            m_TargetCircle.transform.position = hit.point;
        }
        if (!IsCoolingDown() && HasEnoughEnergy(GetEnergyCost()) && PassesWeaponCheck() && mBtn == m_TriggerMouseButton)
        {
            if (m_State == Ability.AbilityState.ready)
            {
                HandleMouseClickReady(hit, mBtn, clickCount);
            }
            else if (m_State == Ability.AbilityState.prepped)
            {
                HandleMouseClickPrepped(hit, mBtn, clickCount);
            }
            else if (m_State == Ability.AbilityState.active)
            {
                HandleMouseClickActive(hit, mBtn, clickCount);
            }
        }
        if (mBtn != m_TriggerMouseButton && CancelOnWrongMouseClick())
        {
            Cancel();
        }
        return m_State == Ability.AbilityState.prepped;
    }

    protected virtual bool CancelOnWrongMouseClick()
    {
        return m_CancelOnWrongMouseClick;
    }

    protected virtual void HandleMouseClickReady(RaycastHit hit, MouseButton mBtn, int clickCount)
    {
    }

    /// <summary>
    /// The clicked object becomes the target, while the point is the one FindValidTarget already
    /// stored.
    /// </summary>
    protected virtual void HandleMouseClickPrepped(RaycastHit hit, MouseButton mBtn, int clickCount)
    {
        AdvanceAbility(GetTransform(hit), false, false);
    }

    protected virtual void HandleMouseClickActive(RaycastHit hit, MouseButton mBtn, int clickCount)
    {
    }

    /// <summary>
    /// A collider with a Selectable resolves to that Selectable's owner, so clicking part of an
    /// entity targets the entity.
    /// </summary>
    protected Transform GetTransform(RaycastHit hit)
    {
        Transform result = hit.collider.transform;
        Selectable selectable = result.GetComponent<Selectable>();
        if (selectable != null)
        {
            result = selectable.m_Owner;
        }
        return result;
    }

    public bool CheckPrepFromKeyPress()
    {
        return m_State == Ability.AbilityState.ready && Manager.GetInputControl().GetKeyDown(m_ID.ToString(), " Ability: prep " + m_Name, null);
    }

    public bool CheckActivation()
    {
        return Manager.GetInputControl().GetKeyDown(m_ID.ToString(), " Ability: checkactivation " + m_Name, null) && GetCooldownTimer() <= 0f;
    }

    public bool CheckActivation(KeyCode keycode)
    {
        // Compares with the stored shortcut, which the constructor sets to KeyCode.None for
        // passive abilities.
        return keycode == m_KeyboardShortcut && GetCooldownTimer() <= 0f;
    }

    /// <summary>
    /// Entry hooks run even when the state is unchanged, after the state is stored and broadcast,
    /// and they may call AdvanceAbility again. Ready has no entry hook.
    /// </summary>
    public virtual void SetState(Ability.AbilityState s)
    {
        if (DebugOptions.ms_DebugNetEnabled && m_AIEntity != null)
        {
            m_AIEntity.NetLog(this + " Ability SetState " + s);
        }
        UIDirty = true;
        State = s;
        ValueBroadcaster._Broadcast(m_BroadcastActiveID, m_State == Ability.AbilityState.active);
        if (m_State == Ability.AbilityState.prepped)
        {
            PreppedStart();
        }
        else if (m_State == Ability.AbilityState.activating)
        {
            ActivatingStart();
        }
        else if (m_State == Ability.AbilityState.active)
        {
            ActiveStart();
        }
    }

    /// <summary>
    /// The global and ability-specific speeds multiply: 1.2 and 1.5 give 1.8. The debug option for
    /// fast cooldowns makes the global speed 20 times larger.
    /// </summary>
    public virtual float GetCooldownMultiplier()
    {
        float speed = m_Mods != null ? m_Mods.GetModifier(ModifierType.AbilityCooldownSpeedMultiplier) : 1f;
        float abilitySpeed = 1f;
        if (m_CooldownSpeedModifier != ModifierType.None && m_Mods != null)
        {
            abilitySpeed = m_Mods.GetModifier(m_CooldownSpeedModifier);
        }
        if (DebugOptions.Get().m_DEBUG_FastCooldowns)
        {
            speed *= 20f;
        }
        return speed * abilitySpeed;
    }

    /// <summary>
    /// Order per call: state logic, which may finish the active phase; then cooldown; then
    /// refreshing the enabled flag when energy or weapon has changed; then ammo regeneration on any
    /// side that is not a remote client.
    /// </summary>
    public virtual void Logic()
    {
        if (m_State == Ability.AbilityState.prepped)
        {
            PreppedLogic();
        }
        else if (m_State == Ability.AbilityState.activating)
        {
            ActivatingLogic();
        }
        else if (m_State == Ability.AbilityState.active && ActiveLogic())
        {
            // FinishOverNet returns false in the base class, which makes forbidNet true, so a
            // finish detected here is not sent.
            AdvanceAbility(null, false, !FinishOverNet());
        }
        DoCooldownLogic();
        if (GetEnergyCost() > 0f)
        {
            bool hasEnergy = HasEnoughEnergy(GetEnergyCost());
            // Calls UpdateEnabled only when the enabled flag and the energy check disagree.
            if ((m_IsEnabled && !hasEnergy) || (!m_IsEnabled && hasEnergy))
            {
                UpdateEnabled();
            }
        }
        if (m_RequiresWeaponCheck && m_AIEntity != null)
        {
            Weapon weapon = m_AIEntity.GetWeapon();
            WeaponType weaponType = WeaponType.Max;
            if (weapon != null)
            {
                weaponType = weapon.GetWeaponType();
            }
            if (weaponType != m_PrevWeaponType)
            {
                UpdateEnabled();
            }
            m_PrevWeaponType = weaponType;
        }
        if (!SrNetworkManager.RemoteClient)
        {
            DoAmmoRegen();
        }
    }

    protected virtual bool FinishOverNet()
    {
        return false;
    }

    /// <summary>
    /// Example: 0.5 left, a frame of 0.1 and a multiplier of 2 leave 0.3. Reaching zero clamps the
    /// timer and forces the state to ready. Every frame spent cooling broadcasts the percentage and
    /// notifies listeners.
    /// </summary>
    protected virtual void DoCooldownLogic()
    {
        if (GetCooldownTimer() > 0f)
        {
            m_CooldownTimer -= Time.deltaTime * GetCooldownMultiplier();
            if (GetCooldownTimer() <= 0f)
            {
                m_CooldownTimer = 0f;
                SetState(Ability.AbilityState.ready);
                UpdateEnabled();
            }
            ValueBroadcaster._Broadcast(m_BroadcastTimerID, GetCooldownPercentage());
            NotifyChanged();
        }
    }

    /// <summary>
    /// Regeneration is measured in packs per second: regen 0.5 over a 0.02 frame adds 0.01 packs,
    /// which AddAmmo multiplies by m_AmmoPerPack and clamps to the max.
    /// </summary>
    protected virtual void DoAmmoRegen()
    {
        if (GetMaxAmmo() > 0f && GetAmmoCount() < GetMaxAmmo() && m_Mods != null)
        {
            float regen = m_Mods.GetModifierAdditive(ModifierType.AmmoRegen);
            if (regen > 0f)
            {
                AddAmmo(regen * Time.deltaTime);
            }
        }
    }

    public AbilityDelayType GetDelayType()
    {
        return m_Delay;
    }

    /// <summary>
    /// Example: base range 10 with a modifier of 1.2 gives 12.
    /// </summary>
    public float GetRange()
    {
        if (m_RangeModifier != ModifierType.None && m_Mods != null)
        {
            return m_Range * m_Mods.GetModifier(m_RangeModifier);
        }
        return m_Range;
    }

    public int GetID()
    {
        return m_ID;
    }

    public ulong GetUID()
    {
        return m_UID;
    }

    public KeyCode GetKeyCode()
    {
        return m_KeyboardShortcut;
    }

    public Texture2D GetCursor()
    {
        return m_CursorTex;
    }

    public AIEntity GetAIEntity()
    {
        return m_AIEntity;
    }

    public bool IsReady()
    {
        return m_State == Ability.AbilityState.ready;
    }

    public bool IsPrepped()
    {
        return m_State == Ability.AbilityState.prepped;
    }

    public virtual bool IsActive()
    {
        return m_State == Ability.AbilityState.active;
    }

    /// <summary>
    /// Reverts a prepped ability to ready on a frame where its key is not down, using SetState
    /// directly, so there is no cancel cue, refund or cancel-bound cost.
    /// </summary>
    public bool CheckToUnPrepFromKeyPress()
    {
        if (m_State == Ability.AbilityState.prepped && !Manager.GetInputControl().GetKeyDown(m_ID.ToString(), "Ability: " + m_Name, null))
        {
            SetState(Ability.AbilityState.ready);
            return true;
        }
        return false;
    }

    public bool CheckToUnPrepFromMouseOut()
    {
        return m_MouseOutRevertsState;
    }

    public void PrintDebugStatus()
    {
        AbilityManager abilityManager = Manager.GetAbilityManager();
        string status = "--ABILITY--" + abilityManager.GetAbilityName(m_ID) + ": " + GetType().ToString() + "\t UID: " + m_UID + "\t m_State: " + m_State.ToString();
        if (m_CooldownTime > 0f)
        {
            status = status + "\t cooling: " + GetCooldownTimer();
        }
        if (GetMaxAmmo() > 0f)
        {
            status = status + "\t ammo: " + GetAmmoCount();
        }
        if (m_ActiveTime > 0f)
        {
            status = status + "\t Time: " + m_Timer;
        }
        DEBUG_text.SetText(m_Owner.transform, status, false);
    }

    /// <summary>
    /// onDeath abilities advance on KILLED, and onAllyDeath abilities advance when anyone in the
    /// owner's group dies. Always returns false.
    /// </summary>
    public virtual bool HandleMessage(Message _msg)
    {
        switch (_msg.m_Type)
        {
            case EventMessageType.KILLED:
                if (m_Delay == AbilityDelayType.onDeath)
                {
                    AdvanceAbility(null, false, false);
                }
                break;
            case EventMessageType.PERSON_KILLED:
            {
                UID victim = _msg.m_Source.GetComponent<UID>();
                if (m_Delay == AbilityDelayType.onAllyDeath && victim.m_Group == m_Owner.m_Group)
                {
                    AdvanceAbility(null, false, false);
                }
                break;
            }
        }
        return false;
    }

    public bool IsThisYourOwner(Transform transform)
    {
        return m_Owner.transform == transform;
    }

    /// <summary>
    /// The offset is additive: base 3 with an offset of 2 gives a max of 5.
    /// </summary>
    public float GetMaxAmmo()
    {
        if (m_AmmoOffsetModifier != ModifierType.None && m_Mods != null)
        {
            return m_MaxAmmo + m_Mods.GetModifierAdditive(m_AmmoOffsetModifier);
        }
        return m_MaxAmmo;
    }

    /// <summary>
    /// Undoes the constructor's registrations, checking each one first. It drops the synced state
    /// only on a side that is not a remote client and only while the entity still exists, then
    /// removes the owner modifiers.
    /// </summary>
    public virtual void Remove()
    {
        for (int eventIndex = 0; eventIndex < 21; eventIndex++)
        {
            if (((1 << eventIndex) & m_CancelEventMask) > 0 && m_AIEntity != null && m_AIEntity.IsEventCallbackRegistered((AIEventNotification)eventIndex, new AIEntityEvent(AIEntityEventCancel)))
            {
                m_AIEntity.UnRegisterEventCallback((AIEventNotification)eventIndex, new AIEntityEvent(AIEntityEventCancel));
            }
        }
        if (m_OnMove != null && m_AIEntity != null)
        {
            bool reactsToMove = false;
            for (int i = 0; i < m_OnMove.Length; i++)
            {
                if (m_OnMove[i] != AbilityInstruction.None)
                {
                    reactsToMove = true;
                    break;
                }
            }
            if (reactsToMove && m_AIEntity.IsEventCallbackRegistered(AIEventNotification.Moved, new AIEntityEvent(AIEntityEventCallback)))
            {
                m_AIEntity.UnRegisterEventCallback(AIEventNotification.Moved, new AIEntityEvent(AIEntityEventCallback));
            }
        }
        if (m_AIEntity != null && !m_AIEntity.WasRemoved() && !SrNetworkManager.RemoteClient)
        {
            m_AIEntity.RemoveSyncedAbilityState(m_ID);
        }
        RemoveModifiers();
    }

    public virtual bool HasFullAmmo()
    {
        return GetAmmoCount() >= GetMaxAmmo();
    }

    /// <summary>
    /// Looks up the instruction by the state value. The array needs an entry for every state the
    /// ability is in when a move arrives, or indexing throws.
    /// </summary>
    public void AIEntityEventCallback(AIEntity _target, AIEventNotification _event)
    {
        if (_event == AIEventNotification.Moved)
        {
            AbilityInstruction instruction = m_OnMove[(int)m_State];
            if (instruction == AbilityInstruction.Advance)
            {
                AdvanceAbility(null, false, false);
            }
            else if (instruction == AbilityInstruction.Cancel)
            {
                Cancel();
            }
        }
    }

    /// <summary>
    /// Sets the bit for each of the ability's own effects, but only while active.
    /// </summary>
    public void GetFXIDsMask(ref BitArray mask)
    {
        if (m_State == Ability.AbilityState.active)
        {
            for (int i = 0; i < m_MyEffects.Count; i++)
            {
                mask[(int)m_MyEffects[i]] = true;
            }
        }
    }

    /// <summary>
    /// Same rule as GetDesiredAvailableValue, read from the AIEntity, except that alive and
    /// conscious always passes and m_AvailableWhenAlive is ignored.
    /// </summary>
    public virtual bool IsAllowed()
    {
        if (m_AIEntity == null)
        {
            return true;
        }
        if ((!m_AIEntity.m_Dead && m_AIEntity.m_Concious) || (m_AIEntity.m_Dead && m_AvailableWhenDead))
        {
            return true;
        }
        return !m_AIEntity.m_Dead && !m_AIEntity.m_Concious && m_AvailableWhenDowned;
    }

    public virtual string GetTargetToolTip(GameObject target)
    {
        return string.Empty;
    }

    /// <summary>
    /// Adds a line for each energy cost above zero, and an out-of-ammo line when ammo is used and
    /// the count is zero.
    /// </summary>
    public virtual string GetToolTip()
    {
        Ability.AbilityData data = Manager.GetAbilityManager().GetData(m_ID);
        string toolTip = data == null ? string.Empty : data.GetToolTip();
        if (m_EnergyCost > 0f)
        {
            toolTip = toolTip + "\n" + string.Format(TextManager.GetLoc("TOOLTIP_ENERGY_COST", true, false), m_EnergyCost);
        }
        if (m_EnergyCostPerSecond > 0f)
        {
            toolTip = toolTip + "\n" + string.Format(TextManager.GetLoc("TOOLTIP_ENERGY_COST_PERSEC", true, false), m_EnergyCostPerSecond);
        }
        if (GetMaxAmmo() > 0f && GetAmmoCount() <= 0)
        {
            toolTip = toolTip + "\n" + string.Format(TextManager.GetLoc("TOOLTIP_OUT_OF_AMMO", true, false), m_EnergyCostPerSecond);
        }
        return toolTip;
    }

    public virtual float GetSuspicion()
    {
        return 0f;
    }

    public virtual bool OnWeaponChange()
    {
        return true;
    }

    public virtual void Add()
    {
    }

    public virtual void TransferFrom(Ability otherAbility)
    {
    }

    public virtual bool IsNetworked()
    {
        // Passive abilities never send steps over the network.
        return !isPassive;
    }

    public virtual bool LocalPlayerOnly()
    {
        return true;
    }

    /// <summary>
    /// Fails only for entities not controlled locally when the ability is limited to the local
    /// player.
    /// </summary>
    public bool OwnerCheck()
    {
        if (GetAIEntity() != null && !GetAIEntity().IsLocallyControlled() && LocalPlayerOnly())
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// True on a remote client for an entity controlled elsewhere; the cooldown, energy and ammo
    /// checks are then skipped.
    /// </summary>
    public bool IsRemoteAbility()
    {
        return GetAIEntity() != null && !GetAIEntity().IsLocallyControlled() && SrNetworkManager.RemoteClient;
    }

    /// <summary>
    /// Sends exactly one notification: SetEnabled already notifies when the flag changes, so this
    /// notifies only when it did not.
    /// </summary>
    public virtual void UpdateAndNotify()
    {
        if (!UpdateEnabled())
        {
            NotifyChanged();
        }
    }

    public virtual void OnStartClientActive()
    {
    }


    public class SaveAbility
    {
        public int m_ID;
        public float m_Ammo;

        public SaveAbility()
        {
        }

        /// <summary>
        /// Stores the raw float ammo, not the whole count, so fractions survive a save.
        /// </summary>
        public SaveAbility(Ability a)
        {
            m_ID = a.GetID();
            m_Ammo = a.m_Ammo;
        }
    }

    /// <summary>
    /// Editable settings for one ability kind; Create turns them into a live Ability for an owner.
    /// </summary>
    [System.Serializable]
    public class AbilityData
    {
        public int m_ID;
        public float m_Range;
        public float m_TargetRange;
        public ModifierType m_RangeModifier;
        public SECTR_AudioCue m_CueClicked;
        public SECTR_AudioCue m_CuePrepped;
        public SECTR_AudioCue m_CueActivate;
        public SECTR_AudioCue m_CueCancel;
        public SECTR_AudioCue m_CueFinish;
        public Material m_RangeMaterial;
        public KeyCode m_KeyboardShortcut;
        public string m_KeyboardShortcutName;
        public AbilityDelayType m_delay;
        public float m_CooldownTime;
        public ModifierType m_CooldownSpeedModifier;
        public bool m_RequiresWeaponCheck;
        public int m_WeaponCheckMask;
        public Ability.When m_RemoveModifiersWhen;
        public float m_EnergyCost;
        public float m_EnergyCostPerSecond;
        public float m_ActiveTime;
        public ModifierType m_ActiveTimeModifier;
        public int m_Ammo;
        public ModifierType m_AmmoOffsetModifier;
        public float m_AmmoPerPack;
        public bool m_ShowUI;
        public Texture2D m_CursorTex;
        public bool m_AvailableWhenDowned;
        public bool m_AvailableWhenDead;
        public AbilityInstruction[] m_OnMove;
        public Sprite m_IdleImageSprite;
        public bool m_UIExpanded;
        public string m_Name = string.Empty;
        public ModifierData5L[] m_Modifiers = new ModifierData5L[0];
        public ModifierData5L[] m_ModifiersTarget = new ModifierData5L[0];
        public List<EffectManager.EffectID> m_MyEffects = new List<EffectManager.EffectID>();
        public List<EffectManager.EffectID> m_TargetEffects = new List<EffectManager.EffectID>();
        public List<float> m_MyEffectTimeOuts = new List<float>();
        public List<float> m_TargetEffectTimeOuts = new List<float>();
        public bool m_RequiresAgentSelected = true;
        public bool m_CancelOnWrongMouseClick = true;
        public MouseButton m_TriggerMouseButton = MouseButton.NONE;
        public Ability.When m_AddModifiersWhen = Ability.When.ActiveStart;
        public Ability.When m_CooldownWhen = Ability.When.ActiveEnd;
        public Ability.When m_EnergyCostWhen = Ability.When.ActiveStart;
        public Ability.When m_UseAmmoWhen = Ability.When.ActiveStart;
        public int m_CancelEventMask = 16421;
        public bool m_AvailableWhenAlive = true;
        public string m_DisplayColorId = string.Empty;
        protected Color m_Color = Color.clear;

        /// <summary>
        /// A data object built without an ID gets -1.
        /// </summary>
        public AbilityData()
        {
            m_ID = -1;
        }

        public AbilityData(int uid)
        {
            m_ID = uid;
        }

        public UnityEngine.Sprite IdleImageSprite
        {
            get
            {
                return m_ShowUI ? m_IdleImageSprite : null;
            }
        }

        public string Name
        {
            get
            {
                return AbilityName(m_ID);
            }
        }

        /// <summary>
        /// Builds the localisation key from the ID, so ID 7 looks up "ABILITY_7_NAME".
        /// </summary>
        public static string AbilityName(int id)
        {
            return TextManager.GetLoc("ABILITY_" + id + "_NAME", true, false);
        }

        /// <summary>
        /// Resolved once and cached, with Color.clear meaning not yet resolved; an empty colour ID
        /// falls back to SrColors.Primary.
        /// </summary>
        public UnityEngine.Color IdleColor
        {
            get
            {
                if (m_Color == Color.clear)
                {
                    if (string.IsNullOrEmpty(m_DisplayColorId))
                    {
                        m_Color = SrColors.Primary;
                    }
                    else
                    {
                        m_Color = Manager.GetColorLibrary().GetColor(m_DisplayColorId);
                        if (m_Color == Color.white)
                        {
                            Debug.LogWarning("Clear is an invalid color for ability");
                        }
                    }
                }
                return m_Color;
            }
        }

        public bool DisplayOnHud
        {
            get
            {
                // True only when m_ShowUI is set and a sprite is assigned.
                return IdleImageSprite != null;
            }
        }

        /// <summary>
        /// Adds the remapped key only when the data has a shortcut and the remapper returns a key:
        /// for example "Name (Q)".
        /// </summary>
        public virtual string GetToolTip()
        {
            if (m_KeyboardShortcut == KeyCode.None)
            {
                return Name;
            }
            KeyCode key = Manager.GetKeyRemapper().GetKeyCode(m_ID.ToString());
            return key != KeyCode.None ? Name + " (" + key.ToString() + ")" : Name;
        }

        /// <summary>
        /// Virtual, so a derived data type can return a derived ability.
        /// </summary>
        public virtual Ability Create(UID owner)
        {
            return new Ability(this, owner);
        }

        public virtual bool IsValidOwner(UID owner)
        {
            return true;
        }
    }

    private class EffectsObj : IEffectCanHazSome
    {
        public List<EffectManager.EffectID> m_FXList = new List<EffectManager.EffectID>();

        /// <summary>
        /// Sets the mask bit for each listed effect ID.
        /// </summary>
        public void GetFXIDsMask(ref BitArray mask)
        {
            for (int i = 0; i < m_FXList.Count; i++)
            {
                mask[(int)m_FXList[i]] = true;
            }
        }
    }

    /// <summary>
    /// The values also index m_OnMove, and AdvanceAbility steps through them in this order.
    /// </summary>
    public enum AbilityState
    {
        ready = 0,
        prepped = 1,
        activating = 2,
        active = 3
    }

    public enum When
    {
        /// <summary>
        /// No branch tests for Wait, so an action bound to it never happens.
        /// </summary>
        Wait = 0,
        ActiveStart = 1,
        ActiveEnd = 2,
        Canceled = 3,
        ActiveEndORCanceled = 4,
        ActivatingStart = 5
    }
}
