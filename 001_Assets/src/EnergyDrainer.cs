/*
 * Drains energy from a target every frame until the target runs dry or is killed, then reports
 * this drainer's transform through the callback and removes the component. Init supplies
 * everything Update reads. It caches the target's Energy and optional Modifiers, subscribes to the
 * target's Killed event and scales the rate by the drainer's own AIEntity stat. Both ways of
 * ending go through Death, which unsubscribes, clears the references and destroys the component.
 */
using UnityEngine;

public class EnergyDrainer : MonoBehaviour
{
    public delegate void DrainEmpty(Transform _empty);

    private float m_DrainPerSecond;
    private Transform m_DrainTarget;
    private Energy m_EnergyTarget;
    private Modifiers m_ModsTarget; // optional
    private ModifierType m_ModType;
    private DrainEmpty m_FinishedCallback;

    /// <summary>
    /// The rate is fixed here: a _drain of 10 with an m_HijackDrainage of 0.5 on this object's
    /// AIEntity gives 5 per second. A drainer without an AIEntity keeps the raw rate.
    /// </summary>
    public void Init(Transform _drainTarget, float _drain, ModifierType _mod, DrainEmpty _callback)
    {
        m_FinishedCallback = _callback;
        m_ModType = _mod;
        m_DrainPerSecond = _drain;
        m_DrainTarget = _drainTarget;
        m_EnergyTarget = m_DrainTarget.GetComponent<Energy>();
        m_ModsTarget = m_DrainTarget.GetComponent<Modifiers>();
        if(m_EnergyTarget==null)
        {
            Debug.LogError(" attempt to drain energy from somone with no energy component" + _drainTarget,_drainTarget.gameObject);
        }

        // The death subscription is made only for targets with an AIEntity, which is why Death and
        // OnDestroy look the component up again before unsubscribing.
        AIEntity aie = m_DrainTarget.GetComponent<AIEntity>();
        if (aie)
        {
            aie.RegisterEventCallback(AIEventNotification.Killed, NotifyDeath);
        }

        AIEntity hackingEnt = this.GetComponent<AIEntity>();
        if (hackingEnt != null)
        {
            m_DrainPerSecond *= hackingEnt.m_Stats.m_HijackDrainage;
        }
    }

    void Start()
    {
        // Nothing
    }

    /// <summary>
    /// Death clears m_DrainTarget before it calls Destroy, so this unsubscribe runs only when the
    /// component is destroyed some other way.
    /// </summary>
    void OnDestroy()
    {
        if (m_DrainTarget != null)
        {
            AIEntity aie = m_DrainTarget.GetComponent<AIEntity>();
            if (aie)
            {
                aie.UnRegisterEventCallback(AIEventNotification.Killed, NotifyDeath);
            }
        }
    }
    
    public void Death()
    {
        // A target without an AIEntity never registered the death callback.
        AIEntity aie = m_DrainTarget.GetComponent<AIEntity>();
        if (aie)
        {
            aie.UnRegisterEventCallback(AIEventNotification.Killed, NotifyDeath);
        }
        m_DrainTarget = null;
        m_EnergyTarget = null;
        m_ModsTarget = null;
        m_FinishedCallback = null;
        Destroy(this);
    }

    /// <summary>
    /// The callback can be registered on any entity's Killed event, so the transform check confirms
    /// that it is this drainer's target that died.
    /// </summary>
    public void NotifyDeath(AIEntity _whoDied, AIEventNotification _event)
    {
        if (_whoDied.transform == m_DrainTarget)
        {
            if (m_EnergyTarget != null)
            {
                m_FinishedCallback(transform);
            }
            Death();
        }
    }

    void Update()
    {
        float multi = 1f;
        // Targets without Modifiers drain at the plain rate. With a modifier of 1.5 and a rate of
        // 5, DrainEnergy receives 7.5.
        if(m_ModsTarget!=null)
        {
            multi = m_ModsTarget.GetModifier(m_ModType); 
        }

        float f = m_DrainPerSecond; 

        // DrainEnergy returning false means the target has run dry, which ends the drain. It
        // scales the per-second amount by Time.deltaTime itself.
        if (m_EnergyTarget.DrainEnergy(f * multi) == false)
        {
            if (m_EnergyTarget != null)
            {
                m_FinishedCallback(transform);
            }
            Death();
        }
    }
}
