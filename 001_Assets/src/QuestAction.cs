using UnityEngine;

/// <summary>
/// Something a quest does when the reaction it sits under fires (give an item, pick a location,
/// spawn a VIP, start quests ...).
/// </summary>
public class QuestAction : MonoBehaviour, ISaveableQuestAction
{
	public virtual void Perform()
	{
	}

	public virtual SaveQuestAction ToSave(int id)
	{
		return new SaveQuestAction(id);
	}

	public virtual void FromSave(SaveQuestAction a)
	{
	}
}
