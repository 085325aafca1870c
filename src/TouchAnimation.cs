/*
 * Spawns a child copy of animationObject at a tap's or an object's position, plays its
 * SplashEffect clip and tints its Graphic. Taps go through Animate, which animateTaps can switch
 * off. The SplashEffect, SplashPositive and SplashNegative overloads spawn without that check,
 * using faint black at scale 1, green at 1.5 and red at 2.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TouchAnimation : MonoBehaviour, IPointerDownHandler {

	public GameObject animationObject;

	public bool animateTaps = true;

	public void OnPointerDown (PointerEventData eventData) {
		Animate (eventData.position);
	}

	public void Animate(GameObject obj) {
		Animate (obj.transform.position);
	}

	public void Animate(Vector2 position) {
		if (!animateTaps)
			return;
		SplashEffect (position);
	}


	public void SplashEffect(GameObject gameObject) {
		SplashEffect (gameObject.transform.position, new Color(0,0,0,0.2f), 1f);
	}

	public void SplashEffect(Vector2 position) {
		SplashEffect (position, new Color(0,0,0,0.2f), 1f);
	}

	public void SplashPositive(GameObject gameObject) {
		SplashPositive (gameObject.transform.position);
	}

	public void SplashPositive(Vector2 position) {
		SplashEffect (position, new Color(0,1f,0,0.35f), 1.5f);
	}

	public void SplashNegative(GameObject gameObject) {
		SplashNegative (gameObject.transform.position);
	}

	public void SplashNegative(Vector2 position) {
		SplashEffect (position, new Color(1f,0,0,0.5f), 2f);
	}


	public void SplashEffect(Vector2 position, Color color, float scale = 1) {
		var gameObject = Instantiate (animationObject);
		// The splash is parented under this object, and its world position is set after parenting
		// so it lands at the given point.
		gameObject.transform.SetParent (transform);
		gameObject.transform.position = position;
		gameObject.transform.localScale = scale * Vector3.one;

		Animation animation = gameObject.GetComponent<Animation> ();
		if (animation != null) {
			animation.Play ("SplashEffect");
		}

		var graphic = gameObject.GetComponent<UnityEngine.UI.Graphic> ();
		if (graphic != null)
			graphic.color = color;
	}
}
