/*
 * Records video clips and still images from this object's camera on Android through a native
 * capture helper, and logs which characters and poses each clip showed. The public calls mostly
 * just set a state. OnPostRender acts on that state after the camera has drawn into renderTexture,
 * so GenerateRenderTexture must run first or nothing is captured. A clip goes STARTING, then
 * CAPTURING every frame, then STOPPING, which appends a LoggingClip. SaveRecording finishes the
 * native file asynchronously, while CancelRecording and UndoRecording drop all clips or the last
 * one. On iOS, the same states are stepped, but only timing, scene logging and audio stop happen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace EVDELIA.Android
{
	public class CaptureUtility : MonoBehaviour
	{
		/// <summary>
		/// The initializer matters. NONE is the enum's last value, so the default value of 0 would
		/// be STARTING and would begin a capture on the first render.
		/// </summary>
		private CaptureUtility.State state = CaptureUtility.State.NONE;

		private float startTime;

		/// <summary>
		/// Accumulates frame time while CAPTURING and is reset to zero at each start.
		/// </summary>
		private float currentDeltaTime;

		public Texture watermarkTexture;

		public RawImage rawImage;

		private RenderTexture renderTexture;

		/// <summary>
		/// This object is created only on Android, and every call to it in this class sits behind
		/// the same platform check.
		/// </summary>
		private AndroidJavaObject captureUtilityNative;

		private AndroidJavaObject currentActivity;

		private AudioAdditiveMixRecorder audioRecorder;

		/// <summary>
		/// Saved files go to the external public directory, under this folder, as prefix_stamp. The
		/// stamp has 14 digits: four for the year, then two each for month, day, hour, minute and
		/// second.
		/// </summary>
		public string publicStorageFolder = "garroto Tango Videos";

		public string videoFilePrefix = "8iVideo";

		public string imageFilePrefix = "8iPhoto";

		/// <summary>
		/// Holds one entry per finished clip, in recording order. UndoRecording removes the last
		/// entry, while CancelRecording, SaveRecording and GenerateRenderTexture clear the list.
		/// </summary>
		private List<CaptureUtility.LoggingClip> clipLoggingList = new List<CaptureUtility.LoggingClip>();

		/// <summary>
		/// Uses Time.time, so clip durations follow scaled game time.
		/// </summary>
		private float clipStartTime;

		private WatermarkUtility watermarkUtility;

		private Shader overlayShader;

		private Material overlayMaterial;

		private void Start()
		{
			this.currentActivity = AndroidUtils.GetCurrentActivity();
			if (Application.platform == RuntimePlatform.Android)
			{
				this.captureUtilityNative = new AndroidJavaObject("com.cydafen.androidutils.capture.GLCaptureUtility2");
			}
			this.audioRecorder = base.GetComponent<AudioAdditiveMixRecorder>();
			// The watermark material is built once here and handed to each WatermarkUtility that
			// CaptureImage adds.
			this.overlayShader = Resources.Load("shaders/ImageWatermark") as Shader;
			this.overlayMaterial = new Material(this.overlayShader);
		}

		public void GenerateRenderTexture()
		{
			if (!base.isActiveAndEnabled)
			{
				return;
			}
			int width = ResolutionUtility.currentResolution.width;
			int height = ResolutionUtility.currentResolution.height;
			// A zero stored resolution falls back to the screen size.
			if (width == 0 | height == 0)
			{
				width = Screen.width;
				height = Screen.height;
			}
			// Width and height are swapped to match orientation. In landscape, width ends up at
			// least height, and otherwise height ends up at least width. For example, 1080x1920 in
			// landscape becomes 1920x1080.
			if (Screen.orientation == ScreenOrientation.LandscapeLeft | Screen.orientation == ScreenOrientation.LandscapeRight)
			{
				if (width < height)
				{
					int swap = width;
					width = height;
					height = swap;
				}
			}
			else if (width > height)
			{
				int swap = width;
				width = height;
				height = swap;
			}
			// Texture size is the oriented size divided by SCREENSIZE_DIVISOR, with a 24-bit depth
			// buffer. The previous texture's memory is released.
			if (this.renderTexture != null)
			{
				this.renderTexture.Release();
			}
			this.renderTexture = new RenderTexture((int)(width / ObdemexConsts.SCREENSIZE_DIVISOR), (int)(height / ObdemexConsts.SCREENSIZE_DIVISOR), 24);
			// MSAA follows the quality settings but is at least 1, since 0 is not a valid
			// RenderTexture sample count.
			this.renderTexture.antiAliasing = Mathf.Max(QualitySettings.antiAliasing, 1);
			// The camera renders into this texture and the RawImage shows it, so the display and
			// the capture read the same pixels.
			base.GetComponent<Camera>().targetTexture = this.renderTexture;
			this.rawImage.texture = this.renderTexture;
			this.clipLoggingList.Clear();
			if (Application.platform == RuntimePlatform.Android)
			{
				AndroidJavaClass captureOverlay = new AndroidJavaClass("com.cydafen.androidutils.capture.GLCaptureOverlay");
				// The native overlay receives the watermark's GPU handle, a scale of 0.25 in
				// landscape or square and 0.5 in portrait, and the full oriented size rather than
				// the divided texture size.
				captureOverlay.SetStatic<int>("textureID", this.watermarkTexture.GetNativeTexturePtr().ToInt32());
				if (width >= height)
				{
					captureOverlay.SetStatic<float>("scale", 0.25f);
				}
				else
				{
					captureOverlay.SetStatic<float>("scale", 0.5f);
				}
				captureOverlay.SetStatic<float>("width", width);
				captureOverlay.SetStatic<float>("height", height);
			}
		}

		public void CaptureImage()
		{
			if (!base.isActiveAndEnabled)
			{
				return;
			}
			// Stopping coroutines cancels a pending _CaptureImage, so repeated calls take only one
			// shot. A fresh WatermarkUtility replaces any left from an earlier request.
			base.StopAllCoroutines();
			if (this.watermarkUtility != null)
			{
				UnityEngine.Object.Destroy(this.watermarkUtility);
			}
			this.watermarkUtility = base.gameObject.AddComponent<WatermarkUtility>();
			this.watermarkUtility.overlayMaterial = this.overlayMaterial;
			this.watermarkUtility.watermarkTexture = this.watermarkTexture;
			base.StartCoroutine(this._CaptureImage());
		}

		/// <summary>
		/// Waits two frames before flagging the shot, which gives the newly added WatermarkUtility
		/// those frames to run. OnPostRender then takes the shot and destroys the component.
		/// </summary>
		private IEnumerator _CaptureImage()
		{
			yield return null;
			yield return null;
			this.state = CaptureUtility.State.CAPTURING_IMAGE;
		}

		public void StartRecording()
		{
			if (!base.isActiveAndEnabled)
			{
				return;
			}
			// Only sets the state. On Android, the native start and audio recording begin at the
			// next OnPostRender.
			this.state = CaptureUtility.State.STARTING;
		}

		public void PauseRecording()
		{
			if (!base.isActiveAndEnabled)
			{
				return;
			}
			// OnPostRender handles STOPPING once: it stops native and audio capture, logs the
			// clip, and returns to NONE.
			this.state = CaptureUtility.State.STOPPING;
		}

		public void SaveRecording(Action onSuccess, Action onFail)
		{
			if (!base.isActiveAndEnabled)
			{
				return;
			}
			if (Application.platform == RuntimePlatform.Android)
			{
				// The stamp uses local time.
				string stamp = string.Empty + DateTime.Now.Year.ToString("D4") + string.Empty + DateTime.Now.Month.ToString("D2") + string.Empty + DateTime.Now.Day.ToString("D2") + string.Empty + DateTime.Now.Hour.ToString("D2") + string.Empty + DateTime.Now.Minute.ToString("D2") + string.Empty + DateTime.Now.Second.ToString("D2");
				string externalPublicDirectory = AndroidFileUtils.GetExternalPublicDirectory();
				string videoPath = string.Concat(new string[] { externalPublicDirectory, "/", this.publicStorageFolder, "/", this.videoFilePrefix, "_", stamp, ".mp4" });
				AudioConfiguration configuration = AudioSettings.GetConfiguration();
				// The speaker-mode enum value is passed as the channel count, with Raw (0) sent as
				// Stereo (2).
				int channels = (int)configuration.speakerMode;
				if (channels == (int)AudioSpeakerMode.Raw)
				{
					channels = (int)AudioSpeakerMode.Stereo;
				}
				// The completion callbacks may arrive off Unity's main thread, so both are queued
				// to MainThreadDispatcher. On success, the file is first registered with the
				// gallery, then onSuccess runs.
				this.captureUtilityNative.Call("finishAsync", new object[] { videoPath, configuration.sampleRate, channels, new AndroidJavaRunnable(() => MainThreadDispatcher.instance.Enqueue(() => {
					PreviewFileUtility.NotifyGalleryAboutFile(videoPath);
					onSuccess();
				})), new AndroidJavaRunnable(() => MainThreadDispatcher.instance.Enqueue(() => onFail())) });
				// Recording is turned off on the CaptureManager as soon as the finish is
				// requested, before the native callback reports the result.
				CaptureManager captureManager = UnityEngine.Object.FindObjectOfType<CaptureManager>();
				if (captureManager != null)
				{
					captureManager.EnableRecording(false);
				}
			}
			string cutSceneLabel = (this.clipLoggingList.Count < 5 ? string.Format("CutSceneCount - {0}", this.clipLoggingList.Count) : "CutSceneCount - 5+");
			// The total is the sum of the logged clip durations. This logging and clearing runs on
			// every platform, not only Android.
			float totalDuration = this.clipLoggingList.Aggregate<CaptureUtility.LoggingClip, float>(0f, (float total, CaptureUtility.LoggingClip clip) => total + clip.duration);
			UnityEngine.Debug.Log(string.Concat("FINISH RECORDING VIDEO WITH DURATION: ", totalDuration));
			this.clipLoggingList.Clear();
		}

		public void CancelRecording()
		{
			if (!base.isActiveAndEnabled)
			{
				return;
			}
			if (Application.platform == RuntimePlatform.Android)
			{
				this.captureUtilityNative.Call("clear");
			}
			this.clipLoggingList.Clear();
		}

		public void UndoRecording()
		{
			if (!base.isActiveAndEnabled)
			{
				return;
			}
			if (Application.platform == RuntimePlatform.Android)
			{
				this.captureUtilityNative.Call("deleteLast");
			}
			// The guard makes undo on an empty list a no-op on the managed side, while the native
			// deleteLast has still been called.
			if (this.clipLoggingList.Count > 0)
			{
				this.clipLoggingList.RemoveAt(this.clipLoggingList.Count - 1);
			}
		}

		/// <summary>
		/// Runs after this object's camera has rendered, so renderTexture holds the finished frame
		/// when its handle is passed on.
		/// </summary>
		private void OnPostRender()
		{
			if (!base.isActiveAndEnabled)
			{
				return;
			}
			// Nothing is captured until GenerateRenderTexture has created the texture.
			if (this.renderTexture == null)
			{
				return;
			}
			if (Application.platform == RuntimePlatform.Android)
			{
				switch (this.state)
				{
					case CaptureUtility.State.STARTING:
					{
						this.state = CaptureUtility.State.CAPTURING;
						this.startTime = Time.realtimeSinceStartup;
						this.currentDeltaTime = 0f;
						// The capture region is the whole renderTexture, starting at origin 0,0.
						// Audio goes to the temporary file name the native helper reports.
						this.captureUtilityNative.Call("start", new object[] { 0, 0, this.renderTexture.width, this.renderTexture.height, this.currentActivity });
						if (this.audioRecorder != null)
						{
							string audioPath = this.captureUtilityNative.Call<string>("getCurrentTempAudioFilename");
							this.audioRecorder.StartRecording(audioPath);
						}
						this.clipStartTime = Time.time;
						break;
					}
					case CaptureUtility.State.CAPTURING:
					{
						this.currentDeltaTime += Time.deltaTime;
						// On each rendered frame while capturing, the texture's native handle is
						// passed for the helper to read.
						this.captureUtilityNative.Call("captureFromTexture", new object[] { this.renderTexture.GetNativeTexturePtr().ToInt32() });
						break;
					}
					case CaptureUtility.State.CAPTURING_IMAGE:
					{
						ARSceneManager arSceneManager = UnityEngine.Object.FindObjectOfType<ARSceneManager>();
						int assetMarkerCount = arSceneManager.GetAssetMarkerCount();
						string characterCountLabel = (assetMarkerCount < 5 ? string.Format("NumberOfCharacters - {0}", assetMarkerCount) : "NumberOfCharacters - 5+");
						AssetMarker[] assetMarkers = UnityEngine.Object.FindObjectsOfType<AssetMarker>();
						for (int i = 0; i < assetMarkers.Length; i++)
						{
							assetMarkers[i].LogCurrentScene("Create", "UsedCharacterPose");
						}
						// The state is reset before the screenshot, so each request yields one
						// image.
						this.state = CaptureUtility.State.NONE;
						string stamp = string.Empty + DateTime.Now.Year.ToString("D4") + string.Empty + DateTime.Now.Month.ToString("D2") + string.Empty + DateTime.Now.Day.ToString("D2") + string.Empty + DateTime.Now.Hour.ToString("D2") + string.Empty + DateTime.Now.Minute.ToString("D2") + string.Empty + DateTime.Now.Second.ToString("D2");
						string externalPublicDirectory = AndroidFileUtils.GetExternalPublicDirectory();
						string imagePath = string.Concat(new string[] { externalPublicDirectory, "/", this.publicStorageFolder, "/", this.imageFilePrefix, "_", stamp, ".png" });
						// The PNG is taken from renderTexture at its divided size, after which the
						// watermark component is removed.
						this.captureUtilityNative.Call("takeScreenshot", new object[] { AndroidUtils.GetCurrentActivity(), this.renderTexture.width, this.renderTexture.height, this.renderTexture.GetNativeTexturePtr().ToInt32(), imagePath });
						UnityEngine.Object.Destroy(this.watermarkUtility);
						break;
					}
					case CaptureUtility.State.STOPPING:
					{
						this.state = CaptureUtility.State.NONE;
						this.captureUtilityNative.Call("stop");
						if (this.audioRecorder != null)
						{
							this.audioRecorder.StopRecording();
						}
						// The clip gets one actor entry for each name and pose pair from every
						// AssetMarker. Poses is indexed by the count of names, so the two lists
						// must be the same length.
						CaptureUtility.LoggingClip loggingClip = new CaptureUtility.LoggingClip();
						AssetMarker[] assetMarkers = UnityEngine.Object.FindObjectsOfType<AssetMarker>();
						for (int j = 0; j < assetMarkers.Length; j++)
						{
							AssetMarker assetMarker = assetMarkers[j];
							assetMarker.GetCurrentSceneNamesAndPoses(out List<string> names, out List<string> poses);
							for (int k = 0; k < names.Count; k++)
							{
								CaptureUtility.LoggingActor loggingActor = new CaptureUtility.LoggingActor
								{
									name = names[k],
									pose = poses[k]
								};
								loggingClip.actors.Add(loggingActor);
							}
						}
						// Duration runs from the STARTING frame to the STOPPING frame. For
						// example, starting at 10.0 s and stopping at 13.5 s gives 3.5.
						loggingClip.duration = Time.time - this.clipStartTime;
						this.clipLoggingList.Add(loggingClip);
						break;
					}
				}
			}
			else if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				this.iOSCapturePipeline();
			}
		}

		private void iOSCapturePipeline()
		{
			switch (this.state)
			{
				case CaptureUtility.State.STARTING:
				{
					UnityEngine.Debug.Log("iOS: Capture state STARTING");
					this.state = CaptureUtility.State.CAPTURING;
					this.startTime = Time.realtimeSinceStartup;
					this.currentDeltaTime = 0f;
					break;
				}
				case CaptureUtility.State.CAPTURING:
				{
					UnityEngine.Debug.Log("iOS: Capture state CAPTURING");
					this.currentDeltaTime += Time.deltaTime;
					break;
				}
				case CaptureUtility.State.CAPTURING_IMAGE:
				{
					UnityEngine.Debug.Log("iOS: Capture state CAPTURING_IMAGE");
					ARSceneManager arSceneManager = UnityEngine.Object.FindObjectOfType<ARSceneManager>();
					int assetMarkerCount = arSceneManager.GetAssetMarkerCount();
					string characterCountLabel = (assetMarkerCount < 5 ? string.Format("NumberOfCharacters - {0}", assetMarkerCount) : "NumberOfCharacters - 5+");
					AssetMarker[] assetMarkers = UnityEngine.Object.FindObjectsOfType<AssetMarker>();
					for (int i = 0; i < assetMarkers.Length; i++)
					{
						assetMarkers[i].LogCurrentScene("Create", "UsedCharacterPose");
					}
					this.state = CaptureUtility.State.NONE;
					string stamp = string.Empty + DateTime.Now.Year.ToString("D4") + string.Empty + DateTime.Now.Month.ToString("D2") + string.Empty + DateTime.Now.Day.ToString("D2") + string.Empty + DateTime.Now.Hour.ToString("D2") + string.Empty + DateTime.Now.Minute.ToString("D2") + string.Empty + DateTime.Now.Second.ToString("D2");
					break;
				}
				case CaptureUtility.State.STOPPING:
				{
					UnityEngine.Debug.Log("iOS: Capture state STOPPING");
					this.state = CaptureUtility.State.NONE;
					if (this.audioRecorder != null)
					{
						this.audioRecorder.StopRecording();
					}
					break;
				}
			}
		}

		/// <summary>
		/// Holds one on-screen character's name and pose within a logged clip.
		/// </summary>
		private class LoggingActor
		{
			public string name;

			public string pose;
		}

		private class LoggingClip
		{
			public List<CaptureUtility.LoggingActor> actors = new List<CaptureUtility.LoggingActor>();

			public float duration;

			/// <summary>
			/// Sends one event per actor, labelled "name - pose", with a value of 0.
			/// </summary>
			public void LogEvent(GoogleAnalyticsV3 GA, string categoryName, string eventName)
			{
				foreach (CaptureUtility.LoggingActor actor in this.actors)
				{
					GA.LogEvent(categoryName, eventName, string.Concat(actor.name, " - ", actor.pose), 0);
				}
			}
		}

		/// <summary>
		/// The declaration order sets the values, so STARTING is 0 and therefore the default. See
		/// the state field.
		/// </summary>
		private enum State
		{
			STARTING,
			CAPTURING,
			CAPTURING_IMAGE,
			STOPPING,
			NONE
		}
	}
}
