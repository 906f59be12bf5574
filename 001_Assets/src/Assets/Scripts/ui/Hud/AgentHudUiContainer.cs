/*
 * Prefab container that passes its configured agent class to the AgentHudUi in its instantiated
 * prefab, and shows that HUD only while AgentAI returns an agent for that class.
 */
using UnityEngine;

namespace Assets.Scripts.ui.Hud
{
    public class AgentHudUiContainer : UiPrefabContainer
    {
        public AgentAI.AgentClass m_Agent;

        protected AgentHudUi m_AgentHudUi;

        protected override void Construct()
        {
            base.Construct();
            m_AgentHudUi = m_UiPrefab.GetComponent<AgentHudUi>();
            m_AgentHudUi.AgentClass = m_Agent;
            UpdatePrefabContainer();
        }


        protected override void UpdatePrefabContainer()
        {
            base.UpdatePrefabContainer();
            m_AgentHudUi.gameObject.SetActive(AgentAI.GetAgent(m_Agent) != null);
        }
    }
}
