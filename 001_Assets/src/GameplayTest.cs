/*
 * Deactivates its own GameObject once a game has started and then ended, which also stops the
 * coroutine through OnDisable. Subclasses may override OnEnable.
 */
using System.Collections;
using UnityEngine;

public class GamePlayTest : MonoBehaviour
{
	protected virtual void OnEnable()
	{
		StartCoroutine(DisableOnGameOver());
	}

	private IEnumerator DisableOnGameOver()
	{
		Debug.Log("Waiting for game to start.");
		yield return this.WaitUntilTrue(() => Manager.Get().GameInProgress);
		Debug.Log("Waiting for game to complete.");
		yield return this.WaitUntilFalse(() => Manager.Get().GameInProgress);
		Debug.Log("Stop test.");
		base.gameObject.SetActive(false);
	}

	private void OnDisable()
	{
		StopAllCoroutines();
	}
}
