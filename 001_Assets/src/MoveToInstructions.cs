/*
 * Guides the player to a destination: on enable it shows an optional tooltip, a pointer with
 * matching off-screen pointer, and detailed instructions, then waits until the first agent is
 * within m_ArriveDistance of m_Destination and deactivates the object. The text fields are passed
 * through GetLoc before display.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

using Assets.Scripts.ui.MainMenu;

public class MoveToInstructions : TutorialBase 
{
    [Tooltip("Destination point for player")]
    public Transform m_Destination;

    [Tooltip("Text to display in a float tool tip if any")]
    [Multiline]
    public string m_ToolTipText;

    [Tooltip("Image to show with tool tip if any")]
    public Sprite m_ToolTipImage;

	[Tooltip("Text to display in pointer if any")]
    [Multiline]
    public string m_PointerText;

    [Tooltip("Image to show with pointer if any")]
    public Sprite m_PointerImage;

    [Tooltip("Detailed instructions if any")]
    [Multiline]
    public string m_DetailedInstructions;

    [Tooltip("Point to destination")]
    public bool m_ShowPointer = true;

    [Tooltip("How close does player have to be to have \"arrived\"")]
    public float m_ArriveDistance = 1.0f;

    void OnEnable() 
    {
        Debug.Log("Starting move to instructions");
        StartCoroutine(RunTutorial());
    }

    private bool PlayerArrived()
    {
        // False while no first agent is found.
        if (AgentAI.FirstAgentAi(true))
        {
            // Compares squared lengths to avoid a square root. Example: 0.9 units away with
            // m_ArriveDistance 1.0 gives 0.81 < 1.0, so arrived.
            return (AgentAI.FirstAgentAi(true).GetPosition() - m_Destination.position).sqrMagnitude < m_ArriveDistance * m_ArriveDistance;
        }
        return false;
    }

    private IEnumerator RunTutorial()
    {
        // Shown when either the text or the image is set.
        if (!string.IsNullOrEmpty(m_ToolTipText) || m_ToolTipImage != null)
        {
            ToolTipUi.ShowToolTip(GetLoc(m_ToolTipText), m_ToolTipImage, 0.4f);
        }

        if (m_ShowPointer)
        {
            // PointerText is passed as a method rather than a string, so the pointer can fetch its
            // text again when needed.
            TutorialPointer.ShowPointer(PointerText, m_PointerImage, m_Destination);
            OffScreenPointer.Target = m_Destination; // Also show off screen pointer
        }

        if (!string.IsNullOrEmpty(m_DetailedInstructions))
        {
            TutorialDetail.Show(() => GetLoc(m_DetailedInstructions), true);
        }

        // Suspends the coroutine until PlayerArrived returns true.
        yield return this.WaitForBool(PlayerArrived, true);

        Debug.Log("Player has arrived at their destination");
        gameObject.SetActive(false); // deactivate self
    }

    private string PointerText()
    {
        string s = string.Empty;
        // An empty key yields an empty string without calling GetLoc.
        if (!string.IsNullOrEmpty(m_PointerText))
        {
            s = GetLoc(m_PointerText);
        }
        return s;
    }
}
