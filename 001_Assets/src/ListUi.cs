/*
 * Base for list components. It resolves a data source and an event sink from assigned GameObjects
 * on first use, and passes Unity's Update and OnEnable calls to the abstract OnListUpdate and
 * OnListEnable hooks.
 */
using UnityEngine;

public abstract class ListUi<T> : MonoBehaviour
{
    public GameObject m_DataSourceGameObject;

    IListDataSource<T> m_DataSource;

    IListEvents<T> m_ListEvents;

    public GameObject m_ListEventsGameObject;

    public IListDataSource<T> DataSource
    {
        get
        {
            // The lookup result is cached; a null result is not cached, so the lookup repeats on
            // every access until one is found. Assigning through the setter replaces any cached
            // value.
            if (m_DataSource == null)
            {
                m_DataSource = m_DataSourceGameObject == null ? null : m_DataSourceGameObject.GetInterface<IListDataSource<T>>();
            }
            return m_DataSource;
        }
        set
        {
            m_DataSource = value;
        }
    }

    public IListEvents<T> ListEvents
    {
        get
        {
            if (m_ListEvents == null)
            {
                IListEvents<T> listEvents = m_ListEventsGameObject == null ? null : m_ListEventsGameObject.GetInterface<IListEvents<T>>();
                m_ListEvents = listEvents;
            }
            return m_ListEvents;
        }
        set
        {
            m_ListEvents = value;
        }
    }

    /// <summary>
    /// Does nothing when no data source resolves.
    /// </summary>
    public void RefreshDataSource()
    {
        if (DataSource != null)
        {
            DataSource.RefreshData();
        }
    }

    public virtual bool Contains(T _t)
    {
        return this.DataSource.Contains(_t);
    }

    void Update()
    {
        OnListUpdate();
    }

    void OnEnable()
    {
        OnListEnable();
    }

    protected abstract void OnListUpdate();

    protected abstract void OnListEnable();

    public virtual void UpdateListElements()
    {
    }
}
