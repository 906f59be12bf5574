/*
 * Models one weapon held by an owner transform: it reads per-type and per-ammo stats from the
 * weapon manager, spawns and attaches the visible gun, and runs a per-frame state machine in
 * Update that moves between ready, charging, firing and the wait between shots. Physical weapons
 * spawn one projectile effect per projectile in Fire_shot, while beam weapons keep a single beam
 * effect alive and drain the clip by elapsed seconds. Start_shooting, StopShooting and SetTarget
 * act only while a network server is active: they send an RPC through the owning AIEntity with
 * matching arguments, then call their Internal or When counterparts locally. A shared random seed
 * byte drives burst lengths and per-shot random values, and values read at fire time are scaled by
 * the owner's Modifiers component.
 */
using UnityEngine;
using UnityEngine.Networking;


public class Weapon : IAmmoReciever
{
    /// <summary>
    /// States of the Update state machine: ready idles and counts down the auto-reload timer,
    /// charging builds m_ChargeTimer, firing spawns shots or drives the beam, and timeBetweenShots
    /// counts m_shot_timer down before returning to firing.
    /// </summary>
    private enum State_type
    {
        ready,
        firing,
        charging,
        timeBetweenShots,

    };

    /// <summary>
    /// Used for two things: the minimum seconds between shots that spawn ricochets and decals in
    /// CreateDamageData, and the lower clamp on GetAccuracy.
    /// </summary>
    public const float ms_FrequencyOfBulletEffects = 0.15f;

    /// <summary>
    /// Marks "no target position"; Has_target compares m_target_position against it, and
    /// StopShootingInternal and SetTargetInternal reset the position to it.
    /// </summary>
    public static readonly Vector3 TargetNone = Utils.Vector3PositiveInfinity;

    /// <summary>
    /// Uniform local scale applied to the spawned gun; GetWeaponScale sets it to 0.8 for heavy
    /// weapons when the small flag is passed, otherwise it stays 1.
    /// </summary>
    private float m_PhysicalScale = 1.0f;

    private WeaponType m_type;
    private WeaponAmmoType m_AmmoType;
    private WeaponClass m_Class;
    public WeaponPrefab m_Physical;
    public Animator m_Animator;
    private bool m_IsOut;
    private Vector3 m_CacheWeaponDirection;
    private Vector3 m_CacheWeaponPosition;

    /// <summary>
    /// Suppression values copied from the ammo data; CreateDamageData scales both by the owner's
    /// suppression multiplier and adds the suppression offset.
    /// </summary>
    private float m_SuppressionMiss;
    private float m_SuppressionHit;

    /// <summary>
    /// Copied into the damage data only when positive; SetAmmo forces m_ChanceToCallReinforcements
    /// to 0 when this is not positive.
    /// </summary>
    private float m_DestructionToRegister;
    private float m_ChanceToCallReinforcements;

    private float m_MinAccuracy;
    private float m_MaxAccuracy = 1.0f;

    /// <summary>
    /// Fire_shot subtracts m_AccuracyDelta from m_weapon_accuracy on each shot, and UpdateAccuracy
    /// adds m_AccuracyRegen per second, clamped between the min and max accuracy.
    /// </summary>
    private float m_AccuracyDelta;
    private float m_AccuracyRegen;
    private float m_weapon_accuracy = 1.0f;
    private float m_range = 20.0f;
    private float m_time_between_shots = 0.1f;

    /// <summary>
    /// Shots left in the current burst; it starts at 3 and InitBurstCount redraws it between
    /// m_burstMin and m_burstMax. Bursts only count down when m_burstMax is above 1.
    /// </summary>
    private int m_burstCount = 3;
    private int m_burstMin = 1;
    private int m_burstMax = 1;
    /// <summary>
    /// Multiplies the normal gap after a burst ends; Do_shooting_logic uses it to stretch the wait,
    /// so 1 means no extra pause.
    /// </summary>
    float m_burstWaitMultiplier = 1;

    private float m_max_bullet_count = 10.0f;
    /// <summary>
    /// Kept as a float because beam weapons subtract elapsed seconds from it rather than whole
    /// bullets.
    /// </summary>
    private float m_current_bullet_count = 10.0f;

    private int m_ProjectilesPerShot = 1;

    private float m_reload_time = 1.0f;
    private float m_ReloadSpeed = 1;
    /// <summary>
    /// Seconds of idle delay per bullet left in the clip before an automatic reload;
    /// StopShootingInternal multiplies the two to set m_ReloadTimer.
    /// </summary>
    float m_AutoReloadTime = 1;

    private float m_max_ammo = 1000.0f;
    private float m_ammo = 1000.0f;
    private float m_ammo_from_pack = 100.0f;

    /// <summary>
    /// Read and written through the State property; most transitions go through SetState so that
    /// animations and beam cleanup happen as well.
    /// </summary>
    private State_type m_state;
    private WeaponManager m_WeaponManager;
    /// <summary>
    /// Seconds until the next shot may fire; it goes negative when a frame overshoots, and
    /// Do_shooting_logic fires extra shots to pay that debt back.
    /// </summary>
    private float m_shot_timer;
    /// <summary>
    /// Auto-reload countdown, set when shooting stops and counted down by DoReadyLogic; 0 means no
    /// countdown is running.
    /// </summary>
    private float m_ReloadTimer;

    private Transform m_target_transform;
    private float m_DamageRadius;


    /// <summary>
    /// Fixed target point used when m_target_transform is null; StartShooting with a transform also
    /// copies that transform's position here at start.
    /// </summary>
    private Vector3 m_target_position = TargetNone;

    private float m_MinVolume = 0.4f;
    private float m_MaxVolume = 1.65f;

    
    private float m_MinPitch = 0.85f;
    private float m_MaxPitch = 1.15f;

    private float m_damage_min = 1;
    private float m_damage_max = 2;

    private float m_damage_multiplybeam;
    private float m_damage_beamInterval;
    private float m_damage_multiplybeamtime;

    private float m_MinBeamWidth;
    private float m_MaxBeamWidth;

    private float m_CritChance;
    private float m_CritDamageMultiplier = 2;

    private float m_knockback_amount;

    private float m_Emp;

    private bool m_InfiniteAmmo;

    public float m_ChanceToGibOnHurt;
    public float m_ChanceToGibOnDie;

    /// <summary>
    /// Seed that InitBurstCount and RandomFloat push before drawing and then store back as the
    /// advanced seed, so the sequence follows from the byte passed to Start_shootingInternal.
    /// </summary>
    int m_RandomSeed = 0;

    /// <summary>
    /// ChargeTime scales this by the owner's charge time modifier; zero or less makes IsCharged
    /// always true.
    /// </summary>
    public float m_ChargeTime; //time from start to fire, in seconds
    public float m_ChargeTimer; //the current charge state
    /// <summary>
    /// Cleared on every shot in Do_shooting_logic; nothing shown here sets it to true.
    /// </summary>
    public bool m_Delayed;

    /// <summary>
    /// When set, DoChargeLogic refills the clip through ReloadClip the moment charging completes.
    /// </summary>
    private bool m_FullAmmoOnCharge = false;

    private Transform m_Effect;
    private Transform m_ChargeEffectTemplate;
    private Transform m_CurrentChargeEffect;

    private WeaponBulletType m_BulletType;

    /// <summary>
    /// The live beam effect for beam weapons; null when no beam is active. SetState removes it
    /// whenever a beam weapon leaves the firing state.
    /// </summary>
    private LaserWeapon m_CurrentBeamEffect;

    /// <summary>
    /// Set by a non-immediate Show or Hide; SetShowHideEvent applies the matching one when the
    /// animation event arrives. Each call clears the opposite flag, so only the most recent request
    /// stays queued.
    /// </summary>
    private bool m_ShowQueued;
    private bool m_HideQueued;

    public bool m_ShootWhileChangeTarget = false;

    public Transform m_Owner;
    /// <summary>
    /// Values 0 and above are cast to a wardrobe body slot in Attach; negative values attach to the
    /// right-hand weapon node.
    /// </summary>
    public int m_AttachmentPoint;

    private Modifiers m_Modifiers;

    private Color m_Tint;

    /// <summary>
    /// Counts shots since the last reload or stop, starting at 1 for the first shot; Fire_shot uses
    /// it with m_MuzzleFlashFreq to decide which shots show a muzzle flash.
    /// </summary>
    public int m_BulletIndex;

    /// <summary>
    /// Only every m_MuzzleFlashFreq-th shot shows a muzzle flash; with 3, shots 3, 6 and 9 do.
    /// </summary>
    private int m_MuzzleFlashFreq = 1;


    /// <summary>
    /// Remaining count of a requested shot sequence; StartShooting sets it when a positive count is
    /// given and Fire_shot counts it down, but it does not stop firing by itself here.
    /// </summary>
    private int m_ShotCount;
    private bool m_HasTempAmmo;
    private bool m_Backer;
    /// <summary>
    /// Shots left on temporary ammo; when Fire_shot brings it from above 0 to 0 it calls
    /// ClearTempAmmo. A count of 0 at SetTempAmmo means the temporary ammo never expires by shot
    /// count.
    /// </summary>
    private int m_TempAmmoShotCount;

    private int m_BulletsMissed;
    private int m_BulletsHit;

    public delegate void RunOutOfAmmo();

    /// <summary>
    /// Raised by ClipEmpty when the clip is empty and no reserve ammo is left on a weapon without
    /// infinite ammo.
    /// </summary>
    public event RunOutOfAmmo OnRunOutOfAmmo;

    /// <summary>
    /// When true, Fire_shot resets m_ChargeTimer to 0 after every shot, so a charged weapon must
    /// recharge before each shot.
    /// </summary>
    public bool m_ChargeEveryShot = true;

    private AIEntity m_AIEntity;

    private SECTR_PointSource m_PointSource;

    /// <summary>
    /// When set, firing never needs bullets: Fire_shot keeps the clip at 1 or more, and empty-clip
    /// checks on the physical path skip the reload.
    /// </summary>
    public bool m_FireMagicPlaceboSuppressionBullets;

    /// <summary>
    /// One-shot flag: Fire_shot copies it into the next spawned projectile's m_ForceHitTarget and
    /// then clears it.
    /// </summary>
    public bool m_NextBulletHits;

    /// <summary>
    /// DPS tallies; Fire_shot adds damage and shot counts while m_DPSRecording is set, and
    /// StartReload and ReloadFinished time reloads when the debug DPS option is on.
    /// </summary>
    private bool m_DPSRecording;
    private float m_DPSDamage;
    private float m_DPSTime;

    private float m_DPSShotCount;

    private float m_DPSReloadTime;
    private float m_DPSReloadTimer;
    private float m_DPSReloadCount;

    private float m_TotalSuccessfulHit;
    private float m_TotalShotCounter;
    private float m_TotalActuallyHit;

    /// <summary>
    /// Time since level load when ricochets and decals were last allowed; CreateDamageData compares
    /// against it.
    /// </summary>
    private float m_TimeLastDecal;

