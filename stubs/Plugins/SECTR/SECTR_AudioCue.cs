// Stand-in for SECTR Audio: a sound asset (its clips and how they play). No clips are loaded here.
using UnityEngine;

public class SECTR_AudioCue : Object
{
	// How many instances of this cue are playing now.
	internal int m_Playing;

	// The weight of this cue when one is picked at random among several.
	public float PlayProbability { get; set; } = 1f;

	// The clip that played last, and the one the next play starts with.
	public int ClipIndex { get; private set; }
	public int NextClipIndex { get; set; }

	public bool IsPlaying()
	{
		return m_Playing > 0;
	}

	internal void Started()
	{
		ClipIndex = NextClipIndex;
	}
}
