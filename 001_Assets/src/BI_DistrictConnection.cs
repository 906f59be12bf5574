/*
 * Holds entities at a district exit until every controllable entity has started interacting, then
 * sends them all on. Each start adds the entity to m_PlayerEntities and points GetNext at m_Back.
 * When ShouldFinishInteraction finds every controllable entity present, it switches to exiting,
 * selects all of them and points GetNext at m_Continue. Ending or cancelling removes the entity,
 * and an empty list resets the state to idle.
 */
using System.Collections.Generic;
using UnityEngine;

public class BI_DistrictConnection : MonoBehaviour, BasicInteractable.IBasicInteractableGetNext, BasicInteractable.IBasicInteractableExtension
{
    enum ConnectionState
    {
        idle = 0,
        waiting,
        exiting
    }

    public BasicInteractable            m_Continue;
    public BasicInteractable            m_Back;

    private BasicInteractable           m_CurrentNext;
    private ConnectionState             m_State;
    private List<AIEntity>              m_PlayerEntities = new List<AIEntity>();

    void Awake()
    {
        m_CurrentNext = m_Back;
    }

    public bool IsInteractable(AIEntity aie)
	{
		return true;
	}

	public void  InteractionStart(AIEntity aie)
	{
        if (m_State == ConnectionState.idle)
        {
            m_State = ConnectionState.waiting;
        }
        m_PlayerEntities.Add(aie);
        // If the state is already exiting, the route stays on m_Back, because only the waiting
        // branch of ShouldFinishInteraction switches it to m_Continue.
        m_CurrentNext = m_Back;
	}

	public void  InteractionLogic(AIEntity aie)
	{
	}

    private bool AllAgentsAreInFacility()
    {
        bool aiThere = true;
        foreach (AgentAI aai in AgentAI.GetAgents())
        {
            AIEntity agentAIE = aai;
            if (!m_PlayerEntities.Contains(agentAIE))
            {
                aiThere = false;
            }
        }
        return aiThere;
    }

    private bool AllControllableEntitiesAreInFacility()
    {
        bool aiThere = true;
        // An empty list of controllable entities counts as everyone being present.
        List<AIEntity> controllableEntities = Manager.GetInputControl().GetControllableEntities(true);

        foreach (AIEntity entity in controllableEntities)
        {
            if (!m_PlayerEntities.Contains(entity))
            {
                aiThere = false;
            }
        }
        return aiThere;
    }

	public void	InteractionEnd(AIEntity aie)
	{
        RemoveAgent(aie);
	}

	public void InteractionCancel(AIEntity aie)
	{
        RemoveAgent(aie);
	}

    private void RemoveAgent(AIEntity aie)
    {
        // Remove drops one occurrence, so an entity that was added twice stays until it is removed
        // twice.
        m_PlayerEntities.Remove(aie);
        if (m_PlayerEntities.Count == 0)
        {
            m_State = ConnectionState.idle;
        }
    }

	public bool ShouldFinishInteraction(AIEntity aie)
	{
        if (m_State == ConnectionState.waiting && AllControllableEntitiesAreInFacility())
        {
            m_State = ConnectionState.exiting;
            m_CurrentNext = m_Continue;
            Manager.GetInputControl().SelectAll();
            Manager.GetInputControl().Camera_follow_selected();
        }
		return (m_State == ConnectionState.exiting);
	}

	public void	ApplyNonInteractive()
	{
	}

    public BasicInteractable GetNext()
    {
        return m_CurrentNext;
    }
}