    private Color m_DefaultXrayColor = Color.white;
    
    /// <summary>
    /// The order of steps matters: the owner is set first so SetWeaponType can spawn the gun and
    /// find the AIEntity and Modifiers, and m_WeaponManager is fetched before SetWeaponType because
    /// that method reads every stat from it. A null owner leaves the weapon without a physical gun
    /// or modifiers, which GetWeaponStatDescription relies on to read base stats.
    /// </summary>
    public Weapon(WeaponType weaponType, Transform owner, int _attachmentPoint, bool scaleHeavy, Color xrayColor, bool backer = false)
    {
        m_DefaultXrayColor = xrayColor;
        m_Backer = backer;
        m_PhysicalScale = GetWeaponScale(scaleHeavy, weaponType);
        if (owner != null)
        {
            SetOwner(owner);
        }

        m_AttachmentPoint = _attachmentPoint;

        m_WeaponManager = Manager.GetWeaponManager();
        SetWeaponType(weaponType);
    }

    public WeaponType GetWeaponType()
    {
        return m_type;
    }

    public WeaponAmmoType GetAmmoType()
    {
        return m_AmmoType;
    }

    public bool IsOut
    {
        get { return m_IsOut; }
        set { m_IsOut = value; }
    }

    /// <summary>
    /// Base charge time multiplied by the owner's charge time modifier; for example 2 seconds with
    /// a modifier of 0.5 gives 1 second.
    /// </summary>
    public float ChargeTime
    {
        get
        {
            float result = m_ChargeTime;
            if(m_Modifiers != null)
            {
                result *= m_Modifiers.GetModifier(ModifierType.WeaponChargeTimeModifier);
            }
            return result;
        }
    }

    /// <summary>
    /// True once m_ChargeTimer reaches the modified charge time, or at once when that time is zero
    /// or less.
    /// </summary>
    private bool IsCharged
    {
        get
        {
            float chargeTimeLocal = ChargeTime;
            return ((m_ChargeTimer >= chargeTimeLocal) || (chargeTimeLocal <= 0));
        }    
    }

    public bool InfiniteAmmo
    {
        set { m_InfiniteAmmo = value; }
    }

    public int BulletsMissed
    {
        get { return m_BulletsMissed; }
    }

    public int BulletsHit
    {
        get { return m_BulletsHit; }
    }

    /// <summary>
    /// Looks the component up on each access and returns null when there is no owner.
    /// </summary>
    public Wardrobe OwnerWardrobe
    {
        get
        {
            if( m_Owner == null )
            {
                return null;
            }

            return m_Owner.GetComponent<Wardrobe>();
        }
    }

	/// <summary>
	/// The owner's wardrobe color wins when a wardrobe exists; the stored default is used
	/// otherwise, and the setter changes only the default.
	/// </summary>
	public Color XrayColor
	{
		get
		{
			if( OwnerWardrobe )
			{
				return OwnerWardrobe.XrayColor;
			}

			return m_DefaultXrayColor;
		}

		set
		{
			m_DefaultXrayColor = value;
		}
	}

    State_type State
    {
        get { return m_state; }

        set
        {
            if (m_state != value)
            {
                m_state = value;
            }
        }
    }

    /// <summary>
    /// Static so it can run before the instance has its weapon manager; it fetches the manager
    /// itself.
    /// </summary>
    public static float GetWeaponScale(bool small, WeaponType type )
    {
        return (small && Manager.GetWeaponManager().GetWeaponClass( type ) == WeaponClass.Heavy ) ? 0.8f : 1.0f; 
    }

    /// <summary>
    /// Loads all stats for the type, applies the default ammo, and unless debugSet is true refills
    /// the clip and reserve to their modified maximums. The gun model is only spawned when an owner
    /// is already known.
    /// </summary>
    void SetWeaponType(WeaponType weaponType, bool debugSet = false)
    {
        m_type = weaponType;
        m_Class = m_WeaponManager.GetWeaponClass(weaponType);
        m_range = m_WeaponManager.GetRange(weaponType);
        m_ShootWhileChangeTarget = m_WeaponManager.GetShootWhileChangeTarget(weaponType);

        m_MaxAccuracy = m_WeaponManager.GetMaxAccuracy(weaponType);
        m_MinAccuracy = m_WeaponManager.GetMinAccuracy(weaponType);

        m_BulletType = m_WeaponManager.GetBulletType(weaponType);

        m_InfiniteAmmo = m_WeaponManager.GetInfiniteAmmo(weaponType);

        SetAmmo(m_WeaponManager.GetDefaultAmmo(weaponType));

        if( debugSet == false )
        {
            m_current_bullet_count = Get_max_bullets();
            m_ammo = GetMaxAmmo();
        }

        if (m_Owner != null)
        {
            CreatePhysicalGun();
        }
    }
    /// <summary>
    /// Spawns the gun model once; if m_Physical already exists it does nothing. On failure it logs
    /// an error and returns, leaving m_Physical null. A new gun gets the scale, a back-reference to
    /// this weapon, x-ray outlines in XrayColor, its audio point source and animator, and starts
    /// hidden.
    /// </summary>
    void CreatePhysicalGun()
    {
        if (m_Physical == null)
        {
            if (m_AIEntity == null)
            {
                Debug.Log("m_AIEntity is null : " + m_type);
            }

            if (m_WeaponManager == null)
            {
                string errorMessage = "m_WeaponManager is null : "+ m_type;
                if (m_AIEntity != null)
                {
                    errorMessage += ", AIE: " + m_AIEntity.name;
                }
                Debug.LogError(errorMessage);
                return; 
            }

            // The mech flag is false when there is no AIEntity.
            m_Physical = m_WeaponManager.SpawnWeapon(m_type, m_AIEntity != null && m_AIEntity.IsMech(), m_Backer);

            if (m_Physical == null)
            {
                string errorMessage = "m_Physical is null : " + m_type;
                if (m_AIEntity != null)
                {
                    errorMessage += ", AIE: " + m_AIEntity.name;
                }
                Debug.LogError(errorMessage);
                return;
            }

            if ( m_PhysicalScale != 1.0f )
            {
                m_Physical.transform.localScale = Vector3.one * m_PhysicalScale;
            }
            if (DebugOptions.ms_DebugEnabled)
            {
                AiEntityLog(" Create physical weapon " + m_Physical);
            }

            if (m_Physical != null)
            {
                m_Physical.m_Weapon = this;
                Xray.AddXrays(m_Physical.gameObject, XrayColor);
            }
            m_PointSource = m_Physical.transform.GetComponent<SECTR_PointSource>();

            m_Animator = m_Physical.GetComponentInChildren<Animator>();
            // New guns stay hidden until Show or a queued show event makes them visible.
            Hide(true);
        }
    }


    /// <summary>
    /// Caches the owner's AIEntity and Modifiers; changes to clip size or max ammo modifiers then
    /// call OnModifierChanged.
    /// </summary>
    void SetOwner(Transform _owner)
    {
        m_Owner = _owner;
        
        m_AIEntity = m_Owner.GetComponent<AIEntity>();
        m_Modifiers = _owner.GetComponent<Modifiers>();

        if (m_Modifiers != null)
        {
            m_Modifiers.RegisterEventCallback(ModifierType.WeaponClipSizeModifier, OnModifierChanged);
            m_Modifiers.RegisterEventCallback(ModifierType.MaxAmmoMultiplier, OnModifierChanged);
        }


    }

    /// <summary>
    /// A change to clip size refills the clip to the new maximum, and a change to max ammo refills
    /// the reserve to the new maximum, rather than scaling the current counts.
    /// </summary>
    public void OnModifierChanged(ModifierType modType)
    {
        if(modType == ModifierType.WeaponClipSizeModifier)
        {
            m_current_bullet_count = Get_max_bullets();
        }
        else if(modType == ModifierType.MaxAmmoMultiplier)
        {
            m_ammo = GetMaxAmmo();
        }
    }

    /// <summary>
    /// Spawns the gun if needed, records the new owner, then parents the gun to a bone: a wardrobe
    /// body slot or the wardrobe's right weapon node, else the AIEntity's right weapon node, else
    /// the owner transform itself.
    /// </summary>
    public void Attach(Transform _owner)
    {
        CreatePhysicalGun();

        Transform attachTo = _owner;
        SetOwner(_owner);

        if (m_Owner.GetComponent<Wardrobe>() != null)
        {
            Wardrobe wardrobe = m_Owner.GetComponent<Wardrobe>();


            if (m_AttachmentPoint >= 0)
            {
                attachTo = wardrobe.GetBodySlotBone((WardrobeManager.BodySlot)m_AttachmentPoint);
                if (DebugOptions.ms_DebugNetEnabled)
                {
                    AiEntityLog(m_Owner + " Attaching Weapon " + m_Physical + " to node: " + attachTo + " m_AttachmentPoint " + m_AttachmentPoint);
                }
            }
            else
            {
                attachTo = wardrobe.GetWeaponNodeRight();
                if (DebugOptions.ms_DebugNetEnabled)
                {
                    AiEntityLog(m_Owner + " Attaching Weapon " + m_Physical + " to node: " + attachTo);
                }
            }

        }
        else if (m_AIEntity != null)
        {
            attachTo = m_AIEntity.m_Weapons.GetWeaponNodeRight();
        }

        // The gun snaps to the node's position and rotation so that it sits exactly on the bone.
        if (attachTo != null)
        {
            m_Physical.transform.parent = attachTo;
            m_Physical.transform.position = attachTo.position;
            m_Physical.transform.rotation = attachTo.rotation;
        }

		// Moves the gun to the "Weapons" layer and turns off any FlashEmissive; Detach does the
		// reverse.
		m_Physical.gameObject.layer = LayerMaskSafe.NameToLayer("Weapons");

		FlashEmissive flashEmissive = m_Physical.GetComponent< FlashEmissive >();
		if( flashEmissive != null )
		{
			flashEmissive.enabled = false;
		}
    }



    /// <summary>
    /// Any state other than ready counts as shooting, including charging and the wait between
    /// shots.
    /// </summary>
    public bool IsShooting()
    {
        return State != State_type.ready;
    }


    /// <summary>
    /// Unparents the gun and drops it near the owner. When the former parent is within 0.2 units of
    /// the owner, the gun goes one unit above the owner instead, with up to 0.2 units of random
    /// offset in both cases.
    /// </summary>
    public void Detach()
    {
        Debug.LogError(" Should no longer be used");
        Transform originalParent = m_Physical.transform.parent;
        m_Physical.transform.parent = null;
        float distToParent = (m_Owner.transform.position - originalParent.position).magnitude;
        if ( distToParent < 0.2f)
        {
            m_Physical.transform.position = m_Owner.position + Vector3.up + UnityEngine.Random.insideUnitSphere * 0.2f;
            m_Physical.transform.rotation = m_Owner.rotation;
        }
        else
        {
            m_Physical.transform.position = originalParent.position + UnityEngine.Random.insideUnitSphere * 0.2f;
            m_Physical.transform.rotation = originalParent.rotation;
        }

		m_Physical.gameObject.layer = LayerMaskSafe.NameToLayer("Default");

		FlashEmissive flashEmissive = m_Physical.GetComponent< FlashEmissive >();
		if( flashEmissive == null )
            flashEmissive = m_Physical.gameObject.AddComponent< FlashEmissive >();
		flashEmissive.enabled = true;
    }


