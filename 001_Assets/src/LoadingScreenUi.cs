/*
 * Shows loading progress as text and a 0 to 1 slider, refreshed every LateUpdate from the
 * manager's loading fraction. While the screen is enabled its own time scaler is paused, and
 * disabling resets it.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingScreenUi : MonoBehaviour
{
    [Tooltip("Displays loading screen text")]
    public Text m_Text;

    [Tooltip("Displays progress")]
    public Slider m_ProgressSlider;

    protected TimeManager.TimeScaler m_TimeScaler;

    void Awake()
    {
        // One scaler is created per instance in Awake and reused across enable and disable.
        m_TimeScaler = TimeManager.AddTimeScaler(1.0f);
        m_ProgressSlider.minValue = 0.0f;
        m_ProgressSlider.maxValue = 1.0f;
    }

    void OnEnable()
    {
        m_TimeScaler.Pause();

        m_Text.text = string.Empty;
        m_ProgressSlider.value = 0.0f;
        UpdateUi();
    }

    void OnDisable()
    {
        m_TimeScaler.Reset();
    }

    void LateUpdate()
    {
        UpdateUi();
    }

    void UpdateUi()
    {
        float progress = Manager.ptr.GetLoadingProgressPct();
        
        // Debug builds also show MeshRenderStream.ms_LoadingCount between the label and the
        // percentage. A progress of 0.423 shows as 42%.
        if( Debug.isDebugBuild )
            m_Text.text = string.Format("{0} {1}:{2:0}%", TextManager.GetLoc("LOADING_SCREEN_TEXT"), MeshRenderStream.ms_LoadingCount, progress * 100.0f); // Until release user doesn't need to see so much
        else        
            m_Text.text = string.Format("{0} {1:0}%", TextManager.GetLoc("LOADING_SCREEN_TEXT"), progress * 100.0f);

        m_ProgressSlider.value = progress;
    }
}
