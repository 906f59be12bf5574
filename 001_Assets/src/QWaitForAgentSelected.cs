/*
 * Each frame, reads the agent class selected in the loadout menu. When it matches m_AgentClass, or
 * differs from it with m_AgentSelected false, every direct child is activated; children are never
 * deactivated again.
 */
using UnityEngine;

[System.Serializable]
public class QWaitForAgentSelected : QBase {
    [Header("Checks for the agent selected in the menu")]
    public AgentAI.AgentClass m_AgentClass;
    [Header("true = waits for the agent to be selected, false = waits for agent NOT selected")]
    public bool m_AgentSelected = true;

    public void Update()
    {
        AgentAI.AgentClass selectedAgentClass = Manager.GetUIManager().GetMainMenuManager().GetLoadoutMenuManager().GetSelectedAgentClass();

        if ((m_AgentSelected && selectedAgentClass == m_AgentClass) ||
            (!m_AgentSelected && selectedAgentClass != m_AgentClass))
        {
            foreach (Transform t in transform)
            {
                t.gameObject.SetActive(true);
            }
        }
    }
}
