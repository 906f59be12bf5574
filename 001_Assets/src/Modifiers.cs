/*
 * Holds the stat modifiers of one object, grouped by ModifierType, and combines them when asked.
 * Each Modifier5L sits in a list that appears both in a dictionary keyed by type and in a parallel
 * list of lists. The dictionary serves lookups, and Update walks the parallel list to count timed
 * entries down, drop expired ones and fire change callbacks. A type's value is the product of its
 * entries, or their sum for additive categories, and one entry can scale its amount by another
 * type's product. ModifierData5L is the stored description, and its nested struct gives a
 * byte-packed form with implicit conversions both ways.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

[Serializable]
public class ModifierData5L
{
    public ModifierType    m_Type;
    public float            m_Ammount;
    public float            m_TimeOut;
    public ModifierType    m_AmountModifier;

    // UNET
    public ModifierData5L Clone()
    {
        // MemberwiseClone makes a shallow copy. All four fields are value types, so the copy can
        // change without touching the original.
        return MemberwiseClone() as ModifierData5L;
    }

    public struct _ModifierData5L
    {
        public byte   m_Type;

        public byte   m_AmountModifier;

        public float  m_Amount;

        public byte[]   m_TimeoutBytes;

        public byte Type
        {
            get { return m_Type; }
            set { m_Type = value; }
        }

        public byte AmountModifier
        {
            get { return m_AmountModifier; }
            set { m_AmountModifier = value; }
        }

        public float Amount
        {
            get { return m_Amount; }
            set { m_Amount = value; }
        }

        public float TimeOut
        {
            get {
                // A null byte array stands for a timeout of zero, so entries with no countdown
                // carry no timeout bytes.
                if (m_TimeoutBytes != null)
                {
                    NetworkReader reader = new NetworkReader(m_TimeoutBytes);
                    return reader.ReadSingle();
                }

                return 0f;
            }
            set
            {
                if( value == 0)
                    m_TimeoutBytes = null;
                else {
                    // The writer is a shared static. Seeking to zero before each write makes
                    // ToArray return only the bytes of this float and not those of an earlier
                    // value.
                    NetworkWriter .SeekZero(); // reset the internal position of the stream to beginning.
                    NetworkWriter.Write( value );
                    m_TimeoutBytes = NetworkWriter.ToArray();
                }
            }
        }

        static readonly NetworkWriter NetworkWriter = new NetworkWriter();
        
        public static implicit operator _ModifierData5L( ModifierData5L src )
        {
            _ModifierData5L dest = new _ModifierData5L();
            // Convert.ToByte throws an OverflowException for values above 255, so both
            // ModifierType values must fit in a byte.
            dest.Type = System.Convert.ToByte( src.m_Type);
            dest.AmountModifier = System.Convert.ToByte( src.m_AmountModifier);
            dest.Amount = src.m_Ammount;
            dest.TimeOut = src.m_TimeOut;

            return dest;
        }

        public static implicit operator ModifierData5L( _ModifierData5L src )
        {
            ModifierData5L dest = new ModifierData5L();
            dest.m_Type = (ModifierType)(src.Type);
            dest.m_Ammount = src.Amount;
            dest.m_AmountModifier = ((ModifierType)src.AmountModifier);
            dest.m_TimeOut = src.TimeOut;

            return dest;
        }
    }

}

/// <summary>
/// One active modifier: an amount, an optional countdown, an owner ID used for replacing and
/// removing it, and an optional callback that runs when it expires.
/// </summary>
public class Modifier5L 
{
    public ModifierType    m_Type;
    float            m_Ammount;
    float            m_TimeOut;
    public ModifierType    m_AmountModifier;
    UInt64          m_OwnerID;
    /// <summary>
    /// This back-reference lets Value read the current product of the amount-modifier type.
    /// </summary>
    Modifiers       m_Mods;
    public ModifierTimeoutCallback      m_TimeOutCallBack;

    public Modifier5L( ModifierType _type, float _ammount, float _time, Modifiers _Mods, UInt64 _OwnerID =0, ModifierType _AmountModifier = ModifierType.NONE, ModifierTimeoutCallback _timeOutCallBack = null)
    {
        m_Type = _type;
        m_Ammount = _ammount;
        m_TimeOut = _time;
        m_Mods = _Mods;
        m_OwnerID = _OwnerID;
        m_AmountModifier = _AmountModifier;
        m_TimeOutCallBack = _timeOutCallBack;

        if (m_Type == ModifierType.NONE)
        {
            Debug.LogError("Modifier can not be set to NONE. owner id: " + m_OwnerID);
        }
        
        // An entry scaled by its own type would make Value call GetModifier on that type, which
        // would call Value again without end. The scaling is therefore dropped.
        if (_type == _AmountModifier)
        {
            m_AmountModifier = ModifierType.NONE;
            Debug.LogError("Modifier type can not be the same as the _AmountModifier: " + _AmountModifier);
        }
    }

    public float Value()
    {
        // A negative timeout is raised to 0.0001, so the next Update counts it past zero and the
        // entry expires.
        if (m_TimeOut < 0)
        {
            m_TimeOut = 0.0001f;
        }

        float modifier = m_Ammount;
        
        // Example: an amount of 2 whose amount-modifier type has a product of 1.5 gives 3.
        if(m_AmountModifier != ModifierType.NONE)
        {
            modifier *= m_Mods.GetModifier(m_AmountModifier);
        }

        return modifier;
    }

    public bool IsThisYourOwner( UInt64 _id)
    {
        // An ID of zero never matches, so an ownerless entry cannot be found for replacement or
        // removed by owner.
        return (_id > 0 && _id == m_OwnerID);
    }

    public void SetTime( float time )
    {
        m_TimeOut = time;
    }

    public void SetAmount( float a )
    {
        m_Ammount = a;
    }

    public bool Update()
    {
        // A timeout of zero lasts until the entry is removed. Example: 0.05 with frames of 0.033
        // becomes 0.017 and then −0.016; the callback then fires and false is returned, so
        // Modifiers.Update removes the entry.
        if (m_TimeOut > 0)
        {
            m_TimeOut -= Time.deltaTime;
            if (m_TimeOut <= 0)
            {
                if (m_TimeOutCallBack != null)
                {
                    m_TimeOutCallBack.Invoke(m_Type);
                }

                return false;
            }
        }

        return true;
    }

    public string GetDebugLog()
    {
        // The timeout is floored to three decimals, so 1.23456 prints as 1.234.
        return "--MODIFIER-- type: " + m_Type + ",\t ammount: " + m_Ammount + ",\t m timeout: " + ((System.Math.Floor(m_TimeOut * 1000) / 1000)) + ",\tm_OwnerID: " + m_OwnerID;
    }

    public static float GetModifierMultiplicative(List<ModifierData5L> modifiers)
    {
        if (modifiers == null)
            return 1f;
        // The product starts at 1, so a null or empty list gives 1. Entries of 1.5 and 0.8 give
        // 1.2.
        return modifiers.Aggregate(1f, (current, t) => current*t.m_Ammount);
    }

    public static float GetModifierAdditive(List<ModifierData5L> modifiers)
    {
        if (modifiers == null)
            return 0f;
        // A null or empty list sums to 0.
        return modifiers.Sum(t => t.m_Ammount);
    }

    public static float GetValue(ModifierTypeCategory category, List<ModifierData5L> modifiers = null)
    {
        // Every category other than Additive is treated as multiplicative.
        if (category == ModifierTypeCategory.Additive)
            return GetModifierAdditive(modifiers);
        return GetModifierMultiplicative(modifiers);
    }
}

public class Modifiers : MonoBehaviour, IRespawnable
{
    public delegate void OnModifierChangedDelegate(ModifierType modType);

    /// <summary>
    /// The dictionary and m_ModifiersList hold the same list instances. The dictionary finds a
    /// type's list; the plain list lets Update walk by index and remove lists while it iterates.
    /// </summary>
    Dictionary<int, List<Modifier5L>>   m_Modifiers;
    readonly List<List<Modifier5L>>             m_ModifiersList;

    public ModifierData5L[]                        m_DefaultModifiers;

    /// <summary>
    /// The array is created on the first registration, with one slot per ModifierType member. Slots
    /// are indexed by the enum's integer value, so each value used must be below that member count.
    /// </summary>
    List<OnModifierChangedDelegate>[]   m_OnModifierChanged;

    public bool                         m_SoundDisable;

    public Modifiers()
    {
        m_Modifiers = new Dictionary<int, List<Modifier5L>>();
        m_ModifiersList = new List<List<Modifier5L>>();
    }

    public void RegisterEventCallback(ModifierType modType, OnModifierChangedDelegate _callBack)
    {
        if (m_OnModifierChanged == null)
            m_OnModifierChanged = new List<OnModifierChangedDelegate>[Enum.GetValues(typeof(ModifierType)).Length];

        if (m_OnModifierChanged[(int)modType] == null)
            m_OnModifierChanged[(int)modType] = new List<OnModifierChangedDelegate>();

        // The Contains check keeps a delegate from being added twice, so it runs once per change.
        if (m_OnModifierChanged[(int)modType].Contains(_callBack) == false)
            m_OnModifierChanged[(int)modType].Add(_callBack);
    }

    public void UnRegisterEventCallback(ModifierType modType, OnModifierChangedDelegate _callBack)
    {
        if (m_OnModifierChanged != null && m_OnModifierChanged[(int)modType] != null)
            m_OnModifierChanged[(int)modType].Remove(_callBack);
    }

    void InvokeOnModifierChanged(ModifierType modType)
    {
        if (m_OnModifierChanged != null && m_OnModifierChanged[(int)modType] != null)
        {
            foreach (var item in m_OnModifierChanged[(int)modType])
            {
                item.Invoke(modType);
            }
        }
    }

    void ClearAll()
    {
        for (int i = 0; i < m_ModifiersList.Count; i++)
        {
            if (m_ModifiersList[i] != null)
            {
                m_ModifiersList[i].Clear();
            }

            if (m_ModifiersList[i] != null)
            {
                m_ModifiersList[i].Clear();
                m_ModifiersList[i] = null;
            }
        }
        m_ModifiersList.Clear();
        m_Modifiers.Clear();
    }

    public void Start()
    {
    }

    public void Reset()
    {
        ClearAll();
        // The defaults are added again with this object's UID as owner. A later AddModifier with
        // the same type and ID therefore replaces them instead of stacking, and RemoveModifier can
        // take them out. The method requires a UID component on the same object.
        AddModifiers(m_DefaultModifiers, GetComponent<UID>().GetID());
    }

    public void Respawned( bool _fromNetwork )
    {
        Reset();
    }

    public void AddModifiers( ModifierData5L[] mData, UInt64 _ownerID =0 )
    {
        if (mData != null)
        {
            foreach (ModifierData5L data in mData)
            {
                AddModifier(data, _ownerID);
            }
        }
    }

    public void AddModifier( ModifierData5L mData, UInt64 _ownerID =0 )
    {
        AddModifier(mData.m_Type, mData.m_Ammount, mData.m_TimeOut, _ownerID, mData.m_AmountModifier);
    }

    public void AddModifier( ModifierType _type, float _ammount, float _time, UInt64 _ownerID =0, ModifierType _amountModifier = ModifierType.NONE, ModifierTimeoutCallback _mtc = null )
    {
        // When the same owner already has an entry of this type, that entry is reused: its time
        // and amount are overwritten, its callback changes only if a new one is passed, and its
        // amount-modifier type stays as first set.
        if (_ownerID != 0)
        {
            Modifier5L m = FindModifier(_type, _ownerID); //Replace existing
            if (m != null)
            {
                m.SetTime(_time);
                m.SetAmount(_ammount);
                if (_mtc != null)
                {
                    m.m_TimeOutCallBack = _mtc;
                }

                InvokeOnModifierChanged(_type);
                return;
            }
        }

        Modifier5L mod = new Modifier5L(_type, _ammount, _time,this, _ownerID, _amountModifier, _mtc);
        // The first entry of a type creates a list that is registered in both containers as a
        // single shared instance.
        if (m_Modifiers.ContainsKey((int)_type))
        {
            m_Modifiers[(int)_type].Add(mod);
        }
        else
        {
            List<Modifier5L> l = new List<Modifier5L>();
            l.Add(mod);
            m_Modifiers[(int)_type] = l;
            m_ModifiersList.Add(l);
        }

        InvokeOnModifierChanged(_type);
    }

    public void RemoveModifiers( ModifierData5L[] mData, UInt64 _ownerID )
    {
        foreach (ModifierData5L data in mData)
        {
            RemoveModifier(data.m_Type, _ownerID);
        }
    }

    public void RemoveModifier( ModifierType _type, UInt64 _id )
    {
        List<Modifier5L> mod;
        if (m_Modifiers.TryGetValue((int)_type, out mod))
        {
            for (int i = 0; i < mod.Count; i++)
            {
                // Only the first entry of this owner is removed. The type's list stays in place
                // even when empty, and GetModifier then returns 1 for it.
                if( mod[i].IsThisYourOwner( _id ) )
                {
                    mod.RemoveAt( i );

                    InvokeOnModifierChanged(_type);
                    return;
                }
            }
        }
    }

    Modifier5L FindModifier( ModifierType _type, UInt64 _id )
    {
        List<Modifier5L> mod;
        if (m_Modifiers.TryGetValue((int)_type, out mod))
        {
            for (int i = 0; i < mod.Count; i++)
            {
                if (mod[i].IsThisYourOwner(_id))
                {
                    return mod[i];
                }
            }
        }
        return null;
    }

    public float GetModifier( ModifierType _type )
    {
        // With no list for the type, the neutral multiplier 1 is returned.
        float mod = 1.0f;
        List<Modifier5L> m;
        if (m_Modifiers.TryGetValue((int)_type, out m))
        {
            for (int i = 0; i < m.Count; i++)
            {
                mod *= m[i].Value();
            }
        }

        return mod;
    }

    public float GetValue(ModifierType _type)
    {

        ModifierTypeCategory modifierCategory = ModifierTypes.GetModifierCategory(_type);
        return modifierCategory == ModifierTypeCategory.Additive?GetModifierAdditive(_type): GetModifier(_type);

    }

    public float GetModifierAdditive( ModifierType _type )
    {
        float mod = 0.0f;
        List<Modifier5L> m;
        if (m_Modifiers.TryGetValue((int)_type, out m))
        {
            for (int i = 0; i < m.Count; i++)
            {
                mod += m[i].Value();
            }
        }
        return mod;
    }

    public List<ModifierType> UniqueModifiers()
    {
        return m_Modifiers.Keys.Select(key => (ModifierType) key).ToList();
    }

    public void Update()
    {

        // Both loops run backwards, so RemoveAt never shifts an entry that has not been visited
        // yet. A list can only become empty when j is 0, so the inner loop ends right after the
        // outer list at index i is removed.
        for (int i = m_ModifiersList.Count -1; i >= 0; i-- )
        {
            List<Modifier5L> m = m_ModifiersList[i];
            for(int j = m.Count - 1; j >= 0; j --)
            {
                Modifier5L mod = m[j];
                if( mod.Update() == false)
                {
                    m.RemoveAt( j );
                    if( m.Count == 0)
                    {
                        m_Modifiers.Remove( (int)mod.m_Type );
                        m_ModifiersList.RemoveAt( i );
                    }

                    // The callback fires after the removal, so a handler that calls GetValue
                    // already sees the new value.
                    InvokeOnModifierChanged(mod.m_Type);
                }
            }
        }
    }


    public string GetDebugLog()
    {
        string msg = string.Empty;
        foreach (int key in m_Modifiers.Keys)
        {
            List<Modifier5L> mod = m_Modifiers[key];
            foreach (var modifier in mod)
            {
                msg += modifier.GetDebugLog() + "\n";
            }
        }

        return msg;
    }

    public static Modifiers InstantiateModifiers()
    {
        Modifiers inst = new GameObject().AddComponent<Modifiers>();
        return inst;
    }
}
