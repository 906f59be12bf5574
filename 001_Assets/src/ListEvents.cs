/*
 * Abstract MonoBehaviour exposing a single OnItemSelected callback for items of type T.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public abstract class ListEvents<T> : MonoBehaviour
{
    public abstract void OnItemSelected(T listItem);
}
