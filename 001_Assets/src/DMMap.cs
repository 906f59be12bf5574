using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The map: keeps the icons of the map layer, scales them with the zoom, and makes the simple icons
/// that follow a target.
/// </summary>
public class DMMap : MonoBehaviour
{
    public const string DmMapLayerName = "DMMap";

    public static DMMap instance;

    public MapOrientation orientation = MapOrientation.XZ;

    [Tooltip("Shader of the icon materials")]
    public Shader iconShader;

    [Tooltip("How icons scale: with the zoom, not at all, or with the zoom times each icon's own scale")]
    public IconScaleMode iconScaleMode = IconScaleMode.ScaleWithZoom;

    public float iconScale = 1f;

    [HideInInspector]
    public GameObject iconContainer;

    protected readonly List<DMMapIcon> m_Icons = new List<DMMapIcon>();
    protected readonly List<Transform> m_SimpleIcons = new List<Transform>();
    protected float m_Zoom = 1f;

    void Awake()
    {
        instance = this;
    }

    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    /// <summary>
    /// True for the map layer, the layer of icons and their colliders.
    /// </summary>
    public static bool MapLayer(int layer)
    {
        return layer == LayerMask.NameToLayer(DmMapLayerName);
    }

    public void CreateIconContainer()
    {
        if (iconContainer == null)
        {
            iconContainer = new GameObject("DMMapIcons");
            iconContainer.transform.SetParent(transform, false);
        }
    }

    public void Add(DMMapIcon icon)
    {
        if (!m_Icons.Contains(icon))
        {
            m_Icons.Add(icon);
        }
    }

    public void Remove(DMMapIcon icon)
    {
        m_Icons.Remove(icon);
    }

    public float GetIconScaleFactor(IconScaleMode scaleMode)
    {
        return scaleMode == IconScaleMode.NoScale ? iconScale : iconScale * m_Zoom;
    }

    public float GetIconScaleFactor(DMMapIcon icon)
    {
        float scale = GetIconScaleFactor(icon.scaleWithZoom ? iconScaleMode : IconScaleMode.NoScale);
        return iconScaleMode == IconScaleMode.DefinedPerIcon ? scale * icon.m_ScaleIcon : scale;
    }

    public void SetScale(DMMapIcon icon)
    {
        if (icon.iconGO != null)
        {
            icon.iconGO.transform.localScale = Vector3.one * GetIconScaleFactor(icon);
        }
    }

    /// <summary>
    /// The map view sets the inverse of its zoom, so icons keep their size on screen.
    /// </summary>
    public void SetZoom(float zoom)
    {
        m_Zoom = zoom;
        foreach (DMMapIcon icon in m_Icons)
        {
            SetScale(icon);
            icon.OnScaleChanged();
        }
        foreach (Transform simpleIcon in m_SimpleIcons)
        {
            simpleIcon.localScale = Vector3.one * GetIconScaleFactor(iconScaleMode);
        }
    }

    /// <summary>
    /// A copy of the template on the map layer, as a child of the target so that it follows it.
    /// </summary>
    public Transform AddSimpleIcon(Transform template, Transform target)
    {
        Transform simpleIcon = Instantiate(template);
        simpleIcon.SetParent(target, false);
        simpleIcon.localPosition = Vector3.zero;
        simpleIcon.localScale = Vector3.one * GetIconScaleFactor(iconScaleMode);
        simpleIcon.gameObject.layer = LayerMask.NameToLayer(DmMapLayerName);
        m_SimpleIcons.Add(simpleIcon);
        return simpleIcon;
    }

    public void DestroySimpleIcon(Transform simpleIcon)
    {
        m_SimpleIcons.Remove(simpleIcon);
        Destroy(simpleIcon.gameObject);
    }
}
