/*
 * Owns every fake civilian, job civilian and fake enemy, and drives them on the server. Start
 * scatters fake civilians along non-secure graph edges according to edge length, and adds one job
 * civilian per JobAddOn. Update then steps a capped slice of each list per frame in round-robin,
 * passing whether the real-entity count is under its cap. Civs reach the manager through the
 * static FakeCiv.ms_Manager, which Start sets, and adjust the real counts through ProcessStats.
 */
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.Networking;
using Debug = UnityEngine.Debug;


public class FakeCivManager : MonoBehaviour
{
    [HideInInspector]
    public int m_RealCivs = 0;
    [HideInInspector]
    public int m_RealJobCivs = 0;
    [HideInInspector]
    public int m_RealJobEnemies = 0;

    /// <summary>
    /// Spacing of fake civilians along graph edges, in metres.
    /// </summary>
    public float m_OneCivForEveryXMetersOfGraphNode  = 20f;// every 20 meters

    public int m_MaxRealCivs = 10;
    public int m_MaxRealJobCivs = 10;

    public Transform m_IconPrefabEnemy;
    public Transform m_IconPrefabCiv;


    /// <summary>
    /// Singleton set in Awake and returned by Get; it is null until then.
    /// </summary>
    private static FakeCivManager _instance;
    public static FakeCivManager Get()
    {
        return _instance;
    }

    public float m_FogDistance  = 50f;
    
    public float m_ProbabilityOfReseacher = 0.03f;

    public List<FakeCiv> m_FakeCivs = new List<FakeCiv>();
    public List<FakeCivJob> m_FakeJobCivs = new List<FakeCivJob>();
    public List<FakeCiv> m_FakeEnemies = new List<FakeCiv>();


    /// <summary>
    /// Round-robin positions in the three lists, kept across frames.
    /// </summary>
    public int m_Index = 0;
    public int m_IndexJob = 0;
    public int m_IndexEnemy = 0;

    Stopwatch m_sw;

    /// <summary>
    /// Milliseconds the last Update took.
    /// </summary>
    public static float ms_UpdateTime;
    [HideInInspector]
    public float m_NetworkTimer;

    public void Awake()
    {
        _instance = this;
    }

    /// <summary>
    /// Zeroes the counts and ID counters and resets each entry, but only the enemy list is cleared;
    /// civilians and job civilians stay in their lists.
    /// </summary>
    public void Reset()
    {
        m_RealCivs = 0;
        m_RealJobCivs = 0;
        m_RealJobEnemies = 0;
        FakeCiv.ms_Count = 0;
        FakeCivJob.ms_JobCount = 0;
        FakeEnemySquad.ms_EnemyCount = 0;

        foreach (var ev in m_FakeCivs)
        {
            ev.Reset();
        }

        foreach (var ev in m_FakeJobCivs)
        {
            ev.Reset();
        }

        foreach (var ev in m_FakeEnemies)
        {
            ev.Reset();
        }
        m_FakeEnemies.Clear();
}

    public void Start()
    {
        List<GraphNode> gnsValid = new List<GraphNode>();
        // get all nodes
        float totalDist = GetValidGraphNodes(gnsValid);
        JobAddOn[] jobs = GameObject.FindObjectsOfType<JobAddOn>();

        // Only logged; the civs actually made are counted edge by edge below.
        int projectedCivSpawnCount = (int)(totalDist/ m_OneCivForEveryXMetersOfGraphNode);

        Debug.Log(" total dist: " + totalDist+ " projected civ count " + projectedCivSpawnCount);

        m_RealCivs = 0;
        m_RealJobCivs = 0;
        FakeCiv.ms_Manager = this;

        // The debug override shrinks the spacing to 2, but only after the projected count has been
        // computed.
        if (DebugOptions.Get() != null && DebugOptions.Get().m_CivCountOverride > 0)
        {
            m_OneCivForEveryXMetersOfGraphNode = 2;
        }

        // Shuffling changes the order, and so the IDs and update order, of the civs made below.
        Utils.Shuffle(gnsValid);
 


        if (DebugOptions.Get() != null && !DebugOptions.Get().m_NoCivs)
        {
            // Each entry in a node's m_Next counts as its own edge, so two nodes that list each
            // other get civs in both directions.
            for (int i = 0; i < gnsValid.Count; i++)
            {
                GraphNode gn1 = gnsValid[i];

                for (int d = 0; d < gn1.m_Next.Count; d++)
                {
                    GraphNode gn2 = gn1.m_Next[d];
                    if (gn2 != null && !gn2.m_IsSecure)
                    {
                        float dist = (gn1.transform.position - gn2.transform.position).magnitude;
                        // Whole civs are added first, and the leftover fraction becomes a chance.
                        // A 50-metre edge at 20-metre spacing gives 2.5: two civs plus a third
                        // with a 50% chance. A 20-metre edge gives exactly 1, which skips the loop
                        // and adds one civ unless Random.value returns 1.
                        float fakeCivCountOnLine = dist / m_OneCivForEveryXMetersOfGraphNode;
                        while (fakeCivCountOnLine > 1)
                        {// decimal countsover for percentage based making
                            fakeCivCountOnLine--;
                            m_FakeCivs.Add(SpawnRandomCiv(gn1, gn2));
                        }
                        if (fakeCivCountOnLine > 0 && Random.value < fakeCivCountOnLine)
                        {
                            m_FakeCivs.Add(SpawnRandomCiv(gn1, gn2));
                        }
                    }
                }
            }
        }
        Debug.Log(" civs actual: "+m_FakeCivs.Count + " jobs: "+ jobs.Length);

        if (DebugOptions.Get() != null && !DebugOptions.Get().m_NoJobs)
        {
            foreach (JobAddOn j in jobs)
            {
                m_FakeJobCivs.Add(new FakeCivJob(j));
            }
        }

    }

