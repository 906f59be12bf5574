/// <summary>
/// Identifier of a host for NAT punch-through, as the 64-bit id the NAT helper gives; None for no
/// punch-through.
/// </summary>
public enum NatGuid : ulong
{
    None = 0
}
