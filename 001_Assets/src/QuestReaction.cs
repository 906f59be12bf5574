using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of the quest reactions: when a reaction fires it performs the quest actions below it.
/// Saving covers the reaction and its actions, numbered in hierarchy order.
/// </summary>
public class QuestReaction : MonoBehaviour, ISaveableQuestReaction
{
	protected QuestAction[] GetActions()
	{
		return GetComponentsInChildren<QuestAction>(true);
	}

	protected void PerformActions()
	{
		foreach (QuestAction action in GetActions())
		{
			action.Perform();
		}
	}

	public virtual SaveQuestReaction ToSave(int id)
	{
		return new SaveQuestReaction(id, GetSavedActions());
	}

	public virtual void FromSave(SaveQuestReaction a)
	{
		QuestAction[] actions = GetActions();
		foreach (SaveQuestAction saved in a.m_Actions)
		{
			if (saved.m_ID >= 0 && saved.m_ID < actions.Length)
			{
				actions[saved.m_ID].FromSave(saved);
			}
		}
	}

	public List<SaveQuestAction> GetSavedActions()
	{
		List<SaveQuestAction> list = new List<SaveQuestAction>();
		QuestAction[] actions = GetActions();
		for (int i = 0; i < actions.Length; i++)
		{
			list.Add(actions[i].ToSave(i));
		}
		return list;
	}
}
