/*
 * Marks a squad member that never finishes on its own. Each time it resumes on the server or host,
 * it pushes a patrol-graph state onto the owner's stack. On the server its construction and
 * recreation are announced to clients by network id.
 */
using UnityEngine;
using UnityEngine.Networking;

public class SquadMemberState : State
{
    public SquadMemberState(Transform _owner)
        : base(_owner)
    {      
        if (NetworkServer.active)
        {
            m_AIEntity.CallRpcIDSquadMemberState(m_NID);
            m_Networked = true;
        }
    }

    public override void RecreateState()
    {
        if (NetworkServer.active)
        {
            m_AIEntity.CallRpcIDSquadMemberState(m_NID);
            m_Networked = true;
        }
    }

    public override void OnReplaced(State _state)
    {
    }

    public override void OnPush()
    {
    }

    protected override void DoPop()
    {
    }

    public override bool OnResume(State _state)
    {
        if (NetworkClient.active && !NetworkServer.active)
            return true;

        m_AIEntity.m_Stack.Push(new StatePatrolGraph(m_Owner, null, null, true, false, false));
        return true;
    }

    public override bool Update()
    {
        // Always reports still running, so only a pop, replacement or force stop from outside ends
        // this state.
        return true;
    }
}
