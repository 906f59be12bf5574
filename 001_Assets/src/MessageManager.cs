using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Messaging;
using Messaging;
using UnityEngine;

/// <summary>
/// Message manager.
/// This class contains all the messages for the game,
/// the player delivered messages, and the story line data.
/// </summary>
[ExecuteInEditMode]
public class MessageManager : MonoBehaviour
{
    /// <summary>
    /// Root of message hierarchy
    /// </summary>
    [Tooltip("Root of stories. Each immediate child is a Story, with each of it's children being a GameMessage object. The transform sort order of the GameMessage objects is the the order in which messages are delivered for that story line.")]
    public GameObject m_Stories;
    /// <summary>
    /// Root of district hierarchy
    /// </summary>
    [Tooltip("Root of districts. Each child of this GameObject is the parent for each of the district's story line message delivery order. Each child of each district contains a link to a story line in the order in which they are to be delivered.")]
    public GameObject m_Districts;

    [System.Serializable]
    public class MessageManagerState
    {
        public List<GameMessageData> m_MessageList = new List<GameMessageData>();

        public void Reset()
        {
            m_MessageList.Clear();
        }
    }

    /// <summary>
    /// When any message delivery state has changed
    /// </summary>
    public Action OnStateChange { get; set; }

    [SerializeField]
    [HideInInspector]
    protected int m_NextMessageId = 0;

    protected MessageManagerState m_MessageManagerState = new MessageManagerState();

    protected List<StoryLine> m_StoryLines;

    /// <summary>
    /// District.NONE maps to the whole-game achievement. AwardAchievements iterates every entry, so
    /// NONE is checked the same way as the other districts.
    /// </summary>
    public static readonly Dictionary<District, Achievement> DistrictToAchievement = new Dictionary<District, Achievement>
        {
            { District.RedLight, Achievement.ALL_TERMINALS_DOWNTOWN },
            { District.Grid, Achievement.ALL_TERMINALS_GRID },
            { District.Industrial, Achievement.ALL_TERMINALS_INDUSTRIAL},
            { District.CBD, Achievement.ALL_TERMINALS_CBD },
            { District.NONE, Achievement.ALL_TERMINALS_GAME }

        };

    protected List<GameMessageData> DeliveredMessageList
    {
        get
        {
            return m_MessageManagerState.m_MessageList;
        }
    }

    private void Awake()
    {
        SaveGame.OnReset += OnReset;
    }

    private void OnDestroy()
    {
        SaveGame.OnReset -= OnReset;
    }

    protected List<int> DeliveredMessageIds
    {
        get
        {
            // Builds a new list on each access. Callers should read it once per operation, as
            // AnyMessagesDeliveredFromStory does.
            return DeliveredMessageList.Select(x => x.m_GameMessageId).ToList();
        }
    }

    /// <summary>
    /// Delivered to the player
    /// </summary>
    public bool Delivered(GameMessage gameMessage)
    {
        return Delivered(gameMessage.MessageId);
    }

    public bool Delivered(int gameMessageId)
    {
        return DeliveredMessageList.Any(messageData => messageData.m_GameMessageId == gameMessageId);
    }

    public bool DeliveredFromSource(int _sourceHash)
    {
        return DeliveredMessageList.Any(_messageData => _messageData.SourceHash == _sourceHash);
    }

    private bool DeliveredFromLink(Guid storyLinkId)
    {
        return DeliveredMessageList.Any(_messageData => _messageData.m_StoryLinkId == storyLinkId.ToString());
    }

    /// <summary>
    /// Gets the message with the given heading token.
    /// </summary>
    /// <returns>The message with the given heading token</returns>
    /// <param name="messageHeadingToken">Message heading token.</param>
    public GameMessage FindMessageWithHeadingToken(string messageHeadingToken)
    {
        // Inactive messages are included, so a heading token search also finds messages on
        // disabled objects. The first match in hierarchy order wins.
        GameMessage[] messageList = m_Stories.GetComponentsInChildren<GameMessage>( /*includeInactive =*/ true);
        GameMessage message = messageList.FirstOrDefault(gameMessage => gameMessage.m_MessageHeadingToken == messageHeadingToken);
        return message;
    }

