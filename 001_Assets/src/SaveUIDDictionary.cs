/*
 * Turns dictionaries into pairs of parallel lists, a form XmlSerializer can write where Dictionary
 * is not, and rebuilds them on load. SaveUIDDictionary stores entity keys as numeric ids and maps
 * them back through AIWorld's lookup, dropping entries whose id no longer resolves. SaveDictionary
 * keeps its keys unchanged. In both, the key and the value at the same index belong together.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

// Lists each concrete type that may appear as a value, so XmlSerializer can write and read derived
// types held through a base-typed field.
[XmlInclude(typeof(Selectable.SaveStateSelectable))]
[XmlInclude(typeof(CctvCamera.SuspicionTargetSave))]
[XmlInclude(typeof(QGiveItem.SaveQGiveItem))]
[XmlInclude(typeof(AIEntity.SaveStateAIEntity))]
[XmlInclude(typeof(Items.SaveItems))]
[XmlInclude(typeof(Health.SaveStateHealth))]
[XmlInclude(typeof(Abilities.SaveAbilities))]
[XmlInclude(typeof(Pickup.SaveComponentPickup))]
[XmlInclude(typeof(Weapons.SaveWeapons))]
[XmlInclude(typeof(QBase.QSave))]
[XmlInclude(typeof(AbilityHijack.SaveAbilityHijack))]
[XmlInclude(typeof(Ability.SaveAbility))]
[XmlInclude(typeof(QRelayBeaconPings.SaveQRelayBeaconPings))]
[XmlInclude(typeof(QDataTerminalAccessed.SaveQDataTerminalAccessed))]
[XmlInclude(typeof(QPickupItemAquired.SaveQPickupItemAquired))]
[XmlInclude(typeof(QuestBase.SaveQuest))]
[XmlInclude(typeof(VIPType))]
[XmlInclude(typeof(QWait.SaveQWait))]
[XmlInclude(typeof(QAGiveItem.SaveQAGiveItem))]
[XmlInclude(typeof(CompoundArea.SaveCompoundArea))]
[XmlInclude(typeof(RelayBeacon.SaveRelayBeacon))]
[XmlInclude(typeof(QuestElement.SaveQuestElement))]
[XmlInclude(typeof(QASelectLocation.SaveQASelectLocation))]
[XmlInclude(typeof(QASpawnVIP.SaveQASpawnVIP))]
[XmlInclude(typeof(SaveQuestAction))]
[XmlInclude(typeof(StateBasicInteraction.SaveStateBasicInteract))]
[XmlInclude(typeof(QASelectFacility.SaveQASelectFacility))]
[XmlInclude(typeof(FollowState.SaveStateFollow))]
[XmlInclude(typeof(CctvCamera.SaveStateCCTVCamera))]
[XmlInclude(typeof(StatePatrolGraph.SaveStatePatrolGraph))]
[XmlInclude(typeof(CarAI.SaveStateCarAIEntity))]
[XmlInclude(typeof(QAQuestList.SaveQAQuestList))]
[XmlInclude(typeof(QSelectLocation.SaveQSelectLocation))]
[XmlInclude(typeof(GoToPoint.SaveStateGotoPoint))]
[XmlInclude(typeof(Energy.SaveStateEnergy))]
[XmlInclude(typeof(AgentAI.SaveStateAgentAI))]
[XmlInclude(typeof(Hackable.SaveHackable))]
[XmlInclude(typeof(VIP.SaveVIP))]
[XmlInclude(typeof(QRPurchaseInfo.SaveQRPurchaseInfo))]
[XmlInclude(typeof(QSpawnVIP.SaveQSpawnVIP))]
[XmlInclude(typeof(QPurchaseInfo.SaveQPurchaseInfo))]
[XmlInclude(typeof(StateDoJob.SaveStateDoJob))]
[XmlInclude(typeof(CompoundArea.SquadSize))]
[XmlInclude(typeof(QRWait.SaveQRWait))]
[XmlInclude(typeof(SaveQuestReaction))]
[XmlInclude(typeof(Compound.SaveCompound))]
[XmlInclude(typeof(QARandomQuestList.SaveQARandomQuestList))]
[XmlInclude(typeof(Wardrobe.SaveWardrobe))]
[XmlInclude(typeof(Identity.SaveIdentity))]
[XmlInclude(typeof(BreakableProp.SaveBreakableProp))]
[XmlInclude(typeof(Facility.SaveFacility))]
[XmlInclude(typeof(Repairable.SaveRepairable))]
public class SaveUIDDictionary<TValue>
{
	// Index i of m_Values pairs with index i of m_Keys, so both lists must stay the same length.
	public List<TValue> m_Values;
	public List<uint> m_Keys;
	
	public SaveUIDDictionary()
	{}
	
	// Walks the dictionary once and appends each value and id in step, so the pairing holds
	// whatever the enumeration order; an empty dictionary gives two empty lists.
	public static SaveUIDDictionary<TValue> FromDictionary(Dictionary<UID, TValue> _dic)
	{
		SaveUIDDictionary<TValue> sd = new SaveUIDDictionary<TValue>();
		sd.m_Values = new List<TValue>();
		sd.m_Keys = new List<uint>();
		foreach (KeyValuePair<UID, TValue> kvp in _dic)
		{
			sd.m_Values.Add(kvp.Value);
			sd.m_Keys.Add(kvp.Key.GetID());
		}
		return sd;
	}
	
	public Dictionary<UID, TValue> ToDictionary()
	{
		Dictionary<UID, TValue> _dic = new Dictionary<UID, TValue>();
		for (int i = 0; i < m_Values.Count; i++)
		{
			// A saved id with no live entity is logged and skipped, so the rebuilt dictionary can
			// hold fewer entries than were saved.
			UID uid = AIWorld.Get().GetUID(m_Keys[i]);
			if(uid == null)
			{
				Debug.LogError("SaveUIDDictionary: failed to find UID " + m_Keys[i]);
				continue;
			}

			// If two saved entries resolve to the same UID, Add throws ArgumentException.
			_dic.Add(uid, m_Values[i]);
		}
		return _dic;
	}
}

/*************************************************************************/

public class SaveDictionary<TKey, TValue>
{
	public List<TValue> m_Values;
	public List<TKey> m_Keys;
	
	public SaveDictionary()
	{}
	
	/// <summary>
	/// Uses the same pairing scheme as above, without any id conversion.
	/// </summary>
	public static SaveDictionary<TKey, TValue> FromDictionary(Dictionary<TKey, TValue> _dic)
	{
		SaveDictionary<TKey, TValue> sd = new SaveDictionary<TKey, TValue>();
		sd.m_Values = new List<TValue>();
		sd.m_Keys = new List<TKey>();
		foreach (KeyValuePair<TKey, TValue> kvp in _dic)
		{
			sd.m_Values.Add(kvp.Value);
			sd.m_Keys.Add(kvp.Key);
		}
		return sd;
	}
	
	public Dictionary<TKey, TValue> ToDictionary()
	{
		Dictionary<TKey, TValue> _dic = new Dictionary<TKey, TValue>();
		for (int i = 0; i < m_Values.Count; i++)
		{
			// The count comes from m_Values, so m_Keys must be at least as long; a duplicate key
			// makes Add throw.
			_dic.Add(m_Keys[i], m_Values[i]);
		}
		return _dic;
	}
}
