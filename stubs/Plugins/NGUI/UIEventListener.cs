// Stand-in for NGUI (a UI library): only what the game's world-space buttons and trackers use.
using UnityEngine;

/// <summary>
/// Base of the world-space buttons: the component that receives the press and hover messages of its
/// collider and that a UIOwner is told about.
/// </summary>
public class UIEventListener : MonoBehaviour
{
}
