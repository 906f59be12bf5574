/*
 * Drives a companion drone that either rides attached to a chest bone of the entity it follows or
 * hovers near it, with no navigation of its own. The constructor registers LateUpdateV as a late
 * callback on an added FixedUpdateCallback component, and each call moves m_BlendToOut between 0
 * (parented to the bone) and 1 (free, weapon out, shields on). A two-second spawn phase first
 * moves the drone toward a point 20 units above where it was created. After that, WantDeployed
 * decides which way the blend runs. SetFollow must be called first, since a null follow target
 * makes LateUpdateV return at once.
 */
using UnityEngine;
using UnityEngine.Networking;

using System;



public class StateLocomotionFlyingDroneSimple : StateLocomotion
{
    FixedUpdateCallback m_FixedUpdate;

    /// <summary>
    /// 0 means fully attached to the follow target's chest bone and 1 fully deployed; it also
    /// weights position and rotation between those two poses.
    /// </summary>
    float m_BlendToOut = 0.1f;
    float m_SpawningBlend;
    Vector3 m_SpawningPos;
    /// <summary>
    /// Nothing in this class changes it; when false, the WantDeployed setter forces deployment.
    /// </summary>
    bool m_CanGoToAgentsBack = true;
    AIEntity m_Follow;
    FlyingSimpleDroneAI m_Data;
    DroneOwner m_DroneOwner;

    Vector3 m_Offset;
    float m_Angle1;
    float m_Angle2;

    bool m_Deployed = false;
    bool m_Teleporting = false;
    /// <summary>
    /// Seconds left before a pending deploy starts; it starts at 0, so the first deploy has no
    /// delay.
    /// </summary>
    float m_Delay;
    bool m_WantDeployed;

    /// <summary>
    /// Static, so every drone shares it: each full retraction flips it, which alternates the next
    /// deploy delay between 0 and 0.5 seconds.
    /// </summary>
    static bool ms_Toggle = false;
    

    // PUBLIC
    public StateLocomotionFlyingDroneSimple( AIEntity _owner ) : base( _owner )
    {
        m_Data = _owner as FlyingSimpleDroneAI;

        // Random phases for the bobbing offsets, so drones created together do not bob in step.
        m_Angle1 = UnityEngine.Random.value * 100f;
        m_Angle2 = UnityEngine.Random.value * 100f;
        
        WantDeployed = false;
        m_BlendToOut = 0.1f;

        // m_Deployed starts false, so this always sets the deploy anim value to true.
        SetDeployed( true );
        SetSpawning();

        m_FixedUpdate = _owner.gameObject.AddComponent< FixedUpdateCallback >();
        m_FixedUpdate.AddLate( LateUpdateV );
        
    }

    public void SetSpawning()
    {
        m_SpawningBlend = 0.0f;
        // For the next two seconds, LateUpdateV aims the drone at this point.
        m_SpawningPos = transform.position + new Vector3( 0.0f, 20.0f, 0.0f );
        m_Teleporting = false;

        Detatch();
    }
    
    public bool IsDeployed()
    {
        return m_Deployed;
    }

    /// <summary>
    /// Sets the state at once, with m_BlendToOut at 1, skipping the deploy delay and the blend
    /// ramp.
    /// </summary>
    public void ForceDeploy( bool deploy )
    {
        m_Deployed = deploy;
        m_BlendToOut = 1.0f;

        m_AIEntity.SetAnimValue( AIEntity.m_APDeploy, deploy );

        if( !m_Deployed )
        {
            m_Teleporting = false;
        }
    }

    /// <summary>
    /// The animator is only touched when the state actually changes; undeploying also cancels a
    /// pending teleport.
    /// </summary>
    void SetDeployed( bool deployed )
    {
        if ( m_Deployed != deployed )
        {
            m_Deployed = deployed;
            if ( !m_Deployed )
            {
                m_Teleporting = false;
            }

            m_AIEntity.SetAnimValue( AIEntity.m_APDeploy, deployed );

        }

    }

