/*
 * Sends each research data point of a networked list as four floats and rebuilds it on the
 * receiving side.
 */
using UnityEngine;
using UnityEngine.Networking;

public class ResearchDataSyncList : SyncListStruct<ResearchDataPoint>
{
	public ResearchDataSyncList() {}
	public override void SerializeItem(NetworkWriter writer, ResearchDataPoint item)
	{
		writer.Write(item.m_ResearchProgressPerSecond);
		writer.Write(item.m_Time);
		writer.Write(item.m_CurrentProgress);
		writer.Write(item.m_ResearchCost);
	}
	
	public override ResearchDataPoint DeserializeItem(NetworkReader reader)
	{
		ResearchDataPoint item = new ResearchDataPoint();
		
		// Reads must follow the write order exactly, since the stream carries no field tags.
		item.m_ResearchProgressPerSecond = reader.ReadSingle();
		item.m_Time = reader.ReadSingle();
		item.m_CurrentProgress = reader.ReadSingle();
		item.m_ResearchCost = reader.ReadSingle();
		
		return item;
	}
}
