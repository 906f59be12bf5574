/*
 * Holds a single guard slot. RemoveGuard frees it only if the given entity is the one assigned, so
 * a stale guard cannot free a slot that was reassigned.
 */
using UnityEngine;

public class GuardPoint : MonoBehaviour
{
    AIEntity m_Guard;

    public void SetGuard(AIEntity aie)
    {
        m_Guard = aie;
    }

    public AIEntity GetGuard()
    {
        return m_Guard;
    }

    public void RemoveGuard(AIEntity aie)
    {
        if (m_Guard == aie)
        {
            m_Guard = null;
        }
    }
}
