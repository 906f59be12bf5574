/*
 * Runs an AI entity that fights with five weapon slots by cycling a gun mode. In the everything
 * combat mode, Update counts a timer down when offline or on the server. When the timer runs out
 * and the chest and head guns are idle, it picks the next mode: two hands after any other mode,
 * and head or chest after two hands, chosen by a chance that leans away from the last pick. The
 * new mode is applied directly offline, or through a server command relayed to clients by RPC.
 * Each frame the animator gun flags and the extra weapons follow the mode, a knockout revives
 * itself after a delay, and reinforcements are requested when the entity is outnumbered.
 */
using UnityEngine;
using UnityEngine.Networking;

public class ValrafenAI : AIEntity
{
	/// <summary>
	/// Mode values are sent over the network as ints by CallCmdSetGunMode and CallRpcSetGunMode, so
	/// their order matters on both ends.
	/// </summary>
	private enum GunMode
	{
		pistol,
		twoHands,
		chest,
		head
	}

	/// <summary>
	/// Set from an int by SetCombatMode: 0 gives pistol, 1 gives two hands, and any other value
	/// gives everything. Only everything runs the timed gun-mode rotation.
	/// </summary>
	private enum CombatMode
	{
		pistol,
		twoHands,
		everything
	}

	public float m_DelayBeforeApplyTurn = 0.4f;

	private CombatMode m_CombatMode = CombatMode.everything;

	private GunMode m_GunMode;

	private Transform m_Projection;

	private const float m_ChangeGunTimeHead = 10f;

	private const float m_ChangeGunTimeChest = 6f;

	private const float m_ChangeGunTimeHandsMin = 20f;

	private const float m_ChangeGunTimeHandsMax = 30f;

	/// <summary>
	/// Seconds left in the current gun mode. Once it drops below zero, IsTimeToChangeWeapons allows
	/// a switch. OnEnable sets it to 1, so the first switch can come about a second after enabling.
	/// </summary>
	private float m_ChangeGunTimer = 30f;

	/// <summary>
	/// Seconds a knockout lasts before DoAutoRegen starts reviving.
	/// </summary>
	public float m_TimeBeforeAutoGenKicksIn = 10f;

	private bool m_IsKO;

	private float m_AutoRegenTimer;

	/// <summary>
	/// Time.time of the last reinforcement check. Checks run at most every 60 seconds, and a
	/// request pushes the next check a further 120 seconds out.
	/// </summary>
	private float m_LastTimeReinforcementCheck;

	/// <summary>
	/// Chance that leaving two-hands mode picks the head gun rather than the chest. Each head pick
	/// lowers it by 0.1 and each chest pick raises it by 0.1, so two head picks from 0.5 leave 0.3.
	/// </summary>
	private float m_ChanceToGetHead = 0.5f;

	/// <summary>
	/// Lets the chest-open trigger fire once per chest period. It is cleared when the mode leaves
	/// chest.
	/// </summary>
	private bool m_HasStartedChestFiringAnim;

	/// <summary>
	/// These four fields hold the last values written to the four gun animator bools, and
	/// DebugUpdate prints them.
	/// </summary>
	private bool m_AnimStateLGunPrev;

	private bool m_AnimStateRGunPrev;

	private bool m_AnimStateHeadGunPrev;

	private bool m_AnimStateChestGunPrev;

	/// <summary>
	/// Hashes that identify the command and the RPC. They are assigned and registered in the static
	/// constructor.
	/// </summary>
	private static int kCmdCmdSetGunMode;

	private static int kRpcRpcSetGunMode;

	/// <summary>
	/// The weapon slots are 0 pistol, 1 head, 2 chest, 3 right hand and 4 left hand. GetWeaponOut
	/// uses the same numbers.
	/// </summary>
	protected Weapon ChestWeapon => m_Weapons.GetWeapon(2);

	protected Weapon HeadWeapon => m_Weapons.GetWeapon(1);

	protected Weapon LeftWeapon => m_Weapons.GetWeapon(4);

	protected Weapon RightWeapon => m_Weapons.GetWeapon(3);

	protected Weapon Pistol => m_Weapons.GetWeapon(0);

