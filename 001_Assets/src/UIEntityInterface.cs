/*
 * Keeps a pooled on-screen tracker for one entity in step with that entity's state. Health,
 * energy, shield, armor and timer values arrive through ValueBroadcaster, AI notifications arrive
 * through AIEntity callbacks, and player name or AI controller changes arrive from the network
 * player manager, and these mark the tracker dirty. Marking it dirty while enabled runs
 * UpdateTracker, which shows or fades the tracker according to the ITrackerQuery components found
 * in the children. The tracker is created lazily through the UIManager. Once it reports itself
 * disabled, it is despawned after TrackerRecycleTime seconds unless it is enabled again first.
 */
using System;
using System.Collections;
using System.Linq;
using Assets.Scripts.ui.Tracker;
using Assets.Scripts.Util;
using UnityEngine;

public class UIEntityInterface : MonoBehaviour, IComponentAddedHandler, IVisibility, IRespawnable, ValueListener, ITrackerActivityTimerQuery
{
	//Static variables
	private const float TrackerRecycleTime = 5f;

	//Public
	public bool m_AttachTracker;
	public Vector3 m_TrackerWorldOffset = Vector3.zero;
	public Vector2 m_TrackerScreenOffset = Vector2.zero;
	public bool m_ShowAgentUI;
	public int m_AgentUIPosition;
	public bool m_ShowEnergy;
	public string m_SelectedText = string.Empty;

	private UIManager m_UIManager;
	private EntityTrackerUi m_EntityTrackerUi;
	/// <summary>
	/// These stay -1 until Initialize registers the value listeners in AddValueListeners.
	/// </summary>
	private int m_BroadcastIDHealth = -1;
	private int m_BroadcastIDShield = -1;
	private int m_BroadcastIDEnergy = -1;
	private int m_BroadcastIDArmor = -1;
	/// <summary>
	/// Last received values, kept so ReceiveValueBroadcast can tell a change, and in particular a
	/// decrease, from a repeat.
	/// </summary>
	private float m_Health;
	private float m_Energy;
	private float m_Shield;
	private float m_Armor;
	public bool m_selected;
	protected AIEntity m_AiEntity;
	protected float m_CurrentTimer;
	/// <summary>
	/// Any value other than NONE makes ShouldTrackerBeShown return true unless the target is hidden
	/// or a query vetoes.
	/// </summary>
	protected TimerIcons m_CurrentTimerIcon;
	private int m_BroadcastIDTimer_01 = -1;
	/// <summary>
	/// Starts as an empty array rather than null, so the Any queries answer false before
	/// UpdateTrackerQueryList has run.
	/// </summary>
	protected ITrackerQuery[] m_TrackerQueryList = new ITrackerQuery[] { };
	protected bool m_TargetVisible = true;
	private bool m_TrackerDirty;
	private Action m_DirtyUpdate;
	private bool m_Initialised;
	/// <summary>
	/// Handle of the pending delayed recycle, or null when none is pending.
	/// </summary>
	private Coroutine m_TrackerCleanupRoutine;

	// Properties
	public EntityTrackerUi EntityTrackerUi
	{
		// Creates the tracker on first access, but can still return null when there is no
		// UIManager or creation fails.
		get
		{
			if (m_EntityTrackerUi == null)
				CreateTracker();

			return m_EntityTrackerUi;
		}
	}

	public bool TargetVisible
	{
		get
		{
			// An entity inside a car counts as visible, whatever the visibility callbacks last
			// reported.
			if (m_AiEntity != null && m_AiEntity.m_InCar)
				return true;
			else
				return m_TargetVisible;
		}

		set { m_TargetVisible = value; }
	}

	public Action DirtyUpdate
	{
		get
		{
			return m_DirtyUpdate;
		}
		set
		{
			m_DirtyUpdate = value;
		}
	}

	public bool TrackerDirty
	{
		get
		{
			return m_TrackerDirty;
		}
		set
		{
			// Only a change triggers work, so several dirty marks before an update collapse into
			// one; UpdateTrackerRoutine sets the flag back to false.
			if (m_TrackerDirty != value)
			{
				m_TrackerDirty = value;

				// While disabled the flag just stays set, and OnEnable runs the pending update.
				if (value && isActiveAndEnabled)
					DoTrackerUpdate();
			}
		}
	}

	private void DoTrackerUpdate()
	{
		// Unity cannot start a coroutine on an inactive object, so the update is skipped here and
		// picked up later through the dirty flag.
		if (gameObject.activeInHierarchy)
			StartCoroutine(UpdateTrackerRoutine());
	}

