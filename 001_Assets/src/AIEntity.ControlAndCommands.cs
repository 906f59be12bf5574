using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Hijacking, abilities, items, selection and control, wanted level and suspicion, the synced flags,
/// cover, commands and the pushing of states.
/// </summary>
public partial class AIEntity
{
    public delegate void OnAddWitnessDelegate(AIEntity _witness);
    public event OnAddWitnessDelegate OnAddWitness;

    // ---- identity and control ----

    public uint GetNID()
    {
        return m_UID == null ? 0 : m_UID.GetNID();
    }

    public virtual string GetName()
    {
        return m_Identity != null ? m_Identity.GetFullName() : name;
    }

    protected virtual IGamePlayer GetController()
    {
        return m_UID != null && m_UID.m_Hijacker != null && m_UID.m_Hijacker != this ? m_UID.m_Hijacker.GetController() : null;
    }

    public virtual string GetPlayerName()
    {
        IGamePlayer controller = GetController();
        return controller == null ? string.Empty : controller.PlayerName;
    }

    public virtual bool IsLocallyControlled()
    {
        if (!m_IsControllable)
            return false;
        AIEntity hijacker = m_UID.m_Hijacker;
        return hijacker == null || hijacker == this || m_HijackerSnuid == LocalControllerSnuid || hijacker.IsLocallyControlled();
    }

    public bool HasTheSameController(AIEntity _other)
    {
        return _other != null && GetController() == _other.GetController();
    }

    public bool IsSelected()
    {
        return m_Selectable != null && m_Selectable.IsSelected();
    }

    public bool IsEnemy(Transform _other)
    {
        return m_UID != null && m_UID.IsEnemy(_other);
    }

    public bool IsEnemy(GroupID _group)
    {
        return m_UID != null && m_UID.IsEnemy(_group);
    }

    public void Log(DebugPage _page, string _str)
    {
        DEBUG_text.SetText(_page, transform, _str);
        Log(_str);
    }

    public bool IsSquadBoss()
    {
        return m_SquadID >= 0 && m_Stack != null && m_Stack.Find<SquadMemberState>(true) == null;
    }

    public bool CanTalk()
    {
        return IsHuman() && m_Concious && !Hijacked && Time.time - m_LastTalkTime > 10f;
    }

    public bool LockedInInteraction()
    {
        return m_IsIgnoringInput || (m_Stack != null && m_Stack.Find<StateBasicInteraction>(true) != null && m_IgnoreInput);
    }

    public bool IsForcingAction()
    {
        return m_CurrentTaskImportance >= ActionPriority.IgnoreAllElse;
    }

    // ---- hijacking ----

    public virtual bool ValidHijackTarget()
    {
        return IsHuman() && m_HijackLevelRequired >= 0 && !m_Dead;
    }

    public bool ValidHijackTarget(AIEntity _hijacker)
    {
        return AbilityHijack.ValidHijackTarget(this, _hijacker);
    }

    public int GetHijackerLevel()
    {
        return m_Modifiers == null ? 0 : Mathf.RoundToInt(m_Modifiers.GetValue(ModifierType.HijackerLevel));
    }

    public int GetHackerLevel()
    {
        return m_Modifiers == null ? 0 : Mathf.RoundToInt(m_Modifiers.GetValue(ModifierType.HackerLevel));
    }

    public int GetHardwireLevel()
    {
        return m_Modifiers == null ? 0 : Mathf.RoundToInt(m_Modifiers.GetValue(ModifierType.HardwireLevel));
    }

    public bool IsHijackedBy(AIEntity _hijacker)
    {
        return Hijacked && m_UID.m_Hijacker == _hijacker;
    }

    /// <summary>
    /// Starts the hijack state that takes over the target once its timer runs out.
    /// </summary>
    public StateHijack HijackTarget(Transform _target, float _range, float _time, AbilityHijack.TargetHijackedDelegate _delegate, bool _clearStack, SECTR_AudioCue _timerSfx)
    {
        if (_clearStack)
            ClearCommands(false);
        StateHijack hijack = new StateHijack(transform, _target, _range, _time, _delegate, _timerSfx);
        PushState(hijack);
        return hijack;
    }

