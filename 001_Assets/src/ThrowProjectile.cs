/*
 * Makes an AI entity throw a projectile at a transform or at a fixed point. On push it either
 * starts the throw animation or first adds a run-to child state, and each Update checks whether
 * the child has brought the entity close enough to throw. The projectile spawns only on the
 * animation's "GrenadeThrown" event, after which the state ends. Otherwise, a 4-second timer that
 * runs only when there are no children ends it, and DoPop then cancels the ability.
 */
using System;
using UnityEngine;

public class ThrowProjectile : State {
	public ThrowProjectile(Transform _owner, Transform _target, Transform _projectileTemplate, float _range, AbilityThrowProjectile ability) : base(_owner, false)
	{
		Debug.Log(m_AIEntity + "ThrowProjectile " + _projectileTemplate + " _target " + _target);
		m_Layer = StateLayer.MOVEMENT;
		m_Target = _target;
		CommonInit(_projectileTemplate, _range, ability);
	}

	public ThrowProjectile(Transform _owner, Vector3 _pos, Transform _projectileTemplate, float _range, AbilityThrowProjectile ability) : base(_owner, false)
	{
		Debug.Log(m_AIEntity + "ThrowProjectile " + _projectileTemplate + " _pos " + _pos);
		m_Layer = StateLayer.MOVEMENT;
		m_pos = _pos;
		CommonInit(_projectileTemplate, _range, ability);
	}

	void CommonInit(Transform _projectileTemplate, float _range, AbilityThrowProjectile ability)
	{
		m_ProjectileTemplate = _projectileTemplate;
		m_Range = _range;
		m_Ability = ability;
		// Fallback lifetime, counted down only while there is no child and nothing has been
		// thrown.
		m_Timer = 4.0f;
	}

	public override void OnReplaced (State _state) {
	}

	public override void OnPush () 
	{
		if(!IsInRange()) {
			PushGoTo();
		} else {
			StartThrow();
		}
	}

	protected override void DoPop() 
	{
		// Popping before the projectile has spawned reports the ability as cancelled.
		if (!m_ProjectileThrown && m_Ability != null)
		{
			m_Ability.Cancel();
		}
	}

	public override bool OnResume (State _state) {
		return true;
	}

	public override void OnChildComplete(State _state) {
		// Only completion of the movement child matters here; arriving out of range or unable to
		// act stops the whole state.
		if(_state.GetType() == typeof(GoToPoint) || _state.GetType() == typeof(GoToTransform)) {
			if(IsReadyToThrow()) {
				StartThrow();
			} else {
				ForceStop(false);
			}
		}
	}
	void StartThrow() {
		// m_Throwing limits the trigger and child cleanup to one call, since both Update and
		// OnChildComplete can start the throw.
		if(!m_Throwing) {
			PopChildren(false);
			m_Throwing = true;
			Animator animator = m_Owner.GetComponent<Animator>();
			animator.SetTrigger(AIEntity.m_APGrenadeThrow);
			m_AIEntity.SetForceFacePos(m_Target!=null ? m_Target.position : m_pos);
		}
	}
	bool IsInRange() {
		// Stopping distance is added to the range; for example, range 10 plus a run stopping
		// distance of 1.5 counts anything under 11.5 as in range.
		return (m_Owner.position-TargetPos).magnitude < m_Range + m_AIEntity.m_StoppingDistanceRun;	
	}
	Vector3 TargetPos {
		get {
			return m_Target==null ? m_pos : m_Target.position;
		}
	}
	void PushGoTo() {		
		State goto_state = null; 
		if(m_Target!=null) {
			goto_state = new GoToTransform(m_Owner, m_AIEntity.m_Locomotion, m_Target, m_Range, 2.0f, Vector3.zero, MoveType.RUN, false, false);
		} else {
			goto_state = new GoToPoint(m_Owner, m_AIEntity.m_Locomotion, m_pos, m_Range, MoveType.RUN, false, false);
		}
		AddChild(goto_state,true);
	}
	bool IsReadyToThrow() {
		// No throw while the entity ignores input, as during a zipwire ride.
		if(m_AIEntity.m_IgnoreInput || m_AIEntity.m_IsIgnoringInput) {
			return false;
		}
		if(!IsInRange()) {
			return false;
		}
		float remaining = m_AIEntity.m_Locomotion.RemainingDistance();
		return (remaining > 0 && remaining < (m_AIEntity.m_Locomotion.GetStoppingDistance()+m_Range) || IsInRange());
	}
		
	public override bool Update () 
	{
		if(HasChildren()) {
			if(IsReadyToThrow()) {
				StartThrow();
			}
			return true;
		} else if(m_ProjectileThrown) {
			return false;
		} else {
			m_Timer -= Time.deltaTime;
			if(m_Timer < 0) {
				return false;
			} else {
				return true;
			}
		}
	}
	
	public override bool HandleMessage (Message _msg) {
		switch(_msg.m_Type) {
			case EventMessageType.ANIM_EVENT:
				// The spawn is tied to the animation's release event rather than to StartThrow.
				if(_msg.m_String == "GrenadeThrown") {
					Throw();
				}
				return true;
			case EventMessageType.PERSON_SHOT:
			// Being shot is logged and reported as handled, the same value the animation event
			// returns.
			case EventMessageType.BEEN_SHOT:
				Log(GetName() + " ignores being shot");
				return true;
			default:
				return false;
		}
	}
	
	void Throw() {
		if(m_AIEntity.m_IsControllable) {
			AIWorld.Get().GrenadeThrown();
		}
		// Set before spawning, so Update ends the state and DoPop skips the cancel even when the
		// template lacks a Projectile component.
		m_ProjectileThrown = true;
		Transform projectile = UnityEngine.Object.Instantiate<Transform>(m_ProjectileTemplate);
		Projectile projectile_script = projectile.GetComponent<Projectile>();
		if(!projectile_script) {
			Debug.LogError("Can not throw a projectile that doesnt have a Projectile script added to it.");
		} else {
			SECTR_AudioSystem.Play(AudioManager.Get().m_GrenadeWhistle, projectile, Vector3.zero, false);
			// The throw starts from the right-hand bone when there is one, otherwise from 3 units
			// above the owner.
			Vector3 throw_pos = m_Owner.position+new Vector3(0,3,0);
			if(m_AIEntity.m_BoneRightHand)
				throw_pos = m_AIEntity.m_BoneRightHand.position;
			if (m_Target != null) {
			    projectile_script.Throw(m_Owner, m_Target.position, throw_pos);
			}
			else {
			    projectile_script.Throw(m_Owner, m_pos, throw_pos);
			}
		}
		if (m_Ability != null)
		{
			m_Ability.AbilityPerformed();
		}
	}

	private float m_Timer;
	Transform m_ProjectileTemplate;
	Transform m_Target;
	Vector3 m_pos;
	private float m_Range;
	AbilityThrowProjectile m_Ability;
	private bool m_ProjectileThrown;
	private bool m_Throwing;
}
