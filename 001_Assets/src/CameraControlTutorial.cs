/*
 * Waits until the player has moved the camera more than m_MinMoveDistance. It tracks the camera
 * position through the camera's OnCameraMoved event while showing instructions and a tooltip, and
 * removes the handler before deactivating the GameObject.
 */
using UnityEngine;
using System.Collections;

public class CameraControlTutorial : TutorialBase
{
	public string m_Instructions = "Hold middle mouse button down to move camera.";
	public Sprite m_MoveCameraTutorialGraphic;
	public float m_MinMoveDistance = 10.0f;
	protected Vector3 m_StartPos;
	protected bool m_CameraMoved;


	void OnEnable()
	{
		StartCoroutine(RunTutorial());
	}

	IEnumerator RunTutorial()
	{
		m_StartPos = Vector3.zero;
		m_CameraMoved = false;
		if (!string.IsNullOrEmpty(m_Instructions))
		{
			TutorialDetail.Show(()=>GetLoc(m_Instructions));
		}

		ToolTipUi.ShowToolTip(GetLoc("TUTE_CAM_MOVE_02"), m_MoveCameraTutorialGraphic);

		Manager.GetCamera().OnCameraMoved += this.OnCameraMoved;

		while (!m_CameraMoved)
		{
			yield return null;
		}

		Debug.Log("Camera moved.");		
		Manager.GetCamera().OnCameraMoved -= this.OnCameraMoved;

		Debug.Log("Camera tutorial complete.");
		gameObject.SetActive(false);
	}	

	void OnCameraMoved(Vector3 worldpos)
	{
		// A zero start means no position is recorded yet, so the first report becomes the start.
		// With m_MinMoveDistance 10, a later report exactly 10 units away gives 100, which is not
		// above 100; only a move beyond 10 units ends the wait.
		if (m_StartPos == Vector3.zero)
			m_StartPos = worldpos;
		else
			if ((m_StartPos - worldpos).sqrMagnitude > (m_MinMoveDistance * m_MinMoveDistance))
				m_CameraMoved = true;
	}
}
