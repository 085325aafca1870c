// Stand-in for UnityEngine's application services: Application, Time, Screen, Input, Debug, PlayerPrefs,
// Resources, the coroutine yield instructions and the serialization attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXEditor = 0, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxEditor = 16 }
	public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5, Landscape = 3 }
	public enum DeviceOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, FaceUp, FaceDown }
	public enum LogType { Error, Assert, Warning, Log, Exception }
	[Flags] public enum UserAuthorization { WebCam = 1, Microphone = 2 }
	public enum KeyCode { None = 0, Escape = 27 }
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public static class Application
	{
		/// <summary>
		/// Fixed to Android here, unlike Unity, which reports the platform the player actually runs
		/// on.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static bool isEditor { get { return false; } }
		public static bool isPlaying { get { return true; } }
		public static bool isMobilePlatform { get { return true; } }
		public static string persistentDataPath { get { return Host.Folder("files"); } }
		/// <summary>A URL, as on Android, where streaming assets are read through WWW.</summary>
		public static string streamingAssetsPath { get { return "file://" + Path.Combine(Host.ProjectFolder, "src", "StreamingAssets"); } }
		/// <summary>
		/// Only prints the URL; Unity hands it to the system to open.
		/// </summary>
		public static void OpenURL(string url) { Console.WriteLine("[OpenURL] " + url); }
		/// <summary>
		/// Only sets the host's flag and prints; Unity ends the player.
		/// </summary>
		public static void Quit() { Host.quitRequested = true; Console.WriteLine("[Application] Quit"); }
		public static AsyncOperation RequestUserAuthorization(UserAuthorization mode) { AsyncOperation op = new AsyncOperation(); op.Complete(); return op; }
		public static bool HasUserAuthorization(UserAuthorization mode) { return Host.PermissionsGranted; }
	}

	public static class Time
	{
		static readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
		static float last;
		public static float timeScale { get; set; } = 1;
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static int frameCount { get; private set; }
		public static float realtimeSinceStartup { get { return (float)clock.Elapsed.TotalSeconds; } }
		internal static void Advance()
		{
			float now = realtimeSinceStartup;
			unscaledDeltaTime = Math.Min(now - last, 1f / 3);
			last = now;
			unscaledTime += unscaledDeltaTime;
			deltaTime = unscaledDeltaTime * timeScale;
			time += deltaTime;
			frameCount++;
		}
	}

	public struct Resolution
	{
		public int width, height, refreshRate;
		public override string ToString() { return width + " x " + height; }
	}

	public static class Screen
	{
		internal static int w = 1080, h = 1920;
		static ScreenOrientation _orientation = ScreenOrientation.Portrait;
		/// <summary>
		/// Setting a fixed orientation turns the screen; AutoRotation follows the device, and then the
		/// screen's actual orientation is read back.
		/// </summary>
		public static ScreenOrientation orientation
		{
			get { return autoRotation ? actual : _orientation; }
			set { _orientation = value; if (value != ScreenOrientation.AutoRotation) Host.Turn(value); else Host.Rotate(Input.deviceOrientation); }
		}
		internal static bool autoRotation { get { return _orientation == ScreenOrientation.AutoRotation; } }
		internal static ScreenOrientation actual = ScreenOrientation.Portrait;
		public static int width { get { return w; } }
		public static int height { get { return h; } }
		/// <summary>
		/// Only stored here; in Unity setting it changes when the device screen dims.
		/// </summary>
		public static int sleepTimeout { get; set; }
		/// <summary>
		/// Size and refresh rate are fixed here; Unity reports the display's actual mode.
		/// </summary>
		public static Resolution currentResolution { get { return new Resolution { width = w, height = h, refreshRate = 60 }; } }
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
	}

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public TouchPhase phase { get; set; }
		public int tapCount { get; set; }
	}

	public static class Input
	{
		internal static Touch[] _touches = new Touch[0];
		internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
		public static DeviceOrientation deviceOrientation { get; internal set; } = DeviceOrientation.Portrait;
		public static Touch[] touches { get { return _touches.ToArray(); } }
		public static Touch GetTouch(int index) { return _touches[index]; }
		public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
	}

	public interface ILogger { LogType filterLogType { get; set; } }
	public static class Debug
	{
		class Logger : ILogger { public LogType filterLogType { get; set; } = LogType.Log; }
		public static ILogger logger { get; } = new Logger();
		public static bool isDebugBuild { get { return true; } }
		static void Write(LogType type, object message)
		{
			if (type > logger.filterLogType && type != LogType.Exception) return;
			Console.WriteLine("[" + type + "] " + message);
		}
		public static void Log(object message) { Write(LogType.Log, message); }
		public static void Log(object message, Object context) { Write(LogType.Log, message); }
		public static void LogWarning(object message) { Write(LogType.Warning, message); }
		public static void LogError(object message) { Write(LogType.Error, message); }
		public static void LogError(object message, Object context) { Write(LogType.Error, message); }
		public static void LogException(Exception e) { Write(LogType.Exception, e); }
		public static void LogException(Exception e, Object context) { Write(LogType.Exception, e); }
	}

	/// <summary>Kept as JSON in the device's data folder.</summary>
	public static class PlayerPrefs
	{
		static Dictionary<string, object> values;
		static string File { get { return Path.Combine(Host.Folder("prefs"), "playerprefs.json"); } }
		static Dictionary<string, object> Values
		{
			get
			{
				if (values == null)
					values = System.IO.File.Exists(File) ? Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(System.IO.File.ReadAllText(File)) : new Dictionary<string, object>();
				return values;
			}
		}
		internal static void Reload() { values = null; }
		/// <summary>
		/// Values convert across types here (a stored 2.5 read by GetInt gives 2, as Convert rounds
		/// half to even), whereas Unity returns the default when the stored type differs.
		/// </summary>
		static T Get<T>(string key, T fallback) { object v; return Values.TryGetValue(key, out v) && v != null ? (T)Convert.ChangeType(v, typeof(T)) : fallback; }
		/// <summary>
		/// Every set writes the file at once, while Unity keeps changes in memory until Save or
		/// quit.
		/// </summary>
		static void Set(string key, object value) { Values[key] = value; Save(); }
		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static int GetInt(string key) { return Get(key, 0); }
		public static int GetInt(string key, int defaultValue) { return Get(key, defaultValue); }
		public static float GetFloat(string key) { return Get(key, 0f); }
		public static float GetFloat(string key, float defaultValue) { return Get(key, defaultValue); }
		public static string GetString(string key) { return Get(key, ""); }
		public static string GetString(string key, string defaultValue) { return Get(key, defaultValue); }
		public static void SetInt(string key, int value) { Set(key, value); }
		public static void SetFloat(string key, float value) { Set(key, value); }
		public static void SetString(string key, string value) { Set(key, value); }
		public static void Save() { System.IO.File.WriteAllText(File, Newtonsoft.Json.JsonConvert.SerializeObject(Values)); }
	}

	public class TextAsset : Object
	{
		public byte[] bytes { get; internal set; }
		public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }
	}

	/// <summary>Loads from src/Resources: text files as TextAsset, images as Texture2D, shaders as Shader.</summary>
	public static class Resources
	{
		static Object LoadFile(string file, Type type)
		{
			string name = Path.GetFileNameWithoutExtension(file);
			string ext = Path.GetExtension(file).ToLowerInvariant();
			if (ext == ".shader" || type == typeof(Shader)) return new Shader { name = name };
			if (ext == ".png" || ext == ".jpg" || type == typeof(Texture2D) || type == typeof(Texture))
			{
				Texture2D t = new Texture2D(2, 2) { name = name };
				t.LoadImage(File.ReadAllBytes(file));
				return t;
			}
			return new TextAsset { name = name, bytes = File.ReadAllBytes(file) };
		}
		static IEnumerable<string> Files(string dir, string name)
		{
			if (!Directory.Exists(dir)) return new string[0];
			return Directory.GetFiles(dir).Where(f => !f.EndsWith(".meta") && (name == null || Path.GetFileNameWithoutExtension(f) == name)).OrderBy(f => f, StringComparer.Ordinal);
		}
		static string Root { get { return Path.Combine(Host.ProjectFolder, "src", "Resources"); } }
		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static Object Load(string path, Type type)
		{
			string file = Files(Path.Combine(Root, Path.GetDirectoryName(path)), Path.GetFileName(path)).FirstOrDefault();
			return file == null ? null : LoadFile(file, type);
		}
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
		public static T[] LoadAll<T>(string path) where T : Object { return Files(Path.Combine(Root, path), null).Select(f => LoadFile(f, typeof(T))).OfType<T>().ToArray(); }
	}

	public class YieldInstruction { }
	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object current;
		internal bool done;
		internal int frame;
		internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; stack.Push(routine); }
	}
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		internal float until;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public void Reset() { }
	}
	public class AsyncOperation : YieldInstruction
	{
		bool _done;
		public bool isDone { get { return _done; } }
		/// <summary>
		/// Stays at 0.9 until completion here; Unity reports loading progress rising from 0.
		/// </summary>
		public float progress { get { return _done ? 1 : 0.9f; } }
		public bool allowSceneActivation { get; set; } = true;
		internal void Complete() { _done = true; }
	}

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)] public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)] public sealed class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)] public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public sealed class SpaceAttribute : Attribute { public SpaceAttribute() { } public SpaceAttribute(float height) { } }
	[AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
	[AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public sealed class CreateAssetMenuAttribute : Attribute { public string fileName { get; set; } public string menuName { get; set; } public int order { get; set; } }
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		internal readonly Type[] types;
		public RequireComponent(Type requiredComponent) { types = new[] { requiredComponent }; }
		public RequireComponent(Type requiredComponent, Type requiredComponent2) { types = new[] { requiredComponent, requiredComponent2 }; }
	}
}

namespace UnityEngine.Serialization
{
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public sealed class FormerlySerializedAsAttribute : Attribute { public FormerlySerializedAsAttribute(string oldName) { } }
}
namespace UnityEngine.Assertions { internal static class AssertionsNamespace { } }
namespace UnityEngine.Video { internal static class VideoNamespace { } }
namespace UnityEngine.Networking { internal static class NetworkingNamespace { } }
