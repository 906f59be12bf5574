/*
 * Watches a facility, taken from m_QSelectLocation or from the parent's QSelectLocation, for
 * breach events. A controllable agent whose class bit is set in m_AgentMask triggers a reaction,
 * as does the AI entity of any listed VIP. The reaction activates every direct child. m_AIEntity
 * holds the breaching entity only while those children are being activated, so GetAIEntity returns
 * it during that window and null otherwise. Stop unsubscribes from the facility again.
 */
using UnityEngine;
using System.Collections.Generic;

public class QFacilityBreached : QBase, IQ_GetAIEntity, IQ_Destructable
{
    [Header("Will check parent if nothing is assigned")]
    public QSelectLocation m_QSelectLocation;

    private AIEntity m_AIEntity;
    [HideInInspector]
    public int m_AgentMask = -1;

    public List<QSpawnVIP> m_VIPs = new List<QSpawnVIP>();

    public void Destructor()
    {
        Stop();
    }

    protected override bool ReactivateOnLoad()
    {
        return gameObject.activeInHierarchy;
    }

    protected override void PerformAction()
    {
        base.PerformAction();

        // Falls back to the parent's component; if that is missing too, an error with the object's
        // path is logged and nothing is subscribed.
        if (m_QSelectLocation == null)
        {
            m_QSelectLocation = transform.parent.GetComponent<QSelectLocation>();
        }

        if (m_QSelectLocation == null)
        {
            Debug.LogErrorFormat("{0} has null m_QSelectLocation", transform.GetPath());
            return;
        }

        var f = m_QSelectLocation.GetFacility();
        if (f != null)
        {
            f.OnFacilityBreached += OnFacilityBreached;
        }
    }

    public void OnFacilityBreached(Facility facility, AIEntity aie)
    {
        // Entities that are not controllable never trigger anything, whether agent or VIP.
        if (!aie.m_IsControllable) return;

        var a = aie as AgentAI;
        // Example: an agent of class value 2 tests bit 1 << 2 = 4, and -1 & 4 = 4 is above zero,
        // so it reacts.
        if (a != null)
        {
            //Must match mask
            if ((m_AgentMask & (1 << (int)a.GetClass())) > 0)
            {
                React(aie);
            }
        }
        else
        {
            // Every VIP entry whose entity matches triggers React, so a VIP listed twice reacts
            // twice.
            foreach (var v in m_VIPs)
            {
                var vaie = v.GetAIEntity();
                if (vaie != null && aie == vaie)
                {
                    React(aie);
                }
            }
        }
    }

    void React(AIEntity a)
    {
        m_AIEntity = a;
        foreach (Transform t in transform)
        {
            t.gameObject.SetActive(true);
        }
        m_AIEntity = null;
    }

    /// <summary>
    /// Removes the handler from the facility the location currently returns, if there is one.
    /// </summary>
    protected virtual void Stop()
    {
        if (m_QSelectLocation != null)
        {
            var f = m_QSelectLocation.GetFacility();
            if (f != null)
            {
                f.OnFacilityBreached -= OnFacilityBreached;
            }
        }
    }

    public AIEntity GetAIEntity()
    {
        return m_AIEntity;
    }

    /// <summary>
    /// Returns the text unchanged.
    /// </summary>
    public string FilterDescription(string str)
    {
        return str;
    }
}
