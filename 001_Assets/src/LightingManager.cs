/*
 * Blends lighting and camera post-effect values toward the LightingSettings of the district the
 * camera is looking at. Start collects the child LightingSettings into an array indexed by
 * District and subscribes to camera movement. When the district changes, ChangeToSettings
 * snapshots the live scene values into m_From, a scratch LightingSettings on a GameObject made in
 * Awake, and points m_To at the target district. Logic then interpolates from m_From to m_To over
 * m_BlendTime seconds and disables the LogicUpdater once the blend is finished. Because m_From is
 * always the current live state, a new district can interrupt a running blend without a visible
 * jump.
 */
using UnityEngine;

public class LightingManager : MonoBehaviour, LogicUpdater.ILogicUpdater
{
    public  float m_BlendTime = 3f;

    /// <summary>
    /// Indexed by (int)District. A slot stays null for districts that have no settings child.
    /// </summary>
    LightingSettings[]    m_DistrictSettings;
    LightingSettings      m_From;
    LightingSettings      m_To;

    float                 m_Timer;
    LogicUpdater          m_LogicUpdater;

    District              m_DistrictLookingAt = District.Tutorial;
    public bool           m_RealTimeUpdate = false;

    AmplifyColorEffect    m_AmplifyColorEffect;
    GlobalFog5LivesC      m_GlobalFog5Lives;
    Fx_AlloyGlobalCubeMapProperties m_AlloyGlobalCubeMapProperties;

    GameObject            m_GO;
    Light                 m_DirectionalLight;
    /// <summary>
    /// Intensity the scene's directional light had before Awake zeroed it. Start gives this value
    /// to the BossFight settings.
    /// </summary>
    float                 m_DirectionalLightIntensity = 1f;

    public RenderTexture capturedFromRT;

    /// <summary>
    /// Number of further Logic calls that keep running after the blend ends. ForceUpdate sets it to
    /// 10.
    /// </summary>
    public int            m_ForceUpdate;

    Camera                m_Cam;

    void Awake()
    {
        m_GO = new GameObject();
        m_From = m_GO.AddComponent<LightingSettings>();

        // Takes the first directional light that FindObjectsOfType returns. The light starts off
        // with zero intensity, so only a district whose m_DirectionalLightIntensity is above 0
        // brings it back in Logic.
        Light[] lights = FindObjectsOfType<Light>();
        for( int i = 0; i < lights.Length; ++i )
        {
            if( lights[i].type == LightType.Directional )
            {
                m_DirectionalLight = lights[i];
                m_DirectionalLight.enabled = false;
                m_DirectionalLightIntensity = m_DirectionalLight.intensity;

                m_DirectionalLight.intensity = 0;
                m_DirectionalLight.enabled = false;

                break;
            }
        }

        // A 256x16 linear half-float target. ChangeToSettings copies the current RSM texture into
        // it, and Logic uses it as the blend source for that texture.
        capturedFromRT = new RenderTexture( 256, 16, 0, RenderTextureFormat.ARGBHalf, RenderTextureReadWrite.Linear );
    }

    void Start()
    {
        m_RealTimeUpdate  = false;
        m_LogicUpdater = GetComponent<LogicUpdater>();
        // Stays off until ChangeToSettings starts a blend.
        m_LogicUpdater.enabled = false;
        LightingSettings[] districts = GetComponentsInChildren<LightingSettings>();
        {
            m_DistrictSettings = new LightingSettings[(int)District.COUNT];
            for( int i = 0; i < districts.Length; ++i )
            {
                // The first settings found for a district wins. Later ones are logged and ignored,
                // although the BossFight intensity below is still written to them.
                if( m_DistrictSettings[(int)districts[i].m_District] == null )
                {
                    m_DistrictSettings[(int)districts[i].m_District] = districts[i];
                }
                else
                {
                    Debug.LogError( "Multiple lighting settings found for district: " + districts[i].m_District );
                }

                if( districts[i].m_District == District.BossFight )
                {
                    // Other districts keep the field's default of 0, so the directional light
                    // fades out when leaving the boss fight.
                    districts[i].m_DirectionalLightIntensity = m_DirectionalLightIntensity;
                }
            }
        }

        if( Manager.ptr != null )
        {
            Manager.GetCamera().OnCameraMoved += OnCameraMoved;
        }

        m_Cam = sCamera.main;
        if( m_Cam == null )
            m_Cam = FindObjectOfType<Camera>();

        m_AmplifyColorEffect = m_Cam.GetComponent<AmplifyColorEffect>();
        m_GlobalFog5Lives    = m_Cam.GetComponent<GlobalFog5LivesC>();
        m_AlloyGlobalCubeMapProperties = ( Fx_AlloyGlobalCubeMapProperties )FindObjectOfType( typeof( Fx_AlloyGlobalCubeMapProperties ) );

        // Both calls snapshot the same live values, since no Logic runs between them. The second
        // call replaces m_To, so the first blend heads to Tutorial, which matches the initial
        // m_DistrictLookingAt.
        ChangeToSettings( District.RedLight );
        ChangeToSettings( District.Tutorial );
    }

