/*
 * Runs a frame-by-frame tutorial that teaches fast travel between relay beacons. PerformAction
 * skips the tutorial when the relay beacon manager reports the fast travel message as already
 * delivered. Otherwise the DoTutorial coroutine steps through TutorialState once per frame. It
 * waits until no agent is in relay range, then points at the closest active beacon and waits for a
 * beacon to be selected. Next it points at the entity info panel and waits for that beacon's
 * OnFastTravel event. Deselecting the beacon sends it back to the prompt; on finishing, it
 * deactivates itself and its parent and completes the parent quest element, while Destructor tears
 * down the lazily created UI.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class QDoFastTravelTutorial : QBase, IQ_Destructable
{
    public enum UIElement
    {
        infoPanel,
    }

    public Sprite m_LeftClickSprite;

    private TutorialPointerEx m_TutorialPointer;
    /// <summary>
    /// Fetched from the UI manager on first access and cached; Stop destroys it and clears the
    /// field, so the next access fetches a new one.
    /// </summary>
    public TutorialPointerEx TutorialPointer
    {
        get
        {
            if (m_TutorialPointer == null)
                m_TutorialPointer = Manager.GetUIManager().GetTutorialPointerEx();
            return m_TutorialPointer;
        }
    }

    private OffScreenPointer m_OffScreenPointer;
    /// <summary>
    /// The pointer colour is set only when a new pointer is fetched, not on every access.
    /// </summary>
    public OffScreenPointer OffScreenPointer
    {
        get
        {
            if (m_OffScreenPointer == null)
            {
                m_OffScreenPointer = Manager.GetUIManager().MapPingPointersUi.GetOffScreenPointer();
                m_OffScreenPointer.PointerColor = SrColors.PingOffScreenEntityTrackerColor;
            }
            return m_OffScreenPointer;
        }
    }

    private TutorialDetailPanel m_TutorialDetail;
    public TutorialDetailPanel TutorialDetail
    {
        get
        {
            return m_TutorialDetail ?? (m_TutorialDetail = Manager.GetUIManager().GetTutorialDetailPanel());
        }
    }

    /// <summary>
    /// Answers the base class's reload query with whether this object is currently active in the
    /// hierarchy.
    /// </summary>
    protected override bool ReactivateOnLoad()
    {
        return gameObject.activeInHierarchy;
    }

    protected override void PerformAction()
    {
        base.PerformAction();

        // When skipped, the object is only deactivated: DoTutorial never starts, so Completed is
        // not called on the parent quest element from here.
        if (RelayBeaconManager.Get().FastTravelMessageDelivered())
        {
            Debug.LogWarning("Player already knows how to fast travel, skipping tutorial");
            gameObject.SetActive(false);
        }
        else
        {
            StartCoroutine(DoTutorial());
        }
    }

    private enum TutorialState
    {
        waitToMoveAwayFromRelayBeacon,
        promptSelectBeacon,
        waitForSelectBeacon,
        showHowToFastTravel,
        waitForComplete,
        Complete,
    }

    private TutorialState m_TutorialState;
    /// <summary>
    /// Set only by OnFastTravel; nothing in this class sets it back to false.
    /// </summary>
    private bool m_FastTraveled;

    IEnumerator DoTutorial()
	{
        m_TutorialState = TutorialState.waitToMoveAwayFromRelayBeacon;

        // Kept across frames. It starts as the closest active beacon and is replaced by whichever
        // beacon the player actually selects.
        RelayBeacon beacon = null;

        // Polls once per frame through the yield at the bottom, and stops on Complete or as soon
        // as this object is no longer active in the hierarchy.
        while (gameObject.activeInHierarchy && m_TutorialState != TutorialState.Complete)
        {
            switch (m_TutorialState)
            {
                case TutorialState.waitToMoveAwayFromRelayBeacon:
                    // Advances only once every agent is out of relay range; with no agents at all,
                    // Exists returns false and it advances on the first frame.
                    if (!AgentAI.GetAgents().Exists(a => a.IsInRangeOfRelay()))
                    {
                        m_TutorialState = TutorialState.promptSelectBeacon;
                    }
                    break;
                case TutorialState.promptSelectBeacon:
                    
                    // The closest beacon to the camera target is looked up only while none is
                    // known; if none is found, the break retries on the next frame without showing
                    // anything.
                    if (beacon == null)
                    {
                        beacon = RelayBeaconManager.Get().GetClosestActiveBeacon(Manager.GetCamera().GetTargetPos());
                    }

                    if (beacon == null) break;

                    // The text is passed as a lambda rather than a string, with the left-click
                    // sprite anchored on the beacon's transform.
                    TutorialPointer.ShowPointer(() => GetLoc("TUTE_FAST_TRAVEL_01"), m_LeftClickSprite, beacon.transform);
                    TutorialPointer.MoveToTop();

                    // Keeps an off-screen indicator aimed at the beacon; the property fetches a
                    // fresh pointer if the previous one was destroyed in showHowToFastTravel.
                    OffScreenPointer.Target = beacon.transform;

                    TutorialDetail.Show(() => GetLoc("TUTE_FAST_TRAVEL_02"));
                    TutorialDetail.MoveToTop();

                    m_TutorialState = TutorialState.waitForSelectBeacon;
                    break;
                case TutorialState.waitForSelectBeacon:
                    // Any selected beacon counts, not only the prompted one, so picking a
                    // different beacon still advances and later steps track that beacon.
                    var b = GetSelectedRelayBeacon();
                    if(b != null)
                    {
                        beacon = b;
                    }
                    if (beacon.IsSelected())
                    {
                         m_TutorialState = TutorialState.showHowToFastTravel;
                    }
                    break;
                case TutorialState.showHowToFastTravel:
                    // Losing the selection before this step runs returns to the prompt, which
                    // shows the pointers again.
                    if (!beacon.IsSelected())
                    {
                        m_TutorialState = TutorialState.promptSelectBeacon;
                    }
                    else
                    {
                        TutorialPointer.ShowPointer(()=>GetLoc("TUTE_FAST_TRAVEL_03"), null, this.GetUIElementRef(UIElement.infoPanel), Vector2.zero, new Vector3(1.75f, 0.75f));
                        // The off-screen pointer is no longer needed once the beacon is selected;
                        // nulling the field lets the property fetch a new one if the prompt is
                        // reached again.
                        Destroy(m_OffScreenPointer.gameObject);
                        m_OffScreenPointer = null;
                        // Subscribed here and removed on both exits from waitForComplete, so
                        // looping back through this step does not stack a second handler.
                        beacon.OnFastTravel += OnFastTravel;
                        m_TutorialState = TutorialState.waitForComplete;
                    }
                    break;
                case TutorialState.waitForComplete:
                    // Deselecting before travelling drops the handler and restarts from the
                    // prompt.
                    if (!beacon.IsSelected())
                    {
                        m_TutorialState = TutorialState.promptSelectBeacon;
                        beacon.OnFastTravel -= OnFastTravel;
                    }
                    else if (m_FastTraveled)
                    {
                        m_TutorialState = TutorialState.Complete;
                        beacon.OnFastTravel -= OnFastTravel;
                    }
                    break;
                case TutorialState.Complete:
                    break;
            }

            yield return null;
        }

        Debug.Log("Skills tutorial finished");

        // The parent is deactivated first, then this object; after that, the nearest parent quest
        // element is found and marked completed.
        transform.parent.gameObject.SetActive(false);
        gameObject.SetActive(false);

        var e = QuestElement.FindParentQuestElement(transform);
        e.Completed();
	}

    private void OnFastTravel(RelayBeacon r)
    {
        m_FastTraveled = true;
    }

    /// <summary>
    /// Called through IQ_Destructable to tear down any tutorial UI this object fetched.
    /// </summary>
    public void Destructor()
    {
        Stop();
    }

    /// <summary>
    /// Only UI that was actually fetched is non-null here; each piece's GameObject is destroyed and
    /// its field cleared so the lazy properties start fresh.
    /// </summary>
    private void Stop()
    {
        if (m_TutorialPointer != null)
        {
            Destroy(m_TutorialPointer.gameObject);
            m_TutorialPointer = null;
        }
        if (m_OffScreenPointer != null)
        {
            Destroy(m_OffScreenPointer.gameObject);
            m_OffScreenPointer = null;
        }
        if(m_TutorialDetail != null)
        {
            Destroy(m_TutorialDetail.gameObject);
            m_TutorialDetail = null;
        }
    }

    /// <summary>
    /// Looks up the localized text for the token and passes it through GenericFiltering before
    /// returning it.
    /// </summary>
    protected string GetLoc(string token)
    {
        return TextManager.GenericFiltering(TextManager.GetLoc(token));
    }

    /// <summary>
    /// Resolves a UI element to the transform the pointer anchors to; infoPanel maps to the entity
    /// info panel, and anything else gives null.
    /// </summary>
    private Transform GetUIElementRef(UIElement element)
    {
        switch (element)
        {
            case UIElement.infoPanel:
                return Manager.GetUIManager().m_EntityInfoPanelUi.transform;
            default:
                return null;
        }
    }

    /// <summary>
    /// Scans the manager's beacon list in order and returns the first selected beacon, or null when
    /// none is selected.
    /// </summary>
    private RelayBeacon GetSelectedRelayBeacon()
    {
        for (int i = 0; i < RelayBeaconManager.Get().m_Beacons.Count; i++)
        {
            if(RelayBeaconManager.Get().m_Beacons[i].IsSelected())
            {
                return RelayBeaconManager.Get().m_Beacons[i];
            }
        }

        return null;
    }
}
