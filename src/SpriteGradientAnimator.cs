/*
 * Cycles the hue of the _Color and _Color2 properties on the graphic's material, but only while
 * the material uses the Custom/SpriteGradient shader. Each frame shifts them by speed times
 * deltaTime, wrapping the hue at 360.
 */
using UnityEngine;
using UnityEngine.UI;

public class SpriteGradientAnimator : MonoBehaviour {

	private Graphic graphic;

	public float speed = 1f;

	void Start () {
		graphic = GetComponent<Graphic> ();
		if (graphic == null) {
			Destroy (this);
			return;
		}
		if (graphic.material != null) {
			// The material is copied so the changes made in Update go to this graphic's own
			// instance.
			graphic.material = Instantiate (graphic.material);
		}
	}
	
	void Update () {
		if (graphic.material != null) {
			if (graphic.material.shader.name == "Custom/SpriteGradient") {
				Color color = graphic.material.GetColor ("_Color");
				Color color2 = graphic.material.GetColor ("_Color2");
				float h,s,v;
				ColorUtilities.ColorToHSV(color, out h, out s, out v);
				h = (h + Time.deltaTime * speed) % 360;
				graphic.material.SetColor ("_Color",ColorUtilities.ColorFromHSV(h+Time.deltaTime * speed, s, v, color.a));

				ColorUtilities.ColorToHSV(color2, out h, out s, out v);
				h = (h + Time.deltaTime * speed) % 360;
				graphic.material.SetColor ("_Color2",ColorUtilities.ColorFromHSV(h, s, v, color2.a));

			}
		}
	}
}
