/*
 * Keeps a process-wide list of the files in the capture directory, read from a Java
 * DirectoryWatcher whose change callback reaches AfterFileUpdate through MainThreadDispatcher.
 * GetFilesLength and GetFile skip names passed to HideFile and map visible indices onto the raw
 * list. Changes in the file count are announced as gallery notifications.
 */
using Obdemex.Capture;
using EVDELIA.Android;
using System.Collections.Generic;
using UnityEngine;
using Obdemex.Core;
using Obdemex.Core.Modules;

namespace Obdemex.Gallery
{
	public class AndroidGalleryWatcher
	{
		protected static AndroidGalleryWatcher _instance = null;
		private static AndroidJavaClass _fileUtilities;
		protected string _galleryPath;
		protected AndroidJavaObject _directoryWatcher;
		protected string[] _files = new string[0];
		protected List<string> _hidden = new List<string>();

		protected static AndroidJavaClass fileUtilities
		{
			get
			{
				if (null == _fileUtilities)
					_fileUtilities = new AndroidJavaClass("com.cydafen.androidutils.files.FileUtilities");
				return _fileUtilities;
			}
		}

		/// <summary>
		/// The singleton is created the first time the class is used. Its constructor queues one
		/// AfterFileUpdate so the list is filled without waiting for a change.
		/// </summary>
		static AndroidGalleryWatcher()
		{
			_instance = new AndroidGalleryWatcher();
		}

		private AndroidGalleryWatcher()
		{
			_instance = this;
			AndroidJavaRunnable afterFileUpdate = MainThreadDispatcher.GetAndroidRunnable(AfterFileUpdate);
			_galleryPath = AndroidFileUtils.GetExternalPublicDirectory(Capture.CaptureUtility.DIRECTORY_NAME);
			_directoryWatcher = new AndroidJavaObject("com.cydafen.androidutils.files.DirectoryWatcher", _galleryPath, afterFileUpdate);
			if (!_directoryWatcher.Call<bool>("isValid"))
				Debug.LogError("Directory Watcher was not created correctly.");

			MainThreadDispatcher.instance.Enqueue(AfterFileUpdate);
		}

		private void AfterFileUpdate()
		{
			// Only the count is compared. Growth notifies the system gallery about the first entry
			// and raises the new-content notification, a drop raises the deleted notification, and
			// an equal count raises nothing.
			int filesCountBefore = _files.Length;
			_files = _directoryWatcher.Call<string[]>("getFiles");
			if (_files.Length > filesCountBefore)
			{
				NotifyGalleryAboutFile(_instance._files[0]);
				NotificationManager.Invoke(GalleryProvider.ON_NEW_GALLERY_CONTENT_DETECTED);
			}
			else if (_files.Length < filesCountBefore)
			{
				NotificationManager.Invoke(GalleryProvider.ON_GALLERY_CONTENT_DELETED);
			}
		}

		public static bool VerifyRunning()
		{
			return _instance._directoryWatcher.Call<bool>("isValid");
		}

		public static int GetFilesLength()
		{
			return _instance._files.Length - _instance._hidden.Count;
		}

		public static string GetFile(int index)
		{
			if (index < _instance._files.Length)
			{
				int hiddenOffset = GetHiddenOffset(index);
				if (index + hiddenOffset < _instance._files.Length)
					return _instance._files[index + hiddenOffset];
			}
			return null;
		}

		/// <summary>
		/// Example: files [a,b,c,d] with b hidden and index 1 give offset 1 after scanning a, b and
		/// c, so GetFile(1) returns c. The break keeps the scan inside the array.
		/// </summary>
		protected static int GetHiddenOffset(int index)
		{
			int hiddenOffset = 0;
			if (_instance._hidden.Count == 0)
				return hiddenOffset;
			// Each hidden file pushes the end of the scan one raw entry further.
			for (int i = 0; i <= index + hiddenOffset; i++)
			{
				string currentFile = _instance._files[i];
				if (_instance._hidden.Contains(currentFile))
					hiddenOffset++;
				if ((i + 1) == _instance._files.Length)
					break;
			}
			return hiddenOffset;
		}

		public static void HideFile(string fileName)
		{
			// Names aren't checked for duplicates: hiding a name twice subtracts two from
			// GetFilesLength, and each UnhideFile removes one entry.
			_instance._hidden.Add(fileName);
		}

		public static void UnhideFile(string fileName)
		{
			_instance._hidden.Remove(fileName);
		}

		public static void NotifyGalleryAboutFile(string path)
		{
			AndroidJavaObject currentActivity = AndroidUtils.GetCurrentActivity();
			fileUtilities.CallStatic("notifyGalleryAboutFile", currentActivity, path);
			currentActivity.Dispose();
		}
	}
}
