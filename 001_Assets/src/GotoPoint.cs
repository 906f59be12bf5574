using System;
using UnityEngine;
using UnityEngine.Networking;

public class GoToPoint :State, ILoadSaveState
{

	public class SaveStateGotoPoint : SaveStatesBase
	{
		public Vector3 m_Dest;
		public float m_DestRange;
		public bool m_ignoreNavMesh;
		public bool m_StopOnExit;
		public MoveType m_MoveType;
		public bool m_EndOnStopping;

		public SaveStateGotoPoint()
		{
			
		}

		public SaveStateGotoPoint( GoToPoint parent )
		{
			m_Dest = parent.m_Dest;
			m_DestRange = parent.m_DestRange;
			m_ignoreNavMesh = parent.m_ignoreNavMesh;
			m_StopOnExit = parent.m_StopOnExit;
			m_MoveType = parent.m_MoveType;
			m_EndOnStopping = parent.m_EndOnStopping;
		}

		public override State CreateState( AIEntity _aie )
		{
			// m_EndOnStopping is saved and copied into the new state after construction.
			GoToPoint gotoPoint = new GoToPoint( _aie.transform, _aie.m_Locomotion, m_Dest, m_DestRange, m_MoveType, m_ignoreNavMesh );
			gotoPoint.m_StopOnExit = m_StopOnExit;
			gotoPoint.m_EndOnStopping = m_EndOnStopping;
			return gotoPoint;
		}
	}


	private const float TimePeriodForCheapUpdateDest = 3.0f;

	private INavAgent m_NavMeshAgent;
	public Vector3 m_Dest;
	public float m_DestRange;
	private float m_FaceDirWithin = 0.999f;
	private Vector3 m_FaceDir;
	private bool m_WantFace;
	private bool m_WantFaceActive;
	public MoveType m_MoveType;
	private float m_Suspicion;
	private bool m_Stopping;
	private string m_DebugWhy;
	public bool m_EndOnStopping = false;
	public bool m_StopOnExit = true;//stop nav agent when this state is popped if this is on - e.g. we dont stop on exit for handing for example
	private bool m_ignoreNavMesh = false;
	private bool m_DidNav = false;
	public bool m_ForcedExit = false;

	private int m_Retry;
	private Vector3 m_PreSampleDest;
	private Vector3 m_DestAfterBI;	//were waiting for we wont change nav till we doneF
	private float m_LastUpdateDest;

	public GoToPoint( Transform _owner, INavAgent _agent, Vector3 _pos, float _range = 0f, MoveType moveType = MoveType.NONE, bool _ignoreNavMesh = false, bool _networked = true ) 
		: base( _owner, false, 0.0f )
	{
		if( NetworkServer.active )
		{
			if( _networked )
			{
				m_AIEntity.m_RandomFailValue = UnityEngine.Random.value; // set this now, so it gets synced
				m_LastUpdateDest = Time.timeSinceLevelLoad;
				// The destination is sent as a 5cm-compressed offset from the owner, and the local
				// _pos is rebuilt from that offset so server and clients aim at the same rounded
				// point. For example, an offset of (1.23, 0, 4.57) rounds to a multiple of 0.05 on
				// each axis.
				Vector3Compressed5cm newPos = new Vector3Compressed5cm( _pos - m_Owner.position ); //only need to compress if true
				_pos = newPos + m_Owner.position;
				byte caneSeeFailVal = Utils.NormalizedFloatToByte( m_AIEntity.m_RandomFailValue );
				// Range is sent as an int in fifths of a metre, so fractions of 0.2 m are
				// truncated: a range of 1.5 goes out as 7, which is 1.4 m.
				m_AIEntity.CallRpcIDGotoPoint( m_NID, newPos, (int)(_range*5f), AIEntity.GetGotoPointMoveTypeAndIgnore(moveType, _ignoreNavMesh), caneSeeFailVal, m_Owner.position, Utils.DegreesToU8( m_Owner.eulerAngles.y ), (int)GetOwnerEnergy() );
				m_Networked = true;
			}
		}
		CheckFloorPos( _owner, _pos, _ignoreNavMesh );
		m_StopOnExit = true;
		if ( DebugOptions.ms_DebugEnabled)
		{
			Log( m_Owner.name + " Create GotoPoint State " + GetName() + " pos " + _pos + " range " + _range + " moveType " + moveType + " ignore nav mesh " + _ignoreNavMesh+  Utils.GetStackTrace( 4 ) );
		}
		m_Layer = StateLayer.MOVEMENT;
		m_Dest = _pos;
		
		if ( m_Dest.magnitude < 0.5f )
			UnityEngine.Debug.LogError("goto origin");
		m_NavMeshAgent = _agent;
		m_MoveType = moveType;
		m_ignoreNavMesh = _ignoreNavMesh;
		m_DestRange = _range;
		m_Suspicion = 0.0f;
		m_Stopping = false;
		if( m_AIEntity is FlyingDroneAI)
		{
			m_FaceDirWithin = 0.99f;
		}
	}