	public void Awake()
	{
		// Cleared before base.Awake, so the base setup runs with the giant-mech flag off.
		m_IAmAGiantMech = false;
		base.Awake();
	}

	protected override INavAgent CreateLocomotion()
	{
		return new StateLocomotion(this);
	}

	public override void OnEnable()
	{
		base.OnEnable();
		m_ChangeGunTimer = 1f;
	}

	/// <summary>
	/// These empty overrides make the entity ignore flinch and knockback and skip the base speed
	/// adjustment.
	/// </summary>
	public override void Flinch()
	{
	}

	public override void Knockback(Vector3 knockback, float downTime = 4f)
	{
	}

	public override void UpdateSpeedAdjust()
	{
	}

	private void Start()
	{
		base.Start();
		// Set after base.Start, so these values are the ones left in place once startup finishes.
		m_AIAbilities &= ~AIAbilities.CanMelee;
		m_AIAbilities &= ~AIAbilities.Sidestep;
		m_EditorFlags |= EntityEditorFlags.NoCoverSupport;
		m_Stats.m_Bravery = 10f;
	}

	public override void Reload()
	{
		// A reload completes at once, with no reload time.
		ReloadFinished();
	}

	public override void SetAimForTarget(Vector3 _pos, Weapon _weapon = null, bool _immediate = false)
	{
		// A large timer keeps gun IK from being disabled while aiming. The body is turned to face
		// the target before the base aim runs.
		m_DisableGunIkTimer = 9999f;
		SetForceFacePos(_pos);
		base.SetAimForTarget(_pos, _weapon, _immediate);
	}

	public override void WeaponShotFired()
	{
		CallBackAIEvents(AIEventNotification.FiredWeapon);
	}

	public override void SetDefaultStateOfWeapon()
	{
		// Draws a weapon only when the wardrobe exists and has finished building, the entity has
		// started, and nothing is in hand.
		if (!(m_Wardrobe == null) && !m_Wardrobe.m_BuildingBody && m_HasStarted && GetWeapon() == null)
		{
			GetWeaponOut();
		}
	}

	public override void GetWeaponOut(bool validate = true)
	{
		if ((bool)m_Wardrobe && !m_Wardrobe.m_BuildingBody)
		{
			switch (m_GunMode)
			{
			case GunMode.pistol:
				Log(" Get Pistol out ");
				m_Weapons.GetSpecificWeaponOut(0);
				break;
			case GunMode.twoHands:
				Log(" Get Hand Right out ");
				m_Weapons.GetSpecificWeaponOut(3);
				break;
			case GunMode.chest:
				// Switching to the chest gun first sends ACTION_STOP_SHOOT to the state stack. If
				// the chest gun is already the current weapon, nothing is done.
				if (m_Weapons.GetCurrentWeaponIndex() != 2)
				{
					Log(" Get chest out ");
					Message message = Message.CreateMessageCause(EventMessageType.ACTION_STOP_SHOOT, base.transform, null);
					m_Stack.HandleMessage(message);
					m_Weapons.GetSpecificWeaponOut(2);
				}
				break;
			case GunMode.head:
				Log(" Get Head out ");
				m_Weapons.GetSpecificWeaponOut(1);
				break;
			}
		}
	}

	public override void MSG_KnockedOut(float val)
	{
		base.MSG_KnockedOut(val);
		Log(" KO ");
		// Starts the delay before DoAutoRegen begins reviving.
		m_AutoRegenTimer = m_TimeBeforeAutoGenKicksIn;
		m_IsKO = true;
	}

	public override void MSG_Regenerate(float val)
	{
		base.MSG_Regenerate(val);
		Log(" Regen ");
		m_AutoRegenTimer = 0f;
		m_IsKO = false;
	}

	public override void Death(float val)
	{
		base.Death(val);
		m_AutoRegenTimer = 0f;
		m_IsKO = false;
		// On death, every gun slot stops shooting and any cannon ground marker is removed.
		StopShootingExtraWeapons();
	}

	private void StartProjection(Vector3 _pos)
	{
		// Only one ground marker exists at a time, so an old one is despawned before a new one is
		// spawned.
		if ((bool)m_Projection)
		{
			EndProjection();
		}
		Transform template = Manager.GetEffectManager().GetTemplate(EffectManager.EffectID.MechPlasmaTrackerSmall);
		m_Projection = TrashMan.spawn(template, _pos, Quaternion.identity);
	}

