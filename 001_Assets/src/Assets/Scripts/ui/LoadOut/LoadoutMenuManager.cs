/*
 * Tracks which agent class the loadout menu is editing and decides whether an item can be
 * equipped, bought or removed for it. Item queries go through GetItems, which looks up the
 * selected class's AgentAI and its Items on every call. CanEquip and CanPurchase fail while the
 * selected class is NONE. AquireItem tries a free equip first, then an affordable purchase, and
 * only on success plays a sound and sends the request through the local player; RemoveItem sends
 * its request without any check.
 */
using UnityEngine;
using System.Linq;

namespace Assets.Scripts.ui.LoadOut
{
	public class LoadoutMenuManager
	{
		/// <summary>
		/// Starts as NONE, so CanEquip and CanPurchase report false until SetSelectedAgent is given
		/// a real class.
		/// </summary>
		private AgentAI.AgentClass m_SelectedAgent = AgentAI.AgentClass.NONE;

		/// <summary>
		/// GetEquippedItem treats this Max value as "no slot" and returns null for it.
		/// </summary>
		public const ItemSlotTypes ItemSlotNone = ItemSlotTypes.Max;

		public LoadoutMenuManager()
		{

		}

        /// <summary>
        /// Equip is tried before purchase, so an item that passes both checks is equipped without
        /// being bought. Returns true only when the request was sent; a purchase that fails on
        /// funds shows the HUD and a warning, while an item failing both checks returns false
        /// silently.
        /// </summary>
        public bool AquireItem(ItemManager.ItemData itemData, int slotIndex = -1)
		{
			Items itemsMono = GetItems();
			if (itemsMono == null) return false;

			bool aquire = false;
			// The item already in the same slot type at slotIndex; comparing against it makes
			// re-picking the equipped item fail both checks.
			ItemManager.ItemData currentItem = GetCurrentlyEquippedItem(itemData, slotIndex);

			if(CanEquip(itemData, currentItem, slotIndex))
			{
				Manager.GetAudioManager().Play(Manager.GetAudioManager().m_LoadoutEquip);
				aquire = true;
			}
			else if(CanPurchase(itemData, currentItem, slotIndex))
			{
				if( Manager.GetItemManager().CanAfford(itemData.m_ID))
				{
					Manager.GetAudioManager().Play(Manager.GetAudioManager().m_LoadoutPurchase);
					aquire = true;
				}
				else
				{
					// The cost is passed negated, so a cost of 250 is shown as -250.
					MoneyManager.ShowFailedFundsHud(-itemData.m_Cost);
					Manager.GetUIManager().ShowWarningPopup(TextManager.GetLoc("WARNING_PREFIX") + TextManager.GetLoc("WARNING_INSUFFICIENT_FUNDS"),3);
				}
			}

			// The request uses the class stored in m_SelectedAgent and the caller's slotIndex
			// unchanged, including -1.
			if(aquire)
				Manager.LocalPlayer.ClientAquireItem(m_SelectedAgent, itemData.m_ID, slotIndex);

			return aquire;
		}

		/// <summary>
		/// Same as CanEquip except the item must be purchasable instead of already equippable;
		/// affordability is checked separately in AquireItem.
		/// </summary>
		public bool CanPurchase(ItemManager.ItemData itemData, ItemManager.ItemData currentlyEquipped, int slotIndex)
		{
			// The comparison with currentlyEquipped is by reference, and the && chain stops at the
			// first failing condition.
			return  GetSelectedAgentClass() != AgentAI.AgentClass.NONE && 
					itemData != null && itemData != currentlyEquipped &&
                    Manager.GetItemManager().AvailableToPurchase(itemData) &&
					GetItems().CanEquipItem(itemData, currentlyEquipped, slotIndex);
		}

        public bool CanEquip(ItemManager.ItemData itemData, ItemManager.ItemData currentlyEquipped, int slotIndex)
		{
			return  GetSelectedAgentClass() != AgentAI.AgentClass.NONE && 
					itemData != null && itemData != currentlyEquipped &&
					Manager.GetItemManager().IsAvailableToEquip(itemData) &&
					GetItems().CanEquipItem(itemData, currentlyEquipped, slotIndex);
		}

        /// <summary>
        /// Pistol-slot items can't be removed, and a null item (empty slot) can't either.
        /// </summary>
        public bool CanRemove(ItemManager.ItemData currentlyEquipped)
		{
            return  currentlyEquipped != null && currentlyEquipped.m_Slot != ItemSlotTypes.WeaponPistol;
		}