    public void ForceUpdate()
    {
        if( m_LogicUpdater != null ) m_LogicUpdater.enabled = true;
        // Logic decrements before its stop check, so the updater runs for 10 more calls even if
        // the blend already finished.
        m_ForceUpdate = 10;
    }

    void OnApplicationFocus( bool focusStatus)
    {
        if( focusStatus )
        {
            ForceUpdate();
        }
    }

    void OnCameraMoved( Vector3 worldPos )
    {
        District districtLookedAt = m_DistrictLookingAt;

        UpdateLookAtDistrict( worldPos );

        // Settings change only when the looked-at district changes, not on every camera move.
        if( districtLookedAt != m_DistrictLookingAt )
        {
            ChangeToSettings( m_DistrictLookingAt );
        }
    }

    private void UpdateLookAtDistrict( Vector3 worldPos )
    {
        District district = TileMap.Get().GetDistrict( worldPos );

        switch( district )
        {
        // NONE and COUNT leave m_DistrictLookingAt unchanged, so areas outside any district keep
        // the previous lighting.
        case District.NONE:
            break;
        case District.COUNT:
            break;
        default:
            m_DistrictLookingAt = district;
            break;
        }
    }

    private void ChangeToSettings( District d )
    {
        // A district without settings does nothing. The timer is not reset and any running blend
        // continues.
        if( m_DistrictSettings[(int)d] != null )
        {
            m_Timer = 0f;
            m_LogicUpdater.enabled = true;
            m_To = m_DistrictSettings[(int)d];

            //--- FROM -------------------
            // Unity settings
            m_From.m_UnityAmbientColor = RenderSettings.ambientLight;
            m_From.m_UnityAmbientIntensity = RenderSettings.ambientIntensity;

            // Alloy
            if( m_AlloyGlobalCubeMapProperties != null )
            {
                m_From.m_AlloyCubeIntensity = m_AlloyGlobalCubeMapProperties._CubeGlobalIntensity;
                m_From.m_AlloyRSM           = m_AlloyGlobalCubeMapProperties._RSMGlobal;
            }

            // Amplify
            if (m_AmplifyColorEffect == null)
            {
                // These components are fetched again here in case they were missing from the
                // camera when Start ran.
                m_AmplifyColorEffect = m_Cam.GetComponent<AmplifyColorEffect>();
            }

            // fog
            if( m_GlobalFog5Lives == null )
            {
                m_GlobalFog5Lives = m_Cam.GetComponent<GlobalFog5LivesC>();
            }

            if( m_GlobalFog5Lives != null )
            {
                m_From.m_StartDistance      = m_GlobalFog5Lives.startDistance;
                m_From.m_GlobalDensity      = m_GlobalFog5Lives.globalDensity;
                m_From.m_HeightScale        = m_GlobalFog5Lives.heightScale;
                m_From.m_Height             = m_GlobalFog5Lives.height;
                m_From.m_FogColor           = m_GlobalFog5Lives.AmbientFogColor;
                m_From.m_Threshold          = m_GlobalFog5Lives.threshhold;
                m_From.m_FogGlowIntensity   = m_GlobalFog5Lives.fogGlowIntensity;
                m_From.m_RainGlowIntensity  = m_GlobalFog5Lives.rainGlowIntensity;
            }

            // camera
            m_From.m_FarClipPlane = m_Cam.farClipPlane;

            // directional light
            if( m_DirectionalLight != null )
            {
                m_From.m_DirectionalLightIntensity = m_DirectionalLight.intensity;
            }

            if( m_AlloyGlobalCubeMapProperties != null )
            {
                // we could optimise this and do it once per level instead of for each district...but it's not THAT expensive
                capturedFromRT = FX_Blit.Blit( m_AlloyGlobalCubeMapProperties._RSMGlobal, null, capturedFromRT, 0, -1, FX_Blit.BlendType.Copy, FX_Blit.GammaConversion.none );
            }
        }
    }

