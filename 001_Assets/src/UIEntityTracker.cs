/*
 * Draws one entity's tracker widget: colored fill bars taken from the m_Sprites and m_SpriteBGs
 * slots, a face sprite and a fill timer. SetTarget binds the widget to the target's UID and
 * subscribes to its "_Timer_01" channel. Each Add*Bar method takes the next free slot and
 * subscribes to the matching channel. Incoming float broadcasts are routed by listener id, either
 * to the timer or to a bar's fill amount clamped to 0..1. SetIconSprites stores a normal and a
 * selected face sprite name, and m_Selected chooses between them.
 */
using UnityEngine;

public class UIEntityTracker : UITracker, ValueListener
{
	public UISprite[] m_Sprites;
	public UISprite[] m_SpriteBGs;
	/// <summary>
	/// Index of the next free slot in both sprite arrays; ResetBars sets it back to 0.
	/// </summary>
	private int m_NextAvailableBar = 0;

	private string m_FaceSpriteName = string.Empty;
	private string m_FaceSpriteSelectedName = string.Empty;

	private bool m_TimerShowing = false;
	public UISprite m_FaceSprite;
	public UISprite m_Timer;
	public UISprite m_TimerBG;
	private float m_TimerProgression = 0;

	//Colors
	public Color m_HealthColor = Color.red;
	/// <summary>
	/// Color division also halves alpha, so red (1,0,0,1) gives a background of (0.5,0,0,0.5).
	/// </summary>
	public Color m_HealthBGColor = Color.red / 2.0f;

	public Color m_ShieldColor = Color.blue;
	public Color m_ShieldBGColor = Color.blue / 2.0f;

	public Color m_EnergyColor = Color.yellow;
	public Color m_EnergyBGColor = Color.yellow / 2.0f;

	public Color m_ArmorColor = Color.white;
	public Color m_ArmorBGColor = Color.white / 2.0f;

	/// <summary>
	/// A value of -1 means not subscribed; the Add*Bar methods subscribe only while their id is -1.
	/// </summary>
	private int m_BroadcastIDHackRemaining = -1;
	private int m_BroadcastIDHackProgression = -1;
	private int m_BroadcastIDTimer_01 = -1;
	private int m_BroadcastIDHealth = -1;
	private int m_BroadcastIDShield = -1;
	private int m_BroadcastIDEnergy = -1;
	private int m_BroadcastIDArmor = -1;

	private void Awake()
	{
		ResetBars();
	}

	public void OnDestroy()
	{
		if (Application.isPlaying)
		{
			ValueBroadcaster._RemoveListener(m_BroadcastIDHackRemaining, this);
			ValueBroadcaster._RemoveListener(m_BroadcastIDTimer_01, this);
			ValueBroadcaster._RemoveListener(m_BroadcastIDHealth, this);
			ValueBroadcaster._RemoveListener(m_BroadcastIDShield, this);
			ValueBroadcaster._RemoveListener(m_BroadcastIDEnergy, this);
			ValueBroadcaster._RemoveListener(m_BroadcastIDArmor, this);
		}
	}

	public override void SetTarget(Transform target, Vector3 worldOffset, Vector2 screenOffset)
	{
		base.SetTarget(target, worldOffset, screenOffset);

		//Add all listeners
		UID uid = target.GetComponent<UID>();
		string _baseName = uid.GetID().ToString();

		// Drops the previous target's subscriptions and resets the bar ids to -1, so the next
		// Add*Bar calls subscribe to the new target's channels.
		ValueBroadcaster._RemoveListener(m_BroadcastIDTimer_01, this);
		ValueBroadcaster._RemoveListener(m_BroadcastIDHealth, this);
		ValueBroadcaster._RemoveListener(m_BroadcastIDShield, this);
		ValueBroadcaster._RemoveListener(m_BroadcastIDEnergy, this);
		ValueBroadcaster._RemoveListener(m_BroadcastIDArmor, this);
		m_BroadcastIDHealth = -1;
		m_BroadcastIDShield = -1;
		m_BroadcastIDEnergy = -1;
		m_BroadcastIDArmor = -1;

		m_BroadcastIDTimer_01 = ValueBroadcaster._AddListener(_baseName + "_Timer_01", this);

		HideTimer();
	}

	private bool m_Selected = false;

	public void SetSelected(bool selected)
	{
		// Selecting shows the tracker, but deselecting does not hide it.
		m_Selected = selected;

		//Set the face sprite
		if (m_FaceSprite != null)
			m_FaceSprite.spriteName = !m_Selected ? m_FaceSpriteName : m_FaceSpriteSelectedName;

		if (m_Selected)
			Show();
	}

