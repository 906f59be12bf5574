/*
 * Runs a security camera that sweeps its viewer left and right, watches AI entities reported to it
 * through world messages, and escalates through the CCTVState machine from idle to suspicious,
 * callingReinforcements and alarmed, with stunned, dead and switchingBackOn for power, damage and
 * recovery. HandleMessage passes candidates through HandleTrespasser and CheckTarget into
 * m_Targets. Each Update then runs Logic, which advances the shared pivot clock and the per-state
 * timers; SuspiciousLogic re-scores targets through UpdateSuspicion and HasLOS. Every state change
 * goes through SetState: a non-remote peer sends it over the network RPC when a NetworkGameManager
 * exists and otherwise applies DoSetState locally, while a remote client applies it only when
 * forced. A static list of live cameras lets NetworkBroadcastCCTVCameraStates resend target lists
 * and states.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

using Assets.Scripts.ui.Tracker;


/// <summary>
/// Implements the stun, message, callback, save and tracker interfaces so other systems can drive
/// the camera; its own logic runs from Update, and it does nothing while unpowered or hacked.
/// </summary>
public class CctvCamera : MonoBehaviour, IStunable, IMessageHandler, ICallback, IRenderBubble, ILoadSave, ITrackerActivityTimerQuery, ITrackerQuery
{
    #region State
    /// <summary>
    /// Seconds spent in callingReinforcements before the camera goes alarmed, scaled by
    /// m_CallingReinforcementsTimeMultiplier.
    /// </summary>
    private float m_CallingReinforcementsTime = 3.5f;
    /// <summary>
    /// Set from the district's reinforcement bonus on entering callingReinforcements; with a value
    /// of 1.2 the wait becomes 3.5 * 1.2 = 4.2 seconds.
    /// </summary>
    private float m_CallingReinforcementsTimeMultiplier = 1;
    /// <summary>
    /// The suspicious timer must reach this many seconds, after scaling by the compound and
    /// district multipliers, before the camera calls reinforcements.
    /// </summary>
    private float m_SuspiciousTime = 2f;
    /// <summary>
    /// Delay handed to CallbackManager on entering alarmed; when it fires, Callback moves the
    /// camera to switchingBackOn.
    /// </summary>
    private float m_TimeToStayAlarmed = 35f;

    [Range(0, 1)]
    public float m_PivotOffsetPercent;    // 0 -> 1, 0.25 will be half through the pivot time, half through the return time

    /// <summary>
    /// Starting interval between light toggles while calling reinforcements; each toggle then
    /// shrinks the interval by 10%.
    /// </summary>
    private float m_FlashTimeMax = 0.5f;
    private float m_CurrentFlashTime = 0.5f;
    private float m_FlashTimer;
    private bool m_CurrentFlashStateOn = true;

    /// <summary>
    /// Rate at which a target's stored suspicion decays. A stored value of 60 drops below the 50
    /// cut-off after 10 / 16 = 0.625 seconds of decay.
    /// </summary>
    private float m_IndividualSuspicionLossPerSecond = 16;
    /// <summary>
    /// Change of m_Timer over the last SuspiciousLogic call; its sign picks the rising, stalled or
    /// depleting tracker icon.
    /// </summary>
    private float m_SuspicionDiff;

    /// <summary>
    /// Half-angle of the view cone in degrees; the spotlight is given twice this value as its full
    /// spot angle.
    /// </summary>
    public float m_FOV = 45;

    /// <summary>
    /// Maximum sight distance; HasLOS rejects anything farther from the viewer than this.
    /// </summary>
    public float m_Range = 20;
    /// <summary>
    /// With the default FOV of 45 the cone used for sight checks is 45 * 0.92 = 41.4 degrees.
    /// </summary>
    private float m_FOVReduction = 0.92f; // helps stop them pointing at someone because half their gizmo is in cone

    /// <summary>
    /// At full lock-on the cone narrows to m_FOV times this, so 45 becomes 22.5 degrees.
    /// </summary>
    private float m_TargetFOVMultiplier = 0.5f; // 0.5 targetted FOV get's closer to the centre

    /// <summary>
    /// Beam x-scale at full lock-on; SetFOV blends from the idle scale toward this.
    /// </summary>
    private float m_BeamMinScale = 4;

    /// <summary>
    /// Position within the sweep cycle, always in the range 0 to m_PivotTime after
    /// UpdatePivotTimer.
    /// </summary>
    private float m_PivotTimer;

    [Tooltip("Stops the call for reinforcements")]
    public bool m_CanCallReinforcements = true;
    #endregion

    #region Components
    public Transform m_CameraViewer;    // X & Z rotation (called by SRs in banks as Body)
    public Transform m_Pitch;    // Y rotation

    public Light m_SpotLight;
    public Light m_PointLight;
    public MeshRenderer m_LightBeams;

    /// <summary>
    /// Beam x-scale captured once in InitSettings so SetFOV can return to it.
    /// </summary>
    private float m_BeamIdleScale;

    /// <summary>
    /// Stays -1 until InitSettings resolves the broadcaster slot that UpdateUI writes into.
    /// </summary>
    private int m_BroadcastIDTimer_01 = -1;
    /// <summary>
    /// Current view half-angle, blended by SetFOV between m_FOV and the narrowed lock-on value.
    /// </summary>
    private float m_CurrentFOV;

    private LensFlare m_LensFlare;
    /// <summary>
    /// Position of the last target still at or above 50 suspicion in SuspiciousLogic; PivotLogic
    /// aims at it while locked on.
    /// </summary>
    private Vector3 m_LastTargetPos;

    public bool m_PivotOffsetRandomise = true;    // have cameras move at a randomised offset on their pivot

    #endregion

    #region Aim

    public float m_CameraPitch = 20;      // pitch that allows camera to see slightly behind it

    /// <summary>
    /// Seconds for one full sweep; the sine in PivotLogic covers a whole period, going out to
    /// +m_PivotAngle and back through -m_PivotAngle.
    /// </summary>
    private float m_PivotTime = 12;
    public float m_PivotAngle = 30;   // X & Z look
    /// <summary>
    /// Largest angle the viewer may turn off its base forward while locked on. With the defaults it
    /// is 30 + (45 - 22.5) * 0.5 = 41.25 degrees.
    /// </summary>
    private float m_TargetedPivotAngle;

    /// <summary>
    /// Seconds of having targets needed to reach full lock-on; m_CameraLockOnTimer rises at 1 per
    /// second and falls at 0.3 per second.
    /// </summary>
    private float m_CameraLockOnTime = 1.0f;
    private float m_CameraLockOnTimer;
    /// <summary>
    /// Clamped direction toward the last target, recomputed each frame in PivotLogic.
    /// </summary>
    private Vector3 m_DesiredLockOnVector;
    /// <summary>
    /// Smoothed copy of m_DesiredLockOnVector that the sweep direction is blended toward.
    /// </summary>
    private Vector3 m_LockOnVector;
    #endregion

    #region Misc

	private bool	m_IsPowered = true;
	private bool	m_IsHacked;
	
	/// <summary>
	/// Inspector default only; Start replaces it with the group of the compound area the camera
	/// stands in.
	/// </summary>
	public GroupID	m_Group = GroupID.Corporate;
	private Compound	m_Compound;
	private PowerNetwork	m_PowerNetwork;
	/// <summary>
	/// Radius passed to SquadManager when the alarm requests squads.
	/// </summary>
	private float	m_RequestHelpRange = 50;
	private Health	m_Health;
	
	/// <summary>
	/// Entities this camera is tracking; each entry registers NotifyDeath on its entity and must
	/// unregister it when removed.
	/// </summary>
	private List<SuspicionTarget> m_Targets = new List<SuspicionTarget>();
    /// <summary>
    /// Ground point 4 units in front of the camera, fixed in InitSettings, where alarm squads are
    /// sent.
    /// </summary>
    private Vector3 m_ReinforcementsPos;

    private UID m_UID;
    #endregion

    #region BreakableProp
    private GameObject m_Working;
    private GameObject m_Destroyed;
    private BreakableProp m_BreakableProp;
    #endregion

    /// <summary>
    /// Spotlight colour read at init and restored on idle and on switching back on.
    /// </summary>
    private Color m_IdleColor;
	private Color m_LightBeamIdleColor;
	private float m_Timer;
	private CCTVState m_State;
    /// <summary>
    /// True once lock-on reached 1, so PivotLogic stops calling SetFOV until lock-on drops again.
    /// </summary>
    private bool m_ppIsOne;
    /// <summary>
    /// Last percentage broadcast by UpdateUI; a new value is broadcast only when it differs.
    /// </summary>
    private float m_PrevP;

    private SECTR_AudioCueInstance m_AlarmLoop;
    private SECTR_AudioCueInstance m_LastPeriodicAudio;
    /// <summary>
    /// Static, so the general tannoy cooldown is shared by every camera rather than tracked per
    /// camera.
    /// </summary>
    private static float m_LastAnnounce = 0;

    public enum CCTVState
	{
		idle,
		suspicious,
		callingReinforcements,
		alarmed,
		stunned,
		dead,
		switchingBackOn,
	}

    /// <summary>
    /// Host-side resync for every registered camera: pushes each target list, then sends the state
    /// only for cameras that have targets. UpdateNetworkTargetList does nothing on a remote client.
    /// </summary>
    public static void NetworkBroadcastCCTVCameraStates()
    {
        foreach (CctvCamera i in m_CCTVCameras)
        {
            i.UpdateNetworkTargetList();
            if (i.m_Targets.Count > 0)
            {
                NetworkGameManager.Get().CallRpcCCTVSetState(i.m_UID.GetSUID(), i.m_State);
            }
        }
    }

    /// <summary>
    /// Node in the progression manager's per-district camera list; Death detaches it and
    /// MSG_Regenerate re-adds it when it is detached.
    /// </summary>
    public LinkedListNode<CctvCamera> m_CameraLLNode;

    /// <summary>
    /// Time.time at the previous Update; Update derives its own delta from it instead of using
    /// Time.deltaTime.
    /// </summary>
    private float m_PrevUpdateTime;
    public District m_District;
    /// <summary>
    /// Viewer position cached once in InitSettings; sight, aim and gizmo maths all use this cached
    /// value.
    /// </summary>
    private Vector3 m_CameraViewerPos;
    private Stunable m_Stunable;

    /// <summary>
    /// Registry filled in Awake and emptied in OnDestroy, iterated by
    /// NetworkBroadcastCCTVCameraStates.
    /// </summary>
    private static List<CctvCamera> m_CCTVCameras = new List<CctvCamera>();

    /// <summary>
    /// Looks up the Stunable and PowerNetwork lazily when missing, and reports stunned when either
    /// one says so.
    /// </summary>
    private bool IsStunned
    {
        get 
        {
            // Unity's overloaded equality makes a destroyed component compare equal to null, so
            // this reports not stunned for a destroyed camera.
            if ((this == null) || (transform == null) || (gameObject == null))
            {
                VelleZo.LogErrorSQL(" wtf CCTV Camera isStunned, but this is null or transform is null " + this + " trans " + transform + " go " + gameObject);
                return false; 
            }

            if (m_Stunable == null)
            { 
                 m_Stunable = this.GetComponent<Stunable>();
            }
            if (m_PowerNetwork == null)
            {
                m_PowerNetwork = GetComponent<PowerNetwork>();
            }
            return ((m_Stunable != null) && (m_Stunable.IsStunned)) || ((m_PowerNetwork != null) && (m_PowerNetwork.IsStunned));
        }
    }

    /// <summary>
    /// Reads the Health fetched in InitSettings, so it needs InitSettings to have run; UpdateState
    /// calls InitSettings first.
    /// </summary>
    private bool IsAlive
    {
        get { return m_Health.is_alive; }
    }

    public CCTVState State
    {
        get
        {
            return m_State;
        }
    }

#region ITargetable
    /// <summary>
    /// Uses Unity's null comparison, so it returns true once the component has been destroyed.
    /// </summary>
    public bool IsDestroyed()
    {
        if (this == null)
        {   
            return true;
        }
        return false;
    }

    public bool IsDeaf()
    {
        return true;
    }
#endregion

    private bool m_Init;
    private bool m_RBEnabled = true;
    private bool m_FogEnabled = true;

    /// <summary>
    /// Ignores repeat values. On a server the component's enabled flag follows the fog flag rather
    /// than the new value; elsewhere it follows the new value. Only the visual matching the broken
    /// flag is toggled: working visuals when intact, broken visuals when broken.
    /// </summary>
    public void ChangeRBState(bool _enabled)
    {
        if (m_RBEnabled == _enabled)
        {
            return;
        }
        m_RBEnabled = _enabled;

        if (UnityEngine.Networking.NetworkServer.active)
        {
            this.enabled = m_FogEnabled;
        }
        else
	    {
            this.enabled = _enabled;
	    }

        if (m_Working != null && (m_BreakableProp.m_IsBroken == false))
        {
            m_Working.SetActive(_enabled);
        }

        if (m_Destroyed != null && (m_BreakableProp.m_IsBroken == true))
        {
            m_Destroyed.SetActive(_enabled);
        }
    }

    /// <summary>
    /// Same as ChangeRBState for the visuals, but enabled always follows the fog flag.
    /// UpdateActiveState also reads m_FogEnabled, so fogged cameras keep their lights off.
    /// </summary>
    public void ChangeFogState(bool _enabled)
    {
        if (m_FogEnabled == _enabled)
        {
            return;
        }

        m_FogEnabled = _enabled;

        if (m_Working != null && (m_BreakableProp.m_IsBroken == false))
        {
            m_Working.SetActive(_enabled);
        }

        if (m_Destroyed != null && (m_BreakableProp.m_IsBroken == true))
        {
            m_Destroyed.SetActive(_enabled);
        }

        this.enabled = _enabled;
    }
                
#region cctv camera save info
    /// <summary>
    /// Save container for one camera's fields, with a nested list of saved suspicion targets.
    /// </summary>
    public class SaveStateCCTVCamera : SaveComponentBase
    {
        public Vector3 m_LastTargetPos;
        public bool m_IsPowered;
        public bool m_IsHacked;
        public bool m_IsStunned;

        public CCTVState m_State;

        public float m_StunnedTimer;
        public float m_TargetedPivotAngle;
        public float m_CameraLockOnTimer;
        public Vector3 m_DesiredLockOnVector;
        public Vector3 m_LockOnVector;
        public Vector3 m_CopyLocalScale;
        public float m_Timer;
        public float m_CurrentFOV;
        public float m_PivotTimer;
        public List<SuspicionTargetSave> m_Targets = new List<SuspicionTargetSave>();

        public SaveStateCCTVCamera()
        { }

        public SaveStateCCTVCamera(CctvCamera parent)
        {

        }
    }

    /// <summary>
    /// Empties the target list on load.
    /// </summary>
    public void FromSave(SaveComponentBase _saved) 
    {
        m_Targets.Clear();
    }

    public SaveComponentBase CreateSave()
    {
        SaveStateCCTVCamera save = new SaveStateCCTVCamera(this);
        return save;
    }

    /// <summary>
    /// One tracked entity. Its starting suspicion is read against GroupID.Corporate;
    /// UpdateSuspicion later reads it against the camera's own group.
    /// </summary>
    public class SuspicionTarget
    {
        public Transform m_Transform;
        public float m_SuspicionValue;
        public AIEntity m_AIEntity;
        public bool m_LosingSuspicion;
        public string m_DebugName;

        public SuspicionTarget(AIEntity aie)
        {
            m_AIEntity = aie;
            m_Transform = aie.transform;
            m_SuspicionValue = aie.GetSuspicion(GroupID.Corporate);
            m_DebugName = aie.name;
        }
    }

    /// <summary>
    /// Saved form of a target, keyed by the entity's UID id.
    /// </summary>
    public class SuspicionTargetSave
    {
        public uint m_TargetID;
        public float m_SuspicionValue;
        public bool m_LosingSuspicion;
        public SuspicionTargetSave()
        { }

        public SuspicionTargetSave(SuspicionTarget st)
        {
            // An entity without a UID is stored as id 0 with its suspicion fields left at their
            // defaults.
            if (st.m_AIEntity.GetComponent<UID>() == null)
            {
                m_TargetID = 0;
                return;
            }
            m_TargetID = st.m_AIEntity.GetComponent<UID>().GetID();
            m_SuspicionValue = st.m_SuspicionValue;
            m_LosingSuspicion = st.m_LosingSuspicion;
        }

        /// <summary>
        /// Rebuilds a target through AIWorld's UID lookup and returns null when the UID or its
        /// AIEntity cannot be found, so callers must skip nulls.
        /// </summary>
        public SuspicionTarget FromSave()
        {
            UID targetUID = AIWorld.Get().GetUID(m_TargetID);
            if (targetUID == null)
            { return null; }
            AIEntity ai = targetUID.GetComponent<AIEntity>();
            if (ai == null)
            {
                Debug.LogError(" CCTV camera failed to find AIEntity in target " + targetUID + " targetID " + m_TargetID);
                return null;
            }
            var newST = new SuspicionTarget(ai);
            newST.m_SuspicionValue = m_SuspicionValue;
            newST.m_LosingSuspicion = m_LosingSuspicion;
            return newST;
        }
    }

    /// <summary>
    /// Writes to the persistent debug page only when debugging is enabled.
    /// </summary>
    public void Log(string _str, int _lvl = 0)
    {
        if (DebugOptions.ms_DebugEnabled == false)
        { return; }
        DEBUG_text.SetText(DebugPage.Persistent, this.transform, _str, false, _lvl);
    }

    public bool CanReplaceTask(float newTask, bool _checkRecent)
    {
        return true;
    }

    public bool ValidGroupMask(int _mask)
    {
        return true;
    }

#endregion

	/// <summary>
	/// Registers in the static camera list before InitSettings, so the host resync sees the camera
	/// from its first frame.
	/// </summary>
	private void Awake() 
	{
        m_CCTVCameras.Add(this);
        InitSettings();
	}

    /// <summary>
    /// The m_Init flag makes the body run only once, so DoSetState, SetFOV and UpdateState can call
    /// it freely. It needs a UID, both lights, the light beams, a LensFlare and a viewer to be
    /// present.
    /// </summary>
    private void InitSettings()
    {
        if (m_Init == false)
        {
            m_Init = true;

            m_Stunable = GetComponent<Stunable>();
            if (m_Stunable != null)
            {
                // Stun changes route through UpdateState, which picks stunned or switchingBackOn.
                m_Stunable.OnStunnedChange += OnStunnedChange;
            }

            m_PowerNetwork = GetComponent<PowerNetwork>();
            m_Health = GetComponent<Health>();
            m_BreakableProp = GetComponent<BreakableProp>();

            m_UID = GetComponent<UID>();
            string str = m_UID.GetID().ToString();
            // The broadcaster slot is keyed by the camera's UID id plus a suffix, so each camera
            // writes to its own value.
            m_BroadcastIDTimer_01 = ValueBroadcaster.GetIDIndex(str + "_Timer_01");

            // Doubled because m_FOV is a half-angle and the spotlight takes the full cone.
            m_SpotLight.spotAngle = m_FOV * 2;
            m_DesiredLockOnVector = transform.forward;
            m_LockOnVector = m_DesiredLockOnVector;

            m_CurrentFOV = m_FOV;

			m_LightBeams.gameObject.SetActive(true);
			m_LightBeams.GetComponent<Renderer>().enabled = true;
			// Colours from before any state change, reused by SetStateIdle and
			// SetStateSwitchingBackOn.
			m_LightBeamIdleColor = m_LightBeams.sharedMaterial.GetColor("_TintColor");
			m_IdleColor	= m_SpotLight.color;

            m_LensFlare = m_SpotLight.GetComponent<LensFlare>();

            m_BeamIdleScale = m_LightBeams.transform.localScale.x;

            if (m_PivotOffsetRandomise)
            {
                m_PivotOffsetPercent = GetRandomPivotOffset();
            }

            // Widens the sweep limit by half the width the cone loses when it narrows, so a
            // locked-on camera can still reach targets near the edge of its idle view.
            m_TargetedPivotAngle = m_PivotAngle + (m_FOV - (m_FOV * m_TargetFOVMultiplier)) * 0.5f;

            m_CameraViewerPos = m_CameraViewer.position;
            // Paired with the unsubscribe in OnDestroy.
            SaveGame.OnReset += OnReset;

            m_ReinforcementsPos = SrUtils.GetGroundPoint(transform.position + transform.forward * 4.0f);
        }
    }

    /// <summary>
    /// Derives the offset from the SUID instead of a random number, so the same SUID always yields
    /// the same offset. The factor is 33.333 * 0.11 = 3.66663; SUID 5 gives 18.33315, whose
    /// fractional part is 0.33315. Clamp01 only matters if the remainder is negative.
    /// </summary>
    private float GetRandomPivotOffset()
    {
        return Mathf.Clamp01((m_UID.GetSUID() * 33.333f * 0.11f) % 1.0f);
    }
    /// <summary>
    /// Undoes both registrations made in Awake and InitSettings.
    /// </summary>
    private void OnDestroy()
		{
        SaveGame.OnReset -= OnReset;
        m_CCTVCameras.Remove(this);
    }

    /// <summary>
    /// Needs BreakableProp to have its working and broken visuals, because both are read without
    /// null checks.
    /// </summary>
    void Start()
	{
        if (m_BreakableProp != null)
        {
            m_Working = m_BreakableProp.m_working_visuals.gameObject;
            m_Destroyed = m_BreakableProp.m_broken_visuals.gameObject;
        }

        m_District = TileMap.Get().GetDistrict(transform.position);
        CompoundArea currZone = TileMap.Get().GetCompoundArea(transform.position);
        // Outside any compound area the group keeps its inspector value and m_Compound stays null.
        if (currZone != null)
        {
            m_Group = currZone.GetGroup();
            m_Compound = currZone.GetParent();
        }
        else
        {
            Debug.LogError("CCTV cameras being initialised without compounds." + Utils.fullname(transform));
        }

        // Makes the camera receive world messages through HandleMessage.
        AIWorld.Get().AddMessageHandler(this, 0);

        // General announcements play only on tiles that are not secure.
        if (TileMap.Get().IsTileSecure(transform.position) == false)
        {
            StartCoroutine(PeriodicTannoy());
        }
    }

    /// <summary>
    /// Loops forever, waiting 60 to 120 seconds between attempts; only StopAllCoroutines in
    /// StopAudio ends it.
    /// </summary>
    public IEnumerator PeriodicTannoy()
        {
        yield return new WaitForSeconds(60.0f + (UnityEngine.Random.value * 60.0f));

        while (true)
        {
            if ((m_IsPowered == true) && (this.IsStunned == false) && (this.enabled == true))
            {
                // Compares against the static last announce time, so a nearby camera's
                // announcement holds this one back too.
                if ((Time.timeSinceLevelLoad - m_LastAnnounce) > AudioManager.Get().m_CCTVTannoyGeneralTimeMin)
                {
                    SECTR_AudioSystem.Play(AudioManager.Get().m_CCTVTannoyGeneral, transform, Vector3.zero, false);
                    m_LastAnnounce = Time.timeSinceLevelLoad;
                }
            }

            yield return new WaitForSeconds(60.0f + (UnityEngine.Random.value * 60.0f));
                }
            }

	///////////////
	//  TARGETS  //
	///////////////

	private int GetTargetIndex(Transform t)
	{	
		// Linear search matched by transform; returns -1 when absent.
		for (int i = 0; i < m_Targets.Count; ++i)
		{
			if (m_Targets[i].m_Transform == t)
			{
				return i;
			}
		}
		return -1;
	}

	private bool HasTarget(Transform t)
	{
		return GetTargetIndex(t) >= 0;	
	}

	/// <summary>
	/// Only a non-remote peer adds targets and pushes the new list; remote clients get their lists
	/// from UpdateTargetListFromNetwork.
	/// </summary>
	private void AddTarget(AIEntity aie)
	{
        if (SrNetworkManager.RemoteClient == false)
        {
            if (HasTarget(aie.transform) == false)
            {
                DoAddTarget(aie);
                UpdateNetworkTargetList();
            }
        }
    }

    /// <summary>
    /// Shared by host adds and network syncs. Registers NotifyDeath for both kill and despawn so a
    /// dead entity leaves the list. On a remote client the idle-to-suspicious SetState has no
    /// effect unless forced, so the state arrives by RPC instead.
    /// </summary>
    private void DoAddTarget(AIEntity aie)
    {
        if (HasTarget(aie.transform) == false)
        {
            aie.RegisterEventCallback(AIEventNotification.Killed, NotifyDeath);
            aie.RegisterEventCallback(AIEventNotification.Despawn, NotifyDeath);
            m_Targets.Add(new SuspicionTarget(aie));
            if (m_State == CCTVState.idle)
            {
                SetState(CCTVState.suspicious);
            }
        }
    }

    /// <summary>
    /// Sends network ids in list order, with 0 for an entry whose entity or UID is missing, and
    /// skips sending when no NetworkGameManager exists.
    /// </summary>
    private void UpdateNetworkTargetList()
    {
        if (SrNetworkManager.RemoteClient == false)
        {
            uint [] uids = new uint[m_Targets.Count];
            for (int i = 0; i < m_Targets.Count; ++i)
            {
                if ((m_Targets[i].m_AIEntity == null) || (m_Targets[i].m_AIEntity.m_UID == null))
                {
                    uids[i] = 0;
                }
                else
                {
                    uids[i] = m_Targets[i].m_AIEntity.m_UID.GetNID();
                }
            }

            if (NetworkGameManager.Get())
            {
                NetworkGameManager.Get().CallRpcCCTVUpdateTargets(m_UID.GetSUID(), uids);
            }
        }
    }

    /// <summary>
    /// Client-side reconcile: first drops every tracked entity that is absent from the incoming
    /// list, then adds every incoming one; DoAddTarget skips entities already tracked.
    /// </summary>
    public void UpdateTargetListFromNetwork(List<AIEntity> targets)
    {
        if (targets == null)
        {
            Debug.LogError("CCTV NULL: Somehow targets is null.");
            return;
        }
        // Removals are collected first because DoRemoveTarget edits m_Targets, which cannot change
        // while the foreach runs over it.
        List<AIEntity> removed = new List<AIEntity>();
        if (m_Targets != null)
        {
            foreach (SuspicionTarget st in m_Targets)
            {
                if (st != null)
                {
                    if (st.m_AIEntity != null)
                    {
                        if (targets.Contains(st.m_AIEntity) == false)
                        {
                            removed.Add(st.m_AIEntity);
                        }
                    }
                    else
                    {
                        Debug.LogError("CCTV NULL: Somehow st.m_AIEntity is null.");
                    }
                }
                else
                {
                    Debug.LogError("CCTV NULL: Somehow SuspicionTarget is null.");
                }
            }
        }
        else
        {
            Debug.LogError("CCTV NULL: Somehow m_Targets is null.");
        }

        foreach (AIEntity aie in removed)
        {
            if (aie != null)
            {
                DoRemoveTarget(aie.transform);
            }
            else
            {
                Debug.LogError("CCTV NULL: Somehow aie to remove is null.");
            }
        }

        foreach (AIEntity aie in targets)
        {
            if (aie != null)
            {
                DoAddTarget(aie);
            }
            else
            {
                Debug.LogError("CCTV NULL: Somehow aie to add is null.");
            }
        }
    }

    /// <summary>
    /// Unregisters only callbacks that are still registered, empties the list and pushes the empty
    /// list to peers.
    /// </summary>
    private void RemoveAllTargets()
	{
        foreach (SuspicionTarget st in m_Targets)
        {
            if (st != null)
            {
                if (st.m_AIEntity != null)
                {
                    if (st.m_AIEntity.IsEventCallbackRegistered(AIEventNotification.Killed, NotifyDeath) == true)
                    {
                        st.m_AIEntity.UnRegisterEventCallback(AIEventNotification.Killed, NotifyDeath);
                    }

                    if (st.m_AIEntity.IsEventCallbackRegistered(AIEventNotification.Despawn, NotifyDeath) == true)
                    {
                        st.m_AIEntity.UnRegisterEventCallback(AIEventNotification.Despawn, NotifyDeath);
                    }
                }
            }
        }
        m_Targets.Clear();
        UpdateNetworkTargetList();
    }

    /// <summary>
    /// Host-only; the update is sent only when an entry was actually removed.
    /// </summary>
    private void RemoveTarget(Transform t)
    {
        if (SrNetworkManager.RemoteClient == false)
    {
        if (DoRemoveTarget(t) == true)
        {
            UpdateNetworkTargetList();
        }
    }
}
    /// <summary>
    /// Returns whether the transform was tracked; assumes the found entry still has its AIEntity.
    /// </summary>
    private bool DoRemoveTarget(Transform t)
    {
        bool removed = false;
        int index = GetTargetIndex(t);
        if (index >= 0)
        {
            if (m_Targets[index].m_AIEntity.IsEventCallbackRegistered(AIEventNotification.Killed, NotifyDeath) == true)
            {
                m_Targets[index].m_AIEntity.UnRegisterEventCallback(AIEventNotification.Killed, NotifyDeath);
            }
            if (m_Targets[index].m_AIEntity.IsEventCallbackRegistered(AIEventNotification.Despawn, NotifyDeath) == true)
            {
                m_Targets[index].m_AIEntity.UnRegisterEventCallback(AIEventNotification.Despawn, NotifyDeath);
            }
            m_Targets.RemoveAt(index);
            removed = true;
        }
        return removed;
    }

	/// <summary>
	/// Admission test for a new target: it needs a UID whose looks-like group is not allied to the
	/// camera, an AIEntity that is not ignored, is visible and not cloaked, suspicion of at least
	/// 50 against the camera's group, and line of sight. 0.017453292 converts degrees to radians,
	/// so 41.4 degrees becomes about 0.7226.
	/// </summary>
	private bool CheckTarget(Transform t)
	{
		UID uid = null;
        if (t != null)
        {
            uid = t.gameObject.GetComponent<UID>();
            if (uid != null)
            {
                if (FactionManager.Get().IsAlly(m_Group, uid.m_GroupLooksLike, null) == false)
                {
                    AIEntity aie = t.gameObject.GetComponent<AIEntity>();
                    if ((uid != null) && (aie != null) && (aie.m_IgnoreMe == false))
                    {
                        if (aie.m_IsVisible == true)
                        {
                            if (uid.m_IsCloaked == false)
                            {
                                if (aie.GetSuspicion(m_Group) >= 50)
                                {
                                    return HasLOS(t, m_Range, 0.017453292f * (m_CurrentFOV * m_FOVReduction));
                                }
                            }
                        }
                    }
                }
                else
                {
                    if (DebugOptions.ms_DebugEnabled)
                    {
                        Log("Is ally  " + Utils.fullname(t));
                    }
                }
            }
        }
        return false;
	}

	/// <summary>
	/// Returns and stores the target's suspicion. It adopts a fresh reading only when the reading
	/// is at least the stored value and the target is not ignored, is conscious and is in sight;
	/// otherwise the stored value decays at 16 per second. An entity with no animator, one with its
	/// hands up and one allied to the camera all drop to 0.
	/// </summary>
	private float UpdateSuspicion(SuspicionTarget t)
	{
        if (t.m_AIEntity.m_Animator == null)
        {
            t.m_SuspicionValue = 0;
            return 0;
        }
        if (FactionManager.Get().IsAlly(t.m_AIEntity.m_UID.m_GroupLooksLike, m_Group, null) == false)
        {
		    float temp = t.m_AIEntity.GetSuspicion(m_Group);

            if (t.m_AIEntity.GetAnimValueBool(AIEntity.m_APSubmit) == true)
            {   // AI with their hands up aren't suspicious
                t.m_SuspicionValue = 0;
            }
            else
            {
            bool LOS = HasLOS(t.m_Transform, m_Range, 0.017453292f * (m_CurrentFOV * m_FOVReduction));
            // Example: stored 40 and reading 60 in sight gives 60; stored 70 and reading 60 falls
            // to the decay branch at 70 - 16 * dt.
            if (temp >= t.m_SuspicionValue)
            {
                if (t.m_AIEntity.m_UID.m_IgnoreMe == false)
                {
                    if (t.m_AIEntity.m_UID.m_Concious == true)
                    {
                        if (LOS)
                        {
                            t.m_LosingSuspicion = false;
                            t.m_SuspicionValue = temp;
                        }
                        else
                        {
                            t.m_LosingSuspicion = true;
                            t.m_SuspicionValue -= Time.deltaTime * m_IndividualSuspicionLossPerSecond;
                        }
                    }
                    else
                    {	// unconcious AI can't be seen
                        // Losing means the reading is below 50 or the target is out of sight;
                        // SuspiciousLogic counts losing targets to freeze its timer.
                        t.m_LosingSuspicion = temp < 50 || !LOS;
                        t.m_SuspicionValue -= Time.deltaTime * m_IndividualSuspicionLossPerSecond;
                    }
                }
                else
                {	// we don't care if ai x-ray, cctv doesn't track them, if they can still look suspicious
                    t.m_LosingSuspicion = temp < 50 || !LOS;
                    t.m_SuspicionValue -= Time.deltaTime * m_IndividualSuspicionLossPerSecond;
                }
            }
            else
            {   // decay old value
                t.m_LosingSuspicion = temp < 50 || !LOS;
                t.m_SuspicionValue -= Time.deltaTime * m_IndividualSuspicionLossPerSecond;
            }
            }

        }
        else
        {
            if (DebugOptions.ms_DebugEnabled)
            {
                Log("Is NOT enemy  " + t.m_AIEntity);
            }
            t.m_SuspicionValue = 0;
        }

        if (DebugOptions.ms_DebugEnabled)
        {
            DEBUG_text.SetText(t.m_Transform, "SUSPICION: " + t.m_SuspicionValue);
        }
        return t.m_SuspicionValue;
	}

	/// <summary>
	/// Detaches from the district list only when attached. A non-negative argument also emits a
	/// loud danger noise from the floor below the camera. Audio and coroutines stop before the dead
	/// state is set.
	/// </summary>
	public void Death(float forceDeath)
	{
        if ((m_CameraLLNode != null) && (m_CameraLLNode.List != null))
        {
            Manager.GetProgressionManager().RemoveCameraFromDistrict(m_District, m_CameraLLNode);
        }
        Vector3 pos = transform.position;
        AIEntity.GetFloorPos(ref pos);

        if (forceDeath >= 0)
        {
            AIWorld.Get().AddMessage(Message.CreateMessage(EventMessageType.NOISE_DANGER_LOUD, transform, pos, AIWorld.ms_StandardEnemyHearingRange*0.85f, 0.7f, Message.AllGroups));
        }

		StopAudio();
        SetState(CCTVState.dead);
	}

	/// <summary>
	/// StopAllCoroutines also ends the tannoy and announcer loops, and PeriodicTannoy is only
	/// started again from Start.
	/// </summary>
	void StopAudio()
	{
		m_LastPeriodicAudio.Stop(true);
		m_AlarmLoop.Stop(true);

        StopAllCoroutines();
	}

	/// <summary>
	/// Re-attaches to the district list only when detached, then UpdateState recomputes the state
	/// from health, power and stun.
	/// </summary>
	public void MSG_Regenerate()
	{
        if ((m_CameraLLNode != null) && (m_CameraLLNode.List == null))
        {
            Manager.GetProgressionManager().ReAddCameraToDistric((int)m_District, m_CameraLLNode);
        }
		UpdateState();
	}

	/// <summary>
	/// Only bit 0 is read as power; flags 3 give powered, flags 2 give unpowered.
	/// </summary>
	public void SetPowered(int _flags)
	{   // power & staff
        bool power = (_flags & (1 << 0)) == (1 << 0);
		m_IsPowered = power;
		UpdateActiveState();
		UpdateState();
	}

	/// <summary>
	/// Lights follow the new flag straight away; switching back on starts only once the camera is
	/// powered, unhacked and not stunned. While hacked, Update skips Logic entirely.
	/// </summary>
	public void MSG_Hacked(bool val)
	{
		m_IsHacked = val;
		UpdateActiveState();

        if (m_IsPowered && !m_IsHacked && !IsStunned)
        {
            SetState(CCTVState.switchingBackOn);
        }
	}

	private void RevertState()
	{	
	}

	/// <summary>
	/// Lights are on only when powered, unhacked, not stunned and not fogged.
	/// </summary>
	private void UpdateActiveState()
	{	
        ForceUpdateActiveState(m_IsPowered && !m_IsHacked && !IsStunned && m_FogEnabled);
    }

	/// <summary>
	/// Drives all four light parts directly, without the checks, so the flicker code can toggle
	/// them.
	/// </summary>
	private void ForceUpdateActiveState(bool state)
	{
		if (m_LightBeams != null)
		{
            if (m_LightBeams.transform.name.Contains("ZZZZZ"))
            {
                Debug.LogError("enable zzz from camera", m_LightBeams.gameObject);
            }
			m_LightBeams.enabled = state;
		}
		if (m_SpotLight != null)
        {
			m_SpotLight.enabled = state;
		}
		if (m_PointLight != null)
        {
			m_PointLight.enabled = state;
		}
		if (m_LensFlare != null)
        {
			m_LensFlare.enabled = state;
		}
	}

	/// <summary>
	/// Fired by CallbackManager after the alarm delay set in SetStateAlarmed.
	/// </summary>
	public void Callback()
	{
		SetState(CCTVState.switchingBackOn);
    }

    public void Logic()
    {
    }

    /// <summary>
    /// Derived from shared game time plus the camera's offset plus half the ping, so peers see
    /// roughly the same sweep without syncing it. GameTime 100, offset 0.25, period 12 and zero
    /// ping give (100 + 3) % 12 = 7.
    /// </summary>
    private void UpdatePivotTimer()
    {
        m_PivotTimer = ((Manager.GameTime + (m_PivotOffsetPercent * m_PivotTime) + SrNetworkManager.GetPing() / 2) % m_PivotTime);
    }

    /// <summary>
    /// Stunned, dead and alarmed cameras run no state logic and do not sweep; UpdateUI runs in
    /// every state.
    /// </summary>
    public void Logic(float delta)
    {
        UpdatePivotTimer();

        switch (m_State)
        {
            case (CCTVState.idle):
                {
                    PivotLogic(delta);
                    break;
                }
            case (CCTVState.suspicious):
                {
                    SuspiciousLogic(delta);
                    PivotLogic(delta);
                    break;
                }
            case (CCTVState.callingReinforcements):
                {
                    CallingReinforcementsLogic(delta);
                    PivotLogic(delta);
                    break;
                }
            case (CCTVState.switchingBackOn):
                {
                    SwitchingBackOnLogic(delta);
                    PivotLogic(delta);
                    break;
                }
        }

        UpdateUI();
	}

    /// <summary>
    /// A remote client ignores the request unless forced; SwitchingBackOnLogic forces it so each
    /// peer ends its own flicker.
    /// </summary>
    private void SetState(CCTVState s, bool forceLocalState = false)
    {
        if (SrNetworkManager.RemoteClient == false)
        {
            if (NetworkGameManager.Get() != null)
            {
                NetworkGameManager.Get().CallRpcCCTVSetState(m_UID.GetSUID(), s);
            }
            else
            {
                DoSetState(s);
            }
        }
        else if (forceLocalState == true)
	    {

           DoSetState(s);


	}
    }

    /// <summary>
    /// Repeating the current state returns early, so entry actions never run twice. Leaving alarmed
    /// stops the alarm loop. m_Timer is cleared before the entry action, which lets switchingBackOn
    /// set its own countdown. Stunned has no entry action, so only the cleared timer and the light
    /// update apply.
    /// </summary>
    public void DoSetState(CCTVState s)
    {
        InitSettings();

        if (m_State == s)
        { return; }
        if (m_State == CCTVState.alarmed && s != CCTVState.alarmed  )
        {
            m_AlarmLoop.Stop(false);
        }

        m_State = s;
        m_Timer = 0;
        switch (m_State)
        {
            case (CCTVState.idle):
                {
                    SetStateIdle();
                    break;
                }
            case (CCTVState.suspicious):
                {
                    SetStateSuspicious();
                    break;
                }
            case (CCTVState.callingReinforcements):
                {
                    SetStateCallingReinforcements();
                    break;
                }
            case (CCTVState.alarmed):
                {
                    SetStateAlarmed();
                    break;
                }
            case (CCTVState.dead):
                {
                    SetStateDead();
                    break;
                }
			case (CCTVState.switchingBackOn):
			{
				SetStateSwitchingBackOn();
				break;
			}
        }
        // Runs after the entry action; for switchingBackOn it overwrites the first flicker frame
        // with the normal power-based light state.
        UpdateActiveState();

        SetTrackerDirty();
    }

	/// <summary>
	/// Returning to idle drops every target and its death callbacks.
	/// </summary>
	private void SetStateIdle()
	{
		SetLightColor(m_IdleColor, m_LightBeamIdleColor);
        RemoveAllTargets();
    }

	private void SetStateSuspicious()
	{
		SECTR_AudioSystem.Play(AudioManager.Get().m_CCTVServo, transform.position, false);
		// Amber light; the beam keeps the idle alpha so only its hue changes.
		Color col = new Color(1, 0.7f, 0.3f, 0.2f);
		Color beamCol = new Color(1, 0.7f, 0.3f, m_LightBeamIdleColor.a);
		SetLightColor(col, beamCol);
	}

	/// <summary>
	/// Resets the flicker to its starting interval, turns the light red and reads the district
	/// multiplier that stretches the countdown.
	/// </summary>
	private void SetStateCallingReinforcements()
	{
		m_FlashTimer = 0;
		m_CurrentFlashTime = m_FlashTimeMax;

		Color col = new Color(1, 0.3f, 0.3f, 0.2f);
		Color beamCol = new Color(1, 0.3f, 0.3f, m_LightBeamIdleColor.a);
		SetLightColor(col, beamCol);
        
        m_CallingReinforcementsTimeMultiplier = ProgressionManager.Get().GetDistrictBonusReinforcementTimerMultiplier(m_District); 
	}

	/// <summary>
	/// Schedules the return to switchingBackOn whatever m_CanCallReinforcements says; when calling
	/// is disabled the camera stays silently alarmed for that time.
	/// </summary>
	private void SetStateAlarmed()
	{
        CallbackManager.AddDelayCallback(this, m_TimeToStayAlarmed, true);

        if (m_CanCallReinforcements)
        {
            m_AlarmLoop = SECTR_AudioSystem.Play(AudioManager.Get().m_CCTVAlarmIntruder, transform.position, true);
            // Secure tiles play the detected announcement and other tiles the contacted one, both
            // repeating every 5 seconds after a 2 second delay.
            if (TileMap.Get().IsTileSecure(transform.position))
            {
                StartCoroutine(PeriodicAnnouncer(2.0f, 5.0f, AudioManager.Get().m_CCTVTannoyDetected));
            }
            else
            {
                StartCoroutine(PeriodicAnnouncer(2.0f, 5.0f, AudioManager.Get().m_CCTVTannoyContacted));
            }

            SquadManager.Get().RequestSquadsToLocation(m_ReinforcementsPos, 0.9f, m_RequestHelpRange, CalcThreat(), m_Group, true, true);
            StateCall.AddCalledReinforcementsEvent(m_UID, (int)m_Group);

            // A shoot-on-sight message goes to the camera's own group for the first target only,
            // and only when that target has no arrest group or no entity.
            if (m_Targets.Count > 0)
            {
                SuspicionTarget st = m_Targets[0];
                if ((st.m_AIEntity == null) || (st.m_AIEntity.m_ArrestGroup == null))
                {
                    AIWorld.Get().AddMessage(Message.CreateMessage(EventMessageType.TRESSPASS_SHOOT_ON_SIGHT, st.m_Transform, st.m_Transform.position, AIWorld.ms_StandardEnemyHearingRange, 0.6f, 1 << (int)m_Group));
                }
            }
            foreach (SuspicionTarget t in m_Targets)
            {
                t.m_AIEntity.AddWantedLevel();
            }
        }
	}

    /// <summary>
    /// Stops the lock-on and refreshes the UI once, since Logic no longer runs UpdateUI-driving
    /// state logic for a dead camera.
    /// </summary>
    private void SetStateDead()
	{
        SquadManager.RegisterDestruction(0.12f, transform.position, 1.0f);
		m_Timer = 0;	
		m_CameraLockOnTimer = 0;
		UpdateUI();
	}

	/// <summary>
	/// SetFOV(0) restores the wide cone. The countdown is 1.2 to 2.2 seconds, or 0 during loading
	/// so the next frame goes straight to idle.
	/// </summary>
	private void SetStateSwitchingBackOn()
	{
		m_FlashTimer = 0;
        SetFOV(0);
        SetLightColor(m_IdleColor, m_LightBeamIdleColor);

        m_Timer = UnityEngine.Random.Range(1.2f, 2.2f);
		m_CurrentFlashStateOn = true;
		SetTurningOnFlashTime();
		ForceUpdateActiveState(m_CurrentFlashStateOn && m_FogEnabled);
        if (AIWorld.Get().m_Loading)
        {   // occurs when we reload
            m_Timer = 0.0f;
        }
	}

	/// <summary>
	/// Re-checks the state after each wait, so it ends within one period of the camera leaving
	/// alarmed.
	/// </summary>
	private IEnumerator PeriodicAnnouncer(float _delay, float _period, SECTR_AudioCue m_Cue)
	{
		yield return new WaitForSeconds(_delay);
		while (m_State == CCTVState.alarmed)
		{
			m_LastPeriodicAudio = SECTR_AudioSystem.Play(m_Cue, transform.position, false);
			yield return new WaitForSeconds(_period);
		}
	}

	/// <summary>
	/// On phases last 0.05 to 0.17 seconds and off phases 0.1 to 0.4 seconds, giving a sputtering
	/// restart.
	/// </summary>
	private void SetTurningOnFlashTime()
	{
		if (m_CurrentFlashStateOn)
		{	// how long we're on
			m_CurrentFlashTime = UnityEngine.Random.Range(0.05f, 0.17f);
		}
		else
		{	// how long we're off
			m_CurrentFlashTime = UnityEngine.Random.Range(0.1f, 0.4f);
		}
	}

	/// <summary>
	/// Shared by every camera: each beam colour gets one material copy, which later cameras reuse,
	/// and entries are never removed.
	/// </summary>
	public static Dictionary<Color, Material> ms_ColMats = new Dictionary<Color, Material>();

	/// <summary>
	/// Needs the spotlight, point light and lens flare to exist; only the beam is null-checked.
	/// </summary>
	void SetLightColor(Color c, Color beamColor)
{
		m_SpotLight.color = c;
		m_PointLight.color = c;
		m_LensFlare.color = c;
		if (m_LightBeams != null)
	{
			if (ms_ColMats.ContainsKey(beamColor))
			{
				m_LightBeams.sharedMaterial = ms_ColMats[beamColor];
			}
			else
			{
				Material m = new Material(m_LightBeams.sharedMaterial);
				m.SetColor("_TintColor", beamColor);
				m_LightBeams.sharedMaterial = m;
				ms_ColMats[beamColor] = m;
			}
		}
	}

	/// <summary>
	/// Sum of every target's threat, passed to SquadManager to size the response.
	/// </summary>
	private float CalcThreat()
	{
		float threat = 0f;
		if (m_Targets.Count > 0)
		{
			for (int i = 0; i < m_Targets.Count; ++i)
			{
				threat += m_Targets[i].m_AIEntity.GetThreat();
			}
		}
		return threat;
	}

	/// <summary>
	/// Shows reinforcement progress while calling and suspicion progress otherwise; the broadcast
	/// is inverted, so a timer of 0.5 of 2 seconds sends 0.75.
	/// </summary>
	private void UpdateUI()
	{
		float percentage = m_State != CCTVState.callingReinforcements ? GetSuspicionPercentage() : GetCallReinforcementsPercentage();

        if (DebugOptions.ms_DebugEnabled == true)
        {
		    DEBUG_text.SetText(transform, "Timer: " + percentage + " " + m_State + "\n");
        }

		if (m_PrevP != percentage)
	{
            ValueBroadcaster._Broadcast(m_BroadcastIDTimer_01, 1.0f - percentage);
	}
		m_PrevP = percentage;
	}

	/// <summary>
	/// Unscaled by the multipliers, so with a multiplier of 0.5 it can exceed 1 before the call
	/// triggers.
	/// </summary>
	private float GetSuspicionPercentage()
	{
		return m_Timer / m_SuspiciousTime;
	}

	/// <summary>
	/// With a multiplier of 1.2 the divisor is 3.5 * 1.2 = 4.2 seconds.
	/// </summary>
	private float GetCallReinforcementsPercentage()
	{
		return m_Timer / (m_CallingReinforcementsTime * m_CallingReinforcementsTimeMultiplier);
	}

	/// <summary>
	/// Editor gizmo hook; it also rotates the pitch part and resizes the spotlight, so edits to
	/// m_CameraPitch and m_FOV show in the scene.
	/// </summary>
	private void OnDrawGizmosSelected()
	{
		if (m_Pitch != null)
		{	// pitch is the Y rotation bit
			m_Pitch.LookAt(m_Pitch.position + Quaternion.AngleAxis(m_CameraPitch, transform.right) * transform.forward * 100f);
		}
		if (m_SpotLight != null)
		{
			m_SpotLight.spotAngle = m_FOV * 2;
		}

		DrawDebugInfo();
	}

	/// <summary>
	/// Draws the range circle on the ground below the camera, the cone at both sweep limits and the
	/// current cone. The final line is orange when the camera's tile id is above 0 and yellow
	/// otherwise.
	/// </summary>
	private void DrawDebugInfo()
	{
		// SEEING RANGE CIRCLE ////
		RaycastHit hit = new RaycastHit();
		Vector3 floorPos = transform.position;
		if (Physics.Raycast(transform.position, Vector3.down, out hit, 100f, 1 << LayerMask.NameToLayer("Ground")))
		{
			floorPos = hit.point;
		}

		Gizmos.color = Color.blue;
		VelleZo.DrawGizmoCircle(floorPos, m_Range);
		Gizmos.DrawLine(m_CameraViewerPos, m_CameraViewerPos + m_CameraViewer.forward * m_Range);

		// MAX PIVOT ////
		Vector3 max = Quaternion.AngleAxis(m_PivotAngle, Vector3.up) * transform.forward * m_Range;
		VelleZo.DrawGizmoLine(floorPos, floorPos + max, Color.red, DebugLineType.CCTV);
		Color c = new Color(1, 0.5f, 0.5f);
		VelleZo.DrawGizmoLine(floorPos, floorPos + Quaternion.AngleAxis(m_FOV, Vector3.up) * max, c, DebugLineType.CCTV);
		VelleZo.DrawGizmoLine(floorPos, floorPos + Quaternion.AngleAxis(-m_FOV, Vector3.up) * max, c, DebugLineType.CCTV);

		// MIN PIVOT /////
		max = Quaternion.AngleAxis(-m_PivotAngle, Vector3.up) * transform.forward * m_Range;
		VelleZo.DrawGizmoLine(floorPos, floorPos + max, Color.green, DebugLineType.CCTV);
		c = new Color(0.5f, 1, 0.5f);
		VelleZo.DrawGizmoLine(floorPos, floorPos + Quaternion.AngleAxis(m_FOV, Vector3.up) * max, c, DebugLineType.CCTV);
		VelleZo.DrawGizmoLine(floorPos, floorPos + Quaternion.AngleAxis(-m_FOV, Vector3.up) * max, c, DebugLineType.CCTV);

		// FOV /////
		Quaternion downAmount = Quaternion.AngleAxis(m_CurrentFOV, m_CameraViewer.right);
		Vector3 vec = m_CameraViewer.forward;
		vec = downAmount * vec;
		Gizmos.color = new Color(0.7f, 0.7f, 0.7f, 0.5f);
		for (int deg = 0; deg < 360; deg += 30)
		{
			Quaternion rot = Quaternion.AngleAxis(deg, m_CameraViewer.forward);
			Vector3 dir = rot * vec;
			Gizmos.DrawLine(m_CameraViewerPos, m_CameraViewerPos + dir * m_Range);
		}

		Gizmos.color = TileMap.Get().GetTileID(transform.position) > 0 ? new Color(1, 0.5f, 0) : Color.yellow;
		Gizmos.DrawLine(transform.position, floorPos);
	}

	/// <summary>
	/// Checks, in order: distance to the target's collider centre (or one unit above its pivot)
	/// against m_Range, angle from the viewer's forward, ally or cloak, cover, then a raycast on
	/// AIWorld.m_ShootMaskNoPeople. A clear ray also records the target as last seen for the
	/// camera's faction.
	/// </summary>
	public bool HasLOS(Transform target, float _range, float _fovRadians, bool _useSphere = false, bool _above = false, bool _forShooting = false, bool _performCoverCheck = false)
	{
		Collider col = target.GetComponent<Collider>();
		Vector3 ourPos = m_CameraViewer.transform.position;

		Vector3 theirPos;
		if (col != null)
		{
			theirPos = col.bounds.center;
		}
		else
		{
			theirPos = target.transform.position + Vector3.up;
		}
		
		
		Vector3 dirTo = theirPos - ourPos;
		// This holds the distance itself, not its square, and it also bounds the raycast length.
		float lensqr = dirTo.magnitude;
		if (lensqr > m_Range)
		{
			if (DebugOptions.ms_DebugEnabled == true)
			{
				Log(target + "HasLOS failed due to range check " + lensqr + " > " + m_Range);
			}
			return false;
		}

		// get where we're looking compared to where they are...
		float angle = 0.017453292f * Vector3.Angle(m_CameraViewer.forward, dirTo.normalized);
		if (Mathf.Abs(angle) > _fovRadians)
		{
			if (DebugOptions.ms_DebugEnabled == true)
			{
				Log(target + "HasLOS failed due to FOV " + angle);
			}
			return false;
		}

        // Ignore allies and people who are cloaked
        UID temp = target.gameObject.GetComponent<UID>();
        if (temp != null)
        {
            if (temp.IsAlly(m_Group) || temp.m_IsCloaked) 
            {
                return false;
            }
        }

        AIEntity targetAIE = target.GetComponent<AIEntity>();
        if (targetAIE != null)
        {
            if (targetAIE.IsInCover(ourPos) == true)
            {
                if (DebugOptions.ms_DebugEnabled == true)
                {
                    Log("HasLOS failed due to AI in in cover " + targetAIE);
                }
                VelleZo.DrawLineP(ourPos, targetAIE.transform.position, Color.green, DebugLineType.Cover, 1f);
                return false;
            }
            else
            {
                VelleZo.DrawLineP(ourPos, targetAIE.transform.position, Color.red, DebugLineType.Cover, 1f);
            }
        }

		dirTo.Normalize();
		Ray ray = new Ray(ourPos, dirTo);
		RaycastHit hit;
		// A hit counts as sight only when it is the target itself; anything else in between blocks
		// the view.
		if (Physics.Raycast(ray, out hit, lensqr, AIWorld.m_ShootMaskNoPeople))
		{
            if (hit.transform == target)
            {
                VelleZo.DrawLine(ourPos, hit.point, Color.green, DebugLineType.CCTV);
                return true;
			}
            VelleZo.DrawLine(ourPos, hit.point, Color.red, DebugLineType.CCTV);
            if (DebugOptions.ms_DebugEnabled == true)
            {
                Log(target + "HasLOS failed due to raycast hit " + Utils.fullname(hit.collider.transform));
            }
                return false;
            }
        VelleZo.DrawLine(ourPos, ourPos + dirTo * lensqr, Color.green, DebugLineType.CCTV);

        if (targetAIE && !targetAIE.m_IgnoreMe)
        {
            FactionManager.GetFaction(m_Group).SetLastSeenEnemyPosition(null, targetAIE.m_UID);
        }

		return true;
	}

	public bool WitnessMessage(Message _msg)
	{	
		return false;
	}

	public Transform GetTransform()
	{
		return transform;
	}

	/// <summary>
	/// Always reports the message as handled; a dead camera consumes messages without acting.
	/// </summary>
	public bool HandleMessage(Message _msg)
	{
		if (m_State == CCTVState.dead)
		{	// return true to say we've dealt with the message already and no-body else needs to touch it
			return true;
		}
        if (DebugOptions.ms_DebugEnabled == true)
        {
            Log(_msg.m_Type + " Handle message? from: " + _msg.m_Cause + " m_IsPowered " + m_IsPowered + " m_IsHacked " + m_IsHacked + " m_IsStunned " + IsStunned + " m_State " + m_State);
        }

		switch (_msg.m_Type)
		{
			case (EventMessageType.DEAD_BODY):
			case (EventMessageType.DOOR_BROKEN):
			case (EventMessageType.DOOR_OPEN):
			{
				
				HandleTrespasser(_msg.m_Source);
				break;
			}
			case (EventMessageType.UNCONCIOUS):
			{
                if (HasTarget(_msg.m_Source))
				{
					RemoveTarget(_msg.m_Source);
				}
				break;
			}
			case (EventMessageType.NOISE_DANGER_LOUD):
			{
				break;
			}
			case (EventMessageType.DEATH):
			{
				break;
			}
			case (EventMessageType.SHOT_FIRED):
			{
				HandleTrespasser(_msg.m_Source);
				break;
			}
			default:
			{
				break;
			}
		}
		return true;
	}

	/// <summary>
	/// Acts only while powered, unhacked and not stunned, and only on entities not yet tracked that
	/// pass CheckTarget. Idle cameras restart with this one target and suspicious cameras add it;
	/// in later states it is not tracked, but its wanted state is still updated.
	/// </summary>
	private void HandleTrespasser(Transform trespasser)
	{
		if (m_IsPowered && !m_IsHacked && !IsStunned)
		{
			if (HasTarget(trespasser) == false)
            {
				if (CheckTarget(trespasser))
				{
					AIEntity aie = trespasser.GetComponent<AIEntity>();
					if (aie != null)
					{
						aie.SeenBeingSuspicious();
						if (m_State == CCTVState.idle)
						{
							RemoveAllTargets();
							AddTarget(aie);
						}
						else if (m_State == CCTVState.suspicious)
						{
                            if (GetTargetIndex(aie.transform) >= 0)
                            {
                                Debug.LogError("cctv double add of same target");
                            }
                            AddTarget(aie);
                        }
                        FactionManager.Get().UpdateWanted(aie.m_UID, m_Group, trespasser.position, 0, 0, false);
                    }
				}
			}
		}
	}

	public Vector3 GetPosition()
	{
		return transform.position;
	}

	public float GetNSReactionTime()
	{
		return 0f;
	}

	/// <summary>
	/// m_PrevUpdateTime advances even while frozen, so the first frame after power returns does not
	/// carry a large delta.
	/// </summary>
	void Update()
    {
        float delta = Time.time - m_PrevUpdateTime;
        m_PrevUpdateTime = Time.time;

        if (!m_IsPowered || m_IsHacked)
        {
            return;
        }

        Logic(delta);
    }

	private void DebugLines()
	{
		VelleZo.DrawLine(m_CameraViewerPos, m_CameraViewerPos + m_CameraViewer.parent.forward * 10, Color.yellow, DebugLineType.CCTV);
		VelleZo.DrawLine(m_CameraViewerPos, m_CameraViewerPos + m_CameraViewer.forward * 10, Color.white, DebugLineType.CCTV);
		VelleZo.DrawLine(m_CameraViewerPos, m_CameraViewerPos + m_DesiredLockOnVector * 10, Color.cyan, DebugLineType.CCTV);
		VelleZo.DrawLine(m_CameraViewerPos, m_CameraViewerPos + m_LockOnVector * 10, Color.blue, DebugLineType.CCTV);
	}

	/// <summary>
	/// Sweeps the viewer along a sine: at 0.25 of the cycle it is at +m_PivotAngle, at 0.75 at
	/// -m_PivotAngle. While there are targets the lock-on weight rises to 1 in one second; without
	/// them it falls at 0.3 per second, taking about 3.3 seconds to release.
	/// </summary>
	private void PivotLogic(float delta)
	{
        if (DebugOptions.ms_DebugEnabled == true)
        {
		    DebugLines();
        }

		float percentage = (m_PivotTimer / m_PivotTime);

		Vector3 forward = m_CameraViewer.parent.forward;

		Vector3 vec = Quaternion.AngleAxis(Mathf.Sin(percentage * Mathf.PI * 2) * m_PivotAngle, Vector3.up) * forward;

        bool idle = (m_Targets.Count == 0);
	    if (!idle) 
        {
		    m_CameraLockOnTimer += delta;
		    if (m_CameraLockOnTimer > m_CameraLockOnTime)
		    {
			    m_CameraLockOnTimer = m_CameraLockOnTime;
			}
		}
		else if (m_CameraLockOnTimer > 0)
		{
			m_CameraLockOnTimer -= delta * 0.3f;
			if (m_CameraLockOnTimer < 0)
			{
				m_CameraLockOnTimer = 0;
			}
		}

		float pp = (m_CameraLockOnTimer / m_CameraLockOnTime);
		if (pp > 0)
		{
			m_DesiredLockOnVector = (m_LastTargetPos - m_CameraViewerPos).normalized;

			VelleZo.DrawLine(m_CameraViewerPos, m_CameraViewerPos + m_DesiredLockOnVector * 10, Color.white, DebugLineType.CCTV);

			float targetAngle = Vector3.Angle(m_DesiredLockOnVector, forward);
			// Caps the turn at m_TargetedPivotAngle. A target 60 degrees off gives ratio 1 and a
			// 41.25 degree turn; one 20 degrees off gives about 0.485 and a 20 degree turn.
			float ratio = Mathf.Clamp01(targetAngle / m_TargetedPivotAngle);

			m_DesiredLockOnVector = Quaternion.AngleAxis(m_TargetedPivotAngle * ratio, Vector3.Cross(forward, m_DesiredLockOnVector)) * forward;

			// Moves the smoothed vector a fraction 4 * delta of the gap each frame, capped at all
			// of it.
			float slerpSpeed = Mathf.Min(1.0f, delta * 4.0f);
			m_LockOnVector += (m_DesiredLockOnVector - m_LockOnVector) * slerpSpeed;
			vec = Vector3.Lerp(vec, m_LockOnVector, pp);

			if (m_ppIsOne == false)
			{
				SetFOV(pp);
			}
            m_ppIsOne = pp >= 1.0f;
		}

        if (DebugOptions.ms_DebugEnabled)
        {
            if (vec == Vector3.zero)
            {
                Debug.LogError(transform.name + " zero cctv vector " + m_CameraLockOnTimer + " " + m_CameraLockOnTime + " pp" + pp + " m_Targets.Count " + m_Targets.Count, transform.gameObject);
            }
        }

        Vector3 bodyAim;
        bodyAim = m_CameraViewerPos + (vec * 20);
        Vector3 test;
        test = bodyAim - m_CameraViewerPos;
        // Below a dot of 0.8 the aim is more than about 37 degrees off the base forward, and the
        // aim point is moved one unit further along the aim minus a tenth of forward.
        if (Vector3.Dot(test.normalized, forward) < 0.8f)
        {
            bodyAim += (bodyAim - m_CameraViewerPos).normalized - forward * 0.1f;
        }
        m_CameraViewer.LookAt(bodyAim);
	}

	/// <summary>
	/// pp 0 gives the idle cone, range and beam; pp 1 gives half the cone, 1.3 times the range and
	/// the minimum beam. At pp 0.5 the half-angle is 33.75, the spot angle 67.5 and the range 23.
	/// </summary>
	void SetFOV(float pp)
	{
        InitSettings();

        m_CurrentFOV = Mathf.Lerp(m_FOV, m_FOV * m_TargetFOVMultiplier, pp);
        m_SpotLight.spotAngle = m_CurrentFOV * 2;
		m_SpotLight.range = Mathf.Lerp(m_Range, m_Range * 1.3f, pp);

		Vector3 beamScale = m_LightBeams.transform.localScale;
		beamScale.x = Mathf.Lerp(m_BeamIdleScale, m_BeamMinScale, pp);
		m_LightBeams.transform.localScale = beamScale;
	}

	public bool WasRemoved()
	{
		return false;
	}

	/// <summary>
	/// Logs unexpected events but removes the entity in every case.
	/// </summary>
	public void NotifyDeath(AIEntity _whoDied, AIEventNotification _event)
	{
		switch (_event)
		{
			case (AIEventNotification.Killed):
			case (AIEventNotification.Despawn):
			{
				break;
			}
			default:
			{
				Debug.LogError(" we only want to know about death/despawn " + _event);
				break;
			}
		}
			RemoveTarget(_whoDied.transform);
	}

	public virtual void Stunned(float time = 4f)
	{
	}

	void OnStunnedChange(Stunable s)
	{
		UpdateState();
	}

	/// <summary>
	/// Priority: not alive gives dead, then unpowered or stunned gives stunned, then recovering
	/// from dead or stunned gives switchingBackOn, and anything else gives idle. A live, powered
	/// camera that is suspicious or alarmed therefore drops to idle when this runs.
	/// </summary>
	private void UpdateState()
	{
        InitSettings();

		CCTVState newState = CCTVState.idle;
		if (IsAlive == false)
		{
			newState = CCTVState.dead;
		}
		else
		if ((m_IsPowered == false) || (IsStunned == true))
		{
			newState = CCTVState.stunned;
		}
		else if ((m_State == CCTVState.dead) || (m_State == CCTVState.stunned))
		{
			newState = CCTVState.switchingBackOn;
		}
        else
        {
            newState = CCTVState.idle;
        }
		if (m_State != newState)
		{
			SetState(newState);
		}
	}

	/// <summary>
	/// Acts only on pass 0: unregisters callbacks, empties the list, recomputes the state and stops
	/// audio and coroutines.
	/// </summary>
	public void OnReset(int pass, bool lastPass)
	{
		if (pass == 0)
		{
			foreach (SuspicionTarget st in m_Targets)
			{
				if (st != null)
				{
					if (st.m_AIEntity != null)
					{
						st.m_AIEntity.UnRegisterEventCallback(AIEventNotification.Killed, NotifyDeath);
						st.m_AIEntity.UnRegisterEventCallback(AIEventNotification.Despawn, NotifyDeath);
					}
				}
			}
			m_Targets.Clear();
			MSG_Regenerate();
            StopAudio();
		}
	}

	/// <summary>
	/// Removes targets that have vanished or fallen below 50 after the loop, so the list is not
	/// changed during enumeration. If any remaining target is still gaining, the timer grows by
	/// delta times the compound and district multipliers, and at m_SuspiciousTime the host calls
	/// reinforcements. If every remaining target is losing, the timer holds still; only once the
	/// list is empty does it fall by raw delta, reaching idle when it hits 0.
	/// </summary>
	private void SuspiciousLogic(float delta)
	{
		float oldTimer = m_Timer;
        List<SuspicionTarget> toRemove = new List<SuspicionTarget>();

        int count = 0;

		// Suspicion timer is stopped if all current targets are losing suspicion
		float suspicionMultiplier = m_Compound.GetCCTVSuspicionTimeMultiplier();
		suspicionMultiplier *= ProgressionManager.Get().GetDistrictBonus(ProgressionManager.BonusType.cctvSlowRateOfSuspiciousGain, m_District);

		foreach (SuspicionTarget t in m_Targets)
        {
            if (t == null)
            {
                toRemove.Add(t);
                continue;
            }
            if (t.m_AIEntity == null)
            {
                toRemove.Add(t);
                continue;
            }
            if (t.m_Transform == null)
            {
                toRemove.Add(t);
                continue;
            }

            if (UpdateSuspicion(t) >= 50)
            {
                if (t.m_LosingSuspicion)
                {
                    ++count;
                }
			        m_LastTargetPos = t.m_Transform.position;
                VelleZo.DrawLineP(transform.position, t.m_Transform.position, Color.yellow, DebugLineType.CCTV, delta);
            }
            else
            {
                toRemove.Add(t);
            }
        }

        foreach (SuspicionTarget t in toRemove)
        {
            m_Targets.Remove(t);
            if (t != null)
            {
                if (t.m_AIEntity != null)
                {
                    t.m_AIEntity.UnRegisterEventCallback(AIEventNotification.Killed, NotifyDeath);
                    t.m_AIEntity.UnRegisterEventCallback(AIEventNotification.Despawn, NotifyDeath);
                }
            }
        }

        // Example: with a multiplier of 0.5, the 2 second threshold takes 4 seconds of a target
        // gaining.
        if (m_Targets.Count > count)
		{
			m_Timer += delta* suspicionMultiplier;	

			if (m_Timer >= m_SuspiciousTime)
			{
                if (SrNetworkManager.RemoteClient == false)
                {
				SetState(CCTVState.callingReinforcements);
			}
		}
        }
        else if (m_Targets.Count <= 0 || (m_Targets.Count > 0 && count < m_Targets.Count))
        {
            m_Timer -= delta;

            if (m_Timer <= 0)
            {
                // Someone is no longer suspicious, so we're done
                    SetState(CCTVState.idle);
            }
        }
        if (DebugOptions.ms_DebugEnabled)
        {
            DEBUG_text.SetText(transform, "SUS TIMER: " + m_Timer);
            DEBUG_text.SetText(transform, "SUS delta: " + delta);
            DEBUG_text.SetText(transform, "ACT delta: " + Time.deltaTime);
            DEBUG_text.SetText(transform, "SUS susTimeMod: " + suspicionMultiplier);
        }

        m_SuspicionDiff = m_Timer - oldTimer;
	}

	/// <summary>
	/// Counts targets flagged as losing suspicion, skipping null entries.
	/// </summary>
	private int GetTargetsLosingSuspicion()
	{
		int count = 0;
		foreach (SuspicionTarget t in m_Targets)
		{
			if (t == null)
			{
				continue;
			}
			if (t.m_LosingSuspicion)
			{
				++count;
			}
		}
		return count;
	}

	/// <summary>
	/// Flickers the lights between random on and off phases, carrying the overshoot into the next
	/// phase, and forces idle locally when the countdown ends.
	/// </summary>
	private void SwitchingBackOnLogic(float delta)
	{
		m_FlashTimer += delta;
		if (m_FlashTimer > m_CurrentFlashTime)
		{
			m_FlashTimer = m_FlashTimer - m_CurrentFlashTime;
			m_CurrentFlashStateOn = !m_CurrentFlashStateOn;
			ForceUpdateActiveState(m_CurrentFlashStateOn && m_FogEnabled);
			SetTurningOnFlashTime();
		}

		m_Timer -= delta;
		if (m_Timer <= 0)
		{
			m_Timer = 0;
			SetState(CCTVState.idle, true);
		}
	}

	/// <summary>
	/// Each toggle cuts the interval by 10%: 0.5, 0.45, 0.405 seconds and so on, so the flashing
	/// speeds up. The alarm request goes through SetState, which a remote client ignores.
	/// </summary>
	private void CallingReinforcementsLogic(float delta)
	{
		m_FlashTimer += delta;
		if (m_FlashTimer > m_CurrentFlashTime)
		{
			m_FlashTimer -= m_CurrentFlashTime;
			m_CurrentFlashStateOn = !m_CurrentFlashStateOn;
			ForceUpdateActiveState(m_CurrentFlashStateOn && m_FogEnabled);
			m_CurrentFlashTime *= 0.9f;
		}
		m_Timer += delta;
		if (m_Timer >= m_CallingReinforcementsTime * m_CallingReinforcementsTimeMultiplier)
		{
			SetState(CCTVState.alarmed);
		}
	}

#region ITrackerQuery

    /// <summary>
    /// The tracker is shown only in the three escalation states.
    /// </summary>
    public bool ShouldTrackerBeVisible()
    {
        return m_State == CCTVState.suspicious || m_State == CCTVState.callingReinforcements || m_State == CCTVState.alarmed;
    }

    public bool ShowAndFadeTrackerOnMouseOver()
    { return true; }

    public bool ShowAndFadeTrackerOnStatusChange()
    { return true; }

    public bool ShowAndFadeTrackerOnAiEvent(AIEventNotification aiEvent)
    { return false; }

    public bool HideTracker()
    { return false; }

    public Sprite GetActivityTimerIconSprite()
    {
        switch (m_State)
    {
            // A positive timer change shows rising suspicion, zero shows stalled and a negative
            // one shows depleting.
            case CCTVState.suspicious: return m_SuspicionDiff == 0 ? Manager.GetUIManager().GetTimerTrackerSprite(TimerIcons.SuspiciousStalled) : (m_SuspicionDiff > 0 ? Manager.GetUIManager().GetTimerTrackerSprite(TimerIcons.Suspicious) : Manager.GetUIManager().GetTimerTrackerSprite(TimerIcons.SuspiciousDepleting));
            case CCTVState.callingReinforcements: return Manager.GetUIManager().GetTimerTrackerSprite(TimerIcons.CallingReinforcements);
            default: return Manager.GetUIManager().GetTimerTrackerSprite(TimerIcons.NONE);
        }
    }

    /// <summary>
    /// The tracker's progress matches the UI percentage in the two timed states and is 0 otherwise.
    /// </summary>
    public float GetActivityProgress()
    {
        switch (m_State)
        {
            case CCTVState.suspicious: return GetSuspicionPercentage();
            case CCTVState.callingReinforcements: return GetCallReinforcementsPercentage();
            default: return 0.0f;
        }
    }

#endregion

#region ITrackerDirty

private EventHandler m_TrackerDirtyHandler;
public event EventHandler TrackerDirty
{
    add { m_TrackerDirtyHandler += value; }
    remove { m_TrackerDirtyHandler -= value; }
}


/// <summary>
/// Raised at the end of each DoSetState so tracker UI refreshes its icon and visibility.
/// </summary>
private void SetTrackerDirty()
{
    Utils.SafeInvoke(m_TrackerDirtyHandler, this, null);
}

#endregion



};
