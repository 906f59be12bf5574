using UnityEngine;

/// <summary>
/// Fires one fake mouse click on m_Target after m_Timer seconds counted down. A timer of 0 or less
/// never fires.
/// </summary>
public class FakeInput : MonoBehaviour
{
	public Transform m_Target;
	public MouseButton m_Button;
	public KeyCode m_Key;
	public float m_Timer = 0;

	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (m_Timer > 0) 
		{
			m_Timer -= Time.deltaTime;
				if (m_Timer <= 0)
				{
					InputControl input = Manager.GetInputControl();
					input.FakeMouseClickOn( m_Target, m_Button, m_Key);
				}
		}
	}
}
