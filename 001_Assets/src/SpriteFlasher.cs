/*
 * Blinks a SpriteRenderer by toggling its enabled flag, either without end or for a set duration
 * after Flash is called. Update decides each frame from the current scaled or unscaled time.
 * Outside a flash it shows or hides the sprite according to m_DefaultVisible.
 */
using UnityEngine;

public class SpriteFlasher : MonoBehaviour, Assets.Scripts.ui.IFlasher {
    [Tooltip("Cycle time in seconds")]
    public float m_FlashPeriod = 1.0f;
    [Tooltip("Flash duration in seconds <0 means always flash")]
    public float m_FlashDuration = -1.0f;
    [Tooltip("Use unscaled time")]
    public bool m_UnscaledTime = true;
    [Tooltip("Start flashing when game object becomes enabled and active (no effect if m_FlashDuration < 0)")]
    public bool m_FlashOnEnable = true;
    [Tooltip("When not flashing element is visible (alpha = original value), otherwise invisible (alpha = 0)")]
    public bool m_DefaultVisible = true;

    protected SpriteRenderer m_SpriteRenderer;
    /// <summary>
    /// Starts at 0, so a timed flash with a positive duration also runs during the first
    /// FlashDuration seconds of game time, even if Flash was never called.
    /// </summary>
    protected float m_StartFlashTime;

    public bool UnscaledTime { get { return m_UnscaledTime; } set { m_UnscaledTime = value; }}

    void Awake() {
        m_SpriteRenderer = GetComponent<SpriteRenderer>();
    }

    public float FlashPeriod { get { return m_FlashPeriod; } set { m_FlashPeriod = value; } }
    public float FlashDuration { get { return m_FlashDuration; } set { m_FlashDuration = value; } }
    public bool FlashOnEnable { get { return m_FlashOnEnable; } set { m_FlashOnEnable = value; } }
    public bool DefaultVisible { get { return m_DefaultVisible; } set { m_DefaultVisible = value; } }

    public void Flash() {
        m_StartFlashTime = GetCurrentTime();
    }

    float GetCurrentTime() {
        return m_UnscaledTime ? Time.unscaledTime : Time.time;
    }

    bool AlwaysFlash() {
        return m_FlashDuration < 0;
    }

    void OnEnable() {
        if (m_FlashOnEnable) {
            Flash();
        }
    }

    void Update() {
        if (AlwaysFlash() || m_StartFlashTime + m_FlashDuration > GetCurrentTime()) {
            // The first half of each period is visible: with a period of 1, time 3.2 gives 0.2
            // (on) and time 3.7 gives 0.7 (off). The phase follows absolute time, not the flash
            // start.
            bool flashOn = System.Math.Abs(GetCurrentTime() % m_FlashPeriod) < m_FlashPeriod/2;
            m_SpriteRenderer.enabled = flashOn;
        } else {
            m_SpriteRenderer.enabled = m_DefaultVisible;
        }
    }
}
