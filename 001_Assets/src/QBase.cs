using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of every quest element. An element performs its action when it is enabled, on the host
/// only unless it says otherwise; its children are usually the steps it turns on when it is done.
/// The QuestManager finds elements by m_ID (and m_Address for elements of created quests) and
/// saves and restores them through ToSave and FromSave.
/// </summary>
public class QBase : MonoBehaviour
{
	public int m_ID;

	/// <summary>
	/// Ids of the elements that created this one (see QCreateQuest); empty for the elements of
	/// the base quest.
	/// </summary>
	[HideInInspector]
	public List<int> m_Address = new List<int>();

	public ExpandBehaviour m_ExpandDescriptionsOnDebrief;

	/// <summary>
	/// Saved state of an element: which element it is and whether it was turned on.
	/// </summary>
	public class QSave
	{
		public int m_ID;
		public List<int> m_Address = new List<int>();
		public bool m_Active;

		public QSave()
		{
		}

		public QSave(QBase q)
		{
			m_ID = q.m_ID;
			m_Address = new List<int>(q.m_Address);
			m_Active = q.gameObject.activeSelf;
		}
	}

	public virtual void OnEnable()
	{
		// While a save is applied the elements are switched on by the load, which replays only
		// those that ask for it (ReactivateOnLoad).
		QuestManager questManager = QuestManager.Get();
		if (questManager != null && questManager.IsLoading)
		{
			return;
		}

		if (ShouldIPerformActionBasedOnNetworkState())
		{
			PerformAction();
		}
	}

	/// <summary>
	/// By default only the host or a single player game performs the action; clients get the
	/// results from it.
	/// </summary>
	protected virtual bool ShouldIPerformActionBasedOnNetworkState()
	{
		return !SrNetworkManager.RemoteClient;
	}

	protected virtual void PerformAction()
	{
	}

	/// <summary>
	/// Whether the action is performed again after this element has been restored from a save.
	/// </summary>
	protected virtual bool ReactivateOnLoad()
	{
		return false;
	}

	public virtual QSave ToSave()
	{
		return new QSave(this);
	}

	public virtual void FromSave(QSave a)
	{
		if (gameObject.activeSelf != a.m_Active)
		{
			gameObject.SetActive(a.m_Active);
		}
	}

	/// <summary>
	/// Called by the QuestManager once the whole save is applied.
	/// </summary>
	public void PostLoad()
	{
		if (ReactivateOnLoad() && ShouldIPerformActionBasedOnNetworkState())
		{
			PerformAction();
		}
	}

	/// <summary>
	/// Shows the map pings of the quest this element belongs to again.
	/// </summary>
	protected void DoUpdatePings()
	{
		QuestElement quest = QuestElement.FindParentQuestElement(transform);
		if (quest != null)
		{
			quest.UpdatePings();
		}
	}

	public void UpdateNetworkedQuestBit()
	{
		Manager.GetQuestManager().UpdateNetworkedQuestBit(this, false);
	}
}