    public void DeliverMessage(GameMessage message, Guid storyLinkId, string sourceId)
    {
        // A message counts as already delivered either by its own id or, when a link id is given,
        // by a delivery already recorded from that story link. Either case skips the delivery, so
        // each link yields at most one message.
        if (Delivered(message) || (storyLinkId != Guid.Empty && DeliveredFromLink(storyLinkId)))
        {
            Debug.LogWarning(string.Format("Message {0} already delivered.", message.m_MessageHeadingToken));
            return;
        }

        // The link id is stored as its string form, and Guid.Empty is stored as the all-zero
        // string. DeliveredFromLink compares against these strings.
        var messageData = new GameMessageData(message.MessageId, storyLinkId.ToString(), sourceId);

        DeliveredMessageList.Add(messageData);

        // Listeners are notified before the pop-up is built. This means a failure in the UI calls
        // cannot hide the state change from them.
        Utils.SafeInvoke(OnStateChange);

        if (DebugOptions.ms_DebugEnabled)
        {
            Debug.Log(string.Format("Delivered message {0} to player from {1}", message.m_MessageHeadingToken, sourceId));
        }

        var headingText = TextManager.GetLoc(message.m_MessageHeadingToken, true);

        // The delegate captures the message, so the mail opened from the pop-up is the one
        // delivered here, even if the pop-up is used later.
        Manager.GetUIManager().GetEventPopUpUi().AddActionMessage(
                            TextManager.GetLoc("NEW_MESSAGE") + " " + headingText,
                            delegate { Manager.GetUIManager().ShowMail(message.MessageId); }
                );
    }

    public void DeliverMessage(GameMessage message, string sourceId = "")
    {
        DeliverMessage(message, Guid.Empty, sourceId);
    }

    public IEnumerable<District> GetDistricts()
    {
        return m_Districts.GetComponentsInImmediateChildren<DistrictGroup>().Select(x => x.m_District);
    }

    /// <summary>
    /// Gets list of all story line ids, optionally filtering out stories with no messages delivered from that story
    /// </summary>
    /// <returns>The story line identifiers.</returns>
    /// <param name="delivered">Filters out stories with no messages delivered fromt that story if true, defaults to false.</param>
    public List<string> GetStoryLineIds(bool delivered = false)
    {
        var storyLineIds = GetStoryLines().Select(x => x.StoryLineId).ToList();

        if (delivered)
        {
            return storyLineIds.Where(AnyMessagesDeliveredFromStory).ToList();
        }

        return storyLineIds;
    }

    public List<StoryLine> GetStoryLines()
    {
        if (m_StoryLines == null)
        {
            m_StoryLines = m_Stories.GetComponentsInChildren<StoryLine>().ToList();
        }
        return m_StoryLines;
    }

    public StoryLine GetStoryLineFromMessageId(int messageId)
    {
        return GetStoryLines().FirstOrDefault(storyLine => storyLine.Messages.Any(x => x.MessageId == messageId));
    }

    /// <summary>
    /// Gets the singular title for the given story line, used for narrative overview
    /// </summary>
    /// <param name="storyId"></param>
    /// <returns></returns>
    public string GetStoryTitle(string storyId)
    {
        StoryLine storyLine = GetStoryLine(storyId);
        if (storyLine != null)
            return storyLine.Title;

        return null;
    }

    public StoryLine GetStoryLine(string storyId)
    {
        // Uses First, which throws when the id is unknown. GetStoryTitle's null check therefore
        // never returns null for a missing story.
        return GetStoryLines().First(x => x.StoryLineId == storyId);
    }

    /// <summary>
    /// Determines if any of a stories messages are marked as delivered
    /// </summary>
    /// <returns><c>true</c> if any story messages have been delivered; otherwise, <c>false</c>.</returns>
    /// <param name="storyId">The story id.</param>
    public bool AnyMessagesDeliveredFromStory(string storyId)
    {
        var deliveredMessages = DeliveredMessageIds;
        var allMessageIds = GetAllMessagesFromStory(storyId).Select(m => m.MessageId);
        return allMessageIds.Any(messageId => deliveredMessages.Contains(messageId));
    }

    /// <summary>
    /// Gets a list of delivered game messages for the given story
    /// </summary>
    /// <returns>The delivered messages in story.</returns>
    /// <param name="storyId">The id of the story to get the messages from.</param>
    public IEnumerable<GameMessageData> GetDeliveredMessagesInStory(string storyId)
    {
        var allStoryMessageIds = GetAllMessagesFromStory(storyId).Select(m => m.MessageId);

        return DeliveredMessageList.Where(x => allStoryMessageIds.Contains(x.m_GameMessageId));
    }