	private void EndProjection()
	{
		if ((bool)m_Projection)
		{
			TrashMan.despawn(m_Projection.gameObject);
		}
		m_Projection = null;
	}

	private void DebugUpdate()
	{
		if (!DebugOptions.ms_DebugEnabled)
		{
			return;
		}
		if (Pistol != null)
		{
			Log(DebugPage.Weapon, "Pistol is SHooting " + Pistol.IsShooting() + " is Out " + Pistol.IsOut);
		}
		if (ChestWeapon != null)
		{
			Log(DebugPage.Weapon, "Chest is SHooting " + ChestWeapon.IsShooting() + " is Out " + ChestWeapon.IsOut);
		}
		if (HeadWeapon != null)
		{
			Log(DebugPage.Weapon, "Head is SHooting " + HeadWeapon.IsShooting() + " is Out " + HeadWeapon.IsOut);
		}
		if (LeftWeapon != null)
		{
			Log(DebugPage.Weapon, "HandLeft is SHooting " + LeftWeapon.IsShooting() + " is Out " + LeftWeapon.IsOut);
		}
		if (RightWeapon != null)
		{
			Log(DebugPage.Weapon, "HandRight is SHooting " + RightWeapon.IsShooting() + " is Out " + RightWeapon.IsOut);
		}
		Log(DebugPage.Weapon, "m_GunMode " + m_GunMode + ", m_CombatMode " + m_CombatMode + " m_ChanceToGetHead " + m_ChanceToGetHead + " anim layer " + GetCurrentAnimLayer() + " " + m_Animator.GetLayerName(GetCurrentAnimLayer()));
		Log(DebugPage.Weapon, " m_AnimStateLGunPrev " + m_AnimStateLGunPrev);
		Log(DebugPage.Weapon, " m_AnimStateRGunPrev " + m_AnimStateRGunPrev);
		Log(DebugPage.Weapon, " m_AnimStateHeadGunPrev " + m_AnimStateHeadGunPrev);
		Log(DebugPage.Weapon, " m_AnimStateChestGunPrev " + m_AnimStateChestGunPrev);
	}

	private bool CannonIsCharging()
	{
		return ChestWeapon != null && ChestWeapon.IsCharging();
	}

	protected override void Update()
	{
		base.Update();
		DebugUpdate();
		switch (m_CombatMode)
		{
		case CombatMode.everything:
			DoCombatModeEverythingLogic();
			break;
		}
		DoAutoRegen();
		UpdateWeaponAnimState();
		// Extra guns are stopped each frame unless the Shoot state is firing or the chest cannon
		// is charging. TellExtraGunsToShoot then restarts the guns that the current mode needs.
		Shoot shoot = (Shoot)m_Stack.Find(typeof(Shoot));
		if (shoot == null || (!shoot.IsShooting && !CannonIsCharging()))
		{
			StopShootingExtraWeapons();
		}
		TellExtraGunsToShoot();
		CheckForReinforcements();
	}

	private void DoCombatModeEverythingLogic()
	{
		// Only single-player or the server advances the timer and picks modes. Clients get the
		// mode through the RPC.
		if (!Manager.GetNetworkManager().IsMultiplayerActive() || Manager.GetNetworkManager().IsMultiplayerServer())
		{
			m_ChangeGunTimer -= Time.deltaTime;
			if (IsTimeToChangeWeapons())
			{
				SetNextWeaponStage();
			}
		}
		DoChestCannonLogic();
		UpdateHeadAndChestFiringAnimState();
		// In head mode, the open-head animation bool is cleared once the head gun has fired at
		// least one bullet.
		if (m_GunMode == GunMode.head && HeadWeapon != null && HeadWeapon.m_BulletIndex > 0)
		{
			Log(" Stop Firing Face");
			StopFiringFace();
		}
	}

