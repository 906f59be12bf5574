/*
 * Drives one step of the wanted meter. WantedLevel selects which unit of the entity's WantedTotal
 * this indicator covers, and its timer image fills with the part of the total above that level.
 * When the entity's warning is active and the rounded-up total equals this level, a coroutine
 * flashes the warning image and the frame, then holds them solid until the condition ends.
 */
using UnityEngine;
using System.Collections;

public class WantedLevelIndicatorUi: MonoBehaviour
{
    [Tooltip("Displays wanted indicator")]
    public SpriteCommon m_WantedImage;
    [Tooltip("Displays wanted level timer")]
    public SpriteCommon m_WantedImageTimer;
    [Tooltip("Displays \"next level\" warning indicator")]
    public SpriteCommon m_WarningImage;

    [Tooltip("Warning level 0 = (0->1), 1 = (1->2) etc")]
    public int m_WantedLevel;
    [Tooltip("Frame, default on, flashes with warning image.")]
    public SpriteCommon m_WantedFrame;
    protected bool m_WarningActive = false;
    protected AIEntity m_AIEntity;

    protected float m_FlashPeriod = 0.5f;
    protected float m_FlashTime = 3;
    protected float m_FlashStartTime = -1;

    public float FlashPeriod
    {
        get
        {
            return m_FlashPeriod;
        }

        set
        {
            m_FlashPeriod = value;
        }
    }

    public float FlashTime
    {
        get
        {
            return m_FlashTime;
        }

        set
        {
            m_FlashTime = value;
        }
    }

    public AIEntity AIEntity
    {
        get
        {
            return m_AIEntity;
        }

        set
        {
            if (m_AIEntity != value)
            {
                m_AIEntity = value;
                OnAiEntityChanged();
            }
        }
    }

    /// <summary>
    /// For example, a WantedTotal of 1.3 rounds up to 2, so only the indicator with WantedLevel 2
    /// shows the warning.
    /// </summary>
    bool WarningShouldBeShown
    {
        get
        {
            return AIEntity != null && AIEntity.IsWarningActive && GetDescreteWantedLevel() == WantedLevel;
        }
    }

    public int WantedLevel
    {
        get
        {
            return m_WantedLevel;
        }

        set
        {
            m_WantedLevel = value;
        }
    }

    int GetDescreteWantedLevel()
    {
        return (int)System.Math.Ceiling(AIEntity.WantedTotal);
    }

    /// <summary>
    /// The flash starts only on a rising edge. While a routine is running, m_WarningActive blocks
    /// restarts, and the routine itself ends the warning. The hierarchy check is needed because a
    /// coroutine cannot be started on an inactive object.
    /// </summary>
    void ShowLevelWarning(bool showWarning)
    {
        if (showWarning && !m_WarningActive && gameObject.activeInHierarchy)
        {
            StopAllCoroutines();
            StartCoroutine(WarningRoutine());
        }
    }

    void SetAlpha(SpriteCommon image, float alpha)
    {
        if (image != null)
        {
            image.color = new Color(image.color.r, image.color.g, image.color.b, alpha);
        }
    }

    /// <summary>
    /// With WantedLevel 1, a WantedTotal of 1.3 shows the image with a fill of 0.3, a total of 2.5
    /// shows it full, and a total of exactly 1.0 hides it.
    /// </summary>
    void UpdateWantedImage()
    {
        float wantedTotal = AIEntity.WantedTotal;
        m_WantedImage.gameObject.SetActive(wantedTotal > WantedLevel);
        if (m_WantedImage.gameObject.activeSelf)
        {
            m_WantedImageTimer.fillAmount = Mathf.Clamp01(wantedTotal - WantedLevel);
        }
    }

    public void UpdateUi()
    {
        if (AIEntity != null)
        {
            UpdateWantedImage();
            ShowLevelWarning(WarningShouldBeShown);
        }
    }

    /// <summary>
    /// Resets the warning state and the frame to their idle look before refreshing.
    /// </summary>
    void OnEnable()
    {
        m_WarningActive = false;
        m_WarningImage.gameObject.SetActive(false);
        SetAlpha(m_WantedFrame, 1);
        SetColor(m_WantedFrame, SrColors.Secondary);

        UpdateUi();
    }

    void OnAiEntityChanged()
    {
        m_WarningImage.gameObject.SetActive(false);

        if (gameObject.activeInHierarchy)
        {
            UpdateUi();
        }
    }

    void SetColor(SpriteCommon img, Color color)
    {
        if (img)
        {
            img.color = color;
        }
    }

    /// <summary>
    /// In the first phase the images flash while the warning holds and FlashTime has not elapsed; a
    /// negative FlashTime flashes without limit. In the second phase both images stay opaque until
    /// the warning condition clears.
    /// </summary>
    IEnumerator WarningRoutine()
    {
        m_WarningActive = true;
        m_FlashStartTime = Time.time;
        m_WarningImage.gameObject.SetActive(true);
        SetColor(m_WantedFrame, m_WarningImage.color);

        while (WarningShouldBeShown && (FlashTime < 0 || m_FlashStartTime + FlashTime > Time.time))
        {
            // Time.time modulo the period decides on or off. With a period of 0.5, the first 0.25
            // s of each cycle is on and the rest is off, during which the warning image hides and
            // the frame dims to 0.1 alpha.
            var currentAlpha = (System.Math.Abs(Time.time % m_FlashPeriod) < m_FlashPeriod / 2.0);
            SetAlpha(m_WarningImage, currentAlpha ? 1 : 0);
            SetAlpha(m_WantedFrame, currentAlpha ? 1.0f : 0.1f);
            yield return null;
        }

        SetAlpha(m_WarningImage, 1);
        SetAlpha(m_WantedFrame, 1);
        SetColor(m_WantedFrame, SrColors.Secondary);
        while (WarningShouldBeShown)
        {
            yield return null;
        }

        // hide it...
        m_WarningImage.gameObject.SetActive(false);
        m_WarningActive = false;
    }

    void OnDisable()
    {
        m_WarningActive = false;
    }
}
