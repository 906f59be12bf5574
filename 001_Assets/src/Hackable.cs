/*
 * Tracks whether an object is hacked, for how long, and what that unlocks for its network
 * children. An agent hacks it through the BasicInteractable callbacks. InteractionStart fixes the
 * hack duration and notes the hacker's level, and InteractionEnd asks NetworkGameManager for the
 * hacked state. SetState only sends that request, while DoSetState applies the state here. On a
 * change, UpdateHackedState starts a countdown that is scaled by how far the hacker's level
 * exceeds the requirement. It then tells the components and children, and registers Logic so
 * HackedLogic can count down and ask for idle again. A static list of live instances lets non-idle
 * states be sent again over the network.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.ui;
using Assets.Scripts.ui.Tracker;
using UnityEngine;

[RequireComponent(typeof(UID))]
public class Hackable : MonoBehaviour, BasicInteractable.IBasicInteractableExtension, ICallback, ILoadSave, IToolTipQuery, ITrackerQuery, ITrackerActivityTimerQuery, ITrackerIconQuery,
    BI_XP.IBI_XP, BI_ChanceToFail.IChanceToFail, UIEntityInfo.IInfoProvider
{
    #region Declarations
    public enum HackableState
    {
        idle,
        hacking,
        hacked,
    }

    private float m_HackTimeMultiplier = 1.0f;
    /// <summary>
    /// Scales how long the hack lasts, indexed by how many levels the hacker is above the
    /// requirement, clamped to 0..3. With a requirement of 2, a level-4 hacker and the default 5 s,
    /// this gives ×5, so 25 s.
    /// </summary>
    private float[] m_TimeToRemainHackedMultipliers = new float[4]
    {
        1.0f,
        2.0f,
        5.0f,
        10.0f
    };
    /// <summary>
    /// Base seconds to stay hacked. Zero or below means there is no countdown, and the summary text
    /// treats a negative value as indefinite.
    /// </summary>
    public float m_TimeToRemainHacked = 5.0f;
    private float m_TimeHackWasTriggered = -100.0f;
    protected const float HijackedChanceToFail = 0.99f;

    public bool m_CanBeReHacked = false;
    [Header("Tooltips will fallback to defaults if not set.")]
    public string m_Level0HackTooltip = string.Empty;
    public string m_HackTooltip = string.Empty;
    public string m_LevelRequiredTooltip = string.Empty;
    public string m_NotSelectedTooltip = string.Empty;
    [Range(0, 5)]
    public int m_hackerLevelRequired = 3;
    public SECTR_AudioCue m_HackingAudioLoop;
    public SECTR_AudioCue m_HackingAudioComplete;
    public SECTR_AudioCue m_HackingAudioCancel;
    float m_timer = 0.0f;
    float m_HackedTime = 0.0f;
    bool m_IsHacked = false;
    float m_MinChanceToFail = 0.55f;
    float m_MaxChanceToFail = 0.85f;
    float m_MaxChanceToFailSkillOffset = 0.3f;

    /// <summary>
    /// Hack duration in seconds for each required hacker level (index 0..5), before the agent's
    /// HackTimeMultiplier is applied.
    /// </summary>
    float[] m_hack_times = new float[6] { 4.0f, 4.0f, 6f, 9f, 12f, 14f };
    float[] m_hack_speed_multipliers = new float[6] { 0.8f, 0.8f, 1f, 1.2f, 1.4f, 1.6f };
    /// <summary>
    /// Level of the agent doing the hack, or -1 when none. UpdateHackedState uses it to choose the
    /// duration multiplier, where -1 clamps to the base duration.
    /// </summary>
    int m_current_hacking_level = -1;
    int m_BroadcastIDHack = -1;

    IndicatorSequence m_IndicatorSequenceLeft;
    IndicatorSequence m_IndicatorSequenceRight;

    public NeonLight[] m_HackLevelIndicators_1;
    public NeonLight[] m_HackLevelIndicators_2;
    public NeonLight[] m_HackLevelIndicators_3;
    public NeonLight[] m_HackLevelIndicators_4;
    public NeonLight[] m_HackLevelIndicators_5;

    public delegate void OnHackedStatusChangeDelegate(Hackable h);
    public event OnHackedStatusChangeDelegate OnHackedChange;

    public event System.EventHandler TrackerDirty;

    public bool m_PropagateHacked = true;
    bool m_IsHierarchyHacked = false;

    private SECTR_AudioCueInstance m_HackingSound;
    private HackableState m_State = HackableState.idle;

    /// <summary>
    /// Every live instance, added in Awake and removed in OnDestroy, for
    /// NetworkBroadcastHackableStates.
    /// </summary>
    private static List<Hackable> m_Hackables = new List<Hackable>();
    #endregion

    private UID m_UID;

    public bool IsDestroyed()
    {
        // Unity's overloaded == reports a destroyed component as null, so this catches objects
        // that are already destroyed.
        if (this == null)
        {
            return true;
        }

        return false;
    }

    public void FromSave(SaveComponentBase _parent)
    {
        // m_current_hacking_level is restored first because UpdateHackedState uses it to work out
        // the duration.
        SaveHackable _saved = (SaveHackable)_parent;

        m_current_hacking_level = _saved.m_current_hacking_level;
        // Sets the opposite value and then the saved one, so the second call changes IsHacked and
        // runs UpdateHackedState's side effects. The exception is when the hierarchy flag holds
        // IsHacked true both times.
        SetHacked(!_saved.m_IsHacked);
        SetHacked(_saved.m_IsHacked);

        // These are restored after SetHacked, because UpdateHackedState resets the timer.
        m_timer = _saved.m_timer;
        m_State = _saved.m_State;
        // The save holds elapsed time instead of an absolute time, so the trigger time is rebuilt
        // against the current Time.time.
        m_TimeHackWasTriggered = Time.time - _saved.m_TimeSinceHackWasTriggered;
    }

    public SaveComponentBase CreateSave()
    {
        return new SaveHackable(this);
    }

    public class SaveHackable : SaveComponentBase
    {
        public bool m_IsHacked;
        public float m_timer;
        public float m_TimeSinceHackWasTriggered;
        public int m_current_hacking_level;
        public Hackable.HackableState m_State;

        public SaveHackable()
        {
        }

        public SaveHackable(Hackable _hackable)
        {
            m_IsHacked = _hackable.m_IsHacked;
            m_timer = _hackable.m_timer;
            m_current_hacking_level = _hackable.m_current_hacking_level;
            m_State = _hackable.m_State;
            m_TimeSinceHackWasTriggered = Time.time - _hackable.m_TimeHackWasTriggered;
        }
    }

    #region Init
    void Awake()
    {
        m_Hackables.Add(this);

        m_UID = GetComponent<UID>();

        m_BroadcastIDHack = ValueBroadcaster.GetIDIndex(m_UID.GetID() + "_Timer_01");

        // So it can be hacked from the start
        m_TimeHackWasTriggered = -m_TimeToRemainHacked - 10f;

        SaveGame.OnReset += OnReset;
    }

    void OnDestroy()
    {
        SaveGame.OnReset -= OnReset;
        m_Hackables.Remove(this);
    }

    void OnReset(int pass, bool lastPass)
    {
        // Only the first reset pass does work. DoSetState changes nothing if the state is already
        // idle, so the timer, UI and broadcast are also cleared here directly.
        if (0 == pass)
        {
            // Reset all hackables to idle on execution volume reset
            DoSetState(HackableState.idle);

            m_timer = 0.0f;
            m_HackedTime = 0.0f;

            NetworkedNode node = GetComponent<NetworkedNode>();
            if (node != null)
            {
                node.UpdateTimer();
                node.PropagateUpdateTimer();
            }

            UIEntityInterface uiEi = GetComponent<UIEntityInterface>();
            if (uiEi != null)
            {
                uiEi.ClearTimer();
            }

            CallbackManager.RemoveLogicCallback(this);
            ValueBroadcaster._Broadcast(m_BroadcastIDHack, 0f);
        }
    }

	void Start ()
    {
        int oldHackerLevel = m_hackerLevelRequired;
        // Clamps the level set in the inspector and warns when it had to change it.
        m_hackerLevelRequired = Mathf.Clamp(m_hackerLevelRequired, 0, m_hack_speed_multipliers.Length);
        if (oldHackerLevel != m_hackerLevelRequired)
        {
            Debug.LogWarning("Hacker level was not in valid range: " + name);
        }

        // define list of gameobjects for indicators:
        List<NeonLight> leftIndicators = new List<NeonLight>();
        List<NeonLight> rightIndicators = new List<NeonLight>();
        // Only arrays of exactly two lights are used, with [0] for the left side and [1] for the
        // right. Any other size is skipped, which shifts the later levels down.
        if (m_HackLevelIndicators_1 != null && m_HackLevelIndicators_1.Length == 2)
        {
            leftIndicators.Add(m_HackLevelIndicators_1[0]);
            rightIndicators.Add(m_HackLevelIndicators_1[1]);
        }
        if (m_HackLevelIndicators_2 != null && m_HackLevelIndicators_2.Length == 2)
        {
            leftIndicators.Add(m_HackLevelIndicators_2[0]);
            rightIndicators.Add(m_HackLevelIndicators_2[1]);
        }
        if (m_HackLevelIndicators_3 != null && m_HackLevelIndicators_3.Length == 2)
        {
            leftIndicators.Add(m_HackLevelIndicators_3[0]);
            rightIndicators.Add(m_HackLevelIndicators_3[1]);
        }
        if (m_HackLevelIndicators_4 != null && m_HackLevelIndicators_4.Length == 2)
        {
            leftIndicators.Add(m_HackLevelIndicators_4[0]);
            rightIndicators.Add(m_HackLevelIndicators_4[1]);
        }
        if (m_HackLevelIndicators_5 != null && m_HackLevelIndicators_5.Length == 2)
        {
            leftIndicators.Add(m_HackLevelIndicators_5[0]);
            rightIndicators.Add(m_HackLevelIndicators_5[1]);
        }

        m_IndicatorSequenceLeft = new IndicatorSequence(leftIndicators.ToArray(), m_hackerLevelRequired);
        m_IndicatorSequenceRight = new IndicatorSequence(rightIndicators.ToArray(), m_hackerLevelRequired);
    }
    #endregion //Init

    #region Logic

    private void Update()
    {
        m_IndicatorSequenceLeft.Logic();
        m_IndicatorSequenceRight.Logic();
    }

    public bool IsHacked()
    {
        return m_IsHacked || m_IsHierarchyHacked;
    }

    /// <summary>
    /// Returns a value between 0 and 1, where 1 equals the amount of time
    /// a unit should remain hacked.
    /// </summary>
    public float PercentageOfHackRemaining()
    {
        float procent = 1.0f;

        if (m_TimeToRemainHacked > 0.0f && m_IsHierarchyHacked == false)
        {
            // For example, with T = 5, a trigger at 10 s and a current time of 12 s, this gives 1
            // − 0.4 = 0.6. It uses the base T and not the multiplied duration, and returns 1 when
            // T ≤ 0 or the object is hacked through its hierarchy.
            procent = 1f - Mathf.Clamp01((Time.time - m_TimeHackWasTriggered) / m_TimeToRemainHacked);
        }

        return procent;
    }

    private float TimeOfHackRemaining()
    {
        float timeRemaining = 1.0f;

        if (m_TimeToRemainHacked > 0.0f && m_IsHierarchyHacked == false)
        {
            // Remaining seconds, never negative. Outside this branch the method returns 1.
            timeRemaining = Mathf.Max(0.0f, m_TimeToRemainHacked - (Time.time - m_TimeHackWasTriggered));
        }

        return timeRemaining;
    }

    /// <summary>
    /// Duration for the required level times the agent's modifier. For example, level 3 gives 9 s,
    /// and a 0.8 multiplier makes it 7.2 s.
    /// </summary>
    float HackTime { get { return m_hack_times[m_hackerLevelRequired] * m_HackTimeMultiplier; } }
    float Get_hack_progression()
    {
        return Mathf.Clamp01(m_timer / HackTime);
    }

    public void Callback() { }

    /// <summary>
    /// Called through the logic callback registered in UpdateHackedState. Only the hacked state
    /// does per-tick work.
    /// </summary>
    public void Logic()
    {
        if(DebugOptions.ms_DebugEnabled)
        {
            DEBUG_text.SetText(transform, "Hacked: " + (Time.time - m_TimeToRemainHacked - m_TimeHackWasTriggered), true);
        }

        switch (m_State)
        {
            case HackableState.idle:
                break;
            case HackableState.hacked:
                HackedLogic();
                break;    
        }
    }

    private void HackedLogic()
    {
        // The guards keep the division safe. They also mean an indefinite hack (T ≤ 0 gives a
        // timer of 0 or less) never counts down.
        if (IsHacked() && m_timer > 0.0f && m_HackedTime > 0f)
        {
            m_timer -= Time.deltaTime;
            float procent = Mathf.Clamp01(m_timer / m_HackedTime);

            // Broadcasts the fraction of hack time left, for example 3 s of 5 s gives 0.6.
            ValueBroadcaster._Broadcast(m_BroadcastIDHack, procent);

            NetworkedNode node = GetComponent<NetworkedNode>();
            if(node != null)
            {
                node.UpdateTimer();
                node.PropagateUpdateTimer();
            }

            if (procent <= 0f)
            {
                m_timer = 0.0f;

                // Expiry goes through the network request, so the state only becomes idle once
                // DoSetState is applied.
                SetState(HackableState.idle);
            }
        }
    }

    public static void NetworkBroadcastHackableStates()
    {
        foreach (var hackable in m_Hackables)
        {
            if (hackable.m_State != HackableState.idle)
            {
                // Sends the state of every non-idle instance again. Idle is skipped, so only
                // states that differ from the default go out.
                NetworkGameManager.Get().SetHackableState(hackable.m_UID.GetSUID(), hackable.m_State);
            }
        }
    }

    public void SetState(HackableState state)
    {
        NetworkGameManager.Get().SetHackableState(m_UID.GetSUID(), state);
    }

    public void DoSetState(HackableState state)
    {
        // A rehackable object can take the hacked state again, which restarts its countdown.
        if (state != m_State || (state == HackableState.hacked && m_CanBeReHacked))
        {
            if (DebugOptions.ms_DebugNetEnabled)
            {
                Debug.Log(this.name + " Hackable set state " + state);
            }

            switch (state)
            {
                case HackableState.idle:
                    SetHacked(false);
                    break;
                case HackableState.hacked:
                    SetHacked(true);
                    break;
            }

            m_State = state;
        }
    }

    private void SetHacked(bool val)
    {
        // Records IsHacked before the change, because UpdateHackedState acts on the change in the
        // combined own-or-hierarchy value.
        bool prev = IsHacked();
        m_IsHacked = val;
        UpdateHackedState(prev);
    }

    public void SetHierarchyHacked(bool val)
    {
        bool prev = IsHacked();
        m_IsHierarchyHacked = val;
        UpdateHackedState(prev);
    }

    private void UpdateHackedState(bool prev)
    {
        // Runs only when IsHacked really changes, or every time on a rehackable object.
        if (prev != IsHacked() || m_CanBeReHacked)
        {
            bool hacked = IsHacked();
            // True only when this call left IsHacked unchanged, as on a re-hack, so
            // AddLogicCallback below is skipped.
            bool wasHacked = prev == IsHacked();

            // Clears the previous countdown and UI timer before any new duration is set.
            m_timer = 0.0f;
            m_HackedTime = 0.0f;
            ValueBroadcaster._Broadcast(m_BroadcastIDHack, 0f); 
 
            NetworkedNode node = GetComponent<NetworkedNode>();
            if (node != null)
            {
                node.UpdateTimer();
                node.PropagateUpdateTimer();
            }
            
            UIEntityInterface uiEi = GetComponent<UIEntityInterface>();
            if (uiEi != null)
            {
                uiEi.ClearTimer();
            }

            if (hacked == false)
            {
                CallbackManager.RemoveLogicCallback(this);
                ValueBroadcaster._Broadcast(m_BroadcastIDHack, 0f);
            }
            else
            {
                int diff = m_current_hacking_level - m_hackerLevelRequired;
                // Duration is the base time times the multiplier for levels above the requirement.
                // For example, 5 s with a diff of 1 gives 10 s.
                m_timer = m_TimeToRemainHacked * m_TimeToRemainHackedMultipliers[Mathf.Clamp(diff, 0, m_TimeToRemainHackedMultipliers.Length - 1)];
                m_HackedTime = m_timer;
                m_TimeHackWasTriggered = Time.time;
                if (wasHacked == false && m_TimeToRemainHacked > 0.0f)
                {
                    CallbackManager.AddLogicCallback(this);
                }
            }

            SendMessage("MSG_Hacked", hacked, SendMessageOptions.DontRequireReceiver);

            // Children that have a Hackable get the hierarchy flag. The rest only get the
            // MSG_Hacked message.
            if (m_PropagateHacked)
            {
                Propagate(hacked);
            }

            if (OnHackedChange != null)
            {
                OnHackedChange(this);
            }
        }
    }

    void Propagate(bool val)
    {
        NetworkedNode node = GetComponent<NetworkedNode>();
        if (m_PropagateHacked && node != null)
        {
            foreach (var child in node.m_Children)
            {
                Hackable hc = child.GetComponent<Hackable>();
                if (hc != null)
                {
                    hc.SetHierarchyHacked(val);
                }
                else
                {
                    child.SendMessage("MSG_Hacked", val, SendMessageOptions.DontRequireReceiver);
                }
            }
        }
    }

    private bool IsForcingAction(AIEntity aie)
    {
        return aie.m_IsControllable && Manager.GetInputControl().IsForcingAction();
    }

    private bool PassesHackerLevelCheck(AIEntity aie)
    {
        return aie.GetHackerLevel() >= m_hackerLevelRequired;
    }
    #endregion //Logic

    #region BasicInteractable Implementation
    public bool IsInteractable(AIEntity aie)
    {
        // Mechs cannot hack anything
        if (aie.IsMech())
        {
            return false;
        }

        bool isInteractable = (m_CanBeReHacked || !IsHacked()) && (PassesHackerLevelCheck(aie) || IsForcingAction(aie));
        return isInteractable;
    }

    public void InteractionStart(AIEntity aie)
    {
        if (null != m_HackingAudioLoop)
        {
            m_HackingSound = SECTR_AudioSystem.Play(m_HackingAudioLoop, transform.position, true);
        }

        float hackTimeMultiplier = 1;

        Modifiers mods = aie.GetComponent<Modifiers>();
        if (mods != null)
        {
            hackTimeMultiplier *= mods.GetModifier(ModifierType.HackTimeMultiplier);
        }

        int level = aie.GetHackerLevel();
        m_current_hacking_level = level;
        m_HackTimeMultiplier = hackTimeMultiplier;

        // Min and max are set to the same value, so the interaction always takes exactly HackTime.
        BasicInteractable bi = GetComponent<BasicInteractable>();
        if (bi != null)
        {
            bi.m_MinTime = m_hack_times[m_hackerLevelRequired] * m_HackTimeMultiplier;
            bi.m_MaxTime = bi.m_MinTime;
        }
    }

    public void InteractionLogic(AIEntity aie)
    {
        UIEntityInterface uiEi = aie.GetComponent<UIEntityInterface>();
        if (uiEi != null)
        {
            BasicInteractable bi = GetComponent<BasicInteractable>();
            if (bi != null)
            {
                // Shows the time left on the hacking agent's UI, as 1 minus the progress.
                uiEi.SetTimer(1.0f - bi.GetTimerPercentage(aie), TimerIcons.Hacking);
            }
        }
    }

    public void InteractionEnd(AIEntity aie)
    {
		m_HackingSound.Stop (false);
        if (null != m_HackingAudioComplete)
        {
            SECTR_AudioSystem.Play(m_HackingAudioComplete, transform.position, false);
        }

        UIEntityInterface uiEi = aie.GetComponent<UIEntityInterface>();
        if (uiEi != null)
        {
            uiEi.ClearTimer();
        }
        // Completion only sends the hacked request, and the local state changes when DoSetState is
        // applied.
        SetState(HackableState.hacked);
    }

    public void InteractionCancel(AIEntity aie)
    {
		m_HackingSound.Stop (false);
        if (null != m_HackingAudioCancel)
        {
            m_HackingSound = SECTR_AudioSystem.Play(m_HackingAudioCancel, transform.position, false);
        }
        // Clears the hacker level, so a later hack without a new start uses the base duration.
        m_current_hacking_level = -1;

    }

    public bool ShouldFinishInteraction(AIEntity aie)
    {
        return false;
    }

    public void ApplyNonInteractive()
    {
    }
    #endregion //BasicInteractable Implementation
    #region ITrackerActivityTimerQuery Implementation

    //--------------------------------------------------------------------------------
    public bool HackInProgress()
    {
        // True while a timed hack is still counting down, and this drives the tracker's visibility
        // and icon.
        return IsHacked() && m_timer > 0f;
    }

    //--------------------------------------------------------------------------------
    public Sprite GetActivityTimerIconSprite()
    {
        return HackInProgress() ? Manager.GetUIManager().GetTimerTrackerSprite(TimerIcons.HackDepleting) : null;
    }

    //--------------------------------------------------------------------------------
    public float GetActivityProgress()
    {
        // Fraction of hack time left, or 0 when no timed hack is active.
        return m_HackedTime > 0f
            ? m_timer / m_HackedTime
            : 0f;
    }

    //--------------------------------------------------------------------------------
    public bool ShouldTrackerBeVisible()
    {
        return HackInProgress();
    }

    //--------------------------------------------------------------------------------
    public bool ShowAndFadeTrackerOnMouseOver()
    {
        return false;
    }

    //--------------------------------------------------------------------------------
    public bool ShowAndFadeTrackerOnStatusChange()
    {
        return false;
    }

    //--------------------------------------------------------------------------------
    public bool ShowAndFadeTrackerOnAiEvent(AIEventNotification aiEvent)
    {
        return false;
    }

    //--------------------------------------------------------------------------------
    public bool HideTracker()
    {
        return false;
    }
    #endregion //ITrackerActivityTimerQuery Implementation

    #region ITrackerIconQuery Implementation
    //--------------------------------------------------------------------------------
    public UnityEngine.Sprite GetTrackerIconSprite()
    {
        if (IsHacked())
        {
            return Manager.GetUIManager().GetTrackerSprite(TrackerIcons.Hacked);
        }

        return null;
    }

    //--------------------------------------------------------------------------------
    public UnityEngine.Color GetTrackerIconColor()
    {
        return UnityEngine.Color.white;
    }

    //--------------------------------------------------------------------------------
    public UnityEngine.Color GetTrackerIconBackgroundColor()
    {
        return UnityEngine.Color.clear;
    }

    //--------------------------------------------------------------------------------
    public bool GetTrackerShowCarryingItems()
    {
        return false;
    }
    #endregion //ITrackerIconQuery Implementation
    #region IInfoQuery Implementation

    //--------------------------------------------------------------------------------
    public string GetDescription()
    {
        string entry = string.Empty;
        if (m_hackerLevelRequired == 0)
        {
            entry += TextManager.GetLoc("INFO_DESC_SECURITY_01");
        }
        else
        {
            entry += TextManager.GetLoc("INFO_DESC_SECURITY_02");
        }

        return entry;
    }

    //--------------------------------------------------------------------------------
    public string GetSummary()
    {
        string entry = string.Empty;
        if (m_hackerLevelRequired > 0)
        {
            entry += string.Format(TextManager.GetLoc("INFO_SUMMARY_SECURITY_01") + "\n",
                m_hackerLevelRequired,
                IsHacked()
                    ? TextManager.GetLoc("INFO_SUMMARY_SECURITY_HACKED")
                    : TextManager.GetLoc("INFO_SUMMARY_SECURITY_NOT_HACKED"));
        }

        entry += GetRemainHackedText();

        return entry;
    }

    private string GetRemainHackedText()
    {
        // A negative base time is shown as indefinite, a positive one as seconds, and zero adds
        // nothing.
        if (m_TimeToRemainHacked < 0)
        {
            return String.Format("\n" + TextManager.GetLoc("INFO_DESC_SECURITY_INDEFINITELY") + "\n");
        }
        if (m_TimeToRemainHacked > 0)
        {
            return String.Format("\n" + TextManager.GetLoc("INFO_DESC_SECURITY_03"), m_TimeToRemainHacked) + "\n";
        }

        return string.Empty;
    }

    //--------------------------------------------------------------------------------
    public int GetOrderOffset()
    {
        return 0;
    }
    #endregion IInfoQuery Implementation
    #region BI_ChanceToFail Implementation
    public float GetChanceToFail(AIEntity aie, float baseChanceToFail)
    {
        // The checks run in this order: no requirement never fails, mechs always fail, and
        // hijacked agents fail 99% of the time.
        if (m_hackerLevelRequired == 0)
        {
            return 0.0f;
        }

        if (aie.IsMech())
        {
            return 1.0f;
        }

        if (aie.Hijacked)
        {
            return HijackedChanceToFail;
        }

        // For agents below the requirement, the failure chance grows with the required level and
        // shrinks with the agent's level. For example, requirement 3 and agent level 1 give
        // lerp(0.55, 0.85, 0.6) = 0.73 minus lerp(0, 0.3, 0.2) = 0.06, which is 0.67.
        float minChanceToFail = Mathf.Clamp01(Mathf.Lerp(m_MinChanceToFail, m_MaxChanceToFail, Mathf.Clamp01(m_hackerLevelRequired / 5.0f)));
        float minChanceToFailOffset = Mathf.Clamp01(Mathf.Lerp(0.0f, m_MaxChanceToFailSkillOffset, Mathf.Clamp01(aie.GetHackerLevel() / 5.0f)));
        bool passesLevelCheck = PassesHackerLevelCheck(aie);
        return passesLevelCheck ? 0.0f : Mathf.Clamp01(minChanceToFail - minChanceToFailOffset);
    }

    public void OnBIFail(AIEntity aie)
    {
    }

    public bool Fail(AIEntity aie, float baseChanceToFail)
    {
        float failProbability = aie.m_RandomFailValue;
        if (DebugOptions.ms_DebugNetEnabled)
        {
            Debug.Log(aie + " Check Fail Probability fail " + failProbability + " chance " + GetChanceToFail(aie, baseChanceToFail));
        }

        // Uses the agent's stored random value instead of a new roll, and fails when that value is
        // below the chance.
        return failProbability < GetChanceToFail(aie, baseChanceToFail);
    }
    #endregion BI_ChanceToFail Implementation

    #region BI_XP Implementation

    //--------------------------------------------------------------------------------
    public float GetXPMultiplier(AIEntity aie)
    {
        // XP grows by 25% for each required level. For example, level 3 gives 1.25³ ≈ 1.95, and
        // level 0 gives 1.
        return Mathf.Max(1.0f, Mathf.Pow(1.25f, m_hackerLevelRequired));
    }
    #endregion BI_XP Implementation

    public string GetToolTipText(GameObject go)
    {
        List<AgentAI> agents = Manager.GetInputControl().GetSelectedAgents();
        // Nothing is selected, or the object is already hacked at a level above zero, and both
        // give an empty tooltip.
        if (agents.Count > 0)
        {
            if (m_hackerLevelRequired == 0)
            {
                // Each custom tooltip key falls back to the built-in key when left empty.
                return TextManager.GetLoc(m_Level0HackTooltip.Length > 0 ? m_Level0HackTooltip : "TIP_INTERACT");
            }

            if (!IsHacked())
            {
                bool canInteract = false;
                bool containsHacker = false;
                // The loop stops at the first agent that meets the level. The message order is:
                // can hack, then level required when a Hacker-class agent is selected, then select
                // a hacker.
                for (int ii = 0; ii < agents.Count && canInteract == false; ++ii)
                {
                    if (agents[ii].GetHackerLevel() >= m_hackerLevelRequired)
                    {
                        canInteract = true;
                    }

                    if (agents[ii].GetClass() == AgentAI.AgentClass.Hacker)
                    {
                        containsHacker = true;
                    }
                }

                if (canInteract)
                {
                    return TextManager.GetLoc(m_HackTooltip.Length > 0 ? m_HackTooltip : "TIP_HACK_TERMINAL");
                }

                if (containsHacker)
                {
                    return String.Format(TextManager.GetLoc(
                        m_LevelRequiredTooltip.Length > 0 ? m_LevelRequiredTooltip : "TIP_HACKER_LEVEL_REQUIRED"),
                        m_hackerLevelRequired);
                }

                return TextManager.GetLoc(m_NotSelectedTooltip.Length > 0 ? m_NotSelectedTooltip : "TIP_SELECT_HACKER_TO_HACK");
            }
        }

        return string.Empty;
    }
}
