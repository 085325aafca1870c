using Obdemex.Capture;
using Obdemex.Gallery;
using Obdemex.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Obdemex.Scenes
{
	/// <summary>
	/// The capture and gallery module scenes: CaptureManager with its controls, the Android capture
	/// utility, GalleryManager with its open button and swipe gallery, and the Android gallery
	/// provider with its page prefab.
	/// </summary>
	internal static class CaptureGallery
	{
		/// <summary>
		/// CaptureManager with one button per action, the recording time, the pulsing recording
		/// icon and the recording-length bar. Record and pause take turns; undo, save and cancel
		/// show once a clip is recorded, until the clips are saved or dropped.
		/// </summary>
		public static void Capture()
		{
			// Qualified: the global CaptureManager of the older screens shadows the using.
			Obdemex.Capture.CaptureManager manager = SceneKit.Go<Obdemex.Capture.CaptureManager>("Capture", null);
			Transform canvas = SceneKit.Go<Canvas>("Canvas", manager.transform).transform;

			// Hidden at start, then bounced in by CaptureManager.
			CanvasGroupAnimator controls = SceneKit.UI<CanvasGroupAnimator>("CaptureControls", canvas);
			manager.animateOnEntry.Add(controls);
			SceneKit.Button("CaptureImageButton", controls.transform, manager, "CaptureImage");
			GameObject record = SceneKit.Button("StartRecordingButton", controls.transform, manager, "StartRecording").gameObject;
			GameObject pause = SceneKit.Button("PauseRecordingButton", controls.transform, manager, "PauseRecording").gameObject;
			pause.SetActive(false);
			GameObject clips = SceneKit.UI("ClipControls", controls.transform);
			clips.SetActive(false);
			SceneKit.Button("UndoRecordingButton", clips.transform, manager, "UndoRecording");
			SceneKit.Button("SaveRecordingButton", clips.transform, manager, "SaveRecording");
			SceneKit.Button("CancelRecordingButton", clips.transform, manager, "CancelRecording");

			manager.onStartRecording.AddPersistentListener(record, "SetActive", false);
			manager.onStartRecording.AddPersistentListener(pause, "SetActive", true);
			manager.onStartRecording.AddPersistentListener(clips, "SetActive", false);
			manager.onPauseRecording.AddPersistentListener(pause, "SetActive", false);
			manager.onPauseRecording.AddPersistentListener(record, "SetActive", true);
			manager.onPauseRecording.AddPersistentListener(clips, "SetActive", true);
			manager.onSaveRecording.AddPersistentListener(clips, "SetActive", false);
			manager.onCancelRecording.AddPersistentListener(clips, "SetActive", false);

			manager.onRecordingTimeUpdated.AddPersistentListener(SceneKit.Label("RecordingTime", canvas, ""), "text");
			CanvasGroup recordingIcon = SceneKit.UI<CanvasGroup>("RecordingIcon", canvas);
			recordingIcon.alpha = 0f;
			manager.recordingIcons.Add(recordingIcon);
			// CaptureManager stops the recording at the maximum length itself, so the bar only shows
			// the time.
			manager.progressBar = SceneKit.UI<ProgressBar>("ProgressBar", canvas);
			manager.progressBar.fillImage = SceneKit.UI<Image>("Fill", manager.progressBar.transform);
			manager.progressBar.fillImage.fillAmount = 0f;
		}

		/// <summary>
		/// The Android capture utility with the watermark it stamps on videos (a blank placeholder).
		/// It puts WatermarkUtility on the camera itself, for each photo.
		/// </summary>
		public static void CaptureUtility()
		{
			AndroidCaptureUtility utility = SceneKit.Go<AndroidCaptureUtility>("CaptureUtility", null);
			utility._watermarkTexture = new Texture2D(1, 1) { name = "Watermark" };
		}

		/// <summary>
		/// GalleryManager: the open button with its preview of the newest capture, and the gallery
		/// with its swipe scroll, "n/N" text and share, delete and close buttons.
		/// </summary>
		public static void Gallery()
		{
			GalleryManager manager = SceneKit.Go<GalleryManager>("Gallery", null);
			Transform canvas = SceneKit.Go<Canvas>("Canvas", manager.transform).transform;

			CanvasGroupAnimator openButton = SceneKit.UI<CanvasGroupAnimator>("OpenGalleryButton", canvas);
			openButton.gameObject.AddComponent<Button>().onClick.AddPersistentListener(manager, "OpenGallery");
			GalleryButtonPreview preview = openButton.gameObject.AddComponent<GalleryButtonPreview>();
			preview.galleryManager = manager;
			preview.image = SceneKit.UI<RawImage>("Thumbnail", openButton.transform);
			preview.video = SceneKit.UI<MediaPlayerCtrl>("Video", openButton.transform);
			manager.openGalleryButton = openButton;

			// Stays active while closed (transparent), so its pages keep loading.
			CanvasGroupAnimator ui = SceneKit.UI<CanvasGroupAnimator>("GalleryUi", canvas);
			ui.isActive = false;
			manager.galleryUiRoot = ui;
			// Pages are added by the scroll once GalleryManager gives it the provider's prefab.
			manager.galleryScroll = SceneKit.UI<OnDemandSwipeScrollController>("Scroll", ui.transform);
			manager.galleryScroll.positionText = SceneKit.Label("Position", ui.transform, "");
			SceneKit.Button("ShareCurrentButton", ui.transform, manager, "ShareCurrent");
			SceneKit.Button("DeleteCurrentButton", ui.transform, manager, "DeleteCurrent");
			SceneKit.Button("CloseGalleryButton", ui.transform, manager, "CloseGallery");
		}

		/// <summary>
		/// The Android gallery provider and its page prefab: the image, the video player with its
		/// seek bar, and the loading overlay.
		/// </summary>
		public static void GalleryProvider()
		{
			AndroidGalleryProvider provider = SceneKit.Go<AndroidGalleryProvider>("GalleryProvider", null);

			AndroidGalleryItem item = SceneKit.Prefab(SceneKit.UI<AndroidGalleryItem>("GalleryItem", null));
			// The scroll places its pages itself.
			item.autoSetPosition = false;
			item.canvasGroup = item.gameObject.AddComponent<CanvasGroupAnimator>();
			item.image = SceneKit.UI<RawImage>("Image", item.transform);
			item.video = SceneKit.UI<MediaPlayerCtrl>("Video", item.transform);
			item.progressBar = SceneKit.UI<MediaPlayerProgressBar>("ProgressBar", item.video.transform);
			item.loadingOverlay = SceneKit.UI("LoadingOverlay", item.transform);
			// Saved inactive: a page wakes only once the scroll has parented it, so Awake finds
			// the scroll.
			item.gameObject.SetActive(false);
			provider.galleryItem = item;
		}
	}
}
