/*
 * Shows and hides a UI element by animating its CanvasGroup alpha, its scale and its anchored
 * position. The public isActive flag is the requested state and _isActive the applied one. Update
 * compares them and, when they differ, refreshes sorting, stops running coroutines and starts the
 * chosen enter or exit animation, or applies the state instantly. SetActive changes the request
 * and runs Update at once, while SetActiveNow skips animation. Each animation is an iterator
 * chosen by GetEnterAnimation or GetExitAnimation and driven by _Show or _Hide, which set raycast
 * blocking and the final alpha.
 */
using UnityEngine;
using System.Collections;

namespace Obdemex.UI
{
	/// <summary>
	/// Lets Update react to isActive edits in the editor, where the state is applied without
	/// animating.
	/// </summary>
	[ExecuteInEditMode]
	[RequireComponent(typeof(CanvasGroup))]
	public class CanvasGroupAnimator : MonoBehaviour
	{
		/// <summary>
		/// The state actually applied; it differs from isActive only until Update handles the
		/// request.
		/// </summary>
		private bool _isActive;

		/// <summary>
		/// Update never runs on an inactive object, so SetActive reactivates the GameObject first
		/// when asked to show.
		/// </summary>
		public bool disableIfInactive = false;
		public bool isActive = true;

		public AnimationEnter enterAnimation;
		public AnimationExit exitAnimation;

		// Animation length in seconds
		public float transitionTime = 0.15f;

		// Reference variables
		protected CanvasGroup _canvasGroup;
		protected CanvasSortHelper _sortHelper;

		// Position variables
		protected RectTransform _rectTransform;
		/// <summary>
		/// Rest position that slides start from and return to. It is captured in Awake, and again
		/// in Update only when no animation is running.
		/// </summary>
		protected Vector2 _startAnchoredPosition;

		protected bool _isAnimating = false;

		public bool isAnimating { get { return _isAnimating; } }
		
		protected void Awake()
		{
			_canvasGroup = GetComponent<CanvasGroup>();
			
			_rectTransform = GetComponent<RectTransform>();
			_startAnchoredPosition = _rectTransform.anchoredPosition;

			// _canvasGroup must already be assigned; the serialized state is applied here so the
			// element starts fully shown or fully hidden.
			SetActiveNow(isActive);
		}

		protected void Start()
		{
			// Awake's SetActiveNow runs before this, so RefreshSortHelper looks the helper up
			// itself.
			_sortHelper = GetComponent<CanvasSortHelper> ();
		}

		// Update is called once per frame
		// Use Update instead of LateUpdate because of bugs for coroutines in LateUpdate for some reason
		protected void Update()
		{	
			if (_isActive == isActive) {
				return;
			}

			if (_sortHelper != null) {
				_sortHelper.RefreshSortOrder();
			}

			// Modified flag and update real state
			_isActive = isActive;

			// If a transition was interrupted, _isAnimating is still true, so the stored rest
			// position is kept rather than read from the half-moved element.
			StopAllCoroutines();
			if (!_isAnimating)
				_startAnchoredPosition = _rectTransform.anchoredPosition;
			// The fade steps divide by transitionTime, so a value of zero or less skips animation.
			if (transitionTime <= 0f || (Application.isEditor && !Application.isPlaying))
				SetActiveNow(isActive);
			else if (isActive)
				StartCoroutine(_Show());
			else
				StartCoroutine(_Hide());
		}

		private void RefreshSortHelper() {
			if (_sortHelper == null) {
				_sortHelper = GetComponent<CanvasSortHelper> ();
			}

			if (_sortHelper != null) {
				_sortHelper.RefreshSortOrder ();
			}
		}

		private IEnumerator _Hide()
		{
			_isAnimating = true;
			// Input is cut off as soon as hiding starts, while showing enables it before the
			// animation plays.
			_canvasGroup.blocksRaycasts = false;
			_rectTransform.anchoredPosition = _startAnchoredPosition;
			
			// Do exit animation
			IEnumerator animator = GetExitAnimation();
			// Relaying each yielded value runs the chosen animation inside this coroutine, so a
			// single StopAllCoroutines stops both.
			while(animator.MoveNext())
				yield return animator.Current;
			
			// Fixes the final alpha whichever exit animation ran.
			_canvasGroup.alpha = 0f;
			_isAnimating = false;

			if (disableIfInactive)
				gameObject.SetActive(false);
		}
		
