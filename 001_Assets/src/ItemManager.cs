/*
 * Keeps the game's item catalogue and the player's stake in each item: blueprint and prototype
 * ownership, stock counts, random loot picks, and a timed research simulation that spends funds
 * each second until a prototype becomes a blueprint. Every lookup is a linear search by m_ID over
 * the shared m_ItemDefinitions list, and ItemData both holds the serialized definition and the
 * runtime state that save data overwrites. Awake seeds starting ownership before Start snapshots
 * it as the default save, which OnReset later restores. The research loop runs only while hosting.
 * Any change to researcher counts must be followed by RecalcCurrentResearchCost so the cost and
 * rate stay current.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Scene component; other code reaches it through Manager.GetItemManager, which ItemData also falls
/// back on when no manager is passed in.
/// </summary>
public class ItemManager : MonoBehaviour
{
	public ItemManager()
	{
	}

	/// <summary>
	/// Raised by AwardPrototype with the item id, and only when the prototype was not already
	/// owned.
	/// </summary>
	public event ItemManager.OnPrototypeAwardedDelegate OnPrototypeAwarded
	{
		add
		{
			this.m_OnPrototypeAwarded += value;
		}
		remove
		{
			this.m_OnPrototypeAwarded -= value;
		}
	}

	private ItemManager.OnPrototypeAwardedDelegate m_OnPrototypeAwarded;
	private ItemManager.OnResearchedItemsChangedDelegate m_OnResearchedItemsChanged;
	/// <summary>
	/// Raised with no arguments by SetResearchItem and StopResearch after the researcher counts on
	/// an item change.
	/// </summary>
	public event ItemManager.OnResearchedItemsChangedDelegate OnResearchedItemsChanged
	{
		add
		{
			this.m_OnResearchedItemsChanged += value;
		}
		remove
		{
			this.m_OnResearchedItemsChanged -= value;
		}
	}

	/// <summary>
	/// Unity overloads == for destroyed objects, so this returns true once the component is
	/// destroyed even though the C# reference is still held.
	/// </summary>
	public bool IsDestroyed()
	{
		if (this == null)
		{
			return true;
		}
		return false;
	}

	public float ResearchProgressionPerSecond(int id)
	{
		return ItemManager.ResearchProgressionPerSecond(this.GetItemData(id));
	}

	/// <summary>
	/// Returns 0 for a null item, so unknown ids give no progress. With a debug options object
	/// present, the stored rate is scaled, for example 1.6 × 2 = 3.2.
	/// </summary>
	private static float ResearchProgressionPerSecond(ItemManager.ItemData iData)
	{
		if (iData != null)
		{
			if (DebugOptions.Get() != null)
			{
				return iData.m_ResearchProgressionPerSecond * DebugOptions.Get().m_DEBUG_ResearchMul;
			}
			return iData.m_ResearchProgressionPerSecond;
		}
		return 0f;
	}

	public float CurrentResearchCost
	{
		get
		{
			return this.m_CurrentResearchCost;
		}
	}

	/// <summary>
	/// Pre-increments, so from a counter of 0 the first id handed out is 1. The counter is restored
	/// by FromSave and reset to the snapshot's value on reset.
	/// </summary>
	public int GetItemAwarderID()
	{
		this.m_ItemAwarderIDCounter++;
		return this.m_ItemAwarderIDCounter;
	}

	/// <summary>
	/// The ownership seeding has to happen here, before Start builds the default snapshot, so that
	/// a reset returns to the starting ownership.
	/// </summary>
	private void Awake()
	{
		SaveGame.OnReset += new Action<int, bool>(this.OnReset);
		this.InitializeItemData();
		SrNetworkManager.RegisterPrefab(this.m_ItemsPickupTemplate.gameObject);
	}

	/// <summary>
	/// The research loop is started again only through OnHostStarted.
	/// </summary>
	private void OnDisable()
	{
		this.SafeStopCoroutine(ref this.m_ResearchRoutine);
	}

	private void OnDestroy()
	{
		SaveGame.OnReset -= new Action<int, bool>(this.OnReset);
	}

	/// <summary>
	/// Items not available to the player keep whatever ownership flags were serialized on them.
	/// </summary>
	private void InitializeItemData()
	{
		foreach (ItemManager.ItemData itemData in this.m_ItemDefinitions)
		{
			if (itemData.m_AvailableToPlayer)
			{
				itemData.PlayerHasBlueprints = itemData.m_PlayerStartsWithBlueprints;
				itemData.PlayerHasPrototype = itemData.m_PlayerStartsWithPrototype;
				itemData.ResearchStarted = itemData.m_PlayerCanResearchFromStart;
			}
		}
	}

	/// <summary>
	/// The default save is built here, after Awake has seeded the start flags, and OnReset replays
	/// it. Research ticks are tied to the host-started callback rather than started directly.
	/// </summary>
	private void Start()
	{
		this.m_ProgressionManager = Manager.GetProgressionManager();
		this.m_ProgressionManager.CalcProgression();
		ProgressionManager.Get().OnResourcesChanged += new ProgressionManager.OnResourcesChangedDelegate(this.OnResourcesChanged);
		this.m_DefaultItemManagerSave = new ItemManager.SaveItemManager(this);
		SrNetworkManager networkManager = Manager.GetNetworkManager();
		networkManager.HostStarted = (Action<bool>)Delegate.Combine(networkManager.HostStarted, new Action<bool>(this.OnHostStarted));
	}

	/// <summary>
	/// The null check keeps a second research loop from starting if the host reports started more
	/// than once.
	/// </summary>
	private void OnHostStarted(bool started)
	{
		if (started)
		{
			if (this.m_ResearchRoutine == null)
			{
				this.m_ResearchRoutine = base.StartCoroutine(this.ResearchItemRoutine());
			}
		}
		else
		{
			this.SafeStopCoroutine(ref this.m_ResearchRoutine);
		}
	}

	private void OnResourcesChanged()
	{
		this.ReassignResources();
	}

	/// <summary>
	/// Clears and re-adds the same number of researchers on each researching item, so each one is
	/// placed in-house if any are free and external otherwise. Free in-house capacity still counts
	/// researchers held by items not yet processed. Example: a pool of 3, A with 0 in-house and 2
	/// external, B with 2 in-house: A gets 1 in-house and 1 external, then B gets 2 in-house.
	/// </summary>
	private void ReassignResources()
	{
		foreach (ItemManager.ItemData itemData in this.m_ItemDefinitions)
		{
			if (itemData.IsResearching())
			{
				int researcherCount = itemData.GetResearcherCount();
				itemData.InHouseResearchersResearching = 0;
				itemData.ExternalResearchersResearching = 0;
				for (int i = 0; i < researcherCount; i++)
				{
					this.AddResearcher(itemData, false);
				}
				this.RecalcCurrentResearchCost(itemData);
			}
		}
	}

	/// <summary>
	/// Adds a -1 "&lt; Empty &gt;" entry ahead of the items. Dictionary.Add throws on a duplicate
	/// key, so the item ids must be unique. SaveItemManager skips the negative key.
	/// </summary>
	public Dictionary<int, string> GetItemIdsAndNames()
	{
		Dictionary<int, string> dictionary = new Dictionary<int, string>();
		dictionary.Add(-1, "< Empty >");
		using (List<ItemManager.ItemData>.Enumerator enumerator = this.m_ItemDefinitions.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				ItemManager.ItemData itemData = enumerator.Current;
				dictionary.Add(itemData.m_ID, itemData.m_FriendlyName);
			}
		}
		return dictionary;
	}

	/// <summary>
	/// Both arrays follow the definition order, so names[i] belongs to ids[i]. There is no empty
	/// entry here.
	/// </summary>
	public void GetItemIdsAndNames(out string[] names, out int[] ids)
	{
		List<string> list = new List<string>();
		List<int> list2 = new List<int>();
		foreach (ItemManager.ItemData itemData in this.m_ItemDefinitions)
		{
			list.Add(itemData.m_FriendlyName);
			list2.Add(itemData.m_ID);
		}
		names = list.ToArray();
		ids = list2.ToArray();
	}

	/// <summary>
	/// An unknown id logs an error and falls back to Gear rather than throwing.
	/// </summary>
	public ItemSlotTypes GetSlot(int id)
	{
		using (List<ItemManager.ItemData>.Enumerator enumerator = this.m_ItemDefinitions.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				ItemManager.ItemData itemData = enumerator.Current;
				if (itemData.m_ID == id)
				{
					return itemData.m_Slot;
				}
			}
		}
		Debug.LogError("Definition not found for Item with id: " + id);
		return ItemSlotTypes.Gear;
	}

	/// <summary>
	/// Returns the definition's own array, not a copy, so changes to it alter the item. An unknown
	/// id gives an empty array.
	/// </summary>
	public ModifierData5L[] GetModifiers(int id)
	{
		foreach (ItemManager.ItemData itemData in this.m_ItemDefinitions)
		{
			if (itemData.m_ID == id)
			{
				return itemData.m_Modifiers;
			}
		}
		Debug.LogError("Definition not found for Item with id: " + id);
		return new ModifierData5L[0];
	}

	/// <summary>
	/// Unlike GetModifiers, this returns a new array copied from the list.
	/// </summary>
	public int[] GetAbilities(int id)
	{
		foreach (ItemManager.ItemData itemData in this.m_ItemDefinitions)
		{
			if (itemData.m_ID == id)
			{
				return itemData.m_AbilityIDs.ToArray();
			}
		}
		Debug.LogError("Definition not found for Item with id: " + id);
		return new int[0];
	}

	/// <summary>
	/// m_AbilityMasks is read by the same index as m_AbilityIDs, and bit (int)agentClass picks
	/// which classes receive each ability. Example: class value 2 tests bit 4, so mask 6 passes and
	/// mask 1 fails. A holder with no AgentAI (class NONE) gets every ability. The id must resolve
	/// to an item.
	/// </summary>
	public void AddAbilitiesTo(Abilities a, int id)
	{
		if (a != null)
		{
			AgentAI agentAI = a.GetComponent<AgentAI>();
			AgentAI.AgentClass agentClass = AgentAI.AgentClass.NONE;
			if (agentAI != null)
			{
				agentClass = agentAI.GetClass();
			}
			ItemManager.ItemData itemData = this.GetItemData(id);
			for (int i = 0; i < itemData.m_AbilityIDs.Count; i++)
			{
				if (agentClass == AgentAI.AgentClass.NONE || ((1 << (int)agentClass & itemData.m_AbilityMasks[i]) > 0))
				{
					a.AddAbility(itemData.m_AbilityIDs[i], itemData);
				}
			}
		}
	}

	/// <summary>
	/// Keeps input order, and gives a null entry for -1 or any id that matches no item.
	/// </summary>
	public List<ItemManager.ItemData> GetItemDatas(List<int> _itemIds)
	{
		return (from _i in _itemIds
		select this.GetItemData(_i)).ToList<ItemManager.ItemData>();
	}

	/// <summary>
	/// -1 is the empty-slot id and returns null without searching. If ids repeat, the first match
	/// in list order wins.
	/// </summary>
	public ItemManager.ItemData GetItemData(int id)
	{
		if (id == -1)
		{
			return null;
		}
		using (List<ItemManager.ItemData>.Enumerator enumerator = this.m_ItemDefinitions.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				ItemManager.ItemData itemData = enumerator.Current;
				if (itemData.m_ID == id)
				{
					return itemData;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// The random picks come first because AssignItems appends their ids to the awarder's blueprint
	/// and prototype lists, which the next two calls then award.
	/// </summary>
	public void AwardLoot(ItemAwarder iAwarder)
	{
		this.AssignItems(iAwarder);
		this.AwardBlueprints(iAwarder.m_Blueprints);
		this.AwardPrototypes(iAwarder.m_Prototypes);
	}

	/// <summary>
	/// m_RandomItemsSet makes this run once per awarder, so reloading or re-awarding does not roll
	/// again. Each count field is passed by ref and counts down as items are assigned; any amount
	/// left over means the pool ran out.
	/// </summary>
	public void AssignItems(ItemAwarder iAwarder)
	{
		if (iAwarder.m_RandomItemsSet)
		{
			return;
		}
		this.AssignRandomItems(new ItemManager.CheckItemSlotType(ItemManager.CheckItemSlotTypeWeapon), false, ref iAwarder.m_WeaponBlueprints, iAwarder);
		this.AssignRandomItems(new ItemManager.CheckItemSlotType(ItemManager.CheckItemSlotTypeWeapon), true, ref iAwarder.m_WeaponPrototypes, iAwarder);
		this.AssignRandomItems(new ItemManager.CheckItemSlotType(ItemManager.CheckItemSlotTypeAugmentation), false, ref iAwarder.m_AugmentationBlueprints, iAwarder);
		this.AssignRandomItems(new ItemManager.CheckItemSlotType(ItemManager.CheckItemSlotTypeAugmentation), true, ref iAwarder.m_AugmentationPrototypes, iAwarder);
		this.AssignRandomItems(new ItemManager.CheckItemSlotType(ItemManager.CheckItemSlotTypeGear), false, ref iAwarder.m_GearBlueprints, iAwarder);
		this.AssignRandomItems(new ItemManager.CheckItemSlotType(ItemManager.CheckItemSlotTypeGear), true, ref iAwarder.m_GearPrototypes, iAwarder);
		this.AssignRandomItems(new ItemManager.CheckItemSlotType(ItemManager.CheckItemSlotTypeWeaponAugmentations), false, ref iAwarder.m_WeaponAugmentationBlueprints, iAwarder);
		this.AssignRandomItems(new ItemManager.CheckItemSlotType(ItemManager.CheckItemSlotTypeWeaponAugmentations), true, ref iAwarder.m_WeaponAugmentationPrototypes, iAwarder);
		iAwarder.m_RandomItemsSet = true;
	}

	public static bool CheckItemSlotTypeWeapon(ItemSlotTypes iSlotType)
	{
		return iSlotType == ItemSlotTypes.Weapon || iSlotType == ItemSlotTypes.WeaponPistol;
	}

	public static bool CheckItemSlotTypeGear(ItemSlotTypes iSlotType)
	{
		return iSlotType == ItemSlotTypes.Gear;
	}

	public static bool CheckItemSlotTypeAugmentation(ItemSlotTypes iSlotType)
	{
		return iSlotType == ItemSlotTypes.AugmentationArms || iSlotType == ItemSlotTypes.AugmentationBody || iSlotType == ItemSlotTypes.AugmentationHead || iSlotType == ItemSlotTypes.AugmentationLegs;
	}

	public static bool CheckItemSlotTypeWeaponAugmentations(ItemSlotTypes iSlotType)
	{
		return iSlotType == ItemSlotTypes.WeaponAugmentation;
	}

	/// <summary>
	/// Candidates are items flagged for the release, not yet located, owned or being researched. A
	/// matching-slot item is swapped for its earliest prerequisite still in that state, so
	/// prerequisites come out first, and several items can map to the same prerequisite and raise
	/// its odds. Items at or below the current progression form the pick list. It is topped up from
	/// the lowest-progression items above it until it reaches round(lerp(6, max(matches, 6),
	/// progression)). Example: 20 matches at progression 0.5 gives 13. Items of other slot types
	/// are used only when the pick list stays empty.
	/// </summary>
	private ItemManager.ItemData GetRandomAvailableItem(ItemManager.CheckItemSlotType slotTypeDelegate, bool prototype)
	{
		List<ItemManager.ItemData> list = new List<ItemManager.ItemData>();
		List<ItemManager.ItemData> list2 = new List<ItemManager.ItemData>();
		List<ItemManager.ItemData> list3 = new List<ItemManager.ItemData>();
		int num = 0;
		for (int i = 0; i < this.m_ItemDefinitions.Count; i++)
		{
			ItemManager.ItemData itemData = this.m_ItemDefinitions[i];
			if (itemData.m_AvailableFor_ALPHA_BETA_EARLYACCESS && !itemData.ItemHasBeenLocated && !itemData.PlayerHasPrototype && !itemData.PlayerHasBlueprints && !itemData.IsResearching())
			{
				if (slotTypeDelegate(itemData.m_Slot))
				{
					bool flag = false;
					// Walks m_PrereqID links until a prerequisite the player already has, has
					// located or is researching, or the chain ends at a negative id.
					while (itemData.m_PrereqID >= 0 && !flag)
					{
						ItemManager.ItemData itemData2 = this.GetItemData(itemData.m_PrereqID);
						if (!itemData2.ItemHasBeenLocated && !itemData2.PlayerHasPrototype && !itemData2.PlayerHasBlueprints && !itemData2.IsResearching())
						{
							itemData = itemData2;
						}
						else
						{
							flag = true;
						}
					}
					num++;
					if (itemData.m_Progression <= ProgressionManager.progression)
					{
						list.Add(itemData);
					}
					else
					{
						list2.Add(itemData);
					}
				}
				else
				{
					list3.Add(itemData);
				}
			}
		}
		// Sorted ascending so AddItemsToList takes the nearest-progression items first.
		list2 = (from a in list2
		orderby a.m_Progression
		select a).ToList<ItemManager.ItemData>();
		list3 = (from a in list3
		orderby a.m_Progression
		select a).ToList<ItemManager.ItemData>();
		int num2 = 6;
		// Mathf.Lerp clamps its factor to 0..1, so the target size stays between 6 and
		// max(matches, 6).
		int num3 = Mathf.RoundToInt(Mathf.Lerp((float)num2, (float)Mathf.Max(num, num2), ProgressionManager.progression));
		this.AddItemsToList(ref list, ref list2, num3);
		if (list.Count > 0)
		{
			return list[UnityEngine.Random.Range(0, list.Count)];
		}
		this.AddItemsToList(ref list, ref list3, num3);
		if (list.Count > 0)
		{
			return list[UnityEngine.Random.Range(0, list.Count)];
		}
		Debug.LogWarning("Trying to award items when all items have been awarded");
		return null;
	}

	/// <summary>
	/// Moves entries from the front of the source list until the target holds listCount entries. It
	/// does nothing if the target already holds that many.
	/// </summary>
	private void AddItemsToList(ref List<ItemManager.ItemData> addToList, ref List<ItemManager.ItemData> getFromList, int listCount)
	{
		while (addToList.Count < listCount && getFromList.Count > 0)
		{
			addToList.Add(getFromList[0]);
			getFromList.RemoveAt(0);
		}
	}

	/// <summary>
	/// Setting ItemHasBeenLocated removes the item from later candidate lists, so picks stay
	/// distinct both within a call and across the calls in AssignItems. The loop stops early when
	/// no candidate is left, and an error is logged.
	/// </summary>
	private void AssignRandomItems(ItemManager.CheckItemSlotType slotTypeDelegate, bool prototype, ref int count, ItemAwarder iAwarder)
	{
		while (count > 0)
		{
			ItemManager.ItemData randomAvailableItem = this.GetRandomAvailableItem(slotTypeDelegate, prototype);
			if (randomAvailableItem != null)
			{
				randomAvailableItem.ItemHasBeenLocated = true;
				if (prototype)
				{
					iAwarder.m_Prototypes.Add(randomAvailableItem.m_ID);
				}
				else
				{
					iAwarder.m_Blueprints.Add(randomAvailableItem.m_ID);
				}
				count--;
			}
			else
			{
				break;
			}
		}
		if (count > 0)
		{
			Debug.LogError("Ran out of items to award");
		}
	}

	public void AwardBlueprints(List<int> blueprintIDs)
	{
		for (int i = 0; i < blueprintIDs.Count; i++)
		{
			this.AwardBlueprint(blueprintIDs[i]);
		}
	}

	/// <summary>
	/// If the player already held the prototype, it is turned into one counted item in stock.
	/// Progression is recalculated even when the award is only a duplicate warning. The id must
	/// resolve to an item.
	/// </summary>
	public void AwardBlueprint(int id)
	{
		ItemManager.ItemData itemData = this.GetItemData(id);
		if (itemData.PlayerHasBlueprints)
		{
			Debug.LogWarning("Trying to award blueprints for item that has already been awarded: " + itemData.m_ID + ", " + itemData.m_LocName);
		}
		else
		{
			itemData.PlayerHasBlueprints = true;
			if (itemData.PlayerHasPrototype)
			{
				itemData.PlayerHasPrototype = false;
				itemData.Count++;
			}
			NetworkEventPopupManager.Get().CallRpcBluePrintAwardedEvent(itemData.m_ID);
			Debug.Log("Item blueprint found: " + itemData.m_LocName);
		}
		this.m_ProgressionManager.CalcProgression();
	}

	public void AwardPrototypes(List<int> prototypeIDs)
	{
		for (int i = 0; i < prototypeIDs.Count; i++)
		{
			this.AwardPrototype(prototypeIDs[i]);
		}
	}

	/// <summary>
	/// A duplicate award only logs a warning and fires no event. A new award clears the
	/// in-the-world flag and notifies both the network popup and OnPrototypeAwarded.
	/// </summary>
	public void AwardPrototype(int id)
	{
		ItemManager.ItemData itemData = this.GetItemData(id);
		if (itemData.PlayerHasPrototype)
		{
			Debug.LogWarning("Trying to award prototype for item that has already been awarded: " + itemData.m_ID + ", " + itemData.m_LocName);
		}
		else
		{
			itemData.PlayerHasPrototype = true;
			itemData.m_PrototypeIsInTheWorld = false;
			this.m_ProgressionManager.CalcProgression();
			NetworkEventPopupManager.Get().CallRpcPrototypeAwardedEvent(itemData.m_ID);
			if (this.m_OnPrototypeAwarded != null)
			{
				this.m_OnPrototypeAwarded(itemData.m_ID);
			}
		}
	}

	public bool IsResearchingItem(int itemId)
	{
		ItemManager.ItemData itemData = this.GetItemData(itemId);
		return itemData != null && itemData.IsResearching();
	}

	public int GetTotalResearchers(int itemId)
	{
		ItemManager.ItemData itemData = this.GetItemData(itemId);
		if (itemData != null)
		{
			return itemData.GetResearcherCount();
		}
		return 0;
	}

	/// <summary>
	/// Starting research uses up the prototype and adds the required researchers one at a time, so
	/// in-house ones are taken before any external ones are hired.
	/// </summary>
	public void SetResearchItem(int id)
	{
		ItemManager.ItemData itemData = this.GetItemData(id);
		if (itemData != null)
		{
			itemData.PlayerHasPrototype = false;
			itemData.ResearchStarted = true;
			this.AddResearchers(id, itemData.GetResearchersRequired(null));
			if (this.m_OnResearchedItemsChanged != null)
			{
				this.m_OnResearchedItemsChanged();
			}
		}
	}

	private IEnumerator ResearchItemRoutine()
	{
		// Progress uses the real time elapsed between ticks, not the nominal second. Paused time
		// is skipped because lastTime is moved to the current time while paused.
		float lastTime = Time.time;
		while (true)
		{
			if (!Manager.IsPaused())
			{
				float currentTime = Time.time;
				// DoResearch receives the real elapsed span, which can be longer than one second
				// when frames run late.
				foreach (ItemManager.ItemData iData in from iData in this.m_ItemDefinitions
				where iData.IsResearching()
				select iData)
				{
					this.DoResearch(iData.m_ID, currentTime - lastTime);
				}
				lastTime = currentTime;
			}
			else
			{
				lastTime = Time.time;
			}
			yield return this.WaitForSeconds(1f, true);
		}
	}

	/// <summary>
	/// Returns items that currently have at least one researcher assigned, not items whose research
	/// has finished.
	/// </summary>
	public List<ItemManager.ItemData> GetResearchedItems()
	{
		return (from x in this.m_ItemDefinitions
		where x.IsResearching()
		select x).ToList<ItemManager.ItemData>();
	}

	/// <summary>
	/// Returns the live list, so callers that change it change the catalogue.
	/// </summary>
	public List<ItemManager.ItemData> GetAllItems()
	{
		return this.m_ItemDefinitions;
	}

	/// <summary>
	/// Progress and ResearchStarted are kept, so research can be resumed later. ReassignResources
	/// then lets the freed in-house researchers replace external ones on other items, and the total
	/// cost is recomputed.
	/// </summary>
	public void StopResearch(int id)
	{
		ItemManager.ItemData itemData = this.GetItemData(id);
		if (itemData != null)
		{
			itemData.InHouseResearchersResearching = 0;
			itemData.ExternalResearchersResearching = 0;
			if (this.m_OnResearchedItemsChanged != null)
			{
				this.m_OnResearchedItemsChanged();
			}
		}
		this.ReassignResources();
		this.RecalcCurrentResearchCost(id);
	}

	/// <summary>
	/// The step is clamped to the time left, so the last tick lands exactly on the total. Example:
	/// total 900, progress 899.2, rate 1.6 leaves 0.5 s. A 1.02 s tick becomes 0.5 s at 6 per
	/// second, charging 3 and adding 0.8. Progress is applied only when the funds deduction
	/// succeeds, because &amp;&amp; short-circuits. On completion the blueprint is granted
	/// directly, with no stock added (unlike AwardBlueprint), and the researchers are released to
	/// other items.
	/// </summary>
	private void DoResearch(int id, float deltaTime)
	{
		ItemManager.ItemData itemData = this.GetItemData(id);
		if (itemData != null)
		{
			MoneyManager moneyManager = Manager.GetMoneyManager();
			float num = Math.Min(itemData.TimeToComplete(this.ResearchProgressionPerSecond(id)), deltaTime);
			float deltaFunds = itemData.m_CurrentResearchCost * num;
			if (moneyManager.OffsetFunds(-deltaFunds, false, true) && itemData.ApplyResearch(this.ResearchProgressionPerSecond(id), num, deltaFunds))
			{
				itemData.PlayerHasBlueprints = true;
				itemData.PlayerHasPrototype = false;
				itemData.InHouseResearchersResearching = 0;
				itemData.ExternalResearchersResearching = 0;
				this.RecalcCurrentResearchCost(id);
				this.m_ProgressionManager.CalcProgression();
				this.ReassignResources();
				NetworkEventPopupManager.Get().CallRpcResearchCompleteEvent(id);
			}
		}
	}

	public int GetResearcherCount(int id)
	{
		ItemManager.ItemData itemData = this.GetItemData(id);
		if (itemData != null)
		{
			return itemData.GetResearcherCount();
		}
		return 0;
	}

	public int GetInternalResearcherCount(int id)
	{
		ItemManager.ItemData itemData = this.GetItemData(id);
		if (itemData != null)
		{
			return itemData.InHouseResearchersResearching;
		}
		return 0;
	}

	public int GetExternalResearcherCount(int id)
	{
		ItemManager.ItemData itemData = this.GetItemData(id);
		if (itemData != null)
		{
			return itemData.ExternalResearchersResearching;
		}
		return 0;
	}

	/// <summary>
	/// Adding researchers one at a time re-checks free in-house capacity for each, and the cost is
	/// recalculated after each addition.
	/// </summary>
	public void AddResearchers(int id, int count)
	{
		while (count > 0)
		{
			count--;
			this.AddResearcher(id, true);
		}
	}

	/// <summary>
	/// The pool size comes from the progression manager, minus in-house researchers assigned on
	/// every item, floored at 0. Example: a pool of 5 with 3 assigned leaves 2.
	/// </summary>
	public int GetAvailableInHouseResearchers()
	{
		int val = this.m_ItemDefinitions.Sum((ItemManager.ItemData itemDefinition) => itemDefinition.InHouseResearchersResearching);
		return Math.Max(0, Manager.GetProgressionManager().GetResearcherCount() - val);
	}

	public void AddResearcher(int id, bool recalculateCost = true)
	{
		ItemManager.ItemData iData = this.GetItemData(id);
		this.AddResearcher(iData, recalculateCost);
	}

	/// <summary>
	/// Prefers a free in-house researcher and otherwise hires an external one. ReassignResources
	/// passes false for recalculateCost and recomputes once per item itself.
	/// </summary>
	private void AddResearcher(ItemManager.ItemData iData, bool recalculateCost)
	{
		if (iData != null)
		{
			if (this.GetAvailableInHouseResearchers() > 0)
			{
				iData.InHouseResearchersResearching++;
			}
			else
			{
				iData.ExternalResearchersResearching++;
			}
			if (recalculateCost)
			{
				this.RecalcCurrentResearchCost(iData);
			}
		}
	}

	/// <summary>
	/// Removes external researchers before in-house ones. Nothing is removed at the required
	/// minimum. Freeing an in-house researcher triggers ReassignResources so it can replace an
	/// external one elsewhere. The cost is recalculated even when nothing was removed.
	/// </summary>
	public void RemoveResearcher(int id)
	{
		ItemManager.ItemData itemData = this.GetItemData(id);
		bool flag = false;
		if (itemData != null)
		{
			if (this.CanRemoveResearcher(id))
			{
				if (itemData.ExternalResearchersResearching > 0)
				{
					itemData.ExternalResearchersResearching--;
				}
				else if (itemData.InHouseResearchersResearching > 0)
				{
					itemData.InHouseResearchersResearching--;
					flag = true;
				}
			}
			if (flag)
			{
				this.ReassignResources();
			}
			this.RecalcCurrentResearchCost(itemData.m_ID);
		}
	}

	/// <summary>
	/// Keeps an item at or above its required researcher count, so only extra researchers can be
	/// dropped.
	/// </summary>
	public bool CanRemoveResearcher(int id)
	{
		ItemManager.ItemData itemData = this.GetItemData(id);
		return itemData != null && itemData.GetResearcherCount() > itemData.GetResearchersRequired(null);
	}

	/// <summary>
	/// Returns 0 for an unknown id.
	/// </summary>
	public float GetAdditionalResearcherCost(int id)
	{
		ItemManager.ItemData itemData = this.GetItemData(id);
		if (itemData != null)
		{
			// Quotes the external price once no in-house researchers are free on any item.
			return (this.GetAvailableInHouseResearchers() <= 0) ? (this.m_CostPerResearcher * this.m_ExternalResearchMultiplier) : this.m_CostPerResearcher;
		}
		return 0f;
	}

	/// <summary>
	/// When the item is not being researched, it uses a rate of 1, so the result is the remaining
	/// progress expressed as seconds at the base rate.
	/// </summary>
	public float GetRemainingResearchTimeSec(ItemManager.ItemData itemData)
	{
		return itemData.TimeToComplete((!this.IsResearchingItem(itemData.m_ID)) ? 1f : this.ResearchProgressionPerSecond(itemData.m_ID));
	}

	/// <summary>
	/// Uses the current spend rate while researching. Otherwise it quotes the cheapest staffing
	/// from GetMinimumResearchCostPerSec.
	/// </summary>
	public float GetRemainingResearchCost(ItemManager.ItemData itemData)
	{
		float remainingResearchTimeSec = this.GetRemainingResearchTimeSec(itemData);
		return (!this.IsResearchingItem(itemData.m_ID)) ? (remainingResearchTimeSec * this.GetMinimumResearchCostPerSec(itemData)) : (remainingResearchTimeSec * itemData.m_CurrentResearchCost);
	}

	public float GetExpectedFinalCost(ItemManager.ItemData itemData)
	{
		return itemData.ResearchCostToDate + this.GetRemainingResearchCost(itemData);
	}

	/// <summary>
	/// Any shortfall between the required count and the whole pool is priced at the external rate.
	/// The pool size is used, not free capacity. Example: required 5, pool 3, cost 2, multiplier 3
	/// gives 3×2 + 2×6 = 18. With a pool of 5 or more it is 5×2 = 10.
	/// </summary>
	private float GetMinimumResearchCostPerSec(ItemManager.ItemData iData)
	{
		int researcherCount = Manager.GetProgressionManager().GetResearcherCount();
		int num = iData.GetResearchersRequired(null) - researcherCount;
		if (num > 0)
		{
			return (float)researcherCount * this.GetCostPerResearcher(false) + (float)num * this.GetCostPerResearcher(true);
		}
		return (float)iData.GetResearchersRequired(null) * this.GetCostPerResearcher(false);
	}

	public float RecalcCurrentResearchCost(int id)
	{
		return this.RecalcCurrentResearchCost(this.GetItemData(id));
	}

	/// <summary>
	/// Cost per second is in-house × base plus external × base × multiplier. The rate starts at 1
	/// and each researcher past the required count adds a shrinking bonus. Example: required 2,
	/// count 4, factors 0.6 and 0.8: the bonus starts at 0.3, then adds 0.24 and 0.192 for a rate
	/// of 1.432. The manager total is then re-summed over all items. A null item returns 0 but
	/// still refreshes the total.
	/// </summary>
	public float RecalcCurrentResearchCost(ItemManager.ItemData iData)
	{
		float num = 0f;
		if (iData != null)
		{
			iData.m_CurrentResearchCost = 0f;
			iData.m_ResearchProgressionPerSecond = 0f;
			num += (float)iData.InHouseResearchersResearching * this.m_CostPerResearcher;
			num += (float)iData.ExternalResearchersResearching * this.m_CostPerResearcher * this.m_ExternalResearchMultiplier;
			iData.m_CurrentResearchCost = num;
			float num2 = this.m_ResearchProgressionInitialDegrade;
			if (iData.GetResearchersRequired(null) > 0)
			{
				num2 *= 1f / (float)iData.GetResearchersRequired(null);
			}
			// The rate is at least 1 whatever the researcher count. Only IsResearching decides
			// whether an item is ticked at all.
			iData.m_ResearchProgressionPerSecond = 1f;
			int researcherCount = iData.GetResearcherCount();
			int researchersRequired = iData.GetResearchersRequired(null);
			for (int i = researchersRequired; i < researcherCount; i++)
			{
				num2 *= this.m_ResearchProgressionDegrade;
				iData.m_ResearchProgressionPerSecond += num2;
			}
			// Records the rate as DoResearch will apply it, including the debug multiplier, in the
			// research history.
			iData.UpdateResearchProgress(ItemManager.ResearchProgressionPerSecond(iData));
		}
		this.m_CurrentResearchCost = 0f;
		foreach (ItemManager.ItemData itemData in this.m_ItemDefinitions)
		{
			this.m_CurrentResearchCost += itemData.m_CurrentResearchCost;
		}
		return num;
	}

	/// <summary>
	/// Counts only items held solely as a prototype: no stock and no blueprint.
	/// </summary>
	public bool HasAnyPrototypes()
	{
		foreach (ItemManager.ItemData itemData in this.m_ItemDefinitions)
		{
			if (itemData.IsPrototype())
			{
				return true;
			}
		}
		return false;
	}

	public bool HasPrototype(int id)
	{
		ItemManager.ItemData itemData = this.GetItemData(id);
		return itemData != null && itemData.PlayerHasPrototype;
	}

	public bool HasBlueprint(int id)
	{
		ItemManager.ItemData itemData = this.GetItemData(id);
		return itemData != null && itemData.PlayerHasBlueprints;
	}

	public bool IsPrototypeInTheWorld(int id)
	{
		ItemManager.ItemData itemData = this.GetItemData(id);
		return itemData != null && itemData.m_PrototypeIsInTheWorld;
	}

	public void SetPrototypeInTheWorld(int id, bool val)
	{
		ItemManager.ItemData itemData = this.GetItemData(id);
		if (itemData != null)
		{
			itemData.m_PrototypeIsInTheWorld = val;
		}
	}

	/// <summary>
	/// Unlike AwardPrototype, this fires no event, leaves the in-the-world flag alone and does not
	/// recalculate progression.
	/// </summary>
	public void AddPrototype(int id)
	{
		ItemManager.ItemData itemData = this.GetItemData(id);
		if (itemData != null)
		{
			Debug.Log("ADDING PROTOTYPE: " + itemData.m_LocName);
			itemData.PlayerHasPrototype = true;
		}
	}

	/// <summary>
	/// Looks at the agent of every AgentAI.AgentClass value. GetAgent returns null for classes with
	/// no agent, and those are skipped.
	/// </summary>
	public bool IsEquipped(ItemManager.ItemData itemData)
	{
		foreach (AgentAI.AgentClass agentClass in Enum.GetValues(typeof(AgentAI.AgentClass)).Cast<AgentAI.AgentClass>())
		{
			AgentAI agent = AgentAI.GetAgent(agentClass);
			if (agent != null)
			{
				Items items = agent.GetItems();
				if (items.HasEquipped(itemData.m_ID))
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Stocked copies can always be equipped. A prototype-only item is a single copy, so it counts
	/// as available only while no agent has it equipped.
	/// </summary>
	public bool IsAvailableToEquip(ItemManager.ItemData itemData)
	{
		return itemData.Count > 0 || (itemData.m_AvailableToPlayer && itemData.PlayerHasPrototype && !this.IsEquipped(itemData));
	}

	public bool AvailableToPurchase(ItemManager.ItemData iData)
	{
		return iData.m_AvailableToPlayer && iData.PlayerHasBlueprints;
	}

	public bool IsSlotType(int id, ItemSlotTypes slot)
	{
		ItemManager.ItemData itemData = this.GetItemData(id);
		return itemData != null && itemData.m_Slot == slot;
	}

	/// <summary>
	/// The item id must resolve to an item.
	/// </summary>
	public bool CanAfford(int itemId)
	{
		ItemManager.ItemData itemData = this.GetItemData(itemId);
		return Manager.GetMoneyManager().CanAfford(itemData.GetCost(this));
	}

	/// <summary>
	/// Stock increases only if the funds deduction succeeds.
	/// </summary>
	public bool PurchaseItem(int id)
	{
		ItemManager.ItemData itemData = this.GetItemData(id);
		if (Manager.GetMoneyManager().OffsetFunds(-itemData.GetCost(this), true, true))
		{
			itemData.Count++;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Refunds the purchase price times m_SellMultiplier, for example 1650 × 0.75 = 1237.5. It does
	/// nothing when there is no stock.
	/// </summary>
	public void SellItem(int id)
	{
		ItemManager.ItemData itemData = this.GetItemData(id);
		if (itemData.Count > 0)
		{
			Manager.GetMoneyManager().OffsetFunds(itemData.GetCost(this) * this.m_SellMultiplier, true, true);
			itemData.Count--;
		}
	}

	/// <summary>
	/// An item the player does not own at all arrives as a prototype, not as stock.
	/// </summary>
	public void AddItem(int id)
	{
		ItemManager.ItemData itemData = this.GetItemData(id);
		if (itemData != null)
		{
			if (!itemData.PlayerHasPrototype && !itemData.PlayerHasBlueprints)
			{
				this.AddPrototype(id);
			}
			else
			{
				itemData.Count++;
			}
		}
	}

	/// <summary>
	/// Stock never goes below zero.
	/// </summary>
	public void RemoveItem(int id)
	{
		ItemManager.ItemData itemData = this.GetItemData(id);
		if (itemData != null && itemData.Count > 0)
		{
			itemData.Count--;
		}
	}

	/// <summary>
	/// Only items found by the saved id are overwritten. Unknown saved ids are ignored, and items
	/// absent from the save keep their current state. Legacy awarder ids above 0 still mark an item
	/// as located. Any assigned researchers force ResearchStarted on, and each item's cost and rate
	/// are rebuilt before progression is recalculated.
	/// </summary>
	public void FromSave(ItemManager.SaveItemManager itemManagerSave)
	{
		foreach (ItemManager.SaveItemData saveItemData in itemManagerSave.m_Items)
		{
			ItemManager.ItemData itemData = this.GetItemData(saveItemData.m_ID);
			if (itemData != null)
			{
				itemData.ResearchProgress = saveItemData.m_ResearchProgress;
				itemData.PlayerHasBlueprints = saveItemData.m_PlayerHasBlueprints;
				itemData.PlayerHasPrototype = saveItemData.m_PlayerHasPrototype;
				itemData.ResearchStarted = saveItemData.m_ResearchStarted;
				itemData.ResearchTimeToDate = saveItemData.m_ResearchTimeToDate;
				itemData.m_ResearchCostToDate = saveItemData.m_ResearchCostToDate;
				itemData.m_ResearchDataPoints = saveItemData.m_ResearchDataPoints.ToList<ResearchDataPoint>();
				itemData.ItemHasBeenLocated = (saveItemData.m_ItemHasBeenLocated || saveItemData.m_BlueprintAwarderID > 0 || saveItemData.m_PrototypeAwarderID > 0);
				itemData.Count = saveItemData.m_Count;
				itemData.InHouseResearchersResearching = saveItemData.m_InHouseResearchersResearching;
				itemData.ExternalResearchersResearching = saveItemData.m_ExternalResearchersResearching;
				if (itemData.InHouseResearchersResearching > 0 || itemData.ExternalResearchersResearching > 0)
				{
					itemData.ResearchStarted = true;
				}
				this.RecalcCurrentResearchCost(itemData.m_ID);
			}
		}
		ProgressionManager.Get().CalcProgression();
		this.m_ItemAwarderIDCounter = itemManagerSave.m_ItemAwarderIDCounter;
	}

	/// <summary>
	/// Sums the blueprint and prototype values the player does not start with, giving the maximum
	/// that GetCurrentProgression can reach.
	/// </summary>
	public int GetTotalProgression()
	{
		int num = 0;
		foreach (ItemManager.ItemData itemData in this.m_ItemDefinitions)
		{
			if (!itemData.m_PlayerStartsWithBlueprints)
			{
				num += itemData.m_BlueprintProgressionValue;
			}
			if (!itemData.m_PlayerStartsWithPrototype)
			{
				num += itemData.m_PrototypeProgressionValue;
			}
		}
		return num;
	}

	/// <summary>
	/// Applies the same start-with filters as GetTotalProgression, so the two totals can be
	/// compared directly.
	/// </summary>
	public int GetCurrentProgression()
	{
		int num = 0;
		foreach (ItemManager.ItemData itemData in this.m_ItemDefinitions)
		{
			if (!itemData.m_PlayerStartsWithBlueprints && itemData.PlayerHasBlueprints)
			{
				num += itemData.m_BlueprintProgressionValue;
			}
			if (!itemData.m_PlayerStartsWithPrototype && itemData.PlayerHasPrototype)
			{
				num += itemData.m_PrototypeProgressionValue;
			}
		}
		return num;
	}

	/// <summary>
	/// Already-owned items only log a warning in AwardBlueprint. Progression is recalculated once
	/// per item.
	/// </summary>
	public void UnlockAllBlueprints(bool onlyUnlockAvailableItems = false)
	{
		List<int> list = new List<int>();
		for (int i = 0; i < this.m_ItemDefinitions.Count; i++)
		{
			if (!onlyUnlockAvailableItems || this.m_ItemDefinitions[i].m_AvailableFor_ALPHA_BETA_EARLYACCESS)
			{
				list.Add(this.m_ItemDefinitions[i].m_ID);
			}
		}
		this.AwardBlueprints(list);
	}

	public void UnlockAllPrototypes(bool onlyUnlockAvailableItems = false)
	{
		List<int> list = new List<int>();
		for (int i = 0; i < this.m_ItemDefinitions.Count; i++)
		{
			if (!onlyUnlockAvailableItems || this.m_ItemDefinitions[i].m_AvailableFor_ALPHA_BETA_EARLYACCESS)
			{
				list.Add(this.m_ItemDefinitions[i].m_ID);
			}
		}
		this.AwardPrototypes(list);
	}

	/// <summary>
	/// Picks the first item in list order with no prototype, whether or not its blueprint is owned.
	/// </summary>
	public void UnlockNextPrototype(bool onlyUnlockAvailableItems = false)
	{
		foreach (ItemManager.ItemData itemData in this.m_ItemDefinitions)
		{
			if (!onlyUnlockAvailableItems || itemData.m_AvailableFor_ALPHA_BETA_EARLYACCESS)
			{
				if (!itemData.PlayerHasPrototype)
				{
					this.AwardPrototype(itemData.m_ID);
					break;
				}
			}
		}
	}

	/// <summary>
	/// Only Weapon and WeaponPistol slots are searched. The first match wins, and -1 means no item
	/// has that weapon type.
	/// </summary>
	public int GetItemIDFromWeaponType(WeaponType wType)
	{
		for (int i = 0; i < this.m_ItemDefinitions.Count; i++)
		{
			if (this.m_ItemDefinitions[i].m_Slot == ItemSlotTypes.Weapon || this.m_ItemDefinitions[i].m_Slot == ItemSlotTypes.WeaponPistol)
			{
				if (this.m_ItemDefinitions[i].m_WeaponType == wType)
				{
					return this.m_ItemDefinitions[i].m_ID;
				}
			}
		}
		return -1;
	}

	/// <summary>
	/// With the defaults of 2 and 3 this returns 2 for in-house and 6 for external.
	/// </summary>
	public float GetCostPerResearcher(bool external)
	{
		return (!external) ? this.m_CostPerResearcher : (this.m_CostPerResearcher * this.m_ExternalResearchMultiplier);
	}

	/// <summary>
	/// Returns the current per-second spend of one group of researchers on an item.
	/// </summary>
	public float GetActiveResearcherCost(int id, bool external)
	{
		return this.GetCostPerResearcher(external) * (float)((!external) ? this.GetInternalResearcherCount(id) : this.GetExternalResearcherCount(id));
	}

	/// <summary>
	/// Returns this fixed id; it does not read m_DefaultPistolItemID.
	/// </summary>
	public int GetDefaultPistolID()
	{
		return 64;
	}

	/// <summary>
	/// Unknown ids and items with no icon both fall back to m_DefaultUISprite.
	/// </summary>
	public Sprite GetUISprite(int itemID)
	{
		ItemManager.ItemData itemData = this.GetItemData(itemID);
		if (itemData != null)
		{
			Sprite uisprite = itemData.GetUISprite();
			if (uisprite != null)
			{
				return uisprite;
			}
		}
		return this.m_DefaultUISprite;
	}

	/// <summary>
	/// Acts only on pass 0. Before Start has built the snapshot, nothing is restored. The
	/// snapshot's awarder counter is never filled in, so a reset returns that counter to 0.
	/// </summary>
	public void OnReset(int pass, bool lastPass)
	{
		if (pass == 0 && this.m_DefaultItemManagerSave != null)
		{
			this.FromSave(this.m_DefaultItemManagerSave);
		}
	}

	public void ReturnItemsToInventory(List<int> itemIds)
	{
		foreach (int itemId in itemIds)
		{
			this.ReturnToInventory(itemId);
		}
	}

	/// <summary>
	/// -1 marks an empty slot. Prototype-only items are not stocked, because IsAvailableToEquip
	/// already treats an unequipped prototype as available again.
	/// </summary>
	public void ReturnToInventory(int itemId)
	{
		if (itemId != -1 && !this.GetItemData(itemId).IsPrototype())
		{
			this.AddItem(itemId);
		}
	}

	/// <summary>
	/// The sign of command selects the action: 0 stops research, a positive value adds one
	/// researcher or starts research if none is running, and a negative value removes one
	/// researcher.
	/// </summary>
	public void ResearchItem(int id, int command)
	{
		if (command == 0)
		{
			this.StopResearch(id);
		}
		else if (command > 0)
		{
			if (this.IsResearchingItem(id))
			{
				this.AddResearcher(id, true);
			}
			else
			{
				this.SetResearchItem(id);
			}
		}
		else
		{
			this.RemoveResearcher(id);
		}
	}

	/// <summary>
	/// Equipping from stock or an unequipped prototype is tried before buying. A purchase adds one
	/// to stock and RemoveItem takes it straight back, so stock is unchanged overall. Items.Add
	/// returns the ids it displaced, and those go back to inventory. Choosing the item already in
	/// that slot does nothing and returns false.
	/// </summary>
	public bool AquireItem(AgentAI.AgentClass agentClass, int itemId, int slotIndex = -1)
	{
		AgentAI agent = AgentAI.GetAgent(agentClass);
		if (agent == null)
		{
			return false;
		}
		ItemManager.ItemData itemData = this.GetItemData(itemId);
		if (itemData == null)
		{
			return false;
		}
		Items items = agent.GetItems();
		bool flag = false;
		List<int> list = new List<int>();
		ItemManager.ItemData equippedItem = items.GetEquippedItem(itemData.m_Slot, slotIndex);
		bool flag2 = items.CanEquipItem(itemData, equippedItem, slotIndex);
		bool flag3 = itemData != equippedItem && this.IsAvailableToEquip(itemData) && flag2;
		bool flag4 = itemData != equippedItem && this.AvailableToPurchase(itemData) && flag2;
		if (flag3)
		{
			list = items.Add(itemData.m_ID, slotIndex, true, -1);
			this.RemoveItem(itemData.m_ID);
			flag = true;
		}
		else if (flag4)
		{
			if (this.PurchaseItem(itemData.m_ID))
			{
				list = items.Add(itemData.m_ID, slotIndex, true, -1);
				this.RemoveItem(itemData.m_ID);
				flag = true;
			}
		}
		this.ReturnItemsToInventory(list);
		return flag;
	}

	/// <summary>
	/// Whatever Items.Remove returns is put back into inventory, with prototypes excluded as in
	/// ReturnToInventory.
	/// </summary>
	public void RemoveItem(AgentAI.AgentClass agentClass, ItemSlotTypes itemSlotType, int selectedSlotIndex)
	{
		AgentAI agent = AgentAI.GetAgent(agentClass);
		if (agent == null)
		{
			return;
		}
		Items items = agent.GetItems();
		if (items != null)
		{
			List<int> itemIds = items.Remove(itemSlotType, selectedSlotIndex, true);
			this.ReturnItemsToInventory(itemIds);
		}
	}

	/// <summary>
	/// The respawn cost is this fraction of the purchase price, for example 1650 × 0.11 = 181.5.
	/// GetDescription divides it by the agent respawn rate to get a time.
	/// </summary>
	public const float m_ItemRespawnCostMultiplier = 0.11f;

	[HideInInspector]
	public AbilityManager m_AbilityManager;

	[HideInInspector]
	public InfoManager m_InfoManager;
	protected ItemManager.SaveItemManager m_DefaultItemManagerSave;

	[HideInInspector]
	public int m_IDCounter = 11;

	/// <summary>
	/// Every lookup scans this list by m_ID, so the ids should be unique.
	/// </summary>
	[HideInInspector]
	public List<ItemManager.ItemData> m_ItemDefinitions = new List<ItemManager.ItemData>();

	/// <summary>
	/// Charged per second per researcher, because DoResearch multiplies the total by the elapsed
	/// seconds.
	/// </summary>
	[Header("Research")]
	public float m_CostPerResearcher = 2f;

	public float m_ExternalResearchMultiplier = 3f;

	/// <summary>
	/// Exponent applied to each item's m_Progression before it is used in the cost, time and
	/// researcher lerps.
	/// </summary>
	public float m_CostProgressionPower = 1f;

	/// <summary>
	/// Base of the extra-researcher bonus, divided by the required count in
	/// RecalcCurrentResearchCost.
	/// </summary>
	[Range(0f, 1f)]
	public float m_ResearchProgressionInitialDegrade = 0.6f;

	/// <summary>
	/// Multiplies the bonus again for each researcher beyond the required count, so each extra one
	/// adds less.
	/// </summary>
	[Range(0f, 1f)]
	public float m_ResearchProgressionDegrade = 0.8f;

	/// <summary>
	/// The min/max pairs below are the ends of lerps over the powered progression. Example:
	/// progression 0.5 with power 1 gives round(lerp(1, 9, 0.5)) = 5 researchers and 1350 s of
	/// research.
	/// </summary>
	public const float m_MinResearcherCount = 1f;

	public const float m_MaxResearcherCount = 9f;

	public const float m_MinResearchTime = 900f;

	public const float m_MaxResearchTime = 1800f;

	/// <summary>
	/// The purchase price is rounded to a multiple of the step size, for example a lerp of 1650
	/// stays 1650 and 2271 becomes 2250.
	/// </summary>
	public const float m_MinPurchaseCost = 300f;

	public const float m_MaxPurchaseCost = 3000f;

	public const float m_PurchaseCostStepSize = 50f;

	public const float m_MinBlackMarketPrototypePurchaseCost = 9000f;

	public const float m_MaxBlackMarketPrototypePurchaseCost = 40000f;

	protected const float ResearchUpdatePeriod = 1f;

	/// <summary>
	/// Sum of every item's m_CurrentResearchCost, refreshed on each RecalcCurrentResearchCost call.
	/// </summary>
	private float m_CurrentResearchCost;

	private float m_SellMultiplier = 0.75f;

	public Transform m_DronePrefab;

	public List<Transform> m_NetworkGrenades;

	[Tooltip("Weapon to be equipped if an agent dies and loses all weapons")]
	public int m_DefaultWeaponItemID = -1;

	[Tooltip("Weapon to be equipped if an agent dies and loses all pistols")]
	public int m_DefaultPistolItemID = -1;

	[Tooltip("The sprite to display when no sprite is designated for an item")]
	public Sprite m_DefaultUISprite;

	private ProgressionManager m_ProgressionManager;

	/// <summary>
	/// Public so it can be saved; GetItemAwarderID increments it.
	/// </summary>
	public int m_ItemAwarderIDCounter;

	public Pickup m_ItemsPickupTemplate;

	/// <summary>
	/// Handle to the running research loop; OnHostStarted checks it for null before starting
	/// another.
	/// </summary>
	private Coroutine m_ResearchRoutine;

	public delegate void OnPrototypeAwardedDelegate(int id);

	public delegate void OnResearchedItemsChangedDelegate();

	/// <summary>
	/// Slot filter passed into the random item picker, one for each of the four static
	/// CheckItemSlotType* methods.
	/// </summary>
	private delegate bool CheckItemSlotType(ItemSlotTypes iSlotType);

	/// <summary>
	/// Serialized item definition that also carries the player's runtime state. Setters on the
	/// runtime properties go through CheckedSet, so ItemDataChanged fires only on a real change;
	/// writing an m_ field directly skips the notification.
	/// </summary>
	[Serializable]
	public class ItemData
	{
		public string m_FriendlyName;

		public int m_ID;

		/// <summary>
		/// -1 or any negative value ends the prerequisite walk in GetRandomAvailableItem.
		/// </summary>
		public int m_PrereqID = -1;

		public ItemSlotTypes m_Slot;

		public ItemSubCategories m_GearSubCategory;

		public Sprite m_UIIcon;

		public int m_PrototypeProgressionValue = 10;

		public int m_BlueprintProgressionValue = 20;

		public WeaponType m_WeaponType;

		/// <summary>
		/// One bit per WeaponType value, tested as 1 &lt;&lt; (int)weaponType.
		/// </summary>
		public int m_ValidWeaponAugmentationWeaponMask;

		public float m_StealthVsCombat;

		public bool m_AvailableToPlayer = true;

		public float m_BlueprintCost = 1f;

		public float m_PrototypeCost = 1f;

		public float m_FindBlueprintCost = 1f;

		public float m_FindPrototypeCost = 1f;

		public float m_Cost = 1f;

		public float m_ResearchCost = 3000f;

		/// <summary>
		/// Overwritten by every GetTotalResearchTime call.
		/// </summary>
		protected float m_TotalResearchTime = -1f;

		public ModifierData5L[] m_Modifiers;

		public List<int> m_AbilityIDs;

		/// <summary>
		/// Read by the same index as m_AbilityIDs in AddAbilitiesTo.
		/// </summary>
		public List<int> m_AbilityMasks;

		/// <summary>
		/// Lerp factor from 0 to 1 for cost, time and researchers. It is also compared with
		/// ProgressionManager.progression when picking loot.
		/// </summary>
		public float m_Progression = 0.5f;

		public bool m_AvailableFor_ALPHA_BETA_EARLYACCESS;

		public bool m_PlayerStartsWithBlueprints;

		public bool m_PlayerStartsWithPrototype;

		public bool m_PlayerCanResearchFromStart;

		public bool m_ResearchStarted;

		public bool m_ItemHasBeenLocated;

		public int m_BlueprintRandomReleaseStage;

		public int m_PrototypeRandomReleaseStage;

		public int m_Count;

		public int m_MinResearchersRequired = 1;

		public List<ResearchDataPoint> m_ResearchDataPoints;

		public bool m_PlayerHasPrototype;

		public bool m_PlayerHasBlueprints;

		public float m_ResearchProgress;

		internal float m_ResearchTimeToDate;

		internal float m_ResearchCostToDate;

		public bool m_PrototypeIsInTheWorld;

		public int m_InHouseResearchersResearching;

		public int m_ExternalResearchersResearching;

		public float m_ResearchProgressionPerSecond;

		public float m_CurrentResearchCost;

		public bool m_Expanded;

		public int m_OverrideAmmo;

		/// <summary>
		/// Localized name looked up by a key built from the id.
		/// </summary>
		public string m_LocName
		{
			get
			{
				return TextManager.GetLoc("ITEM_" + this.m_ID + "_NAME", true, false);
			}
		}

		/// <summary>
		/// The ! test uses Unity's object-to-bool conversion, so a null or destroyed manager falls
		/// back to the global one. Example: progression 0.73 lerps to 2271, and 2271 / 50 = 45.42
		/// rounds to 45, giving 2250.
		/// </summary>
		public float GetCost(ItemManager _manager = null)
		{
			ItemManager itemManager = (!_manager) ? Manager.GetItemManager() : _manager;
			return Mathf.Round(Mathf.Lerp(m_MinPurchaseCost, m_MaxPurchaseCost, this.GetCostProgressionPowered(itemManager)) / m_PurchaseCostStepSize) * m_PurchaseCostStepSize;
		}

		/// <summary>
		/// Same rounding as GetCost over a higher range, for example 0.5 gives 24500.
		/// </summary>
		public float GetBlackMarketPrototypePurchaseCost(ItemManager manager)
		{
			float t = this.GetCostProgressionPowered(manager);
			return Mathf.Round(Mathf.Lerp(m_MinBlackMarketPrototypePurchaseCost, m_MaxBlackMarketPrototypePurchaseCost, t) / m_PurchaseCostStepSize) * m_PurchaseCostStepSize;
		}

		/// <summary>
		/// Nominal cost at the required staffing and base rate, for example 5 × 2 × 1350 = 13500.
		/// </summary>
		public int GetResearchCost(ItemManager manager)
		{
			return Mathf.RoundToInt((float)this.GetResearchersRequired(manager) * manager.m_CostPerResearcher * this.GetTotalResearchTime(manager));
		}

		public float GetTotalResearchTime(ItemManager manager = null)
		{
			if (manager == null)
			{
				manager = Manager.GetItemManager();
			}
			this.m_TotalResearchTime = Mathf.Lerp(m_MinResearchTime, m_MaxResearchTime, this.GetCostProgressionPowered(manager));
			return this.m_TotalResearchTime;
		}

		public float GetCostProgressionPowered(ItemManager manager)
		{
			return Mathf.Pow(this.m_Progression, manager.m_CostProgressionPower);
		}

		/// <summary>
		/// Example: progression 0.25 with power 1 lerps to 3 researchers.
		/// </summary>
		public int GetResearchersRequired(ItemManager manager = null)
		{
			if (manager == null)
			{
				manager = Manager.GetItemManager();
			}
			float costProgressionPowered = this.GetCostProgressionPowered(manager);
			return Mathf.RoundToInt(Mathf.Lerp(m_MinResearcherCount, m_MaxResearcherCount, costProgressionPowered));
		}

		public Action<ItemManager.ItemData> ItemDataChanged { get; set; }

		protected void NotifyDataChanged()
		{
			if (this.ItemDataChanged != null)
			{
				this.ItemDataChanged(this);
			}
		}

		public bool HasResearchData()
		{
			return this.m_ResearchDataPoints != null && this.m_ResearchDataPoints.Count > 0;
		}

		/// <summary>
		/// Seeds a single zero-rate point at the current totals when the history is empty, so
		/// UpdateResearchProgress can always read the last point.
		/// </summary>
		public List<ResearchDataPoint> ResearchDataPoints
		{
			get
			{
				if (this.m_ResearchDataPoints == null || !this.m_ResearchDataPoints.Any<ResearchDataPoint>())
				{
					this.m_ResearchDataPoints = new List<ResearchDataPoint>
					{
						new ResearchDataPoint(0f, this.ResearchTimeToDate, this.ResearchProgressPct, this.ResearchCostToDate)
					};
				}
				return this.m_ResearchDataPoints;
			}
		}

		public string m_Description
		{
			get
			{
				return TextManager.GetLoc("ITEM_" + this.m_ID + "_DESCRIPTION", true, false);
			}
		}

		public int GetResearcherCount()
		{
			return this.ExternalResearchersResearching + this.InHouseResearchersResearching;
		}

		public bool IsResearching()
		{
			return this.InHouseResearchersResearching > 0 || this.ExternalResearchersResearching > 0;
		}

		/// <summary>
		/// Fraction of the total from 0 to 1, not a value out of 100.
		/// </summary>
		public float ResearchProgressPct
		{
			get
			{
				return this.ResearchProgress / this.GetTotalResearchTime(null);
			}
		}

		public bool ResearchComplete
		{
			get
			{
				return this.ResearchProgress >= this.GetTotalResearchTime(null);
			}
		}

		public int Count
		{
			get
			{
				return this.m_Count;
			}
			set
			{
				this.CheckedSet<int>(ref this.m_Count, value);
			}
		}

		public bool PlayerHasPrototype
		{
			get
			{
				return this.m_PlayerHasPrototype;
			}
			set
			{
				this.CheckedSet<bool>(ref this.m_PlayerHasPrototype, value);
			}
		}

		public bool PlayerHasBlueprints
		{
			get
			{
				return this.m_PlayerHasBlueprints;
			}
			set
			{
				this.CheckedSet<bool>(ref this.m_PlayerHasBlueprints, value);
			}
		}

		public bool ResearchStarted
		{
			get
			{
				return this.m_ResearchStarted;
			}
			set
			{
				this.CheckedSet<bool>(ref this.m_ResearchStarted, value);
			}
		}

		public bool ItemHasBeenLocated
		{
			get
			{
				return this.m_ItemHasBeenLocated;
			}
			set
			{
				this.CheckedSet<bool>(ref this.m_ItemHasBeenLocated, value);
			}
		}

		public float ResearchProgress
		{
			get
			{
				return this.m_ResearchProgress;
			}
			set
			{
				this.CheckedSet<float>(ref this.m_ResearchProgress, value);
			}
		}

		internal float ResearchTimeToDate
		{
			get
			{
				return this.m_ResearchTimeToDate;
			}
			set
			{
				this.CheckedSet<float>(ref this.m_ResearchTimeToDate, value);
			}
		}

		internal float ResearchCostToDate
		{
			get
			{
				return this.m_ResearchCostToDate;
			}
			set
			{
				this.CheckedSet<float>(ref this.m_ResearchCostToDate, value);
			}
		}

		public int InHouseResearchersResearching
		{
			get
			{
				return this.m_InHouseResearchersResearching;
			}
			set
			{
				this.CheckedSet<int>(ref this.m_InHouseResearchersResearching, value);
			}
		}

		public int ExternalResearchersResearching
		{
			get
			{
				return this.m_ExternalResearchersResearching;
			}
			set
			{
				this.CheckedSet<int>(ref this.m_ExternalResearchersResearching, value);
			}
		}

		/// <summary>
		/// object.Equals compares the boxed values, so setting the same value again does not
		/// notify.
		/// </summary>
		private void CheckedSet<T>(ref T fieldData, T value)
		{
			if (!object.Equals(fieldData, value))
			{
				fieldData = value;
				this.NotifyDataChanged();
			}
		}

		/// <summary>
		/// Returns remaining progress divided by the rate, for example (900 − 450) / 1.5 = 300 s.
		/// It returns 0 once complete.
		/// </summary>
		public float TimeToComplete(float researchPerSecond)
		{
			if (this.ResearchComplete)
			{
				return 0f;
			}
			float num = this.GetTotalResearchTime(null) - this.ResearchProgress;
			return num / researchPerSecond;
		}

		/// <summary>
		/// Accumulates time, funds and progress. Completion is reported only when progress comes
		/// within 0.001 of the total, where it is snapped to exactly the total. DoResearch clamps
		/// its step so progress lands there.
		/// </summary>
		public bool ApplyResearch(float reseachPerSecond, float deltaTime, float deltaFunds)
		{
			this.ResearchCostToDate += deltaFunds;
			this.ResearchTimeToDate += deltaTime;
			float num = reseachPerSecond * deltaTime;
			this.ResearchProgress += num;
			if (Math.Abs(this.ResearchProgress - this.GetTotalResearchTime(null)) < 0.001f)
			{
				this.ResearchProgress = this.GetTotalResearchTime(null);
				return true;
			}
			return false;
		}

		/// <summary>
		/// True for items researchable from the start, for a prototype not yet turned into a
		/// blueprint, or for research already begun.
		/// </summary>
		public bool CanBeResearch()
		{
			return this.m_PlayerCanResearchFromStart || (this.PlayerHasPrototype && !this.PlayerHasBlueprints) || this.ResearchStarted;
		}

		public Sprite GetUISprite()
		{
			return this.m_UIIcon;
		}

		/// <summary>
		/// True only for the single prototype copy: no stock and no blueprint.
		/// </summary>
		public bool IsPrototype()
		{
			return this.Count == 0 && !this.PlayerHasBlueprints && this.PlayerHasPrototype;
		}

		/// <summary>
		/// Assembles the text in order: a type line for the four augmentation slots, the localized
		/// description, non-empty ability descriptions, weapon stats, a warning for prototype-only
		/// items, modifier bullets, respawn time and cost, and for weapon augmentations the weapons
		/// they fit. Weapons the player has no prototype or blueprint for are listed as ???. The
		/// result goes through GenericFiltering.
		/// </summary>
		public string GetDescription(InfoManager iManager = null, bool prototypeWarning = true)
		{
			if (iManager == null)
			{
				iManager = Manager.GetInfoManager();
			}
			string text = string.Empty;
			string str = "\n\n";
			ItemSlotTypes slot = this.m_Slot;
			if (slot != ItemSlotTypes.AugmentationHead)
			{
				if (slot != ItemSlotTypes.AugmentationBody)
				{
					if (slot != ItemSlotTypes.AugmentationArms)
					{
						if (slot == ItemSlotTypes.AugmentationLegs)
						{
							text = text + TextManager.GetLoc("AUGMENTATION_DESC_TYPE_PREFIX", true, false) + TextManager.FormatString(TextManager.GetLoc("AUGMENTATION_DESC_TYPE_LEGS", true, false), TextManager.FormatType.questTextHighlight) + str;
						}
					}
					else
					{
						text = text + TextManager.GetLoc("AUGMENTATION_DESC_TYPE_PREFIX", true, false) + TextManager.FormatString(TextManager.GetLoc("AUGMENTATION_DESC_TYPE_ARMS", true, false), TextManager.FormatType.questTextHighlight) + str;
					}
				}
				else
				{
					text = text + TextManager.GetLoc("AUGMENTATION_DESC_TYPE_PREFIX", true, false) + TextManager.FormatString(TextManager.GetLoc("AUGMENTATION_DESC_TYPE_BODY", true, false), TextManager.FormatType.questTextHighlight) + str;
				}
			}
			else
			{
				text = text + TextManager.GetLoc("AUGMENTATION_DESC_TYPE_PREFIX", true, false) + TextManager.FormatString(TextManager.GetLoc("AUGMENTATION_DESC_TYPE_HEAD", true, false), TextManager.FormatType.questTextHighlight) + str;
			}
			text += this.m_Description;
			text += "\n";
			foreach (int id in this.m_AbilityIDs)
			{
				string description = Manager.GetAbilityManager().GetDescription(id);
				if (description.Length > 0)
				{
					text = text + "\n" + description;
				}
			}
			string weaponStatDescription = Weapon.GetWeaponStatDescription(this);
			if (!string.IsNullOrEmpty(weaponStatDescription))
			{
				text = text + "\n" + weaponStatDescription;
			}
			if (this.IsPrototype() && prototypeWarning)
			{
				text += "\n\n";
				text = text + TextManager.GetFormatOpen(TextManager.FormatType.warning) + TextManager.GetLoc("WARNING_PREFIX", true, false) + TextManager.GetLoc("WARNING_EQUIP_PROTOTYPE_DESCRIPTION", true, false) + TextManager.GetFormatClose(TextManager.FormatType.warning);
			}
			if (this.m_Modifiers != null && this.m_Modifiers.Length > 0)
			{
				text += "\n\n";
				for (int i = 0; i < this.m_Modifiers.Length; i++)
				{
					text = text + "\n* " + iManager.GetDescription(this.m_Modifiers[i].m_Type, this.m_Modifiers[i].m_Ammount);
				}
			}
			text += "\n\n";
			text += string.Format(TextManager.Get().CurrentCultureInfo, TextManager.GetLoc("DESC_RESPAWN_TIME_ADDITION", true, false) + "\n", new object[]
			{
				this.GetCost(null) * m_ItemRespawnCostMultiplier / AgentAI.m_RespawnCostReducedPersecond
			});
			text += string.Format(TextManager.Get().CurrentCultureInfo, TextManager.GetLoc("DESC_RESPAWN_COST_ADDITION", true, false) + "\n", new object[]
			{
				this.GetCost(null) * m_ItemRespawnCostMultiplier
			});
			if (this.m_Slot == ItemSlotTypes.WeaponAugmentation)
			{
				ItemManager itemManager = Manager.GetItemManager();
				text = text + "\n\n" + TextManager.GetLoc("ITEMS_VALID_FOR", true, false) + "\n";
				// Checks mask bits 0 to 28, each read as a WeaponType value.
				for (int j = 0; j < 29; j++)
				{
					if ((this.m_ValidWeaponAugmentationWeaponMask & 1 << j) > 0)
					{
						int itemIDFromWeaponType = itemManager.GetItemIDFromWeaponType((WeaponType)j);
						ItemManager.ItemData itemData = itemManager.GetItemData(itemIDFromWeaponType);
						text = text + " - " + ((!itemData.PlayerHasPrototype && !itemData.PlayerHasBlueprints) ? "???" : itemManager.GetItemData(itemIDFromWeaponType).m_LocName) + "\n";
					}
				}
			}
			return TextManager.GenericFiltering(text);
		}

		public bool IsValidWeaponAugmentation(WeaponType weaponType)
		{
			return (this.m_ValidWeaponAugmentationWeaponMask & 1 << (int)weaponType) != 0;
		}

		/// <summary>
		/// Adds a history point only when the rate moves by more than 0.01. If no research time has
		/// passed since the last point, the last entry is replaced with an updated copy instead, so
		/// each time value keeps a single point.
		/// </summary>
		public void UpdateResearchProgress(float researchProgressionPerSecond)
		{
			ResearchDataPoint lastResearchData = this.ResearchDataPoints.Last<ResearchDataPoint>();
			if (Math.Abs(lastResearchData.ResearchProgressPerSecond - researchProgressionPerSecond) > 0.01f)
			{
				if (this.m_ResearchDataPoints.Last<ResearchDataPoint>().Time < this.ResearchTimeToDate)
				{
					this.m_ResearchDataPoints.Add(new ResearchDataPoint(researchProgressionPerSecond, this.ResearchTimeToDate, this.ResearchProgressPct, this.ResearchCostToDate));
				}
				else
				{
					ResearchDataPoint researchDataPoint = this.m_ResearchDataPoints.Last<ResearchDataPoint>();
					researchDataPoint.ResearchProgressPerSecond = researchProgressionPerSecond;
					this.m_ResearchDataPoints[this.m_ResearchDataPoints.Count - 1] = researchDataPoint;
				}
				this.NotifyDataChanged();
			}
		}
	}

	/// <summary>
	/// The constructor that takes a manager copies every item with an id of 0 or more. It does not
	/// fill in the awarder counter, researchers or awarders.
	/// </summary>
	public class SaveItemManager
	{
		public SaveItemManager()
		{
		}

		public SaveItemManager(ItemManager im)
		{
			Dictionary<int, string> itemIdsAndNames = im.GetItemIdsAndNames();
			foreach (KeyValuePair<int, string> keyValuePair in itemIdsAndNames)
			{
				if (keyValuePair.Key >= 0)
				{
					this.m_Items.Add(new ItemManager.SaveItemData(im.GetItemData(keyValuePair.Key)));
				}
			}
		}

		[Obsolete]
		public int m_CurrentResearchItemID;

		public int m_ItemAwarderIDCounter;

		public int m_Researchers;

		public List<ItemManager.SaveItemData> m_Items = new List<ItemManager.SaveItemData>();

		public List<ItemAwarder> m_ItemAwarders = new List<ItemAwarder>();
	}

	/// <summary>
	/// Per-item snapshot copied from ItemData and read back by FromSave. Definition data such as
	/// costs and slots is not stored.
	/// </summary>
	public class SaveItemData
	{
		public SaveItemData()
		{
		}

		public SaveItemData(ItemManager.ItemData iData)
		{
			this.m_ID = iData.m_ID;
			this.m_PlayerHasPrototype = iData.PlayerHasPrototype;
			this.m_PlayerHasBlueprints = iData.PlayerHasBlueprints;
			this.m_ResearchProgress = iData.ResearchProgress;
			this.m_ResearchStarted = iData.ResearchStarted;
			this.m_ItemHasBeenLocated = iData.ItemHasBeenLocated;
			this.m_ResearchTimeToDate = iData.ResearchTimeToDate;
			this.m_ResearchCostToDate = iData.ResearchCostToDate;
			this.m_ResearchDataPoints = iData.m_ResearchDataPoints.ToArray();
			this.m_Count = iData.Count;
			this.m_ExternalResearchersResearching = iData.ExternalResearchersResearching;
			this.m_InHouseResearchersResearching = iData.InHouseResearchersResearching;
		}

		public int m_ID;

		public bool m_PlayerHasPrototype;

		public bool m_PlayerHasBlueprints;

		public float m_ResearchProgress;

		public bool m_ResearchStarted;

		[Obsolete]
		public int m_BlueprintAwarderID;

		[Obsolete]
		public int m_PrototypeAwarderID;

		public bool m_ItemHasBeenLocated;

		public float m_ResearchTimeToDate;

		public float m_ResearchCostToDate;

		public int m_Count;

		public ResearchDataPoint[] m_ResearchDataPoints;

		public int m_InHouseResearchersResearching;

		public int m_ExternalResearchersResearching;
	}
}
