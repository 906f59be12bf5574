/*
 * Turns the owning entity's death into an explosion. The constructor subscribes to the entity's
 * Killed event. The handler spawns the configured explosive, copies damage, knockback and radius
 * onto its Projectile, throws it from the chest bone at the chest bone and parents it there.
 * ActiveStart adds nothing to the base activation, and Remove unsubscribes the death handler.
 */
using System;
using UnityEngine;

public class AbilitySelfDestruct : Ability
{
    [Serializable]
    public class AbilityData : Ability.AbilityData
    {
        public Transform m_ExplosionFX;

        public Transform m_Explosive;

        public float m_Damage;

        public float m_Knockback;

        public float m_Radius;

        public AbilityData()
        {
        }

        public AbilityData(int uid) : base(uid)
        {
        }

        public override Ability Create(UID owner)
        {
            return new AbilitySelfDestruct(this, owner);
        }
    }

    private Transform m_ExplosiveRef;

    private AbilitySelfDestruct.AbilityData m_data;

    public AbilitySelfDestruct(Ability.AbilityData _data, UID _owner) : base(_data, _owner)
    {
        this.m_data = (AbilitySelfDestruct.AbilityData)_data;
        this.m_ExplosiveRef = this.m_data.m_Explosive;
        this.m_AIEntity.RegisterEventCallback(AIEventNotification.Killed, new AIEntityEvent(this.EntityKilledCallback));
    }

    public void EntityKilledCallback(AIEntity _target, AIEventNotification _event)
    {
        // Spawned at the world origin; Throw then supplies the real start point.
        Transform transform = TrashMan.spawn(this.m_ExplosiveRef, default(Vector3), default(Quaternion));
        Projectile component = transform.GetComponent<Projectile>();
        // An explosive without a Projectile is spawned but left unconfigured.
        if (component != null)
        {
            component.m_Damage = this.m_data.m_Damage;
            component.m_Knockback = this.m_data.m_Knockback;
            component.m_ExplosionRadius = this.m_data.m_Radius;
            // Start and end are the same chest point, and parenting to the bone keeps the
            // projectile on the body.
            component.Throw(base.m_Owner.transform, this.m_AIEntity.m_BoneChest.position, this.m_AIEntity.m_BoneChest.position);
            component.transform.parent = this.m_AIEntity.m_BoneChest;
        }
    }

    protected override void ActiveStart()
    {
        base.ActiveStart();
    }

    public override void Remove()
    {
        base.Remove();
        this.m_AIEntity.UnRegisterEventCallback(AIEventNotification.Killed, new AIEntityEvent(this.EntityKilledCallback));
    }
}