	//must match defn in ResistanceAI - CreateState
	public SaveStatesBase CreateSave()
	{
		SaveStateGotoPoint db = new SaveStateGotoPoint( this );
		return db;
	}

	public void EndFacing( Vector3 _dir )
	{
		m_FaceDir = _dir;
		m_WantFace = true;
		if( m_Networked && NetworkServer.active )
		{
			m_AIEntity.CallRpcIDGotoPointEndFacing( m_NID, _dir );
		}
	}
	public void UpdateMoveType( MoveType mType )
	{
		if ( DebugOptions.ms_DebugEnabled)
		{
			Log( GetName() + " UpdateMoveType to " + mType + " was " + m_MoveType+  Utils.GetStackTrace( 4 ) );
		}
		m_MoveType = mType;
		SetMoveType();
	}

	public void UpdateDestination( Vector3 _newDest, bool _fromNet = false )
	{
		if( NetworkServer.active && !_fromNet )
		{
			// This branch runs when less than TimePeriodForCheapUpdateDest (3 s) has passed since
			// the last full update, and sends only a 5cm-compressed delta from the old destination.
			// The full update below resets the timer, so a full message goes out at least every
			// 3 s while updates continue.
			if( Time.timeSinceLevelLoad - m_LastUpdateDest < TimePeriodForCheapUpdateDest )
			{
				// The destination is snapped to the compressed delta before it is used locally, so
				// the server ends up at exactly the point clients rebuild from the old m_Dest plus
				// the same delta.
				Vector3Compressed5cm newDelta = new Vector3Compressed5cm( _newDest - m_Dest );
				_newDest = newDelta + m_Dest;
				m_AIEntity.CallRpcIDGotoPointUpdateDestCheap( m_NID, newDelta );
			}
			else
			{
				m_LastUpdateDest = Time.timeSinceLevelLoad;
				m_AIEntity.CallRpcIDGotoPointUpdateDest( m_NID, _newDest, m_Owner.position, m_Owner.eulerAngles.y, GetOwnerEnergy() );
			}
			
		}
		
		// if this pops its children, we wont set the dest immdiately, so we wait till that returns
		// SetDest will be called when our childre are done if 1. OnChildComplete and not forcestop
			
		if( HasChildren() )
		{
			// While children are running, the new destination is parked and OnChildComplete
			// applies it. A parked value within 0.1 of the origin is treated as nothing parked
			// there.
			m_DestAfterBI = _newDest;
			return;
		}
		if ( DebugOptions.ms_DebugNavEnabled)
		{
			Log( m_Owner.name + " GotoPoint UpdateDestination " + _newDest +  " stack"+ Utils.GetStackTrace( 4 ) );
		}
		m_Dest = _newDest;
		if ( m_Dest.magnitude < 0.5f )
			UnityEngine.Debug.LogError("goto origin");
		SetDestination( m_Dest );
	}

