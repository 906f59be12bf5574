/*
 * Keeps one off-screen pointer for each ping target that the map ping manager reports. Awake
 * caches the manager. OnEnable creates pointers for the pings already present and then subscribes
 * to PingAdded and PingRemoved. OnDisable unsubscribes and destroys every pointer. Each pointer is
 * cloned from the m_OffScreenPointer prefab, is parented to this object's RectTransform and is
 * tracked in m_PingPointers, which holds at most one pointer per target.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public class MapPingPointers : MonoBehaviour
{
    public OffScreenPointer m_OffScreenPointer;

    protected Camera m_WorldCamera;
    protected MapPing m_MapPing;
    protected readonly List<OffScreenPointer> m_PingPointers = new List<OffScreenPointer>();

    public Camera WorldCamera
    {
        get
        {
            // The camera is resolved lazily and cached. Setting it to null makes the next read
            // fall back to sCamera.main again.
            if(m_WorldCamera == null)
            {
                m_WorldCamera = sCamera.main;
            }
            return m_WorldCamera;
        }
        set { m_WorldCamera = value; }
    }

    private static Color PingOffScreenEntityTrackerColor
    {
        get { return SrColors.PingOffScreenEntityTrackerColor; }
    }

    void OnPingRemoved(Transform pingLocation)
    {
        RemovePointer(pingLocation, m_PingPointers);
    }

    private void RemovePointer(Transform target, List<OffScreenPointer> pointersList)
    {
        // Pointers whose Target has been destroyed (Unity null) are swept out together with the
        // one for the removed ping. The matches are snapshotted with ToList so the list can be
        // pruned before the pointers are destroyed.
        var removedPointers = pointersList.Where(x => x.Target == null || x.Target == target).ToList();
        pointersList.RemoveAll(removedPointers.Contains);

        foreach (var removedPointer in removedPointers)
        {
            DestroyPointer(removedPointer);
        }
    }

    void OnPingAdded(Transform pingLocation)
    {
        AddPingPointer(pingLocation);
    }

    void AddPointersToAllPings()
    {
        // Pings are read from MapPing.Get() here rather than from the cached m_MapPing.
        foreach (UIGroundCircle item in MapPing.Get().Pings)
            AddPingPointer(item.GetTarget());
    }

    void AddPingPointer(Transform target)
    {
        AddPointer(target, m_PingPointers, PingOffScreenEntityTrackerColor);
    }

    private void ClearPointers(List<OffScreenPointer> pointerList)
    {
        foreach (var pointer in pointerList)
        {
            if (pointer != null && pointer.gameObject != null)
            {
                // Skips entries that are already destroyed, then empties the list so no stale
                // references remain.
                Manager.Destroy(pointer.gameObject);
            }
        }
        pointerList.Clear();
    }

    private bool PointerExistsIn(Transform target, List<OffScreenPointer> pointers)
    {
        return pointers.Any(offScreenPointer => offScreenPointer.Target == target);
    }

    private void AddPointer(Transform target, List<OffScreenPointer> pointers, Color color)
    {
        // A second add for the same target, for example an event arriving for a ping that OnEnable
        // already covered, is ignored.
        if (PointerExistsIn(target, pointers))
        {
            return;
        }
      
        var newPointer = CreatePointer();
        newPointer.Target = target;
        // This overwrites the default color that CreatePointer sets with the caller's color.
        newPointer.PointerColor = color;
        pointers.Add(newPointer);
    }

    public OffScreenPointer GetOffScreenPointer()
    {
        var offScreenPointer = Instantiate(m_OffScreenPointer);
        if (offScreenPointer == null)
        {
            Debug.Log("Failed to instantiate OffScreenPointer");
            return null;
        }

        // The parent is this object's RectTransform, which RequireComponent guarantees exists.
        offScreenPointer.ParentRectTransform = GetComponent<RectTransform>();
        offScreenPointer.WorldCamera = WorldCamera;
        return offScreenPointer;
    }

    private OffScreenPointer CreatePointer()
    {
        var offScreenPointer = GetOffScreenPointer();
        offScreenPointer.PointerColor = PingOffScreenEntityTrackerColor;
        return offScreenPointer;
    }

    private static void DestroyPointer(OffScreenPointer removedPointer)
    {
        if (removedPointer != null)
        {
            Manager.Destroy(removedPointer.gameObject);
        }
    }

    void Awake()
    {
        m_MapPing = Manager.GetMapPingManager();
    }

    void OnDisable()
    {
        // Unsubscribing before the pointers are cleared means no ping event can add a pointer to a
        // list that is being torn down.
        m_MapPing.PingAdded -= OnPingAdded;
        m_MapPing.PingRemoved -= OnPingRemoved;

        ClearPointers(m_PingPointers);
    }

    void OnEnable()
    {
        // Existing pings are added before subscribing, and AddPointer's duplicate check covers any
        // overlap.
        AddPointersToAllPings();
        
        m_MapPing.PingAdded += OnPingAdded;
        m_MapPing.PingRemoved += OnPingRemoved;
    }
}
