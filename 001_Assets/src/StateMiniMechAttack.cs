/*
 * Runs a mini mech's leap-on attack as a state machine that moves, jumps, rides the target, is
 * knocked off and finally destroys itself. While moving, a GoToTransform child brings it within
 * jumping distance; the server then asks the target to accept the attack before StartJump begins
 * the leap. The jump slides the owner toward the target's attach bone, parents it to that bone,
 * and tells the target's StateAttackedByMiniMech the jump is done. After 9 s attached it is
 * knocked off to a point behind the target, and 10 s later it deals fatal damage to itself.
 */
using UnityEngine;
using UnityEngine.Networking;

public class StateMiniMechAttack : State
{
    private enum AttackState
    {
        moving, // Moving towards the target
        jumping,
        attacking,
        knockedoff,
        death, // Once we are both dead, blow up.
    }

    private Transform m_Target;
    private AIEntity m_TargetAIEntity;
    /// <summary>
    /// Transform the mech leaps onto and rides. It is the target's own transform unless the
    /// target's AIEntity names a mini mech attach bone.
    /// </summary>
    private Transform m_TargetJumpToBone;
    private INavAgent m_INavAgent;
    /// <summary>
    /// Range in metres used by IsInRange; PushGoTo stops 0.5 m short of it.
    /// </summary>
    private float m_JumpingDistance = 3;
    /// <summary>
    /// Durations in seconds of the jump slide and the knock-off slide.
    /// </summary>
    private float m_JumpTime = 0.2f;
    private float m_KnockedOffTime = 0.2f;
    private float m_KnockedOffDistance = 1;

    private float m_Timer;
    /// <summary>
    /// m_JumpPos holds the start of whichever slide is running, jump or knock-off; m_KnockOffPos is
    /// the end of the knock-off slide.
    /// </summary>
    private Vector3 m_KnockOffPos;
    private Vector3 m_JumpPos;
    private AttackState m_State;
    private float m_DeathTimer;
    private GoToTransform m_Goto;

    public bool m_Popped;

    /// <summary>
    /// On the server, announces the state to clients with the target's network id and marks it
    /// networked. It then picks the attach bone.
    /// </summary>
    public StateMiniMechAttack(Transform _owner, INavAgent _agent, Transform _target)
        : base(_owner, false, 0)
    {

        if (NetworkServer.active)
        {
            m_AIEntity.CallRpcIDStateMiniMechAttack(m_NID, (_target != null) ? _target.GetComponent<NetworkIdentity>().netId.Value : 0);
            m_Networked = true;
        }

        m_INavAgent = _agent;
        m_Target = _target;

        if (DebugOptions.ms_DebugEnabled)
        {
            Log("StateMiniMechAttack " + _target.name);
        }

        m_TargetJumpToBone = m_Target;
        m_TargetAIEntity = _target.GetComponent<AIEntity>();
        if (m_TargetAIEntity != null && m_TargetAIEntity.m_BoneMiniMechAttack != null)
        {
            m_TargetJumpToBone = m_TargetAIEntity.m_BoneMiniMechAttack;
        }
        
	}

    /// <summary>
    /// Plays the attack sound on the Attack animation event and consumes only that message.
    /// </summary>
    public override bool HandleMessage(Message _msg)
    {
        if (DebugOptions.ms_DebugEnabled)
        {
            Log( GetName() + " gets message " + _msg.m_Type + "  from " + _msg.m_Cause  );
        }

        if (_msg.m_Type == EventMessageType.ANIM_EVENT &&
            _msg.m_String == "Attack")
        {
            SECTR_AudioSystem.Play((m_AIEntity as MiniMechAI).m_MiniMechAttack, m_Owner, Vector3.zero, false);
            return true;
        }

        return false;
    }

    public override void OnForceStop()
    {
        
    }
    public override void OnReplaced(State _state)
    {
        
    }
    public override void OnPush()
    {
        if (DebugOptions.ms_DebugEnabled)
        {
            Log( "PUSH: StateMiniMechAttack");
        }
    }

    /// <summary>
    /// Sends the cancel notification only if the mech has left the moving phase, that is, once a
    /// jump has started.
    /// </summary>
    protected override void DoPop()
    {
        m_Popped = true;
        if (m_State != AttackState.moving)
        {
            m_AIEntity.CallBackAIEvents(AIEventNotification.CancelMiniMeckAttack);
        }
    }

    public override void OnChildComplete(State _state)
    {
        if (_state == m_Goto)
        {
            m_Goto = null;
        }
    }

