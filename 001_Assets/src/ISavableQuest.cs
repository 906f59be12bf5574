using UnityEngine;
using System;

/// <summary>
/// Save data for quests that will get saved to the player file.
/// </summary>
public interface ISavableQuest
{
    /// <summary>
    /// Convert this quest into a save struct.
    /// </summary>
    QuestBase.SaveQuest ToSave();
}
