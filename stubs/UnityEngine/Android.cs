// Stand-in for Unity's Android bridge: AndroidJavaObject and AndroidJavaClass reach the device stand-in's
// C# classes, looked up by their Java name (JavaClassAttribute), through reflection.
using System;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public delegate void AndroidJavaRunnable();

	/// <summary>Names the Java class that a device stand-in class plays.</summary>
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class JavaClassAttribute : Attribute
	{
		public readonly string name;
		public JavaClassAttribute(string name) { this.name = name; }
	}

	public class AndroidJavaObject : IDisposable
	{
		const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance | BindingFlags.IgnoreCase;
		internal readonly Type type;
		internal readonly object instance;

		internal static Type Find(string className)
		{
			Type t = typeof(AndroidJavaObject).Assembly.GetTypes().FirstOrDefault(x => x.GetCustomAttributes(typeof(JavaClassAttribute), false).Cast<JavaClassAttribute>().Any(a => a.name == className));
			if (t == null) throw new Exception("java.lang.ClassNotFoundException: " + className);
			return t;
		}
		internal AndroidJavaObject(Type type, object instance) { this.type = type; this.instance = instance; }
		public AndroidJavaObject(string className, params object[] args)
		{
			type = Find(className);
			instance = Activator.CreateInstance(type, Unwrap(args));
		}

		static object[] Unwrap(object[] args) { return args.Select(a => a is AndroidJavaObject ? ((AndroidJavaObject)a).instance : a).ToArray(); }
		internal static T Wrap<T>(object v)
		{
			if (typeof(T) == typeof(AndroidJavaObject)) return v == null ? default(T) : (T)(object)new AndroidJavaObject(v.GetType(), v);
			return v == null ? default(T) : (T)v;
		}

		internal object Invoke(object target, string method, object[] args)
		{
			args = Unwrap(args);
			// Matches the name ignoring case and takes the first method with the right argument
			// count; Unity matches the exact, case-sensitive Java name and a signature built from
			// the argument types.
			MethodInfo m = type.GetMethods(Any).FirstOrDefault(x => string.Equals(x.Name, method, StringComparison.OrdinalIgnoreCase) && x.GetParameters().Length == args.Length && x.IsStatic == (target == null));
			if (m == null) throw new Exception("java.lang.NoSuchMethodError: " + method + " in " + type.Name);
			try { return m.Invoke(target, args); }
			catch (TargetInvocationException e) { throw e.InnerException; }
		}
		internal object Read(object target, string field)
		{
			FieldInfo f = type.GetField(field, Any);
			if (f != null) return f.GetValue(target);
			return type.GetProperty(field, Any).GetValue(target);
		}
		internal void Write(object target, string field, object value)
		{
			FieldInfo f = type.GetField(field, Any);
			if (f != null) f.SetValue(target, value);
			else type.GetProperty(field, Any).SetValue(target, value);
		}

		public void Call(string methodName, params object[] args) { Invoke(instance, methodName, args); }
		public T Call<T>(string methodName, params object[] args) { return Wrap<T>(Invoke(instance, methodName, args)); }
		public T Get<T>(string fieldName) { return Wrap<T>(Read(instance, fieldName)); }
		public void Set<T>(string fieldName, T value) { Write(instance, fieldName, value); }
		public void CallStatic(string methodName, params object[] args) { Invoke(null, methodName, args); }
		public T CallStatic<T>(string methodName, params object[] args) { return Wrap<T>(Invoke(null, methodName, args)); }
		public T GetStatic<T>(string fieldName) { return Wrap<T>(Read(null, fieldName)); }
		public void SetStatic<T>(string fieldName, T value) { Write(null, fieldName, value); }
		/// <summary>
		/// Releases nothing in this stub; in Unity, Dispose frees the Java reference the object
		/// holds.
		/// </summary>
		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(Find(className), null) { }
	}

	public static class AndroidJNI
	{
		public static int PushLocalFrame(int capacity) { return 0; }
		/// <summary>
		/// Always gives IntPtr.Zero here; Unity returns a local reference to the passed object in
		/// the previous frame.
		/// </summary>
		public static IntPtr PopLocalFrame(IntPtr ptr) { return IntPtr.Zero; }
	}
}
