/*
 * Moves an AI to its current cover node and hands over to StateInCover on arrival, with optional
 * shooting on the way. GotoCover pushes a GoToPoint and sets the cover animation state. When the
 * move ends, ChildCompleteGoto re-navigates, sleeps, or, if within 2 units, forces a facing and
 * lerps onto the node. After that, Update waits for the facing to finish and calls HasArrived,
 * which replaces this state. Update also polls ShootIfHasTarget, which may stop the move for a
 * Shoot child, and Shoot, reload and throw completions lead back to GotoCover. Only the server
 * makes these decisions; pure clients mirror networked children and only react to move completion.
 */
using UnityEngine;
using UnityEngine.Networking;

public class StateRunToCover : State
{
    /// <summary>
    /// Current move child, or null between moves. ChildCompleteGoto and OnResume rely on it being
    /// cleared when a move ends.
    /// </summary>
    GoToPoint m_Goto;

    /// <summary>
    /// Set while a reload child runs; Update does nothing else while it is non-null.
    /// </summary>
    StateReload m_StateReload;

    /// <summary>
    /// Non-null while a Shoot child is active. It blocks the stop transition, and ChildCompleteGoto
    /// then only drops the move reference.
    /// </summary>
    Shoot m_Shoot;

    MoveType m_MoveType;

    bool m_SetHalf;

    bool m_FromCover;

    bool m_HasArrived;

    /// <summary>
    /// Set after the final lerp onto the node. Update calls HasArrived once the entity's forced
    /// facing has ended.
    /// </summary>
    bool m_TurnToFace;

    /// <summary>
    /// Countdown between shoot checks in Update: 0.5 after a check made in combat, and 0.2 when the
    /// in-combat animation value is 0.9 or lower.
    /// </summary>
    float m_ShootTimer = 0;

    /// <summary>
    /// Set by HasStartedStopTransition; once true, Update makes no more shoot attempts.
    /// </summary>
    bool m_NearlyThere = false;

    /// <summary>
    /// Seconds during which Update only counts down: 10 when the node is unreachable, and 5 after
    /// too many re-navigations. In the second case m_StopAfterSleep is also set, so the state ends
    /// when the time runs out.
    /// </summary>
    float m_Sleep = 0;

    /// <summary>
    /// Set when ShootIfHasTarget chose an AOE attack. It blocks the stop transition until OnResume
    /// clears it.
    /// </summary>
    bool m_WaitForResume;

    /// <summary>
    /// While true, a move that ends more than 2 units from cover is treated as unreachable instead
    /// of re-navigated. GotoCover and NetworkAddedChild clear it.
    /// </summary>
    bool m_AlternativeAttack = false;
    
    public bool m_NoShootOnWayToCover = false;


    public bool m_DontClearCoverStateOnExit = false;
    /// <summary>
    /// Counts move completions, both re-navigations and the final approach. Example: the first move
    /// ends 3 units away (count 0, so re-navigate, count 1); the second ends 3 away (count 2); the
    /// third ends 3 away and sleeps 5 seconds, then stops.
    /// </summary>
    int m_RenavCount = 0;
    bool m_StopAfterSleep = false;

    /// <summary>
    /// A sprinting entity is never treated as coming from cover. The capsule height is 1 for a
    /// cover-to-cover run and 2 otherwise. On the server, the RPC carries the cover ID, or 0
    /// without a node.
    /// </summary>
    public StateRunToCover(AIEntity _owner, bool _fromCover, MoveType _mt) : base(_owner.transform , false, 0)
    {

        // Notify clients of this state.
        if (NetworkServer.active)
        {
            m_AIEntity.CallRpcIDRunToCover(m_NID, _fromCover, _mt, false, m_AIEntity.m_CoverNode != null ? m_AIEntity.m_CoverNode.m_CoverID : 0);
            m_Networked = true;
        }

        if( DebugOptions.ms_DebugEnabled ) 
        {
            if(_fromCover)
            {
                Log( m_Owner.name+" run cover to cover " );
            }
        }

        if(_mt == MoveType.SPRINT)
        {
            _fromCover = false;
        }
        m_MoveType = _mt;
        m_FromCover = _fromCover;
        m_HasArrived = false;

        if(_fromCover)
        {
            m_AIEntity.SetPhysicsCapsuleHeight(1f);
        }
        else
        {
            m_AIEntity.SetPhysicsCapsuleHeight(2f);
        }

        SetTaskImportance(1);

        m_WaitForResume = false;
    }