    /// <summary>
    /// The hijacker takes control: the entity joins the hijacker's side, answers to its player and
    /// drops what it was doing.
    /// </summary>
    public void Hijack(AIEntity _hijacker, bool _keepState)
    {
        if (_hijacker == null)
            return;
        if (!m_UID.m_IsHijacked)
            m_UID.m_GroupWas = m_UID.m_Group;
        m_UID.m_Hijacker = _hijacker;
        m_UID.m_IsHijacked = true;
        m_UID.SetGroup(_hijacker.m_UID.m_Group);
        m_UID.m_IsControllable = true;
        if (NetworkServer.active)
            Networkm_HijackerSnuid = _hijacker.IsLocallyControlled() && !Manager.GetNetworkManager().IsMultiplayerActive() ? LocalControllerSnuid : _hijacker.m_UID.GetSNID();
        if (!_keepState && m_Stack != null)
            m_Stack.Clear();
        ClearCommands(false);
        Manager.GetInputControl().AddPlayerEntity(m_Selectable);
        if (m_AIWorld != null)
            m_AIWorld.OnEntityHijacked(this);
        m_UID.UpdateInputActions();
        CallBackAIEvents(AIEventNotification.Hijacked);
        SetTrackerDirty();
    }

    public void Unhijack()
    {
        if (!Hijacked)
            return;
        m_UID.m_IsHijacked = false;
        m_UID.m_Hijacker = null;
        m_UID.SetGroup(m_UID.m_GroupWas);
        m_UID.m_IsControllable = false;
        if (NetworkServer.active)
            Networkm_HijackerSnuid = 0;
        ClearCommands(false);
        if (m_Selectable != null)
            Manager.GetInputControl().RemovePlayerEntity(m_Selectable);
        if (m_AIWorld != null)
            m_AIWorld.OnEntityUnhijacked(this);
        m_UID.UpdateInputActions();
        CallBackAIEvents(AIEventNotification.Unhijacked);
        SetTrackerDirty();
    }

    public void Scramble()
    {
        if (NetworkServer.active && m_Stack != null)
            m_Stack.Push(new StateScrambled(transform));
    }

    public bool IsReturningToBase()
    {
        return m_Stack != null && m_Stack.Find<StateReturnToBase>(true) != null;
    }

    public bool CanReturnToBase()
    {
        return !m_Dead && m_Concious && !IsStunned() && !LockedInInteraction() && !UsingZipLine();
    }

    public State PushStateReturnToBase(bool _clearStack, MoveType _moveType, StateReturnToBase.Why _why)
    {
        if (_clearStack)
            ClearCommands(false);
        State state = new StateReturnToBase(transform, null, _moveType, _why);
        PushState(state);
        return state;
    }

    /// <summary>
    /// Waits until the entity may return to base, then pushes the return state.
    /// </summary>
    public IEnumerator WaitToReturnToBase(MoveType _moveType, StateReturnToBase.Why _why, OnPoppedCallback _popped)
    {
        while (!CanReturnToBase())
        {
            if (m_Dead)
                yield break;
            yield return new WaitForSeconds(0.5f);
        }
        State state = PushStateReturnToBase(true, _moveType, _why);
        state.m_OnPopped = _popped;
    }

    // ---- abilities and items ----

    public Abilities GetAbilities()
    {
        return m_Abilities;
    }

    public Items GetItems()
    {
        return m_Items;
    }

    public Cloneable GetCloneable()
    {
        return m_Cloneable;
    }

    public virtual SyncListInt GetSyncedAbilities()
    {
        return m_SyncedAbilities;
    }

    /// <summary>
    /// Adds the ability on the server and lists it in the synced abilities, so clients add it too.
    /// </summary>
    public void ServerAddAbility(int _id)
    {
        if (!NetworkServer.active || m_Abilities == null || !m_Abilities.CanAddAbility(_id))
            return;
        m_Abilities.AddAbility(_id);
        if (!GetSyncedAbilities().Contains(_id))
            GetSyncedAbilities().Add(_id);
    }

    public void ServerRemoveAbility(int _id)
    {
        if (!NetworkServer.active || m_Abilities == null)
            return;
        m_Abilities.RemoveAbility(_id);
        GetSyncedAbilities().Remove(_id);
    }