    /// <summary>
    /// The next LateUpdateV that gets past its early returns teleports once and clears the flag.
    /// </summary>
    public void TeleportToNextPos()
    {
        m_Teleporting = true;
    }

    /// <summary>
    /// The target must carry a DroneOwner, whose attachment offset and rotation LateUpdateV reads
    /// every frame.
    /// </summary>
    public void SetFollow( AIEntity _target, Vector3 _offset )
    {
        m_Teleporting = false;
        m_Follow = _target;
        m_Offset = _offset;
        m_DroneOwner = m_Follow.GetComponent<DroneOwner>();
    }

    /// <summary>
    /// This and the other movement overrides are empty, so position comes only from LateUpdateV.
    /// </summary>
    protected override void PerformDirectMovement()
    {
        return;
    }

    public bool WantDeployed
    {
        get
        {
            return m_WantDeployed;
        }
        set
        {
            if ( m_CanGoToAgentsBack )
            {
                m_WantDeployed = value;
            }
            else
            {
                m_WantDeployed = true;
            }
        }
    }

    void Detatch()
    {
        if (m_AIEntity.CanGetWeaponOut())
            m_AIEntity.GetWeaponOut(true);

        m_AIEntity.EnableShields();

        m_AIEntity.transform.SetParent(null, true);
    }

