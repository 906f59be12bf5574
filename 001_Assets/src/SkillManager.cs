/*
 * Tracks each skill's current level and each agent class's XP, level and skill points, and
 * replicates both to clients through two UNET sync lists. On the server, OnStartServer builds the
 * records and stores a default snapshot that OnReset restores later. AddXP levels classes up,
 * AddLevel spends points, and SetSkillLevel swaps a skill's modifiers, abilities and blueprints on
 * the live agent. On a client, sync callbacks only set a dirty flag. Update then rebuilds a
 * SaveSkillManager from the synced lists and replays it through FromSave into client-side copies.
 * Skill levels are indexed in the same order as m_SkillDefinitions, and agent records are indexed
 * by the AgentClass value cast to int.
 */
using UnityEngine;
using UnityEngine.Networking;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

[NetworkSettings(channel = 0)]
public class SkillManager : NetworkBehaviour
{
    /// <summary>
    /// Set in Awake through AssignSingletonRef and released in OnDestroy, so Get returns null
    /// before Awake and after destruction.
    /// </summary>
    private static SkillManager _instance = null;
    public AbilityManager m_AbilityManager = null;
    public ItemManager m_ItemManager = null;
    public InfoManager m_InfoManager = null;

    [HideInInspector]
    public int m_IDCounter = 11;
    /// <summary>
    /// Fraction of every AddXP amount that the trickle loop passes on to the other agent classes.
    /// </summary>
    public float m_TrickleAmount = 0.25f;

    /// <summary>
    /// Growth factor in GetXPRequired: at base 400 and factor 1.25, level 0 needs 500 XP and level
    /// 1 needs 625.
    /// </summary>
    public float m_XPMultiplier = 1.25f;
    public float m_BaseXPRequired = 400;

    /// <summary>
    /// Level cap for an agent class: AddXP stops adding XP at this level, and AddAllSkills makes
    /// this many AddXP calls per class.
    /// </summary>
    public int m_MaxSkillPoints = 20;
    /// <summary>
    /// Progression points per agent level, used by both progression getters; for example,
    /// GetTotalProgression gives 50 * 20 * 4 = 4000.
    /// </summary>
    public int m_BaseSkillPointProgressionValue = 50;
    /// <summary>
    /// Snapshot taken at the end of OnStartServer; it stays null on a pure client, so OnReset does
    /// nothing there.
    /// </summary>
    protected SaveSkillManager m_DefaultState = null;
    protected bool m_Initialized = false;

    /// <summary>
    /// Set only on clients by the sync callbacks and consumed in Update, so several list changes in
    /// one frame lead to a single rebuild.
    /// </summary>
    private bool m_DirtyClient = false;
    /// <summary>
    /// While true, AgentDataList and SkillLevels return the synced server lists even on a client,
    /// so a snapshot can read replicated data.
    /// </summary>
    private bool m_GeneratingClientSave = false;

    /// <summary>
    /// Ids given to the sync lists in Awake; the static constructor registers the message handlers
    /// under the same values.
    /// </summary>
    private static int kListm_AgentDataSyncList;
    private static int kListm_SyncedSkillLevels;

    // Server
    private AgentData.AgentDataSyncListStruct m_AgentDataSyncList = new AgentData.AgentDataSyncListStruct();

    // Client
    private List<AgentData._AgentData> m_AgentDataListCL = new List<AgentData._AgentData>();

    // Server
    private SyncListInt m_SyncedSkillLevels = new SyncListInt();

    // Client
    private List<int> m_SkillLevelsCL = new List<int>();

    /// <summary>
    /// Skill definitions; a skill's position in this list is its slot in SkillLevels.
    /// </summary>
    public List<SkillData> m_SkillDefinitions = new List<SkillData>();
    public static SkillManager Get()
    {
        return _instance;
    }

    /// <summary>
    /// Reapplies every saved skill that still has a definition; unknown ids are skipped, and
    /// GetSkillData has already logged them. With initialize false, only skills whose stored level
    /// differs are reapplied. Agent records are then replaced as a whole and progression is
    /// recalculated. A null save changes nothing.
    /// </summary>
    public void FromSave(SaveSkillManager skillManagerSave, bool initialize = true)
    {
        if (skillManagerSave != null)
        {
            foreach (SaveSkillData ssd in skillManagerSave.m_Skills)
            {
                SkillData sd = GetSkillData(ssd.m_ID);

                if (sd == null)
                {
                    continue;
                }

                if (initialize || sd.CurrentLevel != ssd.m_Level)
                {
                    // SetSkillLevel removes the effects of the level still stored, then writes
                    // and applies the saved level.
                    SetSkillLevel(ssd.m_ID, ssd.m_Level);
                }
            }
            // Cleared before re-adding so the list holds exactly the saved records, in the saved
            // order, which is class index order.
            ClearAgentData();
            for (int i = 0; i < skillManagerSave.m_Agents.Count; i++)
            {
                AddAgentData(new AgentData(skillManagerSave.m_Agents[i]));
            }

            ProgressionManager.Get().CalcProgression();
        }
    }

    void ClearAgentData()
    {
        AgentDataList.Clear();
    }

    /// <summary>
    /// Static, and raised at most once per instance by SetInitialized.
    /// </summary>
    public static System.Action OnInitialized { get; set; }

    public System.Action OnSkillDataChanged { get; set; }

    /// <summary>
    /// The server, and a client while it builds a snapshot, use the sync list, so server writes
    /// replicate; clients otherwise read their own copy, which FromSave keeps current.
    /// </summary>
    public IList<AgentData._AgentData> AgentDataList
    {
        get
        {
            return isServer || GeneratingClientSave ? (IList<AgentData._AgentData>)m_AgentDataSyncList : (IList<AgentData._AgentData>)m_AgentDataListCL;
        }
    }

