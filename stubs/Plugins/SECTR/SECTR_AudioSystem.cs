// Stand-in for SECTR Audio: the audio system component and its static calls that play cues. Playing is plain
// (see SECTR_AudioCueInstance); positions and parents are not used since nothing is heard.
using UnityEngine;

public class SECTR_AudioSystem : MonoBehaviour
{
	static SECTR_AudioCueInstance ms_Music;

	// The audio system of the scene, while one is enabled.
	public static SECTR_AudioSystem System { get; private set; }

	void OnEnable()
	{
		System = this;
	}

	void OnDisable()
	{
		if (System == this)
			System = null;
	}

	// Fills the caller's table of cues looked up by name. No cue assets are loaded here, so the table stays as given.
	public void InitCuesByName(ref SECTR_AudioCue[] cuesByName)
	{
	}

	public static SECTR_AudioCueInstance Play(SECTR_AudioCue audioCue, Vector3 position, bool loop = false)
	{
		return audioCue != null ? new SECTR_AudioCueInstance(audioCue, loop) : default;
	}

	public static SECTR_AudioCueInstance Play(SECTR_AudioCue audioCue, Transform parent, Vector3 localPosition, bool loop = false)
	{
		return Play(audioCue, localPosition, loop);
	}

	// Music plays on until it is stopped or another music cue replaces it.
	public static SECTR_AudioCueInstance PlayMusic(SECTR_AudioCue audioCue)
	{
		ms_Music.Stop();
		ms_Music = Play(audioCue, Vector3.zero, true);
		return ms_Music;
	}
}
