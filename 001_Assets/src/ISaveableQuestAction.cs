/*
 * Saves a quest action into a SaveQuestAction under a caller-given id, and restores it from one.
 */
using UnityEngine;

public interface ISaveableQuestAction
{
    SaveQuestAction ToSave(int id);
    void FromSave(SaveQuestAction a );
}
