/*
 * Quest reactions save under an id and restore, and also expose their saved actions.
 */
using System.Collections.Generic;

public interface ISaveableQuestReaction
{
    SaveQuestReaction ToSave(int id);
    void FromSave(SaveQuestReaction a);
    List<SaveQuestAction> GetSavedActions();
}
