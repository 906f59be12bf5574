/*
 * Marks an AI entity as a VIP of a given type and keeps its type, bribe amount and bribed flag in
 * sync across the network. Setting VIPType goes through Networkm_VIPType, which on a host runs the
 * OnVipTypeChanged hook; that hook calls InitVip, which either registers AI event callbacks and a
 * tracker sprite or removes them. EventCallback then turns despawn, teleport, kill and bribe
 * events into state changes. Bribing a researcher (a Doctor or Scientist) adds a researcher to
 * progression and, on the server, clears the type and sends the entity back to base. OnSerialize
 * and OnDeserialize carry the three synced fields using dirty bits 1, 2 and 4, and SaveVIP holds
 * the saved state.
 */
using System;
using System.Runtime.InteropServices;
using Assets.Scripts.Multiplayer;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Networking;
[RequireComponent(typeof (AIEntity))]
public class VIP : NetworkBehaviour, IDespawnInstadOfTeleport, Talkable.IGetBribeAmount, IRespawnable, ILoadSave, IQuestElement, ITrackerIconQuery, ITrackerQuery
{
	private float m_ResearcherBribeAmountMin = 100f;
	private float m_ResearcherBribeAmountMax = 1000f;
	/// <summary>
	/// The researcher price runs from the minimum to the maximum by progression and is rounded to a
	/// multiple of this step; see GetBribeAmount.
	/// </summary>
	private float m_ResearcherBribeAmountStep = 25f;
	/// <summary>
	/// -1 is the value InitNOTVIP resets to when the entity stops being a VIP.
	/// </summary>
	private int __ID = -1;
	public Sprite m_TrackerSprite;
	protected AIEntity m_AiEntity;
	protected QuestElement m_VipQuestElement;
	[HideInInspector]
	public bool m_DespawnInFog;
	/// <summary>
	/// Bribe amount is synced with dirty bit 1 and has no hook.
	/// </summary>
	[SyncVar]
	private float m_BribeAmount;
	/// <summary>
	/// The type uses dirty bit 2, and the bribed flag below uses bit 4. Their hooks run on clients
	/// when a delta arrives.
	/// </summary>
	[SyncVar(hook = "OnVipTypeChanged")]
	public VIPType m_VIPType;
	/// <summary>
	/// Guards RegisterEvents and InitNOTVIP, so callbacks are added once and removed only if they
	/// were added.
	/// </summary>
	private bool m_EventsRegistered;
	[SyncVar(hook = "OnBribedChanged")]
	public bool m_Bribed;

	public Sprite TrackerSprite
	{
		get
		{
			return this.m_TrackerSprite;
		}
		set
		{
			this.m_TrackerSprite = value;
		}
	}

	public QuestElement VipQuestElement
	{
		get
		{
			return this.m_VipQuestElement;
		}
		set
		{
			this.m_VipQuestElement = value;
		}
	}

	public event EventHandler TrackerDirty;

	public static VIPType GetVIPType(AIEntity aie)
	{
		return VIP.GetVIPType(aie.transform);
	}

	public static VIPType GetVIPType(Transform t)
	{
		VIP component = t.GetComponent<VIP>();
		if (component != null)
		{
			return component.VIPType;
		}
		return VIPType.NONE;
	}

	public static bool IsVIP(AIEntity aie)
	{
		return VIP.IsVIP(aie.transform);
	}

	public static bool IsVIP(Transform t)
	{
		// Returns true only when a VIP component exists and its type is not NONE.
		return !(t.GetComponent<VIP>() == null) && !(t.GetComponent<VIP>().VIPType == VIPType.NONE);
	}

	public static bool IsVIP(AIEntity aie, VIPType _type)
	{
		return VIP.IsVIP(aie.transform, _type);
	}

	public static bool IsVIP(Transform t, VIPType _type)
	{
		VIP component = t.GetComponent<VIP>();
		return !(component == null) && component.VIPType == _type;
	}

	public static bool IsResearcher(AIEntity aie)
	{
		return VIP.IsResearcher(aie.transform);
	}

	public static bool IsResearcher(Transform t)
	{
		VIP component = t.GetComponent<VIP>();
		return !(component == null) && component.IsResearcher();
	}

