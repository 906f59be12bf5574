using UnityEngine;
using UnityEngine.Networking;


/// <summary>
/// MapOrientation describes a plane that backgrounds can be on.
/// </summary>
public enum MapOrientation
{
	/// <summary>Background exists on the Floor (horizontal plane).</summary>
	XZ,
	/// <summary>Background exists against wall that is facing front of camera (vertical in front of camera)</summary>
	XY,
	/// <summary>Background exists against wall where camera is look down wall (vertical next to camera)</summary>
	YZ
}
