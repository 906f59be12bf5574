/*
 * Runs a compound's enemy forces on the server or host: a timer that fires every three seconds (or
 * every frame while loading) checks that tracked patrol and reinforcement squads still exist and
 * releases queued reinforcement requests. RequestReinforcements only queues a request with a short
 * random delay, and the timed update later calls RequestReinforcementsDelayed, which spawns squads
 * at the nearest free spawn points until the threat is used up. Spawn points and locations
 * register themselves through RegisterSpawnPoint and AddLocation. Progression bonuses for the
 * compound's district and type set squad health, patrol counts and CCTV suspicion rates, and three
 * bonus flags go into save data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;


public class Compound : CompoundArea, ILoadSave
{

    /// <summary>
    /// Save record that adds the compound's three bonus flags to the area's saved state; the
    /// parameterless constructor allows an empty record to be built and filled later.
    /// </summary>
    public new class SaveCompound : CompoundArea.SaveCompoundArea
    {
        public bool m_BonusPatrolSizeEnabled;
        public bool m_HealthDebuffEnabled;
        public bool m_DebuffedCCTVSuspiciousTime;

        public SaveCompound() { }

        public SaveCompound(Compound c)
            : base(c)
        {
            m_BonusPatrolSizeEnabled = c.m_BonusPatrolSizeEnabled;
            m_HealthDebuffEnabled = c.m_HealthDebuffEnabled;
            m_DebuffedCCTVSuspiciousTime = c.m_DebuffedCCTVSuspiciousTime;
        }
    }

   

    /// <summary>
    /// Passed with GetDistrict() to ProgressionManager, so the type decides which compound bonuses
    /// apply here.
    /// </summary>
    public CompoundType m_CompoundType;
     

    /// <summary>
    /// COUNT comes right after the last real type, so its value (26) is the number of entries
    /// before it, NONE included.
    /// </summary>
    public enum CompoundType
    {
        NONE = 0,
        Global,
        Bank,
        CCTV,
        Guard,
        Droid,
        RLMilitary,
        RLWyvernInc,
        RLPolice,
        Tutorial,
        INDManufacturing,
        INDStorage,
        INDHQ,
        GRID1,
        GRID2,
        GRID3,
        CBDPrison,
        CBDMilitary,
        CBDEntertainment,
        Boss,
        CheckpointToRL,
        CheckpointToIND,
        CheckpointToGRID,
        CheckpointToCBD,
        Other,
        Cathedral,
        COUNT
    };


    /// <summary>
    /// MAX comes after the three bonus kinds, so its value is 3.
    /// </summary>
    public enum BonusType
    {
        bonusPatrolSize = 0,
        healthDebuffMultiplier,
        debuffCCTVSuspiciousTime,
        MAX
    };


    /// <summary>
    /// Group used for spawned patrols and for reinforcements unless a request names a group other
    /// than GroupID.None.
    /// </summary>
    public GroupID m_Group = GroupID.Corporate;
    /// <summary>
    /// Counts down to the next Logic pass; Start gives it a random first value so compounds fire on
    /// different frames.
    /// </summary>
    private float m_UpdateTimer;
    private float m_UpdateTime = 3.0f;
  
    [HideInInspector]
    public List<int> m_VIPs = new List<int>();
    [HideInInspector]
    public List<int> m_InfoIds = new List<int>();


    private List<SpawnData> m_SpawnPoints = new List<SpawnData>();
    private SpawnManager m_SpawnManager;

    /// <summary>
    /// Squad ids of reinforcements spawned by this compound; Logic removes ids that SquadManager no
    /// longer reports as valid.
    /// </summary>
    private List<int> m_CurrentReinforcementIDs = new List<int>();

  
    private bool m_BonusPatrolSizeEnabled = false;

    public bool m_HealthDebuffEnabled = false;

    private bool m_DebuffedCCTVSuspiciousTime = false;


    /// <summary>
    /// Holds a queued reinforcement request's arguments until its delay runs out in Update.
    /// </summary>
    class ReinforcementDelay
    {
        public float m_Threat;
        public Vector3 m_Pos;
        public float m_Progression;
        public bool m_Alarm;
        public GroupID m_Group;
        public float m_Delay;
        public ReinforcementDelay(float threat, Vector3 pos, float progression, bool _alarm, GroupID _group, float delay)
        {
            m_Threat = threat;
            m_Pos = pos;
            m_Progression = progression;
            m_Alarm = _alarm;
            m_Group = _group;
            m_Delay = delay;
        }
    }
    private Queue<ReinforcementDelay> m_ReinforcementRequests = new Queue<ReinforcementDelay>();

    List<Location> m_Locations = new List<Location>();

     

    public override void FromSave(SaveComponentBase _saved)
    {
        // Base state is restored first, so if the cast fails the area data is still loaded and
        // only the bonus flags keep their current values.
        base.FromSave(_saved);
        SaveCompound sc = _saved as SaveCompound;
        if (sc == null)
        {
            Debug.LogWarning("in Compound failed to cast c to SaveCompound " + _saved);
            return;
        }

        // These assignments copy the three debuff flags from the save object into this compound.
        m_BonusPatrolSizeEnabled = sc.m_BonusPatrolSizeEnabled;
        m_HealthDebuffEnabled = sc.m_HealthDebuffEnabled;
        m_DebuffedCCTVSuspiciousTime = sc.m_DebuffedCCTVSuspiciousTime;
    }

    public override SaveComponentBase CreateSave()
    {
        SaveCompound sc = new SaveCompound(this);
        return sc;
    }


    public GroupID GetGroup()
    {
        return m_Group;
    }

    public void Log(string _str, int _lvl = 0)
    {
        if (!DebugOptions.ms_DebugEnabled)
        {
            return;
        }
        DEBUG_text.SetText(DebugPage.Persistent, transform, _str, false, _lvl);
    }

    /// <summary>
    /// Clears reinforcement tracking and frees every patrol slot that holds a squad (id 0 or more),
    /// setting it back to -1 with death time 0 and not despawned.
    /// </summary>
    public void Reset()
    {
        m_CurrentReinforcementIDs.Clear();
        for (int i = 0; i < m_PatrolSquadSizes.Length; i++)
        {
            if (m_PatrolSquadSizes[i].m_SquadID >= 0)
            {
                m_PatrolSquadSizes[i].m_SquadID = -1;
                m_PatrolSquadSizes[i].m_TimeOfDeath = 0.0f;
                m_PatrolSquadSizes[i].m_HasBeenDespawned = false;
            }
        }
    }

    protected override void Awake()
    {
        base.Awake();
        // Passes this compound as parent to the base area's assignment before Start runs.
        AssignParent(this);
    }

    protected override void Start()
    {
        // Random phase between 0 and 3 seconds; with the default interval a first tick at 1.2s is
        // then followed by ticks every 3s.
        m_UpdateTimer = UnityEngine.Random.value * m_UpdateTime;
        m_SpawnManager = Manager.GetSpawnManager();
        base.Start();
    }

    private void Update()
    {
        // Pure clients do nothing here; a host, where both client and server are active, runs the
        // logic.
        if (NetworkClient.active && !NetworkServer.active)
        {
            return;
        }

        if (DebugOptions.ms_DebugEnabled)
        {
            AIWorld world = AIWorld.Get();
            float distToFocus = world.DistToFocus2D(transform.position);
            foreach (var patrol in m_PatrolSquadSizes)
            {
                if (patrol.m_SquadID >= 0)
                {
                    float inTime = patrol.m_TimeOfDeath - Time.time;
                    VelleZo.ScreenLog("Compounds", name + "Patrol squad id " + patrol.m_SquadID + " distToFocus " + distToFocus + " " + inTime + " is valid " + SquadManager.Get().IsSquadValid(patrol.m_SquadID) + " pos " + transform.position);
                }
            }
            foreach (var id in m_CurrentReinforcementIDs)
            {
                Squad squad = SquadManager.Get().GetSquad(id);
                if (squad != null && squad.m_SquadID >= 0)
                {
                    VelleZo.ScreenLog("Compounds", name + "Reinforcement squad id " + squad.m_SquadID + " distToFocus " + distToFocus + " is valid " + SquadManager.Get().IsSquadValid(squad.m_SquadID) + " pos " + transform.position);
                }
            }
        }

        DebugPatrols();

        m_UpdateTimer -= Time.deltaTime;
        // While the manager reports loading, this branch runs every frame rather than waiting for
        // the timer.
        if (m_UpdateTimer <= 0.0f || Manager.ptr.IsLoading())
        {
            m_UpdateTimer = m_UpdateTime;
            Logic();

         

            //do reinforcement delay 
            if (m_ReinforcementRequests.Count > 0)
            {
                var rt = m_ReinforcementRequests.Peek();
                // The timer has just been reset, so this subtracts the full interval (3s by
                // default). Delays run from 0.75 to 1.5s, so a request is released on the first
                // tick after it reaches the head of the queue, and each tick releases at most one
                // request.
                rt.m_Delay -= m_UpdateTimer;
                if (rt.m_Delay < 0.0f)
                {
                    rt = m_ReinforcementRequests.Dequeue();
                    RequestReinforcementsDelayed(rt.m_Threat, rt.m_Pos, rt.m_Progression, rt.m_Alarm, rt.m_Group);
                }
            }
        }
    }

    private void Logic()
    {
        // Skips squad checks while input control reports loading, even when Update forced a tick
        // because the manager is loading.
        if (Manager.GetInputControl().IsLoading())
        {
            return;
        }

        if (NetworkClient.active && !NetworkServer.active)
        {
            return;
        }

        CheckReinforcementSquadsAreValid();
        CheckPatrolSquadsAreValid();
    }

    //check if any squad has been garbage collected
    public void CheckReinforcementSquadsAreValid()
    {
        // After a removal, i is decremented so the element shifted into slot i is checked next.
        for (int i = 0; i < m_CurrentReinforcementIDs.Count; i++)
        {
            if (!SquadManager.Get().IsSquadValid(m_CurrentReinforcementIDs[i]))
            {
                m_CurrentReinforcementIDs.RemoveAt(i);
                i--;
            }
        }
    }

    /// <summary>
    /// Reinforcements are checked before the base class's squads; the first squad found in combat
    /// returns true.
    /// </summary>
    public override bool HasSquadsInCombat()
    {
        for (int i = 0; i < m_CurrentReinforcementIDs.Count; i++)
        {
            if (SquadManager.Get().IsInCombat(m_CurrentReinforcementIDs[i]))
            {
                return true;
            }
        }
        return base.HasSquadsInCombat();
    }

    public void RegisterSpawnPoint(SpawnData s)
    {
        m_SpawnPoints.Add(s);
    }

    /// <summary>
    /// Tries spawn points in random order on a copy of the list, dropping each one that cannot
    /// spawn, so each is tried at most once and null is returned when none can spawn.
    /// </summary>
    SpawnData GetAvailableSpawnPoint()
    {
        SpawnData sp = null;
        List<SpawnData> list = new List<SpawnData>(m_SpawnPoints);
        while (list.Count > 0)
        {
            int r = UnityEngine.Random.Range(0, list.Count);
            if (list[r].CanSpawn())
            {
                sp = list[r];
                break;
            }
            list.RemoveAt(r);
        }
        return sp;
    }

    /// <summary>
    /// Compares squared distances, which give the same order as real distances; returns null if no
    /// point can spawn or the list is empty.
    /// </summary>
    public SpawnData GetClosestAvailableSpawnPoint(Vector3 pos)
    {
        SpawnData spl = null;

        float dist = 1e15f;
        for (int i = 0; i < m_SpawnPoints.Count; ++i)
        {
            if (m_SpawnPoints[i].CanSpawn())
            {
                float d = (m_SpawnPoints[i].transform.position - pos).sqrMagnitude;
                if (d < dist)
                {
                    dist = d;
                    spl = m_SpawnPoints[i];
                }
            }
        }
        return spl;
    }


    /// <summary>
    /// Spawns through the spawn manager with this compound as owner, then applies any health bonus
    /// to the new squad's members.
    /// </summary>
    public int SpawnPatrolSquadOfFixedSize(int squadSize, List<uint> patrolIds, float spawnProgression, Transform spawnPoint, bool _ForceSpawnOnceAtStart)
    {
        int id = m_SpawnManager.SpawnPatrolSquadFixedSize(m_Group, squadSize, spawnProgression, spawnPoint, patrolIds, this, _ForceSpawnOnceAtStart);
        AddAnyBuffsToSquads(id);
        return id;
    }


    /// <summary>
    /// A negative id means no squad was spawned and is skipped; members without a Modifiers
    /// component get no bonus.
    /// </summary>
    public void AddAnyBuffsToSquads(int id)
    {
        if (id >= 0)
        {
            List<UID> units = SquadManager.Get().GetSquadMembers(id);
            for (int i = 0; i < units.Count; i++)
            {
                if (ProgressionManager.Get().
                    HasCompoundBonus(ProgressionManager.BonusType.enemyHealthDebuf, GetDistrict(), m_CompoundType) &&
                    units[i].GetComponent<Modifiers>() != null)
                {
                    float multiplier = ProgressionManager.Get().
                        GetCompoundBonus(ProgressionManager.BonusType.enemyHealthDebuf, GetDistrict(), m_CompoundType);
                    units[i].GetComponent<Modifiers>().AddModifier(ModifierType.HealthModifier, multiplier, 0f);
                }
            }
        }
    }

    /// <summary>
    /// Always returns 0; the real spawning happens later in RequestReinforcementsDelayed, with a
    /// delay of 0.75 to 1.5 seconds (e.g. random 0.4 gives 1.05s).
    /// </summary>
    public float RequestReinforcements(float threat, Vector3 pos, float progression, bool _alarm, GroupID _group = GroupID.None)
    {
        float delay = UnityEngine.Random.value * 0.75f + 0.75f;

        ReinforcementDelay rd = new ReinforcementDelay(threat, pos, progression, _alarm, _group, delay);
        m_ReinforcementRequests.Enqueue(rd);
        return 0.0f;
    }

	private void PlayAlarmSound(Vector3 pos)
	{
		NetworkGameManager.PlayAlarmSound(pos);
	}

	/// <summary>
	/// Returns the threat left after spawning, 0 when the game is not active, or -1 when the spawn
	/// manager returns -1.
	/// </summary>
	public float RequestReinforcementsDelayed(float threat, Vector3 pos, float progression, bool _alarm, GroupID _group = GroupID.None)
    {
        if (!Manager.GameActive)
        {
            return 0.0f;
        }
        // Moves pos onto the floor before it is used for the alarm sound and for choosing the
        // closest spawn point.
        AIEntity.GetFloorPos(ref pos);

		if (_alarm)
		{
			PlayAlarmSound(pos);
		}
        SpawnData sd = GetClosestAvailableSpawnPoint(pos);
        int a = 0;
        // Spawns up to 10 squads, stopping once threat reaches 0 or below or when no spawn point
        // can spawn; e.g. threat 5 with squads worth 2 each runs 5, 3, 1 and returns -1 after
        // three squads.
        while (sd != null && (threat > 0.0f && a < 10))
        {
            ++a;
            int s = SpawnManager.Get().SpawnReinforcementSquad(_group != GroupID.None ? _group : m_Group, threat, progression, sd, m_PatrolAreaIDs, pos);
            // The id is stored before the -1 check below, so a failed spawn's id is also recorded.
            m_CurrentReinforcementIDs.Add(s);
            if (DebugOptions.ms_DebugNetEnabled)
            {
                Debug.Log(Time.time + " : Spawn reinforcements < " + s +  " > for compound < " + name + " > threat < " + threat + " > " + SquadManager.Get().GetSquadMembers(s).Count);
            }
            if (s == -1)
            {
                return -1.0f;
            }
            // A negative squad threat is reported as an error, but it is still subtracted below.
            float squahThreat = SquadManager.Get().GetThreat(s);
            if (squahThreat < 0.0f)
            {
                Debug.LogError(" failed to get threat value during RequestReinforcements");
            }

            threat -= squahThreat;
            sd = GetClosestAvailableSpawnPoint(pos);
        }

        return threat;
    }

    void OnDrawGizmos()
    {
        Gizmos.DrawIcon(transform.position, "Compound.png", true);
    }

    /// <summary>
    /// With the patrol count bonus the count drops by one but never below 1: 3 becomes 2, 1 stays
    /// 1, and 0 becomes 1.
    /// </summary>
    public int OffsetPatrolCount(int count)
    {
        if (ProgressionManager.Get().
            HasCompoundBonus(ProgressionManager.BonusType.patrolCountDebuf, GetDistrict(), m_CompoundType))
        {
            count = Mathf.Max(count - 1, 1);
        }
        return count;
    }

    /// <summary>
    /// Asks ProgressionManager for the CCTV suspicion bonus for this district and compound type,
    /// without a HasCompoundBonus check first.
    /// </summary>
    public float GetCCTVSuspicionTimeMultiplier()
    {
            return ProgressionManager.Get().
                GetCompoundBonus(ProgressionManager.BonusType.cctvSlowRateOfSuspiciousGain, GetDistrict(), m_CompoundType);
    }

    internal void AddLocation(Location loc)
    {
        m_Locations.Add(loc);
    }

    /// <summary>
    /// Returns the live list, so changes made by callers affect this compound's locations.
    /// </summary>
    public List<Location> GetLocations()
    {
        return m_Locations;
    }
}
