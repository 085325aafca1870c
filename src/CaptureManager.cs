/*
 * Drives a multi-clip video recorder and still-image capture by passing each command to every
 * CaptureUtility in captureUtilities and announcing it through UnityEvents. StartRecording opens a
 * clip and starts the progress bar. PauseRecording stops the utilities, and at the end of that
 * frame SaveRecording asks them to save and resets the clip list. Update adds frame time to the
 * open clip and reports the summed time and pulsing icons while recording. Undo drops the newest
 * clip, or cancels everything when none would remain, and save results arrive through two private
 * callbacks that re-enable recording.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using EVDELIA.Android;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public class CaptureManager : MonoBehaviour {
	public ProgressBar progressBar;
	public List<CaptureUtility> captureUtilities;
	public List<CanvasGroup> recordingIcons;
	public UnityEvent onStartRecording;
	public IntEvent onPauseRecording;
	public UnityEvent onMaxLengthReached;
	public IntEvent onUndoRecording;
	public UnityEvent onCancelRecording;
	public UnityEvent onCaptureImage;
	public UnityEvent onPostCaptureImage;
	public StringEvent onRecordingTimeUpdated;
	public UnityEvent onStartSaveRecording;
	public UnityEvent onSaveRecordingSuccess;
	public UnityEvent onSaveRecordingFail;
	/// <summary>
	/// Number of clips opened since the last save or cancel. StartRecording counts it up and
	/// UndoRecording counts it down, while SaveRecording and CancelRecording set it back to zero.
	/// </summary>
	private int clipCount=0;
	private List<RecordingClip> recordingTimes = new List<RecordingClip>();
	private bool currentlyRecording = false;
	private RecordingClip currentClip;

	class RecordingClip {
		public float time;
		public float clipNo;
	}

	private bool recordingEnabled=true;

	public void EnableRecording(bool enable){
		recordingEnabled = enable;
	}

	public void Update(){
		if(currentlyRecording){
			// Only the newest clip grows; earlier clips keep the time they had when paused.
			currentClip.time += Time.deltaTime;
		}
		// Before the first StartRecording currentClip is null, so the label and icons are left
		// untouched.
		if(currentClip != null){
			if(currentlyRecording){
				// Total across all clips. ToString("00") rounds to whole seconds, so 7.6 s shows
				// as "00:08".
				float seconds = 0;
				foreach(RecordingClip r in recordingTimes){
					seconds += r.time;
				}
				onRecordingTimeUpdated.Invoke("00:"+seconds.ToString("00"));
				foreach(CanvasGroup c in recordingIcons){
					// Half the sine plus 0.5 keeps alpha between 0 and 1; the factor of four makes
					// one pulse last about 1.57 seconds.
					c.alpha = (Mathf.Sin(seconds * 4) / 2 + 0.5f);
				}

			} else {
				onRecordingTimeUpdated.Invoke(string.Empty);
				foreach(CanvasGroup c in recordingIcons){
					c.alpha = 0;
				}
			}
		}
    }

	//Capture images + video
	public void StartRecording () {
		if(!recordingEnabled){
			return;
		}
		
		// Prepare for the next recording
		clipCount++;
		currentlyRecording = true;
		currentClip = new RecordingClip();
		currentClip.time = 0;
		currentClip.clipNo = clipCount;
		recordingTimes.Add(currentClip);

		foreach(CaptureUtility utility in captureUtilities){
			utility.StartRecording();
		}
		
		onStartRecording.Invoke();		
		// The progress bar length comes from the stored maximum video length preference.
		progressBar.StartProgress(Obdemex.Core.Preferences.GetFloat("__MAXIMUM_VIDEO_LENGTH"));
	}
	
	public void PauseRecording(bool endReached){
		// The bool overload adds the max-length event after a normal pause.
		PauseRecording();
		onMaxLengthReached.Invoke();
	}
	
	public void PauseRecording () {
		currentlyRecording = false;
		foreach(CaptureUtility utility in captureUtilities){
			utility.PauseRecording();
		}
		progressBar.StopProgress();
		// Passes the zero-based index of the clip just paused, e.g. 0 after the first clip.
		onPauseRecording.Invoke(clipCount - 1);
		
		// Saving waits for the end of the current frame, so the pause reaches the utilities and
		// listeners first.
		StartCoroutine(_PauseAndSave());
	}
	
	IEnumerator _PauseAndSave(){
		yield return new WaitForEndOfFrame();
		SaveRecording();
	}
	
	
	public void SaveRecording () {
		foreach(CaptureUtility utility in captureUtilities){
			utility.SaveRecording(OnVideoSaveSucceeded, OnVideoSaveFailed);
		}
		onStartSaveRecording.Invoke();
		
		clipCount=0;

		OldBackButtonManager.ClearFromBackStack("UndoRecording_");
		// A fresh list lets the next StartRecording begin again at clip 1.
		recordingTimes = new List<RecordingClip>();
	}
	
	public void UndoRecording () {
		// If the clip being undone was the only one, or a save has left none, the whole recording
		// is cancelled. Otherwise at least one clip remains, so the last list entry below exists.
		clipCount--;
		if(clipCount <= 0){
			CancelRecording();
		} else {
			// adjust recording times
			foreach(CaptureUtility utility in captureUtilities){
				utility.UndoRecording();
			}
			recordingTimes.Remove(currentClip);
			currentClip = recordingTimes[recordingTimes.Count -1];
			onUndoRecording.Invoke(clipCount - 1);
		}
	}
	
	public void CancelRecording () {
		 clipCount =0;
		
		foreach(CaptureUtility utility in captureUtilities){
			utility.CancelRecording();
		}
		
		onCancelRecording.Invoke();
		OldBackButtonManager.ClearFromBackStack("UndoRecording_");
		recordingTimes = new List<RecordingClip>();
	}
	
	// Images
	
	public void CaptureImage(){
		if (Application.platform == RuntimePlatform.Android) {
			// On Android the activity's Java method is asked for storage permission; if it answers
			// false, no capture is attempted.
			bool requestResult = AndroidUtils.GetCurrentActivity().Call<bool>("requestStoragePermission");
			Log.e ("STORAGE:", requestResult + "");
			if (!requestResult) {
				return;
			}
		}
		
		StartCoroutine(_CaptureImage());
	}
	
	IEnumerator _CaptureImage () {
		onCaptureImage.Invoke();
		
		// The first frame end gives onCaptureImage listeners a rendered frame before the utilities
		// capture; the second lets a frame pass before onPostCaptureImage.
		yield return new WaitForEndOfFrame();
		
		foreach(CaptureUtility captureUtility in captureUtilities){
			captureUtility.CaptureImage();
		}
		
		yield return new WaitForEndOfFrame();
		
		onPostCaptureImage.Invoke();
	}
	
	// Callbacks
	
	private void OnVideoSaveSucceeded(){
		EnableRecording(true);
		onSaveRecordingSuccess.Invoke();
	}
	
	private void OnVideoSaveFailed(){
		// Each utility gets both callbacks from SaveRecording. Failure shows a toast, then
		// re-enables recording just as success does.
		OldToastManager.instance.DisplayToast("Video creation failed! Storage full?", "OK", ()=>{}, ()=>{});
		EnableRecording(true);
		onSaveRecordingFail.Invoke();
	}
}
