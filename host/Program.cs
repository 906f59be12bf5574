// The start: does the engine's part and no more. The game reads the command line itself (as in the engine); the
// host's own options are "--frames N" (stop after N frames; default: run until the game quits) and "--click LABEL"
// (the user clicks the button that shows LABEL once it is up, after the clicks before it, one a frame; there is no mouse
// in a console), "--type TEXT" (the user types TEXT into the input field that has the focus; there is no keyboard
// either) and "--runner TYPE" (scene 1 holds the game's GameRunner, set to play the GameRunner.GameType TYPE).
using System;
using System.Collections.Generic;
using UnityEngine;

static class Program
{
	static int Main(string[] args)
	{
		int frames = int.MaxValue;
		List<string> clicks = new List<string>();
		List<string> typed = new List<string>();
		for (int i = 0; i + 1 < args.Length; i++)
		{
			if (args[i] == "--frames")
				frames = int.Parse(args[++i]);
			else if (args[i] == "--click")
				clicks.Add(args[++i]);
			else if (args[i] == "--type")
				typed.Add(args[++i]);
			else if (args[i] == "--runner")
				Scenes.Runner = Enum.Parse<GameRunner.GameType>(args[++i]);
		}
		int n = Scenes.Run(frames, () => false, clicks.ToArray(), typed.ToArray());
		if (!EngineLoop.QuitRequested)
			Application.Quit();
		Console.WriteLine("Stopped after {0} frames", n);
		return 0;
	}
}
