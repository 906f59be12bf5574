/*
 * Stuns an entity on the MOVEMENT layer for a set time. OnPush applies the stun only if this
 * instance has not already stunned the entity and the entity is alive and conscious; otherwise the
 * state force-stops itself. Update counts the timer down and returns false at zero so the stack
 * pops it, and DoPop undoes the flag, input lock, animation values and UI timer. While it is on
 * top, CanPushState lets only Die and StateKnockBack be pushed.
 */
using UnityEngine.Networking;
using UnityEngine;

public class StateStunned : State
{
    float m_StunnedTime;
    float m_Timer = 0;

    bool m_IsStunned = false;

    int m_CoverWas;

    SECTR_AudioCueInstance m_Sfx;

    public StateStunned(Transform _owner, float _time)
        : base(_owner, false, 0f)
    {
        // On the server, the stun duration is sent to clients with this state's m_NID, and the
        // state is marked networked.
        if (NetworkServer.active)
        {
            m_AIEntity.CallRpcIDStateStunned(m_NID, _time);
            m_Networked = true;
        }

        m_Layer = StateLayer.MOVEMENT;

        m_StunnedTime = _time;
    }
    public override bool OnResume(State _state)
    {
        //We can't be resumed. You can only take the place of another state, or be forcebly stopped.
        //We are the most important thing...
        SetTaskImportance(9.999999e+6f);
        return true;
    }

    public override void OnPush()
    {
        if (m_AIEntity.IsHuman())
        {
            // For humans, the cover animation value is saved and zeroed on every push, and DoPop
            // restores it whether or not the stun took effect.
            m_CoverWas = m_AIEntity.GetAnimValueInt(AIEntity.m_APcoverState);
            m_AIEntity.SetAnimValueInt(AIEntity.m_APcoverState, 0);
        }

        if (!m_IsStunned && !m_AIEntity.m_Dead && m_AIEntity.m_Concious) //so you get 1 pushes of this per hit until the timer runs out.
        {
            m_AIEntity.m_Flags |= EntityFlags.Stunned;
            m_IsStunned = true;
            m_Timer = m_StunnedTime;

            m_AIEntity.m_Stack.ClearLayer(StateLayer.UPPERBODY);
            m_AIEntity.SetAnimValue(AIEntity.m_APStunned, true);
            m_AIEntity.SetAnimTrigger(AIEntity.m_APStunnedTrigger);
            SetTaskImportance(9.999999e+6f);

            if (DebugOptions.ms_DebugEnabled)
            {
                Log("StateStunned:Set ignoreinput");
            }
            m_AIEntity.m_IgnoreInput = true;

            if (m_AIEntity.IsHuman())
            {
                if (m_AIEntity.m_Wardrobe.m_Sex == WardrobeManager.Sex.Male)
                {
                    m_Sfx = SECTR_AudioSystem.Play(AudioManager.Get().m_StunnedPainMale, m_Owner.position, true);
                }
                else
                {
                    m_Sfx = SECTR_AudioSystem.Play(AudioManager.Get().m_StunnedPainFeMale, m_Owner.position, true);
                }
            }
        }
        else
        {
            // The entity is already stunned by this instance, dead or unconscious, so the state
            // ends itself without applying anything.
            ForceStop(false);
        }
    }

    protected override void DoPop()
    {
        m_Sfx.Stop();
        if (m_AIEntity.IsHuman())
        {
            m_AIEntity.SetAnimValueInt(AIEntity.m_APcoverState, m_CoverWas);
        }
        if (m_IsStunned)
        {
            m_AIEntity.m_Flags &= ~EntityFlags.Stunned;
            m_AIEntity.m_IgnoreInput = false;
            if (DebugOptions.ms_DebugEnabled)
            {
                Log("StateSTunned DoPop:Clear ignoreinput");
            }
            m_AIEntity.SetAnimValue(AIEntity.m_APStunned, false);
        }
        UIEntityInterface ui = m_AIEntity.GetComponent<UIEntityInterface>();
        if (ui != null)
            ui.ClearTimer();
    }

    public override void OnReplaced(State _state)
    {
        if (!IsReplaceableState(_state))
            Debug.LogWarning("Shouldn't be able to replace this state");
    }

    /// <summary>
    /// Extends only the remaining time; m_StunnedTime stays the same, so the UI fraction can go
    /// above 1 before clamping.
    /// </summary>
    public void AddStun(float stun)
    {
        m_Timer += stun;
    }

    public override bool Update()
    {
        if (DebugOptions.ms_DebugEnabled)
        {
            DEBUG_text.SetText(DebugPage.State, m_Owner, "Stunned timer " + m_Timer, true);
        }
        m_Timer -= Time.deltaTime;
        UpdateTimerTrackerIcon();
        if (m_Timer <= 0f)
        {
            //Remove this state, now the effects are worn off.
            return false;
        }
        return true;
    }

    void UpdateTimerTrackerIcon()
    {
        UIEntityInterface ui = m_AIEntity.GetComponent<UIEntityInterface>();
        if (ui != null)
        {
            // Fraction of the stun left, clamped to 0..1. With a 2 s stun and 1.5 s left it shows
            // 0.75; after AddStun(3) pushes the timer to 4.5, the fraction clamps to 1 and the
            // icon is cleared instead of shown.
            float remainingOfOne = Mathf.Clamp01(m_Timer / m_StunnedTime);
            if (remainingOfOne <= 0f || remainingOfOne >= 1f)
                ui.ClearTimer();
            else
                ui.SetTimer(remainingOfOne, TimerIcons.Stunned);
        }
    }

    public override bool CanPushState(State s)
    {
        return IsReplaceableState(s);
    }
    bool IsReplaceableState(State s)
    {
        return s is Die || s is StateKnockBack;
    }
}
