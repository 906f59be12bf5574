/*
 * Each time this object is enabled, a coroutine waits until the monitored object becomes active
 * and then disables this object's own GameObject.
 */
using UnityEngine;
using System.Collections;

public class GameObjectMonitor : MonoBehaviour {

	[Tooltip("When MonitoredObject object is enabled, this object will be disabled. ")]
	public GameObject m_MonitoredObject;

	// Use this for initialization
	void OnEnable ()
	{
		Debug.Log (string.Format ("Waiting for {0} to be come active", m_MonitoredObject));
		StartCoroutine ("WaitForActive");
	}

	IEnumerator WaitForActive ()
	{
		yield return MonoBehaviourExtensions.WaitForActive (this, m_MonitoredObject, true);
		gameObject.SetActive (false);
	}
}
