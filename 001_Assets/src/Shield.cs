/*
 * Shield visual that starts hidden. Show enables its collider and renderers and registers a logic
 * callback, which scales the shield from zero to m_FullScale over m_ShowTime and then unregisters
 * itself. Hide turns everything off at once and collapses the scale to zero.
 */
using UnityEngine;

public class Shield : MonoBehaviour, ICallback
{
	private float m_FullScale = 1f;
	
	private float m_ShowTime = 0.5f;
	
	private bool m_IsOn;
	private	float m_Timer;
	private Renderer[] m_Renderers;
	
	void Awake()
	{
		m_Renderers = this.GetComponentsInChildren<Renderer>();
		// Set to true so the guard in Hide passes and the shield really starts hidden.
		m_IsOn = true;
		Hide();
	}
	
	public bool IsDestroyed()
	{
		// Unity's overloaded equality reports a destroyed component as null.
		if(this == null)
		{
			return true;
		}
		return false;
	}
	
	public void SetOwner(Health h)
	{
		GetComponent<DamageReciever>().m_Owner = h;
	}
	
	public void SetScale(float s)
	{
		m_FullScale = s;
		
		// Keeps the current grow progress; with m_Timer 0.25 and m_ShowTime 0.5, the shield
		// appears at half the new scale.
		float factor = Mathf.Clamp01(m_Timer / m_ShowTime);
		transform.localScale = Vector3.one * m_FullScale * factor;
	}
	
	public void Show()
	{
		if(!m_IsOn)
		{
			m_IsOn = true;
			
			GetComponent<Collider>().enabled = m_IsOn;
			
			foreach(Renderer r in m_Renderers)
			{
				r.enabled = m_IsOn;
			}
		
			m_Timer = 0;
			CallbackManager.AddLogicCallback(this);
		}
	}
	
	public void Hide()
	{
		if(m_IsOn)
		{
			m_IsOn = false;
			
			GetComponent<Collider>().enabled = m_IsOn;
			
			foreach(Renderer r in m_Renderers)
			{
				r.enabled = m_IsOn;
			}
			
			transform.localScale = Vector3.zero;
		}
	}
	
	public void Logic()
	{
		m_Timer += Time.deltaTime;
		
		float factor = Mathf.Clamp01(m_Timer / m_ShowTime);
		transform.localScale = Vector3.one * m_FullScale * factor;
	
		if(factor >= 1f)
		{
			CallbackManager.RemoveLogicCallback(this);
		}
	}

	public void Callback()
	{
	}
}
