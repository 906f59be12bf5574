using UnityEngine;

/// <summary>
/// Provide a root object that acts as a container for instantiated UI prefabs at runtime. Instantiated in play mode...not editor mode.
/// </summary>
public class PrefabContainer : MonoBehaviour
{
    [Tooltip("Prefab to create")]
    public GameObject m_Prefab;

    [Tooltip("The prefab is only created while the container is enabled, when the container is disabled the prefab instance is destroyed")]
    public bool m_OnlyWhileEnabled;

    [Tooltip("True if prefab is created as a root object otherwise keep as child. Root prefab instance MUST be manually destroyed.")]
    public bool m_RootObject;

    protected GameObject m_PrefabInstance;

    // The instance of the prefab. Always access the instance via this property because the container
    // may choose to create the instance in some cases, such as deferred construction.
    public GameObject PrefabInstance
    {
        get
        {
            // Construction on demand is only done when not tied to enabled state, so those
            // instances exist only while enabled.
            if (m_PrefabInstance == null && m_OnlyWhileEnabled == false && m_Prefab != null)
            {
                Construct();
            }
            return m_PrefabInstance;
        }
    }

    /// <summary>
    /// Find the specified component on the instance.
    /// </summary>
    /// <param name="searchChildren"></param>
    public T GetComponentInInstance<T>(bool searchChildren = false) where T : MonoBehaviour
    {
        // Returns null when there is no prefab or instance; the argument only controls whether
        // inactive children are searched.
        return PrefabInstance == null ? null : PrefabInstance.GetComponentInChildren<T>(searchChildren);
    }

    private void Awake()
    {
        // If not lazily constructed to save memory, then construct now.
        if (Application.isPlaying && m_OnlyWhileEnabled == false)
        {
            Construct();
        }
    }

    private void OnEnable()
    {
        if (Application.isPlaying && m_OnlyWhileEnabled)
        {
            Construct();
        }
    }

    private void OnDisable()
    {
        if (Application.isPlaying && m_OnlyWhileEnabled && m_PrefabInstance != null)
        {
            // Destroy is deferred to the end of the frame, so the instance can still be read in
            // the same frame.
            Destroy(m_PrefabInstance.gameObject);
        }
    }

    // Required to provide greater specialization policies.
    private void Update()
    {
        UpdatePrefabContainer();
    }

    /// <summary>
    /// Construct the prefab while we are still a child of our parent.
    /// </summary>
    protected virtual void Construct()
    {
        // Repeated calls never make a second instance.
        if (m_PrefabInstance == null)
        {
            // We are not yet instantiated...
            GameObject prefabInstance = Instantiate(m_Prefab);
            if (prefabInstance == null)
                return;

            if (!m_RootObject)
            {
                // Passing false keeps the prefab's local layout rather than its world position.
                prefabInstance.transform.SetParent(transform, false);

                // The instance takes on the local scale of the prefab so it is presented consistently.
                prefabInstance.transform.localScale = m_Prefab.transform.localScale;
            }
            m_PrefabInstance = prefabInstance;
        }
        // if
    }

    public GameObject Prefab { get { return m_Prefab; } }

    protected virtual void UpdatePrefabContainer()
    {
    }
}
