/*
 * Renders a cloned top-down camera into this object's RawImage and turns pointer input over that
 * rect into map panning, zooming, clicks and hover reports. The clone is made on first access to
 * MapViewCamera and handed to Manager.Destroy in OnDestroy. Its target is a temporary
 * RenderTexture sized to the rect, rebuilt when the rect changes and released on disable. Screen
 * points go through ScreenToWorld into the map camera's world space, and DoRayCast drops a ray
 * straight down from there to find icons. Moves pass through MapCameraPosition so OnCameraMoved
 * fires, and zoom goes through SetZoom so icon scale and OnZoomChangedEvent follow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Scripts.ui.Map
{
    /// <summary>
    /// Handles the dynamic map that acts as a second camera and tracks user input to
    /// scroll around the map view.
    /// </summary>
    public class MapCameraViewUi : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler, IDragHandler, IScrollHandler
    {
        /// <summary>
        /// Dragging with the middle or the left button pans the map, and left is also the selection
        /// button; OnPointerClick tells a click from a drag by ignoring releases away from the
        /// press position.
        /// </summary>
        public const PointerEventData.InputButton MapScrollButton = PointerEventData.InputButton.Middle;
        public const PointerEventData.InputButton MapScrollButton2 = PointerEventData.InputButton.Left;
        public const PointerEventData.InputButton MapSelectionButton = PointerEventData.InputButton.Left;

        /// <summary>
        /// A reference to the map view camera object used to display a top-down.
        /// </summary>
        public Camera m_MapViewCamera;

        /// <summary>
        /// The layer mask applied when raycasting for user clicks on map icons.
        /// </summary>
        public LayerMask m_SelectionMask;

        /// <summary>
        /// Name of layer to assign to map icon colliders
        /// </summary>
        [Tooltip("Name of layer to assign to map icon colliders")]
        public string m_IconLayerName;

        /// <summary>
        /// Button used to receive notification that a particular icon has been clicked,
        /// one is created for each map icon.
        /// </summary>
        [Tooltip("Button used to receive notification that a particular icon has been clicked, one is created for each map icon.")]
        public Button m_ButtonTemplate;

        /// <summary>
        /// Default orthographic camera size
        /// </summary>
        [Tooltip("Default orthographic camera size")]
        public float m_DefaultZoom = 100.0f;

        /// <summary>
        /// Map camera target texture render texture depth.
        /// </summary>
        [Tooltip("Map camera target texture render texture depth.")]
        public int m_RenderTextureDepth = 24;

        /// <summary>
        /// When dragging map view, limit the camera view position to that of the main game cameraz
        /// </summary>
        [Tooltip("When dragging map view, limit the camera view position to that of the main game cameraz")]
        public bool m_LimitToGameCamera;

        /// <summary>
        /// Displays off screen pointers.
        /// </summary>
        [Tooltip("Displays off screen pointers.")]
        public MapPingPointers m_MapPointPointersUi;

        /// <summary>
        /// Display north pointer, angle is set in UIManager.
        /// </summary>
        [Tooltip("Display north pointer, angle is set in UIManager.")]
        public Image m_NorthPointer;

        /// <summary>
        /// Rotate the map camera with the manual yaw controls.
        /// </summary>
        [Tooltip("Rotate the map camera with the manual yaw controls.")]
        public bool m_SyncWithGameCameraYaw;

        /// <summary>
        /// Fetched from this GameObject in Awake; its texture is the map camera's render target,
        /// and Update enables it only while a texture is present.
        /// </summary>
        protected RawImage m_MapViewImage;

        protected RectTransform m_RectTransform;

        /// <summary>
        /// When set, Update re-centres the camera over this transform every frame;
        /// StartTracking(null) stops the following.
        /// </summary>
        protected Transform m_FocusOn;

        /// <summary>
        /// -1 marks that no zoom has been set yet; CurrentZoom then reports the midpoint of the
        /// zoom range.
        /// </summary>
        private float m_CurrentZoom = -1;

        /// <summary>
        /// Orthographic-size limits for Zoom and SetZoom; the rate pair gives the step size at each
        /// end of that range, and Zoom interpolates linearly between them.
        /// </summary>
        protected float m_MinZoomLevel = 10.0f;

        protected float m_MaxZoomLevel = 120.0f;

        protected float m_MinZoomRate = 1.0f;

        protected float m_MaxZoomRate = 10.0f;

        // Camera movement event support
        public event sCamera.OnCameraMovedDelegate OnCameraMoved;

        public float MaxZoomLevel
        {
          get { return m_MaxZoomLevel; }
          set { m_MaxZoomLevel = value; }
        }

        public float MaxZoomRate
        {
          get { return m_MaxZoomRate; }
          set { m_MaxZoomRate = value; }
        }

        public float MinZoomLevel
        {
          get { return m_MinZoomLevel; }
          set { m_MinZoomLevel = value; }
        }

        public float MinZoomRate
        {
          get { return m_MinZoomRate; }
          set { m_MinZoomRate = value; }
        }

        public float CurrentZoom
        {
          get
          {
            // With the default limits and no SetZoom yet, this returns (120 - 10) * 0.5 + 10 = 65.
            if (m_CurrentZoom != -1) return m_CurrentZoom;
            return (m_MaxZoomLevel - m_MinZoomLevel) * 0.5f + m_MinZoomLevel;
          }
        }

        /// <summary>
        /// Wrapper around setting the camera position, to fire off our event handler.
        /// </summary>
        protected Vector3 MapCameraPosition
        {
            get { return MapViewCamera.transform.position; }
            set
            {
                // Unchanged positions are ignored, so OnCameraMoved fires only on real moves;
                // handlers run before the assignment and get the new position while the transform
                // still holds the old one.
                if (MapViewCamera.transform.position == value) return;
                var cameraMoved = OnCameraMoved;
                if (cameraMoved != null) cameraMoved(value);
                MapViewCamera.transform.position = value;
            }
        }

        protected Camera m_MapViewCameraInstance;

        public Camera MapViewCamera
        {
            get
            {
                // Clones the prefab on first access, no later than Awake, and records the clone's
                // starting rotation as the base that UpdateYaw rotates from.
                if (m_MapViewCameraInstance == null)
                {
                    m_MapViewCameraInstance = Instantiate(m_MapViewCamera);
                    m_InitialMapCameraRotation = m_MapViewCameraInstance.transform.rotation;
                    return m_MapViewCameraInstance;
                }

                return m_MapViewCameraInstance;
            }
        }

        public void StartTracking(Transform target)
        {
            m_FocusOn = target;
        }

        private void Awake()
        {
            // Rotates the north pointer by the UI manager's north angle and keeps that angle as a
            // z-axis rotation, the base to which UpdateYaw adds the game camera's yaw.
            m_NorthPointer.transform.Rotate(0, 0, Manager.GetUIManager().m_NorthAngle);
            m_InitialNorthPtrRotation = Quaternion.AngleAxis(Manager.GetUIManager().m_NorthAngle, Vector3.forward);
            MapViewCamera.orthographicSize = m_DefaultZoom;
            MapViewCamera.targetTexture = null;
            m_MapViewImage = GetComponent<RawImage>();
            m_RectTransform = GetComponent<RectTransform>();
        }

        private void SetCameraPos(Vector3 newPos)
        {
            // Takes only x and z from the requested point and keeps the camera's current height,
            // so tracking and panning never change how high the map camera sits.
            MapCameraPosition = new Vector3(newPos.x, MapCameraPosition.y, newPos.z);
        }

        private void Update()
        {
            if (m_FocusOn != null)
            {
                // Remain locked over the same XY point regardless of our height.
                SetCameraPos(m_FocusOn.position);
            }

            // Unity sets hasChanged when the rect is modified, and OnRectTransformChanged clears
            // it, so the texture is rebuilt once per change.
            if (m_RectTransform.hasChanged)
            {
                OnRectTransformChanged();
            }

            this.UpdateMouseOver();

            // Never enable the game object if we don't have a valid texture applied.
            m_MapViewImage.enabled = m_MapViewImage.mainTexture != null;
        }

        protected Quaternion m_InitialMapCameraRotation;
        protected Quaternion m_InitialNorthPtrRotation;

        private void UpdateYaw()
        {
            // Does nothing when the game camera is missing or destroyed. The map camera turns by
            // the negative yaw about its own viewing axis and the north pointer by the positive
            // yaw, so the two turn in opposite directions.
            if (MainGameCamera) {
                MapViewCamera.transform.rotation = m_InitialMapCameraRotation * Quaternion.AngleAxis(-MainGameCamera.CameraManualYaw, Vector3.forward);
                m_NorthPointer.transform.rotation = m_InitialNorthPtrRotation * Quaternion.AngleAxis(MainGameCamera.CameraManualYaw, Vector3.forward);
            }
        }

        /// <summary>
        /// Main game object camera reference
        /// </summary>
        private static sCamera MainGameCamera
        {
            get { return Manager.GetCamera(); }
        }

        /// <summary>
        /// Update the map texture when our rect changes.
        /// </summary>
        private void OnRectTransformChanged()
        {
            // Update world map camera aspect ratio.
            MapViewCamera.SetViewPortAspect(m_RectTransform.GetAspect());
            // The aspect is applied before the texture is rebuilt, and hasChanged is reset
            // afterwards so the next Update does not rebuild again.
            CreateMapViewTexture();
            m_RectTransform.hasChanged = false;
        }

        private void OnDestroy()
        {
            if (m_MapViewCameraInstance != null)
            {
                Manager.Destroy(m_MapViewCameraInstance.gameObject);
            }
        }

        private void OnEnable()
        {
            // Hidden until Update finds a texture on the image.
            m_MapViewImage.enabled = false;

            // Overlay off screen pointers if we are using them
            if (m_MapPointPointersUi != null)
            {
                m_MapPointPointersUi.WorldCamera = MapViewCamera;
            }

            // Add manual yaw callback
            sCamera camera = MainGameCamera;
            // Paired with the -= in OnDisable so repeated enable and disable cycles
            // do not stack handlers.
            camera.ManualYawChanged += OnYawChanged;

            // Enable the map camera before we setup anything.
            MapViewCamera.gameObject.SetActive(true);

            // Setup our map viewing texture.
            CreateMapViewTexture();

            // Set map icon zoom amount.
            UpdateIconZoom();
        }

        private void OnYawChanged()
        {
            // Yaw changes are applied only while syncing is on; the handler stays subscribed
            // either way while this component is enabled.
            if (m_SyncWithGameCameraYaw)
            {
                this.UpdateYaw();
            }
        }

        private void CreateMapViewTexture()
        {
            // Releases any previous texture first, so each rebuild returns the old one to Unity's
            // temporary pool.
            FreeMapViewTexture();

            // Sizes are truncated to whole pixels; a rect 0.9 wide gives width 0, so no texture is
            // created and the camera keeps a null target.
            int textureWidth = (int)m_RectTransform.GetWidth();
            int textureHeight = (int)m_RectTransform.GetHeight();
            if (textureWidth > 0 && textureHeight > 0)
            {
                // The HDR texture uses m_RenderTextureDepth depth bits and is shared with the
                // RawImage, which then shows exactly what the map camera renders.
                MapViewCamera.targetTexture = RenderTexture.GetTemporary(textureWidth, textureHeight, m_RenderTextureDepth, RenderTextureFormat.DefaultHDR);
                m_MapViewImage.texture = MapViewCamera.targetTexture;
            }
        }

        private void OnDisable()
        {
            // While Manager reports the application is quitting, all cleanup is skipped, including
            // removal of the yaw handler.
            if (Manager.ApplicationQuitting)
                return;

            FreeMapViewTexture();
            MapViewCamera.gameObject.SetActive(false);

            // Remove manual yaw callback
            sCamera camera = MainGameCamera;
            camera.ManualYawChanged -= OnYawChanged;
        }

        private void FreeMapViewTexture()
        {
            if (MapViewCamera.targetTexture != null)
            {
                // Nulling the target after ReleaseTemporary makes repeat calls do nothing.
                RenderTexture.ReleaseTemporary(MapViewCamera.targetTexture);
                MapViewCamera.targetTexture = null;
            }
        }

        public void SyncMapCameraToGameCamera()
        {
            // Moves the map over the game camera's target at the current height and re-applies
            // CurrentZoom, which also refreshes icon scale and raises OnZoomChangedEvent.
            SetCameraPos(MainGameCamera.m_target);
            SetZoom(CurrentZoom);
        }

        public void SyncGameCameraToMapCamera()
        {
            Vector3 tryPosition = MapCameraPosition;
            // GetMaxGroundPoint may adjust the point's y in place; when it reports failure the
            // height falls back to 0 before the point becomes the game camera's target.
            if (!SrUtils.GetMaxGroundPoint(ref tryPosition))
            {
                tryPosition.y = 0.0f;
            }

            sCamera gameCamera = Manager.GetCamera();
            gameCamera.RemoveFollow(null);
            gameCamera.m_target = tryPosition;
        }

        public void Zoom(float delta)
        {
            // Step size grows linearly with the current size, from m_MinZoomRate at the smallest
            // size to m_MaxZoomRate at the largest. With defaults and size 65: (65 - 10) / 110 * 9
            // + 1 = 5.5, so a positive delta gives max(59.5, 10) = 59.5 and a negative one
            // min(70.5, 120) = 70.5.
            var stepsize = (MapViewCamera.orthographicSize - m_MinZoomLevel)/(m_MaxZoomLevel - m_MinZoomLevel)*(m_MaxZoomRate - m_MinZoomRate) + m_MinZoomRate;
            if (delta > 0)
            {
                stepsize = Math.Max(MapViewCamera.orthographicSize - stepsize, m_MinZoomLevel);
            }
            else if (delta < 0)
            {
                stepsize = Math.Min(MapViewCamera.orthographicSize + stepsize, m_MaxZoomLevel);
            }
            else
            {
                // A zero delta changes nothing and raises no events.
                return;
            }

            SetZoom(stepsize);
        }

        public void OnScroll(PointerEventData eventData)
        {
            // Only vertical scroll is used; scrolling up (positive y) shrinks the orthographic
            // size, which zooms in.
            this.Zoom(eventData.scrollDelta.y);
        }

        private void SetZoom(float z)
        {
            m_CurrentZoom = z;
            // m_CurrentZoom stores z as given, the camera size is clamped into the zoom limits,
            // and icon scale follows CurrentZoom.
            MapViewCamera.orthographicSize = Mathf.Clamp(z, m_MinZoomLevel, m_MaxZoomLevel);
            UpdateIconZoom();
            var zoomChangedEvent = OnZoomChangedEvent;
            if (zoomChangedEvent != null)
            {
                zoomChangedEvent();
            }
        }

        private void UpdateIconZoom()
        {
            // Passes the reciprocal of the zoom, so the default midpoint of 65 gives about 0.0154
            // and smaller sizes give larger values.
            DmMap.SetZoom(1.0f/CurrentZoom);
        }

        public delegate void OnZoomChangedDelegate();
        public event OnZoomChangedDelegate OnZoomChangedEvent;

        public void OnDrag(PointerEventData eventData)
        {
            if (eventData.button != MapScrollButton && eventData.button != MapScrollButton2)
            {
                return;
            }
            // World-space distance the pointer covered in this event, found by mapping both the
            // current and the previous screen position; subtracting it moves the camera so the
            // ground under the pointer follows it.
            Vector3 worldDelta = ScreenToWorld(eventData.position, eventData.pressEventCamera) - ScreenToWorld(eventData.position - eventData.delta, eventData.pressEventCamera);
            if(m_LimitToGameCamera) {
                // With m_LimitToGameCamera set, the proposed position goes through
                // sCamera.DoWorldEdgeCheckEx and the position it returns is used instead.
                Vector3 cameraCheck = MapViewCamera.transform.position - worldDelta;

                Vector3 newPos;
                sCamera.DoWorldEdgeCheckEx(MapViewCamera.transform.position, cameraCheck, out newPos);
                SetCameraPos(newPos);
            }
            else SetCameraPos(MapCameraPosition - worldDelta);
        }

        public Vector3 ScreenToWorld(Vector2 screenPoint, Camera pointCamera)
        {
            Vector2 localPoint;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(m_RectTransform, screenPoint, pointCamera, out localPoint);
            // Rect.PointToNormalized clamps to 0..1 across the rect, so points outside the rect
            // map to its edges.
            Vector2 normalizedPoint = Rect.PointToNormalized(m_RectTransform.rect, localPoint);
            
            // The Vector2 becomes a viewport point with z 0, so the result lies in the camera's
            // own plane.
            return MapViewCamera.ViewportToWorldPoint(normalizedPoint);
        }

        public DMMap DmMap
        {
            get { return Manager.GetMiniMap(); }
        }

        public RaycastHit[] DoRayCast(Vector2 position, Camera eventCamera)
        {
            Vector3 worldSpace = ScreenToWorld(position, eventCamera);
            Ray ray = new Ray(worldSpace, Vector3.down);
            // RaycastAll returns hits in no set order, so they are sorted nearest first; the ray
            // runs down from the camera plane without limit, filtered by m_SelectionMask.
            return Physics.RaycastAll(ray, Mathf.Infinity, m_SelectionMask).OrderBy(h => h.distance).ToArray();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // A pointer that moved between press and release counts as a drag, not a click, so no
            // event is raised.
            if (eventData.pressPosition != eventData.position) return;
            var rayHits = DoRayCast(eventData.position, eventData.pressEventCamera);
            var WorldClickedEvent = MapClickedEvent;
            if (rayHits.Length > 0 && WorldClickedEvent != null)
            {
                WorldClickedEvent(this, new MapViewClickEventArgs() { Button = eventData.button, MousePosition = eventData.position, Hits = rayHits });
            }
        }

        public event EventHandler<MapViewClickEventArgs> MapClickedEvent;

        public event EventHandler<MapViewClickEventArgs> MouseMoveEvent;

        /// <summary>
        /// Camera of the pointer that entered the map; it is null while the pointer is outside,
        /// which switches off the per-frame hover raycasts.
        /// </summary>
        private Camera m_MouseOverCamera;

        private void UpdateMouseOver()
        {
            if (m_MouseOverCamera == null) return;

            RaycastHit[] rayHits = this.DoRayCast(Input.mousePosition, m_MouseOverCamera);
            var mouseMove = MouseMoveEvent;
            if (mouseMove != null)
            {
                // Raised every frame while hovering, even with no hits; Button is always Left
                // here.
                mouseMove(this, new MapViewClickEventArgs() { Button = PointerEventData.InputButton.Left, MousePosition = Input.mousePosition, Hits = rayHits });
            }
        }

        public void CenterOverAgent(GameObject agentIdObject)
        {
            if (agentIdObject == null) return;
            // A null object, or one without an IAgentClass component, leaves the camera where it
            // is.
            var agentClass = agentIdObject.FindComponentAs<IAgentClass>();
            if (agentClass != null)
            {
                this.CenterOverAgent(AgentAI.GetAgent(agentClass.GetAgentClass()));
            }
        }

        public void CenterOverAgent(AgentAI agentAi)
        {
            if (agentAi == null)
            {
                return;
            }
            SetCameraPos(agentAi.GetPosition());
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            m_MouseOverCamera = eventData.enterEventCamera;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            // Clearing the camera stops UpdateMouseOver, and the final event below carries an
            // empty hit array so listeners see nothing under the pointer.
            m_MouseOverCamera = null;

            // Ensure that we send an update when exiting the map.
            var mouseMove = MouseMoveEvent;
            if (mouseMove != null)
                mouseMove(this, new MapViewClickEventArgs() { Button = PointerEventData.InputButton.Left, MousePosition = Input.mousePosition, Hits = new RaycastHit[0] });
        }
    }
}
