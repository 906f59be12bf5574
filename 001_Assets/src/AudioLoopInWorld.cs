/*
 * Plays a looping cue at the object's position while the object is both active and inside the
 * render bubble, and stops the loop otherwise. ChangeOnOffState changes the active flag, plays a
 * startup or deactivate one-shot unless the game is loading, then reapplies the last render-bubble
 * state so the loop follows the new flag.
 */
using UnityEngine;

public class AudioLoopInWorld : MonoBehaviour , IOnOffState, IRenderBubble
{
	public SECTR_AudioCue m_Cue;
	private SECTR_AudioCueInstance m_CueInstance;
	private bool m_LastRBState;
	[Tooltip("Startup Sound (if startups in game apply power/... activate relay beacon)")]
	public SECTR_AudioCue m_CueInstanceOneShotStartUp;
	[Tooltip("Startup Sound (if deactivates in game cut power/destroy/hardwire)")]
	public SECTR_AudioCue m_CueInstanceOneShotDeactivate;
	[Tooltip("Does Object Start Active, eg Relay Beacon starts deactivated")]
	public bool m_ActiveAtStart = true;

	void Start () 
	{

	}

    public void ChangeRBState(bool _enabled)
    {
		if ( ( m_ActiveAtStart ) && ( _enabled ) )
		{
			m_CueInstance = SECTR_AudioSystem.Play( m_Cue , null , transform.position , true );
		}
		else
		{
			m_CueInstance.Stop( false );
		}

        m_LastRBState = _enabled;
    }

    public void ChangeFogState(bool _enabled) { }

	public void ChangeOnOffState( bool _enabled )
	{
		// Only a real change does anything, so repeated calls with the same value play no
		// one-shot.
		if ( m_ActiveAtStart != _enabled )
		{
			if ( ! Manager.ptr.IsLoading() )
			{
				if ( _enabled )
				{
					SECTR_AudioSystem.Play( m_CueInstanceOneShotStartUp , null , transform.position , false );
				}
				else
				{
					SECTR_AudioSystem.Play( m_CueInstanceOneShotDeactivate , null , transform.position , false );
				}
			}
			m_ActiveAtStart = _enabled;
			ChangeRBState( m_LastRBState );
		}

	}
}
