/*
 * Runs up to a target entity and, once close enough, holds a timed hijack on it, stunning the
 * target and showing a progress timer. OnPush subscribes to the target's Killed, Bribed and
 * Despawn events and pushes a GoToTransform child if the owner is out of range. Update waits for
 * IsReadyToHijack, starts the hijack once, advances m_Timer each frame and records success when
 * the timer reaches m_Time. A stop request sets m_WantToStop, and Update then ends the state as
 * soon as no StateBasicInteraction child remains. DoPop undoes the animation, suspicion,
 * modifiers, flag and task importance, and passes the delegate the target on success or null
 * otherwise.
 */
using UnityEngine;
using UnityEngine.Networking;

public class StateHijack : State
{
    /// <summary>
    /// Elapsed seconds of the hijack and the required duration; progress is m_Timer / m_Time,
    /// clamped to 0..1.
    /// </summary>
    float m_Timer;
    float m_Time;
    Transform m_Target;
    AIEntity m_TargetAientity;
    Modifiers m_TargetModifiers;
    float m_Range;
    AbilityHijack.TargetHijackedDelegate m_HijackDelegate;
    GoToTransform m_GotoTransform;
    /// <summary>
    /// Set once the hijack starts; it selects the timer branch in Update and the suspicion removal
    /// in DoPop.
    /// </summary>
    bool m_Hijacking = false;
    Modifiers m_MyModifiers;
    bool m_HijackWasSuccessful = false;
    /// <summary>
    /// The target's task importance, saved when the hijack starts and restored in DoPop.
    /// </summary>
    float m_TargetAPWas;

    SECTR_AudioCueInstance m_Sfx;
    SECTR_AudioCue m_TimerLoopCue;
    SECTR_AudioCueInstance m_TimerLoopCueInstance;

    /// <summary>
    /// Stop request; Update returns false once no StateBasicInteraction child is present.
    /// </summary>
    bool m_WantToStop = false;

    /// <summary>
    /// Set through ServerStartsHijack with the server's positions for both entities, which the
    /// client then snaps to.
    /// </summary>
    bool m_ServerStartedHijack = false;
    Vector3 m_OwnerPos, m_TargetPos;

    public StateHijack(Transform _owner, Transform _target, float _range, float _time, AbilityHijack.TargetHijackedDelegate _delegate, SECTR_AudioCue _TimerSFX) : base(_owner)
    {
        m_TimerLoopCue = _TimerSFX;
        m_Layer = StateLayer.MOVEMENT;
        m_MyModifiers = _owner.GetComponent<Modifiers>();
        m_Target = _target;
        m_TargetAientity = _target.GetComponent<AIEntity>();
        m_TargetModifiers = _target.GetComponent<Modifiers>();
        m_Range = _range;
        m_HijackDelegate = _delegate;
        m_Timer = 0;
        m_Time = _time;
    }

    /// <summary>
    /// Being replaced counts as failure: the delegate receives null, the state stops, and the
    /// owner's locomotion stops.
    /// </summary>
    public override void OnReplaced(State _state)
    {
        Log("StateHijack replaced by state " + _state);
        m_HijackDelegate(null);
        ForceStop(false);
        m_AIEntity.m_Locomotion.Stop(true);
    }

    public override void OnPush()
    {
        // These three subscriptions are matched one for one by the unregistrations in DoPop.
        m_TargetAientity.RegisterEventCallback(AIEventNotification.Killed, AIEntityEventCallback);
        m_TargetAientity.RegisterEventCallback(AIEventNotification.Bribed, AIEntityEventCallback);
        m_TargetAientity.RegisterEventCallback(AIEventNotification.Despawn, AIEntityEventCallback);
        if (!IsInRange())
        {
            PushGoTo();
        }
    }

    void AIEntityEventCallback(AIEntity _target, AIEventNotification _event)
    {
        // Each of the three events clears success and requests a stop, even after the timer
        // completed, so DoPop then reports null.
        switch (_event)
        {
            case AIEventNotification.Killed:
            case AIEventNotification.Bribed:
            case AIEventNotification.Despawn:
                m_HijackWasSuccessful = false;
                m_WantToStop = true;
                break;
        }
    }

