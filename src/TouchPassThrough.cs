/*
 * Relays pointer enter, exit, down and up events, plus drag begin, drag and drag end, received by
 * this UI element to the target object through SendMessage, so another object handles input that
 * lands here. Each relay calls the method of the same name on every component of target.
 * DontRequireReceiver means a target lacking that method is skipped without an error.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TouchPassThrough : MonoBehaviour, IBeginDragHandler, IPointerUpHandler, IDragHandler, IEndDragHandler, IPointerDownHandler, IEventSystemHandler, IPointerEnterHandler, IPointerExitHandler
{
	public GameObject target;

	public void OnPointerExit(PointerEventData eventData)
	{
		// SendMessage reaches only target's own components, not its parents or children, so
		// receivers must sit on target itself, and target must be assigned.
		this.target.SendMessage("OnPointerExit", eventData, SendMessageOptions.DontRequireReceiver);
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		this.target.SendMessage("OnPointerEnter", eventData, SendMessageOptions.DontRequireReceiver);
	}

	public void OnBeginDrag(PointerEventData eventData)
	{
		this.target.SendMessage("OnBeginDrag", eventData, SendMessageOptions.DontRequireReceiver);
	}

	public void OnEndDrag(PointerEventData eventData)
	{
		this.target.SendMessage("OnEndDrag", eventData, SendMessageOptions.DontRequireReceiver);
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		this.target.SendMessage("OnPointerUp", eventData, SendMessageOptions.DontRequireReceiver);
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		this.target.SendMessage("OnPointerDown", eventData, SendMessageOptions.DontRequireReceiver);
	}

	public void OnDrag(PointerEventData eventData)
	{
		this.target.SendMessage("OnDrag", eventData, SendMessageOptions.DontRequireReceiver);
	}
}
