/*
 * Wraps an ItemSlotUi prefab instance as one weapon slot, typed as a pistol or normal weapon slot
 * by m_PistolSlot. Construct configures the instance with that type and this slot's index, and
 * registers this object for its events. Clicks are forwarded unchanged to OnWeaponSlotSelected,
 * which WeaponSlotsPanelUi subscribes to. The selected state is kept locally and pushed to the
 * ItemSlotUi when it exists.
 */
using UnityEngine;

namespace Assets.Scripts.ui.LoadOut.Weapons
{
    public class WeaponSlot : UiPrefabContainer, IItemSlot
    {
        [Tooltip("Which weapon slot does this represent (zero based)")]
        public int m_WeaponSlotIndex;

        [Tooltip("Set to true for pistol")]
        public bool m_PistolSlot;

        protected ItemSlotUi m_ItemSlotUi = null;

        protected bool m_Selected = false;

        public ItemLoadOutPanelUi.SlotSelectedDelegate OnWeaponSlotSelected { get; set; }

        public bool Selected
        {
            get { return m_Selected; }
        }

        public int WeaponSlotIndex
        {
            get { return m_WeaponSlotIndex; }
        }

        public ItemSlotTypes WeaponSlotType
        {
            // Pistol slots report WeaponPistol; all others report Weapon.
            get { return m_PistolSlot ? ItemSlotTypes.WeaponPistol : ItemSlotTypes.Weapon; }
        }

        protected override void Construct()
        {
            base.Construct();

            m_ItemSlotUi = m_UiPrefab.GetComponent<ItemSlotUi>();
            m_ItemSlotUi.SetEventsReceiver(this);
            m_ItemSlotUi.ItemSlotType = WeaponSlotType;
            m_ItemSlotUi.ItemSlotIndex = m_WeaponSlotIndex;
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
            if (OnWeaponSlotSelected != null)
            {
                // Passes the type and index through unchanged.
                OnWeaponSlotSelected(itemSlotType, itemSlotIndex);
            }
        }

        public string GetSlotLabel(ItemSlotTypes itemSlotType, int itemSlotIndex)
        {
            // The key is built from the enum name and the index, so Weapon slot 1 looks up
            // SLOT_Weapon_1.
            return TextManager.GetLoc(string.Format("SLOT_{0}_{1}", itemSlotType, itemSlotIndex));
        }

        public string GetEmptySlotLabel(ItemSlotTypes itemSlotType, int itemSlotIndex)
        {
            return TextManager.GetLoc("SLOT_EMPTY");
        }
    }
}