    /// <summary>
    /// Resends the construction RPC using the stored flags and the current cover ID, and only for a
    /// state already marked as networked.
    /// </summary>
    public override void RecreateState()
    {
        if(NetworkServer.active && m_Networked)
        {
            m_AIEntity.CallRpcIDRunToCover(m_NID, m_FromCover, m_MoveType, false, m_AIEntity.m_CoverNode != null ? m_AIEntity.m_CoverNode.m_CoverID : 0);
        }
    }

    /// <summary>
    /// Keeps the reference to a networked GoToPoint and resets the same animation flags GotoCover
    /// resets.
    /// </summary>
    public override void NetworkAddedChild(State _s)
    {
        if(_s is GoToPoint)
        {
            m_Goto = _s as GoToPoint;
        }

        m_AlternativeAttack = false;
        m_AIEntity.SetAnimValue( AIEntity.m_APstepOut, false );
    }

    /// <summary>
    /// Pure clients return here because moves come from the server. Without a cover node the state
    /// force-stops. The arrival radius is 0, and the cover animation state depends on whether the
    /// run started in cover.
    /// </summary>
    void GotoCover()
    {
        if(NetworkClient.active && !NetworkServer.active)
        {
            return;
        }

        if(m_AIEntity.m_CoverNode == null)
        {
            Why("GotoCOver:Cover Node is NUll");
            ForceStop(false);
            return;
        }
        m_Goto = new GoToPoint( m_Owner, m_AIEntity.m_Locomotion, m_AIEntity.m_CoverNode.transform.position, 0f, m_MoveType, false, true );
        m_AlternativeAttack = false;

        m_AIEntity.SetAnimValueInt(AIEntity.m_APcoverState, m_FromCover ? (int)Cover_State.InCoverFromInCover : (int)Cover_State.OutOfCoverToInCover);
        m_AIEntity.SetAnimValue( AIEntity.m_APstepOut, false );

        AddChild( m_Goto, true );
    }



    public override bool HandleMessage( Message _msg )
    {
        if( DebugOptions.ms_DebugEnabled )
        {
            Log( m_Owner.name +"Handle message "+_msg.m_Type );
        }
        switch( _msg.m_Type )
        {
            // Only "AnimFinished" and "InCover" are consumed; "InCover" at a half-height node
            // lowers the capsule to 1. Without a cover node, both animation messages go unhandled.
            case EventMessageType.ANIM_FINISHED:
            case EventMessageType.ANIM_EVENT:
                if (m_AIEntity.m_CoverNode == null)
                {
                    return false;
                }

                Vector3 dirToCoverDir = m_AIEntity.m_CoverNode.CalcBestCoverDir(m_Owner.transform.forward);
                if (_msg.m_String == "AnimFinished")
                {
                    return true;
                }
                else if (_msg.m_String == "InCover")
                {
                    if (m_AIEntity.m_CoverNode.IsHalfHeight())
                    {
                        m_AIEntity.SetPhysicsCapsuleHeight(1f);
                    }
                    return true;
                }
                return false;

            // Consumed only while a Shoot child exists; otherwise it breaks out and returns false.
            case EventMessageType.WEAPON_EMPTY:
                if( m_Shoot != null )
                {
                    return true;
                }
                break;

            // Reacts when the destroyed cover is the current node or there is no node: running
            // move and shoot children are stopped, then this state. A message about other cover is
            // only logged.
            case EventMessageType.COVER_DESTROYED:
                if (m_AIEntity.m_CoverNode == null || (m_AIEntity.m_CoverNode == _msg.m_Cover))
                {
                    if (DebugOptions.ms_DebugEnabled)
                    {
                        Log("cover destroyed");
                    }
                    if (m_Goto != null)
                        m_Goto.ForceStop(false);
                    if (m_Shoot != null)
                        m_Shoot.ForceStop(false);
                    Why("Cover Destroyed msg");
                    ForceStop(false);
                    return true;
                }
                else
                {
                    LogError( " Cover destroyed message for "+_msg.m_Source+"but not at that cover we are at "+m_AIEntity.m_CoverNode );
                }
                return false;

            // Force-stops but still returns false, so the message counts as unhandled.
            case EventMessageType.ACTION_STOP:
                Why("ACTION STop Msg");
                ForceStop(false);
                break;
                
            case EventMessageType.ACTION_SHOOT_AT_TRANSFORM:
                return false;
        }



        return false;
    }

