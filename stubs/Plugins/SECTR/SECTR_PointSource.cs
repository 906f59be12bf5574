// Stand-in for SECTR Audio: a component that plays its cue where it stands. It has no clip here, so a one-shot
// ends as it starts and a looping source plays until it is stopped.
using UnityEngine;

public class SECTR_PointSource : MonoBehaviour
{
	bool m_Playing;

	public bool Loop;
	public float Volume { get; set; } = 1f;
	public float Pitch { get; set; } = 1f;
	public bool IsPlaying => m_Playing;

	public void Play()
	{
		m_Playing = Loop;
	}

	public void Stop(bool stopImmediately = false)
	{
		m_Playing = false;
	}
}
