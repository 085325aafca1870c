/*
 * Forwards the three drag events this UI object receives to target through SendMessage, so a
 * handler on another object reacts to drags that start here.
 */
using Obdemex.General;
using UnityEngine.EventSystems;
using UnityEngine;

public class DragPassThrough : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{	
	public GameObject target;	

	public void OnBeginDrag (PointerEventData eventData) 
	{
		// With no target the event is logged through LogUtility and dropped.
		if (target == null)
		{
			LogUtility.D("DragPassThrough for '" + gameObject.name + "' has no target.", false);
			return;
		}		
		
		// DontRequireReceiver lets a target without a matching method ignore the message instead
		// of raising an error.
		target.SendMessage("OnBeginDrag", eventData, SendMessageOptions.DontRequireReceiver);
	}

	public void OnEndDrag (PointerEventData eventData) 
	{
		if (target == null)
		{
			LogUtility.D("DragPassThrough for '" + gameObject.name + "' has no target.", false);
			return;
		}		
		
		target.SendMessage("OnEndDrag", eventData, SendMessageOptions.DontRequireReceiver);
	}

	public void OnDrag (PointerEventData eventData) 
	{
		if (target == null)
		{
			LogUtility.D("DragPassThrough for '" + gameObject.name + "' has no target.", false);
			return;
		}		
		
		target.SendMessage("OnDrag", eventData, SendMessageOptions.DontRequireReceiver);
	}
}