    /// <summary>
    /// Stops at m_JumpingDistance - 0.5 = 2.5 m, inside the 3 m that IsInRange needs, so arriving
    /// lets MovingLogic start the jump.
    /// </summary>
    private void PushGoTo()
    {
        AddChild(m_Goto = new GoToTransform(m_Owner, m_INavAgent, m_Target, m_JumpingDistance - 0.5f, 2.0f, Vector3.zero, MoveType.RUN, false), true);
    }

    /// <summary>
    /// Succeeds only from the moving phase and only if the target accepts through
    /// AttackedByMiniMech. The server then sends the start position to clients. Locomotion and root
    /// motion stop, the collider is disabled, and the task importance is raised to IgnoreAllElse.
    /// </summary>
    private bool StartJump()
    {
        if (m_State == AttackState.moving)
        {
            if (m_TargetAIEntity.AttackedByMiniMech(m_AIEntity))
            {
                if (NetworkServer.active)
                {
                    m_AIEntity.CallRpcIDUpdateMiniMechAttackStartAttack(m_NID, m_AIEntity.transform.position);
                }

                Log( " pushed attackedByMiniMech onto target " + m_TargetAIEntity + " play jump anim");
                m_AIEntity.SetAnimTrigger(AIEntity.m_APJump);
                m_AIEntity.m_Locomotion.ForceStop();
                m_AIEntity.SetRootMotion(false);

                SetTaskImportance(ActionPriority.IgnoreAllElse);

                m_State = AttackState.jumping;
                m_Owner.GetComponent<Collider>().enabled = false;
                m_JumpPos = m_Owner.position;
                m_Timer = 0;

                SECTR_AudioSystem.Play((m_AIEntity as MiniMechAI).m_MiniMechJump, m_Owner, Vector3.zero, false);

                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns false to end the state when there is no attach bone, or, while moving, when the
    /// target is gone, dead or ignored. Otherwise it runs the current phase's logic.
    /// </summary>
    public override bool Update()
    {
        if (m_TargetJumpToBone == null)
        {
            return false; // nothing to do
        }
        if (DebugOptions.ms_DebugEnabled)
        {
            DEBUG_text.SetText(DebugPage.State, m_Owner, "m_State: " + m_State, true);
        }

        switch (m_State)
        {
            case AttackState.moving:
                if (m_TargetAIEntity == null || m_TargetAIEntity.m_Dead || m_TargetAIEntity.m_IgnoreMe)
                {
                    return false;
                }

                MovingLogic();
                break;

            case AttackState.jumping:
                JumpingLogic();
                break;

            case AttackState.attacking:
                AttackingLogic();
                break;

            case AttackState.knockedoff:
                KnockedOffLogic();
                break;

            case AttackState.death:
                DeathLogic();
                break;

            default:
                return false;
        }

        return true; // keep going.
    }

    /// <summary>
    /// Waits while a child move runs. Once in range, only the server tries the jump, and it retries
    /// every frame until the target accepts.
    /// </summary>
    private void MovingLogic()
    {
        if (!HasChildren())
        {
            if (IsInRange())
            {
                if (NetworkServer.active)
                {
                    if (!StartJump())
                    {
                        // try again to start the jump.
                    }
                }
            }
            else
            {
                PushGoTo();
            }
        }
    }

    /// <summary>
    /// The slide covers only 75% of the gap to the bone, and the owner snaps onto the bone on the
    /// last frame. Example: start (0,0,0), bone (0,2,2), jump time 0.2 s. At 0.1 s the owner is at
    /// (0,0.75,0.75), and it moves to (0,2,2) once the timer reaches 0.2 s.
    /// </summary>
    private void JumpingLogic()
    {
        m_Timer += Time.deltaTime;
        float percentDone = Mathf.Clamp01(m_Timer / m_JumpTime);
        Vector3 offsetJumpUp = (m_TargetJumpToBone.position - m_JumpPos) * 0.75f;
        if (percentDone >= 0.999f)
        {
            if (DebugOptions.ms_DebugEnabled)
            {
                Log( " JumpingLogic StateMiniMechAttack  parent:" + m_Owner.parent);
            }

            // The parent check makes the attach step run once, even though percentDone stays at 1
            // on later frames.
            if (m_Owner.parent != m_TargetJumpToBone)
            {
                m_AIEntity.SetRootMotion(false);
                m_Owner.parent = m_TargetJumpToBone;
                m_Owner.position = m_TargetJumpToBone.position;
                m_Owner.localRotation = m_TargetJumpToBone.localRotation;
                m_State = AttackState.attacking;

                m_Timer = 0;

                StateAttackedByMiniMech attackedState = (StateAttackedByMiniMech)m_TargetAIEntity.m_Stack.Find(typeof(StateAttackedByMiniMech), false);
                if (attackedState == null)
                {
                    VelleZo.LogError("StateMiniMech, JumpingLogic: Somehow the target is nolonger being attacked.");
                }
                else
                {
                    attackedState.MechHasFinishedJump();
                }
            }
        }
        else
        {
            Vector3 oldPos = m_Owner.position;
            m_Owner.position = m_JumpPos + offsetJumpUp * percentDone;
            AIWorld.Get().MoveAIFrom(m_AIEntity.m_UID, oldPos);
        }
    }

    /// <summary>
    /// Rides the target for 9 s, then is knocked off.
    /// </summary>
    private void AttackingLogic()
    {
        m_Timer += Time.deltaTime;
        if (m_Timer >= 9)
        {
            m_Timer = 0;
            KnockedOff();
        }
    }
    /// <summary>
    /// Detaches the mech and computes where it lands: 1 m behind the target, along the target's
    /// forward rotated -30 degrees about the vertical axis. Being public, it can be called before
    /// AttackingLogic's 9 s run out.
    /// </summary>
    public void KnockedOff()
    {
        Log( " KnockedOff StateMiniMechAttack target:" + m_TargetAIEntity );

        m_AIEntity.SetAnimTrigger(AIEntity.m_APKnockoff);

        m_State = AttackState.knockedoff;
        m_JumpPos = m_Owner.position;

        m_Owner.parent = null;

        //calculate a position behind the target, turned 30 degrees, to lerp to
        Vector3 dirToRotate = Quaternion.AngleAxis(-30, Vector3.up) * m_TargetAIEntity.transform.forward;
        m_KnockOffPos = m_TargetAIEntity.transform.position - (dirToRotate * m_KnockedOffDistance);

        VelleZo.DrawLineP(m_JumpPos, m_KnockOffPos, Color.green, DebugLineType.NONE, 5.0f);

        Vector3 lookDir = m_Owner.transform.forward * 10;
        lookDir.y = m_Owner.transform.position.y;
        m_Owner.transform.LookAt(lookDir, Vector3.up);
    }

    /// <summary>
    /// Slides in a straight line from the detach point to m_KnockOffPos. Clamp01 returns exactly 1
    /// once the timer reaches m_KnockedOffTime, so the equality check does switch to death.
    /// </summary>
    private void KnockedOffLogic()
    {
        m_Timer += Time.deltaTime;
        float percentDone = Mathf.Clamp01(m_Timer / m_KnockedOffTime);
        m_Owner.position = m_JumpPos + (m_KnockOffPos - m_JumpPos) * percentDone;
        if (percentDone == 1)
        {
            m_State = AttackState.death;
        }
    }

    /// <summary>
    /// Counts up to 10 s, then applies 1000 fatal damage to the mech itself. The timer then resets,
    /// so the damage repeats every 10 s while the state keeps running.
    /// </summary>
    private void DeathLogic()
    {
        Log( " DeathLogic StateMiniMechAttack target:" + m_TargetAIEntity );

        if (m_DeathTimer < 10)
        {
            m_DeathTimer += Time.deltaTime;
        }
        if (m_DeathTimer >= 10)
        {
            m_DeathTimer = 0;
            Health health = m_AIEntity.GetComponent<Health>();
            health.Do_damage(new Damage_data(WeaponAmmoType.fatal,
                                    1000, 0.0f,
                                    m_Owner, 0.0f, 0.0f, Vector3.up,
                                    m_AIEntity.m_UID),
                            true);
        }
    }

    public void OnPoppedCallback(State _state)
    {
    }

    private bool IsInRange()
    {
        return ((m_Owner.position - m_Target.position).magnitude < m_JumpingDistance);
    }

    /// <summary>
    /// Other states can be pushed only while moving.
    /// </summary>
    public override bool CanPushState(State s)
    {
        if (m_State == AttackState.moving)
        {
			return true;
        }
		return false;

    }

    /// <summary>
    /// Starts the attack from a given position: stops the move child, teleports to _pos, then runs
    /// the same StartJump checks. Returns whether the jump began.
    /// </summary>
    internal bool StartNetAttack(Vector3 _pos)
    {
        if (DebugOptions.ms_DebugEnabled)
        {
            Log( "StartNetAttack " + _pos);
        }

        if (m_Goto != null)
        {
            m_Goto.ForceStop( false );
        }

        m_AIEntity.ImplementTeleport(_pos, false);

        if (!StartJump())
        {
            return false;
        }

        return true;
    }
}
