/// <summary>
/// One achievement entry handed to GogGalaxy, which only keeps the array.
/// </summary>
public class Achievement_t
{
}
