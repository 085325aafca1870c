/*
 * Drives the recording and photo controls. The UI calls start, pause, undo, cancel, save and
 * capture; each call updates this class's clip list and counters, raises notifications and
 * UnityEvents, and is passed on to the CaptureUtility module delivered in Start. Update adds the
 * elapsed time to the current clip, shows the total, pulses the recording icons, and pauses and
 * saves once the total passes the maximum length. The counters here and the utility's own clip
 * list are reset together by undo, cancel and save, and _recordingEnabled blocks new recordings
 * while a save is in progress.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Obdemex.Capture
{
	/// <summary>
	/// Splits one video into clips: each start adds a RecordingClip and each pause stops it. Saving
	/// joins the clips into one video; reaching the maximum length stops and saves.
	/// </summary>
	public class CaptureManager : Obdemex.Core.Modules.IModule
	{
		public static readonly Core.Notification RECORDING_STARTED			= Core.NotificationManager.Key();
		public static readonly Core.Notification RECORDING_STOPPED			= Core.NotificationManager.Key();
		
		public static readonly Core.Notification IMAGE_CAPTURE_STARTED		= Core.NotificationManager.Key();
		public static readonly Core.Notification IMAGE_CAPTURE_STOPPED		= Core.NotificationManager.Key();

		public static readonly Core.Notification VIDEO_ASYNC_SAVING_STARTED	= Core.NotificationManager.Key();
		public static readonly Core.Notification VIDEO_ASYNC_SAVING_SUCCEEDED	= Core.NotificationManager.Key();
		public static readonly Core.Notification VIDEO_ASYNC_SAVING_FAILED	= Core.NotificationManager.Key();
		
		public static readonly Core.Notification LOG_EVENTTIMING_SAVE_VIDEO	= Core.NotificationManager.Key();
		public static readonly Core.Notification LOG_EVENT_SAVE_PHOTO		= Core.NotificationManager.Key();

		public List<CanvasGroup> recordingIcons;
		public ProgressBar progressBar;

		public List<Obdemex.UI.CanvasGroupAnimator> animateOnEntry;
		public UnityEvent onStartRecording;
		public IntEvent onPauseRecording;
		public UnityEvent onMaxLengthReached;
		public IntEvent onUndoRecording;
		public UnityEvent onCancelRecording;

		public UnityEvent onCaptureImage;

		public StringEvent onRecordingTimeUpdated;
		public UnityEvent onSaveRecording;

		/// <summary>
		/// Assigned when the module manager hands over the CaptureUtility module in Start.
		/// </summary>
		private CaptureUtility _captureUtility;

		private float _maximumLength;

		/// <summary>
		/// Set false by SaveRecording and set true again by either save callback.
		/// </summary>
		private bool _recordingEnabled = true;
		/// <summary>
		/// Number of clips in the current video, which is also the 1-based number of the latest
		/// clip.
		/// </summary>
		private int _clipCount;

		private bool _currentlyRecording;
		private List<RecordingClip> _recordingTimes = new List<RecordingClip>();

		private RecordingClip _currentClip;
		
		private void Start()
		{
			StartCoroutine(StartAnimation());

			Obdemex.Core.Modules.ModuleManager.instance.GetModule<CaptureUtility>(delegate(CaptureUtility x)
			{
				_captureUtility = x;
			});
		}
		
		/// <summary>
		/// Hides every animator at once, waits 0.5 s, then shows them one by one 0.15 s apart with
		/// a bounce, restoring each animator's own enter animation afterwards.
		/// </summary>
		private System.Collections.IEnumerator StartAnimation()
		{
			foreach (Obdemex.UI.CanvasGroupAnimator animator in animateOnEntry)
			{
				animator.SetActiveNow(false);
			}

			yield return new WaitForSeconds(.5f);

			foreach (Obdemex.UI.CanvasGroupAnimator animator in animateOnEntry)
			{
				yield return new WaitForSeconds(.15f);

				var old = animator.enterAnimation;
				animator.enterAnimation = Obdemex.UI.CanvasGroupAnimator.AnimationEnter.BOUNCE;
				animator.SetActive(true);
				animator.enterAnimation = old;
			}
		}

		public void Update()
		{
			if (_currentlyRecording)
			{
				_currentClip.time += Time.deltaTime;
			}

			if (_currentClip != null)
			{
				if (_currentlyRecording)
				{
					// The total is summed again every frame from all kept clips.
					float totalTime = 0f;

					foreach (RecordingClip rc in _recordingTimes)
					{
						totalTime += rc.time;
					}

					// Only seconds are shown, rounded to two digits: a total of 7.6 shows "00:08".
					onRecordingTimeUpdated.Invoke("00:" + totalTime.ToString("00"));

					foreach (CanvasGroup iconAlpha in recordingIcons)
					{
						// Alpha swings between 0 and 1; at t = 0 it is 0.5.
						iconAlpha.alpha = Mathf.Sin(totalTime * 4f) / 2f + 0.5f;
					}

					// The comparison is strict. PauseRecording(true) clears _currentlyRecording,
					// so this test passes only once per clip.
					if (totalTime > _maximumLength)
					{
						PauseRecording(true);
					}
				}
				else
				{
					onRecordingTimeUpdated.Invoke(string.Empty);

					foreach (CanvasGroup iconAlpha in recordingIcons)
					{
						iconAlpha.alpha = 0;
					}
				}
			}
		}
		
		public void StartRecording()
		{
			if (!_recordingEnabled)
			{
				return;
			}

			// Permissions are checked only on Android, and a refusal of either one returns before
			// any state changes.
			if (Application.platform == RuntimePlatform.Android)
			{
				bool audioPermission = EVDELIA.Android.AndroidUtils.GetCurrentActivity().Call<bool>("requestAudioPermission");

				if (!audioPermission)
				{
					return;
				}

				bool storagePermission = EVDELIA.Android.AndroidUtils.GetCurrentActivity().Call<bool>("requestStoragePermission");

				if (!storagePermission)
				{
					return;
				}
			}

			Core.NotificationManager.Invoke(RECORDING_STARTED);

			_clipCount++;

			_currentlyRecording = true;

			// The maximum length is read again at every start.
			_maximumLength = Core.Preferences.GetFloat("__MAXIMUM_VIDEO_LENGTH");

			_currentClip = new RecordingClip();
			_currentClip.time = 0f;
			_currentClip.clipNo = _clipCount;
			
			_recordingTimes.Add(_currentClip);
		
			if (progressBar != null)
			{
				// The bar goes on from the time of the clips kept so far.
				progressBar.StartProgress(Core.Preferences.GetFloat("__MAXIMUM_VIDEO_LENGTH"), _recordingTimes.Sum(c => c.time));
			}

			onStartRecording.Invoke();

			_captureUtility.StartRecording();
		}

		/// <summary>
		/// When the end is reached, the pause is followed by the max-length event and a delayed
		/// save.
		/// </summary>
		public void PauseRecording(bool endReached)
		{
			PauseRecording();

			if (endReached)
			{
				onMaxLengthReached.Invoke();
				StartCoroutine(_PauseAndSave());
			}
		}

		public void PauseRecording()
		{
			Core.NotificationManager.Invoke(RECORDING_STOPPED);

			_currentlyRecording = false;

			if (progressBar != null)
			{
				progressBar.StopProgress();
			}

			// Passes the zero-based index of the clip just paused: after the first clip,
			// _clipCount is 1 and 0 is sent.
			onPauseRecording.Invoke(_clipCount - 1);

			_captureUtility.PauseRecording();
		}
		
		/// <summary>
		/// Three end-of-frame waits give the capture utility renders in which to handle STOPPING
		/// before SaveRecording sums the clip lengths.
		/// </summary>
		private IEnumerator _PauseAndSave()
		{
			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();

			SaveRecording();
		}

		public void SaveRecording()
		{		
			_recordingEnabled = false;

			Core.NotificationManager.Invoke(VIDEO_ASYNC_SAVING_STARTED);
			onSaveRecording.Invoke();

			_captureUtility.SaveRecording(delegate()
			{
				_recordingEnabled = true;
				Core.NotificationManager.Invoke(VIDEO_ASYNC_SAVING_SUCCEEDED);
			}, delegate()
			{
				_recordingEnabled = true;
				Core.NotificationManager.Invoke(VIDEO_ASYNC_SAVING_FAILED);
			});
	
			// The counters are reset as soon as the save is requested, without waiting for its
			// callback.
			_clipCount = 0;

			_recordingTimes = new List<RecordingClip>();
		}

		public void UndoRecording()
		{
			// The count is decreased before the test. With 3 clips, an undo leaves 2, makes the
			// second clip current and sends 1 to onUndoRecording.
			_clipCount--;

			// Undoing the only clip, or with no clip left since a save, is handled as a cancel.
			if (_clipCount <= 0)
			{
				CancelRecording();
			}
			else
			{
				_captureUtility.UndoRecording();

				_recordingTimes.Remove(_currentClip);

				_currentClip = _recordingTimes[_recordingTimes.Count-1];
		
				onUndoRecording.Invoke(_clipCount - 1);
			}
		}

		public void CancelRecording()
		{
			_clipCount = 0;
			
			_captureUtility.CancelRecording();

			_recordingTimes = new List<RecordingClip>();
		
			onCancelRecording.Invoke();
		}

		public void CaptureImage()
		{
			if (Application.platform == RuntimePlatform.Android)
			{
				bool storagePermission = EVDELIA.Android.AndroidUtils.GetCurrentActivity().Call<bool>("requestStoragePermission");

				if (!storagePermission)
				{
					return;
				}
			}

			StartCoroutine(_CaptureImage());
		}

		/// <summary>
		/// The started notification and onCaptureImage fire two frames before the utility is asked
		/// to capture, and the stopped notification follows two frames after that.
		/// </summary>
		private IEnumerator _CaptureImage()
		{
			Core.NotificationManager.Invoke(IMAGE_CAPTURE_STARTED);
			
			onCaptureImage.Invoke();

			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();
			
			_captureUtility.CaptureImage();

			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();

			Core.NotificationManager.Invoke(IMAGE_CAPTURE_STOPPED);
		}

		internal class RecordingClip
		{
			internal float time;
			/// <summary>
			/// Stores the int clip count as a float.
			/// </summary>
			internal float clipNo;
		}
	}
}
