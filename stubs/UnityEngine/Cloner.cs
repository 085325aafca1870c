// Stand-in for Unity's Instantiate: clones a hierarchy, copies the serialized fields and remaps the
// references that point inside the clone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
	internal static class Cloner
	{
		static readonly string[] engineOnly = { "id", "destroyed", "_gameObject", "_parent", "children", "components", "_scene" };

		internal static Object Clone(Object original, Vector3 position, Quaternion rotation, Transform parent)
		{
			Object o = Clone(original, parent, false);
			Transform t = o is GameObject ? ((GameObject)o).transform : o is Component ? ((Component)o).transform : null;
			if (t != null) { t.position = position; t.rotation = rotation; }
			return o;
		}

		internal static Object Clone(Object original, Transform parent, bool worldPositionStays)
		{
			if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject source = original is GameObject ? (GameObject)original : original is Component ? ((Component)original).gameObject : null;
			if (source == null) return original.CloneObject();
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			Player.building++;
			GameObject copy;
			try
			{
				copy = Structure(source, map);
				foreach (KeyValuePair<object, object> pair in map.ToList())
					if (pair.Key is Component) CopyFields(pair.Key, pair.Value, map);
				copy.name = source.name + "(Clone)";
				Transform t = copy.transform;
				if (parent != null) t.SetParent(parent, worldPositionStays);
				else copy._scene = SceneManagement.SceneManager.GetActiveScene();
			}
			finally { Player.building--; }
			Player.WakeAll(new[] { copy });
			return original is GameObject ? copy : (Object)map[original];
		}

		static GameObject Structure(GameObject source, Dictionary<object, object> map)
		{
			GameObject g = new GameObject(true);
			map[source] = g;
			g.name = source.name;
			g.layer = source.layer;
			g.tag = source.tag;
			g._activeSelf = source._activeSelf;
			g._scene = source._scene;
			foreach (Component c in source.components)
			{
				if (!c) continue;
				Component n = (Component)Activator.CreateInstance(c.GetType(), true);
				g.Attach(n);
				map[c] = n;
			}
			Player.Register(g);
			Transform st = source.transform, nt = g.transform;
			nt.localPosition = st.localPosition;
			nt.localRotation = st.localRotation;
			nt.localScale = st.localScale;
			foreach (Transform child in st.children)
			{
				if (!child) continue;
				GameObject cg = Structure(child.gameObject, map);
				cg.transform._parent = nt;
				nt.children.Add(cg.transform);
			}
			return g;
		}

		/// <summary>
		/// What Unity's serializer gives a new component: serialized events, lists, arrays, strings and
		/// plain serializable classes are never null.
		/// </summary>
		internal static void SerializedDefaults(object o)
		{
			for (Type t = o.GetType(); t != null && !Engine(t); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (!Serialized(f) || f.GetValue(o) != null) continue;
					Type ft = f.FieldType;
					if (ft == typeof(string)) f.SetValue(o, "");
					else if (ft.IsArray) f.SetValue(o, Array.CreateInstance(ft.GetElementType(), 0));
					else if (typeof(Object).IsAssignableFrom(ft) || ft.IsAbstract || ft.IsInterface || typeof(Delegate).IsAssignableFrom(ft)) continue;
					else if (typeof(UnityEventBase).IsAssignableFrom(ft) || (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) || (ft.IsSerializable && ft.GetConstructor(Type.EmptyTypes) != null))
						f.SetValue(o, Activator.CreateInstance(ft));
				}
		}

		static bool Engine(Type t) { return (t.Namespace ?? "").StartsWith("UnityEngine"); }

		static bool Serialized(FieldInfo f)
		{
			if (f.IsNotSerialized || f.IsInitOnly) return false;
			if (Engine(f.DeclaringType)) return !engineOnly.Contains(f.Name);
			return f.IsPublic || f.IsDefined(typeof(SerializeField), true);
		}

		static void CopyFields(object from, object to, Dictionary<object, object> map)
		{
			for (Type t = from.GetType(); t != null && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (Serialized(f)) f.SetValue(to, Copy(f.GetValue(from), map));
		}

		/// <summary>Copies a serialized value: objects inside the clone are remapped, others are shared; plain data is copied.</summary>
		static object Copy(object v, Dictionary<object, object> map)
		{
			if (v == null) return null;
			object mapped;
			if (map.TryGetValue(v, out mapped)) return mapped;
			Type t = v.GetType();
			// Delegates and Type values are shared with the original here, whereas Unity does not
			// serialize them and leaves the clone's field as its initializer set it.
			if (v is Object || t.IsPrimitive || t.IsEnum || v is string || v is Delegate || t.IsPointer || v is Type) return v;
			if (t.IsArray)
			{
				Array a = (Array)v, n = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) n.SetValue(Copy(a.GetValue(i), map), i);
				return n;
			}
			if (v is IList && t.IsGenericType)
			{
				IList n = (IList)Activator.CreateInstance(t);
				foreach (object e in (IList)v) n.Add(Copy(e, map));
				return n;
			}
			if (v is UnityEventBase)
				return ((UnityEventBase)v).CloneWith(o => (Object)Copy(o, map));
			if (t.IsValueType && t.Namespace == "UnityEngine") return v;
			// Instances of non-serializable classes are shared between original and clone; Unity
			// does not serialize them, so its clone keeps the field's initial value.
			if (!t.IsSerializable && !t.IsValueType) return v;
			object c = t.IsValueType ? v : Activator.CreateInstance(t, true);
			for (Type b = t; b != null && b != typeof(object); b = b.BaseType)
				foreach (FieldInfo f in b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsNotSerialized) f.SetValue(c, Copy(f.GetValue(v), map));
			return c;
		}
	}
}
