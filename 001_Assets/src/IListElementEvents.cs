/*
 * Generic callbacks that a list element sends when it is clicked or selected.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public interface IListElementEvents<T>
{
    void OnItemClicked(ListElementUi<T> selectedListElement);
    void OnItemSelected(ListElementUi<T> selectedListElement);
}
