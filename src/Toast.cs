/*
 * Shows a timed notice with an optional button. Show starts the enter animation and a five-second
 * countdown. A button click or the countdown running out picks an exit animation and fires the
 * matching callbacks, and Hide destroys the object once the animator stops animating.
 */
using Obdemex.UI;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class Toast : MonoBehaviour
{
	private Coroutine toastDismissCountdown;

	public CanvasGroupAnimator animator;

	public StringEvent onTitleSet;

	public StringEvent onButtonSet;

	public UnityEvent onButtonClick;

	public Action onButtonClickDelegate;

	public Action onDismissedWithoutClick;

	private float showTime;

	private float hasAnimated;

	[HideInInspector]
	public bool isHidden;

	private float toastActiveTime = 5f;

	public void Show()
	{
		this.animator.SetActive(true);
		this.toastDismissCountdown = base.StartCoroutine(this.DismissCountdown());
	}

	public void Hide()
	{
		base.StartCoroutine(this._HideAndDestroy());
	}

	private IEnumerator DismissCountdown()
	{
		yield return new WaitForSeconds(this.toastActiveTime);
		this.DismissedWithoutClick();
	}

	public void ButtonClicked()
	{
		this.animator.exitAnimation = CanvasGroupAnimator.AnimationExit.GROW_FADE_OUT;
		this.Hide();
		// Stopping the countdown keeps a clicked toast from also reporting a dismissal. Show must
		// have run first, since its coroutine handle is what gets stopped.
		base.StopCoroutine(this.toastDismissCountdown);
		if (this.onButtonClickDelegate != null)
		{
			this.onButtonClickDelegate();
		}
		this.onButtonClick.Invoke();
	}

	public void DismissedWithoutClick()
	{
		this.animator.exitAnimation = CanvasGroupAnimator.AnimationExit.SLIDE_FADE_OUT;
		this.Hide();
		if (this.onDismissedWithoutClick != null)
		{
			this.onDismissedWithoutClick();
		}
	}

	private IEnumerator _HideAndDestroy()
	{
		// Moving to the last sibling makes the leaving toast draw above its siblings.
		base.transform.SetAsLastSibling();
		this.animator.SetActive(false);
		// isHidden is set at once, before the exit animation ends, so callers can tell right away.
		this.isHidden = true;
		while (this.animator.isAnimating)
		{
			yield return null;
		}
		// Destroying the object ends the countdown coroutine too, if it is still running.
		UnityEngine.Object.Destroy(base.gameObject);
	}
}
