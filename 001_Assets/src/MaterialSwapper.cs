/*
 * Records a renderer's material array the first time it is needed, then lets callers paint every
 * slot with one material and later put that recorded array back. GetAllMaterialSwappers attaches
 * or reuses one swapper on each renderer under a transform, inactive ones included, so a whole
 * hierarchy can be swapped and reverted together.
 */
using System.Collections.Generic;
using UnityEngine;

public class MaterialSwapper : MonoBehaviour
{
	private Material[] m_OriginalMaterials;

	public bool m_IgnoreMe;

	private void Awake()
	{
		if(m_OriginalMaterials == null)
		{
			Init();
		}
	}

	public static MaterialSwapper GetMaterialSwapper(Transform t)
	{
		MaterialSwapper materialSwapper = t.GetComponent<MaterialSwapper>();
		if (materialSwapper == null)
		{
			materialSwapper = t.gameObject.AddComponent<MaterialSwapper>();
		}
		return materialSwapper;
	}

	public static MaterialSwapper[] GetAllMaterialSwappers(Transform t)
	{
		List<MaterialSwapper> list = new List<MaterialSwapper>();
		Renderer[] componentsInChildren = t.GetComponentsInChildren<Renderer>(true);
		Renderer[] array = componentsInChildren;
		foreach (Renderer renderer in array)
		{
			list.Add(GetMaterialSwapper(renderer.transform));
		}
		return list.ToArray();
	}

	private void Init()
	{
		if(m_OriginalMaterials == null)
		{
			if(GetComponent<Renderer>() != null)
			{
				m_OriginalMaterials = GetComponent<Renderer>().materials;
			}
		}
	}

	/// <summary>
	/// The new array matches the recorded slot count, so a renderer with three materials gets three
	/// copies of m.
	/// </summary>
	public void SwapAllMaterials(Material m)
	{
		Init();
		if(!m_IgnoreMe)
		{
			if (GetComponent<Renderer>() != null)
			{
				Material[] array = new Material[m_OriginalMaterials.Length];
				for (int i = 0; i < array.Length; i++)
				{
					array[i] = m;
				}
				GetComponent<Renderer>().materials = array;
			}
		}
	}

	public void RevertMaterials()
	{
		Init();
		if(!m_IgnoreMe)
		{
			if(GetComponent<Renderer>() != null)
			{
				GetComponent<Renderer>().materials = m_OriginalMaterials;
			}
		}
	}
}