	public override void RecreateState()
	{
		if ( NetworkServer.active && m_Networked )
		{
			// because the  owner might have moved by now if this is just called without a reset
			Vector3Compressed5cm newPos = new Vector3Compressed5cm( m_Dest - m_Owner.position );
			m_Dest = newPos + m_Owner.position;
			m_AIEntity.CallRpcIDGotoPoint( m_NID, newPos, (int)(m_DestRange*5f), AIEntity.GetGotoPointMoveTypeAndIgnore(m_MoveType, m_ignoreNavMesh), Utils.NormalizedFloatToByte( m_AIEntity.m_RandomFailValue ), m_Owner.position, Utils.DegreesToU8( m_Owner.eulerAngles.y ), (int)GetOwnerEnergy() );
			m_Networked = true;
		}
	}

	private void CheckFloorPos( Transform _owner, Vector3 _pos, bool _ignoreNavMesh )
	{
		Vector3 raycasted = _pos;

		// guess resistance cannot use a nav mesh, so assume raycast from above works??
		if ( DebugOptions.ms_DebugNavEnabled && !_ignoreNavMesh && m_AIEntity.m_Group != GroupID.Resistance)
		{
			if( AIEntity.GetFloorPosRayCast( ref raycasted, 2f ) )
			{
				float dist = (raycasted - _pos).magnitude;
				// must be too big because of compression!!
				if ( dist > 0.5f)
				{
					VelleZo.DrawLineP( _owner.position + 0.5f * Vector3.up, _pos, Color.magenta, DebugLineType.StateGotoPoint, 30.0f );
					VelleZo.DrawLineP( raycasted, _pos, Color.yellow, DebugLineType.StateGotoPoint, 30.0f );
					LogError( m_Owner.name + " gotoPoint not on floor" + raycasted + " goto pos " + _pos );
				}
			}
			else
			{
				LogError( m_Owner.name + " gotoPoint no where near floor" );
			}
		}
	}

	public override bool HandleMessage( Message _msg )
	{
		switch ( _msg.m_Type )
		{
		case EventMessageType.ACTION_CHANGE_COVER:
			{
				// handle the fact that we could be in range but dont stop on exit beause we are continung onto cover
				m_StopOnExit = false;
			}
			return false;
		case EventMessageType.ACTION_NAVIGATION_ARRIVED:
			{
				if ( DebugOptions.ms_DebugNavEnabled)
				{
					Log( m_Owner.name+"goto point HandleMessage ACTION_NAVIGATION_ARRIVED" );
				}
				ForceStop( false );
				return true;
			}
		case EventMessageType.ACTION_BLOCKED_BY_LOCKED_DOOR:
			{
				if ( DebugOptions.ms_DebugNavEnabled)
				{
					Log( m_Owner.name + "goto point HandleMessage ACTION_BLOCKED_BY_LOCKED_DOOR" );
				}
				// retry to damage
				ForceStop( false );
				return false;
			}
		case EventMessageType.ACTION_STOP:
			{
				if ( DebugOptions.ms_DebugNavEnabled)
				{
					Log( m_Owner.name+"goto point HandleMessage ACTION_STOP" );
				}
				m_NavMeshAgent.Stop( true, this );
				ForceStop( false );
				return false;
			}
		default:
			return false;
		}
	}

	public override void OnForceStop()
	{
		if ( DebugOptions.ms_DebugEnabled)
		{
			Log( m_Owner.name+ "  GotoPoint OnForceStop SID:" + m_NID );
		}
		// Force-facing is released only when the agent is idle and this state had started facing,
		// so a facing set by another state is left alone.
		if( m_WantFaceActive && m_NavMeshAgent.GetNavStatus()== NavStatus.NONE)
		{
			m_AIEntity.m_ForceFaceDir = false;
		}
		m_NavMeshAgent.Stop( false, this );
	}

