/*
 * Implements the Android login manager on top of the GoogleSignin wrapper. Start connects the API
 * client if needed and tracks readiness in loginAPIReady, which gates every login, silent login,
 * logout and user query. Results arrive on Java callbacks and are re-queued through
 * MainThreadDispatcher so the base-class handlers run on Unity's main thread. After each login,
 * logout or silent-login outcome notification, it calls the current activity's subscribe method
 * with true or false, based on the stored email.
 */
using System;

using Obdemex.General;
using Obdemex.Core;

using EVDELIA.Android;

using UnityEngine;

namespace Obdemex.Login
{
	public class AndroidLoginManager : LoginManager
	{
		#region Private Members
		
		/// <summary>
		/// Stays false until the API client reports a connection; a failed connection sets it back
		/// to false.
		/// </summary>
		bool loginAPIReady;
		
		#endregion

		#region Unity Methods

		public override void Start()
		{
			base.Start();
			
			// we don't want to receive "ready" until it is actually the case
			this.loginAPIReady = false;
			
			// if the Google login API has not been triggered or connected to, do so
			if ( ! GoogleSignin.IsAPIClientConnected())
			{
				GoogleSignin.CreateAPIClient(
					new AndroidJavaRunnable(this.runAfterApiConnected), 
					new AndroidJavaRunnable(this.runAfterApiConnectionFailed)
				);
			}
			else
			{
				// if it was already successfully connected, notify readiness
				this.loginAPIReady = true;
			}

			Core.NotificationManager.Register (LoginManager.ON_LOGIN_FAILED, this.CheckObdemexInternalNotification);
			Core.NotificationManager.Register (LoginManager.ON_LOGIN_SUCCEEDED, this.CheckObdemexInternalNotification);
			Core.NotificationManager.Register (LoginManager.ON_LOGOUT_FINISHED, this.CheckObdemexInternalNotification);
			Core.NotificationManager.Register (LoginManager.ON_SILENT_LOGIN_FAILED, this.CheckObdemexInternalNotification);
			Core.NotificationManager.Register (LoginManager.ON_SILENT_LOGIN_SUCCEEDED, this.CheckObdemexInternalNotification);
		}
		#endregion
		
		#region Login Manager Overrides
		public override bool IsReady()
		{
			return this.loginAPIReady;
		}
		
		public override string GetUserDisplayName()
		{
			// Before the API is ready, a placeholder name is returned instead of querying it.
			if ( ! loginAPIReady )
				return "[Not Signed-in]";
			
			return GoogleSignin.GetDisplayName();
		}

		public override string GetUserEmail()
		{
			if ( ! loginAPIReady )
				return string.Empty;
			
			return GoogleSignin.GetEmail();
		}
		
		void runAfterApiConnectionFailed()
		{
			LogUtility.D("Google Authentication API Connection Failed", false);
			
			this.loginAPIReady = false;
		}
		
		void runAfterApiConnected()
		{
			LogUtility.D("Google Authentication API Connection Succeeded", false);
			
			this.loginAPIReady = true;
		}
		
		protected override void DoSilentLogin()
		{
			if ( ! this.loginAPIReady )
				return;
			
			// The three callbacks cover success, failure and network failure, each queued to the
			// main thread.
			GoogleSignin.TrySilentLogin(
				new AndroidJavaRunnable(() =>MainThreadDispatcher.instance.Enqueue(new MainThreadDispatcher.DispatchTask(this.SilentLoginSucceeded))), 
				new AndroidJavaRunnable(() =>MainThreadDispatcher.instance.Enqueue(new MainThreadDispatcher.DispatchTask(this.SilentLoginFailed))), 
				new AndroidJavaRunnable(() => MainThreadDispatcher.instance.Enqueue(new MainThreadDispatcher.DispatchTask(this.SilentLoginNetworkFailure)))
			);
		}
		
		protected override void DoLogin()
		{
			if ( ! this.loginAPIReady )
				return;
			
			GoogleSignin.LaunchLoginActivity(
				new AndroidJavaRunnable(() => MainThreadDispatcher.instance.Enqueue(new MainThreadDispatcher.DispatchTask(this.LoginSucceeded))),
				new AndroidJavaRunnable(() => MainThreadDispatcher.instance.Enqueue(new MainThreadDispatcher.DispatchTask(this.LoginFailed))),
				new AndroidJavaRunnable(() => {} )
			);
		}
		
		protected override void OnLoginSucceeded()
		{
			// Records the email with GAUtility; failed logins clear it with null.
			GAUtility._SetUserEmail(GetUserEmail());
		}

		protected override void OnLoginFailed()
		{
			GAUtility._SetUserEmail(null);
		}
		
		protected override void DoLogout()
		{
			if ( ! this.loginAPIReady )
				return;
			
			GoogleSignin.Logout(
				new AndroidJavaRunnable(() => MainThreadDispatcher.instance.Enqueue(new MainThreadDispatcher.DispatchTask(this.LogoutFinished))));
		}
		
		protected override void OnLogoutFinished()
		{
		}
		
		protected override void OnSilentLoginSucceeded()
		{
			GAUtility._SetUserEmail(GetUserEmail());
		}
		
		protected override void OnSilentLoginFailed()
		{
			GAUtility._SetUserEmail(null);
		}
		#endregion

		protected void CheckObdemexInternalNotification()
		{
			var email = Core.Preferences.GetString("__USER_LOGGED_IN");
			// The suffix test reads the stored preference, not the GoogleSignin email, and the
			// Java call runs only on Android.
			if(email.EndsWith("@company.example")){
				if(Application.platform == RuntimePlatform.Android){
					var currentActivity = AndroidUtils.GetCurrentActivity();
					currentActivity.Call("subscribeToObdemexInternal", new object[]{true});
				}
			}
			else{
				if(Application.platform == RuntimePlatform.Android){
					var currentActivity = AndroidUtils.GetCurrentActivity();
					currentActivity.Call("subscribeToObdemexInternal", new object[]{false});
				}
			}
		}
	}
}
