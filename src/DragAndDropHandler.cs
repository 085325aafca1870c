/*
 * Lets a UI element inside a ScrollRect either scroll the list or be dragged onto
 * DragAndDropReceiver targets. A drag starts in scroll mode and forwards its events to the
 * ScrollRect until the pointer passes minimumDragDistance, then switches to drag mode and
 * re-enters OnBeginDrag. With dragDuplicate set, a clone is made under the root and later events
 * are forwarded to it, so the clone moves while the original stays put. The moving object reports
 * hover and drop to the topmost accepting receiver, then plays its finish animation; a clone
 * destroys itself when done.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Obdemex.General;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class DragAndDropHandler : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler 
{
	/// <summary>
	/// Applied on drop: RETURN glides back to the start, DROP shrinks to nothing, NONE snaps back
	/// at once; a receiver may override it.
	/// </summary>
	public enum FinishAnimation : int
	{
		NONE						= 0,
		RETURN						= 1,
		DROP						= 2
	}

	public FinishAnimation finishAnimation;

	private enum ScrollState : int
	{
		SCROLLING					= 0,
		DRAGGING					= 1,
	}

	/// <summary>
	/// Pointer travel per axis, before scaling, that turns a scroll into a drag; a zero component
	/// disables that axis.
	/// </summary>
	public Vector2 minimumDragDistance = new Vector2(0f, 30f);

	public bool dragDuplicate = true;
	private bool isDragDuplicate;

	public Vector2 dragOffset = new Vector2(0f, 40f);
	private GameObject dragTarget;

	private Vector2 startTouchPosition;
	private Vector2 startPosition;
	private Vector2 startDelta;
	private Vector2 lastPosition;
	private ScrollRect parentScrollRect;

	private DragAndDropReceiver lastReceiverOver;
	private ScrollState state;

	public UnityEvent onDragStarted;

	void Start()
	{
		parentScrollRect = GetComponentInParent<ScrollRect>();
	}
		
	public void OnBeginDrag(PointerEventData eventData)
	{
		StopAllCoroutines();
		gameObject.BroadcastMessage("OnDragAndDropStarted");
		if (parentScrollRect == null)
			state = ScrollState.DRAGGING;
		
		if (state == ScrollState.SCROLLING)
		{
			startTouchPosition = eventData.position;
			GetComponentInParent<ScrollRect>().SendMessage("OnBeginDrag", eventData);
		}
		else if (dragDuplicate)
		{
			// The clone leaves the layout and moves under the root so it can move freely over
			// other UI.
			dragTarget = Instantiate(gameObject);
			LayoutElement dragTargetLayout = dragTarget.GetComponent<LayoutElement>();
			if (dragTargetLayout != null)
				dragTargetLayout.ignoreLayout = true;
			
			dragTarget.transform.position = transform.position;
			dragTarget.transform.SetParent(transform.root);
			RectTransform originalTransform = GetComponent<RectTransform>();
			RectTransform dragRectTransform = dragTarget.GetComponent<RectTransform>();
			dragRectTransform.sizeDelta = originalTransform.sizeDelta;

			// Divides out the new parent's scale so the clone keeps the original's size on screen;
			// e.g. lossy scale 0.5 under a root of scale 0.25 gives local scale 2.
			Vector3 newScale = transform.lossyScale;
			newScale.x /= dragTarget.transform.parent.lossyScale.x;
			newScale.y /= dragTarget.transform.parent.lossyScale.y;
			dragTarget.transform.localScale = newScale;
			dragTarget.transform.rotation = transform.rotation;			
				
			Graphic dragTargetGraphic = dragTarget.GetComponent<Graphic>();
			if (dragTargetGraphic != null) dragTargetGraphic.SetAllDirty();			
			
			// The clone must not duplicate again and must destroy itself after its finish
			// animation.
			DragAndDropHandler dDHandler = dragTarget.GetComponent<DragAndDropHandler>();
				dDHandler.dragDuplicate = false;
				dDHandler.isDragDuplicate = true;
		
			dragTarget.SendMessage("OnBeginDrag", eventData);
			dragTarget.BroadcastMessage("Rotate", true);
			StopAllCoroutines();
		}
		else
		{	
			// Keeps the pointer-to-object offset so the object does not jump on the first move;
			// RecenterDelta then eases it toward dragOffset.
			startDelta = (Vector2)transform.position - eventData.position;
			startPosition = transform.position;
			StartCoroutine(RecenterDelta());
			onDragStarted.Invoke();
		}
	}

	public void OnDrag(PointerEventData eventData)
	{	
		if (state == ScrollState.SCROLLING)
		{
			Vector2 touchMovement = startTouchPosition - eventData.position;
			// The threshold scales with the element, e.g. 30 at lossyScale.y 0.5 needs 15 units of
			// vertical travel; vertical is checked first.
			if (minimumDragDistance.y > 0 &&  Math.Abs(touchMovement.y) > minimumDragDistance.y * transform.lossyScale.y)
			{
				// The scroll view's drag ends here, so it leaves its dragging state.
				GetComponentInParent<ScrollRect>().SendMessage("OnEndDrag", eventData);
				state = ScrollState.DRAGGING;
				// Now in drag mode, this starts the drag or the clone, and the same event then
				// falls through to the drag branch below.
				OnBeginDrag(eventData);
			}
			else if (minimumDragDistance.x > 0 && Math.Abs(touchMovement.x) > minimumDragDistance.x * transform.lossyScale.x)
			{
				GetComponentInParent<ScrollRect>().SendMessage("OnEndDrag", eventData);
				state = ScrollState.DRAGGING;
				OnBeginDrag(eventData);
			}
		}
		
		if (state == ScrollState.SCROLLING)
		{
			GetComponentInParent<ScrollRect>().SendMessage("OnDrag", eventData);
		}
		else if (dragTarget != null)
		{
			dragTarget.SendMessage("OnDrag", eventData);				
		}
		else
		{
			transform.position = startDelta + eventData.position;	
			lastPosition = eventData.position;			
			
			// ObjectOver fires on every drag event over a receiver, not only on entry; ObjectExit
			// fires only when the receiver under the pointer changes.
			DragAndDropReceiver underlying = GetReceiver(eventData);
			if (underlying != lastReceiverOver && lastReceiverOver != null)
				lastReceiverOver.ObjectExit(gameObject);

			if (underlying != null)
				underlying.ObjectOver(gameObject);				

			lastReceiverOver = underlying;		
		}
	}

	public void OnEndDrag(PointerEventData eventData)
	{	
		if (state == ScrollState.SCROLLING)
		{
			GetComponentInParent<ScrollRect>().SendMessage("OnEndDrag", eventData);
		}
		else if (dragTarget != null)
		{
			dragTarget.SendMessage("OnEndDrag", eventData);
		}
		else
		{
			// The drop runs before the animation is chosen because the receiver may replace
			// finishAnimation.
			DragAndDropReceiver dropObject = GetReceiver(eventData);
			if (dropObject != null)
				dropObject.DropObject(gameObject);

			if (finishAnimation == FinishAnimation.RETURN)
				StartCoroutine(ReturnToPosition(startPosition));
			else if (finishAnimation == FinishAnimation.DROP)
				StartCoroutine(DropScaleAnimation());
			else
			{
				transform.position = startPosition;
				
				if (isDragDuplicate)
					DestroyImmediate(gameObject);
			}
		}

		// Back to scroll mode, so the next drag must again pass minimumDragDistance.
		state = ScrollState.SCROLLING;
		lastReceiverOver = null;
		dragTarget = null;
	}

	/// <summary>
	/// Keeps the accepting receiver with the greatest raycast depth; on equal depth the first in
	/// the results wins, and null means none.
	/// </summary>
	private DragAndDropReceiver GetReceiver(PointerEventData eventData)
	{
		Vector3 originalPosition = transform.position;

		int topDepth = int.MinValue;
		DragAndDropReceiver receiver = null;
		List<RaycastResult> results = new List<RaycastResult>();					
		EventSystem.current.RaycastAll(eventData, results);
		foreach (RaycastResult res in results)
		{							
			DragAndDropReceiver foundReceiver = res.gameObject.GetComponent<DragAndDropReceiver>();
			if (foundReceiver != null && res.depth > topDepth && foundReceiver.WillAccept( gameObject ))
			{
				topDepth = res.depth;
				receiver = foundReceiver;
			}
		}

		transform.position = originalPosition;

		return receiver;
	}

	public void Recenter()
	{
		StopAllCoroutines();
		transform.localScale = Vector3.one;

		var childGraphics = GetComponentsInChildren<Graphic>();
		foreach (Graphic graphic in childGraphics)
		{
			Color tempColor = graphic.color;
			tempColor.a = 1f;
			graphic.color = tempColor;
		}
		
		StartCoroutine(ReturnToPosition(startPosition));
	}

	/// <summary>
	/// A fast ease until within 30 units, then ease plus a steady 100 units per second until within
	/// 5, then a snap; the steady term keeps the tail from slowing forever.
	/// </summary>
	private IEnumerator ReturnToPosition(Vector2 position)
	{
		while (Math.Abs(Vector3.Distance(transform.position, position)) > 30f)
		{		
			transform.position = Vector3.Lerp(transform.position, position, Time.deltaTime * 4f);							
			yield return null;
		}

		while (Math.Abs(Vector3.Distance(transform.position, position)) > 5f)
		{		
			transform.position = Vector3.Lerp(transform.position, position, Time.deltaTime * 3f);							
			transform.position = Vector3.MoveTowards(transform.position, position, Time.deltaTime * 100f);
			yield return null;
		}

		transform.position = position;

		// Make sure button tint color is reverted to normal color
		gameObject.SetActive(false);
		gameObject.SetActive(true);
		
		if (isDragDuplicate)
			DestroyImmediate(gameObject);
	}

	private IEnumerator RecenterDelta()
	{
		// Each frame closes a deltaTime*4 share of the gap, about 6.7 percent at 60 fps, then
		// snaps within 2 units; position follows only in drag mode.
		while (Math.Abs(Vector3.Distance(startDelta, dragOffset)) > 2f)
		{		
			startDelta = Vector3.Lerp(startDelta, dragOffset, Time.deltaTime * 4f);
			if (state == ScrollState.DRAGGING)
				transform.position = startDelta + lastPosition;
			yield return null;
		}
		startDelta = dragOffset;
	}

	private IEnumerator DropScaleAnimation()
	{
		Graphic[] graphics = GetComponentsInChildren<Graphic>();
		Vector3 startingPosition = transform.position;

		// Shrinks toward zero while sliding back by dragOffset, until the scale vector's length is
		// 0.05 or less.
		while (transform.localScale.magnitude > 0.05f)
		{					
			transform.localScale = Vector3.Lerp(transform.localScale, Vector3.zero, Time.deltaTime * 6f);
			transform.position = Vector3.Lerp(transform.position, startingPosition - (Vector3)dragOffset, Time.deltaTime * 6f);
			yield return null;			
		}

		transform.localScale = Vector3.zero;

		// Make sure button tint color is reverted to normal color
		gameObject.SetActive(false);
		gameObject.SetActive(true);	

		if (isDragDuplicate)
			DestroyImmediate(gameObject);
	}
}
