// Stand-in for android.util.Log: prints each line as logcat would show it.
using System;

namespace AndroidDevice
{
	[UnityEngine.JavaClass("android.util.Log")]
	public static class Log
	{
		public static int d(string tag, string msg) { return Print("D", tag, msg); }

		public static int e(string tag, string msg) { return Print("E", tag, msg); }

		static int Print(string level, string tag, string msg)
		{
			string line = level + "/" + tag + ": " + msg;
			Console.WriteLine(line);
			return line.Length;
		}
	}
}