    public void LateUpdateV()
    {
        if ( m_Follow == null )
        {
            return;
        }

        if ( !m_Owner.gameObject.active )
        {
            return;
        }

        
        Transform bone = m_Follow.m_Wardrobe.GetBodySlotBone( WardrobeManager.BodySlot.Chest );

        // spawning
        if ( m_SpawningBlend < 1.0f )
        {
            // It rises 0.5 per second, so spawning lasts two seconds; m_BlendToOut tracks it and
            // reaches 1 when spawning ends.
            m_SpawningBlend = Mathf.Clamp01( m_SpawningBlend + ( Time.deltaTime * 0.5f ) );
            m_BlendToOut = m_SpawningBlend; 
        }
        else if ( WantDeployed )
        {
            if ( (m_BlendToOut < 1.0f) || !m_Deployed )
            {
                // delay the weapon coming out
                m_Delay -= Time.deltaTime;
                if ( m_Delay <= 0.0f )
                {
                    SetDeployed( true );
                    m_BlendToOut += Time.deltaTime * 0.7f;
                }

                // At full blend the drone leaves the bone and arms; m_IgnoreMe follows the stealth
                // flag.
                if ( m_BlendToOut >= 1.0f )
                {
                    var stealth = (m_AIEntity as FlyingSimpleDroneAI).IsStealth();
                    m_AIEntity.m_UID.m_IgnoreMe = stealth;
                    m_AIEntity.GetWeaponOut(true);
                    m_AIEntity.EnableShields();
                    m_AIEntity.transform.SetParent(null, true);
                }

                m_BlendToOut = Mathf.Clamp01( m_BlendToOut );
            }
        }
        else if ( m_BlendToOut > 0.0f )
        {
            SetDeployed( false );

            m_BlendToOut -= Time.deltaTime * 0.7f;
            if ( m_BlendToOut <= 0.0f )
            {
                // Fully retracted: this alternates the next deploy delay, disarms the drone, snaps
                // it to the bone's attachment pose and parents it to the bone.
                ms_Toggle = !ms_Toggle;
                if ( ms_Toggle )
                {
                    m_Delay = 0.0f;
                }
                else
                {
                    m_Delay = 0.5f;
                }

                m_AIEntity.PutWeaponAway(false);
                m_AIEntity.DisableShields();
                var stealth = (m_AIEntity as FlyingSimpleDroneAI).IsStealth();
                m_AIEntity.m_UID.m_IgnoreMe = stealth;
                Quaternion tachmentRotation = bone.rotation * Quaternion.Euler( m_DroneOwner.m_DroneAttachmentRotation );
                m_AIEntity.transform.rotation = tachmentRotation;
                m_AIEntity.transform.position = bone.TransformPoint( m_DroneOwner.m_DroneAttachmentOffset );
                m_AIEntity.transform.SetParent(bone, true);
            }

            m_BlendToOut = Mathf.Clamp01( m_BlendToOut );
        }

        // While attached, parenting carries the drone with the bone, so the blending below is
        // skipped.
        if ( m_BlendToOut == 0.0f )
        {
            return;
        }

        Vector3 posAttached = bone.TransformPoint( m_DroneOwner.m_DroneAttachmentOffset ); 

        Vector3 cur = transform.position;
        Vector3 offset = m_Offset;
        // Pulls the hover point back along local z by up to 2 units mid-blend: 0 at blends 0 and
        // 1, and 2 at 0.5, giving an arc between bone and hover point.
        offset.z = offset.z - Mathf.Sin( m_BlendToOut * 3.1415927f ) * 2.0f;
        Vector3 next = m_Follow.transform.TransformPoint( offset );

        // The phases advance at 1 and 1.7 radians per second, so the axes bob at different rates
        // within m_BobbleRadius.
        m_Angle1 += Time.deltaTime;
        m_Angle2 += Time.deltaTime * 1.7f;

        next.y += Mathf.Cos( m_Angle1 ) * m_Data.m_BobbleRadius;
        next.x += Mathf.Cos( m_Angle2 ) * m_Data.m_BobbleRadius;
        next.z += Mathf.Sin( m_Angle1 * 1.2f ) * m_Data.m_BobbleRadius;

        // blend towards attached point
        next = Vector3.Lerp( posAttached, next, m_BlendToOut );

        if ( m_SpawningBlend < 1.0f )
        {
            next = m_SpawningPos;
        }
        
        // The nearer to attached, the harder the snap: at m_BlendToOut 0.2 the factor is at least
        // 0.8, while fully deployed it falls back to m_LerpPos.
        float blend = Mathf.Max( m_Data.m_LerpPos, (1.0f - m_BlendToOut) );

        cur = Vector3.Lerp( cur, next, blend );

        // ROTATIOn
        Vector3 dir = m_Follow.transform.forward;
        GunAimIK aim = m_Follow.GetGunAimIK();

        // blend towards aim
        Vector3 aimDir = dir;
        
        // Faces the follower's aim target while it is aiming, and otherwise the follower's
        // forward.
        if ( (aim != null) && (aim.m_AimBlend > 0.0f) )
        {
            Vector3 aimPos = aim.GetTarget();
            aimDir = aimPos - cur;
            aimDir.Normalize();
        }

        dir = Vector3.Lerp( transform.forward, aimDir, blend );

        dir.Normalize();

        Quaternion rot = Quaternion.LookRotation( dir );

        // ATTACHED ROT
        Quaternion attachedRot = bone.rotation * Quaternion.Euler( m_DroneOwner.m_DroneAttachmentRotation );
      
        // Blends from the bone's attachment rotation to the free rotation by the deploy blend.
        rot = Quaternion.Lerp( attachedRot, rot, m_BlendToOut );
        
        // APPLY X-FORM
        if ( m_Teleporting )
        {
            // The teleport goes straight to next rather than the smoothed cur, and it uses the
            // attached rotation.
            m_Data.Teleport( next, false, true );
            transform.rotation = attachedRot;
            m_Teleporting = false;
        }
        else
        {
            transform.position = cur;
            transform.rotation = rot;
        }
     }

    protected override void SetRootMotion( bool _enable )
    {
        return;
    }

    public override void SetDestination(Vector3 _dest, bool _useNearestPointOnNavMesh, bool _ignoreNavMesh, State _fromState, NavMeshPath _path = null)
    {
        return;
    }

    protected override void PerformCheapMovement()
    {
        return;
    }

   
    protected override void UpdateNavigation()
    {
        return;
    }



}
