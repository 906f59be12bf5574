/*
 * Drives one melee attack by an AI entity against a target, as a stack state whose Update chooses
 * among idle, running, charging and attacking by distance. Running and charging push a
 * GoToTransform child toward the target. Once the target is within range on the server, DoAttack
 * halts movement, faces the target and fires the melee animation trigger. Damage is not applied in
 * Update: it waits for the animation to send a Melee or Knockback event to HandleMessage, and the
 * Melee animation finishing ends the state. The optional completion delegate fires once, either
 * uninterrupted from DoDamage or interrupted from DoPop, and DoPop also unregisters the target
 * callbacks and brings back any stored weapon.
 */
using UnityEngine.Networking;
using UnityEngine;

public class StateMeleeAttack : State
{
    private enum AttackState
    {
        idle,
        running,
        charging,
        attacking
    };

    public UID m_Target;
    public AIEntity m_TargetAI;
    public bool m_DidHit;
   
    private int m_AnimIndex;

    /// <summary>
    /// Distance at which the server starts the attack. Update adds 0.5 m of slack to it, plus
    /// another 2 m when the target is a flying drone or a giant mech.
    /// </summary>
    private float m_Range = 1.0f;
    /// <summary>
    /// Inside this distance, but beyond m_Range, the state switches to charging. A value of zero or
    /// less turns charging off, as the second constructor does with -1.
    /// </summary>
    private float m_ChargeRange = 1.0f;
    private float m_Damage;
    private float m_Knockback;
    private MoveType m_MoveType;

    private AbilityMeleeAttack.AttackCompleteDelegate m_AttackCompleteDelegate;

    private float m_UpdateTimer;
    /// <summary>
    /// Seconds spent in the attacking state, reset by DoAttack. Once it passes m_AttackTimerMax,
    /// ShouldExitBecauseOfBackup makes Update end the state.
    /// </summary>
    private float m_AttackTimer = 0.0f;
    private float m_AttackTimerMax = 10f;

    private AttackState m_State;
    private GoToTransform m_GotoTrans;

    /// <summary>
    /// Set after the first facing turn of an attack with m_AnimIndex &gt; 0, so the owner stops
    /// tracking the target mid-swing.
    /// </summary>
    private bool m_DidDir;

    /// <summary>
    /// Guards AddEvents and RemoveEvents, so the target's callbacks are registered at most once and
    /// removed only if they were registered.
    /// </summary>
    private bool m_EventsAdded;

    /// <summary>
    /// Makes InvokeDelegate report completion at most once per state.
    /// </summary>
    private bool m_DelegateInvoked;

    /// <summary>
    /// Weapon slot that DoPop brings back out; -1 means no slot was stored.
    /// </summary>
    private int m_WeaponIndexWas = -1;

    /// <summary>
    /// Builds the full attack with run, charge and animation settings. A positive animation index
    /// marks a weapon attack: the current weapon slot is remembered and PutWeaponAway is called,
    /// and DoPop later brings that slot back out.
    /// </summary>
    public StateMeleeAttack(Transform _owner, UID _target,  float _range, float _chargeRange, int _animIndex, int _ChargeAnimIndex, 
        MoveType _moveType, float _damage, float _Knockback, AbilityMeleeAttack.AttackCompleteDelegate _attackCompleteDelegate = null)
        : base(_owner, false, 0.0f)
    {
        if (m_AIEntity is GiantMechAI)
        {
            Debug.LogError("giant mech ai pushes gotoandkill");
        }

        m_Target = _target;
        m_TargetAI = _target.GetComponent<AIEntity>();
        m_Range = _range;
        
        if ( m_AIEntity.IsMech())
        {
		    _range = 6.0f;
		}

		m_ChargeRange = _chargeRange;
        m_AnimIndex = _animIndex;
        m_MoveType = _moveType;
        m_Damage = _damage;
        m_Knockback = _Knockback;
        m_AttackCompleteDelegate = _attackCompleteDelegate;

        m_DidHit = false;

        if (m_AnimIndex > 0)
        {
            m_WeaponIndexWas = m_AIEntity.m_Weapons.GetCurrentWeaponIndex(); //we are actually going to use it, so lets put it in the hand
            m_AIEntity.PutWeaponAway(false, false);
        }
    }

