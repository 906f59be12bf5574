/// <summary>
/// Struct for syncing with the server synchornization of messages working memory
/// </summary>
public struct GameMessageDataSync {
    public bool m_Read;
    public int m_GameMessageId;
    /// <summary>
    /// Holds only the hash of the source string, so a record rebuilt from this sync form cannot
    /// recover the source text.
    /// </summary>
    public int m_SourceHash;

    public GameMessageDataSync(int _gameMessageId, bool _isRead, int _sourceHash) {
        m_Read = _isRead;
        m_GameMessageId = _gameMessageId;
        m_SourceHash = _sourceHash;
    }

    public bool IsRead() {
        return m_Read;
    }

    /// <summary>
    /// Reads SourceHash, which may compute the hash on the passed copy; that cached value stays
    /// with the copy and does not reach the caller's struct.
    /// </summary>
    public static GameMessageDataSync ValueOf(GameMessageData _gameMessageData) {
        return new GameMessageDataSync(_gameMessageData.m_GameMessageId, _gameMessageData.m_Read, _gameMessageData.SourceHash);
    }
}

/// <summary>
/// Game Message Data Branch for memory storage
/// </summary>
public struct GameMessageData {
    /// <summary>
    /// Id -1 with empty story link and source marks a missing message.
    /// </summary>
    public static readonly GameMessageData None = new GameMessageData(-1, string.Empty, string.Empty);

    public bool m_Read;

    public int m_GameMessageId;
    public string m_Source;
    public string m_StoryLinkId;

    private int m_SourceHash;

    public int SourceHash {
        get {
            // Zero counts as not yet computed, so a source whose hash is zero is hashed again on
            // each read.
            if(m_SourceHash == 0) {
                m_SourceHash = m_Source.GetHashCode();
            }
            return m_SourceHash;
        }
    }

    public GameMessageData(int _gameMessageId, string _storyLinkId, string _sourceId) {
        m_Read = false;
        m_GameMessageId = _gameMessageId;
        m_StoryLinkId = _storyLinkId;
        
        m_Source = _sourceId;
        m_SourceHash = _sourceId.GetHashCode();
    }

    private GameMessageData(int _gameMessageId, bool _read, int _sourceHash) {
        m_Read = _read;
        m_GameMessageId = _gameMessageId;
        // m_Source becomes the hash's decimal text, e.g. hash 12345 gives "12345", so SourceHash
        // still returns the synced hash.
        m_Source = _sourceHash.ToString();
        m_SourceHash = _sourceHash;
        m_StoryLinkId = string.Empty;
    }

    /// <summary>
    /// Restores read state, id and hash; the story link comes back empty.
    /// </summary>
    public static GameMessageData ValueOf(GameMessageDataSync _syncedMsg)
    {
        return new GameMessageData(_syncedMsg.m_GameMessageId, _syncedMsg.m_Read, _syncedMsg.m_SourceHash);
    }

    /// <summary>
    /// Being a struct, only this instance is marked; copies taken earlier keep their old state.
    /// </summary>
    public void Read() {
        m_Read = true;
    }

    public bool IsRead() {
        return m_Read;
    }
}