    /// <summary>
    /// Brings this peer's abilities in line with the synced list: adds the ones listed, removes the
    /// ones dropped from it.
    /// </summary>
    protected void SyncActiveAbilities()
    {
        m_DirtyAbilities = false;
        if (m_Abilities == null)
            return;
        SyncListInt synced = GetSyncedAbilities();
        foreach (int id in synced)
            if (!m_RemoteClientAbilities.Contains(id) && !m_Abilities.HasAbility(id))
                m_Abilities.AddAbility(id);
        foreach (int id in m_RemoteClientAbilities)
            if (!synced.Contains(id))
                m_Abilities.RemoveAbility(id);
        m_RemoteClientAbilities.Clear();
        foreach (int id in synced)
            m_RemoteClientAbilities.Add(id);
    }

    // Null when no state of the stack restricts the abilities (an empty list allows none).
    public List<int> GetAbilitiesToAllow()
    {
        List<int> list = null;
        if (m_Stack != null)
        {
            State top = m_Stack.Peek(StateLayer.MOVEMENT);
            if (top != null)
                top.GetAbilitiesToAllowRecursive(ref list);
        }
        return list;
    }

    public virtual bool CanPickup(Pickup p)
    {
        return m_Items != null && !m_Dead && m_Concious;
    }

    public void OnPickup(Pickup p)
    {
        SetTrackerDirty();
    }

    public void GetFXIDsMask(ref BitArray mask)
    {
        if (m_Weapons != null)
            m_Weapons.GetFXIDsMask(ref mask);
        if (m_Abilities != null)
            m_Abilities.GetFXIDsMask(ref mask);
        if (m_Skills != null)
            m_Skills.GetFXIDsMask(ref mask);
    }

    /// <summary>
    /// The input actions that the interaction the entity is in forbids (a state is not a component,
    /// so UID.UpdateInputActions asks it through the entity).
    /// </summary>
    public int GetActionsNotAllowed()
    {
        StateBasicInteraction bi = m_Stack == null ? null : m_Stack.Find<StateBasicInteraction>(true);
        return bi == null ? 0 : bi.GetActionsNotAllowed();
    }

    // ---- bribes ----

    public float GetBribeAmount()
    {
        return m_BribeAmount;
    }

    /// <summary>
    /// Server side: a guard's state tells the entity when its bribe changes; the amount is the
    /// guard state's (its node's while guarding a bribable one), synced so clients can offer it.
    /// </summary>
    public void UpdateBribeAmount()
    {
        if (!NetworkServer.active)
            return;
        StateGuard guard = m_Stack == null ? null : m_Stack.Find<StateGuard>(true);
        Networkm_BribeAmount = (short)(guard == null ? 0 : Mathf.RoundToInt(guard.GetBribeAmount()));
    }

    public void Bribed()
    {
        if (NetworkServer.active)
            Networkm_BribeAmount = 0;
        CallBackAIEvents(AIEventNotification.Bribed);
    }

    // ---- synced flags ----

    public bool HasBeenScanned
    {
        get { return GetSyncedFlag(HasBeenScannedIdx); }
        set
        {
            SetSyncedFlag(HasBeenScannedIdx, value);
            if (value)
                CallBackAIEvents(AIEventNotification.Scanned);
        }
    }

    public bool ScanInProgress { get { return m_ActiveScans > 0; } }
    public bool IsJammed { get { return GetSyncedFlag(JammedIdx); } }
    public bool IsWarningActive { get { return GetSyncedFlag(WarningActiveIdx); } }

    public bool CanPurchaseInfo()
    {
        return m_Cloneable != null && !GetSyncedFlag(PuchasedInfoIdx) && !Hijacked;
    }

    /// <summary>
    /// Runs on the host: takes the info cost from the funds and, if they sufficed, marks the info as bought.
    /// </summary>
    public void PurchaseInfo()
    {
        if (CanPurchaseInfo() && Manager.GetMoneyManager().OffsetFunds(-m_Cloneable.PurchaseInfoCost))
            SetSyncedFlag(PuchasedInfoIdx, true);
    }

    public bool InfoVisible()
    {
        return GetSyncedFlag(PuchasedInfoIdx) || HasBeenScanned;
    }

