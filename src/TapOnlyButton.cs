/*
 * Raises onClicked when a release comes within 0.35 s of the press, unless the pointer moved more
 * than threshold pixels in total in between. OnTapped can also be called directly to raise it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class TapOnlyButton : MonoBehaviour, IPointerUpHandler, IDragHandler, IPointerDownHandler {

	public float threshold;

	public UnityEvent onClicked;

	private float pointerDownTime;
	private float lastClickTime;
	private bool dragged;
	private float dragAmount;

	public void OnPointerDown (PointerEventData eventData) {
		pointerDownTime = Time.unscaledTime;
		dragged = false;
		dragAmount = 0;
	}

	public void OnPointerUp (PointerEventData eventData) {
		var downTime = Time.unscaledTime - pointerDownTime;
		if (downTime < 0.35f && !dragged) {
			OnTapped ();
		}
	}

	/// <summary>
	/// Drag deltas are summed per press, so many small moves can add up past threshold.
	/// </summary>
	public void OnDrag (PointerEventData eventData) {
		dragAmount += Mathf.Abs (eventData.delta.magnitude);
		if (dragAmount > threshold)
			dragged = true;
	}

	public void OnTapped() {
		onClicked.Invoke ();
	}
}
