using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// The giant walking mech: moves with the mech locomotion, which turns it in steps after
/// m_DelayBeforeApplyTurn, and wanders within m_WanderRadius of where it started.
/// </summary>
public class GiantMechAI : AIEntity
{
    public float m_WanderRadius = 50f;
    public float m_DelayBeforeApplyTurn = 0.4f;

    new public void Awake()
    {
        // Set before base.Awake so any base setup that reads this flag already sees it.
        m_IAmAGiantMech = true;
        base.Awake();
    }

    protected override INavAgent CreateLocomotion()
    {
        return new StateLocomotionMech(this);
    }

    // The mech keeps near its home and goes for the targets that its guns acquire.
    protected override void AddBaseState()
    {
        if ((NetworkClient.active && !NetworkServer.active) || m_IsControllable || !m_Stack.IsEmpty())
            return;
        m_Stack.Push(new StateGiantMechAI(this));
        m_Stack.Push(new StateAquireTarget(transform, GetWeapon(), false));
    }
}