		private IEnumerator _Show()
		{
			_isAnimating = true;
			_canvasGroup.blocksRaycasts = true;
			_rectTransform.anchoredPosition = _startAnchoredPosition;
			
			IEnumerator animator = GetEnterAnimation();
			while(animator.MoveNext())
				yield return animator.Current;
			
			_canvasGroup.alpha = 1f;
			_isAnimating = false;
		}

		public void SetActive(bool active)
		{
			if (disableIfInactive && active) {
				gameObject.SetActive(true);
			}

			RefreshSortHelper ();

			isActive = active;
			// Calling Update directly applies the change this frame rather than waiting for the
			// next one.
			Update();
		}

		public void SetActiveNow(bool active)
		{
			// Stop current animation and force state to updated value
			StopAllCoroutines();

			RefreshSortHelper ();

			isActive = active;
			_isActive = isActive;
			
			if (active)
			{
				_canvasGroup.alpha = 1f;
				_canvasGroup.blocksRaycasts = true;
				// Scale is reset in both branches so an interrupted scale animation does not leave
				// the element enlarged or shrunk.
				_canvasGroup.transform.localScale = Vector3.one;
			}
			else
			{
				_canvasGroup.alpha = 0f;
				_canvasGroup.blocksRaycasts = false;
				_canvasGroup.transform.localScale = Vector3.one;
			}

			RefreshSortHelper ();
		}

		/// <summary>
		/// While animating, slides head toward _startAnchoredPosition and end on it, so storing the
		/// new target there moves them. Otherwise the element is moved directly.
		/// </summary>
		public void UpdateTargetPosition(Vector2 anchoredPosition)
		{
			if (_isAnimating)
				_startAnchoredPosition = anchoredPosition;
			else
				_rectTransform.anchoredPosition = anchoredPosition;
		}

		public enum AnimationEnter
		{
			FADE,
			BOUNCE,
			SHRINK_FADE_IN,
			SLIDE_FADE_IN,
			SHRINK_FADE_IN_2X,
			BOUNCE_2X,
		}

		public enum AnimationExit
		{
			FADE,
			GROW_FADE_OUT,
			SLIDE_FADE_OUT,
		}

		private IEnumerator GetEnterAnimation()
		{
			// FADE and any unmatched value fall through to FadeIn.
			switch(enterAnimation)
			{
			case AnimationEnter.BOUNCE:
				return BounceIn();		
			case AnimationEnter.BOUNCE_2X:
				return BounceIn2x();
			case AnimationEnter.SHRINK_FADE_IN:
				return FadeShrinkIn();
			case AnimationEnter.SHRINK_FADE_IN_2X:
				return FadeShrinkIn2x();
			case AnimationEnter.SLIDE_FADE_IN:
				return SlideFadeIn();
			case AnimationEnter.FADE:
			default:
				return FadeIn();
			}
		}

		private IEnumerator GetExitAnimation()
		{
			switch(exitAnimation)
			{
			case AnimationExit.GROW_FADE_OUT:
				return FadeGrowOut();
			case AnimationExit.SLIDE_FADE_OUT:
				return SlideFadeOut();
			case AnimationExit.FADE:
			default:
				return FadeOut();
			}
		}

		private IEnumerator FadeIn()
		{
			while(_canvasGroup.alpha < 1f)
			{
				// The step of deltaTime/transitionTime covers 0 to 1 in transitionTime seconds; at
				// 0.15 s and 60 fps that is about 0.111 per frame, nine frames. It starts from the
				// current alpha, so an interrupted hide resumes partway.
				_canvasGroup.alpha = Mathf.MoveTowards(_canvasGroup.alpha, 1f, Time.deltaTime/transitionTime);
				yield return null;
			}
		}