	private void Awake()
	{
		m_AiEntity = GetComponent<AIEntity>();
		m_UIManager = Manager.GetUIManager();
		UID ID = GetComponent<UID>();
		uint uiID = ID.GetID();
	}

	/// <summary>
	/// Routes seven AI notifications to one handler; it is called only from Respawned for respawns
	/// that did not come from the network.
	/// </summary>
	private void RegisterEvents()
	{
		if (m_AiEntity != null)
		{
			m_AiEntity.RegisterEventCallback(AIEventNotification.Scanned, AIEntityEventCallback);
			m_AiEntity.RegisterEventCallback(AIEventNotification.Killed, AIEntityEventCallback);
			m_AiEntity.RegisterEventCallback(AIEventNotification.Bribed, AIEntityEventCallback);
			m_AiEntity.RegisterEventCallback(AIEventNotification.KnockedBack, AIEntityEventCallback);
			m_AiEntity.RegisterEventCallback(AIEventNotification.Stunned, AIEntityEventCallback);
			m_AiEntity.RegisterEventCallback(AIEventNotification.Hijacked, AIEntityEventCallback);
			m_AiEntity.RegisterEventCallback(AIEventNotification.Unhijacked, AIEntityEventCallback);
		}
	}

	/// <summary>
	/// Called from OnDisable; it removes the network listeners that OnEnable added, so each enable
	/// cycle holds exactly one subscription.
	/// </summary>
	private void UnRegisterEvents()
	{
		UnregisterNetworkEventListeners();

		if (m_AiEntity != null)
		{
			m_AiEntity.UnRegisterEventCallback(AIEventNotification.Scanned, AIEntityEventCallback);
			m_AiEntity.UnRegisterEventCallback(AIEventNotification.Killed, AIEntityEventCallback);
			m_AiEntity.UnRegisterEventCallback(AIEventNotification.Bribed, AIEntityEventCallback);
			m_AiEntity.UnRegisterEventCallback(AIEventNotification.KnockedBack, AIEntityEventCallback);
			m_AiEntity.UnRegisterEventCallback(AIEventNotification.Stunned, AIEntityEventCallback);
			m_AiEntity.UnRegisterEventCallback(AIEventNotification.Hijacked, AIEntityEventCallback);
			m_AiEntity.UnRegisterEventCallback(AIEventNotification.Unhijacked, AIEntityEventCallback);
		}
	}

	private void UnregisterNetworkEventListeners()
	{
		INetworkPlayerManager playerManager = Manager.GetNetworkManager().PlayerManager;
		playerManager.PlayerNameChanged -= DirtyTracker;

		INetworkPlayerManager networkPlayerManager = Manager.GetNetworkManager().PlayerManager;
		networkPlayerManager.AiControllerChanged -= DirtyTracker;
	}

	public void Respawned(bool _fromNetwork)
	{
		// Initialize does nothing after its first run, so on later respawns only the update below
		// runs, and it does work only if the tracker is still dirty.
		Initialize();

		if (!_fromNetwork)
			RegisterEvents();

		DoTrackerUpdate();
	}

	private void AIEntityEventCallback(AIEntity _target, AIEventNotification _event)
	{
		// check to see if we should show the tracker
		if (!ShouldTrackerBeShown() && ShowAndFadeTrackerOnAiEvent(_event))
			ShowAndFadeTracker();

		TrackerDirty = true;
	}

	private void OnDestroy()
	{
		// Tracker and network teardown is skipped while the application quits; listener removal
		// runs only in play mode.
		if (!Manager.ApplicationQuitting)
		{
			DeregisterDirtyTrackerQueryListeners();
			RecycleTracker();
			UnregisterNetworkEventListeners();
		}

		if (Application.isPlaying)
		{
			ValueBroadcaster._RemoveListener(m_BroadcastIDTimer_01, this);
			ValueBroadcaster._RemoveListener(m_BroadcastIDHealth, this);
			ValueBroadcaster._RemoveListener(m_BroadcastIDShield, this);
			ValueBroadcaster._RemoveListener(m_BroadcastIDEnergy, this);
			ValueBroadcaster._RemoveListener(m_BroadcastIDArmor, this);
		}
	}

	private void OnDisable()
	{
		if (!Manager.ApplicationQuitting)
		{
			UnRegisterEvents();
			// Despawns the tracker on disable; OnEnable can create a fresh one through
			// ShowTracker.
			RecycleTracker();
		}
	}

