/*
 * Scrambles an enemy AI entity by reusing the hijack state machinery, then calling Scramble on the
 * target instead of taking it over. A valid target is non-allied, not hijacked, not scrambled, not
 * a car or turret, not returning to base as a clone, and has a non-negative hijack level. The
 * owner must also not be jammed. ActivatingStart starts a timed HijackTarget whose callback,
 * TargetScrambled, finishes the ability or cancels it when the target is gone. Enabled state
 * tracks jamming through a JammerAmount modifier callback that Remove unregisters.
 */
using System;
using UnityEngine;

public class AbilityScrambler : Ability
{
    [Serializable]
    public class AbilityData : Ability.AbilityData
    {
        public AbilityData()
        {
        }

        public AbilityData(int uid) : base(uid)
        {
        }

        public override Ability Create(UID owner)
        {
            return new AbilityScrambler(this, owner);
        }
    }

    public delegate void TargetHijackedDelegate(Transform t);

    public delegate void AttackCompleteDelegate(bool wasInterrupted);

    /// <summary>
    /// Set by ActivatingStart from HijackTarget, and only when the target has a non-negative hijack
    /// level.
    /// </summary>
    public StateHijack m_StateHijack;

    public AbilityScrambler(Ability.AbilityData _data, UID _owner) : base(_data, _owner)
    {
        // Remove unregisters with a new delegate for the same method, which compares equal by
        // target and method.
        this.m_AIEntity.m_Modifiers.RegisterEventCallback(ModifierType.JammerAmount, new Modifiers.OnModifierChangedDelegate(this.OnModifierChanged));
    }

    public void OnModifierChanged(ModifierType modType)
    {
        if (modType == ModifierType.JammerAmount)
        {
            // Re-evaluates enabled state, which GetDesiredEnabledValue ties to IsJammed.
            this.UpdateEnabled();
        }
    }

    private void TargetScrambled(Transform target)
    {
        // A null target from the hijack callback means nothing was scrambled, so the ability
        // cancels.
        if (target == null)
        {
            this.Cancel();
            return;
        }
        this.Log("AbilityHack: TargetHijacked " + target.name, 0);
        AIEntity component = target.GetComponent<AIEntity>();
        component.Scramble();
        this.ActiveFinished(target);
        // Cleared after finishing so that a later Cancel does not make the scrambled entity flee
        // or search.
        this.m_Target = null;
    }

    protected override void ActivatingStart()
    {
        this.Log("AbilityScrambler: ActivatingStart", 0);
        base.ActivatingStart();
        if (this.m_Target != null)
        {
            AIEntity component = this.m_Target.GetComponent<AIEntity>();
            if (component != null && component.HijackLevelRequired >= 0)
            {
                // Duration comes from the target's required level and the owner's hijacker level;
                // the scramble timer sound is passed in.
                this.m_StateHijack = this.m_AIEntity.HijackTarget(this.m_Target, this.m_Range, AbilityHijack.GetHijackTime(component.HijackLevelRequired, this.m_AIEntity.GetHijackerLevel()), new AbilityHijack.TargetHijackedDelegate(this.TargetScrambled), true, AudioManager.Get().m_ScrambleTimer);
            }
        }
    }

    public override void Cancel()
    {
        if (this.m_Target != null)
        {
            AIEntity component = this.m_Target.GetComponent<AIEntity>();
            if (component != null)
            {
                if (component is CivilianAI)
                {
                    // Random.value lies in 0 to 1, so each of x and z is offset by -5 to 5 units
                    // around the civilian.
                    component.Flee(component.transform.position + new Vector3((UnityEngine.Random.value - 0.5f) * 10f, 0f, (UnityEngine.Random.value - 0.5f) * 10f), 10f, 0f, 30f);
                }
                else
                {
                    // Non-civilians start searching toward the owner's position instead.
                    component.StartSearch(true, base.m_Owner.transform.position);
                }
            }
        }
        if (DebugOptions.ms_DebugEnabled)
        {
            this.Log("AbilityHack: Cancel " + Utils.GetStackTrace(8), 0);
        }
        // Cleared before base.Cancel, so this alert step runs once per target.
        this.m_Target = null;
        base.Cancel();
    }

    protected override int FindValidTargetPrepped(RaycastHit[] hits)
    {
        for (int i = 0; i < hits.Length; i++)
        {
            Transform transform = base.GetTransform(hits[i]);
            AIEntity component = transform.GetComponent<AIEntity>();
            // IsJammed is checked per hit, so while jammed every hit fails and the method returns
            // -1.
            if (component != null && this.PossibleScrambleTarget(component) && component.HijackLevelRequired >= 0 && !this.m_AIEntity.IsJammed)
            {
                return i;
            }
        }
        return -1;
    }

    protected override void HandleMouseOutPrepped(Transform target)
    {
        Manager.GetUIManager().GetToolTipUi(false).Hide();
    }

    protected override bool GetDesiredEnabledValue()
    {
        return base.GetDesiredEnabledValue() && !this.m_AIEntity.IsJammed;
    }

    public override string GetToolTip()
    {
        string text = base.GetToolTip();
        if (this.m_AIEntity.IsJammed)
        {
            text = text + "\n " + TextManager.GetLoc("SCRAMBLE_TOOLTIP_JAMMED", true, false);
        }
        return text;
    }

    private bool PossibleScrambleTarget(AIEntity aie)
    {
        if (!(aie != null && !aie.m_UID.m_IsHijacked && !this.m_Owner.IsAlly(aie.m_UID) && !(aie is CarAI) && !(aie is TurretAI) && !aie.m_UID.m_IsScrambled))
        {
            return false;
        }
        if (aie != null)
        {
            // Entities whose stack holds a StateReturnToBase pushed with Why.Cloned, as
            // AbilityReturnToBase does in cloneable mode, are also rejected.
            StateReturnToBase stateReturnToBase = (StateReturnToBase)aie.m_Stack.Find(typeof(StateReturnToBase), true);
            if (stateReturnToBase != null && stateReturnToBase.m_Why == StateReturnToBase.Why.Cloned)
            {
                return false;
            }
        }
        return true;
    }

    public override string GetTargetToolTip(GameObject target)
    {
        // Target tooltips exist only in the prepped state; otherwise the result is an empty
        // string.
        if (this.m_State == Ability.AbilityState.prepped)
        {
            AIEntity component = target.GetComponent<AIEntity>();
            if (component != null && this.PossibleScrambleTarget(component))
            {
                int hijackLevelRequired = component.HijackLevelRequired;
                // A negative level or a return to base shows the immune text, formatted with the
                // required level.
                if (hijackLevelRequired < 0 || component.IsReturningToBase())
                {
                    return string.Format(TextManager.GetLoc("SCRAMBLE_TOOLTIP_IMMUNE", true, false), hijackLevelRequired);
                }
                return TextManager.GetLoc("SCRAMBLE_TOOLTIP", true, false);
            }
        }
        return string.Empty;
    }

    public override void Remove()
    {
        base.Remove();
        this.m_AIEntity.m_Modifiers.UnRegisterEventCallback(ModifierType.JammerAmount, new Modifiers.OnModifierChangedDelegate(this.OnModifierChanged));
    }
}
