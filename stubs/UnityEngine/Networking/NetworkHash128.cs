// Part of the engine stand-in: UnityEngine.Networking.NetworkHash128, the 16-byte asset id of a
// networked prefab, the key prefabs are registered under in ClientScene.
using System;
using System.Text;

namespace UnityEngine.Networking
{
	public struct NetworkHash128 : IEquatable<NetworkHash128>
	{
		private readonly byte[] m_Bytes;

		internal NetworkHash128(byte[] bytes)
		{
			m_Bytes = bytes;
		}

		internal byte this[int index] { get { return m_Bytes == null ? (byte)0 : m_Bytes[index]; } }

		// The id of a prefab by its name: the same name gives the same id in every process.
		internal static NetworkHash128 FromName(string name)
		{
			using (var md5 = System.Security.Cryptography.MD5.Create())
			{
				return new NetworkHash128(md5.ComputeHash(Encoding.UTF8.GetBytes(name ?? string.Empty)));
			}
		}

		public bool IsValid()
		{
			for (int i = 0; i < 16; i++)
			{
				if (this[i] != 0)
				{
					return true;
				}
			}
			return false;
		}

		public bool Equals(NetworkHash128 other)
		{
			for (int i = 0; i < 16; i++)
			{
				if (this[i] != other[i])
				{
					return false;
				}
			}
			return true;
		}

		public override bool Equals(object obj)
		{
			return obj is NetworkHash128 && Equals((NetworkHash128)obj);
		}

		public override int GetHashCode()
		{
			return ToString().GetHashCode();
		}

		public override string ToString()
		{
			var text = new StringBuilder(32);
			for (int i = 0; i < 16; i++)
			{
				text.Append(this[i].ToString("x2"));
			}
			return text.ToString();
		}
	}
}
