/*
 * Shows a shading overlay over a ScrollRect only while the content is taller than the scroll rect,
 * rechecking on enable and every frame. Awake caches the ScrollRect and replaces the prefab
 * reference in m_Shading with an instance parented here, both of which the later checks use.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(ScrollRect))]
public class ScrollerShadingUi : MonoBehaviour
{

    public RectTransform m_Shading;

    protected ScrollRect m_ScrollRect;
    protected RectTransform ScrollRectTransform { get { return m_ScrollRect.transform as RectTransform; } }
    protected RectTransform ContentRectTransform { get { return m_ScrollRect.content; } }

    private void Awake()
    {
        m_ScrollRect = GameObjectExtensions.GetComponent<ScrollRect>(gameObject, true);
        m_Shading = Instantiate(m_Shading);
        m_Shading.transform.SetParent(transform, false);
    }

    /// <summary>
    /// SetActive is called only when the state actually changes.
    /// </summary>
    protected void ShowShading(bool show)
    {
        if (show != m_Shading.gameObject.activeSelf)
        {
            m_Shading.gameObject.SetActive(show);
        }
    }

    private void UpdateShadingVisibility()
    {
        ShowShading(ContentRectTransform.rect.height > ScrollRectTransform.rect.height);
    }

    private void OnEnable()
    {
        UpdateShadingVisibility();
    }

    private void Update()
    {
        UpdateShadingVisibility();
    }
}