    public event Action WantedLevelChanged { add { m_WantedLevelChanged += value; } remove { m_WantedLevelChanged -= value; } }
    public event Action WarningActiveChanged { add { m_WarningActiveChanged += value; } remove { m_WarningActiveChanged -= value; } }

    // ---- wanted, threat and suspicion ----

    public float WantedTotal
    {
        get { return m_WantedTotal; }
        set
        {
            m_WantedTotal = Mathf.Clamp(value, 0f, m_WantedMax);
            if (NetworkServer.active)
                Networkm_WantedTotalSynced = (byte)Mathf.CeilToInt(m_WantedTotal);
        }
    }

    public void AddWantedLevel()
    {
        WantedTotal = Mathf.Floor(m_WantedTotal) + 1f;
        m_WantedCooldownFreezeTimer = m_TimeToBeConsideredInCombat;
    }

    public bool IsWanted()
    {
        return m_WantedTotal > 0f;
    }

    public bool IsInCombat()
    {
        return Time.time - m_BattleTime < m_TimeToBeConsideredInCombat;
    }

    public bool IsTrespassing()
    {
        return m_IsTrespassingInSecureArea;
    }

    public float GetThreat()
    {
        return m_ThreatBase * (1f + m_WantedTotal * m_ThreatWantedMultiplier) * m_ThreatProgressionMultiplier;
    }

    public void OffsetBaseSuspicion(float _offset)
    {
        m_BaseSuspicious += _offset;
    }

    public void AddSuspicionSource(ISuspicionSource _source)
    {
        if (!m_ISuspicionSources.Contains(_source))
            m_ISuspicionSources.Add(_source);
    }

    public void RemoveSuspicionSource(ISuspicionSource _source)
    {
        m_ISuspicionSources.Remove(_source);
    }

    /// <summary>
    /// How suspicious this entity looks to the given side: its base suspicion, its states, its
    /// weapons and the suspicion sources around it. Allies of the side are not suspicious.
    /// </summary>
    public float GetSuspicion(GroupID _toGroup)
    {
        if (m_UID != null && m_UID.IsAlly(_toGroup))
            return 0f;
        float suspicion = m_BaseSuspicious;
        if (m_Stack != null)
            suspicion += m_Stack.GetSuspicion();
        if (m_Weapons != null)
            suspicion += m_Weapons.GetSuspicion();
        foreach (ISuspicionSource source in m_ISuspicionSources)
            suspicion += source.GetSuspicion(this);
        if (IsTrespassing())
            suspicion += ApproxViewRadius;
        return suspicion;
    }

    /// <summary>
    /// How the AI answers an event of the world that it sees or hears, and the priority of that answer. Danger is a
    /// gun out, shots, a loud noise, someone shot, killed or resisting arrest (the events before DRAW_FIRE) and a
    /// trespasser to shoot on sight. A civilian flees danger. Any other (a guard, a mech, a drone) looks into an
    /// event of nobody's making and into danger raised by its own side, and lets the side's other doings be. Anyone
    /// else it judges by the danger they raise and how suspicious they look to its side: it fights who raises danger,
    /// looks dangerous (100 and over) or stands where its side kills on sight; it arrests a suspect (50 and over) if
    /// it may arrest and they stand in a compound area of its side, else fights them; it looks into a lesser
    /// suspicion. Who is dead, and who raises no danger but is already arrested or not suspicious, it lets be; an
    /// entity that a player controls answers nothing by itself.
    /// </summary>
    public EventResponse CalcSuspiciousEventResponse(Message _msg, out float _importance, bool _checkRecent)
    {
        _importance = _msg.m_Importance;
        Transform about = _msg.m_Cause != null ? _msg.m_Cause : _msg.m_Source;
        if (m_IsControllable || m_Dead || !m_Concious || about == null || about == transform)
            return EventResponse.Ignore;
        bool danger = _msg.m_Type < EventMessageType.DRAW_FIRE || _msg.m_Type == EventMessageType.TRESSPASS_SHOOT_ON_SIGHT;
        if (this is CivilianAI)
        {
            _importance = ActionPriority.Flee;
            return danger ? EventResponse.Flee : EventResponse.Ignore;
        }
        AIEntity other = about.GetComponent<AIEntity>();
        _importance = ActionPriority.Investigating;
        if (other == null || m_UID.IsAlly(other.m_UID))
            return other == null || danger ? EventResponse.Investigate : EventResponse.Ignore;
        float suspicion = other.GetSuspicion(m_Group);
        if (other.m_Dead || (!danger && (other.m_ArrestGroup != null || suspicion <= 0.01f)))
            return EventResponse.Ignore;
        if (!danger && suspicion < ApproxViewRadius)
            return EventResponse.Investigate;
        CompoundArea area = TileMap.Get().GetCompoundArea(about.position);
        bool mayArrest = (m_AIAbilities & AIAbilities.CanArrest) != 0 && (other.m_AIAbilities & AIAbilities.CanNotBeArrested) == 0 && area != null && area.GetGroup() == m_Group;
        if (!danger && suspicion < 100f && mayArrest && !other.m_UID.IsInKillOnSightArea())
        {
            _importance = ActionPriority.Arresting;
            return EventResponse.Arrest;
        }
        _importance = ActionPriority.GunFight;
        return EventResponse.Fight;
    }