    /// <summary>
    /// Gets a list of all messages for the given story
    /// </summary>
    /// <returns>The all messages from story.</returns>
    /// <param name="storyId">The id of the story to get the messages from.</param>
    public IEnumerable<GameMessage> GetAllMessagesFromStory(string storyId)
    {
        return GetStoryLine(storyId).Messages;
    }

    /// <summary>
    /// Delivers a new message to the player in the given district from it's story line.
    /// </summary>
    /// <returns><c>true</c> If a message was delivered; <c>false</c> if none was left to deliver.</returns>
    /// <param name="district">The 'DistrictGroup' district to add the message from.</param>
    /// <param name="source">The source from whom is asking for a message.</param>
    public bool DeliverNextDistrictMessage(District district, string source)
    {
        // Walks the links of the matching district in hierarchy order. It skips links without a
        // PGuid, links with no target, and links that have already produced a delivery. From the
        // first remaining link it delivers the earliest undelivered message and stops. It returns
        // false only when no district group yields anything.
        var districtGroups = m_Districts.GetComponentsInImmediateChildren<DistrictGroup>();
        foreach (var districtGroup in districtGroups)
        {
            if (districtGroup.m_District == district)
            {
                var gameObjRefList = districtGroup.GetComponentsInChildren<GameObjectReference>();
                foreach (var gameObjRef in gameObjRefList)
                {
                    PGuid pguid = gameObjRef.GetComponent<PGuid>();
                    if (pguid == null)
                    {
                        Debug.LogWarning("Each story link requires a PGuid component");
                        continue;
                    }

                    if (gameObjRef.m_OtherGameObject == null)
                    {
                        Debug.LogWarning("GameObjectReference with null reference found while searching for district messages");
                        continue;
                    }

                    if (DeliveredFromLink(pguid.Guid))
                    {
                        continue;
                    }

                    // The transform order of the GameMessage children is the delivery order within
                    // a story. A link whose messages are all delivered elsewhere produces nothing
                    // here, and the search moves on to the next link.
                    var storyLine = gameObjRef.m_OtherGameObject;
                    var gameMessageList = storyLine.GetComponentsInChildren<GameMessage>();
                    foreach (var storyLineMessage in gameMessageList)
                    {
                        if (!Delivered(storyLineMessage))
                        {
                            DeliverDistrictMessage(district, storyLineMessage, pguid.Guid, source);
                            return true;
                        }
                    }
                }
            }
        }

        return false;
    }

    private void DeliverDistrictMessage(District district, GameMessage storyLineMessage, Guid storyLinkId, string sourceId)
    {
        DeliverMessage(storyLineMessage, storyLinkId, sourceId);

        // District.NONE has an entry in the map but is handled separately below.
        // AllDistrictMessagesDelivered(NONE) checks every district group, so this check covers the
        // whole game.
        if (DistrictToAchievement.ContainsKey(district))
        {
            if (AllDistrictMessagesDelivered(district))
            {
                Manager.GetAchievements().UnlockAchievement(DistrictToAchievement[district]);
            }
        }

        //all messages delivered case
        if (AllDistrictMessagesDelivered(District.NONE))
        {
            Manager.GetAchievements().UnlockAchievement(DistrictToAchievement[District.NONE]);
        }
    }

    public void AwardAchievements()
    {
        foreach (var districtAchievement in DistrictToAchievement)
        {
            if (AllDistrictMessagesDelivered(districtAchievement.Key))
            {
                Manager.GetAchievements().UnlockAchievement(districtAchievement.Value);
            }
        }
    }

    /// <summary>
    /// Treats District.NONE as every district. A district with no groups, or with no links, counts
    /// as fully delivered, so this returns true. Links missing a PGuid are ignored and can never
    /// block completion.
    /// </summary>
    public bool AllDistrictMessagesDelivered(District district)
    {
        var districtGroups = m_Districts.GetComponentsInImmediateChildren<DistrictGroup>();
        foreach (var districtGroup in districtGroups)
        {
            if ( district == District.NONE || districtGroup.m_District == district)
            {
                var gameObjRefList = districtGroup.GetComponentsInChildren<GameObjectReference>();
                foreach (var gameObjRef in gameObjRefList)
                {
                    PGuid pguid = gameObjRef.GetComponent<PGuid>();
                    if (pguid == null)
                    {
                        Debug.LogWarning("Each story link requires a PGuid component");
                        continue;
                    }
                    if (!DeliveredFromLink(pguid.Guid))
                    {
                        return false;
                    }
                }
            }
        }

        return true;
    }