    /// <summary>
    /// Returns the gun model to the TrashMan pool after unparenting it so that the pooled object is
    /// not left under the owner's hierarchy.
    /// </summary>
    public void DestroyPhysical()
    {
        if (m_Physical != null)
        {
            if (DebugOptions.ms_DebugEnabled)
            {
                if (m_AIEntity != null)
                {
                    AiEntityLog(" Destroy physical weapon " + Utils.fullname(m_Physical.gameObject.transform));
                }
            }
            m_Physical.transform.parent = null;
            TrashMan.despawn(m_Physical.gameObject);
        }
        IsOut = false;
    }

    /// <summary>
    /// Returns false and changes nothing when the weapon manager has no ammo data for this weapon
    /// and ammo type pair.
    /// </summary>
    public bool SetAmmo(WeaponAmmoType ammoType, bool isTemp = false)
    {
        WeaponAttachmentAmmo ammoData = m_WeaponManager.GetAmmoData(m_type, ammoType);

        if (ammoData != null)
        {
            SetAmmo(ammoData, isTemp);
        }

        return ammoData != null;
    }

    /// <summary>
    /// Copies every ammo-dependent stat; a temporary load leaves m_AmmoType unchanged so
    /// ClearTempAmmo can restore the permanent ammo. The clip and reserve counts are not touched
    /// here.
    /// </summary>
    public void SetAmmo(WeaponAttachmentAmmo ammoData, bool isTemp = false)
    {
        if (!isTemp)
        {
            m_AmmoType = ammoData.m_Type;
        }

        m_DamageRadius = ammoData.m_DamageRadius;
        m_damage_min = ammoData.m_damage_min;
        m_damage_max = ammoData.m_damage_max;
        m_damage_multiplybeam = ammoData.m_damage_multiplybeam;
        m_damage_beamInterval = ammoData.m_damage_beamInterval;
        m_damage_multiplybeamtime = ammoData.m_damage_multiplybeamtime;
        m_MinBeamWidth = ammoData.m_MinBeamWidth;
        m_MaxBeamWidth = ammoData.m_MaxBeamWidth;
        m_MinVolume = ammoData.m_MinVolume;
        m_MaxVolume = ammoData.m_MaxVolume;
        m_MinPitch = ammoData.m_MinPitch;
        m_MaxPitch = ammoData.m_MaxPitch;
        m_ChanceToGibOnDie = ammoData.m_ChanceToGibOnDie;
        m_ChanceToGibOnHurt = ammoData.m_ChanceToGibOnHurt;
        
        m_CritChance = ammoData.m_CritChance;
        m_CritDamageMultiplier = ammoData.m_CritDamageMultiplier;
        m_burstMax = ammoData.m_burstMax;
        m_burstMin = ammoData.m_burstMin;
        m_burstWaitMultiplier = ammoData.m_burstWaitMultiplier;

        m_reload_time = ammoData.m_reload_time;
        m_ReloadSpeed = ammoData.m_ReloadSpeed;
        m_ProjectilesPerShot = ammoData.m_ProjectilesPerShot;
        m_AutoReloadTime = ammoData.m_AutoReloadTime;
        m_time_between_shots = ammoData.m_time_between_shots;
        m_max_bullet_count = ammoData.m_max_bullet_count;
        m_max_ammo = ammoData.m_max_ammo;
        m_ammo_from_pack = ammoData.m_ammo_from_pack;
        m_knockback_amount = ammoData.m_knockback_amount;
        m_Emp = ammoData.m_Emp;

        m_Effect = ammoData.m_Effect;
        m_MuzzleFlashFreq = ammoData.m_MuzzleFlashFreq;
        
        m_AccuracyDelta = ammoData.m_AccuracyDelta;
        m_AccuracyRegen = ammoData.m_AccuracyRegen;

        m_SuppressionMiss = ammoData.m_SuppressionMiss;
        m_SuppressionHit = ammoData.m_SuppressionHit;

        m_DestructionToRegister = ammoData.m_DestructionToRegister;
        m_ChanceToCallReinforcements = (ammoData.m_DestructionToRegister > 0.0f) ? ammoData.m_ChanceToCallReinforcements : 0.0f;

        m_ChargeTime = ammoData.m_ChargeTime;
        m_ChargeEffectTemplate = ammoData.m_ChargeEffect;
        m_ChargeEveryShot = ammoData.m_ChargeEveryShot;
        m_FullAmmoOnCharge = ammoData.m_FullAmmoOnCharge;
    }

    /// <summary>
    /// Loads the temporary ammo by its type through the weapon manager, so the stats come from the
    /// manager's data for this weapon rather than from the passed object.
    /// </summary>
    public void SetTempAmmo(WeaponAttachmentAmmo ammoData, int shotCount = 0)
    {
        m_HasTempAmmo = true;
        m_TempAmmoShotCount = shotCount;
        SetAmmo(ammoData.m_Type, true);
    }

    /// <summary>
    /// Reloads the stats for the permanent ammo type kept in m_AmmoType.
    /// </summary>
    public void ClearTempAmmo()
    {
        m_HasTempAmmo = false;
        SetAmmo(m_AmmoType);
    }

    /// <summary>
    /// Per-frame driver. It caches the barrel while the gun is out, applies a pending delayed stop,
    /// and forces the wait state while m_shot_timer is positive, then runs the logic for the
    /// current state. A state change made this frame is acted on by the next Update.
    /// </summary>
    public void Update()
    {
        if (IsOut)
        {
            CacheWeaponTransform();
        }

        HandledDelayedStop();

        // This holds the weapon in the wait state between shots even after a state change
        // elsewhere set it to firing.
        if (m_shot_timer > 0)
            SetState(State_type.timeBetweenShots);

        switch (State)
        {
            case State_type.ready:
                DoReadyLogic();
                break;
            case State_type.charging:
                if (DoChargeLogic())
                {
                    SetState(State_type.firing);
                }
            break; 

            case State_type.firing:
                if (m_BulletType == WeaponBulletType.Physical)
                {
                    Do_shooting_logic();
                }
                else
                {
                    DoBeamLogic();
                }
                break;

            case State_type.timeBetweenShots:
                {
                    float fireSpeedMod = 1.0f;
                    if (m_Modifiers != null)
                    {
                        fireSpeedMod = m_Modifiers.GetModifier(ModifierType.WeaponFireSpeedMultiplier);
                    }
                    // The fire speed multiplier scales how fast the wait drains; with a multiplier
                    // of 2 a 0.1 second gap takes 0.05 seconds.
                    m_shot_timer -= Time.deltaTime * fireSpeedMod;

                    if (m_shot_timer <= 0)
                        SetState(State_type.firing);
                }
                break;
        }
    }

    /// <summary>
    /// Supports StopShootingWhen: once the clip falls to the recorded count, shooting stops. A
    /// count below 0 disables the check.
    /// </summary>
    private void HandledDelayedStop()
    {
        if (m_StopFiringBulletCount >= 0.0f  &&
            m_current_bullet_count <= m_StopFiringBulletCount)
        {
            StopShootingInternal();
        }    
    }



    public void Log(string _str, int _lvl = 0)
    {
        if (!DebugOptions.ms_DebugEnabled)
        {
            return;
        }
        DEBUG_text.SetText(DebugPage.Weapon, m_Owner, _str, false, _lvl);
    }


    /// <summary>
    /// In ready state the charge bleeds off, and if the clip is not full an auto-reload countdown
    /// set by StopShootingInternal runs; reaching zero starts a reload.
    /// </summary>
    public void DoReadyLogic()
    {
        ChargingDown();

        if ( (m_current_bullet_count < Get_max_bullets()) && (m_ReloadTimer > 0) )
        {
            m_ReloadTimer -= Time.deltaTime;
            if (m_ReloadTimer <= 0)
            {
                StartReload();
            }
        }
    }

    /// <summary>
    /// Lowers the charge by elapsed time, not below 0.
    /// </summary>
    void ChargingDown()
    {
        if (m_ChargeTimer > 0)
        {
            m_ChargeTimer -= Time.deltaTime;

            if (m_ChargeTimer < 0)
            {
                m_ChargeTimer = 0;
            }
        }
    }

    /// <summary>
    /// Raises the charge by elapsed time, capped at the modified charge time.
    /// </summary>
    void ChargingUp()
    {
        if (m_ChargeTimer < ChargeTime)
        {
            m_ChargeTimer += Time.deltaTime;
        }

        if (m_ChargeTimer > ChargeTime)
        {
            m_ChargeTimer = ChargeTime;
        }
    }


    /// <summary>
    /// Adds whole or fractional packs, clamped to the maximum; for example 2 packs of 100 with 950
    /// of 1000 gives 1000. Infinite-ammo weapons ignore it.
    /// </summary>
    public void AddAmmo(float ammoPacks = 1)
    {
        if (!Has_infinite_ammo())
        {
            m_ammo = Mathf.Clamp(m_ammo + ammoPacks * m_ammo_from_pack, 0, GetMaxAmmo());
        }
    }

    public float Get_ammo()
    {
        return m_ammo;
    }

    /// <summary>
    /// Returns 0 for infinite ammo, so callers that divide by it check Has_infinite_ammo first.
    /// </summary>
    public float GetMaxAmmo()
    {
        if (m_InfiniteAmmo)
        {
            return 0;
        }
        if (m_Modifiers != null)
        {
            return m_max_ammo * m_Modifiers.GetModifier(ModifierType.MaxAmmoMultiplier);
        }

        return m_max_ammo;
    }

    public bool Has_infinite_ammo()
    {
        return m_InfiniteAmmo;
    }


    /// <summary>
    /// Returns 1 for infinite ammo before the division, because GetMaxAmmo would be 0 then.
    /// </summary>
    public float Get_ammo_percent()
    {

        if (Has_infinite_ammo())
        {
            return 1;
        }

        return m_ammo / GetMaxAmmo();
    }

    /// <summary>
    /// Stores the barrel position and direction so the getters below return the values from the
    /// last Update in which the gun was out.
    /// </summary>
    public void CacheWeaponTransform()
    {
        if (m_Physical == null)
        {
            AiEntityLogError(" CacheWeaponTransform but physical weapon null");
            return;
        }
        m_CacheWeaponDirection = m_Physical.m_BarrelNode.forward;
        m_CacheWeaponPosition = m_Physical.m_BarrelNode.position;
    }

