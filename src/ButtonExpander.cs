/*
 * Plays the "Expand" clip forward while a pointer is down and backward on release, using the
 * expander object or this one if none is set. Disabling samples the clip at time 0, which shows
 * its first-frame pose.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ButtonExpander : MonoBehaviour, IPointerUpHandler, IPointerDownHandler {

	public GameObject expander;

	private Animation animation;

	private bool lastWasExpand = false;

	void Start() {
		if (expander == null)
			expander = gameObject;
		animation = expander.GetComponent<Animation>();
	}

	public void OnPointerUp (PointerEventData eventData) {
		Contract();
	}

	public void OnPointerDown (PointerEventData eventData) {
		Expand();
	}

	internal void OnDisable() {
		if (animation == null)
			return;
		animation["Expand"].time = 0;
		animation["Expand"].speed = -1;
		animation["Expand"].enabled = true;
		animation.Sample();
	}


	void Expand() {
		if (animation != null) {
			var clipName = "Expand";
			animation[clipName].speed = 1;
			animation.Play(clipName);
		}
	}

	void Contract() {
		if (animation != null) {
			var clipName = "Expand";
			animation[clipName].speed = -1;
			// A time of 0 is moved to the clip's end so the backward play has frames to run
			// through.
			if (animation[clipName].time == 0)
				animation[clipName].time = animation[clipName].length;
			animation.Play(clipName);
		}
	}
}
