/*
 * Sends an AI entity back to a spawn point and through that point's despawn interaction, and
 * despawns it when the state pops. The constructor picks the target spawn point and, on the
 * server, replicates the choice to clients by RPC. Update runs a phase machine: movingToTarget
 * keeps a GoToPoint child alive, and OnChildComplete moves to waitingToEnterDespawnPoint when that
 * move completes. WaitingLogic polls the despawn interaction until it accepts the entity, then
 * pushes a StateBasicInteraction whose completion sets finished, making Update return false. While
 * moving or waiting, CheckDespawn can end the state early when the entity is far from the focus.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Networking;

public class StateReturnToBase : State
{

    private GraphNode m_TargetGraphnode;
    private SpawnData m_Target;
    private INavAgent m_INavAgent;
    /// <summary>
    /// Countdown for WaitingLogic; starting at 0 makes the first interactability check run on the
    /// first waiting frame, then once per second.
    /// </summary>
    private float m_Timer = 0f;
    public Why m_Why;
    /// <summary>
    /// Countdown for CheckDespawn's distance test; it defaults to 0, so the first test runs on the
    /// first Update call and then once per second.
    /// </summary>
    float m_TimerFocus;

    /// <summary>
    /// Reason given by the caller; this class only stores it and forwards it in the client RPC.
    /// </summary>
    public enum Why
    {
        Bribed,
        Cloned,
        Patrol,
        Abiltiy
    };

    MoveType m_MoveType;

    /// <summary>
    /// Phases move forward in declaration order, driven by OnChildComplete and WaitingLogic;
    /// finished is the only phase in which Update returns false.
    /// </summary>
    enum ReturnToBaseState
    {
        movingToTarget,
        waitingToEnterDespawnPoint,
        usingDespawnPoint,
        finished
    };

    ReturnToBaseState m_State = ReturnToBaseState.movingToTarget;

    public StateReturnToBase(Transform _owner, SpawnData _target, MoveType moveType, Why _why) : base(_owner, false, 0)
    {
        SetTaskImportance(1);
        m_Why = _why;

        m_INavAgent = m_AIEntity.m_Locomotion;
        m_Target = _target;
        m_MoveType = moveType;

        // With no target given, graph nodes passing DelegateFilterGraphNodes are searched within
        // 100 units of the owner, then within 200. If both searches fail, m_Target stays null and
        // MovingLogic never pushes a move.
        if(m_Target == null)
        {
            // GET CLOSEST HOME POINT
            // IF CLOSEST SPAWN POINT HAS SPACE THEN USE THAT
            var list = AIWorld.Get().FindGroup(GroupID.GraphNodes, m_Owner.position, 100, DelegateFilterGraphNodes, false);
            var findTarget = FindClosestSpawner(list);
            if(findTarget != null)
            {
                m_Target = findTarget;
            }
            else
            {
                list = AIWorld.Get().FindGroup(GroupID.GraphNodes, m_Owner.position, 200, DelegateFilterGraphNodes, false);
                findTarget = FindClosestSpawner(list);
                if (findTarget != null)
                {
                    m_Target = findTarget;
                }
                else
                    Debug.LogError("TODO: didnt find a spawn point to return to... FIXIT! :D");
            }

        }

        // The RPC carries the target's SUID, or 0 when there is none, so clients can build the
        // same state; m_Networked marks the state as replicated.
        if (NetworkServer.active)
        {
            m_AIEntity.CallRpcIDStateReturnToBase(m_NID, m_Target == null ? (uint)0 : m_Target.GetComponent<UID>().GetSUID(), moveType, _why);
            m_Networked = true;
        }
    }

    /// <summary>
    /// Returns the nearest spawn point, preferring one that can spawn. The free candidate is only
    /// recorded when a node is the new running nearest, so list order matters. Squared distances 9
    /// (free) then 4 (full) return the free one. Distances 4 (full) then 9 (free) never record the
    /// free one, because 9 is not below 4, so the full one is returned. Returns null when the list
    /// has no SpawnData.
    /// </summary>
    SpawnData FindClosestSpawner(List<UID> uids)
    {
        // Large start value, so the first spawn node always becomes the running best.
        float bestDistSqr = 10000000000.0f;
        SpawnData bestSpawnData = null;
        SpawnData bestSpawnFreeData = null;

        for (int i = 0; i < uids.Count; ++i)
        {
            // The filter also admits door nodes, which have no spawnData and are skipped here.
            var spawnData = uids[i].GetComponent<SpawnData>();
            if (spawnData == null)
                continue;

            float distSqr = (uids[i].transform.position - m_Owner.position).sqrMagnitude;
            if(distSqr < bestDistSqr)
            {
                bestDistSqr = distSqr;

                bestSpawnData = spawnData;

                if (spawnData.CanSpawn())
                    bestSpawnFreeData = spawnData;
            }
        }
        if (bestSpawnFreeData != null)
            return bestSpawnFreeData;
        return bestSpawnData;
    }

    public bool IsFinished()
    {
        return m_State == ReturnToBaseState.finished;
    }

    /// <summary>
    /// Accepts enabled SpawnData nodes, or nodes whose CivDoorGraphNode has a door. A disabled
    /// spawn node without a door component is rejected.
    /// </summary>
    public bool DelegateFilterGraphNodes(UID _uid)
    {
        var spawnData = _uid.GetComponent<SpawnData>();
        if (spawnData != null && spawnData.enabled)
            return true;

        return _uid.GetComponent<CivDoorGraphNode>() != null && _uid.GetComponent<CivDoorGraphNode>().GetDoor() != null;
    }

    public override void OnForceStop()
    {
    }

    public override void OnReplaced(State _state)
    {
    }

    public override void OnPush()
    {
    }

    /// <summary>
    /// Despawning is done here except when SrNetworkManager.RemoteClient is set, leaving it to the
    /// other side.
    /// </summary>
    protected override void DoPop()
    {
        if (!SrNetworkManager.RemoteClient)
            SpawnManager.Get().DeSpawn(m_AIEntity);
    }

    /// <summary>
    /// After a force stop, completions are ignored. Otherwise a child only advances the phase when
    /// its type matches the current phase, and any other completion is ignored.
    /// </summary>
    public override void OnChildComplete(State _state)
    {
        if (m_ForceStop)
            return;

        if (_state.GetType() == typeof(GoToPoint) && m_State == ReturnToBaseState.movingToTarget)
        {
            m_State = ReturnToBaseState.waitingToEnterDespawnPoint;
        }
        else if (_state.GetType() == typeof(StateBasicInteraction) && m_State == ReturnToBaseState.usingDespawnPoint)
        {
            m_State = ReturnToBaseState.finished;
        }
    }

    /// <summary>
    /// Adds a move to the target with arrival radius 6 and the constructor's move type, only if no
    /// GoToPoint child exists yet.
    /// </summary>
    void PushGoTo()
    {
        bool findGoTo = FindChild(typeof(GoToPoint), false) != null;

        if (!findGoTo)
        {
            GoToPoint goToPoint = new GoToPoint(m_Owner, m_INavAgent, m_Target.transform.position, 6f, m_MoveType, false, false);
            AddChild(goToPoint, true);
        }
    }

    /// <summary>
    /// Returning true keeps the state running and false lets it pop. The usingDespawnPoint phase
    /// skips CheckDespawn, so the interaction is never cut short by distance.
    /// </summary>
    public override bool Update()
    {
        switch(m_State)
        {
            case ReturnToBaseState.movingToTarget:
            {
                if (!CheckDespawn())
                    MovingLogic();
                return true;
            }

            case ReturnToBaseState.waitingToEnterDespawnPoint:
            {
                if (!CheckDespawn())
                    WaitingLogic();

                return true;
            }

            case ReturnToBaseState.usingDespawnPoint:
            {
                DespawningLogic();
                return true;
            }

            case ReturnToBaseState.finished:
            {
                return false;
            }
        }

        return false;
    }

    bool CheckDespawn()
    {
        // Worked timing: at 60 fps the counter drops by about 0.0167 per frame, so after the first
        // test the next one comes roughly 60 frames later.
        m_TimerFocus -= Time.deltaTime;
        if (m_TimerFocus < 0f)
        {
            m_TimerFocus = 1f;
            float distToFocus = AIWorld.Get().DistToFocus2D(m_Owner.position);
            // Farther than 60 units from the focus in 2D, the entity requests despawn after 0.1
            // and force-stops. Returning true makes Update skip the phase logic for that frame.
            if (distToFocus > 60f)
            {
                m_AIEntity.RequestDespawn(0.1f);

                ForceStop(false);
                return true;
            }
        }

        return false;
    }

    void MovingLogic()
    {
        if (m_Target != null)
        {
            bool findGoto = FindChild(typeof(GoToPoint), false) != null;
            if (findGoto == false )
            {
                PushGoTo();
            }
        }
    }

    void WaitingLogic()
    {
        m_Timer -= Time.deltaTime;
        if (m_Timer <= 0f)
        {
            m_Timer = 1f;

            // Once the despawn interaction accepts the entity, the interaction child is pushed
            // with MoveType.RUN and the phase switches, so its completion in OnChildComplete sets
            // finished.
            if (m_Target.m_DeSpawnInteraction.IsInteractable(m_AIEntity))
            {
                AddChild(new StateBasicInteraction(m_Owner, m_Target.m_DeSpawnInteraction, false, MoveType.RUN, null, true, true), true);
                m_State = ReturnToBaseState.usingDespawnPoint;
            }
        }
    }

    void DespawningLogic()
    {
    }

    public void OnPoppedCallback(State _state)
    {

    }
}
