using UnityEngine;

/// <summary>
/// A valve of the poison pipes that sends the poison either to its left or to its right network;
/// turning it updates both networks.
/// </summary>
public class PoisonValve : MonoBehaviour
{
	public PoisonNetwork m_LeftNetwork;
	public PoisonNetwork m_RightNetwork;
	public bool m_LeftOn = true;
	public SECTR_AudioCue m_TurnCue;

	/// <summary>
	/// Whether the poison flows into the given network through this valve.
	/// </summary>
	public bool IsOn(PoisonNetwork network)
	{
		return network != null && ((network == m_LeftNetwork && m_LeftOn) || (network == m_RightNetwork && !m_LeftOn));
	}

	public void DoSetState(bool turnLeftOn, bool sound)
	{
		if (sound && m_LeftOn != turnLeftOn && m_TurnCue != null)
		{
			SECTR_AudioSystem.Play(m_TurnCue, transform.position, false);
		}

		m_LeftOn = turnLeftOn;
		if (m_LeftNetwork != null)
		{
			m_LeftNetwork.UpdateState(sound);
		}
		if (m_RightNetwork != null)
		{
			m_RightNetwork.UpdateState(sound);
		}
	}
}
