using System.Collections.Generic;

/// <summary>
/// Named value channels: a name maps to a fixed id, and a value broadcast on an id goes to every
/// listener of that id, in the order they were added.
/// </summary>
public static class ValueBroadcaster
{
    private static readonly Dictionary<string, int> ms_Ids = new Dictionary<string, int>();
    private static readonly List<List<ValueListener>> ms_Listeners = new List<List<ValueListener>>();

    /// <summary>
    /// The id of a channel name, made the first time the name is asked for.
    /// </summary>
    public static int GetIDIndex(string name)
    {
        int id;
        if (!ms_Ids.TryGetValue(name, out id))
        {
            id = ms_Listeners.Count;
            ms_Ids.Add(name, id);
            ms_Listeners.Add(new List<ValueListener>());
        }
        return id;
    }

    public static int _AddListener(string name, ValueListener listener)
    {
        int id = GetIDIndex(name);
        if (!ms_Listeners[id].Contains(listener))
        {
            ms_Listeners[id].Add(listener);
        }
        return id;
    }

    public static void _RemoveListener(int id, ValueListener listener)
    {
        if (id >= 0 && id < ms_Listeners.Count)
        {
            ms_Listeners[id].Remove(listener);
        }
    }

    // A copy is walked, so a listener may add or remove listeners while it receives.
    private static ValueListener[] GetListeners(int id)
    {
        return id >= 0 && id < ms_Listeners.Count ? ms_Listeners[id].ToArray() : new ValueListener[0];
    }

    public static void _Broadcast(int id, float v)
    {
        foreach (ValueListener listener in GetListeners(id))
        {
            listener.ReceiveValueBroadcast(v, id);
        }
    }

    public static void _Broadcast(int id, int v)
    {
        foreach (ValueListener listener in GetListeners(id))
        {
            listener.ReceiveValueBroadcast(v, id);
        }
    }

    public static void _Broadcast(int id, bool v)
    {
        foreach (ValueListener listener in GetListeners(id))
        {
            listener.ReceiveValueBroadcast(v, id);
        }
    }
}
