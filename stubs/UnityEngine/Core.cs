// Stand-in for the Unity engine: Time, Random, Debug, Application, Screen, PlayerPrefs, LayerMask, plain state the game's code runs on.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
	public static class Time
	{
		static float dt, fdt = 0.02f, scale = 1f;
		static bool inFixed;
		public static float deltaTime => inFixed ? fdt : dt;
		public static float fixedDeltaTime { get => fdt; set => fdt = value; }
		public static float unscaledDeltaTime { get; private set; }
		public static float smoothDeltaTime { get; private set; }
		public static float maximumDeltaTime { get; set; } = 1f / 3f;
		public static float time => inFixed ? fixedTime : frameTime;
		public static float fixedTime { get; private set; }
		public static float realtimeSinceStartup { get; private set; }
		public static int frameCount { get; private set; }
		public static float timeScale { get => scale; set => scale = Mathf.Max(0f, value); }
		static float frameTime;

		internal static void BeginFrame(float unscaled)
		{
			frameCount++;
			unscaledDeltaTime = unscaled;
			realtimeSinceStartup += unscaled;
			dt = Mathf.Min(unscaled, maximumDeltaTime) * scale;
			frameTime += dt;
			smoothDeltaTime = frameCount == 1 ? dt : smoothDeltaTime + (dt - smoothDeltaTime) * 0.2f;
		}
		internal static void BeginFixed() { inFixed = true; fixedTime += fdt; }
		internal static void EndFixed() => inFixed = false;
		internal static void Reset()
		{
			dt = 0; fdt = 0.02f; scale = 1f; inFixed = false; maximumDeltaTime = 1f / 3f;
			unscaledDeltaTime = smoothDeltaTime = fixedTime = realtimeSinceStartup = frameTime = 0; frameCount = 0;
		}
	}

	public static class Random
	{
		static System.Random rng = new System.Random();
		public static void InitState(int seed) => rng = new System.Random(seed);
		public static float value => (float)rng.NextDouble();
		public static float Range(float min, float max) => min + (max - min) * (float)(rng.Next(0, 1 << 24) / (double)((1 << 24) - 1));
		public static int Range(int min, int max) => max <= min ? min : rng.Next(min, max);
	}

	/// <summary>
	/// Has no members here, while Unity's LogType names Error, Assert, Warning, Log and Exception.
	/// </summary>
	public enum LogType { }

	public static class Debug
	{
		public static void Log(object message) => EngineHost.Log(message?.ToString() ?? "Null");
		public static void LogWarning(object message) => Log("Warning: " + message);
		public static void LogError(object message) => Log("Error: " + message);
		/// <summary>
		/// The context object is dropped. In Unity it only links the message to that object in the
		/// Editor console, so the logged text is the same.
		/// </summary>
		public static void LogError(object message, Object context) => LogError(message);
		public static void Break() { }
	}

	public enum RuntimePlatform { WindowsPlayer = 2, Android = 11 }

	public static class Application
	{
		public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
		public static bool isPlaying => true;
		public static string identifier { get; set; } = "com.game.taxi";
		public static bool runInBackground { get; set; }
		public static int targetFrameRate { get; set; }
		/// <summary>
		/// Only writes the address through EngineHost.Log, whereas Unity hands it to the system to
		/// open.
		/// </summary>
		public static void OpenURL(string url) => EngineHost.Log("OpenURL: " + url);
		/// <summary>
		/// Runs OnApplicationQuit and saves PlayerPrefs through EngineHost.Quit but leaves the
		/// process running, whereas Unity's player shuts down.
		/// </summary>
		public static void Quit() { EngineHost.QuitRequested = true; EngineHost.Quit(); }
		internal static void Reset() => platform = RuntimePlatform.Android;
	}

	public static class SleepTimeout { public const int NeverSleep = -1; }

	public static class Screen
	{
		/// <summary>
		/// Width and height are settable numbers here, starting at 1280 by 720. In Unity they are
		/// read-only and report the real screen or window.
		/// </summary>
		public static int width { get; set; } = 1280;
		public static int height { get; set; } = 720;
		public static int sleepTimeout { get; set; }
		internal static void Reset() { width = 1280; height = 720; }
	}

	// Kept as "key<TAB>type<TAB>value" lines in playerprefs.txt under $UNITY_PLAYERPREFS_DIR (else ./.prefs).
	public static class PlayerPrefs
	{
		static Dictionary<string, object> data;
		internal static string Folder => Environment.GetEnvironmentVariable("UNITY_PLAYERPREFS_DIR") is string d && d != "" ? d : Path.Combine(Directory.GetCurrentDirectory(), ".prefs");
		static string FilePath => Path.Combine(Folder, "playerprefs.txt");
		static Dictionary<string, object> Data
		{
			get
			{
				if (data != null) return data;
				data = new Dictionary<string, object>();
				if (File.Exists(FilePath))
					foreach (string line in File.ReadAllLines(FilePath))
					{
						string[] p = line.Split('\t', 3);
						if (p.Length < 3) continue;
						string v = Uri.UnescapeDataString(p[2]);
						data[Uri.UnescapeDataString(p[0])] = p[1] == "i" ? int.Parse(v, CultureInfo.InvariantCulture) : p[1] == "f" ? float.Parse(v, CultureInfo.InvariantCulture) : (object)v;
					}
				return data;
			}
		}
		internal static void Forget() => data = null;
		public static void SetInt(string key, int value) => Data[key] = value;
		public static void SetFloat(string key, float value) => Data[key] = value;
		public static int GetInt(string key, int defaultValue = 0) => Data.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
		public static float GetFloat(string key, float defaultValue = 0f) => Data.TryGetValue(key, out object v) && v is float f ? f : defaultValue;
		public static bool HasKey(string key) => Data.ContainsKey(key);
		public static void Save()
		{
			if (data == null) return;
			Directory.CreateDirectory(Folder);
			var lines = new List<string>();
			foreach (var kv in data)
			{
				string t = kv.Value is int ? "i" : kv.Value is float ? "f" : "s";
				string v = kv.Value is float f ? f.ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(kv.Value, CultureInfo.InvariantCulture);
				lines.Add(Uri.EscapeDataString(kv.Key) + "\t" + t + "\t" + Uri.EscapeDataString(v));
			}
			File.WriteAllLines(FilePath, lines);
		}
	}

	// Layer names ship with the project in ProjectSettings/Layers.txt (line index = layer number), copied next to the assemblies.
	public struct LayerMask
	{
		static string[] names;
		public int value { get; set; }
		public static implicit operator int(LayerMask m) => m.value;
		public static implicit operator LayerMask(int v) => new LayerMask { value = v };
		static string[] Names
		{
			get
			{
				if (names != null) return names;
				string p = Path.Combine(AppContext.BaseDirectory, "Layers.txt");
				names = new string[32];
				if (File.Exists(p)) { string[] l = File.ReadAllLines(p); for (int i = 0; i < l.Length && i < 32; i++) names[i] = l[i].Trim(); }
				return names;
			}
		}
		/// <summary>
		/// Names come only from Layers.txt, so without that file every name, Default included,
		/// gives -1, whereas Unity always maps its built-in layers such as Default to 0.
		/// </summary>
		public static int NameToLayer(string layerName) { for (int i = 0; i < 32; i++) if (!string.IsNullOrEmpty(Names[i]) && Names[i] == layerName) return i; return -1; }
	}
}
