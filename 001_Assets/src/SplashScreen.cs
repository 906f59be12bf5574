/*
 * Shows the splash object and schedules its own deactivation through CallbackManager, unless a
 * debug option skips it entirely.
 */
using UnityEngine;
using UnityEngine.UI;

public class SplashScreen : MonoBehaviour {

    public Button m_ContinueButton;

    void Start() {
        Debug.Log("Starting splash screen");

        if (!DebugOptions.Get().m_HideSplashScreen) {
            CallbackManager.AddDelayCallback(CallbackDelegate, 0.12f, false);
            // Sets the debug UI-hiding flag while the splash is up.
            DebugOptions.Get().m_HideUI = true;
        } else {
            gameObject.SetActive(false);
        }
    }

    public void CallbackDelegate() {
        OnContinue();
    }

    public void OnContinue() {
        gameObject.SetActive(false);
    }
}
