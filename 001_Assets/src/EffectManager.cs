/*
 * Holds the effect prefab table indexed by EffectID and chooses which bone of a Wardrobe an effect
 * attaches to. On Start, when a network manager exists, each template carrying a NetworkIdentity
 * is registered as a spawnable prefab. After that, GetTemplate and GetFXBone are independent
 * lookups with no shared state.
 */
using UnityEngine;
using UnityEngine.Networking;

[ExecuteInEditMode]
public class EffectManager : MonoBehaviour
{
	/// <summary>
	/// Values double as indices into m_effectTemplates, so this order must match the inspector
	/// array; MAX equals the number of effects.
	/// </summary>
	public enum EffectID
	{
		laserTest01,
		laserTest02,
		laserTest03,
		ArrestTracker,
		HealthRegen,
		Hijacked,
		ArrestTrackerSmall,
		soldierHarden,
		ammoRegen,
		soldierRage,
		jammed,
		markTarget,
		drawFire,
		BipedMechMeleeAttack,
		MechPlasmaTrackerSmall,
		SniperSetup,
		HealBurst,
		SkyDropBuff,
		Suppressed,
		Poisoned,
		ammoRegenBurst,
		plasmaDamageBoost,
		laserDamageBoost,
		HeadShotTarget,
		Hijacking,
		BeingHijacked,
		Stunned,
		LevelUp,
		CarryingPrototypes,
		Scrambled,
		CommanderAura,
		CommanderAuraReciever,

		MAX

	};

	public Transform[] m_effectTemplates;

	public Shader m_FX_Blit;

	public Shader m_DamageSphereAlphaBlend;

	public Shader m_sphereMaterialAlphaTest;

	public float m_GrenadeGlowTime = 2.0f; //default 
	public float m_GrenadeGlowFadeOutTime = 4.0f;

	void Start()
	{
		foreach (var template in m_effectTemplates)
		{

			if(template != null && Manager.GetNetworkManager() != null)
			{

				if(template.GetComponent<NetworkIdentity>() != null)
				{
					if(DebugOptions.ms_DebugEnabled)
					{
						Debug.Log(" add "+ template + " to NetworkSpawner " + NetworkTransport.GetAssetId(template.gameObject));
					}

					SrNetworkManager.RegisterPrefab(template.gameObject);
				}

				
			}
			
		}
	}

	public Transform GetTemplate(EffectID id)
	{
		// An array shorter than the id throws IndexOutOfRangeException, and an empty slot returns
		// null.
		return m_effectTemplates[(int)id];
	}

	public Transform GetFXBone(EffectID id, Wardrobe w)
	{
		if(w != null)
		{
			// The listed IDs map to the head, chest or left-hand bone, and any other ID uses the
			// Wardrobe's own transform; a null Wardrobe yields null.
			switch(id)
			{
			case EffectID.Hijacked:
			case EffectID.Poisoned:
			case EffectID.BeingHijacked:
			case EffectID.Stunned:
			case EffectID.Scrambled:
				
				return w.GetBodySlotBone (WardrobeManager.BodySlot.Head);
			case EffectID.drawFire:
			case EffectID.jammed:
			case EffectID.SkyDropBuff:
			case EffectID.Suppressed:
			case EffectID.plasmaDamageBoost:
			case EffectID.laserDamageBoost:
			case EffectID.CarryingPrototypes:
			case EffectID.CommanderAura:
			case EffectID.CommanderAuraReciever:
				return w.GetBodySlotBone (WardrobeManager.BodySlot.Chest);
			case EffectID.Hijacking:
				return w.GetBodySlotBone (WardrobeManager.BodySlot.HandL);
			default:
				return w.transform;				
				
			}
		}
		
		return null;
	}
	
}
