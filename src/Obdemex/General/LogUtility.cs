/*
 * Wraps debug-only logging. CheckForDebugBuild caches Debug.isDebugBuild and restricts Unity's
 * logger to errors; until it runs, isDebugBuild stays false and D and E print nothing. On Android
 * without a stack trace, messages go straight to android.util.Log under the tag "Unity"; otherwise
 * they go through Unity's Debug.
 */
using System;
using UnityEngine;

namespace Obdemex.General
{

	public class LogUtility
	{
		static bool isDebugBuild;

		public LogUtility ()
		{
		}

		/// <summary>
		/// Must be called before D or E can log anything.
		/// </summary>
		public static void CheckForDebugBuild ()
		{
			isDebugBuild = Debug.isDebugBuild;
			Debug.logger.filterLogType = LogType.Error;
		}

		public static void D(string message, bool stackTrace = false)
		{
			if (!isDebugBuild)
			{
				return;
			}
			if (Application.platform == RuntimePlatform.Android && !stackTrace)
			{
				AndroidLogD("Unity", message);
			}
			else
			{
				// The filter is lowered just long enough for this Log call to pass, then set back
				// to Error.
				Debug.logger.filterLogType = LogType.Log;
				Debug.Log(message);
				Debug.logger.filterLogType = LogType.Error;
			}
		}

		public static void E (string message, bool stackTrace = false)
		{
			if (!isDebugBuild)
			{
				return;
			}
			if (Application.platform == RuntimePlatform.Android && !stackTrace)
			{
				AndroidLogE("Unity", message);
			}
			else
			{
				Debug.LogError(message);
			}
		}

		private static void AndroidLogE (String title, String text)
		{
			// Fallback for calls made off Android.
			if (Application.platform != RuntimePlatform.Android)
			{
				Debug.Log("[" + title + "]  " + text);
				return;
			}
			// A local JNI frame frees the local references made here when it is popped.
			AndroidJNI.PushLocalFrame(0);
			AndroidJavaClass cls = new AndroidJavaClass("android.util.Log");
			cls.CallStatic<int>("e", new object[] { title, text });
			cls.Dispose();
			AndroidJNI.PopLocalFrame(new IntPtr(0));
		}

		private static void AndroidLogD (String title, String text)
		{
			if (Application.platform != RuntimePlatform.Android)
			{
				Debug.Log("[" + title + "]  " + text);
				return;
			}
			AndroidJNI.PushLocalFrame(0);
			AndroidJavaClass cls = new AndroidJavaClass("android.util.Log");
			cls.CallStatic<int>("d", new object[] { title, text });
			cls.Dispose();
			AndroidJNI.PopLocalFrame(new IntPtr(0));
		}
	}

}
