/*
 * Android gallery provider. It counts files through AndroidGalleryWatcher, shares a file through a
 * Java intent helper and deletes a file behind an undo toast. Start destroys the whole object when
 * the directory watcher isn't valid. Otherwise it registers handlers that log a Share event for a
 * video or a photo, and ShareFile raises those notifications.
 */
using EVDELIA.Android;
using System;
using System.IO;
using UnityEngine;
using Obdemex.Core;
using Obdemex.General;
using Obdemex.Core.Modules;

namespace Obdemex.Gallery
{
	public class AndroidGalleryProvider : GalleryProvider
	{
		private static Notification LOG_EVENT_SHARE_VIDEO = NotificationManager.Key();
		private static Notification LOG_EVENT_SHARE_PHOTO = NotificationManager.Key();

		protected void Start()
		{
			if (!AndroidGalleryWatcher.VerifyRunning())
			{
				Destroy(gameObject);
				return;
			}

			NotificationManager.Register(LOG_EVENT_SHARE_VIDEO, delegate ()
			{
				GAUtility.LogEvent(new EventHitBuilder().SetEventCategory("Share").SetEventAction("Video"));
			});
			NotificationManager.Register(LOG_EVENT_SHARE_PHOTO, delegate ()
			{
				GAUtility.LogEvent(new EventHitBuilder().SetEventCategory("Share").SetEventAction("Photo"));
			});
		}

		public override int GetFileCount()
		{
			return AndroidGalleryWatcher.GetFilesLength();
		}

		/// <summary>
		/// Reads the currently selected share target from the Java helper and logs it as a
		/// Share/Channel event with value 0.
		/// </summary>
		static void OnChooseSharing()
		{
			AndroidJavaClass intentUtility = new AndroidJavaClass("com.cydafen.androidutils.activities.IntentUtility");
			string lastShareTarget = intentUtility.CallStatic<string>("getCurrentSelectedProvider");
			GAUtility.LogEvent(new EventHitBuilder().SetEventCategory("Share").SetEventAction("Channel").SetEventLabel(lastShareTarget).SetEventValue(0));
		}
		//ANALYTICS
		protected static void OnShareTargetReceived()
		{
			AndroidJavaClass mainActivity = new AndroidJavaClass("com.cydafen.tango.player.MainActivity$ShareTargetReceiver");
			string lastShareTarget = mainActivity.GetStatic<string>("lastShareTarget");
			GAUtility.LogEvent(new EventHitBuilder().SetEventCategory("Share").SetEventAction("Channel").SetEventLabel(lastShareTarget).SetEventValue(0));
		}

		public override void ShareFile(string fileName)
		{
			// The MIME type follows the extension alone: names ending in ".mp4" are sent as
			// video/mp4, and every other file as image/png.
			string mimeType = "image/png";
			if (fileName.EndsWith(".mp4"))
			{
				mimeType = "video/mp4";
				NotificationManager.Invoke(LOG_EVENT_SHARE_VIDEO);
			}
			else
			{
				NotificationManager.Invoke(LOG_EVENT_SHARE_PHOTO);
			}

			// The local frame covers the activity and class references made here and is popped
			// after both are disposed. OnShareTargetReceived is passed to the Java side as the
			// callback runnable.
			AndroidJNI.PushLocalFrame(0);
			AndroidJavaObject currentActivity = AndroidUtils.GetCurrentActivity();
			AndroidJavaClass intentUtility = new AndroidJavaClass("com.cydafen.androidutils.activities.IntentUtility");
			intentUtility.CallStatic("shareIntent", currentActivity, fileName, mimeType, new AndroidJavaRunnable(OnShareTargetReceived));
			currentActivity.Dispose();
			intentUtility.Dispose();
			AndroidJNI.PopLocalFrame(IntPtr.Zero);
		}

		public override void DeleteFile(string fileName, System.Action onUndoCompleted, System.Action onDeleteStarted)
		{
			// The file is hidden from the watcher at once, so counts and indices skip it while the
			// toast is up. DeleteAfterToast unhides it before deleting, so the name isn't left in
			// the hidden list after the watcher's file list drops it.
			ModuleManager.instance.GetModule<ToastManager>(delegate (ToastManager toastManager)
			{
				AndroidGalleryWatcher.HideFile(fileName);
				onDeleteStarted();

				System.Action Undo = delegate ()
				{
					AndroidGalleryWatcher.UnhideFile(fileName);
					onUndoCompleted();
				};
				System.Action DeleteAfterToast = delegate ()
				{
					AndroidGalleryWatcher.UnhideFile(fileName);
					File.Delete(fileName);
					AndroidGalleryWatcher.NotifyGalleryAboutFile(fileName);
				};

				toastManager.DisplayToast("Deleted file", "UNDO", DeleteAfterToast, Undo);
			});
		}
	}
}
