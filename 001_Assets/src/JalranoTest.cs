/*
 * On start, swaps each renderer material whose name contains "IND_" or "XGEN_" for m_mat2 and
 * keeps all the others.
 */
using UnityEngine;
using Ionic.Zip;
using System.Linq;
using UnityEngine.EventSystems;

public class JalranoTest : MonoBehaviour {

    public Material m_mat1;
    public Material m_mat2;

    void Start()
    {
        MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
        // The materials are gathered into a new array because editing elements of the array that
        // meshRenderer.materials returns does not apply them; the full array must be assigned
        // back.
        Material[] materials = new Material[meshRenderer.materials.Length];
        for (int i = 0; i < meshRenderer.materials.Length; i++)
        {
            if (meshRenderer.materials[i].name.Contains("IND_"))
            {
                materials[i] = m_mat2;
            }
            else if ((meshRenderer.materials[i].name.Contains("XGEN_")))
            {
                materials[i] = m_mat2;
            }
            else
            {
                materials[i] = meshRenderer.materials[i];
                continue;
            }
        }
        meshRenderer.materials = materials;
    }

    void Update()
    {
    }


}
