/*
 * Stands in for one enemy as a lightweight placeholder that becomes a real spawned AIEntity when
 * the focus comes close and reverts to a placeholder when it moves away. Update drives it: while
 * an entity is spawned the placeholder copies that entity's position and calls TurnBackToFake once
 * CheckFogAll finds it beyond fog distance plus 50; otherwise, after any respawn delay, a false
 * CheckFog lets TurnToRealCiv spawn the prefab. The squad's m_FakeSquad points at this object
 * while it is a placeholder and is cleared while it is real. A Killed callback drops the spawned
 * entity, starts the respawn delay and moves the placeholder back to its spawn point.
 */
using System.Collections.Generic;
using UnityEngine;

public class FakeEnemy : FakeCiv
{
    /// <summary>
    /// Static counter shared by every FakeEnemy: the constructor takes its m_ID from it and
    /// TurnToRealCiv increments it again on each spawn.
    /// </summary>
    public static int ms_EnemyCount;
    private List<uint> m_PatrolIDs;
    private int m_SquadID;
    private AIEntity m_Spawned;
    public Transform m_Prefab;
    float m_Radius;
    public float m_TimeToRespawn;
    float m_RespawnTime;
    Vector3 m_SpawnPos;

    /// <summary>
    /// Links the squad back to this placeholder and sets up a first patrol segment from the start
    /// node towards the next patrol node, caching its delta and the reciprocal of its length.
    /// </summary>
    public FakeEnemy(Transform _prefab, List<uint> patrolAreaIDs, int newSquadID, Vector3 _pos, GraphNode _start, GroupID group, float _radius)
    {
        m_Prefab = _prefab;
        m_SquadID = newSquadID;
        Squad squad = SquadManager.Get().GetSquad(m_SquadID);
        if (squad != null)
        {
            squad.m_FakeSquad = this;
        }
        m_SpawnPos = _pos;
        m_PatrolIDs = patrolAreaIDs;
        m_Pos = _pos;
        m_SquadID = newSquadID;
        m_ID = ms_EnemyCount++;
        m_Radius = _radius;

        List<GraphNode> visited = null;
        m_Prev = _start;
        if (m_Prev == null)
        {
            Debug.LogError(" failed to find graphnode at spawnpoint at " + _pos);
        }
        else
        {
            m_Next = m_Prev.NextNode(m_Prev, GraphTypes.PatrolPoints, false, m_PatrolIDs, ref visited, null);
        }
        // With no next patrol node the start node becomes the target too, so the segment runs from
        // the node's position to a random point on that same node.
        if (m_Next == null)
        {
            Debug.LogError(" null next node for " + m_Prev + " when spawning prefab " + _prefab);
            m_Next = m_Prev;
        }
        m_Along = 0;
        m_NextPos = m_Next.GetRandomPos();
        if (m_Prev == null)
        {
            m_Prev = m_Next;
        }
        m_PrevPos = m_Prev.transform.position;
        m_Delta = m_NextPos - m_PrevPos;
        m_LenRecip = 1.0f / m_Delta.magnitude;
    }

    public override void Reset()
    {
        // Both callbacks are removed before the reference is dropped so the old entity no longer
        // calls back into this placeholder.
        if (m_Spawned != null)
        {
            m_Spawned.UnRegisterEventCallback(AIEventNotification.Killed, AIEntityEventCallbackDelegate);
            m_Spawned.UnRegisterEventCallback(AIEventNotification.Despawn, AIEntityEventCallbackDelegate);
        }
        m_Spawned = null;
        m_RespawnTime = 0;
        base.Reset();
    }

    public override AIEntity Spawn()
    {
        return null;
    }

    /// <summary>
    /// Returns false as soon as the spawned entity is within fog distance plus offset, and true
    /// when nothing is spawned; for example, with fog distance 100 and offset 50 the entity stays
    /// real inside 150 units.
    /// </summary>
    public bool CheckFogAll(float _timeDelta, float offset)
    {
        if (m_Spawned != null)
        {
            float _dist = AIWorld.Get().DistToFocus2D(m_Pos);
            if (_dist < ms_Manager.m_FogDistance + offset)
            { return false; }
        }
        return true;
    }

    /// <summary>
    /// The result is cached until m_TimeForFogCheck runs out. Only a distance between fog distance
    /// and fog distance plus offset, or a level still loading, gives false, and that path leaves
    /// the timer untouched. Every other distance gives true and sets the next delay to (dist - 65)
    /// / 20 capped at 2 s: 85 units waits 1 s, 200 units waits 2 s, and under 65 units the negative
    /// delay forces a fresh check on the next call.
    /// </summary>
    public override bool CheckFog(float _timeDelta, float offset = 5)
    {
        if (m_TimeForFogCheck > 0)
        {
            m_TimeForFogCheck -= _timeDelta;
            if (m_TimeForFogCheck > 0)
            {
                return m_InFog;
            }
        }

        float _dist = AIWorld.Get().DistToFocus2D(m_Pos);
        if (_dist < ms_Manager.m_FogDistance + offset)
        {
            if (_dist > ms_Manager.m_FogDistance || Manager.ptr.IsLoading())
            { m_InFog = false; return m_InFog; }
        }

        m_TimeForFogCheck = (_dist - 65f) / 20f;
        if (m_TimeForFogCheck > 2.0f)
        { m_TimeForFogCheck = 2.0f; }
        m_InFog = true;
        return m_InFog;
    }

