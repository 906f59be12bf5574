using System;
using UnityEngine;

/// <summary>
/// Tracker that follows an entity, on the sprite canvas in the world or on the UI canvas at the
/// entity's screen point: its icon, activity timer and status bars. It fades out and disables itself.
/// </summary>
public class EntityTrackerUi : MonoBehaviour
{
    [Tooltip("Fades the tracker out and then disables it")]
    public UiFader m_Fader;

    public TrackerIconUi m_TrackerIcon;
    public ActivityTimerUi m_ActivityTimer;
    public ActivityTimerUiSprite m_ActivityTimerSprite;
    public StatusBarUi[] m_StatusBars;

    /// <summary>
    /// Raised with true when the tracker is enabled and false when it is disabled.
    /// </summary>
    public event Action<bool> OnTrackerEnabled;

    protected Transform m_Target;
    protected Vector2 m_ScreenOffset;
    protected Vector3 m_WorldOffset;

    // Without any CanvasRenderer the tracker is made of sprites and lives in the world.
    protected bool OnSpriteCanvas
    {
        get { return GetComponentInChildren<CanvasRenderer>(true) == null; }
    }

    public void SetTarget(Transform target, Vector2 screenOffset, Vector3 worldOffset)
    {
        m_Target = target;
        m_ScreenOffset = screenOffset;
        m_WorldOffset = worldOffset;

        if (m_TrackerIcon != null)
            m_TrackerIcon.Target = target;
        if (m_ActivityTimer != null)
            m_ActivityTimer.Target = target;
        if (m_ActivityTimerSprite != null)
            m_ActivityTimerSprite.Target = target;
        foreach (StatusBarUi statusBar in m_StatusBars)
            statusBar.Target = target;

        UpdatePosition();
    }

    public void EnableTracker(bool trackerEnabled, bool fade)
    {
        if (trackerEnabled)
            Show();
        else if (fade)
            FadeAndDisable();
        else
            gameObject.SetActive(false);
    }

    /// <summary>
    /// Shows at full alpha, stopping a fade under way.
    /// </summary>
    public void Show()
    {
        gameObject.SetActive(true);
        if (m_Fader != null)
            m_Fader.Reset();
        DirtyUpdate();
    }

    public void FadeAndDisable()
    {
        if (m_Fader != null)
            m_Fader.FadeAndDisable();
        else
            gameObject.SetActive(false);
    }

    public bool TrackerFading()
    {
        return m_Fader != null && m_Fader.enabled && gameObject.activeSelf;
    }

    /// <summary>
    /// Refreshes everything the tracker shows.
    /// </summary>
    public void DirtyUpdate()
    {
        if (m_TrackerIcon != null)
            m_TrackerIcon.UpdateIcon();
        if (m_ActivityTimer != null)
            m_ActivityTimer.UpdateUi();
        if (m_ActivityTimerSprite != null)
            m_ActivityTimerSprite.UpdateUi();
        foreach (StatusBarUi statusBar in m_StatusBars)
            statusBar.UpdateStatusBar(false);
    }

    void OnEnable()
    {
        if (OnTrackerEnabled != null)
            OnTrackerEnabled(true);
    }

    void OnDisable()
    {
        if (OnTrackerEnabled != null)
            OnTrackerEnabled(false);
    }

    void LateUpdate()
    {
        UpdatePosition();
    }

    private void UpdatePosition()
    {
        if (m_Target == null)
            return;

        Vector3 worldPosition = m_Target.position + m_WorldOffset;
        if (OnSpriteCanvas)
        {
            transform.position = worldPosition;
        }
        else
        {
            Camera camera = Camera.main;
            if (camera != null)
                transform.position = camera.WorldToScreenPoint(worldPosition) + (Vector3)m_ScreenOffset;
        }
    }
}
