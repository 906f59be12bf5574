using System;

/// <summary>
/// Helpers of the automated play tests.
/// </summary>
public static class TestUtils
{
    /// <summary>
    /// The agent of that class when it exists and passes the check, else null.
    /// </summary>
    public static AgentAI GetAgent(AgentAI.AgentClass agentClass, Func<AgentAI, bool> isValid)
    {
        AgentAI agentAi = AgentAI.GetAgent(agentClass);
        return agentAi != null && isValid(agentAi) ? agentAi : null;
    }
}
