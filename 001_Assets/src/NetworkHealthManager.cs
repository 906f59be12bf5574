/*
 * Singleton NetworkBehaviour combined with a static registry of Health objects.
 * NetworkBroadcastStates calls SyncState on every registered Health. Each client RPC carries a
 * long id, resolves it to a Health through AIWorld, and forwards its arguments to that Health's
 * matching handler. An id that cannot be resolved logs an error and the call does nothing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public partial class NetworkHealthManager : NetworkBehaviour
{
    private static NetworkHealthManager _instance;

    public static NetworkHealthManager Get() { return _instance; }

    /// <summary>
    /// The registry is static, so it is shared and outlives any manager instance. Add does not
    /// check for duplicates, and Remove deletes only the first match.
    /// </summary>
    static readonly List<Health> m_Healths = new List<Health>();

    public void Awake()
    {
        MonoBehaviourExtensions.AssignSingletonRef(this, ref _instance);
    }

    private void OnDestroy()
    {
        MonoBehaviourExtensions.ReleaseSingletonRef(this, ref _instance);
    }

    internal static void NetworkBroadcastStates()
    {
        // SyncState must not call Add or Remove during this loop, because changing a List while
        // foreach enumerates it throws InvalidOperationException.
        foreach (var health in m_Healths)
        {
            health.SyncState();
        }
    }

    public static void Add(Health health)
    {
        m_Healths.Add(health);
    }

    public static void Remove(Health health)
    {
        m_Healths.Remove(health);
    }

    public Health GetHealthFromSuid(long _suid, string _debugName = "")
    {
        Health target = AIWorld.Get().FindFromSnid<Health>(_suid);
        // Unity's bool conversion treats both null and destroyed objects as missing, and the
        // lookup result is still returned so callers can test it.
        if (!target)
        {
            Debug.LogErrorFormat("Could not find uid for sid = {0} debug name {1}", _suid, _debugName);
        }

        return target;
    }

    // Player Client
    [ClientRpc]
    public void RpcActuallyApplyDamage(long suid, Damage_dataNet dmgNet)
    {
        // Damage runs only when SrNetworkManager.RemoteClient is true. The other RPCs here have no
        // such check and run on every client.
        if (!SrNetworkManager.RemoteClient) return;
        Health target = GetHealthFromSuid(suid);
        if (target)
        {
            target.OnRpcActuallyApplyDamage(dmgNet);
        }
    }

    [ClientRpc]
    public void RpcRevive(long suid, bool _reviveSuccess)
    {
        Health target = GetHealthFromSuid(suid);
        if (target)
        {
            target.OnRpcRevive(_reviveSuccess);
        }
    }

    [ClientRpc]
    public void RpcDie(long suid, uint perpNID, Damage_dataNet causeNet, bool _reviveFail)
    {
        Health target = GetHealthFromSuid(suid);
        if (target)
        {
            target.OnRpcDie(perpNID, causeNet, _reviveFail);
        }
    }

    [ClientRpc]
    public void RpcForceKill(long suid, bool gib)
    {
        Health target = GetHealthFromSuid(suid);
        if (target)
        {
            target.OnRpcForceKill(gib);
        }
    }

    [ClientRpc]
    internal void RpcSyncState(long suid, float health, float shield, float armor)
    {
        // The three values are passed straight through, and the Health applies them in
        // OnSyncState.
        Health target = GetHealthFromSuid(suid);
        if (target)
        {
            target.OnSyncState(health, shield, armor);
        }
    }
}
