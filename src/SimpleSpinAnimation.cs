/*
 * Spins the object around z at speed degrees per second. If the object has an Image, it also
 * sweeps the fill between 0.01 and 0.99, flipping the direction and the fill winding at each end.
 */
using UnityEngine;
using UnityEngine.UI;

public class SimpleSpinAnimation : MonoBehaviour {

	public float speed = 1f;

	public float imageFillSpeed = 1f;

	Image image;
	private int imageFillDirection = 1;

	void Start () {
		image = GetComponent<Image> ();
	}

	/// <summary>
	/// The clamps keep fillAmount just inside the bounds, so the next frame moves it away from the
	/// edge.
	/// </summary>
	void Update () {
		transform.Rotate (0, 0, Time.deltaTime * speed);

		if (image != null) {
			
			image.fillAmount += Time.deltaTime * imageFillSpeed * imageFillDirection;

			if (image.fillAmount > 0.99f) {
				imageFillDirection = -1;
				image.fillAmount = 0.99f;
				image.fillClockwise = false;
			}

			if (image.fillAmount < 0.01f) {
				imageFillDirection = 1;
				image.fillAmount = 0.01f;
				image.fillClockwise = true;
			}
				
		}
	}
}
