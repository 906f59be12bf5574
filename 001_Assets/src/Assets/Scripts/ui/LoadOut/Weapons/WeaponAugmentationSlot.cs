/*
 * Wraps an ItemSlotUi prefab instance as one weapon augmentation slot. Construct sets the instance
 * to the augmentation slot type and this slot's index, and registers this object to receive its
 * events. Clicks come back through OnSlotSelected and are forwarded to
 * OnWeaponAugmentationSlotSelected, which WeaponSlotsPanelUi subscribes to. Selection is kept in
 * m_Selected so it can be applied once the ItemSlotUi exists.
 */
using UnityEngine;

namespace Assets.Scripts.ui.LoadOut.Weapons
{
    public class WeaponAugmentationSlot : UiPrefabContainer, IItemSlot
    {
        [Tooltip("Which weapon augmentation slot does this represent (zero based)")]
        public int m_WeaponAugmentationSlotIndex;

        [Tooltip("Set to true for pistol")]
        public bool m_PistolSlot;

        protected ItemSlotUi m_ItemSlotUi = null;

        protected bool m_Selected = false;

        public ItemLoadOutPanelUi.SlotSelectedDelegate OnWeaponAugmentationSlotSelected { get; set; }

        public bool Selected
        {
            get { return m_Selected; }
        }

        public int WeaponAugmentationSlotIndex
        {
            get { return m_WeaponAugmentationSlotIndex; }
        }

        protected override void Construct()
        {
            base.Construct();

            m_ItemSlotUi = m_UiPrefab.GetComponent<ItemSlotUi>();
            m_ItemSlotUi.SetEventsReceiver(this);
            m_ItemSlotUi.ItemSlotType = ItemSlotTypes.WeaponAugmentation;
            m_ItemSlotUi.ItemSlotIndex = m_WeaponAugmentationSlotIndex;
            // Applies any selection that was made before construction.
            m_ItemSlotUi.SetSelected(m_Selected);
            m_ItemSlotUi.gameObject.SetActive(true);
        }

        public void SetSelected(bool selected)
        {
            m_Selected = selected;
            // Before Construct runs there is no ItemSlotUi, so only the flag is stored.
            if (m_ItemSlotUi != null)
            {
                m_ItemSlotUi.SetSelected(selected);
            }
        }

        public void OnSlotSelected(ItemSlotTypes itemSlotType, int itemSlotIndex)
        {
            if (OnWeaponAugmentationSlotSelected != null)
            {
                // Always reports the WeaponAugmentation type, whatever type the ItemSlotUi passed
                // in.
                OnWeaponAugmentationSlotSelected(ItemSlotTypes.WeaponAugmentation, itemSlotIndex);
            }
        }
        public string GetSlotLabel(ItemSlotTypes itemSlotType, int itemSlotIndex)
        {
            // Filled augmentation slots have no label text.
            return string.Empty;
        }

        public string GetEmptySlotLabel(ItemSlotTypes itemSlotType, int itemSlotIndex)
        {
            return TextManager.GetLoc("WEAPON_AUGMENTATION_SLOT_EMPTY");
        }
    }
}
