/*
 * Moves an AI entity down a zipwire as an upper-body state that skips lower states. The
 * constructor plays start audio, parents an attach object to the wire and decides whether this
 * ride fails; on the server it also broadcasts the state. Update waits a 0.3-second mount, then
 * advances normalized progress along the wire each frame until the far end. On a failed ride it
 * instead detaches early and simulates a ballistic fall onto the fall-off destination, applying
 * damage on landing. DoPop undoes the attach object, audio, flags, input lock and civilian
 * counter.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

public class StateZipwire : State {
	public StateZipwire(Transform _owner, zipwire _zip, bool getWeaponOut, bool _forceFall = false, bool _network = true) : base(_owner, true)
	{
        m_SkipLowerStates = true;
		m_Layer = StateLayer.UPPERBODY;
		m_Mounting = true;
		m_GetWeaponOut = getWeaponOut;
		m_ZipWire = _zip;
		m_Along = 0.0f;
		m_Speed = 0.0f;
		// Straight-line distance between the wire ends; Update divides travelled distance by it to
		// turn speed into 0-to-1 progress in m_Along.
		m_Length = (_zip.m_Top.position-_zip.m_Bottom.position).magnitude;
		if (m_AIEntity.m_Wardrobe != null) {
			if (m_AIEntity.m_Wardrobe.m_Sex == WardrobeManager.Sex.Male) {
				SECTR_AudioSystem.Play(AudioManager.Get().m_ZipGruntMale, m_Owner.position, false);
			} else {
				SECTR_AudioSystem.Play(AudioManager.Get().m_ZipGrunFemale, m_Owner.position, false);
			}
		}
		// This counter is static and shared by every zipwire state, so consecutive rides alternate
		// between the two start cues; both cues skip their first 0.1 seconds.
		zipStart++;
		if ((zipStart & 1) == 1) {
			SECTR_AudioCueInstance instance = SECTR_AudioSystem.Play(AudioManager.Get().m_ZipStart, m_Owner.position, false);
			instance.TimeSeconds = 0.1f;
		} else {
			SECTR_AudioCueInstance instance = SECTR_AudioSystem.Play(AudioManager.Get().m_ZipStartAlt, m_Owner.position, false);
			instance.TimeSeconds = 0.1f;			
		}
		m_AIEntity.SafeStopCoroutine(ref m_AudioCoroutine);
		// The looping wire sound starts after half a second; the handle is kept so DoPop can stop
		// it if the state ends first.
		m_AudioCoroutine = m_AIEntity.StartCoroutine(PlayZipSoundIn(0.5f));
		m_ZipCoundCount++;
		m_AttachObj = new GameObject("Attach");
		MegaWire wire = _zip.m_Wire;
		m_AttachObj.transform.parent = wire.transform;
		m_AttachObj.transform.localPosition = Vector3.zero;
		m_AttachObj.transform.localRotation = Quaternion.identity;
		m_Attach = m_AttachObj.gameObject.AddComponent<MegaWireAttach>();
		// When no attach component is obtained the state is force-stopped and the rest of the
		// setup is skipped.
		if(m_Attach == null) {
			VelleZo.LogError("no Mega Wire Attachment",_zip.gameObject);
			ForceStop();
			return;
		}
		m_Attach.wire = wire;
		m_Attach.alpha = 0.0f;
		m_Attach.m_Player = m_AIEntity;
		m_AIEntity.m_IsIgnoringInput = true;
		m_Attach.offset = new Vector3(0.0f,AIWorld.Get().m_ZipWireOffset,0.0f);
		// Normalized position along the wire where a fall should touch down; Update releases the
		// rider early enough to land there.
		m_FallAlong = _zip.CalcFallAlong();
		m_Fall = _forceFall;
		// A ride fails when forced, or when all of these hold: the entity cannot use ziplines, the
		// wire has a fall-off destination, and the entity's stored random value is below the
		// wire's base probability. For example, a value of 0.2 against a probability of 0.35
		// fails, while 0.5 does not.
		if (!m_AIEntity.CanUseZipline() && m_ZipWire.m_FallOffDestination != null && !_forceFall) {
			var failProb = m_ZipWire.GetBaseFallOffProbability(m_AIEntity);
            if (DebugOptions.ms_DebugNetEnabled)
            {
                Debug.Log(m_AIEntity + " ZipLine: Check Fail Probability fail " + m_AIEntity.m_RandomFailValue + " chance " + failProb);
            }
			if (m_AIEntity.m_RandomFailValue < failProb) {
				m_Fall = true;
			}
		}
		if(NetworkServer.active) {
			if (_network) {
				// Clients receive the state's network id, the wire's SUID (0 when there is no
				// wire) and the constructor's weapon and force-fall flags.
				m_AIEntity.CallRpcIDStateZipWire(m_NID, !_zip ? 0 : _zip.GetComponent<UID>().GetSUID(), getWeaponOut, _forceFall);
				m_Networked = true;
			}
		}
		// Both flags stay set for the whole ride and are cleared together in DoPop.
		m_AIEntity.m_Flags |= EntityFlags.NotOnFloor;
        m_AIEntity.m_Flags |= EntityFlags.NoPingSuspicion;
	}
	private IEnumerator PlayZipSoundIn(float _wait) {		
		yield return new WaitForSeconds(_wait);
		// A static counter, incremented once per ride, picks which of two loop sounds plays; the
		// sound is attached to the owner, so it follows the rider.
		if((m_ZipCoundCount & 1) == 1) {
			m_CueInstance = SECTR_AudioSystem.Play(AudioManager.Get().m_ZipLine1, m_Owner, Vector3.zero, false);
		} else {
			m_CueInstance = SECTR_AudioSystem.Play(AudioManager.Get().m_ZipLine2, m_Owner, Vector3.zero, false);
		}
		m_AudioCoroutine = null;
	}
	public override void OnForceStop () {
	}
	public override void OnReplaced (State _state) {
	}
	public override void OnPush () {
		// Civilians get their interact counter raised for the state's lifetime;
		// m_CivMoveIncremented records this so DoPop lowers it once.
		if(m_AIEntity is CivilianAI) {
			m_CivMoveIncremented = true;
			(m_AIEntity as CivilianAI).m_BasicInteractHack++;
		}
	}
	protected override void DoPop () {
        // A state popped mid-fall, before landing, still plays the splat animation.
        if(m_Falling && !m_DidFallSplat) {
			m_AIEntity.SetAnimTrigger(AIEntity.m_APZipLineSplat,false);
		}

		if(m_CivMoveIncremented) {
			(m_AIEntity as CivilianAI).m_BasicInteractHack--;
		}

        // Once a fall has started, Update has already destroyed the attach object, so this block
        // only runs for rides popped while still on the wire.
        if (m_AttachObj != null)
        {
            Manager.Destroy(m_AttachObj);
            m_CueInstance.Stop(false);
            m_AIEntity.SafeStopCoroutine(ref m_AudioCoroutine);
        }
        m_AttachObj = null;
        m_Attach = null;
        m_AttachObj = null;
        // The exit animation is skipped after a landing because the splat trigger already played.
        if (!m_DidFallSplat)
        {
            m_AIEntity.SetAnimTrigger(AIEntity.m_APexitZipline, false);
        }
				
		m_AIEntity.m_Flags &= ~(EntityFlags.NotOnFloor | EntityFlags.NoPingSuspicion);
		m_AIEntity.m_IsIgnoringInput = false;
		if (m_GetWeaponOut) {
			m_AIEntity.GetWeaponOut(true);
		}
	}
	public override void OnChildComplete (State _state) {
	}
	private void CheckNext() {
	}
	private void StartInteraction () {
	}
	public override string ExtraDebugInfo ()
	{
		return " along " + m_Along + " m_Speed " + m_Speed;
	}
	public override bool Update () {
		// For the first 0.3 seconds the rider stays put while mounting, and Update returns true.
		if(m_Mounting) {
			m_Timer += Time.deltaTime;
			if(m_Timer > 0.3f) {
				m_Mounting = false;
			} else {
				return true;
			}
		}
		if(m_Falling) {
			// Vertical speed grows at 9.8 per second squared, while horizontal velocity stays
			// fixed at its value from the moment of release.
			m_Speed += 9.8f*Time.deltaTime;
			Vector3 npos = m_Owner.position + m_FallVelHorizontal*Time.deltaTime;
			npos.y -= m_Speed*Time.deltaTime;
            if (DebugOptions.ms_DebugEnabled)
            {
                m_AIEntity.Log(m_Owner + " zipline fall " + npos.y + " m_FallOffDestination: " + m_ZipWire.m_FallOffDestination.position.y);
            }
			// Landing happens when the next position would drop below the fall-off destination.
			// Damage is scaled by the vertical speed at impact, and the entity is then placed 0.05
			// above the destination and warped there.
			if(npos.y < m_ZipWire.m_FallOffDestination.position.y) {
				var health = m_Owner.GetComponent<Health>();
                if (health != null)
                {
					float damage = m_ZipWire.GetDamageAmount(m_AIEntity) * m_AIEntity.CalcDamageMultiplierForFallingOffZipWire(m_Speed);
					Damage_data dmg_data = new Damage_data(WeaponAmmoType.standard , damage, 0, null, 0, 0, Vector3.zero, null, null,
						0, false, true);
					health.Do_damage(dmg_data, true);
				}

				SECTR_AudioSystem.Play(AudioManager.Get().m_BodyFallImpact, m_AIEntity.transform.position, false);
				if (m_AIEntity.m_Wardrobe != null) {
					if (m_AIEntity.m_Wardrobe.m_Sex == WardrobeManager.Sex.Male) {
						SECTR_AudioSystem.Play(AudioManager.Get().m_HurtMale, m_AIEntity.transform.position, false);
					} else {
						SECTR_AudioSystem.Play(AudioManager.Get().m_HurtFemale, m_AIEntity.transform.position, false);
					}
				}
				npos.y = m_ZipWire.m_FallOffDestination.position.y + 0.05f;
				m_Owner.transform.position = npos;
				m_AIEntity.m_Locomotion.Warp(npos);
                if (DebugOptions.ms_DebugEnabled)
                {
                    m_AIEntity.Log(m_Owner + " zipline splat ");
                }
				m_DidFallSplat = true;
                m_AIEntity.SetAnimTrigger(AIEntity.m_APZipLineSplat,false);
				// Returns false after landing, the same value as reaching the far end of the wire.
				return false;
			}
			m_Owner.transform.position = npos;
		} else {
			m_AIEntity.m_IsIgnoringInput = true;
			// The flattened top-to-bottom direction sets facing. dot is the sine of the wire's
			// downward slope: 0 for a flat wire, 1 for a vertical one.
			Vector3 ddir = m_ZipWire.m_Bottom.position - m_ZipWire.m_Top.position;
			Vector3 ddir_3d = ddir;
			ddir.y = 0;
			ddir.Normalize();
			ddir_3d.Normalize();
			float dot = -ddir_3d.y;
			m_Owner.forward = ddir;
			// Speed rises by the wire's acceleration up to its maximum. Progress grows by distance
			// over length; for example, speed 5, length 50 and a 0.02-second frame add 0.002.
			m_Speed += m_ZipWire.m_Acceleration * Time.deltaTime;
			if(m_Speed > m_ZipWire.m_MaxSpeed) {
				m_Speed = m_ZipWire.m_MaxSpeed;
			}
			m_Along += (m_Speed * Time.deltaTime)/m_Length;
			float fall_time = 0.0f;
			if(m_Fall) {
				//t = -vi/g +/- sqrt((vi/g)^2 - 2*pos.y/g)
				var pos = m_Owner.position;
				float height = pos.y - m_ZipWire.m_FallOffDestination.position.y;
				float vdxdt = -m_Speed*dot;
				// Solves height = v*t + 4.9*t^2 for the fall time, with initial downward speed v =
				// m_Speed*dot; for example, v = 0 and height 4.9 give t = 1 second.
				float vidgsq = -Mathf.Sqrt(Mathf.Abs(vdxdt*vdxdt+19.6f*height));
				float t = (vidgsq-vdxdt)/(-9.8f);
				float time = t;
				// The fall time becomes a travel distance at speed times (1 - dot), then a
				// fraction of the wire, so the release happens that fraction before m_FallAlong.
				float dist = time * m_Speed*(1.0f-dot);
				fall_time = dist/m_Length;
				m_FallVelHorizontal = ddir*m_Speed*(1.0f-dot);
				if(m_Along >= m_FallAlong-fall_time) {
                    if (DebugOptions.ms_DebugEnabled)
                    {
                        m_AIEntity.Log(m_Owner + " zipline start fall ");
                    }
					m_AIEntity.SetAnimTrigger(AIEntity.m_APZipLineFall,false);
					m_Falling = true;
					if(m_AttachObj != null) {
						Manager.Destroy(m_AttachObj);
					}
					m_AttachObj = null;
					m_Attach = null;
					m_AttachObj = null;
					m_CueInstance.Stop(false);
					// On release only the downward share of the speed is kept as the initial fall
					// speed; the other share lives in m_FallVelHorizontal.
					m_Speed = m_Speed*dot;
					return true;
				}
			}
			// The attach point's alpha tracks progress; once progress passes 1 it is pinned to 1
			// and the ride ends.
			if(m_Along > 1.0f) {
				m_Attach.alpha = 1.0f;
                m_AIEntity.SetAnimTrigger(AIEntity.m_APexitZipline, false);
				SECTR_AudioSystem.Play(AudioManager.Get().m_ZipEnd, m_Owner.position, false);
				return false;
			} else {
				m_Attach.alpha = m_Along;
			}
		}
		return true;
	}
	public void OnPoppedCallback(State _state) {
	}
	public override bool HandleMessage (Message _msg) {
		return true;
	}
	
	private zipwire m_ZipWire;
	/// <summary>
	/// Normalized progress along the wire, starting at 0.
	/// </summary>
	private float m_Along;
	private float m_Speed;
	private float m_Length;
	private float m_Timer;
	private MegaWireAttach m_Attach;
	private GameObject m_AttachObj;
	private float m_FallAlong;
	private bool m_Falling;
	bool m_DidFallSplat;
	private bool m_Mounting;
	private Vector3 m_FallVelHorizontal;
	private bool m_Fall;
	private bool m_GetWeaponOut;
	bool m_CivMoveIncremented;
	/// <summary>
	/// Static toggles shared by all zipwire states: m_ZipCoundCount picks the loop sound, zipStart
	/// the start sound.
	/// </summary>
	static int m_ZipCoundCount;
	SECTR_AudioCueInstance m_CueInstance;
	Coroutine m_AudioCoroutine;
	static int zipStart;
}
