/*
 * Weapon calls go through m_Weapons, and each one returns null, -1, None or does nothing when that
 * component is missing; on the server, every weapon change also writes the current weapon type to
 * a synced field. Aiming turns a world position into yaw and pitch in the entity's local space,
 * and facing calls go to the FaceDirection component. When the caller asks and this runs on the
 * server, movement, facing and teleport calls are also sent to clients as RPCs. Damage reactions
 * push states onto m_Stack, and only the server does this. Death, knock-out and regeneration set
 * animator flags and the synced health state.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Weapons, aiming, facing, movement, teleporting, damage reactions and death of the entity.
/// </summary>
public partial class AIEntity
{
    // A forced facing lasts while the FaceDirection component turns the entity; it ends the request once turned.
    public bool m_ForceFaceDir
    {
        // Reads false and ignores writes while there is no FaceDirection component.
        get { return m_FaceDirectionComponent != null && m_FaceDirectionComponent.m_ForceFaceDir; }
        set { if (m_FaceDirectionComponent != null) m_FaceDirectionComponent.m_ForceFaceDir = value; }
    }
    /// <summary>
    /// Yaw limits in radians, used to clamp the aim yaw in SetAimForTarget; the defaults of ±π
    /// allow a full turn.
    /// </summary>
    float m_IKMinYaw = -Mathf.PI;
    float m_IKMaxYaw = Mathf.PI;
    /// <summary>
    /// Written only by SeenBeingSuspicious and read by GetTimeLastSeen.
    /// </summary>
    float m_TimeLastSeen;
    /// <summary>
    /// An absolute Time.time deadline; IsSuppressed is true until the clock passes it.
    /// </summary>
    float m_SuppressedUntil;
    /// <summary>
    /// Also the nav mesh search radius in GetFloorPos, and half the default downward ray length in
    /// GetFloorPosRayCast.
    /// </summary>
    const float FloorRayHeight = 2f;

    // ---- weapons ----

    public Weapon GetWeapon()
    {
        return m_Weapons == null ? null : m_Weapons.GetWeapon();
    }

    public Weapon GetWeapon(WeaponType _weaponType)
    {
        return m_Weapons == null ? null : m_Weapons.GetWeapon(_weaponType);
    }

    public Weapon GetBestWeapon()
    {
        return m_Weapons == null ? null : m_Weapons.GetBestWeapon();
    }

    /// <summary>
    /// The weapon in the current slot; with _evenIfAway also when it is holstered.
    /// </summary>
    public Weapon GetCurrentWeapon(bool _evenIfAway)
    {
        // A holstered weapon counts as none unless _evenIfAway is set.
        if (m_Weapons == null || (!_evenIfAway && !m_Weapons.HasWeaponOut()))
            return null;
        return m_Weapons.GetWeapon(m_Weapons.GetCurrentWeaponIndex());
    }

    public int GetCurrentWeaponID()
    {
        return m_Weapons == null ? -1 : m_Weapons.GetCurrentWeaponIndex();
    }

    public int GetNextWeaponSlotIdx()
    {
        return m_Weapons == null ? -1 : m_Weapons.GetNextWeaponID();
    }

    public WeaponType GetWeaponType(int _weaponIdx)
    {
        return m_Weapons == null ? WeaponType.None : m_Weapons.GetWeaponType(_weaponIdx);
    }

    public bool HasAWeapon()
    {
        // True exactly when m_Weapons reports a best weapon.
        return GetBestWeapon() != null;
    }

    public bool HasWeaponOut()
    {
        return m_Weapons != null && m_Weapons.HasWeaponOut();
    }

    public bool CanGetWeaponOut()
    {
        return m_Weapons != null && m_Weapons.CanGetWeaponOut();
    }

    /// <summary>
    /// Draws the weapon; a quick draw skips the check whether drawing is allowed now.
    /// </summary>
    public virtual void GetWeaponOut(bool quickGetOut = false)
    {
        // A quick draw skips CanGetWeaponOut but still needs m_Weapons. The draw time is stamped
        // before the type is synced and listeners are told.
        if (m_Weapons == null || (!quickGetOut && !m_Weapons.CanGetWeaponOut()))
            return;
        m_Weapons.GetWeaponOut();
        m_WeaponOutTime = Time.time;
        SyncWeaponType();
        CallBackAIEvents(AIEventNotification.GetWeaponOut);
    }

    public int GetSpecificWeaponOut(int _id)
    {
        if (m_Weapons == null)
            return -1;
        // Returns whatever m_Weapons returns here, or -1 when there is no weapons component.
        int was = m_Weapons.GetSpecificWeaponOut(_id);
        SyncWeaponType();
        return was;
    }

    /// <summary>
    /// Holsters the weapon; without the switch transition it goes away at once.
    /// </summary>
    public void PutWeaponAway(bool _immediate = false, bool switchTranistion = true)
    {
        if (m_Weapons == null)
            return;
        // For example, (_immediate false, switchTranistion false) still holsters at once, because
        // either flag alone is enough.
        m_Weapons.PutWeaponAway(_immediate || !switchTranistion);
        m_TimePutWeaponAway = Time.time;
        SyncWeaponType();
        CallBackAIEvents(AIEventNotification.PutWeaponAway);
    }

    public void SetWeapon(int _weaponIdx)
    {
        // Negative indices are dropped, so the WeaponType overload reaches m_Weapons only when the
        // index it looks up is zero or more.
        if (m_Weapons == null || _weaponIdx < 0)
            return;
        m_Weapons.SetWeapon(_weaponIdx);
        SyncWeaponType();
    }

    public void SetWeapon(WeaponType _weaponType)
    {
        if (m_Weapons != null)
            SetWeapon(m_Weapons.GetWeaponIndex(_weaponType));
    }

    void SyncWeaponType()
    {
        // Only the server writes the synced type; clients keep what the server last wrote.
        if (NetworkServer.active && m_Weapons != null)
            Networkm_CurrentWeaponTypeSynced = m_Weapons.GetCurrentWeaponType();
    }

    public void SetBestWeaponToToggleTo()
    {
        if (m_Weapons != null)
            m_Weapons.SetWeaponToToggleTo(m_Weapons.GetBestWeaponType());
    }

    protected virtual bool ShouldHaveInfiniteAmmo()
    {
        // Entities that are not controllable get infinite ammo by default.
        return !m_IsControllable;
    }

    public virtual void SetDefaultStateOfWeapon()
    {
        if (m_Weapons == null)
            return;
        // Ammo mode is set first, and then the weapon is holstered with no transition.
        m_Weapons.SetInfiniteAmmoOnAllWeapons(ShouldHaveInfiniteAmmo());
        PutWeaponAway(true);
    }

    public virtual void Reload()
    {
        Weapon weapon = GetWeapon();
        // A StateReload is pushed only when none is already on the stack, so repeated calls during
        // a reload add nothing.
        if (weapon != null && weapon.CanReload() && m_Stack.Find<StateReload>(true) == null)
            m_Stack.Push(new StateReload(transform, weapon));
    }

    public void ReloadFinished(int _nid = 0)
    {
        Weapon weapon = GetWeapon();
        if (weapon == null)
            return;
        // The server announces the finished reload to clients by RPC with the weapon type; off the
        // server, the weapon finishes its reload directly.
        if (NetworkServer.active)
            CallRpcReloadClip(_nid, false, weapon.GetWeaponType());
        else
            weapon.ReloadFinished();
    }

    public void CheckAutoReload()
    {
        Weapon weapon = GetWeapon();
        if (weapon != null)
            weapon.CheckAutoReload();
    }

    public void OnOutOfAmmo()
    {
        if (NetworkServer.active)
        {
            // Only the server sends the out-of-ammo RPC and starts a reload; the tracker is marked
            // dirty on every machine.
            CallRpcOutOfAmmo();
            Reload();
        }
        SetTrackerDirty();
    }

    public bool IsShooting()
    {
        Weapon weapon = GetWeapon();
        return weapon != null && weapon.IsShooting();
    }

    public virtual bool CanShoot()
    {
        // Needs a weapon, life, consciousness and no StateStunned on the stack; the weapon does
        // not have to be drawn.
        return HasAWeapon() && !m_Dead && m_Concious && !IsStunned();
    }

    public bool HasLowAmmo()
    {
        Weapon weapon = GetCurrentWeapon(true);
        return weapon != null && weapon.HasLowAmmo();
    }

    public bool HasFullAmmo()
    {
        // True when there is no weapons component at all.
        return m_Weapons == null || m_Weapons.HasFullAmmo();
    }

    public float GetAmmoPct()
    {
        Weapon weapon = GetCurrentWeapon(true);
        return weapon == null ? 0f : weapon.Get_bullets_percent();
    }

    /// <summary>
    /// How long a burst lasts: the time to empty what is left in the clip, at most three seconds.
    /// </summary>
    public float GetWeaponBurstTime()
    {
        Weapon weapon = GetWeapon();
        // Counts 0.1 s per bullet in the clip: 12 bullets give 1.2 s, and 40 bullets would give 4
        // s, which is capped to 3 s.
        return weapon == null ? 0f : Mathf.Min(3f, weapon.Get_current_bullets() * 0.1f);
    }

    public virtual void WeaponShotFired()
    {
        // All three timers are stamped with the same time, so the shot also counts as weapon-out
        // and battle activity.
        m_TimeLastShotMessage = Time.time;
        m_WeaponOutTime = Time.time;
        m_BattleTime = Time.time;
        CallBackAIEvents(AIEventNotification.FiredWeapon);
    }

    public bool IsPerformingHeadShot()
    {
        return m_Stack != null && m_Stack.Find<StateGotoAndHeadShot>(true) != null;
    }

    public GunAimIK GetGunAimIK()
    {
        // Searches the children on every call, and SetAimForTarget calls it each time.
        return GetComponentInChildren<GunAimIK>();
    }

    // ---- aiming ----

    public virtual Vector3 LookForward { get { return transform.forward; } }

    public static Vector3 GetTargetPos(Transform _target)
    {
        // Prefers the chest bone. Otherwise it aims at half the capsule height above the origin
        // (0.9 for a 1.8 capsule), or 1 unit up for a transform with no AIEntity.
        AIEntity aie = _target.GetComponent<AIEntity>();
        if (aie != null && aie.m_BoneChest != null)
            return aie.m_BoneChest.position;
        return _target.position + Vector3.up * (aie != null ? aie.GetPhysicsCapsuleHeight() * 0.5f : 1f);
    }

    public virtual void SetAimForTarget(Vector3 _pos, Weapon _weapon = null, bool _immediate = false)
    {
        m_AimPos = _pos;
        m_AimEnabled = true;
        // In local space, Atan2(x, z) is 0 straight ahead and positive to the right. For local (3,
        // 0, 4), yaw is about 0.64 rad, and with an eye offset of 1.5 the pitch is Atan2(-1.5, 5),
        // about -0.29 rad.
        Vector3 local = transform.InverseTransformPoint(_pos);
        float yaw = Mathf.Clamp(Mathf.Atan2(local.x, local.z), m_IKMinYaw, m_IKMaxYaw);
        m_AimPitch = Mathf.Atan2(local.y - m_EyeOffsetHeightFromFloorForShoot, new Vector2(local.x, local.z).magnitude);
        // When not immediate, yaw moves halfway from its last value on each call, so a stepped
        // target is approached over several calls.
        m_AimYaw = _immediate ? yaw : Mathf.Lerp(m_AimYaw, yaw, 0.5f);
        m_AimBlend = 1f;
        GunAimIK ik = GetGunAimIK();
        if (ik != null)
            ik.m_IKTargetPos = _pos;
    }

    public virtual void UpdateAimForTarget(Vector3 _pos, float _timeMult)
    {
        // A time multiplier of 1 or more snaps the yaw; smaller values blend it halfway.
        SetAimForTarget(_pos, null, _timeMult >= 1f);
    }

    public virtual void ClearAim()
    {
        // Blend and both angles go back to zero along with the target, so nothing from an old aim
        // carries into the next one.
        m_AimEnabled = false;
        m_AimTarget = null;
        m_AimBlend = 0f;
        m_AimYaw = 0f;
        m_AimPitch = 0f;
    }

    public virtual void SetShootYaw(float _yaw)
    {
        // The override and its time are only stored here. GetShootYaw returns the transform's yaw
        // in degrees, while the aim yaw is kept in radians.
        m_OverrideAimYaw = _yaw;
        m_OverrideAimYawTime = Time.time;
    }

    public virtual float GetShootYaw()
    {
        return transform.eulerAngles.y;
    }

    public void SetIKAnimLimits(float _min, float _max)
    {
        // Only the pair (0, 0) means no limit and resets to ±π; for example, (0, 1) gives a range
        // from 0 to 1 rad.
        m_IKMinYaw = _min == 0f && _max == 0f ? -Mathf.PI : _min;
        m_IKMaxYaw = _min == 0f && _max == 0f ? Mathf.PI : _max;
    }

    /// <summary>
    /// The angle, in radians, between the entity's facing and the way to the position.
    /// </summary>
    public float GetAngleTo(Vector3 _pos)
    {
        // Flattening the direction ignores height, so the result lies between 0 and π radians.
        Vector3 dir = _pos - transform.position;
        dir.y = 0f;
        return Vector3.Angle(transform.forward, dir) * Mathf.Deg2Rad;
    }

    // ---- facing ----

    public void FaceDirectionInstant(Vector3 _dir, bool _network = true)
    {
        // A flat direction shorter than 0.01 units is ignored, because LookRotation cannot use a
        // zero vector.
        _dir.y = 0f;
        if (_dir.sqrMagnitude < 0.0001f)
            return;
        transform.rotation = Quaternion.LookRotation(_dir);
        if (m_FaceDirectionComponent != null)
            m_FaceDirectionComponent.Clear();
        // The RPC carries the position as well as the direction.
        if (_network && NetworkServer.active)
            CallRpcFaceDirectionInstant(_dir, transform.position);
    }

    public void FacePositionInstant(Vector3 _pos)
    {
        // Never networked, because it passes false to FaceDirectionInstant.
        FaceDirectionInstant(_pos - transform.position, false);
    }

    public void SetForceFaceDir(Vector3 _dir, float _turnRate, bool _network = false)
    {
        if (m_FaceDirectionComponent != null)
            m_FaceDirectionComponent.SetForceFaceDir(_dir, _turnRate);
        // Networked only when the caller asks for it and this runs on the server.
        if (_network && NetworkServer.active)
            CallRpcSetForceFaceDir(_dir, _turnRate);
    }

    public void SetForceFacePos(Vector3 _pos, bool _network = false)
    {
        if (m_FaceDirectionComponent != null)
            m_FaceDirectionComponent.SetForceFacePos(_pos);
        if (_network && NetworkServer.active)
            CallRpcSetForceFacePos(_pos);
    }

    public virtual void SetForceFacePosWithin(Vector3 _pos, float _withinCOA)
    {
        if (m_FaceDirectionComponent != null)
            m_FaceDirectionComponent.SetForceFacePosWithin(_pos, _withinCOA);
    }

    public void SetFixedRotationTo(Vector3 _dir)
    {
        if (m_FaceDirectionComponent != null)
            m_FaceDirectionComponent.SetFixedRotationTo(_dir);
    }

    public void SetFixedRotationBy(float _angleRad, float _delay)
    {
        if (m_FaceDirectionComponent != null)
            m_FaceDirectionComponent.SetFixedRotationBy(_angleRad, _delay);
    }

    // ---- movement ----

    /// <summary>
    /// Switches root motion; the server tells the clients when it changes, or always when forced.
    /// </summary>
    public virtual void SetRootMotion(bool rootMotion, bool forceUpdate = false)
    {
        // Repeated calls with the same value do nothing unless forced. Forcing reapplies the
        // animator flag and resends the RPC.
        if (!forceUpdate && m_RootMotionOverridenByAnim == rootMotion)
            return;
        if (m_Animator != null)
            m_Animator.applyRootMotion = rootMotion;
        m_RootMotionOverridenByAnim = rootMotion;
        if (NetworkServer.active)
            CallRpcSetRootMotion(rootMotion);
    }

    public void SetMoveSpeed(float _speed, bool _network)
    {
        m_CurrentSpeed = _speed;
        if (m_Locomotion != null)
            m_Locomotion.SetMoveSpeed(_speed, false);
        if (_network && NetworkServer.active)
            CallRpcSetMoveSpeed(_speed);
    }

    public void SetMoveType(MoveType _moveType)
    {
        if (m_Locomotion != null)
            m_Locomotion.m_MoveType = _moveType;
        // The move type is synced as a byte.
        if (NetworkServer.active)
            Networkm_SyncedMoveType = (byte)_moveType;
    }

    public void SetWalk()
    {
        SetMoveType(MoveType.WALK);
    }

    public void SetRun()
    {
        SetMoveType(MoveType.RUN);
    }

    public bool IsSprinting()
    {
        return m_Locomotion != null && m_Locomotion.m_MoveType == MoveType.SPRINT;
    }

    /// <summary>
    /// This frame's sprint cost: the cost per second with the sprint cost modifiers applied.
    /// </summary>
    public float GetSprintEnergyDrainAmount()
    {
        // Example: a drain of 10/s, an offset of 2, a multiplier of 0.5 and deltaTime 0.02 give
        // (10 + 2) × 0.5 × 0.02 = 0.12 for this frame.
        if (m_Modifiers == null)
            return m_SprintEnergyDrainPerSec * Time.deltaTime;
        return (m_SprintEnergyDrainPerSec + m_Modifiers.GetValue(ModifierType.SprintEnergyCostOffset)) * m_Modifiers.GetValue(ModifierType.SprintEnergyCostMultiplier) * Time.deltaTime;
    }

    public virtual float GetSpeedAdjust()
    {
        return GetSpeedAdjust(m_Modifiers);
    }

    /// <summary>
    /// The anim speed adjustment with the given modifiers applied.
    /// </summary>
    public float GetSpeedAdjust(Modifiers _modifiers)
    {
        // Clamped to 0–1: an adjustment of 0.8 with a multiplier of 1.5 gives 1.2, which becomes
        // 1. A null modifier set counts as a multiplier of 1.
        return Mathf.Clamp01(m_SpeedAdjust * (_modifiers != null ? _modifiers.GetValue(ModifierType.SpeedMultiplier) : 1f));
    }

    public virtual void UpdateSpeedAdjust()
    {
        SetAnimValueFloat(m_APSpeedAdjust, GetSpeedAdjust());
    }

    public GoToPoint MoveTo(Vector3 _pos, float _range)
    {
        // Always runs, and the pushed state is returned so the caller can watch it.
        GoToPoint gp = new GoToPoint(transform, m_Locomotion, _pos, _range, MoveType.RUN, false);
        PushState(gp);
        return gp;
    }

    public void LerpToPos(Vector3 _pos, float _time, bool _network = true)
    {
        // The earlier lerp is stopped so two coroutines do not both write the position.
        if (m_LerpCoroutine != null)
            StopCoroutine(m_LerpCoroutine);
        m_LerpCoroutine = StartCoroutine(LerpTo(_pos, _time));
        if (_network && NetworkServer.active)
            CallRpcLerpTo(_pos, _time);
    }

    IEnumerator LerpTo(Vector3 _pos, float _time)
    {
        Vector3 from = transform.position;
        // A _time of 0 or less skips the loop and snaps at once; the final assignment lands
        // exactly on _pos even when t overshoots.
        for (float t = 0f; t < _time; t += Time.deltaTime)
        {
            transform.position = Vector3.Lerp(from, _pos, t / _time);
            yield return null;
        }
        transform.position = _pos;
        m_LerpCoroutine = null;
    }

    public static float GetDistToRay(Vector3 _origin, Vector3 _dir, Vector3 _pos)
    {
        Vector3 d = _dir.normalized;
        Vector3 toPos = _pos - _origin;
        // Measures the distance to the infinite line, not the half-ray: with origin 0 and
        // direction (1, 0, 0), both (5, 3, 0) and (-5, 3, 0) give 3.
        return (toPos - d * Vector3.Dot(toPos, d)).magnitude;
    }

    /// <summary>
    /// Drops the position onto the floor below it; false when nothing is hit.
    /// </summary>
    public static bool GetFloorPosRayCast(ref Vector3 _pos, float _up = 1f, float _down = FloorRayHeight * 2f)
    {
        RaycastHit hit;
        // The ray starts _up above the position and is _up + _down long, so with the defaults it
        // covers 1 above to 4 below.
        if (!Physics.Raycast(_pos + Vector3.up * _up, Vector3.down, out hit, _up + _down))
            return false;
        _pos = hit.point;
        return true;
    }

    /// <summary>
    /// Puts the position onto the nav mesh near it; false when there is none close by.
    /// </summary>
    public static bool GetFloorPos(ref Vector3 _pos)
    {
        NavMeshHit hit;
        // Samples all nav areas (mask -1) within FloorRayHeight, and falls back to the physics ray
        // when none is found.
        if (NavMesh.SamplePosition(_pos, out hit, FloorRayHeight, -1))
        {
            _pos = hit.position;
            return true;
        }
        return GetFloorPosRayCast(ref _pos);
    }

    public virtual void Teleport(Vector3 _pos, bool _clearStack = false, bool _networked = true)
    {
        // The stack is cleared before moving, and the flag is passed on in the RPC.
        if (_clearStack && m_Stack != null)
            m_Stack.Clear();
        ImplementTeleport(_pos, _networked);
        if (_networked && NetworkServer.active)
            CallRpcTeleport(_pos, _clearStack);
    }

    public virtual void Teleport(Transform destTransform, bool _clearStack = false, bool _networked = true)
    {
        // The facing is applied without its own RPC.
        Teleport(destTransform.position, _clearStack, _networked);
        FaceDirectionInstant(destTransform.forward, false);
    }

    /// <summary>
    /// Moves the transform and the nav agent to the position and tells the world the entity moved.
    /// </summary>
    public void ImplementTeleport(Vector3 _pos, bool _network)
    {
        // Teleport calls this with the same flag, so a networked teleport on the server sends both
        // this position-and-yaw RPC and Teleport's own RPC.
        transform.position = _pos;
        if (m_Locomotion != null)
            m_Locomotion.Warp(_pos);
        m_LastValidPositionTime = Time.time;
        UpdateAIWorldPosition();
        CallBackAIEvents(AIEventNotification.Teleported);
        if (_network && NetworkServer.active)
            CallRpcSetPosAndYaw(_pos, transform.eulerAngles.y);
    }

    public void CheckBumpedSomeone(Vector3 _dir, bool _sprinting)
    {
        if (m_AIWorld == null || m_UID == null)
            return;
        // Looks at enemies within 1 unit. With a unit-length _dir, a dot product above 0.7 keeps
        // those within about 46 degrees ahead. Each one hit is shunted 1 unit when sprinting,
        // otherwise 0.5.
        foreach (UID uid in GetMyEnemiesNearby(1f, false, null, false))
        {
            AIEntity other = uid.GetComponent<AIEntity>();
            Vector3 to = uid.transform.position - transform.position;
            if (other != null && other != this && Vector3.Dot(to.normalized, _dir) > 0.7f)
            {
                other.m_ShuntVect = _dir;
                other.m_ShuntDist = _sprinting ? 1f : 0.5f;
                other.SetAnimTrigger(m_APShunt, true);
            }
        }
    }

    public bool UsingZipLine()
    {
        return m_Stack != null && m_Stack.Find<StateZipwire>(true) != null;
    }

    public float CalcDamageMultiplierForFallingOffZipWire(float _speed)
    {
        // Speed divided by 10 and kept between 0.5 and 2: a speed of 5 gives 0.5, 15 gives 1.5,
        // and 30 gives 2.
        return Mathf.Clamp(_speed / 10f, 0.5f, 2f);
    }

    // ---- damage reactions ----

    public virtual void Flinch()
    {
        SetAnimTrigger(m_APFlinch, true);
    }

    public virtual void Knockback(Vector3 knockback, float downTime = 4f)
    {
        // Ignored on clients and for dead entities, so only the server's stack gets the state.
        if (!NetworkServer.active || m_Dead)
            return;
        m_Stack.Push(new StateKnockBack(transform, knockback, downTime));
        CallBackAIEvents(AIEventNotification.KnockedBack);
    }

    public virtual void Stunned(float time = 4f)
    {
        if (!NetworkServer.active || m_Dead)
            return;
        m_Stack.Push(new StateStunned(transform, time));
        CallBackAIEvents(AIEventNotification.Stunned);
    }

    public bool IsStunned()
    {
        return m_Stack != null && m_Stack.Find<StateStunned>(true) != null;
    }

    public virtual void BecomeSuppressed(float _minTime)
    {
        // Max keeps the longer suppression: if it lasts until 12, and at time 10 a call adds 1 s,
        // it still ends at 12.
        m_SuppressedUntil = Mathf.Max(m_SuppressedUntil, Time.time + _minTime);
        SetAnimValue(m_APSuppressed, true, true);
    }

    public bool IsSuppressed()
    {
        return Time.time < m_SuppressedUntil;
    }

    /// <summary>
    /// Fire into an area suppresses the enemies in it.
    /// </summary>
    public void SuppressArea(Vector3 _pos, float _radius, float _minTime)
    {
        // Finds members of the factions hostile to m_Group within the radius and suppresses each
        // entity among them for at least _minTime.
        foreach (UID uid in m_AIWorld.FindMask(FactionManager.Get().GetEnemiesMask(m_Group), _pos, _radius))
        {
            AIEntity other = uid.GetComponent<AIEntity>();
            if (other != null)
                other.BecomeSuppressed(_minTime);
        }
    }

    public virtual void GenSingleGore()
    {
    }

    public virtual void GenGore()
    {
        // The base GenSingleGore does nothing, so gore only appears where a subclass overrides it.
        for (int i = 0; i < 3; i++)
            GenSingleGore();
    }

    public float GetElectrocutionModifier()
    {
        // Non-humans take half the electrocution effect and ignore poison.
        return IsHuman() ? 1f : 0.5f;
    }

    public bool IsImmuneToPoison()
    {
        return !IsHuman();
    }

    public float GetReviveSpeed()
    {
        return m_ReviveSpeed;
    }

    public float GetHealthPct()
    {
        // Without a Health component, the synced byte is used: 128 gives 128/255, about 0.50.
        return m_Health != null ? m_Health.GetHealthPercentage() : m_HealthSync / 255f;
    }

    public float GetTimeLastSeen()
    {
        return m_TimeLastSeen;
    }

    public void SeenBeingSuspicious()
    {
        m_TimeLastSeen = Time.time;
    }

    // ---- death ----

    /// <summary>
    /// Health sends this message on death: marks the entity dead, stops its states and movement,
    /// drops cover and tells the listeners.
    /// </summary>
    public virtual void Death(float val)
    {
        Log("Death");
        // Clearing the stack and stopping locomotion first keeps any running state from moving the
        // body after death.
        if (m_Stack != null)
            m_Stack.Clear();
        if (m_Locomotion != null)
            m_Locomotion.ForceStop();
        ChangeCoverNode(null, false);
        ClearAim();
        ClearQueue();
        if (m_Abilities != null)
            m_Abilities.Death(val);
        if (m_UIEntityInterface != null)
            m_UIEntityInterface.Death();
        SetAnimValue(m_APDead, true);
        // The synced health state values written in this file are 0 after regenerating, 1 when
        // knocked out and 2 when dead.
        if (NetworkServer.active)
            Networkm_HealthState = 2;
        if (m_UID != null && m_UID.m_IsHijacked)
            Unhijack();
        // The states check for Die on the stack; it stays until the stack is cleared, so it goes on
        // after everything here that clears the stack (unhijacking does).
        if (m_Stack != null)
            m_Stack.Push(new Die(transform));
        // Listeners are told only after Die is on the stack and the health state is set.
        CallBackAIEvents(AIEventNotification.Killed);
        SetTrackerDirty();
    }

    public virtual void MSG_KnockedOut(float val)
    {
        // A StateDowned is pushed only on the server and only when none is present; the animator
        // flag is set on every machine.
        if (m_Stack != null && m_Stack.Find<StateDowned>(true) == null && NetworkServer.active)
            m_Stack.Push(new StateDowned(transform));
        if (m_Abilities != null)
            m_Abilities.MSG_KnockedOut(val);
        SetAnimValue(m_APDowned, true);
        if (NetworkServer.active)
            Networkm_HealthState = 1;
        CallBackAIEvents(AIEventNotification.KnockedDown);
        SetTrackerDirty();
    }

    public virtual void MSG_Regenerate(float val)
    {
        // Both the downed and dead flags are cleared, so regenerating also undoes the death
        // animation flag.
        SetAnimValue(m_APDowned, false);
        SetAnimValue(m_APDead, false);
        if (m_Abilities != null)
            m_Abilities.MSG_Regenerate(val);
        if (NetworkServer.active)
            Networkm_HealthState = 0;
        SetTrackerDirty();
    }

    /// <summary>
    /// Tells a client that joins late that this entity is already dead.
    /// </summary>
    public virtual void SyncDeathAtJoin()
    {
        // Writes nothing unless the entity is already dead, and only on the server.
        if (NetworkServer.active && m_Dead)
            Networkm_HealthState = 2;
    }
}
