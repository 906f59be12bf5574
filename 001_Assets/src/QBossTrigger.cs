/*
 * Fans a boss-fight milestone out to every active QBossTrigger under the base quest; each one
 * matching the milestone type turns on all its direct children.
 */
using UnityEngine;

public class QBossTrigger : QBase
{
	public enum TriggerType {
		enterCheckPoint,
    enterCheckpointDoor,
		reachMidPoint,
    enterMidPointDoor,
		reachBossLevel,
		setupRelayBeacon_1,
		killValrafen_1,
		setupRelayBeacon_2,
		killValrafen_2,
		setupRelayBeacon_3,
		killValrafen_3,
		reset
	};

  public TriggerType m_TriggerType;

  public static void Trigger(TriggerType t)
	{
		// Only non-remote peers fan the trigger out.
		if(!SrNetworkManager.RemoteClient)
		{
			QuestManager questManager = Manager.GetQuestManager();
			if (questManager != null && questManager.m_BaseQuestTemplate != null)
			{
				QuestElement bossQuest = questManager.GetQuestElement(questManager.m_BaseQuestTemplate.m_ID);

				// Without includeInactive, only active trigger objects are found.
				QBossTrigger[] bossTriggers = bossQuest.GetComponentsInChildren<QBossTrigger>();
				foreach (QBossTrigger bossTrigger in bossTriggers)
				{
					bossTrigger.DoTrigger(t);
				}
			}
		}
  }

  public void DoTrigger(TriggerType t)
  {
    if (m_TriggerType == t)
    {
      foreach(Transform child in transform)
      {
        child.gameObject.SetActive(true);
      }
    }
  }

}
