// Stand-in for UnityEngine.Events: UnityEvent with runtime listeners and persistent (scene-wired) listeners.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	public abstract class UnityEventBase
	{
		/// <summary>A listener wired in a scene: a target object, a method name and an optional fixed argument.</summary>
		class PersistentCall { public Object target; public string method; public object[] args; }
		List<PersistentCall> persistent = new List<PersistentCall>();

		public int GetPersistentEventCount() { return persistent.Count; }

		/// <summary>Scene wiring (what Unity's inspector stores): calls target.method with the event's arguments, or with the fixed ones given.</summary>
		public void AddPersistentListener(Object target, string method, params object[] args) { persistent.Add(new PersistentCall { target = target, method = method, args = args }); }

		internal UnityEventBase CloneWith(Func<Object, Object> remap)
		{
			UnityEventBase e = (UnityEventBase)Activator.CreateInstance(GetType(), true);
			e.persistent = persistent.Select(p => new PersistentCall { target = remap(p.target), method = p.method, args = p.args }).ToList();
			return e;
		}

		protected void InvokePersistent(object[] eventArgs)
		{
			foreach (PersistentCall p in persistent.ToList())
			{
				if (!p.target) continue;
				object[] a = p.args.Length > 0 ? p.args : eventArgs;
				MethodInfo m = null;
				for (Type t = p.target.GetType(); t != null && m == null; t = t.BaseType)
					m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).FirstOrDefault(x => x.Name == p.method && x.GetParameters().Length == a.Length);
				if (m == null && p.args.Length == 0 && p.target.GetType().GetMethod(p.method, Type.EmptyTypes) != null)
				{
					// A listener that takes no argument, on an event that carries one.
					m = p.target.GetType().GetMethod(p.method, Type.EmptyTypes);
					a = new object[0];
				}
				if (m == null)
				{
					PropertyInfo prop = p.target.GetType().GetProperty(p.method);
					if (prop != null && a.Length == 1) { prop.SetValue(p.target, a[0]); continue; }
					Debug.LogError("No method " + p.method + " on " + p.target);
					continue;
				}
				try { m.Invoke(p.target, a); }
				catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException); }
			}
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		event UnityAction calls;
		public void AddListener(UnityAction call) { calls += call; }
		public void Invoke()
		{
			InvokePersistent(new object[0]);
			if (calls != null) calls();
		}
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		event UnityAction<T0> calls;
		public void AddListener(UnityAction<T0> call) { calls += call; }
		public void Invoke(T0 arg0)
		{
			InvokePersistent(new object[] { arg0 });
			if (calls != null) calls(arg0);
		}
	}
}
