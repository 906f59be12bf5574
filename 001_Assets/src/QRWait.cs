using UnityEngine;

/// <summary>
/// Quest reaction that fires m_WaitTime seconds after it is turned on; the time left is saved.
/// </summary>
public class QRWait : QuestReaction
{
	public float m_WaitTime;

	private float m_RemainingTime = -1f;

	public class SaveQRWait : SaveQuestReaction
	{
		public float m_RemainingTime = -1f;

		public SaveQRWait()
		{
		}

		public SaveQRWait(int id, QRWait r)
			: base(id, r.GetSavedActions())
		{
			m_RemainingTime = r.m_RemainingTime;
		}
	}

	private void OnEnable()
	{
		if (m_RemainingTime < 0f)
		{
			m_RemainingTime = m_WaitTime;
		}
	}

	private void Update()
	{
		if (m_RemainingTime > 0f)
		{
			m_RemainingTime -= Time.deltaTime;
			if (m_RemainingTime <= 0f)
			{
				m_RemainingTime = 0f;
				PerformActions();
			}
		}
	}

	public override SaveQuestReaction ToSave(int id)
	{
		return new SaveQRWait(id, this);
	}

	public override void FromSave(SaveQuestReaction a)
	{
		base.FromSave(a);
		SaveQRWait save = a as SaveQRWait;
		if (save != null)
		{
			m_RemainingTime = save.m_RemainingTime;
		}
	}
}
