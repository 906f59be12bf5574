using System;
using UnityEngine;

/// <summary>
/// A quest of the quest lists (IGetQuests), and the description data shown for quests and quest
/// elements in mission control and the debriefing.
/// </summary>
public class QuestBase : MonoBehaviour, ISavableQuest
{
	public int m_ID;

	/// <summary>
	/// One entry of a quest's description: a title, its translated text, how it is shown, an
	/// optional voice-over and an optional purchase.
	/// </summary>
	[Serializable]
	public class DescriptionData
	{
		public string m_LocTitle = string.Empty;
		public string m_Token = string.Empty;
		/// <summary>
		/// The translated text; empty means it has to be translated again from m_Token.
		/// </summary>
		[HideInInspector]
		public string m_Translation = string.Empty;
		public ExpandBehaviour m_ExpandDescriptionOnDebrief;
		public SECTR_AudioCue m_Audio;
		public GameObject m_AudioObject;
		public float m_PauseBeforeAudio;

		[HideInInspector]
		public bool m_IsNew;
		[HideInInspector]
		public bool m_HasBeenSeen;
		[HideInInspector]
		public bool m_Expanded;
		[NonSerialized]
		public IQ_Purchasable m_PurchaseInfoObj;
	}

	/// <summary>
	/// What the player file keeps of a quest.
	/// </summary>
	public class SaveQuest
	{
		public int m_ID;

		public SaveQuest()
		{
		}

		public SaveQuest(QuestBase q)
		{
			m_ID = q.m_ID;
		}
	}

	public SaveQuest ToSave()
	{
		return new SaveQuest(this);
	}
}