    /// <summary>
    /// Keeps references to Shoot and GoToPoint children added over the network, so the completion
    /// handlers can recognise them.
    /// </summary>
    public override void OnAddNetworkedChild( State _child )
    {
        if( _child is Shoot )
        {
            if(DebugOptions.ms_DebugEnabled)
                m_AIEntity.Log(GetName() + " OnAddNetworkedChild() adds shoot", 0);
            m_Shoot = _child as Shoot;
        }

        if( _child is GoToPoint )
        {
            m_Goto = _child as GoToPoint;
            if (DebugOptions.ms_DebugEnabled)
                m_AIEntity.Log(GetName() + " OnAddNetworkedChild() adds goto", 0);
        }
    }

    public override void OnReplaced(State _state)
    {
    }    
    
    /// <summary>
    /// Registered on the server only, in OnPush. When the tracked move starts stopping, the stop
    /// transition begins unless a shot is active or an AOE attack is pending.
    /// </summary>
    void StoppingCallBack( State _stateThatSetDest )
    {
        if( _stateThatSetDest == m_Goto )
        {
            if (DebugOptions.ms_DebugEnabled)
                m_AIEntity.Log(GetName() + " StoppingCallBack() m_Shoot " + m_Shoot + " m_WaitForResume " + m_WaitForResume, 0);
            if (m_Shoot == null && !m_WaitForResume)
                HasStartedStopTransition();
        }
    }

    /// <summary>
    /// The squad action added here is removed in DoPop.
    /// </summary>
    public override void OnPush()
    {
        GotoCover();
        if( NetworkServer.active )
        {
            m_AIEntity.AddStoppingDelegate(StoppingCallBack);
        }
        SquadManager.Get().AddSquadAction(m_AIEntity.m_UID, m_AIEntity.m_SquadID, SquadActions.MOVING_TO_COVER);
    }

    protected override void DoPop()
    {
        SquadManager.Get().RemoveSquadAction(m_AIEntity.m_UID, m_AIEntity.m_SquadID, SquadActions.MOVING_TO_COVER);
        if( NetworkServer.active )
            m_AIEntity.RemoveStoppingDelegate(StoppingCallBack);
        
        if (DebugOptions.ms_DebugEnabled)
        {
            Log("StateRunToCover dopop m_HasArrived " + m_HasArrived + " m_DontClearCoverStateOnExit " + m_DontClearCoverStateOnExit);
        }
        // Without arrival, the cover animation is reset on the server. After HasArrived, the
        // values stay for StateInCover.
        if ( !m_HasArrived && NetworkServer.active )
        {
            m_AIEntity.SetAnimValueInt(AIEntity.m_APcoverState, (int)Cover_State.NotInCover);
            m_AIEntity.SetAnimValue(AIEntity.m_APstepOut, false);
        }
    }

    /// <summary>
    /// Does nothing without a cover node. Setting m_NearlyThere ends shoot attempts for the rest of
    /// the run.
    /// </summary>
    void HasStartedStopTransition()
    {
        if( m_AIEntity.m_CoverNode == null )
            return;

        m_NearlyThere = true;

        m_AIEntity.SetAnimCoverDirection(true);
    }

    void HasArrived()
    {
        // Set first so DoPop, whenever it later runs, leaves the cover animation values alone.
        m_HasArrived = true;
        // With the node gone, the state is not replaced; Update's null-node check ends it on the
        // next frame.
        if( m_AIEntity.m_CoverNode == null )
        {
            if (DebugOptions.ms_DebugEnabled)
            {
                Log(m_Owner.name + "has Arrived but Cover Destroyed");
            }
            m_AIEntity.SetAnimValueInt(AIEntity.m_APcoverState, (int)Cover_State.NotInCover);
            return;
        }
        if( m_AIEntity.m_CoverNode.IsHalfHeight() )
        {
            m_AIEntity.SetPhysicsCapsuleHeight(1f);
        }
        if( DebugOptions.ms_DebugEnabled )
        {
            Log( m_Owner.name+"has Arrived" );
        }
        Why("HasArrived: Replace State with InCover");
        ReplaceState( new StateInCover( m_AIEntity, m_AIEntity.m_AIAbilities, false) );
    }