	private void TellExtraGunsToShoot()
	{
		if (!(GetWeapon() == null) && !(GetWeapon() == null) && GetWeapon().Has_target())
		{
			// The left hand aims at the target transform if one exists, otherwise at the target
			// position. The head and chest guns always aim at the position.
			Transform transform = GetWeapon().Get_target_transform();
			if (m_CombatMode == CombatMode.twoHands)
			{
				if (transform != null)
				{
					LeftWeapon.Start_shooting(transform);
				}
				else
				{
					LeftWeapon.Start_shooting(GetWeapon().Get_target_pos());
				}
			}
			if (m_CombatMode != CombatMode.everything)
			{
				return;
			}
			switch (m_GunMode)
			{
			case GunMode.twoHands:
				if (transform != null)
				{
					LeftWeapon.Start_shooting(transform);
				}
				else
				{
					LeftWeapon.Start_shooting(GetWeapon().Get_target_pos());
				}
				break;
			case GunMode.head:
				// The head and chest guns are started only when idle, so a shot in progress is not
				// restarted every frame.
				if (!HeadWeapon.IsShooting())
				{
					HeadWeapon.Start_shooting(GetWeapon().Get_target_pos());
				}
				break;
			case GunMode.chest:
				if (!ChestWeapon.IsShooting())
				{
					ChestWeapon.Start_shooting(GetWeapon().Get_target_pos());
				}
				break;
			}
		}
	}

	private bool IsTimeToChangeWeapons()
	{
		return m_CombatMode == CombatMode.everything && m_ChangeGunTimer < 0f;
	}

	private void SetNextWeaponStage()
	{
		// Mode changes wait until the chest and head guns are idle, so a timer below zero simply
		// holds until then.
		if (ChestWeapon != null && !ChestWeapon.IsShooting() && !HeadWeapon.IsShooting())
		{
			GunMode gunMode = PickNextGunMode();
			if (gunMode == GunMode.head)
			{
				m_ChanceToGetHead -= 0.1f;
			}
			else if (gunMode == GunMode.chest)
			{
				m_ChanceToGetHead += 0.1f;
			}
			SetGunMode(gunMode);
			SetChangeGunTime(gunMode);
		}
	}

	private GunMode PickNextGunMode()
	{
		if (m_GunMode == GunMode.twoHands)
		{
			return (!(Random.value < m_ChanceToGetHead)) ? GunMode.chest : GunMode.head;
		}
		return GunMode.twoHands;
	}

	private void SetGunMode(GunMode gMode)
	{
		// Offline the mode is set directly. In multiplayer only the server sends it, through the
		// command, which relays it to clients by RPC. A client does nothing here.
		if (!Manager.GetNetworkManager().IsMultiplayerActive())
		{
			DoSetGunMode(gMode);
		}
		else if (Manager.GetNetworkManager().IsMultiplayerServer())
		{
			CallCmdSetGunMode(gMode);
		}
	}

	[Command]
	private void CmdSetGunMode(GunMode gMode)
	{
		CallRpcSetGunMode(gMode);
	}

	[ClientRpc]
	private void RpcSetGunMode(GunMode gMode)
	{
		DoSetGunMode(gMode);
	}

	private void DoSetGunMode(GunMode gMode)
	{
		Log(" Set GunMode " + gMode + " from " + m_GunMode);
		// ACTION_CHANGE_WEAPON reaches the state stack before the mode changes. The old mode is
		// then closed: leaving head clears the open-head bool, and leaving chest lets the chest
		// trigger fire again.
		Message message = Message.CreateMessageCause(EventMessageType.ACTION_CHANGE_WEAPON, base.transform, null, 0f);
		m_Stack.HandleMessage(message);
		if (m_GunMode == GunMode.head)
		{
			StopFiringFace();
		}
		else if (m_GunMode == GunMode.chest)
		{
			m_HasStartedChestFiringAnim = false;
		}
		m_GunMode = gMode;
		// All guns stop and the head and chest bullet indexes reset to 0, so the head-bullet check
		// in DoCombatModeEverythingLogic starts over in the new mode.
		StopShootingExtraWeapons();
		if (gMode == GunMode.pistol)
		{
			GetWeaponOut();
		}
		Weapon weapon = HeadWeapon;
		if (weapon != null)
		{
			weapon.m_BulletIndex = 0;
		}
		weapon = ChestWeapon;
		if (weapon != null)
		{
			weapon.m_BulletIndex = 0;
		}
		UpdateWeaponAnimState();
	}

