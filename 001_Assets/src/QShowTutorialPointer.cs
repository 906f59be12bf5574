/*
 * Points a tutorial marker at either a chosen menu control or, when m_UIElement is NONE, at the AI
 * entity supplied by the nearest ancestor that offers IQ_GetAIEntity. Awake finds that ancestor
 * once, and PerformAction picks the path. Menu targets are polled each frame by a coroutine until
 * the control resolves. An entity target is shown at once, together with an off-screen tracker.
 * Both pointers are created lazily by their properties, and Stop destroys whichever ones exist
 * when Destructor is called.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.ui.MainMenu;

public class QShowTutorialPointer : QBase, IQ_Destructable
{
    /// <summary>
    /// Selects which control GetUIElementRef resolves; NONE switches PerformAction to the
    /// entity-target path instead.
    /// </summary>
    public enum UIElement
    {
        NONE,
        menuButton,
        MissionControlScreenButton,
        ResearchScreenButton,
        showPingsButton,

        researchInfoPanel,
        researchPanelResearchButton,
		researchMenuAddResearcher,
		researchMenuRemoveResearcher,
        questButton,
        questBackButton,
        
        loadoutScreenButton,
        skillsScreenButton,
        skillsScreenHackerButton,
        skillsAssignSkillButton,
        skillsSkillButton,

        clonesScreenButton,
        clonesCloneButton,
        clonesAssignCloneButton,
    }

    public UIElement m_UIElement;
    /// <summary>
    /// Read only for questButton, where its m_ID picks the quest list entry on the map panel.
    /// </summary>
    public QuestElement m_QuestButton;
	public Sprite m_PointerSprite;
	/// <summary>
	/// Holds a localisation key rather than display text; see PointerText.
	/// </summary>
	public string m_PointerText = string.Empty; 
	/// <summary>
	/// Both offsets are handed unchanged to TutorialPointerEx.ShowPointer on either path.
	/// </summary>
	public Vector2 m_ScreenOffset = Vector2.zero;
	public Vector3 m_WorldSpaceOffset = Vector3.zero;

    /// <summary>
    /// Set once in Awake; it stays null when no ancestor up to the enclosing QuestElement provides
    /// an entity.
    /// </summary>
    private IQ_GetAIEntity m_TargetGetAIE;

    private TutorialPointerEx m_TutorialPointer;
	private OffScreenPointer m_OffScreenPointer;
	/// <summary>
	/// Fetched from the UI manager on every access rather than cached, so each lookup sees the
	/// current main menu UI.
	/// </summary>
	private static MainMenuUi MainMenuUi { get { return Manager.GetUIManager().GetMainMenuUi(); } }
	
	/// <summary>
	/// Created on first access through the UI manager and cached; Stop destroys it and clears the
	/// field so a later access builds a fresh one.
	/// </summary>
	public TutorialPointerEx TutorialPointer
	{
		get
		{
			if( m_TutorialPointer == null )
			{
				m_TutorialPointer = Manager.GetUIManager().GetTutorialPointerEx( true );
			}
			
			return m_TutorialPointer;
		}
	}
	
	/// <summary>
	/// Taken from the map ping pointers UI on first access and tinted with the ping tracker colour;
	/// only the entity path touches it, so menu targets never create one.
	/// </summary>
	public OffScreenPointer OffScreenPointer
	{
		get
		{
			if( m_OffScreenPointer == null )
			{
				m_OffScreenPointer = Manager.GetUIManager().MapPingPointersUi.GetOffScreenPointer();
				m_OffScreenPointer.PointerColor = SrColors.PingOffScreenEntityTrackerColor;
			}
			
			return m_OffScreenPointer;
		}
	}
	
    private void Awake()
    {
        // Walks upward from this object and stops at the first object exposing IQ_GetAIEntity or
        // at the first QuestElement. A QuestElement that itself exposes the interface still
        // counts, because the interface is read before the stop test.
        Transform parent = transform;
        while( parent != null && m_TargetGetAIE == null )
        {
            m_TargetGetAIE = parent.gameObject.GetInterface<IQ_GetAIEntity>();
            if( m_TargetGetAIE != null || parent.GetComponent<QuestElement>() != null)
            {
                parent = null;
            }
            else
            {
                parent = parent.parent;
            }
        }
    }
	
	protected override void PerformAction()
	{
		base.PerformAction();
		
        // base.PerformAction has already run, but skipping the tutorial suppresses both pointer
        // paths.
        if (Manager.ShouldSkipTutorial())
        {
            return;
        }

        if (m_UIElement != UIElement.NONE)
        {
            // GetUIElementRef returns null while a control is absent, so resolution is retried
            // every frame in the coroutine.
            StartCoroutine( ShowPointer() );
        }
        else
        {

            AIEntity targetAI = null;

            // The entity is read at action time, not in Awake, so it is whichever entity the
            // provider holds now; a null provider or entity shows nothing.
            if (m_TargetGetAIE != null)
            {
                targetAI = m_TargetGetAIE.GetAIEntity();
            }

            if( targetAI != null )
            {
                // PointerText is passed as a method group (a delegate), not as a string, so the
                // label is produced when TutorialPointerEx invokes it.
                TutorialPointer.ShowPointer( PointerText, m_PointerSprite, targetAI.transform, m_ScreenOffset, m_WorldSpaceOffset );

                // Assigning the target through the property is what creates and tints the
                // off-screen tracker.
                OffScreenPointer.Target = targetAI.transform;
                TutorialPointer.MoveToTop();

            }
        }
    }
	
	private string PointerText()
	{
		string loc = string.Empty;

		// With no key set, the localisation lookup is skipped and an empty label is returned.
		if (!string.IsNullOrEmpty(m_PointerText))
		{
			loc = TextManager.GetLoc(m_PointerText, true, false);
		}

		return loc;
	}
	
	/// <summary>
	/// Ends either once a target resolves or when this object becomes inactive in the hierarchy.
	/// After the pointer is shown it is never re-targeted, so it keeps the first transform found.
	/// </summary>
	private IEnumerator ShowPointer()
	{
		bool done = false;
		while( done == false && gameObject.activeInHierarchy )
		{
			Transform t = GetUIElementRef();
			if( t != null )
			{
				TutorialPointer.ShowPointer( PointerText, m_PointerSprite, t, m_ScreenOffset, m_WorldSpaceOffset );
				TutorialPointer.MoveToTop();
				done = true;
			}
			
			// Also yields after success; the loop condition then sees done and exits on the next
			// frame.
			yield return null;
		}
	}

    /// <summary>
    /// These null-tolerant helpers let each switch case return null for a missing control instead
    /// of throwing. Unity's overloaded == also treats destroyed objects as null.
    /// </summary>
    static Transform GetTransform( MonoBehaviour _behaviour )
    {
        return _behaviour == null ? null : _behaviour.transform;
    }

    static Transform GetTransform( GameObject _gameObject )
    {
        return _gameObject == null ? null : _gameObject.transform;
    }

    /// <summary>
    /// Maps m_UIElement to a live transform by walking from the main menu UI. It returns null for
    /// NONE, for questButton without a quest reference, or when the final lookup yields null.
    /// </summary>
    private Transform GetUIElementRef()
    {

        switch( m_UIElement )
        {
            case UIElement.NONE:
                return null;
            case UIElement.menuButton:
                return GetTransform( Manager.GetUIManager().GetToggleMainMenuButton() );
            case UIElement.MissionControlScreenButton:
                return GetTransform( MainMenuUi.MapButton );
            case UIElement.ResearchScreenButton:
                return GetTransform( MainMenuUi.ResearchButton );
            case UIElement.showPingsButton:
                return GetTransform( MainMenuUi.MapPanelUi.PingButton );

            case UIElement.researchInfoPanel:
                return GetTransform( MainMenuUi.m_ItemResearchUi.ItemResearchDetailUi );
            case UIElement.researchPanelResearchButton:
                return GetTransform( MainMenuUi.m_ItemResearchUi.ResearchButton );
			case UIElement.researchMenuAddResearcher:
				return GetTransform( MainMenuUi.ItemResearchUi.ItemResearchDetailUi.m_AddResearcherButton );
			case UIElement.researchMenuRemoveResearcher:
				return GetTransform( MainMenuUi.ItemResearchUi.ItemResearchDetailUi.m_RemoveResearcherButton );
            case UIElement.questButton:
                // Without m_QuestButton this is always null, so the coroutine keeps polling until
                // the object goes inactive.
                return m_QuestButton == null ? null : GetTransform( MainMenuUi.MapPanelUi.FindQuestListItemUi( m_QuestButton.m_ID ) );
            case UIElement.questBackButton:
                return GetTransform( MainMenuUi.MapPanelUi.QuestBackButton );
            
            case UIElement.loadoutScreenButton:
                return GetTransform( MainMenuUi.LoadoutButton );
            case UIElement.skillsScreenButton:
                return GetTransform( MainMenuUi.SkillsButton );
            case UIElement.skillsScreenHackerButton:
                return GetTransform( MainMenuUi.MainLoadOutMenuUi.m_SkillsPanelUi.GetAgentButton( AgentAI.AgentClass.Hacker ) );
            case UIElement.skillsAssignSkillButton:
                return GetTransform( MainMenuUi.MainLoadOutMenuUi.m_SkillsPanelUi.AssignButton );
            case UIElement.skillsSkillButton:
                return GetTransform( MainMenuUi.MainLoadOutMenuUi.m_SkillsPanelUi.FindListItem(36) );
            

            case UIElement.clonesScreenButton:
                return GetTransform( MainMenuUi.ClonesButton );
            case UIElement.clonesCloneButton:
                // Targets the last entry in the clone list as reported by the panel.
                return GetTransform( MainMenuUi.MainLoadOutMenuUi.m_ClonePanelUi.GetLastCloneListItem() );
            case UIElement.clonesAssignCloneButton:
                return GetTransform( MainMenuUi.MainLoadOutMenuUi.m_ClonePanelUi.AssignButton );
        }

        return null;
    }

    public void Destructor()
    {
        Stop();
    }

    private void Stop()
    {
        // Only pointers actually created by the lazy properties are destroyed; clearing the fields
        // lets the properties rebuild them if the action runs again.
        if( m_TutorialPointer != null)
        {
            Manager.Destroy(m_TutorialPointer.gameObject);
            m_TutorialPointer = null;
        }

        if (m_OffScreenPointer != null)
        {
            Manager.Destroy( m_OffScreenPointer.gameObject);
            m_OffScreenPointer = null;
        }
    }
}
