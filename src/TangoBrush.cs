/*
 * Spawns a prefab copy under this object, then pauses its particles and detaches it at its current
 * world spot, so each connect/disconnect leaves one frozen copy behind.
 */
using UnityEngine;

public class TangoBrush : MonoBehaviour {

	public GameObject childprefab;
	private GameObject currentChild;

	public void ConnectNewChild()
	{
		currentChild = Instantiate (childprefab);
		currentChild.transform.SetParent(this.transform);
		currentChild.transform.localScale = Vector3.one;
		currentChild.transform.localEulerAngles = Vector3.zero;
		// Reuses the prefab's own local offset under this parent.
		currentChild.transform.localPosition = childprefab.transform.localPosition;
		currentChild.SetActive(true);
	}

	public void DisconnectChild()
	{
		// Needs a prior ConnectNewChild call; otherwise currentChild is null here.
		currentChild.GetComponent<ParticleSystem> ().Pause ();
		currentChild.transform.SetParent (null);
		currentChild = null;
	}


}
