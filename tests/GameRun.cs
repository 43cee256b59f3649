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
