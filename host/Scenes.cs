// The scenes as the engine would load them. Scene 0 holds the loader and its loading screen; scene 1, put in when
// the loader asks for it, holds Manager, UIManager and the other managers. The prefabs that the scenes point at are
// game objects with the game's own components under an inactive holder (assets are not in the scene); their
// references inside a prefab are filled with children, a reference to a scene manager points at the scene's own,
// serialized arrays, lists and strings are empty rather than null (as the engine loads them), and art is left blank.
// Everything else is the game's own code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Assets.Scripts.ui.MainMenu;
using Assets.Scripts.ui.LoadOut;
using Assets.Scripts.ui.LoadOut.Gear;
using Assets.Scripts.ui;
using Assets.Scripts.ui.Map;
using Object = UnityEngine.Object;

public static class Scenes
{
	const int PrefabDepth = 5;
	const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

	// What objects of the scenes have beyond their references: components that the game looks for on them (on a
	// container: on its prefab) and children that it looks for in them, by the name of the field that points at them.
	static readonly Dictionary<string, Type[]> ms_Has = new Dictionary<string, Type[]>
	{
		{ "m_CoverIcon", new[] { typeof(CoverIcon) } },
		{ "m_MoveIcon", new[] { typeof(Animator) } },
		{ "m_DebugText_template", new[] { typeof(Text) } },
		{ "m_FloatingMoneyText", new[] { typeof(Text) } },
		{ "m_LoginButtonContainer", new[] { typeof(Button), typeof(Text) } },
		{ "m_InitializeButtonContainer", new[] { typeof(Button), typeof(Text) } },
		{ "LightingManager", new[] { typeof(LogicUpdater) } },
		{ "NavListManager", new[] { typeof(NavMeshAgent) } },
		{ "sCamera", new[] { typeof(Camera), typeof(Fx_Ping) } },
		{ "m_AmmoBox", new[] { typeof(UnityEngine.Networking.NetworkIdentity) } },
		{ "PrefabButton", new[] { typeof(Button), typeof(Text), typeof(Image) } },
		{ "MapCameraViewUi", new[] { typeof(RawImage) } },
		{ "m_InputControlContainer", new[] { typeof(InputField) } },
		{ "m_ConfigureUserUiContainer", new[] { typeof(ConfigureUserUi) } },
		{ "m_PlayersListContainer", new[] { Game("Assets.Scripts.ui.MainMenu.Multiplayer.PlayersListUi") } },
		{ "ScrollListUi", new[] { typeof(ScrollRect) } },
		{ "m_LoginUserListContainer", new[] { typeof(LoginUserListUi) } },
		{ "m_LoadSaveListContainer", new[] { typeof(SaveGameListUi) } },
		{ "LocationTextUi", new[] { typeof(Text) } },
		{ "m_ResourcesAndMessagesPanel", new[] { typeof(ResourcesUi), typeof(EventPopUpUi) } },
		{ "m_JoinButtonParent", new[] { typeof(PrefabButton) } },
		{ "m_UserNameInputContainer", new[] { typeof(UserNameInputUi) } },
		{ "m_ServerNameFilterContainer", new[] { typeof(InputField) } },
		{ "m_Intro", new[] { typeof(Intro) } },
		{ "m_ItemResearchListContainer", new[] { typeof(ItemDataListUi), typeof(Assets.Scripts.ui.Research.ItemResearchListDataSource) } },
		{ "m_ItemResearchDetail", new[] { typeof(Assets.Scripts.ui.Research.ItemResearchDetailUi) } },
		{ "m_ItemResearchGraphContainer", new[] { typeof(ItemResearchGraphUi) } },
		{ "m_LineTemplate", new[] { typeof(Image) } },
		{ "m_MailMessageContainer", new[] { typeof(Assets.Scripts.ui.Mail.MailMessageUi) } },
		{ "m_MailListContainer", new[] { typeof(Assets.Scripts.ui.Mail.MailListUi) } },
		{ "m_EntityInfoPanelUi", new[] { typeof(EntityInfoPanel) } },
		{ "m_AgentSelectorContainer", new[] { typeof(AgentSelectorPanelUi) } },
		{ "m_TeleportHijackedEntitiesGroup", new[] { typeof(Button) } },
		{ "m_TabbedPanelContainer", new[] { typeof(TabbedComparePanelUi) } },
		{ "m_ItemListContainer", new[] { typeof(ItemDataListUi) } },
		{ "m_CloneInfoPanelContainer", new[] { typeof(CloneableInfoUi) } },
		{ "m_OutfitConfigurationContainer", new[] { typeof(OutfitConfigurationUi) } },
		{ "m_ListUiContainer", new[] { typeof(CloneableListUi) } },
		{ "m_ColorPaletteScrollbarContainer", new[] { typeof(Scrollbar) } },
		{ "m_MissionMapUiContainer", new[] { typeof(MissionMapUi) } },
		{ "PrefabToggle", new[] { typeof(Toggle), typeof(Text) } },
		{ "m_QuestDescriptionDataContainer", new[] { typeof(QuestDescriptionDataListUi) } },
		{ "m_BreadCrumbButton", new[] { typeof(Text) } },
		{ "m_PointerText", new[] { typeof(Text) } },
		{ "m_CurrentSkillInfoUi", new[] { typeof(Assets.Scripts.ui.LoadOut.Skills.SkillInfoUi) } },
		{ "m_NextSkillInfoUi", new[] { typeof(Assets.Scripts.ui.LoadOut.Skills.SkillInfoUi) } },
		{ "m_SkillsListContainer", new[] { typeof(Assets.Scripts.ui.LoadOut.Skills.SkillsListUi), typeof(Assets.Scripts.ui.LoadOut.Skills.AvailableSkillsDataSource) } },
		{ "m_AvailableSkillPointsContainer", new[] { typeof(AvailableSkillPointsUi) } },
		{ "m_OptionDataListContainer", new[] { typeof(OptionDataListUi) } },
		{ "m_SubMenuListUiContainer", new[] { typeof(OptionDataListUi) } },
		{ "m_OptionsDataListUiContainer", new[] { typeof(OptionDataListUi) } },
		{ "m_Outro", new[] { typeof(Intro) } },
		{ "m_IngameControlsUi", new[] { typeof(BugReportingUi) } },
		{ "m_BugReportingUiContainer", new[] { typeof(BugReportingUi) } },
		{ "m_ShortCutKeyRect", new[] { typeof(Text) } },
		{ "m_AgentPortrait", new[] { typeof(AgentPortraitUi) } },
		{ "m_SkillPointsIndicator", new[] { typeof(Button) } },
		{ "m_WeaponHud", new[] { typeof(AgentHudWeaponUi) } },
		{ "m_WeaponFoldout", new[] { typeof(WeaponFoldoutUi) } },
		{ "m_TrailFx", new[] { typeof(TrailArc) } },
		{ "m_ResourcesUi", new[] { typeof(ResourcesUi) } },
	};
	static readonly Dictionary<string, Type[]> ms_Holds = new Dictionary<string, Type[]>
	{
		{ "m_CameraAssemblyTemplate", new[] { typeof(Camera) } },
		{ "m_HudLayout", new[] { typeof(AgentsHudUi), typeof(Popup) } },
	};
	// Objects that hold a scroll list, or are a list that does not scroll, with the component that the game looks for
	// on the list's rows (on its row template, a prefab).
	static readonly Dictionary<string, Type> ms_Rows = new Dictionary<string, Type>
	{
		{ "ColorListUi", typeof(ColorListElementUi) },
		{ "LogoSelectorUi", typeof(LogoListElementUi) },
		{ "StringListUi", typeof(StringListElementUi) },
		{ "KeyboardMappingListUi", typeof(KeyboardMappingListElementUi) },
		{ "QuestDescriptionDataListUi", typeof(QuestDescriptionDataUi) },
		{ "LoginUserListUi", Game("LoginUserListElementUi") },
		{ "SaveGameListUi", typeof(SaveGameListElementUi) },
		{ "PlayersListUi", Game("Assets.Scripts.ui.MainMenu.Multiplayer.PlayerListElementUi") },
		{ "m_MessageListRect", typeof(Assets.Scripts.ui.EventPopUp.EventPopUpListElementUi) },
		{ "m_CollapsedMessageListRect", typeof(Assets.Scripts.ui.EventPopUp.EventPopUpListElementUi) },
		{ "m_ItemResearchListContainer", Game("Assets.Scripts.ui.Research.ItemResearchElementUi") },
		{ "m_MailListContainer", Game("Assets.Scripts.ui.Mail.MailListElementUi") },
		{ "m_ItemListContainer", Game("Assets.Scripts.ui.LoadOut.AvailableItemListElementUi") },
		{ "CloneableListUi", Game("CloneableElementUi") },
		{ "ColorPalletListUi", Game("ClothingColorPaletteElementUi") },
		{ "WardrobeTypeListUi", typeof(WardrobeTypeListElementUi) },
		{ "QuestListUi", typeof(QuestListItemUi) },
		{ "m_SkillsListContainer", Game("Assets.Scripts.ui.LoadOut.Skills.SkillsElementUi") },
		{ "m_ServerListUiContainer", Game("Assets.Scripts.ui.MainMenu.Multiplayer.GameServerListElementUi") },
		{ "OptionDataListUi", typeof(OptionDataListElementUi) },
		{ "LanguageListUi", typeof(LanguageListElementUi) },
	};