	private void RecycleTracker()
	{
		if (m_EntityTrackerUi != null)
		{
			m_EntityTrackerUi.OnTrackerEnabled -= OnTrackerEnabled;
			TrashMan.despawn(m_EntityTrackerUi.gameObject);
			m_EntityTrackerUi = null;
		}
	}

	private void OnEnable()
	{
		if (ShouldTrackerBeShown())
			ShowTracker();

		if (m_TrackerDirty)
			DoTrackerUpdate();

		// Subscribed on every enable and removed on every disable through UnRegisterEvents.
		RegisterNetworkEventListeners();
	}

	private void RegisterNetworkEventListeners()
	{
		INetworkPlayerManager playerManager = Manager.GetNetworkManager().PlayerManager;
		playerManager.PlayerNameChanged += DirtyTracker;

		INetworkPlayerManager networkPlayerManager = Manager.GetNetworkManager().PlayerManager;
		networkPlayerManager.AiControllerChanged += DirtyTracker;
	}

	private void DirtyTracker()
	{
		TrackerDirty = true;
	}

	private void Start()
	{
		StartCoroutine(WaitForGameInProgressRoutine());
	}

	private IEnumerator WaitForGameInProgressRoutine()
	{
		// Initialization waits until Manager.ptr.GameInProgress becomes true.
		yield return this.WaitForBool(() => { return Manager.ptr.GameInProgress; }, true);

		// create tracker
		Initialize();
	}

	public void IOnBecameInvisible()
	{
		m_TargetVisible = false;
		TrackerDirty = true;
	}

	public void IOnBecameVisible()
	{
		m_TargetVisible = true;
		TrackerDirty = true;
	}

	public void Death()
	{
		// Fades only a tracker that is currently active, so dying never creates one.
		if (ShowingTracker())
			FadeTracker();
	}

	private void AddValueListeners(UID uid)
	{
		// Channel names are the UID plus a suffix; an entity with ID 42 listens on "42_SetHealth",
		// and so on.
		m_BroadcastIDHealth = ValueBroadcaster._AddListener(uid.GetID() + "_SetHealth", this);
		m_BroadcastIDEnergy = ValueBroadcaster._AddListener(uid.GetID() + "_SetEnergy", this);
		m_BroadcastIDShield = ValueBroadcaster._AddListener(uid.GetID() + "_SetShield", this);
		m_BroadcastIDArmor = ValueBroadcaster._AddListener(uid.GetID() + "_SetArmor", this);
		m_BroadcastIDTimer_01 = ValueBroadcaster._AddListener(uid.GetID() + "_Timer_01", this);
	}

	public void Initialize()
	{
		// Runs once per component, guarded by m_Initialised.
		if (!m_Initialised)
		{
			m_Initialised = true;
			UID ID = GetComponent<UID>();
			if (ID != null)
				AddValueListeners(ID);

			UpdateTrackerQueryList();

			TrackerDirty = true;
			// UpdateTrackerQueryList has already run an update and cleared the flag, so the setter
			// above triggers a second update; this call then finds the flag clear and does
			// nothing.
			DoTrackerUpdate();
		}
	}

	public void OnMouseOver()
	{
		// Mouse-over flashes the tracker only during a game, when it is not already meant to be
		// shown, when a query asks for it and when no query hides it.
		if (Manager.ptr.GameInProgress &&
			!ShouldTrackerBeShown() &&
			ShowAndFadeTrackerOnMouseOver() && !HideTracker())
			ShowAndFadeTracker();
	}

	private void CreateTracker()
	{
		// Without a UIManager no tracker is made and the EntityTrackerUi getter returns null.
		if (m_UIManager == null)
			return;
		else if (m_EntityTrackerUi == null)
			m_EntityTrackerUi = m_UIManager.CreateEntityTracker(transform, m_TrackerScreenOffset, m_TrackerWorldOffset);
		else
			m_EntityTrackerUi.SetTarget(transform, m_TrackerScreenOffset, m_TrackerWorldOffset);

		if (m_EntityTrackerUi != null)
		{
			// Enables the new tracker according to the current queries, then subscribes to its
			// enable changes; RecycleTracker removes that subscription.
			m_EntityTrackerUi.EnableTracker(ShouldTrackerBeShown(), false);
			TrackerDirty = true;

			m_EntityTrackerUi.OnTrackerEnabled += OnTrackerEnabled;
		}
	}

	private void OnTrackerEnabled(bool trackerEnabled)
	{
		// Re-enabling cancels a pending recycle, and disabling schedules one.
		if (trackerEnabled)
			StopCleanupTrackerRoutine();
		else
			DoTrackerCleanup();
	}

