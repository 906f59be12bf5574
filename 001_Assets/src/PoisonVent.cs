/*
 * Runs a poison vent that cycles through charging, telegraphing and venting on a timetable taken
 * from global game time, and poisons every living Health inside its trigger while venting. Start
 * takes the on or off state from the first parent poison network, and SetPoisoned changes it
 * later. Each state or timer change updates the navigation links, trigger, particles, lights and
 * looping gas sound together, and ChangeRBState can switch the lights, particles and sound off.
 * The trigger callbacks keep the list of entities inside, which is emptied on charging and on
 * deactivation.
 */
using System.Collections.Generic;
using UnityEngine;

public class PoisonVent : MonoBehaviour, PoisonNetwork.IPoisonNetwork, IRenderBubble
{
	private enum VentState
	{
		active,
		inactive,
		broken
	}

	private enum VentTimerState
	{
		charging,
		venting,
		telegraphing
	}

	public BoxCollider m_Trigger;

	public ParticleSystem[] m_PoisonParticles;

	public float m_ChargeTime = 9f;

	public float m_VentTime = 8f;

	/// <summary>
	/// Fixed at 3 seconds and not set in the inspector; it is part of the cycle length in
	/// GetDesiredVentTimerState.
	/// </summary>
	private float m_TelegraphTime = 3f;

	public Light m_Light;

	private float m_InitialLightIntensity;

	private float m_SinOffsetTimer1;

	private float m_SinOffsetTimer2;

	public bool m_ConstantVenting;

	public Light[] m_TelegraphLights;

	public ParticleSystem[] m_TelegraphParticles;

	/// <summary>
	/// The share of a full cycle by which this vent's timetable is moved, so vents with different
	/// offsets vent at different times.
	/// </summary>
	[Range(0f, 1f)]
	public float m_VentOffset;

	private ModifierData5L m_ModData = new ModifierData5L();

	private ulong m_ModID;

	public OffMeshLink[] m_OffMeshLinks;

	private bool m_IsActive = true;

	/// <summary>
	/// Set only through ChangeRBState; while false, lights, particles and sound stay off, but the
	/// timer keeps running.
	/// </summary>
	private bool m_RBEnabled = true;

	/// <summary>
	/// The effect flag from the last UpdateFX call, so the gas loop sound only starts or stops when
	/// the flag changes.
	/// </summary>
	private bool m_Prev;

	public SECTR_AudioCue m_VentGasLoopSfx;

	[HideInInspector]
	public SECTR_AudioCueInstance m_VentSFXLoop;

	private List<Health> m_EntitiesInMe = new List<Health>();

	private VentState m_State;

	private VentTimerState m_VentTimerState;

	public void ChangeRBState(bool _enabled)
	{
		if (m_RBEnabled != _enabled)
		{
			m_RBEnabled = _enabled;
			UpdateTelegraphFX();
			UpdateFX(true);
			UpdateLightStates();
		}
	}

	public void ChangeFogState(bool _enabled)
	{
	}

	private void Awake()
	{
		m_ModData.m_Ammount = 1f;
		m_ModData.m_TimeOut = 3f;
		m_ModData.m_Type = ModifierType.Poison;
		m_ModID = GetComponent<UID>().GetID();
		m_InitialLightIntensity = m_Light.intensity;
		// Random starting phases, so nearby vents do not pulse in step.
		m_SinOffsetTimer1 = UnityEngine.Random.value * 100f;
		m_SinOffsetTimer2 = UnityEngine.Random.value * 100f;
		for (int i = 0; i < m_TelegraphLights.Length; i++)
		{
			m_TelegraphLights[i].intensity = 0f;
		}
		// Replaces the inspector array with every child link, inactive ones included.
		m_OffMeshLinks = GetComponentsInChildren<OffMeshLink>(true);
	}

