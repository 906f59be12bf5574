/*
 * Owns a CombatTest on its own GameObject, created inactive in Awake. Combat therefore starts only
 * through StartTest or the on-screen button, which toggles that object and reads Start or Stop
 * accordingly.
 */
using UnityEngine;

public class StressTestRunner : MonoBehaviour
{
	protected CombatTest m_CombatTest;

	private void Awake()
	{
		m_CombatTest = new GameObject(typeof(CombatTest).ToString()).AddComponent<CombatTest>();
		m_CombatTest.gameObject.SetActive(false);
	}

	public void StartTest()
	{
		m_CombatTest.gameObject.SetActive(true);
	}

	private void OnGUI()
	{
		if (GUI.Button(new Rect(10f, 10f, 100f, 20f), $"{((!m_CombatTest.gameObject.activeSelf) ? "Start" : "Stop")}"))
		{
			m_CombatTest.gameObject.SetActive(!m_CombatTest.gameObject.activeSelf);
		}
	}
}
