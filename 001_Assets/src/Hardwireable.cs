/*
 * Lets agents hardwire an object. As an interaction extension it sets the interaction time, the
 * failure chance and the XP multiplier from the required skill level, and it requests a toggle of
 * the hardwired state when the interaction ends. The request goes through NetworkGameManager. The
 * local flag changes only in DoSetHardwired, which notifies the IHardwireListeners collected in
 * Start from m_HardwireableObjects. A static list of all instances supports broadcasting the
 * states. IndicatorSequence loops neon lights to show the required level.
 */
using UnityEngine;
using System.Collections.Generic;
using Assets.Scripts.ui;

public class Hardwireable : MonoBehaviour, BI_ChanceToFail.IChanceToFail, BI_XP.IBI_XP, BasicInteractable.IBasicInteractableExtension, IToolTipQuery
{
    private bool m_IsHardwired = false;

    /// <summary>
    /// The range 1 to 4 matches the divisions by 4 in GetChanceToFail and the number of levels the
    /// indicators count.
    /// </summary>
    [Range(1, 4)]
    public int m_SkillLevelRequired = 1;

    public NeonLight[] m_LevelIndicators;
    IndicatorSequence m_IndicatorSequence;

    List<IHardwireListeners> m_Listeners = new List<IHardwireListeners>();

    public interface IHardwireListeners
    {
        void UpdateHardwired(bool isHardwired);
        void AssignHardwireable(Hardwireable h);
    }

    public UnityEngine.Transform[] m_HardwireableObjects;

    UID m_UID;

    /// <summary>
    /// Static and shared by every instance. It is filled in Awake and emptied in OnDestroy.
    /// </summary>
    static List<Hardwireable> m_Hardwireables = new List<Hardwireable>();

    void Start()
    {
        if (m_HardwireableObjects != null)
        {
            foreach (UnityEngine.Transform hardwireableObject in m_HardwireableObjects)
            {
                if (hardwireableObject == null)
                {
                    Debug.LogError("Hardwireable object is null on: " + name, transform);
                    continue;
                }
                // Each listener is first given this component, then stored to receive later state
                // changes.
                IHardwireListeners[] listeners = hardwireableObject.gameObject.GetInterfaces<IHardwireListeners>();
                for (int i = 0; i < listeners.Length; i++)
                {
                    listeners[i].AssignHardwireable(this);
                }
                m_Listeners.AddRange(listeners);
            }
        }
        // Built in Start and advanced every frame by Update.
        m_IndicatorSequence = new IndicatorSequence(m_LevelIndicators, m_SkillLevelRequired);
    }

    void Awake()
    {
        m_UID = GetComponent<UID>();
        SaveGame.OnReset += OnReset;
        m_Hardwireables.Add(this);
    }

    void OnDestroy()
    {
        SaveGame.OnReset -= OnReset;
        m_Hardwireables.Remove(this);
    }

    /// <summary>
    /// Only the first reset pass acts. It clears the hardwired state locally, without going through
    /// the network.
    /// </summary>
    void OnReset(int pass, bool lastPass)
    {
        if(pass == 0)
        {
            HardwireReset();
            m_TimeMultiplier = 0f;
        }
    }

    public void Update()
    {
        m_IndicatorSequence.Logic();
    }

    public bool IsHardwired
    {
        get
        {
            return m_IsHardwired;
        }
    }

    /// <summary>
    /// Requests the opposite of the current state. The flag itself changes only when DoSetHardwired
    /// is called.
    /// </summary>
    public void HardwireComplete()
    {
        SetHardwired(!m_IsHardwired);
    }

    /// <summary>
    /// Only instances that are currently hardwired are sent.
    /// </summary>
    public static void NetworkBroadcastHardwireableStates()
    {
        foreach( Hardwireable hardwireable in m_Hardwireables)
        {
            if (hardwireable.IsHardwired)
            {
                NetworkGameManager.Get().SetHardwireableState(hardwireable.m_UID.GetSUID(), hardwireable.IsHardwired);
            }
        }
    }

    private void SetHardwired(bool hardwired)
    {
        // Without a NetworkGameManager or a UID component, the request is dropped.
        if (NetworkGameManager.Get() != null && m_UID != null)
        {
            NetworkGameManager.Get().SetHardwireableState(m_UID.GetSUID(), hardwired);
        }
    }

    public void DoSetHardwired(bool hardwired)
    {
        m_IsHardwired = hardwired;
        AlertListeners();            
    }

