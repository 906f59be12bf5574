/*
 * Runs a step-by-step tutorial that leads the player to scan the world, select and hijack a nearby
 * civilian, and return it for cloning, then open the main, loadout and clone menus and assign the
 * new clone. PerformAction either completes at once when the manager says to skip tutorials, or
 * starts the DoTutorial coroutine. That coroutine polls once per frame and moves one shared
 * TutorialState field forward through a switch. The guard helpers (PassCheck*, CheckMenuIsActive,
 * DoDistanceCheck) write to the same field and rewind it to an earlier prompt when a precondition
 * lapses. Pointers, the detail panel and the off-screen pointer are fetched lazily from the UI
 * manager and torn down in Stop; when the loop ends, the object deactivates itself and completes
 * its parent quest element.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public class QDoCloneTutorial : QBase, IQ_Destructable {
    /// <summary>
    /// Declaration order matters: DoDistanceCheck compares states with &lt; and &gt;, so it only
    /// guards states strictly between waitToEnterRange and wait, that is promptWorldScan through
    /// waitForReturnForCloning; reordering members changes which steps can be cancelled by walking
    /// away.
    /// </summary>
    private enum TutorialState {
        setup = 0, waitToEnterRange, promptWorldScan, waitForWorldScan, scanning, promptSelectCiv, waitForSelectCiv, promptPurchaseInfo, waitForPurchaseInfo, promptActivateHijack, waitForHijackToBeActive, promptHijackCiv, waitForCivToBeHijacked, promptReturnForCloning,
        waitForReturnForCloning, wait, promptMainMenu, waitForMainMenu, promptLoadoutMenu, waitForLoadoutMenu, promptCloneMenu, waitForCloneMenu, promptSelectClone, waitForCloneSelected, promptExplainClones, waitForComplete, Complete,
        cancel
    }

    /// <summary>
    /// While the state is any of these, the detail panel sits at its mirrored clone-panel position;
    /// every other state uses the default position (see UpdateTutorialDetailPosition).
    /// </summary>
    private static readonly TutorialState[] ClonePanelStates = {TutorialState.promptSelectClone, TutorialState.waitForCloneSelected, TutorialState.promptExplainClones, TutorialState.waitForComplete, TutorialState.Complete};

    public AbilityManager m_EditorAbilityManagerRef;
    /// <summary>
    /// These ids are passed to AgentHudUi.FindFirstAbilityButton to locate the matching HUD
    /// buttons; DoTutorial looks them up by id rather than holding direct references.
    /// </summary>
    [HideInInspector] public int m_WorldScanAbilityId;
    [HideInInspector] public int m_HijackAbilityId;
    [HideInInspector] public int m_ReturnForCloningAbilityId;
    public Sprite m_LeftClickSprite;
    public Sprite m_InteractSprite;
    public Vector2 m_ScreenOffset;
    public Vector3 m_WorldSpaceOffset;
    public QSelectLocation m_QSelectLocation;
    public QWaitForAgentWithinDistance m_QWaitForAgentWithinDistance;

    /// <summary>
    /// Filled in Awake by searching up the hierarchy; stays null if no ancestor up to the enclosing
    /// QuestElement provides IQ_GetAIEntity.
    /// </summary>
    IQ_GetAIEntity m_TargetGetAIE;

    /// <summary>
    /// DoTutorial overwrites this with cancel before its loop, so the first frame always runs the
    /// reset branch and then moves to setup.
    /// </summary>
    private TutorialState m_TutorialState = TutorialState.promptWorldScan;
    /// <summary>
    /// Looked up on every access; it decides which civilians count as valid targets and which
    /// hijacked entities satisfy EntityHijacked.
    /// </summary>
    protected AgentAI Hijacker => AgentAI.GetAgent(AgentAI.AgentClass.Hacker);

    private AIEntity m_civ;

    private TutorialPointerEx m_TutorialPointer;
    /// <summary>
    /// Fetched from the UI manager on first use; Stop destroys it and nulls the field, so a later
    /// access would fetch a fresh one.
    /// </summary>
    public TutorialPointerEx TutorialPointer {
        get {
            if (m_TutorialPointer == null) {
                m_TutorialPointer = Manager.GetUIManager().GetTutorialPointerEx();
            }

            return m_TutorialPointer;
        }
    }

    private TutorialPointerEx m_TutorialPointer2;
    /// <summary>
    /// Created only if accessed; Stop destroys it only when it was created.
    /// </summary>
    public TutorialPointerEx TutorialPointer2 {
        get {
            if (m_TutorialPointer2 == null) {
                m_TutorialPointer2 = Manager.GetUIManager().GetTutorialPointerEx();
            }

            return m_TutorialPointer2;
        }
    }

    private TutorialPointerEx m_TutorialPointer3;
    /// <summary>
    /// Same lazy pattern as the other pointers; Stop destroys it only when it was created.
    /// </summary>
    public TutorialPointerEx TutorialPointer3 {
        get {
            if (m_TutorialPointer3 == null) {
                m_TutorialPointer3 = Manager.GetUIManager().GetTutorialPointerEx();
            }

            return m_TutorialPointer3;
        }
    }

    private OffScreenPointer m_OffScreenPointer;
    /// <summary>
    /// Created on first access and tinted with the ping color; the HijackCandidate setter points it
    /// at the current candidate.
    /// </summary>
    public OffScreenPointer OffScreenPointer {
        get {
            if (m_OffScreenPointer == null) {
                m_OffScreenPointer = Manager.GetUIManager().MapPingPointersUi.GetOffScreenPointer();
                m_OffScreenPointer.PointerColor = SrColors.PingOffScreenEntityTrackerColor;
            }

            return m_OffScreenPointer;
        }
    }

    TutorialDetailPanel m_TutorialDetail;

    protected const float ClonePanelOffset = -100;

    protected Vector3 m_DefaultDetailPosition;
    protected Vector2 m_DefaultDetailPivot;

    protected Vector3 m_ClonePanelDetailPosition;
    protected Vector2 m_ClonePanelDetailPivot;

    /// <summary>
    /// The first access also records the panel's default local position and pivot and derives the
    /// clone-panel variant from them. For example, a default local position of (0, 200, 0) with
    /// pivot (0.5, 1) gives a clone-panel position of (0, -200, 0) with pivot (0.5, 0.5).
    /// </summary>
    public TutorialDetailPanel TutorialDetail {
        get {
            if (m_TutorialDetail != null) {
                return m_TutorialDetail;
            }

            m_TutorialDetail = Manager.GetUIManager().GetTutorialDetailPanel();

            m_ClonePanelDetailPosition = m_DefaultDetailPosition = m_TutorialDetail.transform.localPosition;
            m_ClonePanelDetailPivot = m_DefaultDetailPivot = m_TutorialDetail.RectTransform.pivot;

            // Mirrors the panel vertically about its parent's origin, so it moves to the opposite
            // half of the screen while the clone panel is open.
            m_ClonePanelDetailPosition.y = -m_ClonePanelDetailPosition.y;
            m_ClonePanelDetailPivot.y = 0.5f;

            return m_TutorialDetail;
        }
    }

    protected bool ShowingClonePanel() {
        return ClonePanelStates.Contains(m_TutorialState);
    }

    /// <summary>
    /// Does nothing until TutorialDetail has been fetched at least once; Unity's bool conversion
    /// also treats a destroyed panel as absent.
    /// </summary>
    protected void UpdateTutorialDetailPosition() {
        if (m_TutorialDetail) {
            if (ShowingClonePanel()) {
                m_TutorialDetail.transform.localPosition = m_ClonePanelDetailPosition;
                m_TutorialDetail.RectTransform.pivot = m_ClonePanelDetailPivot;
            } else {
                m_TutorialDetail.transform.localPosition = m_DefaultDetailPosition;
                m_TutorialDetail.RectTransform.pivot = m_DefaultDetailPivot;
            }
        }
    }

    /// <summary>
    /// Write-only setter through which every state change in this class passes, including those
    /// made by guard helpers and callbacks.
    /// </summary>
    TutorialState CloneTutorialState {
        set { m_TutorialState = value; }
    }

    /// <summary>
    /// Setting a candidate retargets the off-screen pointer and creates it on first use; setting
    /// null destroys that pointer and clears its field.
    /// </summary>
    public AIEntity HijackCandidate {
        get { return m_civ; }
        set {
            m_civ = value;
            if (m_civ == null) {
                DestroyOffScreenPointer();
            } else {
                OffScreenPointer.Target = m_civ.transform;
            }
        }
    }

    /// <summary>
    /// On load, the quest element is only reactivated if this object was active in the hierarchy.
    /// </summary>
    protected override bool ReactivateOnLoad() {
        return gameObject.activeInHierarchy;
    }

    /// <summary>
    /// Walks up from this transform looking for an IQ_GetAIEntity. It stops at the first object
    /// that has one or that carries a QuestElement, so the search never climbs past the enclosing
    /// quest element; setting t to null ends the loop.
    /// </summary>
    void Awake() {
        var t = transform;
        while (t != null && m_TargetGetAIE == null) {
            m_TargetGetAIE = t.gameObject.GetInterface<IQ_GetAIEntity>();
            if (m_TargetGetAIE != null || t.GetComponent<QuestElement>() != null) {
                t = null;
            } else {
                t = t.parent;
            }
        }
    }

    /// <summary>
    /// When the manager reports the tutorial should be skipped, the quest element completes
    /// immediately and no coroutine runs.
    /// </summary>
    protected override void PerformAction() {
        base.PerformAction();

        if (Manager.ShouldSkipTutorial()) {
            TuteCompleted();
        } else {
            StartCoroutine(DoTutorial());
        }
    }

    /// <summary>
    /// True when any hijacked entity in the AI world is hijacked by the Hacker agent, whether or
    /// not it is the current candidate.
    /// </summary>
    protected bool EntityHijacked() {
        return Manager.GetAIWorld().GetHijackedEntities()
                      .Any(_aie => _aie.IsHijackedBy(Hijacker));
    }

    /// <summary>
    /// Each iteration runs the distance guard, then one switch case, then yields a frame. Cases
    /// either prompt (show pointer or text, then move to the matching wait state) or wait (poll a
    /// condition and advance or rewind).
    /// </summary>
    IEnumerator DoTutorial() {
        AgentHudAbilityUi agentHudHijackAbilityUi = null;
        AgentHudAbilityUi agentHudReturnForCloningAbilityUi = null;

        AgentHudAbilityUi agentHudWorldScanAbilityUi;
        // Later states dereference this button without null checks, so the coroutine blocks here,
        // frame by frame, until the HUD has created it.
        while ((agentHudWorldScanAbilityUi = AgentHudUi.FindFirstAbilityButton(m_WorldScanAbilityId)) == null) {
            yield return null;
        }

        // When no location is selected, pos stays at the origin; it is the centre that
        // DoDistanceCheck measures against while no candidate is chosen.
        var loc = m_QSelectLocation.GetLocation();
        var pos = Vector3.zero;
        if (loc != null) {
            pos = loc.transform.position;
        }

        // => ANY_CLONEABLE_CHECK
        // NOTE this is fragile, if another clone can be acquired by a different tutorial objective this step won't work
        var cloneablesAtStart = Manager.GetCloneManager().GetCloneablesCount();

        // Starting in cancel makes the first iteration restore pings, hide UI and clear the
        // candidate before setup runs.
        CloneTutorialState = TutorialState.cancel;
        while (gameObject.activeInHierarchy && m_TutorialState != TutorialState.Complete) {
            // Runs before the switch, so a cancel it sets is handled in this same iteration. The
            // radius is 25 units from the tutorial location with no candidate, and 35 units from
            // the candidate once one exists.
            DoDistanceCheck(pos, 25, 35);

            switch (m_TutorialState) {
                case TutorialState.setup:
                    // The helper coroutine calls AgentInRange, which jumps to promptWorldScan,
                    // once any agent is within 20 units of the location; waitToEnterRange does
                    // nothing until then. Because 20 is inside the 25-unit guard radius, an agent
                    // that triggers this also passes the first distance check.
                    StartCoroutine(QWaitForAgentWithinDistance.CheckForAgentsWithinDistance(loc.transform.position, QWaitForAgentWithinDistance.AgentsToCheck.any, 20, AgentInRange, true));
                    CloneTutorialState = TutorialState.waitToEnterRange;
                    break;
                case TutorialState.waitToEnterRange:
                    break;
                case TutorialState.promptWorldScan:
                    // The location pings are hidden while the tutorial guides the player; the
                    // cancel branch adds them back.
                    m_QSelectLocation.RemovePings();
                    var locQuest = QuestElement.FindParentQuestElement(m_QSelectLocation.transform);
                    locQuest.UpdatePings();

                    TutorialPointer.ShowPointer(m_LeftClickSprite, agentHudWorldScanAbilityUi.transform);
                    ShowTutorialDetail(() => GetLoc("TUTE_CLONE_01"));
                    CloneTutorialState = TutorialState.waitForWorldScan;
                    break;
                case TutorialState.waitForWorldScan:
                    // Moves on as soon as the world scan ability reports active.
                    if (agentHudWorldScanAbilityUi.Ability.IsActive()) {
                        TutorialPointer.Hide();
                        CloneTutorialState = TutorialState.scanning;
                    }

                    break;
                case TutorialState.scanning:
                    var ability = agentHudWorldScanAbilityUi.Ability;

                    // Only picks when there is no candidate yet, searching 30 units around the
                    // entity that owns the scan button.
                    PickClosestCiv(agentHudWorldScanAbilityUi.AIEntity, 30.0f);

                    if (ability.IsActive()) {
                        TutorialPointer.Hide();
                    }

                    // Order matters: an invalid candidate is dropped and a new one is picked next
                    // frame; a scanned candidate advances; otherwise, if the scan has ended before
                    // reaching the candidate, the player is prompted to scan again.
                    if (!HijackCandidate.ValidHijackTarget(Hijacker)) {
                        HijackCandidate = null;
                    } else if (HijackCandidate.HasBeenScanned) {
                        CloneTutorialState = TutorialState.promptSelectCiv;
                    } else if (!ability.IsActive()) {
                        CloneTutorialState = TutorialState.promptWorldScan;
                    }

                    break;
                case TutorialState.promptSelectCiv:
                    // PassCheckCivValid drops the candidate and falls back to scanning when it
                    // stops being a valid target, so the prompt is not shown for a lost civilian.
                    if (PassCheckCivValid()) {
                        TutorialPointer.ShowPointer(() => GetLoc("TUTE_CLONE_02"), m_LeftClickSprite, HijackCandidate.transform, Vector3.up);
                        ShowTutorialDetail(() => HijackCandidate.GetComponent<Identity>().FilterText(GetLoc("TUTE_CLONE_03")));

                        CloneTutorialState = TutorialState.waitForSelectCiv;
                    }

                    break;
                case TutorialState.waitForSelectCiv:
                    if (PassCheckCivValid()) {
                        // These are two separate ifs, so when the civilian is both selected and
                        // already hijacked, the later assignment wins and the info and hijack
                        // steps are skipped.
                        if (HijackCandidate.IsSelected()) {
                            CloneTutorialState = TutorialState.promptPurchaseInfo;
                        }

                        if (HijackCandidate.Hijacked) {
                            CloneTutorialState = TutorialState.promptReturnForCloning;
                        }
                    }

                    break;
                case TutorialState.promptPurchaseInfo:
                    if (PassCheckCivValid() && PassCheckCivSelected()) {
                        // If the extra info is already visible, the purchase prompt is skipped and
                        // the flow goes straight to the hijack prompt.
                        if (!HijackCandidate.InfoVisible()) {
                            // Frame delay to make sure the canvas exists
                            for (int fuckingFuck = 0; fuckingFuck < 100; fuckingFuck++) {
                                if (GetUIElementRef(UIElement.purchaseExtraInfo) == null || GetUIElementRef(UIElement.purchaseExtraInfo).GetComponentInParent<Canvas>() != null) {
                                    break;
                                }

                                yield return null;
                            }


                            TutorialPointer.ShowPointer(() => GetLoc("TUTE_CLONE_04"), m_LeftClickSprite, GetUIElementRef(UIElement.purchaseExtraInfo));
                            CloneTutorialState = TutorialState.waitForPurchaseInfo;
                        } else {
                            CloneTutorialState = TutorialState.promptActivateHijack;
                        }
                    }

                    break;
                case TutorialState.waitForPurchaseInfo:
                    if (PassCheckCivValid() && PassCheckCivSelected()) {
                        if (HijackCandidate.InfoVisible()) {
                            CloneTutorialState = TutorialState.promptActivateHijack;
                        }

                        if (HijackCandidate.Hijacked) {
                            CloneTutorialState = TutorialState.promptReturnForCloning;
                        }
                    }

                    break;
                case TutorialState.promptActivateHijack:
                    // The hijack button is looked up once per frame until it exists; only then are
                    // the pointer and text shown.
                    if (agentHudHijackAbilityUi == null) {
                        agentHudHijackAbilityUi = AgentHudUi.FindFirstAbilityButton(m_HijackAbilityId);
                    } else {
                        TutorialPointer.ShowPointer(m_LeftClickSprite, agentHudHijackAbilityUi.transform);
                        ShowTutorialDetail(() => GetLoc("TUTE_CLONE_05"));

                        CloneTutorialState = TutorialState.waitForHijackToBeActive;
                    }

                    break;
                case TutorialState.waitForHijackToBeActive:
                    // Advances once the hijack ability is prepped, hiding the pointer that was on
                    // its HUD button.
                    if (agentHudHijackAbilityUi.Ability.IsPrepped()) {
                        TutorialPointer.Hide();
                        CloneTutorialState = TutorialState.promptHijackCiv;
                    }

                    break;
                case TutorialState.promptHijackCiv:
                    // PassCheckHijackAbilityEnabled rewinds to promptActivateHijack when the
                    // ability is neither prepped nor active.
                    if (PassCheckCivValid() && PassCheckHijackAbilityEnabled(agentHudHijackAbilityUi.Ability)) {
                        TutorialPointer.ShowPointer(() => GetLoc("TUTE_CLONE_06"), m_LeftClickSprite, HijackCandidate.transform, Vector3.up);
                        CloneTutorialState = TutorialState.waitForCivToBeHijacked;
                    }

                    break;
                case TutorialState.waitForCivToBeHijacked:
                    // Clearing the candidate also destroys the off-screen pointer, and from then
                    // on the distance guard measures from the tutorial location instead of the
                    // civilian. If nothing is hijacked yet and the ability is ready again, the
                    // player is prompted to activate it again.
                    if (EntityHijacked()) {
                        CloneTutorialState = TutorialState.promptReturnForCloning;
                        HijackCandidate = null;
                    } else if (PassCheckCivValid()) {
                        if (agentHudHijackAbilityUi == null || agentHudHijackAbilityUi.Ability.IsReady()) {
                            CloneTutorialState = TutorialState.promptActivateHijack;
                        }
                    }

                    break;
                case TutorialState.promptReturnForCloning:
                    // PassCheckCivHijacked rewinds to promptHijackCiv when no entity is hijacked
                    // by the hacker; the return button is looked up frame by frame until found.
                    if (PassCheckCivHijacked()) {
                        if (agentHudReturnForCloningAbilityUi == null) {
                            agentHudReturnForCloningAbilityUi = AgentHudUi.FindFirstAbilityButton(m_ReturnForCloningAbilityId);
                        } else {
                            TutorialPointer.ShowPointer(m_LeftClickSprite, agentHudReturnForCloningAbilityUi.transform);
                            CloneTutorialState = TutorialState.waitForReturnForCloning;
                        }
                    }

                    break;
                case TutorialState.waitForReturnForCloning:
                    {
                        // Detects the return by a rise in the cloneable count, for example 3 at
                        // the start and 4 now; the state does not track which cloneable was added.
                        var cloneableAdded = cloneablesAtStart < Manager.GetCloneManager().GetCloneablesCount();
                        if (cloneableAdded) {
                            CloneTutorialState = TutorialState.wait;
                        } else if (PassCheckCivHijacked() && agentHudReturnForCloningAbilityUi == null) {
                            CloneTutorialState = TutorialState.promptReturnForCloning;
                        }
                    }
                    break;
                // Past this state the distance guard no longer applies, because it only covers
                // states before wait; the two-second pause separates the field steps from the menu
                // steps.
                case TutorialState.wait:
                    TutorialPointer.Hide();
                    if (m_OffScreenPointer != null) {
                        Manager.Destroy(m_OffScreenPointer.gameObject);
                    }

                    TutorialDetail.Hide();
                    yield return new WaitForSeconds(2.0f);
                    CloneTutorialState = TutorialState.promptMainMenu;
                    break;
                case TutorialState.promptMainMenu:
                    TutorialPointer.ShowPointerAtRect(m_LeftClickSprite, GetUIElementRef(UIElement.menuButton) as RectTransform);

                    CloneTutorialState = TutorialState.waitForMainMenu;
                    break;
                case TutorialState.waitForMainMenu:
                    // Menus count as open only when their GameObject is active in the hierarchy.
                    if (MenuIsActive(UIMenu.menu)) {
                        CloneTutorialState = TutorialState.promptLoadoutMenu;
                    }

                    break;
                case TutorialState.promptLoadoutMenu:
                    TutorialPointer.ShowPointer(m_LeftClickSprite, GetUIElementRef(UIElement.loadoutScreenButton));
                    TutorialPointer.MoveToTop();

                    CloneTutorialState = TutorialState.waitForLoadoutMenu;
                    break;
                case TutorialState.waitForLoadoutMenu:
                    // Each nested CheckMenuIsActive rewinds to the prompt for whichever outer menu
                    // was closed, so closing the main menu restarts at promptMainMenu.
                    if (CheckMenuIsActive(UIMenu.menu, TutorialState.promptMainMenu)) {
                        if (MenuIsActive(UIMenu.loadout)) {
                            CloneTutorialState = TutorialState.promptCloneMenu;
                        }
                    }

                    break;
                case TutorialState.promptCloneMenu:
                    TutorialPointer.ShowPointer(m_LeftClickSprite, GetUIElementRef(UIElement.cloneScreenButton));
                    CloneTutorialState = TutorialState.waitForCloneMenu;
                    break;
                case TutorialState.waitForCloneMenu:
                    if (CheckMenuIsActive(UIMenu.loadout, TutorialState.promptLoadoutMenu)) {
                        if (MenuIsActive(UIMenu.clone)) {
                            CloneTutorialState = TutorialState.promptSelectClone;
                        }
                    }

                    break;
                case TutorialState.promptSelectClone:
                    // The pointer has no sprite and is centred on the clone list's last element,
                    // using the offset computed from that element's rect.
                    yield return this.WaitForEndOfFrame(3);

                    var cloneListElement = GetUIElementRef(UIElement.clonesList) as RectTransform;

                    TutorialPointer.ShowPointer(() => GetLoc("TUTE_CLONE_08"), null, cloneListElement, Vector2.zero, TutorialPointerEx.GetCenterOffset(cloneListElement));
                    // The state is already promptSelectClone here, which is in ClonePanelStates,
                    // so ShowTutorialDetail places the panel at the mirrored clone-panel position.
                    ShowTutorialDetail(() => GetLoc("TUTE_CLONE_10"));

                    TutorialDetail.MoveToTop();

                    CloneTutorialState = TutorialState.waitForCloneSelected;
                    break;
                case TutorialState.waitForCloneSelected:
                    if (CheckMenuIsActive(UIMenu.loadout, TutorialState.promptLoadoutMenu)) {
                        if (CheckMenuIsActive(UIMenu.clone, TutorialState.promptCloneMenu)) {
                            // Advances only when the last element of the cloneable list is
                            // selected, the same element the pointer targets.
                            if (Manager.GetUIManager().GetMainMenuUi().MainLoadOutMenuUi.m_ClonePanelUi.CloneableListUi.IsLastElementSelected()) {
                                CloneTutorialState = TutorialState.promptExplainClones;
                            }
                        }
                    }

                    break;
                case TutorialState.promptExplainClones:
                    TutorialPointer.ShowPointer(() => GetLoc("TUTE_CLONE_09"), m_LeftClickSprite, GetUIElementRef(UIElement.assignButton));
                    // Delivers the story message found by its heading token, with an empty second
                    // argument.
                    Manager.GetMessageManager().DeliverMessage(Manager.GetMessageManager().FindMessageWithHeadingToken("STORY_TUTE_CLONING_TITLE"), string.Empty);
                    CloneTutorialState = TutorialState.waitForComplete;
                    // The assign button's listener calls OnAssignClone, which sets Complete; that
                    // is the only path in this class that ends the loop normally.
                    Manager.GetUIManager().GetMainMenuUi().MainLoadOutMenuUi.m_ClonePanelUi.AssignButton.onClick.AddListener(OnAssignClone);
                    break;
                case TutorialState.waitForComplete:
                    if (CheckMenuIsActive(UIMenu.loadout, TutorialState.promptLoadoutMenu)) {
                        if (CheckMenuIsActive(UIMenu.clone, TutorialState.promptCloneMenu)) {
                            // Selecting any element other than the last rewinds to
                            // promptSelectClone, which re-points at the list.
                            if (!Manager.GetUIManager().GetMainMenuUi().MainLoadOutMenuUi.m_ClonePanelUi.CloneableListUi.IsLastElementSelected()) {
                                CloneTutorialState = TutorialState.promptSelectClone;
                            }
                        }
                    }

                    break;
                case TutorialState.Complete:
                    // Required to make the infinite loop work and exit and also not throw null refs
                    break;
                case TutorialState.cancel:
                    // Reset
                    m_QSelectLocation.AddPings();
                    var locQuest2 = QuestElement.FindParentQuestElement(m_QSelectLocation.transform);
                    locQuest2.UpdatePings();
                    TutorialPointer.Hide();
                    TutorialDetail.Hide();
                    CloneTutorialState = TutorialState.setup;
                    HijackCandidate = null;
                    break;
            }

            yield return null;
        }

        // Reached when the state becomes Complete or when the object is deactivated, for example
        // by Manager skipping tutorials.
        TuteCompleted();
    }

    /// <summary>
    /// Deactivating the object before completing the parent quest element also stops the loop
    /// condition from holding.
    /// </summary>
    private void TuteCompleted() {
        gameObject.SetActive(false);
        var qParent = QuestElement.FindParentQuestElement(transform);
        qParent.Completed();
    }

    /// <summary>
    /// The panel is positioned after Show, based on the current state, so the same call gives the
    /// default or the clone-panel placement.
    /// </summary>
    void ShowTutorialDetail(System.Func<string> textFunction) {
        TutorialDetail.Show(textFunction);
        UpdateTutorialDetailPosition();
    }

    /// <summary>
    /// Clears the field so the next OffScreenPointer access creates a new pointer.
    /// </summary>
    private void DestroyOffScreenPointer() {
        if (m_OffScreenPointer) {
            Destroy(m_OffScreenPointer.gameObject);
            m_OffScreenPointer = null;
        }
    }

    /// <summary>
    /// With a candidate, the tutorial stays alive if any agent is within distFromCiv of it; without
    /// one, any agent within distFromTute of the location will do. For example, with distFromCiv 35
    /// an agent 30 units from the civilian keeps the state, while 40 units sends it to cancel.
    /// </summary>
    private void DoDistanceCheck(Vector3 tuteLocation, float distFromTute, float distFromCiv) {
        // On the clone objective, if you walk away from civ TUTE_CLONE_01 cleans itself up, which is bad because the objective can only be done with TUTE_CLONE_01 active

        if (m_TutorialState > TutorialState.waitToEnterRange && m_TutorialState < TutorialState.wait) {
            bool anyAgent = false;
            bool anyAgentCiv = false;
            foreach (var agent in AgentAI.GetAgents()) {
                // Once an agent is found in range, the flag skips the distance maths for the
                // remaining agents.
                if (HijackCandidate) {
                    if (!anyAgentCiv) {
                        var dist = agent.transform.position - HijackCandidate.transform.position;
                        if (dist.magnitude < distFromCiv) {
                            anyAgentCiv = true;
                        }
                    }
                } else {
                    if (!anyAgent) {
                        var dist = agent.transform.position - tuteLocation;
                        if (dist.magnitude < distFromTute) {
                            anyAgent = true;
                        }
                    }
                }
            }

            if (HijackCandidate) {
                if (!anyAgentCiv) {
                    CloneTutorialState = TutorialState.cancel;
                }
            } else {
                if (!anyAgent) {
                    CloneTutorialState = TutorialState.cancel;
                }
            }
        }
    }

    /// <summary>
    /// A failed check drops the candidate and returns to scanning, where PickClosestCiv chooses a
    /// replacement.
    /// </summary>
    private bool PassCheckCivValid() {
        if (!HijackCandidate.ValidHijackTarget(Hijacker)) {
            HijackCandidate = null;
            CloneTutorialState = TutorialState.scanning;
            return false;
        }

        return true;
    }

    /// <summary>
    /// Rewinds to promptSelectCiv when there is no candidate or it has been deselected.
    /// </summary>
    private bool PassCheckCivSelected() {
        if (HijackCandidate == null || !HijackCandidate.IsSelected()) {
            CloneTutorialState = TutorialState.promptSelectCiv;
            return false;
        }

        return true;
    }

    /// <summary>
    /// Passes when any entity is hijacked by the hacker, not necessarily the current candidate.
    /// </summary>
    private bool PassCheckCivHijacked() {
        if (!EntityHijacked()) {
            CloneTutorialState = TutorialState.promptHijackCiv;
            return false;
        }

        return true;
    }

    /// <summary>
    /// Passes while the ability is either prepped or already active.
    /// </summary>
    private bool PassCheckHijackAbilityEnabled(Ability a) {
        if (!a.IsPrepped() && !a.IsActive()) {
            CloneTutorialState = TutorialState.promptActivateHijack;
            return false;
        }

        return true;
    }

    /// <summary>
    /// IQ_Destructable entry point; tears down all UI this component created.
    /// </summary>
    public void Destructor() {
        Stop();
    }

    /// <summary>
    /// Destroys only UI objects that were actually fetched, then nulls each field so the lazy
    /// getters would fetch fresh ones.
    /// </summary>
    void Stop() {
        if (m_TutorialPointer != null) {
            Manager.Destroy(m_TutorialPointer.gameObject);
            m_TutorialPointer = null;
        }

        if (m_TutorialPointer2 != null) {
            Manager.Destroy(m_TutorialPointer2.gameObject);
            m_TutorialPointer2 = null;
        }

        if (m_TutorialPointer3 != null) {
            Manager.Destroy(m_TutorialPointer3.gameObject);
            m_TutorialPointer3 = null;
        }

        DestroyOffScreenPointer();

        if (m_TutorialDetail != null) {
            Manager.Destroy(m_TutorialDetail.gameObject);
            m_TutorialDetail = null;
        }
    }

    // ReSharper disable Unity.PerformanceAnalysis
    protected string GetLoc(string token) {
        // The token is first run through the candidate's Identity filter and then looked up and
        // generically filtered. The lambdas passed to the pointer and panel call this lazily, so
        // their text follows the current candidate.
        if (HijackCandidate != null) {
            var id = HijackCandidate.GetComponent<Identity>();
            token = id.FilterText(token);
        }

        return TextManager.GenericFiltering(TextManager.GetLoc(token));
    }

    /// <summary>
    /// Does nothing while a candidate exists. Otherwise it takes valid civilians within range and
    /// picks the nearest by squared distance; for example, civilians 5 and 12 units away give 25
    /// and 144, so the first is chosen.
    /// </summary>
    private void PickClosestCiv(AIEntity aiEntity, float range) {
        if (HijackCandidate == null && aiEntity != null) {
            var pos = aiEntity.GetPosition();
            var newList = AIWorld.Get().FindMask(AIWorld.Filters.Civillian, pos, range, u => u.ValidHijackTarget(Hijacker));
            if (newList.Count > 0) {
                newList = newList.OrderBy(u => (u.transform.position - pos).sqrMagnitude).ToList();
                HijackCandidate = newList[0].GetComponent<AIEntity>();
            }
        }
    }

    public enum UIElement {
        menuButton,
        loadoutScreenButton,
        cloneScreenButton,
        assignButton,
        clonesList,
        cloneInfoPanel,
        purchaseExtraInfo
    }

    public enum UIMenu {
        menu,
        loadout,
        clone
    }

    /// <summary>
    /// Resolved through the UI manager on every call, so it follows menus that are rebuilt; unknown
    /// values return null.
    /// </summary>
    Transform GetUIElementRef(UIElement element) {
        switch (element) {
            case UIElement.menuButton:
                return Manager.GetUIManager().GetToggleMainMenuButton().transform;
            case UIElement.loadoutScreenButton:
                return Manager.GetUIManager().GetMainMenuUi().LoadoutButton.transform;
            case UIElement.cloneScreenButton:
                return Manager.GetUIManager().GetMainMenuUi().ClonesButton.transform;
            case UIElement.assignButton:
                return Manager.GetUIManager().GetMainMenuUi().MainLoadOutMenuUi.m_ClonePanelUi.AssignButton.transform;
            case UIElement.clonesList:
                return Manager.GetUIManager().GetMainMenuUi().MainLoadOutMenuUi.m_ClonePanelUi.CloneableListUi.GetLastListElement().transform;
            case UIElement.cloneInfoPanel:
                return Manager.GetUIManager().GetMainMenuUi().MainLoadOutMenuUi.m_ClonePanelUi.m_CloneInfoPanelContainer.transform;
            case UIElement.purchaseExtraInfo:
                return Manager.GetUIManager().GetScanForInfoButton();
            default:
                return null;
        }
    }

    /// <summary>
    /// Maps each UIMenu value to the GameObject whose active state MenuIsActive tests.
    /// </summary>
    GameObject GetMenu(UIMenu m) {
        switch (m) {
            case UIMenu.menu:
                return Manager.GetUIManager().GetMainMenuUi().gameObject;
            case UIMenu.loadout:
                return Manager.GetUIManager().GetMainMenuUi().MainLoadOutMenuUi.gameObject;
            case UIMenu.clone:
                return Manager.GetUIManager().GetMainMenuUi().MainLoadOutMenuUi.m_ClonePanelUi.gameObject;
            default:
                return null;
        }
    }

    bool MenuIsActive(UIMenu m) {
        var ui = GetMenu(m);
        return ui != null && ui.activeInHierarchy;
    }

    /// <summary>
    /// When the menu is closed, rewinds to state s and returns false, so callers can nest checks
    /// from the outermost menu inward.
    /// </summary>
    bool CheckMenuIsActive(UIMenu m, TutorialState s) {
        if (!MenuIsActive(m)) {
            CloneTutorialState = s;
            return false;
        }

        return true;
    }

    /// <summary>
    /// Callback from the range coroutine started in setup; it starts the prompt sequence.
    /// </summary>
    void AgentInRange() {
        CloneTutorialState = TutorialState.promptWorldScan;
    }

    /// <summary>
    /// Hooked to the assign button in promptExplainClones; it ends the tutorial loop.
    /// </summary>
    public void OnAssignClone() {
        CloneTutorialState = TutorialState.Complete;
    }
}
