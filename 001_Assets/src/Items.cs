using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// What an entity has equipped, slot by slot (gear, augmentations, weapons, weapon
/// augmentations), and the item prototypes it carries. Equipping an item gives the entity the
/// item's modifiers, abilities and weapon; a weapon augmentation works only while its weapon is
/// drawn.
/// </summary>
public class Items : MonoBehaviour, ILoadSave, IRespawnable
{
	/// <summary>
	/// Modifiers of an item are owned by this plus the item id, so they are removed with it.
	/// </summary>
	private const ulong ItemModifierOwner = 0x4954454D00000000;

	public int m_GearSlots = 2;
	public int m_WeaponSlots = 1;

	[Tooltip("The items the entity comes with, equipped as it spawns (its weapon, for one).")]
	public int[] m_DefaultItemIDs = new int[0];
	[Tooltip("Chance that the entity carries the pistol item below when it spawns.")]
	public float m_PistolChance;
	public int m_PistolItemID = -1;

	private readonly List<int>[] m_Equipped = new List<int>[(int)ItemSlotTypes.Max];
	private readonly List<ItemPrototype> m_CarriedPrototypes = new List<ItemPrototype>();
	private SaveItems m_RestoreFrom;

	/// <summary>
	/// The equipped item ids as two lists of the same length: slot index, item id (an item goes
	/// back into the slots of its own slot type).
	/// </summary>
	public class SaveItems : SaveComponentBase
	{
		public List<int> m_SlotIndices = new List<int>();
		public List<int> m_ItemIDs = new List<int>();

		public SaveItems()
		{
		}

		public SaveItems(Items items)
		{
			for (int type = 0; type < items.m_Equipped.Length; type++)
			{
				List<int> slots = items.m_Equipped[type];
				for (int i = 0; slots != null && i < slots.Count; i++)
				{
					if (slots[i] >= 0)
					{
						m_SlotIndices.Add(i);
						m_ItemIDs.Add(slots[i]);
					}
				}
			}
		}
	}

	public SaveComponentBase CreateSave()
	{
		return new SaveItems(this);
	}

	public void FromSave(SaveComponentBase _parent)
	{
		SaveItems save = _parent as SaveItems;
		if (save == null)
		{
			return;
		}

		RemoveAll();
		for (int i = 0; i < save.m_ItemIDs.Count; i++)
		{
			Add(save.m_ItemIDs[i], save.m_SlotIndices[i], true, -1);
		}
	}

	/// <summary>
	/// The items the next Respawned restores (the items of the agent this one replaces).
	/// </summary>
	public void SetSaveFileToRestoreFrom(SaveItems save)
	{
		m_RestoreFrom = save;
	}

	/// <summary>
	/// On the server the pending items are restored; a remote client gets those from the server.
	/// The entity's own items are equipped where it lacks them, on every peer, since each one
	/// makes its weapons.
	/// </summary>
	public void Respawned(bool remoteClient)
	{
		if (!remoteClient && m_RestoreFrom != null)
		{
			FromSave(m_RestoreFrom);
			m_RestoreFrom = null;
		}
		foreach (int itemID in m_DefaultItemIDs)
		{
			if (!HasEquipped(itemID))
			{
				Add(itemID, -1, true, -1);
			}
		}
		UpdateCarryPrototypes();
	}

	private List<int> GetSlots(ItemSlotTypes type)
	{
		if (m_Equipped[(int)type] == null)
		{
			m_Equipped[(int)type] = new List<int>();
		}
		return m_Equipped[(int)type];
	}

	private static ItemManager.ItemData GetData(int itemID)
	{
		return itemID >= 0 ? Manager.GetItemManager().GetItemData(itemID) : null;
	}

	public int GetItemSlotCount(ItemSlotTypes type)
	{
		Modifiers mods = GetComponent<Modifiers>();
		switch (type)
		{
			case ItemSlotTypes.Gear:
				return m_GearSlots + (mods != null ? Mathf.RoundToInt(mods.GetModifierAdditive(ModifierType.GearSlotIncrease)) : 0);
			case ItemSlotTypes.Weapon:
				return m_WeaponSlots + (mods != null ? Mathf.RoundToInt(mods.GetModifierAdditive(ModifierType.WeaponCountIncrease)) : 0);
			case ItemSlotTypes.Max:
				return 0;
			default:
				return 1;
		}
	}

	public bool CanAssignToSlot(ItemSlotTypes type, int slotIndex)
	{
		return slotIndex >= 0 && slotIndex < GetItemSlotCount(type);
	}

