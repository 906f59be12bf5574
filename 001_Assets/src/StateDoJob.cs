/*
 * Walks an AI entity to a job's start point, then holds it there working the job. The constructor
 * reserves the interaction point closest to the entity, keeps that point's data and releases the
 * point again. OnPush and OnResume add a GoToPoint child to reach the start position. When that
 * child completes, the state becomes ready, plays the job's default animation trigger and may mark
 * the entity as not shuntable. While ready with no child running, Update starts random
 * interactions on a timer; ClientStarted starts the main job interaction. Only a server or offline
 * game moves the entity or adds children, and SaveStateDoJob rebuilds the state on load.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

public class StateDoJob : State, IDespawnInstadOfTeleport, ILoadSaveState
{
	public StateDoJob(Transform _owner, JobAddOn _job) : base(_owner, true, 0f)
	{
		if (NetworkServer.active)
		{
			// On a server, clients are told to build the same state. The job is sent as its SUID,
			// or as 0 when no job is given.
			this.m_AIEntity.CallRpcIDStateDoJob(this.m_NID, (!(_job == null)) ? _job.GetComponent<UID>().GetSUID() : 0U);
            this.m_Networked = true;
        }
		this.m_Layer = StateLayer.MOVEMENT;
		this.m_Job = _job;
		// The job's main interactable is preferred, and the random one is used when the job has
		// none.
		this.m_Interaction = this.m_Job.m_Job;
		if (this.m_Interaction == null)
		{
			this.m_Interaction = this.m_Job.m_JobRandom;
		}
		// The start point is kept only as data: on success ReleaseEntityFromPoint hands the point
		// back at once, and OnPush reads m_iData later for the walk target.
		this.m_iData = this.m_Interaction.AssignObjectToClosestPoint(this.m_AIEntity, out this.m_Timer);
		if (this.m_iData == null)
		{
			this.LogError("job failed to alloc start pos");
			Debug.LogError(string.Concat(new object[]
			{
				this.m_Owner,
				" failed to alloc nearest point from BI ",
				Utils.fullname(this.m_Interaction.transform)
			}));
		}
		else
		{
			if (DebugOptions.ms_DebugEnabled)
			{
				this.Log(this.m_Owner.name + " job alloced start pos " + this.m_iData.m_StartPoint);
			}
			this.m_Interaction.ReleaseEntityFromPoint(this.m_iData, this.m_AIEntity);
		}
		// This replaces the timer value returned by AssignObjectToClosestPoint. Update adds
		// deltaTime to it and fires at values above 0, so a draw of -8 fires after about 8 seconds
		// of ready, childless updates, and a draw of 0 or more fires on the next such update.
		this.m_Timer = UnityEngine.Random.Range(this.m_Job.m_MinMaxTimeForRandomInteractionTrigger[0], this.m_Job.m_MinMaxTimeForRandomInteractionTrigger[1]);
		// The job and its worker state point at each other until DoPop clears this link. ms_Count
		// rises here and falls in DoPop.
		this.m_Job.m_WorkerState = this;
        StateDoJob.ms_Count++;
	}

    public SaveStatesBase CreateSave()
    {
        return new StateDoJob.SaveStateDoJob(this);
    }

    public override void RecreateState()
    {
        // Only a state that was already announced from a server sends its RPC again.
        if (NetworkServer.active && this.m_Networked)
        {
            this.m_AIEntity.CallRpcIDStateDoJob(this.m_NID, (!(this.m_Job == null)) ? this.m_Job.GetComponent<UID>().GetSUID() : 0U);
            this.m_Networked = true;
        }
    }


	public override bool HandleMessage(Message _msg)
	{
		return false;
	}

	public override void OnReplaced(State _state)
	{
		// Readiness is dropped, so the default animation and the no-shunt flag are applied again
		// only after a new walk to the start point.
		this.m_Ready = false;
	}

	public override void OnPush()
	{
		this.m_AIEntity.m_UID.UpdateDespawnInsteadOfTeleport();
		this.SetTaskImportance(0.2f);
		// The condition holds on a server or when no network client runs; a pure client only
		// mirrors what the server decides.
		if (!NetworkClient.active || NetworkServer.active)
		{
			if (this.m_iData != null)
			{
				this.m_Goto = new GoToPoint(this.m_Owner, this.m_AIEntity.m_Locomotion, this.m_iData.m_StartPoint.position, 0f, MoveType.WALK, false, true);
                this.AddChild(m_Goto, true);
			}
			else
			{
				// Without start point data the job cannot be reached, so the state ends at once.
				this.ForceStop(false);
			}
		}
	}

	protected override void DoPop()
	{
        StateDoJob.ms_Count--;
		// This undoes the CantBeShunted flag that OnChildComplete set when the entity arrived.
		if (this.m_Job.m_CantBeShunted)
		{
			this.m_AIEntity.m_Flags &= ~EntityFlags.CantBeShunted;
		}
		this.m_Job.m_WorkerState = null;
	}

	public override bool OnResume(State _state)
	{
		this.m_Ready = false;
		// The entity walks back to the start point on resume; unlike OnPush, a missing start point
		// does not stop the state here.
		if (!NetworkClient.active || NetworkServer.active)
		{
			if (this.m_iData != null)
			{
                this.m_Goto = new GoToPoint(this.m_Owner, this.m_AIEntity.m_Locomotion, this.m_iData.m_StartPoint.position, 0f, MoveType.WALK, false, true);
                this.AddChild(m_Goto, true);
            }
		}
		return true;
	}

	public override void OnChildComplete(State _state)
	{
		if (NetworkClient.active && !NetworkServer.active)
		{
			return;
		}
		// Arrival at the start point is what makes the state ready.
		if (_state == this.m_Goto)
		{
			this.m_Ready = true;
			if (this.m_Job.m_DefaultAnimTrigger != string.Empty)
			{
				this.m_AIEntity.SetAnimTrigger(m_Job.m_DefaultAnimTriggerHS, false);
			}
			if (this.m_Job.m_CantBeShunted)
			{
				this.m_AIEntity.m_Flags |= EntityFlags.CantBeShunted;
			}
		}
		// After a main or random interaction child ends, the timer restarts at -20. The next
		// random interaction therefore waits at least 20 seconds of ready, childless time.
		if (_state is StateBasicInteraction)
		{
			this.m_Timer = -20f;
		}
	}

	public override bool Update()
	{
		if (NetworkClient.active && !NetworkServer.active)
		{
			return true;
		}
		// Random interactions only start when nothing else runs as a child, the entity has
		// arrived, and the job has a random interactable.
		if (!this.HasChildren() && this.m_Ready && this.m_Job.m_JobRandom != null)
		{
			this.m_Timer += Time.deltaTime;
			if (this.m_Timer > 0f)
			{
				BasicInteractable jobRandom = this.m_Job.m_JobRandom;
				if (jobRandom != null)
				{
					StateBasicInteraction state = new StateBasicInteraction(this.m_Owner, jobRandom, false, MoveType.NONE, null, true, true);
					this.AddChild(state, true);
					state.m_SaveEnabled = false;
				}
				// A new delay is drawn after each trigger, from the same two bounds the
				// constructor used.
				this.m_Timer = UnityEngine.Random.Range(this.m_Job.m_MinMaxTimeForRandomInteractionTrigger[0], this.m_Job.m_MinMaxTimeForRandomInteractionTrigger[1]);
			}
		}
		return true;
	}

	internal void ClientStarted()
	{
		if (NetworkClient.active && !NetworkServer.active)
		{
			return;
		}
		// The main interaction starts only after arrival; before that, the call does nothing.
		if ((this.m_Ready))
		{
			BasicInteractable job = this.m_Job.m_Job;
			if (job != null)
			{
				StateBasicInteraction state = new StateBasicInteraction(this.m_Owner, job, false, MoveType.NONE, null, true, true);
				this.AddChild(state, true);
				// Interaction children are excluded from saving, so a load rebuilds only this
				// state.
				state.m_SaveEnabled = false;
			}
		}
	}

	internal bool IsReady()
	{
		return this.m_Ready;
	}

	public bool ShouldDespawnInsteadOfTeleport()
	{
		return true;
	}

    private float m_Timer;

    public JobAddOn m_Job;
    public BasicInteractable m_Interaction;
    private BasicInteractable.InteractionData m_iData;
    private GoToPoint m_Goto;
    private bool m_Ready;
    public static int ms_Count;

    public class SaveStateDoJob : SaveStatesBase
    {
        public uint m_JobID;
        public Vector3 m_Pos;

        public SaveStateDoJob()
        {
        }		
        public SaveStateDoJob(StateDoJob parent)
        {
            UID uid = parent.m_Job.transform.GetComponent<UID>();
            // A job without a UID leaves both fields at their defaults: ID 0 and a zero position.
            if (uid == null)
            {
                Debug.LogError(parent.m_Job + " job has no uid " + parent.m_Job.gameObject);
                return;
            }
            this.m_JobID = uid.GetID();
            this.m_Pos = parent.m_Job.transform.position;
            Debug.LogError("save job id: " + this.m_JobID + " pos " + this.m_Pos);
        }

        public override State CreateState(AIEntity _aie)
        {
            JobAddOn job = null;
            UID uid = null;
            // A zero position counts as unset. Otherwise the job is first looked up by position,
            // and the saved ID is the fallback.
            if (this.m_Pos != Vector3.zero)
            {
                uid = AIWorld.Get().FindGroupMemberAt(GroupID.JobAddOn, this.m_Pos);
            }
            if (uid == null)
            {
                uid = AIWorld.Get().GetUID(this.m_JobID);
            }
            // Null is returned when neither lookup yields an object carrying a JobAddOn.
            if (uid == null || uid.GetComponent<JobAddOn>() == null)
            {
                Debug.LogError(" Fail to find Job uid " + this.m_JobID);
                return null;
            }
            job = uid.GetComponent<JobAddOn>();

            StateDoJob ret = new StateDoJob(_aie.transform, job);
            return ret;
        }
    }
}
