/*
 * Keeps a networked security door's flags, animation, collider, lights and navigation links in
 * step. All state lives in one DoorState value. Each property setter goes through SetFlag, which
 * does nothing on remote clients and raises DoorStateDirty when a flag changes; remote clients
 * instead receive whole states through OnDoorStateSynced. UpdateSecurity recomputes IsSecure from
 * external security, group rules and the player's clearance, then refreshes nav areas, lights and
 * UpdateDoorState, which opens the door if a tracked entity may pass, it is forced open, or a
 * delayed close is pending. Start must run before the door is used, since it fills m_Anim and
 * resolves the clip names.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Door : MonoBehaviour, BasicInteractable.IBasicInteractableExtension, Hardwireable.IHardwireListeners, NetworkedNode.INetworkedNode, IRenderBubble, UIEntityInfo.IInfoProvider
{
	/// <summary>
	/// Bit mask of group indices that may always pass; bit 1 (value 2) also makes UpdateSecurity
	/// treat the door as unsecured.
	/// </summary>
	[HideInInspector]
	public int m_OpensForGroups;

	public Color m_LockedLightColor;

	public Color m_UnLockedLightColor;

	public Material m_LockedLightMaterial;

	public Material m_UnLockedLightMaterial;

	public Animation m_Anim;

	[Tooltip("Hack to only lock the offmeshlinks on wonka doors")]
	public bool m_UpdateNavLayerOnOffMeshLinks;

	public SECTR_AudioCue m_AudioCueOpen;

	public SECTR_AudioCue m_AudioCueClose;

	public Light[] m_Lights;

	public NeonLight[] m_NeonLights;

	public SecurityKey m_RequiredSecurityPass;

	public Transform[] m_Doors;

	public Collider m_DoorPhysics;

	public bool m_IsCivDoor;

	[Tooltip("Door does not automatically close after passing through")]
	public bool m_ManualClose;

	[Tooltip("Turns off sound notifications for the door (mostly to stop the door in the tutorial alerting the assassinate guard)")]
	public bool m_SilentDoor;

	public float m_FastOpenSpeed = 1f;

	/// <summary>
	/// Base clip name; Start replaces it with the name of a matching animation state, the last one
	/// enumerated whose name contains it.
	/// </summary>
	private string m_OpenAnim = "Open";

	private string m_CloseAnim = "Close";

	private List<Transform> m_EntitiesInMe = new List<Transform>();

	private readonly List<Hardwireable> m_HardwirePoints = new List<Hardwireable>();

	private bool m_InRenderBubble = true;

	/// <summary>
	/// Absolute Time.timeSinceLevelLoad at which a delayed close is due; CloseDoorAfter only ever
	/// moves it later.
	/// </summary>
	private float m_CloseAfterTime;

	/// <summary>
	/// Handle of the pending delayed close; while it is not null, UpdateDoorState keeps the door
	/// open.
	/// </summary>
	private Coroutine m_CloseAfterDelayCoRoutine;

	private Xray[] m_Xrays;

	protected DoorState m_DoorState;

	protected UID m_Uid;

	/// <summary>
	/// State applied on Awake and on reset: closed, intact, powered and secured.
	/// </summary>
	public static readonly DoorState DefaultState = new DoorState()
	{
		IsOpen = false,
		IsAlive = true,
		Powered = true,
		HasExternalSecurity = true,
		IsSecure = true,
		IsForcedOpen = false,
		IsFastOpen = false
	};

	public static Action<Door> DoorAwake { get; set; }

	public static Action<Door> DoorStateDirty { get; set; }

	public static Action<Door> DoorDestroy { get; set; }

	public long SNID
	{
		get { return m_Uid.GetSNID(); }
	}

	public DoorState State
	{
		get { return m_DoorState; }
	}

	private void SetFlag(int _flagIdx, bool _value)
	{
		// Remote clients never write flags; their state arrives through OnDoorStateSynced.
		// Listeners are told only when SetStateFlag returns true.
		if (!SrNetworkManager.RemoteClient && m_DoorState.SetStateFlag(_flagIdx, _value))
		{
			Utils.SafeInvoke(DoorStateDirty, this);
		}
	}

	/// <summary>
	/// Flag indices 0 to 6 map in order to IsOpen, IsAlive, Powered, HasExternalSecurity, IsSecure,
	/// IsForcedOpen and IsFastOpen.
	/// </summary>
	public bool IsOpen
	{
		get { return m_DoorState.IsOpen; }
		set { SetFlag(0, value); }
	}

	public bool IsFastOpen
	{
		get { return m_DoorState.IsFastOpen; }
		set { SetFlag(6, value); }
	}

	public bool IsAlive
	{
		get { return m_DoorState.IsAlive; }
		set { SetFlag(1, value); }
	}

	public bool Powered
	{
		get { return m_DoorState.Powered; }
		set { SetFlag(2, value); }
	}

	public bool HasExternalSecurity
	{
		get { return m_DoorState.HasExternalSecurity; }
		set { SetFlag(3, value); }
	}

	public bool IsSecure
	{
		get { return m_DoorState.IsSecure; }
		set { SetFlag(4, value); }
	}

	public bool IsForcedOpen
	{
		get { return m_DoorState.IsForcedOpen; }
		set { SetFlag(5, value); }
	}

	private void Start()
	{
		// Civilian doors register with the nearest graph node found with a range of 50, adding a
		// CivDoorGraphNode there if missing and never listing the door twice.
		if (m_IsCivDoor)
		{
			UID uID = AIWorld.Get().FindNearestGroup2D(GroupID.GraphNodes, base.transform.position, 50f);
			CivDoorGraphNode civDoorGraphNode = uID.GetComponent<CivDoorGraphNode>();
			if (civDoorGraphNode == null)
			{
				civDoorGraphNode = uID.gameObject.AddComponent<CivDoorGraphNode>();
			}
			if (!civDoorGraphNode.m_Doors.Contains(this))
			{
				civDoorGraphNode.m_Doors.Add(this);
			}
		}
		m_Xrays = GetComponentsInChildren<Xray>();
		if (m_Anim == null)
		{
			m_Anim = GetComponent<Animation>();
		}
		object obj = m_Anim;
		// Animation enumerates its states; a state whose name contains "Open" becomes the open
		// clip, for example "Door_Open", and otherwise one containing "Close" becomes the close
		// clip.
		foreach (AnimationState item in (IEnumerable)obj)
		{
			if (item.name.Contains(m_OpenAnim))
			{
				m_OpenAnim = item.name;
			}
			else if (item.name.Contains(m_CloseAnim))
			{
				m_CloseAnim = item.name;
			}
		}
		// Snaps to the closed pose and resets the open flags before the first security evaluation.
		SetClosed(true);
		UpdateSecurity();
		ActivateOffMeshLinks(true);
		// Only keys other than 0, AlwaysLocked and COUNT listen for key changes; OnDestroy uses
		// the same test, so the handler it removes matches the one added here.
		if (m_RequiredSecurityPass != 0 && m_RequiredSecurityPass != SecurityKey.AlwaysLocked && m_RequiredSecurityPass != SecurityKey.COUNT)
		{
			ProgressionManager.Get().OnSecurityKeyChange += OnSecurityKeyChange;
		}
	}

	private void ActivateOffMeshLinks(bool _activate)
	{
		OffMeshLink[] offMeshLinks = GetOffMeshLinks();
		foreach (OffMeshLink offMeshLink in offMeshLinks)
		{
			offMeshLink.activated = _activate;
		}
	}

	private void Awake()
	{
		m_Uid = GetComponent<UID>();
		// m_Uid is set first so DoorAwake listeners can already read SNID.
		Utils.SafeInvoke(DoorAwake, this);
		InitDefaultState();
		SaveGame.OnReset += OnReset;
		bool flag = false;
		// Warns once per door, at the first null entry, however many null entries there are.
		foreach (Transform item in m_Doors)
		{
			if (!flag && item == null)
			{
				flag = true;
				Debug.LogWarning("Null door object found: " + base.name, base.transform);
			}
		}
	}

	private void OnDestroy()
	{
		Utils.SafeInvoke(DoorDestroy, this);
		SaveGame.OnReset -= OnReset;
		if (m_RequiredSecurityPass != 0 && m_RequiredSecurityPass != SecurityKey.AlwaysLocked && m_RequiredSecurityPass != SecurityKey.COUNT)
		{
			ProgressionManager.Get().OnSecurityKeyChange -= OnSecurityKeyChange;
		}
	}

	private void OnReset(int pass, bool lastPass)
	{
		// Only the first reset pass acts. Stopping all coroutines also ends any pending close or
		// forced-open timer, so the close handle is cleared to match.
		if (pass == 0)
		{
			StopAllCoroutines();
			InitDefaultState();
			m_CloseAfterDelayCoRoutine = null;
			MSG_Regenerate();
			SetClosed(true);
		}
	}

	private void InitDefaultState()
	{
		m_DoorState = DefaultState;
	}

	private void ResetDoorAnim()
	{
		if ((bool)m_Anim)
		{
			// Samples frame 0 of the open clip and then stops, leaving the door at that pose.
			m_Anim.GetClip(m_OpenAnim).SampleAnimation(m_Anim.gameObject, 0f);
			m_Anim.Stop();
		}
	}

	public bool IsFullyOpen()
	{
		// Opening only counts as complete once the open clip has stopped playing; IsFullyClosed
		// mirrors this with the close clip.
		return IsOpen && !m_Anim.IsPlaying(m_OpenAnim);
	}

	public bool IsFullyClosed()
	{
		return !IsOpen && !m_Anim.IsPlaying(m_CloseAnim);
	}

	public IEnumerator WaitForFullyOpen()
	{
		while (!IsFullyOpen())
		{
			yield return null;
		}
	}

	public IEnumerator WaitForFullyClosed()
	{
		while (!IsFullyClosed())
		{
			yield return null;
		}
	}

	/// <summary>
	/// m_Anim is filled in Start, so callers can wait on this before using the wait helpers above.
	/// </summary>
	public IEnumerator WaitForInitialization()
	{
		while (m_Anim == null)
		{
			yield return null;
		}
	}

	private IEnumerator InternalCloseAfterDelay()
	{
		// Waits one frame, then the time still left until m_CloseAfterTime, at least 0.01 seconds.
		// Close only acts if the door is still open and working.
		yield return null;
		float wait = Mathf.Max(m_CloseAfterTime - Time.timeSinceLevelLoad, 0.01f);
		yield return new WaitForSeconds(wait);
		Close();
		m_CloseAfterDelayCoRoutine = null;
	}

	public void CloseDoorAfter(float _time)
	{
		if (!SrNetworkManager.RemoteClient)
		{
			// Requests only extend the deadline. Called with 3 at time 10, the door is due at 13;
			// a later call with 1 at time 11 gives 12, so 13 stays and the restarted routine waits
			// 2 seconds.
			float num = Time.timeSinceLevelLoad + _time;
			if (m_CloseAfterTime < num)
			{
				m_CloseAfterTime = num;
			}
			if (m_CloseAfterDelayCoRoutine != null)
			{
				StopCoroutine(m_CloseAfterDelayCoRoutine);
			}
			m_CloseAfterDelayCoRoutine = StartCoroutine(InternalCloseAfterDelay());
		}
	}

	public void Open(bool _fastOpen = false, AIEntity _aie = null)
	{
		// Ignored on remote clients, when already open, or when the door is destroyed or
		// unpowered.
		if (!SrNetworkManager.RemoteClient && !IsOpen && IsWorking())
		{
			DoOpenDoor(_fastOpen, _aie);
		}
	}

	public void Close()
	{
		if (!SrNetworkManager.RemoteClient && IsOpen && IsWorking())
		{
			DoClose();
		}
	}

	public void DoClose()
	{
		if (m_AudioCueClose != null)
		{
			SECTR_AudioSystem.Play(m_AudioCueClose, base.transform.position);
		}
		// Passing false to SetClosed lets the close clip play on instead of snapping to the closed
		// pose.
		m_Anim.Play(m_CloseAnim);
		SetClosed(false);
	}

	private void SetClosed(bool resetAnim)
	{
		IsOpen = false;
		IsFastOpen = false;
		UpdateSecurityLights();
		// The collider is re-enabled so the closed door blocks again.
		EnablePhysics(true);
		if (resetAnim)
		{
			ResetDoorAnim();
		}
	}

	private void EnablePhysics(bool physicsEnabled)
	{
		if (m_DoorPhysics != null)
		{
			m_DoorPhysics.enabled = physicsEnabled;
		}
	}

	public bool HasKeyorIsAllowed(AIEntity aie)
	{
		// Entities under arrest always pass. Otherwise a forced-open door, a set bit for the group
		// the entity looks like (group 3 tests value 8 in m_OpensForGroups), or player clearance
		// for the required key lets it through.
		if (aie.CountArrester() > 0)
		{
			aie.Log("Force through door because under arrest");
			return true;
		}
		return IsForcedOpen || ((1 << (int)aie.m_UID.m_GroupLooksLike) & m_OpensForGroups) > 0 || ProgressionManager.Get().HasSecurityClearence(m_RequiredSecurityPass);
	}

	public bool EntityCanOpenDoor(AIEntity aie)
	{
		// Checked in order: unsecured, destroyed or forced-open doors let anyone through, an
		// unpowered closed door lets no one through, and only then do keys and groups decide.
		if (!IsSecure)
		{
			return true;
		}
		if (!IsAlive)
		{
			return true;
		}
		if (IsForcedOpen)
		{
			return true;
		}
		if (!Powered && !IsOpen)
		{
			return false;
		}
		return HasKeyorIsAllowed(aie);
	}

	private void NotifyDeath(AIEntity _target, AIEventNotification _event)
	{
		// Drops the dead entity and re-evaluates, so a door held open by it can close.
		if (m_EntitiesInMe.Contains(_target.transform))
		{
			m_EntitiesInMe.Remove(_target.transform);
		}
		UpdateSecurity();
	}

	private void UpdateDoorState()
	{
		if (!SrNetworkManager.RemoteClient && IsWorking())
		{
			bool flag = false;
			bool flag2 = false;
			// Stops at the first entity allowed through; whether that entity is sprinting picks a
			// fast open.
			for (int i = 0; i < m_EntitiesInMe.Count && !flag; i++)
			{
				AIEntity component = m_EntitiesInMe[i].GetComponent<AIEntity>();
				if (EntityCanOpenDoor(component))
				{
					flag = true;
					flag2 = component.IsSprinting();
				}
			}
			// A forced-open door or a pending delayed close stays open even with no one in it.
			flag |= IsForcedOpen;
			flag |= m_CloseAfterDelayCoRoutine != null;
			if (flag)
			{
				Open(flag2);
			}
			else
			{
				Close();
			}
		}
	}

	private OffMeshLink[] GetOffMeshLinks()
	{
		return GetComponentsInChildren<OffMeshLink>();
	}

	private void UpdateNavLayer()
	{
		// Only flagged doors change their links' areas: secured doors use area 6 and unsecured
		// ones area 7.
		if (m_UpdateNavLayerOnOffMeshLinks)
		{
			OffMeshLink[] offMeshLinks = GetOffMeshLinks();
			foreach (OffMeshLink offMeshLink in offMeshLinks)
			{
				if (IsSecure)
				{
					offMeshLink.area = 6;
				}
				else
				{
					offMeshLink.area = 7;
				}
			}
		}
	}

	public void SetSecurity(bool isSecure)
	{
		HasExternalSecurity = isSecure;
		UpdateSecurity();
	}

	public void UpdateSecurity()
	{
		// Secured only when external security is on, group bit 1 (value 2) is clear and the player
		// lacks clearance. For example, an m_OpensForGroups of 2 makes the door unsecured whatever
		// else holds. The steps after this read the new IsSecure, so it is set first.
		IsSecure = HasExternalSecurity && (m_OpensForGroups & 2) == 0 && !ProgressionManager.Get().HasSecurityClearence(m_RequiredSecurityPass);
		UpdateNavLayer();
		UpdateSecurityLights();
		UpdateDoorState();
	}

	private void UpdateSecurityLights()
	{
		// Links stay active while powered or destroyed; an unpowered intact door disables them
		// only if it is closed and not forced open, and otherwise leaves them as they are.
		if (Powered || !IsAlive)
		{
			ActivateOffMeshLinks(true);
		}
		else if (!IsOpen && !IsForcedOpen)
		{
			ActivateOffMeshLinks(false);
		}
		// The locked colour shows only when secured, closed and not forced open; the xray tint
		// ignores the forced flag.
		Color color = (IsSecure && !IsOpen && !IsForcedOpen) ? m_LockedLightColor : m_UnLockedLightColor;
		if (m_Xrays != null)
		{
			for (int i = 0; i < m_Xrays.Length; i++)
			{
				m_Xrays[i].SetXrayColor((!IsSecure || IsOpen) ? Color.white : m_LockedLightColor);
			}
		}
		if (m_Lights != null)
		{
			Light[] lights = m_Lights;
			foreach (Light light in lights)
			{
				if ((bool)light)
				{
					light.color = color;
					// Lights are hidden when unpowered or outside the render bubble.
					light.gameObject.SetActive(Powered && m_InRenderBubble);
				}
			}
		}
		if (m_NeonLights != null)
		{
			NeonLight[] neonLights = m_NeonLights;
			foreach (NeonLight neonLight in neonLights)
			{
				if ((bool)neonLight)
				{
					neonLight.Activate(Powered);
					// Neon colour is set only while powered; unpowered neons are just switched
					// off.
					if (Powered)
					{
						if (IsSecure && !IsOpen && !IsForcedOpen)
						{
							neonLight.SetColor(m_LockedLightMaterial);
						}
						else
						{
							neonLight.SetColor(m_UnLockedLightMaterial);
						}
					}
				}
			}
		}
	}

	public void SetPowered(int _flags)
	{
		// Only bit 0 counts: flags 3 powers the door, flags 2 does not.
		bool flag = (_flags & 1) == 1;
		Powered = flag;
		UpdateSecurityLights();
	}

	private void SetOffMeshLinks(bool m_Powered)
	{
		OffMeshLink[] offMeshLinks = GetOffMeshLinks();
		foreach (OffMeshLink offMeshLink in offMeshLinks)
		{
			offMeshLink.activated = m_Powered;
		}
	}

	public bool IsWorking()
	{
		return IsAlive && Powered;
	}

	public void Death()
	{
		// A destroyed door hides its leaf objects, drops its collider and makes a loud danger
		// noise heard by all groups; IsWorking stays false until MSG_Regenerate.
		IsAlive = false;
		SetDoorObjectsActive(false);
		EnablePhysics(false);
		SquadManager.RegisterDestruction(0.3f, base.transform.position);
		AIWorld.Get().AddMessage(Message.CreateMessage(EventMessageType.NOISE_DANGER_LOUD, base.transform, base.transform.position, AIWorld.ms_StandardEnemyHearingRange, 0.7f, Message.AllGroups, Projectile.InSilentVolume(base.transform.position)));
	}

	private void SetDoorObjectsActive(bool active)
	{
		foreach (Transform m_Door in m_Doors)
		{
			if (m_Door != null)
			{
				m_Door.gameObject.SetActive(active);
			}
		}
	}

	public void MSG_Regenerate()
	{
		// Revives the door and reruns the lights and the open decision, since UpdateDoorState does
		// nothing while the door is destroyed.
		IsAlive = true;
		SetDoorObjectsActive(true);
		UpdateSecurityLights();
		UpdateDoorState();
	}

	public bool IsInteractable(AIEntity aie)
	{
		// Only intact, powered, unsecured doors offer a basic interaction; the interaction
		// callbacks below do nothing.
		return IsAlive && !IsSecure && Powered;
	}

	public void InteractionStart(AIEntity aie)
	{
	}

	public void InteractionLogic(AIEntity aie)
	{
	}

	public void InteractionEnd(AIEntity aie)
	{
	}

	public void InteractionCancel(AIEntity aie)
	{
	}

	public bool ShouldFinishInteraction(AIEntity aie)
	{
		return false;
	}

	public void ApplyNonInteractive()
	{
	}

	private void OnSecurityKeyChange(SecurityKey key)
	{
		UpdateSecurity();
	}

	public void UpdateHardwired(bool isHardwired)
	{
		// The argument is not read. Nothing happens on remote clients, while already forced open,
		// or during loading or reset.
		if (SrNetworkManager.RemoteClient || IsForcedOpen || Manager.ptr.IsLoading() || Manager.IsResetting)
		{
			return;
		}
		IsForcedOpen = true;
		// An unpowered door that is already open is not held forced open.
		if (!Powered && IsOpen)
		{
			IsForcedOpen = false;
		}
		// Powered is set to true briefly so UpdateDoorState, which needs a working door, can open
		// it; the real value is then restored and the lights are redrawn with it.
		bool powered = Powered;
		Powered = true;
		UpdateDoorState();
		UpdateSecurityLights();
		Powered = powered;
		UpdateSecurityLights();
		UpdateNavLayer();
		// Unpowered doors drop the forced flag at once; powered ones keep it for 12 seconds. The
		// timer starts only on an active object, since Unity cannot start coroutines on inactive
		// ones.
		if (!Powered)
		{
			IsForcedOpen = false;
		}
		else if (base.gameObject.activeInHierarchy)
		{
			StartCoroutine(ForcedOpenForTimeRoutine(12f));
		}
	}

	public void AssignHardwireable(Hardwireable h)
	{
		m_HardwirePoints.Add(h);
	}

	public List<Hardwireable> GetHardwirePoints()
	{
		return m_HardwirePoints;
	}

	public Hardwireable GetHardwirePoint(Vector3 _pos)
	{
		// Returns the point nearest _pos; when distances are equal, the earlier point wins.
		if (m_HardwirePoints == null || m_HardwirePoints.Count == 0)
		{
			return null;
		}
		if (m_HardwirePoints.Count == 1)
		{
			return m_HardwirePoints[0];
		}
		float magnitude = (m_HardwirePoints[0].transform.position - _pos).magnitude;
		Hardwireable hardwireable = m_HardwirePoints[0];
		for (int i = 1; i < m_HardwirePoints.Count; i++)
		{
			float magnitude2 = (m_HardwirePoints[i].transform.position - _pos).magnitude;
			if (magnitude2 < magnitude)
			{
				hardwireable = m_HardwirePoints[i];
				magnitude = magnitude2;
			}
		}
		return hardwireable;
	}

	private IEnumerator ForcedOpenForTimeRoutine(float forcedTime)
	{
		yield return new WaitForSeconds(forcedTime);
		// Clears the forced flag and reruns the open decision, lights and nav areas so the door
		// can close again.
		IsForcedOpen = false;
		UpdateDoorState();
		UpdateSecurityLights();
		UpdateNavLayer();
	}

	public string GetDescription()
	{
		return TextManager.GetLoc("INFO_DESC_DOOR");
	}

	public string GetSummary()
	{
		return string.Empty;
	}

	public int GetOrderOffset()
	{
		return 0;
	}

	public bool IsManualClose()
	{
		return m_ManualClose;
	}

	public void ChangeRBState(bool _enabled)
	{
		// Leaving the render bubble hides the lights; UpdateSecurityLights reads this flag.
		m_InRenderBubble = _enabled;
		UpdateSecurityLights();
	}

	public void ChangeFogState(bool _enabled)
	{
	}

	public void UpdateState(bool _sound)
	{
		// Needs a SecurityNetwork component on the same object; _sound is not read.
		SetSecurity(GetComponent<SecurityNetwork>().IsSecure());
	}

	public void UpdateTimer()
	{
	}

	public void DoOpenDoor(bool _fastOpen, AIEntity _aiEntity)
	{
		if (m_AudioCueOpen != null)
		{
			SECTR_AudioSystem.Play(m_AudioCueOpen, base.transform.position);
		}
		// An AI entity opening a door it has no right to pass raises a door noise carrying
		// m_OpensForGroups, unless the door is silent.
		if (_aiEntity != null && !HasKeyorIsAllowed(_aiEntity) && !m_SilentDoor)
		{
			AIWorld.Get().AddMessage(Message.CreateMessageCause(EventMessageType.DOOR_NOISE, base.transform, _aiEntity.transform, 15f, 0.3f, m_OpensForGroups));
		}
		if ((bool)m_Anim)
		{
			// Fast opens play the open clip at m_FastOpenSpeed, normal ones at speed 1.
			m_Anim.GetComponent<Animation>()[m_OpenAnim].speed = (_fastOpen ? m_FastOpenSpeed : 1f);
			m_Anim.Play(m_OpenAnim);
		}
		IsOpen = true;
		IsFastOpen = _fastOpen;
		UpdateSecurityLights();
		// The collider is turned off so entities can pass the opening door.
		EnablePhysics(false);
	}

	public void OnDoorStateSynced(DoorState _doorState)
	{
		// Remote clients take the whole state. An open or close change plays the matching
		// transition, and other changes only rerun UpdateSecurity. Flag writes inside these calls
		// are ignored on remote clients, so the received state stands.
		if (!m_DoorState.Equals(_doorState))
		{
			if (DebugOptions.ms_DebugNetEnabled)
			{
				Debug.LogFormat("Door({0}) state changed: {1}", SNID, Utils.FormatDeltaProps(m_DoorState, _doorState));
			}
			bool isOpen = IsOpen;
			m_DoorState = _doorState;
			if (!isOpen && IsOpen)
			{
				// No AI entity is passed, so a synced open never raises a door noise.
				DoOpenDoor(IsFastOpen, null);
			}
			else if (isOpen && !IsOpen)
			{
				DoClose();
			}
			else
			{
				UpdateSecurity();
			}
		}
	}

	public bool HasDefaultState()
	{
		// True while the state still matches DefaultState.
		return m_DoorState.Equals(DefaultState);
	}
}
