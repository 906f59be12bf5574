/*
 * Defines the fixed item categories for the research panel, each a set of slot types paired with a
 * localization key for its title. Three static filters are built from the private slot arrays, and
 * AllFilters sets the order the panel cycles through them.
 */
namespace Assets.Scripts.ui.Research
{
    public class ItemTypeFilter
    {
        protected static readonly ItemSlotTypes[] Augmentation = new[]
        {
            ItemSlotTypes.AugmentationArms, 
            ItemSlotTypes.AugmentationLegs, 
            ItemSlotTypes.AugmentationBody,
            ItemSlotTypes.AugmentationHead,
        };
        protected static readonly ItemSlotTypes[] Gear = new[]
        {
            ItemSlotTypes.Gear, 
        };
        protected static readonly ItemSlotTypes[] Weapons = new[]
        {
            ItemSlotTypes.Weapon,
            ItemSlotTypes.WeaponPistol,
            ItemSlotTypes.WeaponAugmentation,
        };
        public static readonly ItemTypeFilter AugmentationFilter = new ItemTypeFilter(Augmentation, "MENU_LOADOUT_AUGMENTATION");
        public static readonly ItemTypeFilter GearFilter = new ItemTypeFilter(Gear, "MENU_LOADOUT_GEAR");
        public static readonly ItemTypeFilter WeaponsFilter = new ItemTypeFilter(Weapons, "MENU_LOADOUT_WEAPONS");
        /// <summary>
        /// The array order is the order the previous and next arrows step through the categories.
        /// </summary>
        public static readonly ItemTypeFilter[] AllFilters = new ItemTypeFilter[] { AugmentationFilter, GearFilter, WeaponsFilter };

        /// <summary>
        /// The constructor stores the given array reference, so each filter uses the static slot
        /// array itself.
        /// </summary>
        public ItemSlotTypes[] m_SlotTypes;
        public ItemSlotTypes[] SlotTypes { get { return m_SlotTypes; } }
        public string m_NameKey;
        public string NameKey { get { return m_NameKey; } }
        public ItemTypeFilter(ItemSlotTypes[] slotTypes, string nameKey)
        {
            m_SlotTypes = slotTypes;
            m_NameKey = nameKey;
        }
    }
}