    /// <summary>
    /// Low means under 20 percent of the modified maximum reserve.
    /// </summary>
    public bool HasLowAmmo()
    {
        if (Has_infinite_ammo())
        {
            return false;
        }

        return (Get_ammo_percent() < 0.2);
    }


    public Vector3 GetWeaponDirection()
    {
        return m_CacheWeaponDirection;
    }
    public Vector3 GetWeaponPosition()
    {
        return m_CacheWeaponPosition;
    }


    /// <summary>
    /// Truncates the float count, so a beam clip at 2.7 reports 2.
    /// </summary>
    public int Get_current_bullets()
    {
        return (int)m_current_bullet_count;
    }
    /// <summary>
    /// Clears any pending delayed stop, and starts a reload when the new count is 0 or less unless
    /// placebo bullets are on.
    /// </summary>
    public void Set_current_bullets(float _value)
    {
        if (m_StopFiringBulletCount >= 0)
        {
            m_StopFiringBulletCount = -1;
        }
        m_current_bullet_count = _value;
        if (m_current_bullet_count <= 0 && !m_FireMagicPlaceboSuppressionBullets)
        {
            StartReload();
        }

    }


    /// <summary>
    /// Rounds the modified clip size to a whole number; 10 bullets with a modifier of 1.26 gives
    /// 13.
    /// </summary>
    public int Get_max_bullets()
    {
        if (m_Modifiers != null)
        {
            return Mathf.RoundToInt(m_max_bullet_count * m_Modifiers.GetModifier(ModifierType.WeaponClipSizeModifier));
        }
        return Mathf.RoundToInt(m_max_bullet_count);
    }



    public float Get_bullets_percent()
    {
        return m_current_bullet_count / Get_max_bullets();
    }

    public bool IsCharging()
    {
        return (State == State_type.charging);
    }



    /// <summary>
    /// Accuracy drops straight to its minimum when the shooter or the target is in smoke; otherwise
    /// it regenerates toward the maximum. Owners without an AIEntity never update it.
    /// </summary>
    void UpdateAccuracy()
    {
        if (m_AIEntity == null)
        {
            return;
        }

        if (m_AIEntity.GetComponent<UID>().m_IsInSmoke ||
            (m_target_transform != null && m_target_transform.GetComponent<UID>() != null && m_target_transform.GetComponent<UID>().m_IsInSmoke) )
        {
            m_weapon_accuracy = m_MinAccuracy;
            return;
        }

        m_weapon_accuracy = Mathf.Clamp(m_weapon_accuracy + m_AccuracyRegen * Time.deltaTime , m_MinAccuracy, m_MaxAccuracy);

    }

    /// <summary>
    /// Returns true once charged so Update can switch to firing. An empty clip starts a reload
    /// instead, unless placebo bullets are on.
    /// </summary>
    bool DoChargeLogic()
    {
        if (m_current_bullet_count <= 0 && !m_FireMagicPlaceboSuppressionBullets)
        {
            StartReload();
            return false;
        }


        if (!IsCharged)
        {
            ChargingUp();

            if (IsCharged)
            {
                if (m_FullAmmoOnCharge)
                {
                    ReloadClip();
                }
            }
        }

        return IsCharged;
    }

    /// <summary>
    /// Fires physical shots for the firing state. It leaves firing when there is no target, reloads
    /// on an empty clip, and drops to charging when the charge has run out, for example after a
    /// shot with m_ChargeEveryShot.
    /// </summary>
    void Do_shooting_logic()
    {

        if (!Has_target())
        {
            State = State_type.ready;
            return;
        }
      
        if (m_current_bullet_count <= 0 && !m_FireMagicPlaceboSuppressionBullets)
        {
            State = State_type.ready;
            StartReload();
            return;
        }

        if (!IsCharged)
        {
            SetState(State_type.charging);

            return;
        }


        if (m_shot_timer > 0)
        {
            return;
        }

        UpdateAccuracy();

        if (m_current_bullet_count > 0 || m_FireMagicPlaceboSuppressionBullets)
        {
            int shotCounter = 0;
            // Fires as many shots as the overshoot allows. With 0.1 seconds between shots and a
            // timer at -0.15, shots fire at -0.15 and -0.05 and the timer ends at 0.05. Each shot
            // is told how long ago it should have fired.
            while (m_shot_timer <= 0)
            {
                m_Delayed = false;

                shotCounter++;
                if (m_PointSource != null && m_PointSource.Loop && !m_PointSource.IsPlaying)
                {
                    PlayPointSource();
                }

                Fire_shot(m_shot_timer);

                m_shot_timer += m_time_between_shots;
                // Burst counting applies only when bursts can be longer than one shot.
                if (m_burstMax > 1)
                {
                    m_burstCount--;

                    if (m_burstCount <= 0)
                    {
                        // Extends the wait so that the total gap after a burst is
                        // m_time_between_shots times m_burstWaitMultiplier; with 0.1 and 4 this
                        // adds 0.3 seconds for a 0.4 second pause.
                        m_shot_timer += (m_time_between_shots * m_burstWaitMultiplier) - m_time_between_shots;
                        InitBurstCount();

                        if (m_PointSource != null && m_PointSource.Loop)
                        {
                            m_PointSource.Stop();
                        }
                    }


                }
            }
            if (shotCounter > 1 && DebugOptions.ms_DebugEnabled)
                AiEntityLog("shotCounter " + shotCounter);
        }
        else
        {
            if (DebugOptions.ms_DebugEnabled)
            {
                AiEntityLog(m_Owner.name + " cant shoot due to no bullets");
            }
        }

    }

    /// <summary>
    /// Drives a beam for the firing state. The beam effect is spawned once and parented to the
    /// barrel; after that the clip drains by elapsed seconds, so a clip of 5 lasts 5 seconds of
    /// beam. Leaving firing removes the beam through SetState or StartReload.
    /// </summary>
    void DoBeamLogic()
    {
        if (!Has_target())
        {
            SetAnimCharging(false);
            State = State_type.ready;
            return;
        }

        if (m_current_bullet_count <= 0)
        {
            State = State_type.ready;
            SetAnimCharging(false);
            StartReload();
            return;
        }

        if (!IsCharged)
        {
            SetState(State_type.charging);
            return;
        }

        UpdateAccuracy();

        if (m_current_bullet_count > 0)
        {
            if (m_CurrentBeamEffect == null) //spawn effect when first shot 
            {
                if (m_PointSource != null)
                {
                    if ((DebugOptions.Get() == null || !DebugOptions.Get().m_NoAudio))
                    {
                        if( m_Physical.m_FireOnce )
                        {
                            if (!m_PointSource.IsPlaying)
                            {
                                PlayPointSource();
                            }
                        }
                        else
                        {                            
                            // Restarts a non-fire-once sound so that each beam start is heard from
                            // its beginning.
                            if (m_PointSource.IsPlaying)
                                m_PointSource.Stop(true);

                            PlayPointSource();                            
                        }
                    }

                }
                m_CurrentBeamEffect = (TrashMan.spawn(m_Effect, m_Physical.m_BarrelNode.position,  m_Physical.m_BarrelNode.rotation)).GetComponent<LaserWeapon>();

                if (m_CurrentBeamEffect == null)
                {
                    Debug.LogError("Beam effect should have a LaserWeapon component attached", m_Owner);
                }
                else
                {
                    m_CurrentBeamEffect.transform.parent = m_Physical.m_BarrelNode;

                    Damage_data damage_data = CreateDamageData();
                    // The beam gets the target, the accuracy, the range, the damage data built now
                    // and one random value; its damage growth settings and audio are passed next.
                    m_CurrentBeamEffect.Init(0, m_Physical.m_BarrelNode, m_target_transform, m_target_position, GetAccuracy(), damage_data, true, GetRange(), IsWeaponBoosted(), UnityEngine.Random.value);
                    m_CurrentBeamEffect.SetFinalDamageMultiplier(m_damage_multiplybeam, m_damage_multiplybeamtime, m_damage_beamInterval, m_MinBeamWidth, m_MaxBeamWidth, m_PointSource, m_MinVolume, m_MaxVolume, m_MinPitch, m_MaxPitch);
                }
            }

            SendGunShotSoundMessage();
            m_TimeOfLastShot = Time.time;

            // For beams this counter gathers firing seconds rather than shots.
            m_TotalShotCounter += Time.deltaTime;

            m_current_bullet_count -= Time.deltaTime;
            if (m_current_bullet_count <= 0)
            {
                ClipEmpty(); 
            }

        }
        else
        {
            StartReload();
        }

    }

    bool IsWeaponBoosted()
    {
        return m_Modifiers != null && m_Modifiers.GetModifierAdditive(ModifierType.WeaponFXBoosted) > 0.0f;
    }

    /// <summary>
    /// Enters charging and restarts the charge effect: any old effect is stopped first, and a new
    /// one from the ammo's template is spawned on the barrel and played from the start.
    /// </summary>
    void SetStateCharging()
    {
        SetAnimCharging(true);
        State = State_type.charging;
        if (m_Physical != null)
        {
            StopChargeEffect();
            if (m_ChargeEffectTemplate != null)
            {
                m_CurrentChargeEffect = TrashMan.spawn(m_ChargeEffectTemplate, m_Physical.m_BarrelNode.position, m_Physical.m_BarrelNode.rotation);
                m_CurrentChargeEffect.parent = m_Physical.m_BarrelNode;

                IFXController spawnedFXController = GameObjectExtensions.GetInterface<IFXController>(m_CurrentChargeEffect.gameObject);

                if (spawnedFXController != null)
                {
                    spawnedFXController.Reset();
                    spawnedFXController.Play();
                }
            }
        }
    }

    /// <summary>
    /// Stops an active charge effect through its FX controller when it has one, otherwise returns
    /// it to the pool.
    /// </summary>
    void StopChargeEffect()
    {
        if (m_CurrentChargeEffect != null && m_CurrentChargeEffect.gameObject.activeSelf)
        {
            IFXController spawnedFXController = GameObjectExtensions.GetInterface<IFXController>(m_CurrentChargeEffect.gameObject);

            if (spawnedFXController != null)
            {
                spawnedFXController.StopAndDestroy();
            }
            else
            {
                TrashMan.despawn(m_CurrentChargeEffect.gameObject);
            }
        }
    }

    public bool NeedsReloading()
    {
        return m_current_bullet_count <= 0;
    }

    /// <summary>
    /// Refills the clip, then keeps firing if a target is still set and goes to ready otherwise.
    /// With debug and DPS recording on, it also adds the reload's duration to the DPS totals.
    /// </summary>
    public void ReloadFinished()
    {
        if (DebugOptions.ms_DebugEnabled)
        {
            if (DebugOptions.Get().m_RecordingWeaponDPS)
            {
                if (m_DPSReloadTimer != 0)
                {
                    m_DPSReloadTime += Time.timeSinceLevelLoad - m_DPSReloadTimer;
                    m_DPSReloadTimer = 0;
                    m_DPSReloadCount++;
                }
            }
            AiEntityLog(m_Owner.name + "ReloadFinished ");
        }
        ReloadClip();



        if (Has_target())
        {
            if (DebugOptions.ms_DebugEnabled)
            {
                AiEntityLog("Continue shooting after reload ");
            }

            SetAnimCharging(true);
            SetState(State_type.firing);
        }
        else
        {
            if (DebugOptions.ms_DebugEnabled)
            {
                AiEntityLog("NOT shooting after reload ");
            }
            State = State_type.ready;
        }
    }

