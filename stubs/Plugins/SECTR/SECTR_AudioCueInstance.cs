// Stand-in for SECTR Audio: the handle of one playing of a cue. Nothing is heard here: a cue has no clip to play,
// so a one-shot ends as it starts and a loop plays until it is stopped. A default handle plays nothing.
public struct SECTR_AudioCueInstance
{
	internal sealed class Voice
	{
		internal SECTR_AudioCue m_Cue;
		internal bool m_Active;
		internal float m_Volume = 1f;
		internal float m_Pitch = 1f;
		internal float m_TimeSeconds;
	}

	readonly Voice m_Voice;

	internal SECTR_AudioCueInstance(SECTR_AudioCue cue, bool loop)
	{
		m_Voice = new Voice { m_Cue = cue, m_Active = loop };
		cue.Started();
		if (loop)
			cue.m_Playing++;
	}

	public bool Active => m_Voice != null && m_Voice.m_Active;

	public float Volume
	{
		get { return m_Voice != null ? m_Voice.m_Volume : 0f; }
		set { if (m_Voice != null) m_Voice.m_Volume = value; }
	}

	public float Pitch
	{
		get { return m_Voice != null ? m_Voice.m_Pitch : 0f; }
		set { if (m_Voice != null) m_Voice.m_Pitch = value; }
	}

	public float TimeSeconds
	{
		get { return m_Voice != null ? m_Voice.m_TimeSeconds : 0f; }
		set { if (m_Voice != null) m_Voice.m_TimeSeconds = value; }
	}

	public void Stop(bool stopImmediately = false)
	{
		if (!Active)
			return;
		m_Voice.m_Active = false;
		m_Voice.m_Cue.m_Playing--;
	}
}
