/*
 * Sets the assigned Animator's integer parameter, named by parameterName, to the passed value.
 */
using UnityEngine;

public class AnimatorCaller : MonoBehaviour
{
	public Animator animator;

	public string parameterName;

	public void SetIntParameter(int state)
	{
		this.animator.SetInteger(this.parameterName, state);
	}
}
