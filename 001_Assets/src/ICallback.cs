using UnityEngine;

/// <summary>
/// An entry in a queue. Only the first entry in the queue receives Logic.
/// </summary>
public interface ICallback
{
	/// <summary>
	/// Called once the entry is finished.
	/// </summary>
	void Callback();

	/// <summary>
	/// Updates the logic of the first item in the queue. This is proctected by the gameInstance locking on its event queue access
	/// </summary>
	void Logic();

	/// <summary>
	/// The check for abort which occurs when the item is first in queue getting the logic update
	/// </summary>
	bool IsDestroyed();
}
