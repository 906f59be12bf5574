/*
 * Makes an AI entity flee when performed. Awake walks up from m_GetEntityReference, or from this
 * transform, to the first object that implements IQ_GetAIEntity. PerformAction asks that object
 * for the entity, then logs and returns if either the provider or the entity is missing.
 */
using UnityEngine;
using System;

[Serializable]
public class QFlee : QBase
{
    [Header("Will find search up for VIP if not assigned.")]
    public Transform m_GetEntityReference;

    IQ_GetAIEntity m_AIEObj;

    private void Awake()
    {
        var t = m_GetEntityReference;
        if (t == null)
        {
            t = transform;
        }
        // The start transform itself is checked first, then each ancestor, stopping at the first
        // match.
        while (m_AIEObj == null && t != null)
        {
            m_AIEObj = t.gameObject.GetInterface<IQ_GetAIEntity>();
            t = t.parent;
        }

        if (m_AIEObj == null)
        {
            Debug.LogError("m_GetEntityReference does not implement IQ_GetAIEntity: " + name, transform);
        }
    }

    protected override void PerformAction()
    {
        base.PerformAction();

        if (m_AIEObj == null)
        {
            Debug.LogError("m_GetEntityReference does not implement IQ_GetAIEntity: " + name, transform);
            return;
        }

        var a = m_AIEObj.GetAIEntity();
        if (a == null)
        {
            Debug.LogWarning("NO vip found", transform);
            return;
        }
        
        Flee(a);
    }

    private void Flee(AIEntity aie)
    {
        // The flee point is 10 units behind the entity: an entity at the origin facing +z gets (0,
        // 0, -10).
        aie.Flee(aie.transform.position - aie.transform.forward * 10, 10, 100, 30);
    }
}
