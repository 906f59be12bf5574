/// <summary>
/// Read-only indexed data source that a list refreshes and searches, plus callbacks for selection
/// checks and list changes.
/// </summary>
public interface IListDataSource<T>
{
    int Count { get; }
    T this[int _index] { get; }
    void RefreshData();
    bool Contains(T _t);
}

public interface IListEvents<T>
{
    void OnItemSelected (T listItem, ListUi<T> sourceList);
    bool IsListItemSelected (T listItem, ListUi<T> sourceList);
    void OnListModified();

}
