/*
 * Supplies quest lists (all, inline or non-inline), filtered by availability, completion and
 * earlier non-parallel quests, and supplies quest actions.
 */
using System.Collections.Generic;

public interface IGetQuests
{
    /// <summary>
    /// Defaults: unavailable quests are skipped, completed quests are kept, and previous
    /// non-parallel quests are left out.
    /// </summary>
    List<QuestBase> GetQuests(bool includeNonAvailable = false, bool includeCompletedQuests = true, bool includePreviousQuestsIfNotParallel = false);
    List<QuestBase> GetNonInlineQuests(bool includeNonAvailable = false, bool includeCompletedQuests = true);
    List<QuestBase> GetInlineQuests(bool includeNonAvailable = false, bool includeCompletedQuests = true, bool includePreviousQuestsIfNotParallel = false);
    List<QuestAction> GetActions();                                                             // Called by questcollection to refresh actions.
}
