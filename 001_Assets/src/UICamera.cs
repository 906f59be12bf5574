using UnityEngine;

/// <summary>
/// Camera of the world-space button UI: the object of that UI under the pointer, null for none.
/// </summary>
public class UICamera : MonoBehaviour
{
    public static GameObject hoveredObject;
}
