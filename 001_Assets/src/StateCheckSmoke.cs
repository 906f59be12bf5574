/*
 * An upper-body AI state that tracks whether its owner stands inside either a smoke cloud or a
 * deaf-and-silent area, as chosen by m_IsSmoke, until a countdown expires. Each frame, Update sets
 * or clears the matching UID flag by the owner's distance to the tracked center. HandleMessage
 * refreshes the radius and timer, or switches to a nearer area of the same kind, and DoPop clears
 * the flag.
 */
using UnityEngine;
using UnityEngine.Networking;

public class StateCheckSmoke : State
{
    Vector3 m_Pos;
    float m_Radius;
    float m_Timer;
    bool m_IsSmoke;

    // ctor
    public StateCheckSmoke(AIEntity _owner, Vector3 _pos, float _radius, float _timer, bool _isSmoke)
        : base(_owner.transform, true, 0.0f)
    {
        // Only the server broadcasts the RPC, so clients build the same state under this network
        // id.
        if (NetworkServer.active)
        {
            m_AIEntity.CallRpcIDStateCheckSmoke(m_NID, _pos, _radius, _timer, _isSmoke);
            m_Networked = true;
        }

        m_Timer = _timer;
        m_Radius = _radius;
        m_Pos = _pos;
        m_Layer = StateLayer.UPPERBODY;

        m_IsSmoke = _isSmoke;
    }

    public override bool HandleMessage(Message _msg)
    {
        switch (_msg.m_Type)
        {
            case EventMessageType.ACTION_IN_SMOKE:
            case EventMessageType.ACTION_DEAF_AND_SILENT:
                {
                    // Only messages of this instance's kind are handled and reported as consumed
                    // by returning true; the other kind falls through to false.
                    if ((m_IsSmoke && _msg.m_Type == EventMessageType.ACTION_IN_SMOKE) || (!m_IsSmoke && _msg.m_Type == EventMessageType.ACTION_DEAF_AND_SILENT))
                    {
                        float distToS = (m_Pos - m_Owner.position).magnitude;
                        Vector3 toS = _msg.m_Pos - m_Owner.position;
                        Projectile p = _msg.m_Cause.GetComponent<Projectile>();
                        // The same center refreshes the radius and timer from the projectile's
                        // smoke time. A center nearer to the owner than the current one takes over
                        // tracking.
                        if (_msg.m_Pos == m_Pos)
                        {
                            m_Radius = _msg.m_Radius;
                            m_Timer = p.m_SmokeTime;
                        }
                        if (toS.magnitude < distToS)
                        {
                            m_Pos = _msg.m_Pos;
                            m_Radius = _msg.m_Radius;
                            m_Timer = p.m_SmokeTime;
                        }
                        return true;
                    }
                }break;
        }

        return false;
    }

    public override void OnReplaced(State _state)
    {
    }

    public override void OnPush()
    {
    }

    protected override void DoPop()
    {
        if (m_IsSmoke)
            m_AIEntity.m_UID.m_IsInSmoke = false;
        else
            m_AIEntity.m_UID.m_IsSilendAndDeaf = false;
    }

    public override bool OnResume(State _state)
    {
        return true;
    }

    void InSmoke()
    {
        if (m_IsSmoke)
            m_AIEntity.m_UID.m_IsInSmoke = true;
        else
            m_AIEntity.m_UID.m_IsSilendAndDeaf = true;
    }

    void OutOfSmoke()
    {
        if (m_IsSmoke)
            m_AIEntity.m_UID.m_IsInSmoke = false;
        else
            m_AIEntity.m_UID.m_IsSilendAndDeaf = false;
    }

    public override bool Update()
    {
        m_Timer -= Time.deltaTime;
        // Once the countdown passes zero the state ends, and DoPop clears the flag even if the
        // owner is still inside.
        if (m_Timer < 0.0f)
        {
            return false;
        }

        // Leaving the radius clears the flag, and returning sets it again, for as long as the
        // timer runs.
        if ((m_Pos - m_Owner.position).magnitude < m_Radius)
        {
            InSmoke();
        }
        else
        {
            OutOfSmoke();
        }

        return true;
    }
}