    public void HardwireReset()
    {
        DoSetHardwired(false);
    }

    private void AlertListeners()
    {
        foreach (IHardwireListeners listener in m_Listeners)
        {
            listener.UpdateHardwired(IsHardwired);
        }
    }

    private bool IsForcingAction(AIEntity aie)
    {
        return aie.m_IsControllable && Manager.GetInputControl().IsForcingAction();
    }

    /// <summary>
    /// Mechs can never hardwire. Others can if their level meets m_SkillLevelRequired, or if the
    /// agent is controllable and the input is forcing the action.
    /// </summary>
    public bool IsInteractable(AIEntity aie) 
    { 
        if (aie.IsMech()) 
        { 
            return false; 
        } 
        return PassesHardwireLevelCheck(aie) || IsForcingAction(aie); 
    }

    float m_MinChanceToFail = 0.4f; // This is the fail chance for players when the skill equals m_MinSkillLevel
    float m_MaxChanceToFail = 0.85f; // this is the fail chance for players when the skill is zero.
    float m_MaxChanceToFailSkillOffset = 0.27f; // this is the max adjustment to the fail rate for a players skill.
    float m_TimeMultiplier = 1f;

    /// <summary>
    /// Sets a fixed duration: 9 seconds for controllable agents and 27 for others, scaled by the
    /// agent's HardwireTimeMultiplier. A multiplier of 0.8 gives 7.2 seconds for a controllable
    /// agent.
    /// </summary>
    public void InteractionStart(AIEntity aie)
    {
        float multiplier =1f;

        Modifiers partyMember = aie.GetComponent<Modifiers>();
        if (partyMember != null)
        {
            multiplier *= partyMember.GetModifier(ModifierType.HardwireTimeMultiplier);
        }

        m_TimeMultiplier = multiplier;

        BasicInteractable basic = GetComponent<BasicInteractable>();
        if (basic != null)
        {
            if (aie.m_IsControllable)
            {
                basic.m_MinTime = 9f * m_TimeMultiplier;
                basic.m_MaxTime = basic.m_MinTime;
            }
            else
            {
                basic.m_MinTime = 27f * m_TimeMultiplier;
                basic.m_MaxTime = basic.m_MinTime;
            }
        }
    }
    public void InteractionLogic(AIEntity aie) { }

    public void InteractionEnd(AIEntity aie) 
    {
        // Change the state of the hardwired object.
        HardwireComplete();
    }

    public void InteractionCancel(AIEntity aie) { }

    public bool ShouldFinishInteraction(AIEntity aie) { return false; }

    public void ApplyNonInteractive() { }

    /// <summary>
    /// Mechs always fail, non-controllable agents fail 5% of the time and qualified agents never
    /// fail. For a controllable agent below the required level (required 3, own level 1),
    /// generalFail is Lerp(0.4, 0.85, 0.75) = 0.7375 and agentOffset is Lerp(0, 0.27, 0.25) =
    /// 0.0675, giving 0.67. baseChanceToFail is not used.
    /// </summary>
    public float GetChanceToFail(AIEntity aie, float baseChanceToFail)
    {
        if (aie.IsMech())
        {
            return 1f;
        }
        if (!aie.m_IsControllable)
        {
            return 0.05f;
        }

        float generalFail = Mathf.Clamp01(Mathf.Lerp(m_MinChanceToFail, m_MaxChanceToFail, Mathf.Clamp01(((float)m_SkillLevelRequired) / 4f)));
        // Additional chance to fail for players who don't have skill in the technical category.
        float agentOffset = Mathf.Clamp01(Mathf.Lerp(0f, m_MaxChanceToFailSkillOffset, Mathf.Clamp01(((float)aie.GetHardwireLevel()) / 4f)));

        return PassesHardwireLevelCheck(aie)? 0f:Mathf.Clamp01(generalFail - agentOffset);
    }

    /// <summary>
    /// Compares against the agent's stored m_RandomFailValue rather than a fresh roll, so one value
    /// decides the outcome.
    /// </summary>
    public bool Fail(AIEntity aie, float baseChanceToFail)
    {
        float failValue = aie.m_RandomFailValue;
        if (DebugOptions.ms_DebugNetEnabled)
        {
            Debug.Log(aie + " Hardwireable: Check Fail Probability fail " + failValue + " chance " + GetChanceToFail(aie, baseChanceToFail));
        }
        return failValue < GetChanceToFail(aie, baseChanceToFail);
    }

