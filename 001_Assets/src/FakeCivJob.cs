/*
 * A stationary fake civilian tied to a JobAddOn. It sits at the job's position, and when out of
 * fog it spawns the job's worker prefab, or a random civilian, and starts it on that job. It has
 * its own ID counter and adds to the manager's job-civilian count. It skips the once-per-frame
 * limit and the area checks that wandering civs use.
 */
using UnityEngine;
using UnityEngine.Networking;

public class FakeCivJob : FakeCiv
    {
        JobAddOn m_DoingJob;

    public static int ms_JobCount = 0;

        /// <summary>
        /// Both positions are set to the job's position and never change, because Update does not
        /// move the civ.
        /// </summary>
        public FakeCivJob( JobAddOn j)
        {
            m_DoingJob = j;
            m_Pos = j.transform.position;
            m_NextPos = m_Pos;
        if ((m_Pos - Vector3.zero).magnitude < 2f)
        {
            Debug.LogError("fake civ at " + m_Pos);
        }
        m_ID = ms_JobCount;

        ms_JobCount++;
    }

        /// <summary>
        /// Zeroes the shared job ID counter whenever any instance is reset, before the base reset
        /// runs.
        /// </summary>
        public override void Reset()
        {
        ms_JobCount = 0;
            base.Reset();
        }
    public override AIEntity Spawn()
        {
            AIEntity e = null;
        if (m_DoingJob != null && m_DoingJob.m_WorkerToSpawn != null)
        {
            e = (GameObject.Instantiate(m_DoingJob.m_WorkerToSpawn.gameObject, m_Pos, Quaternion.identity) as GameObject).GetComponent<AIEntity>();
        }
        else
        {
            e = (GameObject.Instantiate(AIWorld.Get().GetRandomCivTemplate().gameObject, m_Pos, Quaternion.identity) as GameObject).GetComponent<AIEntity>();
        }
        SrNetworkManager.Spawn(e.gameObject);
        IRespawnable[] needsRespawn = e.gameObject.GetInterfaces<IRespawnable>();
        foreach (IRespawnable i in needsRespawn)
            i.Respawned(false);
        return e;
    }


    /// <summary>
    /// m_LastUpdateTime is updated first, so CheckFog countdowns advance by the real elapsed time
    /// even while the civ is real.
    /// </summary>
    public override bool Update( bool _canTurnReal )
    {
        float timeSince = Time.timeSinceLevelLoad - m_LastUpdateTime;
        m_LastUpdateTime = Time.timeSinceLevelLoad;

        if (m_RealCivilian)
        {
            if (!m_RealCivilian.m_UID.m_IsHijacked && m_RealCivilian.m_ArrestGroup == null && CheckFog(timeSince,20f)) // once we are this far then back to fake
            {
                TurnBackToFake();
                return !m_Real;
            }

            return !m_Real;
        }

        if (_canTurnReal && CheckFog(timeSince) == false && TurnToRealCiv(false) == true)
            return !m_Real;

        return !m_Real;
    }

    /// <summary>
    /// Hands this civ's job to the spawned entity as a CivilianAI.
    /// </summary>
    public override void StartAI()
        {
         if (m_DoingJob != null)
            (m_RealCivilian as CivilianAI).StartJob(m_DoingJob);
        }

    public override void ProcessStats(int offset)
    {
        ms_Manager.m_RealJobCivs += offset;
    }

}