	private void Start()
	{
		NetworkedNode component = GetComponent<NetworkedNode>();
		// Only the first parent network decides. With no NetworkedNode, no parents or no
		// PoisonNetwork there, m_State keeps its default, active.
		if (component != null && component.m_Parents != null && component.m_Parents.Count > 0)
		{
			NetworkedNode networkedNode = component.m_Parents[0];
			PoisonNetwork component2 = networkedNode.GetComponent<PoisonNetwork>();
			if (component2 != null)
			{
				VentState state;
				if (component2.CheckParentsForWorkingState())
				{
					state = VentState.active;
				}
				else
				{
					state = VentState.inactive;
				}
				SetState(state, false);
			}
		}
		// Starts the timer in telegraphing without sound; Update then moves it to whatever state
		// the clock asks for.
		if (m_State == VentState.active)
		{
			SetTimerState(VentTimerState.telegraphing, false);
		}
	}

	/// <summary>
	/// A cycle lasts charge + telegraph + vent, 20 s with the defaults. Game time is moved back by
	/// offset × cycle, wrapped, and split into parts: with offset 0.5 (10 s) at game time 25, 15
	/// mod 20 = 15 is past charging (0–9) and telegraphing (9–12), so the result is venting, 3 s
	/// in. A negative remainder counts as charging, and m_ConstantVenting makes every time count as
	/// venting.
	/// </summary>
	private VentTimerState GetDesiredVentTimerState(out float timeIntoCurrentTimerState)
	{
		float num = m_ChargeTime + m_TelegraphTime + m_VentTime;
		float num2 = num * m_VentOffset;
		float num3 = Manager.GameTime;
		num3 -= num2;
		num3 %= num;
		if (!m_ConstantVenting && num3 < m_ChargeTime)
		{
			timeIntoCurrentTimerState = num3;
			return VentTimerState.charging;
		}
		num3 -= m_ChargeTime;
		if (!m_ConstantVenting && num3 < m_TelegraphTime)
		{
			timeIntoCurrentTimerState = num3;
			return VentTimerState.telegraphing;
		}
		num3 -= m_TelegraphTime;
		timeIntoCurrentTimerState = num3;
		return VentTimerState.venting;
	}

	private void FadeInTelegraphLights()
	{
		// Intensity goes up by deltaTime per frame until it reaches 1, so a fade-in takes about a
		// second.
		for (int i = 0; i < m_TelegraphLights.Length; i++)
		{
			if (!(m_TelegraphLights[i].intensity >= 1f))
			{
				m_TelegraphLights[i].intensity += Time.deltaTime;
			}
		}
	}

	private void FadeOutTelegraphLights()
	{
		for (int i = 0; i < m_TelegraphLights.Length; i++)
		{
			if (!(m_TelegraphLights[i].intensity <= 0f))
			{
				m_TelegraphLights[i].intensity -= Time.deltaTime;
			}
		}
	}

	private void FadeOutMainLight()
	{
		m_Light.intensity = Mathf.Max(0f, m_Light.intensity - Time.deltaTime);
	}

	private void Update()
	{
		// An inactive or broken vent fades its lights but still follows the clock, so after it is
		// switched back on it stays in step with its timetable.
		if (m_State != VentState.active)
		{
			FadeOutTelegraphLights();
			FadeOutMainLight();
		}
		float timeIntoCurrentTimerState = 0f;
		VentTimerState desiredVentTimerState = GetDesiredVentTimerState(out timeIntoCurrentTimerState);
		if (desiredVentTimerState != m_VentTimerState)
		{
			SetTimerState(desiredVentTimerState, true);
		}
		// Telegraph lights fade in only while an active, timed vent is telegraphing; in every
		// other case they fade out.
		if (m_VentTimerState == VentTimerState.telegraphing && m_State == VentState.active && !m_ConstantVenting)
		{
			FadeInTelegraphLights();
		}
		else
		{
			FadeOutTelegraphLights();
		}
		if (m_State == VentState.active)
		{
			PulseLights();
			ApplyPoison();
		}
	}

