/*
 * Twists the lower and upper spine bones after animation so the held weapon points at an aim
 * target. Each LateUpdate reads the target position, computes a rotation from the weapon's forward
 * to the target, and applies a scaled share of it to each spine bone: the lower bone gets
 * m_SpineLowerPercentage of it and the upper bone gets the rest. The scale is the product of four
 * weights, as in GetBlend, times a factor that shrinks for targets behind the character or closer
 * than 3 units. Animator states tagged noik freeze the rotation on the shoot layer, and fade
 * m_InternalWeight out on other weighted layers. The riot shield is hidden when the weight is zero
 * or the blend is under 0.01, and shown when the aim is applied.
 */
using UnityEngine;
using System;

public class GunAimIK : MonoBehaviour 
{
	[Tooltip("usually set by code at runtime")]
	public Transform	m_IKTarget;			// Target the player is aiming at
	/// <summary>
	/// Refreshed from m_IKTarget each LateUpdate when that is set; otherwise the value written here
	/// is used as is.
	/// </summary>
	public Vector3		m_IKTargetPos;

	[HideInInspector]
	public Transform	m_WeaponNode;			// weapon to move towards target

	public Transform	m_SpineLower;			// spine to modify
	public float		m_SpineLowerPercentage = 0.5f;			// how much spine lower effects in target pose

	public Transform	m_SpineUpper;			// spine to modify
	public float		m_OverAllBlend = 1;
	
	[HideInInspector]
	public float		m_Weight;
	/// <summary>
	/// Moves toward 0 or 1 at 5 per second, so a full fade takes 0.2 seconds.
	/// </summary>
	public float		m_InternalWeight = 1f;

	/// <summary>
	/// The rotation that is actually applied. It keeps its last computed value, so holding or a
	/// noik state freezes the aim rather than dropping it.
	/// </summary>
	private Quaternion	m_LastRotation;
	public bool			m_Hold;
	public bool			m_RangeCheck = true;
	
	protected Animator	m_Animator;
	public int			m_ShootLayer;						// shoot layer to be modifying

	[HideInInspector]
	public float		m_AimBlend;
	public bool			m_ClearedIK;
	private Transform	m_Shield;
	void Start ()
	{
		// Looks for the Animator on this object, then its parent, then its grandparent.
		m_Animator = transform.GetComponent<Animator>();
		if(m_Animator == null && transform.parent != null)
		{
			m_Animator = transform.parent.GetComponent<Animator>();
			if(m_Animator == null && transform.parent.parent != null)
			{
				m_Animator = transform.parent.parent.GetComponent<Animator>();
			}
		}

		if(m_Animator == null)
		{
			VelleZo.LogError(" GunIK must be the same transform as Animator or in child");
		}

		// Forces the layer index to 4 whatever the inspector holds, then checks that layer's name
		// against "Shoot".
		m_ShootLayer = 4;
		if(m_Animator.GetLayerName(m_ShootLayer) != "Shoot")
		{
			VelleZo.LogError(m_ShootLayer.ToString() + " is the wrong shoot layer in anim controller");
		}
	}

	public void UpdateShield()
	{
		// Tries three shield clone names in turn and keeps the first found; m_Shield stays null if
		// none exists.
		m_Shield = Utils.FindChildNameRecursive(transform, "DRA_Riot_Shield(Clone)");

		if (m_Shield == null)
		{
			m_Shield = Utils.FindChildNameRecursive(transform, "ETE_Riot_Shield(Clone)");
		}

		if (m_Shield == null)
		{
			m_Shield = Utils.FindChildNameRecursive(transform, "UZY_Riot_Shield(Clone)");
		}
	}

	void Update()
	{

	}
	public Vector3 GetTarget()
	{
		return m_IKTargetPos;
	}

	public void SetShield(bool _active)
	{
		if (m_Shield != null)
		{
			m_Shield.gameObject.SetActive(_active);
		}
	}

