using UnityEngine;

/// <summary>
/// This can be put on a Material Group (or array) to override the cube being used in shaders
/// </summary>
/// <remarks>
/// Keeps the material, but swaps the cubemaps used
/// </remarks>
public class Trailer_cubeMap_swapper : MonoBehaviour
{
    /// <summary>
    /// The preferred cubemap to use
    /// </summary>
    public Cubemap m_cubemap;
    /// <summary>
    /// These materials will have their cubemaps swapped out
    /// </summary>
    public Material[] m_materials;
    /// <summary>
    /// The old set of cubemaps, which will be put back after this is destroyed
    /// </summary>
    private Cubemap[] m_cubes;

    /// <summary>
    /// Set the cubemap
    /// </summary>
    private void Start()
    {
        // check
        if (m_cubemap != null) 
        {
            // setup
            m_cubes = new Cubemap[m_materials.Length];
            // loop
            for (int i = 0; i < m_materials.Length; i++) 
            {
                // check
                if (m_materials[i].HasProperty("_Cube")) 
                {
                    // Saved at the same index for OnDestroy; slots for materials without _Cube
                    // stay null. The cast throws if _Cube holds a non-cube texture.
                    m_cubes[i] = (Cubemap)m_materials[i].GetTexture("_Cube");
                    // Edits the material itself, so every renderer using it sees the new cube
                    // until restored.
                    m_materials[i].SetTexture("_Cube", m_cubemap);
                }
            }
        }
    }

    /// <summary>
    /// Put back cubemap
    /// </summary>
    private void OnDestroy()
    {
        // check
        if (m_cubemap != null) 
        {
            // loop
            for (int i = 0; i < m_materials.Length; i++) 
            {
                // check
                if (m_materials[i].HasProperty("_Cube")) 
                {
                    // Same checks as Start, so only swapped materials are restored.
                    m_materials[i].SetTexture("_Cube", m_cubes[i]);
                }
            }
        }
    }
}
