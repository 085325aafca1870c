/*
 * Expands or contracts the panel by telling every AnimationCaller beneath it to play "Expand" or
 * "Contract". While each one's Animation plays, its LayoutElement is sent SetDirty every frame.
 * The open state lives in toggled, and onToggled is invoked with the new value on each change.
 * ToggleExpand ignores presses during a 0.3 second cooldown. In accordian mode, opening also
 * broadcasts "Contract" into every sibling's hierarchy, so only this panel stays open.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

/* Class handles expanding animation for a panel
 */
public class ChildExpander : MonoBehaviour
{
	public BoolEvent onToggled;
	
	private bool cooldown;
	private bool toggled;
	private int animating;

	public bool accordianMode = true;

	ScrollRect scrollRect;

	float startScrollPosition;

	public bool isOpen { get { return toggled; } }

	public void ChildExpanderExpand()
	{
		if (toggled)
			return;

		toggled = true;
		onToggled.Invoke(toggled);

		StartCoroutine(_ToggleExpand(toggled));
	}

	/// <summary>
	/// ToggleExpand broadcasts this method's name to siblings, so a sibling that is already closed
	/// returns here without invoking onToggled.
	/// </summary>
	public void Contract()
	{
		if (!toggled)
			return;

		toggled = false;
		onToggled.Invoke(toggled);

		StartCoroutine(_ToggleExpand(toggled));
	}

	/// <summary>
	/// Unlike Contract, this invokes onToggled and replays "Contract" even when already closed, and
	/// it starts every child animation in the same frame.
	/// </summary>
	public void ChildExpanderContract()
	{
		toggled = false;
		onToggled.Invoke(toggled);
		AnimationCaller[] animations = GetComponentsInChildren<AnimationCaller>();

		foreach (AnimationCaller animation in animations) {
			animation.FinishCurrentAndPlayNext("Contract");
			StartCoroutine(SetDirty(animation));
		}
	}

	public void ToggleExpand()
	{
		if (!cooldown)
		{
			// Cancels unfinished _ToggleExpand and SetDirty loops so commands from the previous
			// direction stop before the new direction starts.
			StopAllCoroutines();
			toggled = !toggled;
			onToggled.Invoke(toggled);
			StartCoroutine(PressCooldown());

			if (toggled & accordianMode) {
				for (int x = 0; x < transform.parent.childCount; x++) {
					Transform trans = transform.parent.GetChild(x);
					if (trans.gameObject != gameObject) {
						trans.BroadcastMessage("Contract", SendMessageOptions.DontRequireReceiver);
					}
				}
			}
			StartCoroutine(_ToggleExpand(toggled));
		}
	}
	
	public IEnumerator _ToggleExpand(bool current)
	{
		AnimationCaller[] animations = GetComponentsInChildren<AnimationCaller>();

		foreach (AnimationCaller animation in animations) {

			if (current) {
				animation.FinishCurrentAndPlayNext("Expand");
			} else {
				animation.FinishCurrentAndPlayNext("Contract");
			}
		
			StartCoroutine(SetDirty(animation));
			// Yielding after each child staggers their animation starts by one frame apiece.
			yield return null;
		}
	}

	private IEnumerator SetDirty(MonoBehaviour monobehaviour)
	{
		LayoutElement layoutElement = monobehaviour.GetComponent<LayoutElement>();
		Animation anim = monobehaviour.GetComponent<Animation>();

		// Runs until the Animation stops, so the layout is rebuilt every frame while the element's
		// size changes.
		while (anim.isPlaying) {
			if (layoutElement != null) {
				layoutElement.SendMessage("SetDirty");
			}
			yield return null;
		}
	}

	private IEnumerator PressCooldown()
	{
		cooldown = true;
		yield return new WaitForSeconds(0.3f);
		cooldown = false;
	}
}
