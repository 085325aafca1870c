/*
 * Settings panel module. It shows the version name, hides the settings button during recording and
 * opens or closes the panel with a back-stack entry. It also signs out and reloads scene 0, and
 * opens a feedback page whose query carries account and version data. GetVersionInfo gathers
 * versions from Android, Tango and the native player interface into a struct that is serialized to
 * JSON for feedback.
 */
using Obdemex.Android;
using Obdemex.Capture;
using Obdemex.Core;
using Obdemex.Core.Modules;
using Obdemex.UI;
using EVDELIA.Android;
using EVDELIA.Interface;
using Newtonsoft.Json;
using System;
using System.Text;
using Tango;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Obdemex.General
{

    public class Settings : IModule
    {
        /// <summary>
        /// Field names become the JSON keys sent in SendFeedback.
        /// </summary>
        public struct VersionInfo
        {
            public int obdemex_versionNumber;
            public string obdemex_versionName;
            public string tango_ServiceVersion;
            public string player_version;
            public string player_gitHash;
            public string player_buildDate;
        }

        // #### Objects ####
        public CanvasGroupAnimator settingsUI;
        public CanvasGroupAnimator settingsButton;

        // #### UI ####
        public Text versionInfo;

        protected void Start()
        {
            var version = GetVersionInfo();
            this.versionInfo.text = version.obdemex_versionName;

            this.settingsButton.SetActive(true);
            NotificationManager.Register(Capture.CaptureManager.RECORDING_STARTED, delegate ()
            {
                this.settingsButton.gameObject.SetActive(false);
            });
            NotificationManager.Register(Capture.CaptureManager.RECORDING_STOPPED, delegate ()
            {
                this.settingsButton.gameObject.SetActive(true);
            });
        }

        public void Logout()
        {
            // After sign-out the stored login flag is emptied, then scene 0 is loaded in Single
            // mode, which unloads every open scene.
            GoogleSignin.Logout(MainThreadDispatcher.GetAndroidRunnable(delegate ()
            {
                Preferences.SetString("__USER_LOGGED_IN", string.Empty);
                // Reset application to initial scene.
                SceneManager.LoadScene(0, LoadSceneMode.Single);
            }));

        }

        public void OpenURL(string url)
        {
            Application.OpenURL(url);
        }

        public void SendFeedback()
        {
            // Email and name use EscapeDataString, which also escapes reserved characters such as
            // & and =; the version values below use EscapeUriString, which leaves those characters
            // as they are.
            String email = Uri.EscapeDataString(GoogleSignin.GetEmail());
            String name = Uri.EscapeDataString(GoogleSignin.GetDisplayName());
            String appversion = Uri.EscapeUriString(AndroidUtils.GetVersionName());
            VersionInfo version = GetVersionInfo();
            string versionInfo = Uri.EscapeUriString(JsonConvert.SerializeObject(version));
            // Cannot send a form through get so fill data and send
            string URL = "http://feedback.example/obdemex/feedback" + "?version=" + appversion + "&name=" + name + "&email=" + email + "&versionInfo=" + versionInfo;

            this.OpenURL(URL);
        }

        public VersionInfo GetVersionInfo()
        {
            VersionInfo versionInfo;
            versionInfo.obdemex_versionName = AndroidUtils.GetVersionName();
            versionInfo.obdemex_versionNumber = AndroidUtils.GetVersionCode();
            versionInfo.tango_ServiceVersion = TangoApplication.GetTangoServiceVersion();

            // Each key is read into a fresh buffer with a capacity of 256 characters.
            StringBuilder buf = new StringBuilder(256);
            EvdeliaPlayerInterfaceAPI.Player_GetInfo("VERSION", buf, buf.Capacity + 1);
            versionInfo.player_version = buf.ToString();

            buf = new StringBuilder(256);
            EvdeliaPlayerInterfaceAPI.Player_GetInfo("GIT_HASH", buf, buf.Capacity + 1);
            versionInfo.player_gitHash = buf.ToString();

            buf = new StringBuilder(256);
            EvdeliaPlayerInterfaceAPI.Player_GetInfo("BUILD_DATE", buf, buf.Capacity + 1);
            versionInfo.player_buildDate = buf.ToString();

            return versionInfo;
        }

        public void OpenSettings()
        {
            // Opening pushes a back-stack entry whose handler is CloseSettings.
            this.settingsUI.SetActive(true);
            BackButtonManager.AddToBackStack("Settings.OpenSettings", CloseSettings);
        }

        public void CloseSettings()
        {
            this.settingsUI.SetActive(false);
            BackButtonManager.ClearFromBackStack("Settings");
        }
    }

}
