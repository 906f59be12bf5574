/// <summary>
/// Plugin contract with initialize, update and name hooks.
/// </summary>
public interface ISrPlugin
{
    void Initialize();
    void Update();
    string GetName();
}
