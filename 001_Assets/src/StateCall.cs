/*
 * Runs a timed AI call, either for reinforcements or an ID scan, plus a static check that decides
 * when a reinforcement call may begin. MakeAIDecision runs on the server or offline. It reads
 * faction last-seen info and group-wide squad event ages, compares nearby enemy and ally threat,
 * and pushes a new StateCall. While the state is on the stack, it registers a squad action and, in
 * OnPush, schedules the next attempt event. Update then fills a UI timer. When the timer
 * completes, it schedules the called-reinforcements event, requests squads to the nearest
 * last-seen enemy position, and raises the wanted level of enemies there. Knockback, stun, death
 * or replacement by those states stops the call, and DoPop undoes the squad action and the timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;


public class StateCall : State
{


    /// <summary>
    /// These constants hide base members through `new`, and they shift the delay given to
    /// AddSquadEventFuture by the player's stealth or combat leaning.
    /// </summary>
    private new const float m_StealthOffset = 20.0f;    // used for calling reinforcements
    private new const float m_CombatOffset = 20.0f;    // used for calling reinforcements
    /// <summary>
    /// Search radius for FindGroup, used around a position when both enemies and allies are
    /// gathered.
    /// </summary>
    private const float m_CheckRadius = 35.0f;
    float m_Timer;
    CallType m_CallType;
    /// <summary>
    /// Base call length, scaled by the district multiplier: with a multiplier of 0.5 the call
    /// completes once 3.5 of accumulated deltaTime has passed.
    /// </summary>
    float m_CallTime = 7.0f;
    float m_DistrictBonusReinforcementTimerMultiplier = 1.0f;

    public StateCall(AIEntity _owner, CallType _ct)
        : base(_owner.transform, false, 0.0f)
    {
        // Only the server sends the RPC, so clients build a matching state under the same network
        // id.
        if (NetworkServer.active)
        {
            m_AIEntity.CallRpcIDStateCall(m_NID, _ct);
            m_Networked = true;
        }

        m_Timer = 0.0f;
        m_CallType = _ct;
        switch(m_CallType)
        {
            case CallType.REINFORCE:
            {
                // While this action is registered, GetActionCount is non-zero for the group, so
                // MakeAIDecision starts no other reinforcement call until DoPop removes the
                // action.
                SquadManager.Get().AddSquadAction(m_AIEntity.m_UID, (int)_owner.m_Group, SquadActions.CALLING_REINFORCEMENTS);

                if (!m_AIEntity.IsMech() && m_AIEntity.m_Group == GroupID.Corporate)
                    AudioManager.Get().PlayCorpSpeech(m_Owner, CorpAudio.StartCallingReinforcements);
            }
            break;
            case CallType.ID_SCAN:
            {
                SquadManager.Get().AddSquadAction(m_AIEntity.m_UID, (int)_owner.m_Group, SquadActions.ID_SCAN);
            }break;
        }

        // The multiplier is read once, for the district at the owner's starting position, so later
        // movement does not change the call length.
        m_DistrictBonusReinforcementTimerMultiplier = ProgressionManager.Get().GetDistrictBonusReinforcementTimerMultiplier(TileMap.Get().GetDistrict(_owner.transform.position));
    }

    static float m_RandomOffsetReinforcementAttempt = 10.0f;
    static float m_RandomOffsetReinforcementsCalled = 30.0f;
    static float m_MinDistanceToEnemy = 27.0f;
    /// <summary>
    /// These values fall as progression rises: at progression 0 the result is 40, and at 1 it is
    /// 27, because Mathf.Lerp clamps t to 0..1.
    /// </summary>
    static float BaseOffsetReinforcementAttempt
    {
        get { return Mathf.Lerp(40.0f, 27.0f, ProgressionManager.progression); }
    }
    static float BaseOffsetReinforcementsCalled
    {
        get { return Mathf.Lerp(90.0f, 55.0f, ProgressionManager.progression); }
    }
    static float MinTimeSinceBattleStarted
    {
        get { return Mathf.Lerp(20.0f, 7.0f, ProgressionManager.progression); }
    }

    public static void MakeAIDecision(AIEntity _owner, CallType _ct)
    {
        // Pure clients never decide; only the server or an offline game gets past this check.
        if (!NetworkServer.active && NetworkClient.active)
            return;

        if (_ct == CallType.REINFORCE)
        {
            // The ability and hijack checks apply only when the requested type is REINFORCE.
            if ((_owner.m_AIAbilities & AIAbilities.CallReinforcements) == 0 || _owner.m_UID.m_IsHijacked)
                return;
        }

        LastSeenInfo info = FactionManager.GetFaction(_owner.m_Group).GetLastSeenYoungestSeenInfo(
            _owner.transform.position, 50.0f, 30.0f);

        // With no recent last-seen info near the owner there is nothing to call about.
        if (info == null)
        {
            return;
        }

        float lastCallAttempt = SquadManager.Get().GetEventAge((int)_owner.m_Group, SquadEvents.ATTEMPT_TO_CALL_REINFORCEMENTS);
        // Three gates must all pass: no group member is calling right now, the last successful
        // call is older than BaseOffsetReinforcementsCalled, and the last attempt is older than
        // BaseOffsetReinforcementAttempt.
        if (SquadManager.Get().GetActionCount((int)_owner.m_Group, SquadActions.CALLING_REINFORCEMENTS) == 0 &&
            SquadManager.Get().GetEventAge((int)_owner.m_Group, SquadEvents.CALLED_REINFORCEMENTS) > BaseOffsetReinforcementsCalled &&
            lastCallAttempt > BaseOffsetReinforcementAttempt)
        {
            float allyThreat = GetAllyThreat(_owner.m_Group, _owner.transform.position);
            float enemyThreat = GetEnemyThreat(_owner.m_Group, _owner.transform.position);

            float pStealthVsCombat = ProgressionManager.Get().GetPlayerStealthVsCombat(); // -1.0f to 1.0f

            // Only a combat leaning raises enemy threat. For example, with a leaning of 0.5,
            // progression 0.5 and a threat of 10, the result is 10 + 0.5·10·1.5 = 17.5.
            enemyThreat += Mathf.Clamp01(pStealthVsCombat) * enemyThreat * (1.0f + ProgressionManager.progression);

            float threatDiff = enemyThreat - allyThreat;

            if (threatDiff > 0.0f)
            {
                // For example, enemy 15 and ally 10 give ratio 0.5 and offset +15. Enemy 30 and
                // ally 10 give ratio 2 and offset −30, so the last attempt must then be more than
                // the base plus 30 old; otherwise a non-mech plays PinnedDown.
                float ratio = enemyThreat / allyThreat - 1.0f;
                float offset = (1.0f - ratio) * 30.0f;
                if (lastCallAttempt + offset > BaseOffsetReinforcementAttempt)           // the larger the diff the less time we need to wait
                {
                    _owner.m_Stack.Push(new StateCall(_owner, CallType.REINFORCE), null);
                }
                else if (!_owner.IsMech())
                {
                    AudioManager.Get().PlayCorpSpeech(_owner.transform, CorpAudio.PinnedDown);
                }
            }
            
        }
    }
    
    static private List<UID> GetEnemies(GroupID g, Vector3 pos)
    {
        // The enemy mask gets bit 128 added when the group is hostile to Resistance, and the
        // results are filtered through CheckValidEnemyDelegate.
        int em = FactionManager.Get().GetEnemiesMask(g);
        if (FactionManager.Get().IsEnemy(g, GroupID.Resistance))
            em |= 128;
        return AIWorld.Get().FindGroup(em, pos, m_CheckRadius, CheckValidEnemyDelegate);
    }

    static private float GetEnemyThreat(GroupID g, Vector3 pos)
    {
        List<UID> ues = GetEnemies(g, pos);
        
        if (ues.Count > 0)
        {
            // OrderBy is lazy, and only First is taken, so just the closest enemy's distance
            // matters here.
            var distanceEnemies = ues.OrderBy(e => (e.transform.position - pos).sqrMagnitude);

            // we will only call reinforcements if we can actually see the enemies.  So make sure the closest enemy is within view range
            if ((distanceEnemies.First().transform.position - pos).sqrMagnitude > m_MinDistanceToEnemy * m_MinDistanceToEnemy)
                return 0f;
            
            return GetThreat(ues);
        }
        
        return 0.0f;
    }

    static private float GetAllyThreat(GroupID g, Vector3 pos)
    {
        int am = FactionManager.Get().GetAlliesMask(g); 
        
        // Allies are not filtered by a delegate, so every ally in the radius counts.
        List<UID> allies = AIWorld.Get().FindGroup(am, pos, m_CheckRadius);
        if (allies.Count > 0)
        {
            return GetThreat(allies);
        }

        return 0.0f;
    }

    /// <summary>
    /// Sums GetThreat over the entries that have an AIEntity; other entries add nothing, and an
    /// empty list yields 0.
    /// </summary>
    static private float GetThreat(List<UID> entities)
    {
        float _threat = 0.0f;

        for (int i = 0; i < entities.Count; i++)
        {
            AIEntity entity = entities[i].GetComponent<AIEntity>();
            if (entity != null)
            {
                _threat += entity.GetThreat();
            }
        }

        return _threat;
    }

    /// <summary>
    /// Entities of an Unknown group always count. Others count only if the wanted last-seen time
    /// falls within the last 7 seconds.
    /// </summary>
    public static bool CheckValidEnemyDelegate(UID _uid)
    {
        if (_uid.m_Group == GroupID.Unknown)
            return true;

        return FactionManager.Get().GetLastSeenTimeFromWanted(_uid.GetID()) > Time.time - 7.0f;
    }

    public override bool HandleMessage(Message _msg)
    {
        VelleZo.Log(m_Owner.name + "Handle message " + _msg.m_Type);
        // Being knocked back, stunned or killed stops the call. The method returns false in every
        // case.
        switch (_msg.m_Type)
        {
            case EventMessageType.KNOCKEDBACK:
            case EventMessageType.STUNNED:
            case EventMessageType.KILLED:
            {
                StopCall();
            }break;
        }

        return false;
    }


    void RevertUI()
    {
        m_Owner.GetComponent<UIEntityInterface>().ClearTimer();
    }

    public override void OnReplaced(State _state)
    {
        // This covers the same interruptions as HandleMessage, for when they arrive as replacing
        // states instead of messages.
        if (_state is StateKnockBack ||
            _state is StateDowned ||
            _state is StateStunned ||
            _state is Die)
        {
            StopCall();
        }
    }

    void StopCall() 
    {
        RevertUI();
        ForceStop(false);
    }

    public override void OnPush()
    {
        // For example, a random value of 0.5 gives 5. A stealth leaning of −1 adds 20, giving 25,
        // and a combat leaning of +1 subtracts 20, giving −15.
        float nextAttempt = UnityEngine.Random.value * m_RandomOffsetReinforcementAttempt;

        float pStealthVsCombat = ProgressionManager.Get().GetPlayerStealthVsCombat();
        nextAttempt += m_StealthOffset * Mathf.Clamp01(pStealthVsCombat * -1.0f);
        nextAttempt -= m_CombatOffset * Mathf.Clamp01(pStealthVsCombat);

        // MakeAIDecision reads this event's age as lastCallAttempt for the whole group.
        SquadManager.Get().AddSquadEventFuture(m_AIEntity.m_UID, (int)m_AIEntity.m_Group, SquadEvents.ATTEMPT_TO_CALL_REINFORCEMENTS, nextAttempt);
    }

	protected override void DoPop()
	{
        // DoPop removes the action that matches the call type, which lets the group start another
        // call.
        switch(m_CallType)
        {
            case CallType.REINFORCE:
            {
                SquadManager.Get().RemoveSquadAction(m_AIEntity.m_UID, (int)m_AIEntity.m_Group, SquadActions.CALLING_REINFORCEMENTS);
            }break;
            case CallType.ID_SCAN:
            {
                SquadManager.Get().RemoveSquadAction(m_AIEntity.m_UID, (int)m_AIEntity.m_Group, SquadActions.ID_SCAN);
            }break;
        }

        RevertUI();
    }

    public override bool OnResume(State _state)
    {
        return true;
    }

    public static void AddCalledReinforcementsEvent(UID uid, int groupID)
    {
        // This is the same scheme as OnPush, but with a random range of 30. It feeds the
        // CALLED_REINFORCEMENTS age that MakeAIDecision checks.
        float nextReinforcementsCall = UnityEngine.Random.value * m_RandomOffsetReinforcementsCalled;

        float pStealthVsCombat = ProgressionManager.Get().GetPlayerStealthVsCombat();
        nextReinforcementsCall += m_StealthOffset * Mathf.Clamp01(pStealthVsCombat * -1.0f);
        nextReinforcementsCall -= m_CombatOffset * Mathf.Clamp01(pStealthVsCombat);

        SquadManager.Get().AddSquadEventFuture(uid, groupID,
            SquadEvents.CALLED_REINFORCEMENTS, nextReinforcementsCall);
    }

    Vector3 GetClosestEnemyPos()
    {
        Vector3 cp = FactionManager.GetFaction(m_AIEntity.m_Group).GetLastSeenNearestEnemyPosition(m_Owner.position, 30.0f);

        // Vector3.zero is treated as "no position found", so the call falls back to the owner's
        // own position.
        if (cp == Vector3.zero)
            cp = m_Owner.position;

        return cp;
    }

    public override bool Update()
    {
        m_Timer += Time.deltaTime;
        // Clamp01 makes ct reach exactly 1.0, so the equality test below does fire. With a
        // multiplier of 1, ct is 0.5 at 3.5 seconds.
        float ct = Mathf.Clamp01(m_Timer / (m_CallTime * m_DistrictBonusReinforcementTimerMultiplier));
        m_Owner.GetComponent<UIEntityInterface>().SetTimer(ct, TimerIcons.CallingReinforcements);
        if (ct == 1.0f)
        {
            m_Owner.GetComponent<UIEntityInterface>().ClearTimer();
            switch (m_CallType)
            {
                case CallType.REINFORCE:
                    {
                        AddCalledReinforcementsEvent(m_AIEntity.m_UID, (int)m_AIEntity.m_Group);
                        Vector3 cp = GetClosestEnemyPos();
                        // The threat and the enemies are measured around the target position, not
                        // around the owner.
                        float threat = GetEnemyThreat(m_AIEntity.m_Group, cp);

                        if (!m_AIEntity.IsMech())
                            AudioManager.Get().PlayCorpSpeech(m_Owner, CorpAudio.SuccessCallingReinforcements);

                        // Only the server or an offline game dispatches squads. The speech and
                        // wanted-level steps run wherever Update runs.
                        if (NetworkServer.active || !NetworkClient.active)
                        {
                            SquadManager.Get().RequestSquadsToLocation(cp, 0.9f, 100.0f, threat, m_AIEntity.m_Group);
                        }
                        
                        List<UID> ues = GetEnemies(m_AIEntity.m_Group, cp);
                        foreach (var u in ues)
                        {
                            AIEntity e = u.GetComponent<AIEntity>();
                            if (e != null)
                                e.AddWantedLevel();
                        }
                    } break;
                case CallType.ID_SCAN:
                    {
                    } break;
            }
            // Update returns false once the call completes; it returns true while the timer is
            // still running.
            return false;
        }

        return true;
    }
}
