/*
 * Simulates a civilian cheaply as a point walking a random route over the civilian wander graph,
 * and swaps it for a spawned AI civilian when the point comes out of the fog near the focus.
 * FakeCivManager calls Update on a slice of instances each frame. In fake mode, Update moves the
 * point between random positions on two adjacent graph nodes. When the fog check passes and the
 * manager allows it, Update calls TurnToRealCiv, which runs spawn checks, calls Spawn and StartAI,
 * and registers a kill callback. While real, the point copies the entity's position until it is
 * back in the fog, when TurnBackToFake despawns it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;


public class FakeCiv : IPosition
{
    
    /// <summary>
    /// Current simulated position; while real it mirrors the spawned entity's transform.
    /// </summary>
    public Vector3 m_Pos;
    
    /// <summary>
    /// The node being walked toward and the node walked from; m_NextPos and m_PrevPos are random
    /// points on them.
    /// </summary>
    public GraphNode m_Next;
    public GraphNode m_Prev;
    public Vector3 m_NextPos;
    public Vector3 m_PrevPos;
    /// <summary>
    /// m_Delta is m_NextPos minus m_PrevPos, m_Along is the 0..1 fraction walked along it, and
    /// m_LenRecip is one over its length, used to turn metres walked into a fraction.
    /// </summary>
    public Vector3 m_Delta;
    public float m_Along;
    public float m_LenRecip;

    /// <summary>
    /// Time.timeSinceLevelLoad at the last fake-mode step; the gap to now drives both movement and
    /// fog-check countdowns.
    /// </summary>
    protected float m_LastUpdateTime;

    public AIEntity m_RealCivilian;
    public int m_ID;

    /// <summary>
    /// Shared counter that hands out m_ID values; FakeCivManager.Reset sets it back to zero.
    /// </summary>
    public static int ms_Count = 0;

    public bool m_Real = false;

    /// <summary>
    /// m_InFog caches the last fog result, and m_TimeForFogCheck counts down the seconds until
    /// CheckFog measures distance again.
    /// </summary>
    public bool m_InFog = true;
    public float m_LastFogDist = 0f;
    public float m_TimeForFogCheck = 0;
    static public FakeCivManager ms_Manager;

    public bool m_IsResearcher = false;

    protected Transform m_Icon;

    /// <summary>
    /// FakeCivManager.Update clears this at the start of each frame; FakeCivJob.Update never checks
    /// it.
    /// </summary>
    static public bool m_MadeCiv = false; // only make one ceivlian a frame!

    public FakeCiv()
        {
        
        }

    /// <summary>
    /// Places the civ on the edge from _gn2 to _gn at fraction _along, using a random point on each
    /// node.
    /// </summary>
    public FakeCiv( GraphNode _gn, GraphNode _gn2, float _along )
    {
        m_Next = _gn;
        m_Prev = _gn2;
        m_Along = _along;
        m_NextPos = _gn.GetRandomPos();
        m_PrevPos = _gn2.GetRandomPos();


        Vector3 vec = m_NextPos - m_PrevPos;
        float len = vec.magnitude;
        // If both random points land within 0.0001 of each other, the segment has no length and
        // m_LenRecip would divide by zero. The next point is re-picked each pass. From the sixth
        // pass on, the previous point is forced one unit behind it along -forward, so the loop
        // ends with a length of 1.
        int count = 0;
        while (len < 0.0001f)
        {
            m_NextPos = _gn.GetRandomPos();
            if(count > 4 )
            {
                m_PrevPos = m_NextPos - Vector3.forward;
            }
            len = (m_NextPos - m_PrevPos).magnitude;
            count++;
        }

        m_Delta = m_NextPos - m_PrevPos;
        m_LenRecip = 1 / len;

        m_Pos = Vector3.Lerp(m_PrevPos, m_NextPos, m_Along );
        // The ID is taken before the shared counter is bumped, so IDs run 0, 1, 2 and so on in
        // construction order.
        m_ID = ms_Count;

        ms_Count++;
    }
    /// <summary>
    /// Drops the link to any spawned entity and unregisters its callbacks, without despawning it or
    /// changing the manager's counts.
    /// </summary>
    virtual public void Reset()
    {
        m_Real = false;
        m_TimeForFogCheck = 0;
        if (m_RealCivilian != null)
        {
            m_RealCivilian.UnRegisterEventCallback(AIEventNotification.Killed, AIEntityEventCallbackDelegate);
            m_RealCivilian.UnRegisterEventCallback(AIEventNotification.Despawn, AIEntityEventCallbackDelegate);
        }
        m_RealCivilian = null;

    }

    public Vector3 GetPos()
    {
        return m_Pos;
    }
    /// <summary>
    /// Squared distance from _point to the simulated position; _point is passed by ref but not
    /// changed.
    /// </summary>
    public float SqrDistToPoint(ref Vector3 _point)
    {
        Vector3 deltaPos = _point - GetPos();
        return deltaPos.sqrMagnitude;
        
    }

    /// <summary>
    /// Adjusts the manager's real-civilian count; FakeCivJob overrides it to count job civilians
    /// instead.
    /// </summary>
    public virtual void ProcessStats(int offset)
    {
        ms_Manager.m_RealCivs+=offset;
    }
    /// <summary>
    /// Returns true when the civ is far enough from the focus to count as hidden. While the
    /// countdown is positive, it only subtracts _timeDelta and returns the cached result. Once the
    /// countdown runs out, it measures the 2D distance to the focus.
    /// </summary>
    public virtual bool CheckFog( float _timeDelta , float offset = 5f )
    {
        if( m_TimeForFogCheck > 0)
        {
            m_TimeForFogCheck -= _timeDelta;
            if (m_TimeForFogCheck > 0)
            {
                return m_InFog;
            }
        }

        float dist = AIWorld.Get().DistToFocus2D(m_Pos);
        // With the default m_FogDistance of 50 and offset 5, anything closer than 55 counts as out
        // of fog. Update passes 20 for a real civ, so it must get 70 away before reverting, which
        // leaves a band where the civ stays as it is.
        if ( dist < ms_Manager.m_FogDistance+ offset )
        {

            m_InFog = false;
        }
        else
        {
            // Farther civs wait longer before the next measurement: at 105 the wait is (105-65)/20
            // = 2 seconds, and at 265 or beyond it is capped at 10. Under 65 the wait is zero or
            // negative, so the next call measures again.
            m_TimeForFogCheck = (dist-65f) / 20;
            if (m_TimeForFogCheck > 10f)
                m_TimeForFogCheck = 10f;

            m_InFog = true;
        }

        return m_InFog;
    }

    /// <summary>
    /// Returns a real civ to fake mode: requests a despawn, clears the entity's back-link, lowers
    /// the count and unregisters both callbacks. m_Pos keeps the entity's last position until the
    /// next fake step recomputes it from the stored segment.
    /// </summary>
    public virtual void TurnBackToFake()
        {
        m_Real = false;

        if (m_RealCivilian != null)
        {
            m_RealCivilian.RequestDespawn(1f);
            m_RealCivilian.m_FakeCiv = null;
            ProcessStats(-1);

            m_RealCivilian.UnRegisterEventCallback(AIEventNotification.Killed, AIEntityEventCallbackDelegate);
            m_RealCivilian.UnRegisterEventCallback(AIEventNotification.Despawn, AIEntityEventCallbackDelegate);
            m_RealCivilian = null;
        }
    }

    /// <summary>
    /// Registered for both Killed and Despawn, but acts only on Killed.
    /// </summary>
    private void AIEntityEventCallbackDelegate(AIEntity _target, AIEventNotification _event)
    {
        if (_event == AIEventNotification.Killed)
        {
            _target.UnRegisterEventCallback(AIEventNotification.Killed, AIEntityEventCallbackDelegate);
            _target.UnRegisterEventCallback(AIEventNotification.Despawn, AIEntityEventCallbackDelegate);

            // Reacts only if the killed entity is still this civ's; otherwise the callbacks are
            // just removed.
            if (m_RealCivilian == _target) // is it us
            {
                //back to being a fake
                m_Real = false;
                m_RealCivilian.m_FakeCiv = null;
                m_RealCivilian = null;
                ProcessStats(-1);

                // The civ is re-rolled as a researcher with the manager's probability, so its next
                // spawn may come back as a VIP.
                if(ms_Manager.m_ProbabilityOfReseacher > UnityEngine.Random.value)
                {
                    m_IsResearcher = true;
                }
                else
                {
                    m_IsResearcher = false;
                }

                // CheckFog keeps returning the cached in-fog result while this countdown runs, so
                // Update cannot make the civ real again until it expires.
                m_InFog = true;
                m_TimeForFogCheck = 600; // 10 min before he wont come back
                // Resetting the update time stops the next fake step from adding all the time
                // spent as a real entity to m_Along.
                m_LastUpdateTime = Time.timeSinceLevelLoad;
            }
        }
    }


    /// <summary>
    /// Advances one step and returns true while the civ is still fake. A real civ follows its
    /// entity and reverts once it is 20 beyond the fog distance. A fake civ first tries to turn
    /// real and otherwise walks at 2.5 units per second.
    /// </summary>
    public virtual  bool Update( bool _canTurnReal )
    {

        float timeSince = Time.timeSinceLevelLoad - m_LastUpdateTime;

        if ( m_RealCivilian != null)
        {
            // Hijacked entities and entities in an arrest group are never sent back to fake,
            // however far away they are.
            if ( !m_RealCivilian.m_UID.m_IsHijacked && m_RealCivilian.m_ArrestGroup == null && CheckFog( timeSince , 20f ) ) // once we are this far then back to fake
            {
                TurnBackToFake();
                return !m_Real;
            }


            // Real mode returns before m_LastUpdateTime is set, so that time stays at the last
            // fake step.
            m_Pos = m_RealCivilian.transform.position;
            return !m_Real;

        }


        // The conditions short-circuit in order: when _canTurnReal is false, CheckFog is skipped
        // and its countdown does not advance. TurnToRealCiv, which spawns an entity, runs only
        // after the fog and once-per-frame checks pass.
        if( _canTurnReal && CheckFog( timeSince )== false &&  m_MadeCiv == false && TurnToRealCiv(true) == true) // in realmode now
        {
            m_MadeCiv = true;
            return ! m_Real;
        }

        // The speed works out to 2.5 units per second: on a 10-unit segment m_LenRecip is 0.1, so
        // 0.2 seconds adds 0.05 and the whole segment takes 4 seconds.
        m_Along += (Time.timeSinceLevelLoad - m_LastUpdateTime) * 2.5f * m_LenRecip;
        // On reaching the node, NextNode picks a neighbour on the civilian wander graph, given the
        // node just left. m_Along restarts at 0, so any overshoot is dropped.
        if (m_Along > 1f && m_Next != null)
        {
            GraphNode cameFrom = m_Prev;
            List<GraphNode> nodesOn = null;
            m_Prev = m_Next;
            m_Next = m_Next.NextNode( cameFrom, GraphTypes.CivilianWander , false , null , ref nodesOn);
            // At a dead end NextNode returns cameFrom, so the next node is null only when there was
            // none to come from; that is only logged.
            if ( m_Next == null )
            {
                VelleZo.LogErrorSQL(" Fake Civ has Null NextNode ");
            }
            m_Along = 0f;

            m_PrevPos = m_NextPos;
            m_NextPos = m_Next.GetRandomPos();
            m_Delta = m_NextPos - m_PrevPos;
            // The same zero-length guard as in the constructor.
            int count = 0;
            float len = m_Delta.magnitude;
            while (len < 0.0001f)
            {
                m_NextPos = m_Next.GetRandomPos();
                if (count > 4)
                {
                    m_PrevPos = m_NextPos - Vector3.forward;
                }
                m_Delta = m_NextPos - m_PrevPos;
                len = m_Delta.magnitude;
                count++;
            }
            m_LenRecip = 1 / len;
        }

        // Equivalent to Vector3.Lerp(m_PrevPos, m_NextPos, m_Along), computed per component.
        m_Pos.x = m_Delta.x * m_Along + m_PrevPos.x;
        m_Pos.y = m_Delta.y * m_Along + m_PrevPos.y;
        m_Pos.z = m_Delta.z * m_Along + m_PrevPos.z;

        // With debug enabled, an icon is made once from the manager's civ icon prefab and then
        // moved along with the civ.
        if( DebugOptions.ms_DebugEnabled )
        {
            if (m_Icon == null)
            {
                m_Icon = ((GameObject)GameObject.Instantiate(FakeCivManager.Get().m_IconPrefabCiv.gameObject, m_Pos, Quaternion.identity)).transform;
            }
            else
            {
                m_Icon.position = m_Pos;
            }
        }

        m_LastUpdateTime = Time.timeSinceLevelLoad;

        return !m_Real;
    }
    /// <summary>
    /// Creates the real entity at m_Pos. On the server, a researcher becomes a VIP doctor once the
    /// tutorial is finished. Every other civ becomes a random civilian template, which also gets
    /// its prefab recorded on UID, a pistol check and a network spawn.
    /// </summary>
    virtual public AIEntity Spawn()
        {
            AIEntity e;
         if (NetworkServer.active)

        {
            if (m_IsResearcher && ProgressionManager.Get().HasFinishedTutorial())
            {
                e = SpawnManager.Get().SpawnVIP(13, m_Pos, VIPType.Doctor) as CivilianAI; //13 seems to be the doctor

                // Each IRespawnable component on the new entity is told it respawned, with false
                // passed.
                IRespawnable[] needsRespawn = e.gameObject.GetInterfaces<IRespawnable>();
                foreach (IRespawnable i in needsRespawn)
                    i.Respawned(false);

                Items items3 = e.GetComponent<Items>();
                if (items3 != null) items3.DoPistolCheck();
                else Debug.LogError(" no items for " + e.name );

                return e;
            }
            else
            {


                GameObject prefrabToSpawn = AIWorld.Get().GetRandomCivTemplate().gameObject;
                e = (GameObject.Instantiate(prefrabToSpawn, m_Pos, Quaternion.identity) as GameObject).GetComponent<CivilianAI>();
                e.m_PatrolAreaIDs = null; // srange place to make it stay still!


                // Records the source prefab on the entity's UID when one is present.
                UID u = e.GetComponent<UID>();
                if (u)
                {
                    u.SetPrefab(prefrabToSpawn);
                }

                IRespawnable[] needsRespawn = e.gameObject.GetInterfaces<IRespawnable>();
                foreach (IRespawnable i in needsRespawn)
                    i.Respawned(false);

                Items items3 = e.GetComponent<Items>();
                if (items3 != null) items3.DoPistolCheck();
                else Debug.LogError(" no items for " + e.name);

                SrNetworkManager.Spawn(e.gameObject);
            }
        }
        else
        {
            // Without an active server, the entity is only created locally, with no network spawn.
            if (m_IsResearcher && ProgressionManager.Get().HasFinishedTutorial())
            {
                return SpawnManager.Get().SpawnVIP( 13, m_Pos , VIPType.Doctor) as CivilianAI; //13 seems to be the doctor
            }
            else
            {
                e = (GameObject.Instantiate(AIWorld.Get().GetRandomCivTemplate().gameObject, m_Pos, Quaternion.identity) as GameObject).GetComponent<CivilianAI>();
                if (DebugOptions.ms_DebugEnabled)
                    e.Log(" spawn from Fake Civ at pos " + m_Pos + " prev node " + m_Prev + " next " + m_Next );
                IRespawnable[] needsRespawn = e.gameObject.GetInterfaces<IRespawnable>();
                foreach (IRespawnable i in needsRespawn)
                    i.Respawned(false);

                e.m_PatrolAreaIDs = null; // srange place to make it stay still!
            }
        }
        return e;
    }
    /// <summary>
    /// On the server the entity gets a 2-second float spawn delay; researchers are not put on
    /// patrol.
    /// </summary>
    virtual public void StartAI()
        {
         if (NetworkServer.active)
            m_RealCivilian.m_FloatSpawnDelay = 2f;



         if( m_IsResearcher == false )
           m_RealCivilian.SetPatroling();

    }

    /// <summary>
    /// Tries to replace the point with a spawned entity and returns whether the civ is now real.
    /// Each failed check sets the in-fog flag and a countdown, so CheckFog returns the cached
    /// hidden result until it ends. The waits are 5 seconds with no floor, 1 second while a client
    /// is within 40 or the level is loading, and 5 seconds when an area check fails.
    /// </summary>
    virtual public bool TurnToRealCiv( bool _check_Area )
    {
        // Already linked to an entity, so only the flag is set.
        if (m_RealCivilian != null)
        {
            Debug.LogError("allready a real civ");
            m_Real = true;//  in real mode
            return true;
        }
        Vector3 pos = m_Pos;
        // GetFloorPos adjusts pos in place, and the entity is later placed at that adjusted point.
        if (AIEntity.GetFloorPos(ref pos) == false)
        {
            m_InFog = true;
            m_TimeForFogCheck = 5f; // just back off for a little while
            return false;
        }



        float distToPlayer = AIWorld.Get().GetNearestClientVisibleDist(pos);
        if (distToPlayer < 40f || Manager.ptr.IsLoading() ) // no point if player can see
        {
            m_InFog = true;
            m_TimeForFogCheck = 1f; // just back off for a little while
            return false;
        }

        
        // The tile check uses m_Pos, not the floor point. Both area checks are skipped when
        // _check_Area is false, as FakeCivJob passes.
        if ( _check_Area && TileMap.Get().IsTileForCivs( m_Pos ) == false)
        {
            m_InFog = true;
            m_TimeForFogCheck = 5f; // just back off for a little while
            return false;
        }

        if( _check_Area && CheckLocalAreaClear( ref pos ) == false )
        {
            m_InFog = true;
            m_TimeForFogCheck = 5f; // just back off for a little while
            return false;
        }

        m_Real = true;
        m_Pos = pos;

        // Spawn reads m_Pos, so m_Pos must be set to the floor point first.
        m_RealCivilian = Spawn();
        m_RealCivilian.m_FakeCiv = this;
        // The "_fk_" suffix carries m_ID, and any earlier suffix is cut off first. For ID 12,
        // "Civ_fk_3" becomes "Civ" and then "Civ_fk_12"; a suffix found at index 0 is left in
        // place.
        int existingIDX = m_RealCivilian.transform.name.IndexOf("_fk_");
        if( existingIDX > 0 )
        {//strip off existing id
            m_RealCivilian.transform.name = m_RealCivilian.transform.name.Substring(0, existingIDX);
        }
        m_RealCivilian.transform.name += "_fk_"+ m_ID;

        // the id must be same on server and client, since ids are not network syncd so we need to keep it in the name
        StartAI();

        // Stops any movement and warps the entity to the floor point.
        m_RealCivilian.m_Locomotion.Stop();
        m_RealCivilian.m_Locomotion.Warp(m_Pos);

        ProcessStats(1);

        if (DebugOptions.ms_DebugEnabled && m_Icon != null)
        {
            Manager.Destroy(m_Icon.gameObject);
            m_Icon = null;
        }

        // The handler releases the entity from this civ when it is killed.
        m_RealCivilian.RegisterEventCallback(AIEventNotification.Killed, AIEntityEventCallbackDelegate);
        m_RealCivilian.RegisterEventCallback(AIEventNotification.Despawn, AIEntityEventCallbackDelegate);

        return true;
    }

    /// <summary>
    /// Sweeps four spheres of radius 0.2, each 4 units long and 1 unit above pos. Each sweep starts
    /// 2 units to one side and crosses the point, covering both horizontal axes in both directions.
    /// Any hit against AIWorld.m_ShootMaskNoPeople marks the spot as blocked; pos is not changed.
    /// </summary>
    public static bool CheckLocalAreaClear(ref Vector3 pos)
    {
       Ray rightCheck =  new Ray(pos + Vector3.up + Vector3.left*2, Vector3.right );
       RaycastHit hit;
        bool rayHit = Physics.SphereCast(rightCheck, 0.2f,out hit, 4f, AIWorld.m_ShootMaskNoPeople);

        if (rayHit == true )
        {
            return false;
        }

        Ray leftCheck = new Ray(pos + Vector3.up + Vector3.forward * 2, Vector3.back);
        rayHit = Physics.SphereCast(leftCheck, 0.2f, out hit, 4f, AIWorld.m_ShootMaskNoPeople);

        if (rayHit == true)
        {
            return false;
        }

        Ray forwardCheck = new Ray(pos +  Vector3.up+ Vector3.back * 2, Vector3.forward );
        rayHit = Physics.SphereCast(forwardCheck, 0.2f, out hit , 4f , AIWorld.m_ShootMaskNoPeople );

        if (rayHit == true)
        {
            return false;
        }

        Ray backCheck = new Ray(pos + Vector3.up + Vector3.right *2, Vector3.left);
        rayHit = Physics.SphereCast(backCheck, 0.2f, out hit, 4f, AIWorld.m_ShootMaskNoPeople);

        if (rayHit == true)
        {
            return false;
        }



        return true;
    }

    /// <summary>
    /// Returns true if a graph node near cnPos can be reached over the navmesh. The search radius
    /// starts at 25 and grows by 25 while nothing is found: 25, 50, 75, 100 and 125 are tried
    /// before giving up. The nearest four nodes at most are then tried in order, and the first
    /// complete path wins.
    /// </summary>
    static public bool CheckValidSpawnSpot( Vector3 cnPos)
    {
        float findDist = 25f;
        List<UID> nodeGroup = null; ;
        do
        {
            nodeGroup = AIWorld.Get().FindGroup(GroupID.GraphNodes, cnPos, findDist, null, false);
            findDist += 25f;
        } while (( nodeGroup == null || nodeGroup.Count == 0 ) && findDist < 150);
        
        if (nodeGroup == null || nodeGroup.Count == 0 )
            return false; // failed

        // Sorts by straight-line distance, nearest first.
        nodeGroup.Sort( delegate( UID p1, UID p2 )
        {
            float p1dist = (p1.transform.position - cnPos).magnitude;
            float p2dist = (p2.transform.position - cnPos).magnitude;
            return p1dist.CompareTo(p2dist);
        });

        for (int d = 0; d < nodeGroup.Count && d < 4; d++) // check 4 clostest
        {

            NavMeshPath path = new NavMeshPath();
            Vector3 nodePos = nodeGroup[d].transform.position;
            NavMesh.CalculatePath(cnPos, nodePos, 268435455, path);

            if (path.status == NavMeshPathStatus.PathComplete)
                return true;

        }
        return false;
    }

    /// <summary>
    /// Replaces the segment with one supplied from outside and ignores the call if either node is
    /// null; m_Along is left unchanged.
    /// </summary>
    internal void UpdateValues(GraphNode _Goto, GraphNode _Prev, Vector3 _nextPos, Vector3 _prevPos)
    {
        if( _Goto == null || _Prev == null)
            return;

        
        m_Next = _Goto;
        m_Prev = _Prev;
        m_NextPos = _nextPos;
        m_PrevPos = _prevPos;





        if (DebugOptions.ms_DebugEnabled)
        {
            if (_Goto == _Prev)
                Debug.LogError(" Same Node used " + _Goto + " " + m_RealCivilian);
        }

        Vector3 vec = _nextPos - _prevPos;
        float len = vec.magnitude;
        int count = 0;
        // When the given positions coincide, the next position is re-picked each pass. On the
        // fourth pass the previous position is put one unit behind it and the length is forced to
        // 1, so the division below never sees zero.
        while (len < 0.0001f)
        {
            m_NextPos = m_Next.GetRandomPos();
            if (count > 2)
            {
                m_PrevPos = m_NextPos - Vector3.forward;
                len = 1;// fake a way out
                break;
            }
            len = (_nextPos - _prevPos).magnitude;
            count++;
        }

        m_Delta = m_NextPos - m_PrevPos;
        m_LenRecip = 1 / len;
    }
}