	/// <summary>
	/// Builds a plain kick on an AI target: 2 m range, charging disabled, animation index 0 and run
	/// movement. On the server it first sends an RPC with the state's network id, the target's
	/// network id and the damage, and marks the state as networked.
	/// </summary>
	public StateMeleeAttack( Transform _owner, AIEntity _target, float _damage ) : base( _owner, false, 0.0f )
	{
		if ( NetworkServer.active )
		{
			m_AIEntity.CallRpcIDStateMeleeAttack(m_NID, (_target != null) ? _target.m_UID.GetNID() : 0, _damage);
			m_Networked = true;
		}
		m_Target = _target.m_UID;
		m_TargetAI = _target;
		m_Range = 2.0f;
		m_ChargeRange = -1f;
		m_AnimIndex = 0;
		m_MoveType = MoveType.RUN;
		m_Damage = _damage;
		m_Knockback = 1.0f;
		m_AttackCompleteDelegate = null;
		m_DidHit = false;
	}

	/// <summary>
	/// Returns true only when the message is consumed here. Messages that stop the state still
	/// return false.
	/// </summary>
	public override bool HandleMessage(Message _msg)
    {
        switch (_msg.m_Type)
        {
            case EventMessageType.ANIM_EVENT:
            {
				if ( DebugOptions.ms_DebugEnabled )
					Log( "StateMeleeAttack:AE State Melee Attack received message " + _msg.m_Type + " string" + _msg.m_String );
				if (_msg.m_String == "Melee" || _msg.m_String == "Knockback")
                {
                    // m_DidHit limits damage to the first Melee or Knockback event, so an
                    // animation carrying both events hits only once.
                    if (m_DidHit == false)
                    {
                        m_DidHit = true;

                        DoDamage();
                        return true;
                    }
                }
                break;
            }

            // Being shot is swallowed here so it does not interrupt the attack.
            case EventMessageType.BEEN_SHOT:
                {
                    return true;
                }

            case EventMessageType.ANIM_FINISHED:
            {
				if ( DebugOptions.ms_DebugEnabled )
					Log( "AF State Melee Attack received message " + _msg.m_Type + " string" + _msg.m_String );
				// Only the end of the Melee animation ends the state; any other finished animation
				// falls through.
				if (_msg.m_String == "Melee")
				{
				    ForceStop(false);
				    return true;
				}
				break;
            }

            case EventMessageType.ACTION_BLOCKED_BY_LOCKED_DOOR:
            case EventMessageType.ACTION_DOOR_NEEDS_POWER:
                {
					if ( DebugOptions.ms_DebugEnabled )
						Log( m_Owner.name + "goto transform HandleMessage ACTION_BLOCKED_BY_LOCKED_DOOR" );
					ForceStop( false );
                    return false;
                }

            case EventMessageType.ACTION_STOP:
            {
                ForceStop(false);
                return false;
            }
            case EventMessageType.STEALTH_ON:
                // A target going stealthed cancels the attack only before the swing starts, and
                // only if the message came from the target itself.
                if ((m_State != AttackState.attacking) && (_msg.m_Source == m_Target.transform))
                {
					ForceStop( false );
                    return false;
                }
                break;
        }

        return false;
    }