    /// <summary>
    /// Runs only on the server.
    /// </summary>
    public void Update()
    {
        if (!NetworkServer.active)
            return;

        if( m_sw == null )
        {
            m_sw = new Stopwatch();
        }

        m_sw.Reset();
        m_sw.Start();

        // The cap comes from AIWorld each frame; the debug override replaces it when set, and
        // multiplayer forces it to 10.
        m_MaxRealCivs = AIWorld.Get().m_civsToSpawnCount;
        if (DebugOptions.Get() != null && DebugOptions.Get().m_CivCountOverride > 0)
        {
            m_MaxRealCivs = DebugOptions.Get().m_CivCountOverride;
        }

        if(Manager.GetNetworkManager().IsMultiplayerActive() )
        {
            m_MaxRealCivs = 10;
        }


        // Cleared every frame, so one wandering civ may turn real per frame.
        FakeCiv.m_MadeCiv = false;
        // At most 150 civs, 30 job civs and 30 enemies are stepped per frame. With 400 civs, each
        // one is stepped about every third frame, and the time-based movement covers the gap.
        int count = Mathf.Min(m_FakeCivs.Count, 150);
        for (int i = 0; i < count; i++)
        {
            if (m_Index >= m_FakeCivs.Count)
            {
                m_Index = 0;
            }
            var d = m_FakeCivs[m_Index];
            // The cap is checked against the count as it stands before each civ's step, so a spawn
            // earlier in this loop already counts. The return value is ignored.
            if (d.Update(m_RealCivs < m_MaxRealCivs))
            {
            }
            m_Index++;
        }

        count = Mathf.Min(m_FakeJobCivs.Count, 30);
        for (int i = 0; i < count; i++)
        {
            if (m_IndexJob >= m_FakeJobCivs.Count)
            {
                m_IndexJob = 0;
            }
            var d = m_FakeJobCivs[m_IndexJob];
            if (d.Update(m_RealJobCivs < m_MaxRealJobCivs ))
            {
            }
            m_IndexJob++;
        }

        count = Mathf.Min(m_FakeEnemies.Count, 30);
        for (int i = 0; i < count; i++)
        {
            if (m_IndexEnemy >= m_FakeEnemies.Count )
            {
                m_IndexEnemy = 0;
            }
            var d = m_FakeEnemies[m_IndexEnemy];
            // Enemies are always allowed to turn real here.
            if (d.Update(true) )
            {
            }
            m_IndexEnemy++;
        }

        ms_UpdateTime = (float)(m_sw.Elapsed.TotalSeconds * 1000d);
    }

    public void AddEnemy( FakeEnemy _enemy)
        {
        m_FakeEnemies.Add(_enemy);
        }
    public void AddEnemySquad(FakeEnemySquad _enemy)
    {
        m_FakeEnemies.Add(_enemy);
    }


    /// <summary>
    /// Places the civ at a random point along the edge and makes it a researcher with the
    /// m_ProbabilityOfReseacher chance.
    /// </summary>
    FakeCiv SpawnRandomCiv(GraphNode gn1,GraphNode gn2)
    {
        float along = Random.value;
       
        FakeCiv fc =  new FakeCiv(  gn1, gn2,along);

        if (m_ProbabilityOfReseacher > UnityEngine.Random.value)
        {
            fc.m_IsResearcher = true;
        }

        return fc;
    }


    /// <summary>
    /// Adds each non-secure node that has at least one non-secure neighbour to gnsValid once, and
    /// returns the summed length of all those edges.
    /// </summary>
    static float GetValidGraphNodes( List<GraphNode> gnsValid)
    {
        GraphNode[] nodes = GameObject.FindObjectsOfType<GraphNode>();

        float totalDist = 0f;
        foreach (GraphNode node in nodes)
        {
            if (node.m_IsSecure)
                continue;

            bool isFirst = false;
            foreach (var next in node.m_Next)
            {
                if (next != null && next.m_IsSecure == false)
                {
                    if (!isFirst)
                    {
                        gnsValid.Add(node);
                        isFirst = true;
                    }
                    totalDist += (node.transform.position - next.transform.position).magnitude;
                }
            }
        }
        return totalDist;
    }

    /// <summary>
    /// Removes the squad by swapping it with the last entry and dropping the end, so list order is
    /// not kept.
    /// </summary>
    internal void RemoveEnemySquad(FakeEnemySquad fakeEnemySquad)
    {
        for( int i =0; i < m_FakeEnemies.Count; i++ )
        {
            if( m_FakeEnemies[i] == fakeEnemySquad )
            {// switch with last and re-remove
                m_FakeEnemies[i] = m_FakeEnemies[m_FakeEnemies.Count - 1];
                m_FakeEnemies.RemoveAt(m_FakeEnemies.Count - 1);
            }
        }
    }
}
