/*
 * Hooks private Start and Stop calls into the base ability lifecycle: Start runs on activation,
 * and Stop runs on finish or cancel, though both are empty here. StatePopped and a Stunned event
 * handler each end the active phase by calling ActiveFinished with the current target, which in
 * turn calls Stop.
 */
using System;
using UnityEngine;

public class AbilityShieldRecharge : Ability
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
            return new AbilityShieldRecharge(this, owner);
        }
    }

    private float m_DelayStart;

    public AbilityShieldRecharge(AbilityShieldRecharge.AbilityData _data, UID _owner) : base(_data, _owner)
    {
    }

    protected override void ActiveStart()
    {
        base.ActiveStart();
        this.Start();
    }

    protected override void ActiveFinished(Transform _targetWas)
    {
        // The base finish runs before Stop, and Cancel follows the same order.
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
    }

    public void StatePopped(State _state)
    {
        this.ActiveFinished(this.m_Target);
    }

    private void Stop()
    {
    }

    private void AIEntityEventCallbackDelegate(AIEntity _target, AIEventNotification _event)
    {
        // Only Stunned ends the ability; any other event is ignored.
        if (_event == AIEventNotification.Stunned)
        {
            this.ActiveFinished(this.m_Target);
        }
    }
}
