/*
 * Declares a one-field struct holding the delay between free looks, and gives the AI entity two
 * static tables shared by every instance: a map from animator state hash to name, which starts
 * empty, and an ordered array of types.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using static UID;
using static Abilities;
using static Effects;
using static Talkable;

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
	/// Entries are found by position, so inserting or reordering entries changes which type each
	/// existing index resolves to.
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
