/*
 * Relays this collider's trigger enter and exit events to the parent's CarAI, flagging enter true
 * and exit false.
 */
using UnityEngine;

public class CarLookAhead : MonoBehaviour
{
	CarAI m_ParentCar;

	// Use this for initialization
	void Start ()
	{
		if(transform.parent != null)
		{
			m_ParentCar = transform.parent.GetComponent<CarAI>();
		}
	}
	
	public void OnTriggerEnter(Collider other)
	{
		// Null when there is no parent CarAI, so events are ignored.
		if(m_ParentCar != null)
		{
			m_ParentCar.HandleLookAheadCollision(other, true);
		}
	}
	
	public void OnTriggerExit(Collider other)
	{
		if(m_ParentCar != null)
		{
			m_ParentCar.HandleLookAheadCollision(other, false);
		}
	}
}
