/*
 * Relays trigger events from colliders carrying an AIEntity to every IBasicInteractableExtension
 * on this GameObject: enter calls InteractionStart, each stay calls InteractionLogic, and exit
 * calls InteractionEnd. Entities inside are tracked in m_EntitiesInMe so that disabling the
 * component can end the interaction for each one still present.
 */
using System.Collections.Generic;
using UnityEngine;

//====================================================================
// Super simple trigger class that can act on all IBasicInteractableExtensions found
// onthis object
//====================================================================
[RequireComponent(typeof(Collider))]
public class BasicInteractableTrigger : MonoBehaviour
{
	private BasicInteractable.IBasicInteractableExtension[] m_Extensions;
	private Collider m_Trigger;
	private List<AIEntity> m_EntitiesInMe = new List<AIEntity>();

	private void Awake()
	{
		// Collected once here, so extensions added after Awake are not called.
		m_Extensions = gameObject.GetInterfaces<BasicInteractable.IBasicInteractableExtension>();
		m_Trigger = GetComponent<Collider>();
	}

	private void OnEnable()
	{
		m_Trigger.enabled = true;
	}

	private void OnDisable()
	{
		m_Trigger.enabled = false;
		// Each pass removes index 0, either directly for a destroyed entity or through the Remove
		// in InteractionEnd, so the list shrinks until it is empty.
		while(m_EntitiesInMe.Count > 0)
		{
			if(m_EntitiesInMe[0] == null)
			{
				m_EntitiesInMe.RemoveAt(0);
			}
			else
			{
				InteractionEnd(m_EntitiesInMe[0]);
			}
		}
	}

	private void DoInteractionLogic(AIEntity aie)
	{
		for(int i=0; i<m_Extensions.Length; ++i)
			m_Extensions[i].InteractionLogic(aie);
	}

	private void InteractionStart(AIEntity aie)
	{
		if(!m_EntitiesInMe.Contains(aie))
			m_EntitiesInMe.Add(aie);
		for(int i=0; i<m_Extensions.Length; ++i)
			m_Extensions[i].InteractionStart(aie);
	}

	private void InteractionEnd(AIEntity aie)
	{
		m_EntitiesInMe.Remove(aie);
		for(int i=0; i<m_Extensions.Length; ++i)
			m_Extensions[i].InteractionEnd(aie);
	}

	private void OnTriggerStay(Collider other)
	{
		var aie = other.GetComponent<AIEntity>();
		if(aie)
			DoInteractionLogic(aie);
	}

	private void OnTriggerExit(Collider other)
	{
		var aie = other.GetComponent<AIEntity>();
		if(aie)
			InteractionEnd(aie);
	}

	private void OnTriggerEnter(Collider other)
	{
		var aie = other.GetComponent<AIEntity>();
		if(aie)
			InteractionStart(aie);
	}
}