	private void DoTrackerCleanup()
	{
		if (gameObject.activeInHierarchy)
		{
			// Cancels any earlier recycle so only one timer runs.
			StopCleanupTrackerRoutine();

			m_TrackerCleanupRoutine = StartCoroutine(CleanupTrackerRoutine());
		}
	}

	private IEnumerator CleanupTrackerRoutine()
	{
		yield return new WaitForSeconds(TrackerRecycleTime);

		RecycleTracker();

		m_TrackerCleanupRoutine = null;
	}

	private void StopCleanupTrackerRoutine()
	{
		// Unity already stops coroutines on an inactive object, so the stop is issued only while
		// the object is active.
		if (m_TrackerCleanupRoutine != null && gameObject.activeInHierarchy)
			StopCoroutine(m_TrackerCleanupRoutine);

		m_TrackerCleanupRoutine = null;
	}

	private void ShowTracker()
	{
		// Reading EntityTrackerUi here may create the tracker.
		if (Manager.m_UIOn && EntityTrackerUi != null)
			EntityTrackerUi.Show();
	}

	private bool ShowingTracker()
	{
		// Reads the field directly, so asking never creates a tracker.
		return m_EntityTrackerUi != null && m_EntityTrackerUi.gameObject.activeSelf;
	}

	private void ShowAndFadeTracker()
	{
		// Shows the tracker and starts its fade at once, giving a brief flash.
		ShowTracker();

		if (EntityTrackerUi != null)
			EntityTrackerUi.FadeAndDisable();
	}

	public bool TrackerFading()
	{
		return m_EntityTrackerUi != null && m_EntityTrackerUi.TrackerFading();
	}

	private void FadeTracker()
	{
		StopCleanupTrackerRoutine();

		// Uses the creating getter; the callers check ShowingTracker first, so in practice a
		// tracker already exists here.
		EntityTrackerUi.FadeAndDisable();
	}

	/// <summary>
	/// There is no yield before the work, so StartCoroutine runs the update synchronously on the
	/// same frame.
	/// </summary>
	private IEnumerator UpdateTrackerRoutine()
	{
		if (TrackerDirty)
		{
			UpdateTracker();
			TrackerDirty = false;
		}

		yield break;
	}

	/// <summary>
	/// Invisibility and any query's HideTracker veto take priority over an active timer icon;
	/// otherwise the tracker shows if at least one query wants it.
	/// </summary>
	private bool ShouldTrackerBeShown()
	{
		// always hide tracker if the target is not visible
		if (!TargetVisible)
			return false;

		if (m_TrackerQueryList == null)
			return false;

		if (HideTracker())
			return false;

		// always show if there is an icon in the tracker e.g crime tracker
		if (m_CurrentTimerIcon != TimerIcons.NONE)
			return true;

		return m_TrackerQueryList.Any(trackerQuery => { return trackerQuery.ShouldTrackerBeVisible(); });
	}
	

	private bool ShowAndFadeTrackerOnMouseOver()
	{
		if (m_TrackerQueryList == null)
			return false;

		return m_TrackerQueryList.Any(trackerQuery => { return trackerQuery.ShowAndFadeTrackerOnMouseOver(); });
	}

	private bool HideTracker()
	{
		if (m_TrackerQueryList == null)
			return false;

		return m_TrackerQueryList.Any(trackerQuery => { return trackerQuery.HideTracker(); });
	}

	private bool ShowAndFadeTrackerOnStatusChange()
	{
		if (m_TrackerQueryList == null)
			return false;

		if (!TargetVisible)
			return false;

		return m_TrackerQueryList.Any(trackerQuery => { return trackerQuery.ShowAndFadeTrackerOnStatusChange(); });
	}

	private bool ShowAndFadeTrackerOnAiEvent(AIEventNotification aiEvent)
	{
		if (m_TrackerQueryList == null)
			return false;

		if (!TargetVisible)
			return false;

		return m_TrackerQueryList.Any(trackerQuery =>
										{
											return trackerQuery.ShowAndFadeTrackerOnAiEvent(aiEvent);
										});
	}

	protected void UpdateTracker()
	{
		// update tracker
		if (ShouldTrackerBeShown())
			ShowTracker();
		else if (ShowingTracker() && !TrackerFading())
			FadeTracker();

		if (ShowingTracker())
			EntityTrackerUi.DirtyUpdate();

		// forward event
		Utils.SafeInvoke(DirtyUpdate);
	}

	protected bool IsMonitoredValue(int id)
	{
		return id == m_BroadcastIDHealth || id == m_BroadcastIDEnergy || id == m_BroadcastIDShield || id == m_BroadcastIDArmor;
	}

