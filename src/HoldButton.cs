/*
 * Tracks a press-and-hold. onStartHold fires on press, onHold fires every frame while held, and
 * onEndHold fires on release, but a hold always lasts at least minimumHoldTime. A release before
 * that time only sets onEndCompleted, and MinimumCountRoutine raises onEndHold once the time
 * elapses.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using EVDELIA.Android;
using UnityEngine.Events;

public class HoldButton : MonoBehaviour, IPointerUpHandler, IPointerDownHandler {

	private bool holding = false;
	public UnityEvent onStartHold;
	public UnityEvent onEndHold;
	public UnityEvent onHold;

	public float minimumHoldTime = 1f;
	public bool hapticFeedback = true;

	private bool minimumTimePassed = true;
	private bool onEndCompleted = true;

	void Update () {
		if (!onEndCompleted || !minimumTimePassed)
			onHold.Invoke ();
	}

	public void OnPointerDown (PointerEventData eventData) {
		if (!enabled)
			return;
		if (hapticFeedback) AndroidUtils.Vibrate (30);
		// Presses that arrive before the minimum time has passed are ignored, so they cannot
		// restart the hold.
		if (minimumTimePassed) {
			StopAllCoroutines ();
			StartCoroutine(MinimumCountRoutine());
			onEndCompleted = false;
			onStartHold.Invoke ();
		}
	}

	public void OnPointerUp (PointerEventData eventData) {
		if (!enabled)
			return;
		onEndCompleted = true;
		if (minimumTimePassed)
			onEndHold.Invoke();
	}

	public void TriggerHoldStart () {
		OnPointerDown (null);
	}


	IEnumerator MinimumCountRoutine() {
		minimumTimePassed = false;
		var time = 0f;
		while (time < minimumHoldTime) {
			time += Time.deltaTime;
			yield return null;
		}
		minimumTimePassed = true;
		if (onEndCompleted) {
			onEndCompleted = true;
			onEndHold.Invoke ();
		}
	}
}