	/// <summary>
	/// Two sine waves at rates 7 and 3 average to a flicker between -1 and 1, which moves the cap
	/// around the initial intensity. Intensity rises by 2 per second while venting and falls by 2
	/// per second otherwise, and stays between 0 and that cap.
	/// </summary>
	private void PulseLights()
	{
		m_SinOffsetTimer1 += Time.deltaTime * 7f;
		m_SinOffsetTimer2 += Time.deltaTime * 3f;
		float num = (Mathf.Sin(m_SinOffsetTimer1) + Mathf.Sin(m_SinOffsetTimer2)) * 0.5f;
		float num2 = Time.deltaTime * 2f * (float)((m_VentTimerState != VentTimerState.venting) ? (-1) : 1);
		m_Light.intensity = Mathf.Clamp(m_Light.intensity + num2, 0f, m_InitialLightIntensity + num);
	}

	private void ApplyPoison()
	{
		// Dead or destroyed entries are dropped in place with i stepped back; each living entry
		// gets the poison modifier again on every frame, with this vent's UID as its ID.
		for (int i = 0; i < m_EntitiesInMe.Count; i++)
		{
			if (m_EntitiesInMe[i] == null || !m_EntitiesInMe[i].is_alive)
			{
				m_EntitiesInMe.RemoveAt(i);
				i--;
			}
			else
			{
				AddMod(m_EntitiesInMe[i]);
			}
		}
	}

	private void SetNavigationLinksAccessible(bool _enabled)
	{
		// Links get area 0 when they can be used and area 9 when they can't; active vents block
		// them, and inactive or broken vents free them.
		int area = 0;
		if (!_enabled)
		{
			area = 9;
		}
		for (int i = 0; i < m_OffMeshLinks.Length; i++)
		{
			if (m_OffMeshLinks[i] != null)
			{
				m_OffMeshLinks[i].area = area;
			}
			else
			{
				Debug.LogError(" null navmesh link in " + Utils.fullname(base.transform), base.transform.gameObject);
			}
		}
	}

	private void SetState(VentState s, bool _sound)
	{
		// Going active reapplies the current timer state so the trigger and effects match it;
		// going inactive or broken frees the links and forgets who is inside. Effects and lights
		// are updated in every case.
		m_State = s;
		if (m_State == VentState.active)
		{
			SetNavigationLinksAccessible(false);
			SetTimerState(m_VentTimerState, _sound);
		}
		else if (m_State == VentState.inactive)
		{
			SetNavigationLinksAccessible(true);
			m_EntitiesInMe.Clear();
		}
		else if (m_State == VentState.broken)
		{
			SetNavigationLinksAccessible(true);
			m_EntitiesInMe.Clear();
		}
		UpdateTelegraphFX();
		UpdateFX(_sound);
		UpdateLightStates();
	}

	private void UpdateLightStates()
	{
		bool flag = m_RBEnabled && m_State == VentState.active;
		m_Light.enabled = flag;
		for (int i = 0; i < m_TelegraphLights.Length; i++)
		{
			m_TelegraphLights[i].enabled = flag;
		}
	}

	private void SetTimerState(VentTimerState s, bool _sound)
	{
		// The gas loop stops when the timer leaves venting. On an active vent, charging empties
		// the entity list and the trigger is on only while venting; on any other vent the trigger
		// is left as it is.
		if (m_VentTimerState == VentTimerState.venting && s != VentTimerState.venting && m_VentSFXLoop.Active)
		{
			m_VentSFXLoop.Stop(false);
		}
		m_VentTimerState = s;
		if (m_State == VentState.active)
		{
			if (m_VentTimerState == VentTimerState.charging)
			{
				m_EntitiesInMe.Clear();
			}
			m_Trigger.enabled = m_VentTimerState == VentTimerState.venting;
		}
		UpdateTelegraphFX();
		UpdateFX(_sound);
	}