		public AgentAI.AgentClass GetSelectedAgentClass()
		{
			return m_SelectedAgent;
		}

		public AgentAI GetSelectedAgentAI()
		{
			return AgentAI.GetAgent( GetSelectedAgentClass() );
		}

		public Items GetItems()
		{
			AgentAI ai = AgentAI.GetAgent( GetSelectedAgentClass() );
			if(ai == null) return null;

			return ai.GetItems();
		}

		public ItemManager.ItemData GetEquippedItem(ItemSlotTypes itemSlotType, int itemSlotIndex)
		{
			// An index of -1 or the Max type means no slot is selected, and the result is null
			// without consulting Items.
			if(itemSlotIndex == -1 || itemSlotType == ItemSlotTypes.Max) return null;

			return GetItems() != null ? GetItems().GetEquippedItem(itemSlotType, itemSlotIndex) : null;
		}
        /// <summary>
        /// Resolves the slot from the active item loadout panel's selection; returns null when no
        /// such panel is active.
        /// </summary>
        public ItemManager.ItemData GetEquippedItem()
        {
            ItemLoadOutPanelUi loadoutPanel = GetActiveItemLoadoutPanel();
            if (loadoutPanel == null)
                return null;

            return GetEquippedItem(loadoutPanel.GetSelectedItemSlotType(), loadoutPanel.GetSelectedSlotIndex());
        }
        public int GetSelectedSlotIndex()
        {
            ItemLoadOutPanelUi loadoutPanel = GetActiveItemLoadoutPanel();
            // -1 matches the "no slot" index that GetEquippedItem checks for.
            if (loadoutPanel == null)
                return -1;

            return loadoutPanel.GetSelectedSlotIndex();
        }
        public ItemManager.ItemData GetCurrentlyEquippedItem(ItemManager.ItemData listItem, int slotIndex)
        {
            // Uses the list item's own slot type with the caller's index, so a pistol with index 0
            // returns whatever is equipped in pistol slot 0.
            return GetItemInSlot(listItem.m_Slot, slotIndex);
        }

		public bool CanUseSlot(ItemSlotTypes itemSlotType, int itemSlotIndex)
		{
			// True when the slot count exceeds the index; a count of 2 allows indices 0 and 1 but
			// not 2.
			return GetItems() != null && GetItems().GetItemSlotCount(itemSlotType) > itemSlotIndex;
		}

		public bool CanAssignToSlot(ItemSlotTypes itemSlotType, int itemSlotIndex)
		{
			return GetItems() != null && GetItems().CanAssignToSlot(itemSlotType,itemSlotIndex);
		}

		public void SetSelectedAgent(AgentAI.AgentClass agent)
		{
			m_SelectedAgent = agent;
		}

        public bool IsAvailable(ItemManager.ItemData itemData)
		{
			// Purchasable items count as available even with no agent selected, while equippable
			// ones count only once the selected agent has Items.
			return (GetItems() != null && Manager.GetItemManager().IsAvailableToEquip(itemData) )
                        || Manager.GetItemManager().AvailableToPurchase(itemData);
		}

        public bool SkillAvailableToPlayer(SkillManager.SkillData skillData)
        {
            // Requires both a class match with the selected agent and the skill's availability
            // flag.
            return GetSelectedAgentClass() == skillData.m_AgentClass && skillData.m_AvailableFor_ALPHA_BETA_EARLYACCESS;
        }

		public void RemoveItem(ItemSlotTypes itemSlotType, int selectedSlotIndex)
		{
			// No CanRemove check happens here, so callers must check before calling.
			Manager.GetAudioManager().Play(Manager.GetAudioManager().m_LoadoutRemove);
			Manager.LocalPlayer.ClientRemoveItem(m_SelectedAgent, itemSlotType, selectedSlotIndex);
		}

		public ItemManager.ItemData GetItemInSlot(ItemSlotTypes itemSlotType, int slotIndex)
		{
			return GetItems() != null ? GetItems().GetEquippedItem(itemSlotType, slotIndex) : null;
		}

		public void UpdateSelectedAgent()
		{
		}
		
		public LoadOutPanelUi GetActiveLoadoutPanel()
		{
			return Manager.GetUIManager().GetMainMenuUi().GetActiveItemLoadoutPanel();
		}

		public ItemLoadOutPanelUi GetActiveItemLoadoutPanel()
		{
			return Manager.GetUIManager().GetMainMenuUi().GetActiveItemLoadoutPanel();
		}
	}
}
