using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Assets.Scripts.ui.MainMenu;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// The fixture of the tests that start the game as the host does (Scenes.Run from host/Scenes.cs), and what they share:
// each test starts on a fresh engine with the console's output kept in m_Log (the engine logs what the game throws and
// goes on), and its game is torn down after it.
[Collection("Engine")]
public abstract class GameTest : IDisposable
{
    protected static uint ms_NextId = 9000;
    readonly TextWriter m_Console = Console.Out;
    protected readonly StringWriter m_Log = new StringWriter();

    protected GameTest()
    {
        EngineLoop.Reset();
        Console.SetOut(m_Log);
    }

    public virtual void Dispose()
    {
        Console.SetOut(m_Console);
        Scenes.Runner = null;
        Scenes.BaseQuest = null;
        EngineLoop.Reset();
        UnityEngine.Networking.NetworkServer.Reset();
        DropDestroyedObjectsFromStatics();
        // The pause of a menu left open when the game was torn down outlives it (the count is static).
        while (Manager.IsPaused())
            Manager.UnPause();
    }

    // The game's static events and singleton references outlive the objects that they hold (some never let go, as
    // they live as long as the game, or let go in an OnDestroy that the teardown's order breaks): the next test must
    // not call or keep the objects that the start made and Reset destroyed.
    static void DropDestroyedObjectsFromStatics()
    {
        foreach (Type type in typeof(Manager).Assembly.GetTypes())
        {
            if (type.ContainsGenericParameters)
                continue;
            foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (field.IsInitOnly || field.IsLiteral)
                    continue;
                object value;
                try
                {
                    value = field.GetValue(null);
                }
                catch (TypeInitializationException)
                {
                    break;
                }
                if (value is UnityEngine.Object held && held == null)
                    field.SetValue(null, null);
                if (!(value is Delegate handlers))
                    continue;
                foreach (Delegate handler in handlers.GetInvocationList())
                    if (handler.Target is UnityEngine.Object target && target == null)
                        handlers = Delegate.Remove(handlers, handler);
                field.SetValue(null, handlers);
            }
        }
    }

    // What the game threw while running.
    protected string[] Thrown() => m_Log.ToString().Split('\n').Where(l => l.StartsWith("Exception:")).ToArray();

    internal static bool GameUp() => Manager.Exists() && Manager.ptr.GameInProgress && Manager.GetUIManager().GameUiVisible();

    internal static bool PlayerUp() => Manager.Exists() && Manager.ptr.GameInProgress && Manager.LocalPlayer != null && Manager.LocalPlayer.IsReady();

    internal static MainMenuUi Menu => Manager.Exists() ? Manager.GetUIManager().GetMainMenuUi() : null;

    // Runs frames until _done holds, _max at the most; tells whether it holds.
    internal static bool Until(Func<bool> _done, int _max = 1200)
    {
        for (int n = 0; n < _max && !_done(); n++)
            Scenes.Frame();
        return _done();
    }

    internal static void Frames(int _n)
    {
        for (int i = 0; i < _n; i++)
            Scenes.Frame();
    }

    // A key held over two frames, then let go.
    internal static void PressKey(KeyCode _key)
    {
        Input.SetKey(_key, true);
        Frames(2);
        Input.SetKey(_key, false);
    }

    internal static void Click(Button button)
    {
        button.OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
    }

    // The player's pointer come to rest on the world at _at, without a click: the pointer is over the world while the
    // camera turns to look there (the pointer rests in the middle of the screen); the input control sees what it rests on.
    internal static void PointAt(Vector3 _at)
    {
        Manager.GetInputControl().PointerEnter();
        Manager.GetCamera().RemoveFollow();
        Manager.GetCamera().SetTargetPos(_at);
        Frames(30);
    }

    // The player's click in the world at _at, as the scene's pointer events reach the input control: the pointer comes to
    // rest there, then goes down; the input control takes the click in its next update.
    internal static void ClickAt(Vector3 _at, PointerEventData.InputButton _button = PointerEventData.InputButton.Left)
    {
        PointAt(_at);
        Manager.GetInputControl().OnPointerDown(new PointerEventData(EventSystem.current) { button = _button, position = Input.mousePosition });
        Frames(1);
    }

    // What a level holds besides scene 1's managers: an active relay beacon with its spawn points, and a point that
    // spawns a civilian at the start of a game.
    internal static RelayBeacon PlaceLevel()
    {
        RelayBeacon beacon = Place("RelayBeacon", new Vector3(10f, 0f, 10f), go =>
        {
            Beacon(go, 3);
            go.GetComponent<RelayBeacon>().m_StartActivated = true;
        }, typeof(UID), typeof(Animation), typeof(RelayBeacon)).GetComponent<RelayBeacon>();
        SpawnPrefabAtStart civilian = new GameObject("CivilianSpawn").AddComponent<SpawnPrefabAtStart>();
        civilian.m_Prefab = Manager.GetAIWorld().m_CivTemplate[0].gameObject;
        civilian.m_NetworkSpawn = true;
        return beacon;
    }

    // What a level's relay beacon (on _go, with its animation) holds: its meshes and _spawnPoints spawn points in a row
    // before it.
    internal static void Beacon(GameObject _go, int _spawnPoints)
    {
        RelayBeacon beacon = _go.GetComponent<RelayBeacon>();
        beacon.m_InactiveMesh = new GameObject("InactiveMesh").transform;
        beacon.m_ActiveMesh = new GameObject("ActiveMesh").transform;
        beacon.m_Animation = _go.GetComponent<Animation>();
        beacon.m_SpawnPoints = new Transform[_spawnPoints];
        for (int i = 0; i < _spawnPoints; i++)
        {
            beacon.m_SpawnPoints[i] = new GameObject("SpawnPoint").transform;
            beacon.m_SpawnPoints[i].SetParent(_go.transform, false);
            beacon.m_SpawnPoints[i].localPosition = new Vector3(i * 2f, 0f, 2f);
        }
    }

    // A level's ground: a box collider on the ground layer whose top is at height 0.
    internal static void PlaceGround()
    {
        GameObject ground = new GameObject("Ground") { layer = LayerMask.NameToLayer("Ground") };
        BoxCollider box = ground.AddComponent<BoxCollider>();
        box.size = new Vector3(200f, 1f, 200f);
        box.center = new Vector3(0f, -0.5f, 0f);
    }

    // A single-player game started by the game runner with the level's beacon (_place puts in the rest of the level once
    // scene 1 is in), run until the owned agent stands there and _ready, if given, holds for it; returns the agent.
    internal static AgentAI StartWithTheLevel(Action<RelayBeacon> _place, Func<AgentAI, bool> _ready = null)
    {
        Scenes.Runner = GameRunner.GameType.SinglePlayer;
        bool placed = false;
        Scenes.Run(3000, () =>
        {
            if (!placed && Manager.Exists())
            {
                RelayBeacon beacon = PlaceLevel();
                placed = true;
                _place?.Invoke(beacon);
            }
            return AgentAI.GetAgents().Count > 0 && (_ready == null || _ready(AgentAI.GetAgents()[0]));
        });
        return AgentAI.GetAgents()[0];
    }

    // A new single player game with the level's beacon, its civilian two metres from the soldier's spawn point (_place
    // puts in the rest of the level); returns the soldier once its HUD is up.
    internal static AgentAI Game(Action<RelayBeacon> _place = null)
    {
        int idle = 0;
        return StartWithTheLevel(beacon =>
        {
            GameObject.Find("CivilianSpawn").transform.position = beacon.m_SpawnPoints[1].position + new Vector3(2f, 0f, 0f);
            _place?.Invoke(beacon);
        }, a => ++idle > 30);
    }

    // The HUD's button of the entity's ability, clicked.
    internal static void Press(AIEntity entity, int id)
    {
        Click(Manager.GetUIManager().UiCanvas.GetComponentsInChildren<AgentHudAbilityUi>().First(b => b.AIEntity == entity && b.Ability.GetID() == id).AbilityButton);
    }

    // A level's object: its components, set up as the level saved them, then woken.
    internal static GameObject Place(string _name, Vector3 _pos, Action<GameObject> _setup, params Type[] _has)
    {
        GameObject go = new GameObject(_name);
        go.SetActive(false);
        go.transform.position = _pos;
        foreach (Type t in _has)
            go.AddComponent(t);
        UID uid = go.GetComponent<UID>();
        if (uid != null)
            uid.m_StaticUniqueID = ++ms_NextId;
        _setup?.Invoke(go);
        go.SetActive(true);
        return go;
    }

    // One walk-up point, where the agent stands.
    internal static void Point(BasicInteractable _bi, Vector3 _at)
    {
        Transform start = new GameObject("StartPoint").transform;
        start.SetParent(_bi.transform, false);
        start.position = _at;
        _bi.m_InteractionData.Add(new BasicInteractable.InteractionData { m_StartPoint = start });
        _bi.m_StartAnimTriggers = _bi.m_Anims = _bi.m_EndAnimTriggers = new string[0];
        _bi.m_ListStartedInteraction = new System.Collections.Generic.List<uint>();
    }

    // A step of a quest, under _parent.
    internal static T Step<T>(string _name, Transform _parent, int _id, bool _active) where T : QBase
    {
        GameObject go = new GameObject(_name);
        go.SetActive(_active);
        go.transform.SetParent(_parent, false);
        T q = go.AddComponent<T>();
        q.m_ID = _id;
        return q;
    }
}
