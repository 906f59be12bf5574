/// <summary>
/// Creates a new T from saved data, instead of loading into an existing object as ILoadSave does.
/// </summary>
public interface IStateLoadSave<T>
{
	/// creates the state from the data in save.
	T FromSave(AIEntity _aie, SaveComponentBase _parent);

	/// Creates a new save from the current state
	SaveComponentBase CreateSave();
}
