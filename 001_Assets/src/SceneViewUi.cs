/*
 * Shows a separately instantiated scene's rendered output in a RawImage. On enable it hides the
 * image, clones the material and instantiates the scene prefab named by m_SceneResource. Each
 * frame it resizes the scene's output when the image rect changes, copies the output texture into
 * the image and material, and shows the image only while a texture exists. Disabling clears the
 * texture and destroys both the material copy and the scene instance, so every enable starts from
 * fresh copies.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
[RequireComponent(typeof(RawImage))]
public class SceneViewUi : MonoBehaviour
{
    public RawImage m_RawImage;
    [Tooltip("Name of prefab resource supporting SplashScene component.")]
    public string m_SceneResource;
    public Material m_SplashMaterial;

    protected SplashScene m_SplashScene;
    protected Color m_RawImageColor;
    /// <summary>
    /// A per-component copy, so assigning mainTexture each frame leaves the shared m_SplashMaterial
    /// asset unchanged.
    /// </summary>
    protected Material m_SplashMaterialInstance;
    /// <summary>
    /// Keeps the root clone separately because the SplashScene may sit on a child; destroying the
    /// root removes the whole clone.
    /// </summary>
    private GameObject m_SceneInstance;

    private void CreateSplashMaterial()
    {
        if (m_SplashMaterialInstance)
        {
            DestroySplashMaterial();
        }

        m_SplashMaterialInstance = Instantiate(m_SplashMaterial) as Material;
    }

    private void OnEnable()
    {
        m_RawImage.enabled = false;
        CreateSplashMaterial();
        CreateSplashScene();
        m_RawImageColor = m_RawImage.color;
    }

    private void CreateSplashScene()
    {
        Object sceneResource = Manager.LoadPrefabResource(m_SceneResource);
        GameObject sceneGameObject = sceneResource as GameObject;

        // On a missing or non-GameObject resource the scene stays null, so Update never assigns a
        // texture.
        if (sceneGameObject == null)
        {
            Debug.LogError("Failed to load scene view resource");
            return;
        }

        sceneGameObject = Instantiate(sceneGameObject);
        m_SceneInstance = sceneGameObject;

        // Searches inactive children too, then activates the object carrying the component.
        m_SplashScene = sceneGameObject.GetComponentInChildren<SplashScene>(true);

        if (m_SplashScene == null)
        {
            Debug.LogError("Failed to find SplashScene component in scene resource");
            return;
        }

        m_SplashScene.gameObject.SetActive(true);
    }

    private void Update()
    {
        HandleRectTransformChanged();
        UpdateMainTexture();
        // The image turns visible once a texture is present and hides again when the texture is
        // null.
        m_RawImage.enabled = m_RawImage.mainTexture != null;
    }

    private void UpdateMainTexture()
    {
        if (m_SplashScene && m_SplashMaterialInstance)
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
            // The flag is cleared after handling, so the output is resized once per rect change
            // rather than every frame.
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

    private void OnDisable()
    {
        // The texture reference is dropped before the scene that produces it is destroyed.
        m_RawImage.texture = null;
        DestroySplashMaterial();
        DestroySplashScene();
    }

    private void OnDestroy()
    {
        // DestroySplashMaterial nulls the field, so calling it again here after OnDisable does
        // nothing.
        DestroySplashMaterial();
    }

    private void DestroySplashMaterial()
    {
        if (m_SplashMaterialInstance)
        {
            Destroy(m_SplashMaterialInstance);
            m_SplashMaterialInstance = null;
        }
    }

    private void DestroySplashScene()
    {
        if (m_SceneInstance != null)
        {
            Manager.Destroy(m_SceneInstance);
            m_SceneInstance = null;
        }
    }
}