		private IEnumerator FadeOut()
		{
			while(_canvasGroup.alpha > 0f)
			{
				_canvasGroup.alpha = Mathf.MoveTowards(_canvasGroup.alpha, 0f, Time.deltaTime/transitionTime);
				yield return null;
			}
		}

		private IEnumerator FadeShrinkIn()
		{
			float currentVelocity = 0;
			float alphaVelocity = 0;

			transform.localScale = Vector3.one*1.4f;

			// SmoothDamp only approaches its target, so the loop stops at 1.01 and scale and alpha
			// are then snapped.
			while (transform.localScale.x > 1.01f) {
				transform.localScale = Vector3.one*Mathf.SmoothDamp(transform.localScale.x, 1f, ref currentVelocity, transitionTime);
				_canvasGroup.alpha = Mathf.SmoothDamp(_canvasGroup.alpha, 0.95f, ref alphaVelocity, transitionTime/1.5f);
				yield return null;
			}
			_canvasGroup.alpha = 1;
			transform.localScale = Vector3.one;
		}

		private IEnumerator FadeShrinkIn2x()
		{
			float currentVelocity = 0;
			float alphaVelocity = 0;

			transform.localScale = Vector3.one*2.4f;
			while (transform.localScale.x > 1.01f) {
				transform.localScale = Vector3.one*Mathf.SmoothDamp(transform.localScale.x, 1f, ref currentVelocity, transitionTime);
				_canvasGroup.alpha = Mathf.SmoothDamp(_canvasGroup.alpha, 0.95f, ref alphaVelocity, transitionTime/1.1f);
				yield return null;
			}
			_canvasGroup.alpha = 1;
			transform.localScale = Vector3.one;
		}

		private IEnumerator FadeGrowOut()
		{
			float currentVelocity = 0;
			float alphaVelocity = 0;

			transform.localScale = Vector3.one;
			// The target of 1.5 lies beyond the 1.4 exit threshold, so the loop ends. Scale
			// returns to 1 only after alpha reaches 0.
			while (transform.localScale.x < 1.4f) {
				transform.localScale = Vector3.one*Mathf.SmoothDamp(transform.localScale.x, 1.5f, ref currentVelocity, transitionTime);
				_canvasGroup.alpha = Mathf.SmoothDamp(_canvasGroup.alpha, 0, ref alphaVelocity, transitionTime/2.5f);
				yield return null;
			}
			_canvasGroup.alpha = 0;
			transform.localScale = Vector3.one*1f;
		}

		private IEnumerator SlideFadeIn()
		{
			Vector2 currentVelocity = Vector2.zero;
			float alphaVelocity = 0;

			_canvasGroup.alpha = 0f;
			// Starts transparent, 100 units below the rest position.
			_rectTransform.anchoredPosition = _startAnchoredPosition - Vector2.up*100;
			while (_canvasGroup.alpha < 1 || Vector2.Distance(_rectTransform.anchoredPosition,_startAnchoredPosition) > 0.5f) {

				// Aiming past 1 lets alpha cross the loop's limit instead of only approaching it;
				// the loop also waits until the position is within 0.5 units.
				_canvasGroup.alpha = Mathf.SmoothDamp(_canvasGroup.alpha, 1.1f, ref alphaVelocity, transitionTime/1.1f);
				_rectTransform.anchoredPosition = Vector2.SmoothDamp(_rectTransform.anchoredPosition, _startAnchoredPosition, ref currentVelocity, transitionTime);
				
				yield return null;
			}
			_rectTransform.anchoredPosition = _startAnchoredPosition;
			_canvasGroup.alpha = 1f;
		}

