/*
 * Holds the per-clone record: id, sex, wardrobe type, identity, random seed and a list of
 * CloneableModifier. Modifiers are added as clones, degraded one step at a time or straight to
 * their minimum, and read back either as copies or as shared data objects. The nested
 * _CloneableData struct is a compact form that converts implicitly in both directions. Converting
 * back resets m_Name to empty, leaves m_WardrobeIndex at -1, and gives every modifier a
 * degradation step and minimum of 0, because the struct form keeps only the modifier data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

//CloneableData holds extra information about a cloned character
//This is used to have differences between each clone spawned from the same character
public class CloneableData {
    public int m_ID;
    public WardrobeManager.Sex m_Sex;
    public WardrobeManager.WardrobeType m_WardrobeType;
    [Obsolete("Use m_IdentityID instead.")]
    public string m_Name = string.Empty;
    public int m_IdentityID;
    public int m_RandomSeed;
    //List of cloned modifiers to apply to characters
    public List<CloneableModifier> m_Modifiers = new List<CloneableModifier>();

    [Obsolete]
    public int m_WardrobeIndex = -1;

    /// <summary>
    /// Leaves the id and random seed at 0; the struct conversion relies on this constructor and
    /// then fills every field itself.
    /// </summary>
    public CloneableData() {}

    public CloneableData(int id) {
        // Random.value lies between 0 and 1, so the seed is a non-negative int up to about
        // int.MaxValue.
        m_RandomSeed = (int)(UnityEngine.Random.value * int.MaxValue);
        m_ID = id;
    }

    public int RandomSeed {
        get {return m_RandomSeed;}
        set {m_RandomSeed = value;}
    }

    public int Id {
        get {return m_ID;}
        set {m_ID = value;}
    }

    public WardrobeManager.Sex Sex {
        get {return m_Sex;}
        set {m_Sex = value;}
    }

    public WardrobeManager.WardrobeType WardrobeType {
        get {return m_WardrobeType;}
        set {m_WardrobeType = value;}
    }

    public int IdentityId {
        get {return m_IdentityID;}
        set {m_IdentityID = value;}
    }

    public WardrobeConfigData WardrobeConfigurationData {
        get {
            // The lookup uses both the wardrobe type and the sex; a missing match is logged and
            // null is still returned, so callers must check the result.
            WardrobeConfigData ret = Manager.GetWardrobeManager().WardrobeTypeConfigMap.GetCompatibleWardrobeConfig(WardrobeType, Sex);
            if (ret == null)
                Debug.LogErrorFormat("No wardrobe configuration data found for type {0} sex {1}", WardrobeType, Sex);
            return ret;
        }
    }

    public List<CloneableModifier> GetModifiers() {
        // Creates the list on first use, so this method never returns null, even after m_Modifiers
        // has been set to null.
        return m_Modifiers ?? (m_Modifiers = new List<CloneableModifier>());
    }

    //Creates copies of the modifier data for the cloned character
    public List<ModifierData5L> CopyModifiers() {
        List < ModifierData5L > modifiers = new List<ModifierData5L>(GetModifiers().Count);
        foreach (CloneableModifier modifier in GetModifiers()) {
            // Broken entries are skipped with a log, so the result can hold fewer items than the
            // modifier list.
            if (modifier == null || modifier.GetModifierData() == null)
                Debug.LogError(" null modifier in modifier list ");
            else
                modifiers.Add(modifier.GetModifierData().Clone());
        }

        return modifiers;
    }

    public List<ModifierData5L> GetModifierDatas() {
        // Unlike CopyModifiers, this returns the modifiers' own data objects, so changing an item
        // in the result changes the modifier.
        return GetModifiers() != null ? GetModifiers().Select(x => x.GetModifierData()).ToList() : null;
    }

    //This goes through all the modifiers to degrade the clone
    public bool Degrade() {
        bool updated = false;
        if (GetModifiers() != null) {
            // Degrade() is evaluated before "|| updated" so every modifier still degrades after an
            // earlier one has returned true; the result is true if any modifier changed.
            foreach (CloneableModifier modifier in GetModifiers()) {
                if (modifier == null || modifier.m_ModifierData == null)
                    Debug.Log("null modifier for degrade");
                else
                    updated = modifier.Degrade() || updated;
            }
        }

        return updated;
    }

    //Sets every modifier straight to its minimum value
    public void CompletelyDegrade() {
        if (GetModifiers() != null) {
            foreach (CloneableModifier modifier in GetModifiers()) {
                if (modifier == null || modifier.m_ModifierData == null)
                    Debug.Log("null modifier for degrade");
                else
                    modifier.CompletelyDegrade();
            }
        }
    }

    /// <summary>
    /// Each incoming modifier is cloned, so the source list and this record never share modifier
    /// data.
    /// </summary>
    public void AddModifiers(List<CloneableModifier> modifiers) {
        if (m_Modifiers == null)
            m_Modifiers = new List<CloneableModifier>();

        foreach (CloneableModifier modifier in modifiers)
            m_Modifiers.Add(modifier.Clone());
    }

    protected bool Equals(CloneableData other) {
        // Compares the obsolete name and wardrobe index as well, and compares the modifiers in
        // order using CloneableModifier.Equals.
        return m_ID == other.m_ID && String.Equals(m_Name, other.m_Name) && m_Sex == other.m_Sex && m_WardrobeType == other.m_WardrobeType && m_IdentityID == other.m_IdentityID && m_WardrobeIndex == other.m_WardrobeIndex && m_RandomSeed == other.m_RandomSeed && GetModifiers().SequenceEqual<CloneableModifier>(other.GetModifiers());
    }

    public override bool Equals(object obj) {
        if (ReferenceEquals(null, obj)) return false;
        if (ReferenceEquals(this, obj)) return true;
        // Requires the exact same runtime type, so an instance of a derived class never equals a
        // base instance.
        if (obj.GetType() != GetType()) return false;
        return Equals( (CloneableData)obj );
    }

    public struct _CloneableData {
        public int m_ID;
        public byte m_Sex;
        public byte m_WardrobeType;
        public int m_IdentityID;
        public int m_RandomSeed;
        public CloneableModifier._CloneableModifier[] m_Modifiers;

        public static implicit operator _CloneableData( CloneableData src ) {
            _CloneableData retVal = new _CloneableData();
            retVal.m_ID = src.m_ID;
            // The checked casts throw OverflowException if an enum value falls outside 0 to 255.
            retVal.m_Sex = checked( ( byte ) src.m_Sex );
            retVal.m_WardrobeType = checked( ( byte ) src.m_WardrobeType );
            retVal.m_IdentityID = src.m_IdentityID;
            retVal.m_RandomSeed = src.m_RandomSeed;
            // Each modifier is reduced to its data only, and its degradation step and minimum are
            // dropped here.
            retVal.m_Modifiers = src.m_Modifiers.Select( x => (CloneableModifier._CloneableModifier) x ).ToArray();
            return retVal;
        }

        public static implicit operator CloneableData( _CloneableData src ) {
            CloneableData retVal = new CloneableData {
                m_ID = src.m_ID,
                m_Name = string.Empty,
                m_Sex = (WardrobeManager.Sex) src.m_Sex,
                m_WardrobeType = (WardrobeManager.WardrobeType) src.m_WardrobeType,
                m_IdentityID = src.m_IdentityID,
                m_RandomSeed = src.m_RandomSeed,
                m_Modifiers = src.m_Modifiers.Select( x => (CloneableModifier) x ).ToList(),
            };
            return retVal;
        }
    }

}
