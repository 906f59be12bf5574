/*
 * Sends each game-message list entry as a read flag and two packed integers, read back in the same
 * order.
 */
using UnityEngine;
using UnityEngine.Networking;

public class GameMessageSyncList : SyncListStruct<GameMessageDataSync>
{
	public GameMessageSyncList() {}
	public override void SerializeItem(NetworkWriter writer, GameMessageDataSync item)
	{
		writer.Write(item.m_Read);
		// Negative ids become large uints here, and the int cast on read restores them.
		writer.WritePackedUInt32((uint)item.m_GameMessageId);
		writer.WritePackedUInt32((uint)item.m_SourceHash);
	}
	
	public override GameMessageDataSync DeserializeItem(NetworkReader reader)
	{
		GameMessageDataSync item = new GameMessageDataSync();
		item.m_Read = reader.ReadBoolean();
		item.m_GameMessageId = (int)reader.ReadPackedUInt32();
		item.m_SourceHash = (int)reader.ReadPackedUInt32();
		return item;
	}
}
