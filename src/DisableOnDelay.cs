/*
 * Deactivates its own GameObject after a delay, given either in scaled seconds or in frames; each
 * call starts its own coroutine, so several pending calls can overlap.
 */
using UnityEngine;
using System.Collections;

public class DisableOnDelay : MonoBehaviour
{
	public void DisableSelf(float seconds)
	{
		StartCoroutine(_DisableSelf(seconds));
	}

	private IEnumerator _DisableSelf(float seconds)
	{
		yield return new WaitForSeconds(seconds);
		gameObject.SetActive(false);
	}
	
	public void DisableSelfInFrames(int frames)
	{
		StartCoroutine(_DisableSelfInFrames(frames));
	}
	
	private IEnumerator _DisableSelfInFrames(int frames)
	{
		int i=0;
		// With zero or fewer frames, the loop is skipped and the object is deactivated at once.
		while(i<frames)
		{
			yield return null;
			i++;
		}
		gameObject.SetActive(false);
	}
}
