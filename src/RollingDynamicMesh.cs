using UnityEngine;

public class RollingDynamicMesh : MonoBehaviour {

	public float liveTime;
	public float deadTime;

	private float currentLiveTime;
	private float currentDeadTime;

	public TangoDynamicMesh meshPrefab;
	private GameObject live;
	private GameObject dead;

	void Start () {
		live = Instantiate (meshPrefab.gameObject);
	}
	
	void Update () {
		currentLiveTime += Time.deltaTime;
		currentDeadTime += Time.deltaTime;
		if (currentLiveTime > liveTime) {
			currentLiveTime = 0;
			// Only the TangoDynamicMesh component is removed, so the old mesh stays visible for
			// deadTime, or until the next roll, while a fresh live mesh starts.
			Destroy (live.GetComponent<TangoDynamicMesh> ());
			currentDeadTime = 0;
			if (dead != null) {
				Destroy (dead);
			}
			dead = live;
			live = Instantiate (meshPrefab.gameObject);
		}

		if (dead != null && currentDeadTime > deadTime) {
			Destroy (dead);
		}
	}
}
