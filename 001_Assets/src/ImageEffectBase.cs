using UnityEngine;

/// <summary>
/// Base of the camera image effects: the effect's shader and the material made from it, created the
/// first time it is used and destroyed with the effect. Without a supported shader the effect turns
/// itself off.
/// </summary>
[RequireComponent(typeof(Camera))]
public class ImageEffectBase : MonoBehaviour
{
    public Shader shader;

    private Material m_Material;

    protected virtual void Start()
    {
        if (!shader || !shader.isSupported)
        {
            enabled = false;
        }
    }

    protected Material material
    {
        get
        {
            if (m_Material == null)
            {
                m_Material = new Material(shader);
                m_Material.hideFlags = HideFlags.HideAndDontSave;
            }
            return m_Material;
        }
    }

    protected virtual void OnDisable()
    {
        if (m_Material)
        {
            DestroyImmediate(m_Material);
        }
    }
}
