/// <summary>
/// Contract for objects that produce a CloneableModifier on request.
/// </summary>
public interface ICloneableModiferFactory
{
	CloneableModifier NewCloneableModifer();
}
