/// <summary>
/// Quest action that spawns a VIP at the location picked by a QASelectLocation above it.
/// </summary>
public class QASpawnVIP : QuestAction
{
	public int m_VIPToSpawnID;
	public VIPType m_Type;

	private UID m_VIP;

	public class SaveQASpawnVIP : SaveQuestAction
	{
		public uint m_VIPID;

		public SaveQASpawnVIP()
		{
		}

		public SaveQASpawnVIP(int id, UID vip)
			: base(id)
		{
			m_VIPID = vip != null ? vip.GetID() : 0;
		}
	}

	public override void Perform()
	{
		QASelectLocation select = GetComponentInParent<QASelectLocation>();
		Location location = select != null ? select.GetLocation() : Manager.GetLocationManager().GetRandomVIPLocation();
		if (location != null)
		{
			m_VIP = SpawnManager.Get().SpawnVIP(m_VIPToSpawnID, location, m_Type, -1).m_UID;
		}
	}

	public override SaveQuestAction ToSave(int id)
	{
		return new SaveQASpawnVIP(id, m_VIP);
	}

	public override void FromSave(SaveQuestAction a)
	{
		SaveQASpawnVIP save = a as SaveQASpawnVIP;
		if (save != null && save.m_VIPID > 0)
		{
			m_VIP = AIWorld.Get().GetUID(save.m_VIPID);
		}
	}
}
