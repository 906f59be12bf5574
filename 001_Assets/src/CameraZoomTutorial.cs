/*
 * Shows a zoom tooltip and waits until the camera zoom is at least 0.35 away from its value at the
 * start, then deactivates the GameObject.
 */
using UnityEngine;
using System.Collections;

public class CameraZoomTutorial : TutorialBase
{
	public Sprite m_MouseIcon;
	public string m_Instructions = "Good... now lets focus back on our agent.";
	private float zoom;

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

		ToolTipUi.ShowToolTip(GetLoc("TUTE_CAM_ZOOM_02"), m_MouseIcon, 0);

		sCamera cam = Manager.GetCamera();

		zoom = cam.GetZoomAmount();

		float dif = 0.0f;
		while (dif < 0.35f)
		{
			// Measured against the starting value: from 1.0, zooming to 0.7 (a change of 0.3)
			// keeps waiting, while reaching 0.65 or 1.35 ends the wait.
			dif = Mathf.Abs(zoom - cam.GetZoomAmount());
			yield return null;
		}


		Debug.Log("Camera focus tutorial complete.");
		gameObject.SetActive(false);
	}

}
