/*
 * Runs a companion drone that follows an owning AIEntity at one of three offsets, copies the
 * owner's drone modifiers onto itself, and moves between idle, combat and stealthing states. The
 * server writes the owner id, the deployed flag and the follow index as SyncVars. Clients rebuild
 * the owner from the net id through hooks, and on start through a coroutine that waits for the end
 * of the frame. Each Update plays audio, runs the base update and then advances the state machine.
 * SetDroneState toggles m_UID.m_IgnoreMe and swaps the Wardrobe stealth material. The drone kills
 * itself while its owner is dead.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;
using Assets.Scripts.Multiplayer;

public class FlyingSimpleDroneAI : AIEntity
{
    public const float m_RespawnTime = 120f; // 2 Minutes
    /// <summary>
    /// Offsets from the owner for follow slots 0 to 2. SetFollow clamps indices that are too large
    /// to the last slot.
    /// </summary>
    public static readonly Vector3[] FollowPositions = {
        new Vector3(1f,3f,0f), 
        new Vector3(-1f,3f,0f), 
        new Vector3(0f,3f,0f) };

    SECTR_AudioCueInstance m_CueInstance;
    public SECTR_AudioCue m_Cue;
    float m_Speed;
    float m_Volume;
    float m_Pitch;
    float m_RetryReplayAudioTimer;

    [SyncVar]
    protected byte m_FollowIndex;

    [SyncVar(hook = "OnOwnerNetIdChanged")]
    public NetworkInstanceId m_OwnerNetId;

    [SyncVar(hook = "OnDeployedChanged")]
    bool m_Deployed;

    /// <summary>
    /// Not synced. Clients rebuild it from m_OwnerNetId through SetOwner(NetworkInstanceId).
    /// </summary>
    AIEntity m_Owner;

    float m_LastTimeKnockedBack;
    /// <summary>
    /// Time.time of the last shot. ShouldBeInCombatmode compares it against the decloak window.
    /// </summary>
    float m_LastTimeWeaponFired;

    enum DroneState
    {
        idle,
        combat,
        stealthing,
        notDeployed
    }

    DroneState m_DroneState = DroneState.idle;

    public Material m_StealthMaterial;
    /// <summary>
    /// Records whether the stealth material is applied, so SetStealth swaps materials only when the
    /// state actually changes.
    /// </summary>
    bool m_IsStealthing;
    public float m_TimeToStayDecloakedAfterShooting = 4f;

    public float m_LerpDir = .1f;
    public float m_LerpPos = .05f;
    public float m_BobbleRadius = .2f;

    public Vector3 FollowOffset => FollowPositions[FollowIndex];

    static int MaxFollowIndex => FollowPositions.Length - 1;

    public int FollowIndex => m_FollowIndex;

    /// <summary>
    /// Evaluates to null if the locomotion is of any other type.
    /// </summary>
    protected StateLocomotionFlyingDroneSimple StateDroneLocomotion => m_Locomotion as StateLocomotionFlyingDroneSimple;

    public void Awake()
    {
        m_IAmAGiantMech = true;
        base.Awake();
        // The drone starts with the stealth material applied.
        SetStealth(true);        
    }



    public void Death(float val)
    {
        base.Death(val);
        // After the base death, the owner callbacks are unregistered and the normal materials are
        // restored.
        RemoveCurrentOwner();
        SetStealth(false);   
    }

    /// <summary>
    /// Unregisters all five callbacks that SetOwner registers. Does nothing when there is no owner.
    /// </summary>
    void RemoveCurrentOwner()
    {
        if (m_Owner != null)
        {
            m_Owner.m_Modifiers.UnRegisterEventCallback(ModifierType.DroneHealthOffset, this.OnOwnerModifierChanged);
            m_Owner.m_Modifiers.UnRegisterEventCallback(ModifierType.DroneArmorOffset, this.OnOwnerModifierChanged);
            m_Owner.m_Modifiers.UnRegisterEventCallback(ModifierType.DroneDamageMultiplier, this.OnOwnerModifierChanged);
            m_Owner.m_Modifiers.UnRegisterEventCallback(ModifierType.DroneShieldOffset, this.OnOwnerModifierChanged);
            m_Owner.UnRegisterEventCallback(AIEventNotification.Teleported, OnOwnerTeleported);

            m_Owner = null;
        }
    }

   

    public override void OnStartClient()
    {
        base.OnStartClient();

        // The server already knows the owner, so only pure clients rebuild owner, follow state and
        // deploy state from the synced values.
        if (!isServer)
        {
            StartCoroutine(OnStartClientRoutine());
        }
    }

    IEnumerator OnStartClientRoutine()
    {
        yield return new WaitForEndOfFrame();
        //The above line to wait for end of frame is used to make invetory items load properly in time for initialization
        SetOwner(m_OwnerNetId);
        SetFollowState();
        Deploy(m_Deployed);
        m_Items.Respawned(true);
    }

    public override void InitSpawnedEntity(int enemyDataUID, List<uint> patrolAreaIDs, int newSquadID) { /*Nothing to do here*/  }

    public override void OnDestroy()
    {
        Debug.Log(transform.name + " Flying Simple Drone AI Destroyed");
        RemoveCurrentOwner();
        // Unsubscribes the wardrobe event so it does not call into a destroyed drone.
        if (m_Wardrobe != null)
        {
            m_Wardrobe.OnWardrobeLoaded -= OnWardrobeLoaded;
        }

        if (m_CueInstance.Active)
        {
            m_CueInstance.Stop(true);
        }
        // The district-change unsubscribe is skipped while the application is quitting.
        if (!Manager.ApplicationQuitting)
        {
            ProgressionManager.Get().OnDistrictChange -= OnDistrictChange;
        }
    }

    public override bool IsHuman()
    {
        return false;
    }

    protected override INavAgent CreateLocomotion()
    {
        return new StateLocomotionFlyingDroneSimple(this);
    }

    public void SetFollow(int followIndex)
    {
        // Indices at or above the table length are clamped, so 5 becomes 2. The value is stored as
        // a byte.
        m_FollowIndex = (byte)(followIndex >= FollowPositions.Length ? MaxFollowIndex : followIndex);
        SetFollowState();
    }


    public void SetFollowState()
    {
        // Does nothing until an owner exists, so AddBaseState has no effect on a drone that has no
        // owner yet.
        if (m_Owner != null)
        {
            StateDroneLocomotion.SetFollow(m_Owner, FollowOffset);
            // Only the server pushes the follow state, and only when the stack has none, so
            // repeated calls never add a second one.
            if(isServer && m_Stack.Find<StateDroneFollow>(true) == null)
                m_Stack.Push(new StateDroneFollow(transform, m_Owner));
        }
    }

    // The drone's base state is following its owner.
    protected override void AddBaseState()
    {
        SetFollowState();
    }

    internal void ForceDeploy(bool deploy = true)
    {
        // Changes locomotion directly without writing the m_Deployed SyncVar, unlike Deploy.
        StateDroneLocomotion.ForceDeploy(deploy);
        SetTrackerDirty();
        ResetDroneState();
    }

    public void Deploy(bool _deploy)
    {
        // Writing the SyncVar on the server sends it to clients, where OnDeployedChanged calls
        // Deploy again.
        m_Deployed = _deploy;
        StateDroneLocomotion.WantDeployed = _deploy;
        SetTrackerDirty();
        ResetDroneState();
    }

    void ResetDroneState()
    {
        //Reset drone locomotion when deployed/undeployed
        //Kind of a jankish workaround, but it works.
        SetDroneState(DroneState.combat);
        SetDroneState(DroneState.idle);
        //Done setting it twice to ensure locomotion are still sane even if idle is set before combat somehow.
    }

    public void SpawnDrone(bool _deploy)
    {
        // Sets the wanted deploy state and spawning mode on the locomotion, but leaves m_Deployed
        // as it is.
        StateDroneLocomotion.WantDeployed = _deploy;
        StateDroneLocomotion.SetSpawning();
        SetTrackerDirty();
        ResetDroneState();
    }

    public override void Flinch()
    {
    }

    /// <summary>
    /// Comes from the locomotion's actual state, which may differ from the m_Deployed flag during a
    /// transition.
    /// </summary>
    public bool IsDeployed => StateDroneLocomotion.IsDeployed();

    public override void Knockback(Vector3 knockback, float downTime = 4f)
    {
        // Same once-per-frame guard as a knockback, but this drone receives no physics force.
        if (m_LastTimeKnockedBack != Time.timeSinceLevelLoad)
        {
            m_LastTimeKnockedBack = Time.timeSinceLevelLoad;

            CallBackAIEvents(AIEventNotification.KnockedBack);
            AIWorld.Get().AddMessage(Message.CreateMessageTo(EventMessageType.KNOCKEDBACK, transform, transform.position, this, 0f, 2.1f));
        }
    }


    protected override void Start()
    {
        base.Start();

        m_AIAbilities |= AIAbilities.RestrictedAnims;

        m_AIAbilities &= ~AIAbilities.CanPerformDirectHits;


        m_EditorFlags |= EntityEditorFlags.NoCoverSupport;
        m_EditorFlags |= EntityEditorFlags.NoReload;

        // Marks the drone as not standing on the floor.
        m_Flags |= EntityFlags.NotOnFloor;
        m_AIAbilities |= AIAbilities.CanNotBeArrested;

        m_EyeOffsetHeightFromFloor = 0f;

    }

    public override void SetRootMotion(bool _enable, bool _network = false)
    {
    }

    public override void WeaponShotFired()
    {
        CallBackAIEvents(AIEventNotification.FiredWeapon);
        m_LastTimeWeaponFired = Time.time;
    }

    public override void Reload()
    {
        // Reloads finish instantly with no animation.
        ReloadFinished(0);
    }


    public override void SetAnimValueFloat(HashString nameHash, float _thisTurn, bool _sendNetwork = false)
    {
    }

    public override void SetAnimValue(HashString nameHash, bool _thisTurn, bool _sendNetwork = false)
    {
        // Only the deploy parameter is applied. The RPC goes out only when a server is active and
        // the caller asked for a network send.
        if (nameHash == m_APDeploy)
        {
            if (DebugOptions.ms_DebugEnabled)
            {
                Log(" set anim value " + nameHash + " " + _thisTurn + " " + Time.timeSinceLevelLoad + " Stack: " + Utils.GetStackTrace(6));
            }
            if (m_Animator != null)
            {
                m_Animator.SetBool(nameHash, _thisTurn);

                if (NetworkServer.active)
                {
                    if (_sendNetwork)
                    {
                        RpcSetAnimBool(nameHash, _thisTurn);
                    }
                }
            }
        }
    }


    void UpdateAudio()
    {
        // Speed is fixed at 5, so the moving branch always runs: volume ramps to 1 and pitch
        // settles toward 5.
        m_Speed = 5;

        if (m_Cue == null)
        {
            return;
        }

        if (m_Speed > 0f)
        {
            m_Volume += Time.deltaTime;
            if (m_Volume > 1f)
            {
                m_Volume = 1f;
            }

            if (!m_CueInstance.Active)
            {
                m_RetryReplayAudioTimer -= Time.deltaTime;
                if (m_RetryReplayAudioTimer < 0f)
                {
                    m_CueInstance = SECTR_AudioSystem.Play(m_Cue, transform, Vector3.zero, true);
                    m_RetryReplayAudioTimer = 1f + Random.value;
                }
            }

            if (m_CueInstance.Active)
            {
                float _diff = m_Speed - m_Pitch;
                float _speed = AudioManager.Get().m_VehiclePitchBlendSpeed;
                if (_diff < -_speed)
                {
                    _diff = -_speed;
                }

                if (_diff > _speed)
                {
                    _diff = _speed;
                }

                _diff *= Time.deltaTime;
                m_Pitch += _diff;

                m_Pitch = Mathf.Clamp(m_Pitch, 0f, m_Speed);

                m_CueInstance.Pitch = 1f + (m_Pitch * AudioManager.Get().m_VehicleSpeedToPitchMult);
            }
        }
        else
        {
            m_Volume -= Time.deltaTime;
            if (m_Volume < 0f)
            {
                m_Volume = 0f;
            }
        }

        m_CueInstance.Volume = m_Volume;
    }


    public override void OnDisable()
    {
        m_CueInstance.Stop(false);
    }

    public void Update()
    {
        UpdateAudio();

        base.Update();

        // State transitions run only while an owner is set. Idle goes to stealthing when deployed
        // and trespassing, otherwise to combat after a recent shot. Combat stays until the firing
        // window lapses, then goes to stealthing or idle. Stealthing returns to combat on a shot
        // and to idle once it is no longer trespassing.
        if (m_Owner != null)
        {
            if (m_DroneState == DroneState.idle)
            {
                if (m_Deployed)
                {
                    if (IsTrespassing())
                    {
                        SetDroneState(DroneState.stealthing);
                    }
                    else if (ShouldBeInCombatmode())
                    {
                        SetDroneState(DroneState.combat);
                    }
                }
            }
            else if (m_DroneState == DroneState.combat)
            {
                if (!ShouldBeInCombatmode())
                {
                    if (IsTrespassing())
                    {
                        SetDroneState(DroneState.stealthing);
                    }
                    else
                    {
                        SetDroneState(DroneState.idle);
                    }
                }
            }
            else if (m_DroneState == DroneState.stealthing)
            {
                if (ShouldBeInCombatmode())
                {
                    SetDroneState(DroneState.combat);
                }
                else if (!IsTrespassing())
                {
                    SetDroneState(DroneState.idle);
                }
            }

            if (DebugOptions.ms_DebugEnabled)
            {
                DEBUG_text.SetText(transform, "Drone State: " + m_DroneState);
            }

            // Checked every frame, so the drone is killed as soon as its owner is dead.
            if (m_Owner.m_Dead)
            {
                GetComponent<Health>().ForceKill();
            }
        }
    }

    bool ShouldBeInCombatmode()
    {
        // A drone with a window of 4 that shot at t=10 stays in combat mode until t=14.
        return m_LastTimeWeaponFired + m_TimeToStayDecloakedAfterShooting > Time.time;
    }
    public bool IsStealth()
    {
        // Idle counts as stealth here, even though idle applies the stealth material only while
        // deployed.
        return m_DroneState == DroneState.stealthing || m_DroneState == DroneState.idle;
    }

    void SetDroneState(DroneState droneState)
    {
        m_DroneState = droneState;

        switch (droneState)
        {
            case DroneState.idle:
                // m_IgnoreMe is true in idle and stealthing and false only in combat.
                m_UID.m_IgnoreMe = true;
                SetStealth(m_Deployed);
                break;
            case DroneState.combat:
                m_UID.m_IgnoreMe = false;
                SetStealth(false);
                break;
            case DroneState.stealthing:
                m_UID.m_IgnoreMe = true;
                SetStealth(true);
                break;
        }
    }
    void SetStealth(bool val)
    {
        if (!m_IsStealthing && val != false)
        {
            m_IsStealthing = true;
            Wardrobe wardrobe = GetComponent<Wardrobe>();
            wardrobe.ReplaceWithTempMaterial(m_StealthMaterial);

        }
        else if (m_IsStealthing && val == false)
        {
            m_IsStealthing = false;
            Wardrobe wardrobe = GetComponent<Wardrobe>();
            wardrobe.RevertMaterials();
        }
    }

    public override bool CanPickup(Pickup p)
    {
        return false;
    }
    public void SetOwner(AIEntity owner)
    {
        // Only the server writes the SyncVar, which fires OnOwnerNetIdChanged on clients.
        if (isServer)
        {
            m_OwnerNetId = owner.netId;
        }

        RemoveCurrentOwner();

        m_Owner = owner;

        m_Owner.m_Modifiers.RegisterEventCallback(ModifierType.DroneHealthOffset, this.OnOwnerModifierChanged);
        m_Owner.m_Modifiers.RegisterEventCallback(ModifierType.DroneArmorOffset, this.OnOwnerModifierChanged);
        m_Owner.m_Modifiers.RegisterEventCallback(ModifierType.DroneShieldOffset, this.OnOwnerModifierChanged);
        m_Owner.m_Modifiers.RegisterEventCallback(ModifierType.DroneDamageMultiplier, this.OnOwnerModifierChanged);
        m_Owner.RegisterEventCallback(AIEventNotification.Teleported, OnOwnerTeleported);

        // The owner's current values are applied at once, not only on later changes.
        OnOwnerModifierChanged(ModifierType.DroneHealthOffset);
        OnOwnerModifierChanged(ModifierType.DroneArmorOffset);
        OnOwnerModifierChanged(ModifierType.DroneShieldOffset);
        OnOwnerModifierChanged(ModifierType.DroneDamageMultiplier);
    }

    void OnOwnerTeleported(AIEntity _target, AIEventNotification _event)
    {
        StateDroneLocomotion.TeleportToNextPos();
    }

    public void OnOwnerModifierChanged(ModifierType modType)
    {
        // Components are fetched on demand in case this is called before they have been assigned.
        if (m_Modifiers == null)
        {
            m_Modifiers = GetComponent<Modifiers>();
        }
        if (m_UID == null)
        {
            m_UID = GetComponent<UID>();
        }
        if (m_Owner == null || m_Owner.m_Modifiers == null)
        {
            VelleZo.LogErrorSQL("Somehow this drones owner data is invalid: " + m_Owner, gameObject);
        }

        // Each drone-specific owner modifier is mapped to the drone's own stat. Health, armor and
        // shield use the owner's additive value, damage uses GetModifier, and every entry is keyed
        // by this drone's UID.
        if (modType == ModifierType.DroneHealthOffset)
        {
            m_Modifiers.AddModifier(ModifierType.HealthOffset, m_Owner.m_Modifiers.GetModifierAdditive(modType), 0f, m_UID.GetID());
        }
        else if (modType == ModifierType.DroneArmorOffset)
        {
            m_Modifiers.AddModifier(ModifierType.Armor, m_Owner.m_Modifiers.GetModifierAdditive(modType), 0f, m_UID.GetID());
        }
        else if (modType == ModifierType.DroneShieldOffset)
        {
            m_Modifiers.AddModifier(ModifierType.Shield, m_Owner.m_Modifiers.GetModifierAdditive(modType), 0f, m_UID.GetID());
        }
        else if (modType == ModifierType.DroneDamageMultiplier)
        {
            m_Modifiers.AddModifier(ModifierType.DamageMultiplier, m_Owner.m_Modifiers.GetModifier(modType), 0f, m_UID.GetID());
        }
    }

    protected override bool RequiresOffScreenPointer()
    {
        return false;
    }

    public override bool HideTracker()
    {
        // The tracker is hidden while the drone is not deployed.
        return !IsDeployed;
    }

    protected void OnOwnerNetIdChanged(NetworkInstanceId networkInstanceId)
    {
        SRNetworkConnection.ms_ProcessingHook = nameof(OnOwnerNetIdChanged);
        m_OwnerNetId = networkInstanceId;
        // The server already set up the owner in SetOwner(AIEntity), so only clients rebuild it
        // here.
        if (!isServer)
        {
            SetOwner(networkInstanceId);
            SetFollowState();
        }
        SRNetworkConnection.ms_ProcessingHook = string.Empty;
    }

    protected void OnDeployedChanged(bool deployed)
    {
        SRNetworkConnection.ms_ProcessingHook = nameof(OnOwnerNetIdChanged);
        if (!isServer)
        {
            // Clients replay the deploy so their locomotion and state match the server.
            Deploy(deployed);
        }
        SRNetworkConnection.ms_ProcessingHook = string.Empty;
    }

    [Client]
    void SetOwner(NetworkInstanceId networkInstanceId)
    {
        // An invalid id or an object not present locally yields no owner, and the current owner is
        // kept.
        GameObject owner = networkInstanceId == NetworkInstanceId.Invalid ? null : ClientScene.FindLocalObject(networkInstanceId);
        if (owner)
        {
            SetOwner(owner.GetComponent<AIEntity>());
        }
    }

}
