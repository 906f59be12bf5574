namespace Assets.Scripts.ui.Map
{
    /// <summary>
    /// A UI element that stands for one agent, so the map can centre over it.
    /// </summary>
    public interface IAgentClass
    {
        AgentAI.AgentClass GetAgentClass();
    }
}
