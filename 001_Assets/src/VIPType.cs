/// <summary>
/// The kind of VIP a character is; saved and sent over the network as its number.
/// </summary>
public enum VIPType
{
    NONE = 0,
    Standard,
    Doctor,
    Scientist,
    BribeTarget,
    InfoTarget,
    EscortTarget,
}
