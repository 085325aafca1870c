/*
 * Runs app startup. Awake creates the platform initializer and checks for a debug build. After a
 * short delay, LoadCamera registers notification handlers that load each module when the one
 * before it reports, then loads the network manager. On Android it then requests the camera,
 * storage and audio permissions one after another through callbacks before loading CameraManager.
 * OnApplicationPause tracks how long the app was away and raises the focus notifications.
 */
using UnityEngine;
using System.Collections;
using Obdemex.General;
using Obdemex.Hologram.Evdelia;
using EVDELIA.Android;
using System.IO;

namespace Obdemex.Core
{
	/// <summary>
	/// Startup order: log the first screen, copy LoginEVDELIA, load the back button, check the
	/// resolution. After a short delay it shows the splash and starts the chain camera → login →
	/// hologram menu.
	/// </summary>
	public class Bootstrapper : MonoBehaviour
	{
		public static readonly Notification APPLICATION_LOSE_FOCUS						= NotificationManager.Key();
		public static readonly Notification APPLICATION_REFOCUSED						= NotificationManager.Key();
		/// <summary>
		/// Raised on resume when the app was away for more than 30 minutes.
		/// </summary>
		public static readonly Notification APPLICATION_REFOCUSED_LONG_SLEEP			= NotificationManager.Key();
		
		private static readonly Notification LOG_SCREEN_FIRST							= NotificationManager.Key();
			
		public UnityEngine.Events.UnityEvent showSplashScreen;
		public UnityEngine.Events.UnityEvent hideSplashScreen;

		/// <summary>
		/// Set 0.05 s after Start; pause and resume events that come before that are ignored.
		/// </summary>
		protected bool resolutionSet				= false;
		protected float lastLoseFocus				= 0.0f;

		string[] permissionsRequired = new string[]{};

		private void GlobalInitialization()
		{
			PlatformSpecificClassFactory.CreateInstance<OperatingSystemInitializer>();

			LogUtility.CheckForDebugBuild();
		}

		protected void Awake()
		{
			GlobalInitialization();
		}

		protected void Start()
		{
			// The handler is registered and then invoked straight away, so the screen log runs
			// during Start.
			NotificationManager.Register(LOG_SCREEN_FIRST, () => {
				GAUtility.LogScreen(new AppViewHitBuilder().SetScreenName("First Screen"));
			});
			
			NotificationManager.Invoke(LOG_SCREEN_FIRST);
			
			VerifyLoginEvdelia();

			Obdemex.Core.Modules.ModuleManager.instance.LoadModule<Android.BackButtonManager>();
			
			ResolutionUtility.VerifyResolution();
			
			StartCoroutine(AfterResolutionSet());
		}

		public void VerifyLoginEvdelia()
		{
			// The bundled resource is written into internal storage at every start and replaces
			// any existing file; nothing is written when the resource is missing.
			string hologramDirectory = AndroidFileUtils.GetInternalStorageDirectory() + "/LoginEVDELIA";
			string loginEvdeliaPath = hologramDirectory + "/LoginEVDELIA.evdelia";
			Directory.CreateDirectory(hologramDirectory);

			TextAsset loginAsset = Resources.Load("LoginEVDELIA/LoginEVDELIA") as TextAsset;
			if (loginAsset != null) 
				File.WriteAllBytes(loginEvdeliaPath, loginAsset.bytes);
		}

		public System.Collections.IEnumerator AfterResolutionSet()
		{
			yield return new WaitForSeconds(0.05f);
			
			resolutionSet = true;

			ShowSplashScreenForced();

			DoAfterStarted();
		}

		public void DoAfterStarted()
		{
			// LoadCamera is queued on the main thread dispatcher rather than run here directly.
			MainThreadDispatcher.instance.Enqueue(LoadCamera);
		}

