// Stand-in for UnityEngine.SceneManagement: scenes are built by registered C# builders (src/Scenes),
// loaded Single or Additive, sync or async, and unloaded.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public struct Scene
	{
		internal int handle;
		public string name { get; internal set; }
		public int buildIndex { get; internal set; }
		public bool isLoaded { get { int h = handle; return h != 0 && SceneManager.loaded.Any(s => s.handle == h); } }
		public bool IsValid() { return handle != 0; }
		public GameObject[] GetRootGameObjects() { Scene me = this; return Player.objects.Where(g => g && g.transform.parent == null && g._scene.handle == me.handle && !Player.IsPrefab(g)).ToArray(); }
		public static bool operator ==(Scene a, Scene b) { return a.handle == b.handle; }
		public static bool operator !=(Scene a, Scene b) { return a.handle != b.handle; }
		public override bool Equals(object o) { return o is Scene && ((Scene)o).handle == handle; }
		public override int GetHashCode() { return handle; }
	}

	public static class SceneManager
	{
		/// <summary>The build settings: scene names in build order, each with the code that builds it.</summary>
		static readonly List<KeyValuePair<string, Action>> build = new List<KeyValuePair<string, Action>>();
		internal static readonly List<Scene> loaded = new List<Scene>();
		static Scene active;
		static int nextHandle;
		public static event UnityEngine.Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;
		public static event UnityEngine.Events.UnityAction<Scene> sceneUnloaded;

		/// <summary>Adds a scene to the build settings (what Unity's build settings list holds).</summary>
		public static void AddToBuild(string name, Action builder) { build.RemoveAll(b => b.Key == name); build.Add(new KeyValuePair<string, Action>(name, builder)); }
		/// <summary>Marks a built object as a prefab asset: never woken or found, only cloned by Instantiate.</summary>
		public static T MarkAsPrefab<T>(T root) where T : Object
		{
			GameObject g = root is Component ? ((Component)(Object)root).gameObject : root as GameObject;
			Player.prefabs.Add(g);
			return root;
		}
		internal static void Clear() { loaded.Clear(); active = new Scene(); }
		public static Scene GetActiveScene() { return active; }
		public static Scene GetSceneByName(string name) { return loaded.FirstOrDefault(s => s.name == name); }

		static int Index(string name)
		{
			int i = build.FindIndex(b => b.Key == name || b.Key.EndsWith("/" + name));
			if (i < 0) throw new ArgumentException("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
			return i;
		}

		static void Load(int index, LoadSceneMode mode)
		{
			if (mode == LoadSceneMode.Single)
				foreach (Scene s in loaded.ToList()) Unload(s);
			// The name is the build key as given, so a key with a folder keeps its path, unlike
			// Unity, whose Scene.name is the bare scene name.
			Scene scene = new Scene { handle = ++nextHandle, name = build[index].Key, buildIndex = index };
			loaded.Add(scene);
			Scene previous = active;
			active = scene;
			Player.building++;
			// The builder runs at once inside LoadScene, unlike Unity, which finishes a LoadScene
			// in the next frame.
			try { build[index].Value(); }
			finally { Player.building--; }
			if (mode == LoadSceneMode.Additive && previous.IsValid()) active = previous;
			Player.WakeAll(scene.GetRootGameObjects());
			if (sceneLoaded != null) sceneLoaded(scene, mode);
		}

		static void Unload(Scene s)
		{
			foreach (GameObject g in Player.objects.Where(g => g && g.transform.parent == null && g._scene.handle == s.handle).ToList())
				if (!Player.kept.Contains(g)) Player.DestroyNow(g);
			loaded.Remove(s);
			if (active == s) active = loaded.LastOrDefault();
			if (sceneUnloaded != null) sceneUnloaded(s);
		}

		public static void LoadScene(int index) { Load(index, LoadSceneMode.Single); }
		public static void LoadScene(string name) { Load(Index(name), LoadSceneMode.Single); }
		public static void LoadScene(int index, LoadSceneMode mode) { Load(index, mode); }
		public static void LoadScene(string name, LoadSceneMode mode) { Load(Index(name), mode); }
		public static AsyncOperation LoadSceneAsync(string name) { return LoadSceneAsync(Index(name), LoadSceneMode.Single); }
		public static AsyncOperation LoadSceneAsync(string name, LoadSceneMode mode) { return LoadSceneAsync(Index(name), mode); }
		public static AsyncOperation LoadSceneAsync(int index, LoadSceneMode mode)
		{
			AsyncOperation op = new AsyncOperation();
			Host.Later(op, () => { Load(index, mode); op.Complete(); });
			return op;
		}
		public static bool UnloadScene(string name)
		{
			Scene s = GetSceneByName(name);
			if (!s.IsValid()) return false;
			Unload(s);
			return true;
		}
	}
}