    public override string ExtraDebugInfo()
    {
        return string.Concat(" m_Goto:", m_Goto, " m_Shoot:", m_Shoot," m_TurnToFace:",m_TurnToFace," m_HasArrived: ",m_HasArrived, " shoot timer ", m_ShootTimer);
    }

    /// <summary>
    /// Pure clients only handle move completion. On the server, children are dispatched in order:
    /// reload, move, shoot, throw. Anything else is only logged.
    /// </summary>
    public override void OnChildComplete(State _state)
    {
        if(NetworkClient.active && !NetworkServer.active)
        {
            if( _state == m_Goto || _state is GoToPoint)
            {
                ChildCompleteGoto();
            }
            return;
        }
        if (m_AIEntity.m_CoverNode == null)
        {
            Why("Cover Node is NUll");
            ForceStop(false);
            return;
        }

        if( DebugOptions.ms_DebugEnabled )
        {
            Log( GetName()+" OnChildComplete " +_state+" m_Goto:"+ m_Goto+" m_Shoot:"+m_Shoot+" m_TurnToFace:"+m_TurnToFace+" m_HasArrived: "+m_HasArrived+ " shoot timer "+ m_ShootTimer );
        }
        if( _state == m_StateReload)
        {
            m_StateReload = null;
            // After a reload, the AI shoots again if it can leave cover and finds a target;
            // otherwise it resumes the move to cover and clears its aim.
            if ((m_AIEntity.m_AIAbilities & AIAbilities.LeaveCover) == 0 || !ShootIfHasTarget())
            {
                GotoCover();
                m_AIEntity.ClearAim();
            }       
            return;
        }

        if( _state == m_Goto )
        {
            ChildCompleteGoto();
            return;
        }
        
        if (_state is Shoot)
        {
            ChildCompleteShoot(_state);
            return;
        }

        if( _state is ThrowProjectile )
        {
            if( DebugOptions.ms_DebugEnabled )
            {
                Log( GetName()+ " throw projectile completed "); 
            }
            
            GotoCover();
            return;
        }

        // Under normal circumstances child will be leave in charge of replacing with Pop or Replace.
        // Should only be expecting DestinationReached here.
        if( DebugOptions.ms_DebugEnabled )
        {
            Log( GetName()+" Failed to handle a state complete for "+_state );
        }
    }

    /// <summary>
    /// A shot that ended for reload pushes StateReload, except on pure clients. Otherwise a weapon
    /// is drawn if none is held. The AI goes back to cover when misses exceed hits (&amp;&amp;
    /// binds before ||), when it cannot leave cover, or when no new shot starts. Example: 3 missed
    /// and 1 hit returns to cover without trying to shoot. m_Shoot is cleared in every case.
    /// </summary>
    void ChildCompleteShoot(State _state)
    {
        if (DebugOptions.ms_DebugEnabled)
        {
            Log(GetName() + " shoot finished ");
        }
        Shoot finshedShoot = _state as Shoot;


        m_AIEntity.ClearAim();
        if (finshedShoot.m_Reload)
        {
            if (DebugOptions.ms_DebugEnabled)
            {
                Log(GetName() + " shoot finished for reload ");
            }
            if (NetworkClient.active == false || NetworkServer.active)
            {
                AddChild(m_StateReload = new StateReload(m_Owner, null), true);
            }
            
        }
        else
        {
            if (!finshedShoot.m_WasPopped)
            {
                LogError(m_Owner.name + " Shooting finished without pop " + GetName());
            }
            var wpn = m_AIEntity.GetWeapon();
            if(wpn == null)
            {
                m_AIEntity.GetWeaponOut(true);
                wpn = m_AIEntity.GetWeapon();
            }
            if ( wpn != null && wpn.BulletsMissed > wpn.BulletsHit || (m_AIEntity.m_AIAbilities & AIAbilities.LeaveCover) == 0 || !ShootIfHasTarget())
            {
                if (DebugOptions.ms_DebugEnabled)
                {
                    Log(GetName() + " Go to cover again ");
                }
                GotoCover();
            }
            else
            {
                if (DebugOptions.ms_DebugEnabled)
                {
                    Log(GetName() + " are we shooting now? m_Shoot:"+m_Shoot);
                }
            }
        }
        m_Shoot = null;
    }

