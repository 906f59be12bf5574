/*
 * Streams one mesh from an asset bundle in the streaming assets folder into this object's
 * MeshFilter, and releases it again. Load starts a coroutine that waits while more than ten loads
 * are in flight across all instances. It then reads the bundle through WWW, falls back to a direct
 * file load on error, and makes up to four attempts. Static counters shared by every instance
 * track queued, in-flight and loaded bundles, split by vertex count. The externally set m_Wanted
 * flag decides whether a queued load is abandoned and whether UnLoad may proceed.
 */
using System;
using System.IO;
using System.Collections;
using UnityEngine;

public class MeshRenderStream : MonoBehaviour
{
    public string m_ABName;

    [HideInInspector]
    Mesh    m_LoadedMesh;
    bool    m_Loading = false;
    bool    m_UnLoadRequested = false;

    public int m_VertCount;

    /// <summary>
    /// Each counter pair splits by m_VertCount: 512 or fewer counts as small, anything above as
    /// large.
    /// </summary>
    public static int ms_LoadingCount = 0;
    public static int ms_LoadingSmallCount = 0;
    public static int ms_Loaded = 0;
    public static int ms_LoadedSmall = 0;
    public static int ms_LoadingDelayedCount = 0;
    public static int ms_LoadingDelayedSmallCount = 0;
    // Use this for initialization
    void Start()
    {
        // Normalises the name once, before any load builds a path from it.
        m_ABName = m_ABName.ToLower();
    }

    public bool m_Wanted = false;
    public Bounds m_Bounds;
    AssetBundle m_bundle;

    public bool CanLoad()
    {
        // True only when no load is running and no mesh is held.
        if ((m_Loading == false) && (m_LoadedMesh == null))
        {
            return true;
        }
        return false;
    }

    public bool Load(bool _async = false)
    {
        m_UnLoadRequested = false;
        if ((m_Loading == false) && (m_LoadedMesh == null))
        {
            {
                m_Loading = true;
                // Returns true only when a new coroutine is started. Otherwise the held mesh is
                // reassigned to the filter and false is returned.
                StartCoroutine(LoadCoRoutineUnity4());
                return true;
            }
        }
        else
        {
            // Just ensure the mesh is loaded into the mesh renderer
            // might have been unloaded by the Manager
            GetComponent<MeshFilter>().mesh = m_LoadedMesh;
        }
        return false;
    }
    IEnumerator LoadCoRoutineUnity4()
    {
        m_Loading = true;

        bool error = true;
        int tryCount = 1;
        // tryCount starts at 1 and the loop runs while it is below 5, so there are at most four
        // attempts.
        while (error && (tryCount < 5))
        {
            m_bundle = null;
            if (m_VertCount <= 512)
            {
                MeshRenderStream.ms_LoadingDelayedSmallCount += 1;

            }
            else
            {
                MeshRenderStream.ms_LoadingDelayedCount += 1;
            }
            // With 6 small and 5 large loads in flight (11 > 10), this yields a frame and checks
            // again. At 10 it proceeds and raises the total to 11. The increment happens before
            // the next yield, so another coroutine in the same frame sees it.
            while ((MeshRenderStream.ms_LoadingSmallCount + MeshRenderStream.ms_LoadingCount) > 10)
            {
                yield return null;
                // If the object stops being wanted while queued, the coroutine undoes its delayed
                // count and stops. m_Loading is cleared so a later Load can start afresh.
                if (m_Wanted == false)
                {
                    m_Loading = false;
                    Debug.LogError("we changed our mind about loading this " + m_ABName);
                    if (m_VertCount <= 512)
                    {
                        MeshRenderStream.ms_LoadingDelayedSmallCount -= 1;

                    }
                    else
                    {
                        MeshRenderStream.ms_LoadingDelayedCount -= 1;
                    }

                    yield break;
                }
            }

            // Moves this load from the delayed counters to the in-flight counters.
            if (m_VertCount <= 512)
            {
                MeshRenderStream.ms_LoadingDelayedSmallCount -= 1;
                MeshRenderStream.ms_LoadingSmallCount += 1;

            }
            else
            {
                MeshRenderStream.ms_LoadingCount += 1;
                MeshRenderStream.ms_LoadingDelayedCount -= 1;
            }

            if (tryCount > 1)
            {
                Debug.LogError("Retry  Failed async load  " + m_ABName + " tryCount " + tryCount);
            }
            WWW www = new WWW("file://" + Application.streamingAssetsPath + Path.DirectorySeparatorChar + m_ABName);
            yield return www;
            if (tryCount > 1)
            {
                Debug.LogError("Retry www yielded    Failed async load  " + m_ABName + " tryCount " + tryCount);
            }
            if (www.error != null)
            {
                Debug.LogError(" WWW ASSET BUNDLE ERROR:" + www.error + " for " + m_ABName);
                Debug.LogError("TRY Create from file:" + m_ABName);
                m_bundle = AssetBundle.LoadFromFile(Application.streamingAssetsPath + Path.DirectorySeparatorChar + m_ABName);
            }
            else if (www.bytes != null)
            {
                if (tryCount > 1)
                {
                    Debug.LogError("Retry  Failed async load  " + m_ABName + " tryCount " + tryCount + " bytes " + www.bytes.Length);
                }
                AssetBundleCreateRequest abcr = AssetBundle.LoadFromMemoryAsync(www.bytes);
                yield return abcr;
                m_bundle = abcr.assetBundle;
            }

            if (m_bundle != null)
            {
                Mesh[] meshes = m_bundle.LoadAllAssets<Mesh>();

                // Only the first mesh in the bundle is used.
                m_LoadedMesh = meshes[0];

                // sharedMesh assigns the bundle's mesh itself rather than a per-renderer copy.
                GetComponent<MeshFilter>().sharedMesh = m_LoadedMesh;
                www.Dispose();
                error = false;
                if (m_VertCount <= 512)
                {
                    MeshRenderStream.ms_LoadedSmall += 1;

                }
                else
                {
                    MeshRenderStream.ms_Loaded += 1;
                }
            }
            else
            {
                error = true;
                www.Dispose();
                Debug.LogError(" Failed to async load (no bundle) " + m_ABName + " tryCount " + tryCount);
                tryCount++;
                // Waits until the end of the frame before the next attempt; the in-flight slot is
                // still released below.
                yield return new WaitForEndOfFrame();
                Debug.LogError("Continue: Failed to async load (no bundle) " + m_ABName + " tryCount " + tryCount);
            }

            // Runs on success and failure alike, so every attempt that passed the throttle frees
            // its slot.
            if (m_VertCount <= 512)
            {
                MeshRenderStream.ms_LoadingSmallCount -= 1;

            }
            else
            {
                MeshRenderStream.ms_LoadingCount -= 1;
            }
        }
        m_Loading = false;
        // If the object stopped being wanted during the load, the mesh is released straight away.
        if (m_UnLoadRequested || (m_Wanted == false))
        {
            UnLoad();
        }

    }

