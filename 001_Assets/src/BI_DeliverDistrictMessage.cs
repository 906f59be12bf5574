/*
 * Delivers a district's next message when an interaction with this object completes and the
 * message manager has not yet recorded this source, then shows a map icon. The source is
 * identified by this object's PGuid. The icon is refreshed on enable, after a save finishes
 * loading, and whenever the message manager's state changes. The summary text tells whether
 * delivery is still pending.
 */
using UnityEngine;

[RequireComponent(typeof(PGuid))]
class BI_DeliverDistrictMessage : MonoBehaviour, BasicInteractable.IBasicInteractableExtension, UIEntityInfo.IInfoProvider
{
    [Tooltip("District for which to deliver the message. If NONE then will attempt to determine location based on attached GameObject")]
    public District m_District;

    [Tooltip("This icon is shown on the map once the message has been delivered to player")]
    public DMMapIcon m_MessageDeliveredIcon;
    protected DMMapIcon m_MapIconInstance;

    public District District
    {
        get
        {
            // NONE means the district is looked up from the tile under this object, again on every
            // read.
            return (m_District == District.NONE) ? TileMap.Get().GetDistrict(gameObject.transform.position) : m_District;
        }
    }

    public bool IsInteractable(AIEntity aie)
	{
		return true;
	}

    public void InteractionStart(AIEntity aie)
    {
    }

    void Awake()
    {
        SaveGame.OnLoadComplete += OnLoadGameComplete;
        MessageManager mm = Manager.GetMessageManager();
        mm.OnStateChange += OnMessageManagerStateChange;
    }

    private void OnMessageManagerStateChange()
    {
        UpdateMapIcon();
    }

    void OnDestroy()
    {
        SaveGame.OnLoadComplete -= OnLoadGameComplete;
        // Checked so that unsubscribing never touches a missing message manager.
        if (Manager.GetMessageManager())
        {
            MessageManager mm = Manager.GetMessageManager();
            mm.OnStateChange -= OnMessageManagerStateChange;
        }
    }

    public void InteractionLogic(AIEntity aie)
    {
    }

    public void InteractionEnd(AIEntity aie)
    {
        // Once the manager reports this source as delivered, later completed interactions do
        // nothing here.
        if (!HasMessageBeenDelivered())
        {
            // Send next district message, to controller
            Manager.GetMessageManager().DeliverNextDistrictMessage(District, GetSourceId());

            // Remote clients skip the autosave.
            if (!SrNetworkManager.RemoteClient)
                Manager.ptr.AutoSave(); // Save the game
            UpdateMapIcon();
        }
    }

    private string GetSourceId()
    {
        return gameObject.GetComponent<PGuid>().Guid.ToString();
    }

    public void InteractionCancel(AIEntity aie)
    {
    }

    public bool ShouldFinishInteraction(AIEntity aie)
    {
        return false;
    }

    public void ApplyNonInteractive()
    {
    }

    protected void UpdateMapIcon()
    {
        if (HasMessageBeenDelivered())
        {
            // Created at most once; parenting without keeping world position places it at this
            // object's local origin.
            if (m_MapIconInstance == null && m_MessageDeliveredIcon != null)
            {
                m_MapIconInstance = GameObject.Instantiate(m_MessageDeliveredIcon, Vector3.zero, Quaternion.identity) as DMMapIcon;
                m_MapIconInstance.transform.SetParent(transform, false);
            }
        }
        else if (m_MapIconInstance != null)
        {
            Manager.Destroy(m_MapIconInstance.gameObject);
        }
    }

    void OnEnable()
    {
        UpdateMapIcon();
    }

    private bool HasMessageBeenDelivered()
    {
        // The manager is queried with the hash code of the GUID string, not the string itself.
        return Manager.GetMessageManager().DeliveredFromSource(GetSourceId().GetHashCode());
    }

    private void OnLoadGameComplete()
    {
        UpdateMapIcon();
    }

    // UIEntityInfo interface methods
    public string GetDescription()
    {
        return string.Empty;
    }

    public string GetSummary()
    {
        string summaryText = "\n" + TextManager.GetLoc("DELIVER_DISTRICT_MESSAGE");
        if(!HasMessageBeenDelivered())
            summaryText += TextManager.GetLoc("DELIVER_DISTRICT_MESSAGE_INCOMPLETE");
        else
            summaryText += TextManager.GetLoc("DELIVER_DISTRICT_MESSAGE_COMPLETE");
        return summaryText;
    }

    public int GetOrderOffset()
    {
        return 0;
    }
}
