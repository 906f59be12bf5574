/*
 * Mission debrief panel. When enabled, it turns off key commands and pauses time in single-player
 * games. It also sets the expanded state of every completed quest's descriptions, plays the audio
 * of the first expanded one and selects the first completed quest. The panel is the data source
 * for the description list, drawing entries from the selected quest. It also handles selection in
 * the completed-quests title list, and a chosen title becomes both the selected quest and the
 * quest manager's current display quest. Closing goes through the UI manager, and OnDisable undoes
 * the pause and the key-command change.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System.Collections.Generic;
using System;

public class MissionDebriefUi : MonoBehaviour, IListEvents<string>, IListDataSource<QuestBase.DescriptionData>, IListEvents<QuestBase.DescriptionData>
{
	public PrefabButton m_MissionControlButton;
	public PrefabButton m_DismissButton;
	public QuestDescriptionDataListUi m_QuestDescriptionDataListUi;

	[Tooltip( "Container for completed quests list, if only one list is completed this panel is disabled" )]
	public RectTransform m_CompletedQuests;
	public StringListUi m_CompletedQuestsListUi;
	
	public Text m_MainTitle;
	public Text m_SelectedQuestTitle;

    void IListEvents<QuestBase.DescriptionData>.OnListModified()
    {
        // To implement the interface, nothing to do here
    }

    void IListEvents<string>.OnListModified()
    {
        // To implement the interface, nothing to do here
    }
    protected QuestElement m_SelectedQuest;
	/// <summary>
	/// Each assignment refreshes the titles, even when the same quest is assigned again.
	/// </summary>
	public QuestElement SelectedQuest
	{
		get
		{
			return m_SelectedQuest;
		}
		set 
		{ 
			m_SelectedQuest = value; 
			OnSelectedQuestChanged();
		}
	}

	void OnSelectedQuestChanged()
	{
		m_MainTitle.text = GetMainTitle();

		// A quest flagged as its own debrief heading already has its title in the main title, so
		// the secondary title is blanked and hidden.
		m_SelectedQuestTitle.text = ( m_SelectedQuest != null && !DisplayOnlyPrimary() ) ? m_SelectedQuest.GetTitle() : string.Empty;
		m_SelectedQuestTitle.gameObject.SetActive( !string.IsNullOrEmpty( m_SelectedQuestTitle.text ) );
	}

	string GetMainTitle()
	{
		if( DisplayOnlyPrimary() )
			return SelectedQuest.GetTitle();

		return TextManager.GetLoc( "MISSION_DEBRIEF" );
	}

	bool DisplayOnlyPrimary()
	{
		// True only when a quest is selected and its m_MissionDebriefHeading flag is set.
		return SelectedQuest && SelectedQuest.m_MissionDebriefHeading;
	}

	/// <summary>
	/// Evaluated on each access. It uses the manager's completed quests when there are any.
	/// Otherwise it uses the sub-quests of the current display quest, and with neither it returns a
	/// new empty list.
	/// </summary>
	protected List<QuestElement> CompletedQuests
	{
		get 
		{
			if( Manager.GetQuestManager() != null )
			{
				if( Manager.GetQuestManager().CompletedQuests.Count > 0 )
				{
					return Manager.GetQuestManager().CompletedQuests;
				}
				else if( Manager.GetQuestManager().GetCurrentDisplayQuestElement() != null )
				{
					return Manager.GetQuestManager().GetCurrentDisplayQuestElement().GetSubQuests();
				}
			}

			return new List<QuestElement>();
		}
	}

	protected TimeManager.TimeScaler m_TimeScaler;

	void Awake()
	{
		// SelectedQuest is not set yet at this point, so this shows the localized MISSION_DEBRIEF
		// text.
		m_MainTitle.text = GetMainTitle();

		// Created once and paused in OnEnable; OnDisable resets it.
		m_TimeScaler = TimeManager.AddTimeScaler( 1.0f );

		m_MissionControlButton.Button.onClick.AddListener( OnMissionControl );
		m_DismissButton.Button.onClick.AddListener( OnDismiss );
	}
	
	void OnEnable()
	{
		Manager.ptr.DisableKeyCommands();

		if( !Manager.GetNetworkManager().IsMultiplayerActive() )
		{	
			// MP games should not pause on any UI dialogs, since there's no way to pause other players
			m_TimeScaler.Pause();
		}

		InitializeListElements();
		UpdateCompletedQuestsList();

		m_MissionControlButton.ButtonText.text = TextManager.GetLoc( "VIEW_MISSION_CONTROL" );
		m_DismissButton.ButtonText.text = TextManager.GetLoc( "DISMISS" );
	}
	
	void Update()
	{
		// Escape closes the panel the same way as the Dismiss button.
		if( Input.GetKey( KeyCode.Escape ) )
		{
			Close();
		}
	}
	
	void OnDisable()
	{
		m_TimeScaler.Reset();
		Manager.ptr.EnableKeyCommands();
	}

	void InitializeListElements()
	{
		GameObject audioObject = null;
		SECTR_AudioCue audio = null;
		float pauseBefore = 0f;

		foreach( var quest in CompletedQuests )
		{
			if( quest != null )
			{
				foreach( var desc in quest.GetDescriptionData() )
				{
					// Determine state
					if( desc.m_ExpandDescriptionOnDebrief != ExpandBehaviour.DontCare )
					{
						desc.m_Expanded = ( desc.m_ExpandDescriptionOnDebrief == ExpandBehaviour.Expand );
					}
					else if( quest.m_ExpandDescriptionsOnDebrief != ExpandBehaviour.DontCare )
					{
						desc.m_Expanded = ( quest.m_ExpandDescriptionsOnDebrief == ExpandBehaviour.Expand );
					}

					// Play the audio if one exists
					if( desc.m_Expanded && desc.m_Audio && audio == null )
					{
						pauseBefore = desc.m_PauseBeforeAudio;
						audio = desc.m_Audio;
						audioObject = desc.m_AudioObject;
					}
				}
			}
			else
			{
				Debug.LogError( "Null quest element in CompletedQuests list" );
			}
		}

		if( audio )
		{
			QuestDescriptionDataUi.PlayAudio( audio, audioObject, pauseBefore );
		}
	}

	void UpdateCompletedQuestsList()
	{
		// With no completed quests nothing is selected, and the titles keep whatever they showed
		// before.
		if( CompletedQuests.Count == 0 )
			return;

		SelectedQuest = CompletedQuests.First();
		UpdateSelectedDisplayQuest();
		
		// Hide completed quest list if only one quest completed in mission
		if( CompletedQuests.Count > 1 )
		{
			m_CompletedQuests.gameObject.SetActive( true );
			// The list holds titles only. OnItemSelected maps a title back to its quest, so quests
			// with the same title resolve to the first match.
			m_CompletedQuestsListUi.Strings = CompletedQuests.Select( x => x.GetTitle() ).ToList();
		}
		else
		{
			m_CompletedQuests.gameObject.SetActive( false );
		}
	}

	void OnMissionControl()
	{
		Close();
		Manager.GetUIManager().ShowQuest( m_SelectedQuest );
	}

	void OnDismiss()
	{
		Close();
	}

	void Close()
	{
		Manager.GetUIManager().ShowMissionDebrief( false );
	}

    public int Count
    {
        // With no selected quest the list is empty; the indexer below assumes a quest is selected.
        get { return m_SelectedQuest != null ? m_SelectedQuest.GetDescriptionData().Count : 0; }
    }


    public QuestBase.DescriptionData this[int _index]
    {
        get { return m_SelectedQuest.GetDescriptionData()[_index]; }
    }

    public void RefreshData()
    {
        // No refresh
    }

    public bool Contains(QuestBase.DescriptionData _t)
    {
        return m_SelectedQuest != null && m_SelectedQuest.GetDescriptionData().Contains(_t);
    }

    public void OnItemSelected( QuestBase.DescriptionData listItem, ListUi<QuestBase.DescriptionData> sourceList )
	{
        // Nothing to do on selection
	}


    public bool IsListItemSelected(QuestBase.DescriptionData listItem, ListUi<QuestBase.DescriptionData> sourceList)
	{
        return false; //Never selected, at least for display purposes
	}

	public void Show( bool show = true )
	{
		gameObject.SetActive( show );
	}

    public void OnItemSelected( string listItem, ListUi<string> sourceList )
	{
		// Find returns null when no title matches, which clears the selection;
		// UpdateSelectedDisplayQuest then skips the manager call.
		SelectedQuest = CompletedQuests.Find( x => x.GetTitle() == listItem );
		UpdateSelectedDisplayQuest();
	}

	void UpdateSelectedDisplayQuest()
	{
		if( SelectedQuest )
		{
			Manager.GetQuestManager().SetCurrentDisplayQuest( SelectedQuest );
		}
	}
	
	public bool IsListItemSelected( string listItem, ListUi<string> sourceList )
	{
		// Highlights the title of the currently selected quest.
		return SelectedQuest != null && SelectedQuest.GetTitle() == listItem;
	}


}
