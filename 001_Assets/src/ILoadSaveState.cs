/// <summary>
/// Produces a SaveStatesBase snapshot of the implementer's current state.
/// </summary>
public interface ILoadSaveState
{
	SaveStatesBase CreateSave();
}
