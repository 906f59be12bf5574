/*
 * Drives a thrown grenade-like object through a scripted arc from its start point to its target,
 * then counts down a fuse with a flashing light and countdown sounds before it detonates.
 * Detonation takes one of four modes: a damaging explosion, smoke, silence, or a distraction.
 * Throw stores the flight path and registers the object with the AI world. Update then advances
 * the timer, moves the object along the arc, and calls Explode when the timer reaches zero. For
 * non-explosive modes it also resends an AI message every second until m_DestroyDelay runs out. A
 * static list of silent volumes, filled by silence grenades, muffles later explosions and blocks
 * their destruction registration.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Projectile : MonoBehaviour
{

	public delegate void OnExplodeDelegate();
	/// <summary>
	/// Raised at the end of Explode, which runs at most once per throw.
	/// </summary>
	public event OnExplodeDelegate OnExplode;

	public int m_ProjectileItemIndex;
	public Transform m_GlowingBit;
	public Light m_Light;
	public Transform m_TrailFx;
	public Transform m_ExplosionFX;

	public float m_ExplosionRadius;
	public float m_SmokeRadius;
	public float m_SmokeTime;
	/// <summary>
	/// Seconds the smoke line-of-sight blocker takes to grow from almost zero to m_SmokeRadius.
	/// </summary>
	public float m_SmokeTimeToExpandToMax = 1.0f;

	public float m_SilenceRadius;
	public float m_SilenceTime;

	/// <summary>
	/// FuseTime() takes the larger of this and m_ThrowTime, so the fuse lasts at least as long as
	/// the flight.
	/// </summary>
	public float m_FuseTime = 2f;
	private float m_Timer;
	private float m_FlashTime;

	/// <summary>
	/// Each flash lowers the next flash threshold to this fraction of the current timer, so flashes
	/// speed up. With a 2 s fuse they come at 1.7, then about 1.445, then about 1.23.
	/// </summary>
	private float m_FlashPercentage = 0.85f;

	public float m_Damage = 1.0f;
	public float m_EMP;

	private Transform m_Owner;	//the soldier who threw this

	public bool m_AllowMove = true;
	[Tooltip("If this is true the grenade will make no sound.")]
	public bool m_IsSilent = false;

	private Vector3 m_StartPos;
	private Vector3 m_EndPos;
	private Vector3 m_PrevPos;
	private bool m_HasExploded;
	private UID m_UID;
	private AIWorld m_AIWorld;
	/// <summary>
	/// Countdown to the next periodic AI message after a smoke, silence or distraction detonation.
	/// While it is zero or below, no periodic messages are sent.
	/// </summary>
	private float m_ReSmokeMessage;

	public bool m_RegisterDestruction = true;
	public float m_Suppression = 10.0f;
	public float m_Knockback = 10f;

	public SphereCollider m_LOSBlocker;

	private Transform m_Particle;
	[HideInInspector]
	public float m_DestroyDelay = 1f;
	private bool m_Destroyed = false;

	/// <summary>
	/// Throw rescales both values by distance. At 10 units the time becomes 0.07*10 = 0.7 s and the
	/// height becomes 0.6*10*0.5 = 3.
	/// </summary>
	private float m_ThrowTime = 0.07f;
	private float m_ThrowHeight = 0.6f;
	private readonly float m_BaseThrowTime = 0.07f;
	private readonly float m_BaseThrowHeight = 0.6f;
	private SECTR_AudioCueInstance m_CueInstanceBlock;

	/// <summary>
	/// Shared by every projectile. Entries expire by level time and are pruned on add and on
	/// lookup.
	/// </summary>
	private static List<SilentVolume> m_SilentVolumes = new List<SilentVolume>();
	
	int m_BroadcastIDFx_ExplosionSmall = -1;
	
	class SilentVolume
	{
		public Vector3 m_Pos;
		public float m_Radius;
		public float m_Time;

		public SilentVolume( Vector3 _pos, float _radius, float _time )
		{
			m_Pos = _pos;
			m_Radius = _radius;
			// Stores an absolute expiry time, not a duration.
			m_Time = Time.timeSinceLevelLoad + _time;
		}
	}

	static void PurgeSilentVolumes()
	{
		// Walks backwards so RemoveAt does not skip the entry that shifts into the freed slot.
		for( int i = m_SilentVolumes.Count-1; i >= 0; --i )
		{
			if( m_SilentVolumes[i].m_Time < Time.timeSinceLevelLoad )
			{
				m_SilentVolumes.RemoveAt(i);
			}
		}
	}

	static void AddSilentVolume( Vector3 _pos, float _radius, float _time )
	{
		PurgeSilentVolumes();
		
		m_SilentVolumes.Add( new SilentVolume(_pos,_radius,_time) );
	}
	/// <summary>
	/// Drops expired volumes while scanning. Returns true if the point lies strictly inside the
	/// radius of any live volume.
	/// </summary>
	public static bool InSilentVolume( Vector3 _pos )
	{
		for( int i = m_SilentVolumes.Count-1; i >= 0; --i )
		{
			if( m_SilentVolumes[i].m_Time < Time.timeSinceLevelLoad )
			{
				m_SilentVolumes.RemoveAt(i);
				continue;
			}
			SilentVolume volume = m_SilentVolumes[i];
			float mag = (volume.m_Pos-_pos).magnitude;
			if( mag < volume.m_Radius )
			{
				return true;
			}
		}

		return false;
	}

	private void OnEnable()
	{
		// Clearing the flag and restoring renderers hidden by a previous detonation lets a
		// re-enabled object be thrown and seen again.
		m_HasBeenThrown	= false;
		EnableMeshRenderers();
	}

	private void Start() 
	{
		// The timer counts down from FuseTime(), so it uses whatever m_ThrowTime holds when Start
		// runs.
		m_Timer = FuseTime();
		m_FlashTime = FuseTime() * m_FlashPercentage;
		
		Transform trailFx = (Transform)Transform.Instantiate(m_TrailFx);
		// The trail instance follows this transform during flight.
		trailFx.GetComponent<TrailArc>().SetTarget(transform);

		m_BroadcastIDFx_ExplosionSmall = ValueBroadcaster.GetIDIndex("_Fx_ExplosionSmall");
	}

	private void DisableMeshRenderers()
	{
		// Includes inactive children. Only renderers that were enabled are recorded, so
		// EnableMeshRenderers turns back on exactly those; the glowing bit is left alone.
		MeshRenderer[] renderers = transform.GetComponentsInChildren<MeshRenderer>(true);
		m_DisabledRenderer = new List<MeshRenderer>();
		foreach(MeshRenderer render in renderers)
		{
			if(render.enabled && render.transform != m_GlowingBit)
			{
				render.enabled = false;
				m_DisabledRenderer.Add(render);
			}
		}
	}

	private void EnableMeshRenderers()
	{
		if(m_DisabledRenderer != null)
		{
			foreach(MeshRenderer render in m_DisabledRenderer)
			{
				if(!render.enabled)
				{
					render.enabled = true;
				}
			}
		}
	}

	private List<MeshRenderer>	m_DisabledRenderer;
	private bool m_HasBeenThrown;
	/// <summary>
	/// A second call is ignored until OnEnable clears m_HasBeenThrown. The owner must carry a UID
	/// component, because its group is read for this object's UID.
	/// </summary>
	public void Throw(Transform owner, Vector3 targetPosition, Vector3 startPosition)
	{
		if(m_HasBeenThrown)
		{
			return;
		}
		m_HasBeenThrown = true;

		m_Owner     = owner;

		if(m_ExplosionRadius > 0)
		{
			// Enemies are warned at throw time only for explosive grenades, and again when the
			// fuse crosses 0.5 s in Update.
			AIWorld.Get().AddMessage(Message.CreateMessage(EventMessageType.ACTION_GRENADE_INCOMING, owner, targetPosition, 5.0f, ActionPriority.MsgMax, Message.AllGroups, false));
		}
		
		m_UID = UID.AttachUID(this.transform, m_Owner.GetComponent<UID>().m_Group);
		m_AIWorld = AIWorld.Get();
		m_PrevPos = transform.position;
		m_StartPos = transform.position = startPosition;
		// Moves this object's AI world entry from its previous position to the launch point.
		m_AIWorld.MoveAITo(m_UID, m_PrevPos, startPosition);
		m_PrevPos = m_StartPos;
		m_EndPos = targetPosition;
		m_ThrowTime = m_BaseThrowTime * (m_StartPos - m_EndPos).magnitude;
		m_ThrowHeight = m_BaseThrowHeight * (m_StartPos - m_EndPos).magnitude * 0.5f;
		m_HasExploded = false;

		if(m_SmokeRadius > 0 || m_ExplosionRadius > 0)
		{
			AIWorld.Get().AddMessage(Message.CreateMessage(EventMessageType.THROW_SOMETHING, owner, owner.transform.position, AIWorld.ms_StandardEnemyVisionRange, 0.6f, Message.AllGroups, true));
		}

		// Physics is turned off because Update positions the object directly.
		GetComponent<Rigidbody>().isKinematic = true;
		GetComponent<Rigidbody>().useGravity = false;
		GetComponent<Collider>().enabled = false;
	}
	public void Throw(Transform owner, Transform target, Vector3 startPos)
	{
		Throw(owner, target.position, startPos);
	}

	private float FuseTime()
	{
		return Mathf.Max(m_ThrowTime, m_FuseTime);
	}
	
	/// <summary>
	/// Each time the timer drops below m_FlashTime, the light and glowing bit toggle. A countdown
	/// sound then plays only once flight time has passed; it is picked in the order explosion,
	/// smoke, silence, then distraction.
	/// </summary>
	private void DoFlashingLogic()
	{
		if(m_Timer <= m_FlashTime)
		{
			m_FlashTime = m_Timer * m_FlashPercentage;

			bool activeState = !m_Light.gameObject.activeSelf;
			m_Light.gameObject.SetActive(activeState);
			m_GlowingBit.gameObject.SetActive(activeState);
			if(FuseTime() - m_Timer > m_ThrowTime)
			{
				if(m_ExplosionRadius > 0 && m_ExplosionFX != null)
				{
					SECTR_AudioSystem.Play(AudioManager.Get().m_GrenadeCountDownExplosion, transform, Vector3.zero );
				}
				
				else if(m_SmokeRadius > 0)
				{
					SECTR_AudioSystem.Play(AudioManager.Get().m_GrenadeCountDownSmoke, transform, Vector3.zero );
				}
				
				else if(m_SilenceRadius > 0)
				{
					SECTR_AudioSystem.Play(AudioManager.Get().m_GrenadeCountDownSilencer, transform, Vector3.zero );
				}
			
				else
				{
					SECTR_AudioSystem.Play(AudioManager.Get().m_GrenadeCountDownDistraction, transform, Vector3.zero );
				}
			}
		}
	}

	private void StopEmitting()
	{
		if(m_Particle != null)
		{
			List<ParticleSystem> particleSystems = new List<ParticleSystem>();
			
			// Only looping systems have emission turned off, so one-shot effects finish playing.
			ParticleSystem[] particles = m_Particle.GetComponentsInChildren<ParticleSystem>(true);
			foreach(var particle in particles)
			{
				particleSystems.Add(particle);
			}

			for(int i = 0; i < particleSystems.Count; ++i)
			{
				if(particleSystems[i].loop)
				{
					particleSystems[i].enableEmission = false;
				}
			}
		}
	}

	private IEnumerator DestroyIn(float _time)
	{
		yield return new WaitForSeconds(_time);
		// Runs after the delay passed in, so spawned particles get time to fade before removal.
		Manager.Destroy(gameObject);

		if(m_Particle != null)
		{
			Destroy(m_Particle.gameObject);
		}
	}

	private void Update() 
	{	
		if(m_Destroyed)
		{
			return;
		}

		if(!m_HasExploded) 
		{
			// Fires on the single frame where the timer crosses 0.5 s. For example, a timer of
			// 0.52 with deltaTime 0.03 drops to 0.49, which sends the warning once.
			if(m_Timer > 0.5f && (m_Timer - Time.deltaTime) <= 0.5f && m_ExplosionRadius > 0)
			{
				AIWorld.Get().AddMessage(Message.CreateMessage(EventMessageType.ACTION_GRENADE_INCOMING, m_Owner, transform.position, 5.0f, ActionPriority.MsgMax, Message.AllGroups, true));
			}

			m_Timer -= Time.deltaTime;
		
			DoFlashingLogic();
			
			if(DebugOptions.ms_DebugEnabled)
			{
				DEBUG_text.SetText(transform, "Fuse: " + m_Timer);
			}
			
			
			if(m_AllowMove)
			{
				if(FuseTime() > 0.0f)
				{
					// Fraction of the flight completed: elapsed fuse time divided by throw time,
					// clamped to 0..1.
					float percent = Mathf.Clamp01((FuseTime() - m_Timer)/m_ThrowTime);
					// The height curve is about 0.009 at percent 0 and 1, where the cosine
					// argument is 108° and 252°. It peaks at 0.7 at percent 0.5, where the cosine
					// of 180° is -1. The peak is therefore about 0.7*m_ThrowHeight above the
					// straight line.
					float mult = (1.0f - Mathf.Cos(((percent * 0.4f)+0.3f) * Mathf.PI * 2.0f)) - 1.3f;
					transform.position = Vector3.Lerp(m_StartPos, m_EndPos, percent) + new Vector3(0, mult * m_ThrowHeight, 0);
				}

				if(m_AIWorld != null && FuseTime() > 0.0f)
					m_AIWorld.MoveAIFrom(m_UID, m_PrevPos);
				
				m_PrevPos = transform.position;
			}
			
			if(m_Timer <= 0.0f && !m_HasExploded)
			{
				Explode();
			}
		}
		else if((m_DestroyDelay -= Time.deltaTime) < 0f) 
		{
			m_UID.RemoveFromWorld();

			StopEmitting();
			StartCoroutine(DestroyIn(15f));
			m_Destroyed = true;
		}

		// m_ReSmokeMessage is set above zero only by smoke, silence and distraction detonations,
		// so explosions never enter this block.
		if(!m_Destroyed && m_ReSmokeMessage > 0f)
		{
			m_ReSmokeMessage -= Time.deltaTime;
			// The blocker grows only during the first m_SmokeTimeToExpandToMax seconds. With
			// m_SmokeTime 10 and expand time 1, a delay of 9.5 gives percent 0.5, which is half
			// the radius.
			if(m_LOSBlocker != null && m_DestroyDelay > (m_SmokeTime-m_SmokeTimeToExpandToMax))
			{
				float percent = (m_SmokeTime-m_DestroyDelay)/m_SmokeTimeToExpandToMax;
				if(percent > 1f)
				{
					percent = 1f;
				}
				m_LOSBlocker.radius = (percent*m_SmokeRadius);
			}
			
			if(m_ReSmokeMessage <= 0f)
			{
				if(m_SilenceRadius > 0f)
				{
					AIWorld.Get().AddMessage(Message.CreateMessage(EventMessageType.ACTION_DEAF_AND_SILENT, transform, transform.position, m_SilenceRadius, ActionPriority.MsgMax, Message.AllGroups, false));
				}
				else if(m_SmokeRadius > 0f)
				{
					AIWorld.Get().AddMessage(Message.CreateMessage(EventMessageType.ACTION_IN_SMOKE, transform, transform.position, m_SmokeRadius + 5.0f, ActionPriority.MsgMax, Message.AllGroups, false));
				}
				else
				{
					Vector3 floorPos = transform.position;
					
					AIEntity.GetFloorPosRayCast(ref floorPos, 5.0f);
					AIWorld.Get().AddMessage(Message.CreateMessage(EventMessageType.SUSPICIOUS_DISTRACTION, transform, floorPos, AIWorld.ms_StandardEnemyHearingRange, 0.6f, Message.AllGroups, false));
					SECTR_AudioSystem.Play(AudioManager.Get().m_GrenadeCountDownDistraction, transform, Vector3.zero);
				}

				// Resets to 1 s, so the message repeats every second until destruction.
				m_ReSmokeMessage = 1f;
			}
		}
	}

	public void ForceExplode()
	{
		Explode();
	}

	private void Explode()
	{
		// The guard makes ForceExplode do nothing after the fuse has already fired.
		if(!m_HasExploded)
		{
			DisableMeshRenderers();

			m_Light.gameObject.SetActive(false);
			SuspicionBubbleCreator.DoSuspicionBubble(transform);

			// Detonations inside a live silent volume are not registered as destruction.
			if(m_RegisterDestruction && !InSilentVolume(transform.position)) 
			{
				SquadManager.RegisterDestruction(0.45f, transform.position, 0.33f);
			}

			m_HasExploded = true;

			// The damage branch needs both a radius and an FX prefab. With a radius but no FX, the
			// code falls through to the smoke, silence or distraction checks.
			if(m_ExplosionRadius > 0 && m_ExplosionFX != null)
			{
				ValueBroadcaster._Broadcast(m_BroadcastIDFx_ExplosionSmall, true);

				TrashMan.spawn(m_ExplosionFX, transform.position, Quaternion.identity);

				Vector3 floorPos = transform.position;
				
				AIEntity.GetFloorPosRayCast(ref floorPos, 5.0f);
				CreateExplosionSoundMessage(floorPos);

				float damage = m_Damage;
				// Owner Modifiers scale the damage. For example, a multiplier of 1.5 turns
				// m_Damage 1 into 1.5.
				Modifiers modifiers = m_Owner.GetComponent<Modifiers>();
				if(modifiers != null)
				{
					damage *= modifiers.GetModifier(ModifierType.ExplosiveDamageMultiplier);
				}

				AIWorld.ShockWaveDamage(transform.position, m_Owner, damage, m_Suppression, m_Knockback, m_EMP, m_ExplosionRadius, 407742, true, WeaponAmmoType.explosive);
			}
			else if(m_SmokeRadius > 0)
			{
				m_Particle = TrashMan.spawn(m_ExplosionFX, transform.position, Quaternion.identity);
				
				m_DestroyDelay = m_SmokeTime;
				m_ReSmokeMessage = 1f;

				if(m_LOSBlocker != null)
				{
					// The blocker starts almost zero and Update grows it toward m_SmokeRadius.
					m_LOSBlocker.radius = 0.01f;
					m_LOSBlocker.gameObject.SetActive(true);
				}
			}
			else if(m_SilenceRadius > 0)
			{
				m_Particle = TrashMan.spawn(m_ExplosionFX, transform.position, Quaternion.identity);
				
				m_DestroyDelay = m_SilenceTime;
				m_ReSmokeMessage = 1f;

				AIWorld.Get().AddMessage(Message.CreateMessage(EventMessageType.ACTION_DEAF_AND_SILENT, transform, transform.position, m_SilenceRadius, ActionPriority.MsgMax, Message.AllGroups, false));
				
				SECTR_AudioSystem.Play(AudioManager.Get().m_GrenadeSonic, transform, Vector3.zero);
				
				// The silent volume outlasts the silence effect by 8 seconds.
				AddSilentVolume(transform.position, m_SilenceRadius, m_SilenceTime+8.0f);
			}
			else
			{
				// Distraction mode reuses m_SmokeTime as the length of its periodic messages.
				m_DestroyDelay = m_SmokeTime;
				m_ReSmokeMessage = 1f;
				
				Vector3 floorPos = transform.position;
				
				AIEntity.GetFloorPosRayCast(ref floorPos, 5.0f);
				
				if(m_ExplosionFX != null)
				{
					m_Particle = TrashMan.spawn(m_ExplosionFX, transform.position, Quaternion.identity);
				}
								
				AIWorld.Get().AddMessage(Message.CreateMessage(EventMessageType.SUSPICIOUS_DISTRACTION, transform, floorPos, AIWorld.ms_StandardEnemyHearingRange, 0.6f, Message.AllGroups, false));
			}

			if(OnExplode != null)
			{
				OnExplode();
			}
		}
	}

	private void CreateExplosionSoundMessage(Vector3 floorPos)
	{
		// The final flag is true when the grenade is silent or the floor point is inside a silent
		// volume.
		AIWorld.Get().AddMessage(Message.CreateMessage(EventMessageType.EXPLOSION, transform, floorPos, AIWorld.ms_StandardEnemyHearingRange, 0.6f, Message.AllGroups, m_IsSilent || InSilentVolume(floorPos)));
	}

	private void OnDrawGizmosSelected()
	{
		if(m_ExplosionRadius > 0)
		{
			Gizmos.color = Color.red;
			VelleZo.DrawGizmoCircle(transform.position, m_ExplosionRadius);
		}
		if(m_SilenceRadius > 0)
		{
			Gizmos.color = Color.cyan;
			VelleZo.DrawGizmoCircle(transform.position, m_SilenceRadius);
		}
		if(m_SmokeRadius > 0)
		{
			Gizmos.color = Color.white;
			VelleZo.DrawGizmoCircle(transform.position, m_SmokeRadius);
		}
	}
}