    public void Logic()
    {
        // Unscaled time keeps the blend moving when the time scale is 0. Example: with m_BlendTime
        // 3, after 1.5 s the blend is 0.5, so a fog density going from 1 to 3 reads 2.
        m_Timer   += Time.unscaledDeltaTime;
        float blend = Mathf.Clamp01( m_Timer / m_BlendTime );

        if (m_ForceUpdate > 0)
        {
            --m_ForceUpdate;
        }

        // The stop check comes before the values are applied, so the final call still writes the
        // fully blended values.
        if( m_Timer >= m_BlendTime && !m_RealTimeUpdate && m_ForceUpdate<=0 )
        {
            m_LogicUpdater.enabled = false;
        }

        //--- UNITY ------------
        RenderSettings.ambientLight     = Color.Lerp( m_From.m_UnityAmbientColor, m_To.m_UnityAmbientColor, blend );
        RenderSettings.ambientIntensity = Mathf.Lerp( m_From.m_UnityAmbientIntensity, m_To.m_UnityAmbientIntensity, blend );

        //--- ALLOY ---
        if( m_AlloyGlobalCubeMapProperties != null )
        {
            m_AlloyGlobalCubeMapProperties._RSMGlobal              = FX_Blit.Blit( capturedFromRT, m_To.m_AlloyRSM, m_AlloyGlobalCubeMapProperties._RSMGlobal, blend, -1, FX_Blit.BlendType.Alpha, FX_Blit.GammaConversion.none );
            m_AlloyGlobalCubeMapProperties._CubeGlobalIntensity    = Mathf.Lerp( m_From.m_AlloyCubeIntensity, m_To.m_AlloyCubeIntensity, blend );
            
        }

        //--- AMPLIFY ------
        if( m_AmplifyColorEffect != null )
        {
            // The LUT is handed to the effect's own BlendTo on every call rather than being
            // interpolated here.
            m_AmplifyColorEffect.BlendTo( m_To.m_LutTexture, m_BlendTime, null );
        }

        //--- GLOBAL FOG 5 LIVES ------
        if( m_GlobalFog5Lives != null )
        {
            m_GlobalFog5Lives.startDistance     = Mathf.Lerp( m_From.m_StartDistance, m_To.m_StartDistance, blend );
            m_GlobalFog5Lives.globalDensity     = Mathf.Lerp( m_From.m_GlobalDensity, m_To.m_GlobalDensity, blend );
            m_GlobalFog5Lives.heightScale       = Mathf.Lerp( m_From.m_HeightScale, m_To.m_HeightScale, blend );
            m_GlobalFog5Lives.height            = Mathf.Lerp( m_From.m_Height, m_To.m_Height, blend );
            m_GlobalFog5Lives.AmbientFogColor   = Color.Lerp( m_From.m_FogColor, m_To.m_FogColor, blend );
            m_GlobalFog5Lives.threshhold        = Mathf.Lerp( m_From.m_Threshold, m_To.m_Threshold, blend );
            m_GlobalFog5Lives.fogGlowIntensity  = Mathf.Lerp( m_From.m_FogGlowIntensity, m_To.m_FogGlowIntensity, blend );
            m_GlobalFog5Lives.rainGlowIntensity = Mathf.Lerp( m_From.m_RainGlowIntensity, m_To.m_RainGlowIntensity, blend );
        }

        //--- CAMERA -----------
        m_Cam.farClipPlane = Mathf.Lerp( m_From.m_FarClipPlane, m_To.m_FarClipPlane, blend );

        //--- DIRECTIONAL LIGHT BOSS FIGHT
        if( m_DirectionalLight != null )
        {
            m_DirectionalLight.intensity = Mathf.Lerp( m_From.m_DirectionalLightIntensity, m_To.m_DirectionalLightIntensity, blend );

            // The light's enabled state follows its intensity, so a blend to 0 switches it off and
            // a blend above 0 switches it on.
            if( m_DirectionalLight.enabled  && m_DirectionalLight.intensity <= 0 )
            {
                m_DirectionalLight.enabled = false;
            }
            else if( m_DirectionalLight.enabled == false && m_DirectionalLight.intensity > 0 )
            {
                m_DirectionalLight.enabled = true;
            }
        }
    }
}
