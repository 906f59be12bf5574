/*
 * Runs a tutorial about handling a VIP: it points the player at m_TutorialTerminal until the
 * terminal is selected, then idles until the VIP raises an event. The VIP is the first one found
 * near m_SearchPos, polled every half second until one exists. Its Bribed, Killed and Scanned
 * notifications go to AIEntityEventCallback, which only writes m_WaitForVIPState. The coroutine
 * reads that field each frame, so a scan shows a pointer on the VIP and a bribe or kill finishes
 * the tutorial. The callbacks are unregistered before the GameObject is deactivated.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BribeVIPTutorial : TutorialBase
{
	public Sprite m_InstructionSprite;
	public Transform m_SearchPos;
	public Sprite m_LeftMouse;
	public float m_SearchRadius = 30.0f;
	public BasicInteractable m_TutorialTerminal;
	
	/// <summary>
	/// Shared by the coroutine and the event callback; the callback overwrites it whatever the
	/// current state is.
	/// </summary>
	private WaitForVIPState m_WaitForVIPState;
	public Vector3 m_PointerOffset = new Vector3(0.0f, 1.0f, 0.0f);
	
	private enum WaitForVIPState
	{
		promptSelectTerminal,
		waitForTerminalSelected,
		waiting,
		scanned,
		killedOrBribed,
		finished
	};


	void OnEnable()
	{
		StartCoroutine(RunTutorial());
	}

	public bool CheckValid(UID _uid)
	{
		// Filter for FindGroup that keeps only entities whose transform is a VIP.
		return VIP.IsVIP(_uid.transform);
	}

	IEnumerator RunTutorial()
	{
		m_WaitForVIPState = WaitForVIPState.promptSelectTerminal;

		yield return this.WaitForAgentToSpawn();
		
		List<UID> vips = FindVIPs();
		while (vips.Count == 0)
		{
			yield return new WaitForSeconds(0.5f);
			vips = FindVIPs();
		}
		
		// Only the first match is tracked; other VIPs in range raise no callbacks here.
		VIP vip = vips[0].GetComponent<VIP>();
		vip.GetComponent<AIEntity>().RegisterEventCallback(AIEventNotification.Bribed, new AIEntityEvent(AIEntityEventCallback));
		vip.GetComponent<AIEntity>().RegisterEventCallback(AIEventNotification.Killed, new AIEntityEvent(AIEntityEventCallback));
		vip.GetComponent<AIEntity>().RegisterEventCallback(AIEventNotification.Scanned, new AIEntityEvent(AIEntityEventCallback));
		
		m_WaitForVIPState = WaitForVIPState.promptSelectTerminal;
		while (m_WaitForVIPState != WaitForVIPState.finished)
		{
			switch(m_WaitForVIPState)
			{
				case WaitForVIPState.promptSelectTerminal:
						{
							TutorialPointer.ShowPointer(m_LeftMouse, m_TutorialTerminal.transform, Vector2.zero, m_PointerOffset);
							OffScreenPointer.Target = m_TutorialTerminal.transform;
							TutorialDetail.Show(()=>GetLoc("TUTE_NEED_HACKER_01"));
							m_WaitForVIPState = WaitForVIPState.waitForTerminalSelected;	
						}
						break;
						
				case WaitForVIPState.waitForTerminalSelected:
						{
							// Selection is read from a Selectable on the terminal or on one of its
							// children.
							Selectable s = m_TutorialTerminal.GetComponentInChildren<Selectable>();
							if (s.IsSelected())
							{
								TutorialDetail.Show(()=>GetLoc("TUTE_NEED_HACKER_03"));
								TutorialPointer.Hide();
								Manager.Destroy(OffScreenPointer.gameObject);
								m_WaitForVIPState = WaitForVIPState.waiting;
							}
						}
						break;
						
				// Idle step: nothing changes here until the callback moves the state on.
				case WaitForVIPState.waiting:
						yield return null;
						break;
						
				case WaitForVIPState.scanned:
						{
							TutorialPointer.ShowPointer(m_InstructionSprite, vip.transform, Vector2.zero, m_PointerOffset);
				            TutorialDetail.Show(()=>GetLoc("TUTE_NEED_HACKER_05"));
				            OffScreenPointer.Target = vip.transform;

							// Returns to waiting, so each further scan event shows the pointer and
							// text again.
							m_WaitForVIPState = WaitForVIPState.waiting;
						}
						break;
						
				case WaitForVIPState.killedOrBribed:
							m_WaitForVIPState = WaitForVIPState.finished;
							break;
			}

			yield return null;
		}
		
		vip.GetComponent<AIEntity>().UnRegisterEventCallback(AIEventNotification.Bribed, new AIEntityEvent(AIEntityEventCallback));
		vip.GetComponent<AIEntity>().UnRegisterEventCallback(AIEventNotification.Killed, new AIEntityEvent(AIEntityEventCallback));
		vip.GetComponent<AIEntity>().UnRegisterEventCallback(AIEventNotification.Scanned, new AIEntityEvent(AIEntityEventCallback));

		Debug.Log("Terminal tutorial complete.");
		gameObject.SetActive(false);
	}

	private List<UID> FindVIPs()
	{
			Debug.Log("Searching for VIPs");
			return AIWorld.Get().FindGroup( 16, m_SearchPos.position, m_SearchRadius, CheckValid);
	}
	
	void OnDrawGizmosSelected()
	{
		if (m_SearchPos != null && m_SearchRadius > 0.0f)
		{
			// Draws the VIP search area in the editor while the object is selected.
			Gizmos.DrawWireSphere(m_SearchPos.position, m_SearchRadius);
		}
	}

	public void AIEntityEventCallback(AIEntity _target, AIEventNotification _event)
	{
		// Any event other than Bribed or Killed counts as a scan; only those three are registered.
		if (_event == AIEventNotification.Bribed || _event == AIEventNotification.Killed)
			m_WaitForVIPState = WaitForVIPState.killedOrBribed;
		else
			m_WaitForVIPState = WaitForVIPState.scanned;
	}	
}
