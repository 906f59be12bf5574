/*
 * Holds scene references to the map panel's widgets and exposes them through read-only properties
 * for MapPanelUi. In Awake it copies its inspector zoom limits and zoom rates to the map camera
 * view.
 */
using Assets.Scripts.ui.Map;
using UnityEngine;

public class MissionMapUi : MonoBehaviour
{
    [Tooltip("Displays selected object info")]
    public UiPrefabContainer m_MapEntityInfoPanelContainer;
    public MapCameraViewUi m_MapCameraViewUi;
    public PrefabToggle m_SetCustomPingToggle;
    public PrefabButton m_ClearAllPingsButton;
    public PrefabButton m_ShowLegend;
    public RectTransform m_MapLegend;


    [Tooltip("Displays the location text")]
    public LocationTextUi m_LocationText;


    /// <summary>
    /// Zoom limits are orthographic sizes, so a smaller value is closer; the defaults give a range
    /// from 10 to 120.
    /// </summary>
    [Tooltip("Minimum orthographic camera size(closest)")]
    public float m_MinZoomLevel = 10.0f;

    [Tooltip("Maximum orthographic camera size(furthest)")]
    public float m_MaxZoomLevel = 120.0f;

    /// <summary>
    /// The zoom rate scales between this minimum and m_MaxZoomRate across the zoom range, per the
    /// field tooltips, so by default zooming goes faster when the view is further out.
    /// </summary>
    [Tooltip("Minimum rate at which camera will zoom, takes effect when current zoom level is at minimum")]
    public float m_MinZoomRate = 1.0f;

    [Tooltip("Maximum rate at which camera will zoom, takes effect when current zoom level is at maximum")]
    public float m_MaxZoomRate = 10.0f;

    public PrefabButton ClearAllPingsButton
    {
        get { return m_ClearAllPingsButton; }
    }

    public MapCameraViewUi MapCameraViewUi
    {
        get { return m_MapCameraViewUi; }
    }

    public UiPrefabContainer MapEntityInfoPanelContainer
    {
        get { return m_MapEntityInfoPanelContainer; }
    }

    public RectTransform MapLegend
    {
        get { return m_MapLegend; }
    }

    public PrefabToggle SetCustomPingToggle
    {
        get { return m_SetCustomPingToggle; }
    }

    public PrefabButton ShowLegend
    {
        get { return m_ShowLegend; }
    }

    public LocationTextUi LocationText
    {
        get { return m_LocationText; }
    }

    /// <summary>
    /// Copies the values once on wake; changing these fields afterwards does not reach the camera
    /// view.
    /// </summary>
    public void Awake()
    {
        MapCameraViewUi.MaxZoomLevel = m_MaxZoomLevel;
        MapCameraViewUi.MinZoomLevel = m_MinZoomLevel;
        MapCameraViewUi.MaxZoomRate = m_MaxZoomRate;
        MapCameraViewUi.MinZoomRate = m_MinZoomRate;
    }
}
