/*
 * Tracks a regenerating energy pool for an entity, saves only its current value, and publishes the
 * fill fraction through ValueBroadcaster on a channel named from the entity's UID. Start looks up
 * the broadcast IDs and the Modifiers component, then fills energy to the modified maximum. Update
 * clamps energy to that maximum and regenerates it, except in the first Update after a successful
 * drain. The maximum and the regen rate are rebuilt from base values and Modifiers on each call,
 * and the last maximum is cached in m_max_energy.
 */
using UnityEngine;

[RequireComponent(typeof(UID))]
public class Energy : MonoBehaviour, ILoadSave, ValueListener
{
    /// <summary>
    /// Base maximum before modifiers; SetEnergy overwrites it.
    /// </summary>
    public float m_MaxEnergy = 100.0f;
    private float m_Energy = 100.0f;
    public float m_RegenRate = 2.0f;
    /// <summary>
    /// Holds only the current energy, not the maximum or the regen rate.
    /// </summary>
    public class SaveStateEnergy : SaveComponentBase
    {
        public float m_Energy;

        public SaveStateEnergy() : base() { }
        public SaveStateEnergy(Energy parent) : base()
        {
            m_Energy = parent.m_Energy;
        }
    }

    private bool m_InfiniteEnergy = false;
    /// <summary>
    /// Set by a successful drain and cleared at the end of every Update, so the next Update after a
    /// drain skips regeneration.
    /// </summary>
    private bool m_EnergyDrained = false;

    /// <summary>
    /// Both IDs stay -1 until Start runs.
    /// </summary>
    private int m_BroadcastIDSetEnergy = -1;
    private int m_BroadcastIDDamageTaken = -1;

    private Modifiers m_Modifiers;

    public void FromSave(SaveComponentBase _saved)
    {
        // _saved must be a SaveStateEnergy; any other type makes the cast return null, and the
        // next line throws.
        SaveStateEnergy saved = _saved as SaveStateEnergy;
        m_Energy = saved.m_Energy;
    }

    public SaveComponentBase CreateSave()
    {
        SaveStateEnergy save = new SaveStateEnergy(this);
        return save; 
    }

    void Start()
    {
        uint entityUID = GetComponent<UID>().GetID();
        // The SetEnergy ID is used only for this component's own broadcasts, while the DamageTaken
        // ID is obtained by registering this component as a listener.
        m_BroadcastIDSetEnergy = ValueBroadcaster.GetIDIndex(entityUID + "_SetEnergy");
        m_BroadcastIDDamageTaken = ValueBroadcaster._AddListener(entityUID + "_DamageTaken", this);

        m_Modifiers = GetComponent<Modifiers>();

        // Overwrites any energy value set before Start, including one restored by FromSave.
        m_Energy = GetMaxEnergy(true);

        ValueBroadcaster._Broadcast(m_BroadcastIDSetEnergy, GetPercentage());
    }

    public void SetRawEnergy(float energy)
    {
        m_Energy = energy;
    }

    /// <summary>
    /// Sets the base maximum and refills to the modified maximum; with multiplier 1.2 and offset
    /// 10, SetEnergy(150) gives 190.
    /// </summary>
    public void SetEnergy(float energy)
    {
        m_MaxEnergy = energy;
        m_Energy = GetMaxEnergy(true);

        ValueBroadcaster._Broadcast(m_BroadcastIDSetEnergy, GetPercentage());
    }

    public void SetRegenRate(float regen)
    {
        m_RegenRate = regen;
    }

    /// <summary>
    /// Cache of the last computed maximum, returned by GetMaxEnergy(false); it stays 100 until the
    /// first recalculation, whatever m_MaxEnergy holds.
    /// </summary>
    protected float m_max_energy = 100;
    public float GetMaxEnergy(bool recalc = true)
    {
        if( recalc )
            return GetMaxEnergy(m_Modifiers);
        return m_max_energy;
    }
    public float GetMaxEnergy(Modifiers modifiers)
    {
        float multi = 1.0f;
        float offset = 0.0f;
        if (modifiers != null)
        {
            multi = modifiers.GetModifier(ModifierType.EnergyMaxMultiplier);
            offset = modifiers.GetModifierAdditive(ModifierType.EnergyMaxOffset);
        }

        // With no Modifiers, multi 1 and offset 0 give the base; base 100, multiplier 1.5 and
        // offset 20 give 170.
        m_max_energy = m_MaxEnergy * multi + offset;
        return m_max_energy;
    }

    public void SetInfiniteEnergy(bool infinite)
    {
        m_InfiniteEnergy = infinite;
    }

