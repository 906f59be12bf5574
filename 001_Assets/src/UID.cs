/*
 * Gives a game object its identity, faction groups, status flags and registration with the AI
 * world. Each instance takes a number from a shared static counter when constructed. Awake caches
 * the NetworkIdentity and Selectable and subscribes to save resets, and OnEnable/OnDisable add the
 * object to and remove it from the AIWorld, guarded by the IsAddedToWorld flag. SetGroup
 * re-registers the object under a new group. SaveStateUID snapshots the transform, status,
 * disguise groups, ID and every enabled ILoadSave component, and FromSavePrePass writes back the
 * non-component parts. Hostility and alliance checks go to FactionManager, comparing this object's
 * real group with the other's real or apparent group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using static AIEntity;

public class UID : MonoBehaviour, ITrackerQuery
{
  /// <summary>
  /// Runs for every instance, so each UID takes the next value from the static counter shared by
  /// all UIDs.
  /// </summary>
  public UID() {
    m_UniqueID = CreateUniqueID();
  }
  /// <summary>
  /// Increments before returning, so the first ID handed out is 1970.
  /// </summary>
  static uint m_UniqueIDCounter = 1969;

  public WhereTargetCameFrom m_WhereTargetCameFrom;

  public NetworkInstanceId m_NetID = NetworkInstanceId.Invalid;
  private uint m_UniqueID;
  public uint m_StaticUniqueID;
  public AIEntity m_Hijacker;
  public GroupID m_Group;
  public GroupID m_GroupLooksLike;
  public GroupID m_GroupWas;  // The original group, before infiltration
  /// <summary>
  /// Packed booleans behind the properties below. The IsAddedToWorld bit also guards AIWorld
  /// registration.
  /// </summary>
  UIDFlags m_Flags;
  public bool m_IgnoreMe;
  private GameObject _prefab;
  protected NetworkIdentity m_NetworkIdentity;
  public bool m_Despawned;

  private bool _isAlive = true;
  private bool _isConcious = true;

  /// <summary>
  /// Bitmask of permitted input actions. The value -1 sets every bit, so all actions stay allowed
  /// until UpdateInputActions clears some.
  /// </summary>
  private int m_InputActionsAvailable = -1;

  public class SaveStateUID
  {
    public List<SaveComponentBase> m_Components;
    public Vector3 m_Pos;
    public Quaternion m_Quat;
    public string m_PrefabName;
    GameObject m_GO;
    public bool _isAlive;
    public bool _isConcious;
    public GroupID m_GroupLooksLike;
    public GroupID m_GroupWas;
    public uint m_UniqueID;

    public SaveStateUID() {  // Needed for the serializer?
    }

    /// <summary>
    /// If Prefab() finds nothing, an error is logged and m_PrefabName stays empty.
    /// </summary>
    public SaveStateUID(UID _uid) {
      m_PrefabName = string.Empty;
      m_GO = null;
      GameObject go = _uid.Prefab();
      if (go) {
        m_PrefabName = go.name;
      }
      else {
        Debug.LogError(" failed to find trashman bin for " + _uid.name, _uid.gameObject);
      }

      m_Pos = _uid.transform.position;
      m_Quat = _uid.transform.rotation;
      _isAlive = _uid._isAlive;
      _isConcious = _uid._isConcious;
      m_GroupLooksLike = _uid.m_GroupLooksLike;
      m_GroupWas = _uid.m_GroupWas;
      m_UniqueID = _uid.m_UniqueID;

      // GetComponentsInChildren includes the UID's own object. Disabled MonoBehaviours are
      // skipped. Each kept entry records the component's full type name in m_Name.
      Component[] components = _uid.GetComponentsInChildren<Component>();
      m_Components = new List<SaveComponentBase>();
      foreach (var component in components) {
         if (component is ILoadSave) {
          if (component is MonoBehaviour && !(component as MonoBehaviour).enabled) {
            continue;
          }
          // Checks the component's own game object, so every ILoadSave on an object that carries
          // FlyingSimpleDroneAI is skipped, not only the drone AI itself.
          if (component.GetComponent<FlyingSimpleDroneAI>() != null) {
            continue;
          }
          ILoadSave ls = component as ILoadSave;
          SaveComponentBase ss = ls.CreateSave();
          ss.m_Name = component.GetType().ToString();
          m_Components.Add(ss);
        }
      }

    }

    public GameObject GetGO() {
      return m_GO;
    }

    public void SetGO(GameObject _go) {
      m_GO = _go;
    }
  }

  // IDs
  public delegate void HijackedChanged(bool hijacked);
  public event HijackedChanged OnHijackedChanged;
  public event EventHandler TrackerDirty;

  /// <summary>
  /// Increments the shared counter and returns it, so each call gives a value one higher than the
  /// previous call.
  /// </summary>
  public static uint CreateUniqueID() {
    m_UniqueIDCounter++;
    return m_UniqueIDCounter;
  }

  public static void SetAfterLoadSave(uint _nextUID)
  {
  }

  /// <summary>
  /// Looks on the object itself, then its parents, then its children, and returns null if none has
  /// a UID.
  /// </summary>
  public static UID FindUID(Transform t) {
    UID cost = t.GetComponent<UID>();
    if (cost == null) {
      cost = t.GetComponentInParent<UID>();
    }
    if (cost == null) {
      cost = t.GetComponentInChildren<UID>();
    }
    return cost;
  }

  /// <summary>
  /// Rebuilds the mask from scratch: it starts with all bits set, and each IInputActionQuery on the
  /// object clears the bits it disallows. Example: a single query returning 5 gives -1 &amp; ~5 =
  /// -6, which clears bits 0 and 2.
  /// </summary>
  public int UpdateInputActions() {
    m_InputActionsAvailable = -1;
    var comps = GameObjectExtensions.GetInterfaces<IInputActionQuery>(this.gameObject);
    for (int i = 0; i < comps.Length; i++) {
      if (DebugOptions.ms_DebugEnabled && transform.GetComponent<AIEntity>() != null) {
        transform.GetComponent<AIEntity>().Log(" UpdateInputActions mask out " + comps[i].GetActionsNotAllowed() + " iq " + comps[i] + " " + Utils.GetStackTrace());
      }
      m_InputActionsAvailable &= ~comps[i].GetActionsNotAllowed();
    }
    return m_InputActionsAvailable;
  }

  public bool ValidHijackTarget(AIEntity _hijacker) {
    return AbilityHijack.ValidHijackTarget(this, _hijacker);
  }

  public int GetInputActions() {
    return m_InputActionsAvailable;
  }

  /// <summary>
  /// The action enum value is used as the bit index, and the action counts as ignored when that bit
  /// is clear. Before the first UpdateInputActions nothing is ignored.
  /// </summary>
  public bool IsIgnoringInput( InputControl.ActionStateType actionStateType ) {
    return (m_InputActionsAvailable & (1 << (int)actionStateType)) == 0;
  }

  /// <summary>
  /// Returns the original prefab, useful in multiplayer.
  /// </summary>
  /// <returns></returns>
  public GameObject Prefab()
  {
    // Returns the cached prefab first, which SetPrefab or the network lookup below fills in.
    if (_prefab)
      return _prefab;

    if (m_NetworkIdentity) {
      // Networked objects resolve the prefab by asset ID. On a miss TryGetValue writes null and
      // the method returns without trying TrashMan.
      ClientScene.prefabs.TryGetValue(m_NetworkIdentity.assetId, out _prefab);
      return _prefab;
    }

    // Non-networked objects look for a TrashMan bin by instance first, then by object name.
    var bin = TrashMan.recycleBinForGameObject(gameObject);
    if (bin == null) {
      bin = TrashMan.recycleBinForGameObjectName(name);
    }

    return bin != null ? bin.prefab : null;
  }

  /// <summary>
  /// Only accepts objects that are inactive in the hierarchy. Otherwise it logs an error and the
  /// cache is left unchanged.
  /// </summary>
  public void SetPrefab(GameObject prefab) {
    if (prefab.activeInHierarchy) {
      Debug.LogError("Attempting to set scene object as prefab.");
    }
    else {
      _prefab = prefab;
    }
  }

  // Save and load
  public class SaveStateUIDRef {  // reference to a ai in the netsync
    public uint m_Uid;
    public long m_ToWorld;
    public bool m_IsNetSync;
  }

  /// <summary>
  /// Restores position, rotation, status and disguise groups, with the position raised 0.1 units.
  /// The unique ID is only logged here, and SetIDAfterLoad assigns it separately.
  /// </summary>
  public void FromSavePrePass(SaveStateUID _saved) {
    Debug.Log(" load uid  " + name + " id " + m_UniqueID + "getID() " + GetID() + " will become " + _saved.m_UniqueID);
    transform.position = _saved.m_Pos + Vector3.up * 0.1f;
    transform.rotation = _saved.m_Quat;
    _isAlive = _saved._isAlive;
    _isConcious = _saved._isConcious;
    m_GroupLooksLike = _saved.m_GroupLooksLike;
    m_GroupWas = _saved.m_GroupWas;
  }

  // State getter and setters
  public bool m_IsHijacked {
    get {return (m_Flags & UIDFlags.IsHijacked) != 0;}
    // Logs only real changes but raises OnHijackedChanged on every assignment, even when the value
    // is unchanged.
    set {
      if (value != m_IsHijacked) {
        Debug.LogFormat( "{0}.m_IsHijacked {1}->{2}", name, m_IsHijacked, value );
      }
      if (value) m_Flags |= UIDFlags.IsHijacked; else m_Flags &= ~UIDFlags.IsHijacked;
      if (OnHijackedChanged != null)
        OnHijackedChanged(m_IsHijacked);
    }
  }
  public bool m_IsScrambled {
    get {return (m_Flags & UIDFlags.IsScrambled) != 0;}
    set {
      if (value) m_Flags |= UIDFlags.IsScrambled; else m_Flags &= ~UIDFlags.IsScrambled;
    }
  }
  public bool m_IsInSmoke {
    get {return (m_Flags & UIDFlags.InSmoke) != 0;}
    set {
      if (value) m_Flags |= UIDFlags.InSmoke; else m_Flags &= ~UIDFlags.InSmoke;
    }
  }
  public bool m_IsCloaked {
    get {return (m_Flags & UIDFlags.IsCloaked) != 0;}
    set {
      if (value) m_Flags |= UIDFlags.IsCloaked; else m_Flags &= ~UIDFlags.IsCloaked;
    }
  }
  public bool m_IsSilendAndDeaf {
    get {return (m_Flags & UIDFlags.InSoundDamp) != 0;}
    set {
      if (value) m_Flags |= UIDFlags.InSoundDamp; else m_Flags &= ~UIDFlags.InSoundDamp;
    }
  }
  public bool m_IsBlind {
    get {return (m_Flags & UIDFlags.IsBlind) != 0;}
    set {
      if (value) m_Flags |= UIDFlags.IsBlind; else m_Flags &= ~UIDFlags.IsBlind;
    }
  }
  /// <summary>
  /// Read-only. The bit changes only when UpdateDespawnInsteadOfTeleport runs.
  /// </summary>
  public bool m_DespawnInsteadOfTeleport {
    get {return (m_Flags & UIDFlags.DespawnInsteadOfTeleport) != 0;}
  }
  public void UpdateDespawnInsteadOfTeleport() {
    var comps = GameObjectExtensions.GetInterfaces<IDespawnInstadOfTeleport>(this.gameObject);
    // Sets the flag when any IDespawnInstadOfTeleport on the object asks to despawn. With none
    // present the flag is cleared.
    if (comps.Any(i => i.ShouldDespawnInsteadOfTeleport())) {
      m_Flags |= UIDFlags.DespawnInsteadOfTeleport;
    }
    else {
      m_Flags &= ~UIDFlags.DespawnInsteadOfTeleport;
    }
  }
  public bool m_WasHijacked {
    get {return (m_Flags & UIDFlags.WasHijacked) != 0;}
    set {
      if (value) m_Flags |= UIDFlags.WasHijacked; else m_Flags &= ~UIDFlags.WasHijacked;
    }
  }

  public bool m_Dead { get { return !_isAlive; } }
  public bool m_Concious { get { return _isConcious; } }
  private Selectable m_Selectable;
  /// <summary>
  /// Uses the Selectable found in children during Awake. Without one, reads return false and writes
  /// are ignored.
  /// </summary>
  public bool m_IsControllable
  {
    get
    {
      return m_Selectable != null && m_Selectable.IsControllable;
    }
    set
    {
      if (m_Selectable != null)
        m_Selectable.IsControllable = value;
    }
  }
  public bool IsSelected {
    get {
      return m_Selectable != null && m_Selectable.IsSelected();
    }
  }

  /// <summary>
  /// Adds a UID if the object lacks one. If the object is already registered, SetGroup re-registers
  /// it under the new group. Otherwise only the field changes, and a later AddToWorld registers it
  /// under that group.
  /// </summary>
  public static UID AttachUID(Transform t, GroupID _group) {
    UID id = t.GetComponent<UID>();
    if (id == null) {
      id = t.gameObject.AddComponent<UID>();
    }
    if (id.IsAddedToWorld) {
      // Not loading, not restoring
      id.SetGroup(_group);
    }
    else {
      id.m_Group = _group;
    }
    return id;
  }

  /// <summary>
  /// Uses the CharacterController height, falls back to 2 for an AIEntity, and returns 0 for
  /// anything else.
  /// </summary>
  public float GetPhysicsCapsuleHeight() {
    CharacterController cc = this.GetComponent<CharacterController>();
    if (cc != null) {
      return cc.height;
    }
    if (this.GetComponent<AIEntity>() != null) {
      return 2.0f;
    }
    return 0;
  }

  public static UID AttachUID(Transform t) {
    UID id = t.GetComponent<UID>();
    if (id == null) {
      id = t.gameObject.AddComponent<UID>();
    }
    return id;
  }

  public uint GetSUID()
  {
    return m_StaticUniqueID;
  }

  /// <summary>
  /// A zero ID, for example after SetIDAfterLoad(0), is lazily replaced with a fresh counter value.
  /// </summary>
  public uint GetID()
  {
    if (m_UniqueID == 0) {
      m_UniqueID = CreateUniqueID();
      Debug.Log(name + " UID was 0 get a new one " + m_UniqueID);
    }
    return m_UniqueID;
  }

  public uint GetNID()
  {
    NetworkIdentity _netIdent = m_NetworkIdentity;
    if (_netIdent != null) {
      return _netIdent.netId.Value;
    }

    return 0;
  }

  /// <summary>
  /// Packs the ID into a long: the ID is shifted left one bit and the low bit marks a network ID.
  /// Example: netId 5 gives 11, and static ID 5 gives 10.
  /// </summary>
  public long GetSNID()
  {
    long _snid;
    if (m_NetworkIdentity != null) {
       _snid = (long)m_NetworkIdentity.netId.Value << 1;
       _snid |= 1;
    } else {
      _snid = (long)m_StaticUniqueID << 1;
    }
    return _snid;
  }

  /// <summary>
  /// Reverses GetSNID. Example: 11 gives 5 with _isNid true, and 10 gives 5 with _isNid false.
  /// </summary>
  public static uint NidOrSid(long _snid, out bool _isNid)
  {
    _isNid = (_snid & 1) != 0;
    return (uint)(_snid >> 1);
  }

  public static long GetSNID(Transform _transform)
  {
    // A null or destroyed transform gives 0, which decodes as static ID 0.
    if(!_transform)
      return 0;

    return _transform.GetComponent<UID>().GetSNID();
  }

  public void SetIDAfterLoad(uint _id) {
    m_UniqueID = _id;
  }

  public void Awake()
  {
    m_NetworkIdentity = GetComponent<NetworkIdentity>();
    // The apparent group starts equal to the real group.
    m_GroupLooksLike = m_Group;
    m_Selectable = GetComponentInChildren<Selectable>();
    // Paired with the unsubscribe in OnDestroy.
    SaveGame.OnReset += OnReset;
  }

  void OnReset(int pass, bool lastPass) {
    // regenerate any characters. This helps any levels with dynamic npcs. Possibly could array in the future.
    if (pass == 0) {
      MSG_Regenerate();
    }
  }

  void OnDestroy()
  {
    SaveGame.OnReset -= OnReset;
    // Skips AIWorld access while the application is quitting.
    if (!Manager.ApplicationQuitting) {
      AIWorld.Get().RemoveNUID(this);
    }
  }

  public void OnDisable()
  {
    RemoveFromWorld();
  }

  public void OnEnable()
  {
    AddToWorld();
  }

  public bool IsAddedToWorld {
    get { return (m_Flags & UIDFlags.IsAddedToWorld) != 0; }
  }

  public void AddToWorld()
  {
    // The flag is set before AddAI. Without an AIWorld the object stays unregistered, so the next
    // AddToWorld call tries again.
    if (!IsAddedToWorld) {
      AIWorld aiWorld = Manager.GetAIWorld();
      if (aiWorld != null) {
        m_Flags |= UIDFlags.IsAddedToWorld;
        aiWorld.AddAI(this, true);

        AIEntity _ent = GetComponent<AIEntity>();
        if (_ent != null) {
          _ent.m_PrevPosMoveAI = transform.position;
        }
      }
      else {
        VelleZo.Critical("No AIWorld");
      }
    }
  }

  public void RemoveFromWorld()
  { 
    if(!Manager.Exists()) {
      return;
    }

    if( IsAddedToWorld ) {
      AIWorld aiWorld = Manager.GetAIWorld();
      if (aiWorld != null) {
        // XOR clears the bit here because the IsAddedToWorld check above guarantees it is set.
        // RemoveAI receives the current group, which is why SetGroup removes the object before
        // changing the group.
        m_Flags ^= UIDFlags.IsAddedToWorld;
        aiWorld.RemoveAI(this, m_Group);
      }
    }
    else if (DebugOptions.ms_DebugEnabled) {
      VelleZo.Log("Did NOT remove from world because not added " + transform.name + " " + GetID() + " group " + m_Group);
    }
  }

	/// <summary>
	/// Resets status to defaults. Assigning m_IsHijacked also raises OnHijackedChanged.
	/// </summary>
	void Init()
	{
    m_IgnoreMe = false;
    _isAlive = true;
    _isConcious = true;
    m_IsHijacked = false;
    m_Hijacker = null;
    m_GroupLooksLike = m_Group;
    m_WasHijacked = false;
  }

  void Start() {
    // Only networked UIDs are registered as NUIDs here, while OnDestroy removes every UID.
    if (m_NetworkIdentity != null) {
      AIWorld.Get().AddNUID(this);
    }
  }

  /// <summary>
  /// Outside play mode nothing happens, not even the field assignment. The object is removed under
  /// the old group before being added under the new one.
  /// </summary>
  public void SetGroup(GroupID group) {  
    if (Application.isPlaying) {
      RemoveFromWorld();
      m_Group = group;
      AddToWorld();
    }
  }

  /// <summary>
  /// Each status change recomputes the input mask so that query components can respond to the new
  /// state.
  /// </summary>
  public void MSG_KnockedOut() {
    _isConcious = false;
    UpdateInputActions();
  }
  public void Death() {
    _isConcious = false;
    _isAlive = false;
    UpdateInputActions();
  }
  public void MSG_Regenerate() {
    _isConcious = true;
    _isAlive = true;
    UpdateInputActions();
  }

  /// <summary>
  /// Uses the other object's apparent group, while IsEnemy uses its real group. Transform overloads
  /// return false for null or for an object without a UID.
  /// </summary>
  public bool LooksLikeEnemy(Transform _other) {
    if (_other != null) {
      UID uid = _other.GetComponent<UID>();
      if (uid != null) {
        return LooksLikeEnemy(uid);
      }
    }
    return false;
  }

  public bool IsEnemy(Transform _other) {
    if (_other != null) {
      UID uid = _other.GetComponent<UID>();
      if (uid != null) {
        return IsEnemy(uid);
      }
    }
    return false;
  }

  public bool IsEnemy(UID _other) {
    return FactionManager.Get().IsEnemy(_other.m_Group, m_Group);
  }

  public bool IsEnemy(GroupID id) {
    return FactionManager.Get().IsEnemy(id, m_Group);
  }

  public bool IsAlly(GroupID _id) {
    return FactionManager.Get().IsAlly(_id, m_Group, null);
  }

  public bool LooksLikeEnemy(UID _other) {
    return FactionManager.Get().IsEnemy(_other.m_GroupLooksLike, m_Group);
  }

  public bool IsAlly(Transform _other) {
    return _other != null && IsAlly(_other.GetComponent<UID>());
  }

  /// <summary>
  /// Alliance with another UID is judged on its apparent group, and null gives false.
  /// </summary>
  public bool IsAlly(UID _other) {
    bool isAlly = false;
    if (_other != null) {
      isAlly = FactionManager.Get().IsAlly(_other.m_GroupLooksLike, m_Group, null);
    }
    return isAlly;
  }

  /// <summary>
  /// The tracker is always shown when hijacked. It fades in on mouse-over or status change only
  /// while alive, never reacts to AI events and is never force-hidden.
  /// </summary>
  public bool ShouldTrackerBeVisible() {
    return m_IsHijacked;
  }

  public bool ShowAndFadeTrackerOnMouseOver() {
    return !m_Dead;
  }

  public bool ShowAndFadeTrackerOnStatusChange() {
    return !m_Dead;
  }

  public bool ShowAndFadeTrackerOnAiEvent(AIEventNotification aiEvent) {
    return false;
  }

  public bool HideTracker() {
    return false;
  }

  // for when we're about to start a conversation
  internal bool IsInKillOnSightArea()
  {
    // Returns false when the position lies in no compound area.
    CompoundArea _compound = TileMap.Get().GetCompoundArea(this.transform.position);
    if (_compound == null)
      return false;

    bool _killonsight = _compound.m_KillOnSight;
    return _killonsight;
  }

  public interface IInputActionQuery {
    int GetActionsNotAllowed();
  }
}
