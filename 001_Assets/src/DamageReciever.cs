/*
 * Forwards hit checks and damage to the owning Health; with no owner set, Do_damage logs an error
 * and returns WhatWasHit.Nothing.
 */
using UnityEngine;
public class DamageReciever : MonoBehaviour, IDamageReciever {
    public Health m_Owner;

    public bool CanBeHit(Damage_data d)
    {
        return m_Owner.CanBeHit(d);
    }

    public WhatWasHit Do_damage(Damage_data d, bool _deliberate)
    {
        if (m_Owner==null)
        {
            VelleZo.LogErrorSQL(Utils.fullname(this.transform) + " Damage Receiver has no owner" );
            return WhatWasHit.Nothing;
        }
        return m_Owner.Do_damage(d, _deliberate);
    }
}
