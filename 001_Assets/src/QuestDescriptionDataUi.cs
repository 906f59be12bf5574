/*
 * A list row for one QuestBase.DescriptionData. Collapsed, it types only the title into an
 * AutoTyper. Expanded, it types the title and translation, shows a purchase-info button when the
 * purchase object allows it, and shows audio controls when a cue exists. UpdateContent rebuilds
 * the strings and control visibility after data changes, expand/collapse clicks and successful
 * purchases. Audio playback is static: a single player object and a single coroutine, run on
 * Manager.ptr, are shared by all rows, so starting audio anywhere stops the current playback.
 * LateUpdate keeps the play/stop sprite in step with that shared player.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class QuestDescriptionDataUi : ListElementUi<QuestBase.DescriptionData>
{
    public Image m_ExpandButtonImage;
    public AutoTyper m_DetailText;
    public PurchaseInfoButton m_PurchaseInfoButton;
    public Button m_ExpandButton;
    public RectTransform m_AudioButtonGroup;
    public Button m_PlayAudioButton;
    public Sprite m_PlaySprite;
    public Sprite m_StopSprite;
    public Image m_PlayButtonImage;

    protected QuestBase.DescriptionData m_DescriptionData;
    protected string m_CollapsedString = string.Empty;
    protected string m_ExpandedString = string.Empty;
    /// <summary>
    /// Shared by every row. A non-null, active object means some row's audio is playing.
    /// </summary>
    private static GameObject _audioObject;
    private static Coroutine _currentAudioCoroutine;
    protected Action<IQ_Purchasable> m_OnPurchaseInfo;

    public Action<IQ_Purchasable> OnPurchaseInfo
    {
        get { return m_OnPurchaseInfo; }
        set { m_OnPurchaseInfo = value; }
    }

    public QuestBase.DescriptionData DescriptionData
    {
        get { return m_DescriptionData; }
    }

    public bool CanPurchaseMoreInfo()
    {
        // Reflects the button state left by the last UpdateContent, so it is false while
        // collapsed.
        return m_PurchaseInfoButton.gameObject.activeSelf;
    }

    public override void SetListElementData(QuestBase.DescriptionData listElementData)
    {      
        m_DescriptionData = listElementData;
        UpdateContent();
    }

    public override QuestBase.DescriptionData GetItemData()
    {
        return m_DescriptionData;
    }

    public override void OnListItemAwake()
    {
        base.OnListItemAwake();

        m_ExpandButton.onClick.AddListener(OnExpandCollapse);
        m_PurchaseInfoButton.Button.onClick.AddListener(OnPurchase);
        m_PlayAudioButton.onClick.AddListener(OnAudio);
    }

    public static void StopPlayBack()
    {
        if (_audioObject)
        {
            Manager.Destroy(_audioObject);
            _audioObject = null;
        }
    }

    private void OnAudio()
    {
        // If anything is playing, this click stops it. Destroying the object ends the coroutine's
        // wait loop, which then reverts the fade and clears the static fields.
        if (_audioObject)
        {
            Manager.Destroy(_audioObject);
            return;
        }

        if (!DescriptionAudio)
        {
            return;
        }

        PlayAudio();
    }

    public bool IsTyping()
    {
        return m_DetailText.IsTyping();
    }

    public void PlayAudio()
    {
        PlayAudio(DescriptionAudio, DescriptionAudioGameObject, 0.0f);
    }

    public static void PlayAudio(SECTR_AudioCue descriptionAudio, GameObject childObject, float preAudioPause)
    {
        // Order matters: the old player is destroyed and the old coroutine stopped before the new
        // one starts, so at most one playback exists.
        StopPlayBack();
        Manager.ptr.SafeStopCoroutine(ref _currentAudioCoroutine);
        _currentAudioCoroutine = Manager.ptr.StartCoroutine(PlayAudioWithDelay(descriptionAudio, childObject, preAudioPause));
    }

    private static IEnumerator PlayAudioWithDelay(SECTR_AudioCue descriptionAudio, GameObject childObject, float preAudioPause)
    {
        const float FADE_TIME = 2.0f;
        const float FADE_VOLUME = 0.25f;
        // The volume is faded to 0.25 over 2 seconds before the cue plays, and RevertFadeVolume
        // undoes this when playback ends.
        AudioManager.Get().FadeVolume(FADE_TIME, FADE_VOLUME, FADE_VOLUME, null);

        yield return Manager.ptr.WaitForSeconds(preAudioPause, true);

        _audioObject = NewAudioObjectPlayer(descriptionAudio, childObject);
        // The player was built inactive, so it is only activated after all of its fields have been
        // set.
        _audioObject.SetActive(true);

        // Polls once per frame until the player is deactivated or destroyed, for example by
        // OnAudio or StopPlayBack.
        while (_audioObject && _audioObject.activeSelf)
        {
            yield return null;
        }

        Manager.Destroy(_audioObject);
        AudioManager.Get().RevertFadeVolume(FADE_TIME, null);
        _audioObject = null;
        _currentAudioCoroutine = null;
    }

    private SECTR_AudioCue DescriptionAudio
    {
        get { return DescriptionData.m_Audio; }
    }

    private GameObject DescriptionAudioGameObject
    {
        get { return DescriptionData.m_AudioObject; }
    }

    private void OnPurchase()
    {
        // Listeners are notified and the row is refreshed only when the purchase succeeds. The
        // refresh hides the button if CanBePurchased no longer holds.
        if (DescriptionData.m_PurchaseInfoObj.PurchaseInfo())
        {
            if (OnPurchaseInfo != null)
            {
                OnPurchaseInfo(m_DescriptionData.m_PurchaseInfoObj);
            }

            UpdateContent();
        }
    }

    protected void SetStrings(string collapsedString, string expandedString)
    {
        m_CollapsedString = collapsedString;
        m_ExpandedString = expandedString;
    }

    void OnEnable()
    {
        UpdateContent();
        if (m_DescriptionData != null)
        {
            // Marked seen while enabled. OnDisable clears both m_HasBeenSeen and m_IsNew, so a row
            // counts as new only until it is first hidden.
            m_DescriptionData.m_HasBeenSeen = true;
        }
    }

    void OnDisable()
    {
        if (m_DescriptionData != null)
        {
            m_DescriptionData.m_IsNew = false;
            m_DescriptionData.m_HasBeenSeen = false;
        }
    }

    static void SetText(AutoTyper autoTyper, string newText)
    {
        // Assigning Text only when it differs from the output means repeated UpdateContent calls
        // with unchanged strings leave the typing alone.
        if (autoTyper.OutputtedText != newText)
        {
            autoTyper.Text = newText;
        }
    }

    public void UpdateContent()
    {
        var questElement = Manager.GetQuestManager().GetCurrentDisplayQuestElement();
        questElement.GetDescriptionData();

        // Example: a title of "Cargo" with the translation "Fragile" gives "Cargo:\nFragile\n"
        // expanded and "Cargo" collapsed. With no data, both strings are empty.
        var expandedString = m_DescriptionData != null ? m_DescriptionData.m_LocTitle + ":\n" + m_DescriptionData.m_Translation + "\n" : string.Empty;
        var collapsedString = m_DescriptionData != null ? m_DescriptionData.m_LocTitle : string.Empty;
        SetStrings(collapsedString, expandedString);

        if (IsExpanded())
        {
            SetText(m_DetailText, m_ExpandedString);
            // The button appears only when the row is expanded and CanPurchase holds. The purchase
            // object is handed to it only in that case.
            m_PurchaseInfoButton.gameObject.SetActive(CanPurchase());

            if (m_PurchaseInfoButton.gameObject.activeSelf
                && DescriptionData != null)
            {
                m_PurchaseInfoButton.PurchaseInfo = DescriptionData.m_PurchaseInfoObj;
            }
        }
        else
        {
            SetText(m_DetailText, m_CollapsedString);
            m_PurchaseInfoButton.gameObject.SetActive(false);
        }

        UpdateExpandButton();
        UpdateAudioControls();
    }

    private bool CanPurchase()
    {
        return m_DescriptionData != null
            && m_DescriptionData.m_PurchaseInfoObj != null
            && m_DescriptionData.m_PurchaseInfoObj.CanBePurchased();
    }

    void LateUpdate()
    {
        UpdatePlaybackControls();
    }

    private void UpdateAudioControls()
    {
        // Audio controls need the row expanded, data present and a cue on that data.
        var shouldEnableAudioControls = IsExpanded() && DescriptionData != null && DescriptionAudio != null;
        m_AudioButtonGroup.gameObject.SetActive(shouldEnableAudioControls);
        UpdatePlaybackControls();
    }

    private void UpdatePlaybackControls()
    {
        // While the group is hidden, the sprite is left untouched.
        if (!m_AudioButtonGroup.gameObject.activeSelf)
        {
            return;
        }

        m_PlayButtonImage.sprite = _audioObject && _audioObject.activeSelf ? m_StopSprite : m_PlaySprite;
    }

    private bool IsExpanded()
    {
        return m_DescriptionData != null && m_DescriptionData.m_Expanded;
    }

    private void UpdateExpandButton()
    {
        m_ExpandButtonImage.sprite = IsExpanded()
            ? Manager.GetUIManager().m_CollapseSprite
            : Manager.GetUIManager().m_ExpandSprite;
    }

    public void OnExpandCollapse()
    {
        // Requires data to have been set. The expanded flag lives on the data object, so it
        // survives this row being reused or re-enabled.
        m_DescriptionData.m_Expanded = !m_DescriptionData.m_Expanded;

        UpdateContent();
    }

    public static GameObject NewAudioObjectPlayer(SECTR_AudioCue audioToPlay, GameObject audioPlayerChild)
    {
        var newPlayerObject = new GameObject("AudioPlayerWithSubtitles");
        // Created inactive so the SimpleAudioPlayer is fully configured before it can run.
        newPlayerObject.SetActive(false);
        var newPlayer = newPlayerObject.AddComponent<SimpleAudioPlayer>();
        newPlayer.m_Sound = audioToPlay;
        newPlayer.m_StopImmediately = true;
        newPlayer.m_LoopSound = false;
        newPlayer.m_StopOnDisable = true;
        newPlayer.m_Volume = 1.0f;
        newPlayer.m_DisableOnEnd = true;
        newPlayer.m_DestroyOnReset = true;

        if (audioPlayerChild)
        {
            // The optional object is added under the new player with Radical.AddChild, and the
            // returned object is activated.
            var audioGameObject = Radical.AddChild(newPlayerObject, audioPlayerChild.transform);
            audioGameObject.SetActive(true);          
        }

        return newPlayerObject;
    }
}
