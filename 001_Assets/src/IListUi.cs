/*
 * Contract for a list widget whose elements are RectTransforms: add, fetch by index, count, remove
 * by index or by predicate, search, select and toggle visibility.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public interface IListUi
{
    void ClearList();
    RectTransform NewListElement();
    RectTransform GetElement(int i);
    int Count();
    void RemoveElement(int elementIndex);
    void OnItemSelected(RectTransform selectedListElement);
    void Show(bool visible);
    bool Visible();
    void RemoveAll(System.Predicate<RectTransform> match);
    bool Contains(System.Predicate<RectTransform> match);
}
