/*
 * Drives a character through a timed knockback: it slides the character along a push vector, kept
 * on the navmesh, for one second, lies it down until the full down time has passed, then triggers
 * a revive animation and ends. On the server the constructor mirrors the state to clients by RPC.
 * Locomotion is off from construction until DoPop, and input is ignored from OnPush until DoPop,
 * so both stay off for the state's whole life. Only a Die state may be pushed over it.
 */
using UnityEngine;
using UnityEngine.Networking;

public class StateKnockBack : State {
	float m_DownTime;
	Vector3 m_Dir;
	float m_Timer;
	float m_TimeToKnockDown = 1f;
	bool m_Revived;
	KnockbackState m_State = KnockbackState.knockedback;
	enum KnockbackState
	{
		knockedback,
		down
	}

	public StateKnockBack(Transform _owner,Vector3 _dir,float _downTime) : base(_owner,false,0.0f){
		if(NetworkServer.active){
			m_AIEntity.CallRpcIDStateKnockBack( m_NID , _dir, _downTime );
			m_Networked = true;
		}
		m_Layer = StateLayer.MOVEMENT;
		m_Dir = _dir;
		m_DownTime = _downTime;
		m_AIEntity.m_Locomotion.SetEnabled( false );
	}

	public override bool OnResume( State _state ){
		SetTaskImportance( ActionPriority.IgnoreAllElse );
		return true;
	}

	public override void OnPush(){
		m_State = KnockbackState.knockedback;
		// Timer starts at the slide duration; Update later tops it up for the down phase.
		m_Timer = m_TimeToKnockDown;
		m_AIEntity.m_Stack.ClearLayer( StateLayer.UPPERBODY ); //clear upperbody so that we kick and hit don't override ours
		//face knocked backwards
		float dot = Vector3.Dot(m_AIEntity.transform.forward,m_Dir);
		if( dot > 0  ){
			m_AIEntity.FaceDirectionInstant( m_Dir );
		}
		else{
			m_AIEntity.FaceDirectionInstant( -m_Dir );
		}

		if(!m_AIEntity.m_Dead){
			if( dot > 0 ){
				m_AIEntity.SetAnimTrigger( AIEntity.m_APKnockforward );
			}else{
				m_AIEntity.SetAnimTrigger( AIEntity.m_APKnockback );
			}
			Debug.LogFormat("StateKnockBack {0} knocked down turn = {1}",m_AIEntity.name,Manager.Get().m_GameTurn);
		}
		SetTaskImportance( ActionPriority.IgnoreAllElse );

		m_AIEntity.m_IgnoreInput = true;
		if(DebugOptions.ms_DebugEnabled){
			Log("State knockback:Set ignoreinput");
		}
	}
	protected override void DoPop(){		
		// Catches a pop that happened before Update reached its revive step, so a conscious
		// character is not left lying down.
		if(!m_Revived && m_AIEntity.m_Concious ){ //if we're concious make sure we're up
			Debug.LogWarningFormat("{0} concious, but StateKnockBack did not revive",m_AIEntity.name);	
			Revive();
		}
		m_AIEntity.m_Locomotion.SetEnabled( true );
		m_AIEntity.m_IgnoreInput = false;
		if(DebugOptions.ms_DebugEnabled){
			Log("State Knockback DoPop:Clear ignoreinput");
		}
	}

	public override void OnReplaced( State _state ){
		Debug.LogWarning("Shouldn't be able to replace this state");
	}

	public override bool Update(){
		m_Timer -= Time.deltaTime;
		switch( m_State ){
		case KnockbackState.knockedback:
			CharacterController cc = m_AIEntity.GetComponent<CharacterController>();
			NavMeshHit nh;
			// m_Dir acts as a per-second velocity; if the navmesh ray hits an edge, the step is
			// cut to the hit point and flattened so the controller does not move vertically.
			Vector3 dest = m_Owner.position + (m_Dir * Time.deltaTime);
			Vector3 offset = m_Dir * Time.deltaTime;
			if(NavMesh.Raycast(m_Owner.position,dest,out nh,16777215)){
				offset = nh.position - m_Owner.position;
				offset.y = 0;
			}
			if(cc != null ){
				cc.Move( offset );
			}
			if( m_Timer <= 0.0f ){
				m_State = KnockbackState.down;
				// Adds rather than assigns so the overshoot carries over: with a down time of 3
				// and the timer at -0.02, it becomes 1.98, ending about 3 seconds after OnPush.
				m_Timer += m_DownTime - m_TimeToKnockDown;
			}
			break;
		case KnockbackState.down:
			if( m_Timer <= 0.0f ){
				Revive();
				return false;
			}
			break;
		}

		return true;
	}
	void Revive(){
		if(!m_AIEntity.m_Dead){
			m_AIEntity.SetAnimTrigger( AIEntity.m_APRevive );
			m_Revived = true;
		}
	}

	public override bool CanPushState( State s ){
		if( s is Die ){
			return true;
		}

		return false;
	}
}
