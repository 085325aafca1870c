using UnityEngine;

/// <summary>
/// A page of a SwipeScrollController; position is its 0-based page index.
/// </summary>
public class SwipeScrollItem : MonoBehaviour {

	public int position;

	protected RectTransform _rectTransform;

	public RectTransform rectTransform {
		get {
			if(_rectTransform == null) {
				_rectTransform = GetComponent<RectTransform>();
			}
			return _rectTransform;
		}
	}

	/// <summary>
	/// When true, the controller renumbers this item at each drag start.
	/// </summary>
	public bool autoSetPosition = true;

	//This is used to be able to update the item once it has been recycled
	public virtual void OnPositionUpdate() {

	}

	public virtual void SetActive(bool active) {
		gameObject.SetActive(active);
	}

	/// <summary>
	/// Called on each item whenever UpdateSelectedItem runs.
	/// </summary>
	public virtual void ControllerPositionUpdated() {

    }
}
