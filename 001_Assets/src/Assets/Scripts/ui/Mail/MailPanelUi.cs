/*
 * Drives the mail screen. It holds the delivered messages of one story line, chosen by an index
 * into the active story line ids, and acts as the mail list's data source and event handler.
 * Filter buttons step that index, reload the data and rebuild the list at once. Message-manager
 * state changes only reload the data and set a dirty flag, which the per-frame panel update turns
 * into a list update. Selecting a message shows it in the message view and marks it read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.ui.Mail;
using Assets.Scripts.ui.MainMenu;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Assets.Scripts.ui.Mail
{
    public class MailPanelUi : MenuPanelUi, IListDataSource<GameMessageData>, IListEvents<GameMessageData>
    {
        //Public members
		#region public exposed variables
		[Tooltip("Displays currently selected message")]
        public UiPrefabContainer m_MailMessageContainer;
		
		[Tooltip("Displays list of available messages")]
		public UiPrefabContainer m_MailListContainer;
		#endregion
		
		#region Exposed accessor functions
        public MailMessageUi MailMessageUi 
		{
            get { return m_MailMessageContainer.GetComponentInInstance<MailMessageUi>(true);
			} 
		}
		
        public MailListUi MailListUi 
		{ 
			get 
			{ 
				return m_MailListContainer.GetComponentInInstance<MailListUi>(true); 
			} 
		}
		
        public Button FilterPrevious 
		{ 
			get { return MailListUi.FilterPrevButton; } 
		}
		
        public Button FilterNext 
		{ 
			get { return MailListUi.FilterNextButton; } 
		}
		
        public Text FilterTitle 
		{ 
			get { return MailListUi.FilterTitle; } 
		}
		
		public int Count 
		{ 
			get { return m_DeliveredMessages.Count(); } 
		}
		
        public GameMessageData this[int _index] 
		{ 
			get 
			{ 
				return m_DeliveredMessages[_index]; 
			} 
		}
		
        public int CurrentStoryIndex 
		{ 
			get { return m_CurrentStoryIndex; } 
			set { m_CurrentStoryIndex = value; } 
		}

		private static MessageManager MessageManager 
		{ 
			get { return Manager.GetMessageManager(); } 
		}
		#endregion

        #region Private members

        /// <summary>
        /// Set by RefreshData and cleared once the list UI has caught up, either in RepopulateList
        /// or in UpdateDirtyMessages.
        /// </summary>
        protected bool m_Dirty;
        /// <summary>
        /// A value of -1 means no story line is selected; any other value indexes the list returned
        /// by GetActiveStoryIds.
        /// </summary>
        private int m_CurrentStoryIndex = -1;

        protected List<GameMessageData> m_DeliveredMessages = new List<GameMessageData>();

        /// <summary>
        /// Reloads the messages of the selected story line. With no active story lines the list is
        /// emptied and ValidateFilter sets the index to -1, so nothing is loaded. An index out of
        /// range is reset to 0 before the lookup. The list UI is not touched here; it is only
        /// flagged dirty.
        /// </summary>
        public void RefreshData()
        {
            //get entire list of story lines
            var lStoryLines = GetActiveStoryIds();

            if (lStoryLines.Count == 0)
            {
                m_DeliveredMessages.Clear();
            }
            ValidateFilter();

            if (CurrentStoryIndex != -1)
            {
                var lStoryLineId = lStoryLines[CurrentStoryIndex];
				m_DeliveredMessages = MessageManager.GetDeliveredMessagesInStory(lStoryLineId).ToList();
			}

            m_Dirty = true;
        }

        /// <summary>
        /// Determines if the provided GMD is available for listing
        /// </summary>
        /// <param name="_t"></param>
        public bool Contains( GameMessageData _t )
        {
            return m_DeliveredMessages.Contains( _t );
        }

        #endregion

        public void OnItemSelected( GameMessageData listItem, ListUi<GameMessageData> sourceList )
        {
            ReadMessage( listItem );
        }

        private void ReadMessage( GameMessageData _listItem )
        {
            // Read messages are shown as they are. For an unread message, the data returned by
            // MessageManager.Read is shown, and a refresh lets the row show its new state on the
            // next panel update.
            if ( _listItem.IsRead() )
            {
                //set message without changing read status
                MailMessageUi.MessageData = _listItem;
            }
            else
            {
                //mark message as read
                MailMessageUi.MessageData = MessageManager.Read(_listItem);
                RefreshData();
            }
        }

        public bool IsListItemSelected( GameMessageData _listItem, ListUi<GameMessageData> _sourceList )
        {
            // The list highlights whichever row equals the message currently shown.
            return MailMessageUi.MessageData.Equals( _listItem );
        }

        public void OnListModified()
        {
        }

        protected override void MenuPanelAwake()
        {
            // This panel supplies the data and the callbacks, and it decides when the list is
            // filled.
            MailListUi.AutoPopulate = false;
            MailListUi.DataSource = this;
            MailListUi.ListEvents = this;

			FilterPrevious.onClick.AddListener(OnFilterPrevious);
			FilterNext.onClick.AddListener(OnFilterNext);

			RefreshData();

            base.MenuPanelAwake();
        }

        private void OnFilterPrevious()
        {
            // Stepping back stops at 0, so from index 0 the index stays 0.
            CurrentStoryIndex = Math.Max( 0, CurrentStoryIndex - 1 );
            OnFilterChanged();
        }

        private void OnFilterNext()
        {
            // Clamped to the last story. For example, with 3 stories index 2 stays 2. With no
            // stories the inner Min gives -1 and Max raises it to 0, after which ValidateFilter in
            // RefreshData sets it back to -1.
            CurrentStoryIndex = Math.Max( 0, Math.Min( GetActiveStoryIds().Count - 1, CurrentStoryIndex + 1 ) );
            OnFilterChanged();
        }

        /// <summary>
        /// Unlike a state-change refresh, a filter change rebuilds the list at once and updates the
        /// title and arrows in the same call.
        /// </summary>
        private void OnFilterChanged()
        {
            RefreshData();
            RepopulateList();
            UpdateFilterControls();
        }

        private void RepopulateList()
        {
            MailListUi.PopulateListUiElements();
            MailListUi.UpdateEmptyText();
            m_Dirty = false;
        }

        protected override void UpdateMenuPanel()
        {
            base.UpdateMenuPanel();

            UpdateDirtyMessages();
        }

        private void UpdateDirtyMessages()
        {
            if (m_Dirty)
            {
                // When the row count still matches the message count, rows are updated in place;
                // any change in size needs a full rebuild.
                if (MailListUi.ItemCount == Count)
                {
                    MailListUi.UpdateListElements();
                }
                else
                {
                    MailListUi.PopulateListUiElements();
                }
                MailListUi.UpdateEmptyText();
                UpdateFilterControls();
                m_Dirty = false;
            }
        }

        private void UpdateFilterControls()
        {
            var lStoryLineIds = GetActiveStoryIds();
            // Any index outside the active ids, including -1, shows an empty title.
            FilterTitle.text = CurrentStoryIndex < 0 || CurrentStoryIndex >= lStoryLineIds.Count
                ? string.Empty
                : MessageManager.GetStoryTitle( lStoryLineIds[CurrentStoryIndex] );

			FilterNext.gameObject.SetActive( HasNextStory() );
			FilterPrevious.gameObject.SetActive( HasPreviousStory() );
        }

		private bool HasPreviousStory()
		{
			if (CurrentStoryIndex == -1)
			{
				return false;
			}

			// Only an index above 0 has a story before it.
			return CurrentStoryIndex > 0 && GetActiveStoryIds().Count > 0;
		}

        private static List<string> GetActiveStoryIds()
        {
            return MessageManager.GetStoryLineIds(true);
        }

        private bool HasNextStory()
        {
            if (CurrentStoryIndex == -1)
            {
                return false;
            }

            // For example, with 3 stories index 1 has a next story and index 2 does not.
            return CurrentStoryIndex < GetActiveStoryIds().Count - 1;
        }

        protected override void OnMenuPanelEnable()
        {
            // Enabling starts from a blank message view and an empty list, then reloads the data.
            // UpdateDirtyMessages then fills the list at once instead of waiting for the next
            // panel update.
            MailMessageUi.MessageData = GameMessageData.None;
            MailListUi.ClearList();
            RefreshData();

            // The handler is added on each enable and removed on disable, so only one is attached
            // as long as each enable follows a disable.
            MessageManager.OnStateChange += MessageManagerStateChanged;
            UpdateDirtyMessages();

            base.OnMenuPanelEnable();
        }

        protected override void OnMenuPanelDisable()
        {
            // The handler is not removed while the application is quitting, so the message manager
            // is not reached during shutdown.
            if (!Manager.ApplicationQuitting)
            {
                MessageManager.OnStateChange -= MessageManagerStateChanged;    
            }
            base.OnMenuPanelDisable();
        }

        private void MessageManagerStateChanged()
        {
            // Only reloads the data and sets the dirty flag; the list catches up in
            // UpdateMenuPanel.
            RefreshData();
        }

        private void ValidateFilter()
        {
            var lStoryLineIds = GetActiveStoryIds();
            // An index that is -1 or out of range falls back to the first story when any exist,
            // else to -1; a valid index is kept.
            if (CurrentStoryIndex < 0 || CurrentStoryIndex >= lStoryLineIds.Count)
            {
                CurrentStoryIndex = lStoryLineIds.Count > 0 ? 0 : -1;
            }
        }

        /// <summary>
        /// Switches the filter to the story that holds the message, rebuilds the list, then shows
        /// the message and marks it read if needed. A message without a story line does nothing.
        /// </summary>
        public void ShowMessage( int _messageId )
        {
            StoryLine lStoryLine = MessageManager.GetStoryLineFromMessageId( _messageId );
            if ( lStoryLine == null )
            {
                return;
            }
            SetFilter( lStoryLine );
            OnFilterChanged();
            ReadMessage( MessageManager.GetMessageData( _messageId ) );
        }

        private void SetFilter( StoryLine _storyLine )
        {
            // IndexOf gives -1 when the story is not among the active ones; the RefreshData that
            // follows then resets the index to 0 if any story exists.
            CurrentStoryIndex = GetActiveStoryIds().IndexOf( _storyLine.StoryLineId );
        }


        //is this panel available on the main menu
        public override bool IsAvailable()
		{
			return Manager.GetUIManager().GetMainMenuManager().GameInProgress;
		}
	}
}
