// Stand-in for the maker's plugin class com.cydafen.androidutils.activities.IntentUtility: the share sheet.
using System;
using UnityEngine;

namespace AndroidDevice
{
	[JavaClass("com.cydafen.androidutils.activities.IntentUtility")]
	public static class IntentUtility
	{
		/// <summary>For the host: the target the user picks in the next share sheet; null dismisses it.</summary>
		public static string nextTarget = "com.example.messenger";

		static string selected;

		/// <summary>Prints the sheet; when a target is picked it becomes the last share target and onTarget runs.</summary>
		public static void shareIntent(Activity activity, string path, string mime, AndroidJavaRunnable onTarget)
		{
			Console.WriteLine("[device] share sheet for " + path + " (" + mime + "): " + (nextTarget ?? "dismissed"));
			if (nextTarget == null) return;
			selected = ShareTargetReceiver.lastShareTarget = nextTarget;
			onTarget();
		}

		public static string getCurrentSelectedProvider() { return selected; }
	}
}
