// The host's side of the engine stand-in: the device settings and what the phone does (screen, touches,
// keys, pause). example/ and the tests drive the player through it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class Host
	{
		static string Setting(string name, string fallback) { string v = Environment.GetEnvironmentVariable(name); return string.IsNullOrEmpty(v) ? fallback : v; }
		/// <summary>OBDEMEX_DATA: the device's data folder (prefs, files, downloads).</summary>
		public static string DataFolder { get { return Path.GetFullPath(Setting("OBDEMEX_DATA", "device")); } }
		/// <summary>OBDEMEX_PERMISSIONS=denied: the user refuses the app's permissions.</summary>
		public static bool PermissionsGranted { get { return Setting("OBDEMEX_PERMISSIONS", "granted") != "denied"; } }
		/// <summary>OBDEMEX_ONLINE=0: the device starts with no connectivity; the device stand-in changes it.</summary>
		public static volatile bool Online = Setting("OBDEMEX_ONLINE", "1") != "0";
		internal static bool quitRequested;
		static readonly List<KeyValuePair<AsyncOperation, Action>> later = new List<KeyValuePair<AsyncOperation, Action>>();

		/// <summary>Runs an async operation's work at the start of a later frame, once it may activate.</summary>
		internal static void Later(AsyncOperation op, Action work) { later.Add(new KeyValuePair<AsyncOperation, Action>(op, work)); }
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
	
		#region the player
		public const float FrameTime = 1f / 30;
		static bool paused;

		/// <summary>Starts the player on scene 0 of the build settings.</summary>
		public static void Boot() { SceneManager.LoadScene(0); }

		/// <summary>One frame; touches and keys fed for it last that frame.</summary>
		public static void Step()
		{
			if (paused) { System.Threading.Thread.Sleep((int)(FrameTime * 1000)); return; }
			Player.Frame();
			Input._touches = new Touch[0];
			Input.keysDown.Clear();
		}

		/// <summary>Runs frames in real time for the given seconds.</summary>
		public static void Run(float seconds)
		{
			DateTime end = DateTime.UtcNow.AddSeconds(seconds);
			while (DateTime.UtcNow < end)
			{
				DateTime next = DateTime.UtcNow.AddSeconds(FrameTime);
				Step();
				TimeSpan rest = next - DateTime.UtcNow;
				if (rest > TimeSpan.Zero) System.Threading.Thread.Sleep(rest);
			}
		}

		/// <summary>Runs frames until the condition holds or the time is up; true when it held.</summary>
		public static bool RunUntil(Func<bool> condition, float seconds)
		{
			DateTime end = DateTime.UtcNow.AddSeconds(seconds);
			while (!condition())
			{
				if (DateTime.UtcNow > end) return false;
				Run(FrameTime);
			}
			return true;
		}

		/// <summary>For tests: ends the running app as if the process stopped, so the next Boot starts afresh.</summary>
		public static void Reset()
		{
			foreach (GameObject g in Player.objects.ToList()) if (g && g.transform.parent == null) Player.DestroyNow(g);
			Player.Clear();
			SceneManager.Clear();
			later.Clear();
			paused = false;
			Input._touches = new Touch[0];
			Input.keysDown.Clear();
			Input.deviceOrientation = DeviceOrientation.Portrait;
			Screen.orientation = ScreenOrientation.Portrait;
			PlayerPrefs.Reload();
			Debug.logger.filterLogType = LogType.Log;
		}

		public static void Pause() { if (paused) return; Player.Broadcast("OnApplicationPause", true); paused = true; }
		public static void Resume() { if (!paused) return; paused = false; Player.Broadcast("OnApplicationPause", false); }
		public static bool Paused { get { return paused; } }
		#endregion

		#region looking at the screen
		/// <summary>The active hierarchy: one line per object, with texts, images and inactive children marked; then the GUI.</summary>
		public static string Look()
		{
			StringBuilder b = new StringBuilder();
			foreach (GameObject g in Player.objects.Where(o => o && o.transform.parent == null && !Player.IsPrefab(o) && o.activeSelf).ToList())
				Describe(g.transform, 0, b);
			foreach (string l in GuiPass()) b.AppendLine("[gui] " + l);
			return b.ToString();
		}

		/// <summary>One OnGUI pass; the lines it drew.</summary>
		static List<string> GuiPass()
		{
			List<string> lines = GUI.lines = new List<string>();
			Player.Broadcast("OnGUI");
			GUI.lines = null;
			return lines;
		}

		static void Describe(Transform t, int depth, StringBuilder b)
		{
			b.Append(new string(' ', depth * 2)).Append(t.name);
			if (!t.gameObject.activeSelf) { b.AppendLine(" (inactive)"); return; }
			foreach (Component c in t.gameObject.components)
			{
				if (c is UI.Text) b.Append(" \"").Append(((UI.Text)c).text).Append('"');
				else if (c is UI.Button) b.Append(" [button]");
				else if (c is UI.Slider) b.Append(" [slider ").Append(((UI.Slider)c).value.ToString("0.00")).Append(']');
				else if (c is UI.RawImage) b.Append(((UI.RawImage)c).texture == null ? " [image]" : " [image " + ((UI.RawImage)c).texture.width + "x" + ((UI.RawImage)c).texture.height + "]");
				else if (c is UI.Image) b.Append(((UI.Image)c).fillAmount < 1 ? " [image " + (int)(((UI.Image)c).fillAmount * 100) + "%]" : " [image]");
			}
			CanvasGroup group = t.gameObject.GetComponent<CanvasGroup>();
			if (group != null && group.alpha < 0.01f) { b.AppendLine(" (transparent)"); return; }
			b.AppendLine();
			foreach (Transform child in t.children.ToList()) Describe(child, depth + 1, b);
		}

		/// <summary>Puts a component, by its type name, on a new GameObject, as a developer would in the editor.</summary>
		public static Component Add(string typeName)
		{
			Type t = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes()).FirstOrDefault(x => typeof(Component).IsAssignableFrom(x) && (x.Name == typeName || x.FullName == typeName));
			return t == null ? null : new GameObject(t.Name).AddComponent(t);
		}

		/// <summary>
		/// What the editor's inspector shows of an object: its pose, then each component's public
		/// fields and properties, its static ones included.
		/// </summary>
		public static string Inspect(GameObject g)
		{
			StringBuilder b = new StringBuilder();
			b.AppendLine(g.name + " position " + g.transform.position + " rotation " + g.transform.eulerAngles + " scale " + g.transform.localScale);
			foreach (Component c in g.components.Where(c => !(c is Transform)))
			{
				b.AppendLine("  " + c.GetType().Name);
				foreach (System.Reflection.MemberInfo m in c.GetType().GetMembers(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static))
				{
					if (m.DeclaringType.Namespace != null && m.DeclaringType.Namespace.StartsWith("UnityEngine")) continue;
					System.Reflection.FieldInfo f = m as System.Reflection.FieldInfo;
					System.Reflection.PropertyInfo p = m as System.Reflection.PropertyInfo;
					if (f == null && (p == null || !p.CanRead || p.GetIndexParameters().Length > 0)) continue;
					object v;
					try { v = f != null ? f.GetValue(f.IsStatic ? null : c) : p.GetValue(c); }
					catch (Exception) { continue; }
					b.AppendLine("    " + m.Name + " = " + v);
				}
			}
			return b.ToString();
		}

		/// <summary>
		/// Sets a public field of one of an object's components, as the editor's inspector does: a
		/// number or text, or the object at a path for an object, component or array field.
		/// </summary>
		public static bool Set(GameObject g, string field, string value)
		{
			foreach (Component c in g.components)
			{
				System.Reflection.FieldInfo f = c.GetType().GetField(field);
				if (f == null) continue;
				Type t = f.FieldType.IsArray ? f.FieldType.GetElementType() : f.FieldType;
				object v;
				if (typeof(Object).IsAssignableFrom(t))
				{
					GameObject o = Find(value);
					v = o == null ? null : t == typeof(GameObject) ? o : o.GetComponent(t);
				}
				else v = Convert.ChangeType(value, t, System.Globalization.CultureInfo.InvariantCulture);
				if (f.FieldType.IsArray) { Array a = Array.CreateInstance(t, 1); a.SetValue(v, 0); v = a; }
				f.SetValue(c, v);
				return true;
			}
			return false;
		}

		/// <summary>A slow stretch: frames run at ten a second for the given seconds.</summary>
		public static void Slow(float seconds)
		{
			DateTime end = DateTime.UtcNow.AddSeconds(seconds);
			while (DateTime.UtcNow < end)
			{
				Step();
				System.Threading.Thread.Sleep(100);
			}
		}

		/// <summary>Presses the GUI button with that id ("button#N", as the screen shows it) in the next GUI pass.</summary>
		public static void PressGui(string id) { GUI.pressed = id; GuiPass(); }

		/// <summary>An active object by path from a root ("Canvas/Login/Button") or by name.</summary>
		public static GameObject Find(string path)
		{
			int hash = path.LastIndexOf('#');
			int n;
			if (hash > 0 && int.TryParse(path.Substring(hash + 1), out n))
				return Player.objects.Where(o => o && o.activeInHierarchy && !Player.IsPrefab(o) && (o.name == path.Substring(0, hash) || PathOf(o.transform).EndsWith("/" + path.Substring(0, hash)))).Skip(n - 1).FirstOrDefault();
			GameObject g = Player.Find(path);
			if (g != null) return g;
			return Player.objects.Where(o => o && o.activeInHierarchy && !Player.IsPrefab(o)).FirstOrDefault(o => PathOf(o.transform).EndsWith("/" + path) || PathOf(o.transform) == path);
		}
		static string PathOf(Transform t) { return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name; }
		#endregion

		#region input
		static void Pointer<T>(GameObject target, PointerEventData e, Action<T, PointerEventData> call) where T : class
		{
			for (Transform t = target.transform; t != null; t = t.parent)
			{
				List<T> handlers = t.gameObject.components.Where(c => c is T && c is Behaviour && ((Behaviour)c).isActiveAndEnabled).Cast<T>().ToList();
				if (handlers.Count == 0) continue;
				foreach (T h in handlers) call(h, e);
				return;
			}
		}

		/// <summary>A pointer click on an object: down, up and click, each to the nearest handler up the hierarchy.</summary>
		public static bool Click(string path) { return Click(Find(path)); }
		public static bool Click(GameObject g)
		{
			if (g == null) return false;
			PointerEventData e = new PointerEventData { pointerCurrentRaycast = g, pointerPress = g, clickTime = Time.unscaledTime };
			Pointer<IPointerDownHandler>(g, e, (h, d) => h.OnPointerDown(d));
			Pointer<IPointerUpHandler>(g, e, (h, d) => h.OnPointerUp(d));
			Pointer<IPointerClickHandler>(g, e, (h, d) => h.OnPointerClick(d));
			return true;
		}

		/// <summary>
		/// The object under a touch: the last drawn (later roots and later children draw on top) active
		/// object that takes drags, outside faded canvas groups. Nothing is laid out, so every such
		/// object covers the screen.
		/// </summary>
		static GameObject TouchTarget()
		{
			GameObject hit = null;
			foreach (GameObject root in Player.objects.Where(o => o && o.transform.parent == null && !Player.IsPrefab(o)).ToList())
				Visit(root.transform, ref hit);
			return hit;
		}
		static void Visit(Transform t, ref GameObject hit)
		{
			CanvasGroup group = t.gameObject.GetComponent<CanvasGroup>();
			if (!t.gameObject.activeSelf || (group != null && (group.alpha < 0.01f || !group.blocksRaycasts))) return;
			if (t.gameObject.components.Any(c => c is IDragHandler && ((Behaviour)c).isActiveAndEnabled)) hit = t.gameObject;
			foreach (Transform c in t.children.ToList()) Visit(c, ref hit);
		}

		/// <summary>
		/// Touches over several frames: each finger presses, moves and lifts. Input.touches holds them,
		/// and the object under them gets each finger's pointer and drag events, as the EventSystem sends them.
		/// </summary>
		static void Touches(Vector2[] from, Vector2[] to, int frames)
		{
			Vector2[] last = from;
			GameObject target = TouchTarget();
			for (int f = 0; f <= frames + 1; f++)
			{
				TouchPhase phase = f == 0 ? TouchPhase.Began : f > frames ? TouchPhase.Ended : TouchPhase.Moved;
				float k = Math.Min(f, frames) / (float)Math.Max(frames, 1);
				Touch[] ts = new Touch[from.Length];
				for (int i = 0; i < from.Length; i++)
				{
					Vector2 p = Vector2.Lerp(from[i], to[i], k);
					ts[i] = new Touch { fingerId = i, position = p, deltaPosition = p - last[i], phase = phase, tapCount = 1 };
				}
				last = ts.Select(t => t.position).ToArray();
				Input._touches = phase == TouchPhase.Ended ? new Touch[0] : ts;
				foreach (Touch t in ts)
				{
					PointerEventData e = new PointerEventData { pointerId = t.fingerId, position = t.position, delta = t.deltaPosition, pressPosition = from[t.fingerId], pointerCurrentRaycast = target };
					if (target == null) continue;
					if (phase == TouchPhase.Began) Pointer<IPointerDownHandler>(target, e, (h, d) => h.OnPointerDown(d));
					else if (phase == TouchPhase.Moved)
					{
						if (f == 1) Pointer<IBeginDragHandler>(target, e, (h, d) => h.OnBeginDrag(d));
						Pointer<IDragHandler>(target, e, (h, d) => h.OnDrag(d));
					}
					else
					{
						if (frames > 0) Pointer<IEndDragHandler>(target, e, (h, d) => h.OnEndDrag(d));
						Pointer<IPointerUpHandler>(target, e, (h, d) => h.OnPointerUp(d));
					}
				}
				Player.Frame();
				System.Threading.Thread.Sleep((int)(FrameTime * 1000));
			}
			Input._touches = new Touch[0];
		}
		/// <summary>Presses on one object, drags frame by frame over another, and lets go there.</summary>
		public static void DragOnto(GameObject from, GameObject onto)
		{
			PointerEventData e = new PointerEventData { position = new Vector2(540, 200), pressPosition = new Vector2(540, 200), pointerPress = from, pointerCurrentRaycast = from };
			Pointer<IPointerDownHandler>(from, e, (h, d) => h.OnPointerDown(d));
			Step();
			Pointer<IBeginDragHandler>(from, e, (h, d) => h.OnBeginDrag(d));
			for (int i = 0; i < 20; i++)
			{
				e.delta = new Vector2(0, 40);
				e.position += e.delta;
				e.pointerCurrentRaycast = i < 10 ? from : onto;
				Pointer<IDragHandler>(from, e, (h, d) => h.OnDrag(d));
				Step();
			}
			Pointer<IEndDragHandler>(from, e, (h, d) => h.OnEndDrag(d));
			Pointer<IPointerUpHandler>(from, e, (h, d) => h.OnPointerUp(d));
		}

		/// <summary>Holds a finger on an object for the given seconds, then lifts it.</summary>
		public static void Hold(GameObject g, float seconds)
		{
			PointerEventData e = new PointerEventData { position = new Vector2(540, 960), pressPosition = new Vector2(540, 960), pointerPress = g, pointerCurrentRaycast = g };
			Input._touches = new[] { new Touch { position = e.position, phase = TouchPhase.Stationary } };
			Pointer<IPointerDownHandler>(g, e, (h, d) => h.OnPointerDown(d));
			Run(seconds);
			Input._touches = new Touch[0];
			Pointer<IPointerUpHandler>(g, e, (h, d) => h.OnPointerUp(d));
		}

		public static void Tap(float x, float y) { Touches(new[] { new Vector2(x, y) }, new[] { new Vector2(x, y) }, 0); }
		public static void Drag(float x1, float y1, float x2, float y2) { Touches(new[] { new Vector2(x1, y1) }, new[] { new Vector2(x2, y2) }, 10); }
		/// <summary>Two fingers about the screen's centre moving apart (positive) or together.</summary>
		public static void Pinch(float amount)
		{
			Vector2 c = new Vector2(Screen.width / 2, Screen.height / 2), d = new Vector2(100, 0), e = new Vector2(100 + amount / 2, 0);
			Touches(new[] { c - d, c + d }, new[] { c - e, c + e }, 10);
		}
		/// <summary>Two fingers moving together vertically.</summary>
		public static void TwoFinger(float dy)
		{
			Vector2 c = new Vector2(Screen.width / 2, Screen.height / 2), d = new Vector2(100, 0), up = new Vector2(0, dy);
			Touches(new[] { c - d, c + d }, new[] { c - d + up, c + d + up }, 10);
		}
		public static void Key(KeyCode key) { Input.keysDown.Add(key); Step(); }

		/// <summary>The device turns: the sensor reports it, and the screen follows when it auto-rotates.</summary>
		public static void Rotate(DeviceOrientation o)
		{
			Input.deviceOrientation = o;
			if (Screen.autoRotation && o >= DeviceOrientation.Portrait && o <= DeviceOrientation.LandscapeRight)
				Turn((ScreenOrientation)o);
		}
		#endregion
	}
}