    /// <summary>
    /// Returns true while the object is still a placeholder. m_LastUpdateTime is only refreshed at
    /// the end, so after the early returns the elapsed time keeps growing until a call reaches that
    /// line.
    /// </summary>
    public override bool Update(bool _canTurnReal)
    {
        float _timeDelta = Time.timeSinceLevelLoad - m_LastUpdateTime;

        if (m_Spawned != null)
        {
            m_Pos = m_Spawned.transform.position;
            VelleZo.DrawLine(m_Pos, m_Pos + (Vector3.up * 20), Color.red, DebugLineType.Fake);
            if (CheckFogAll(_timeDelta, 50))
            {
                TurnBackToFake();
                return (m_Real == false);
            }
            return (m_Real == false);
        }

        // Set by the Killed callback; until this time passes no new entity is spawned.
        if (Time.timeSinceLevelLoad < m_RespawnTime)
        {
            return (m_Real == false);
        }
        if (DebugOptions.ms_DebugEnabled)
        {
            VelleZo.DrawLine(m_Pos, m_Pos + (Vector3.up * 20), Color.green, DebugLineType.Fake);
        }
        if (_canTurnReal && CheckFog(_timeDelta, 20f) == false)
        {
            if (TurnToRealCiv(true))
            { return (m_Real == false); }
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
    /// Only Killed is acted on, and only for the entity this placeholder spawned; a Despawn event
    /// reaches this method but changes nothing.
    /// </summary>
    void AIEntityEventCallbackDelegate(AIEntity _target, AIEventNotification _event)
    {
        if (_event == AIEventNotification.Killed)
        {
            if (m_Spawned == _target)
            {
                m_Spawned = null;
                m_RespawnTime = m_TimeToRespawn + Time.timeSinceLevelLoad;
                _target.UnRegisterEventCallback(AIEventNotification.Killed, AIEntityEventCallbackDelegate);
                _target.UnRegisterEventCallback(AIEventNotification.Despawn, AIEntityEventCallbackDelegate);

                m_Pos = m_SpawnPos;
            }
        }
    }

    /// <summary>
    /// Clears the squad link and sets m_Real before any check, so a failed floor raycast returns
    /// false with both already changed. The floor is searched from m_Pos, drones are raised 3
    /// units, and a giant mech gets m_Radius as its wander radius, or 50 when m_Radius is 0.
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

        if (!AIEntity.GetFloorPosRayCast(ref _pos, 1.0f, 5f))
        {
            return false;
        }

        if (m_Prefab.GetComponent<FlyingDroneAI>() != null)
        {
            _pos = _pos + (Vector3.up * 3f);
        }

        m_Spawned = SpawnManager.SpawnFromPrefab(m_Prefab, _pos, this, m_SquadID, m_PatrolIDs );
        m_Pos = _pos;

        if (m_Spawned != null)
        {
            m_Spawned.RegisterEventCallback(AIEventNotification.Killed, AIEntityEventCallbackDelegate);
            m_Spawned.RegisterEventCallback(AIEventNotification.Despawn, AIEntityEventCallbackDelegate);
        }

        GiantMechAI _spawnGM = (m_Spawned != null) ? m_Spawned.GetComponent<GiantMechAI>() : null;
        if (_spawnGM != null)
        {
            if (m_Radius == 0)
            { _spawnGM.m_WanderRadius = 50; }
            else
            { _spawnGM.m_WanderRadius = m_Radius; }
        }

        ms_EnemyCount++;
        return (true);
    }

    /// <summary>
    /// Despawns the entity after 0.1 s, deactivates any ISleepingKiller components on it and clears
    /// its m_FakeCiv link before forgetting it.
    /// </summary>
    public override void TurnBackToFake()
    {
        Squad squad = SquadManager.Get().GetSquad(m_SquadID);
        if (squad != null)
        {
            squad.m_FakeSquad = this;
        }
        m_Real = false;
        if (m_Spawned != null)
        {
            m_Spawned.UnRegisterEventCallback(AIEventNotification.Killed, AIEntityEventCallbackDelegate);
            m_Spawned.UnRegisterEventCallback(AIEventNotification.Despawn, AIEntityEventCallbackDelegate);
            m_Spawned.RequestDespawn(0.1f);

            ISleepingKiller[] Killers = m_Spawned.gameObject.GetInterfaces<ISleepingKiller>();
            foreach (ISleepingKiller SK in Killers)
            {
                SK.DeactivateKiller();
            }
            m_Spawned.m_FakeCiv = null;// no more FakeCiv map
            m_Spawned = null;
        }
    }

    /// <summary>
    /// Sends a spawned entity back to placeholder form at the spawn point and clears the respawn
    /// delay, so the next Update may spawn again straight away.
    /// </summary>
    public void Respawn()
    {
        if (m_Spawned != null)
        {
            m_Pos = m_SpawnPos;
            TurnBackToFake();
        }
        m_RespawnTime = 0;
    }
}