	public override void OnReplaced( State _state )
	{
		if ( DebugOptions.ms_DebugNavEnabled)
		{
			Log( m_Owner.name + "GotoPoint OnReplaced  SID:" + m_NID + " defer setDest " + GetName() + " dest " + m_Dest );
		}
	}

	public override void OnPush()
	{
		if ( DebugOptions.ms_DebugNavEnabled)
		{
			Log( m_Owner.name + "GotoPoint OnPush  SID:" + m_NID + " defer setDest " + GetName() + " dest " + m_Dest );
		}
		// we wait to set the dest because we might have a move type in the goto!
		m_AIEntity.CheckAutoReload();
		SetMoveType();
	}

	protected override void DoPop()
	{
		Vector3 delta = m_Owner.position - m_Dest; delta.y = 0f;
		float dist = delta.magnitude;
		if ( DebugOptions.ms_DebugEnabled)
		{
			Log( m_Owner.name + "  GotoPoint DoPop SID:" +m_NID +" OnPop " + GetName() + " delta " + delta + " dist " + dist + " within " + m_DestRange + " m_StopOnExit " + m_StopOnExit );
		}
		// This undoes the suspicion this state added to the entity's base suspicion, so it must
		// run on every pop.
		m_AIEntity.OffsetBaseSuspicion( -m_Suspicion );
		if ( m_StopOnExit )
		{
			m_NavMeshAgent.Stop( false, this );
		}
	}

	// not called when we pop because of a wait because the GotoPoint stays at top of stack
	public override void OnChildComplete( State _state )
	{
		// m_DestAfterBI being zero means nothing is pending; any parked value is cleared after
		// use, so each one is applied only once.
		if( m_DestAfterBI.magnitude > 0.1f)
		{
			m_Dest = m_DestAfterBI;
			m_DestAfterBI = Vector3.zero;
		}
		SetDestination( m_Dest );
	}

	public override bool OnResume( State _state )
	{
		if( m_WantFaceActive)
		{
			m_AIEntity.SetForceFaceDir(m_FaceDir, 279f);
			if ( DebugOptions.ms_DebugNavEnabled )
			{
				Log( m_Owner.name +GetName()+"  OnResume from state SetForceFaceDir " + _state + " did nav " + m_DidNav + " set dest " + m_Dest + " cur pos " + m_Owner.position );
			}
			return true;
		}
		if ( DebugOptions.ms_DebugNavEnabled )
		{
			Log( m_Owner.name +GetName()+"  OnResume from state" + _state + " did nav " + m_DidNav + " set dest " + m_Dest + " cur pos " + m_Owner.position );
		}
		// u turn at graph when hit by investigate
		if( m_Parent != null && m_Parent is StatePatrolGraph && ( m_Parent as StatePatrolGraph ).m_StateGuard != null)
		{
		}
		else
		{
			SetDestination( m_Dest );
		}

		return true;
	}

	protected void SetDestination( Vector3 pos )
	{
		if ( DebugOptions.ms_DebugEnabled)
		{
			Log( GetName() +" SetDestination "  + pos+  Utils.GetStackTrace( 4 ) );
		}
		SetMoveType();

		m_PreSampleDest = pos;
		NavMeshHit hit;
		// The point is snapped to the nav mesh within 5 m using every area in the low 16 bits. If
		// that fails, the raw point is kept so the agent still gets a target, and m_PreSampleDest
		// keeps the pre-snap point for the retry log.
		if( NavMesh.SamplePosition( pos, out hit, 5f, 65535 ) )
		{
			m_Dest = hit.position;
		}
		else
		{
			LogError(  " GotoPoint failed to find navmesh " +pos );
			m_Dest = pos;
		}
		m_NavMeshAgent.SetDestination( m_Dest, false, m_ignoreNavMesh, this, null );
		m_DidNav = true;
	}