    /// <summary>
    /// Adds to the text, one per line, the reasons this entity is on alert; returns the text.
    /// </summary>
    public string GetAlertReason(ref string _text, bool _includeWanted)
    {
        if (IsBeingArrested())
            Utils.AddUniqueLine(ref _text, TextManager.GetLoc("ALERT_BEING_ARRESTED"));
        if (IsTrespassing())
            Utils.AddUniqueLine(ref _text, TextManager.GetLoc("ALERT_TRESPASSING"));
        if (IsInDanger)
            Utils.AddUniqueLine(ref _text, TextManager.GetLoc("ALERT_IN_DANGER"));
        if (_includeWanted && IsWanted())
            Utils.AddUniqueLine(ref _text, TextManager.GetLoc("ALERT_WANTED"));
        return _text;
    }

    // ---- cover ----

    /// <summary>
    /// True when the entity sits at its cover node and the node shields it from the given position.
    /// </summary>
    public bool IsInCover()
    {
        return m_CoverNode != null && m_CoverNode.m_InUse == this && (m_CoverNode.transform.position - transform.position).sqrMagnitude < 1f;
    }

    public bool IsInCover(Vector3 _fromPos)
    {
        return IsInCover() && m_CoverNode.ProvidesCoverFromEnemyAt(_fromPos);
    }

    public void ChangeCoverNode(CoverNode _node, bool _network = true)
    {
        if (m_CoverNode == _node)
            return;
        if (m_CoverNode != null)
        {
            m_RecentCover.AddFirst(new Pair<float, CoverNode>(Time.time, m_CoverNode));
            m_CoverNode.SetUser(null);
        }
        if (_node != null)
            _node.SetUser(this);
        if (_network && NetworkServer.active)
            CallRpcChangeCoverNode(_node == null ? 0 : _node.m_CoverID);
    }

    bool InRecentCover(CoverNode _cover, float _time)
    {
        for (LinkedListNode<Pair<float, CoverNode>> n = m_RecentCover.First; n != null; n = n.Next)
            if (n.Value.B == _cover && Time.time - n.Value.A < _time)
                return true;
        return false;
    }

    List<CoverNodeConnection> GetCoverCandidates(CoverNode _currentCover, float _penalty, float _maxDist)
    {
        List<CoverNodeConnection> candidates = new List<CoverNodeConnection>();
        foreach (CoverNode node in CoverManager.Get().m_CoverNodes)
        {
            if (node == null || node == _currentCover || (node.m_InUse != null && node.m_InUse != this))
                continue;
            float dist = Vector3.Distance(node.transform.position, transform.position);
            if (dist <= _maxDist)
                candidates.Add(new CoverNodeConnection(node, dist + _penalty));
        }
        return candidates;
    }

    /// <summary>
    /// The entities of the world within range (only enemies unless asked otherwise), passing the
    /// optional check.
    /// </summary>
    public List<UID> GetMyEnemiesNearby(float _range, bool _ignoreIgnore, AIWorld.CheckValid _check = null, bool _onlyEnemies = true)
    {
        if (m_AIWorld == null || m_UID == null)
            return new List<UID>();
        int mask = _onlyEnemies ? FactionManager.Get().GetEnemiesMask(m_UID.m_Group) : Message.AllGroups;
        List<UID> list = m_AIWorld.FindMask(mask, transform.position, _range, _check, _ignoreIgnore);
        list.Remove(m_UID);
        return list;
    }