    void AiEntityLogError(string logText)
    {
        if (m_AIEntity == null)
        {
            Debug.LogError(logText);
        }
        else
        {
            m_AIEntity.LogError(logText);
        }
    }

    void AiEntityLog(string logText)
    {
        if (m_AIEntity == null)
        {
            Debug.Log(logText);
        }
        else
        {
            m_AIEntity.Log(logText);
        }
    }




    /// <summary>
    /// Takes the bullets spent from the reserve and fills the clip. For example, a clip of 10
    /// holding 3 costs 7 reserve bullets. The burst count is also redrawn.
    /// </summary>
    void ReloadClip()
    {
        int maxBullets = Get_max_bullets();

        float bulletsFired = maxBullets - m_current_bullet_count;
        if (!DebugOptions.Get().m_DEBUG_InfiniteAmmo || Has_infinite_ammo())
        {
            m_ammo -= bulletsFired;
        }
        m_current_bullet_count = maxBullets;

        InitBurstCount();

    }

    /// <summary>
    /// True when the clip is not full and there is reserve ammo, infinite ammo, or the debug
    /// infinite-ammo option is set.
    /// </summary>
    public bool CanReload()
    {
        return m_current_bullet_count < Get_max_bullets() && (m_ammo > 0 || DebugOptions.Get().m_DEBUG_InfiniteAmmo || Has_infinite_ammo());
    }





    /// <summary>
    /// Runs only on the server and only for a non-null target. It picks a random seed byte, sends
    /// the target's network id, the shot count, the current bullet count and the seed in an RPC,
    /// and then starts shooting locally with the same seed.
    /// </summary>
    public void Start_shooting(Transform _tranform, int _shotCount = 0)
    {
        if (_tranform != null && NetworkServer.active)
        {
            long _targetSNID = _tranform.GetComponent<UID>().GetSNID();

            byte randomSeed = Utils.RandomByte();

            m_AIEntity.CallRpcStartShootingTransform(GetWeaponType(), _targetSNID, _shotCount, m_current_bullet_count, randomSeed);
            Start_shootingInternal(_tranform, _shotCount, randomSeed);
        }
    }




    /// <summary>
    /// The target position is copied from the transform at this moment as well as keeping the
    /// transform.
    /// </summary>
    public void Start_shootingInternal(Transform _tranform, int _shotCount = 0, byte _randomSeed = 0)
    {
        m_RandomSeed = _randomSeed;

		m_target_transform = _tranform;
		m_target_position = m_target_transform.position;

        StartShooting(_shotCount);

        if (DebugOptions.ms_DebugEnabled)
        {
            AiEntityLog("Start shooting " + _tranform + " charging: " + m_ChargeTimer + " chargetime " + m_ChargeTime);
        }
    }


    /// <summary>
    /// Server-only, like the transform overload, but aiming at a fixed point with no transform.
    /// </summary>
    public void Start_shooting(Vector3 _pos, int _shotCount = 0)
    {
        if (NetworkServer.active)
        {
            byte randomSeed = Utils.RandomByte();
            m_AIEntity.CallRpcStartShootingPos(GetWeaponType(), _pos, _shotCount, m_current_bullet_count, randomSeed);
            Start_shootingInternal(_pos, _shotCount, randomSeed);
        }
    }


    public void Start_shootingInternal(Vector3 _pos, int _shotCount = 0, byte _randomSeed = 0)
    {
        m_RandomSeed = _randomSeed;
        m_target_transform = null;
        m_target_position = _pos;

        StartShooting(_shotCount);


        if (DebugOptions.ms_DebugEnabled)
        {
            AiEntityLog("Start shooting pos" + _pos);
        }
    }

    /// <summary>
    /// Retargets to a point without restarting shooting or touching the state.
    /// </summary>
    public void UpdateShootPos(Vector3 pos)
    {
        m_target_transform = null;
        m_target_position = pos;
    }


    /// <summary>
    /// Common start for both target kinds. It cancels any pending delayed stop, starts looping
    /// audio for physical weapons, clears the hit counters, and enters firing. A shot count of 0
    /// leaves the previous m_ShotCount unchanged.
    /// </summary>
    void StartShooting(int shotCount)
    {
        m_StopFiringBulletCount = -1;
        if (m_PointSource != null && m_PointSource.Loop && m_BulletType == WeaponBulletType.Physical)
        {
            PlayPointSource();
        }


        ClearHitStats();
        if (DebugOptions.ms_DebugEnabled)
        {
            AiEntityLog(m_Owner.name + "Start_shooting state " + State);
        }

        if (shotCount > 0)
        {
            m_ShotCount = shotCount;
        }
        SetState(State_type.firing);
    }




    /// <summary>
    /// Skipped when there is no animator or no controller assigned.
    /// </summary>
    protected void SetAnimCharging(bool _value)
    {
        if (m_Animator != null && m_Animator.runtimeAnimatorController != null)
        {
            m_Animator.SetBool(WeaponManager.m_APCharging, _value);
        }
    }

    /// <summary>
    /// Changes state with side effects; setting the current state again does nothing. For beam
    /// weapons, any state other than firing removes the live beam.
    /// </summary>
    void SetState(State_type sType)
    {
        if (State == sType)
        {
            return;
        }
        switch (sType)
        {
            case State_type.ready:
                SetAnimCharging(false);
                State = State_type.ready;
                break;
            case State_type.charging:
                SetAnimCharging(true);
                SetStateCharging();
                break;
            case State_type.firing:
                State = State_type.firing;
                break;
            case State_type.timeBetweenShots:
                State = State_type.timeBetweenShots;
                break;
        }


        if (m_BulletType == WeaponBulletType.Beam && State != State_type.firing)
        {
            if (m_CurrentBeamEffect != null)
            {
                RemoveBeamEffect();
            }
        }
    }

    /// <summary>
    /// Stops the beam's audio and kills the beam effect, then clears the reference so that
    /// DoBeamLogic spawns a fresh beam next time.
    /// </summary>
    void RemoveBeamEffect()
    {
        if (m_CurrentBeamEffect != null)
        {
            if (m_PointSource != null && m_PointSource.IsPlaying)
            {
                m_PointSource.Stop();
            }

            m_CurrentBeamEffect.Kill();
            m_CurrentBeamEffect = null;
        }
    }

    /// <summary>
    /// Reloads early for non-heavy weapons once the clip is below 65 percent of its modified size;
    /// with a clip of 20 that means fewer than 13 left.
    /// </summary>
    public void CheckAutoReload()
    {
        if (CanReload() && m_Class != WeaponClass.Heavy && m_current_bullet_count < (Get_max_bullets() * 0.65f))
        {
            StartReload();
        } 
    }

    /// <summary>
    /// Resets the auto-reload countdown, the beam, the shot index and the state. An owner with an
    /// AIEntity is sent a WEAPON_EMPTY message with maximum priority; without one the reload
    /// completes at once through ReloadFinished.
    /// </summary>
    void StartReload()
    {
        if (DebugOptions.ms_DebugEnabled)
        {
            AiEntityLog(m_Owner.name + "StartReload ");

            if (DebugOptions.Get().m_RecordingWeaponDPS)
            {
                if (m_DPSReloadTimer == 0)
                {
                    m_DPSReloadTimer = Time.timeSinceLevelLoad;
                }
            }
        }
        m_ReloadTimer = 0;
        RemoveBeamEffect();
        m_BulletIndex = 0;
        State = State_type.ready;
        SetAnimCharging(false);

        AIEntity entity = m_Owner.GetComponent<AIEntity>();

        if (entity != null)
        {
            Message msg = Message.CreateMessageTo(EventMessageType.WEAPON_EMPTY, m_Owner.transform, m_Owner.transform.position, entity, 0, ActionPriority.MsgMax);
            entity.HandleMessage(msg);
            msg.free();
        }
        else
        {
            ReloadFinished();
        }

    }

    /// <summary>
    /// Server-only. The RPC carries the server's bullet count so that peers can stop at the same
    /// point in the clip, and the server itself stops through the same path.
    /// </summary>
    public void StopShooting()
    {
        if (NetworkServer.active)
        {
            m_AIEntity.CallRpcStopShooting(GetWeaponType(), m_current_bullet_count);
            StopShootingWhen(m_current_bullet_count);
        }
    }

    float m_StopFiringBulletCount = -1; //stop firing when bullets are at x, -1 to disable
    /// <summary>
    /// Stops at once when the count is negative or already equals the current count; otherwise it
    /// records the count and HandledDelayedStop stops once the clip reaches it. For example,
    /// stopping at 7 with 8 left fires one more shot first.
    /// </summary>
    public void StopShootingWhen(float _bulletCount = -1)
    {
        if (_bulletCount >= 0 &&
            _bulletCount != m_current_bullet_count)
        {
            m_StopFiringBulletCount = _bulletCount;
        }
        else
        {
            StopShootingInternal();
        }
    }

    /// <summary>
    /// Full stop. It stops looping audio and plays the trail-out cue, clears the target, returns to
    /// ready, and arms the auto-reload countdown at bullets left times m_AutoReloadTime, so 4
    /// bullets at 0.5 gives 2 seconds. An empty clip gives 0, which DoReadyLogic treats as no
    /// countdown.
    /// </summary>
    void StopShootingInternal()
    {
        m_StopFiringBulletCount = -1;
        InitBurstCount();
        if (m_PointSource != null && m_PointSource.Loop)
        {
            m_PointSource.Stop();
            if (m_Physical.m_TrailOutAfterLoop != null)
            {
                SECTR_AudioCueInstance trailoutOneShot = SECTR_AudioSystem.Play(m_Physical.m_TrailOutAfterLoop, m_Physical.transform, Vector3.zero, false);
                float gunSoundModifier = GetNoiseModifierSfx();
                trailoutOneShot.Volume = gunSoundModifier;
            }
        }
        m_target_position = Weapon.TargetNone;
        m_target_transform = null;

        if (DebugOptions.ms_DebugEnabled)
        {
            AiEntityLog(m_Owner.name + "Weapon: Stop shooting ");
        }
        m_BulletIndex = 0;

        SetState(State_type.ready);

        m_ReloadTimer = m_current_bullet_count * m_AutoReloadTime;

        StopChargeEffect();
    }

