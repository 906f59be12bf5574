// Stand-in for SECTR Audio: a mixing bus asset, with the volume, pitch and mute that the user sets.
using UnityEngine;

public class SECTR_AudioBus : Object
{
	public float UserVolume { get; set; } = 1f;
	public float UserPitch { get; set; } = 1f;
	public bool Muted { get; set; }
}
