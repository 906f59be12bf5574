/*
 * Sets up a job spot used by clients and a worker. Start makes sure the object has a UID in the
 * JobAddOn group, links the client interactable back to this job and hashes the default animation
 * trigger. IsUsable tells whether clients may use the spot.
 */
using UnityEngine;

public class JobAddOn : MonoBehaviour {


    [Tooltip("The basic interact performed by people using the shop /nightclub etc")]
    public BasicInteractable    m_Client;
    [Tooltip("The basic interact used in Schronisation with the client starting")]
    public BasicInteractable    m_Job;
    [Tooltip("The basic interact used randomly when inactive")]
    public BasicInteractable    m_JobRandom;

    public Vector2              m_MinMaxTimeForRandomInteractionTrigger;
    [Tooltip("The shop etc, only works if it has a worker")]
    public bool                 m_WorkerRequiredForClient = false;

    [Tooltip("Temporary")]
    public CivilianAI           m_WorkerToSpawn;

    public StateDoJob           m_WorkerState;

    public string               m_DefaultAnimTrigger;
    [HideInInspector]
    public HashString           m_DefaultAnimTriggerHS;

    public bool                 m_CantBeShunted = false;

    public  float               m_NoWorkerTimer = 100.0f;

    // Use this for initialization
    void Start () 
    {
        // A missing UID is logged as an error and one is added, so the group can always be set.
        UID u = GetComponent<UID>();
        if (u == null)
        {
            Debug.LogError(" job has no UID adding one " + Utils.fullname(transform), gameObject);
            u = gameObject.AddComponent<UID>();
        }
        u.SetGroup(GroupID.JobAddOn);

        if (m_Client != null)
        {
            m_Client.m_WorkerOfJob = this;
        }

        m_DefaultAnimTriggerHS = new HashString(m_DefaultAnimTrigger);

    }

    public void ClientStarted()
    {
        if (m_WorkerState != null)
        {
            m_WorkerState.ClientStarted();
        }
    }

    /// <summary>
    /// With no worker required the spot is always usable. Otherwise it needs a worker state that
    /// reports IsReady, and a null m_WorkerState counts as not usable.
    /// </summary>
    internal bool IsUsable()
    {
        if (m_WorkerRequiredForClient == false)
            return true;

        if (m_WorkerState == null)
            return false;

        if (m_WorkerState.IsReady())
            return true;

        return false;
    }
}