    /// <summary>
    /// Applies the hit when the animation event arrives. The delegate is reported as uninterrupted
    /// first, so the later InvokeDelegate(true) in DoPop does nothing.
    /// </summary>
    private void DoDamage()
    {
        if ( DebugOptions.ms_DebugEnabled )
        {
            Log( "StateMeleeAttack: DoDamage " + m_TargetAI );
        }

        InvokeDelegate(false);

        // AI targets get the owner's area effect, a hit sound on weapon attacks, a reaction
        // animation chosen by facing, and damage through their Health component.
        if (m_TargetAI != null)
        {
            m_AIEntity.TriggerMeleeAOEDamage();
            if (m_AnimIndex > 0)
            {
                if(m_TargetAI.IsHuman())
                {
                    SECTR_AudioSystem.Play(AudioManager.Get().m_SwordHitFlesh, m_Owner.position, false);
                }
                else
                {
                    SECTR_AudioSystem.Play(AudioManager.Get().m_SwordHitMetal, m_Owner.position, false);
                }
            }
                
            m_DidHit = true;

            //set the animation index based on the direction the enemy was facing when hit
            Vector3 toEnemy = m_Owner.position - m_TargetAI.transform.position;
            toEnemy.Normalize();
            // toEnemy points from the target to the owner, so a positive dot means the owner
            // stands in front of the target. Example: an attacker straight ahead gives dot 1 and
            // the backward reaction; an attacker straight behind gives dot -1 and the forward
            // reaction.
            float dot = Vector3.Dot(toEnemy, m_TargetAI.transform.forward);

            m_TargetAI.SetRootMotion(true, false);

            if (dot < 0f)
                m_TargetAI.SetAnimTrigger(AIEntity.m_APMeleeReactForward);
            else
                m_TargetAI.SetAnimTrigger(AIEntity.m_APMeleeReactBackward);

            // This branch passes a zero knockback vector; only the non-AI branch below uses
            // GetKnockback.
            Damage_data data = new Damage_data(WeaponAmmoType.melee,
                                    m_Damage, 0.0f,
                                    m_Owner, 0, 0, Vector3.zero,
                                    m_AIEntity.m_UID);

            m_TargetAI.CancelCallReinforcements();
            m_TargetAI.GetComponent<Health>().Do_damage(data, true);

            if (m_AnimIndex > 0)
            {
                // Weapon attacks also post a BEEN_SHOT message to the target through AIWorld.
                AIWorld.Get().AddMessage(Message.CreateMessageTo(EventMessageType.BEEN_SHOT, m_Owner, m_Owner.transform.position, m_TargetAI, 0f, 0.9f));
            }
            
        }
        else
        {

            // Targets without an AIEntity are damaged through Health.TryDoDamage, with a knockback
            // vector.
            Damage_data data = new Damage_data(WeaponAmmoType.melee,
                                    m_Damage, 0.0f,
                                    m_Target.transform, 0, 0, GetKnockback(),
                                        m_Owner.GetComponent<UID>());
            Health.TryDoDamage(m_Target.transform, data, true);
        }

        // The owner's AI event listeners are told a melee attack happened, whichever branch ran.
        if (m_AIEntity)
        {
            m_AIEntity.CallBackAIEvents(AIEventNotification.MeleeAttack);
        }
    }

    /// <summary>
    /// Returns the unit direction from the owner to the target, scaled by m_Knockback. For a target
    /// 3 m along +x with knockback 1.0 the result is (1, 0, 0). Equal positions normalize to the
    /// zero vector.
    /// </summary>
    private Vector3 GetKnockback()
    {
        return (m_Target.transform.position - m_Owner.position).normalized * m_Knockback;      
    }

    /// <summary>
    /// Death and knockback states can always be pushed. Other states are refused once charging or
    /// attacking has begun, but idle and running accept them.
    /// </summary>
    public override bool CanPushState(State s)
    {
        // if we are pushing this then we know we are not already dead - we must take a hit!
        if (s.GetType() == typeof(Die) || s.GetType() == typeof(StateKnockBack))
        {
            return true;
        }

        if ((m_State == AttackState.charging) || (m_State == AttackState.attacking))
        {
            return false;
        }
        return true;
    }

    public override void OnReplaced(State _state)
    {
        ForceStop(false);
    }

    /// <summary>
    /// Starts in idle, so the first Update chooses run, charge or attack by distance. Human owners
    /// leave the cover animation, collisions are turned on, and the target callbacks are
    /// registered.
    /// </summary>
    public override void OnPush()
    {
        m_UpdateTimer = 0;

        m_State = AttackState.idle;

        if ( m_AIEntity.IsHuman() )
        {
            m_AIEntity.SetAnimValueInt( AIEntity.m_APcoverState, 0 );
            m_AIEntity.SetAnimValue( AIEntity.m_APstepOut, false );
        }

        m_AIEntity.SetCharacterCollisions(true);

        AddEvents();
    }

