// Stand-in for the EVDELIA SDK's AndroidUtils: the activity, permissions, version, share and app-restart helpers.
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace EVDELIA.Android
{
	public static class AndroidUtils
	{
		public static AndroidJavaObject GetCurrentActivity()
		{
			AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
			unityPlayer.Dispose();
			return activity;
		}

		/// <summary>
		/// The device buzzes for that long.
		/// </summary>
		public static void Vibrate(int milliseconds)
		{
			GetCurrentActivity().Call("vibrate", milliseconds);
		}

		public static string GetVersionName()
		{
			return "1.0";
		}

		public static int GetVersionCode()
		{
			return 1;
		}

		/// <summary>
		/// The device's answer for every permission (the setting OBDEMEX_PERMISSIONS).
		/// </summary>
		public static bool CheckAndroidPermission(string permission)
		{
			return Host.PermissionsGranted;
		}

		/// <summary>
		/// The device's share sheet opens for the file.
		/// </summary>
		public static void CreateShareIntent(string file, string mimeType)
		{
			GetCurrentActivity().Call("share", file, mimeType);
		}

		/// <summary>
		/// Shows the app's settings page; coming back from it calls onReturn.
		/// </summary>
		public static void OpenPermissionSettings(Action onReturn, Action onFailure)
		{
			Console.WriteLine("[device] the app's permission settings opened");
			onReturn();
		}

		/// <summary>
		/// Starts the app over from scene 0.
		/// </summary>
		public static void Restart()
		{
			SceneManager.LoadScene(0);
		}

		public static void Exit()
		{
			Application.Quit();
		}
	}
}