	private void SetChangeGunTime(GunMode gm)
	{
		// Two-hands mode lasts a random 20 to 30 seconds, chest mode 6 seconds and head mode 10
		// seconds.
		switch (gm)
		{
		case GunMode.pistol:
		case GunMode.twoHands:
			m_ChangeGunTimer = Random.RandomRange(m_ChangeGunTimeHandsMin, m_ChangeGunTimeHandsMax);
			break;
		case GunMode.chest:
			m_ChangeGunTimer = m_ChangeGunTimeChest;
			break;
		case GunMode.head:
			m_ChangeGunTimer = m_ChangeGunTimeHead;
			break;
		}
	}

	private void DoChestCannonLogic()
	{
		Weapon chestWeapon = ChestWeapon;
		// When the chest cannon starts charging, its target is moved to the floor, the Shoot state
		// is retargeted there, and a ground marker is placed. Once charging stops, the marker is
		// removed.
		if (chestWeapon != null && chestWeapon.IsCharging() && m_Projection == null)
		{
			Vector3 pos = chestWeapon.Get_target_pos();
			GetFloorPos(ref pos);
			Shoot shoot = (Shoot)m_Stack.Find(typeof(Shoot));
			shoot.ChangeTargetPos(pos);
			StartProjection(pos);
		}
		else if ((bool)m_Projection && !CannonIsCharging())
		{
			EndProjection();
		}
	}

	private void UpdateHeadAndChestFiringAnimState()
	{
		if (m_CombatMode != CombatMode.everything)
		{
			return;
		}
		Shoot shoot = (Shoot)m_Stack.Find(typeof(Shoot));
		// Opens the head or chest animation while the Shoot state fires or the cannon charges. The
		// chest trigger fires once, guarded by m_HasStartedChestFiringAnim.
		if (shoot != null && (shoot.IsShooting || CannonIsCharging()))
		{
			switch (m_GunMode)
			{
			case GunMode.head:
				StartFiringFace();
				break;
			case GunMode.chest:
				StartFiringChest();
				break;
			}
		}
	}

	private void UpdateWeaponAnimState()
	{
		// A speed of 0 is treated as moving (1) unless a cover combat, go-and-kill or melee state
		// is on the stack. For example, standing idle with none of those states clears all four
		// gun bools and puts away any weapon other than the pistol.
		float num = m_Animator.GetFloat(AIEntity.m_APSpeed);
		if (num == 0f && m_Stack.Find(typeof(StateCoverCombat)) == null && m_Stack.Find(typeof(StateGotoAndKill)) == null && m_Stack.Find(typeof(StateMeleeAttack)) == null)
		{
			num = 1f;
		}
		if (num > 0f)
		{
			SetAnimValue(AIEntity.m_APValrafenL_Gun, false, false);
			SetAnimValue(AIEntity.m_APValrafenR_Gun, false, false);
			SetAnimValue(AIEntity.m_APValrafenHead_Gun, false, false);
			SetAnimValue(AIEntity.m_APValrafenChest_Gun, false, false);
			m_AnimStateLGunPrev = (m_AnimStateRGunPrev = (m_AnimStateHeadGunPrev = (m_AnimStateChestGunPrev = false)));
			if (m_GunMode != GunMode.pistol)
			{
				PutWeaponAway(switchTranistion: false);
			}
			return;
		}
		// When stationary in combat, the left and right bools follow two-hands mode, and the head
		// and chest bools follow their own modes.
		bool flag = m_CombatMode == CombatMode.twoHands || (m_CombatMode == CombatMode.everything && m_GunMode == GunMode.twoHands);
		bool flag2 = m_CombatMode == CombatMode.twoHands || (m_CombatMode == CombatMode.everything && m_GunMode == GunMode.twoHands);
		bool flag3 = m_CombatMode == CombatMode.everything && m_GunMode == GunMode.head;
		bool flag4 = m_CombatMode == CombatMode.everything && m_GunMode == GunMode.chest;
		SetAnimValue(AIEntity.m_APValrafenL_Gun, flag, false);
		m_AnimStateLGunPrev = flag;
		SetAnimValue(AIEntity.m_APValrafenR_Gun, flag2, false);
		m_AnimStateRGunPrev = flag2;
		SetAnimValue(AIEntity.m_APValrafenHead_Gun, flag3, false);
		m_AnimStateHeadGunPrev = flag3;
		SetAnimValue(AIEntity.m_APValrafenChest_Gun, flag4, false);
		m_AnimStateChestGunPrev = flag4;
		// Every mode except pistol draws its weapon here each frame. The pistol is drawn by
		// DoSetGunMode when that mode is set.
		if (m_GunMode != GunMode.pistol)
		{
			GetWeaponOut();
		}
	}

