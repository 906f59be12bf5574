/*
 * Works out whether a camera or terminal in a CCTV network counts as hacked, then pushes that
 * state and hack progress through the network. A node is hacked when its own Hackable says so or
 * when its parent CCTVNetwork is hacked, so the check walks up the chain. UpdateState hands the
 * state to the camera, switches the node's connection, rebuilds the map icon and then asks
 * NetworkedNode to propagate. UpdateTimer copies progress and the icon sprite the same way and
 * raises TrackerDirty so the tracker redraws.
 */
using System;
using Assets.Scripts.ui.Tracker;
using UnityEngine;

[RequireComponent(typeof(NetworkedNode))]
public class CCTVNetwork : MonoBehaviour, NetworkedNode.INetworkedNode, ITrackerActivityTimerQuery, ITrackerQuery, UIEntityInfo.IInfoProvider
{
    public event EventHandler TrackerDirty;
    private bool IsHacked
    {
        get
        {
            // The node's own hack is checked first, then m_Parent recursively. A node with neither
            // reports false.
            if(m_Hackable != null && m_Hackable.IsHacked())
            {
                return true;
            }
            return m_Parent != null && m_Parent.IsHacked;
        }
    }
    public bool IsCamera { get { return m_cctv != null; } }
    public bool IsTerminal { get { return m_IsTerminal; } }

    private CctvCamera m_cctv;
    private float m_CurrentPropagateTime;
    private Sprite m_TimerIconSprite;
    private NetworkedNode m_NetworkedNode;
    private DMMapIcon m_StateMapIcon;
    private bool m_IsTerminal;
    private Hackable m_Hackable;
    /// <summary>
    /// Set in Awake to the first non-null parent that has a CCTVNetwork. Later parents are ignored.
    /// </summary>
    private CCTVNetwork m_Parent;

    private void Awake()
    {
        m_cctv = GetComponent<CctvCamera>();
        m_NetworkedNode = GetComponent<NetworkedNode>();
        // Inactive children are included, so a disabled Hackable still makes this node a terminal.
        m_Hackable = gameObject.GetComponentInChildren<Hackable>(true);
        m_IsTerminal = m_Hackable != null;
        foreach (var parent in m_NetworkedNode.m_Parents)
        {
            if (parent == null)
            {
                Debug.LogError(" null NetworkedNode in CCTVNetwork m_NetworkedNode.m_Parents[] " + Utils.fullname(this.transform), this.gameObject);
            }
            else
            {
                m_Parent = parent.GetComponent<CCTVNetwork>();
                if (m_Parent != null)
                    break;
            }
        }
        SaveGame.OnReset += OnReset;
    }

    private void Start()
    {
        // The first update passes false, so the starting state is applied without sound.
        UpdateState(false);
    }

    private void OnDestroy()
    {
        SaveGame.OnReset -= OnReset;
    }

    private void OnReset(int pass, bool lastPass)
    {
        if (pass == 0)
        {
            MSG_Regenerate();
            UpdateState(false);
        }
    }
    public void Death()
    {
        UpdateState(true);
    }

    public void MSG_Regenerate()
    {
        UpdateState(true);
    }

    public void MSG_Hacked(bool val)
    {
        // The argument is not used; the hacked state is always recomputed from IsHacked.
        UpdateState(true);
    }

    public string GetDescription()
    {
        var ret = TextManager.GetLoc("INFO_DESC_CCTV_NETWORK");
        return ret;
    }

    public string GetSummary()
    {
        return string.Empty;
    }

    public int GetOrderOffset()
    {
        return 0;
    }
    
    /// <summary>
    /// Unlike IsHacked, only a Hackable on this GameObject itself counts, not one on a child.
    /// Otherwise the answer comes from the first parent that has a CCTVNetwork.
    /// </summary>
    public bool IsConnectedH()
    {
        if(GetComponent<Hackable>() != null)
        {
            return true;
        }
        var node = GetComponent<NetworkedNode>();
        if (node != null)
        {
            foreach (var parent in node.m_Parents)
            {
                var networkParent = parent.GetComponent<CCTVNetwork>();
                if (networkParent != null)
                {
                    return networkParent.IsConnectedH();
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Only terminals get an icon, and any existing icon is destroyed first. For a camera, dead
    /// wins over stunned, which wins over hacked, so a destroyed hacked camera shows the destroyed
    /// icon. A terminal that is not a camera shows an icon only while hacked.
    /// </summary>
    public void UpdateStateMapIcon()
    {
        if (!IsTerminal)
        {
            return;
        }
        if(m_StateMapIcon != null)
        {
            Manager.Destroy(m_StateMapIcon.gameObject);
        }
        if (m_cctv != null)
        {
            if(m_cctv.State == CctvCamera.CCTVState.dead)
            {
                m_StateMapIcon = Instantiate(AIWorld.Get().m_MapIconDestroyed);
            }
            else if(m_cctv.State == CctvCamera.CCTVState.stunned)
            {
                m_StateMapIcon = Instantiate(AIWorld.Get().m_MapIconDisabled);
            }
            else if (IsHacked)
            {
                m_StateMapIcon = Instantiate(AIWorld.Get().m_MapIconHacked);
            }
        }
        else if (IsHacked)
        {
            m_StateMapIcon = Instantiate(AIWorld.Get().m_MapIconHacked);
            if(m_StateMapIcon != null)
                m_StateMapIcon.transform.SetParent(transform, false);
        }
        if (m_StateMapIcon != null)
            m_StateMapIcon.transform.SetParent(transform, false);

    }

    public void UpdateState(bool _sound)
    {
        if(m_cctv != null)
        {
            m_cctv.MSG_Hacked(IsHacked);
        }
        // Hacked nodes drop their connection and unhacked nodes restore it.
        if (IsHacked)
        {
            m_NetworkedNode.DeactivateConnection();
        }
        else
        {
            m_NetworkedNode.ActivateConnection();
        }

        UpdateStateMapIcon();

        m_NetworkedNode.PropagateUpdateState(_sound);
    }

    public void UpdateTimer()
    {
        // Cleared first, so an unhacked node reports zero progress and no icon, and
        // ShouldTrackerBeVisible then returns false.
        m_CurrentPropagateTime = 0f;
        m_TimerIconSprite = null;
        if(IsHacked)
        {
            if(m_Parent != null)
            {
                m_CurrentPropagateTime = m_Parent.GetActivityProgress();
                m_TimerIconSprite = m_Parent.GetActivityTimerIconSprite();
            }
            // The node's own Hackable is read after the parent, so its progress and icon override
            // the parent's.
            if(m_Hackable != null)
            {
                m_CurrentPropagateTime = m_Hackable.GetActivityProgress();
                m_TimerIconSprite = m_Hackable.GetActivityTimerIconSprite();
            }
        }

        m_NetworkedNode.PropagateUpdateTimer();
        SetDirty();
    }

    public Sprite GetActivityTimerIconSprite()
    {
        return m_TimerIconSprite;
    }

    public float GetActivityProgress()
    {
        return m_CurrentPropagateTime;
    }

    private void SetDirty()
    {
        if (TrackerDirty != null)
        {
            TrackerDirty(this, null);
        }
    }

    public bool ShouldTrackerBeVisible()
    {
        return m_TimerIconSprite != null;
    }

    public bool ShowAndFadeTrackerOnMouseOver()
    {
        return false;
    }

    public bool ShowAndFadeTrackerOnStatusChange()
    {
        return false;
    }

    public bool ShowAndFadeTrackerOnAiEvent(AIEventNotification aiEvent)
    {
        return false;
    }

    public bool HideTracker()
    {
        return false;
    }
}
