/*
 * Handles a single pooled shot. Init resets per-shot state, stores the target, damage data and
 * boost flag, and computes a randomized end point. PerformRaycast, a protected step for derived
 * code, either forces a hit on the target or casts from start toward that end point and stores the
 * first usable hit in shared fields. DoDamage, CreateHitFX and CreateDamageDecal read those fields
 * to apply damage and spawn pooled effects. LateUpdate moves the end point along with a moving hit
 * entity, and once Kill has been called it waits for tracked particles to die before returning the
 * object to the pool.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Category returned by DoDamage via Health.TryDoDamage. CreateHitFX and CreateDamageDecal use it
/// to choose a template. Nothing is returned when no damage attempt is made, and Ground matches no
/// branch in either effect method, so it spawns nothing.
/// </summary>
public enum WhatWasHit
{
	Nothing,
	Ground,
	Shield,
	Armor,
	Organic,
	Inorganic,
}

public class WeaponBase : MonoBehaviour
{
	/// <summary>
	/// Filled in Init from this object's children and in CreateTracer from the tracer. Kill stops
	/// looping emitters in this list, and LateUpdate reads their live particle counts before
	/// despawning.
	/// </summary>
	protected List<ParticleSystem> m_ParticleSystems = new List<ParticleSystem>();
	/// <summary>
	/// Trails found under the tracer. While Kill is pending, any trail with life above zero keeps
	/// the object alive.
	/// </summary>
	protected List<FX_LineTrail> m_LineTrail = new List<FX_LineTrail>();
	
	[HideInInspector]	public Transform	m_Target = null;
	protected float 		m_Range;
	protected Damage_data 	m_DD; //only gets set once, at the start in init.	
	/// <summary>
	/// The transform that was hit, replaced by a DamageReciever's owner when one is present.
	/// LateUpdate follows its movement.
	/// </summary>
	protected Transform 	m_EntityHit;	
	/// <summary>
	/// Set in GetHit or on the forced path. DoDamage uses it to choose between HitTarget and
	/// MissedTarget and passes it on to Health.TryDoDamage.
	/// </summary>
	private bool			m_WeHitOurTarget = false; //did the raycast hit what we were aiming at.
	/// <summary>
	/// Cleared in Init and set to true only when GetHit selects a collider.
	/// </summary>
	protected bool			m_HitIsValid = false;
	protected RaycastHit	m_Hit;

	public Transform m_TracerFX_template;
	public Transform m_WeaponFX_template;			
	public Transform m_HitFX_template;
	public Transform m_ShrapnelFX_template;
	public Transform m_DamageDecalInOrganicFX_template;
	public Transform m_DamageDecalOrganicFX_template;

	[Header("Boosted bits")]
	public Transform m_TracerFXBoosted_template;
	public Transform m_WeaponFXBoosted_template;         
	public Transform m_HitFXBoosted_template;
	public Transform m_ShrapnelFXBoosted_template;
	public Transform m_DamageDecalInOrganicFXBoosted_template;
	public Transform m_DamageDecalOrganicFXBoosted_template;

	private bool		m_IsBoosted = false;	//if this is set it will use the boosted fx's if they've been set.

	/// <summary>
	/// Each template property returns the boosted template only when this shot is boosted and that
	/// boosted template is assigned. Otherwise it falls back to the normal template, which may
	/// itself be null.
	/// </summary>
	protected Transform TracerFX_template
	{
		get { return (m_IsBoosted && m_TracerFXBoosted_template != null) ? m_TracerFXBoosted_template : m_TracerFX_template; }
	}
	protected Transform WeaponFX_template
	{
		get { return (m_IsBoosted && m_WeaponFXBoosted_template != null) ? m_WeaponFXBoosted_template : m_WeaponFX_template; }
	}

	protected Transform HitFX_template  
	{
		get { return (m_IsBoosted && m_HitFXBoosted_template != null) ? m_HitFXBoosted_template : m_HitFX_template; }
	}
	protected Transform ShrapnelFX_template
	{
		get { return (m_IsBoosted && m_ShrapnelFXBoosted_template != null) ? m_ShrapnelFXBoosted_template : m_ShrapnelFX_template; }
	}
	protected Transform DamageDecalInOrganicFX_template
	{
		get { return (m_IsBoosted && m_DamageDecalInOrganicFXBoosted_template != null) ? m_DamageDecalInOrganicFXBoosted_template : m_DamageDecalInOrganicFX_template; }
	}
	protected Transform DamageDecalOrganicFX_template  
	{
		get { return (m_IsBoosted && m_DamageDecalOrganicFXBoosted_template != null) ? m_DamageDecalOrganicFXBoosted_template : m_DamageDecalOrganicFX_template; }
	}

	/// <summary>
	/// Spawned tracer instance owned by this shot. DespawnEffects returns it to the pool and clears
	/// the reference.
	/// </summary>
	protected Transform 	m_TracerFX;
	protected LineRenderer 	m_LR = null;		
	/// <summary>
	/// Seconds since Init, accumulated in LateUpdate.
	/// </summary>
	protected float 		m_Timer = 0f;
	/// <summary>
	/// Set by Kill. LateUpdate then despawns once effects finish.
	/// </summary>
	protected bool			m_Killyourself = false;
	protected Vector3		m_StartPos;
	protected Vector3 		m_EndPos;
	protected Vector3		m_HitNormal;
	protected Collider  	m_Collider;
	/// <summary>
	/// One-shot request consumed by PerformRaycast, which resets it to false.
	/// </summary>
	public    bool    		m_ForceHitTarget;
	/// <summary>
	/// Last seen position of m_EntityHit, used to detect when that entity has moved.
	/// </summary>
	private   Vector3       m_PrevPos;	
	/// <summary>
	/// Init sets this to 0.4 units straight up, added to StartPos in GetHits.
	/// </summary>
	private   Vector3 		m_RaycastStartOffsetPos;		//where the raycast begins
	protected float 		m_Accuracy = 0f;	

	// Standard Unity Funcitons ===============================================================================================================
	void OnEnable()
	{
		// A pooled instance is re-enabled on reuse. Clearing the flag stops LateUpdate from
		// despawning it at once.
		m_Killyourself = false;		
	}

	void OnDisable()
	{
		// Releases the tracer and empties the tracking lists whenever the object is disabled.
		DespawnEffects();
	}	
	
	void Start()
	{
	}							
	
	// Custom Weapon Functions ===============================================================================================================
	public void Kill()
	{
		if (!m_Killyourself)
		{
			m_Killyourself = true;
			
			if (m_ParticleSystems != null)
			{
				for (int i=0; i < m_ParticleSystems.Count; i++)
				{
					if (m_ParticleSystems[i].loop)
						m_ParticleSystems[i].enableEmission = false;					
				}
			}				
		}		
	}
		
	private void Despawn()
	{
		DespawnEffects();
		TrashMan.despawn(gameObject);	
	}
	
	/// <summary>
	/// The lists are only cleared here. Init re-collects this object's particle systems on the next
	/// use.
	/// </summary>
	private void DespawnEffects()
	{	
		if (m_ParticleSystems != null)
			m_ParticleSystems.Clear();
		
		if (m_LineTrail != null)
			m_LineTrail.Clear();
		
		if (m_TracerFX != null)
		{
			TrashMan.despawn(m_TracerFX.gameObject);		
			m_TracerFX = null;
		}					
	}
	
	/// <summary>
	/// With no argument, _pos is the origin. The line is collapsed to zero length at _pos, and each
	/// particle system is reset to time zero before playing, so a pooled tracer does not show its
	/// previous state.
	/// </summary>
	protected void CreateTracer(Vector3 _pos=new Vector3())
	{
		if (TracerFX_template != null)
		{
			m_TracerFX = (Transform)TrashMan.spawn(TracerFX_template, _pos, new Quaternion());
						
			m_LR = m_TracerFX.GetComponent <LineRenderer>();
			if (m_LR != null)
			{
				m_LR.enabled = false;

				m_LR.SetVertexCount(2);
				m_LR.SetPosition (0, _pos);
				m_LR.SetPosition (1, _pos);

				m_LR.enabled = true;
			}
			
			ParticleSystem[] pSs = m_TracerFX.GetComponentsInChildren<ParticleSystem>(true);						
			foreach (ParticleSystem ps in pSs)
			{
				// Tracer particles join the shared list so Kill and LateUpdate also wait on them.
				m_ParticleSystems.Add (ps);
				ps.enableEmission = true;
				ps.time = 0;
				ps.Clear();
				ps.Play ();
			}
			
			// get FX_LineTrail
			FX_LineTrail[] fXLineTrails = m_TracerFX.GetComponentsInChildren<FX_LineTrail>(true);						
			foreach ( FX_LineTrail fXLt in fXLineTrails)
			{
				m_LineTrail.Add (fXLt);
			}
		}
	}
	
	protected void RegisterDestruction()
	{
		// Only a positive destruction amount is reported.
		if (m_DD.m_DestructionToRegister > 0f)
		{
			SquadManager.RegisterDestruction(m_DD.m_DestructionToRegister, transform.position, m_DD.m_ChanceToCallReinforcements);
		}		
	}
	
	protected WhatWasHit DoDamage(Transform target)
	{	
		// Runs even when target is null, before any other check.
		RegisterDestruction();
		WhatWasHit wwh = WhatWasHit.Nothing;
		
		// Without a target or a perpetrator, no damage is tried and Nothing is returned.
		if (target != null && m_DD.m_Perp != null)
		{
			if (m_DD.m_DDWeapon != null)
			{
				// The firing weapon is told hit or miss depending on whether the collider belonged
				// to the aimed-at target. A squad event is added only for a hit.
				if (m_WeHitOurTarget)
				{
					m_DD.m_DDWeapon.HitTarget();
					SquadManager.Get ().AddSquadEvent(m_DD.m_Perp, (int)m_DD.m_Perp.m_Group, SquadEvents.SHOT_ENEMY);					
				}				
				else
					m_DD.m_DDWeapon.MissedTarget();
			}

			wwh = Health.TryDoDamage(target, m_DD, m_WeHitOurTarget);					
		}
		
		return wwh;
	}
	
	protected void CreateMuzzleFX(Vector3 pos, Quaternion rot)
	{		
		// CREATE MUZZLE FX		
		Transform newObj = (Transform)TrashMan.spawn(WeaponFX_template, pos, rot);
		// DelayedDestroy is added only if the spawned muzzle effect lacks one.
		if (newObj.GetComponent <DelayedDestroy>() == null)
		{
			newObj.gameObject.AddComponent <DelayedDestroy>();
		}
		
		ParticleSystem[] pSs = newObj.GetComponentsInChildren<ParticleSystem>(true);						
		foreach (ParticleSystem ps in pSs)
		{
			ps.enableEmission = true;
			ps.time = 0;
			ps.Clear();
			ps.Play ();
		}						
	}	
	
	protected void CreateHitFX(Vector3 position, Vector3 direction, WhatWasHit wwh)
	{
		Transform prefab = null;
		// Organic uses the hit template. Shield, Armor and Inorganic use the shrapnel template.
		// Every other case spawns nothing.
		if (wwh == WhatWasHit.Organic && HitFX_template != null)
		{
			prefab = (Transform)TrashMan.spawn(HitFX_template, position, new Quaternion());
		}
		else if (wwh == WhatWasHit.Shield || wwh == WhatWasHit.Armor)
		{
			if (ShrapnelFX_template != null)
				prefab = (Transform)TrashMan.spawn(ShrapnelFX_template, position, new Quaternion());
		}
		else if (wwh == WhatWasHit.Inorganic && ShrapnelFX_template != null)
		{
			prefab = (Transform)TrashMan.spawn(ShrapnelFX_template, position, new Quaternion());
		}

		if (prefab != null)
		{				
			prefab.position = position;		
			prefab.forward = direction;
			
			// Unlike CreateMuzzleFX, inactive child particle systems are not collected here.
			ParticleSystem[] pSs = prefab.GetComponentsInChildren<ParticleSystem>();						
			foreach (ParticleSystem ps in pSs)
			{
				ps.enableEmission = true;
				ps.time = 0;
				ps.Clear();
				ps.Play ();			
			}			
			
			if (prefab.GetComponent<DelayedDestroy>() == null)
			{
				prefab.gameObject.AddComponent <DelayedDestroy>();
			}
		}
	}	

    // Create Damage Decal
    protected void CreateDamageDecal(Vector3 position, Vector3 collisionNorm, Vector3 rayDir, WhatWasHit wwh, Collider collider)
    {
        // Decals need a collider, so the forced-hit path, which leaves m_Collider null, gets no
        // decal if m_Collider is passed in. Only Organic and Inorganic hits spawn a decal.
        if (collider == null)
        {
            return;
        }

        Transform prefab = null;
        if (wwh == WhatWasHit.Organic && DamageDecalOrganicFX_template != null)
        {
            prefab = (Transform)TrashMan.spawn(DamageDecalOrganicFX_template, position, new Quaternion());
        }
        else if (wwh == WhatWasHit.Inorganic && DamageDecalInOrganicFX_template != null)
        {
            prefab = (Transform)TrashMan.spawn(DamageDecalInOrganicFX_template, position, new Quaternion());
        }

        // From here each missing component ends the method early, before the decal is oriented or
        // given a mesh.
        if (prefab == null)
        {
            return;
        }

        FX_VolumeDecalProperties decalProps = prefab.GetComponent<FX_VolumeDecalProperties>();
        if (decalProps == null)
        {
            return;
        }

        Rigidbody hitRigidbody = collider.transform.GetComponent<Rigidbody>();
        MeshFilter prefabMeshFilter = prefab.transform.GetComponent<MeshFilter>();
        if (prefabMeshFilter == null)
        {
            return;
        }
        Renderer prefabRenderer = prefab.GetComponent<Renderer>();
        if (prefabRenderer == null)
        {
            return;
        }


        int colliderLayer = collider.gameObject.layer;

        prefab.position = position;

        bool attachToTarget = false;
        // Decals attach to their target when it has a rigidbody or sits on the Characters or
        // Vehicles layer.
        if (hitRigidbody != null || colliderLayer == LayerMask.NameToLayer("Characters") || colliderLayer == LayerMask.NameToLayer("Vehicles"))
        {//we have a rigidbody or we've hit a character
            attachToTarget = true;
        }

        // Parenting is dropped under non-uniform scale, because a rotated child of a non-uniformly
        // scaled parent gets skewed in Unity.
        if (!HasUniformScale(collider.transform, .01f))
            attachToTarget = false;

        if (attachToTarget == true)
        {
            if (colliderLayer == LayerMask.NameToLayer("Vehicles"))
            {
                // For vehicles, the forward direction blends three things: the direction from the
                // collider's bounds center to m_EndPos (the hit point after a successful raycast),
                // the ray direction, and half the surface normal. The projection depth ratio is
                // doubled.
                prefab.forward = (((m_EndPos - collider.bounds.center).normalized + rayDir.normalized) + (collisionNorm.normalized * 0.5f)).normalized;
                prefabMeshFilter.mesh = FX_VolumeDecal.CreateDecalMesh(decalProps.dynamicProjectionDepthRatio * 2f, decalProps.dynamicProjectionOffsetPercentage, 0.5f, decalProps.texturePageTilesU, decalProps.texturePageTilesV, decalProps.texturePageRangeStart, decalProps.texturePageRangeEnd, decalProps.lifetime);
                prefabRenderer.material = decalProps.dynamicMaterial;

                prefab.parent = collider.transform;
            } else if (colliderLayer == LayerMask.NameToLayer("Characters"))   
            {
                // For characters, the center direction, normal and ray direction are weighted
                // equally.
                prefab.forward = ((m_EndPos - collider.bounds.center).normalized + collisionNorm.normalized + rayDir.normalized).normalized;
                prefabMeshFilter.mesh = FX_VolumeDecal.CreateDecalMesh(decalProps.dynamicProjectionDepthRatio, decalProps.dynamicProjectionOffsetPercentage, 0.5f, decalProps.texturePageTilesU, decalProps.texturePageTilesV, decalProps.texturePageRangeStart, decalProps.texturePageRangeEnd, decalProps.lifetime);
                prefabRenderer.material = decalProps.dynamicMaterial;
                GunAimIK gunAimIK = collider.transform.GetComponentInChildren<GunAimIK>();
                // The decal is parented to the upper spine if one is set, otherwise to the
                // collider. Without a GunAimIK the decal stays unparented.
                if(gunAimIK != null)
                {
                    var spineUpper = gunAimIK.m_SpineUpper;
                    if (spineUpper)
                    {
                        prefab.parent = spineUpper;
                    } else
                    {
                        prefab.parent = collider.transform;
                    }
                }
                prefabRenderer.material = decalProps.dynamicMaterial;
            }
            else
            {
                // Attachable targets on other layers use dynamic projection values but the static
                // material.
                prefab.forward = (collisionNorm.normalized + rayDir.normalized).normalized;
                prefabMeshFilter.mesh = FX_VolumeDecal.CreateDecalMesh(decalProps.dynamicProjectionDepthRatio, decalProps.dynamicProjectionOffsetPercentage, 0.5f, decalProps.texturePageTilesU, decalProps.texturePageTilesV, decalProps.texturePageRangeStart, decalProps.texturePageRangeEnd, decalProps.lifetime);
                prefabRenderer.material = decalProps.staticMaterial;
                prefab.parent = collider.transform;
            }
        }
        else
        {
            // Non-attached decals stay in world space and use the static projection settings.
            prefabMeshFilter.mesh = FX_VolumeDecal.CreateDecalMesh(decalProps.staticProjectionDepthRatio, decalProps.staticsProjectionOffsetPercentage, 0.5f, decalProps.texturePageTilesU, decalProps.texturePageTilesV, decalProps.texturePageRangeStart, decalProps.texturePageRangeEnd, decalProps.lifetime);
            prefabRenderer.material = decalProps.staticMaterial;
            prefab.forward = (collisionNorm.normalized + rayDir.normalized).normalized;
        }

        if (decalProps.randomRotation == true)
        {
            // Rolls the decal around its own forward axis.
            prefab.localRotation = prefab.localRotation * Quaternion.Euler(new Vector3(0, 0, Random.Range(0f, 360f)));
        }

        if (decalProps.randomScale == true)
        {
            // For example, randomScalePecentage 0.2 gives a scale factor between 0.8 and 1.2.
            prefab.localScale = prefab.localScale * Random.Range(1f - decalProps.randomScalePecentage, 1f + decalProps.randomScalePecentage);
        }
    }
	
	/// <summary>
	/// Origin used by GetHits, Init and GetRandomEndPos, so an override shifts all three.
	/// </summary>
	protected virtual Vector3 StartPos()
	{
		return m_StartPos;
	}
		
	protected RaycastHit[] GetHits()
	{	
		// The ray points toward m_EndPos but reaches m_Range, not the distance to m_EndPos.
		Vector3 start = StartPos() + m_RaycastStartOffsetPos;	
		Vector3 dir = m_EndPos - start;
		dir.Normalize();	
	
		Ray ray = new Ray(start, dir);		
		
		VelleZo.DrawLineP(start, m_EndPos, Color.yellow, DebugLineType.Combat, 0.5f);	
		
		RaycastHit[] hits = Physics.RaycastAll(ray, m_Range, AIWorld.m_ShootMask);
		// RaycastAll returns hits in no guaranteed order, so they are sorted nearest first for
		// GetHit.
		hits = (from h in hits orderby h.distance ascending select h).ToArray();
		
		return hits;
	}
	
	/// <summary>
	/// Walks up the parent chain, so a hit on any child collider of m_Target counts as hitting the
	/// target.
	/// </summary>
	private bool WereAimingAtTransform(Transform t)
	{
		if (m_Target == null)
		{
			return false;
		}

		if (m_Target == t)
		{
			return true;
		}

		while (t.parent != null)
		{
			t = t.parent;
			if (m_Target == t)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Scans hits nearest first for one that is the target or that Health.CanBeHit allows. When it
	/// returns false, hit is a default RaycastHit and the shared hit fields are left untouched.
	/// </summary>
	protected bool GetHit(RaycastHit[] hits, out RaycastHit hit)
	{				
		int seletedIndex = -1;
		//get the first hit that could be damaged

		for (int i=0; i < hits.Length; i++)
		{
			bool weAreTargetingThisTransform = WereAimingAtTransform(hits[i].collider.transform);
			bool killable = false;
			// When the target check succeeds, CanBeHit is not called and killable stays false.
			if (weAreTargetingThisTransform || Health.CanBeHit(hits[i].collider.transform, m_DD, out killable) )
			{
				// A non-killable collider closer than 1 unit is skipped if it is neither an
				// AIEntity nor a Shield and the shooter is a controllable AIEntity.
				if (!killable && hits[i].distance < 1.0f)
					if (hits[i].collider.transform.GetComponent <AIEntity>() == null &&
					    hits[i].collider.transform.GetComponent <Shield>() == null &&
					    m_DD.m_Perp != null && m_DD.m_Perp.GetComponent <AIEntity>() && m_DD.m_Perp.GetComponent <AIEntity>().m_IsControllable )
				{
					continue;
				}
				
				// These fields are written for every accepted hit, so on a perfect shot later
				// accepted hits overwrite earlier ones.
				seletedIndex = i;
				m_EntityHit = hits[i].transform;				
				CheckForDamageReceiver();
				m_PrevPos = m_EntityHit.position;
				
				m_WeHitOurTarget = weAreTargetingThisTransform;
				m_Hit	= hits[i];
				m_HitIsValid = true;

				// A perfect shot keeps scanning until it finds the target. If the target is never
				// found, the last accepted hit is the one kept.
				if (m_DD.m_PerfectShot && !weAreTargetingThisTransform)
				{
					// if bullet is perfect shot, skip all hit colliders until target is hit.
					continue;
				}
				
				break;
			}
		}
		if (seletedIndex>=0)
		{
			hit = hits[seletedIndex];	
		} else
		{
			hit = new RaycastHit();
		}
		
		return (seletedIndex >=0);
	}
	
	protected virtual void LateUpdate()
	{
		m_Timer += Time.deltaTime;
	
		
		// Keeps the end point's offset from a moving hit entity. For example, with prev (0,0,0)
		// and end (1,0,0), if the entity moves to (5,0,0) the end becomes (6,0,0).
		if (m_EntityHit != null && m_EntityHit.position != m_PrevPos)
		{
		
			Vector3 delta = m_EndPos - m_PrevPos;
			m_PrevPos = m_EntityHit.position;

			m_EndPos = m_EntityHit.position + delta;
		}		
		
		if (m_Killyourself)
		{
			// Counting stops at the first nonzero total, because any live particle is enough to
			// wait.
			int particleCount = 0;	
			if (m_ParticleSystems != null)
			{
				for (int i=0; i < m_ParticleSystems.Count; i++)
				{
					particleCount += m_ParticleSystems[i].particleCount;
					if (particleCount > 0)
						break;
				}
			}
			
			if (m_LineTrail != null)
			{
				for (int i=0; i < m_LineTrail.Count; i++)
				{
					if (m_LineTrail[i].life > 0)
						particleCount++;					
					// Every trail reached in the loop is flagged as having hit.
					if (!m_LineTrail[i].hasHit)
						m_LineTrail[i].hasHit = true;
					if (particleCount > 0)
						break;
				}
			}
			
			// An empty or null particle list despawns at once, even if trails still have life.
			if (particleCount == 0 || m_ParticleSystems == null || (m_ParticleSystems != null && m_ParticleSystems.Count == 0))
			{	
				Despawn();	
			}
		}
	}
	
	/// <summary>
	/// Resets per-shot state because instances are pooled. Returns true when the random factor does
	/// not exceed accuracy. For example, _rand 0.3 with accuracy 0.5 returns true.
	/// </summary>
	public virtual bool Init(float _timeAGo, Transform _barrel, Transform _target, Vector3 _targetPos, 
	                         float _accuracy, Damage_data _dd, bool _createMuzzleFlash, 
	                         float _range, bool isBoosted,  float _rand)
	{		
		m_Accuracy = _accuracy;
		
		m_HitIsValid = false;
		m_EntityHit = null;
		m_WeHitOurTarget = false;		
		
		m_Timer = 0;

		if (DebugOptions.ms_DebugEnabled)
		{
			VelleZo.DrawLine(_barrel.position, _targetPos, Color.cyan, DebugLineType.Combat);

			if (_target != null)
				VelleZo.DrawLine(_barrel.position, _target.position, Color.cyan, DebugLineType.Combat);
		}

		m_Target = _target;
		m_Range = _range;
		m_DD = _dd;		
		m_IsBoosted = isBoosted;
		
		m_RaycastStartOffsetPos = Vector3.up * 0.4f;

        if (_createMuzzleFlash)
		{
			CreateMuzzleFX (_barrel.position, _barrel.rotation);			
		}
		
		m_TracerFX = null;		

		ParticleSystem[] pSs = GetComponentsInChildren<ParticleSystem>(true);
		// Replaces any previous list with this object's own particle systems, inactive ones
		// included.
		m_ParticleSystems.Clear();
		foreach (ParticleSystem ps in pSs)
		{
			m_ParticleSystems.Add (ps);
		}

		m_StartPos = _barrel.position;
		m_EndPos = _targetPos;

		// A live target overrides _targetPos with the position from AIEntity.GetTargetPos.
		if (m_Target != null)
        {            
            m_EndPos = AIEntity.GetTargetPos(m_Target);
		}
		
		float randFact = _rand;		
		Vector3 dir = m_EndPos - StartPos();			
		dir.Normalize();
		// The aim point is replaced by a point m_Range along the aim direction, plus a random
		// offset.
		m_EndPos = GetRandomEndPos(dir, _accuracy, randFact);
	
		if (!(this is LaserWeapon))
		{
			// Non-laser shots double the distance from start. With range 50, the end ends up about
			// 100 units away.
			m_EndPos = (m_EndPos - StartPos()) * 2.0f + StartPos();
		}
		
		return (randFact <= _accuracy);
	}
	
	protected Vector3 GetRandomEndPos(Vector3 dir, float _accuracy, float r)
	{
		// The offset grows as accuracy falls. For example, accuracy 0.9 gives max 0.5, and r 0.5
		// then gives an offset of 0.25. A perfect shot gets no offset.
		float max = (0.45f / _accuracy);
		
		float x = 0f;
		
		if (m_DD.m_PerfectShot == false)
		{
			x = (r * max);
		}
		
		// The up vector is rotated about dir by a random angle, which scatters the offset around
		// the aim line.
		Vector3 endPos = StartPos() + dir * m_Range + (Quaternion.AngleAxis(Random.value * 360, dir) * Vector3.up * x);
		return endPos;
	}
	
	private void DoPhysicsKnockback(Transform target)
	{
	}
	
	private void CheckForDamageReceiver()
	{
		// Redirects the hit to the receiver's owner. If the owner is null, it logs an error and
		// keeps the original transform.
		DamageReciever dr = m_EntityHit.GetComponent <DamageReciever>();
		if (dr != null)
		{
			if (dr.m_Owner == null)
			{
				Debug.LogError("Bullet Hit Damage Receiver with null owner " + dr.name);
			}
			else
			{
				m_EntityHit = dr.m_Owner.transform;
			}
		}
	}
	
	protected void PerformRaycast()
	{
		// The forced path skips raycasting: it marks the target as hit at its position, sets
		// damage to 999999, and clears the request so it applies to one shot.
		if (m_ForceHitTarget && m_Target != null)
		{
			m_EndPos = m_Target.transform.position;
			m_PrevPos = m_EndPos;

			m_HitNormal = Vector3.up;
			m_Collider = null;
			m_EntityHit = m_Target;
			CheckForDamageReceiver();
			m_WeHitOurTarget = true;		
			
			DoPhysicsKnockback(m_Target.transform);
			m_DD.Damage = 999999f;
			m_ForceHitTarget = false;
		}
		else
		{		
			RaycastHit[] hits = GetHits();
			RaycastHit hit;
			
			// On a miss, m_EndPos stays at the randomized far point, and m_HitNormal and
			// m_Collider keep whatever values they already held.
			if (GetHit (hits, out hit))
			{
				if (DebugOptions.ms_DebugEnabled)
				{
					VelleZo.DrawLineP(StartPos() + m_RaycastStartOffsetPos, hit.point, Color.green, DebugLineType.Combat, 0.5f);
				}

				m_EndPos = hit.point;
				m_HitNormal = hit.normal;
                m_Collider = hit.collider;

                DoPhysicsKnockback(hit.transform);
			}
		}	
	}

    bool HasUniformScale(Transform trans,float tolerance)
    {

        // Normalizing compares the ratios between axes, not their sizes. For example, (2,2,2)
        // passes, while (1,1,2) normalizes to about (0.41,0.41,0.82) and fails with a tolerance of
        // 0.01.
        Vector3 scale = Vector3.Normalize(trans.lossyScale);

        if (Mathf.Abs(scale.x - scale.y) > tolerance) return false;
        if (Mathf.Abs(scale.z - scale.x) > tolerance) return false;
        if (Mathf.Abs(scale.y - scale.z) > tolerance) return false;
        return true;
    }
}
