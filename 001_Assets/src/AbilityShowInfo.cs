/*
 * Opens the entity info panel for the owning hijacked entity and keeps the ability active only
 * while the panel shows that entity. Each ActiveLogic tick finishes the ability once the panel is
 * closed or displays someone else. Finishing, cancelling or pressing the button again runs Stop,
 * which deselects only if the panel still shows this entity.
 */
using System;
using UnityEngine;

public class AbilityShowInfo : Ability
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
            return new AbilityShowInfo(this, owner);
        }

        public override bool IsValidOwner(UID owner)
        {
            // Only hijacked owners may have this ability.
            return owner.m_IsHijacked;
        }
    }

    public AbilityShowInfo(AbilityShowInfo.AbilityData _data, UID _owner) : base(_data, _owner)
    {
    }

    protected override void ActiveStart()
    {
        base.ActiveStart();
        Manager.GetUIManager().EntityInfoController.OnEntitySelected(this.m_AIEntity.m_UID);
    }

    public override bool IsNetworked()
    {
        return false;
    }

    protected override bool ActiveLogic()
    {
        // The ability ends once the player closes the panel or selects another entity.
        if (!this.ShowingInfo())
        {
            this.ActiveFinished(this.m_Target);
        }
        return base.ActiveLogic();
    }

    private bool ShowingInfo()
    {
        return Manager.GetUIManager().EntityInfoController.IsPanelVisible() && Manager.GetUIManager().EntityInfoController.DisplayedEntity == this.m_AIEntity.m_UID;
    }

    protected override void HandleButtonPressSuccessActive()
    {
        // The finish is sent over the network and then applied locally.
        this.ActiveFinishedSendNet(this.m_Target);
        this.ActiveFinished(this.m_Target);
    }

    public override bool LocalPlayerOnly()
    {
        return false;
    }

    protected override void ActiveFinished(Transform _targetWas)
    {
        this.Stop();
        // Stop runs before the base finish, while ShowingInfo can still match this entity.
        base.ActiveFinished(_targetWas);
    }

    protected override bool GetDesiredEnabledValue()
    {
        // Stays enabled while active, so the button press that closes the panel can still arrive.
        return base.GetDesiredEnabledValue() || this.m_State == Ability.AbilityState.active;
    }

    public override void Cancel()
    {
        this.Stop();
        base.Cancel();
    }

    private void Stop()
    {
        if (this.ShowingInfo())
        {
            Manager.GetUIManager().EntityInfoController.OnEntityDeselected(this.m_AIEntity.m_UID);
        }
    }
}
