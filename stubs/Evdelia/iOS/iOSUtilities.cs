// Stand-in for the EVDELIA SDK's iOS helpers (iOSUtilities and the Assert extension): there is no iOS device here, so no download ever runs.
using UnityEngine;

namespace EVDELIA.iOS
{
	public static class iOSUtilities
	{
		public static void startDownload(string url, string localPath)
		{
			Debug.LogError("iOSUtilities: iOS downloads need an iOS device; " + url + " was not fetched");
		}

		public static bool isDownloading(string localPath)
		{
			return false;
		}

		public static long countOfBytesDownloadedToFile(string localPath)
		{
			return 0;
		}

		public static float proportionOfFileDownloaded(string localPath)
		{
			return 0f;
		}

		public static bool downloadDidSucceed(string localPath)
		{
			return false;
		}

		public static bool downloadDidFail(string localPath)
		{
			return false;
		}

		public static void cancelDownload(string localPath)
		{
		}
	}

	public static class AssertExtensions
	{
		/// <summary>
		/// Logs an error naming the component when the condition is false, as a failed Unity
		/// assertion does.
		/// </summary>
		public static void Assert(this Component component, bool condition)
		{
			if (!condition)
			{
				Debug.LogError("Assertion failed in " + component.name);
			}
		}
	}
}