	private bool IsResearcher()
	{
		return this.VIPType == VIPType.Doctor || this.VIPType == VIPType.Scientist;
	}

	/// <summary>
	/// _saved must be a SaveVIP; the `as` cast yields null for anything else and the next line
	/// would throw. The type goes through the VIPType property, so the change is synced and the
	/// hooks run.
	/// </summary>
	public void FromSave(SaveComponentBase _saved)
	{
		VIP.SaveVIP saveVIP = _saved as VIP.SaveVIP;
		this.VIPType = saveVIP.m_VIPType;
		this.m_ID = saveVIP.m_ID;
		this.Networkm_Bribed = saveVIP.m_Bribed;
	}

	public SaveComponentBase CreateSave()
	{
		return new VIP.SaveVIP(this);
	}

	public int m_ID
	{
		get
		{
			return this.__ID;
		}
		set
		{
			this.__ID = value;
		}
	}

	public bool HasBeenScanned
	{
		get
		{
			return this.m_AiEntity.HasBeenScanned;
		}
	}

	/// <summary>
	/// Only Doctors register as active with VIPManager. InitCommon runs last because the
	/// despawn-or-teleport choice depends on the type just set up.
	/// </summary>
	private void InitVIP()
	{
		if (this.VIPType == VIPType.Doctor)
		{
			VIPManager.Get().RegisterActiveVIP(this);
		}
		this.m_TrackerSprite = Manager.GetUIManager().GetVIPTrackerSprite(this.VIPType);
		this.RegisterEvents();
		this.InitCommon();
	}

	/// <summary>
	/// Clearing the flag first makes RegisterEvents add the callbacks again, whatever the earlier
	/// state was. Bribe state, the quest element and fog despawning are reset for the new life.
	/// </summary>
	public void Respawned(bool _fromNetwork)
	{
		this.Networkm_Bribed = false;
		this.Networkm_BribeAmount = 0f;
		this.m_EventsRegistered = false;
		this.VipQuestElement = null;
		this.RegisterEvents();
		this.m_DespawnInFog = false;
	}

	private void InitNOTVIP()
	{
		if (this.m_EventsRegistered)
		{
			this.m_EventsRegistered = false;
			this.m_AiEntity.UnRegisterEventCallback(AIEventNotification.Despawn, new AIEntityEvent(this.EventCallback));
			this.m_AiEntity.UnRegisterEventCallback(AIEventNotification.Scanned, new AIEntityEvent(this.EventCallback));
			this.m_AiEntity.UnRegisterEventCallback(AIEventNotification.Teleported, new AIEntityEvent(this.EventCallback));
			this.m_AiEntity.UnRegisterEventCallback(AIEventNotification.Killed, new AIEntityEvent(this.EventCallback));
			this.m_AiEntity.UnRegisterEventCallback(AIEventNotification.Bribed, new AIEntityEvent(this.EventCallback));
		}
		this.m_TrackerSprite = null;
		this.m_ID = -1;
		this.InitCommon();
	}

	private void RegisterEvents()
	{
		if (!this.m_EventsRegistered)
		{
			this.m_EventsRegistered = true;
			this.m_AiEntity.RegisterEventCallback(AIEventNotification.Despawn, new AIEntityEvent(this.EventCallback));
			this.m_AiEntity.RegisterEventCallback(AIEventNotification.Scanned, new AIEntityEvent(this.EventCallback));
			this.m_AiEntity.RegisterEventCallback(AIEventNotification.Teleported, new AIEntityEvent(this.EventCallback));
			this.m_AiEntity.RegisterEventCallback(AIEventNotification.Killed, new AIEntityEvent(this.EventCallback));
			this.m_AiEntity.RegisterEventCallback(AIEventNotification.Bribed, new AIEntityEvent(this.EventCallback));
		}
	}

	/// <summary>
	/// VIPType changes whether the entity despawns or teleports, so the UID is told to recompute
	/// that. Bribed is cleared on every init.
	/// </summary>
	private void InitCommon()
	{
		this.m_AiEntity.m_UID.UpdateDespawnInsteadOfTeleport();
		this.Networkm_Bribed = false;
	}

