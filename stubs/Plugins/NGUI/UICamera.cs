// Stand-in for NGUI (a UI library): only what the game's world-space buttons and trackers use.
using UnityEngine;

/// <summary>
/// Camera of the world-space button UI: the object of that UI under the pointer, null for none.
/// </summary>
public class UICamera : MonoBehaviour
{
    public static GameObject hoveredObject;
}
