/*
 * Switches a neon renderer between a lit and an off look. Awake records the shared material and
 * its _IllumIntensity. On, Off and SetColor set fields, then UpdateState applies them by palette
 * colour, by illumination level, or by swapping materials.
 */
using UnityEngine;

public class NeonLight : MonoBehaviour
{
	[HideInInspector]
	public FX_PaletteManager m_paletteManager;

	[HideInInspector]
	public int m_OnColorIndex = -1;

	[HideInInspector]
	public int m_OffColorIndex = -1;

	[System.Obsolete]
	public bool m_UsePalettManager;

	private Material m_DefaultMaterial;

	public Material m_InactiveMaterial;

	private float m_InitialIllumination;

	private Material m_ActiveMaterial;

	private bool m_IsOn = true;

	public void Awake()
	{
		if (GetComponent<Renderer>() != null && GetComponent<Renderer>().sharedMaterial != null)
		{
			m_InitialIllumination = GetComponent<Renderer>().sharedMaterial.GetFloat("_IllumIntensity");
		}
		// The active and default materials both start as the renderer's shared material, so
		// RevertActiveMaterial returns to it.
		m_ActiveMaterial = GetComponent<Renderer>().sharedMaterial;
		m_DefaultMaterial = m_ActiveMaterial;
		if (null == m_InactiveMaterial)
		{
			Debug.LogError("no Inactive material in " + Utils.fullname(base.transform));
		}
	}

	public void Activate(bool activate)
	{
		if (activate)
		{
			On();
		}
		else
		{
			Off();
		}
	}

	public void On()
	{
		m_IsOn = true;
		UpdateState();
	}

	public void Off()
	{
		m_IsOn = false;
		UpdateState();
	}

	private void UpdateState()
	{
		if (m_UsePalettManager)
		{
			SetColor(m_IsOn ? m_OnColorIndex : m_OffColorIndex);
		}
		else if (m_InactiveMaterial == null)
		{
			// Without an inactive material, the intensity is changed on the renderer's own
			// material instance, and the shared material is left alone.
			GetComponent<Renderer>().material.SetFloat("_IllumIntensity", m_IsOn ? m_InitialIllumination : 0f);
		}
		else
		{
			GetComponent<Renderer>().sharedMaterial = ((!m_IsOn) ? m_InactiveMaterial : m_ActiveMaterial);
		}
	}

	[System.Obsolete]
	private void SetColor(int index)
	{
		GetComponent<Renderer>().material.SetColor("_Color", m_paletteManager.fxPalettes[index].baseColor);
	}

	/// <summary>
	/// Stored as the active material. When an inactive material is set, it shows at once while on
	/// and is kept for the next On while off.
	/// </summary>
	public void SetColor(Material mat)
	{
		m_ActiveMaterial = mat;
		UpdateState();
	}

	public void RevertActiveMaterial()
	{
		m_ActiveMaterial = m_DefaultMaterial;
		UpdateState();
	}
}
