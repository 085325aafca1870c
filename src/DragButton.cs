/*
 * Raises onClicked for a short tap or, at most once per press, when the pointer has been dragged
 * far enough along either axis. Drag distance sums the absolute per-event deltas separately for x
 * and y. Each sum is compared with dragTriggerDistance scaled by the object's lossy y scale.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class DragButton : MonoBehaviour, IPointerUpHandler, IDragHandler, IPointerDownHandler {

	public bool ignoreNormalClick;

	/// <summary>
	/// An axis with a zero or negative distance never triggers, so the default reacts only to
	/// vertical drags.
	/// </summary>
	public Vector2 dragTriggerDistance = new Vector2(0, 30);

	public UnityEvent onClicked;

	private Vector2 currentDragVector = new Vector2();
	private float pointerDownTime;
	private float lastClickTime;
	bool dragFinished = false;

	public void OnPointerDown (PointerEventData eventData) {
		currentDragVector = new Vector2();
		pointerDownTime = Time.unscaledTime;
		dragFinished = false;
	}

	public void OnPointerUp (PointerEventData eventData) {
		var downTime = Time.unscaledTime - pointerDownTime;
		// Only a release within 0.35 s of the press counts as a click, unless the drag has
		// already clicked.
		if (downTime < 0.35f && !ignoreNormalClick && !dragFinished) {
			onClicked.Invoke ();
		}
	}

	public void OnDrag (PointerEventData eventData) {
		if (dragFinished)
			return;
		currentDragVector.x += Mathf.Abs (eventData.delta.x);
		currentDragVector.y += Mathf.Abs (eventData.delta.y);
		// For example, with a y trigger of 30 and a lossy scale of 0.5, summed vertical movement
		// above 15 fires.
		if (currentDragVector.x > dragTriggerDistance.x * transform.lossyScale.y && dragTriggerDistance.x > 0) {
			dragFinished = true;
			onClicked.Invoke();
			currentDragVector = new Vector2 ();
		}
		if (currentDragVector.y > dragTriggerDistance.y * transform.lossyScale.y && dragTriggerDistance.y > 0) {
			dragFinished = true;
			onClicked.Invoke();
			currentDragVector = new Vector2 ();
		}
	}
}