    #region SaveLoad

    public MessageManagerState GetSaveData()
    {
        return m_MessageManagerState;
    }

    /// <summary>
    /// A null save is replaced with empty state. Stale ids are pruned before achievements are
    /// checked, so messages that no longer exist cannot count toward completion. Listeners are
    /// notified last, once the state is final.
    /// </summary>
    public void FromSave(MessageManagerState messageManagerState)
    {
        m_MessageManagerState = messageManagerState ?? new MessageManagerState();

        ValidateSaveData();

        // Re-awarding on load restores achievements that were earned in an earlier session.
        AwardAchievements();

        Utils.SafeInvoke(OnStateChange);
    }
    #endregion SaveLoad

    #region GameMessage

    public string GetMessageHeading(GameMessageData messageData)
    {
        GameMessage gameMessage = GetMessage(messageData.m_GameMessageId);
        return TextManager.GetLoc(gameMessage.m_MessageHeadingToken, true);
    }

    public string GetMessageText(GameMessageData messageData)
    {
        GameMessage gameMessage = GetMessage(messageData.m_GameMessageId);
        return TextManager.GenericFiltering(TextManager.GetLoc(gameMessage.m_MessageToken, true));
    }

    GameMessage GetMessage(int gameMessageId)
    {
        GameMessage[] allMessagesList = AllMessages();
        return allMessagesList.FirstOrDefault(gameMessage => gameMessage.MessageId == gameMessageId);
    }

    public List<GameMessageData> GetDeliveredMessages()
    {
        // Returns the live list rather than a copy. Changes made by the caller alter the saved
        // state without raising OnStateChange.
        return DeliveredMessageList;
    }

    /// <summary>
    /// Given a message get us it's saved data.
    /// </summary>
    /// <param name="messageId">Message id.</param>
    public GameMessageData GetMessageData(int messageId)
    {
        return DeliveredMessageList.Find(x => x.m_GameMessageId == messageId);
    }

    /// <summary>
    /// Called after deserializing to remove messages no longer recognized by the asset.
    /// </summary>
    void ValidateSaveData()
    {
        // iterate backwards so we can modify the message list as we iterate over it
        for (int index = m_MessageManagerState.m_MessageList.Count - 1; index >= 0; --index)
        {
            var msgdata = m_MessageManagerState.m_MessageList[index];
            var msg = GetMessage(msgdata.m_GameMessageId);
            if (msg == null)
            {
                Debug.LogWarning(string.Format("Removing unknown message id {0} from save game data.", msgdata.m_GameMessageId));
                m_MessageManagerState.m_MessageList.Remove(msgdata);
            }
        }
    }

    /// <summary>
    /// Keeps picking a random district until every district value, including NONE, stops yielding
    /// messages. The loop ends because each successful call records a delivery, and each district
    /// is removed once it returns false.
    /// </summary>
    public void DeliverAllDistrictMessages()
    {
        var districtValues = Enum.GetValues(typeof(District)).Cast<District>().ToList();

        while (districtValues.Count > 0)
        {
            // Random.Range with int arguments excludes the upper bound, so the index always stays
            // within the list.
            var districtToWorkWith = districtValues[UnityEngine.Random.Range(0, districtValues.Count)];
            if (!DeliverNextDistrictMessage(districtToWorkWith, "MessageManager.DeliverAllDistrictMessages"))
            {
                //Done with this district
                districtValues.Remove(districtToWorkWith);
            }
        }
    }