	// Fields whose object in the scene is of a type under the one declared, by the field's name.
	static readonly Dictionary<string, Type> ms_Is = new Dictionary<string, Type>
	{
		{ "m_LoadGameMenuPanelUi", typeof(LoadSavePanelUi) },
		{ "m_SaveGameMenuPanelUi", typeof(LoadSavePanelUi) },
		{ "m_OptionsMenuPanelUi", typeof(MultiLayerOptionsMenuPanelUi) },
		{ "m_SettingsPanelUi", typeof(OptionsMenuPanelUi) },
		{ "m_MultiplayerOptionsPanelUi", typeof(OptionsMenuPanelUi) },
	};

	// A class of the game's that is not public.
	static Type Game(string name) => typeof(Manager).Assembly.GetType(name, true);

	// Scene 1's managers: the ones that Manager and the others look up in the scene (a reference to one points at it),
	// and the game's sequence that runs splash, login and the game. The quest manager, which copies the story as it wakes,
	// wakes after the callback manager and Manager (which makes the relay beacon manager), whom its first steps call.
	static readonly Type[] ms_SceneManagers = { typeof(DebugOptions), typeof(TextManager), typeof(SrNetworkManager), typeof(AudioManager), typeof(ColorLibrary), typeof(SrColors), typeof(LightingManager), typeof(ItemManager), typeof(AbilityManager), typeof(InfoManager), typeof(WeaponManager), typeof(WardrobeManager), typeof(IdentityManager), typeof(FactionManager), typeof(MapPing), typeof(DMMap), typeof(ProgressionManager), typeof(MessageManager), typeof(LocationManager), typeof(EffectManager), typeof(SpawnManager), typeof(FakeCivManager), typeof(NavListManager), typeof(AIWorld), typeof(sCamera), typeof(InputControl), typeof(FontStyleLibrary), typeof(CallbackManager), typeof(MoneyManager), typeof(TileMap), typeof(Manager), typeof(QuestManager), typeof(UIManager), typeof(GameSequence) };
	// The components that a character's code looks up on itself (UID before Abilities) and its minimap icon, an
	// agent's and a civilian's own, and the prefabs that characters point at (the wardrobe's rigs, whose configurations
	// the wardrobe manager gathers), by the name of the field.
	static readonly Type[] ms_Character = { typeof(UnityEngine.Networking.NetworkIdentity), typeof(UID), typeof(Animator), typeof(NavMeshAgent), typeof(CharacterController), typeof(Modifiers), typeof(Health), typeof(Stunable), typeof(Energy), typeof(Abilities), typeof(Items), typeof(Weapons), typeof(Wardrobe), typeof(Identity), typeof(Effects), typeof(Selectable), typeof(FaceDirection), typeof(Cloneable), typeof(UIEntityInterface), typeof(DMMapIconSR) };
	static readonly Type[] ms_Agent = { typeof(Skills), typeof(RelayBeaconConnection), typeof(Talkable), typeof(DroneOwner), typeof(AgentAI) };
	static readonly Type[] ms_Civilian = { typeof(Talkable), typeof(CivilianAI) };
	// The enemies' own: what a drone, a mech or a turret (on the power and security networks) is.
	static readonly Type[] ms_Guard = { typeof(AIEntity) };
	static readonly Type[] ms_Drone = { typeof(Rigidbody), typeof(FlyingDroneAI) };
	static readonly Type[] ms_Mech = { typeof(MiniMechAI) };
	static readonly Type[] ms_Turret = { typeof(NetworkedNode), typeof(PowerNetwork), typeof(SecurityNetwork), typeof(TurretAI) };
	static readonly Dictionary<string, Type[]> ms_Templates = new Dictionary<string, Type[]>
	{
		{ "m_ShieldTemplate", new[] { typeof(SphereCollider), typeof(DamageReciever), typeof(Shield) } },
		{ "m_MaleRig", new[] { typeof(RigReference) } },
		{ "m_FemaleRig", new[] { typeof(RigReference) } },
	};
	// The references of characters and managers that the game links at run time or makes itself when they are left
	// empty, and the story's quests, which are content that is not here.
	static readonly string[] ms_Empty = { "m_Hijacker", "m_Owner", "m_StealthTransform", "m_Client", "iconContainer", "m_BaseQuestTemplate" };

	static Transform ms_Prefabs;
	static readonly List<Component> ms_Managers = new List<Component>();
	static readonly HashSet<GameObject> ms_Characters = new HashSet<GameObject>();
	static bool ms_SceneOne;
	static Dictionary<GameObject, string> ms_Shown = new Dictionary<GameObject, string>();
	static readonly List<string> ms_Clicks = new List<string>();
	static readonly List<string> ms_Typed = new List<string>();
	// The game's own test runner, placed in scene 1 when asked for (its other settings keep their defaults).
	public static GameRunner.GameType? Runner;
	// The story's base quest, the quest manager's template, when a test gives one (the story is content that is not here).
	public static QuestElement BaseQuest;

