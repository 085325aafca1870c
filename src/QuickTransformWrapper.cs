/*
 * Offsets this object's world position along one axis per call, or shows and hides it.
 */
using UnityEngine;

public class QuickTransformWrapper : UnityEngine.MonoBehaviour
{
	public void X(float value)
	{
		transform.position = transform.position + new Vector3(value, 0f, 0f);
	}
	
	public void Z(float value)
	{
		transform.position = transform.position + new Vector3(0f, 0f, value);
	}
	
	public void Y(float value)
	{
		transform.position = transform.position + new Vector3(0f, value, 0f);
	}
	
	public void ToggleOn(bool toggle)
	{
		gameObject.SetActive(toggle);
	}
	
	/// <summary>
	/// Inverted: true deactivates the object and false activates it.
	/// </summary>
	public void ToggleOff(bool toggle)
	{
		gameObject.SetActive(!toggle);
	}
}
