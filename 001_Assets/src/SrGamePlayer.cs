/*
 * The networked player of a UNet game: it holds its name, slot, owned and requested agent-class
 * masks, and the server's answers to its version and password. Most Client methods call a
 * [Command] that runs on this player's server-side copy. The server changes sync vars there
 * through SetSyncVar with a dirty bit, and OnSerialize and OnDeserialize carry them by hand to
 * every copy, where the hooks store them and raise OwnershipChange or PlayerNameChange. Rpc
 * methods run the same call on every client. The local player starts the handshake in Start, and
 * IsReady turns true once the server has verified both version and password.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// The networked player. It holds the player's name, slot, the agent classes it owns and requests,
/// and whether its version and password were accepted. Its Client methods are the player's requests:
/// each goes to the server as a command, and what every client must see comes back as an RPC.
/// </summary>
public class SrGamePlayer : NetworkBehaviour, IGamePlayer
{
    /// <summary>
    /// Each bit marks what the next delta send must carry. StateDirtyBit is shared by
    /// m_DefaultController, m_VersionState and m_PasswordState, so changing any one of them sends
    /// all three. The bits must match the tests in OnSerialize and OnDeserialize.
    /// </summary>
    private const uint PlayerIdDirtyBit = 1u;
    private const uint PlayerNameDirtyBit = 2u;
    private const uint OwnedAgentsDirtyBit = 4u;
    private const uint RequestedAgentsDirtyBit = 8u;
    private const uint StateDirtyBit = 16u;

    // Answer of the server to the version or the password.
    private const int Unchecked = 0;
    private const int Verified = 1;
    private const int Denied = 2;

    /// <summary>
    /// Stays -1 until the server sets it through Networkm_PlayerID. No hook runs when it arrives.
    /// </summary>
    [SyncVar]
    public int m_PlayerID = -1;

    [SyncVar(hook = "OnPlayerNameSynced")]
    public string m_PlayerName = string.Empty;

    [SyncVar(hook = "OnOwnedAgentsSynced")]
    public int m_OwnedAgents;

    [SyncVar]
    public int m_RequestedAgents;

    [SyncVar]
    public bool m_DefaultController;

    /// <summary>
    /// A new player starts at Unchecked for both version and password, so IsDenied and IsReady are
    /// both false until the server answers.
    /// </summary>
    [SyncVar]
    public int m_VersionState = Unchecked;

    [SyncVar]
    public int m_PasswordState = Unchecked;

    /// <summary>
    /// Taken in Awake on each copy and never synced, so ConnectionAge counts from when this copy
    /// was made.
    /// </summary>
    private float m_CreatedTime;

    /// <summary>
    /// Raised when the agent classes this player owns change.
    /// </summary>
    public event Action OwnershipChange;

    public event Action PlayerNameChange;

    public int Networkm_PlayerID
    {
        get { return m_PlayerID; }
        // Going through SetSyncVar marks PlayerIdDirtyBit, so the next OnSerialize writes the id.
        // Assigning m_PlayerID directly would only change the local copy.
        set { SetSyncVar(value, ref m_PlayerID, PlayerIdDirtyBit); }
    }

    public string PlayerName
    {
        get { return m_PlayerName; }
    }

    public float ConnectionAge
    {
        // Uses real time since startup, so time scale and pausing do not change the age.
        get { return Time.realtimeSinceStartup - m_CreatedTime; }
    }

    public string PlayerIdent
    {
        // For example, a player named Player with netId 7 gives "Player (7)".
        get { return string.Format("{0} ({1})", m_PlayerName, netId); }
    }

    private static SrPlayerManager PlayerManager
    {
        // Null when there is no network manager, or when its player manager is not an
        // SrPlayerManager.
        get { return Manager.GetNetworkManager() == null ? null : Manager.GetNetworkManager().PlayerManager as SrPlayerManager; }
    }

    #region Lifetime

    void Awake()
    {
        m_CreatedTime = Time.realtimeSinceStartup;
    }

    public override void OnStartServer()
    {
        // Without a host password there is nothing to check.
        if (string.IsNullOrEmpty(SrNetworkManager.GetHostPassword()))
        {
            // With no host password, the password state is verified at once, so IsReady waits only
            // on the version check.
            SetState(ref m_PasswordState, Verified);
        }
    }

    public override void OnStartClient()
    {
        if (PlayerManager != null)
        {
            // Runs on every client for each player object that appears, so the player manager sees
            // remote players too.
            PlayerManager.OnClientPlayerAdded(this);
        }
    }

    /// <summary>
    /// The local player tells the server its version and name once it is spawned.
    /// </summary>
    void Start()
    {
        if (isLocalPlayer)
        {
            // Only the copy owned by this client sends, so each player reports its own version
            // once. The version goes as a string and is parsed on the server.
            CmdVerifyVersion(SrNetworkManager.GetProtocolVersion().ToString());
            // A name given on the command line (or by the test runner) goes before the user's own.
            string playerName = DebugOptions.Get().m_MPPlayerName;
            // The debug name wins when it is set; otherwise the user's saved multiplayer name is
            // used.
            ClientSetPlayerName(string.IsNullOrEmpty(playerName) ? DebugOptions.GetUser().m_MPPlayerName : playerName);
        }
    }

    void OnDestroy()
    {
        SrPlayerManager playerManager = PlayerManager;
        if (playerManager == null)
        {
            return;
        }
        // On a server or host, the server-side destroy path is taken; a pure client only tells its
        // own player list.
        if (NetworkServer.active)
        {
            playerManager.OnPlayerDestroyed(this);
        }
        else
        {
            playerManager.OnClientPlayerDestroyed(this);
        }
    }

    #endregion

    #region State

    public bool IsVersionVerified()
    {
        return m_VersionState == Verified;
    }

    public bool IsVersionDenied()
    {
        return m_VersionState == Denied;
    }

    public bool IsPasswordVerified()
    {
        return m_PasswordState == Verified;
    }

    /// <summary>
    /// Refused by the server: wrong version or wrong password.
    /// </summary>
    public bool IsDenied()
    {
        // Either refusal is enough to deny the player, even if the other check was verified.
        return m_VersionState == Denied || m_PasswordState == Denied;
    }

    /// <summary>
    /// Ready to play: version and password accepted.
    /// </summary>
    public bool IsReady()
    {
        return IsVersionVerified() && IsPasswordVerified();
    }

    private void SetState(ref int state, int value)
    {
        // Marks StateDirtyBit, so the default controller flag and both states are sent together on
        // the next delta.
        SetSyncVar(value, ref state, StateDirtyBit);
    }

    [Command]
    public void CmdVerifyVersion(string version)
    {
        Version clientVersion;
        // A string that cannot be parsed gives Manager.VersionNone, which is then checked like any
        // other version.
        Utils.TryParseVersion(version, out clientVersion, Manager.VersionNone);
        // Compatibility is judged between the server's own protocol version and the one the client
        // sent.
        bool compatible = SrNetworkManager.Compatible(SrNetworkManager.GetProtocolVersion(), clientVersion);
        SetState(ref m_VersionState, compatible ? Verified : Denied);
    }

    public void ClientSetPassword(string _password)
    {
        CmdSetPassword(_password);
    }

    [Command]
    public void CmdSetPassword(string password)
    {
        // Compared with the host password on the server; any other string gives Denied.
        SetState(ref m_PasswordState, password == SrNetworkManager.GetHostPassword() ? Verified : Denied);
    }

    public void ClientSetPlayerName(string _playerName)
    {
        CmdSetPlayerName(_playerName);
    }

    [Command]
    public void CmdSetPlayerName(string playerName)
    {
        // A null name is stored as the empty string.
        SetSyncVar(playerName ?? string.Empty, ref m_PlayerName, PlayerNameDirtyBit);
        // The hook is called by hand so the server copy raises PlayerNameChange; clients raise it
        // from OnDeserialize.
        OnPlayerNameSynced(m_PlayerName);
    }

    private void OnPlayerNameSynced(string playerName)
    {
        // The hook stores the value itself because OnDeserialize hands it the new name without
        // assigning the field first.
        m_PlayerName = playerName;
        Utils.SafeInvoke(PlayerNameChange);
    }

    #endregion

    #region Agent ownership

    public bool IsOwner(AgentAI.AgentClass _agentClass)
    {
        return Utils.IsSet((int)_agentClass, m_OwnedAgents);
    }

    /// <summary>
    /// The controller of an agent is its owner, or the default controller while nobody owns it.
    /// </summary>
    public bool IsController(AgentAI.AgentClass _agentClass)
    {
        // With a player manager, the player manager's controller for the class is compared by
        // reference with this player. Without one, ownership decides.
        return PlayerManager != null ? (object)PlayerManager.GetController(_agentClass) == this : IsOwner(_agentClass);
    }

    public bool IsDefaultController()
    {
        return m_DefaultController;
    }

    public void SetDefaultController(bool defaultController)
    {
        // Shares StateDirtyBit with the version and password states. OwnershipChange fires here
        // only; clients receive the flag in OnDeserialize without an event.
        SetSyncVar(defaultController, ref m_DefaultController, StateDirtyBit);
        Utils.SafeInvoke(OwnershipChange);
    }

    public AgentAI.AgentClass[] GetOwnedAgents()
    {
        return AgentClassesOf(m_OwnedAgents);
    }

    public bool HasRequestedAgent(AgentAI.AgentClass _agentClass)
    {
        return Utils.IsSet((int)_agentClass, m_RequestedAgents);
    }

    public AgentAI.AgentClass[] GetRequestedAgents()
    {
        return AgentClassesOf(m_RequestedAgents);
    }

    private static AgentAI.AgentClass[] AgentClassesOf(int mask)
    {
        // Expands the mask into the array of agent classes it holds, using
        // AgentAI.AgentClassesFromMask.
        return System.Linq.Enumerable.ToArray(AgentAI.AgentClassesFromMask(mask));
    }

    /// <summary>
    /// Server only: this player now owns the agent class, and no longer requests it.
    /// </summary>
    public void SetOwner(AgentAI.AgentClass _agentClass)
    {
        // Ownership is set before the request is cleared; the two masks carry different dirty bits
        // and go out in the same delta when both change before a send.
        SetOwnedAgents(Utils.Set((int)_agentClass, true, m_OwnedAgents));
        ClearAgentRequest(_agentClass);
    }

    /// <summary>
    /// Server only: this player gives up the agent class.
    /// </summary>
    public void DropControl(AgentAI.AgentClass _agentClass)
    {
        SetOwnedAgents(Utils.Set((int)_agentClass, false, m_OwnedAgents));
    }

    public void ClearAgentRequest(AgentAI.AgentClass _agentClass)
    {
        SetSyncVar(Utils.Set((int)_agentClass, false, m_RequestedAgents), ref m_RequestedAgents, RequestedAgentsDirtyBit);
    }

    private void SetOwnedAgents(int owned)
    {
        SetSyncVar(owned, ref m_OwnedAgents, OwnedAgentsDirtyBit);
        // Calls the hook so the server's own copy stores the value and raises OwnershipChange.
        OnOwnedAgentsSynced(owned);
    }

    private void OnOwnedAgentsSynced(int owned)
    {
        m_OwnedAgents = owned;
        Utils.SafeInvoke(OwnershipChange);
    }

    public void ClientToggleRequestedAgent(AgentAI.AgentClass _agentClass)
    {
        CmdToggleRequestedAgent(_agentClass);
    }

    [Command]
    public void CmdToggleRequestedAgent(AgentAI.AgentClass agentClass)
    {
        // Flips the class's request bit: a request already made is withdrawn, otherwise it is
        // added. The event fires on the server only, since OnDeserialize updates m_RequestedAgents
        // without one.
        SetSyncVar(Utils.Set((int)agentClass, !HasRequestedAgent(agentClass), m_RequestedAgents), ref m_RequestedAgents, RequestedAgentsDirtyBit);
        Utils.SafeInvoke(OwnershipChange);
    }

    public void ClientDropControl(AgentAI.AgentClass _agentClass)
    {
        CmdDropControl(_agentClass);
    }

    [Command]
    public void CmdDropControl(AgentAI.AgentClass agentClass)
    {
        DropControl(agentClass);
    }

    /// <summary>
    /// The owner hands the agent class to the player who asked for it.
    /// </summary>
    public void ClientGrantControl(AgentAI.AgentClass _agentClass, IGamePlayer _otherPlayer)
    {
        SrGamePlayer other = _otherPlayer as SrGamePlayer;
        if (other != null)
        {
            CmdGrantControl(_agentClass, other.netId);
        }
    }

    [Command]
    public void CmdGrantControl(AgentAI.AgentClass agentClass, NetworkInstanceId otherId)
    {
        SrGamePlayer other = PlayerManager.FindPlayer(otherId);
        // Runs on the granting player's server copy, so only a player who owns the class can hand
        // it on.
        if (other != null && IsOwner(agentClass))
        {
            PlayerManager.SetOwner(agentClass, other);
        }
    }

    public void ClientDenyControl(AgentAI.AgentClass _agentClass, IGamePlayer _otherPlayer)
    {
        SrGamePlayer other = _otherPlayer as SrGamePlayer;
        if (other != null)
        {
            CmdDenyControl(_agentClass, other.netId);
        }
    }

    [Command]
    public void CmdDenyControl(AgentAI.AgentClass agentClass, NetworkInstanceId otherId)
    {
        SrGamePlayer other = PlayerManager.FindPlayer(otherId);
        // A denial only clears the asker's request; the owner keeps the class.
        if (other != null && IsOwner(agentClass))
        {
            other.ClearAgentRequest(agentClass);
        }
    }

    #endregion

    #region Kicking

    public void ClientKick(IGamePlayer _otherPlayer)
    {
        SrGamePlayer other = _otherPlayer as SrGamePlayer;
        if (other != null)
        {
            CmdKick(other.netId);
        }
    }

    [Command]
    public void CmdKick(NetworkInstanceId otherId)
    {
        SrGamePlayer other = PlayerManager.FindPlayer(otherId);
        if (other != null)
        {
            // The kicker's netId goes along with the target to the player manager.
            PlayerManager.KickPlayer(netId, other);
        }
    }

    /// <summary>
    /// Server only: disconnects this player.
    /// </summary>
    public void KickPlayer()
    {
        // connectionToClient is the server's link to this player's client, so this only works on
        // the server.
        SrNetworkManager.Disconnect(connectionToClient);
    }

    #endregion

    #region Agents, items, skills, research

    public void ClientAssignCloneToAgent(int _cloneId, AgentAI.AgentClass _agentClass)
    {
        CmdAssignCloneToAgent(_cloneId, _agentClass);
    }

    [Command]
    public void CmdAssignCloneToAgent(int cloneId, AgentAI.AgentClass agentClass)
    {
        AgentAI agent = AgentAI.GetAgent(agentClass);
        // Only the agent's controller, per IsController, can choose its next clone.
        if (agent != null && IsController(agentClass))
        {
            agent.NextCloneableId = cloneId;
        }
    }

    public void ClientAssignWardrobeToAgent(int _clothingPaletteIndex, AgentAI.AgentClass _agentClass, WardrobeManager.WardrobeType _selectedWardrobeType, WardrobeManager.AccessoryOptions _selectedAccessoryOptions)
    {
        CmdAssignWardrobeToAgent(_clothingPaletteIndex, _agentClass, _selectedWardrobeType, _selectedAccessoryOptions);
    }

    [Command]
    public void CmdAssignWardrobeToAgent(int clothingPaletteIndex, AgentAI.AgentClass agentClass, WardrobeManager.WardrobeType wardrobeType, WardrobeManager.AccessoryOptions accessoryOptions)
    {
        AgentAI agent = AgentAI.GetAgent(agentClass);
        // The controller's wardrobe choice is stored on the agent for its next body, like the
        // clone id above.
        if (agent != null && IsController(agentClass))
        {
            agent.NextClothingPalette = clothingPaletteIndex;
            agent.NextWardrobeType = wardrobeType;
            agent.NextAccessoryOptions = accessoryOptions;
        }
    }

    public void ClientRespawnAtCurrentLocation(AgentAI.AgentClass _agentClass)
    {
        CmdRespawnAtCurrentLocation(_agentClass);
    }

    [Command]
    public void CmdRespawnAtCurrentLocation(AgentAI.AgentClass agentClass)
    {
        AgentAI agent = AgentAI.GetAgent(agentClass);
        if (agent != null)
        {
            agent.RespawnAtCurrentLocation();
        }
    }

    public void ClientRespawnAtCost(AgentAI.AgentClass _agentClass)
    {
        CmdRespawnAtCost(_agentClass);
    }

    [Command]
    public void CmdRespawnAtCost(AgentAI.AgentClass agentClass)
    {
        AgentAI agent = AgentAI.GetAgent(agentClass);
        if (agent != null)
        {
            agent.RespawnWithCost();
        }
    }

    public void ClientLevelUp(AgentAI.AgentClass _aClass)
    {
        // Calls the RPC directly, with no command first; a ClientRpc only reaches the clients when
        // it is called on the server.
        RpcLevelUp(_aClass);
    }

    /// <summary>
    /// Every client plays the level up of the agent.
    /// </summary>
    [ClientRpc]
    public void RpcLevelUp(AgentAI.AgentClass agentClass)
    {
        AgentAI agent = AgentAI.GetAgent(agentClass);
        Skills skills = agent == null ? null : agent.GetComponent<Skills>();
        if (skills != null)
        {
            skills.DoLevelUp();
        }
    }

    public void ClientAddSkillLevel(int _id)
    {
        CmdAddSkillLevel(_id);
    }

    [Command]
    public void CmdAddSkillLevel(int id)
    {
        SkillManager.Get().AddLevel(id);
    }

    public void ClientResearchItem(int _id, int _command)
    {
        CmdResearchItem(_id, _command);
    }

    [Command]
    public void CmdResearchItem(int id, int command)
    {
        Manager.GetItemManager().ResearchItem(id, command);
    }

    public void ClientAquireItem(AgentAI.AgentClass _agentClass, int _itemId, int _slotIndex)
    {
        CmdAquireItem(_agentClass, _itemId, _slotIndex);
    }

    [Command]
    public void CmdAquireItem(AgentAI.AgentClass agentClass, int itemId, int slotIndex)
    {
        Manager.GetItemManager().AquireItem(agentClass, itemId, slotIndex);
    }

    public void ClientRemoveItem(AgentAI.AgentClass _agentClass, ItemSlotTypes _itemSlotType, int _itemIndex)
    {
        CmdRemoveItem(_agentClass, _itemSlotType, _itemIndex);
    }

    [Command]
    public void CmdRemoveItem(AgentAI.AgentClass agentClass, ItemSlotTypes itemSlotType, int itemIndex)
    {
        Manager.GetItemManager().RemoveItem(agentClass, itemSlotType, itemIndex);
    }

    /// <summary>
    /// Buys the extra info of the entity with this network id.
    /// </summary>
    public void CallCmdPurchaseInfo(uint _nid)
    {
        CmdPurchaseEntityInfo(_nid);
    }

    [Command]
    public void CmdPurchaseEntityInfo(uint nid)
    {
        // The network id is looked up on the server through AIWorld; an unknown id does nothing.
        AIEntity entity = FindEntity(nid);
        if (entity != null)
        {
            entity.PurchaseInfo();
        }
    }

    public void ShowBannerPrototypesAcquired(bool _plural)
    {
        RpcShowBannerPrototypesAcquired(_plural);
    }

    [ClientRpc]
    public void RpcShowBannerPrototypesAcquired(bool plural)
    {
        QGiveItem.ShowBannerPrototypesAcquired(plural);
    }

    #endregion

    #region Weapons

    private static AIEntity FindEntity(uint nid)
    {
        UID uid = AIWorld.Get().GetNID(nid);
        return uid == null ? null : uid.GetComponent<AIEntity>();
    }

    public void ClientToggleWeapon(uint _aiSuid)
    {
        CmdToggleWeapon(_aiSuid);
    }

    [Command]
    public void CmdToggleWeapon(uint nid)
    {
        AIEntity entity = FindEntity(nid);
        if (entity != null && entity.m_Weapons != null)
        {
            entity.m_Weapons.TogglePrimaryWeapon();
        }
    }

    public void ClientSetWeapon(uint _aiSuid, WeaponType _weaponType)
    {
        CmdSetWeapon(_aiSuid, _weaponType);
    }

    [Command]
    public void CmdSetWeapon(uint nid, WeaponType weaponType)
    {
        AIEntity entity = FindEntity(nid);
        if (entity != null && entity.m_Weapons != null)
        {
            // The weapon type is turned into the entity's own weapon index before it is set.
            entity.m_Weapons.SetWeapon(entity.m_Weapons.GetWeaponIndex(weaponType));
        }
    }

    #endregion

    #region Funds and pings

    /// <summary>
    /// The host's money manager applies the change.
    /// </summary>
    public void OffsetFunds(float _offset, bool _instantUpdateUi = true, bool _forceServerCommand = false)
    {
        CmdOffsetFunds(_offset, _instantUpdateUi);
    }

    [Command]
    public void CmdOffsetFunds(float offset, bool instantUpdateUi)
    {
        // Runs on the server, so the host's money manager applies every player's change.
        Manager.GetMoneyManager().DoOffsetFunds(offset, instantUpdateUi);
    }

    public void SetQuestPing(int questId, bool pinged)
    {
        CmdSetQuestPing(questId, pinged);
    }

    [Command]
    public void CmdSetQuestPing(int questId, bool pinged)
    {
        // The server relays the ping to every client, so all players see the same quest ping
        // state.
        RpcSetQuestPing(questId, pinged);
    }

    [ClientRpc]
    public void RpcSetQuestPing(int questId, bool pinged)
    {
        QuestElement questElement = QuestManager.Get() == null ? null : QuestManager.Get().GetQuestElement(questId);
        if (questElement != null)
        {
            questElement.SetQuestPing(pinged);
        }
    }

    public void CreateCustomPing(Vector3 pos)
    {
        CmdCreateCustomPing(pos);
    }

    [Command]
    public void CmdCreateCustomPing(Vector3 pos)
    {
        NetworkGameManager.Get().CallRpcCreateCustomPing(pos);
    }

    public void ClearAllPings()
    {
        CmdClearAllPings();
    }

    [Command]
    public void CmdClearAllPings()
    {
        // The server relays the clear to every client, which drops both quest pings and map pings.
        RpcClearAllPings();
    }

    [ClientRpc]
    public void RpcClearAllPings()
    {
        Manager.GetQuestManager().ClearAllPings();
        MapPing.Get().Clear();
    }

    #endregion

    #region Progression

    // The host sends the progression that every client keeps.

    public void CallRpcSetResearcherCount(int count)
    {
        // Unlike the Client methods, these Call methods send RPCs, so they reach clients only when
        // run on the server.
        RpcSetResearcherCount(count);
    }

    [ClientRpc]
    public void RpcSetResearcherCount(int count)
    {
        ProgressionManager.Get().SetResearcherCount(count);
    }

    public void CallRpcSetDistrictMask(int mask)
    {
        RpcSetDistrictMask(mask);
    }

    [ClientRpc]
    public void RpcSetDistrictMask(int mask)
    {
        ProgressionManager.Get().SetDistrictMask(mask);
    }

    public void CallRpcSetBaneEnteredMask(int mask)
    {
        RpcSetBaneEnteredMask(mask);
    }

    /// <summary>
    /// The mask has the bit of each district whose bank was entered.
    /// </summary>
    [ClientRpc]
    public void RpcSetBaneEnteredMask(int mask)
    {
        foreach (District district in Enum.GetValues(typeof(District)))
        {
            // Each district gets its own bit, with the shift kept within 0 to 31. For example, a
            // mask of 5 (binary 101) marks districts 0 and 2 entered and district 1 not. Every
            // district is set true or false, so the mask replaces the whole state.
            ProgressionManager.Get().SetDistrictBankEntered(district, (mask & (1 << ((int)district & 31))) != 0);
        }
    }

    #endregion

    #region Sync vars

    /// <summary>
    /// A full send writes every value with no mask; a delta send writes the dirty mask, then the
    /// values whose bits are set (the three states share one bit), in the order OnDeserialize
    /// reads them.
    /// </summary>
    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        // On a full send, every bit counts as set, so every value is written.
        uint bits = forceAll ? uint.MaxValue : syncVarDirtyBits;
        if (!forceAll)
        {
            // The mask is written only for deltas; OnDeserialize reads one only when initialState
            // is false, so a full send and an initial state must pair up.
            writer.WritePackedUInt32(bits);
        }
        if ((bits & PlayerIdDirtyBit) != 0u)
        {
            writer.Write(m_PlayerID);
        }
        if ((bits & PlayerNameDirtyBit) != 0u)
        {
            writer.Write(m_PlayerName);
        }
        if ((bits & OwnedAgentsDirtyBit) != 0u)
        {
            writer.Write(m_OwnedAgents);
        }
        if ((bits & RequestedAgentsDirtyBit) != 0u)
        {
            writer.Write(m_RequestedAgents);
        }
        if ((bits & StateDirtyBit) != 0u)
        {
            // For example, after only CmdSetPassword the bits are 16, yet the default controller
            // flag and the version state are written too.
            writer.Write(m_DefaultController);
            writer.Write(m_VersionState);
            writer.Write(m_PasswordState);
        }
        // A delta with no dirty bits reports that nothing was written; a full send always reports
        // a write.
        return bits != 0u;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        // The initial state carries no mask and holds every value, in the order OnSerialize wrote
        // them.
        uint bits = initialState ? uint.MaxValue : reader.ReadPackedUInt32();
        if ((bits & PlayerIdDirtyBit) != 0u)
        {
            m_PlayerID = reader.ReadInt32();
        }
        if ((bits & PlayerNameDirtyBit) != 0u)
        {
            string playerName = reader.ReadString();
            // The hook runs only on a real change, and it both stores the name and raises
            // PlayerNameChange.
            if (playerName != m_PlayerName)
            {
                OnPlayerNameSynced(playerName);
            }
        }
        if ((bits & OwnedAgentsDirtyBit) != 0u)
        {
            int owned = reader.ReadInt32();
            // As with the name, the hook stores the mask and raises OwnershipChange only when it
            // differs.
            if (owned != m_OwnedAgents)
            {
                OnOwnedAgentsSynced(owned);
            }
        }
        if ((bits & RequestedAgentsDirtyBit) != 0u)
        {
            // Stored with no event, so listeners only hear of request changes through other
            // ownership events.
            m_RequestedAgents = reader.ReadInt32();
        }
        if ((bits & StateDirtyBit) != 0u)
        {
            // Read in the same order as written: default controller, then version state, then
            // password state.
            m_DefaultController = reader.ReadBoolean();
            m_VersionState = reader.ReadInt32();
            m_PasswordState = reader.ReadInt32();
        }
    }

    #endregion
}
