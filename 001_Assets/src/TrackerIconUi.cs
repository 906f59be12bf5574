using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The tracker icon of a target: the sprite and colours of the first ITrackerIconQuery on it that
/// has a sprite, and a marker while any query reports carried items.
/// </summary>
public class TrackerIconUi : MonoBehaviour
{
    [Tooltip("Displays the tracker icon")]
    public Image m_IconImage;

    [Tooltip("Background of the icon, tinted by the query")]
    public Image m_BackgroundImage;

    [Tooltip("Shown while the target carries items")]
    public GameObject m_CarryingItemsObject;

    protected ITrackerIconQuery[] m_TrackerIconQueries;
    private Transform m_Target;

    public Transform Target
    {
        get { return m_Target; }
        set
        {
            m_Target = value;
            m_TrackerIconQueries = m_Target == null ? null : m_Target.gameObject.GetInterfaces<ITrackerIconQuery>();
            UpdateIcon();
        }
    }

    // The queries are asked each time the icon is drawn.
    void LateUpdate()
    {
        UpdateIcon();
    }

    public void UpdateIcon()
    {
        ITrackerIconQuery query = null;
        bool carryingItems = false;
        if (m_TrackerIconQueries != null)
        {
            foreach (ITrackerIconQuery q in m_TrackerIconQueries)
            {
                carryingItems |= q.GetTrackerShowCarryingItems();
                if (query == null && q.GetTrackerIconSprite() != null)
                {
                    query = q;
                }
            }
        }

        m_IconImage.sprite = query != null ? query.GetTrackerIconSprite() : null;
        m_IconImage.enabled = query != null;
        if (query != null)
        {
            m_IconImage.color = query.GetTrackerIconColor();
            if (m_BackgroundImage != null)
            {
                m_BackgroundImage.color = query.GetTrackerIconBackgroundColor();
            }
        }
        if (m_CarryingItemsObject != null)
        {
            m_CarryingItemsObject.SetActive(carryingItems);
        }
    }
}