    /// <summary>
    /// True only when idle and holding a mesh.
    /// </summary>
    public bool CanUnLoad()
    {
        if (m_Loading)
        {
            return false;
        }
        if (m_LoadedMesh != null)
        {
            return true;
        }
        return false;
    }
    /// <summary>
    /// Refuses while a load runs or while the object is wanted. Otherwise it clears the filter,
    /// unloads the bundle and decrements the loaded counter.
    /// </summary>
    public bool UnLoad()
    {
        if (m_Loading)
        {
            return false;
        }
        if (m_Wanted)
        {
            return false;
        }
        if (m_LoadedMesh != null)
        {
            // empty filter
            GetComponent<MeshFilter>().sharedMesh = null;
            // Unload(true) also destroys assets loaded from the bundle, including this mesh, which
            // is why the filter is emptied first.
            m_bundle.Unload(true);
            m_LoadedMesh = null;
            m_UnLoadRequested = false;
            m_bundle = null;
            if (m_VertCount <= 512)
            {
                MeshRenderStream.ms_LoadedSmall -= 1;

            }
            else
            {
                MeshRenderStream.ms_Loaded -= 1;
            }
            if (m_Wanted)
            {
                Load();
            }
            return true;
        }
        return false;
    }

    public void LoadNow()
    {
        // Synchronous load that blocks the caller. It bypasses the throttle and the m_Loading
        // flag, and builds the path with '/'.
        m_bundle = AssetBundle.LoadFromFile(Application.streamingAssetsPath + "/" + m_ABName);
        Mesh[] meshes = m_bundle.LoadAllAssets<Mesh>();
        if (meshes.Length > 0)
        {
            m_LoadedMesh = meshes[0];

            GetComponent<MeshFilter>().mesh = m_LoadedMesh;
            if (m_VertCount <= 512)
            {
                MeshRenderStream.ms_LoadedSmall += 1;

            }
            else
            {
                MeshRenderStream.ms_Loaded += 1;
            }


        }
        else
        {
            Debug.LogError(" failed to load asset " + m_ABName);
        }
    }
}
