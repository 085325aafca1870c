/*
 * Small helpers for UI events: open a link, vibrate, and build a feedback link. That link carries
 * the signed-in user's name and email plus a JSON summary of version details. The details come
 * from the platform helpers, the Tango service and the native player.
 */
using UnityEngine;
using Newtonsoft.Json;
using System.Text;
using EVDELIA.Interface;
using Tango;

public class SceneUtilities : MonoBehaviour
{
    /// <summary>
    /// Serialized by JsonConvert, so these field names become the JSON keys sent with feedback.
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

    public void OpenURL(string url)
    {
        Application.OpenURL(url);
    }

    public void SendFeedback()
    {
        // Name and email go through EscapeDataString, so characters such as & and = are
        // percent-encoded inside the query.
        string email = System.Uri.EscapeDataString(EVDELIA.Android.GoogleSignin.GetEmail());
        string userName = System.Uri.EscapeDataString(EVDELIA.Android.GoogleSignin.GetDisplayName());
        string obdemexBuildNum = System.Uri.EscapeUriString(EVDELIA.Android.AndroidUtils.GetVersionName());
        VersionInfo vInfo = GetVersionInfo();
        string externalInfo = System.Uri.EscapeUriString(JsonConvert.SerializeObject(vInfo));

        string feedbackUrl = "http://feedback.example/obdemex/feedback?version=" + obdemexBuildNum + "&name=" + userName + "&email=" + email + "&versionInfo=" + externalInfo;
        OpenURL(feedbackUrl);
    }

    public void Vibrate(int msec)
    {
        EVDELIA.Android.AndroidUtils.Vibrate(msec);
    }

    public VersionInfo GetVersionInfo()
    {
        VersionInfo vInfo = new VersionInfo();

        vInfo.obdemex_versionName = EVDELIA.Android.AndroidUtils.GetVersionName();
        vInfo.obdemex_versionNumber = EVDELIA.Android.AndroidUtils.GetVersionCode();

        vInfo.tango_ServiceVersion = TangoApplication.GetTangoServiceVersion();

        // The player keys VERSION, GIT_HASH and BUILD_DATE are each read into their own new
        // builder of capacity 256.
        StringBuilder buffer = new StringBuilder(256);
        EvdeliaPlayerInterfaceAPI.Player_GetInfo("VERSION", buffer, buffer.Capacity + 1);
        vInfo.player_version = buffer.ToString();

        buffer = new StringBuilder(256);
        EvdeliaPlayerInterfaceAPI.Player_GetInfo("GIT_HASH", buffer, buffer.Capacity + 1);
        vInfo.player_gitHash = buffer.ToString();

        buffer = new StringBuilder(256);
        EvdeliaPlayerInterfaceAPI.Player_GetInfo("BUILD_DATE", buffer, buffer.Capacity + 1);
        vInfo.player_buildDate = buffer.ToString();

        return vInfo;
    }
}