	public float GetBlend()
	{
		return m_AimBlend * m_OverAllBlend * m_InternalWeight * m_Weight;
	}
	void LateUpdate()
	{
		if (m_Weight == 0)
		{
			if(!m_ClearedIK)
			{
				m_LastRotation = Quaternion.identity;
				m_ClearedIK = true;
			}
			if (m_Shield != null)
			{
				SetShield(false);
			}
			return;
		}

		bool blend = !m_Hold;

		if (m_Animator == null)
		{
			m_Animator = transform.GetComponent<Animator>();
			if(m_Animator == null)
				return;
		}

		AnimatorStateInfo info = m_Animator.GetCurrentAnimatorStateInfo(m_ShootLayer);
		AnimatorStateInfo next = m_Animator.GetNextAnimatorStateInfo(m_ShootLayer);

		// A noik tag on the shoot layer, current or next, stops recomputing the rotation but keeps
		// the internal weight at full.
		if (info.IsTag("noik") || next.IsTag("noik"))
		{
			blend = false;
			m_InternalWeight = 1f;
		}
		else
		{
			bool diable = false;
			// Any other layer with weight above zero that is in or entering a noik state fades the
			// aim out.
			for (int i = 0; i < m_Animator.layerCount; ++i)
			{
				if (i != m_ShootLayer)
				{
					if (m_Animator.GetLayerWeight(i) > 0f)
					{
						info = m_Animator.GetCurrentAnimatorStateInfo(i);
						next = m_Animator.GetNextAnimatorStateInfo(i);

						if (info.IsTag("noik") || next.IsTag("noik"))
						{
							diable = true;
							break;
						}
					}
				}
			}

			if (diable)
			{
				if (m_InternalWeight > 0f)
				{
					m_InternalWeight -= Time.deltaTime * 5f;
				}
				m_InternalWeight = Mathf.Clamp(m_InternalWeight, 0f, 1f);
			}
			else
			{
				if (m_InternalWeight < 1f)
				{
					m_InternalWeight += Time.deltaTime * 5f;
				}
				m_InternalWeight = Mathf.Clamp(m_InternalWeight, 0f, 1f);
			}
		}

		if (m_IKTarget != null)
		{
			m_IKTargetPos = m_IKTarget.transform.position;
		}

		if (m_Weight > 0f)
		{
			if (m_WeaponNode == null)
			{
				return;
			}

			float dist;
			Vector3 vecToLookAt = m_IKTargetPos - m_WeaponNode.transform.position;
			Vector3 dir = vecToLookAt;
			dir.Normalize();
			dist = vecToLookAt.magnitude;

			if(DebugOptions.ms_DebugEnabled)
			{
				VelleZo.DrawLine(transform.position + Vector3.up, transform.position + Vector3.up + transform.forward, Color.blue, DebugLineType.GunAim);
				VelleZo.DrawLine(m_WeaponNode.transform.position, m_IKTargetPos, Color.cyan, DebugLineType.GunAim);
				VelleZo.DrawLine(m_WeaponNode.transform.position, m_WeaponNode.transform.position + m_WeaponNode.transform.forward, Color.red, DebugLineType.GunAim);
			}

			// A negative dot means the target lies more than 90 degrees from the character's
			// forward.
			float dot = Vector3.Dot(dir, transform.forward);

			Quaternion rot;
			if (blend)
			{
				rot = Quaternion.FromToRotation(m_WeaponNode.forward, m_IKTargetPos - m_WeaponNode.position);
				m_LastRotation = rot;
				m_ClearedIK = false;
			}

			// we're behind target, need to blend as target comes in.
			float mult = 1f;
			// Scales the aim by how far the gun can still turn before 90 degrees, against how far
			// it would need to turn. For example, a gun at 30 degrees and a target at 120 degrees
			// give 60 / 90 = 0.67. A gun already past 90 degrees returns without applying
			// anything.
			if (dot < 0f)
			{
				float gunDotCharForward = Vector3.Dot(m_WeaponNode.forward, transform.forward);
				float gunRad = Mathf.Acos(gunDotCharForward);
				float dotRad = Mathf.Acos(dot);
				float overAngle = dotRad - gunRad;
				float currentAngle = 90f*Mathf.Deg2Rad - gunRad;
				if(currentAngle < 0)
				{
					//we're behind a corner
					return;
				}
				mult = currentAngle / overAngle;
			}

			// Inside 3 units the multiplier becomes dist - 2: 2.5 units gives 0.5, and 2 units or
			// closer gives 0.
			if(dist < 3f && m_RangeCheck)
				mult *= Mathf.Max(dist-2f, 0f);

			float blend2 = (m_AimBlend * m_OverAllBlend * m_InternalWeight * m_Weight) * mult;

			if (blend2 < 0.01f)
			{
				if (m_Shield != null)
				{
					SetShield(false);
				}
				return;
			}

			if (m_Shield != null)
			{
				SetShield(true);
			}

			// Lerps from identity to the stored rotation by this bone's share and premultiplies it
			// onto the current world rotation. With 0.5 and a blend of 1, each bone takes half of
			// the turn.
			m_SpineLower.rotation = Quaternion.Lerp(Quaternion.identity, m_LastRotation, m_SpineLowerPercentage * blend2) * m_SpineLower.transform.rotation;

			float spineUpper = 1f - m_SpineLowerPercentage;
			m_SpineUpper.rotation = Quaternion.Lerp(Quaternion.identity, m_LastRotation, spineUpper * blend2) * m_SpineUpper.transform.rotation;		
		}
	}
}
