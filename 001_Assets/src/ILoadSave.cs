/// <summary>
/// Round-trips an object through SaveComponentBase: CreateSave writes it, and FromSave restores it
/// from a parent component.
/// </summary>
public interface ILoadSave
{
	void FromSave(SaveComponentBase _parent);
	SaveComponentBase CreateSave();
}