    protected override void DoPop()
    {
        if (m_Hijacking)
        {
            // Undoes the +80 added when the hijack started, and only if it did start.
            m_AIEntity.OffsetBaseSuspicion(-80.0f);
        }
        m_TimerLoopCueInstance.Stop();
        m_TargetAientity.UnRegisterEventCallback(AIEventNotification.Killed, AIEntityEventCallback);
        m_TargetAientity.UnRegisterEventCallback(AIEventNotification.Bribed, AIEntityEventCallback);
        m_TargetAientity.UnRegisterEventCallback(AIEventNotification.Despawn, AIEntityEventCallback);
        m_AIEntity.SetAnimValue(AIEntity.m_APPDAInteract, false, false);
        UIEntityInterface uiEntInter = m_AIEntity.GetComponent<UIEntityInterface>();
        uiEntInter.ClearTimer();
        // The target on success, null otherwise.
        m_HijackDelegate(m_HijackWasSuccessful ? m_Target : null);
        m_TargetAientity.m_Flags &= ~EntityFlags.BeingHijacked;
        if (m_TargetAientity != null)
        {
            m_TargetAientity.SetAnimValue(AIEntity.m_APStunned, false, false);
            m_Sfx.Stop();
            m_TargetAientity.m_CurrentTaskImportance = m_TargetAPWas;
        }
        if (m_TargetModifiers != null)
        {
            m_TargetModifiers.RemoveModifier(ModifierType.BeingHijacked, m_AIEntity.m_UID.GetID());
        }
        if (m_MyModifiers != null)
        {
            if (DebugOptions.ms_DebugEnabled)
            {
                Log(" RemoveModifier:ModifierType.IsHijacking");
            }
            m_MyModifiers.RemoveModifier(ModifierType.IsHijacking, m_AIEntity.m_UID.GetID());
        }
    }

    public override bool OnResume(State _state)
    {
        return true;
    }

    /// <summary>
    /// Straight-line distance including height, strictly below m_Range.
    /// </summary>
    bool IsInRange()
    {
        float dist = 0f;
            dist = (m_Owner.position - m_Target.position).magnitude;
        return dist < m_Range;
    }

    void PushGoTo()
    {
        // Follows the target's transform using m_Range, running.
        m_GotoTransform = new GoToTransform(m_Owner, m_AIEntity.m_Locomotion, m_Target, m_Range, 2.0f, Vector3.zero, MoveType.RUN, false, false, 0f);
        AddChild(m_GotoTransform);
    }

	bool	IsReadyToHijack(){
        // Not ready while a basic interaction child runs or while either side ignores input.
        if( IsUsingBI() || m_AIEntity.m_IgnoreInput || m_AIEntity.m_IsIgnoringInput )
			return false;

        AIEntity ai = m_Target.GetComponent<AIEntity>();
        if (ai != null)
        {
            if (ai.m_IgnoreInput || ai.m_IsIgnoringInput)
                return false;
        }

        // Client
        if (!NetworkServer.active)
        {
            // A client waits for the server's go-ahead, then warps and stops both entities at the
            // server's positions and cancels any goto child, so both sides start from the same
            // placement.
            if(m_ServerStartedHijack && ai != null)
            {
                if (DebugOptions.ms_DebugEnabled)
                {
                    Log(" Client hijack IsReadyToHijack is true");
                }
                m_AIEntity.m_Locomotion.Warp(m_OwnerPos);
                m_AIEntity.m_Locomotion.Stop(true);
                m_Owner.position = m_OwnerPos;
                ai.m_Locomotion.Warp(m_TargetPos);
                ai.m_Locomotion.Stop(true);
                m_Target.position = m_TargetPos;
                GoToTransform getTrans = FindChild(typeof(GoToTransform)) as GoToTransform;
                if (getTrans != null)
                {
                    getTrans.ForceStop( false );
                }
                return true;
            }
            return false;
        }

        // Server
        Vector3 deltaPos = m_Target.transform.position - m_AIEntity.transform.position;
        // Height is ignored when the vertical gap is under 4 units, while larger gaps count in
        // full. For example a delta of (3, 2, 0) with stopping distance 0.5 and range 3 gives 3 <
        // 3.5, so the owner is ready. A distance of exactly 0 is never ready.
        if (Mathf.Abs(deltaPos.y) < 4.0f)
        {
			deltaPos.y = 0;
        }
        float dist = deltaPos.magnitude; 
        return dist > 0f && dist < m_AIEntity.m_Locomotion.GetStoppingDistance() + m_Range;
    }

