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
		{ "PrefabButton", new[] { typeof(Button), typeof(Text) } },
		{ "MapCameraViewUi", new[] { typeof(RawImage) } },
		{ "m_InputControlContainer", new[] { typeof(InputField) } },
		{ "m_ConfigureUserUiContainer", new[] { typeof(ConfigureUserUi) } },
		{ "m_PlayersListContainer", new[] { typeof(Manager).Assembly.GetType("Assets.Scripts.ui.MainMenu.Multiplayer.PlayersListUi") } },
		{ "ScrollListUi", new[] { typeof(ScrollRect) } },
		{ "m_LoginUserListContainer", new[] { typeof(LoginUserListUi) } },
		{ "LocationTextUi", new[] { typeof(Text) } },
		{ "m_ResourcesAndMessagesPanel", new[] { typeof(ResourcesUi), typeof(EventPopUpUi) } },
	};
	static readonly Dictionary<string, Type[]> ms_Holds = new Dictionary<string, Type[]>
	{
		{ "m_CameraAssemblyTemplate", new[] { typeof(Camera) } },
		{ "m_HudLayout", new[] { typeof(AgentsHudUi), typeof(Popup) } },
		{ "QuestDescriptionDataListUi", new[] { typeof(ScrollListUi) } },
		{ "PlayersListUi", new[] { typeof(ScrollListUi) } },
	};

	static Transform ms_Prefabs;
	static bool ms_SceneOne;
	static Dictionary<GameObject, string> ms_Shown = new Dictionary<GameObject, string>();
	static readonly List<string> ms_Clicks = new List<string>();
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
		Resources.Add(ui.m_SplashSequence, Prefab<SplashSequenceUi>(ui.m_SplashSequence).gameObject);
		// The network manager's player prefab (fields of the engine's own types are not filled above).
		GameObject player = Prefab<UnityEngine.Networking.NetworkIdentity>("SrGamePlayer").gameObject;
		Fill(player.AddComponent<SrGamePlayer>(), null, new List<Component>());
		root.GetComponentInChildren<SrNetworkManager>(true).playerPrefab = player;
		if (Runner != null)
			Child<GameRunner>("GameRunner", root.transform).m_GameType = Runner.Value;
		root.SetActive(true);
	}

	// One frame of the engine; scene 1 comes in once loaded, and the clicks asked for go to buttons that show them.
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
			if (click != null && ms_Clicks.Remove(click))
			{
				Debug.LogFormat("Clicking {0}", label.text);
				button.OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
			}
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

	// Runs frames until the game quits, done says so or the count is reached; the user's clicks are button labels.
	public static int Run(int frames, Func<bool> done, params string[] clicks)
	{
		ms_Clicks.Clear();
		ms_Clicks.AddRange(clicks);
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
		foreach (string key in new[] { name, c.GetType().Name })
		{
			if (ms_Has.TryGetValue(key, out Type[] has))
				foreach (Type h in has)
					Dress(Fill(content.AddComponent(h), null, new List<Component>()), h.Name);
			if (ms_Holds.TryGetValue(key, out Type[] holds))
				foreach (Type h in holds)
					Value(h, h.Name, c.transform, new List<Component> { c });
		}
	}

	// Fills the serialized fields left empty: references go to new objects under parent (null: under the component
	// itself) or to the component above that has the type.
	static Component Fill(Component c, Transform parent, List<Component> path)
	{
		path.Add(c);
		for (Type t = c.GetType(); t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
			foreach (FieldInfo f in t.GetFields(Fields))
				if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && f.GetValue(c) == null)
					f.SetValue(c, Value(f.FieldType, f.Name, parent ?? c.transform, path));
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
			return Child<Transform>(name, parent).gameObject;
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
