/*
 * A movement-layer state that repairs a Health by calling Do_revive with the multiplier on every
 * Update. It exits when Do_revive returns true. Its push, pop and replace hooks do nothing, and
 * resuming keeps it running.
 */
using UnityEngine;

public class Repair : State
{
    public Repair(Transform _owner, float repair_multiplier, Health h) : base(_owner, false, 0f)
    {
        this.m_Layer = StateLayer.MOVEMENT;
        this.m_repair_multiplier = repair_multiplier;
        this.m_repair_target = h;
    }

    public override void OnPush()
    {

    }

    protected override void DoPop()
    {

    }

    public override void OnReplaced(State _state)
    {

    }

    public override bool OnResume(State _state)
    {
        return true;
    }

    public override bool Update()
    {
        bool res = !m_repair_target.Do_revive(m_repair_multiplier);
        return res;
    }

    /// <summary>
    /// Exposes the transform of the Health being repaired.
    /// </summary>
    public Transform m_target
    {
        get
        {
            return m_repair_target.transform;
        }
    }

    private float m_repair_multiplier;
    private Health m_repair_target;
}
