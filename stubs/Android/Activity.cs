// Stand-in for the app's Android activity (UnityPlayer.currentActivity): permissions, splash, loader, vibration, share sheet, back-to-home, topic subscription.
using System;
using UnityEngine;

namespace AndroidDevice
{
	public class Activity
	{
		/// <summary>Set by the app: while true, hideSplashScreen leaves the splash up.</summary>
		public bool forcedSplashScreen;

		public bool splashScreenShown;

		public bool asyncLoaderShown;

		public bool subscribedToObdemexInternal;

		/// <summary>How long the last buzz lasted, in milliseconds.</summary>
		public int lastVibration;

		/// <summary>The file of the last share sheet.</summary>
		public string lastShared;

		/// <summary>Answers at once from the setting OBDEMEX_PERMISSIONS, then runs onAnswered.</summary>
		public bool requestCameraPermission(AndroidJavaRunnable onAnswered) { return Answer("camera", onAnswered); }

		public bool requestStoragePermission(AndroidJavaRunnable onAnswered) { return Answer("storage", onAnswered); }

		public bool requestStoragePermission() { return Answer("storage", null); }

		public bool requestAudioPermissionLight(AndroidJavaRunnable onAnswered) { return Answer("audio", onAnswered); }

		public bool requestAudioPermission() { return Answer("audio", null); }

		static bool Answer(string permission, AndroidJavaRunnable onAnswered)
		{
			bool granted = Host.PermissionsGranted;
			Console.WriteLine("[device] permission " + permission + (granted ? " granted" : " denied"));
			if (onAnswered != null) onAnswered();
			return granted;
		}

		public void showSplashScreen() { Show("splash screen", ref splashScreenShown, true); }

		public void hideSplashScreen()
		{
			if (forcedSplashScreen) Console.WriteLine("[device] splash screen kept (forced)");
			else Show("splash screen", ref splashScreenShown, false);
		}

		public void showAsyncLoader() { Show("async loader", ref asyncLoaderShown, true); }

		public void hideAsyncLoader() { Show("async loader", ref asyncLoaderShown, false); }

		static void Show(string what, ref bool shown, bool value)
		{
			shown = value;
			Console.WriteLine("[device] " + what + (value ? " shown" : " hidden"));
		}

		public void vibrate(int milliseconds)
		{
			lastVibration = milliseconds;
			Console.WriteLine("[device] vibrate " + milliseconds + " ms");
		}

		public void share(string path, string mime)
		{
			lastShared = path;
			Console.WriteLine("[device] share sheet for " + path + " (" + mime + ")");
		}

		/// <summary>The app goes to the background.</summary>
		public bool moveTaskToBack(bool nonRoot)
		{
			Console.WriteLine("[device] app moved to the background");
			Host.Pause();
			return true;
		}

		public void subscribeToObdemexInternal(bool subscribe)
		{
			subscribedToObdemexInternal = subscribe;
			Console.WriteLine("[device] " + (subscribe ? "subscribed to" : "unsubscribed from") + " the obdemex internal topic");
		}
	}
}