    bool HasLOSNoFov(Vector3 _from, UID _target, bool _overHead)
    {
        Vector3 to = GetTargetPos(_target.transform) + (_overHead ? Vector3.up : Vector3.zero);
        RaycastHit hit;
        return !Physics.Raycast(_from, to - _from, out hit, (to - _from).magnitude) || hit.transform == _target.transform;
    }

    void DrawLOSGameLine(UID _target, float _dist, Ray _ray)
    {
        if (m_DebugMe)
            Log("LOS to " + _target.name + " at " + _dist + " from " + _ray.origin);
    }

    // ---- the stack and commands ----

    public float SetTaskImportance(float _importance)
    {
        float was = m_CurrentTaskImportance;
        m_CurrentTaskImportance = _importance;
        return was;
    }

    public void PushState(State _state)
    {
        m_Stack.Push(_state);
    }

    public void OnPopCallBack(State _state)
    {
        if (m_Stack.IsEmpty() && m_CommandQueue.Count > 0 && NetworkServer.active)
            StartCoroutine(CoroutinePoppedLast());
    }

    public State CreateSearch(Vector3 _pos, float _howLong)
    {
        return new StateInvestigateSuspect(transform, _pos, false, false);
    }

    public void StartSearch(bool _clearStack, Vector3 _pos)
    {
        if (_clearStack)
            m_Stack.Clear();
        PushState(CreateSearch(_pos, 13f));
    }

    public void SetPatroling()
    {
        if (m_Stack.IsEmpty())
            AddBaseState();
    }

    public void Flee(Vector3 _pos, float _forTime, float _importance, float _minDistToFlee)
    {
        SetTaskImportance(_importance);
        PushState(new StateFlee(transform, _pos, _forTime, _minDistToFlee));
    }

    /// <summary>
    /// A new arrest gathers its suspects in an arrest group of the compound area where the suspect stands.
    /// </summary>
    public void GoArrest(Transform _perp)
    {
        AIEntity perp = _perp.GetComponent<AIEntity>();
        if (perp == null)
            return;
        ArrestGroup group = m_ArrestGroup;
        CompoundArea area = TileMap.Get().GetCompoundArea(_perp.position);
        if (group == null && area != null)
        {
            group = area.GetArrestGroup(_perp.position, TileMap.Get().IsTileSecure(_perp.position));
            group.AddNewPerp(perp);
        }
        PushState(new StateArrestSecure(transform, group, perp));
    }

    /// <summary>
    /// Stops what the entity is doing: its movement, and the states that stop on ACTION_STOP
    /// (going somewhere, shooting, a melee charge); with _clearCommands its orders too.
    /// </summary>
    public void StopAction(bool _clearCommands)
    {
        if (m_Locomotion != null)
            m_Locomotion.Stop(true, null, true);
        Message stop = Message.CreateMessageCause(EventMessageType.ACTION_STOP, transform, transform);
        HandleMessage(stop);
        stop.free();
        if (_clearCommands)
            ClearCommands(false);
    }

    /// <summary>
    /// Starts an interaction, as a child of the given state when there is one, else on the stack.
    /// </summary>
    public void PushStateBasicInteract(BasicInteractable _target, bool _clearStack, bool _teleportToStart, MoveType _moveType, StateBasicInteraction.StartInteractCallback _callback = null, State _fromState = null, bool _allocateBI = true)
    {
        if (_target == null)
            return;
        if (_clearStack)
            ClearCommands(false);
        State state = new StateBasicInteraction(transform, _target, _teleportToStart, _moveType, _callback, true, _allocateBI);
        if (_fromState != null)
            _fromState.AddChild(state);
        else
            m_Stack.Push(state);
    }

    public void PushStateBasicQueue(BasicQueue _target, bool _clearStack, bool _teleportToStart, MoveType _moveType)
    {
        if (_target == null)
            return;
        if (_clearStack)
            ClearCommands(false);
        PushState(new StateQueueInteraction(transform, _target, _teleportToStart, _moveType));
    }