    /// <summary>
    /// An index past the end returns the AgentData.None record (all fields -1) instead of throwing,
    /// for example before the records have been built or received.
    /// </summary>
    public AgentData._AgentData GetAgentSkillData(int agentClassIndex)
    {
        var dataList = AgentDataList;
        return agentClassIndex < dataList.Count ? dataList[agentClassIndex] : AgentData.None;
    }

    public AgentData._AgentData GetAgentSkillData(AgentAI.AgentClass agentClass)
    {
        return GetAgentSkillData((int)agentClass);
    }

    /// <summary>
    /// One level per skill, in the same order as m_SkillDefinitions; it uses the same server/client
    /// switch as AgentDataList.
    /// </summary>
    protected IList<int> SkillLevels
    {
        get
        {
            return isServer || GeneratingClientSave ? (IList<int>)m_SyncedSkillLevels : (IList<int>)m_SkillLevelsCL;
        }
    }

    public bool GeneratingClientSave { get { return m_GeneratingClientSave; } set { m_GeneratingClientSave = value; } }

    /// <summary>
    /// False when no instance exists, so callers can test it at any time.
    /// </summary>
    public static bool Initialized { get { return Get() && Get().m_Initialized; } }

    /// <summary>
    /// The flag check means OnInitialized fires only once per instance, whether the server start or
    /// the first client rebuild gets here first.
    /// </summary>
    protected void SetInitialized()
    {
        if (!m_Initialized)
        {
            m_Initialized = true;

            Utils.SafeInvoke(SkillManager.OnInitialized);
        }
    }

    /// <summary>
    /// Binds both sync lists to this behaviour with their registered ids before any network start,
    /// and listens for save resets until OnDestroy.
    /// </summary>
    void Awake()
    {
        this.AssignSingletonRef(ref _instance);

        SaveGame.OnReset += OnReset;

        m_AgentDataSyncList.InitializeBehaviour(this, kListm_AgentDataSyncList);
        m_SyncedSkillLevels.InitializeBehaviour(this, kListm_SyncedSkillLevels);
    }

    /// <summary>
    /// A pure client copies the initially received contents into its local lists and rebuilds at
    /// once with initialize true, so every skill's effects are applied to the agents. A host skips
    /// this because its accessors already point at the synced lists.
    /// </summary>
    public override void OnStartClient()
    {
        base.OnStartClient();

        m_AgentDataSyncList.Callback += OnAgentDataSynced;
        m_SyncedSkillLevels.Callback += OnSkillDataSynced;

        if (!isServer)
        {
            m_AgentDataListCL.AddRange(m_AgentDataSyncList);
            m_SkillLevelsCL.AddRange(m_SyncedSkillLevels);

            UpdateDirtyClient(true);
        }
    }

    /// <summary>
    /// Servers never set the flag; NotifySkillDataChanged raises their event directly.
    /// </summary>
    void DirtyClient()
    {
        if (!isServer)
        {
            m_DirtyClient = true;
        }
    }

    void OnSkillDataSynced(SyncList<int>.Operation op, int itemindex)
    {
        NotifySkillDataChanged();
    }

    void OnAgentDataSynced(SyncList<AgentData._AgentData>.Operation op, int itemindex)
    {
        NotifySkillDataChanged();
    }

    /// <summary>
    /// A client defers the event to Update, so listeners only see it after the client copies have
    /// been rebuilt.
    /// </summary>
    void NotifySkillDataChanged()
    {
        if (isServer)
        {
            Utils.SafeInvoke(OnSkillDataChanged);
        }
        else
        {
            DirtyClient();
        }
    }

    void Update()
    {
        if (m_DirtyClient)
        {
            UpdateDirtyClient();
        }
    }

    /// <summary>
    /// The snapshot is read with GeneratingClientSave on, so it reflects the synced data. The flag
    /// must be off again before FromSave, so SetSkillLevel and AddAgentData write into the client
    /// lists rather than the sync lists. RemoveSkill then reads the old client-side level, which is
    /// how changed skills are detected.
    /// </summary>
    void UpdateDirtyClient(bool initialize = false)
    {
        m_DirtyClient = false;
        GeneratingClientSave = true;
        SaveSkillManager ss = new SaveSkillManager(this);
        GeneratingClientSave = false;
        FromSave(ss, initialize);

        Utils.SafeInvoke(OnSkillDataChanged);
        SetInitialized();
    }

    void OnDestroy()
    {
        SaveGame.OnReset -= OnReset;

        this.ReleaseSingletonRef(ref _instance);
    }

    /// <summary>
    /// A 0 slot is appended before each SetSkillLevel, so its RemoveSkill sees level 0, which
    /// yields no modifiers and no abilities, before the start level is applied. The slot lands at
    /// index i, which is what IndexOf finds for that definition.
    /// </summary>
    void InitializeSkillLevelData()
    {
        for (int i = 0; i < m_SkillDefinitions.Count; i++)
        {
            SkillLevels.Add(0);
            SetSkillLevel(m_SkillDefinitions[i].m_ID, m_SkillDefinitions[i].m_StartLevel);
        }
    }

    void InitializeAgentData()
    {
        ClearAgentData();
        // One record for each AgentClass value, NONE included, so (int)class is always a valid
        // index.
        var num = Enum.GetValues(typeof(AgentAI.AgentClass)).Length;
        for (int i = 0; i < num; i++)
        {
            AddAgentData(new AgentData());
        }
    }

