/*
 * Walks the player through opening the weapon foldout, picking a weapon and drawing it, pointing
 * at each HUD control in turn. RunTutorial holsters any drawn weapon and waits for the agent and
 * its HUD. Each frame it then runs the agent-selection check and advances the main state machine
 * one step only when an agent is selected. Each show state places the pointer once and moves on to
 * its wait state, which polls the HUD or the agent until the player acts. Losing the selection
 * rewinds the main machine to its first state, and reaching complete deactivates the object.
 */
using UnityEngine;
using System.Collections;
/// <summary>
/// This tutorial selects the first PC agent, then waits until the weapon slides out and
///  then waits for it to retract the weapons (i.e. toggle weapon to retract)
/// </summary>
public class WeaponsTutorial : TutorialBase
{
    public Sprite m_LeftMouse;  // sprite to show when teal prompting the LMB
    public Sprite m_LeftMouseMoveRight; // sprite when prompting to hold the mouse down and move (to open foldout)


    private SelectAgentState m_SelectAgentState = SelectAgentState.complete;  // when the "first state" fails, it jumps over to here. default to this so we start off trying to do first state

    public string m_DrawWeaponInstructions = "Draw your weapon by selecting weapon button on hud or hitting the spacebar (while the agent is selected)";
    public string m_HolsterWeaponInstructions = "With your weapon drawn, hitting the weapon button or spacebar (while the agent is selected) will holster your weapon";
    public string m_OpenFoldOutInstructions = "Click and hold weapon button then move to right to open weapon foldout";
    public string m_ChangeWeaponInstructions = "Select a weapon from the foldout";


    private TutorialState m_TutorialState;

    void OnEnable()
    {
        StartCoroutine(RunTutorial());
    }

    private IEnumerator RunTutorial()
    {

        // Both states are reset here because the fields keep their values across disable and
        // enable, and OnEnable restarts this coroutine.
        m_TutorialState = TutorialState.showWeaponButton;
        m_SelectAgentState = SelectAgentState.complete;

        yield return this.WaitForAgentToSpawn();

        // start off with no weapon out... so player will have to toggle it on.
        if (AgentAI.FirstAgentAi(true).HasWeaponOut())
        {
            AgentAI.FirstAgentAi(true).TogglePrimaryWeapon();
        }


        while (AgentHudUi.GetAgentHudUi(AgentAI.FirstAgentAi(true).GetClass()) == null)
        {
            yield return null;
        }

        Transform weaponButton = GetAgentHudUi().WeaponButton;
        if (GetAgentHudUi().AgentHudSelectButton == null)
        {
            Debug.LogError("Could not locate weapon button for tutorial");
            gameObject.SetActive(false);
            yield break;
        }

        while (m_TutorialState != TutorialState.complete)
        {
            // A false result means the selection prompt is showing or still waiting, so the main
            // step is skipped this frame.
            if (DoCheckAgentSelectedTute())
            {
                DoMainTutorialLogic(weaponButton);
            }

            yield return null;
        }
        Debug.Log("Weapon tutorial complete.");
        gameObject.SetActive(false);

    }

