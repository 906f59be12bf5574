using UnityEngine;

using Assets.Scripts.ui.MainMenu;


/// <summary>
/// Has no behaviour beyond what TutorialBase provides.
/// </summary>
public class ResearchTutorial : TutorialBase
{
	// Update is called once per frame
	private void Update () 
	{
	}
	
	
}
