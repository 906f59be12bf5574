/*
 * Builds, runs and tears down the entity. Awake gathers the sibling components and creates the
 * state stack and the locomotion; Start rolls the shared random values on the server, runs
 * CommonSetup and pushes the base state; Update then drives the stack, locomotion, animator blends
 * and the timed checks for wanted level, trespassing and suspicion. The stack's OnLastPopped hook
 * calls AddBaseState again, so an emptied stack is refilled under the same conditions as at Start.
 * OnDestroy undoes what Awake and Start registered and tells the remove listeners before the stack
 * is destroyed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Status, lifecycle and update of the entity: the flags read from its UID, the engine messages and
/// the virtual hooks that the kinds of AI override.
/// </summary>
public partial class AIEntity
{
    public Transform m_BoneHead;
    public Transform m_BoneChest;
    public Transform m_BoneRightHand;
    public Transform m_BoneMiniMechAttack;
    /// <summary>
    /// Enemies prefer a target that draws fire over a nearer one.
    /// </summary>
    public bool m_DrawFire;
    [HideInInspector]
    public bool m_IsVisible = true;

    /// <summary>
    /// With no UID the entity counts as alive and conscious, and as neither controllable nor
    /// ignored; the m_IsControllable setter writes straight to the UID.
    /// </summary>
    public bool m_Dead { get { return m_UID != null && m_UID.m_Dead; } }
    public bool m_Concious { get { return m_UID == null || m_UID.m_Concious; } }
    public bool m_IsControllable { get { return m_UID != null && m_UID.m_IsControllable; } set { m_UID.m_IsControllable = value; } }
    public bool m_IgnoreMe { get { return m_UID != null && m_UID.m_IgnoreMe; } }
    /// <summary>
    /// Set while an interaction that ignores input runs.
    /// </summary>
    [HideInInspector]
    public bool m_IsIgnoringInput;

    public Selectable Selectable { get { return m_Selectable; } }
    public bool Hijacked { get { return m_UID != null && m_UID.m_IsHijacked; } }
    public int HijackLevelRequired { get { return m_HijackLevelRequired; } }

    public bool SyncPosition { get; set; } = true;
    public bool SyncRotation { get; set; } = true;
    public float CorrectionErrorThreshold { get { return m_CorrectionErrorThreshold; } set { m_CorrectionErrorThreshold = value; } }
    public float MovementSendThreshold { get { return m_MovementSendThreshold; } set { m_MovementSendThreshold = value; } }

    public CoverNode CoverNode { get { return m_CoverNode; } set { m_CoverNode = value; } }

    protected virtual void Awake()
    {
        // The first entity to wake fills the shared table from animator state hash to state name
        // that GetHashName reads; every later entity skips it.
        if (!ms_DidStaticInit)
        {
            ms_DidStaticInit = true;
            foreach (string s in m_StateNames)
                ms_AnimStateHashToName[Animator.StringToHash(s)] = s;
        }
        m_UID = GetComponent<UID>();
        // The character's stats, drawn from the ranges of its StatsBase (at random without one).
        m_Stats = new Stats(GetComponent<StatsBase>(), this);
        m_AIWorld = AIWorld.Get();
        m_Weapons = GetComponent<Weapons>();
        m_Abilities = GetComponent<Abilities>();
        m_Wardrobe = GetComponent<Wardrobe>();
        m_Identity = GetComponent<Identity>();
        m_Items = GetComponent<Items>();
        m_Health = GetComponent<Health>();
        m_Energy = GetComponent<Energy>();
        m_Modifiers = GetComponent<Modifiers>();
        m_Effects = GetComponent<Effects>();
        m_Skills = GetComponent<Skills>();
        m_Selectable = GetComponent<Selectable>();
        m_FakeCiv = GetComponent<FakeCiv>();
        m_Job = GetComponent<JobAddOn>();
        m_Cloneable = GetComponent<Cloneable>();
        m_Vip = GetComponent<VIP>();
        m_FaceDirectionComponent = GetComponent<FaceDirection>();
        m_NetworkIdentity = GetComponent<NetworkIdentity>();
        m_Animator = GetComponentInChildren<Animator>();
        m_ShoulderTorch = GetComponentInChildren<SholderTorch>();
        m_Cloth = GetComponentInChildren<Cloth>();
        // A CharacterController already assigned is kept; otherwise the one on this object is
        // used.
        if (m_CharacterController == null)
            m_CharacterController = GetComponent<CharacterController>();
        // Stored as a cosine so angles can be compared with dot products, e.g. an m_CoverAngle of
        // 60 degrees gives 0.5.
        m_CoverAngleCos = Mathf.Cos(m_CoverAngle * Mathf.Deg2Rad);
        m_RecentCover = new LinkedList<Pair<float, CoverNode>>();
        m_CoverPath = new List<CoverNode>();
        InitSyncLists();
        // OnLastPopped is hooked here so that a stack whose last state pops gets its base state
        // pushed again.
        m_Stack = new StateStack(transform);
        m_Stack.m_AIEntity = this;
        m_Stack.m_OnLastPopped = OnLastPopped;
        // The locomotion must exist before SetWalkableNavLayers, which adds layers to it and does
        // nothing while it is null.
        m_Locomotion = CreateLocomotion();
        SetWalkableNavLayers();
        m_StartPos = transform.position;
        // Seeding m_PrevPos with the spawn position lets UpdateAIWorldPosition move the grid entry
        // from the right cell on the first move.
        m_PrevPos = transform.position;
        m_SpawnTime = Time.time;
        m_TotalSpawned++;
        // OnWardrobeLoaded fetches the child Animator again once the wardrobe loads; OnDestroy
        // removes this handler.
        if (m_Wardrobe != null)
            m_Wardrobe.OnWardrobeLoaded += OnWardrobeLoaded;
    }

    protected virtual void Start()
    {
        if (m_AIWorld == null)
            m_AIWorld = AIWorld.Get();
        if (m_Abilities != null)
        {
            // OnDestroy removes each of these listener ids unless it is -1.
            m_BroadcastIDAddAbility = ValueBroadcaster._AddListener("_AddAbility", this);
            m_BroadcastIDRemoveAbility = ValueBroadcaster._AddListener("_RemoveAbility", this);
        }
        // Only the server rolls the fail value (0 to 1) and the seed (1 up to int.MaxValue) and
        // stores them through the Network-prefixed setters; a client takes m_RandomFailValueNet as
        // it stands.
        if (NetworkServer.active)
        {
            Networkm_RandomFailValueNet = m_RandomFailValue = UnityEngine.Random.value;
            Networkm_InitialRandomSeed = UnityEngine.Random.Range(1, int.MaxValue);
        }
        else
            m_RandomFailValue = m_RandomFailValueNet;
        // RandomRange advances m_RandomSeed from this start, so the same seed and the same calls
        // yield the same numbers.
        m_RandomSeed = m_InitialRandomSeed;
        // CommonSetup runs before AddBaseState, so weapons are initialised before the first state
        // is pushed.
        CommonSetup();
        AddBaseState();
        if (SrNetworkManager.RemoteClient)
            StartCoroutine(ClientSpawnRoutine());
        // GoodToSave stays false until this point.
        m_HasStarted = true;
    }

    /// <summary>
    /// Setup shared by every kind of entity once its components are known.
    /// </summary>
    protected void CommonSetup()
    {
        if (m_Weapons != null)
            m_Weapons.Init();
        if (m_Health != null)
        {
            // Health travels as a byte of its percentage: 50% gives RoundToInt(127.5) = 128.
            Networkm_MaxHealth = m_Health.GetMaxHealth(m_Modifiers);
            Networkm_HealthSync = (byte)Mathf.RoundToInt(m_Health.GetHealthPercentage() * 255f);
        }
        SetDefaultStateOfWeapon();
    }

    /// <summary>
    /// The state that the entity falls back to when its stack is empty: the server patrols the graph near it
    /// (SetPatroling), a civilian the civilians' graph, unless a player controls it.
    /// </summary>
    protected virtual void AddBaseState()
    {
        // No base state on a remote client, for a controllable entity, or while any state is on
        // the stack; the last argument picks the civilians' graph for a CivilianAI.
        if (SrNetworkManager.RemoteClient || m_IsControllable || !m_Stack.IsEmpty())
            return;
        m_Stack.Push(new StatePatrolGraph(transform, null, null, true, this is CivilianAI));
    }

    /// <summary>
    /// The stack calls this when its last state has popped.
    /// </summary>
    void OnLastPopped(State _state)
    {
        AddBaseState();
    }

    protected virtual IEnumerator ClientSpawnRoutine()
    {
        // Waits a frame at a time until the UID has a valid net id; a missing UID ends the wait at
        // once.
        while (m_UID != null && m_UID.m_NetID == NetworkInstanceId.Invalid)
            yield return null;
        LogClientSpawn();
    }

    protected void LogClientSpawn()
    {
        Log("Client spawn " + name + " nid " + GetNID() + " pos " + transform.position);
    }

    protected virtual INavAgent CreateLocomotion()
    {
        return new StateLocomotion(this);
    }

    protected virtual void SetWalkableNavLayers()
    {
        if (m_Locomotion != null)
        {
            // Zip lines and both kinds of these doors count as walkable here; subclasses may
            // override this method to change the list.
            m_Locomotion.AddWalkableLayer(NavMeshLayers.ZipLine);
            m_Locomotion.AddWalkableLayer(NavMeshLayers.ZipLineElectrified);
            m_Locomotion.AddWalkableLayer(NavMeshLayers.WonkaDoorLocked);
            m_Locomotion.AddWalkableLayer(NavMeshLayers.WonkaDoorUnlocked);
        }
    }

    /// <summary>
    /// An enemy the spawn manager deals out joins its squad and comes with its own items (its weapon).
    /// </summary>
    public virtual void InitSpawnedEntity(int enemyDataUID, List<uint> patrolAreaIDs, int newSquadID)
    {
        Networkm_EnemyDataID = enemyDataUID;
        m_PatrolAreaIDs = patrolAreaIDs;
        m_SquadID = newSquadID;
        // The squad manager records the UID under newSquadID, which is also kept in m_SquadID.
        SquadManager.Get().AddSquadMember(newSquadID, m_UID);
        if (m_Items != null)
            m_Items.Respawned(false);
    }

    public virtual void OnWardrobeLoaded()
    {
        m_Animator = GetComponentInChildren<Animator>();
        DirtyXRay();
    }

    public virtual void OnEnable()
    {
        if (m_Health != null)
            m_Health.UpdateCallbackStatus();
    }

    public virtual void OnDisable()
    {
        // Leaving the cover node on disable releases it through ChangeCoverNode.
        if (m_CoverNode != null)
            ChangeCoverNode(null, false);
        StopAllCoroutines();
        // StopAllCoroutines has ended these routines, so their handles are cleared to match.
        m_LerpCoroutine = null;
        m_ServerSyncPosRoutine = null;
        m_ServerSyncRotRoutine = null;
    }

    public virtual void OnDestroy()
    {
        // m_CleanUp is set first, so GoodToSave returns false during the rest of the teardown;
        // m_DidCleanup, read by WasRemoved, is set only at the end.
        m_CleanUp = true;
        if (m_BroadcastIDAddAbility != -1)
            ValueBroadcaster._RemoveListener(m_BroadcastIDAddAbility, this);
        if (m_BroadcastIDRemoveAbility != -1)
            ValueBroadcaster._RemoveListener(m_BroadcastIDRemoveAbility, this);
        if (m_Wardrobe != null)
            m_Wardrobe.OnWardrobeLoaded -= OnWardrobeLoaded;
        // Remove listeners are told before the stack is destroyed.
        NotifyRemove();
        if (m_Stack != null)
            m_Stack.Destroy();
        m_DidCleanup = true;
    }

    protected virtual void Update()
    {
        float dt = Time.deltaTime;
        // The server sets the pause as a level time (SrNetworkManager.SendLiveUpdate).
        if (Time.timeSinceLevelLoad < ms_PauseForNewConnection)
            return;
        // m_DelaySavedState counts frames: starting at 2, the first Update lowers it to 1 and the
        // second lowers it to 0 and applies the deferred state.
        if (m_DelaySavedState > 0 && --m_DelaySavedState == 0 && m_DeferredStateSaved != null)
        {
            ApplySavedState(m_DeferredStateSaved);
            m_DeferredStateSaved = null;
        }
        // Animator blends and delayed values keep running even when the entity is dead.
        UpdateAnimBlends(dt);
        ApplyDelayedAnimVars();
        if (!m_Dead)
        {
            // The stack runs only while the entity is alive and conscious; locomotion needs it
            // only to be alive.
            if (m_Stack != null && m_Concious)
                m_Stack.Update();
            if (m_Locomotion != null)
                m_Locomotion.Update();
        }
        UpdateWanted(dt);
        UpdateTrespassing(dt);
        UpdateSuspicionPing(dt);
        if (m_DirtyAbilities && SrNetworkManager.RemoteClient)
            SyncActiveAbilities();
        // The grid entry moves only once the entity has moved more than 0.01 units (0.0001
        // squared).
        if ((transform.position - m_PrevPos).sqrMagnitude > 0.0001f)
            UpdateAIWorldPosition();
        if (m_AIWorld != null)
            m_AIWorld.OnAiEntityUpdate(this);
    }

    /// <summary>
    /// Moves the entity's entry in the world's spatial grid to where it stands now.
    /// </summary>
    protected void UpdateAIWorldPosition()
    {
        if (m_AIWorld != null && m_UID != null)
            m_AIWorld.MoveAITo(m_UID, m_PrevPos, transform.position);
        m_PrevPos = transform.position;
    }

    void UpdateWanted(float dt)
    {
        // Wanted decays only on the server and only while above zero; a running freeze timer uses
        // up the frame instead.
        if (!NetworkServer.active || m_WantedTotal <= 0f)
            return;
        if (m_WantedCooldownFreezeTimer > 0f)
        {
            m_WantedCooldownFreezeTimer -= dt;
            return;
        }
        // The rate depends on danger: at 2 per second with dt 0.5, a total of 10 drops to 9.
        float rate = IsInDanger ? m_WantedReductionPerSec : m_WantedReductionPerSecOutOfDanger;
        WantedTotal = m_WantedTotal - rate * dt;
    }

    void UpdateTrespassing(float dt)
    {
        if (!NetworkServer.active)
            return;
        // The trespass test runs once per m_TimeToWaitBetweenTresspassingChecks seconds, not every
        // frame.
        m_TresspassingCheckTimer -= dt;
        if (m_TresspassingCheckTimer > 0f)
            return;
        m_TresspassingCheckTimer = m_TimeToWaitBetweenTresspassingChecks;
        bool trespassing = TileMap.Get().IsTrespassing(this, out m_CompoundAreaOwner);
        // The old value is read before it is overwritten, so the skills hear only of a change from
        // not trespassing to trespassing.
        if (trespassing && !m_IsTrespassingInSecureArea && m_Skills != null)
            m_Skills.StartedTresspassing();
        Networkm_IsTrespassingInSecureArea = trespassing;
    }

    /// <summary>
    /// Once a second the tracker shows a change of suspicion, and on the server a suspicious entity is seen to be so:
    /// those in sight of it are told SUSPICION_HIGH when it looks dangerous, else SUSPICION_MID (one being arrested or
    /// on a zip line pings nothing).
    /// </summary>
    void UpdateSuspicionPing(float dt)
    {
        m_SuspicionPingTimer -= dt;
        if (m_SuspicionPingTimer > 0f)
            return;
        m_SuspicionPingTimer = m_SuspicionPingTime;
        // Only the suspicion towards the Corporate group is tracked and pinged.
        float suspicion = GetSuspicion(GroupID.Corporate);
        // The tracker is marked dirty only when the value has changed since the last ping.
        if (!Mathf.Approximately(suspicion, m_PrevSuspicion))
            SetTrackerDirty();
        m_PrevSuspicion = suspicion;
        // Suspicion at or above ApproxViewRadius is sent as SUSPICION_HIGH, anything above 0.01 as
        // SUSPICION_MID.
        if (NetworkServer.active && suspicion > 0.01f && (m_Flags & EntityFlags.NoPingSuspicion) == 0 && !m_Dead && m_Concious && m_AIWorld != null)
            m_AIWorld.AddMessage(Message.CreateMessageCause(suspicion >= ApproxViewRadius ? EventMessageType.SUSPICION_HIGH : EventMessageType.SUSPICION_MID, transform, transform, AIWorld.ms_StandardEnemyVisionRange, ActionPriority.MsgSuspicious, Message.AllGroups, true));
    }

    void ApplyDelayedAnimVars()
    {
        if (m_DelayedAnimVars1.Count == 0)
            return;
        // The lists are swapped before the values are applied, so a SetDelayedAnimValueInt call
        // made meanwhile goes into the fresh list and waits for the next Update.
        List<KeyValuePair<HashString, int>> vars = m_DelayedAnimVars1;
        m_DelayedAnimVars1 = m_DelayedAnimVars2;
        m_DelayedAnimVars2 = vars;
        foreach (KeyValuePair<HashString, int> kv in vars)
            SetAnimValueInt(kv.Key, kv.Value, false);
        vars.Clear();
    }

    public void SetDelayedAnimValueInt(HashString nameHash, int _value)
    {
        // The value reaches the animator in the next Update, and it is not sent over the network.
        m_DelayedAnimVars1.Add(new KeyValuePair<HashString, int>(nameHash, _value));
    }

    protected virtual void IsInDanagerChanged()
    {
        CallBackInDangerEvents();
    }

    protected void CallBackInDangerEvents()
    {
        // Raises InDanger or OutOfDanger through CallBackAIEvents, according to the value just
        // set.
        CallBackAIEvents(IsInDanger ? AIEventNotification.InDanger : AIEventNotification.OutOfDanger);
    }

    public bool IsInDanger
    {
        get { return m_IsInDanger; }
        set
        {
            // Events fire only on a real change; setting the same value does nothing.
            if (m_IsInDanger == value)
                return;
            m_IsInDanger = value;
            IsInDanagerChanged();
        }
    }

    public virtual bool IsHuman()
    {
        return !m_IAmAMiniMech && !m_IAmAGiantMech;
    }

    public bool IsMech()
    {
        return m_IAmAMiniMech || m_IAmAGiantMech;
    }

    public virtual bool CanUseLowVent()
    {
        return IsHuman();
    }

    public virtual bool CanUseHighVent()
    {
        return IsHuman();
    }

    public bool CanUseZipline()
    {
        // IsHuman is virtual, so the explicit check keeps a mini mech off zip lines even when an
        // override calls it human.
        return IsHuman() && !m_IAmAMiniMech;
    }

    public virtual bool ShouldCreateSuspicionBubbleIfIKill()
    {
        return true;
    }

    public virtual float GetPhysicsCapsuleHeight()
    {
        return m_UID.GetPhysicsCapsuleHeight();
    }

    public void SetPhysicsCapsuleHeight(float _height)
    {
        if (m_CharacterController == null)
            return;
        // Without a CharacterController the height calls below do nothing; crouch sets it to 1 and
        // reset to 2.
        m_CharacterController.height = _height;
    }

    public void SetPhysicsCapsuleCrouch()
    {
        SetPhysicsCapsuleHeight(1f);
    }

    public void ResetPhysicsCapsule()
    {
        SetPhysicsCapsuleHeight(2f);
    }

    public void SetCharacterCollisions(bool _enable)
    {
        // Collisions are counted: two disables and one enable leave the count at 1, so the
        // controller stays off until a second enable.
        m_CountCharacterCollisions += _enable ? -1 : 1;
        if (m_CharacterController != null)
            m_CharacterController.enabled = m_CountCharacterCollisions <= 0;
    }

    public IEnumerator DelayClearStack()
    {
        // Waiting one frame lets the current stack update finish before the stack is cleared.
        yield return null;
        if (m_Stack != null)
            m_Stack.Clear();
    }

    public IEnumerator CoroutinePoppedLast()
    {
        yield return null;
        // One frame after the last pop, the next queued command, if there is one, is processed.
        if (m_CommandQueue.Count > 0)
            ProcessCommand(m_CommandQueue.Dequeue(), false);
    }

    public bool GoodToSave()
    {
        // An entity is saved only after Start, before OnDestroy and while it is not despawned.
        return m_HasStarted && !m_CleanUp && (m_Flags & EntityFlags.Despawned) == 0;
    }

    public string GetHashName(int _fullPathHash)
    {
        string name;
        // An unknown hash falls back to its number as text.
        return ms_AnimStateHashToName.TryGetValue(_fullPathHash, out name) ? name : _fullPathHash.ToString();
    }

    public int GetCurrentAnimLayer()
    {
        if (m_Animator == null)
            return -1;
        // Returns the highest layer above 0 whose weight exceeds 0.5; with weights of 0.8 on layer
        // 2 and 0.2 on layer 3 it returns 2, with none it returns 0, and with no animator -1.
        for (int i = m_Animator.layerCount - 1; i > 0; i--)
            if (m_Animator.GetLayerWeight(i) > 0.5f)
                return i;
        return 0;
    }

    public void SetAnimCullngMode(AnimatorCullingMode _mode)
    {
        if (m_Animator != null)
            m_Animator.cullingMode = _mode;
    }

    public virtual void CrossFadeTo(string _to, float _duration)
    {
        if (m_Animator != null)
            m_Animator.CrossFade(_to, _duration);
    }

    public bool GetAnimValueBool(HashString nameHash)
    {
        return m_Animator != null && m_Animator.GetBool(nameHash);
    }

    public int GetAnimValueInt(HashString nameHash)
    {
        return m_Animator != null ? m_Animator.GetInteger(nameHash) : 0;
    }

    public float GetAnimValueFloat(HashString nameHash)
    {
        return m_Animator != null ? m_Animator.GetFloat(nameHash) : 0f;
    }

    public void SetAnimCoverDirection(bool _fromRun)
    {
        if (m_CoverNode == null)
            return;
        // A forward direction along the node's right gives 1, otherwise -1, and the value is sent
        // to clients.
        float side = Vector3.Dot(m_CoverNode.transform.right, transform.forward);
        SetAnimValueFloat(m_APDirection, side >= 0f ? 1f : -1f, true);
        if (_fromRun)
            SetAnimValue(m_APstepOut, false, true);
    }

    /// <summary>
    /// Sends the anim event after the given time in case the animation never raises it.
    /// </summary>
    public void BackupAnimEventIn(float _time, string _event)
    {
        // The coroutine is stopped, and the event lost, if the entity is disabled first, because
        // OnDisable calls StopAllCoroutines.
        StartCoroutine(BackupAnimEvent(_time, _event));
    }

    IEnumerator BackupAnimEvent(float _time, string _event)
    {
        yield return new WaitForSeconds(_time);
        AnimEvent(_event);
    }

    // An animation's event: the weapon's show and hide, any other goes to the states as an ANIM_EVENT message (a
    // grenade's throw, a melee blow, a reload's end...).
    public virtual void AnimEvent(string _str)
    {
        // Show and hide go straight to the weapons and never reach the states.
        if (_str == "showweapon" || _str == "hideweapon")
        {
            if (m_Weapons != null)
                m_Weapons.TriggerShowHideEvent(_str == "showweapon");
        }
        else if (m_Stack != null)
            m_Stack.HandleMessage(Message.CreateMessageString(EventMessageType.ANIM_EVENT, transform, _str, transform, 0f, 1f), true);
    }

    public void PlayDelayedCue(float _delay, SECTR_AudioCue _cue)
    {
        StartCoroutine(PlayCueIn(_delay, _cue));
    }

    IEnumerator PlayCueIn(float _delay, SECTR_AudioCue _cue)
    {
        yield return new WaitForSeconds(_delay);
        // A null cue plays nothing once the delay is over.
        if (_cue != null)
            SECTR_AudioSystem.Play(_cue, transform.position, false);
    }

    public void SetDebugText(string _str, bool _force = false)
    {
        DEBUG_text.SetText(DebugPage.State, transform, _str, _force);
    }

    public void SetDebugTextPriority(int _priority)
    {
        m_DebugImportance = _priority;
    }

    public void NetLog(string _str)
    {
        if (DebugOptions.ms_DebugEnabled)
            Log((NetworkServer.active ? "[S] " : "[C] ") + _str);
    }

    public void LogError(string _str, int _lvl = 0)
    {
        // A repeat of the last message only bumps the counter; a different message resets it, so
        // A, A, B logs A and B once each.
        if (_str == m_LastLog)
        {
            m_LastlogCount++;
            return;
        }
        m_LastLog = _str;
        m_LastlogCount = 0;
        Debug.LogError(name + " " + _str, this);
    }

    public void DumpLog()
    {
        if (m_Stack != null)
            m_Stack.DumpState();
    }

    public void DebugDumpMe()
    {
        Debug.Log(name + " nid " + GetNID() + " pos " + transform.position + " dead " + m_Dead + " concious " + m_Concious
                  + " hijacked " + Hijacked + " task " + m_CurrentTaskImportance, this);
        DumpLog();
    }

    public bool CurrentlySelected()
    {
        return IsSelected() || m_DebugMe;
    }

    public float RandomRange(float _min, float _max)
    {
        // A linear congruential step; bits 8 to 23 of the new seed, masked to 0 to 65535, become t
        // between 0 and 1, so 65535 returns _max and 0 returns _min.
        m_RandomSeed = m_RandomSeed * 1103515245 + 12345;
        float t = (float)((m_RandomSeed >> 8) & 0xFFFF) / 65535f;
        return Mathf.Lerp(_min, _max, t);
    }
}
