/*
 * Makes an AI suppress either a target transform or a fixed point. If it is too far away, it first
 * runs within range. It then starts one area Shoot child around the point and, once no move is
 * pending, calls SuppressArea on it about once a second. m_Range is the weapon range minus the
 * suppression radius; it is used both for the in-range test and as the stopping range of the move.
 * m_Goto marks a pending move, and m_DidSuppress makes the shooting start only once. Shot and
 * animation messages are reported as handled, so the state keeps going.
 */
using UnityEngine;

public class StateSuppress : State
{
    Transform m_Target;
    Vector3 m_Pos;
    float m_Range;
    float m_Radius;
    AbilitySuppression m_Ability;
    State m_Goto;
    bool m_DidSuppress;
    Shoot m_Shoot;
    float m_TimeMessage;

    public StateSuppress(Transform _owner, Transform _target, float _radius, AbilitySuppression ability) : base(_owner, false, 0.0f)
    {
        m_Layer = StateLayer.MOVEMENT;

        m_Target = _target;
        m_Pos = m_Target.transform.position;

        CommonInit(_radius, ability);
    }

    public StateSuppress(Transform _owner, Vector3 _pos, float _radius, AbilitySuppression ability) : base(_owner, false, 0.0f)
    {
        m_Layer = StateLayer.MOVEMENT;

        m_Pos = _pos;

        CommonInit(_radius, ability);
    }

    void CommonInit( float _radius, AbilitySuppression ability)
    {
        m_Radius = _radius;
        // A weapon must be out. Example: weapon range 30 and radius 5 give m_Range 25, so the
        // whole radius around the point stays within reach.
        m_Range = m_AIEntity.GetWeapon().Get_range() - m_Radius;

        m_Ability = ability;
    }

	public override void OnReplaced(State _state) { }

	public override void OnPush()
    {
        if (!IsInRange())
        {
            PushGoTo();
        }
        else
        {
            StartSuppress();
        }
    }

	protected override void DoPop() {}

	public override bool OnResume(State _state) { return true; }

	public override void OnChildComplete(State _state)
	{
        if (_state == m_Goto)
        {
            m_Goto = null;
            StartSuppress();
        }
	}

    void StartSuppress()
    {
        if (m_DidSuppress == false)
        {
            m_DidSuppress = true;
            // A tracked target's current position replaces the one stored at construction.
            if (m_Target != null)
            {
                m_Pos = m_Target.transform.position ;
            }
            m_Shoot = new Shoot(m_Owner, m_Pos, null, false, 0.0f, 0.0f, 0, false, m_Radius);
            m_AIEntity.SetForceFacePos( (m_Target != null) ? m_Target.position : m_Pos);
            AddChild(m_Shoot, true);

            m_Ability.Started();
        }
    }

    bool IsInRange()
    {
        float distance = 0.0f;
        if (m_Target != null)
        {
            Vector3 diff = (m_Owner.position - m_Target.position);
            distance = diff.magnitude;
        } else
        {
            distance = (m_Owner.position - m_Pos).magnitude;
        }

        return distance < m_Range;
    }

    void PushGoTo()
    {
        State s;
        if (m_Target != null)
            s = new GoToTransform(m_Owner, m_AIEntity.m_Locomotion, m_Target, m_Range, 2.0f, Vector3.zero, MoveType.RUN, false, true);
        else
            s = new GoToPoint(m_Owner, m_AIEntity.m_Locomotion, m_Pos, m_Range, MoveType.RUN, false, true);
        
        AddChild(s, true);
        m_Goto = s;
    }

	public override string ExtraDebugInfo() 
	{
        float distance = m_AIEntity.m_Locomotion.RemainingDistance();

		string ret = " IsReadyToSuppress " + IsReadyToSuppress() + " m_DidSuppress " + m_DidSuppress + " dist " + distance + " m_Range " + m_Range;
		return ret;
	}

    bool IsReadyToSuppress()
    {
        float distance = m_AIEntity.m_Locomotion.RemainingDistance();
        // Lets suppression begin before the move ends. With stopping distance 1 and m_Range 25, it
        // starts once fewer than 26 units remain. A remaining distance of 0 counts as not ready.
        return distance > 0.0f && distance < m_AIEntity.m_Locomotion.GetStoppingDistance() + m_Range;
    }

	public override bool Update()
	{
        m_TimeMessage += Time.deltaTime;

        // m_Goto stays set until the move completes, so SuppressArea only starts after that, even
        // if shooting began early.
        if (m_Goto != null)
        {
            if (IsReadyToSuppress())
            {
                StartSuppress();
            }
            return true;
        } else if (m_DidSuppress)
        {
            // m_TimeMessage grows from the first Update, including during the move, so the first
            // SuppressArea call usually comes right after the move ends.
            if (m_TimeMessage > 1.0f)
            {
                m_TimeMessage = 0.0f;
                m_AIEntity.SuppressArea(m_Pos, m_Radius, 1.5f);
            }

            return true;
        }

		// Update never returns false, so this state does not end itself.
		return true;
	}


	public override bool HandleMessage(Message _msg)
	{
		switch( _msg.m_Type)
		{
            case EventMessageType.ANIM_EVENT:
                return true;

            case EventMessageType.PERSON_SHOT:
            case EventMessageType.BEEN_SHOT:
                Log(GetName() + " ignores being shot");
                return true;
        }

		return false;
	}
}
