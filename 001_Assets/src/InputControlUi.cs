using UnityEngine;

/// <summary>
/// The in-game input control panel; the UI manager hides it while full-screen panels show.
/// </summary>
public class InputControlUi : MonoBehaviour
{
}