	/// <summary>
	/// m_AiEntity must be fetched before InitVIP, which uses it. Only a type already set here,
	/// before any network data arrives, triggers init.
	/// </summary>
	public void Awake()
	{
		this.Networkm_BribeAmount = 0f;
		this.m_AiEntity = base.GetComponent<AIEntity>();
		if (this.VIPType != VIPType.NONE)
		{
			this.InitVIP();
		}
	}

	public override void OnStartClient()
	{
		base.OnStartClient();
		// Initial deserialization writes m_VIPType directly without the hook, so remote clients
		// run init here to match the received type.
		if (SrNetworkManager.RemoteClient)
		{
			this.InitVip(this.VIPType);
		}
	}

	private void EventCallback(AIEntity _target, AIEventNotification _event)
	{
		switch (_event)
		{
		case AIEventNotification.Despawn:
			this.Networkm_Bribed = false;
			this.Despawned();
			break;
		case AIEventNotification.Teleported:
			// A bribed researcher that is teleported is despawned after 0.1 s, not kept. Bribed is
			// cleared in either case.
			if (this.m_Bribed && this.IsResearcher())
			{
				this.m_AiEntity.RequestDespawn(0.1f);
			}
			this.Networkm_Bribed = false;
			break;
		case AIEventNotification.Killed:
			this.RefundResearchers();
			break;
		case AIEventNotification.Bribed:
			this.Bribed();
			break;
		}
	}

	/// <summary>
	/// Writes only on a real change and goes through Networkm_VIPType, so the dirty bit is set.
	/// m_AiEntity can be null before Awake, hence the check.
	/// </summary>
	public VIPType VIPType
	{
		get
		{
			return this.m_VIPType;
		}
		set
		{
			if (this.m_VIPType != value)
			{
				this.Networkm_VIPType = value;
				if (this.m_AiEntity)
				{
					this.m_AiEntity.DirtyXRay();
				}
			}
		}
	}

	/// <summary>
	/// On the server an already bribed VIP returns early, so a repeated Bribed event counts once.
	/// Clients reach this through OnBribedChanged and skip that check.
	/// </summary>
	private void Bribed()
	{
		if (base.isServer)
		{
			if (this.m_Bribed)
			{
				return;
			}
			this.Networkm_Bribed = true;
		}
		if (this.IsResearcher())
		{
			Manager.GetUIManager().GetEventPopUpUi().AddActionMessage(TextManager.GenericFiltering(TextManager.GetLoc("Q_GEN_FIND_RESEARCHER_004", true, false)), null, 50f, false, null);
			ProgressionManager.Get().AddResearcher(1);
			if (base.isServer)
			{
				// Only the server clears the type. The synced change then runs InitNOTVIP on each
				// peer, which unregisters the callbacks.
				this.VIPType = VIPType.NONE;
			}
			this.m_AiEntity.UpdateIcon();
			this.m_AiEntity.DirtyXRay();
			if (base.isServer)
			{
				this.m_AiEntity.PushStateReturnToBase(true, MoveType.NONE, StateReturnToBase.Why.Bribed);
				VIPManager.Get().FlagResearcherForRemoval(this);
			}
		}
	}

	/// <summary>
	/// Only undoes a bribe that took effect. The researcher count is reduced only if the type is
	/// still a researcher type.
	/// </summary>
	private void RefundResearchers()
	{
		if (!this.m_Bribed)
		{
			return;
		}
		this.Networkm_Bribed = false;
		this.m_AiEntity.PushStateReturnToBase(false, MoveType.NONE, StateReturnToBase.Why.Bribed);
		if (this.IsResearcher())
		{
			ProgressionManager.Get().RemoveResearcher();
		}
	}

	private void Despawned()
	{
		// Only living VIPs other than researchers and NONE are reported as despawned. The type is
		// cleared afterwards in every non-NONE case.
		if (!this.m_AiEntity.m_Dead && this.VIPType != VIPType.Doctor && this.VIPType != VIPType.Scientist && this.VIPType != VIPType.NONE)
		{
			VIPManager.Get().RegisterDespawnedVIP(this);
		}
		if (this.VIPType != VIPType.NONE)
		{
			this.VIPType = VIPType.NONE;
		}
	}