    private void AddEvents()
    {
        if (!m_EventsAdded)
        {
            m_EventsAdded = true;

            if (m_TargetAI != null)
            {
                m_TargetAI.RegisterEventCallback(AIEventNotification.Killed, AIEntityEventCallback);
                m_TargetAI.RegisterEventCallback(AIEventNotification.Despawn, AIEntityEventCallback);
            }
        }
    }

    private void RemoveEvents()
    {
        if (m_EventsAdded)
        {
            m_EventsAdded = false;

            if (m_TargetAI != null)
            {
                m_TargetAI.UnRegisterEventCallback(AIEventNotification.Killed, AIEntityEventCallback);
                m_TargetAI.UnRegisterEventCallback(AIEventNotification.Despawn, AIEntityEventCallback);
            }
        }
    }

    /// <summary>
    /// Called when the target is killed or despawns. A null target stops the state at once.
    /// Otherwise an attack already swinging is left to finish, and any other phase stops.
    /// </summary>
    public void AIEntityEventCallback(AIEntity _target, AIEventNotification _event)
    {
        if (_target == null)
        {
            ForceStop(false);
        }
        else
        {
			if ( DebugOptions.ms_DebugEnabled ) Log( "AIEntityEventCallback " + _target  + " state " + _event);

            if (m_State != AttackState.attacking)
            {
                ForceStop(false);
            }
        }
    }

    /// <summary>
    /// Distance from owner to target, ignoring height when the two are less than 5 m apart
    /// vertically. Example: 2 m apart horizontally and 3 m up gives 2; 2 m apart and 6 m up gives
    /// about 6.32.
    /// </summary>
    private float GetDistToTarget()
    {
        Vector3 toTarget = m_Owner.position - m_Target.transform.position;

        if (Mathf.Abs(toTarget.y) < 5f)
        {
            toTarget.y = 0f;
        }
        
        float dist = toTarget.magnitude;

        if ( DebugOptions.ms_DebugEnabled )
        {
            Log( "StateMeleeAttack: GetDistToTarget " + dist + " state " + m_State );
        }
        return dist;
    }

    protected override void DoPop()
    {
        //if we are popping we must have not stabbed them in the face.... so hide our swords!
        if (m_AIEntity is AgentAI)
        {
            m_AIEntity.MoveSwordToBack();
        }

        // Unregisters the target callbacks, then reports the attack as interrupted. If DoDamage
        // already ran, InvokeDelegate does nothing here.
        RemoveEvents();
        InvokeDelegate(true);
        
        // Only the -1 meaning "nothing stored" is skipped, so a weapon in any slot, slot 0
        // included, is brought back out.
        if (m_WeaponIndexWas >= 0)
        {
            m_AIEntity.m_Weapons.GetSpecificWeaponOut(m_WeaponIndexWas);
        }
    }

    /// <summary>
    /// Only the state's own GoToTransform is tracked. A finished run returns to idle so Update can
    /// choose again. A finished charge stays in charging until the attack range is reached.
    /// </summary>
    public override void OnChildComplete( State _state )
    {
		if ( _state == m_GotoTrans )
		{
			if ( DebugOptions.ms_DebugEnabled ) Log( "StateMeleeAttack: OnChildComplete " + _state );
			m_GotoTrans = null;

			if ( m_State == AttackState.running )
			{
				m_State = AttackState.idle;
			}
		}        
    }

    /// <summary>
    /// Clears any existing child, then chases the target at run speed with a GoToTransform that
    /// re-navigates every 0.5 s.
    /// </summary>
    private void DoRun()
    {
        Log( "StateMeleeAttack: DoRun" );
        m_State = AttackState.running;

        PopChildren();

        m_AIEntity.SetAnimValue( AIEntity.m_APSubmit, false, true );
        m_GotoTrans = new GoToTransform(
            m_Owner,
            m_AIEntity.m_Locomotion,
            m_Target.transform,
            1.0f, 2.0f, Vector3.zero, MoveType.RUN, false,
			m_Networked);

		m_GotoTrans.m_RenavTime = 0.5f;

		AddChild( m_GotoTrans, m_Networked );
    }

