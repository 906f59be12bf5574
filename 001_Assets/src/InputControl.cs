/*
 * Turns mouse and keyboard input into selection changes and unit commands for the player's
 * controllable units. Each frame, Update casts the mouse ray and sorts the hits nearest first,
 * then sends enter, over and exit calls to Selectables. It picks an action state by testing
 * ordered action lists against the hits, sets the cursor, and turns pending clicks into
 * CommandData sent through m_Client. Pointer-event methods record clicks and do single-point or
 * box selection into m_Selected, while m_PlayerEntities holds every controllable unit with its
 * cover and goto icons. Key handling covers selection keys, control groups, weapons, save and
 * load, and dev-mode cheats, all read through focus-aware GetKey and GetKeyDown wrappers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Standard_Assets.Scripts.Utility_Scripts;
using Object = UnityEngine.Object;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UI;


public class InputControl : MonoBehaviour
{
    /// <summary>
    /// Registered handlers are called with the sorted hit array from HandleMouseOverPreTest, during
    /// the DoAbility step of UpdateCurrentActionState, so they only run on frames where the mouse
    /// ray hit something.
    /// </summary>
    public delegate void HandleMouseRaycast(RaycastHit[] hits);

    /// <summary>
    /// Seconds a mouse click stays counted: UpdateDoubleClickTime zeroes a button's click count
    /// once this long has passed since its last click. A second click inside the window gives count
    /// 2, which DoMouseClicks treats as the sprint or protect variant.
    /// </summary>
    public const float m_MouseDoubleClickTime = .3f;

    /// <summary>
    /// Window used by both Check_double_tap overloads: a second press of the same key within 0.4 s
    /// returns 2. The KeyCode overload also requires more than 0.016 s between the two presses.
    /// </summary>
    public const float m_KeyDoubleClickTime = .4f;

    public const float m_MaxHeadShotAngle = .4f;

    /// <summary>
    /// Shared zero-length result used when the pointer is not over the play area, so frames without
    /// a raycast allocate no array.
    /// </summary>
    private static readonly RaycastHit[] EmptyHits = new RaycastHit[0];

    /// <summary>
    /// Frame counter advanced by Update only when the game is not paused. DoMouseClicks compares it
    /// with m_LastTurnClicked to skip the frame right after a click was handled.
    /// </summary>
    private static int m_Turn;

    /// <summary>
    /// Filled by RegisterMouseHitCallback. When this list is empty and no locally controlled,
    /// non-ignoring unit is selected, UpdateCurrentActionState returns early without testing any
    /// action.
    /// </summary>
    private List<HandleMouseRaycast> m_MouseRaycastHandlers = new List<HandleMouseRaycast>();

    public enum Cursors
    {
        Hit,
        Miss,
        Pickup,
        Grenade,
        Heal,
        Interact,
        AttackMove,
        UseCar,
        ExitCar
    }

    /// <summary>
    /// The action a right click would perform on the current hit. Values double as indices into
    /// hitIndexResult, whose length is Max, and as bit positions in AnySelectedCanPerformAction's
    /// input-action mask; for example Shoot is 2, so it tests bit value 4.
    /// </summary>
    public enum ActionStateType
    {
        None,
        Move,
        Shoot,
        Follow,
        Pickup,
        DoAbility,
        Revive,
        UseCover,
        AttackMove,
        UseCar,
        ExitCar,
        Stop,
        Reload, 
        ChangeWeapon,
        Max
    };

    /// <summary>
    /// Per-unit record kept in m_PlayerEntities. m_CurrentActionData is nulled at the start of each
    /// hover evaluation in Update and filled with a CoverNode by FindCoverToUse; SetCursor reads it
    /// to show cover icons and PerformUseCover reads it to issue cover commands.
    /// </summary>
    public class PlayerEntity
    {
        /// <summary>
        /// Set back to true each time Move places the goto icon.
        /// </summary>
        public bool m_Scale = true;

        public Selectable m_Selectable;

        public object m_CurrentActionData;

        public CoverIcon m_CoverIcon;

        public Transform m_GotoIcon;

        public Animator m_GotoIconAnimator;

        public Abilities m_Abilities;
    }

    /// <summary>
    /// Ten global shader property names, "_player0" to "_player9", built in Start and written every
    /// frame by UpdateFogShaderValues.
    /// </summary>
    private string[] m_ShaderFogName;

    public float m_QueueLineWidth = .1f;

    public float m_QueueTextureScaleX = 1f;

    public float m_QueueTextureScaleY = 1f;

    /// <summary>
    /// Pool of CoverNodes allocated from CoverManager in Start. FindCoverToUse copies real nodes
    /// into these when more selected units need cover than real nodes exist, indexing them with a
    /// counter that must stay below the pool's length of 20. Entries stay null when no CoverManager
    /// exists at Start.
    /// </summary>
    public CoverNode[] m_FakeNodes = new CoverNode[20];
    /// <summary>
    /// Layer mask for the per-frame mouse ray and for GenerateHitsForObject; built in Start.
    /// </summary>
    public int m_InputRayMask;
    /// <summary>
    /// Layer mask for selection raycasts and the box-select overlap sphere; built in Start.
    /// </summary>
    public int m_SelectableRayCastMask;

    /// <summary>
    /// Layer mask for ground queries in GetGroundPointUnderMouse and for the blocking test in
    /// FindCoverToUse; built in Start.
    /// </summary>
    public int m_StaticScenery;

    /// <summary>
    /// Reusable buffer that CoverManager.m_Spatial.Find refills on each call from FindCoverToUse.
    /// </summary>
    private List<CoverNode> m_CoverFind = new List<CoverNode>();

    public Dictionary<string, bool> m_DeBounce = new Dictionary<string, bool>();

    /// <summary>
    /// Value of m_Turn on the last frame a click was acted on. Being static, it is shared by every
    /// instance.
    /// </summary>
    private static int m_LastTurnClicked;

    // temporary mouse states.
    private readonly bool[] m_PendingClick = new bool[3];

    /// <summary>
    /// Every controllable unit, local or not, with its icons and abilities. AddPlayerEntity
    /// prevents duplicates, and RemoveInvalidPlayerEntities drops entries whose Selectable is gone
    /// before each frame's fog update.
    /// </summary>
    private List<PlayerEntity> m_PlayerEntities = new List<PlayerEntity>();

    /// <summary>
    /// Per-button time of the last registered click, indexed 0 left, 1 right, 2 middle as in
    /// GetButtonIndex.
    /// </summary>
    private float[] m_LastClickTimes = new float[3];

    /// <summary>
    /// Per-button count of clicks within the double-click window. RegisterClick increments it,
    /// UpdateDoubleClickTime zeroes it after the window, and Select zeroes it whenever a unit is
    /// newly added.
    /// </summary>
    private int[] m_ClickCount = new int[3];

    /// <summary>
    /// Four control groups bound to F1 to F4. The lists are created in Start, so SetControlGroup
    /// and SelectControlGroup need Start to have run.
    /// </summary>
    private List<Selectable>[] m_ControlGroups = new List<Selectable>[4];

    /// <summary>
    /// Zero means no load is running. LoadGame and DoLoadActive set it to the phase returned by
    /// RestoreFromSave(0), and LoadingUpdate advances it until RestoreFromSave returns zero.
    /// </summary>
    public int m_ProcessLoading = 0;
    /// <summary>
    /// Phase passed to RestoreFromSave on the previous LoadingUpdate. When the current phase equals
    /// it, the load is treated as stuck and stopped.
    /// </summary>
    private int m_ProcessLoadingWas = 0;
    private SaveGame m_SG = null;

    /// <summary>
    /// The three fake-input fields are set together by FakeMouseClickOn, used by the next full
    /// Update, and cleared at its end.
    /// </summary>
    private Transform m_FakeClickTarget;

    private MouseButton m_FakeClickButton;

    private KeyCode m_FakeKey;

    /// <summary>
    /// Level time at the last load or Start. Each save adds the time elapsed since this point to
    /// m_TimeTotal.
    /// </summary>
    public float m_TimeLoaded;

    public float m_TimeTotal;

    public int m_AgentDeaths;

    public int m_FacilitiesInfiltrated;
    /// <summary>
    /// Chosen by FindTargetToRevive: true when the downed target is not in the Resistance group.
    /// SetCursor then shows the terminate cursor instead of the heal cursor.
    /// </summary>
    private bool m_ReviveIsTerminate;
    /// <summary>
    /// Replaced wholesale by UpdatePreppedAbilitiesList, never edited in place except when
    /// RemovePlayerEntity cancels an owner's entries. While it is non-empty, Update skips normal
    /// mouse clicks and SetCursor shows the ability cursor.
    /// </summary>
    private List<Ability> m_PreppedAbilities = new List<Ability>();

    /// <summary>
    /// Current selection. Select and DeSelect keep each Selectable's own selected flag in step with
    /// membership here.
    /// </summary>
    private List<Selectable> m_Selected = new List<Selectable>();

    public Material m_QueuedGoto;

    public Transform m_QueuedGotoPointMarker;
    /// <summary>
    /// Selectables under the mouse on the previous frame, used by DoMouseInteractStuff to tell
    /// enter, over and exit apart.
    /// </summary>
    private List<Selectable> m_CurrentlyOver = new List<Selectable>();
    /// <summary>
    /// Set by PointerEnter and PointerExit. While false, Update casts no mouse ray and SetCursor
    /// shows the default cursor.
    /// </summary>
    protected bool m_MouseOver;
    private float m_IdleTimeStart;

    /// <summary>
    /// Order used while the headshot key is held: only shooting or an ability can be chosen. In
    /// UpdateCurrentActionState the first entry in an order that finds a hit wins, subject to a few
    /// index comparisons.
    /// </summary>
    private ActionStateType[] actionCheckOrderJustShoot =
        new ActionStateType[] { ActionStateType.Shoot, ActionStateType.DoAbility };

    /// <summary>
    /// Order used while the force-attack key is held: attack-move first, then shoot, then ability.
    /// </summary>
    private ActionStateType[] actionCheckOrderForceAttack = new ActionStateType[]
        {ActionStateType.AttackMove, ActionStateType.Shoot, ActionStateType.DoAbility};

    /// <summary>
    /// Order used when a selected unit has a weapon out and at least one selected unit is on foot.
    /// It holds the same entries as the in-car order below.
    /// </summary>
    private ActionStateType[] actionCheckOrderShootNoCar = new ActionStateType[]
    {
        ActionStateType.AttackMove,
        ActionStateType.DoAbility,
        ActionStateType.Shoot,
        ActionStateType.Revive,
        ActionStateType.Pickup,
        ActionStateType.UseCover,
        ActionStateType.Move
    };

    private ActionStateType[] actionCheckOrderShootInCar = new ActionStateType[]
    {
        ActionStateType.AttackMove,
        ActionStateType.DoAbility,
        ActionStateType.Shoot,
        ActionStateType.Revive,
        ActionStateType.Pickup,
        ActionStateType.UseCover,
        ActionStateType.Move
    };

    /// <summary>
    /// Order used with no weapons out and someone on foot; it is the only order containing Follow.
    /// </summary>
    private ActionStateType[] actionCheckOrderNoShootNoCar = new ActionStateType[]
    {
        ActionStateType.AttackMove,
        ActionStateType.DoAbility,
        ActionStateType.Revive,
        ActionStateType.Pickup,
        ActionStateType.UseCover,
        ActionStateType.Follow,
        ActionStateType.Move
    };

    /// <summary>
    /// Order used with no weapons out when no selected unit is on foot.
    /// </summary>
    private ActionStateType[] actionCheckOrderNoShootInCar = new ActionStateType[]
    {
        ActionStateType.AttackMove,
        ActionStateType.DoAbility,
        ActionStateType.Revive,
        ActionStateType.Pickup,
        ActionStateType.UseCover,
        ActionStateType.Move
    };

    /// <summary>
    /// Recomputed at the start of each UpdateCurrentActionState. It is read by SetCursor,
    /// DoMouseClicks and the pointer handlers, and SetCursor may overwrite it with DoAbility.
    /// </summary>
    private ActionStateType m_CurrentActionState = ActionStateType.None;

    /// <summary>
    /// Per-action index into the sorted hits, or -1. Only Move and Shoot are reset each frame; any
    /// other entry is rewritten only when its action is in the chosen order, so entries for actions
    /// outside that order keep earlier values.
    /// </summary>
    private int[] hitIndexResult = new int[(int) ActionStateType.Max];

    /// <summary>
    /// Cache behind the m_Camera property, filled from sCamera.main on first use or after the
    /// camera is destroyed.
    /// </summary>
    private Camera __Camera;

    /// <summary>
    /// The cursor textures below are picked by SetCursor from m_CurrentActionState and related
    /// flags.
    /// </summary>
    public Texture2D m_CursorTextureHit;
    public Texture2D m_CursorTextureMiss;
    public Texture2D m_CursorTextureCover;
    public Texture2D m_CursorTexturePickup;
    public Texture2D m_CursorTextureGrenade;
    public Texture2D m_CursorTextureHeal;
    public Texture2D m_CursorTextureInteract;

    public Texture2D m_CursorTextureInteractFailEnergy;
    public Texture2D m_CursorTextureInteractFailLevel;
    public Texture2D m_CursorTextureAttackMove;
    public Texture2D m_CursorTextureUseCar;
    public Texture2D m_CursorTextureExitCar;
    public Texture2D m_CursorTextureFollow;
    /// <summary>
    /// Cursor of the first prepped ability, set by UpdatePreppedAbilitiesList and shown in the
    /// DoAbility state.
    /// </summary>
    private Texture2D m_CurrentAbilityCursor;

    public Texture2D m_CursorTextureTerminate;
    public Texture2D m_CursorTextureHeadShot;
    public Texture2D m_CursorTextureHeadShotFail;

    public Transform m_CoverIcon;

    public Transform m_MoveIcon;

    /// <summary>
    /// Last texture applied, so Cursor.SetCursor runs only when the choice changes.
    /// </summary>
    private Texture2D m_CurrentCursorTexture;

    [HideInInspector] public List<Texture2D> m_CursorTextures = new List<Texture2D>();

    /// <summary>
    /// Press time shared by both Check_double_tap overloads, so a press handled by one overload
    /// also resets the timing for the other.
    /// </summary>
    private float m_doubleTap_last_key_press_time;

    /// <summary>
    /// Last key seen by the KeyCode overload of Check_double_tap; the string overload keeps its own
    /// key in the next field.
    /// </summary>
    private KeyCode m_doubleTap_key;
    private string m_doubleTap_key_string;


    /// <summary>
    /// Latched by the AttackMove key. It lets the AttackMove step find a target in
    /// UpdateCurrentActionState and is cleared by the next right or left click handled in that
    /// state.
    /// </summary>
    private bool m_AttackMovePressed;


    /// <summary>
    /// Every unit command goes out through IssueNewCommand on this. Update does nothing at all
    /// while it is null.
    /// </summary>
    public Client m_Client;

    /// <summary>
    /// Drag start and end in screen pixels, with z set to the camera's near clip distance.
    /// GetMouseStartAndEnd converts them to viewport space for the box test.
    /// </summary>
    private Vector3 m_MouseStart;

    private Vector3 m_MouseEnd;

    /// <summary>
    /// True from OnBeginDragSelect until OnEndDragSelect, and only when the drag began off the UI
    /// and outside AttackMove.
    /// </summary>
    private bool m_MouseDrag;

    private float m_TimeDragging;
    private string last = "";
    /// <summary>
    /// Invoked by Move once for each unit sent a GOTO; SprintEvent below is invoked for each
    /// SPRINT.
    /// </summary>
    protected System.Action m_MoveEvent;
    protected System.Action m_SprintEvent;
    /// <summary>
    /// Reused each frame as the screen point for the mouse ray: mouse x and y, with z at the near
    /// clip plane.
    /// </summary>
    private Vector3 m_NearClippedMousePos;

    /// <summary>
    /// GameObject holding keyboard focus. The GetKey family and inputString answer only callers
    /// passing this same object, and null means the game world has focus.
    /// </summary>
    private GameObject m_CurrentFocus;

    /// <summary>
    /// Set when a drag select ends so that IsDragging reports the finished drag once more.
    /// </summary>
    private bool m_WasDragging;
    private bool m_doubleTapPhaseTwo;
    /// <summary>
    /// Cleared at the start of each Update and set by FindTargetToShoot when a human target is
    /// under the mouse with the headshot key held. Shoot and SetCursor read it later in the same
    /// frame.
    /// </summary>
    private bool m_HeadShot;

    /// <summary>
    /// Created in Awake and updated at the end of every full Update; when its combo completes it
    /// toggles big-head mode.
    /// </summary>
    private KeyCombo m_BigHeadCombo;

    /// <summary>
    /// List.Add allows the same handler to be registered twice, and UnRegisterMouseHitCallback then
    /// removes only one copy.
    /// </summary>
    public void RegisterMouseHitCallback(HandleMouseRaycast _func)
    {
        m_MouseRaycastHandlers.Add(_func);
    }

    public void UnRegisterMouseHitCallback(HandleMouseRaycast _func)
    {
        m_MouseRaycastHandlers.Remove(_func);
    }

    public void ResetIdleTime()
    {
        m_IdleTimeStart = Time.unscaledTime;
    }

    /// <summary>
    /// Seconds of unscaled time since ResetIdleTime, which selection and move, shoot and drag
    /// actions call.
    /// </summary>
    public float IdleTime
    {
        get { return Time.unscaledTime - m_IdleTimeStart; }
    }

    /// <summary>
    /// Resolves the camera lazily, so code running before the main camera exists sees null here
    /// rather than failing at startup.
    /// </summary>
    private Camera m_Camera
    {
        get
        {
            if (__Camera == null) __Camera = sCamera.main;

            return __Camera;
        }
    }

    /// <summary>
    /// Any non-zero phase, including the -1 set just before the first restore call, counts as
    /// loading.
    /// </summary>
    public bool IsLoading()
    {
        return m_ProcessLoading != 0;
    }

    public System.Action MoveEvent
    {
        get { return m_MoveEvent; }
        set { m_MoveEvent = value; }
    } 	
    public Texture2D DefaultCursor
    {
        get { return m_CursorTextureMiss; }
    }

    public System.Action SprintEvent
    {
        get { return m_SprintEvent; }
        set { m_SprintEvent = value; }
    } 	


    private void OnGUI()
    {
        if (Application.isEditor)
        {
        }
    }

    /// <summary>
    /// While a drag is active this returns true. After the drag ends, the first call returns true
    /// and clears m_WasDragging, and later calls return false; for example, a release followed by
    /// two calls yields true, then false.
    /// </summary>
    public bool IsDragging()
    {
        if (!m_MouseDrag && m_WasDragging)
        {
            m_WasDragging = false;
            return true;
        }

        return m_MouseDrag || m_WasDragging;
    }

    /// <summary>
    /// Both points are converted to viewport space, 0 to 1 across the screen, with z zeroed, which
    /// is the space used by the box test in OnEndDragSelect.
    /// </summary>
    public void GetMouseStartAndEnd(out Vector3 start, out Vector3 end)
    {
        start = m_Camera.ScreenToViewportPoint(m_MouseStart);
        start.z = 0f;
        end = m_Camera.ScreenToViewportPoint(m_MouseEnd);
        end.z = 0f;
    }


    /// <summary>
    /// Awake runs before Start, when m_MouseOver is still false, so the parameterless SetCursor
    /// applies the default cursor.
    /// </summary>
    private void Awake()
    {
      SetCursor();
      m_BigHeadCombo = KeyCombo.NewComboHandler(OnToggleBigHeadMode, KeyCombo.BigHeadCombo);
    }

    private void OnToggleBigHeadMode()
    {
      DebugOptions.Get().m_UserOptions.m_BigHeadMode = !DebugOptions.Get().m_UserOptions.m_BigHeadMode;
    }

    /// <summary>
    /// Start order matters: the fog names, fake cover nodes, layer masks and control-group lists
    /// must exist before the first Update uses them.
    /// </summary>
    private void Start()
    {
        m_TimeLoaded = Time.timeSinceLevelLoad;

        m_ShaderFogName = new string[10];

        for (int n = 0; n < 10; ++n)
            m_ShaderFogName[n] = "_player" + n;
        
        // Fake cover nodes are allocated only when a CoverManager exists; otherwise they stay null
        // and FindCoverToUse's fake-node path would get nulls.
        if (CoverManager.Get() != null)
            for (var n = 0; n < m_FakeNodes.Length; ++n)
                m_FakeNodes[n] = CoverManager.Get().AllocCover();

        // Each layer name is turned into its index and shifted into a single bit, and the bits are
        // OR-ed into one mask.
        m_InputRayMask = (1 << LayerMaskSafe.NameToLayer("GroundScenery")) |
                         (1 << LayerMaskSafe.NameToLayer("Ground")) |
                         (1 << LayerMaskSafe.NameToLayer("Target")) |
                         (1 << LayerMaskSafe.NameToLayer("Selectable")) |
                         (1 << LayerMaskSafe.NameToLayer("Vehicles")) |
                         (1 << LayerMaskSafe.NameToLayer("Default")) |
                         (1 << LayerMaskSafe.NameToLayer("Weapons"));

        m_SelectableRayCastMask = (1 << LayerMaskSafe.NameToLayer("Target")) |
                                  (1 << LayerMaskSafe.NameToLayer("CharacterInCover")) |
                                  (1 << LayerMaskSafe.NameToLayer("Characters")) |
                                  (1 << LayerMaskSafe.NameToLayer("Selectable")) |
                                  (1 << LayerMaskSafe.NameToLayer("Vehicles"));

        m_StaticScenery = (1 << LayerMaskSafe.NameToLayer("Cover")) |
                          (1 << LayerMaskSafe.NameToLayer("Default")) |
                          (1 << LayerMaskSafe.NameToLayer("Scenery")) |
                          (1 << LayerMaskSafe.NameToLayer("SceneryYawEnabled")) |
                          (1 << LayerMaskSafe.NameToLayer("Ground")) |
                          (1 << LayerMaskSafe.NameToLayer("GroundScenery"));

        SetCursor(m_CursorTextureMiss);

        m_MouseDrag = false;

        // The Server instance is created here and no reference to it is kept in this class.
        new Server();

        m_ControlGroups[0] = new List<Selectable>();
        m_ControlGroups[1] = new List<Selectable>();
        m_ControlGroups[2] = new List<Selectable>();
        m_ControlGroups[3] = new List<Selectable>();

    }

    /// <summary>
    /// Compares Selectable references, so it also matches entries whose Selectable has been
    /// destroyed when called with that same reference.
    /// </summary>
    private bool AlreadyControlable(Selectable s)
    {
        for (var i = 0; i < m_PlayerEntities.Count; ++i)
        {
			if (m_PlayerEntities [i].m_Selectable == s)
				return true;
        }

		return false;
    }



    /// <summary>
    /// Ignores a Selectable that is already registered. When select is true, the unit is selected
    /// before its icons exist. It creates one cover icon and one goto icon per unit, named after
    /// the owner and left hidden. s.m_Owner must be set; a missing Abilities component only leaves
    /// m_Abilities null, which the ability handlers skip.
    /// </summary>
    public void AddPlayerEntity(Selectable s, bool select = false)
    {
        if (!AlreadyControlable(s))
        {
            var pe = new PlayerEntity();
            pe.m_Selectable = s;
            pe.m_Abilities = s.m_Owner.GetComponent<Abilities>();
            m_PlayerEntities.Add(pe);
            if (select) Select(s, true);
            var co = Instantiate(m_CoverIcon);
            pe.m_CoverIcon = co.GetComponent<CoverIcon>();
            pe.m_CoverIcon.name = pe.m_CoverIcon.name + "__cover_" + s.m_Owner.name;
            pe.m_CoverIcon.Hide();
            pe.m_GotoIcon = Instantiate(m_MoveIcon);
            pe.m_GotoIcon.name = pe.m_GotoIcon.name + "_goto_" + s.m_Owner.name;
            pe.m_GotoIcon.gameObject.SetActive(false);
            pe.m_GotoIconAnimator = pe.m_GotoIcon.GetComponent<Animator>();
        }
    }


    public void RemovePlayerEntity(Selectable entity)
    {
        if (AlreadyControlable(entity))
        {
            if (entity) VelleZo.Log("Remove Player" + entity.m_Owner.name + " " + entity.m_UID.GetID() +
                                    " m_PlayerEntities.Count " + m_PlayerEntities.Count);
            else Debug.Log("Removing null player");
            // The unit leaves the selection before its record is removed, so no selection entry is
            // left for a unit that is no longer controllable.
            m_Selected.Remove(entity);
            for (var i = 0; i < m_PlayerEntities.Count; ++i)
                if (m_PlayerEntities[i].m_Selectable == entity)
                {
                    if (m_PlayerEntities[i].m_CoverIcon != null)
                        Manager.Destroy(m_PlayerEntities[i].m_CoverIcon.gameObject);
                    m_PlayerEntities[i].m_GotoIcon.gameObject.SetActive(false);
                    if (m_PlayerEntities[i].m_GotoIcon != null) Manager.Destroy(m_PlayerEntities[i].m_GotoIcon.gameObject);
                    m_PlayerEntities.RemoveAt(i);
                    // A destroyed Selectable compares equal to null under Unity rules, so its
                    // prepped abilities are not cancelled here.
                    if (entity)
                        for (var r = 0; r < m_PreppedAbilities.Count; r++)
                            if (m_PreppedAbilities[r].IsThisYourOwner(entity.m_Owner))
                            {
                                m_PreppedAbilities[r].Cancel();
                                m_PreppedAbilities.RemoveAt(r);
                                r--;
                            }

                    return;
                }
            Debug.LogError(" failed to remove controllable player " + entity.transform.name);
        }
    }

    /// <summary>
    /// Each pass removes entry 0 through RemovePlayerEntity, so the loop ends only because that
    /// removal succeeds. Selected units are deselected first so their selected flag is cleared.
    /// </summary>
    public void EraseAll()
    {
        while (m_PlayerEntities.Count > 0)
        {
            if (m_PlayerEntities[0].m_Selectable && m_PlayerEntities[0].m_Selectable.IsSelected())
                DeSelect(m_PlayerEntities[0].m_Selectable);
            RemovePlayerEntity(m_PlayerEntities[0].m_Selectable);
        }

        m_PlayerEntities.Clear();

        m_Selected.Clear();
    }

    /// <summary>
    /// Returns the selected unit nearest to the position among those that are locally controlled,
    /// conscious, alive and not ignoring canDoAction. When allowNonAgents is false only AgentAI
    /// units count. Returns null when none qualify.
    /// </summary>
    private Selectable GetNearestSelectedEntity(Vector3 _position, ActionStateType canDoAction, bool allowNonAgents)
    {
        var best = 999999f;
        Selectable result = null;

        foreach (var s in m_Selected)
        {
            var aiEntity = s.m_Owner.GetComponent<AIEntity>();
            if (aiEntity != null && aiEntity.IsLocallyControlled() && aiEntity.m_Concious && !aiEntity.m_Dead &&
                !s.IsIgnoringInput(canDoAction))
            {
                if (allowNonAgents || aiEntity is AgentAI)
                {
                    var dist = aiEntity.transform.position - _position;
                    var mag = dist.magnitude;
                    if (mag < best)
                    {
                        result = s;
                        best = mag;
                    }
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Returns the nearest selected, locally controlled, conscious AgentAI that the target cannot
    /// see, according to the target's HasLOS test. Distance is checked before line of sight, so a
    /// nearer agent in view does not stop a farther unseen one from being picked. Returns null when
    /// the target has no AIEntity.
    /// </summary>
    private Selectable GetNearestSelectedAgentUnseen(Transform _target, ActionStateType canDoAction)
    {
        var targetAi = _target.GetComponent<AIEntity>();
        if (targetAi == null) return null;

        var best = 999999f;
        Selectable result = null;

        foreach (var s in m_Selected)
        {
            var aiEntity = s.m_Owner.GetComponent<AgentAI>();
            if (aiEntity != null && aiEntity.IsLocallyControlled() && aiEntity.m_Concious && !aiEntity.m_Dead &&
                !s.IsIgnoringInput(canDoAction))

            {
                var dist = aiEntity.transform.position - targetAi.transform.position;
                var mag = dist.magnitude;
                if (mag < best)
                    if (!targetAi.HasLOS(s.transform, AIWorld.ms_StandardEnemyVisionRange, 1.2566371f, false,
                            true, true, false))
                    {
                        result = aiEntity.m_Selectable;
                        best = mag;
                    }
            }
        }

        return result;
    }

    /// <summary>
    /// Overwrites the group with a copy of the current selection; an empty selection empties the
    /// group.
    /// </summary>
    private void SetControlGroup(int _group)
    {
        m_ControlGroups[_group].Clear();
        foreach (var s in m_Selected)
            m_ControlGroups[_group].Add(s);
    }

    /// <summary>
    /// Units destroyed since the group was stored show up as null and are skipped, and the rest are
    /// added with addToSelection set.
    /// </summary>
    private void SelectControlGroup(int _group)
    {
        ClearSelection();
        foreach (var s in m_ControlGroups[_group])
        {
            if (s == null) continue;

            Select(s, true);
        }
    }

    /// <summary>
    /// The three save methods differ only in the final call. Each adds the level time elapsed since
    /// m_TimeLoaded to the running total and then snapshots the units and counters.
    /// </summary>
    public bool DoSaveActive()
    {
        var timeElapsed = Time.timeSinceLevelLoad - m_TimeLoaded;

        m_TimeTotal += timeElapsed;

        var sg = new SaveGame(m_PlayerEntities, m_TimeTotal, m_AgentDeaths, m_FacilitiesInfiltrated);

        return sg.SaveActive();
    }

    public bool DoSaveAuto()
    {
        var timeElapsed = Time.timeSinceLevelLoad - m_TimeLoaded;

        m_TimeTotal += timeElapsed;

        var sg = new SaveGame(m_PlayerEntities, m_TimeTotal, m_AgentDeaths, m_FacilitiesInfiltrated);

        return sg.SaveAuto();
    }


    public bool DoSaveGame(int _slot)
    {
        var timeElapsed = Time.timeSinceLevelLoad - m_TimeLoaded;

        m_TimeTotal += timeElapsed;

        var sg = new SaveGame(m_PlayerEntities, m_TimeTotal, m_AgentDeaths, m_FacilitiesInfiltrated);

        return sg.Save(_slot);
    }

    public float GetLoadProgressPct()
    {
        var loadProgressPct = SaveGame.GetLoadProgressPct(m_ProcessLoading);
        Debug.Log("InputControl - loadProgressPct = " + loadProgressPct);
        return loadProgressPct;
    }

    /// <summary>
    /// Counters come back from the save's m_CheckSum fields: the third holds total time, the first
    /// agent deaths, the second facilities infiltrated.
    /// </summary>
    public void LoadGame(SaveGame sg)
    {
        m_SG = sg;

        m_TimeLoaded = Time.timeSinceLevelLoad;

        m_TimeTotal = m_SG.m_CheckSum3;
        m_AgentDeaths = m_SG.m_CheckSum1;
        m_FacilitiesInfiltrated = m_SG.m_CheckSum2;

        // files have a version, but we can't remove
        // badge data because progression manager
        // owns it and the input manager doesn't know
        // about it.

        if (m_SG.m_SaveVersion < 3)
        {
            // For saves older than version 3, both counters are taken from the stored facilities
            // value modulo 788; for example a stored 1580 gives 1580 % 788 = 4 for both.
            m_AgentDeaths = m_FacilitiesInfiltrated % 788;
            m_FacilitiesInfiltrated %= 788;
        }

        // Setting -1 first keeps IsLoading true for anything that checks it while
        // RestoreFromSave(0) runs.
        m_ProcessLoading = -1;
        m_ProcessLoading = m_SG.RestoreFromSave(0);
    }

    /// <summary>
    /// Clears the counters and the held save, but leaves m_TimeLoaded and m_ProcessLoading
    /// unchanged.
    /// </summary>
    public void ResetGame()
    {
        m_TimeTotal = 0f;
        m_AgentDeaths = 0;
        m_FacilitiesInfiltrated = 0;
        m_SG = null;
    }

    /// <summary>
    /// Returns false and changes nothing but m_TimeLoaded when there is no active save. Unlike
    /// LoadGame, it applies no save-version adjustment to the counters.
    /// </summary>
    public bool DoLoadActive()
    {
        m_TimeLoaded = Time.timeSinceLevelLoad;

        m_SG = SaveGame.LoadActive();

        if (m_SG == null)
            return false;

        m_TimeTotal = m_SG.m_CheckSum3;
        m_AgentDeaths = m_SG.m_CheckSum1;
        m_FacilitiesInfiltrated = m_SG.m_CheckSum2;

        m_ProcessLoading = -1;
        m_ProcessLoading = m_SG.RestoreFromSave(0);

        return true;
    }

    public bool HasActiveSave()
    {
        return SaveGame.HasActiveSave();
    }

    /// <summary>
    /// Runs only when the camera has not disabled input control. F5 and F6 are checked only when no
    /// load is in progress, while the later keys are checked every frame.
    /// </summary>
    private void CheckForKeyCommands()
    {
        if (!IsLoading())
        {
            // Saving is refused while agents are not in a state to save or before the tutorial is
            // finished. Otherwise it overwrites the active save or opens the save-slot screen.
            // Exceptions thrown while saving are shown in a popup rather than propagated.
            if (Manager.GetInputControl().GetKeyDown(KeyCode.F5, "Debug: SaveGame"))
            {
                if (!AgentAI.AgentsGoodToSave())
                {
                    if (Manager.GetUIManager() != null) Manager.GetUIManager().ShowWarningPopup(TextManager.GetLoc("WARNING_INDANGER_SAVE", true), 5f);
                }
                else if (!ProgressionManager.Get().HasFinishedTutorial())
                {
                    if (Manager.GetUIManager() != null) Manager.GetUIManager().ShowWarningPopup(TextManager.GetLoc("WARNING_TUTORIAL_SAVE", true), 5f);
                }
                else
                {
                    try
                    {
                        if (HasActiveSave())
                        {
                            if (DoSaveActive())
                                Manager.GetUIManager().GetEventPopUpUi().AddActionMessage(TextManager.GetLoc("FILE_SAVE_OK"));
                            else
                                if (Manager.GetUIManager() != null)
                                Manager.GetUIManager().ShowWarningPopup(" Save Game FileIO Error ", 10f);
                        }
                        else
                        {
                            if (Manager.GetUIManager() != null) Manager.GetUIManager().ShowSaveGames();
                        }
                    }
                    catch (Exception E)
                    {
                        if (Manager.GetUIManager() != null)
                            Manager.GetUIManager().ShowWarningPopup(" Save Game Exception Error " + E, 10f);
                    }
                }
            }
            else if (Manager.GetInputControl().GetKeyDown(KeyCode.F6, "Debug: Load Game"))
            {
                if (HasActiveSave())
                    Manager.ptr.DoLoadActive();
                else
                {
                    if (Manager.GetUIManager() != null) Manager.GetUIManager().ShowLoadGames();
                }
            }
        }

        // The latch stays set until a click in the AttackMove state clears it, so one press arms a
        // single attack-move.
        if (GetKeyDown("AttackMove"))
            m_AttackMovePressed = true;


        AgentSelectionWithKeys();

        // The prepped list is replaced by everything the units' HandleKeypress calls return this
        // frame; mouse-over and click handling later in Update may replace it again.
        UpdatePreppedAbilitiesList(HandleAbilityKeypress());

        if (GetKeyDown("FollowSelected")) Camera_follow_selected();


        // Every selected unit not ignoring the Stop action gets its own STOP command.
        if (GetKeyDown("Stop"))
            foreach (var s in m_Selected)
            {
                if (s.IsIgnoringInput(ActionStateType.Stop))
                    continue;

                m_Client.IssueNewCommand(new CommandData(s.GetUID(), CommandID.STOP));
            }

        DoWeaponKeyCommands();
        DoControlGroupKeyCommands();

        DoDevModeKeyCommands();
    }

    /// <summary>
    /// Local units always qualify. Other units qualify only when the debug option allowing enemy
    /// weapon changes is on.
    /// </summary>
    private bool CanControlWeapons(Selectable s)
    {
      return s.IsLocallyControlled() ||
             DebugOptions.Get() != null && DebugOptions.Get().m_CanChangeEnemyWeapons;
    }

    /// <summary>
    /// The toggle key builds a candidate list of controllable, non-ignoring units that have a
    /// weapon, and counts how many of them currently hold one. When none or all hold one, every
    /// candidate is toggled. In a mixed group only those without a held weapon are toggled; for
    /// example with three candidates and one holding, only the other two are passed to
    /// ClientToggleWeapon.
    /// </summary>
    private void DoWeaponKeyCommands()
    {
        if (GetKeyDown("ToggleWeapons"))
        {
          int numWeaponsToggled = 0;
          var toggleWeaponCandidates = new List<Selectable>();
          foreach (var s in m_Selected)
          {
            if (CanControlWeapons(s) && !s.IsIgnoringInput(ActionStateType.ChangeWeapon))
            {
              var aie = s.m_Owner.GetComponent<AIEntity>();

              if (aie != null && aie.HasAWeapon())
              {
                toggleWeaponCandidates.Add(s);

                if (aie.GetWeapon() != null)
                {
                  numWeaponsToggled++;
                }
              }
            }
            else
            {
              // Units that fail the checks are logged with the reason, which does not stop the
              // other candidates.
              var aie = s.m_Owner.GetComponent<AIEntity>();
              if (aie != null)
              {
                Debug.LogError(aie + " failed to toggle weapon because isControllable " + CanControlWeapons(s) +
                               " isIgnoreingInput " + s.IsIgnoringInput(ActionStateType.ChangeWeapon) + " aie m_IsIgnoringInput " + aie.m_IsIgnoringInput + " m_IgnoreInput " + aie.m_IgnoreInput + " uid is ignore " + aie.m_UID.m_IgnoreMe);
              }
              else
              {
                Debug.LogError(Utils.fullname(s.transform) + " failed to toggle weapon because isControllable " +
                               CanControlWeapons(s) + " isIgnoreingInput" + s.IsIgnoringInput(ActionStateType.ChangeWeapon) +
                               "aie is null ");
              }
            }
          }

          foreach (var s in toggleWeaponCandidates)
          {
            var aie = s.m_Owner.GetComponent<AIEntity>();
            if (aie != null)
            {
              if (numWeaponsToggled == 0 || numWeaponsToggled == toggleWeaponCandidates.Count || aie.GetWeapon() == null)
              {
                Manager.LocalPlayer.ClientToggleWeapon(s.GetNID());
              }
            }
          }
        }

        // Left Alt with 1 to 4 picks weapon slot 0 to 3 for every selected unit the player may
        // control, skipping units with no AIEntity or ignoring weapon changes.
        // AgentSelectionWithKeys returns early while Left Alt is held, so these digits do not also
        // select agents.
        if (Input.GetKey(KeyCode.LeftAlt))
        {
            foreach (var s in m_Selected)
            {
                if (!CanControlWeapons(s)) continue;
                if (s.m_AIEntity == null)
                { 
                    continue;
                }

                if (s.IsIgnoringInput(ActionStateType.ChangeWeapon))
                { 
                    continue;
                }
                
                HandleWeaponSelection(s.m_AIEntity, KeyCode.Alpha1, 0);
                HandleWeaponSelection(s.m_AIEntity, KeyCode.Alpha2, 1);
                HandleWeaponSelection(s.m_AIEntity, KeyCode.Alpha3, 2);
                HandleWeaponSelection(s.m_AIEntity, KeyCode.Alpha4, 3);
            }
        }
    }

    /// <summary>
    /// GetKeyDown gives the same answer for every unit in a frame, so one key press sets that slot
    /// on all qualifying selected units.
    /// </summary>
    private void HandleWeaponSelection(AIEntity _aiEntity, KeyCode _keyCode, int _weaponSlotIdx)
    {
        if (GetKeyDown(_keyCode, string.Format("Select Weapon {0}", _weaponSlotIdx)))
        {
            Manager.LocalPlayer.ClientSetWeapon(_aiEntity.GetNID(), _aiEntity.GetWeaponType(_weaponSlotIdx));
        }
    }

    /// <summary>
    /// Ctrl with F1 to F4 stores the selection as a group. A plain press selects the group, and a
    /// second press within the key double-tap window moves the camera to follow the selection
    /// instead. The first press of a double tap has already selected the group.
    /// </summary>
    private void DoControlGroupKeyCommands()
    {
        if (GetKeyDown(KeyCode.F1, " Create a control group") && Input.GetKey(KeyCode.LeftControl)) SetControlGroup(0);

        if (GetKeyDown(KeyCode.F2, " Create a control group") && Input.GetKey(KeyCode.LeftControl)) SetControlGroup(1);

        if (GetKeyDown(KeyCode.F3, " Create a control group") && Input.GetKey(KeyCode.LeftControl)) SetControlGroup(2);

        if (GetKeyDown(KeyCode.F4, " Create a control group") && Input.GetKey(KeyCode.LeftControl)) SetControlGroup(3);

        if (Input.GetKeyDown(KeyCode.F1) && !Input.GetKey(KeyCode.LeftControl))
        {
            if (Check_double_tap(KeyCode.F1, "Select Control Group") == 2)
                Camera_follow_selected();
            else
                SelectControlGroup(0);
        }

        if (Input.GetKeyDown(KeyCode.F2) && !Input.GetKey(KeyCode.LeftControl))
        {
            if (Check_double_tap(KeyCode.F2, "Select Control Group") == 2)
                Camera_follow_selected();
            else
                SelectControlGroup(1);
        }

        if (Input.GetKeyDown(KeyCode.F3) && !Input.GetKey(KeyCode.LeftControl))
        {
            if (Check_double_tap(KeyCode.F3, "Select Control Group") == 2)
                Camera_follow_selected();
            else
                SelectControlGroup(2);
        }

        if (Input.GetKeyDown(KeyCode.F4) && !Input.GetKey(KeyCode.LeftControl))
        {
            if (Check_double_tap(KeyCode.F4, "Select Control Group") == 2)
                Camera_follow_selected();
            else
                SelectControlGroup(3);
        }
    }

    /// <summary>
    /// Shift plus Ctrl or Command plus K, handled only on the server side since remote clients
    /// return at once. It is called before the dev-mode check, so it works outside dev mode too.
    /// </summary>
    private void DoKillSelectedCommands()
    {
        if (SrNetworkManager.RemoteClient)
            return;

        if (GetKeyDown(KeyCode.K))
            if (GetKey(KeyCode.LeftShift) || GetKey(KeyCode.RightShift))
                if (GetKey(KeyCode.LeftControl) || GetKey(KeyCode.RightControl) || GetKey(KeyCode.LeftCommand) ||
                    GetKey(KeyCode.RightCommand))
                    ForceKillSelected();
    }

    /// <summary>
    /// The selection is copied before ClearSelection empties m_Selected. Outside dev mode only
    /// Resistance-group units are killed, and each kill is announced through the network popup.
    /// </summary>
    private void ForceKillSelected()
    {
        var selected = m_Selected.ToList();
        ClearSelection();
        foreach (var s in selected)
        {
            if ((s.m_AIEntity != null && s.m_AIEntity.m_Group == GroupID.Resistance) || Manager.m_DevModeEnabled)
            {
                var h = s.m_Owner.GetComponent<Health>();
                if (h != null)
                {
                    NetworkEventPopupManager.Get().CallRpcGenericEventMessage("Force kill: " + h.name);
                    h.ForceKill(false, true);
                }
            }
        }
    }

    /// <summary>
    /// Same server-only rule, selection copy and group filter as ForceKillSelected, but it applies
    /// damage of 1.1 times the current health through Health.TryDoDamage.
    /// </summary>
    private void ForceKnockOutSelected()
    {
        if (SrNetworkManager.RemoteClient)
        {
            Debug.LogError("Can only force knockout on server.");
            return;
        }

        var selected = m_Selected.ToList();
        ClearSelection();
        foreach (var s in selected)
        {
            if ((s.m_AIEntity != null && s.m_AIEntity.m_Group == GroupID.Resistance) || Manager.m_DevModeEnabled)
            {
                var h = s.m_Owner.GetComponent<Health>();
                if (h != null)
                {
                    // knock out the target (further attacks will kill him);
                    var dd = new Damage_data(WeaponAmmoType.armorPierce, h.GetHealth() * 1.1f, 0f, null, 0f, 0f,
                        Vector3.zero,
                        null, null, 0, false, true);
                    Health.TryDoDamage(s.m_Owner, dd, true);
                }
            }
        }
    }

    /// <summary>
    /// GetComponent by type name returns null when the camera lacks it, and then nothing is
    /// toggled.
    /// </summary>
    private void ToggleEnabledOnCamera(string name)
    {
        var behaviour = (MonoBehaviour) Manager.GetCamera().GetComponent(name);
        if (behaviour != null) behaviour.enabled = !behaviour.enabled;
    }

    /// <summary>
    /// The kill shortcut is handled before the dev-mode keys. When Shift+Ctrl+K kills, it clears
    /// the selection first, so the dev-mode K wanted-level loop below sees an empty selection that
    /// frame.
    /// </summary>
    private void DoDevModeKeyCommands()
    {
        DoKillSelectedCommands();

        if (Manager.m_DevModeEnabled)
        {
            CheckCheatKeys();

            // F9 and F10 switch the people and car radius between 0 and the world's
            // m_BubbleInvisible value.
            if (GetKeyDown(KeyCode.F9, "disable people render"))
                if (AIWorld.m_PeopleRadius == 0f)
                    AIWorld.m_PeopleRadius = AIWorld.Get().m_BubbleInvisible;
                else
                    AIWorld.m_PeopleRadius = 0f;

            if (GetKeyDown(KeyCode.F10, "disable car render"))
                if (AIWorld.m_CarRadius == 0f)
                    AIWorld.m_CarRadius = AIWorld.Get().m_BubbleInvisible;
                else
                    AIWorld.m_CarRadius = 0f;

            if (GetKeyDown(KeyCode.F8, "disable xray")) Manager.GetCamera();

            if (GetKey(KeyCode.LeftShift, "disable fog"))
            {
                if (GetKeyDown(KeyCode.F, "disable fog")) 
                    ToggleEnabledOnCamera("FogOfWar");

            }

            if (GetKey(KeyCode.LeftShift, "toggle debugging"))
            {
                // Shift+N flips both debug flags separately, so if they differ beforehand they
                // still differ afterwards.
                if (GetKeyDown(KeyCode.N, "toggle debugging"))
                {
                  DebugOptions.Get().m_DebugEnabled = !DebugOptions.Get().m_DebugEnabled;
                  DebugOptions.Get().m_DebugNetEnabled = !DebugOptions.Get().m_DebugNetEnabled;
                }
            }

            // Shift+P logs every awake Rigidbody and then the loaded materials grouped by name,
            // with the most repeated names first.
            if (GetKeyDown(KeyCode.P, "show physics") && GetKey(KeyCode.LeftShift))
            {
                var phys = FindObjectsOfType<Rigidbody>();
                Debug.LogError(" found physics :" + phys.Length);
                var count = 0;
                foreach (var r in phys)
                    if (!r.IsSleeping())
                    {
                        Debug.LogError("" + count + ": physics awake: " + Utils.fullname(r.transform), r.gameObject);
                        count++;
                    }

                phys = null;
                var mat = FindObjectsOfType<Material>();
                Debug.LogError(" found materials :" + mat.Length);
                var map = new Dictionary<string, int>();
                foreach (var m in mat)
                    if (map.ContainsKey(m.name))
                        map[m.name] = map[m.name] + 1;
                    else
                        map.Add(m.name, 1);
                count = 0;

                foreach (var a in map.Keys.OrderByDescending(x => map[x]))
                {
                    Debug.LogError("" + count + ": Materials: " + a + " tex " + map[a]);
                    count++;
                }

                mat = null;
            }

            // Shift+S gives each of the four agent classes that has an agent the XP required for
            // its current level.
            if (GetKeyDown(KeyCode.S, "Add Skill points") && GetKey(KeyCode.LeftShift, "Add Skill points"))
                for (var i = 0; i < 4; ++i)
                {
                    var ag = AgentAI.GetAgent((AgentAI.AgentClass) i);
                    if (ag != null)
                        Manager.GetSkillManager().AddXP((AgentAI.AgentClass) i,
                            Manager.GetSkillManager().GetXPRequired(
                                Manager.GetSkillManager().GetCurrentAgentLevel((AgentAI.AgentClass) i)), true);
                }


            if (GetKeyDown(KeyCode.K, "Debug: Up Wanted Level"))
                foreach (var s in m_Selected)
                {
                    var testAi = s.m_Owner.GetComponent<AIEntity>();

                    FactionManager.Get()
                        .UpdateWanted(testAi.m_UID, GroupID.Corporate, testAi.transform.position, 0.1f, 1f);
                }

            // Tab moves every selected unit with an AIEntity that is not flagged as ignoring input
            // to its next weapon slot. Units whose GetNextWeaponSlotIdx returns -1 are skipped.
            if (GetKeyDown(KeyCode.Tab, " Cycle Weapons "))
            {
                var filteredSelections = new List<Selectable>();

                foreach (var s in m_Selected)
                {
                    if (!s.m_IsIgnoringInput)
                    {
                        var aie2 = s.m_Owner.GetComponent<AIEntity>();

                        if (aie2 != null)
                        {
                            filteredSelections.Add(s);
                        }
                    }
                }

                foreach (var s in filteredSelections)
                {
                    var aie2 = s.m_Owner.GetComponent<AIEntity>();
                    if (aie2 != null)
                    {
                        var idx = aie2.GetNextWeaponSlotIdx();
                        if (idx == -1) continue;
                        Manager.LocalPlayer.ClientSetWeapon(aie2.GetNID(), aie2.GetWeaponType(idx));
                    }

                }
            }
        }
    }

    public void SetFocus(GameObject _focus)
    {
        m_CurrentFocus = _focus;
    }

    public bool HasFocus(GameObject _focus)
    {
        return m_CurrentFocus == _focus;
    }

    /// <summary>
    /// Clears focus only when the caller is the current holder; any other caller just logs an error
    /// and focus stays put.
    /// </summary>
    public void LoseFocus(GameObject _focus)
    {
        if (_focus == m_CurrentFocus)
        {
            Debug.Log(" lose focus from window " + _focus);
            m_CurrentFocus = null;
        }
        else
        {
            Debug.LogError("Failed to lose focus from window " + _focus + " window with focus " + m_CurrentFocus);
        }
    }

    /// <summary>
    /// Typed characters go only to the focus holder; everyone else gets an empty string.
    /// </summary>
    public string inputString(GameObject _focus)
    {
        if (_focus != m_CurrentFocus) return "";

        return Input.inputString;
    }

    /// <summary>
    /// The focus test comes first: with the default null argument, world keys read as up while any
    /// window holds focus. KeyCode 0, the None key, always reads as up.
    /// </summary>
    public bool GetKey(KeyCode _keyCode, string _reason = "", GameObject _hasFocus = null)
    {
        if (_hasFocus != m_CurrentFocus) return false;

        if (_keyCode == 0)
        {
            return false;
        }
        bool test = Input.GetKey(_keyCode);
      
      return test;
    }

    /// <summary>
    /// Resolves the action name through the key remapper, and counts the key as held only if the
    /// remapper also finds the bound modifier state valid.
    /// </summary>
    public bool GetKey(string _keyCode, string _reason = "", GameObject _hasFocus = null)
    {
        if (_hasFocus != m_CurrentFocus) return false;

        var kc = Manager.GetKeyRemapper().GetKeyCode(_keyCode);
        return Input.GetKey(kc) && Manager.GetKeyRemapper().IsModifierValid(_keyCode);
    }

    /// <summary>
    /// Same lookup as GetKey(string) without the modifier test, so the key counts whatever
    /// modifiers are held.
    /// </summary>
    public bool GetKeyIgnoreMod(string _keyCode, string _reason = "", GameObject _hasFocus = null)
    {
        if (_hasFocus != m_CurrentFocus) return false;

        var kc = Manager.GetKeyRemapper().GetKeyCode(_keyCode);
        return Input.GetKey(kc);
    }

    public bool GetKeyDown(string _keyCode, string _reason = "", GameObject _hasFocus = null)
    {
        if (_hasFocus != m_CurrentFocus) return false;

        var kc = Manager.GetKeyRemapper().GetKeyCode(_keyCode);
        return Input.GetKeyDown(kc) && Manager.GetKeyRemapper().IsModifierValid(_keyCode);
    }

    /// <summary>
    /// Also reports the key pressed when it equals m_FakeKey, which FakeMouseClickOn sets and
    /// Update clears at its end, but only while the focus test passes.
    /// </summary>
    public bool GetKeyDown(KeyCode _keyCode, string _reason = "", GameObject _hasFocus = null)
    {
        if (_hasFocus != m_CurrentFocus) return false;

        if (_keyCode == 0)
        {
            return false;
        }

        if (m_FakeKey == _keyCode)
            return true;

        return Input.GetKeyDown(_keyCode);
    }

    /// <summary>
    /// Dev-mode bracket keys step each selected unit's weapon backwards or forwards through
    /// NextWeaponCheat.
    /// </summary>
    private void CheckCheatKeys()
    {
        if (GetKeyDown(KeyCode.LeftBracket, "Cheat: Previous Weapon"))
            foreach (var s in m_Selected)
            {
                var aie2 = s.m_Owner.GetComponent<AIEntity>();
                if (aie2 != null)
                    aie2.m_Weapons.NextWeaponCheat(-1);
            }

        if (GetKeyDown(KeyCode.RightBracket, "Cheat: Next Weapon"))
            foreach (var s in m_Selected)
            {
                var aie2 = s.m_Owner.GetComponent<AIEntity>();
                if (aie2 != null)
                    aie2.m_Weapons.NextWeaponCheat(1);
            }
    }

    /// <summary>
    /// Works in three passes. Entries no longer under any hit, including destroyed ones, get their
    /// tooltip queries removed, receive _OnMouseExit and are dropped. Survivors receive
    /// _OnMouseOver. Newly hit Selectables are added, get tooltip queries and receive
    /// _OnMouseEnter. OnDisable passes an empty array so every hovered object gets its exit call.
    /// </summary>
    private void DoMouseInteractStuff(RaycastHit[] hits)
    {
        var playerSelectedEntities = GetPlayerSelectedEntities();

        for (var i = 0; i < m_CurrentlyOver.Count; i++)
        {
            var remove = false;
            // Removal walks backwards by decrementing i, so the entry shifted into slot i is still
            // examined.
            for (var j = 0; j < hits.Length && !remove; j++)
                if (m_CurrentlyOver[i] != null &&
                    m_CurrentlyOver[i].transform == hits[j].collider.transform)
                    remove = true;
            if (!remove)
            {
                if (m_CurrentlyOver[i] != null)
                {
                    RemoveAgentAbilitiesFromToolTipQuery(m_CurrentlyOver[i]);
                    m_CurrentlyOver[i]._OnMouseExit(playerSelectedEntities);
                }

                m_CurrentlyOver.RemoveAt(i);
                i--;
            }
        }

        for (var i = 0; i < m_CurrentlyOver.Count; i++)
            if (m_CurrentlyOver[i] != null) 
                m_CurrentlyOver[i]._OnMouseOver(playerSelectedEntities);

        for (var j = 0; j < hits.Length; j++)
        {
            var s = hits[j].collider.GetComponent<Selectable>();
            if (s != null && !m_CurrentlyOver.Contains(s))
            {
                m_CurrentlyOver.Add(s);
                AddAgentAbilitiesToToolTipQuery(s);
                s._OnMouseEnter(playerSelectedEntities);
            }
        }
    }

    /// <summary>
    /// Each agent's abilities are registered as tooltip sources on the hovered Selectable when
    /// hovering starts and unregistered on exit.
    /// </summary>
    private void AddAgentAbilitiesToToolTipQuery(Selectable selectable)
    {
        foreach (var agentAi in AgentAI.GetAgents())
            selectable.AddToolTipQuery(agentAi.GetAbilities());
    }

    private void RemoveAgentAbilitiesFromToolTipQuery(Selectable selectable)
    {
        foreach (var agentAi in AgentAI.GetAgents())
            selectable.RemoveToolTipQuery(agentAi.GetAbilities());
    }

    public List<AgentAI> GetSelectedAgents()
    {
        return GetPlayerSelectedEntities().Select(playerSelectedEntity => playerSelectedEntity.GetComponent<AgentAI>()).Where(agentAi => agentAi != null).ToList();
    }

    /// <summary>
    /// Only controllable selected units with an AIEntity are returned, and only local ones unless
    /// includeNonLocal is true.
    /// </summary>
    public List<AIEntity> GetPlayerSelectedEntities(bool includeNonLocal = false)
    {
        var playerSelectedEntities = new List<AIEntity>();
        for (var i = 0; i < m_Selected.Count; i++)
            if (m_Selected[i].IsControllable && (includeNonLocal || m_Selected[i].IsLocallyControlled()) &&
                m_Selected[i].m_AIEntity != null) // safety first
                playerSelectedEntities.Add(m_Selected[i].m_AIEntity);
        return playerSelectedEntities;
    }

    /// <summary>
    /// Reads m_AIEntity on every player entity without a null test, so each registered unit must
    /// have one.
    /// </summary>
    public List<AIEntity> GetControllableEntities(bool includeNonLocallyControlled = true)
    {
        var result = new List<AIEntity>();

        foreach (var player in m_PlayerEntities)
        {
            if (includeNonLocallyControlled || player.m_Selectable.m_AIEntity.IsLocallyControlled())
                result.Add(player.m_Selectable.m_AIEntity);
        }

        return result;
    }

    /// <summary>
    /// Returns the AIEntity of every selected unit that is not locally controlled, whether
    /// controllable or not.
    /// </summary>
    public List<AIEntity> GetNonPlayerSelectedEntities()
    {
        var playerSelectedEntities = new List<AIEntity>();
        for (var i = 0; i < m_Selected.Count; i++)
            if (!m_Selected[i].IsLocallyControlled() && m_Selected[i].m_AIEntity != null) // safety first
                playerSelectedEntities.Add(m_Selected[i].m_AIEntity);
        return playerSelectedEntities;
    }
    
    /// <summary>
    /// Appends each unit's position unless it lies within 6 units of a point already in the list,
    /// including points added by this call. For units at x = 0, 4 and 10, the point 0 is added, 4
    /// is skipped for being 4 from 0, and 10 is added.
    /// </summary>
    public void CalcFogMids(List<Vector3> _mids)
    {
        for (var i = 0; i < m_PlayerEntities.Count; ++i)
        {
            if (m_PlayerEntities[i] == null) continue;
            if (m_PlayerEntities[i].m_Selectable == null) continue;
            if (m_PlayerEntities[i].m_Selectable.transform == null) continue;

            var overlap = false;
            var org = m_PlayerEntities[i].m_Selectable.transform.position;
            for (var j = 0; j < _mids.Count; ++j)
            {
                var inset = _mids[j];
                var dist = (org - inset).magnitude;
                if (dist < 6.0f)
                {
                    overlap = true;
                    break;
                }
            }
            if (!overlap)
            {
                _mids.Add(org);
            }
        }
    }

    /// <summary>
    /// Runs before the pause check in Update, so it still updates while paused.
    /// </summary>
    private void UpdateFogShaderValues()
    {
        if ((m_PlayerEntities != null) && (m_PlayerEntities.Count > 0))
        {
            for (int i = 0; i < 10; ++i)
            {
                // All ten slots are always written, cycling through the units; with three units
                // the slots get units 0,1,2,0,1,2,0,1,2,0.
                var idx = (i % m_PlayerEntities.Count);
                var p = m_PlayerEntities[idx];
                Shader.SetGlobalVector(m_ShaderFogName[i], p.m_Selectable.transform.position);
            }
        }
    }

    /// <summary>
    /// Runs the per-frame pipeline: clean the entity list, update fog, raycast, hover, keys, action
    /// state, clicks, cursor, zoom, then clear fake input and pending clicks. The early returns for
    /// no client, no camera, pause and chat also skip that final clearing, so clicks registered
    /// then stay pending until a later full frame.
    /// </summary>
    private void Update()
    {
        if (m_Client == null)
            return;

        if (Manager.GetCamera() == null)
            return;

        if (DebugOptions.ms_DebugEnabled)
        {
            LogSelectedMeshrenderers();
        }

        m_HeadShot = false;

        // Bad entries are removed before UpdateFogShaderValues dereferences every unit's
        // transform.
        RemoveInvalidPlayerEntities();

        UpdateFogShaderValues();

        if (Manager.IsPaused())
            return;

        m_Turn++;

        if (DebugOptions.ms_DebugEnabled)
            LogSelectables();

        if (SRChat.IsChatting)
            return;

        VelleZo.HandleKeys();

        m_NearClippedMousePos.x = Input.mousePosition.x;
        m_NearClippedMousePos.y = Input.mousePosition.y;
        m_NearClippedMousePos.z = m_Camera.nearClipPlane;

        // The ray goes from the near-clip point under the mouse, but it is cast only while the
        // pointer is over the play area.
        var ray = m_Camera.ScreenPointToRay(m_NearClippedMousePos);
        var hits = EmptyHits;

        if (DebugOptions.ms_DebugEnabled)
        {
            LogMeshHits(ray);
        }

        if (m_MouseOver)
        {
            hits = Physics.RaycastAll(ray, 1000f, m_InputRayMask);
        }

        // A fake click replaces the mouse ray with a straight-down ray from 100 units above the
        // target, so the hits describe the ground and objects at the target.
        if (m_FakeClickTarget != null)
        {
            // get the ground pos from the spoof
            ray.origin = m_FakeClickTarget.position + Vector3.up * 100.0f;
            ray.direction = -Vector3.up;
            hits = Physics.RaycastAll(ray, 1000f, m_InputRayMask);
            m_FakeClickTarget = null;
        }

        // RaycastAll does not return hits in distance order, and every hit-index search below
        // relies on index 0 being nearest the camera.
        hits = hits.OrderBy(h => h.distance).ToArray();

        DoMouseInteractStuff(hits);

        Teleport(hits);

        if (!Manager.GetCamera().DisableInputControl)
            CheckForKeyCommands();

        // All action evaluation, clicks and cursor updates are skipped while the pointer is over
        // an NGUI element; zoom and the final clearing still run.
        if (UICamera.hoveredObject == null)
        {
            // Cover assignments from last frame are cleared so that only FindCoverToUse on this
            // frame can fill them.
            for (var i = 0; i < m_PlayerEntities.Count; i++)
                m_PlayerEntities[i].m_CurrentActionData = null;

            int MouseOverIndex = UpdateCurrentActionState(hits);

            if (DebugOptions.ms_DebugEnabled && m_PlayerEntities != null && m_PlayerEntities.Count > 0)
                DEBUG_text.SetText(m_PlayerEntities[0].m_Selectable.m_Owner,
                    "#### m_CurrentActionState: " + m_CurrentActionState + " ####\n\n");

            // Captured before DoAbilityMouseClicks, so a click that uses up or changes prepped
            // abilities this frame is not also turned into a move or shot.
            bool hasAbilitiesPrepped = m_PreppedAbilities.Count > 0;

            DoAbilityMouseClicks(hits);

            if (!hasAbilitiesPrepped)
            {
                if (MouseOverIndex >= 0)
                {
                    DoMouseClicks(hits[MouseOverIndex]);
                    if (m_Selected.Count > 0)
                    {
                        VelleZo.DrawLine(m_Selected[0].transform.position, hits[MouseOverIndex].point, Color.red,
                            DebugLineType.Input);
                    }
                }
                else
                {
                    // A right click with nothing valid under it plays the unavailable sound
                    // instead of issuing a command.
                    if (PendingClick(MouseButton.RIGHT))
                    {
                        Manager.GetAudioManager().Play(Manager.GetAudioManager().m_SelectUnavailable);
                    }
                }
            }

            SetCursor();
        }

        var zoom = Input.GetAxis("Mouse ScrollWheel");

        if (zoom != 0.0f)
            Manager.GetCamera().Zoom(zoom);

        m_FakeClickButton = MouseButton.NONE;
        m_FakeClickTarget = null;
        m_FakeKey = 0;
        
        // Pending clicks are cleared last, after both click handlers have read them this frame.
        UpdateDoubleClickStates();
        m_BigHeadCombo.Update();
    }

    private void RemoveInvalidPlayerEntities()
    {
        // Destroyed Selectables compare equal to null under Unity rules, so their records are
        // dropped here too.
        m_PlayerEntities.RemoveAll(p =>
        {
            if (p == null)
            {
                Debug.LogWarning("Removing null entity found in m_PlayerEntities list");
                return true;
            }

            if (p.m_Selectable == null)
            {
                Debug.LogWarning("Remove entity with null m_Selectable found in m_PlayerEntities list");
                return true;
            }

            return false;
        });
    }

    /// <summary>
    /// Advances the save restore by one phase per call and stores the phase that comes back. When
    /// the phase handed in equals the one from the previous call, the restore at that phase still
    /// runs, but an error is logged and loading ends with phase 0. With phases 1, 2, 2 the third
    /// call stops the load.
    /// </summary>
    public void LoadingUpdate()
    {
        Debug.Log(" Process Loading " + m_ProcessLoading);

        var newProcessLoading = m_SG.RestoreFromSave(m_ProcessLoading);
        if (m_ProcessLoadingWas == m_ProcessLoading)
        {
            Debug.LogError(" error during load phase" + m_ProcessLoading);
            newProcessLoading = 0;
        }

        m_ProcessLoadingWas = m_ProcessLoading;
        m_ProcessLoading = newProcessLoading;
    }

    /// <summary>
    /// Debug-only: casts against every layer and logs the shadow settings of each mesh renderer
    /// under each hit's parent.
    /// </summary>
    private static void LogMeshHits(Ray ray)
    {
        var hits2 = Physics.RaycastAll(ray, 1000f, int.MaxValue);
        foreach (var t in hits2)
            if (t.transform != null && t.transform.parent != null)
            {
                var meshRenderers = t.transform.parent.GetComponentsInChildren<MeshRenderer>();

                foreach (var m in meshRenderers)
                    VelleZo.ScreenLog("Input", t.transform + "mrhits " + m.name + " cs " + m.shadowCastingMode +
                                               " rs " + m.receiveShadows);
            }
    }

    private void LogSelectables()
    {
        foreach (var s in m_Selected)
            VelleZo.ScreenLog("Selected", "stuff " + s.m_Owner);
    }

    private void LogSelectedMeshrenderers()
    {
        foreach (var s in m_Selected)
            if (s.transform != null && s.transform.parent != null)
            {
                var meshRenderers = s.transform.parent.GetComponentsInChildren<MeshRenderer>();
                foreach (var m in meshRenderers)
                    VelleZo.ScreenLog("Input", "mr " + m.name + " cs " + m.shadowCastingMode + " rs " +
                                               m.receiveShadows);
            }
    }

    /// <summary>
    /// Caps the count at maxClicks, so a third rapid click still reads as 2.
    /// </summary>
    private int GetClickCount(MouseButton mb, int maxClicks = 2)
    {
        var doubleClicksAllowed = m_ClickCount[(int) mb];

        var count = Mathf.Min(maxClicks, doubleClicksAllowed);
        return count;
    }

	/// <summary>
	/// Uses the static-scenery mask, so units and pickups do not block it. Returns false and a zero
	/// point when nothing is hit within 1000 units.
	/// </summary>
	public bool GetGroundPointUnderMouse (out Vector3 point) {
		point = Vector3.zero;

		var cursorWorldPos = new Vector3 (Input.mousePosition.x, Input.mousePosition.y, m_Camera.nearClipPlane);

		var ray = m_Camera.ScreenPointToRay (cursorWorldPos);

		RaycastHit hit;

		if (Physics.Raycast (ray, out hit, 1000F, m_StaticScenery)) {
			point = hit.point;
			return true;
		}

		return false;
	}

    /// <summary>
    /// Dev-mode only. T drops selected units around the nearest hit at 0.3 above the floor; 0 drops
    /// them 2.3 above and replaces their CharacterController. Offsets come from
    /// CalcMoveOffsetsForSelected, which walks m_Selected in the same order, so offsets[i] belongs
    /// to the i-th selected unit.
    /// </summary>
    private void Teleport(RaycastHit[] hits)
    {
        if (Manager.m_DevModeEnabled)
        {
            if (GetKeyDown(KeyCode.T, "Cheat: Telport") && hits.Length > 0)
            {
                var offsets = CalcMoveOffsetsForSelected(hits[0].point, 0.5f);
                var offset = new Vector3(0f, .3f, 0f);
                var i = 0;

                foreach (var s in m_Selected)
                {
                    var aiEntity = s.m_Owner.GetComponent<AIEntity>();
                    if (aiEntity != null)
                    {
                        AIEntity.GetFloorPos(ref offsets[i]);
                        aiEntity.Teleport(offsets[i] + offset);
                    }

                    i++;
                }
            }

            if (GetKeyDown(KeyCode.Alpha0, "Cheat: Telport") && hits.Length > 0)
            {
                var offsets = CalcMoveOffsetsForSelected(hits[0].point, 0.5f);
                var offset = new Vector3(0f, 2.3f, 0f);
                var i = 0;

                foreach (var s in m_Selected)
                {
                    var aiEntity = s.m_Owner.GetComponent<AIEntity>();
                    if (aiEntity != null)
                    {
                        AIEntity.GetFloorPos(ref offsets[i]);
                        aiEntity.Teleport(offsets[i] + offset);
                        Destroy(aiEntity.GetComponent<CharacterController>());
                        aiEntity.m_CharacterController = aiEntity.gameObject.AddComponent<CharacterController>();
                    }

                    i++;
                }
            }
        }
    }

    private void OnDisable()
    {
        SetCursor(DefaultCursor);
        DoMouseInteractStuff(new RaycastHit[] { });
    }

    private void OnEnable()
    {
        SetCursor();
    }

    /// <summary>
    /// Chooses the cursor from m_CurrentActionState while the pointer is over the play area. A
    /// prepped ability whose owner is local forces the DoAbility state here, which also changes
    /// what the pointer handlers read until the next evaluation. In the UseCover state each unit's
    /// cover icon is shown at its assigned node; in every other state all cover icons are hidden.
    /// </summary>
    private void SetCursor()
    {
        var newTexture = m_CursorTextureMiss;
        var leaveAlone = false;
        if (m_MouseOver)
        {
            var setCover = true;
            if (m_PreppedAbilities.Any(a => a.GetAIEntity().IsLocallyControlled()))
            {
                m_CurrentActionState = ActionStateType.DoAbility;
            }

            if (DebugOptions.ms_DebugEnabled)
                VelleZo.ScreenLog("Input", " Set Cursor for action " + m_CurrentActionState);

            switch (m_CurrentActionState)
            {
                case ActionStateType.None:
                case ActionStateType.Move:
                    newTexture = m_CursorTextureMiss;
                    break;

                case ActionStateType.Shoot:
                    if (!m_HeadShot)
                    {
                        newTexture = m_CursorTextureHit;
                    }
                    else
                    {
                        newTexture = m_CursorTextureHeadShot;
                    }

                    break;

                case ActionStateType.Follow:
                    newTexture = m_CursorTextureFollow;
                    break;

                case ActionStateType.DoAbility:
                    newTexture = m_CurrentAbilityCursor != null ? m_CurrentAbilityCursor : m_CursorTextureInteract;
                    break;

                case ActionStateType.Revive:
                    if (m_ReviveIsTerminate)
                        newTexture = m_CursorTextureTerminate;
                    else
                        newTexture = m_CursorTextureHeal;
                    break;

                case ActionStateType.Pickup:
                    newTexture = m_CursorTexturePickup;
                    break;

                case ActionStateType.UseCar:
                    newTexture = m_CursorTextureUseCar;
                    break;

                case ActionStateType.ExitCar:
                    newTexture = m_CursorTextureExitCar;
                    break;

                case ActionStateType.UseCover:
                    newTexture = m_CursorTextureCover;
                    setCover = false;

                    for (var i = 0; i < m_PlayerEntities.Count; ++i)
                        if (m_PlayerEntities[i].m_CurrentActionData != null)
                        {
                            var cn = (CoverNode) m_PlayerEntities[i].m_CurrentActionData;
                            m_PlayerEntities[i].m_CoverIcon.ShowCover(cn);
                        }

                    break;

                case ActionStateType.AttackMove:

                    newTexture = m_CursorTextureAttackMove;

                    break;
                default:

                    newTexture = m_CursorTextureMiss;
                    break;
            }

            if (setCover)
                foreach (var p in m_PlayerEntities)
                    p.m_CoverIcon.Hide();
        }
        else
        {
            newTexture = DefaultCursor;
        }

        // The static overload runs only when the texture actually changes.
        if (m_CurrentCursorTexture != newTexture)
        {
            if (!leaveAlone) SetCursor(newTexture);

            m_CurrentCursorTexture = newTexture;
        }
    }

    /// <summary>
    /// The hotspot is fixed at 16,16 pixels for every cursor texture.
    /// </summary>
    private static void SetCursor(Texture2D cursorTex)
    {
        Cursor.SetCursor(cursorTex, new Vector2(16f, 16f), CursorMode.Auto);
    }

    public void SetAgentCursorIcon(AgentAI.AgentClass aClass, Sprite s)
    {
    }

    public void DeactivateAgentCursorIcon(AgentAI.AgentClass aClass)
    {
    }

    /// <summary>
    /// True when any selected unit with an AIEntity is on foot; this decides between the NoCar and
    /// InCar action orders.
    /// </summary>
    private bool AnySelectedAgentNotInCar()
    {
        for (var i = 0; i < m_Selected.Count; i++)
            if (m_Selected[i].m_AIEntity != null &&
                m_Selected[i].m_AIEntity.m_InCar == null)
                return true;

        return false;
    }

    /// <summary>
    /// Only counts a selected unit that is inside this car and whose StateUseCar is not in the
    /// middle of getting in or out.
    /// </summary>
    private bool AnySelectedAgentInThisCar(CarAI _car)
    {
        for (var i = 0; i < m_Selected.Count; i++)
            if (m_Selected[i].m_AIEntity != null &&
                m_Selected[i].m_AIEntity.m_InCar == _car)
            {
                var stateUseCar = (StateUseCar) m_Selected[i].m_AIEntity.m_Stack.Find(typeof(StateUseCar), true);
                if (stateUseCar != null)
                    if (!stateUseCar.m_GettingInorOutCar)
                        return true;
            }

        return false;
    }

    /// <summary>
    /// True when no selected unit is inside the given car, which FindVehicleToUse requires before
    /// offering to enter it.
    /// </summary>
    private bool AnySelectedAgentNotInCar(CarAI _car)
    {
        for (var i = 0; i < m_Selected.Count; i++)
            if (m_Selected[i].m_AIEntity != null &&
                m_Selected[i].m_AIEntity.m_InCar == _car)
            {
                return false;
            }

        return true;
    }

    private bool AgentWeaponsAreDrawn()
    {
        for (var i = 0; i < m_Selected.Count; i++)
            if (m_Selected[i].m_AIEntity != null &&
                m_Selected[i].m_AIEntity.HasWeaponOut())
                return true;

        return false;
    }

    /// <summary>
    /// Tests every action in the chosen order against the hits, recording the hit index each finds,
    /// and picks the first action in order that found one. Index comparisons can then swap that
    /// choice. It returns the hit index for the final state, or -1 when nothing applies.
    /// </summary>
    private int UpdateCurrentActionState(RaycastHit[] hits)
    {
        m_CurrentActionState = ActionStateType.None;

        if (!m_MouseRaycastHandlers.Any() && !m_Selected.Any(s => s.IsLocallyControlled() && !s.m_IsIgnoringInput))
        {
            return -1;
        }

        var weaponsOut = AgentWeaponsAreDrawn();


        ActionStateType[] actionCheckOrder;
        // Holding Left Cmd makes both the headshot test and the force-attack test true; the
        // headshot order is checked first and so wins.
        if (IsHoldingHeadShotKey())
            actionCheckOrder = actionCheckOrderJustShoot;
        else if (IsPlayerForcingAttack())
            actionCheckOrder = actionCheckOrderForceAttack;
        else if (weaponsOut)
        {
            if (AnySelectedAgentNotInCar())
                actionCheckOrder = actionCheckOrderShootNoCar;
            else
                actionCheckOrder = actionCheckOrderShootInCar;
        }
        else if (AnySelectedAgentNotInCar())
            actionCheckOrder = actionCheckOrderNoShootNoCar;
        else
            actionCheckOrder = actionCheckOrderNoShootInCar;

        hitIndexResult[(int) ActionStateType.Move] = -1;
        hitIndexResult[(int) ActionStateType.Shoot] = -1;
        var firstHit = -1;

        if (hits.Length > 0)
        {
            var indexOfB = -1;
            // Every entry is evaluated even after a match, because the overrides below compare hit
            // indices of actions that come later in the order.
            for (var i = 0; i < actionCheckOrder.Length; i++)
            {
                if (DebugOptions.ms_DebugEnabled)
                    VelleZo.ScreenLog("Input",
                        " handle index " + i + " actionCheckOrder " + actionCheckOrder[i]);
                indexOfB = -1;
                switch (actionCheckOrder[i])
                {
                    case ActionStateType.UseCover:

                        if (!Input.GetKey(KeyCode.LeftAlt)
                            && !Input.GetKey(KeyCode.LeftCommand))
                            indexOfB = FindCoverToUse(hits);
                        break;

                    case ActionStateType.Shoot:
                        indexOfB = FindTargetToShoot(hits, weaponsOut);

                        break;

                    case ActionStateType.Follow:

                        indexOfB = FindTargetToFollow(hits);

                        break;

                    case ActionStateType.Move:

                        indexOfB = FindTargetToMoveTo(hits);
                        break;

                    case ActionStateType.DoAbility:
                        indexOfB = HandleMouseOverPreTest(hits);

                        break;

                    case ActionStateType.Revive:

                        indexOfB = FindTargetToRevive(hits);
                        break;

                    case ActionStateType.Pickup:

                        indexOfB = FindTargetToPickup(hits);
                        break;

                    case ActionStateType.UseCar:

                        indexOfB = FindVehicleToUse(hits, true);
                        break;

                    case ActionStateType.ExitCar:

                        indexOfB = FindVehicleToUse(hits, false);

                        break;

                    case ActionStateType.AttackMove:

                        if (m_AttackMovePressed)
                            indexOfB = FindTargetToMoveTo(hits);

                        break;
                }

                hitIndexResult[(int) actionCheckOrder[i]] = indexOfB;

                if (indexOfB >= 0)
                {
                    // firstHit is a position in the action order, not a hit index.
                    if (firstHit == -1)
                        firstHit = i;

                    if (DebugOptions.ms_DebugEnabled)
                        VelleZo.ScreenLog("Input",
                            " hit type " + actionCheckOrder[i] + " found at " + indexOfB + " firstHit " + firstHit +
                            " index " + i + " prepped " + m_PreppedAbilities.Count);
                }
            }


            if (firstHit >= 0)
            {
                var chosenIndex = firstHit;

                m_CurrentActionState = actionCheckOrder[chosenIndex];

                // With the headshot key held, a shoot target that has no AIEntity gives way to an
                // ability that also found a hit.
                if (IsHoldingHeadShotKey() && m_CurrentActionState == ActionStateType.Shoot &&
                    hitIndexResult[(int) ActionStateType.DoAbility] >= 0 &&
                    hits[hitIndexResult[(int) ActionStateType.Shoot]].transform.GetComponent<AIEntity>() == null)
                    m_CurrentActionState = ActionStateType.DoAbility;
                else if (actionCheckOrder[chosenIndex] == ActionStateType.UseCover)
                {
                    // Cover loses to Move when the move hit is nearer the camera than the cover
                    // hit and is not a character. For sorted hits with ground at 0 and a cover hit
                    // at 2, Move's index 0 is less than 2, so the state becomes Move.
                    if (hitIndexResult[(int) ActionStateType.Move] >= 0 &&
                        hitIndexResult[(int) ActionStateType.Move] <
                        hitIndexResult[(int) ActionStateType.UseCover])
                    {
                        var selectable =
                            hits[hitIndexResult[(int) ActionStateType.Move]].collider
                                .GetComponent<Selectable>();
                        if (selectable == null || selectable.m_AIEntity == null)
                        {
                            if (DebugOptions.ms_DebugEnabled)
                                VelleZo.ScreenLog("Input",
                                    " move command nearer to the camera than the cover ");
                            m_CurrentActionState = ActionStateType.Move;
                        }
                    }
                }

                else if (actionCheckOrder[chosenIndex] == ActionStateType.DoAbility)
                {
                    // An ability loses to Shoot when the shoot target is nearer the camera than
                    // the ability's hit.
                    if (hitIndexResult[(int) ActionStateType.Shoot] >= 0 &&
                        hitIndexResult[(int) ActionStateType.Shoot] <
                        hitIndexResult[(int) ActionStateType.DoAbility])
                        m_CurrentActionState = ActionStateType.Shoot;
                }
                else
                {
                    m_CurrentActionState = actionCheckOrder[chosenIndex];
                }

                // Ability hover runs normally in the DoAbility state. When another action wins
                // while abilities are prepped, it runs with force-clear set. Either way its result
                // replaces the prepped list.
                if (m_CurrentActionState == ActionStateType.DoAbility)
                {
                    HandleMouseOver(hits, false);
                }
                else if (HasAbilitiesPrepped())
                {
                    HandleMouseOver(hits, true);
                }

                if (DebugOptions.ms_DebugEnabled)
                    VelleZo.ScreenLog("Input",
                        " Final Input state " + m_CurrentActionState + " index " +
                        hitIndexResult[(int) m_CurrentActionState] + " hit " +
                        hits[hitIndexResult[(int) m_CurrentActionState]].collider.name);
                return hitIndexResult[(int) m_CurrentActionState];
            }
        }

        return -1;
    }

    /// <summary>
    /// Treats each action value as a bit index into the entity's input-action mask; Move, which is
    /// 1, tests bit value 2.
    /// </summary>
    private bool AnySelectedCanPerformAction(ActionStateType a)
    {
        for (var i = 0; i < m_Selected.Count; i++)
        {
            if ((m_Selected[i].m_UID.GetInputActions() & (1 << (int) a)) > 0)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Returns the element strictly nearer than _minDist, which acts as a search radius; ties keep
    /// the earlier element. Returns default(T) when nothing lies within the radius. The list is
    /// passed by reference but is not modified.
    /// </summary>
    public static T FindNearestIPos<T>(ref List<T> _list, Vector3 _pos, float _minDist = 999999f) where T : IPosition
    {
        T result = default(T);

        foreach (var a in _list)
        {
            var e = a.GetPos() - _pos;
            var mag = e.magnitude;
            if (mag < _minDist)
            {
                _minDist = mag;
                result = a;
            }
        }

        return result;
    }

    /// <summary>
    /// Returns the element farthest from the position that is at least _minDist away. Because the
    /// test is greater-or-equal, the later of two equally distant elements wins. Returns default(T)
    /// for an empty list.
    /// </summary>
    public static T FindFurthestIPos<T>(List<T> _list, Vector3 _pos, float _minDist = 0) where T : IPosition
    {
        T result = default(T);

        foreach (var a in _list)
        {
            var e = a.GetPos() - _pos;
            var mag = e.magnitude;
            if (mag >= _minDist)
            {
                _minDist = mag;
                result = a;
            }
        }

        return result;
    }

    /// <summary>
    /// Like FindNearestIPos, but it also reports the winning distance, or the starting limit of
    /// 999999 when nothing was found.
    /// </summary>
    public static T FindNearestIPosDist<T>(List<T> _list, Vector3 _pos, out float _dist, float _minDist = 999999f)
        where T : IPosition
    {
        T result = default(T);

        foreach (var a in _list)
        {
            var e = a.GetPos() - _pos;
            var mag = e.magnitude;
            if (mag < _minDist)
            {
                _minDist = mag;
                result = a;
            }
        }

        _dist = _minDist;
        return result;
    }

    public static T FindNearest<T>(List<T> _list, Vector3 _pos, float _minDist = 999999f) where T : MonoBehaviour
    {
        T result = null;

        foreach (var a in _list)
        {
            var e = a.transform.position - _pos;
            var mag = e.magnitude;
            if (mag < _minDist)
            {
                _minDist = mag;
                result = a;
            }
        }

        return result;
    }

    public bool CheckCoverNotInUse(CoverNode _uid)
    {
        var cn = _uid;
        // A free node is available. A node held by a Resistance or hijacked entity is available
        // only when that entity is selected, so the player's own units can be reassigned within
        // cover they already hold.
        if (cn.m_InUse == null) return true;

        if (cn.m_InUse.m_Group == GroupID.Resistance || cn.m_InUse.Hijacked)
            foreach (var s in m_Selected)
                if (s.m_AIEntity == cn.m_InUse)
                    return true;

        return false;
    }

    /// <summary>
    /// Finds cover for the selected units and stores one node per unit in m_CurrentActionData; it
    /// returns the index of the hit that found cover, or -1. The nearest hit with a usable node
    /// within 0.75 of it fixes the click point and the node group. When that group has fewer usable
    /// nodes than m_PlayerEntities holds and the cover is half height, nearby nodes from other
    /// groups are added.
    /// </summary>
    private int FindCoverToUse(RaycastHit[] hits)
    {
        var best = false;
        var orgPos = Vector3.zero;
        var i = 0;
        CoverNode bestCover = null;

        if (DebugOptions.ms_DebugEnabled)
            VelleZo.ScreenLog("Input", " FindCoverToUse called hits: " + hits.Length);

        for (var j = 0; j < hits.Length; j++)
        {
            var h = hits[j];
            if (CoverManager.m_Spatial == null)
            {
                Debug.LogError("no CoverManager  in scene");
                continue;
            }

            // The spatial search is repeated for each hit from nearest to farthest, and the first
            // hit with a usable node stops the scan.
            CoverManager.m_Spatial.Find(ref m_CoverFind, h.point, 0f, 0.75f, CheckCoverNotInUse);

            var node = FindNearestIPos(ref m_CoverFind, h.point);

            if (node != null)
            {
                best = true;
                orgPos = h.point;
                i = j;
                bestCover = node;

                break;
            }
        }

        if (best)
        {
            var         availCovers = new List<CoverNode>();
            var         covAvg      = Vector3.zero;

            // Collects every usable node in the chosen group and sums their positions to get the
            // group average.
            foreach (var n in CoverManager.Get().GetGroup(bestCover.m_GroupIndex))
            {
                if (CheckCoverNotInUse(n))
                {
                    availCovers.Add(n);
                    covAvg += n.transform.position;
                }
            }

            {
                // The count compared is all player entities, not just selected ones, and extra
                // groups are looked for only when the chosen cover is half height.
                if (availCovers.Count < m_PlayerEntities.Count && (bestCover.m_CoverFlags & (int)CoverFlags.HALFHEIGHT) != 0)
                {
                    var         numNeeded   = m_PlayerEntities.Count - availCovers.Count;
                    int         groupIndex  = availCovers[0].m_GroupIndex;
                    CoverManager.m_Spatial.Find(ref m_CoverFind, orgPos, 0f, 5.0f, 
                        delegate(CoverNode n) { return (n.m_GroupIndex != groupIndex) && CheckCoverNotInUse(n); });
                    Vector3     groupAvg = covAvg * (1.0f / availCovers.Count);
                    Vector3     toward   = (groupAvg + availCovers[0].transform.forward) - orgPos;
                    if (DebugOptions.ms_DebugEnabled)
                    {
                        VelleZo.DrawCircle(groupAvg, 0.1f, Color.blue, DebugLineType.Cover);
                        VelleZo.DrawLine(groupAvg, groupAvg + toward, Color.blue, DebugLineType.Cover);
                    }
                    toward.Normalize();
                    var tries = 0;
                    // Each pass adds at most one neighbouring group. The loop logs an error on its
                    // seventh and eighth passes and breaks on the eighth, so at most seven
                    // searches run.
                    while (numNeeded > 0 && tries++ < 10)
                    {
                        if (tries > 6)
                        {
                            Debug.LogError(" cant find extra needed ");

                            if (tries > 7)
                            {
                                break;
                            }
                        }
                        float bestDist = 999999f;
                        CoverNode bestNode   = null;
                        int idx      = 0;
                        foreach (var n in m_CoverFind)
                        {
                            // check align with player vector
                            float     dp     = Vector3.Dot(toward, n.transform.forward); // n said 1 pointing same dir , -1 pointing a different way
                            dp              = 5.0f - dp; // range 4 .. 6 
                            Vector3   eorg   = n.transform.position - orgPos;
                            float     dist   = eorg.magnitude;
                            eorg.Normalize();
                            Ray       blk    = new Ray(orgPos + Vector3.up * 0.5f, eorg);
                            RaycastHit    raycastHit;
                            // Lower scores win: distance to the group average times the facing
                            // weight. A node 2 units away facing the same way scores 2 × 4 = 8,
                            // and the same node facing opposite scores 12. The score is doubled
                            // when static scenery blocks the line from the click point to the
                            // node.
                            float     totalD =  (n.transform.position - groupAvg).magnitude * dp;
                            if (Physics.Raycast(blk, out raycastHit, dist, m_StaticScenery))
                            {
                                totalD *= 2.0f;
                                VelleZo.DrawCircle(n.transform.position, 0.05f, Color.yellow, DebugLineType.Cover);
                            }
                                
                            // A candidate closer than 0.5 to an already accepted node is rejected,
                            // so units are not stacked on one spot.
                            if (totalD < bestDist)
                            {
                                bool candidateOverlaps = false;
                                foreach (var m in availCovers)
                                {
                                    var dd = n.transform.position - m.transform.position;
                                    var ddist = dd.magnitude;
                                    if (ddist < 0.5f)
                                    {
                                        VelleZo.DrawCircle(n.transform.position, 0.5f, Color.magenta,
                                            DebugLineType.Cover);
                                        candidateOverlaps = true;
                                        break;
                                    }
                                }

                                if (!candidateOverlaps)
                                {
                                    VelleZo.DrawCircle(n.transform.position, 0.1f, Color.green, DebugLineType.Cover);
                                    bestDist = totalD;
                                    bestNode = n;
                                }
                            }
                            else
                            {
                                VelleZo.DrawCircle(n.transform.position, 0.1f, Color.red, DebugLineType.Cover);
                            }

                            idx++;
                        }
                        if (bestNode != null)
                        {
                            // go through the old group and pack it with new nodes
                            foreach (var nAdj in CoverManager.Get().GetGroup(bestNode))
                            {
                                // Every usable, non-overlapping node in the winning group is
                                // accepted and taken out of the search buffer, so later passes
                                // cannot pick it again.
                                if (CheckCoverNotInUse(nAdj))
                                {
                                    bool candidateOverlaps = false;
                                    foreach (var m in availCovers)
                                    {
                                        float ddist = (nAdj.transform.position - m.transform.position).magnitude;
                                        if (ddist < 0.5f)
                                        {
                                            VelleZo.DrawCircle(nAdj.transform.position, 0.5f, Color.magenta,
                                                DebugLineType.Cover);
                                            candidateOverlaps = true;
                                            break;
                                        }
                                    }

                                    if (!candidateOverlaps)
                                    {
                                        availCovers.Add(nAdj);
                                        m_CoverFind.Remove(nAdj);
                                        covAvg += nAdj.transform.position;
                                        numNeeded--;
                                    }
                                }
                            }

                            // update the group average to include new additions
                            groupAvg = covAvg * (1.0f / availCovers.Count);
                        }
                        else
                            break; 
                    }
                }

                var foundNodes = new List<CoverNode>();
                var playerOrgSorted = new List<KeyValuePair<PlayerEntity, float>>();

                {
                    // Each eligible selected unit reserves the remaining node nearest the click
                    // point, so the found set holds up to one node per unit, nearest the click
                    // first.
                    foreach (var p in m_PlayerEntities)
                    {
                        if (IsSelected(p.m_Selectable) &&
                            !p.m_Selectable.IsIgnoringInput(ActionStateType.UseCover))
                        {
                            var nearestNode = FindNearestIPosDist(availCovers,
                                orgPos, out float distToNode);
                            if (nearestNode != null)
                            {
                                foundNodes.Add(nearestNode);
                                availCovers.Remove(nearestNode);
                            }
                        }
                    }
                }

                // Each eligible unit's distance to its nearest found node sets the order in which
                // units pick.
                foreach (var p in m_PlayerEntities)
                {
                    if (IsSelected(p.m_Selectable) &&
                        !p.m_Selectable.IsIgnoringInput(ActionStateType.UseCover))
                    {
                        FindNearestIPosDist(foundNodes,
                            p.m_Selectable.transform.position, out float distToNode);
                        playerOrgSorted.Add(new KeyValuePair<PlayerEntity, float>(p, distToNode));
                    }
                }

                var sortedPlayers = playerOrgSorted.OrderBy(s => s.Value);

                var usedAlready = 0;

                int sizeUsed = foundNodes.Count;

                var playerNodes = new List<CoverNode>();
                foreach (var n in sortedPlayers)
                {
                    // Units in that order each take the remaining found node farthest from
                    // themselves.
                    var cl = FindFurthestIPos(foundNodes, n.Key.m_Selectable.transform.position);

                    // When no real nodes are left, the unit gets a pooled fake node copied from an
                    // earlier assignment and pushed 0.6 back, plus 0.5 sideways when more than one
                    // node was found. With two real nodes and four units, the third unit copies
                    // playerNodes[0 % 2] and the fourth copies playerNodes[1 % 3], so they pick
                    // different sources.
                    if (cl == null)
                    {
                        if (playerNodes.Count > 0)
                        {
                            var     fakeNode = m_FakeNodes[usedAlready];
                            CoverNode   newNode  = playerNodes[usedAlready % playerNodes.Count];
                            fakeNode.CopyFrom(newNode);
                            fakeNode.transform.position -= fakeNode.transform.forward * 0.6f;
                            if (sizeUsed > 1)
                                fakeNode.transform.position -= fakeNode.transform.right * 0.5f;
                            n.Key.m_CurrentActionData = fakeNode;
                            playerNodes.Add(fakeNode);
                            usedAlready++;
                        }
                    }
                    else
                    {
                        playerNodes.Add(cl);
                        n.Key.m_CurrentActionData = cl;
                        foundNodes.Remove(cl);
                    }
                }

                if (DebugOptions.ms_DebugEnabled)
                    VelleZo.ScreenLog("Input", " FindCoverToUse called found: " + i);
            }

            return i;
        }

        return -1;
    }

    public bool IsSelected(Selectable s)
    {
        return m_Selected.Contains(s);
    }

    /// <summary>
    /// Needs at least one selected agent. Returns the nearest hit whose owner is alive but
    /// unconscious and is either controllable or a ValrafenAI, and records whether reviving it
    /// means terminating it.
    /// </summary>
    private int FindTargetToRevive(RaycastHit[] hits)
    {
        if (GetSelectedAgents().Count == 0)
        {
            return -1;
        }

        for (var i = 0; i < hits.Length; i++)
        {
            var hit = hits[i];
            var s2 = hit.collider.GetComponent<Selectable>();

            if (s2 != null && s2.m_Owner != null)
            {
                var u = s2.m_Owner.GetComponent<UID>();

                if (u != null)
                {
                    var health = u.GetComponent<Health>();
                    if (health != null && health.is_concious == false && health.is_alive)
                    {
                        var aie = u.GetComponent<AIEntity>();
                        if (aie != null)
                        {
                            if (aie.m_IsControllable || aie is ValrafenAI)
                            {
                                if (u.m_Group == GroupID.Resistance)
                                    m_ReviveIsTerminate = false;
                                else
                                    m_ReviveIsTerminate = true;
                                return i;
                            }
                        }
                    }
                }
            }
        }

        return -1;
    }

    /// <summary>
    /// Returns the nearest Pickup hit that at least one locally controlled selected unit reports it
    /// can pick up.
    /// </summary>
    private int FindTargetToPickup(RaycastHit[] hits)
    {
        for (var i = 0; i < hits.Length; i++)
        {
            var hit = hits[i];
            var p = hit.collider.GetComponent<Pickup>();
            if (p != null)
                for (var j = 0; j < m_Selected.Count; j++)
                {
                    if (m_Selected[j].IsLocallyControlled() &&
                        m_Selected[j].m_AIEntity != null &&
                        m_Selected[j].m_AIEntity.CanPickup(p))
                        return i;
                }
        }

        return -1;
    }

    /// <summary>
    /// To enter, a car must be parked, either not Hackable or already hacked, and contain none of
    /// the selection. To exit, some selected unit must be seated in it and not mid-transition.
    /// Returns the nearest car hit that meets the chosen rule.
    /// </summary>
    private int FindVehicleToUse(RaycastHit[] hits, bool _enter)
    {
        for (var i = 0; i < hits.Length; i++)
        {
            var hit = hits[i];
            CarAI newCarAi;
            if ((newCarAi = hit.collider.GetComponent<CarAI>()) != null)
            {
                var c = hit.collider.GetComponent<Hackable>();
                if ((_enter && newCarAi.m_Parked &&
                     (c == null || c.IsHacked() == true) &&
                     AnySelectedAgentNotInCar(newCarAi)) ||
                    (!_enter && AnySelectedAgentInThisCar(newCarAi)))
                    return i;
            }
        }

        return -1;
    }

    private bool IsHoldingHeadShotKey()
    {
        return Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.LeftCommand);
    }

    /// <summary>
    /// Skips the selection's own units. While attack is forced it returns the nearest other hit of
    /// any kind, since a hit with no Selectable is never in the selection. A human target with the
    /// headshot key held ends the whole search with -1 when every selected agent is in its view.
    /// </summary>
    private int FindTargetToShoot(RaycastHit[] hits, bool _weaponsOut)
    {
        for (var i = 0; i < hits.Length; i++)
        {
            var hit = hits[i];
            var t = hit.transform;
            var s = t.GetComponent<Selectable>();

            if (s != null)
            {
                // Selectable colliders are redirected to their owner, so the Health and UID lookup
                // happens on the owning object.
                t = s.m_Owner;
            }

            if (IsSelected(s)) continue;

            if (IsPlayerForcingAttack())
                return i;

            UID uid;
            Health h;

            GetPotentialTargetHealthAndUid(t, out h, out uid);

            if (ValidTargetToShoot(h, uid))
            {
                if (uid.GetComponent<AIEntity>() != null &&
                    uid.GetComponent<AIEntity>().IsHuman())
                {
                    m_HeadShot = IsHoldingHeadShotKey();
                    if (m_HeadShot)
                    {
                        if (!GetNearestSelectedAgentUnseen(uid.transform, ActionStateType.Shoot))
                        {
                            m_HeadShot = false;
                            return -1;
                        }
                    }
                }

                // A valid target is returned only when a headshot is set up or weapons are drawn.
                if (m_HeadShot || _weaponsOut)
                    return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// Health falls back to the parent when the hit object has none, and the UID is then taken from
    /// the parent only if the parent has Health.
    /// </summary>
    private void GetPotentialTargetHealthAndUid(Transform t, out Health targetHealth, out UID targetUid)
    {
        targetUid = t.GetComponent<UID>();
        targetHealth = t.GetComponent<Health>();
        if (targetHealth == null && t.parent != null)
        {
            targetHealth = t.parent.GetComponent<Health>();
            if (targetHealth != null)
                targetUid = t.parent.GetComponent<UID>();
        }
    }

    /// <summary>
    /// A valid target is conscious, not controllable and not an ally of the first agent. Targets
    /// flagged as needing force-shoot are valid only while attack is forced. Selected units must
    /// have weapons drawn or the headshot key held. AgentAI.FirstAgentAi(true) must return an agent
    /// here.
    /// </summary>
    private bool ValidTargetToShoot(Health targetHealth, UID targetUid)
    {
        return targetHealth != null && targetHealth.is_concious &&
               (!targetHealth.m_RequiresForceShootToAttack || 
                (targetHealth.m_RequiresForceShootToAttack && IsPlayerForcingAttack())) &&
               targetUid != null && targetUid.m_IsControllable == false && !targetUid.IsAlly(AgentAI.FirstAgentAi(true).m_UID) &&
                (AgentWeaponsAreDrawn() || IsHoldingHeadShotKey());
    }

    
    /// <summary>
    /// Returns -1 at once while attack is forced. Otherwise it skips hits without a Selectable,
    /// selected units and units with no AIEntity or an AIEntity or CarAI, and returns the first
    /// remaining hit whose owner is conscious.
    /// </summary>
    private int FindTargetToFollow(RaycastHit[] hits)
    {
        if (IsPlayerForcingAttack())
            return -1;

        for (var i = 0; i < hits.Length; i++)
        {
            var hit = hits[i];
            var s = hit.transform.GetComponent<Selectable>();

            if (s == null)
            {
                continue;
            }
            if (m_Selected.Contains(s))
            {
                continue;
            }

            if (s.m_AIEntity == null)
            {
                continue;
            }

            if (s.m_AIEntity is AIEntity || s.m_AIEntity is CarAI)
                continue;

            var h = s.m_Owner.GetComponent<Health>();
            if (h != null && h.is_concious)
                return i;
        }

        return -1;
    }

    /// <summary>
    /// Returns the nearest hit not on the Cover or Default layer; for sorted hits of a cover wall
    /// then ground, it returns 1.
    /// </summary>
    private int FindTargetToMoveTo(RaycastHit[] hits)
    {
        for (var i = 0; i < hits.Length; i++)
        {
            var hit = hits[i];
            var layerIdx = hit.collider.gameObject.layer;
            if (layerIdx != LayerMaskSafe.NameToLayer("Cover") &&
                layerIdx != LayerMaskSafe.NameToLayer("Default"))
                return i;
        }
        
        return -1;
    }

    private bool IsPlayerForcingAttack()
    {
        return Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.LeftCommand);
    }

    /// <summary>
    /// Left Alt turns the digit keys into weapon slots, so selection by key is skipped while it is
    /// held. The first unit gathered replaces the selection unless Shift is held, and later ones
    /// are added. A double tap on any of the keys also sends the camera to follow the result.
    /// </summary>
    private void AgentSelectionWithKeys()
    {
        if (Input.GetKey(KeyCode.LeftAlt))
            return;

        var clicked = new List<Selectable>();
        var camUpdated = false;

        foreach (var a in AgentAI.GetAgents())
            if (KeyHit(a.GetSelectionKey(), "select agent", out var doubleTap))
            {
                clicked.Add(a.m_Selectable);
                camUpdated |= doubleTap;
            }

        if (KeyHit(KeyRemapper.SelectAllHijacked(), "select agent",out bool doubleTap2))
        {
            clicked.AddRangeUnique(AIWorld.Get().GetLocalControlledHijackedEntities().Select(h => h.m_Selectable));
            camUpdated |= doubleTap2;
        }
        if (KeyHit("SelectAgentsOnScreen", "", out bool doubleTap1))
        {
            clicked.AddRangeUnique(LocalPlayerEntitiesOnScreen().Select(p => p.m_Selectable));
            camUpdated |= doubleTap1;
        }

        // Select-all reads either the remapped action or the remapper's fixed select-all key; it
        // takes no part in double-tap camera following.
        if (GetKey("SelectAllAgents", "", null) || Input.GetKeyDown(KeyRemapper.SelectAllAgents()))
        {
            clicked.AddRangeUnique(LocallyControlledPlayerEntities().Select(p => p.m_Selectable));
        }


        for (var i = 0; i < clicked.Count; ++i)
            Select(clicked[i], ShiftIsDown() || i > 0 ? true : false);

        if (camUpdated)
            Camera_follow_selected();
    }

    
public void SelectAll()
{
    ClearSelection();

    foreach (var p in LocallyControlledPlayerEntities())
        Select(p.m_Selectable,true);
}

/// <summary>
/// Lazily evaluated, so each enumeration reflects the current list and each unit's current control
/// state.
/// </summary>
protected IEnumerable<PlayerEntity> LocallyControlledPlayerEntities()
{
    return m_PlayerEntities.Where(p => p.m_Selectable.IsLocallyControlled());
}

/// <summary>
/// On screen means viewport x and y between 0 and 1 and positive z, which excludes units behind the
/// camera.
/// </summary>
protected IEnumerable<PlayerEntity> LocalPlayerEntitiesOnScreen()
{
    return LocallyControlledPlayerEntities().Where(pe =>
    {
        var v = m_Camera.WorldToViewportPoint(pe.m_Selectable.transform.position);

        if ((v.x >= 0f) && (v.x <= 1f) && (v.y >= 0f) && (v.y <= 1f) && (v.z > 0))
        {
            return true;
        }

        return false;
    });
}

        /// <summary>
        /// Looks a registered unit up by UID, and the last match wins. Returns false when none
        /// matches, or otherwise whether it was already selected.
        /// </summary>
        public bool Select(uint _uid, bool add_to_selection = false)
    {
        Selectable selectable = null;
        foreach (var p in m_PlayerEntities)
        {
            if (p.m_Selectable.GetUID() == _uid)
                selectable = p.m_Selectable;
        }

        return selectable && Select(selectable, add_to_selection);
    }

    /// <summary>
    /// Returns whether s was selected before the call, not whether selection succeeded. A
    /// non-additive call, or any non-local target, clears everything but s, so a non-local unit
    /// never joins a multi-selection. Adding a new unit resets all click counts; because
    /// OnPointerDown selects before RegisterClick, the click that selects a unit counts as its
    /// first click.
    /// </summary>
    private bool Select(Selectable s, bool addToSelection = false)
    {
        if (s == null)
        {
            VelleZo.LogErrorSQL(" Select a null entity? ");
            return false;
        }

        if (m_Selected == null)
        {
            VelleZo.LogErrorSQL(" Select an entity but list is null " + Utils.fullname(s.transform));
            return false;
        }

        var alreadyIn = m_Selected.Contains(s);

        if (!addToSelection || !s.IsLocallyControlled()) ClearSelection(s);

        if (!m_Selected.Contains(s))
        {
            ResetClickCounts();
            s.SetSelected(true);
            m_Selected.Add(s);
        }

        return alreadyIn;
    }

    public bool AddingToSelection()
    {
        return Input.GetKey(KeyCode.LeftShift);
    }

    private bool PendingClick(MouseButton button)
    {
        return m_PendingClick[(int) button];
    }

    private void ResetClickCounts()
    {
        m_ClickCount[1] = 0;
        m_ClickCount[0] = 0;
        m_ClickCount[2] = 0;
    }

    public void DeSelect(Selectable s)
    {
        s.SetSelected(false);
        m_Selected.Remove(s);
    }

    /// <summary>
    /// Walks back a step after each removal so shifted entries are not skipped. The final Clear
    /// also takes except out of the list without calling SetSelected(false) on it, so Select
    /// re-adds it straight after. The entity info panel is hidden every time.
    /// </summary>
    public void ClearSelection(Selectable except = null)
    {
        for (var i = 0; i < m_Selected.Count; i++)
            if (m_Selected[i] != except)
            {
                DeSelect(m_Selected[i]);
                i--;
            }

        m_Selected.Clear();

        if (Manager.GetUIManager() != null)
        {
            Manager.GetUIManager().EntityInfoController.Hide();
        }
    }

    /// <summary>
    /// A drag select starts only off the UI and outside the AttackMove state; otherwise OnDrag and
    /// OnEndDragSelect ignore the gesture.
    /// </summary>
    public void OnBeginDragSelect(PointerEventData eventData)
    {
        var cursorWorldPos = new Vector3(eventData.pressPosition.x, eventData.pressPosition.y, m_Camera.nearClipPlane);

        if ((UICamera.hoveredObject == null) && m_CurrentActionState != ActionStateType.AttackMove)
        {
            m_TimeDragging = 0f;
            m_MouseDrag = true;
            m_MouseStart = cursorWorldPos;
            m_MouseEnd = cursorWorldPos;
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (m_MouseDrag)
        {
            var cursorWorldPos = new Vector3(eventData.position.x, eventData.position.y, m_Camera.nearClipPlane);
            m_MouseEnd = cursorWorldPos;
            m_TimeDragging += Time.deltaTime;
        }
    }


    /// <summary>
    /// A click at t = 1.0 keeps count 1 until a frame with time past 1.3, when the count drops to
    /// 0; a second click at 1.2 makes it 2 first.
    /// </summary>
    private void UpdateDoubleClickTime(int mouseButtonIndex)
    {
        if ((m_ClickCount[mouseButtonIndex] > 0) &&
            (m_LastClickTimes[mouseButtonIndex] + m_MouseDoubleClickTime < Time.time))
            m_ClickCount[mouseButtonIndex] = 0;
    }

    /// <summary>
    /// Any button other than left, right or middle is counted as left.
    /// </summary>
    private int GetButtonIndex(PointerEventData.InputButton button)
    {
        switch (button)
        {
            case PointerEventData.InputButton.Left:
                return 0;
            case PointerEventData.InputButton.Right:
                return 1;
            case PointerEventData.InputButton.Middle:
                return 2;
            default:
                return 0;
        }
    }

    private void UpdateDoubleClickStates()
    {
        Array.Clear(m_PendingClick, 0, m_PendingClick.Length);
        UpdateDoubleClickTime(1);
        UpdateDoubleClickTime(0);
        UpdateDoubleClickTime(2);
    }

    private void RegisterClick(PointerEventData.InputButton button)
    {
        m_PendingClick[GetButtonIndex(button)] = true;
        m_ClickCount[GetButtonIndex(button)]++;
        m_LastClickTimes[GetButtonIndex(button)] = Time.time;
    }

    /// <summary>
    /// Basic interact, hack target and hardwire abilities do not claim the left button. Any other
    /// prepped ability does, and then a left click does not select.
    /// </summary>
    internal bool HasLeftClickAbilitiesPrepped()
    {
        for (var i = 0; i < m_PreppedAbilities.Count; ++i)
        {
            if (m_PreppedAbilities[i] is AbilityBasicInteract) continue;
            if (m_PreppedAbilities[i] is AbilityHackTarget) continue;
            if (m_PreppedAbilities[i] is AbilityHardwire) continue;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Selection runs before the click is recorded, so selecting a new unit resets click counts
    /// before this click is counted.
    /// </summary>
    public void OnPointerDown(PointerEventData eventData)
    {
        if ((eventData.button == PointerEventData.InputButton.Left) && !HasLeftClickAbilitiesPrepped() &&
            m_CurrentActionState != ActionStateType.AttackMove)
            SinglePointSelection(eventData);

        RegisterClick(eventData.button);
    }

    /// <summary>
    /// RaycastHit.transform is the Rigidbody's transform when there is one, so the collider's own
    /// object is checked second.
    /// </summary>
    private Selectable GetSelectable(RaycastHit rayCastHit)
    {
        var selectable = rayCastHit.transform.GetComponent<Selectable>();

        if (selectable != null) return selectable;

        return rayCastHit.collider.GetComponent<Selectable>();
    }

    /// <summary>
    /// Without Shift the selection is cleared first. Picks the nearest live, conscious Selectable
    /// that is not flagged ignore, unless cloaked; a car with a controllable occupant contributes
    /// all its occupants. Player units found replace any non-local selections and are added;
    /// otherwise the single thing found is selected alone. Returns whether anything was selected.
    /// </summary>
    private bool SinglePointSelection(PointerEventData eventData)
    {
        ResetIdleTime();
        if (!Input.GetKey(KeyCode.LeftShift))
            ClearSelection();
        var playerAdd = false;
        var trySelectable = new List<Selectable>();
        var ray = m_Camera.ScreenPointToRay(eventData.position);
        var hits = Physics.RaycastAll(ray, 1000f, m_SelectableRayCastMask);
        hits = hits.OrderBy(h => h.distance).ToArray();
        var done = false;

        for (var i = 0; i < hits.Length; i++)
            if (!done)
            {
                var s = GetSelectable(hits[i]);
                if (s != null && (s.m_UID.m_Dead == false && s.m_UID.m_Concious == true)) // agent is concious
                {
                    if (s.m_UID.m_IgnoreMe == false || s.m_UID.m_IsCloaked)
                    {
                        var car = s.GetComponent<CarAI>();
                        if (car != null)
                        {
                            if (car.AnyOccupantControllable())
                            {
                                car.AddOccupantsToList(trySelectable);
                                playerAdd = true;
                                done = true;
                            }
                        }
                        else
                        {
                            playerAdd = s.IsLocallyControlled();
                            trySelectable.Add(s);
                            done = true;
                        }
                    }
                }
            }

        var playerSelected = false;
        if (playerAdd)
        {
            // de-select any non local players
            for (var i = 0; i < m_Selected.Count; i++)
                if (!m_Selected[i].IsLocallyControlled())
                {
                    DeSelect(m_Selected[i]);
                    i--;
                }


            // select local players
            foreach (var s in trySelectable)
                if (s.IsLocallyControlled())
                {
                    Select(s, true);
                    playerSelected = true;
                }
        }
        else if (trySelectable.Count > 0)
        {
            // select the other thing could be any one
            Select(trySelectable[0]);
            playerSelected = true;
        }

        return playerSelected;
    }

    private void DoEditorSelect(Selectable s)
    {
    }

    /// <summary>
    /// Gathers candidates three ways: the nearest qualifying Selectable under the drag start, the
    /// nearest Selectable under the drag end with no alive or conscious check, and every qualifying
    /// Selectable within 50 units of the camera target whose viewport position is inside the drag
    /// rectangle. If any candidate is a player unit, non-local selections are dropped and local
    /// candidates are added; otherwise the first candidate is selected alone.
    /// </summary>
    public void OnEndDragSelect(PointerEventData eventData)
    {
        ResetIdleTime();
        if (m_MouseDrag)
        {
            var cursorWorldPos = new Vector3(eventData.position.x, eventData.position.y, m_Camera.nearClipPlane);
            m_MouseEnd = cursorWorldPos;
            var playerAdd = false;
            var trySelectable = new List<Selectable>();
            if (!Input.GetKey(KeyCode.LeftShift))
                ClearSelection();

            var ray = m_Camera.ScreenPointToRay(m_MouseStart);

            var hits = Physics.RaycastAll(ray, 1000, m_SelectableRayCastMask);

            hits = hits.OrderBy(h => h.distance).ToArray();
            var done = false;

            for (var i = 0; i < hits.Length; i++)
                if (!done)
                {
                    var s = hits[i].transform.GetComponent<Selectable>();
                    if (s != null && (s.m_UID.m_Dead == false && s.m_UID.m_Concious == true)) // agent is concious
                    {
                        if (s.m_UID.m_IgnoreMe == false || s.m_UID.m_IsCloaked)
                        {
                            var car = s.GetComponent<CarAI>();
                            if (car != null)
                            {
                                if (car.AnyOccupantControllable())
                                {
                                    car.AddOccupantsToList(trySelectable);
                                    playerAdd = true;
                                    done = true;
                                }
                            }
                            else
                            {
                                playerAdd = s.IsLocallyControlled();
                                trySelectable.Add(s);
                                done = true;
                            }
                        }
                    }
                }

            ray = m_Camera.ScreenPointToRay(m_MouseEnd);

            hits = Physics.RaycastAll(ray, 1000, m_SelectableRayCastMask);
            hits = hits.OrderBy(h => h.distance).ToArray();
            done = false;
            for (var i = 0; i < hits.Length; i++)
            {
                var s = hits[i].transform.GetComponent<Selectable>();
                if (s != null)
                {
                    var car = s.GetComponent<CarAI>();
                    if (car != null)
                    {
                        if (car.AnyOccupantControllable())
                        {
                            car.AddOccupantsToList(trySelectable);
                            playerAdd = true;
                            done = true;
                        }
                    }
                    else
                    {
                        trySelectable.Add(s);
                        playerAdd = playerAdd || s.IsLocallyControlled();
                        done = true;
                    }

                    break;
                }
            }

            var camera = m_Camera.GetComponent<sCamera>();

            // Box selection only considers colliders within 50 units of the camera's target, so
            // farther units stay out even when inside the rectangle on screen.
            var drag = Physics.OverlapSphere(camera.GetTargetPos(), 50f,
                m_SelectableRayCastMask);
            Vector3 mMouseStartVieport, mMouseEndViewport;
            GetMouseStartAndEnd(out mMouseStartVieport, out mMouseEndViewport);
            var minX = Mathf.Min(mMouseStartVieport.x, mMouseEndViewport.x);
            var maxX = Mathf.Max(mMouseStartVieport.x, mMouseEndViewport.x);
            var maxY = Mathf.Max(mMouseStartVieport.y, mMouseEndViewport.y);
            var minY = Mathf.Min(mMouseStartVieport.y, mMouseEndViewport.y);


            foreach (var d1 in drag)
            {
                var s = d1.GetComponent<Selectable>();
                if (s != null)
                {
                    if (!s.enabled || s.m_UID == null)
                    {
                        Debug.LogError(
                            "selectable found with null uid " + Utils.fullname(s.transform) + " enabled? " + s.enabled,
                            s.gameObject);
                        continue;
                    }
                }

                if (s != null && (s.m_UID.m_Dead == false && s.m_UID.m_Concious == true)) // agent is concious
                {
                    if (s.m_UID.m_IgnoreMe == false || s.m_UID.m_IsCloaked)
                    {
                        var pos = m_Camera.WorldToViewportPoint(d1.transform.position);

                        // The rectangle test is inclusive on x but strict on y, so a unit exactly
                        // on the top or bottom edge is left out.
                        if (pos.x >= minX && pos.x <= maxX && pos.y < maxY
                            && pos.y > minY)
                        {
                            var car = s.GetComponent<CarAI>();
                            if (car != null)
                            {
                                if (car.AnyOccupantControllable())
                                {
                                    car.AddOccupantsToList(trySelectable);
                                    playerAdd = true;
                                    done = true;
                                }
                            }
                            else
                            {
                                playerAdd = playerAdd || s.IsLocallyControlled();
                                trySelectable.Add(s);
                            }
                        }
                    }
                }
            }

            if (playerAdd)
            {
                // de-select any non local players
                for (var i = 0; i < m_Selected.Count; i++)
                    if (!m_Selected[i].IsLocallyControlled())
                    {
                        DeSelect(m_Selected[i]);
                        i--;
                    }

                // select local players
                foreach (var s in trySelectable)
                    if (s.IsLocallyControlled())
                        Select(s, true);
            }
            else if (trySelectable.Count > 0)
            {
                // select the other things could be any one
                Select(trySelectable[0]);
            }

            m_MouseDrag = false;
            m_WasDragging = true;
        }
    }

    public static bool AnyMouseDown()
    {
        return Input.GetMouseButtonDown(0) ||
               Input.GetMouseButtonDown(1) ||
               Input.GetMouseButtonDown(2);
    }


    /// <summary>
    /// Skips units that are not locally controlled. A unit ignoring ability input still gets key
    /// handling when its Abilities report HasAbilitiesToAllow.
    /// </summary>
    private List<Ability> HandleAbilityKeypress()
    {
        var playerHandled = new List<Ability>();
        foreach (var playerEntity in m_PlayerEntities)
        {
            if (playerEntity.m_Abilities == null) continue;

            if (playerEntity.m_Selectable != null && !playerEntity.m_Selectable.IsLocallyControlled())
                continue;

            var allowDead = playerEntity.m_Abilities.HasAbilitiesToAllow();

            if (playerEntity.m_Abilities != null)
                if (!playerEntity.m_Selectable.IsIgnoringInput(ActionStateType.DoAbility) || allowDead)
                    playerHandled.AddRange(playerEntity.m_Abilities.HandleKeypress(allowDead));
        }

        return playerHandled;
    }

    /// <summary>
    /// Maps a hit on a Selectable to its owner's transform, and leaves other hits as they are.
    /// </summary>
    private Transform CheckForSelectable(Transform t)
    {
        var selectable = t.GetComponent<Selectable>();
        if (selectable != null)
            return selectable.m_Owner;

        return t;
    }

    /// <summary>
    /// Collects the abilities every eligible local unit reports from its mouse-over handling and
    /// makes them the prepped list. Returns the largest prioritised hit index any unit reported.
    /// </summary>
    private int HandleMouseOver(RaycastHit[] hits, bool _forceClear)
    {
        var indexOfB = -1;

        var playerHandled = new List<Ability>();

        foreach (var playerEntity in m_PlayerEntities)
        {
            if (playerEntity.m_Abilities == null) continue;

            if (playerEntity.m_Selectable != null && playerEntity.m_Selectable.m_AIEntity != null &&
                !playerEntity.m_Selectable.m_AIEntity.IsLocallyControlled())
                continue;

            var allowDead = playerEntity.m_Abilities.HasAbilitiesToAllow();

            if (playerEntity.m_Abilities != null)
                if (!playerEntity.m_Selectable.IsIgnoringInput(ActionStateType.DoAbility) ||
                    allowDead)
                {
                    var prioritisedIndex = -1;
                    playerHandled.AddRange(playerEntity.m_Abilities.HandleMouseOver(hits, allowDead, ref prioritisedIndex, _forceClear));

                    if (prioritisedIndex > indexOfB)
                        indexOfB = prioritisedIndex;
                }
        }


        UpdatePreppedAbilitiesList(playerHandled);

        return indexOfB;
    }

    /// <summary>
    /// Calls registered raycast handlers first, then asks each eligible unit's Abilities for a
    /// target hit index. The result is the smallest non-negative index; for unit results -1 then 2
    /// it is 2, and for 3 then -1 it stays 3.
    /// </summary>
    private int HandleMouseOverPreTest(RaycastHit[] hits)
    {
        var result = -1;

        for (int i = 0; i < m_MouseRaycastHandlers.Count; i++)
        {
            m_MouseRaycastHandlers[i](hits);
        }

        foreach (var playerEntity in m_PlayerEntities)
        {
            if (playerEntity.m_Abilities == null) continue;

            if (playerEntity.m_Selectable != null && playerEntity.m_Selectable.m_AIEntity != null &&
                !playerEntity.m_Selectable.m_AIEntity.IsLocallyControlled())
                continue;

            var allowDead = playerEntity.m_Abilities.HasAbilitiesToAllow();

            if (playerEntity.m_Abilities != null)
                if (!playerEntity.m_Selectable.IsIgnoringInput(ActionStateType.DoAbility) ||
                    allowDead)
                {
                    var test = playerEntity.m_Abilities.HandleMouseOverPreTest(hits, allowDead);

                    if (result == -1 || (test < result && test >= 0))
                        result = test;
                }
        }

        return result;
    }

    /// <summary>
    /// Keeps the given list as is. The ability cursor changes only when the list is non-empty, so
    /// an emptied list leaves the old cursor texture in place, which SetCursor shows only in the
    /// DoAbility state.
    /// </summary>
    private void UpdatePreppedAbilitiesList(List<Ability> abilities)
    {
        m_PreppedAbilities = abilities;

        if(m_PreppedAbilities.Count > 0)
        {
            m_CurrentAbilityCursor = m_PreppedAbilities[0].GetCursor();
        }
    }

    public void ActivateAbility(uint _uid, Ability _ability)
    {
        ActivateAbility(_uid, _ability.GetID());
    }

    /// <summary>
    /// Handles an ability button from the UI for the unit with this UID. The loop walks a copy, so
    /// changes to m_PlayerEntities made during HandleUIButtonPress do not disturb it. The result
    /// replaces the whole prepped list, dropping abilities other units had prepped.
    /// </summary>
    public void ActivateAbility(uint _uid, int abilityID)
    {
        var abilities = new List<Ability>();

        var playerEntityList = m_PlayerEntities.ToList();

        foreach (var playerEntity in playerEntityList)
            if (playerEntity.m_Abilities != null)
            {
                // allow abilities for dead pets - still a pet!
                var allowDead = playerEntity.m_Abilities.HasAbilitiesToAllow();
                if (!playerEntity.m_Selectable.IsIgnoringInput(ActionStateType.DoAbility) || allowDead)
                {
                    if (playerEntity.m_Selectable.GetUID() == _uid)
                        abilities.AddRange(playerEntity.m_Abilities.HandleUIButtonPress(abilityID, allowDead));
                }
            }


        UpdatePreppedAbilitiesList(abilities);
    }

    private void Move(RaycastHit hit)
    {
        ResetIdleTime();
        Move(hit, false);
    }

    /// <summary>
    /// Spreads destinations around _dest by each unit's direction from the selection's centroid,
    /// flattened to the ground plane. Distances are capped at _maxDistToDest; with the 0.5 used
    /// here, the greater-than-1 scale never applies, so each offset is the unit direction or zero.
    /// Three relaxation passes then push apart any pair closer than twice the limit.
    /// </summary>
    private Vector3[] CalcMoveOffsetsForSelected(Vector3 _dest, float _maxDistToDest)
    {
        var offsets = new Vector3[m_Selected.Count];
        var centralPoint = Vector3.zero;
        var i = 0;
        foreach (var s in m_Selected)
        {
            centralPoint += s.m_Owner.position;
            i++;
        }

        // With an empty selection this divides by zero, but the offsets array is then empty and
        // nothing reads the centroid.
        centralPoint *= 1.0f / i;

        i = 0;
        foreach (var s in m_Selected)
        {
            var dirToCentral = s.m_Owner.position - centralPoint;
            dirToCentral.y = 0f;
            var mag = dirToCentral.magnitude;
            dirToCentral.Normalize();

            if (mag > _maxDistToDest)
                mag = _maxDistToDest;
            if (mag > 1.0f)
                dirToCentral *= mag;

            offsets[i] = _dest + dirToCentral;

            i++;
        }

        for (var pass = 0; pass < 3; pass++)
        {
            for (var j = 0; j < i; j++)
            for (var k = 0; k < i; k++)
            {
                if (j == k) continue;
            
                var tmp = offsets[j] - offsets[k];
                var mag = tmp.magnitude;
                if (mag < _maxDistToDest * 2f)
                {
                    // Each overlap is split between both units. Each pair is visited in both
                    // orders per pass, so two units 0.4 apart with a limit of 0.5 move about 0.1
                    // apart twice per pass.
                    mag = (_maxDistToDest * 2f - mag) * 0.5f * 0.333f;
                    tmp.Normalize();
                    offsets[j] += tmp * mag;
                    offsets[k] -= tmp * mag;
                }             
            }
        }

        return offsets;
    }

    /// <summary>
    /// A hit on an InteractionPoint sends each selected unit to its closest point on it; any other
    /// hit uses the spread offsets. Units ignoring Move are skipped. Each moved player entity's
    /// goto icon is reset and animated at its destination, and MoveEvent or SprintEvent fires once
    /// per such unit.
    /// </summary>
    private void Move(RaycastHit hit, bool sprint)
    {
        Vector3[] offsets;

        var interactionPointSelected =
            CheckForSelectable(hit.collider.transform).GetComponent<InteractionPoint>();
        int i;
        if (interactionPointSelected != null)
        {
            offsets = new Vector3[m_Selected.Count];
            for (i = 0; i < offsets.Length; i++)
                offsets[i] = interactionPointSelected.GetClosestPoint(m_Selected[i].transform.position).position;
        }
        else
            offsets = CalcMoveOffsetsForSelected(hit.point, 0.5f);

        var count = 0;
        foreach (var s in m_Selected)
        {
            if (s.IsIgnoringInput(ActionStateType.Move))
                continue;

            m_Client.IssueNewCommand(new CommandData(s.GetUID(), sprint ? CommandID.SPRINT : CommandID.GOTO,
                offsets[count]));

            for (var p = 0; p < m_PlayerEntities.Count; ++p)
                if (m_PlayerEntities[p].m_Selectable == s)
                {
                    m_PlayerEntities[p].m_GotoIcon.gameObject.SetActive(true);
                    m_PlayerEntities[p].m_GotoIconAnimator.SetTrigger("DoThing");
                    m_PlayerEntities[p].m_GotoIcon.position = offsets[count];
                    m_PlayerEntities[p].m_Scale = true;
                    m_PlayerEntities[p].m_GotoIcon.localScale = Vector3.one;
                    if (!sprint && MoveEvent != null)
                        MoveEvent();
                    if (sprint && SprintEvent != null)
                        SprintEvent();
                }


            count++;
        }
    }

    /// <summary>
    /// i advances for every selected unit, including skipped ones, so offsets[i] stays paired with
    /// the same unit that CalcMoveOffsetsForSelected computed it for.
    /// </summary>
    private void PerformAttackMove(RaycastHit hit)
    {
        var offsets = CalcMoveOffsetsForSelected(hit.point, 0.5f);

        var i = 0;
        foreach (var s in m_Selected)
        {
            if (s.m_AIEntity != null && !s.IsIgnoringInput(ActionStateType.AttackMove))
                m_Client.IssueNewCommand(new CommandData(s.GetUID(), CommandID.ATTACK_MOVE, offsets[i]));

            i++;
        }
    }

    /// <summary>
    /// In headshot mode only the nearest selected agent the target cannot see is sent a HEADSHOT,
    /// and nothing else happens. Otherwise every selected unit able to shoot gets SHOOT, aimed at
    /// the target's UID when one is found on the hit or its parent, or at the hit point with radius
    /// 0.
    /// </summary>
    private void Shoot(RaycastHit hit)
    {
        ResetIdleTime();
        var t = CheckForSelectable(hit.transform);
        var uid = t.GetComponent<UID>();
        if (uid == null && hit.transform.parent != null)
            uid = hit.transform.parent.GetComponent<UID>();

        if (m_HeadShot && uid != null)
        {
            var entShooting = GetNearestSelectedAgentUnseen(uid.transform, ActionStateType.Shoot);
            if (entShooting != null)
                m_Client.IssueNewCommand(new CommandData(entShooting.GetUID(), CommandID.HEADSHOT, uid.GetID()));
            return;
        }

        foreach (var s in m_Selected)
		{
			if (s.m_AIEntity != null && !s.IsIgnoringInput(ActionStateType.Shoot) && s.m_AIEntity.CanShoot())
			{
				if (uid != null)
				{
					// tell the shooter to target the entity
					m_Client.IssueNewCommand(new CommandData(s.GetUID(), CommandID.SHOOT, uid.GetID()));
				}
				else
				{
					// tell the shooter to shoot at the position.
					m_Client.IssueNewCommand(new CommandData(s.GetUID(), CommandID.SHOOT, hit.point, 0f));
				}
			}
		}
    }

    /// <summary>
    /// Only selected units with a usable weapon and not ignoring Follow are sent FOLLOW, aimed at
    /// the target's UID or else the hit point.
    /// </summary>
    private void Follow(RaycastHit hit)
    {
        var t = CheckForSelectable(hit.transform);

        var uid = t.GetComponent<UID>();
        if (uid == null && hit.transform.parent != null)
            uid = hit.transform.parent.GetComponent<UID>();

        foreach (var s in m_Selected)
            if (s.m_AIEntity != null && !s.IsIgnoringInput(ActionStateType.Follow) &&
                s.m_AIEntity.GetBestWeapon() != null)
            {
                if (uid != null)
                    m_Client.IssueNewCommand(new CommandData(s.GetUID(), CommandID.FOLLOW, uid.GetID()));
                else
                    m_Client.IssueNewCommand(new CommandData(s.GetUID(), CommandID.FOLLOW, hit.point));
            }
    }

    /// <summary>
    /// Targets the UID on the transform when there is one, and otherwise the transform's position
    /// with radius 0. The queue flag marks the command as QUEUED.
    /// </summary>
    public void SendShootCommand(Transform t, UID _entityShooting, bool _queue = false)
    {
        var targetUid = t.GetComponent<UID>();
        if (targetUid != null)
            SendShootCommand(targetUid, _entityShooting, _queue);
        else
            SendShootCommand(t.position, 0f, _entityShooting, _queue);
    }

    public void SendShootCommand(UID _target, UID _entityShooting, bool _queue = false)
    {
        var cmd = new CommandData(_entityShooting.GetID(), CommandID.SHOOT, _target.GetID());
        if (_queue) cmd.m_Flags |= CommandFlags.QUEUED;

        m_Client.IssueNewCommand(cmd);
    }

    public void SendShootCommand(Vector3 pos, float _radius, UID _entityShooting, bool _queue = false)
    {
        var cmd = new CommandData(_entityShooting.GetID(), CommandID.SHOOT, pos, _radius);
        if (_queue) cmd.m_Flags |= CommandFlags.QUEUED;

        m_Client.IssueNewCommand(cmd);
    }

    /// <summary>
    /// Each eligible unit on foot takes the nearest free door of the four. The chosen door's
    /// position is then zeroed, which marks it taken, so later units choose among the rest and
    /// units beyond the fourth are skipped.
    /// </summary>
    private void UseCar(RaycastHit hit)
    {
        var targetUid = CheckForSelectable(hit.transform).GetComponent<UID>();
        var enterCarPos = new Vector3[4];
        var numDoors = 4;
        for (var i = 0; i < 4; i++)
            enterCarPos[i] = StateUseCar.CalcDoorPos(targetUid.transform, i, true);
        if (targetUid != null)
            foreach (var s in m_Selected)
                if (s.m_AIEntity != null && !s.IsIgnoringInput(ActionStateType.UseCar) &&
                    s.m_AIEntity.m_InCar == null)
                {
                    var minDist = float.MaxValue;
                    var minIndex = -1;

                    for (var i = 0; i < numDoors; ++i)
                    {
                        if (enterCarPos[i] == Vector3.zero)
                            continue;

                        var dist = enterCarPos[i] - s.transform.position;
                        var mag = dist.magnitude;
                        if (mag < minDist)
                        {
                            minDist = mag;
                            minIndex = i;
                        }
                    }

                    if (minIndex < 0)
                        continue;

                    Debug.LogError(s + " go to door  " + minIndex);
                    m_Client.IssueNewCommand(new CommandData(s.GetUID(), CommandID.USE_CAR, targetUid.GetID(), minIndex));
                    AIWorld.Get().DrawGameLine(s.transform.position, enterCarPos[minIndex], 0.2f, Color.white, 5f);
                    enterCarPos[minIndex] = Vector3.zero;
                }
    }

    /// <summary>
    /// Every selected unit in a car gets EXIT_CAR with a running index 0, 1, 2 and so on, in
    /// selection order.
    /// </summary>
    private void ExitCar(RaycastHit hit)
    {
        var targetUid = CheckForSelectable(hit.transform).GetComponent<UID>();
        var i = 0;
        foreach (var s in m_Selected)
            if (s.m_AIEntity != null && s.m_AIEntity.m_InCar != null)
                if (targetUid != null)
                    m_Client.IssueNewCommand(new CommandData(s.GetUID(), CommandID.EXIT_CAR, targetUid.GetID(), i++));
    }

    /// <summary>
    /// The pickup is given to the nearest eligible selected unit, and non-agent units count too.
    /// </summary>
    private void Pickup(RaycastHit hit)
    {
        if (hit.transform != null)
        {
            var s = GetNearestSelectedEntity(hit.transform.position, ActionStateType.Pickup, true);
            var uid = CheckForSelectable(hit.transform).GetComponent<UID>();
            if (uid != null && s != null)
            {
                var itemId = uid.GetID();
                m_Client.IssueNewCommand(new CommandData(s.GetUID(), CommandID.PICKUPITEM, itemId));
            }
        }
    }

    /// <summary>
    /// Only the nearest eligible selected AgentAI revives. A double click adds the PROTECT flag.
    /// </summary>
    private void PerformRevive(Selectable s, bool _sprint)
    {
        var hero = GetNearestSelectedEntity(s.m_Owner.position, ActionStateType.Revive, false);
        if (hero != null)
        {
            var targetUid = s.m_Owner.GetComponent<UID>();
            m_Client.IssueNewCommand(new CommandData(hero.GetUID(), CommandID.REVIVE, targetUid.GetID(),
                _sprint ? CommandFlags.PROTECT : 0));
        }
    }

    /// <summary>
    /// Expects each eligible selected unit to hold a CoverNode in m_CurrentActionData from this
    /// frame's FindCoverToUse. A pooled fake node is swapped for a newly allocated fake cover,
    /// copied from it and pushed to the server through CallCmdUpdateCoverNode. If allocation fails,
    /// that unit gets no command and no icon animation.
    /// </summary>
    private void PerformUseCover(bool _sprint)
    {
        var numAgents = 0;
        foreach (var p in m_PlayerEntities)
        {
            var aie = p.m_Selectable.m_AIEntity;
            if (IsSelected(p.m_Selectable) && aie != null && aie.IsLocallyControlled() && aie.m_Concious &&
                aie.m_Dead == false &&
                !p.m_Selectable.IsIgnoringInput(ActionStateType.UseCover))
            {
                var cn = (CoverNode) p.m_CurrentActionData;

                if ((cn.m_CoverFlags & (int)CoverFlags.FAKE) != 0)
                {
                    var _id = Manager.GetNetworkManager().PlayerManager.GetLocalPlayer().m_PlayerID;

                    var fakeCover = CoverManager.Get().AllocFakeCover(_id);
                    if (fakeCover == null) continue;
                    fakeCover.CopyFrom(cn);
                    m_Client.CallCmdUpdateCoverNode(
                        fakeCover.m_CoverID,
                        cn.transform,
                        cn.m_StepOut,
                        cn.m_Valid,
                        cn.m_CoverFlags,
                        _id);
                    cn = fakeCover;
                }

                if (cn != null)
                {
                    var coverUID = (uint) cn.m_CoverID;
                    m_Client.IssueNewCommand(new CommandData(p.m_Selectable.GetUID(),
                        _sprint ? CommandID.USE_COVER_SPRINT : CommandID.USE_COVER, coverUID,
                        CommandFlags.TARGET_IS_INDEX));
                }

                p.m_CoverIcon.PlayAnim();
                numAgents++;
            }
        }
    }

    /// <summary>
    /// Returns 0 when the key was not pressed, 1 for a single press and 2 for a repeat within the
    /// window. For presses at 10.00 and 10.25 s the second gives 2; a third at 10.50 also gives 2,
    /// because each press resets the reference time.
    /// </summary>
    private int Check_double_tap(KeyCode kc, string _reason)
    {
        var rv = 0;
        if (GetKeyDown(kc, _reason))
        {
            if (kc == m_doubleTap_key && Time.time - m_doubleTap_last_key_press_time < m_KeyDoubleClickTime &&
                Time.time - m_doubleTap_last_key_press_time > 0.016f)
                rv = 2;
            else
                rv = 1;

            m_doubleTap_last_key_press_time = Time.time;
            m_doubleTap_key = kc;
        }

        return rv;
    }

    /// <summary>
    /// A repeat counts only after a frame in which the same key was seen up, which sets phase two.
    /// Pressing any other key through this overload clears phase two and takes over the stored key.
    /// </summary>
    private int Check_double_tap(string kc, string _reason)
    {
        var rv = 0;
        if (GetKeyDown(kc))
        {
            if (m_doubleTapPhaseTwo && kc == m_doubleTap_key_string &&
                Time.time - m_doubleTap_last_key_press_time < m_KeyDoubleClickTime)
                rv = 2;
            else
                rv = 1;

            m_doubleTap_last_key_press_time = Time.time;
            m_doubleTap_key_string = kc;
            m_doubleTapPhaseTwo = false;
        }
        else if(m_doubleTap_key_string == kc)
        {
            m_doubleTapPhaseTwo = true;
        }

        return rv;
    }

    /// <summary>
    /// Maps a tap count to hit plus double-tap: 0 means no hit, 1 means a hit, and any other value
    /// means a hit that is a double tap.
    /// </summary>
    private static bool CheckDoubleTap(int keyCount, out bool doubleTap)
    {
        switch (keyCount)
        {
            default:
                doubleTap = true;
                return true;
            case 1:
                doubleTap = false;
                return true;
            case 0:
                doubleTap = false;
                return false;
        }
    }


    private bool KeyHit(string kc, string _reason, out bool doubleTap)
    {
        return CheckDoubleTap(Check_double_tap(kc, _reason), out doubleTap);
    }

    private bool KeyHit(KeyCode kc, string _reason, out bool doubleTap)
    {
        return CheckDoubleTap(Check_double_tap(kc, _reason), out doubleTap);
    }

    /// <summary>
    /// Builds hits for an object as if it had been clicked from straight above, matching the
    /// fake-click ray in Update, sorted nearest first.
    /// </summary>
    protected RaycastHit[] GenerateHitsForObject(Transform target)
    {
        var ray = new Ray();
        ray.origin = target.position + Vector3.up * 100.0f;
        ray.direction = -Vector3.up;
        var hits = Physics.RaycastAll(ray, 1000f, m_InputRayMask);

        return hits.OrderBy(_h => _h.distance).ToArray();
    }
    
    /// <summary>
    /// True when any prepped ability finds a valid target in the hits straight down onto the
    /// target.
    /// </summary>
    public bool HasPreppedAbilitiesForTarget(Transform target)
    {
        var hits = GenerateHitsForObject(target);
        foreach (var m_PreppedAbility in m_PreppedAbilities)
        {
            if (m_PreppedAbility.FindValidTarget(hits) != -1)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Registers the click and then tries prepped abilities against hits under the entity. It
    /// selects the entity only when the prepped count did not change, which is how
    /// DoAbilityMouseClicks reports a consumed click.
    /// </summary>
    public void ClickEntity(PointerEventData.InputButton button, Selectable selectable)
    {
        var hits = GenerateHitsForObject(selectable.transform);
        RegisterClick(button);
        if (!DoAbilityMouseClicks(hits))
        {
            Select(selectable.GetUID(), AddingToSelection());
        }
    }

    public void OnDoubleClickEntity(PointerEventData.InputButton button, Selectable selectable)
    {
        if (button == PointerEventData.InputButton.Left)
        {
            Select(selectable.GetUID(), Input.GetKey(KeyCode.LeftShift));
            Camera_follow_selected();
        }
    }

    /// <summary>
    /// Right then left pending clicks go to each unit's ability handling. Returns true when the
    /// prepped count changed; one prepped ability used by a right click leaves 0 and returns true.
    /// </summary>
    private bool DoAbilityMouseClicks(RaycastHit[] hits)
    {
        var prepCount = m_PreppedAbilities.Count;

        if (PendingClick(MouseButton.RIGHT))
        {
            var clicks = GetClickCount(MouseButton.RIGHT);
            if (clicks > 0 && PendingClick(MouseButton.RIGHT))
            {
                m_LastTurnClicked = m_Turn;
                HandleAbilityMouseClicks(hits, MouseButton.RIGHT, clicks);
            }
        }

        if (PendingClick(MouseButton.LEFT))
        {
            var clicks = GetClickCount(MouseButton.LEFT);
            if (clicks > 0 && PendingClick(MouseButton.LEFT))
                HandleAbilityMouseClicks(hits, MouseButton.LEFT, clicks);
        }

        return !(prepCount == m_PreppedAbilities.Count);
    }

    /// <summary>
    /// Does nothing on the frame right after one where a click was handled. A single right click
    /// acts by state. A double right click sprints, protects a revive, sprints into cover or shoots
    /// again, but the first click of the pair already ran the single-click action. A left click
    /// acts only in the AttackMove state, where it issues attack-move.
    /// </summary>
    private void DoMouseClicks(RaycastHit hit)
    {
        if (m_Turn == m_LastTurnClicked + 1) return;

        int clickCount;

        if (PendingClick(MouseButton.RIGHT))
        {
            clickCount = GetClickCount(MouseButton.RIGHT);
            if (clickCount > 0 && PendingClick(MouseButton.RIGHT))
            {
                m_LastTurnClicked = m_Turn;
                if (clickCount == 1)
                    switch (m_CurrentActionState)
                    {
                        case ActionStateType.None:
                        case ActionStateType.Move:
                            Move(hit);

                            break;

                        case ActionStateType.Shoot:

                            Shoot(hit);

                            break;

                        case ActionStateType.Follow:

                            Follow(hit);

                            break;

                        case ActionStateType.Pickup:
                            Pickup(hit);
                            break;

                        case ActionStateType.UseCar:

                            UseCar(hit);

                            break;

                        case ActionStateType.Revive:

                            PerformRevive(hit.collider.GetComponent<Selectable>(), false);

                            break;

                        case ActionStateType.ExitCar:

                            ExitCar(hit);

                            break;

                        case ActionStateType.DoAbility:

                            break;

                        case ActionStateType.UseCover:

                            PerformUseCover(false);

                            break;

                        case ActionStateType.AttackMove:
                            m_AttackMovePressed = false;
                            break;
                    }
                else if (clickCount == 2)
                    switch (m_CurrentActionState)
                    {
                        case ActionStateType.None:
                            break;

                        case ActionStateType.Move:
                            Move(hit, true);

                            break;

                        case ActionStateType.Revive:

                            PerformRevive(hit.collider.GetComponent<Selectable>(), true);

                            break;

                        case ActionStateType.Shoot:

                            Shoot(hit);

                            break;

                        case ActionStateType.UseCover:

                            PerformUseCover(true);

                            break;
                    }
            }
        }

        if (PendingClick(MouseButton.LEFT))
        {
            clickCount = GetClickCount(MouseButton.LEFT);
            if (clickCount > 0)
            {
                m_LastTurnClicked = m_Turn;
                switch (m_CurrentActionState)
                {
                    case ActionStateType.Shoot:

                        break;

                    case ActionStateType.DoAbility:

                        break;

                    case ActionStateType.Revive:

                        break;

                    case ActionStateType.UseCover:

                        break;

                    case ActionStateType.AttackMove:
                        m_AttackMovePressed = false;
                        PerformAttackMove(hit);
                        break;
                }
            }
        }
    }
    
    /// <summary>
    /// A fake click set by FakeMouseClickOn counts as pressed for that button until Update clears
    /// it.
    /// </summary>
    private bool GetMouseButtonDown(MouseButton p)
    {
        if (m_FakeClickButton == p) return true;

        return Input.GetMouseButtonDown((int) p);
    }

    /// <summary>
    /// Each call replaces m_PreppedAbilities, so after the loop it holds the list returned by the
    /// last unit that reached HandleMouse.
    /// </summary>
    private void HandleAbilityMouseClicks(RaycastHit hit, MouseButton mouseBtn, int clickCount)
    {
        for (var playerIndex = 0; playerIndex < m_PlayerEntities.Count; playerIndex++)
        {
            var playerEntity = m_PlayerEntities[playerIndex];

            if (playerEntity.m_Abilities == null) continue;

            if (playerEntity.m_Selectable != null && !playerEntity.m_Selectable.IsLocallyControlled())
                continue;

            var allowDead = playerEntity.m_Abilities.HasAbilitiesToAllow();

            if (playerEntity.m_Abilities != null)
                if (!playerEntity.m_Selectable.IsIgnoringInput(ActionStateType.DoAbility) || allowDead)
                {
                    UpdatePreppedAbilitiesList(
                        playerEntity.m_Abilities.HandleMouse(hit, mouseBtn, clickCount, allowDead));
                }
        }
    }
    
    private void HandleAbilityMouseClicks(RaycastHit[] hits, MouseButton mouseBtn, int clickCount)
    {
        for (var playerIndex = 0; playerIndex < m_PlayerEntities.Count; playerIndex++)
        {
            var playerEntity = m_PlayerEntities[playerIndex];

            if (playerEntity.m_Abilities == null) continue;

            if (playerEntity.m_Selectable != null && !playerEntity.m_Selectable.IsLocallyControlled())
                continue;

            var allowDead = playerEntity.m_Abilities.HasAbilitiesToAllow();

            if (playerEntity.m_Abilities != null)
                if (!playerEntity.m_Selectable.IsIgnoringInput(ActionStateType.DoAbility) || allowDead)
                {
                    UpdatePreppedAbilitiesList(
                        playerEntity.m_Abilities.HandleMouse(hits, mouseBtn, clickCount, allowDead));
                }
        }
    }

    /// <summary>
    /// Compares squared distances, which gives the same nearest unit without square roots. Returns
    /// pos itself when there are no units, and the zero vector when the first entry or its
    /// Selectable or transform is gone.
    /// </summary>
    public Vector3 GetClosestPos(Vector3 pos)
    {
        var result   = pos;
        var bestDist = 0.0f;
        if (m_PlayerEntities.Count > 0)
        {
            if (m_PlayerEntities[0] == null)
                return Vector3.zero;
            if (m_PlayerEntities[0].m_Selectable == null)
                return Vector3.zero;
            if (m_PlayerEntities[0].m_Selectable.transform == null)
                return Vector3.zero;
            
            var delta = pos - m_PlayerEntities[0].m_Selectable.transform.position;
            bestDist = delta.sqrMagnitude;
            result   = m_PlayerEntities[0].m_Selectable.transform.position;

            for (var i = 1; i < m_PlayerEntities.Count; ++i)
            {
                var dd = (pos - m_PlayerEntities[i].m_Selectable.transform.position).sqrMagnitude;
                if (dd < bestDist)
                {
                    bestDist = dd;
                    result = m_PlayerEntities[i].m_Selectable.transform.position;
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Returns false and leaves the camera alone when nothing is selected; destroyed selections are
    /// left out of the follow list.
    /// </summary>
    public bool Camera_follow_selected()
    {
        if (m_Selected.Count > 0)
        {
            var Targets = new List<Transform>();
            for (var i = 0; i < m_Selected.Count; i++)
                if (m_Selected[i] != null)
                    Targets.Add(m_Selected[i].m_Owner);
            Camera_follow(Targets);

            return true;
        }

        return false;
    }

    public void Camera_follow_agents()
    {
        List<AgentAI> agents = AgentAI.GetAgents();
        Camera_follow(agents.Select(ai => ai.transform).ToList());
    }


    private void Camera_follow(List<Transform> t)
    {
        var camera = Manager.GetCamera();
        if (camera != null)
            camera.Follow(t);
    }

    private void Camera_follow(Transform t)
    {
        var camera = Manager.GetCamera();
        if (camera != null)
            camera.Follow(t);
    }

    /// <summary>
    /// Takes effect on the next full Update: the mouse ray is replaced by a ray down onto the
    /// target, the key reads as pressed in GetKeyDown, and the button reads as pressed in
    /// GetMouseButtonDown.
    /// </summary>
    public void FakeMouseClickOn(Transform m_Target, MouseButton m_Button, KeyCode _key)
    {
        m_FakeKey = _key;
        m_FakeClickButton = m_Button;
        m_FakeClickTarget = m_Target;
    }

    internal bool HasAbilitiesPrepped()
    {
        return m_PreppedAbilities.Count > 0;
    }

    /// <summary>
    /// Goes through GetKey, so it reads false while a window holds focus, unlike the static helpers
    /// below, which read the keyboard directly.
    /// </summary>
    public bool IsForcingAction()
    {
        return GetKey(KeyCode.LeftAlt, "Player Forcing Action") || GetKey(KeyCode.RightAlt, "Player Forcing Action");
    }

    public static bool AltIsDown()
    {
        var result = Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt);
        return result;
    }

    public static bool CtrlIsDown()
    {
        var result = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl) ||
                     Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand);
        return result;
    }

    public static bool ShiftIsDown()
    {
        var result = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
        return result;
    }

    /// <summary>
    /// PointerEnter and PointerExit gate the per-frame mouse raycast and the non-default cursor.
    /// </summary>
    public void PointerEnter()
    {
        m_MouseOver = true;
    }

    public void PointerExit()
    {
        m_MouseOver = false;
    }
}
