/*
 * Moves the owner straight toward a destination at a speed that grows by m_Accel each second,
 * writing the transform directly while the nav agent stays stopped. On arrival it snaps to the
 * point and warps the agent there so later pathing starts from the right place. If EndFacing was
 * called, the state keeps running after arrival and forces the owner to turn toward that
 * direction, finishing once aligned; otherwise it finishes on arrival. The server constructor and
 * EndFacing send RPCs so clients run the same lerp, while UpdateDestination changes the target
 * only locally.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;

public class StateLerpToPoint : State {
	INavAgent m_NavMeshAgent;
	Vector3 m_Dest, m_FaceDir;
	bool m_WantFace, m_WantFaceActive;
	bool m_Arrived;
	float m_Speed,m_Accel;
	public StateLerpToPoint( Transform _owner, INavAgent _agent, Vector3 _pos, float _initSpeed, float _accel, bool _networked = true ) : base(_owner,false,0){
		if( NetworkServer.active ){
			if(_networked){
				m_AIEntity.CallRpcIDStateLerpToPoint( m_NID, _pos, _initSpeed, _accel );
				m_Networked = true;
			}
		}
		m_Layer = StateLayer.MOVEMENT;
		m_Dest = _pos;
		m_NavMeshAgent = _agent;
		m_Speed = _initSpeed;
		m_Accel = _accel;

		// The lerp expects the agent idle; the status check logs an error otherwise, and Update
		// repeats that check every frame.
		_agent.ForceStop();

		if( m_NavMeshAgent.GetNavStatus() != NavStatus.NONE ){
			LogError( " nav status must be none when starting lerp" + m_NavMeshAgent.GetNavStatus() );
		}
	}

	public void EndFacing( Vector3 _dir ){
		m_FaceDir = _dir;
		m_WantFace = true;
		if( m_Networked && NetworkServer.active){
			m_AIEntity.CallRpcIDGotoPointEndFacing( m_NID, _dir );
		}
	}

	public void UpdateDestination( Vector3 _newDest ){
		Log(m_Owner.name + " GotoPoint UpdateDestination " + _newDest );
		m_Dest = _newDest;
	}

	public override bool HandleMessage( Message _msg ){
		return false;
	}

	public override void OnForceStop(){
		if( DebugOptions.ms_DebugEnabled ){
			Log(m_Owner.name + "  GotoPoint OnForceStop");
		}
		// Forced facing is released only if this state turned it on, so a stop during the plain
		// move leaves the entity's flag untouched.
		if( m_WantFaceActive && m_NavMeshAgent.GetNavStatus() == NavStatus.NONE){
			AIEntity ai = m_Owner.GetComponent<AIEntity>();
			ai.m_ForceFaceDir=false;
		}
		m_NavMeshAgent.Stop( true );
	}
    
	public override void OnReplaced(State _state ){
	}
	public override void OnPush(){
		Log(m_Owner.name + "StateLerpToPoint OnPush defer setDest" + GetName() + " dest " + m_Dest);
	}
	protected override void DoPop(){
	}
	public override bool OnResume(State _state){
		Log(m_Owner.name + GetName() + "  StateLerpToPoint from state" + _state + " set dest " + m_Dest );
		return true;
	}
	public override bool Update(){
		if( m_NavMeshAgent.GetNavStatus() != NavStatus.NONE ){
			LogError( " nav status must be none during lerp" + m_NavMeshAgent.GetNavStatus() );
		}
		if(!m_Arrived){
			// Speed rises before the step is measured: with speed 2, accel 4 and a 0.1 s frame it
			// becomes 2.4, so a remaining distance under 0.24 snaps to the destination.
			m_Speed += m_Accel * Time.deltaTime;
			Vector3 dif = m_Dest - m_Owner.position;
			float dist = dif.magnitude;
			if( dist < m_Speed * Time.deltaTime ){
				m_Owner.position = m_Dest;
				m_Arrived = true;
				if( m_WantFace ){
					m_WantFaceActive = true;
					m_NavMeshAgent.Warp(m_Dest);//update nav agent position for next time it gets fired up
				}
				else{		
					m_NavMeshAgent.Warp(m_Dest);//update nav agent position for next time it gets fired up
					return false;
				}
			}
			else{
				// Normalises the offset using the distance already computed, then moves one
				// frame's worth of speed along it.
				dif *= 1.0f / dist;
				Vector3 frameDelta = dif * m_Speed * Time.deltaTime;
				m_Owner.position += frameDelta;
				Log( " lerp dest " + m_Dest + " after update " + m_Owner.position + " offset " + frameDelta );
			}
		}
		if(m_WantFaceActive)
		{
			AIEntity ai = m_Owner.GetComponent<AIEntity>();
			// Requested only while the entity's flag is clear, so the facing call is not reissued
			// every frame.
			if(!ai.m_ForceFaceDir)
			{
				ai.SetForceFaceDir( m_FaceDir, 279 );
			}
			float dot = Vector3.Dot(m_FaceDir,m_Owner.forward);
			if( DebugOptions.ms_DebugEnabled)
			{
				Log("Update::GotoPoint Turn to face " + dot);
			}
			// Once the owner's forward is almost aligned with m_FaceDir, the forced facing is
			// released and the state finishes; the distance check only logs.
			if( dot > 0.999f){  //turn to face final destination
				ai.m_ForceFaceDir = false;
				float dif = (m_Owner.position - m_Dest).magnitude;
				if(dif > 3.0f){
					LogError(m_Owner.name + " why so far from dest " + dif + GetName() );
				}
				return false;
			}
			return true;
		}
	    return true;
	}
}

public class DebugNav{
	public Vector3 pos, dir, dirDesire;
	public Vector3 dest;
	public string str;
}
