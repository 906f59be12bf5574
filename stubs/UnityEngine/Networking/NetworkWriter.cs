// Part of the engine stand-in: UnityEngine.Networking.NetworkWriter, the byte writer that messages,
// commands, RPCs and sync vars are serialised with. Little-endian; NetworkReader reads it back.
using System;
using System.Text;

namespace UnityEngine.Networking
{
	public class NetworkWriter
	{
		private byte[] m_Buffer = new byte[64];
		private int m_Pos;

		public NetworkWriter()
		{
		}

		public int Position { get { return m_Pos; } }

		public byte[] ToArray()
		{
			byte[] copy = new byte[m_Pos];
			Array.Copy(m_Buffer, copy, m_Pos);
			return copy;
		}

		public byte[] AsArray()
		{
			return m_Buffer;
		}

		public void SeekZero()
		{
			m_Pos = 0;
		}

		// The message header is a ushort length (filled in by FinishMessage) and the short message type.
		public void StartMessage(short msgType)
		{
			SeekZero();
			Write((ushort)0);
			Write(msgType);
		}

		public void FinishMessage()
		{
			ushort size = (ushort)(m_Pos - 4);
			m_Buffer[0] = (byte)(size & 0xff);
			m_Buffer[1] = (byte)(size >> 8);
		}

		private void Grow(int count)
		{
			if (m_Pos + count > m_Buffer.Length)
			{
				Array.Resize(ref m_Buffer, Math.Max(m_Buffer.Length * 2, m_Pos + count));
			}
		}

		private void WriteLittleEndian(ulong value, int count)
		{
			Grow(count);
			for (int i = 0; i < count; i++)
			{
				m_Buffer[m_Pos++] = (byte)(value >> (8 * i));
			}
		}

		// Packed form: up to 240 in one byte, up to 2287 in two, up to 67823 in three, then a marker
		// byte (250..255) followed by 3 to 8 plain bytes.
		public void WritePackedUInt32(uint value)
		{
			WritePackedUInt64(value);
		}

		public void WritePackedUInt64(ulong value)
		{
			if (value <= 240)
			{
				Write((byte)value);
			}
			else if (value <= 2287)
			{
				Write((byte)((value - 240) / 256 + 241));
				Write((byte)((value - 240) % 256));
			}
			else if (value <= 67823)
			{
				Write((byte)249);
				Write((byte)((value - 2288) / 256));
				Write((byte)((value - 2288) % 256));
			}
			else
			{
				int count = 3;
				while (count < 8 && (value >> (8 * count)) != 0)
				{
					count++;
				}
				Write((byte)(247 + count));
				WriteLittleEndian(value, count);
			}
		}

		public void Write(byte value)
		{
			Grow(1);
			m_Buffer[m_Pos++] = value;
		}

		public void Write(bool value) { Write((byte)(value ? 1 : 0)); }
		public void Write(short value) { WriteLittleEndian((ushort)value, 2); }
		public void Write(ushort value) { WriteLittleEndian(value, 2); }
		public void Write(int value) { WriteLittleEndian((uint)value, 4); }
		public void Write(float value) { WriteLittleEndian((uint)BitConverter.SingleToInt32Bits(value), 4); }

		// A string is its UTF-8 byte count as a ushort, then the bytes; null goes out as empty.
		public void Write(string value)
		{
			if (value == null)
			{
				Write((ushort)0);
				return;
			}
			byte[] bytes = Encoding.UTF8.GetBytes(value);
			if (bytes.Length > ushort.MaxValue)
			{
				throw new IndexOutOfRangeException("NetworkWriter: string too long " + bytes.Length);
			}
			Write((ushort)bytes.Length);
			Write(bytes, bytes.Length);
		}

		public void Write(byte[] buffer, int count)
		{
			Grow(count);
			Array.Copy(buffer, 0, m_Buffer, m_Pos, count);
			m_Pos += count;
		}

		// A null array writes only the zero count.
		public void WriteBytesFull(byte[] buffer)
		{
			if (buffer == null)
			{
				Write((ushort)0);
				return;
			}
			Write((ushort)buffer.Length);
			Write(buffer, buffer.Length);
		}

		public void Write(Vector3 value) { Write(value.x); Write(value.y); Write(value.z); }
		public void Write(Color value) { Write(value.r); Write(value.g); Write(value.b); Write(value.a); }

		public void Write(NetworkInstanceId value) { WritePackedUInt32(value.Value); }

		public void Write(NetworkHash128 value)
		{
			for (int i = 0; i < 16; i++)
			{
				Write(value[i]);
			}
		}

		// Objects travel as the net id of their NetworkIdentity; none (or not networked) is id 0.
		public void Write(NetworkIdentity value)
		{
			Write(value != null ? value.netId : NetworkInstanceId.Zero);
		}

		public void Write(Transform value)
		{
			Write(value != null ? value.GetComponent<NetworkIdentity>() : null);
		}
	}
}