    public void PushStateZipWire(zipwire _zip, bool _getWeaponOut, bool _forceFall, bool _clearStack)
    {
        if (_clearStack)
            m_Stack.Clear();
        PushState(new StateZipwire(transform, _zip, _getWeaponOut, _forceFall));
    }

    public void ChangeCarUse(bool _inCar, CarAI _car)
    {
        m_InCar = _inCar ? _car : null;
        EnableVisuals(!_inCar);
        if (m_CharacterController != null)
            m_CharacterController.enabled = !_inCar;
    }

    void EnableVisuals(bool _enable)
    {
        if (!_enable)
        {
            m_DisabledRenderer = new List<MeshRenderer>();
            m_DisabledSkinnedRenderer = new List<SkinnedMeshRenderer>();
            foreach (MeshRenderer r in GetComponentsInChildren<MeshRenderer>())
            {
                if (r.enabled)
                {
                    r.enabled = false;
                    m_DisabledRenderer.Add(r);
                }
            }
            foreach (SkinnedMeshRenderer r in GetComponentsInChildren<SkinnedMeshRenderer>())
            {
                if (r.enabled)
                {
                    r.enabled = false;
                    m_DisabledSkinnedRenderer.Add(r);
                }
            }
            return;
        }
        if (m_DisabledRenderer != null)
        {
            foreach (MeshRenderer r in m_DisabledRenderer)
            {
                if (r != null)
                    r.enabled = true;
            }
        }
        if (m_DisabledSkinnedRenderer != null)
        {
            foreach (SkinnedMeshRenderer r in m_DisabledSkinnedRenderer)
            {
                if (r != null)
                    r.enabled = true;
            }
        }
        m_DisabledRenderer = null;
        m_DisabledSkinnedRenderer = null;
    }

    public void QueueCommand(CommandData _cd)
    {
        m_CommandQueue.Enqueue(_cd);
        if (NetworkServer.active)
            m_QueuedCommandDisplay.Add(_cd.m_Pos);
        if (m_Stack.IsEmpty())
            ProcessCommand(m_CommandQueue.Dequeue(), true);
    }

    public void ClearQueue()
    {
        m_CommandQueue.Clear();
        if (NetworkServer.active)
            m_QueuedCommandDisplay.Clear();
    }

    public bool HasQueuedCommands()
    {
        return m_CommandQueue.Count > 0;
    }

    public bool IsNextCommandMovement()
    {
        if (m_CommandQueue.Count == 0)
            return false;
        CommandID id = m_CommandQueue.Peek().m_Command;
        return id == CommandID.GOTO || id == CommandID.SPRINT || id == CommandID.ATTACK_MOVE;
    }

