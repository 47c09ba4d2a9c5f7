// Stand-in for Unity's static services: Application, Screen, Time, Resources, PlayerPrefs, Debug,
// Input, SystemInfo, Mathf and Random. Folders and the development-build flag are set by the host.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXEditor, OSXPlayer, WindowsPlayer, WindowsEditor, IPhonePlayer, Android, LinuxPlayer }
	public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation, Landscape = LandscapeLeft }

	public static class Application
	{
		static string dataFolder = Path.Combine(Directory.GetCurrentDirectory(), "data");
		/// <summary>The data folder that the host sets: persistent, cache and streaming folders lie under it.</summary>
		public static string DataFolder
		{
			get { return dataFolder; }
			set { dataFolder = value; PlayerPrefs.Reload(); }
		}
		static string Folder(string name) { string p = Path.Combine(dataFolder, name); Directory.CreateDirectory(p); return p; }

#if UNITY_ANDROID
		public static RuntimePlatform platform = RuntimePlatform.Android;
#else
		public static RuntimePlatform platform = RuntimePlatform.Android;
#endif
		// As on the phone, four folders deep, so that "../../../../DCIM" stays inside the data folder.
		public static string persistentDataPath { get { return Folder("Android/data/jp.co.torteza.sephi/files"); } }
		public static string temporaryCachePath { get { return Folder("cache"); } }
		public static string streamingAssetsPath { get { return Folder("StreamingAssets"); } }
		public static string dataPath { get { return Folder("app"); } }
		public static string unityVersion { get { return "5.0.0f4"; } }
		public static int targetFrameRate = -1;
		public static bool isPlaying { get { return true; } }
		public static bool isQuit { get; private set; }

		public static void LoadLevel(string name) { Engine.LoadScene(name, false); }
		public static AsyncOperation LoadLevelAdditiveAsync(string name)
		{
			AsyncOperation op = new AsyncOperation();
			Engine.Later(0f, () => { Engine.LoadScene(name, true); op.isDone = true; });
			return op;
		}
		public static void OpenURL(string url) { Console.WriteLine("[device] OpenURL(" + url + ")"); }
		public static void Quit() { isQuit = true; Console.WriteLine("[device] Application.Quit()"); }
		public static void CaptureScreenshot(string file)
		{
			string path = Path.GetFullPath(Path.IsPathRooted(file) ? file : Path.Combine(persistentDataPath, file));
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllBytes(path, Texture2D.BlankPng);
			Console.WriteLine("[device] CaptureScreenshot(" + file + ")");
		}
	}

	public static class Screen
	{
		public static int width = 640;
		public static int height = 1136;
		public static bool fullScreen;
		public static ScreenOrientation orientation = ScreenOrientation.Portrait;
	}

	public static class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static float realtimeSinceStartup { get { return Engine.Now; } }
	}

	public static class Resources
	{
		/// <summary>The folder of data files that the game loads by path (beside the program).</summary>
		public static string Folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources");

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static Object Load(string path, Type type)
		{
			Func<GameObject> build;
			if ((type == typeof(Object) || type == typeof(GameObject)) && Engine.Prefabs.TryGetValue(path, out build))
			{
				// The builder makes the prefab under an inactive root, so nothing wakes; as a prefab it stays asleep.
				return Engine.AsPrefab(build());
			}
			string dir = Path.Combine(Folder, Path.GetDirectoryName(path) ?? "");
			if (!Directory.Exists(dir)) return null;
			string file = Directory.GetFiles(dir, Path.GetFileName(path) + ".*").FirstOrDefault();
			if (file == null) return null;
			byte[] bytes = File.ReadAllBytes(file);
			Object asset;
			if (type == typeof(Texture2D) || type == typeof(Texture) || file.EndsWith(".png") || file.EndsWith(".jpg"))
			{
				Texture2D t = new Texture2D(2, 2);
				t.LoadImage(bytes);
				asset = t;
			}
			else if (type == typeof(AudioClip)) asset = new AudioClip();
			else asset = new TextAsset(bytes);
			asset.name = Path.GetFileNameWithoutExtension(file);
			return type.IsInstanceOfType(asset) ? asset : null;
		}
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true }; }
		public static void UnloadAsset(Object o) { }
	}

	public class TextAsset : Object
	{
		readonly byte[] data;
		public TextAsset(byte[] data) { this.data = data; }
		public TextAsset() : this(new byte[0]) { }
		public string text { get { return System.Text.Encoding.UTF8.GetString(data); } }
		public byte[] bytes { get { return data; } }
	}

	/// <summary>Kept in one file under the data folder, written by Save.</summary>
	public static class PlayerPrefs
	{
		static Dictionary<string, object> values;
		static string FilePath { get { return Path.Combine(Application.DataFolder, "PlayerPrefs.json"); } }
		static Dictionary<string, object> Values
		{
			get
			{
				if (values == null)
					values = File.Exists(FilePath) ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath)) : new Dictionary<string, object>();
				return values;
			}
		}
		internal static void Reload() { values = null; }

		public static void SetInt(string key, int value) { Values[key] = (long)value; }
		public static void SetFloat(string key, float value) { Values[key] = (double)value; }
		public static void SetString(string key, string value) { Values[key] = value; }
		public static int GetInt(string key, int def = 0) { object v; return Values.TryGetValue(key, out v) && v is long ? (int)(long)v : def; }
		public static float GetFloat(string key, float def = 0f) { object v; return Values.TryGetValue(key, out v) && v is double ? (float)(double)v : def; }
		public static string GetString(string key, string def = "") { object v; return Values.TryGetValue(key, out v) && v is string ? (string)v : def; }
		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static void DeleteAll() { Values.Clear(); }
		public static void Save()
		{
			Directory.CreateDirectory(Application.DataFolder);
			File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values, Formatting.Indented));
		}
	}

	public static class Debug
	{
		/// <summary>Unity's development-build flag; the host sets it.</summary>
		public static bool isDebugBuild;
		public static void Log(object message) { Console.WriteLine(message); }
		public static void LogError(object message) { Console.WriteLine("error: " + message); }
		public static void LogException(Exception e) { Console.WriteLine("exception: " + e); }
	}

	public enum KeyCode { None, Escape = 27, Return = 13, Space = 32 }

	public static class Input
	{
		static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
		/// <summary>The host presses a key for the next frame.</summary>
		public static void Press(KeyCode key) { down.Add(key); }
		internal static void EndFrame() { down.Clear(); }
		public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
	}

	public static class SystemInfo
	{
		public static string deviceModel { get { return "stand-in device"; } }
		public static int systemMemorySize { get { return 2048; } }
	}

	public static class Mathf
	{
		public const float Rad2Deg = 57.29578f;
		public static float Max(float a, float b) { return Math.Max(a, b); }
		public static int Max(int a, int b) { return Math.Max(a, b); }
		public static float Min(float a, float b) { return Math.Min(a, b); }
		public static int Min(int a, int b) { return Math.Min(a, b); }
		public static float Abs(float a) { return Math.Abs(a); }
		public static int Abs(int a) { return Math.Abs(a); }
		public static float Clamp(float v, float min, float max) { return v < min ? min : v > max ? max : v; }
		public static int Clamp(int v, int min, int max) { return v < min ? min : v > max ? max : v; }
		public static float Clamp01(float v) { return Clamp(v, 0f, 1f); }
		public static float Atan2(float y, float x) { return (float)Math.Atan2(y, x); }
		public static int RoundToInt(float x) { return (int)Math.Round(x, MidpointRounding.ToEven); }
	}

	public static class Random
	{
		static readonly System.Random random = new System.Random();
		public static int Range(int min, int max) { return max <= min ? min : random.Next(min, max); }
		public static float Range(float min, float max) { return min + (float)random.NextDouble() * (max - min); }
	}
}
