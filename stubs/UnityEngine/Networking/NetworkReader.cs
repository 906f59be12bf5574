// Part of the engine stand-in: UnityEngine.Networking.NetworkReader, which reads back what
// NetworkWriter wrote, in the same order and encoding.
using System;
using System.Text;

namespace UnityEngine.Networking
{
	/// <summary>
	/// Reads values back from a byte array in the order they were written, advancing one shared
	/// position; every read that would pass the length throws IndexOutOfRangeException. Multi-byte
	/// numbers are assembled little-endian byte by byte, packed integers are decoded according to
	/// their first byte, and networked objects are looked up by net id on the server or the client.
	/// </summary>
	public class NetworkReader
	{
		private readonly byte[] m_Buffer;
		private readonly int m_Length;
		private int m_Pos;

		public NetworkReader(byte[] buffer)
		{
			m_Buffer = buffer;
			m_Length = buffer.Length;
		}

		internal NetworkReader(byte[] buffer, int length)
		{
			m_Buffer = buffer;
			m_Length = length;
		}

		public int Position { get { return m_Pos; } }

		public byte ReadByte()
		{
			if (m_Pos >= m_Length)
			{
				throw new IndexOutOfRangeException("NetworkReader: read past the end of " + m_Length + " bytes");
			}
			return m_Buffer[m_Pos++];
		}

		private ulong ReadLittleEndian(int count)
		{
			ulong value = 0;
			for (int i = 0; i < count; i++)
			{
				value |= (ulong)ReadByte() << (8 * i);
			}
			return value;
		}

		public byte[] ReadBytes(int count)
		{
			if (count < 0 || m_Pos + count > m_Length)
			{
				throw new IndexOutOfRangeException("NetworkReader: ReadBytes " + count + " past the end of " + m_Length + " bytes");
			}
			byte[] bytes = new byte[count];
			Array.Copy(m_Buffer, m_Pos, bytes, 0, count);
			m_Pos += count;
			return bytes;
		}

		// The count NetworkWriter.WriteBytesFull wrote, then that many bytes; a zero count gives null.
		public byte[] ReadBytesAndSize()
		{
			ushort count = ReadUInt16();
			if (count == 0)
			{
				return null;
			}
			return ReadBytes(count);
		}

		public uint ReadPackedUInt32()
		{
			ulong value = ReadPackedUInt64();
			if (value > uint.MaxValue)
			{
				throw new IndexOutOfRangeException("NetworkReader: ReadPackedUInt32 read a 64-bit value " + value);
			}
			return (uint)value;
		}

		public ulong ReadPackedUInt64()
		{
			byte a0 = ReadByte();
			if (a0 < 241)
			{
				return a0;
			}
			if (a0 < 249)
			{
				return 240 + 256 * (ulong)(a0 - 241) + ReadByte();
			}
			if (a0 == 249)
			{
				ulong high = ReadByte();
				return 2288 + 256 * high + ReadByte();
			}
			return ReadLittleEndian(a0 - 247);
		}

		public bool ReadBoolean() { return ReadByte() != 0; }
		public short ReadInt16() { return (short)ReadLittleEndian(2); }
		public ushort ReadUInt16() { return (ushort)ReadLittleEndian(2); }
		public int ReadInt32() { return (int)ReadLittleEndian(4); }
		public float ReadSingle() { return BitConverter.Int32BitsToSingle((int)ReadLittleEndian(4)); }

		public string ReadString()
		{
			ushort count = ReadUInt16();
			if (count == 0)
			{
				return string.Empty;
			}
			return Encoding.UTF8.GetString(ReadBytes(count));
		}

		public Vector3 ReadVector3() { return new Vector3(ReadSingle(), ReadSingle(), ReadSingle()); }
		public Color ReadColor() { return new Color(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle()); }

		public NetworkInstanceId ReadNetworkId() { return new NetworkInstanceId(ReadPackedUInt32()); }

		public NetworkHash128 ReadNetworkHash128()
		{
			return new NetworkHash128(ReadBytes(16));
		}

		// Objects come as a net id, found among the server's spawned objects when a server runs here,
		// else among the client's; id 0 or an unknown id gives null.
		public NetworkIdentity ReadNetworkIdentity()
		{
			NetworkInstanceId netId = ReadNetworkId();
			if (netId.IsEmpty())
			{
				return null;
			}
			GameObject found = NetworkServer.active ? NetworkServer.FindLocalObject(netId) : ClientScene.FindLocalObject(netId);
			return found != null ? found.GetComponent<NetworkIdentity>() : null;
		}

		public Transform ReadTransform()
		{
			NetworkIdentity identity = ReadNetworkIdentity();
			return identity != null ? identity.transform : null;
		}
	}
}
