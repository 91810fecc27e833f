// Stand-in for the Unity engine's services: Debug, Time, Application, PlayerPrefs (kept in a file of the
// program's own), Resources (from a Resources/ folder beside the program, and templates the start registers),
// Texture2D (keeps the PNG bytes it is given and reads its size from them), ScriptableObjects from JSON files
// and silent AudioClips from WAV files.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Diagnostics;
using System.IO;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace UnityEngine
{
	public enum RuntimePlatform { LinuxPlayer, Android }
	public enum SystemLanguage { English, Japanese }
	public enum TextureFormat { RGBA32 = 4 }

	public static class Debug
	{
		private static readonly Regex sRichText = new Regex("</?color[^>]*>");
		private static void Print(string level, object message)
		{
			// Strips color tags and writes to standard output, while Unity's console renders the
			// rich text.
			Console.WriteLine(level + sRichText.Replace(message == null ? "Null" : message.ToString(), ""));
		}
		public static void Log(object message) { Print("", message); }
		public static void LogWarning(object message) { Print("WARNING ", message); }
		public static void LogError(object message) { Print("ERROR ", message); }
		public static void LogException(Exception e) { Print("EXCEPTION ", e); }
	}

	public static class Time
	{
		private static readonly Stopwatch sClock = Stopwatch.StartNew();
		private static float sTime, sDeltaTime;
		private static int sFrameCount;
		public static float realtimeSinceStartup { get { return (float)sClock.Elapsed.TotalSeconds; } }
		public static float time { get { return sTime; } }
		public static float deltaTime { get { return sDeltaTime; } }
		public static float fixedDeltaTime = 0.02f;
		public static int frameCount { get { return sFrameCount; } }
		internal static void NextFrame()
		{
			float now = realtimeSinceStartup;
			// Time.time and deltaTime here follow the wall clock, with no timeScale and no
			// maximumDeltaTime cap, unlike Unity's.
			sDeltaTime = sFrameCount == 0 ? 0 : now - sTime;
			sTime = now;
			sFrameCount++;
		}
	}

	public static class Application
	{
		public static int targetFrameRate = -1;
		public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
		public static SystemLanguage systemLanguage = (Environment.GetEnvironmentVariable("LANG") ?? "").StartsWith("ja") ? SystemLanguage.Japanese : SystemLanguage.English;
		public static void Quit() { PlayerLoop.sQuitRequested = true; }
	}

	public static class PlayerPrefs
	{
		private static Dictionary<string, string> sPrefs;
		/// <summary>The file that holds the program's preferences, beside the program.</summary>
		public static string path = Path.Combine(AppContext.BaseDirectory, AppDomain.CurrentDomain.FriendlyName + ".prefs.json");

		private static Dictionary<string, string> Prefs
		{
			get
			{
				if (sPrefs == null)
					sPrefs = File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) : new Dictionary<string, string>();
				return sPrefs;
			}
		}
		public static string GetString(string key, string defaultValue) { lock (typeof(PlayerPrefs)) { string v; return Prefs.TryGetValue(key, out v) ? v : defaultValue; } }
		public static string GetString(string key) { return GetString(key, ""); }
		public static void SetString(string key, string value) { lock (typeof(PlayerPrefs)) Prefs[key] = value; }
		public static int GetInt(string key, int defaultValue) { int v; return int.TryParse(GetString(key, null), out v) ? v : defaultValue; }
		public static int GetInt(string key) { return GetInt(key, 0); }
		public static void SetInt(string key, int value) { SetString(key, value.ToString()); }
		public static void Save() { lock (typeof(PlayerPrefs)) File.WriteAllText(path, JsonSerializer.Serialize(Prefs)); }
	}

	public class Texture : Object
	{
		protected int mWidth, mHeight;
		public int width { get { return mWidth; } }
		public int height { get { return mHeight; } }
	}

	public class Texture2D : Texture
	{
		private byte[] mPng;
		private TextureFormat mFormat;
		public TextureFormat format { get { return mFormat; } }

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			mWidth = width; mHeight = height; mFormat = format;
		}

		/// <summary>Takes PNG bytes: the size comes from the PNG header; false when they are not a PNG.</summary>
		public bool LoadImage(byte[] data)
		{
			// Only PNG is accepted here, whereas Unity also loads JPG. No pixels are decoded: the
			// size is read from the header, and EncodeToPNG returns a copy of the same bytes, or
			// null when nothing was loaded, instead of encoding pixels.
			if (data == null || data.Length < 24 || data[0] != 0x89 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
			mWidth = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
			mHeight = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
			mPng = (byte[])data.Clone();
			return true;
		}
		public byte[] EncodeToPNG() { return mPng == null ? null : (byte[])mPng.Clone(); }
	}

	public static class Resources
	{
		private static readonly Dictionary<string, Object> sRegistered = new Dictionary<string, Object>();
		/// <summary>The folder that Resources.Load reads, beside the program.</summary>
		public static string root = Path.Combine(AppContext.BaseDirectory, "Resources");

		/// <summary>Registers an object that Resources.Load returns for the path (a template that a scene would ship).</summary>
		public static void Register(string path, Object obj) { lock (sRegistered) sRegistered[path] = obj; }
		// A template is kept inactive, out of the scene, as a prefab is; its clones are active.
		internal static bool IsTemplate(Object obj) { lock (sRegistered) return sRegistered.ContainsValue(obj); }

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static Object Load(string path, Type type)
		{
			Object found;
			lock (sRegistered) if (sRegistered.TryGetValue(path, out found)) return type.IsInstanceOfType(found) ? found : null;
			string png = Path.Combine(root, path + ".png");
			if (File.Exists(png) && type.IsAssignableFrom(typeof(Texture2D)))
			{
				Texture2D tex = new Texture2D(2, 2);
				tex.name = Path.GetFileName(path);
				return tex.LoadImage(File.ReadAllBytes(png)) ? tex : null;
			}
			string json = Path.Combine(root, path + ".json");
			if (File.Exists(json))
			{
				Object asset = Asset(JsonDocument.Parse(File.ReadAllText(json)).RootElement);
				asset.name = Path.GetFileName(path);
				return type.IsInstanceOfType(asset) ? asset : null;
			}
			string wav = Path.Combine(root, path + ".wav");
			if (File.Exists(wav) && type.IsAssignableFrom(typeof(AudioClip)))
			{
				// The clip holds only a name and no samples, whereas Unity's carries the file's
				// audio.
				AudioClip clip = new AudioClip();
				clip.name = Path.GetFileName(path);
				return clip;
			}
			return null;
		}
		/// <summary>
		/// Does nothing here; Unity unloads unreferenced assets and returns an AsyncOperation.
		/// </summary>
		public static void UnloadUnusedAssets() { }

		// A ScriptableObject of the type that "$type" names, its fields filled as Unity's serializer would:
		// public fields and [SerializeField] ones, nested [Serializable] classes, arrays and lists.
		private static Object Asset(JsonElement json)
		{
			string name = json.GetProperty("$type").GetString();
			Type type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null);
			return (Object)Fill(Activator.CreateInstance(type, true), json);
		}

		private static object Fill(object target, JsonElement json)
		{
			for (Type t = target.GetType(); t != null && t != typeof(Object); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					JsonElement value;
					if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && json.TryGetProperty(f.Name, out value))
						f.SetValue(target, Value(value, f.FieldType));
				}
			}
			return target;
		}

		private static object Value(JsonElement json, Type type)
		{
			if (type.IsEnum) return json.ValueKind == JsonValueKind.String ? Enum.Parse(type, json.GetString()) : Enum.ToObject(type, json.GetInt32());
			if (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
			{
				Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
				IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
				foreach (JsonElement e in json.EnumerateArray()) list.Add(Value(e, element));
				if (!type.IsArray) return list;
				Array array = Array.CreateInstance(element, list.Count);
				list.CopyTo(array, 0);
				return array;
			}
			if (type.IsClass && type != typeof(string)) return Fill(Activator.CreateInstance(type, true), json);
			return JsonSerializer.Deserialize(json.GetRawText(), type);
		}
	}
}
