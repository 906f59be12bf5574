using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// The area around the camera in which the world is drawn in full: its radius, whether the camera
/// has just moved fast, the bubble's own lights, and the turrets it switches.
/// </summary>
public class RenderBubble : MonoBehaviour
{
    /// <summary>
    /// A behaviour that the bubble switches on inside it and off outside it.
    /// </summary>
    public class BehaviourWrapper
    {
    }

    private static RenderBubble ms_Instance;

    [Tooltip("Radius of the bubble around the camera")]
    public float radius = 40f;

    [Tooltip("Lights lit only while the custom camera renders")]
    public Light[] m_Lights = new Light[0];

    /// <summary>
    /// Seconds left of fast camera movement, counted down in real time.
    /// </summary>
    [HideInInspector]
    public float m_CameraMovedFast;

    protected readonly List<BehaviourWrapper> m_Turrets = new List<BehaviourWrapper>();

    /// <summary>
    /// Mesh streams inside the bubble that are switched on.
    /// </summary>
    public readonly List<MeshRenderStream> m_REnabledStreaming = new List<MeshRenderStream>();

    public static RenderBubble Get()
    {
        return ms_Instance;
    }

    void Awake()
    {
        if (ms_Instance == null)
        {
            ms_Instance = this;
        }
    }

    void OnDestroy()
    {
        if (ms_Instance == this)
        {
            ms_Instance = null;
        }
    }

    void Update()
    {
        if (m_CameraMovedFast > 0f)
        {
            m_CameraMovedFast = Mathf.Max(0f, m_CameraMovedFast - Time.unscaledDeltaTime);
        }
    }

    public void EnableLights()
    {
        SetLights(true);
    }

    public void DisableLights()
    {
        SetLights(false);
    }

    private void SetLights(bool lightsEnabled)
    {
        foreach (Light bubbleLight in m_Lights)
        {
            if (bubbleLight != null)
            {
                bubbleLight.enabled = lightsEnabled;
            }
        }
    }

    public void RemoveTurret(BehaviourWrapper turret)
    {
        m_Turrets.Remove(turret);
    }

    public void GetInfo(ref StringBuilder info)
    {
        info.AppendFormat(" RB radius: {0} turrets: {1} fast: {2:0.00}", radius, m_Turrets.Count, m_CameraMovedFast);
    }
}
