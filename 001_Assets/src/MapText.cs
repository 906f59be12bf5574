/*
 * Localizes the text of a Unity Text or TextMeshPro label and fades a Text label's alpha as the
 * map camera zooms. Start stores the component's initial text as a lookup token, shows the
 * localized string, and subscribes to zoom and language-change events; OnDestroy removes both
 * subscriptions. On each zoom change the zoom is normalized to 0..1 and passed through one of two
 * piecewise-linear alpha curves chosen by m_FadeStage.
 */
using Assets.Scripts.ui.Map;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MapText : MonoBehaviour {
    struct AlphaKey {
        [Range(0.0f, 1.0f)]
        public float pos;// position from 0 to 1, as fractional range
        [Range(0.0f, 1.0f)]
        public float alpha; // alpha between 0 and 1

        public AlphaKey(float p, float a) {
            pos = p;
            alpha = a;
        }
    }

    private TextMeshPro m_TextMeshPro;
    [Range(1, 2)]
    public int m_FadeStage = 1;
    private string m_Token;
    private MapCameraViewUi m_MapCameraViewUi;

    private Text m_Text;

    private AlphaKey[] stage1Alpha;
    private AlphaKey[] stage2Alpha;

    void Start() {
        stage1Alpha = new AlphaKey[2] { new AlphaKey(0.7f, 0f), new AlphaKey(0.95f, 1f) };
        // Stage 1 fades in from 0.7 to 0.95 and stays visible when zoomed out. Stage 2 fades in
        // from 0.2 to 0.4, holds full alpha until 0.55, then fades out by 0.75, so the label shows
        // only at middle zoom.
        stage2Alpha = new AlphaKey[4] { new AlphaKey(0.2f, 0f), new AlphaKey(0.4f, 1f), new AlphaKey(0.55f, 1f), new AlphaKey(0.75f, 0f) };
        m_TextMeshPro = GetComponent<TextMeshPro>();
        if (m_TextMeshPro) {
            m_Token = m_TextMeshPro.text;
        }
        // If both components are present, the Text component's string overwrites the TextMeshPro
        // token.
        m_Text = GetComponent<Text>();
        if(m_Text) {
            m_Token = m_Text.text;
        }
        UpdateText();
        if(Manager.GetUIManager() != null) {
            m_MapCameraViewUi = Manager.GetUIManager().GetMainMenuUi().MapPanelUi.MapCameraViewUi;
            m_MapCameraViewUi.OnZoomChangedEvent += OnZoomChangedEvent;
        }
        TextManager.LanguageChangedEvent += UpdateText;
    }

    void OnDestroy() {
        if (m_MapCameraViewUi != null) {
            m_MapCameraViewUi.OnZoomChangedEvent -= OnZoomChangedEvent;
        }
        TextManager.LanguageChangedEvent -= UpdateText;
    }

    private void UpdateText() {
        if(m_Text != null) {
            m_Text.text = TextManager.GetLoc(m_Token);
        }
        if (m_TextMeshPro) {
            m_TextMeshPro.text = TextManager.GetLoc(m_Token);
        }
    }

    void OnZoomChangedEvent() {
        float zoomDif = m_MapCameraViewUi.MaxZoomLevel - m_MapCameraViewUi.MinZoomLevel;

        // For example, with min 10, max 30 and current 25, the position is (25 - 10) / 20 = 0.75.
        float posInDif = Mathf.Clamp01((m_MapCameraViewUi.CurrentZoom - m_MapCameraViewUi.MinZoomLevel) / zoomDif);
        if (m_Text != null) {
            Color c = new Color(0.88f, 1f, 0.95f, 0f);
            if (m_FadeStage == 1) {
                c.a = GetAlpha(stage1Alpha, posInDif);
            }
            else if(m_FadeStage == 2) {
                c.a = GetAlpha(stage2Alpha, posInDif);
            }
            m_Text.color = c;
        }
    }

    /// <summary>
    /// Keys must be sorted by ascending pos. Positions before the first key return its alpha, and
    /// positions past the last key return the last alpha. For example, stage 1 at 0.825 gives
    /// Lerp(0, 1, 0.125 / 0.25) = 0.5.
    /// </summary>
    private float GetAlpha(AlphaKey[] keys, float pos) {
        for (int i = 0; i < keys.Length; i++) {
            AlphaKey key = keys[i];
            if (pos < key.pos) {
                if (i == 0) {
                    return key.alpha;
                }
                AlphaKey lastKey = keys[i - 1];
                return Mathf.Lerp(lastKey.alpha, key.alpha, (pos - lastKey.pos) / (key.pos - lastKey.pos));
            }
        }
        return keys[keys.Length - 1].alpha;
    }
}