    /// <summary>
    /// Carries out a player's command: moving, shooting, following, picking up, reviving.
    /// </summary>
    public void ProcessCommand(CommandData _cd, bool _fromQueue)
    {
        if (_fromQueue && NetworkServer.active && m_QueuedCommandDisplay.Count > 0)
            m_QueuedCommandDisplay.RemoveAt(0);
        // With TARGET_IS_INDEX the target is an index (a cover id), not a UID.
        bool byIndex = (_cd.m_Flags & CommandFlags.TARGET_IS_INDEX) != 0;
        UID target = _cd.m_TargetUID == 0 || byIndex || m_AIWorld == null ? null : m_AIWorld.GetUID(_cd.m_TargetUID);
        bool sprint = _cd.m_Command == CommandID.SPRINT || _cd.m_Command == CommandID.USE_COVER_SPRINT || (_cd.m_Flags & (CommandFlags.SPRINT | CommandFlags.PROTECT)) != 0;
        if (_cd.m_Command == CommandID.EXIT_CAR)
        {
            // The car state on the stack gets the entity out (it parks the car first if needed).
            m_Stack.HandleMessage(Message.CreateMessageCause(EventMessageType.ACTION_EXIT_VEHICLE, transform, transform), true);
            return;
        }
        bool inCover = IsInCover();
        if (!_fromQueue)
            m_Stack.Clear();
        switch (_cd.m_Command)
        {
            case CommandID.USE_COVER:
            case CommandID.USE_COVER_SPRINT:
                CoverNode cover = CoverManager.Get().GetCoverNode((int)_cd.m_TargetUID);
                if (cover != null)
                {
                    ChangeCoverNode(cover);
                    PushState(new StateRunToCover(this, inCover, sprint ? MoveType.SPRINT : MoveType.RUN));
                }
                break;
            case CommandID.USE_CAR:
                if (target != null)
                    PushState(new StateUseCar(transform, target.transform, _cd.m_Index));
                break;
            case CommandID.GOTO:
            case CommandID.SPRINT:
                PushState(new GoToPoint(transform, m_Locomotion, _cd.m_Pos, m_StoppingDistanceRun, sprint ? MoveType.SPRINT : MoveType.RUN, false));
                break;
            case CommandID.SHOOT:
                if (target != null)
                    ShootAtTransform(target.transform, false, false);
                break;
            case CommandID.HEADSHOT:
                if (target != null)
                    PushState(new StateGotoAndHeadShot(transform, target));
                break;
            case CommandID.FOLLOW:
                if (target != null)
                    PushState(new FollowState(transform, target.transform, Vector3.zero, false, false));
                break;
            case CommandID.PICKUPITEM:
                if (target != null)
                    PushState(new StatePickupItem(transform, target.transform));
                break;
            case CommandID.REVIVE:
                if (target != null)
                    PushState(new StateReviveTarget(transform, target.GetComponent<Health>(), sprint));
                break;
            case CommandID.ATTACK_MOVE:
                PushState(new StateAttackMove(transform, m_Locomotion, _cd.m_Pos, m_StoppingDistanceRun, sprint ? MoveType.SPRINT : MoveType.RUN));
                break;
            case CommandID.STOP:
                ClearCommands(false);
                break;
        }
        m_PreviousCommandPos = _cd.m_Pos;
        if (!_fromQueue)
            m_PreviousCommandPosUnQueued = _cd.m_Pos;
    }

    public void ClearCommands(bool _exceptGoto)
    {
        ClearQueue();
        if (m_Stack != null)
        {
            if (_exceptGoto && m_Stack.Find<GoToPoint>(true) != null)
                return;
            m_Stack.Clear();
        }
        if (NetworkServer.active && m_HasStarted)
        {
            if (_exceptGoto)
                CallRpcClearCommandsExceptGoto();
            else
                CallRpcClearCommands();
        }
    }

    /// <summary>
    /// Shows the markers of the queued commands while asked to.
    /// </summary>
    public void DrawCommands(bool _show)
    {
        foreach (Transform icon in m_QueuedCommandDisplayIcons)
            if (icon != null)
                icon.gameObject.SetActive(_show);
    }

    public int CountArrester()
    {
        return m_Arrester != null ? 1 : 0;
    }

    // ---- despawning ----

    public void RequestDespawn(float _delay = -1f)
    {
        if (_delay < 0f)
            _delay = m_DespawnDelay;
        if (NetworkServer.active)
            CallRpcRequestDespawn();
        StartCoroutine(internalDespawnAfterDelay(_delay));
    }

    protected IEnumerator internalDespawnAfterDelay(float _delay)
    {
        yield return new WaitForSeconds(_delay);
        DeSpawn(true, true);
    }

    /// <summary>
    /// Takes the entity out of the world: marks it despawned, leaves cover, tells the listeners and
    /// destroys it (on the server through the network) or else deactivates it; its UID leaves the
    /// world's lists as it goes.
    /// </summary>
    public void DeSpawn(bool _destroy, bool _notify)
    {
        if ((m_Flags & EntityFlags.Despawned) != 0)
            return;
        m_Flags |= EntityFlags.Despawned;
        ChangeCoverNode(null, false);
        ClearQueue();
        if (_notify)
            CallBackAIEvents(AIEventNotification.Despawn);
        if (!_destroy)
        {
            gameObject.SetActive(false);
            return;
        }
        if (NetworkServer.active)
            NetworkServer.Destroy(gameObject);
        else
            Destroy(gameObject);
    }

    public virtual void Erase()
    {
        DeSpawn(true, false);
    }

    public bool ShouldDespawnInsteadOfTeleport()
    {
        return !m_IsControllable && !Hijacked;
    }
}
