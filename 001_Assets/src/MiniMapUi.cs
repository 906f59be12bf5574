/*
 * Sets up a map camera view from inspector zoom limits and rates at startup, syncs it to the game
 * camera and makes it track the camera's focus. The location text follows the game camera's world
 * position, fed by camera-move events while enabled and by the camera target after a save finishes
 * loading. Zoom buttons send a signed step to the view, and a double click toggles the map during
 * a game.
 */
using Assets.Scripts.ui.Map;
using UnityEngine;

public class MiniMapUi : MonoBehaviour
{
    public MapCameraViewUi m_MapCameraView;

    [Tooltip("Displays the location text")]
    public LocationTextUi m_LocationTextUi;

    [Tooltip("How much to zoom per click")]
    public float m_ZoomPerClick = 2.0f;

    [Tooltip("Minimum orthographic camera size(closest)")]
    public float m_MinZoomLevel = 10.0f;

    [Tooltip("Maximum orthographic camera size(furthest)")]
    public float m_MaxZoomLevel = 120.0f;

    [Tooltip("Minimum rate at which camera will zoom, takes effect when current zoom level is at minimum")]
    public float m_MinZoomRate = 1.0f;

    [Tooltip("Maximum rate at which camera will zoom, takes effect when current zoom level is at maximum")]
    public float m_MaxZoomRate = 10f;

    public MapCameraViewUi MapCameraViewUi
    {
        get { return m_MapCameraView; }
    }

    public LocationTextUi LocationText
    {
        get { return m_LocationTextUi; }        
    }

    private void Awake()
    {
        // The limits and rates are copied into the view before the sync and tracking calls below
        // run.
        MapCameraViewUi.MaxZoomLevel = m_MaxZoomLevel;
        MapCameraViewUi.MinZoomLevel = m_MinZoomLevel;
        MapCameraViewUi.MaxZoomRate = m_MaxZoomRate;
        MapCameraViewUi.MinZoomRate = m_MinZoomRate;

        SaveGame.OnLoadComplete += OnLoadGameComplete;

        // setup the map camera by syncing it to the game camera
        m_MapCameraView.SyncMapCameraToGameCamera();
        m_MapCameraView.StartTracking(Manager.GetCamera().m_Focus);
    }

    private void OnEnable()
    {
        // The subscription follows the enabled state, so Show(false) or Hide stops the text from
        // following the camera until it is shown again.
        Manager.GetCamera().OnCameraMoved += OnCameraMoved;

    }

    private void OnDisable()
    {
        // The camera is not looked up while the application is quitting.
        if(!Manager.ApplicationQuitting)
            Manager.GetCamera().OnCameraMoved -= OnCameraMoved;
    }

    private void OnCameraMoved(Vector3 worldpos)
    {
        LocationText.CameraWorldPos = worldpos;
    }

    // Called when dbl left click
    public void OnLeftDoubleClick()
    { 
        // Outside a game in progress the double click does nothing.
        if (Manager.ptr.GameInProgress)
        {
            Manager.GetUIManager().ToggleMap();
        }       
    }

    public void ZoomIn()
    {
        m_MapCameraView.Zoom(m_ZoomPerClick);
    }

    public void ZoomOut()
    {
        // The same step is sent negated, so with the default m_ZoomPerClick of 2 the view receives
        // -2.
        m_MapCameraView.Zoom(-m_ZoomPerClick);
    }

    public void Show(bool show = true)
    {
        gameObject.SetActive(show);
    }

    public bool IsVisible()
    {
        return gameObject.activeSelf;
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// The text is refreshed from the camera target, so it updates after a load even if no move
    /// event fires.
    /// </summary>
    public void OnLoadGameComplete()
    {
        // update location text
        LocationText.CameraWorldPos = Manager.GetCamera().m_target; 
    }
}
