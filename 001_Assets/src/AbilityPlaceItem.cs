/*
 * Places copies of an item template through an AI placement state and tracks each placed item
 * against the ability's ammo. Activation clears the entity's state stack and pushes a
 * StatePlaceItem, which calls ItemPlaced back with each new item. ItemPlaced hooks explosives to
 * the owner and to an optional trigger ability, spends ammo, and keeps at most one item when the
 * ability has no max ammo. Regeneration, ammo packs and the full-ammo check subtract items still
 * in the list, explosions take items off it, and Remove destroys whatever remains.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class AbilityPlaceItem : Ability
{
    [Serializable]
    public class AbilityData : Ability.AbilityData
    {
        /// <summary>
        /// Prefab handed to StatePlaceItem for every placement.
        /// </summary>
        public Transform m_ItemTemplate;

        /// <summary>
        /// ID of an AbilityTriggerItem added to the same owner; values of 1 or less add no trigger
        /// ability.
        /// </summary>
        public int m_TriggerAbilityID;

        /// <summary>
        /// When true, Start pushes no placement state if the clicked target is a Facility.
        /// </summary>
        public bool m_CanBePlacedInFacility;

        public AbilityData()
        {
        }

        public AbilityData(int uid) : base(uid)
        {
        }

        public override Ability Create(UID owner)
        {
            return new AbilityPlaceItem(this, owner);
        }
    }

    public delegate void ItemPlacedDelegate(Transform t);

    public Transform m_ItemTemplate;

    /// <summary>
    /// Null unless Init added a trigger ability, in which case ItemPlaced passes explosives to it.
    /// </summary>
    private AbilityTriggerItem m_TriggerAbility;

    private int m_TriggerAbilityID;

    private bool m_CanBePlacedInFacility;

    /// <summary>
    /// Oldest first. ItemPlaced and Remove test entries for null before use, since a destroyed
    /// Unity object compares equal to null.
    /// </summary>
    private List<Transform> m_PlacedItems = new List<Transform>();

    public AbilityPlaceItem(Ability.AbilityData _data, UID _owner) : base(_data, _owner)
    {
        AbilityPlaceItem.AbilityData abilityData = (AbilityPlaceItem.AbilityData)_data;
        this.m_ItemTemplate = abilityData.m_ItemTemplate;
        this.m_TriggerAbilityID = abilityData.m_TriggerAbilityID;
        this.m_CanBePlacedInFacility = abilityData.m_CanBePlacedInFacility;
    }

    public override void Init()
    {
        base.Init();
        this.AddTriggerAbility();
    }

    private void AddTriggerAbility()
    {
        if (this.m_TriggerAbilityID > 1)
        {
            Abilities component = base.m_Owner.GetComponent<Abilities>();
            // The cast requires the ability created for this ID to be an AbilityTriggerItem;
            // Remove later removes it by the same ID.
            this.m_TriggerAbility = (AbilityTriggerItem)component.AddAbility(this.m_TriggerAbilityID, null);
        }
    }

    public void ItemPlaced(Transform item)
    {
        // Only explosive items get an owner, an explosion callback and trigger registration; other
        // items are only tracked.
        Explosive component = item.GetComponent<Explosive>();
        if (component != null)
        {
            component.SetOwner(base.m_Owner.transform);
            component.AddExplosionDelegate(new Explosive.ExplosionDelegate(this.Explosion));
        }
        if (this.GetMaxAmmo() > 0f)
        {
            this.UseAmmo();
        }
        // With no max ammo, no ammo is spent and the list is capped at one. For example, with list
        // [A], placing B despawns A and leaves [B].
        if (this.GetMaxAmmo() <= 0f && this.m_PlacedItems.Count > 0)
        {
            if (this.m_PlacedItems[0] != null)
            {
                StatePlaceItem.DespawnPlacedItem(this.m_PlacedItems[0]);
            }
            this.m_PlacedItems.RemoveAt(0);
        }
        // Added after the cap check, so the new item is never the one removed.
        this.m_PlacedItems.Add(item);
        if (component != null && this.m_TriggerAbility != null)
        {
            this.m_TriggerAbility.AddItem(component);
        }
        // Only the server, and only when there is an AI entity, sends this ability's m_ID and the
        // item's netId by RPC.
        if (this.isServer && this.m_AIEntity)
        {
            this.m_AIEntity.CallRpcNetworkItemPlaced(this.m_ID, item.GetComponent<NetworkIdentity>().netId);
        }
    }

    public void Explosion(Explosive e)
    {
        for (int i = 0; i < this.m_PlacedItems.Count; i++)
        {
            // Drops the exploded item from the list, so the ammo checks stop counting it.
            if (this.m_PlacedItems[i] == e.transform)
            {
                this.m_PlacedItems.RemoveAt(i);
            }
        }
    }

    protected override void DoAmmoRegen()
    {
        // Regenerates only while ammo plus placed items is below max. With max 3, ammo 1 and two
        // items placed, 1 + 2 = 3, so there is no regen.
        if (this.GetMaxAmmo() > 0f && this.GetAmmoCount() + (float)this.m_PlacedItems.Count < this.GetMaxAmmo() && this.m_Mods != null)
        {
            float num = this.m_Mods.GetModifierAdditive(ModifierType.AmmoRegen) * Time.deltaTime;
            // The gain is the additive AmmoRegen modifier times frame time times ammo per pack,
            // clamped to max minus the placed count.
            this.SetAmmoLevel(Mathf.Clamp(this.m_Ammo + num * this.m_AmmoPerPack, 0f, this.GetMaxAmmo() - (float)this.m_PlacedItems.Count));
            this.UpdateEnabled();
        }
    }

    protected override void AddAmmoPack(float ammoPackCount = 1f)
    {
        // The pack is scaled by the free room, capped at one. With max 3, ammo 2.5 and no items
        // placed, half a pack is added, and negative room clamps to 0.
        this.SetAmmoLevel(this.m_Ammo + ammoPackCount * this.m_AmmoPerPack * Mathf.Clamp01(this.GetMaxAmmo() - this.GetAmmoCount() - (float)this.m_PlacedItems.Count));
    }

    protected override int FindValidTargetPrepped(RaycastHit[] hits)
    {
        // Bit mask covering the Ground and GroundScenery layers.
        int num = 1 << LayerMaskSafe.NameToLayer("Ground") | 1 << LayerMaskSafe.NameToLayer("GroundScenery");
        for (int i = 0; i < hits.Length; i++)
        {
            if ((1 << hits[i].collider.gameObject.layer & num) > 0)
            {
                return i;
            }
        }
        // Falls back to the last hit when none is on a ground layer; an empty array gives -1.
        return hits.Length - 1;
    }

    protected override void HandleMouseClickPrepped(RaycastHit hit, MouseButton mBtn, int clickCount)
    {
        Transform transform = base.GetTransform(hit);
        // A target with both Health and DamageReciever becomes a transform target; any other hit
        // places the item at the hit point.
        if (transform.GetComponent<Health>() != null && transform.GetComponent<DamageReciever>() != null)
        {
            base.AdvanceAbility(transform, false, false);
        }
        else
        {
            base.AdvanceAbility(hit.point, null, false, false);
        }
    }

    protected override void ActiveStart()
    {
        base.ActiveStart();
        this.Start();
    }

    private void Start()
    {
        // With no transform target, the item is placed at m_TargetPos; clearing the stack first
        // makes placement replace the current behaviour.
        if (this.m_Target == null)
        {
            this.m_AIEntity.m_Stack.Clear();
            this.m_AIEntity.m_Stack.Push(new StatePlaceItem(base.m_Owner.transform, this.m_TargetPos, this.m_ItemTemplate, new AbilityPlaceItem.ItemPlacedDelegate(this.ItemPlaced)), null);
        }
        else if (this.m_Target.GetComponent<Facility>() == null || !this.m_CanBePlacedInFacility)
        {
            this.m_AIEntity.m_Stack.Clear();
            this.m_AIEntity.m_Stack.Push(new StatePlaceItem(base.m_Owner.transform, this.m_Target, this.m_ItemTemplate, new AbilityPlaceItem.ItemPlacedDelegate(this.ItemPlaced)), null);
        }
    }

    public override void Remove()
    {
        base.Remove();
        // Same ID test as AddTriggerAbility, so only a trigger ability that was added gets
        // removed.
        if (this.m_TriggerAbilityID > 1)
        {
            Abilities component = base.m_Owner.GetComponent<Abilities>();
            component.RemoveAbility(this.m_TriggerAbilityID);
        }
        for (int i = 0; i < this.m_PlacedItems.Count; i++)
        {
            if (this.m_PlacedItems[i] != null)
            {
                Manager.Destroy(this.m_PlacedItems[i].gameObject);
            }
        }
        this.m_PlacedItems.Clear();
    }

    public override bool HasFullAmmo()
    {
        // Full means ammo has reached max minus the placed items. With max 3 and one item placed,
        // ammo 2 counts as full.
        return this.GetAmmoCount() >= this.GetMaxAmmo() - (float)this.m_PlacedItems.Count;
    }

    public override float GetSuspicion()
    {
        return 0f;
    }
}
