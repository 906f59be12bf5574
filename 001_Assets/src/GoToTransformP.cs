/*
 * A GoToPoint that follows a transform. After each base Update, it moves the destination to the
 * target's current position once GetDistFromPos reports more than m_RenavDiff, and it exits when
 * the target is destroyed.
 */
using UnityEngine;

public class GoToTransformP : GoToPoint
{
    /// <summary>
    /// _target must be non-null here, because its position seeds the base destination.
    /// </summary>
    public GoToTransformP(Transform _owner, INavAgent _agent, Transform _target, float _range, float _renavDiff, MoveType moveType = MoveType.NONE, bool _ignoreNavMesh = false, string _debug = "")
        : base(_owner, _agent, _target.position,_range, moveType, _ignoreNavMesh, true)
    {
        m_Target = _target;
        m_RenavDiff = _renavDiff;
    }

    private Transform m_Target;
    private float m_RenavDiff = 3;

    public override bool Update()
    {
        if (m_Target == null)
        {
            if (DebugOptions.ms_DebugEnabled)
            {
                Log(GetName() + " Null Target exit state");
            }
            return false;
        }
        // The base result is returned even when the destination was just moved.
        bool ret = base.Update();
        if (GetDistFromPos(m_Target.position) > m_RenavDiff)
        {
            UpdateDestination(m_Target.position, false);
        }
        return ret;
    }
}
