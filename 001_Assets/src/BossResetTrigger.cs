/*
 * Once every agent has entered the trigger, refills the boss compound's patrol squads instantly,
 * respawns the mech, and fires the boss reset trigger.
 */
using UnityEngine;

public class BossResetTrigger : AgentTrigger {

    [Header ( "Compound for the boss area. resets patrols" )]
    public Compound m_Compound;

    [Header ( "Quad mech... resets the big mech" )]
    public SpawnSpecificEnemy m_MechSpawner;

    public override void OnAllAgentsEntered()
    {
        m_Compound.InstantlyReplenishPatrolSquads();
        m_MechSpawner.Respawn();

        QBossTrigger.Trigger ( QBossTrigger.TriggerType.reset );
    }
}
