/// <summary>
/// A pair of callbacks for becoming visible and becoming invisible.
/// </summary>
public interface IVisibility
{
	void IOnBecameInvisible ();
	void IOnBecameVisible ();
}
