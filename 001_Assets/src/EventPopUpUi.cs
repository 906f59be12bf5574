/*
 * Keeps up to MaxMessageCount in-world notifications. Each one appears in both an expanded list
 * and a collapsed button list. m_Messages, MessageListUi and CollapsedButtonList are kept aligned
 * index for index. Every add appends to all three, and every removal goes through RemoveMessage,
 * which removes the same index from each. OnEnable starts two per-frame coroutines. One drops
 * expired messages; the other collapses the expanded list after AutoDimissTime seconds without the
 * pointer over it. Clicking a row runs the message's command or action.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Assets.Scripts.ui.EventPopUp;

/// <summary>
/// The UI for the in-game event popup. This ui allows for custom in-world notifications. 
/// Messages typically describe something interesting that happened in the world. 
/// </summary>
public partial class EventPopUpUi : MonoBehaviour, 
    IPointerEnterHandler, 
    IPointerExitHandler,
    IListElementEvents<EventPopUpUi.EventPopUpMessage>
{
    /// <summary>
    /// Seconds of idle, with the pointer off the panel, after which the expanded list collapses.
    /// </summary>
    protected const float 	AutoDimissTime = 6f;
    /// <summary>
    /// Default lifetime in seconds, on the same level-load clock as CreationTime.
    /// </summary>
    public 	  const float 	DefaultTtl = 50f;
    /// <summary>
    /// Adding a message while this many are stored first ejects the oldest one.
    /// </summary>
    protected const int 	MaxMessageCount = 10;
    
    protected bool          MouseOver{ get; set; }
    /// <summary>
    /// Time the idle period began; -1 while the pointer is over the panel. At the start, -1 with no
    /// hover makes the idle time now + 1, so the list collapses once more than 5 seconds have
    /// passed since the level loaded.
    /// </summary>
    protected internal float        IdleStartTime { get; set; } = -1;

    [Tooltip("The list ui.")]
    public RectTransform    m_MessageListRect;

    [Tooltip("Displayed when main list is collapsed.")]
    public RectTransform    m_CollapsedMessageListRect;

    [Tooltip("The button list ui.")]
    public Button           m_OpenButton;

    private ScrollListUi    m_MessageListUi;
	
	public ScrollListUi MessageListUi
	{
		get
		{
		    if(m_MessageListUi != null)
		    {
		        return m_MessageListUi;
		    }
		
		    // The list is found lazily under the rect, including inactive children, and cached;
		    // the setter can replace it.
		    return m_MessageListUi = m_MessageListRect.gameObject.GetComponentInChildren<ScrollListUi>(true);
		}
		set { m_MessageListUi = value; }
	}

    private ScrollListUi    m_CollapsedButtonList;
    public ScrollListUi CollapsedButtonList
	{
		get
		{
		    if(m_CollapsedButtonList != null)
		    {
		        return m_CollapsedButtonList;
		    }
		
		    return m_CollapsedButtonList = m_CollapsedMessageListRect.gameObject.GetComponentInChildren<ScrollListUi>(true);
	    }
		set { m_CollapsedButtonList = value; }
	}

	public partial class EventPopUpMessage
    {
        /// <summary>
        /// TTL value that marks a message as permanent. Such a message never expires, and a
        /// language change does not remove it.
        /// </summary>
        public static readonly float Forever = -1;

        public string MessageCommand{ get; set; }
        // Allow for passing an object as the command - maintaining backwards compatiblity for existing events
        public IMessageCommandObj MessageCommandObj { get; set; }
        public string MessageText{ get; set; }
        public Action MessageAction { get; set; }
        public float CreationTime{ get; set; }
        public object Context { get; set; }
        
        public float Age
        {
            get { return GetCurrentTime() - CreationTime; }
        }
	    public float TTL{ get; set; }

	    public bool Permanent
	    {
	        get { return TTL == Forever; }
	    }

	    /// <summary>
	    /// Example: created at 10 with TTL 50, the message expires once the clock passes 60.
	    /// </summary>
	    public bool Expired()
	    {
	        return TTL != Forever && GetCurrentTime() > CreationTime + TTL;
	    }
    }

    private readonly List<EventPopUpMessage> m_Messages = new List<EventPopUpMessage>();
    protected static float GetCurrentTime()
    {
        return Time.timeSinceLevelLoad;
    }

    public void Show(bool visible)
    {
        // Changes the active state only when it differs from what is requested.
        if(gameObject.activeSelf != visible)
        {
            gameObject.SetActive(visible);
        }
    }

    private void Awake()
    {
        TextManager.LanguageChangedEvent += OnLanguageChange;
        m_OpenButton.onClick.AddListener(OnOpen);
    }

	/// <summary>
	/// Always removes index 0 through RemoveMessage, so the lists stay aligned. The last removal
	/// collapses the list.
	/// </summary>
	public void Clear()
	{
		while(m_Messages.Count > 0)
		{
			RemoveMessage(0);
		}
	}

    void OnOpen()
    {
        if(Manager.ptr.GameInProgress)
        {
            ShowMessageList(true);
        }
    }

    void OnDestroy()
    {
        if(!Manager.ApplicationQuitting)
        {
            TextManager.LanguageChangedEvent -= OnLanguageChange;
        }
    }

    private void OnEnable()
    {
        // Both coroutines loop forever. OnEnable starts them again each time the object becomes
        // active.
        StartCoroutine(RemoveOldMessagesRoutine());
        StartCoroutine(AutoDismissRoutine());
    }

    void OnLanguageChange()
    {
        // Remove all messages - they may have text baked from last language
        RemoveAll(msg => !msg.Permanent);
    }

    private void OnDisable()
    {
        // Clears the hover state so auto-dismiss isn't held off by a hover that never got an exit
        // event.
        MouseExit();
    }

    IEnumerator AutoDismissRoutine()
    {
        while (true)
        {
            // Timer auto-dismiss
            if(!MouseOver)
            {
                // Example: idle since 20, at 26.5 the idle time is 6.5 > 6, so the list collapses.
                // This repeats each frame until a show or hover resets the timer.
                float idleTime = GetCurrentTime() - IdleStartTime;
                if(idleTime > AutoDimissTime)
                {
                    ShowMessageList(false);
                }
            }

            yield return null;
        }
    }

    /// <summary>
    /// Checks one message per frame in round robin. After a removal the index stays the same,
    /// because the next message moves into that slot. The index wraps to 0 when it runs past the
    /// end. With 10 messages, each one is checked once every 10 frames or fewer.
    /// </summary>
    private IEnumerator RemoveOldMessagesRoutine()
    {
        int index = 0;
        while (true)
        {
            if (m_Messages.Count > 0)
            {
                if (index >= m_Messages.Count)
                {
                    index = 0;
                }

                EventPopUpMessage message = m_Messages[index];

                if (message.Expired())
                {
                    RemoveMessage(index);
                }
                else
                {
                    ++index;
                }
            }

            yield return null;
        }
    }

    /// <summary>
    /// Needs a valid index into all three lists. Removing the last message collapses the expanded
    /// view.
    /// </summary>
    private void RemoveMessage(int index)
    {
        m_Messages.RemoveAt(index);
        MessageListUi.RemoveElement(index);
        CollapsedButtonList.RemoveElement(index);

        if (!HasMessages())
        {
            ShowMessageList(false);
        }
    }

    [Obsolete("Use AddActionMessage(string text, Action messageAction)")]
    public void AddMessage(string text,
        string command = null,
        EventPopUpMessage.IMessageCommandObj obj = null,
        float timeToLive = DefaultTtl,
        bool silent = false)
    {
        EventPopUpMessage message = new EventPopUpMessage
        {
            MessageText = text, 
            MessageCommand = command,
            MessageCommandObj = obj,
            CreationTime = GetCurrentTime(),
            TTL = timeToLive
        };
        
        AddMessage(message, silent);
    }

    /// <summary>
    /// Fills a free slot before appending. The expanded row is bound to the message and reports
    /// clicks back here. The collapsed list only gets a matching blank element, which keeps the
    /// indices aligned. The notification sound is skipped when silent is set or the manager is
    /// loading. The panel is then shown and expanded, which restarts the idle timer when the
    /// pointer is not over it.
    /// </summary>
    private void AddMessage(EventPopUpMessage messages, bool silent)
    {
        if(m_Messages.Count == MaxMessageCount)
        {
            EjectOldestMessage();
        }

        m_Messages.Add(messages);
        RectTransform rectTransform = MessageListUi.NewListElement();
        EventPopUpListElementUi eventPopUpListElementUi = rectTransform.GetComponent<EventPopUpListElementUi>();
        eventPopUpListElementUi.SetListElementData(messages);
        eventPopUpListElementUi.ListElementEvents = this;
        CollapsedButtonList.NewListElement();
        
        if(!silent && !Manager.ptr.IsLoading())
        {
            Manager.GetAudioManager().Play(Manager.GetAudioManager().m_NotificationGeneric);
        }

        Show(true);
        ShowMessageList(true);
    }

    /// <summary>
    /// A linear scan for the largest Age. Example: ages 5, 40 and 12 eject index 1. Ties keep the
    /// earlier index, because the comparison is strict.
    /// </summary>
    private void EjectOldestMessage()
    {
        if(m_Messages.Count == 0)
        {
            return;
        }

        int oldestMessageIndex = 0;
        for(int i = 0; i < m_Messages.Count; i++)
        {
            if(m_Messages[oldestMessageIndex].Age < m_Messages[i].Age)
            {
                oldestMessageIndex = i;
            }
        }

        if(oldestMessageIndex != -1)
        {
            RemoveMessage(oldestMessageIndex);
        }
    }

    public EventPopUpMessage AddActionMessage(string text, Action messageAction = null, 
        float timeToLive = DefaultTtl, bool silent = false, object context = null)
    {
        EventPopUpMessage message = new EventPopUpMessage
        {
            MessageText = text,
            MessageAction = messageAction,
            CreationTime = GetCurrentTime(),
            TTL = timeToLive,
            Context = context
        };

        AddMessage(message, silent);
        // Returns the stored instance, so callers can match it later through RemoveAll or
        // Contains.
        return message;
    }

    private void ShowMessageList(bool visible)
    {
        // The expanded and collapsed rects are never both active.
        m_MessageListRect.gameObject.SetActive(visible);
        m_CollapsedMessageListRect.gameObject.SetActive(!visible);

        // The idle timer restarts only when the list is shown without hover. Collapsing leaves it
        // unchanged.
        if(!MouseOver)
        {
            if(visible)
            {
                IdleStartTime = GetCurrentTime();
            }              
        }
    }
		
    bool HasMessages()
    {
        return m_Messages.Count > 0;
    }
    
    public void OnPointerEnter(PointerEventData eventData)
    {
        MouseOver =  true;
        IdleStartTime = -1f;
    }
    
    public void OnPointerExit(PointerEventData eventData)
    {
        MouseExit();
    }

    private void MouseExit()
    {
        MouseOver = false;
        IdleStartTime = GetCurrentTime();
    }

	public void OnItemClicked(ListElementUi<EventPopUpMessage> selectedListElement)
    {
        if(Manager.ptr.GameInProgress)
        {
            EventPopUpMessage message = selectedListElement.GetItemData();
            // A command string takes precedence over the action. A message with neither does
            // nothing. Nothing runs unless a game is in progress.
            if (!string.IsNullOrEmpty(message.MessageCommand))
            {
                Manager.Command(message.MessageCommand, message.MessageCommandObj);
            }
            else if (message.MessageAction != null)
            {
                message.MessageAction.Invoke();
            }
        }
    }

    public void OnItemSelected(ListElementUi<EventPopUpMessage> selectedListElement)
    {
    }

    public void RemoveAll(Predicate<EventPopUpMessage> match)
    {
        // Iterates from the end, so each removal leaves the indices of unvisited messages
        // unchanged.
        for(int i = m_Messages.Count - 1; i >= 0 ; i--)
        {
            EventPopUpMessage message = m_Messages[i];
            if(match(message))
            {
                RemoveMessage(i);
            }
        }
    }

    public bool Contains(Predicate<EventPopUpMessage> match)
    {
        // Returns false when there are no messages.
        return m_Messages.Any(rectTransform => match(rectTransform));
    }
}