    /// <summary>
    /// Gives every message a unique id. A message with id -1 gets the next free id, and a repeat of
    /// an id already seen in this pass is reassigned. The first message to hold an id keeps it, so
    /// the order of AllMessages decides which duplicate gets moved.
    /// </summary>
    private void ValidateMessageIds()
    {
        var messages = AllMessages();

        var registeredMessageIdList = new List<int>();
        foreach (var message in messages)
        {
            //assign new lookup key to new message
            if (message.MessageId == -1)
            {
                // The post-increment hands out the current counter and then advances it.
                // m_NextMessageId is serialized, so ids are never handed out twice across sessions
                // as long as the counter is saved with the scene.
                message.MessageId = m_NextMessageId++;
            }
            else if (registeredMessageIdList.Contains(message.MessageId))
            {
                //no duplicate ids
                Debug.Log(string.Format("Reassigning duplicate message id {0}: {1}->{2}", message.gameObject, message.MessageId, m_NextMessageId));
                message.MessageId = m_NextMessageId++;
            }

            registeredMessageIdList.Add(message.MessageId);
        }
    }

    /// <summary>
    /// Searches only DistrictGroups under this object, and returns NONE when no group contains the
    /// message id.
    /// </summary>
    public District GetMessageDistrict(GameMessageData gameMessageData)
    {
        var districtGroupList = this.GetComponentsInChildren<DistrictGroup>();
        foreach (var districtGroup in districtGroupList)
        {
            var gameMessageList = districtGroup.GetComponentsInChildren<GameObjectReference>().Where(x => x.m_OtherGameObject != null).SelectMany(x => x.m_OtherGameObject.GetComponentsInChildren<GameMessage>());
            foreach (var gameMessage in gameMessageList)
            {
                if (gameMessage.MessageId == gameMessageData.m_GameMessageId)
                {
                    return districtGroup.m_District;
                }
            }
        }

        return District.NONE;
    }

    /// <summary>
    /// Call when a message was read.
    /// </summary>
    /// <param name="gameMessageData">meta data associated with the game message that was read.</param>
    public GameMessageData Read(GameMessageData gameMessageData)
    {
        gameMessageData.Read();
        SaveGameMessageData(gameMessageData);
        return gameMessageData;
    }

    protected void SaveGameMessageData(GameMessageData gameMessageData)
    {
        // Replaces the stored entry that has the same message id. An id that was never delivered
        // is reported as an error rather than added.
        int msgIndex = m_MessageManagerState.m_MessageList.FindIndex(x => x.m_GameMessageId == gameMessageData.m_GameMessageId);
        if (msgIndex != -1)
        {
            m_MessageManagerState.m_MessageList[msgIndex] = gameMessageData;
            Utils.SafeInvoke(OnStateChange);
        }
        else
        {
            Debug.LogError("Attempting to update data for unknown message");
        }
    }

    #endregion GameMessage

    #region GameState

    public GameMessage[] AllMessages()
    {
        return this.GetComponentsInChildren<GameMessage>( /*includeInactive =*/ true);
    }
    #endregion GameState

    /// <summary>
    /// The state is cleared only on reset pass 0. Later passes leave it untouched.
    /// </summary>
    public void OnReset(int pass, bool lastPass)
    {
        switch(pass)
        {
            case 0:
                m_MessageManagerState.Reset();
                break;
        }
    }

    #region Multiplayer

    /// <summary>
    /// Makes the delivered list match the synced list position by position: entries are added past
    /// the current end, replaced only where they differ, and any extra local entries are trimmed
    /// from the tail. Afterwards the count and order equal the synced list's. For example, with 5
    /// local entries and 3 synced ones, indices 0 to 2 are compared and overwritten where needed,
    /// then indices 4 and 3 are removed.
    /// </summary>
    public void FromList(IList<GameMessageDataSync> _syncedMsgList)
    {
        for (int i = 0; i < _syncedMsgList.Count; i++)
        {
            GameMessageData data = GameMessageData.ValueOf(_syncedMsgList[i]);
            if (i > m_MessageManagerState.m_MessageList.Count - 1)
                m_MessageManagerState.m_MessageList.Add(data);
            else if(!m_MessageManagerState.m_MessageList[i].Equals(data))
                m_MessageManagerState.m_MessageList[i] = data;
        }
        // Runs after the copy loop so that trimming only drops entries the synced list has no
        // counterpart for. An empty synced list clears the delivered list entirely.
        while(m_MessageManagerState.m_MessageList.Count > _syncedMsgList.Count)
        {
            m_MessageManagerState.m_MessageList.RemoveAt(m_MessageManagerState.m_MessageList.Count - 1);
        }

        Utils.SafeInvoke(OnStateChange);
    }

    #endregion
}
