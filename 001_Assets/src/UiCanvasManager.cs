/*
 * Owns a canvas in ScreenSpaceCamera mode and two cameras, and switches which camera renders the
 * canvas. Awake replaces the prefab references in the fields with instances and leaves both
 * cameras inactive. OnEnable shows the canvas and the camera that matches the canvas's
 * worldCamera. OnDisable hides them, and OnDestroy destroys both camera objects. EnableEffects and
 * DisableEffects each turn one camera off, point the canvas at the other, then turn that one on.
 */
using UnityEngine;

public class UiCanvasManager : MonoBehaviour 
{
    [Tooltip("Camera(prefab) to use while effects are on")]
    public Camera m_NoEffectsCamera;
    [Tooltip("Camera(prefab) to use while effects are off")]
    public Camera m_EffectsCamera;
    public Canvas m_Canvas;

    /// <summary>
    /// Looks the component up on every access, and is null when the effects camera has no SrCamera.
    /// </summary>
    public SrCamera SrEffectCamera { get { return m_EffectsCamera.GetComponent<SrCamera>(); } }

    /// <summary>
    /// Instantiated canvas component
    /// </summary>
    public Canvas Canvas { get { return m_Canvas; } }

    /// <summary>
    /// Returns whether one of the canvas cameras is active
    /// </summary>
    /// <returns></returns>
    public bool IsCanvasVisible()
    {
        // activeSelf checks only each camera object's own flag, not whether its parents are
        // active.
        return (m_NoEffectsCamera != null && m_NoEffectsCamera.gameObject.activeSelf)
            || (m_EffectsCamera != null && m_EffectsCamera.gameObject.activeSelf);
    }

    /// <summary>
    /// The camera of the active canvas
    /// </summary>
    public Camera Camera { get { return m_NoEffectsCamera.gameObject.activeSelf ? m_NoEffectsCamera : m_EffectsCamera; } }

    /// <summary>
    /// Whether ui effects are on
    /// </summary>
    public bool EffectsOn { get { return m_Canvas.worldCamera == m_EffectsCamera; } }

    /// <summary>
    /// Enables ui effects (expensive)
    /// </summary>
    public void EnableEffects()
    {
        // The old camera is turned off before the new one is turned on, so the two are never
        // active together.
        m_NoEffectsCamera.gameObject.SetActive(false);
        m_Canvas.worldCamera = m_EffectsCamera;
        m_EffectsCamera.gameObject.SetActive(true);
    }

    /// <summary>
    /// Disables ui effects (cheap)
    /// </summary>
    public void DisableEffects()
    {
        m_EffectsCamera.gameObject.SetActive(false);
        m_Canvas.worldCamera = m_NoEffectsCamera;
        m_NoEffectsCamera.gameObject.SetActive(true);
    }

    void Awake()
    {
        // instantiate our canvas
        m_Canvas = (Canvas)Instantiate(m_Canvas);
        if (m_Canvas == null)
        {
            Debug.LogError("Failed to instantiate Canvas");
            return;
        }
        // In this mode the canvas renders through worldCamera, which is what the effect switching
        // changes.
        m_Canvas.renderMode = RenderMode.ScreenSpaceCamera;

        // From here on the fields refer to scene instances, not to the prefabs, and OnDestroy
        // destroys these instances.
        m_EffectsCamera = (Camera)Instantiate(m_EffectsCamera);
        m_NoEffectsCamera = (Camera)Instantiate(m_NoEffectsCamera);

        if (m_EffectsCamera == null || m_NoEffectsCamera == null)
        {
            Debug.LogError("Unable to construct one or moe canvas cameras");
            return;
        }

        // Both cameras take the effects camera's position, so switching between them does not move
        // the view.
        m_NoEffectsCamera.transform.position = m_EffectsCamera.transform.position;

        // set not visible for now (OnEnable shows)
        m_NoEffectsCamera.gameObject.SetActive(false);
        m_EffectsCamera.gameObject.SetActive(false);
    }


    void OnEnable()
    {
        m_Canvas.gameObject.SetActive(true);

        // On the first enable after Awake, the canvas's worldCamera cannot yet be the newly
        // created effects camera, so effects start off.
        if (EffectsOn)
        {
            EnableEffects();
        }
        else
        {
            DisableEffects();
        }
    }

    void OnDisable()
    {
        // Skipped while Manager.ApplicationQuitting is true.
        if (Manager.ApplicationQuitting == false)
        {
            if (m_Canvas)
            {
                m_Canvas.gameObject.SetActive(false);
            }
            if (m_EffectsCamera)
            {
                m_EffectsCamera.gameObject.SetActive(false);
            }
            if (m_NoEffectsCamera)
            {
                m_NoEffectsCamera.gameObject.SetActive(false);
            }
        }
    }

    void OnDestroy()
    {
        if (m_EffectsCamera != null)
        {
            Destroy(m_EffectsCamera.gameObject);
        }
        if (m_NoEffectsCamera != null)
        {
            Destroy(m_NoEffectsCamera.gameObject);
        }
    }

    public void SetGameOverlay(bool show)
    {
        if (m_EffectsCamera)
        {
            var animator = m_EffectsCamera.GetComponent<Animator>();
            if (animator)
            {
                // Drives the "inGame" animator bool on the effects camera, if that camera has an
                // Animator.
                animator.SetBool("inGame", show);
            }
        }
    }

    public bool IsUiBrightnessEnabled()
    {
        // False when the effects camera has no SrCamera.
        return SrEffectCamera && SrEffectCamera.SupportsBrightnessControl();
    }
}
