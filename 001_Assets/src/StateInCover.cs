/*
 * Keeps an AI entity in its cover node: it runs once-per-second decisions to pop out and shoot,
 * reload, revive a nearby ally or move to better cover, and it reacts to order and damage
 * messages. Shooting, pop-out and reload run as child states, and while any child exists Update
 * does nothing. OnChildComplete then restores the cover animation and may start a stored forced
 * shot again. Forced targets and the cover penalty persist across ticks in fields. On a
 * client-only peer, Update, FindBetterCover and OnChildComplete return early; the server announces
 * the state through an RPC.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;


public class StateInCover : State
{
    public GroupID                  m_EnemyGroupID;
    /// <summary>
    /// Ally currently being revived; set by a nearby revive request, ticked in Update and cleared
    /// when the ally dies or is conscious again.
    /// </summary>
    Health                          m_ReviveTarget = null;
    /// <summary>
    /// Starts at a random value between 0 and 1 so entities entering cover together do not all run
    /// their one-second checks on the same frame.
    /// </summary>
    float                           m_Timer = 0.0f; // timer for nonframe coherent queries
    /// <summary>
    /// Grows by 10 each time FindBetterCover picks the current node again and resets to 0 on a
    /// pop-out toward the cover side; above 100 Update returns false.
    /// </summary>
    float                           m_CurrentCoverPenalty;
    /// <summary>
    /// Nonzero cover animation state saved before a direct shot zeroes it, and restored when that
    /// StateCoverShoot child completes.
    /// </summary>
    int                             m_AnimCoverStatePrev = 0;
    /// <summary>
    /// Counts consecutive ticks with no shot taken; from the second one FindBetterCover runs
    /// without the bravery roll.
    /// </summary>
    int                             m_FindBetterCoverCounter = 0;
    /// <summary>
    /// Transform the entity was ordered to shoot. m_TargetIsPos chooses between it and
    /// m_ForceTargetPos when a forced shot is started again after a reload.
    /// </summary>
    Transform                       m_ForceTarget = null;
    Vector3                         m_ForceTargetPos;
    bool                            m_TargetIsPos = false;
    /// <summary>
    /// Set by ACTION_STOP so BEEN_SHOT no longer returns fire; cleared by the next shoot order.
    /// </summary>
    bool                            m_ActionStopped = false;
    /// <summary>
    /// Read by DoPop to keep the animator's cover state on exit; carried to other peers through
    /// GetExitInfo and UseExitInfo.
    /// </summary>
    public bool                     m_DontClearCoverStateOnExit = false;

    public StateInCover( AIEntity _owner, AIAbilities _abilities, bool _liveUpdate ) : base(_owner.transform, false, 0.0f)
    {
        // The server sends the state to clients with the current cover ID, or 0 without a node. A
        // client building it from live data only resets the cover direction animation.
        if (NetworkServer.active) {
            m_AIEntity.CallRpcIDStateInCover( m_NID, _abilities, ( (m_AIEntity.m_CoverNode!= null) ? m_AIEntity.m_CoverNode.m_CoverID : 0 ), false );
            m_Networked = true;
        } else if (_liveUpdate) {
            m_AIEntity.SetAnimCoverDirection( false ); 
        }
        m_DontClearCoverStateOnExit = false; // ver5.2 .. we can exit and have animation stay in cover state itll blend visibly otherwise

        if ( DebugOptions.ms_DebugEnabled ) {
            Log( " StateInCover() set m_DontClearCoverStateOnExit " + m_DontClearCoverStateOnExit );
        }

        m_AIEntity.m_AIAbilities = _abilities;

        m_Layer = StateLayer.MOVEMENT;
        // The squad's primary enemy group is looked up once, at construction.
        m_EnemyGroupID = SquadManager.Get().GetSquadPrimaryEnemyGroup( m_AIEntity.m_SquadID );

        m_Timer = Random.Range( 0.0f, 1.0f );
        m_CurrentCoverPenalty = 0.0f;
    }

    public override void RecreateState()
    {
        // Resends the same RPC with its last argument true, only for states that were networked at
        // construction.
        if (NetworkServer.active && m_Networked) {
            // will recreate our m_coverdirection and wontChangeDirection
	        m_AIEntity.CallRpcIDStateInCover( m_NID, m_AIEntity.m_AIAbilities, ( (m_AIEntity.m_CoverNode!= null) ? m_AIEntity.m_CoverNode.m_CoverID : 0 ), true );
        }
    }

    /// <summary>
    /// Pops any active children without completion handling so the next Update, seeing no children,
    /// begins reviving. A source without a Health component leaves the previous revive target
    /// unchanged.
    /// </summary>
    private void ChangeReviveTarget( Transform _target )
    {
        PopChildren(false);
        Health tgtHealth = _target.GetComponent<Health>();
        if ( tgtHealth != null )
        {
            m_ReviveTarget = tgtHealth;
        }
    }

    /// <summary>
    /// Returns true when the message is consumed here. COVER_DESTROYED, DRAW_FIRE_STOP, unlisted
    /// types and revive requests from 3 units or farther return false.
    /// </summary>
    public override bool HandleMessage(Message _msg)
    {
        switch (_msg.m_Type)
        {
        case EventMessageType.ACTION_STOP:
            {
                // Both forced targets are cleared too, so a later reload does not start a pop-out
                // again.
                m_ActionStopped = true;

                m_TargetIsPos = false;
                m_ForceTarget = null;

                return true;
            }
        case EventMessageType.ACTION_REVIVE:
        case EventMessageType.ACTION_REVIVE_SPRINT:
            {
                float dist = ( _msg.m_Source.position - m_Owner.position ).magnitude;
                UnityEngine.Debug.Log("check revive while in cover dist: "+dist);
                // Revive requests are taken only from sources under 3 units away, so a request
                // from 5 units returns false.
                if ( dist < 3.0f )
                {
                    ChangeReviveTarget( _msg.m_Source );
                    return true;
                }
                return false;
            }
        case EventMessageType.BEEN_SHOT:
            {
                // BEEN_SHOT is always consumed. Return fire starts only when not stopped, no child
                // is active and a weapon is held.
                if ( m_ActionStopped ) // if action stopped dont return fire
                    return true;

                if ( HasChildren() == false )
                {
                    if ( m_AIEntity.GetWeapon() != null )
                    {
                        Log(m_Owner.name + " went into return shoot so force" + _msg.m_Source.name +" "+ Time.timeSinceLevelLoad);
                        PopOut(_msg.m_Source);
                        return true;
                    }
                }
                Log( "ignore shoot at transform");
                return true;
            }
        case EventMessageType.ACTION_SHOOT_AT_POS:
            {
                m_ReviveTarget = null;
                m_ActionStopped = false;

                // The position is stored before popping out so OnChildComplete can start the shot
                // again after a reload.
                m_ForceTargetPos = _msg.m_Pos;

                m_TargetIsPos = true;

                if (HasChildren() == false)
                {
                    PopOutShootPos(_msg.m_Pos);
                }
                else // check if the new force target is in the direction of our cover because if not then we should pop to the other side
                {
                    // An active child is kept unless the new position lies outside the cover's
                    // forward side; then it is popped and a new pop-out or direct shot starts.
                    if (IsTargetInCoverDirection(m_ForceTargetPos) == false)
                    {
                        PopChildren();
                        PopOutShootPos(_msg.m_Pos);
                    }
                }

                return true;
            }

        case EventMessageType.DRAW_FIRE_STOP:
            {
                m_ForceTarget = null;
                // Leaves the switch and reaches the final return false.
                break;
            }
        case EventMessageType.DRAW_FIRE:
        case EventMessageType.ACTION_SHOOT_AT_TRANSFORM:
            {
                m_ReviveTarget = null;
                m_ActionStopped = false;

                if( m_ForceTarget == m_Owner )
                {
                    Debug.LogError(" targetting ourselves"+m_Owner, m_Owner );
                }

                m_ForceTarget = _msg.m_Source;

                m_TargetIsPos = false;

                // While a pop-out child runs, only the stored target is changed and the running
                // pop-out is left as it is.
                if (FindChild(typeof(StatePopOutOfCover)) != null)
                    return true;

                m_AIEntity.GetWeaponOut(true);

                if( HasChildren() == false )
                {
                    // this means we popped out without checking direction we need to adjust our position
                    Log(GetName()+" Consider shoot at transform No Children popOut");
                    Log(m_Owner.name + " went into FORCE shoot" + _msg.m_Source.name +" " +Time.timeSinceLevelLoad);
                    PopOut(_msg.m_Source, true);
                }
                else
                {
                    // With a child running and the target behind the cover, the entity leaves
                    // cover and switches to StateGotoAndKill on the target.
                    if (IsTargetInCoverDirection(m_ForceTarget.position) == false)
                    {
                        Log(GetName() + " Cover is wrong side so just leave cover and go kill");
                        PopChildren();
                        ReplaceState(new StateGotoAndKill(m_Owner, m_ForceTarget.GetComponent<UID>(), false, !m_AIEntity.m_IsControllable));
                    }
                }
                return true;
            }
        case EventMessageType.WEAPON_EMPTY:
            {
                // Incremented before reloading to mark that this state acted on the message.
                _msg.m_Handled++;
                Reload();
                return true;
            }
        case EventMessageType.COVER_DESTROYED:
            {
                // Stops the state and still returns false, so the message is reported as not
                // consumed.
                ForceStop(false);
                return false;
            }
        default:
            {
                return false;
            }
        }

        return false;
    }

    public override void OnReplaced(State _state)
    {
    }

    public override void OnPush()
    {
        // Takes the next node of a stored cover path, if any, and replaces this state with a run
        // to it.
        if (!CheckNextCoverNav())
        {
        }
    }

    protected override void DoPop()
    {
        // Unless a peer asked to keep it, the cover animation state is reset with a delay;
        // step-out and root motion are always restored.
        if (m_DontClearCoverStateOnExit == false) {
            // ver 5.2 ppl complained that popping to another cover takes you down to idle for a bit 
            m_AIEntity.SetDelayedAnimValueInt( AIEntity.m_APcoverState, 0 );
        }
        m_AIEntity.SetAnimValue(AIEntity.m_APstepOut, false, false);
        m_AIEntity.SetRootMotion(true, false);
    }

    public override ExtraExitInfo GetExitInfo()
    {
        ExtraExitInfo exitInfo = new ExtraExitInfo();

        // Carries m_DontClearCoverStateOnExit to the matching state on another peer, where
        // UseExitInfo copies it back.
        exitInfo.m_ExtraBool = m_DontClearCoverStateOnExit;

        if ( DebugOptions.ms_DebugEnabled ) {
            Log( "StateInCOver SET network m_DontClearCoverStateOnExit "+exitInfo.m_ExtraBool );
        }

        return exitInfo;
    }

    public override void UseExitInfo( ExtraExitInfo _exitInfo )
    {
        if ( DebugOptions.ms_DebugEnabled ) {
            Log( "StateInCOver Use network m_DontClearCoverStateOnExit "+_exitInfo.m_ExtraBool );
        }
        m_DontClearCoverStateOnExit = _exitInfo.m_ExtraBool;
    }

    /// <summary>
    /// On resume the entity must still have a cover node within 1 unit, or the state is stopped. It
    /// returns true in every case.
    /// </summary>
    public override bool OnResume( State _state )
    {
        if (DebugOptions.ms_DebugEnabled)
        {
            Log(m_Owner.name + " On Resume " + _state + " cn "+m_AIEntity.m_CoverNode );
        }
        
        if (m_AIEntity.m_CoverNode == null) {
            if (DebugOptions.ms_DebugEnabled) {
                LogError( GetName() + "  OnResume has invalid coverNode"  );
            }
			ForceStop(false);
			return true;
		}
        
        if ( Utils.Dist( m_Owner, m_AIEntity.m_CoverNode.transform.position ) > 1.0f )
        {
            float dist = Utils.Dist( m_Owner, m_AIEntity.m_CoverNode.transform.position );

            if ( DebugOptions.ms_DebugEnabled )
            {
                LogError(m_Owner.name + " Slide to " + m_AIEntity.m_CoverNode.transform.position + 
                          " from " + m_Owner.position + " dist " + dist );
            }
            
            ForceStop(false);
			return true;
        }
        return true;
    }

    /// <summary>
    /// Only entities whose name contains the world's debug name get here. A point 10 units beyond
    /// the nearest last-seen enemy within 50 units, at a random angle from -70 to 70 degrees, is
    /// searched for cover within 7 units. The first node that covers from the enemy and lies over 5
    /// units from it is passed to CoverNode.NavigateFlanking. Every path returns null.
    /// </summary>
    public List<CoverNode> LookForFlanking()
    {
        // 1. look for free cover in direction and distance 

        if ( m_AIEntity.m_CoverNode == null )
            return null;

        // debug specific
        if ( m_Owner.name.Contains( AIWorld.Get().m_DebugName ) == false  )
            return null;

        // Results are indexed from 0, and only the first entry is used.
        List<LastSeenInfo> lsInfo = FactionManager.GetFaction( m_AIEntity.m_Group ).GetLastSeenNearestEnemyPositionList( m_AIEntity.transform.position, 50.0f, 180.0f );

        if ( lsInfo != null && lsInfo.Count > 0 )
        {
            Vector3 dirToEnemy = lsInfo[0].m_LastSeenPos - m_Owner.position;
            dirToEnemy.Normalize();
            
            float flankAngle = ( Random.value * 140.0f - 70.0f );
            
            Quaternion flankingRot = Quaternion.Euler( 0, flankAngle , 0 );

            dirToEnemy = flankingRot * dirToEnemy;
            
            Vector3 seekPos = lsInfo[0].m_LastSeenPos + dirToEnemy * 10.0f;
            
            VelleZo.DrawCircleP( seekPos, 7.0f, Color.green, DebugLineType.Flanking, 5.0f );
            VelleZo.DrawCircleP( lsInfo[0].m_LastSeenPos, 1.0f, Color.red, DebugLineType.Flanking, 5.0f );
            
            List<CoverNode> nodes = CoverManager.m_Spatial.Find( seekPos, 0.0f, 7.0f, null );
            if ( nodes != null && nodes.Count > 0 )
            {
                for ( int cn = 0; cn < nodes.Count; ++cn ) 
                {
                    if ( nodes[cn].ProvidesGoodCoverFromEnemyAt( lsInfo[0].m_LastSeenPos ) )
                    {
                        if ( ( nodes[cn].transform.position - lsInfo[0].m_LastSeenPos ).magnitude > /*min_dist*/5 )
                        {
                            CoverNode coverNode = nodes[cn];
                            VelleZo.DrawCircleP( coverNode.transform.position, 1.0f, Color.green, DebugLineType.Flanking, 5.0f );
                            CoverNode.NavigateFlanking(m_AIEntity.m_CoverNode, coverNode, AIWorld.Get().m_FlankRadius, m_AIEntity.m_Group );
                            return null;
                        }
                    }
                }
            }
            else
            {
                VelleZo.DrawCircle( seekPos, 5.0f, Color.red, DebugLineType.Flanking );
            }
        }

        return null;
    }
    
    /// <summary>
    /// Consumes the first node of m_AIEntity.m_CoverPath. The path is set to null once emptied, so
    /// FindBetterCover sees no path and may search for flanking again.
    /// </summary>
    bool CheckNextCoverNav()
    {
        if ( m_AIEntity.m_CoverPath != null && m_AIEntity.m_CoverPath.Count > 0 )
        {
            CoverNode changeToNode = m_AIEntity.m_CoverPath[0];
            m_AIEntity.m_CoverPath.RemoveAt( 0 );

            if ( m_AIEntity.m_CoverPath.Count == 0 ) {
                m_AIEntity.m_CoverPath = null;
            }
            
            bool halfHeight = false;
            // Half height is read from the node being left, before ChangeCoverNode replaces it,
            // and passed to StateRunToCover.
            if ( m_AIEntity.m_CoverNode != null && m_AIEntity.m_CoverNode.IsHalfHeight() ) {
                halfHeight = true;
            }
            m_AIEntity.ChangeCoverNode( changeToNode, false ); // don't call we are constructing a new cover state from within this one
            ReplaceState( new StateRunToCover(m_AIEntity, halfHeight, MoveType.RUN ) );

            return true;
        }
        return false;
    }

    /// <summary>
    /// Tries a stored path first, then a flanking path when an enemy was seen under 10 seconds ago,
    /// then the best cover toward the last-seen enemy.
    /// </summary>
    private void FindBetterCover()
    {
        if ( NetworkClient.active && !NetworkServer.active ) { // gameobject client copy is allowed to create states
            return;
        }

        if ( CheckNextCoverNav() == true)
        {
            return;
        }

        // find another cover that gets us to the last place someone was alerted
        LastSeenInfo lsinfo = FactionManager.GetFaction( m_AIEntity.m_Group ).GetLastSeenNearestEnemyInfo( m_Owner.position, 60.0f + (m_AIEntity.m_Stats.m_Dedication*10), 50.0f + (m_AIEntity.m_Stats.m_Dedication*20) );

        // 100 stands for no sighting at all; lsAge is only logged.
        float lsAge = 100.0f;
        if ( lsinfo != null )
        {
            lsAge = Time.timeSinceLevelLoad - lsinfo.m_LastSeenTime;
            if ( DebugOptions.ms_DebugEnabled ) {
                Log( " FindBetterCover last Known info "+  lsinfo.m_DebugUID + " lastSeen age " + lsAge + " lastSeen pos " + lsinfo.m_LastSeenPos);
            }
        } 

        // if i have a cover and there is no flanking, find back up flanking path
        if ( lsinfo != null && m_AIEntity.m_CoverPath == null && 
             m_AIEntity.m_CoverNode != null &&  Time.timeSinceLevelLoad - lsinfo.m_LastSeenTime < 10.0f )
        {
            m_AIEntity.m_CoverPath = LookForFlanking();
            if (CheckNextCoverNav() == true)
            {
                return;
            }
        }

        if ( lsinfo != null )
        {
            Vector3 lastSeenPos =  lsinfo.m_LastSeenPos;
            float distToLastInfo = ( lastSeenPos - m_Owner.transform.position ).magnitude;  
            if ( DebugOptions.ms_DebugEnabled ) 
            {
                Log( " in cover ID:"+m_AIEntity.m_CoverNode.m_CoverID+ " dist to nearest " + distToLastInfo );
            }

            CoverNode best = null;
            // The search radius is the distance to the last sighting minus 1. The penalty and
            // whether the owner's tile is secure are passed in with it.
            m_AIEntity.GetCover( distToLastInfo - 1.0f, out best, m_AIEntity.m_CoverNode, m_CurrentCoverPenalty, TileMap.Get().IsTileSecure( m_Owner.position ) );

            // found the same best, then dont go to another
            if ( best == m_AIEntity.m_CoverNode )
            {
                // Each time the current node is chosen again, the penalty rises by 10. After 11
                // such rounds it passes 100 and Update returns false.
                m_CurrentCoverPenalty += 10.0f; // add on more priority to the next one we expect to change to
            }
            else if ( best != null ) // add some more desperation into the equation for today
            {
                bool halfHeight = false;
                if ( m_AIEntity.m_CoverNode != null && m_AIEntity.m_CoverNode.IsHalfHeight() ) {
                    halfHeight = true;
                }
                m_AIEntity.ChangeCoverNode( best, false );
                ReplaceState( new StateRunToCover( m_AIEntity, halfHeight, MoveType.RUN ) );
            }
        }
    }

    /// <summary>
    /// Runs when a child state ends. It snaps the entity back onto its cover node if within 1 unit
    /// and stops the state otherwise. Then it decides by the child's type whether to reload, clear
    /// the forced targets or shoot again.
    /// </summary>
    public override void OnChildComplete( State _state )
    {
        if (NetworkClient.active && !NetworkServer.active) { // gameobject client copy is allowed to create states
            return;
        }

        if ( m_AIEntity.m_CoverNode != null ) {
            if ( Utils.Dist( m_Owner, m_AIEntity.m_CoverNode.transform.position ) > 1.0f )
            {
                float dist = Utils.Dist( m_Owner, m_AIEntity.m_CoverNode.transform.position );
                if (DebugOptions.ms_DebugEnabled)
                {
                    LogError(m_Owner.name + " Slide to " + m_AIEntity.m_CoverNode.transform.position + 
                              " from " + m_Owner.position + " dist " + dist );
                }
                ForceStop(false);
                return;
            }
            // Pop-out and shooting may have moved the entity slightly, so it is eased back to the
            // node.
            m_AIEntity.LerpToPos( m_AIEntity.m_CoverNode.transform.position, 0.1f );
        }

        if (DebugOptions.ms_DebugEnabled) {
            Log(m_Owner.name + " child completed " + _state );
        }

        if ( _state is StateCoverShoot )
        {
            StateCoverShoot scs = _state as StateCoverShoot;
            if ( scs.m_Reload ) {
                Reload();
            }
            else
            {
                m_ForceTarget = null;
                m_TargetIsPos = false;
            }
            if (DebugOptions.ms_DebugEnabled) {
                Log(m_Owner.name + "return to this cover state m_AnimCoverStatePrev " +m_AnimCoverStatePrev);
            }
            // Restores the cover animation saved by PopOut or PopOutShootPos before they zeroed it
            // for a direct shot.
            m_AIEntity.SetAnimValueInt( AIEntity.m_APcoverState, m_AnimCoverStatePrev, true);
        }
        else if ( _state is StatePopOutOfCover )
        {
            StatePopOutOfCover spoc = _state as StatePopOutOfCover;
            if ( spoc.m_Reload ) {
                Reload();
            }
            else
            {
                // ok we finished shooting or whathaveyou so reset forcing
                m_ForceTarget = null;
                m_TargetIsPos = false;
            }
        }
        else if ( _state is StateReload )
        {
            // if we were doing a forced shoot at a transform or position then retain this.
            if ( m_AIEntity.m_CoverNode != null && m_ReviveTarget == null )
            {
                // A forced shot that ended in a reload is started again on the stored position or
                // transform, except while reviving.
                if (m_TargetIsPos)
                {
                    PopOutShootPos( m_ForceTargetPos, true);
        } else {
                    if (m_ForceTarget != null)
                    {
                        PopOut( m_ForceTarget, true );
                }
            }
        }
    }
    }

    /// <summary>
    /// Suppressed entities do not pop out. A target outside the cover's forward side is shot
    /// directly via StateCoverShoot with the cover animation cleared; otherwise a
    /// StatePopOutOfCover child is added.
    /// </summary>
    public void PopOut( Transform _target, bool keepShootingTarget = false )
    {
        if (m_AIEntity.IsSuppressed())
        {
            return;
        }

        if (DebugOptions.ms_DebugEnabled && _target == m_Owner) {
            LogError(GetName() + " trying to shoot self");
        }

        if (IsTargetInCoverDirection(_target.position) == false)
        {
            // only do shooting adjustment on target direis so we don't keep overwrite previous value
            int coverAiAnimState = m_AIEntity.GetAnimValueInt(AIEntity.m_APcoverState);
            // A zero state is not saved, so a second direct shot does not overwrite the saved
            // cover state with 0.
            if (coverAiAnimState != 0) {
               m_AnimCoverStatePrev = coverAiAnimState;
            }
            if (DebugOptions.ms_DebugEnabled)
            {
                Log(GetName() + "Not In Cover DIrection so set coverState to none");
            }
            m_AIEntity.SetAnimValueInt(AIEntity.m_APcoverState, 0, true);

            AddChild( new StateCoverShoot( m_AIEntity, _target ), true);
            return;
        }

        // Popping out toward the cover side shows the node still works, so its penalty is reset.
        m_CurrentCoverPenalty = 0.0f;

        StatePopOutOfCover popOutState;

        if (_target != null)
            popOutState = new StatePopOutOfCover(m_AIEntity, true, _target.transform.position);
        else
            popOutState = new StatePopOutOfCover(m_AIEntity, false, Vector3.zero);

        AddChild( popOutState, true);

        // The target is handed over after AddChild.
        if (_target != null)
            popOutState.ForceTarget(_target);
    }

    /// <summary>
    /// Same as PopOut but for a world position, with the direct shot made via StateCoverShoot with
    /// a null transform.
    /// </summary>
    void PopOutShootPos( Vector3 _pos, bool keepShootingTarget = false )
    {
        if (m_AIEntity.IsSuppressed())
        {
            return;
        }

        if ( IsTargetInCoverDirection( _pos ) == false )
        {
            // only do shooting adjustment on target direis so we don't keep overwrite previous value
            int coverAiAnimState = m_AIEntity.GetAnimValueInt( AIEntity.m_APcoverState );
            if (coverAiAnimState != 0) {
                m_AnimCoverStatePrev = coverAiAnimState;
            }
            m_AIEntity.SetAnimValueInt(AIEntity.m_APcoverState, 0, true);

            AddChild( new StateCoverShoot( m_AIEntity, null, _pos, true ), true );
            return;
        }

        m_CurrentCoverPenalty = 0.0f; 
        StatePopOutOfCover popOutState;

        popOutState = new StatePopOutOfCover(m_AIEntity, true, _pos);
        AddChild( popOutState, true);

        popOutState.ForceTargetPos( _pos );
    }

    /// <summary>
    /// True only when the target lies more than about 84 degrees from straight behind, where the
    /// dot product of the target direction and the cover forward is above 0.1. A target exactly to
    /// the side gives 0 and counts as wrong side; none is returned without a cover node.
    /// </summary>
    bool IsTargetInCoverDirection( Vector3 _pos )
    {
        if ( m_AIEntity.m_CoverNode == null ) {
            return false;
        }

        Vector3 dirToEnemy = ( _pos - m_Owner.position );
        dirToEnemy.Normalize();

        float dirDot = Vector3.Dot( dirToEnemy, m_AIEntity.m_CoverNode.transform.forward );

        if (DebugOptions.ms_DebugEnabled) {
            Log("IsTargetInCoverDirection dot " + dirDot + " >0.1 is true" );
        }

        if ( dirDot > 0.1f )
        {
            return true;
        }

        return false;
    }
    
    public override string ExtraDebugInfo()
    {
        return " find cover counter " + m_FindBetterCoverCounter + " m_Timer "+m_Timer;
    }

    /// <summary>
    /// Does nothing on a client-only peer or while a child runs. Revives every frame. Once per
    /// second it makes the reinforce decision and then chooses among an area attack, a pop-out shot
    /// and a cover change.
    /// </summary>
    public override bool Update()
    {
        if (NetworkClient.active && !NetworkServer.active) {
           // do nothing
            return true;
        }

        if ( HasChildren() )
            return true;

        if ( m_ReviveTarget != null ) {
            // Revive progress is applied each frame until the target dies or regains
            // consciousness.
            m_ReviveTarget.Do_revive( m_AIEntity.GetReviveSpeed() );

            if ( m_ReviveTarget.is_alive == false || m_ReviveTarget.is_concious == true )
                m_ReviveTarget = null;
        }

		if ( m_AIEntity.m_CoverNode == null ) {
			return false;
		}
        
        // Queued commands take priority: the coroutine is started and Update returns false.
        if (m_AIEntity.HasQueuedCommands()) {
            m_AIEntity.StartCoroutine(m_AIEntity.CoroutinePoppedLast());
            return false;
        }

        if ( DebugOptions.ms_DebugEnabled ) {
            VelleZo.DrawTransform( m_Owner, 1.0f, DebugLineType.Cover );
            VelleZo.ScreenLog("action", " shooting " + SquadManager.Get().GetActionCount( m_AIEntity.m_SquadID, SquadActions.SHOOTING) );
            VelleZo.ScreenLog("action", "debug: "+SquadManager.Get().GetDebugActions( m_Owner.GetComponent<UID>() ) );
        }

        m_Timer += Time.deltaTime;
        if ( m_Timer < 1.0f )
            return true;
        m_Timer = 0.0f;

        StateCall.MakeAIDecision( m_AIEntity, CallType.REINFORCE );

        // sanity check - if we've been popped out of cover and kicked here with no cover then dont shoot and retry cover search
        
        if ( m_AIEntity.m_CoverNode == null )
        {
            if (DebugOptions.ms_DebugEnabled) {
                LogError(" Cover Node is null find cover  " + GetName() );
            }
            FindBetterCover();
        }

        // The once-per-second checks need the Shoot or FindBetterCover ability and an entity that
        // is not hijacked.
        if ( ( m_AIEntity.m_AIAbilities & (AIAbilities.Shoot|AIAbilities.FindBetterCover ) ) != 0  
             && !m_AIEntity.m_UID.m_IsHijacked )
        {
            // if entity was forced to shoot a transform dont keep going into a dead target
            if ( m_ForceTarget != null && m_ForceTarget.GetComponent<UID>() != null && m_ForceTarget.GetComponent<UID>().m_IgnoreMe ) {
                m_ForceTarget = null;
            }
            
            // check if we need some aoeAttack we wont do reload or other things
            if ( m_AIEntity.EvaluateAOEAttack() )
            {
                m_AIEntity.SetAnimValueInt(AIEntity.m_APcoverState, 0, true);
                m_AIEntity.SetAnimValue(AIEntity.m_APstepOut, true, false);
                return true;
            }

            // search for best shoot target...

            // we only care for weapons shooting if we are in cover/in the open
            // if we are doing some other stepout behaviour we dont need to make another popout call
            if ( m_AIEntity.GetWeapon() != null && FindChild( typeof( StatePopOutOfCover ) ) == null )
            {
                AIEntity bestTarget = null;
                AIEntity bestShotFromCover = null;
                Vector3 bestShotFromOrigin = m_Owner.position;
                bool doNotLOScheck = false;

                // Full-height cover shoots from its step-out position; half-height cover searches
                // from where the entity stands.
                if ( m_AIEntity.m_CoverNode.IsHalfHeight() == false  )
                {
                    bestShotFromOrigin = m_AIEntity.m_CoverNode.GetStepOutPos();
                }

                // A cap on squad members shooting at once: with progression 0.5, 2 + (int)1.5
                // gives 3, so targets are sought only while fewer than 3 are shooting.
                if ( SquadManager.Get().GetActionCount( m_AIEntity.m_SquadID, SquadActions.SHOOTING ) < 2 + (int)( 3* ProgressionManager.progression ) )
                {
                    bestShotFromCover = m_AIEntity.GetTarget( bestShotFromOrigin, m_AIEntity.GetWeapon().Get_range(), 50.0f, out bestTarget ); // search within our entities bestTarget_range and bestWeaponStage
                    VelleZo.DrawSphereP( bestShotFromOrigin, 0.2f, Color.red, DebugLineType.Cover, 5.0f);
                    if ( bestShotFromCover == null )
                    {
                        // The second lookup runs when the first finds nothing and passes true as
                        // its last argument; doNotLOScheck marks targets found this way.
                        bestShotFromCover = m_AIEntity.GetTarget( bestShotFromOrigin, m_AIEntity.GetWeapon().Get_range(), 50.0f, out bestTarget, null, true );
                        doNotLOScheck = true;
                    }
                }

                float badShotChance = UnityEngine.Random.value;
                // Targets from the second lookup are taken only when the random roll is above 0.1,
                // about 9 times in 10.
                if ( bestShotFromCover != null && ( doNotLOScheck == false || badShotChance > 0.1f ) ) {
                    if ( DebugOptions.ms_DebugEnabled ) {
                        Log( " bestShotFromCover " + bestShotFromCover + " why " + bestShotFromCover.m_UID.m_WhereTargetCameFrom );
                    }

                    // DEV DEBUG
                    VelleZo.DrawLine( m_AIEntity.m_CoverNode.GetStepOutPos(), bestShotFromCover.transform.position, Color.red, DebugLineType.Cover );
                    PopOut( bestShotFromCover.transform );
                }
                else // dont do anyfurther popping out to pick shots
                {
                    m_FindBetterCoverCounter++;
                    
                    // Cover is changed only while the squad's moving-to-cover count is at most one
                    // more than its shooting count.
                    if ( ( m_AIEntity.m_AIAbilities & AIAbilities.FindBetterCover ) != 0 && ( SquadManager.Get().GetActionCount( m_AIEntity.m_SquadID, SquadActions.MOVING_TO_COVER ) <= 1 + SquadManager.Get().GetActionCount( m_AIEntity.m_SquadID, SquadActions.SHOOTING ) ) )
                    {
                        // The average of two random values makes bravery a chance of moving:
                        // bravery 0.5 gives about 50% and bravery 0.25 about 12.5%. From the
                        // second shotless tick, the move happens without the roll.
                        if ( m_FindBetterCoverCounter > 1 || 
                            ( ( UnityEngine.Random.value + UnityEngine.Random.value ) * 0.5f ) < m_AIEntity.m_Stats.m_Bravery )
                        {
                            m_FindBetterCoverCounter = 0;
                            FindBetterCover();
                        }
                    }
                }
            }
        }
        
        // The cover penalty is above 100 only after repeated rounds in which FindBetterCover chose
        // the current node again.
        if ( m_CurrentCoverPenalty > 100.0f )
            return false;

        return true;
    }

    void Reload()
    {
        // Reloading runs as a child, so Update waits until it finishes; OnChildComplete may then
        // start the forced shot again.
        AddChild( new StateReload(m_Owner, null), true);
    }
}