	// Scene 0: the loader with its canvas, texts, progress bar and the (inactive) event system.
	static void LoadFirst()
	{
		// The engine's start: the game's static methods marked to run before the first scene loads.
		foreach (MethodInfo m in typeof(Manager).Assembly.GetTypes().SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)))
			if (m.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute)))
				m.Invoke(null, null);
		GameObject holder = new GameObject("Prefabs");
		holder.SetActive(false);
		ms_Prefabs = holder.transform;
		ms_SceneOne = false;
		ms_Shown.Clear();

		GameObject root = new GameObject("Loader");
		root.SetActive(false);
		GameLoader loader = root.AddComponent<GameLoader>();
		loader.m_LoadingCanvas = Child<Canvas>("LoadingCanvas", root.transform);
		loader.m_LoadingTextUi = Child<Text>("LoadingText", loader.m_LoadingCanvas.transform);
		loader.m_VersionText = Child<Text>("VersionText", loader.m_LoadingCanvas.transform);
		loader.m_ProgressBar = Child<Slider>("ProgressBar", loader.m_LoadingCanvas.transform);
		loader.m_EventSystem = Child<EventSystem>("EventSystem", root.transform);
		loader.m_EventSystem.gameObject.SetActive(false);
		loader.m_InputBoxUi = Prefab<InputBoxUi>("InputBoxUi");
		root.SetActive(true);
	}

	// Scene 1: the managers (Manager makes those it lacks), UIManager with the prefabs the scene gives it, and the
	// characters' prefabs, with the plain data that the game needs to run.
	static void LoadSceneOne()
	{
		GameObject root = new GameObject("Game");
		root.SetActive(false);
		ms_Managers.Clear();
		ms_Characters.Clear();
		foreach (Type t in ms_SceneManagers)
			ms_Managers.Add(Child(t, t.Name, root.transform));
		// The agents' prefabs, one a class, also the manager's by prefab index, and a civilian's.
		AIWorld world = root.GetComponentInChildren<AIWorld>(true);
		AgentAI[] agents = Array.ConvertAll(AgentAI.AgentClasses.ToArray(), c => Character<AgentAI>(c + "Prefab", GroupID.Resistance, WardrobeManager.WardrobeTypeGroups.StandardAgents[(int)c], ms_Agent));
		for (int i = 0; i < agents.Length; i++)
			agents[i].m_MyPrefabIndex = (int)(agents[i].m_Class = (AgentAI.AgentClass)i);
		root.GetComponentInChildren<Manager>(true).m_Agents = agents;
		world.m_SoldierPrefab = agents[(int)AgentAI.AgentClass.Soldier];
		world.m_SupportPrefab = agents[(int)AgentAI.AgentClass.Support];
		world.m_AssassinPrefab = agents[(int)AgentAI.AgentClass.Assassin];
		world.m_HackerPrefab = agents[(int)AgentAI.AgentClass.Hacker];
		world.m_CivTemplate = new[] { Character<CivilianAI>("CivilianPrefab", GroupID.Civs, WardrobeManager.WardrobeType.Civilian, ms_Civilian) };
		// The enemies that the spawn manager deals out to the squads of the corporation and of the police (guards and
		// police officers arrest and call reinforcements), and the turret that a level's turret spawners place.
		List<SpawnManager_EnemyEntry> enemies = root.GetComponentInChildren<SpawnManager>(true).m_EnemyDefinitions;
		enemies.Add(Enemy(1, Character<AIEntity>("GuardPrefab", GroupID.Corporate, WardrobeManager.WardrobeType.CorpSoldier, ms_Guard)));
		enemies.Add(Enemy(2, Character<AIEntity>("PolicePrefab", GroupID.Police, WardrobeManager.WardrobeType.Police, ms_Guard)));
		enemies.Add(Enemy(3, Character<FlyingDroneAI>("DronePrefab", GroupID.Corporate, WardrobeManager.WardrobeType.DroneAttack, ms_Drone)));
		enemies.Add(Enemy(4, Character<MiniMechAI>("MechPrefab", GroupID.Corporate, WardrobeManager.WardrobeType.MechMini, ms_Mech)));
		enemies[0].m_Prefab.GetComponent<AIEntity>().m_AIAbilities = enemies[1].m_Prefab.GetComponent<AIEntity>().m_AIAbilities = AIAbilities.CanArrest | AIAbilities.CallReinforcements;
		// A drone hovers over the nav agent that steers it, a part of its own that it keeps on the ground below it.
		Object.DestroyImmediate(enemies[2].m_Prefab.GetComponent<NavMeshAgent>());
		Child<NavMeshAgent>("NavAgent", enemies[2].m_Prefab);
		// A turret has its light, the light's shaft with a material and its turning body as parts, its gun mounted on that
		// body; a machine, it has no wardrobe (which would hand its gun to a rig) nor a person's identity.
		TurretAI turret = Character<TurretAI>("TurretPrefab", GroupID.Corporate, WardrobeManager.WardrobeType.TEST, ms_Turret);
		Object.DestroyImmediate(turret.GetComponent<Wardrobe>());
		Object.DestroyImmediate(turret.GetComponent<Identity>());
		turret.m_Light = Child<Light>("Light", turret.transform);
		turret.m_LightShaft = Child<MeshRenderer>("LightShaft", turret.transform);
		turret.m_LightShaft.sharedMaterial = new Material((Shader)null);
		turret.m_MainBodyTurret = (TurretTracker)Fill(Child<TurretTracker>("MainBody", turret.transform));
		turret.GetComponent<Weapons>().m_WeaponNodeRight = Child<Transform>("GunNode", turret.m_MainBodyTurret.transform);
		// The agents' support drone, which their drone gear gives them.
		FlyingSimpleDroneAI drone = Character<FlyingSimpleDroneAI>("SupportDronePrefab", GroupID.Resistance, WardrobeManager.WardrobeType.PlayerDroneAttack, new[] { typeof(FlyingSimpleDroneAI) });
		root.GetComponentInChildren<ItemManager>(true).m_DronePrefab = drone.transform;
		// The characters' rigs hold a blank bone for each body slot (a drone rides on its agent's chest).
		foreach (RigReference rig in ms_Prefabs.GetComponentsInChildren<RigReference>(true))
			rig.m_Bones = Array.ConvertAll(Enum.GetNames(typeof(WardrobeManager.BodySlot)), n => Child<Transform>(n, rig.transform));
		SrNetworkManager network = root.GetComponentInChildren<SrNetworkManager>(true);
		network.spawnPrefabs.AddRange(agents.Select(a => a.gameObject).Append(world.m_CivTemplate[0].gameObject).Concat(enemies.Select(e => e.m_Prefab.gameObject)).Append(turret.gameObject).Append(drone.gameObject));
		foreach (Component manager in ms_Managers)
			Dress(Fill(manager, ms_Prefabs, new List<Component>()), manager.GetType().Name);
		// The sky drop's pod, which the network spawns, carries its own health.
		SkyDropPod pod = root.GetComponentInChildren<SpawnManager>(true).m_SkyDropPrefab;
		pod.gameObject.AddComponent<UID>();
		pod.gameObject.AddComponent<Health>();
		network.spawnPrefabs.Add(pod.gameObject);
		// The wardrobe's plainest data: a palette of each kind and a skin material for every wardrobe type; its
		// configuration map gathers the characters' wardrobes.
		WardrobeManager wardrobe = root.GetComponentInChildren<WardrobeManager>(true);
		float[] everyType = Enumerable.Repeat(1f, Enum.GetValues(typeof(WardrobeManager.WardrobeType)).Length).ToArray();
		foreach (List<WardrobeManager.ColorPallet> palettes in new[] { wardrobe.m_SkinColorPallets, wardrobe.m_HairColorPallets, wardrobe.m_ClothesColorPallets })
			palettes.Add(new WardrobeManager.ColorPallet { m_Name = "Plain", m_Weights = everyType, m_Colors = Enumerable.Repeat(Color.white, 5).ToArray() });
		wardrobe.m_MaterialItems.Add(new WardrobeManager.MaterialItem { m_UID = 1, m_MaterialSlot = WardrobeManager.MaterialSlot.Skin, m_Weights = everyType, m_MeshIDs = new List<int>(), m_Material = new Material((Shader)null) });
		Child<WardrobeTypeConfigMap>("WardrobeTypeConfigurations", wardrobe.transform);
		// The damage multipliers, one for each kind of ammunition (and of target), all plain.
		WeaponManager weapons = root.GetComponentInChildren<WeaponManager>(true);
		float[] everyAmmo = Enumerable.Repeat(1f, Enum.GetValues(typeof(WeaponAmmoType)).Length).ToArray();
		weapons.m_BaseShieldDamageMultiplier = weapons.m_BaseArmorDamageMultiplier = weapons.m_BaseEMPMultiplier = everyAmmo;
		weapons.m_BaseDamageMultiplier = Array.ConvertAll(Enum.GetNames(typeof(Assets.Scripts.SlotMachine.SlotMachineDefinition.SpecCategory)), n => new WeaponManager.ListOfFloats { m_Values = everyAmmo });
		// One weapon (type 0), a rifle: a blank model with its barrel, firing standard rounds, each shot a bullet with blank
		// effects. The item that carries it, whose blueprint the player starts with (bought at the lowest price) and which
		// leans to combat (the player's lean weighs with a witness who calls reinforcements), is what guards, police
		// officers, the corporation's drone, turrets and the agents' support drone come with.
		weapons.m_WeaponData = new[] { new WeaponData { m_Name = "Rifle", m_Class = WeaponClass.TwoHand, m_Template = Prefab<WeaponPrefab>("Rifle"), m_Ammo = new[] { new WeaponAttachmentAmmo { m_Effect = Prefab<BulletWeapon>("Bullet").transform } } } };
		ItemManager.ItemData rifle = new ItemManager.ItemData { m_ID = 1, m_Slot = ItemSlotTypes.Weapon, m_WeaponType = 0, m_PlayerStartsWithBlueprints = true, m_Progression = 0f, m_StealthVsCombat = 1f, m_AbilityIDs = new List<int>(), m_ResearchDataPoints = new List<ResearchDataPoint>() };
		root.GetComponentInChildren<ItemManager>(true).m_ItemDefinitions.Add(rifle);
		foreach (Component armed in new Component[] { enemies[0].m_Prefab, enemies[1].m_Prefab, enemies[2].m_Prefab, turret, drone })
			armed.GetComponent<Items>().m_DefaultItemIDs = new[] { rifle.m_ID };
		// The names sheet is a data asset that is not here: plain names, the first five men's (the ones the game
		// picks now and then for a man), the next five women's.
		root.GetComponentInChildren<IdentityManager>(true).m_NamesXML = new TextAsset("<table><sheet name=\"FullNames\">" + string.Concat(Enumerable.Range(0, 10).Select(i => string.Format("<row name=\"{0}\"><cell name=\"first\">First{0}</cell><cell name=\"last\">Last{0}</cell><cell name=\"gender\">{1}</cell></row>", i, i < 5 ? "M" : "F"))) + "</sheet></table>");
		// The effects that characters wear, one a kind, are blank art.
		root.GetComponentInChildren<EffectManager>(true).m_effectTemplates = Enumerable.Range(0, (int)EffectManager.EffectID.MAX).Select(i => Child<Transform>(((EffectManager.EffectID)i).ToString(), ms_Prefabs)).ToArray();
		// The lighting of each district (blank values).
		for (District d = District.RedLight; d < District.COUNT; d++)
			((LightingSettings)Fill(Child<LightingSettings>(d.ToString(), root.GetComponentInChildren<LightingManager>(true).transform))).m_District = d;
		// The localisation sheet is a data asset that is not here: an empty sheet, so every text shows its token.
		root.GetComponentInChildren<TextManager>(true).m_LocalisationXML = new TextAsset("<table/>");
		UIManager ui = root.GetComponentInChildren<UIManager>(true);
		ui.m_SplashSequence = "SplashSequence";
		LoginPanelUi login = ui.m_MainMenuUi.m_UserLoginUi;
		login.m_DefaultPage = login.m_GameModePanelUi;
		ui.m_MainMenuUi.m_DefaultPage = login;
		// The trackers' icons are art that is not here: a blank sprite for each kind of timer (none for no timer) and
		// of status icon.
		ui.m_EntityTimerSprites = Array.ConvertAll(Enum.GetNames(typeof(TimerIcons)), n => n == "NONE" ? null : new Sprite { name = n });
		ui.m_EntityTrackerSprites = Array.ConvertAll(Enum.GetNames(typeof(TrackerIcons)), n => new Sprite { name = n });
		// The system menu's save page lists the slots to save into.
		((LoadSavePanelUi)ui.m_MainMenuUi.m_SystemPanelUi.m_SaveGameMenuPanelUi).m_LoadGamePanel = false;
		// The label of the main menu's credits button. The credits pause the game and fade in and out with one fader: it
		// runs on real time and only turns itself off.
		Child<Text>("Text", ui.m_MainMenuUi.m_ShowCreditsButton.transform).text = "CREDITS";
		ui.m_Credits.m_Fader.m_UseUnscaledTime = true;
		ui.m_Credits.m_Fader.m_AutoDisableGameObject = false;
		Resources.Add(ui.m_SplashSequence, Prefab<SplashSequenceUi>(ui.m_SplashSequence).gameObject);
		// A new user's colours (the company colours) and logos (a blank one); the configure page takes the choices.
		root.GetComponentInChildren<SrColors>(true).m_CompanyColors = new[] { Color.red, Color.green, Color.blue, Color.yellow, Color.cyan, Color.magenta };
		Resources.Add(UIManager.ResourcesLogos + "/Blank", new Texture2D(1, 1) { name = "Blank" });
		ConfigureUserUi configure = login.m_ConfigureUserPanelUi.m_ConfigureUserUiContainer.m_Prefab.GetComponent<ConfigureUserUi>();
		Serve(configure.m_ColorListUi, configure);
		Serve(configure.m_LogoSelectorUi, configure);
		Label(configure.m_ColorListUi, "COLOR");
		Label(configure.m_LogoSelectorUi, "LOGO");
		// The research list's data source is beside it.
		GameObject research = ui.m_MainMenuUi.m_ItemResearchUi.m_ItemResearchListContainer.m_Prefab;
		research.GetComponent<ItemDataListUi>().m_DataSourceGameObject = research;
		// The loadout pages' slot panels; the gear panel holds a slot for each gear slot an agent may have, each one an
		// item slot with its button.
		MainLoadoutMenuUi loadout = ui.m_MainMenuUi.m_MainLoadOutMenuUi;
		Fill(loadout.m_AugmentationPanelUi.m_SlotsContainer.m_Prefab.AddComponent<Assets.Scripts.ui.LoadOut.Augmentation.AugmentationSlotsPanelUi>());
		loadout.m_WeaponsPanelUi.m_SlotsContainer.m_Prefab.AddComponent<Assets.Scripts.ui.LoadOut.Weapons.WeaponSlotsPanelUi>();
		Transform gear = Fill(loadout.m_GearPanelUi.m_SlotsContainer.m_Prefab.AddComponent<GearSlotPanelUi>()).transform;
		ItemSlotUi itemSlot = Prefab<ItemSlotUi>("ItemSlotUi");
		itemSlot.m_ButtonContainer.m_Prefab.AddComponent<Button>();
		itemSlot.m_ButtonHighlightContainer.m_Prefab.AddComponent<Image>();
		for (int i = 0; i < 4; i++)
		{
			GearSlot slot = Child<GearSlot>("GearSlot", gear);
			slot.m_GearSlotIndex = i;
			slot.m_Prefab = itemSlot.gameObject;
		}
		// Mission control (the map page) holds the quest list, the shown quest's details and its trail (whose button is a
		// prefab).
		Transform map = ui.m_MainMenuUi.m_MapPanelUi.transform;
		QuestListUi quests = Child<QuestListUi>("QuestListUi", map);
		Dress(Fill(quests), quests.name);
		Serve(quests, quests);
		Dress(Fill(Child<QuestDetailsUi>("QuestDetailsUi", map)), "QuestDetailsUi");
		Fill(Child<QuestTrailUi>("QuestTrailUi", map), ms_Prefabs, new List<Component>());
		// The model preview's default model: a body with its wardrobe.
		ui.m_ModelPreviewManager.m_DefaultPreviewModelTemplate = Template("PreviewModel", new[] { typeof(Animator), typeof(Wardrobe) }).transform;
		// The options page holds the key remapping list.
		KeyboardMappingListUi keys = Child<KeyboardMappingListUi>("KeyboardMappingListUi", ui.m_MainMenuUi.m_SystemPanelUi.m_OptionsMenuPanelUi.transform);
		Dress(Fill(keys), keys.name);
		Serve(keys, keys);
		// The network manager's player prefab (fields of the engine's own types are not filled above).
		GameObject player = Prefab<UnityEngine.Networking.NetworkIdentity>("SrGamePlayer").gameObject;
		foreach (Type t in new[] { typeof(SrGamePlayer), typeof(Client), typeof(SrQuestManagerPlayer), typeof(SRChatNetworkPlayer) })
			Fill(player.AddComponent(t));
		network.playerPrefab = player;
		// The chat of the game's screen, which the player's chat looks up, and the terminal window, whose commands the chat's
		// command handler answers; the window takes the keys while it is selected.
		Fill(Child<SRChat>("SRChat", root.transform));
		TextInputEvent terminal = Child<TextInputEvent>("TextInputEvent", root.transform);
		terminal.m_HandleKeysWhenHasFocus = terminal.gameObject.AddComponent<WindowSelect>().gameObject;
		Fill(terminal);
		SkillAndStoryRecords(root.transform);
		AmmunitionRecords(root.transform);
		ItemRecords(root.transform);
		PagesAndPrefabs(ui);
		AbilityRecordsAndHud(root.transform, agents, ui);
		CharacterRecords(root.transform, ui);
		MainMenuPages(ui);
		CloneAndDistrictRecords(root.transform);
		SystemExitAndIntro(ui);
		if (Runner != null)
			Child<GameRunner>("GameRunner", root.transform).m_GameType = Runner.Value;
		root.GetComponentInChildren<QuestManager>(true).m_BaseQuestTemplate = BaseQuest;
		root.SetActive(true);
	}

	// The plainest skill, stories and messages: one skill of the soldier's, of one level that adds to its health, which
	// the skills page lists beside its data source; one story of the district a level without compounds lies in (none),
	// unlocked only on reaching the boss fight, so that a data terminal releases it; one story line under the message
	// manager (where the manager looks for its messages) with one message, the tutorial that fast travel delivers.
	static void SkillAndStoryRecords(Transform root)
	{
		SkillManager.SkillData skill = new SkillManager.SkillData { m_ID = 1, m_Name = "Toughness", m_Description = "TOUGHNESS", m_AgentClass = AgentAI.AgentClass.Soldier, m_AvailableFor_ALPHA_BETA_EARLYACCESS = true };
		skill.m_PersistantData = new SkillManager.SkillLevelData { m_Modifiers = new ModifierData5L[0], m_AbilityIDs = new List<int>() };
		skill.m_LevelData = new[] { new SkillManager.SkillLevelData { m_Modifiers = new[] { new ModifierData5L { m_Type = ModifierType.HealthOffset, m_Ammount = 25f } }, m_AbilityIDs = new List<int>() } };
		root.GetComponentInChildren<SrNetworkManager>(true).m_SkillManagerTemplate.m_SkillDefinitions.Add(skill);
		GameObject skills = root.GetComponentInChildren<UIManager>(true).m_MainMenuUi.m_MainLoadOutMenuUi.m_SkillsPanelUi.m_SkillsListContainer.m_Prefab;
		skills.GetComponent<Assets.Scripts.ui.LoadOut.Skills.SkillsListUi>().m_DataSourceGameObject = skills;
		InfoManager info = root.GetComponentInChildren<InfoManager>(true);
		info.m_InfoData.Add(new InfoManager.InfoData(1) { m_Type = InfoManager.InfoType.Story, m_Name = "STORY", m_Text = "STORY_TEXT", m_PreReq_DistrictToEnter = District.BossFight, m_InfoIDsToUnlock = new List<int>() });
		info.m_NextStoryIDs[(int)District.NONE] = 1;
		MessageManager messages = root.GetComponentInChildren<MessageManager>(true);
		messages.m_Stories.transform.SetParent(messages.transform, false);
		StoryLine story = Child<StoryLine>("Tutorial", messages.m_Stories.transform);
		story.m_StoryLineTitleToken = "STORY_TUTE_TITLE";
		Messaging.GameMessage tutorial = Child<Messaging.GameMessage>("FastTravelTutorial", story.transform);
		tutorial.m_MessageHeadingToken = "STORY_TUTE_FAST_TRAVEL_TITLE";
		tutorial.m_MessageToken = "STORY_TUTE_FAST_TRAVEL_TEXT";
		tutorial.MessageId = 1;
	}

	// A hijacked entity's return to base as a cloneable (the one way in play to add a clone), beside its release and info,
	// by an id past the ones that the code names.
	// Under the message manager, the districts' mail: the district a level without compounds lies in (none) delivers
	// from a story line of two messages, one a terminal, by a link to that story for each message (a link, with its
	// guid, delivers once).
	static void CloneAndDistrictRecords(Transform root)
	{
		AbilityManager m = root.GetComponentInChildren<AbilityManager>(true);
		AbilityReturnToBase.AbilityData back = m.m_AbilityReturnToBase[0];
		AbilityReturnToBase.AbilityData clone = new AbilityReturnToBase.AbilityData { m_ID = 1400, m_delay = back.m_delay, m_ShowUI = true, m_IdleImageSprite = back.m_IdleImageSprite, m_ReturnAsCloneable = true };
		m.m_AbilityReturnToBase.Add(clone);
		m.m_AbilityHijack[0].m_HijackedAbilityIDs.Add(clone.m_ID);
		MessageManager messages = root.GetComponentInChildren<MessageManager>(true);
		StoryLine story = Child<StoryLine>("DistrictStory", messages.m_Stories.transform);
		story.m_StoryLineTitleToken = "STORY_DISTRICT_TITLE";
		messages.m_Districts.transform.SetParent(messages.transform, false);
		// The group's district is left as it is, none.
		Component district = Child(Game("Assets.Scripts.Messaging.DistrictGroup"), District.NONE.ToString(), messages.m_Districts.transform);
		for (int i = 1; i <= 2; i++)
		{
			Messaging.GameMessage message = Child<Messaging.GameMessage>("DistrictMessage" + i, story.transform);
			message.m_MessageHeadingToken = "STORY_DISTRICT_TITLE_" + i;
			message.m_MessageToken = "STORY_DISTRICT_TEXT_" + i;
			message.MessageId = 1 + i;
			GameObjectReference link = Child<GameObjectReference>("StoryLink", district.transform);
			link.m_OtherGameObject = story.gameObject;
			link.gameObject.AddComponent<PGuid>().Generate();
		}
	}

	// The rifle's further ammunition: explosive rounds, whose blast has a radius, ten times as strong as the standard
	// ones, which its change-ammo ability loads.
	static void AmmunitionRecords(Transform root)
	{
		WeaponData rifle = root.GetComponentInChildren<WeaponManager>(true).m_WeaponData[0];
		rifle.m_Ammo = rifle.m_Ammo.Append(new WeaponAttachmentAmmo { m_Type = WeaponAmmoType.explosive, m_DamageRadius = 2f, m_damage_min = 10f, m_damage_max = 20f, m_Effect = rifle.m_Ammo[0].m_Effect }).ToArray();
	}

	// The items beside the rifle: gear whose blueprint the player starts with, bought at the lowest price, that adds to its
	// wearer's health, a prototype of gear that the player does not own at the start but can research, and drone gear that
	// gives its wearer a drone and the ability that deploys it (the fixed id 1399). The
	// progression's elements: the tutorial's, which a finished tutorial awards. The weapons page's slot panel holds a
	// slot for the agent's weapon, an item slot as the gear slots are.
	static void ItemRecords(Transform root)
	{
		ItemManager items = root.GetComponentInChildren<ItemManager>(true);
		foreach (int id in new[] { 2, 3 })
			items.m_ItemDefinitions.Add(new ItemManager.ItemData { m_ID = id, m_Slot = ItemSlotTypes.Gear, m_PlayerStartsWithBlueprints = id == 2, m_PlayerCanResearchFromStart = id == 3, m_Progression = 0f, m_Modifiers = new[] { new ModifierData5L { m_Type = ModifierType.HealthOffset, m_Ammount = 50f } }, m_AbilityIDs = new List<int>(), m_ResearchDataPoints = new List<ResearchDataPoint>() });
		items.m_ItemDefinitions.Add(new ItemManager.ItemData { m_ID = 4, m_Slot = ItemSlotTypes.Gear, m_GearSubCategory = ItemSubCategories.Drone, m_PlayerStartsWithBlueprints = true, m_Progression = 0f, m_Modifiers = new[] { new ModifierData5L { m_Type = ModifierType.DroneCountIncrease, m_Ammount = 1f } }, m_AbilityIDs = new List<int> { 1399 }, m_AbilityMasks = new List<int> { -1 }, m_ResearchDataPoints = new List<ResearchDataPoint>() });
		root.GetComponentInChildren<ProgressionManager>(true).m_ProgressionData.Add(new ProgressionManager.ProgressionDataElement { m_ID = ProgressionManager.TutorialElement, m_Name = "Tutorial" });
		MainLoadoutMenuUi loadout = root.GetComponentInChildren<UIManager>(true).m_MainMenuUi.m_MainLoadOutMenuUi;
		Assets.Scripts.ui.LoadOut.Weapons.WeaponSlot slot = Child<Assets.Scripts.ui.LoadOut.Weapons.WeaponSlot>("WeaponSlot", loadout.m_WeaponsPanelUi.m_SlotsContainer.m_Prefab.transform);
		slot.m_Prefab = loadout.m_GearPanelUi.m_SlotsContainer.m_Prefab.GetComponentInChildren<GearSlot>(true).m_Prefab;
	}

	// What the menu's pages and the UI's prefabs hold beyond their references. The system menu's option pages: the
	// options page lists the general options (whose subtitles open in its sub-menu list) and the languages, the settings
	// page the audio options (the volumes), the multiplayer page the options of a multiplayer game.
	static void PagesAndPrefabs(UIManager ui)
	{
		SystemMenuPanelUi system = ui.m_MainMenuUi.m_SystemPanelUi;
		MultiLayerOptionsMenuPanelUi options = (MultiLayerOptionsMenuPanelUi)system.m_OptionsMenuPanelUi;
		OptionsMenuPanelUi settings = (OptionsMenuPanelUi)system.m_SettingsPanelUi, multiplayer = (OptionsMenuPanelUi)system.m_MultiplayerOptionsPanelUi;
		options.m_OptionGroup = OptionGroup.General;
		settings.m_OptionsGroup = OptionGroup.Audio;
		multiplayer.m_OptionsGroup = OptionGroup.MultiplayerOptions;
		foreach (UiPrefabContainer list in new[] { options.m_OptionDataListContainer, options.m_SubMenuListUiContainer, settings.m_OptionsDataListUiContainer, multiplayer.m_OptionsDataListUiContainer })
			list.m_Prefab.GetComponent<OptionDataListUi>().m_DataSourceGameObject = list.m_Prefab;
		// A selection button for each of the system menu's pages, whose label the menu's sub-title shows.
		Selection(system, "OPTIONS", options, null);
		Selection(system, "SETTINGS", settings, null);
		Selection(system, "LOAD GAME", system.m_LoadGameMenuPanelUi, null);
		Selection(system, "SAVE GAME", system.m_SaveGameMenuPanelUi, null);
		Selection(system, "MULTIPLAYER OPTIONS", multiplayer, null);
		LanguageListUi languages = Child<LanguageListUi>("LanguageListUi", options.transform);
		Dress(Fill(languages), languages.name);
		Serve(languages, languages);
		// The map page's camera looks straight down on the level from above it, orthographic, and a click on the map view
		// selects what lies on the ground or is a map icon.
		MapCameraViewUi map = ui.m_MainMenuUi.m_MapPanelUi.m_MissionMapUiContainer.m_Prefab.GetComponent<MissionMapUi>().m_MapCameraViewUi;
		map.m_SelectionMask = (1 << LayerMask.NameToLayer("Ground")) | (1 << LayerMask.NameToLayer(DMMap.DmMapLayerName));
		map.m_MapViewCamera.orthographic = true;
		map.m_MapViewCamera.transform.SetPositionAndRotation(new Vector3(0f, 500f, 0f), Quaternion.Euler(90f, 0f, 0f));
		// The bug reporting panels of the game's screen and of the main menu hold the report and screenshot buttons, which
		// call ReportBugButton.ButtonPressed with their ButtonType.
		foreach (UiPrefabContainer panel in new[] { ui.m_IngameControlsUi, ui.m_MainMenuUi.m_BugReportingUiContainer })
		{
			ReportBugButton report = (ReportBugButton)Fill(Child<ReportBugButton>("ReportBugButton", panel.m_Prefab.transform));
			foreach (Transform button in new[] { report.m_ReportBugButton, report.m_ScreeShotButton })
			{
				Child<Text>("Text", button).text = button == report.m_ReportBugButton ? "REPORT BUG" : "SCREENSHOT";
				UnityEditor.Events.UnityEventTools.AddIntPersistentListener(button.gameObject.AddComponent<Button>().onClick, report.ButtonPressed, (int)(button == report.m_ReportBugButton ? ReportBugButton.ButtonType.reportBug : ReportBugButton.ButtonType.screenShot));
			}
		}
		// The main menu's label that tells a modded game.
		Child<Text>("ModInfoUi", ui.m_MainMenuUi.transform).gameObject.AddComponent<ModInfoUi>();
		// The outro (blank art) is a sequence of a second that then switches itself off.
		ui.m_Outro.GetComponent<Intro>().m_Length = 1f;
		// The login opens on its first page (the choice of game mode) each time, after a logout too.
		ui.m_MainMenuUi.m_UserLoginUi.m_RememberLastPage = false;
	}

	// The main menu's selection buttons, one for each page that a user picks (the login before a game; the map, research,
	// loadout and mail pages in a game; the system menu in both), the menu's own buttons where it has one for the page,
	// and the loadout menu's, one for each of its pages. The resource bars of the game's screen and of the main menu hold
	// the button that opens and closes the main menu (MENU).
	static void MainMenuPages(UIManager ui)
	{
		MainMenuUi menu = ui.m_MainMenuUi;
		MainLoadoutMenuUi loadout = menu.m_MainLoadOutMenuUi;
		Selection(menu, "LOGIN", menu.m_UserLoginUi, null);
		Selection(menu, "MAP", menu.m_MapPanelUi, menu.m_MapButton);
		Selection(menu, "RESEARCH", menu.m_ItemResearchUi, menu.m_ResearchButton);
		Selection(menu, "LOADOUT", loadout, menu.m_LoadoutButton);
		Selection(menu, "MAIL", menu.m_MailPanelUi, null);
		Selection(menu, "SYSTEM", menu.m_SystemPanelUi, null);
		Selection(loadout, "AUGMENTATION", loadout.m_AugmentationPanelUi, null);
		Selection(loadout, "GEAR", loadout.m_GearPanelUi, null);
		Selection(loadout, "WEAPONS", loadout.m_WeaponsPanelUi, menu.m_WeaponsButton);
		Selection(loadout, "CLONES", loadout.m_ClonePanelUi, menu.m_ClonesButton);
		Selection(loadout, "SKILLS", loadout.m_SkillsPanelUi, menu.m_SkillsButton);
		foreach (ResourcesUi bar in new[] { ui.m_ResourcesAndMessagesPanel.GetComponent<ResourcesUi>(), menu.m_ResourcesUi.m_Prefab.GetComponent<ResourcesUi>() })
			Child<Text>("Text", bar.m_ToggleMainMenuButton.transform).text = "MENU";
	}

	// The system page's exit to the main menu (shown in a game), which asks first and then logs out to the login, and its
	// button that quits the game; the intro (blank art), a sequence of a second as the outro is.
	static void SystemExitAndIntro(UIManager ui)
	{
		SystemMenuPanelUi system = ui.m_MainMenuUi.m_SystemPanelUi;
		Child<Text>("Text", system.m_ExitToMainMenuButton.transform).text = "MAIN MENU";
		UnityEditor.Events.UnityEventTools.AddPersistentListener(system.m_ExitToMainMenuButton.onClick, system.OnMainMenu);
		Button quit = Child<Button>("QuitButton", system.transform);
		Child<Text>("Text", quit.transform).text = "QUIT";
		UnityEditor.Events.UnityEventTools.AddPersistentListener(quit.onClick, system.OnExitApplication);
		ui.m_Intro.GetComponent<Intro>().m_Length = 1f;
	}

	// A menu's selection button (a new one where none is given) for its page, labelled.
	static void Selection(ParentMenuPanelUi menu, string label, MenuPanelUi page, Button button)
	{
		button = button ?? Child<Button>(label, menu.m_MenuSelectionButtonPanelTransform);
		button.transform.SetParent(menu.m_MenuSelectionButtonPanelTransform, false);
		Child<Text>("Text", button.transform).text = label;
		button.gameObject.AddComponent<MenuSelectionButton>().m_MenuPanel = page;
	}

	// The ability manager's records, one of each type, by the ids that the code names (the generic interact 1348, the
	// drones' deploy 1399), each shown on the HUD with a blank icon. Every agent class starts with the agents' own
	// abilities; the rifle gives those that need a weapon, a hijack gives the hijacked their release and info, placing
	// a mine its trigger, and the drone gear the deploy. The HUD layout holds an agent's HUD for each class, with its
	// portrait (its click pays a dead agent's respawn), status bars and an ability button for each record. A record that
	// waits for a target or a position is aimed by the left click, the player's targeting click, but for the uses of what
	// the pointer rests on (the interact, the hack and the hardwire), which the input control leaves to the right click;
	// the others no click aims, so that they stay up through the player's orders (a record aimed by one button is
	// cancelled by a click of the other).
	static void AbilityRecordsAndHud(Transform root, AgentAI[] agents, UIManager ui)
	{
		AbilityManager m = root.GetComponentInChildren<AbilityManager>(true);
		Sprite icon = new Sprite { name = "Ability" };
		List<int> ids = new List<int>();
		T Record<T>(List<T> list, AbilityDelayType delay, int id = 0) where T : Ability.AbilityData, new()
		{
			T record = new T { m_ID = id > 0 ? id : 1301 + ids.Count, m_delay = delay, m_ShowUI = true, m_IdleImageSprite = icon };
			if (delay == AbilityDelayType.waitForTarget || delay == AbilityDelayType.waitForPosition)
				record.m_TriggerMouseButton = MouseButton.LEFT;
			list.Add(record);
			ids.Add(record.m_ID);
			return record;
		}
		// A grenade that explodes where it lands, and a mine that explodes when triggered.
		Projectile grenade = Prefab<Projectile>("Grenade");
		grenade.gameObject.AddComponent<Rigidbody>();
		grenade.gameObject.AddComponent<SphereCollider>();
		grenade.m_ExplosionRadius = 5f;
		grenade.m_Damage = 50f;
		Explosive mine = Prefab<Explosive>("Mine");
		mine.gameObject.AddComponent<UnityEngine.Networking.NetworkIdentity>();
		root.GetComponentInChildren<SrNetworkManager>(true).spawnPrefabs.Add(mine.gameObject);
		Record(m.m_AbilityThrowProjectile, AbilityDelayType.waitForPosition).m_ProjectileTemplate = grenade.transform;
		Record(m.m_AbilityTriggerItem, AbilityDelayType.instant);
		Record(m.m_AbilityPlaceItem, AbilityDelayType.waitForPosition).m_ItemTemplate = mine.transform;
		m.m_AbilityPlaceItem[0].m_TriggerAbilityID = m.m_AbilityTriggerItem[0].m_ID;
		m.m_AbilityThrowProjectile[0].m_Range = m.m_AbilityPlaceItem[0].m_Range = 20f;
		AbilityWeaponModification.AbilityData modification = Record(m.m_AbilityWeaponModification, AbilityDelayType.waitForTarget);
		modification.m_RequiresWeaponCheck = true;
		modification.m_WeaponCheckMask = -1;
		modification.m_ShotCount = 1;
		modification.m_StopAfterShooting = true;
		AbilitySuppression.AbilityData suppression = Record(m.m_AbilitySuppression, AbilityDelayType.waitForPosition);
		suppression.m_RequiresWeaponCheck = true;
		suppression.m_WeaponCheckMask = -1;
		suppression.m_ActiveTime = 5f;
		suppression.m_TargetRange = 4f;
		AbilityChangeAmmo.AbilityData ammo = Record(m.m_AbilityChangeAmmo, AbilityDelayType.instant);
		ammo.m_RequiresWeaponCheck = true;
		ammo.m_WeaponCheckMask = -1;
		ammo.m_AmmoType = WeaponAmmoType.explosive;
		// The obsolete hack, which no agent carries: the game hacks through the generic interact.
		Record(m.m_AbilityHackTarget, AbilityDelayType.waitForTarget).m_TriggerMouseButton = MouseButton.RIGHT;
		Record(m.m_AbilityStealth, AbilityDelayType.instant).m_ActiveTime = -1f;
		// The world scan's face scan, which follows a scanned face on the screen (its face is given it then).
		FaceScan scan = Child<FaceScan>("FaceScan", ms_Prefabs);
		scan.gameObject.AddComponent<Image>();
		scan.gameObject.AddComponent<UIFollower>();
		Record(m.m_AbilityWorldScan, AbilityDelayType.instant).m_ScanImage = scan;
		m.m_AbilityWorldScan[0].m_ActiveTime = 5f;
		// Its reach, 1 m, grows by its own modifier while it is up: 20 m.
		m.m_AbilityWorldScan[0].m_Modifiers = new[] { new ModifierData5L { m_Type = ModifierType.WorldScanRadiusMultiplier, m_Ammount = 20f } };
		Record(m.m_AbilityMeleeAttack, AbilityDelayType.waitForTarget);
		Record(m.m_AbilitySelfDestruct, AbilityDelayType.passive).m_Explosive = grenade.transform;
		Record(m.m_AbilitySlowTime, AbilityDelayType.instant).m_ActiveTime = 5f;
		Record(m.m_AbilityBuff, AbilityDelayType.instant).m_ActiveTime = 5f;
		Record(m.m_AbilityApplyMods, AbilityDelayType.waitForTarget);
		// The generic interact takes what a level marks as a generic player action (a vent only while its poison is off or
		// harmless), not the objects left to another ability, such as a device that only the hardwire wires.
		AbilityBasicInteract.AbilityData interact = Record(m.m_AbilityBasicInteract, AbilityDelayType.waitForTarget, 1348);
		interact.m_TriggerMouseButton = MouseButton.RIGHT;
		interact.m_TargetRequiresIsGenericPlayerAction = true;
		Record(m.m_AbilityFacilityInteract, AbilityDelayType.waitForTarget);
		Record(m.m_AbilityHardwire, AbilityDelayType.waitForTarget).m_TriggerMouseButton = MouseButton.RIGHT;
		Record(m.m_AbilityTalk, AbilityDelayType.waitForTarget);
		Record(m.m_AbilityEquippedWeaponMods, AbilityDelayType.passive);
		Record(m.m_AbilityNanobotHeal, AbilityDelayType.instant).m_ActiveTime = 5f;
		Record(m.m_AbilityEvacuateBuilding, AbilityDelayType.instant);
		Record(m.m_AbilityDrawFire, AbilityDelayType.instant).m_ActiveTime = -1f;
		Record(m.m_AbilitySniperSetup, AbilityDelayType.toggle).m_ActiveTime = -1f;
		m.m_AbilitySniperSetup[0].m_AbilitiesToAllow = new[] { m.m_AbilityDrawFire[0].m_ID };
		AbilityShieldRecharge.AbilityData recharge = Record(m.m_AbilityShieldRecharge, AbilityDelayType.instant);
		recharge.m_ActiveTime = 0.5f;
		recharge.m_EnergyCost = 30f;
		recharge.m_CooldownTime = 2f;
		Record(m.m_AbilityDecoy, AbilityDelayType.instant).m_ActiveTime = 5f;
		Record(m.m_AbilityScrambler, AbilityDelayType.waitForTarget);
		Record(m.m_AbilityReturnToBase, AbilityDelayType.instant);
		// The sky drop's target marker, which plays its animations.
		Transform marker = Prefab<Animation>("SkyDropTarget").transform;
		Record(m.m_AbilitySkyDrop, AbilityDelayType.waitForPosition).m_AnimatedTargetTemplate = marker;
		Record(m.m_AbilitySkyDropDesignate, AbilityDelayType.waitForPosition).m_AnimatedTargetTemplate = marker;
		m.m_AbilitySkyDropDesignate[0].m_ChargeFXTemplate = marker;
		Record(m.m_AbilityDeployDrones, AbilityDelayType.instant, 1399).m_ActiveTime = -1f;
		Record(m.m_AbilityHijackRelease, AbilityDelayType.instant);
		Record(m.m_AbilityShowInfo, AbilityDelayType.instant).m_ActiveTime = -1f;
		AbilityHijack.AbilityData hijack = Record(m.m_AbilityHijack, AbilityDelayType.waitForTarget);
		hijack.m_Range = 5f;
		hijack.m_HijackedAbilityIDs = new List<int> { m.m_AbilityHijackRelease[0].m_ID, m.m_AbilityShowInfo[0].m_ID };
		WeaponData rifle = root.GetComponentInChildren<WeaponManager>(true).m_WeaponData[0];
		rifle.m_Abilities = new[] { modification.m_ID, suppression.m_ID, ammo.m_ID };
		rifle.m_AbilityMasks = new[] { -1, -1, -1 };
		int[] given = rifle.m_Abilities.Concat(hijack.m_HijackedAbilityIDs).Append(m.m_AbilityTriggerItem[0].m_ID).Append(m.m_AbilitySelfDestruct[0].m_ID).Append(1399).Append(m.m_AbilityHackTarget[0].m_ID).ToArray();
		foreach (AgentAI agent in agents)
			agent.GetComponent<Abilities>().m_DefaultAbilityIds = ids.Except(given).ToList();
		// The HUD.
		AgentHudAbilityUi button = Prefab<AgentHudAbilityUi>("AgentHudAbilityUi");
		UnityEditor.Events.UnityEventTools.AddPersistentListener(Child<Button>("Button", button.transform).onClick, button.OnClick);
		AgentHudUi hud = Prefab<AgentHudUi>("AgentHudUi");
		UnityEditor.Events.UnityEventTools.AddPersistentListener(hud.m_SelectorButton.m_LeftClickEvent, hud.OnLeftSelect);
		HijackedHudUi hijacked = Prefab<HijackedHudUi>("HijackedHudUi");
		foreach (UiPrefabContainer bars in new[] { hud.m_StatusBarContainer, hijacked.m_StatusBarContainer })
		{
			for (StatusBarUi.StatusBarType t = StatusBarUi.StatusBarType.Energy; t <= StatusBarUi.StatusBarType.Armor; t++)
				((StatusBarUi)Fill(Child<StatusBarUi>(t.ToString(), bars.m_Prefab.transform))).m_StatusBarType = t;
			Transform slots = Child<AgentHudAbilitiesUi>("AgentHudAbilitiesUi", bars.transform.parent).transform;
			for (int i = 0; i < ids.Count; i++)
				Child<UiPrefabContainer>("AbilitySlot", slots).m_Prefab = button.gameObject;
		}
		Transform huds = ui.m_HudLayout.GetComponentInChildren<AgentsHudUi>(true).transform;
		foreach (AgentAI agent in agents)
		{
			Assets.Scripts.ui.Hud.AgentHudUiContainer container = Child<Assets.Scripts.ui.Hud.AgentHudUiContainer>(agent.m_Class + "Hud", huds);
			container.m_Agent = agent.m_Class;
			container.m_Prefab = hud.gameObject;
		}
		Child<HijackedHudUiContainer>("HijackedHud", huds).m_Prefab = hijacked.gameObject;
	}

	// What the characters' kinds do: agents are knocked out (and revived) before they die; the corporation's drone has
	// its capsule about its hovering body. Each character has a click target that stands for it, a box on the target
	// layer (which the input ray sees) over its capsule, with a selectable whose owner is the character, who is a rigid
	// body (moved by its controller), so that a ray's hit on the box is a hit on the character and selects it. A second
	// clothes palette to choose from on the outfit page, whose style list is its own data source.
	static void CharacterRecords(Transform root, UIManager ui)
	{
		foreach (AgentAI agent in root.GetComponentInChildren<Manager>(true).m_Agents)
			agent.GetComponent<Health>().m_CanBeKnockedOut = true;
		root.GetComponentInChildren<SpawnManager>(true).m_EnemyDefinitions[2].m_Prefab.GetComponent<CharacterController>().center = Vector3.zero;
		foreach (AIEntity character in ms_Prefabs.GetComponentsInChildren<AIEntity>(true))
		{
			BoxCollider target = Child<BoxCollider>("ClickTarget", character.transform);
			target.gameObject.layer = LayerMask.NameToLayer("Target");
			target.center = character.GetComponent<CharacterController>().center;
			target.size = new Vector3(1f, 2f, 1f);
			target.gameObject.AddComponent<Selectable>();
			if (character.GetComponent<Rigidbody>() == null)
				character.gameObject.AddComponent<Rigidbody>().isKinematic = true;
			// Shots at it aim at its chest bone, in the middle of its capsule (a blank bone would sit at its feet, under the
			// capsule's rounded bottom, where a round's spread misses it).
			character.m_BoneChest.localPosition = target.center;
		}
		WardrobeManager wardrobe = root.GetComponentInChildren<WardrobeManager>(true);
		wardrobe.m_ClothesColorPallets.Add(new WardrobeManager.ColorPallet { m_Name = "Red", m_Weights = wardrobe.m_ClothesColorPallets[0].m_Weights, m_Colors = Enumerable.Repeat(Color.red, 5).ToArray() });
		ClonePanelUi outfit = ui.m_MainMenuUi.m_MainLoadOutMenuUi.m_ClonePanelUi;
		Serve(outfit.m_OutfitConfigurationContainer.m_Prefab.GetComponent<OutfitConfigurationUi>().m_AccessoryItemsListUi, outfit);
	}

	// A list that is its own data source, and the object that takes its events.
	static void Serve<T>(ListUi<T> list, Component events)
	{
		list.m_DataSourceGameObject = list.gameObject;
		list.m_ListEventsGameObject = events.gameObject;
	}

	// A colour or logo row shows no text: its button (the row's prefab button) is labelled for the host's clicks.
	static void Label<T>(ListUi<T> list, string label)
	{
		ListElementUi<T> row = list.GetComponentInChildren<ScrollListUi>(true).m_ListElement.GetComponent<ListElementUi<T>>();
		row.m_Button = null;
		row.m_PrefabButton.m_Prefab.GetComponent<Text>().text = label;
	}

	// One frame of the engine; scene 1 comes in once loaded, the clicks asked for go, one a frame in their order, to buttons
	// that show them (once they can be clicked) and the texts asked for are typed, one at a time, into the input field
	// that has the focus.
	public static void Frame()
	{
		EngineLoop.Frame(1f / 60f);
		if (!ms_SceneOne && UnityEngine.SceneManagement.SceneManager.GetSceneAt(1).name == "1")
		{
			ms_SceneOne = true;
			LoadSceneOne();
		}
		ShowScreen();
		foreach (Button button in Object.FindObjectsOfType<Button>())
		{
			Text label = button.gameObject.GetComponentInChildren<Text>();
			string click = label == null ? null : ms_Clicks.Take(1).FirstOrDefault(label.text.Contains);
			if (click != null && button.IsInteractable() && ms_Clicks.Remove(click))
			{
				Debug.LogFormat("Clicking {0}", label.text);
				button.OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
				break;
			}
		}
		InputField focused = Object.FindObjectsOfType<InputField>().FirstOrDefault(f => f.isFocused);
		if (focused != null && ms_Typed.Count > 0)
		{
			Debug.LogFormat("Typing {0}", ms_Typed[0]);
			focused.text += ms_Typed[0];
			ms_Typed.RemoveAt(0);
		}
	}

	// There is no window: what comes up on the canvases and the menu pages that open are printed.
	static void ShowScreen()
	{
		Dictionary<GameObject, string> shown = new Dictionary<GameObject, string>();
		foreach (Canvas canvas in Object.FindObjectsOfType<Canvas>())
			for (int i = 0; i < canvas.transform.childCount; i++)
				if (canvas.transform.GetChild(i).gameObject.activeInHierarchy)
					shown[canvas.transform.GetChild(i).gameObject] = canvas.transform.GetChild(i).name;
		foreach (MenuPanelUi page in Object.FindObjectsOfType<MenuPanelUi>())
			shown[page.gameObject] = page.name;
		List<string> changes = new List<string>();
		foreach (KeyValuePair<GameObject, string> s in shown)
			if (!ms_Shown.ContainsKey(s.Key))
				changes.Add("+" + s.Value);
		foreach (KeyValuePair<GameObject, string> s in ms_Shown)
			if (!shown.ContainsKey(s.Key))
				changes.Add("-" + s.Value);
		ms_Shown = shown;
		if (changes.Count > 0)
			Console.WriteLine("Screen: " + string.Join(" ", changes));
	}

	// Runs frames until the game quits, done says so or the count is reached; the user's clicks are button labels, and
	// what the user types goes into the focused input fields.
	public static int Run(int frames, Func<bool> done, params string[] clicks) => Run(frames, done, clicks, new string[0]);

	public static int Run(int frames, Func<bool> done, string[] clicks, string[] typed)
	{
		ms_Clicks.Clear();
		ms_Clicks.AddRange(clicks);
		ms_Typed.Clear();
		ms_Typed.AddRange(typed);
		LoadFirst();
		int n = 0;
		while (n < frames && !EngineLoop.QuitRequested && !done())
		{
			Frame();
			n++;
		}
		return n;
	}

	static T Child<T>(string name, Transform parent) where T : Component => (T)Child(typeof(T), name, parent);

	static Component Child(Type t, string name, Transform parent)
	{
		GameObject go = new GameObject(name.StartsWith("m_") ? name.Substring(2) : name, typeof(RectTransform));
		go.transform.SetParent(parent, false);
		return t.IsInstanceOfType(go.transform) ? go.transform : go.AddComponent(t);
	}

	static T Character<T>(string name, GroupID group, WardrobeManager.WardrobeType wardrobe, Type[] has) where T : AIEntity
	{
		GameObject go = Template(name, ms_Character.Concat(has));
		go.GetComponent<UID>().m_Group = group;
		go.GetComponent<Wardrobe>().m_WardrobeType = wardrobe;
		// Its physics capsule, on the characters' layer, stands on its feet.
		go.layer = LayerMask.NameToLayer("Characters");
		go.GetComponent<CharacterController>().center = Vector3.up;
		// Their animations, whose root motion walks them, are art that is not here: they move as the game moves an
		// unseen character, by its own (cheap) movement.
		go.GetComponent<T>().m_CheapMovement = true;
		return go.GetComponent<T>();
	}

	static SpawnManager_EnemyEntry Enemy(int id, AIEntity prefab) => new SpawnManager_EnemyEntry { m_UID = id, m_EnemyName = prefab.name, m_Group = prefab.GetComponent<UID>().m_Group, m_Prefab = prefab.transform };

	// A character's prefab, or a prefab that characters point at: the given components on one object, filled.
	static GameObject Template(string name, IEnumerable<Type> has)
	{
		GameObject go = Child<Transform>(name, ms_Prefabs).gameObject;
		ms_Characters.Add(go);
		foreach (Type t in has)
			go.AddComponent(t);
		foreach (Component c in go.GetComponents<Component>())
			Fill(c);
		return go;
	}

	static T Prefab<T>(string name) where T : Component
	{
		T c = Child<T>(name, ms_Prefabs);
		Fill(c);
		return c;
	}

	// A container holds its content in its prefab.
	static void Dress(Component c, string name)
	{
		GameObject content = c is PrefabContainer container ? container.m_Prefab = Child<Transform>(name, ms_Prefabs).gameObject : c.gameObject;
		foreach (string key in new[] { name, c.GetType().Name }.Distinct())
		{
			if (ms_Has.TryGetValue(key, out Type[] has))
				foreach (Type h in has)
					Dress(Fill(content.AddComponent(h)), h.Name);
			if (ms_Holds.TryGetValue(key, out Type[] holds))
				foreach (Type h in holds)
					Value(h, h.Name, c.transform, new List<Component> { c });
			if (ms_Rows.TryGetValue(key, out Type row))
			{
				RectTransform template = c is NonScrollListUi rows ? rows.m_ListElement : ((ScrollListUi)Value(typeof(ScrollListUi), "ScrollListUi", content.transform, new List<Component>())).m_ListElement;
				template.SetParent(ms_Prefabs, false);
				Dress(Fill(template.gameObject.AddComponent(row)), row.Name);
			}
		}
		// The engine's own references that the game reads: a scroll view's content, an input field's placeholder.
		if (c is ScrollRect scroll)
			scroll.content = Child<RectTransform>("Content", c.transform);
		if (c is InputField field)
			field.placeholder = Child<Text>("Placeholder", c.transform);
	}

	static Component Fill(Component c) => Fill(c, null, new List<Component>());

	// Fills the serialized fields left empty: references go to new objects under parent (null: under the component
	// itself), to the component above that has the type or to the scene's manager of that type.
	static Component Fill(Component c, Transform parent, List<Component> path)
	{
		path.Add(c);
		// A parent menu's pages are the children of its root; its default page is the first of them.
		ParentMenuPanelUi menu = c as ParentMenuPanelUi;
		if (menu != null)
			menu.m_Root = Child<RectTransform>("Root", c.transform);
		for (Type t = c.GetType(); t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
			foreach (FieldInfo f in t.GetFields(Fields))
				if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && f.GetValue(c) == null)
				{
					bool page = menu != null && typeof(MenuPanelUi).IsAssignableFrom(f.FieldType);
					f.SetValue(c, page && f.Name == "m_DefaultPage" ? menu.m_Root.GetComponentInChildren<MenuPanelUi>(true) : Value(ms_Is.TryGetValue(f.Name, out Type type) ? type : f.FieldType, f.Name, page ? menu.m_Root : parent ?? c.transform, path));
				}
		path.RemoveAt(path.Count - 1);
		return c;
	}

	static object Value(Type t, string name, Transform parent, List<Component> path)
	{
		if (t == typeof(string))
			return "";
		if (t.IsArray)
			return Array.CreateInstance(t.GetElementType(), 0);
		if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			return Activator.CreateInstance(t);
		Component above = path.FindLast(p => p.GetType() == t && p != path[path.Count - 1] && !(p is PrefabContainer)) ?? ms_Managers.Find(m => m.GetType() == t);
		if (above != null)
			return above;
		GameObject character = path.Count > 0 && ms_Characters.Contains(path[0].gameObject) ? path[0].gameObject : null;
		if ((character != null || (path.Count > 0 && ms_Managers.Contains(path[0]))) && ms_Empty.Contains(name))
			return null;
		// A character's reference: its own component, a template's prefab or a bone or node (a child); a link that
		// the game makes stays empty.
		if (character != null && typeof(Component).IsAssignableFrom(t) && t != typeof(Transform))
			return (object)character.GetComponent(t) ?? (ms_Templates.TryGetValue(name, out Type[] template) ? (ms_Characters.FirstOrDefault(c => c.name == name.Substring(2)) ?? Template(name, template)).GetComponent(t) : null);
		if (t == typeof(GameObject))
		{
			Transform go = Child<Transform>(name, parent);
			Dress(go, name);
			return go.gameObject;
		}
		if (typeof(Component).IsAssignableFrom(t))
		{
			if (t.IsAbstract || path.Count > PrefabDepth || path.Exists(p => p.GetType() == t))
				return null;
			Component c = Child(t, name, parent);
			Dress(Fill(c, null, parent == ms_Prefabs ? new List<Component>() : path), name);
			// A menu page shows when its menu opens it.
			c.gameObject.SetActive(!(c is MenuPanelUi));
			return c;
		}
		ConstructorInfo ctor = t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t) || t.Assembly == typeof(object).Assembly ? null : t.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).FirstOrDefault();
		if (ctor == null || (!typeof(Object).IsAssignableFrom(t) && !t.IsDefined(typeof(SerializableAttribute), false)))
			return null;
		return ctor.Invoke(Array.ConvertAll(ctor.GetParameters(), p => p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null));
	}
}
