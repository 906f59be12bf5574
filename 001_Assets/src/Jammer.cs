/*
 * Switches a jammer between active and inactive. It is active only while powered (or lacking a
 * PowerNetwork), not hardwired, not stunned and in the current progression district. ChangeStatus
 * recomputes this and drives the on/off interface, passive abilities, particles, enabled objects
 * and map icon. Stun, district, power, hardwire, fog and render-bubble changes all funnel into
 * ChangeStatus. OnDestroy removes the handlers added in Awake and Start.
 */
using UnityEngine;

public class Jammer : MonoBehaviour, Hardwireable.IHardwireListeners, InfoManager.IGetMapToolTipText, IRenderBubble
{
    Abilities           m_Abilities;

    public ParticleSystem   m_ParticleSystem;
    public Transform[]      m_EnabledObjects;

    IOnOffState             m_IOnOff;

    Stunable                m_Stunable;

    bool                m_IsStunned
    {
        get { return m_Stunable.IsStunned; }
    }

    DMMapIcon       m_MapIcon;

    PowerNetwork    m_PowerNetwork;
    public Hardwireable m_Hardwireable;

    MeshRenderer    m_HardwireMesh;

    bool            m_RBEnabled   = true;
    bool            m_FogEnabled  = true;

    /// <summary>
    /// A jammer with no PowerNetwork counts as powered. m_PowerNetwork is null until Start assigns
    /// it, so earlier calls also treat the jammer as powered.
    /// </summary>
    bool            m_Powered
    {
        get
        {
            return m_PowerNetwork == null || m_PowerNetwork.IsPowered();
        }
    }

    bool            m_Hardwired
    {
        get { return (m_Hardwireable != null && m_Hardwireable.IsHardwired); }
    }

    /// <summary>
    /// The stun handler is added in Awake, so a stun change can arrive before Start. ChangeStatus
    /// null-checks m_IOnOff and m_Abilities for that case.
    /// </summary>
    void Awake()
    {
        m_Stunable = GetComponent<Stunable>();
        m_Stunable.OnStunnedChange += OnStunnedChange;
    }

    void OnStunnedChange(Stunable s)
    {
        ChangeStatus();
    }

	/// <summary>
	/// The UID group comes from the tile under the jammer and defaults to Corporate when the tile
	/// has none. The on/off interface, abilities and hardwire mesh are looked up before the first
	/// ChangeStatus, so it can apply the initial state to them.
	/// </summary>
	void Start () 
    {
        m_IOnOff = Radical.GetInterface<IOnOffState>(gameObject);
        m_Abilities         = GetComponent<Abilities>();
        ProgressionManager.Get().OnDistrictChange += OnDistrictChange;

        GroupID group = TileMap.Get().GetGroup(transform.position);
        if (group == GroupID.None)
            group = GroupID.Corporate;

        UID u = GetComponent<UID>();
        u.SetGroup(group);

        m_PowerNetwork      = GetComponent<PowerNetwork>();

        if (m_Hardwireable)
        {
            Xray iXray  = m_Hardwireable.GetComponentInChildren<Xray>();
            m_HardwireMesh      = iXray.transform.GetComponent<MeshRenderer>();
        }

        ChangeStatus();

        SaveGame.OnReset += OnReset;
    }

    /// <summary>
    /// On the first reset pass the UID re-applies the group stored in its m_Group field.
    /// </summary>
    void OnReset(int pass, bool lastPass)
    {
        if (pass == 0)
        {
            UID u = GetComponent<UID>();
            u.SetGroup(u.m_Group);
        }
    }

    /// <summary>
    /// Unity's == reports a destroyed component as null. These checks catch a handler still called
    /// on a destroyed jammer and log an error instead of touching it.
    /// </summary>
    void OnDistrictChange(District d)
    {
        if (this == null)
        {
            Debug.LogError(" null Jammer for OnDistrictChange");
            return;
        }
        if (transform == null)
        {
            Debug.LogError(" OnDistrictChange on deleted Jammer " + name);
            return;
        }
        ChangeStatus();
    }


    bool AgentIsInSameDistrict()
    {
        if (transform == null)
            return false;

        District me = TileMap.Get().GetDistrict(transform.position);
        if (ProgressionManager.Get().CurrentDistrict != me)
            return false;

        return true;

    }

    public void SetPowered(int _flags)
    {
        ChangeStatus();
    }

    /// <summary>
    /// Ignores repeated values. Setting false also disables this component, and ChangeStatus then
    /// stops the effects, which need both the fog and the render-bubble flag.
    /// </summary>
    public void ChangeFogState(bool _enabled)
    {
        if (m_FogEnabled == _enabled)
            return;

        m_FogEnabled = _enabled;
        enabled = _enabled;
        ChangeStatus();
    }

