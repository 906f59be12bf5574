using UnityEngine;

public class UIFollower : MonoBehaviour
{
    private Transform target;

    protected Vector3 m_ScreenSpaceOffset;
    protected Vector3 m_WorldSpaceOffset;
    /// <summary>
    /// Set by FollowObject; true when the follower itself sits under a Canvas, which sends
    /// FollowTarget down the UI branch.
    /// </summary>
    private bool m_TrackerIsUiElement;
    private bool m_TargetIsUiElement;
    /// <summary>
    /// Captured on every enable and written back each frame, so a UI follower keeps its own depth
    /// instead of taking the projected one.
    /// </summary>
    protected float m_OriginalLocalZ;
    protected Vector3 m_UiPosition = new Vector3();

    protected Camera UiCamera { get { return Manager.GetUIManager().UiCanvasManager.Camera; } }
    protected Camera WorldCamera { get { return sCamera.main; } }

    /// <summary>
    /// With no target, TargetPosition is Vector3.zero, so the follower tracks the world origin plus
    /// both offsets.
    /// </summary>
    public void FollowObject(Vector2 screenSpaceOffset = new Vector2(), Vector3 worldSpaceOffset = new Vector3())
    {
        FollowObject((Transform)null, screenSpaceOffset, worldSpaceOffset);
    }

    public virtual void FollowObject(Transform followerTarget, Vector2 screenSpaceOffset = new Vector2(), Vector3 worldSpaceOffset = new Vector3())
    {
        // A target under any Canvas is projected with UiCamera; all others use WorldCamera.
        m_TargetIsUiElement = followerTarget != null && followerTarget.GetComponentInParent<Canvas>() != null;
        m_TrackerIsUiElement = GetComponentInParent<Canvas>() != null;
        m_ScreenSpaceOffset = new Vector3(screenSpaceOffset.x, screenSpaceOffset.y, 0);
        m_WorldSpaceOffset = worldSpaceOffset;

        // Activating here runs OnEnable, which positions the follower once straight away.
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }

        target = followerTarget;
    }

    public void FollowObject(GameObject gameObject, Vector2 screenSpaceOffset = new Vector2(), Vector3 worldSpaceOffset = new Vector3())
    {
        FollowObject(gameObject.transform, screenSpaceOffset, worldSpaceOffset);
    }

    protected virtual void TrackerOnEnable()
    {
        m_OriginalLocalZ = transform.localPosition.z;
        FollowTarget();
    }

    protected virtual void TrackerOnDisable() { }

    void OnEnable()
    {
        TrackerOnEnable();
    }

    void OnDisable()
    {
        TrackerOnDisable();
    }

    private Vector3 TargetPosition
    {
        get { return target == null ? Vector3.zero : target.position; }
    }

    /// <summary>
    /// Example: a target projecting to (400, 300, 10) with a screen offset of (20, -5) gives (420,
    /// 295, 10); the offset never changes z.
    /// </summary>
    private Vector3 TargetPositionScreenSpace
    {
        get
        {
            return (m_TargetIsUiElement ? UiCamera : WorldCamera)
                .WorldToScreenPoint(TargetPosition + m_WorldSpaceOffset)

                + m_ScreenSpaceOffset;
        }
    }

    /// <summary>
    /// Returns true only when the follower's world position changed on this call.
    /// </summary>
    protected virtual bool FollowTarget()
    {
        var originalPosition = transform.position;
        m_UiPosition = TargetPositionScreenSpace;
        if (m_TrackerIsUiElement)
        {
            m_UiPosition = UiCamera.ScreenToWorldPoint(m_UiPosition);
            transform.position = m_UiPosition;
            // Assigning the world position first lets Unity compute local x/y in the parent's
            // space; z is then restored from m_OriginalLocalZ.
            m_UiPosition.x = transform.localPosition.x;
            m_UiPosition.y = transform.localPosition.y;
            m_UiPosition.z = m_OriginalLocalZ;
            transform.localPosition = m_UiPosition;
            return originalPosition != transform.position;
        }

        // If this returns null, the raw screen coordinates are used as the world position.
        if (Manager.GetCameraUI() != null)
        {
            m_UiPosition = Manager.GetCameraUI().ScreenToWorldPoint(m_UiPosition);
        }

        transform.position = m_UiPosition;
        return originalPosition != transform.position;
    }

    protected virtual void Update()
    {
        FollowTarget();
    }

    /// <summary>
    /// Target and offsets are kept, so reactivating resumes following.
    /// </summary>
    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
