/*
 * Gives the required ActivateTrigger a filter: a collider passes only if it has a controllable
 * UID, and, unless m_TriggerIfTuteFinished is set, only while the tutorial is unfinished.
 */
using UnityEngine;

[RequireComponent(typeof(ActivateTrigger))]
public class PlayerActivateTrigger : MonoBehaviour, ActivateTrigger.IActiveTriggerFilter
{
	public bool m_TriggerIfTuteFinished;

	private bool IsPlayerControllable(Collider other)
	{
		UID component = other.GetComponent<UID>();
		return component != null && component.m_IsControllable && (m_TriggerIfTuteFinished || !ProgressionManager.Get().HasFinishedTutorial());
	}

	public void Awake()
	{
		AssignFilter();
	}

	public void AssignFilter()
	{
		ActivateTrigger component = GetComponent<ActivateTrigger>();
		component.filterDelegate = IsPlayerControllable;
	}
}
