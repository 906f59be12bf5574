/*
 * Spawns one torch copy per wardrobe torch node, keeps each copy at its node every frame, and
 * shows or hides all copies together. Whether they show depends on two flags: an on flag set by
 * SetOn, Death, MSG_Regenerate and Init, and a fog flag taken from the owning entity's visibility
 * in event callbacks. UpdateState applies the result only when that combined value changes.
 * Torches exist only after Start, and Respawned registers the despawn callback at most once until
 * a despawn clears it.
 */
using UnityEngine;

public class SholderTorch : MonoBehaviour, IRespawnable
{

	public Transform 	m_TorchTemplate;
	private Transform[]	m_Torches;
	private Transform[]	m_TorchTargets;

	public float 		m_dampening = 0.9f;
	
	private bool 		m_InFog = false;
	private bool		m_On = true;
	/// <summary>
	/// Starts true, so the first UpdateState that computes false deactivates the torches; Update
	/// skips following while it is false.
	/// </summary>
	private bool 		m_CurrentyVisible = true;

	/// <summary>
	/// Shared by all torches: Start overwrites these for each torch, so they hold the last created
	/// torch's colours, and RestoreColour applies those to every torch.
	/// </summary>
	private Color		m_BackupColourLight;
	private Color		m_BackupColourMaterial;
	
	/// <summary>
	/// Stops Respawned from registering the despawn callback twice; the despawn branch resets it so
	/// a later respawn registers again.
	/// </summary>
	private bool		m_EventsAreRegistered = false;
	
	//=================================================================================
	public void SetOn( bool _on )
	{
		m_On = _on;
		UpdateState();
	}
	
	//=================================================================================
	void Start()
	{
		Wardrobe w = GetComponent<Wardrobe>();
		m_TorchTargets = w.GetTorchNodes();
		
		// With no nodes there is nothing to drive, so the component removes itself, and drops the
		// despawn callback that a spawn's Respawned may already have registered, as a despawn does.
		if(m_TorchTargets == null || m_TorchTargets.Length == 0)
		{
			Destroy(this);
			AIEntityEventCallback(GetComponent<AIEntity>(), AIEventNotification.Despawn);
			return;
		}
			
		m_Torches = new Transform[ m_TorchTargets.Length ];
		
		for(int i=0; i<m_TorchTargets.Length; i++)
		{
			// cteate torch
			m_Torches[i] = (Transform)Instantiate(m_TorchTemplate, m_TorchTargets[i].position, m_TorchTargets[i].rotation);
			m_Torches[i].parent = this.transform;

			// remember default colour, or base colour for those player AIs we dynamically spawn and destroy
			Light l = m_Torches[i].gameObject.GetComponentInChildren<Light>();
			if (l != null)
			{
				m_BackupColourLight = l.color;
			}

			MeshRenderer m = m_Torches[i].gameObject.GetComponentInChildren<MeshRenderer>();
			if (m != null)
			{
				m_BackupColourMaterial = m.material.GetColor("_TintColor");
			}

		}
		
		// this shouldn't actually be necessary as AIs should call init, but if they were destroyed this script came not if they were manually spawned
		// player AIs could go through fog for instance
		Respawned(false);
	}
	
	//=================================================================================
	public void Respawned(bool _fromNetwork)
	{
		if(!m_EventsAreRegistered)
		{
			m_EventsAreRegistered = true;
			AIEntity entity = GetComponent<AIEntity>();
			if(entity != null)
			{
				entity.RegisterEventCallback(AIEventNotification.Despawn, AIEntityEventCallback );
			}
		}
	}
	
	//=================================================================================
	public void AIEntityEventCallback( AIEntity _target,  AIEventNotification _event )
	{
		if(_event == AIEventNotification.Despawn)
		{
			m_EventsAreRegistered = false;
			AIEntity entity = GetComponent<AIEntity>();
			if(entity != null)
			{
				entity.UnRegisterEventCallback(AIEventNotification.Despawn, AIEntityEventCallback );
			}
		}
		else
		{
			// Any event other than Despawn is read as a visibility update: an entity that is not
			// visible counts as in fog, which hides the torches even while m_On is true.
			m_InFog = !_target.m_IsVisible;
			UpdateState();
		}
	}
	
	//=================================================================================
	private void UpdateState()
	{
		bool visible = m_On && !m_InFog;
		
		// Before Start creates torches, the flags are stored but nothing is toggled, and
		// m_CurrentyVisible keeps its old value.
		if(m_Torches != null && m_CurrentyVisible != visible)
		{
			m_CurrentyVisible = visible;
			for(int i=0; i<m_Torches.Length; i++)
			{
				m_Torches[i].gameObject.SetActive(visible);
			}
		}
	}

	//=================================================================================
	void Update () 
	{
		if(m_CurrentyVisible == false || m_Torches == null)return;
		
		for(int i=0; i<m_Torches.Length; i++)
		{
			m_Torches[i].position = m_TorchTargets[i].position;
			// Position snaps to the node while rotation closes the fraction m_dampening of the
			// remaining angle each frame, so the lag depends on frame rate: with 0.9, a 100° gap
			// shrinks to 10° after one frame and 1° after two.
			m_Torches[i].rotation = Quaternion.Slerp(m_Torches[i].rotation, m_TorchTargets[i].rotation, m_dampening );
		}
	}

	//=================================================================================
	public void SetColour(Color c)
	{
		if (m_Torches == null) return;

		for (int i = 0; i < m_Torches.Length; i++)
		{
			Light l = m_Torches[i].gameObject.GetComponentInChildren<Light>();
			if (l != null)
			{
				l.color = c;
			}

			MeshRenderer m = m_Torches[i].gameObject.GetComponentInChildren<MeshRenderer>();
			if (m != null)
			{
				// Reading material gives each renderer its own material instance, so the tint
				// changes only this torch.
				m.material.SetColor("_TintColor", c);
			}
		}
	}

	//=================================================================================
	public void RestoreColour()
	{
		if (m_Torches == null) return;

		for (int i = 0; i < m_Torches.Length; i++)
		{

			Light l = m_Torches[i].gameObject.GetComponentInChildren<Light>();
			if (l != null)
			{
				l.color = m_BackupColourLight;
			}

			MeshRenderer m = m_Torches[i].gameObject.GetComponentInChildren<MeshRenderer>();
			if (m!= null)
			{
				m.material.SetColor("_TintColor", m_BackupColourMaterial);
			}
		}
	}

	//=================================================================================
	public void Death()
	{
		m_On = false;
		UpdateState();
	}
	
	//=================================================================================
	public void MSG_Regenerate()
	{
		m_On = true;
		UpdateState();
	}

	public void Init() 
	{
		m_On = true;
		UpdateState();
	}
}
