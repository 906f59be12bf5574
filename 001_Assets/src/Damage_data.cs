/*
 * Carries one hit's damage, EMP, knockback, area radius and attacker, built either locally or from
 * the network form Damage_dataNet. Damage and Emp are stored as whole thousandths in longs, so a
 * value sent across the network comes back the same. DoXP lets the attacker earn experience from
 * this object only once.
 */
using UnityEngine;

public class Damage_data
{
    /// <summary>
    /// Local constructor; m_Perp is taken from _owner, and the fields that track the hit's outcome
    /// start at zero or false.
    /// </summary>
    public Damage_data(WeaponAmmoType _type, float _damage, float _emp, Transform _perp,
        float _SuppressionMiss, float _SuppressionHit, Vector3 _Knockback, UID _owner,
        Weapon _weapon = null, float radius = 0f, bool _perfectShot = false, bool _sendMessage = true)
    {
        m_RicochetAndDecals = true;
        m_Kills = 0;
        m_DestructionToRegister = 0.0f;
        m_ChanceToCallReinforcements = 0.0f;
        m_HasDoneXP = false;
        m_DamageType = _type;
        Damage = _damage;
        m_Radius = radius;
        Emp = _emp;
        m_Knockback = _Knockback;

        m_Perp = _owner;
        m_DDWeapon = _weapon;
        m_PerfectShot = _perfectShot;
        m_SendMessage = _sendMessage;
    }


    /// <summary>
    /// Fixed-point scale for Damage and Emp: 12.3456 is stored as 12345 and read back as 12.345,
    /// because the cast truncates toward zero.
    /// </summary>
    public const float DmgDivisor = 1000.0f;
    public WeaponAmmoType m_DamageType;
    long damage;
    public float Damage
    {
        get { return damage / DmgDivisor; }
        set { damage = (long)(value * DmgDivisor); }
    }
    long emp;
    public float Emp
    {
        get { return emp / DmgDivisor; }
        set { emp = (long)(value * DmgDivisor); }
    }
    public Vector3 m_Knockback;

    public UID m_Perp;
    public Weapon m_DDWeapon;

    public bool m_PerfectShot;

    public bool m_SendMessage;
    public float m_Radius;
    public float m_DestructionToRegister;
    public float m_ChanceToCallReinforcements;
    public int m_Kills;
    public bool m_RicochetAndDecals;

    public bool m_HasDoneXP;


    /// <summary>
    /// Rebuilds a hit received from the network. The attacker is looked up by its network ID. The
    /// weapon is the attacker's current AIEntity weapon, so it stays null if the attacker or that
    /// component is not found here.
    /// </summary>
    public Damage_data(Damage_dataNet _data)
    {
        m_DamageType = (WeaponAmmoType)_data.m_DamageType;

        Damage = _data.Damage;
        Emp = _data.Emp;

        m_Knockback = _data.Knockback;

        m_PerfectShot = _data.PerfectShot;
        m_SendMessage = _data.SendMessage;
        m_Radius = _data.Radius;

        m_DestructionToRegister = 0.0f;

        m_Kills = _data.m_Kills;
        m_RicochetAndDecals = _data.RicochetAndDecals;
        m_HasDoneXP = _data.HasDoneXp;

        m_Perp = AIWorld.Get().GetSNID(_data.m_NetPerp);
        if (m_Perp != null)
        {
            AIEntity perp = m_Perp.GetComponent<AIEntity>();
            if (perp != null)
            {
                m_DDWeapon = perp.GetWeapon();
            }
        }
    }

    /// <summary>
    /// Explosive ammo always hurts allies, and so does any area damage (radius above zero) unless
    /// it is fire.
    /// </summary>
    public bool DamagesFriendlyUnits()
    {
        return m_DamageType == WeaponAmmoType.explosive || (m_Radius > 0.0f && m_DamageType != WeaponAmmoType.fire);
    }

    /// <summary>
    /// Gives XP at most once per damage object, at 57.5% of the given amount (100 gives 57.5). The
    /// flag is set even when the attacker has no Skills component, so a later call gives nothing.
    /// </summary>
    public void DoXP(float XPdamage)
    {
        if (!m_HasDoneXP && m_Perp != null)
        {
            Skills skills = m_Perp.GetComponent<Skills>();
            if (skills != null)
            {
                skills.AddXP(XPdamage * 0.575f, true);
            }

            m_HasDoneXP = true;
        }
    }

    public override string ToString()
    {
        return "< m_DamageType = " + m_DamageType + ", damage = " + Damage + ", emp = " + Emp 
            + ", m_Knockback = " + m_Knockback
            + ", m_Perp = " + (m_Perp != null ? m_Perp.name : "?") + ", m_Weapon = " + (m_DDWeapon == null ? "?" : m_DDWeapon.GetWeaponType().ToString())
            + ", m_PerfectShot = " + m_PerfectShot + " >";
    }
}
