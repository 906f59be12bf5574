/*
 * Makes a scene object something AI entities walk to and interact with, through InteractionData
 * slots that each hold a start point and a move-to point. A caller first reserves a slot with
 * AssignObjectToClosestPoint or AllocSpecificInteractionData, which raise the slot's in-use count.
 * It then calls StartInteraction, which may hand back a delay before StartInteractionAfterDelay
 * claims the slot and applies anims, audio, crouch, ignore and collider changes, then runs the
 * extension start hooks. EndInteraction or AbortInteractionAtStart undo those changes and release
 * the slot through ReleaseEntityFromPoint. Sibling components implementing the nested interfaces,
 * gathered in Start, can veto, extend or redirect the chain that GetNext follows.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

[RequireComponent (typeof (UID))] 
public class BasicInteractable : MonoBehaviour {
	public delegate void BITriggerDelegate ();
	/// <summary>
	/// Callbacks registered through AddTriggerDelegate, kept in registration order.
	/// </summary>
	private List <BITriggerDelegate> m_triggerDelegates = new List<BITriggerDelegate>();
	public void ClearDelegates ()
	{
		m_triggerDelegates.Clear () ;
	}

	/// <summary>
	/// Passing clearDelegates true makes bitd the only callback; duplicates are not filtered, so
	/// adding the same delegate twice stores it twice.
	/// </summary>
	public void AddTriggerDelegate(BITriggerDelegate bitd , bool clearDelegates = false)
	{
		if (clearDelegates)
		{
			ClearDelegates() ;
		}
		m_triggerDelegates.Add (bitd);
	}

	/// <summary>
	/// One usable slot of the interactable. Besides its authored points, it tracks the occupant
	/// (m_AIEntity), the entities walking to it, reservation counts and last-use times that space
	/// users apart; m_Index is its position in m_InteractionData, set in Start.
	/// </summary>
	[System.Serializable]
	public class InteractionData
	{
		public Transform m_StartPoint;
		public Transform m_MoveToPoint;
		[HideInInspector]
		public Transform m_EndPoint;	//dont remove, still used by some variants such as emerge/submerge
		[HideInInspector]
		public List<AIEntity> m_EntitiesAttemptingToInteract = new List<AIEntity>();
		[HideInInspector]
		public AIEntity m_AIEntity;
		/// <summary>
		/// Seconds since level load from which the next reservation's delay is measured;
		/// AssignObjectToClosestPoint may push it into the future to queue users.
		/// </summary>
		[HideInInspector]
		public float m_TimeLastUsed ;
		/// <summary>
		/// Reservations: raised by the assign and alloc methods and lowered once per
		/// ReleaseEntityFromPoint; a value below zero is logged as an error.
		/// </summary>
		[HideInInspector]
		public int m_InUseCount;
		/// <summary>
		/// Like m_TimeLastUsed, but used when m_ApplyDelayAtInteract spaces users at start time
		/// instead of at reservation time.
		/// </summary>
		[HideInInspector]
		public float m_TimeLastUsedInteract ;
		[HideInInspector]
		public int m_InUseCountInteract;
		[HideInInspector]
		public int m_Index;

		// Return true if towbuddy or is already using by someone or about to use
		public bool IsInUse(bool includeEntitiesEnroute = true, bool includeNonLocalEntities = true , AIEntity aie=null)
		{
			// An occupant counts whatever the flags are. Otherwise, with includeEntitiesEnroute
			// set, any walker counts when includeNonLocalEntities is true; when it is false, only
			// a walker for which HasTheSameController(aie) is true counts. The loop stops at the
			// first hit.
			bool ret = (m_AIEntity != null);
			if (ret == false) {
				if (includeEntitiesEnroute) {
					for (int ii = 0; ii < m_EntitiesAttemptingToInteract.Count && ret == false; ++ii) {
						ret |= (includeNonLocalEntities || m_EntitiesAttemptingToInteract [ii].HasTheSameController (aie));
					}
				}
			}
			return ret;
		}
	}

	/// <summary>
	/// Implemented by components on the same GameObject; Start gathers them into m_Extensions, and
	/// each hook is called on every extension in array order.
	/// </summary>
	public interface IBasicInteractableExtension
	{		
		bool IsInteractable (AIEntity aie);
		void InteractionStart(AIEntity aie);
		void InteractionLogic(AIEntity aie);
		void InteractionEnd(AIEntity aie);
		void InteractionCancel(AIEntity aie);
		bool ShouldFinishInteraction(AIEntity aie);
		void ApplyNonInteractive();
	}

	/// <summary>
	/// Lets a sibling component pick the next interactable; GetNext takes the first non-null
	/// answer.
	/// </summary>
	public interface IBasicInteractableGetNext
	{
		BasicInteractable GetNext();
	}

	[HideInInspector]
	public JobAddOn m_WorkerOfJob;
	[HideInInspector]
	public int m_Using =0;
	public bool m_IsGenericPlayerAction = true;
	/// <summary>
	/// When true, IsStillAvailableFor always reports the interactable as available.
	/// </summary>
	public bool m_WaitIfInUse = true;

	[Tooltip(" Untick on Vent to stop civs sticking to the navmesh ")]
	public bool m_CivsStickToGround = true;

	/// <summary>
	/// Start raises m_MaxTime to m_MinTime when it is smaller; for example min 3 and max 1 becomes
	/// max 3.
	/// </summary>
	public float m_MinTime = 1f;
	public float m_MaxTime = 1f;

	/// <summary>
	/// When true, slots are handed out by least recent use (GetOldestPointIndex) instead of
	/// distance, and StartInteractionAfterDelay carries on even when the slot already has an
	/// occupant.
	/// </summary>
	public bool m_MultipleSimultaneousUsers;
	/// <summary>
	/// Moves the m_MinTimeBetweenUsers spacing from reservation time (AssignObjectToClosestPoint)
	/// to start time (StartInteraction); it is read only when m_MultipleSimultaneousUsers is set.
	/// </summary>
	public bool m_ApplyDelayAtInteract;
	public float m_MinTimeBetweenUsers;


	public bool m_IsPlayerOnly;

	[Tooltip("Forces orientation at start moveto and end")]
	public bool m_requiresOrientation;

	[Tooltip("so you can use a node as a start and exit and reverse it for starting must also tick above")]
	public bool m_requiresOrientationReverseStartPoint;

	public bool m_EnableRootMotion;
	public string [] m_StartAnimTriggers;
	/// <summary>
	/// When positive, StartInteraction returns this as the delay instead of starting the
	/// interaction.
	/// </summary>
	public float m_PauseBeforeInteraction;
	/// <summary>
	/// Hashed forms of the trigger and anim names, built once in Start; later edits to the string
	/// arrays have no effect.
	/// </summary>
	private HashString [] m_StartAnimTriggerHashStrings;
	[Tooltip("Anim bool set for Interaction ")]
	public string [] m_Anims;
	private HashString [] m_AnimHashStrings;
	[Tooltip("Waits For this named event from the anim list")]
	public string m_WaitForAnimToFinish;

	public string [] m_EndAnimTriggers;	
	private HashString [] m_EndAnimTriggerHashStrings;
	[Tooltip("Waits For this named event from the End anim list")]
	public string m_WaitForEndAnimToFinish;
	[Tooltip("Emergency backup timer incase event doesnt fire or isnt wanted")]
	public float m_WaitForEndAnimToTimeOut;

	[Tooltip("First me nav to start then we nav to mov to, THEN we play the anim ")]
	public bool m_PlayAnimsAfterMoveTo = false ;
	public bool m_Crouch;
	public bool m_PDAInteract;
	public bool m_Random;
	public SECTR_AudioCue m_AudioCueOnInteract;
	public bool m_AudioInteractionLoopsTillExit;
	public SECTR_AudioCue m_AudioCueOnEnd;
	[HideInInspector]
	public SECTR_AudioCueInstance m_AudioInstance = new SECTR_AudioCueInstance();

	[Tooltip("If it is a player controlled entity interacting then the player looses controll while interacting")]
	public bool m_IgnoreInput;
	[Tooltip("The world ignores the entity while it is interacting")]
	public bool m_Ignore;
	public bool m_DisableCollider;
	public bool m_DisableColliderOnExit;
	public bool m_LerpMovement;
	public bool m_DeSpawnOnEndInteraction;
	public bool m_EndInteractionOnReachingWalkPoint;
	public bool m_TeleportToEndPoint;
	public bool m_TeleportToStartPoint;

	[Tooltip("When basic interaction finishes do a rasycast for the floor and teleport to it")]
	public bool m_RaycastForFloorOnComplete;

	public bool m_CheckIsInteractableWhenStartingInteraction;
	[Obsolete]
	public bool m_ShowTimer;
	public float m_InteractingSuspicion;

	public bool m_SkipToNextIfAvailable;
	public bool m_CantBeShunted;
	public bool m_QuitOnShunt;
	public bool m_ForceWalk;

	/// <summary>
	/// Optional; when present, IsInteractable also requires the object to be alive and conscious.
	/// </summary>
	private Health m_Health;
	/// <summary>
	/// GetNext prefers m_Next while its GameObject is active in the hierarchy and otherwise returns
	/// m_NextAlt, even when that is null.
	/// </summary>
	public BasicInteractable m_Next;
	public BasicInteractable m_NextAlt;
	[HideInInspector]
	public BasicInteractable m_Prev;

	[HideInInspector]
	public bool m_EnableClothAtEnd;

	/// <summary>
	/// Entity IDs that have started interacting; SetNIDHasStartedInteraction refuses duplicates, so
	/// an ID added only through it appears at most once.
	/// </summary>
	public List<uint> m_ListStartedInteraction;

	public void RemoveNIDHasStartedInteraction( uint _nid )
	{
		// Removes the first matching ID; an absent ID is ignored.
		m_ListStartedInteraction.Remove (_nid);
	}
	public bool CheckNIDHasStartedInteractionAndRemove( uint _nid , string _debug  )
	{
		// A null list reads as "not started".
		if (m_ListStartedInteraction == null) {
			return false;
		}
		if (m_ListStartedInteraction.Contains (_nid) == true) {
			m_ListStartedInteraction.Remove (_nid);
			return true;
		}
		return false;
	}

	public void SetNIDHasStartedInteraction( uint _nid )
	{
		if (m_ListStartedInteraction.Contains ( _nid) ) {
			// A second add of the same ID is logged and ignored.
			VelleZo.LogErrorSQL( " SetNIDHasStartedInteraction:: double add " + _nid +  " BI " + Utils.fullname (transform) , null);
			return;
		}

		m_ListStartedInteraction.Add( _nid);
	}

	public BasicInteractable GetNext()
	{
		// Asks each IBasicInteractableGetNext in order; once one returns non-null, later ones are
		// no longer called. Only when none answers does it fall back to m_Next, then m_NextAlt.
		BasicInteractable retBI = null;
		if (m_GetNextInterfaces != null) {
			foreach (IBasicInteractableGetNext n in m_GetNextInterfaces) {
				if (retBI == null) {
					retBI = n.GetNext ();
				}
			}
		}
		if (retBI == null) {
			if (m_Next != null && m_Next.gameObject.activeInHierarchy)
				return m_Next;
			return m_NextAlt;
		}
		return retBI;
	}

	/// <summary>
	/// Filled in Start and null until then, so GetNext uses only m_Next and m_NextAlt before Start
	/// runs.
	/// </summary>
	private IBasicInteractableGetNext [] m_GetNextInterfaces;

	private IBasicInteractableExtension [] m_Extensions; 

	/// <summary>
	/// The slots; a slot's position in this list is the index that AllocSpecificInteractionData
	/// takes and that m_Index stores.
	/// </summary>
	public List<InteractionData> m_InteractionData = new List<InteractionData>();

	/// <summary>
	/// Deactivating the GameObject after a successful end also runs OnDisable, which ends any other
	/// users still attached.
	/// </summary>
	public bool m_DisableAfterInteraction;

	public delegate void OnInteractionEndEventDelegate (BasicInteractable bi, AIEntity aie);
	/// <summary>
	/// Raised by DoExtensionEnd after a successful end, and only while m_Extensions is non-null.
	/// </summary>
	public event OnInteractionEndEventDelegate InteractionEndEvent;

	// Use this for initialization
	void Start () {
		if (GetComponent<UID>() == null) {
			Debug.LogError ("Exception possible  BasicInteractable doesnt have a uid " + name , gameObject) ;
		}
		for (int ii = 0; ii < m_InteractionData.Count; ++ii)
		{	
			// Records each slot's list position so a slot can be found by index later.
			m_InteractionData[ii].m_Index = ii;
			if (m_InteractionData[ii].m_EndPoint != null) {
				Debug.LogError ("Basic Interactable still using End point: " + name + ", parent: " + transform.parent.name);
			}
		}

		m_Health = GetComponent<Health>();
		// Extension and get-next components are collected once here; components added or removed
		// afterwards are not picked up.
		m_Extensions = GameObjectExtensions.GetInterfaces<IBasicInteractableExtension> (this.gameObject);

		m_GetNextInterfaces = GameObjectExtensions.GetInterfaces<IBasicInteractableGetNext> (this.gameObject);

		m_MaxTime = Mathf.Max (m_MinTime,m_MaxTime);

		// The anim name arrays are turned into HashString arrays here; TriggerInteractionAnim and
		// EndInteraction read only these, and both skip them while they are still null before
		// Start.
		m_StartAnimTriggerHashStrings = new HashString[m_StartAnimTriggers.Length];

		for (int ii = 0; ii < m_StartAnimTriggerHashStrings.Length; ++ii) {
			m_StartAnimTriggerHashStrings [ii] = new HashString (m_StartAnimTriggers [ii]);
		}

		m_EndAnimTriggerHashStrings = new HashString[m_EndAnimTriggers.Length];
		
		for (int ii = 0; ii < m_EndAnimTriggerHashStrings.Length; ++ii) {
			m_EndAnimTriggerHashStrings [ii] = new HashString (m_EndAnimTriggers [ii]);
		}

		m_AnimHashStrings = new HashString[m_Anims.Length];
		
		for (int ii = 0; ii < m_AnimHashStrings.Length; ++ii) {
			m_AnimHashStrings [ii] = new HashString (m_Anims [ii]);
		}

		// Links the chosen next interactable back to this one. GetNext is evaluated now, so the
		// interface answers and m_Next's active state at Start decide which object receives
		// m_Prev.
		if(GetNext() != null){
			GetNext().m_Prev = this;
		}
	}
	// Return whether a particular entity can use this, currently only handles civilian states.
	public bool IsStillAvailableFor( AIEntity aie)
	{
		// With m_WaitIfInUse false, the interactable is unavailable whenever any slot has an
		// occupant or a walker that shares aie's controller.
		return m_WaitIfInUse || HasAnyInteractingEntitiesControlledByLocalPlayer(aie) == false;
	}
	// Used to check whether an AI can interact with this basic interactable, at this point in time.
	public bool IsInteractable(AIEntity aie)
	{
		// Begins with the component's enabled flag. Every extension must agree, checked in order
		// and stopping at the first refusal, and a Health component adds the alive and conscious
		// checks.
		bool canInteract = enabled;
		if(canInteract && m_Extensions != null)
		{
			for(int ii = 0; ii < m_Extensions.Length && canInteract!=false; ++ii)
			{
				canInteract = m_Extensions[ii].IsInteractable(aie);
			}
		}
		if(canInteract && m_Health != null)
		{
			canInteract = canInteract && m_Health.is_alive && m_Health.is_concious;
		}
		return canInteract;
	}


	public bool IsInUse(bool includeEntitiesEnroute = true, bool includeNonLocalEntities = true, AIEntity aie = null)
	{
		// True when any slot reports in use under the same flags; an empty slot list gives false.
		for(int ii = 0; ii < m_InteractionData.Count; ++ii)
		{
			if(m_InteractionData[ii].IsInUse(includeEntitiesEnroute, includeNonLocalEntities, aie))
			{
				return true;
			}
		}
		return false;
	}

	public bool HasAnyInteractingEntitiesControlledByLocalPlayer(AIEntity aie)
	{
		// Passing includeNonLocalEntities false makes only occupants and walkers sharing aie's
		// controller count.
		if(IsInUse (true, false, aie)) {
			return true;
		}
		return false;
	}
	
	// Clears the IsInUse flag for the interaction data of the current entity passed in.
	public void ReleaseEntityFromPoint(InteractionData iData, AIEntity aie)
	{
		// Clears occupancy only when aie holds it and drops aie from the walkers, but always
		// decrements m_InUseCount, so it must run exactly once per reservation made by
		// AssignObjectToClosestPoint or AllocSpecificInteractionData.
		if(iData.m_AIEntity == aie)
		{
			iData.m_AIEntity = null;
		}
		if(iData.m_EntitiesAttemptingToInteract.Contains(aie))
		{
			iData.m_EntitiesAttemptingToInteract.Remove(aie);
		}

		iData.m_InUseCount--;

		if (DebugOptions.ms_DebugEnabled) {
			aie.Log ( "ReleaseEntityFromPoint:: decrement m_InUseCount for idata " + this + " count " + iData.m_InUseCount + Utils.GetStackTrace(4) );
		}

		if (iData.m_InUseCount < 0) {
			VelleZo.LogError (" Error tracking BasicInteract in use count " + iData.m_InUseCount  , gameObject) ;
		}


	}

	//Call when the delay timer has expired, performs all interactions to get an ai setup to start the interaction.
	public void StartInteractionAfterDelay(InteractionData iData, AIEntity aie)
	{
		if (iData == null) {
			VelleZo.LogErrorSQL ( " SRC660 StartInteractionAfterDelay:: iData is null for "  + aie + " BI " + Utils.fullname (transform) , null);
			return;
		}
		if (aie == null) {
			VelleZo.LogErrorSQL ( " SRC660 StartInteractionAfterDelay:: aie is null for "  + aie + " BI " + Utils.fullname (transform) , null);
			return;
		}
		// Availability is re-checked only when configured to; a refusal ends the entity's
		// StateBasicInteraction unsuccessfully.
		if(m_CheckIsInteractableWhenStartingInteraction && !IsInteractable(aie))
		{
			Cancel(aie) ;
			return;
		}
		// Claims the slot. If it is already occupied, a single-user interactable cancels, while a
		// multi-user one carries on without becoming the occupant.
		if(!SetEntityAsInteracting(iData, aie) && !m_MultipleSimultaneousUsers)
		{
			Cancel(aie) ;
			return;
		}
		// Stamps the start time that StartInteraction measures m_MinTimeBetweenUsers from.
		iData.m_TimeLastUsedInteract = Time.timeSinceLevelLoad;
		if(m_EnableRootMotion)
		{
			aie.SetRootMotion(true);
		}
		// With m_PlayAnimsAfterMoveTo set, the anims are left for a later TriggerInteractionAnim
		// call.
		if(!m_PlayAnimsAfterMoveTo){
			TriggerInteractionAnim( aie ) ;
		}
		if(m_AudioCueOnInteract != null)
		{
			m_AudioInstance = SECTR_AudioSystem.Play(m_AudioCueOnInteract, aie.transform.position, m_AudioInteractionLoopsTillExit);
		}
		SetCrouch(aie, true);
		SetPDA(aie, true);
		if(m_Ignore)
		{
			// EndInteraction restores this flag to the entity's cloaked state.
			aie.m_UID.m_IgnoreMe = true;
		}
		if(m_DisableCollider)
		{
			if (DebugOptions.ms_DebugEnabled) {
				aie.Log (" BasicInteract: Disable Collider" ) ;
			}
			aie.GetComponent<Collider>().enabled = false;
		}
		else
		{
			if (DebugOptions.ms_DebugEnabled) {
				aie.Log (" BasicInteract: NO  Disable Collider" ) ;
			}
		}
		// Extension start hooks run last, after the anim, audio, crouch and collider changes.
		DoExtensionStart(aie);
	}

	bool SetEntityAsInteracting( InteractionData iData, AIEntity aie)
	{
		// Moves aie from walker to occupant when the slot is empty. When the slot already has an
		// occupant, including aie itself, it returns false and changes nothing.
		if(iData.m_AIEntity == null)
		{
			if(iData.m_EntitiesAttemptingToInteract.Contains(aie))
			{
				iData.m_EntitiesAttemptingToInteract.Remove(aie);
			}
			iData.m_AIEntity = aie;
			return true;
		}
		return false;
	}
	/// <summary>
	/// Writes the anim bool only when m_Crouch is set; it is called with true at start and false at
	/// end, so the two calls pair up. SetPDA below works the same way for m_PDAInteract.
	/// </summary>
	void SetCrouch( AIEntity aie, bool val)
	{
		if(m_Crouch)
		{
			aie.SetAnimValue(AIEntity.m_APCrouch, val);

		}
	}
	void SetPDA( AIEntity aie, bool val)
	{
		if(m_PDAInteract)
		{
			aie.SetAnimValue(AIEntity.m_APPDAInteract, val);
		}
	}

	/// <summary>
	/// Sets every looping anim bool to true, then fires each start trigger in order.
	/// </summary>
	public void TriggerInteractionAnim( AIEntity aie )
	{
		if(m_EnableRootMotion)
		{
			aie.SetRootMotion(true);
		}
		if(m_AnimHashStrings != null)
		{
			for(int ii = 0; ii < m_AnimHashStrings.Length; ++ii)
			{
				aie.SetAnimValue(m_AnimHashStrings[ii], true);
			}
		}
		if(m_StartAnimTriggerHashStrings != null)
		{
			for(int ii = 0; ii < m_StartAnimTriggerHashStrings.Length; ++ii)
			{
				if (DebugOptions.ms_DebugEnabled) {
					aie.Log (" TriggerInteractionAnim " + m_StartAnimTriggerHashStrings [ii].ToString (), 0);
				}
				// A start trigger with this exact name is played directly as an animator state
				// instead of being set as a trigger.
				if (m_StartAnimTriggerHashStrings [ii].ToString () == "ClimbLadder") {
					aie.m_Animator.Play ( "Ladder_Ascend_01");
				} else {
					aie.SetAnimTrigger (m_StartAnimTriggerHashStrings [ii]);
				}
			}
		}
	}
	/// <summary>
	/// Returns true only when the interaction began now. False means either iData was missing
	/// (delay 1) or the caller should wait _delay seconds and then call StartInteractionAfterDelay.
	/// </summary>
	public bool StartInteraction(InteractionData iData, AIEntity aie, out float _delay, State _fromState )
	{
		if (iData == null) {
			_delay = 1f;
			VelleZo.LogErrorSQL ( " SRC660 StartInteraction:: iData is null for "  + aie + " BI " + Utils.fullname (transform) , null);
			_fromState.Log(_fromState.GetName () + "SRC660 StartInteraction:: iData is null " + Utils.fullname (transform) + Utils.GetStackTrace(4));
			return false;
		}

		// The shunt flag is set even when this call returns a delay; EndInteraction and
		// AbortInteractionAtStart clear it.
		if (m_CantBeShunted) {
			aie.m_Flags |= EntityFlags.CantBeShuntedState;
		}

		if (m_WorkerOfJob != null) {
			m_WorkerOfJob.ClientStarted ();
		}

		if(m_MultipleSimultaneousUsers && m_ApplyDelayAtInteract)
		{
			// Counted before the delay check, so a delayed caller still holds a count that
			// EndInteraction or AbortInteractionAtStart must give back.
			iData.m_InUseCountInteract++;
			if (DebugOptions.ms_DebugEnabled) {
				aie.Log ( "StartInteraction:: increment m_InUseCountInteract for idata " + this + " count " + iData.m_InUseCountInteract + Utils.GetStackTrace(4) ) ;
			}

			// For example, last use at 10, m_MinTimeBetweenUsers 4 and now 12 give a delay of 2,
			// and the stamp moves to 14 so the next user is spaced from that point.
			_delay = iData.m_TimeLastUsedInteract + m_MinTimeBetweenUsers - Time.timeSinceLevelLoad;
			if(_delay > 0.0f)
			{
				iData.m_TimeLastUsedInteract = Time.timeSinceLevelLoad + _delay;
				return false;
			}

		}
		// Reached only when no spacing delay is pending; a positive pause is returned as the delay
		// instead of starting.
		if (m_PauseBeforeInteraction > 0.0f) {
			_delay = m_PauseBeforeInteraction;
			return false;
		}
		_delay = 0.0f;
		StartInteractionAfterDelay( iData, aie);
		return true;
	}

	public void InteractionLogic( AIEntity aie)
	{
		// Forwards to each extension's InteractionLogic.
		DoExtensionLogic(aie);
	}

	public Transform GetWalkToPosition(InteractionData iData, AIEntity aie)
	{
		if(iData == null)
		{
			Debug.LogError(name + " has no Interaction data requested by " + aie.name , gameObject) ;
			return null;
		}
		return iData.m_MoveToPoint;
	}

	public Transform GetStartPosition(InteractionData iData, AIEntity aie)
	{
		if(iData == null)
		{
			Debug.LogError(name + " has no Interaction data requested by " + aie.name  , gameObject) ;
			return null;
		}
		return iData.m_StartPoint;
	}

	public Transform GetEndPoint(InteractionData iData, AIEntity aie)
	{
		// Unlike the two getters above, this one has no null check, so iData must be non-null.
		return iData.m_EndPoint;
	}

	public void EnableCharacterControllerIfRequired( AIEntity aie)
	{
		// Re-enables the collider only when this interactable disabled it and the next one will
		// not keep it off, then snaps the entity to the floor plus 0.001 upward.
		if(m_DisableCollider)
		{
			if (GetNext () == null || !GetNext ().m_DisableCollider) {
				if (DebugOptions.ms_DebugEnabled) {
					aie.Log (" BasicInteract: Enable Collider and teleport to floor" ) ;
				}
				aie.GetComponent<Collider>().enabled = true;


				// // src 3513 if the teleport below causes you slide to and object before you fall, you often get stuck in air as you cant see it.
				Vector3 pos = aie.transform.position;
				AIEntity.GetFloorPos(ref pos);
				aie.Teleport(pos + new Vector3(0,0.001f,0), false, false);
			}
		}
	}

	/// <summary>
	/// Used for an entity leaving before the interaction runs. It clears the shunt flag, stops
	/// looping audio, gives back the start-time count and releases the reservation, but leaves
	/// anims, crouch and collider alone.
	/// </summary>
	public void AbortInteractionAtStart(InteractionData iData, AIEntity aie)
	{
		if(m_CantBeShunted)
		{
			aie.m_Flags &= ~EntityFlags.CantBeShuntedState;
		}
		if(m_AudioInstance.Active && m_AudioInteractionLoopsTillExit==true)
		{
			m_AudioInstance.Stop(false);
		}
		if(m_MultipleSimultaneousUsers && m_ApplyDelayAtInteract)
		{
			iData.m_InUseCountInteract--;
			if (DebugOptions.ms_DebugEnabled) {
				aie.Log ( "AbortInteractionAtStart:: decrement m_InUseCountInteract for idata " + this + " count " + iData.m_InUseCountInteract + Utils.GetStackTrace(4) ) ;
			}	
			if(iData.m_InUseCountInteract < 0 )
			{
				VelleZo.LogError(aie.transform.name + "ERROR End Interaction <0 m_InUseCountInteract" + iData.m_InUseCountInteract + " m_InUseCount" + iData.m_InUseCount ) ;
			}
		}
		ReleaseEntityFromPoint(iData, aie);
	}

	public void Cancel(AIEntity aie)
	{
		// Finds the entity's StateBasicInteraction on its state stack and ends it unsuccessfully;
		// it does nothing when no such state is found.
		StateBasicInteraction sbi = (StateBasicInteraction)aie.m_Stack.Find (typeof(StateBasicInteraction), false);
		if (sbi != null) {
			sbi.EndInteraction (false);
		}
	}
	/// <summary>
	/// End the specified iData, aie, successfully and _enableCharacterController.
	/// </summary>
	/// <returns><c>true</c>, if interaction was ended, <c>false</c> if waiting for anim</returns>
	/// <param name="iData">Interaction data.</param>
	/// <param name="aie">Aie.</param>
	/// <param name="successfully">If set to <c>true</c> successfully.</param>
	/// <param name="_enableCharacterController">If set to <c>true</c> enable character controller.</param>
	public bool EndInteraction(InteractionData iData, AIEntity aie, bool successfully, bool _enableCharacterController = true)
	{
		if (m_CantBeShunted) {
			aie.m_Flags &= ~EntityFlags.CantBeShuntedState;
		}

		if (m_EnableClothAtEnd) {
			Cloth[] cloths = aie.GetComponentsInChildren<Cloth>();
			foreach(Cloth c in cloths)
			{
				c.enabled = true;
			}
		}


		// Becomes true only when end triggers exist and either an end event name or a positive
		// timeout is set; the caller then waits for that event.
		bool waitingForEvent = false ;
		if (m_AudioInstance.Active && m_AudioInteractionLoopsTillExit==true)
		{
			m_AudioInstance.Stop(false);
		}
		if(m_AudioCueOnEnd != null)
		{
			SECTR_AudioSystem.Play(m_AudioCueOnEnd, aie.transform.position, false);
		}
		// iData may be null; only the shunt flag, cloth, audio and m_DisableAfterInteraction steps
		// then run.
		if(m_MultipleSimultaneousUsers && m_ApplyDelayAtInteract && iData != null)
		{
			iData.m_InUseCountInteract--;
			if (DebugOptions.ms_DebugEnabled) {
				aie.Log ( "decrement m_InUseCountInteract for idata " + this + " count " + iData.m_InUseCountInteract + Utils.GetStackTrace(4) ) ;
			}	
			if(iData.m_InUseCountInteract < 0 )
			{
				VelleZo.LogError(aie.transform.name + "ERROR End Interaction <0 m_InUseCountInteract" + iData.m_InUseCountInteract + " m_InUseCount" + iData.m_InUseCount ) ;
			}
		}
		if(iData != null)
		{
			if(m_EndAnimTriggerHashStrings != null && m_EndAnimTriggerHashStrings.Length > 0)
			{
				for(int ii = 0; ii < m_EndAnimTriggerHashStrings.Length; ++ii)
				{
					aie.SetAnimTrigger(m_EndAnimTriggerHashStrings[ii]);
				}

				if ( (m_WaitForEndAnimToFinish != null  && m_WaitForEndAnimToFinish.Length > 0) || (m_WaitForEndAnimToTimeOut > 0.0f) ) {
					waitingForEvent = true; // So i can override the interaction/func completed variable and set it my self in states called
				}
			}
			SetCrouch(aie, false);
			SetPDA(aie, false);
			if(m_Ignore)
			{
				aie.m_UID.m_IgnoreMe = aie.m_UID.m_IsCloaked ;
			}
			if(m_DisableCollider)
			{
				// the next one may do it
				if (GetNext () == null || !GetNext ().m_DisableCollider) {
					if (_enableCharacterController || waitingForEvent == false) {	//fixes things left standing if not waiting for the event (leave the state when we enable the cc
						if (DebugOptions.ms_DebugEnabled) {
							aie.Log (" BasicInteract: Enable Collider and teleport to floor" ) ;
						}
						aie.GetComponent<Collider>().enabled = true;

						// // src 3513 if the teleport below causes you slide to and object before you fall, you often get stuck in air as you cant see it.
						Vector3 pos = aie.transform.position;
						AIEntity.GetFloorPos(ref pos);
						aie.Teleport(pos + new Vector3(0,0.001f,0), false, false);
					}
				}
			}
			if(successfully)
			{
				// Despawning happens before the extension end hooks run.
				if(m_DeSpawnOnEndInteraction)
				{
					SpawnManager.Get().DeSpawn(aie);
				}
				DoExtensionEnd( aie);
			}
			else
			{
				DoExtensionCancel(aie);
			}
			// The release comes after the end or cancel hooks, so extensions still see the entity
			// as the occupant.
			ReleaseEntityFromPoint(iData, aie);
		}
		if(m_DisableAfterInteraction)
		{
			if(successfully)
			{
				gameObject.SetActive(false);
			}
		}
		return waitingForEvent ;
	}

	public InteractionData GetClosestPoint(Vector3 pos, bool mustBeVacant)
	{
		// Returns null when no slot qualifies.
		int ind = GetClosestPointIndex(pos, mustBeVacant);
		if(ind>=0)
		{
			return (m_InteractionData[ind]);
		}
		return null;
	}

	// Determines which interaction data is line up to AI and returns it
	public InteractionData AssignObjectToClosestPoint(AIEntity aie , out float _delayTimer)
	{
		InteractionData retIData = null;
		_delayTimer = 0.0f;
		// Multi-user case: takes the least recently used slot regardless of the entity's position.
		if (m_MultipleSimultaneousUsers) {
			int closestPoint = GetOldestPointIndex ();
			retIData = m_InteractionData [closestPoint];
			retIData.m_InUseCount++;
			if (DebugOptions.ms_DebugEnabled) {
				aie.Log ( "AssignObjectToClosestPoint:: increment m_InUseCount for idata " + this + " count " + retIData.m_InUseCount + Utils.GetStackTrace(4) ) ;
			}
			if (!m_ApplyDelayAtInteract) {
				// For example, a slot last used at 20, m_MinTimeBetweenUsers 5 and now 22 give a 3
				// second delay and m_TimeLastUsed becomes 25, so a second caller at 22 on that
				// slot gets 8.
				_delayTimer = retIData.m_TimeLastUsed + m_MinTimeBetweenUsers - Time.timeSinceLevelLoad;
			}
			// A negative delay clamps to zero; with m_ApplyDelayAtInteract the delay stays 0 and
			// the stamp is simply now.
			if(_delayTimer<0.0f)
			{
				_delayTimer = 0.0f;
			}
			retIData.m_TimeLastUsed = Time.timeSinceLevelLoad + _delayTimer;
		}
		else
		{
			// Single-user case: takes the nearest free slot. If none is free and no slot has an
			// occupant or a same-controller walker, it falls back to the nearest slot anyway and
			// joins other controllers' walkers. The result stays null when no slot has a start
			// point.
			int closestPoint = GetClosestPointIndex (aie.transform.position, true);
			if (closestPoint < 0 && !HasAnyInteractingEntitiesControlledByLocalPlayer (aie)) {
				closestPoint = GetClosestPointIndex (aie.transform.position, false);
			}
			if (closestPoint >= 0) {
				retIData = m_InteractionData [closestPoint];
				retIData.m_EntitiesAttemptingToInteract.Add(aie);
				retIData.m_TimeLastUsed = Time.timeSinceLevelLoad;
				retIData.m_InUseCount++;
				if (DebugOptions.ms_DebugEnabled) {
					aie.Log ( "AssignObjectToClosestPoint2:: increment m_InUseCount for idata " + this + " count " + retIData.m_InUseCount + Utils.GetStackTrace(4) ) ;
				}
				_delayTimer = 0.0f;
			}
		}
		return retIData;
	}

	public InteractionData AllocSpecificInteractionData(int index, AIEntity aie)
	{
		InteractionData retIData = null;

		// Reserves the given slot like the single-user branch above, but with no distance or
		// vacancy check; a negative index returns null.
		if (index >= 0) {
			retIData = m_InteractionData [index];
			retIData.m_EntitiesAttemptingToInteract.Add(aie);
			retIData.m_TimeLastUsed = Time.timeSinceLevelLoad;
			retIData.m_InUseCount++;
			if (DebugOptions.ms_DebugEnabled) {
				aie.Log ( "AllocSpecificInteractionData:: increment m_InUseCount for idata " + this + " count " + retIData.m_InUseCount + Utils.GetStackTrace(4) ) ;
			}
		}
		return retIData;
	}

	// Tests each position to see which one is the currently closes to the AI transform
	private int GetClosestPointIndex(Vector3 pos, bool mustBeVacant = true)
	{
		// Compares squared distances to each slot's start point and skips slots without one; the
		// result is -1 when nothing qualifies. The strict less-than keeps the earlier slot on a
		// tie.
		int iReturn = -1;
		float bestDist = 1000000000000.0f;

		for(int ii = 0; ii < m_InteractionData.Count; ++ii)
		{

			if(mustBeVacant && m_InteractionData[ii].IsInUse())
			{
				continue;
			}
			if(m_InteractionData[ii].m_StartPoint != null)
			{
				float dist = (m_InteractionData[ii].m_StartPoint.position - pos).sqrMagnitude;
				if(dist < bestDist)
				{
					bestDist = dist;
					iReturn = ii;
				}				
			}
		}
		return iReturn;
	}

	private int GetOldestPointIndex()
	{
		int best = -1;
		float bestScore = float.MaxValue;
		for( int ii = 0; ii < m_InteractionData.Count; ++ii)
		{
			// The score is last-use time plus 0.1 per reservation, and the lowest score wins, with
			// ties going to the later slot. For example, slot A used at 10 with no reservations
			// scores 10 and slot B used at 9.5 with one scores 9.6, so B is chosen.
			float score = m_InteractionData[ii].m_TimeLastUsed + (m_InteractionData[ii].m_InUseCount*0.1f);
			if(score <= bestScore)
			{
				bestScore = score ;
				best = ii;
			}
		}
		return best;

	}

	// Called by unity - Put icons to highlight in game
	public void OnDrawGizmos(){
		// Draws the editor icon one unit above the object.
		Gizmos.DrawIcon(transform.position + Vector3.up, "CivInteractionIcon.png", true);
	}
	// Called by unity - Allows us to show simple debug lines for user
	void OnDrawGizmosSelected ()
	{
		// Draws green lines from each start point to the object and blue lines to each move-to
		// point, plus short up and forward markers at each point. A yellow line links the object
		// to its next interactable.
		if(m_InteractionData != null)
		{
			for(int ii = 0; ii < m_InteractionData.Count; ++ii)
			{
				if(m_InteractionData[ii].m_StartPoint != null)
				{
					VelleZo.DrawGizmoLine(m_InteractionData[ii].m_StartPoint.position, transform.position, Color.green, DebugLineType.StateInteract);
				}
				if(m_InteractionData[ii].m_MoveToPoint != null)
				{
					Vector3 from = transform.position;
					if(m_InteractionData[ii].m_StartPoint != null)
					{
						from = m_InteractionData[ii].m_StartPoint.position;
					}
					VelleZo.DrawGizmoLine(m_InteractionData[ii].m_MoveToPoint.position, from, new Color(0.0f,0.5f,1.0f), DebugLineType.StateInteract);
				}

				// Little directional lines
				if(m_InteractionData[ii].m_StartPoint != null)
				{
					Color col = new Color(0.7f, 1.0f, 0.0f);
					VelleZo.DrawGizmoLine(m_InteractionData[ii].m_StartPoint.position, m_InteractionData[ii].m_StartPoint.position + new Vector3(0,1.0f,0), col, DebugLineType.StateInteract);
					VelleZo.DrawGizmoLine(m_InteractionData[ii].m_StartPoint.position, m_InteractionData[ii].m_StartPoint.position + (m_InteractionData[ii].m_StartPoint.forward), col, DebugLineType.StateInteract);
				}
				if(m_InteractionData[ii].m_MoveToPoint != null)
				{
					Color col = new Color(0.5f, 1.0f, 1.0f);
					VelleZo.DrawGizmoLine(m_InteractionData[ii].m_MoveToPoint.position, m_InteractionData[ii].m_MoveToPoint.position + new Vector3(0,1.0f,0), col, DebugLineType.StateInteract);
					VelleZo.DrawGizmoLine(m_InteractionData[ii].m_MoveToPoint.position, m_InteractionData[ii].m_MoveToPoint.position + (m_InteractionData[ii].m_MoveToPoint.forward), col, DebugLineType.StateInteract);
				}
			}
		}

		if(GetNext() != null)
		{
			Color col = Color.yellow;
			VelleZo.DrawGizmoLine(GetNext().transform.position, transform.position, col, DebugLineType.StateInteract);

		}
	}

	public float GetLerpMovementSpeed(InteractionData iData, AIEntity aie)
	{
		// Returns the current straight-line distance from the entity to the move-to point; iData
		// and its move-to point must be set.
		float movementDistance = (aie.transform.position - iData.m_MoveToPoint.position ).magnitude;
		return movementDistance;

	}

	void DoExtensionStart(AIEntity aie)
	{
		if(m_Extensions != null)
		{
			for(int ii = 0; ii < m_Extensions.Length; ++ii)
			{
				m_Extensions[ii].InteractionStart(aie);
			}
		}
	}
	// OnInteractionState - called by parent (usually state_basicinteraction) - Do any extra logic here to manage interaction
	void DoExtensionLogic(AIEntity aie)
	{
		if(m_Extensions != null)
		{
			for(int ii = 0; ii < m_Extensions.Length; ++ii)
			{
				m_Extensions[ii].InteractionLogic(aie);
			}
		}
	}
	// OnInteractionEnd - called by parent (usually state_basicinteraction) - Clean up any interaction stuff
	void DoExtensionEnd(AIEntity aie)
	{
		if(m_Extensions != null)
		{
			for(int ii = 0; ii < m_Extensions.Length; ++ii)
			{
				m_Extensions[ii].InteractionEnd(aie);
			}
			// The end event fires after every extension's InteractionEnd and sits inside the
			// extension null check.
			if ( InteractionEndEvent != null ) {
				InteractionEndEvent (this, aie);
			}
		}
	}
	void DoExtensionCancel(AIEntity aie)
	{
		if(m_Extensions != null)
		{
			for(int ii = 0; ii < m_Extensions.Length; ++ii)
			{
				m_Extensions[ii].InteractionCancel(aie);
			}
		}
	}
	public float GetTimerPercentage( AIEntity aie)
	{
		// Reads the timer from the entity's StateBasicInteraction and returns 0 when the entity
		// has none.
		StateBasicInteraction sbi = (StateBasicInteraction)aie.m_Stack.Find(typeof(StateBasicInteraction), false);
		if(sbi != null)
		{
			return sbi.GetInteractionTimer();
		}
		return 0.0f;
	}

	public bool ShouldFinishInteraction( AIEntity aie, InteractionData iData)
	{
		if(m_Extensions != null)
		{
			for(int ii = 0; ii < m_Extensions.Length; ++ii)
			{
				// True as soon as any extension says so; iData is not consulted.
				if(m_Extensions[ii].ShouldFinishInteraction(aie))
				{
					return true;
				}
			}
		}
		return false;
	}

	public void OnDisable()
	{
		// Ends every occupant and walker unsuccessfully. Walkers are visited from the end because
		// EndInteraction removes each one through ReleaseEntityFromPoint, which would shift later
		// items in a forward loop.
		for(int ii = 0; ii < m_InteractionData.Count; ++ii)
		{
			if(m_InteractionData[ii].m_AIEntity != null)
			{
				EndInteraction(m_InteractionData[ii], m_InteractionData[ii].m_AIEntity, false);
			}
			for(int jj = m_InteractionData[ii].m_EntitiesAttemptingToInteract.Count - 1; jj >= 0; --jj)
			{
				if(m_InteractionData[ii].m_EntitiesAttemptingToInteract[jj] != null)
				{
					EndInteraction(m_InteractionData[ii], m_InteractionData[ii].m_EntitiesAttemptingToInteract[jj], false);
				}
			}
		}
	}

	public void ApplyNonInteractive()
	{
		// Forwards to every extension found in Start, which must have run first, since
		// m_Extensions is used here without a null check.
		foreach(IBasicInteractableExtension iBe in m_Extensions)
		{
			iBe.ApplyNonInteractive();
		}
	}
}