    /// <summary>
    /// While shooting, the move was stopped for the shot, so only the reference is dropped.
    /// </summary>
    void ChildCompleteGoto()
    {
        if (m_Shoot != null)
        {
            m_Goto = null;
            return;
        }
        if (DebugOptions.ms_DebugEnabled)
        {
            Log(GetName() + " handle goto point ending m_shoot:" + m_Shoot);
        }
        m_Goto = null;
        if (m_Shoot == null && m_AIEntity.m_CoverNode != null)
        {
            Vector3 diff = m_AIEntity.m_CoverNode.transform.position - m_Owner.position;
            // Drones measure only the horizontal distance, so a height difference alone cannot
            // trigger re-navigation.
            if( m_AIEntity is FlyingDroneAI)
            {
                diff.y = 0;
            }

            float length = diff.magnitude;

            if( length > 2 )
            {
                // A failed nav or a pending AOE attack skips re-navigation and sleeps 10 seconds.
                // Otherwise it re-navigates until m_RenavCount reaches 2, then sleeps 5 seconds
                // and stops.
                if (m_AIEntity.m_Locomotion.GetNavStatus() != NavStatus.FAILED && !m_AlternativeAttack)
                {
                    if (DebugOptions.ms_DebugEnabled)
                    {
                        Log(m_Owner.name + " why are we still >2 meters away from cover DUMPSTACK" + length + " dest " + m_AIEntity.m_CoverNode.transform.position);
                    }

                    if(m_RenavCount >=2)
                    {
                        Why("renav count>2 dist" + length);

                        m_Sleep = 5;
                        m_StopAfterSleep = true;
                    }
                    else
                    {
                        GotoCover();
                        m_RenavCount++;
                        return;
                    }
                }
                else
                {
                    // can't get there! stop trying.
                    m_Sleep = 10;
                }                

                return;
            }
            m_RenavCount++;

            // On the server the AI turns to the best cover direction at rate 360 and lerps onto
            // the node over 0.1, which Update later turns into HasArrived.
            if( NetworkServer.active )
            {
                Vector3 finalDir = m_AIEntity.m_CoverNode.CalcBestCoverDir(m_Owner.transform.forward);
                m_AIEntity.SetForceFaceDir(finalDir, 360);
                m_TurnToFace = true;
                m_AIEntity.LerpToPos(m_AIEntity.m_CoverNode.transform.position, 0.1f, true);
            }
        }
    }

