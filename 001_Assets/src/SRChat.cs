/*
 * Runs the multiplayer chat UI through one static instance. Each frame it reads Enter, Escape and
 * mouse clicks to open or close the input field, switches the panel, background and frame on or
 * off, and removes old chat lines. Outgoing text goes to the local player's IChatNetworkPlayer
 * component. Incoming lines arrive through CreateChatElement, which adds an element under the chat
 * panel and restarts the display timer. Get returns null until Awake has set the instance.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class SRChat : MonoBehaviour
{
    /// <summary>
    /// Seconds that chat lines stay visible after the last line arrived or chatting stopped.
    /// </summary>
    private const float m_TimeToDisplayChats = 5.0f;

    private static SRChat m_Instance = null;
    /// <summary>
    /// Reads false when no instance exists yet.
    /// </summary>
    public static bool IsChatting    { get { return m_Instance != null && m_Instance.m_IsChatting; } }

    public InputField    m_InputField  = null;
    public RectTransform m_ChatPanel   = null;

    public RectTransform m_Bg          = null;
    public RectTransform m_Frame       = null;

    public SRChatElement m_ChatElementPrefab = null;

    private bool         m_IsChatting      = false;
    /// <summary>
    /// Maximum number of panel children kept; the oldest, at the lowest sibling index, are
    /// destroyed first.
    /// </summary>
    private int          m_ChatHistory     = 7;
    /// <summary>
    /// Starts far in the past so that at startup Time.time minus this value exceeds the display
    /// window and the lines start hidden.
    /// </summary>
    private float        m_TimeLastChatDisplayed = -999.0f;

    public static SRChat Get()
    {
        return m_Instance;
    }

    public interface IChatNetworkPlayer
    {
        void SendChatMessage(string msg);
    }

    /// <summary>
    /// Looked up on each access through the network manager's local player; it yields null if the
    /// manager, player manager, player or component is missing.
    /// </summary>
    private IChatNetworkPlayer NetworkPlayerChat
    {
	    get
	    {
            IChatNetworkPlayer networkPlayerChat = null;
            if (Manager.GetNetworkManager() != null &&
                Manager.GetNetworkManager().PlayerManager != null)
            {
                SrGamePlayer player = Manager.GetNetworkManager().PlayerManager.GetLocalPlayer();

                if (player != null)
                {
                    networkPlayerChat =  player.GetComponent<SRChatNetworkPlayer>();
                }
            }
            return networkPlayerChat;
    	}
    }

    void Awake()
    {
        m_Instance = this;
        UpdateVisibility();
        SetChatInputVisible(false);
    }

    void Update()
    {
        // Input is handled before visibility so that a chat opened or closed this frame shows at
        // once.
        DoInputCheck();
        UpdateVisibility();
        ChatHistoryCleanup();
    }

    private bool HasFocus
    {
        get 
        { 
            return m_InputField.isFocused;
        }    
    }

    private void DoInputCheck()
    {
        var networkManager = Manager.GetNetworkManager();
        // Outside multiplayer, any open chat is closed and no keys are handled.
        if (!networkManager.IsMultiplayerActive())
        {
            if (m_IsChatting)
            {
                StopChatting();    
            }

            return;
        } 

        // A click while the input field lacks focus closes the chat.
        if (InputControl.AnyMouseDown())
        {
            if (!HasFocus)
            {
                StopChatting();
            }
        }

        if (m_IsChatting && EscapeKeyIsDown)
        {
            StopChatting();
        }

        // Enter toggles chatting: it opens the field, or it sends non-empty text and then closes.
        // It does nothing while the main menu is visible.
        if (!MainMenuIsVisible && EnterKeyIsDown)
        {
            if (!m_IsChatting)
            {
                StartChatting();
            }
            else
            {
                if (m_InputField.text.Length > 0)
                {
                    SendChatMessage(m_InputField.text);
                }

                StopChatting();
            }
        }
    }

    private static bool EscapeKeyIsDown
    {
        get { return Input.GetKeyDown(KeyCode.Escape); }
    }

    private static bool EnterKeyIsDown
    {
        get { return Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter); }
    }

    private static bool MainMenuIsVisible
    {
        get { return Manager.GetUIManager().GetMainMenuUi().IsVisible(); }
    }

    private void UpdateVisibility()
    {
        // Example: if the last line came at t=10, lines show at t=14 and hide after t=15.
        var chatElementIsVisible = m_IsChatting || Time.time - m_TimeLastChatDisplayed < m_TimeToDisplayChats;

        var elements = m_ChatPanel.GetComponentsInChildren<SRChatElement>(true);
        foreach (var element in elements)
        {
            if (element.gameObject.activeSelf != chatElementIsVisible) 
                element.gameObject.SetActive(chatElementIsVisible);
        }

        // The background shows only while typing; the frame follows line visibility.
        if (m_Bg.gameObject.activeSelf != m_IsChatting) 
            m_Bg.gameObject.SetActive(m_IsChatting);

        if (m_Frame.gameObject.activeSelf != chatElementIsVisible)
            m_Frame.gameObject.SetActive(chatElementIsVisible);

        // The panel is shown only when lines are visible and it has at least one child.
        if (m_ChatPanel.gameObject.activeSelf != (chatElementIsVisible && m_ChatPanel.childCount > 0))
            m_ChatPanel.gameObject.SetActive(chatElementIsVisible && m_ChatPanel.childCount > 0);
    }

    private void SendChatMessage(string chat)
    {
        NetworkPlayerChat.SendChatMessage(chat);
    }

    private void StartChatting()
    {
        m_IsChatting = true;
        SetChatInputVisible(true);
    }

    private void StopChatting()
    {
        // Does nothing when not chatting. The timer restarts only if lines exist, so they stay up
        // for five seconds after closing.
        if (m_IsChatting)
        {
            m_IsChatting        = false;
            m_InputField.text   = string.Empty;
            SetChatInputVisible(false);

            if (m_ChatPanel.childCount > 0)
            {
                m_TimeLastChatDisplayed = Time.time;
            }
        }
    }

    public void CreateChatElement(string label, string chat, bool isCurrentPlayersChat)
    {
        // Empty messages create no element.
        if (chat.Length > 0)
        {
            SRChatElement chatElement = (SRChatElement) Instantiate(m_ChatElementPrefab);
            chatElement.SetState(label, chat, isCurrentPlayersChat);
            // Passing false keeps the prefab's local layout values instead of its world position.
            chatElement.transform.SetParent(m_ChatPanel.transform, false);

            m_TimeLastChatDisplayed = Time.time;
        }
    }

    private void ChatHistoryCleanup()
    {
        // Example: with 9 children and a history of 7, i starts at 2 and destroys children 1 and
        // 0.
        for (int i = m_ChatPanel.childCount - m_ChatHistory; i > 0; --i)
        {
            Destroy(m_ChatPanel.GetChild(i - 1).gameObject);
        }

        var chatElements = m_ChatPanel.GetComponentsInChildren<SRChatElement>(true);
        // Also removes lines older than their own lifetime limit, whatever the count.
        for (int i = chatElements.Length - 1; i >= 0; --i)
        {
            var chatElement = chatElements[i];
            if (chatElement.HasBeenAroundTooLong())
            {
                Destroy(chatElement.gameObject);
            }
        }
    }

    private string GetLoc(string str)
    {
        return str;
    }

    /// <summary>
    /// Changes both interactability and focus, and hides or shows every Text under the input field,
    /// which includes any typed text.
    /// </summary>
    private void SetChatInputVisible(bool visible)
    {
        m_InputField.interactable = visible;
        if (visible)
        {
            m_InputField.Select();
            m_InputField.ActivateInputField();
        }
        else
        {
            m_InputField.DeactivateInputField();
        }

        var textInInput = m_InputField.GetComponentsInChildren<Text>(true);

        foreach (var t in textInInput)
        {
            t.gameObject.SetActive(visible);
        }
    }
}
