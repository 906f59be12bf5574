/*
 * An upper-body state that, on the server or host, looks for targets about once a second. It picks
 * the nearest one, and if that target is closer than the weapon's GetRange it adds a Shoot child
 * aimed at it. The current target is tracked through kill and despawn callbacks that clear it.
 * When the Shoot child finishes, the state sends a reload RPC if the shot flagged one, then
 * searches again at once. Pure clients do nothing in Update or OnChildComplete and treat every
 * message except animation and pre-shoot events as handled.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class StateAquireTarget : State
{
    /// <summary>
    /// Accumulates frame time; once it passes one second a search runs and the timer resets.
    /// </summary>
    float m_Timer = 0.0f;

    public Weapon m_Weapon;

    public AIEntity m_Target;

    /// <summary>
    /// Set to 0.5 when an empty weapon needs reloading; at 60 frames per second it runs out after
    /// about 30 updates, and the server then sends the reload RPC.
    /// </summary>
    public float m_ReloadTimer;
    public bool m_StayLockedOnTargetWhenShooting;
    /// <summary>
    /// The Shoot child currently running, matched in OnChildComplete to detect the end of a shot.
    /// </summary>
    Shoot m_Shoot;

    public StateAquireTarget(Transform _owner, Weapon _weapon, bool _stayLockedOnTargetWhenShooting)
        : base(_owner, true)
    {
        if (NetworkServer.active)
        {
            m_AIEntity.CallRpcIDStateAquireTarget(m_NID, _stayLockedOnTargetWhenShooting, _weapon != null ? _weapon.GetWeaponType() : WeaponType.INVALID_WEAPON);
            m_Networked = true;
        }

        m_StayLockedOnTargetWhenShooting = _stayLockedOnTargetWhenShooting;

        m_Layer = StateLayer.UPPERBODY;

        m_Weapon = _weapon;
    }

    public override void RecreateState()
    {
        if (NetworkServer.active && m_Networked )
        {
            m_AIEntity.CallRpcIDStateAquireTarget(m_NID, m_StayLockedOnTargetWhenShooting, m_Weapon != null ? m_Weapon.GetWeaponType() : WeaponType.INVALID_WEAPON);
        }
    }

    public override bool HandleMessage(Message _msg)
    {
        // Pure clients swallow everything except animation and pre-shoot events, so those messages
        // never reach other handlers there.
        if (!NetworkServer.active && NetworkClient.active &&
            _msg.m_Type != EventMessageType.ANIM_EVENT && _msg.m_Type != EventMessageType.ACTION_START_PRESHOOT)
        {
            return true;
        }

        switch (_msg.m_Type)
        {
            case EventMessageType.WEAPON_EMPTY:
                {
                    Log("Reload message");
                    if (m_Weapon.NeedsReloading())
                    {
                        _msg.m_Handled++;
                        m_ReloadTimer = 0.5f;
                        return true;
                    }
                }
                break;
            case EventMessageType.ACTION_MECH_STOP_AND_SHOOT:
                // Left unhandled here, so the message moves on to later siblings and then to the
                // ancestors.
                return false;      
        }
        return false;
    }

    public override void OnReplaced(State _state)
    {

    }

    public override void OnPush()
    {
        // Importance 1.2 is set on push and again on resume; OnPop restores the stored value.
        SetTaskImportance(1.2f);
    }

    protected override void DoPop()
    {
        // Drops the callbacks registered in SearchForTarget so that a target outliving this state
        // no longer calls back into it.
        if (m_Target != null)
        {
            m_Target.UnRegisterEventCallback(AIEventNotification.Killed, AIEntityEventCallbackDelegate);
            m_Target.UnRegisterEventCallback(AIEventNotification.Despawn, AIEntityEventCallbackDelegate);
        }
    }

    public override bool OnResume(State _state)
    {
        SetTaskImportance(1.2f);
        return true;
    }

    public override void OnChildComplete(State _state)
    {
        if (NetworkClient.active && !NetworkServer.active)
        {
            return;
        }

        if (_state == m_Shoot)
        {
            if (m_Shoot.m_Reload && NetworkServer.active)
            {
                m_AIEntity.CallRpcReloadClip(m_NID, false, m_Weapon.GetWeaponType());
            }
            m_Shoot = null;
        }

        SearchForTarget();
    }

    public void ChangeTarget(AIEntity _newTarget)
    {
        // Retargets a running Shoot child, if any, before recording the new target.
        if (m_Shoot != null)
        {
            m_Shoot.ChangeTarget(_newTarget.transform);
        }
        m_Target = _newTarget;
    }

    public static AIEntity GetNearestToGroup(Vector3 _pos, List<AIEntity> _list)
    {
        // Linear scan for the smallest distance; a tie keeps the earlier entry, and an empty list
        // returns null.
        float fBestDist = float.MaxValue;
        AIEntity entBest = null;
        for (int idx = 0; idx < _list.Count; idx++)
        {
            AIEntity ent = _list[idx];
            float dist = (ent.transform.position - _pos).magnitude;
            if (dist < fBestDist)
            {
                fBestDist = dist;
                entBest = ent;
            }
        }

        return entBest;
    }

    void AIEntityEventCallbackDelegate(AIEntity _target, AIEventNotification _event)
    {
        // Clears the target only if it is the current one, but always unregisters from the sender.
        if (m_Target == _target)
            m_Target = null;
        _target.UnRegisterEventCallback(AIEventNotification.Killed, AIEntityEventCallbackDelegate);
        _target.UnRegisterEventCallback(AIEventNotification.Despawn, AIEntityEventCallbackDelegate);
    }

    bool SearchForTarget()
    {
        if (m_Weapon == null)
            return false;

        List<AIEntity> List = m_AIEntity.GetTargetList(m_Owner.position,
            m_Weapon.Get_range(), 50f, null, false);
        if (List.Count > 0)
        {
            AIEntity target = GetNearestToGroup(m_Owner.position, List);

            // The stop-and-shoot message goes to the owner's own entity before the target and its
            // callbacks are switched.
            Message m = Message.CreateMessageCause(EventMessageType.ACTION_MECH_STOP_AND_SHOOT, m_Owner.transform, target.transform, 0.0f,
                ActionPriority.MsgMax, 0, false);
            m_AIEntity.HandleMessage(m);
            m.free();

            if (m_Target != null)
            {
                m_Target.UnRegisterEventCallback(AIEventNotification.Killed, AIEntityEventCallbackDelegate);
                m_Target.UnRegisterEventCallback(AIEventNotification.Despawn, AIEntityEventCallbackDelegate);
            }

            m_Target = target;

            if (m_Target != null)
            {
                m_Target.RegisterEventCallback(AIEventNotification.Killed, AIEntityEventCallbackDelegate);
                m_Target.RegisterEventCallback(AIEventNotification.Despawn, AIEntityEventCallbackDelegate);
            }
            float distance = (target.transform.position - m_Owner.position).magnitude;

            if (distance < m_Weapon.GetRange())
            {
                // The locked variant aims at a position captured now, while the other variant is
                // given the target's transform.
                if (m_StayLockedOnTargetWhenShooting)
                {
                    AddChild(m_Shoot = new Shoot(m_Owner, target.transform.position, m_Weapon, true, 0f, 5, 0));
                }
                else
                {
                    AddChild(m_Shoot = new Shoot(m_Owner, target.transform, m_Weapon, true, 0f, 5, 0));
                }
            }

            // Returns true whenever any target was listed, even if it was too far away for a Shoot
            // child to be added.
            return true;
        }
        return false;
    }

    public override bool Update()
    {
        if (NetworkClient.active && !NetworkServer.active)
        {
            return true;
        }

        // Searching pauses while a child such as Shoot is running, or while the owner is dead or
        // unconscious.
        if (HasChildren() || m_AIEntity.m_Dead || !m_AIEntity.m_Concious )
        {
            return true;
        }

        if (m_ReloadTimer > 0.0f)
        {
            m_ReloadTimer -= Time.deltaTime;
            if (m_ReloadTimer <= 0.0f && NetworkServer.active)
            {
                m_AIEntity.CallRpcReloadClip(m_NID, false, m_Weapon.GetWeaponType());
            }
        }

        
        m_Timer += Time.deltaTime;
        if (m_Timer > 1.0f)
        {
            // If no weapon was given, it is fetched from the entity at the first search; until
            // then SearchForTarget returns false.
            if (m_Weapon == null)
            {
                m_Weapon = m_AIEntity.GetWeapon();
            }
            m_Timer = 0.0f;
            SearchForTarget();
        }

        return true;
    }
}
