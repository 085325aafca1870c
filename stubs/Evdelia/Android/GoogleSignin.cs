// Stand-in for the EVDELIA SDK's GoogleSignin: Google sign-in, with the device's account taken from the setting OBDEMEX_ACCOUNT (an email).
using System;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;

namespace EVDELIA.Android
{
	/// <summary>
	/// The login activity signs the device's account in and remembers it in a file in the device's
	/// data folder; silent sign-in signs the remembered account in, and reports a network failure
	/// while the device is offline (Host.Online). Logout forgets the account. Callbacks run
	/// at once, on the caller's thread.
	/// </summary>
	public static class GoogleSignin
	{
		private static bool connected;

		private static string email;

		public static bool IsAPIClientConnected()
		{
			return connected;
		}

		public static void CreateAPIClient(AndroidJavaRunnable onConnected, AndroidJavaRunnable onFailed)
		{
			connected = true;
			onConnected();
		}

		public static void TrySilentLogin(AndroidJavaRunnable onSuccess, AndroidJavaRunnable onFailure, AndroidJavaRunnable onNetworkError)
		{
			if (!Host.Online)
			{
				onNetworkError();
				return;
			}
			email = File.Exists(RememberedFile) ? File.ReadAllText(RememberedFile).Trim() : string.Empty;
			if (email.Length == 0)
			{
				email = null;
			}
			(email != null ? onSuccess : onFailure)();
		}

		public static void LaunchLoginActivity(AndroidJavaRunnable onSuccess, AndroidJavaRunnable onFailure, AndroidJavaRunnable onCancel)
		{
			email = DeviceAccount();
			if (email != null)
			{
				Directory.CreateDirectory(Host.DataFolder);
				File.WriteAllText(RememberedFile, email);
			}
			(email != null ? onSuccess : onFailure)();
		}

		public static void Logout(AndroidJavaRunnable onDone)
		{
			email = null;
			if (File.Exists(RememberedFile))
			{
				File.Delete(RememberedFile);
			}
			onDone();
		}

		public static string GetEmail()
		{
			return email ?? string.Empty;
		}

		public static string GetDisplayName()
		{
			return email == null ? string.Empty : email.Split('@')[0];
		}

		/// <summary>
		/// An unsigned JWT naming the account, or empty when signed out.
		/// </summary>
		public static string GetIdToken()
		{
			if (email == null)
			{
				return string.Empty;
			}
			string claims = "{\"email\":" + JsonConvert.ToString(email) + ",\"name\":" + JsonConvert.ToString(GetDisplayName()) + "}";
			return Base64Url("{\"alg\":\"none\",\"typ\":\"JWT\"}") + "." + Base64Url(claims) + ".";
		}

		/// <summary>
		/// The remembered account's email.
		/// </summary>
		private static string RememberedFile
		{
			get { return Path.Combine(Host.DataFolder, "google_account.txt"); }
		}

		private static string DeviceAccount()
		{
			string account = Environment.GetEnvironmentVariable("OBDEMEX_ACCOUNT");
			return string.IsNullOrEmpty(account) ? null : account;
		}

		private static string Base64Url(string text)
		{
			return Convert.ToBase64String(Encoding.UTF8.GetBytes(text)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
		}
	}
}
