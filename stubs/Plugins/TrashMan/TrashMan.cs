// Stand-in for TrashMan (an object-pooling library): spawning and recycling copies of prefabs, done for real.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Object pooling: spawn hands out a copy of a prefab (a recycled one when there is one), despawn
/// puts it back, despawnAfterDelay does so later. Objects that came from no pool are destroyed.
/// </summary>
public class TrashMan : MonoBehaviour
{
    /// <summary>
    /// True while pools are being filled ahead of use.
    /// </summary>
    public static bool m_PreAllocating;

    /// <summary>
    /// True while a spawned copy is being activated, so its OnEnable can tell.
    /// </summary>
    public static bool m_Spawning;

    private static TrashMan ms_Instance;
    private static readonly Dictionary<GameObject, TrashManRecycleBin> ms_BinsByPrefab = new Dictionary<GameObject, TrashManRecycleBin>();
    private static readonly Dictionary<GameObject, TrashManRecycleBin> ms_BinsByInstance = new Dictionary<GameObject, TrashManRecycleBin>();
    private static readonly Dictionary<string, TrashManRecycleBin> ms_BinsByName = new Dictionary<string, TrashManRecycleBin>();

    // Runs the delayed despawns.
    private static TrashMan Instance
    {
        get
        {
            if (ms_Instance == null)
            {
                ms_Instance = new GameObject("TrashMan").AddComponent<TrashMan>();
            }
            return ms_Instance;
        }
    }

    public static GameObject spawn(GameObject prefab, Vector3 position = default(Vector3), Quaternion rotation = default(Quaternion))
    {
        TrashManRecycleBin bin;
        if (!ms_BinsByPrefab.TryGetValue(prefab, out bin))
        {
            bin = new TrashManRecycleBin(prefab);
            ms_BinsByPrefab.Add(prefab, bin);
            ms_BinsByName[prefab.name] = bin;
        }

        GameObject instance = bin.Spawn();
        ms_BinsByInstance[instance] = bin;
        instance.transform.position = position;
        instance.transform.rotation = rotation;

        m_Spawning = true;
        try
        {
            instance.SetActive(true);
        }
        finally
        {
            m_Spawning = false;
        }
        return instance;
    }

    public static Transform spawn(Transform prefab, Vector3 position = default(Vector3), Quaternion rotation = default(Quaternion))
    {
        return spawn(prefab.gameObject, position, rotation).transform;
    }

    public static void despawn(GameObject instance)
    {
        if (instance == null)
        {
            return;
        }
        TrashManRecycleBin bin;
        if (ms_BinsByInstance.TryGetValue(instance, out bin))
        {
            bin.Despawn(instance);
        }
        else
        {
            Destroy(instance);
        }
    }

    public static void despawnAfterDelay(GameObject instance, float delay)
    {
        Instance.StartCoroutine(DespawnAfterDelayRoutine(instance, delay));
    }

    private static IEnumerator DespawnAfterDelayRoutine(GameObject instance, float delay)
    {
        yield return new WaitForSeconds(delay);
        despawn(instance);
    }

    /// <summary>
    /// The pool of a spawned copy, or of a prefab; null for neither.
    /// </summary>
    public static TrashManRecycleBin recycleBinForGameObject(GameObject gameObject)
    {
        TrashManRecycleBin bin;
        if (ms_BinsByInstance.TryGetValue(gameObject, out bin) || ms_BinsByPrefab.TryGetValue(gameObject, out bin))
        {
            return bin;
        }
        return null;
    }

    /// <summary>
    /// The pool of the prefab of that name; spawned copies carry their prefab's name.
    /// </summary>
    public static TrashManRecycleBin recycleBinForGameObjectName(string name)
    {
        TrashManRecycleBin bin;
        return ms_BinsByName.TryGetValue(name, out bin) ? bin : null;
    }
}
