/*
 * Moves an AI to a downed Health target and revives it. OnPush adds a GoToPoint with arrival
 * radius 1.5. When that move completes in range, PushGoto puts the weapon away and crouches, and
 * Update then calls Do_revive each frame until the target is no longer alive and unconscious.
 * Revive messages can redirect it to another target partway through, and a KnockedBack event
 * force-stops it. DoPop undoes the crouch, redraws the weapon if one was held at construction, and
 * unregisters the event callback.
 */
using UnityEngine;
using UnityEngine.Networking;

public class StateReviveTarget : State
{
    Health m_Target;

    /// <summary>
    /// Weapon held at construction; DoPop only draws a weapon again when this is non-null.
    /// </summary>
    Weapon m_Weapon;

    bool m_Sprint;

    /// <summary>
    /// Current move child, or null while crouched at the target. ChangeTarget uses it to decide
    /// between rerouting and standing up.
    /// </summary>
    GoToPoint m_Goto;

    public StateReviveTarget(Transform _owner, Health healthTarget, bool _sprint)
        : base(_owner, false, 0)
    {
        // Notify clients of this state.
        if (NetworkServer.active)
        {
            // Clients receive the target's NID, or 0 when there is no target.
            m_AIEntity.CallRpcIDStateReviveTarget(m_NID, healthTarget == null ? 0 : healthTarget.GetComponent<UID>().GetNID(), _sprint);
            m_Networked = true;
        }

        m_Layer = StateLayer.MOVEMENT;

        m_Target = healthTarget;
        m_Weapon = m_AIEntity.GetWeapon();

        m_Sprint = _sprint;


        // Registered only for KnockedBack and removed in DoPop. The callback ignores which event
        // arrived and always force-stops.
        m_AIEntity.RegisterEventCallback(AIEventNotification.KnockedBack, AIEntityEventCallback);
        
    }

    public void AIEntityEventCallback(AIEntity _target, AIEventNotification _event)
    {
        ForceStop(false);
    }

    /// <summary>
    /// Ignores sources without Health and the current target. A running move is rerouted to the new
    /// position. With no children at all, the entity is crouched and reviving, so it stands and
    /// starts a new move.
    /// </summary>
    void ChangeTarget(Transform _target)
    {
        var health = _target.GetComponent<Health>();

        if (health != null && health != m_Target)
        {
            m_Target = health;
            if (m_Goto != null)
            {
                m_Goto.UpdateDestination(_target.transform.position);
            }
            else if (!HasChildren())
            {
                // Already crouched at the previous target: stand up and move to the new one.
                m_AIEntity.ResetPhysicsCapsule();
                m_AIEntity.SetAnimValue(AIEntity.m_APCrouch, false);
                m_AIEntity.SetAnimValue(AIEntity.m_APPDAInteract, false);
                PushGoto();
            }
        }
    }

    public override bool HandleMessage(Message _msg)
    {
        switch (_msg.m_Type)
        {
            case EventMessageType.ACTION_REVIVE:
                ChangeTarget(_msg.m_Source);
                return true;

            // Behaves like ACTION_REVIVE, and also switches both the entity and any running move
            // to sprint. Returning true marks the message as consumed.
            case EventMessageType.ACTION_REVIVE_SPRINT:
                Debug.LogError("change to sprint");
                ChangeTarget(_msg.m_Source);
                m_AIEntity.SetMoveType(MoveType.SPRINT);
                if (m_Goto != null)
                {
                    m_Goto.UpdateMoveType(MoveType.SPRINT);
                }
                return true;
            
            default:
                return false;
        }
    }

    public override void OnReplaced(State _state)
    {
    }

    public override void OnPush()
    {
        PushGoto();

        SetTaskImportance(ActionPriority.Reviving);


    }


    /// <summary>
    /// Undoes the crouch pose and capsule set by PushGoto, whether or not the revive finished.
    /// </summary>
    protected override void DoPop()
    {
        m_AIEntity.ResetPhysicsCapsule();
        m_AIEntity.SetAnimValue(AIEntity.m_APCrouch, false);
        m_AIEntity.SetAnimValue(AIEntity.m_APPDAInteract, false);
        if (!SrNetworkManager.RemoteClient && m_Weapon != null)
        {
            m_AIEntity.GetWeaponOut(true);
        }
        m_AIEntity.UnRegisterEventCallback(AIEventNotification.KnockedBack, AIEntityEventCallback);
    }

    public override bool OnResume(State _state)
    {
        SetTaskImportance(ActionPriority.Reviving);
        return true;
    }


    /// <summary>
    /// Clears m_Goto when the finished child is the move, then lets PushGoto decide whether to move
    /// again or start reviving.
    /// </summary>
    public override void OnChildComplete(State _state)
    {
        if (_state == m_Goto)
        {
            m_Goto = null;
        }

        PushGoto(_state);
    }

    bool PushGoto(State _state = null)
    {
        if( !m_Target )
        {
            return false;
        }

        // A new move starts on the first push (no state) or when a GoToPoint ended out of range.
        // Any other case, including a non-GoToPoint child, falls through to the crouched revive
        // pose and returns false.
        if( _state == null || (_state != null && _state.GetType() == typeof(GoToPoint) && !((GoToPoint)_state).IsInRange()))
        {
            AddChild( m_Goto = new GoToPoint( m_Owner, m_AIEntity.m_Locomotion, m_Target.transform.position, 1.5f, m_Sprint?MoveType.SPRINT:MoveType.RUN, false, false ), true );
            return true; 
        }
        m_AIEntity.PutWeaponAway(false, false);
        m_AIEntity.SetPhysicsCapsuleCrouch();
        m_AIEntity.SetAnimValue(AIEntity.m_APCrouch, true);
        m_AIEntity.SetAnimValue(AIEntity.m_APPDAInteract, true);
        return false;
    }


    /// <summary>
    /// While any child runs, the state waits. `if (m_Target)` uses Unity's destroyed-object check.
    /// The state keeps going only while the target is alive and unconscious, so it ends once the
    /// target is revived or dies, or at once with no target.
    /// </summary>
    public override bool Update()
    {
        if ( HasChildren() )
        {
            return true;
        }

        if( m_Target )
        { 
            m_Target.Do_revive(m_AIEntity.GetReviveSpeed());
            return m_Target.is_alive && !m_Target.is_concious;
        }
        return false;
    }


}