    public override void OnStartServer()
    {
        // Records and start levels are built before the snapshot, so a reset returns to zero XP
        // and the start levels.
        InitializeAgentData();
        InitializeSkillLevelData();

        m_DefaultState = new SaveSkillManager(this);

        // Sets the flag and raises OnInitialized through SetInitialized.
        SetInitialized();
        base.OnStartServer();
    }

    private void AddAgentData(AgentData agentData)
    {
        AgentDataList.Add(agentData);
    }

    /// <summary>
    /// The -1 entry comes first; Dictionary.Add throws ArgumentException if two definitions share
    /// an id, so skill ids must be unique and never -1.
    /// </summary>
    public Dictionary<int, string> GetSkillIdsAndNames()
    {
        var dic = new Dictionary<int, string>();
        dic.Add(-1, "< Empty >");
        foreach (SkillData sd in m_SkillDefinitions)
        {
            dic.Add(sd.m_ID, sd.m_Name);
        }
        return dic;
    }

    public List<int> GetSkillIDs(AgentAI.AgentClass c)
    {
        var ids = new List<int>();
        foreach (SkillData sd in m_SkillDefinitions)
        {
            if (c == sd.m_AgentClass)
            {
                ids.Add(sd.m_ID);
            }
        }

        return ids;
    }

    /// <summary>
    /// The id must name a defined skill; otherwise GetSkillData returns null and this call throws.
    /// The same holds for the two getters below and for GetStartLevel and GetUniqueID.
    /// </summary>
    public ModifierData5L[] GetModifiers(int id, int level)
    {
        SkillData sd = GetSkillData(id);

        return sd.GetModifiers(level);
    }

    public int[] GetAbilityIDs(int id, int level)
    {
        SkillData sd = GetSkillData(id);

        return sd.GetAbilityIDs(level);
    }

    public List<int> GetBlueprintIDs(int id, int level)
    {
        SkillData sd = GetSkillData(id);

        return sd.GetBlueprintIDs(level);

    }

    public int GetStartLevel(int id)
    {
        return GetSkillData(id).m_StartLevel;
    }


    public SkillData GetSkillData(int id)
    {
        foreach (SkillData skillData in m_SkillDefinitions)
        {
            if (skillData.m_ID == id)
            {
                return skillData;
            }
        }

        Debug.LogError("Definition not found for Skill with id: " + id);

        return null;
    }

    public string GetSkillName(int id)
    {
        SkillManager.SkillData sd = GetSkillData(id);
        if (sd != null)
        {
            return sd.m_Name;
        }
        return string.Empty;
    }

    /// <summary>
    /// The cap is the number of level entries, and it is 0 for an unknown id.
    /// </summary>
    public int GetLevelCap(int id)
    {
        SkillManager.SkillData sd = GetSkillData(id);
        if (sd != null)
        {
            return sd.m_LevelData.Length;
        }

        return 0;
    }

    public int GetTotalProgression()
    {
        return (m_BaseSkillPointProgressionValue * m_MaxSkillPoints * 4);
    }

    /// <summary>
    /// Sums over every record, the NONE slot included; classes at levels 3 and 5 with all others at
    /// 0 give 50 * 8 = 400.
    /// </summary>
    public int GetCurrentProgression()
    {
        int iCurrentProgression = 0;
        for (int i = 0; i < AgentDataList.Count; i++)
        {
            iCurrentProgression += m_BaseSkillPointProgressionValue * GetAgentSkillData(i).m_CurrentLevel;
        }
        return iCurrentProgression;
    }

    public ulong GetUniqueID(int id)
    {
        SkillData sd = GetSkillData(id);

        return sd.m_UniqueID;
    }

    /// <summary>
    /// A null next level means the skill is already at its last level; otherwise the owning class's
    /// available points must cover that level's cost.
    /// </summary>
    public bool CanAddLevel(SkillData skillData)
    {
        if (skillData.GetNextLevelData() == null)
        {
            return false;
        }

        return GetAgentSkillData(skillData.m_AgentClass).m_AvailableSkillPoints >= skillData.GetNextLevelData().m_SkillPointCost;
    }