	private void StartFiringFace()
	{
		SetAnimValue(AIEntity.m_APValrafenDramaticOpenHead, true, false);
	}

	private void StopFiringFace()
	{
		SetAnimValue(AIEntity.m_APValrafenDramaticOpenHead, false, false);
	}

	private void StartFiringChest()
	{
		if (!m_HasStartedChestFiringAnim)
		{
			m_HasStartedChestFiringAnim = true;
			SetAnimTrigger(AIEntity.m_APValrafenDramaticOpenChest);
		}
	}

	private void DoAutoRegen()
	{
		if (!m_IsKO)
		{
			return;
		}
		// After the knockout delay, Do_revive runs every frame at the revive speed until
		// MSG_Regenerate clears the knockout.
		if (m_AutoRegenTimer > 0f)
		{
			m_AutoRegenTimer -= Time.deltaTime;
		}
		else
		{
			m_Health.Do_revive(GetReviveSpeed());
		}
	}

	private void CheckForReinforcements()
	{
		// Example: a check at 161 seconds that requests help sets the mark to 281, so the next
		// check runs after 341 seconds. Without a request, the next check would run after 221
		// seconds.
		if (!(Time.time <= 60f + m_LastTimeReinforcementCheck))
		{
			m_LastTimeReinforcementCheck = Time.time;
			if (IsInCombat())
			{
				float threatAllies = FactionManager.GetThreatAllies(base.transform.position, m_Group);
				float threatEnemies = FactionManager.GetThreatEnemies(base.transform.position, m_Group);
				// Help is requested when allied threat is below 66% of enemy threat. The amount is
				// the difference, at the higher of the area's and the global progression. With
				// allies at 5 and enemies at 10, 5 is below 6.6, so 5 is requested.
				if (!(threatAllies >= threatEnemies * 0.66f))
				{
					CompoundArea compoundArea = TileMap.Get().GetCompoundArea(base.transform.position);
					float diff = Mathf.Max(compoundArea.GetProgression(), ProgressionManager.progression);
					compoundArea.RequestReinforcements(threatEnemies - threatAllies, base.transform.position, diff);
					m_LastTimeReinforcementCheck += 120f;
				}
			}
		}
	}

	private void StopShootingExtraWeapons()
	{
		if (m_Weapons != null)
		{
			Weapon weapon = null;
			// Goes through all five slots, so the pistol and hand guns stop too. Any cannon marker
			// is removed afterwards.
			for (int i = 0; i < 5; i++)
			{
				weapon = m_Weapons.GetWeapon(i);
				if (weapon != null && weapon.IsShooting())
				{
					weapon.StopShooting();
				}
			}
			EndProjection();
		}
	}

	/// <summary>
	/// The arm, face and chest activations each send ACTION_START_PRESHOOT to the state stack.
	/// AnimEvent calls them from named animation events.
	/// </summary>
	internal void ActivateArmWeapon()
	{
		Message message = Message.CreateMessageCause(EventMessageType.ACTION_START_PRESHOOT, base.transform, null, 0.5f);
		m_Stack.HandleMessage(message);
	}

	internal void ActivateFaceWeapon()
	{
		Message message = Message.CreateMessageCause(EventMessageType.ACTION_START_PRESHOOT, base.transform, null, 0.5f);
		m_Stack.HandleMessage(message);
	}

	internal void ActivateChestWeapon()
	{
		Message message = Message.CreateMessageCause(EventMessageType.ACTION_START_PRESHOOT, base.transform, null, 0.5f);
		m_Stack.HandleMessage(message);
	}

