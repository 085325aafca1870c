/*
 * Caches the attached Canvas on first use, then switches it off and straight back on, once at
 * Start and again on each RefreshSortOrder call.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Canvas))]
public class CanvasSortHelper : MonoBehaviour {
    protected Canvas canvas;

    protected void Start() {
        RefreshSortOrder();
    }

    public void RefreshSortOrder() {
        if (canvas == null) {
            canvas = GetComponent<Canvas>();
        }

        if (canvas != null) {
            canvas.enabled = false;
            canvas.enabled = true;
        }
    }
}
