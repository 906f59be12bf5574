using UnityEngine;

/// <summary>
/// Attach this script to an object to set the render queues of its Renderer's materials ('flat' objects Z ordering)
/// </summary>
/// <remarks>
/// Transparent: 3000
/// Overlay: 4000
/// </remarks>
[AddComponentMenu("Rendering/SetRenderQueue")]
public class SetRenderQueue : MonoBehaviour
{

    [SerializeField]
    protected int[] m_queues = new int[]{3000};  


    protected void Awake()
    {
        // Reading materials gives this renderer its own copies, so other objects keep their
        // queues.
        var m = GetComponent<Renderer>().materials;
        // Stops at the shorter array.
        for (int i = 0; i < m.Length && i < m_queues.Length; ++i)
        {
            m[i].renderQueue = m_queues[i];
        }
    }
}
