/*
 * Fades alpha between 0 and 1 after a pre-fade delay. The target is a CanvasGroup, or, when child
 * SpriteRenderers exist, those sprites plus child Images if m_UseImages is set. FadeAndDisable
 * sets the starting alpha, stamps the time and enables the component. Each Update then turns the
 * elapsed time into an alpha. When a non-looping fade ends, the component invokes FadeComplete, or
 * without it disables the game object or itself. Awake chooses the target and applies the stored
 * alpha.
 */
using UnityEngine;

using System;
using UnityEngine.UI;

public class UiFader : MonoBehaviour
{
    public bool m_UseUnscaledTime = false;

    [Tooltip("Auto begin fade, when object is enabled.")]
    public bool m_AutoStart = false;
    public bool m_Loop = false;
    [Tooltip("If true fade in, otherwise fade out.")]
    public bool m_FadeIn = false;

    private Action m_IFadeComplete;

    private SpriteRenderer[] m_Sprites = null;

    public bool m_UseImages = false;

    private Image[] m_Images;

    /// <summary>
    /// Found on first access, inactive children included, and cached. Sprites added later are not
    /// picked up.
    /// </summary>
    public SpriteRenderer[] Sprites { get { if (m_Sprites == null) { m_Sprites = gameObject.GetComponentsInChildren<SpriteRenderer>(true); } return m_Sprites; } }

    protected CanvasGroup m_CanvasGroup = null;

    public Action FadeComplete { get { return m_IFadeComplete; } set { m_IFadeComplete = value; } }

    public float m_FadeTime = 1;
    public float m_PreFadeTime = 3;

    public float FadeTime { get { return m_FadeTime; } set { m_FadeTime = value; } }
    public float PreFadeTime { get { return m_PreFadeTime; } set { m_PreFadeTime = value; } }
	public bool UseUnscaledTime { get { return m_UseUnscaledTime; } set { m_UseUnscaledTime = value; } }

    [Tooltip("When fade completes disable the attached game object, otherwise only the component is disabled.")]
    public bool m_AutoDisableGameObject = true;

    /// <summary>
    /// Remains -1 until FadeAndDisable stamps a time.
    /// </summary>
    float m_BeginFadeTime = -1;

    /// <summary>
    /// Holds the last alpha set. Awake reapplies it, which is 1 unless SetAlpha ran earlier.
    /// </summary>
    protected float m_Alpha = 1;

    void Awake()
    {
        m_Images = gameObject.GetComponentsInChildren<Image>(true);

        // With sprites, m_CanvasGroup stays null, and that sends SetAlpha down the sprite path.
        if (Sprites != null && Sprites.Length > 0)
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

        SetAlpha(m_Alpha);
    }

    float GetCurrentTime()
    {
        return m_UseUnscaledTime ? Time.unscaledTime : Time.time;
    }

    public void FadeAndDisable()
    {
        if (m_FadeIn)
        {
            SetAlpha(0);
        }
        else
        {
            SetAlpha(1);
        }

        m_BeginFadeTime = GetCurrentTime();
        enabled = true;
    }

    void UpdateFadeAndDisable()
    {
        // Negative during the pre-fade delay. For a non-looping fade, clamping then holds the
        // blend at 0, so alpha stays at its start value.
        float time = GetCurrentTime() - m_PreFadeTime - m_BeginFadeTime;

        float blend = (time) / m_FadeTime;

        if (m_Loop)
        {
            blend %= 1.0f;
        }
        else
        {
            blend = Mathf.Clamp01(blend);
        }

        // Example: pre-fade 3, fade 1, 3.5 s after the fade starts: blend 0.5, total 3.5, alpha 1 -
        // (3.5-3)/1 = 0.5.
        float total = m_PreFadeTime + blend * m_FadeTime;

        // Reduces to 1 - blend. A zero fade time holds alpha at 1, or at 0 after the fade-in flip.
        float alpha = (m_FadeTime != 0) ? (1 - (total - m_PreFadeTime) / m_FadeTime) : 1;

        if (m_FadeIn)
        {
            // Example: blend 0.25 gives a fade-out alpha of 0.75, and a fade-in alpha of 0.25.
            alpha = 1 - alpha;
        }

        SetAlpha(alpha);

        // With m_Loop the blend stays below 1, so this test is met only by a non-looping fade
        // clamped to 1.
        if (total >= (m_FadeTime + m_PreFadeTime))
        {
            if (m_Loop == false)
            {
                if (m_IFadeComplete != null)
                {
                    // A callback replaces the automatic disabling of the game object, but the
                    // component still disables itself just below.
                    m_IFadeComplete();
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

    public void SetAlpha(float alpha)
    {
        m_Alpha = alpha;

        if (m_CanvasGroup != null)
        {
            m_CanvasGroup.alpha = alpha;
        }
        else
        {
            for (int i = 0; i < Sprites.Length; ++i)
            {
                Color c = Sprites[i].color;
                c.a = alpha;
                Sprites[i].color = c;
            }

            // Images are only touched when there is no CanvasGroup, that is, when child sprites
            // were found.
            if (m_UseImages)
            {
                foreach (var img in m_Images)
                {
                    Color c = img.color;
                    c.a = alpha;
                    img.color = c;
                }
            }
        }
    }

    public void Reset()
    {
        // Jumps to the start alpha of the chosen direction and stops updates. Unity's editor also
        // calls a method named Reset when the component is reset.
        SetAlpha(m_FadeIn == false ? 1 : 0);
        enabled = false;
    }

    void OnEnable()
    {
        if (m_AutoStart)
        {
            FadeAndDisable();
        }
    }

    void Update()
    {
        UpdateFadeAndDisable();
    }
}