	private void UpdateTelegraphFX()
	{
		// Telegraph particles start only when the vent is poisoned, visible and telegraphing on a
		// timed cycle, and stop otherwise; the telegraph sound is skipped during pool
		// preallocation or loading.
		bool flag = m_IsActive && m_RBEnabled && m_VentTimerState == VentTimerState.telegraphing && !m_ConstantVenting;
		for (int i = 0; i < m_TelegraphParticles.Length; i++)
		{
			if (flag && !m_TelegraphParticles[i].isPlaying)
			{
				if (!TrashMan.m_PreAllocating && Manager.GetInputControl().m_ProcessLoading == 0)
				{
					SECTR_AudioSystem.Play(AudioManager.Get().m_TelegraphGas, base.transform, Vector3.zero, false);
				}
				m_TelegraphParticles[i].gameObject.SetActive(true);
				m_TelegraphParticles[i].Play();
			}
			else if (!flag && m_TelegraphParticles[i].isPlaying)
			{
				m_TelegraphParticles[i].Stop();
			}
		}
	}

	private void UpdateFX(bool _sound)
	{
		// Particles are set on every call, but the loop sound only changes when the flag differs
		// from m_Prev, and it only starts if _sound is true, nothing is loading and no loop is
		// already playing.
		bool flag = m_IsActive && m_RBEnabled && (m_VentTimerState == VentTimerState.venting || m_ConstantVenting);
		SetPoisonParticles(flag);
		if (flag != m_Prev)
		{
			m_Prev = flag;
			if (flag)
			{
				if (!TrashMan.m_PreAllocating && Manager.GetInputControl().m_ProcessLoading == 0 && _sound && !m_VentSFXLoop.Active)
				{
					m_VentSFXLoop = SECTR_AudioSystem.Play(m_VentGasLoopSfx, base.transform, Vector3.zero, true);
				}
			}
			else
			{
				m_VentSFXLoop.Stop(false);
			}
		}
	}

	private void SetPoisonParticles(bool on)
	{
		for (int i = 0; i < m_PoisonParticles.Length; i++)
		{
			if (on)
			{
				m_PoisonParticles[i].gameObject.SetActive(true);
				m_PoisonParticles[i].Play();
			}
			else
			{
				m_PoisonParticles[i].Stop();
			}
		}
	}

	private void AddMod(Health h)
	{
		// A Health without Modifiers is skipped entirely, including the Poisoned call.
		if (h.GetComponent<Modifiers>() != null)
		{
			h.GetComponent<Modifiers>().AddModifier(m_ModData, m_ModID);
			h.Poisoned();
		}
	}

	public void OnTriggerEnterCallback(Collider other)
	{
		Health component = other.GetComponent<Health>();
		// Duplicates are ignored, so each Health is poisoned once per frame.
		if (component != null && !m_EntitiesInMe.Contains(component))
		{
			m_EntitiesInMe.Add(component);
		}
	}

	public void OnTriggerExitCallback(Collider other)
	{
		if (other == null || other.transform == null || m_EntitiesInMe == null)
		{
			VelleZo.LogErrorSQL(Utils.fullname(base.transform) + " Poison vent null collider or entity in me list " + other + " list " + m_EntitiesInMe, null);
			return;
		}
		// Walks backwards so RemoveAt needs no index fix, dropping destroyed entries on the way
		// and stopping at the first match.
		for (int num = m_EntitiesInMe.Count - 1; num >= 0; num--)
		{
			if (m_EntitiesInMe[num] == null)
			{
				m_EntitiesInMe.RemoveAt(num);
			}
			else if (other.transform == m_EntitiesInMe[num].transform)
			{
				m_EntitiesInMe.RemoveAt(num);
				break;
			}
		}
	}

	/// <summary>
	/// Called by the poison network. m_IsActive also controls the telegraph and vent effects, and
	/// this method only ever makes the vent active or inactive, never broken.
	/// </summary>
	public void SetPoisoned(bool val, bool _sound)
	{
		m_IsActive = val;
		VentState state;
		if (m_IsActive)
		{
			state = VentState.active;
		}
		else
		{
			state = VentState.inactive;
		}
		SetState(state, _sound);
	}
}
