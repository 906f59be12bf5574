/*
 * Drives automated ability use. One coroutine per agent class in the mask waits until a game is in
 * progress. It then repeatedly fires a random enabled instant ability for that agent through the
 * input control, pausing between activations. Disabling the component stops every loop.
 */
using System.Collections;
using System.Linq;
using Assets.Standard_Assets.Scripts.Utility_Scripts;
using UnityEngine;

class AbilityTest : MonoBehaviour
{
    /// <summary>
    /// Bit mask of agent classes; each class set here gets its own activation coroutine when the
    /// component is enabled.
    /// </summary>
    [AgentMask] public int m_IncludedAgents = AgentAI.AllAgentsMask;

    private void OnEnable()
    {
        foreach (var agentClass in AgentAI.AgentClassesFromMask(m_IncludedAgents))
        {
            StartCoroutine(ActivateRandomAbilityRoutine(agentClass));
        }
    }

    private IEnumerator ActivateRandomAbilityRoutine(AgentAI.AgentClass _agentClass)
    {
        yield return this.WaitUntilTrue(() => Manager.Get().GameInProgress);

        while (true)
        {
            if (Manager.Get().GameInProgress)
            {
                var agentAi = AgentAI.GetAgent(_agentClass);
                if (agentAi != null)
                {
                    var ability = GetRandomEnabledAbility(agentAi);
                    if (ability != null)
                    {
                        Debug.LogFormat("{0} is activating {1}", agentAi.name, ability.m_Name);
                        Manager.GetInputControl().ActivateAbility(agentAi.m_UID.GetID(), ability);
                        // After an activation the loop waits a random 3 to 10 seconds, in addition
                        // to the fixed one-second wait below.
                        yield return this.WaitForSeconds(Random.Range(3f, 10f), false);
                    }
                }
            }
            yield return new WaitForSeconds(1);
        }
    }

    private static Ability GetRandomEnabledAbility(AgentAI _agentAi)
    {
        var instantAbilities = _agentAi.GetAbilities().AllAbilities().Where(_a => _a.isInstant && _a.IsEnabledForLocal).ToList();
        // Only abilities that are instant and enabled for the local side qualify; an empty list
        // yields null, so the caller skips this round and retries a second later.
        return !instantAbilities.Any() ? null : instantAbilities.RandomElement();
    }

    public void OnDisable()
    {
        StopAllCoroutines();
    }
}
