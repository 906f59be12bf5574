/*
 * Mirrors one item's state from the server to clients. On the server, UpdateNetworkState copies a
 * local item record into synced fields and the synced research list. On clients, the field hooks
 * and the list callback copy received values back into the local record looked up by item id.
 * Changes that affect research cost only mark the object dirty, and Update then recalculates the
 * cost once for that frame.
 */
using UnityEngine;
using System.Collections;
using System.Net.Sockets; 
using UnityEngine.Networking;
using UnityEngine.UI;
using System.Collections.Generic;

[NetworkSettings(channel = 0)]
public class NetworkItemData : NetworkBehaviour 
{
	[SyncVar] public short m_ItemId;
	[SyncVar(hook = "OnFlagsChanged")] public byte m_Flags;
	[SyncVar(hook = "OnCountChanged")] public short m_Count;
	[SyncVar(hook = "OnInHouseResearchersResearchingChanged")] public short m_InHouseResearchersResearching;
	[SyncVar(hook = "OnExternalResearchersResearchingChanged")] public short m_ExternalResearchersResearching;
	[SyncVar(hook = "OnResearchProgressChanged")] public float m_ResearchProgress;
	[SyncVar(hook = "OnResearchTimeToDateChanged")] public float m_ResearchTimeToDate;
	[SyncVar(hook = "OnResearchCostToDateChanged")] public float m_ResearchCostToDate;
	/// <summary>
	/// Local item record this object mirrors, looked up by ItemId, so the id must be set before any
	/// client hook writes through it.
	/// </summary>
	private ItemManager.ItemData m_ItemData;
	private ResearchDataSyncList m_ResearchDataSyncList = new ResearchDataSyncList();
	/// <summary>
	/// Set by client-side changes that affect research cost. Update clears it after one
	/// recalculation, so several changes in one frame cost one recalculation.
	/// </summary>
	protected bool m_ResearchCostDirty;
	
	public short ItemId
	{
		get { return m_ItemId; }
		// Setting the id also re-fetches the cached local record so it matches the new id.
		set 
		{ 
			m_ItemId = value; 
			UpdateItemData();
		}
	}

	public bool ResearchStarted
	{
		// Each flag property goes through Utils on the single m_Flags byte, so all four booleans
		// travel as one synced value.
		get { return Utils.IsSet((byte)Flags.ResearchStarted, m_Flags); }
		set { m_Flags = Utils.Set((byte)Flags.ResearchStarted, value, m_Flags); }
	}

	public bool PlayerHasPrototype
	{
		get { return Utils.IsSet((byte)Flags.PlayerHasPrototype, m_Flags); }
		set { m_Flags = Utils.Set((byte)Flags.PlayerHasPrototype, value, m_Flags); }
	}

	public bool PlayerHasBlueprints
	{
		get { return Utils.IsSet((byte)Flags.PlayerHasBlueprints, m_Flags); }
		set { m_Flags = Utils.Set((byte)Flags.PlayerHasBlueprints, value, m_Flags); }
	}

	public bool ItemHasBeenLocated
	{
		get { return Utils.IsSet((byte)Flags.ItemHasBeenLocated, m_Flags); }
		set { m_Flags = Utils.Set((byte)Flags.ItemHasBeenLocated, value, m_Flags); }
	}

	public short Count
	{
		get { return m_Count; }
		set { m_Count = value; }
	}
	public short InHouseResearchersResearching
	{
		get { return m_InHouseResearchersResearching; }
		set { m_InHouseResearchersResearching = value; }
	}
	public short ExternalResearchersResearching
	{
		get { return m_ExternalResearchersResearching; }
		set { m_ExternalResearchersResearching = value; }
	}
	public float ResearchProgress
	{
		get { return m_ResearchProgress; }
		set { m_ResearchProgress = value; }
	}
	public float ResearchTimeToDate
	{
		get { return m_ResearchTimeToDate; }
		set { m_ResearchTimeToDate = value; }
	}
	public float ResearchCostToDate
	{
		get { return m_ResearchCostToDate; }
		set { m_ResearchCostToDate = value; }
	}
	public ResearchDataSyncList ResearchDataPoints
	{
		get { return m_ResearchDataSyncList; }
		set { m_ResearchDataSyncList = value; }
	}

	/// <summary>
	/// Order matters: register with the manager, fetch the local record by the synced id, subscribe
	/// to list changes, then copy the spawn-time values in. UpdateLocalState writes through
	/// m_ItemData, so the record must be fetched first.
	/// </summary>
	public override void OnStartClient()
	{
		base.OnStartClient();
		NetworkItemManager.OnClientItemDataAdded(this);
		UpdateItemData();
		ResearchDataPoints.Callback += OnResearchDataPointsChanged;
		UpdateLocalState();
	}

	void UpdateItemData()
	{
		m_ItemData = Manager.GetItemManager().GetItemData(ItemId);
	}

	void OnResearchDataPointsChanged(SyncList<ResearchDataPoint>.Operation op, int itemindex)
	{
		// Only clients copy the list. The operation and index are ignored, and the whole list is
		// compared again.
		if (!isServer && ResearchDataPoints.Count > 0)
		{
			SyncList(ResearchDataPoints, m_ItemData.ResearchDataPoints);
		}
	}