		protected void LoadCamera()
		{
			// The handlers are registered before any module in the chain is loaded, so no
			// notification in the chain arrives before its handler exists.
			NotificationManager.Register(Camera.CameraManager.ON_CAMERA_LOADED, delegate
			{
				Obdemex.Core.Modules.ModuleManager.instance.LoadModule<Login.LoginManager>();
			});

			NotificationManager.Register(Login.LoginManager.ON_LOGIN_SUCCEEDED, delegate
			{
				ShowSplashScreen();
				Obdemex.Core.Modules.ModuleManager.instance.LoadModule<Hologram.HologramMenuManager>();
			});
			
			NotificationManager.Register(Login.LoginManager.ON_SILENT_LOGIN_FAILED, HideSplashScreenForced);

			NotificationManager.Register(EvdeliaDataManager.LOCAL_CONTENT_LOADED, delegate 
			{
				HideSplashScreenForced();

				// CaptureManager, GalleryManager, HelpTips and Settings are requested one after
				// another, each only once the one before it has been delivered; the last callback
				// is empty.
				Obdemex.Core.Modules.ModuleManager.instance.GetModule<Capture.CaptureManager>(delegate(Capture.CaptureManager a)
				{
					Obdemex.Core.Modules.ModuleManager.instance.GetModule<Gallery.GalleryManager>(delegate(Gallery.GalleryManager b)
					{
						Obdemex.Core.Modules.ModuleManager.instance.GetModule<HelpTips>(delegate(HelpTips c)
						{
							Obdemex.Core.Modules.ModuleManager.instance.GetModule<Settings>(delegate(Settings d)
							{});
						});
					});		
				});
			});
			
			NotificationManager.Register(Login.LoginManager.ON_SILENT_LOGIN_FAILED, HideSplashScreen);

			Obdemex.Core.Modules.ModuleManager.instance.LoadModule<Obdemex.Network.NetworkManager>();
			
			if (Application.platform == RuntimePlatform.Android)
			{
				// Each permission request receives a runnable that starts the next request, so
				// CameraManager loads only after the audio request calls back.
				EVDELIA.Android.AndroidUtils.GetCurrentActivity().Call<bool>("requestCameraPermission", MainThreadDispatcher.GetAndroidRunnable(delegate(){
					EVDELIA.Android.AndroidUtils.GetCurrentActivity().Call<bool>("requestStoragePermission", MainThreadDispatcher.GetAndroidRunnable(delegate()
					{
						EVDELIA.Android.AndroidUtils.GetCurrentActivity().Call<bool> ("requestAudioPermissionLight", MainThreadDispatcher.GetAndroidRunnable (
							delegate () {
								Obdemex.Core.Modules.ModuleManager.instance.LoadModule<Camera.CameraManager> ();
							}));
					}));
				}));
			}
			else
			{
				Obdemex.Core.Modules.ModuleManager.instance.LoadModule<Camera.CameraManager>();
			}
		}

		protected void OnApplicationPause(bool isPaused)
		{
			if (!resolutionSet)
			{
				return;
			}
		
			if (isPaused)
			{
				NotificationManager.Invoke(APPLICATION_LOSE_FOCUS);
				lastLoseFocus = Time.realtimeSinceStartup;
			}
			else
			{
				NotificationManager.Invoke(APPLICATION_REFOCUSED);

				HideSplashScreenDelayed();
			
				float secondsSinceLostFocus = Time.realtimeSinceStartup - lastLoseFocus;

				// The limit is 1800 s: an absence of 2000 s raises the long-sleep notification,
				// while 900 s does not.
				if (secondsSinceLostFocus > 30 * 60)
				{
					NotificationManager.Invoke(APPLICATION_REFOCUSED_LONG_SLEEP);
				}

				// Reset after each resume, so the next absence is measured from its own pause.
				lastLoseFocus = 0;
			}
		}

		protected void HideSplashScreenDelayed()
		{
			StartCoroutine(_HideSplashScreenDelayed());
		}

		/// <summary>
		/// Hides the splash 1.5 s after a resume.
		/// </summary>
		protected System.Collections.IEnumerator _HideSplashScreenDelayed()
		{
			yield return new WaitForSeconds(1.5f);
			
			hideSplashScreen.Invoke();

			if (Application.platform == RuntimePlatform.Android)
			{
				EVDELIA.Android.AndroidUtils.GetCurrentActivity().Call("hideSplashScreen");
			}
		}

		protected void HideSplashScreen()
		{	
			hideSplashScreen.Invoke();

			if (Application.platform == RuntimePlatform.Android)
			{
				EVDELIA.Android.AndroidUtils.GetCurrentActivity().Call("hideSplashScreen");
			}
		}

		protected void ShowSplashScreen()
		{
			showSplashScreen.Invoke();

			if (Application.platform == RuntimePlatform.Android)
			{
				EVDELIA.Android.AndroidUtils.GetCurrentActivity().Call("showSplashScreen");
			}
		}
		
		/// <summary>
		/// The forced variants also set the activity's forcedSplashScreen field, to true when
		/// showing and false when hiding; the plain variants leave that field unchanged.
		/// </summary>
		protected void ShowSplashScreenForced()
		{
			showSplashScreen.Invoke();

			if (Application.platform == RuntimePlatform.Android)
			{
				EVDELIA.Android.AndroidUtils.GetCurrentActivity().Set<bool>("forcedSplashScreen", true);
				EVDELIA.Android.AndroidUtils.GetCurrentActivity().Call("showSplashScreen");
			}
		}

		protected void HideSplashScreenForced()
		{
			hideSplashScreen.Invoke();

			if (Application.platform == RuntimePlatform.Android)
			{
				EVDELIA.Android.AndroidUtils.GetCurrentActivity().Set<bool>("forcedSplashScreen", false);
				EVDELIA.Android.AndroidUtils.GetCurrentActivity().Call("hideSplashScreen");
			}
		}
	}
}
