/*
 * Makes a light, or an array of lights, and optionally a mesh material's colour flicker. A stack
 * of random durations drives it: when the timer passes the top duration, the on/off state toggles
 * and that entry is popped. An empty stack is refilled by Reset_flickers. Illumination fades
 * between 0 and 1 at 1/m_fade_time per second, so 0.06 gives a full fade in 0.06 s. Mesh colours
 * are quantised to tenths and cached in a static dictionary shared by every instance, so equal
 * states reuse one Material.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Fx_light_flicker : MonoBehaviour
{
	public Light m_light;

	public Light[] m_lights;

	private float m_illumination = 1f;

	private float m_max_intensity;

	private float[] m_max_intensities;

	private bool is_on = true;

	public float m_fade_time = 0.06f;

	public int m_max_flickers = 5;

	public float m_min_flicker_time = 0.02f;

	public float m_max_flicker_time = 0.2f;

	public float m_min_long_time = 1f;

	public float m_max_long_time = 6f;

	public float m_intensity_boost = 1f;

	private string m_ColorPropertyName = "_Color";

	public MeshRenderer m_mesh;

	private float m_timer;

	private Color m_MeshColor;

	private float m_InitialAlpha;

	private Stack m_flickers;

	public static Dictionary<int,Material> ms_ColMats = new Dictionary<int, Material>();

	private void Start()
	{
		if (m_light == null)
		{
			m_light = GetComponent<Light>();
		}
		if (m_light != null)
		{
			m_max_intensity = m_light.intensity;
		}
		if (m_lights.Length > 0)
		{
			m_max_intensities = new float[m_lights.Length];
			for (int i = 0; i < m_lights.Length; i++)
			{
				m_max_intensities[i] = m_lights[i].intensity;
			}
			// With an array present, the single light is dropped so Update_light only drives the
			// array.
			m_light = null;
		}
		if (m_mesh == null)
		{
			CameraFacingYLocked componentInChildren = base.transform.GetComponentInChildren<CameraFacingYLocked>();
			if (componentInChildren != null)
			{
				m_mesh = GetComponent<MeshRenderer>();
			}
		}
		if (m_mesh != null)
		{
			if (m_mesh.sharedMaterial.HasProperty(m_ColorPropertyName))
			{
				m_MeshColor = m_mesh.sharedMaterial.GetColor(m_ColorPropertyName);
			}
			else
			{
				// Shaders without _Color fall back to _TintColor; if neither exists, m_MeshColor
				// keeps its default value.
				m_ColorPropertyName = "_TintColor";
				if (m_mesh.sharedMaterial.HasProperty(m_ColorPropertyName))
				{
					m_MeshColor = m_mesh.sharedMaterial.GetColor(m_ColorPropertyName);
				}
			}
			m_InitialAlpha = m_MeshColor.a;
		}
		if (m_max_flickers < 1)
		{
			m_max_flickers = 1;
		}
		m_flickers = new Stack();
		is_on = true;
		m_illumination = 1f;
		m_timer = 0f;
		// The first lit period is a single random length, after which the toggle turns the light
		// off and the empty stack triggers Reset_flickers.
		m_flickers.Push(UnityEngine.Random.Range(0f, m_max_long_time));
	}

	private void Reset_flickers()
	{
		// The result is always even. For example, with m_max_flickers 5, the integer Range yields
		// 1 to 4, giving 2, 4, 6 or 8 entries.
		int num = UnityEngine.Random.Range(1, m_max_flickers) * 2;
		is_on = false;
		m_illumination = 0f;
		m_timer = 0f;
		m_flickers.Clear();
		// Pushed first, so it is popped last. Counting from the off state, it times a lit period
		// after an odd number of short toggles.
		m_flickers.Push(UnityEngine.Random.Range(m_min_long_time, m_max_long_time));
		for (int i = 1; i < num; i++)
		{
			m_flickers.Push(UnityEngine.Random.Range(m_min_flicker_time, m_max_flicker_time));
		}
	}

	private void Update()
	{
		if (m_flickers == null)
		{
			return;
		}
		if (is_on && m_illumination < 1f)
		{
			m_illumination += 1f / m_fade_time * Time.deltaTime;
			// Update_light only runs while fading, so lights and materials stay untouched once
			// fully on or off.
			Update_light();
		}
		else if (!is_on && m_illumination > 0f)
		{
			m_illumination -= 1f / m_fade_time * Time.deltaTime;
			Update_light();
		}
		if (m_flickers.Count == 0)
		{
			Reset_flickers();
		}
		m_timer += Time.deltaTime;
		if (m_timer > (float)m_flickers.Peek())
		{
			is_on = !is_on;
			m_timer = 0f;
			m_flickers.Pop();
		}
	}

	private void Update_light()
	{
		m_illumination = Mathf.Clamp01(m_illumination);
		if (m_light != null)
		{
			m_light.intensity = m_illumination * m_max_intensity * m_intensity_boost;
		}
		for (int i = 0; i < m_lights.Length; i++)
		{
			m_lights[i].intensity = m_illumination * m_max_intensities[i] * m_intensity_boost;
		}
		if (!(m_mesh != null) || !(m_mesh.sharedMaterial != null))
		{
			return;
		}
		// Truncates to tenths. For example, illumination 0.57 with initial alpha 1 gives alpha
		// 0.5.
		float num = (float)((int)(m_illumination * m_InitialAlpha * 10f)) / 10f;
		m_MeshColor.a = num;
		float num2 = (float)((int)(m_illumination * m_intensity_boost * 10f)) / 10f;
		// Builds a key from the quantised self-illumination, alpha and RGB, so different colours
		// or levels map to separate cached materials.
		int num3 = ((long)(num2 * 100f * 10000f) + (long)((double)m_MeshColor.a * 255.0 * 255.0 * 255.0 * 255.0)).GetHashCode();
		num3 += (int)(m_MeshColor.r * 255f * 255f * 255f);
		num3 += (int)(m_MeshColor.g * 255f * 255f);
		num3 += (int)(m_MeshColor.b * 255f);
		if (ms_ColMats.ContainsKey(num3))
		{
			m_mesh.sharedMaterial = ms_ColMats[num3];
			return;
		}
		// The copy starts from the current shared material, which may itself be a cached variant.
		Material material = new Material(m_mesh.sharedMaterial);
		material.name += m_MeshColor;
		material.SetFloat("_SelfIllum", num2);
		material.SetColor(m_ColorPropertyName, m_MeshColor);
		m_mesh.sharedMaterial = material;
		ms_ColMats[num3] = material;
	}

	private void OnDisable()
	{
	}
}
