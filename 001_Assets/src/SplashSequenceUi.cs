/*
 * Plays an opening splash, rendering a SplashScene into a RawImage and then revealing a login
 * button. Each enable runs a timed sequence on its own time scaler: it pauses time, clones the
 * scene, briefly lets it run, pauses again, plays the splash sound and finally shows the button.
 * Clicking login disables this object, which resets the scaler and destroys the clone.
 * m_SplashScene first holds the inspector reference and later the live clone, while
 * m_SplashSceneTemplate keeps the reference used for cloning.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class SplashSequenceUi : MonoBehaviour
{
    /// <summary>
    /// Length in seconds of the short window in which the fresh clone runs with OverrideAll on.
    /// </summary>
    private const float UnpauseTime = 0.01f;

    public UiPrefabContainer m_LoginButtonContainer;
    public RawImage m_RawImage;
    public Material m_SplashMaterial;
    public SplashScene m_SplashScene;
	public float m_LoginButtonWait;

	[Tooltip("Delay from when the splash sequence start to when the audio is played")]
	public float m_PreAudioDelay = 1.0f;

    protected TimeManager.TimeScaler m_TimeScaler;
    protected Material m_SplashMaterialInstance = null;
    private SplashScene m_SplashSceneTemplate = null;

    private Button LoginButton
    {
        get { return m_LoginButtonContainer.GetComponentInInstance<Button>(true); }
    }

    private void Awake()
    {
        m_RawImage.enabled = false;
        // Keeps the original reference, because m_SplashScene is replaced by the clone and set to
        // null on disable.
        m_SplashSceneTemplate = m_SplashScene;
        CreateSplashMaterial();
        // Added once here and removed in OnDestroy; Pause, Reset and OverrideAll on it drive the
        // timing of the sequence.
        m_TimeScaler = TimeManager.AddTimeScaler(1.0f);
		// Hidden until the sequence reaches its last step; the label is set once from the
		// localized text.
		LoginButton.gameObject.SetActive(false);
		LoginButton.onClick.AddListener(OnLogin);
		LoginButton.gameObject.GetComponentInChildren<Text>(true).text = TextManager.GetLoc("LOGIN", true, false);
    }

    private void CreateSplashMaterial()
    {
        if (m_SplashMaterialInstance)
        {
            DestroySplashMaterial();
        }

        m_SplashMaterialInstance = Instantiate(m_SplashMaterial) as Material;
    }

    private void OnLogin()
    {
        gameObject.SetActive(false);
    }

	void OnEnable()
	{
        StartCoroutine(SplashSequence());
	}

    private void OnDisable()
    {
        // Resets the scaler and destroys the current clone; m_SplashScene becomes null, so Update
        // stops copying textures.
        m_TimeScaler.Reset();
        DestroySplashScene();
    }

    private void DestroySplashScene()
    {
        if (m_SplashScene != null)
        {
            Manager.Destroy(m_SplashScene.gameObject);
            m_SplashScene = null;
        }
    }

    private void OnDestroy()
    {
        TimeManager.RemoveTimeScaler(m_TimeScaler);
        DestroySplashMaterial();
    }

    private void Update()
    {
        HandleRectTransformChanged();
        UpdateMainTexture();
        m_RawImage.enabled = m_RawImage.mainTexture != null;
    }

    private void UpdateMainTexture()
    {
        // Until the sequence creates the clone, this still reads the inspector-assigned scene's
        // output.
        if (m_SplashScene)
        {
            Material m = m_SplashMaterialInstance;
            Texture t = m_SplashScene.OutputTexture;
            m_RawImage.texture = t;
            m.mainTexture = t;
        }
    }

    private void HandleRectTransformChanged()
    {
        if (m_RawImage.rectTransform.hasChanged)
        {
            OnRectTransformChanged();
            m_RawImage.rectTransform.hasChanged = false;
        }
    }

    private void OnRectTransformChanged()
    {
        SetOutputDimensions();
    }

    private void SetOutputDimensions()
    {
        if (m_SplashScene)
        {
            m_SplashScene.OutputDimensions = new Vector2(m_RawImage.rectTransform.GetWidth(),
                                                         m_RawImage.rectTransform.GetHeight());
        }
    }

    private IEnumerator SplashSequence()
    {
        // The sequence starts only after two frames have ended.
        yield return this.WaitForEndOfFrame(2);
        m_TimeScaler.Pause();
        CreateSplashScene();
        // The clone is sized to the current rect straight away rather than waiting for a rect
        // change.
        SetOutputDimensions();

        m_TimeScaler.OverrideAll = true;
        // With OverrideAll on, the scaler is reset for UnpauseTime seconds (0.01), then
        // OverrideAll is cleared and the scaler paused again.
        m_TimeScaler.Reset();

        yield return this.WaitForSeconds(UnpauseTime, true);

        m_TimeScaler.OverrideAll = false;
        m_TimeScaler.Pause();

		yield return this.WaitForSeconds(m_PreAudioDelay, true);

        Manager.GetAudioManager().Play(Manager.GetAudioManager().m_SplashScreen);

        // Waits are passed true like the 0.01 s wait. With m_PreAudioDelay 1.0 and
        // m_LoginButtonWait 2.0, the button appears about 3.01 s after the first two frames.
        yield return this.WaitForSeconds(m_LoginButtonWait, true);
        LoginButton.gameObject.SetActive(true);
	}

    private void CreateSplashScene()
    {
        // Replaces the field with a clone of the template kept from Awake, so re-enabling clones
        // the original again.
        m_SplashScene = Instantiate(m_SplashSceneTemplate) as SplashScene;
        m_SplashScene.gameObject.SetActive(true);
    }

    private void DestroySplashMaterial()
    {
        if (m_SplashMaterialInstance)
        {
            // The material copy lives until OnDestroy, so re-enabling reuses it while the scene
            // clone is recreated.
            Destroy(m_SplashMaterialInstance);
            m_SplashMaterialInstance = null;
        }
    }
}
