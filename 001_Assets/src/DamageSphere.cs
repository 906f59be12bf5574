/*
 * Keeps a static registry of timed damage spheres in a spatial grid and a linked list, and draws
 * those near the camera every frame. The first constructor call builds the shared materials, mesh,
 * property block, grid and list. Every constructor call then samples randomized visual values from
 * the destruction type at index _id and registers the sphere in both collections. UpdateAll is the
 * per-frame driver: it fades spheres whose death time has passed, removes them once their fade
 * time has also passed, and then calls UpdateForRender. UpdateForRender queries the grid, keeps at
 * most the 50 largest hits and issues one DrawMesh per sphere through a single shared property
 * block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DamageSphere : IPosition
{
    /// <summary>
    /// The grid and the list are created together and every sphere enters and leaves both, so the
    /// two always hold the same set.
    /// </summary>
    static SpatialGrid<DamageSphere> m_Spatial;
    /// <summary>
    /// UpdateAll and ClearAll read Next before unlinking the current node, so this list lets them
    /// remove spheres while walking it.
    /// </summary>
    static LinkedList<DamageSphere> m_All;

    //Simulation data
    public int m_ID;
    public Vector3 m_Pos;
    public float m_Radius;
    public float m_LifeTime;
    public float m_SphereFadeTime;

    //Visual data
    public float m_HeatGlowTime;
    public float m_HeatGlowFadeOutTime;
    public Color m_HeatColor;
    public float m_HeatIntensity;
    public float m_HeatVariation;
    public float m_heatGradientStrength;
    public float m_heatGradientPower;
    public float m_projectionScale;
    public float m_ParallaxScale;
    public float m_radiusGradientStrength;
    public float m_radiusGradientPower;
    public float m_alphaGradientStrength;
    public float m_alphaGradientPower;
    public float m_alpha;
    public float m_alphaTest;
    public bool m_alphaTestMode;
    public float m_VariationAlphaMask;
    public float m_VariationAlphaMaskInveresd;
    public Color m_am1_Color;
    public float m_am1_HeightOffset;
    public float m_am1_ClampMin;
    public float m_am1_ClampMax;
    public float m_am1_Strength;
    public float m_am1_AlphaAngleMask;
    public Color m_am2_Color;
    public float m_am2_HeightOffset;
    public float m_am2_ClampMin;
    public float m_am2_ClampMax;
    public float m_am2_Strength;
    public float m_am2_AlphaAngleMask;
    /// <summary>
    /// This is also the only stored record of spawn time: CalcHeat recovers the start as
    /// m_DeathTime minus m_LifeTime.
    /// </summary>
    public float m_DeathTime; //Used for timing and initiation of fade out

    public float m_alphaOnSpawn;            //Cached alpha value on spawn, so we can lerp back to this value when despawning
    public float m_am1_StrengthOnSpawn;     //Cached alpha mask 1 strengh value on spawn, so we can lerp back to...
    public float m_am2_StrengthOnSpawn;     //Cached alpha mask 2 strengh value on spawn, so we can lerp back to...

    static Mesh m_sphereMesh;
    static Material m_sphereMaterialAlphaBlend;
    static Material m_sphereMaterialAlphaTest;
    /// <summary>
    /// One block is shared by all spheres; UpdateForRender overwrites every property in it before
    /// each DrawMesh call.
    /// </summary>
    static MaterialPropertyBlock m_sphereMatPropBlock;
    /// <summary>
    /// Cached once with Shader.PropertyToID so the per-sphere Set calls each frame use integer IDs
    /// rather than string names.
    /// </summary>
    static int m_sphereMatPropBlockID_00;
    static int m_sphereMatPropBlockID_01;
    static int m_sphereMatPropBlockID_02;
    static int m_sphereMatPropBlockID_03;
    static int m_sphereMatPropBlockID_04;
    static int m_sphereMatPropBlockID_05;
    static int m_sphereMatPropBlockID_06;
    static int m_sphereMatPropBlockIDAM1COLOR;
    static int m_sphereMatPropBlockIDAM2COLOR;
    static int m_sphereMatPropBlockIDAlphaCutoff;
    static int m_sphereMatPropBlockIDDiffuse;
    static int m_sphereMatPropBlockIDNormal;
    static int m_sphereMatPropBlockIDMaterial;
    static int m_sphereMatPropBlockIDHeight;
    /// <summary>
    /// Found by object name on first construction; its m_destructiontype entries are indexed by
    /// each sphere's m_ID here and at every draw.
    /// </summary>
    static Fx_GlobalDamageDecal m_GlobalDamageDecal;

    /// <summary>
    /// _heatColorVariation is a lerp factor between the type's two heat colors, while the other
    /// variation arguments are fractional spreads for RandomVariation, so passing 0 for them
    /// reproduces the type's base values exactly.
    /// </summary>
    public DamageSphere(Vector3 _pos, 
                        float _radius, 
                        float _lifeTime, 
                        float _heatTime, 
                        float _heatFadeOutTime, 
                        float _heatColorVariation, 
                        float _heatVariation = 0.0f, 
                        int _id = 0, 
                        float _variationProjectionScale = 0.0f,
                        float _variationRadiusGradientStrength = 0.0f,
                        float _variactionRadiusGradientPower = 0.0f,
                        float _variationAlphaGradientStrength = 0.0f,
                        float _variationAlphaGradientPower = 0.0f,
                        float _variationAlphaMask1 = 0.0f,
                        float _variationAlphaMask2 = 0.0f,
                        float _SphereFadeTime = 10.0f)
    {
        //Create material instances
        if (m_sphereMaterialAlphaBlend == null)
        {
            //Create material instance
            m_sphereMaterialAlphaBlend = new Material(Manager.GetEffectManager().m_DamageSphereAlphaBlend);
            //Make sure it has the right keywords!
            m_sphereMaterialAlphaBlend.DisableKeyword("_ENVIRONMENTMAPMODE_RSRM");
            // Only the global cube environment keyword is left enabled, and it is set on the new
            // copy, so the effect manager's source material keeps its own keywords.
            m_sphereMaterialAlphaBlend.DisableKeyword("_ENVIRONMENTMAPMODE_RSRMCUBE");
            m_sphereMaterialAlphaBlend.EnableKeyword("_ENVIRONMENTMAPMODE_RSRMCUBEGLOBAL");
        }

        // Built the same way as the blend material; UpdateForRender picks between the two per
        // sphere from type.alphaTestMode.
        if (m_sphereMaterialAlphaTest == null)
        {
            //Create material instance
            m_sphereMaterialAlphaTest = new Material(Manager.GetEffectManager().m_sphereMaterialAlphaTest);
            //Make sure it has the right keywords!
            m_sphereMaterialAlphaTest.DisableKeyword("_ENVIRONMENTMAPMODE_RSRM");
            m_sphereMaterialAlphaTest.DisableKeyword("_ENVIRONMENTMAPMODE_RSRMCUBE");
            m_sphereMaterialAlphaTest.EnableKeyword("_ENVIRONMENTMAPMODE_RSRMCUBEGLOBAL");
        }       

        //Create Mesh
        if (m_sphereMesh == null)
        {
            // UpdateForRender scales this mesh by m_Radius on all three axes, so the mesh's own
            // size multiplies every sphere's world size.
            m_sphereMesh = FX_ProceduralSphere.Create(1.0f, 2);
        }

        //Local reference to destruction type
        if (m_GlobalDamageDecal == null)
        {
            // If no object with this exact name exists, Find returns null and this line throws, so
            // the manager must be present before the first sphere is created.
            m_GlobalDamageDecal = GameObject.Find("_GlobalFxManager(Clone)").GetComponent<Fx_GlobalDamageDecal>();
        }

        //Create material property blocks and corresponding property sheets
        if (m_sphereMatPropBlock == null)
        {
            // Properties are registered once. The initial textures come from entry 0, so
            // m_destructiontype must have at least one entry. UpdateForRender replaces these
            // textures with each sphere's own type before drawing.
            m_sphereMatPropBlock = new MaterialPropertyBlock();

            m_sphereMatPropBlock.AddVector  ("_DamageDecalDamageSphere_00",           Vector4.zero);
            m_sphereMatPropBlock.AddVector  ("_DamageDecalDamageSphere_01",           Vector4.zero);
            m_sphereMatPropBlock.AddVector  ("_DamageDecalDamageSphere_02",           Vector4.zero);
            m_sphereMatPropBlock.AddVector  ("_DamageDecalDamageSphere_03",           Vector4.zero);
            m_sphereMatPropBlock.AddVector  ("_DamageDecalDamageSphere_04",           Vector4.zero);
            m_sphereMatPropBlock.AddVector  ("_DamageDecalDamageSphere_05",           Vector4.zero);
            m_sphereMatPropBlock.AddVector  ("_DamageDecalDamageSphere_06",           Vector4.zero);
            m_sphereMatPropBlock.AddColor   ("_DamageDecalDamageSphere_AM1COLOR",     Color.grey);
            m_sphereMatPropBlock.AddColor   ("_DamageDecalDamageSphere_AM2COLOR",     Color.grey);
            m_sphereMatPropBlock.AddFloat   ("_DamageDecalDamageSphereAlphaCutoff",   0.5f);
            m_sphereMatPropBlock.AddTexture ("_DamageDecalDamageSphereDiffuse",       m_GlobalDamageDecal.m_destructiontype[0].diffuse);
            m_sphereMatPropBlock.AddTexture ("_DamageDecalDamageSphereNormal",        m_GlobalDamageDecal.m_destructiontype[0].normal);
            m_sphereMatPropBlock.AddTexture ("_DamageDecalDamageSphereMaterial",      m_GlobalDamageDecal.m_destructiontype[0].material);
            m_sphereMatPropBlock.AddTexture ("_DamageDecalDamageSphereHeight",        m_GlobalDamageDecal.m_destructiontype[0].height);

            m_sphereMatPropBlockID_00               = Shader.PropertyToID("_DamageDecalDamageSphere_00");
            m_sphereMatPropBlockID_01               = Shader.PropertyToID("_DamageDecalDamageSphere_01");
            m_sphereMatPropBlockID_02               = Shader.PropertyToID("_DamageDecalDamageSphere_02");
            m_sphereMatPropBlockID_03               = Shader.PropertyToID("_DamageDecalDamageSphere_03");
            m_sphereMatPropBlockID_04               = Shader.PropertyToID("_DamageDecalDamageSphere_04");
            m_sphereMatPropBlockID_05               = Shader.PropertyToID("_DamageDecalDamageSphere_05");
            m_sphereMatPropBlockID_06               = Shader.PropertyToID("_DamageDecalDamageSphere_06");
            m_sphereMatPropBlockIDAM1COLOR          = Shader.PropertyToID("_DamageDecalDamageSphere_AM1COLOR");
            m_sphereMatPropBlockIDAM2COLOR          = Shader.PropertyToID("_DamageDecalDamageSphere_AM2COLOR");
            m_sphereMatPropBlockIDAlphaCutoff       = Shader.PropertyToID("_DamageDecalDamageSphereAlphaCutoff");
            m_sphereMatPropBlockIDDiffuse           = Shader.PropertyToID("_DamageDecalDamageSphereDiffuse");
            m_sphereMatPropBlockIDNormal            = Shader.PropertyToID("_DamageDecalDamageSphereNormal");
            m_sphereMatPropBlockIDMaterial          = Shader.PropertyToID("_DamageDecalDamageSphereMaterial");
            m_sphereMatPropBlockIDHeight            = Shader.PropertyToID("_DamageDecalDamageSphereHeight");
        }

        if (m_Spatial == null)
        {
            // Because the grid and list are created only here, UpdateAll and ResetEverything can
            // treat a null m_All as meaning no sphere was ever made.
            m_Spatial = new SpatialGrid<DamageSphere>(50, 50, 50.0f, new Vector3(1000, 0.0f, 1000));
            m_All = new LinkedList<DamageSphere>();
        }

        // An _id outside m_destructiontype throws here, before the sphere is registered anywhere.
        DestructionType type = m_GlobalDamageDecal.m_destructiontype[_id];
        
        m_ID = _id;
        m_Pos = _pos;
        m_Radius = _radius;
        m_LifeTime = _lifeTime;
        // This is an absolute level time. For example, a sphere spawned at 12 s with a lifetime of
        // 30 s dies at 42 s, then fades until 42 s plus m_SphereFadeTime.
        m_DeathTime = Time.timeSinceLevelLoad + m_LifeTime;
        m_SphereFadeTime = _SphereFadeTime;

        m_HeatGlowTime = _heatTime;
        m_HeatGlowFadeOutTime = _heatFadeOutTime;
        // Color.Lerp clamps the factor: 0 gives heatColorA, 1 gives heatColorB and 0.5 gives their
        // midpoint.
        m_HeatColor = Color.Lerp(type.heatColorA, type.heatColorB, _heatColorVariation);

        // These three values share one spread, but each call draws its own random number, so they
        // vary independently within the same range.
        m_HeatIntensity                                 = RandomVariation   (_heatVariation, type.heatIntensity);
        m_heatGradientStrength                          = RandomVariation   (_heatVariation, type.heatGradientStrength);
        m_heatGradientPower                             = RandomVariation   (_heatVariation, type.heatGradientPower);
        m_projectionScale                               = RandomVariation   (_variationProjectionScale, type.projectionScale);
        m_ParallaxScale                                 = RandomVariation   (_variationProjectionScale, type.parallaxScale);
        m_radiusGradientStrength                        = RandomVariation   (_variationRadiusGradientStrength, type.radiusGradientStrength);
        m_radiusGradientPower                           = RandomVariation   (_variactionRadiusGradientPower, type.radiusGradientPower);
        m_alphaGradientStrength                         = RandomVariation   (_variationAlphaGradientStrength, type.alphaGradientStrength);
        m_alphaGradientPower                            = RandomVariation   (_variationAlphaGradientPower, type.alphaGradientPower);
        // One random factor scales all four channels, alpha included, and then the result is
        // doubled. For example, base (0.5, 0.5, 0.5, 1) with factor 1.1 becomes (1.1, 1.1, 1.1,
        // 2.2).
        m_am1_Color                                     = RandomVariation   (_variationAlphaMask1, type.am1_Color) * 2.0f;
        m_am1_HeightOffset                              =                   (type.am1_HeightOffset);
        m_am1_ClampMin                                  =                   (type.am1_ClampMin);
        m_am1_ClampMax                                  =                   (type.am1_ClampMax);
        m_am1_Strength                                  = RandomVariation   (_variationAlphaMask1, type.am1_Strength);
        // The cast truncates before the subtraction, so a stored value of 0 becomes -1.0 and 2
        // becomes 1.0.
        m_am1_AlphaAngleMask                            =(int)type.am1_alphaAngleMask - 1.0f;
        m_am2_Color                                     = RandomVariation   (_variationAlphaMask2, type.am2_Color) * 2.0f;         //Remember to multiply by two if above 1(HDR)
        m_am2_HeightOffset                              =                   (type.am2_HeightOffset);
        m_am2_ClampMin                                  =                   (type.am2_ClampMin);
        m_am2_ClampMax                                  =                   (type.am2_ClampMax);
        m_am2_Strength                                  = RandomVariation   (_variationAlphaMask2, type.am2_Strength);
        m_am2_AlphaAngleMask                            =(int)type.am2_alphaAngleMask - 1.0f;
        m_alpha                                         =                   (type.alpha);
        m_alphaTest                                     =                   (type.alphaTest);
        m_alphaTestMode                                 =                   (type.alphaTestMode);

        // These are snapshots taken after randomization. UpdateAll scales from them on every fade
        // frame, so the fade does not compound over frames.
        m_alphaOnSpawn = m_alpha;
        m_am1_StrengthOnSpawn = m_am1_Strength;
        m_am2_StrengthOnSpawn = m_am2_Strength;

        // Registration alone gets the sphere drawn and later removed; callers do not need to keep
        // a reference to it.
        m_Spatial.Add(this);
        m_All.AddLast(this);
          }

    public Vector3 GetPos()
    {
        return m_Pos;
    }
    /// <summary>
    /// Returns the squared distance without a square root. For example, a point offset by 3 on x
    /// and 4 on z gives 25.
    /// </summary>
    public float SqrDistToPoint(ref Vector3 _point)
    {
        Vector3 offset = _point - GetPos();
        return offset.sqrMagnitude;
    }

    /* ================================= Render logic ================================= */

    float CalcHeat()
    {
        // Heat is 1 for the first m_HeatGlowTime seconds after spawn, then eases to 0 over
        // m_HeatGlowFadeOutTime. For example, with glow 2 and fade 4, at 3 s the local time is 1,
        // the input is 0.75 and SmoothStep gives 0.84375.
        float startTime = m_DeathTime - m_LifeTime;
        float localTimeInSimm = Time.timeSinceLevelLoad - startTime;
        if(localTimeInSimm < m_HeatGlowTime)
        {
            return 1.0f;
        }

        localTimeInSimm -= m_HeatGlowTime;
        if(localTimeInSimm > m_HeatGlowFadeOutTime)
        {
            return 0.0f;
        }

        localTimeInSimm = Mathf.SmoothStep(0.0f, 1.0f, 1.0f - (localTimeInSimm / m_HeatGlowFadeOutTime));
        return localTimeInSimm;
    }

    /// <summary>
    /// Returns a uniform value between base*max(1-v, 0) and base*(1+v). For example, v 0.2 on base
    /// 10 gives 8 to 12, and v 1.5 clamps the low end so the range is 0 to 25.
    /// </summary>
    float RandomVariation(float variation, float baseValue)
    {
        float min = Mathf.Max(1.0f - variation, 0.0f);
        float max = 1.0f + variation;
        return UnityEngine.Random.Range(baseValue * min, baseValue * max);
    }

    /// <summary>
    /// A single factor is applied to every channel, so only brightness and alpha change while the
    /// channel ratios stay the same.
    /// </summary>
    Color RandomVariation(float variation, Color baseColor)
    {
        float min = Mathf.Max(1.0f - variation, 0.0f);
        float max = 1.0f + variation;
        float additionalMul = UnityEngine.Random.Range(min, max);
        return new Color(baseColor.r * additionalMul, baseColor.g * additionalMul,
            baseColor.b * additionalMul, baseColor.a * additionalMul);
    }

    /* ================================= STATIC ====================================== */

    public static void UpdateForRender()
    {
        // The grid is searched around a point 40 units along the main camera's forward direction,
        // not around the camera position itself.
        Vector3 focusPoint = sCamera.main.transform.position + (sCamera.main.transform.forward * 40.0f);
        List<DamageSphere> hits = m_Spatial.Find(focusPoint, 0.0f, 70.0f);

        //Limit to 50 on screen
        if (hits.Count > 50)
        {
            // When there are more than 50 hits, they are sorted by radius and the tail is dropped,
            // so the cap keeps the largest spheres rather than the nearest ones.
            hits = hits.OrderByDescending(h => h.m_Radius).ToList();
            hits.RemoveRange(50, hits.Count - 50);
        }

        //Update Sphere Mesh
        Matrix4x4 matrix = Matrix4x4.identity;
        for (int i = 0; i < hits.Count; i++)
        {
            DestructionType type = m_GlobalDamageDecal.m_destructiontype[hits[i].m_ID];                 //Local reference to destruction type

            //Update mesh
            Vector3 pos = hits[i].m_Pos;
            // Uniform scale equal to the radius with no rotation makes the drawn sphere match
            // m_Pos and m_Radius.
            Vector3 scale = new Vector3(hits[i].m_Radius, hits[i].m_Radius, hits[i].m_Radius);
            Quaternion rot = Quaternion.identity;
            matrix.SetTRS(pos, rot, scale);

            //Update matprop block
            Vector3 color = new Vector3(hits[i].m_HeatColor.r, hits[i].m_HeatColor.g, hits[i].m_HeatColor.b);

            // boilFactor is exp(5 × intensity); for example, intensity 0.4 gives about 7.39 and
            // intensity 0 gives 1. Since the color is also multiplied by CalcHeat, it reaches zero
            // once the heat fade ends, whatever the intensity.
            float boilFactor = Mathf.Exp(hits[i].m_HeatIntensity * (0.2f * 25.0f));
            color *= (hits[i].CalcHeat() * boilFactor);
            // The shader slot takes a float, so the bool becomes 0 or 1.
            float gradientInside = type.invertRadiusGradient == false ? 0.0f : 1.0f;

            // Vector _00 packs the world center in xyz and the radius in w.
            m_sphereMatPropBlock.SetVector(m_sphereMatPropBlockID_00, new Vector4(hits[i].m_Pos.x, hits[i].m_Pos.y, hits[i].m_Pos.z, hits[i].m_Radius));

            Vector4 params_01;
            Vector4 params_02;
            Vector4 params_03;
            Vector4 params_04;
            Vector4 params_05;
            Vector4 params_06;
            Color am1_col;
            Color am2_col;

            // When the type's debug flag is set, the type's current base values are read every
            // frame instead of the sphere's randomized copies. In that mode, the mask-strength
            // fade that UpdateAll applies is not shown, while the m_alpha fade still is.
            if (type.debugRealTimeBaseValuesEditUpdate == false)
            {
                params_01 = new Vector4(color.x, color.y, color.z, hits[i].m_heatGradientStrength);
                params_02 = new Vector4(hits[i].m_heatGradientPower, gradientInside, hits[i].m_radiusGradientStrength, hits[i].m_radiusGradientPower);
                params_03 = new Vector4(hits[i].m_projectionScale, hits[i].m_ParallaxScale, hits[i].m_alphaGradientStrength, hits[i].m_alphaGradientPower);
                params_04 = new Vector4(hits[i].m_am1_HeightOffset, hits[i].m_am1_ClampMin, hits[i].m_am1_ClampMax, hits[i].m_am1_Strength);
                params_05 = new Vector4(hits[i].m_am2_HeightOffset, hits[i].m_am2_ClampMin, hits[i].m_am2_ClampMax, hits[i].m_am2_Strength);
                params_06 = new Vector4(hits[i].m_alpha, hits[i].m_am1_AlphaAngleMask, hits[i].m_am2_AlphaAngleMask, hits[i].m_alphaTest);
                am1_col = hits[i].m_am1_Color;
                am2_col = hits[i].m_am2_Color;
            }
            else
            {
                params_01 = new Vector4         (color.x, color.y, color.z, type.heatGradientStrength);
                params_02 = new Vector4         (type.heatGradientPower, gradientInside, type.radiusGradientStrength, type.radiusGradientPower);
                params_03 = new Vector4         (type.projectionScale, type.parallaxScale, type.alphaGradientStrength, type.alphaGradientPower);
                params_04 = new Vector4         (type.am1_HeightOffset, type.am1_ClampMin, type.am1_ClampMax, type.am1_Strength);
                params_05 = new Vector4         (type.am2_HeightOffset, type.am2_ClampMin, type.am2_ClampMax, type.am2_Strength);
                params_06 = new Vector4         (hits[i].m_alpha, (int)type.am1_alphaAngleMask - 1.0f, (int)type.am2_alphaAngleMask - 1.0f, type.alphaTest);
                // Doubled to match the scaling the constructor applies to the per-sphere colors.
                am1_col = type.am1_Color * 2.0f;
                am2_col = type.am2_Color * 2.0f;
            }

            m_sphereMatPropBlock.SetVector(m_sphereMatPropBlockID_01, params_01);
            m_sphereMatPropBlock.SetVector(m_sphereMatPropBlockID_02, params_02);
            m_sphereMatPropBlock.SetVector(m_sphereMatPropBlockID_03, params_03);
            m_sphereMatPropBlock.SetVector(m_sphereMatPropBlockID_04, params_04);
            m_sphereMatPropBlock.SetVector(m_sphereMatPropBlockID_05, params_05);
            m_sphereMatPropBlock.SetVector(m_sphereMatPropBlockID_06, params_06);
            m_sphereMatPropBlock.SetColor(m_sphereMatPropBlockIDAM1COLOR, am1_col);
            m_sphereMatPropBlock.SetColor(m_sphereMatPropBlockIDAM2COLOR, am2_col);
            // The cutoff repeats params_06.w, the per-sphere or debug alphaTest value, as its own
            // float property.
            m_sphereMatPropBlock.SetFloat(m_sphereMatPropBlockIDAlphaCutoff, params_06.w);
            // Textures must be reassigned for every draw because the shared block still holds the
            // previous sphere's type.
            m_sphereMatPropBlock.SetTexture(m_sphereMatPropBlockIDDiffuse, m_GlobalDamageDecal.m_destructiontype[hits[i].m_ID].diffuse);
            m_sphereMatPropBlock.SetTexture(m_sphereMatPropBlockIDNormal, m_GlobalDamageDecal.m_destructiontype[hits[i].m_ID].normal);
            m_sphereMatPropBlock.SetTexture(m_sphereMatPropBlockIDMaterial, m_GlobalDamageDecal.m_destructiontype[hits[i].m_ID].material);
            m_sphereMatPropBlock.SetTexture(m_sphereMatPropBlockIDHeight, m_GlobalDamageDecal.m_destructiontype[hits[i].m_ID].height);

            // The material is chosen from the type's live alphaTestMode, while UpdateAll's fade
            // branch uses the sphere's own cached m_alphaTestMode.
            if (type.alphaTestMode == true)
            {
                // Layer 0, rendered only by the main camera, submesh 0, and the sphere neither
                // casts nor receives shadows.
                Graphics.DrawMesh(m_sphereMesh, matrix, m_sphereMaterialAlphaTest, 0, sCamera.main, 0, m_sphereMatPropBlock, false, false);
            }
            else
            {
                Graphics.DrawMesh(m_sphereMesh, matrix, m_sphereMaterialAlphaBlend, 0, sCamera.main, 0, m_sphereMatPropBlock, false, false);
            }
        }
    }

    /// <summary>
    /// Returns immediately if no sphere has been created yet.
    /// </summary>
    public static void UpdateAll()
    {
        if (m_All == null) return;

        LinkedListNode<DamageSphere> node = m_All.First;
        while (node != null)
        {
            // Next is read before any removal so the walk can continue after this node is
            // unlinked.
            LinkedListNode<DamageSphere> next = node;
            DamageSphere bomb = next.Value;
            node = node.Next;

            if (Time.timeSinceLevelLoad > bomb.m_DeathTime)
            {
                float timeExpired = Time.timeSinceLevelLoad - bomb.m_DeathTime;
                //Destroy
                if(timeExpired > bomb.m_SphereFadeTime)
                {
                    m_Spatial.Remove(bomb);
                    m_All.Remove(next);
                }
                //Fade out
                else
                {
                    // The factor eases from 1 down to 0 over the fade. For example, fade 10 at 4 s
                    // past death gives input 0.6, SmoothStep gives 0.648, and that fraction of the
                    // spawn value is kept.
                    float lerpAlpha = Mathf.SmoothStep(0.0f, 1.0f, (bomb.m_SphereFadeTime - timeExpired) / bomb.m_SphereFadeTime);
                    // Alpha-test spheres fade by scaling both mask strengths; blended spheres fade
                    // by scaling alpha.
                    if (bomb.m_alphaTestMode == true)
                    {
                        bomb.m_am1_Strength = bomb.m_am1_StrengthOnSpawn * lerpAlpha;
                        bomb.m_am2_Strength = bomb.m_am2_StrengthOnSpawn * lerpAlpha;
                    }
                    else
                    {
                        bomb.m_alpha = bomb.m_alphaOnSpawn * lerpAlpha;
                    }
                }
            }
        }

        // Rendering runs after expiry, so spheres removed this frame are not drawn.
        UpdateForRender();
    }

    /// <summary>
    /// Empties both collections, then runs the render pass on the now-empty grid.
    /// </summary>
    public static void ResetEverything()
    {
        if (m_All == null) return;

        ClearAll();
        UpdateForRender();
    }

    /// <summary>
    /// Assumes m_All exists; its only caller checks for null first.
    /// </summary>
    static void ClearAll()
    {
        LinkedListNode<DamageSphere> node = m_All.First;
        while (node != null)
        {
            LinkedListNode<DamageSphere> next = node;
            DamageSphere bomb = next.Value;
            node = node.Next;
            m_Spatial.Remove(bomb);
            m_All.Remove(next);
        }
    }
}