    void Update()
    {
        // Shrinks the current energy when the maximum drops, for example when a modifier is
        // removed.
        float max_energy = GetMaxEnergy();
        if (m_Energy > max_energy)
        {
            m_Energy = max_energy;
        }

        float regenRate = 0.0f;
        // Regen energy
        if (!m_EnergyDrained && m_Energy < max_energy)
        {
            float oldEnergy = m_Energy;

            Modifiers modifiers = GetComponent<Modifiers>();

            // The hijack cost is subtracted and the result is floored at 0.
            regenRate = GetEnergyRegenRate( false, true );

            m_Energy = Mathf.Clamp(m_Energy + regenRate * Time.deltaTime, 0, GetMaxEnergy());

            // A regen rate of 0 leaves energy unchanged, so no broadcast is sent.
            if( oldEnergy != m_Energy )
            {
                ValueBroadcaster._Broadcast(m_BroadcastIDSetEnergy, GetPercentage());
            }
        }

        m_EnergyDrained = false;

        if (DebugOptions.ms_DebugEnabled)
        {
            DEBUG_text.SetText(DebugPage.General, transform, "Energy: " + m_Energy + " / " + GetMaxEnergy() + " - regen: " + regenRate, false);
        }
    }

    public float GetEnergyRegenRate( bool ignoreHijackCost = false, bool clamped = true ) 
    {
        return GetEnergyRegenRate( GetComponent<Modifiers>(), ignoreHijackCost, clamped );
    }

    /// <summary>
    /// Adds the flat bonus, then applies the multiplier, then subtracts the hijack cost; base 2,
    /// bonus +1 and multiplier 2 give 6, and a hijack cost of 4 leaves 2 per second.
    /// </summary>
    public float GetEnergyRegenRate(Modifiers modifiers, bool ignoreHijackCost = false, bool clamped = true)
    {
        float val = m_RegenRate;
        if (modifiers != null)
        {
            val += modifiers.GetValue(ModifierType.EnergyRegenRate);
            val *= modifiers.GetValue(ModifierType.EnergyRegenRateMultiplier);
            if (!ignoreHijackCost)
            {
                val -= modifiers.GetModifierAdditive(ModifierType.HijackEnergyCost);
            }
        }

        // Unclamped, the result can be negative and shows a net loss.
        if (clamped)
        {
            // Don't allow negative regen
            val = Mathf.Max(0, val);
        }

        return val;
    }

    public float EnergyValue { get { return m_Energy; } }

    /// <summary>
    /// Per-second cost scaled by frame time, with negative costs treated as 0. It succeeds only if
    /// the cost is strictly below current energy; otherwise energy is unchanged and it returns
    /// false. The infinite-energy flags return true without spending anything.
    /// </summary>
    public bool DrainEnergy(float amountPerSec)
    {
        if (m_InfiniteEnergy || DebugOptions.Get().m_InfiniteEnergy)
        {
            return true;
        }

        float amount = Mathf.Max(0, amountPerSec * Time.deltaTime);
        if (amount < m_Energy)
        {
            m_Energy = Mathf.Clamp(m_Energy - amount, 0, GetMaxEnergy());
            ValueBroadcaster._Broadcast(m_BroadcastIDSetEnergy, GetPercentage());
            m_EnergyDrained = true;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Same rules as DrainEnergy, but the cost is absolute and not scaled by frame time.
    /// </summary>
    public bool DrainEnergyAmount(float amount)
    {
        if (m_InfiniteEnergy || DebugOptions.Get().m_InfiniteEnergy)
        {
            return true;
        }

        if (amount < m_Energy)
        {
            m_Energy = Mathf.Clamp(m_Energy - amount, 0, GetMaxEnergy());
            ValueBroadcaster._Broadcast(m_BroadcastIDSetEnergy, GetPercentage());
            m_EnergyDrained = true;
            return true;
        }

        return false;
    }

    public void AddEnergy(float amount)
    {
        // Negative amounts are ignored, and the result never exceeds the modified maximum.
        m_Energy = Mathf.Clamp(m_Energy + Mathf.Max(0, amount), 0, GetMaxEnergy());
        ValueBroadcaster._Broadcast(m_BroadcastIDSetEnergy, GetPercentage());
    }

    public bool HasEnoughEnergy(float amount)
    {
        if (m_InfiniteEnergy || DebugOptions.Get().m_InfiniteEnergy)
        {
            return true;
        }

        // Uses <=, so an amount equal to current energy passes here, while the drain methods
        // reject that same amount.
        return amount <= m_Energy;
    }

    public float GetPercentage(bool recalc = true)
    {
        // Returns 0 when the base maximum is not positive; otherwise divides by the modified
        // maximum, so 50 of 200 gives 0.25.
        return (m_MaxEnergy > 0 ? Mathf.Clamp01( m_Energy / GetMaxEnergy(recalc)) : 0);
    }

    public void ReceiveValueBroadcast(float v, int id)
    {
        if (id == m_BroadcastIDDamageTaken)
        {
        }
    }

    public void ReceiveValueBroadcast(int v, int id)
    {
    }

    public void ReceiveValueBroadcast(string v, int id)
    {
    }

    public void ReceiveValueBroadcast(bool v, int id)
    {
    }
}
