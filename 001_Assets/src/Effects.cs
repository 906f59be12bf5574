using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System;

/// <summary>
/// Keeps at most one spawned effect per EffectManager.EffectID slot (0..31) and rebuilds them every
/// frame from the mask that its IEffectCanHazSome sources set.
/// </summary>
public class Effects : MonoBehaviour, IRespawnable, IRenderBubble
{
	Transform[] m_Effects;
	Wardrobe m_Wardrobe;

	//internal fx are ones for the model, not damage fx
	IEffectCanHazSome[] m_IEffectCanHazSomeInterfaces;
	List<IEffectCanHazSome> m_ExternalEffects = new List<IEffectCanHazSome>();
	/// <summary>
	/// Cleared and refilled each UpdateFX; bit i means effect id i should exist this frame.
	/// </summary>
	BitArray m_EffectsMask = new BitArray(32);

	/// <summary>
	/// Both flags start true, so effects run until a render-bubble or fog callback turns them off.
	/// </summary>
	bool m_InRB = true;
	bool m_InFOW = true;

	void Awake()
	{
		// Sized to match the 32-bit mask; an EffectID cast above 31 would index out of range here.
		m_Effects = new Transform[32];
		m_Wardrobe = GetComponent<Wardrobe>();
		UpdateEffectsInterfaces();
	}
	void Update()
	{
		if (Application.isPlaying)
		{
			UpdateFX();
		}
	}


	public void Respawned(bool _fromNetwork)
	{
		RemoveAllFX();
	}
	void RemoveAllFX()
	{
		for(int i = 0; i < m_Effects.Length; ++i)
		{
			if(m_Effects[i] != null)
			{
				RemoveFX((EffectManager.EffectID)i);
			}
		}
	}



	/// <summary>
	/// Diffs the wanted mask against the spawned slots: spawns missing ids and removes ids no
	/// longer wanted, so calling it twice in a row changes nothing.
	/// </summary>
	public void UpdateFX()
	{
		// When hidden, RemoveAllFX has already run, so skipping here keeps effects from respawning
		// while out of view.
		if(!m_InFOW || !m_InRB) // no point in updating im we going to stop all anyway
		{
			return;
		}
		// find what we need
		m_EffectsMask.SetAll(false);

		for (int i = 0; i < m_ExternalEffects.Count; i++)
		{
			if (m_ExternalEffects[i] == null) //remove nulls
			{
				// Step back after RemoveAt so the element shifted into slot i is not skipped.
				m_ExternalEffects.RemoveAt(i);
				i--;
			}
			else
			{
				m_ExternalEffects[i].GetFXIDsMask(ref m_EffectsMask);
			}
		}

		for (int j = 0; j < m_IEffectCanHazSomeInterfaces.Length; j++)
		{
			m_IEffectCanHazSomeInterfaces[j].GetFXIDsMask(ref m_EffectsMask);
		}

		//create and remove
		for (int id = 0; id < 32; id++)
		{
			bool maskSaysShouldBeHere = m_EffectsMask[id];
			bool fxIsHere = m_Effects[id] != null;

			if (fxIsHere && !maskSaysShouldBeHere)
			{
				RemoveFX((EffectManager.EffectID)id);
			}
			else if(!fxIsHere)
			{
				if (maskSaysShouldBeHere)
				{
					AddFX((EffectManager.EffectID)id);
				}
			}
		}

	}


	/// <summary>
	/// Falls back to this transform when the Wardrobe gives no bone for the id, so the effect still
	/// follows the object.
	/// </summary>
	void AddFX(EffectManager.EffectID id) 
	{
		Transform fx = Manager.GetEffectManager().GetTemplate(id);

		Transform bone = Manager.GetEffectManager().GetFXBone(id, m_Wardrobe);
		if(bone == null)
		{
			bone = this.transform;
		}
		m_Effects[(int)id] = TrashMan.spawn(fx, bone.position, bone.rotation);

		ICanSetTargetTransform i = m_Effects[(int)id].gameObject.GetInterface<ICanSetTargetTransform>();

		if(i != null)
		{
			i.SetTarget(bone);
		}
		// Parenting comes after SetTarget and the spawn at the bone pose, so the effect starts at
		// the bone with no jump.
		m_Effects[(int)id].parent = bone;
		m_Effects[(int)id].gameObject.SetActive(true);
	}