    /// <summary>
    /// Clears the AOE wait. After a thrown projectile or a melee attack, the move restarts if none
    /// is running. It always returns true.
    /// </summary>
    public override bool OnResume(State _state)
    {

        m_WaitForResume = false;
        if ( _state is ThrowProjectile )
        {
            if (DebugOptions.ms_DebugEnabled)
            {
                Log(GetName() + " throw projectile OnResume gotocover ");
            }
            if (m_Goto == null)
                GotoCover();
            return true;
        }
        if ( _state is StateMeleeAttack)
        {
            if (DebugOptions.ms_DebugEnabled)
            {
                Log(GetName() + " throw projectile OnResume gotocover ");
            }
            if (m_Goto == null)
                GotoCover();
            return true;
        }

        return true;
    }
    

    
    /// <summary>
    /// Returns true when an attack was started. It refuses on pure clients, while reloading or
    /// suppressed, when m_NoShootOnWayToCover is set, below 0.5 health percentage, without a node,
    /// or within 5 units of cover. AOE is evaluated before gun fire; choosing it returns true
    /// without adding a Shoot.
    /// </summary>
    bool ShootIfHasTarget()
    {
        if (NetworkClient.active && !NetworkServer.active)
        {
            return false;
        }
        if ( (m_AIEntity.m_Flags & EntityFlags.Reloading) != 0 )
        {
            return false;
        }

        if( m_AIEntity.IsSuppressed() )
        {
            return false;
        }

        if( m_NoShootOnWayToCover )
        {
            return false;
        }
        if( m_Owner.GetComponent<Health>().GetHealthPercentage() < 0.5f)
        {
            return false;
        }

        if (m_AIEntity.m_CoverNode == null)
        {
            LogError(" run to Cover, but covernode = null " + GetName());
            return false;
        }
        Vector3 dirToCov = m_AIEntity.m_CoverNode.transform.position - m_Owner.position;
        float dist = dirToCov.magnitude;

        if( dist < 5f )
        {
            return false;
        }
        if ( m_AIEntity.EvaluateAOEAttack() )
        {
            m_WaitForResume = true;
            m_AlternativeAttack = true;
            return true;
        }

        if (FindChild(typeof(Shoot), true) == null)
        { 
            if( m_AIEntity.GetWeapon() != null )
            {
                AIEntity target;
                AIEntity targetEntity = m_AIEntity.GetTarget(m_AIEntity.transform.position, m_AIEntity.GetWeapon().Get_range(), 50f, out target);
                if (targetEntity != null)
                {
                    // The hit stats are cleared so ChildCompleteShoot compares misses and hits for
                    // this burst only. The cover animation is set to 0 and the move is stopped for
                    // the shot.
                    AddChild(m_Shoot = new Shoot(m_Owner, targetEntity.transform, m_AIEntity.GetWeapon(), true, 0, m_AIEntity.GetWeaponBurstTime(), 0, true), true);
                    m_AIEntity.GetWeapon().ClearHitStats();
                    m_AIEntity.SetAnimValueInt(AIEntity.m_APcoverState, 0);

                    if (m_Goto != null)
                    {
                        m_Goto.ForceStop(false);
                    }
                    return true;
                }
            }
        }
        return false;
    }

    public override bool Update()
    {
        // While the move child has children of its own, nothing else runs.
        if (m_Goto != null && m_Goto.HasChildren())
            return true;

        if (NetworkClient.active && !NetworkServer.active)
        {
            return true;
        }

        // Example: m_Sleep = 5 with m_StopAfterSleep set returns false after about 5 seconds of
        // frames. Without the stop flag, Update carries on, and the idle check below restarts the
        // move.
        if (m_Sleep > 0.0f)
        {
            SetDebugText(" sleep while nav failed " + m_Sleep);
            m_Sleep -= Time.deltaTime;
            if(m_Sleep <= 0.0f && m_StopAfterSleep)
            {
                return false;
            }
            return true;
        }

        // cancel thinking.
        // If forced to stop movement we just drop to the ground, not good.
        if (m_AIEntity.m_CoverNode == null)
        {
            Why("Cover Node is NUll");
            return false;
        }

        if( m_StateReload != null )
        {
            return true;
        }

        // restart
        if( !HasChildren() && !m_TurnToFace && !m_HasArrived)
        {
            // Only when no child runs, no final turn is pending and the AI has not arrived, for
            // example after a sleep.
            GotoCover();
        }

        VelleZo.DrawTransform( m_Owner, 1.0f, DebugLineType.Cover );
        m_ShootTimer -= Time.deltaTime;
        // Shooting is only tried before the stop transition, with no active shot, and for entities
        // with the LeaveCover ability.
        if( m_ShootTimer < 0.0f && !m_NearlyThere && m_Shoot == null && (m_AIEntity.m_AIAbilities & AIAbilities.LeaveCover)!= 0 )
        {
            if( m_AIEntity.GetAnimValueFloat(AIEntity.m_APInCombat) > 0.9f)
            { 
                ShootIfHasTarget();
                m_ShootTimer = 0.5f;
            }
            else
            {
                m_ShootTimer = 0.2f;
            }
        }
        
        // The final turn is done once the entity no longer forces its facing.
        if( ( m_TurnToFace && !m_HasArrived && !m_AIEntity.m_ForceFaceDir ))
        {
            if( DebugOptions.ms_DebugEnabled )
            {
                Log(" call  HasArrived");
            }
            HasArrived();
        }
        
        // Latches once the nav has succeeded and under 5 units remain.
        if (m_Goto != null && m_AIEntity.m_Locomotion.GetNavStatus() == NavStatus.SUCCESS  && m_AIEntity.m_Locomotion.RemainingDistance() < 5.0f && !m_SetHalf )
        {
            m_SetHalf = true;
        }

        return true;
    }
}