	public override string ExtraDebugInfo()
	{
		string extra = "stopping " + m_Stopping + " nav status " + m_NavMeshAgent.GetNavStatus() + " rd " + m_NavMeshAgent.RemainingDistance() + " < stopdist? " + m_NavMeshAgent.GetStoppingDistance() + " +range " + m_DestRange + " why " + m_DebugWhy;
		return extra;
	}

	public override bool Update()
	{
		if( HasChildren() )
		{ //child attack state will handle the walking anim so dont set locomotion anim here!
			return true;
		}
		
		// now by default use move type from goto
		if( m_AIEntity != null && !m_DidNav )
		{
			Vector3 delta = m_Dest - m_Owner.position;
			// dont allow crazy large y when on cover
			if( Mathf.Abs( delta.y ) < 2f || m_AIEntity is FlyingDroneAI)
			{
				delta.y = 0;
			}
			
			float distDebug = delta.magnitude;
			
			// -2+ dist to goto, turn off goto 
			if( distDebug < 2f  && NetworkServer.active )
			{
				UpdateMoveType( MoveType.WALK );
			}
			
			m_DidNav = true;
			Vector3 hitFloor = m_Owner.position;
			
			if( !m_ignoreNavMesh )
			{
				 if( AIEntity.GetFloorPosRayCast( ref hitFloor, 0.5f ) )
				{
					if ( DebugOptions.ms_DebugEnabled)
					{
						Log( "PreWarp: GotoPoint raycast  result " + hitFloor + " was " + m_Owner.position );
					}
					// baddie drop through Nav for x neighbourhood - maybe on D9 stops them navigating when it cant? Fixeed in warp by not moving npc too far
					m_NavMeshAgent.Warp( hitFloor );
				}
			}
			
			m_NavMeshAgent.SetDestination( m_Dest, true, m_ignoreNavMesh, this, null );
		}
		
		VelleZo.DrawCircle( m_Dest, m_DestRange + 0.5f, Color.yellow, DebugLineType.StateGotoPoint );
		VelleZo.DrawLine( m_Owner.position, m_Dest, Color.red, DebugLineType.StateGotoPoint );

		// in range
		if ( m_NavMeshAgent.GetNavStatus() == NavStatus.SUCCESS && IsInRangeInternal() )
		{//really IsAtDest

			if ( m_StopOnExit )
			{
				m_NavMeshAgent.Stop( false, this );
			}
			if( m_AIEntity != null&& m_AIEntity.IsNextCommandMovement() )
			{ // the baddie might be finished with cover i.e in range but still have state on stack for further movement
				Why(" IsInRange()" );
				return false;
			}
			// With m_EndOnStopping false the state stays on the stack after arrival; with it true,
			// the state ends.
			return !m_EndOnStopping;
			
		}
		// at dest face dir wanted
		else if( m_WantFaceActive && m_NavMeshAgent.GetNavStatus() == NavStatus.NONE )
		{
			m_AIEntity.SetForceFaceDir( m_FaceDir, 279f );
			Vector3 faceDir = m_FaceDir;
			faceDir.y = 0f;
			faceDir.Normalize();
			Vector3 cfwd = m_Owner.forward;
			cfwd.y = 0f;
			cfwd.Normalize();
			float dot = Vector3.Dot( faceDir, cfwd );
			Log("Update::GotoPoint Turn to face " + dot + " forced exit " + m_ForcedExit );
			if( dot > m_FaceDirWithin )
			{
				m_AIEntity.m_ForceFaceDir = false;
				Why(" FaceDir is true" );
				return false;	
			}
			return true;
		}
		else if( m_NavMeshAgent.GetNavStatus() == NavStatus.NONE )
		{		
			// if out of range, we do our renav now!
			Vector3 delta = m_Owner.position - m_Dest;
			// dont allow crazy large y
			if( m_AIEntity is FlyingDroneAI || Mathf.Abs( delta.y ) < 1.5f )
			{
				delta.y = 0;
			}
			float distDebug = delta.magnitude;
			
			if( !m_ignoreNavMesh && RenavOrFinish(distDebug) )
			{
				return true;
			}

			
			if( m_WantFace )
			{
				// our desired node is the only node conrtributing to CheckForKill, it can face 0 to 90 degs off but cannot be further away, fail if that happens
				// if we are coming out of a predator cutscene we will get here and not get a facedir if that happens 
				m_AIEntity.SetForceFaceDir( m_FaceDir, 279f );
				m_WantFaceActive = true;
				return true;
			}
			
			Why( " NavStatus None " );
			return false;
		}
		else if( m_NavMeshAgent.GetNavStatus() == NavStatus.FAILED )
		{
			if ( DebugOptions.ms_DebugNavEnabled)
			{
				Log( m_Owner.name + " Exit GotoPoint because NavStatus=FAILED " + GetName() + " dest " + m_Dest + " cp " + m_Owner.position );
				float dif = (m_Owner.position - m_Dest).magnitude;
				if( dif > 3f+  m_DestRange )
				{
					UnityEngine.Debug.Log( m_Owner.name + "NAVFailed dist to nav " + dif +  GetName() );
				}
				VelleZo.DrawLineP( m_Owner.position, m_Dest, Color.magenta, DebugLineType.State, 5.0f );
			}
			Why( " NavStatus Failed " );
			m_NavMeshAgent.Stop( false, this );
			return false;
		}
		return true;
	}

