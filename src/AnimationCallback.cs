/*
 * Animation events call in with an index, and indexes past the array are ignored.
 */
using UnityEngine;
using UnityEngine.Events;

public class AnimationCallback : MonoBehaviour {

	public UnityEvent[] callbacks;

	public void PerformAnimationCallback(int index) {
		if (callbacks.Length - 1 >= index) callbacks[index].Invoke ();
	}
}