	/// <summary>
	/// On clients, copies every synced value into the local record and marks the cost for
	/// recalculation.
	/// </summary>
	void UpdateLocalState()
	{
		if (isServer)
		{
			return;
		}
		
		m_ItemData.ResearchStarted = ResearchStarted;
		m_ItemData.PlayerHasPrototype = PlayerHasPrototype;
		m_ItemData.PlayerHasBlueprints = PlayerHasBlueprints;
		m_ItemData.ItemHasBeenLocated = ItemHasBeenLocated;
		
		m_ItemData.Count = Count;
		m_ItemData.InHouseResearchersResearching = InHouseResearchersResearching;
		m_ItemData.ExternalResearchersResearching = ExternalResearchersResearching;
		m_ItemData.ResearchProgress = ResearchProgress;
		m_ItemData.ResearchTimeToDate = ResearchTimeToDate;
		m_ItemData.ResearchCostToDate = ResearchCostToDate;
		
		if (ResearchDataPoints.Count > 0)
		{
			SyncList(ResearchDataPoints, m_ItemData.ResearchDataPoints);
		}

		m_ResearchCostDirty = true;
	}

	void RecalcResearchCost()
	{
		Manager.GetItemManager().RecalcCurrentResearchCost((int)m_ItemId);
	}

	/// <summary>
	/// Makes dest match source index by index, writing only entries that differ and appending
	/// extras; entries past source's length stay in dest. Example: with a source of 3 and a dest of
	/// 1, dest[0] is replaced if unequal, then source[1] and source[2] are appended.
	/// </summary>
	static void SyncList(IList<ResearchDataPoint> source, IList<ResearchDataPoint> dest)
	{
		for (int i = 0; i < source.Count; i++)
		{
			if (i > dest.Count - 1)
			{
				dest.Add(source[i]);
			}
			else if (!dest[i].Equals(source[i]))
			{
				dest[i] = source[i];
			}
		}
	}

	// Called on the server when a value in the itemData changes
	public void UpdateNetworkState(ItemManager.ItemData itemData)
	{
		ResearchStarted = itemData.ResearchStarted;
		PlayerHasPrototype = itemData.PlayerHasPrototype;
		PlayerHasBlueprints = itemData.PlayerHasBlueprints;
		ItemHasBeenLocated = itemData.ItemHasBeenLocated;
		
		// Unchecked casts to short: counts above 32767 wrap around.
		Count = (short)itemData.Count;
		InHouseResearchersResearching = (short)itemData.InHouseResearchersResearching;
		ExternalResearchersResearching = (short)itemData.ExternalResearchersResearching;
		ResearchProgress = itemData.ResearchProgress;
		ResearchTimeToDate = itemData.ResearchTimeToDate;
		ResearchCostToDate = itemData.ResearchCostToDate;
		
		if (itemData.HasResearchData())
		{
			SyncList(itemData.ResearchDataPoints, ResearchDataPoints);
		}
	}

	void OnFlagsChanged(byte flags)
	{
		// A hook replaces the automatic field assignment on clients, so each hook stores the new
		// value itself before using it.
		m_Flags = flags;
		if (!isServer)
		{
			m_ItemData.PlayerHasPrototype = PlayerHasPrototype;
			m_ItemData.PlayerHasBlueprints = PlayerHasBlueprints;
			m_ItemData.ResearchStarted = ResearchStarted;
			m_ItemData.ItemHasBeenLocated = ItemHasBeenLocated;

			m_ResearchCostDirty = true;
		}
	}

	void OnCountChanged (short count)
	{
		Count = count;
		if (!isServer)
		{
			Debug.LogFormat("OnCountChanged({0})", count);
			m_ItemData.Count = Count;
		}
	}

	void OnInHouseResearchersResearchingChanged(short inHouseResearchersResearching)
	{
		InHouseResearchersResearching = inHouseResearchersResearching;
		if (!isServer)
		{
			m_ItemData.InHouseResearchersResearching = InHouseResearchersResearching;
			m_ResearchCostDirty = true;
		}
	}

	void OnExternalResearchersResearchingChanged(short externalResearchersResearching)
	{
		ExternalResearchersResearching = externalResearchersResearching;
		if (!isServer)
		{
			m_ItemData.ExternalResearchersResearching = externalResearchersResearching;
			m_ResearchCostDirty = true;
		}
	}

	/// <summary>
	/// Progress, time to date and cost to date only update the record; unlike flags and researcher
	/// counts, they don't mark the cost dirty.
	/// </summary>
	void OnResearchProgressChanged(float researchProgress)
	{
		ResearchProgress = researchProgress;
		if (!isServer)
		{
			m_ItemData.ResearchProgress = researchProgress;
		}
	}

	void OnResearchTimeToDateChanged(float researchTimeToDate)
	{
		ResearchTimeToDate = researchTimeToDate;
		if (!isServer)
		{
			m_ItemData.ResearchTimeToDate = researchTimeToDate;
		}
	}

	void OnResearchCostToDateChanged(float researchCostToDate)
	{
		ResearchCostToDate = researchCostToDate;
		if (!isServer)
		{
			m_ItemData.ResearchCostToDate = researchCostToDate;
		}
	}

	void Update()
	{
		// Runs on every instance each frame. In this class only clients set the flag, so the
		// server normally skips the call.
		if (m_ResearchCostDirty)
		{
			RecalcResearchCost();

			m_ResearchCostDirty = false;
		}
	}

	/// <summary>
	/// Values 0 to 3 name the four booleans stored in m_Flags and are passed to Utils cast to byte.
	/// </summary>
	private enum Flags
	{
		ResearchStarted,
		PlayerHasPrototype,
		PlayerHasBlueprints,
		ItemHasBeenLocated,
	}
}
