/*
 * Raises this element by 7.5 anchored units at startup when the screen is in either landscape
 * orientation.
 */
using UnityEngine;

public class MainMenuRotationHelper : MonoBehaviour {
    private void Awake() {
        if (Screen.orientation == ScreenOrientation.LandscapeLeft || Screen.orientation == ScreenOrientation.LandscapeRight) {
            this.GetComponent<RectTransform>().anchoredPosition += Vector2.up * 7.5f;
        }
    }
}
