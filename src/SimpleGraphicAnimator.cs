/*
 * Fades a CanvasGroup, or else a Graphic, to alpha 0, 0.5 or 1, and each call first stops any
 * earlier fade. For a Graphic, time is the CrossFadeAlpha duration and ignores time scale. Without
 * either component, the object removes itself.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class SimpleGraphicAnimator : MonoBehaviour {

	private Graphic graphic;
	private CanvasGroup canvasGroup;

	void Start () {
		graphic = GetComponent<Graphic> ();
		canvasGroup = GetComponent<CanvasGroup> ();
		if (graphic == null && canvasGroup == null) {
			Destroy (this);
		}
	}

	public void FadeOut(float time) {
		StopAllCoroutines ();
		if (canvasGroup != null)
			StartCoroutine (_FadeCanvasGroup (time, 0));
		else if (graphic != null)
			graphic.CrossFadeAlpha (0, time, true);
	}
	public void FadeIn(float time) {
		StopAllCoroutines ();
		if (canvasGroup != null)
			StartCoroutine (_FadeCanvasGroup (time, 1));
		else if (graphic != null)
			graphic.CrossFadeAlpha (1, time, true);
	}

	public void FadeToHalf(float time) {
		StopAllCoroutines ();
		if (canvasGroup != null)
			StartCoroutine (_FadeCanvasGroup (time, 0.5f));
		else if (graphic != null)
			graphic.CrossFadeAlpha (0.5f, time, true);
	}

	IEnumerator _FadeCanvasGroup(float time, float goal) {

		// Here time scales the lerp factor rather than setting a duration. Each frame closes
		// time*10*deltaTime of the remaining gap, stops within 0.05 and then snaps to the goal.
		// With time 1 at 60 fps, each frame closes about a sixth of the gap.
		while (Mathf.Abs (canvasGroup.alpha - goal) > 0.05) {
			canvasGroup.alpha = Mathf.Lerp (canvasGroup.alpha, goal, time * 10 * Time.deltaTime);
			yield return null;
		}

		canvasGroup.alpha = goal;

		yield return null;

	}

}
