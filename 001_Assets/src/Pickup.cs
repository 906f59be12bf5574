/*
 * Collectible world object that hands itself to any colliding handler willing to take it, then
 * despawns on the server. It can also hold item prototypes, which it shows through a map icon and
 * through its tracker answers. Enabling it starts a self-destroy countdown run by
 * CallbackManager's Logic ticks, and disabling it stops the countdown and returns any held
 * prototypes. Changes to the prototype array raise TrackerDirty so trackers re-query. The save
 * component stores the type, item ids, key and weapon id.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Networking;

//Pickup that can be collected by an AI
[RequireComponent(typeof(UID))]
[RequireComponent(typeof(NetworkIdentity))]
public class Pickup : MonoBehaviour, ICallback, ILoadSave, ITrackerIconQuery, ITrackerQuery
{
    public enum Pickup_types
    {
        Ammo,
        SecurityKey,
        Weapon,
		ItemList,
    }

    /// <summary>
    /// Set to ItemList by SetItems and UpdatePrototypes; otherwise it keeps the inspector value or
    /// the value restored by FromSave.
    /// </summary>
    public Pickup_types m_type;

    public List<int> m_ItemIds = new List<int>();

	public SecurityKey m_SecurityKey;
	public int m_WeaponID;
    public bool m_DisableOnPickup = true;

	private ItemPrototype[] itemPrototypes;

	public Transform m_PrototypeMapIcon;
	public Transform m_DroppedProtoTypeIcon;
	private Transform m_InstantiatedPrototypeMapIcon;

	public bool m_CanOnlyBePickedUpByAgents = false;
    /// <summary>
    /// Seconds of life after each enable; a value of zero or less skips the countdown, so the
    /// pickup never expires on its own.
    /// </summary>
    private float m_SelfDestroyTime = 600.0f;
	private float m_SelfDestroyTimer;
	private bool m_Dropped = false;

	NetworkIdentity m_NetworkIdentity;

	System.EventHandler m_TrackerDirty;

	public event System.EventHandler TrackerDirty {
		add { m_TrackerDirty += value; }
		remove { m_TrackerDirty -= value; }
	}

	public ItemPrototype[] ItemPrototypes {
		// Raises TrackerDirty only when the array reference changes, so assigning null to an
		// already null array notifies no one.
		set {
			if (itemPrototypes != value)
			{
				itemPrototypes = value;
				Utils.SafeInvoke(m_TrackerDirty, this, null); 
			}
		}
	}

	public bool Dropped {
		// Rebuilds the map icon from the dropped or normal prefab; the new icon starts inactive
		// until UpdatePrototypeMapIcon runs.
		set {
			if(m_Dropped != value)
			{
				m_Dropped = value;
				ConstructPrototypesMapIcon();
			}
		}
	}

	void Awake()
	{
		m_NetworkIdentity = GetComponent<NetworkIdentity>();
		if(!m_NetworkIdentity) {
			Debug.LogError("Pickup requires network identity");
		}

		ConstructPrototypesMapIcon();
		UpdatePrototypeMapIcon();

		SaveGame.OnReset += OnReset;
	}

	void Start()
	{
        // Registered with AIWorld here and removed again in OnDestroy.
        AIWorld.Get().AddNUID(GetComponent<UID>());
	}

	void Despawn()
	{
		// Only the server destroys the networked object; on a client this does nothing.
		if(NetworkServer.active) {
			NetworkServer.Destroy(gameObject);
		}
	}

	protected void ConstructPrototypesMapIcon()
	{
		// Any earlier icon is destroyed first, so toggling Dropped never leaves two icons. The
		// dropped prefab is used only when the pickup is dropped and that prefab is assigned;
		// otherwise the normal prefab is used.
		DestroyPrototypesMapIcon();
		if(m_Dropped && m_DroppedProtoTypeIcon)
			m_InstantiatedPrototypeMapIcon = (Transform)Instantiate(m_DroppedProtoTypeIcon);
		else if(m_PrototypeMapIcon)
			m_InstantiatedPrototypeMapIcon = (Transform)Instantiate(m_PrototypeMapIcon);
		if(m_InstantiatedPrototypeMapIcon)
		{
			m_InstantiatedPrototypeMapIcon.parent = transform;
			m_InstantiatedPrototypeMapIcon.localPosition = Vector3.zero;
			// Kept hidden here; UpdatePrototypeMapIcon shows it only while prototypes are held.
			m_InstantiatedPrototypeMapIcon.gameObject.SetActive(false);
		}
	}

	void OnReset(int pass, bool lastPass)
	{
		// Despawns only on the character-despawn pass and only if active; inactive pickups are
		// left in place.
		if(pass == (int)SaveGame.ResetPass.CHARACTER_DESPAWN)
			if(gameObject.activeInHierarchy)
				Despawn();
	}

	void OnDestroy()
	{
		DestroyPrototypesMapIcon();

		if(GetComponent<NetworkIdentity>() != null) {
			AIWorld.Get().RemoveNUID(GetComponent<UID>());
		}

		SaveGame.OnReset -= OnReset;
	}

	void DestroyPrototypesMapIcon()
	{
		if(m_InstantiatedPrototypeMapIcon)
		{
			Destroy(m_InstantiatedPrototypeMapIcon.gameObject);
			m_InstantiatedPrototypeMapIcon = null;
		}
	}

	void OnEnable()
	{
		// Inactive children are included because OnDisable deactivated the trigger object; only
		// the first one found is reactivated.
		TriggerCallback[] triggers = GetComponentsInChildren<TriggerCallback>(true);
        if (triggers != null && triggers.Length > 0)
		{
            triggers[0].gameObject.SetActive(true);
		}
		if(m_SelfDestroyTime > 0.0f) {
			m_SelfDestroyTimer = m_SelfDestroyTime;
			CallbackManager.AddLogicCallback(this);
		}

		UpdatePrototypeMapIcon();
	}

	void OnDisable() 
	{
		// Without the inactive flag, this finds only a trigger child that is still active.
		TriggerCallback triggerCallback = GetComponentInChildren<TriggerCallback>();
        if (triggerCallback != null)
			triggerCallback.gameObject.SetActive(false);
		CallbackManager.RemoveLogicCallback(this);
		// Held prototypes go back through ReturnItem, so a disabled pickup carries none.
		ReturnPrototypes();
	}
	
	void OnTriggerEnterCallback(Collider c)
	{
		if(enabled == false)
		{ 
			return;
		}

		// Every handler on the collider that accepts the pickup gets it, and the loop does not
		// stop after the first one. Setting enabled to false runs OnDisable at once, which returns
		// prototypes and removes the logic callback.
		IPickupHandler[] pickupHandlers = c.gameObject.GetInterfaces<IPickupHandler>();
		bool picked = false;
		for(int i = 0; i < pickupHandlers.Length; i++)
		{
			if(pickupHandlers[i].CanPickup(this))
			{
				pickupHandlers[i].OnPickup(this);
				if(m_DisableOnPickup)
				{
					enabled = false;
				}
				picked = true;
			}
		}
		if(picked)
		{
			Despawn();
			CallbackManager.RemoveLogicCallback(this);
		}
	}

	/// <summary>
	/// Keeps the caller's list itself rather than a copy, so later changes by the caller show here.
	/// </summary>
	public void SetItems(List<int> ids) {
		m_type = Pickup_types.ItemList;
		m_ItemIds = ids;
	}

	public void UpdatePrototypes()
	{
		m_type = Pickup_types.ItemList;
		// Gathers the ItemPrototypes on active children, then shows or hides the icon to match.
		ItemPrototypes = GetComponentsInChildren<ItemPrototype>();
		UpdatePrototypeMapIcon();
	}

	public void ReturnPrototypes()
	{
		if(itemPrototypes != null && itemPrototypes.Length > 0)
			foreach(ItemPrototype itemPrototype in itemPrototypes)
				itemPrototype.ReturnItem();
		ItemPrototypes = null;
		UpdatePrototypeMapIcon();
	}

	void UpdatePrototypeMapIcon()
	{
		if(m_InstantiatedPrototypeMapIcon != null)
			m_InstantiatedPrototypeMapIcon.gameObject.SetActive(itemPrototypes != null && itemPrototypes.Length > 0);
	}

	public class SaveComponentPickup : SaveComponentBase
	{
		public Pickup_types m_type;
		public List<int> m_ItemIds;
		public SecurityKey m_SecurityKey;
		public int m_WeaponID;

		public SaveComponentPickup(){}
		/// <summary>
		/// The save shares the pickup's item list reference instead of holding a separate list.
		/// </summary>
		public SaveComponentPickup(Pickup parent)
		{
			m_type  = parent.m_type;
			m_ItemIds = parent.m_ItemIds;
			m_SecurityKey = parent.m_SecurityKey;
			m_WeaponID = parent.m_WeaponID;
		}
	}

	public void FromSave(SaveComponentBase _saved)
	{
		// Expects a SaveComponentPickup such as the one CreateSave produces.
		SaveComponentPickup saved = _saved as SaveComponentPickup;

		m_type = saved.m_type;
		m_ItemIds = saved.m_ItemIds;
		m_SecurityKey = saved.m_SecurityKey;
		m_WeaponID = saved.m_WeaponID;
	}

	public SaveComponentBase CreateSave()
	{
		SaveComponentPickup save = new SaveComponentPickup(this);
		return save;
	}

	public Sprite GetTrackerIconSprite ()
	{
		// The tracker icon and its cyan colour appear only while prototypes are held; otherwise it
		// returns null and clear.
		if(itemPrototypes != null && itemPrototypes.Length > 0)
			return Manager.GetUIManager().GetTrackerSprite(TrackerIcons.HasItems);
		else
			return null;
	}

	public Color GetTrackerIconColor ()
	{
		if(itemPrototypes != null && itemPrototypes.Length > 0)
			return Color.cyan;
		else
			return Color.clear;
	}

	public Color GetTrackerIconBackgroundColor () { return Color.clear; }

    public bool GetTrackerShowCarryingItems ()
    {
        return ((itemPrototypes != null) && (itemPrototypes.Length > 0));
    }

    // NOTE(team): Ambient pickups should only be visible if they have items, they should never show otherwise
    public bool ShouldTrackerBeVisible ()
    {
        return (itemPrototypes != null && itemPrototypes.Length > 0);
    }

    public bool ShowAndFadeTrackerOnMouseOver () { return true; }
    public bool ShowAndFadeTrackerOnStatusChange () { return false; }
    public bool ShowAndFadeTrackerOnAiEvent (AIEventNotification aiEvent) { return false; }
    public bool HideTracker () { return false; }

    // ----------------------------------------------------------------
    // Updates
    // ----------------------------------------------------------------

    // ICallback
    // Do nothing
    public void Callback () {}

	public void Logic () 
	{ 
		// Example: at 600 seconds with 0.02-second ticks, the timer reaches zero after about
		// 30,000 ticks. At that point prototypes are returned, ticks stop and the server despawns
		// the pickup.
		m_SelfDestroyTimer -= Time.deltaTime;
		if(m_SelfDestroyTimer <= 0.0f) {
			ReturnPrototypes();
			CallbackManager.RemoveLogicCallback(this);
			Despawn();
		}
	}

	public bool IsDestroyed()
	{
		// Unity's overloaded equality treats a destroyed object as null, so this reports
		// destruction while the C# reference still exists.
		if(this == null)
			return true;
		return false;
	}

	internal void GiveItemPrototypesTo(Items items)
	{
		// Null entries are skipped. Afterwards the array is cleared, the receiver refreshes its
		// carried prototypes and the icon hides.
		if(itemPrototypes == null)
			return;
		foreach(ItemPrototype itemPrototype in itemPrototypes)
		{
			if(itemPrototype == null)
				continue;
			itemPrototype.GiveTo(items.transform);
		}
		ItemPrototypes = null;
		items.UpdateCarryPrototypes();
		UpdatePrototypeMapIcon();
	}
    public void FocusCameraOnMe()
    {
        if(transform != null)
            Manager.GetCamera().SetTargetPos(transform.position);
    }
}
