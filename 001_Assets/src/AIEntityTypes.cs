/*
 * Declares the shared vocabulary of the AI code: a bit-flag set of entity abilities, small enums
 * for ability timing, ability instructions, achievements, event notifications, agent icons and
 * cover animation, a table of float priorities, and the delegate type for entity event callbacks.
 * Nothing here holds state or runs logic; every type is a plain enum, constant class or delegate.
 */
using System;
using UnityEngine;

/// <summary>
/// Each ability is one bit, so sets combine with | and are tested with &amp;. A new ability needs
/// the next free bit, 0x2000000, not the next sequential number.
/// </summary>
[System.Flags]
public enum AIAbilities
{
    /// <summary>
    /// None has no bits set, so test for an empty set with == None; ANDing any set with None always
    /// yields zero.
    /// </summary>
    None = 0,
    Shoot = 1,
    FindBetterCover = 2,
    LeaveCover = 4,
    GetWeaponOut = 8,
    CanArrest = 0x10,
    LicensedToKill = 0x20,
    OnlyNearCover = 0x40,
    AOEAttack = 0x80,
    ChargeAttack = 0x100,
    CallReinforcements = 0x200,
    ScanEnemy = 0x400,
    IgnoreBeingShot = 0x800,
    CantMove = 0x1000,
    RestrictedAnims = 0x2000,
    RestrictMovementToPatrolID = 0x4000,
    CanNotBeArrested = 0x8000,
    CanMelee = 0x10000,
    HasSpeedAdjust = 0x20000,
    CanPutWeaponAway = 0x40000,
    Sidestep = 0x80000,
    Reload = 0x100000,
    CanPerformDirectHits = 0x200000,
    CanEMPSelfDestruct = 0x400000,
    AcceptsBodies = 0x800000,
    /// <summary>
    /// Shoot through HideFromMinimap use bits 0 to 24; the int underlying type leaves bits up to
    /// 0x40000000 before the sign bit.
    /// </summary>
    HideFromMinimap = 0x1000000,
}

public enum AbilityDelayType
{
    passive,
    instant,
    waitForPosition,
    waitForTarget,
    onDeath,
    onAllyDeath,
    toggle,
}

public enum AbilityInstruction
{
    None,
    Advance,
    Cancel,
}

/// <summary>
/// Values are implicit, 0 for FIRST_BLOOD up to 39 for ALL_TERMINALS_GAME, so inserting or
/// reordering a member renumbers every member after it.
/// </summary>
public enum Achievement
{
    FIRST_BLOOD,
    FISH_IN_BARREL,
    NO_BIG_BROTHER_TUTORIAL,
    NO_BIG_BROTHER_DOWNTOWN,
    NO_BIG_BROTHER_INDUSTRIAL,
    NO_BIG_BROTHER_GRID,
    NO_BIG_BROTHER_CBD,
    NO_BIG_BROTHER_DRACOGENICS,
    TEN_RESEARCHERS,
    KILLED_THE_DEVS,
    CLONED_THE_DEVS,
    TEN_STEALTH_KILLS,
    FIFTY_STEALTH_KILLS,
    HUNDRED_STEALTH_KILLS,
    INDUSTRIAL_PACIFIST,
    DOWNTOWN_PACIFIST,
    CBD_PACIFIST,
    GRID_PACIFIST,
    DRACOGENICS_PACIFIST,
    HUNDRED_HIJACKED_KILLS,
    COLD_WAR,
    HOLY_WAR,
    TEN_IN_ONE,
    CLOAKED_KILLS,
    MELEE_KILLS,
    KILL_VALRAFEN,
    ENTER_GRID,
    ENTER_INDUSTRIAL,
    ENTER_DRACOGENICS,
    ENTER_CBD,
    ALL_ATMS_DOWNTOWN,
    ALL_ATMS_GRID,
    ALL_ATMS_INDUSTRIAL,
    ALL_ATMS_CBD,
    ALL_ATMS_GAME,
    ALL_TERMINALS_DOWNTOWN,
    ALL_TERMINALS_GRID,
    ALL_TERMINALS_INDUSTRIAL,
    ALL_TERMINALS_CBD,
    ALL_TERMINALS_GAME,
}

/// <summary>
/// Priorities compare as plain floats: Emergency and Flee share 0.8, IgnoreAllElse and MsgMax share
/// 9999999, and the Msg values interleave with the action values, for example MsgBeenShot at 1.1
/// lies between GunFight at 1 and Reviving at 1.2.
/// </summary>
public static class ActionPriority
{
    public const float PatrolFollow = 0.09f;

    public const float Wandering = 0.1f;

    public const float Investigating = 0.11f;

    public const float Interacting = 0.2f;

    public const float Arresting = 0.4f;

    public const float Emergency = 0.8f;

    public const float Flee = 0.8f;

    public const float GunFight = 1f;

    public const float Reviving = 1.2f;

    public const float Stunned = 2f;

    public const float KnockedBack = 2.1f;

    public const float IgnoreAllElse = 9999999f;

    public const float MsgNoise = 0.3f;

    public const float MsgGunOut = 0.5f;

    public const float MsgSuspicious = 0.6f;

    public const float MsgGunFired = 0.7f;

    public const float MsgSomeoneShot = 0.9f;

    public const float MsgBeenShot = 1.1f;

    public const float MsgMax = 9999999f;
}

/// <summary>
/// Callback signature receiving the entity concerned and which notification fired.
/// </summary>
public delegate void AIEntityEvent(AIEntity _target, AIEventNotification _event);

internal enum AgentIcons
{
    Exclamation = 1,
    Stop = 2,
    Message = 3,
    IDScan = 4,
    Hijacked = 4,
    Confused = 5,
    Doctor = 6,
    Scientist = 7,
    VIP = 8,
}

public enum AIEventNotification
{
    Killed = 0,
    KnockedBack = 1,
    Stunned = 2,
    FiredWeapon = 3,
    Bribed = 4,
    Despawn = 5,
    Scanned = 6,
    Teleported = 7,
    Moved = 8,
    GetWeaponOut = 9,
    PutWeaponAway = 10,
    VisibilityChange = 11,
    InDanger = 12,
    OutOfDanger = 13,
    KnockedDown = 14,
    LastDroneDead = 15,
    Hijacked = 16,
    Unhijacked = 17,
    ChangeGroup = 18,
    CancelMiniMeckAttack = 19,
    MeleeAttack = 20,
    /// <summary>
    /// Max equals 21, one past MeleeAttack, so it matches the count of real notifications and is
    /// not itself one.
    /// </summary>
    Max = 21,
}

internal enum AnimCoverState
{
    None,
    Left,
    Right,
    LeftHalf,
    RightHalf,
    MoveInCover,
}
