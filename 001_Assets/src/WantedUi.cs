/*
 * Shows the current alert level of one AI entity and coordinates the child wanted-level
 * indicators. Setting AIEntity moves the WarningActiveChanged and WantedLevelChanged subscriptions
 * to the new entity, pushes the entity and the flash settings to each child, and marks the UI
 * dirty. Those events and OnEnable also mark it dirty. LateUpdate then redraws at most once per
 * frame, swapping the active alert object and calling each child's UpdateUi.
 */
using UnityEngine;

public class WantedUi : MonoBehaviour, Assets.Scripts.ui.IToolTipQuery
{
    [Tooltip("One of these will be enabled with the current warning level")]
    public GameObject[] m_AlertLevelObjects;

    protected AIEntity m_AiEntity;
    protected WantedLevelIndicatorUi[] m_WantedLevelIndicatorUis;
    [Tooltip("The flash period in seconds")]
    public float m_FlashPeriod = 0.5f;

    [Tooltip("The total flash time in seconds, 0 = flash indefiniately")]
    public float m_FlashTime = 3;

    protected int m_AlertLevel = -1;
    private bool m_UiDirty;

    /// <summary>
    /// The children are collected lazily, inactive ones included, and cached for the life of the
    /// component.
    /// </summary>
    public WantedLevelIndicatorUi[] WantedLevelIndicatorUis
    {
        get
        {
            return m_WantedLevelIndicatorUis ??
                   (m_WantedLevelIndicatorUis =
                       GetComponentsInChildren<WantedLevelIndicatorUi>(true));
        }
    }

    public AIEntity AIEntity
    {
        get
        {
            return m_AiEntity;
        }

        set
        {
            if (m_AiEntity != value)
            {
                // unhook events on old ai entity
                var oldAiEntity = m_AiEntity;
                m_AiEntity = value;
                OnAiEntityChanged(oldAiEntity);
            }
        }
    }

	void Awake()
    {
        EnableAlertObjects(false);
    }

    private void EnableAlertObjects(bool isEnabled)
    {
        foreach (var t in m_AlertLevelObjects)
        {
            t.SetActive(isEnabled);
        }
    }

    int GetDescreteWantedLevel()
    {
        return (int)System.Math.Ceiling(AIEntity.WantedTotal);
    }

    /// <summary>
    /// Without an active warning the level is -1, which matches no alert object. Otherwise a
    /// WantedTotal of 2.4 rounds up to 3 and gives index 2.
    /// </summary>
    protected int GetAlertLevel()
    {
        bool warning = AIEntity != null && AIEntity.IsWarningActive;
        return !warning ? -1 : GetDescreteWantedLevel() - 1;
    }

    private void DirtyUi()
    {
        m_UiDirty = true;
    }
	
    void LateUpdate()
    {
        UpdateUi();
    }

    /// <summary>
    /// Batching through the dirty flag means several events in one frame cause only a single
    /// redraw.
    /// </summary>
    void UpdateUi()
    {
        if (m_UiDirty)
        {
            UpdateAlertLevel();

            // update all child WantedIndicatorLevels.
            foreach (var a in WantedLevelIndicatorUis)
            {
                a.UpdateUi();
            }

            m_UiDirty = false;
        }
    }

    /// <summary>
    /// Out-of-range levels, including -1, are ignored, so a level beyond the array simply shows
    /// nothing.
    /// </summary>
    void EnableAlertLevel(int alertLevel, bool isEnabled)
    {
        if (alertLevel >= 0 && alertLevel < m_AlertLevelObjects.Length)
        {
            m_AlertLevelObjects[alertLevel].SetActive(isEnabled);
        }
    }

    /// <summary>
    /// Only the previously active object is turned off before the new one is turned on, because
    /// Awake has already turned all of them off.
    /// </summary>
    void UpdateAlertLevel()
    {
        var currentLevel = GetAlertLevel();
        if (currentLevel != m_AlertLevel)
        {
            EnableAlertLevel(m_AlertLevel, false);
            m_AlertLevel = currentLevel;
            EnableAlertLevel(m_AlertLevel, true);
        }
    }

    void OnAiEntityChanged(AIEntity oldAiEntity)
    {
        DeregisterForWantedChanged(oldAiEntity);
        RegisterForWantedChanged();

        // hookup the wantedUi object
        if (WantedLevelIndicatorUis != null)
        {
            for (int i = 0; i < WantedLevelIndicatorUis.Length; ++i)
            {
                m_WantedLevelIndicatorUis[i].AIEntity = AIEntity;
                m_WantedLevelIndicatorUis[i].FlashPeriod = m_FlashPeriod;
                m_WantedLevelIndicatorUis[i].FlashTime = m_FlashTime;
            }
        }

        DirtyUi();
    }

    void DeregisterForWantedChanged(AIEntity oldAiEntity)
    {
        // unhook events on old ai entity
        if (oldAiEntity != null)
        {
            oldAiEntity.WarningActiveChanged -= DirtyUi;
            oldAiEntity.WantedLevelChanged -= DirtyUi;
        }
    }

    /// <summary>
    /// Subscribes only while the object is active. OnEnable calls this again and OnDisable
    /// unsubscribes, so the handlers stay attached just while the object is active.
    /// </summary>
    void RegisterForWantedChanged()
    {
        if (m_AiEntity != null && gameObject.activeInHierarchy)
        {
            m_AiEntity.WarningActiveChanged += DirtyUi;
            m_AiEntity.WantedLevelChanged += DirtyUi;
        }
    }

    void OnEnable()
    {
        RegisterForWantedChanged();
        DirtyUi();
    }

    void OnDisable()
    {
        DeregisterForWantedChanged(m_AiEntity);
    }

    /// <summary>
    /// Returns the entity's alert reason, or an empty string when no entity is assigned.
    /// </summary>
    public string GetToolTipText(GameObject go)
    {
        string reason = string.Empty;

        if (AIEntity)
        {
            return AIEntity.GetAlertReason(ref reason, true);
        }

        return string.Empty;
    }
}
