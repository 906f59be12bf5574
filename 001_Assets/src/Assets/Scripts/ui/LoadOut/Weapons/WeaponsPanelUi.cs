/*
 * Specialises the item loadout panel for weapons. Slot selection is handed to a WeaponSlotsPanelUi
 * found in the slots container, and the item list is filtered by the selected slot's type.
 * Selecting a slot, an item or an agent updates the weapon preview through the model preview
 * manager. PreviewEitherWeapon prefers the equipped weapon over the list selection. Disabling the
 * panel clears the preview unless the application is quitting.
 */
using UnityEngine;
using System.Linq;

namespace Assets.Scripts.ui.LoadOut.Weapons
{
	public class WeaponsPanelUi : ItemLoadOutPanelUi
	{
        private WeaponSlotsPanelUi m_WeaponSlotPanelUi;

        public WeaponSlotsPanelUi WeaponSlotPanelUi
        {
            get { return m_WeaponSlotPanelUi; }
        }

        protected override void MenuPanelAwake()
        {
            // Found and subscribed before the base awake runs, so slot clicks reach OnSlotSelected
            // through OnWeaponSlotSelected.
            m_WeaponSlotPanelUi = m_SlotsContainer.GetComponentInInstance<WeaponSlotsPanelUi>(true);

            m_WeaponSlotPanelUi.OnSlotSelected += OnWeaponSlotSelected;

            base.MenuPanelAwake();
        }

        /// <summary>
        /// Item slot types listed when no slot is selected (type Max).
        /// </summary>
        private readonly ItemSlotTypes[] m_DefaultFilter = new ItemSlotTypes[] { ItemSlotTypes.Weapon, ItemSlotTypes.WeaponAugmentation, ItemSlotTypes.WeaponPistol };

        protected override bool ItemFilter(ItemManager.ItemData itemData)
        {
            // Items the loadout manager reports as unavailable are excluded before any type check.
            if (!GetLoadoutMenuManager().IsAvailable(itemData))
                return false;

            if (GetSelectedItemSlotType() == ItemSlotTypes.Max)
            {
                return m_DefaultFilter.Contains(itemData.m_Slot);
            }

            // Otherwise only items whose slot type equals the selected slot's type are kept, for
            // example only WeaponPistol items while the pistol slot is selected.
            return m_WeaponSlotPanelUi.SelectedSlotType == itemData.m_Slot;
        }

        protected bool ScaleHeavyWeapons()
        {
            // False when no agent AI is selected; otherwise returns that agent's heavy-weapon
            // scale-down flag.
            return GetLoadoutMenuManager().GetSelectedAgentAI() && GetLoadoutMenuManager().GetSelectedAgentAI().m_Weapons.m_ScaleDownHeavyWeapons;
        }

        protected ItemManager.ItemData GetEquippedWeapon()
        {
            ItemManager.ItemData equippedWeapon = GetEquippedItem();
            // Null unless an item is equipped and ItemManager.CheckItemSlotTypeWeapon accepts its
            // slot type.
            if (equippedWeapon != null && ItemManager.CheckItemSlotTypeWeapon(equippedWeapon.m_Slot))
                return equippedWeapon;
            
            return null;
        }

        protected ItemManager.ItemData GetSelectedWeapon()
        {
            if (m_SelectedItem != null && ItemManager.CheckItemSlotTypeWeapon(m_SelectedItem.m_Slot))
                return m_SelectedItem;

            return null;
        }

		public override void OnAgentSelected(AgentAI.AgentClass agent)
		{
            base.OnAgentSelected(agent);
            PreviewEitherWeapon();
		}

        void PreviewEitherWeapon()
        {
            ItemManager.ItemData equippedWeapon = GetEquippedWeapon();
            // The equipped weapon wins, and the list selection is previewed only when no weapon is
            // equipped. If neither exists, the preview is left unchanged.
            if (equippedWeapon != null)
            {
                PreviewWeapon(equippedWeapon);
            }
            else
            {
                ItemManager.ItemData selectedWeapon = GetSelectedWeapon();
                if (selectedWeapon != null)
                {
                    PreviewWeapon(selectedWeapon);
                }
            }
        }

        void PreviewWeapon(ItemManager.ItemData equippedWeapon)
        {
            // A null item is sent as ID -1.
            Manager.GetUIManager().GetModelPreviewManager().PreviewWeapon(equippedWeapon != null ? equippedWeapon.m_ID : -1, ScaleHeavyWeapons());
        }

        protected override void OnSlotSelected()
        {
            base.OnSlotSelected();

            ItemManager.ItemData equippedWeapon = GetEquippedWeapon();
            // The preview is left as it is when the new slot has no equipped weapon.
            if (equippedWeapon != null)
            {
                PreviewWeapon(equippedWeapon);
            }
        }

        public override void OnItemSelected(ItemManager.ItemData listItem, ListUi<ItemManager.ItemData> sourceList)
        {
            base.OnItemSelected(listItem, sourceList);

            ItemManager.ItemData selectedWeapon = GetSelectedWeapon();
            if (selectedWeapon != null)
            {
                PreviewWeapon(selectedWeapon);
            }
        }

        public void OnWeaponSlotSelected(ItemSlotTypes itemSlotType, int slotIndex)
        {
            // Type and index are ignored here; the overrides below read the current selection back
            // from the slots panel.
            OnSlotSelected();
        }

		public override int GetSelectedSlotIndex()
		{
			return m_WeaponSlotPanelUi.SelectedSlotIndex;
		}

		public override ItemSlotTypes GetSelectedItemSlotType()
		{
			return m_WeaponSlotPanelUi.SelectedSlotType;
		}

		protected override void ValidateCurrentSlotSelection() 
		{
			// The slots panel corrects its selection before the base validation runs.
			m_WeaponSlotPanelUi.ValidateCurrentSelectedSlot();
			base.ValidateCurrentSlotSelection();
		}

        protected override void OnMenuPanelEnable()
        {
            base.OnMenuPanelEnable();

            PreviewEitherWeapon();

            ItemListUi.EmptyListText.text = TextManager.GetLoc("NO_GEAR_TEXT");
        }

        protected override void OnMenuPanelDisable()
        {
            // Skips the preview call while the application is quitting.
            if (!Manager.ApplicationQuitting)
            {
                PreviewWeapon(null);
            }

            base.OnMenuPanelDisable();
        }
	}
}
