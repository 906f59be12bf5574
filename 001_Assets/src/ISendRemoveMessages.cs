/*
 * Registry side of removal notices: IRemoveListener objects register or unregister, and
 * NotifyRemove is the trigger.
 */
using UnityEngine;

public interface ISendRemoveMessages
{
	void RegisterARemoveReceiver( IRemoveListener _me );
	void UnregisterARemoveReceiver( IRemoveListener _me );
	void NotifyRemove();
}
