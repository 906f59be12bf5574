/*
 * Makes the inherited minimap icon pulse. Over each m_PulseTime seconds of unscaled time, its
 * scale grows from 1 to 2 times the minimap's icon scale factor while its tint alpha fades from 1
 * to 0, and then the cycle repeats. The tint is applied through a property block, so the shared
 * material is left unchanged.
 */
using UnityEngine;

public class DMMapPulseIcon : DMMapIconSR
{
    private float m_StartScale = 1f;
    private float m_FullScale = 2f;
    private MaterialPropertyBlock m_PropertyBlock;
    private Color m_MaterialColor;
    private int m_ColorPropertyId;

    public float m_PulseTime = 1f;

    protected override void Awake()
    {
        m_PropertyBlock = new MaterialPropertyBlock();
        base.Awake();
    }

    protected override void OnMapIconChanged()
    {
        m_Renderer = (MapIcon == null) ? null : MapIcon.GetComponentInChildren<Renderer>(true);
        if (m_Renderer != null)
        {
            m_ColorPropertyId = Shader.PropertyToID("_Tint");
            // The colour is read once for each new icon; Update changes only the alpha, so the RGB
            // values stay those of the material.
            m_MaterialColor = m_Renderer.sharedMaterial.GetColor(m_ColorPropertyId);
        }

        base.OnMapIconChanged();
    }

    private void Update()
    {
        if (gameObject.activeInHierarchy && MapIcon != null)
        {
            // Example: with m_PulseTime 1 at time 3.25, the alpha is 0.25, the scale is 1.25 times
            // the factor and the tint alpha is 0.75.
            float pulseAlpha = (Time.unscaledTime % m_PulseTime) / m_PulseTime;
            MapIcon.transform.localScale = Vector3.one * Mathf.Lerp(m_StartScale, m_FullScale, pulseAlpha) * Manager.GetMiniMap().GetIconScaleFactor(IconScaleMode.NoScale);

            if (m_Renderer)
            {
                m_MaterialColor.a = 1f - pulseAlpha;
                m_PropertyBlock.SetColor(m_ColorPropertyId, m_MaterialColor);
                m_Renderer.SetPropertyBlock(m_PropertyBlock);
            }
        }
    }
}
