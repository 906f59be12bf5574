using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UID;
using Abilities;
using Effects;
using Systems.Hacking;
using SlotSystem;
using Talkable;

public struct FreelookSettings {
	public float m_TimeBetweenLooks;
	
	public FreelookSettings(float time) {
		m_TimeBetweenLooks = time;
	}
}

public partial class AIEntity : NetworkBehaviour
	, IVisibility
	, IAbilitiesToAllowQuery
	, IStunable
	, IPickupHandler
	, IDespawnInstadOfTeleport
	, IInputActionQuery
	, IEffectCanHazSome
	, IGetBribeAmount
	, ISendRemoveMessages
	, IMessageHandler
	, IRespawnable
	, ILoadSave
	, ValueListener
	, IEntityUi
	, ITrackerIconQuery
	, ITrackerQuery
	, UIEntityInfo.IInfoProvider {
    private static Dictionary<int, string> ms_AnimStateHashToName = new Dictionary<int, string>();

    /// <summary>
    /// Sits just below long.MaxValue so it stays apart from ordinary identifiers.
    /// </summary>
    public static long LocalControllerSnuid = long.MaxValue - 1;

    /// <summary>
    /// One list shared by every instance.
    /// </summary>
    static List<BlendAnimValue> toDelete = new List<BlendAnimValue>();

    static float ms_NextTeleportDump = 10.0f;

    public static int m_TotalSpawned = 0;

	/// <summary>
	/// Entries are looked up by position, so both peers must list the same types in the same order;
	/// inserting or reordering shifts every later index. Slot 0 holds int rather than a state type.
	/// </summary>
	public static Type[] ms_TypeLookup = {
		typeof(int),
		typeof(StateCoverCombat),
		typeof(StateRunToCover),
		typeof(StatePatrolGraph),
		typeof(StateGotoAndKill),
		typeof(StateInCover)
	};
}
