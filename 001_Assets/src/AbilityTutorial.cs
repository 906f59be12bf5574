/*
 * Teaches one ability: after an agent spawns, it waits for the HUD button of the ability with
 * m_AbilityId, points at that button and shows the instructions. It then waits for the ability to
 * turn active and, when a deactivation prompt is set, for it to turn inactive again. Deactivating
 * the GameObject at the end stops the coroutine, and each later enable restarts it through
 * OnEnable.
 */
using UnityEngine;
using System.Collections;

public class AbilityTutorial : TutorialBase
{
	public AbilityManager m_AbilityManagerEDITOR;
	
	[Tooltip("Ability to teach")]
	public int m_AbilityId;
	
	[Tooltip("Prompt to deactivate ability, if empty tutorial will not wait for deactivation")]
	public string m_PromptToDeactivate;
	public Sprite m_PointerSprite;
	[Multiline]
	public string m_Instructions = string.Empty;
	
	void OnEnable()
	{
		StartCoroutine(RunTutorial());
	}

	IEnumerator RunTutorial()
	{
		yield return this.WaitForAgentToSpawn();
	
		AgentHudAbilityUi hudUi;
		while ((hudUi = AgentHudUi.FindFirstAbilityButton(m_AbilityId)) == null)
			yield return null;
		
		TutorialPointer.ShowPointer(m_PointerSprite, hudUi.transform, Vector2.zero, Vector3.zero);
		TutorialDetail.Show(() => GetLoc(m_Instructions));
		
		Ability ability = hudUi.Ability;
		Debug.Log("Waiting for ability to become active.");
		while (ability.State != Ability.AbilityState.active)
			yield return null;
			
		// A null or empty prompt ends the tutorial as soon as the ability is active.
		if (!string.IsNullOrEmpty(m_PromptToDeactivate))
		{
			TutorialPointer.ShowPointer(()=>GetLoc(m_PromptToDeactivate), m_PointerSprite, hudUi.transform, Vector2.zero, Vector3.zero);
		
			Debug.Log("Waiting for ability to become inactive.");
			while (ability.State == Ability.AbilityState.active)
				yield return null;
		}
		
		Debug.Log("Ability tutorial complete.");
		gameObject.SetActive(false);
	}
}
