/*
 * Blinks a UI element by switching its CanvasGroup alpha between the alpha read in Awake and zero.
 * Flash stamps a start time, and Update compares the time since then with FlashDuration; a
 * negative duration flashes forever. While flashing, the element is shown for the first half of
 * each period. Otherwise SetDefaultState shows it at the original alpha or hides it, depending on
 * DefaultVisible. OnEnable can start a flash at once, or after m_StartOffset through a coroutine.
 */
using UnityEngine;
using System.Collections;

namespace Assets.Scripts.ui
{
    public interface IFlasher
    {
        bool UnscaledTime { get; set; }
        float FlashPeriod { get; set; }
        float FlashDuration { get; set; }
        bool FlashOnEnable { get; set; }
        bool DefaultVisible { get; set; }
    }
}

[RequireComponent(typeof(CanvasGroup))]
public class UiFlasher : MonoBehaviour, Assets.Scripts.ui.IFlasher
{
    [Tooltip("Cycle time in seconds")]
    public float m_FlashPeriod = 1;

    [Tooltip("Flash duration in seconds <0 means always flash")]
    public float m_FlashDuration = -1;

    [Tooltip("Use unscaled time")]
    public bool m_UnscaledTime = true;

    [Tooltip("Start flashing when game object becomes enabled and active (no effect if m_FlashDuration < 0)")]
    public bool m_FlashOnEnable = true;

    [Tooltip("When not flashing element is visible (alpha = original value), otherwise invisible (alpha = 0)")]
    public bool m_DefaultVisible = true;

    [Tooltip("If FlashOnEnable then delay start by this amount.")]
    public float m_StartOffset = 0.0f;

    /// <summary>
    /// Read once in Awake. Every later alpha change, including one made by other code, is
    /// overwritten from this value.
    /// </summary>
    protected float m_OriginalAlpha;
    protected CanvasGroup m_CanvasGroup;
    /// <summary>
    /// Stays 0 until Flash is called, so a positive duration counts from time zero until then.
    /// </summary>
    protected float m_StartFlashTime;

    public bool UnscaledTime { get { return m_UnscaledTime; } set { m_UnscaledTime = value; } }
    public float FlashPeriod { get { return m_FlashPeriod; } set { m_FlashPeriod = value; } }
    public float FlashDuration { get { return m_FlashDuration; } set { m_FlashDuration = value; } }
    public bool FlashOnEnable { get { return m_FlashOnEnable; } set { m_FlashOnEnable = value; } }
    public bool DefaultVisible { get { return m_DefaultVisible; } set { m_DefaultVisible = value; } }

    void Awake()
    {
        m_CanvasGroup = gameObject.GetComponent<CanvasGroup>();
        if (m_CanvasGroup == null)
        {
            m_CanvasGroup = gameObject.AddComponent<CanvasGroup>();
        }
        m_OriginalAlpha = m_CanvasGroup.alpha;

        SetDefaultState();
    }

    public void Flash()
    {
        m_StartFlashTime = GetCurrentTime();
    }

    float GetCurrentTime()
    {
        return m_UnscaledTime ? Time.unscaledTime : Time.time;
    }

    bool AlwaysFlash()
    {
        return m_FlashDuration < 0;
    }

    void OnEnable()
    {
        if (FlashOnEnable)
        {
            // Only a positive offset delays the flash. Zero or a negative offset flashes at once.
            if (m_StartOffset > 0)
            {
                StartCoroutine(DelayedStart());
                return;
            }

            Flash();
        }
    }

    IEnumerator DelayedStart()
    {
        yield return StartCoroutine(Utils.WaitForSeconds(m_StartOffset, UnscaledTime));

        Flash();
    }

    void SetDefaultState()
    {
        m_CanvasGroup.alpha = (m_DefaultVisible == false) ? 0 : m_OriginalAlpha;
    }

    void Update()
    {
        // Example: period 1, start 10, duration 2. At 10.3, 0.3 % 1 = 0.3 < 0.5, so the element is
        // visible. At 10.7 it is hidden. From 12 on, the default state applies.
        if (AlwaysFlash() || m_StartFlashTime + m_FlashDuration > GetCurrentTime())
        {
            // A zero period gives NaN here, so the comparison fails and the element stays hidden
            // while flashing.
            bool visible = Mathf.Abs((GetCurrentTime() - m_StartFlashTime) % m_FlashPeriod) < m_FlashPeriod / 2;
            m_CanvasGroup.alpha = visible ? m_OriginalAlpha : 0;
        }
        else
        {
            SetDefaultState();
        }
    }
}
