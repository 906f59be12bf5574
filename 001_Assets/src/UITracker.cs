/*
 * Keeps a UI element at the screen point of a target transform, plus a world offset and a screen
 * offset. SetTarget supplies the target and the offsets. Show opens a 5-second window in which
 * Update repositions the element. Once the target is null or destroyed, Update destroys this game
 * object through Manager.
 */
using UnityEngine;

public class UITracker : MonoBehaviour, IVisibility
{
    protected Transform m_Target;

    private Vector3 m_3DOffset = Vector3.zero;
    private Vector2 m_2DOffset = Vector2.zero;

    /// <summary>
    /// Added to the y screen offset in UpdatePos.
    /// </summary>
    protected float m_HACK_iconOffset;

    private bool __IsAlive = true;

    /// <summary>
    /// Setting this to false calls Hide, and Show does nothing while it is false.
    /// </summary>
    public bool m_IsAlive
    {
        get { return __IsAlive; }
        set
        {
            __IsAlive = value;
            if (false == __IsAlive)
            {
                Hide();
            }
        }
    }

    void Start()
    {
    }

    #region IVisibility
    public void IOnBecameInvisible()
    {
    }

    public void IOnBecameVisible()
    {
    }
    #endregion

    public virtual void SetTarget(Transform target, Vector3 worldOffset, Vector2 screenOffset)
    {
        m_Target = target;
        m_3DOffset = worldOffset;
        m_2DOffset = screenOffset;
    }

    private float m_FadeTimer;

    public void Show()
    {
        if (m_IsAlive)
        {
            // Update counts this down by deltaTime and moves the element only while it is above
            // zero.
            m_FadeTimer = 5;
        }
    }

    public void Hide()
    {
    }

    public void Update()
    {
        if (m_Target == null)
        {
            // Unity's null comparison also matches a destroyed target, so this cleanup runs when
            // the tracked object goes away.
            Manager.Destroy(gameObject);
            return;
        }

        if (m_FadeTimer > 0)
        {
            m_FadeTimer -= Time.deltaTime;

            UpdatePos();
        }
    }

    private void UpdatePos()
    {
        transform.localPosition = sCamera.main.WorldToScreenPoint(m_Target.position + m_3DOffset)
                   + new Vector3(m_2DOffset.x, m_2DOffset.y + m_HACK_iconOffset, 0);
    }
}