    /// <summary>
    /// Random.Range with integers excludes its upper bound, so the +1 makes m_burstMax reachable.
    /// The seed is pushed and popped so that the draw does not disturb the global random state.
    /// </summary>
    void InitBurstCount()
    {
        Utils.PushSetRandomSeed(m_RandomSeed);
        m_burstCount = UnityEngine.Random.Range(m_burstMin, m_burstMax + 1);
        m_RandomSeed = UnityEngine.Random.seed;
        Utils.PopRandomSeed();
    }


    /// <summary>
    /// Pushes along the line from owner to target, using the fixed target point when there is no
    /// transform, with strength equal to the ammo's knockback plus the owner's knockback offset.
    /// </summary>
    Vector3 GetKnockback()
    {
        Vector3 dir = Vector3.zero;
        float force = m_knockback_amount;

        if (m_target_transform != null)
        {
            Vector3 diff = (m_target_transform.position - m_Owner.position);
            dir = diff.normalized;
        }
        else
        {
            Vector3 diff = (m_target_position - m_Owner.position);
            dir = diff.normalized;
        }

        if (m_Modifiers != null)
        {
            force += m_Modifiers.GetModifierAdditive(ModifierType.KnockbackOffset);
        }

        return dir*force;
    }

    /// <summary>
    /// Rolls damage between min and max, then applies the owner's multipliers: general damage and
    /// percent offset (floored at 0), an ammo-family multiplier, and an explosive multiplier for
    /// splash ammo. Crits and the target's cover come last. For example, a roll of 15 with
    /// multiplier 1.2 and offset -0.2 stays 15, then a crit at 2 makes 30.
    /// </summary>
    float GetDamage()
    {
        float damage = UnityEngine.Random.Range(m_damage_min, m_damage_max);

        if (m_Modifiers != null)
        {
            float dmgMultiplier = m_Modifiers.GetModifier(ModifierType.DamageMultiplier);
            dmgMultiplier = Mathf.Max(0.0f, dmgMultiplier + m_Modifiers.GetModifierAdditive(ModifierType.DamagePercentageOffset));
            damage *= dmgMultiplier;
            switch (m_AmmoType)
            {
                case WeaponAmmoType.standard:
                case WeaponAmmoType.armorPierce:
                case WeaponAmmoType.magnetic:
                    damage *= m_Modifiers.GetModifier(ModifierType.BallisticsDamageMultiplier);
                    break;
                case WeaponAmmoType.laser:
                    damage *= m_Modifiers.GetModifier(ModifierType.LaserDamageMultiplier);
                    break;
                case WeaponAmmoType.plasma:
                    damage *= m_Modifiers.GetModifier(ModifierType.PlasmaDamageMultiplier);
                    break;
                case WeaponAmmoType.fire:
                    damage *= m_Modifiers.GetModifier(ModifierType.FireDamageMultiplier);
                    break;
                case WeaponAmmoType.melee:
                    damage *= m_Modifiers.GetModifier(ModifierType.MeleeDamageMultiplier);
                    break;
            }

            if(m_DamageRadius > 0.0f)
            {
                damage *= m_Modifiers.GetModifier(ModifierType.ExplosiveDamageMultiplier);
            }

        }

        if (m_CritChance > 0.0f)
        {
            if (UnityEngine.Random.value < m_CritChance)
            {
                damage *= m_CritDamageMultiplier;
            }
        }

        //COVER
        if (m_target_transform != null)
        {
            AIEntity targetEntity = m_target_transform.GetComponent<AIEntity>();
            if (targetEntity != null && targetEntity.IsInCover(m_Owner.position))
            {
                damage *= m_WeaponManager.m_CoverDamagePenalty;
            }
        }

        return damage;
    }

    /// <summary>
    /// Combined loudness multiplier from the owner's general and ammo-family sound modifiers;
    /// GetNoiseDistance uses it for how far AI can hear the shot.
    /// </summary>
    float GetNoiseModifier()
    {
        float result = 1.0f;
        if (m_Modifiers != null)
        {
            result *= m_Modifiers.GetModifier(ModifierType.WeaponSoundMultiplier);
            switch (m_AmmoType)
            {
                case WeaponAmmoType.standard:
                case WeaponAmmoType.armorPierce:
                case WeaponAmmoType.magnetic:
                    result *= m_Modifiers.GetModifier(ModifierType.BallisticsSoundMultiplier);
                    break;
                case WeaponAmmoType.laser:
                    result *= m_Modifiers.GetModifier(ModifierType.LaserSoundMultiplier);
                    break;
                case WeaponAmmoType.plasma:
                    result *= m_Modifiers.GetModifier(ModifierType.PlasmaSoundMultiplier);
                    break;
            }
        }
        return result;
    }

    /// <summary>
    /// Same multipliers as GetNoiseModifier, but any result under 0.5 is replaced by 0.2 for the
    /// audio volume; 0.45 becomes 0.2, while 0.6 stays 0.6.
    /// </summary>
    float GetNoiseModifierSfx()
    {
        float result = 1.0f;
        if (m_Modifiers != null)
        {
            result *= m_Modifiers.GetModifier(ModifierType.WeaponSoundMultiplier);
            switch (m_AmmoType)
            {
                case WeaponAmmoType.standard:
                case WeaponAmmoType.armorPierce:
                case WeaponAmmoType.magnetic:
                    result *= m_Modifiers.GetModifier(ModifierType.BallisticsSoundMultiplier);
                    break;
                case WeaponAmmoType.laser:
                    result *= m_Modifiers.GetModifier(ModifierType.LaserSoundMultiplier);
                    break;
                case WeaponAmmoType.plasma:
                    result *= m_Modifiers.GetModifier(ModifierType.PlasmaSoundMultiplier);
                    break;
            }
        }

        if (result < .5f)
        {
            result = 0.2f;
        }
        return result;
    }

    /// <summary>
    /// Base hearing radius of 40 scaled by the noise modifier; a modifier of 0.5 gives 20.
    /// </summary>
    public float GetNoiseDistance()
    {
        float baseSoundRadius = 40.0f;
        float noiseDist = baseSoundRadius * GetNoiseModifier();
        return noiseDist;
    }

    /// <summary>
    /// Starts from max accuracy, applies the owner's accuracy multiplier and offset, the target's
    /// cover penalty and the target's dodge, then clamps between 0.15 and 1. For example, 0.8 times
    /// 1 plus 0.1 gives 0.9, and a dodge of 0.3 brings it to 0.63.
    /// </summary>
    public float GetAccuracy()
    {
        float finalAccuracy = m_MaxAccuracy;
        if (m_Modifiers != null)
        {
            finalAccuracy = GetAccuracy(m_Modifiers, finalAccuracy);
        }

        //COVER
        if (m_target_transform != null)
        {
            AIEntity targetEntity = m_target_transform.GetComponent<AIEntity>();
            if (targetEntity != null && targetEntity.IsInCover(m_Owner.position))
            {
                finalAccuracy *= m_WeaponManager.m_CoverAimPenalty;
            }

            Modifiers targetModifiers = m_target_transform.GetComponent<Modifiers>();
            if(targetModifiers != null)
            {
                finalAccuracy *= (1.0f - Mathf.Clamp01(targetModifiers.GetModifierAdditive(ModifierType.DodgeOffset)));
            }
        }


        return Mathf.Clamp(finalAccuracy, ms_FrequencyOfBulletEffects, 1.0f);
    }

    public static float GetAccuracy(Modifiers modifiers, float baseAccuracy = 1.0f)
    {
        baseAccuracy *= modifiers.GetModifier(ModifierType.AccuracyModifier);
        baseAccuracy += modifiers.GetModifierAdditive(ModifierType.AccuracyOffset);
        return baseAccuracy;
    }

    /// <summary>
    /// Adds the owner's EMP offset to the ammo's EMP, then applies the EMP multiplier.
    /// </summary>
    float GetEMP(float damage)
    {
        float finalEmp = m_Emp;
        if (m_Modifiers != null)
        {
            finalEmp += m_Modifiers.GetModifierAdditive(ModifierType.EMPAmount);
            finalEmp *= m_Modifiers.GetModifier(ModifierType.EMPMultiplier);
        }

        return finalEmp;
    }

    public float GetRange()
    {
        float finalRange = m_range;

        if (m_Modifiers != null)
        {
            finalRange *= m_Modifiers.GetModifier(ModifierType.WeaponRangeMultiplier);

        }
        return finalRange;
    }

    public void ClearHitStats()
    {
        m_BulletsHit = 0;
        m_BulletsMissed = 0;
    }

    public bool IsBalistic()
    {
        switch(m_AmmoType)
        {
            case WeaponAmmoType.standard:
            case WeaponAmmoType.armorPierce:
            case WeaponAmmoType.magnetic:
                return true;
        }
        return false;
    }

    /// <summary>
    /// Volume comes from the sfx noise modifier. Above 0.9 the normal source plays, with extra
    /// overlay cues for heavy knockback above 10 or EMP above 1. At 0.9 or less, a silenced
    /// one-shot for the ammo family plays instead, except fire ammo, which plays its normal source.
    /// </summary>
    void PlayPointSource()
    {
        float gunSoundModifier = GetNoiseModifierSfx();
        m_PointSource.Volume = gunSoundModifier;

        if (gunSoundModifier > 0.9f)
        {
            if (m_AIEntity != null)
            {
                if (m_AIEntity.m_UID.m_IsSilendAndDeaf || (m_AIEntity.m_IsControllable && Projectile.InSilentVolume(m_Physical.transform.position)))
                {
                    gunSoundModifier *= 0.1f;
                }
            }

            m_PointSource.Play();
            if (m_knockback_amount > 10)
            {
				SECTR_AudioSystem.Play( AudioManager.Get().m_KnockbackShotOverlay, m_Physical.transform.position, false );
            }

            if (m_Emp > 1.0f)
            {
				SECTR_AudioSystem.Play( AudioManager.Get().m_EMPShotOverlay, m_Physical.transform.position, false );
            }
        }
        else
        {
            SECTR_AudioCue loopOneShot = null;
            switch (m_AmmoType)
            {
                case WeaponAmmoType.standard:
                case WeaponAmmoType.armorPierce:
                case WeaponAmmoType.magnetic:
                    loopOneShot = AudioManager.Get().m_BalisticSilenced;
                    break;
                case WeaponAmmoType.laser:
                    loopOneShot = AudioManager.Get().m_LaserSilenced;
                    break;
                case WeaponAmmoType.plasma:
                    loopOneShot = AudioManager.Get().m_PlasmaSilenced;
                    break;
                case WeaponAmmoType.fire:
                    m_PointSource.Play();
                    break;
                case WeaponAmmoType.melee:
                    break;
            }


            SECTR_AudioSystem.Play(loopOneShot, m_Physical.transform.position, false);
        }
    }

    /// <summary>
    /// Draws one value from the weapon's own seeded sequence and advances the stored seed,
    /// restoring the global random state afterward.
    /// </summary>
    float RandomFloat()
    {
        Utils.PushSetRandomSeed(m_RandomSeed);

        float result = UnityEngine.Random.value;
        m_RandomSeed = UnityEngine.Random.seed;
        Utils.PopRandomSeed();

        return result;
    }

