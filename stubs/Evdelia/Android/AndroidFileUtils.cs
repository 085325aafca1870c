// Stand-in for the EVDELIA SDK's AndroidFileUtils: the app's storage folders, taken from the device's data folder.
using UnityEngine;

namespace EVDELIA.Android
{
	public static class AndroidFileUtils
	{
		/// <summary>
		/// The app's private files folder: data folder/files.
		/// </summary>
		public static string GetInternalStorageDirectory()
		{
			return Host.Folder("files");
		}

		/// <summary>
		/// The shared storage root: data folder/sdcard.
		/// </summary>
		public static string GetExternalPublicDirectory()
		{
			return Host.Folder("sdcard");
		}

		public static string GetExternalPublicDirectory(string subdirectory)
		{
			return Host.Folder("sdcard/" + subdirectory);
		}

		/// <summary>
		/// The SDK ships no files of its own here; this only makes sure the files folder exists.
		/// </summary>
		public static void Unpack8iAssets()
		{
			GetInternalStorageDirectory();
		}
	}
}
