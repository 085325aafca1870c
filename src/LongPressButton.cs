/*
 * Sorts a press into a click, a failed long press or a successful one by its duration, which
 * CountRoutine measures frame by frame. A release below clickThreshold is a click. Past that
 * threshold onLongPressStart fires, and crossing holdThreshold while still held raises
 * onLongPressSuccess. Releasing between the thresholds, or dragging more than distanceAllowed,
 * raises onLongPressFail. OnDrag accumulates the pointer's movement into distance, which both the
 * routine and the release check.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class LongPressButton : MonoBehaviour, IPointerUpHandler, IDragHandler, IPointerDownHandler {
	public float clickThreshold = 0.3f;
	public float holdThreshold = 1;

	public UnityEvent onClick;
	public UnityEvent onLongPressStart;
	public UnityEvent onLongPressFail;
	public UnityEvent onLongPressSuccess;

	private float pressTime;
	private Coroutine countRoutine;

	public bool hapticFeedback = true;

	float distance;
	float distanceAllowed = 10;

	protected void Update () {
	}

	public void OnPointerDown (PointerEventData eventData) {
		if (!enabled)
			return;
		// Stopping coroutines and resetting the fields clears any timing left over from an earlier
		// press.
		StopAllCoroutines ();
		distance = 0;
		pressTime = 0;
		countRoutine = StartCoroutine (CountRoutine ());
	}

	public void OnPointerUp (PointerEventData eventData) {
		if (!enabled)
			return;
		StopAllCoroutines ();
		print (distance);
		// Summed drag beyond 10 pixels fails the press, whatever its duration. The fail is raised
		// here only if CountRoutine has not raised it, nor a success, already.
		if (distance > distanceAllowed) {
			if (countRoutine != null)
				onLongPressFail.Invoke ();
		}
		else if (pressTime < clickThreshold) {
			if (hapticFeedback)
				EVDELIA.Android.AndroidUtils.Vibrate (10);
			onClick.Invoke ();
		}
		else if (pressTime >= clickThreshold && pressTime < holdThreshold) {
			onLongPressFail.Invoke ();
		}

		pressTime = 0;
	}

	IEnumerator CountRoutine() {
		pressTime = 0;
		var started = false;
		while (true) {
			pressTime += Time.deltaTime;
			if (distance > distanceAllowed) {
				onLongPressFail.Invoke ();
				countRoutine = null;
				yield break;
			}
			// started makes onLongPressStart fire only once, and the else makes success wait at
			// least one frame after the start. With the defaults, start comes after 0.3 s and
			// success after 1 s.
			if (pressTime > clickThreshold && !started) {
				started = true;
				onLongPressStart.Invoke ();
			}
			else if (pressTime > holdThreshold) {
				onLongPressSuccess.Invoke ();
				if (hapticFeedback)
					EVDELIA.Android.AndroidUtils.Vibrate (30);
				countRoutine = null;
				yield break;
			}
			yield return null;
		}
	}

	public void OnDrag (PointerEventData eventData) {
		distance+=eventData.delta.magnitude;
	}
}
