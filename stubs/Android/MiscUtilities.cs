// Stand-in for the maker's plugin class com.cydafen.androidutils.MiscUtilities: the device's connectivity.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AndroidDevice
{
	[JavaClass("com.cydafen.androidutils.MiscUtilities")]
	public static class MiscUtilities
	{
		static readonly List<AndroidJavaRunnable> callbacks = new List<AndroidJavaRunnable>();

		public static bool isConnectedToInternet(Activity activity) { return Host.Online; }

		/// <summary>The runnable runs every time connectivity returns.</summary>
		public static void registerConnectivityCallback(Activity activity, AndroidJavaRunnable onAvailable)
		{
			lock (callbacks) callbacks.Add(onAvailable);
		}

		/// <summary>For the host: the device loses or regains connectivity.</summary>
		public static void SetOnline(bool value)
		{
			bool returned = value && !Host.Online;
			Host.Online = value;
			Console.WriteLine("[device] " + (value ? "online" : "offline"));
			if (!returned) return;
			AndroidJavaRunnable[] all;
			lock (callbacks) all = callbacks.ToArray();
			foreach (AndroidJavaRunnable r in all) r();
		}
	}
}