	//make sure to call after UpdateFX so that there's no double delay if the fx is still flagged as to spawn
	void RemoveFX(EffectManager.EffectID id)
	{
		// This id fades out through FlashEmissive instead of the short DelayedDestroy below; the
		// slot is cleared either way.
		if(id == EffectManager.EffectID.soldierHarden)
		{
			FlashEmissive f = m_Effects[(int)id].gameObject.GetComponent<FlashEmissive>();
			if(f != null)
			{
				f.FadeOutAndRemove();
			}
			m_Effects[(int)id] = null;
		}
		else
		{
			DelayedDestroy dd = m_Effects[(int)id].gameObject.GetComponent<DelayedDestroy>();
			if(dd == null)
			{
				dd = m_Effects[(int)id].gameObject.AddComponent<DelayedDestroy>();
				dd.m_DestroyComponent = true;
			}
			// Particles are stopped and the object is left 0.1 s to despawn, rather than popping
			// at once.
			dd.SetTimeTillDeath(0.1f);

			foreach(ParticleSystem p in m_Effects[(int)id].gameObject.GetComponentsInChildren<ParticleSystem>(true))
			{
				p.Stop(); // stop 'em even if the disable
			}
			m_Effects[(int)id] = null;
		}
	}



	// if detached from player destory all fx
	void OnDisable()
	{
		if(Manager.ApplicationQuitting)
		{
			return;
		}

		for(int i = 0; i < m_Effects.Length; ++i)
		{
			if(m_Effects[i] != null)
			{
				GameObject go = m_Effects[i].gameObject;

				// While logging out, despawn at once instead of waiting for a delay that may never
				// run.
				if(Manager.LoggingOut)
				{
					TrashMan.despawn(go);
				}
				else
				{
					TrashMan.despawnAfterDelay(go, 0);
				}
			}
		}

		EffectsExternalObj[] ext = GetComponentsInChildren<EffectsExternalObj>(true);

		foreach(EffectsExternalObj e in ext)
		{
			Destroy(e);
		}
	}

	public void AddExternalEffects(IEffectCanHazSome e)
	{
		if(!m_ExternalEffects.Contains(e))
		{
			m_ExternalEffects.Add(e);
		}
	}
	public void RemoveExternalEffects(IEffectCanHazSome e)
	{
		if(m_ExternalEffects.Contains(e))
		{
			m_ExternalEffects.Remove(e);
		}
	}
	/// <summary>
	/// Creates a child holder that asks for one effect id until it times out or Remove is called;
	/// timeOut 0 or less means it never times out.
	/// </summary>
	public EffectsExternalObj AddExternalEffects(EffectManager.EffectID effect, Transform owner, float timeOut = 0)
	{
		GameObject o = new GameObject("ExternalEffect_" + effect.ToString() + "_" + owner.name);
		o.transform.parent = this.transform;

		EffectsExternalObj en = o.AddComponent<EffectsExternalObj>();
		en.m_OriginalOwner = owner;
		en.m_Effect = effect;
		en.EffectsOwner = this;

		if(timeOut > 0)
		{
			en.SetTimeOut(timeOut);
		}

		// Rescanned so the new holder's mask is read from the next UpdateFX.
		m_IEffectCanHazSomeInterfaces = gameObject.GetInterfacesInChildren<IEffectCanHazSome>();
		return en;
	}

	public void RemoveAllExternalEffectsFrom(Transform owner)
	{
		// Only finds active holders, since includeInactive is not passed.
		EffectsExternalObj[] objs = GetComponentsInChildren<EffectsExternalObj>();

		for(int i = 0; i < objs.Length; ++i)
		{
			if(objs[i].m_OriginalOwner == owner)
			{
				objs[i].Remove();
			}
		}
	}


	public void UpdateEffectsInterfaces()
	{
		m_IEffectCanHazSomeInterfaces = gameObject.GetInterfacesInChildren<IEffectCanHazSome>();
	}



	public void ChangeRBState(bool _enabled)
	{
		m_InRB = _enabled;
		if(!m_InRB) //kill fx if not in RB. THINK KILLING INTERNAL FX E.G. OIL JET SPRAY FOR FUEL TANKERS
		{
			RemoveAllFX();
		}
	}
	public void ChangeFogState(bool _enabled)
	{
		m_InFOW = _enabled;
		if(!m_InFOW) //kill fx if hidden by fog. THINK KILLING INTERNAL FX E.G. OIL JET SPRAY FOR FUEL TANKERS
		{
			RemoveAllFX();
		}
	}
}
