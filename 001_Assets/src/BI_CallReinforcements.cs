/*
 * Turns a failed interaction into a delayed call for reinforcements, shown by a timer tracker.
 * When the required BI_ChanceToFail raises OnBIFail, the entity is stored and a countdown is
 * registered for logic callbacks. After m_TimeToCall seconds, squads are requested and the
 * entity's wanted status is updated, and the tracker stays visible for m_TimeToLeaveIconOn more
 * seconds. Each tick marks the tracker dirty.
 */
using System;
using Assets.Scripts.ui.Tracker;
using UnityEngine;


[RequireComponent(typeof(BI_ChanceToFail))]
public class BI_CallReinforcements : MonoBehaviour, ICallback, ITrackerActivityTimerQuery
{
    private GroupID m_Group;

    public float m_ThreatMultiplier = 2.0f;
    private float m_Timer;
    private float m_TimeToCall = 1.0f;
    private float m_TimeToLeaveIconOn = 7.0f;

    private AIEntity m_ReinforcementsTarget;
    private bool m_HasCalledReinforcements;

    public event EventHandler TrackerDirty;

    private void Awake()
    {
        GetComponent<BI_ChanceToFail>().OnBIFail += OnBIFail;
    }

    private void Start()
    {
        // The responding group is the tile's owner if it is hostile to Resistance; otherwise it is
        // Corporate.
        m_Group = TileMap.Get().GetGroup(transform.position);
        if (!FactionManager.Get().IsEnemy(m_Group, GroupID.Resistance)) 
            m_Group = GroupID.Corporate;
    }

    private void OnBIFail(AIEntity aie, BI_ChanceToFail.IChanceToFail cause) 
    {
        StartCallReinforcements(aie);
    }

    private void StartCallReinforcements(AIEntity aie)
    {
        m_ReinforcementsTarget = aie;
        m_HasCalledReinforcements = false;
        // Example: 1 + 7 = 8 seconds, and squads are called when the timer reaches 7. A second
        // failure while counting restarts the timer and replaces the target.
        m_Timer = m_TimeToCall + m_TimeToLeaveIconOn;
        SetDirty();
        CallbackManager.AddLogicCallback(this);
    }

    public void Logic()
    {
        SetDirty();
        m_Timer -= Time.deltaTime;
        if (m_Timer <= m_TimeToLeaveIconOn && !m_HasCalledReinforcements)
        {
            m_HasCalledReinforcements = true;
            SquadManager.Get().RequestSquadsToLocation(transform.position, 0.90f, 30.0f, m_ReinforcementsTarget.GetThreat() * m_ThreatMultiplier, m_Group, true, true);
            FactionManager.Get().UpdateWanted(m_ReinforcementsTarget.m_UID, m_Group, m_ReinforcementsTarget.transform.position, 0.2f, 1f, true);
            m_ReinforcementsTarget = null;
        }
        if (m_Timer <= 0.0f)
        {
            CallbackManager.RemoveLogicCallback(this);
        }
    }

    public Sprite GetActivityTimerIconSprite()
    {
        return (m_Timer > 0.0f)? Manager.GetUIManager().GetTimerTrackerSprite(TimerIcons.CallingReinforcements): null;
    }

    public float GetActivityProgress()
    {
        // Elapsed seconds, clamped: at timer 7.5 this gives 8 - 7.5 = 0.5. It spans the call delay
        // only because m_TimeToCall is 1 and there is no division.
        return Mathf.Clamp01((m_TimeToLeaveIconOn + m_TimeToCall - m_Timer));
    }

    private void SetDirty()
    {
        if (TrackerDirty != null)
        {
            TrackerDirty(this, null);
        }
    }
    public bool ShouldTrackerBeVisible()
    {
        return m_Timer > 0.0f;
    }

    public bool ShowAndFadeTrackerOnMouseOver()
    {
        return true;
    }

    public bool ShowAndFadeTrackerOnStatusChange()
    {
        return false;
    }

    public bool ShowAndFadeTrackerOnAiEvent(AIEventNotification aiEvent)
    {
        return false;
    }

    public bool HideTracker()
    {
        return false;
    }

    public void Callback() {}

    public bool IsDestroyed()
    {
        if (this == null)
        {
            return true;
        }

        return false;
    }
}
