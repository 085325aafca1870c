// Stand-in for Unity's player loop: object registry, messages by name, coroutines, Invoke, Destroy at the
// end of the frame, and the frame clock. The host (example/, tests) drives it through Host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	/// <summary>
	/// Imitates Unity's player loop on one thread. Frame runs Start, Update, due Invoke calls,
	/// coroutines, LateUpdate, render and audio callbacks, end-of-frame coroutines and due
	/// destroys, in that order. Objects under a prefab, or created while building is above zero,
	/// are not woken until WakeAll reaches them.
	/// </summary>
	internal static class Player
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<KeyValuePair<Object, float>> toDestroy = new List<KeyValuePair<Object, float>>();
		static readonly List<Invocation> invocations = new List<Invocation>();
		static readonly HashSet<Component> awoken = new HashSet<Component>(), enabledCalled = new HashSet<Component>(), started = new HashSet<Component>();
		static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
		/// <summary>While above zero, new objects wait for the end of the build to be woken (scene and clone builds).</summary>
		internal static int building;
		internal static readonly HashSet<GameObject> prefabs = new HashSet<GameObject>();
		internal static readonly HashSet<GameObject> kept = new HashSet<GameObject>();

		class Invocation { public MonoBehaviour target; public string method; public float time, repeat; }

		internal static void Clear()
		{
			objects.Clear(); coroutines.Clear(); toDestroy.Clear(); invocations.Clear();
			awoken.Clear(); enabledCalled.Clear(); started.Clear(); prefabs.Clear(); kept.Clear();
			building = 0;
		}

		internal static bool IsPrefab(GameObject g) { for (Transform t = g.transform; t != null; t = t.parent) if (prefabs.Contains(t.gameObject)) return true; return false; }
		static bool Live(GameObject g) { return g && !IsPrefab(g) && building == 0; }

		internal static void Register(GameObject g) { objects.Add(g); }
		internal static void KeepOnLoad(Object o) { GameObject g = o is Component ? ((Component)o).gameObject : o as GameObject; if (g != null) kept.Add(g.transform.root.gameObject); }

		internal static MethodInfo FindMethod(Type t, string name)
		{
			string key = t.FullName + ":" + name;
			MethodInfo m;
			if (methods.TryGetValue(key, out m)) return m;
			for (Type b = t; b != null && m == null; b = b.BaseType)
				m = b.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 2);
			methods[key] = m;
			return m;
		}

		/// <summary>Calls a message on one object; exceptions and arguments of the wrong type are logged as Unity does, and a coroutine message starts.</summary>
		internal static bool Send(Object target, string message, params object[] args)
		{
			MethodInfo m = FindMethod(target.GetType(), message);
			if (m == null) return false;
			int n = m.GetParameters().Length;
			try
			{
				object r = m.Invoke(target, n == 0 ? null : args.Length > 0 ? args.Take(n).ToArray() : new object[] { null });
				MonoBehaviour mb = target as MonoBehaviour;
				if (r is IEnumerator && mb != null) mb.StartCoroutine((IEnumerator)r);
			}
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
			catch (ArgumentException e) { Debug.LogError("Failed to call function " + message + " of class " + target.GetType().Name + ": " + e.Message); }
			return true;
		}

		internal static void SendMessage(GameObject g, string name, object value, SendMessageOptions options, bool broadcast)
		{
			bool any = false;
			IEnumerable<GameObject> targets = broadcast ? g.GetComponentsInChildren<Transform>(false).Select(t => t.gameObject) : new[] { g };
			foreach (GameObject t in targets.ToList())
				foreach (Component c in t.components.ToList())
					if (c && !(c is Transform)) any |= Send(c, name, value);
			if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + name + " has no receiver!");
		}

		static void Wake(Component c)
		{
			if (!awoken.Contains(c))
			{
				awoken.Add(c);
				Send(c, "Awake");
				if (c.destroyed || !c.gameObject.activeInHierarchy) return;
			}
			Behaviour b = c as Behaviour;
			if ((b == null || b._enabled) && !enabledCalled.Contains(c)) { enabledCalled.Add(c); Send(c, "OnEnable"); }
		}
		static void Sleep(Component c)
		{
			if (enabledCalled.Remove(c)) Send(c, "OnDisable");
			coroutines.RemoveAll(r => r.owner == c && !c.gameObject.activeInHierarchy);
		}

		/// <summary>Wakes every component under the given roots that is live, active and not woken yet.</summary>
		internal static void WakeAll(IEnumerable<GameObject> roots)
		{
			foreach (GameObject r in roots.ToList())
				if (Live(r) && r.activeInHierarchy)
					foreach (Component c in r.GetComponentsInChildren<Component>(false).ToList())
						if (c && c.gameObject.activeInHierarchy) Wake(c);
		}

		internal static void ComponentAdded(Component c) { if (Live(c.gameObject) && c.gameObject.activeInHierarchy) Wake(c); }
		internal static void EnabledChanged(Behaviour b)
		{
			if (!Live(b.gameObject) || !b.gameObject.activeInHierarchy) return;
			if (b._enabled) Wake(b); else Sleep(b);
		}
		internal static void ActiveChanged(GameObject g, bool was)
		{
			if (!Live(g) || was == g.activeInHierarchy) return;
			if (!was) WakeAll(new[] { g });
			else foreach (Component c in g.GetComponentsInChildren<Component>(true).ToList()) Sleep(c);
		}
		internal static void ParentChanged(GameObject g, bool was) { ActiveChanged(g, was); }

		internal static IEnumerable<Object> FindObjects(Type type)
		{
			IEnumerable<GameObject> live = objects.Where(g => g && g.activeInHierarchy && !IsPrefab(g)).ToList();
			if (type == typeof(GameObject) || type == typeof(Object)) return live.Cast<Object>();
			return live.SelectMany(g => g.Live(type)).Cast<Object>();
		}
		internal static GameObject Find(string name)
		{
			if (name.Contains("/"))
			{
				string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
				foreach (GameObject g in objects.Where(o => o && o.activeInHierarchy && o.transform.parent == null && o.name == parts[0] && !IsPrefab(o)))
				{
					Transform t = g.transform.Find(parts[1]);
					if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
				}
				return null;
			}
			return objects.FirstOrDefault(g => g && g.activeInHierarchy && g.name == name && !IsPrefab(g));
		}

		internal static void ScheduleDestroy(Object o, float t) { toDestroy.Add(new KeyValuePair<Object, float>(o, Time.time + t)); }
		internal static void DestroyNow(Object o)
		{
			if (!o) return;
			GameObject g = o as GameObject;
			Component c = o as Component;
			if (g != null)
			{
				foreach (Transform child in g.transform.children.ToList()) DestroyNow(child.gameObject);
				foreach (Component comp in g.components.ToList()) if (comp is Transform) comp.OnDestroyed(); else DestroyNow(comp);
				if (g.transform._parent != null) g.transform._parent.children.Remove(g.transform);
				objects.Remove(g);
				prefabs.Remove(g);
				kept.Remove(g);
				g.OnDestroyed();
			}
			else if (c != null)
			{
				if (c is Transform && c.gameObject && !c.gameObject.destroyed) { DestroyNow(c.gameObject); return; }
				bool woke = awoken.Contains(c);
				Sleep(c);
				if (woke) Send(c, "OnDestroy");
				awoken.Remove(c); started.Remove(c);
				coroutines.RemoveAll(r => r.owner == c);
				invocations.RemoveAll(i => i.target == c);
				c.gameObject.components.Remove(c);
				c.OnDestroyed();
			}
			else o.OnDestroyed();
		}

		#region coroutines and Invoke
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine co = new Coroutine(owner, routine);
			coroutines.Add(co);
			Step(co);
			return co;
		}
		internal static void StopCoroutine(MonoBehaviour owner, Coroutine co) { if (co != null) { co.done = true; coroutines.Remove(co); } }
		internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine) { foreach (Coroutine c in coroutines.Where(c => c.owner == owner && c.stack.Count > 0 && c.stack.First() == routine).ToList()) StopCoroutine(owner, c); }
		internal static void StopCoroutine(MonoBehaviour owner, string name) { foreach (Coroutine c in coroutines.Where(c => c.owner == owner && c.stack.Count > 0 && c.stack.Last().GetType().Name.Contains("<" + name + ">")).ToList()) StopCoroutine(owner, c); }
		internal static void StopAllCoroutines(MonoBehaviour owner) { foreach (Coroutine c in coroutines.Where(c => c.owner == owner).ToList()) StopCoroutine(owner, c); }

		static bool Waiting(Coroutine co, bool endOfFrame)
		{
			object w = co.current;
			if (w == null) return false;
			if (w is WaitForEndOfFrame) return !endOfFrame;
			if (w is WaitForSeconds) return Time.time < ((WaitForSeconds)w).until;
			if (w is Coroutine) return !((Coroutine)w).done;
			if (w is AsyncOperation) return !((AsyncOperation)w).isDone;
			if (w is CustomYieldInstruction) return ((CustomYieldInstruction)w).keepWaiting;
			return false;
		}

		/// <summary>Runs a coroutine until its next yield; nested enumerators run as part of it.</summary>
		static void Step(Coroutine co)
		{
			while (!co.done)
			{
				IEnumerator top = co.stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); more = false; co.stack.Clear(); }
				if (!more)
				{
					if (co.stack.Count > 0) co.stack.Pop();
					if (co.stack.Count == 0) { co.done = true; coroutines.Remove(co); return; }
					co.current = null;
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator && !(y is CustomYieldInstruction)) { co.stack.Push((IEnumerator)y); continue; }
				if (y is WaitForSeconds) ((WaitForSeconds)y).until = Time.time + ((WaitForSeconds)y).seconds;
				co.current = y;
				co.frame = Time.frameCount;
				return;
			}
		}

		static void RunCoroutines(bool endOfFrame)
		{
			foreach (Coroutine co in coroutines.ToList())
			{
				if (co.done || !co.owner || !co.owner.gameObject.activeInHierarchy) { if (!co.owner || !co.owner.gameObject.activeInHierarchy) coroutines.Remove(co); continue; }
				if (!endOfFrame && co.frame == Time.frameCount) continue;
				if (endOfFrame != (co.current is WaitForEndOfFrame)) continue;
				if (!Waiting(co, endOfFrame)) Step(co);
			}
		}

		internal static void Invoke(MonoBehaviour target, string method, float time, float repeat) { invocations.Add(new Invocation { target = target, method = method, time = Time.time + time, repeat = repeat }); }
		#endregion

		/// <summary>One frame: Start, Update, coroutines, LateUpdate, end-of-frame coroutines, then destroys.</summary>
		internal static void Frame()
		{
			Time.Advance();
			Host.RunLater();
			List<Behaviour> live = objects.Where(g => g && g.activeInHierarchy && !IsPrefab(g)).SelectMany(g => g.components.OfType<Behaviour>()).ToList();
			foreach (Behaviour b in live)
				if (b && b.isActiveAndEnabled && awoken.Contains(b) && started.Add(b)) Send(b, "Start");
			foreach (Behaviour b in live)
				if (b && b.isActiveAndEnabled && started.Contains(b)) Send(b, "Update");
			foreach (Invocation i in invocations.Where(i => Time.time >= i.time).ToList())
			{
				if (i.repeat > 0) i.time += i.repeat; else invocations.Remove(i);
				if (i.target && i.target.isActiveAndEnabled) Send(i.target, i.method);
			}
			RunCoroutines(false);
			foreach (Behaviour b in live)
				if (b && b.isActiveAndEnabled && started.Contains(b)) Send(b, "LateUpdate");
			foreach (Behaviour b in live)
				if (b && b.isActiveAndEnabled && started.Contains(b)) Send(b, "OnRenderObject");
			foreach (Camera c in live.OfType<Camera>().Where(c => c && c.isActiveAndEnabled).ToList())
				foreach (Behaviour b in c.gameObject.components.OfType<Behaviour>().Where(b => b != c && b.isActiveAndEnabled && started.Contains(b)).ToList())
					Send(b, "OnPostRender");
			// The listener's filters get the frame's output: silence, as nothing is mixed here.
			AudioConfiguration audio = AudioSettings.GetConfiguration();
			// OnAudioFilterRead is called here from the frame loop, once per frame, whereas Unity
			// calls it on its audio thread with the mixed buffer.
			foreach (AudioListener l in live.OfType<AudioListener>().Where(l => l && l.isActiveAndEnabled))
				foreach (Behaviour b in l.gameObject.components.OfType<Behaviour>().Where(b => b != l && b.isActiveAndEnabled).ToList())
					Send(b, "OnAudioFilterRead", new float[(int)(audio.sampleRate * Time.unscaledDeltaTime) * (int)audio.speakerMode], (int)audio.speakerMode);
			RunCoroutines(true);
			foreach (KeyValuePair<Object, float> d in toDestroy.Where(d => d.Value <= Time.time).ToList()) { toDestroy.Remove(d); DestroyNow(d.Key); }
		}

		/// <summary>Sends a message to every live component, as Unity does for application events.</summary>
		internal static void Broadcast(string message, params object[] args)
		{
			foreach (GameObject g in objects.Where(g => g && g.activeInHierarchy && !IsPrefab(g)).ToList())
				foreach (Component c in g.components.ToList())
					if (c && c is Behaviour && ((Behaviour)c).enabled) Send(c, message, args);
		}
	}
}
