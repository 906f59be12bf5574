/*
 * Drives the loading screen that brings in the game scene. OnEnable resets the UI and starts
 * LoadRoutine. That routine waits a few frames, quits if the screen is too small, and shows a
 * low-memory dialog when needed. It then loads scene index 1 additively while a dots animation
 * runs and the progress bar follows the async operation. Finally it destroys itself, and OnDestroy
 * also removes the loading canvas.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GameLoader : MonoBehaviour 
{
    const string LowMemArg      = "forcelowmem";
    public Canvas m_LoadingCanvas;
    public Text m_LoadingTextUi;
    public Text m_VersionText;
    public Font m_ForceInclude;
    public Slider m_ProgressBar;
    public InputBoxUi m_InputBoxUi;
    public bool m_SimulateLowMemory = false;
    public EventSystem m_EventSystem;
    AsyncOperation m_Async;
    bool m_Loaded;
    bool m_Abort;
    string m_LoadingText;
    readonly WaitForSeconds m_DotWait = new WaitForSeconds(0.5f);

    void OnEnable() 
    {
        m_SimulateLowMemory = false;
        m_VersionText.text = Manager.VersionString;
        m_LoadingText = ">";
        m_LoadingTextUi.text = m_LoadingText;
        // A low background loading priority favours frame rate over load speed, which keeps the
        // loading screen animated.
        Application.backgroundLoadingPriority = ThreadPriority.Low;
        UpdateProgressBar();
        StartCoroutine(LoadRoutine());
    }

    protected bool LowMemoryDetected()
    {
        // Any one of three checks is enough: LargeMemory reporting not enabled, the inspector
        // flag, or a command-line argument.
        if (!LargeMemory.Enabled()) 
        {
            return true;
        }
        // OnEnable clears this flag, so it only counts if it is set during LoadRoutine's initial
        // wait.
        if (m_SimulateLowMemory)
        {
            return true;
        }

        string[] args = System.Environment.GetCommandLineArgs();
        // This matches whole arguments only, so the argument must be exactly forcelowmem.
        if (args.Contains(LowMemArg))
        {
            return true;
        }

        return false;
    }

    IEnumerator LoadRoutine() 
    {
        yield return this.WaitForEndOfFrame(10);
        // A near-zero window size sets a fallback 1024×576 windowed resolution and then asks the
        // application to quit.
        if (Screen.width < 10 || Screen.height < 10)
        {
            Debug.LogWarning("Resolution too low, trying new configuration.");
            Screen.SetResolution(1024, 576, false);
            yield return this.WaitForEndOfFrame(3);
            Application.Quit();
        }

        if (LowMemoryDetected())
        {
            yield return StartCoroutine(LowMemoryRoutine());
        }

        // Quit sets this when the player chooses OK in the low-memory dialog.
        if (m_Abort)
        {
            yield break;
        }

        StartCoroutine(DotsRoutine());
        StartAsyncLoad();
        while (m_Async != null)
        {
            UpdateProgressBar();
            yield return new WaitForEndOfFrame();
            // The check comes after the frame wait, so the bar is updated each frame until loading
            // is done; clearing m_Async ends the loop.
            if (m_Async.isDone)
            {
                m_Async = null;
            }
        }
        Debug.LogFormat("Load {0} complete", SceneManager.GetSceneAt(1).name);
        m_Loaded = true;
        UpdateProgressBar();
        yield return this.WaitForEndOfFrame(2);
        Debug.Log("Unloading Loader");
        Destroy(gameObject);
    }

    IEnumerator DotsRoutine()
    {
        int dots = 0;
        while (true) 
        {
            // One dot is appended every 0.5 seconds. After 71 dots the text resets to ">", so one
            // cycle lasts 72 waits, or 36 seconds.
            if (dots > 70)
            {
                dots = 0;
                m_LoadingTextUi.text = m_LoadingText;
            }
            else
            {
                dots++;
                m_LoadingTextUi.text += ".";
            }
            yield return m_DotWait;
        }
    }

    string GetLowMemoryMbTitle()
    {
        return "LOW MEMORY DETECTED";
    }

    string GetLowMemoryMbText()
    {
        return "Your 32bit OS isnt setup for 3 gig of memory usage. Open a web link to show you how to configure your OS";
    }

    IEnumerator LowMemoryRoutine()
    {
        // The event system is switched on only while the dialog needs input.
        m_EventSystem.gameObject.SetActive(true);
        InputBoxUi instance = Instantiate(m_InputBoxUi);
        instance.transform.SetParent(m_LoadingCanvas.transform, false);
        instance.InputBoxType = InputBoxUi.InputBoxTypes.MbOkcancel;
        instance.InputFieldLabelText = GetLowMemoryMbText();
        instance.TitleText = GetLowMemoryMbTitle();
        instance.OkButtonText.text = "OK";
        instance.CancelButtonText.text = "IGNORE";
        instance.gameObject.SetActive(true);
        instance.transform.SetAsLastSibling();
        yield return this.WaitForActive(instance.gameObject, false);
        m_EventSystem.gameObject.SetActive(false);

        // OK opens the instructions and aborts loading; IGNORE just closes the dialog, and loading
        // goes on.
        if (instance.IsOk())
        {
            ShowMemoryInstructions();
            yield return this.WaitForEndOfFrame(5);
            Quit();
        }

        Destroy(instance.gameObject);
    }

    void Quit()
    {
        m_Abort = true;
        Debug.Log("Quitting application");
        Application.Quit();
    }

    void ShowMemoryInstructions()
    {
        Application.OpenURL("http://knowledge.autodesk.com/support/autocad/troubleshooting/caas/sfdcarticles/sfdcarticles/How-to-enable-a-3GB-switch-on-Windows-Vista-Windows-7-or-Windows-XP-s.html");
    }

    void OnDestroy()
    {
        Debug.Log("Loader Destroyed");

        // Destroying the loader also removes its loading canvas; the Unity null check skips this
        // if the canvas is already gone.
        if (m_LoadingCanvas)
        {
            Destroy(m_LoadingCanvas.gameObject);
        }
    }

    void UpdateProgressBar()
    {
        m_ProgressBar.value = GetProgress();
    }

    float GetProgress()
    {
        // Completion reports 1 even after m_Async has been cleared.
        if (m_Loaded)
        {
            return 1f;
        }

        if(m_Async != null)
        {
            return m_Async.progress;
        }

        return 0f;
    }

    // Start an an asynchronous loading of the game.
    void StartAsyncLoad()
    {
        int _GameSceneIndex = 1;
        if (_GameSceneIndex != -1)
        {
            Debug.LogFormat("Loading scene index {0}", _GameSceneIndex);
            // Additive loading keeps the loader scene open, so this routine keeps running during
            // the load.
            m_Async = Application.LoadLevelAdditiveAsync(_GameSceneIndex);
        }
    }
}
