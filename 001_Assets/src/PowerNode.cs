/*
 * Drives a power node's lights and visual sets from three lazily fetched conditions: health alive,
 * network powered and not stunned. Start, stun changes, death, regeneration, power changes and
 * hardwiring all route to UpdateState. UpdateState recomputes every visual from those conditions
 * rather than tracking changes. The node also supplies localized description and summary text.
 */
using UnityEngine;

public class PowerNode : MonoBehaviour, Hardwireable.IHardwireListeners, UIEntityInfo.IInfoProvider
{
	private Health m_health;
	public Transform m_working_visuals;
	public Transform m_broken_visuals;
	public Transform m_PoweredVisuals;
	public Transform m_NotPoweredVisuals;
	public Light[] m_Lights;

    PowerNetwork m_PowerNetwork = null;
    Stunable m_Stunable = null;

    /// <summary>
    /// Fetched on first use if Start has not run yet; this assumes a Health component exists.
    /// </summary>
    bool IsAlive {
        get {
            if (m_health == null)
                m_health = GetComponent<Health>();
            return m_health.is_alive;
        }
    }

    bool IsPowered {
		get {
			if (m_PowerNetwork == null)
				m_PowerNetwork = GetComponent<PowerNetwork>();
			return m_PowerNetwork.IsPowered();
        }
    }

    bool IsStunned
    {
        get
        {
            if (m_Stunable == null)
            {
                m_Stunable = GetComponent<Stunable>();
                // A missing Stunable component means the node counts as never stunned.
                if (m_Stunable == null)
                {
                    // no stunable component
                    return false;
                }
            }

            return m_Stunable.IsStunned;
        }
    }

    void Start()
    {
        m_PowerNetwork = GetComponent<PowerNetwork>();
        m_Stunable = GetComponent<Stunable>();

        if(m_Stunable != null)
        {
            // Subscribed so that stun starting or ending refreshes lights and visuals.
            m_Stunable.OnStunnedChange += OnStunnedChange;
        }

		m_health = GetComponent<Health>();
		if(m_health == null)
        {
			VelleZo.LogError("PowerNode needs a Health component");
        }
		UpdateState();
	}

    private void OnStunnedChange(Stunable s)
    {
        UpdateState();
    }

    public bool IsDeaf() { return true; }

	public bool IsDestroyed()
	{
		if(this == null)
			return true;
		return false;
	}

	public void Death()
	{
		UpdateState();
		
		// Warn other characters of nearby destruction
		SquadManager.RegisterDestruction( 0.3f, this.transform.position, 1.0f );
	}
	
	public void MSG_Regenerate()
	{
		UpdateState();
	}

	/// <summary>
	/// The flags are ignored; power state is read again from the network.
	/// </summary>
	public void SetPowered( int _flags )
	{
		UpdateState();
	}

	private void UpdateState()
	{

        // Lights and powered visuals need power and no stun, and the not-powered set uses the
        // exact complement, so only one of the two sets is active. Example: powered but stunned
        // gives lights off and not-powered visuals on.
        for(int i=0; i < m_Lights.Length; i++) {
            if(m_Lights[i] != null)
                m_Lights[i].enabled = IsPowered && !IsStunned;
        }

        if(m_working_visuals != null)
			m_working_visuals.gameObject.SetActive(IsAlive);
		
		if(m_broken_visuals != null)
			m_broken_visuals.gameObject.SetActive(!IsAlive);

		
		if(m_PoweredVisuals != null)
			m_PoweredVisuals.gameObject.SetActive(IsPowered && !IsStunned);
		
		if(m_NotPoweredVisuals != null)
			m_NotPoweredVisuals.gameObject.SetActive(!IsPowered || IsStunned);
	}

    public void UpdateHardwired(bool isHardwired)
    {
        // A hardwired node stops generating power. The network is recomputed before this node's
        // visuals, so IsPowered reads the new value. Unity's Invoke then calls HardwireReset on
        // the Hardwireable after 900 seconds.
        m_PowerNetwork.m_GeneratesPower = !isHardwired;
        m_PowerNetwork.UpdateState();
        UpdateState();

        if (isHardwired)
            GetComponent<Hardwireable>().Invoke("HardwireReset", 900.0f);
    }

    public void AssignHardwireable(Hardwireable h) { }

    public string GetDescription()
    {
        return TextManager.GetLoc("INFO_DESC_POWER_GENERATOR");
    }

    public string GetSummary()
    {
        string pstr;

        if (IsPowered && !IsStunned)
        {
            pstr = TextManager.GetLoc("INFO_SUMMARY_POWER_POWERED");
        }
        else
        {
            pstr = TextManager.GetLoc("INFO_SUMMARY_POWER_NOT_POWERED");
        }

        // The result is the summary prefix followed directly by the powered or not-powered text.
        return TextManager.GetLoc("INFO_SUMMARY_POWER") + pstr;
    }

    public int GetOrderOffset()
    {
        return 0;
    }
}