	public void SetIcon(int _icon)
	{
		// The offset is reset before the switch and is set to -32 only for icon 0.
		m_HACK_iconOffset = 0;

		//Set the face sprite
		if (m_FaceSprite != null)
		{
			// Icon 0 restores the stored face name without showing; icons 1 to 8 set a fixed
			// sprite and show the tracker; other values leave the face unchanged.
			switch (_icon)
			{
				case 0: //Normal FACE
					m_FaceSprite.spriteName = m_FaceSpriteName;
					m_HACK_iconOffset = -32;
					break;
				case 1: //Alert...
					m_FaceSprite.spriteName = "Exclamation";
					Show();
					break;
				case 2:
					m_FaceSprite.spriteName = "stop";
					Show();
					break;
				case 3:
					m_FaceSprite.spriteName = "Message";
					Show();
					break;
				case 4:
					m_FaceSprite.spriteName = "IDScan";
					Show();
					break;
				case 5:
					m_FaceSprite.spriteName = "Confused";
					Show();
					break;
				case 6:
					m_FaceSprite.spriteName = "EntityIconDoctor";
					Show();
					break;
				case 7:
					m_FaceSprite.spriteName = "EntityIconScientist";
					Show();
					break;
				case 8:
					m_FaceSprite.spriteName = "EntityIconVIP";
					Show();
					break;
				default:
					break; //Don't show
			}
		}
	}

	public enum SpriteIcons
	{
		PlaceHolder = 0,
		AgentSoldier = 1,
		AgentSupport = 2,
		AgentAssassin = 3,
		AgentHacker = 4,
	}

	public void SetIconSprites(SpriteIcons id)
	{
		// Both names are stored so SetSelected can swap them later; an unlisted value keeps the
		// previous names.
		m_HACK_iconOffset = 0;

		switch (id)
		{
			case SpriteIcons.PlaceHolder:
				m_FaceSpriteName = string.Empty;
				m_FaceSpriteSelectedName = string.Empty;
				m_HACK_iconOffset = -32;
				break;
			case SpriteIcons.AgentSoldier:
				m_FaceSpriteName = "AgentProfileIcon_Soldier";
				m_FaceSpriteSelectedName = "AgentProfileIcon_SoldierSelected";
				break;
			case SpriteIcons.AgentSupport:
				m_FaceSpriteName = "AgentProfileIcon_Support";
				m_FaceSpriteSelectedName = "AgentProfileIcon_SupportSelected";
				break;
			case SpriteIcons.AgentAssassin:
				m_FaceSpriteName = "AgentProfileIcon_Assassin";
				m_FaceSpriteSelectedName = "AgentProfileIcon_AssassinSelected";
				break;
			case SpriteIcons.AgentHacker:
				m_FaceSpriteName = "AgentProfileIcon_Hacker";
				m_FaceSpriteSelectedName = "AgentProfileIcon_HackerSelected";
				break;
		}

		if (m_FaceSprite == null)
		{
			Debug.LogWarning("No face sprite set: " + name);
		}
		else
			m_FaceSprite.spriteName = !m_Selected ? m_FaceSpriteName : m_FaceSpriteSelectedName;
	}

	/// <summary>
	/// Hides every bar and frees all slots but keeps the channel subscriptions; null entries are
	/// skipped.
	/// </summary>
	public void ResetBars()
	{
		m_NextAvailableBar = 0;
		m_HealthBarIndex = -1;
		m_EnergyBarIndex = -1;
		m_ShieldBarIndex = -1;
		m_ArmorBarIndex = -1;

		foreach (UISprite s in m_Sprites)
		{
			if (s != null)
				s.gameObject.SetActive(false);
		}

		foreach (UISprite s in m_SpriteBGs)
		{
			if (s != null)
				s.gameObject.SetActive(false);
		}
	}

	private int m_HealthBarIndex = -1;
	/// <summary>
	/// Each call takes a new slot even if a health bar already exists, but subscribes only once;
	/// m_Target must carry a UID.
	/// </summary>
	public void AddHealthBar()
	{
		string _baseName = m_Target.GetComponent<UID>().GetID().ToString();

		m_HealthBarIndex = AddBar(m_HealthColor, m_HealthBGColor);

		if (m_BroadcastIDHealth == -1)
		{
			m_BroadcastIDHealth = ValueBroadcaster._AddListener(_baseName + "_SetHealth", this);
		}
	}

	private int m_EnergyBarIndex = -1;
	public void AddEnergyBar()
	{
		m_EnergyBarIndex = AddBar(m_EnergyColor, m_EnergyBGColor);

		string _baseName = m_Target.GetComponent<UID>().GetID().ToString();

		if (m_BroadcastIDEnergy == -1)
		{
			m_BroadcastIDEnergy = ValueBroadcaster._AddListener(_baseName + "_SetEnergy", this);
		}
	}

