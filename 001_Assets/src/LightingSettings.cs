/*
 * Holds the target lighting, fog and far-clip values for one District. LightingManager collects
 * one per district from its children and blends the scene toward them. It also keeps one instance
 * as a scratch snapshot of the current live values.
 */
using System;
using UnityEngine;

public class LightingSettings : MonoBehaviour
{
    public District m_District;

    [Header( " Custom fenriza Alloy and Unity Ambient settings" )]
    public Texture  m_AlloyRSM;
    [HideInInspector]
    public Cubemap  m_AlloyCube;
    /// <summary>
    /// The 2 to 6 range is enforced only by the inspector slider.
    /// </summary>
    [Range( 2f, 6f )]
    public float m_AlloyCubeIntensity = 2.0f;
    public Color    m_UnityAmbientColor      = Color.white;
    public float    m_UnityAmbientIntensity = 1;

    [Header( "NOTE: Lut Texture currently doesnt blend" )]
    [Header( "Amplify Color Effect" )]
    public Texture2D m_LutTexture;

    [Header( "Global Fog 5 Lives" )]
    public float    m_StartDistance     = 1.0f;
    public float    m_GlobalDensity     = 1.0f;
    public float    m_HeightScale       = 1;
    public float    m_Height            = 1;
    public Color    m_FogColor          = Color.white;
    public float    m_Threshold         =1;
    public float    m_FogGlowIntensity  = 1;
    public float    m_RainGlowIntensity = 1;

    [Header( "Camera" )]
    public float    m_FarClipPlane = 100.0f;

    /// <summary>
    /// Hidden from the inspector. LightingManager overwrites it for BossFight with the scene's
    /// original directional light intensity.
    /// </summary>
    [HideInInspector]
    public float    m_DirectionalLightIntensity = 0.0f;
}