    /// <summary>
    /// Spawns m_ProjectilesPerShot pooled effects at the barrel, each set up with the target,
    /// accuracy, range and one seeded random value, and counts those whose Init returns true. After
    /// the projectiles it lowers accuracy, spends one bullet, handles an empty clip, sends the
    /// noise message, counts down shot and temporary-ammo counts, and resets the charge when
    /// m_ChargeEveryShot is set.
    /// </summary>
    void Fire_shot(float _firedTimeAgo) // _firedTimeAgo when the shot was actually fired at, used for bullet effect when the charging was done later or the bullet was delayed
    {
        if (DebugOptions.ms_DebugEnabled)
        {
            AiEntityLog("Shot fired: " + Time.time);
        }

        if (m_current_bullet_count > 0 || m_FireMagicPlaceboSuppressionBullets)
        {
            if (m_PointSource != null && DebugOptions.Get() != null && !DebugOptions.Get().m_NoAudio && !m_PointSource.Loop)
            {
                if (m_Physical.m_FireOnce)
                {
                    if (!m_PointSource.IsPlaying)
                    {
                        PlayPointSource();
                    }
                }
                else
                {
                    if (m_PointSource.IsPlaying)
                        m_PointSource.Stop(true);

                    PlayPointSource();
                }
            }

            if (DebugOptions.ms_DebugEnabled)
            {
                AiEntityLog(m_Owner.name + "Actually fire shot ammo: " + m_current_bullet_count);
            }

            float hitDamage = GetDamage();
            Vector3 knockback = GetKnockback();

            // One damage data object is shared by all projectiles of this shot.
            Damage_data damage_data = CreateDamageData();

           

            m_BulletIndex ++;
            for (int i = 0; i < m_ProjectilesPerShot; i++)
            {
                m_TotalShotCounter++;
                if (m_Physical == null)
                {
                    Debug.LogError(m_Owner.name+" weapon physical =null", m_Owner);
                }
                if (m_Effect == null || m_Effect.gameObject == null)
                {
                    Debug.LogError(m_Owner.name + " weapon m_Effect =null", m_Owner);
                }
                Transform bulletEffect = TrashMan.spawn(m_Effect.gameObject, m_Physical.m_BarrelNode.position, Quaternion.Euler(0.0f, 0.0f, 0.0f)).transform;
                if (bulletEffect != null)
                {
                    WeaponBase bulletEffectBase = bulletEffect.GetComponent<WeaponBase>();
                    bulletEffectBase.m_ForceHitTarget = m_NextBulletHits;
					if ( bulletEffectBase.m_ForceHitTarget )
						Debug.LogError( "m_ForceHitTarget weapon raycast" );
                    m_NextBulletHits = false;

                    if (bulletEffectBase != null)
                    {
                        bool showmuzzle = m_BulletIndex % m_MuzzleFlashFreq == 0;
                        float randVal = RandomFloat();  

                        if (bulletEffectBase.Init(_firedTimeAgo, m_Physical.m_BarrelNode, m_target_transform, Get_target_pos(), GetAccuracy(), damage_data, showmuzzle, GetRange(), IsWeaponBoosted(), randVal))
                        {
                            m_TotalSuccessfulHit++;
                            if (m_DPSRecording)
                            {
                                m_DPSDamage += damage_data.Damage;
                                m_DPSShotCount += 1;
                            }
                        }
                    }
                }
            }

            m_weapon_accuracy = Mathf.Clamp(m_weapon_accuracy - m_AccuracyDelta, m_MinAccuracy, m_MaxAccuracy);

            m_TimeOfLastShot = Time.time;

            m_current_bullet_count--;

            // Placebo shots never empty the clip, so firing can go on without reloads.
            if (m_FireMagicPlaceboSuppressionBullets && m_current_bullet_count < 1)
            {
                m_current_bullet_count = 1;
            }

            if (m_current_bullet_count <= 0)
            {
                ClipEmpty();
            }

            SendGunShotSoundMessage();

            if (m_ShotCount > 0)
            {
                m_ShotCount--;
            }

            if (m_TempAmmoShotCount > 0)
            {
                m_TempAmmoShotCount--;
                if (m_TempAmmoShotCount <= 0)
                {
                    ClearTempAmmo();
                }
            }

            if (m_ChargeEveryShot)
            {
                if (DebugOptions.ms_DebugEnabled)
                {
                    AiEntityLog(" Set Charge Timer 0");
                }
                m_ChargeTimer = 0;
            }

            if (m_AIEntity != null)
            {
                m_AIEntity.WeaponShotFired();
            }
        }
    }
    /// <summary>
    /// Builds the per-shot payload. Suppression is base times the multiplier plus the offset, for
    /// example 10 times 1.5 plus 2 gives 17. Perfect shot is on when its additive modifier is
    /// positive. Ricochets and decals are allowed at most once every 0.15 seconds per weapon.
    /// </summary>
    Damage_data CreateDamageData()
    {
        bool isPerfectShot = false;
        float weaponSuppressionAdd = 0.0f;
        float weaponSuppressionMod = 1.0f;
        if (m_Modifiers != null)
        {
            isPerfectShot = m_Modifiers.GetModifierAdditive(ModifierType.PerfectShot) > 0;
            weaponSuppressionAdd = m_Modifiers.GetModifierAdditive(ModifierType.WeaponSuppressionAdd);
            weaponSuppressionMod = m_Modifiers.GetModifier(ModifierType.WeaponSuppressionMultiply);
        }

        float hitDamage = GetDamage();
        Damage_data damage_data = new Damage_data(m_AmmoType,
                                                  hitDamage,
                                                  GetEMP(hitDamage),
                                                  m_Owner,
                                                  m_SuppressionMiss * weaponSuppressionMod + weaponSuppressionAdd,
                                                  m_SuppressionHit * weaponSuppressionMod + weaponSuppressionAdd,
                                                  GetKnockback(),
                                                  m_Owner.GetComponent<UID>(),
                                                  this,
                                                  m_DamageRadius,
                                                  isPerfectShot,
                                                  true);
        if (Time.timeSinceLevelLoad - m_TimeLastDecal > ms_FrequencyOfBulletEffects)
        {
            damage_data.m_RicochetAndDecals = true;
            m_TimeLastDecal = Time.timeSinceLevelLoad;
        }
        else
        {
            damage_data.m_RicochetAndDecals = false;
        }
        if (m_DestructionToRegister > 0)
        {
            damage_data.m_DestructionToRegister = m_DestructionToRegister;
            damage_data.m_ChanceToCallReinforcements = m_ChanceToCallReinforcements;
        }
        return damage_data;
    }

    /// <summary>
    /// Reloads when reserve or infinite ammo remains; otherwise it tells listeners the weapon is
    /// out of ammo.
    /// </summary>
    void ClipEmpty()
    {
        if (m_ammo > 0 || Has_infinite_ammo())
        {
            StartReload();
        }
        else
        {
            if (OnRunOutOfAmmo != null)
            {
                OnRunOutOfAmmo();
            }
        }
    }

    /// <summary>
    /// Hit and miss counts since the last StartShooting, which clears them.
    /// </summary>
    public void HitTarget()
    {
        m_TotalActuallyHit++;
        m_BulletsHit++;
    }

    public void MissedTarget()
    {
        m_BulletsMissed++;
    }

    /// <summary>
    /// Records whether this shot was silent, and at most once every 2 seconds per entity posts a
    /// SHOT_FIRED message to the AI world with the noise distance as its radius. Silent shots with
    /// noise of 0 or less never post one.
    /// </summary>
    void SendGunShotSoundMessage()
    {
        AIEntity entity = m_Owner.GetComponent<AIEntity>();
        if (entity != null)
        {
            float noise = GetNoiseDistance();

            if (noise <= 0 || m_AIEntity.m_UID.m_IsSilendAndDeaf)
            {
                m_TimeOfLastSilentShot = Time.time;
            }
            else
            {
                m_TimeOfLastNonSilentShot = Time.time;
            }

            if (Time.timeSinceLevelLoad - entity.m_TimeLastShotMessage2 > 2f && noise > 0)
            {
                AIWorld.Get().AddMessage(Message.CreateMessageCause(EventMessageType.SHOT_FIRED, m_Owner, m_Owner, noise, 0.7f, Message.AllGroups, m_AIEntity.m_UID.m_IsSilendAndDeaf));
                entity.m_TimeLastShotMessage2 = Time.timeSinceLevelLoad;
                entity.m_TimeLastShotMessage = Time.timeSinceLevelLoad + .5f;
            }
        }
    }



    public Transform Get_target_transform()
    {
        return m_target_transform;
    }

    /// <summary>
    /// A target transform is aimed at through AIEntity.GetTargetPos; otherwise the stored point is
    /// returned.
    /// </summary>
    public Vector3 Get_target_pos()
    {
        if (m_target_transform != null)
        {
            return AIEntity.GetTargetPos(m_target_transform);
        }

        return m_target_position;

    }

    public bool Has_target()
    {
        // TargetNone lies beyond any real position in every component, so it never equals one.
        return m_target_position != Weapon.TargetNone || m_target_transform != null;
    }

    /// <summary>
    /// Compares squared distances to avoid a square root; a target exactly at range counts as out
    /// of range.
    /// </summary>
    public bool Is_in_range()
    {
        if (Has_target())
        {
            float magSq = (m_Owner.position - Get_target_pos()).sqrMagnitude;
            float range = GetRange();
            bool result = (((range * range) > magSq));

            if (DebugOptions.ms_DebugEnabled)
            {
                AiEntityLog(" Weapon " + m_Physical + " range check " + result);
            }
            return result;
        }
        if (DebugOptions.ms_DebugEnabled)
        {
            AiEntityLog(" Weapon " + m_Physical + " Is In Range has no target");
        }
        return false;
    }

    public bool Is_in_range(Transform t)
    {
        float magSq = (m_Owner.position - t.position).sqrMagnitude;
        float range = GetRange();
        bool result = (((range * range) > magSq));

        if (DebugOptions.ms_DebugEnabled)
        {
            AiEntityLog(" Weapon " + m_Physical + " range check " + result);
        }

        return result;
    }

    public float Get_range()
    {
        return GetRange();
    }

    public WeaponClass GetClass()
    {
        return m_Class;
    }





    public float GetReloadTime()
    {

        return m_reload_time;
    }

    /// <summary>
    /// The owner's ReloadSpeedOffset is added to the base speed rather than multiplied.
    /// </summary>
    public float GetReloadSpeed()
    {
        if (m_Modifiers != null)
        {
            return m_ReloadSpeed + m_Modifiers.GetModifier(ModifierType.ReloadSpeedOffset);
        }

        return m_ReloadSpeed; 
    }

    public int GetShotCountRemaining()
    {
        return m_ShotCount;
    }

