/// <summary>
/// Source of float values, one for each call to Next.
/// </summary>
public interface INumberGenerator
{
	float Next();
}
