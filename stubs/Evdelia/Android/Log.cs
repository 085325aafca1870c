// Stand-in for the EVDELIA SDK's Android Log: it writes through the device's android.util.Log.
using UnityEngine;

namespace EVDELIA.Android
{
	public static class Log
	{
		public static void e(string tag, string message)
		{
			AndroidJavaClass log = new AndroidJavaClass("android.util.Log");
			log.CallStatic<int>("e", tag, message);
			log.Dispose();
		}
	}
}