	/// <summary>
	/// NONE, Scientist and Doctor teleport, and every other type despawns.
	/// ShouldDespawnInsteadOfTeleport inverts this.
	/// </summary>
	private bool ShouldBeTeleported()
	{
		return this.VIPType == VIPType.NONE || this.VIPType == VIPType.Scientist || this.VIPType == VIPType.Doctor;
	}

	internal void Despawn()
	{
		this.m_AiEntity.RequestDespawn(0.1f);
	}

	public Sprite GetTrackerIconSprite()
	{
		// The icon stays hidden (null) until the entity has been scanned.
		return (!this.m_AiEntity.HasBeenScanned) ? null : this.TrackerSprite;
	}

	public Color GetTrackerIconColor()
	{
		return Color.white;
	}

	public Color GetTrackerIconBackgroundColor()
	{
		return (!(this.m_AiEntity.m_Wardrobe != null)) ? Color.white : this.m_AiEntity.m_Wardrobe.XrayColor;
	}

	public bool GetTrackerShowCarryingItems()
	{
		return false;
	}

	public bool ShouldTrackerBeVisible()
	{
		return false;
	}

	public bool ShowAndFadeTrackerOnMouseOver()
	{
		return false;
	}

	public bool ShowAndFadeTrackerOnStatusChange()
	{
		return false;
	}

	public bool ShowAndFadeTrackerOnAiEvent(AIEventNotification aiEvent)
	{
		return false;
	}

	public bool HideTracker()
	{
		return false;
	}

	public bool ShouldDespawnInsteadOfTeleport()
	{
		return !this.ShouldBeTeleported();
	}

	public void SetBribeAmount(float b)
	{
		this.Networkm_BribeAmount = b;
	}

	public float GetBribeAmount()
	{
		if (this.IsResearcher())
		{
			// Mathf.Lerp clamps progression to 0..1, so the price stays within 100..1000. Example:
			// progression 0.51 gives 559, 559/25 = 22.36 rounds to 22, and 22*25 = 550. Other VIPs
			// use the synced amount.
			return Mathf.RoundToInt(Mathf.Lerp(this.m_ResearcherBribeAmountMin, this.m_ResearcherBribeAmountMax, ProgressionManager.progression) / this.m_ResearcherBribeAmountStep) * this.m_ResearcherBribeAmountStep;
		}
		return this.m_BribeAmount;
	}

	public QuestElement GetQuestElement()
	{
		if (this.VipQuestElement == null || this.VipQuestElement.m_Hidden || !this.HasBeenScanned)
		{
			return null;
		}
		return this.VipQuestElement;
	}

	internal bool CanBeTalkedTo()
	{
		// A VIP must have been scanned and either carry a positive bribe amount or be one of the
		// four talkable types.
		return this.HasBeenScanned && (this.m_BribeAmount > 0f || this.VIPType == VIPType.EscortTarget || this.VIPType == VIPType.Scientist || this.VIPType == VIPType.Doctor || this.VIPType == VIPType.InfoTarget);
	}

	public void OnVipTypeChanged(VIPType vipType)
	{
		// The hook name is published while the hook runs and cleared afterwards.
		SRNetworkConnection.ms_ProcessingHook = "OnVipTypeChanged";
		// On a host, Networkm_VIPType calls this hook before the field changes, so the types
		// differ. Setting VIPType then re-enters the setter with the guard raised, which stores
		// the value without calling the hook again, and init runs once.
		if (vipType != this.VIPType)
		{
			this.VIPType = vipType;
			this.InitVip(vipType);
		}
		SRNetworkConnection.ms_ProcessingHook = string.Empty;
	}

	private void InitVip(VIPType vipType)
	{
		if (vipType == VIPType.NONE)
		{
			this.InitNOTVIP();
		}
		else
		{
			this.InitVIP();
		}
	}

	protected void OnBribedChanged(bool bribed)
	{
		if (this.m_Bribed != bribed)
		{
			this.Networkm_Bribed = bribed;
			// Only clients run Bribed from here, because the server already ran it from the AI
			// event.
			if (!base.isServer && this.m_Bribed)
			{
				this.Bribed();
			}
		}
	}

	private void UNetVersion()
	{
	}

