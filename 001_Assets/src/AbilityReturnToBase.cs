/*
 * Sends the owning entity back to base, optionally registering it as a cloneable first. In
 * cloneable mode, activation removes player control and unhijacks the entity. On the server it
 * also adds the entity to the clone manager and shows a popup whose action opens the clone screen.
 * The return is pushed as a state at once if the entity can return now; otherwise a coroutine on
 * the entity waits to do it. Both paths report back through OnPoppedCallback.
 */
using System;
using UnityEngine;

public class AbilityReturnToBase : Ability
{
    [Serializable]
    public class AbilityData : Ability.AbilityData
    {
        public bool m_ReturnAsCloneable;

        public MoveType m_MoveType = MoveType.RUN;

        public AbilityData()
        {
        }

        public AbilityData(int uid) : base(uid)
        {
        }

        public override Ability Create(UID owner)
        {
            return new AbilityReturnToBase(this, owner);
        }

        public override bool IsValidOwner(UID owner)
        {
            // In cloneable mode only owners carrying a Cloneable component qualify; otherwise the
            // base owner rule decides.
            return !this.m_ReturnAsCloneable ? base.IsValidOwner(owner) : (owner.GetComponent<Cloneable>() != null);
        }
    }

    private bool m_ReturnAsCloneable;

    private MoveType m_MoveType;

    public AbilityReturnToBase(AbilityReturnToBase.AbilityData _data, UID _owner) : base(_data, _owner)
    {
        AbilityReturnToBase.AbilityData abilityData = _data;
        this.m_ReturnAsCloneable = abilityData.m_ReturnAsCloneable;
        this.m_MoveType = abilityData.m_MoveType;
    }

    protected override void ActiveStart()
    {
        base.ActiveStart();
        if (this.m_ReturnAsCloneable)
        {
            this.m_AIEntity.m_IsControllable = false;
            this.m_AIEntity.Unhijack();
            if (this.isServer)
            {
                // The clone record is created on the server only, and its IdentityId supplies the
                // name in the localized popup text.
                CloneableData cloneableData = Manager.GetCloneManager().AddCloneable(this.m_AIEntity);
                Manager.GetUIManager().GetEventPopUpUi().AddActionMessage(string.Format(TextManager.GetLoc("CLONE_ADDED", true, false), CloneManager.GetCloneName(cloneableData.IdentityId)), delegate
                {
                    Manager.GetUIManager().ShowCloneScreen(global::AgentAI.AgentClass.NONE);
                }, 50f, false, null);
            }
        }
        if (this.m_AIEntity.CanReturnToBase())
        {
            // The reason is Cloned in cloneable mode and Abiltiy otherwise; AbilityScrambler reads
            // Cloned to reject such entities as targets.
            State state = this.m_AIEntity.PushStateReturnToBase(true, this.m_MoveType, (!this.m_ReturnAsCloneable) ? StateReturnToBase.Why.Abiltiy : StateReturnToBase.Why.Cloned);
            if (state != null)
            {
                // The callback is attached only when a state was actually pushed.
                state.m_OnPopped += new OnPoppedCallback(this.OnPoppedCallback);
            }
        }
        else
        {
            // This is the same request deferred: the coroutine receives the move type, the reason
            // and the callback instead of a pushed state.
            this.m_AIEntity.StartCoroutine(this.m_AIEntity.WaitToReturnToBase(this.m_MoveType, (!this.m_ReturnAsCloneable) ? StateReturnToBase.Why.Abiltiy : StateReturnToBase.Why.Cloned, new OnPoppedCallback(this.OnPoppedCallback)));
        }
    }

    public void OnPoppedCallback(State _state)
    {
        StateReturnToBase stateReturnToBase = _state as StateReturnToBase;
        if (stateReturnToBase != null && stateReturnToBase.IsFinished() && this.m_ReturnAsCloneable)
        {
        }
    }
}