	private int m_ShieldBarIndex = -1;
	public void AddShieldBar()
	{
		m_ShieldBarIndex = AddBar(m_ShieldColor, m_ShieldBGColor);
		string _baseName = m_Target.GetComponent<UID>().GetID().ToString();

		if (m_BroadcastIDShield == -1)
		{
			m_BroadcastIDShield = ValueBroadcaster._AddListener(_baseName + "_SetShield", this);
		}
	}

	private int m_ArmorBarIndex = -1;
	public void AddArmorBar()
	{
		m_ArmorBarIndex = AddBar(m_ArmorColor, m_ArmorBGColor);

		string _baseName = m_Target.GetComponent<UID>().GetID().ToString();

		if (m_BroadcastIDArmor == -1)
		{
			m_BroadcastIDArmor = ValueBroadcaster._AddListener(_baseName + "_SetArmor", this);
		}
	}

	/// <summary>
	/// Slots are handed out in call order: the first bar added gets 0 and the next gets 1. With
	/// three sprites, a fourth call indexes 3 and throws IndexOutOfRangeException.
	/// </summary>
	private int AddBar(Color c, Color cBG)
	{
		int _bar = m_NextAvailableBar;
		m_NextAvailableBar++;

		m_Sprites[_bar].color = c;
		m_Sprites[_bar].gameObject.SetActive(true);

		//Add the bg
		m_SpriteBGs[_bar].color = cBG;
		m_SpriteBGs[_bar].gameObject.SetActive(true);

		return _bar;
	}

	public void HideTimer()
	{
		// The flag is updated even when no timer sprite is assigned.
		m_TimerShowing = false;

		if (m_Timer != null)
		{
			m_Timer.gameObject.SetActive(false);
			m_TimerBG.gameObject.SetActive(false);
		}
	}

	public void ShowTimer()
	{
		m_TimerShowing = true;

		if (m_Timer != null)
		{
			m_Timer.gameObject.SetActive(true);
			m_TimerBG.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// The values 0 and 1 hide the timer while its fill is still stored; 0.25 shows the timer a
	/// quarter filled.
	/// </summary>
	private void SetTimer(float t)
	{
		Show();

		if (t == 0 || t == 1)
		{
			HideTimer();
		}
		else
		{
			ShowTimer();
		}

		m_Timer.fillAmount = t;

		m_TimerProgression = t;
	}

	public float TimerProgression
	{
		get
		{
			return m_TimerProgression;
		}
	}

	public bool TimerShowing
	{
		get
		{
			return m_TimerShowing;
		}
	}

	public void ReceiveValueBroadcast(float v, int id)
	{
		// Shows the widget only when debug options exist and faces are not switched off.
		if (DebugOptions.Get() != null && !DebugOptions.Get().m_NoFaces)
		{
			Show();
		}

		if (id == m_BroadcastIDHackRemaining)
		{
			SetTimer(v);
		}
		else if (id == m_BroadcastIDHackProgression)
		{
			// Progression is inverted into remaining time, so 0.3 fills the timer to 0.7.
			SetTimer(1.0f - v);
		}
		else if (id == m_BroadcastIDTimer_01)
		{
			SetTimer(v);
		}
		else if (id == m_BroadcastIDHealth)
		{
			// Health and energy bars are only filled once their bar has been added.
			if (m_HealthBarIndex != -1)
				m_Sprites[m_HealthBarIndex].fillAmount = Mathf.Clamp01(v);
		}
		else if (id == m_BroadcastIDShield)
		{
			// Shield and armor create their bar the first time a value arrives; the listener
			// already exists, so only a slot is taken.
			if (m_ShieldBarIndex == -1)
				AddShieldBar();

			m_Sprites[m_ShieldBarIndex].fillAmount = Mathf.Clamp01(v);
		}
		else if (id == m_BroadcastIDEnergy)
		{
			if (m_EnergyBarIndex != -1)
				m_Sprites[m_EnergyBarIndex].fillAmount = Mathf.Clamp01(v);
		}
		else if (id == m_BroadcastIDArmor)
		{
			if (m_ArmorBarIndex == -1)
				AddArmorBar();

			m_Sprites[m_ArmorBarIndex].fillAmount = Mathf.Clamp01(v);
		}
	}

	/// <summary>
	/// Int, string and bool broadcasts are ignored by this widget.
	/// </summary>
	public void ReceiveValueBroadcast(int v, int id)
	{
	}

	public void ReceiveValueBroadcast(string v, int id)
	{
	}

	public void ReceiveValueBroadcast(bool v, int id)
	{
	}
}
