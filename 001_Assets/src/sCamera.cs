/*
 * Drives a top-down orbiting game camera that follows a ground target point, with a developer
 * fly-camera mode. Each Update gathers movement from follow targets, middle-mouse drag panning,
 * screen-edge scrolling and movement keys into m_target. It then pushes m_target back inside
 * districts the player has entered, sets its height from ground raycasts, and eases m_targetSmooth
 * toward it. Finally it places the camera at a yaw-rotated offset from m_targetSmooth. m_target is
 * the shared state every step reads and writes, so the order of steps in Update matters. Static
 * helpers reuse the same district test and edge-sliding search for other callers.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class sCamera : MonoBehaviour
{
    /// <summary>
    /// Mouse button index 2, the middle button in Unity's Input API, starts and holds a drag pan.
    /// </summary>
    protected const int PanMouseButton = 2;
    /// <summary>
    /// Focus positions closer than this many world units to the last one sent are not sent to the
    /// server.
    /// </summary>
    private const float MAX_CAMERA_FOCUS_ERROR = 5.0f;
    //------------------------------
    //  styles for camera and ui
    public float m_MaxOffset;

    [HideInInspector]
    public Vector3 m_target;
    /// <summary>
    /// Per-frame eased copy of m_target; the camera is placed from this point, not from m_target
    /// directly.
    /// </summary>
    Vector3 m_targetSmooth;
    /// <summary>
    /// Unit direction from the target to the camera before yaw; the camera sits at target + this
    /// vector * distance.
    /// </summary>
    Vector3 m_camera_offset_vector;
    /// <summary>
    /// Vertical offset of the look-at point, changed only by OffsetTargetHeight and used by the
    /// debug offset methods when re-aiming.
    /// </summary>
    float m_DEBUGTargetHeightOffset;

    /// <summary>
    /// Automatic yaw in degrees from CalcAutoYaw, added to the manual yaw around world up.
    /// </summary>
    protected float m_CameraExtraYaw;
    /// <summary>
    /// Player-controlled yaw in degrees; write it through CameraManualYaw so that ManualYawChanged
    /// fires.
    /// </summary>
    protected float m_CameraManualYaw;

    public Transform m_Focus;

    [HideInInspector]
    public static Camera main;

    /// <summary>
    /// Current eased camera distance, kept within the min and max distances.
    /// </summary>
    protected float m_camera_distance;
    float m_camera_distance_want;
    public float m_camera_min_distance;
    public float m_camera_max_distance;

    public float m_max_fov;
    public float m_min_fov;

    // how quickly the camera moves to wanted position (0-1)
    public float m_MoveSmoothAmount;
    /// <summary>
    /// The four height-smoothing values feed GetSmoothHeight: vertical gaps at or below DistMin use
    /// TimeMax (slow), gaps at or above DistMax use TimeMin (fast).
    /// </summary>
    public float m_MoveHeightSmoothTimeMin;
    public float m_MoveHeightSmoothTimeMax;
    public float m_MoveHeightSmoothDistMin;
    public float m_MoveHeightSmoothDistMax;

    // how quickly the camera zooms in out (0-1)
    public float m_ZoomSmoothAmount;

    /// <summary>
    /// Eased zoom in 0..1, where 0 means min distance and min FOV and 1 means max distance and max
    /// FOV.
    /// </summary>
    float m_Zoom;
    /// <summary>
    /// Zoom value that m_Zoom eases toward, clamped to 0..1 by Zoom().
    /// </summary>
    float m_ZoomWant;
    float m_ZoomStep;

    /// <summary>
    /// Frame time that Update stores for the smoothing and edge-scroll code; never zero.
    /// </summary>
    float TimedeltaTime;

    /// <summary>
    /// Key-pan speed in world units per real second, scaled per frame by WASDSpeed.
    /// </summary>
    float m_wasd_speed;

    /// <summary>
    /// Transforms whose average position becomes m_target each frame; any manual pan, edge scroll
    /// or movement key clears it.
    /// </summary>
    List<Transform> m_follow_targets;

    // multipliers for moving speed
    float mainSpeed;

    /// <summary>
    /// True from a middle-button press until the button is released.
    /// </summary>
    bool is_panning;
    Vector3 m_panning_start_pos;
    /// <summary>
    /// World units of target movement per scaled mouse pixel while dragging, also used in edge
    /// scrolling.
    /// </summary>
    float m_panning_multiplier_2;

    /// <summary>
    /// Target position that the current drag offset is added to; Update resets it to m_target at
    /// the end of every frame.
    /// </summary>
    Vector3 m_cam_start_pos;

    Camera m_camera_component;

    FlyCamera m_FlyCam;
    public bool m_UseFlyCam;

    /// <summary>
    /// Camera rotation with zero yaw; Update builds the final rotation as yaw * m_Backup, and fly
    /// mode restores it on exit.
    /// </summary>
    Quaternion m_Backup;

    public Material m_LineMaterial;
    public Material m_LineMaterial2;

    public Transform m_Occulus;

    public Transform m_DebugTarget;

    // edge scrolling //
    public float m_ScrollBoundary; //The distance in pixels from the edge of the screen to where scrolling kicks in for edge scrolling
    public float m_ScrollSpeed; //The speed at which to scroll currently
    public float m_ScrollSpeedMax; //The speed at which to scroll at maximum
    public float m_ScrollSpeedAccel; //The speed at which to increase the current scroll speed
    /// <summary>
    /// Last edge-scroll direction, kept after the mouse leaves the edge so deceleration continues
    /// the same way.
    /// </summary>
    Vector3 m_EdgeScrollVelocity; //The direction to scroll
    /// <summary>
    /// When true, fly mode also makes DisableInputControl report true.
    /// </summary>
    protected bool m_DisableKeysInFlyCam = true;

    public delegate void OnCameraMovedDelegate(Vector3 worldPos);

    public event OnCameraMovedDelegate OnCameraMoved;

    /// <summary>
    /// m_target at the last OnCameraMoved call; the event fires again only after the target moves
    /// more than one unit from here.
    /// </summary>
    Vector3 m_LastPos = Vector3.zero;

    /// <summary>
    /// 0 camera down with mouse wheel
    /// 1 camera up with mouse wheel
    /// 
    /// </summary>
    public enum mouse_camera_types
    {
        cam_type_1 = 0,
        cam_type_2 = 1,

    };

    /// <summary>
    /// Serializable snapshot of the target, smoothed target and camera position, used to restore
    /// the camera with FromSave.
    /// </summary>
    [System.Serializable]
    public class SaveCamera
    {
        public SaveCamera()
        {
        }
        public SaveCamera(sCamera manager)
        {
            m_target = manager.m_target;
            m_targetSmooth = manager.m_targetSmooth;
            m_pos = manager.transform.position;
        }
        public Vector3 m_target;
        public Vector3 m_targetSmooth;
        public Vector3 m_pos;
    }

    /// <summary>
    /// In normal mode the next Update recomputes the position from m_targetSmooth, so the saved
    /// m_pos mainly lasts until that frame.
    /// </summary>
    public void FromSave(SaveCamera save)
    {
        m_target = save.m_target;
        m_targetSmooth = save.m_targetSmooth;
        this.transform.position = save.m_pos;
    }

    /// <summary>
    /// Setting both target and smoothed target moves the camera at once, with no eased glide.
    /// </summary>
    public void DebugLookAt(Vector3 _pos)
    {
        m_target = _pos;
        m_targetSmooth = _pos;
    }

    /// <summary>
    /// Defaults set in the constructor; Unity's serialization then overwrites public serialized
    /// fields with inspector values. The offset (0.54, 0.9, -0.54) normalizes to about (0.458,
    /// 0.763, -0.458), an elevation of roughly 50 degrees.
    /// </summary>
    public sCamera()
    {
        m_MaxOffset = 17.0f;
        m_target = Vector3.zero;
        m_targetSmooth = Vector3.zero;
        m_camera_offset_vector = (new Vector3(0.54f, 0.9f, -0.54f)).normalized;
        m_camera_distance = 28;
        m_camera_distance_want = 28;
        m_camera_min_distance = 20;
        m_camera_max_distance = 46;
        m_max_fov = 40;
        m_min_fov = 20;
        m_MoveSmoothAmount = 0.9f;
        m_MoveHeightSmoothTimeMin = 0.1f;
        m_MoveHeightSmoothTimeMax = 0.5f;
        m_MoveHeightSmoothDistMin = 2;
        m_MoveHeightSmoothDistMax = 18;
        m_ZoomSmoothAmount = 0.2f;
        m_Zoom = 1.0f;
        m_ZoomWant = 1.0f;
        m_ZoomStep = 1.0f;
        m_wasd_speed = 40.0f;
        m_follow_targets = new List<Transform>();
        mainSpeed = 1.0f;
        m_panning_start_pos = Vector3.zero;
        m_panning_multiplier_2 = 0.075f;
        m_cam_start_pos = Vector3.zero;
        m_FlyCam = new FlyCamera();
        m_ScrollBoundary = 30.0f;
        m_ScrollSpeedMax = 15f;
        m_ScrollSpeedAccel = 100f;
    }

    /// <summary>
    /// Read from the user debug options on every access, so toggling the option takes effect on the
    /// next frame.
    /// </summary>
    private bool m_EnableAutoYaw { get { return DebugOptions.GetUser().m_EnableAutoYaw; } }

    /// <summary>
    /// True only while fly mode is on and it was entered without Shift held.
    /// </summary>
    public bool DisableInputControl
    {
        get
        {
            return m_UseFlyCam && m_DisableKeysInFlyCam;
        }
    }

    /// <summary>
    /// Builds a blended, unlit, no-depth-write line material from inline legacy shader source. Its
    /// hide flags keep it out of the hierarchy and scene saves.
    /// </summary>
    void Awake()
    {
        m_LineMaterial2 = new Material("Shader \"Lines/Colored Blended\" {SubShader { Pass {   BindChannels { Bind \"Color\",color }   Blend SrcAlpha OneMinusSrcAlpha   ZWrite Off Cull Off Fog { Mode Off }} } }");
        m_LineMaterial2.hideFlags = HideFlags.HideAndDontSave;
        m_LineMaterial2.shader.hideFlags = HideFlags.HideAndDontSave;
    }

    /// <summary>
    /// Starts fully zoomed out: the camera is at the max distance along the offset vector, looking
    /// at m_target, and this rotation becomes the zero-yaw base m_Backup.
    /// </summary>
    public void Start()
    {
        m_cam_start_pos = m_target;
        transform.position = m_target + m_camera_offset_vector * m_camera_max_distance;
        transform.LookAt(m_target);
        m_camera_component = gameObject.GetComponent<Camera>();
        main = m_camera_component;
        m_camera_component.fieldOfView = m_max_fov;
        m_Backup = transform.rotation;

        // One accumulator per auto-yaw ray, two rays per yawSpread entry; changing yawSpread's
        // length after Start breaks this sizing.
        m_YawRayResults = new float[yawSpread.Length * 2];

        // With the m_Occulus transform assigned, this Camera component stays disabled, which also
        // blocks mouse panning in Update.
        if (m_Occulus != null)
        {
            m_camera_component.enabled = false;
        }

        // m_DebugTarget is used here without a null check, so it must be assigned in the
        // inspector.
        m_DebugTarget.gameObject.SetActive(DebugOptions.Get().m_ShowCameraDebugInfo);
        m_DebugTarget.rotation = Quaternion.identity;
    }

    /// <summary>
    /// Last focus sent to the server; it starts at the origin, so the first send happens once the
    /// target is over 5 units from it.
    /// </summary>
    Vector3 m_LastFocus;

    /// <summary>
    /// Sends the focus only when it has moved past MAX_CAMERA_FOCUS_ERROR, e.g. a 3-unit move sends
    /// nothing, a 6-unit move sends and becomes the new reference.
    /// </summary>
    void SendFocusToServer(Vector3 _pos)
    {
        if ((_pos - m_LastFocus).magnitude > MAX_CAMERA_FOCUS_ERROR)
        {
            m_LastFocus = _pos;

            InputControl ic = Manager.GetInputControl();
            if (ic)
            {
                Client c = ic.m_Client;
                if (c)
                {
                    c.CallCmdSetClientFocusPos(_pos);
                }
            }
        }
    }
    
    /// <summary>
    /// Steps run in a fixed order each frame: zoom, follow, mouse pan, edge scroll, keys,
    /// world-edge clamp, height, smoothing, yaw, placement. Each step reads the m_target left by
    /// the earlier ones, so reordering changes behaviour.
    /// </summary>
    public void Update()
    {
        SendFocusToServer(m_target);

        Manager.GetAIWorld().SetFocus(m_target);

        TimedeltaTime = Time.deltaTime;
        // Falls back to 1/30 s when deltaTime is zero, so the time-scaled smoothing and scrolling
        // below still progress, for example while time is paused.
        if (TimedeltaTime == 0)
            TimedeltaTime = 1.0f / 30.0f;

        // toggle FlyCam mode //
        if (Manager.m_DevModeEnabled)
        {
            if (Manager.GetInputControl().GetKeyDown(KeyCode.F12, "fly camera"))
            {
                m_UseFlyCam = !m_UseFlyCam;
                // Holding Shift while toggling sets this false, leaving normal input active during
                // fly mode.
                m_DisableKeysInFlyCam = !(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)); // on by default if its on
                if (m_UseFlyCam)
                {
                    Cursor.lockState = CursorLockMode.Locked;
                    m_Backup = transform.rotation;
                    // The fly camera's transform is created once and reused on later toggles.
                    if (m_FlyCam.transform == null)
                    {
                        m_FlyCam.transform = new GameObject().transform;
                    }
                    m_FlyCam.transform.rotation = transform.rotation;
                    m_FlyCam.transform.position = transform.position;
                }
                else
                {
                    Cursor.lockState = CursorLockMode.None;
                    transform.rotation = m_Backup;
                }
            }
        }
        
        // move scene cam //
        if (m_UseFlyCam)
        {
            // Fly mode copies the fly transform onto this camera and returns early, so zoom,
            // panning, yaw and OnCameraMoved are all skipped.
            m_FlyCam.Update();
            transform.rotation = m_FlyCam.transform.rotation;
            transform.position = m_FlyCam.transform.position;
            return;
        }
        else
        {
            DoZoomKeys();

            // Both easing steps use a fixed per-frame fraction, so the zoom speed depends on frame
            // rate.
            m_Zoom = Mathf.Lerp(m_Zoom, m_ZoomWant, m_ZoomSmoothAmount);

            // With the defaults, m_Zoom 0.5 gives a wanted distance of lerp(20, 46, 0.5) = 33 and
            // a FOV of lerp(20, 40, 0.5) = 30.
            m_camera_distance_want = Mathf.Lerp(m_camera_min_distance, m_camera_max_distance, m_Zoom);
            m_camera_distance = Mathf.Clamp(Mathf.Lerp(m_camera_distance, m_camera_distance_want, m_ZoomSmoothAmount), m_camera_min_distance, m_camera_max_distance);

            m_camera_component.fieldOfView = Mathf.Lerp(m_min_fov, m_max_fov, m_Zoom);

            // Row 2 of the world-to-local matrix is the camera's forward axis when the transform
            // has no scale; flattening and normalizing gives a ground-plane forward.
            Vector3 pan_forward = transform.worldToLocalMatrix.GetRow(2);
            pan_forward.y = 0;
            pan_forward.Normalize();

            // Row 0 is the camera's right axis, negated here, so pan_right points toward screen
            // left on the ground plane.
            Vector3 pan_right = -transform.worldToLocalMatrix.GetRow(0);
            pan_right.y = 0;
            pan_right.Normalize();

            // follow cameras 
            if (m_follow_targets.Count > 0)
            {
                Vector3 pos = Vector3.zero;
                // Walks the list backwards so RemoveAt on a destroyed transform does not skip the
                // next entry.
                for (int i = m_follow_targets.Count - 1; i >= 0; i--)
                {
                    Transform target = m_follow_targets[i];

                    // An entity riding in a car is followed at the car's position instead of its
                    // own.
                    AIEntity aie = target ? target.GetComponent<AIEntity>() : null;
                    if (aie && aie.m_InCar)
                    {
                        pos += aie.m_InCar.transform.position;
                    }
                    else if (target)
                    {
                        pos += target.position;
                    }
                    else
                    {
                        m_follow_targets.RemoveAt(i);
                    }

                }
                // If every target was destroyed the list is now empty, and m_target keeps its
                // previous value instead of dividing by zero.
                if (m_follow_targets.Count > 0)
                {
                    pos /= m_follow_targets.Count;
                    m_target = pos;
                }
            }

            if (Manager.ptr.GameInProgress && m_camera_component.enabled)
            {
                Vector3 camera_pan = Vector3.zero;
                // A new drag cancels following and anchors the drag at the current mouse position
                // and target.
                if (Input.GetMouseButtonDown(PanMouseButton))
                {
                    is_panning = true;
                    m_follow_targets.Clear();
                    m_panning_start_pos = Input.mousePosition;
                    m_cam_start_pos = m_target;
                }
                if (is_panning)
                {
                    // Update resets m_panning_start_pos and m_cam_start_pos at the end of every
                    // frame, so this is the mouse movement since the last frame and the pan adds
                    // up frame by frame.
                    Vector3 temp_delta_pos = Input.mousePosition - m_panning_start_pos;
                    if (DebugOptions.GetUser().m_InvertCameraPan)
                        temp_delta_pos = -temp_delta_pos;
                    // Drags pan less when zoomed in: at m_Zoom 1, a 100-pixel move right moves the
                    // target 100 * 0.075 = 7.5 units along pan_right, which points screen left, so
                    // the ground follows the mouse.
                    temp_delta_pos *= Mathf.Lerp(0.1f, 1.0f, m_Zoom);
                    camera_pan = pan_forward * -temp_delta_pos.y + pan_right * temp_delta_pos.x;
                    m_target = m_cam_start_pos + camera_pan * m_panning_multiplier_2;
                }
                if (!Input.GetMouseButton(PanMouseButton))
                {
                    m_cam_start_pos = m_target;
                    camera_pan = Vector3.zero;
                    is_panning = false;
                }
            }

            // Edge scrolling runs only in fullscreen, with the user option on, during play, with
            // the main menu hidden and no intro showing.
            if (Screen.fullScreen && DebugOptions.GetUser().m_ScrollWithMouseAtEdge && Manager.ptr.GameInProgress)
            {
                if (Manager.GetUIManager().GetMainMenuUi() == null || !Manager.GetUIManager().GetMainMenuUi().IsVisible())
                {
                    if (!Manager.DisplayingIntro)
                    {
                        Vector3 edgeScroll = Vector3.zero; //temp vector for scrolling

                        bool mouseOutScreen = false;

                        // Each test also requires the mouse to be inside the screen, so a cursor
                        // beyond the window edge does not scroll; corners combine two directions.
                        if ((Input.mousePosition.x > Screen.width - m_ScrollBoundary) && (Input.mousePosition.x <= Screen.width))
                        {
                            edgeScroll -= pan_right;
                            mouseOutScreen = true;
                        }

                        if ((Input.mousePosition.x < 0f + m_ScrollBoundary) && (Input.mousePosition.x >= 0))
                        {
                            edgeScroll += pan_right;
                            mouseOutScreen = true;
                        }

                        if ((Input.mousePosition.y > Screen.height - m_ScrollBoundary) && (Input.mousePosition.y <= Screen.height))
                        {
                            edgeScroll += pan_forward;
                            mouseOutScreen = true;
                        }

                        if ((Input.mousePosition.y < 0f + m_ScrollBoundary) && (Input.mousePosition.y >= 0))
                        {
                            edgeScroll -= pan_forward;
                            mouseOutScreen = true;
                        }

                        if (mouseOutScreen)
                        {
                            // Speed rises by m_ScrollSpeedAccel per second, e.g. 100 * (1/30) =
                            // 3.33 per frame, reaching the 15 cap in about 0.15 s.
                            m_ScrollSpeed += TimedeltaTime * m_ScrollSpeedAccel;
                            m_EdgeScrollVelocity = edgeScroll;
                        }
                        else
                        {
                            if (m_ScrollSpeed > 0)
                            {
                                // Without edge contact, speed falls at the same rate along the
                                // last stored direction; it may drop just below zero, which stops
                                // scrolling.
                                m_ScrollSpeed -= TimedeltaTime * m_ScrollSpeedAccel;
                            }
                        }

                        if (m_ScrollSpeed > m_ScrollSpeedMax)
                            m_ScrollSpeed = m_ScrollSpeedMax;

                        if (m_ScrollSpeed > 0f)
                        {
                            m_follow_targets.Clear();
                            // At the 15 cap and a unit direction the target moves 15 * 0.075 * 30
                            // = 33.75 units per second; a corner's summed direction is about 1.41
                            // times faster.
                            m_target += m_EdgeScrollVelocity * m_ScrollSpeed * m_panning_multiplier_2 * TimedeltaTime * 30;
                        }
                    }
                }
            }
            // The closest position is taken before the key and edge steps; it feeds only
            // DoArrowKeys and the debug log below.
            Vector3 PosOnInitialNavmesh = Manager.GetInputManager().GetClosestPos(m_target);
            Vector3 DeltaFromTarget = m_target - PosOnInitialNavmesh;

            DoArrowKeys(pan_forward, pan_right, DeltaFromTarget);

            // A target exactly at the origin skips the district clamp.
            if (m_target != Vector3.zero)
            {
                DoWorldEdgeCheck();
            }

            DoHeight();

            Vector3 Delta = m_target - PosOnInitialNavmesh;
            Delta.y = 0;
            float DeltaM = Delta.magnitude;
            if (DebugOptions.ms_DebugEnabled)
            {
                VelleZo.ScreenLog("Camera", " dist " + DeltaM + " return " + PosOnInitialNavmesh + " target " + m_target + " delta " + Delta);
            }

            // prevPos and the height are taken before m_targetSmooth changes so that this frame's
            // travel can be measured for the yaw code.
            Vector3 prevPos = m_targetSmooth;
            float tgtH = GetSmoothHeight();

            // With m_MoveSmoothAmount 0.9, 90% of the remaining horizontal gap is closed each
            // frame; the height is replaced just below by the time-based value.
            m_targetSmooth = Vector3.Lerp(m_targetSmooth, m_target, m_MoveSmoothAmount);
            // While paused or loading the smoothed target snaps to m_target, so nothing eases in
            // after a load.
            if (Manager.IsPaused() || Manager.ptr.IsLoading())
            {
                m_targetSmooth = m_target;
                tgtH = m_target.y;
            }

            m_targetSmooth.y = tgtH;

            float distanceMovedThisFrame = (m_targetSmooth - prevPos).magnitude;
            CalcManualYaw(distanceMovedThisFrame);
            CalcAutoYaw(distanceMovedThisFrame);

            Quaternion yaw = Quaternion.identity;
            // Yaw turns the offset vector and the base rotation together about world up, so the
            // camera orbits m_targetSmooth and keeps looking at it.
            yaw = Quaternion.AngleAxis(m_CameraExtraYaw + m_CameraManualYaw, Vector3.up);

            Vector3 pos_offset = yaw * m_camera_offset_vector;
            transform.rotation = yaw * m_Backup;
            transform.position = m_targetSmooth + pos_offset * m_camera_distance;

            // Resetting the drag anchors every frame is what makes panning incremental.
            m_cam_start_pos = m_target;
            m_panning_start_pos = Input.mousePosition;

            float moved = (m_target - m_LastPos).magnitude;
            if (moved > 1)
            {
                m_LastPos = m_target;
                if (OnCameraMoved != null)
                {
                    OnCameraMoved(m_target);
                }
            }
        }
    }

    /// <summary>
    /// ZoomIn passes a positive amount, which lowers m_ZoomWant toward 0 (closer, narrower FOV);
    /// holding the key for one second moves m_ZoomWant by m_ZoomStep.
    /// </summary>
    void DoZoomKeys()
    {
        if (Manager.ptr.IsLoading() == false)
        {
            if (Manager.GetInputControl().GetKeyIgnoreMod("ZoomIn"))
            {
                Zoom(Time.deltaTime, false);
            }
            else if (Manager.GetInputControl().GetKeyIgnoreMod("ZoomOut"))
            {
                Zoom(-Time.deltaTime, false);
            }
        }
    }

    /// <summary>
    /// Moves the smoothed height toward the target height over a time scale that depends on the
    /// gap. For a 10-unit gap: (10 - 2) / (18 - 2) = 0.5, so percent is 0.5 and the time scale is
    /// lerp(0.1, 0.5, 0.5) = 0.3. At 1/30 s the step fraction is 0.111, a move of 1.11 units.
    /// </summary>
    float GetSmoothHeight()
    {
        float delta = m_target.y - m_targetSmooth.y;

        //tweak smooth truck to base off of the height of the trucks and stop small jitter
        float percent = 1 - Mathf.Clamp01((Mathf.Abs(delta) - m_MoveHeightSmoothDistMin) / (m_MoveHeightSmoothDistMax - m_MoveHeightSmoothDistMin));
        float timeScale = Mathf.Lerp(m_MoveHeightSmoothTimeMin, m_MoveHeightSmoothTimeMax, percent) + 0.0001f; //An epsilon to prevent divide by 0
        // The fraction is clamped to 1, so a long frame never overshoots the target height.
        return m_targetSmooth.y +  delta * Mathf.Clamp01(1/timeScale * TimedeltaTime);
    }

    /// <summary>
    /// Non-instant calls move the wanted zoom by a relative amount; instant calls set it to an
    /// absolute value in 0..1, which m_Zoom still eases toward.
    /// </summary>
    public void Zoom(float _zoom, bool _instant = false)
    {
        if (!_instant)
            m_ZoomWant = Mathf.Clamp01(m_ZoomWant - _zoom * m_ZoomStep);
        else
            m_ZoomWant = Mathf.Clamp01(_zoom);
    }

    /// <summary>
    /// Searches by bisection for the rotation of dir about world up that lies nearest the edge of
    /// allowed districts. Each call rotates the previous attempt by angle and tests pos +
    /// attemptDir. When the tested state matches what changeOnHit waits for, the direction flips
    /// and the step halves; otherwise the step just halves. Starting at 90 it probes 90, 45, 22.5,
    /// 11.25, 5.625, 2.81 and 1.41 degrees, seven in all. It returns true if any probe was allowed,
    /// and updatedDir holds the deepest allowed direction.
    /// </summary>
    static bool EdgeCheck(Vector3 pos, Vector3 dir, float angle, out Vector3 updatedDir, bool changeOnHit = true)
    {
        Vector3 attemptDir = Quaternion.AngleAxis(angle, Vector3.up) * dir;
        District d = TileMap.Get().GetDistrict(pos + attemptDir);
        // Allowed means a real district the player has entered, or any position when the
        // camera-limit debug option is set.
        bool result = (d != District.NONE && ProgressionManager.Get().HasEnteredDistrict(d)) || DebugOptions.Get().m_IgnoreCameraLimits;

        if ((result && changeOnHit) || (!result && !changeOnHit))
        {
            angle *= -0.5f;
            changeOnHit = !changeOnHit;
        }
        else
        {
            angle *= 0.5f;
        }

        if (result)
            dir = attemptDir;
        if (DebugOptions.Get().m_ShowCameraDebugInfo)
        {
            VelleZo.DrawLine(pos, pos + attemptDir, Color.green, DebugLineType.Camera);
        }

        // The deeper call starts from this attempt, not from dir, so the rotations add up; it
        // stops once the next step would be 1 degree or less.
        if (Mathf.Abs(angle) > 1.0f && EdgeCheck(pos, attemptDir, angle, out attemptDir, changeOnHit))
        {
            result = true;
            dir = attemptDir;
        }

        updatedDir = dir;
        return result;
    }

    /// <summary>
    /// After this, DoWorldEdgeCheck leaves the target alone until it lands in an allowed district
    /// again.
    /// </summary>
    public void InvalidateCurrentPosition()
    {
        m_HasHadValidTargetPoint = false;
    }

    bool m_HasHadValidTargetPoint = false;
    Vector3 m_LastValidTargetPoint;

    /// <summary>
    /// Keeps m_target inside allowed districts by sliding it along the border from the last allowed
    /// point. An allowed target is simply recorded. A disallowed one is either reset to the last
    /// allowed point or moved along the best direction EdgeCheck finds.
    /// </summary>
    void DoWorldEdgeCheck()
    {
        if (DebugOptions.Get().m_ShowCameraDebugInfo)
            m_DebugTarget.position = m_target;

        TileMap tm = TileMap.Get();
        if (tm == null)
        {
            return;
        }

        District targetDistrict = TileMap.Get().GetDistrict(m_target);
        if ((targetDistrict != District.NONE && ProgressionManager.Get().HasEnteredDistrict(targetDistrict)) || DebugOptions.Get().m_IgnoreCameraLimits)
        {
            m_HasHadValidTargetPoint = true;
            if (DebugOptions.Get().m_ShowCameraDebugInfo)
            {
                Renderer[] renderers = m_DebugTarget.GetComponentsInChildren<Renderer>();
                foreach (Renderer r in renderers)
                {
                    r.material.SetColor("_Color", Color.green);
                }
            }
            m_LastValidTargetPoint = m_target;
            return;
        }

        // Until one allowed point has been seen, for example at startup outside any district, the
        // target is left unchecked.
        if (!m_HasHadValidTargetPoint)
        {
            return;
        }

        if (DebugOptions.Get().m_ShowCameraDebugInfo)
        {
            Renderer[] renderers = m_DebugTarget.GetComponentsInChildren<Renderer>();
            foreach (Renderer r in renderers)
            {
                r.material.SetColor("_Color", Color.red);
            }
        }

        float pan = 90;
        float dirmod = 1;
        Vector3 deltaPos = m_target - m_LastValidTargetPoint;
        // Tests the move turned 90 degrees; if that side is not allowed the search starts by
        // turning the other way (-90).
        targetDistrict = TileMap.Get().GetDistrict(m_LastValidTargetPoint + (Quaternion.AngleAxis(pan, Vector3.up) * deltaPos));
        if (targetDistrict == District.NONE || !ProgressionManager.Get().HasEnteredDistrict(targetDistrict))
        {
            if (!DebugOptions.Get().m_IgnoreCameraLimits)
            {
                dirmod = -1;
            }
        }

        Vector3 outdir = Vector3.zero;
        // If no turned direction is allowed at all, the target snaps back to the last allowed
        // point.
        if (!EdgeCheck(m_LastValidTargetPoint, deltaPos, pan * dirmod, out outdir))
        {
            m_target = m_LastValidTargetPoint;
            return;
        }

        if (DebugOptions.Get().m_ShowCameraDebugInfo)
        {
            VelleZo.DrawLine(m_target, m_LastValidTargetPoint, Color.blue, DebugLineType.Camera);
            VelleZo.DrawLine(m_LastValidTargetPoint, m_LastValidTargetPoint + outdir, Color.cyan, DebugLineType.Camera);
            VelleZo.DrawLine(m_LastValidTargetPoint + Vector3.up * 0.1f, m_LastValidTargetPoint + (1.0f - Mathf.Clamp01(Vector3.Dot(deltaPos.normalized, outdir.normalized))) * outdir + Vector3.up * 0.1f, Color.red, DebugLineType.Camera);
        }
        // Rotation keeps the move's length, so outdir is as long as deltaPos; scaling by the
        // cosine between them slides along the edge. Example: a 4-unit move at 60 degrees to the
        // found direction gives 0.5 * 4 = 2 units; a head-on move gives about zero.
        m_target = m_LastValidTargetPoint + Mathf.Clamp01(Vector3.Dot(deltaPos.normalized, outdir.normalized)) * outdir;

        // The slid point becomes the reference for the next frame's check.
        m_LastValidTargetPoint = m_target;
    }

    /// <summary>
    /// The same allowed-district test as EdgeCheck, for callers outside this class.
    /// </summary>
    public static bool ValidTargetPos(Vector3 targetPos)
    {
        District targetDistrict = TileMap.Get().GetDistrict(targetPos);
        return (targetDistrict != District.NONE && ProgressionManager.Get().HasEnteredDistrict(targetDistrict)) || DebugOptions.Get().m_IgnoreCameraLimits;
    }

    /// <summary>
    /// Stateless form of DoWorldEdgeCheck: the caller supplies the previous allowed position. With
    /// no tile map or an allowed target the target passes through unchanged. Otherwise the result
    /// is the previous position or the edge-slid point, computed the same way.
    /// </summary>
    public static void DoWorldEdgeCheckEx(Vector3 previousPos, Vector3 target, out Vector3 validatedPosition)
    {
        if (TileMap.Get() == null || ValidTargetPos(target))
        {
            validatedPosition = target;
            return;
        }

        float pan = 90;
        float dirmod = 1;
        Vector3 deltaPos = target - previousPos;
        validatedPosition = previousPos + (Quaternion.AngleAxis(pan, Vector3.up) * deltaPos);
        if (!ValidTargetPos(validatedPosition))
        {
            dirmod = -1;
        }

        Vector3 outdir = Vector3.zero;
        if (!EdgeCheck(previousPos, deltaPos, pan * dirmod, out outdir))
        {
            validatedPosition = previousPos;
            return;
        }
        validatedPosition = previousPos + Mathf.Clamp01(Vector3.Dot(deltaPos.normalized, outdir.normalized)) * outdir;
    }

    InputControl m_InputControl;

    /// <summary>
    /// Adds key-driven panning to m_target; any held direction key cancels following, and opposite
    /// keys cancel each other out.
    /// </summary>
    void DoArrowKeys(Vector3 fwd, Vector3 right, Vector3 deltaFromTarget1)
    {
        float WantedSpeedScale = 1f;

        // Modifiers multiply together: Ctrl and Shift give 0.1 * 0.3 = 0.03, so 40 units per
        // second becomes 1.2.
        float speed = WASDSpeed();
        if (Input.GetKey(KeyCode.LeftControl))
            speed *= 0.1f;

        if (Input.GetKey(KeyCode.LeftShift))
            speed *= 0.3f;
        if (Input.GetKey(KeyCode.LeftAlt))
            speed *= 0.7f;

        Vector3 m_Moving = Vector3.zero;

        m_InputControl = Manager.GetInputControl();
        if (Manager.ptr.IsLoading() == false)
        {
            if (m_InputControl.GetKeyIgnoreMod("ScrollUp"))
            {
                m_Moving += fwd * mainSpeed * speed;
                m_follow_targets.Clear();
            }
            if (m_InputControl.GetKeyIgnoreMod("ScrollDown"))
            {
                m_Moving -= fwd * mainSpeed * speed;
                m_follow_targets.Clear();
            }
            if (m_InputControl.GetKeyIgnoreMod("ScrollLeft"))
            {
                m_Moving += right * mainSpeed * speed;
                m_follow_targets.Clear();
            }
            if (m_InputControl.GetKeyIgnoreMod("ScrollRight"))
            {
                m_Moving -= right * mainSpeed * speed;
                m_follow_targets.Clear();
            }
        }

        deltaFromTarget1.Normalize();
        // With WantedSpeedScale at 1, this branch leaves the movement unchanged.
        float dot = Vector3.Dot(deltaFromTarget1, m_Moving);
        if (dot > 0)
        {
            m_Moving *= WantedSpeedScale;
        }
        m_target += m_Moving;
    }

    /// <summary>
    /// Uses unscaled time, so key panning keeps its real-time speed when the game's time scale
    /// changes or is zero.
    /// </summary>
    public float WASDSpeed()
    {
        return m_wasd_speed * Time.unscaledDeltaTime;
    }

    public LineRenderer DrawGameLine(Vector3 posa, Vector3 posb, LineRenderer _lineRenderer)
    {
        List<Vector3> lineVerts = new List<Vector3>();
        lineVerts.Add(posa + Vector3.up * 0.1f);
        lineVerts.Add(posb + Vector3.up * 0.1f);

        if (_lineRenderer == null)
        {
            GameObject go = new GameObject();
            go.name = "___navDebugLine";
            go.layer = 1;
            _lineRenderer = go.AddComponent<LineRenderer>();
            _lineRenderer.useWorldSpace = false;
            _lineRenderer.SetColors(Color.white, Color.white);
            _lineRenderer.material = Manager.GetInputControl().m_QueuedGoto;
            _lineRenderer.useLightProbes = false;
            _lineRenderer.receiveShadows = false;
            _lineRenderer.useWorldSpace = true;
        }
        _lineRenderer.SetWidth(Manager.GetInputControl().m_QueueLineWidth, Manager.GetInputControl().m_QueueLineWidth);
        _lineRenderer.material.SetTextureScale("_MainTex", new Vector2(Manager.GetInputControl().m_QueueTextureScaleX, Manager.GetInputControl().m_QueueTextureScaleY));
        _lineRenderer.enabled = true;
        _lineRenderer.SetVertexCount(lineVerts.Count);
        for (int i = 0; i < lineVerts.Count; i++)
        {
            _lineRenderer.SetPosition(i, lineVerts[i]);
        }

        return _lineRenderer;
    }

    /// <summary>
    /// Sets the target height from downward raycasts around m_target onto ground, ground scenery
    /// and camera-helper layers. Rays 0 to 4 keep BoxScale 4 from case 0, starting 100 units above
    /// and reaching 200. Rays 5 to 8 use 2, starting 50 above and reaching 100.
    /// </summary>
    private void DoHeight()
    {
        float lenhalf = 12;
        float h = 0.0f;
        int numOn = 0;
        float rayHeight = 25;
        float BoxScale = 1;
        // The four inner rays run only while m_CameraHeightSmoothing is set, giving 9 samples
        // instead of 5.
        for (int Iter = 0; Iter < (m_CameraHeightSmoothing? 9 : 5); Iter++)
        {
            Ray desiredRay = new Ray(m_target, Vector3.down);
            RaycastHit hit;
            switch (Iter)
            {
                case 0:
                    BoxScale = 4;
                    desiredRay.origin += new Vector3(0.0f, rayHeight * BoxScale, 0.0f);
                    break;
                case 1:
                    desiredRay.origin += new Vector3(lenhalf, rayHeight* BoxScale, lenhalf * 0.5f);
                    break;
                case 2:
                    desiredRay.origin += new Vector3(-lenhalf * 0.5f, rayHeight* BoxScale, lenhalf);
                    break;
                case 3:
                    desiredRay.origin += new Vector3(lenhalf * 0.5f, rayHeight * BoxScale, -lenhalf);
                    break;
                case 4:
                    desiredRay.origin += new Vector3(-lenhalf, rayHeight * BoxScale, -lenhalf * 0.5f);
                    break;
                case 5:
                    BoxScale = 2;
                    desiredRay.origin += new Vector3(lenhalf * 0.5f, rayHeight * BoxScale, -lenhalf * 0.25f);
                    break;
                case 6:
                    BoxScale = 2;
                    desiredRay.origin += new Vector3(lenhalf * 0.25f, rayHeight * BoxScale, lenhalf * 0.5f);
                    break;
                case 7:
                    BoxScale = 2;
                    desiredRay.origin += new Vector3(-lenhalf * 0.25f, rayHeight * BoxScale, -lenhalf * 0.5f);
                    break;
                case 8:
                    BoxScale = 2;
                    desiredRay.origin += new Vector3(-lenhalf * 0.5f, rayHeight * BoxScale, lenhalf* 0.25f);
                    break;
            }
            if (Physics.Raycast(desiredRay, out hit, rayHeight*2*BoxScale, (1 << LayerMaskSafe.NameToLayer("Ground")) | (1 << LayerMaskSafe.NameToLayer("GroundScenery")) | (1 << LayerMaskSafe.NameToLayer("CameraHelper"))))
            {
                VelleZo.DrawLine(desiredRay.origin, desiredRay.origin +  Vector3.down * hit.distance, Color.cyan, DebugLineType.Camera);
                h += hit.point.y;
                ++numOn;
            }
        }

        if (numOn > 0)
        {
            // Blends toward the mean hit height by m_Zoom: hits at 2, 4 and 6 average 4, so at
            // zoom 0.5 a target at 0 rises to 2; at zoom 0 the height is left as is.
            m_target.y = Mathf.Lerp(m_target.y, h / numOn, m_Zoom);
            if (DebugOptions.GetUser().m_ShowNavEdges)
            {
                ShowNavErrors();
            }
        }
    }

    
    protected List<LineRenderer> m_LineRenderers = new List<LineRenderer>();

    /// <summary>
    /// Hides every cached line, then checks an 8 by 8 grid of points from -20 to 15 in steps of 5
    /// around the target. At each point it draws a short segment along the nearest navmesh edge,
    /// reusing renderers by index, so at most 64 are ever created.
    /// </summary>
    private void ShowNavErrors()
    {
        foreach (LineRenderer l in m_LineRenderers)
        {
            if (l != null)
                l.enabled = false;
        }
        int index = 0;
        for (float x = -20; x < 20; x += 5)
        {
            for (float y = -20; y < 20; y += 5)
            {
                NavMeshHit nmh;
                if (NavMesh.FindClosestEdge(m_target + new Vector3(x, 0, y), out nmh, 65535))
                {
                    Vector3 dir;
                    // Rotating the edge normal 90 degrees in the ground plane gives a direction
                    // along the edge; the segment spans twice its length, centred on the edge
                    // point.
                    dir.x = nmh.normal.z;
                    dir.z = -nmh.normal.x;
                    dir.y = 0;
                    // Skips mostly vertical normals whose flat part is too short to show a
                    // direction.
                    if (dir.magnitude > 0.5f)
                    {
                        if (m_LineRenderers.Count <= index)
                            m_LineRenderers.Add(null);
                        m_LineRenderers[index] = DrawGameLine(nmh.position + dir, nmh.position - dir, m_LineRenderers[index]);
                        index++;
                    }
                }
            }
        }
    }

    
    bool m_CameraHeightSmoothing = true;

    /// <summary>
    /// yawRotate and yawDist are indexed by the yawSpread index, so each needs at least as many
    /// entries as yawSpread.
    /// </summary>
    public float[] yawSpread = new float[] {15.0f, 30.0f};
    public float[] yawRotate = new float[] {30.0f, 90.0f};
    public float[] yawDist = new float[]{80.0f, 100.0f};
    public float yawPower = 1.2f;
    public float yawIntensity = 0.1f;
    public float yawBlend = 0.05f;
    public float yawStep = 11;
    float[] m_YawRayResults;

    /// <summary>
    /// Turns the camera away from nearby scenery. Pairs of rays are cast from a fully zoomed-out
    /// camera position, tilted by yawSpread and turned either way by yawRotate about the view axis.
    /// Each ray's accumulator moves toward the closeness of its hit, negative for even rays and
    /// positive for odd ones, and the summed accumulators ease the extra yaw.
    /// </summary>
    private void CalcAutoYaw(float distanceMovedThisFrame)
    {
        if (m_EnableAutoYaw)
        {
            Vector3 camPos = m_target + m_camera_offset_vector * m_camera_max_distance;
            Vector3 castDir = -m_camera_offset_vector;
            Vector3 right = Vector3.Cross(castDir, Vector3.up);

            float outval = 0;
            
            for (int Iter = 0; Iter < yawSpread.Length * 2; Iter++)
            {
                int bigIter = Mathf.FloorToInt(Iter  * 0.5f);
                Vector3 finalDir = castDir;
                float dist = yawDist[bigIter];
                if (Iter % 2 == 0)
                {
                    finalDir = Quaternion.AngleAxis(yawRotate[bigIter], -m_camera_offset_vector) * (Quaternion.AngleAxis(yawSpread[bigIter], right) * castDir);
                }
                else
                {
                    finalDir = Quaternion.AngleAxis(-yawRotate[bigIter], -m_camera_offset_vector) * (Quaternion.AngleAxis(yawSpread[bigIter], right) * castDir);
                }

                RaycastHit sceneryHit;
                if (Physics.Raycast(camPos, finalDir, out sceneryHit, dist, (1 << LayerMaskSafe.NameToLayer("SceneryYawEnabled"))))
                {
                    VelleZo.DrawLine(camPos, sceneryHit.point, Color.yellow, DebugLineType.Camera);

                    float step = yawStep*Time.unscaledDeltaTime;
                    if (Iter % 2 == 0)
                    {
                        // Closeness is (dist - hitDistance)^yawPower: a hit at 70 on an 80-unit
                        // ray gives 10^1.2, about 15.85. The accumulator approaches it by at most
                        // 11 per second, about 0.18 per frame at 60 fps.
                        m_YawRayResults[Iter] += Mathf.Clamp(-Mathf.Pow(dist - sceneryHit.distance, yawPower) - m_YawRayResults[Iter], -step, step);
                    }
                    else
                    {
                        m_YawRayResults[Iter] += Mathf.Clamp(Mathf.Pow(dist - sceneryHit.distance, yawPower) - m_YawRayResults[Iter], -step, step);
                    }
                }
                else
                {
                    // A missed ray lets its accumulator decay by 5% per frame.
                    m_YawRayResults[Iter] *= 0.95f;
                }
            }

            foreach (float f in m_YawRayResults)
            {
                // Each accumulator is truncated to a whole number first, so values between -1 and
                // 1 add nothing.
                int val = (int)f;
                outval += val;
            }

            // A sum of -15 gives a target of -1.5 degrees, approached 5% per frame when still; a
            // frame travel d at time step dt scales that rate by 1 - d * dt.
            m_CameraExtraYaw = Mathf.Lerp(m_CameraExtraYaw, outval * yawIntensity, yawBlend * Mathf.Clamp01(1.0f - distanceMovedThisFrame * Time.unscaledDeltaTime));
        }
        else
        {
            // With auto-yaw disabled, the extra yaw fades by 5% each frame.
            m_CameraExtraYaw *= 0.95f;
        }
    }
    
    float m_ManualYawMaxSpeed = 40.0f;
    float m_ManualYawReturnSpeedMod = 0.35f;
    float m_MaxManualYawAmount = 30.0f;
    public bool m_UseManualYawDampening = true;

    private bool m_UseManualYawMovementReduction { get { return DebugOptions.Get().m_UseManualYawMovementReduction;} }

    public float CameraManualYaw
    {
        get { return m_CameraManualYaw; }
        // Fires ManualYawChanged only when the value actually changes.
        set { if (m_CameraManualYaw != value)
            {
                m_CameraManualYaw = value;
                Utils.SafeInvoke(m_ManualYawChanged);
            }

        }
    }

    protected Action m_ManualYawChanged;

    public Action ManualYawChanged
    {
        get { return m_ManualYawChanged; }
        set { m_ManualYawChanged = value; }
    }

    /// <summary>
    /// Rotates at up to 40 degrees per second. Turning further from centre is damped: at -15 the
    /// rate is 1 - 15/30 = 0.5, or 20 per second, and it reaches zero at 30, which caps damped yaw
    /// at ±30. Released, the yaw returns toward zero.
    /// </summary>
    private void CalcManualYaw(float distanceMovedThisFrame)
    {
        if (Manager.GetInputControl().GetKey("RotateCameraRight"))
        {
            float damping = 1f;
            if (m_CameraManualYaw < 0f && m_UseManualYawDampening)
            {
                damping = 1.0f - Mathf.Clamp01(-m_CameraManualYaw/m_MaxManualYawAmount);
            }
            CameraManualYaw -= Time.unscaledDeltaTime*m_ManualYawMaxSpeed*damping;
        }
        else if (Manager.GetInputControl().GetKey("RotateCameraLeft"))
        {
            float damping = 1f;
            if (m_CameraManualYaw > 0f && m_UseManualYawDampening)
            {
                damping = 1.0f - Mathf.Clamp01(m_CameraManualYaw / m_MaxManualYawAmount);
            }
            CameraManualYaw += Time.unscaledDeltaTime * m_ManualYawMaxSpeed * damping;
        }
        else
        {
            float ratio = m_ManualYawReturnSpeedMod;
            if (m_UseManualYawMovementReduction)
            {
                // With movement reduction on, the yaw returns only while the camera moves: 5 units
                // of travel give a ratio of 0.5, and standing still gives 0.
                ratio = Mathf.Clamp01(distanceMovedThisFrame / 10);
            }
            float cameraManualYawThisFrame = m_CameraManualYaw * Time.unscaledDeltaTime * ratio;
            CameraManualYaw -= cameraManualYawThisFrame;
        }

        // Checked after rotation input, so reset wins even while a rotate key is held.
        if (Manager.GetInputControl().GetKey("ResetCameraYaw"))
        {
            CameraManualYaw = 0f;
        }
    }

    /// <summary>
    /// Keeps the given list itself, so this class's later Clear and RemoveAt calls change the
    /// caller's list.
    /// </summary>
    public void Follow(List<Transform> targets)
    {
        RenderBubble.Get().m_CameraMovedFast = 0.3f;

        m_follow_targets = targets;
    }

    public void RemoveFollow(Transform target = null)
    {
        {
            RenderBubble.Get().m_CameraMovedFast = 0.3f;
            if (target == null)
            {
                m_follow_targets.Clear();
            }
            else
            {
                m_follow_targets.Remove(target);
            }
        }
    }

    /// <summary>
    /// Wraps the single transform in a new list, so the caller's collections are not touched.
    /// </summary>
    public void Follow(Transform t)
    {
        RenderBubble.Get().m_CameraMovedFast = 0.3f;
        List<Transform> lst = new List<Transform>();
        lst.Add(t);
        Follow(lst);
    }

    public Vector3 GetTargetPos()
    {
        return m_target;
    }

    public void SetTargetPos(Vector3 p)
    {
        m_target = p;
    }

    public bool IsFollowing(Transform t)
    {
        return m_follow_targets.Contains(t);
    }

    public float GetZoomAmount()
    {
        return m_Zoom;
    }

    /// <summary>
    /// Changes the elevation of the offset direction, re-aims, and saves the result as the zero-yaw
    /// base, so the change lasts through later frames.
    /// </summary>
    public void OffsetCameraHeight(float dir)
    {
        m_camera_offset_vector += Vector3.up*Time.unscaledDeltaTime*dir;
        m_camera_offset_vector.Normalize();

        transform.position = m_target + m_camera_offset_vector * m_camera_distance;
        transform.LookAt(m_target + Vector3.up * m_DEBUGTargetHeightOffset);
        m_Backup = transform.rotation;
        Debug.Log("CameraHeight: " + m_camera_offset_vector.y);
    }

    /// <summary>
    /// Each call also turns off the yaw damping, which removes the ±30 limit on held rotation.
    /// </summary>
    public void OffsetRotationSpeed(float dir)
    {
        m_ManualYawMaxSpeed += Time.unscaledDeltaTime * dir * 11.0f;
        m_UseManualYawDampening = false;
        Debug.Log("m_ManualYawMaxSpeed: " + m_ManualYawMaxSpeed );
    }

    public void OffsetPanSpeed(float offset)
    {
        m_wasd_speed = Mathf.Max(0, m_wasd_speed + offset);
        Debug.Log("m_wasd_speed: " + m_wasd_speed );
    }

    public void OffsetPanSmooth(float offset)
    {
        m_MoveSmoothAmount = Mathf.Max(0, m_MoveSmoothAmount + offset);
        Debug.Log("m_MoveSmoothAmount: " + m_MoveSmoothAmount);
    }

    /// <summary>
    /// Only the minimum distance moves, by 7 units per unit of input; no check keeps it below the
    /// maximum.
    /// </summary>
    public void OffsetMinZoom(float dif)
    {
        m_camera_min_distance += dif * 7.0f;
        Debug.Log("m_camera_min_distance: " + m_camera_min_distance );
    }

    /// <summary>
    /// Re-aims at a point above the target and stores it as the base rotation, tilting every later
    /// frame by the same amount.
    /// </summary>
    public void OffsetTargetHeight(float dif)
    {
        m_DEBUGTargetHeightOffset += dif * Time.unscaledDeltaTime;

        transform.position = m_target + m_camera_offset_vector * m_camera_distance;
        transform.LookAt(m_target + Vector3.up * m_DEBUGTargetHeightOffset );
        m_Backup = transform.rotation;
       
        Debug.Log("m_DEBUGTargetHeightOffset: " + m_DEBUGTargetHeightOffset);

    }

    /// <summary>
    /// A point counts as visible when its viewport x and y are within 0..1 and it lies in front of
    /// the camera (z &gt; 0).
    /// </summary>
    public static bool Visible(Vector3 position)
    {
        Vector3 pt = main.WorldToViewportPoint(position);
        return pt.x >= 0.0 && pt.x <= 1.0 && pt.y >= 0 && pt.y <= 1 && pt.z > 0;
    }
}
