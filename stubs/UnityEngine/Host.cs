// The host's side of the engine stand-in: the device settings and what the phone does (screen, touches,
// keys, pause). example/ and the tests drive the player through it.
using System;
using System.IO;

namespace UnityEngine
{
	public static class Host
	{
		static string Setting(string name, string fallback) { string v = Environment.GetEnvironmentVariable(name); return string.IsNullOrEmpty(v) ? fallback : v; }
		/// <summary>OBDEMEX_DATA: the device's data folder (prefs, files, downloads).</summary>
		public static string DataFolder { get { return Path.GetFullPath(Setting("OBDEMEX_DATA", "device")); } }
		/// <summary>OBDEMEX_PERMISSIONS=denied: the user refuses the app's permissions.</summary>
		public static bool PermissionsGranted { get { return Setting("OBDEMEX_PERMISSIONS", "granted") != "denied"; } }
		/// <summary>OBDEMEX_ONLINE=0: the device has no connectivity.</summary>
		public static bool Online { get { return Setting("OBDEMEX_ONLINE", "1") != "0"; } }
		internal static bool quitRequested;
		static readonly System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<AsyncOperation, Action>> later = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<AsyncOperation, Action>>();

		/// <summary>Runs an async operation's work at the start of a later frame, once it may activate.</summary>
		internal static void Later(AsyncOperation op, Action work) { later.Add(new System.Collections.Generic.KeyValuePair<AsyncOperation, Action>(op, work)); }
		internal static void RunLater()
		{
			foreach (var p in later.ToArray())
				if (p.Key.allowSceneActivation) { later.Remove(p); p.Value(); }
		}

		/// <summary>The checkout's root: the folder that holds src/.</summary>
		public static string ProjectFolder
		{
			get
			{
				for (string d = AppContext.BaseDirectory; d != null; d = Path.GetDirectoryName(d))
					if (Directory.Exists(Path.Combine(d, "src", "Resources")) || File.Exists(Path.Combine(d, "src", "Obdemex.csproj"))) return d;
				return Directory.GetCurrentDirectory();
			}
		}

		/// <summary>A sub-folder of the device's data folder, made on first use.</summary>
		public static string Folder(string name)
		{
			string d = Path.Combine(DataFolder, name);
			Directory.CreateDirectory(d);
			return d;
		}

		/// <summary>Turns the screen: width and height swap between portrait and landscape.</summary>
		public static void Turn(ScreenOrientation o)
		{
			bool landscape = o == ScreenOrientation.LandscapeLeft || o == ScreenOrientation.LandscapeRight;
			int small = Math.Min(Screen.w, Screen.h), big = Math.Max(Screen.w, Screen.h);
			Screen.w = landscape ? big : small;
			Screen.h = landscape ? small : big;
			Screen.actual = o;
		}
	}
}
