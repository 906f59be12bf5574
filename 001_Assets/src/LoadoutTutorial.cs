/*
 * Walks the player through a fixed loadout sequence in one coroutine: activate the relay beacon,
 * open the main menu, the loadout screen and its weapons panel, select the soldier, the first
 * weapon slot, its augmentation slot and the first item in the list, then equip the silencer. Each
 * step is a pair of states: a pointTo state that places the tutorial pointer once its UI element
 * can be found, and a waitFor state polled once per frame until the player's action shows up in
 * the UI. The wait states recheck the earlier screens and the soldier selection through
 * CheckMenuIsActive and CheckAgentSelected, which rewind m_State to an earlier pointer state when
 * the player backs out, so the sequence recovers instead of stalling. When m_State reaches
 * finished the loop exits and the object deactivates itself.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Assets.Scripts.ui.MainMenu;


public class LoadoutTutorial : TutorialBase 
{	
	/// <summary>
	/// Icon used for every UI-element pointer, from the menu button onward.
	/// </summary>
	public Sprite m_LeftMouse;
	public Sprite m_RightMouse;
	/// <summary>
	/// Icon for the world-space pointer placed on the relay beacon.
	/// </summary>
	public Sprite m_InstructionSprite;

	/// <summary>
	/// Must be assigned: the first state dereferences it with no null check, and its
	/// InteractionEndEvent is what completes the beacon step.
	/// </summary>
	public BasicInteractable	m_RelayBeacon;

	/// <summary>
	/// Set by OnInteractionEndEvent and polled by the coroutine; it is cleared just before
	/// subscribing, so an earlier interaction cannot complete the step.
	/// </summary>
	protected bool m_InteractionEnded = false;

	/// <summary>
	/// RunTutorial overwrites this initializer, so every run begins at pointToRelayBeacon.
	/// </summary>
	private TutorialState m_State = TutorialState.pointToMenuButton;

	/// <summary>
	/// Declared in tutorial order as pointTo/waitFor pairs; every backward jump in the code lands
	/// on a pointTo state, never a waitFor one, so the pointer is always re-shown after a rewind.
	/// </summary>
	enum TutorialState
	{
		pointToRelayBeacon,
		waitForRelayBeaconActivated,

		pointToMenuButton,
		waitForMenu,

		pointToLoadoutMenu,
		waitForLoadoutMenu,

		pointToWeaponsMenu,
		waitForWeaponsMenu,

		pointToAgent,
		waitForAgent,
		
		pointToWeaponSlot,
		waitForWeaponSlot,

		pointToWeaponAugmentationSlot,
		waitForWeaponAugmentationSlot,
		
		pointToSilencer,
		waitForSilencer,

		pointToPurchase,
		waitForPurchase,

		finished,
	}

	/// <summary>
	/// Screens GetMenu can look up; NONE maps to null, so MenuIsActive reports it as inactive.
	/// </summary>
	public enum UIMenu
	{
		NONE,
		menu,
		loadout,
		loadoutWeapons,
	}

	/// <summary>
	/// Keys resolved to transforms by GetUIElementRef; a key with no case there resolves to null.
	/// </summary>
	public enum UIElement
	{
		NONE,
		menuButton,
		loadoutScreenButton,
		loadoutWeaponsButton,
		loadoutWeaponSlot,
		loadoutScreenWeaponSlotPanel,
		loadoutScreenWeaponAugmentationSlot,
		loadoutScreenWeaponsPanel,
		loadoutScreenWeaponAssignButton,
		loadoutScreenWeaponSelectedDescriptionPanel,
		loadoutScreenWeaponAgentSoldier,
	}

	//--------------------------------------------------------------------

	void OnEnable()
	{
		// Runs the whole sequence each time the object is enabled; because the coroutine
		// deactivates the object when done, re-enabling it starts again from the beacon.
		StartCoroutine(RunTutorial());
	}

	IEnumerator RunTutorial()
	{
		m_InteractionEnded = false;
		m_State = TutorialState.pointToRelayBeacon;

		// One state is handled per frame; a transition set in a case only takes effect on the next
		// iteration, after the yield.
		while (m_State != TutorialState.finished)
		{
			// Get agent references:
			List<AgentAI> agents = AgentAI.GetAgents();
			Transform uiElement;

			// Check state

            switch (m_State)
            {
                case TutorialState.pointToRelayBeacon:
                    // The beacon is a scene object, so this uses the world-transform pointer with
                    // an upward offset rather than the rect variant.
                    TutorialPointer.ShowPointer(m_InstructionSprite, m_RelayBeacon.transform, Vector2.zero, Vector3.up);
					TutorialDetail.Show(() => GetLoc("TUTE_NEED_HACKER_02"), true);
                    OffScreenPointer.Target = m_RelayBeacon.transform;
                    // Cleared before subscribing so a stale true cannot skip the wait state.
                    m_InteractionEnded = false;
                    m_RelayBeacon.InteractionEndEvent += OnInteractionEndEvent;
                    m_State = TutorialState.waitForRelayBeaconActivated;
                    break;

                case TutorialState.waitForRelayBeaconActivated:
                	// RelayBeacon clicked
                    if (m_InteractionEnded)
                    {
                        // Detached once seen so later beacon interactions no longer set the flag.
                        m_RelayBeacon.InteractionEndEvent -= OnInteractionEndEvent;
                        m_State = TutorialState.pointToMenuButton;
                    }
                    break;

				case TutorialState.pointToMenuButton:
                    // Stays in this state, retrying every frame, until the button can be found.
                    uiElement = GetUIElementRef(UIElement.menuButton);
					if (uiElement != null)
                    {
					    // The as-cast gives null if the button's transform is not a RectTransform.
					    TutorialPointer.ShowPointerAtRect(m_LeftMouse, uiElement as RectTransform, Vector2.zero);
                        m_State = TutorialState.waitForMenu;
                    }
                    break;

				case TutorialState.waitForMenu:
                    // No rewind here, since this step needs no earlier screen to be open.
                    if (MenuIsActive(UIMenu.menu))
                    {
                        m_State = TutorialState.pointToLoadoutMenu;
                    }
                    break;
				
				case TutorialState.pointToLoadoutMenu:
                    // If the main menu has been closed, go back to pointing at its button.
                    if (CheckMenuIsActive(UIMenu.menu, TutorialState.pointToMenuButton))
                    {
                        uiElement = GetUIElementRef(UIElement.loadoutScreenButton);
                        if (uiElement != null)
                        {
                            TutorialPointer.ShowPointer(m_LeftMouse, uiElement, Vector2.zero, Vector3.zero);
                            TutorialPointer.MoveToTop();
                            m_State = TutorialState.waitForLoadoutMenu;
                        }
                    }
                    break;

				case TutorialState.waitForLoadoutMenu:
                    if (CheckMenuIsActive(UIMenu.menu, TutorialState.pointToMenuButton))
                    {
                        if (MenuIsActive(UIMenu.loadout))
                        {
                            m_State = TutorialState.pointToWeaponsMenu;
                        }
                    }
                    break;

				case TutorialState.pointToWeaponsMenu:
					// Unlike pointToLoadoutMenu, no menu check here; the following wait state
					// performs it.
					uiElement = GetUIElementRef(UIElement.loadoutWeaponsButton);
					if (uiElement != null)
                    {
                        TutorialPointer.ShowPointer(m_LeftMouse, uiElement, Vector2.zero, Vector3.zero);
					    m_State = TutorialState.waitForWeaponsMenu;
                    }
                    break;
				
				case TutorialState.waitForWeaponsMenu:
                    // Closing the loadout screen rewinds only to the loadout button; if the main
                    // menu is closed too, pointToLoadoutMenu's own check rewinds further on the
                    // next frame.
                    if (CheckMenuIsActive(UIMenu.loadout, TutorialState.pointToLoadoutMenu))
                    {
						if (MenuIsActive(UIMenu.loadoutWeapons))
						{
            				m_State = TutorialState.pointToAgent;
						}
                    }
                    break;

				case TutorialState.pointToAgent:
					uiElement = GetUIElementRef(UIElement.loadoutScreenWeaponAgentSoldier);
					if (uiElement != null)
                    {
					    TutorialPointer.ShowPointer(m_LeftMouse, uiElement, Vector2.zero, Vector3.zero);
					    m_State = TutorialState.waitForAgent;
                    }
                    break;

				case TutorialState.waitForAgent:
                    if (CheckMenuIsActive(UIMenu.loadoutWeapons, TutorialState.pointToWeaponsMenu))
                    {
						// The step completes only for the soldier button; selecting another agent
						// keeps this state waiting.
						if (Manager.GetUIManager().GetMainMenuUi().MainLoadOutMenuUi.m_WeaponsPanelUi.IsAgentSelected(AgentAI.AgentClass.Soldier))
						{
							m_State = TutorialState.pointToWeaponSlot;
						}
                    }
                    break;

				case TutorialState.pointToWeaponSlot:
					uiElement = GetUIElementRef(UIElement.loadoutScreenWeaponSlotPanel);
					if (uiElement != null)
                    {
					    TutorialPointer.ShowPointer(()=>GetLoc("TUTE_SELECT_PISTOL"), m_LeftMouse, uiElement, Vector2.zero, Vector3.zero);
					    m_State = TutorialState.waitForWeaponSlot;
                    }
                    break;

				case TutorialState.waitForWeaponSlot:
                    if (CheckMenuIsActive(UIMenu.loadoutWeapons, TutorialState.pointToWeaponsMenu))
                    {
						// CheckAgentSelected rewinds to pointToAgent when the soldier is
						// deselected, so the slot check below is skipped for that frame.
						if (CheckAgentSelected())
						{
							if (Manager.GetUIManager().GetMainMenuUi().MainLoadOutMenuUi.m_WeaponsPanelUi.WeaponSlotPanelUi.IsFirstWeaponSlotSelected())
                    		{
								m_State = TutorialState.pointToWeaponAugmentationSlot;
							}
                    	}
					}
                    break;

				case TutorialState.pointToWeaponAugmentationSlot:
					uiElement = GetUIElementRef(UIElement.loadoutScreenWeaponAugmentationSlot);
					if (uiElement != null)
					{
						TutorialPointer.ShowPointer(()=>GetLoc("TUTE_SELECT_PISTOL_AUG_SLOT"), m_LeftMouse, uiElement, Vector2.zero, Vector3.zero);
					    m_State = TutorialState.waitForWeaponAugmentationSlot;
                    }
                    break;

				case TutorialState.waitForWeaponAugmentationSlot:
                    if (CheckMenuIsActive(UIMenu.loadoutWeapons, TutorialState.pointToWeaponsMenu))
                    {
						if (CheckAgentSelected())
						{
							// Advance on the augmentation slot; if the weapon slot itself is no
							// longer selected, rewind to it; otherwise keep waiting.
							if (Manager.GetUIManager().GetMainMenuUi().MainLoadOutMenuUi.m_WeaponsPanelUi.WeaponSlotPanelUi.IsFirstWeaponAugmentationSlotSelected())
                    		{
								m_State = TutorialState.pointToSilencer;
							}
							else if (!Manager.GetUIManager().GetMainMenuUi().MainLoadOutMenuUi.m_WeaponsPanelUi.WeaponSlotPanelUi.IsFirstWeaponSlotSelected())
							{
								m_State = TutorialState.pointToWeaponSlot;
							}
		
						}
                    }
                    break;

				case TutorialState.pointToSilencer:
					uiElement = GetUIElementRef(UIElement.loadoutScreenWeaponsPanel);
					if (uiElement != null)
                    {
					    TutorialPointer.ShowPointer(()=>GetLoc("TUTE_SELECT_SILENCER"), m_LeftMouse, uiElement, Vector2.zero, Vector3.zero);
					    m_State = TutorialState.waitForSilencer;
                    }
                    break;

				case TutorialState.waitForSilencer:
                    if (CheckMenuIsActive(UIMenu.loadoutWeapons, TutorialState.pointToWeaponsMenu))
                    {
						if (CheckAgentSelected())
						{
							// Nothing is decided until the compare panel shows, so this state
							// simply waits while it is hidden.
							if (Manager.GetUIManager().GetMainMenuUi().MainLoadOutMenuUi.m_WeaponsPanelUi.TabbedComparePanel.Panel1.IsVisible())
            				{
								// With the panel visible, losing the augmentation slot rewinds to
								// that step before the list selection is checked.
								if (!Manager.GetUIManager().GetMainMenuUi().MainLoadOutMenuUi.m_WeaponsPanelUi.WeaponSlotPanelUi.IsFirstWeaponAugmentationSlotSelected())
								{
							    	m_State = TutorialState.pointToWeaponAugmentationSlot;
								}
								else if (Manager.GetUIManager().GetMainMenuUi().MainLoadOutMenuUi.m_WeaponsPanelUi.ItemListUi.IsFirstElementSelected())
								{
							    	m_State = TutorialState.pointToPurchase;
								}
							}
						}
					}
                    break;

				case TutorialState.pointToPurchase:
					uiElement = GetUIElementRef(UIElement.loadoutScreenWeaponAssignButton);
					if (uiElement != null)
                    {
					    TutorialPointer.ShowPointer(()=>GetLoc("TUTE_ATTACH_SILENCER"), m_LeftMouse, uiElement, Vector2.zero, Vector3.zero);
					    m_State = TutorialState.waitForPurchase;
                    }
                    break;

				case TutorialState.waitForPurchase:
                    if (CheckMenuIsActive(UIMenu.loadoutWeapons, TutorialState.pointToWeaponsMenu))
                    {
						if (CheckAgentSelected())
						{
							// Completion is checked only while both the augmentation slot and the
							// compare panel are still in place; otherwise the else branch rewinds.
							if (Manager.GetUIManager().GetMainMenuUi().MainLoadOutMenuUi.m_WeaponsPanelUi.WeaponSlotPanelUi.IsFirstWeaponAugmentationSlotSelected() 
							&&	Manager.GetUIManager().GetMainMenuUi().MainLoadOutMenuUi.m_WeaponsPanelUi.TabbedComparePanel.Panel1.IsVisible())
							{
									// Any one agent with the silencer equipped ends the tutorial;
									// later matches in the loop only set the same state again.
									foreach (AgentAI agent in AgentAI.GetAgents())
									{
										if (agent.GetItems().HasEquipped((int)ShopItem.ItemID.SILENCER1))
										{
											m_State = TutorialState.finished;		// finished
										}
									}
							}
							else
							{
								// Defaults to the augmentation slot, overridden to the weapon slot
								// when that is no longer selected, so the pointer returns to the
								// earliest undone step.
								m_State = TutorialState.pointToWeaponAugmentationSlot;
								if (!Manager.GetUIManager().GetMainMenuUi().MainLoadOutMenuUi.m_WeaponsPanelUi.WeaponSlotPanelUi.IsFirstWeaponSlotSelected())
								{
									m_State = TutorialState.pointToWeaponSlot;
								}
							}
						}
                    }
					
                    break;

				// Nothing to do; the loop condition ends the run.
				case TutorialState.finished:
					break;


            }

			yield return null;
		} // end while

		Debug.Log("Weapon toggle tutorial complete.");

		gameObject.SetActive(false); // deactivate this game object
	}

	/// <summary>
	/// Looks each element up afresh through the UI manager on every call rather than caching it; a
	/// null return keeps the calling pointTo state retrying.
	/// </summary>
	private Transform GetUIElementRef(UIElement e)
	{
		switch(e)
		{
			case UIElement.NONE:
				return null;

			case UIElement.menuButton:
				return Manager.GetUIManager().GetToggleMainMenuButton().transform;

			case UIElement.loadoutScreenButton:
				return Manager.GetUIManager().GetMainMenuUi().LoadoutButton.transform;

			case UIElement.loadoutWeaponsButton:
				return Manager.GetUIManager().GetMainMenuUi().WeaponsButton.transform;

			case UIElement.loadoutScreenWeaponSlotPanel:
				return Manager.GetUIManager().GetMainMenuUi().MainLoadOutMenuUi.m_WeaponsPanelUi.WeaponSlotPanelUi.GetFirstWeaponSlot().transform;

			case UIElement.loadoutScreenWeaponAugmentationSlot:
				return Manager.GetUIManager().GetMainMenuUi().MainLoadOutMenuUi.m_WeaponsPanelUi.WeaponSlotPanelUi.GetFirstWeaponAugmentationSlot().transform;

			case UIElement.loadoutScreenWeaponsPanel:
				// List index 0; the silencer step points here, and waitForSilencer checks
				// IsFirstElementSelected to match.
				return Manager.GetUIManager().GetMainMenuUi().MainLoadOutMenuUi.m_WeaponsPanelUi.ItemListUi.GetListElement(0);

			case UIElement.loadoutScreenWeaponAssignButton:
				return Manager.GetUIManager().GetMainMenuUi().MainLoadOutMenuUi.m_WeaponsPanelUi.ActionButton.transform;

			case UIElement.loadoutScreenWeaponSelectedDescriptionPanel:
				return Manager.GetUIManager().GetMainMenuUi().MainLoadOutMenuUi.m_WeaponsPanelUi.TabbedComparePanel.Panel1.transform;

			case UIElement.loadoutScreenWeaponAgentSoldier:
				return Manager.GetUIManager().GetMainMenuUi().MainLoadOutMenuUi.m_WeaponsPanelUi.GetAgentButton(AgentAI.AgentClass.Soldier).transform;


		}
		return null;
	}

	//--------------------------------------------------------

	private bool PlayerArrived( Vector3 pos, float dist )
	{
		// True as soon as any agent is strictly closer than dist to pos, false with no agents.
		// Example: an agent at (3,0,4) and pos at the origin give magnitude 5, so dist 5 returns
		// false and dist 5.1 returns true.
		List<AgentAI> agents = AgentAI.GetAgents();

		foreach ( AgentAI agent in agents )
		{
			Vector3 delta = agent.transform.position - pos;
			if ( delta.magnitude < dist ) 
				return true;
		}

		return false;
	}


	private bool MenuIsActive(UIMenu m)	
	{
		GameObject go = GetMenu(m);
		
		// activeInHierarchy makes a screen count as closed when any parent is inactive, not only
		// when it is switched off itself.
		return go != null && go.activeInHierarchy;
	}

	/// <summary>
	/// Side effect: when the soldier is not selected it rewinds m_State to pointToAgent before
	/// returning false.
	/// </summary>
	private bool CheckAgentSelected()
	{
		if (!Manager.GetUIManager().GetMainMenuUi().MainLoadOutMenuUi.m_WeaponsPanelUi.IsAgentSelected(AgentAI.AgentClass.Soldier))
		{
			m_State = TutorialState.pointToAgent;
			return false;
		}

		return true;
	}
						
	/// <summary>
	/// Side effect: when screen m is closed it sets m_State to s before returning false; callers
	/// then skip the rest of their case, so s takes over on the next frame.
	/// </summary>
	private bool CheckMenuIsActive(UIMenu m, TutorialState s)
	{
		if (!MenuIsActive(m))
		{
		    m_State = s;
			return false;
		}

		return true;
	}

	private GameObject GetMenu(UIMenu m)
	{
		switch(m)
		{
			case UIMenu.NONE:
				return null;

			case UIMenu.menu:
				return Manager.GetUIManager().GetMainMenuUi().gameObject;

			case UIMenu.loadout:
				return Manager.GetUIManager().GetMainMenuUi().MainLoadOutMenuUi.gameObject;

			case UIMenu.loadoutWeapons:
				return Manager.GetUIManager().GetMainMenuUi().MainLoadOutMenuUi.m_WeaponsPanelUi.gameObject;
		}

		return null;
	}

	//--------------------------------------------------------------------


    void OnInteractionEndEvent( BasicInteractable bi, AIEntity aie )
    {
        // Arguments are ignored; any end of interaction on the beacon counts.
        m_InteractionEnded = true;
    }




}
