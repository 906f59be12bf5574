/*
 * Re-applies the inspector-set alpha, interactable, raycast-blocking and parent-ignoring values to
 * the sibling CanvasGroup every time this component is enabled. Awake logs a warning when the
 * running Unity version differs from FixVersion and caches the CanvasGroup that OnEnable writes
 * to.
 */
using UnityEngine;

[RequireComponent(typeof (CanvasGroup))]
public class CanvasGroupFix : MonoBehaviour
{
    protected const string FixVersion = "4.6.0f3";
    protected CanvasGroup m_CanvasGroup;

    public float m_Alpha;
    public bool m_Interactable;
    public bool m_BlocksRayCasts;
    public bool m_IgnoreParentGroups;

    void Awake()
    {
        if (!Application.unityVersion.Equals(FixVersion))
        {
            Debug.LogWarning(string.Format(
                    "CanvasGroupFix component is required to fix a bug known to be in version {0}, current version is {1} this fix may no longer be required.",
                    FixVersion, Application.unityVersion));
        }

        m_CanvasGroup = GetComponent<CanvasGroup>();
    }

    void OnEnable()
    {
        m_CanvasGroup.alpha = m_Alpha;
        m_CanvasGroup.interactable = m_Interactable;
        m_CanvasGroup.blocksRaycasts = m_BlocksRayCasts;
        m_CanvasGroup.ignoreParentGroups = m_IgnoreParentGroups;
    }
}
