/*
 * Sends an AI to inspect an investigation point: either the one named by a UID, chosen in the
 * constructor, or the nearby point with the highest investigate desire, chosen in OnPush. The
 * point is marked investigated when chosen and again on arrival. The AI walks to the closest spot
 * of the point's interaction point if it has one, else to within 4 units. The server mirrors
 * construction to clients through an RPC and alone builds the walk and ends the state, which
 * happens once the walk child completes or when no point was found.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Networking;

public class StateInvestigateTarget : State
{
    InvestigationPoint m_Target = null;

    GoToPoint m_GoToState = null;

    /// <summary>
    /// Arrival range used when the point has no interaction point.
    /// </summary>
    float m_Range = 4.0f;

    /// <summary>
    /// Radius OnPush searches for candidate points.
    /// </summary>
    float m_SearchRadius = 50.0f;

    public StateInvestigateTarget(Transform _owner) : base(_owner, false)
    {
        if (NetworkServer.active)
        {
            // Zero tells clients that no specific point was given.
            m_AIEntity.CallRpcIDStateInvestigateTarget(m_NID, 0);
            m_Networked = true;
        }

        m_Layer = StateLayer.MOVEMENT;
    }

    public StateInvestigateTarget(Transform _owner, UID _uid) : base(_owner, false)
    {
        if (NetworkServer.active)
        {
            m_AIEntity.CallRpcIDStateInvestigateTarget(m_NID, _uid.GetSUID());
            m_Networked = true;
        }

        m_Layer = StateLayer.MOVEMENT;

        m_Target = _uid.GetComponent<InvestigationPoint>();
        m_Target.Investigated();

        InteractionPoint ip = m_Target.GetComponent<InteractionPoint>();
        Vector3 pos = m_Target.transform.position;
        float range = m_Range;
        if ( ip != null )
        {
            pos = ip.GetClosestPoint( m_Owner.position ).position;
            // Range 0 because the interaction spot itself is the exact goal.
            range = 0;
        }
        if ((NetworkClient.active == false) || (NetworkServer.active == true))
        {
            m_GoToState = new GoToPoint(m_Owner, m_AIEntity.m_Locomotion, pos, range, MoveType.WALK);
            AddChild(m_GoToState);
        }
        SetDebugText("Investigating: " + m_Target.name, false); 
    }

    public override void OnReplaced(State state)
    {
        
    }

    public override void OnPush()
    {
        if (NetworkClient.active && !NetworkServer.active)
            return;

        if (m_Target == null)
        {
            List<InvestigationPoint> points = InvestigationPointManager.Get().FindPoints(m_Owner.position, m_SearchRadius);

            // Only points scoring above zero qualify; on a tie the earlier point is kept.
            float bestDesire = 0;
            foreach (InvestigationPoint p in points)
            {
                float score = p.UpdateAndGetInvestigateDesire();
                if (score > bestDesire)
                {
                    m_Target = p;
                    bestDesire = score;
                }
            }

            if (m_Target != null)
            {
                m_Target.Investigated();

                InteractionPoint ip = m_Target.GetComponent<InteractionPoint>();
                Vector3 pos = m_Target.transform.position;
                float range = m_Range;
                if (ip != null)
                {
                    pos = ip.GetClosestPoint( m_Owner.position ).position;
                    range = 0;
                }
                m_GoToState = new GoToPoint(m_Owner, m_AIEntity.m_Locomotion, pos, range, MoveType.WALK);
                AddChild(m_GoToState);
                SetDebugText("Investigating: " + m_Target.name, false);
            }
            else
            {
                Debug.Log(m_Owner.name + " Failed to find something to investigate \n");
            }
        }
    }

    protected override void DoPop()
    {
        
    }

    public override void OnChildComplete( State _state)
    {
        // Clearing this reference is what lets Update end the state on its next call.
        m_GoToState = null;
    }

    bool IsInRange()
    {
        float distanceToTarget = (m_Target.transform.position - m_Owner.position).magnitude;
        return distanceToTarget < m_Range;
    }

    public override bool Update()
    {
        if (NetworkClient.active && !NetworkServer.active)
            return true;
      
        // Nothing was found, so the state ends at once.
        if (m_Target == null)
            return false;

        SetDebugText("Investigate " + m_Target.name, false);

        if (m_GoToState == null)
        {
            DEBUG_text.ClearText(m_Owner);

            m_Target.Investigated();
            return false;
        }
        return true;
    }
}
