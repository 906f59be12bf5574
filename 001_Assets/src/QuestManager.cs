using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Runs the quests: creates the base quest from its template, finds quest elements by id, keeps
/// the quest shown in mission control and its trail, collects the quests completed for the
/// debriefing and brings it up, refreshes the map pings when an element's state changes, and
/// saves and loads every quest element.
/// </summary>
public class QuestManager : MonoBehaviour, ILoadSave
{
	private static QuestManager ms_Instance;

	public QuestElement m_BaseQuestTemplate;

	private QuestElement m_BaseQuest;
	private readonly List<QBase> m_Bits = new List<QBase>();
	private readonly Dictionary<int, QBase> m_BitsByID = new Dictionary<int, QBase>();

	private QuestElement m_CurrentDisplayQuest;
	private readonly List<QuestElement> m_DisplayQuestHistory = new List<QuestElement>();
	private readonly List<QuestElement> m_CompletedQuests = new List<QuestElement>();

	private bool m_IsLoading;

	public event Action CurrentDisplayQuestChanged;

	public class SaveQuestManager : SaveComponentBase
	{
		public List<QBase.QSave> m_Bits = new List<QBase.QSave>();

		public SaveQuestManager()
		{
		}

		public SaveQuestManager(QuestManager q)
		{
			q.RefreshBits();
			foreach (QBase bit in q.m_Bits)
			{
				m_Bits.Add(bit.ToSave());
			}
		}
	}

	public static QuestManager Get()
	{
		return ms_Instance;
	}

	/// <summary>
	/// True while a save is being applied.
	/// </summary>
	public bool IsLoading
	{
		get { return m_IsLoading; }
	}

	public List<QuestElement> DisplayQuestHistory
	{
		get { return m_DisplayQuestHistory; }
	}

	/// <summary>
	/// Quests completed since the debriefing was last closed, in the order they completed.
	/// </summary>
	public List<QuestElement> CompletedQuests
	{
		get { return m_CompletedQuests; }
	}

	private void Awake()
	{
		ms_Instance = this;
		if (m_BaseQuestTemplate != null)
		{
			m_BaseQuest = Instantiate(m_BaseQuestTemplate);
			m_BaseQuest.transform.SetParent(transform, false);
		}
		RefreshBits();
	}

	private void OnDestroy()
	{
		foreach (QBase bit in m_Bits)
		{
			IQ_Destructable destructable = bit as IQ_Destructable;
			if (bit != null && destructable != null)
			{
				destructable.Destructor();
			}
		}

		if (ms_Instance == this)
		{
			ms_Instance = null;
		}
	}

	/// <summary>
	/// Finds every quest element under the base quest, including the ones of quests created
	/// while playing.
	/// </summary>
	private void RefreshBits()
	{
		m_Bits.RemoveAll(b => b == null);
		QBase[] bits = m_BaseQuest != null ? m_BaseQuest.GetComponentsInChildren<QBase>(true) : new QBase[0];
		foreach (QBase bit in bits)
		{
			if (m_Bits.Contains(bit))
			{
				continue;
			}

			m_Bits.Add(bit);
			// Elements of created quests share their ids with the template; the first one found
			// keeps the id.
			if (!m_BitsByID.ContainsKey(bit.m_ID) || m_BitsByID[bit.m_ID] == null)
			{
				m_BitsByID[bit.m_ID] = bit;
			}

			QuestElement quest = bit as QuestElement;
			if (quest != null)
			{
				quest.OnQuestComplete += OnQuestCompleted;
			}
		}
	}

	private void OnQuestCompleted(QuestElement quest)
	{
		if (!quest.m_Hidden && quest.m_ShowDebrief && !m_CompletedQuests.Contains(quest))
		{
			m_CompletedQuests.Add(quest);
			Manager.GetUIManager().ShowMissionDebrief(true);
		}
	}

	public void ClearCompletedQuests()
	{
		m_CompletedQuests.Clear();
	}

	public QBase GetQuestBit(int id)
	{
		QBase bit;
		if (!m_BitsByID.TryGetValue(id, out bit) || bit == null)
		{
			RefreshBits();
			m_BitsByID.TryGetValue(id, out bit);
		}
		return bit;
	}

	public QuestElement GetQuestElement(int id)
	{
		return GetQuestBit(id) as QuestElement;
	}

	/// <summary>
	/// The quest that the entity leads to, if it shows one (see IQuestElement).
	/// </summary>
	public QuestElement GetQuestElement(UID uid)
	{
		IQuestElement questElement = uid.GetComponent<IQuestElement>();
		return questElement != null ? questElement.GetQuestElement() : null;
	}