    /// <summary>
    /// Actual tutorial happens here.
    /// </summary>
    /// <param name="weaponButton"></param>
    private void DoMainTutorialLogic(Transform weaponButton)
    {

        switch (m_TutorialState)
        {
            case TutorialState.showWeaponButton:
                {
                    Transform weaponExpandButton = GetAgentHudUi().WeaponExpandButton;

                    // Points at the expand control rather than the weapon button, because this
                    // step opens the foldout with a press and drag.
                    TutorialPointer.ShowPointerAtRect(() => { return GetLoc(m_OpenFoldOutInstructions); }, m_LeftMouseMoveRight, weaponExpandButton as RectTransform);
                    m_TutorialState = TutorialState.waitForWeaponButton;

                    break;
                }
            case TutorialState.waitForWeaponButton:
                {
                    if (GetAgentHudUi().IsWeaponFoldoutOpen())
                    {
                        m_TutorialState = TutorialState.showSpecificWeaponButton;
                    }

                    break;
                }
            case TutorialState.showSpecificWeaponButton:
                {
                    TutorialPointer.ShowPointer(() => { return GetLoc(m_ChangeWeaponInstructions); }, m_LeftMouse, weaponButton);

                    // The pointer follows the foldout's transform, so it moves with the foldout
                    // instead of staying at the weapon button.
                    TutorialPointer.FollowObject(GetAgentHudUi().WeaponFoldout.transform);

                    m_TutorialState = TutorialState.waitSpecificWeaponButton;

                    break;
                }
            case TutorialState.waitSpecificWeaponButton:
                {
                    // The foldout going inactive counts as a weapon picked; closing it any other
                    // way also advances the tutorial.
                    if (!GetAgentHudUi().WeaponFoldout.gameObject.activeInHierarchy)
                    {
                        m_TutorialState = TutorialState.showToggleWeapons;

                    }
                    break;
                }
            case TutorialState.showToggleWeapons:
                {
                    TutorialPointer.ShowPointer(() => { return GetLoc(m_DrawWeaponInstructions); }, m_LeftMouse, weaponButton);
                    m_TutorialState = TutorialState.waitToggleWeapons;
                    break;
                }
            case TutorialState.waitToggleWeapons:
                {
                    // RunTutorial holstered the weapon at the start, so drawing it here is the
                    // final step; the loop in RunTutorial exits on its next check.
                    if (AgentAI.FirstAgentAi(true).HasWeaponOut())
                    {
                        m_TutorialState = TutorialState.complete;

                    }
                    break;
                }
            case TutorialState.complete:
                {

                    break;
                }
        }

    }

    static AgentHudUi GetAgentHudUi()
    {
        // Looks the HUD up by the first agent's class on every call, so it follows whichever agent
        // FirstAgentAi(true) returns at that moment.
        return AgentHudUi.GetAgentHudUi(AgentAI.FirstAgentAi(true).GetClass());
    }

    private enum SelectAgentState
    {
        showAgentSelected,
        waitForAgentSelected,
        complete
    }

    private enum TutorialState
    {
        // weapons on button bar
        showWeaponButton,
        waitForWeaponButton,
        showSpecificWeaponButton,
        waitSpecificWeaponButton,
        showToggleWeapons,
        waitToggleWeapons,
        complete
    };
    /// <summary>
    /// This section just waits until an agent is selected then shows the tuts
    /// </summary>
    /// <returns></returns>
    private bool DoCheckAgentSelectedTute()
    {
        // Returns true only in the complete state. After a deselection, the complete case sees no
        // selected agent on the next frame, switches to showAgentSelected and returns false. The
        // frame after, the pointer goes on the agent's head and the check waits. On the frame a
        // selection appears, the state becomes complete and the main machine restarts at
        // showWeaponButton. Returning true then lets that step run on the same frame.
        switch (m_SelectAgentState)
        {
            case SelectAgentState.showAgentSelected:
                {
                    TutorialPointer.ShowPointer(() => { return GetLoc("TUTE_AGENT_SELECT_02"); }, m_LeftMouse, AgentAI.FirstAgentAi(true).m_BoneHead);
                    OffScreenPointer.Target = AgentAI.FirstAgentAi(true).m_BoneHead;
                    m_SelectAgentState = SelectAgentState.waitForAgentSelected;
                    // Hides the detail text so only the select prompt shows while no agent is
                    // selected.
                    TutorialDetail.Hide();

                    break;
                }
            case SelectAgentState.waitForAgentSelected:
                {
                    if (AgentAI.FirstSelectedAgentAi(true) != null)
                    {
                        m_SelectAgentState = SelectAgentState.complete;
                        m_TutorialState = TutorialState.showWeaponButton;
                    }
                    break;
                }
            case SelectAgentState.complete:
                {
                    if (AgentAI.FirstSelectedAgentAi(true) == null)
                    {
                        // oops, reset to the first one
                        m_SelectAgentState = SelectAgentState.showAgentSelected;
                        m_TutorialState = TutorialState.showWeaponButton;

                    }
                    break;
                }
        }
        return (m_SelectAgentState == SelectAgentState.complete);
    }



}
