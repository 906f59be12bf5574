/*
 * Runs one side of a conversation between two AIs as a small phase machine held in m_State. The
 * starter walks to the other's Talkable and tells it to start talking. On arrival it pauses
 * briefly, sends ACTION_TALKER_ARRIVED to the other's stack and plays a talk animation. The other
 * side stops, faces the starter and waits up to 50 seconds for that message. When the starter's
 * talk timer runs out it sends ACTION_TALKER_STOPPED, which ends both sides. Phase changes and
 * timers only run on the server; clients keep the state alive after the constructor's RPC.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Networking;

public class StateTalk : State
{
    enum TalkState
    {
        movingToTarget,
        PauseBeforeTalk,
        Talking,
        StopTalking,
        WaitForOther,
    };

    Talkable m_TargetTalkable;
    GoToTransformP m_GotoState;
    bool m_ConversationStarter;
    Talkable m_MyTalkable;
    private float m_Timer;

    /// <summary>
    /// The current phase. SetState changes it and runs each phase's entry actions once.
    /// </summary>
    private TalkState m_State = TalkState.movingToTarget;

    public AIEntity TalkTargetAi
    {
        get { return m_TargetTalkable != null ? m_TargetTalkable.GetComponent<AIEntity>() : null; }
    }

    public StateTalk(Transform _owner, Talkable _target, bool conversationStarter) : base(_owner, false, 0.0f)
    {
        if (NetworkServer.active)
        {
            // The target's network ID goes into the RPC, so _target must be non-null on the
            // server.
            m_AIEntity.CallRpcIDStateTalk(m_NID, _target.m_UID.m_NetID.Value, conversationStarter);
            m_Networked = true;
        }
        m_Layer = StateLayer.MOVEMENT;

        m_TargetTalkable = _target;
        m_MyTalkable = m_Owner.GetComponent<Talkable>();

        m_ConversationStarter = conversationStarter;

        SetTaskImportance(0.2f);
    }

    public override bool HandleMessage(Message _msg)
    {
        switch (_msg.m_Type)
        {
        case EventMessageType.ACTION_TALKER_ARRIVED :
            // Received by the waiting side. It marks itself as not the starter, so it neither
            // bribes nor sends the stop message, and it starts its own talk timer.
            m_ConversationStarter = false;
            SetState(TalkState.Talking);
            return true;

        case EventMessageType.ACTION_TALKER_STOPPED :
            SetState(TalkState.StopTalking);
            return true;

        // Only a finished talk animation ends the state; other animation names are still reported
        // as handled.
        case EventMessageType.ANIM_FINISHED :
            if (_msg.m_String == "talk")
            {
                ForceStop();
                return true;
            }
            return true;

        }
        return false;
    }

    float StartTalkAnim()
    {
        // The default animation index is 1 or 2, because the integer Random.Range excludes its
        // upper bound.
        int talk = Random.Range(1, 3);
 
        float time = AIWorld.Get().m_TalkMaxTime;
        List<int> arr = null;

        // Speakers outside civilians and resistance interrogate. Civilians chat with civilians or
        // resistance and are interrogated by anyone else. Resistance speakers, civilians whose
        // target has no AIEntity, and empty lists keep the default index and m_TalkMaxTime.
        if (m_AIEntity.m_Group != GroupID.Civs && m_AIEntity.m_Group != GroupID.Resistance)
        {
            arr = AIWorld.Get().m_CorpInterogateCivs;
            time = AIWorld.Get().m_InterogateMaxTime;
        } else if ( m_AIEntity.m_Group == GroupID.Civs)
        {
            AIEntity other = m_TargetTalkable.GetComponent<AIEntity>();
            if (other != null)
            {
                if (other.m_Group == GroupID.Civs || other.m_Group == GroupID.Resistance)
                {
                    arr = AIWorld.Get().m_CivsChat;
                }
                else
                {
                    arr = AIWorld.Get().m_CivsInterogated;
                    time = AIWorld.Get().m_InterogateMaxTime;
                }
            }
        }

        if (arr != null && arr.Count > 0)
        {
            int idx = Random.Range(0, arr.Count);
            talk = arr[idx];
        }

        m_AIEntity.SetAnimValueInt(AIEntity.m_APTalk, talk);
        return time;
    }

	public override string ExtraDebugInfo() 
	{
		string ret = "target " + m_TargetTalkable + " state " + m_State + " timer " + m_Timer + " convStarter " + m_ConversationStarter ;
		return ret;
	}

	public override void OnReplaced(State _state)
	{
        m_AIEntity.SetAnimValueInt(AIEntity.m_APTalk, 0);
	}

	public override void OnPush()
    {
        m_AIEntity.m_LastTalkTime = Time.timeSinceLevelLoad;
        // Only the starter moves, and only on the server; the other side stops where it is and
        // waits.
        if (m_ConversationStarter)
        {
            if (Manager.GetNetworkManager().IsServerActive())
            {
                PushGoTo();

                if (m_TargetTalkable != null)
                    m_TargetTalkable.StartTalking(m_MyTalkable);
            }
        }
        else
        {
            m_AIEntity.m_Locomotion.Stop();

            if (m_TargetTalkable != null)
                m_AIEntity.SetForceFacePos(m_TargetTalkable.transform.position, true);

            SetState(TalkState.WaitForOther);
            m_Timer = 50.0f;
        }

        // A missing target ends the state, whichever branch ran above.
        if (m_TargetTalkable == null)
        {
            ForceStop();
        }
    }

	protected override void DoPop()
	{
		if (!(m_AIEntity is AgentAI))
		{
			Debug.Log("Stop non agent talk state ");
		}

		m_AIEntity.m_LastTalkTime = Time.timeSinceLevelLoad;
		// Entering StopTalking from here resets the talk animation and, for the starter, tells the
		// other side to stop as well.
		if (m_State != TalkState.StopTalking)
		{
			SetState(TalkState.StopTalking);
		}
	}

	public override void OnChildComplete(State _state)
	{
		// On arrival there is a 0.1 second pause before talking, and the other side is told at
		// once, so both start at nearly the same time.
		if (m_State == TalkState.movingToTarget && _state is GoToTransformP && m_TargetTalkable != null)
		{
			SetState(TalkState.PauseBeforeTalk);
            m_Timer = 0.1f;
			m_GotoState = null;

			AIEntity other = TalkTargetAi;
			if (other != null)
			{
				other.m_Stack.HandleMessage(Message.CreateMessage(EventMessageType.ACTION_TALKER_ARRIVED, m_Owner, Vector3.zero, 0, 1, Message.AllGroups, false), false);
			}

			m_AIEntity.SetForceFacePos(m_TargetTalkable.transform.position, true);
		}
	}

	void SetState(TalkState s)
    {
        // Clients never change phase, so m_State there stays at movingToTarget.
        if (!NetworkServer.active)
        {
            return;
        }
        // Calls for the current phase are ignored, so entry actions such as the bribe and the stop
        // message happen once.
        if (m_State == s)
            return;

        m_State = s;
        if (s == TalkState.Talking)
        {
			m_Timer = StartTalkAnim();
            if (m_ConversationStarter)
            {
                BribeTarget();
            }

			m_AIEntity.SetForceFacePos(m_TargetTalkable.transform.position, true);
        } else if (s == TalkState.StopTalking)
        {
			m_AIEntity.SetAnimValueInt(AIEntity.m_APTalk, 0);

			if (m_ConversationStarter && m_TargetTalkable != null)
            {
				AIEntity other = m_TargetTalkable.GetComponent<AIEntity>();
				if (other != null)
				{
					other.m_Stack.HandleMessage(Message.CreateMessage(EventMessageType.ACTION_TALKER_STOPPED, m_Owner, Vector3.zero, 0, 1, Message.AllGroups, false), false);
				}
			}
        }
    }

    void BribeTarget()
    {
        // Only resistance speakers bribe, using the amount the target itself reports.
        if (m_AIEntity.m_Group == GroupID.Resistance && m_TargetTalkable != null)
        {
            m_TargetTalkable.Bribe(m_TargetTalkable.GetBribeAmount(), m_AIEntity);
        }
    }

	public override bool Update()
	{
        if (!NetworkServer.active)
        {
            return true;
        }

        if (m_TargetTalkable == null)
            return false;

	    // movingToTarget has no timer here; it waits for the move child to complete in
	    // OnChildComplete.
	    switch( m_State)
	    {
            case TalkState.StopTalking:
                return false;

            case TalkState.PauseBeforeTalk :
                m_Timer -= Time.deltaTime;
                if (m_Timer < 0.0f)
	            {
                    SetState(TalkState.Talking);
                }
                break;

		    case TalkState.Talking :
                m_Timer -= Time.deltaTime;
                if (m_Timer < 0.0f)
	            {
		            SetState(TalkState.StopTalking);
                }
                break;

            // If ACTION_TALKER_ARRIVED does not come within 50 seconds, the waiting side gives up
            // and the state ends.
            case TalkState.WaitForOther :
                m_Timer -= Time.deltaTime;
                if( m_Timer < 0.0f)
                {
					return false;
                }
                break;
	    }

	    return true;
	}


	void PushGoTo()
	{
        if (!NetworkServer.active)
        {
            return;
        }

        // Prevents adding a second move while one is already queued.
        if (m_State == TalkState.movingToTarget && m_GotoState == null )
        {
            if (m_TargetTalkable != null)
            {
                m_GotoState = new GoToTransformP(m_Owner, m_AIEntity.m_Locomotion, m_TargetTalkable.transform, AIWorld.Get().m_TalkDistance, 2.0f, MoveType.NONE);
                AddChild(m_GotoState, true);
            }
        }
	}
}
