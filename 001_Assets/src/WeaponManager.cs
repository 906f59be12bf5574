/*
 * Answers per-weapon queries by casting WeaponType to int and indexing m_WeaponData, and holds
 * base damage multiplier tables indexed by ammo type. GetAverageDPS estimates damage per second
 * from the stats of the default ammo. SpawnWeapon takes an instance from the TrashMan pool. When
 * the instance's backer flag differs from the request, it rebuilds every renderer's materials from
 * the prefab. GetBackerMaterial supplies "_Elite" variants from Resources and caches them by
 * material instance ID.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Assets.Scripts.SlotMachine;

[ExecuteInEditMode]
public class WeaponManager : MonoBehaviour
{
    [Serializable]
    public class WeaponPenalty
    {
        public ModifierType m_PenaltyType;
        public List<ModifierData5L> m_EquippedPenalties;
        public List<ModifierData5L> m_OutPenalties;

        public WeaponPenalty()
        {
            m_EquippedPenalties = new List<ModifierData5L>();
            m_OutPenalties = new List<ModifierData5L>();
        }
    }

    public List<WeaponPenalty> m_Penalties;

    public bool[] m_Expanded = null;
    public List<List<bool>> m_AmmoExpanded = null;

    [Serializable]
    public class ListOfFloats
    {
        public float[] m_Values = new float[] { };
    }

    /// <summary>
    /// The outer index is a SlotMachineDefinition.SpecCategory (Organic or Inorganic) and the inner
    /// index is a WeaponAmmoType, as read by GetBaseOrganicsMultiplier and
    /// GetBaseInorganicsMultiplier.
    /// </summary>
    public ListOfFloats[] m_BaseDamageMultiplier = new ListOfFloats[] { };
    /// <summary>
    /// Indexed by WeaponAmmoType cast to int, so each array needs an entry for every ammo type that
    /// is queried.
    /// </summary>
    public float[] m_BaseShieldDamageMultiplier = new float[] { };
    public float[] m_BaseArmorDamageMultiplier = new float[] { };
    public float[] m_BaseEMPMultiplier = new float[] { };

    public float m_CoverAimPenalty = 1.0f;
    public float m_CoverDamagePenalty = 1.0f;
    public const string WeaponMaterialsResourceFolderName = "Materials/Weapons";
    public const string BackerMaterialSuffix = "_Elite";

    public AbilityManager m_AbilityManager;
    public WeaponData[] m_WeaponData;

    protected Dictionary<int, Material> m_BackerMaterials = new Dictionary<int, Material>();

    /// <summary>
    /// These fields are static, so all WeaponManager instances share them; Start assigns
    /// m_APCharging.
    /// </summary>
    public static HashString m_APCharging;
    public static HashString m_APFiring;

    /// <summary>
    /// Every getter indexes m_WeaponData by the enum value, so the array order must match
    /// WeaponType.
    /// </summary>
    public string GetName(WeaponType type)
    {
        return m_WeaponData[(int)type].m_Name;
    }

    // Return the modifiers for the given weapon type
    public ModifierData5L[] GetEquippedModifiers(WeaponType type)
    {
        return m_WeaponData[(int)type].m_Modifiers;
    }

    void Start()
    {
        m_APCharging = new HashString("Charge");
    }

    /// <summary>
    /// The mech template is used only when requested and set. Otherwise m_Template is returned, and
    /// if it is null an error is logged but null is still returned.
    /// </summary>
    public WeaponPrefab GetPrefab(WeaponType type, bool useMechPrefab = false)
    {
        if (useMechPrefab && m_WeaponData[(int)type].m_MechTemplate != null)
        {
            return m_WeaponData[(int)type].m_MechTemplate;
        }
        if (m_WeaponData[(int)type].m_Template == null)
        {
            Debug.LogError("Weapon prefab is has not been set for type: " + type.ToString());
        }
        return m_WeaponData[(int)type].m_Template;
    }

    /// <summary>
    /// Each m_AbilityMasks[i] is a bitmask of class indices for m_Abilities[i]. For example, mask 5
    /// (binary 101) includes aClassIndex 0 and 2 but not 1. m_AbilityMasks must be at least as long
    /// as m_Abilities.
    /// </summary>
    public int[] GetAbilityIDs(WeaponType type, int aClassIndex)
    {
        List<int> ids = new List<int>();
        for (int i = 0; i < m_WeaponData[(int)type].m_Abilities.Length; i++)
        {
            if ((m_WeaponData[(int)type].m_AbilityMasks[i] & (1 << aClassIndex)) == (1 << aClassIndex))
            {
                ids.Add(m_WeaponData[(int)type].m_Abilities[i]);
            }
        }

        return ids.ToArray();
    }

    public float GetRange(WeaponType type)
    {
        return m_WeaponData[(int)type].m_Range;
    }

    public bool GetShootWhileChangeTarget(WeaponType type)
    {
        return m_WeaponData[(int)type].m_ShootWhileChangeTarget;
    }

    public float GetMaxAccuracy(WeaponType type)
    {
        return m_WeaponData[(int)type].m_MaxAccuracy;
    }

    public float GetMinAccuracy(WeaponType type)
    {
        return m_WeaponData[(int)type].m_MinAccuracy;
    }

    public WeaponBulletType GetBulletType(WeaponType type)
    {
        return m_WeaponData[(int)type].m_BulletType;
    }

    public WeaponClass GetWeaponClass(WeaponType type)
    {
        return m_WeaponData[(int)type].m_Class;
    }

    public WeaponAmmoType GetDefaultAmmo(WeaponType type)
    {
        return m_WeaponData[(int)type].m_DefaultAmmo;
    }

    public Sprite GetHudSprite(WeaponType type)
    {
        return m_WeaponData[(int)type].m_HudeSprite;
    }

    public bool GetInfiniteAmmo(WeaponType type)
    {
        return m_WeaponData[(int)type].m_InfiniteAmmo;
    }

    public WeaponAttachmentAmmo GetAmmoData(WeaponType weaponType, WeaponAmmoType ammoType)
    {
        // Returns the first entry whose type matches, or null when the weapon has no such ammo.
        foreach (var ammoData in m_WeaponData[(int)weaponType].m_Ammo)
        {
            if (ammoData.m_Type == ammoType)
            {
                return ammoData;
            }
        }
        return null;
    }

    public float GetAverageDPS(WeaponType type)
    {
        WeaponData data = m_WeaponData[(int)type];

        WeaponAttachmentAmmo ammoData = null;
        // The loop does not break, so if several entries match the default type, the last one is
        // used.
        for (int i = 0; i < data.m_Ammo.Length; i++)
        {
            if (data.m_Ammo[i].m_Type == data.m_DefaultAmmo)
            {
                ammoData = data.m_Ammo[i];
            }
        }

        float totalTime = 0.0f;
        float totalDamage = 0.0f;

        // Maximum accuracy is treated as the expected fraction of shots that hit.
        float accuracy = data.m_MaxAccuracy;
        if (ammoData != null)
        {
            // Clamped to at least 1 so the per-burst divisions below never divide by zero.
            int bulletPerBurst = Mathf.Max(1, ammoData.m_max_bullet_count);
            float averageBulletDamage = ammoData.m_damage_min + (ammoData.m_damage_max - ammoData.m_damage_min) * 0.5f;

            totalDamage = averageBulletDamage * accuracy;
            // Adds the expected crit bonus, damage × (multiplier − 1) × chance. For example, 10
            // damage with a 2× multiplier and 0.25 chance gives 12.5.
            totalDamage += (totalDamage * ammoData.m_CritDamageMultiplier - totalDamage) * ammoData.m_CritChance;

            totalTime = ammoData.m_time_between_shots;
            // The extra wait between bursts is spread over the average burst length. For example,
            // 0.1 s between shots, a 3× wait multiplier and an average burst of 5 give 0.1 + 0.2 /
            // 5 = 0.14 s.
            totalTime += (ammoData.m_time_between_shots * ammoData.m_burstWaitMultiplier - ammoData.m_time_between_shots) / (ammoData.m_burstMin + (ammoData.m_burstMax - ammoData.m_burstMin) * 0.5f);

            // As ReloadSpeed goes from 0 to 1, reload time falls from 7 s to 2 s for Heavy weapons
            // and from 2 s to 1 s for other classes.
            float reloadTime = Mathf.Lerp(data.m_Class == WeaponClass.Heavy ? 7.0f : 2.0f, data.m_Class == WeaponClass.Heavy ? 2.0f : 1.0f, Mathf.Clamp01(ammoData.m_ReloadSpeed));
            // The reload cost is shared across the bullets per burst, and it is zero when a charge
            // refills the ammo.
            float weight = (ammoData.m_FullAmmoOnCharge == false ? (1.0f / bulletPerBurst) : 0.0f);

            totalTime += reloadTime * weight;

            // Charge Time
            totalTime += ammoData.m_ChargeTime * (ammoData.m_ChargeEveryShot == false ? (1.0f / bulletPerBurst) : 1.0f);

            // Account for additional projectiles
            totalDamage *= Mathf.Max(1, ammoData.m_ProjectilesPerShot);
        }
        // With no matching default ammo, both totals stay 0 and the float division yields NaN.
        return totalDamage / totalTime;
    }

    // Return the modifiers for the given weapon type
    public ModifierData5L[] GetModifiers(WeaponType weaponType)
    {
        return m_WeaponData[(int)weaponType].m_Modifiers;
    }

    public float GetBaseShieldDamageMultiplier(WeaponAmmoType ammoType)
    {
        return m_BaseShieldDamageMultiplier[(int)ammoType];
    }

    public float GetBaseArmorDamangeMultiplier(WeaponAmmoType ammoType)
    {
        return m_BaseArmorDamageMultiplier[(int)ammoType];
    }

    public float GetBaseInorganicsMultiplier(WeaponAmmoType ammoType)
    {
        return m_BaseDamageMultiplier[(int)SlotMachineDefinition.SpecCategory.Inorganic].m_Values[(int)ammoType];
    }

    public float GetBaseOrganicsMultiplier(WeaponAmmoType ammoType)
    {
        return m_BaseDamageMultiplier[(int)SlotMachineDefinition.SpecCategory.Organic].m_Values[(int)ammoType];
    }

    /// <summary>
    /// The cache is keyed by the source material's instance ID. When no elite material exists, the
    /// original material is cached instead, so Resources.Load is not repeated for it.
    /// </summary>
    protected Material GetBackerMaterial(Material material)
    {
        Material backerMat;
        if (m_BackerMaterials.TryGetValue(material.GetInstanceID(), out backerMat))
        {
            return backerMat;
        }
        else
        {
            string backerMatName = material.name + BackerMaterialSuffix;
            // Strips the " (Instance)" suffix that Unity adds to names of instantiated materials,
            // so the resource path matches the asset name.
            backerMatName = backerMatName.Replace(" (Instance)", string.Empty);
            backerMat = Resources.Load<Material>(WeaponMaterialsResourceFolderName + "/" + backerMatName);
            if (backerMat)
            {
                m_BackerMaterials.Add(material.GetInstanceID(), backerMat);
                return backerMat;
            }

            m_BackerMaterials.Add(material.GetInstanceID(), material);
            return material;
        }
    }

    public WeaponPrefab SpawnWeapon(WeaponType type, bool useMechPrefab, bool backer = false)
    {
        var weaponPrefab = GetPrefab(type, useMechPrefab).transform;
        WeaponPrefab weaponInstance = TrashMan.spawn(weaponPrefab).GetComponent<WeaponPrefab>();

        // Set up the backer material if the backer flag is set
        if (weaponInstance)
        {
            // Pooled instances keep their Backer state. Materials are rebuilt only when the flag
            // changes; otherwise the renderers are simply re-enabled.
            if (weaponInstance.Backer != backer)
            {
                weaponInstance.Backer = backer;

                MeshRenderer[] prefabRenderers = weaponPrefab.GetComponentsInChildren<MeshRenderer>(true);
                MeshRenderer[] instanceRenderers = weaponInstance.GetComponentsInChildren<MeshRenderer>(true);

                // Renderers are paired with the prefab by index, so a count mismatch returns early
                // with Backer already set but the materials unchanged.
                if (prefabRenderers.Length != instanceRenderers.Length)
                {
                    Debug.LogError("Mismatch between prefab(" + weaponPrefab + ") mesh renderers and instance(" + weaponInstance + ") mesh rendereres");
                    return weaponInstance;
                }

                for (int i = 0; i < prefabRenderers.Length; i++)
                {
                    var prefabMR = prefabRenderers[i];
                    var instanceMR = instanceRenderers[i];
                    instanceMR.enabled = true;

                    // Reads the prefab's shared materials, so turning backer off restores the
                    // prefab's original materials.
                    Material[] origMaterials = prefabMR.sharedMaterials;
                    Material[] newMaterials = new Material[origMaterials.Length];

                    for (int j = 0; j < origMaterials.Length; j++)
                    {
                        if (backer)
                        {
                            newMaterials[j] = GetBackerMaterial(origMaterials[j]);
                        }
                        else
                        {
                            newMaterials[j] = origMaterials[j];
                        }
                    }

                    instanceMR.materials = newMaterials;
                }
            }
            else
            {
                weaponInstance.gameObject.EnableAllInChildren<Renderer>();
            }
        }
        else
        {
            Debug.LogError("Failed to spawn weapon " + type);
        }

        return weaponInstance;
    }
}

[Serializable]
public class WeaponData
{
    public string m_Name = string.Empty;
    public WeaponClass m_Class;
    public WeaponBulletType m_BulletType;
    public bool m_ShootWhileChangeTarget;
    public float m_Range = 30.0f;
    public float m_MinAccuracy;
    public float m_MaxAccuracy = 1.0f;
    public Sprite m_HudeSprite;
    public WeaponPrefab m_Template;
    public WeaponPrefab m_MechTemplate;
    public WeaponAmmoType m_DefaultAmmo;
    public bool m_InfiniteAmmo;

    public ModifierData5L[] m_Modifiers = new ModifierData5L[] { };
    public int[] m_Abilities = new int[] { };
    /// <summary>
    /// Parallel to m_Abilities; each entry is the class bitmask read by GetAbilityIDs.
    /// </summary>
    public int[] m_AbilityMasks = new int[] { };

    public WeaponAttachmentAmmo[] m_Ammo = new WeaponAttachmentAmmo[] { };   
}
