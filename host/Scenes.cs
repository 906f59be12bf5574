// The scenes as the engine would load them. Scene 0 holds the loader and its loading screen; scene 1, put in when
// the loader asks for it, holds Manager and UIManager. The prefabs that the scenes point at are game objects with the
// game's own components under an inactive holder (assets are not in the scene); their references inside a prefab
// are filled with children, serialized arrays, lists and strings are empty rather than null (as the engine loads
// them), and art is left blank. Everything else is the game's own code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Assets.Scripts.ui.MainMenu;
using Object = UnityEngine.Object;

public static class Scenes
{
	const int PrefabDepth = 5;
	const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

	// What objects of the scenes have beyond their references: components that the game looks for on them (on a
	// container: on its prefab) and children that it looks for in them, by the name of the field that points at them.
	static readonly Dictionary<string, Type[]> ms_Has = new Dictionary<string, Type[]>
	{
		{ "m_DebugText_template", new[] { typeof(Text) } },
		{ "m_FloatingMoneyText", new[] { typeof(Text) } },
		{ "m_LoginButtonContainer", new[] { typeof(Button), typeof(Text) } },
		{ "m_InitializeButtonContainer", new[] { typeof(Button), typeof(Text) } },
		{ "LightingManager", new[] { typeof(LogicUpdater) } },
		{ "sCamera", new[] { typeof(Camera) } },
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
	};
	static readonly Dictionary<string, Type[]> ms_Holds = new Dictionary<string, Type[]>
	{
		{ "m_CameraAssemblyTemplate", new[] { typeof(Camera) } },
		{ "m_HudLayout", new[] { typeof(AgentsHudUi), typeof(Popup) } },
	};
	// Objects that hold a scroll list, with the component that the game looks for on the list's rows (on its row
	// template, a prefab).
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
	};

	// Fields whose object in the scene is of a type under the one declared, by the field's name.
	static readonly Dictionary<string, Type> ms_Is = new Dictionary<string, Type>
	{
		{ "m_LoadGameMenuPanelUi", typeof(LoadSavePanelUi) },
		{ "m_SaveGameMenuPanelUi", typeof(LoadSavePanelUi) },
	};

	// A class of the game's that is not public.
	static Type Game(string name) => typeof(Manager).Assembly.GetType(name, true);

	static Transform ms_Prefabs;
	static bool ms_SceneOne;
	static Dictionary<GameObject, string> ms_Shown = new Dictionary<GameObject, string>();
	static readonly List<string> ms_Clicks = new List<string>();
	static readonly List<string> ms_Typed = new List<string>();
	// The game's own test runner, placed in scene 1 when asked for (its other settings keep their defaults).
	public static GameRunner.GameType? Runner;

	// Scene 0: the loader with its canvas, texts, progress bar and the (inactive) event system.
	public static void LoadFirst()
	{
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

	// Scene 1: Manager, which makes the other managers, and UIManager with the prefabs the scene gives it.
	static void LoadSceneOne()
	{
		GameObject root = new GameObject("Game");
		root.SetActive(false);
		foreach (Type t in new[] { typeof(DebugOptions), typeof(TextManager), typeof(SrNetworkManager), typeof(AudioManager), typeof(ColorLibrary), typeof(SrColors), typeof(LightingManager), typeof(ItemManager), typeof(AIWorld), typeof(sCamera), typeof(CallbackManager), typeof(MoneyManager), typeof(TileMap), typeof(Manager), typeof(UIManager) })
			Dress(Fill(Child(t, t.Name, root.transform), ms_Prefabs, new List<Component>()), t.Name);
		// The lighting of each district (blank values).
		for (District d = District.RedLight; d < District.COUNT; d++)
			((LightingSettings)Fill(Child<LightingSettings>(d.ToString(), root.GetComponentInChildren<LightingManager>(true).transform), null, new List<Component>())).m_District = d;
		// The localisation sheet is a data asset that is not here: an empty sheet, so every text shows its token.
		root.GetComponentInChildren<TextManager>(true).m_LocalisationXML = new TextAsset("<table/>");
		UIManager ui = root.GetComponentInChildren<UIManager>(true);
		ui.m_SplashSequence = "SplashSequence";
		LoginPanelUi login = ui.m_MainMenuUi.m_UserLoginUi;
		login.m_DefaultPage = login.m_GameModePanelUi;
		ui.m_MainMenuUi.m_DefaultPage = login;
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
		// The options page holds the key remapping list.
		KeyboardMappingListUi keys = Child<KeyboardMappingListUi>("KeyboardMappingListUi", ui.m_MainMenuUi.m_SystemPanelUi.m_OptionsMenuPanelUi.transform);
		Dress(Fill(keys, null, new List<Component>()), keys.name);
		Serve(keys, keys);
		// The network manager's player prefab (fields of the engine's own types are not filled above).
		GameObject player = Prefab<UnityEngine.Networking.NetworkIdentity>("SrGamePlayer").gameObject;
		Fill(player.AddComponent<SrGamePlayer>(), null, new List<Component>());
		root.GetComponentInChildren<SrNetworkManager>(true).playerPrefab = player;
		if (Runner != null)
			Child<GameRunner>("GameRunner", root.transform).m_GameType = Runner.Value;
		root.SetActive(true);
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

	// One frame of the engine; scene 1 comes in once loaded, the clicks asked for go to buttons that show them (once they
	// can be clicked) and the texts asked for are typed, one at a time, into the input field that has the focus.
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
			string click = label == null ? null : ms_Clicks.Find(label.text.Contains);
			if (click != null && button.IsInteractable() && ms_Clicks.Remove(click))
			{
				Debug.LogFormat("Clicking {0}", label.text);
				button.OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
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

	static T Prefab<T>(string name) where T : Component
	{
		T c = Child<T>(name, ms_Prefabs);
		Fill(c, null, new List<Component>());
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
					Dress(Fill(content.AddComponent(h), null, new List<Component>()), h.Name);
			if (ms_Holds.TryGetValue(key, out Type[] holds))
				foreach (Type h in holds)
					Value(h, h.Name, c.transform, new List<Component> { c });
			if (ms_Rows.TryGetValue(key, out Type row))
			{
				RectTransform template = ((ScrollListUi)Value(typeof(ScrollListUi), "ScrollListUi", content.transform, new List<Component>())).m_ListElement;
				template.SetParent(ms_Prefabs, false);
				Dress(Fill(template.gameObject.AddComponent(row), null, new List<Component>()), row.Name);
			}
		}
		// The engine's own references that the game reads: a scroll view's content, an input field's placeholder.
		if (c is ScrollRect scroll)
			scroll.content = Child<RectTransform>("Content", c.transform);
		if (c is InputField field)
			field.placeholder = Child<Text>("Placeholder", c.transform);
	}

	// Fills the serialized fields left empty: references go to new objects under parent (null: under the component
	// itself) or to the component above that has the type.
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
		Component above = path.FindLast(p => p.GetType() == t && p != path[path.Count - 1] && !(p is PrefabContainer));
		if (above != null)
			return above;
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
