// Part of the engine stand-in: UnityEngine.Networking.SyncList<T> and the lists built on it
// (SyncListInt, SyncListFloat, SyncListStruct<T>). A list bound to its NetworkBehaviour sends each
// change on the server as a SyncList message (operation, index, item) and tells the host's own
// client through Callback; a client applies such a message with HandleMsg.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
	public abstract class SyncList<T> : IList<T>
	{
		public delegate void SyncListChanged(Operation op, int itemIndex);

		public enum Operation
		{
			OP_ADD,
			OP_CLEAR,
			OP_INSERT,
			OP_REMOVE,
			OP_REMOVEAT,
			OP_SET,
			OP_DIRTY,
		}

		private readonly List<T> m_Objects = new List<T>();
		private NetworkBehaviour m_Behaviour;
		private int m_CmdHash;

		public SyncListChanged Callback { get; set; }

		public int Count { get { return m_Objects.Count; } }
		public bool IsReadOnly { get { return false; } }

		public abstract void SerializeItem(NetworkWriter writer, T item);
		public abstract T DeserializeItem(NetworkReader reader);

		public void InitializeBehaviour(NetworkBehaviour beh, int cmdHash)
		{
			m_Behaviour = beh;
			m_CmdHash = cmdHash;
		}

		private void SendMsg(Operation op, int itemIndex, T item)
		{
			if (m_Behaviour == null || !m_Behaviour.isServer)
			{
				return;
			}
			NetworkWriter writer = new NetworkWriter();
			writer.StartMessage(MsgType.SyncList);
			writer.Write(m_Behaviour.netId);
			writer.WritePackedUInt32((uint)m_CmdHash);
			writer.Write((byte)op);
			writer.WritePackedUInt32((uint)itemIndex);
			SerializeItem(writer, item);
			writer.FinishMessage();
			// The host's own client shares the server's list, so only remote clients get the message.
			NetworkServer.SendWriterToReady(writer, m_Behaviour.GetNetworkChannel(), false);
			if (m_Behaviour.isClient && Callback != null)
			{
				Callback(op, itemIndex);
			}
		}

		private void SendMsg(Operation op, int itemIndex)
		{
			SendMsg(op, itemIndex, default(T));
		}

		public void HandleMsg(NetworkReader reader)
		{
			Operation op = (Operation)reader.ReadByte();
			int itemIndex = (int)reader.ReadPackedUInt32();
			T item = DeserializeItem(reader);
			switch (op)
			{
				case Operation.OP_ADD:
					m_Objects.Add(item);
					break;
				case Operation.OP_CLEAR:
					m_Objects.Clear();
					break;
				case Operation.OP_INSERT:
					m_Objects.Insert(itemIndex, item);
					break;
				case Operation.OP_REMOVE:
					m_Objects.Remove(item);
					break;
				case Operation.OP_REMOVEAT:
					m_Objects.RemoveAt(itemIndex);
					break;
				case Operation.OP_SET:
				case Operation.OP_DIRTY:
					m_Objects[itemIndex] = item;
					break;
			}
			if (Callback != null)
			{
				Callback(op, itemIndex);
			}
		}

		// Adds without telling anyone: used when a list is read in whole from a message.
		public void AddInternal(T item)
		{
			m_Objects.Add(item);
		}

		public void Add(T item)
		{
			m_Objects.Add(item);
			SendMsg(Operation.OP_ADD, m_Objects.Count - 1, item);
		}

		public void Clear()
		{
			m_Objects.Clear();
			SendMsg(Operation.OP_CLEAR, 0);
		}

		public bool Contains(T item)
		{
			return m_Objects.Contains(item);
		}

		public void CopyTo(T[] array, int index)
		{
			m_Objects.CopyTo(array, index);
		}

		public int IndexOf(T item)
		{
			return m_Objects.IndexOf(item);
		}

		public void Insert(int index, T item)
		{
			m_Objects.Insert(index, item);
			SendMsg(Operation.OP_INSERT, index, item);
		}

		public bool Remove(T item)
		{
			bool result = m_Objects.Remove(item);
			if (result)
			{
				SendMsg(Operation.OP_REMOVE, 0, item);
			}
			return result;
		}

		public void RemoveAt(int index)
		{
			m_Objects.RemoveAt(index);
			SendMsg(Operation.OP_REMOVEAT, index);
		}

		public T this[int i]
		{
			get { return m_Objects[i]; }
			set
			{
				bool changed;
				if (m_Objects[i] == null)
				{
					changed = value != null;
				}
				else
				{
					changed = !m_Objects[i].Equals(value);
				}
				m_Objects[i] = value;
				if (changed)
				{
					SendMsg(Operation.OP_SET, i, value);
				}
			}
		}

		public IEnumerator<T> GetEnumerator()
		{
			return m_Objects.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	public class SyncListInt : SyncList<int>
	{
		public override void SerializeItem(NetworkWriter writer, int item)
		{
			writer.WritePackedUInt32((uint)item);
		}

		public override int DeserializeItem(NetworkReader reader)
		{
			return (int)reader.ReadPackedUInt32();
		}

		// A whole list: the count, then each item; read back into the given list, replacing what it held.
		public static void ReadReference(NetworkReader reader, SyncListInt syncList)
		{
			ushort count = reader.ReadUInt16();
			syncList.Clear();
			for (ushort i = 0; i < count; i++)
			{
				syncList.AddInternal((int)reader.ReadPackedUInt32());
			}
		}

		public static void WriteInstance(NetworkWriter writer, SyncListInt items)
		{
			writer.Write((ushort)items.Count);
			foreach (int item in items)
			{
				writer.WritePackedUInt32((uint)item);
			}
		}
	}

	public class SyncListFloat : SyncList<float>
	{
		public override void SerializeItem(NetworkWriter writer, float item)
		{
			writer.Write(item);
		}

		public override float DeserializeItem(NetworkReader reader)
		{
			return reader.ReadSingle();
		}
	}

	// A list of structs: the engine's weaver gives each subclass its item serialisation, and a subclass
	// without one sends no item bytes.
	public class SyncListStruct<T> : SyncList<T> where T : struct
	{
		public override void SerializeItem(NetworkWriter writer, T item)
		{
		}

		public override T DeserializeItem(NetworkReader reader)
		{
			return new T();
		}

		public T GetItem(int i)
		{
			return base[i];
		}

		public new ushort Count { get { return (ushort)base.Count; } }
	}
}
