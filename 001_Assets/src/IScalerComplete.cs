/// <summary>
/// Callback for when a scaling operation completes.
/// </summary>
public interface IScalerComplete
{
	void OnScaleComplete ();
}
