// Part of the engine stand-in: Input (plain: nothing is pressed, the axes and the pointer rest and no text is typed,
// unless the host sets a key through SetKey or types through Type; a key or button set down between two frames reads as
// "down" in the next frame only, and as held until it is set up again; typed text comes one character a frame).
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		// For each key held: the frame in which it went down.
		static readonly Dictionary<KeyCode, int> ms_held = new Dictionary<KeyCode, int>();

		// There is no mouse: the pointer rests in the middle of the screen, away from its edges.
		public static Vector3 mousePosition => new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);

		// The host's side: the state of the keys (mouse buttons from KeyCode.Mouse0 on).
		public static void SetKey(KeyCode key, bool down)
		{
			if (!down)
				ms_held.Remove(key);
			else if (!ms_held.ContainsKey(key))
				ms_held[key] = Time.frameCount + 1;
		}

		public static bool GetKey(KeyCode key) => ms_held.TryGetValue(key, out int frame) && frame <= Time.frameCount;
		public static bool GetKeyDown(KeyCode key) => ms_held.TryGetValue(key, out int frame) && frame == Time.frameCount;
		public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
		public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
		public static float GetAxis(string axisName) => 0f;
		// The characters typed and not yet read, and the one read in this frame.
		static readonly Queue<char> ms_typed = new Queue<char>();
		static int ms_typedFrame = -1;
		static string ms_frameText = "";

		// The host's side: text typed on the keyboard ("\r" is the return key, "\b" backspace), one character in each
		// frame that reads it.
		public static void Type(string text)
		{
			foreach (char c in text)
				ms_typed.Enqueue(c);
		}

		public static string inputString
		{
			get
			{
				if (ms_typedFrame != Time.frameCount)
				{
					ms_typedFrame = Time.frameCount;
					ms_frameText = ms_typed.Count > 0 ? ms_typed.Dequeue().ToString() : "";
				}
				return ms_frameText;
			}
		}

		public static bool anyKeyDown
		{
			get
			{
				foreach (int frame in ms_held.Values)
					if (frame == Time.frameCount)
						return true;
				return false;
			}
		}
	}

	public enum CursorMode { Auto }
	public enum CursorLockMode { None, Locked }

	// The pointer's look and lock (plain: kept as set).
	public static class Cursor
	{
		public static CursorLockMode lockState { get; set; }
		public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
	}

	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
		public int refreshRate { get; set; }
	}

	// A fixed screen of 1920 by 1080; SetResolution keeps what it is given.
	public static class Screen
	{
		public static int width { get; private set; } = 1920;
		public static int height { get; private set; } = 1080;
		public static bool fullScreen { get; set; } = true;
		public static Resolution currentResolution => new Resolution { width = 1920, height = 1080, refreshRate = 60 };
		public static Resolution[] resolutions => new Resolution[]
		{
			new Resolution { width = 1280, height = 720, refreshRate = 60 },
			new Resolution { width = 1600, height = 900, refreshRate = 60 },
			new Resolution { width = 1920, height = 1080, refreshRate = 60 },
		};

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			Screen.width = width;
			Screen.height = height;
			fullScreen = fullscreen;
		}
	}
}
