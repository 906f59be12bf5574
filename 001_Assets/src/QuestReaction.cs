using UnityEngine;

/// <summary>
/// Base of the quest reactions, which fired the quest actions below them. The game names the reactions' save classes
/// in the saved game's types (SaveUIDDictionary); no part of the game fires a reaction.
/// </summary>
public class QuestReaction : MonoBehaviour
{
}
