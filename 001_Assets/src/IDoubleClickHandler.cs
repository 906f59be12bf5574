/*
 * Contract for UI objects that react to a double click and are told which pointer button was used.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public interface IDoubleClickHandler
{
	void OnDoubleClick(PointerEventData.InputButton button);
}
