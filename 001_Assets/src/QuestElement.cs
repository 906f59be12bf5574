/*
 * Represents one quest node in a transform hierarchy, tracking an inactive, active or complete
 * state and saving it with a new flag through SaveQuestElement. PerformAction activates the quest.
 * Completed is called directly or once every mandatory quest has raised OnQuestComplete; it moves
 * the quest to complete, which enables completion objects, removes pings, may autosave and reports
 * to the network quest player. Several lookups walk the quest's own subtree breadth-first and stop
 * at nested QuestElements, so each child quest owns its descendants. That walk feeds ping targets,
 * reward text and QBase collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Messaging;
using static EventPopUpUi;
using UnityEngine;
using UnityEngine.UI;

public class QuestElement : QBase, EventPopUpMessage.IMessageCommandObj
{
    /// <summary>
    /// SetState acts only on a real change of state, and only the complete state has side effects.
    /// </summary>
    public enum QuestState
    {
        inactive,
        active,
        complete
    }

    public delegate void QuestCompleteDelegate(QuestElement questElement);

    /// <summary>
    /// GetSubQuests skips hidden children, so they also drop out of the recursion in
    /// IsFlaggedAsNew.
    /// </summary>
    [TooltipAttribute("Hidden quests will still run like a normal quest, but they will not appear in mission control or trigger a mission debriefing.")]
    public bool m_Hidden;

    [TooltipAttribute("Will trigger display of debriefing screen when complete.")]
    public bool m_ShowDebrief = true;

    /// <summary>
    /// Holds a localisation key rather than display text; GetTitle looks it up and filters the
    /// result.
    /// </summary>
    public string m_Title = string.Empty;
    /// <summary>
    /// Each object here is switched on when the quest completes; an empty list is logged as an
    /// error but completion still proceeds.
    /// </summary>
    public List<Transform> m_CompleteElements = new List<Transform>();
    /// <summary>
    /// -1 means unset; OnEnable treats zero and above as a location id.
    /// </summary>
    [HideInInspector]
    public int m_WakeOnLocation = -1;
    [HideInInspector]
    public List<int> m_WakeOnLocationList = new List<int>();
    /// <summary>
    /// Each entry must carry an IQ_GetDescriptions_NEW implementation; null entries are skipped,
    /// and so are inactive ones unless the debug option shows all quest text.
    /// </summary>
    public List<Transform> m_DescriptionObjects = new List<Transform>();
    /// <summary>
    /// When every quest listed here completes, this quest completes itself; the subscriptions are
    /// made in Awake.
    /// </summary>
    public List<QuestElement> m_MandatoryQuests = new List<QuestElement>();
    public QSelectLocation m_Location;
    public QSpawnVIP m_VIP;

    /// <summary>
    /// Changed only through SetQuestPing; while true, CanActivatePing returns false and
    /// CanRemovePing returns true.
    /// </summary>
    private bool m_PingsActivated;
    private QuestState m_State = QuestState.inactive;
    private bool m_IsNew;

    /// <summary>
    /// A single reward entry that is reused, with its text rebuilt on each GetDescriptionData call.
    /// </summary>
    private QuestBase.DescriptionData m_RewardDescription = new QuestBase.DescriptionData();

    [TooltipAttribute("If true then when shown/selected in MissionDebrief window, this elements title replaces standard \"Mission Complete\" heading (and sub-heading is not shown)")]
    public bool m_MissionDebriefHeading;

    public event QuestCompleteDelegate OnQuestComplete;

    /// <summary>
    /// The pings last handed to MapPing, kept so that ClearPings removes exactly those before a new
    /// set is gathered.
    /// </summary>
    private List<Transform> m_CurrentlyActivePings = new List<Transform>();


    /// <summary>
    /// Breadth-first walk of the descendants, using the list as a queue. A child carrying its own
    /// QuestElement is skipped together with its whole subtree, so the results belong to this quest
    /// only. The root object itself is never checked.
    /// </summary>
    public static List<T> GetElementsWithComponent<T>(QuestElement e) where T : MonoBehaviour
    {
        List<T> list = new List<T>();
        List<Transform> list2 = new List<Transform>();
        foreach (Transform item in e.transform)
        {
            list2.Add(item);
        }

        while (list2.Count > 0)
        {
            Transform transform = list2[0];
            list2.RemoveAt(0);
            if (transform.GetComponent<QuestElement>() == null)
            {
                T component = transform.GetComponent<T>();
                if (component != null)
                {
                    list.Add(component);
                }

                foreach (Transform item2 in transform)
                {
                    list2.Add(item2);
                }
            }
        }

        return list;
    }
    
    /// <summary>
    /// Same walk as GetElementsWithComponent, but matches through GetInterface, so types that are
    /// not MonoBehaviours can be collected.
    /// </summary>
    public static List<T> GetElementsWithInterface<T>(QuestElement e) where T : class
    {
        List<T> list = new List<T>();
        List<Transform> list2 = new List<Transform>();
        foreach (Transform item in e.transform)
        {
            list2.Add(item);
        }

        while (list2.Count > 0)
        {
            Transform transform = list2[0];
            list2.RemoveAt(0);
            if (transform.GetComponent<QuestElement>() == null)
            {
                T found = transform.gameObject.GetInterface<T>();
                if (found != null)
                {
                    list.Add(found);
                }

                foreach (Transform item2 in transform)
                {
                    list2.Add(item2);
                }
            }
        }

        return list;
    }

    public override QSave ToSave()
    {
        return new SaveQuestElement(this);
    }

    /// <summary>
    /// Base data is restored first. State and the new flag are copied only from a SaveQuestElement;
    /// for any other save they keep their current values and a warning is logged.
    /// </summary>
    public override void FromSave(QSave a)
    {
        base.FromSave(a);
        if (a is SaveQuestElement)
        {
            SaveQuestElement saveQuestElement = (SaveQuestElement) a;
            // Assigned directly rather than through SetState, so loading a complete quest does not
            // enable completion objects, remove pings or autosave.
            m_State = saveQuestElement.m_State;
            m_IsNew = saveQuestElement.m_IsNew;
        }
        else
        {
            Debug.LogWarning("Trying to load SaveQuestElement with invalid info: " + a);
        }
    }
    
    /// <summary>
    /// The search starts at the parent, so this element itself is never returned; at the hierarchy
    /// root the result is null.
    /// </summary>
    public QuestElement ParentQuest
    {
        get
        {
            return (transform.parent == null) ? null : TransformExtensions.GetComponentInParent<QuestElement>(transform.parent, true);
        }
    }

    public bool PingsActivated
    {
        get
        {
            return m_PingsActivated;
        }
    }

    /// <summary>
    /// Unlike ParentQuest, this checks t itself first, then walks up until a QuestElement is found
    /// or the root is passed; it returns null if none is found.
    /// </summary>
    public static QuestElement FindParentQuestElement(Transform t)
    {
        QuestElement questElement = t.GetComponent<QuestElement>();
        for (Transform transform = t.parent; questElement == null && transform != null; transform = transform.parent)
        {
            questElement = transform.GetComponent<QuestElement>();
        }
        return questElement;
    }

    /// <summary>
    /// The reward entry starts as new and unseen with placeholder text, which GetDescriptionData
    /// later replaces.
    /// </summary>
    private void Awake()
    {
        m_RewardDescription.m_IsNew = true;
        m_RewardDescription.m_HasBeenSeen = false;
        m_RewardDescription.m_LocTitle = TextManager.GetLoc("REWARD_TITLE", true, false);
        m_RewardDescription.m_Translation = TextManager.GenericFiltering("<HIGHLIGHT>???</HIGHLIGHT>");
        m_RewardDescription.m_ExpandDescriptionOnDebrief = ExpandBehaviour.Expand;
        ConfigureMandatoryQuests();
    }

    private void ConfigureMandatoryQuests()
    {
        if (m_MandatoryQuests.Count > 0)
        {
            foreach (QuestElement item in m_MandatoryQuests)
            {
                // Null entries are logged and skipped so that the remaining subscriptions still
                // happen.
                if (item == null)
                {
                    Debug.LogError("Null found in Mandatory Quests list");
                }
                else
                {
                    item.OnQuestComplete += OnMandatoryQuestComplete;
                }
            }
        }
    }

    private void Start()
    {
    }

    /// <summary>
    /// Activation path: the quest becomes active and is flagged as new, which drives the blinking
    /// button marker, before the networked bit is updated.
    /// </summary>
    protected override void PerformAction()
    {
        base.PerformAction();
        SetState(QuestState.active);
        SetIsNew(true);
        UpdateNetworkedQuestBit();
    }

    /// <summary>
    /// The guard makes completion happen once: a second call neither raises OnQuestComplete again
    /// nor reports to the network quest player again. The state is set before the event fires, so
    /// subscribers see this quest as complete, including a dependent quest's All check.
    /// </summary>
    public void Completed()
    {
        if (!IsCompleted())
        {
            SetState(QuestState.complete);
            if (OnQuestComplete != null)
            {
                OnQuestComplete(this);
            }

            Manager.GetQuestManager().GetNetworkQuestPlayer().CompleteQuest(base.m_ID);
        }
    }

    /// <summary>
    /// Runs each time a mandatory quest completes. For example, with three mandatory quests the
    /// first two calls do nothing and the third triggers Completed.
    /// </summary>
    protected void OnMandatoryQuestComplete(QuestElement questElement)
    {
        if (m_MandatoryQuests.All((QuestElement x) => x.IsCompleted()))
        {
            Completed();
        }
    }

    /// <summary>
    /// Recurses through direct children that are QuestElements and returns true at the first one
    /// that is incomplete or has an incomplete quest below it. Children without a QuestElement are
    /// not searched into, so quests nested under plain objects are not seen.
    /// </summary>
    public bool HasIncompleteChildQuests(bool includeInactive)
    {
        foreach (Transform item in transform)
        {
            // With includeInactive false, children that are inactive in the hierarchy are skipped
            // entirely.
            if (!includeInactive)
            {
                if (!item.gameObject.activeInHierarchy)
                {
                    continue;
                }
            }

            QuestElement component = item.GetComponent<QuestElement>();
            if (component != null && (!component.IsCompleted() || component.HasIncompleteChildQuests(includeInactive)))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Checks only direct children and returns true as soon as one carries a QuestElement.
    /// </summary>
    public bool HasChildQuests(bool includeInactive = true)
    {
        foreach (Transform item in transform)
        {
            if (!includeInactive)
            {
                if (!item.gameObject.activeInHierarchy)
                {
                    continue;
                }
            }

            if (item.GetComponent<QuestElement>() != null)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// flag records whether the quest was already complete before the change, so the autosave runs
    /// only on a real transition into complete, and never on a remote client.
    /// </summary>
    private void SetState(QuestState s)
    {
        if (m_State != s)
        {
            bool flag = IsCompleted();
            m_State = s;
            switch (m_State)
            {
                case QuestState.active:
                   break;
                case QuestState.complete:
                    // A completed quest is no longer flagged as new itself, though IsFlaggedAsNew
                    // can still report new sub-quests.
                    m_IsNew = false;
                    if (m_CompleteElements.Count == 0)
                    {
                        Debug.LogError("Completing a quest with no completion objects.", transform);
                    }

                    foreach(Transform m_CompleteElement in m_CompleteElements)
                    {
                        m_CompleteElement.gameObject.SetActive(true);
                    }

                    RemovePings();
                    if (!flag && !SrNetworkManager.RemoteClient)
                    {
                        AutoSave();
                    }
                    break;
            }
        }
    }

    public void AutoSave()
    {
        Manager.ptr.AutoSave();
    }

    /// <summary>
    /// Order matters: the key is localised first, then passed through the location's and VIP's
    /// FilterDescription when they are set, and generic filtering is applied last.
    /// </summary>
    public string GetTitle()
    {
        string text = TextManager.GetLoc(m_Title, true, false);
        if (m_Location != null)
        {
            text = m_Location.FilterDescription(text, -1);
        }

        if (m_VIP != null)
        {
            text = m_VIP.FilterDescription(text);
        }

        text = TextManager.GenericFiltering(text);
        return text;
    }

    public string GetButtonTitle()
    {
        string str = string.Empty;
        if (IsFlaggedAsNew())
        {
            // Flooring unscaledTime times 1.5 changes value every two-thirds of a second. For
            // example, time 1.0 gives 1, which is odd and shows "[ ! ]", while time 1.4 gives 2,
            // which is even and shows the blank brackets. Unscaled time keeps the blink going when
            // time scale is zero.
            if (Mathf.FloorToInt(Time.unscaledTime * 1.5f) % 2 > 0)
            {
                str = "<color=#e9ff6eff>[ ! ]</color> ";
            }
                else
            {
                str = "<color=#e9ff6eff>[   ]</color> ";
            }
        }

        str += GetTitle();
        return str;
    }

    /// <summary>
    /// True if this quest or, recursively, any sub-quest returned by GetSubQuests is new; inactive
    /// and hidden children are therefore ignored unless the debug option is set.
    /// </summary>
    public virtual bool IsFlaggedAsNew()
    {
        if (m_IsNew)
        {
            return true;
        }

        if (!m_IsNew)
        {
            foreach (QuestElement subQuest in GetSubQuests())
            {
                if (subQuest.IsFlaggedAsNew())
                {
                    return true;
                }
            }
        }

        return false;
    }

    public void SetIsNew(bool val)
    {
        m_IsNew = val;
    }

    /// <summary>
    /// First collects entries from the description objects in list order. Then, if this quest's
    /// object is active, it appends one reward entry built from every IQ_RewardDescription in its
    /// own subtree, excluding nested quests. The reward entry is added only when its filtered text
    /// is not empty.
    /// </summary>
    public List<QuestBase.DescriptionData> GetDescriptionData()
    {
        List<QuestBase.DescriptionData> list = new List<QuestBase.DescriptionData>();
        foreach (Transform m_DescriptionObject in m_DescriptionObjects)
        {
            if (m_DescriptionObject != null)
            {
                if (m_DescriptionObject.gameObject.activeInHierarchy || DebugOptions.Get().m_ShowAllQuestText)
                {
                    IQ_GetDescriptions_NEW descriptions = m_DescriptionObject.gameObject.GetInterface<IQ_GetDescriptions_NEW>();
                    if (descriptions == null)
                    {
                        Debug.LogError("Trying to get description from non valid object: " + m_DescriptionObject.name, m_DescriptionObject);
                    }
                    else
                    {
                        list.AddRange(descriptions.GetDescriptionData());
                    }
                }
            }
        }

        if (base.gameObject.activeInHierarchy)
        {
            // Reset on each call so that rewards that no longer report anything drop out.
            m_RewardDescription.m_Translation = string.Empty;
            List<IQ_RewardDescription> list2 = new List<IQ_RewardDescription>();
            List<Transform> list3 = new List<Transform>();
            list3.Add(base.transform);
            // Unlike the static helpers, this walk starts at the quest's own transform, so a
            // reward interface on the quest object itself is included.
            while (list3.Count > 0)
            {
                Transform transform = list3[0];
                list3.RemoveAt(0);
                IQ_RewardDescription @interface = Radical.GetInterface<IQ_RewardDescription>(transform.gameObject);
                if (@interface != null)
                {
                    list2.Add(@interface);
                }

                foreach (Transform item in transform)
                {
                    if (!(item.GetComponent<QuestElement>() != null))
                    {
                        list3.Add(item);
                    }
                }
            }

            string text = string.Empty;
            foreach (IQ_RewardDescription item2 in list2)
            {
                string rewardDescription = item2.GetRewardDescription();
                if (rewardDescription.Length > 0)
                {
                    // Each non-empty reward gets its own line; for example, rewards "A" and "B"
                    // give "A\nB\n".
                    text = text + rewardDescription + "\n";
                }
            }

            if (text.Length > 0)
            {
                m_RewardDescription.m_Translation = text;
            }

            m_RewardDescription.m_Translation = TextManager.GenericFiltering(m_RewardDescription.m_Translation);
            if (m_RewardDescription.m_Translation.Length > 0)
            {
                list.Add(m_RewardDescription);
            }
        }

        return list;
    }

    /// <summary>
    /// Looks only at direct children, so deeper quests are reached only through recursion by
    /// callers such as IsFlaggedAsNew.
    /// </summary>
    public List<QuestElement> GetSubQuests()
    {
        List<QuestElement> list = new List<QuestElement>();
        foreach (Transform item in transform)
        {
            if (item.gameObject.activeInHierarchy || DebugOptions.Get().m_ShowAllQuestText)
            {
                QuestElement component = item.GetComponent<QuestElement>();
                if (component != null && !component.m_Hidden)
                {
                    list.Add(component);
                }
            }
        }

        return list;
    }

    /// <summary>
    /// Same subtree walk as GetElementsWithComponent. A source implementing IQ_GetPings contributes
    /// all of its pings; a plain IQ_GetPing source contributes its ping only when that ping is not
    /// null.
    /// </summary>
    private List<Transform> GetPingTargets()
    {
        List<Transform> list = new List<Transform>();
        List<Transform> list2 = new List<Transform>();
        foreach (Transform item in transform)
        {
            list2.Add(item);
        }

        while (list2.Count > 0)
        {
            Transform transform = list2[0];
            list2.RemoveAt(0);
            if (transform.GetComponent<QuestElement>() == null)
            {
                QRemovePings.IQ_GetPing pingSource = transform.gameObject.GetInterface<QRemovePings.IQ_GetPing>();
                if (pingSource != null)
                {
                    if (pingSource is QRemovePings.IQ_GetPings)
                    {
                        list.AddRange((pingSource as QRemovePings.IQ_GetPings).GetPings());
                    }
                    else
                    {
                        Transform ping = pingSource.GetPing();
                        if (ping != null)
                        {
                            list.Add(ping);
                        }
                    }
                }

                foreach (Transform item2 in transform)
                {
                    list2.Add(item2);
                }
            }
        }

        return list;
    }

    /// <summary>
    /// True only for an incomplete quest whose pings are off and that has at least one target; the
    /// full subtree walk runs on every call.
    /// </summary>
    public bool CanActivatePing()
    {
        if (IsCompleted() || PingsActivated)
        {
            return false;
        }

        if (GetPingTargets().Count > 0)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Goes through the local player's SetQuestPing with this quest's id rather than this object's
    /// own SetQuestPing.
    /// </summary>
    public void ActivatePing()
    {
        SrGamePlayer localPlayer = Manager.GetNetworkManager().PlayerManager.GetLocalPlayer();
        localPlayer.SetQuestPing(base.m_ID, true);
    }

    public void RemovePings()
    {
        // Unlike ActivatePing, this checks that a local player exists before calling it.
        SrGamePlayer localPlayer = Manager.GetNetworkManager().PlayerManager.GetLocalPlayer();
        if ((bool) localPlayer)
        {
            localPlayer.SetQuestPing(base.m_ID, false);
        }
    }
    /// <summary>
    /// Turning pings on rebuilds the set from the current targets; turning them off removes the set
    /// currently registered with MapPing.
    /// </summary>
    public void SetQuestPing(bool p)
    {
        m_PingsActivated = p;
        if (p)
        {
            UpdatePings();
        }
        else
        {
            ClearPings();
        }
    }
    public void UpdatePings()
    {
        // Clearing first prevents the same pings from being added twice. The new targets are
        // stored even when pings are off, but they are handed to MapPing only while pings are
        // activated.
        ClearPings();
        m_CurrentlyActivePings = GetPingTargets();
        if (m_CurrentlyActivePings.Count > 0 && PingsActivated)
        {
            MapPing.Get().AddPings(m_CurrentlyActivePings);
        }
    }

    private void ClearPings()
    {
        MapPing.Get().RemovePings(m_CurrentlyActivePings);
        m_CurrentlyActivePings.Clear();
    }

    public bool CanRemovePing()
    {
        return PingsActivated;
    }

    public bool IsCompleted()
    {
        return m_State == QuestState.complete;
    }

    /// <summary>
    /// Returns the ancestor QuestElements ordered from the root down; this element is excluded.
    /// Inserting at index 0 while walking up reverses the order, so the chain R &gt; A &gt; this
    /// gives [R, A].
    /// </summary>
    public List<QuestElement> GetHierarchy()
    {
        List<QuestElement> list = new List<QuestElement>();
        for (Transform transform = base.transform.parent; transform != null; transform = transform.parent)
        {
            QuestElement component = transform.GetComponent<QuestElement>();
            if (component != null)
            {
                list.Insert(0, component);
            }
        }

        return list;
    }

    /// <summary>
    /// Collects every QBase in this quest's own subtree, excluding nested quests and the quest
    /// object itself.
    /// </summary>
    public List<QBase> GetAllBits()
    {
        return GetElementsWithComponent<QBase>(this);
    }

    public bool HasWakeOnLocation()
    {
        // A single id counts only when it is above zero, while any entry in the list counts
        // regardless of its value.
        return m_WakeOnLocation > 0 || m_WakeOnLocationList.Count > 0;
    }

    public bool IsThisYourWakeOnLocation(int id)
    {
        // Negative ids never match, so the -1 default of m_WakeOnLocation is never matched.
        return id >= 0 && (m_WakeOnLocation == id || m_WakeOnLocationList.Contains(id));
    }

    /// <summary>
    /// Every time the object is enabled, this lights the icon of each wake-on location whose data
    /// holds a location.
    /// </summary>
    public override void OnEnable()
    {
        base.OnEnable();
        if (m_WakeOnLocation >= 0)
        {
            Location location = Manager.GetLocationManager().GetLocationData(m_WakeOnLocation).m_Location;
            if (location != null)
            {
                location.EnableIcon();
            }
        }

        for (int i = 0; i < m_WakeOnLocationList.Count; i++)
        {
            Location location2 = Manager.GetLocationManager().GetLocationData(m_WakeOnLocationList[i]).m_Location;
            if (location2 != null)
            {
                location2.EnableIcon();
            }
        }
    }

    /// <summary>
    /// Walks upward only through consecutive QBase ancestors and stops at the first DistrictGroup.
    /// The walk ends at a parent without a QBase, so a DistrictGroup above a plain object is never
    /// reached, and District.NONE is returned.
    /// </summary>
    public District GetDistrict()
    {
        QBase qBase = this;
        DistrictGroup districtGroup = null;
        while (qBase != null && districtGroup == null)
        {
            districtGroup = qBase.transform.GetComponent<DistrictGroup>();
            if (qBase.transform.parent != null)
            {
                qBase = qBase.transform.parent.GetComponent<QBase>();
            }
            else
            {
                qBase = null;
            }
        }

        if (districtGroup != null)
        {
            return districtGroup.m_District;
        }
        return District.NONE;
    }

    /// <summary>
    /// Carries the state and the new flag alongside the base QSave data.
    /// </summary>
    public class SaveQuestElement : QSave
    {
        public QuestState m_State;
        public bool m_IsNew;

        public SaveQuestElement()
        {
        }

        public SaveQuestElement(QBase q)
            : base(q)
        {
            // The cast throws an InvalidCastException if q is some other QBase type.
            QuestElement questElement = (QuestElement)q;
            m_State = questElement.m_State;
            m_IsNew = questElement.m_IsNew;
        }
    }
}
