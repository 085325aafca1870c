/*
 * Records video clips and still images on Android by passing the camera's target render texture to
 * a native Java capture object, one frame at a time, from OnRenderObject. The public calls mostly
 * set _state, and OnRenderObject acts on that state at the next render: it starts a clip with its
 * audio, pushes one frame per Unity frame, stops a clip and records its length, or takes a
 * screenshot. SetUpDependencies must run before any native call, because it fetches the texture,
 * activity, native object, audio recorder and overlay material. Saving adds up the kept clip
 * lengths and hands that total, with the audio settings, to the native finish call. Start
 * registers handlers that log events through GAUtility.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
namespace Obdemex.Capture
{
	public class AndroidCaptureUtility : CaptureUtility
	{
		/// <summary>
		/// The camera's target texture. OnRenderObject does nothing while it is null, so no capture
		/// happens until SetUpDependencies finds a texture.
		/// </summary>
		internal RenderTexture _captureTexture;
		
		private float _startTime;
		private float _endTime;
		private float _currentDeltaTime;
		// The length of each clip kept for the video; an undo drops the last.
		private List<float> _clipLengths = new List<float>();
		
		/// <summary>
		/// Created once on the first successful setup and reused for every clip; clips are started,
		/// stopped, deleted, cleared and finished through calls on it.
		/// </summary>
		private AndroidJavaObject _captureUtilityNative;
		private AndroidJavaObject _currentActivity;
		
		private AndroidJavaClass _overlayUtility;

		/// <summary>
		/// Added to the camera's GameObject on first setup; each clip's audio goes to the file name
		/// the native object reports.
		/// </summary>
		private AudioAdditiveMixRecorder _audioRecorder;
		
		/// <summary>
		/// These bound only the latest clip, and GetLastVideoDuration reads them for the video
		/// timing event.
		/// </summary>
		private float _clipStartTime;
		private float _clipEndTime;
		
		public Texture _watermarkTexture;
		
		private WatermarkUtility _watermarkUtility;
		
		private Shader _overlayShader;
		private Material _overlayMaterial;

		/// <summary>
		/// Unity frame number of the last captured frame. OnRenderObject can run more than once in
		/// a frame, and this keeps it to one capture per frame.
		/// </summary>
		private int lastFrame;
		
		/// <summary>
		/// Each handler looks up HologramSceneManager with GetModuleNow when its notification
		/// fires, so the counts and poses logged are those of the scene at that moment.
		/// </summary>
		protected void Start()
		{
			Obdemex.Core.Modules.ModuleManager.instance.GetModule<Obdemex.Hologram.HologramSceneManager>();
			Core.NotificationManager.Register(Capture.CaptureManager.LOG_EVENTTIMING_SAVE_VIDEO, () => {	
				// The interval is in milliseconds: a latest clip of 4.2 s gives 4200.
				GAUtility.LogTiming(new TimingHitBuilder().SetTimingCategory("Create").SetTimingInterval((long) (GetLastVideoDuration() * 1000)).SetTimingName("Video").SetTimingLabel("Length"));
				GAUtility.LogEvent(new EventHitBuilder().SetEventCategory("Create").SetEventAction("Video").SetEventLabel("CutSceneCount - 1"));
				var mgr			= Obdemex.Core.Modules.ModuleManager.instance.GetModuleNow<Obdemex.Hologram.HologramSceneManager>();
				var numPeople	= mgr.GetHologramCount();
				string charCount	= "NumberOfCharacters - " + numPeople;
				GAUtility.LogEvent(new EventHitBuilder().SetEventCategory("Create").SetEventAction("Video").SetEventLabel(charCount));
				// One event is logged for each entry in the returned pose list.
				var uniqueCharacters = FetchCurrentScenePoses();
				foreach(var charName in uniqueCharacters)
				{
					GAUtility.LogEvent(new EventHitBuilder().SetEventCategory("Create").SetEventAction("UsedCharacterPose").SetEventLabel(charName));
				}
			});

			Core.NotificationManager.Register(Capture.CaptureManager.LOG_EVENT_SAVE_PHOTO, () => {	
				var mgr			= Obdemex.Core.Modules.ModuleManager.instance.GetModuleNow<Obdemex.Hologram.HologramSceneManager>();
				var numPeople	= mgr.GetHologramCount();
				string charCount	= "NumberOfCharacters - " + numPeople;
				GAUtility.LogEvent(new EventHitBuilder().SetEventCategory("Create").SetEventAction("Photo").SetEventLabel(charCount));
				var uniqueCharacters = FetchCurrentScenePoses();
				foreach(var charName in uniqueCharacters)
				{
					GAUtility.LogEvent(new EventHitBuilder().SetEventCategory("Create").SetEventAction("UsedCharacterPose").SetEventLabel(charName));
				}
			});
			
			Core.NotificationManager.Register(Capture.CaptureManager.IMAGE_CAPTURE_STARTED, () => {
				string orientation = "Landscape";
				// Only the two portrait orientations give "Portrait"; every other value is logged
				// as "Landscape".
				if (Screen.orientation == ScreenOrientation.Portrait || Screen.orientation == ScreenOrientation.PortraitUpsideDown)
				{
					orientation = "Portrait";
				}
				GAUtility.LogEvent(new EventHitBuilder().SetEventCategory("Create").SetEventAction("Photo").SetEventLabel("Orientation - " + orientation));
			});
			
			Core.NotificationManager.Register(Capture.CaptureManager.RECORDING_STARTED, () => {
				string orientation = "Landscape";
				if (Screen.orientation == ScreenOrientation.Portrait || Screen.orientation == ScreenOrientation.PortraitUpsideDown)
				{
					orientation = "Portrait";
				}
				GAUtility.LogEvent(new EventHitBuilder().SetEventCategory("Create").SetEventAction("Video").SetEventLabel("Orientation - " + orientation));
			});
		}
		
		protected string[] FetchCurrentScenePoses()
		{
			var obdemexSceneManager = Obdemex.Core.Modules.ModuleManager.instance.GetModuleNow<Obdemex.Hologram.HologramSceneManager>();
			return obdemexSceneManager.GetCurrentScenePoseList();
		}
		
		protected float GetLastVideoDuration()
		{
			return _clipEndTime - _clipStartTime;
		}

		public void OnRenderObject()
		{
			if (_captureTexture == null)
			{
				return;
			}

			switch (_state)
			{
			// State moves to CAPTURING first, so each later render pushes frames rather than
			// starting again.
			case State.STARTING:
				_state = State.CAPTURING;
				// _startTime and _endTime bound the current clip; STOPPING keeps its length.
				_startTime = Time.realtimeSinceStartup;
				_currentDeltaTime = 0f;	
				// The capture region starts at 0,0 and covers the whole texture.
				_captureUtilityNative.Call("start", 0, 0, _captureTexture.width, _captureTexture.height, _currentActivity);
				
				if (_audioRecorder != null)
				{
					string audioPath = _captureUtilityNative.Call<string>("getCurrentTempAudioFilename");
					_audioRecorder.StartRecording(audioPath);
				}
				
				_clipStartTime = Time.realtimeSinceStartup;
				break;
			case State.CAPTURING:
				// This check skips extra renders within the same Unity frame, so each frame is
				// sent to the native encoder once.
				if (Time.frameCount == lastFrame)
				{
					return;
				}

				lastFrame = Time.frameCount;

				_currentDeltaTime += Time.deltaTime;
				_captureUtilityNative.Call("captureFromTexture", _captureTexture.GetNativeTexturePtr().ToInt32());
				break;
			// The clip length comes from real time: a start at 10.0 and a stop at 14.5 adds 4.5 s.
			case State.STOPPING:
				_state = State.NONE;

				_endTime = Time.realtimeSinceStartup;
				_clipLengths.Add(_endTime - _startTime);
				_captureUtilityNative.Call("stop");

				if (_audioRecorder != null)
				{
					_audioRecorder.StopRecording();
				}

				_clipEndTime = Time.realtimeSinceStartup;
				break;
			case State.CAPTURING_IMAGE:
				if (Time.frameCount == lastFrame)
				{
					return;
				}

				lastFrame = Time.frameCount;
				
				// State is cleared before the native call, so the screenshot is taken only once.
				_state = State.NONE;

				_captureUtilityNative.Call("takeScreenshot", EVDELIA.Android.AndroidUtils.GetCurrentActivity(), _captureTexture.width, _captureTexture.height, _captureTexture.GetNativeTexturePtr().ToInt32(), CreateSavePath(".png"));
				// The watermark component added by CaptureImage is removed straight after the
				// screenshot call, so only this image gets the overlay.
				Destroy(_watermarkUtility);
				
				Core.NotificationManager.Invoke(Capture.CaptureManager.LOG_EVENT_SAVE_PHOTO);

				break;
			}
		}
		
		public override void CaptureImage()
		{	
			SetUpDependencies();

			// Stops a pending _CaptureImage, so a repeated call restarts the two-frame wait
			// instead of running two waits.
			StopAllCoroutines();

			var cameraManager		= Obdemex.Core.Modules.ModuleManager.instance.GetModuleNow<Obdemex.Camera.CameraManager>();
			if (cameraManager == null)
			{
				return;
			}
			
			if (_watermarkUtility != null)
			{
				Destroy(_watermarkUtility);
			}
			
			// A new component is added each time; any earlier one was destroyed above, so the
			// camera carries at most one from this class.
			_watermarkUtility = cameraManager.camera.gameObject.AddComponent<WatermarkUtility>();
			_watermarkUtility.overlayMaterial = _overlayMaterial;
			_watermarkUtility.watermarkTexture = _watermarkTexture;

			StartCoroutine(_CaptureImage());
		}
		
		/// <summary>
		/// Waits two frames before setting CAPTURING_IMAGE, so the texture is read only after the
		/// camera has rendered with the new watermark component attached.
		/// </summary>
		private IEnumerator _CaptureImage()
		{
			yield return null;
			yield return null;
			
			_state = State.CAPTURING_IMAGE;
		}

		/// <summary>
		/// Only sets the state; the native start happens on the next OnRenderObject. If the camera
		/// has no target texture, OnRenderObject returns early and nothing starts.
		/// </summary>
		public override void StartRecording()
		{
			SetUpDependencies();

			_state = State.STARTING;
		}

		/// <summary>
		/// Sets STOPPING whatever the current state is; the clip ends at the next render.
		/// </summary>
		public override void PauseRecording()
		{
			_state = State.STOPPING;
		}

		public override void SaveRecording(Action onSuccess, Action onFail)
		{
			AudioConfiguration audioConfiguration = AudioSettings.GetConfiguration();
			
			// The enum value is passed as the channel count, with Raw replaced by Stereo; Stereo
			// passes 2.
			int channels = (int) audioConfiguration.speakerMode;
			
			if (channels == (int) AudioSpeakerMode.Raw)
			{
				channels = (int) AudioSpeakerMode.Stereo;
			}

			// The length of the clips kept, in microseconds. For example, 2.5 s gives 2500000.
			long timestamp = (long) (_clipLengths.Sum() * 1000 * 1000);
			// Cleared right after summing, before the async save reports back, so the next video
			// starts with no clip lengths.
			_clipLengths.Clear();

			// Both callbacks are wrapped as Android runnables through MainThreadDispatcher before
			// going to the native save.
			_captureUtilityNative.Call("finishAsync", CreateSavePath(".mp4"), audioConfiguration.sampleRate, channels, timestamp, MainThreadDispatcher.GetAndroidRunnable(onSuccess), MainThreadDispatcher.GetAndroidRunnable(onFail));

			// The timing event fires as soon as the save is requested, not when it succeeds.
			Core.NotificationManager.Invoke(Capture.CaptureManager.LOG_EVENTTIMING_SAVE_VIDEO);
		}

		/// <summary>
		/// Drops every clip, both here and in the native object.
		/// </summary>
		public override void CancelRecording()
		{
			_state = State.NONE;
			_clipLengths.Clear();
			_captureUtilityNative.Call("clear");
		}

		/// <summary>
		/// Removes the last length and the last native clip together, which keeps the two lists in
		/// step.
		/// </summary>
		public override void UndoRecording()
		{
			_state = State.NONE;
			_clipLengths.RemoveAt(_clipLengths.Count - 1);
			_captureUtilityNative.Call("deleteLast");
		}

		internal string CreateSavePath(string extension)
		{
			// Every part except the year is padded to two digits, so hour 9, minute 5 and second 7
			// end the stamp with 090507.
			string current = string.Empty + DateTime.Now.Year.ToString("D4") + string.Empty + DateTime.Now.Month.ToString("D2") + 
				string.Empty + DateTime.Now.Day.ToString("D2") + string.Empty + DateTime.Now.Hour.ToString("D2") + 
					string.Empty + DateTime.Now.Minute.ToString("D2") + string.Empty + DateTime.Now.Second.ToString("D2");

			// The result is <public directory>/Obdemex/ObdemexMix_<stamp><extension>.
			string savePath = EVDELIA.Android.AndroidFileUtils.GetExternalPublicDirectory() + "/" + CaptureUtility.DIRECTORY_NAME + "/" 
				+ CaptureUtility.FILENAME_PREFIX + "_" + current + extension;
			
			return savePath;
		}

		/// <summary>
		/// Returns false when there is no camera manager or no target texture, and in that case
		/// sets none of the later fields. Each dependency is created only once, but the texture,
		/// the maximum duration and the overlay size are read again on every call.
		/// </summary>
		internal bool SetUpDependencies()
		{
			var cameraManager		= Obdemex.Core.Modules.ModuleManager.instance.GetModuleNow<Obdemex.Camera.CameraManager>();
			if (cameraManager == null)
			{
				return false;
			}

			_captureTexture = cameraManager.camera.targetTexture;
			
			if (_captureTexture == null)
			{
				return false;
			}

			if (_currentActivity == null)
			{
				_currentActivity = EVDELIA.Android.AndroidUtils.GetCurrentActivity();
			}
			
			if (_captureUtilityNative == null)
			{
				_captureUtilityNative = new AndroidJavaObject("com.cydafen.androidutils.capture.GLCaptureUtility2");
			}

			if (_audioRecorder == null)
			{
				_audioRecorder = cameraManager.camera.gameObject.AddComponent<AudioAdditiveMixRecorder>();
			}

			// The preference is a float truncated to an int, so 15.9 gives 15.
			_audioRecorder.maximumRecordingDuration = (int) Obdemex.Core.Preferences.GetFloat("__MAXIMUM_VIDEO_LENGTH");

			if (_overlayShader == null)
			{
				// The shader is loaded once, and the material below is built from it once.
				_overlayShader = Resources.Load("shaders/ImageWatermark") as Shader;
			}
			
			if (_overlayMaterial == null)
			{
				_overlayMaterial = new Material(_overlayShader);
			}

			if (_watermarkTexture != null)
			{
				// The texture ID is set only when the overlay class is first created, so a later
				// change to _watermarkTexture does not reach it.
				if (_overlayUtility == null)
				{
					_overlayUtility = new AndroidJavaClass("com.cydafen.androidutils.capture.GLCaptureOverlay");
					_overlayUtility.SetStatic<int>("textureID", _watermarkTexture.GetNativeTexturePtr().ToInt32());
				}
			
				// A texture narrower than it is tall, such as 1080×1920, gets scale 0.5; a
				// landscape texture gets 0.25.
				if (_captureTexture.width < _captureTexture.height)
				{
					_overlayUtility.SetStatic<float>("scale", 0.5f);
				}
				else
				{
					_overlayUtility.SetStatic<float>("scale", 0.25f);
				}
				
				_overlayUtility.SetStatic<float>("width", _captureTexture.width);
				_overlayUtility.SetStatic<float>("height", _captureTexture.height);
			}
			else
			{
				Debug.LogError("Watermark is not set...");
			}
			
			return true;
		}
	}
}
