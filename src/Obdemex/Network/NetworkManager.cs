/*
 * Runs web requests as coroutines, keeps failed ones by URL and replays them once connectivity
 * returns. Start registers an Android callback that only raises checkConnectivity; the
 * CheckConnectivity loop sees the flag within a second and calls Retry, or calls LoginAndRetry
 * first when a stored preference asks for it. Retry needs a connection and a non-empty queue, then
 * pings the server and reissues each queued URL through MakeRequest, whose success removes it from
 * the queue. Failures show a no-connection toast whose button calls Retry.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text.RegularExpressions;
using System;
using UnityEngine;
using Obdemex.Core;
using Obdemex.Core.Modules;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Random = System.Random;

namespace Obdemex.Network
{
    public abstract class NetworkManager : IModule
    {
        /// <summary>
        /// Returned by IsConnectedToInternet on every platform except Android.
        /// </summary>
        public bool TEST_isInternetConnected;
        public FileGroupDownloader fileGroupDownloader;

        /// <summary>
        /// Starts true so the loop checks once at startup; OnConnectionAvailable sets it again.
        /// </summary>
        private bool checkConnectivity = true;
        /// <summary>
        /// Callbacks of failed requests keyed by URL, so a later failure for the same URL replaces
        /// the earlier callback. The dictionary is built in Awake, which must run before any
        /// request or retry.
        /// </summary>
        private Dictionary<string, Action<WWW>> queuedRequests;

        //something else should probably handle showing this...
        bool newContentToastShown = false;
        /// <summary>
        /// Every call in this class passes forced as false, so once this flag is set the class does
        /// not show the toast again.
        /// </summary>
        bool noConnectionToastShown = false;

        protected abstract void LoginAndRetry();

        private void Awake()
        {
            queuedRequests = new Dictionary<string, Action<WWW>>();
        }

        private void Start()
        {
            this.RegisterConnectivityCallback();
            StartCoroutine(CheckConnectivity());
        }

        private IEnumerator CheckConnectivity()
        {
            while (true)
            {
                if (checkConnectivity)
                {
                    // A stored value of 1 under this key routes through LoginAndRetry, which
                    // retries only after a successful login; any other value retries at once
                    // without a toast.
                    bool needToLogin = Obdemex.Core.Preferences.GetInt("__NETWORK_ERROR_LOGIN_SKIPPED") == 1;
                    if(!needToLogin)
                    {
                        Retry(false);
                    } else
                    {
                        LoginAndRetry();
                    }
                    
                    // Cleared after one attempt, so each connectivity notice causes at most one
                    // retry.
                    checkConnectivity = false;
                }

                yield return new WaitForSeconds(1);
            }
        }

        public bool IsConnectedToInternet()
        {
            if (Application.platform != RuntimePlatform.Android)
            {
                return (TEST_isInternetConnected);
            }

            // The local frame frees the JNI references created below when it is popped;
            // PopLocalFrame with IntPtr.Zero returns no reference from it.
            AndroidJNI.PushLocalFrame(0);
            AndroidJavaObject currentActivity = EVDELIA.Android.AndroidUtils.GetCurrentActivity();
            AndroidJavaClass miscUtils = new AndroidJavaClass("com.cydafen.androidutils.MiscUtilities");
            bool result = miscUtils.CallStatic<bool>("isConnectedToInternet", currentActivity);
            currentActivity.Dispose();
            miscUtils.Dispose();
            AndroidJNI.PopLocalFrame(IntPtr.Zero);

            return result;
        }

        private void RegisterConnectivityCallback()
        {
            if (Application.platform != RuntimePlatform.Android)
            {
                return;
            }

            AndroidJNI.PushLocalFrame(0);
            AndroidJavaObject currentActivity = EVDELIA.Android.AndroidUtils.GetCurrentActivity();
            AndroidJavaClass miscUtils = new AndroidJavaClass("com.cydafen.androidutils.MiscUtilities");
            // The Java callback only sets checkConnectivity; the retry itself runs from the Unity
            // coroutine on its next one-second tick.
            miscUtils.CallStatic("registerConnectivityCallback", currentActivity, new AndroidJavaRunnable(OnConnectionAvailable));
            currentActivity.Dispose();
            miscUtils.Dispose();
            AndroidJNI.PopLocalFrame(IntPtr.Zero);
        }

        private void OnConnectionAvailable()
        {
            checkConnectivity = true;
        }

        public void MakeRequest(string url, Action<WWW> onCompleted)
        {
            StartCoroutine(_MakeRequest(url, onCompleted));
        }

        IEnumerator _MakeRequest(string url, Action<WWW> onCompleted)
        {
            // The request starts when the WWW is constructed, but it is awaited only when a
            // connection is reported; otherwise it is usually still unfinished below, and the URL
            // is queued.
            WWW www = new WWW(url);

            if (IsConnectedToInternet())
            {
                yield return www;
            }

            // Unfinished or failed requests are queued for retry and raise the toast, except
            // errors whose text starts with "404", which are not queued.
            if (!www.isDone || !string.IsNullOrEmpty(www.error))
            {
                bool ignoreError = false;

                if (!String.IsNullOrEmpty(www.error))
                {
                    ignoreError = www.error.StartsWith("404");
                }

                if (!ignoreError)
                {
                    queuedRequests[url] = onCompleted;
                    ShowFailureToast(false);
                }
            }
            else
            {
                if (queuedRequests.ContainsKey(url))
                {
                    queuedRequests.Remove(url);
                }
            }

            if (www.isDone)
            {
                MainThreadDispatcher.instance.Enqueue(() =>
                {
                    onCompleted.Invoke(www);
                });
            }
        }

        /// <summary>
        /// Shows the no-connection toast once, unless forced. Its button retries at once.
        /// </summary>
        void ShowFailureToast(bool forced = false)
        {
            if (noConnectionToastShown && !forced)
            {
                return;
            }

            noConnectionToastShown = true;
            ModuleManager.instance.GetModule<General.ToastManager>(delegate (General.ToastManager toastManager)
            {
                // The first action does nothing; the second is the public Retry, which passes
                // true, so a failed retry requests this toast again, and the shown flag then
                // suppresses it.
                toastManager.DisplayToast("No connection", "RETRY", delegate () { }, Retry);
            });
        }

        public void Retry()
        {
            Retry(true);
        }

        private void Retry(bool showToastOnFail)
        {
            if (!IsConnectedToInternet())
            {
                if (showToastOnFail)
                {
                    ShowFailureToast(false);
                }

                return;
            }

            if (queuedRequests.Keys.Count == 0)
            {
                return;
            }

            StartCoroutine(_Retry(showToastOnFail));
        }

        private IEnumerator _Retry(bool showToastOnFail)
        {
            // A response from SERVER_HAPPY_API with no error is taken to mean the server is
            // reachable; each queued URL is then reissued with its saved callback and stays queued
            // until that request succeeds.
            WWW www = new WWW(ObdemexPaths.SERVER_HAPPY_API);
            yield return www;

            if (string.IsNullOrEmpty(www.error))
            {
                foreach (string url in queuedRequests.Keys)
                {
                    MakeRequest(url, queuedRequests[url]);
                }
            }
            else
            {
                if (showToastOnFail)
                {
                    ShowFailureToast(false);
                }
            }
        }

        private IEnumerator _NewContentDownloadedCooldown()
        {
            // Holds newContentToastShown true for 180 seconds, then clears it.
            newContentToastShown = true;
            yield return new WaitForSeconds(180f);
            newContentToastShown = false;
        }

        protected void runAfterLoginSucceed()
        {
            // Reached through LoginAndRetry after a successful login; retries without showing a
            // toast on failure.
            Retry(false);
        }

        protected void runAfterLoginFailed()
        {
            string Title = "Invalid Login";
            string Message = "Something seems to have gone wrong with your authentication. Please return to the login screen, and login again.";

            var popup = new EVDELIA.Android.AndroidDialog(Title, Message);

            // The dialog's Continue action loads the "firstscreen" scene through the main-thread
            // dispatcher.
            popup.SetPositive("Continue", () =>
            {
                MainThreadDispatcher.instance.Enqueue(()=>
                {
                    SceneManager.LoadScene("firstscreen");
                });
            });
            popup.Show();
        }

        /// <summary>
        /// Splits the text after the first '?' on '&amp;' and then on '=', without URL-decoding
        /// values. "x?a=1&amp;b" gives a="1" and b="". A pair such as "a=1=2" splits into three
        /// parts and keeps key a with an empty value. An empty input yields one entry with an empty
        /// key. Duplicate keys are all kept, since NameValueCollection.Add appends.
        /// </summary>
        public static NameValueCollection ParseQueryString(String s)
        {
            NameValueCollection nvc = new NameValueCollection();
            // remove anything other than query string from url
            if (s.Contains("?"))
            {
                s = s.Substring(s.IndexOf('?') + 1);
            }

            foreach (string vp in Regex.Split(s, "&"))
            {
                string[] singlePair = Regex.Split(vp, "=");
                if (singlePair.Length == 2)
                {
                    nvc.Add(singlePair[0], singlePair[1]);
                }
                else
                {
                    // only one key with no value specified in query string
                    nvc.Add(singlePair[0], string.Empty);
                }
            }

            return nvc;
        }
    }
}
