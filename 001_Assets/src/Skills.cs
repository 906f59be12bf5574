/*
 * Awards an agent XP for moving while trespassing unseen, and handles respawn cost and level-up
 * effects. StartedTresspassing registers the component for logic callbacks. Logic then waits out
 * any witnessed delay, unregisters once the agent stops trespassing, and every 3 seconds samples
 * the position, turning its distance from the mean of the last four samples into XP. Being
 * witnessed, through the AIEntity event hooked in Awake, restarts the wait and resets the
 * stealth-time bonus. XP is added only on the server, and multiplayer level-ups go from the server
 * through the local player.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Collections;

public class Skills : MonoBehaviour, IEffectCanHazSome, ICallback
{
	/// <summary>
	/// The respawn cost when the level reaches m_MaxSkillPoints.
	/// </summary>
	const float m_MaxRespawnCost = 1600f; 

	public const float m_DamageXPMultiplier = 0.575f;
	private List<Vector3> m_TresspassingPositions = new List<Vector3>();
	private int m_MaxTrespassingPositions = 4;
	private float m_TrespassingCallbackTime = 3f;
	private float m_LastTimeSeen = -1000f;
	private float m_StealthMovementXPMultiplierMin = 6.5f;
	private float m_StealthMovementXPMultiplierMax = 9.5f;
	private float m_MinStealthMovement = 1.25f;
	/// <summary>
	/// Seconds that Logic pauses after each witness before XP can accrue again.
	/// </summary>
	private float m_WitnessedTime = 4.5f;
	private float m_TimeInStealthXPMultiplierMaxTime = 200f;
	/// <summary>
	/// The unseen-time bonus grows linearly from 1x to this value over
	/// m_TimeInStealthXPMultiplierMaxTime seconds.
	/// </summary>
	private float m_TimeInStealthXPMultiplier = 1.16f;
	private float m_StealthXPDistanceCap = 6.3f;

	private SkillManager	m_SkillManager;
	private AgentAI.AgentClass	m_AgentClass;
	private float m_WitnessedTimer;
	private float m_TresspassingTimer;
	private float m_TimeInStealthXPMultiplierTimer;
	private AIEntity	m_AIEntity;
	private int 	m_ShowLevelUpFX;
	
	/// <summary>
	/// Unity's overloaded equality makes this true once the component has been destroyed.
	/// </summary>
	public bool IsDestroyed() { return this == null; }
	public bool IsServer { get { return m_AIEntity && m_AIEntity.isServer; } }

	void Awake()
	{
		m_SkillManager = Manager.GetSkillManager();
		m_AIEntity	= GetComponent<AIEntity>();
		m_AgentClass = GetComponent<AgentAI>().GetClass();
		m_AIEntity.OnAddWitness += new AIEntity.OnAddWitnessDelegate(OnAddWitness);
	}

	public void Start()
	{
		AgentAI AI = GetComponent<AgentAI>();
		if(AI == null)
		{
			Debug.LogError("Can not add skills to anything except agents. Make sure the agent has an AgentAI component: " + name);
		}
	}

    public void AddXP(float amount, bool trickleOn = true)
	{
        if (IsServer)
        {
            m_SkillManager.AddXP(m_AgentClass, amount, trickleOn);
        }
	}

	public void StartedTresspassing()
	{
		m_WitnessedTimer = 0f;
		m_TresspassingPositions.Clear();
		CallbackManager.AddLogicCallback(this);
	}

	public void Callback() 
	{

	}
	
	public void Logic() 
	{
		// wait till after they have been spotted
		if(m_WitnessedTimer > 0f)
		{
			m_WitnessedTimer -= Time.deltaTime;
			return; 
		}

		if(!m_AIEntity.IsTrespassing())
		{
			// set these to zero
			m_WitnessedTimer = 0f;
			m_TresspassingTimer = 0f;
			CallbackManager.RemoveLogicCallback(this);
			return;
		}

		m_TimeInStealthXPMultiplierTimer += Time.deltaTime;


		m_TresspassingTimer -= Time.deltaTime;
		if(m_TresspassingTimer <= 0f)
		{
			// Adding the period rather than setting it keeps samples 3 seconds apart even when a
			// frame overshoots.
			m_TresspassingTimer += m_TrespassingCallbackTime;
			m_TresspassingPositions.Add(transform.position);
			if(m_TresspassingPositions.Count > m_MaxTrespassingPositions)
			{
				m_TresspassingPositions.RemoveAt(0);
			}
			
			Vector3 center = Vector3.zero;
			for(int i = 0; i < m_TresspassingPositions.Count; i++)
			{
				center += m_TresspassingPositions[i];
			}

			center /= (float)m_TresspassingPositions.Count;

			// Flattens the height so only horizontal movement counts.
			center.y = transform.position.y;
			float dist = Mathf.Min(m_StealthXPDistanceCap, (center - transform.position).magnitude);

			VelleZo.DrawLineP(center, transform.position, Color.green, DebugLineType.Skills, m_TrespassingCallbackTime);

			// Integer division gives 0 with fewer than four samples, so XP starts only once four
			// are held. For example, at progression 0 with no time bonus, a distance of 2 gives 2
			// × 6.5 − 1.25 = 11.75 XP.
			dist *= m_TresspassingPositions.Count / m_MaxTrespassingPositions;
			dist *= Mathf.Lerp(m_StealthMovementXPMultiplierMin, m_StealthMovementXPMultiplierMax, ProgressionManager.progression);
			dist *= Mathf.Lerp(1f, m_TimeInStealthXPMultiplier, Mathf.Clamp01(m_TimeInStealthXPMultiplierTimer/m_TimeInStealthXPMultiplierMaxTime));
			dist = Mathf.Max(0f, dist - m_MinStealthMovement);
			AddXP(dist);
		}


	}

	public void OnAddWitness(AIEntity _witness)
	{
		m_LastTimeSeen = Time.time;
		m_WitnessedTimer = m_WitnessedTime;
		m_TimeInStealthXPMultiplierTimer = 0f;
	}

	public bool IsStealth()
	{
		// True only while registered for logic, past the witness delay, and neither in combat nor
		// wanted.
		return ((CallbackManager.HasLogicCallback(this) && m_WitnessedTimer <= 0f) && !m_AIEntity.IsInCombat() && !m_AIEntity.IsWanted());
	}

	public bool HasBeenStealthFor(float time)
	{
		return (Time.time - m_LastTimeSeen) >= time;
	}

	public float GetRespawnCost()
	{
		SkillManager.AgentData agentData = (SkillManager.AgentData)m_SkillManager.GetAgentSkillData(m_AgentClass);
		// Cost grows with the square of the level's fraction of m_MaxSkillPoints, reaching 1600 at
		// that fraction 1.
		float progress = Mathf.Pow((float)(agentData.m_CurrentLevel / m_SkillManager.m_MaxSkillPoints), 2f);
		progress *= m_MaxRespawnCost;
		return progress;
	}

	public void LevelUp()
	{
		if(Manager.GetNetworkManager().IsMultiplayerActive())
		{
			if(Manager.GetNetworkManager().IsMultiplayerServer())
			{
				Manager.LocalPlayer.ClientLevelUp(m_AgentClass);
			}
			return;
		}

		DoLevelUp();
	}

	public void DoLevelUp()
	{
		SECTR_AudioSystem.Play(AudioManager.Get().m_LevelUp, transform, Vector3.zero, false);
		// Flags the effect for the next three mask queries.
		m_ShowLevelUpFX = 3;
	}

	public void GetFXIDsMask(ref BitArray mask)
	{
		// Each query sets the LevelUp bit and uses up one count.
		if (m_ShowLevelUpFX > 0)
		{
			mask[(int)EffectManager.EffectID.LevelUp] = true;
			--m_ShowLevelUpFX;
		}
	}
}