    bool PassesHardwireLevelCheck(AIEntity aie)
    {
        int level = aie.GetHardwireLevel();
        return (level >= m_SkillLevelRequired);
    }

    /// <summary>
    /// Grows 1.25 times per required level: level 2 gives 1.5625 and level 4 about 2.44. The floor
    /// of 1 matters only at level 0 or below.
    /// </summary>
    public float GetXPMultiplier(AIEntity aie)
    {
        return Mathf.Max(1f, Mathf.Pow(1.25f, (float)m_SkillLevelRequired));
    }

    /// <summary>
    /// Returns nothing if no agent is selected or if any selected agent qualifies. Otherwise it
    /// shows the force hint if any agent can force the action, then the too-low-level text if any
    /// agent has some skill, and otherwise the no-skill text.
    /// </summary>
    public string GetToolTipText(GameObject go)
    {
        List<AgentAI> agents = Manager.GetInputControl().GetSelectedAgents();
        if (agents.Count == 0)
        {
            return string.Empty;
        }

        int maxLevel = 0;
        bool forcingPossible = false;
        foreach (var agent in agents)
        {
            if (PassesHardwireLevelCheck(agent))
            {
                return string.Empty;
            }

            if (IsForcingAction(agent))
            {
                forcingPossible = true;
            }

            maxLevel = System.Math.Max(maxLevel, agent.GetHardwireLevel());
        }

        if (forcingPossible)
        {
            return TextManager.GetLoc("SKILL_HARDWIRE_FORCE");
        }

        if (maxLevel != 0)
        {
            return string.Format(TextManager.GetLoc("SKILL_HARDWIRE_FAIL_LEVEL_TOO_LOW"), m_SkillLevelRequired);
        }
        else
        {
            return TextManager.GetLoc("SKILL_HARDWIRE_FAIL_NOSKILL");
        }

    }
}

/// <summary>
/// Loops three states: off (all dark for 0.3 s), lightingUp (one more light every 0.2 s) and on
/// (m_Max lights for 1.8 s). With m_Max 3, lights 1 and 2 turn on 0.2 s apart, and 0.2 s later the
/// state switches to on with 3 lit. It starts in on, so the lights keep their initial look for the
/// first 1.8 s.
/// </summary>
public class IndicatorSequence
{
    private enum SequenceState
    {
        off,
        lightingUp,
        on,
    }

    public NeonLight[] m_LevelIndicators; // 0 is off.
    float m_Timer = 0f;
    int m_Max;
    int m_Current;
    float m_OnTime = 1.8f;
    float m_OffTime = 0.3f;
    float m_LightupTime = 0.2f;

    SequenceState m_State = SequenceState.on;

    public IndicatorSequence(NeonLight[] _LevelIndicators, int max)
    {
        m_LevelIndicators = _LevelIndicators;
        m_Max = max;
    }

    public void Logic()
    {
        m_Timer += Time.deltaTime;

        switch (m_State)
        {
            case SequenceState.off:
                if (m_Timer >= m_OffTime)
                {
                    SetState(SequenceState.lightingUp);
                }
                break;
            case SequenceState.lightingUp:
                if (m_Timer >= m_LightupTime)
                {
                    // With m_Max 1, the first step reaches the maximum at once and switches
                    // straight to on.
                    ++m_Current;
                    if (m_Current >= m_Max)
                    {
                        SetState(SequenceState.on);
                    }
                    else
                    {
                        SetLevelIndicators(m_Current);
                        m_Timer = 0f;
                    }
                }
                break;
            case SequenceState.on:
                if (m_Timer >= m_OnTime)
                {
                    SetState(SequenceState.off);
                }
                break;
        }
    }

    void SetState(SequenceState s)
    {
        m_State = s;
        m_Timer = 0f;
        switch (m_State)
        {
            case SequenceState.off:
                SetLevelIndicators(0);
                break;
            case SequenceState.lightingUp:
                m_Current = 0;
                SetLevelIndicators(m_Current);
                break;
            case SequenceState.on:
                SetLevelIndicators(m_Max);
                break;
        }
    }

    /// <summary>
    /// Turns on the first level indicators and switches the rest off. A level past the array length
    /// lights them all.
    /// </summary>
    void SetLevelIndicators(int level)
    {
        if (m_LevelIndicators != null)
        {
            for (int i = 0; i < m_LevelIndicators.Length; ++i)
            {
                m_LevelIndicators[i].Activate(i < level);
            }
        }
    }
}
