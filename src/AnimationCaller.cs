/*
 * Wraps the object's legacy Animation so clips can be played forward, reversed, looped or forced,
 * and remembers the last request so repeats are skipped. Every play made through _Play records
 * lastClipName, with a "-" prefix for reverse plays. FinishCurrentAnimation strips that prefix,
 * and FinishAnimation then samples the clip at its end, or at its start when it was reversed.
 * Disabling the component snaps the current clip to that finished pose.
 */
using UnityEngine;
using System.Collections;

public class AnimationCaller : MonoBehaviour {

	private Animation _animation;

	private string lastClipName;
	private bool lastClipReversed;

	/// <summary>
	/// Without an Animation, later calls have nothing to drive, so the component destroys itself.
	/// The default clip seeds lastClipName, so a first Play of that clip is skipped.
	/// </summary>
	internal void Awake() {
		_animation = GetComponent<Animation> ();
		if (_animation == null) {
			Destroy (this);
			return;
		}
		if (_animation.clip != null) 
			lastClipName = _animation.clip.name;
			
	}

	internal void OnDisable() {
		FinishCurrentAnimation ();
	}

	public void FinishCurrentAnimation() {
		// A reversed play is stored with its "-" prefix, which the clip's name lacks.
		var lastClip = lastClipReversed ? lastClipName.Substring (1) : lastClipName;
		FinishAnimation (lastClip);
	}

	public void FinishAnimation(string clipName) {
		if (_animation == null)
			return;

		if (string.IsNullOrEmpty (clipName))
			return;

		if (_animation[clipName] == null) return;

		if (lastClipReversed && clipName.Length < 2) return;

		if (lastClipReversed) {
			_animation [clipName].time = 0;
			_animation [clipName].speed = 0;
		}
		else {
			_animation [clipName].time = _animation [clipName].length;
			_animation [clipName].speed = 1;
		}

		_animation [clipName].enabled = true;
		_animation.Sample ();
	}

	public void Stop() {
		_animation.Stop ();
	}

	public void FinishCurrentAndPlayNext(string clipName) {
		FinishCurrentAnimation ();
		_Play (clipName, false, 1, WrapMode.Once);
	}

	public void Play(string clipName) {
		_Play (clipName, false, 1, WrapMode.Once);
	}

	public void PlayLooped(string clipName) {
		_Play (clipName, false, 1, WrapMode.Loop);
	}

	public void PlayForced(string clipName) {
		_Play (clipName, true, 1, WrapMode.Once);
	}

	public void PlayReverse(string clipName) {
		_Play (clipName, false, -1, WrapMode.Once);
	}

	public void PlayReverseForced(string clipName) {
		_Play (clipName, true, -1, WrapMode.Once);
	}

	public void PlayNextFrame(string animationName) {
		StartCoroutine (DelayedPlay (animationName, 1));
	}
	/// <summary>
	/// This calls Animation.Play directly, so lastClipName and lastClipReversed are left unchanged.
	/// </summary>
	IEnumerator DelayedPlay(string animationName,int framesDelayed) {
		while (framesDelayed>0) {
			framesDelayed--;
			yield return null;
		}
		if (_animation != null) _animation.Play (animationName);
	}

	private void _Play(string clipName, bool allowDuplicates, float speed=1f, WrapMode wrapMode=WrapMode.Once) {
		if (_animation == null) return;
		// For example, after PlayReverse("Open") lastClipName is "-Open", so a second
		// PlayReverse("Open") returns early, while Play("Open") still runs.
		var reverse = speed < 0 ? "-" : string.Empty;
		if (reverse + clipName == lastClipName && !allowDuplicates)
			return;

		if (_animation != null && _animation [clipName] != null) {
			_animation [clipName].speed = speed;
			_animation [clipName].wrapMode = wrapMode;
			// A reverse play of a clip that sits at time 0 and isn't playing is moved to the
			// clip's end, so it has frames to rewind through.
			if (_animation [clipName].time == 0 && !_animation.isPlaying && speed < 0)
				_animation [clipName].time = _animation [clipName].length;
			_animation.Play (clipName);
		}

		lastClipReversed = speed < 0;
		lastClipName = reverse + clipName;

	}
}