    /// <summary>
    /// Works like ChangeFogState, then also toggles the breakable prop's working visuals. If the
    /// prop is already broken, it returns before touching them.
    /// </summary>
    public void ChangeRBState(bool _enabled)
    {
        if (m_RBEnabled == _enabled)
            return;

        m_RBEnabled     = _enabled;
        enabled = _enabled;

        ChangeStatus();

        BreakableProp iBreak    = GetComponent<BreakableProp>();

        if (iBreak.m_IsBroken == true)
            return;

        iBreak.m_working_visuals.gameObject.SetActive(_enabled);
        // The mesh is only found in Start when a Hardwireable is assigned.
        if (m_HardwireMesh != null)
            m_HardwireMesh.enabled              = _enabled;
    }

    /// <summary>
    /// Passive abilities follow the active state alone, while particles and enabled objects also
    /// need m_RBEnabled and m_FogEnabled. An active jammer with fog off keeps its abilities running
    /// but shows no effects. The icon is rebuilt on every call.
    /// </summary>
    void ChangeStatus()
    {
        bool active = IsActive();
        if (m_IOnOff != null) m_IOnOff.ChangeOnOffState(active);

        if (active)
        {
            if (m_Abilities != null)
            {
                m_Abilities.RestartAllPassiveAbilities();
            }
        }
        else
        {
            if (m_Abilities != null)
            {
                m_Abilities.CancelAllPassiveAbilities();
            }
        }

        if (active && m_RBEnabled && m_FogEnabled)
        {
            if (m_ParticleSystem != null)
            {
                m_ParticleSystem.Play();
            }

            if (m_EnabledObjects != null)
            {
                foreach (Transform transform in m_EnabledObjects)
                {
                    if (transform != null)
                    {
                        transform.gameObject.SetActive(true);
                    }
                }
            }
        }
        else
        {
            if (m_ParticleSystem != null)
            {
                m_ParticleSystem.Stop();
            }
            if (m_EnabledObjects != null)
            {
                foreach (Transform transform in m_EnabledObjects)
                {
                    if (transform != null)
                    {
                        transform.gameObject.SetActive(false);
                    }
                }
            }
        }

        UpdateIcon();
    }

    bool IsActive()
    {
        return m_Powered && !m_Hardwired && !m_IsStunned && AgentIsInSameDistrict();
    }

    DMMapIcon GetJammerIconTemplate()
    {
        if (IsActive())
        {
            return AIWorld.Get().m_JammerIcon;
        }
        else
        {
            return AIWorld.Get().m_JammerIconInactive;
        }
    }

    /// <summary>
    /// Destroys any existing icon and instantiates a fresh one from the active or inactive
    /// template. It is parented with worldPositionStays false, so it sits at the jammer's position.
    /// If AIWorld has no template for the current state, no icon remains.
    /// </summary>
    public void UpdateIcon()
    {
        if (this == null)
        {
            Debug.LogError(" null Jammer for Destroy mapicon");
            return;
        }             
        if (m_MapIcon != null)
        {
            m_MapIcon.transform.SetParent(null);
            Manager.Destroy(m_MapIcon.gameObject);
            m_MapIcon = null;
        }

        DMMapIcon template = GetJammerIconTemplate();
        if (template == null) return;

        m_MapIcon = (DMMapIcon)Instantiate(template, Vector3.zero, Quaternion.identity);

        if (m_MapIcon != null)
        {
            if (m_MapIcon.transform != null)
                if (gameObject != null)
                    m_MapIcon.transform.SetParent(gameObject.transform, false);
        }
    }

    /// <summary>
    /// After a hardwire, schedules HardwireReset on the child Hardwireable 900 seconds later
    /// through MonoBehaviour.Invoke.
    /// </summary>
    public void UpdateHardwired(bool isHardwired)
    {
        ChangeStatus();

        if (isHardwired)
        {
            GetComponentInChildren<Hardwireable>().Invoke("HardwireReset", 900.0f);
        }
    }

    public void AssignHardwireable(Hardwireable h)
    {
    }
    public void Death()
    { 
        SquadManager.RegisterDestruction(0.4f, transform.position, 1); 
    }

    public string GetMapToolTipText()
    {
        if (IsActive())
        {
            return TextManager.GetLoc("TOOLTIP_JAMMER_ACTIVE");
        }
        else
        {
            return TextManager.GetLoc("TOOLTIP_JAMMER_INACTIVE");
        }
    }

    public string GetMapLegendText()
    {
        return GetMapToolTipText();
    }

    void OnDestroy()
    {
        Debug.Log(" On Destroy of Jammer " + Utils.fullname(transform));
        if (m_Stunable != null)
            m_Stunable.OnStunnedChange -= OnStunnedChange;
        ProgressionManager pm = ProgressionManager.Get();
        if (pm != null)
            pm.OnDistrictChange -= OnDistrictChange;
        SaveGame.OnReset -= OnReset;
    }
}