	public bool IsInRange()
	{
		Vector3 delta = m_Owner.position - m_Dest;
		// FlyingDroneAI wants a z, 
		if( m_AIEntity is FlyingDroneAI || Mathf.Abs( delta.y ) < 1.5f )
		{
			delta.y = 0;
		}
		float dist = delta.magnitude;

		if( dist  < m_DestRange + 0.4f )
		{
			return true;
		}
		return false;
	}


	private bool RenavOrFinish( float distDebug)
	{
		// out of range, we did navigate, so maybe retry
		if( distDebug > m_DestRange + 0.3f && m_Retry < 3)
		{
			

			m_DidNav = true;
			if ( DebugOptions.ms_DebugEnabled)
			{
				Log( "GototPoint: TOO  far from dest " + distDebug + GetName() + " dest " + m_Dest + " nav dest " + m_AIEntity.m_Locomotion.GetDestination() + " presample dest " + m_PreSampleDest +" retry " + m_Retry + " m_DestRange " + m_DestRange+ " pos " + m_Owner.position );
			}
			Vector3 hitFloor = m_Owner.position;
			
			// The owner is snapped to floor within 3 m before renavigating so the agent starts
			// from walkable ground.
			if( !m_ignoreNavMesh && AIEntity.GetFloorPosRayCast( ref hitFloor, 3.0f ) )
			{
				m_NavMeshAgent.Warp( hitFloor );
			}
			
			SetDestination( m_Dest );
			m_Retry++;
			m_Stopping = false;
			m_WantFaceActive = false;
			return true;
		}
		return false;
	}

	private bool IsInRangeInternal()
	{
		float range = m_NavMeshAgent.GetStoppingDistance();
		
		float extraDist = Time.deltaTime * m_NavMeshAgent.GetSpeedForMoveType();
		bool isInRange = m_NavMeshAgent.RemainingDistance() < range + m_DestRange + extraDist;
		if( isInRange && DebugOptions.ms_DebugNavEnabled)
		{
			Log( " Is In Range true " + m_NavMeshAgent.RemainingDistance() + " < stopdist " + range + " range " + m_DestRange + " extra " + extraDist + " time " + Time.deltaTime );
		}
		return isInRange;
	}

	// move types for locomotion
	private void SetMoveType()
	{
		if( m_MoveType != MoveType.NONE )
		{
			m_AIEntity.SetMoveType( m_MoveType );
		}
	}

	protected float GetDistFromPos( Vector3 pos )
	{
		return (m_Dest - pos).magnitude;
	}

	public void UpdateRange( float _within)
	{
		m_DestRange = _within;
	}

}
