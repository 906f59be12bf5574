/*
 * Keeps one minimap icon in step with the state of an AI entity. Awake caches the UID and AIEntity
 * components and subscribes to the entity's visibility-change and despawn notifications. Start and
 * every notification run UpdateMapIcon, which ranks death, visibility, agent or hijack status,
 * scanned VIP status and faction hostility into a single icon state. SetIconState swaps the icon
 * only when that state actually changes. A despawn unsubscribes both callbacks so that Respawned
 * can subscribe again, and OnDestroy removes any icon still shown.
 */
using UnityEngine;

public class DMMapIconSR : MonoBehaviour, IRespawnable
{
    private UID m_UID;
    private AIEntity m_AIEntity;
    private GameObject m_MapIcon;
    /// <summary>
    /// This guards against registering the callbacks twice; it is set in Respawned and cleared when
    /// a despawn notification arrives.
    /// </summary>
    private bool m_EventsAreRegistered;
    /// <summary>
    /// Starts as none, which matches having no icon; SetIconState compares against it to skip
    /// redundant icon swaps.
    /// </summary>
    private IconState m_IconState;
    protected Renderer m_Renderer;

    private enum IconState
    {
        none,
        civ,
        enemy,
        agent,
        vip
    }

    public GameObject MapIcon
    {
        get
        {
            return m_MapIcon;
        }

        set
        {
            // Only a real change fires OnMapIconChanged, so assigning the same object again does
            // not rerun subclass setup.
            if (m_MapIcon != value)
            {
                m_MapIcon = value;
                OnMapIconChanged();
            }
        }
    }

    protected virtual void OnMapIconChanged()
    {
    }

    protected virtual void Awake()
    {
        m_UID = GetComponent<UID>();
        m_AIEntity = GetComponent<AIEntity>();
        // The first subscription goes through the same path that is used after a respawn.
        Respawned(_fromNetwork: false);
    }

    private void Start()
    {
        UpdateMapIcon();
    }

    public void Respawned(bool _fromNetwork)
    {
        if (!m_EventsAreRegistered)
        {
            m_EventsAreRegistered = true;
            m_AIEntity.RegisterEventCallback(
                _event   : AIEventNotification.VisibilityChange,
                _callback: AIEntityEventCallback
            );

            m_AIEntity.RegisterEventCallback(
                _event   : AIEventNotification.Despawn,
                _callback: AIEntityEventCallback
            );
        }
    }

    public virtual void UpdateMapIcon()
    {
        IconState state = IconState.none;
        if (DebugOptions.ms_DebugEnabled)
        {
            m_AIEntity.CheckRegisterEventCallback(
                _event   : AIEventNotification.Despawn,
                _callback: AIEntityEventCallback
            );

            m_AIEntity.CheckRegisterEventCallback(
                _event   : AIEventNotification.VisibilityChange,
                _callback: AIEntityEventCallback
            );
        }

        // A dead or invisible entity keeps the state none; SetIconState then removes any existing
        // icon and adds nothing.
        if (!m_UID.m_Dead && m_AIEntity.m_IsVisible)
        {
            // The branch order sets priority. An agent or hijacked entity shows as an agent even
            // if it is a VIP or hostile. A VIP gets its own icon only after being scanned; before
            // that it falls through to the faction check.
            if (m_AIEntity is AgentAI || m_AIEntity.m_UID.m_IsHijacked)
            {
                state = IconState.agent;
            }
            else if (VIP.IsVIP(transform) && m_AIEntity.HasBeenScanned)
            {
                state = IconState.vip;
            }
            else if (FactionManager.Get().IsEnemy(m_UID.m_Group, GroupID.Resistance))
            {
                // Hostility is checked only against GroupID.Resistance, and anything that is not
                // hostile ends as civ.
                state = IconState.enemy;
            }
            else
            {
                state = IconState.civ;
            }
        }

        SetIconState(state);
    }

    private void SetIconState(IconState state)
    {
        // When the state is unchanged the existing icon is kept, so repeated notifications do not
        // recreate it.
        if (m_IconState != state)
        {
            // Clear resets the state to none only when an icon existed; the new state is then
            // stored either way.
            Clear();

            m_IconState = state;

            switch (m_IconState)
            {
                case IconState.civ:
                    MapIcon = Manager.GetMiniMap().AddSimpleIcon(AIWorld.Get().m_MapIconCivOP, transform).gameObject;
                    break;
                case IconState.enemy:
                    MapIcon = Manager.GetMiniMap().AddSimpleIcon(AIWorld.Get().m_MapIconEnemyOP, transform).gameObject;
                    break;
                case IconState.agent:
                    MapIcon = Manager.GetMiniMap().AddSimpleIcon(AIWorld.Get().m_MapIconAgentOP, transform).gameObject;
                    break;
                case IconState.vip:
                    MapIcon = Manager.GetMiniMap().AddSimpleIcon(AIWorld.Get().m_MapIconVipOP, transform).gameObject;
                    break;
            }
        }
    }

    private void Clear()
    {
        if (MapIcon != null)
        {
            Manager.GetMiniMap().DestroySimpleIcon(MapIcon.transform);
            MapIcon = null;
            m_IconState = IconState.none;
        }
    }

    private void OnDestroy()
    {
        // Removes the icon from the minimap so that it does not outlive this object.
        Clear();
    }

    public void AIEntityEventCallback(AIEntity _target, AIEventNotification _event)
    {
        if (_event == AIEventNotification.Despawn)
        {
            // Clearing the flag lets the next Respawned call register both callbacks again.
            m_EventsAreRegistered = false;
            m_AIEntity.UnRegisterEventCallback(
                _event   : AIEventNotification.VisibilityChange,
                _callback: AIEntityEventCallback
            );

            m_AIEntity.UnRegisterEventCallback(
                _event   : AIEventNotification.Despawn,
                _callback: AIEntityEventCallback
            );
        }

        // This runs for both notification kinds, after any unregistering, so the icon reflects the
        // entity's state at that moment.
        UpdateMapIcon();
    }
}
