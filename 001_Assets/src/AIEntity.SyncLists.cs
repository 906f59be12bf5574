using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// AIEntity: the synced lists (queued command positions, ability states) and their items.
/// </summary>
public partial class AIEntity
{
    /// <summary>
    /// Positions synced from the server, each as three floats.
    /// </summary>
    public class SyncListVector : SyncListStruct<Vector3>
    {
        public override void SerializeItem(NetworkWriter writer, Vector3 item)
        {
            writer.Write(item);
        }

        public override Vector3 DeserializeItem(NetworkReader reader)
        {
            return reader.ReadVector3();
        }
    }

    /// <summary>
    /// An ability's synced state: its ammo count and whether it is active.
    /// </summary>
    public struct AbilityIdState
    {
        public struct State
        {
            /// <summary>
            /// Ammo count shifted up one bit, with the active flag in bit 0.
            /// </summary>
            public uint m_AmmoState;
        }

        public int m_ID;
        public State m_State;

        public AbilityIdState(int _id, int _ammo, bool _active)
        {
            m_ID = _id;
            m_State = new State { m_AmmoState = ((uint)Mathf.Max(0, _ammo) << 1) | (_active ? 1u : 0u) };
        }

        public int Ammo
        {
            get
            {
                return (int)(m_State.m_AmmoState >> 1);
            }
        }

        public bool Active
        {
            get
            {
                return (m_State.m_AmmoState & 1u) != 0;
            }
        }
    }

    /// <summary>
    /// The ability states synced from the server: each item the ability id (packed) then its state.
    /// </summary>
    public class SyncListAbilityStates : SyncListStruct<AbilityIdState>
    {
        public override void SerializeItem(NetworkWriter writer, AbilityIdState item)
        {
            writer.WritePackedUInt32((uint)item.m_ID);
            Unity.GeneratedNetworkCode._WriteState_AbilityIdState(writer, item.m_State);
        }

        public override AbilityIdState DeserializeItem(NetworkReader reader)
        {
            AbilityIdState item = new AbilityIdState();
            item.m_ID = (int)reader.ReadPackedUInt32();
            item.m_State = Unity.GeneratedNetworkCode._ReadState_AbilityIdState(reader);
            return item;
        }

        public int IndexOfID(int _id)
        {
            for (int i = 0; i < Count; i++)
            {
                if (GetItem(i).m_ID == _id)
                {
                    return i;
                }
            }
            return -1;
        }
    }

    /// <summary>
    /// Server side: records the ability's ammo and active state for the clients (only on change).
    /// </summary>
    public void SetAbilityState(int _id, int _ammo, bool _active)
    {
        AbilityIdState state = new AbilityIdState(_id, _ammo, _active);
        int i = m_AbilityStates.IndexOfID(_id);
        if (i < 0)
        {
            m_AbilityStates.Add(state);
        }
        else if (m_AbilityStates[i].m_State.m_AmmoState != state.m_State.m_AmmoState)
        {
            m_AbilityStates[i] = state;
        }
    }

    public void RemoveSyncedAbilityState(int _id)
    {
        int i = m_AbilityStates.IndexOfID(_id);
        if (i >= 0)
        {
            m_AbilityStates.RemoveAt(i);
        }
    }

    public int GetSyncedAbilityAmmoCount(int _id)
    {
        int i = m_AbilityStates.IndexOfID(_id);
        return i >= 0 ? m_AbilityStates[i].Ammo : 0;
    }

    public bool IsSyncedAbilityActive(int _id)
    {
        int i = m_AbilityStates.IndexOfID(_id);
        return i >= 0 && m_AbilityStates[i].Active;
    }
}