    public override bool Update()
    {
        if (m_WantToStop)
        {
            // While stopping, the state stays alive only as long as a basic interaction child
            // exists.
            return IsUsingBI();
        }

        if (m_AIEntity.IsJammed)
        {
            m_WantToStop = true;
            return true;
        }

        if (m_Hijacking)
        {
            // The timer pauses during a basic interaction.
            if (IsUsingBI())
            {
                return true;
            }
            m_Timer += Time.deltaTime;

            // For example m_Time 4 and m_Timer 2 give 0.5 on the UI timer.
            float normTime = Mathf.Clamp01(m_Timer / m_Time);
            UIEntityInterface uiEntInter = m_AIEntity.GetComponent<UIEntityInterface>();
            uiEntInter.SetTimer(normTime, TimerIcons.Hijacking);
            if (DebugOptions.ms_DebugEnabled)
            {
                Log(" Hijacking timer " + normTime);
            }
            // At completion, success is recorded and the stun, sound and both modifiers are
            // released immediately; DoPop repeats these releases when the state pops.
            if (normTime >= 1.0f)
            {
                Hijack();

                if (m_TargetAientity != null)
                {
                    m_TargetAientity.SetAnimValue(AIEntity.m_APStunned, false, false);
                }
                m_Sfx.Stop();
                if (m_TargetModifiers != null)
                {
                    m_TargetModifiers.RemoveModifier(ModifierType.BeingHijacked, m_AIEntity.m_UID.GetID());
                }
                if (m_MyModifiers != null)
                {
                    if (DebugOptions.ms_DebugEnabled)
                    {
                        Log(" RemoveModifier:ModifierType.IsHijacking");
                    }
                    m_MyModifiers.RemoveModifier(ModifierType.IsHijacking, m_AIEntity.m_UID.GetID());
                }
                m_WantToStop = true;
                return true;
            }
            return true;
        }


        if (IsReadyToHijack())
        {
            if (m_Hijacking)
            {
                GoToTransform getTrans = FindChild(typeof(GoToTransform)) as GoToTransform;
                if (getTrans != null)
                {
                    getTrans.ForceStop( false );
                }
            }
            else
            {

                if (NetworkServer.active)
                {
                    // Clients receive both positions for their own IsReadyToHijack snap.
                    m_AIEntity.CallRpcStartHijacking(m_Owner.position, m_Target.position);
                }

                m_TimerLoopCueInstance = SECTR_AudioSystem.Play(m_TimerLoopCue, m_Owner.position, true);
                m_Hijacking = true;
                // Raised for the length of the hijack; DoPop removes it.
                m_AIEntity.OffsetBaseSuspicion(80.0f);
                m_TargetAientity.ClearCommands( false );
                m_AIEntity.SetAnimValue(AIEntity.m_APPDAInteract, true, false );
                if(m_TargetAientity != null)
                {
                    if(m_TargetAientity.IsHuman())
                    {
                        // Only human targets get a pain loop, chosen by the wardrobe's sex.
                        if(m_TargetAientity.m_Wardrobe.m_Sex == WardrobeManager.Sex.Male)
                        {
                            m_Sfx = SECTR_AudioSystem.Play(AudioManager.Get().m_StunnedPainMale, m_TargetAientity.transform.position, true);
                        }
                        else
                        {
                            m_Sfx = SECTR_AudioSystem.Play(AudioManager.Get().m_StunnedPainFeMale, m_TargetAientity.transform.position, true);
                        }
                    }
                    m_TargetAientity.SetAnimValue(AIEntity.m_APStunned, true, false);
                    m_TargetAientity.SetAnimTrigger(AIEntity.m_APStunnedTrigger, false);
                    // Clearing patrol-wait and guard makes the stunned target drop its idle guard
                    // or patrol pose.
                    m_TargetAientity.SetAnimValue( AIEntity.m_APPatrolWait, false, false );
                    m_TargetAientity.SetAnimValue( AIEntity.m_APGuard, false, false );
                }
                m_TargetAientity.m_Flags |= EntityFlags.BeingHijacked;
                // Alerts only the target's own group (bitmask 1 << group) to search around the
                // target within the standard enemy vision range.
                AIWorld.Get().AddMessage(Message.CreateMessage(EventMessageType.ACTION_NEED_TO_INVESTIGATE_AREA, m_TargetAientity.transform, m_TargetAientity.transform.position, AIWorld.ms_StandardEnemyVisionRange, 0.7f, 1 << (int)m_TargetAientity.m_Group));
                m_TargetAPWas = m_TargetAientity.m_CurrentTaskImportance;
                m_TargetAientity.m_CurrentTaskImportance = 2; // hurt so he keeps high priority for the player to get money ( and possible alarms )
                if (m_TargetModifiers != null)
                {
                    // Both modifiers are keyed by the owner's UID so that the later removals match
                    // them.
                    m_TargetModifiers.AddModifier(ModifierType.BeingHijacked, 1f, 0f, (ulong)m_AIEntity.m_UID.GetID());
                }
                if (m_MyModifiers != null)
                {
                    if (DebugOptions.ms_DebugEnabled)
                    {
                        Log(" AddModifier:ModifierType.IsHijacking");
                    }
                    m_MyModifiers.AddModifier(ModifierType.IsHijacking, 1f, 0f, (ulong)m_AIEntity.m_UID.GetID());
                }
                
            }
            //We don't stop any movement here cos the animation is very short
        }
            return true;
    }

    bool    IsUsingBI()
    {
        return FindChild(typeof(StateBasicInteraction)) != null;
    }

    void Hijack()
    {
        m_HijackWasSuccessful = true;
    }
    public override bool HandleMessage(Message _msg)
    {
        // BEEN_SHOT is always reported as handled, whatever the base result; other messages keep
        // the base result.
        bool result = base.HandleMessage(_msg);

        switch (_msg.m_Type)
        {

            case EventMessageType.BEEN_SHOT:
                {
                    result = true;
                    break;
                }
        }

        return result;
    }

    /// <summary>
    /// Records the server's start positions; IsReadyToHijack on a non-server uses them to begin.
    /// </summary>
    internal void ServerStartsHijack(Vector3 _myPos, Vector3 _targetPos)
    {
        if (DebugOptions.ms_DebugEnabled)
        {
            Log(" Server sent hijack pos" + _myPos);
        }
        m_ServerStartedHijack = true;
        m_OwnerPos = _myPos;
        m_TargetPos = _targetPos;
    }
}
