/*
 * Scales incoming damage by the direction it comes from relative to the object's flattened facing,
 * acting as a damage modifier for the nearest Health up the hierarchy. ModDamage turns the hit
 * direction into a 0..1 facing value. GetModAmount maps that value through forward, side and back
 * bands to a multiplier, and an optional range limit returns the multiplier to 1 beyond m_Range.
 * Enabling or disabling the component asks the Health to refresh its modifier list.
 */
using System;
using UnityEngine;

public class DamageDirectionMod : MonoBehaviour, Health.IDamageReceivedMod
{
	public float m_ForwardDamageMultiplier = 1f;

	public float m_SideDamageMultiplier = 1f;

	public float m_BackDamageMultiplier = 1f;

	/// <summary>
	/// Band thresholds on the facing value, expected to run from highest to lowest. Values at or
	/// above m_Forward use the forward multiplier, values between m_ForwardToSide and m_SideToBack
	/// use the side multiplier, and values below m_Back use the back multiplier. The gaps between
	/// bands blend linearly.
	/// </summary>
	[Range(0f, 1f)]
	public float m_Forward = 0.75f;

	[Range(0f, 1f)]
	public float m_ForwardToSide = 0.7f;

	[Range(0f, 1f)]
	public float m_SideToBack = 0.3f;

	[Range(0f, 1f)]
	public float m_Back = 0.25f;

	public bool m_UseRanges;

	private Health m_Health;

	public float m_Range = 3f;

	public bool m_DisableInCombat = true;

	public bool m_ShowDebug;

	/// <summary>
	/// Bitmask tested with 1 shifted by the damage type's integer value. Damage types whose bit is
	/// clear are left unchanged.
	/// </summary>
	public int m_ModifierMaskType = 51;

	[Range(0f, 1f)]
	public float TESTSLIDER;

	public float TESTRESULT;

	public float MaxRange()
	{
		return m_Range;
	}

	/// <summary>
	/// Searches this transform and its ancestors for the first Health and caches the result.
	/// </summary>
	private Health Health
	{
		get
		{
			if (m_Health == null)
			{
				for (Transform y = base.transform; m_Health == null && y != null; y = y.parent)
				{
					m_Health = y.GetComponent<Health>();
				}
			}
			return m_Health;
		}
	}

	private void Start()
	{
	}

	private void OnEnable()
	{
		// Health re-collects its modifiers, so the change in enabled state takes effect.
		if (this.Health != null)
		{
			this.Health.UpdateDamageReceivedMods();
		}
	}

	private void OnDisable()
	{
		if (this.Health != null)
		{
			this.Health.UpdateDamageReceivedMods();
		}
	}

	private Vector3 Foward()
	{
		Vector3 forward = base.transform.forward;
		forward.y = 0f;
		forward.Normalize();
		return forward;
	}

	public void ModDamage(Damage_data dd)
	{
		if ((m_ModifierMaskType & (1 << (int)dd.m_DamageType)) == 0)
		{
			return;
		}
		if (m_DisableInCombat)
		{
			// While the animator's in-combat parameter exceeds 0.5, the damage is left unchanged.
			Animator component = GetComponent<Animator>();
			if (component != null && component.GetFloat(AIEntity.m_APInCombat) > 0.5f)
			{
				return;
			}
		}
		// Knockback is negated so it points back toward the source. With zero knockback, the
		// direction to the attacker is used instead.
		Vector3 knockback = -dd.m_Knockback;
		if (dd.m_Knockback.magnitude == 0f && dd.m_Perp != null)
		{
			Vector3 vector = dd.m_Perp.transform.position - base.transform.position;
			knockback = vector.normalized;
		}
		// Maps the dot product from -1..1 to 0..1, where 1 means the hit comes from along the facing
		// and 0 means from behind. A perpendicular hit gives 0.5.
		float num = Vector3.Dot(Foward(), knockback) / 2f + 0.5f;
		float num2 = GetModAmount(num);
		if (m_UseRanges)
		{
			float num3 = 0f;
			if (dd.m_Perp != null)
			{
				num3 = (dd.m_Perp.transform.position - base.transform.position).magnitude;
			}
			// Beyond m_Range the range factor is 0, so Lerp gives 1 and the direction has no
			// effect. Without an attacker, the distance counts as 0.
			num2 = Mathf.Lerp(1f, num2, GetRangeModAmount(num3));
		}
		dd.Damage *= num2;
	}

