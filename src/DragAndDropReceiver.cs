/*
 * Drop target that reports a dragged object's hover, exit and drop through UnityEvents and can
 * force that handler's finish animation.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof (Graphic))]
public class DragAndDropReceiver : MonoBehaviour 
{	
	public DragAndDropHandler.FinishAnimation dragAndDropAnimationOverride = DragAndDropHandler.FinishAnimation.NONE;
	public GameObjectEvent onDropObject;
	public GameObjectEvent onObjectOver;
	public GameObjectEvent onObjectExit;

	public void DropObject(GameObject obj)
	{	
		DragAndDropHandler dDHandler = obj.GetComponent<DragAndDropHandler>();
		// NONE keeps the handler's own animation; exit is raised right after drop, closing the
		// hover ObjectOver opened.
		if (dragAndDropAnimationOverride != DragAndDropHandler.FinishAnimation.NONE)
			dDHandler.finishAnimation = dragAndDropAnimationOverride;

		onDropObject.Invoke(obj);
		onObjectExit.Invoke(obj);
	}

	public void ObjectOver(GameObject obj)
	{
		onObjectOver.Invoke(obj);
	}

	public void ObjectExit(GameObject obj)
	{
		onObjectExit.Invoke(obj);
	}

	/// <summary>
	/// Accepts every object, so GetReceiver filters only by depth.
	/// </summary>
	public bool WillAccept(GameObject obj)
	{
		return true;
	}
}
