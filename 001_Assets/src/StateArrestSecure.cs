/*
 * The arresting officer's side of an arrest. The state joins an arrest group, draws its weapon and
 * registers with the suspect as an arrester, then runs a child escort toward that suspect. When an
 * escort ends, it moves to the group's nearest unescorted suspect, and it stops once none remain.
 * On the server the constructor also sends an RPC so clients build a matching state, while clients
 * skip Update and only mirror it. While it runs, low-importance messages are swallowed, suspicious
 * events from other people can open a separate arrest, and a perp firing or an escort asking for a
 * kill makes Update swap this state for an attack state.
 */
using UnityEngine;
using UnityEngine.Networking;

public class StateArrestSecure : State
{
    /// <summary>
    /// Suspect currently being escorted. This entity is registered as its arrester for as long as
    /// it is held here, and the registration moves with it when OnChildComplete picks the next
    /// suspect.
    /// </summary>
    public AIEntity m_CurrentPerp;
    ArrestGroup m_ArrestGroup;
    /// <summary>
    /// The only child this state expects; OnChildComplete compares finished children against this
    /// reference.
    /// </summary>
    public StateEscortToPoint m_Escort;

    /// <summary>
    /// Set when a grouped perp fires or the escort reports a kill. Update then replaces this state
    /// with an attack state, and DoPop leaves the weapon out.
    /// </summary>
    public bool m_ForceKill;
    /// <summary>
    /// Read before GetWeaponOut is called, so DoPop only puts away a weapon that this state drew
    /// itself.
    /// </summary>
    public bool m_NoWeapon;

    public bool m_InCharge;
    /// <summary>
    /// Kill target handed up by the escort; when it is null, Update attacks m_CurrentPerp instead.
    /// </summary>
    AIEntity m_ForceKillTarget;

    public StateArrestSecure(Transform _owner, ArrestGroup _arrestGroup, AIEntity followAIE) : base(_owner)
    {
        if (NetworkServer.active)
        {
            // A missing target is sent as network id 0.
            m_AIEntity.CallRpcIDStateArrestSecure(m_NID, (followAIE != null) ? followAIE.m_UID.GetNID() : 0);
            m_Networked = true;
        } 

        m_CurrentPerp = followAIE;

        m_ArrestGroup = _arrestGroup;
        if(m_ArrestGroup != null)
        {
            m_ArrestGroup.AddArrester(m_AIEntity);
        }
        m_AIEntity.m_ArrestGroup = _arrestGroup;


        // The first escort uses a distance of 5.0, while later escorts started from
        // OnChildComplete use 4.0.
        AddChild(m_Escort = new StateEscortToPoint(m_AIEntity, followAIE, 5.0f, m_ArrestGroup), true);

        SetTaskImportance(ActionPriority.Arresting);

        m_NoWeapon = (m_AIEntity.GetWeapon() == null);
        // Mini mechs may begin an arrest unarmed without this being logged as an error.
        if (m_NoWeapon && !m_AIEntity.m_IAmAMiniMech )
        {
            LogError("started arrest with no weapon out");
        }
        m_AIEntity.GetWeaponOut(true);
        m_CurrentPerp.AddArrester(m_AIEntity);
        m_Owner.GetComponent<UIEntityInterface>().SetIcon(UIEntityInterface.IconState.arrest);

        if(followAIE.m_Group == m_AIEntity.m_Group)
        {
            LogError(m_Owner.name + " trying to arrest own group me" + m_Owner.name + " arrest: " + followAIE.name);
        }
        m_InCharge = true;

    }
    public override string ExtraDebugInfo()
    {
        return string.Empty;
    }
    /// <summary>
    /// Only a cover-combat state can evict this one; every other state is refused.
    /// </summary>
    public override bool EvictFor(State _new)
    {
        if (_new is StateCoverCombat )
        {
            return true;
        }
        return false;
    }

