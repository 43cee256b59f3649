/*
 * Runs the game from a script of typed commands. Main seeds the random generator, registers the
 * scenes, hooks the scene-load and stop callbacks, starts the engine at build index 0 and runs
 * five frames. It then feeds each remaining line to Commands.Run until input ends, "quit" is read
 * or the engine reports a stop. Run turns each verb into simulated input and then steps frames
 * with EngineHost.Step, so the game has reacted before the next line is read. Screen prints a text
 * snapshot of what is visible.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Example
{
	/// <summary>
	/// Plays the game from typed commands (standard input, or a file named as the first argument). The device and
	/// server folders come from GAME_DEVICE_DIR and GAME_SERVER_DIR.
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			// A GAME_SEED that parses as an integer makes Random repeatable between runs; a
			// missing or non-numeric value leaves the default seeding.
			if (int.TryParse(Environment.GetEnvironmentVariable("GAME_SEED"), out int seed)) UnityEngine.Random.InitState(seed);
			// Scene builders, layers and prefabs are registered here, before the engine is started
			// on build index 0.
			Scenes.RegisterAll();
			EngineHost.sceneLoaded = name => Console.WriteLine("-- scene: " + name);
			EngineHost.onStop = why => Console.WriteLine("-- stopped: " + why);
			EngineHost.Start(0);
			// Five frames run before the first command, so the first scene has begun before any
			// input arrives.
			EngineHost.Frames(5);
			var input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
			string line;
			// stopped is checked before every read, so once the engine stops, no further line is
			// read even if input remains.
			while (EngineHost.stopped == null && (line = input.ReadLine()) != null)
			{
				line = line.Trim();
				// Blank lines and lines starting with # are skipped without being echoed.
				if (line.Length == 0 || line.StartsWith("#")) continue;
				if (line == "quit") break;
				Console.WriteLine("> " + line);
				// An exception from one command, such as a parse failure or a missing word, is
				// printed after "!" and the script goes on with the next line.
				try { Commands.Run(line); }
				catch (Exception e) { Console.WriteLine("! " + e.Message); }
			}
			return 0;
		}
	}

	/// <summary>The commands a player types.</summary>
	public static class Commands
	{
		public const string Help = "frames N | wait SECONDS | click NAME | tap X Y | hold X Y SECONDS | hold NAME SECONDS | drag X Y DX DY | pinch MAGNITUDE | key NAME | type TEXT | screen | open SCENE | quit";

		static float ParseFloat(string s) => float.Parse(s, CultureInfo.InvariantCulture);

		public static void Run(string line)
		{
			// Only the first space splits, so "type hello world" gives the verb "type" and the
			// argument "hello world"; words then splits the argument again and drops repeated
			// spaces.
			var verbAndArg = line.Split(' ', 2);
			string arg = verbAndArg.Length > 1 ? verbAndArg[1] : "";
			var words = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			switch (verbAndArg[0])
			{
				// int.Parse throws on a missing or non-numeric count; Main catches it and prints
				// it.
				case "frames": EngineHost.Frames(int.Parse(arg)); break;
				case "wait": EngineHost.Seconds(ParseFloat(arg)); break;
				case "click":
					// The first active object with that name that has a UIButton is used; inactive
					// objects and objects without a button are passed over.
					var button = EngineHost.SceneObjects.Where(g => g.name == arg && g.activeInHierarchy).Select(g => g.GetComponent<UIButton>()).FirstOrDefault(b => b != null);
					if (button == null) { Console.WriteLine("! no button " + arg + " on screen"); break; }
					if (!button.isEnabled) { Console.WriteLine("! " + arg + " is not enabled"); break; }
					// A tap on a button: pressed, released, then clicked, as NGUI sends them.
					button.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
					// A frame runs between press and release, so handlers that act on the press
					// see it before the release arrives.
					EngineHost.Step();
					button.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
					button.HostClick();
					EngineHost.Step();
					break;
				case "tap":
					// A missing coordinate throws IndexOutOfRangeException, which Main catches and
					// reports.
					var pos = new Vector2(ParseFloat(words[0]), ParseFloat(words[1]));
					Gesture.HostTouchDown(pos); EngineHost.Step(); Gesture.HostTouchUp(pos); EngineHost.Step();
					break;
				case "hold":
					// Two words mean a named object held for some seconds; otherwise the words are
					// X, Y and SECONDS.
					if (words.Length == 2) { Hold(words[0], ParseFloat(words[1])); break; }
					var holdAt = new Vector2(ParseFloat(words[0]), ParseFloat(words[1]));
					Gesture.HostTouchDown(holdAt);
					Gesture.HostChargeStart(new ChargedInfo { pos = holdAt });
					// One frame runs per frameTime until t reaches the duration, and percent is t
					// divided by the duration. With a frameTime of 0.05, "hold 1 2 0.1" sends
					// charging at 0 and 0.5, and the end then reports 1.
					for (float t = 0; t < ParseFloat(words[2]); t += EngineHost.frameTime) { Gesture.HostTouch(holdAt); Gesture.HostCharging(new ChargedInfo { pos = holdAt, percent = Mathf.Clamp01(t / ParseFloat(words[2])) }); EngineHost.Step(); }
					Gesture.HostTouchUp(holdAt); Gesture.HostChargeEnd(new ChargedInfo { pos = holdAt, percent = 1f }); EngineHost.Step();
					break;
				case "drag":
					// The first pair is the position and the second the delta, sent as one drag in
					// a single frame.
					Gesture.HostDragging(new DragInfo(new Vector2(ParseFloat(words[0]), ParseFloat(words[1])), new Vector2(ParseFloat(words[2]), ParseFloat(words[3])))); EngineHost.Step();
					break;
				// A pinch is always centred on the middle of the screen.
				case "pinch": Gesture.HostPinch(new PinchInfo(ParseFloat(arg), new Vector2(UnityEngine.Screen.width / 2f, UnityEngine.Screen.height / 2f))); EngineHost.Step(); break;
				// Key names match KeyCode names case-insensitively; an unknown name throws
				// ArgumentException.
				case "key": Input.HostPress((KeyCode)Enum.Parse(typeof(KeyCode), arg, true)); EngineHost.Step(); break;
				// A frame is stepped even when no input field took the text.
				case "type": if (!UIInput.HostType(arg)) Console.WriteLine("! no input field is active"); EngineHost.Step(); break;
				case "screen": Console.Write(Screen()); break;
				case "open": Application.LoadLevel(arg); EngineHost.Step(); break;
				default: Console.WriteLine("! commands: " + Help); break;
			}
		}

		/// <summary>Presses the active object of that name, runs frames for the seconds, and releases it (NGUI's OnPress messages).</summary>
		static void Hold(string name, float seconds)
		{
			// go is null when no active object has that name; a false from HostPress is reported
			// as no button.
			var go = EngineHost.SceneObjects.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
			if (!UICamera.HostPress(go, true)) { Console.WriteLine("! no button " + name + " on screen"); return; }
			EngineHost.Seconds(seconds);
			UICamera.HostPress(go, false);
			EngineHost.Step();
		}

		/// <summary>An object under a camera that is switched off is not seen.</summary>
		static bool Unseen(GameObject go)
		{
			// The walk goes from the object up through its parents, so a disabled Camera on the
			// object itself or on any ancestor hides it.
			for (var t = go.transform; t != null; t = t.parent) if (t.GetComponent<Camera>() is Camera c && !c.enabled) return true;
			return false;
		}

		/// <summary>What a player sees: the active labels' and text meshes' text, the pictures (a sprite by its name) and the enabled buttons, by object name.</summary>
		public static string Screen()
		{
			var sb = new System.Text.StringBuilder();
			sb.AppendLine("== " + Application.loadedLevelName);
			// Where the main camera looks and its size, and where the player's character stands (the map character or the ninja).
			string At(Component c) => FormattableString.Invariant($"({c.transform.position.x:0.0}, {c.transform.position.y:0.0})");
			// A CharacterBehaviour is preferred; the map controller is used only when none exists,
			// and player stays null when neither does.
			var player = (Component)UnityEngine.Object.FindObjectOfType<CharacterBehaviour>() ?? UnityEngine.Object.FindObjectOfType<MapCharacaterController>();
			// The camera line is left out when there is no main camera.
			if (Camera.main is Camera camera)
				sb.AppendLine(FormattableString.Invariant($"  camera: {At(camera)} size {camera.orthographicSize:0.##}") + (player != null ? "; " + player.name + ": " + At(player) : ""));
			// The active objects are copied into a list before the loop.
			foreach (var go in EngineHost.SceneObjects.Where(g => g.activeInHierarchy && !Unseen(g)).ToList())
			{
				// Each component adds its own line, so one object can show its text, its picture
				// and its button.
				var label = go.GetComponent<UILabel>();
				if (label != null && label.enabled && label.text.Length > 0) sb.AppendLine("  " + go.name + ": " + label.text);
				var mesh = go.GetComponent<TextMesh>();
				if (mesh != null && !string.IsNullOrEmpty(mesh.text)) sb.AppendLine("  " + go.name + ": " + mesh.text);
				var sprite = go.GetComponent<UISprite>();
				if (sprite != null && sprite.enabled && !string.IsNullOrEmpty(sprite.spriteName)) sb.AppendLine("  " + go.name + ": (" + sprite.spriteName + ")");
				var sprite2D = go.GetComponent<UI2DSprite>();
				if (sprite2D != null && sprite2D.enabled && sprite2D.sprite2D != null && !string.IsNullOrEmpty(sprite2D.sprite2D.name)) sb.AppendLine("  " + go.name + ": (" + sprite2D.sprite2D.name + ")");
				var picture = go.GetComponent<UITexture>();
				if (picture != null && picture.enabled && picture.mainTexture != null) sb.AppendLine("  " + go.name + ": (picture)");
				var toggle = go.GetComponent<UIToggle>();
				var button = go.GetComponent<UIButton>();
				// Buttons appear in brackets; when the object also has a UIToggle, its state is
				// added as on or off.
				if (button != null && button.isEnabled) sb.AppendLine("  [" + go.name + "]" + (toggle != null ? (toggle.value ? " on" : " off") : ""));
			}
			return sb.ToString();
		}
	}
}
