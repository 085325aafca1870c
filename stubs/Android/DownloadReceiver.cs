// Stand-in for the maker's plugin class com.cydafen.androidutils.services.DownloadReceiver: the list of the device's downloads.
using System.Collections.Generic;
using Newtonsoft.Json;

namespace AndroidDevice
{
	[UnityEngine.JavaClass("com.cydafen.androidutils.services.DownloadReceiver")]
	public static class DownloadReceiver
	{
		/// <summary>localPath to percent, 0 to 100; 100 stays listed until the app acknowledges it. Lock it to use it.</summary>
		internal static readonly Dictionary<string, double> downloads = new Dictionary<string, double>();

		/// <summary>{localPath: percent}; "{}" when nothing is listed.</summary>
		public static string getCurrentDownloadsJson()
		{
			lock (downloads) return JsonConvert.SerializeObject(downloads);
		}
	}
}
