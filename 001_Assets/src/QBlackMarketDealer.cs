/*
 * Offers black-market item prototypes for purchase as quest description entries, and keeps that
 * list in step with the player's progress. UpdateList walks every item known to the item manager,
 * adds a purchasable entry for each eligible item not yet listed, and drops the entry once the
 * player holds blueprints or a prototype or starts research. The list is rebuilt lazily:
 * GetDescriptionData refreshes it on every read, and a language change empties it so entries are
 * rebuilt with fresh translations. PerformAction subscribes to prototype-award and progression
 * events, and Destructor unsubscribes them.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable]
public class QBlackMarketDealer : QBase, IQ_Destructable, IQ_GetDescriptions_NEW
{
	private QuestElement m_QuestElement;

	[HideInInspector]
	public int m_ItemTypeMask = -1;

	private List<QuestBase.DescriptionData> m_Descriptionlist = new List<QuestBase.DescriptionData>();

	public string m_NothingForSaleText = "Please come back later... we currently have no GEAR for sale";
	private QuestBase.DescriptionData m_NothingToSellDescription = new QuestBase.DescriptionData();

	/// <summary>
	/// Wraps one item as a purchase option; cost and award both read the item data fetched once in
	/// the constructor.
	/// </summary>
	private class ItemPurchasable : IQ_Purchasable
	{
		private ItemManager.ItemData m_Data;

		public ItemPurchasable (int id){m_Data = Manager.GetItemManager().GetItemData(id);}

		public int Id { get{ return m_Data.m_ID; } }
		/// <summary>
		/// Rounds the black-market cost to whole money, e.g. 1249.6 is charged as 1250.
		/// </summary>
		public int GetCost(){ return Mathf.RoundToInt(m_Data.GetBlackMarketPrototypePurchaseCost(Manager.GetItemManager())); }

		public string GetPurchaseTitle(){ return TextManager.GetLoc("Q_GEN_BLACK_MARKET_DEALER_PURCHASE_01"); }

		public bool PurchaseInfo()
		{
            // Funds are offset by the negative cost first, and the prototype is awarded only when
            // that call returns true.
            if(Manager.GetMoneyManager().OffsetFunds(-GetCost(), true))
            {
                Manager.GetItemManager().AwardPrototype(m_Data.m_ID);
                return true;
            }

			return false;
		}

		public bool CanBePurchased(){ return true; }
	}

	private void Awake()
	{
		m_QuestElement = QuestElement.FindParentQuestElement(transform);

		m_NothingToSellDescription.m_LocTitle = TextManager.GetLoc("Nothing for sale");
		m_NothingToSellDescription.m_Translation = TextManager.GetLoc( m_NothingForSaleText );

		TextManager.LanguageChangedEvent += OnLanguageChange;
	}

	private void OnDestroy()
	{
		TextManager.LanguageChangedEvent -= OnLanguageChange;
	}

	private void OnLanguageChange()
	{
		// Emptying the list forces the next UpdateList to rebuild every entry with text in the new
		// language.
		m_Descriptionlist.Clear();
	}

	protected override bool ReactivateOnLoad(){ return gameObject.activeInHierarchy; }

	/// <summary>
	/// Returning true lets the action run without depending on network state.
	/// </summary>
	protected override bool ShouldIPerformActionBasedOnNetworkState()
	{
		return true;
	}

	protected override void PerformAction()
	{
		base.PerformAction();

		Manager.GetItemManager().OnPrototypeAwarded += OnPrototypeAwarded;
		Manager.GetProgressionManager().OnProgressionChanged += UpdateList;
	}

	public void Destructor ()
	{
		// Each manager is checked before unsubscribing, so teardown still works when a manager is
		// already gone.
		if(Manager.GetItemManager() != null)
		{
			Manager.GetItemManager().OnPrototypeAwarded -= OnPrototypeAwarded;
     	}

		if(Manager.GetProgressionManager() != null)
		{
			Manager.GetProgressionManager().OnProgressionChanged -= UpdateList;
		}
	}

	private void OnPrototypeAwarded(int id)
	{
		UpdateList();
	}

	private void UpdateList()
	{
		ItemManager itemManager = Manager.GetItemManager();

		Dictionary<int, string> itemIdsAndNames = itemManager.GetItemIdsAndNames();
        foreach (KeyValuePair<int, string> item in itemIdsAndNames)
		{
			ItemManager.ItemData data = itemManager.GetItemData(item.Key);
			QuestBase.DescriptionData descData = GetDescriptionData(item.Key);

			if(data != null)
			{
				// Slot check example: slot 3 gives 1 << 3 = 8, and 8 & -1 = 8 > 0, so it passes
				// the default mask.
				if(data.m_AvailableFor_ALPHA_BETA_EARLYACCESS && ((1 << (int)data.m_Slot) & m_ItemTypeMask) > 0)
				{
					// Items become eligible once progression reaches them or once they have been
					// located.
					if(data.m_Progression <= ProgressionManager.progression || (data.ItemHasBeenLocated == true))
					{
						// An entry is added only for items the player has no blueprints, prototype
						// or research for, whose prototype is not in the world, and which are not
						// already listed.
						if(!data.PlayerHasBlueprints && !data.PlayerHasPrototype && !data.IsResearching() && !data.m_PrototypeIsInTheWorld && descData == null)
						{
							descData = new QuestBase.DescriptionData();
							descData.m_PurchaseInfoObj = new ItemPurchasable(item.Key);

							// The title shows the unrounded cost, while ItemPurchasable charges
							// the rounded value.
							descData.m_LocTitle = data.m_LocName + " : $" + data.GetBlackMarketPrototypePurchaseCost(Manager.GetItemManager());

							descData.m_Translation = data.GetDescription(Manager.GetInfoManager(), false);
							descData.m_Expanded = false;
							descData.m_ExpandDescriptionOnDebrief = m_ExpandDescriptionsOnDebrief;
							m_Descriptionlist.Add(descData);

							// Flags the owning quest element as new so the added offer is noticed.
							m_QuestElement.SetIsNew(true);
						}
						else if(descData != null)
						{
							// Removal sits inside the same eligibility checks, so an entry is
							// dropped only for items that still pass them.
							if(data.PlayerHasBlueprints || data.PlayerHasPrototype || data.IsResearching())
							{
								RemoveDescriptionData(data.m_ID);
							}
						}
					}
				}
			}
		}
	}

	private QuestBase.DescriptionData GetDescriptionData(int itemId)
	{
		foreach(QuestBase.DescriptionData dd in m_Descriptionlist)
		{
			if((dd.m_PurchaseInfoObj as ItemPurchasable).Id == itemId)
				return dd;
		}
		return null;
	}

	private void RemoveDescriptionData(int itemId)
	{
		for(int i = 0; i < m_Descriptionlist.Count; i++)
		{
			QuestBase.DescriptionData dd = m_Descriptionlist[i];
    		if((dd.m_PurchaseInfoObj as ItemPurchasable).Id == itemId)
			{
				m_Descriptionlist.RemoveAt(i);
                // Stepping back re-checks the element that shifted into index i, so every entry
                // with a matching id is removed.
                --i;
			}
		}
	}

	/// <summary>
	/// Refreshes before returning, and hands back the live list rather than a copy.
	/// </summary>
	public List<QuestBase.DescriptionData> GetDescriptionData ()
	{
		UpdateList();

		return m_Descriptionlist;
	}

    public Transform GetTransform(){ return transform; }
}