    /// <summary>
    /// Works like DoRun but uses the configured move type. It enters the charging phase, which
    /// CanPushState protects from interruption.
    /// </summary>
    private void DoCharge()
    {
        Log( "StateMeleeAttack: DoCharge" );
        m_State = AttackState.charging;

        PopChildren();

        m_GotoTrans = new GoToTransform(
            m_Owner,
            m_AIEntity.m_Locomotion,
            m_Target.transform,
            2.0f, 0.5f, Vector3.zero, m_MoveType, false,
			m_Networked);

		m_GotoTrans.m_RenavTime = 0.5f;

		AddChild( m_GotoTrans, m_Networked );
    }

    /// <summary>
    /// Starts the swing. On the server, the owner's and target's positions and their yaw, packed by
    /// DegreesToU8, are broadcast first. Movement is then halted before the animation trigger
    /// fires.
    /// </summary>
    public void DoAttack()
    {
		if (NetworkServer.active && m_Target != null)
		{
			m_AIEntity.CallRpcStateMeleeAttackDoAttack(m_NID, m_Networked, m_Owner.position, Utils.DegreesToU8(m_Owner.rotation.eulerAngles.y), m_Target.GetNID(), m_Target.transform.position, Utils.DegreesToU8(m_Target.transform.rotation.eulerAngles.y));
		}

		if (m_GotoTrans != null)
		{
			m_GotoTrans.ForceStop(false);
		}
		m_AIEntity.m_Locomotion.SetEmergencyStop();

		// When charging is enabled and not yet active, DoCharge pushes a new GoToTransform child.
		// m_State is then overwritten with attacking just below.
		if ( m_State != AttackState.charging && m_ChargeRange > 0.0f )
		{
			DoCharge();
		}

		if ( DebugOptions.ms_DebugEnabled )
		{
			Log( "StateMeleeAttack: DoAttack" );
		}
		m_State = AttackState.attacking;

		// Giant mechs, detected either by the flag or by their type, do not snap to face the
		// target.
		if (!m_AIEntity.m_IAmAGiantMech)
		{
			if ( DebugOptions.ms_DebugEnabled )
			{
				Log( "StateMeleeAttack: FaceTarget " + m_Target );
			}

			if (!(m_AIEntity is GiantMechAI)) //Vital state faces target during attack
			{
				m_AIEntity.FacePositionInstant(m_Target.transform.position);
			}
		}

        PlaySound();

		if ( m_AIEntity.IsHuman() )
		{
			if( m_AnimIndex == 1 ) //Hack to check for attacks that require directions
			{
				// Example: with the owner at height 0 and the target at 2, the target is more than
				// 1.5 above, so animation 2 is used instead of 1.
				Vector3 start = m_Target.transform.position;
				if( start.y > m_AIEntity.transform.position.y + 1.5f ) //Forgiving Measurement, we don't want them to always demand a weapon if the difference in height is small or miniscule
				{
					m_AIEntity.SetAnimValueInt(AIEntity.m_APMeleeAnim, 2);
				}
				else
				{
					m_AIEntity.SetAnimValueInt( AIEntity.m_APMeleeAnim, m_AnimIndex );
				}
			}
			else
			{
				m_AIEntity.SetAnimValueInt( AIEntity.m_APMeleeAnim, m_AnimIndex);
			}
		}

		if ( DebugOptions.ms_DebugEnabled )
		{
			Log( "StateMeleeAttack: SetAnimTrigger m_APMeleeTrigger " + m_Target );
		}
		m_AIEntity.SetAnimTrigger( AIEntity.m_APMeleeTrigger);
		m_AIEntity.TriggerMeleeAOEEffect();
		// Restarting the timer here makes the 10 s limit in ShouldExitBecauseOfBackup count from
		// the start of this swing.
		m_AttackTimer = 0f;
	}

    /// <summary>
    /// Weapon attacks play the slash cue at once at the owner's position; kicks play the kick cue
    /// after 0.5 s. A missing cue plays nothing.
    /// </summary>
    private void PlaySound()
    {
        if (m_AnimIndex > 0)
        {
            if(AudioManager.Get().m_SwordSlashCue != null)
            {
                SECTR_AudioSystem.Play(AudioManager.Get().m_SwordSlashCue, m_Owner.position, false);
            }
        }
        else
        {
            if (AudioManager.Get().m_KickCue != null)
            {
                m_AIEntity.PlayDelayedCue(0.5f, AudioManager.Get().m_KickCue);
            }
        }
    }

