using UnityEngine;
using System.Collections;
/// <summary>
/// This tutorial requires the weapon pullout UI to be open so displays a flash at the weapons, then waits until the player toggles the weapon on
/// </summary>
public class WeaponToggleTutorial : TutorialBase
{
    public Sprite m_LeftMouse;  // sprite to show when teal prompting the LMB

    public string m_Instructions = "Select a weapon from the foldout";  

    void OnEnable()
    {
        StartCoroutine(RunTutorial());
    }

    private IEnumerator RunTutorial()
    {
        // The HUD for the first agent's class is created later than the agent, so poll each frame
        // until it exists.
        while (AgentHudUi.GetAgentHudUi(AgentAI.FirstAgentAi(true).GetClass()) == null)
        {
            yield return null;
        }

        // This tutorial assumes no weapon is out yet; with one out it stops but stays active.
        if (AgentAI.FirstAgentAi(true).HasWeaponOut())
        {
            Debug.Log("Weapon already out, aborting tutorial.");
            yield break;
        }


        Transform weaponButton = GetAgentHudUi().WeaponButton;
        // The null check is on the select button, but the pointer is placed on the weapon button.
        if (GetAgentHudUi().AgentHudSelectButton == null)
        {
            Debug.LogError("Could not locate weapon button for tutorial");
            gameObject.SetActive(false);
            yield break;
        }

        TutorialPointer.ShowPointerAtRect(() => { return GetLoc("TUTE_WEAPON_TOGGLE"); }, m_LeftMouse, weaponButton as RectTransform); 
        

        // set the text
        if (!string.IsNullOrEmpty(m_Instructions))
        {
            TutorialDetail.Show(()=>{ return GetLoc(m_Instructions); });
        }


        // Passes the method of the agent fetched now, so a later respawn is not followed.
        yield return this.WaitForBool(AgentAI.FirstAgentAi(true).HasWeaponOut);

        // Hide both prompts before disabling, or they stay on screen after the tutorial is gone.
        TutorialDetail.Hide();

        TutorialPointer.Hide();
        Debug.Log("Weapon toggle tutorial complete.");
        gameObject.SetActive(false);          
    }
    static AgentHudUi GetAgentHudUi()
    {
        return AgentHudUi.GetAgentHudUi(AgentAI.FirstAgentAi(true).GetClass());
    }

}
