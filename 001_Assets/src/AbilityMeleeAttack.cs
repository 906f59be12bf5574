/*
 * Defines a melee charge-attack ability. Its serializable data holds range, animation indices,
 * damage, damage modifier, knockback and move type, and Create builds the ability from that data.
 * The AI decides whether to use the ability from the age of a squad charge-attack event.
 * Activation hands the target to the AI entity's DoMeleeAttack, with AttackComplete as the
 * callback. That callback either starts the cooldown or refunds the energy when the attack was
 * interrupted.
 */
using UnityEngine;

public class AbilityMeleeAttack : Ability
{
	public delegate void AttackCompleteDelegate(bool wasInterrupted);

	[System.Serializable]
	public class AbilityData : Ability.AbilityData
	{
		public float m_AttackRange = 5f;
		public int m_AttackAnimIndex;
		public int m_ChargeAnimIndex;
		public float m_Damage = 20f;
		public ModifierType m_DamageModifier;
		public float m_Knockback = 1.0f;
		public MoveType m_MoveType;
		
		public AbilityData()
		{
		}
		
		public AbilityData(int uid)
			: base(uid)
		{
		}
		
		public override Ability Create(UID owner)
		{
			return new AbilityMeleeAttack(this, owner);
		}
	}
	private AbilityMeleeAttack.AbilityData m_Data;
	
	
	public AbilityMeleeAttack(Ability.AbilityData _data, UID _owner)
		: base(_data, _owner)
	{
		// Marks the owning AI entity as able to charge attack and records that this ability is
		// what provides that flag.
		m_AIEntity.m_AIAbilities |= AIAbilities.ChargeAttack;
		m_ProvidesAIAbility = AIAbilities.ChargeAttack;
		// The cast succeeds only for data of this class's AbilityData type, which is what Create
		// passes in.
		m_Data = (AbilityMeleeAttack.AbilityData)_data;
	}

	/// <summary>
	/// Reports a fixed range of 20 and a radius of zero, independent of m_AttackRange.
	/// </summary>
	public override void GetAOEData(out float range, out float radius)
	{
		//Melee has unique implementation with no standard AoE
		range = 20f;
		radius = 0f;
	}

	public override void AutoActivateOn(Transform _victim)
	{
		// Schedules a squad charge-attack event 0 to 10 seconds ahead, then advances the ability
		// twice toward the victim.
		float delay = 0f + Random.value * 10f;
		SquadManager.Get().AddSquadEventFuture(m_Owner, m_AIEntity.m_SquadID, SquadEvents.CHARGE_ATTACK, delay);
		AdvanceAbility(Vector3.zero, _victim, false, false);
		AdvanceAbility(Vector3.zero, _victim, false, false);
	}
	
	public override bool ShouldAIPerformAbility()
	{
		if (IsCoolingDown() || !HasEnoughEnergy(GetEnergyCost()))
		{
			return false;
		}
		
		// The event's age drives the decision below, and a negative age blocks the attack
		// outright.
		float age = SquadManager.Get().GetEventAge(m_AIEntity.m_SquadID, SquadEvents.CHARGE_ATTACK) ;
		
		//  sqaud event says NO!
		if (age < 0) 
		{
			LogDebug (" no Melee (charge)  because age " + age + " <0)");
			return false;
		}
		
		// The chance grows by 0.01 per unit of age and is capped at 0.2. For example, age 10 gives
		// 0.1, while age 30 gives 0.3, which is clamped to 0.2.
		float prob =  age * .01f ;
		if  ( prob > 2*.1f )
		{
			prob = 2*.1f;
		}
		
		// The attack goes ahead only when the random roll does not exceed prob.
		if ( Random.value > prob) 
		{
			LogDebug (" no Charge attack because rand < sinceShot  + age " + age+ "... prob " + prob);
			return false;
		}
		
		LogDebug (" Charge attack because rand > sinceShot  + age " + age+ "... prob " + prob);
		return true;
	}


	// Calls Ai Entity.DoMeleeAttack and sends it the melee attack info
	void Start(Transform target)
	{
		// Without a target that carries a UID, the method only logs a warning, and nothing is
		// handed to DoMeleeAttack.
		UID victimUID = (target == null) ? null : target.GetComponent<UID>();
		if ( victimUID == null )
		{
			Debug.LogWarning("TODO: set this up to work for a position as well as a target");
			return;
		}

		// Passes the range values, animations, move type, scaled damage and knockback to the
		// entity, with AttackComplete as the callback it reports back through.
		if (m_AIEntity.DoMeleeAttack(m_Data.m_AttackRange, m_Range, victimUID, m_Data.m_AttackAnimIndex, m_Data.m_ChargeAnimIndex,
		                        m_Data.m_MoveType, GetDamage(), m_Data.m_Knockback, AttackComplete, m_Owner.m_IsControllable))
		{
		}
	}

	private float GetDamage()
	{
		// Scales base damage by the owner's modifier, so 20 with a modifier of 1.5 gives 30.
		// Damage is unchanged when there are no mods or the modifier type is Default.
		float damage = m_Data.m_Damage;
		if (m_Mods != null && m_Data.m_DamageModifier != ModifierType.Default)
		{
			damage *= m_Mods.GetModifier(m_Data.m_DamageModifier);
		}
		return damage;
	}

	void Stop()
	{
	}

	// sets AI back into its former state and start cooldown for this ability
	public void AttackComplete(bool wasInterrupted)
	{
		// A completed attack starts the cooldown and updates the enabled state. An interrupted one
		// gives back the energy cost by draining a negative amount.
		if ( !wasInterrupted )
		{
			StartCooldown();
			UpdateEnabled();
		}
		else
		{
			m_Energy.DrainEnergyAmount( -GetEnergyCost() ); // restore the energy cost, if it wasn't used for something
		}
	}
	
	protected override void ActiveStart()
	{
		base.ActiveStart();
		Start(m_Target);
	}
	
	protected override int FindValidTargetPrepped(RaycastHit[] hits)
	{
		for (int i=0; i<hits.Length; i++)
		{
			//  provide an AI and a non-ally
			Transform target = GetTransform(hits[i]);

			AIEntity targetEntity = target.GetComponent<AIEntity>();

			// Scanning stops at the first hit that lacks a UID or AIEntity and returns -1 without
			// checking any later hits.
			if (target == null || target.GetComponent<UID>() == null || targetEntity == null)
			{
				return -1;   //Melee only works on AIEntity objects with UIDs
			}

			// Returns the index of the first hit that is neither an ally of the owner nor a
			// TurretAI.
			if (!m_Owner.IsAlly(GetTransform(hits[i])) && !(targetEntity is TurretAI)) 
				//Can't target the player's Allies, and also player can't melee turrets
			{
				return i;
			}
		}
		
		return -1;
	}
	
}
