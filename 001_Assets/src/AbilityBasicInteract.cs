/*
 * Lets an entity interact with a world object. Hits are filtered to interactable targets, hovering
 * a valid target advances the ability, and going active pushes a queue or interact state onto the
 * AI. A double click in the prepped phase sets m_Sprint, which picks Sprint over Run for the move.
 * That flag reaches other peers through GetNetworkSpecificInfo and ApplyExtraNetworkSpecificInfo.
 */
using UnityEngine;

public class AbilityBasicInteract : Ability
{
	[System.Serializable]
	public class AbilityData : Ability.AbilityData
	{
		public bool m_TargetRequiresInformationTerminal;

		public bool m_TargetRequiresIsGenericPlayerAction;

		public AbilityData()
		{
		}

		public AbilityData(int uid)
			: base(uid)
		{
		}

		public override Ability Create(UID owner)
		{
			return new AbilityBasicInteract(this, owner);
		}
	}

	private bool m_TargetRequiresInformationTerminal;

	private bool m_TargetRequiresIsGenericPlayerAction;

	/// <summary>
	/// True after a click with a count of two or more; it is read when the queue or interact state
	/// is pushed.
	/// </summary>
	private bool m_Sprint;

	public AbilityBasicInteract(Ability.AbilityData _data, UID _owner)
		: base(_data, _owner)
	{
		AbilityData abilityData = (AbilityData)_data;
		m_TargetRequiresInformationTerminal = abilityData.m_TargetRequiresInformationTerminal;
		m_TargetRequiresIsGenericPlayerAction = abilityData.m_TargetRequiresIsGenericPlayerAction;
	}

	/// <summary>
	/// A target needs a BasicInteractable that accepts this entity; the flags then add an
	/// InformationTerminal check or require a generic player action.
	/// </summary>
	private bool IsValidTarget(Transform target)
	{
		BasicInteractable component = target.GetComponent<BasicInteractable>();
		if (component != null && component.IsInteractable(m_AIEntity))
		{
			if (m_TargetRequiresInformationTerminal)
			{
				InformationTerminal component2 = target.GetComponent<InformationTerminal>();
				if (component2 == null || !component2.IsInteractable(m_AIEntity))
				{
					return false;
				}
			}
			if (m_TargetRequiresIsGenericPlayerAction)
			{
				if (!component.m_IsGenericPlayerAction)
				{
					return false;
				}
				// For vents, a generic action is allowed only while the poison network is not
				// working or the entity is immune to poison.
				Vent component3 = target.GetComponent<Vent>();
				if (component3 != null)
				{
					if (!component3.m_PoisonNetwork.IsWorking() || m_AIEntity.IsImmuneToPoison())
					{
						return true;
					}
					return false;
				}
			}
			return true;
		}
		return false;
	}

	protected override int FindValidTargetReady(RaycastHit[] hits)
	{
		for (int i = 0; i < hits.Length; i++)
		{
			if (IsValidTarget(GetTransform(hits[i])))
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// The prepped and ready phases use the same target filter.
	/// </summary>
	protected override int FindValidTargetPrepped(RaycastHit[] hits)
	{
		return FindValidTargetReady(hits);
	}

	protected override void ActiveStart()
	{
		base.ActiveStart();
		InteractWithTarget(m_Target);
	}

	private void InteractWithTarget(Transform target, bool clearStack = true)
	{
		if (DebugOptions.ms_DebugNetEnabled)
		{
			m_AIEntity.NetLog(string.Concat(m_Owner, " InteractWithTarget ", target, " m_Sprint ", m_Sprint));
		}
		if (target == null)
		{
			Debug.LogError(string.Concat(m_Owner, " attempt to interact with null target "));
		}
		else if (target.GetComponent<BasicQueue>() != null)
		{
			m_AIEntity.PushStateBasicQueue(target.GetComponent<BasicQueue>(), true, false, (!m_Sprint) ? MoveType.Run : MoveType.Sprint);
		}
		else if (!SrNetworkManager.RemoteClient)
		{
			BasicInteractable component = target.GetComponent<BasicInteractable>();
			if (component != null)
			{
				m_AIEntity.PushStateBasicInteract(component, true, false, (!m_Sprint) ? MoveType.Run : MoveType.Sprint, null, null, true);
			}
		}
	}

	protected override void HandleMouseOverReady(RaycastHit hit)
	{
		AdvanceAbility(GetTransform(hit));
	}

	/// <summary>
	/// Moving the mouse off the prepped target cancels the ability.
	/// </summary>
	protected override void HandleMouseOutPrepped(Transform target)
	{
		Cancel();
	}

	public override ExtraAbilityData GetNetworkSpecificInfo()
	{
		ExtraAbilityData result = default(ExtraAbilityData);
		result.m_Sprint = m_Sprint;
		if (DebugOptions.ms_DebugNetEnabled)
		{
			m_AIEntity.NetLog(" GetNetworkSpecificInfo Baisic Interact " + result.m_Sprint);
		}
		return result;
	}

	public override void ApplyExtraNetworkSpecificInfo(ExtraAbilityData _extra)
	{
		if (DebugOptions.ms_DebugNetEnabled)
		{
			m_AIEntity.NetLog(string.Concat(m_Owner, " ApplyExtraNetworkSpecificInfo Baisic Interact ", _extra.m_Sprint));
		}
		m_Sprint = _extra.m_Sprint;
	}

	protected override void HandleMouseClickPrepped(RaycastHit hit, MouseButton mBtn, int clickCount)
	{
		// One click gives Run and a double click gives Sprint; for example, a clickCount of 2 sets
		// m_Sprint true.
		m_Sprint = clickCount >= 2;
		if (DebugOptions.ms_DebugNetEnabled)
		{
			m_AIEntity.NetLog(string.Concat(m_Owner, " HandleMouseClickPrepped m_Sprint ", m_Sprint, " clickCount ", clickCount));
		}
		base.HandleMouseClickPrepped(hit, mBtn, clickCount);
	}
}
