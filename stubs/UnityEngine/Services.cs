// Stand-in for the Unity engine's static services: Time, Application, Resources, PlayerPrefs, Debug, Screen, SystemInfo, Input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace UnityEngine
{
	public static class Time
	{
		public static float deltaTime { get; internal set; }
		/// <summary>
		/// Returns deltaTime as it is, where Unity smooths it over recent frames.
		/// </summary>
		public static float smoothDeltaTime => deltaTime;
		public static float unscaledDeltaTime { get; internal set; }
		public static float fixedDeltaTime = 0.02f;
		public static float timeScale = 1f;
		public static float time { get; internal set; }
		public static float unscaledTime { get; internal set; }
		public static float realtimeSinceStartup { get; internal set; }
		internal static float levelLoadedAt;
		public static float timeSinceLevelLoad => time - levelLoadedAt;
		public static int frameCount { get; internal set; }
		internal static void ResetClock() { deltaTime = unscaledDeltaTime = time = unscaledTime = realtimeSinceStartup = levelLoadedAt = 0; timeScale = 1f; fixedDeltaTime = 0.02f; frameCount = 0; }
	}

	public static class Application
	{
		/// <summary>
		/// Always false, while Unity gives true when running in the Editor.
		/// </summary>
		public static bool isEditor => false;
		public static int targetFrameRate = -1;
		public static int loadedLevel { get; internal set; }
		public static string loadedLevelName { get; internal set; }
		public static void LoadLevel(int index) => LoadLevel(index >= 0 && index < EngineHost.sceneNames.Count ? EngineHost.sceneNames[index] : "#" + index);
		/// <summary>The load happens at the end of the frame.</summary>
		public static void LoadLevel(string name) => Engine.pendingScene = name;
		public static AsyncOperation LoadLevelAsync(string name) { Engine.pendingScene = name; return Engine.pendingOperation = new AsyncOperation(); }
		public static void Quit() { Engine.Broadcast("OnApplicationQuit", null); EngineHost.Stop("Application.Quit"); }
	}

	public class TextAsset : Object
	{
		public string text { get; }
		public TextAsset(string text) { this.text = text; }
	}

	/// <summary>TextAssets are the files of src/Resources copied beside the build; objects are what the host registered; sprites and textures are blank.</summary>
	public static class Resources
	{
		public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
		public static Object Load(string path, Type type)
		{
			if (EngineHost.resources.TryGetValue(path, out var o) && type.IsInstanceOfType(o)) return o;
			if (type == typeof(TextAsset) || type == typeof(Object))
			{
				string dir = Path.Combine(AppContext.BaseDirectory, "Resources");
				var file = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(path) + ".*", SearchOption.AllDirectories).FirstOrDefault(f => f.Replace('\\', '/').Contains(path)) : null;
				if (file != null) return new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) };
			}
			if (type == typeof(Sprite)) return new Sprite { name = path };
			if (type == typeof(Texture) || type == typeof(Texture2D)) return new Texture2D(2, 2) { name = path };
			return null;
		}
		public static T[] LoadAll<T>(string path) where T : Object => EngineHost.resources.Where(r => (r.Key == path || r.Key.StartsWith(path + "/")) && r.Value is T).Select(r => (T)r.Value).ToArray();
	}

	/// <summary>Kept in a file in the device folder (GAME_DEVICE_DIR, default ".device").</summary>
	public static class PlayerPrefs
	{
		static Dictionary<string, object> values;
		public static string Folder { get { var d = Environment.GetEnvironmentVariable("GAME_DEVICE_DIR"); d = string.IsNullOrEmpty(d) ? ".device" : d; Directory.CreateDirectory(d); return d; } }
		static string FilePath => Path.Combine(Folder, "playerprefs.json");
		static Dictionary<string, object> Values
		{
			get
			{
				if (values == null)
					values = File.Exists(FilePath) ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath)) : new Dictionary<string, object>();
				return values;
			}
		}
		internal static void Reload() => values = null;
		/// <summary>
		/// Every change is written to the file at once. Unity keeps changes in memory until Save or
		/// quit.
		/// </summary>
		static void Set(string key, object v) { Values[key] = v; Save(); }
		public static void SetInt(string key, int v) => Set(key, v);
		public static void SetString(string key, string v) => Set(key, v);
		public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) && (v is long || v is int) ? Convert.ToInt32(v) : defaultValue;
		public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
		public static void DeleteKey(string key) { Values.Remove(key); Save(); }
		public static void DeleteAll() { Values.Clear(); Save(); }
		public static void Save() => File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values));
	}

	public static class Debug
	{
		public static TextWriter output = Console.Error;
		public static void Log(object message) => output.WriteLine("[log] " + message);
		public static void LogWarning(object message) => output.WriteLine("[warning] " + message);
		public static void LogError(object message) => output.WriteLine("[error] " + message);
		/// <summary>
		/// Draws nothing, where Unity shows the line in the Scene view.
		/// </summary>
		public static void DrawLine(Vector3 a, Vector3 b, Color c = default, float duration = 0f) { }
	}

	public static class Screen
	{
		public static int width = 1280;
		public static int height = 720;
		public static bool showCursor = true;
	}

	public static class SystemInfo
	{
		public static string deviceModel => "Stand-in device";
		public static string operatingSystem => "Stand-in OS 1.0";
		public static int graphicsMemorySize => 512;
		public static int systemMemorySize => 2048;
	}

	public enum KeyCode { Escape }

	/// <summary>Keys and the pointer are set by the host; a key pressed by the host is "down" for one frame.</summary>
	public static class Input
	{
		static readonly Dictionary<KeyCode, int> downAt = new Dictionary<KeyCode, int>();
		public static Vector3 mousePosition;
		public static void HostPress(KeyCode k) { downAt[k] = Engine.frame + 1; }
		public static bool GetKeyDown(KeyCode k) => downAt.TryGetValue(k, out var f) && f == Engine.frame;
		internal static void Reset() { downAt.Clear(); mousePosition = Vector3.zero; }
	}
}