		private IEnumerator SlideFadeOut()
		{
			Vector2 currentVelocity = Vector2.zero;
			float alphaVelocity = 0;

			_canvasGroup.alpha = 1f;
			_rectTransform.anchoredPosition = _startAnchoredPosition;
			Vector2 targetPosition = _startAnchoredPosition - Vector2.up*100;
			while (_canvasGroup.alpha > 0 || Vector2.Distance(_rectTransform.anchoredPosition,targetPosition) > 0.5f) {
				// Recomputed each frame so UpdateTargetPosition during the exit moves the
				// destination.
				targetPosition = _startAnchoredPosition - Vector2.up*100;
				// Aiming below 0 lets alpha cross the loop's limit instead of only approaching it.
				_canvasGroup.alpha = Mathf.SmoothDamp(_canvasGroup.alpha, -0.1f, ref alphaVelocity, transitionTime/1.1f);
				_rectTransform.anchoredPosition = Vector2.SmoothDamp(_rectTransform.anchoredPosition, targetPosition, ref currentVelocity, transitionTime);
				
				yield return null;
			}
			// Returns to the rest position once hidden, so the next show starts there.
			_rectTransform.anchoredPosition = _startAnchoredPosition;
			_canvasGroup.alpha = 0f;

		}

		private IEnumerator BounceIn()
		{
			transform.localScale = Vector3.zero;
			_canvasGroup.alpha = 1f;

			// Three phases: Lerp from 0 toward 1.4 until past 1.3, damp toward 0.8 until below
			// 0.9, then damp toward 1.1 until reaching 1, and finally snap to 1. At 0.15 s and 60
			// fps, the Lerp factor closes about 0.22 of the remaining gap per frame.
			while (transform.localScale.x < 1.3)
			{
				transform.localScale = Vector3.one*Mathf.Lerp(transform.localScale.x, 1.4f, Time.deltaTime/transitionTime*2f);
				yield return null;
			}

			// Velocity is reset between phases so momentum from one phase does not carry into the
			// next.
			float currentVelocity = 0;
			while (transform.localScale.x > 0.9f) {
				transform.localScale = Vector3.one*Mathf.SmoothDamp(transform.localScale.x, 0.8f, ref currentVelocity, transitionTime/2f);
				yield return null;
			}
			
			currentVelocity = 0;
			while (transform.localScale.x < 1f) {
				transform.localScale = Vector3.one*Mathf.SmoothDamp(transform.localScale.x, 1.1f, ref currentVelocity, transitionTime/2f);
				yield return null;
			}
			
			transform.localScale = Vector3.one;
		}
		
		private IEnumerator BounceIn2x()
		{
			transform.localScale = Vector3.zero;
			_canvasGroup.alpha = 1f;
			
			// Same three phases as BounceIn, with a larger overshoot: toward 1.6 until past 1.5,
			// then down until below 0.85.
			while (transform.localScale.x < 1.5)
			{
				transform.localScale = Vector3.one*Mathf.Lerp(transform.localScale.x, 1.6f, Time.deltaTime/transitionTime*2f);
				yield return null;
			}
			
			float currentVelocity = 0;
			while (transform.localScale.x > 0.85f) {
				transform.localScale = Vector3.one*Mathf.SmoothDamp(transform.localScale.x, 0.8f, ref currentVelocity, transitionTime/2f);
				yield return null;
			}
			
			currentVelocity = 0;
			while (transform.localScale.x < 1f) {
				transform.localScale = Vector3.one*Mathf.SmoothDamp(transform.localScale.x, 1.1f, ref currentVelocity, transitionTime/2f);
				yield return null;
			}
			
			transform.localScale = Vector3.one;
		}

		private IEnumerator DropBounceIn()
		{
			// Starts already enlarged at 1.5 and has no growth phase, only the dip and the settle.
			transform.localScale = Vector3.one*1.5f;
			_canvasGroup.alpha = 1f;
			
			float currentVelocity = 0;
			while (transform.localScale.x > 0.9f) {
				transform.localScale = Vector3.one*Mathf.SmoothDamp(transform.localScale.x, 0.8f, ref currentVelocity, transitionTime/2f);
				yield return null;
			}
			
			currentVelocity = 0;
			while (transform.localScale.x < 1f) {
				transform.localScale = Vector3.one*Mathf.SmoothDamp(transform.localScale.x, 1.1f, ref currentVelocity, transitionTime/2f);
				yield return null;
			}
			
			transform.localScale = Vector3.one;
		}
	}
}
