/// <summary>
/// Which world-space surface angle a damage decal's alpha mask keeps; None applies no angle mask.
/// </summary>
public enum alphaWSAngle
{
    None
}
