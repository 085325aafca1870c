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
			// deadTime while a fresh live mesh starts.
			Destroy (live.GetComponent<TangoDynamicMesh> ());
			currentDeadTime = 0;
			dead = live;
			live = Instantiate (meshPrefab.gameObject);
		}

		if (dead != null && currentDeadTime > deadTime) {
			Destroy (dead);
		}
	}
}
