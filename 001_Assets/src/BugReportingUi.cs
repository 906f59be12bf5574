using UnityEngine;

/// <summary>
/// Panel of the in-game controls and the main menu that holds the bug reporting controls; the menu
/// shows its container only while a game is in progress.
/// </summary>
public class BugReportingUi : MonoBehaviour
{
}
