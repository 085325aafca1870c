/*
 * Turns each drag on this object into rotation of every transform in targets.
 */
using UnityEngine.EventSystems;
using UnityEngine;

public class QuickDragThing : UnityEngine.MonoBehaviour, IDragHandler
{
	public Transform[] targets;
	public float multiplier = 1;
	
	public void OnDrag(PointerEventData eventData)
	{
		foreach (Transform target in targets)
		{
			// Rotation is in degrees per pointer pixel, about each target's local axes.
			target.Rotate(Vector3.up * eventData.delta.x * multiplier);
			target.Rotate(Vector3.right * eventData.delta.y * multiplier);
		}
	}
}