	/// <summary>
	/// True only when a hit from _perp's position would have its damage increased. It uses the same
	/// direction and range steps as ModDamage but skips the damage-type mask.
	/// </summary>
	public bool IsValid(Transform _perp)
	{
		if (m_DisableInCombat)
		{
			Animator component = GetComponent<Animator>();
			if (component != null && component.GetFloat(AIEntity.m_APInCombat) > 0.5f)
			{
				return false;
			}
		}
		Vector3 vector = _perp.transform.position - base.transform.position;
		Vector3 normalized = vector.normalized;
		float num = Vector3.Dot(Foward(), normalized) / 2f + 0.5f;
		float num2 = GetModAmount(num);
		if (m_UseRanges)
		{
			float num3 = 0f;
			if (_perp != null)
			{
				num3 = (_perp.transform.position - base.transform.position).magnitude;
			}
			num2 = Mathf.Lerp(1f, num2, GetRangeModAmount(num3));
		}
		if (num2 > 1f)
		{
			return true;
		}
		return false;
	}

	private float GetModAmount(float dot)
	{
		float result = 1f;
		if (dot >= m_Forward)
		{
			result = m_ForwardDamageMultiplier;
		}
		else if (dot < m_Forward && dot >= m_ForwardToSide)
		{
			// With the default thresholds, dot 0.725 gives (0.725 − 0.7) / 0.05 = 0.5, which lands
			// halfway between the side and forward multipliers.
			float num = dot - m_ForwardToSide;
			num /= m_Forward - m_ForwardToSide;
			result = Mathf.Lerp(m_SideDamageMultiplier, m_ForwardDamageMultiplier, num);
		}
		else if (dot < m_ForwardToSide && dot >= m_SideToBack)
		{
			result = m_SideDamageMultiplier;
		}
		else if (dot < m_SideToBack && dot >= m_Back)
		{
			float num2 = dot - m_Back;
			num2 /= m_SideToBack - m_Back;
			result = Mathf.Lerp(m_BackDamageMultiplier, m_SideDamageMultiplier, num2);
		}
		else if (dot < m_Back)
		{
			result = m_BackDamageMultiplier;
		}
		return result;
	}

	private float GetRangeModAmount(float range)
	{
		float result = 1f;
		if (range > m_Range)
		{
			result = 0f;
		}
		return result;
	}

	private void OnDrawGizmos()
	{
		TESTRESULT = GetModAmount(TESTSLIDER);
		if (m_ShowDebug)
		{
			float num = 3f;
			Vector3 vector = Foward();
			// Each threshold is drawn as two lines at ±180·(1 − threshold) degrees from facing;
			// for example, 0.75 gives 45°.
			Vector3 vector2 = Quaternion.AngleAxis(180f * (1f - m_Forward), Vector3.up) * vector;
			Vector3 vector3 = Quaternion.AngleAxis((0f - 180f) * (1f - m_Forward), Vector3.up) * vector;
			Gizmos.color = Color.green;
			Gizmos.DrawLine(base.transform.position, base.transform.position + vector2 * num);
			Gizmos.DrawLine(base.transform.position, base.transform.position + vector3 * num);
			vector2 = Quaternion.AngleAxis(180f * (1f - m_ForwardToSide), Vector3.up) * vector;
			vector3 = Quaternion.AngleAxis((0f - 180f) * (1f - m_ForwardToSide), Vector3.up) * vector;
			Gizmos.color = Color.cyan;
			Gizmos.DrawLine(base.transform.position, base.transform.position + vector2 * num);
			Gizmos.DrawLine(base.transform.position, base.transform.position + vector3 * num);
			vector2 = Quaternion.AngleAxis(180f * (1f - m_SideToBack), Vector3.up) * vector;
			vector3 = Quaternion.AngleAxis((0f - 180f) * (1f - m_SideToBack), Vector3.up) * vector;
			Gizmos.DrawLine(base.transform.position, base.transform.position + vector2 * num);
			Gizmos.DrawLine(base.transform.position, base.transform.position + vector3 * num);
			vector2 = Quaternion.AngleAxis(180f * (1f - m_Back), Vector3.up) * vector;
			vector3 = Quaternion.AngleAxis((0f - 180f) * (1f - m_Back), Vector3.up) * vector;
			Gizmos.color = Color.red;
			Gizmos.DrawLine(base.transform.position, base.transform.position + vector2 * num);
			Gizmos.DrawLine(base.transform.position, base.transform.position + vector3 * num);
			if (m_UseRanges)
			{
				// Circle of 24 segments with radius m_Range.
				int num2 = 24;
				Gizmos.color = Color.red;
				for (int i = 0; i < num2; i++)
				{
					Vector3 vector4 = Quaternion.AngleAxis(360f / num2 * (i - 1), Vector3.up) * vector;
					Vector3 vector5 = Quaternion.AngleAxis(360f / num2 * i, Vector3.up) * vector;
					Gizmos.DrawLine(base.transform.position + vector4 * m_Range, base.transform.position + vector5 * m_Range);
				}
			}
		}
	}
}
