/*
 * Once per second while a game is in progress, collects the agents selected by the mask and hands
 * their transforms to the game camera to follow, rebuilding the list on every tick.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

public class CameraFollow : MonoBehaviour
{
    [AgentMask] public int m_FollowedAgents = AgentAI.AllAgentsMask;

    private void OnEnable()
    {
        StartCoroutine(FollowAgentsRoutine());
    }

    private void OnDisable()
    {
        StopAllCoroutines();
    }

    private IEnumerator FollowAgentsRoutine()
    {
        while (true)
        {
            if (Manager.Get().GameInProgress)
            {
                var agentAis = AgentAI.AgentsFromMask(m_FollowedAgents).ToList();
                var agentTransforms = agentAis.Select(_ai => _ai.transform).ToList();
                Manager.GetCamera().Follow(agentTransforms);
            }

            yield return this.WaitForSeconds(1f);
        }
    }
}
