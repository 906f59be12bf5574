/*
 * Grows or shrinks localScale from the scale read in Awake to m_TargetScale over m_ScaleTime,
 * interpolating with Vector3.Slerp. ScaleAndDisable stamps the start time and enables the
 * component, and each Update turns the elapsed time into a blend. When a non-looping scale ends,
 * the component calls IScalerComplete.OnScaleComplete, or without it disables the game object or
 * itself. Awake also picks the sprites or a CanvasGroup the way UiFader does, adding a CanvasGroup
 * if missing.
 */
using UnityEngine;


public class UiScaler : MonoBehaviour
{
    public bool m_UseUnscaledTime = false;

    Vector3 m_StartScale = Vector3.zero;
    public Vector3 m_TargetScale = Vector3.one;

    [Tooltip("Auto begin Scale, when object is enabled.")]
    public bool m_AutoStart = false;
    /// <summary>
    /// Ensures the start scale is read only once, even if Awake runs again.
    /// </summary>
    bool m_StartScaleSet = false;
    public bool m_Loop = false;

    private IScalerComplete m_IScalerComplete;

    private SpriteRenderer[] m_Sprites = null;

    protected CanvasGroup m_CanvasGroup = null;

    public IScalerComplete IScalerComplete { get { return m_IScalerComplete; } set { m_IScalerComplete = value; } }

    public float m_ScaleTime = 1;
	
	public float ScaleTime { get { return m_ScaleTime; } set { m_ScaleTime = value; } }
	public bool UseUnscaledTime { get { return m_UseUnscaledTime; } set { m_UseUnscaledTime = value; } }

    [Tooltip("When Scale completes disable the attached game object, otherwise only the component is disabled.")]
    public bool m_AutoDisableGameObject = true;

    float m_BeginScaleTime = -1;

    void Awake()
    {
        if (m_StartScaleSet == false)
        {
            m_StartScale = transform.localScale;
            m_StartScaleSet = true;
        }

        m_Sprites = gameObject.GetComponentsInChildren<SpriteRenderer>(true);

        if (m_Sprites != null && m_Sprites.Length > 0)
        {
            m_CanvasGroup = null;
        }
        else
        {
            m_CanvasGroup = gameObject.GetComponent<CanvasGroup>();
            if (m_CanvasGroup == null)
            {
                m_CanvasGroup = gameObject.AddComponent<CanvasGroup>();
            }
        }
    }

    float GetCurrentTime()
    {
        return m_UseUnscaledTime ? Time.unscaledTime : Time.time;
    }

    public void ScaleAndDisable()
    {
        m_BeginScaleTime = GetCurrentTime();
        enabled = true;
    }

    void UpdateScaleAndDisable()
    {
        float total = (GetCurrentTime() - m_BeginScaleTime);
        // Example: scale time 2 and 0.5 s elapsed give a blend of 0.25. With m_Loop, 2.5 s also
        // wraps to 0.25.
        float blend = (total) / m_ScaleTime;

        if (m_Loop)
        {
            blend %= 1.0f;
        }
        else
        {
            blend = Mathf.Clamp01(blend);
        }

        SetScale(blend);

        // The strict comparison fires on the first frame after ScaleTime has passed, when the
        // blend is already clamped to 1.
        if (GetCurrentTime() - m_BeginScaleTime > m_ScaleTime)
        {
            if (m_Loop == false)
            {
                if (m_IScalerComplete != null)
                {
                    m_IScalerComplete.OnScaleComplete();
                }
                else
                {
                    if (m_AutoDisableGameObject)
                    {
                        gameObject.SetActive(false);
                    }
                    else
                    {
                        enabled = false;
                    }
                }

                enabled = false;
            }
        }
    }

    public void SetScale(float blend)
    {
        // Slerp blends the vector directions spherically and the lengths linearly, so the midway
        // scales differ from a straight Lerp when start and target point different ways.
        transform.localScale = Vector3.Slerp(m_StartScale, m_TargetScale, blend);
    }

    public void Reset()
    {
        // Jumps to the target scale, not the start scale, and stops updates.
        SetScale(1);
        enabled = false;
    }

    void OnEnable()
    {
        if (m_AutoStart)
        {
            ScaleAndDisable();
        }
    }

    void Update()
    {
        UpdateScaleAndDisable();
    }
}
