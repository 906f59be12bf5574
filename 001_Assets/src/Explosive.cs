using UnityEngine;

/// <summary>
/// A placed explosive (mine, charge): when triggered it damages everything around it, shows its
/// explosion, tells those waiting on it and is removed.
/// </summary>
public class Explosive : MonoBehaviour, AbilityTriggerItem.IAbilityTriggerItem
{
	public delegate void ExplosionDelegate(Explosive e);

	public float m_Damage = 100f;
	public float m_Radius = 5f;
	public float m_Knockback = 10f;
	public float m_Emp;
	public float m_Suppression = 1f;
	public int m_VictimMask = -1;
	public bool m_DamageSelf;
	public Transform m_ExplosionFX;

	private Transform m_Owner;
	private ExplosionDelegate m_OnExplosion;
	private bool m_Exploded;

	public void SetOwner(Transform owner)
	{
		m_Owner = owner;
	}

	public void AddExplosionDelegate(ExplosionDelegate e)
	{
		m_OnExplosion += e;
	}

	public void TriggerItem()
	{
		if (m_Exploded)
		{
			return;
		}
		m_Exploded = true;

		AIWorld.ShockWaveDamage(transform.position, m_Owner, m_Damage, m_Suppression, m_Knockback, m_Emp, m_Radius, m_VictimMask, m_DamageSelf);
		if (m_ExplosionFX != null)
		{
			Instantiate(m_ExplosionFX, transform.position, transform.rotation);
		}

		if (m_OnExplosion != null)
		{
			m_OnExplosion(this);
		}
		Destroy(gameObject);
	}
}