    /// <summary>
    /// Points are spent before SetSkillLevel, and the agent is told only after the new effects are
    /// applied. Returns false, changing nothing, when the skill is capped or the points are short.
    /// </summary>
    public bool AddLevel(int id)
    {
        SkillData skillData = GetSkillData(id);

        if (CanAddLevel(skillData))
        {
            var skillLevelData = skillData.GetNextLevelData();

            int level = skillData.CurrentLevel + 1;

            SpendSkillPoints(skillData.m_AgentClass, skillLevelData.m_SkillPointCost);

            SetSkillLevel(id, level);

            var agent = AgentAI.GetAgent(skillData.m_AgentClass);

            if (agent != null)
            {
                agent.SkillUpdated();
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Only pass 0 acts; FromSave is called with initialize true, so every skill is reapplied from
    /// the default state.
    /// </summary>
    public void OnReset(int pass, bool lastPass)
    {
        if (pass == 0 && m_DefaultState != null)
        {
            FromSave(m_DefaultState);
        }
    }

    /// <summary>
    /// The old level's effects must be removed while it is still stored; after CurrentLevel is
    /// written, that level can no longer be read. Writing CurrentLevel also raises the skill's
    /// OnSkillIncrease event.
    /// </summary>
    void SetSkillLevel(int id, int level)
    {
        SkillData skillData = GetSkillData(id);

        RemoveSkill(id, skillData.CurrentLevel);

        skillData.CurrentLevel = level;

        AddSkill(id, skillData.CurrentLevel);
    }

    void SetCurrentSkillLevel(SkillData skillData, int level)
    {
        // Finds the slot by id; an id with no definition gives -1, and the indexer then throws.
        int idx = IndexOf(skillData);

        SkillLevels[idx] = level;
    }

    /// <summary>
    /// Logs and returns 0 when the slot does not exist yet, for example when a client reads before
    /// its list is filled.
    /// </summary>
    public int GetCurrentSkillLevel(SkillData skillData)
    {
        int idx = m_SkillDefinitions.FindIndex(sd => (sd.m_ID == skillData.m_ID));

        if (SkillLevels == null || idx >= SkillLevels.Count)
        {
            Debug.LogError(transform.name + " Skill Level out of range sdIndex " + idx+" "+ SkillLevels);
            return 0;
        }

        return SkillLevels[idx];
    }

    int IndexOf(SkillData skillData)
    {
        return m_SkillDefinitions.FindIndex(sd => (sd.m_ID == skillData.m_ID));
    }

    [Server]
    public void AddXP(AgentAI.AgentClass aClass, float amount, bool trickleOn = true)
    {
        // The [Server] attribute alone does not stop a client call, so this guard logs and returns
        // before anything changes.
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void SkillManager::AddXP(AgentAI/AgentClass,System.Single,System.Boolean)' called on client");
            return;
        }
        int classIndex = (int)aClass;
        // The cast builds a new AgentData from the struct entry, so changes only reach the list
        // through SaveAgentData.
        AgentData agentData = (AgentData)(AgentDataList[classIndex]);

        if (float.IsNaN(amount))
        {
            Debug.LogError("add a nan to XP for " + aClass);
            return;
        }

        // A capped class gets no XP and, because this return comes before the trickle loop, passes
        // none on to the other classes.
        if (agentData.m_CurrentLevel >= m_MaxSkillPoints)
        {
            return;
        }

        // Negative amounts can remove XP, but never below zero.
        agentData.m_XP = Mathf.Max(0, agentData.m_XP + amount);

        float xpRequired = GetXPRequired(agentData.m_CurrentLevel);

        // At most one level per call: at level 0 (500 needed), adding 1200 gives level 1 with 700
        // XP, even though level 1 only needs 625; the next call finishes that level.
        if (agentData.m_XP >= xpRequired)
        {
            agentData.m_XP -= xpRequired;
            agentData.m_AvailableSkillPoints += 1;
            agentData.m_SkillPointsAcknowledged = false;
            agentData.m_CurrentLevel++;
            // Written back before the progression and the agent read the new level.
            SaveAgentData(agentData, classIndex);

            ProgressionManager.Get().CalcProgression();

            AgentAI agent = AgentAI.GetAgent(aClass);

            if (agent != null)
            {
                agent.GetComponent<Skills>().LevelUp();
            }

            // Leftover XP is dropped once the cap is reached, so a capped class shows empty
            // progress.
            if (agentData.m_CurrentLevel >= m_MaxSkillPoints)
            {
                agentData.m_XP = 0;
            }
        }

        // Every other agent class (not NONE, which is no agent) gets amount * m_TrickleAmount with
        // trickle off, so it never cascades. Example: 100 XP gives 25 to each other class.
        if (trickleOn)
        {
            var numTypes = Enum.GetValues(typeof(AgentAI.AgentClass)).Length;

            for ( var n=0; n< numTypes;++n)
            {
                if (n != (int)aClass && n != (int)AgentAI.AgentClass.NONE)
                {
                    AddXP((AgentAI.AgentClass)n, amount * m_TrickleAmount, false);
                }
            }
        }

        // Final write, which also covers XP changes that did not cause a level-up.
        SaveAgentData(agentData, classIndex);
    }

    /// <summary>
    /// The struct Equals compares all four fields; the list slot is only assigned when a field
    /// actually differs.
    /// </summary>
    private void SaveAgentData(AgentData aData, int index)
    {
        AgentData._AgentData asrc = aData;
        AgentData._AgentData alocal = AgentDataList[index];

        if (!asrc.Equals(alocal))
        {
            AgentDataList[index] = aData;
        }
    }


    /// <summary>
    /// The exponent is level + 1: level 2 needs 400 * 1.25^3, about 781 XP.
    /// </summary>
    public float GetXPRequired(int skillPoint)
    {
        return m_BaseXPRequired * Mathf.Pow(m_XPMultiplier, (skillPoint + 1));
    }

    /// <summary>
    /// Points never go negative; when they are short, this returns false and leaves the record
    /// untouched.
    /// </summary>
    public bool SpendSkillPoints(AgentAI.AgentClass aClass, int p)
    {
        AgentData agentData = (AgentData)(AgentDataList[(int)aClass]);

        if (agentData.m_AvailableSkillPoints >= p)
        {
            agentData.m_AvailableSkillPoints -= p;
            SaveAgentData(agentData, (int)aClass);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Does nothing while the class has no spawned agent. Modifiers are tagged with the skill's
    /// unique id so RemoveSkill can take back the same set. Blueprints are awarded only on the
    /// server and only if not already owned.
    /// </summary>
    void AddSkill(int id, int level)
    {
        AgentAI agent = AgentAI.GetAgent(GetSkillData(id).m_AgentClass);

        if (agent != null)
        {
            Modifiers m = agent.GetComponent<Modifiers>();

            m.AddModifiers(GetModifiers(id, level), GetUniqueID(id));

            if (isServer)
            {
                var blueprints = GetBlueprintIDs(id, level);

                if (blueprints != null)
                {
                    foreach (var bpId in blueprints)
                    {
                        if (!Manager.GetItemManager().HasBlueprint(bpId))
                        {
                            Manager.GetItemManager().AwardBlueprint(bpId);
                        }
                    }
                }
            }

            Abilities a = agent.GetComponent<Abilities>();

            a.AddAbilities(GetAbilityIDs(id, level));
        }
    }

    /// <summary>
    /// Mirrors AddSkill but takes back no blueprints; returns what RemoveAbilities returns, or null
    /// when no agent exists.
    /// </summary>
    List<Ability> RemoveSkill(int id, int level)
    {
        AgentAI agent = AgentAI.GetAgent(GetSkillData(id).m_AgentClass);

        if (agent != null)
        {
            Modifiers m = agent.GetComponent<Modifiers>();

            m.RemoveModifiers(GetModifiers(id, level), GetUniqueID(id));

            Abilities a = agent.GetComponent<Abilities>();

            return a.RemoveAbilities(GetAbilityIDs(id, level));
        }

        return null;
    }

    /// <summary>
    /// Assumes the class has a spawned agent, since its transform is used without a check.
    /// </summary>
    public void PrintXPDebug(AgentAI.AgentClass aClass)
    {
        AgentAI agent = AgentAI.GetAgent(aClass);

        AgentData agentData = (AgentData)(AgentDataList[(int)aClass]);

        DEBUG_text.SetText(agent.transform, "XP: " + agentData.m_XP + " / " + GetXPRequired(agentData.m_CurrentLevel), false);
        DEBUG_text.SetText(agent.transform, "Available Skill Points: " + agentData.m_AvailableSkillPoints, false);
        DEBUG_text.SetText(agent.transform, "Current Skill Level : " + agentData.m_CurrentLevel, false);
    }

    /// <summary>
    /// Progress through the current level, for example 250 / 500 = 0.5.
    /// </summary>
    public float GetXpProgressPct(AgentAI.AgentClass aClass)
    {
        var dataByAgentClass = GetAgentSkillData(aClass);

        return dataByAgentClass.m_XP / GetXPRequired(dataByAgentClass.m_CurrentLevel);
    }

    public int GetCurrentAgentLevel(AgentAI.AgentClass aClass)
    {
        return GetAgentSkillData(aClass).m_CurrentLevel;
    }

    /// <summary>
    /// Removes and re-adds each of the class's skills at its stored level, so the agent's Modifiers
    /// and Abilities components match the stored levels again.
    /// </summary>
    public void ReassignSkills(AgentAI.AgentClass aClass)
    {
        var listSkillIDs = GetSkillIDs(aClass);

        foreach (var id in listSkillIDs)
        {
            var data = GetSkillData(id);
            RemoveSkill(id, data.GetCurrentLevel());
            AddSkill(id, data.GetCurrentLevel());
        }
    }

    public void DoEditor()
    {
    }

    /// <summary>
    /// Averages m_StealthVsCombat over the class's skills that have a level above 0; with none, it
    /// returns 0.
    /// </summary>
    internal float GetAgentStealthVsCombat(AgentAI.AgentClass aClass)
    {
        float svc = 0f;
        int ct = 0;
        for (int i = 0; i < m_SkillDefinitions.Count; ++i)
        {
            if (m_SkillDefinitions[i].m_AgentClass == aClass && m_SkillDefinitions[i].GetCurrentLevel() > 0)
            {
                svc += m_SkillDefinitions[i].m_StealthVsCombat;
                ct += 1;
            }
        }

        if (ct > 0)
        {
            svc /= (float)ct;
        }

        return svc;
    }

    [Server]
    public void AddAllSkills()
    {
        // Same client guard as AddXP.
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void SkillManager::AddAllSkills()' called on client");
            return;
        }
        var values = Enum.GetValues(typeof(AgentAI.AgentClass)).Cast<AgentAI.AgentClass>();

        foreach (var v in values)
        {
            if (v != AgentAI.AgentClass.NONE)
            {
                // Each call passes exactly the XP the current level needs, so every call gives one
                // level until the cap; with trickle on, each call also gives XP to the other
                // classes.
                for (int i = 0; i < m_MaxSkillPoints; i++)
                {
                    AddXP(v, GetXPRequired(Manager.GetSkillManager().GetCurrentAgentLevel(v)));
                }

                var skillsInClass = from skillData in m_SkillDefinitions where skillData.m_AgentClass == v select skillData;

                foreach (var skill in skillsInClass)
                {
                    // Buys levels until the skill is capped or the class runs out of points.
                    while (CanAddLevel(skill))
                    {
                        Manager.GetSkillManager().AddLevel(skill.m_ID);
                    }
                }
            }
        }
    }

    [Server]
    internal void ResetAgentSkills(AgentAI.AgentClass aClass)
    {
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void SkillManager::ResetAgentSkills(AgentAI/AgentClass)' called on client");
            return;
        }
        // The record is zeroed and written back before the skills are touched.
        AgentData agentData = (AgentData)(AgentDataList[(int)aClass]);

        agentData.m_XP = 0f;
        agentData.m_CurrentLevel = 0;
        agentData.m_AvailableSkillPoints = 0;
        agentData.m_SkillPointsAcknowledged = false;

        SaveAgentData(agentData, (int)aClass);

        var listSKillsIndex = GetSkillIDs(aClass);

        foreach (var v in listSKillsIndex)
        {
            var data = GetSkillData(v);

            // Effects are removed at the level still stored, before the start level overwrites it.
            RemoveSkill(v, data.GetCurrentLevel());

            data.CurrentLevel = data.m_StartLevel;

            var startLevel = data.m_StartLevel;
            // For id 33 under Manager.RealtimeWithPause, the CurrentLevel getter reports MaxLevel,
            // so this skill is re-added at that level instead of its start level.
            if (Manager.RealtimeWithPause && data.m_ID == 33)
            {
                startLevel = data.CurrentLevel;
            }

            if (startLevel > 0)
            {
                AddSkill(v, startLevel);
            }
        }
    }

    public AgentAI.AgentClass GetSkillAgentClass(int skillId)
    {
        var skillData = GetSkillData(skillId);

        return skillData.m_AgentClass;
    }

    void UNetVersion()
    { }

    /// <summary>
    /// Client-side handler for incoming changes to the agent list; if no client is active, it logs
    /// and drops the message.
    /// </summary>
    protected static void InvokeSyncListm_AgentDataSyncList(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("SyncList m_AgentDataSyncList called on server.");
            return;
        }
        ((SyncListStruct<AgentData._AgentData>)((SkillManager)obj).m_AgentDataSyncList).HandleMsg(reader);
    }

    protected static void InvokeSyncListm_SyncedSkillLevels(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("SyncList m_SyncedSkillLevels called on server.");
            return;
        }
        ((SyncListInt)((SkillManager)obj).m_SyncedSkillLevels).HandleMsg(reader);
    }