	public override void AnimEvent(string _str)
	{
		// The event names Face, Chest and AttackFinished start the pre-shoot. Any other name goes
		// to the base handler.
		if (_str.Equals("Face"))
		{
			ActivateFaceWeapon();
		}
		else if (_str.Equals("Chest"))
		{
			ActivateChestWeapon();
		}
		else if (_str.Equals("AttackFinished"))
		{
			ActivateArmWeapon();
		}
		else
		{
			base.AnimEvent(_str);
		}
	}

	internal void SetCombatMode(int combatMode)
	{
		// Every combat mode starts in two-hands gun mode except pistol.
		if (combatMode == 0)
		{
			m_CombatMode = CombatMode.pistol;
			m_GunMode = GunMode.pistol;
		}
		else if (combatMode == 1)
		{
			m_CombatMode = CombatMode.twoHands;
			m_GunMode = GunMode.twoHands;
		}
		else
		{
			m_CombatMode = CombatMode.everything;
			m_GunMode = GunMode.twoHands;
		}
	}

	private void UNetVersion()
	{
	}

	/// <summary>
	/// Server-side entry for the command. It reads the mode int written by CallCmdSetGunMode and
	/// runs CmdSetGunMode, or logs an error when no server is active.
	/// </summary>
	protected static void InvokeCmdCmdSetGunMode(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError("Command CmdSetGunMode called on client.");
		}
		else
		{
			((ValrafenAI)obj).CmdSetGunMode((GunMode)reader.ReadInt32());
		}
	}

	private void CallCmdSetGunMode(GunMode gMode)
	{
		if (!NetworkClient.active)
		{
			Debug.LogError("Command function CmdSetGunMode called on server.");
			return;
		}
		// When this is the server, the command runs directly. Otherwise the hash, network id and
		// mode are serialized and sent.
		if (base.isServer)
		{
			CmdSetGunMode(gMode);
			return;
		}
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((short)5);
		networkWriter.WritePackedUInt32((uint)kCmdCmdSetGunMode);
		networkWriter.Write(GetComponent<NetworkIdentity>().netId);
		networkWriter.Write((int)gMode);
		SendCommandInternal(networkWriter, 0, "CmdSetGunMode");
	}

	/// <summary>
	/// Client-side entry for the RPC. It reads the mode int and applies it through RpcSetGunMode
	/// and DoSetGunMode.
	/// </summary>
	protected static void InvokeRpcRpcSetGunMode(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkClient.active)
		{
			Debug.LogError("RPC RpcSetGunMode called on server.");
		}
		else
		{
			((ValrafenAI)obj).RpcSetGunMode((GunMode)reader.ReadInt32());
		}
	}

	private void CallRpcSetGunMode(GunMode gMode)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError("RPC Function RpcSetGunMode called on client.");
			return;
		}
		// Writes the RPC hash, this object's network id and the mode int, and sends them to the
		// clients.
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((short)2);
		networkWriter.WritePackedUInt32((uint)kRpcRpcSetGunMode);
		networkWriter.Write(GetComponent<NetworkIdentity>().netId);
		networkWriter.Write((int)gMode);
		SendRPCInternal(networkWriter, 0, "RpcSetGunMode");
	}

	/// <summary>
	/// Registers both handlers under their hashes with UnityEngine.Networking, so incoming messages
	/// reach the Invoke methods.
	/// </summary>
	static ValrafenAI()
	{
		kCmdCmdSetGunMode = -1467700216;
		NetworkBehaviour.RegisterCommandDelegate(typeof(ValrafenAI), kCmdCmdSetGunMode, InvokeCmdCmdSetGunMode);
		kRpcRpcSetGunMode = 691043422;
		NetworkBehaviour.RegisterRpcDelegate(typeof(ValrafenAI), kRpcRpcSetGunMode, InvokeRpcRpcSetGunMode);
		NetworkCRC.RegisterBehaviour("ValrafenAI", 0);
	}

	public override bool OnSerialize(NetworkWriter writer, bool forceAll)
	{
		// This class serializes no state of its own. result stays false, so the base's return
		// value decides.
		bool result = default(bool);
		bool result2 = base.OnSerialize(writer, forceAll);
		return result || result2;
	}

	public override void OnDeserialize(NetworkReader reader, bool initialState)
	{
		base.OnDeserialize(reader, initialState);
	}
}
