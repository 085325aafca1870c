/*
 * Exposes two parameterless methods that switch the assigned UI Image's fill method between
 * vertical and horizontal.
 */
using UnityEngine;
using UnityEngine.UI;

public class ImageFillMethodHelper : MonoBehaviour {
	public Image image;

	public void SetFillMethodVertical() {
		image.fillMethod = Image.FillMethod.Vertical;
	}

	public void SetFillMethodHorizontal() {
		image.fillMethod = Image.FillMethod.Horizontal;
	}
}