    /// <summary>
    /// An immediate show sets m_IsOut from mightNeedIK and clears both queues. Otherwise the show
    /// waits for a "showweapon" animation event, with a backup event after 1 second when the entity
    /// is active.
    /// </summary>
    public void Show(bool mightNeedIK, bool _immediate)
    {
        if (_immediate)
        {
			m_IsOut = mightNeedIK;
            ShowPhysicalGun();
			m_HideQueued = false;
			m_ShowQueued = false;
        }
        else
        {
            if (m_AIEntity != null && m_AIEntity.gameObject.activeInHierarchy)
            {
                m_AIEntity.BackupAnimEventIn( 1f, "showweapon" );
            }
			m_ShowQueued = true;
			m_HideQueued = false;
        }
    }

    void ShowPhysicalGun()
    {
        m_Physical.gameObject.SetActive(true);
    }

    /// <summary>
    /// An immediate hide only deactivates the model and does not change m_IsOut or the queues; a
    /// delayed hide queues for the "hideweapon" animation event.
    /// </summary>
    public void Hide(bool immediate = false)
    {
        if (immediate)
        {
            if (m_Physical != null) 
            {
                m_Physical.gameObject.SetActive(false);
            }
        }
        else
        {
            m_HideQueued = true;
			m_ShowQueued = false;
            if (m_AIEntity != null && m_AIEntity.gameObject.activeInHierarchy)
            {
                m_AIEntity.BackupAnimEventIn( 1f, "hideweapon" );
            }
        }
    }

    /// <summary>
    /// Called with the animation event's direction; it applies only a matching queued request, so a
    /// stale event after the opposite request does nothing.
    /// </summary>
    public void SetShowHideEvent(bool _show)
    {
        if (_show)
        {
            if (m_ShowQueued)
			{
                m_IsOut = true;
                ShowPhysicalGun();
                m_ShowQueued = false;
			}
        }
        else
        {
            if (m_HideQueued)
            {
                m_IsOut = false;
				if( m_Physical && m_Physical.gameObject )
					m_Physical.gameObject.SetActive(false);
                m_HideQueued = false;
            }
        }
    }

    /// <summary>
    /// Draws two spread lines on opposite sides of the barrel, at 90 and 270 degrees, for worst and
    /// best accuracy. The offset is 0.4 divided by accuracy, so an accuracy of 0.5 spreads 0.8
    /// units at full range, plus a centre line for range.
    /// </summary>
    public void ShowDebugFireArc()
    { //less used function for visualizing weapon accuracy

        for (int i = 90; i < 360; i += 180)
        {
            Quaternion spreadRotation = Quaternion.AngleAxis(i, m_Physical.m_BarrelNode.forward);
            Vector3 worstShotDirection = spreadRotation * m_Physical.m_BarrelNode.up * (0.4f / m_MinAccuracy);
            Vector3 bestShotDirection = spreadRotation * m_Physical.m_BarrelNode.up * (0.4f / m_MaxAccuracy);
            //lines for rotating 360 degree accuracy
            VelleZo.DrawLine(m_Physical.m_BarrelNode.position, m_Physical.m_BarrelNode.position + (m_Physical.m_BarrelNode.forward * GetRange()) + worstShotDirection, Color.yellow * 0.4f, DebugLineType.Combat);
            VelleZo.DrawLine(m_Physical.m_BarrelNode.position, m_Physical.m_BarrelNode.position + (m_Physical.m_BarrelNode.forward * GetRange()) + bestShotDirection, Color.yellow * 0.65f, DebugLineType.Combat);
        }
        //max range line
        VelleZo.DrawLine(m_Physical.m_BarrelNode.position, m_Physical.m_BarrelNode.position + m_Physical.m_BarrelNode.forward * GetRange(), Color.yellow, DebugLineType.Combat);
    }



    /// <summary>
    /// Server-only: sends the target's network id by RPC, then retargets locally.
    /// </summary>
    public void SetTarget(Transform _newTarget)
    {
        if (NetworkServer.active)
        {
            m_AIEntity.CallRpcSetWeaponTarget(GetWeaponType(), UID.GetSNID(_newTarget));
            SetTargetInternal(_newTarget);
        }
    }
    /// <summary>
    /// Switching to a transform clears the fixed point so that aiming follows the transform; the
    /// beam is retargeted only when the transform actually changes.
    /// </summary>
    public void SetTargetInternal(Transform _newTarget)
    {
        if (m_target_transform != _newTarget)
        {
            m_target_transform = _newTarget;
            UpdateBeamTarget();
        }
        m_target_position = Weapon.TargetNone;
    }

    void UpdateBeamTarget()
    {
        if (m_CurrentBeamEffect)
        {
            m_CurrentBeamEffect.m_Target = m_target_transform;
        }
    }

    /// <summary>
    /// Compares the float clip count with the rounded maximum, so a partly drained beam clip is not
    /// full.
    /// </summary>
    public bool HasFullClip()
    {
        return m_current_bullet_count == Get_max_bullets();
    }

    internal bool HasFullAmmo()
    {
        return Has_infinite_ammo() || m_ammo >= GetMaxAmmo();
    }

    /// <summary>
    /// Builds a throwaway weapon with no owner, so no gun is spawned and no modifiers apply, and
    /// the text shows base stats. Slots other than the two weapon slots give an empty string.
    /// </summary>
    public static string GetWeaponStatDescription(ItemManager.ItemData itemData)
    {
        if (itemData.m_Slot != ItemSlotTypes.WeaponPistol && itemData.m_Slot != ItemSlotTypes.Weapon)
        {
            return string.Empty;
        }

        Weapon tempWeapon = new Weapon(itemData.m_WeaponType, null, -1, false, Color.white);

        return tempWeapon.GetWeaponStatDescription();
    }

    public string GetWeaponStatDescription()
    {
        string description = string.Empty;

        //min accuracy and max accuracy average
        {
            float accuracy = (m_MinAccuracy + m_MaxAccuracy) / 2.0f;
            description += string.Format(TextManager.GetLoc("WEAPON_ACCURACY", true), accuracy) + "\n";
        }

        if (m_BulletType == WeaponBulletType.Physical)
        {
            {
                // Shots per second; 0.1 seconds between shots gives 10.
                float fireRate = 1.0f / m_time_between_shots;
                description += string.Format(TextManager.GetLoc("WEAPON_FIRE_RATE", true), fireRate) + "\n";
            }

            {
                // Average damage per trigger pull across all projectiles; 4 to 6 damage with 8
                // projectiles gives 40.
                float damage = (m_damage_min + m_damage_max) / 2.0f * m_ProjectilesPerShot;

                description += string.Format(TextManager.GetLoc("WEAPON_DAMAGE", true), damage * m_WeaponManager.GetBaseOrganicsMultiplier(GetAmmoType()) ) + "\n";
                description += string.Format(TextManager.GetLoc("WEAPON_DAMAGE_SHIELD", true), damage * m_WeaponManager.GetBaseShieldDamageMultiplier(GetAmmoType()) ) + "\n";
                description += string.Format(TextManager.GetLoc("WEAPON_DAMAGE_ARMOR", true), damage * m_WeaponManager.GetBaseArmorDamangeMultiplier(GetAmmoType()) ) + "\n";
                description += string.Format(TextManager.GetLoc("WEAPON_DAMAGE_INORGANICS", true), damage * m_WeaponManager.GetBaseShieldDamageMultiplier(GetAmmoType()) ) + "\n";
            }

            description += string.Format(TextManager.GetLoc("WEAPON_MAG_SIZE", true), Get_max_bullets()) + "\n";

            description += string.Format(TextManager.GetLoc("WEAPON_MAX_AMMO", true), GetMaxAmmo());
        }
        else if (m_BulletType == WeaponBulletType.Beam)
        {
            float damage = (m_damage_min + m_damage_max) / 2.0f;
            // The beam's starting DPS is the average damage, and its peak is that value times
            // m_damage_multiplybeam.
            float maxDamage = damage * m_damage_multiplybeam; //max damage after being charged

            description += string.Format(TextManager.GetLoc("WEAPON_DPS_MIN_MAX", true), damage * m_WeaponManager.GetBaseOrganicsMultiplier(GetAmmoType()), maxDamage * m_WeaponManager.GetBaseOrganicsMultiplier(GetAmmoType())) + "\n";
            description += string.Format(TextManager.GetLoc("WEAPON_DPS_SHIELD_MIN_MAX", true), damage * m_WeaponManager.GetBaseShieldDamageMultiplier(GetAmmoType()), maxDamage * m_WeaponManager.GetBaseShieldDamageMultiplier(GetAmmoType())) + "\n";
            description += string.Format(TextManager.GetLoc("WEAPON_DPS_ARMOR_MIN_MAX", true), damage * m_WeaponManager.GetBaseArmorDamangeMultiplier(GetAmmoType()), maxDamage * m_WeaponManager.GetBaseArmorDamangeMultiplier(GetAmmoType())) + "\n";
            description += string.Format(TextManager.GetLoc("WEAPON_DPS_INORGANICS_MIN_MAX", true), damage * m_WeaponManager.GetBaseShieldDamageMultiplier(GetAmmoType()), maxDamage * m_WeaponManager.GetBaseShieldDamageMultiplier(GetAmmoType())) + "\n";
            description += string.Format(TextManager.GetLoc("WEAPON_MAX_DAMAGE_TIME", true), m_damage_multiplybeamtime) + "\n";
            description += string.Format(TextManager.GetLoc("WEAPON_CHAMBER_SIZE", true), Get_max_bullets()) + "\n";

            description += string.Format(TextManager.GetLoc("WEAPON_MAX_AMMO", true), GetMaxAmmo());
        }

        return description;
    }

    /// <summary>
    /// Suspicion falls linearly from 100 at the last shot to 0 after 7 seconds; 3.5 seconds after a
    /// shot it is 50.
    /// </summary>
    internal float GetSuspicion()
    {
        return Mathf.Lerp(100, 0, Mathf.Clamp01((Time.time - m_TimeOfLastShot) / 7));
    }

    public string Name()
    {
        ItemManager itemManager = Manager.GetItemManager();
        ItemManager.ItemData itemData = itemManager.GetItemData(itemManager.GetItemIDFromWeaponType(GetWeaponType()));
        return itemData.m_LocName;
    }



    /// <summary>
    /// With includeSilenced the time of any shot is returned; otherwise only shots that made noise
    /// count.
    /// </summary>
    public float GetTimeLastShot(bool includeSilenced)
     {
        if (includeSilenced)
        {
            return m_TimeOfLastShot;
        }
        else
        {
            return m_TimeOfLastNonSilentShot;
        }
    }


    /// <summary>
    /// These start far in the past so that a weapon that has never fired reads as long idle, for
    /// example GetSuspicion returns 0.
    /// </summary>
    private float m_TimeOfLastShot = -9999.9f;
    private float m_TimeOfLastSilentShot = -9999.9f;
    private float m_TimeOfLastNonSilentShot = -9999.9f;
}
