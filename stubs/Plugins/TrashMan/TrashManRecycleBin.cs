// Stand-in for TrashMan (an object-pooling library): spawning and recycling copies of prefabs, done for real.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The pool of one prefab: despawned copies wait here inactive and are handed out again before any
/// new copy is made.
/// </summary>
public class TrashManRecycleBin
{
    public GameObject prefab;

    private readonly Stack<GameObject> m_Free = new Stack<GameObject>();

    public TrashManRecycleBin(GameObject prefab)
    {
        this.prefab = prefab;
    }

    public GameObject Spawn()
    {
        while (m_Free.Count > 0)
        {
            GameObject free = m_Free.Pop();
            // A pooled copy may have been destroyed by its owner meanwhile.
            if (free != null)
            {
                return free;
            }
        }
        GameObject instance = Object.Instantiate(prefab);
        instance.name = prefab.name;
        return instance;
    }

    public void Despawn(GameObject instance)
    {
        instance.SetActive(false);
        if (!m_Free.Contains(instance))
        {
            m_Free.Push(instance);
        }
    }
}
