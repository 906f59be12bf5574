/*
 * Holds which agent class a player requested, together with the requesting player; both stay
 * writable after construction.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AgentControlRequest
{
    public AgentControlRequest(AgentAI.AgentClass _requestedAgent, IGamePlayer _requestor)
    {
		Requestor		= _requestor;
		AgentClass		= _requestedAgent;
    }

    public IGamePlayer Requestor { get; set; }

    public AgentAI.AgentClass AgentClass { get; set; }
}
