/*
 * Callback that receives the ISendRemoveMessages source announcing its removal.
 */
using UnityEngine;
public interface IRemoveListener
{
	void OnRemove( ISendRemoveMessages _ent );
}