    /// <summary>
    /// Registers both list handlers under their fixed ids, and the CRC entry, once per type before
    /// any instance exists.
    /// </summary>
    static SkillManager()
    {
        kListm_AgentDataSyncList = 384284824;
        NetworkBehaviour.RegisterSyncListDelegate(typeof(SkillManager), kListm_AgentDataSyncList, new NetworkBehaviour.CmdDelegate(InvokeSyncListm_AgentDataSyncList));
        kListm_SyncedSkillLevels = 844419990;
        NetworkBehaviour.RegisterSyncListDelegate(typeof(SkillManager), kListm_SyncedSkillLevels, new NetworkBehaviour.CmdDelegate(InvokeSyncListm_SyncedSkillLevels));
        NetworkCRC.RegisterBehaviour("SkillManager", 0);
    }

    /// <summary>
    /// A full write sends both lists. Otherwise the dirty mask is written once, followed by each
    /// dirty list (bit 1 for agents, bit 2 for levels). The mask is still written when nothing is
    /// dirty, and the return value tells whether anything was.
    /// </summary>
    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        if (forceAll)
        {
            Unity.GeneratedNetworkCode._WriteStructAgentDataSyncListStruct_AgentData(writer, m_AgentDataSyncList);
            SyncListInt.WriteInstance(writer, m_SyncedSkillLevels);
            return true;
        }
        bool flag = false;
        if ((base.syncVarDirtyBits & 1u) != 0u)
        {
            if (!flag)
            {
                writer.WritePackedUInt32(base.syncVarDirtyBits);
                flag = true;
            }
            Unity.GeneratedNetworkCode._WriteStructAgentDataSyncListStruct_AgentData(writer, m_AgentDataSyncList);
        }
        if ((base.syncVarDirtyBits & 2u) != 0u)
        {
            if (!flag)
            {
                writer.WritePackedUInt32(base.syncVarDirtyBits);
                flag = true;
            }
            SyncListInt.WriteInstance(writer, m_SyncedSkillLevels);
        }
        if (!flag)
        {
            writer.WritePackedUInt32(base.syncVarDirtyBits);
        }
        return flag;
    }

    /// <summary>
    /// Must read in the same order as OnSerialize writes: both lists for the initial state,
    /// otherwise the mask and then whichever lists it flags.
    /// </summary>
    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        if (initialState)
        {
            Unity.GeneratedNetworkCode._ReadStructAgentDataSyncListStruct_AgentData(reader, m_AgentDataSyncList);
            SyncListInt.ReadReference(reader, m_SyncedSkillLevels);
            return;
        }
        int num = (int)reader.ReadPackedUInt32();
        if ((num & 1) != 0)
        {
            Unity.GeneratedNetworkCode._ReadStructAgentDataSyncListStruct_AgentData(reader, m_AgentDataSyncList);
        }
        if ((num & 2) != 0)
        {
            SyncListInt.ReadReference(reader, m_SyncedSkillLevels);
        }
    }

    /// <summary>
    /// Effects and cost of one skill level; levels are numbered from 1, so m_LevelData[0] describes
    /// level 1.
    /// </summary>
    [Serializable]
    public class SkillLevelData
    {
        public ModifierData5L[] m_Modifiers = null;
        public List<int> m_AbilityIDs = null;
        public bool m_Expanded = false;
        public int m_SkillPointCost = 1;
        public List<int> m_BlueprintItemIDs = new List<int>();
    }

    public class SaveSkillManager
    {
        public List<AgentData> m_Agents = new List<AgentData>();
        public List<SaveSkillData> m_Skills = new List<SaveSkillData>();

        public SaveSkillManager()
        {

        }

        /// <summary>
        /// Skips the -1 placeholder and stores each defined skill's CurrentLevel, which reads from
        /// the synced list when GeneratingClientSave is on.
        /// </summary>
        public SaveSkillManager(SkillManager sm)
        {
            var ids_and_names = sm.GetSkillIdsAndNames();

            foreach (KeyValuePair<int, string> kvp in ids_and_names)
            {
                if (kvp.Key >= 0)
                {
                    m_Skills.Add(new SaveSkillData(sm.GetSkillData(kvp.Key)));
                }
            }

            foreach (var ad in sm.AgentDataList)
            {
                // Each list entry is converted into a new AgentData, so later changes to the list
                // do not alter the snapshot.
                m_Agents.Add(ad);
            }
        }
    }

    public class SaveSkillData
    {
        public int m_ID = 0;
        public int m_Level = 0;

        public SaveSkillData()
        {

        }

        public SaveSkillData(SkillData sData)
        {
            m_ID = sData.m_ID;
            m_Level = sData.CurrentLevel;
        }
    }

    public class AgentData
    {
        /// <summary>
        /// Fallback returned by GetAgentSkillData for a missing index; every field is -1.
        /// </summary>
        public static AgentData None = new AgentData(-1, -1, -1);

        public float m_XP = 0;
        public int m_CurrentLevel = 0;
        public int m_AvailableSkillPoints = 0;
        public bool m_SkillPointsAcknowledged; // A switch to disable the upgrade button notification: on/off
        public AgentData() { }

        public AgentData(int xp, int level, int skillPoints)
        {
            m_XP = xp;
            m_CurrentLevel = level;
            m_AvailableSkillPoints = skillPoints;
        }

        /// <summary>
        /// A NaN XP value is logged and replaced with 3500 so it cannot spread through AddXP's
        /// math.
        /// </summary>
        public AgentData(AgentData ad)
        {
            m_XP = ad.m_XP;
            m_CurrentLevel = ad.m_CurrentLevel;
            m_AvailableSkillPoints = ad.m_AvailableSkillPoints;
            m_SkillPointsAcknowledged = ad.m_SkillPointsAcknowledged;

            if (float.IsNaN(m_XP))
            {
                Debug.LogError(" XP == NAN reset to 3500");
                m_XP = 3500;
            }
        }

        // Use to create the SyncLis<AgentData>
        public struct _AgentData
        {
            public float m_XP;
            public int m_CurrentLevel;
            public int m_AvailableSkillPoints;
            public bool m_SkillPointsAcknowledged;

            // Cast implicit from AgentData
            public static implicit operator _AgentData(AgentData src)
            {
                // These two conversions let code read AgentDataList entries as AgentData and
                // assign AgentData back, always by copying all four fields.
                var ret = new _AgentData();
                ret.m_XP = src.m_XP;
                ret.m_CurrentLevel = src.m_CurrentLevel;
                ret.m_AvailableSkillPoints = src.m_AvailableSkillPoints;
                ret.m_SkillPointsAcknowledged = src.m_SkillPointsAcknowledged;
                return ret;
            }

            // Cast implicit to AgentData
            public static implicit operator AgentData(_AgentData src)
            {
                return new AgentData
                {
                    m_XP = src.m_XP,
                    m_CurrentLevel = src.m_CurrentLevel,
                    m_AvailableSkillPoints = src.m_AvailableSkillPoints,
                    m_SkillPointsAcknowledged = src.m_SkillPointsAcknowledged
                };
            }
        }

        // Used for syncing the list
        public class AgentDataSyncListStruct : SyncListStruct<AgentData._AgentData>
        {
            /// <summary>
            /// Level and points are written as packed unsigned ints; DeserializeItem must read the
            /// fields back in this same order.
            /// </summary>
            public override void SerializeItem(NetworkWriter writer, AgentData._AgentData item)
            {
                writer.Write(item.m_XP);
                writer.WritePackedUInt32((uint)item.m_CurrentLevel);
                writer.WritePackedUInt32((uint)item.m_AvailableSkillPoints);
                writer.Write(item.m_SkillPointsAcknowledged);
            }

            public override AgentData._AgentData DeserializeItem(NetworkReader reader)
            {
                return new AgentData._AgentData
                {
                    m_XP = reader.ReadSingle(),
                    m_CurrentLevel = (int)reader.ReadPackedUInt32(),
                    m_AvailableSkillPoints = (int)reader.ReadPackedUInt32(),
                    m_SkillPointsAcknowledged = reader.ReadBoolean()
                };
            }
        }
    }

    [Serializable]
    public class SkillData
    {
        /// <summary>
        /// Subscribers to OnSkillIncrease are called every time CurrentLevel is assigned, whether
        /// the level goes up, down or stays the same.
        /// </summary>
        public delegate void OnSkillIncreaseDelegate(SkillData sData);

        public event OnSkillIncreaseDelegate OnSkillIncrease;

        public float m_StealthVsCombat = 0;

        public bool m_AvailableFor_ALPHA_BETA_EARLYACCESS = false;
        /// <summary>
        /// Set at construction from UID.CreateUniqueID; used as the tag that pairs added and
        /// removed modifiers.
        /// </summary>
        public uint m_UniqueID = 0;
        public string m_Name;
        public int m_ID = 0;
        public AgentAI.AgentClass m_AgentClass;
        public SkillLevelData m_PersistantData;
        public SkillLevelData[] m_LevelData;
        public int m_StartLevel = 0;
        public string m_Description;
        public Sprite m_IconSprite = null;
        public bool m_Expanded = false;
        bool m_DescriptionExpanded = false;

        public SkillData()
        {
            m_PersistantData = new SkillLevelData();
            m_LevelData = new SkillLevelData[0];

            m_UniqueID = UID.CreateUniqueID();
        }

        /// <summary>
        /// The level is not stored on the definition; it is read from and written to SkillManager's
        /// SkillLevels through the singleton.
        /// </summary>
        public int CurrentLevel
        {
            get
            {
                // Under Manager.RealtimeWithPause, id 33 always reports its max level, whatever is
                // stored.
                if (Manager.RealtimeWithPause && m_ID == 33)
                {
                    return this.MaxLevel();
                }
                return Manager.GetSkillManager().GetCurrentSkillLevel(this);
            }
            set
            {
                Manager.GetSkillManager().SetCurrentSkillLevel(this, value);

                if (OnSkillIncrease != null)
                {
                    OnSkillIncrease(this);
                }
            }
        }

        public int MaxLevel()
        {
            return m_LevelData.Length;
        }

        public int GetCurrentLevel()
        {
            return CurrentLevel;
        }

        /// <summary>
        /// Does not take Skill Level restrictions into Account
        /// </summary>
        /// <returns></returns>
        public int NextLevel()
        {
            // With 3 levels, current level 2 gives 3 and current level 3 gives 0.
            return CurrentLevel >= m_LevelData.Length ? 0 : CurrentLevel + 1;
        }

        /// <summary>
        /// Level 0 or below yields an empty array; any positive level adds the persistent
        /// modifiers. A level past the end logs and returns only the persistent modifiers.
        /// </summary>
        public ModifierData5L[] GetModifiers(int level)
        {
            var modifierData = new List<ModifierData5L>();

            if (level > 0)
            {
                modifierData.AddRange(m_PersistantData.m_Modifiers);

                if (level - 1 >= m_LevelData.Length)
                {
                    Debug.LogError("GetModifiers: trying to read off end of level data array level: " + level + " m_LevelData.Length " + m_LevelData.Length);
                }
                else
                {
                    modifierData.AddRange(m_LevelData[level - 1].m_Modifiers);
                }
            }

            return modifierData.ToArray(); ;
        }

        public int[] GetAbilityIDs(int level)
        {
            var abilityIDs = new List<int>();

            if (level > 0)
            {
                abilityIDs.AddRange(m_PersistantData.m_AbilityIDs);

                if (level - 1 >= m_LevelData.Length)
                {
                    Debug.LogError("GetAbilityIDs: trying to read off end of level data array level: " + level + " m_LevelData.Length " + m_LevelData.Length);
                }
                else
                {
                    abilityIDs.AddRange(m_LevelData[level - 1].m_AbilityIDs);
                }
            }

            return abilityIDs.ToArray();
        }

        public List<int> GetBlueprintIDs(int level)
        {
            // Blueprints come only from the persistent data, so every positive level gives the
            // same list; null when it is empty or missing.
            if (level > 0 && m_PersistantData.m_BlueprintItemIDs != null && m_PersistantData.m_BlueprintItemIDs.Count > 0)
            {
                return m_PersistantData.m_BlueprintItemIDs;
            }

            return null;
        }

        public SkillLevelData GetCurrentLevelData()
        {
            return GetSkillLevelData(CurrentLevel);
        }

        public SkillLevelData GetSkillLevelData(int level)
        {
            // Level 1 maps to m_LevelData[0]; 0, negative values, or values past the end give
            // null.
            return level <= 0 || level > m_LevelData.Length ? null : m_LevelData[level - 1];
        }

        public SkillLevelData GetNextLevelData()
        {
            return GetSkillLevelData(CurrentLevel + 1);
        }

        public int GetSkillPointsRequiredForNextLevel()
        {
            // Returns -1 when the skill is already at its last level.
            return GetNextLevelData() != null ? GetNextLevelData().m_SkillPointCost : -1;
        }

        public string GetTitle()
        {
            return TextManager.GetLoc("SKILL_" + m_Description + "_TITLE");
        }

        private bool InAMultiplayerGameWithOthers()
        {
            return Manager.GetNetworkManager().PlayerManager.AllPlayers.Count > 1;
        }

        /// <summary>
        /// Builds localized text from keys of the form SKILL_&lt;m_Description&gt;_NN. Level
        /// details come from the next level's data when nextLevel is true and one exists, or when
        /// the current level has no data; otherwise they come from the current level.
        /// </summary>
        public string GetDescription(bool nextLevel)
        {
            var text = TextManager.GetLoc("SKILL_" + m_Description + "_00");

            text += "\n";

            InfoManager iMan = Manager.GetInfoManager();

            SkillLevelData currentLvlData = GetCurrentLevelData();
            SkillLevelData nextLevelData = GetNextLevelData();

            // Level description
            int level = CurrentLevel;

            if (nextLevel)
            {
                level++;
            }

            // The level is padded to two digits, so level 3 looks up the suffix _03; the line is
            // skipped when that key does not exist.
            string key = "SKILL_" + m_Description + "_" + string.Format("{0:00}", level);

            if (TextManager.HasToken(key))
            {
                text += TextManager.GetLoc(key) + "\n";
            }

            // Ablities

            var lvl = currentLvlData;
            if (lvl == null || (nextLevel && nextLevelData != null))
            {
                lvl = nextLevelData;
            }

            foreach (int abilityId in lvl.m_AbilityIDs)
            {
                string ability_description = Manager.GetAbilityManager().GetDescription(abilityId);
                if (ability_description.Length > 0)
                {
                    text += ability_description + "\n";
                }
            }

            text += "\n";

            // Stats

            foreach (ModifierData5L md in lvl.m_Modifiers)
            {
                // Holds the current level's modifier of the same type, so a next-level preview can
                // show the change from the current value; without one, it equals md and no change
                // is shown.
                ModifierData5L mdNext = null;

                if (currentLvlData != null)
                {
                    foreach (ModifierData5L md2 in currentLvlData.m_Modifiers)
                    {
                        if (md2.m_Type == md.m_Type)
                        {
                            mdNext = md2;
                        }
                    }
                }

                if (mdNext == null)
                {
                    mdNext = md;
                }

                text += " > " + iMan.GetDescription(md.m_Type, md.m_Ammount);
                if (mdNext != null)
                {
                    if (md.m_Ammount != mdNext.m_Ammount)
                    {
                        text += string.Format(" ({0})", ModifierTypes.FormatDelta(md.m_Type, md.m_Ammount, mdNext.m_Ammount));
                    }
                    text += "\n";
                }
            }

            text += "\n";

            // Blueprints
            var bps = this.GetBlueprintIDs(CurrentLevel + 1);
            if (bps != null)
            {
                text += "\n" + TextManager.GetLoc("BLUEPRINTS") + ":";
                foreach (var bpId in bps)
                {
                    string s = Manager.GetItemManager().GetItemData(bpId).m_LocName;
                    if (s.Length > 0)
                    {
                        text += "\n   * " + s;
                    }
                }
                text += "\n";
            }

            return TextManager.GenericFiltering(text); ;
        }
    }
}
