/*
 * Shows a rendered portrait of an AI entity's wardrobe in a RawImage and redraws it when the
 * entity or its wardrobe build instance changes. Awake creates the texture, the image and a copy
 * of the material. The AIEntity setter swaps wardrobes, and enabling or disabling adds or removes
 * the build-instance event handler, so the handler is subscribed only while the object is active.
 * UpdatePortrait is the one place that requests a new portrait and shows or hides the image.
 */
using UnityEngine;
using UnityEngine.UI;

public class LivePortraitUi : MonoBehaviour
{
    public Material m_ModelPreviewMaterial;

    protected RawImage m_ModelPreviewImage;
    protected Material m_MaterialInstance;
    protected Texture2D m_PortraitTexture;
    protected int m_PortraitWardrobeInstanceId;
    protected Wardrobe m_Wardrobe;

    /// <summary>
    /// This property is write-only. Assigning an entity with the same wardrobe, including null
    /// followed by null, does nothing.
    /// </summary>
    public AIEntity AIEntity
    {
        set
        {
            var wardrobe = value == null ? null : value.m_Wardrobe;
            if (m_Wardrobe != wardrobe)
            {
                OnWardrobeChanged(m_Wardrobe, wardrobe);
            }
        }
    }

    private void Awake()
    {
        m_PortraitTexture = Manager.GetUIManager().PortraitManager.CreateCompatibleTexture2D();
        m_ModelPreviewImage = gameObject.AddComponent<RawImage>();
        m_MaterialInstance = Instantiate(m_ModelPreviewMaterial);
        m_ModelPreviewImage.material = m_MaterialInstance;
        m_ModelPreviewImage.texture = m_PortraitTexture;

        UpdatePortrait();
    }

    private void OnDestroy()
    {
        StopMonitoring(m_Wardrobe);
    }

    private void OnEnable()
    {
        m_MaterialInstance.mainTexture = m_PortraitTexture;
        m_ModelPreviewImage.FitToRect(GetComponent<RectTransform>());
        m_ModelPreviewImage.enabled = true;

        if (m_Wardrobe)
        {
            StartMonitoring(m_Wardrobe);
        }

        UpdatePortrait();
    }

    private void OnDisable()
    {
        StopMonitoring(m_Wardrobe);
    }

    public bool ValidTarget(AIEntity aiEntity)
    {
        return Manager.GetUIManager().PortraitManager.CanPhotograph(aiEntity);
    }

    private int GetWardrobeInstanceId()
    {
        return m_Wardrobe != null ? m_Wardrobe.WardrobeBuildInstance : 0;
    }

    private void OnWardrobeBuildInstanceChanged(Wardrobe wardrobe, int oldInstanceId, int newInstanceId)
    {
        UpdatePortrait();
    }

    /// <summary>
    /// The handler moves from the old wardrobe to the new one. It subscribes here only when the
    /// object is active, because OnEnable subscribes in the other case.
    /// </summary>
    private void OnWardrobeChanged(Wardrobe oldWardrobe, Wardrobe newWardrobe)
    {
        StopMonitoring(oldWardrobe);
        m_Wardrobe = newWardrobe;
        if (gameObject.activeInHierarchy)
        {
            StartMonitoring(m_Wardrobe);
        }

        UpdatePortrait();
    }

    private void StartMonitoring(Wardrobe wardrobe)
    {
        if ((wardrobe) != null)
        {
            wardrobe.WardrobeInstanceChanged += OnWardrobeBuildInstanceChanged;
        }
    }

    private void StopMonitoring(Wardrobe wardrobe)
    {
        if ((wardrobe) != null)
        {
            wardrobe.WardrobeInstanceChanged -= OnWardrobeBuildInstanceChanged;
        }
    }

    /// <summary>
    /// A portrait is requested only when the wardrobe build id is nonzero and differs from the last
    /// one drawn, so repeated calls for the same build reuse the texture. An id of 0, meaning no
    /// wardrobe, hides the image. The method returns early if Awake has not yet created the image.
    /// </summary>
    private void UpdatePortrait()
    {
        if (m_ModelPreviewImage == null)
        {
            return;
        }

        var wardrobeInstanceId = GetWardrobeInstanceId();
        if (wardrobeInstanceId != 0 && m_PortraitWardrobeInstanceId != wardrobeInstanceId)
        {
            m_PortraitWardrobeInstanceId = wardrobeInstanceId;
            Manager.GetUIManager().PortraitManager.GetPortrait(m_Wardrobe.GetComponent<AIEntity>(), m_PortraitTexture);
        }

        m_ModelPreviewImage.enabled = !(wardrobeInstanceId == 0);
    }
}
