/*
 * Stands in for a whole enemy squad: while fake it walks a patrol graph at 1.35 units per second,
 * and near the focus it spawns a set of entities chosen from spawn cards. Update either follows
 * the first spawned member and calls TurnBackToFake once every member is beyond fog distance plus
 * 30, or, with no members, turns real when CheckFog reports false or the force-spawn flag is set,
 * and otherwise advances along its patrol segment. Killed and Despawn callbacks remove members
 * through ProcessKilled, and when the last one is gone the squad unregisters from SquadManager and
 * FakeCivManager. TurnBackToFake stores the boss's guard node, which TurnToRealCiv hands to the
 * next first member through a delayed coroutine. ProcessStats adds 1 on spawning and subtracts 1
 * on reverting or emptying.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FakeEnemySquad : FakeCiv
{
    public static int ms_EnemyCount;
    private List<uint> m_PatrolIDs;
    private int m_SquadID;
    /// <summary>
    /// Live members, filled by SpawnFromCardList through a ref argument. ProcessKilled removes by
    /// swapping with the last entry, so order is not kept and the member at index 0 can change.
    /// </summary>
    private List<AIEntity> m_Spawned = new List<AIEntity>();
    GroupID m_SpawnGroup;
    float m_SpawnProgression;
    int m_SpawnCount;
    Compound m_CompoundOwner = null;
    /// <summary>
    /// While set, Update spawns without a fog check and will not revert the squad; it is cleared
    /// the first time any member is within range.
    /// </summary>
    bool m_ForceSpawnOnceAtStart;

    /// <summary>
    /// Guard node and remaining timer taken from the boss on reverting; while m_Guarding is set the
    /// placeholder does not move along its patrol.
    /// </summary>
    GuardNode m_Guarding = null;
    float m_GuardTimer;

    /// <summary>
    /// A non-null _Spawned list is adopted as the member list and marks the squad real from the
    /// start. The patrol segment is built from the GraphNode on _sd to the next patrol node, as in
    /// the single-enemy placeholder.
    /// </summary>
    public FakeEnemySquad(List<uint> patrolAreaIDs, int newSquadID, Vector3 _pos, Transform _sd, List<AIEntity>_Spawned, GroupID group, float progression, int count, Compound _compoundOwner, bool _ForceSpawnOnceAtStart)
    {
        if (DebugOptions.ms_DebugEnabled)
        {
            m_Icon = (GameObject.Instantiate(FakeCivManager.Get().m_IconPrefabEnemy.gameObject, m_Pos, Quaternion.identity) as GameObject).transform;
        }

        m_SquadID = newSquadID;
        Squad squad = SquadManager.Get().GetSquad(m_SquadID);
        if (squad != null)
        {
            squad.m_FakeSquad = this;
        }

        if (_Spawned != null)
        {
            m_Spawned = _Spawned;
            m_Real = true;
        }

        m_ForceSpawnOnceAtStart = _ForceSpawnOnceAtStart;

        m_SpawnGroup = group;
        m_SpawnProgression = progression;
        m_SpawnCount = count;
        m_CompoundOwner = _compoundOwner;

        m_PatrolIDs = patrolAreaIDs;
        m_Pos = _pos;
        m_SquadID = newSquadID;
        m_ID = ms_EnemyCount++;

        List<GraphNode> visited = null;
        m_Prev = _sd.GetComponent<GraphNode>();
        if (m_Prev == null)
        {
            Debug.LogError(" failed to find graphnode at spawnpoint "+Utils.fullname(_sd));
        }
        m_Next = m_Prev.NextNode(m_Prev, GraphTypes.PatrolPoints, false,  m_PatrolIDs, ref visited, null);
        m_Along = 0;
        m_PrevPos = m_Prev.transform.position;
        m_NextPos = m_Next.GetRandomPos();
        m_Delta = m_NextPos - m_PrevPos;
        m_LenRecip = 1.0f / m_Delta.magnitude;
    }

    /// <summary>
    /// Besides dropping the members' callbacks and clearing the list, sets the squad ID to -1 and
    /// releases the compound owner.
    /// </summary>
    public override void Reset()
    {
        for (int i = 0; i < m_Spawned.Count; i++)
        {
            if (m_Spawned[i] != null)
            {
                m_Spawned[i].UnRegisterEventCallback( AIEventNotification.Killed, AIEntityEventCallbackDelegate );
                m_Spawned[i].UnRegisterEventCallback( AIEventNotification.Despawn, AIEntityEventCallbackDelegate );
            }
        }
        m_Spawned.Clear();
        base.Reset();

        m_CompoundOwner = null;
        m_SquadID = -1;
    }

    public override AIEntity Spawn()
    {
        return null;
    }

    /// <summary>
    /// False as soon as any non-null member is within fog distance plus offset; an empty list, or
    /// one holding only nulls, gives true.
    /// </summary>
    public bool CheckFogAll(float _timeDelta, float offset)
    {
        for (int i = 0; i < m_Spawned.Count; i++)
        {
            AIEntity _entity = m_Spawned[i];
            if (_entity != null)
            {
                float _dist = AIWorld.Get().DistToFocus2D(_entity.transform.position);
                if (_dist < ms_Manager.m_FogDistance + offset)
                { return false; }
            }
        }
        return true;
    }

    /// <summary>
    /// Same rule as the single-enemy check: only the band between fog distance and fog distance
    /// plus offset, or loading, gives false. The next-check delay here is capped at 10 s, so at 300
    /// units the delay is (300 - 65) / 20 = 11.75, cut to 10.
    /// </summary>
    public override bool CheckFog( float _timeDelta, float offset = 5 )
    {
        if( m_TimeForFogCheck > 0 )
        {
            m_TimeForFogCheck -= _timeDelta;
            if (m_TimeForFogCheck > 0 )
            {
                return m_InFog;
            }
        }

        float _dist = AIWorld.Get().DistToFocus2D( m_Pos );
        if (_dist < ms_Manager.m_FogDistance + offset )
        {
            if (_dist > ms_Manager.m_FogDistance || Manager.ptr.IsLoading())
            {
                if (DebugOptions.ms_DebugEnabled)
                {
                    VelleZo.ScreenLog("FogOfWar", "  DistToFocus2D " + m_Pos + " dist " + _dist + "loading " + Manager.ptr.IsLoading() + " fog dist " + ms_Manager.m_FogDistance);
                }
                m_InFog = false; return m_InFog;
            }
        }
        if (DebugOptions.ms_DebugEnabled)
        {
            VelleZo.ScreenLog("FogOfWar", "  DistToFocus2D " + m_Pos + " dist " + _dist + "loading " + Manager.ptr.IsLoading() + " fog dist " + ms_Manager.m_FogDistance);
        }
        m_TimeForFogCheck = (_dist - 65f) / 20f;
        if (m_TimeForFogCheck > 10.0f )
        { m_TimeForFogCheck = 10.0f; }
        m_InFog = true; 
        return m_InFog;
    }

    public override bool Update(bool _canTurnReal)
    {
        
        if (DebugOptions.ms_DebugEnabled)
        {
            string _str = string.Empty;
            foreach (AIEntity aie in m_Spawned)
            {
                _str += " " + aie.name;
            }
            VelleZo.ScreenLog("SquadManager", "FakeSquad: count " + m_Spawned.Count + " squadID: " + m_SquadID + _str);
        }

        float _timeDelta = Time.timeSinceLevelLoad - m_LastUpdateTime;

        if( m_Spawned.Count > 0 )
        {
            // Removes at most one dead member per call and returns, so several dead members are
            // cleared over several updates.
            if (m_Spawned[0] == null || m_Spawned[0].transform == null)
            {
                Debug.LogError(" emergency fallback delete null member from squad");
                m_Spawned.RemoveAt(0);
                return (m_Real == false);
            }

            if (DebugOptions.ms_DebugEnabled)
            {
                foreach (AIEntity _entity in m_Spawned)
                {
                    _entity.CheckRegisterEventCallback(AIEventNotification.Killed, AIEntityEventCallbackDelegate);
                }
            }
            m_Pos = m_Spawned[ 0 ].transform.position;
            if (DebugOptions.ms_DebugEnabled)
            {
                VelleZo.DrawLine(m_Pos, m_Pos + (Vector3.up * 20), Color.red, DebugLineType.Fake);
            }
            // Offset 30 keeps the squad real until every member is more than 30 units past fog
            // distance.
            if (CheckFogAll(_timeDelta, 30))
            {
                if (m_ForceSpawnOnceAtStart == false)
                {
                    TurnBackToFake();
                }
                return (m_Real == false);
            }
            else if (m_ForceSpawnOnceAtStart)
            {
                m_ForceSpawnOnceAtStart = false;
            }
            return( m_Real == false);
        }
        else
        {
            if (DebugOptions.ms_DebugEnabled)
            {
                VelleZo.DrawLine(m_Pos, m_Pos + (Vector3.up * 20), Color.green, DebugLineType.Fake);
            }
            // The force flag skips CheckFog entirely, spawning the squad on the first update that
            // allows turning real.
            if (_canTurnReal && (m_ForceSpawnOnceAtStart || CheckFog(_timeDelta, 10f) == false))
            {
                if (TurnToRealCiv(true))
                { return (m_Real == false); }
            }
        }

        // Reached only while the squad is fake and no spawn happened this call. m_Along grows by
        // dt * 1.35 / segment length: on a 27-unit segment a 0.5 s step adds 0.025, so the segment
        // takes 20 s.
        if (m_Guarding == null )
        {
            m_Along += (Time.timeSinceLevelLoad - m_LastUpdateTime) * 1.35f * m_LenRecip;
            // Overshoot is discarded, since m_Along restarts at 0, so a long gap between calls
            // advances the placeholder by one node at most.
            if (m_Along > 1.0f)
            {
                GraphNode tmp = m_Prev;
                List<GraphNode> visited = null;
                m_Prev = m_Next;
                m_Next = m_Next.NextNode(tmp, GraphTypes.PatrolPoints, false, m_PatrolIDs, ref visited, null);
                if (m_Next == null)
                {
                    VelleZo.LogErrorSQL("exception: NULL next graph node (FakeEnemySquad) at  " + m_PrevPos + " node " + Utils.fullname(m_Prev.transform),null);
                    m_Next = m_Prev;
                }
                m_Along = 0;
                // The new segment starts at the old random target rather than at the node's
                // position, so the path stays continuous.
                m_PrevPos = m_NextPos;
                m_NextPos = m_Next.GetRandomPos();
                m_Delta = m_NextPos - m_PrevPos;
                float len = m_Delta.magnitude;
                  
                int count = 0;
                // A zero-length segment would make m_LenRecip infinite. Up to five resamples are
                // tried; on the sixth pass (count 5) the start is set one unit behind the target,
                // giving a length of exactly 1 and ending the loop.
                while (len < 0.0001f)
                {
                    m_NextPos = m_Next.GetRandomPos();
                    if (count > 4)
                    {
                        m_PrevPos = m_NextPos - (Vector3.forward);
                    }
                    m_Delta = m_NextPos - m_PrevPos;
                    len = m_Delta.magnitude;
                    count++;
                }
                m_LenRecip = 1.0f / len;
            }

            // Linear interpolation between the segment's start and random end point.
            m_Pos.x = m_Delta.x * m_Along + m_PrevPos.x;
            m_Pos.y = m_Delta.y * m_Along + m_PrevPos.y;
            m_Pos.z = m_Delta.z * m_Along + m_PrevPos.z;
        }
        if (DebugOptions.ms_DebugEnabled)
        {
            if (m_Icon == null)
            { m_Icon = (GameObject.Instantiate(FakeCivManager.Get().m_IconPrefabEnemy.gameObject, m_Pos, Quaternion.identity) as GameObject).transform; }
            else
            { m_Icon.position = m_Pos; }
        }

        m_LastUpdateTime = Time.timeSinceLevelLoad;
        return (m_Real == false);
    }

    public override void StartAI()
    {
    }

    public override void ProcessStats(int offset)
    {
        ms_Manager.m_RealJobEnemies += offset;
    }

    /// <summary>
    /// Killed and Despawn are treated alike: the member is removed and both callbacks are dropped
    /// so the entity no longer reaches this squad.
    /// </summary>
    void AIEntityEventCallbackDelegate(AIEntity _target, AIEventNotification _event)
    {
        if (_event == AIEventNotification.Killed || _event == AIEventNotification.Despawn )
        {
            ProcessKilled(_target);

            _target.UnRegisterEventCallback(AIEventNotification.Killed, AIEntityEventCallbackDelegate);
            _target.UnRegisterEventCallback(AIEventNotification.Despawn, AIEntityEventCallbackDelegate);
        }
    }

    /// <summary>
    /// Only the first matching entry is removed. Emptying the list unregisters the squad from both
    /// managers and takes back the 1 added to the enemy stats when it spawned.
    /// </summary>
    public void ProcessKilled(AIEntity _target)
    {
        for (int i = 0; i < m_Spawned.Count; i++)
        {
            if (m_Spawned[i] == _target)
            {
                m_Spawned[i] = m_Spawned[m_Spawned.Count - 1];
                m_Spawned.RemoveAt(m_Spawned.Count - 1);
                if (m_Spawned.Count == 0)
                {
                    SquadManager.Get().RemoveFakeSquad(m_SquadID, this);
                    FakeCivManager.Get().RemoveEnemySquad(this);

                    ProcessStats(-1);
                }
                break;
            }
        }

    }

    /// <summary>
    /// Waits two end-of-frame points before looking up the member's StatePatrolGraph; if that state
    /// is not found, the stored guard order is dropped.
    /// </summary>
    IEnumerator SetGuarding(AIEntity aie, GuardNode _node)
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        StatePatrolGraph spg = (StatePatrolGraph)aie.m_Stack.Find(typeof(StatePatrolGraph), false);
        if (spg != null)
        {
            spg.PushGuard(_node, m_GuardTimer);
        }
    }

    /// <summary>
    /// Clears the squad link and sets m_Real before the floor and spawn-spot checks, so a rejected
    /// spot returns false with both already changed. Members come from spawn cards chosen by group,
    /// progression and count. m_CompoundOwner must be set here; Reset sets it to null.
    /// </summary>
    public override bool TurnToRealCiv(bool checkArea)
    {
        Squad squad = SquadManager.Get().GetSquad(m_SquadID);
        if (squad != null)
        {
            squad.m_FakeSquad = null;
        }
        m_Real = true;
        if (m_RealCivilian != null)
        {
            Debug.LogError("allready a real civ");
            return true;
        }

        Vector3 _pos = m_Pos;
        AIEntity.GetFloorPos(ref _pos);
        if (!CheckValidSpawnSpot(_pos))
        { return false; }

        List<SpawnCard> _settoSpawn = SpawnManager.Get().GetEntitiesToSpawn(m_SpawnGroup, m_SpawnProgression, m_SpawnCount);
        SpawnManager.SpawnFromCardList(_settoSpawn, _pos, m_PatrolIDs, m_SquadID, Vector3.zero, this, ref m_Spawned);
        m_CompoundOwner.AddAnyBuffsToSquads(m_SquadID);

        m_Pos = _pos;

        foreach (AIEntity _entity in m_Spawned)
        {
            _entity.RegisterEventCallback(AIEventNotification.Killed, AIEntityEventCallbackDelegate);
            _entity.RegisterEventCallback(AIEventNotification.Despawn, AIEntityEventCallbackDelegate);
        }

        // The coroutine runs on FakeCivManager and applies the stored guard node and timer only to
        // the first member.
        if (m_Guarding != null && m_Spawned.Count > 0)
        {
            FakeCivManager.Get().StartCoroutine(SetGuarding(m_Spawned[0], m_Guarding));
        }
        ProcessStats(1);

        ms_EnemyCount++;

        if (DebugOptions.ms_DebugEnabled && m_Icon != null)
        {
            Manager.Destroy( m_Icon.gameObject );
            m_Icon = null;
        }

        return (true);
    }

    /// <summary>
    /// Any member with a StateBasicInteraction on its state stack cancels the whole revert, leaving
    /// the squad real. If several bosses hold a StateGuard, the last one in the list sets the
    /// stored guard node and timer.
    /// </summary>
    public override void TurnBackToFake()
    {
        Squad _activeSquad = SquadManager.Get().GetSquad(m_SquadID);
        for (int j = 0; j < m_Spawned.Count; j++)
        {
            AIEntity _entity = m_Spawned[j];
            if (_entity != null && _entity.m_Stack.Find(typeof(StateBasicInteraction), true) != null)
            {
                return;
            }
        }

        if (_activeSquad != null)
        {
            _activeSquad.m_FakeSquad = this;
        }
        m_Guarding = null;

        m_Real = false;
        for (int i = 0; i < m_Spawned.Count; i++)
        {
            AIEntity _entity = m_Spawned[i];
            if (_entity != null)
            {
                if (_entity.IsSquadBoss())
                {
                    StateGuard _SG = (StateGuard)_entity.m_Stack.Find(typeof(StateGuard), true);
                    if (_SG != null)
                    {
                        m_Guarding = _SG.m_GuardTarget;
                        m_GuardTimer = _SG.m_Timer;
                    }
                }

                _entity.UnRegisterEventCallback(AIEventNotification.Killed, AIEntityEventCallbackDelegate);
                _entity.UnRegisterEventCallback(AIEventNotification.Despawn, AIEntityEventCallbackDelegate);
                // Each member is despawned after 1 s, once its callbacks are gone, so its Despawn
                // event no longer reaches ProcessKilled.
                _entity.RequestDespawn(1);
                _entity.m_FakeCiv = null;// no more FakeCiv map
                _entity = null;
            }
        }
        m_Spawned.Clear();

        // Takes back the 1 added to the enemy stats by TurnToRealCiv.
        ProcessStats(-1);
    }
}
