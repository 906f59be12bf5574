/*
 * Encodes and decodes the game's networked data for UNET: each struct, array and sync list here
 * has a writer that appends its fields to a NetworkWriter and a reader that consumes them from a
 * NetworkReader in exactly the same order and encoding. Arrays and sync lists go out as a two-byte
 * count followed by the items, and composite types call the helpers for their parts, so cloneable
 * data nests a modifier array, which nests modifier data. Integers and ids mostly use UNET's
 * packed variable-length encoding, while floats and vectors go at full width. _StartMessage and
 * its RPC guard begin an outgoing command or RPC, to which the call's arguments are then appended
 * with these writers.
 */
using UnityEngine;
using System;
using UnityEngine.Networking;

namespace Unity
{
	/// <summary>
	/// Only static methods and no fields, so nothing is shared between calls; the only state is the
	/// position inside the writer or reader passed in, which each method advances.
	/// </summary>
	[System.Runtime.InteropServices.StructLayout (System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class GeneratedNetworkCode 
	{
		/// <summary>
		/// Starts a command (message type 5) or RPC (type 2) to the object: the header, the method's
		/// hash and the object's net id. The call's arguments follow.
		/// </summary>
		public static NetworkWriter _StartMessage(NetworkBehaviour obj, short msgType, int hash)
		{
			NetworkWriter writer = new NetworkWriter();
			// Reserves the two-byte slot at the front that UNET's FinishMessage overwrites with
			// the message length, putting the type after it as UNET's own StartMessage does.
			writer.Write((short)0);
			writer.Write(msgType);
			// The int hash is reinterpreted as uint, so a negative hash such as -1 becomes
			// 4294967295 and takes the packed format's largest five-byte form; casting back to int
			// restores it.
			writer.WritePackedUInt32((uint)hash);
			// The object's GameObject needs a NetworkIdentity; without one GetComponent gives null
			// and reading netId throws.
			writer.Write(obj.GetComponent<NetworkIdentity>().netId);
			return writer;
		}

		/// <summary>
		/// Starts an RPC to the object; null on a client, where RPCs cannot be sent.
		/// </summary>
		public static NetworkWriter _StartRpc(NetworkBehaviour obj, int hash, string name)
		{
			// On a host the server is active, so RPCs start there; only a client without a local
			// server is refused.
			if (!NetworkServer.active)
			{
				Debug.LogError("RPC Function " + name + " called on client.");
				// Callers get null here and must not append arguments to it.
				return null;
			}
			return _StartMessage(obj, 2, hash);
		}

		/// <summary>
		/// True, with the error logged, when an RPC arrives where no client runs.
		/// </summary>
		public static bool _RpcOnServer(string name)
		{
			// On a host the client is also active, so this returns false and the RPC runs locally;
			// only a server with no client reports it.
			if (NetworkClient.active)
				return false;
			Debug.LogError("RPC " + name + " called on server.");
			return true;
		}

		public static void _ReadStructSyncListVector_AIEntity (NetworkReader reader, AIEntity.SyncListVector instance)
		{
			// Reads the count the writer below sent, then deserializes that many items and appends
			// each with AddInternal to whatever the list already holds.
			ushort count = reader.ReadUInt16 ();
			for (ushort i = 0; i < count; i++)
			{
				instance.AddInternal(instance.DeserializeItem(reader));
			}
		}
		public static void _WriteStructSyncListVector_AIEntity (NetworkWriter writer, AIEntity.SyncListVector value)
		{
			// Writes the count first, then each item through the list's own SerializeItem, the
			// order the reader above expects.
			ushort count = value.Count;
			writer.Write (count);
			for (ushort i = 0; i < count; i++)
			{
				value.SerializeItem(writer, value.GetItem(i));
			}
		}

		/// <summary>
		/// The ammo state is the only field on the wire, packed as a variable-length uint.
		/// </summary>
		public static void _WriteState_AbilityIdState(NetworkWriter writer, AIEntity.AbilityIdState.State value)
		{
			writer.WritePackedUInt32(value.m_AmmoState);
		}
		public static AIEntity.AbilityIdState.State _ReadState_AbilityIdState(NetworkReader reader)
		{
            return new AIEntity.AbilityIdState.State { m_AmmoState = reader.ReadPackedUInt32() };
		}

		public static void _ReadStructSyncListAbilityStates_AIEntity (NetworkReader reader, AIEntity.SyncListAbilityStates instance)
		{
			ushort count = reader.ReadUInt16 ();
			for (ushort i = 0; i < count; i++)
			{
				instance.AddInternal(instance.DeserializeItem(reader));
			}
		}
		public static void _WriteStructSyncListAbilityStates_AIEntity (NetworkWriter writer, AIEntity.SyncListAbilityStates value)
		{
			ushort count = value.Count;
			writer.Write (count);
			for (ushort i = 0; i < count; i++)
			{
				value.SerializeItem(writer, value.GetItem(i));
			}
		}

		public static Vector3[] _ReadArrayVector3_None (NetworkReader reader)
		{
			int num = (int)reader.ReadUInt16();
			// A count of zero yields an empty array, never null, and the writer below sends zero
			// for a null array, so null arrives as an empty array.
			if (num == 0)
			{
				return new Vector3[0];
			}
			Vector3[] array = new Vector3[num];
			for (int i = 0; i < num; i++)
			{
				 // ReadVector3 takes three full floats, 12 bytes per element; counts run from 0 to
				 // 65535.
				 array[i] = reader.ReadVector3();
			}
			return array;
		}
		public static void _WriteArrayVector3_None (NetworkWriter writer, Vector3[] value)
		{
			if (value == null)
			{
				writer.Write ((UInt16)0);
			}
			else
			{
				UInt16 num = (ushort)value.Length;
				writer.Write(num);
				for (int i = 0; i < value.Length; i++)
				{
					writer.Write(value[i]);
				}
			}
		}

		/// <summary>
		/// Each component is an int sent as a packed uint: -3 becomes 4294967293, takes five bytes,
		/// and the cast back to int restores -3, while small non-negative values stay compact.
		/// </summary>
		public static Vector3Compressed5cm _ReadVector3Compressed5cm_None(NetworkReader reader)
		{
			return new Vector3Compressed5cm
			{
				x = (int)reader.ReadPackedUInt32(), 
				y = (int)reader.ReadPackedUInt32(), 
				z = (int)reader.ReadPackedUInt32()
			};
		}
		public static void _WriteVector3Compressed5cm_None(NetworkWriter writer, Vector3Compressed5cm value)
		{
			writer.WritePackedUInt32((uint)value.x);
			writer.WritePackedUInt32((uint)value.y);
			writer.WritePackedUInt32((uint)value.z);
		}

		/// <summary>
		/// Field order must match the writer below exactly; every float is four bytes and the state
		/// enum a full int32, while the data index and anim hash are packed.
		/// </summary>
		public static StateBasicInteraction.NetworkData _ReadNetworkData_StateBasicInteraction (NetworkReader reader)
		{
			return new StateBasicInteraction.NetworkData {
				m_TimeInteractionStarted = reader.ReadSingle(),
				m_TimeInteractionStartedSetByServer = reader.ReadBoolean(),
				m_InteractionTimeMax = reader.ReadSingle(),
				m_AnimFinishedTimer = reader.ReadSingle(),
				m_Timer = reader.ReadSingle(),
				m_TimerInteraction = reader.ReadSingle(),
				m_LocalRand = reader.ReadSingle(),
				m_State = (StateBasicInteraction.InteractionState)reader.ReadInt32(),
				m_DataIndex = (int)reader.ReadPackedUInt32(), 
				m_AnimNormalisedTime = reader.ReadSingle(),
				m_AnimHash = (int)reader.ReadPackedUInt32()
			};
		}
		public static void _WriteNetworkData_StateBasicInteraction (NetworkWriter writer, StateBasicInteraction.NetworkData value)
		{
			writer.Write (value.m_TimeInteractionStarted);
			writer.Write (value.m_TimeInteractionStartedSetByServer);
			writer.Write (value.m_InteractionTimeMax);
			writer.Write (value.m_AnimFinishedTimer);
			writer.Write (value.m_Timer);
			writer.Write (value.m_TimerInteraction);
			writer.Write (value.m_LocalRand);
			// The enum goes out as a fixed four-byte int, matching ReadInt32 in the reader;
			// switching one side to packed would misalign every later field.
			writer.Write ((int)value.m_State);
			writer.WritePackedUInt32 ((uint) value.m_DataIndex);
			writer.Write (value.m_AnimNormalisedTime);
			writer.WritePackedUInt32 ((uint) value.m_AnimHash);
		}

		/// <summary>
		/// ExtraExitInfo carries a single bool on the wire.
		/// </summary>
		public static ExtraExitInfo _ReadExtraExitInfo_None(NetworkReader reader)
		{
			return new ExtraExitInfo {
				m_ExtraBool = reader.ReadBoolean()
			};
		}
		public static void _WriteExtraExitInfo_None(NetworkWriter writer, ExtraExitInfo value)
		{
			writer.Write(value.m_ExtraBool);
		}

		public static void _ReadStructAgentDataSyncListStruct_AgentData (NetworkReader reader, SkillManager.AgentData.AgentDataSyncListStruct instance)
		{
			ushort count = reader.ReadUInt16 ();
			for (ushort i = 0; i < count; i++)
			{
				instance.AddInternal(instance.DeserializeItem(reader));
			}
		}
		public static void _WriteStructAgentDataSyncListStruct_AgentData (NetworkWriter writer, SkillManager.AgentData.AgentDataSyncListStruct value)
		{
			ushort count = value.Count;
			writer.Write (count);
			for (ushort i = 0; i < count; i++)
			{
				value.SerializeItem(writer, value.GetItem(i));
			}
		}

		public static void _ReadStructSyncListModifiers_CloneManager (NetworkReader reader, CloneManager.SyncListModifiers instance)
		{
			ushort count = reader.ReadUInt16 ();
			for (ushort i = 0; i < count; i++)
			{
				instance.AddInternal(instance.DeserializeItem(reader));
			}
		}
		public static void _WriteStructSyncListModifiers_CloneManager (NetworkWriter writer, CloneManager.SyncListModifiers value)
		{
			ushort count = value.Count;
			writer.Write (count);
			for (ushort i = 0; i < count; i++)
			{
				value.SerializeItem(writer, value.GetItem(i));
			}
		}

		/// <summary>
		/// The two byte fields are packed, so values up to 240 take one byte and 241 to 255 take
		/// two; the timeout bytes carry their own length prefix, read back by ReadBytesAndSize.
		/// </summary>
		public static void _Write_ModifierData5L_ModifierData5L(NetworkWriter writer, ModifierData5L._ModifierData5L value)
		{
			writer.WritePackedUInt32((uint) value.m_Type);
			writer.WritePackedUInt32((uint) value.m_AmountModifier);
			writer.Write(value.m_Amount);
			writer.WriteBytesFull(value.m_TimeoutBytes);
		}

		public static void _Write_CloneableModifier_CloneableModifier(NetworkWriter writer, CloneableModifier._CloneableModifier value)
		{
			// A cloneable modifier is encoded purely as its modifier data, with nothing added
			// around it.
			_Write_ModifierData5L_ModifierData5L(writer, value.m_ModifierData);
		}

		public static void _WriteArray_CloneableModifier_None(NetworkWriter writer, CloneableModifier._CloneableModifier[] value)
		{
			if (value == null)
			{
				writer.Write ((UInt16)0);
			}
			else
			{
				UInt16 num = (ushort)value.Length;
				writer.Write(num);
				for (int i = 0; i < value.Length; i++)
				{
					_Write_CloneableModifier_CloneableModifier(writer, value[i]);
				}
			}
		}

		public static void _Write_CloneableData_CloneableData(NetworkWriter writer, CloneableData._CloneableData value)
		{
			// Order is id, sex, wardrobe type, identity id, random seed, then the modifier array,
			// and _Read_CloneableData_CloneableData reads them in that order.
			writer.WritePackedUInt32((uint) value.m_ID);
			writer.WritePackedUInt32((uint) value.m_Sex);
			writer.WritePackedUInt32((uint) value.m_WardrobeType);
			writer.WritePackedUInt32((uint) value.m_IdentityID);
			writer.WritePackedUInt32((uint) value.m_RandomSeed);
			_WriteArray_CloneableModifier_None(writer, value.m_Modifiers);
		}

		public static ModifierData5L._ModifierData5L _Read_ModifierData5L_ModifierData5L(NetworkReader reader)
		{
			// Byte fields are narrowed back with a cast; values written from bytes always fit.
			return new ModifierData5L._ModifierData5L
			{
				m_Type = (byte)reader.ReadPackedUInt32(), 
				m_AmountModifier = (byte)reader.ReadPackedUInt32(), 
				m_Amount = reader.ReadSingle(), 
				m_TimeoutBytes = reader.ReadBytesAndSize()
			};
		}
		public static CloneableModifier._CloneableModifier _Read_CloneableModifier_CloneableModifier(NetworkReader reader)
		{
			return new CloneableModifier._CloneableModifier
			{
				m_ModifierData = _Read_ModifierData5L_ModifierData5L(reader)
			};
		}

		/// <summary>
		/// Mirrors _WriteArray_CloneableModifier_None: a ushort count then each modifier, with zero
		/// returning an empty array.
		/// </summary>
		public static CloneableModifier._CloneableModifier[] _ReadArray_CloneableModifier_None(NetworkReader reader)
		{
			int num = (int)reader.ReadUInt16();
			if (num == 0)
			{
				return new CloneableModifier._CloneableModifier[0];
			}
			CloneableModifier._CloneableModifier[] array = new CloneableModifier._CloneableModifier[num];
			for (int i = 0; i < num; i++)
			{
				 array[i] = _Read_CloneableModifier_CloneableModifier(reader);
			}
			return array;
		}
		public static CloneableData._CloneableData _Read_CloneableData_CloneableData(NetworkReader reader)
		{
			return new CloneableData._CloneableData
			{
				m_ID = (int)reader.ReadPackedUInt32(), 
				m_Sex = (byte)reader.ReadPackedUInt32(), 
				m_WardrobeType = (byte)reader.ReadPackedUInt32(), 
				m_IdentityID = (int)reader.ReadPackedUInt32(), 
				m_RandomSeed = (int)reader.ReadPackedUInt32(), 
				m_Modifiers = _ReadArray_CloneableModifier_None(reader)
			};
		}

		/// <summary>
		/// ExtraAbilityData is one bool, the sprint flag, in both directions.
		/// </summary>
		public static ExtraAbilityData _ReadExtraAbilityData_None(NetworkReader reader)
		{
			return new ExtraAbilityData {
				m_Sprint = reader.ReadBoolean()
			};
		}
		public static void _WriteExtraAbilityData_None(NetworkWriter writer, ExtraAbilityData value)
		{
			writer.Write(value.m_Sprint);
		}

		public static int[] _ReadArrayInt32_None (NetworkReader reader)
		{
			int num = (int)reader.ReadUInt16();
			if (num == 0)
			{
				return new int[0];
			}
			int[] array = new int[num];
			for (int i = 0; i < num; i++)
			{
				 // Packed on the wire, so a negative int travels as a large uint in five bytes and
				 // the cast here restores its sign.
				 array[i] = (int)reader.ReadPackedUInt32();
			}
			return array;
		}

		/// <summary>
		/// Three full vectors, 36 bytes, in the order position, forward, right that
		/// _WriteFakeTransform_None writes.
		/// </summary>
		public static FakeTransform _ReadFakeTransform_None(NetworkReader reader)
		{
			return new FakeTransform
			{
				position = reader.ReadVector3(), 
				forward = reader.ReadVector3(), 
				right = reader.ReadVector3()
			};
		}

		public static FakeTransform[] _ReadArrayFakeTransform_None(NetworkReader reader)
		{
			int num = (int)reader.ReadUInt16();
			if (num == 0)
			{
				return new FakeTransform[0];
			}
			FakeTransform[] array = new FakeTransform[num];
			for (int i = 0; i < num; i++)
			{
				 array[i] = _ReadFakeTransform_None(reader);
			}
			return array;
		}

		public static void _WriteArrayInt32_None (NetworkWriter writer, int[] value)
		{
			if (value == null)
			{
				writer.Write ((UInt16)0);
			}
			else
			{
				UInt16 num = (ushort)value.Length;
				writer.Write(num);
				for (int i = 0; i < value.Length; i++)
				{
					writer.WritePackedUInt32((uint) value[i]);
				}
			}
		}

		public static void _WriteFakeTransform_None(NetworkWriter writer, FakeTransform value)
		{
			writer.Write(value.position);
			writer.Write(value.forward);
			writer.Write(value.right);
		}

		public static void _WriteArrayFakeTransform_None(NetworkWriter writer, FakeTransform[] value)
		{
			if (value == null)
			{
				writer.Write ((UInt16)0);
			}
			else
			{
				UInt16 num = (ushort)value.Length;
				writer.Write(num);
				for (int i = 0; i < value.Length; i++)
				{
					_WriteFakeTransform_None(writer, value[i]);
				}
			}
		}

			/// <summary>
			/// dwb writes the same bytes as _WriteArrayInt32_None, so _ReadArrayInt32_None reads
			/// its output.
			/// </summary>
			public static void dwb (NetworkWriter writer, int[] value)
			{
				if (value == null)
				{
					writer.Write ((UInt16)0);
				}
				else
				{
					UInt16 num = (ushort)value.Length;
					writer.Write(num);
					for (int i = 0; i < value.Length; i++)
					{
						writer.WritePackedUInt32((uint) value[i]);
					}
				}
			}

		/// <summary>
		/// The command and flags enums go as fixed int32 while ids and index are packed; the goto
		/// icon passes through UNET's transform read/write as an object reference, not as position
		/// data.
		/// </summary>
		public static CommandData _ReadCommandData_None(NetworkReader reader)
		{
			return new CommandData {
				m_UID = reader.ReadPackedUInt32(), 
				m_Command = (CommandID)reader.ReadInt32(), 
				m_TargetUID = reader.ReadPackedUInt32(), 
				m_TargetSUID = reader.ReadPackedUInt32(), 
				m_Pos = reader.ReadVector3(), 
				m_Index = (int)reader.ReadPackedUInt32(), 
				m_Extra = reader.ReadSingle(), 
				m_Flags = (CommandFlags)reader.ReadInt32(), 
				m_GotoIcon = reader.ReadTransform()
			};
		}
		public static void _WriteCommandData_None(NetworkWriter writer, CommandData value)
		{
			writer.WritePackedUInt32(value.m_UID);
			writer.Write((int)value.m_Command);
			writer.WritePackedUInt32(value.m_TargetUID);
			writer.WritePackedUInt32(value.m_TargetSUID);
			writer.Write(value.m_Pos);
			writer.WritePackedUInt32((uint) value.m_Index);
			writer.Write(value.m_Extra);
			writer.Write((int)value.m_Flags);
			writer.Write(value.m_GotoIcon);
		}

		/// <summary>
		/// Door state is just its flags int, packed, with _ReadDoorState_None reading it back.
		/// </summary>
		public static void _WriteDoorState_None(NetworkWriter writer, DoorState value)
		{
			writer.WritePackedUInt32((uint) value.m_Flags);
		}
		public static DoorState _ReadDoorState_None(NetworkReader reader)
		{
			return new DoorState {
				m_Flags = (int)reader.ReadPackedUInt32()
			};
		}

		public static void _ReadStructDoorStateSyncListStruct_NetworkDoorManager (NetworkReader reader, NetworkDoorManager.DoorStateSyncListStruct instance)
		{
			ushort count = reader.ReadUInt16 ();
			for (ushort i = 0; i < count; i++)
			{
				instance.AddInternal(instance.DeserializeItem(reader));
			}
		}
		public static void _WriteStructDoorStateSyncListStruct_NetworkDoorManager (NetworkWriter writer, NetworkDoorManager.DoorStateSyncListStruct value)
		{
			ushort count = value.Count;
			writer.Write (count);
			for (ushort i = 0; i < count; i++)
			{
				value.SerializeItem(writer, value.GetItem(i));
			}
		}

		/// <summary>
		/// Same count-prefixed layout as the other arrays; each uint is packed, so values up to 240
		/// cost a single byte.
		/// </summary>
		public static uint[] _ReadArrayUInt32_None (NetworkReader reader)
		{
			int num = (int)reader.ReadUInt16();
			if (num == 0)
			{
				return new uint[0];
			}
			uint[] array = new uint[num];
			for (int i = 0; i < num; i++)
			{
				 array[i] = reader.ReadPackedUInt32();
			}
			return array;
		}
		public static void _WriteArrayUInt32_None (NetworkWriter writer, uint[] value)
		{
			if (value == null)
			{
				writer.Write ((UInt16)0);
			}
			else
			{
				UInt16 num = (ushort)value.Length;
				writer.Write(num);
				for (int i = 0; i < value.Length; i++)
				{
					writer.WritePackedUInt32(value[i]);
				}
			}
		}

		/// <summary>
		/// The three long fields go through the 64-bit packed form: a negative amount such as -1
		/// becomes the largest ulong and takes nine bytes, and the long cast restores it.
		/// </summary>
		public static Damage_dataNet _ReadDamage_dataNet_None(NetworkReader reader)
		{
			return new Damage_dataNet {
				m_DamageType = (byte)reader.ReadPackedUInt32(), 
				damage = (long)reader.ReadPackedUInt64(), 
				emp = (long)reader.ReadPackedUInt64(), 
				m_NetPerp = (long)reader.ReadPackedUInt64(), 
				m_Radius = (int)reader.ReadPackedUInt32(), 
				m_Kills = (int)reader.ReadPackedUInt32(), 
				m_Flags = (byte)reader.ReadPackedUInt32(), 
				m_KnockBackValue = reader.ReadPackedUInt32()
			};
		}
		/// <summary>
		/// Write order must stay identical to _ReadDamage_dataNet_None above; the knock-back value
		/// is already a uint and needs no cast.
		/// </summary>
		public static void _WriteDamage_dataNet_None(NetworkWriter writer, Damage_dataNet value)
		{
			writer.WritePackedUInt32((uint) value.m_DamageType);
			writer.WritePackedUInt64((ulong)value.damage);
			writer.WritePackedUInt64((ulong)value.emp);
			writer.WritePackedUInt64((ulong)value.m_NetPerp);
			writer.WritePackedUInt32((uint) value.m_Radius);
			writer.WritePackedUInt32((uint) value.m_Kills);
			writer.WritePackedUInt32((uint) value.m_Flags);
			writer.WritePackedUInt32(value.m_KnockBackValue);
		}

		/// <summary>
		/// Same count-then-items pattern as the other sync lists, appending to the existing
		/// contents.
		/// </summary>
		public static void _ReadStructResearchDataSyncList_None (NetworkReader reader, ResearchDataSyncList instance)
		{
			ushort count = reader.ReadUInt16 ();
			for (ushort i = 0; i < count; i++)
			{
				instance.AddInternal(instance.DeserializeItem(reader));
			}
		}
		public static void _WriteStructResearchDataSyncList_None (NetworkWriter writer, ResearchDataSyncList value)
		{
			ushort count = value.Count;
			writer.Write (count);
			for (ushort i = 0; i < count; i++)
			{
				value.SerializeItem(writer, value.GetItem(i));
			}
		}

		/// <summary>
		/// Identical pattern for the game message list; its items' byte layout lives in the list's
		/// own SerializeItem and DeserializeItem.
		/// </summary>
		public static void _ReadStructGameMessageSyncList_None (NetworkReader reader, GameMessageSyncList instance)
		{
			ushort count = reader.ReadUInt16 ();
			for (ushort i = 0; i < count; i++)
			{
				instance.AddInternal(instance.DeserializeItem(reader));
			}
		}
		public static void _WriteStructGameMessageSyncList_None (NetworkWriter writer, GameMessageSyncList value)
		{
			ushort count = value.Count;
			writer.Write (count);
			for (ushort i = 0; i < count; i++)
			{
				value.SerializeItem(writer, value.GetItem(i));
			}
		}
	}
}
