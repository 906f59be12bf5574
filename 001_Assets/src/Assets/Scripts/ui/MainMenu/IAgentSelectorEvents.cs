namespace Assets.Scripts.ui.MainMenu
{
    /// <summary>
    /// Receiver of the agent selector buttons: which agents can be chosen, which is chosen, and the choice.
    /// </summary>
    public interface IAgentSelectorEvents
    {
        void OnAgentSelected(AgentAI.AgentClass agent);

        bool IsAgentSelectorEnabled(AgentAI.AgentClass agent);

        bool IsAgentSelected(AgentAI.AgentClass agent);
    }
}
