/*
 * Keeps the roster of clone templates (CloneableData) for a networked Unity game and mirrors each
 * entry to clients by spawning a NetworkCloneableData object for it. On the server, entries are
 * built from a live entity or a prefab, get an id from the synced counter, are stored in
 * m_Cloneables and spawned. Every peer collects the spawned objects through the static
 * OnClonebleDataAdded event, and clients read their list from those objects. Adds, deletes, loads
 * and remote changes all raise OnCloneablesChanged. Applying a clone writes its modifiers into one
 * synced list per agent class. Resets and loads go through SaveCloneManager snapshots.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Networking;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;
[NetworkSettings( channel = 0)]
public class CloneManager : NetworkBehaviour
{

 #region public members

    /// <summary>
    /// Assigned in Awake through AssignSingletonRef and released in OnDestroy; Get returns it
    /// unchecked.
    /// </summary>
    private static CloneManager _instance;

    /// <summary>
    /// Instantiated once per cloneable in SpawnCloneableData; registered with SrNetworkManager in
    /// Awake.
    /// </summary>
    public NetworkCloneableData m_NetworkCloneableDataTemplate;
    
    /// <summary>
    /// As a SyncVar the server's value reaches clients; NewCloneableData post-increments it, and
    /// FromSave raises it past the highest loaded id.
    /// </summary>
    [SyncVar]
    protected int m_NextCloneId = 1;

    /// <summary>
    /// GetCloneableDataList reads this list only when isServer; clients read the networked objects
    /// instead.
    /// </summary>
    public readonly List<CloneableData> m_Cloneables = new List<CloneableData>();

    /// <summary>
    /// Filled on every peer by OnCloneableDataAdded and shrunk by OnCloneableDestroyed.
    /// </summary>
    public readonly List<NetworkCloneableData> m_NetworkedCloneableDatas = new List<NetworkCloneableData>();

    /// <summary>
    /// One synced list per agent class, chosen by GetAgentCloneModifiers and overwritten by
    /// ApplyAndDegrade through SyncFrom.
    /// </summary>
    public readonly SyncListModifiers m_SoldierModifiers = new SyncListModifiers();
    public readonly SyncListModifiers m_SupportModifiers = new SyncListModifiers();
    public readonly SyncListModifiers m_HackerModifiers  = new SyncListModifiers();
    public readonly SyncListModifiers m_AssassinModifiers  = new SyncListModifiers();
    
    #endregion

    #region protected members

    /// <summary>
    /// Snapshot taken in Start and restored by OnReset on its first pass.
    /// </summary>
    protected SaveCloneManager m_DefaultState;

    #endregion

    #region events

    public delegate void CloneablesChanged();

    /// <summary>
    /// Raised through NotifyCloneablesChanged after adds, deletes, loads, and when a networked
    /// entry changes or is destroyed.
    /// </summary>
    public event CloneablesChanged OnCloneablesChanged;
    #endregion

    #region public methods

    public static CloneManager Get()
    {
        return _instance;
    }

    /// <summary>
    /// Any class other than these four throws ArgumentOutOfRangeException.
    /// </summary>
    public SyncListModifiers GetAgentCloneModifiers(AgentAI.AgentClass agentClass)
    {
        switch (agentClass)
        {
            case AgentAI.AgentClass.Soldier:
                return m_SoldierModifiers;
            case AgentAI.AgentClass.Support:
                return m_SupportModifiers;
            case AgentAI.AgentClass.Assassin:
                return m_AssassinModifiers;
            case AgentAI.AgentClass.Hacker:
                return m_HackerModifiers;
            default:
                throw new ArgumentOutOfRangeException(nameof(agentClass), agentClass, null);
        }
    }
    public void SetAgentCloneModifiers(List<ModifierData5L> clonedModifiers, AgentAI.AgentClass agentClass)
    {
        var agentCloneModifiers = GetAgentCloneModifiers(agentClass);
        agentCloneModifiers.SyncFrom(clonedModifiers);
    }

    /// <summary>
    /// Returns a new list on every call, so callers may reorder or shrink it without touching
    /// m_Cloneables. On clients each entry is produced by casting the networked Data.
    /// </summary>
    public List<CloneableData> GetCloneableDataList()
    {
        if (isServer)
        {
            return m_Cloneables.ToList();
        }
        return m_NetworkedCloneableDatas
                .Select(_ncd => (CloneableData) _ncd.Data)
                .ToList();
    }

    /// <summary>
    /// Builds the whole list just to count it.
    /// </summary>
    public int GetCloneablesCount()
    {
        return GetCloneableDataList().Count;
    }

    /// <summary>
    /// Handler for the static event raised for each NetworkCloneableData. It hooks that object's
    /// change and destroy events, moves it under this manager and records it.
    /// </summary>
    private void OnCloneableDataAdded(NetworkCloneableData _networkCloneableData)
    {
        _networkCloneableData.OnClonableDataChanged += OnCloneableDataChanged;
        _networkCloneableData.OnClonableDataDestroyed += OnCloneableDestroyed;
        _networkCloneableData.transform.SetParent(transform);
        m_NetworkedCloneableDatas.Add(_networkCloneableData);
    }

    /// <summary>
    /// Drops the destroyed object from the networked list and tells listeners.
    /// </summary>
    private void OnCloneableDestroyed(NetworkCloneableData _networkCloneableData)
    {
        m_NetworkedCloneableDatas.Remove(_networkCloneableData);
        NotifyCloneablesChanged();
    }

    #endregion
    
    #region MONO

    private void Awake()
    {
        // The prefab is registered before the static event is hooked.
        SrNetworkManager.RegisterPrefab(m_NetworkCloneableDataTemplate.gameObject);

        NetworkCloneableData.OnClonebleDataAdded += OnCloneableDataAdded;
        this.AssignSingletonRef(ref _instance);
    }

    /// <summary>
    /// OnReset is only subscribed on the server, so resets rebuild the server's state alone.
    /// </summary>
    public override void OnStartServer()
    {
        base.OnStartServer();
        SaveGame.OnReset += OnReset;
    }

    /// <summary>
    /// The server destroys every spawned data object; clients only unhook their listeners.
    /// </summary>
    public override void OnNetworkDestroy()
    {
        if (isServer)
        {
            DestroyNetworkCloneableData();
        }
        DeregisterCloneableDataListeners();
        base.OnNetworkDestroy();
    }

    /// <summary>
    /// Unhooking also happens in OnNetworkDestroy; removing a C# event handler that is no longer
    /// attached does nothing, so running both is harmless.
    /// </summary>
    private void OnDestroy()
    {
        DeregisterCloneableDataListeners();
        NetworkCloneableData.OnClonebleDataAdded -= OnCloneableDataAdded;
        SaveGame.OnReset -= OnReset;
        this.ReleaseSingletonRef(ref _instance);
    }

    private void DeregisterCloneableDataListeners()
    {
        foreach (var networkCloneableData in m_NetworkedCloneableDatas)
        {
            networkCloneableData.OnClonableDataChanged -= OnCloneableDataChanged;
            networkCloneableData.OnClonableDataDestroyed -= OnCloneableDestroyed;
        }
    }

    private void DestroyNetworkCloneableData()
    {
        // Loops over a copy, so removals from m_NetworkedCloneableDatas during destruction do not
        // disturb the iteration.
        var networkCloneableDatas = m_NetworkedCloneableDatas.ToList();
        foreach (var networkCloneableData in networkCloneableDatas)
        {
            // Unity's null check skips objects that have already been destroyed.
            if (networkCloneableData)
            {
                NetworkServer.Destroy(networkCloneableData.gameObject);
            }
        }
    }

    private void OnCloneableDataChanged(NetworkCloneableData _networkCloneableData)
    {
        if (DebugOptions.ms_DebugNetEnabled)
        {
            Debug.Log("Cloneables changed from server");
        }
        NotifyCloneablesChanged();
    }

    #endregion

    #region protected methods

    /// <summary>
    /// Copies the entity's current wardrobe type, seed and sex. It uses the entity's Identity name
    /// id, or a random one for its sex when there is none. It returns null unless a Cloneable with
    /// a recorded Original is present.
    /// </summary>
    protected CloneableData NewCloneableFromInstance(AIEntity _aiEntity)
    {
        Cloneable cloneable = _aiEntity.GetComponent<Cloneable>();
        if (cloneable == null || cloneable.Original == null)
        {
            Debug.LogError($"Cannot clone {_aiEntity}, has no {typeof(Cloneable)} or no original recorded in {typeof(Cloneable)}");
            return null;
        }
        
        Identity identity = _aiEntity.GetComponent<Identity>();
        if (identity == null)
        {
            Debug.Log("Generating random identity for clone.");
        }

        Debug.Log("Adding cloneable from instance: " + _aiEntity.name);
        CloneableData cloneableData = NewCloneableData();
        cloneableData.WardrobeType = _aiEntity.m_Wardrobe.m_WardrobeType;
        cloneableData.RandomSeed = _aiEntity.m_Wardrobe.RandomSeed;
        cloneableData.Sex = _aiEntity.m_Wardrobe.m_Sex;
        cloneableData.IdentityId = identity != null ? identity.GetNameID() : IdentityManager.GetRandomNameID(cloneableData.Sex);
        
        Debug.Log("Adding cloneable modifiers: " + _aiEntity.name);
        cloneableData.AddModifiers(cloneable.GetCloneableModifers());

        return NewCloneable(cloneableData, _aiEntity.m_Wardrobe.m_WardrobeType);
    }

    private void Start () {
        // Captures whatever the manager holds at Start; later resets return to this state.
        m_DefaultState = new SaveCloneManager(this);
    }

    #endregion

    #region public methods

    /// <summary>
    /// Builds a new clone from a prefab with a fresh seed, a random sex when the wardrobe allows
    /// both, and a random name. Modifiers are left out when _degraded is true.
    /// </summary>
    [Server]
    public CloneableData NewCloneableFromPrefab (AIEntity _aiEntity, bool _degraded = false) {
        Cloneable cloneable = _aiEntity.GetComponent<Cloneable>();
        if (cloneable== null) {
            Debug.LogErrorFormat("Cannot clone {0}, has no {1}", _aiEntity, typeof(Cloneable));
            return null;
        }
            
        Wardrobe wardrobe = _aiEntity.GetComponent<Wardrobe>();
        if (wardrobe == null) {
            Debug.LogError("AIEntity requires Wardrobe components to be added as cloneable");
            return null;
        }

        CloneableData cloneableData = NewCloneableData();
        cloneableData.RandomSeed = Wardrobe.GenerateRandomSeed();

        // The random picks below run under the clone's own seed. The finally block pops the seed
        // even if a step throws, so the pushed seed never leaks out.
        Utils.PushSetRandomSeed(cloneableData.RandomSeed);
        try
        {
            if (wardrobe.m_Sex == WardrobeManager.Sex.Both)
            {
                cloneableData.Sex = Wardrobe.GenerateRandomSex();
            }
            else
            {
                cloneableData.Sex = wardrobe.m_Sex;
            }

            cloneableData.IdentityId = IdentityManager.GetRandomNameID(cloneableData.Sex);
            if (!_degraded)
            {
                AddModifiers(cloneableData, cloneable);
            }
        }
        finally
        {
            Utils.PopRandomSeed();
        }

        return NewCloneable(cloneableData, wardrobe.m_WardrobeType);
    }

    public void AddModifiers(CloneableData _cloneableData, Cloneable _cloneable)
    {
        _cloneableData.AddModifiers(_cloneable.GetCloneableModifers());
    }

    /// <summary>
    /// Sets the wardrobe type, then stores, spawns and announces the entry.
    /// </summary>
    CloneableData NewCloneable(CloneableData cloneableData, WardrobeManager.WardrobeType wardrobeType)
    {
        cloneableData.WardrobeType = wardrobeType;
        AddCloneable(cloneableData);
        return cloneableData;
    }

    private void AddCloneable(CloneableData cloneableData)
    {
        AddCloneableData(cloneableData);
        NotifyCloneablesChanged();
    }

    CloneableData NewCloneableData()
    {
        // Post-increment: with the counter at 3, the clone gets id 3 and the counter becomes 4.
        return new CloneableData(m_NextCloneId++);
    }

    /// <summary>
    /// An id of -1 means the first entry. An empty list or an unmatched id gives null.
    /// </summary>
    public CloneableData GetCloneableData(int id)
    {
        List<CloneableData> cloneables = GetCloneableDataList();

        if (cloneables.Count == 0) return null;

        if (id == -1) return cloneables.First();

        return cloneables.Find(_x => _x.Id == id);
    }

    [Server]
    public void AddCloneables(List<AIEntity> aiEntities) {

        foreach (AIEntity aiEntity in aiEntities) {
            AddCloneable(aiEntity);
        }
    }
    
    /// <summary>
    /// The achievement check runs only on the server; the clone itself is then built on whichever
    /// peer calls this.
    /// </summary>
    public CloneableData AddCloneable(AIEntity aiEntity)
    {
        if (isServer)
        {
            UnlockAchievements(aiEntity);
        }

        return NewCloneableFromInstance(aiEntity);
    }

    /// <summary>
    /// Name ids 0 to 4 each set one bit, e.g. id 2 sets 1 &lt;&lt; 2 = 4. The mask reaches 31
    /// (binary 11111) only once all five have been cloned.
    /// </summary>
    private static void UnlockAchievements(AIEntity aiEntity)
    {
        Identity identity = aiEntity.GetComponent<Identity>();
        if (identity != null && identity.GetNameID() < 5)
        {
            int characterBit = 1 << identity.GetNameID();
            Manager.GetProgressionManager().m_DevsCloned |= characterBit;
            if (Manager.GetProgressionManager().m_DevsCloned == 31 /* all 5 characters cloned at least once */)
            {
                Manager.GetAchievements().UnlockAchievement(Achievement.CLONED_THE_DEVS);
            }
        }
    }

    /// <summary>
    /// Acts only on pass 0, and only once Start has captured the default state.
    /// </summary>
    public void OnReset (int pass, bool lastPass) {
        if (pass == 0 && m_DefaultState != null) {
            FromSave (m_DefaultState);
        }
    }

    /// <summary>
    /// Clears the list and destroys the spawned objects, then re-adds and respawns each non-null
    /// saved entry. A null save resets the counter to 1. Otherwise the counter ends at least one
    /// past the highest id: a saved counter of 4 with ids 2 and 7 gives max(3,4)=4, then
    /// max(8,4)=8.
    /// </summary>
    public void FromSave(SaveCloneManager cloneManagerSave)
    {
        m_Cloneables.Clear();
        DestroyNetworkCloneableData();

        if (cloneManagerSave == null) m_NextCloneId = 1;
        else
        {
            m_NextCloneId = cloneManagerSave.m_NextCloneId;
            foreach (CloneableData cloneableData in cloneManagerSave.m_CloneablesList)
            {
                if (cloneableData != null)
                {
                    AddCloneableData(cloneableData);
                    m_NextCloneId = Math.Max((cloneableData.Id + 1),  m_NextCloneId);
                }
            }
        }
        // A single notification covers the whole load; AddCloneableData itself never notifies.
        NotifyCloneablesChanged();
    }

    /// <summary>
    /// Holds the counter and the entries GetCloneableDataList returned when the snapshot was taken.
    /// </summary>
    public class SaveCloneManager
    {
        public int m_NextCloneId = 0;
        public List<CloneableData> m_CloneablesList = new List<CloneableData>();
        public SaveCloneManager()
        {
        }

        public SaveCloneManager(CloneManager cloneManager)
        {
            m_NextCloneId = cloneManager.m_NextCloneId;
            List<CloneableData> cloneables = cloneManager.GetCloneableDataList();
            if (cloneables != null)
            {
                foreach (CloneableData cloneableData in cloneables)
                {
                    m_CloneablesList.Add(cloneableData);
                }
            }
        }
    }

    /// <summary>
    /// Records the entry on the server and spawns its networked mirror; callers raise the change
    /// event themselves.
    /// </summary>
    void AddCloneableData(CloneableData cloneableData)
    {
        m_Cloneables.Add(cloneableData);
        SpawnCloneableData(cloneableData);
    }

    private void SpawnCloneableData(CloneableData _cloneableData)
    {
        NetworkCloneableData networkCloneableData = Instantiate(m_NetworkCloneableDataTemplate);
        // Data is set before Spawn, so the object already holds its entry when it is spawned.
        networkCloneableData.Data = _cloneableData;
        NetworkServer.Spawn(networkCloneableData.gameObject);
    }


    void NotifyCloneablesChanged()
    {
        if (OnCloneablesChanged != null)
        {
            OnCloneablesChanged();
        }
    }

    /// <summary>
    /// Each kept modifier becomes one " &gt; description" line. The localized NONE is returned for
    /// a null or empty list, or when ignoreZero filters out every entry.
    /// </summary>
    public static String FormatModiferList(List<ModifierData5L> modifiers, bool ignoreZero = true)
    {
        if (modifiers == null || modifiers.Count == 0) return TextManager.GetLoc("NONE");
        String modifierList = String.Empty;
        foreach (ModifierData5L modifier in modifiers)
        {
            if (!ignoreZero || modifier.m_Ammount != 0f)
            {
                modifierList += $" > {Manager.GetInfoManager().GetDescription(modifier.m_Type, modifier.m_Ammount)}\n";
            }
        }
        return modifierList.Length > 0 ? modifierList : TextManager.GetLoc("NONE");
    }

    /// <summary>
    /// Combines the comparison entries of the same type into a value using that type's category. It
    /// then formats the change from the given amount to that value, or the reverse when inverse is
    /// set, and wraps it in parentheses.
    /// </summary>
    public static String FormatModiferDelta(ModifierData5L modifierData5L, IEnumerable<ModifierData5L> comparisonList,
            bool inverse=false)
    {
        List<ModifierData5L> m = comparisonList.Where(_m => _m.m_Type == modifierData5L.m_Type).ToList();

        float v = Modifier5L.GetValue(ModifierTypes.GetModifierCategory(modifierData5L.m_Type), m);
        String delta = !inverse 
                ? ModifierTypes.FormatDelta(modifierData5L.m_Type, modifierData5L.m_Ammount, v)
                : ModifierTypes.FormatDelta(modifierData5L.m_Type, v, modifierData5L.m_Ammount);
        return $"({delta})";
    }

    [Server]
    public void DeleteCloneable(CloneableData cloneableData)
    {
        // Matches by id, so any entry sharing that id is removed too.
        m_Cloneables.RemoveAll(_x => _x.m_ID == cloneableData.Id);
        NetworkCloneableData networkCloneableData = GetNetworkCloneableData(cloneableData);
        if (networkCloneableData)
        {
            NetworkServer.Destroy(networkCloneableData.gameObject);
        }
        NotifyCloneablesChanged();
    }

    /// <summary>
    /// Existence is decided by id, not by reference.
    /// </summary>
    public bool CloneableExists(CloneableData cloneableData)
    {
        return GetCloneableDataList().Exists(_x => _x.m_ID == cloneableData.Id);
    }

    public static string GetCloneName(CloneableData _cloneableData)
    {
        return GetCloneName(_cloneableData.IdentityId);
    }

    public static string GetCloneName(int identityId)
    {
        string forename;
        string surname;
        
        IdentityManager.Get().GetName(identityId, out forename, out surname);
        string cloneName = forename + " " + surname;
        return cloneName;
    }

    [Server]
    public void SaveCloneableData(CloneableData _cloneableData)
    {
        // The index is looked up in a copy but used on m_Cloneables. This lines up because the
        // server's copy lists the same entries in the same order.
        int index = GetCloneableDataList().FindIndex(_x => _x.m_ID == _cloneableData.m_ID);
        if (index == -1)
        {
            Debug.LogErrorFormat("Attempt to update data for non existant clone {0}", _cloneableData.m_ID);
        }
        else
        {
            // Passes through the _CloneableData form, which both the networked object and the
            // stored list then receive.
            CloneableData._CloneableData cloneableData = _cloneableData;
            GetNetworkCloneableData(_cloneableData).Data = cloneableData;
            m_Cloneables[index] = cloneableData;
        }
    }

    private NetworkCloneableData GetNetworkCloneableData(CloneableData _cloneableData)
    {
        return m_NetworkedCloneableDatas.Find(_cd => _cd.Data.m_ID == _cloneableData.Id);
    }

    /// <summary>
    /// Only the server acts; on clients the call does nothing.
    /// </summary>
    public void CompletelyDegrade(CloneableData cloneableData)
    {
        if (isServer)
        {
            cloneableData.CompletelyDegrade();
            SaveCloneableData(cloneableData);
        }
    }

    [Server]
    public bool ApplyAndDegrade(CloneableData cloneableData, AgentAI.AgentClass agentClass)
    {
        if (isServer)
        {
            Debug.LogFormat("Degrading {0}", GetCloneName(cloneableData));
            // Modifiers are copied to the class's synced list before Degrade, so the agent
            // receives the values from before degradation.
            SetAgentCloneModifiers(cloneableData.CopyModifiers(), agentClass);
            bool degraded = cloneableData.Degrade();
            if (degraded)
            {
                Manager.GetUIManager().GetEventPopUpUi().AddActionMessage(
                    string.Format(
                        TextManager.GetLoc("CLONE_DEGRADED")
                        , AgentAI.AgentClassName(agentClass))
                    , () =>
                        {
                            Manager.GetUIManager().ShowCloneScreen(agentClass);
                        }
                    , 50f);
            }
            // Records this clone as the agent's next, then saves so the degraded data reaches the
            // networked object.
            AgentAI.GetAgent(agentClass).NextCloneableId = cloneableData.m_ID;

            SaveCloneableData(cloneableData);
            
            return degraded;
        }
        return false;
    }

    /// <summary>
    /// Resolves the id through GetCloneableData, so -1 applies the first clone in the list.
    /// </summary>
    public bool ApplyAndDegrade(int cloneId, AgentAI.AgentClass agentClass)
    {
        if (isServer)
        {
            CloneableData cloneableData = GetCloneableData(cloneId);
            if (cloneableData != null)
            {
                return ApplyAndDegrade(cloneableData, agentClass);
            }
            Debug.LogErrorFormat("Could not find cloneable {0}", cloneId);
        }
        return false;
    }

    public class SyncListModifiers : SyncListStruct<ModifierData5L._ModifierData5L>
    {
        /// <summary>
        /// Replaces the contents in order: Clear first, then each modifier is added in the struct
        /// form.
        /// </summary>
        public void SyncFrom(List<ModifierData5L> clonedModifiers)
        {
            Clear();
            foreach (ModifierData5L clonedModifier in clonedModifiers)
            {
                Add(clonedModifier);
            }
        }
    }
    #endregion
}
