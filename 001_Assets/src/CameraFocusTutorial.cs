/*
 * Asks the player to focus the camera on their agent: it points at the first agent's HUD portrait,
 * then waits until the camera follows a selected agent. A local stage counter drives the loop:
 * stage 0 looks for a selected agent, stage 1 checks that the agent stays selected and is
 * followed, and stage 2 ends the loop. Deselecting the agent in stage 1 drops back to stage 0.
 */
using UnityEngine;
using System.Collections;

public class CameraFocusTutorial : TutorialBase
{
	public Sprite m_MouseIcon;
	public string m_Instructions = "Good... now lets focus back on our agent.";

	void OnEnable()
	{
		StartCoroutine(RunTutorial());
	}

	IEnumerator RunTutorial()
	{	
		if (!string.IsNullOrEmpty(m_Instructions))
		{
			TutorialDetail.Show(()=>GetLoc(m_Instructions));
		}

		AgentHudPortraitUi btn = GetAgentHudUi().m_AgentPortrait;
		// Without a portrait there is nothing to point at, so the tutorial closes at once.
		if (GetAgentHudUi().m_AgentPortrait == null)
		{
			Debug.LogError("Could not locate agent portrait button for tutorial");
			gameObject.SetActive(false);
			yield break;
		}
		TutorialPointer.ShowPointer(()=>GetLoc("TUTE_CAM_FOCUS_02"), m_MouseIcon, btn.transform, Vector2.zero, Vector3.zero);

		int stage = 0;		
		AgentAI agent = null;
		sCamera camera = Manager.GetCamera();
		
		while (stage < 2)
		{
			switch (stage)
			{
				case 0:
					{
						agent = AgentAI.FirstSelectedAgentAi(true);
						if (agent != null)
							stage = 1;
					}
					break;

				case 1:
					{	
						if (!agent.IsSelected())
						{
							stage = 0;
							break;
						}
							
						if (camera.IsFollowing(agent.transform))
						{
							stage = 2;
						}
					}
					break;
			}

			yield return null;
		}

		Debug.Log("Camera focus tutorial complete.");
		gameObject.SetActive(false);
	}

	private static AgentHudUi GetAgentHudUi()
	{
		return AgentHudUi.GetAgentHudUi(AgentAI.FirstAgentAi(true).GetClass());
	}
}
