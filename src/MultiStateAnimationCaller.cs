/*
 * Maps a state index to an entry of animations and plays it through AnimationCaller, skipping a
 * repeat of the same entry.
 */
using UnityEngine;

public class MultiStateAnimationCaller : AnimationCaller {

	public string[] animations;
	private string lastClip = string.Empty;

	void Start() {
		Play (0);
	}

	public void Play(bool state) {
		if (state) Play (-1);
		else Play (0);
	}

	/// <summary>
	/// An index outside the array, such as the -1 used for true, falls through the loop to the last
	/// entry.
	/// </summary>
	public void Play(int state) {
		string animation = string.Empty;
		int count = 0;
		foreach (var clip in animations) {
			animation = clip;
			if (count == state) break;
			count++;
		}
		if (animation != lastClip) {
			lastClip = animation;
			Play (animation);
		}
	}

}
