using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Starts the game in this process as a fresh start of the program would: the game's statics and the engine are
/// reset, the example's scenes are registered, and the device and server folders point at a test folder.
/// </summary>
static class GameRun
{
	public static string NewFolder() => Directory.CreateTempSubdirectory("game-test-").FullName;

	public static void Restart(string folder, string device = "device")
	{
		Environment.SetEnvironmentVariable("GAME_DEVICE_DIR", Path.Combine(folder, device));
		Environment.SetEnvironmentVariable("GAME_SERVER_DIR", Path.Combine(folder, "server"));
		EngineHost.Reset();
		UnityEngine.Random.InitState(1); // the tests' fixed course, as GAME_SEED fixes a run
		Gesture.HostReset();
		MasterAudio.HostReset();
		ResetStatics(typeof(Tools).Assembly);
		var parseUser = typeof(Parse.ParseUser);
		parseUser.GetField("current", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
		parseUser.GetField("currentLoaded", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
		Example.Scenes.RegisterAll();
	}

	public static void Start(string folder, string device = "device")
	{
		Restart(folder, device);
		EngineHost.Start(0);
	}

	/// <summary>A new player's game, with what `before` leaves of earlier play, opens a level as the map's start button does.</summary>
	public static void OpenLevel(int level, Action before = null)
	{
		Start(NewFolder());
		EngineHost.RunUntil(() => Application.loadedLevelName == "IntroScene", 10f);
		before?.Invoke();
		MapBridge.get().currentLevelNumber = level;
		H.loadLevel("LevelScene");
	}

	/// <summary>The abilities learnt on the map before this level; the others come later.</summary>
	public static void Learnt(params Ability.AbilityType[] abilities)
		=> AbilityData.abilities = Enum.GetValues<Ability.AbilityType>().Select(t => new Ability { type = t, atLevel = abilities.Contains(t) ? 0 : 99 }).ToArray();

	/// <summary>Whether the ninja is on the ground with a live enemy this far ahead.</summary>
	public static bool EnemyAhead(float from, float to)
	{
		var ninja = CharacterBehaviour.instance;
		return ninja.grounded && UnityEngine.Object.FindObjectsOfType<EnemyBehaviour>().Any(e => !e.isDead && e.transform.position.x - ninja.transform.position.x is var d && d > from && d < to);
	}

	/// <summary>Runs on as a player would, closing tutorials and tapping the right half to jump each enemy ahead, until the condition holds.</summary>
	public static bool RunJumpingEnemies(Func<bool> until, float seconds = 40f) => EngineHost.RunUntil(() =>
	{
		if (until()) return true;
		if (GameObject.Find("TutorialOk") != null) Example.Commands.Run("click TutorialOk");
		if (EnemyAhead(4.5f, 7f)) Example.Commands.Run("tap 1000 400");
		return false;
	}, seconds);

	static readonly List<(FieldInfo field, object value)> initial = new List<(FieldInfo, object)>();

	/// <summary>Notes every static field of the game as the program's start leaves it, before any test runs.</summary>
	[ModuleInitializer]
	internal static void NoteStatics()
	{
		foreach (var type in typeof(Tools).Assembly.GetTypes().Where(t => !t.IsGenericTypeDefinition))
		{
			RuntimeHelpers.RunClassConstructor(type.TypeHandle);
			foreach (var f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(f => !f.IsLiteral && !f.IsInitOnly))
				initial.Add((f, f.GetValue(null)));
		}
	}

	/// <summary>Sets every static field of the game back to its value at a program's start; collections start as copies.</summary>
	static void ResetStatics(Assembly assembly)
	{
		foreach (var (f, value) in initial)
		{
			object v = value;
			if (value is Array array) v = array.Clone();
			else if (value is IList list) { var copy = (IList)Activator.CreateInstance(value.GetType()); foreach (var e in list) copy.Add(e); v = copy; }
			else if (value is IDictionary dict) { var copy = (IDictionary)Activator.CreateInstance(value.GetType()); foreach (DictionaryEntry e in dict) copy.Add(e.Key, e.Value); v = copy; }
			f.SetValue(null, v);
		}
	}
}
