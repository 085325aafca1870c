/*
 * Wraps WWW requests so that ones failing while offline are queued by URL and reissued later.
 * Request goes through the static instance to a coroutine that waits for the download only when
 * the device reports a connection. Failures other than 404 are queued and a single "No connection"
 * toast is shown. A once-per-second loop retries the queue whenever checkConnectivity is set: at
 * start, and again when the Android connectivity callback fires. If the stored skip key is 1, the
 * loop first attempts a silent Google login. A retry pings a server endpoint and, if it answers
 * without error, reissues each queued request.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EVDELIA.Android;
using UnityEngine.SceneManagement;

public class ConnectivityManager : MonoBehaviour {
	/// <summary>
	/// Set in Awake. The static Request, ShowRetryToast and NewContentDownloaded use it, so they
	/// need this component to have woken first.
	/// </summary>
	private static ConnectivityManager instance;

	/// <summary>
	/// Maps a failed URL to its callback. A later failure for the same URL overwrites the entry,
	/// and a success removes it.
	/// </summary>
	private Dictionary<string, System.Action<WWW>> queuedRequests;
	private bool newContentToastShown;
	private bool noConnectionToastShown;

	/// <summary>
	/// Returned by IsConnectedToInternet on every platform other than Android, so connectivity can
	/// be set from the Inspector.
	/// </summary>
	public bool TEST_isInternetConnected;

	private bool checkConnectivity = true;	

	private void Awake(){
		instance = this;
		queuedRequests = new Dictionary<string, System.Action<WWW>>();
	}

	private void Start(){
		RegisterConnectivityCallback();
		StartCoroutine(CheckConnectivity());
	}

	private IEnumerator CheckConnectivity(){
		while(true){
			if(checkConnectivity){
				bool needToLogin = PlayerPrefs.GetInt(ObdemexConsts.NETWORK_ERROR_LOGIN_SKIP_KEY) == 1;
				if(!needToLogin){
					Retry(false);
				} else {
					LoginAndRetry();
				}
				// Cleared after one attempt. Only OnConnectionAvailable sets it again, so the loop
				// does not retry every second.
				checkConnectivity = false;
			}
			yield return new WaitForSeconds(1);
		}
	}


	private bool IsConnectedToInternet(){
		if(Application.platform != RuntimePlatform.Android) return TEST_isInternetConnected;
		
		// The push and pop bracket the JNI local references made here, and the Java objects are
		// disposed explicitly before the frame is popped.
		AndroidJNI.PushLocalFrame(0);

		AndroidJavaObject activity = AndroidUtils.GetCurrentActivity();
		AndroidJavaClass MiscUtilities = new AndroidJavaClass("com.cydafen.androidutils.MiscUtilities");
		bool result = MiscUtilities.CallStatic<bool>("isConnectedToInternet", activity);
		
		activity.Dispose();
		MiscUtilities.Dispose();

		AndroidJNI.PopLocalFrame (System.IntPtr.Zero);

		return result;
	}
	
	private void RegisterConnectivityCallback(){
		if(Application.platform != RuntimePlatform.Android) return;

		AndroidJNI.PushLocalFrame(0);

		AndroidJavaObject activity = AndroidUtils.GetCurrentActivity();
		AndroidJavaClass MiscUtilities = new AndroidJavaClass("com.cydafen.androidutils.MiscUtilities");
		// The Java side is handed OnConnectionAvailable as a runnable, which only raises the flag
		// for the next loop pass.
		MiscUtilities.CallStatic("registerConnectivityCallback", activity, new AndroidJavaRunnable(OnConnectionAvailable));

		activity.Dispose();
		MiscUtilities.Dispose();

		AndroidJNI.PopLocalFrame (System.IntPtr.Zero);
	}

	private void OnConnectionAvailable(){
		checkConnectivity = true;
	}

	public static void Request(string url, System.Action<WWW> onCompleted){
		instance.MakeRequest(url, onCompleted);
	}

	private void MakeRequest(string url, System.Action<WWW> onCompleted){
		StartCoroutine(_MakeRequest(url, onCompleted));
	}

	private IEnumerator _MakeRequest(string url, System.Action<WWW> onCompleted){
		WWW www = new WWW (url);

		// When offline the download is not awaited, so www is normally not done yet and the
		// request is queued without calling onCompleted.
		if (IsConnectedToInternet ()) {
			yield return www;
		}
		
		if (!www.isDone || !string.IsNullOrEmpty (www.error)) {
			bool ignoreError = false;
			if(!string.IsNullOrEmpty (www.error)){
				// An error text starting with "404" is neither queued nor toasted, but onCompleted
				// still receives it.
				ignoreError = www.error.StartsWith("404");
			}

			if(!ignoreError){
				queuedRequests [url] = onCompleted;
				ShowFailureToast ();
			}
		} else {
			if (queuedRequests.ContainsKey (url)) {
				queuedRequests.Remove (url);
			}
		}

		if (www.isDone) {
			onCompleted (www);
		}
	}

	public static void ShowRetryToast(){
		instance.ShowFailureToast (true);
	}

	/// <summary>
	/// Shows the no-connection toast once, unless forced. Its button retries at once.
	/// </summary>
	private void ShowFailureToast(bool forced = false){
		// noConnectionToastShown is never cleared in this class, so without forced the toast
		// appears at most once for this instance.
		if(noConnectionToastShown && !forced) return;
		noConnectionToastShown = true;
		OldToastManager.instance.DisplayToast("No connection", "RETRY", delegate { }, Retry);
	}

	public void Retry(){
		Retry(true);
	}

	private void Retry(bool showToastOnFail){
		if (!IsConnectedToInternet ()) {
			if (showToastOnFail) {
				ShowFailureToast ();
			}
			return;
		}

		// Nothing queued means nothing to retry, so the server ping is skipped.
		if (queuedRequests.Keys.Count == 0)
			return;

		StartCoroutine(_Retry(showToastOnFail));
	}

	private IEnumerator _Retry(bool showToastOnFail){
		// The ping only decides whether to reissue; its body is not read.
		WWW www = new WWW (ObdemexPaths.SERVER_HAPPY_API);

		yield return www;

		if (string.IsNullOrEmpty (www.error)) {
			Log.e ("Connectivity Manager", "Retry called - no internet connection");
			foreach (string url in queuedRequests.Keys) {
				MakeRequest (url, queuedRequests [url]);
			}
		} else if(showToastOnFail) {
			ShowFailureToast ();
		}
	}

	public static void NewContentDownloaded(){
		if (instance.newContentToastShown)
			return;

		// Keeps newContentToastShown true for 180 seconds; calls during that window return early.
		instance.StartCoroutine(instance._NewContentDownloadedCooldown());
	}

	private IEnumerator _NewContentDownloadedCooldown(){
		newContentToastShown = true;
		yield return new WaitForSeconds(180);
		newContentToastShown = false;
	}

	private void LoginAndRetry(){
		// Success and failure continue through MainThreadDispatcher rather than inside the Java
		// runnables; the third runnable does nothing.
		GoogleSignin.TrySilentLogin(new AndroidJavaRunnable(()=>{
			MainThreadDispatcher.instance.Enqueue(new MainThreadDispatcher.DispatchTask(runAfterLoginSucceed));
		}), new AndroidJavaRunnable(()=>{
			MainThreadDispatcher.instance.Enqueue(new MainThreadDispatcher.DispatchTask(runAfterLoginFailed));
		}), new AndroidJavaRunnable(()=>{
			
		}));
	}

	private void runAfterLoginSucceed(){
		Retry(false);
	}

	private void runAfterLoginFailed(){
		string title = "Invalid Login";
		string message = "Something seems to have gone wrong with your authentication. Please return to the login screen, and login again.";
		AndroidDialog dialog = new AndroidDialog(title, message);
		// The dialog's only button queues a load of the firstscreen scene.
		dialog.SetPositive("Continue", ()=>{
			MainThreadDispatcher.instance.Enqueue(new MainThreadDispatcher.DispatchTask(delegate{
				SceneManager.LoadScene("firstscreen");
			}));
		});
		
		dialog.Show();
	}
}
