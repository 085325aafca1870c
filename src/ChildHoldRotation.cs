/*
 * Keeps the object's world rotation fixed at its Start value, whatever its parents do.
 */
using UnityEngine;

public class ChildHoldRotation : MonoBehaviour {

	private Quaternion rotation;
	
	void Start () {
		rotation = transform.rotation;
	}

	void LateUpdate () {
		transform.rotation = rotation;
	}
}