    /// <summary>
    /// Calls the completion delegate at most once. wasInterrupted is false when the hit landed
    /// (from DoDamage) and true when the state was popped first.
    /// </summary>
    private void InvokeDelegate(bool wasInterrupted)
    {
        if (!m_DelegateInvoked)
        {
            m_DelegateInvoked = true;
            if (m_AttackCompleteDelegate != null)
            {
                m_AttackCompleteDelegate(wasInterrupted);
            }
        }
    }

    /// <summary>
    /// States spawned from the network skip all logic and stay alive. Otherwise the server starts
    /// the attack when the target is in range, charging and running are chosen by distance, and the
    /// state ends when the target is gone, dead, unconscious or ignored, or when an attack runs too
    /// long.
    /// </summary>
    public override bool Update()
    {
		if( !m_SpawnedFromNetwork )
		{
			m_UpdateTimer -= Time.deltaTime;

			if ( m_Target )
			{
				float dist = GetDistToTarget();
				if ( NetworkServer.active )
				{
					if ( m_State != AttackState.attacking )
					{
						float giantMechDroneVerticalAttackRangeBuffer = 0;
						if ( m_TargetAI is FlyingDroneAI || m_TargetAI is GiantMechAI )
						{
							giantMechDroneVerticalAttackRangeBuffer = 2.0f;
						}

						// Example: with m_Range 2 against a flying drone, the attack starts at 2 +
						// 2 + 0.5 = 4.5 m or less.
						if ( dist <= m_Range + giantMechDroneVerticalAttackRangeBuffer + 0.5f )
						{
							if ( DebugOptions.ms_DebugEnabled )
							{
								Log( " attach because range " + dist + " is < " + m_Range );
							}
							DoAttack();
						}
					}
					else if( !( m_AIEntity is GiantMechAI ) && !m_DidDir ) //this way the target does not track the enemy during their melee
					{
						if( m_AnimIndex > 0 ) //Special Melee Exception, If its a special melee, due to timing, lets sadly demand they dont do dir calculation twice.
						{
							m_DidDir = true;
						}
						// While attacking, the owner turns to face the target every frame; attacks
						// with m_AnimIndex > 0 turn only once because m_DidDir is set.
						m_AIEntity.FacePositionInstant( m_Target.transform.position );
					}
				}
				if ( m_ChargeRange > 0.0f )
				{
					if ( ( m_State == AttackState.idle ) || m_State == AttackState.running )
					{
						// Example: with charge range 5 and range 2, charging starts when the
						// target is more than 2 m and up to 5 m away. At 2 m or less, the server's
						// attack check above takes over.
						if ( dist <= m_ChargeRange && dist > m_Range )
						{
							DoCharge();
						}
					}
				}
				if ( m_State == AttackState.idle )
				{
					// Running starts beyond the larger of the charge range and 1 m, so with
					// charging disabled (-1) the threshold is 1 m.
					if ( dist > Mathf.Max( m_ChargeRange, 1.0f) )
					{
						if ( DebugOptions.ms_DebugEnabled )
						{
							Log( " DoRun because  " + dist + " > " + m_ChargeRange );
						}
						DoRun();
					}
				}
			}

			// A target that is null, dead, unconscious or ignored ends the state by returning
			// false.
			if ( m_Target == null || ( m_Target != null && ( m_Target.m_Dead || !m_Target.m_Concious || m_Target.m_IgnoreMe ) ) )
			{
				if ( DebugOptions.ms_DebugEnabled )
				{
					Log( " exit melee because target dead " );
				}
				return false;
			}

            if (ShouldExitBecauseOfBackup())
            {
                return false;
            }
		}
        return true;
    }

    /// <summary>
    /// Counts time only while attacking. It tells Update to end the state once m_AttackTimer
    /// exceeds m_AttackTimerMax.
    /// </summary>
    private bool ShouldExitBecauseOfBackup()
    {
        if (m_State == AttackState.attacking)
        {
            m_AttackTimer += Time.deltaTime;

            if (m_AttackTimer > m_AttackTimerMax)
            {
                return true;
            }
        }
        return false;
    }
}