    public override bool HandleMessage(Message _msg)
    {
        // Without an arrest group, every message is consumed, so nothing is passed on.
        if(m_ArrestGroup == null )
        {
            if(DebugOptions.ms_DebugEnabled)
            {
                Log(GetName() + " m_ArrestGroup is null so consume message " + _msg.m_Type);
            }
            return true;
        }
        if(FindChild(typeof(StateCoverCombat), false) != null)
        {
            return true;
        }
        // Message types strictly between 10 and 20 count as suspicious events, so a value of 15
        // enters this block while 10 and 20 do not.
        if( (int)_msg.m_Type > 10 && (int)_msg.m_Type < 20) //suspicious event
        {
            UID curpin = null;
            if (_msg.m_Cause != null)
            {
                curpin = _msg.m_Cause.GetComponent<UID>();
            }

           AIEntity otherP = (curpin != null) ? curpin.GetComponent<AIEntity>() : null;


            // Only people who are not already in some arrest group are considered. STEALTH_ON is
            // left to the switch below.
            if (_msg.m_Type != EventMessageType.STEALTH_ON && otherP != null && otherP.m_ArrestGroup == null)
            {
                // While the entity ignores input or is, or is being, hijacked, suspicious events
                // are consumed without any response.
                if (m_AIEntity.m_IgnoreInput)
                {
                    return true;
                }

                if (m_AIEntity.m_UID.m_IsHijacked)
                {
                    return true;
                }
                if ((m_AIEntity.m_Flags & EntityFlags.BeingHijacked) != 0)
                {
                    return true;
                }

                if (DebugOptions.ms_DebugEnabled)
                {
                    otherP.Log(m_Owner + " is considering arrest becaus eof a message  " + _msg.m_Type);
                }

                // An ignored cause returns false, so the message goes on unhandled.
                if(curpin != null && curpin.m_IgnoreMe)
                {
                    return false;
                }

                float outImportance;
                EventResponse er = m_AIEntity.CalcSuspiciousEventResponse(_msg, out outImportance, false);
                // An arrest is started only when the response is Arrest and the cause is outside a
                // kill-on-sight area.
                if (er == EventResponse.Arrest && curpin != null && !curpin.IsInKillOnSightArea())
                {
                    bool secure = TileMap.Get().IsTileSecure(curpin.transform.position);
                    CompoundArea centre = TileMap.Get().GetCompoundArea(curpin.transform.position);
                    if (centre != null)
                    {
                        // Only a compound owned by this officer's group takes the new perp, into
                        // that area's arrest group. The current escort carries on unchanged.
                        if (centre.GetGroup() == m_AIEntity.m_Group)
                        {
                            if (DebugOptions.ms_DebugEnabled)
                            {
                                otherP.Log(m_Owner + " is  arresting us becaus eof a message  " + _msg.m_Type + " " + curpin.transform.position + " is secure " + secure);
                                Log(" get arrest (by busy statearrest) group " + curpin.transform.position
                                    + " is secure " + secure);
                            }
                            ArrestGroup newAG = centre.GetArrestGroup(curpin.transform.position, secure);
                            {
                                newAG.AddNewPerp(otherP);
                            }

                            return true;
                        }
                    }
                }
            }

        }
        // Messages below 0.6 importance are swallowed, so a value of 0.5 stops here while 0.6
        // reaches the switch.
        if(_msg.m_Importance < 0.6f )
        {
            return true;// don;t care!
        }
        switch (_msg.m_Type)
        {
            case EventMessageType.ACTION_TELL_MINIONS_TO_GUARD:
                return false;

            case EventMessageType.ACTION_ARRESTED_FINISHED:
                ForceStop();
                return false;
            case EventMessageType.BEEN_SHOT:
                {
                    ForceStop();
                    return false;
                }

            // Shots from a perp in this group set m_ForceKill, and Update acts on it on its next
            // run. Shots from anyone else are consumed without effect.
            case EventMessageType.SHOT_FIRED:
            case EventMessageType.PERSON_SHOT:
                {
                    if (m_ArrestGroup.ContainsPerp(_msg.m_Cause))
                    {
                        m_ForceKill = true;
                        return true;
                    }
                    return true;
                }
            case EventMessageType.STEALTH_ON:
                {
                    // A grouped perp going stealthy is dropped from the group and the arrest
                    // stops. STEALTH_ON from anyone else falls through to return false.
                    if (m_ArrestGroup.ContainsPerp(_msg.m_Cause))
                    {
                        m_ArrestGroup.RemovePerp(_msg.m_Cause);
                        ForceStop();
                        return false;
                    }
                }
                break;
        }
        return false;
    }
    public override void OnReplaced(State _state)
    {
        // Being replaced is logged as an error, and the escort child is stopped so it does not
        // keep running.
        LogError(GetName() + " Shouldnt Be replaced by " + _state);

        if (m_Escort != null)
        {
            m_Escort.ForceStop();
        }
    }
    public override void OnPush()
    {
        m_AIEntity.AddAnimBlend(AIEntity.m_APInCombat, 1.0f, 0.25f, 0.0f);
    }
    /// <summary>
    /// Undoes the constructor's registrations: this entity is removed as arrester from the perp and
    /// the group, and the entity's group reference is cleared.
    /// </summary>
    protected override void DoPop()
    {
        if (!m_AIEntity.IsMech())
        {
            AudioManager.Get().PlayCorpSpeech(m_Owner, CorpAudio.EndArrest);
        }

        m_CurrentPerp.RemoveArrester(m_AIEntity);
        if (m_ArrestGroup != null)
        {
            m_ArrestGroup.RemoveArrester(m_AIEntity);
        }
        m_AIEntity.m_ArrestGroup = null;
        m_AIEntity.ClearAim();
        m_AIEntity.AddAnimBlend(AIEntity.m_APInCombat, 0.0f, 0.25f, 0.0f);
        // The weapon goes away only if this state drew it and no kill is pending.
        if(!m_ForceKill && m_NoWeapon)
        {
            m_AIEntity.PutWeaponAway();
        }
    }
    public override bool OnResume(State _state)
    {
        LogError(GetName() + " resume escort needed " + _state);
        SetTaskImportance(ActionPriority.Arresting);
        return true;
    }
    public override void OnChildComplete(State _state)
    {
        
        // With no group there is nothing to continue, so child completions are ignored.
        if(m_ArrestGroup == null)
        {
            return;
        }
        if (_state == m_Escort)
        {
            if(m_Escort.m_ForceKill)
            {
                Log("Escort requests kill " + m_CurrentPerp);
                m_ForceKill = true;
                m_ForceKillTarget = m_Escort.m_ForceKillTarget;
            }
            else
            {
                // The arrester registration moves from the old perp to the new one before the new
                // escort child is pushed.
                AIEntity an = m_ArrestGroup.GetNearestAwolPerp(m_Owner.position, true);
                if (an != null)
                {
                    m_CurrentPerp.RemoveArrester(m_AIEntity);
                    m_CurrentPerp = an;
                    m_CurrentPerp.AddArrester(m_AIEntity);
                    AddChild(m_Escort = new StateEscortToPoint(m_AIEntity, an, 4.0f, m_ArrestGroup), true);
                    Log(" finished escort go get next  cop " + m_Owner.name + " target " + an.name);
                }
                else
                {
                    m_ArrestGroup.Log(m_Owner + " finished escort, no one left so return");
                    Log(" finished escort no one left so go back to previous state " + m_Owner.name);
                    // No suspects remain, so the state ends.
                    ForceStop();
                }
            }
        }
        else
        {
            Debug.LogError(" should only have Escort as child state");
        }
    }

    /// <summary>
    /// Scores a node as 1000 minus the distance, so a distance of 30 gives 970 and nearer nodes
    /// score higher. The destination and path are not used.
    /// </summary>
    public float EvalGraphNodes(Vector3 _destPos, NavMeshPath _path, float _dist)
    {
        return 1000.0f - _dist;
    }

    public override bool Update()
    {
        // Pure clients keep the state alive; only the server decides on a kill.
        if (NetworkClient.active && !NetworkServer.active)
        {
            return true;
        }

        if(m_ForceKill)
        {
            bool addedToGroup;
            // If no attack state can be created, returning false ends this state instead.
            State kill = m_AIEntity.CreateAIAttackState(m_ForceKillTarget != null ? m_ForceKillTarget : m_CurrentPerp, out addedToGroup);
            if (kill != null)
            {
                ReplaceState(kill);
                return true;
            }
            else
            {
                return false;
            }
        }
        return true;
    }
}
