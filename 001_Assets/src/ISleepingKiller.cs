/// <summary>
/// Switches a killer between active and inactive.
/// </summary>
public interface ISleepingKiller
{
    void ActivateKiller();
    void DeactivateKiller();
}
