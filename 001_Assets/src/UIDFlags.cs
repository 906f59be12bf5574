/// <summary>
/// The on/off states that a UID keeps in one set of bits.
/// </summary>
[System.Flags]
public enum UIDFlags
{
    IsHijacked = 1 << 0,
    IsScrambled = 1 << 1,
    InSmoke = 1 << 2,
    IsCloaked = 1 << 3,
    InSoundDamp = 1 << 4,
    IsBlind = 1 << 5,
    DespawnInsteadOfTeleport = 1 << 6,
    WasHijacked = 1 << 7,
    IsAddedToWorld = 1 << 8,
}
