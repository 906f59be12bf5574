/*
 * Coordinates the weapon and weapon augmentation slots found under this object, keeping one
 * selection as a slot type plus an index. Awake collects the child slots and subscribes to their
 * selection delegates. A click flows through OnWeaponSlotSelected, which stores the selection,
 * redraws each slot's highlight and visibility in UpdateSlots, then forwards it to OnSlotSelected.
 * Augmentation slots are visible only when selected or when they belong to the selected weapon
 * slot. On enable the selection is checked against the loadout manager and may move to the first
 * assignable weapon slot.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.ui.LoadOut.Weapons
{
    public class WeaponSlotsPanelUi : MonoBehaviour
    {
        private readonly List<WeaponSlot> m_WeaponSlots = new List<WeaponSlot>();
        private readonly List<WeaponAugmentationSlot> m_WeaponAugmentationSlots = new List<WeaponAugmentationSlot>();

        /// <summary>
        /// Max together with -1 is the no-selection state that ValidateCurrentSelectedSlot tests
        /// for.
        /// </summary>
        private ItemSlotTypes m_SelectedSlotType = ItemSlotTypes.Max;
        private int m_SelectedSlotIndex = -1;

        public ItemLoadOutPanelUi.SlotSelectedDelegate OnSlotSelected { get; set; }

        public int SelectedSlotIndex
        {
            get { return m_SelectedSlotIndex; }
        }

        public ItemSlotTypes SelectedSlotType
        {
            get { return m_SelectedSlotType; }
        }

        void Awake()
        {
            InitializeSlots();
        }

        void OnEnable()
        {
            // Listeners are notified only when validation picked a new weapon slot; a selection
            // that is still valid is not announced again.
            if (ValidateCurrentSelectedSlot() && OnSlotSelected != null)
            {
                OnSlotSelected(SelectedSlotType, SelectedSlotIndex);
            }
        }

        void InitializeSlots()
        {
            // Fills the list in place. Only slots active at Awake are collected, because
            // includeInactive is not passed.
            GetComponentsInChildren(m_WeaponSlots);
            foreach (WeaponSlot slot in m_WeaponSlots)
            {
                slot.OnWeaponSlotSelected += OnWeaponSlotSelected;
            }

            GetComponentsInChildren(m_WeaponAugmentationSlots);
            foreach (WeaponAugmentationSlot slot in m_WeaponAugmentationSlots)
            {
                // Augmentation clicks go through the same handler as weapon clicks.
                slot.OnWeaponAugmentationSlotSelected += OnWeaponSlotSelected;
            }
        }

        void UpdateSlots()
        {
            foreach (WeaponSlot slot in m_WeaponSlots)
            {
                // A weapon slot is selected only when both its type and its index match.
                slot.SetSelected(slot.WeaponSlotType == m_SelectedSlotType && m_SelectedSlotIndex == slot.WeaponSlotIndex);
            }

            foreach (WeaponAugmentationSlot slot in m_WeaponAugmentationSlots)
            {
                slot.SetSelected(m_SelectedSlotType == ItemSlotTypes.WeaponAugmentation && m_SelectedSlotIndex == slot.WeaponAugmentationSlotIndex);

                // Hide unused and unselected
                if (slot.Selected || IsWeaponSlotSelected(slot.WeaponAugmentationSlotIndex))
                {
                    slot.gameObject.SetActive(true);
                }
                else
                {
                    slot.gameObject.SetActive(false);
                }
            }
        }

        public void ClearSelection()
        {
            _ClearSelection();
            UpdateSlots();
        }

        protected void _ClearSelection()
        {
            m_SelectedSlotType = ItemSlotTypes.Max;
            m_SelectedSlotIndex = 1;
        }

        public ItemSlotTypes GetSelectedType()
        {
            return m_SelectedSlotType;
        }

        protected void UpdateSelection(ItemSlotTypes itemSlotType, int weaponSlotIndex)
        {
            m_SelectedSlotIndex = weaponSlotIndex;
            m_SelectedSlotType = itemSlotType;
        }

        /// <summary>
        /// State is stored and the slots redrawn before outside listeners hear of the change.
        /// </summary>
        public void OnWeaponSlotSelected(ItemSlotTypes itemSlotType, int weaponSlotIndex)
        {
            UpdateSelection(itemSlotType, weaponSlotIndex);
            UpdateSlots();
            if (OnSlotSelected != null)
            {
                OnSlotSelected(itemSlotType, weaponSlotIndex);
            }
        }

        public bool IsWeaponSlotSelected(int weaponAugmentationSlotIndex)
        {
            // Augmentation indices sit one above weapon slot indices, and index 0 belongs to the
            // pistol. For example, weapon slot 2 matches augmentation slot 3.
            if (m_SelectedSlotType == ItemSlotTypes.Weapon)
            {
                return m_SelectedSlotIndex == (weaponAugmentationSlotIndex - 1);
            }
            if (m_SelectedSlotType == ItemSlotTypes.WeaponPistol)
            {
                return weaponAugmentationSlotIndex == 0;
            }

            return false;
        }

        public WeaponSlot GetFirstWeaponSlot()
        {
            if (m_WeaponSlots.Count > 0)
            {
                return m_WeaponSlots[0];
            }
            return null;
        }

        public WeaponAugmentationSlot GetFirstWeaponAugmentationSlot()
        {
            if (m_WeaponAugmentationSlots.Count > 0)
            {
                return m_WeaponAugmentationSlots[0];
            }
            return null;
        }

        public bool IsFirstWeaponSlotSelected()
        {
            // Returns false when there are no weapon slots.
            return (m_WeaponSlots.Count > 0 && m_WeaponSlots[0].Selected);
        }

        public bool IsFirstWeaponAugmentationSlotSelected()
        {
            return (m_WeaponAugmentationSlots.Count > 0 && m_WeaponAugmentationSlots[0].Selected);
        }

        protected LoadoutMenuManager GetLoadoutMenuManager()
        {
            return Manager.GetUIManager().GetMainMenuManager().GetLoadoutMenuManager();
        }

        public bool ValidateCurrentSelectedSlot()
        {
            // Reselects when nothing is chosen or the loadout manager rejects the current slot.
            // The first weapon slot in collection order that accepts an assignment wins; pistol
            // and augmentation slots are never picked here.
            if (SelectedSlotIndex == -1 || SelectedSlotType == ItemSlotTypes.Max || !GetLoadoutMenuManager().CanAssignToSlot(SelectedSlotType, SelectedSlotIndex))
            {
                foreach (WeaponSlot weaponSlot in m_WeaponSlots)
                {
                    if (GetLoadoutMenuManager().CanAssignToSlot(ItemSlotTypes.Weapon, weaponSlot.WeaponSlotIndex))
                    {
                        m_SelectedSlotType = ItemSlotTypes.Weapon;
                        m_SelectedSlotIndex = weaponSlot.WeaponSlotIndex;
                        UpdateSlots();
                        return true;
                    }
                }

                // If no weapon slot is assignable, the selection is cleared and false is returned.
                ClearSelection();
            }


            return false;
        }
    }
}