	/// <summary>
	/// Stores the new value and returns the previous one, or -1 for an id that is not monitored.
	/// </summary>
	protected float UpdateValueForId(int id, float val)
	{
		var lastValue = -1.0f;

		if (id == m_BroadcastIDHealth)
		{
			lastValue = m_Health;
			m_Health = val;
		}
		else if (id == m_BroadcastIDShield)
		{
			lastValue = m_Shield;
			m_Shield = val;
		}
		else if (id == m_BroadcastIDEnergy)
		{
			lastValue = m_Energy;
			m_Energy = val;
		}
		else if (id == m_BroadcastIDArmor)
		{
			lastValue = m_Armor;
			m_Armor = val;
		}

		return lastValue;
	}

	/// <summary>
	/// For example, health going from 0.8 to 0.5 is a decrease, so the tracker flashes if it is
	/// hidden and a query wants status-change flashes; going from 0.5 to 0.8 only marks it dirty,
	/// and receiving 0.5 twice does nothing.
	/// </summary>
	public void ReceiveValueBroadcast(float v, int id)
	{
		if (IsMonitoredValue(id))
		{
			var lastValue = UpdateValueForId(id, v);

			if (lastValue != v)
			{
				if (lastValue > v && !ShouldTrackerBeShown() && ShowAndFadeTrackerOnStatusChange())
					ShowAndFadeTracker();

				TrackerDirty = true;
			}
		}
	}

	/// <summary>
	/// The int, string and bool broadcasts mark the tracker dirty regardless of id or value.
	/// </summary>
	public void ReceiveValueBroadcast(int v, int id)
	{
		TrackerDirty = true;
	}

	public void ReceiveValueBroadcast(string v, int id)
	{
		TrackerDirty = true;
	}

	public void ReceiveValueBroadcast(bool v, int id)
	{
		TrackerDirty = true;
	}

	public void SetSelected(bool selected)
	{
		// The tracker is marked dirty only on a real change.
		if (m_selected != selected)
		{
			m_selected = selected;
			TrackerDirty = true;
		}
	}

	public void SetWanted(float _wanted)
	{
	}

	/// <summary>
	/// Icon numbers for SetIcon besides the 0 and 1 that the cover combat state passes.
	/// </summary>
	public static class IconState
	{
		public const int arrest = 2;
	}

	public void SetIcon(int _icon)
	{
	}

	/// <summary>
	/// The timer value is always stored, but the icon is adopted only while the timer is strictly
	/// between 0 and 1 and differs from the current icon. For example, (0.5, X) adopts X and marks
	/// the tracker dirty, while (1, X) only stores the value.
	/// </summary>
	public void SetTimer(float timer, TimerIcons _icon)
	{
		m_CurrentTimer = timer;

		if (timer > 0 && timer < 1 && m_CurrentTimerIcon != _icon)
		{
			m_CurrentTimerIcon = _icon;
			TrackerDirty = true;
		}
	}

	public void ClearTimer()
	{
		// Resetting to NONE ends the forced visibility that an icon gives in ShouldTrackerBeShown.
		m_CurrentTimer = 0;
		m_CurrentTimerIcon = TimerIcons.NONE;
		TrackerDirty = true;
	}

	public void ComponentAdded<T>(T component, GameObject target)
	{
		// Any added component may carry an ITrackerQuery, so the list is rebuilt.
		UpdateTrackerQueryList();
	}

	private void DeregisterDirtyTrackerQueryListeners()
	{
		if (m_TrackerQueryList != null)
		{
			foreach (var query in m_TrackerQueryList)
			{
				if (query != null)
					query.TrackerDirty -= TrackerQueryOnTrackerDirty;
			}
		}
	}

	private void UpdateTrackerQueryList()
	{
		// Drops the old subscriptions first, so a query that is found again is not subscribed
		// twice.
		DeregisterDirtyTrackerQueryListeners();

		m_TrackerQueryList = gameObject.GetInterfacesInChildren<ITrackerQuery>(false, false);

		foreach (var query in m_TrackerQueryList)
			query.TrackerDirty += TrackerQueryOnTrackerDirty;

		// The new query set may change visibility, so an update is requested.
		TrackerDirty = true;
	}

	private void TrackerQueryOnTrackerDirty(object sender, EventArgs eventArgs)
	{
		TrackerDirty = true;
	}

	public Sprite GetActivityTimerIconSprite()
	{
		return Manager.GetUIManager().GetTimerTrackerSprite(m_CurrentTimerIcon);
	}

	public float GetActivityProgress()
	{
		return m_CurrentTimer;
	}
}
