/*
 * Per-player contract for a networked session, covering identity and connection age, ownership and
 * control of agents keyed by AgentAI.AgentClass, and moderation through kick, password and denied
 * states. It also covers per-agent changes such as clones, wardrobe, items, respawns, levelling
 * and weapons. Funds are changed by an offset rather than set outright.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public interface IGamePlayer
{
    void ClientToggleRequestedAgent(AgentAI.AgentClass _agentClass);
    string PlayerName { get; }
    float ConnectionAge { get; }
    string PlayerIdent { get; }
    bool HasRequestedAgent(AgentAI.AgentClass _agentClass);
    void ClientKick(IGamePlayer _otherPlayer);
    void ClientGrantControl(AgentAI.AgentClass _agentClass, IGamePlayer _otherPlayer);
    void ClientDenyControl(AgentAI.AgentClass _agentClass, IGamePlayer _otherPlayer);
    bool IsOwner(AgentAI.AgentClass _agentClass);
    bool IsController(AgentAI.AgentClass _agentClass);
    bool IsDefaultController();
    bool IsPasswordVerified();
    bool IsDenied();
    AgentAI.AgentClass[] GetOwnedAgents();
    AgentAI.AgentClass[] GetRequestedAgents();
    void ClientDropControl(AgentAI.AgentClass _agentClass);
    void ClientAssignCloneToAgent(int _cloneId, AgentAI.AgentClass _agentClass);
    /// <summary>
    /// The wardrobe choice for one agent class combines a palette index, a wardrobe type and
    /// accessory options.
    /// </summary>
    void ClientAssignWardrobeToAgent(int _clothingPaletteIndex, AgentAI.AgentClass _agentClass, WardrobeManager.WardrobeType _selectedWardrobeType, WardrobeManager.AccessoryOptions _selectedAccessoryOptions);
    void ClientRespawnAtCurrentLocation(AgentAI.AgentClass _agentClass);
    void ClientAddSkillLevel(int _id);
    void ClientSetPlayerName(string _playerName);
    void ClientResearchItem(int _id, int _command);
    void ClientAquireItem(AgentAI.AgentClass _agentClass, int _itemId, int _slotIndex);
    /// <summary>
    /// Removal names a slot type and an index within it, while ClientAquireItem takes an item id
    /// and a slot index.
    /// </summary>
    void ClientRemoveItem(AgentAI.AgentClass _agentClass, ItemSlotTypes _itemSlotType,int _itemIndex);
    void ClientSetPassword(string _password);
    void ClientRespawnAtCost(AgentAI.AgentClass _agentClass);
    /// <summary>
    /// By default the UI updates at once and no server command is forced.
    /// </summary>
    void OffsetFunds(float _offset, bool _instantUpdateUi = true, bool _forceServerCommand = false);
    void ClientLevelUp(AgentAI.AgentClass _aClass);
    void ShowBannerPrototypesAcquired(bool _plural);
    bool IsReady();
    void KickPlayer();

    /// <summary>
    /// These weapon calls pick an AI by its numeric _aiSuid, not by agent class.
    /// </summary>
    void ClientToggleWeapon(uint _aiSuid);

    void ClientSetWeapon(uint _aiSuid, WeaponType _weaponType);
}
