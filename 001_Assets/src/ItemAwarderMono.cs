/*
 * ItemAwarderMono attaches a serialisable ItemAwarder and an integer ID to a scene object.
 * ItemAwarder holds how many prototypes and blueprints to award for each item kind (weapon,
 * augmentation, gear and weapon augmentation). It also holds two integer lists and a flag saying
 * whether the random items were set.
 */
using UnityEngine;
using System.Collections.Generic;


public class ItemAwarderMono : MonoBehaviour
{
    public ItemAwarder  m_IA;
    public int          m_ItemAwarderID;
}

[System.Serializable]
public class ItemAwarder
{
    [HideInInspector]
    public int m_WeaponPrototypes;

    public int m_WeaponBlueprints;

    public int m_AugmentationPrototypes;

    public int m_AugmentationBlueprints;

    public int m_GearPrototypes;

    public int m_GearBlueprints;

    public int m_WeaponAugmentationPrototypes;

    public int m_WeaponAugmentationBlueprints;

    public bool m_RandomItemsSet;

    public List<int> m_Prototypes = new List<int>();
    public List<int> m_Blueprints = new List<int>();

    public ItemAwarder()
    {
    }

    /// <summary>
    /// Copies the eight counts and the flag only. m_Prototypes and m_Blueprints are not copied, so
    /// the copy starts with its own empty lists.
    /// </summary>
    public ItemAwarder(ItemAwarder iAwarder)
    {
        m_WeaponPrototypes            = iAwarder.m_WeaponPrototypes;
        m_WeaponBlueprints            = iAwarder.m_WeaponBlueprints;
        m_AugmentationPrototypes      = iAwarder.m_AugmentationPrototypes;
        m_AugmentationBlueprints      = iAwarder.m_AugmentationBlueprints;
        m_GearPrototypes              = iAwarder.m_GearPrototypes;
        m_GearBlueprints              = iAwarder.m_GearBlueprints;
        m_WeaponAugmentationPrototypes = iAwarder.m_WeaponAugmentationPrototypes;
        m_WeaponAugmentationBlueprints = iAwarder.m_WeaponAugmentationBlueprints;
        m_RandomItemsSet              = iAwarder.m_RandomItemsSet;
    }

    public bool ItemsHaveBeenAssigned()
    {
        return m_RandomItemsSet;
    }
}
