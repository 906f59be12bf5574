/*
 * Shows ammo for one weapon of an AI entity: an infinite-ammo image or a three-digit bullet count,
 * both tinted by whether that weapon is the entity's current one. Setting AiEntity unhooks
 * OnWeaponChanged from the old Weapons, takes the new entity's Weapons, re-resolves the weapon and
 * hooks the handler again. Each weapon change re-resolves the weapon and retints. DoUpdate
 * refreshes the display, rewriting the text only when the bullet count differs from the cached
 * one.
 */
using UnityEngine;
using UnityEngine.UI;

public class WeaponCounterUi : FixedUpdate
{
	public Image m_InfiniteAmmoImage;

	public Text m_AmmoCountText;

	/// <summary>
	/// -1 means follow the current weapon, or the one to toggle to, instead of a fixed slot.
	/// </summary>
	protected int m_WeaponIndex = -1;

	private Weapons m_Weapons;

	private Weapon m_Weapon;

	private AIEntity m_AiEntity;

	private Color m_CurrentWeaponColor;

	/// <summary>
	/// Last count written to the text; -1 forces a rewrite.
	/// </summary>
	private int m_CurrentBullets = -1;

	public int WeaponIndex
	{
		get
		{
			return m_WeaponIndex;
		}
		set
		{
			m_WeaponIndex = value;
		}
	}

	public AIEntity AiEntity
	{
		get
		{
			return m_AiEntity;
		}
		set
		{
			if (m_AiEntity != value)
			{
				m_AiEntity = value;
				OnAiEntityChanged();
			}
		}
	}

	public Weapons Weapons
	{
		get
		{
			return m_Weapons;
		}
		set
		{
			m_Weapons = value;
		}
	}

	private void OnAiEntityChanged()
	{
		// Must run while Weapons still holds the old object, or the handler would stay attached to
		// it.
		DeregisterForWeaponChanges(Weapons);
		Weapons = !(m_AiEntity == null) ? m_AiEntity.m_Weapons : null;
		OnWeaponChanged();
		RegisterForWeaponChanges(Weapons);
		UpdateUi();
	}

	private void RegisterForWeaponChanges(Weapons weapons)
	{
		if (weapons != null)
		{
			weapons.WeaponChanged = (System.Action)System.Delegate.Combine(weapons.WeaponChanged, new System.Action(OnWeaponChanged));
		}
	}

	private void OnWeaponChanged()
	{
		// Resetting the cache makes the new weapon's count show even if it equals the previous
		// number.
		m_CurrentBullets = -1;
		m_Weapon = GetWeapon();
		Color color = (m_AmmoCountText.color = GetColor(m_Weapon));
		m_InfiniteAmmoImage.color = color;
		if (m_Weapon == null)
		{
			DisableElements();
		}
		UpdateUi();
	}

	private void DeregisterForWeaponChanges(Weapons oldWeapons)
	{
		if (oldWeapons != null)
		{
			oldWeapons.WeaponChanged = (System.Action)System.Delegate.Remove(oldWeapons.WeaponChanged, new System.Action(OnWeaponChanged));
		}
	}

	protected override void DoUpdate()
	{
		UpdateUi();
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		OnWeaponChanged();
	}

	private void Awake()
	{
		// Both elements stay hidden until a weapon is resolved.
		DisableElements();
	}

	private void UpdateUi()
	{
		if (!(m_Weapon == null))
		{
			if (m_Weapon.Has_infinite_ammo())
			{
				if (!m_InfiniteAmmoImage.gameObject.activeSelf)
				{
					m_InfiniteAmmoImage.gameObject.SetActive(true);
					m_AmmoCountText.gameObject.SetActive(false);
				}
			}
			else if (!m_AmmoCountText.gameObject.activeSelf)
			{
				m_AmmoCountText.gameObject.SetActive(true);
				m_InfiniteAmmoImage.gameObject.SetActive(false);
			}
			// For example, 7 bullets is written as "007" and left untouched until the count
			// changes.
			if (m_AmmoCountText.gameObject.activeSelf && m_CurrentBullets != m_Weapon.Get_current_bullets())
			{
				m_CurrentBullets = m_Weapon.Get_current_bullets();
				m_AmmoCountText.text = $"{m_CurrentBullets:D3}";
			}
		}
	}

	private void DisableElements()
	{
		if (m_InfiniteAmmoImage.gameObject.activeSelf)
		{
			m_InfiniteAmmoImage.gameObject.SetActive(false);
		}
		if (m_AmmoCountText.gameObject.activeSelf)
		{
			m_AmmoCountText.gameObject.SetActive(false);
		}
	}

	private Color GetColor(Weapon weapon)
	{
		if (AiEntity == null || weapon == null)
		{
			return Color.clear;
		}
		Weapon currentWeapon = AiEntity.GetCurrentWeapon(false);
		// Reference comparison, so any weapon other than the one currently out gets the holstered
		// colour.
		if ((object)currentWeapon != (object)weapon)
		{
			return SrColors.WeaponHolstered;
		}
		return SrColors.WeaponOutSecondary;
	}

	private Weapon GetWeapon()
	{
		if (Weapons == null)
		{
			return null;
		}
		if (WeaponIndex != -1)
		{
			return Weapons.GetWeapon(WeaponIndex);
		}
		int currentWeaponIndex = Weapons.GetCurrentWeaponIndex();
		if (currentWeaponIndex != -1)
		{
			return Weapons.GetWeapon(currentWeaponIndex);
		}
		// Reached when there is no fixed index and the current index is -1.
		return Weapons.GetWeaponToToggleTo();
	}
}
