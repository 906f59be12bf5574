using System;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;

/*
 * Created to provide a little heavier weight positional information for the client, so that only remote clients
 * are interpolated.
 */

[NetworkSettings(channel = 0, sendInterval = k_SendInterval)]
public class NetworkPosition : NetworkBehaviour
{
	/// <summary>
	/// Rotation Y travels in 10 bits; the mask is 1023, keeping only those bits.
	/// </summary>
	private const int ROTYBITS = 10;
	private const ushort ROTYBITSMASK = (1 << ROTYBITS) - 1;

	// Provides clients with a hook for receiving the Server rep of an object's transform.Position
	private const float k_SendInterval = 0.3f;

	[SyncVar(hook = "OnServerPosChangedHook")]
	private Vector3 m_ServerPosition;

	[SyncVar]
	private ushort m_SyncedRotY;

	private bool m_ForceSync = false;

	//
	// Properties
	//
	public Action<Vector3> OnServerPosChanged { get; set; }

	public Vector3 ServerPosition
	{
		get { return m_ServerPosition; }
		set
		{
			if(m_ServerPosition != value)
			{
				m_ServerPosition = value;
			}
		}
	}

	//
	// General Functions
	//
	void OnServerPosChangedHook(Vector3 _pos)
	{
		// In UNET a SyncVar hook runs instead of the automatic assignment, so the field has to be
		// set here or it keeps the old value.
		ServerPosition = _pos;
		Utils.SafeInvoke(OnServerPosChanged, _pos);
	}

	[Server]
	public void ForceSync()
	{
		m_ForceSync	= true;
	}

	private UInt16 GetRotationYUintCompressed()
	{
		return Utils.DegreesToUintBits(transform.eulerAngles.y, ROTYBITS);
	}

	public float GetSyncedRotationY()
	{
		return Utils.UintCompressedBitsToDegrees((UInt16) (m_SyncedRotY & ROTYBITSMASK), ROTYBITS);
	}

	// Overridden to force _this_ object to sync immediately.
	public override float GetNetworkSendInterval()
	{
		// Zero is returned once and the flag cleared, so only the next send is immediate and later
		// sends use the normal interval.
		if(m_ForceSync)
		{
			m_ForceSync = false;
			return 0.0f;
		}

		return base.GetNetworkSendInterval();
	}
	
	public void ServerSyncRotation()
	{
		// Pack the rot bits into one value
		ushort syncedRotY	= GetRotationYUintCompressed();

		// Check final packed val against last networked value
		if(m_SyncedRotY != syncedRotY)
		{
			// Since packed val != last networked value send new value
			m_SyncedRotY	= syncedRotY;
		}
	}
}