	public float Networkm_BribeAmount
	{
		get
		{
			return this.m_BribeAmount;
		}
		[param: In]
		set
		{
			// Bit 1 marks the bribe amount dirty for the next OnSerialize.
			base.SetSyncVar<float>(value, ref this.m_BribeAmount, 1u);
		}
	}

	public VIPType Networkm_VIPType
	{
		get
		{
			return this.m_VIPType;
		}
		[param: In]
		set
		{
			VIPType newValue = value;
			uint dirtyBit = 2u;
			// On a host, the hook runs locally before the value is stored. The guard stops the
			// hook's own writes from recursing.
			if (NetworkServer.localClientActive && !base.syncVarHookGuard)
			{
				base.syncVarHookGuard = true;
				this.OnVipTypeChanged(value);
				base.syncVarHookGuard = false;
			}
			base.SetSyncVar<VIPType>(newValue, ref this.m_VIPType, dirtyBit);
		}
	}

	public bool Networkm_Bribed
	{
		get
		{
			return this.m_Bribed;
		}
		[param: In]
		set
		{
			bool newValue = value;
			uint dirtyBit = 4u;
			if (NetworkServer.localClientActive && !base.syncVarHookGuard)
			{
				base.syncVarHookGuard = true;
				this.OnBribedChanged(value);
				base.syncVarHookGuard = false;
			}
			base.SetSyncVar<bool>(newValue, ref this.m_Bribed, dirtyBit);
		}
	}

	public override bool OnSerialize(NetworkWriter writer, bool forceAll)
	{
		// A full snapshot writes all three fields with no mask, in the order OnDeserialize reads
		// them.
		if (forceAll)
		{
			writer.Write(this.m_BribeAmount);
			writer.Write((int)this.m_VIPType);
			writer.Write(this.m_Bribed);
			return true;
		}
		bool result = false;
		// The dirty mask is written once, before the first dirty field, and the fields follow in
		// bit order. Example: mask 5 writes 5, then the bribe amount, then the bribed flag.
		if ((base.syncVarDirtyBits & 1u) != 0u)
		{
			if (!result)
			{
				writer.WritePackedUInt32(base.syncVarDirtyBits);
				result = true;
			}
			writer.Write(this.m_BribeAmount);
		}
		if ((base.syncVarDirtyBits & 2u) != 0u)
		{
			if (!result)
			{
				writer.WritePackedUInt32(base.syncVarDirtyBits);
				result = true;
			}
			writer.Write((int)this.m_VIPType);
		}
		if ((base.syncVarDirtyBits & 4u) != 0u)
		{
			if (!result)
			{
				writer.WritePackedUInt32(base.syncVarDirtyBits);
				result = true;
			}
			writer.Write(this.m_Bribed);
		}
		// With nothing dirty, a zero mask is still written and false tells the caller there was no
		// change.
		if (!result)
		{
			writer.WritePackedUInt32(base.syncVarDirtyBits);
			return result;
		}
		return result;
	}

	public override void OnDeserialize(NetworkReader reader, bool initialState)
	{
		// Initial state sets the fields without hooks, so OnStartClient does the init.
		if (initialState)
		{
			this.m_BribeAmount = reader.ReadSingle();
			this.m_VIPType = (VIPType)reader.ReadInt32();
			this.m_Bribed = reader.ReadBoolean();
			return;
		}
		int num = (int)reader.ReadPackedUInt32();
		if ((num & 1) != 0)
		{
			this.m_BribeAmount = reader.ReadSingle();
		}
		if ((num & 2) != 0)
		{
			// Deltas for type and bribed go through their hooks, so init and bribe effects run on
			// clients.
			this.OnVipTypeChanged((VIPType)reader.ReadInt32());
		}
		if ((num & 4) != 0)
		{
			this.OnBribedChanged(reader.ReadBoolean());
		}
	}

	[Serializable]
	public class SaveVIP : SaveComponentBase
	{
		public VIPType m_VIPType;
		public int m_ID;
		public bool m_Bribed;

		/// <summary>
		/// A parameterless constructor is kept so a serializer can create an empty instance.
		/// </summary>
		public SaveVIP()
		{
		}

		public SaveVIP(VIP parent)
		{
			this.m_VIPType = parent.VIPType;
			this.m_ID = parent.m_ID;
			this.m_Bribed = parent.m_Bribed;
		}
	}
}
