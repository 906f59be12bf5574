/*
 * Flags a quest element as new when performed. The target is m_FlagAsNewTarget or, when that is
 * unset, the nearest QuestElement found by walking up from the parent.
 */
using UnityEngine;

public class QFlagAsNew : QBase
{
    [Header("Leave NULL to automatically search up and find the first element")]
    public QuestElement m_FlagAsNewTarget;

    protected override void PerformAction()
    {
        base.PerformAction();

        if (m_FlagAsNewTarget == null)
        {
            // The search starts at the parent, so a QuestElement on this object itself is not
            // picked; the result is cached in the field for later runs.
            var t = transform.parent;
            QuestElement q = null;
            while (q == null && t != null)
            {
                q = t.GetComponent<QuestElement>();
                t = t.parent;
            }

            if (q == null)
            {
                Debug.LogError("Can not find parent quest element");
            }
            m_FlagAsNewTarget = q;
        }

        m_FlagAsNewTarget.SetIsNew(true);
    }
}
