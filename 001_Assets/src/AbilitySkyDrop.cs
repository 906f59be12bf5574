/*
 * Calls a sky drop pod down at the owning agent's position, charging its cost when designation
 * starts. Start pays the agent's current sky drop cost and spawns an animated target marker.
 * ActiveLogic then steps through designateIntro, designateTimer, doDrop, dropping and finished,
 * advancing a charge timer every frame and shrinking the marker as it fills. doDrop requests the
 * pod and starts a coroutine that sets finished two seconds later, and ActiveLogic returns true
 * from then on. Stop runs on finish or cancel, clearing the designation flags and despawning the
 * marker. Enabled state requires affording the cost and is refreshed on every funds change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AbilitySkyDrop : Ability
{
    [Serializable]
    public class AbilityData : Ability.AbilityData
    {
        public Transform m_AnimatedTargetTemplate;

        public ModifierData5L[] m_BuffModifiers = new ModifierData5L[0];

        public float m_BuffTime = 15f;

        /// <summary>
        /// Seconds of unscaled charging before the drop; jamming and a progression bonus change the
        /// real time.
        /// </summary>
        public float m_ChargeTime = 9f;

        public AbilityData()
        {
        }

        public AbilityData(int uid) : base(uid)
        {
        }

        public override Ability Create(UID owner)
        {
            return new AbilitySkyDrop(this, owner);
        }
    }

    private enum SkyDropState
    {
        designateIntro,
        designateTimer,
        doDrop,
        dropping,
        finished
    }

    private Transform m_AnimatedTarget;

    private readonly Transform m_AnimatedTargetTemplate;

    private float m_ChargeTimer;

    private readonly float m_BuffTime = 15f;

    private readonly ModifierData5L[] m_BuffModifiers = new ModifierData5L[0];

    private readonly float m_ChargeTime = 9f;

    private bool m_IntroOver;

    private bool m_IsCharged;

    /// <summary>
    /// Guards Start and Stop, so a repeated Start does not pay twice and a repeated Stop does
    /// nothing.
    /// </summary>
    private bool m_IsDesignating;

    private AbilitySkyDrop.SkyDropState m_SkyDropState;

    private readonly List<AbilitySkyDropDesignate> m_Designators = new List<AbilitySkyDropDesignate>();

    public AbilitySkyDrop(AbilitySkyDrop.AbilityData _data, UID _owner) : base(_data, _owner)
    {
        this.m_AnimatedTargetTemplate = _data.m_AnimatedTargetTemplate;
        this.m_ChargeTime = _data.m_ChargeTime;
        this.m_BuffTime = _data.m_BuffTime;
        this.m_BuffModifiers = _data.m_BuffModifiers;
        ModifierData5L[] buffModifiers = this.m_BuffModifiers;
        for (int i = 0; i < buffModifiers.Length; i++)
        {
            ModifierData5L modifierData5L = buffModifiers[i];
            modifierData5L.m_TimeOut = this.m_BuffTime;
        }
        // Registers designator abilities that are already active on any agent when this ability is
        // built.
        List<AgentAI> agents = AgentAI.GetAgents();
        foreach (AgentAI current in agents)
        {
            Abilities abilities = current.GetAbilities();
            AbilitySkyDropDesignate abilitySkyDropDesignate = (AbilitySkyDropDesignate)abilities.GetAbility(Manager.GetAbilityManager().GetSkyDropDesignateAbilityID());
            if (abilitySkyDropDesignate != null && abilitySkyDropDesignate.IsActive())
            {
                this.AddDesignator(abilitySkyDropDesignate);
            }
        }
        // Unsubscribed in Remove.
        Manager.GetMoneyManager().OnFundsChange += new MoneyManager.OnFundsChangeDelegate(this.OnFundsChange);
    }

    private void OnFundsChange()
    {
        this.UpdateEnabled();
    }

    protected override void ActiveStart()
    {
        base.ActiveStart();
        this.Start();
    }

    protected override void ActiveFinished(Transform _targetWas)
    {
        base.ActiveFinished(_targetWas);
        this.Stop();
    }

    public override void Cancel()
    {
        base.Cancel();
        this.Stop();
    }

    private void Start()
    {
        if (!this.m_IsDesignating)
        {
            // The cost is subtracted as a negative offset; the cast requires the owner to be an
            // AgentAI.
            Manager.GetMoneyManager().OffsetFunds(-(this.m_AIEntity as AgentAI).GetCurrentSkyDropCost(), true, true);
            this.m_IntroOver = false;
            this.m_IsDesignating = true;
            this.m_ChargeTimer = 0f;
            this.m_IsCharged = false;
            this.m_SkyDropState = AbilitySkyDrop.SkyDropState.designateIntro;
            this.m_AIEntity.SetAnimValue(AIEntity.m_APPDAInteract, true, false);
            // An existing marker is reused; otherwise a new one is spawned at the owner's position
            // and its Intro animation is played.
            if (this.m_AnimatedTarget == null)
            {
                this.m_AnimatedTarget = TrashMan.spawn(this.m_AnimatedTargetTemplate, this.GetPos(), Quaternion.identity);
                this.m_AnimatedTarget.GetComponent<Animation>().Play("Intro");
                this.m_AnimatedTarget.localScale = Vector3.one;
            }
        }
    }

    private void Stop()
    {
        if (this.m_IsDesignating)
        {
            this.m_IsDesignating = false;
            this.m_IsCharged = false;
            this.m_AIEntity.SetAnimValue(AIEntity.m_APPDAInteract, false, false);
            if (this.m_AnimatedTarget != null)
            {
                TrashMan.despawn(this.m_AnimatedTarget.gameObject);
                this.m_AnimatedTarget = null;
            }
        }
    }

    protected override bool ActiveLogic()
    {
        bool result = false;
        float num = 1f;
        if (this.m_Mods != null && this.m_Mods.GetModifierAdditive(ModifierType.JammerAmount) > 0f)
        {
            // Jamming halves the charge rate. With a charge time of 9 and a bonus of 1, a jammed
            // agent needs 18 seconds.
            num = 0.5f;
        }
        float num2 = ProgressionManager.Get().GetGlobalBonus(ProgressionManager.BonusType.FREDDesignatorSpeedIncrease);
        this.m_ChargeTimer += Time.deltaTime * num * num2;
        // Charge progress is clamped to the range 0 to 1.
        float num3 = Mathf.Clamp01(this.m_ChargeTimer / this.GetChargeTime());
        switch (this.m_SkyDropState)
        {
            case AbilitySkyDrop.SkyDropState.designateIntro:
                // The timer already advances during the intro, so designateTimer can begin partly
                // charged.
                if (this.m_AnimatedTarget != null && !this.m_IntroOver && !this.m_AnimatedTarget.GetComponent<Animation>().IsPlaying("Intro"))
                {
                    this.m_AnimatedTarget.GetComponent<Animation>().Play("Tracking_Loop");
                    this.m_IntroOver = true;
                    this.m_SkyDropState = AbilitySkyDrop.SkyDropState.designateTimer;
                }
                break;
            case AbilitySkyDrop.SkyDropState.designateTimer:
                if (this.m_AnimatedTarget != null)
                {
                    // The marker shrinks from 1.5 to 0.7 as charge fills; at half charge it is
                    // 1.1.
                    this.m_AnimatedTarget.localScale = Vector3.one * Mathf.Lerp(1.5f, 0.7f, num3);
                }
                if (num3 >= 1f)
                {
                    this.m_SkyDropState = AbilitySkyDrop.SkyDropState.doDrop;
                }
                break;
            case AbilitySkyDrop.SkyDropState.doDrop:
            {
                AgentAI agentAI = this.m_AIEntity as AgentAI;
                SkyDropPod skyDropPod = agentAI.SkyDrop(this.GetPos());
                // The pod may be missing; OnGroundFall is hooked only when a pod is returned.
                if (skyDropPod)
                {
                    skyDropPod.OnGroundFall += new SkyDropPod.OnGroundFallDelegate(this.OnGroundFall);
                }
                this.m_SkyDropState = AbilitySkyDrop.SkyDropState.dropping;
                // dropping does nothing on its own; this coroutine on the owner moves the state to
                // finished after 2 seconds.
                this.m_Owner.StartCoroutine(this.SetStateAfterDelay(AbilitySkyDrop.SkyDropState.finished, 2f));
                break;
            }
            case AbilitySkyDrop.SkyDropState.dropping:
                break;
            case AbilitySkyDrop.SkyDropState.finished:
                result = true;
                break;
        }
        // Clamp01 returns exactly 1 once the timer reaches the charge time, so Locked plays once
        // per designation.
        if (num3 == 1f && !this.m_IsCharged)
        {
            if (this.m_AnimatedTarget != null && !this.m_AnimatedTarget.GetComponent<Animation>().IsPlaying("Locked"))
            {
                this.m_AnimatedTarget.GetComponent<Animation>().Play("Locked");
            }
            this.m_IsCharged = true;
        }
        // Locked_Loop starts only after both Locked and Tracking_Loop have stopped playing.
        if (this.m_IsCharged && this.m_AnimatedTarget != null && !this.m_AnimatedTarget.GetComponent<Animation>().IsPlaying("Locked") && !this.m_AnimatedTarget.GetComponent<Animation>().IsPlaying("Tracking_Loop"))
        {
            this.m_AnimatedTarget.GetComponent<Animation>().Play("Locked_Loop");
        }
        return result;
    }

    private IEnumerator SetStateAfterDelay(AbilitySkyDrop.SkyDropState s, float delay)
    {
        yield return new WaitForSeconds(delay);
        this.m_SkyDropState = s;
        yield break;
    }

    private void OnGroundFall(SkyDropPod s)
    {
        // Gore is generated for this entity on every landing; the buff needs the
        // FREDDesignatorDropAgentBoost bonus.
        this.m_AIEntity.GenGore();
        if (ProgressionManager.Get().HasGlobalBonus(ProgressionManager.BonusType.FREDDesignatorDropAgentBoost))
        {
            AgentAI spawnedAgent = s.GetSpawnedAgent();
            float num = 15f;
            // The modifiers go through this ability's AddModifiers, while the visual effect,
            // lasting 15 seconds, is attached to the spawned agent.
            this.AddModifiers(this.m_BuffModifiers, null);
            Effects component = spawnedAgent.GetComponent<Effects>();
            component.AddExternalEffects(EffectManager.EffectID.SkyDropBuff, spawnedAgent.transform, num);
        }
    }

    private float GetChargeTime()
    {
        return this.m_ChargeTime;
    }

    private Vector3 GetPos()
    {
        return this.m_AIEntity.transform.position;
    }

    protected override bool GetDesiredEnabledValue()
    {
        // The cost uses the agent's current sky drop cost, the same value Start deducts.
        return base.GetDesiredEnabledValue() && Manager.GetMoneyManager().CanAfford((this.m_AIEntity as AgentAI).GetCurrentSkyDropCost());
    }

    public override string GetToolTip()
    {
        string text = base.GetToolTip() + "\n";
        // The cost line appears only while the agent is dead; a living agent gets the alive text
        // instead.
        if (this.m_AIEntity.m_Dead)
        {
            text += string.Format(TextManager.GetLoc("TOOLTIP_SKYDROP_COST", true, false), (this.m_AIEntity as AgentAI).GetCurrentSkyDropCost());
        }
        else
        {
            text += TextManager.GetLoc("TOOLTIP_SKYDROP_AGENT_ALIVE", true, false);
        }
        return text;
    }

    internal void AddDesignator(AbilitySkyDropDesignate d)
    {
        // Adding or removing a designator re-evaluates enabled state.
        this.m_Designators.Add(d);
        this.UpdateEnabled();
    }

    internal void RemoveDesignator(AbilitySkyDropDesignate d)
    {
        this.m_Designators.Remove(d);
        this.UpdateEnabled();
    }

    public override void Remove()
    {
        base.Remove();
        Manager.GetMoneyManager().OnFundsChange -= new MoneyManager.OnFundsChangeDelegate(this.OnFundsChange);
    }
}
