/*
 * Startup screen that checks Android permissions, waits for the expansion (OBB) file, and routes
 * to a scene by the outcome of a silent Google sign-in. iOS skips all checks and loads the main
 * scene at once. On Android a denied permission shows a dialog offering Settings (which restarts
 * the app) or Exit. Otherwise the screen either polls for the main OBB or continues directly, then
 * connects the sign-in API and routes through results queued on MainThreadDispatcher.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using System.Collections;
using System.Globalization;
using UnityEngine.UI;
using EVDELIA.Android;

public class FirstScreen : MonoBehaviour
{
		private GoogleAnalyticsV3 GA;

		private string[] permissionsRequired = {"android.permission.CAMERA",
				"android.permission.RECORD_AUDIO",
				"android.permission.WRITE_EXTERNAL_STORAGE",
				"android.permission.READ_EXTERNAL_STORAGE"
		};

		public GameObject logo, progress;
		private Text progressText;

		void Start ()
		{		
				if (Application.platform == RuntimePlatform.IPhonePlayer) {
						// If on iOS, skip directly.
						runAfterLoginSucceed ();
						return;
				}

				// Validate the permissions
				bool pass = true;
				string permName = string.Empty;
				foreach (string perm in permissionsRequired) {
						// Stops at the first denied permission in list order, which is the one the
						// dialog names.
						pass &= AndroidUtils.CheckAndroidPermission (perm);
						if (!pass) {
								permName = perm;
								// "android.permission.RECORD_AUDIO" ends as "Record Audio" after
								// these steps.
								permName = permName.Replace ("android.permission.", string.Empty);
								permName = permName.Replace ("_", " ");
								// Lowercasing is needed because ToTitleCase leaves all-uppercase
								// words unchanged.
								permName = permName.ToLower ();
								TextInfo textInfo = new CultureInfo ("en-US", false).TextInfo;
								permName = textInfo.ToTitleCase (permName);
								break;
						}
				}

				if (pass) {
						// All pass
						progressText = progress.GetComponent<Text> ();
						// Keeps the display awake during the download wait.
						Screen.sleepTimeout = SleepTimeout.NeverSleep;
						Screen.orientation = ScreenOrientation.Portrait;

						StartOBBDownloadIfRequired ();

						// Fire up OBB downloader
						if (PlayerPrefs.GetInt (ObdemexConsts.IS_CACHE_FILE_COPIED_KEY, 0) <= 0) {
								logo.SetActive (false);
								progress.SetActive (true);

								StartCoroutine (CheckOBBDownload (1.0f));
						} else {
								logo.SetActive (true);
								progress.SetActive (false);

								ContinueFirstScreenProcess ();
						}
				} else {
						// Has failed permission
						AndroidDialog diag = new AndroidDialog ("Permission Denied", "You have denied the '" + permName + "' permission. Without this permission, Obdemex will not work.\n\nYou will need to enable this permission on the settings page, or exit Obdemex.");

						// Passed as both callbacks, so the app restarts whether or not the
						// settings visit succeeds.
						Action onActivityResult = delegate() {
								AndroidUtils.Restart ();
						};

						diag.SetPositive ("Settings", delegate() {
								AndroidUtils.OpenPermissionSettings (onActivityResult, onActivityResult);
						});

						diag.SetNegative ("Exit", delegate() {
								AndroidUtils.Exit ();
						});

						diag.Show ();
				}
		}

		IEnumerator CheckOBBDownload (float interval)
		{
				if (GooglePlayDownloader.RunningOnAndroid ()) {
						string expPath = GooglePlayDownloader.GetExpansionFilePath ();
						string mainOBB = GooglePlayDownloader.GetMainOBBPath (expPath);

						// Polls every interval seconds until the main OBB path exists; off Android
						// it proceeds at once.
						while (mainOBB == null) {
								yield return new WaitForSeconds (interval);
								mainOBB = GooglePlayDownloader.GetMainOBBPath (expPath);
						}
				}

				ContinueFirstScreenProcess ();
		}

		void ContinueFirstScreenProcess ()
		{
				logo.SetActive (true);
				progress.SetActive (false);				

				// Reuses an already connected client instead of creating another.
				if (!GoogleSignin.IsAPIClientConnected ()) {
						GoogleSignin.CreateAPIClient (runAfterApiConnected, runAfterApiConnectionFailed);
				} else {
						runAfterApiConnected ();
				}
		}

		void StartOBBDownloadIfRequired ()
		{
				if (!GooglePlayDownloader.RunningOnAndroid ()) {
						Debug.Log ("OBB downloader only available on Android devices.");
						return;
				}

				// Main OBB path
				string expPath = GooglePlayDownloader.GetExpansionFilePath ();
				// With no external storage path the app quits.
				if (expPath == null) {
						Debug.LogError ("Cannot find external storage to store OBB content!");
						Application.Quit ();
				} else {
						string mainObbPath = GooglePlayDownloader.GetMainOBBPath (expPath);
						string patchObbPath = GooglePlayDownloader.GetPatchOBBPath (expPath);

						if (mainObbPath == null) {
								GooglePlayDownloader.FetchOBB ();
						} else {
								Debug.Log ("Main OBB path: " + mainObbPath);
						}
				}
		}

		void runAfterApiConnectionFailed ()
		{
		}

		void runAfterApiConnected ()
		{
				// Each outcome is queued on MainThreadDispatcher rather than run inside the
				// callback.
				GoogleSignin.TrySilentLogin (delegate {		
						// Login Succeed	
						MainThreadDispatcher.instance.Enqueue (runAfterLoginSucceed);
				}, delegate {
						// Login Failed	
						MainThreadDispatcher.instance.Enqueue (runAfterLoginFailed);
				}, delegate {	
						MainThreadDispatcher.instance.Enqueue (runAfterLoginNetworkError);
				});
		}

		void runAfterLoginSucceed ()
		{
				// Clears the network-error flag after a real login.
				PlayerPrefs.SetInt (ObdemexConsts.NETWORK_ERROR_LOGIN_SKIP_KEY, 0);
				SceneManager.LoadSceneAsync ("mainscene_v2");
				Screen.orientation = ScreenOrientation.Portrait;
		}

		void runAfterLoginFailed ()
		{
				PlayerPrefs.SetInt (ObdemexConsts.NETWORK_ERROR_LOGIN_SKIP_KEY, 0);
				// Marks a first login so the onboarding scene is shown.
				PlayerPrefs.SetInt (ObdemexConsts.IS_FIRST_LOGIN_KEY, 1);
				SceneManager.LoadSceneAsync ("onboardscreen");
		}

		void runAfterLoginNetworkError ()
		{
				// Records that login was skipped for a network error before entering the main
				// scene.
				PlayerPrefs.SetInt (ObdemexConsts.NETWORK_ERROR_LOGIN_SKIP_KEY, 1);
				SceneManager.LoadSceneAsync ("mainscene_v2");
		}
}