	public ItemManager.ItemData GetEquippedItem(ItemSlotTypes type, int slotIndex)
	{
		// No slot type chosen (an augmentation page with no slot picked) holds nothing.
		if (type < 0 || type >= ItemSlotTypes.Max)
		{
			return null;
		}
		List<int> slots = GetSlots(type);
		return slotIndex >= 0 && slotIndex < slots.Count ? GetData(slots[slotIndex]) : null;
	}

	public bool HasEquipped(int itemID)
	{
		foreach (List<int> slots in m_Equipped)
		{
			if (slots != null && slots.Contains(itemID))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// The item fits the slot, and is not already equipped in another slot.
	/// </summary>
	public bool CanEquipItem(ItemManager.ItemData itemData, ItemManager.ItemData equipped, int slotIndex)
	{
		if (itemData == null || itemData.m_Slot == ItemSlotTypes.Max)
		{
			return false;
		}
		if (slotIndex >= 0 && !CanAssignToSlot(itemData.m_Slot, slotIndex))
		{
			return false;
		}
		return !HasEquipped(itemData.m_ID) || equipped == itemData;
	}

	/// <summary>
	/// Equips the item in the slot (the first free one for -1) and returns the ids of the items it
	/// replaced.
	/// </summary>
	public List<int> Add(int itemID, int slotIndex, bool applyEffects, int attachmentPoint)
	{
		ItemManager.ItemData data = GetData(itemID);
		if (data == null)
		{
			Debug.LogError("Trying to equip unknown item " + itemID, transform);
			return new List<int>();
		}

		List<int> slots = GetSlots(data.m_Slot);
		if (slotIndex < 0)
		{
			slotIndex = slots.IndexOf(-1);
			if (slotIndex < 0)
			{
				slotIndex = slots.Count < GetItemSlotCount(data.m_Slot) ? slots.Count : 0;
			}
		}
		while (slots.Count <= slotIndex)
		{
			slots.Add(-1);
		}

		List<int> replaced = Remove(data.m_Slot, slotIndex, applyEffects);
		slots[slotIndex] = itemID;
		if (applyEffects)
		{
			ApplyEffects(data, attachmentPoint);
		}
		return replaced;
	}

	public List<int> Remove(ItemSlotTypes type, int slotIndex, bool applyEffects)
	{
		List<int> removed = new List<int>();
		List<int> slots = GetSlots(type);
		if (slotIndex >= 0 && slotIndex < slots.Count && slots[slotIndex] >= 0)
		{
			int itemID = slots[slotIndex];
			slots[slotIndex] = -1;
			if (applyEffects)
			{
				RemoveEffects(GetData(itemID));
			}
			removed.Add(itemID);
		}
		return removed;
	}

	public void RemoveWeapons(bool applyEffects)
	{
		foreach (ItemSlotTypes type in new[] { ItemSlotTypes.WeaponPistol, ItemSlotTypes.Weapon })
		{
			for (int i = 0; i < GetSlots(type).Count; i++)
			{
				Remove(type, i, applyEffects);
			}
		}
	}

	public void RemoveAll()
	{
		for (int type = 0; type < m_Equipped.Length; type++)
		{
			for (int i = 0; i < GetSlots((ItemSlotTypes)type).Count; i++)
			{
				Remove((ItemSlotTypes)type, i, true);
			}
		}
	}

	private bool AbilityAllowed(ItemManager.ItemData data, int index)
	{
		AgentAI agent = GetComponent<AgentAI>();
		if (agent == null || data.m_AbilityMasks == null || index >= data.m_AbilityMasks.Count)
		{
			return true;
		}
		return (data.m_AbilityMasks[index] & (1 << (int)agent.m_Class)) != 0;
	}

	private void ApplyEffects(ItemManager.ItemData data, int attachmentPoint)
	{
		// A weapon augmentation works only while its weapon is out.
		if (data.m_Slot == ItemSlotTypes.WeaponAugmentation)
		{
			return;
		}

		Modifiers mods = GetComponent<Modifiers>();
		if (mods != null && data.m_Modifiers != null)
		{
			mods.AddModifiers(data.m_Modifiers, ItemModifierOwner + (ulong)data.m_ID);
		}

		Abilities abilities = GetComponent<Abilities>();
		for (int i = 0; abilities != null && data.m_AbilityIDs != null && i < data.m_AbilityIDs.Count; i++)
		{
			if (AbilityAllowed(data, i) && abilities.CanAddAbility(data.m_AbilityIDs[i]))
			{
				abilities.AddAbility(data.m_AbilityIDs[i], data);
			}
		}

		Weapons weapons = GetComponent<Weapons>();
		if (weapons != null && (data.m_Slot == ItemSlotTypes.Weapon || data.m_Slot == ItemSlotTypes.WeaponPistol))
		{
			weapons.AddWeapon(data.m_WeaponType, attachmentPoint);
		}
	}

	private void RemoveEffects(ItemManager.ItemData data)
	{
		if (data == null || data.m_Slot == ItemSlotTypes.WeaponAugmentation)
		{
			return;
		}

		Modifiers mods = GetComponent<Modifiers>();
		if (mods != null && data.m_Modifiers != null)
		{
			mods.RemoveModifiers(data.m_Modifiers, ItemModifierOwner + (ulong)data.m_ID);
		}

		Abilities abilities = GetComponent<Abilities>();
		for (int i = 0; abilities != null && data.m_AbilityIDs != null && i < data.m_AbilityIDs.Count; i++)
		{
			abilities.RemoveAbility(data.m_AbilityIDs[i]);
		}

		Weapons weapons = GetComponent<Weapons>();
		if (weapons != null && (data.m_Slot == ItemSlotTypes.Weapon || data.m_Slot == ItemSlotTypes.WeaponPistol))
		{
			weapons.RemoveWeapon(data.m_WeaponType);
		}
	}

	public ItemManager.ItemData GetWeaponAugmentation(WeaponType weaponType)
	{
		foreach (int itemID in GetSlots(ItemSlotTypes.WeaponAugmentation))
		{
			ItemManager.ItemData data = GetData(itemID);
			if (data != null && data.IsValidWeaponAugmentation(weaponType))
			{
				return data;
			}
		}
		return null;
	}

	public void AddWeaponAugmentationEffects(WeaponType weaponType)
	{
		ItemManager.ItemData data = GetWeaponAugmentation(weaponType);
		Modifiers mods = GetComponent<Modifiers>();
		if (data != null && mods != null && data.m_Modifiers != null)
		{
			mods.AddModifiers(data.m_Modifiers, ItemModifierOwner + (ulong)data.m_ID);
		}
	}

	public void RemoveWeaponAugmentationEffects(WeaponType weaponType)
	{
		ItemManager.ItemData data = GetWeaponAugmentation(weaponType);
		Modifiers mods = GetComponent<Modifiers>();
		if (data != null && mods != null && data.m_Modifiers != null)
		{
			mods.RemoveModifiers(data.m_Modifiers, ItemModifierOwner + (ulong)data.m_ID);
		}
	}

	/// <summary>
	/// Gives the entity its pistol at the chance set for it.
	/// </summary>
	public void DoPistolCheck()
	{
		if (m_PistolItemID >= 0 && Random.value < m_PistolChance && !HasEquipped(m_PistolItemID))
		{
			Add(m_PistolItemID, -1, true, -1);
		}
	}

	/// <summary>
	/// The average stealth (negative) or combat (positive) leaning of the equipped items.
	/// </summary>
	public float GetStealthVsCombat()
	{
		float sum = 0f;
		int count = 0;
		foreach (List<int> slots in m_Equipped)
		{
			for (int i = 0; slots != null && i < slots.Count; i++)
			{
				ItemManager.ItemData data = GetData(slots[i]);
				if (data != null)
				{
					sum += data.m_StealthVsCombat;
					count++;
				}
			}
		}
		return count > 0 ? sum / count : 0f;
	}

	public void UpdateCarryPrototypes()
	{
		m_CarriedPrototypes.Clear();
		m_CarriedPrototypes.AddRange(GetComponentsInChildren<ItemPrototype>(true));
	}

	public bool IsCarryingPrototypes()
	{
		UpdateCarryPrototypes();
		return m_CarriedPrototypes.Count > 0;
	}

	/// <summary>
	/// Sends the carried prototypes back into the world and returns their ids.
	/// </summary>
	public List<int> RemovePrototypes()
	{
		UpdateCarryPrototypes();
		List<int> ids = new List<int>();
		foreach (ItemPrototype prototype in m_CarriedPrototypes)
		{
			ids.Add(prototype.PrototypeID);
			prototype.ReturnItem();
		}
		m_CarriedPrototypes.Clear();
		return ids;
	}

	/// <summary>
	/// What the carried prototypes add to the cost of respawning the agent.
	/// </summary>
	public float GetRespawnCost()
	{
		UpdateCarryPrototypes();
		float cost = 0f;
		foreach (ItemPrototype prototype in m_CarriedPrototypes)
		{
			ItemManager.ItemData data = GetData(prototype.PrototypeID);
			if (data != null)
			{
				cost += data.GetCost() * ItemManager.m_ItemRespawnCostMultiplier;
			}
		}
		return cost;
	}
}
