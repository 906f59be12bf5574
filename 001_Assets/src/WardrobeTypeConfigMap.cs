/*
 * Builds a lookup from wardrobe type and sex to WardrobeConfigData. On Start it collects Wardrobe
 * components from civilian templates, enemy and VIP prefab definitions and agent prefabs, and
 * keeps those that have a male or female rig. WardrobeConfig components under this object are
 * added afterwards to both the main list and the override list, so they replace earlier entries
 * with the same key. Adding an entry replaces any with the same sex and type, logging a warning if
 * their data differs. Lookups prefer an exact sex match, then an entry stored as Sex.Both.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// The Wardrobe script attached to a one off example object and or scene object should get all its data converted and copied to the type map along with the
// existing entries for all known vanilla players and always overwriting these entries from example objects and scene objects.
// Referenced uniquely with RigReferences

[System.Serializable]
public class WardrobeConfigData
{
    public bool m_UseHeavyMeshes;

    public RigReference m_MaleRig;

    public RigReference m_FemaleRig;

    public RuntimeAnimatorController m_MaleController;

    public RuntimeAnimatorController m_FemaleController;

    public Avatar m_MaleAvatar;

    public Avatar m_FemaleAvatar;

    protected RigReference m_ChildRig;

    protected List<WardrobeManager.WardrobeItemOverride> m_ItemOverrides = new List<WardrobeManager.WardrobeItemOverride>();

    [Tooltip("Name of the default colour palette (empty will result in random palette being selected)")]
    public string m_DefaultColorPaletteName;


  

    /// <summary>
    /// The item overrides go into a new list of their own, so adding to or removing from the
    /// wardrobe's collection later does not change this one.
    /// </summary>
    public WardrobeConfigData(Wardrobe wardrobe)
    {
        m_UseHeavyMeshes = wardrobe.UseHeavyMeshes;
        m_MaleRig = wardrobe.MaleRig;
        m_FemaleRig = wardrobe.FemaleRig;
        m_MaleController = wardrobe.MaleController;
        m_FemaleController = wardrobe.FemaleController;
        m_MaleAvatar = wardrobe.MaleAvatar;
        m_FemaleAvatar = wardrobe.FemaleAvatar;
        m_DefaultColorPaletteName = wardrobe.DefaultColorPaletteName;

        var array = new WardrobeManager.WardrobeItemOverride[wardrobe.ItemOverrides.Count];
        wardrobe.ItemOverrides.CopyTo(array);
        m_ItemOverrides = array.ToList();


        // The child rig, including inactive children, is looked up only when neither the male nor
        // the female rig is set, and it stays null if none is found.
        if (m_MaleRig == null && m_FemaleRig == null)
        {
           m_ChildRig = wardrobe.gameObject.GetComponentInChildren<RigReference>(true);    
        }
    }

    public List<WardrobeManager.WardrobeItemOverride> ItemOverrides
    {
        get { return m_ItemOverrides; }
    }

    public RigReference ChildRig
    {
        get { return m_ChildRig; }
    }


    /// <summary>
    /// Item overrides are not compared, so two configs that differ only in overrides count as
    /// equal.
    /// </summary>
    public override bool Equals(object obj)
    {
        var otherConfig = obj as WardrobeConfigData;
        return otherConfig != null
            && m_UseHeavyMeshes == otherConfig.m_UseHeavyMeshes
            && m_MaleRig == otherConfig.m_MaleRig
            && m_FemaleRig == otherConfig.m_FemaleRig
            && m_MaleController == otherConfig.m_MaleController
            && m_FemaleController == otherConfig.m_FemaleController
            && m_MaleAvatar == otherConfig.m_MaleAvatar
            && m_FemaleAvatar == otherConfig.m_FemaleAvatar
            && m_DefaultColorPaletteName == otherConfig.m_DefaultColorPaletteName
            && m_ChildRig == otherConfig.m_ChildRig;
    }
}

[System.Serializable]
public class WardrobeConfigEntry
{
    public WardrobeManager.WardrobeType m_WardrobeType;

    public WardrobeManager.Sex m_Sex;

    public WardrobeConfigData m_WardrobeConfigData;




    public virtual WardrobeConfigData WardrobeConfigData
    {
        get { return m_WardrobeConfigData; }
    }
}

public class WardrobeConfig : MonoBehaviour
{
    public WardrobeConfigEntry m_WardrobeConfigEntry;
}

public class WardrobeTypeConfigMap : MonoBehaviour
{
    /// <summary>
    /// Holds every known configuration; m_WardrobeTypeOverrides holds only those taken from
    /// WardrobeConfig children.
    /// </summary>
    protected List<WardrobeConfigEntry> m_WardrobeConfigurations = new List<WardrobeConfigEntry>();

    protected List<WardrobeConfigEntry> m_WardrobeTypeOverrides = new List<WardrobeConfigEntry>();

    public List<WardrobeConfigEntry> WardrobeConfigurations
    {
        get { return m_WardrobeConfigurations; }
    }



    /// <summary>
    /// Returns null when no entry has this type with a compatible sex.
    /// </summary>
    public WardrobeConfigData GetCompatibleWardrobeConfig(WardrobeManager.WardrobeType wardrobeType, WardrobeManager.Sex sex)
    {
        return GetMatchingWardrobeConfigData(wardrobeType, sex, m_WardrobeConfigurations);
    }

    public WardrobeConfigData GetWardrobeConfigOverride(WardrobeManager.WardrobeType wardrobeType, WardrobeManager.Sex sex)
    {
        return GetMatchingWardrobeConfigData(wardrobeType, sex, m_WardrobeTypeOverrides);
    }

    protected void AddWardrobeConfiguration(Wardrobe wardrobe, List<WardrobeConfigEntry> wardrobeConfigurations)
    {
        // Takes the wardrobe's own sex, type and WardrobeConfigData property as the entry.
        WardrobeConfigEntry entry = new WardrobeConfigEntry
        {
            m_Sex = wardrobe.m_Sex,
            m_WardrobeConfigData = wardrobe.WardrobeConfigData,
            m_WardrobeType = wardrobe.m_WardrobeType
        };

        AddConfiguration(entry, wardrobeConfigurations);
    }

    private void AddConfiguration(WardrobeConfigEntry entry, List<WardrobeConfigEntry> wardrobeConfigurations)
    {
        // Any existing entry with the same key and different data triggers a warning. All such
        // entries are then removed and the new one appended, so the list keeps one entry per key.
        var foundConfigurations = wardrobeConfigurations.FindAll(x => x.m_Sex == entry.m_Sex && x.m_WardrobeType == entry.m_WardrobeType);
        foreach (var config in foundConfigurations)
        {
            if (!entry.WardrobeConfigData.Equals(config.WardrobeConfigData))
            {

                Debug.LogWarningFormat("Overwriting different configuration found for wardrobe entry {0} {1}", entry.m_Sex, entry.m_WardrobeType);
            }
        }

        wardrobeConfigurations.RemoveAll(x => x.m_Sex == entry.m_Sex && x.m_WardrobeType == entry.m_WardrobeType);
        wardrobeConfigurations.Add(entry);
    }

    protected WardrobeConfigData GetMatchingWardrobeConfigData(WardrobeManager.WardrobeType wardrobeType, WardrobeManager.Sex sex, List<WardrobeConfigEntry> wardrobeEntries)
    {
        // For example, with (Guard, Both) and (Guard, Male) stored, a (Guard, Female) request
        // leaves only the Both entry and returns it. A (Guard, Male) request finds the exact Male
        // entry first.
        var matchingJustWardrobeEntries = wardrobeEntries.Where((entry) => entry.m_WardrobeType == wardrobeType && MatchingSex(entry.m_Sex, sex)).ToList();
        var matchingWardrobeSexEntries = matchingJustWardrobeEntries.Where((entry) => entry.m_Sex == sex).ToList();

        if (matchingWardrobeSexEntries.Count > 0)
        {
            return matchingWardrobeSexEntries.First().m_WardrobeConfigData;
        }
        else if (matchingJustWardrobeEntries.Count > 0)
        {
            return matchingJustWardrobeEntries.First().m_WardrobeConfigData;
        }

        return null;
    }

    /// <summary>
    /// Only the stored entry's Both acts as a wildcard, so asking for Both matches only entries
    /// stored as Both.
    /// </summary>
    private bool MatchingSex(WardrobeManager.Sex sex1, WardrobeManager.Sex sex2)
    {
        return sex1 == sex2 || sex1 == WardrobeManager.Sex.Both;
    }

    void Start()
    {
        AddAllKnownWardrobeConfigurations();
    }

    private void AddAllKnownWardrobeConfigurations()
    {
        var allKnownWardrobes = new List<Wardrobe>();

        //Get all known CharacterCustomisations
        allKnownWardrobes.AddRange(Manager.GetAIWorld().CivTemplates.Select(template => template.GetComponent<Wardrobe>()));
        allKnownWardrobes.AddRange(Manager.GetSpawnManager().m_EnemyDefinitions.Select(card => card.m_Prefab.GetComponent<Wardrobe>()));
        allKnownWardrobes.AddRange(Manager.GetSpawnManager().m_VIPDefinitions.Select(card => card.m_Prefab.GetComponent<Wardrobe>()));

        allKnownWardrobes.AddRange(AIWorld.AgentPrefabs.Values.Select(x => x.GetComponent<Wardrobe>()));
        // Prefabs with no Wardrobe component give null from GetComponent and are dropped here.
        allKnownWardrobes.RemoveAll(x => x == null);

        foreach (var wardrobe in allKnownWardrobes)
        {
            // Wardrobes with neither rig are not recorded.
            if (wardrobe.MaleRig != null || wardrobe.FemaleRig != null)
            {
                AddWardrobeConfiguration(wardrobe, m_WardrobeConfigurations);
            }
            
        }

        // These come last so they win over prefab entries with the same key. Inactive children are
        // included.
        var wardrobeConfigs = GetComponentsInChildren<WardrobeConfig>(true);
        foreach(var wardrobeConfig in wardrobeConfigs)
        {
            AddConfiguration(wardrobeConfig.m_WardrobeConfigEntry, m_WardrobeConfigurations);
            AddConfiguration(wardrobeConfig.m_WardrobeConfigEntry, m_WardrobeTypeOverrides);
        }        
    }
}
