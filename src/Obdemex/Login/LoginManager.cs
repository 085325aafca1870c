using System.Collections;

using Obdemex.General;
using Obdemex.Core;
using Obdemex.Core.Modules;

using UnityEngine;

namespace Obdemex.Login
{
	/// <summary>
	/// Base of the login module. A subclass talks to the sign-in service and reports each outcome
	/// through the callbacks below, on the main thread. Each callback records the user in the
	/// preferences, runs its On… hook and raises its key.
	/// </summary>
	public abstract class LoginManager : IModule
	{
		/// <summary>
		/// The login screen: hidden while the user is signed in, shown when not.
		/// </summary>
		public GameObject loginScreen;

		#region Notifications

		public static readonly Notification ON_LOGIN_SUCCEEDED			= NotificationManager.Key();
		public static readonly Notification ON_LOGIN_FAILED				= NotificationManager.Key();
		public static readonly Notification ON_LOGOUT_FINISHED			= NotificationManager.Key();
		public static readonly Notification ON_SILENT_LOGIN_FAILED		= NotificationManager.Key();
		public static readonly Notification ON_SILENT_LOGIN_SUCCEEDED	= NotificationManager.Key();

		#endregion

		#region Unity Methods

		/// <summary>
		/// Starts the silent login once the subclass reports ready. Subclasses call base.Start()
		/// first and may set up readiness afterwards.
		/// </summary>
		public virtual void Start()
		{
			StartCoroutine(SilentLoginWhenReady());
		}

		#endregion

		#region Login Manager Overrides

		public abstract bool IsReady();
		public abstract string GetUserDisplayName();
		public abstract string GetUserEmail();

		protected abstract void DoSilentLogin();
		protected abstract void DoLogin();
		protected abstract void DoLogout();

		protected virtual void OnLoginSucceeded()
		{
		}

		protected virtual void OnLoginFailed()
		{
		}

		protected virtual void OnLogoutFinished()
		{
		}

		protected virtual void OnSilentLoginSucceeded()
		{
		}

		protected virtual void OnSilentLoginFailed()
		{
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// For the login screen's button.
		/// </summary>
		public void Login()
		{
			DoLogin();
		}

		public void Logout()
		{
			DoLogout();
		}

		#endregion

		#region Callbacks

		/// <summary>
		/// Also raises ON_LOGIN_SUCCEEDED, which is the key the start-up chain waits for.
		/// </summary>
		protected void SilentLoginSucceeded()
		{
			LogUtility.D("Silent login succeeded");

			RememberUser(GetUserEmail());

			OnSilentLoginSucceeded();
			NotificationManager.Invoke(ON_SILENT_LOGIN_SUCCEEDED);
			NotificationManager.Invoke(ON_LOGIN_SUCCEEDED);
		}

		protected void SilentLoginFailed()
		{
			LogUtility.D("Silent login failed");

			ForgetUser();

			OnSilentLoginFailed();
			NotificationManager.Invoke(ON_SILENT_LOGIN_FAILED);
		}

		/// <summary>
		/// Without a network the login is skipped: the stored user is kept, the skip flag makes
		/// NetworkManager log in once it is back, and the app carries on as signed in.
		/// </summary>
		protected void SilentLoginNetworkFailure()
		{
			LogUtility.D("Silent login skipped: no network");

			Preferences.SetInt(Preferences.NETWORK_ERROR_LOGIN_SKIPPED, 1);
			PlayerPrefs.Save();
			loginScreen.SetActive(false);

			NotificationManager.Invoke(ON_LOGIN_SUCCEEDED);
		}

		protected void LoginSucceeded()
		{
			LogUtility.D("Login succeeded");

			RememberUser(GetUserEmail());

			OnLoginSucceeded();
			NotificationManager.Invoke(ON_LOGIN_SUCCEEDED);
		}

		protected void LoginFailed()
		{
			LogUtility.D("Login failed");

			ForgetUser();

			OnLoginFailed();
			NotificationManager.Invoke(ON_LOGIN_FAILED);
		}

		protected void LogoutFinished()
		{
			LogUtility.D("Logout finished");

			ForgetUser();

			OnLogoutFinished();
			NotificationManager.Invoke(ON_LOGOUT_FINISHED);
		}

		#endregion

		#region Private Methods

		private IEnumerator SilentLoginWhenReady()
		{
			// Waits at least one frame, so a subclass's Start has finished setting up readiness.
			do
			{
				yield return null;
			}
			while (!IsReady());

			DoSilentLogin();
		}

		/// <summary>
		/// A success also clears the network skip flag and hides the login screen.
		/// </summary>
		private void RememberUser(string email)
		{
			Preferences.SetString(Preferences.USER_LOGGED_IN, email ?? string.Empty);
			Preferences.SetInt(Preferences.NETWORK_ERROR_LOGIN_SKIPPED, 0);
			PlayerPrefs.Save();
			loginScreen.SetActive(false);
		}

		private void ForgetUser()
		{
			Preferences.SetString(Preferences.USER_LOGGED_IN, string.Empty);
			PlayerPrefs.Save();
			loginScreen.SetActive(true);
		}

		#endregion
	}
}
