/*
 * Short state played when the AI is revived: it replicates itself to clients, fires the revive
 * animation trigger on construction, and pops on its first Update because Update returns false.
 * DoPop clears m_IgnoreInput so the entity takes input again.
 */
using UnityEngine;
using UnityEngine.Networking;

public class StateRevived : State
{
    public StateRevived(Transform _owner) : base(_owner, false, 0)
    {
        // Notify clients of this state.
        if (NetworkServer.active)
        {
            m_AIEntity.CallRpcIDStateRevived(m_NID);
            m_Networked = true;
        }

        m_Layer = StateLayer.MOVEMENT;

        m_Owner.GetComponent<AIEntity>().SetAnimTrigger(AIEntity.m_APRevive, false);
    }

    public override void OnReplaced(State _state)
    {

    }

    public override void OnPush()
    {
    }


    protected override void DoPop()
    {
        if (DebugOptions.ms_DebugEnabled)
        {
            Log("State revived DoPop:Clear ignoreinput");
        }
        m_AIEntity.m_IgnoreInput = false;
    }


    public override bool OnResume(State _state) 
    {
        return true;
    }

    public override bool Update()
    {
        return false;
    }
}