	/// <summary>
	/// The first quest that wakes on the location with this id.
	/// </summary>
	public QuestElement GetQuestElementWithWaitLocation(int locationID)
	{
		RefreshBits();
		foreach (QBase bit in m_Bits)
		{
			QuestElement quest = bit as QuestElement;
			if (quest != null && quest.IsThisYourWakeOnLocation(locationID))
			{
				return quest;
			}
		}
		return null;
	}

	/// <summary>
	/// The descriptions whose text names the given VIP, so they can be translated again when the
	/// VIP's name changes.
	/// </summary>
	public List<QDescription> GetDescriptionsThatRefThis(QSpawnVIP vip)
	{
		RefreshBits();
		return m_Bits.OfType<QDescription>().Where(d => d.m_VIP == vip).ToList();
	}

	public SrQuestManagerPlayer GetNetworkQuestPlayer()
	{
		SrGamePlayer localPlayer = Manager.GetNetworkManager().PlayerManager.GetLocalPlayer();
		return localPlayer != null ? localPlayer.GetComponent<SrQuestManagerPlayer>() : null;
	}

	/// <summary>
	/// Called when an element's state changed; with updatePings the map pings of its quest are
	/// shown again from the new state.
	/// </summary>
	public void UpdateNetworkedQuestBit(QBase bit, bool updatePings)
	{
		if (updatePings)
		{
			UpdatePings(QuestElement.FindParentQuestElement(bit.transform));
		}
	}

	private static void UpdatePings(QuestElement quest)
	{
		if (quest != null && quest.PingsActivated)
		{
			quest.UpdatePings();
		}
	}

	/// <summary>
	/// When this machine starts hosting, the quests created while loading are registered and the
	/// pings of every pinged quest are shown again.
	/// </summary>
	public void StartHost()
	{
		RefreshBits();
		foreach (QBase bit in m_Bits)
		{
			UpdatePings(bit as QuestElement);
		}
	}

	public QuestElement GetCurrentDisplayQuestElement()
	{
		return m_CurrentDisplayQuest != null ? m_CurrentDisplayQuest : m_BaseQuest;
	}

	/// <summary>
	/// Shows the quest in mission control; the trail becomes the quests it lies in.
	/// </summary>
	public void SetCurrentDisplayQuest(QuestElement quest)
	{
		m_CurrentDisplayQuest = quest;
		m_DisplayQuestHistory.Clear();
		if (quest != null)
		{
			m_DisplayQuestHistory.AddRange(quest.GetHierarchy());
		}

		if (CurrentDisplayQuestChanged != null)
		{
			CurrentDisplayQuestChanged();
		}
	}

	/// <summary>
	/// Shows the quest that the object leads to (a location's or a VIP's quest).
	/// </summary>
	public void SetCurrentDisplayQuest(IQuestElement questReference)
	{
		SetCurrentDisplayQuest(questReference.GetQuestElement());
	}

	/// <summary>
	/// Goes up one level, to the quest the shown quest lies in.
	/// </summary>
	public void DisplayQuestBack()
	{
		QuestElement parent = CurrentQuestHistoryParent();
		if (parent != null)
		{
			SetCurrentDisplayQuest(parent);
		}
	}

	public QuestElement CurrentQuestHistoryParent()
	{
		return m_DisplayQuestHistory.Count > 0 ? m_DisplayQuestHistory[m_DisplayQuestHistory.Count - 1] : null;
	}

	public void ClearAllPings()
	{
		RefreshBits();
		foreach (QBase bit in m_Bits)
		{
			QuestElement quest = bit as QuestElement;
			if (quest != null && quest.PingsActivated)
			{
				quest.RemovePings();
			}
		}
	}

	public SaveComponentBase CreateSave()
	{
		return new SaveQuestManager(this);
	}

	/// <summary>
	/// Restores every saved element (matched by id and address), then replays the ones that ask
	/// to be performed again.
	/// </summary>
	public void FromSave(SaveComponentBase _parent)
	{
		SaveQuestManager save = _parent as SaveQuestManager;
		if (save == null)
		{
			Debug.LogWarning("Trying to load QuestManager with invalid info: " + _parent);
			return;
		}

		m_IsLoading = true;
		List<QBase> loaded = new List<QBase>();
		try
		{
			RefreshBits();
			foreach (QBase.QSave bitSave in save.m_Bits)
			{
				QBase bit = m_Bits.FirstOrDefault(b => b != null && b.m_ID == bitSave.m_ID && b.m_Address.SequenceEqual(bitSave.m_Address));
				if (bit == null)
				{
					Debug.LogWarning("No quest element found for saved id " + bitSave.m_ID);
					continue;
				}

				bit.FromSave(bitSave);
				loaded.Add(bit);
			}
		}
		finally
		{
			m_IsLoading = false;
		}

		foreach (QBase bit in loaded)
		{
			bit.PostLoad();
		}
		SetCurrentDisplayQuest(m_CurrentDisplayQuest);
	}
}
