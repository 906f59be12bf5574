using UnityEngine;

/// <summary>
/// Something a quest did when the reaction it sat under fired (give an item, pick a location, spawn a VIP, start
/// quests ...). The game names the type in its quest lists (IGetQuests) and its actions' save classes in the saved
/// game's types (SaveUIDDictionary); no part of the game performs an action.
/// </summary>
public class QuestAction : MonoBehaviour
{
}
